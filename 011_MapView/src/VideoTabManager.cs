namespace MapView
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// The video tab: a black surface filling the tab page, where a video is shown.
  /// </summary>
  internal class VideoTabManager
  {
    private readonly MapViewFrmSettings _mvSettings;
    private readonly TabPage _tabPage;

    public VideoTabManager(MapViewFrmSettings mvSettings, TabPage tabPage)
    {
      this._mvSettings = mvSettings;
      this._tabPage = tabPage;
    }

    public void Initialize()
    {
      this._tabPage.Controls.Add(new Panel { Dock = DockStyle.Fill, BackColor = Color.Black });
    }
  }
}
