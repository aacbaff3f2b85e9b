// Stand-in for the game's server (shared/DESIGN.md "The stand-in game server").
// This file: the HTTP plumbing (Kestrel on 127.0.0.1, one route per path whatever the host name),
// the per-player state kept by the Device-ID header (in memory, and in DATA/players.json when a data
// folder is given: loaded at the start, written after each request that changed it), the master
// tables read from Resources/Xml, the balance constants the client uses
// (JsonConstData.LocalJsonConstData), and the JSON pieces shared by the replies. The endpoint
// handlers are in Handlers.Chars.cs, Handlers.Goods.cs and Handlers.Shop.cs. Every reply is computed
// from the request and the stored state.
//
// Start in-process:  using var server = GameServer.Start(0, resourcesPath);  // server.Port, server.Url
//                     (in memory; GameServer.Start(0, resourcesPath, seed, dataPath) keeps the players)
// Start as a program: dotnet run --project stubs/GameServer -- --port 5080 [--resources PATH] [--data DATA]
//                     (PATH defaults to GAME_RESOURCES_PATH, then Resources/ beside the binary or in
//                     the working folder; without DATA the players are kept in memory only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public sealed partial class GameServer : IDisposable
{
    // ---- start / stop ------------------------------------------------------------------------------

    readonly WebApplication app;
    readonly object gate = new object();
    readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    readonly Dictionary<string, Func<Player, JsonElement, object>> routes;
    readonly Tables tables;
    readonly Random rng;
    readonly string playersFile;   // null: in memory only
    string saved;                  // what playersFile holds

    /// <summary>The loopback port the server listens on.</summary>
    public int Port { get; }
    /// <summary>http://127.0.0.1:Port — the value for GAME_SERVER_URL.</summary>
    public string Url => "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture);
    /// <summary>Added to the UTC wall clock for every date the server uses (attendance day, daily
    /// claims, serverTime, mail dates, the Date header the game's clock reads). Tests move it forward
    /// to reach the next day.</summary>
    public TimeSpan ClockOffset { get; set; }
    /// <summary>Gets one line per request ("POST /api/v1/... device -> reply"), if set.</summary>
    public Action<string> Log { get; set; }
    /// <summary>The Xml tables that were not found (left empty) when the server started.</summary>
    public IReadOnlyList<string> MissingTables => tables.Missing;
    /// <summary>Number of players (Device-IDs) seen so far.</summary>
    public int PlayerCount { get { lock (gate) return players.Count; } }

    /// <summary>Starts the server on 127.0.0.1:port (0 = a free port) with the master tables from
    /// resourcesPath (the Resources folder, holding Xml/*.xml). seed fixes the summon rolls.
    /// dataPath, if given, is the folder that keeps the players across restarts.</summary>
    public static GameServer Start(int port, string resourcesPath, int? seed = null, string dataPath = null)
    {
        return new GameServer(port, resourcesPath, seed, false, dataPath);
    }

    GameServer(int port, string resourcesPath, int? seed, bool program, string dataPath)
    {
        tables = Tables.Load(resourcesPath);
        if (dataPath != null)
        {
            Directory.CreateDirectory(dataPath);
            playersFile = Path.Combine(dataPath, "players.json");
            if (File.Exists(playersFile))
                players = JsonSerializer.Deserialize<Dictionary<string, Player>>(saved = File.ReadAllText(playersFile), Saved);
        }
        rng = seed.HasValue ? new Random(seed.Value) : new Random();
        routes = BuildRoutes();

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            Args = Array.Empty<string>(),
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.ClearProviders();
        // In-process the host leaves Ctrl+C/SIGTERM to the test runner; the program stops on them.
        if (!program) builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        app = builder.Build();
        app.Run(HandleAsync);
        app.StartAsync().GetAwaiter().GetResult();

        var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
        Port = new Uri(addresses.Addresses.First()).Port;
    }

    public void Dispose()
    {
        try { app.StopAsync().GetAwaiter().GetResult(); } catch (ObjectDisposedException) { }
        ((IDisposable)app).Dispose();
    }

    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        int port = 5080;
        string res = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH"), data = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--resources" && i + 1 < args.Length) res = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else { Console.Error.WriteLine("usage: GameServer [--port N] [--resources PATH] [--data PATH]"); return 2; }
        }
        if (string.IsNullOrEmpty(res))
        {
            res = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(res)) res = Path.GetFullPath("Resources");
        }
        using var server = new GameServer(port, res, null, true, data) { Log = Console.Error.WriteLine };
        Console.WriteLine("GameServer listening on " + server.Url + " (resources: " + res + ", players: " + (data ?? "in memory") + ")");
        foreach (string name in server.MissingTables) Console.Error.WriteLine("GameServer: no Xml/" + name + ".xml, table left empty");
        server.app.WaitForShutdownAsync().GetAwaiter().GetResult();   // Ctrl+C or SIGTERM
        return 0;
    }

    sealed class NoLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    // ---- request plumbing --------------------------------------------------------------------------

    async Task HandleAsync(HttpContext ctx)
    {
        string path = (ctx.Request.Path.Value ?? "/").TrimEnd('/').ToLowerInvariant();
        string body;
        using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            body = await reader.ReadToEndAsync();

        int status = 200;
        string reply;
        string device = ctx.Request.Headers["Device-ID"].ToString();
        string token = ctx.Request.Headers["Access-Token"].ToString();

        if (path == "/api/v1/time")
        {
            // TimeUtils reads the HTTP Date header (Kestrel adds it); the body is informative only.
            reply = JsonSerializer.Serialize(new { serverTime = Stamp(Now()) });
        }
        else if (!routes.TryGetValue(path, out var handler))
        {
            status = 404;
            reply = Json(Err(6, "unknown path " + path));
        }
        else if (string.IsNullOrEmpty(token))
        {
            // Any Firebase stand-in token is accepted, but a request without one is refused.
            status = 401;
            reply = Json(Err(4, "no Access-Token"));
        }
        else if (string.IsNullOrEmpty(device))
        {
            status = 400;
            reply = Json(Err(6, "no Device-ID"));
        }
        else
        {
            JsonElement root;
            try
            {
                using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
                root = doc.RootElement.Clone();
            }
            catch (JsonException) { root = default; }

            if (root.ValueKind != JsonValueKind.Object)
                reply = Json(Err(6, "body is not a JSON object"));
            else
            {
                lock (gate)
                {
                    if (!players.TryGetValue(device, out var player))
                    {
                        player = NewPlayer(device);
                        players[device] = player;
                    }
                    object result;
                    try { result = handler(player, root); }
                    catch (Exception e)
                    {
                        // A body the handler cannot read (wrong types, out-of-range values) is an invalid request.
                        result = Err(6, e.GetType().Name + ": " + e.Message);
                    }
                    reply = Json(result);
                    Save();
                }
            }
        }

        Log?.Invoke(ctx.Request.Method + " " + path + " [" + device + "] " + body + " -> " + reply);
        ctx.Response.StatusCode = status;
        ctx.Response.Headers.Date = Now().ToString("r", CultureInfo.InvariantCulture);   // TimeUtils' network time
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(reply, Encoding.UTF8);
    }

    static string Json(object o) => JsonSerializer.Serialize(o, o.GetType());

    /// <summary>The players' file: every public field of Player and its records, readonly ones too
    /// (set through reflection), so a field added later is kept without more code.</summary>
    static readonly JsonSerializerOptions Saved = new JsonSerializerOptions
    {
        IncludeFields = true,
        IgnoreReadOnlyProperties = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { t => { foreach (var m in t.Properties) if (m.AttributeProvider is FieldInfo f) m.Set = f.SetValue; } },
        },
    };

    /// <summary>Writes the players to the data folder, if one was given, when a request changed them.</summary>
    void Save()
    {
        if (playersFile == null) return;
        string json = JsonSerializer.Serialize(players, Saved);
        if (json == saved) return;
        File.WriteAllText(playersFile, json);
        saved = json;
    }

    Dictionary<string, Func<Player, JsonElement, object>> BuildRoutes()
    {
        var r = new Dictionary<string, Func<Player, JsonElement, object>>();
        // Login bonus, save snapshot.
        r["/api/v1/data/attend"] = Attend;
        r["/api/v1/data/rein/maindaily"] = MainDaily;
        // Characters.
        r["/api/v1/data/char/gacha"] = CharGacha;
        r["/api/v1/data/char/buy"] = CharBuy;
        r["/api/v1/data/char/freechar"] = CharFree;
        r["/api/v1/data/char/buyslot"] = CharBuySlot;
        r["/api/v1/data/char/reinup"] = CharReinUp;
        r["/api/v1/data/char/star"] = CharStar;
        r["/api/v1/data/char/resetrein"] = CharResetRein;
        r["/api/v1/data/char/abilup"] = CharAbilUp;
        r["/api/v1/data/char/abil5lvup"] = CharAbil5Up;
        r["/api/v1/data/char/resetabil"] = CharResetAbil;
        // Gear.
        r["/api/v1/data/gear/setgear"] = GearSet;
        r["/api/v1/data/gear/unsetgear"] = GearUnset;
        r["/api/v1/data/gear/compose"] = GearCompose;
        r["/api/v1/data/gear/openebox"] = GearOpenEBox;
        // Dungeons and relics.
        r["/api/v1/data/dungeon/join"] = DungeonJoin;
        r["/api/v1/data/dungeon/clear"] = DungeonClear;
        r["/api/v1/data/dungeon/buyslot"] = BootyBuySlot;
        r["/api/v1/data/dungeon/lvup"] = BootyLvUp;
        r["/api/v1/data/dungeon/sell"] = BootySell;
        r["/api/v1/data/dungeon/changebuy"] = BootyChangeBuy;
        r["/api/v1/data/dungeon/buy"] = BootyBuy;
        // Mail.
        r["/api/v1/data/mail/readall"] = MailReadAll;
        r["/api/v1/data/mail/recvall"] = MailRecvAll;
        r["/api/v1/data/mail/recv"] = MailRecv;
        r["/api/v1/data/mail/recvchar"] = (p, b) => MailRecvChar(p, b, 16);
        r["/api/v1/data/mail/recvcharset"] = (p, b) => MailRecvChar(p, b, 17);
        // Rewards.
        r["/api/v1/data2/achievedaily/achieve"] = RewAchieve;
        r["/api/v1/data2/achievedaily/daily"] = RewDaily;
        r["/api/v1/data2/achievedaily/goal"] = RewGoal;
        r["/api/v1/data2/quest/autoquestdia"] = QuestAutoDia;
        r["/api/v1/data2/curio/rewget"] = CurioRewGet;
        r["/api/v1/data2/log/adsshow"] = AdsShow;
        // Kano.
        r["/api/v1/data/kano/buyslot"] = KanoBuySlot;
        r["/api/v1/data/kano/kano"] = KanoSet;
        r["/api/v1/data/kano/sayo"] = KanoSayo;
        // Shop.
        r["/api/v1/data/shop/buy"] = ShopBuy;
        r["/api/v1/data/shop/confirm"] = ShopConfirm;
        return r;
    }

    // ---- clock -------------------------------------------------------------------------------------

    DateTime Now() => DateTime.UtcNow + ClockOffset;
    static string Stamp(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    // ---- body readers (JsonUtility field names; numbers may also come as strings) --------------------

    static bool Has(JsonElement b, string name) => b.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null;

    static long L(JsonElement b, string name, long def = 0)
    {
        if (!b.TryGetProperty(name, out var v)) return def;
        switch (v.ValueKind)
        {
            case JsonValueKind.Number: return v.TryGetInt64(out long l) ? l : (long)v.GetDouble();
            case JsonValueKind.String: return long.TryParse(v.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long s) ? s : def;
            case JsonValueKind.True: return 1;
            default: return def;
        }
    }

    static int I(JsonElement b, string name, int def = 0) => (int)Math.Clamp(L(b, name, def), int.MinValue, int.MaxValue);

    static string S(JsonElement b, string name)
    {
        if (!b.TryGetProperty(name, out var v)) return "";
        return v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
    }

    static bool B(JsonElement b, string name) =>
        b.TryGetProperty(name, out var v) && (v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString() == "true"));

    static JsonElement O(JsonElement b, string name) =>
        b.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Object ? v : default;

    /// <summary>Reads an amount the client wrote with BigInteger.ToString() ("1234") or
    /// ToStringFormat() ("1.23A" = 1230, unit letters A = 10^3 … Z = 10^78, AA = 10^81 …).
    /// The abbreviated form keeps three significant digits, so the value is approximate.</summary>
    internal static System.Numerics.BigInteger Amount(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 0;
        string s = text.Trim();
        if (System.Numerics.BigInteger.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var plain)) return plain;
        int cut = s.Length;
        while (cut > 0 && char.IsLetter(s[cut - 1])) cut--;
        string unit = s.Substring(cut), num = s.Substring(0, cut);
        int group = 0;
        foreach (char c in unit.ToUpperInvariant()) group = group * 26 + (c - 'A' + 1);
        if (!decimal.TryParse(num, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d)) return 0;
        bool neg = d < 0; d = Math.Abs(d);
        var whole = new System.Numerics.BigInteger(Math.Round(d * 1000m)) * System.Numerics.BigInteger.Pow(1000, group) / 1000;
        return neg ? -whole : whole;
    }

    // ---- the shared reply pieces --------------------------------------------------------------------

    static object Err(int code, string message) => new { errors = new { code, message } };
    static object Ack() => new { code = 0, message = "" };

    /// <summary>jGoodsData: the whole wallet (the client replaces its values with it).</summary>
    static object Goods(Player p) => new
    {
        p.NSummons,
        p.UseNSummons,
        p.SSummons,
        p.UseSSummons,
        _FreeGameDia = Str(p.FreeDia),
        _FreeUseDia = Str(p.FreeUseDia),
        _PreGameDia = Str(p.PaidDia),
        _PreUseDia = Str(p.PaidUseDia),
        _GameDia = Str(p.GameDia),
        _UseDia = Str(p.UseDia),
        _GamePromPoint = Str(p.Prom),
        _UsePromPoint = Str(p.UseProm),
    };

    static string Str(long v) => v.ToString(CultureInfo.InvariantCulture);

    internal static readonly string[] BoxNames = { "ABox", "TBox", "DBox", "HBox", "WeaponBox", "ArmorBox", "NecklaceBox", "RingBox", "EarBox" };
    internal static readonly string[] PieceNames = {
        "TWeapon", "TArmor", "TNecklace", "TRing", "TEar", "DWeapon", "DArmor", "DNecklace", "DRing", "DEar",
        "HWeapon", "HArmor", "HNecklace", "HRing", "HEar" };

    /// <summary>sEquipData: box counts, the pieces held of gear IDs 0..14 and the box total.</summary>
    object Equip(Player p)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < BoxNames.Length; i++) d[BoxNames[i]] = p.Boxes[i];
        for (int i = 0; i < PieceNames.Length; i++) d[PieceNames[i]] = p.Gear(i).IHave;
        d["_AccumEBox"] = Str(p.AccumEBox);
        return d;
    }

    /// <summary>jCharData.</summary>
    static object CharJson(CharRec c) => new
    {
        c.ID,
        c.Level,
        c.ReinStep,
        c.CurStar,
        c.CharCount,
        c.PasvLevel,
        c.ActvLevel,
        c.KanoLevel,
        AbilLevel1 = c.Abil[0], AbilLevel2 = c.Abil[1], AbilLevel3 = c.Abil[2], AbilLevel4 = c.Abil[3], AbilLevel5 = c.Abil[4],
        EquipLevel1 = c.Equip[0], EquipLevel2 = c.Equip[1], EquipLevel3 = c.Equip[2], EquipLevel4 = c.Equip[3], EquipLevel5 = c.Equip[4],
        c.KanoPlay,
        c.SayoPlay,
        c.SummonGet,
        c.CharState,
    };

    /// <summary>JsonMailData: the mails still to receive; [{"ID":-1}] when there are none.</summary>
    object MailList(Player p)
    {
        DateTime now = Now();
        var items = p.Mails.Where(m => !m.Claimed && m.Expired > now).Select(m => (object)new
        {
            m.ID,
            m.Title,
            ItemType1 = m.Type,
            SubType1 = m.Sub,
            ItemCount1 = m.Count,
            ItemSrc1 = m.Src,
            _MailAt = Stamp(m.At),
            _MailExpired = Stamp(m.Expired),
        }).ToList();
        if (items.Count == 0)
            items.Add(new { ID = -1, Title = "", ItemType1 = 0, SubType1 = 0, ItemCount1 = 0, ItemSrc1 = "", _MailAt = Stamp(DateTime.MinValue), _MailExpired = Stamp(DateTime.MinValue) });
        return new { items };
    }

    /// <summary>What a claim gave (jAllGoodsData).</summary>
    sealed class Recv
    {
        public int N, S;
        public long Dia, Prom;
        public readonly int[] Boxes = new int[9];
        public object Json() => new { NSummons = N, SSummons = S, _GameDia = Str(Dia), _GamePromPoint = Str(Prom), EBoxes = Boxes };
    }

    /// <summary>Credits a reward of the client's item/reward types to the wallet or the boxes:
    /// 1 dia (free part), 5 promotion points, 9 equipment boxes (SubType 0..8), 14 N and 15 S summon
    /// tickets. Gold (0), rein points (3), time boosts (6) and artifact points (13) live in the client
    /// (it adds them itself), so they change nothing here. Returns false for an unknown type.</summary>
    static bool Credit(Player p, int type, int sub, long count, Recv recv)
    {
        switch (type)
        {
            case 1: p.FreeDia += count; recv.Dia += count; return true;
            case 5: p.Prom += count; recv.Prom += count; return true;
            case 9:
                if (sub < 0 || sub >= 9) return false;
                p.Boxes[sub] += (int)count; p.AccumEBox += count; recv.Boxes[sub] += (int)count; return true;
            case 14: p.NSummons += (int)count; recv.N += (int)count; return true;
            case 15: p.SSummons += (int)count; recv.S += (int)count; return true;
            case 0: case 3: case 6: case 13: return true;
            default: return false;
        }
    }

    // ---- players -----------------------------------------------------------------------------------

    /// <summary>A new player: the wallet of the client's ConnectDBMgr.NewPlayData (500 dia, one N and
    /// one S ticket), the characters of Xml/CharData with Level > 0, three open kano slots, the day's
    /// character-shop offer and some mail to receive.</summary>
    Player NewPlayer(string device)
    {
        DateTime now = Now();
        var p = new Player(device) { Created = now, DgJoinAt = now };
        foreach (var row in tables.Chars)
            p.Chars[row.ID] = new CharRec(row);
        RollShop(p, now);

        // Welcome mail: a few rewards, a character of one grade to choose and a fixed set to choose from.
        AddMail(p, "Welcome gift", 1, 0, 300, "", now);
        AddMail(p, "Summon ticket", 14, 0, 2, "", now);
        AddMail(p, "Equipment boxes", 9, 0, 3, "", now);
        AddMail(p, "Promotion points", 5, 0, 50, "", now);
        AddMail(p, "Rein points", 3, 0, 100, "", now);
        int grade = tables.Chars.Where(c => c.BaseStar >= 1 && c.BaseStar <= 6).GroupBy(c => c.BaseStar)
            .OrderByDescending(g => g.Key == 3 ? 1 : 0).ThenBy(g => g.Key).Select(g => g.Key).DefaultIfEmpty(3).First();
        AddMail(p, "Choose a character", 16, grade, 1, "", now);
        var set = tables.Chars.Where(c => c.Rairity == 4).Select(c => c.ID).Take(3).ToList();
        if (set.Count == 0) set = tables.Chars.Select(c => c.ID).Take(3).ToList();
        if (set.Count > 0)
            AddMail(p, "Choose one of these", 17, 0, 1, string.Join(",", set), now);
        return p;
    }

    static void AddMail(Player p, string title, int type, int sub, int count, string src, DateTime now)
    {
        p.Mails.Add(new Mail { ID = p.NextMailId++, Title = title, Type = type, Sub = sub, Count = count, Src = src, At = now, Expired = now.AddDays(30) });
    }

    /// <summary>The day's character-shop offer: slot 0 from the Rairity-3 pool, slot 1 from Rairity 4
    /// (as the client's own CharMgr.RefreshBuyItem rolls it).</summary>
    void RollShop(Player p, DateTime now)
    {
        for (int i = 0; i < p.ShopChars.Length; i++)
        {
            var pool = tables.Chars.Where(c => c.Rairity == (i == 0 ? 3 : 4)).ToList();
            if (pool.Count == 0) pool = tables.Chars;
            p.ShopChars[i] = pool.Count == 0 ? 0 : pool[rng.Next(pool.Count)].ID;
            p.ShopBought[i] = false;
        }
        p.ShopDay = now.Date;
        p.ShopNew = true;
    }
}

