using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IxviRen;
using VLCInt;
using Xunit;

// Windows of several test threads at once do not mix under Mono, so this runs in the collection of the
// other window tests.
[Collection("IxviRenDevice")]
public class VLCHelperTests : IDisposable
{
    readonly string _root = Path.Combine(Path.GetTempPath(), "vlcint-" + Guid.NewGuid().ToString("N"));
    readonly Form _form;
    readonly Panel _panel;
    VLCHelper _vlc;

    public VLCHelperTests()
    {
        // A window would install its synchronization context on the runner's thread, which
        // nothing pumps once the test is over, so the runner's own continuations would hang.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        Directory.CreateDirectory(_root);
        _form = new Form();
        _panel = new Panel { Dock = DockStyle.Fill };
        _form.Controls.Add(_panel);
        _form.Show();
        Application.DoEvents();
    }

    public void Dispose()
    {
        if (_vlc != null) { _vlc.Stop(); _vlc.Close(); }
        _form.Dispose();
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    /// <summary>Writes a 64x48 YUV4MPEG2 clip of 10 s (grey bars that move), a format libvlc's rawvid demuxer plays.</summary>
    string MakeClip()
    {
        string file = Path.Combine(_root, "clip.y4m");
        using (var s = File.Create(file))
        {
            byte[] head = Encoding.ASCII.GetBytes("YUV4MPEG2 W64 H48 F25:1 Ip A1:1 C420jpeg\n");
            s.Write(head, 0, head.Length);
            byte[] frameTag = Encoding.ASCII.GetBytes("FRAME\n");
            var frame = new byte[64 * 48 * 3 / 2];
            for (int f = 0; f < 250; f++)
            {
                for (int k = 0; k < 64 * 48; k++) frame[k] = (byte)(f * 4 + k);
                for (int k = 64 * 48; k < frame.Length; k++) frame[k] = 128;
                s.Write(frameTag, 0, frameTag.Length);
                s.Write(frame, 0, frame.Length);
            }
        }
        return file;
    }

    VLCHelper StartVideo()
    {
        _vlc = new VLCHelper(new LoggerPath(_root, true), _panel.Handle);
        _vlc.OpenMedia(new Uri(MakeClip()).AbsoluteUri);
        Pump(1000);
        return _vlc;
    }

    string PicsFolder { get { return Path.Combine(_root, "LOGS_" + DateTime.Now.ToString("yyMMdd"), "pics"); } }

    static void Pump(int ms)
    {
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
            Application.DoEvents();
    }

    static bool WaitFor(string file, int ms)
    {
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Pump(100))
            if (File.Exists(file) && new FileInfo(file).Length > 0) return true;
        return false;
    }

    /// <summary>A TLS long frame (control 0x08) from a detector with one vehicle record of 7 bytes.</summary>
    static byte[] VehicleFrame(byte id, uint counter, byte speed, byte vClass, byte lengthDm)
    {
        byte[] body = { 0x08, id, 0x00, (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter,
                        speed, vClass, 0, 50, 0, 100, lengthDm };
        var msg = new byte[body.Length + 6];
        msg[0] = 0x68; msg[1] = msg[2] = (byte)body.Length; msg[3] = 0x68;
        Buffer.BlockCopy(body, 0, msg, 4, body.Length);
        byte sum = 0;
        foreach (byte b in body) sum += b;
        msg[msg.Length - 2] = sum;
        msg[msg.Length - 1] = 0x16;
        return msg;
    }

    static TLSDataDecoded Decode(byte[] frame)
    {
        return new TLSDataDecoder(null, null).DecodeTLSTrafficData(frame);
    }

    [Fact]
    public void PlaysLocalFileAndTakesQueuedPictureIntoPicsFolder()
    {
        var vlc = StartVideo();
        Assert.True(vlc.MediaOpen);

        vlc.TakePicture(1, 72, 42);   // 22 m at 72 km/h: the picture is due 1.1 s later

        string pic = Path.Combine(PicsFolder, "PIC_0000042_01.png");
        Assert.True(WaitFor(pic, 10000), "no snapshot at " + pic);
        Pump(300);
        using (var bmp = new Bitmap(pic))
            Assert.Equal(new Size(64, 48), bmp.Size);
    }

    [Fact]
    public void DetectorVehicleThatPassesFilterGivesPictureNamedByCounterAndClass()
    {
        var vlc = StartVideo();

        vlc.newPassiveTrafficData(null, Decode(VehicleFrame(1, 1234, 90, 3, 45)));   // 22 m at 90 km/h: due 0.88 s later

        Assert.True(WaitFor(Path.Combine(PicsFolder, "PIC_0001234_03.png"), 10000));
    }

    [Fact]
    public void FilterTakesOnlyDetectorVehiclesOfListedClassAndLength()
    {
        var filter = new Filter();
        Assert.True(filter.SendThruFilter(Decode(VehicleFrame(1, 5, 80, 1, 255))));       // 25.5 m is the inclusive maximum
        Assert.False(filter.SendThruFilter(Decode(VehicleFrame(1, 5, 80, 12, 40))));      // class not listed
        Assert.False(filter.SendThruFilter(Decode(VehicleFrame(3, 5, 80, 1, 40))));       // other detector
        var fromPrimary = VehicleFrame(1, 5, 80, 1, 40);
        fromPrimary[4] |= 0x40;                                                           // PRM bit: a request, not a reply
        Assert.False(filter.SendThruFilter(Decode(fromPrimary)));
        filter.MaximumVehicleLength = 3.0f;
        Assert.False(filter.SendThruFilter(Decode(VehicleFrame(1, 5, 80, 1, 40))));       // 4.0 m is too long
        filter.VehicleClassesFilter = new[] { -1 };
        Assert.True(filter.SendThruFilter(Decode(VehicleFrame(1, 5, 80, 12, 30))));       // -1 takes every class
    }
}
