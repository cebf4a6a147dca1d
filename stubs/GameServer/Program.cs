// Stand-in for the game's REST server (wsmobile/v1): answers every path ServerCommsManager, ConnectivityManager and
// the gallery call, on loopback, with the replies and keys the game's parsers read, spelled as the game spells them.
//   dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:5080 [--data <store.json>] [--token <app token>]
// Store file: --data, else env GAME_SERVER_DATA, else <temp>/gameserver/store.json (painting files beside it).
// Replies: HTTP 200, JSON {"s": code, "m": message, ...}; s a multiple of 100 = success (the game's rule).
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o => o.AllowSynchronousIO = true);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var token = builder.Configuration["token"] ?? "YOUR_APP_TOKEN";
var store = new Store(builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("GAME_SERVER_DATA")
    ?? Path.Combine(Path.GetTempPath(), "gameserver", "store.json"));
var lookups = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"), "*.json")
    .ToDictionary(Path.GetFileNameWithoutExtension, f => JsonNode.Parse(File.ReadAllText(f)).AsObject());

var app = builder.Build();
app.UsePathBase("/wsmobile/v1");
var gate = new object();

// ---- helpers ----
string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
static JsonObject Err(int s, string m) => new JsonObject { ["s"] = s, ["m"] = m };
static string F(IFormCollection f, string key) => f.TryGetValue(key, out var v) ? v.ToString() : null;
static int? I(IFormCollection f, string key) => int.TryParse(F(f, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
static double Num(JsonNode n) => double.TryParse(n?.ToString().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : 0;
static JsonNode Parse(string json) { try { return JsonNode.Parse(json ?? ""); } catch (Exception) { return null; } }
JsonArray Rows(string lookup) => lookups[lookup][lookup].AsArray();
JsonArray ArrayOf(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n.DeepClone()).ToArray());

void Api(string path, Func<IFormCollection, JsonObject> handle) => app.MapPost("/" + path, async (HttpContext ctx) =>
{
    if (ctx.Request.Headers["X-Gallanix-App-Token"] != token)
        return Results.Json(Err(-1, "invalid app token"), Store.Json, statusCode: 401);
    IFormCollection form = FormCollection.Empty;
    try
    {
        if (ctx.Request.HasFormContentType)
            form = await ctx.Request.ReadFormAsync();
    }
    catch (InvalidDataException)
    {
        // a form without fields (an empty multipart body) reads as no fields, as a lenient server reads it
    }
    JsonObject reply;
    lock (gate)
        reply = handle(form);
    Console.WriteLine($"POST {path} -> {reply["s"]}");
    return Results.Text(reply.ToJsonString(Store.Json), "application/json; charset=utf-8");
});

JsonObject UserOf(IFormCollection f) => I(f, "user_id") is int id ? store.User(id) : null;
// A path that needs the user named by user_id: 601 without one.
void UserApi(string path, Func<IFormCollection, JsonObject, JsonObject> handle) =>
    Api(path, f => UserOf(f) is JsonObject user ? handle(f, user) : Err(601, "user not found"));

// json_data / alldata: user_data fields merged, the lists replaced, mojimix combinations appended.
void Merge(JsonObject user, JsonObject data)
{
    var ud = user["user_data"].AsObject();
    if (data["user_data"] is JsonObject d)
    {
        foreach (var key in new[] { "custom", "language", "school_year", "last_check_point", "level_point" })
            if (d[key] != null)
                ud[key] = d[key].DeepClone();
        if (d["total_money"] != null)
            ud["total_money"] = (int)Num(d["total_money"]);
        if (d["session_time"] != null)
            ud["session_time"] = Math.Round(Num(ud["session_time"]) + Num(d["session_time"]), 2);
    }
    foreach (var key in new[] { "assets", "items", "monsters", "products", "recipes" })
        if (data[key] is JsonArray list)
            user[key] = list.DeepClone();
    if (data["mojimix"] is JsonArray combinations)
        foreach (var c in combinations)
            user["mojimix"].AsArray().Add(c.DeepClone());
    ud["last_update"] = Now();
}

// ---- user ----
Api("user/validate", f =>
    string.IsNullOrWhiteSpace(F(f, "username")) ? Err(102, "username required")
    : store.User(F(f, "username")) == null ? new JsonObject { ["s"] = 100 }
    : Err(101, "username already exists"));

Api("user/session", f =>
{
    if (string.IsNullOrEmpty(F(f, "username")) || string.IsNullOrEmpty(F(f, "password")))
        return Err(201, "username and password required");
    var user = store.User(F(f, "username"));
    if (user == null)
        return Err(203, "user not found");
    if ((string)user["password"] != F(f, "password"))
        return Err(204, "wrong password");
    var id = (int)user["user_data"]["user_id"];
    var mine = (string table) => store.Rows(table).Where(r => (int)r["user_id"] == id);
    // Paintings newest first: the game shows the first five as the player's and puts a new one in front.
    return new JsonObject
    {
        ["s"] = 200,
        ["session"] = new JsonObject
        {
            ["user_data"] = user["user_data"].DeepClone(),
            ["assets"] = user["assets"].DeepClone(),
            ["items"] = user["items"].DeepClone(),
            ["monsters"] = user["monsters"].DeepClone(),
            ["paints"] = ArrayOf(mine("paints").Reverse().Select(p => new JsonObject { ["paint_id"] = p["paint_id"].DeepClone(), ["paint_url"] = p["paint_url"].DeepClone() })),
            ["products"] = user["products"].DeepClone(),
            ["recipes"] = user["recipes"].DeepClone(),
            ["battless"] = ArrayOf(mine("battles")),
        },
    };
});

Api("user/registry", f =>
{
    var name = F(f, "username");
    if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(F(f, "password")))
        return Err(301, "username and password required");
    if (store.User(name) != null)
        return Err(302, "already registered");
    var saved = F(f, "json_data") is string json ? Parse(json) as JsonObject : null;
    if (F(f, "json_data") != null && saved == null)
        return Err(303, "json_data is not a JSON object");
    var registerAt = DateTime.TryParseExact(F(f, "register_at"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? F(f, "register_at") : Now();
    var id = store.Rows("users").Select(u => (int)u["user_data"]["user_id"]).DefaultIfEmpty(0).Max() + 1;
    var user = new JsonObject
    {
        ["user_data"] = new JsonObject
        {
            ["user_id"] = id, ["username"] = name, ["gender"] = F(f, "gender") ?? "", ["age"] = I(f, "age") ?? 0,
            ["school_year"] = F(f, "school_year") ?? "", ["country_id"] = I(f, "country_id") ?? 0, ["state_id"] = I(f, "state_id") ?? 0,
            ["last_check_point"] = F(f, "last_check_point") ?? "", ["custom"] = Parse(F(f, "custom")) as JsonArray ?? new JsonArray(),
            ["total_money"] = I(f, "total_money") ?? 0, ["language"] = F(f, "language") ?? "es", ["session_time"] = 0,
            ["school_cct"] = F(f, "school_cct") ?? "", ["status"] = 1, ["emoji"] = I(f, "emoji") ?? 1, ["level_point"] = "",
            ["register_at"] = registerAt, ["last_update"] = Now(),
        },
        ["password"] = F(f, "password"), ["secret_question_id"] = I(f, "secret_question_id") ?? 0,
        ["secret_answer"] = F(f, "secret_answer") ?? "", ["town"] = F(f, "town") ?? "",
        ["assets"] = new JsonArray(), ["items"] = new JsonArray(), ["monsters"] = new JsonArray(),
        ["products"] = new JsonArray(), ["recipes"] = new JsonArray(), ["mojimix"] = new JsonArray(),
    };
    if (saved != null)
        Merge(user, saved);
    store.Table("users").Add(user);
    store.Save();
    return new JsonObject { ["s"] = 300, ["user_id"] = id };
});

Api("user/update", f =>
{
    var user = UserOf(f);
    if (user == null)
        return Err(401, "user not found");
    var ud = user["user_data"].AsObject();
    foreach (var key in new[] { "gender", "school_year", "last_check_point", "language" })
        if (F(f, key) != null)
            ud[key] = F(f, key);
    foreach (var key in new[] { "age", "country_id", "state_id", "total_money" })
        if (I(f, key) is int n)
            ud[key] = n;
    if (F(f, "custom") != null)
        ud["custom"] = Parse(F(f, "custom")) as JsonArray ?? new JsonArray();
    ud["last_update"] = Now();
    store.Save();
    return new JsonObject { ["s"] = 400 };
});

Api("user/recover/begin", f =>
{
    var user = store.User(F(f, "username") ?? "");
    if (user == null)
        return Err(501, "user not found");
    if (I(f, "emoji") != (int)user["user_data"]["emoji"])
        return Err(502, "emoji does not match");
    var question = (int)user["secret_question_id"];
    var answer = (string)user["secret_answer"];
    var answers = Rows("answertypes_lookup").Where(a => (int)a["question_type_id"] == question).Select(a => (string)a["answer"])
        .Where(a => !string.Equals(a, answer, StringComparison.OrdinalIgnoreCase)).Take(3).ToList();
    answers.Insert(Random.Shared.Next(answers.Count + 1), answer);
    return new JsonObject
    {
        ["s"] = 500,
        ["begin_data"] = new JsonObject
        {
            ["user_data"] = new JsonObject
            {
                ["user_id"] = user["user_data"]["user_id"].DeepClone(), ["username"] = user["user_data"]["username"].DeepClone(),
                ["secret_question_id"] = question, ["secret_answer"] = answer,
            },
            ["questions_" + question] = new JsonObject { ["answers"] = new JsonArray(answers.Select(a => (JsonNode)a).ToArray()) },
        },
    };
});

Api("user/recover/end", f =>
{
    var user = store.User(F(f, "username") ?? "");
    if (user == null)
        return Err(501, "user not found");
    if (I(f, "secret_question_id") != (int)user["secret_question_id"]
        || !string.Equals(F(f, "answer"), (string)user["secret_answer"], StringComparison.OrdinalIgnoreCase))
        return Err(505, "wrong answer");
    if (string.IsNullOrEmpty(F(f, "password")))
        return Err(503, "password required");
    user["password"] = F(f, "password");
    store.Save();
    return new JsonObject { ["s"] = 500 };
});

// ---- saves ----
UserApi("user/alldata", (f, user) =>
{
    if (Parse(F(f, "json_data")) is not JsonObject data)
        return Err(602, "json_data is not a JSON object");
    Merge(user, data);
    store.Save();
    return new JsonObject { ["s"] = 0 };
});

UserApi("user/restartitems", (f, user) =>
{
    user["items"] = new JsonArray();
    user["products"] = new JsonArray();
    store.Save();
    return new JsonObject { ["s"] = 0 };
});

// The file is kept as <userId>_<uploaded name>: the game fetches <host>assets/files/games_files/<part before '_'>/<name>.
UserApi("user/paints", (f, user) =>
{
    var file = f.Files["file"];
    if (file == null || file.Length == 0)
        return Err(602, "file required");
    var userId = (int)user["user_data"]["user_id"];
    var stem = new string(Path.GetFileNameWithoutExtension(file.FileName).Where(char.IsAsciiLetterOrDigit).ToArray());
    if (stem.Length == 0)
        stem = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
    var name = $"{userId}_{stem}.png";
    for (var n = 2; store.Rows("paints").Any(p => (string)p["paint_url"] == name); n++)
        name = $"{userId}_{stem}_{n}.png";
    Directory.CreateDirectory(Path.Combine(store.FilesDir, userId.ToString(CultureInfo.InvariantCulture)));
    using (var output = File.Create(Path.Combine(store.FilesDir, userId.ToString(CultureInfo.InvariantCulture), name)))
        file.CopyTo(output);
    var paintId = store.NextId("paints", "paint_id");
    store.Table("paints").Add(new JsonObject
    {
        ["paint_id"] = paintId, ["user_id"] = userId, ["level_id"] = I(f, "level_id") ?? 0, ["paint_url"] = name, ["register_at"] = Now(),
    });
    store.Save();
    return new JsonObject { ["s"] = 0, ["user_paint_id"] = paintId, ["paint_url"] = name };
});

Api("user/paintsramdom", f =>
{
    var count = Math.Max(0, I(f, "l") ?? 15);
    var paints = store.Rows("paints").OrderBy(_ => Random.Shared.Next()).Take(count)
        .Select(p => new JsonObject { ["id"] = p["paint_id"].DeepClone(), ["paint_url"] = p["paint_url"].DeepClone() });
    return new JsonObject { ["s"] = 0, ["paints"] = ArrayOf(paints) };
});

UserApi("user/monsters", (f, user) =>
{
    if (I(f, "monster_id") is not int monsterId)
        return Err(602, "monster_id required");
    var id = store.NextId("monsters", "user_monster_id");
    store.Table("monsters").Add(new JsonObject { ["user_monster_id"] = id, ["user_id"] = user["user_data"]["user_id"].DeepClone(), ["monster_id"] = monsterId, ["register_at"] = Now() });
    if (!user["monsters"].AsArray().Any(m => (int)Num(m["monster_id"]) == monsterId))
        user["monsters"].AsArray().Add(new JsonObject { ["monster_id"] = monsterId, ["bestiario"] = "00000" });
    store.Save();
    return new JsonObject { ["s"] = 0, ["user_monster_id"] = id };
});

UserApi("user/recipes", (f, user) =>
{
    if (I(f, "recipe_id") is not int recipeId)
        return Err(602, "recipe_id required");
    var recipe = Rows("recipes_lookup").FirstOrDefault(r => (int)r["recipe_id"] == recipeId);
    if (recipe == null)
        return Err(603, "recipe not found");
    var id = store.NextId("recipes", "user_recipe_id");
    store.Table("recipes").Add(new JsonObject { ["user_recipe_id"] = id, ["user_id"] = user["user_data"]["user_id"].DeepClone(), ["recipe_id"] = recipeId, ["register_at"] = Now() });
    var productId = ((int)recipe["product_id"]).ToString("00", CultureInfo.InvariantCulture);
    if (!user["recipes"].AsArray().Any(r => (int)Num(r["product_id"]) == (int)recipe["product_id"]))
        user["recipes"].AsArray().Add(new JsonObject { ["product_id"] = productId });
    store.Save();
    return new JsonObject { ["s"] = 0, ["user_recipe_id"] = id };
});

UserApi("user/battles", (f, user) =>
{
    if (Parse(F(f, "json")) is not JsonArray moves)
        return Err(602, "json is not a JSON array");
    var id = store.NextId("battles", "user_battle_id");
    store.Table("battles").Add(new JsonObject
    {
        ["user_battle_id"] = id, ["user_id"] = user["user_data"]["user_id"].DeepClone(), ["level_id"] = I(f, "level_id") ?? 0,
        ["monster_id"] = I(f, "monster_id") ?? 0, ["json"] = moves, ["time"] = Num(F(f, "time")),
        ["user_final_life"] = I(f, "user_final_life") ?? 0, ["monster_final_life"] = I(f, "monster_final_life") ?? 0,
        ["won"] = I(f, "won") ?? 0, ["register_at"] = Now(),
    });
    store.Save();
    return new JsonObject { ["s"] = 0, ["user_battle_id"] = id };
});

// ---- lookups (Data/<key>.json) ----
foreach (var (path, key) in new[]
{
    ("ingredients", "ingredients_lookup"), ("products", "products_lookup"), ("categories", "categories_lookup"),
    ("recipes", "recipes_lookup"), ("monsters", "monsters_lookup"), ("questiontypes", "questiontypes_lookup"),
    ("answertypes", "answertypes_lookup"), ("countrytypes", "countrytypes_lookup"), ("statestypes", "states_lookup"),
})
    Api("lookup/" + path, f => new JsonObject { ["s"] = 0, [key] = Rows(key).DeepClone() });

// pc: postal code as a number; st: state id, one row per municipality.
Api("lookup/postalcode", f =>
{
    var code = I(f, "pc");
    var state = I(f, "st");
    var rows = Rows("postalcode_data").Where(r => (code == null || int.Parse((string)r["d_codigo"], CultureInfo.InvariantCulture) == code)
        && (state == null || (int)r["id_estado"] == state));
    if (state != null && code == null)
        rows = rows.DistinctBy(r => (string)r["D_mnpio"]);
    return new JsonObject { ["s"] = 0, ["postalcode_data"] = ArrayOf(rows) };
});

// cct: the start of a school's CCT (the game asks from the third typed character on).
Api("lookup/schooltypes", f =>
{
    var cct = F(f, "cct") ?? "";
    var rows = Rows("schooltypes_lookup").Where(r => cct.Length > 0 && ((string)r["cct"]).StartsWith(cct, StringComparison.OrdinalIgnoreCase));
    return new JsonObject { ["s"] = 0, ["schooltypes_lookup"] = ArrayOf(rows) };
});

// ---- plain GETs: connectivity and painting files ----
app.MapGet("/ping", () => Results.Text("{\"s\":0,\"m\":\"pong\"}", "application/json"));
app.MapGet("/assets/files/games_files/{folder}/{name}", (string folder, string name) =>
{
    var file = Path.Combine(store.FilesDir, folder, name);
    return Path.GetFileName(folder) == folder && Path.GetFileName(name) == name && File.Exists(file)
        ? Results.File(file, "image/png") : Results.NotFound();
});

app.Start();
foreach (var url in app.Urls)
    Console.WriteLine($"GameServer listening on {url.TrimEnd('/')}/  (GAME_SERVER_URL={url.TrimEnd('/')}/)");
Console.WriteLine("GameServer store: " + store.FilePath);
app.WaitForShutdown();