// ---- state -------------------------------------------------------------------------------------------

sealed class Player
{
    public Player(string deviceId) { DeviceId = deviceId; }
    public readonly string DeviceId;
    public DateTime Created;

    // Wallet: dia in a free and a paid part (spent free first), promotion points, summon tickets.
    public long FreeDia = 500, PaidDia, FreeUseDia, PaidUseDia, Prom, UseProm;
    public int NSummons = 1, SSummons = 1;
    public long UseNSummons, UseSSummons;
    public long GameDia => FreeDia + PaidDia;
    public long UseDia => FreeUseDia + PaidUseDia;

    public bool SpendDia(long n)
    {
        if (n < 0 || GameDia < n) return false;
        long free = Math.Min(FreeDia, n);
        FreeDia -= free; FreeUseDia += free;
        PaidDia -= n - free; PaidUseDia += n - free;
        return true;
    }

    // Equipment: boxes (ABox, TBox, DBox, HBox, Weapon, Armor, Necklace, Ring, Ear), gear by ID.
    public readonly int[] Boxes = new int[9];
    public long AccumEBox;
    public readonly Dictionary<int, GearRec> Gears = new Dictionary<int, GearRec>();
    public GearRec Gear(int id)
    {
        if (!Gears.TryGetValue(id, out var g)) Gears[id] = g = new GearRec();
        return g;
    }

