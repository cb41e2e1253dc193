// Stand-in for the serial (RS485) adapter the detectors hang on: a pseudo-terminal whose slave is
// linked under a /dev/ttyUSB<N> name, so that SerialPort.GetPortNames lists it and the program
// opens it like a USB serial adapter. Requests written by the program reach the Bus; answers come
// back after the detectors' turnaround time. A simulated primary may poll the bus meanwhile.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DetectorSim
{
    public class PtySerial : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_SETFL = 4, POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint n, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] private static extern int unlink(string path);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr readlink(string path, byte[] buf, IntPtr n);

        private readonly Bus _bus;
        private readonly int _turnaroundMs;
        private readonly int _master, _slave;
        private volatile bool _stopped;
        private readonly Thread _reader, _primary;

        public readonly string SlavePath;
        public readonly string LinkPath;

        public PtySerial(Bus bus, string linkPath, int turnaroundMs)
        {
            _bus = bus;
            _turnaroundMs = turnaroundMs;
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
            // The simulator keeps the slave open itself, so the line stays up while the program
            // opens and closes its end.
            _slave = open(SlavePath, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(_slave, termios);
            cfmakeraw(termios);
            tcsetattr(_slave, 0, termios);
            fcntl(_master, F_SETFL, O_NONBLOCK);
            if (linkPath != null)
            {
                if ((long)readlink(linkPath, new byte[256], (IntPtr)256) >= 0)
                    unlink(linkPath);
                if (symlink(SlavePath, linkPath) != 0)
                    throw new IOException("cannot link " + linkPath + " to " + SlavePath + ": errno " + Marshal.GetLastWin32Error());
                LinkPath = linkPath;
            }
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "pty reader" };
            _reader.Start();
            _primary = new Thread(PrimaryLoop) { IsBackground = true, Name = "pty primary" };
            _primary.Start();
        }

        private readonly object _lineLock = new object();

        private void ReadLoop()
        {
            var splitter = new Frames.Splitter();
            var buf = new byte[4096];
            var fds = new[] { new PollFd { fd = _master, events = POLLIN } };
            while (!_stopped)
            {
                fds[0].revents = 0;
                if (poll(fds, 1, 100) <= 0)
                    continue;
                int n = (int)read(_master, buf, (IntPtr)buf.Length);
                if (n <= 0)
                {
                    Thread.Sleep(20); // no reader on the slave side yet, or nothing to read
                    continue;
                }
                foreach (byte[] frame in splitter.Add(buf, n))
                {
                    byte[] reply;
                    lock (_lineLock)
                        reply = _bus.Process(frame);
                    if (reply != null)
                    {
                        Thread.Sleep(_turnaroundMs);
                        Write(reply);
                    }
                }
            }
        }

        private void PrimaryLoop()
        {
            while (!_stopped)
            {
                int interval = _bus.Port.primaryPollMs;
                Thread.Sleep(interval > 0 ? interval : 50);
                if (interval > 0)
                    lock (_lineLock)
                    foreach (byte[] frame in _bus.PrimaryRound())
                        Write(frame);
            }
        }

        private void Write(byte[] data)
        {
            // The master is non-blocking: with nobody reading the slave, bytes that do not fit are
            // lost, as on a line nobody listens to.
            write(_master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            _stopped = true;
            _reader.Join(1000);
            _primary.Join(_bus.Port.primaryPollMs + 1000);
            if (LinkPath != null)
                unlink(LinkPath);
            close(_slave);
            close(_master);
        }
    }
}
