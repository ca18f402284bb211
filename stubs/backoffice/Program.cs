// Stand-in for the vendor's back office (a server that can't be had here): serves what MenuTester
// calls, each answer computed from data.json, the files in images/ and the request. Sign-in is
// plain: users and passwords are in data.json, and the OIDC authorization endpoint approves at once.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

var app = WebApplication.CreateBuilder(args).Build();
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var imagesDir = Path.Combine(AppContext.BaseDirectory, "images");
var tokens = new ConcurrentDictionary<string, JsonNode>();
var oidcCodes = new ConcurrentDictionary<string, (string Challenge, string RedirectUri)>();
var jobs = new ConcurrentDictionary<int, Job>();
var files = new ConcurrentDictionary<string, byte[]>();
var nextJobId = 0;

JsonNode User(HttpContext ctx)
{
    var auth = ctx.Request.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth[7..], out var user) ? user : null;
}
JsonNode Find(string list, string key, object value) =>
    data[list]!.AsArray().FirstOrDefault(n => n![key]!.ToString() == value.ToString());
JsonNode StoreByCode(string code) => Find("stores", "code", code);
// Every image is named by a hash of its bytes; a file that isn't there is hashed by its name and
// can't be downloaded.
string ImageHash(string file)
{
    var path = Path.Combine(imagesDir, file);
    var bytes = File.Exists(path) ? File.ReadAllBytes(path) : Encoding.UTF8.GetBytes(file);
    return Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
}
string Issue(JsonNode user)
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tokens[token] = user;
    return token;
}
IResult Quoted(int status, string text) => Results.Text(JsonSerializer.Serialize(text), "application/json", null, status);

app.MapPost("/auth/login", (JsonObject body) =>
{
    var user = Find("users", "username", (string)body["username"]);
    if (user == null || (string)user["password"] != (string)body["password"]) return Results.StatusCode(403);
    return Results.Json(new { accessToken = new { accessToken = Issue(user), expiresIn = 3600 } });
});

app.MapGet("/global/login-access", (HttpContext ctx) =>
{
    var user = User(ctx);
    if (user == null) return Results.StatusCode(401);
    var stores = user["stores"]!.AsArray().Select(id => Find("stores", "id", id))
        .Select(s => new { id = (int)s["id"], code = (string)s["code"], name = (string)s["name"] });
    return Results.Json(new { userId = (int)user["id"], hierarchy = user["hierarchy"]?.DeepClone(), stores });
});

app.MapGet("/panel/franchiseeMenu", (HttpContext ctx) =>
{
    var user = User(ctx);
    if (user == null) return Results.StatusCode(401);
    var hierarchyId = (int?)user["hierarchy"]?["id"];
    var parents = data["franchiseeMenus"]!.AsArray().Where(p => (int)p!["hierarchyId"] == hierarchyId)
        .Select(p => new { id = (int)p["id"], name = (string)p["name"], franchiseeMenus = p["franchiseeMenus"]!.DeepClone() });
    return Results.Json(parents);
});

app.MapGet("/panel/menuVersion/draft", (HttpContext ctx) =>
{
    var user = User(ctx);
    if (user == null) return Results.StatusCode(401);
    // Drafts are made for the user's stores: a user with no stores has none.
    var mine = user["stores"]!.AsArray().Count > 0;
    object Of(string kind) => data["menus"]!.AsArray().Where(m => mine && (string)m!["kind"] == kind)
        .Select(m => new { id = (int)m["id"], name = (string)m["name"], endIn = (string)m["endIn"] });
    return Results.Json(new { menus = Of("menu"), campaigns = Of("campaign") });
});

// Checks a generation request; null when the menu database can be generated.
IResult Precondition(JsonNode store)
{
    if (store["navigation"] is JsonNode nav && !(bool)nav)
        return Results.Json(new { stores = new[] { new { name = (string)store["name"] } } }, statusCode: 412);
    if (store["invalidPartCodes"] is JsonArray parts)
        return Results.Json(new { code = "Product with part code auto generate", values = parts.DeepClone() }, statusCode: 412);
    return null;
}

