// Stand-in for the game's HTTP backend and asset-bundle host (an in-process HttpListener), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LitJson;

namespace Server
{
    /// <summary>One POST to a backend action: form fields, the parsed "d" JSON and the caller's account.</summary>
    public class Req
    {
        public Dictionary<string, byte[]> Form;
        public JsonData D;
        public Account A;
    }

    /// <summary>Marks a backend action with its path in PHP.actions; Open = answered without a session.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public readonly string Path;
        public bool Open;
        public ActionAttribute(string path) => Path = path;
    }

    public partial class Backend : IDisposable
    {
        readonly string resources;
        readonly Dictionary<string, (bool open, Func<Req, JsonData> act)> actions;
        HttpListener listener;
        JsonData lab;
        int lastAccountId, lastCarId;

        /// <summary>Guards all state; every request runs inside it.</summary>
        public readonly object Sync = new object();
        public readonly List<Account> Accounts = new List<Account>();
        /// <summary>stubs/Server/config.json: start currencies, start car, prices, configs.</summary>
        public JsonData Config;
        /// <summary>Receives what a real server would mail (verification codes) and request faults.</summary>
        public Action<string> Log = Console.WriteLine;
        public int Port { get; private set; }
        public string PHPUrl => "http://127.0.0.1:" + Port + "/";
        public string BundlesUrl => PHPUrl + "bundles/";

        /// <summary>dataFile: where the players are kept across starts (see BackendStore); null: in memory only.</summary>
        public Backend(string resourcesPath, string dataFile = null)
        {
            resources = resourcesPath;
            this.dataFile = dataFile;
            using (var s = typeof(Backend).Assembly.GetManifestResourceStream("config.json"))
                Config = JsonMapper.ToObject(new StreamReader(s).ReadToEnd());
            actions = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(m => (m, a: m.GetCustomAttribute<ActionAttribute>())).Where(x => x.a != null)
                .ToDictionary(x => x.a.Path, x => (x.a.Open, (Func<Req, JsonData>)x.m.CreateDelegate(typeof(Func<Req, JsonData>), this)));
            Load();
        }

        /// <summary>Starts listening on 127.0.0.1; port 0 picks a free one. Returns the port.</summary>
        public int Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Port = port;
            Task.Run(Listen);
            return port;
        }

        public void Dispose()
        {
            try { listener?.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        async Task Listen()
        {
            var l = listener;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var q = ctx.Request;
            var rs = ctx.Response;
            string path = q.Url.AbsolutePath.TrimStart('/');
            byte[] body = null;
            try
            {
                if (q.HttpMethod == "GET")
                    body = Get(path, rs);
                else
                    body = Encoding.UTF8.GetBytes(Post(path, ReadForm(q)).ToJson());
            }
            catch (Exception e)
            {
                Log?.Invoke("server: " + path + " " + e);
                body = Encoding.UTF8.GetBytes(Err("server_error").ToJson());
            }
            if (body == null)
                rs.StatusCode = 404;
            else
                rs.OutputStream.Write(body, 0, body.Length);
            rs.Close();
        }

        /// <summary>Bundle host (bundles/&lt;platform&gt;/&lt;name&gt;) and avatars (game/avatar/&lt;id&gt;).</summary>
        byte[] Get(string path, HttpListenerResponse rs)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("game/avatar/"))
                lock (Sync)
                    return ById(name)?.Avatar ?? new byte[0];
            if (!path.StartsWith("bundles/"))
                return null;
            string file = Path.Combine(resources, name);
            if (name != "versions.json" && name != "short_versions.json")
            {
                string dir = Path.Combine(resources, "Bundles");
                file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
                if (file != null)
                    rs.Headers["X-Asset-File"] = Path.GetFileName(file);
            }
            return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        JsonData Post(string path, Dictionary<string, byte[]> form)
        {
            if (!actions.TryGetValue(path, out var action))
                return Err("unknown_action");
            var r = new Req { Form = form, D = Obj() };
            if (form.TryGetValue("d", out var d))
                r.D = JsonMapper.ToObject(Encoding.UTF8.GetString(d));
            lock (Sync)
            {
                if (!action.open)
                {
                    string u = Field(form, "u"), i = Field(form, "i");
                    r.A = Accounts.FirstOrDefault(a => a.Id.ToString() == u && a.Session != null && a.Session == i);
                    if (r.A == null)
                        return Reply("unauthorized");
                }
                return Saved(action.act(r));
            }
        }

        JsonData Saved(JsonData reply)
        {
            Save();
            return reply;
        }

        Account ById(string id) => Accounts.FirstOrDefault(a => a.Id.ToString() == id);

        static string Field(Dictionary<string, byte[]> form, string key) =>
            form.TryGetValue(key, out var v) ? Encoding.UTF8.GetString(v) : null;

        /// <summary>Reads url-encoded or multipart form fields (multipart values kept as raw bytes).</summary>
        static Dictionary<string, byte[]> ReadForm(HttpListenerRequest q)
        {
            var ms = new MemoryStream();
            q.InputStream.CopyTo(ms);
            var form = new Dictionary<string, byte[]>();
            var boundary = Regex.Match(q.ContentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                foreach (var pair in Encoding.UTF8.GetString(ms.ToArray()).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    form[Unescape(kv[0])] = Encoding.UTF8.GetBytes(kv.Length > 1 ? Unescape(kv[1]) : "");
                }
                return form;
            }
            foreach (var part in Encoding.Latin1.GetString(ms.ToArray()).Split("--" + boundary.Groups[1].Value))
            {
                int h = part.IndexOf("\r\n\r\n");
                var name = h < 0 ? null : Regex.Match(part.Substring(0, h), ";\\s*name=\"?([^\";\r\n]*)");
                if (name == null || !name.Success)
                    continue;
                string v = part.Substring(h + 4);
                form[name.Groups[1].Value] = Encoding.Latin1.GetBytes(v.EndsWith("\r\n") ? v.Substring(0, v.Length - 2) : v);
            }
            return form;
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        #region Json helpers
        public static JsonData Obj()
        {
            var j = new JsonData();
            j.SetJsonType(JsonType.Object);
            return j;
        }

        public static JsonData Arr(IEnumerable<JsonData> items = null)
        {
            var j = new JsonData();
            j.SetJsonType(JsonType.Array);
            foreach (var x in items ?? Enumerable.Empty<JsonData>())
                j.Add(x);
            return j;
        }

        static JsonData Copy(JsonData j) => JsonMapper.ToObject(j.ToJson());

        /// <summary>{r:code}; r "1" is success.</summary>
        static JsonData Reply(string r)
        {
            var j = Obj();
            j["r"] = r;
            return j;
        }

        static JsonData Ok() => Reply("1");

        /// <summary>An error the client shows as a message key ("c":"0" = keep running).</summary>
        static JsonData Err(string key)
        {
            var j = Reply(key);
            j["c"] = "0";
            return j;
        }

        /// <summary>Adds u:{gold,silver,crystal}, read by Core.OnUpdates.</summary>
        static JsonData WithMoney(JsonData j, Account a)
        {
            var u = Obj();
            u["gold"] = a.Gold;
            u["silver"] = a.Silver;
            u["crystal"] = a.Crystal;
            j["u"] = u;
            return j;
        }

        static string Str(JsonData d, string key) =>
            d != null && d.IsObject && d.ContainsKey(key) && d[key] != null ? d[key].ToString() : null;

        static int Int(JsonData d, string key)
        {
            if (d == null || !d.IsObject || !d.ContainsKey(key) || d[key] == null)
                return 0;
            var v = d[key];
            return v.IsInt ? (int)v : v.IsLong ? (int)(long)v : v.IsDouble ? (int)(double)v : int.TryParse(v.ToString(), out int n) ? n : 0;
        }

        static double Num(JsonData d, string key)
        {
            var v = d != null && d.ContainsKey(key) ? d[key] : null;
            return v == null ? 0 : v.IsDouble ? (double)v : Int(d, key);
        }

        static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        #endregion
    }
}
