using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using IxviRen;

/// <summary>
/// Helpers for the IxviRen tests: access to the library's internal members (the program reaches
/// them through the port's worker, which needs a detector on the wire), frames built the way the
/// detector sends them, and a pseudo-terminal listed as a serial port.
/// </summary>
static class Ix
{
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    public static readonly Assembly Lib = typeof(Detector).Assembly;

    public static object New(string typeName, params object[] args)
    {
        return Activator.CreateInstance(Lib.GetType("IxviRen." + typeName, true), All, null, args, null);
    }

    public static object Call(object target, string name, params object[] args)
    {
        Type t = target as Type ?? target.GetType();
        MethodInfo m = t.GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length &&
            x.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok));
        try { return m.Invoke(target is Type ? null : target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    public static void Set(object target, string name, object value)
    {
        Type t = target as Type ?? target.GetType();
        object o = target is Type ? null : target;
        FieldInfo f = t.GetField(name, All);
        if (f != null) f.SetValue(o, value);
        else t.GetProperty(name, All).SetValue(o, value, null);
    }

    public static object Get(object target, string name)
    {
        Type t = target as Type ?? target.GetType();
        object o = target is Type ? null : target;
        FieldInfo f = t.GetField(name, All);
        return f != null ? f.GetValue(o) : t.GetProperty(name, All).GetValue(o, null);
    }

    /// <summary>0x5F frame: start, detector ID, command, payload length, payload, checksum.</summary>
    public static byte[] Frame(byte id, byte cmd, params byte[] payload)
    {
        byte[] m = new byte[payload.Length + 5];
        m[0] = 0x5F; m[1] = id; m[2] = cmd; m[3] = (byte)payload.Length;
        payload.CopyTo(m, 4);
        new Detector(0).AddChecksum(m);
        return m;
    }

    /// <summary>TLS long frame 68 L L 68 C A data.. CS 16.</summary>
    public static byte[] LongFrame(byte ctrl, byte id, params byte[] data)
    {
        byte l = (byte)(data.Length + 2);
        byte[] m = new byte[l + 6];
        m[0] = 0x68; m[1] = l; m[2] = l; m[3] = 0x68; m[4] = ctrl; m[5] = id;
        data.CopyTo(m, 6);
        new Detector(0).AddChecksum(m);
        m[l + 5] = 0x16;
        return m;
    }

    public static byte[] Cat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }

    /// <summary>
    /// Boot-handler info with firmware part: boot version 2, HW ID 1, the family, week 20, index
    /// 7, year 15, type 3, customer 0, then type string, firmware version and revision 75 (names
    /// in plain text up to version 100), PDID, min version 1, max page and an empty site name.
    /// </summary>
    public static byte[] BHInfo(byte id, byte family, ushort fwVersion, ushort pdid, byte pages)
    {
        byte[] type = Encoding.ASCII.GetBytes("SYSAZA3-2-F-B-45");
        var p = new List<byte> { 2, 0, 0, 1, family, 20 << 2, 7, 15, 3, 0, (byte)type.Length };
        p.AddRange(type);
        p.AddRange(new byte[] { (byte)(fwVersion >> 8), (byte)fwVersion, 75, (byte)(pdid >> 8), (byte)pdid, 1, pages, 0 });
        return Frame(id, 0x21, p.ToArray());
    }

    /// <summary>Reply to page info 0x32: page, parameter count, page ID, attribute, name.</summary>
    public static byte[] PageInfo(byte id, byte page, byte count, string name)
    {
        var p = new List<byte> { page, count, 0, (byte)(100 + page), 0, (byte)name.Length };
        p.AddRange(Encoding.ASCII.GetBytes(name));
        return Frame(id, 0x32, p.ToArray());
    }

    /// <summary>Reply to parameter info 0x43 for a uint16 parameter readable and writable at every level.</summary>
    public static byte[] ParamInfo(byte id, byte page, byte nr, ushort uniqueID, ushort min, ushort max, ushort def, string name)
    {
        var p = new List<byte> { page, nr, (byte)(uniqueID >> 8), (byte)uniqueID, 0x00, 0x02, 0x3F, (byte)name.Length,
                                 (byte)(min >> 8), (byte)min, (byte)(max >> 8), (byte)max, (byte)(def >> 8), (byte)def };
        p.AddRange(Encoding.ASCII.GetBytes(name));
        return Frame(id, 0x43, p.ToArray());
    }

    /// <summary>
    /// A port that is not opened, with the ini-file manager, detector list and task queue the open
    /// would give it, and one detector (ID 5) whose boot info and descriptors (two pages: Gain
    /// 0..500 as ID 300, Delay 10..60 as ID 301) went through the ini-file manager's handler.
    /// </summary>
    public static Detector DetectorWithDescriptors(ushort pdid)
    {
        COMPort port = (COMPort)New("COMPort", "ttyTEST", null);
        Set(port, "EventLog", New("EventLog"));
        IniFileManager mgr = new IniFileManager(port);
        Set(port, "_iniFileManager", mgr);
        Set(port, "_taskQueueMutex", new Mutex());
        Set(port, "_taskQueue2", new Queue<COMPortTaskArgs>());
        port.detectorList = new DetectorList();
        Detector det = new Detector(5, port);
        port.detectorList.AddLast(det);
        Call(det, "DecodeBHInfo", BHInfo(5, 0, 100, pdid, 2));

        Action<MessageType, byte[]> arrive = (t, m) => Call(mgr, "comPort_COMPortDataHasArrived", port, new COMPortEventArgs(t, det, m));
        Set(det, "progress", 0);
        arrive(MessageType.DET_NEWPAGEINFO, PageInfo(5, 0, 1, "Setup"));
        arrive(MessageType.DET_NEWPAGEINFO, PageInfo(5, 1, 1, "Timing"));
        Set(det, "progress", -1);
        arrive(MessageType.DET_NEWPAGEINFO, null);
        Set(det, "progress", 50);
        arrive(MessageType.DET_INIFILEDATA, ParamInfo(5, 0, 0, 300, 0, 500, 100, "Gain"));
        arrive(MessageType.DET_INIFILEDATA, ParamInfo(5, 1, 0, 301, 10, 60, 20, "Delay"));
        Set(det, "progress", -1);
        arrive(MessageType.DET_INIFILEDATA, null);
        return det;
    }

    public static string DescriptorFile(ushort family, ushort pdid)
    {
        return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                      string.Format("ParamDescriptorFile_{0:D3}.{1:D3}.param", family, pdid));
    }
}

