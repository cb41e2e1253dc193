namespace MapView
{
  using System;

  using System.Windows.Forms;

  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
      // Visual styles must be enabled before any window is created.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MapViewFrm());
    }
  }
}
