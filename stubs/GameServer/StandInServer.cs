// Stand-in for the game's server, plain: users, grids, draws and gains kept in memory; the php and node gateways
// share one loopback port (HttpListener). Draws move on lazily from the clock at every request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public class StandInServer : IDisposable
    {
        private class User
        {
            public int Id;
            public int NoAd;
            public bool IncentSeen;
            public Dictionary<string, string> Fields = new Dictionary<string, string> ();
        }

        private class DrawRec
        {
            public int Id;
            public DateTime Time;
            public int[] Result;
            public bool Done;
        }

        private class Gain
        {
            public int Id;
            public int UserId;
            public int Rank;
            public DateTime Dt;
            public string Code = "";
            public string Expiry = "";
        }

        private class GridRec
        {
            public int UserId;
            public int DrawId;
            public int[] Balls;
            public int[] Zodiacs;
            public int Rank = 18;
            public Gain Gain;
        }

        private static readonly int[] ranksBalls = {5,5,5,4,4,3,4,2,3,3,1,0,2,2,1,0,1};
        private static readonly int[] ranksZodiacs = {2,1,0,2,1,2,0,2,1,0,2,2,1,0,1,1,0};

        // Rank i+1 wins prizeTable[i]; a qty of 0 stands for the jackpot setting.
        private static readonly (string cat, float qty, string label)[] prizeTable = {
            ("cash", 0, "Jackpot de {0} €"),
            ("cash", 10000, "{0} € en cash"),
            ("cash", 1000, "{0} € en cash"),
            ("gift", 1, "Une tablette tactile"),
            ("coupon", 50, "Bon d'achat de {0} €"),
            ("cash", 100, "{0} € en cash"),
            ("coupon", 20, "Bon d'achat de {0} €"),
            ("gift", 1, "Un casque audio"),
            ("coupon", 10, "Bon d'achat de {0} €"),
            ("freegrid", 3, "{0} grilles gratuites"),
            ("freegrid", 2, "{0} grilles gratuites"),
            ("freegrid", 1, "{0} grille gratuite"),
        };

        private static readonly (string id, string title, string desc, string action)[] ads = {
            ("incent1", "Jardin Express", "Installez le jeu, ouvrez-le et gagnez des parties.", "Installer"),
            ("daily1", "Mots Croisés du Jour", "Une nouvelle grille de mots croisés chaque matin.", "Jouer"),
            ("daily2", "Météo Locale", "Les prévisions heure par heure près de chez vous.", "Voir"),
            ("daily3", "Recettes Faciles", "Des idées de repas prêts en moins de 20 minutes.", "Découvrir"),
        };

        private static readonly byte[] blankPng = Convert.FromBase64String (
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly HashSet<string> openPaths = new HashSet<string> { "/status", "/user/login", "/push/register", "/sendLogs", "/ads/confirm" };
        private static readonly HashSet<string> getPaths = new HashSet<string> { "/draw/getCurrent", "/draw/live", "/ads/confirm" };

        private readonly object gate = new object ();
        private readonly Random random;
        private readonly CancellationTokenSource cts = new CancellationTokenSource ();
        private readonly Dictionary<string, Func<User, NameValueCollection, object>> routes;
        private readonly Dictionary<string, User> usersByDevice = new Dictionary<string, User> ();
        private readonly List<User> users = new List<User> ();
        private readonly Dictionary<string, int> tokens = new Dictionary<string, int> ();
        private readonly List<DrawRec> pastDraws = new List<DrawRec> ();
        private readonly List<GridRec> grids = new List<GridRec> ();
        private readonly List<Gain> gains = new List<Gain> ();
        private readonly List<string> receivedLogs = new List<string> ();
        private readonly List<string> pushTokens = new List<string> ();
        // A server over a network answers no sooner than this: the 2 ms timeout of ApiManager.SimulateNoNetwork then runs out.
        private const int LatencyMilliseconds = 10;
        private HttpListener listener;
        private DrawRec current;
        private DateTime clock;

        public StandInServer (ServerSettings settings)
        {
            Settings = settings ?? new ServerSettings ();
            random = Settings.Seed.HasValue ? new Random (Settings.Seed.Value) : new Random ();
            routes = new Dictionary<string, Func<User, NameValueCollection, object>> {
                ["/status"] = (u, a) => new { status = Settings.Status, cacheVersion = Settings.CacheVersion, forceBoot = Settings.ForceBoot ? "Y" : "N" },
                ["/user/login"] = (u, a) => Login (a),
                ["/push/register"] = (u, a) => { pushTokens.Add (a["token"]); return Done (); },
                ["/sendLogs"] = (u, a) => { receivedLogs.Add (a["reason"] + "\n" + a["logs"]); return Done (); },
                ["/ads/confirm"] = (u, a) => ConfirmAd (a),
                ["/user/update"] = (u, a) => SetFields (u, a),
                ["/user/setProfile"] = (u, a) => SetFields (u, a),
                ["/boot"] = (u, a) => new { drawId = current.Id, drawTime = Fmt (current.Time), jackpot = Settings.Jackpot, nbMaxGrids = Settings.NbMaxGrids,
                    nbNoAdGrids = u.NoAd, prizeArr = Enumerable.Range (1, prizeTable.Length).Select (PrizeJson).ToList () },
                ["/grid/getUserGrid"] = (u, a) => new { gridArr = UserGrids (u, current.Id).Select (g => new { balls = g.Balls, zodiacs = g.Zodiacs }).ToList () },
                ["/grid/addUserGrid"] = AddGrid,
                ["/grid/delUserGrid"] = (u, a) => { grids.RemoveAll (g => g.UserId == u.Id && g.DrawId == current.Id); return Done (); },
                ["/grid/getLastUserGrid"] = History,
                ["/user/claimGain"] = ClaimGain,
                ["/draw/live"] = (u, a) => Live (),
                ["/draw/getCurrent"] = (u, a) => new { id = current.Id, dt = Fmt (current.Time), state = clock >= current.Time ? "R" : "W" },
                ["/gain"] = (u, a) => new { winnerArr = gains.OrderByDescending (x => x.Dt).ThenBy (x => x.Rank)
                    .Select (x => new { name = Name (users[x.UserId - 1]), city = Field (users[x.UserId - 1], "city"), label = Label (x.Rank), dt = Fmt (x.Dt) }).ToList () },
                ["/getnativeads"] = (u, a) => new { adArr = (u.IncentSeen ? new[] { 1, 2, 3 } : new[] { 0 }).Select (i => Ad (u, i)).ToList () },
            };
        }

        public ServerSettings Settings { get; }

        public string Url { get; private set; }

        public List<string> ReceivedLogs { get { lock (gate) { return new List<string> (receivedLogs); } } }

        public List<string> PushTokens { get { lock (gate) { return new List<string> (pushTokens); } } }

        public Dictionary<string, string> UserFields (int userId) { lock (gate) { return new Dictionary<string, string> (users[userId - 1].Fields); } }

        public int CurrentDrawId { get { lock (gate) { Advance (DateTime.Now); return current.Id; } } }

        public void ExpireSessions ()
        {
            lock (gate) {
                tokens.Clear ();
            }
        }

        public void Start ()
        {
            int port = Settings.Port;
            if (port == 0) {
                var probe = new TcpListener (IPAddress.Loopback, 0);
                probe.Start ();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop ();
            }
            Url = "http://127.0.0.1:" + port;
            DateTime now = DateTime.Now;
            lock (gate) {
                current = NewDraw (1, new DateTime (now.Ticks - now.Ticks % TimeSpan.TicksPerSecond).AddSeconds (Settings.FirstDrawDelaySeconds + 1));
            }
            listener = new HttpListener ();
            listener.Prefixes.Add (Url + "/");
            listener.Start ();
            Task.Run (Loop);
        }

        public void Dispose ()
        {
            cts.Cancel ();
            if (listener != null) {
                listener.Close ();
            }
        }

        private async Task Loop ()
        {
            while (!cts.IsCancellationRequested) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync ();
                }
                catch (Exception) {
                    return;
                }
                _ = Task.Run (() => Serve (context));
            }
        }

        private async Task Serve (HttpListenerContext context)
        {
            try {
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                var args = new NameValueCollection (request.QueryString);
                if (request.HasEntityBody) {
                    using (var reader = new StreamReader (request.InputStream, Encoding.UTF8)) {
                        var form = HttpUtility.ParseQueryString (reader.ReadToEnd ());
                        foreach (string key in form.AllKeys) {
                            args[key] = form[key];
                        }
                    }
                }
                int status = 200;
                string type = "application/json; charset=utf-8";
                byte[] body;
                await Task.Delay (LatencyMilliseconds, cts.Token);
                if (getPaths.Contains (path) && request.HttpMethod != "GET") {
                    status = 405;
                    type = "text/plain; charset=utf-8";
                    body = Encoding.UTF8.GetBytes ("Method Not Allowed");
                }
                else if (path.StartsWith ("/img/")) {
                    type = "image/png";
                    body = blankPng;
                }
                else if (path == "/ads/click") {
                    type = "text/html; charset=utf-8";
                    body = Encoding.UTF8.GetBytes ("<html><body><h1>Offre partenaire</h1><p>Merci de votre visite !</p></body></html>");
                }
                else {
                    object reply;
                    if (path == "/testTimeout") {
                        await Task.Delay (20000, cts.Token);
                        reply = Done ();
                    }
                    else {
                        try {
                            lock (gate) {
                                (status, reply) = Handle (path, args, request.Headers["Authkey"]);
                            }
                        }
                        catch (Exception) {
                            (status, reply) = (500, Fail ("SERVER"));
                        }
                    }
                    body = JsonSerializer.SerializeToUtf8Bytes (reply, jsonOptions);
                }
                var response = context.Response;
                response.StatusCode = status;
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync (body, 0, body.Length);
                response.Close ();
            }
            catch (Exception) {
                context.Response.Abort ();
            }
        }

        private (int, object) Handle (string path, NameValueCollection args, string authKey)
        {
            Func<User, NameValueCollection, object> route;
            if (!routes.TryGetValue (path, out route)) {
                return (404, Fail ("NOT_FOUND"));
            }
            clock = DateTime.Now;
            Advance (clock);
            User user = null;
            if (!openPaths.Contains (path)) {
                string token = path == "/draw/live" && !string.IsNullOrEmpty (args["token"]) ? args["token"] : authKey;
                int id;
                if (token == null || !tokens.TryGetValue (token, out id)) {
                    return (401, Fail ("AUTH"));
                }
                user = users[id - 1];
            }
            return (200, route (user, args));
        }

        private void Advance (DateTime now)
        {
            while (now >= SphereTime (current, 7)) {
                var draw = current;
                draw.Result = Result (draw);
                draw.Done = true;
                foreach (var g in grids.Where (g => g.DrawId == draw.Id)) {
                    g.Rank = Rank (g.Balls, g.Zodiacs, draw.Result);
                    if (g.Rank <= prizeTable.Length) {
                        g.Gain = new Gain { Id = gains.Count + 1, UserId = g.UserId, Rank = g.Rank, Dt = draw.Time };
                        gains.Add (g.Gain);
                        if (prizeTable[g.Rank - 1].cat == "freegrid") {
                            users[g.UserId - 1].NoAd += (int)Qty (g.Rank);
                        }
                    }
                }
                pastDraws.Add (draw);
                current = NewDraw (draw.Id + 1, SphereTime (draw, 7).AddSeconds (Settings.NextDrawDelaySeconds));
            }
        }

        private DrawRec NewDraw (int id, DateTime time)
        {
            var result = Enumerable.Range (1, 49).OrderBy (x => random.Next ()).Take (5)
                .Concat (Enumerable.Range (1, 12).OrderBy (x => random.Next ()).Take (2)).ToArray ();
            return new DrawRec { Id = id, Time = time, Result = result };
        }

        private int[] Result (DrawRec d)
        {
            return !d.Done && Settings.FixedResult != null ? (int[])Settings.FixedResult.Clone () : d.Result;
        }

        private DateTime SphereTime (DrawRec d, int k)
        {
            return d.Time.AddSeconds (k * Settings.SphereIntervalSeconds);
        }

        private static int Rank (int[] balls, int[] zodiacs, int[] result)
        {
            int b = balls.Count (x => Array.IndexOf (result, x, 0, 5) >= 0);
            int z = zodiacs.Count (x => Array.IndexOf (result, x, 5, 2) >= 0);
            for (int i = 0; i < ranksBalls.Length; i++) {
                if (ranksBalls[i] == b && ranksZodiacs[i] == z) {
                    return i + 1;
                }
            }
            return 18;
        }

        private object Login (NameValueCollection a)
        {
            string device = a["id"] ?? "";
            User user;
            if (!usersByDevice.TryGetValue (device, out user)) {
                user = new User { Id = users.Count + 1, NoAd = Settings.NbNoAdGrids };
                users.Add (user);
                usersByDevice[device] = user;
            }
            if (a["gaid"] != null) {
                user.Fields["gaid"] = a["gaid"];
            }
            string token = Guid.NewGuid ().ToString ("N");
            tokens[token] = user.Id;
            return new { userId = user.Id, token };
        }

        private object SetFields (User u, NameValueCollection a)
        {
            foreach (string key in a.AllKeys) {
                if (key != null) {
                    u.Fields[key] = a[key];
                }
            }
            return Done ();
        }

        private object AddGrid (User u, NameValueCollection a)
        {
            int[] balls = Ints (a["balls"]), zodiacs = Ints (a["zodiacs"]);
            if (balls == null || zodiacs == null || balls.Length != 5 || zodiacs.Length != 2 || balls.Distinct ().Count () != 5
                || zodiacs.Distinct ().Count () != 2 || balls.Any (x => x < 1 || x > 49) || zodiacs.Any (x => x < 1 || x > 12)) {
                return Fail ("INVALID_GRID");
            }
            if (clock >= current.Time) {
                return Fail ("DRAW_CLOSED");
            }
            if (UserGrids (u, current.Id).Count () >= Settings.NbMaxGrids) {
                return Fail ("MAX_GRIDS");
            }
            if (a["noAdGridFlg"] == "Y") {
                if (u.NoAd <= 0) {
                    return Fail ("NO_AD_CREDIT");
                }
                u.NoAd--;
            }
            grids.Add (new GridRec { UserId = u.Id, DrawId = current.Id, Balls = balls, Zodiacs = zodiacs });
            return new { drawId = current.Id.ToString () };
        }

        private object History (User u, NameValueCollection a)
        {
            var draws = pastDraws.Where (d => UserGrids (u, d.Id).Any ()).Reverse ().ToList ();
            if (a["excludeCurrentDraw"] == "N" && UserGrids (u, current.Id).Any ()) {
                draws.Insert (0, current);
            }
            int limit = Int (a["limit"]);
            var page = draws.Skip (Int (a["offset"]));
            if (limit > 0) {
                page = page.Take (limit);
            }
            return new { drawArr = page.Select (d => new {
                id = d.Id.ToString (),
                dt = Fmt (d.Time),
                openFlg = d.Done ? "N" : "Y",
                balls = d.Done ? d.Result.Take (5).ToArray () : new int[0],
                zodiacs = d.Done ? d.Result.Skip (5).ToArray () : new int[0],
                grids = UserGrids (u, d.Id).Select (g => new { balls = g.Balls, zodiacs = g.Zodiacs, prize = GridPrize (g) }).ToList ()
            }).ToList () };
        }

        private object ClaimGain (User u, NameValueCollection a)
        {
            int id = Int (a["gainId"]);
            var gain = gains.FirstOrDefault (x => x.Id == id && x.UserId == u.Id);
            if (gain == null) {
                return Fail ("UNKNOWN_GAIN");
            }
            if (gain.Code == "") {
                const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                gain.Code = new string (Enumerable.Range (0, 8).Select (i => chars[random.Next (chars.Length)]).ToArray ());
                gain.Expiry = Fmt (clock.AddDays (30));
            }
            return new { gainCode = gain.Code, expirationDate = gain.Expiry };
        }

        private object Live ()
        {
            DrawRec d = current;
            int n = 0;
            double next = 0;
            string state;
            if (clock >= current.Time) {
                n = (int)((clock - current.Time).TotalSeconds / Settings.SphereIntervalSeconds);
                next = (SphereTime (current, n + 1) - clock).TotalSeconds;
                state = "R";
            }
            else if (pastDraws.Count > 0) {
                d = pastDraws[pastDraws.Count - 1];
                n = 7;
                state = "E";
            }
            else {
                next = (SphereTime (current, 1) - clock).TotalSeconds;
                state = "W";
            }
            int[] r = Result (d);
            return new { id = d.Id.ToString (), state, balls = r.Take (Math.Min (n, 5)).ToArray (), zodiacs = r.Skip (5).Take (Math.Max (n - 5, 0)).ToArray (), next };
        }

        private object ConfirmAd (NameValueCollection a)
        {
            int id = Int (a["userId"]);
            if (a["id"] == ads[0].id && id >= 1 && id <= users.Count) {
                users[id - 1].IncentSeen = true;
            }
            return Done ();
        }

        private object Ad (User u, int i)
        {
            var ad = ads[i];
            return new {
                IsIncent = i == 0, Title = ad.title, BannerUrl = Url + "/img/banner" + (i + 1) + ".png", IconUrl = Url + "/img/ad" + (i + 1) + ".png",
                ClickUrl = Url + "/ads/click?id=" + ad.id, Id = ad.id, ConfirmUrl = Url + "/ads/confirm?id=" + ad.id + "&userId=" + u.Id,
                Source = "standin", Price = 0f, Desc = ad.desc, ActionText = ad.action, AppRate = 4.5f, RewardGrids = i == 0 ? 2 : 0
            };
        }

        private IEnumerable<GridRec> UserGrids (User u, int drawId)
        {
            return grids.Where (g => g.UserId == u.Id && g.DrawId == drawId);
        }

        private float Qty (int rank)
        {
            float qty = prizeTable[rank - 1].qty;
            return qty == 0 ? Settings.Jackpot : qty;
        }

        private string Label (int rank)
        {
            return string.Format (CultureInfo.InvariantCulture, prizeTable[rank - 1].label, Qty (rank));
        }

        private static string Desc (int rank)
        {
            int b = ranksBalls[rank - 1], z = ranksZodiacs[rank - 1];
            return b + (b > 1 ? " numéros" : " numéro") + " et " + z + (z > 1 ? " signes gagnants." : " signe gagnant.");
        }

        private static string ClaimMethod (string cat)
        {
            switch (cat) {
                case "freegrid": return "";
                case "cash": return "Le virement est envoyé sous 15 jours, une fois votre profil complété.";
                case "coupon": return "Saisissez le code sur le site du partenaire avant sa date d'expiration.";
                default: return "Le lot est envoyé par la poste à l'adresse de votre profil.";
            }
        }

        private Dictionary<string, object> PrizeJson (int rank)
        {
            var p = prizeTable[rank - 1];
            return new Dictionary<string, object> {
                ["rank"] = rank, ["prizeId"] = 100 + rank, ["label"] = p.label, ["desc"] = Desc (rank), ["cat"] = p.cat,
                ["prizeQty"] = Qty (rank), ["imgUrl"] = Url + "/img/prize" + rank + ".png"
            };
        }

        private Dictionary<string, object> GridPrize (GridRec g)
        {
            if (g.Gain == null) {
                return new Dictionary<string, object> {
                    ["rank"] = g.Rank, ["prizeId"] = 0, ["label"] = "", ["desc"] = "", ["cat"] = "", ["prizeQty"] = 0, ["imgUrl"] = "",
                    ["gainStatus"] = "", ["gainId"] = 0, ["gainCode"] = "", ["expirationDate"] = "", ["claimMethod"] = ""
                };
            }
            var prize = PrizeJson (g.Rank);
            prize["gainStatus"] = g.Gain.Code == "" ? "init" : "opened";
            prize["gainId"] = g.Gain.Id;
            prize["gainCode"] = g.Gain.Code;
            prize["expirationDate"] = g.Gain.Expiry;
            prize["claimMethod"] = ClaimMethod (prizeTable[g.Rank - 1].cat);
            return prize;
        }

        private static string Field (User u, string key)
        {
            string value;
            return u.Fields.TryGetValue (key, out value) && value != null ? value : "";
        }

        private static string Name (User u)
        {
            string first = Field (u, "firstName"), last = Field (u, "lastName");
            if (first == "" && last == "") {
                return "Joueur " + u.Id;
            }
            return (first + (last != "" ? " " + last.Substring (0, 1).ToUpperInvariant () + "." : "")).Trim ();
        }

        private static string Fmt (DateTime t)
        {
            return t.ToString ("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static int Int (string s)
        {
            int value;
            return int.TryParse (s, out value) ? value : 0;
        }

        private static int[] Ints (string s)
        {
            try {
                return JsonSerializer.Deserialize<int[]> (s ?? "");
            }
            catch (JsonException) {
                return null;
            }
        }

        private static object Done ()
        {
            return new { success = true };
        }

        private static object Fail (string code)
        {
            return new { success = false, error = code };
        }
    }
}
