// Stand-in for the outside services that the program and its libraries call: the breach service (all breaches,
// the breaches of an address, the password range), the translation service and the access-code mail. It is no
// real service: it serves the invented records of data.json, under any base path.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    public class Program
    {
        /// <summary>
        /// mono ServiceStandIn.exe [listening address], by default http://127.0.0.1:8080/
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            new StandInServer(prefix).Start();
            Console.WriteLine("Listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class StandInServer
    {
        /// <summary>
        /// The breach service's own limit: breachedaccount requests closer together than this get 429.
        /// </summary>
        private static readonly TimeSpan AccountRequestGap = TimeSpan.FromSeconds(1.5);
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private DateTime _lastAccountRequest = DateTime.MinValue;

        /// <summary>
        /// The access codes mailed so far, by address.
        /// </summary>
        public ConcurrentDictionary<string, string> AccessCodes { get; } = new ConcurrentDictionary<string, string>();

        public StandInServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            using (var reader = new StreamReader(typeof(StandInServer).Assembly.GetManifestResourceStream("data.json")))
            {
                _data = JObject.Parse(reader.ReadToEnd());
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string last = Uri.UnescapeDataString(path[path.Length - 1]);
            string resource = path.Length > 1 ? path[path.Length - 2] : "";
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            int status = 200;
            string body = "";

            if (last == "breaches")
                body = _data["breaches"].ToString();
            else if (resource == "breachedaccount")
                body = BreachedAccount(last, out status);
            else if (resource == "range")
                body = Range(last);
            else if (last == "translate")
                body = Translate(form["text"], form["target"]);
            else if (last == "accesscode")
            {
                AccessCodes[form["mail"]] = form["code"];
                Console.WriteLine("Access code for " + form["mail"] + ": " + form["code"]);
            }
            else
                status = 404;

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string BreachedAccount(string address, out int status)
        {
            lock (_listener)
            {
                bool tooSoon = DateTime.UtcNow - _lastAccountRequest < AccountRequestGap;
                _lastAccountRequest = DateTime.UtcNow;
                if (tooSoon)
                {
                    status = 429;
                    return "Rate limit exceeded";
                }
            }

            var names = _data["accounts"][address.ToLowerInvariant()]?.Values<string>().ToList();
            if (names == null)
            {
                status = 404;
                return "";
            }
            status = 200;
            return new JArray(_data["breaches"].Where(breach => names.Contains((string) breach["Name"]))).ToString();
        }

        /// <summary>
        /// Lines "SUFFIX:COUNT" for every listed password whose SHA-1 starts with the given five characters.
        /// </summary>
        private string Range(string prefix)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Join("\r\n", ((JObject) _data["passwords"]).Properties()
                    .Select(p => new { Hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(p.Name))).Replace("-", ""), Count = (long) p.Value })
                    .Where(p => p.Hash.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Hash.Substring(5) + ":" + p.Count));
            }
        }

        /// <summary>
        /// No real translation: the text comes back marked with the target language; an empty text is an error.
        /// </summary>
        private static string Translate(string text, string target)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new JObject { ["meta"] = new JObject { ["status"] = 400, ["errorMessage"] = "No text to translate", ["customerMessage"] = "Please give a text." } }.ToString();
            return new JObject { ["meta"] = new JObject { ["status"] = 200 }, ["data"] = new JObject { ["translatedText"] = "[" + target + "] " + text } }.ToString();
        }
    }
}
