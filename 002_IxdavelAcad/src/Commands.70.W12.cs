using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>A trench plan in short: a text line per trench segment and the cable count by segment key.</summary>
    private sealed class TrenchSummary
    {
        public List<string> Lines { get; } = new();
        public Dictionary<string, int> Points { get; } = new();
    }

    /// <summary>
    /// Builds the trench plan split by sections or not (the stored settings otherwise) and sums it
    /// up: per segment its title, stations, cable count and free slots; keyed by trench and
    /// stations. The plan's warnings go to the log.
    /// </summary>
    private static TrenchSummary BuildTrenchSummary(bool bySections, Database db, Transaction tr, StringBuilder log)
    {
        var s = ProjectSettings.Load(db);
        s.TrenchSections = bySections;
        var plan = CableLayout.Plan(db, tr, s);
        var summary = new TrenchSummary();
        foreach (var g in plan.Segments)
        {
            string key = g.TrenchId + "@" + g.FromM.ToString("F2", CultureInfo.InvariantCulture) + "-" + g.ToM.ToString("F2", CultureInfo.InvariantCulture);
            summary.Lines.Add($"{g.Title} {g.FromM.ToString("F2", CultureInfo.InvariantCulture)}..{g.ToM.ToString("F2", CultureInfo.InvariantCulture)}: {g.CableCount} ({FreeSlots(g)})");
            summary.Points[key] = g.CableCount;
        }
        foreach (var w in plan.Warnings) log.AppendLine((bySections ? "[sections] " : "[plain] ") + w);
        return summary;
    }

    // An entity the cable-line tooling keeps data on.
    private static bool IsAuditedEntity(Transaction tr, ObjectId id) =>
        !id.IsErased && tr.GetObject(id, OpenMode.ForRead) is Entity e && NzStore.Read(tr, e) != null;

    // Two sets of trench settings that describe the same trench.
    private static bool SameTrenchSettings(TrenchSettings a, TrenchSettings b) =>
        a != null && b != null && a.CableDepthMm == b.CableDepthMm && a.TypeName == b.TypeName
        && a.CustomWidthMm == b.CustomWidthMm && a.CustomDepthMm == b.CustomDepthMm && a.Protection == b.Protection
        && a.Slab == b.Slab && a.Soil == b.Soil && a.ClearMm == b.ClearMm && a.TapeWidthMm == b.TapeWidthMm
        && a.SoilGroup == b.SoilGroup && a.Slope == b.Slope;

    // The cables laid in a segment (occupancies with no cable dropped out), with their count and
    // supply category.
    private static IEnumerable<(int Cables, string Category)> LaidCables(TrenchSegment g) =>
        g.Cables.Where(c => c.Count > 0).Select(c => (c.Count, c.CategoryI ? "I" : "II-III"));

    // Slots of a segment that no line takes.
    private static int FreeSlots(TrenchSegment g) => System.Math.Max(0, g.Slots - g.LineCount);
}