    public readonly Dictionary<int, CharRec> Chars = new Dictionary<int, CharRec>();
    public int BattleSlot = 4, BootySlot = 4;
    // ≥0 character ID, −1 open, −2 locked (the client's NewKanoData).
    public readonly int[] Kano = { -1, -1, -1, -2, -2, -2, -2, -2, -2, -2 };

    public readonly List<Mail> Mails = new List<Mail>();
    public int NextMailId = 1;

    public readonly Dictionary<int, int> Relics = new Dictionary<int, int>();   // relic ID → level
    public int DgJoin = 5;
    public DateTime DgJoinAt;
    public readonly Dictionary<int, int> DgBest = new Dictionary<int, int>();    // dungeon type → best diff
    public readonly Dictionary<int, int> EvDgBest = new Dictionary<int, int>();

    public readonly Dictionary<int, int> AchieveLevel = new Dictionary<int, int>();
    public readonly HashSet<int> AchieveDone = new HashSet<int>();
    public readonly HashSet<int> DailyClaimed = new HashSet<int>();
    public DateTime DailyDay;
    public readonly HashSet<int> GoalClaimed = new HashSet<int>();
    public readonly HashSet<int> QuestAuto = new HashSet<int>();
    public readonly HashSet<int> FreeCharClaimed = new HashSet<int>();
    public readonly List<string> Logs = new List<string>();

