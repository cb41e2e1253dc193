namespace MapView
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using IxviRen;
  using VLCInt;

  /// <summary>
  /// The video tab: plays the source of video_config.xml (014's VLCHelper) on a black panel
  /// filling the tab page, as the main program's Check video does.
  /// </summary>
  internal class VideoTabManager
  {
    private readonly MapViewFrmSettings _mvSettings;
    private readonly TabPage _tabPage;
    private VLCHelper _vlch;

    public VideoTabManager(MapViewFrmSettings mvSettings, TabPage tabPage)
    {
      this._mvSettings = mvSettings;
      this._tabPage = tabPage;
    }

    public void Initialize()
    {
      var panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
      this._tabPage.Controls.Add(panel);
      try
      {
        this._vlch = new VLCHelper(new LoggerPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal), true), panel.Handle);
        this._vlch.OpenMedia("");
        this._vlch.Play();
        // The player stops before the panel it draws into goes.
        panel.HandleDestroyed += (s, e) => this._vlch.Stop();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Exception: " + ex.Message, "Unable to open video stream");
      }
    }
  }
}
