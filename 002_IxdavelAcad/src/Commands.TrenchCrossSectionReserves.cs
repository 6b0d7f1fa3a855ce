using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

// Reserve step of CreateSection (Commands.TrenchCrossSection.cs).
public partial class Commands
{
    /// <summary>
    /// The reserve lines of the picked line that are not laid in the segment yet: the line its
    /// ReserveId names and every line naming it as its reserve. A one-sided link is written both
    /// ways, so the pair stays linked whatever the user answers next. The caller offers to lay
    /// the returned lines in the trench at the picked point.
    /// </summary>
    private static List<KlLineRecord> CreateReserveLines(Transaction tr, KlPlan plan, ObjectId lineId, Point3d point,
        Ixdavel.Core.Kl.TrenchSegment segment, ProjectSettings settings)
    {
        var result = new List<KlLineRecord>();
        var line = plan.Line(lineId);
        if (line == null) return result;
        var laid = new HashSet<string>(segment.Cables.Select(c => c.LineId));
        var partners = plan.Lines.Where(l => l.Id != lineId && (l.Id == line.ReserveId || l.ReserveId == lineId));
        foreach (var reserve in partners)
        {
            if (laid.Contains(CableLayout.HandleOf(reserve.Id))) continue;
            if (reserve.ReserveId != lineId)
            {
                reserve.ReserveId = lineId;
                CableLayout.WriteLine(tr, reserve);
            }
            if (line.ReserveId.IsNull)
            {
                line.ReserveId = reserve.Id;
                CableLayout.WriteLine(tr, line);
            }
            result.Add(reserve);
        }
        return result;
    }
}