    public int AttendDays, AttendId, Locale;
    public DateTime LastAttend = DateTime.MinValue;
    public readonly int[] ShopChars = new int[2];
    public readonly bool[] ShopBought = new bool[2];
    public DateTime ShopDay;
    public bool ShopNew;
    // The shop's entries: times bought and the last purchase, by ShopData ID.
    public readonly Dictionary<int, int> ShopBuys = new Dictionary<int, int>();
    public readonly Dictionary<int, DateTime> ShopBuyAt = new Dictionary<int, DateTime>();
    public int NextShopLogId = 1;

    // From the last maindaily save.
    public long StageBest = 1;
    public string ReinPoint = "0", ArtfPoint = "0";
}

sealed class CharRec
{
    [System.Text.Json.Serialization.JsonConstructor] CharRec() { }   // the players' file
    public CharRec(CharRow row)
    {
        ID = row.ID; Rairity = row.Rairity; BaseStar = row.BaseStar; Level = row.Level;
        CurStar = row.BaseStar;
    }
    public readonly int ID, Rairity, BaseStar;
    public long Level, ReinStep;
    public int CurStar, CharCount, PasvLevel, ActvLevel = 1, KanoLevel = 1, CharState;
    public readonly int[] Abil = { 0, 0, 0, 0, 1 };
    public readonly int[] Equip = { -1, -1, -1, -1, -1 };
    public bool KanoPlay, SayoPlay, SummonGet;
    public bool Owned => Level > 0;
}

