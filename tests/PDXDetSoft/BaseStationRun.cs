using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BaseStationSim;
using IxviRen;
using PD_X_DetSoft;

namespace PDXDetSoftTests
{
    /// <summary>
    /// A base-station container as the program starts it (002 FormTree "BaseStation settings"):
    /// the port opened by the library, its serial events detached, pdContainer started on it,
    /// against the base-station stand-in on a pseudo-terminal.
    /// </summary>
    internal sealed class BaseStationRun : IDisposable
    {
        public readonly Simulator Sim;
        public readonly COMPort Port;
        public readonly pdContainer Container;
        public readonly List<string> Found = new List<string>(), Removed = new List<string>();
        public readonly string Dir;
        public Form Placed;

        public BaseStationRun(string input, int family)
        {
            Dir = Path.Combine(Path.GetTempPath(), "bs" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "bs.txt"), input);
            string link = null;
            for (int n = 40 + new Random().Next(100); link == null; n++)
                if (!File.Exists("/dev/ttyUSB" + n))
                    link = "/dev/ttyUSB" + n;
            settingsCamera.xmlFileName = Path.Combine(Dir, "cameraSettings.xml");
            LorbeTec.LogSystem.CreateLogSystem();
            Sim = new Simulator(Station.Load(Path.Combine(Dir, "bs.txt")), link);
            SelbeFenLib lib = SelbeFenLib.GetSelbeFenLib();
            Port = lib.GetPortByName(link);
            lib.OpenPort(Port);
            Port.DetachToSerialPortEvents();
            Detector det = new Detector(Sim.Station.Address, Port);
            det.BHFamily = (byte)family;
            Container = new pdContainer(Port, det);
            Container.FormPositionRequest += (s, form) => Placed = form;
            Container.NewPODFound += (s, pod) => { lock (Found) Found.Add(pod.mac); };
            Container.PODRemoved += (s, pod) => { lock (Removed) Removed.Add(pod.mac); };
            Container.Start();
        }

        /// <summary>
        /// Runs body with a container on a thread of its own: the windows the container opens
        /// take over that thread's synchronization context, which must not be xunit's.
        /// </summary>
        public static void Test(string input, Action<BaseStationRun> body, int family = 8)
        {
            Exception failure = null;
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    using (BaseStationRun run = new BaseStationRun(input, family))
                        body(run);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            t.IsBackground = true;
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
            t.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        public BaseStation Bs { get { return Container.GetBaseStation(); } }

        /// <summary>Pumps the window messages of this thread until cond holds.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (cond())
                    return true;
                System.Threading.Thread.Sleep(20);
            }
            return cond();
        }

        /// <summary>The folder of the day's log files.</summary>
        public static string TodaysLogs
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LOGS_" + DateTime.Now.ToString("yyMMdd")); }
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Hands an order to the base station as its list window does.</summary>
        public void BsEvent(string name, params object[] data)
        {
            Type events = typeof(pdContainer).Assembly.GetType("PD_X_DetSoft.TePdBsEvent");
            typeof(BaseStation).GetMethod("eventHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Bs, new object[] { this, Enum.Parse(events, name), data.Length > 0 ? data : null, null });
        }

        /// <summary>The handler the base station hung on one of its list window's events.</summary>
        public Delegate FormEvent(string name)
        {
            return (Delegate)Field(Field(Bs, "tnListForm"), name);
        }

        public static object Invoke(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        public List<tn> Tns { get { return (List<tn>)Field(Bs, "tnList"); } }

        public tn Tn(string mac)
        {
            return Tns.Find(t => t.mac == mac);
        }

        /// <summary>The detector list window's lines, as shown.</summary>
        public List<string[]> Lines()
        {
            ListView list = (ListView)Field(Field(Bs, "tnListForm"), "listView");
            List<string[]> lines = new List<string[]>();
            foreach (ListViewItem item in list.Items)
            {
                string[] cells = new string[item.SubItems.Count];
                for (int i = 0; i < cells.Length; i++)
                    cells[i] = item.SubItems[i].Text;
                lines.Add(cells);
            }
            return lines;
        }

        public void Dispose()
        {
            Container.Stop();
            WaitFor(() => false, 300);
            Port.Close();
            Sim.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
