// Stand-in for the game's server: answers the requests the app makes (WebTalker, Game, WordClick,
// PushHandlerService). It listens on 127.0.0.1; the phone reaches it as its HTTP proxy, so requests
// come in proxy form (an absolute URI) and only their path is read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace GameServer
{
    public class Server
    {
        const string MYSELF = "--MYSELF--", ANYONE = "--ANYONE--";
        readonly Dictionary<string, string> accounts;
        readonly TcpListener listener;
        readonly object lockM = new object();
        readonly HashSet<string> online = new HashSet<string>();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly Dictionary<string, List<string>> queues = new Dictionary<string, List<string>>();
        readonly List<XElement> waiting = new List<XElement>();
        readonly Dictionary<int, XElement> games = new Dictionary<int, XElement>();
        readonly List<Tuple<string, string, int>> scores = new List<Tuple<string, string, int>>();
        int nextIdM = 1;
        public Action<string> Report = Console.WriteLine;
        const int POLL_SECONDS = 20;

        public Server(int port, string accountsFile)
        {
            accounts = File.ReadAllLines(accountsFile).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); }

        void serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = new List<string>();
                    for (string line; (line = readLine(stream)) != ""; ) head.Add(line);
                    var parts = head[0].Split(' ');
                    var headers = head.Skip(1).Select(h => h.Split(':', 2)).ToDictionary(h => h[0].Trim().ToLower(), h => h[1].Trim());
                    string lengthValue;
                    var body = new byte[headers.TryGetValue("content-length", out lengthValue) ? int.Parse(lengthValue) : 0];
                    for (int read = 0; read < body.Length; ) read += stream.Read(body, read, body.Length - read);
                    var url = new Uri(new Uri("http://localhost/"), parts[1]);
                    string cookie;
                    headers.TryGetValue("cookie", out cookie);
                    var response = answer(parts[0], url.AbsolutePath.Trim('/').ToLower(), query(url.Query), Encoding.UTF8.GetString(body), cookie);
                    var bytes = Encoding.UTF8.GetBytes(response.Item2);
                    var text = "HTTP/1.1 " + response.Item1 + "\r\nContent-Type: " + (response.Item2.StartsWith("<?xml") ? "text/xml" : "text/html") +
                        "; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n" + response.Item3 + "\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(text));
                    stream.Write(bytes);
                }
                catch (Exception e) when (e is IOException || e is SocketException) { }
                catch (Exception e) { Report("error: " + e.Message); }
            }
        }

        static string readLine(Stream stream)
        {
            var bytes = new List<byte>();
            for (int b; (b = stream.ReadByte()) != '\n'; )
            {
                if (b < 0) throw new IOException("connection closed");
                if (b != '\r') bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        static Dictionary<string, string> query(string text)
        {
            return text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
        }

        static string page(string title, IEnumerable<string> lines)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>" + WebUtility.HtmlEncode(title) + "</h1>" +
                string.Concat(lines.Select(l => "<p>" + WebUtility.HtmlEncode(l) + "</p>")) + "</body></html>";
        }

        /// <summary>The status, body and extra headers for one request.</summary>
        Tuple<string, string, string> answer(string method, string path, Dictionary<string, string> q, string body, string cookie)
        {
            string user = null;
            lock (lockM)
                if (cookie != null) sessions.TryGetValue(cookie.Split(';').Select(c => c.Trim()).FirstOrDefault(c => c.StartsWith("wcsession=")) ?? "", out user);
            switch (path)
            {
                case "account/logon":
                    var form = query(body);
                    string name = form.GetValueOrDefault("UserName", ""), password;
                    if (!accounts.TryGetValue(name, out password) || password != form.GetValueOrDefault("Password"))
                    {
                        Report("logon refused: " + name);
                        return ok(page("Log on", new[] { "The user name or password provided is incorrect." }));
                    }
                    var session = "wcsession=" + Guid.NewGuid().ToString("N");
                    lock (lockM) { sessions[session] = name; online.Add(name); }
                    Report("logon: " + name);
                    return Tuple.Create("200 OK", "", "Set-Cookie: " + session + "; path=/\r\n");
                case "game/logoff":
                    if (user != null) lock (lockM) online.Remove(user);
                    Report("logoff: " + user);
                    return ok("");
                case "game/users":
                    lock (lockM)
                        return ok("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement("users", online.OrderBy(u => u).Select(u => new XElement("user", new XAttribute("name", u)))));
                case "game/game":
                    post(XDocument.Parse(body.TrimStart((char)0xFEFF)).Root);
                    return ok("");
                case "game/messages":
                    return ok(messages(q.GetValueOrDefault("userName", "")));
                case "account/register":
                    return ok(page("Register", new[] { "Create a new account: choose a user name and a password.", "User name:", "Password:" }));
                case "score":
                    var dict = q.GetValueOrDefault("dict", "");
                    lock (lockM)
                        return ok(page("Scores - " + dict, scores.Where(s => s.Item1 == dict).OrderByDescending(s => s.Item3).Select(s => s.Item2 + ": " + s.Item3).DefaultIfEmpty("No scores yet.").ToList()));
                case "push/savepushuri":
                    var item = System.Text.Json.JsonDocument.Parse(body).RootElement;
                    Report("push: " + string.Join(" ", item.EnumerateObject().Select(p => p.Name + "=" + p.Value)));
                    return ok("");
            }
            return Tuple.Create("404 Not Found", page("Not found", new[] { path }), "");
        }

        static Tuple<string, string, string> ok(string body) { return Tuple.Create("200 OK", body, ""); }

        void send(string user, XElement game)
        {
            List<string> queue;
            if (!queues.TryGetValue(user, out queue)) queues[user] = queue = new List<string>();
            queue.Add(game.ToString(SaveOptions.DisableFormatting));
            Monitor.PulseAll(lockM);
        }

        static string attr(XElement game, string name) { return (string)game.Attribute(name) ?? ""; }

        /// <summary>A game from a player: an invitation gets paired and its id; a later state goes to both players.</summary>
        void post(XElement game)
        {
            lock (lockM)
            {
                int id = (int)game.Attribute("id");
                string state = attr(game, "state"), sender = attr(game, "username");
                if (id == -1 && state == "INVITING")
                {
                    string wanted = attr(game, "invitee");
                    if (wanted == MYSELF)
                    {
                        start(game, game, sender, MYSELF);
                        return;
                    }
                    var other = waiting.FirstOrDefault(w => attr(w, "username") != sender &&
                        (attr(w, "invitee") == sender || attr(w, "invitee") == ANYONE) && (wanted == attr(w, "username") || wanted == ANYONE));
                    waiting.RemoveAll(w => attr(w, "username") == sender);
                    if (other == null) { waiting.Add(game); Report("waiting: " + sender + " for " + wanted); return; }
                    waiting.Remove(other);
                    start(other, game, attr(other, "username"), sender);
                    return;
                }
                XElement known;
                if (!games.TryGetValue(id, out known)) return;
                if (state == "FINISHED")
                {
                    scores.Add(Tuple.Create(attr(known, "dictionaryName"), attr(known, "inviter"), (int)game.Attribute("inviterScore")));
                    if (attr(known, "invitee") != MYSELF)
                        scores.Add(Tuple.Create(attr(known, "dictionaryName"), attr(known, "invitee"), (int)game.Attribute("inviteeScore")));
                    Report("finished: game " + id + " " + attr(known, "inviter") + " " + attr(game, "inviterScore") + (attr(known, "invitee") == MYSELF ? "" : ", " + attr(known, "invitee") + " " + attr(game, "inviteeScore")));
                }
                send(attr(known, "inviter"), game);
                if (attr(known, "invitee") != MYSELF) send(attr(known, "invitee"), game);
            }
        }

        void start(XElement inviterGame, XElement inviteeGame, string inviter, string invitee)
        {
            int id = nextIdM++;
            var game = new XElement(inviterGame);
            game.SetAttributeValue("id", id);
            game.SetAttributeValue("inviter", inviter);
            game.SetAttributeValue("invitee", invitee);
            games[id] = game;
            Report("game " + id + ": " + inviter + " - " + invitee + " (" + attr(game, "dictionaryName") + ")");
            send(inviter, game);
            if (invitee != MYSELF) send(invitee, game);
        }

        /// <summary>Holds the poll until the user has games queued, or POLL_SECONDS have passed.</summary>
        string messages(string user)
        {
            lock (lockM)
            {
                var end = DateTime.Now.AddSeconds(POLL_SECONDS);
                List<string> queue;
                while (!(queues.TryGetValue(user, out queue) && queue.Count > 0) && DateTime.Now < end)
                    Monitor.Wait(lockM, end - DateTime.Now);
                if (queue == null || queue.Count == 0) return "";
                var text = "<?xml version=\"1.0\" encoding=\"utf-8\"?><messages>" + string.Concat(queue.Select(g => "<message>" + g + "</message>")) + "</messages>";
                queue.Clear();
                return text;
            }
        }

        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "accounts.txt"));
            server.Start();
            Console.WriteLine("game server on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
