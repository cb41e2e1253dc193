// Stand-in for a remote site: the TCP relay that 003_IxviRen's IPPort logs into (challenge and
// SHA-1 answer), asks for its port list, opens and closes ports on, and sends requests through
// (command 32); each answer of the line comes back as 33, silence as 34. Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DetectorSim
{
    public class RelayServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, Bus> _buses;
        private readonly string _password;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _stopped;

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public RelayServer(IEnumerable<Bus> buses, string password, int port)
        {
            _buses = buses.ToDictionary(b => b.Port.name);
            _password = password ?? "";
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "relay accept" }.Start();
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "relay client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var open = new HashSet<string>();
            byte[] challenge = null;
            bool authorized = false;
            try
            {
                Stream s = client.GetStream();
                while (!_stopped)
                {
                    int command = ReadInt(s);
                    switch (command)
                    {
                        case 0x01: // challenge request
                            challenge = new byte[16];
                            new Random().NextBytes(challenge);
                            Send(s, Int(0x02), Int(challenge.Length), challenge);
                            break;
                        case 0x03: // challenge code: SHA-1 of the challenge followed by the UTF-16 password
                            byte[] hash = ReadBytes(s, ReadInt(s));
                            byte[] pw = Encoding.Unicode.GetBytes(_password);
                            byte[] expected = challenge == null ? null
                                : new SHA1Managed().ComputeHash(challenge.Concat(pw).ToArray());
                            authorized = expected != null && expected.SequenceEqual(hash);
                            Send(s, Int(0x04), Int(authorized ? 1 : 0));
                            break;
                        case 0x10: // port list
                            if (authorized)
                                Send(s, Int(0x11), Int(_buses.Count), Ascii(string.Concat(_buses.Keys.Select(n => n + "\n"))));
                            break;
                        case 0x40: // open port
                            string toOpen = ReadName(s);
                            bool ok = authorized && _buses.ContainsKey(toOpen);
                            if (ok) open.Add(toOpen);
                            Send(s, Int(ok ? 0x41 : 0x42), Ascii(toOpen + "\n"));
                            break;
                        case 0x50: // close port
                            string toClose = ReadName(s);
                            open.Remove(toClose);
                            Send(s, Int(0x51), Ascii(toClose + "\n"));
                            break;
                        case 0x20: // write to port
                            WriteToPort(s, open);
                            break;
                        default:
                            throw new IOException("unknown relay command " + command);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                client.Close();
                lock (_clients) _clients.Remove(client);
            }
        }

        /// <summary>Each request of the stream goes onto the line in turn; a request with timeout 0
        /// gets no answer back, others the line's answer (33) or, after timeout × (retries + 1) of
        /// silence, a timeout (34).</summary>
        private void WriteToPort(Stream s, HashSet<string> open)
        {
            string name = ReadName(s);
            int txId = ReadInt(s);
            int count = ReadInt(s);
            for (int i = 0; i < count; i++)
            {
                int timeout = ReadInt(s);
                int retries = ReadInt(s);
                byte[] body = ReadBytes(s, ReadInt(s));
                Bus bus;
                byte[] reply = open.Contains(name) && _buses.TryGetValue(name, out bus) ? bus.Process(body) : null;
                if (timeout <= 0)
                    continue;
                if (reply != null)
                    Send(s, Int(0x21), Ascii(name + "\n"), Int(txId), Int(reply.Length), reply);
                else
                {
                    Thread.Sleep(Math.Min(timeout * (retries + 1), 5000));
                    Send(s, Int(0x22), Ascii(name + "\n"), Int(txId));
                }
            }
        }

        private static byte[] Int(int v) { return BitConverter.GetBytes(v); }
        private static byte[] Ascii(string v) { return Encoding.ASCII.GetBytes(v); }

        private static void Send(Stream s, params byte[][] parts)
        {
            byte[] all = parts.SelectMany(p => p).ToArray();
            lock (s) s.Write(all, 0, all.Length);
        }

        private static int ReadInt(Stream s)
        {
            return BitConverter.ToInt32(ReadBytes(s, 4), 0);
        }

        private static byte[] ReadBytes(Stream s, int n)
        {
            if (n < 0 || n > 1 << 20)
                throw new IOException("bad length");
            var b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return b;
        }

        private static string ReadName(Stream s)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) != '\n'; )
            {
                if (b < 0) throw new EndOfStreamException();
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
            lock (_clients)
                foreach (TcpClient c in _clients.ToList())
                    c.Close();
        }
    }
}
