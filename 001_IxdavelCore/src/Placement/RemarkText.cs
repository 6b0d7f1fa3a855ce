using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Reads remark texts: the support or span they point to, the document they rest on,
    /// and keys to group them by.
    /// </summary>
    public static class RemarkText
    {
        /// <summary>Where a figure comes from when it comes from the project, not a document.</summary>
        public const string ProjectParameter = "параметр проекта (практика электросетей; в ТНПА и серии не найден)";

        /// <summary>Where a figure comes from when it is the program's own rule.</summary>
        public const string ProgramRule = "правило программы";

        /// <summary>
        /// Number of the support a remark names, or null.
        /// </summary>
        public static string PoleNumber(string text)
        {
            var m = PoleRef.Match(text);
            return m != null && m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// A stable handle for a remark, so a whole set of them can be addressed as one.
        /// </summary>
        public static string Key(string text)
        {
            using var sha = SHA1.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text.Trim()));
            var sb = new StringBuilder();
            foreach (var b in hash.Take(6))
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The last document citation in a remark, or an empty string.
        /// </summary>
        public static string Basis(string text)
        {
            var matches = DocRef.Matches(text);
            if (matches.Count <= 0)
            {
                return "";
            }

            return matches[matches.Count - 1].Groups[1].Value.Trim();
        }

        /// <summary>
        /// The document a remark rests on, or, where it cites none, what stands in for it.
        /// </summary>
        public static string BasisOrRule(string text)
        {
            var basis = Basis(text);
            if (basis.Length > 0)
            {
                return basis;
            }

            return text.Contains("не указана проводимость") ? Remark.NoSourceTitle : Remark.RuleTitle;
        }

        /// <summary>
        /// Key built from the two values the span pattern of a remark captures, or null.
        /// </summary>
        public static string SameKey(string text)
        {
            var m = SlackLong.Match(text);
            return m == null || !m.Success ? null : Remark.Span1 + m.Groups[1].Value + Remark.At + m.Groups[2].Value;
        }

        /// <summary>
        /// Where a remark points — the support or the span it names, else its opening words
        /// or the line as a whole.
        /// </summary>
        public static string Where(string text)
        {
            var pole = PoleNumber(text);
            if (pole != null)
            {
                return Remark.WhereOnPole + pole;
            }

            var m = SpanRef.Match(text);
            if (m != null && m.Success)
            {
                return Remark.WhereBetween + m.Groups[1].Value + Remark.WhereBetweenRight
                    + m.Groups[2].Value.TrimEnd(',', ':');
            }

            var dot = text.IndexOf(Remark.SentenceEnd, StringComparison.Ordinal);
            return dot > 0 && dot < 60 ? text.Substring(0, dot) : Remark.OnLine;
        }

        private static readonly Regex DocRef = new(Remark.DocRef,
            RegexOptions.Compiled);
        private static readonly Regex PoleRef = new(Remark.PoleRef,
            RegexOptions.Compiled);
        private static readonly Regex SpanRef = new(Remark.SpanRef,
            RegexOptions.Compiled);
        private static readonly Regex SlackLong = new(Remark.SlackLong,
            RegexOptions.Compiled);
    }
}
