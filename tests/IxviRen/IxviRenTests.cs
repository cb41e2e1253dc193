using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using IxviRen;
using IxviRen.Properties;
using Xunit;

/// <summary>
/// The jobs of IxviRen that need no detector on the line. They run one after the other, and
/// apart from other tests of the collection "IxviRen": the library keeps one instance, one port
/// list, one user level and one restriction list per process.
/// </summary>
[Collection("IxviRen")]
public class IxviRenTests
{
    static bool WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(10);
        return condition();
    }

    [Fact]
    public void PortListListsRefreshesAndRemovesPortsAndOpensOneWithItsSavedSettings()
    {
        SelbeFenLib lib = SelbeFenLib.GetSelbeFenLib();
        IxviRenSettings settings = lib.GetSynchronizedSettings();
        COMPortSettings[] saved = settings.AllCOMPortSettings;
        using (PtyLink pty = new PtyLink())
        {
            try
            {
                Assert.Contains(pty.Name, lib.RefreshPortList());
                Assert.Contains(pty.Name, lib.GetPortNames());
                COMPort port = lib.GetPortByName(pty.Name);
                settings.AllCOMPortSettings = new[] { new COMPortSettings(pty.Name) { baud = 19200, parity = Parity.None, ScanFrom = 3, ScanTo = 9, DefaultTimeout = 250, DefaultRetries = 1, CIK = "" } };

                Assert.True(lib.OpenPort(port));
                Assert.True(port.IsOpen);
                Assert.Equal(19200, port.thePort.BaudRate);
                Assert.Equal(Parity.None, port.thePort.Parity);
                Assert.Equal(3, port.ScanFrom);
                Assert.Equal(9, port.ScanTo);
                Assert.Contains(port, lib.AllOpenPorts);
                port.Close();
                Assert.False(port.IsOpen);

                pty.Remove();
                Assert.Contains(pty.Name, lib.DeletedPorts());
                Assert.True(port.IsRemoved);
                lib.RemovePort(port);
                Assert.Null(lib.GetPortByName(pty.Name));
            }
            finally
            {
                settings.AllCOMPortSettings = saved;
            }
        }
    }

    [Fact]
    public void ParameterDescriptorsAreCachedOnDiskAndLoadedBack()
    {
        string file = Ix.DescriptorFile(0, 901), other = Ix.DescriptorFile(0, 903);
        try
        {
            Detector det = Ix.DetectorWithDescriptors(901);
            Assert.Equal(IniFile.Status.IsFull, det.IniFile.IniFileStatus);
            Assert.Equal(new[] { 300, 301 }, det.DetParamValues.Keys.OrderBy(k => k));
            Assert.True(File.Exists(file));

            IniFileManager reloaded = new IniFileManager(null);
            reloaded.LoadParameterDescriptors();
            IniFile ini = reloaded.IniFileFor(901, 0);
            Assert.NotNull(ini);
            Assert.Equal(IniFile.Status.IsFull, ini.IniFileStatus);
            Assert.Equal(2, ini.ListOfPages.Count);
            Assert.Equal("Gain", ini.GetParamByID(300).ToString());
            Assert.Equal(500u, ini.GetParamByID(300).maxValue);
            Assert.Equal(1, ini.GetParamByID(301).pageNr);

            // A .param file holding another type, under the same key, is not read into objects.
            var rijndael = new System.Security.Cryptography.RijndaelManaged();
            using (var f = new FileStream(other, FileMode.Create))
            using (var s = new System.Security.Cryptography.CryptoStream(f, rijndael.CreateEncryptor((byte[])Ix.Get(reloaded, "baLong"), (byte[])Ix.Get(reloaded, "baShort")), System.Security.Cryptography.CryptoStreamMode.Write))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, new NotSavedData());
            reloaded.LoadParameterDescriptors();
            Assert.False(reloaded.LoadParameterDescriptors(903, 0));
            Assert.False(NotSavedData.Built);
            Assert.NotNull(reloaded.IniFileFor(901, 0));
        }
        finally
        {
            File.Delete(file);
            File.Delete(other);
        }
    }

    [Fact]
    public void RestrictionsForTheDetectorsSerialRejectOutOfRangeWrites()
    {
        string file = Ix.DescriptorFile(0, 902);
        try
        {
            Detector det = Ix.DetectorWithDescriptors(902);
            ulong serial = (ulong)Ix.Get(det, "BHDeviceSNUL");
            Assert.Equal(100031520007ul, serial);
            string snbr = "<?xml version=\"1.0\"?><RestrictionSet><_description>Site limit</_description><_uniqueID>300</_uniqueID>" +
                          "<_minValueRaw>50</_minValueRaw><_maxValueRaw>200</_maxValueRaw><_serialNumbers><unsignedLong>" + serial +
                          "</unsignedLong></_serialNumbers></RestrictionSet>";
            object set = new XmlSerializer(typeof(RestrictionSet)).Deserialize(new StringReader(snbr));
            Ix.Set(typeof(RestrictionsMgr), "_listOfRestrictionSets", new List<RestrictionSet> { (RestrictionSet)set });
            var refused = new List<DetParamValueOutOfRange>();
            det.ParamValueOutOfRange += (s, e) => refused.Add(e);

            Assert.True(det.LoadRestrictions());
            Assert.Equal(new long[] { 50, 200 }, det.GetLimitsOfRestrictedValue(300));
            Assert.False(det.SetRawParamAsync(300, 400));
            Assert.False(det.SetRawParamAsync(301, 70));
            Assert.Equal(new[] { "Site limit", null }, refused.Select(r => r.customMessage));
            Assert.Equal(0, det.Port.NumberOfTasksInTaskQueue);
            Assert.True(det.SetRawParamAsync(300, 150));
            Assert.Equal(1, det.Port.NumberOfTasksInTaskQueue);

            Ix.Call(det, "DecodeBHInfo", Ix.BHInfo(5, 0, 100, 902, 2).Select((b, i) => i == 9 ? (byte)(21 << 2) : b).ToArray());
            Assert.False(det.LoadRestrictions());
        }
        finally
        {
            Ix.Set(typeof(RestrictionsMgr), "_listOfRestrictionSets", null);
            File.Delete(file);
        }
    }

    [Fact]
    public void TLSDataDecoderDecodesTrafficTickAndStatusFrames()
    {
        TLSDataDecoder decoder = new TLSDataDecoder(null, null);

        TLSDataDecoded traffic = decoder.DecodeTLSTrafficData(Ix.LongFrame(0x08, 7,
            0x00, 0, 0, 1, 0x2C,
            90, 0x42, 0, 5, 0, 100,
            55, 0x81, 0, 7, 1, 0));
        Assert.Equal(TLSDataDecoded.typeOfMessage.trafficData, traffic.content);
        Assert.Equal(TLSDataDecoded.Origin.Detector, traffic.origin);
        Assert.Equal(7, traffic.ID);
        Assert.Equal(300u, traffic.VehicleCounter);
        Assert.Equal(new[] { 90, 55 }, traffic.vehicles.Select(v => v.v_speed));
        Assert.Equal(new[] { 5, 7 }, traffic.vehicles.Select(v => v.v_occupancy));
        Assert.Equal(new[] { 100, 256 }, traffic.vehicles.Select(v => v.v_tgap));

        TLSDataDecoded tick = decoder.DecodeTLSTrafficData(Ix.LongFrame(0x04, 7, 1, 2, 3));
        Assert.Equal(TLSDataDecoded.typeOfMessage.tickValue, tick.content);
        Assert.Equal(66051, tick.TickValue);

        TLSDataDecoded status = decoder.DecodeTLSTrafficData(Ix.LongFrame(0x08, 7, 0x24));
        Assert.Equal(TLSDataDecoded.typeOfMessage.statusByteOnly, status.content);
        Assert.Equal(0x24, status.TLSStatusByte.AsByteValue);

        TLSDataDecoded request = decoder.DecodeTLSTrafficData(new byte[] { 0x10, 0x5B, 7, 0x62, 0x16 });
        Assert.Equal(TLSDataDecoded.Origin.Outstation, request.origin);
        Assert.Equal(TLSDataDecoded.typeOfMessage.E5, decoder.DecodeTLSTrafficData(new byte[] { 0xE5 }).content);
        Assert.Empty(decoder.DecodeTLSTrafficData(new byte[] { 0x68, 9, 9, 0x68, 0x08 }).vehicles);

        // records with length and timestamp (11 bytes): the timestamp follows the length byte
        TLSDataDecoded timed = decoder.DecodeTLSTrafficData(Ix.LongFrame(0x08, 7,
            0x00, 0, 0, 1, 0x2C,
            90, 0x42, 0, 5, 0, 100, 45, 0, 0, 0x12, 0x34,
            55, 0x81, 0, 7, 1, 0, 120, 0, 0, 0x56, 0x78));
        Assert.Equal(new[] { 45, 120 }, timed.vehicles.Select(v => v.v_length));
        Assert.Equal(new uint[] { 0x1234, 0x5678 }, timed.vehicles.Select(v => v.v_timestamp));

        // three records with timestamp (10 bytes each) are not taken for five plain ones
        TLSDataDecoded three = decoder.DecodeTLSTrafficData(Ix.LongFrame(0x08, 7,
            0x00, 0, 0, 1, 0x2C,
            90, 0x42, 0, 5, 0, 100, 0, 0, 0x12, 0x34,
            55, 0x81, 0, 7, 1, 0, 0, 0, 0x56, 0x78,
            60, 0x01, 0, 9, 0, 50, 0, 0, 0x60, 0x00));
        Assert.Equal(new[] { 90, 55, 60 }, three.vehicles.Select(v => v.v_speed));
        Assert.Equal(new uint[] { 0x1234, 0x5678, 0x6000 }, three.vehicles.Select(v => v.v_timestamp));
    }

    [Fact]
    public void WelranoFramesWithoutAVehicleAreReportedAndTheLaneIsRead()
    {
        COMPort port = (COMPort)Ix.New("COMPort", "ttyTEST", null);
        Ix.Set(port, "EventLog", Ix.New("EventLog"));
        Detector det = new Detector(5, port);
        Ix.Call(det, "DecodeBHInfo", Ix.Frame(5, 0x21, 2, 0, 0, 1, 2, 20 << 2, 7, 15, 3, (byte)Protocol.BHCustomer.Braroro1Welrano));
        var data = new List<TLSDataDecoded>();
        det.NewTLSData += (s, t) => data.Add(t);

        // function 0x0B: traffic data, but no vehicle record
        det.p_COMPortDataHasArrived(port, new COMPortEventArgs(MessageType.DET_RAWDATA, det, Ix.LongFrame(0x0B, 5, 0x22, 0x5C)));
        Assert.Equal(TLSDataDecoded.typeOfMessage.trafficData, data.Single().content);
        Assert.Equal(5, data.Single().ID);
        Assert.Empty(data.Single().vehicles);

        // result byte: bit 0 vehicle follows, bit 6 middle lane, bit 7 right lane
        object decoder = Ix.New("WelranoDataDecoder", null, null);
        Func<byte, object> lane = result => Ix.Get(Ix.Get(Ix.Call(decoder, "DecodeWelranoTrafficData",
            Ix.LongFrame(0x08, 5, 0x22, 0, 0, 0, result, 2, 0x2C, 1, 0, 0, 0, 0, 0, 44, 0)), "welranoErgebnisbyte"), "Position");
        Assert.Equal(LanePosition.Left, lane(0x01));
        Assert.Equal(LanePosition.Middle, lane(0x41));
        Assert.Equal(LanePosition.Right, lane(0x81));
    }

    [Fact]
    public void PassiveLoggerReassemblesRawBytesIntoFramesAndReportsThem()
    {
        SelbeFenLib lib = SelbeFenLib.GetSelbeFenLib();
        using (PtyLink pty = new PtyLink())
        {
            COMPort port = lib.GetPortByName(pty.Name);
            PassiveLogger logger = null;
            try
            {
                Assert.True(lib.OpenPort(port));
                logger = new PassiveLogger(port);
                var found = new List<int>();
                var traffic = new List<TLSDataDecoded>();
                var fromPrimary = new List<byte>();
                int acks = 0;
                logger.NewDetectorFound += (s, d) => { lock (found) found.Add(d.IDOfDetector); };
                logger.NewTLSData += (s, t) => { lock (traffic) traffic.Add(t); };
                logger.NewMsgFromPrimary += (s, raw, id) => { lock (fromPrimary) fromPrimary.Add(id); };
                logger.E5MessageEvent += s => Interlocked.Increment(ref acks);
                logger.AddDetIDToMask(9);

                byte[] request = { 0x10, 0x5B, 7, 0x62, 0x16 };
                byte[] reply = Ix.LongFrame(0x08, 7, 0x00, 0, 0, 0, 12, 88, 0x42, 0, 5, 0, 100);
                byte[] corrupt = Ix.LongFrame(0x08, 8, 0x00, 0, 0, 0, 1, 70, 0x42, 0, 5, 0, 100);
                corrupt[corrupt.Length - 2] ^= 0xFF;
                byte[] masked = Ix.LongFrame(0x08, 9, 0x00, 0, 0, 0, 3, 60, 0x42, 0, 5, 0, 100);
                pty.Write(Ix.Cat(request, reply.Take(8).ToArray()));
                Thread.Sleep(100);
                pty.Write(Ix.Cat(reply.Skip(8).ToArray(), corrupt, masked, new byte[] { 0xE5 }, request));

                Assert.True(WaitFor(() => { lock (fromPrimary) return fromPrimary.Count == 2; }));
                Assert.Equal(new[] { 7, 9 }, found);
                TLSDataDecoded vehicle = traffic.Single(t => t.content == TLSDataDecoded.typeOfMessage.trafficData);
                Assert.Equal(7, vehicle.ID);
                Assert.Equal(12u, vehicle.VehicleCounter);
                Assert.Equal(88, vehicle.vehicles.Single().v_speed);
                Assert.Equal(1, acks);
            }
            finally
            {
                if (logger != null) logger.Dispose();
                port.Close();
                lib.RemovePort(port);
            }
        }
    }

    [Fact]
    public void FirmwareFileHeaderIsCheckedAgainstTheDetectorAndConvertedToSegments()
    {
        Detector det = new Detector(5);
        Ix.Call(det, "DecodeBHInfo", Ix.Frame(5, 0x21, 2, 0, 0, 1, 2, 20 << 2, 7, 15, 3, 0));
        string header = "<DetTyp><3>\n<Family><2;3>\n<HwId><1>\n<Customer><0>\n<Loader><2>\n<Noise><0>\n";
        string body = "@8000\n01 02 03 04\n05\n@9000\nAA BB\nq\n";
        string file = Path.GetTempFileName();
        Func<string, object> firmware = text =>
        {
            File.WriteAllText(file, text);
            object fw = Ix.New("FirmwareData", file, det);
            Ix.Call(fw, "Read");
            return fw;
        };
        Func<string, string> refusal = text => Assert.Throws<ELRIVANException>(() => Ix.Call(firmware(text), "Check")).Message.Substring(0, 4);
        try
        {
            object fw = firmware(header + body);
            Assert.True((bool)Ix.Call(fw, "Check"));
            Ix.Call(fw, "ConvertToBinary");
            byte[][] segments = (byte[][])Ix.Get(fw, "FirmwareDataBinary");
            Assert.Equal(new byte[] { 0, 0, 0x80, 0, 0x00, 0x8F, 1, 2, 3, 4, 5 }, segments[0]);
            Assert.Equal(new byte[] { 0, 0, 0x90, 0, 0x01, 0xF5, 0xAA, 0xBB }, segments[1]);

            Assert.Equal("921#", refusal(header.Replace("<DetTyp><3>", "<DetTyp><4>") + body));
            Assert.Equal("922#", refusal(header.Replace("<Noise><0>\n", "") + body));
            Assert.Equal("926#", refusal(header.Replace("<Loader><2>", "<Loader><3>") + body));
            Assert.Equal("924#", refusal(header.Replace("<HwId><1>", "<HwId><x>") + body));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void RemoteSiteBatchFileIsReadFromCsvAndBadLinesAreReported()
    {
        string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        string fw = Path.GetTempFileName();
        string csv = Path.GetTempFileName();
        try
        {
            File.WriteAllLines(csv, new[]
            {
                string.Join(sep, "127.0.0.1", "4711", "secret", "COM3", fw, "5", "6"),
                string.Join(sep, "127.0.0.1", "4712", "pw"),
                string.Join(sep, "127.0.0.x", "4713", "pw", "COM4", fw, "7"),
                string.Join(sep, "127.0.0.1", "4714", "pw", "COM5", fw + ".missing", "7"),
                string.Join(sep, "127.0.0.1", "4715", "pw", "COM6", fw, "x", "9"),
            });
            Assert.Null(RemoteSiteBatchManager.CreateInstance(csv + ".missing"));
            RemoteSiteBatchManager batch = RemoteSiteBatchManager.CreateInstance(csv);
            batch.OurJob = RemoteSiteBatchManager.JobType.firmwareUpload;
            var errors = new List<int>();
            batch.ParsingErrorOccured += (s, id, msg, line) => errors.Add(id);

            batch.OpenAndParseCSVFile();

            Assert.Equal(new[] { 453, 443, 449, 451 }, errors);
            Assert.Equal(2, batch.NumberOfEntries);
            Assert.Equal(new object[] { "127.0.0.1", "4711", "secret" }, batch.Site);
            Assert.Equal("COM3", batch.CurrentCOMPortName);
            Assert.Equal(fw, batch.CurrentFirmwareFile);
            Assert.Equal(new[] { 5, 6 }, batch.CurrentSetOfDetectorIDs);
            Assert.True(batch.GoToNextSite());
            Assert.Equal("COM6", batch.CurrentCOMPortName);
            Assert.Equal(new[] { 9 }, batch.CurrentSetOfDetectorIDs);
            Assert.False(batch.GoToNextSite());
            Assert.Equal(0, batch.currentIndex);
        }
        finally
        {
            File.Delete(fw);
            File.Delete(csv);
        }
    }

    [Fact]
    public void WithoutAKeyTheUserLevelIsUserAndAWrongKeyIsRefused()
    {
        UserLevelManager ulm = SelbeFenLib.GetSelbeFenLib().GetUserLevelManager();
        Assert.Equal(UserLevel.User, UserLevelManager.userLevel);

        Assert.False(ulm.ApplyKey("0011223344556677"));
        Assert.False(ulm.ApplyKey(new byte[24]));
        Assert.Equal(UserLevel.User, UserLevelManager.userLevel);
    }

    [Fact]
    public void LoggerPathMakesTheDatedFolderUnderANewRootPath()
    {
        string first = Path.Combine(Path.GetTempPath(), "loggerpath-" + Guid.NewGuid().ToString("N"));
        string second = Path.Combine(Path.GetTempPath(), "loggerpath-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(first);
        Directory.CreateDirectory(second);
        try
        {
            var lp = new LoggerPath(first, true);
            Assert.Equal(first, Path.GetDirectoryName(lp.ActualPath));

            lp.RootPath = second;
            string actual = lp.ActualPath;
            Assert.Equal(second, Path.GetDirectoryName(actual));
            Assert.StartsWith("LOGS_", Path.GetFileName(actual));
            Assert.True(Directory.Exists(actual));
        }
        finally
        {
            Directory.Delete(first, true);
            Directory.Delete(second, true);
        }
    }
}

/// <summary>A type that no saved file (descriptor or backup) holds; records whether a reading built it.</summary>
[Serializable]
internal class NotSavedData
{
    public static bool Built;
    [System.Runtime.Serialization.OnDeserialized] void Read(System.Runtime.Serialization.StreamingContext c) { Built = true; }
}
