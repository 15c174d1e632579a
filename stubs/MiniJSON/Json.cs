// Stand-in for MiniJSON: MiniJSON.Json and SeldeVik.MiniJSON.Json (one implementation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    /// <summary>
    /// Deserialize gives Dictionary&lt;string,object&gt;, List&lt;object&gt;, string, long (integers
    /// that fit), double, bool or null; malformed text gives null. Serialize writes dictionaries as
    /// objects (keys as strings), other enumerables as arrays, numbers invariantly, and anything
    /// else (enums, other objects) as the string of its ToString().
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            Parser p = new Parser { s = json };
            try
            {
                object value = p.Value();
                p.Skip();
                // Text left after the first value makes the result null here, while MiniJSON
                // returns the first value it parses and ignores whatever follows it.
                return p.i == json.Length ? value : null;
            }
            catch (FormatException) { return null; }
        }

        public static string Serialize(object obj)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            if (v == null) { sb.Append("null"); return; }
            if (v is string || v is char || v is Enum) { Quote(sb, v.ToString()); return; }
            if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
            if (v is IDictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in (IDictionary)v)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Quote(sb, e.Key.ToString());
                    sb.Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
                return;
            }
            // Any enumerable becomes an array here, while MiniJSON writes arrays only for IList
            // values and writes other enumerables as the quoted text of their ToString().
            if (v is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)v)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, item);
                }
                sb.Append(']');
                return;
            }
            if (v is float || v is double)
            {
                double d = Convert.ToDouble(v);
                // NaN and infinities are written as null here, while MiniJSON writes their
                // ToString("R") text.
                if (double.IsNaN(d) || double.IsInfinity(d)) sb.Append("null");
                else sb.Append(v is float ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (v is int || v is long || v is short || v is sbyte || v is byte || v is uint || v is ulong || v is ushort || v is decimal)
            {
                sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                return;
            }
            Quote(sb, v.ToString());
        }

        static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        class Parser
        {
            public string s;
            public int i;

            public void Skip()
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            }

            char Next()
            {
                Skip();
                if (i >= s.Length) throw new FormatException();
                return s[i];
            }

            void Expect(char c)
            {
                if (Next() != c) throw new FormatException();
                i++;
            }

            public object Value()
            {
                char c = Next();
                if (c == '{')
                {
                    i++;
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    if (Next() == '}') { i++; return d; }
                    while (true)
                    {
                        if (Next() != '"') throw new FormatException();
                        string key = Str();
                        Expect(':');
                        d[key] = Value();
                        if (Next() == ',') { i++; continue; }
                        Expect('}');
                        return d;
                    }
                }
                if (c == '[')
                {
                    i++;
                    List<object> l = new List<object>();
                    if (Next() == ']') { i++; return l; }
                    while (true)
                    {
                        l.Add(Value());
                        if (Next() == ',') { i++; continue; }
                        Expect(']');
                        return l;
                    }
                }
                if (c == '"') return Str();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                return Number();
            }

            bool Word(string w)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length;
                return true;
            }

            object Number()
            {
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                string n = s.Substring(start, i - start);
                long l;
                if (n.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(n, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                    return l;
                double d;
                if (n.Length > 0 && double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                throw new FormatException();
            }

            string Str()
            {
                i++;
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    if (i >= s.Length) throw new FormatException();
                    char c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) throw new FormatException();
                    c = s[i++];
                    switch (c)
                    {
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code;
                            if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                throw new FormatException();
                            sb.Append((char)code);
                            i += 4;
                            break;
                        default: sb.Append(c); break;
                    }
                }
            }
        }
    }
}

namespace SeldeVik.MiniJSON
{
    /// <summary>The same as MiniJSON.Json.</summary>
    public static class Json
    {
        public static object Deserialize(string json) { return global::MiniJSON.Json.Deserialize(json); }

        public static string Serialize(object obj) { return global::MiniJSON.Json.Serialize(obj); }
    }
}
