// Stand-in for the MiniJSON library (Json.Serialize / Json.Deserialize), written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long,
        /// other numbers double. Returns null on malformed input.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                int i = 0;
                object v = Value(json, ref i);
                return Skip(json, ref i) == '\0' ? v : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static char Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            return i < s.Length ? s[i] : '\0';
        }

        static void Expect(string s, ref int i, char c)
        {
            if (Skip(s, ref i) != c) throw new FormatException();
            i++;
        }

        static object Value(string s, ref int i)
        {
            char c = Skip(s, ref i);
            if (c == '{' || c == '[')
            {
                var d = new Dictionary<string, object>();
                var l = new List<object>();
                char end = c == '{' ? '}' : ']';
                i++;
                if (Skip(s, ref i) != end)
                {
                    while (true)
                    {
                        if (c == '{')
                        {
                            string k = Str(s, ref i);
                            Expect(s, ref i, ':');
                            d[k] = Value(s, ref i);
                        }
                        else l.Add(Value(s, ref i));
                        if (Skip(s, ref i) == end) break;
                        Expect(s, ref i, ',');
                    }
                }
                i++;
                return c == '{' ? (object)d : l;
            }
            if (c == '"') return Str(s, ref i);
            int st = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "+-.".IndexOf(s[i]) >= 0)) i++;
            string t = s.Substring(st, i - st);
            if (t == "true") return true;
            if (t == "false") return false;
            if (t == "null") return null;
            long n;
            if (t.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
                return n;
            return double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static string Str(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (true)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c == '\\')
                {
                    c = s[i++];
                    switch (c)
                    {
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'u':
                            c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            i += 4;
                            break;
                    }
                }
                sb.Append(c);
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(obj, sb);
            return sb.ToString();
        }

        static void Write(object o, StringBuilder sb)
        {
            if (o == null) sb.Append("null");
            else if (o is string || o is char) WriteStr(o.ToString(), sb);
            else if (o is bool) sb.Append((bool)o ? "true" : "false");
            else if (o is IDictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in (IDictionary)o)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteStr(e.Key.ToString(), sb);
                    sb.Append(':');
                    Write(e.Value, sb);
                }
                sb.Append('}');
            }
            else if (o is IList)
            {
                sb.Append('[');
                bool first = true;
                foreach (object e in (IList)o)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(e, sb);
                }
                sb.Append(']');
            }
            else if (o.GetType().IsPrimitive || o is decimal) sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
            else WriteStr(o.ToString(), sb);
        }

        static void WriteStr(string s, StringBuilder sb)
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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
