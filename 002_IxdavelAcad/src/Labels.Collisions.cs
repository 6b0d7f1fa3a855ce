using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// What a placed label runs into: the route segments crossing its box and the other leaders
    /// whose boxes overlap it. The box is taken a tenth of a text height inside its outline, so a
    /// segment or leader that only touches the edge does not count.
    /// </summary>
    public static (int Segments, int Labels) CountLabelCollisions(Database db, Transaction tr, BlockReference br,
        double textHeight, List<(double, double, double, double)> segments)
    {
        if (br?.Bounds is not Extents3d e) return (0, 0);
        double m = 0.1 * textHeight;
        var box = new Extents3d(new Point3d(e.MinPoint.X + m, e.MinPoint.Y + m, 0), new Point3d(e.MaxPoint.X - m, e.MaxPoint.Y - m, 0));
        int crossing = segments?.Count(s => Crosses(box, s.Item1, s.Item2, s.Item3, s.Item4)) ?? 0;
        int labels = 0;
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            if (id != br.ObjectId && !id.IsErased && tr.GetObject(id, OpenMode.ForRead) is BlockReference other
                && IsLeader(tr, other) && other.Bounds is Extents3d o && Overlap(box, o))
                labels++;
        return (crossing, labels);
    }
}
