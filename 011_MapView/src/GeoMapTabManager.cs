namespace MapView
{
  using System.Drawing;
  using System.Windows.Forms;
  using GMap.NET;
  using GMap.NET.WindowsForms;
  using GMap.NET.WindowsForms.Markers;
  using TelmeTro;

  /// <summary>
  /// Drives the geographic map tab: keeps the map control sized to its tab, shows the PODs as
  /// markers, moves the view and reports clicks on the map as latitude/longitude.
  /// </summary>
  internal class GeoMapTabManager
  {
    public delegate void ClickOnLatLongDelegate(object sender, GPSData data);
    public event ClickOnLatLongDelegate ClickOnLatLong;

    private readonly GMapControl _map;
    private readonly MapViewFrmSettings _mvSettings;
    private readonly GMapOverlay _podOverlay;

    /// <summary>
    /// The map's context menu; the form also assigns it to the control.
    /// </summary>
    public ContextMenuStrip ToolStripMenu { get; set; }

    public GeoMapTabManager(GMapControl map, MapViewFrmSettings mvSettings)
    {
      this._map = map;
      this._mvSettings = mvSettings;
      this._podOverlay = new GMapOverlay("PODs");
    }

    public void Initialize()
    {
      this._map.Overlays.Add(this._podOverlay);
      this._map.MouseClick += this.map_MouseClick;
      if (this._map.Parent != null)
        this.ApplyNewSize(this._map.Parent.ClientSize);
    }

    public void Unsubscribe()
    {
      this._map.MouseClick -= this.map_MouseClick;
    }

    private void map_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left && this.ClickOnLatLong != null)
        this.ClickOnLatLong(this, this.ToGPSData(this._map.FromLocalToLatLng(e.X, e.Y)));
    }

    /// <summary>
    /// The map fills the tab below the address line, keeping its left and top offset as margin.
    /// </summary>
    public void ApplyNewSize(Size tabPageSize)
    {
      Point l = this._map.Location;
      this._map.Size = new Size(tabPageSize.Width - 2 * l.X, tabPageSize.Height - l.Y - l.X);
    }

    public void Save()
    {
      this._mvSettings.Save();
    }

    public void NavigateTo(GPSData data)
    {
      this._map.Position = new PointLatLng(data.Latitude, data.Longitude);
    }

    public void AddPODToMap(GUIPod pod)
    {
      GMapMarker marker = new GMapMarker(new PointLatLng(pod.LatLongRot.Latitude, pod.LatLongRot.Longitude));
      marker.ToolTipText = pod.mac;
      marker.Tag = pod;
      this._podOverlay.Markers.Add(marker);
      this._map.Invalidate();
    }

    /// <summary>
    /// x and y are screen coordinates, as in a drop onto the map.
    /// </summary>
    public GPSData GetLatLongFromScreenXY(int x, int y)
    {
      Point p = this._map.PointToClient(new Point(x, y));
      return this.ToGPSData(this._map.FromLocalToLatLng(p.X, p.Y));
    }

    private GPSData ToGPSData(PointLatLng p)
    {
      GPSData data = new GPSData();
      data.Latitude = p.Lat;
      data.Longitude = p.Lng;
      return data;
    }
  }
}
