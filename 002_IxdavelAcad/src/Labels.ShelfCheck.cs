using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// Проверка полки выноски по её текстам: полка (в высотах текста) должна быть такой, какой её
    /// ставит <see cref="CreateLeader"/> для самой длинной строки, с допуском <paramref name="tol"/>.
    /// Пусто, если полка совпадает или это не выноска; иначе — описание расхождения.
    /// </summary>
    public static string DescribeShelfConflict(Transaction tr, BlockReference br, double tol)
    {
        if (ReadLeaderData(br) is not { } d) return "";
        int longest = Attributes(tr, br).Where(a => a.Tag == AttTop || a.Tag == AttBottom)
            .SelectMany(a => (a.TextString ?? "").Split('\n')).Select(line => line.Length).DefaultIfEmpty(0).Max();
        double need = longest * 0.8 + 0.4;
        if (Math.Abs(d.Shelf - need) <= tol) return "";
        return "полка " + d.Shelf.ToString("0.##", CultureInfo.InvariantCulture) + " при нужной " + need.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
