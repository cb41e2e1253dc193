/*
 * Wraps a Dataport for list display, showing its name followed by its Alias in the form "(ID:
 * ...)".
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using TelmeTro;

namespace MideTec
{
    internal struct CheckedListObject
    {
        public Dataport dp;

        public override string ToString()
        {
            return dp.name + " (ID: " + dp.Alias + ")";
        }

        public CheckedListObject(Dataport port)
        {
            this.dp = port;
        }
    }
}
