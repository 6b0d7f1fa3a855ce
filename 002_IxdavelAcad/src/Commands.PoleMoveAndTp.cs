/*
 * Implements AutoCAD commands for a route polyline with poles and for TP records: span
 * dimensioning, dragging a pole along its route, inserting a route vertex under a pole, and
 * placing, picking and editing TPs. Each public command passes a label and a private worker to
 * ErrorLog.Run. Workers load ProjectSettings from the drawing, let the user pick or drag, and then
 * write the changes in a transaction. Placing a TP runs CableLayout.Sync in the insert
 * transaction. Editing a TP goes through ValidateAndSaveTp, which lists the TP's exits, shows
 * TpWindow outside console mode and saves through SaveTpAndSection.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad {
  public partial class Commands {
    /// <summary>
    /// The transaction stays open across the SpanDimJig drag, so the polyline and segments read
    /// before the drag are still valid when DrawSpanDimensions uses jig.SignedOffset. A label
    /// formatter is passed only when settings.SpanLabels is on; otherwise the jig gets null.
    /// </summary>
    void DimensionSpan() {
      var dim = new DimContext();
      var (doc, ed, db) = (Doc, Doc.Editor, Doc.Database);
      ProjectSettings settings = dim.Settings = ProjectSettings.Load(db);
      if (!CheckSettingsComplete(settings)) return;
      ObjectId plId = PickRouteId(ed, db, settings);
      if (plId.IsNull) return;
      using var tr = db.TransactionManager.StartTransaction();
      var segs = Drawing.SpanSegments(db, tr, plId, settings);
      // With no segments the transaction is disposed without a commit, so nothing is written.
      if (segs.Count == 0) { Report(StringTable.VR()); return; }
      var pl = (Polyline)tr.GetObject(plId, OpenMode.ForRead);
      var jig = new SpanDimJig(pl, segs, settings.SpanLabels ? new Func<double, string>(dim.FormatSpanLength) : null,
        settings.ToUnits(settings.TextHeightM), Drawing.SpanLabelOffset(settings, AcadTools.PolylineMath.MaxWidth(pl)));
      if (ed.Drag(jig).Status != PromptStatus.OK) return;
      // RunKey is set on the same context object whose IsMatchingRunLabel is handed to Unhide on
      // the next line, and Unhide runs before the new dimensions are drawn.
      dim.RunKey = plId.Handle.ToString();
      SymbolEdits.Unhide(db, tr, dim.IsMatchingRunLabel);
      var made = Drawing.DrawSpanDimensions(db, tr, plId, settings, jig.SignedOffset);
      tr.Commit();
      App.Message(settings.SpanLabels ? $"{StringTable.VS()}{made}{StringTable.Vs()}" : $"{StringTable.Vr()}{made}{StringTable.GetString203()}");
      // Notes are taken after the commit and reported only when there is at least one. Each note
      // is mapped through PrefixVcE before joining.
      var notes = Drawing.TakeSpanLabelNotes();
      if (notes != null && notes.Count > 0)
        Report(string.Join(StringTable.GetString63(), notes.Select(DelegateCache.Instance.PrefixVcE)) + StringTable.GetString203());
    }

    [CommandMethod("NZ_PEREDVINUT", CommandFlags.UsePickSet)]
    public void MovePole() => ErrorLog.Run(StringTable.VT(), RelocatePole);

    /// <summary>
    /// A first transaction reads the route and builds the jig. The drag then runs with no
    /// transaction open. A second transaction writes the new position, and Topology.SyncAll runs
    /// last.
    /// </summary>
    void RelocatePole() {
      var context = new MoveContext();
      var (doc, ed, db) = (Doc, Doc.Editor, Doc.Database);
      ProjectSettings settings = ProjectSettings.Load(db);
      if (!CheckSettingsComplete(settings)) return;
      EnsureLabelBlock(db);
      context.pole = PickPole(doc, StringTable.Vt());
      if (context.pole == null) return;
      bool forceMove = false;
      // In console mode no prompt is shown and forceMove stays false, so a locked pole is moved
      // without releasing its lock. Dismissing the choice cancels the command.
      if (context.pole.PlaceLocked && !App.IsConsole) {
        int? yn = ChooseOption(StringTable.VU(), StringTable.qr() + context.pole.Number + StringTable.Vu(),
          StringTable.Sd(), new List<(string Label, int Tag)> {
            (StringTable.VV(), 0), (StringTable.Vv(), 1) }, null);  // 0 = No, 1 = Yes
        if (!yn.HasValue) return;
        forceMove = yn.GetValueOrDefault() == 1;
      }
      MovePoleJig jig;
      PoleWeights weights = default;
      List<Core.Placement.Pt> verts;
      Core.Placement.Pt tgt;
      int insAfter;
      Core.Reference.SupportInfo relInfo = default!;
      double? gPrev, gNext;
      (int, double, double) nearest = default;
      using (var tr = db.TransactionManager.StartTransaction()) {
        var plId2 = FindRouteForPole(db, tr, context.pole, settings);
        if (plId2.IsNull) { Report(StringTable.qr() + context.pole.Number + StringTable.VW()); return; }
        var pl = (Polyline)tr.GetObject(plId2, OpenMode.ForRead);
        // Coordinates in Pt are metres: drawing units times mpu. For example, with mpu 0.001 a
        // pole at X = 12000 becomes 12 m. The ! relies on CheckSettingsComplete having passed.
        weights.mpu = settings.MetersPerUnit!.Value;
        verts = Drawing.VerticesM(pl, weights.mpu);
        Point3d pt = context.pole.Position;
        tgt = new Core.Placement.Pt(pt.X * weights.mpu, pt.Y * weights.mpu);
        // The 0.2 tolerance is in metres because verts and tgt are both metric. A negative result
        // is treated as "no vertex at the pole".
        insAfter = Core.Placement.RouteEditPlanner.NearestVertex(verts, tgt, 0.2);
        // Only for the two support type codes is an off-vertex pole projected onto the route and
        // inserted as a vertex. For example, a projection onto segment 2 gives insAfter 3 and tgt
        // at index 3. For other marks insAfter stays negative and no neighbour points are added.
        if (insAfter < 0 && App.Reference.Supports.TryGetValue(context.pole.Mark, out relInfo)
          && (relInfo.TypeCode == StringTable.Vw() || relInfo.TypeCode == StringTable.VX())) {
          Core.Placement.RouteEditPlanner.Project(verts, tgt, out nearest);
          insAfter = nearest.Item1 + 1;
          verts.Insert(insAfter, tgt);
        }
        weights.Entries = Drawing.PolesOnRoute(db, tr, pl, settings);
        // bufR.before is copied before any insertion, so both lookups see the same list. The
        // right-hand point goes in first at insAfter + 1, which leaves the pole's index unchanged.
        // The left-hand point goes in at insAfter and pushes the pole one place on, hence
        // insAfter++.
        if (insAfter >= 0) {
          PointsBefore bufR = default;
          bufR.before = verts.ToList();  // old route snapshot
          if (insAfter < bufR.before.Count - 1) { var pR = context.FindNearestProjection(insAfter, false, ref weights, ref bufR); if (pR.HasValue) verts.Insert(insAfter + 1, pR.Value.Item1); }
          if (insAfter > 0) { var pL = context.FindNearestProjection(insAfter - 1, true, ref weights, ref bufR); if (pL.HasValue) { verts.Insert(insAfter, pL.Value.Item1); insAfter++; } }
        }
        // gPrev and gNext are the Item2 values of the entries on either side of the matched entry.
        // When no entry matches, me is -1 and both stay null. They are also null for the first or
        // last entry.
        int me = weights.Entries.FindIndex(context.IsOtherPole);
        gPrev = me > 0 ? weights.Entries[me - 1].Item2 : null;
        gNext = me >= 0 && me < weights.Entries.Count - 1 ? weights.Entries[me + 1].Item2 : null;
        var routeInfo = Drawing.ReadRoute(tr, plId2, settings);
        // MaxSpanFor may return null, and the jig then gets no span limit. The last argument tells
        // the jig whether the route has a source object.
        jig = new MovePoleJig(verts, insAfter, context.pole.Mark, context.pole.Position,
          settings, pl.Elevation, gPrev, gNext, Drawing.MaxSpanFor(routeInfo, settings)?.SpanM, !routeInfo.SourceId.IsNull);
        tr.Commit();
      }
      // A cancelled drag returns here, and the earlier transaction only read data.
      if (ed.Drag(jig).Status != PromptStatus.OK) return;
      using (var tr = db.TransactionManager.StartTransaction()) {
        // The pole is reopened by Id because the read transaction is already closed.
        var br2 = (BlockReference)tr.GetObject(context.pole.Id, OpenMode.ForWrite);
        br2.Position = jig.Target;
        // A locked move releases the lock — the user asked for it.
        if (forceMove) {
          var open2 = Drawing.ReadPole(tr, context.pole.Id);
          // Only one lock entry is removed. The block reference is fetched again for write inside
          // the same transaction before the record is written back.
          if (open2 != null) { open2.Locks.Remove(StringTable.Vx()); Drawing.WritePole(tr, (BlockReference)tr.GetObject(context.pole.Id, OpenMode.ForWrite), open2); }
        }
        tr.Commit();
      }
      // MoveAllowed holds the pole only while SyncAll runs. The finally block removes it even if
      // SyncAll throws. Removing an id that was never added is harmless for a HashSet-style
      // collection.
      if (context.pole.PlaceLocked && !forceMove) Topology.MoveAllowed.Add(context.pole.Id);
      try { Topology.SyncAll(db, settings, Confirm, Report, App.Message); }
      finally { Topology.MoveAllowed.Remove(context.pole.Id); }
    }

    [CommandMethod("NZ_POVOROT", CommandFlags.UsePickSet)]
    public void MakeTurn() => ErrorLog.Run(StringTable.VY(), InsertRouteVertex);

    /// <summary>
    /// Snaps the pole onto its route polyline, adds a polyline vertex at that point and moves the
    /// pole block there, all in one transaction.
    /// </summary>
    void InsertRouteVertex() {
      var turn = new TurnContext();
      var (doc, db) = (Doc, Doc.Database);
      ProjectSettings settings = ProjectSettings.Load(db);
      if (!CheckSettingsComplete(settings)) return;
      var pole = PickPole(doc, StringTable.Vy());
      if (pole == null) return;
      using var tr = db.TransactionManager.StartTransaction();
      var routeId = FindRouteForPole(db, tr, pole, settings);
      if (routeId.IsNull) {
        Report(StringTable.qr() + pole.Number + StringTable.Rl()); return;
      }
      turn.Polyline = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
      double mpu = settings.MetersPerUnit!.Value;
      // The pole's point is flattened to the polyline's elevation so GetClosestPointTo works in
      // the polyline's plane. The block keeps its own Z.
      var onLine = new Point3d(pole.Position.X, pole.Position.Y, turn.Polyline.Elevation);
      var near = turn.Polyline.GetClosestPointTo(onLine, false);
      var plN = new Core.Placement.Pt(near.X * mpu, near.Y * mpu);
      // If a vertex already lies within 0.2 m of the snapped point, the command reports and
      // returns without committing, so the polyline is unchanged.
      if (Core.Placement.RouteEditPlanner.NearestVertex(Drawing.VerticesM(turn.Polyline, mpu), plN, 0.2) >= 0) {
        Report(StringTable.qr() + pole.Number + StringTable.VZ());
        return;
      }
      // The integer part of the polyline parameter is the segment index. For example, 2.4 gives
      // segment 2, and the new vertex goes in at index 3 with bulge 0 and zero widths.
      int segment = (int)Math.Floor(turn.Polyline.GetParameterAtPoint(near));
      turn.Polyline.AddVertexAt(segment + 1, new Point2d(near.X, near.Y), 0, 0, 0);
      Drawing.UpdateRouteData(tr, turn.Polyline, turn.FillVertsText);
      var br2 = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite);
      br2.Position = new Point3d(near.X, near.Y, br2.Position.Z);
      // Position and Synced both take the new point, and RouteId links the pole to this route
      // before the record is written to the block.
      pole.Position = br2.Position;
      pole.Synced = br2.Position;
      pole.RouteId = routeId;
      Drawing.WritePole(tr, br2, pole);
      tr.Commit();
      Report(StringTable.qr() + pole.Number + StringTable.Vz());
    }

    [CommandMethod("NZ_TP")]
    public void PlaceTp() => ErrorLog.Run(StringTable.vA(), PlaceNewTp);

    /// <summary>
    /// NextTpName is called twice. The first call names the preview sign, and the name inserted is
    /// the one returned inside the insert transaction.
    /// </summary>
    void PlaceNewTp() {
      var (doc, ed, db) = (Doc, Doc.Editor, Doc.Database);
      ProjectSettings settings = ProjectSettings.Load(db);
      string name;
      using (var tr = db.TransactionManager.StartOpenCloseTransaction()) {
        name = FeedChecks.NextTpName(db, tr);
        tr.Commit();
      }
      var placed = PlaceJig.Pick(ed, StringTable.va(), PlaceJig.TpSign(settings, name));
      if (placed is null) return;
      ObjectId tpId;
      using (var tr = db.TransactionManager.StartTransaction()) {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        tpId = FeedChecks.Insert(db, tr, ms, placed.Value, FeedChecks.NextTpName(db, tr), settings, false);
        // Cable sync runs in the insert transaction so both changes commit together. Sync failures
        // are reported only after the commit.
        var klFail = CableLayout.Sync(db, tr, settings);
        tr.Commit();
        if (klFail.Count > 0)
          App.Message(string.Join(StringTable.Fc(), klFail) + StringTable.GetString203());
      }
      // Outside console mode the new TP becomes the pickfirst selection and palette 0 is shown.
      if (!App.IsConsole) { ed.SetImpliedSelection(new[] { tpId }); PaletteHost.Show(0); }
      App.Message(StringTable.vB());
    }

    [CommandMethod("NZ_TP_SVOISTVA", CommandFlags.UsePickSet)]
    public void TpProperties() => ErrorLog.Run(StringTable.vb(), ShowTpProperties);

    void ShowTpProperties() {
      var doc = Doc;
      var tp = PickTp(doc, StringTable.vC());
      if (tp != null)
        ValidateAndSaveTp(doc, tp);
    }

    /// <summary>
    /// Returns false only when the window is cancelled. In console mode the window is skipped and
    /// the TP is saved directly.
    /// </summary>
    static bool ValidateAndSaveTp(Document doc, TpRecord tp) {
      var context = new TpContext();
      context.Junction = tp;
      var db = doc.Database;
      ProjectSettings settings = ProjectSettings.Load(db);
      var exits = new List<string>();
      List<string> busLines;
      using (var tr = db.TransactionManager.StartTransaction()) {
        context.exits = new HashSet<ObjectId>();
        // Feeder exits are listed only with complete settings. Their cable ids go into
        // context.exits before the cable-layout loop filters lines with context.IsOutgoingFromTp.
        if (settings.IsComplete) {
          foreach (FeedChecks.TpLine f in FeedChecks.FeederLines(db, tr, context.Junction.Id, settings)) {
            var rec = FeedChecks.ReadFeeder(tr, f);
            if (f.Cable != null) context.exits.Add(f.Cable.Id);
            exits.Add(StringTable.vc() + f.Name + StringTable.vD() + f.Exit +
              (f.Cable != null ? StringTable.GetString53() + f.Cable.CableText(CableLayout.Reference) : StringTable.GetString30()) + StringTable.vd() +
              (rec.NominalA.HasValue
                ? StringTable.ve() + (rec.ApparatusType.Length > 0 ? rec.ApparatusType + StringTable.GetString53() : StringTable.GetString30()) + App.Num(rec.NominalA.Value, StringTable.eW()) + StringTable.vF()
                : StringTable.vE()));
          }
        }
        foreach (var kl in CableLayout.AllLines(db, tr).Where(context.IsOutgoingFromTp)) {
          exits.Add($"{StringTable.vc()}{kl.Name}{StringTable.vf()}{kl.CableText(CableLayout.Reference)}{StringTable.Fc()}" +
            (CableLayout.FeederText(kl.Feeder) is { Length: > 0 } ft ? StringTable.ve() + ft : StringTable.vE()));
        }
        busLines = FeedChecks.SecondBusLines(db, tr, context.Junction.Id, settings);
        tr.Commit();
      }
      // The transformer state is captured before the window can change it, so the save and the
      // closing note compare before and after.
      bool twoTransformers = context.Junction.Transformer2 != null;
      if (!App.IsConsole && !ShowTpWindow(context.Junction, exits, settings, busLines)) return false;
      string report = SaveTpAndSection(db, context.Junction, twoTransformers, settings);
      doc.Editor.UpdateScreen();
      App.Message(context.Junction.Name + StringTable.vG() + (context.Junction.Transformer == null ? StringTable.vg() : StringTable.GetString203()) + report);
      if (report.Length > 0 && !App.IsConsole)
        Report(context.Junction.Name + StringTable.vH() + report);
      // Shown only when a second transformer was added during this edit.
      if (!twoTransformers && context.Junction.Transformer2 != null && !App.IsConsole) {
        var second = BuildBusSplitNote(db, settings, context.Junction, true, false);
        if (second is { Length: > 0 }) App.Message(second);
      }
      return true;
    }

    /// <summary>
    /// Writes the TP. When a second transformer existed before the edit and is gone now,
    /// ToOneSection runs in the same transaction and its result is folded into the returned text.
    /// Otherwise the initial value is returned.
    /// </summary>
    internal static string SaveTpAndSection(Database db, TpRecord tp, bool hadTwoTransformers, ProjectSettings settings) {
      using var tr = db.TransactionManager.StartTransaction();
      FeedChecks.Write(db, tr, tp, settings);
      string after = StringTable.GetString30();
      if (hadTwoTransformers && tp.Transformer2 == null) {
        var also = FeedChecks.ToOneSection(db, tr, tp.Id, settings);
        after = StringTable.vh() + (also.Count > 0 ? StringTable.vI() + string.Join(StringTable.GetString223(), also) : StringTable.GetString30()) +
          (tp.Existing2.Kw > 0 || tp.Existing2.Composition.Count > 0 ? StringTable.vi() : StringTable.GetString30()) + StringTable.vJ();
      }
      tr.Commit();
      return after;
    }

    /// <summary>
    /// Modal.Show yields a nullable bool, and only true counts as confirmation.
    /// </summary>
    static bool ShowTpWindow(TpRecord tp, List<string> exits, ProjectSettings settings, List<string> busLines)
      => Modal.Show(new TpWindow(tp, exits, settings.LoadMethod, settings.Ice, busLines)) == true;

    [CommandMethod("NZ_TP_PLAN")]
    public void TpFromPlan() => ErrorLog.Run(StringTable.vj(), PlaceTpFromEntity);

    void PlaceTpFromEntity() {
      var (doc, ed, db) = (Doc, Doc.Editor, Doc.Database);
      ProjectSettings settings = ProjectSettings.Load(db);
      var res = ed.GetEntity(new PromptEntityOptions(StringTable.vK()));
      if (res.Status != PromptStatus.OK) return;
      ObjectId placed;
      TpRecord? tpNew;
      using (var tr = db.TransactionManager.StartTransaction()) {
        var existing = FeedChecks.Read(tr, res.ObjectId);
        // The commit comes before ValidateAndSaveTp, which opens its own transactions.
        if (existing != null) { tr.Commit(); ValidateAndSaveTp(doc, existing); return; }
        // An entity that already carries NzStore data is refused, and nothing is inserted.
        if (NzStore.Read(tr, tr.GetObject(res.ObjectId, OpenMode.ForRead)) != null)
          { Report(StringTable.vk()); return; }
        // The center of the picked entity is the insertion point; the pick is the fallback.
        var entity = (Entity)tr.GetObject(res.ObjectId, OpenMode.ForRead);
        Point3d at;
        // GeometricExtents can throw for some entities. The fallback converts the picked point
        // from the current UCS to world coordinates. Extents from (0,0) to (10,4) give (5,2,0).
        try {
          var ext = entity.GeometricExtents;
          at = new Point3d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2, 0);
        } catch { at = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem); }
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        placed = FeedChecks.Insert(db, tr, ms, at, FeedChecks.NextTpName(db, tr), settings, true);
        var klFail = CableLayout.Sync(db, tr, settings);
        // The new TP is read back inside the transaction so it can be opened for editing after the
        // commit.
        tpNew = FeedChecks.Read(tr, placed);
        tr.Commit();
        if (klFail.Count > 0)
          App.Message(string.Join(StringTable.Fc(), klFail) + StringTable.GetString203());
      }
      if (!App.IsConsole) ed.SetImpliedSelection(new[] { placed });
      App.Message(StringTable.vL());
      if (tpNew != null) ValidateAndSaveTp(doc, tpNew);
    }

    /// <summary>
    /// Selection order: the first TP in the pickfirst set, then the only TP in the drawing if there
    /// is exactly one, then an interactive pick. With no TPs in the drawing, a command is sent to
    /// the editor and null is returned.
    /// </summary>
    static TpRecord? PickTp(Document doc, string hint) {
      var (ed, db) = (doc.Editor, doc.Database);
      using (var pre = db.TransactionManager.StartTransaction()) {
        var sel = ed.SelectImplied();
        if (sel.Status == PromptStatus.OK)
          foreach (var id in sel.Value.GetObjectIds()) {
            var tp = FeedChecks.Read(pre, id);
            if (tp != null) return tp;
          }
        var all = FeedChecks.All(db, pre);
        pre.Commit();
        if (all.Count == 1) return all[0];
        if (all.Count == 0) {
          SendCommandToEditor(StringTable.vl(), StringTable.vM(), StringTable.vA());
          return null;
        }
      }
      var res = ed.GetEntity(new PromptEntityOptions(hint));
      if (res.Status != PromptStatus.OK) return null;
      using var tr = db.TransactionManager.StartTransaction();
      var got = FeedChecks.Read(tr, res.ObjectId);
      tr.Commit();
      // A picked entity that is not a TP is reported and yields null.
      if (got == null) Report(StringTable.vm());
      return got;
    }

    [CommandMethod("NZ_LINIA_TP", CommandFlags.UsePickSet)]
    public void DrawLineFromTp() => ErrorLog.Run(StringTable.Sw(), RunConnectionWizard);
  }
}
