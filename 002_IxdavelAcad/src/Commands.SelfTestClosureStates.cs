using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and delegate members of the self-test, document-update and trench-numbering
// commands (Commands.VliSelfTestSpanLabels.cs, Commands.VliSelfTestSoilAndClearance.cs,
// Commands.DocUpdateEntries.cs, Commands.SelfTestRotatedView.cs, Commands.KlTkNumbering.cs,
// Commands.SelfTestPoleLayout.cs, Commands.SelfTestPoleHouses.cs).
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

    /// <summary>
    /// State of PickSections: the trench pieces offered for clicking, the groups of sections
    /// clicked so far, and the transient marks that show them.
    /// </summary>
    private sealed class TrenchPicker
    {
        public List<(TkSection, Polyline)> pieces;
        public ProjectSettings Settings;
        public KlPlan plan;
        public bool single;
        public List<List<TkSection>> clicked;
        public TransientManager TransientManager;
        public List<Entity> marks;
        public Entity hover;
        public int hoverAt;
        public double LineWidth;
        public double TextHeight;

        /// <summary>Keeps the entity in the list and shows it, when a transient manager is there.</summary>
        internal void AddMark(Entity mark, List<Entity> list)
        {
            list.Add(mark);
            try { TransientManager?.AddTransient(mark, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); } catch { }
        }

        /// <summary>Takes the marks of the list off the display, disposes them and empties the list.</summary>
        internal void ClearMarks(List<Entity> list)
        {
            foreach (var mark in list)
            {
                try { TransientManager?.EraseTransient(mark, new IntegerCollection()); } catch { }
                mark.Dispose();
            }
            list.Clear();
        }

        /// <summary>
        /// Shows the clicked sections again: each piece thick in the colour of its group, with its
        /// running number (the number it will get) at its middle.
        /// </summary>
        internal void DrawMarks()
        {
            ClearMarks(marks);
            int n = 0;
            for (int g = 0; g < clicked.Count; g++)
                foreach (var section in clicked[g])
                {
                    n++;
                    int at = pieces.FindIndex(p => p.Item1 == section);
                    if (at < 0) continue;
                    var line = (Polyline)pieces[at].Item2.Clone();
                    line.ColorIndex = (short)(g % 2 == 0 ? 2 : 4);
                    line.ConstantWidth = 2 * LineWidth;
                    AddMark(line, marks);
                    var number = new DBText { TextString = n.ToString(System.Globalization.CultureInfo.InvariantCulture), Height = TextHeight, ColorIndex = line.ColorIndex,
                        Position = pieces[at].Item2.GetPointAtDist(pieces[at].Item2.Length / 2) };
                    AddMark(number, marks);
                }
        }

        /// <summary>Highlights the piece under the cursor; the mark moves when another piece comes under it.</summary>
        internal void OnPointMonitor(object sender, PointMonitorEventArgs e)
        {
            var (idx, dist, _) = FindNearestPiece(e.Context.RawPoint);
            int at = idx >= 0 && dist <= ComputeTolerance() ? idx : -1;
            if (at == hoverAt) return;
            if (hover != null)
            {
                try { TransientManager?.EraseTransient(hover, new IntegerCollection()); } catch { }
                hover.Dispose();
                hover = null;
            }
            hoverAt = at;
            if (at < 0) return;
            var line = (Polyline)pieces[at].Item2.Clone();
            line.ColorIndex = 7;
            line.ConstantWidth = 3 * LineWidth;
            hover = line;
            try { TransientManager?.AddTransient(hover, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); } catch { }
        }

        /// <summary>How many sections the clicked groups hold.</summary>
        internal int CountSelected() => clicked.Sum(g => g.Count);

        internal bool IsPieceUnclicked(int index) => IsNotClicked(pieces[index].Item1);

        internal bool IsNotClicked(TkSection section) => !clicked.Any(g => g.Contains(section));

        internal TkSection PieceSectionAt(int index) => pieces[index].Item1;

        internal TkSection PieceSectionOf(int index) => pieces[index].Item1;

        /// <summary>
        /// The piece nearest the point (world coordinates): its index, the distance to it and the
        /// distance along it to the nearest point; (-1, ∞, 0) when there are no pieces.
        /// </summary>
        internal (int, double, double) FindNearestPiece(Point3d point)
        {
            int best = -1; double bestDist = double.PositiveInfinity, bestAlong = 0;
            for (int i = 0; i < pieces.Count; i++)
            {
                var line = pieces[i].Item2;
                var near = line.GetClosestPointTo(new Point3d(point.X, point.Y, line.Elevation), false);
                double d = new Point2d(near.X, near.Y).GetDistanceTo(new Point2d(point.X, point.Y));
                if (d < bestDist) { best = i; bestDist = d; bestAlong = line.GetDistAtPoint(near); }
            }
            return (best, bestDist, bestAlong);
        }

        /// <summary>A click counts on a piece within one text height of the section labels.</summary>
        internal double ComputeTolerance() => Math.Max(TextHeight, 3 * LineWidth);

        /// <summary>
        /// The row clicked: every section of the piece's trench at the clicked station, all slots
        /// (the piece starts at its section's start).
        /// </summary>
        internal List<TkSection> GetSectionsAt(int index, double along)
        {
            var section = pieces[index].Item1;
            double station = Math.Min(section.ToM, section.FromM + along * Settings.MetersPerUnit.GetValueOrDefault(1.0));
            var row = CableLayout.SectionsAtStation(plan, section.TrenchId, station);
            return row.Count > 0 ? row : new List<TkSection> { section };
        }
    }

    /// <summary>State of PickSections: the sections already chosen, in order.</summary>
    private sealed class SectionDescriber
    {
        public List<TkSection> flat;

        /// <summary>A section left over, as a row of the question: its number, trench and length.</summary>
        internal (string Rule, string What, string Size) DescribeSection(TkSection section) =>
            (section.Name, section.TrenchName, App.Num(section.LengthM));
    }

    /// <summary>State of PickSections: where a group of left-over sections goes among the clicked ones.</summary>
    private sealed class NeighbourFilter
    {
        public TkSection Anchor;
        public TkSection Target;

        /// <summary>A section of the anchor's trench that ends before the anchor starts.</summary>
        internal bool IsBeforeAnchor(TkSection section) => section.TrenchId == Anchor.TrenchId && section.ToM <= Anchor.FromM;

        internal bool ContainsTarget(List<TkSection> group) => group.Contains(Target);

        /// <summary>A group holding a section of the anchor's trench that starts after the anchor ends.</summary>
        internal bool AnyAfterAnchor(List<TkSection> group) => group.Any(s => s.TrenchId == Anchor.TrenchId && s.FromM >= Anchor.ToM);
    }

    /// <summary>State of BuildNumberingReport: every section of the chosen groups.</summary>
    private sealed class PinnedFilter
    {
        public List<TkSection> all;

        /// <summary>A section pinned by an earlier numbering that is not among the chosen ones.</summary>
        internal bool IsPinnedOutside(TkSection section) => section.Pinned && !all.Contains(section);
    }

    /// <summary>State of RunTrenchNumbering: the plan and the sections being numbered.</summary>
    private sealed class TrenchLabeler
    {
        public KlPlan plan;
        public List<TkSection> Sections;

        /// <summary>The name of the section's trench, or the name the section keeps when the trench is not in the plan.</summary>
        internal string DescribeTrench(TkSection section) =>
            plan.Trenches.FirstOrDefault(t => t.TrenchId == section.TrenchId)?.Name ?? section.TrenchName;

        /// <summary>
        /// The numbers the sections hold now that the wanted numbers leave free and no other
        /// section holds, so that they would stay as gaps; empty when none does.
        /// </summary>
        internal string DescribeFreed(List<int> want)
        {
            var freed = Sections.Select(s => s.Number)
                .Where(n => n > 0 && !want.Contains(n) && !plan.Sections.Any(o => !Sections.Contains(o) && o.Number == n))
                .Distinct().OrderBy(n => n).ToList();
            return freed.Count == 0
                ? StringTable.GetString30()
                : RestMarkers.FreedNumbersPrefix + string.Join(StringTable.GetString223(), freed);
        }
    }

    // Members of the leader self-test's state (Commands.SelfTestPoleLayout.cs) that the test calls.
    private sealed partial class LeaderContext
    {
        /// <summary>Brings the boards' service lines and their labels in line with the drawing.</summary>
        internal void SyncLines()
        {
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                DistributionBoard.SyncLines(Database, tr, Settings);
                tr.Commit();
            }
        }

        /// <summary>Moves a block reference by the vector.</summary>
        internal void MoveBlock(ObjectId id, Vector3d shift)
        {
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                ((Entity)tr.GetObject(id, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(shift));
                tr.Commit();
            }
        }

        /// <summary>
        /// The board's branches that have a line: the branch label (a leader of the branch-label
        /// kind linked to the board and naming the branch's part; null when there is none) and the
        /// line.
        /// </summary>
        internal List<(ObjectId, ObjectId)> GetHouseBranches(ObjectId vruId)
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                var labels = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead))
                    .Cast<ObjectId>()
                    .Where(id => !id.IsErased && NzStore.Kind(tr, id) == StringTable.aPA() && NzStore.ReadLink(tr, id) == vruId)
                    .ToList();
                return DistributionBoard.BranchLines(Database, tr, DistributionBoard.Read(tr, vruId))
                    .Select(b => (labels.FirstOrDefault(id => NzStore.Read(tr, id)?.GetValueOrDefault(StringTable.BSz()) == b.Item1.Part), b.Item2))
                    .ToList();
            }
        }

        /// <summary>
        /// How a branch label sits on its line: the label's position, the line's end at the board,
        /// where the leader's tip lies along the line (0 at its start, 1 at its end), the tip's
        /// distance from the line, the label's text (attributes top down), its side flag and its
        /// stored data.
        /// </summary>
        internal (Point3d, Point3d, double, double, string, bool, Dictionary<string, string>) ReadBranchConnection(ObjectId labelId, ObjectId lineId)
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                var label = (BlockReference)tr.GetObject(labelId, OpenMode.ForRead);
                var line = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
                Point3d tip = Labels.GetTipPoint(label) ?? label.Position;
                Point3d near = line.GetClosestPointTo(new Point3d(tip.X, tip.Y, line.Elevation), false);
                double along = line.Length > 1e-9 ? line.GetDistAtPoint(near) / line.Length : 0;
                double gap = new Point2d(tip.X, tip.Y).GetDistanceTo(new Point2d(near.X, near.Y));
                string text = string.Join(" ", label.AttributeCollection.Cast<ObjectId>()
                    .Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead))
                    .OrderByDescending(a => a.Position.Y)
                    .Select(a => a.TextString));
                return (label.Position, line.EndPoint, along, gap, text, Labels.IsFlippedFlagSet(label),
                    NzStore.Read(tr, label) ?? new Dictionary<string, string>());
            }
        }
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
    
        // Delegates of ConnectPoleHouses and AddHouseAtPole (Commands.SelfTestPoleHouses.cs).
        internal List<Ixdavel.Core.Calc.CalcNode> GetNodes(Ixdavel.Core.Calc.CalcInput input) => input.Nodes;

        internal string GetNodeId(Ixdavel.Core.Calc.CalcNode node) => node.Id;

        internal ObjectId GetPoleId(VruRecord vru) => vru.PoleId;

        /// <summary>A connection row whose phases are set.</summary>
        internal bool HasAllPhases(Ui.ConnectionsWindow.Item row) => row.Phases.Length > 0;

        /// <summary>A connection row's phases, for listing the rows that miss them.</summary>
        internal string JoinPhases(Ui.ConnectionsWindow.Item row) => row.Phases;

        internal string GetOptKey(Ui.ConnectionsWindow.Opt option) => option.Key;

        internal bool IsItemDirty(Ui.ConnectionsWindow.Item row) => row.Dirty;

        internal bool HasDirtyFlag(Ui.ConnectionsWindow.Item row) => row.Dirty;

        /// <summary>One of the six test boards, named with the test's prefix.</summary>
        internal bool HasNamePrefix(VruRecord vru) => vru.Name.StartsWith(StringTable.bse(), StringComparison.Ordinal);

        internal string GetVruName(VruRecord vru) => vru.Name;

        /// <summary>A board's name and the heating power of its first consumer.</summary>
        internal string FormatHeatingKw(VruRecord vru) =>
            vru.Name + " " + App.Num(vru.Consumers.Count > 0 ? vru.Consumers[0].HeatingKw.GetValueOrDefault() : 0d);

        /// <summary>The first test board.</summary>
        internal bool IsVruNamed(VruRecord vru) => vru.Name == StringTable.bse() + "1";

        /// <summary>The property row of the heating power.</summary>
        internal bool HasStringEntry(Dictionary<string, object> row) =>
            row.TryGetValue(StringTable.GetString67(), out object name) && name as string == StringTable.cER();

        /// <summary>A pole that stands on a route and has a mark.</summary>
        internal bool HasRouteMark(PoleRecord pole) => !pole.RouteId.IsNull && pole.Mark.Length > 0;
    }
}
