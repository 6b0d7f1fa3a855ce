using System.Linq;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

// Small state holders that the commands keep in locals or hand to their helpers
// by ref; each holds only the fields its callers set and read.
public partial class Commands
{
    /// <summary>The angle every label is turned to (Commands.RotateAndUnlink, RotateLabels).</summary>
    private struct AngleState
    {
        public double thickness;
    }

    /// <summary>The angle found for the diagnosed axis or text (Commands.SchemeStylesDiag.cs).</summary>
    private struct AngleState2
    {
        public double angle;
    }

    /// <summary>The texts collected by a scan (Commands.RotateAndUnlink).</summary>
    private struct TextCollector
    {
        public List<string> list;
    }

    /// <summary>The layout rules of a sheet being built (Commands.KtpSheets.cs).</summary>
    private struct EntryListHolder
    {
        public List<LayoutSpec> list;
    }

    /// <summary>The drawing, transaction and switchgear setup the override helpers share (Commands.KtpSheets.cs, Commands.DynamicBlockExplode.cs).</summary>
    private struct RuDbTxState
    {
        public Database db;
        public Transaction tr;
        public RuConfig ru;
    }

    /// <summary>The first table of a one-line drawing (Commands.SubstationSheetsDiag.cs).</summary>
    private struct OneLineTableHolder
    {
        public OneLineTable Table;
    }

    /// <summary>Warnings a topology sync hands back (Commands.RouteDrawing.cs).</summary>
    private sealed class RouteWarnings
    {
        public List<string> warnings;

        internal void AddWarning(string text) => warnings.Add(text);
    }

    /// <summary>Warnings a topology sync hands back (Commands.ExtraPole).</summary>
    private sealed class BranchState
    {
        public List<string> warnings;

        internal void AddWarningEntry(string text) => warnings.Add(text);
    }

    /// <summary>Line names of a plan by id (Commands.RouteDrawing.cs); a line the plan lacks shows its handle.</summary>
    private sealed class LineNameLookup3
    {
        public KlPlan plan;

        internal string LineName(ObjectId id) => plan.Line(id)?.Name ?? id.Handle.ToString();
    }

    /// <summary>The drawing a diagnostic works on (Commands.LayingMarksSelfTest.cs).</summary>
    private sealed class DatabaseHolderIs
    {
        public Database db;
    }

    /// <summary>
    /// Texts of the sheet-frame diagnostic (Commands.ClearanceAndProximity) kept coded in the source; like the hidden
    /// string tables, they are not decoded here and read as the empty string.
    /// </summary>
    private static string Q(string coded) => string.Empty;

    /// <summary>Texts of the sheet-frame diagnostic by number; read as the empty string.</summary>
    private static string CH(int id) => string.Empty;

    /// <summary>
    /// A route being picked with a rubber-band preview (Commands.RouteDrawing.cs CollectRoutePoints, refreshed
    /// by Commands.CalcLabelsAndRows.cs RefreshPreview): the picked points, the transient polyline and label, and
    /// how they are drawn.
    /// </summary>
    private struct PreviewState
    {
        public string tag;
        public ProjectSettings Settings;
        public short color;
        public List<Autodesk.AutoCAD.Geometry.Point3d> Points;
        public Polyline preview;
        public DBText label;
    }

    /// <summary>
    /// State of the P190C diagnostic (Commands.RouteDrawing.cs): the drawing, the line it follows by name, the
    /// chain of lines laid with it and their lead, and the steps it runs on them.
    /// </summary>
    private sealed class DiagContext4
    {
        public Database Database;
        public ProjectSettings Settings;
        public double MetersPerUnit;
        public string name;
        public List<KlLineRecord> lines;
        public List<ObjectId> ids;
        public ObjectId leadId;

        internal bool NameMatches(KlLineRecord line) => line.Name == name;

        internal bool HasMember(TrenchRecord trench) => trench.Members.Any(ids.Contains);

        /// <summary>Each line of the chain with its length in metres, the lead first.</summary>
        internal string BuildLengthSummary()
        {
            using var tr = Database.TransactionManager.StartTransaction();
            var parts = lines.OrderBy(l => l.Id == leadId ? 0 : 1)
                .Select(l => l.Name + " " + App.Num(((Polyline)tr.GetObject(l.Id, OpenMode.ForRead)).Length * MetersPerUnit))
                .ToList();
            tr.Commit();
            return string.Join("; ", parts);
        }

        /// <summary>Lays the chain into trenches and returns the report (run as a dry run).</summary>
        internal string DescribeIds() => BuildTrenchReport(Database, Settings, ids);

        /// <summary>Lays the chain along its lead and returns the report (run as a dry run).</summary>
        internal string DescribeLead() => BuildCorridorReport(Database, Settings, ids, leadId);

        internal string FormatPoint(Autodesk.AutoCAD.Geometry.Point2d p) => App.Num(p.X) + "," + App.Num(p.Y);
    }

    /// <summary>The trench segment whose fixes are offered (Commands.KlTrench ApplyTrenchSegment).</summary>
    private sealed class SegmentContext3
    {
        public Ixdavel.Core.Kl.TrenchSegment Segment;
        public KlPlan plan;

        internal bool MatchesSegmentTrench(TrenchRecord t) => t.TrenchId == Segment.TrenchId;

        /// <summary>The plan's line a cable of the segment belongs to; null when the plan lacks it.</summary>
        internal KlLineRecord FindLine(Ixdavel.Core.Kl.CableOccupancy c) =>
            plan.Lines.FirstOrDefault(l => CableLayout.HandleOf(l.Id) == c.LineId);
    }

    /// <summary>The trench settings window and its transaction (Commands.KlTrench EditTrench).</summary>
    private sealed class TrenchEditContext
    {
        public Transaction tr;
        public Ui.TrenchWindow Window;

        /// <summary>A member of the trench as its handle and the name of its line (empty when it is no line).</summary>
        internal (string Name, string Label) ToHandleName(ObjectId id) =>
            (CableLayout.HandleOf(id), CableLayout.ReadLine(tr, id)?.Name ?? "");

        /// <summary>A member the window did not keep (the window keeps members by handle).</summary>
        internal bool NotKept(ObjectId id) => !Window.Kept.Contains(CableLayout.HandleOf(id));
    }
}
