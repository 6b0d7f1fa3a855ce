using System;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Точки совпадают с точностью 1e-6 от их величины (не меньше 1e-6).</summary>
    static bool ArePointsClose(Point2d a, Point2d b) =>
        a.GetDistanceTo(b) <= 1e-6 * Math.Max(1.0, Math.Max(a.GetAsVector().Length, b.GetAsVector().Length));
}
