// Stand-in for the serial line to a parking base station: a pseudo-terminal whose slave is
// linked to a /dev/ttyUSB<N> name, so Mono's SerialPort lists and opens it like a USB adapter.
// Mono sets the modem lines (DTR/RTS) on open, which a pseudo-terminal lacks: the program runs
// with stubs/DetectorSim/ptymodem.c preloaded (LD_PRELOAD), as with the detector simulator.
using System;
using System.Runtime.InteropServices;

namespace BaseStationSim
{
    public sealed class Pty : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint n, int timeoutMs);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int unlink(string path);
        [DllImport("libc")] static extern IntPtr readlink(string path, byte[] buf, IntPtr size);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int cfsetspeed(byte[] termios, uint speed);

        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        const uint B38400 = 15;

        private int _master;
        private string _slaveName;
        private bool _hungUp;
        public string Link { get; private set; }

        /// <summary>
        /// Raw line at 38400 baud. A pseudo-terminal keeps no parity, so when the program opens
        /// the port at 9600 8E1 only the speed is a change it can see taking effect; without one
        /// its C library reports the settings as refused (EINVAL).
        /// </summary>
        private void ResetLine()
        {
            int fd = open(_slaveName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(fd, termios);
            cfmakeraw(termios);
            cfsetspeed(termios, B38400);
            tcsetattr(fd, 0, termios);
            close(fd);
        }

        /// <summary>
        /// Opens the pair and links the slave to link (e.g. /dev/ttyUSB7). A link left behind
        /// by an earlier run is replaced; any other file of that name is left alone.
        /// </summary>
        public Pty(string link)
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new InvalidOperationException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            string slave = Marshal.PtrToStringAnsi(ptsname(_master));
            _slaveName = slave;
            ResetLine();
            if ((long)readlink(link, new byte[256], (IntPtr)256) > 0)
                unlink(link);
            if (symlink(slave, link) != 0)
                throw new InvalidOperationException("cannot link " + link + ": errno " + Marshal.GetLastWin32Error());
            Link = link;
        }

        /// <summary>
        /// Bytes that arrived within timeoutMs, an empty array if none.
        /// </summary>
        public byte[] Read(int timeoutMs)
        {
            PollFd[] fds = { new PollFd { fd = _master, events = POLLIN } };
            if (poll(fds, 1, timeoutMs) <= 0)
                return new byte[0];
            if ((fds[0].revents & POLLIN) == 0)
            {
                // hung up: the program closed its end (or has not opened it yet)
                if (!_hungUp)
                    ResetLine();
                _hungUp = true;
                System.Threading.Thread.Sleep(timeoutMs);
                return new byte[0];
            }
            _hungUp = false;
            byte[] buf = new byte[1024];
            long n = (long)read(_master, buf, (IntPtr)buf.Length);
            if (n <= 0)
                return new byte[0];
            Array.Resize(ref buf, (int)n);
            return buf;
        }

        public void Write(byte[] data)
        {
            write(_master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            if (Link != null)
                unlink(Link);
            Link = null;
            if (_master >= 0) close(_master);
            _master = -1;
        }
    }
}
