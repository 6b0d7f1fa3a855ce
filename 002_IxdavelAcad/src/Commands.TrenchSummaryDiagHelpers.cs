using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    // An entity the cable-line tooling keeps data on.
    private static bool IsAuditedEntity(Transaction tr, ObjectId id) =>
        !id.IsErased && tr.GetObject(id, OpenMode.ForRead) is Entity e && NzStore.Read(tr, e) != null;

    // The cables laid in a segment (occupancies with no cable dropped out), with their count and
    // supply category.
    private static IEnumerable<(int Cables, string Category)> LaidCables(TrenchSegment g) =>
        g.Cables.Where(c => c.Count > 0).Select(c => (c.Count, c.CategoryI ? "I" : "II-III"));

    // Slots of a segment that no line takes.
    private static int FreeSlots(TrenchSegment g) => System.Math.Max(0, g.Slots - g.LineCount);
}