app.MapPost("/panel/menuVersion/generateDatabaseAsync", (HttpContext ctx, JsonObject body) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    var store = Find("stores", "id", (int)body["storeId"]);
    if (store["asyncGeneration"] is JsonNode async && !(bool)async) return Results.NotFound();
    var refused = Precondition(store);
    if (refused != null) return refused;
    var jobId = Interlocked.Increment(ref nextJobId);
    jobs[jobId] = new Job(store, Find("menus", "id", (int)body["menuId"]));
    return Results.Json(new { jobId });
});

// The job reports half its progress on the first poll and is done on the next.
app.MapGet("/panel/menuVersion/generateDatabaseAsync/{jobId:int}", (HttpContext ctx, int jobId) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    if (!jobs.TryGetValue(jobId, out var job)) return Results.NotFound();
    if (job.Menu["generationFails"] is JsonNode fails && (bool)fails) return Results.Json(new { status = "ERROR" });
    if (++job.Polls < 2) return Results.Json(new { status = "PROCESSING", progress = 0.5 });
    return Quoted(302, SaveFile("menu.zip", BuildMenuZip(job.Store, job.Menu)));
});

app.MapPost("/panel/menuVersion/generateDatabase", (HttpContext ctx, JsonObject body) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    var store = Find("stores", "id", (int)body["storeId"]);
    var refused = Precondition(store);
    if (refused != null) return refused;
    var menu = Find("menus", "id", (int)body["menuId"]);
    if (menu["generationFails"] is JsonNode fails && (bool)fails) return Results.StatusCode(500);
    return Quoted(200, SaveFile("menu.zip", BuildMenuZip(store, menu)));
});

app.MapGet("/files/{name}", (string name) =>
    files.TryGetValue(name, out var bytes) ? Results.File(bytes, "application/zip") : Results.NotFound());

app.MapGet("/panel/update/{store}/totemMedia", (HttpContext ctx, string store) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    var media = StoreByCode(store)?["totemMedia"]?.DeepClone();
    if (media == null) return Results.NotFound();
    // Each image of the media is sent with the hash of its file.
    foreach (var image in media["images"]!.AsArray().Concat(media["banner"]!["images"]!.AsArray())
                 .Concat(media["payments"]!.AsObject().Select(p => p.Value)))
        image!["hashImage"] = ImageHash((string)image["image"]);
    return Results.Json(media);
});

app.MapPost("/panel/update/{store}/getDownloadImagePermission", (HttpContext ctx, JsonObject body) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    return Results.Json(body["imageHashes"]!.AsArray().Select(h => new { imageHash = (string)h, link = $"/images/{h}" }));
});

app.MapGet("/images/{hash}", (string hash) =>
{
    var file = Directory.GetFiles(imagesDir).FirstOrDefault(f => ImageHash(Path.GetFileName(f)) == hash);
    return file == null ? Results.NotFound() : Results.File(File.ReadAllBytes(file), "image/png");
});

app.MapGet("/global/storeConfig/{store}", (HttpContext ctx, string store) =>
{
    if (User(ctx) == null) return Results.StatusCode(401);
    var found = StoreByCode(store);
    if (found == null) return Results.NotFound();
    var zip = BuildStoreConfigZip(found);
    // A store whose configuration is broken sends its archive cut short.
    if (found["brokenConfig"] is JsonNode broken && (bool)broken) zip = zip[..(zip.Length / 2)];
    return Quoted(302, SaveFile("storeconfig.zip", zip));
});

// Only the issuer and the two endpoints are given; a full OpenID Connect discovery document also
// lists fields such as jwks_uri and the supported response types, none of which OidcAuthenticator
// reads.
app.MapGet("/.well-known/openid-configuration", (HttpContext ctx) =>
{
    var issuer = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
    return Results.Json(new { issuer, authorization_endpoint = issuer + "/oidc/authorize", token_endpoint = issuer + "/oidc/token" });
});

