// Stand-in for the EasyPark web service that 006_EasyPark talks to: a small local server on
// 127.0.0.1 (HttpListener) that checks the HTTP Basic sign-in of one user and keeps in memory
// the parking areas and sensors it is sent:
//   POST /sensor/register/parkingarea  {"country","city","zoneId","latitude","longitude"}
//   POST /sensor/import                {"latitude","longitude","status","id","zoneId"}
// A missing or wrong sign-in gets 401, a body that is not a JSON object 400.
// Start: mono EasyParkServer.exe PORT USER PASSWORD, then point the EasyPark setting ServiceUrl
// at http://127.0.0.1:PORT/sensor/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace EasyParkServer
{
    public class Server
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _authorization;
        Thread _thread;

        /// <summary>Registered parking areas by zoneId, as last sent.</summary>
        public readonly Dictionary<string, JObject> ParkingAreas = new Dictionary<string, JObject>();
        /// <summary>Sensors by id, as last sent (an update replaces the earlier record).</summary>
        public readonly Dictionary<string, JObject> Sensors = new Dictionary<string, JObject>();
        public TextWriter Log = TextWriter.Null;

        public Server(string user, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: EasyParkServer.exe PORT USER PASSWORD");
                Environment.Exit(2);
            }
            Server server = new Server(args[1], args[2]) { Log = Console.Out };
            server.Start(int.Parse(args[0]));
            Console.WriteLine("EasyPark stand-in listening on http://127.0.0.1:" + args[0] + "/sensor/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
            _thread.Join();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.Headers["Authorization"] != _authorization)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"EasyPark\"");
                return;
            }

            Dictionary<string, JObject> store;
            string key;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/sensor/register/parkingarea")
            {
                store = ParkingAreas;
                key = "zoneId";
            }
            else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/sensor/import")
            {
                store = Sensors;
                key = "id";
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }

            JObject record;
            try
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    record = JObject.Parse(reader.ReadToEnd());
            }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
                return;
            }
            lock (store)
                store[(string)record[key] ?? ""] = record;
            Log.WriteLine(request.Url.AbsolutePath + " " + record.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.StatusCode = 200;
        }
    }
}