sealed class GearRec { public int IHave, EquipCount; }

sealed class Mail
{
    public int ID, Type, Sub, Count;
    public string Title = "", Src = "";
    public DateTime At, Expired;
    public bool Claimed;
}

// ---- master tables (Resources/Xml, read the way the client's DataMgr loaders read them) ---------------

sealed class CharRow { public int ID, Rairity, BaseStar; public long Level; }
sealed class RewRow { public int ID, CondType, RewType, SubType, MaxLevel; public long RewCnt, CondCnt; }
sealed class GearRow { public int ID, GType, MaterialID; }
sealed class ShopRow { public int ID, ItemType, SubType, BuyMulti, ReBuyTime, BuyType; public long Price, ItemCount1; }

sealed class Tables
{
    public List<CharRow> Chars = new List<CharRow>();
    public List<RewRow> Attend = new List<RewRow>();
    public Dictionary<int, RewRow> Achieve = new Dictionary<int, RewRow>();
    public Dictionary<int, RewRow> Daily = new Dictionary<int, RewRow>();
    public Dictionary<int, RewRow> Goals = new Dictionary<int, RewRow>();
    public Dictionary<int, GearRow> Gears = new Dictionary<int, GearRow>();
    public Dictionary<int, int> BootyMaxLevel = new Dictionary<int, int>();
    public HashSet<int> Quests = new HashSet<int>();
    public Dictionary<int, ShopRow> Shop = new Dictionary<int, ShopRow>();
    public List<string> Missing = new List<string>();

