using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ixdavel.Core.Geometry;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Constructive checks of the feed outlets of a KTP kiosk that no limited table measures:
    /// the distance between the end supports of adjacent feeds that stand close at the kiosk.
    /// Pure logic, no COM.
    /// </summary>
    public sealed class KtpOutletPole
    {
        public string Id { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public Pt Position { get; set; }
        public string LineName { get; set; } = string.Empty;
    }

    public static class KtpOutletRules
    {
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>Problems (wording of the service note) with the outlet layout of one kiosk.</summary>
        public static List<string> Check(string tpName, IReadOnlyList<KtpOutletPole> poles,
            KtpOutletLimits limits)
        {
            List<string> problems = new List<string>();
            // Grouping by Id merges duplicate entries for one pole that carries several feeds, so
            // each pole is paired once and its line names are listed together.
            List<(KtpOutletPole pole, string lines)> ends = poles.GroupBy(p => p.Id)
                .Select(g => (pole: g.First(), lines: string.Join(", ", g.Select(x => x.LineName)
                    .Where(s => s.Length > 0).Distinct())))
                .ToList();
            // A limit of zero or below switches the check off.
            if (limits.MinDistanceBetweenEndSupportsM > 0)
            {
                for (int i = 0; i < ends.Count; i++)
                {
                    for (int j = i + 1; j < ends.Count; j++)
                    {
                        double w = ends[i].pole.Position.DistanceTo(ends[j].pole.Position);
                        // The 5 mm tolerance stops a distance that equals the limit up to rounding
                        // from being reported.
                        if (w + 0.005 < limits.MinDistanceBetweenEndSupportsM)
                        {
                            problems.Add(tpName + ": расстояние между концевыми опорами отходящих от "
                                + "КТП линий " + ends[i].pole.Number + " (" + ends[i].lines + ") и "
                                + ends[j].pole.Number + " (" + ends[j].lines
                                + ") в плане расположения составляет " + w.ToString("0.#", Ru)
                                + " м - меньше " + A(limits.MinDistanceBetweenEndSupportsM)
                                + " м (" + limits.Source + ")");
                        }
                    }
                }
            }
            return problems;
        }

        private static string A(double metres)
        {
            return metres.ToString("0.#", Ru);
        }
    }
}
