// Stand-in for the game's REST server: its tables (users with their saves, paintings, battles, captured
// monsters, recipes) kept in memory and written to one JSON file after each change.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

class Store
{
    public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly string[] Tables = { "users", "paints", "battles", "monsters", "recipes" };

    readonly string path;
    readonly JsonObject root;

    public string FilePath => path;
    public string FilesDir { get; }

    public Store(string path)
    {
        this.path = Path.GetFullPath(path);
        FilesDir = Path.Combine(Path.GetDirectoryName(this.path), Path.GetFileNameWithoutExtension(this.path) + "_files");
        Directory.CreateDirectory(FilesDir);
        root = File.Exists(this.path) ? JsonNode.Parse(File.ReadAllText(this.path)).AsObject() : new JsonObject();
        foreach (var table in Tables)
            root[table] ??= new JsonArray();
    }

    public JsonArray Table(string name) => root[name].AsArray();

    public IEnumerable<JsonObject> Rows(string table) => Table(table).Select(n => n.AsObject());

    // Next id of a table: one past the largest, as an auto-increment column gives.
    public int NextId(string table, string idKey) => Rows(table).Select(r => (int)r[idKey]).DefaultIfEmpty(0).Max() + 1;

    public JsonObject User(int userId) => Rows("users").FirstOrDefault(u => (int)u["user_data"]["user_id"] == userId);

    public JsonObject User(string username) => Rows("users").FirstOrDefault(u =>
        string.Equals((string)u["user_data"]["username"], username, StringComparison.OrdinalIgnoreCase));

    public void Save()
    {
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, root.ToJsonString(Json));
        File.Move(tmp, path, true);
    }
}
