// Stand-in for the cloud that 001_TelmeTro, 010 and 013 talk to: a small local server on
// 127.0.0.1 (HttpListener) for the three APIs they call, seeded from a JSON file and keeping
// in memory what it is sent (devices, dataports, values with timestamps):
//   Portals REST API  /api/portals/v1/...   (HTTP Basic sign-in of a seeded user; a wrong one gets 401)
//   Data API          POST /provision/activate, GET/POST .../stack/alias  (header X-Exosite-CIK)
//   RPC endpoint      POST /onep:v1/rpc/process  (read, wait; auth by device or portal key)
// Start: mono CloudServer.exe PORT [SEED.json]   (default seed: cloud.json next to the program)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public class User { public string email; public string password; }
    public class PortalRec { public string id; public string rid; public string name; public string key; public List<string> devices = new List<string>(); }
    public class Port { public string rid; public string alias; public string name; public string unit = ""; public string meta = ""; public List<JArray> values = new List<JArray>(); }
    public class Device { public string rid; public string sn; public string model; public string vendor; public string name; public string status; public string key; public List<Port> dataports = new List<Port>(); }
    public class Store { public List<User> users = new List<User>(); public List<PortalRec> portals = new List<PortalRec>(); public List<Device> devices = new List<Device>(); }

    public class Server
    {
        const string PortalsPrefix = "/api/portals/v1/";
        readonly Store _store;
        readonly HttpListener _listener = new HttpListener();
        readonly Random _random = new Random();
        volatile bool _stopped;
        /// <summary>RPC waits in progress: a long poll listens for new values only once its wait is here.</summary>
        public volatile int Waiting;

        public Server(string seedJson)
        {
            _store = JsonConvert.DeserializeObject<Store>(seedJson);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CloudServer.exe PORT [SEED.json]");
                Environment.Exit(2);
            }
            string seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud.json");
            Server server = new Server(File.ReadAllText(seed));
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Cloud stand-in listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (!_stopped)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and ends waits in progress.</summary>
        public void Stop()
        {
            _stopped = true;
            lock (_store) Monitor.PulseAll(_store);
            _listener.Close();
        }

        void Handle(HttpListenerContext ctx)
        {
            int code = 200;
            string answer = "";
            try
            {
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (_store)
                {
                    if (path.StartsWith(PortalsPrefix))
                        code = Portals(ctx.Request, path.Substring(PortalsPrefix.Length).TrimEnd('/').Split('/'), body, out answer);
                    else if (path == "/provision/activate")
                        code = Activate(Form(body), out answer);
                    else if (path.EndsWith("/stack/alias"))
                        code = Alias(ctx.Request, body, out answer);
                    else if (path == "/onep:v1/rpc/process")
                        code = Rpc(body, out answer);
                    else
                        code = 404;
                }
            }
            catch (Exception ex)
            {
                code = 400;
                answer = ex.Message;
            }
            try
            {
                ctx.Response.StatusCode = code;
                if (code == 401)
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"portals\"");
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        // ---------------------------------------------------------------- Portals API

        int Portals(HttpListenerRequest request, string[] p, string body, out string answer)
        {
            answer = "";
            if (!SignedIn(request))
            {
                answer = "unauthorized";
                return 401;
            }
            string method = request.HttpMethod;
            if (p.Length == 3 && p[0] == "users" && p[2] == "portals" && method == "GET")
            {
                answer = new JArray(_store.portals.Select(x => new JObject(new JProperty("PortalID", x.id), new JProperty("PortalName", x.name), new JProperty("PortalRID", x.rid)))).ToString();
                return 200;
            }
            if (p.Length == 4 && p[0] == "users" && p[2] == "devices" && method == "GET")
            {
                answer = new JArray(p[3].Trim('[', ']').Split(',').Select(FindDevice).Where(d => d != null).Select(DeviceJson)).ToString();
                return 200;
            }
            if (p[0] == "portals" && p.Length >= 2)
            {
                PortalRec portal = _store.portals.FirstOrDefault(x => x.id == p[1]);
                if (portal == null)
                    return 404;
                if (p.Length == 2 && method == "GET")
                {
                    answer = PortalJson(portal).ToString();
                    return 200;
                }
                if (p.Length == 2 && method == "PUT")
                {
                    portal.name = (string)JObject.Parse(body).SelectToken("info.description.name") ?? portal.name;
                    answer = PortalJson(portal).ToString();
                    return 200;
                }
                if (p.Length == 3 && p[2] == "devices" && method == "GET")
                {
                    answer = new JArray(portal.devices.Select(FindDevice).Where(d => d != null).Select(DeviceJson)).ToString();
                    return 200;
                }
                if (p.Length == 3 && p[2] == "devices" && method == "POST")
                {
                    JObject req = JObject.Parse(body);
                    string sn = (string)req["sn"];
                    if (_store.devices.Any(d => string.Equals(d.sn, sn, StringComparison.OrdinalIgnoreCase)))
                    {
                        answer = "serial number in use";
                        return 409;
                    }
                    Device device = new Device { rid = NewKey(), sn = sn, model = (string)req["model"], vendor = (string)req["vendor"], name = sn, status = "notactivated" };
                    _store.devices.Add(device);
                    portal.devices.Add(device.rid);
                    answer = DeviceJson(device).ToString();
                    return 201;
                }
                return 404;
            }
            if (p[0] == "devices" && p.Length >= 2)
            {
                Device device = FindDevice(p[1]);
                if (device == null)
                    return 404;
                if (p.Length == 2 && method == "GET")
                {
                    answer = DeviceJson(device).ToString();
                    return 200;
                }
                if (p.Length == 2 && method == "PUT")
                {
                    device.name = (string)JObject.Parse(body).SelectToken("info.description.name") ?? device.name;
                    answer = DeviceJson(device).ToString();
                    return 200;
                }
                if (p.Length == 2 && method == "DELETE")
                {
                    _store.devices.Remove(device);
                    foreach (PortalRec portal in _store.portals)
                        portal.devices.Remove(device.rid);
                    return 204;
                }
                if (p.Length == 3 && p[2] == "data-sources" && method == "GET")
                {
                    answer = new JArray(device.dataports.Select(DataSourceJson)).ToString();
                    return 200;
                }
                return 404;
            }
            if (p[0] == "data-sources" && p.Length >= 2)
            {
                Port port = _store.devices.SelectMany(d => d.dataports).FirstOrDefault(x => x.rid == p[1]);
                if (port == null)
                    return 404;
                if (p.Length == 2 && method == "GET")
                {
                    answer = DataSourceJson(port).ToString();
                    return 200;
                }
                if (p.Length == 2 && method == "PUT")
                {
                    JObject req = JObject.Parse(body);
                    port.name = (string)req.SelectToken("info.description.name") ?? port.name;
                    port.meta = (string)req.SelectToken("info.description.meta") ?? port.meta;
                    answer = DataSourceJson(port).ToString();
                    return 200;
                }
                if (p.Length == 3 && p[2] == "data" && method == "GET")
                {
                    answer = Records(port, request.QueryString).ToString();
                    return 200;
                }
                if (p.Length == 3 && p[2] == "data" && method == "DELETE")
                {
                    long start = long.Parse(request.QueryString["starttime"]), end = long.Parse(request.QueryString["endtime"]);
                    port.values.RemoveAll(v => (long)v[0] >= start && (long)v[0] <= end);
                    return 204;
                }
                if (p.Length == 3 && p[2] == "json" && method == "POST")
                {
                    AddValue(port, body);
                    return 204;
                }
            }
            return 404;
        }

        bool SignedIn(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
                return false;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            return pair.Length == 2 && _store.users.Any(u => u.email == pair[0] && u.password == pair[1]);
        }

        JObject PortalJson(PortalRec portal)
        {
            return new JObject(
                new JProperty("id", portal.id),
                new JProperty("rid", portal.rid),
                new JProperty("info", new JObject(
                    new JProperty("description", new JObject(new JProperty("name", portal.name))),
                    new JProperty("key", portal.key))));
        }

        JObject DeviceJson(Device device)
        {
            var aliases = new JObject(device.dataports.Select(x => new JProperty(x.rid, new JArray(x.alias))));
            return new JObject(
                new JProperty("rid", device.rid),
                new JProperty("sn", device.sn),
                new JProperty("model", device.model),
                new JProperty("vendor", device.vendor),
                new JProperty("info", new JObject(
                    new JProperty("basic", new JObject(new JProperty("status", device.status))),
                    new JProperty("description", new JObject(new JProperty("name", device.name))),
                    new JProperty("key", device.status == "activated" ? device.key : null),
                    new JProperty("aliases", aliases))));
        }

        JObject DataSourceJson(Port port)
        {
            return new JObject(
                new JProperty("rid", port.rid),
                new JProperty("unit", port.unit),
                new JProperty("info", new JObject(
                    new JProperty("description", new JObject(new JProperty("name", port.name), new JProperty("meta", port.meta), new JProperty("unit", port.unit))),
                    new JProperty("storage", new JObject(
                        new JProperty("count", port.values.Count),
                        new JProperty("first", port.values.Count > 0 ? port.values[0][0] : 0),
                        new JProperty("last", port.values.Count > 0 ? port.values[port.values.Count - 1][0] : 0))))),
                new JProperty("data", new JArray(port.values.Skip(Math.Max(0, port.values.Count - 1)))));
        }

        /// <summary>Values between starttime and endtime (unix seconds), newest first unless sort=asc, at most limit (default 1).</summary>
        static JArray Records(Port port, System.Collections.Specialized.NameValueCollection q)
        {
            long start = q["starttime"] != null ? long.Parse(q["starttime"]) : long.MinValue;
            long end = q["endtime"] != null ? long.Parse(q["endtime"]) : long.MaxValue;
            int limit = q["limit"] != null ? int.Parse(q["limit"]) : 1;
            IEnumerable<JArray> selected = port.values.Where(v => (long)v[0] >= start && (long)v[0] <= end);
            if (q["sort"] != "asc")
                selected = selected.Reverse();
            return new JArray(selected.Take(limit));
        }

        void AddValue(Port port, string value)
        {
            port.values.Add(new JArray((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds, value));
            Monitor.PulseAll(_store);
        }

        Device FindDevice(string rid)
        {
            return _store.devices.FirstOrDefault(d => d.rid == rid);
        }

        string NewKey()
        {
            var b = new StringBuilder();
            for (int i = 0; i < 40; i++)
                b.Append("0123456789abcdef"[_random.Next(16)]);
            return b.ToString();
        }

        // ---------------------------------------------------------------- Data API

        int Activate(Dictionary<string, string> form, out string answer)
        {
            answer = "";
            string sn = form.ContainsKey("sn") ? form["sn"] : null;
            Device device = _store.devices.FirstOrDefault(d => string.Equals(d.sn, sn, StringComparison.OrdinalIgnoreCase) && (!form.ContainsKey("model") || d.model == form["model"]));
            if (device == null || device.status != "notactivated")
                return 409;
            device.status = "activated";
            device.key = NewKey();
            answer = device.key;
            return 200;
        }

        int Alias(HttpListenerRequest request, string body, out string answer)
        {
            answer = "";
            Device device = _store.devices.FirstOrDefault(d => d.status == "activated" && d.key != null && d.key == request.Headers["X-Exosite-CIK"]);
            if (device == null)
            {
                answer = "unauthorized";
                return 401;
            }
            if (request.HttpMethod == "POST")
                foreach (var pair in Form(body))
                {
                    Port port = device.dataports.FirstOrDefault(x => x.alias == pair.Key);
                    if (port == null)
                        return 400;
                    AddValue(port, pair.Value);
                }
            string query = request.Url.Query.TrimStart('?');
            if (query.Length == 0)
                return request.HttpMethod == "POST" ? 204 : 400;
            var read = new List<string>();
            foreach (string alias in query.Split('&').Select(Unescape))
            {
                Port port = device.dataports.FirstOrDefault(x => x.alias == alias);
                if (port != null && port.values.Count > 0)
                    read.Add(Uri.EscapeDataString(alias) + "=" + Uri.EscapeDataString((string)port.values[port.values.Count - 1][1]));
            }
            answer = string.Join("&", read);
            return 200;
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
            return form;
        }

        // ---------------------------------------------------------------- RPC

        int Rpc(string body, out string answer)
        {
            JObject req = JObject.Parse(body);
            string cik = (string)req.SelectToken("auth.cik");
            var results = new JArray();
            foreach (JToken call in (JArray)req["calls"])
            {
                string rid = (string)call["arguments"][0];
                JObject options = call["arguments"].Count() > 1 ? (JObject)call["arguments"][1] : new JObject();
                Device device = _store.devices.FirstOrDefault(d => d.dataports.Any(x => x.rid == rid));
                Port port = device == null ? null : device.dataports.First(x => x.rid == rid);
                var result = new JObject(new JProperty("id", call["id"]));
                results.Add(result);
                if (port == null)
                    result["status"] = "invalid";
                else if (cik == null || !((device.status == "activated" && cik == device.key) || _store.portals.Any(x => x.key == cik && x.devices.Contains(device.rid))))
                    result["status"] = "restricted";
                else if ((string)call["procedure"] == "read")
                {
                    var q = new System.Collections.Specialized.NameValueCollection();
                    foreach (JProperty o in options.Properties())
                        q[o.Name] = (string)o.Value;
                    result["status"] = "ok";
                    result["result"] = Records(port, q);
                }
                else if ((string)call["procedure"] == "wait")
                {
                    int count = port.values.Count;
                    DateTime until = DateTime.UtcNow.AddMilliseconds(options["timeout"] != null ? (int)options["timeout"] : 0);
                    Waiting++;
                    for (TimeSpan left = until - DateTime.UtcNow; port.values.Count == count && !_stopped && left > TimeSpan.Zero; left = until - DateTime.UtcNow)
                        Monitor.Wait(_store, left);
                    Waiting--;
                    if (port.values.Count > count)
                    {
                        result["status"] = "ok";
                        result["result"] = port.values[count];
                    }
                    else
                        result["status"] = "expire";
                }
                else
                    result["status"] = "invalid";
            }
            answer = results.ToString();
            return 200;
        }
    }
}
