// Stand-in for the SimpleJSON plugin (the old Bunny83 SimpleJSON): only the members the game calls, with a small recursive-descent parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    // A bare JSONNode is what the old library's lazy creator is: the node of a missing key or index.
    // Value "", AsInt 0, AsArray an empty array, and indexing it gives another missing node.
    public class JSONNode
    {
        /// <summary>
        /// Read-only here: the old library's node for a missing key could be assigned to and then
        /// wrote itself into its parent, but nothing in this stub has a setter.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return new JSONNode(); } }
        public virtual JSONNode this[int aIndex] { get { return new JSONNode(); } }
        public virtual string Value { get { return ""; } }

        /// <summary>
        /// Strings, numbers and objects also get a new empty array here, whereas the old library's
        /// AsArray gives null for any node that is neither an array nor a missing one.
        /// </summary>
        public virtual JSONArray AsArray { get { return new JSONArray(); } }
        public int AsInt { get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public float AsFloat { get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; } }
        public double AsDouble { get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0d; } }
        public bool AsBool { get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); } }

        /// <summary>
        /// Gives the raw text, and "" for objects and arrays, whereas the old library's ToString
        /// writes JSON, with a string quoted and escaped.
        /// </summary>
        public override string ToString() { return Value; }
    }

    // A string, number, true/false or null; Value is the string's text or the literal as written ("1.0", "true", "null").
    public class JSONData : JSONNode
    {
        readonly string m_Data;
        public JSONData(string aData) { m_Data = aData; }
        public override string Value { get { return m_Data; } }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();
        public int Count { get { return m_List.Count; } }
        public void Add(JSONNode aItem) { m_List.Add(aItem); }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < m_List.Count ? m_List[aIndex] : new JSONNode(); }
        }
        public override JSONArray AsArray { get { return this; } }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        readonly List<string> m_Keys = new List<string>();
        public void Add(string aKey, JSONNode aItem)
        {
            if (!m_Dict.ContainsKey(aKey)) m_Keys.Add(aKey);
            m_Dict[aKey] = aItem;
        }
        public override JSONNode this[string aKey]
        {
            get { JSONNode n; return aKey != null && m_Dict.TryGetValue(aKey, out n) ? n : new JSONNode(); }
        }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < m_Keys.Count ? m_Dict[m_Keys[aIndex]] : new JSONNode(); }
        }
    }

    public static class JSON
    {
        // Parses one JSON value (surrounding white space allowed); any syntax error throws an Exception.
        public static JSONNode Parse(string aJSON)
        {
            // Stricter than the old library, whose parser takes unquoted words and throws only on
            // a few errors such as unbalanced quotes or brackets.
            if (aJSON == null) throw new Exception("JSON parse error: null input");
            var p = new Parser(aJSON);
            p.SkipSpace();
            JSONNode node = p.ParseValue();
            p.SkipSpace();
            if (p.pos != aJSON.Length) p.Fail("unexpected text after the value");
            return node;
        }

        class Parser
        {
            readonly string s;
            public int pos;
            public Parser(string text) { s = text; }

            public void Fail(string what) { throw new Exception("JSON parse error at " + pos + ": " + what); }

            public void SkipSpace()
            {
                while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r')) pos++;
            }

            char Peek() { if (pos >= s.Length) Fail("unexpected end"); return s[pos]; }

            void Expect(char c) { if (Peek() != c) Fail("expected '" + c + "'"); pos++; }

            public JSONNode ParseValue()
            {
                char c = Peek();
                if (c == '{') return ParseObject();
                if (c == '[') return ParseArray();
                if (c == '"') return new JSONData(ParseString());
                if (c == '-' || (c >= '0' && c <= '9')) return new JSONData(ParseNumber());
                foreach (string word in new[] { "true", "false", "null" })
                    if (string.CompareOrdinal(s, pos, word, 0, word.Length) == 0) { pos += word.Length; return new JSONData(word); }
                Fail("unexpected character '" + c + "'");
                return null;
            }

            JSONClass ParseObject()
            {
                var obj = new JSONClass();
                Expect('{'); SkipSpace();
                if (Peek() == '}') { pos++; return obj; }
                while (true)
                {
                    SkipSpace();
                    if (Peek() != '"') Fail("expected a key");
                    string key = ParseString();
                    SkipSpace(); Expect(':'); SkipSpace();
                    obj.Add(key, ParseValue());
                    SkipSpace();
                    if (Peek() == ',') { pos++; continue; }
                    Expect('}');
                    return obj;
                }
            }

            JSONArray ParseArray()
            {
                var arr = new JSONArray();
                Expect('['); SkipSpace();
                if (Peek() == ']') { pos++; return arr; }
                while (true)
                {
                    SkipSpace();
                    arr.Add(ParseValue());
                    SkipSpace();
                    if (Peek() == ',') { pos++; continue; }
                    Expect(']');
                    return arr;
                }
            }

            string ParseString()
            {
                Expect('"');
                var sb = new StringBuilder();
                while (true)
                {
                    char c = Peek(); pos++;
                    if (c == '"') return sb.ToString();
                    if (c < ' ') Fail("control character in a string");
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = Peek(); pos++;
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code = 0;
                            if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                                Fail("bad \\u escape");
                            sb.Append((char)code); pos += 4; break;
                        default: Fail("bad escape '\\" + e + "'"); break;
                    }
                }
            }

            string ParseNumber()
            {
                int start = pos;
                if (s[pos] == '-') pos++;
                if (Digits() == 0) Fail("expected a digit");
                if (pos < s.Length && s[pos] == '.') { pos++; if (Digits() == 0) Fail("expected a digit after '.'"); }
                if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
                {
                    pos++;
                    if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) pos++;
                    if (Digits() == 0) Fail("expected an exponent");
                }
                return s.Substring(start, pos - start);
            }

            int Digits()
            {
                int start = pos;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') pos++;
                return pos - start;
            }
        }
    }
}
