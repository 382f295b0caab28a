// Stand-in for the maker's servers (content/update, cloud, licence): the HTTP API the clients call, state in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Server
{
    public static class ServerHost
    {
        /// <summary>Serves on 127.0.0.1 and localhost at the port until the returned handle is disposed.</summary>
        public static IDisposable Start(int port, string contentFolder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            var service = new Service(contentFolder);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => service.Handle(context));
                    }
                    catch (Exception)
                    {
                        // the listener was closed
                        break;
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }

    internal class Refusal : Exception
    {
        public readonly int Status;

        public Refusal(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    internal class Service
    {
        private const string WrongCredentials = "Wrong email or password.";
        private static readonly string[] LicenceActions = { "login", "seat", "check", "confetti" };
        private readonly string content;
        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly List<JToken> telemetry = new List<JToken>();
        private int lastSessionId, lastResultId;

        private class Account
        {
            public string Email, Password;
            public readonly List<JObject> Sessions = new List<JObject>();
            public readonly Dictionary<string, Dictionary<string, JObject>> Sync = new Dictionary<string, Dictionary<string, JObject>>();
            public readonly Dictionary<string, JObject> Settings = new Dictionary<string, JObject>();
            public readonly List<JObject> Results = new List<JObject>();
        }

        public Service(string contentFolder)
        {
            content = contentFolder;
        }

        public void Handle(HttpListenerContext context)
        {
            var status = 200;
            var type = "application/json; charset=utf-8";
            byte[] body;
            try
            {
                var result = Route(context.Request);
                if (result is byte[] bytes)
                {
                    type = "application/octet-stream";
                    body = bytes;
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(result as string ?? ((JToken)result).ToString(Formatting.None));
                }
            }
            catch (Exception e)
            {
                var bad = e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException;
                status = e is Refusal refusal ? refusal.Status : bad ? 400 : 500;
                body = Encoding.UTF8.GetBytes(new JObject { ["error"] = bad ? "Bad request." : e.Message }.ToString(Formatting.None));
            }
            try
            {
                var response = context.Response;
                response.StatusCode = status;
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static Refusal Bad() => new Refusal(400, "Bad request.");

        private object Route(HttpListenerRequest request)
        {
            var parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var path = string.Join("/", parts);
            if (request.HttpMethod == "GET")
            {
                if (path == "update/app")
                {
                    return File.ReadAllText(Path.Combine(content, "app.json"));
                }
                if (path == "cloud/messages")
                {
                    return File.ReadAllText(Path.Combine(content, "messages.json"));
                }
                if (parts.Length > 2 && parts[0] == "update" && parts[1] == "groups")
                {
                    return Group(parts, request.QueryString["from"]);
                }
            }
            else if (request.HttpMethod == "POST")
            {
                if (parts.Length == 2 && parts[0] == "licence" && LicenceActions.Contains(parts[1]))
                {
                    throw new Refusal(403, "The licence server refused the request.");
                }
                if (parts[0] == "cloud")
                {
                    string text;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                    var body = JsonConvert.DeserializeObject<JToken>(text, settings) as JObject ?? throw Bad();
                    lock (sync)
                    {
                        return Cloud(path.Substring(6), body);
                    }
                }
            }
            throw new Refusal(404, "Not found.");
        }

        private object Group(string[] parts, string from)
        {
            var folder = Path.Combine(content, parts[2]);
            if (!Regex.IsMatch(parts[2], @"^[\w-]+$") || !Directory.Exists(folder))
            {
                throw new Refusal(404, "Unknown group.");
            }
            var versions = Directory.GetFiles(folder, "v*.sql").Select(f => Regex.Match(Path.GetFileName(f), @"^v(\d+)\.sql$"))
                .Where(m => m.Success).ToDictionary(m => int.Parse(m.Groups[1].Value), m => Path.Combine(folder, m.Value));
            var version = versions.Count == 0 ? 0 : versions.Keys.Max();
            if (parts.Length == 3)
            {
                return new JObject { ["version"] = version };
            }
            if (parts.Length == 4 && parts[3] == "content")
            {
                var start = from == null ? 0 : int.Parse(from, CultureInfo.InvariantCulture);
                var sql = versions.Keys.Where(v => v > start).OrderBy(v => v).Select(v => File.ReadAllText(versions[v]));
                return new JObject { ["version"] = version, ["sql"] = string.Join("\n", sql) };
            }
            if (parts.Length > 4 && parts[3] == "files")
            {
                var files = Path.GetFullPath(Path.Combine(folder, "files")) + Path.DirectorySeparatorChar;
                var file = Path.GetFullPath(Path.Combine(files, string.Join("/", parts.Skip(4))));
                if (file.StartsWith(files) && File.Exists(file))
                {
                    return File.ReadAllBytes(file);
                }
                throw new Refusal(404, "File not found.");
            }
            throw new Refusal(404, "Not found.");
        }

        private JToken Cloud(string action, JObject body)
        {
            if (action == "telemetry")
            {
                var records = body["records"] as JArray ?? throw Bad();
                telemetry.AddRange(records);
                return new JObject { ["count"] = records.Count };
            }
            if (action == "account/login")
            {
                return LogIn(((string)body["email"])?.Trim() ?? "", (string)body["password"] ?? "");
            }
            var account = Authorize(body);
            switch (action)
            {
                case "account/delete":
                    accounts.Remove(account.Email);
                    return new JObject();
                case "sessions/list":
                    return new JArray(account.Sessions.Select(s => new JObject(s.Properties().Where(p => p.Name != "data"))));
                case "sessions/get":
                    return Session(account, body);
                case "sessions/put":
                    var session = body["session"] as JObject ?? throw Bad();
                    var stored = new JObject { ["id"] = ++lastSessionId };
                    foreach (var name in new[] { "groupId", "name", "testName", "timestamp", "data" })
                    {
                        stored[name] = session[name];
                    }
                    account.Sessions.Add(stored);
                    return new JObject { ["id"] = lastSessionId };
                case "sessions/rename":
                    Session(account, body)["name"] = (string)body["name"] ?? throw Bad();
                    return new JObject();
                case "sessions/delete":
                    account.Sessions.Remove(Session(account, body));
                    return new JObject();
                case "sync":
                    var group = GroupName(body);
                    if (!account.Sync.TryGetValue(group, out var held))
                    {
                        account.Sync[group] = held = new Dictionary<string, JObject>();
                    }
                    foreach (var record in body["records"] as JArray ?? throw Bad())
                    {
                        var key = (string)record["key"] ?? throw Bad();
                        if (!held.TryGetValue(key, out var old) || IsNewer(record, old))
                        {
                            held[key] = (JObject)record;
                        }
                    }
                    return new JObject { ["records"] = new JArray(held.Values) };
                case "settings":
                    account.Settings[GroupName(body)] = body["settings"] as JObject ?? throw Bad();
                    return new JObject();
                case "studystatus/share":
                    var result = body["result"] as JObject ?? throw Bad();
                    account.Results.Add(new JObject { ["id"] = ++lastResultId, ["result"] = result });
                    return new JObject { ["id"] = lastResultId };
                case "studystatus/results":
                    return new JArray(account.Results);
            }
            throw new Refusal(404, "Not found.");
        }

        private JObject LogIn(string email, string password)
        {
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || password.Length < 4)
            {
                throw new Refusal(401, "Enter a valid email address and a password of at least 4 characters.");
            }
            if (!accounts.TryGetValue(email, out var account))
            {
                accounts[email] = account = new Account { Email = email, Password = password };
            }
            else if (account.Password != password)
            {
                throw new Refusal(401, WrongCredentials);
            }
            return new JObject { ["email"] = account.Email, ["fullName"] = account.Email.Split('@')[0] };
        }

        private Account Authorize(JObject body)
        {
            var email = ((string)body["email"])?.Trim();
            if (email != null && accounts.TryGetValue(email, out var account) && account.Password == (string)body["password"])
            {
                return account;
            }
            throw new Refusal(401, WrongCredentials);
        }

        private static JObject Session(Account account, JObject body)
        {
            var id = (int?)body["id"] ?? throw Bad();
            return account.Sessions.FirstOrDefault(s => (int)s["id"] == id) ?? throw new Refusal(404, "Session not found.");
        }

        private static string GroupName(JObject body)
        {
            var group = (string)body["group"];
            return string.IsNullOrEmpty(group) ? throw Bad() : group;
        }

        private static bool IsNewer(JToken record, JToken than)
        {
            string a = (string)record["modified"], b = (string)than["modified"];
            const DateTimeStyles style = DateTimeStyles.AssumeUniversal;
            return DateTimeOffset.TryParse(a, CultureInfo.InvariantCulture, style, out var x)
                && DateTimeOffset.TryParse(b, CultureInfo.InvariantCulture, style, out var y)
                ? x > y : string.CompareOrdinal(a, b) > 0;
        }
    }
}
