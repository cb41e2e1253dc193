using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using MapView;
using TelmeTro;
using Xunit;

public class MapViewTests : IDisposable
{
    readonly MapViewFrm _form = new MapViewFrm();
    readonly GMapControl _map;

    public MapViewTests()
    {
        _form.Show();
        Application.DoEvents();
        _map = (GMapControl)_form.Controls.Find("gMapControl", true).Single();
    }

    public void Dispose()
    {
        _form.Dispose();
    }

    static GPSData Gps(double lat, double lng)
    {
        return new GPSData { Latitude = lat, Longitude = lng };
    }

    static GUIPod Pod(double lat, double lng)
    {
        var device = new CloudDevice(null, "Car park", null, "d1");
        var pod = new GUIPod(new CloudPOD(device, "Bay", "0a0b0c0d0e0f", "e1"));
        pod.LatLongRot = Gps(lat, lng);
        return pod;
    }

    Point MapCentreOnScreen()
    {
        return _map.PointToScreen(new Point(_map.Width / 2, _map.Height / 2));
    }

    [Fact]
    public void NavigateCentresTheMapOnTheLatLong()
    {
        _form.geoMapNavigate(Gps(47.05, 8.31));

        Point c = MapCentreOnScreen();
        GPSData centre = _form.geoMapGetLatLongFromScreenXY(c.X, c.Y);
        Assert.Equal(47.05, centre.Latitude, 6);
        Assert.Equal(8.31, centre.Longitude, 6);
    }

    [Fact]
    public void ScreenPointConvertsToLatLongAtTheZoom()
    {
        _form.geoMapNavigate(Gps(0, 0));
        _map.Zoom = 10;
        Point c = MapCentreOnScreen();

        // At zoom 10 the world is 256 * 1024 pixels wide, so 256 pixels right are 360/1024 degrees
        // east; 256 pixels up from the equator is north, by the Mercator projection.
        GPSData east = _form.geoMapGetLatLongFromScreenXY(c.X + 256, c.Y);
        GPSData north = _form.geoMapGetLatLongFromScreenXY(c.X, c.Y - 256);
        Assert.Equal(360.0 / 1024, east.Longitude, 9);
        Assert.Equal(0, east.Latitude, 9);
        Assert.Equal(0.351562, north.Latitude, 5);
    }

    [Fact]
    public void PodsGetMarkersAndTheMapCentresOnThePodsWithKnownPositions()
    {
        _form.geoMapAddPODsAndCenter(new[] { Pod(47.0, 8.0), Pod(47.2, 8.4), Pod(0, 0) });

        Assert.Equal(3, _map.Overlays.Sum(o => o.Markers.Count));
        Assert.Equal(47.1, _map.Position.Lat, 9);
        Assert.Equal(8.2, _map.Position.Lng, 9);

        // Only unknown positions: the markers are added, the view stays.
        _form.geoMapAddPODsAndCenter(new[] { Pod(0, 0) });
        Assert.Equal(4, _map.Overlays.Sum(o => o.Markers.Count));
        Assert.Equal(47.1, _map.Position.Lat, 9);
    }

    void EnterAddress(string text)
    {
        var combo = (ComboBox)_form.Controls.Find("comboAddress", true).Single();
        combo.Text = text;
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(combo, new object[] { new KeyEventArgs(Keys.Return) });
    }

    [Fact]
    public void AnAddressIsGeocodedOrItsFailureShown()
    {
        var label2 = (Label)_form.Controls.Find("label2", true).Single();

        EnterAddress("Nowhere Road 99");
        string format = new ResourceManager("MapView.Properties.Resources", typeof(MapViewFrm).Assembly).GetString("String2");
        Assert.Equal(string.Format(format, GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS), label2.Text);
        Assert.True(label2.Visible);
        Assert.False(_map.Visible);

        EnterAddress("Musterstrasse 1, Musterdorf, Switzerland");
        Assert.False(label2.Visible);
        Assert.True(_map.Visible);
        Assert.Equal(GMapControl.GeoCodes["Musterstrasse 1, Musterdorf, Switzerland"].Lat, _map.Position.Lat);
        Assert.Equal(19, _map.Zoom);
    }

    [Fact]
    public void VideoTabPlaysTheClipOfVideoConfig()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        string config = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "video_config.xml");
        using (var fs = File.Create(config))
            new System.Xml.Serialization.XmlSerializer(typeof(VLCInt.Filter)).Serialize(fs, new VLCInt.Filter { VideoSource = url + "clip.y4m" });
        var server = new System.Net.HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        // A message box (the clip could not be opened) is closed and noted, so that the test fails instead of waiting.
        var boxes = new List<string>();
        var timer = new Timer { Interval = 3000 };
        timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { boxes.Add(f.Text); f.Close(); });
        timer.Start();
        try
        {
            var asked = server.GetContextAsync();
            ((TabControl)_form.Controls.Find("tabControl", true).Single()).SelectedIndex = 2;
            for (DateTime end = DateTime.Now.AddSeconds(10); !asked.IsCompleted && DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            Assert.Empty(boxes);
            Assert.Equal("/clip.y4m", asked.IsCompleted ? asked.Result.Request.Url.AbsolutePath : null);
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object videoTab = typeof(MapViewFrm).GetField("_videoTab", flags).GetValue(_form);
            Assert.True(((VLCInt.VLCHelper)videoTab.GetType().GetField("_vlch", flags).GetValue(videoTab)).MediaOpen);
        }
        finally
        {
            timer.Dispose();
            server.Close();
            File.Delete(config);
        }
    }
}

