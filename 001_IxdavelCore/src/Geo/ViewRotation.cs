using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Geo
{
    /// <summary>Угол поворота видовых экранов, сгруппированный по листам.</summary>
    public sealed class SheetAngle
    {
        /// <summary>Поворот видового экрана, градусы.</summary>
        public double TwistDeg { get; set; }

        /// <summary>ПСК, соответствующая повороту вида.</summary>
        public double UcsDeg { get { return ViewRotation.UcsFromTwist(TwistDeg); } }

        public int Viewports { get; set; }
        public List<string> Layouts { get; } = new List<string>();
    }

    /// <summary>Угол вида и ПСК:
    ///
    ///     УголПСК = 360 − ТВИСТ      (нормализованный, [0, 360))
    ///     ТВИСТ   = 360 − УголПСК
    /// </summary>
    public static class ViewRotation
    {
        public const double ToleranceDeg = 0.01;

        static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        public static double Norm360(double deg)
        {
            deg %= 360;
            if (deg < 0) deg += 360;
            // Results within 1e-9 of 0 or of 360 snap to 0, so 359.9999999999 and -0 both give 0.
            return deg < 1e-9 || 360 - deg < 1e-9 ? 0 : deg;
        }

        /// <summary>Угол поворота вида → угол ПСК.</summary>
        public static double UcsFromTwist(double twistDeg) => Norm360(360 - twistDeg);

        public static double TwistFromUcs(double ucsDeg) => Norm360(360 - ucsDeg);

        /// <summary>Группировка ненулевых углов видовых экранов по листам.
        /// Большинством побеждает: первым идёт угол с наибольшим числом видов.</summary>
        public static List<SheetAngle> Group(
            IEnumerable<(string Layout, double TwistDeg)> viewports)
        {
            var list = new List<SheetAngle>();
            foreach (var (layout, twist) in viewports)
            {
                double t = Norm360(twist);
                // Viewports that are not rotated, including angles that normalise to 0, are left
                // out of the grouping entirely.
                if (t == 0) continue;

                // The angle is matched within the tolerance, including across the 0/360 wrap:
                // 359.995 and 0.004 fall into the same group. The first match wins, so a group
                // keeps the angle of the first viewport that created it.
                var s = list.FirstOrDefault(a => Math.Abs(a.TwistDeg - t) <= ToleranceDeg ||
                    360 - Math.Abs(a.TwistDeg - t) <= ToleranceDeg);
                if (s == null) { s = new SheetAngle { TwistDeg = t }; list.Add(s); }

                s.Viewports++;
                if (!s.Layouts.Contains(layout)) s.Layouts.Add(layout);
            }

            // The angle with the most viewports comes first; ties are ordered by the smaller
            // angle.
            return list.OrderByDescending(b => b.Viewports).ThenBy(b => b.TwistDeg)
                .ToList();
        }

        /// <summary>Угол ПСК по отрезку из начала в конец; (1,0) — тождественная ПСК.</summary>
        public static double? UcsFromPoints(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            if (Math.Abs(dx) + Math.Abs(dy) < 1e-9) return null;   // вырожденный отрезок

            double a = Math.Atan2(dy, dx) * 180 / Math.PI;
            // The direction is folded into (-90, 90], so a segment and its reverse give the same
            // angle. Example: (0,0)→(-1,-1) gives -135, then 45.
            if (a > 90.000000001) a -= 180;
            else if (a <= -89.999999999) a += 180;

            return Norm360(a);
        }

        public static string Deg(double deg) =>
            Norm360(deg).ToString("0.##", Ru) + "°";

        /// <summary>Плашка в углу плана: система координат и признак того, что
        /// угол вида не совпадает с ПСК.</summary>
        public static string StatusText(string ucsName, double ucsDeg,
            bool world, double viewTwistDeg)
        {
            string frame = world ? "Мировая СК"
                : $"ПСК {(ucsName.Trim().Length > 0 ? ucsName.Trim() : "без имени")} " +
                  Deg(ucsDeg);

            // In the world frame the expected view twist is 0. The difference is measured the
            // short way round the circle, so 359.995 against 0 counts as a match.
            double expected = TwistFromUcs(world ? 0 : ucsDeg);
            double delta = Math.Abs(Norm360(viewTwistDeg) - expected);
            bool mismatch = Math.Min(delta, 360 - delta) > ToleranceDeg;

            return mismatch
                ? frame + " · вид развёрнут мельче угла пересечения"
                : frame;
        }
    }
}
