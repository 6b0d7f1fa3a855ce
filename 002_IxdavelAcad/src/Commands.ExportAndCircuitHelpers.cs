/*
 * Helpers for the export and circuit commands. The ExportContext methods each take a snapshot of
 * the drawing, insert a document, journal or scheme at a point, and return the ids that differ
 * from that snapshot, so the caller gets only what the insertion created. The many small sealed
 * classes are closure-style holders: the caller fills their public fields first, then passes one
 * of their methods to LINQ as a predicate or projection. These methods match plan lines to feed
 * points, tables to roles, rows to line names and route circuits to numbers. CircuitRequest and
 * CircuitRemover edit string-keyed data dictionaries in place to add or renumber circuits.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class ExportContext
    {
        /// <summary>
        /// Chooses a document key, inserts the live document built for that key, and rewrites the
        /// stored record of every entity that insertion added. It then refreshes documents and
        /// returns the model-space entities that are new since the snapshot and whose record
        /// carries the chosen key. A freshly created KeyMatcher2 holds the transaction, key and
        /// snapshot, so its MatchesKey can be used as the final filter.
        /// </summary>
        internal IEnumerable<ObjectId> InsertJournalAndCollect(Transaction tr, Point3d at)
        {
            var matcher = new KeyMatcher2();
            matcher.Transaction = tr;
            matcher.key = StringTable.GetString6134();
            // The journal is built only to count its rows. When it has none, the alternative key
            // is used instead, so an empty journal is never inserted under the journal key.
            if (Ixdavel.Acad.CableLayout.Journal(Database, matcher.Transaction, Settings).Rows.Count == 0) { matcher.key = StringTable.GetString5273(); }
            // The snapshot is kept on the matcher rather than in a local. MatchesKey needs it to
            // exclude entities that existed before this call.
            matcher.before = Tables.Snapshot(Database, matcher.Transaction);
            Commands.InsertDocument(Database, matcher.Transaction, Settings, Commands.LiveDocs[matcher.key](Database, matcher.Transaction, Settings),
                matcher.key, at, null, null, 0, null, StringTable.GetString2786());
            // Each entity added by the insertion gets one field set and three fields removed. The
            // record is then written back under the same tag string that was passed to
            // InsertDocument.
            foreach (var id in GetAddedEntityIds(matcher.Transaction, matcher.before))
            {
                var e = matcher.Transaction.GetObject(id, OpenMode.ForWrite);
                var record = NzStore.Read(matcher.Transaction, e);
                record[StringTable.GetString4370()] = StringTable.GetString17936();
                record.Remove(StringTable.GetString1397());
                record.Remove(StringTable.GetString7314());
                record.Remove(StringTable.GetString2322());
                NzStore.Write(matcher.Transaction, e, StringTable.GetString2786(), record, default);
            }
            // The documents are updated only after the records above are rewritten. The update
            // therefore sees the edited records.
            Commands.UpdateDocuments2(Database, matcher.Transaction, Settings);
            var modelSpace = (BlockTableRecord)matcher.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead);
            // The query scans all of model space, not only the ids from the loop. Anything added
            // by UpdateDocuments2 that carries the key is returned too. ToList materialises the
            // result while the transaction is still open.
            return modelSpace.Cast<ObjectId>().Where(matcher.MatchesKey).ToList();
        }
        /// <summary>
        /// Finds the first feed point that starts a line of the cable plan, calculates its scheme
        /// and inserts the one-line layout with its calculation tables at the given point. It
        /// returns the ids added since the snapshot, or an empty list when no feed point starts a
        /// plan line.
        /// </summary>
        internal IEnumerable<ObjectId> PlaceSchemeAndCollect(Transaction tr, Point3d at)
        {
            var before = Tables.Snapshot(Database, tr);
            var plan = Ixdavel.Acad.CableLayout.Plan(Database, tr, Settings);
            // A feed point qualifies when some plan line has a StartId equal to its Id. Feed
            // points are checked in the order FeedChecks.All yields them.
            var tp = FeedChecks.All(Database, tr).FirstOrDefault(x => plan.Lines.Any(l => l.StartId == x.Id));
            if (tp == null) { return new List<ObjectId>(); }
            var calc = EkScheme.Calc(Database, tr, Settings, tp, plan);
            // The name prefix depends only on the insertion X coordinate. For example, at.X =
            // 150000 picks the first prefix and at.X = 100000 picks the second, because the test
            // is strictly greater. The handle of the feed point is then appended to the prefix.
            EkScheme.Insert(Database, tr, Settings, (at.X > 100000d ? StringTable.GetString17937() : StringTable.GetString16840()) + Ixdavel.Acad.CableLayout.HandleOf(tp.Id),
                OneLineLayout.Build(EkScheme.Model(Database, tr, Settings, tp, plan, calc), EkScheme.Rules()),
                EkScheme.CalcTables(tp, plan, calc), at, null);
            // ToView receives the pre-insertion snapshot, so it works against what this call
            // added.
            Tables.ToView(Database, tr, before, at, null);
            return GetAddedEntityIds(tr, before);
        }
        /// <summary>
        /// Walks the feed points in order and draws the scheme for the first one whose
        /// BuildSchemeLines result is non-empty, then stops. If no feed point yields lines, nothing
        /// is drawn and only differences from the snapshot are returned.
        /// </summary>
        internal IEnumerable<ObjectId> InsertFirstCalculatedScheme(Transaction tr, Point3d at)
        {
            var before = Tables.Snapshot(Database, tr);
            foreach (var el in FeedChecks.All(Database, tr))
            {
                var calc = Commands.BuildSchemeLines(Database, tr, Settings, el);
                if (calc.Count != 0)
                {
                    // The line names passed to DrawSchemeAt are projected from the same calc list,
                    // one per calculated line, in the same order.
                    Commands.DrawSchemeAt(Database, tr, Settings, el, calc, calc.Select(DelegateCache.Instance.CalcLineName).ToList(), 0, at, false);
                    Tables.ToView(Database, tr, before, at, null);
                    break;
                }
            }
            return GetAddedEntityIds(tr, before);
        }
    }

    /// <summary>
    /// Accumulates bounding corners of entities after transforming them by a matrix. A caller can
    /// then take overall extents and express points relative to a pivot. Points must be assigned
    /// before CollectExtents is called.
    /// </summary>
    private sealed class ExtentsCollector
    {
        public Matrix3d back;
        public List<Point3d> Points;
        public Point3d pivot;
        public ExtentsCollector()
        {
        }

        /// <summary>
        /// Adds exactly two points, the min and max corners of the transformed copy, or nothing
        /// when copying or reading extents throws. Entities without valid extents are therefore
        /// skipped silently. The copy is disposed and the original entity is not changed.
        /// </summary>
        internal void CollectExtents(Entity entity)
        {
            try
            {
                using var c = entity.GetTransformedCopy(back);
                var e = c.GeometricExtents;
                Points.Add(e.MinPoint);
                Points.Add(e.MaxPoint);
            }
            catch { }
        }

        /// <summary>
        /// Drops Z and subtracts the pivot. For example, point (12, 5, 3) with pivot (10, 2, 0)
        /// gives (2, 3).
        /// </summary>
        internal Point2d ToPivotOffset(Point3d point) => new Point2d(point.X - pivot.X, point.Y - pivot.Y);
    }

    /// <summary>
    /// Predicate holder over a cable plan. TableResolver is read through this object by
    /// SchemeTagScope.
    /// </summary>
    private sealed class LinePlanFilter
    {
        public KlPlan plan;
        public SchemeSession2 TableResolver;
        public LinePlanFilter()
        {
        }

        /// <summary>
        /// True when any plan line starts at the feed point. For example, a line with StartId equal
        /// to tp.Id makes it true. A new matcher is created per call, so concurrent predicates do
        /// not share the Record field.
        /// </summary>
        internal bool HasLineStartingAt(TpRecord tp)
        {
            var matcher = new LineStartMatcher();
            matcher.Record = tp;
            return plan.Lines.Any(matcher.StartsAt);
        }
    }

    private sealed class LineStartMatcher
    {
        public TpRecord Record;
        public LineStartMatcher()
        {
        }

        internal bool StartsAt(KlLineRecord line) => line.StartId == Record.Id;
    }

    /// <summary>
    /// Looks up the tables of one scheme tag by role and compares their current placement with
    /// positions recorded earlier. The results tell whether a table was moved, rotated or removed.
    /// </summary>
    private sealed class SchemeTagScope
    {
        public string tag;
        /// <summary>
        /// Keyed by role. IsChanged indexes this directly, so every role it is asked about must
        /// have an entry, or the dictionary lookup throws.
        /// </summary>
        public Dictionary<string, Point3d> OriginalPositions;
        public LinePlanFilter LinePlanFilter;
        public SchemeTagScope()
        {
        }

        /// <summary>
        /// Reads the existing (id, role) pairs for the tag, keeps non-erased ones with this role,
        /// and opens each as a Table. Non-tables become null. The first result accepted by
        /// IsTableValid is returned, or null when none qualifies.
        /// </summary>
        internal Table FindTableByRole(string role)
        {
            var matcher = new RoleMatcher();
            matcher.role = role;
            return EkScheme.Existing(LinePlanFilter.TableResolver.Owner.Database, LinePlanFilter.TableResolver.Transaction, tag)
                .Where(matcher.IsActiveRole).Select(LinePlanFilter.TableResolver.GetTable).FirstOrDefault(DelegateCache.Instance.IsTableValid);
        }

        /// <summary>
        /// The found table is dereferenced directly, so a valid table must exist for the role.
        /// </summary>
        internal Point3d GetPosition(string role) => this.FindTableByRole(role).Position;

        /// <summary>
        /// Reports a change when the table is gone, has moved more than 1e-6 from its recorded
        /// position, or points at an angle that differs from the owner's Angle2 by more than 1e-6.
        /// For example, a shift of 0.001 units returns true before the angle is checked.
        /// </summary>
        internal bool IsChanged(string role)
        {
            var d = this.FindTableByRole(role);
            if (d == null || d.Position.DistanceTo(OriginalPositions[role]) > 1e-6) { return true; }
            // The angle comes from Atan2 of the direction's Y and X and is normalised before
            // comparison. A direction of (0, 1) gives π/2 ahead of normalisation.
            return Math.Abs(global::AcadTools.DrawingMath.NormalizeAngle(Math.Atan2(d.Direction.Y, d.Direction.X)) - LinePlanFilter.TableResolver.Owner.Angle2) > 1e-6;
        }
    }

    private sealed class RoleMatcher
    {
        public string role;
        public RoleMatcher()
        {
        }

        /// <summary>
        /// Matches (id, role) pairs with exactly this role whose object is not erased.
        /// </summary>
        internal bool IsActiveRole((ObjectId, string) x) => x.Item2 == role && !x.Item1.IsErased;
    }

    private sealed class SchemeFilter
    {
        public bool scheme;
        public Func<(string, double, double, double, double, bool), bool> Predicate;
        public SchemeFilter()
        {
        }

        /// <summary>
        /// When scheme is false every tuple passes. When scheme is true, only tuples whose sixth
        /// item is true pass.
        /// </summary>
        internal bool PassesFilter((string, double, double, double, double, bool) b) => b.Item6 || !scheme;
    }

    private sealed class NewEntryFilter
    {
        public HashSet<ObjectId> before;
        public NewEntryFilter()
        {
        }

        /// <summary>
        /// True for ids absent from the snapshot set, which are the entities created after it was
        /// taken.
        /// </summary>
        internal bool IsNew(ObjectId id) => !before.Contains(id);
    }

    private sealed class IndexedLabeler
    {
        public int Index;
        public IndexedLabeler()
        {
        }

        /// <summary>
        /// For Index = 3 and number = 7 the label is "3", the separator, then "7".
        /// </summary>
        internal string FormatLabel(int number) => $"{Index}{StringTable.GetString203()}{number}";
    }

    /// <summary>
    /// Inserts one DocTable with the same snapshot, insert, ToView and collect sequence used by the
    /// other ExportContext helpers. It returns only the ids the insertion added.
    /// </summary>
    private sealed class DocumentInserter
    {
        public DocTable Document;
        public ExportContext Parent;
        public DocumentInserter()
        {
        }

        internal IEnumerable<ObjectId> InsertAndCollect(Transaction tr, Point3d at)
        {
            var before = Tables.Snapshot(Parent.Database, tr);
            // The out value from InsertDoc is discarded because only the added ids are returned.
            Tables.InsertDoc(Parent.Database, tr, Document, at, Parent.Settings, out _, null, 0);
            Tables.ToView(Parent.Database, tr, before, at, null);
            return Parent.GetAddedEntityIds(tr, before);
        }
    }

    private sealed class KeyMatcher2
    {
        public HashSet<ObjectId> before;
        public Transaction Transaction;
        public string key;
        public KeyMatcher2()
        {
        }

        internal bool MatchesKey(ObjectId id)
        {
            // Erased and pre-existing ids are rejected before any object is opened, so erased
            // objects are never read here.
            if (id.IsErased || before.Contains(id)) { return false; }
            var record = NzStore.Read(Transaction, Transaction.GetObject(id, OpenMode.ForRead));
            // A missing record gives null through the null-conditional, which fails the comparison
            // for any non-null key. A missing field gives null the same way.
            return record?.GetValueOrDefault(StringTable.GetString191()) == key;
        }
    }

    private sealed class PlanTpFilter
    {
        public KlPlan plan;
        public PlanTpFilter()
        {
        }

        /// <summary>
        /// Same test as LinePlanFilter.HasLineStartingAt, but without a table resolver attached.
        /// </summary>
        internal bool HasLineStartingAt(TpRecord tp)
        {
            var matcher = new TpLineMatcher();
            matcher.Record = tp;
            return plan.Lines.Any(matcher.StartsAt);
        }
    }

    private sealed class TpLineMatcher
    {
        public TpRecord Record;
        public TpLineMatcher()
        {
        }

        internal bool StartsAt(KlLineRecord line) => line.StartId == Record.Id;
    }

    private sealed class SchemeSession2
    {
        public Transaction Transaction;
        public ExportContext Owner;
        public SchemeSession2()
        {
        }

        /// <summary>
        /// Opens the object for read and returns null when it is not a Table, so callers can filter
        /// the nulls out afterwards.
        /// </summary>
        internal Table GetTable((ObjectId, string) x) => Transaction.GetObject(x.Item1, OpenMode.ForRead) as Table;

        internal bool IsTable((ObjectId, string) x) => Transaction.GetObject(x.Item1, OpenMode.ForRead) is Table;
    }

    private sealed class MakerMatcher
    {
        public string maker;
        public Func<BreakerInfo, bool> Predicate;
        public MakerMatcher()
        {
        }

        /// <summary>
        /// The comparison is ordinal and ignores case. For example, "Xyz" matches "xYZ", while "Xyz
        /// " with a trailing space does not.
        /// </summary>
        internal bool MatchesMaker(BreakerInfo breaker) => string.Equals(breaker.Maker, maker, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class NamePairMatcher
    {
        public string[] FirstNames;
        public string[] SecondNames;
        public NamePairMatcher()
        {
        }

        /// <summary>
        /// Only the first element of FirstNames is used. The array needs at least one element.
        /// </summary>
        internal bool NameMatchesFirst(Ixdavel.Acad.CableLayout.MassPickRow row) => row.Name == this.FirstNames[0];

        /// <summary>
        /// Only the second element of SecondNames is used. The array needs at least two elements,
        /// or indexing throws.
        /// </summary>
        internal bool NameMatchesSecond(Ixdavel.Acad.CableLayout.MassPickRow row) => row.Name == SecondNames[1];
    }

    private sealed class NameMatcher2
    {
        public string Name6;
        public NameMatcher2()
        {
        }

        internal bool NameEquals(Ixdavel.Acad.CableLayout.MassPickRow row) => row.Name == Name6;
    }

    private sealed class TitleMatcher
    {
        public string want;
        public Func<VruRecord, bool> Predicate;
        public TitleMatcher()
        {
        }

        /// <summary>
        /// Contains is ordinal and case-sensitive. A want of "A" does not match a title containing
        /// only "a".
        /// </summary>
        internal bool TitleContains(VruRecord vru) => DistributionBoard.Title(vru).Contains(want);
    }

    private sealed class PlanContext4
    {
        public ProjectSettings Settings;
        public PlanContext4()
        {
        }

        /// <summary>
        /// Looks up the span for the given section list using the stored project settings.
        /// </summary>
        internal Ixdavel.Core.Reference.SpanLookup ResolveSpan(IReadOnlyList<int> sections) => Drawing.MaxSpanForSections(sections, Settings);
    }

    private sealed class DiagOptions
    {
        public string want;
        public Func<KlLineRecord, bool> Predicate;
        public DiagOptions()
        {
        }

        /// <summary>
        /// Accepts records that PoleLayout.IsLine rejects. An empty want accepts every name.
        /// Otherwise the name must equal want exactly, so want must not be null.
        /// </summary>
        internal bool IsNamedNonLine(KlLineRecord line) => !Ixdavel.Acad.PoleLayout.IsLine(line) && (want.Length == 0 || line.Name == want);

        internal bool HasName(KlLineRecord line) => line.Name == want;
    }

    private sealed class DocRow2
    {
        public Dictionary<string, string> Values;
        public DocRow2()
        {
        }

        /// <summary>
        /// Compares the line's handle with one field of the row. A row without that field gives
        /// null and matches no line whose handle is non-null.
        /// </summary>
        internal bool MatchesValue(KlLineRecord line) => Ixdavel.Acad.CableLayout.HandleOf(line.Id) == Values.GetValueOrDefault(StringTable.GetString3483());
    }

    private sealed class LineHandleFilter
    {
        public string Key5;
        public LineHandleFilter()
        {
        }

        internal bool HasKey(KlLineRecord line) => Ixdavel.Acad.CableLayout.HandleOf(line.Id) == Key5;
    }

    private sealed class LineNameFilter3
    {
        public string lineName;
        public Func<string, bool> LineNameMatcher;
        public Func<string, bool> CellContainsLine;
        public LineNameFilter3()
        {
        }

        /// <summary>
        /// Lists the rows of one tagged table as joined strings. Row matching uses this object's
        /// lineName field, not the lineName inside the tuple.
        /// </summary>
        internal IEnumerable<string> SelectRows((string tag, string lineName, DocTable table) p)
        {
            var rowFilter = new RowFilter();
            rowFilter.Owner = this;
            rowFilter.Parts2 = p;
            return rowFilter.Parts2.table.Rows.Where(rowFilter.KeepRow).Select(rowFilter.JoinRow);
        }

        internal bool ContainsLineName(string cell) => cell.Contains(lineName);

        /// <summary>
        /// The cell delegate is created on first use and cached in CellContainsLine. Later rows
        /// reuse it.
        /// </summary>
        internal bool RowHasLine(string[] row) => row.Any(CellContainsLine ?? (CellContainsLine = new Func<string, bool>(CellHasLine)));

        internal bool CellHasLine(string cell) => cell.Contains(lineName);
    }

    private sealed class RowFilter
    {
        public (string tag, string lineName, DocTable table) Parts2;
        public LineNameFilter3 Owner;
        public RowFilter()
        {
        }

        /// <summary>
        /// Every row is kept when the tag contains the marker string. Otherwise a row is kept only
        /// if some cell contains the owner's lineName. The delegate is cached on the owner.
        /// </summary>
        internal bool KeepRow(string[] row) => Parts2.tag.Contains(StringTable.GetString17938()) || row.Any(Owner.LineNameMatcher ?? (Owner.LineNameMatcher = new Func<string, bool>(Owner.ContainsLineName)));

        /// <summary>
        /// Produces the tag, a separator, then the cells joined by a second separator. For example,
        /// tag T1 with row [a, b] gives T1, separator, a, joiner, b.
        /// </summary>
        internal string JoinRow(string[] row) => Parts2.tag + StringTable.GetString1342() + string.Join(StringTable.GetString1377(), row);
    }

    /// <summary>
    /// Describes one circuit being added. It holds its number, line name, section, and the circuit
    /// count that existed before the addition. The predicates use that count to tell new VRUs and
    /// consumers from old ones.
    /// </summary>
    private sealed class CircuitRequest
    {
        public int circuits;
        public string name;
        public int section;
        public int linesBefore;
        public Dictionary<string, PoleRecord> poles;
        public Transaction Transaction;
        public Func<VruRecord, bool> VruPredicate;
        public Func<Consumer, bool> ConsumerPredicate;
        public CircuitRequest()
        {
        }

        /// <summary>
        /// Reads the route circuit list stored in data, appends one entry for this circuit and
        /// writes the list back. No duplicate check happens here, so each call adds one entry.
        /// </summary>
        internal void AddRouteCircuit(Dictionary<string, string> data)
        {
            var circuitList = Ixdavel.Core.Placement.RouteCircuits.Read(data);
            circuitList.Add(new Ixdavel.Core.Placement.RouteCircuit
            {
                Number = circuits,
                LineName = name,
                Section = section
            });
            Ixdavel.Core.Placement.RouteCircuits.Write(data, circuitList);
        }

        /// <summary>
        /// A VRU is new when its circuit exceeds linesBefore and its pole is among the stored
        /// poles. For example, with linesBefore = 2, circuit 3 on a known pole gives true and
        /// circuit 2 gives false.
        /// </summary>
        internal bool IsNewCircuitPole(VruRecord vru)
        {
            var matcher = new VruPoleMatcher();
            matcher.Vru = vru;
            return matcher.Vru.Circuit > linesBefore && poles.Values.Any(matcher.IsVruPole);
        }

        /// <summary>
        /// Uses the same threshold as IsNewCircuitPole, but with no pole check.
        /// </summary>
        internal bool IsNewConsumer(Consumer consumer) => consumer.Circuit > linesBefore;

        internal PoleRecord EndPole(KlLineRecord line) => Ixdavel.Acad.CableLayout.PoleEnd(Transaction, line.EndId);
    }

    private sealed class VruPoleMatcher
    {
        public VruRecord Vru;
        public VruPoleMatcher()
        {
        }

        internal bool IsVruPole(PoleRecord pole) => pole.Id == Vru.PoleId;
    }

    private sealed class PoleHeadMatcher
    {
        public ObjectId head;
        public PoleHeadMatcher()
        {
        }

        internal bool IsHead(PoleRecord pole) => pole.Id == head;
    }

    private sealed class PoleNumberLabeler
    {
        public Ixdavel.Core.Placement.PlacedPole PlacedPole;
        public PoleNumberLabeler()
        {
        }

        /// <summary>
        /// Builds a prefix, the placed pole's number, a separator, then the given text.
        /// </summary>
        internal string PrefixedLabel(string text) => StringTable.GetString1751() + PlacedPole.Number + StringTable.GetString1342() + text;
    }

    private sealed class DisconnectState
    {
        public ProjectSettings Settings;
        public Transaction Transaction;
        public DisconnectState()
        {
        }

        internal Ixdavel.Acad.RouteInfo ReadRoute(ObjectId id) => Drawing.ReadRoute(Transaction, id, Settings);

        /// <summary>
        /// True when the route object carries a non-null link but the route has no start pole. The
        /// route object is opened for read to read that link.
        /// </summary>
        internal bool IsUnlinkedStart(Ixdavel.Acad.RouteInfo route)
        {
            return !NzStore.ReadLink(Transaction, Transaction.GetObject(route.Id, OpenMode.ForRead)).IsNull && route.StartPoleId.IsNull;
        }
    }

    private sealed class RouteIdMatcher2
    {
        public ObjectId RouteId3;
        public RouteIdMatcher2()
        {
        }

        internal bool IsRoute(Ixdavel.Acad.RouteInfo route) => route.Id == this.RouteId3;
    }

    private sealed class RouteSourceMatcher
    {
        public TpRecord Template;
        public RouteSourceMatcher()
        {
        }

        internal bool IsFromTemplate(Ixdavel.Acad.RouteInfo route) => route.SourceId == Template.Id;
    }

    private sealed class ReconnectState
    {
        public List<string> warnings;
        public ReconnectState()
        {
        }

        /// <summary>
        /// Appends to the shared list, which must be assigned before the first call.
        /// </summary>
        internal void AddWarning(string warning) => warnings.Add(warning);
    }

    private sealed class FrameSpaceMatcher
    {
        public ObjectId ModelSpace;
        public FrameSpaceMatcher()
        {
        }

        internal bool IsInSpace(Obvovio.Acad.Sheets.FoundFrame frame) => frame.SpaceId == this.ModelSpace;
    }

    private sealed class FrameIdMatcher
    {
        public ObjectId FrameId;
        public FrameIdMatcher()
        {
        }

        /// <summary>
        /// Compares the tuple's spaceId with the stored FrameId.
        /// </summary>
        internal bool HasFrameId((string tag, ObjectId spaceId, Obvovio.Acad.Sheets.FrameBox box, Extents3d ext) b) => b.spaceId == this.FrameId;
    }

    private sealed class FrameCandidate
    {
        public Obvovio.Acad.Sheets.FrameBox FrameBox;
        public FrameCandidate()
        {
        }

        /// <summary>
        /// Converts a frame-local (X, Y) pair into a drawing point through the stored frame box.
        /// </summary>
        internal Point3d MapToPoint((double X, double Y) point) => Commands.ToDrawingPoint(FrameBox, point.X, point.Y);
    }

    private sealed class CircuitFilter3
    {
        public int circuit;
        public ProjectSettings Settings;
        public CircuitFilter3()
        {
        }

        /// <summary>
        /// Keeps every route circuit except the one with this number.
        /// </summary>
        internal bool IsOtherCircuit(Ixdavel.Core.Placement.RouteCircuit routeCircuit) => routeCircuit.Number != circuit;

        internal Ixdavel.Core.Reference.SpanLookup ResolveSpan(IReadOnlyList<int> sections) => Drawing.MaxSpanForSections(sections, Settings);
    }

    private sealed class CommitScope
    {
        public OpenCloseTransaction Transaction;
        public CommitScope()
        {
        }

        internal string ReadLabel(ObjectId id)
        {
            // The object is cast to BlockReference, so any other entity type throws
            // InvalidCastException.
            var label = Commands.GetAttributeValue(Transaction, (BlockReference)Transaction.GetObject(id, OpenMode.ForRead));
            // An empty attribute value is replaced with a fixed fallback label, so BuildLabel
            // never embeds an empty name.
            if (label.Length <= 0)
            {
                return StringTable.GetString1723();
            }
            return label;
        }

        /// <summary>
        /// Wraps the target's label and the number between fixed strings, and ignores the role. For
        /// example, label Q1 and number 2 give prefix, Q1, middle, 2, suffix.
        /// </summary>
        internal string BuildLabel((ObjectId target, string role, string number) b)
            => $"{StringTable.GetString649()}{this.ReadLabel(b.target)}{StringTable.GetString1338()}{b.number}{StringTable.GetString1243()}";
    }

    /// <summary>
    /// Removes one circuit from stored route data and renumbers the circuit fields that refer to
    /// later circuits.
    /// </summary>
    private sealed class CircuitRemover
    {
        public int circuit;
        public Dictionary<string, PoleRecord> poles;
        public Action<Dictionary<string, string>> RemoveCircuitEntries;
        public Func<VruRecord, bool> VruPredicate;
        public CircuitRemover()
        {
        }

        /// <summary>
        /// Circuit 1 never matches because circuit must exceed 1. For example, circuit 3 matches
        /// entries numbered 3, while circuit 1 matches nothing.
        /// </summary>
        internal bool IsDuplicateOfCircuit(Ixdavel.Core.Placement.RouteCircuit routeCircuit) => routeCircuit.Number == circuit && circuit > 1;

        /// <summary>
        /// Renumbers one circuit field after a removal. With NumberStyles.None, values with a sign,
        /// spaces or other non-digits fail to parse, and the field is left unchanged. A new number
        /// of 1 or less deletes the field. Otherwise the new number is written in invariant digits.
        /// </summary>
        internal void ShiftCircuitKey(Dictionary<string, string> data, string key)
        {
            int oldNumber;
            if (!int.TryParse(data.GetValueOrDefault(key), NumberStyles.None, CultureInfo.InvariantCulture, out oldNumber))
            {
                return;
            }
            int newNumber = Ixdavel.Core.Placement.RouteCircuits.CircuitAfterRemoval(oldNumber, circuit);
            if (newNumber <= 1)
            {
                data.Remove(key);
                return;
            }
            data[key] = newNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The circuit is removed from the list first, then two circuit fields are renumbered
        /// against the same circuit.
        /// </summary>
        internal void RemoveCircuit(Dictionary<string, string> data)
        {
            Ixdavel.Core.Placement.RouteCircuits.Remove(data, circuit);
            this.ShiftCircuitKey(data, StringTable.GetString3908());
            this.ShiftCircuitKey(data, StringTable.GetString3909());
        }

        /// <summary>
        /// Renumbers a third circuit field. RemoveCircuit does not touch this one.
        /// </summary>
        internal void ShiftCircuitKeys(Dictionary<string, string> data) => this.ShiftCircuitKey(data, StringTable.GetString11893());

        internal bool HasPoleOf(VruRecord vru)
        {
            var matcher = new VruPoleCircuitMatcher();
            matcher.Vru = vru;
            // True when any stored pole has the VRU's pole id.
            return poles.Values.Any(matcher.IsVruPole);
        }
    }

    private sealed class PoleIdExcluder
    {
        public ObjectId head;
        public PoleIdExcluder()
        {
        }

        /// <summary>
        /// Keeps (pole, value) pairs whose pole is not the head pole.
        /// </summary>
        internal bool IsOtherPole((PoleRecord Item1, double) x) => x.Item1.Id != head;
    }

    private sealed class VruPoleCircuitMatcher
    {
        public VruRecord Vru;
        public VruPoleCircuitMatcher()
        {
        }

        internal bool IsVruPole(PoleRecord pole) => pole.Id == Vru.PoleId;
    }

    private sealed class ReferenceNameReader
    {
        public Transaction Transaction;
        public ReferenceNameReader()
        {
        }

        /// <summary>
        /// The cast requires the object to be a block reference, and the result is that block's
        /// attribute value.
        /// </summary>
        internal string ReadReferenceName(ObjectId id) => Commands.GetAttributeValue(Transaction, (BlockReference)Transaction.GetObject(id, OpenMode.ForRead));
    }

    private sealed class LinePoleReader
    {
        public Transaction Transaction;
        public LinePoleReader()
        {
        }

        internal bool HasLine(ObjectId id) => Ixdavel.Acad.CableLayout.ReadLine(Transaction, id) != null;

        /// <summary>
        /// Returns ObjectId.Null when the object does not read as a pole, or when its LineId is
        /// null.
        /// </summary>
        internal ObjectId GetLineId(ObjectId id) => Ixdavel.Acad.PoleLayout.ReadPole(Transaction, id)?.LineId ?? ObjectId.Null;
    }

    private sealed class LampSource
    {
        public ProjectSettings Settings;
        public LampSource()
        {
        }

        /// <summary>
        /// Returns null when lamp configuration reports false. Otherwise it returns the settings'
        /// lamp list after configuration.
        /// </summary>
        internal IReadOnlyList<Ixdavel.Core.Lighting.LampMark> GetLamps()
        {
            if (!Commands.ConfigureLamps(Settings)) { return null; }
            return Settings.Lamps;
        }
    }

    private sealed partial class RemoveCircuitContext
    {
        public Database Database;
        public ObjectId routeId;
        public ProjectSettings Settings;
        public List<(int Section, string Pole, string Conductor)> choices;
        public RemoveCircuitContext()
        {
        }
    }
}
