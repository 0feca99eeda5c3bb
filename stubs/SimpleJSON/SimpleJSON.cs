// Stand-in for SimpleJSON: the node tree, its conversions and JSON text; parsing is System.Text.Json's.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }

    /// <summary>
    /// No == operator is defined here, so a JSONNull node is not equal to null, whereas
    /// SimpleJSON's own operator counts a JSONNull node as equal to null.
    /// </summary>
    public abstract class JSONNode
    {
        internal virtual string Value => null;
        internal virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;
        /// <summary>
        /// A string that is neither true nor false falls back to the number here, so "yes" gives
        /// false, whereas SimpleJSON gives true for any non-empty value.
        /// </summary>
        internal virtual bool AsBool => bool.TryParse(Value, out bool v) ? v : AsDouble != 0;

        // A missing key gives a null node, which converts to null, 0 or false.
        public JSONNode this[string aKey] => GetValueOrDefault(aKey, new JSONNull());

        public JSONArray AsArray => this as JSONArray;

        public JSONNode GetValueOrDefault(string aKey, JSONNode aDefault) =>
            this is JSONObject o && o.m_Dict.TryGetValue(aKey, out JSONNode v) ? v : aDefault;

        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { yield break; }

        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument doc = JsonDocument.Parse(aJSON))
                return FromElement(doc.RootElement);
        }

        static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj.Add(p.Name, FromElement(p.Value));
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (JsonElement x in e.EnumerateArray())
                        arr.Add(FromElement(x));
                    return arr;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True:
                case JsonValueKind.False: return new JSONBool(e.GetBoolean());
                default: return new JSONNull();
            }
        }

        internal static string Quote(string s) => JsonSerializer.Serialize(s);

        /// <summary>
        /// A null reference throws here, whereas SimpleJSON's conversion gives null for it.
        /// </summary>
        public static implicit operator string(JSONNode d) => d.Value;
        public static implicit operator int(JSONNode d) => (int)d.AsDouble;
        public static implicit operator float(JSONNode d) => (float)d.AsDouble;
        public static implicit operator double(JSONNode d) => d.AsDouble;
        public static implicit operator bool(JSONNode d) => d.AsBool;

        public static implicit operator JSONNode(string s) => new JSONString(s);
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator JSONNode(float n) => new JSONNumber(n);
        public static implicit operator JSONNode(double n) => new JSONNumber(n);
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
    }

    public class JSONObject : JSONNode
    {
        internal readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public void Add(string aKey, JSONNode aItem) => m_Dict[aKey] = aItem;

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => m_Dict.GetEnumerator();

        public override string ToString() => "{" + string.Join(",", m_Dict.Select(kv => Quote(kv.Key) + ":" + kv.Value.ToString())) + "}";
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        public void Add(JSONNode aItem) => m_List.Add(aItem);

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() =>
            m_List.Select(n => new KeyValuePair<string, JSONNode>(string.Empty, n)).GetEnumerator();

        public override string ToString() => "[" + string.Join(",", m_List) + "]";
    }

    public class JSONString : JSONNode
    {
        readonly string m_Data;
        public JSONString(string aData) { m_Data = aData; }
        internal override string Value => m_Data;
        public override string ToString() => Quote(m_Data);
    }

    public class JSONNumber : JSONNode
    {
        readonly double m_Data;
        public JSONNumber(double aData) { m_Data = aData; }
        internal override string Value => m_Data.ToString("R", CultureInfo.InvariantCulture);
        internal override double AsDouble => m_Data;
        public override string ToString() => Value;
    }

    public class JSONBool : JSONNode
    {
        readonly bool m_Data;
        public JSONBool(bool aData) { m_Data = aData; }
        internal override string Value => m_Data ? "true" : "false";
        internal override bool AsBool => m_Data;
        public override string ToString() => Value;
    }

    public class JSONNull : JSONNode
    {
        public override string ToString() => "null";
    }
}
