using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and delegate members of the self-test commands in Commands.100-129 (.Rest files)
// that no file declared, written from their callers.
public partial class Commands
{
    /// <summary>State of ReportBlockScaling: the settings the pole scale is measured with.</summary>
    private struct PoleScaleContext
    {
        public ProjectSettings Settings;
    }

    /// <summary>State of DrawSpanLabelDimension: the drawing and the sample route.</summary>
    private struct RouteDbState
    {
        public Database db;
        public ObjectId routeId;
    }

    /// <summary>State of RunSoilGroupCheck: the drawing whose works rows are read.</summary>
    private struct DatabaseHolderMg
    {
        public Database db;
    }

    /// <summary>State of DrawPoleRoute: the drawing and the poles whose grounding is summed up.</summary>
    private struct IdListContext
    {
        public Database db;
        public List<ObjectId> ids;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>A support with one circuit.</summary>
        internal bool HasSingleCircuit(SupportInfo support) => support.Circuits == 1;

        /// <summary>The pole of an entry of <see cref="Drawing.OwnPolesOnRoute(Database, Transaction, Polyline, ProjectSettings)"/>.</summary>
        internal PoleRecord GetTuplePoleEntry((PoleRecord Po, double Dist) entry) => entry.Po;

        // Callbacks of the topology sync: every question is accepted, messages are dropped.
        internal bool AcceptAllTextD(string text) => true;
        internal void IgnoreTextF(string text) { }
        internal void IgnoreTextG(string text) { }

        /// <summary>A span label note that says the label found no free side.</summary>
        internal bool ContainsMarkerK(string note) => note.Contains(RestMarkers.SpanBlockedNote);
    
        /// <summary>The row whose name starts the cable works after the overhead-line works.</summary>
        internal bool SecondColumnMatches(string[] row) => row.Length > 1 && row[1] == RestMarkers.CableWorksFirstRow;

        /// <summary>The works row of the trench the soil-group check reads.</summary>
        internal bool SecondColumnEqualsCa(string[] row) => row.Length > 1 && row[1] == RestMarkers.TrenchWorkRow;

        /// <summary>Every works row of that same work, so that their sum can be set against the first.</summary>
        internal bool SecondColumnIsKnown(string[] row) => row.Length > 1 && row[1] == RestMarkers.TrenchWorkRow;

        /// <summary>
        /// A pole-rise entry of <see cref="CrossingMarks.CollectPoleRises"/> as the works row
        /// VliWorks writes for it: number, name, unit, length.
        /// </summary>
        internal string[] BuildSummaryRow(KeyValuePair<string, (double, int, SortedSet<int>)> rise) =>
            new[] { StringTable.GetString30(), StringTable.RisePrefix() + rise.Key + StringTable.RiseSuffix(), StringTable.UnitLength(), VliWorks.FormatMeters(rise.Value.Item1) };

        /// <summary>A trench the project digs itself: its own, and not a crossing.</summary>
        internal bool IsDiggableTrench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.Own && !segment.AtCrossing;

        internal ObjectId GetPoleObjectId2(PoleRecord pole) => pole.Id;

        internal string GetPoleNumber3(PoleRecord pole) => pole.Number;
    }
}
