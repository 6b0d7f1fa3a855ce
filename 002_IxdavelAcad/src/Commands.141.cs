using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal static string FormatInvariantNumber(double value)
    {
        // Whole numbers with no group separator, whatever the current culture: 1234.6 gives
        // "1235".
        return value.ToString("0", CultureInfo.InvariantCulture);
    }

    private void RunCheckPass()
    {
        CalculateAndPlaceTables();
    }

    internal static long MeasureElapsedMs(Action action)
    {
        var sw = Stopwatch.StartNew();
        action();
        // ElapsedMilliseconds is truncated to whole milliseconds.
        return sw.ElapsedMilliseconds;
    }

    internal static bool ExtentsOverlap(Extents3d a, Extents3d b)
    {
        // Boxes that only touch at an edge count as overlapping; Z is ignored.
        return !(a.MaxPoint.X < b.MinPoint.X)
            && !(a.MinPoint.X > b.MaxPoint.X)
            && !(a.MaxPoint.Y < b.MinPoint.Y)
            && !(a.MinPoint.Y > b.MaxPoint.Y);
    }

    internal static string FormatRounded3(double value)
    {
        // Up to three decimals with trailing zeros dropped: 1.23456 gives "1.235" and 2.5 gives
        // "2.5".
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    internal static string HandleText(ObjectId id)
    {
        if (id.IsNull) return "null";
        // Erased ids still print their handle, marked so they are not mistaken for live objects.
        if (id.IsErased) return id.Handle.ToString() + " (erased)";
        return id.Handle.ToString();
    }

}
