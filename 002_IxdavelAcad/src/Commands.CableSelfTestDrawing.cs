/*
 * Collects helpers for the cable layout commands. BuildSummary turns a circuit-removal choice into
 * summary text. Many small classes each hold one or two captured values and expose a predicate or
 * projection that LINQ calls are handed. DrawingContext and ProjectContext draw lines and trenches
 * at fixed coordinates in a database, then read back counts, lengths, warnings and edit offers
 * from the resulting plan. Most of their methods open and commit their own transaction.
 * AddTrenchSegment and AddTrenchWithDepth instead write into a transaction and model space
 * supplied by the caller, who must commit it.
 */
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Acad {
  public partial class Commands {
    private sealed partial class RemoveCircuitContext {
      /// <summary>
      /// Returns the summary lines joined into one string, or the exception message if anything
      /// inside fails, so callers always get text rather than an exception.
      /// </summary>
      internal string BuildSummary(int index) {
        // The counter carries the chosen index and this context, so its filter can look up the
        // circuit of choices[index] for each consumer.
        var counter = new CircuitConsumerCounter { parent = this, index3 = index };
        try {
          using var tr = Database.TransactionManager.StartTransaction();
          RouteInfo route = Drawing.ReadRoute(tr, routeId, Settings);
          // The choice tuple supplies both planning arguments; an index outside choices throws
          // here and ends up as the returned message.
          CircuitPlan plan = PlanCircuit(Database, tr, route, choices[counter.index3].Item1, choices[counter.index3].Item2, Settings);
          // Sums the consumers on the chosen circuit across every pole this route owns; each pole
          // contributes only its matching consumers.
          int affected = Drawing.OwnPolesOnRoute(Database, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings)
            .Sum(counter.SumConsumersOnCircuit);
          // The summary strings below need no database access, so the transaction is committed
          // before they are built.
          tr.Commit();
          List<string> lines = Ui.CircuitTexts.Describe(plan).Select(DelegateCache.Instance.CalcLineName).ToList();
          // The affected-consumer line is added only when at least one consumer is found; zero
          // adds nothing.
          if (affected > 0)
            lines.Add($"{StringTable.DQz()}{affected}{StringTable.DqA()}{route.LineName}{StringTable.GetString203()}");
          lines.Add(StringTable.Dqa());
          return string.Join(StringTable.GetString63(), lines);
        } catch (Exception e) {
          return e.Message;
        }
      }
    }

    /// <summary>
    /// Holds the index into the parent's choices, so MatchesCircuit compares against the circuit of
    /// that choice.
    /// </summary>
    private sealed class CircuitConsumerCounter {
      public int index3;
      public RemoveCircuitContext parent;
      public Func<Consumer, bool> consumerFilter;

      /// <summary>
      /// The filter delegate is created on the first call and cached in consumerFilter, so later
      /// poles reuse the same delegate.
      /// </summary>
      internal int SumConsumersOnCircuit((PoleRecord, double) x) {
        return x.Item1.Consumers
          .Where(consumerFilter ??= MatchesCircuit)
          .Sum(DelegateCache.Instance.ConsumerCount);
      }

      internal bool MatchesCircuit(Consumer consumer) {
        return consumer.Circuit == parent.choices[index3].Item1;
      }
    }

    /// <summary>
    /// AddWarning appends to the list the caller assigned; the list must be set before the first
    /// call.
    /// </summary>
    private sealed class WarningCollector {
      public List<string> warnings;

      internal void AddWarning(string warning) {
        warnings.Add(warning);
      }
    }

    private sealed class MeterRatioScaler {
      public double metersPerUnit;
      public Func<(EnPoleRecord, double), double> scaleFunc;

      /// <summary>
      /// Converts a distance in metres to drawing units, e.g. 25 with metersPerUnit 0.5 gives 50; a
      /// zero metersPerUnit yields infinity or NaN under double arithmetic.
      /// </summary>
      internal double ToRatio((EnPoleRecord, double) x) {
        return x.Item2 / metersPerUnit;
      }
    }

    private sealed class LineContext3 {
      public KlLineRecord line;
      public Func<EnPoleRecord, bool> lineFilter;

      internal bool MatchesLine(EnPoleRecord pole) {
        return pole.LineId == line.Id;
      }
    }

    private sealed class StationOffset {
      public double target2;

      /// <summary>
      /// Uses a 0.5 tolerance on either side: with target 10, a value of 10.4 matches and 10.5 does
      /// not.
      /// </summary>
      internal bool IsNearlyEqual(double value) {
        return Math.Abs(value - target2) < 0.5;
      }
    }

    private sealed class LineIdMatcher3 {
      public ObjectId lineId;

      internal bool MatchesLineId(EnPoleRecord pole) {
        return pole.LineId == lineId;
      }
    }

    private sealed class SectionChangeState {
      public int circuit;
      public int section;

      /// <summary>
      /// Matches only when both the number fits and the circuit is above 1, so circuit 1 never
      /// matches.
      /// </summary>
      internal bool MatchesRouteCircuit(RouteCircuit rc) {
        return rc.Number == circuit && circuit > 1;
      }

      internal void WriteSection(Dictionary<string, string> data) {
        // The section is written with invariant culture so the stored text does not depend on the
        // machine's locale.
        data[RouteCircuits.Key(circuit, StringTable.Text849())] = section.ToString(CultureInfo.InvariantCulture);
      }
    }

    private sealed class FilterTransactionState {
      public Transaction transaction;

      internal bool IsPoleObject(ObjectId id) {
        // The DXF class name is checked first; short-circuiting means ReadPole only runs for
        // objects of that class.
        return id.ObjectClass.DxfName == StringTable.fn() && PoleLayout.ReadPole(transaction, id) != null;
      }
    }

    private sealed class LineLabeler {
      public KlLineRecord line;

      /// <summary>
      /// Returns the label together with the section it was built from, so callers can keep both.
      /// </summary>
      internal (string, int) FormatLineLabel(int section) {
        return ($"{line.Mark}{StringTable.GetString53()}{line.Cores}{StringTable.Pk()}{section}", section);
      }
    }

    private sealed class CircuitSectionSelector {
      public int circuit;
      public int section;

      internal bool MatchesCircuitNumber(RouteCircuit rc) {
        return rc.Number == circuit;
      }

      /// <summary>
      /// Replaces the section only for the selected circuit. With circuit 2 and section 50, a route
      /// circuit numbered 2 gives 50, and one numbered 3 keeps its own section.
      /// </summary>
      internal int SectionFor(RouteCircuit rc) {
        if (rc.Number != circuit) return rc.Section;
        return section;
      }
    }

    private sealed class SpanGroupState {
      public Ixdavel.Core.Reference.SpanLookup MaxSpan2;

      internal bool ExceedsMaxSpan(SpanRecord span) {
        // Allows 0.005 over the limit: with a maximum of 40, a span of 40.004 passes and 40.01
        // exceeds.
        return span.LengthM > MaxSpan2.SpanM + 0.005;
      }

      internal bool ExceedsMaxSpanAlt(SpanRecord span) {
        return span.LengthM > MaxSpan2.SpanM + 0.005;
      }
    }

    private sealed class LineRecordMatcher {
      public KlLineRecord line;

      internal bool MatchesLineById(KlLineRecord other) {
        return other.Id == line.Id;
      }
    }

    private sealed class FoundationMarkFilter {
      public IGrouping<string, EnPoleRecord> group;

      internal bool HasFoundationMark(Ixdavel.Core.En.FoundationItem item) {
        return item.Marks.Contains(group.Key);
      }
    }

    private sealed class InletMarkFilter {
      public IGrouping<string, EnPoleRecord> group;

      internal bool MatchesInletMark(Ixdavel.Core.En.InletPanel panel) {
        return panel.Mark == group.Key;
      }
    }

    private sealed class BracketFoundationFilter {
      public IGrouping<string, EnPoleRecord> group;

      internal bool HasFoundationMarkInGroup(Ixdavel.Core.En.FoundationItem item) {
        return item.Marks.Contains(group.Key);
      }
    }

    private sealed class DrawingContext {
      public Database db;

      /// <summary>
      /// Draws a two-vertex polyline and registers it as a cable line with section 50. Its name
      /// comes from NextLineName, read inside the same transaction.
      /// </summary>
      internal ObjectId AddDiagonalLine(double x1, double y1, double x2, double y2) {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
        pl.AddVertexAt(0, new Point2d(x1, y1), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(x2, y2), 0, 0, 0);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        CableLayout.WriteLine(tr, new KlLineRecord { Id = id, Name = CableLayout.NextLineName(db, tr), Mark = StringTable.aeQ(), Cores = 4, Section = 50 });
        tr.Commit();
        return id;
      }

      /// <summary>
      /// Draws a line along y from x1 to x2, with a default of 0 to 100. Passing branch marks the
      /// record in Extra and drops the section from 95 to 16.
      /// </summary>
      internal ObjectId AddHorizontalLine(double y, string name, bool branch = false, double x1 = 0, double x2 = 100) {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
        pl.AddVertexAt(0, new Point2d(x1, y), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(x2, y), 0, 0, 0);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        var line = new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95 };
        if (branch) {
          line.Extra[StringTable.ahf()] = StringTable.GetString13();
          line.Cores = 4;
          line.Section = 16;
        }
        CableLayout.WriteLine(tr, line);
        tr.Commit();
        return id;
      }

      /// <summary>
      /// The record is written before SyncReserve runs, so the sync sees the new reserve id and
      /// category.
      /// </summary>
      internal void UpdateLineReserve(ObjectId lineId, ObjectId reserveId, bool categoryI) {
        using var tr = db.TransactionManager.StartTransaction();
        KlLineRecord line = CableLayout.ReadLine(tr, lineId);
        line.ReserveId = reserveId;
        line.CategoryI = categoryI;
        CableLayout.WriteLine(tr, line);
        CableLayout.SyncReserve(db, tr, line);
        tr.Commit();
      }

      /// <summary>
      /// Draws from x 10 to 90 at height holder.Offset plus dy; the holder is only read.
      /// </summary>
      internal ObjectId AddOffsetLine(string name, double dy, ref OffsetHolder holder) {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
        pl.AddVertexAt(0, new Point2d(10, holder.Offset + dy), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(90, holder.Offset + dy), 0, 0, 0);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        CableLayout.WriteLine(tr, new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95 });
        tr.Commit();
        return id;
      }

      /// <summary>
      /// Inserts a middle vertex at x 50, with y equal to the first vertex's Y plus dy. A line from
      /// (0,0) to (100,0) with dy 5 becomes (0,0), (50,5), (100,0).
      /// </summary>
      internal void ExtendPolyline(ObjectId id, double dy) {
        using var tr = db.TransactionManager.StartTransaction();
        var pl = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
        pl.AddVertexAt(1, new Point2d(50, pl.GetPoint2dAt(0).Y + dy), 0, 0, 0);
        tr.Commit();
      }

      /// <summary>
      /// Removes the vertex at index 1 only when there are more than two, undoing ExtendPolyline; a
      /// plain two-vertex line is left as it is.
      /// </summary>
      internal void TrimPolyline(ObjectId id) {
        using var tr = db.TransactionManager.StartTransaction();
        var pl = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
        if (pl.NumberOfVertices > 2) pl.RemoveVertexAt(1);
        tr.Commit();
      }

      /// <summary>
      /// The transaction is stored on the counter so CountLayingSpans can read objects through it.
      /// It is committed only if the sum succeeds, and disposed in the finally block either way.
      /// </summary>
      internal int CountLinesInBatch(ref IdBatch batch) {
        var counter = new IdCounter { Transaction = db.TransactionManager.StartTransaction() };
        try {
          int count = batch.qids.Sum(counter.CountLayingSpans);
          counter.Transaction.Commit();
          return count;
        } finally {
          counter.Transaction?.Dispose();
        }
      }

      /// <summary>
      /// The coordinates are read as x,y pairs: {0,0, 50,10, 100,0} gives three vertices. An
      /// odd-length array makes coords[i + 1] read past the end and throw.
      /// </summary>
      internal ObjectId AddPolylineFromCoords(string name, double[] coords) {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
        for (int i = 0; i < coords.Length; i += 2)
          pl.AddVertexAt(i / 2, new Point2d(coords[i], coords[i + 1]), 0, 0, 0);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        CableLayout.WriteLine(tr, new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95 });
        tr.Commit();
        return id;
      }

      /// <summary>
      /// StartId and EndId default to ObjectId.Null. Branch lines keep 4 cores but get section 16
      /// and the Extra marker.
      /// </summary>
      internal ObjectId AddLineBetweenPoints(Point2d from, Point2d to, string name, ObjectId startId = default, ObjectId endId = default, bool branch = false) {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
        pl.AddVertexAt(0, from, 0, 0, 0);
        pl.AddVertexAt(1, to, 0, 0, 0);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        var line = new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95, StartId = startId, EndId = endId };
        if (branch) {
          line.Extra[StringTable.ahf()] = StringTable.GetString13();
          line.Section = 16;
        }
        CableLayout.WriteLine(tr, line);
        tr.Commit();
        return id;
      }
    }

    private sealed partial class ProjectContext {
      public ObjectId mainId;
      public ProjectSettings Settings;
      public DrawingContext Context;

      internal bool MatchesMainLine(KlLineRecord line) {
        return line.Id == mainId;
      }

      internal bool MatchesMainLineCopy(KlLineRecord line) {
        return line.Id == mainId;
      }

      /// <summary>
      /// Counts how many distinct trenches the given lines use at the point nearest (x,y) on each
      /// line.
      /// </summary>
      internal int CountDistinctTrenches(ObjectId[] lineIds, double x, double y) {
        using var tr = Context.db.TransactionManager.StartTransaction();
        KlPlan plan = CableLayout.Plan(Context.db, tr, Settings);
        var trenches = new HashSet<string>();
        foreach (ObjectId id in lineIds) {
          var probe = new PieceStart();
          var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
          // The false argument keeps the closest point on the polyline itself rather than on its
          // extension.
          Point3d closest = pl.GetClosestPointTo(new Point3d(x, y, 0), false);
          probe.Station = CableLayout.DistAt(pl, new Point2d(closest.X, closest.Y));
          // First throws if no piece contains the station, so each line must be laid out at that
          // point.
          LinePiece piece = plan.Layout[id].Pieces.First(probe.ContainsStation);
          // Shared pieces are keyed by their trench handle, so lines in one trench count once.
          // Unshared lines get a prefixed key of their own handle and each count separately.
          trenches.Add(piece.Shared?.Trench.Id is { } trenchId
            ? CableLayout.HandleOf(trenchId)
            : StringTable.Ws() + CableLayout.HandleOf(id));
        }
        tr.Commit();
        return trenches.Count;
      }

      internal bool HasNoConflicts((ObjectId, ObjectId)[] pairs) {
        using var tr = Context.db.TransactionManager.StartTransaction();
        // Returns true when the collection of paired line ids is empty.
        bool none = CollectPairedLineIds(Context.db, tr, Settings).Count == 0;
        tr.Commit();
        return none;
      }

      /// <summary>
      /// Writes through the caller's transaction and model space and does not commit; the caller
      /// must commit for the trench to persist.
      /// </summary>
      internal ObjectId AddTrenchSegment(double y, double length, ObjectId[] members, ref TransactionHolderEi txn, ref ModelSpaceHolder space) {
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(Context.db, txn.tr, StringTable.agj(), 4) };
        pl.AddVertexAt(0, new Point2d(0, y), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(length, y), 0, 0, 0);
        ObjectId id = space.ms.AppendEntity(pl);
        txn.tr.AddNewlyCreatedDBObject(pl, true);
        var trench = new TrenchRecord { Id = id, Name = CableLayout.NextTrenchName(Context.db, txn.tr, Settings) };
        trench.Members.AddRange(members);
        CableLayout.WriteTrench(txn.tr, trench, false);
        return id;
      }

      internal int CountCheckFailures() {
        using var tr = Context.db.TransactionManager.StartTransaction();
        // Counts only the check rows that the cached predicate accepts.
        int count = CableLayout.Checks(Context.db, tr, Settings).Rows.Count(DelegateCache.Instance.FieldThreeMatches);
        tr.Commit();
        return count;
      }

      internal double TotalTrenchLength() {
        using var tr = Context.db.TransactionManager.StartTransaction();
        // Adds up the per-segment figure of every segment in a freshly built plan.
        double total = CableLayout.Plan(Context.db, tr, Settings).Segments
          .Sum(DelegateCache.Instance.TrenchDigM3);
        tr.Commit();
        return total;
      }

      internal int CountPlanWarnings() {
        using var tr = Context.db.TransactionManager.StartTransaction();
        int count = CableLayout.Plan(Context.db, tr, Settings).Warnings.Count(DelegateCache.Instance.ContainsAnyLabel);
        tr.Commit();
        return count;
      }

      /// <summary>
      /// Like AddTrenchSegment it uses the caller's transaction, but it always spans x 0 to 100,
      /// records the drawn flag and sets a per-trench cable depth of 900 mm.
      /// </summary>
      internal ObjectId AddTrenchWithDepth(double y, bool drawn, ObjectId[] members, ref DepthParams txn, ref DepthSegmentParams space) {
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(Context.db, txn.tr, StringTable.agj(), 4) };
        pl.AddVertexAt(0, new Point2d(0, y), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(100, y), 0, 0, 0);
        ObjectId id = space.ms.AppendEntity(pl);
        txn.tr.AddNewlyCreatedDBObject(pl, true);
        var trench = new TrenchRecord { Id = id, Name = CableLayout.NextTrenchName(Context.db, txn.tr, Settings), Drawn = drawn };
        trench.Settings.CableDepthMm = 900;
        trench.Members.AddRange(members);
        CableLayout.WriteTrench(txn.tr, trench, false);
        return id;
      }

      internal ObjectId AddTrenchEdge(ObjectId member, Point2d from, Point2d to) {
        using var tr = Context.db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Context.db), OpenMode.ForWrite);
        var pl = new Polyline { LayerId = Drawing.EnsureLayer(Context.db, tr, StringTable.agj(), 4) };
        pl.AddVertexAt(0, from, 0, 0, 0);
        pl.AddVertexAt(1, to, 0, 0, 0);
        // The width is converted from the metre value SameAxisM into drawing units through the
        // settings.
        pl.ConstantWidth = Settings.ToUnits(SameAxisM);
        ObjectId id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        var trench = new TrenchRecord { Id = id, Name = CableLayout.NextTrenchName(Context.db, tr, Settings) };
        trench.Members.Add(member);
        CableLayout.WriteTrench(tr, trench, false);
        tr.Commit();
        return id;
      }

      /// <summary>
      /// Runs a layer sync as if the user had edited only this object and returns any offer the
      /// sync leaves, or null when none is made.
      /// </summary>
      internal (ObjectId, List<ObjectId>, string)? FollowTrenchEdits(ObjectId edited) {
        EditState.UserEdited = new HashSet<ObjectId> { edited };
        EditState.LoneEditOffer = null;
        // The follow flag and the user-edited set are active only during the sync; the finally
        // block resets them even if the sync throws.
        CableLayout.FollowTrenchEdits = true;
        try {
          SyncDrawingLayers(Context.db, Settings);
        } finally {
          CableLayout.FollowTrenchEdits = false;
          EditState.UserEdited = null;
        }
        (ObjectId, List<ObjectId>, string)? offer = EditState.LoneEditOffer;
        // The offer is cleared after it is read, so a later sync cannot return a stale one.
        EditState.LoneEditOffer = null;
        return offer;
      }
    }
  }
}
