// Backend stand-in: a plain replacement for the real MellaTec API server, which cannot be had here.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace ApiServer;

public static class Server
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, IncludeFields = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new JsonStringEnumConverter() }
    };

    public class Body { public string Email, Password, Code, SessionState, State, RedirectUri, FirebaseToken, Token, UserId, Nickname; public int BusinessUnitId, CountryId, LanguageId, AvatarId; }

    public static WebApplication Create(string url, string dataFile = null)
    {
        var db = Db.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        var b = WebApplication.CreateBuilder();
        b.WebHost.UseUrls(Loopback(url));
        b.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = b.Build();
        var gate = new SemaphoreSlim(1);
        var tokens = new Dictionary<string, (User U, bool Sso)>();
        var codes = new Dictionary<string, User>();
        string[] open = ["/api/account/signin", "/api/account/signin-sso", "/api/account/reset-password"];

        app.Use(async (c, next) =>
        {
            await gate.WaitAsync();
            try
            {
                var p = c.Request.Path.Value.ToLowerInvariant().TrimEnd('/');
                if (p.StartsWith("/api/") && !open.Contains(p))
                {
                    var h = c.Request.Headers.Authorization.ToString();
                    var t = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : "";
                    if (!tokens.TryGetValue(t, out var s)) { c.Response.StatusCode = 401; return; }
                    c.Items["u"] = s.U; c.Items["t"] = t;
                }
                await next();
            }
            finally { gate.Release(); }
        });

        static User U(HttpContext c) => (User)c.Items["u"];
        static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/";
        static bool Eq(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        static bool Has(string s, string p) => s != null && s.Contains(p ?? "", StringComparison.OrdinalIgnoreCase);
        static IResult Err(int code, string m) => Results.Json(new { Message = m }, Json, statusCode: code);
        static async Task<Body> B(HttpContext c) { try { return await c.Request.ReadFromJsonAsync<Body>(Json) ?? new(); } catch { return new(); } }
        static IResult Out(HttpContext c, object o)
        {
            var n = JsonSerializer.SerializeToNode(o, Json);
            Fix(n, Base(c.Request));
            return Results.Text(n?.ToJsonString(Json) ?? "null", "application/json; charset=utf-8");
        }
        static IResult Html(string title, string body) => Results.Text(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>", "text/html; charset=utf-8");
        Brand Br(int? bu, int? c) => db.Brands.Find(x => x.BusinessUnitId == bu && x.CountryId == c);
        bool Sees(User u, Brand br) => br != null && u.Brands.Contains(br.Key);
        Country Ctry(int id) => db.Countries.Find(x => x.Id == id);
        Lang Lng(int? id) => db.Languages.Find(x => x.Id == id);
        User Usr(string id) => db.Users.Find(x => x.Id == id);
        int UserLang(User u) => u.LanguageId ?? Ctry(db.Brands.Find(x => x.Key == u.DefaultBrand)?.CountryId ?? 1).Languages[0];

        // Account
        object Session(User u, bool sso)
        {
            var t = Guid.NewGuid().ToString(); tokens[t] = (u, sso);
            var ini = string.Concat(u.FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpperInvariant(w[0])));
            return new { Token = t, User = new { u.Id, u.UserName, u.FullName, u.Email, Initials = ini }, u.Nickname, IsSSOUser = sso };
        }
        app.MapPost("api/account/signin", async (HttpContext c) =>
        {
            var r = await B(c); var u = db.Users.Find(x => Eq(x.Email, r.Email) && x.Password == r.Password);
            return u == null ? Results.Unauthorized() : Out(c, Session(u, false));
        });
        app.MapPost("api/account/signin-sso", async (HttpContext c) =>
            codes.Remove((await B(c)).Code ?? "", out var u) ? Out(c, Session(u, true)) : Results.Unauthorized());
        app.MapPost("api/account/reset-password", async (HttpContext c) =>
        {
            var e = (await B(c)).Email; return db.Users.Exists(x => Eq(x.Email, e)) ? Results.Ok() : Results.Unauthorized();
        });
        app.MapPost("api/account/signout", async (HttpContext c) =>
        {
            var r = await B(c); var t = (string)c.Items["t"]; var sso = tokens[t].Sso; tokens.Remove(t);
            if (r.FirebaseToken != null) U(c).Devices.Remove(r.FirebaseToken);
            var bs = Base(c.Request);
            return Out(c, new { RedirectUrl = sso ? $"{bs}sso/logout?post_logout_redirect_uri={Uri.EscapeDataString(bs + "sso/logged-out")}" : null });
        });

        // Brands, languages, user settings
        app.MapGet("api/businessunits", (HttpContext c) =>
        {
            var u = U(c); var bs = db.Brands.Where(x => u.Brands.Contains(x.Key)).ToList();
            return Out(c, new
            {
                BusinessUnitsCountries = bs.Select(x => new { x.BusinessUnitId, x.BusinessUnitName, x.CountryId, CountryName = Ctry(x.CountryId).Name, IsDefault = x.Key == u.DefaultBrand, x.Theme }),
                CountriesLanguages = bs.Select(x => Ctry(x.CountryId)).Distinct().SelectMany(ct => ct.Languages.Select(l => Lng(l)).Select((l, i) => new
                { CountryId = ct.Id, CountryCode = ct.Code, CountryName = ct.Name, LanguageId = l.Id, LanguageCode = l.Code, LanguageName = l.Name, IsDefault = i == 0 })),
                Language = Lng(UserLang(u))
            });
        });
        app.MapPut("api/user/brand", async (HttpContext c) =>
        {
            var r = await B(c); var br = Br(r.BusinessUnitId, r.CountryId);
            if (!Sees(U(c), br)) return Err(400, "BRAND_NOT_AVAILABLE");
            U(c).DefaultBrand = br.Key; return Results.Ok();
        });
        app.MapPut("api/user/language", async (HttpContext c) =>
        {
            var l = Lng((await B(c)).LanguageId); if (l == null) return Err(400, "LANGUAGE_NOT_FOUND");
            U(c).LanguageId = l.Id; return Results.Ok();
        });
        app.MapPut("api/user/device", async (HttpContext c) =>
        {
            var t = (await B(c)).Token; if (string.IsNullOrWhiteSpace(t)) return Err(400, "TOKEN_EMPTY");
            if (!U(c).Devices.Contains(t)) U(c).Devices.Add(t);
            return Results.Ok();
        });

        // Categories and documents
        JsonArray Tree(User u, Brand br, int? lang)
        {
            var ct = Ctry(br.CountryId); var l = lang ?? (u.LanguageId is int ul && ct.Languages.Contains(ul) ? ul : ct.Languages[0]);
            return db.Trees.GetValueOrDefault($"{br.Key}-{l}") ?? new JsonArray();
        }
        static IEnumerable<int> DocIds(JsonNode n) => n is JsonArray a ? a.SelectMany(DocIds)
            : n["DocumentIds"].AsArray().Select(x => (int)x).Concat(DocIds(n["Categories"]));
        IEnumerable<object> Docs(JsonArray t, string phrase)
        {
            var ids = DocIds(t).ToHashSet();
            return db.Documents.Where(d => ids.Contains(d.Id) && Has(d.Name, phrase)).Select(d => new { d.Id, d.Name, ContentUrl = $"documents/{d.Id}/content", d.Type });
        }
        app.MapGet("api/categories", (HttpContext c, int? businessUnitId, int? countryId, int? languageId) =>
        {
            var br = Br(businessUnitId, countryId); if (!Sees(U(c), br)) return Results.StatusCode(403);
            var t = Tree(U(c), br, languageId);
            return Out(c, new { Categories = t, Documents = Docs(t, "") });
        });
        app.MapGet("api/documents/search", (HttpContext c, int? businessUnitId, int? countryId, int? languageId, string phrase) =>
        {
            var br = Br(businessUnitId, countryId); if (!Sees(U(c), br)) return Results.StatusCode(403);
            return Out(c, Docs(Tree(U(c), br, languageId), phrase));
        });
        app.MapGet("documents/{id:int}/content", (HttpContext c, int id) =>
        {
            var d = db.Documents.Find(x => x.Id == id); if (d == null) return Results.NotFound();
            var p = $"<p>{E(d.Text ?? $"{d.Name}: a MellaTec training document.")}</p>";
            return Html(d.Name, d.Type == "Video" ? $"<video controls width=\"100%\" src=\"{Base(c.Request)}media/{d.Id}.mp4\"></video>{p}" : p);
        });
        app.MapGet("about", (int? businessUnitId, int? countryId, int? languageId) =>
        {
            var name = Br(businessUnitId, countryId)?.BusinessUnitName ?? "MellaTec";
            var t = db.About.GetValueOrDefault(Lng(languageId)?.Code ?? "en") ?? db.About["en"];
            return Html(t[0].Replace("{brand}", name), t[1].Replace("{brand}", E(name)));
        });
        app.MapGet("help/{lang}", (string lang) => { var t = db.Help.GetValueOrDefault(lang.ToLowerInvariant()) ?? db.Help["en"]; return Html(t[0], t[1]); });
        app.MapGet("img/{name}.png", (string name) => Results.File(Png(name), "image/png"));

        // Notifications
        object NoteOut(Note n) => new { n.Id, n.Title, n.Body, n.ImageUrl, n.UrlContent, n.UrlDescription, n.ScheduledOn, n.Priority, n.Provider, n.ReadOn };
        Note Mine(HttpContext c, int id) => db.Notifications.Find(n => n.Id == id && n.UserId == U(c).Id);
        app.MapGet("api/notifications", (HttpContext c, int? days, int? businessUnitId, int? countryId) =>
        {
            var now = DateTimeOffset.UtcNow;
            return Out(c, db.Notifications.Where(n => n.UserId == U(c).Id && n.ScheduledOn <= now && (days == null || n.ScheduledOn >= now.AddDays(-days.Value))
                && (businessUnitId == null || n.Brand == $"{businessUnitId}-{countryId}")).OrderByDescending(n => n.ScheduledOn).Select(NoteOut));
        });
        app.MapGet("api/notifications/{id:int}", (HttpContext c, int id) =>
        {
            var n = Mine(c, id); if (n == null) return Results.NotFound();
            var found = Out(c, NoteOut(n)); n.ReadOn ??= DateTimeOffset.UtcNow; return found;
        });
        app.MapDelete("api/notifications/{id:int}", (HttpContext c, int id) => db.Notifications.Remove(Mine(c, id)) ? Results.Ok() : Results.NotFound());

        // Quiz
        Player Pl(Game g, string uid) => db.Players.Find(x => x.GameId == g.Id && x.UserId == uid);
        Player Join(Game g, User u) { var p = Pl(g, u.Id); if (p == null) db.Players.Add(p = new Player { GameId = g.Id, UserId = u.Id }); return p; }
        List<Player> Ranked(int gid) => db.Players.Where(p => p.GameId == gid).OrderByDescending(p => p.Points).ThenBy(p => Usr(p.UserId).FullName).ToList();
        object QU(Player p)
        {
            var u = Usr(p.UserId); var t = db.Titles.Where(x => x.MinPoints <= p.Points).MaxBy(x => x.MinPoints); var r = db.Restaurants.Find(x => x.Id == p.RestaurantId);
            return new
            {
                UserId = u.Id, u.FullName, u.Nickname, Position = Ranked(p.GameId).IndexOf(p) + 1, p.Points, QuizTitleId = t?.Id ?? 0, QuizTitleName = t?.Name,
                p.AvatarId, AvatarUrl = db.Avatars.Find(a => a.Id == p.AvatarId)?.ImageUrl, RestaurantId = r?.Id, RestaurantName = r?.Name
            };
        }
        var bot = new { UserId = "bot", FullName = "Bot", AvatarUrl = "img/bot.png" };
        Game ActiveGame(int id) => db.Games.Find(g => g.Id == id && g.IsActive);
        int Side(Chal x, string uid) => x.Users[0] == uid ? 0 : 1;
        object ChOut(Chal ch, User me)
        {
            int i = Side(ch, me.Id); var o = ch.Users[1 - i]; var d = ch.Scores[i] - ch.Scores[1 - i];
            var act = ch.Status switch
            {
                "Accepted" => ch.Turn != me.Id ? "OpponentTurn" : ch.Rounds.Count < ch.CurrentRound ? "ChooseCategory" : "AnswerQuestion",
                "Finished" => d > 0 ? "Win" : d < 0 ? "Defeat" : "Draw",
                _ => null
            };
            return new
            {
                ch.Id, OpponentUser = o == "bot" ? bot : QU(db.Players.Find(x => x.GameId == ch.GameId && x.UserId == o)), CurrentTurnQuizUserId = ch.Turn,
                InvitedByQuizUserId = ch.Users[0], ch.CurrentRound, ch.Status, ActionStatus = act,
                Rounds = ch.Rounds.Select((r, k) => db.QuizCategories.Find(x => x.Id == r.C) is var q ? new
                { Id = ch.Id * 10 + k + 1, CategoryId = (int?)r.C, CategoryName = q?.Name, CategoryImageUrl = q?.ImageUrl, CategoryChosenByQuizUserId = r.By, Sequence = k + 1, Questions = Array.Empty<object>() } : null)
            };
        }
        int BotLeft(Game g, User u) => Math.Max(0, g.BotLimit - db.Challenges.Count(x => x.GameId == g.Id && x.Users[0] == u.Id && x.Users[1] == "bot"));
        app.MapGet("api/quiz/game", (HttpContext c, int? businessUnitId, int? countryId) =>
        {
            var u = U(c); var br = Br(businessUnitId, countryId); if (!Sees(u, br)) return Results.StatusCode(403);
            var g = db.Games.Find(x => x.Brand == br.Key);
            if (g is not { IsActive: true })
                return Out(c, new { QuizGameId = g?.Id ?? 0, IsActive = false, User = new { UserId = u.Id, u.FullName, u.Nickname }, Challenges = Array.Empty<object>(), AvailableChallengesWithBotCount = 0 });
            var me = Join(g, u);
            var mine = db.Challenges.Where(x => x.GameId == g.Id && x.Users.Contains(u.Id)).OrderByDescending(x => x.Id).ToList();
            var res = mine.Where(x => x.Status == "Finished").OrderBy(x => x.Id).Select(x => Math.Sign(x.Scores[Side(x, u.Id)] - x.Scores[1 - Side(x, u.Id)])).ToList();
            int Strike(int s) { int best = 0, cur = 0; foreach (var r in res) best = Math.Max(best, cur = r == s ? cur + 1 : 0); return best; }
            var achs = db.Achievements.Where(a => a.GameId == g.Id).ToList();
            return Out(c, new
            {
                QuizGameId = g.Id, g.IsActive, User = QU(me), Challenges = mine.Select(x => ChOut(x, u)), AvailableChallengesWithBotCount = BotLeft(g, u),
                GlobalRanking = Ranked(g.Id).Select(QU),
                RestaurantsRanking = Ranked(g.Id).Where(p => p.RestaurantId != null).GroupBy(p => p.RestaurantId.Value).Select(x => (Id: x.Key, Sum: x.Sum(p => p.Points)))
                    .OrderByDescending(x => x.Sum).Select((x, k) => new { RestaurantId = x.Id, RestaurantName = db.Restaurants.Find(r => r.Id == x.Id)?.Name, TotalPoints = x.Sum, Position = k + 1 }),
                Stats = new
                {
                    WonChallenges = res.Count(r => r > 0), LostChallenges = res.Count(r => r < 0), DrawnChallenges = res.Count(r => r == 0),
                    BestWonChallengesStrike = Strike(1), BestLostChallengesStrike = Strike(-1),
                    UserAchievementsCount = me.Unlocked.Count(x => achs.Exists(a => a.Id == x.Id)), AchievementsCount = achs.Count
                },
                Achievements = achs.Select(a => me.Unlocked.Find(x => x.Id == a.Id) is var l ? new
                { a.Id, a.Name, a.Type, a.Points, a.SpecialValue, UnlockDate = l?.Date, IsNew = l?.IsNew, ImageUnlockUrl = $"img/ach{a.Id}.png", ImageLockUrl = "img/ach-locked.png" } : null)
            });
        });
        app.MapGet("api/quiz/users", (HttpContext c, int? businessUnitId, int? countryId, string phrase) =>
        {
            var br = Br(businessUnitId, countryId); if (!Sees(U(c), br)) return Results.StatusCode(403);
            var g = db.Games.Find(x => x.Brand == br.Key && x.IsActive);
            return Out(c, db.Players.Where(p => p.GameId == g?.Id && p.UserId != U(c).Id && (Has(Usr(p.UserId).Nickname, phrase) || Has(Usr(p.UserId).FullName, phrase))).Select(QU));
        });
        IResult NewChallenge(HttpContext c, Game g, string other, string status)
        {
            var u = U(c); Join(g, u);
            var ch = new Chal { Id = db.Challenges.Select(x => x.Id).DefaultIfEmpty().Max() + 1, GameId = g.Id, Users = [u.Id, other], Status = status, Turn = status == "Accepted" ? u.Id : null };
            db.Challenges.Add(ch); return Out(c, ChOut(ch, u));
        }
        app.MapPost("api/quiz/{gameId:int}/challenges", async (HttpContext c, int gameId) =>
        {
            var g = ActiveGame(gameId); var p = g == null ? null : Pl(g, (await B(c)).UserId);
            if (p == null) return Err(404, "QUIZ_USER_NOT_FOUND");
            return p.UserId == U(c).Id ? Err(400, "QUIZ_CHALLENGE_SELF") : NewChallenge(c, g, p.UserId, "Invitation");
        });
        app.MapPost("api/quiz/{gameId:int}/challenges/random", (HttpContext c, int gameId) =>
        {
            var g = ActiveGame(gameId); var ps = db.Players.Where(p => p.GameId == g?.Id && p.UserId != U(c).Id).ToList();
            return ps.Count == 0 ? Err(404, "QUIZ_NO_OPPONENT") : NewChallenge(c, g, ps[Random.Shared.Next(ps.Count)].UserId, "Accepted");
        });
        app.MapPost("api/quiz/{gameId:int}/challenges/bot", (HttpContext c, int gameId) =>
        {
            var g = ActiveGame(gameId); if (g == null) return Err(404, "QUIZ_GAME_NOT_FOUND");
            return BotLeft(g, U(c)) == 0 ? Err(400, "QUIZ_CHALLENGE_BOT_LIMIT") : NewChallenge(c, g, "bot", "Accepted");
        });
        app.MapGet("api/quiz/avatars", (HttpContext c) => Out(c, db.Avatars));
        app.MapPut("api/quiz/{gameId:int}/avatar", async (HttpContext c, int gameId) =>
        {
            var g = ActiveGame(gameId); var id = (await B(c)).AvatarId;
            if (g == null || !db.Avatars.Exists(a => a.Id == id)) return Err(404, "QUIZ_AVATAR_NOT_FOUND");
            Join(g, U(c)).AvatarId = id; return Results.Ok();
        });
        app.MapPut("api/quiz/nickname", async (HttpContext c) =>
        {
            var n = (await B(c)).Nickname?.Trim();
            if (string.IsNullOrEmpty(n)) return Err(400, "QUIZ_NICKNAME_EMPTY");
            if (db.Users.Exists(x => x != U(c) && Eq(x.Nickname, n))) return Err(400, "QUIZ_NICKNAME_TAKEN");
            U(c).Nickname = n; return Results.Ok();
        });

        // Single sign-on stand-in
        app.MapGet("sso/authorize", (string redirect_uri, string state, string login_hint) =>
        {
            // This stub uses redirect_uri as given and never reads a client id, whereas an OpenID
            // Connect provider only redirects to URIs registered for the client.
            if (string.IsNullOrEmpty(redirect_uri)) return Results.BadRequest();
            // This stub picks the user straight from login_hint and shows no sign-in or consent
            // page, unlike an OpenID Connect provider, which signs the user in before it issues a
            // code.
            var u = db.Users.Find(x => Eq(x.Email, login_hint));
            if (u == null) return Html("Sign-in", $"<p>Unknown user: {E(login_hint)}</p>");
            var code = Guid.NewGuid().ToString("N"); codes[code] = u;
            return Results.Redirect($"{redirect_uri}{(redirect_uri.Contains('?') ? '&' : '?')}code={code}&state={Uri.EscapeDataString(state ?? "")}&session_state={Guid.NewGuid():N}");
        });
        // This stub follows post_logout_redirect_uri as given, whereas an OpenID Connect provider
        // only redirects to a post-logout URI registered for the client.
        app.MapGet("sso/logout", (string post_logout_redirect_uri) => Results.Redirect(post_logout_redirect_uri ?? "/sso/logged-out"));
        app.MapGet("sso/logged-out", () => Html("Signed out", "<p>You have been signed out.</p>"));
        return app;
    }

    static string E(string s) => WebUtility.HtmlEncode(s);

    // Only loopback is ever bound: any other host in the URLs is replaced by 127.0.0.1.
    static string Loopback(string urls) => string.Join(';', urls.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(u =>
        Regex.Replace(u.Trim(), @"^(\w+://)(\[[^\]]*\]|[^/:]*)", m => m.Groups[2].Value is "localhost" or "[::1]" || m.Groups[2].Value.StartsWith("127.") ? m.Value : m.Groups[1].Value + "127.0.0.1")));

    // Relative URLs in a response (keys ending in "Url", BrandLogo, UrlContent) are made absolute on this server.
    static void Fix(JsonNode n, string bs)
    {
        if (n is JsonArray a) foreach (var x in a) Fix(x, bs);
        if (n is not JsonObject o) return;
        foreach (var (k, v) in o.ToList())
            if (v is JsonValue jv && jv.TryGetValue(out string s) && (k.EndsWith("Url") || k is "BrandLogo" or "UrlContent") && !s.Contains("://")) o[k] = bs + s.TrimStart('/');
            else Fix(v, bs);
    }

    static byte[] Png(string name)
    {
        uint h = name.Aggregate(2166136261u, (a, ch) => (a ^ ch) * 16777619u);
        var ms = new MemoryStream(); ms.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        void Chunk(string type, byte[] d) { var t = Encoding.ASCII.GetBytes(type).Concat(d).ToArray(); ms.Write(BE((uint)d.Length)); ms.Write(t); ms.Write(BE(Crc(t))); }
        Chunk("IHDR", [.. BE(1), .. BE(1), 8, 6, 0, 0, 0]);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal)) zs.Write([0, (byte)h, (byte)(h >> 8), (byte)(h >> 16), 255]);
        Chunk("IDAT", z.ToArray()); Chunk("IEND", []);
        return ms.ToArray();
    }
    static byte[] BE(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    static uint Crc(byte[] d)
    {
        uint c = ~0u;
        foreach (var x in d) { c ^= x; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1))); }
        return ~c;
    }
}
