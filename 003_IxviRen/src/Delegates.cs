/*
 * Reads and sets a WinForms control's Visible property from any thread; when the caller is not on
 * the control's UI thread, the call is passed through Control.Invoke, which blocks until the UI
 * thread has run it.
 */
using System.Windows.Forms;

namespace IxviRen
{
    public class Delegates
    {
        public void CtrlVisible(Control c, bool visible)
        {
            if (c.InvokeRequired)
            {
                CtrlVisibleDelegate d = new CtrlVisibleDelegate(CtrlVisibleCB);
                c.Invoke(d, new object[] { c, visible });
            }
            else
                CtrlVisibleCB(c, visible);
        }

        private void CtrlVisibleCB(Control c, bool visible)
        {
            c.Visible = visible;
        }
        private delegate void CtrlVisibleDelegate (Control c, bool visible);




        public bool CtrlVisibleGet(Control c)
        {
            if (c.InvokeRequired)
            {
                CtrlVisibleGetDelegate d = new CtrlVisibleGetDelegate(CtrlVisibleGetCB);
                // Invoke returns the callback's result as an object, so it is unboxed back to bool
                // here.
                return (bool)c.Invoke(d, new object[] { c});
            }
            else
                return c.Visible;
        }

        private bool CtrlVisibleGetCB(Control c)
        {
            return c.Visible;
        }
        private delegate bool CtrlVisibleGetDelegate(Control c);
    }
}
