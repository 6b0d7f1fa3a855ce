using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// What the marking program knows about a planned pole: its angle and its place in the feed.
    /// </summary>
    public sealed class PolePlace
    {
        public double TurnDeg { get; set; }
        public double StraightToleranceDeg { get; set; } = 1;

        /// <summary>End of the line (dead-end or branch end): a terminal support only.</summary>
        public bool End { get; set; }

        /// <summary>Pole of a side feed: standard supports only.</summary>
        public bool Branch { get; set; }

        /// <summary>SIP conductor-section change received at the pole (from, to).</summary>
        public (int from, int to)? SectionChange { get; set; }

        public int Circuits { get; set; } = 1;

        /// <summary>Service branch: a service support is allowed at the pole.</summary>
        public bool ServiceBranch { get; set; }
    }

    /// <summary>A support standard for a pole with its suitability verdict.</summary>
    public sealed class MarkOption
    {
        public SupportInfo Support { get; set; } = null!;
        public bool Fits { get; set; }

        /// <summary>Verdict phrase: the support's features for a good fit, the first problem found otherwise.</summary>
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Lists every support standard of the cached reference for a pole and marks the unfit ones
    /// with the reason; the designer picks one.
    /// </summary>
    public static class MarkChooser
    {
        private static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>Every standard of the SpReference with the pole's circuit count and its fit verdict, good ones first.</summary>
        public static List<MarkOption> Options(PolePlace place, ReferenceData reference)
        {
            System.Collections.Generic.List<MarkOption> options = new System.Collections.Generic.List<MarkOption>();
            System.Collections.Generic.List<int> sectionRow = NetworkRules.SectionRow(reference);
            // Only standards with the pole's circuit count are listed; with none, the result is
            // empty.
            foreach (SupportInfo s in reference.Supports.Values.Where(s => s.Circuits == place.Circuits))
            {
                string? reason = Unfit(s, place, sectionRow);
                options.Add(new MarkOption { Support = s, Fits = reason == null, Text = reason ?? Features(s) });
            }
            // Fitting standards come first, then by sheet, then by mark compared ordinally so the
            // order stays the same whatever the culture.
            return options.OrderBy(o => o.Fits ? 0 : 1).ThenBy(o => o.Support.Sheet)
                .ThenBy(o => o.Support.Mark, System.StringComparer.Ordinal).ToList();
        }

        /// <summary>Null when the standard suits the pole; otherwise the first problem found, readable for the designer.</summary>
        public static string? Unfit(SupportInfo s, PolePlace place, System.Collections.Generic.IReadOnlyList<int> sectionRow)
        {
            // Turns up to StraightToleranceDeg (1° by default) count as straight, so no angle
            // limit is checked.
            bool turning = place.TurnDeg > place.StraightToleranceDeg;
            string code = s.TypeCode;
            // A service support is rejected on any pole not flagged ServiceBranch, even at an end,
            // so this check runs before the end rule.
            if (code == "СП" && !place.ServiceBranch)
            {
                return "служебная опора - только в конце, где в ЦТП или в РУ заходит проводник сечением 150 мм²";
            }

            // Only AK and AU codes pass on an end pole; the angle and branch checks apply to
            // intermediate poles only.
            if (place.End)
            {
                if (code != "АК" && code != "АУ")
                {
                    return "на конечном столбе - только анкерная или концевая";
                }
            }
            else
            {
                if (code == "АК")
                {
                    return "на транспозиции - только одноцепная; двухцепная только концевая или анкерная";
                }
                if (place.Branch && code != "ПП" && code != "А" && code != "АУ")
                {
                    return "на столбе ответвления - только промежуточная, анкерная или анкерно-угловая";
                }
                if (!place.Branch && (code == "ПП" || code == "А" || code == "АУ"))
                {
                    return "на столбе магистрали - только промежуточная, анкерная или анкерно-угловая; "
                        + "анкерной и анкерно-угловой - угловые, а промежуточной - прямая (3/2)";
                }
                if (turning)
                {
                    int? max = s.MaxLineAngleDeg;
                    // A standard without a maximum angle cannot be checked on a turn, so it is
                    // reported as unfit instead of accepted.
                    if (max == null)
                    {
                        return "на опоре угла "
                            + Fmt(place.TurnDeg) + "° - в её карточке нет угла поворота; доучтите её в «СправочнеСтолбов»";
                    }
                    // The 0.05° slack lets a turn of 30.04° pass on a 30° standard.
                    if (place.TurnDeg > max.Value + 0.05)
                    {
                        return System.String.Format("на опоре угла {0}° не ставят - её max угол {1}°", Fmt(place.TurnDeg), max.Value);
                    }
                }
            }

            // A section change whose from and to are equal is no change and is not checked.
            if (place.SectionChange is (int from, int to) && from != to)
            {
                string? row = NetworkRules.CheckSectionChange(s, from, to, sectionRow);
                if (row != null)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>One line of what the support is, taken from the reference.</summary>
        public static string Features(SupportInfo s)
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string> { s.TypeName };
            if (s.MaxLineAngleDeg is int max)
            {
                string code = s.TypeCode;
                // For PP, A and AU the maximum is printed as an inward angle, for the others as a
                // plain maximum angle.
                parts.Add(code == "ПП" || code == "А" || code == "АУ"
                    ? System.String.Format("до {0}° внутрь", max) : System.String.Format("max угол {0}°", max));
            }
            if (s.StrutPlacement != "не предусмотрена" && s.StrutPlacementText.Length > 0)
            {
                parts.Add(s.StrutPlacementText);
            }
            if (s.ConcretingRequired)
            {
                parts.Add("с подсыпкой грунта");
            }
            if (s.PostCode == "СВС")
            {
                parts.Add("служебная опора - вход в РУ");
            }
            if (s.SectionChange != null)
            {
                parts.Add("замена сечения " + s.SectionChange);
            }
            if (s.CrampedConditionsOnly)
            {
                parts.Add("только в тесных условиях застройки");
            }
            return string.Join(", ", parts);
        }

        private static string Fmt(double d)
        {
            return d.ToString("0.#", Ru);
        }
    }
}
