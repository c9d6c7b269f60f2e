// The stand-in for the DIVE PHP backend's database: tables of JSON records (data/db/<table>.json) read at start and written through, and PHP's json_encode.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DiveServer
{
    public sealed class Store
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly string m_Folder;
        private readonly Dictionary<string, List<JsonObject>> m_Tables = new Dictionary<string, List<JsonObject>>();

        public Store(string folder)
        {
            m_Folder = folder;
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                JsonArray records = JsonNode.Parse(File.ReadAllText(file)).AsArray();
                List<JsonObject> table = records.Select(n => n.AsObject()).ToList();
                records.Clear();
                m_Tables[Path.GetFileNameWithoutExtension(file)] = table;
            }
        }

        public List<JsonObject> All(string table)
        {
            if (!m_Tables.TryGetValue(table, out List<JsonObject> records))
            {
                records = new List<JsonObject>();
                m_Tables[table] = records;
            }
            return records;
        }

        public IEnumerable<JsonObject> Where(string table, string field, object value) => All(table).Where(r => Eq(r[field], value));

        public JsonObject First(string table, string field, object value) => Where(table, field, value).FirstOrDefault();

        public JsonObject Find(string table, int id) => First(table, "id", id);

        // Nouvel enregistrement : id = max + 1, placé en tête
        public int Insert(string table, JsonObject values)
        {
            List<JsonObject> records = All(table);
            int id = records.Count == 0 ? 1 : records.Max(r => Int(r["id"])) + 1;
            JsonObject record = new JsonObject { ["id"] = id };
            foreach (KeyValuePair<string, JsonNode> field in values.Where(f => f.Key != "id"))
            {
                record[field.Key] = field.Value?.DeepClone();
            }
            records.Add(record);
            Save(table);
            return id;
        }

        // Ligne du journal "event" : son genre et sa date, puis les champs donnés
        public int Event(string kind, JsonObject fields)
        {
            JsonObject row = new JsonObject { ["kind"] = kind, ["created_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv) };
            foreach (KeyValuePair<string, JsonNode> field in fields)
            {
                row[field.Key] = field.Value?.DeepClone();
            }
            return Insert("event", row);
        }

        public bool Delete(string table, int id)
        {
            int removed = All(table).RemoveAll(r => Int(r["id"]) == id);
            Save(table);
            return removed > 0;
        }

        public void Save(string table)
        {
            IEnumerable<string> lines = All(table).Select(r => r.ToJsonString(FileOptions));
            string file = Path.Combine(m_Folder, table + ".json");
            File.WriteAllText(file + ".tmp", "[\n" + string.Join(",\n", lines) + "\n]\n");
            File.Move(file + ".tmp", file, true);
        }

        public static string Text(JsonNode node)
        {
            if (node == null)
            {
                return "";
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        public static int Int(JsonNode node) => decimal.TryParse(Text(node), NumberStyles.Float, Inv, out decimal d) ? (int)d : 0;

        public static bool True(JsonNode node) => Text(node) is string t && t != "" && t != "0" && t != "false";

        public static bool Eq(JsonNode node, object value)
        {
            string wanted = Convert.ToString(value, Inv);
            string text = Text(node);
            if (node != null && node.GetValueKind() == JsonValueKind.Number && decimal.TryParse(wanted, NumberStyles.Float, Inv, out decimal d))
            {
                return decimal.TryParse(text, NumberStyles.Float, Inv, out decimal n) && n == d;
            }
            return node != null && text == wanted;
        }

        // json_encode de PHP : compact, "\/" et \uXXXX hors ASCII
        public static string Json(JsonNode node)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, node);
            return sb.ToString();
        }

        public static string JsonList(IEnumerable<JsonNode> nodes) => "[" + string.Join(",", nodes.Select(Json)) + "]";

        private static void Write(StringBuilder sb, JsonNode node)
        {
            if (node is JsonObject obj)
            {
                sb.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, JsonNode> field in obj)
                {
                    sb.Append(first ? "" : ",");
                    first = false;
                    WriteString(sb, field.Key);
                    sb.Append(':');
                    Write(sb, field.Value);
                }
                sb.Append('}');
            }
            else if (node is JsonArray array)
            {
                sb.Append(JsonList(array));
            }
            else if (node == null)
            {
                sb.Append("null");
            }
            else if (node.GetValueKind() == JsonValueKind.String)
            {
                WriteString(sb, node.GetValue<string>());
            }
            else
            {
                sb.Append(node.ToJsonString());
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int esc = "\"\\/\b\f\n\r\t".IndexOf(c);
                if (esc >= 0)
                {
                    sb.Append('\\').Append("\"\\/bfnrt"[esc]);
                }
                else if (c < 0x20 || c > 0x7e)
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }
    }
}
