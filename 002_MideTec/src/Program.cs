using System;
using System.Reflection;
using System.Windows.Forms;
using IxviRen;
using LorbeTec;

[assembly: AssemblyProduct("DET-Soft")]
[assembly: AssemblyTitle("DET-Soft")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace MideTec
{
    static class Program
    {
        /// <summary>
        /// Starts the main window. The one argument, if given, is a remote-site batch CSV file or
        /// a saved session.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            LogSystem.CreateLogSystem();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormTree(SelbeFenLib.GetSelbeFenLib(), new Properties.MideTecSettings(), new LogView.Properties.LogViewSettings(), args.Length > 0 ? args[0] : null));
        }
    }
}