    public static Tables Load(string resourcesPath)
    {
        var t = new Tables();
        string dir = resourcesPath ?? "";
        if (Directory.Exists(Path.Combine(dir, "Xml"))) dir = Path.Combine(dir, "Xml");

        foreach (var d in t.Rows(dir, "CharData"))
            t.Chars.Add(new CharRow { ID = (int)N(d, "ID"), Rairity = (int)N(d, "Rairity"), BaseStar = (int)N(d, "BaseStar"), Level = N(d, "Level") });
        foreach (var d in t.Rows(dir, "AttendData"))
            t.Attend.Add(Rew(d));
        foreach (var d in t.Rows(dir, "AchieveData"))
        { var r = Rew(d); r.MaxLevel = (int)N(d, "MaxLevel"); r.CondType = (int)N(d, "CondType"); t.Achieve[r.ID] = r; }
        foreach (var d in t.Rows(dir, "DailyQuestData"))
        { var r = Rew(d); r.CondType = (int)N(d, "CondType"); r.CondCnt = N(d, "TargetCond"); t.Daily[r.ID] = r; }
        foreach (var d in t.Rows(dir, "GoalData"))
        { var r = Rew(d); r.CondType = (int)N(d, "CondType"); r.CondCnt = N(d, "CondCnt"); t.Goals[r.ID] = r; }
        foreach (var d in t.Rows(dir, "GearData"))
            t.Gears[(int)N(d, "ID")] = new GearRow { ID = (int)N(d, "ID"), GType = (int)N(d, "GType"), MaterialID = (int)N(d, "MaterialID") };
        foreach (var d in t.Rows(dir, "BootyData"))
            t.BootyMaxLevel[(int)N(d, "ID")] = (int)N(d, "MaxLevel");
        foreach (var d in t.Rows(dir, "QuestData"))
            t.Quests.Add((int)N(d, "ID"));
        foreach (var d in t.Rows(dir, "ShopData"))
            t.Shop[(int)N(d, "ID")] = new ShopRow { ID = (int)N(d, "ID"), ItemType = (int)N(d, "ItemType"), SubType = (int)N(d, "SubType"),
                BuyMulti = (int)N(d, "BuyMulti"), ReBuyTime = (int)N(d, "ReBuyTime"), BuyType = (int)N(d, "BuyType"),
                Price = N(d, "BuyPrice"), ItemCount1 = N(d, "ItemCount1") };
        t.Chars.Sort((a, b) => a.ID.CompareTo(b.ID));
        return t;
    }

