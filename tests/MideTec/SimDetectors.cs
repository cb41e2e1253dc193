using System;
using System.Threading;
using System.Windows.Forms;

namespace MideTecTests
{
    /// <summary>
    /// Tests that open forms: the forms' message loops (a message box, ShowDialog) leave a
    /// Windows Forms synchronization context on the test thread, which the test runner's own
    /// continuations would then wait on; the one from before the test is put back.
    /// </summary>
    public class UITest : IDisposable
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public UITest()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public virtual void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
        }
    }

    /// <summary>Waiting for a simulated detector (stubs/DetectorSim, joined through SimSite) while a dialog is open.</summary>
    internal static class SimDetectors
    {
        /// <summary>Waits while the form's messages are pumped, so Invoke from other threads gets through.</summary>
        public static void Pump(Func<bool> condition, string what, int ms = 10000)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException("no " + what + " within " + ms + " ms");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    
        /// <summary>
        /// Answers the next message box with the given button: a UI timer looks for it among the
        /// open forms while the box runs its own message loop.
        /// </summary>
        public static void AnswerNextMessageBox(DialogResult answer)
        {
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        t.Stop();
                        t.Dispose();
                        f.DialogResult = answer;
                        return;
                    }
            };
            t.Start();
        }

        /// <summary>A key pressed in a control, as its KeyDown handlers get it.</summary>
        public static void PressKey(Control c, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(c, new object[] { new KeyEventArgs(key) });
        }
    }
}
