using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ixdavel.Core.Calc
{
    /// <summary>A multi-column kim(n) table: each column holds kim(n) valid from a minimum n
    /// (Min, optionally up to Max); values between columns are interpolated linearly.</summary>
    public sealed class CountTable
    {
        // Kind display name built from group, subgroup and label. `ref prevBase` and
        // `ref prevStem` carry the previous base/stem so that follow-up rows can be shortened.
        public static string KindName(string group, string subgroup, string label,
            ref string prevBase, ref string prevStem)
        {
            // Captures a number in brackets, with a dot or comma decimal, as the n value.
            var et = Regex.Match(group, @"\((\d+(?:[.,]\d+)?)\)");
            // КМ42Д is checked first because it also contains КМ4.
            var cal = group.Contains("КМ42Д") ? "КМ42Д" : group.Contains("КМ4") ? "КМ4" : "";
            var calS = cal.Length > 0 ? " [" + cal + "]" : "";
            if (subgroup.Length == 0)
            {
                var newBase = label;
                // Matches a trailing II.<number>, optionally after ∏ or П; the number continues
                // the previous base as " ∏<number>".
                var m = Regex.Match(label, @"(?i)\s*(?:∏|П)?\s*II[.,]\s*(\d{1,3})\s*$", RegexOptions.IgnoreCase);
                if (m is { Success: true } && prevBase.Length > 0)
                    newBase = prevBase + " ∏" + m.Groups[1].Value;
                // Updated on every subgroup-less row, so the next row builds on this name.
                prevBase = newBase;
                if (!et.Success)
                {
                    if (label == "Р" || group.StartsWith(label, StringComparison.Ordinal))
                        return group;
                    return group.Length > 0 ? group + " - " + newBase : newBase;
                }
                return newBase + " (n=" + Txt(et.Groups[1].Value) + ")" + calS;
            }
            var local = Trim(Trim(subgroup.Trim(), "- "), "A");
            var st = Regex.Match(local, @"(\d+(?:[.,]\d+)?)");
            // A subgroup with a number reuses the previous stem and keeps only the number, written
            // with a decimal comma; one with no number becomes the new stem.
            if (st is { Success: true } && prevStem.Length > 0)
                local = prevStem + "-" + st.Groups[1].Value.Trim().Replace(",", ".").Replace(".", ",");
            else
                prevStem = local;
            return local + " (n=" + Txt(label) + ")" + calS;
        }

        /// <summary>Short text: a number followed by a closing bracket keeps only the number.</summary>
        internal static string Txt(string s)
        {
            return Regex.Replace(
                s.Replace(" ✓", " – допустимо"),
                @"\A(\d{1,3}(?<f>[.,]\d{1,3})?)\s*\)(?!\s*=)\s*\z",
                "$1"
            ).Trim();
        }

        /// <summary>Removes the given suffix, then trailing spaces and commas; otherwise returns the text unchanged.</summary>
        internal static string Trim(string s, string chars)
        {
            if (!s.EndsWith(chars, StringComparison.Ordinal)) return s;
            return s.Substring(0, s.Length - chars.Length).TrimEnd(' ', ',');
        }

        public string Name { get; set; } = "";
        public List<(int Min, int? Max)> Columns { get; } = new();
        public Dictionary<string, double[]> Rows { get; } = new(StringComparer.Ordinal);
        public Dictionary<string, string> Labels { get; } = new(StringComparer.Ordinal);
        public Dictionary<string, string> Names { get; } = new(StringComparer.Ordinal);

        public double Value(string row, int n)
        {
            var c = Rows[row];
            // Any n up to the end of the first column uses its value with no extrapolation.
            if (n <= (Columns[0].Max ?? Columns[0].Min))
                return c[0];
            for (int i = 1; i < Columns.Count; i++)
            {
                int start = Columns[i].Min;
                if (n >= start && n <= (Columns[i].Max ?? start)) return c[i];
                if (n < start)
                {
                    int prevEnd = Columns[i - 1].Max ?? Columns[i - 1].Min;
                    // Linear between the previous column's end and this column's start; e.g. ends
                    // 5 and 10 with values 0.8 and 0.6, n = 7 gives 0.72.
                    return c[i - 1] + (c[i] - c[i - 1]) * (n - prevEnd) / (start - prevEnd);
                }
            }
            // Beyond the last column start the last value holds, whatever the last Max is.
            return c[c.Length - 1];
        }
    }
}
