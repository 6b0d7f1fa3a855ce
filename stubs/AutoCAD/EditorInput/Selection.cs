// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.EditorInput selection sets and filters):
// not AutoCAD. Filters are really applied to the drawing's entities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public class SelectionSet
    {
        readonly ObjectId[] _ids;

        internal SelectionSet(ObjectId[] ids) { _ids = ids; }

        public int Count => _ids.Length;

        public ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();

        public SelectedObject this[int index] => new SelectedObject(_ids[index]);
    }

    /// <summary>One object of a selection set.</summary>
    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }

        public ObjectId ObjectId { get; }
    }

    /// <summary>
    /// A selection filter as AutoCAD reads it: group codes with values (wildcards in strings,
    /// comma-separated alternatives), -4 operators "&lt;AND" "AND&gt;" "&lt;OR" "OR&gt;" "&lt;NOT" "NOT&gt;"
    /// "&lt;XOR" "XOR&gt;", and -4 relational tests ("=", "!=", "&lt;", "&gt;", "&lt;=", "&gt;=", "*") for the value after them.
    /// </summary>
    public class SelectionFilter
    {
        readonly TypedValue[] _values;

        public SelectionFilter(TypedValue[] value) { _values = value ?? new TypedValue[0]; }

        /// <summary>True when an entity, read by its group codes, passes the filter.</summary>
        internal bool Matches(Func<int, object> read)
        {
            var results = new List<bool>();
            int i = 0;
            while (i < _values.Length) results.Add(MatchOne(read, ref i));
            return Combine("AND", results);
        }

        // One item at i: a plain group code, a relational test with the value after it, or a
        // bracketed group up to its closing operator.
        bool MatchOne(Func<int, object> read, ref int i)
        {
            TypedValue tv = _values[i];
            if (tv.TypeCode == -4)
            {
                string op = Convert.ToString(tv.Value, CultureInfo.InvariantCulture).Trim().ToUpperInvariant();
                if (op.StartsWith("<"))
                {
                    i++;
                    string kind = op.Substring(1);
                    var inner = new List<bool>();
                    while (i < _values.Length && !IsClose(_values[i], kind))
                        inner.Add(MatchOne(read, ref i));
                    i++;
                    return Combine(kind, inner);
                }
                // a relational test applies to the value after it
                i++;
                if (i >= _values.Length) return true;
                TypedValue next = _values[i++];
                return Test(next, read(next.TypeCode), op);
            }
            i++;
            return Test(tv, read(tv.TypeCode), null);
        }

        static bool IsClose(TypedValue tv, string kind)
            => tv.TypeCode == -4 && string.Equals(Convert.ToString(tv.Value, CultureInfo.InvariantCulture).Trim(), kind + ">", StringComparison.OrdinalIgnoreCase);

        static bool Combine(string kind, List<bool> items)
        {
            switch (kind)
            {
                case "OR": return items.Exists(b => b);
                case "NOT": return !(items.Count > 0 && items[0]);
                case "XOR": return items.FindAll(b => b).Count == 1;
                default: return items.TrueForAll(b => b);
            }
        }

        static bool Test(TypedValue wanted, object actual, string op)
        {
            if (op == "*") return true;
            // For strings only "!=" negates; "/=" and "<>", which AutoCAD also reads as not-equal,
            // fall through to plain equality here.
            if (wanted.Value is string pattern && (op == null || op == "=" || op == "!="))
            {
                bool match = actual != null && WildcardMatch(Convert.ToString(actual, CultureInfo.InvariantCulture), pattern);
                return op == "!=" ? !match : match;
            }
            if (actual == null) return op == "!=";
            if (IsNumber(wanted.Value) && IsNumber(actual))
            {
                double a = Convert.ToDouble(actual, CultureInfo.InvariantCulture), w = Convert.ToDouble(wanted.Value, CultureInfo.InvariantCulture);
                switch (op)
                {
                    // The bitwise tests "&" and "&=", which AutoCAD filters accept, are not among
                    // these cases and fall to plain equality.
                    case "!=": case "/=": case "<>": return a != w;
                    case "<": return a < w;
                    case ">": return a > w;
                    case "<=": return a <= w;
                    case ">=": return a >= w;
                    default: return a == w;
                }
            }
            bool equal = Equals(actual, wanted.Value);
            return op == "!=" ? !equal : equal;
        }

        static bool IsNumber(object value) => value is short || value is int || value is long || value is double || value is float || value is byte;

        /// <summary>AutoCAD's wildcard match (wcmatch): * ? # @ . ~ [..] ` and comma-separated alternatives, case-insensitive.</summary>
        internal static bool WildcardMatch(string text, string pattern)
        {
            foreach (string alternative in SplitAlternatives(pattern))
            {
                bool negate = alternative.StartsWith("~") && alternative.Length > 1;
                string body = negate ? alternative.Substring(1) : alternative;
                bool match = Regex.IsMatch(text, "^" + ToRegex(body) + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (match != negate) return true;
            }
            return false;
        }

        static IEnumerable<string> SplitAlternatives(string pattern)
        {
            var part = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '`' && i + 1 < pattern.Length) { part.Append(c).Append(pattern[++i]); continue; }
                if (c == ',') { yield return part.ToString(); part.Clear(); continue; }
                part.Append(c);
            }
            yield return part.ToString();
        }

        static string ToRegex(string pattern)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                switch (c)
                {
                    case '`': if (i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString())); break;
                    case '*': sb.Append(".*"); break;
                    case '?': sb.Append('.'); break;
                    case '#': sb.Append("[0-9]"); break;
                    case '@': sb.Append("\\p{L}"); break;
                    case '.': sb.Append("[^\\p{L}0-9]"); break;
                    case '[':
                        int end = pattern.IndexOf(']', i + 1);
                        if (end < 0) { sb.Append("\\["); break; }
                        string set = pattern.Substring(i + 1, end - i - 1);
                        bool not = set.StartsWith("~");
                        if (not) set = set.Substring(1);
                        sb.Append(not ? "[^" : "[").Append(set.Replace("\\", "\\\\").Replace("^", "\\^")).Append(']');
                        i = end;
                        break;
                    default: sb.Append(Regex.Escape(c.ToString())); break;
                }
            }
            return sb.ToString();
        }
    }
}
