using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

// Small state holders that the commands of Commands.2-99 keep in locals or hand to their helpers
// by ref; each holds only the fields its callers set and read.
public partial class Commands
{
    /// <summary>The angle every label is turned to (Commands.25, RotateLabels).</summary>
    private struct AngleState
    {
        public double thickness;
    }

    /// <summary>The angle found for the diagnosed axis or text (Commands.85).</summary>
    private struct AngleState2
    {
        public double angle;
    }

    /// <summary>The texts collected by a scan (Commands.25).</summary>
    private struct TextCollector
    {
        public List<string> list;
    }

    /// <summary>The layout rules of a sheet being built (Commands.60).</summary>
    private struct EntryListHolder
    {
        public List<LayoutSpec> list;
    }

    /// <summary>The drawing, transaction and switchgear setup the override helpers share (Commands.60, 139).</summary>
    private struct RuDbTxState
    {
        public Database db;
        public Transaction tr;
        public RuConfig ru;
    }

    /// <summary>The first table of a one-line drawing (Commands.81).</summary>
    private struct OneLineTableHolder
    {
        public OneLineTable Table;
    }

    /// <summary>Warnings a topology sync hands back (Commands.10).</summary>
    private sealed class RouteWarnings
    {
        public List<string> warnings;

        internal void AddWarning(string text) => warnings.Add(text);
    }

    /// <summary>Warnings a topology sync hands back (Commands.33).</summary>
    private sealed class BranchState
    {
        public List<string> warnings;

        internal void AddWarningEntry(string text) => warnings.Add(text);
    }

    /// <summary>Line names of a plan by id (Commands.10); a line the plan lacks shows its handle.</summary>
    private sealed class LineNameLookup3
    {
        public KlPlan plan;

        internal string LineName(ObjectId id) => plan.Line(id)?.Name ?? id.Handle.ToString();
    }

    /// <summary>The drawing a diagnostic works on (Commands.72).</summary>
    private sealed class DatabaseHolderIs
    {
        public Database db;
    }

    /// <summary>
    /// Texts of the sheet-frame diagnostic (Commands.35) kept coded in the source; like the hidden
    /// string tables, they are not decoded here and read as the empty string.
    /// </summary>
    private static string Q(string coded) => string.Empty;

    /// <summary>Texts of the sheet-frame diagnostic by number; read as the empty string.</summary>
    private static string CH(int id) => string.Empty;

    /// <summary>
    /// A route being picked with a rubber-band preview (Commands.10 CollectRoutePoints, refreshed
    /// by Commands.138 RefreshPreview): the picked points, the transient polyline and label, and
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
}
