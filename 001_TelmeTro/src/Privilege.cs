using IxviRen;

namespace TelmeTro
{
    /// <summary>
    /// User levels that unlock cloud functions: from manager (technician) up, every status bit
    /// of a detector is reported.
    /// </summary>
    public static class Privilege
    {
        public const UserLevel manager = UserLevel.Technician;
    }
}
