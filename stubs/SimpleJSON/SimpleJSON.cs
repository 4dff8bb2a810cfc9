// Stand-in for SimpleJSON, the JSON node library the game's data code is written against, with the
// members the game's copy added (GetString/GetInt/GetFloat/GetBool/GetChar, IsNull, Contains,
// ContainsValue, SaveToTextFile, ID). Written anew from the callers in src. Values are kept as their text.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// A JSON value: an object (JSONClass), an array (JSONArray), a text value (JSONData), or the placeholder
    /// that a missing key or index gives (it equals null until something is written through it).
    /// </summary>
    public abstract class JSONNode
    {
        /// <summary>The node this one stands for: itself, or what a placeholder has become (null while it is still missing).</summary>
        internal virtual JSONNode Real
        {
            get { return this; }
        }

        /// <summary>The child under a key; a placeholder when there is none.</summary>
        public virtual JSONNode this[string key]
        {
            get { return new JSONLazyCreator(this, key); }
            set { }
        }

        /// <summary>The child at an index; a placeholder when there is none.</summary>
        public virtual JSONNode this[int index]
        {
            get { return new JSONLazyCreator(this, null); }
            set { }
        }

        /// <summary>Adds a child under a key (an object overwrites the key; an array appends and ignores it).</summary>
        public virtual void Add(string key, JSONNode item)
        {
        }

        public void Add(JSONNode item)
        {
            Add(null, item);
        }

        /// <summary>The text of a value; "" for an object, an array or a missing node.</summary>
        public string Value
        {
            get
            {
                JSONData data = Real as JSONData;
                return data is null ? "" : data.text_;
            }
        }

        public int Count
        {
            get
            {
                JSONNode real = Real;
                if (real is JSONClass)
                {
                    return ((JSONClass)real).dict_.Count;
                }
                return real is JSONArray ? ((JSONArray)real).list_.Count : 0;
            }
        }

        /// <summary>This node as an object: null for a value or an array, an empty detached object for a missing node.</summary>
        public JSONClass AsObject
        {
            get { return ReferenceEquals(Real, null) ? new JSONClass() : Real as JSONClass; }
        }

        /// <summary>This node as an array: null for a value or an object, an empty detached array for a missing node.</summary>
        public JSONArray AsArray
        {
            get { return ReferenceEquals(Real, null) ? new JSONArray() : Real as JSONArray; }
        }

        public int AsInt
        {
            get { return GetInt(0); }
        }

        public float AsFloat
        {
            get { return GetFloat(0f); }
        }

        /// <summary>The entry's id, which the loader stores under "_ID_".</summary>
        public string ID
        {
            get { return this["_ID_"].Value; }
        }

        /// <summary>True for a missing node (a placeholder) and for a JSON null.</summary>
        public bool IsNull()
        {
            JSONData data = Real as JSONData;
            return ReferenceEquals(Real, null) || (data is not null && !data.quoted_ && data.text_ == "null");
        }

        /// <summary>Whether this object has the key.</summary>
        public bool Contains(string key)
        {
            JSONClass obj = Real as JSONClass;
            return obj is not null && obj.dict_.ContainsKey(key);
        }

        /// <summary>Whether this array has a value with that text.</summary>
        public bool ContainsValue(string value)
        {
            JSONArray array = Real as JSONArray;
            if (array is not null)
            {
                foreach (JSONNode node in array.list_)
                {
                    if (node.Value == value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetString(string defaultValue)
        {
            return IsNull() || !(Real is JSONData) ? defaultValue : Value;
        }

        public int GetInt(int defaultValue)
        {
            int i;
            if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            double d;
            return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : defaultValue;
        }

        public float GetFloat(float defaultValue)
        {
            float f;
            return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }

        public bool GetBool(bool defaultValue)
        {
            bool b;
            return bool.TryParse(Value, out b) ? b : defaultValue;
        }

        public char GetChar(char defaultValue)
        {
            return IsNull() || Value.Length == 0 ? defaultValue : Value[0];
        }

        /// <summary>Writes this node as JSON text to a file.</summary>
        public void SaveToTextFile(string path)
        {
            File.WriteAllText(path, ToString());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        public static implicit operator JSONNode(string s)
        {
            return s == null ? null : new JSONData(s, true);
        }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.Value;
        }

        /// <summary>
        /// A missing node equals null. A value equals a string or char with its text. Otherwise nodes are
        /// equal only when they are the same node.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            JSONNode other = b as JSONNode;
            bool aMissing = ReferenceEquals(a, null) || ReferenceEquals(a.Real, null);
            if (b == null || (other is not null && ReferenceEquals(other.Real, null)))
            {
                return aMissing;
            }
            if (aMissing)
            {
                return false;
            }
            if (b is string || b is char)
            {
                return a.Real is JSONData && a.Value == b.ToString();
            }
            return other is not null && ReferenceEquals(a.Real, other.Real);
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
            return base.GetHashCode();
        }

        /// <summary>Parses JSON text. Numbers, true, false and null are kept as their text.</summary>
        public static JSONNode Parse(string json)
        {
            int pos = 0;
            JSONNode node = ParseValue(json, ref pos);
            SkipSpace(json, ref pos);
            if (pos < json.Length)
            {
                throw Error(json, pos);
            }
            return node;
        }

        private static JSONNode ParseValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length)
            {
                throw Error(s, pos);
            }
            char c = s[pos];
            if (c == '{')
            {
                JSONClass obj = new JSONClass();
                pos++;
                while (!Closes(s, ref pos, '}'))
                {
                    SkipSpace(s, ref pos);
                    if (pos >= s.Length || s[pos] != '"')
                    {
                        throw Error(s, pos);
                    }
                    string key = ParseString(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (pos >= s.Length || s[pos] != ':')
                    {
                        throw Error(s, pos);
                    }
                    pos++;
                    obj.Add(key, ParseValue(s, ref pos));
                }
                return obj;
            }
            if (c == '[')
            {
                JSONArray array = new JSONArray();
                pos++;
                while (!Closes(s, ref pos, ']'))
                {
                    array.Add(ParseValue(s, ref pos));
                }
                return array;
            }
            if (c == '"')
            {
                return new JSONData(ParseString(s, ref pos), true);
            }
            int start = pos;
            while (pos < s.Length && ",:]} \t\r\n".IndexOf(s[pos]) < 0)
            {
                pos++;
            }
            if (pos == start)
            {
                throw Error(s, pos);
            }
            return new JSONData(s.Substring(start, pos - start), false);
        }

        /// <summary>Skips a comma; true (and steps over it) when the closing bracket comes next.</summary>
        private static bool Closes(string s, ref int pos, char close)
        {
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == ',')
            {
                pos++;
                SkipSpace(s, ref pos);
            }
            if (pos >= s.Length)
            {
                throw Error(s, pos);
            }
            if (s[pos] == close)
            {
                pos++;
                return true;
            }
            return false;
        }

        private static string ParseString(string s, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            pos++;
            while (pos < s.Length && s[pos] != '"')
            {
                char c = s[pos++];
                if (c == '\\' && pos < s.Length)
                {
                    c = s[pos++];
                    switch (c)
                    {
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u':
                            c = (char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber);
                            pos += 4;
                            break;
                    }
                }
                sb.Append(c);
            }
            if (pos >= s.Length)
            {
                throw Error(s, pos);
            }
            pos++;
            return sb.ToString();
        }

        private static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }

        private static System.FormatException Error(string s, int pos)
        {
            return new System.FormatException("JSON parse error at character " + pos);
        }

        internal static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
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
    }

    /// <summary>A JSON object; keys keep the order they were added in.</summary>
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        internal Dictionary<string, JSONNode> dict_ = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return dict_.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
            }
            set { Add(key, value); }
        }

        /// <summary>Sets the key, overwriting it. A null or missing value leaves the key missing.</summary>
        public override void Add(string key, JSONNode item)
        {
            if (item == null)
            {
                dict_.Remove(key);
            }
            else
            {
                dict_[key] = item.Real;
            }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return dict_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in dict_)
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

    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal List<JSONNode> list_ = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list_.Count ? list_[index] : new JSONLazyCreator(this, null); }
            set
            {
                if (index >= 0 && index < list_.Count && value != null)
                {
                    list_[index] = value.Real;
                }
                else
                {
                    Add(value);
                }
            }
        }

        /// <summary>Appends the item; the key is ignored.</summary>
        public override void Add(string key, JSONNode item)
        {
            if (item != null)
            {
                list_.Add(item.Real);
            }
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return list_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list_.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                list_[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    /// <summary>A JSON value kept as its text: a string, or a bare number, true, false or null.</summary>
    public class JSONData : JSONNode
    {
        internal string text_;
        internal bool quoted_;

        internal JSONData(string text, bool quoted)
        {
            text_ = text;
            quoted_ = quoted;
        }

        internal override void Write(StringBuilder sb)
        {
            if (quoted_)
            {
                WriteString(sb, text_);
            }
            else
            {
                sb.Append(text_);
            }
        }
    }

    /// <summary>
    /// What a missing key or index gives: it equals null and reads as empty. The first write through it
    /// (setting a key, an index or adding) makes it an object or array attached to its parent, and it then
    /// stands for that node.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        private JSONNode parent_;
        private string key_;
        private JSONNode node_;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            parent_ = parent;
            key_ = key;
        }

        internal override JSONNode Real
        {
            get { return node_; }
        }

        private JSONNode Make(bool array)
        {
            if (node_ == null)
            {
                node_ = array ? (JSONNode)new JSONArray() : new JSONClass();
                parent_.Add(key_, node_);
            }
            return node_;
        }

        public override JSONNode this[string key]
        {
            get { return node_ != null ? node_[key] : new JSONLazyCreator(this, key); }
            set { Make(false)[key] = value; }
        }

        public override JSONNode this[int index]
        {
            get { return node_ != null ? node_[index] : new JSONLazyCreator(this, null); }
            set { Make(true)[index] = value; }
        }

        public override void Add(string key, JSONNode item)
        {
            Make(key == null).Add(key, item);
        }

        internal override void Write(StringBuilder sb)
        {
            if (node_ != null)
            {
                node_.Write(sb);
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return JSONNode.Parse(json);
        }
    }
}
