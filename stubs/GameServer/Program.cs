// Stands in for the game's web server (stubs/GameServer), not rebuilt: an HttpListener on 127.0.0.1 that keeps
// accounts and everything they own in memory and answers each call from that state. This file: start, HTTP plumbing, helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>One call: query and form fields together, the raw body, and the user its token names (null when none).</summary>
    public sealed class Request
    {
        public string Path;
        public byte[] Body;
        public User User;
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();

        public string this[string key] => Fields.TryGetValue(key, out var v) ? v : "";
        public bool Has(string key) => Fields.ContainsKey(key);
        public double Num(string key) => double.TryParse(this[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        public int Int(string key) => (int)Num(key);
    }

    public sealed class Reply
    {
        public int Status = 200;
        public string Type = "application/json";
        public byte[] Body;

        public static Reply Of(string text, int status = 200, string type = "text/plain") => new Reply { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(text) };
    }

    public static partial class Server
    {
        /// <summary>Exact paths, and path prefixes (ending in '/') for the files and shop orders served under a folder.</summary>
        static readonly Dictionary<string, Func<Request, object>> routes = new Dictionary<string, Func<Request, object>>();
        static readonly Dictionary<string, Func<Request, object>> prefixes = new Dictionary<string, Func<Request, object>>();
        static readonly Random random = new Random();
        /// <summary>The version /game_version reports: second argument, else GAME_SERVER_VERSION, else the game's own buildVersion.</summary>
        public static string Version;
        static int port;

        public static int Main(string[] args)
        {
            port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Version = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_VERSION") ?? "1.0.0";
            MapAccounts();
            MapShop();
            MapGames();
            MapEvents();
            MapMedia();
            Seed();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            Console.Out.Flush();
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null) { }
                listener.Stop();
            }) { IsBackground = true }.Start();

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                Answer(context);
            }
            return 0;
        }

        static void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                Request request = Read(context.Request);
                Func<Request, object> handler = routes.TryGetValue(request.Path, out var h) ? h
                    : prefixes.Where(p => request.Path.StartsWith(p.Key, StringComparison.Ordinal)).OrderByDescending(p => p.Key.Length).Select(p => p.Value).FirstOrDefault();
                reply = handler == null ? Reply.Of("no such path: " + request.Path, 404) : Wrap(handler(request));
            }
            catch (Exception e)
            {
                reply = Reply.Of(e.Message, 500);
            }
            Console.Error.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + reply.Status);
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Type;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        static Reply Wrap(object answer)
        {
            switch (answer)
            {
                case Reply r: return r;
                case JToken j: return Reply.Of(j.ToString(Formatting.None), 200, "application/json");
                default: return Reply.Of(answer?.ToString() ?? "", 200, "application/json");
            }
        }

        static Request Read(HttpListenerRequest http)
        {
            var request = new Request { Path = http.Url.AbsolutePath };
            using (var ms = new MemoryStream())
            {
                http.InputStream.CopyTo(ms);
                request.Body = ms.ToArray();
            }
            AddFields(request, http.Url.Query.TrimStart('?'));
            if ((http.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)) AddFields(request, Encoding.UTF8.GetString(request.Body));
            foreach (Cookie cookie in http.Cookies)
            {
                request.Cookies[cookie.Name] = cookie.Value;
            }
            tokens.TryGetValue(request["token"], out request.User);
            return request;
        }

        static void AddFields(Request request, string text)
        {
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                request.Fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        /// <summary>A path any caller may use.</summary>
        static void Open(string path, Func<Request, object> handler) => routes[path] = handler;

        /// <summary>A path for a signed-in user; without a known token it answers 200 with status "error".</summary>
        static void On(string path, Func<User, Request, object> handler) =>
            routes[path] = r => r.User == null ? Error("Please sign in first.") : handler(r.User, r);

        /// <summary>An object from key/value pairs; whole numbers are written without a decimal point (the game parses them with int.Parse).</summary>
        public static JObject J(params object[] pairs)
        {
            var o = new JObject();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                object v = pairs[i + 1];
                o[(string)pairs[i]] = v is JToken t ? t : v is double d ? new JValue(Whole(d)) : v == null ? JValue.CreateNull() : JToken.FromObject(v);
            }
            return o;
        }

        static object Whole(double d) => d == Math.Floor(d) && Math.Abs(d) < 9e15 ? (object)(long)d : d;

        /// <summary>The callers read the reason under message, messages or error, so all three carry it.</summary>
        public static JObject Error(string message) => J("status", "error", "message", message, "messages", message, "error", message);

        public static JObject Success(string message, params object[] more) => Merge(J("status", "success", "message", message, "messages", message), J(more));

        static JObject Merge(JObject a, JObject b)
        {
            a.Merge(b);
            return a;
        }

        static string Code(string prefix) => prefix + "-" + random.Next(100000, 999999).ToString(CultureInfo.InvariantCulture);

        static string Date(DateTime t) => t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        static string Time(DateTime t) => t.ToString("HH:mm", CultureInfo.InvariantCulture);

        static string Stamp(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
