using System.Windows.Forms;

namespace MideTec
{
    //double buffered panel - to avoid annoying flicker
    public class DBPanel : Panel
    {
        public DBPanel() : base()
        {
            DoubleBuffered = true;
        }
    }
}
