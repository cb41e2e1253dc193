/*
 * Declares an empty internal class in the IxviRen namespace, with no members.
 */
namespace IxviRen
{
    class AggregateMessage
    {
    }
}