public class GroundPlanTests : IDisposable
{
    // The folder stays: the settings remember it as the last ground-plan folder, which the file
    // dialog opens next time.
    readonly string _dir = Path.Combine(Path.GetTempPath(), "mapview-groundplans");
    readonly List<Form> _forms = new List<Form>();

    public GroundPlanTests()
    {
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        _forms.ForEach(f => f.Dispose());
        foreach (string file in Directory.GetFiles(_dir))
            File.Delete(file);
    }

    /// <summary>A 40x30 image of one colour; a random corner pixel makes it new to the settings.</summary>
    string Image(string name, Color color)
    {
        string path = Path.Combine(_dir, name + ".png");
        using (var bmp = new Bitmap(40, 30))
        {
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            bmp.SetPixel(39, 29, Color.FromArgb(new Random().Next()));
            bmp.Save(path, ImageFormat.Png);
        }
        return path;
    }

    static IEnumerable<T> All<T>(Control c) where T : Control
    {
        foreach (Control k in c.Controls)
        {
            if (k is T)
                yield return (T)k;
            foreach (T x in All<T>(k))
                yield return x;
        }
    }

    MapViewFrm OpenGroundPlanTab()
    {
        var form = new MapViewFrm();
        _forms.Add(form);
        form.Show();
        ((TabControl)form.Controls.Find("tabControl", true).Single()).SelectedIndex = 1;
        Application.DoEvents();
        return form;
    }

    static ToolStripItem MenuItem(MapViewFrm form, string name)
    {
        var menu = (ContextMenuStrip)typeof(MapViewFrm).GetField("toolStripMenuItemMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        return menu.Items[name];
    }

    /// <summary>
    /// Loads an image through the menu, answering the file dialog with its path once the dialog
    /// has listed its folder (Mono's dialog fills its file list in the background). Any other
    /// dialog (an error message) is closed after 5 s, so that the test fails instead of waiting.
    /// </summary>
    static void LoadBackground(MapViewFrm form, string path)
    {
        var timer = new Timer { Interval = 100 };
        int seen = 0, ticks = 0;
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text == "Open");
            if (dialog == null && ++ticks == 50)
            {
                timer.Stop();
                Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
            }
            if (dialog == null || ++seen < 5)
                return;
            timer.Stop();
            All<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All<Button>(dialog).First(b => b.Text == "Open").PerformClick();
        };
        timer.Start();
        MenuItem(form, "toolStripMenuItemLoadBackground").PerformClick();
        timer.Dispose();
    }

    static Color PixelShown(MapViewFrm form, int x, int y)
    {
        object gndTab = typeof(MapViewFrm).GetField("_gndTab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        var panel = (Panel)form.Controls.Find("panelMap", true).Single();
        using (var bmp = (Bitmap)gndTab.GetType().GetMethod("CreateBitmap").Invoke(gndTab, new object[] { panel }))
            return bmp.GetPixel(x, y);
    }

    static void Mouse(Control c, string handler, int x, int y)
    {
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    [Fact]
    public void APlacementSavedForAnImageComesBackWithThatImageOnly()
    {
        string red = Image("red", Color.Red), blue = Image("blue", Color.Blue);
        MapViewFrm form = OpenGroundPlanTab();
        LoadBackground(form, red);
        Assert.Equal(Color.Red.ToArgb(), PixelShown(form, 5, 5).ToArgb());

        // Drag the plan 30 px right and 20 px down, then save.
        var panel = form.Controls.Find("panelMap", true).Single();
        Mouse(panel, "OnMouseDown", 10, 10);
        Mouse(panel, "OnMouseMove", 40, 30);
        Mouse(panel, "OnMouseUp", 40, 30);
        MenuItem(form, "toolStripMenuItemSaveChanges").PerformClick();
        // Another image in the same window starts unmoved.
        LoadBackground(form, blue);
        Assert.Equal(Color.Blue.ToArgb(), PixelShown(form, 5, 5).ToArgb());

        MapViewFrm again = OpenGroundPlanTab();
        LoadBackground(again, blue);
        Assert.Equal(Color.Blue.ToArgb(), PixelShown(again, 5, 5).ToArgb());
        LoadBackground(again, red);
        Assert.Equal(Color.White.ToArgb(), PixelShown(again, 5, 5).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), PixelShown(again, 35, 25).ToArgb());
    }
}
