/*
 * Measures how far line A's trenches run closer to line B's trenches than two spacing limits from
 * KlNorms, and returns warning texts. Each trench of A is sampled about every metre. At each
 * sample the smallest gap to any trench of B is taken, and the sample's step length is added to
 * either the cramped total or the between total. Fmt formats the numbers with the Ru culture for
 * these messages.
 */
using System.Collections.Generic;
using System.Globalization;
using Ixdavel.Core.Text;
namespace Ixdavel.Core.Kl; using System; using System.Linq;
public static class KlChecks
{
	static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());
	internal static string Fmt(double a, string b = "0.##") => a.ToString(b, Ru);
    /// Расстояние между траншеями двух линий: протяжённость участков ближе нормы
    /// и ближе предела для стеснённых условий.
    public static List<string> ReserveDistance(string nameA, string nameB,
        IReadOnlyList<IReadOnlyList<RoutePoint>> earthA, IReadOnlyList<IReadOnlyList<RoutePoint>> earthB, KlNorms n)
    {
        var warn = new List<string>();
        double min = n.ReserveBetweenTrenchesM, cramped = n.ReserveBetweenTrenchesCrampedM;
        // A normal spacing of zero or less turns the check off and returns an empty list.
        if (min <= 0) return warn;
        double crampedM = 0, betweenM = 0, worst = double.MaxValue;
        foreach (var a in earthA)
        {
            double len = RouteGeometry.Length(a);
            if (a.Count < 2 || len <= 0) continue;
            // For example, 2.5 m of trench gives 3 steps of about 0.83 m and 4 samples, with i
            // from 0 to 3.
            int steps = Math.Max(1, (int)Math.Ceiling(len / 1.0));   // шаг 1 м
            double step = len / steps;
            for (int i = 0; i <= steps; i++)
            {
                var p = RouteGeometry.PointAt(a, len * i / steps);
                double d = double.MaxValue;
                foreach (var b in earthB)
                {
                    if (b.Count < 2) continue;
                    d = Math.Min(d, RouteGeometry.Closest(b, p.X, p.Y).MinGap);
                }
                // No trench of B has two points, so this sample counts toward neither total and
                // does not affect worst.
                if (d == double.MaxValue) continue;
                worst = Math.Min(worst, d);
                // The 1e-6 margin stops a gap exactly equal to a limit from counting as closer.
                if (d < cramped - 1e-6) crampedM += step;            // ближе предела для стеснённых условий
                else if (d < min - 1e-6) betweenM += step;           // допустимо только в стеснённых условиях
            }
        }
        // Totals of 0.5 or less raise no warning. The worst value quoted is the smallest gap found
        // over all samples.
        if (crampedM > 0.5) warn.Add(CoreStringTable.Tv() + nameA + CoreStringTable.av() + nameB + CoreStringTable.TW() + Fmt(cramped, CoreStringTable.Db()) + CoreStringTable.Tw() + Fmt(crampedM, CoreStringTable.H()) + CoreStringTable.TX() + Fmt(worst, CoreStringTable.eo()) + CoreStringTable.Tx() + Fmt(min, CoreStringTable.Db()) + CoreStringTable.TY() + Fmt(cramped, CoreStringTable.Db()) + CoreStringTable.lK() + n.ReserveSource + CoreStringTable.Bk());
        if (betweenM > 0.5) warn.Add(CoreStringTable.Tv() + nameA + CoreStringTable.av() + nameB + CoreStringTable.Ty() + Fmt(cramped, CoreStringTable.Db()) + CoreStringTable.Dv() + Fmt(min, CoreStringTable.Db()) + CoreStringTable.Tw() + Fmt(betweenM, CoreStringTable.H()) + CoreStringTable.TZ() + n.ReserveSource + CoreStringTable.Bk());
        return warn;
    }
}
