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

    /// <summary>
    /// State of CollectLiveEntries: the calculation tables found stale and the table each placed
    /// part belongs to. Both update actions of the report item read them.
    /// </summary>
    private sealed class StaleUpdater
    {
        public List<string> stale;
        public Dictionary<ObjectId, string> NamesById;

        /// <summary>Places every stale calculation table again.</summary>
        internal void UpdateStale(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> skipped) =>
            RunUpdateAll(db, s, stale, reports, skipped);

        /// <summary>Places again only the table the picked part belongs to; a part of no table does nothing.</summary>
        internal void UpdateById(Database db, ProjectSettings s, ObjectId id, List<Ui.UpdateReport> reports, List<string> skipped)
        {
            if (NamesById.TryGetValue(id, out string name))
                RunUpdateAll(db, s, new List<string> { name }, reports, skipped);
        }
    }

    /// <summary>State of BuildDocEntries: the key of the document group the row updates.</summary>
    private sealed class DocUpdateContext
    {
        public string key;

        internal void RunKeyUpdate(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> skipped) =>
            UpdateSingleDoc(db, s, key, reports, skipped);
    }

    /// <summary>State of UpdateSingleDoc: the open transaction the placed tables are read in.</summary>
    private sealed class ObjectGetter
    {
        public Transaction Transaction;

        internal DBObject GetObject2(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>State of FilterMovedNotes: the rows already listed as moved out of the table.</summary>
    private sealed class MovedFilter
    {
        public List<string[]> moved;

        /// <summary>
        /// A diff line that is not one of the moved rows. Diff lines give a row as its non-empty
        /// cells joined the way TableDiffReporter writes them.
        /// </summary>
        internal bool NotMoved(string line) =>
            !moved.Any(row => string.Join(" | ", row.Where(c => c.Length > 0)) == line);
    }

    /// <summary>
    /// State of BuildBlockReport: the view angle the sample objects are placed under. An angle
    /// counts as aligned when it runs in the same direction as that angle.
    /// </summary>
    private sealed class AngleAligner
    {
        public double ReferenceAngle;

        /// <summary>The angle runs along the reference direction (not against it), within 1e-6 rad.</summary>
        internal bool IsAxisAligned(double angle) =>
            Math.Abs(Math.Sin(angle - ReferenceAngle)) < 1e-6 && Math.Cos(angle - ReferenceAngle) > 0;

        /// <summary>A leader attribute that reads along the reference direction.</summary>
        internal bool IsTextAxisAligned(AttributeReference attribute) => IsAxisAligned(attribute.Rotation);

        /// <summary>A stamp attribute that reads along the reference direction.</summary>
        internal bool IsTextAligned(AttributeReference attribute) => IsAxisAligned(attribute.Rotation);

        /// <summary>
        /// The angle from the reference direction in degrees, within (-180, 180]: a text turned
        /// π from the reference gives 180, one turned -π/2 gives -90.
        /// </summary>
        internal double NormalizeDegrees(double angle)
        {
            double degrees = AcadTools.DrawingMath.NormalizeAngle(angle - ReferenceAngle) * 180 / Math.PI;
            return degrees > 180 ? degrees - 360 : degrees;
        }
    }

    /// <summary>State of BuildBlockReport: the transaction the sample objects are read in.</summary>
    private sealed class AttributeFetcher2
    {
        public Transaction Tx;

        internal AttributeReference GetAttribute(ObjectId id) => (AttributeReference)Tx.GetObject(id, OpenMode.ForRead);

        internal AttributeReference GetAttributeRef(ObjectId id) => (AttributeReference)Tx.GetObject(id, OpenMode.ForRead);

        internal AttributeReference FetchAttribute(ObjectId id) => (AttributeReference)Tx.GetObject(id, OpenMode.ForRead);

        /// <summary>The rotation of the block reference, in radians.</summary>
        internal double GetBlockRotation(ObjectId id) => ((BlockReference)Tx.GetObject(id, OpenMode.ForRead)).Rotation;
    }

    /// <summary>State of the grip check of BuildBlockReport: the angle the stamp was turned to.</summary>
    private sealed class GripContext
    {
        public double TargetAngle;

        /// <summary>An attribute standing at the target angle, either way round.</summary>
        internal bool IsNearTargetAngle(AttributeReference attribute) => IsSameAngle(attribute.Rotation, TargetAngle);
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
