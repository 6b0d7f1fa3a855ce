/*
 * Small helper classes that carry captured state, such as a transaction, database, settings, a
 * pole or sets of ids, and expose instance methods that the partial Commands class passes as LINQ
 * predicates, selectors and callbacks. Some methods read through a transaction that the caller
 * must assign to a public field beforehand and dispose afterwards. Others open and close their own
 * short-lived Transaction or OpenCloseTransaction, so each call sees the drawing as it is at that
 * moment. Many filters combine membership in a captured set with ordinal prefix checks on pole
 * marks or remark texts, and several describers build display strings from StringTable pieces and
 * drawing data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class LeaderContext
    {
        /// <summary>
        /// Opens a write transaction and stores it on an AttributeLoader, so that GetAttributeRef,
        /// passed as a method group, reads inside it. The leader block's attribute references are
        /// ordered descending by a DelegateCache key and mapped to strings, and the first two go to
        /// Labels.UpdateLeader. With fewer than two attributes, texts[1] throws before Commit, and
        /// disposing the transaction then discards the edits.
        /// </summary>
        internal void UpdateLeader(ObjectId leaderId, Point3d target)
        {
            var loader = new AttributeLoader();
            loader.ActiveTransaction = Database.TransactionManager.StartTransaction();
            try
            {
                BlockReference block = (BlockReference)loader.ActiveTransaction.GetObject(leaderId, OpenMode.ForWrite);
                List<string> texts = block.AttributeCollection.Cast<ObjectId>()
                    .Select(loader.GetAttributeRef)
                    .OrderByDescending(DelegateCache.Instance.TextPositionYB)
                    .Select(DelegateCache.Instance.TextStringAlt)
                    .ToList();
                Labels.UpdateLeader(Database, loader.ActiveTransaction, block, target, texts[0], texts[1]);
                loader.ActiveTransaction.Commit();
            }
            finally
            {
                // Runs on both success and failure; when an exception skipped Commit, disposing
                // the uncommitted transaction aborts it.
                loader.ActiveTransaction?.Dispose();
            }
        }

        /// <summary>
        /// Only X and Y are compared, so points that differ in Z alone still count as equal. The
        /// limit is strict and converted with Settings.ToUnits, so a plan distance exactly equal to
        /// ToUnits(0.01) returns false.
        /// </summary>
        internal bool IsWithinTolerance(Point3d first, Point3d second)
        {
            return new Point2d(first.X, first.Y).GetDistanceTo(new Point2d(second.X, second.Y)) < Settings.ToUnits(0.01);
        }

        /// <summary>
        /// Scales the fraction by the polyline's total length and walks that distance from its
        /// start. A fraction of 0 gives the start point, 1 gives the end point, and 0.5 on a
        /// 40-unit line gives the point 20 units along. Reads the polyline stored in the field
        /// line1.
        /// </summary>
        internal Point3d GetPointAlongLine(double fraction)
        {
            using (OpenCloseTransaction tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                Polyline line = (Polyline)tr.GetObject(line1, OpenMode.ForRead);
                return line.GetPointAtDist(fraction * line.Length);
            }
        }
    }

    /// <summary>
    /// Holds the transaction and house id shared with BranchBlockMatcher; GetHouseObject opens
    /// objects read-only through the assigned transaction.
    /// </summary>
    private sealed class HouseBranchContext
    {
        public OpenCloseTransaction ActiveTransaction;
        public ObjectId house;
        public Func<ObjectId, DBObject> ObjectGetter;

        internal DBObject GetHouseObject(ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class BranchBlockMatcher
    {
        public DistributionBoard.Branch Branch;
        public HouseBranchContext HouseContext;

        /// <summary>
        /// All three checks must pass: the stored kind, the stored link back to the house, and the
        /// stored part value. When NzStore.Read returns null or lacks the key, part is null and
        /// matches only a Branch whose Part is also null.
        /// </summary>
        internal bool MatchesBranchPart(BlockReference block)
        {
            if (NzStore.Kind(HouseContext.ActiveTransaction, block) == StringTable.aPA()
                && NzStore.ReadLink(HouseContext.ActiveTransaction, block) == HouseContext.house)
            {
                Dictionary<string, string> data = NzStore.Read(HouseContext.ActiveTransaction, block);
                string part = data?.GetValueOrDefault(StringTable.BSz());
                return part == Branch.Part;
            }
            return false;
        }
    }

    /// <summary>
    /// Opens attribute references read-only through an OpenCloseTransaction set by the caller; an
    /// id that is not an attribute reference makes the cast throw.
    /// </summary>
    private sealed class AttributeGetter
    {
        public OpenCloseTransaction ActiveTransaction;

        internal AttributeReference GetAttribute(ObjectId id)
        {
            return (AttributeReference)ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    /// <summary>
    /// Same as AttributeGetter but over a plain Transaction, so it can share the write transaction
    /// opened in UpdateLeader.
    /// </summary>
    private sealed class AttributeLoader
    {
        public Transaction ActiveTransaction;

        internal AttributeReference GetAttributeRef(ObjectId id)
        {
            return (AttributeReference)ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class BlockTransactionScope
    {
        public Transaction ActiveTransaction;
        public LeaderContext LeaderContext;

        internal DBObject GetDbObject(ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// True only for blocks whose stored kind matches the table string and whose stored link
        /// equals the id of the pole held by the linked LeaderContext.
        /// </summary>
        internal bool IsPoleBlock(BlockReference block)
        {
            return NzStore.Kind(ActiveTransaction, block) == StringTable.GetString67()
                && NzStore.ReadLink(ActiveTransaction, block) == LeaderContext.pole.Id;
        }
    }

    private sealed class UnusedRoutePoleFilter
    {
        public HashSet<ObjectId> used;

        /// <summary>
        /// Accepts a pole only if it lies on a route, its mark starts with the table prefix under
        /// ordinal comparison, and it is not yet in the used set.
        /// </summary>
        internal bool IsUnusedRoutePole(PoleRecord pole)
        {
            return !pole.RouteId.IsNull && pole.Mark.StartsWith(StringTable.rn(), StringComparison.Ordinal) && !used.Contains(pole.Id);
        }
    }

    private sealed class PoleActions
    {
        public Database db;
        public PoleRecord pole;
        public ProjectSettings Settings;

        /// <summary>
        /// Re-reads the pole inside a new write transaction so that the change delegate works on
        /// current data and not on the captured copy. The record is written back only when the
        /// delegate returns true. Labels.Sync runs either way, with settings reloaded from the
        /// database rather than the Settings field. If the delegate throws, the transaction is
        /// disposed without Commit.
        /// </summary>
        internal void ApplyPoleChange(Func<PoleRecord, bool> change)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PoleRecord current = Drawing.ReadPole(tr, pole.Id);
                if (change(current))
                    Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), current);
                Labels.Sync(db, tr, ProjectSettings.Load(db));
                tr.Commit();
            }
        }

        /// <summary>
        /// Labels.Map gives, per pole id, its label block ids; only the first label is inspected.
        /// Two different fallbacks separate a label with no attribute passing TagIsCzh from a pole
        /// with no label block at all.
        /// </summary>
        internal string GetPoleLabel()
        {
            var reader = new AttributeReader3();
            reader.ActiveTransaction = db.TransactionManager.StartOpenCloseTransaction();
            try
            {
                if (Labels.Map(db, reader.ActiveTransaction, out List<ObjectId> _).TryGetValue(pole.Id, out List<ObjectId> labelIds)
                    && labelIds.Count > 0
                    && reader.ActiveTransaction.GetObject(labelIds[0], OpenMode.ForRead) is BlockReference block)
                {
                    return block.AttributeCollection.Cast<ObjectId>()
                        .Select(reader.GetAttributeReference)
                        .FirstOrDefault(DelegateCache.Instance.TagIsCzh)?.TextString ?? StringTable.Dtd();
                }
                return StringTable.bQv();
            }
            finally
            {
                reader.ActiveTransaction?.Dispose();
            }
        }

        /// <summary>
        /// Exact match of the whole remark text, unlike the three prefix checks below, which differ
        /// from each other only in the suffix string appended after the pole number.
        /// </summary>
        internal bool IsPoleRemark(Remark remark)
        {
            return remark.Text == StringTable.qr() + pole.Number + StringTable.DtE();
        }

        /// <summary>
        /// Builds the count of Documents entries produced for this single freshly read pole, a
        /// separator, and every wire row joined with a table separator. For example, 3 entries and
        /// rows "a" and "b" give "3", the separator, then "a", the joiner and "b".
        /// </summary>
        internal string GetPoleSummary()
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                PoleRecord current = Drawing.ReadPole(tr, pole.Id);
                return Documents.Entries(db, tr, new PoleRecord[] { current }, Settings, null).Count.ToString()
                    + StringTable.GetString150()
                    + string.Join(StringTable.eu(), Documents.Wires(db, tr, Settings).Rows.Select(DelegateCache.Instance.JoinRowValues));
            }
        }

        internal bool IsRemarkPrefixMatch(Remark remark)
        {
            return remark.Text.StartsWith(StringTable.qr() + pole.Number + StringTable.Dte(), StringComparison.Ordinal);
        }

        internal bool IsRemarkPrefixMatchB(Remark remark)
        {
            return remark.Text.StartsWith(StringTable.qr() + pole.Number + StringTable.DtF(), StringComparison.Ordinal);
        }

        internal bool IsRemarkPrefixMatchC(Remark remark)
        {
            return remark.Text.StartsWith(StringTable.qr() + pole.Number + StringTable.Dtf(), StringComparison.Ordinal);
        }
    }

    private sealed class CalcPoleFilter
    {
        public HashSet<string> inCalc;
        public HashSet<ObjectId> used;

        /// <summary>
        /// Handles are compared as strings via Handle.ToString, so inCalc must hold handle strings,
        /// not ObjectIds. The pole must also carry the mark prefix, be unused and have no
        /// consumers.
        /// </summary>
        internal bool IsCalcPole(PoleRecord pole)
        {
            return inCalc.Contains(pole.Id.Handle.ToString())
                && pole.Mark.StartsWith(StringTable.rn(), StringComparison.Ordinal)
                && !used.Contains(pole.Id)
                && pole.Consumers.Count == 0;
        }
    }

    private sealed class AttributeReader3
    {
        public OpenCloseTransaction ActiveTransaction;

        internal AttributeReference GetAttributeReference(ObjectId id)
        {
            return (AttributeReference)ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class LineMatchFilter
    {
        public string mark;
        public Ixdavel.Core.Calc.SubstationResult sub;
        public string lineName;
        public Func<string, bool> SteppedMatch;

        /// <summary>
        /// The ??= stores ContainsMark in SteppedMatch on first use, so one delegate is reused on
        /// later calls; a delegate already assigned to SteppedMatch takes precedence.
        /// </summary>
        internal bool HasMatchingStep((Ixdavel.Core.Calc.SegmentResult, string) entry)
        {
            return entry.Item1.Load.Steps.Any(SteppedMatch ??= ContainsMark);
        }

        internal bool ContainsMark(string step)
        {
            // string.Contains(string) is ordinal; a null mark would throw.
            return step.Contains(mark);
        }

        internal bool IsSameSubstation(Ixdavel.Core.Calc.SubstationResult result)
        {
            // Both the substation id and the bus section must be equal; the same id on another
            // section does not match.
            return result.Id == sub.Id && result.BusSection == sub.BusSection;
        }

        internal bool IsLineRow(string[] row)
        {
            // Compares only the first cell, and it must equal the whole composed name exactly; an
            // empty row array throws.
            return row[0] == StringTable.Xx() + lineName + StringTable.DtG();
        }
    }

    private sealed class ConnectionRowsLoader
    {
        public Database db;
        public ProjectSettings Settings;
        public List<Ui.ConnectionsWindow.Item> rows;

        /// <summary>
        /// Builds connection items without extra filters, keeps those that pass IsOnStreet, and
        /// sorts their numbers naturally, so "2" precedes "10". The transaction is committed before
        /// the list is returned.
        /// </summary>
        internal List<Ui.ConnectionsWindow.Item> LoadConnectionRows()
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<Ui.ConnectionsWindow.Item> items = Commands.BuildConnectionItems(db, tr, Settings, null, null)
                    .Where(DelegateCache.Instance.IsOnStreet)
                    .OrderBy(DelegateCache.Instance.GetItemNumber, Ixdavel.Core.Spec.NaturalComparer.Instance)
                    .ToList();
                tr.Commit();
                return items;
            }
        }

        internal bool IsNotFirstRow(string row)
        {
            // Compares against rows[1], the second element, so rows must hold at least two items.
            return row != rows[1].Row;
        }
    }

    /// <summary>
    /// Same rule as CalcPoleFilter, kept as a separate class with the same fields.
    /// </summary>
    private sealed class CalcPoleMatcher
    {
        public HashSet<string> inCalc;
        public HashSet<ObjectId> used;

        internal bool IsCalcPoleCandidate(PoleRecord pole)
        {
            return inCalc.Contains(pole.Id.Handle.ToString())
                && pole.Mark.StartsWith(StringTable.rn(), StringComparison.Ordinal)
                && !used.Contains(pole.Id)
                && pole.Consumers.Count == 0;
        }
    }

    private sealed class NewEntityFilter
    {
        public HashSet<ObjectId> before;

        /// <summary>
        /// An id counts as new when it is not erased and was absent from the before snapshot;
        /// IsNewEntityCopy applies the identical test.
        /// </summary>
        internal bool IsNewEntity(ObjectId id)
        {
            return !id.IsErased && !before.Contains(id);
        }

        internal bool IsNewEntityCopy(ObjectId id)
        {
            return !id.IsErased && !before.Contains(id);
        }
    }

    private sealed class PoleDrawingContext
    {
        public double OriginX;
        public ProjectSettings Settings;
        public double OriginY;
        public Database db;
        public Func<bool> sync;
        public PoleRecord first;
        public List<string> staleWarn;

        /// <summary>
        /// Offsets are converted with Settings.ToUnits and added to the origin, with Z fixed at 0.
        /// If ToUnits returned its input unchanged, an origin of (100,200) and offsets (5,-3) would
        /// give (105,197,0).
        /// </summary>
        internal Point3d MakePoint(double x, double y)
        {
            return new Point3d(OriginX + Settings.ToUnits(x), OriginY + Settings.ToUnits(y), 0d);
        }

        /// <summary>
        /// Air routes give a prefix and the Tp name. Cable routes add the number from the first
        /// cable's Item2, so they need at least one cable. Any other kind gives a fixed fallback.
        /// </summary>
        internal string DescribeConnection(ObjectId routeId)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                Commands.ConnectionState state = Commands.DescribeRoute(db, tr, routeId, Settings);
                return state.Kind == Commands.RouteKind.Air
                    ? StringTable.DtH() + state.Tp.Name
                    : state.Kind == Commands.RouteKind.Cable
                        ? StringTable.Dtg() + state.Tp.Name + StringTable.cbC() + state.Cables[0].Item2.Number
                        : StringTable.bsr();
            }
        }

        /// <summary>
        /// Counts consecutive vertex pairs no more than ToUnits(0.001) apart and reports the first
        /// segment's length converted to metres, with a missing MetersPerUnit read as 1. For
        /// vertices (0,0), (0,0), (10,0), one short segment is counted and the first length is 0.
        /// The polyline needs at least two vertices.
        /// </summary>
        internal string DescribeLine(ObjectId lineId)
        {
            using OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction();
            Polyline line = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            int shortSegments = 0;
            for (int i = 1; i < line.NumberOfVertices; i++)
            {
                Point2d point = line.GetPoint2dAt(i);
                if (point.GetDistanceTo(line.GetPoint2dAt(i - 1)) <= Settings.ToUnits(0.001))
                    shortSegments++;
            }
            return StringTable.Dth()
                + Commands.FormatValue(line.GetPoint3dAt(0).DistanceTo(line.GetPoint3dAt(1)) * Settings.MetersPerUnit.GetValueOrDefault(1d))
                + StringTable.DtI()
                + shortSegments;
        }

        /// <summary>
        /// Poles are sorted by a DelegateCache key on the tuple. A negative index counts from the
        /// end, so with five poles -1 gives index 4 and -2 gives index 3; an index out of range
        /// throws.
        /// </summary>
        internal PoleRecord GetPoleOnRoute(ObjectId routeId, int index)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                List<(PoleRecord, double)> poles = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings)
                    .OrderBy(DelegateCache.Instance.GetTupleDistance2)
                    .ToList();
                return poles[index < 0 ? poles.Count + index : index].Item1;
            }
        }

        /// <summary>
        /// Places poles with fixed arguments and discards the out values. sync runs only after the
        /// transaction is committed and disposed, and its result is ignored.
        /// </summary>
        internal void PlacePoles3(ObjectId routeId)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Drawing.PlacePoles(db, tr, routeId, Settings, true, 1, out Ixdavel.Core.Reference.SpanLookup lookup, out string note, false, null, null, null, null, null);
                tr.Commit();
            }
            sync();
        }

        internal Commands.ConnectionState GetConnection(ObjectId routeId)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                return Commands.DescribeRoute(db, tr, routeId, Settings);
            }
        }

        /// <summary>
        /// Works inside the caller's transaction and model space passed by ref. Vertices keep only
        /// X and Y and get zero bulge and width. The new polyline is registered with the
        /// transaction before MarkRoute is applied to it.
        /// </summary>
        internal ObjectId AddRoutePolyline(Point3d[] points, ref TransactionFrame frame, ref ModelSpaceHolder2 space)
        {
            Polyline route = new Polyline { LayerId = Drawing.EnsureLayer(db, frame.tr, StringTable.Qy(), 5) };
            for (int i = 0; i < points.Length; i++)
                route.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0d, 0d, 0d);
            ObjectId id = space.ms.AppendEntity(route);
            frame.tr.AddNewlyCreatedDBObject(route, true);
            Drawing.MarkRoute(frame.tr, route, 50, false, default(ObjectId), 4);
            return id;
        }

        /// <summary>
        /// Describes only the first cable: its name, feeder apparatus type and nominal current
        /// formatted by App.Num, with a missing current shown as 0. A route with no cables gets a
        /// fixed text.
        /// </summary>
        internal string DescribeCables(ObjectId routeId)
        {
            Commands.ConnectionState state = GetConnection(routeId);
            if (state.Cables.Count != 0)
            {
                return StringTable.cmo()
                    + state.Cables[0].Item1.Name
                    + StringTable.axk()
                    + state.Cables[0].Item1.Feeder.ApparatusType
                    + StringTable.GetString53()
                    + App.Num(state.Cables[0].Item1.Feeder.NominalA.GetValueOrDefault(), StringTable.eW())
                    + StringTable.vF();
            }
            return StringTable.Dti();
        }

        internal void AddStaleWarning(string warning)
        {
            staleWarn.Add(warning);
        }

        /// <summary>
        /// A mark found in the reference supports table is shown as a prefix plus the support type
        /// code; otherwise the raw mark is returned.
        /// </summary>
        internal string GetSupportLabel(ObjectId poleId)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                PoleRecord pole = Drawing.ReadPole(tr, poleId);
                return App.Reference.Supports.TryGetValue(pole.Mark, out Ixdavel.Core.Reference.SupportInfo support)
                    ? StringTable.bmU() + support.TypeCode
                    : pole.Mark;
            }
        }

        /// <summary>
        /// Same layout as DescribeCables, but the feeder is read directly from the route and the
        /// route's line name replaces the cable name.
        /// </summary>
        internal string DescribeFeeder(ObjectId routeId)
        {
            using OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction();
            FeederData feeder = FeedChecks.ReadFeeder(tr, routeId, 1);
            return StringTable.Ta()
                + Drawing.ReadRoute(tr, routeId, Settings).LineName
                + StringTable.axk()
                + feeder.ApparatusType
                + StringTable.GetString53()
                + App.Num(feeder.NominalA.GetValueOrDefault(), StringTable.eW())
                + StringTable.vF();
        }

        /// <summary>
        /// Counts every cable line whose StartId equals startId, using a fresh LineStartFilter as
        /// the predicate.
        /// </summary>
        internal int CountLines(ObjectId startId)
        {
            LineStartFilter filter = new LineStartFilter();
            filter.StartLineId = startId;
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                return CableLayout.AllLines(db, tr).Count(filter.IsLineFromStart);
            }
        }

        /// <summary>
        /// Falls back to a fixed text when the object has no stored data or lacks the note key.
        /// </summary>
        internal string GetNoteText(ObjectId id)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                string prefix = StringTable.DtJ();
                Dictionary<string, string> data = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
                string note = data?.GetValueOrDefault(StringTable.amh()) ?? StringTable.FB();
                return prefix + note;
            }
        }

        /// <summary>
        /// FirstOrDefault on a value tuple yields the default tuple when no pole passes, so
        /// FirstPole becomes null and the cable check is skipped. The middle part counts poles
        /// passing a second predicate. GetConnection opens its own transaction while this one is
        /// still open.
        /// </summary>
        internal string DescribeRoute(ObjectId routeId)
        {
            FirstPoleHolder holder = new FirstPoleHolder();
            using OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction();
            List<(PoleRecord, double)> poles = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings);
            holder.FirstPole = poles.FirstOrDefault(DelegateCache.Instance.IsFeedPointTuple).Item1;
            return StringTable.Dtj()
                + poles.Count(DelegateCache.Instance.IsFeedPointEntry)
                + (holder.FirstPole != null && GetConnection(routeId).Cables.Any(holder.MatchesPole) ? StringTable.DtK() : StringTable.GetString30());
        }

        /// <summary>
        /// Measures from the route's last vertex to the pole, with the pole's Z replaced by the
        /// route elevation so that height difference does not add to the distance, then converts to
        /// metres.
        /// </summary>
        internal string DescribeDistance(ObjectId routeId, ObjectId poleId)
        {
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                Polyline route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                Point3d position = Drawing.ReadPole(tr, poleId).Position;
                string prefix = StringTable.Dtk();
                Point3d end = route.GetPoint3dAt(route.NumberOfVertices - 1);
                double distance = end.DistanceTo(new Point3d(position.X, position.Y, route.Elevation));
                return prefix + Commands.FormatValue(distance * Settings.MetersPerUnit.GetValueOrDefault(1d)) + StringTable.SU();
            }
        }
    }

    private sealed class CalcNodeMatcher
    {
        public OpenCloseTransaction ActiveTransaction;
        public PoleDrawingContext PoleContext;
        public Func<Ixdavel.Core.Calc.CalcNode, bool> NodeMatch;

        internal bool HasMatchingNode(Ixdavel.Core.Calc.CalcInput input)
        {
            // Caches IsFirstPoleNode in NodeMatch on first use, as LineMatchFilter does.
            return input.Nodes.Any(NodeMatch ??= IsFirstPoleNode);
        }

        /// <summary>
        /// First compares the node id with the stored pole's handle; if that fails, the pole is
        /// read afresh from the drawing, and a null result returns false.
        /// </summary>
        internal bool IsFirstPoleNode(Ixdavel.Core.Calc.CalcNode node)
        {
            if (node.Id == PoleContext.first.Id.Handle.ToString())
                return true;
            PoleRecord current = Drawing.ReadPole(ActiveTransaction, PoleContext.first.Id);
            return current != null && node.Id == current.Id.Handle.ToString();
        }
    }

    private sealed class CaptionBox
    {
        public string caption;

        internal bool IsCaptionRemark(Remark remark)
        {
            // Needs both an ordinal prefix match on the caption and the table marker somewhere in
            // the text.
            return remark.Text.StartsWith(caption, StringComparison.Ordinal) && remark.Text.Contains(StringTable.DtL());
        }
    }

    private sealed class LineStartFilter
    {
        public ObjectId StartLineId;

        internal bool IsLineFromStart(KlLineRecord line)
        {
            return line.StartId == StartLineId;
        }
    }

    private sealed partial class FirstPoleHolder
    {
        /// <summary>
        /// DescribeRoute assigns this before any cable is tested with MatchesPole.
        /// </summary>
        public PoleRecord FirstPole;
    }
}