    static RewRow Rew(XmlNode d) => new RewRow { ID = (int)N(d, "ID"), RewType = (int)N(d, "RewType"), SubType = (int)N(d, "SubType"), RewCnt = N(d, "RewCnt") };

    IEnumerable<XmlNode> Rows(string dir, string name)
    {
        string file = Path.Combine(dir, name + ".xml");
        if (!File.Exists(file))
        {
            Missing.Add(name);
            return Array.Empty<XmlNode>();
        }
        var doc = new XmlDocument { XmlResolver = null };
        doc.Load(file);
        return doc.SelectNodes("ROOT/DATA").Cast<XmlNode>().ToList();
    }

    /// <summary>An element's number (a missing or empty element reads as 0).</summary>
    static long N(XmlNode row, string element)
    {
        string s = row.SelectSingleNode(element)?.InnerText?.Trim();
        if (string.IsNullOrEmpty(s)) return 0;
        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : 0;
    }
}

/// <summary>The balance constants the server checks prices and rules against: the client's
/// JsonConstData.LocalJsonConstData and the Global/CharMgr constants it uses for the same rules.</summary>
static class Const
{
    public const long PRICE_CharGacha = 200, PRICE_ResetRein = 100, PRICE_ResetAbil = 100;
    public static readonly long[] arPRICE_CharDia = { 100, 100, 1000, 1000, 2000, 4000, 8000 };
    public static readonly int[] ar_GachaRateN = { 0, 395, 695, 945, 995, 1000, 1000 };
    public static readonly int[] ar_GachaRateS = { 0, 0, 0, 0, 950, 1000, 1000 };
    public static readonly int[][] arW_DupProm = {
        new[] { 2, 4, 6, 8, 14, 20, 20 }, new[] { 1, 2, 4, 6, 8, 14, 14 }, new[] { 1, 1, 2, 4, 8, 12, 12 },
        new[] { 1, 1, 1, 2, 6, 10, 10 }, new[] { 1, 1, 1, 1, 2, 5, 5 }, new[] { 1, 1, 1, 1, 1, 3, 3 },
        new[] { 1, 1, 1, 1, 1, 1, 1 } };
    public const int NSummonsNeed = 1, SSummonsNeed = 1;         // CharMgr.NSummons tickets per N summon; one S ticket
    public const long PRICE_BattleSlotBase = 0, PRICE_BattleSlotAdd = 400;
    public const int MaxBattleSlot = 8;
    public static readonly int[] arI_AbilMaxLevel = { 10, 10, 10, 10, 5 };
    public const long PRICE_Abil5 = 500;                          // arBI_AbilPrice[4], flat
    public const int I_ComposeCount = 3;
    public const int DG_TimeJoin = 1200, DG_MaxJoin = 5, DgDiffCount = 15, I_DgRewConst2 = 3;
    public static readonly int[] arI_DgRewEBox = { 4, 5, 6, 7, 8 };  // Global.arI_DgRewEBox: the box each dungeon type gives
    public const long PRICE_BootySlotAdd = 200, PRICE_BootyRefresh = 200, PRICE_BootySell = 100;
    public const int MaxBootySlot = 15;
    public const long PRICE_QuestAutoDia = 5, PRICE_KanoSlot = 200, PRICE_Sayo = 200;
    public const long KanoReinStep = 1000;
    public const int AttendCycle = 20;
}