// client_id, scope and code_challenge_method are not read here: the code keeps only the challenge
// and the redirect address, and the token step always checks the challenge as S256.
app.MapGet("/oidc/authorize", (string redirect_uri, string state, string code_challenge) =>
{
    var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    oidcCodes[code] = (code_challenge, redirect_uri);
    return Results.Redirect($"{redirect_uri}?code={code}&state={Uri.EscapeDataString(state)}");
});

// grant_type and client_id are not checked, and the token always belongs to data.json's oidcUser.
// A real OpenID Connect token endpoint checks both and also returns an id_token for the openid
// scope, which this one leaves out.
app.MapPost("/oidc/token", (HttpRequest request) =>
{
    var form = request.Form;
    var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    if (!oidcCodes.TryRemove(form["code"].ToString(), out var issued) || issued.Challenge != challenge
        || issued.RedirectUri != form["redirect_uri"])
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    var token = Issue(Find("users", "username", (string)data["oidcUser"]));
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.Run();

string SaveFile(string name, byte[] bytes)
{
    var path = $"/files/{Guid.NewGuid():N}-{name}";
    files[path[7..]] = bytes;
    return path;
}

byte[] Zip(Action<ZipArchive> fill)
{
    using var ms = new MemoryStream();
    using (var zip = new ZipArchive(ms, ZipArchiveMode.Update)) fill(zip);
    return ms.ToArray();
}

// Each folder on the path gets its own entry before its first file, as zip tools write them.
Stream AddFile(ZipArchive zip, string name)
{
    for (var i = name.IndexOf('/'); i > 0; i = name.IndexOf('/', i + 1))
        if (zip.GetEntry(name[..(i + 1)]) == null) zip.CreateEntry(name[..(i + 1)]);
    return zip.CreateEntry(name).Open();
}

void AddEntry(ZipArchive zip, string name, string text)
{
    using var writer = new StreamWriter(AddFile(zip, name));
    writer.Write(text);
}

// product.db for the store and menu, with ScreenLayout.xml beside it.
byte[] BuildMenuZip(JsonNode store, JsonNode menu)
{
    var dbPath = Path.Combine(Path.GetTempPath(), $"product-{Guid.NewGuid():N}.db");
    using (var db = new SqliteConnection($"Data Source={dbPath};Pooling=False"))
    {
        db.Open();
        var schema = db.CreateCommand();
        schema.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "product.sql"));
        schema.ExecuteNonQuery();
        void Insert(string sql, params object[] values)
        {
            var command = db.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue($"@p{i}", values[i]);
            command.ExecuteNonQuery();
        }
        foreach (var product in menu["products"]!.AsArray())
        {
            Insert("INSERT INTO Product (ProductCode, ProductName) VALUES (@p0, @p1)", (int)product!["code"], (string)product["name"]);
            Insert("INSERT INTO ProductCustomParams (ProductCode, CustomParamId, CustomParamValue) VALUES (@p0, 'ImageHash', @p1)",
                (int)product["code"], ImageHash((string)product["image"]));
        }
        foreach (var nav in menu["navigations"]!.AsArray())
        {
            Insert("INSERT INTO Navigation (NavId, NavName) VALUES (@p0, @p1)", (int)nav!["id"], (string)nav["name"]);
            Insert("INSERT INTO NavigationCustomParams (NavId, CustomParamId, CustomParamValue) VALUES (@p0, 'ImageHash', @p1)",
                (int)nav["id"], ImageHash((string)nav["image"]));
        }
        foreach (var (posId, saleType, navId) in Navigations(store))
            Insert("INSERT INTO PosSaleTypeNavigation (POSId, SaleType, NavId) VALUES (@p0, @p1, @p2)", posId, saleType, navId);
    }
    var dbBytes = File.ReadAllBytes(dbPath);
    File.Delete(dbPath);
    var layout = $"<ScreenLayout store=\"{store["code"]}\" menu=\"{menu["id"]}\">"
        + string.Concat(menu["navigations"]!.AsArray().Select(n => $"<Navigation id=\"{n!["id"]}\" name=\"{n["name"]}\"/>"))
        + "</ScreenLayout>";
    return Zip(zip =>
    {
        using (var entry = AddFile(zip, "menu/product.db")) entry.Write(dbBytes);
        AddEntry(zip, "menu/ScreenLayout.xml", layout);
    });
}

