using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Support selection rules for branches, crossings and section changes of a line.
    /// </summary>
    public static class NetworkRules
    {
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>
        /// Largest deviation of a branch from the perpendicular to the main line, used where
        /// the end support of the set gives none.
        /// </summary>
        public const double CrossingToleranceDeg = 10.0;

        /// <summary>Type code of the support a branch leaves the line on.</summary>
        public const string BranchCode = Codes.Tap;

        /// <summary>Type code of the end support.</summary>
        public const string DeadendCode = Codes.End;

        /// <summary>Type code of the terminal support (sheet 38).</summary>
        public const string Code38 = Codes.Terminal;

        /// <summary>
        /// Where <see cref="CrossingToleranceDeg"/> comes from.
        /// </summary>
        public const string CrossingToleranceSource =
            "допущение: для Пк41-1 в альбоме числа нет, принято наибольшее отклонение ответвления"
            + " от перпендикуляра к магистрали как у О41-1 (СТП 33240.20.186-19, лист 15)";

        /// <summary>
        /// Conductor sections of the single-circuit span tables, ascending and without repeats.
        /// </summary>
        public static List<int> SectionRow(ReferenceData reference)
        {
            return reference.SpanTables.Where(t => t.Circuits == 1)
                .SelectMany(t => t.Rows).Select(r => r.Sections[0]).Distinct().OrderBy(n => n).ToList();
        }

        /// <summary>
        /// Support to place where a branch leaves the line: end, terminal and tap supports already fit;
        /// through and angle supports give way to an end (or else a terminal) support, the reinforced
        /// one to a terminal support.
        /// </summary>
        public static SupportInfo BranchSupport(SupportInfo current, ReferenceData reference)
        {
            if (current.TypeCode == Codes.End || current.TypeCode == Codes.Terminal || current.TypeCode == Codes.Tap)
            {
                return current;
            }

            if (current.Extra != null)
            {
                return null;
            }

            return current.TypeCode switch
            {
                Codes.Through or Codes.Angle => reference.FindSupport(Codes.End, current.Circuits, current.PostCode)
                    ?? reference.FindSupport(Codes.Terminal, current.Circuits, current.PostCode),
                Codes.AngleReinforced => reference.FindSupport(Codes.Terminal, current.Circuits, current.PostCode),
                _ => null
            };
        }

        /// <summary>
        /// For a transition-angle support, the first of the end and terminal supports whose admissible
        /// line angle covers the turn; where none does, null and a note listing them.
        /// </summary>
        public static SupportInfo BranchSupport(SupportInfo current, double turnDeg, ReferenceData reference, out string note)
        {
            note = null;
            if (current.TypeCode != Codes.TransitionAngle || current.Extra != null)
            {
                return BranchSupport(current, reference);
            }

            var thirty = reference.FindSupport(Codes.End, current.Circuits, current.PostCode);
            var ninety = reference.FindSupport(Codes.Terminal, current.Circuits, current.PostCode);
            var caps = new[] { thirty, ninety }.Where(s => s != null).Select(s => s).ToList();
            if (caps.Count == 0)
            {
                return null;
            }

            foreach (var cap in caps)
            {
                if (cap.MaxLineAngleDeg is int max && turnDeg <= max + 0.05)
                {
                    return cap;
                }
            }

            var list = string.Join(Remark.ItemSep, caps.Select(
                s => s.Mark + " (" + (s.MaxLineAngleDeg.HasValue
                        ? s.MaxLineAngleDeg.Value.ToString(CultureInfo.GetCultureInfo(Remark.Locale)) + " °"
                        : "без")
                    + " в магистрали, " + s.Source + ")"));
            note = Remark.TurnAboveBranchCap + turnDeg.ToString("0.#", CultureInfo.GetCultureInfo(Remark.Locale))
                + " °; допустимый упор: " + list + RuleRemark.Suffix;
            return null;
        }

        /// <summary>
        /// Result of checking a crossing.
        /// </summary>
        public sealed class CrossingCheck
        {
            /// <summary>
            /// Whether the crossing fits.
            /// </summary>
            public bool Fits { get; set; }

            /// <summary>
            /// Largest admissible deviation of a branch from the perpendicular to the main line.
            /// </summary>
            public double MaxDeviationDeg { get; set; }

            /// <summary>
            /// Deviation of each branch from the perpendicular to the main line.
            /// </summary>
            public List<double> DeviationsDeg { get; } = new List<double>();

            /// <summary>
            /// Direction of each branch.
            /// </summary>
            public List<string> Ways { get; } = new List<string>();

            /// <summary>
            /// Why the crossing does not fit, ready to become a remark.
            /// </summary>
            public List<string> Reasons { get; } = new List<string>();

            /// <summary>
            /// Each branch direction with its deviation.
            /// </summary>
            public string Angles => string.Join(Remark.ItemSep,
                Ways.Select((way, i) => way + " до " + DeviationsDeg[i]
                    .ToString("0.#", CultureInfo.GetCultureInfo(Remark.Locale)) + " °"));
        }

        /// <summary>
        /// Checks whether two branches cross the main line on this support; null unless there are exactly two branches.
        /// </summary>
        public static CrossingCheck CheckCrossing(SupportInfo current, double turnDeg, double mainDirDeg,
            IReadOnlyList<double> branchDirsDeg, bool sectionChange, ReferenceData reference)
        {
            if (branchDirsDeg.Count != 2)
            {
                return null;
            }

            var end = reference.FindSupport(Codes.End, current.Circuits, current.PostCode)
                ?? reference.FindSupport(Codes.End, 1, current.PostCode);
            var check = new CrossingCheck
            {
                MaxDeviationDeg = end?.MaxBranchDeviationDeg ?? CrossingToleranceDeg
            };

            var sides = new List<int>();
            foreach (var dir in branchDirsDeg)
            {
                var relative = NormalizeDeg(dir - mainDirDeg);
                check.DeviationsDeg.Add(Math.Abs(Math.Abs(relative) - 90.0));
                sides.Add(Math.Sign(Math.Round(Math.Sin(relative * Math.PI / 180.0), 9)));
                var absolute = NormalizeDeg(dir);
                check.Ways.Add(absolute > 45.0 && absolute < 135.0 ? Remark.WayNorth
                    : absolute < -45.0 && absolute > -135.0 ? Remark.WaySouth
                    : Math.Abs(absolute) <= 45.0 ? Remark.WayEast
                    : Remark.WayWest);
            }

            if (turnDeg > 1.0 + 1e-9)
            {
                check.Reasons.Add(Remark.CrossingTurn + FormatDeg(turnDeg) + Remark.CrossingTurnEnd);
            }

            if (sides[0] == sides[1])
            {
                check.Reasons.Add(Remark.CrossingSameSide);
            }

            for (var k = 0; k < 2; k++)
            {
                if (check.DeviationsDeg[k] > check.MaxDeviationDeg + 0.05)
                {
                    check.Reasons.Add(Remark.CrossingDeviation + check.Ways[k] + Remark.CrossingDeviationIs
                        + FormatDeg(check.DeviationsDeg[k]) + Remark.CrossingDeviationMax
                        + FormatDeg(check.MaxDeviationDeg) + Remark.CrossingDeviationEnd);
                }
            }

            if (sectionChange)
            {
                check.Reasons.Add(Remark.CrossingSectionChange);
            }

            check.Fits = check.Reasons.Count == 0;
            return check;
        }

        /// <summary>
        /// Brings an angle in degrees into (-180; 180].
        /// </summary>
        private static double NormalizeDeg(double deg)
        {
            deg %= 360.0;
            if (deg > 180.0) deg -= 360.0;
            if (deg <= -180.0) deg += 360.0;
            return deg;
        }

        internal static string FormatDeg(double deg) => deg.ToString("0.#", Ru);

        /// <summary>
        /// Support for a crossing on this support, or null with a note where the set has none.
        /// </summary>
        public static SupportInfo CrossingSupport(SupportInfo current, double turnDeg, double mainDirDeg,
            IReadOnlyList<double> branchDirsDeg, bool sectionChange, ReferenceData reference, out string note)
        {
            note = null;
            var check = CheckCrossing(current, turnDeg, mainDirDeg, branchDirsDeg, sectionChange, reference);
            if (check == null || !check.Fits)
            {
                return null;
            }

            var passage = current.Extra == null
                ? reference.FindSupport(Codes.Angle, current.Circuits, current.PostCode)
                : null;
            if (passage == null)
            {
                note = string.Format(CultureInfo.GetCultureInfo(Remark.Locale),
                    "Пересечение выше {0} °с линией ({1} х {2}) в створе опоры {3} — нужна опора пересечения"
                        + " с линией, а в наборе ТНПА такой нет.",
                    current.Mark, current.Circuits, current.Post, current.Mark);
            }

            return passage;
        }

        /// <summary>
        /// Support to place where the conductor section changes; supports that allow the change already fit.
        /// </summary>
        public static SupportInfo SectionChangeSupport(SupportInfo current, ReferenceData reference)
        {
            if (current.SectionChange != null)
            {
                return current;
            }

            if (current.Extra != null)
            {
                return null;
            }

            return current.TypeCode switch
            {
                Codes.Through => reference.FindSupport(Codes.AngleReinforced, current.Circuits, current.PostCode),
                Codes.TransitionAngle => reference.FindSupport(Codes.Section, current.Circuits, current.PostCode),
                Codes.End => reference.FindSupport(Codes.Terminal, current.Circuits, current.PostCode),
                _ => null
            };
        }

        /// <summary>
        /// Null where the section change is admissible on the support, otherwise the reason it is not.
        /// </summary>
        public static string CheckSectionChange(SupportInfo support, int from, int to, IReadOnlyList<int> sectionRow)
        {
            if (from == to)
            {
                return null;
            }

            var change = string.Format(CultureInfo.GetCultureInfo(Remark.Locale),
                "Переход {0} →{1} мм²", from, to);
            if (support.SectionChange == null)
            {
                return change + " не допускается на опоре " + support.Mark + " — " + support.Source + '.';
            }

            if (support.SectionChange.IndexOf(Remark.FromAnyToAny, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return change + " разрешён на опоре " + support.Mark + " для любых сечений — " + support.Source + '.';
            }

            if (support.SectionChange.IndexOf(Remark.TableNumber, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return null;
            }

            var fromIndex = -1;
            var toIndex = -1;
            for (var i = 0; i < sectionRow.Count; i++)
            {
                if (sectionRow[i] == from)
                {
                    fromIndex = i;
                }

                if (sectionRow[i] == to)
                {
                    toIndex = i;
                }
            }

            if (fromIndex < 0 || toIndex < 0)
            {
                return change + " неизвестного сечения в ряду 1—150 мм².";
            }

            var steps = Math.Abs(fromIndex - toIndex);
            if (steps > 1)
            {
                return string.Format(CultureInfo.GetCultureInfo(Remark.Locale),
                    "{0} через {1} из {2}: между части проводов в ТНПА нет"
                        + " (на опоре {3} через один шаг: {4}; {5})",
                    change, steps, string.Join(Remark.ItemSep, sectionRow),
                    support.Mark, support.SectionChange, support.Source);
            }

            return null;
        }
    }
}