/// <summary>
/// A pseudo-terminal whose slave is linked as /dev/ttyUSB&lt;n&gt;, so SerialPort.GetPortNames lists
/// it. Opening it with Mono's SerialPort needs the modem-line shim of stubs/DetectorSim
/// (libptymodem.so) preloaded into the test process.
/// </summary>
sealed class PtyLink : IDisposable
{
    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc")] static extern int symlink(string target, string link);
    [DllImport("libc")] static extern int unlink(string path);
    [DllImport("libc")] static extern int close(int fd);
    [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr n);

    static int _made;
    readonly int _master;
    public readonly string Name;

    public PtyLink()
    {
        _master = posix_openpt(2 | 0x100);
        grantpt(_master);
        unlockpt(_master);
        string slave = Marshal.PtrToStringAnsi(ptsname(_master));
        for (int n = 600 + System.Diagnostics.Process.GetCurrentProcess().Id % 300 + Interlocked.Increment(ref _made) * 7; ; n++)
        {
            Name = "/dev/ttyUSB" + n;
            if (symlink(slave, Name) == 0) break;
        }
    }

    public void Remove() { unlink(Name); }

    public void Write(byte[] data) { write(_master, data, (IntPtr)data.Length); }

    public void Dispose() { unlink(Name); close(_master); }
}