IEnumerable<(int PosId, string SaleType, int NavId)> Navigations(JsonNode store) =>
    store["tills"]!.AsArray().SelectMany(t => t!["navigation"]!.AsObject()
        .Select(n => ((int)t["posId"], n.Key, (int)n.Value)));

string Key(string name, string value) => $"<key name=\"{name}\"><string>{value}</string></key>";
string Array(string name, JsonNode values) =>
    $"<key name=\"{name}\"><array>{string.Concat(values!.AsArray().Select(v => $"<string>{v}</string>"))}</array></key>";

// The store's loaders, in the XML shapes of the POS server's bundles.
byte[] BuildStoreConfigZip(JsonNode store) => Zip(zip =>
{
    const string dir = "server/bundles/";
    foreach (var till in store["tills"]!.AsArray())
    {
        var posId = (int)till!["posId"];
        AddEntry(zip, $"{dir}posctrl/posctrl_POS{posId}.cfg",
            $"<config><group name=\"POS\"><group name=\"POS{posId}\">{Key("pod", (string)till["pod"])}"
            + Array("saleTypeQuick", till["saleTypeQuick"]) + Array("saleTypeTable", till["saleTypeTable"])
            + Key("userControlType", (string)till["userControlType"]) + Key("posFunction", (string)till["posFunction"])
            + $"</group></group><group name=\"UsedServices\"><key name=\"printer\"><string>printer{posId:00}</string></key></group></config>");
        AddEntry(zip, $"{dir}electronic-payment/electronic-payment_POS{posId}.cfg",
            $"<config><group name=\"ElectronicPayment\">{Key("AskDocumentProcessor", "Sitef")}<group name=\"PaymentTypes\">"
            + $"<group name=\"Sitef\">{Key("PosId", posId.ToString())}<key name=\"ElectronicTypes\"><array><integer>1</integer></array></key></group>"
            + "</group></group></config>");
    }
    AddEntry(zip, $"{dir}internalorder/internalorder.cfg",
        $"<config><group name=\"FlaskConfiguration\">{Key("Host", "0.0.0.0")}{Key("Port", "5000")}</group>{Key("TreatPrinterErrorAsWarning", "False")}</config>");
    AddEntry(zip, $"{dir}device-manager/device-manager.cfg",
        $"<config><group name=\"POS\"><group name=\"printer\">{Key("model", "TM-T20")}{Key("port", "COM1")}</group></group></config>");
    AddEntry(zip, $"{dir}sat/sat.cfg", $"<config><group name=\"SatComponent\">{Key("IsFake", "False")}</group></config>");
    AddEntry(zip, $"{dir}nsalectrl/nsalectrl.cfg",
        "<config><key name=\"Arguments\"><array><string>../src/salecomp/bin/linux</string></array></key></config>");
    AddEntry(zip, $"{dir}posctrl/posSaleTypeNavigation.json",
        JsonSerializer.Serialize(Navigations(store).Select(n => new { POSId = n.PosId, n.SaleType, n.NavId })));
    AddEntry(zip, $"{dir}storecfg/store.cfg", $"<config>{Key("StoreCode", (string)store["code"])}</config>");
    AddEntry(zip, $"{dir}store.txt", (string)store["code"]);
});

class Job(JsonNode store, JsonNode menu)
{
    public JsonNode Store { get; } = store;
    public JsonNode Menu { get; } = menu;
    public int Polls { get; set; }
}
