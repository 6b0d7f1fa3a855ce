using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Точки совпадают с точностью 1e-6 от их величины (не меньше 1e-6).</summary>
    static bool ArePointsClose(Point2d a, Point2d b) =>
        a.GetDistanceTo(b) <= 1e-6 * Math.Max(1.0, Math.Max(a.GetAsVector().Length, b.GetAsVector().Length));

    /// <summary>
    /// Перечень номеров опор через запятую, без повторов; номера-числа идут по возрастанию, и три
    /// и более подряд сворачиваются в диапазон: 1, 2, 3, 5 → «1–3, 5».
    /// </summary>
    internal static string B(IEnumerable<string> numbers)
    {
        var list = numbers.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        if (list.Count == 0 || !list.All(n => int.TryParse(n, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
            return string.Join(", ", list);
        var ints = list.Select(n => int.Parse(n, CultureInfo.InvariantCulture)).OrderBy(n => n).ToList();
        var parts = new List<string>();
        for (int i = 0; i < ints.Count;)
        {
            int j = i;
            while (j + 1 < ints.Count && ints[j + 1] == ints[j] + 1) j++;
            if (j - i >= 2) parts.Add(ints[i].ToString(CultureInfo.InvariantCulture) + "–" + ints[j].ToString(CultureInfo.InvariantCulture));
            else for (int k = i; k <= j; k++) parts.Add(ints[k].ToString(CultureInfo.InvariantCulture));
            i = j + 1;
        }
        return string.Join(", ", parts);
    }
}
