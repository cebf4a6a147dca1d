/*
 * Turns System.Text.Json parsing into a mutable tree of node kinds that reads leniently. Parse
 * builds the tree through FromElement and returns JSONNull for blank or malformed text instead of
 * throwing. The indexers, conversions and equality let callers read nested values without null
 * checks. ToString writes compact JSON through each kind's Write, with WriteString doing the
 * escaping.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace TelneRen.SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    // A JSON document node. A missing key or index reads as JSONNull, which compares equal to null
    // and converts to defaults (null string, 0, false).
    public abstract class JSONNode
    {
        protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads default to JSONNull, so chains like node["a"][0] never throw. Writes throw unless
        /// a subclass overrides the setter.
        /// </summary>
        public virtual JSONNode this[string key]
        {
            get { return JSONNull.Instance; }
            set { throw new System.InvalidOperationException("Only a JSONObject takes keys."); }
        }

        public virtual JSONNode this[int index]
        {
            get { return JSONNull.Instance; }
            set { throw new System.InvalidOperationException("Only a JSONArray takes indices."); }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual string Value
        {
            // Defaults to the node's JSON text, so the As conversions on an object or array parse
            // "{...}" or "[...]" and fall back to 0 or false.
            get { return ToString(); }
        }

        public virtual int AsInt
        {
            get
            {
                // Integer text parses directly and decimal text is truncated toward zero, e.g.
                // "3.9" gives 3 and "-3.9" gives -3. Anything else gives 0.
                if (int.TryParse(Value, NumberStyles.Integer, Invariant, out int i))
                {
                    return i;
                }
                return double.TryParse(Value, NumberStyles.Float, Invariant, out double d) ? (int)d : 0;
            }
        }

        public virtual float AsFloat
        {
            get { return float.TryParse(Value, NumberStyles.Float, Invariant, out float f) ? f : 0f; }
        }

        public virtual bool AsBool
        {
            get
            {
                // bool.TryParse accepts "true" or "false" in any case. Otherwise any nonzero
                // number is true, e.g. "0.5" is true and "abc" is false.
                if (bool.TryParse(Value, out bool b))
                {
                    return b;
                }
                return double.TryParse(Value, NumberStyles.Float, Invariant, out double d) && d != 0.0;
            }
        }

        /// <summary>
        /// Null for every other kind, including JSONNull from a missing key.
        /// </summary>
        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        protected virtual IEnumerable<JSONNode> Children
        {
            get { yield break; }
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        internal abstract void Write(StringBuilder sb);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public static JSONNode Parse(string text)
        {
            // Blank text reads as null rather than as a parse error.
            if (string.IsNullOrWhiteSpace(text))
            {
                return JSONNull.Instance;
            }
            try
            {
                // Accepts trailing commas and comments. The tree is fully copied out before the
                // document is disposed.
                using (JsonDocument doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    return FromElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                // Malformed text also reads as JSONNull, so callers cannot tell it apart from a
                // literal null.
                return JSONNull.Instance;
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // With a repeated key, the indexer overwrites, so the last value wins.
                        obj[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        arr.Add(FromElement(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONString(element.GetString());
                case JsonValueKind.Number:
                    // Every number is stored as a double, so integers beyond 2^53 lose precision.
                    return new JSONNumber(element.GetDouble());
                case JsonValueKind.True:
                    return new JSONBool(true);
                case JsonValueKind.False:
                    return new JSONBool(false);
                default:
                    return JSONNull.Instance;
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        private static bool IsNullLike(object o)
        {
            return o is null || o is JSONNull;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // C# null and JSONNull count as the same, so node == null holds for a missing key. A
            // null-like side facing a value gives false.
            if (IsNullLike(a) || IsNullLike(b))
            {
                return IsNullLike(a) && IsNullLike(b);
            }
            // Besides identity, only a string can match, compared against the node's Value.
            // JSONNumber 5 equals "5" and JSONBool true equals "true", but two distinct nodes with
            // the same content are unequal.
            return b is string s && !(a is JSONObject) && !(a is JSONArray) && a.Value == s;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            // Identity hash, consistent with nodes matching other nodes only by reference.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public static implicit operator string(JSONNode node)
        {
            return IsNullLike(node) ? null : node.Value;
        }

        public static implicit operator int(JSONNode node)
        {
            return IsNullLike(node) ? 0 : node.AsInt;
        }

        public static implicit operator float(JSONNode node)
        {
            return IsNullLike(node) ? 0f : node.AsFloat;
        }

        public static implicit operator bool(JSONNode node)
        {
            return !IsNullLike(node) && node.AsBool;
        }

        public static implicit operator JSONNode(string s)
        {
            // A null string is stored as JSONNull, keeping C# null out of the tree.
            return s == null ? JSONNull.Instance : new JSONString(s);
        }

        public static implicit operator JSONNode(int i)
        {
            // Without the cast the float constructor would be chosen, rounding ints above 2^24. A
            // double holds every int exactly.
            return new JSONNumber((double)i);
        }

        public static implicit operator JSONNode(float f)
        {
            return new JSONNumber(f);
        }

        public static implicit operator JSONNode(bool b)
        {
            return new JSONBool(b);
        }
    }
}
