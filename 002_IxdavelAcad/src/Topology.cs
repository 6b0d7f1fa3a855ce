/*
 * Brings route polylines and the pole block references along them back into agreement after the
 * user has edited the drawing. Ordered sorts routes so that a route which starts on another
 * route's pole comes after that route. Analyze compares each route's stored vertices (Old) with
 * its current vertices (Cur), gathers its poles and asks RouteEditPlanner for an EditPlan.
 * NeedsWork decides whether the plan matters, and then Apply writes it to the drawing or Revert
 * restores the stored state. SyncAll runs that loop inside a chain of guarded cleanup steps that
 * share one transaction, and it records in LabelsSynced whether labels were refreshed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
  public static class Topology
  {
    /// <summary>
    /// Snapshot of one route for one planning pass. All coordinates are in meters (drawing units
    /// times MetersPerUnit), and Apply and Revert divide by the same factor to write them back.
    /// </summary>
    public sealed class RouteState
    {
      public ObjectId RouteId;
      /// <summary>
      /// Vertices stored at the last sync. The list is empty when nothing is stored, and NeedsWork
      /// compares it with Cur by index.
      /// </summary>
      public List<Core.Placement.Pt> Old = new List<Core.Placement.Pt>();
      public List<Core.Placement.Pt> Cur = new List<Core.Placement.Pt>();
      public List<PoleRecord> Poles = new List<PoleRecord>();
      public Core.Placement.EditPlan Plan;
      public double? DimOffset;
      /// <summary>
      /// Position of the start pole, or of the source when there is no start pole. Revert snaps
      /// vertex 0 back to it.
      /// </summary>
      public Core.Placement.Pt? Start;
    }

    /// <summary>
    /// Parses "x,y;x,y" text with invariant culture and multiplies each coordinate by scale.
    /// Malformed pairs are skipped silently, so "1,2;bad;3.5,4" at scale 0.5 gives (0.5,1) and
    /// (1.75,2). Null or empty text gives an empty list.
    /// </summary>
    private static List<Core.Placement.Pt> ParseVerts(string text, double scale)
    {
      List<Core.Placement.Pt> points = new List<Core.Placement.Pt>();
      if (string.IsNullOrEmpty(text))
        return points;
      foreach (string pair in text.Split(';'))
      {
        string[] parts = pair.Split(',');
        double x;
        double y;
        if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
          points.Add(new Core.Placement.Pt(x * scale, y * scale));
      }
      return points;
    }

    /// <summary>
    /// Returns all routes ordered by how deep they sit in a start-pole chain, and fills heads with
    /// every pole that starts routes. A route whose start pole belongs to another listed route gets
    /// that route as its parent. Only routes whose start pole can be read appear in heads.
    /// </summary>
    public static List<ObjectId> Ordered(Database db, Transaction tr, out Dictionary<ObjectId, List<ObjectId>> heads)
    {
      List<ObjectId> routes = Drawing.AllRoutes(db, tr);
      Dictionary<ObjectId, ObjectId> parent = new Dictionary<ObjectId, ObjectId>();
      heads = new Dictionary<ObjectId, List<ObjectId>>();
      foreach (ObjectId routeId in routes)
      {
        ObjectId start = Drawing.StartPoleOf(tr, (Polyline) tr.GetObject(routeId, OpenMode.ForRead));
        if (!start.IsNull)
        {
          PoleRecord startPole = Drawing.ReadPole(tr, start);
          if (startPole != null)
          {
            List<ObjectId> startingRoutes;
            if (!heads.TryGetValue(start, out startingRoutes))
              heads[start] = startingRoutes = new List<ObjectId>();
            startingRoutes.Add(routeId);
            // The parent must be a different route that is also in the route list; a pole that
            // points at an unknown or the same route creates no link.
            if (!startPole.RouteId.IsNull && routes.Contains(startPole.RouteId) && startPole.RouteId != routeId)
              parent[routeId] = startPole.RouteId;
          }
        }
      }
      // Depth is the number of parent hops, and OrderBy keeps the original order for equal depths.
      // If A starts on B's pole and B starts on C's pole, then C=0, B=1 and A=2, so parents are
      // planned first. The seen set ends the walk on a cycle: with A→B→A, A gets depth 2.
      return routes.OrderBy(routeId =>
      {
        int depth = 0;
        HashSet<ObjectId> seen = new HashSet<ObjectId>();
        ObjectId parentId;
        while (parent.TryGetValue(routeId, out parentId) && seen.Add(routeId))
        {
          ++depth;
          routeId = parentId;
        }
        return depth;
      }).ToList();
    }

    /// <summary>
    /// Returns null for polylines with arcs or fewer than two vertices. Passing allPoles and
    /// allRoutes lets a caller reuse one read of the drawing across many routes; otherwise both are
    /// read here.
    /// </summary>
    public static RouteState Analyze(Database db, Transaction tr, ProjectSettings s, ObjectId routeId, Dictionary<ObjectId, List<ObjectId>> heads, List<PoleRecord> allPoles = null, ICollection<ObjectId> allRoutes = null)
    {
      // Falls back to 1 when no scale is set; SyncAll refuses to run in that case.
      double scale = s.MetersPerUnit ?? 1.0;
      Polyline polyline = (Polyline) tr.GetObject(routeId, OpenMode.ForRead);
      if (polyline.HasBulges || polyline.NumberOfVertices < 2)
        return null;
      List<PoleRecord> poles = allPoles ?? Drawing.ReadPoles(db, tr, null);
      ICollection<ObjectId> knownRoutes = allRoutes ?? Drawing.AllRoutes(db, tr);
      Dictionary<string, string> routeData = NzStore.Read(tr, polyline);
      RouteState state = new RouteState()
      {
        RouteId = routeId,
        Cur = Drawing.VerticesM(polyline, scale),
        Old = ParseVerts(routeData.GetValueOrDefault<string, string>(StringTable.Text11889()), scale),
      };
      double dimOffset;
      // DimOffset stays null unless a parsable value is stored, and then Apply draws no span
      // dimensions.
      if (double.TryParse(routeData.GetValueOrDefault<string, string>(StringTable.Text4025()), NumberStyles.Float, CultureInfo.InvariantCulture, out dimOffset))
        state.DimOffset = new double?(dimOffset);
      RouteInfo route = Drawing.ReadRoute(tr, routeId, s);
      // Constraints handed to the planner: the section, a per-section maximum span lookup, the
      // circuit count and the slack limit.
      Core.Placement.RouteLinks routeLinks = new Core.Placement.RouteLinks()
      {
        Section = new int?(route.Section),
        MaxSpanForSection = section => Drawing.MaxSpanForRoute(route, section, s)?.SpanM,
        Circuits = route.Circuits.Count,
        MaxSlackM = new double?(s.SlackMaxM)
      };
      // A start pole takes priority. Only when there is none is the route's source record used,
      // and then StartIsSource is set together with a distance limit from reference data, if that
      // data is loaded.
      PoleRecord startPole = !route.StartPoleId.IsNull ? poles.FirstOrDefault(pole => pole.Id == route.StartPoleId) : null;
      if (startPole != null)
      {
        Point3d position = startPole.Position;
        state.Start = routeLinks.Start = new Core.Placement.Pt?(new Core.Placement.Pt(position.X * scale, position.Y * scale));
        routeLinks.StartNumber = startPole.Number;
        if (route.SlackStart)
        {
          routeLinks.StartSlack = true;
          routeLinks.MaxSlackM = new double?(s.SlackMaxM);
        }
      }
      else
      {
        TpRecord tpRecord = FeedChecks.Read(tr, route.SourceId);
        if (tpRecord != null)
        {
          Point3d position = tpRecord.Position;
          state.Start = routeLinks.Start = new Core.Placement.Pt?(new Core.Placement.Pt(position.X * scale, position.Y * scale));
          routeLinks.StartNumber = tpRecord.Name;
          routeLinks.StartIsSource = true;
          Core.Reference.KtpOutletLimits reference = App.Reference.KtpOutlet;
          if (reference != null)
          {
            routeLinks.MaxSourceDistanceM = new double?(reference.MaxDistanceKtpToSupportM);
            routeLinks.SourceRule = reference.Source + StringTable.Text14416();
          }
        }
      }
      Dictionary<ObjectId, List<ObjectId>> routeHeads = heads;
      // Picks the poles to plan. The start pole is skipped because it is fixed as Start. Poles
      // already on this route are kept as they are, and poles of another live, known route are
      // ignored.
      foreach (PoleRecord candidate in poles)
      {
        PoleRecord pole = candidate;
        if (startPole == null || pole.Id != startPole.Id)
        {
          bool onThisRoute = pole.RouteId == routeId;
          int freeCode;
          if (!pole.RouteId.IsNull)
          {
            ObjectId poleRouteId = pole.RouteId;
            // A pole counts as free when it has no route, when its route is erased, or when its
            // route is not among the known routes.
            freeCode = !poleRouteId.IsErased ? (!knownRoutes.Contains(pole.RouteId) ? 1 : 0) : 1;
          }
          else
            freeCode = 1;
          bool isFree = freeCode != 0;
          Point3d polePoint;
          if (!onThisRoute & isFree)
          {
            Point3d position = pole.Position;
            polePoint = new Point3d(position.X, position.Y, polyline.Elevation);
            // A free pole is taken in when it lies within 0.2 m of the polyline, measured at the
            // polyline's elevation. With scale 0.001, a pole 150 units away is 0.15 m and is taken
            // in, while one 250 units away (0.25 m) is not.
            if (polyline.GetClosestPointTo(polePoint, false).DistanceTo(polePoint) * scale <= 0.2)
            {
              // The taken-in record gets this route and no synced position, so its Old equals its
              // Cur below and Apply later writes the link into the drawing.
              PoleRecord takenIn = pole.Copy();
              takenIn.RouteId = routeId;
              takenIn.Synced = null;
              state.Poles.Add(takenIn);
            }
          }
          else if (onThisRoute)
            state.Poles.Add(pole);
        }
      }
      List<Core.Placement.PoleState> poleStates = new List<Core.Placement.PoleState>();
      HashSet<ObjectId> cableEnds = null;

      // Decides the Muff flag. Feed points always get it. Otherwise it is set only when some slack
      // is involved on this route, and then only when the pole is the start or end of a cable
      // line. That cable-end set is built on first need and reused for the rest of this Analyze
      // call.
      bool IsCableEndPole(PoleRecord pole)
      {
        if (pole.FeedPoint)
          return true;
        if (pole.SlackAfter || state.Poles.Any(p => p.SlackAfter) || route.SlackStart)
          return (cableEnds ?? (cableEnds = new HashSet<ObjectId>(CableLayout.AllLines(db, tr).SelectMany(l => new ObjectId[] { l.StartId, l.EndId })))).Contains(pole.Id);
        return false;
      }

      foreach (PoleRecord pole in state.Poles)
      {
        Core.Placement.PoleState newState = new Core.Placement.PoleState();
        // The handle string is the key by which NeedsWork and Apply match plan changes back to
        // poles, so it must stay identical in both places.
        newState.Id = pole.Id.Handle.ToString();
        newState.Number = pole.Number;
        newState.Mark = pole.Mark;
        newState.SectionAfter = pole.SectionAfter;
        newState.MarkLocked = pole.MarkLocked;
        // MoveAllowed overrides a pole's place lock for every later Analyze until a caller removes
        // the pole from the set.
        newState.PlaceLocked = pole.PlaceLocked && !MoveAllowed.Contains(pole.Id);
        newState.StrutManualRad = pole.StrutManual;
        newState.SlackAfter = pole.SlackAfter;
        newState.Muff = IsCableEndPole(pole);
        Point3d position = pole.Position;
        newState.Cur = new Core.Placement.Pt(position.X * scale, position.Y * scale);
        // Without a synced position the pole's Old equals its Cur, so the planner sees no movement
        // for it.
        Point3d? synced = pole.Synced;
        if (synced.HasValue)
        {
          Point3d syncedPosition = synced.GetValueOrDefault();
          newState.Old = new Core.Placement.Pt(syncedPosition.X * scale, syncedPosition.Y * scale);
        }
        else
          newState.Old = new Core.Placement.Pt(position.X * scale, position.Y * scale);
        Core.Placement.PoleState poleState = newState;
        poleStates.Add(poleState);
        List<ObjectId> startingRoutes;
        // For a pole where other routes start, it first decides whether the pole sits at this
        // route's far end. Either its current position is within 0.2 m of the last current vertex,
        // or, when at least two old vertices exist, its old position is within 0.2 m of the last
        // old vertex.
        if (routeHeads.TryGetValue(pole.Id, out startingRoutes))
        {
          List<Core.Placement.Pt> cur = state.Cur;
          bool atRouteEnd;
          if (!(poleState.Cur.DistanceTo(cur[cur.Count - 1]) <= 0.2))
          {
            if (state.Old.Count > 1)
            {
              List<Core.Placement.Pt> old = state.Old;
              atRouteEnd = poleState.Old.DistanceTo(old[old.Count - 1]) <= 0.2;
            }
            else
              atRouteEnd = false;
          }
          else
            atRouteEnd = true;
          // At the route end, the first other route becomes the continuation: its second vertex
          // gives BeyondCur and BeyondOld, the latter using current vertices when it has fewer
          // than two stored ones, and the sections on both sides are recorded. Other routes become
          // a branch direction unless they start with slack or are a service branch. Only the
          // first BranchTo is kept. Index 1 exists because only lines with two or more vertices
          // pass.
          foreach (ObjectId otherRouteId in startingRoutes)
          {
            if (otherRouteId != routeId)
            {
              Polyline otherLine = tr.GetObject(otherRouteId, OpenMode.ForRead) as Polyline;
              if (otherLine != null && otherLine.NumberOfVertices >= 2)
              {
                List<Core.Placement.Pt> cookedCur = Drawing.VerticesM(otherLine, scale);
                Dictionary<string, string> otherData = NzStore.Read(tr, otherLine);
                string text = otherData != null ? otherData.GetValueOrDefault<string, string>(StringTable.Text11889()) : null;
                List<Core.Placement.Pt> cookedOld = ParseVerts(text, scale);
                if (atRouteEnd)
                {
                  if (!routeLinks.BeyondCur.HasValue)
                  {
                    routeLinks.BeyondCur = new Core.Placement.Pt?(cookedCur[1]);
                    routeLinks.BeyondOld = new Core.Placement.Pt?(cookedOld.Count <= 1 ? cookedCur[1] : cookedOld[1]);
                    routeLinks.SectionFrom = new int?(route.Section);
                    routeLinks.SectionTo = Drawing.ReadRoute(tr, otherRouteId, s)?.Section;
                    continue;
                  }
                }
                RouteInfo routeInfo = Drawing.ReadRoute(tr, otherRouteId, s);
                if (routeInfo != null && !routeInfo.SlackStart && !routeInfo.ServiceBranch)
                {
                  if (!poleState.BranchTo.HasValue)
                    poleState.BranchTo = new Core.Placement.Pt?(cookedCur[1]);
                }
              }
            }
          }
        }
      }
      // The planner gets the old and current vertices, the pole states, reference data, fixed
      // tolerances, the route's maximum span and the links. The result is stored in Plan, which
      // NeedsWork, Apply and Revert read.
      state.Plan = Core.Placement.RouteEditPlanner.Plan(state.Old, state.Cur, poleStates, App.Reference, 0.2, 1.0, Drawing.MaxSpanFor(route, s)?.SpanM, routeLinks);
      return state;
    }

    /// <summary>
    /// Analyzes every route in dependency order and drops routes that Analyze rejects. Passing null
    /// makes each route re-read poles and routes.
    /// </summary>
    public static List<RouteState> AnalyzeAll(Database db, Transaction tr, ProjectSettings s)
    {
      Dictionary<ObjectId, List<ObjectId>> heads;
      return Ordered(db, tr, out heads).Select(routeId => Analyze(db, tr, s, routeId, heads, null, null)).Where(state => state != null).Select(state => state).ToList();
    }

    /// <summary>
    /// Static and shared by all calls; pole ids in it ignore their place lock during Analyze.
    /// </summary>
    public static readonly HashSet<ObjectId> MoveAllowed = new HashSet<ObjectId>();

    /// <summary>
    /// Reset to false at every SyncAll start and set only when Labels.Sync actually ran.
    /// </summary>
    internal static bool LabelsSynced { get; private set; }

    /// <summary>
    /// Smallest angle between two directions in radians, in [0, π]. For 0.1 and 2π−0.1, the raw
    /// difference 2π−0.2 folds to 0.2.
    /// </summary>
    private static double AngleDiff(double angleA, double angleB)
    {
      double diff = Math.Abs(angleA - angleB) % (2.0 * Math.PI);
      return Math.Min(diff, 2.0 * Math.PI - diff);
    }

    /// <summary>
    /// True when the plan is rejected or changes something, when the vertex count changed, when any
    /// pole has no synced position or has moved from it by more than 1e-9, or when a planned strut
    /// direction differs from the block rotation by more than 1e-6. Otherwise it compares Old and
    /// Cur vertex by vertex; the count check above keeps those indexes valid.
    /// </summary>
    public static bool NeedsWork(RouteState st)
    {
      if (st.Plan.Rejection == null && !st.Plan.AnyChange && st.Old.Count == st.Cur.Count && !st.Poles.Any(pole =>
      {
        Point3d? synced = pole.Synced;
        return !synced.HasValue || synced.GetValueOrDefault().DistanceTo(pole.Position) > 1E-09;
      }) && !st.Plan.Poles.Any(change =>
      {
        double? directionRad = change.StrutDirectionRad;
        // First throws if the plan names a pole that is not in st.Poles, so plan ids must come
        // from this state's pole list.
        return directionRad.HasValue && AngleDiff(directionRad.GetValueOrDefault(), st.Poles.First(pole => pole.Id.Handle.ToString() == change.Id).Rotation) > 1E-06;
      }))
        return Enumerable.Range(0, st.Cur.Count).Any(index => st.Old[index].DistanceTo(st.Cur[index]) > 1E-06);
      return true;
    }

    /// <summary>
    /// Writes Plan into the drawing, converting meters back to drawing units. It then stores the
    /// resulting vertices as the new Old baseline, re-applies widths and, when an offset is stored
    /// and the plan changed anything, redraws span dimensions.
    /// </summary>
    public static void Apply(Database db, Transaction tr, ProjectSettings s, RouteState st)
    {
      double? metersPerUnit = s.MetersPerUnit;
      double scale = metersPerUnit ?? 1.0;
      Polyline polyline = (Polyline) tr.GetObject(st.RouteId, OpenMode.ForWrite);
      Core.Placement.EditPlan plan = st.Plan;
      if (plan.VerticesChanged)
      {
        // Appends vertices up to the plan's count and then sets them all; a plan of 5 on a
        // 3-vertex line adds indices 3 and 4. When the plan has fewer vertices than the polyline,
        // no vertex is set.
        for (int numberOfVertices = polyline.NumberOfVertices; numberOfVertices < plan.Vertices.Count; ++numberOfVertices)
          polyline.AddVertexAt(numberOfVertices, Point2d.Origin, 0.0, 0.0, 0.0);
        if (plan.Vertices.Count == polyline.NumberOfVertices)
        {
          for (int index = 0; index < plan.Vertices.Count; ++index)
            polyline.SetPointAt(index, new Point2d(plan.Vertices[index].X / scale, plan.Vertices[index].Y / scale));
        }
      }
      bool anyChange = plan.AnyChange;
      // Each pole change moves the block, keeping its Z, and turns it to the strut direction when
      // one is given, changing each only beyond 1e-9. It then updates the record's position,
      // synced point, route and mark.
      foreach (Core.Placement.PoleChange change in plan.Poles)
      {
        PoleRecord poleRecord = st.Poles.First(pole => pole.Id.Handle.ToString() == change.Id);
        BlockReference blockReference = (BlockReference) tr.GetObject(poleRecord.Id, OpenMode.ForWrite);
        Point3d newPosition = new Point3d(change.Point.X / scale, change.Point.Y / scale, blockReference.Position.Z);
        if (blockReference.Position.DistanceTo(newPosition) > 1E-09)
          blockReference.Position = newPosition;
        metersPerUnit = change.StrutDirectionRad;
        if (metersPerUnit.HasValue)
        {
          double direction = metersPerUnit.GetValueOrDefault();
          if (AngleDiff(blockReference.Rotation, direction) > 1E-09)
            blockReference.Rotation = direction;
        }
        poleRecord.Position = newPosition;
        poleRecord.Synced = new Point3d?(newPosition);
        poleRecord.RouteId = st.RouteId;
        poleRecord.Mark = change.Mark;
        // A changed mark goes through UpdatePole; otherwise only the record is written back to the
        // block.
        if (change.MarkChanged)
          Drawing.UpdatePole(db, tr, poleRecord, s);
        else
          Drawing.WritePole(tr, blockReference, poleRecord);
      }
      // Saving the current vertices as the baseline is what makes the next Analyze see this route
      // as synced.
      Drawing.UpdateRouteData(tr, polyline, data => data[StringTable.Text11889()] = Drawing.VertsText(polyline));
      Drawing.ApplyWidths(db, tr, st.RouteId, s);
      double? dimOffset = st.DimOffset;
      if (dimOffset.HasValue && anyChange)
        Drawing.DrawSpanDimensions(db, tr, st.RouteId, s, dimOffset.GetValueOrDefault());
    }

    /// <summary>
    /// Undoes the user's edits. When the counts match it restores Old vertices, then snaps vertex 0
    /// to Start and moves each pole with a synced position back to it. Finally the polyline's
    /// current vertices become the stored baseline, whether or not they were restored.
    /// </summary>
    public static void Revert(Database db, Transaction tr, ProjectSettings s, RouteState st)
    {
      double? metersPerUnit = s.MetersPerUnit;
      double scale = metersPerUnit ?? 1.0;
      Polyline polyline = (Polyline) tr.GetObject(st.RouteId, OpenMode.ForWrite);
      if (st.Old.Count == polyline.NumberOfVertices)
      {
        for (int i = 0; i < st.Old.Count; ++i)
        {
          Polyline line = polyline;
          int index = i;
          Core.Placement.Pt pt = st.Old[i];
          double x = pt.X / scale;
          pt = st.Old[i];
          double y = pt.Y / scale;
          line.SetPointAt(index, new Point2d(x, y));
        }
      }
      Core.Placement.Pt? start = st.Start;
      if (start.HasValue)
      {
        Core.Placement.Pt pt = start.GetValueOrDefault();
        polyline.SetPointAt(0, new Point2d(pt.X / scale, pt.Y / scale));
      }
      foreach (PoleRecord poleRecord in st.Poles)
      {
        Point3d syncedPosition;
        Point3d? synced = poleRecord.Synced;
        if (synced.HasValue)
        {
          syncedPosition = synced.GetValueOrDefault();
          BlockReference blockReference = (BlockReference) tr.GetObject(poleRecord.Id, OpenMode.ForWrite);
          if (blockReference.Position.DistanceTo(syncedPosition) > 1E-09)
            blockReference.Position = syncedPosition;
        }
      }
      Drawing.UpdateRouteData(tr, polyline, data => data[StringTable.Text11889()] = Drawing.VertsText(polyline));
    }

    /// <summary>
    /// Runs in its own transaction. With no orphan routes it returns false and commits nothing. A
    /// null ask counts as confirmation, and the answer is passed to every Disconnect call. The
    /// method commits, warns and returns true even when the user declined.
    /// </summary>
    private static bool DisconnectOrphans(Database db, ProjectSettings s, Func<string, bool> ask, Action<string> warn)
    {
      using (Transaction tr = db.TransactionManager.StartTransaction())
      {
        List<ObjectId> orphans = FeedChecks.OrphanRoutes(db, tr);
        if (orphans.Count == 0)
          return false;
        string names = string.Join(StringTable.GetString223(), orphans.Select(id => Drawing.ReadRoute(tr, id, s)?.LineNames ?? StringTable.GetString30()));
        bool confirmed = ask == null || ask(StringTable.Text14417() + names + StringTable.Text14418());
        foreach (ObjectId notionRouteId in orphans)
          FeedChecks.Disconnect(db, tr, notionRouteId, s, confirmed);
        tr.Commit();
        warn?.Invoke(StringTable.Text2630() + names + StringTable.Text14419());
        return true;
      }
    }

    /// <summary>
    /// Returns false at once when no scale is set. Three guarded steps run first, each in its own
    /// transaction. All later steps share tr and go through LayerGuard with the risky flag, and
    /// changed collects whether any step altered the drawing. Labels are synced only when something
    /// changed.
    /// </summary>
    public static bool SyncAll(Database db, ProjectSettings s, Func<string, bool> ask, Action<string> reject, Action<string> warn)
    {
      LabelsSynced = false;
      if (!s.MetersPerUnit.HasValue)
        return false;
      using (TraceLog.MeasureScope(StringTable.Text14420()))
      {
        // Computed once; every guarded step below receives it.
        bool risky = LayerGuard.HasLockedLayers(db);
        bool changed;
        using (TraceLog.MeasureScope(StringTable.Text14421()))
          changed = RunGuarded(StringTable.Text14421(), () => Drawing.RefreshPoleSymbolsOnce(db, s) > 0);
        using (TraceLog.MeasureScope(StringTable.Text14422()))
          changed |= changed | RunGuarded(StringTable.Text14423(), () => DisconnectOrphans(db, s, ask, warn));
        using (TraceLog.MeasureScope(StringTable.Text14424()))
          changed |= changed | RunGuarded(StringTable.Text14424(), () => RouteCuts.Handle(db, s, ask, reject ?? warn));
        Transaction tr = db.TransactionManager.StartTransaction();
        try
        {
          void RunStep(string title, Action<Transaction> step) => LayerGuard.TryRunTransaction(tr, risky, title, step);

          using (TraceLog.MeasureScope(StringTable.Text14425()))
            RunStep(StringTable.Text14425(), tr => SymbolEdits.HideErasedEntities(db, tr));
          using (TraceLog.MeasureScope(StringTable.Text14426()))
            RunStep(StringTable.Text14426(), tr => changed |= SymbolGrips.Apply(db, tr, s));
          using (TraceLog.MeasureScope(StringTable.Text14427()))
            RunStep(StringTable.Text14427(), tr => States.ApplyLinetypes(db, tr, s));
          // Removes zero-length segments route by route. When any are removed, the struts at the
          // route ends are set again and the count is reported.
          foreach (ObjectId routeId in Drawing.AllRoutes(db, tr))
          {
            LayerGuard.TryRunTransaction(tr, risky, () => StringTable.Text7393() + Drawing.LineTitle(db, tr, routeId, s, out _, 0) + StringTable.Text18576(), tr =>
            {
              int zero = Drawing.DropZeroSegments(tr, routeId, s);
              if (zero > 0)
              {
                changed = true;
                Drawing.SeriesStrutsAtEnds(db, tr, routeId, s);
                warn?.Invoke(StringTable.Text11940() + Drawing.LineTitle(db, tr, routeId, s, out _, 0) + StringTable.Text18577() + zero + StringTable.Text18578());
              }
            });
          }
          RunStep(StringTable.Text14428(), tr =>
          {
            List<string> rearList = Network.DropCableFedHeads(db, tr, s);
            if (rearList == null || rearList.Count <= 0)
              return;
            changed = true;
            warn?.Invoke(string.Join(StringTable.GetString63(), rearList.Select(note => StringTable.Text2241() + note)) + StringTable.GetString203());
          });
          IDisposable editScope = TraceLog.MeasureScope(StringTable.Text14429());
          List<PoleRecord> poles = null;
          HashSet<ObjectId> routes = null;
          Dictionary<ObjectId, List<ObjectId>> heads;
          // Parents come first, so a child route is analyzed after its parent's poles have moved.
          // The pole and route lists are read lazily and shared across routes. They are dropped
          // after any route that needs work, so the next route reads the drawing as Apply or
          // Revert left it.
          foreach (ObjectId routeId in Ordered(db, tr, out heads))
          {
            string Title() => StringTable.Text7393() + Drawing.LineTitle(db, tr, routeId, s, out _, 0) + StringTable.Text18579();

            if (poles == null)
              poles = Drawing.ReadPoles(db, tr, null);
            if (routes == null)
              routes = new HashSet<ObjectId>(Drawing.AllRoutes(db, tr));
            RouteState st = Analyze(db, tr, s, routeId, heads, poles, routes);
            if (st != null && NeedsWork(st))
            {
              poles = null;
              routes = null;
            }
            if (st != null && NeedsWork(st))
            {
              Core.Placement.EditPlan plan = st.Plan;
              // A rejected plan is reverted and reported only when the revert step succeeded, but
              // changed is set either way.
              if (plan.Rejection != null)
              {
                if (LayerGuard.TryRunTransaction(tr, risky, Title, t => Revert(db, t, s, st)))
                  reject?.Invoke(plan.Rejection + StringTable.Text14430());
                changed = true;
              }
              else
              {
                // With type changes and an ask callback, one question lists the type changes and
                // warnings; declining reverts the route and moves on. In every other case warnings
                // are only shown, and only when the plan changes something.
                if (plan.TypeChanges.Count > 0 && ask != null)
                {
                  StringBuilder question = new StringBuilder(StringTable.Text14431());
                  foreach (string typeChange in plan.TypeChanges)
                    question.AppendLine(StringTable.Text2241() + typeChange);
                  foreach (string warning in plan.Warnings)
                    question.AppendLine(StringTable.Text2241() + warning);
                  question.Append(StringTable.Text14432());
                  if (!ask(question.ToString()))
                  {
                    LayerGuard.TryRunTransaction(tr, risky, Title, t => Revert(db, t, s, st));
                    changed = true;
                    continue;
                  }
                }
                else if (plan.Warnings.Count > 0 && plan.AnyChange)
                  warn?.Invoke(string.Join(StringTable.GetString63(), plan.Warnings.Select(warning => StringTable.Text2241() + warning)));
                LayerGuard.TryRunTransaction(tr, risky, Title, t => Apply(db, t, s, st));
                changed = true;
              }
            }
          }
          editScope.Dispose();
          RunStep(StringTable.Text14433(), tr =>
          {
            List<string> offList = Network.UnbranchServiceHeads(db, tr, s);
            if (offList == null || offList.Count <= 0)
              return;
            changed = true;
            warn?.Invoke(string.Join(StringTable.GetString63(), offList.Select(note => StringTable.Text2241() + note)) + StringTable.GetString203());
          });
          RunStep(StringTable.Text14434(), tr =>
          {
            List<string> crossList = Network.CrossingHeads(db, tr, s);
            if (crossList == null || crossList.Count <= 0)
              return;
            changed = true;
            warn?.Invoke(string.Join(StringTable.GetString63(), crossList.Select(note => StringTable.Text2241() + note)) + StringTable.GetString203());
          });
          // The pole cache spans the remaining steps and is disposed after the commit; the finally
          // block covers early exits.
          IDisposable poleCache = Drawing.BeginPoleCache();
          try
          {
            List<string> phased = new List<string>();
            using (TraceLog.MeasureScope(StringTable.Text14435()))
              RunStep(StringTable.Text14436(), tr => phased = DistributionBoard.SyncPhases(db, tr, s));
            if (phased.Count > 0)
            {
              changed = true;
              warn?.Invoke(StringTable.Text14437() + string.Join(StringTable.GetString63(), phased.Select(note => StringTable.Text2241() + note)));
            }
            // Labels.Sync runs directly in tr rather than through RunStep, and only when an
            // earlier step reported a change.
            if (changed)
            {
              using (TraceLog.MeasureScope(StringTable.Text7370()))
              {
                Labels.Sync(db, tr, s);
                LabelsSynced = true;
              }
            }
            using (TraceLog.MeasureScope(StringTable.Text14438()))
              RunStep(StringTable.Text14438(), tr =>
              {
                if (Drawing.RefreshSpanLabelsOnce(db, tr, s) <= 0)
                  return;
                changed = true;
              });
            using (TraceLog.MeasureScope(StringTable.Text14439()))
              DistributionBoard.SyncLines(db, tr, s);
            using (TraceLog.MeasureScope(StringTable.Text11755()))
              RunStep(StringTable.Text14440(), tr => Grounding.SyncSymbols(db, tr, s));
            using (TraceLog.MeasureScope(StringTable.Text14441()))
              RunStep(StringTable.Text14442(), tr => LockMarks.Sync(db, tr, s));
            using (TraceLog.MeasureScope(StringTable.Text14443()))
              RunStep(StringTable.Text14444(), tr => States.Sweep(db, tr));
            using (TraceLog.MeasureScope(StringTable.Text9407()))
              RunStep(StringTable.Text14444(), tr => States.MarksByLayer(db, tr));
            RunStep(StringTable.Text14445(), tr =>
            {
              if (GroundDevice.Sync(db, tr, s) <= 0)
                return;
              App.Message(StringTable.Text18575());
            });
            using (TraceLog.MeasureScope(StringTable.Text12282()))
              RunStep(StringTable.Text14446(), tr => Lighting.SyncSymbols(db, tr, s));
            // The only commit of the shared transaction. If an exception escapes before it, the
            // outer finally disposes tr uncommitted and the edits in it are discarded.
            using (TraceLog.MeasureScope(StringTable.Text14447()))
              tr.Commit();
            poleCache.Dispose();
            // House labels are fitted after the commit, outside any transaction here, under the
            // locked-layer guard; its result is ignored.
            using (TraceLog.MeasureScope(StringTable.Text14448()))
              RunGuarded(StringTable.Text14449(), () =>
              {
                HouseLabels.FitNew(db);
                return false;
              });
            // Notes collected by several modules during the run are shown through warn after the
            // commit.
            List<string> houseNotes = HouseLabels.TakeNotes();
            if (houseNotes != null && houseNotes.Count > 0)
              warn?.Invoke(string.Join(StringTable.GetString63(), houseNotes.Select(note => StringTable.Text2241() + note)) + StringTable.GetString203());
            List<string> spanNotes = Drawing.TakeSpanLabelNotes();
            if (spanNotes != null && spanNotes.Count > 0)
              warn?.Invoke(string.Join(StringTable.GetString63(), spanNotes.Select(note => StringTable.Text2241() + note)) + StringTable.GetString203());
            List<string> notes = SymbolEdits.TakeNotes();
            if (notes != null && notes.Count > 0)
              warn?.Invoke(StringTable.Text2789() + string.Join(StringTable.Text525(), notes) + StringTable.GetString203());
            List<string> ownLookNotes = Drawing.TakeOwnLookNotes();
            if (ownLookNotes != null && ownLookNotes.Count > 0)
              warn?.Invoke(StringTable.Text2789() + string.Join(StringTable.Text525(), ownLookNotes) + StringTable.GetString203());
            return changed;
          }
          finally
          {
            poleCache?.Dispose();
          }
        }
        finally
        {
          tr?.Dispose();
        }
      }
    }

    /// <summary>
    /// Runs a step and returns its result. A locked-layer exception records the step as skipped and
    /// yields false, while any other exception propagates to the caller.
    /// </summary>
    internal static bool RunGuarded(string step, Func<bool> action)
    {
      try
      {
        return action();
      }
      catch (Exception ex) when (LayerGuard.IsLockedException(ex))
      {
        LayerGuard.AddSkipped(step);
        return false;
      }
    }
  }
}
