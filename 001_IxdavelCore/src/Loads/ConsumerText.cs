/*
 * Turns consumers into Russian display text and checks them for missing input. KindName and
 * StageName map codes to table strings, Line describes one consumer, and Short summarizes a list
 * by counting houses, lighting and other loads. Missing lists what a consumer still lacks for a
 * chosen method. EmBoardShare holds a section, total power and text identifiers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Loads
{
    public sealed class EmBoardShare
    {
        public int Section { get; set; }

        public double? TotalKw { get; set; }

        public string KindNote { get; set; } = "";

        public string Id { get; set; } = "";

        public string Name { get; set; } = "";
    }

    public static class ConsumerText
    {
        /// <summary>
        /// Gives power values in Line Russian number formatting, with a decimal comma.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>
        /// Chooses the Russian noun form. Numbers ending in 1 (except 11) take one, endings 2–4
        /// (except 12–14) take two, and everything else takes five. For example, 21 gives one, 13
        /// gives five and 23 gives two. A negative n always gets five because C# remainders keep
        /// the sign.
        /// </summary>
        private static string Pick(int n, string one, string two, string five)
        {
            if (n % 10 is 1 && n % 100 is not 11) return one;
            if (n % 10 is >= 2 and <= 4 && n % 100 is not (>= 12 and <= 14)) return two;
            return five;
        }

        /// <summary>Вид линии: нагрузка задана не у всех потребителей (загрузка ТП не определяется).</summary>
        public const string KindPartial = "частичная";

        /// <summary>
        /// Ток трёхфазного приёмника мощностью <paramref name="kw"/> кВт при cos φ <paramref name="cosPhi"/>
        /// и линейном напряжении <paramref name="lineV"/> В; без данных — 0. Например, 10 кВт, 0,8, 400 В → 18 А.
        /// </summary>
        public static double SAmCurrentA(double? kw, double? cosPhi, double lineV) =>
            kw is > 0 && lineV > 0 ? kw.Value * 1000.0 / (Math.Sqrt(3) * lineV * (cosPhi is > 0 and <= 1 ? cosPhi.Value : 1.0)) : 0;

        /// <summary>
        /// Any kind other than the four listed maps to nv().
        /// </summary>
        public static string KindName(ConsumerKind kind) => kind switch
        {
            ConsumerKind.House => CoreStringTable.nt(),
            ConsumerKind.Public => CoreStringTable.nU(),
            ConsumerKind.Production => CoreStringTable.nu(),
            ConsumerKind.Lighting => CoreStringTable.nV(),
            _ => CoreStringTable.nv(),
        };

        /// <summary>
        /// Two stage codes get their own names, and every other value maps to nY().
        /// </summary>
        public static string StageName(string stage) => stage == CoreStringTable.nW() ? CoreStringTable.nX()
            : stage == CoreStringTable.nw() ? CoreStringTable.nx()
            : CoreStringTable.nY();

        /// <summary>
        /// Builds the text in a fixed order: name with separator, kind, count when above 1, phase
        /// marker, power for non-house kinds, stage unless it is "existing", then the
        /// separate-project marker.
        /// </summary>
        public static string Line(Consumer c)
        {
            var sb = new StringBuilder();
            if (c.Name.Length > 0) sb.Append(c.Name).Append(CoreStringTable.bz());

            sb.Append(KindName(c.Kind));
            if (c.Count > 1) sb.Append(CoreStringTable.ny()).Append(c.Count);
            sb.Append(c.Phases == 3 ? CoreStringTable.nz() : CoreStringTable.nZ());

            if (c.Kind != ConsumerKind.House)
            {
                // Falls back to day power when PowerKw is null, and shows no power when both are
                // null.
                var kw = c.PowerKw ?? c.PowerDayKw;
                if (kw is double d) sb.Append(CoreStringTable.L()).Append(d.ToString(CoreStringTable.Db(), Ru)).Append(CoreStringTable.OA());
            }

            if (c.Stage != "existing") sb.Append(CoreStringTable.L()).Append(StageName(c.Stage));
            if (c.SeparateProject) sb.Append(CoreStringTable.Oa());

            return sb.ToString();
        }

        /// <summary>
        /// Returns "" for an empty list. House and lighting counts are sums of Count, not numbers
        /// of entries.
        /// </summary>
        public static string Short(IReadOnlyList<Consumer> list)
        {
            if (list.Count == 0) return "";

            var parts = new List<string>();
            int house = list.Where(c => c.Kind == ConsumerKind.House).Sum(c => c.Count);
            if (house > 0) parts.Add(house == 1 ? CoreStringTable.nt() : string.Format(CoreStringTable.OB(), house));

            int shh = list.Where(c => c.Kind == ConsumerKind.Lighting).Sum(c => c.Count); var power = list.Where(c => c.Kind != ConsumerKind.House && (c.Kind != ConsumerKind.Lighting)).ToList();
            // A single entry shows its name, or its kind name when unnamed. Several entries show
            // the sum of their Count values, so entries with Count 2 and 3 give 5.
            if (power.Count == 1) parts.Add(power[0].Name.Length > 0 ? power[0].Name : KindName(power[0].Kind));
            else if (power.Count > 1) parts.Add(string.Format(CoreStringTable.Ob(), power.Sum(c => c.Count)));

            if (shh > 0) parts.Add(string.Format(CoreStringTable.OC(), shh));
            return string.Join(CoreStringTable.ac(), parts);
        }

        /// <summary>
        /// An empty result means the consumer is complete for the given method. Checks only add
        /// messages and never stop early, so every problem is reported at once.
        /// </summary>
        public static List<string> Missing(Consumer c, string method, ReferenceTables tables)
        {
            var missing = new List<string>();

            if (c.Count < 1) missing.Add(CoreStringTable.Oc());

            if (c.Kind == ConsumerKind.House)
            {
                if (method is null) missing.Add(CoreStringTable.OD());
                else if (method == CoreStringTable.Od())
                {
                    var e = c.SpDegree;
                    // Only three degree codes are accepted, and for those SpRow must match a key
                    // in that degree's row list.
                    if (e != "prozrach" && e != CoreStringTable.OE() && e != CoreStringTable.bH()) missing.Add(CoreStringTable.Oe());
                    else if (!tables.SpRows(c.SpDegree).Any(r => r.Key == c.SpRow)) missing.Add(c.SpDegree == CoreStringTable.bH() ? CoreStringTable.Of() : CoreStringTable.OF());
                }
                else if (!tables.StpRows.Any(r => r.Key == c.StpRow)) missing.Add(CoreStringTable.OG());
            }
            else
            {
                // Either power field satisfies this check.
                if ((c.PowerKw ?? c.PowerDayKw) is null) missing.Add(CoreStringTable.Og());
                if (c.CosPhi is null) missing.Add(CoreStringTable.If());
                else if (c.CosPhi is <= 0 or > 1) missing.Add(CoreStringTable.OH());

                // Source is required only when PowerKw itself is set, so a consumer with day power
                // alone passes.
                if (c.PowerKw is not null && c.Source.Trim().Length == 0)
                    missing.Add(c.IsMotor ? CoreStringTable.OI() : CoreStringTable.Oh());

                // Efficiency must lie in (0, 1], the same range MotorInputKw needs to return a
                // value.
                if (c.IsMotor && (c.MotorEff is not > 0 or > 1)) missing.Add(CoreStringTable.Oi());
                if (c.IsMotor && (c.StartRatio is not > 0)) missing.Add(CoreStringTable.OJ());
            }
            return missing;
        }
    }
}
