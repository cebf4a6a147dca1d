/*
 * Concrete node kinds: objects keep members in insertion order, arrays keep items in a list, and
 * leaves hold a string, double or bool. Each kind overrides the reads and conversions it can
 * answer and writes itself as compact JSON. No stored child is null, because every setter and Add
 * replaces null with the shared JSONNull.
 */
using System.Collections.Generic;
using System.Text;

namespace TelneRen.SimpleJSON
{
    public class JSONObject : JSONNode
    {
        /// <summary>
        /// Insertion order is kept, so Write emits keys in the order they were first added.
        /// </summary>
        private readonly OrderedDictionary<string, JSONNode> members = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get { return members.TryGetValue(key, out JSONNode node) ? node : JSONNull.Instance; }
            set { members[key] = value ?? JSONNull.Instance; }
        }

        public override JSONNode this[int index]
        {
            // Reads by position in key order; an out-of-range index reads as JSONNull.
            get { return index >= 0 && index < members.Count ? members.GetAt(index).Value : JSONNull.Instance; }
            // OrderedDictionary.SetAt replaces the value at an existing position and throws when
            // the index is out of range, unlike the array setter.
            set { members.SetAt(index, value ?? JSONNull.Instance); }
        }

        public override int Count
        {
            get { return members.Count; }
        }

        protected override IEnumerable<JSONNode> Children
        {
            get { return members.Values; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in members)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : JSONNull.Instance; }
            set
            {
                // An out-of-range index, negative included, appends instead of throwing, so
                // arr[arr.Count] = x and arr[-1] = x both add at the end.
                if (index >= 0 && index < items.Count)
                {
                    items[index] = value ?? JSONNull.Instance;
                }
                else
                {
                    Add(value);
                }
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public void Add(JSONNode node)
        {
            items.Add(node ?? JSONNull.Instance);
        }

        protected override IEnumerable<JSONNode> Children
        {
            get { return items; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        private readonly string value;

        public JSONString(string value)
        {
            // Null becomes an empty string, so Value is never null.
            this.value = value ?? string.Empty;
        }

        public override string Value
        {
            get { return value; }
        }

        internal override void Write(StringBuilder sb)
        {
            WriteString(sb, value);
        }
    }

    public class JSONNumber : JSONNode
    {
        private readonly double value;

        public JSONNumber(double value)
        {
            this.value = value;
        }

        // A float keeps its shortest text (0.1f is written 0.1, not 0.10000000149011612).
        public JSONNumber(float value)
        {
            this.value = double.Parse(value.ToString("R", Invariant), Invariant);
        }

        public override string Value
        {
            // Round-trip format in invariant culture, so the text parses back to the same double
            // with '.' as the separator.
            get { return value.ToString("R", Invariant); }
        }

        public override int AsInt
        {
            // Truncates toward zero, e.g. 2.7 gives 2 and -2.7 gives -2.
            get { return (int)value; }
        }

        public override float AsFloat
        {
            get { return (float)value; }
        }

        public override bool AsBool
        {
            get { return value != 0.0; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }

    public class JSONBool : JSONNode
    {
        private readonly bool value;

        public JSONBool(bool value)
        {
            this.value = value;
        }

        public override string Value
        {
            // Lowercase, which is the JSON literal spelling.
            get { return value ? "true" : "false"; }
        }

        /// <summary>
        /// true and false read as 1 and 0.
        /// </summary>
        public override int AsInt
        {
            get { return value ? 1 : 0; }
        }

        public override float AsFloat
        {
            get { return value ? 1f : 0f; }
        }

        public override bool AsBool
        {
            get { return value; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }

    // JSON null, and what a missing key or index reads as.
    public class JSONNull : JSONNode
    {
        public static readonly JSONNull Instance = new JSONNull();

        private JSONNull()
        {
        }

        public override string Value
        {
            // Empty rather than "null", so AsInt, AsFloat and AsBool fall back to 0 or false. The
            // string conversion returns C# null before reaching this.
            get { return string.Empty; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
