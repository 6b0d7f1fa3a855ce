/*
 * Handles two editing commands and the helpers around them. ShowTpLines finds a station, shows its
 * lines in a modal window and writes the edited rows back. It keeps unsaved window state per
 * database as a draft, keyed by the station handle. Turn removal works in two passes over
 * ComputeTurnRemoval: a preview in a transaction that is aborted, then an apply in a transaction
 * that is committed, followed by a topology sync. DescribeIdList and DeserializePoles store a pole
 * selection as paged strings in a dictionary and read it back; the table builders use that
 * dictionary to decide which poles to include.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The station is chosen in this order. First comes a station in the implied selection. Next is
    /// a station whose picked lines include the first selected line that PoleLayout.IsLine rejects.
    /// Then comes the only station in the drawing. Last, the user is prompted.
    /// </summary>
    private void ShowTpLines()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s))
        {
            return;
        }
        ObjectId id = ObjectId.Null;
        ObjectId lineId = ObjectId.Null;
        PromptSelectionResult ss = ed.SelectImplied();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            if (ss.Status == PromptStatus.OK)
            {
                foreach (ObjectId oid in ss.Value.GetObjectIds())
                {
                    TpRecord t = FeedChecks.Read(tr, oid);
                    if (t != null)
                    {
                        id = t.Id;
                        break;
                    }
                    // Only the first qualifying line is remembered, and a station anywhere in the
                    // selection still wins, because the loop breaks as soon as one is read.
                    if (lineId.IsNull)
                    {
                        KlLineRecord l = CableLayout.ReadLine(tr, oid);
                        if (l != null && !PoleLayout.IsLine(l))
                        {
                            lineId = oid;
                        }
                    }
                }
            }
            if (id.IsNull && !lineId.IsNull)
            {
                // Each station's PickLines result is computed until one contains the selected
                // line, so the first matching station in FeedChecks.All order is used.
                foreach (TpRecord t in FeedChecks.All(db, tr))
                {
                    if (CableLayout.PickLines(db, tr, s, t.Id).Any(l => l.Id == lineId))
                    {
                        id = t.Id;
                        break;
                    }
                }
            }
            // With zero or several stations this fallback chooses nothing and the prompt below
            // decides.
            if (id.IsNull)
            {
                List<TpRecord> stations = FeedChecks.All(db, tr).ToList();
                if (stations != null && stations.Count == 1)
                {
                    id = stations[0].Id;
                }
            }
            tr.Commit();
        }
        if (id.IsNull)
        {
            // The prompt runs outside any transaction; a null result (cancelled pick) ends the
            // command without output.
            TpRecord t = PickTp(doc, StringTable.TpPickPrompt());
            if (t == null)
            {
                return;
            }
            id = t.Id;
        }
        string tpName;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            tpName = FeedChecks.Read(tr, id).Name;
            tr.Commit();
        }
        List<CableLayout.TpLineRow> rows = CableLayout.TpLines(db, s, id);
        if (rows.Count == 0)
        {
            Report(StringTable.NoLinesPrefix() + tpName + StringTable.NoLinesSuffix());
            return;
        }
        // Drafts live per database and are keyed by the station handle. A draft is removed as soon
        // as it is found, so it is used at most once, whether or not it still fits.
        Dictionary<string, (List<CableLayout.TpLineRow>, List<string>)> drafts = Commands.TpLinesDraft.GetOrCreateValue(db);
        string key = CableLayout.HandleOf(id);
        List<string> checks = new List<string>();
        if (drafts.TryGetValue(key, out (List<CableLayout.TpLineRow>, List<string>) draft))
        {
            drafts.Remove(key);
            // The draft is reused only if it has the same row count and contains every current
            // key. For example, current keys A,B,C with draft A,B,C restores the draft rows and
            // checked keys and re-evaluates them. A draft of A,B,D is dropped and the fresh rows
            // are kept.
            if (draft.Item1.Count == rows.Count && rows.All(r => draft.Item1.Any(x => x.Key == r.Key)))
            {
                rows = draft.Item1;
                checks = draft.Item2;
                CableLayout.EvalTpRows(db, s, rows, rows);
            }
        }
        var rf = CableLayout.Reference;
        // Section choices are the distinct marks of reference cables that have electrical data.
        List<string> sections = rf.Cables.Where(c => c.HasElectrical).Select(c => c.Mark).Distinct().ToList();
        bool write;
        // Console mode shows no window and leaves write false, so the command returns without
        // writing anything.
        if (App.IsConsole)
        {
            write = false;
        }
        else
        {
            // MassPickContext carries the database, settings, station and rows; its EvaluateRows
            // and ApplyMassPick are handed to the window as callbacks that work on the same rows
            // list.
            MassPickContext pick = new MassPickContext { Database = db, Settings = s, TransformerId = id, Reference = rf, rows = rows };
            Ixdavel.Acad.Ui.TpLinesWindow window = new Ixdavel.Acad.Ui.TpLinesWindow(sections, pick.CableAmpacityChoices, NetCalc.Reference.Breakers, rows, pick.EvaluateRows, pick.ApplyMassPick, NetCalc.Reference.StandardRatingsA,
                NetCalc.Reference.InstantOptions);
            bool? ok = Modal.Show(window);
            write = ok == true;
            // A non-empty ShowKey means the user asked to see a line in the drawing. The rows and
            // checked keys are saved as a draft so the next run restores them, and the command
            // returns without writing, whatever the dialog result.
            if (window.ShowKey.Length > 0)
            {
                drafts[key] = (rows, window.CheckedKeys.ToList());
                HighlightEntity(ed, db, CableLayout.HandleToId(db, window.ShowKey));
                Report(StringTable.ShowLinePrefix() + rows.First(r => r.Key == window.ShowKey).Name + StringTable.ShowLineSuffix());
                return;
            }
        }
        if (!write)
        {
            return;
        }
        (HashSet<string> done, List<string> gaps) = CableLayout.WriteTpRows(db, rows);
        SyncDrawingLayers(db, s);
        int made = KlSection.RebuildFor(db, s, done);
        Report(StringTable.TpSummaryStart() + tpName + StringTable.TpSummaryGaps() + gaps.Count + StringTable.TpSummaryGapList() + string.Join(StringTable.GetString63(), gaps) + StringTable.TpSummaryRebuild() + (made <= 0 ? StringTable.GetString30() : StringTable.TpSummaryRebuilt() + made) + StringTable.TpSummaryEnd());
    }

    /// <summary>
    /// Zooms to the entity's extents and makes it the implied selection. A null id does nothing,
    /// and any exception is logged instead of being thrown to the command.
    /// </summary>
    private static void HighlightEntity(Editor ed, Database db, ObjectId lineId)
    {
        if (lineId.IsNull)
        {
            return;
        }
        try
        {
            Extents3d e;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Extents are read in a short transaction that is committed before zooming, so no
                // transaction is open during the view change.
                e = ((Entity)tr.GetObject(lineId, OpenMode.ForRead)).GeometricExtents;
                tr.Commit();
            }
            ZoomToExtents(ed, e);
            ed.SetImpliedSelection(new ObjectId[] { lineId });
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.HighlightErrorTitle(), StringTable.HighlightErrorDetail());
        }
    }

    [CommandMethod("NZ_POVOROT_UBRAT", CommandFlags.UsePickSet)]
    public void RemoveTurn()
    {
        // The core runs through ErrorLog.Run under the removal title.
        ErrorLog.Run(StringTable.RemoveTurnTitle(), RemoveTurnCore);
    }

    private void RemoveTurnCore()
    {
        Document doc = Doc;
        Database db = doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s))
        {
            return;
        }
        EnsureLabelBlock(db);
        PoleRecord p = PickPole(doc, StringTable.PickTurnPolePrompt());
        if (p == null)
        {
            return;
        }
        // The preview changes nothing in the drawing, so a refusal can be reported and the
        // question text shown before anything is touched.
        CableCheckResult result = PreviewTurnRemoval(db, s, p.Id);
        if (result.Refusal != null)
        {
            Report(result.Refusal);
            return;
        }
        // A null choice, from a closed dialog, counts as 0 and cancels. In console mode no
        // question is asked and the removal is applied directly.
        if (!App.IsConsole && (ChooseOption(StringTable.RemoveTurnCaption(), result.Question, StringTable.ApplyButton(), new List<(string, int)>
    {
      (StringTable.RemoveTurnCaption(), 1),
      (StringTable.CancelOption(), 0)
    }, null) ?? 0) == 0)
        {
            return;
        }
        Report(ApplyTurnRemoval(db, s, p.Id));
    }

    /// <summary>
    /// ComputeTurnRemoval edits the route and the pole even in preview mode, and the abort discards
    /// those edits, so only the result's text and numbers survive.
    /// </summary>
    internal static CableCheckResult PreviewTurnRemoval(Database db, ProjectSettings s, ObjectId poleId)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        CableCheckResult result = ComputeTurnRemoval(db, tr, s, poleId, false);
        tr.Abort();
        return result;
    }

    /// <summary>
    /// Runs the computation again for real. A refusal aborts, which undoes any vertex removal or
    /// pole move already made; only after a commit is the whole topology synced.
    /// </summary>
    internal static string ApplyTurnRemoval(Database db, ProjectSettings s, ObjectId poleId)
    {
        string poleNumber;
        CableCheckResult result;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The number is read before the pole is edited, with a fallback text if the pole
            // cannot be read.
            poleNumber = Drawing.ReadPole(tr, poleId)?.Number ?? StringTable.GetString30();
            result = ComputeTurnRemoval(db, tr, s, poleId, true);
            if (result.Refusal != null)
            {
                tr.Abort();
                return result.Refusal;
            }
            tr.Commit();
        }
        Topology.SyncAll(db, s, DelegateCache.Instance.AcceptAnyName, Report, App.Message);
        List<string> msg = new List<string>();
        msg.Add(StringTable.TurnPolePrefix() + poleNumber + StringTable.TurnRemovedShift() + App.Num(result.ShiftM, StringTable.ShiftFormat()) + StringTable.MetersSuffix());
        // parts and msg are the same list, so the change lines follow the header line.
        List<string> parts = msg;
        parts.AddRange(result.Changes);
        if (result.Warnings.Count > 0)
        {
            parts.Add(StringTable.WarningsPrefix() + string.Join(StringTable.GetString53(), result.Warnings));
        }
        parts.Add(StringTable.RouteSyncedNote());
        return string.Join(StringTable.GetString63(), parts);
    }

    /// <summary>
    /// Refusals up to the branch check return before anything is written. The later refusals, for a
    /// route not analyzed or a rejected plan, come after the vertex has been removed and the pole
    /// moved, so the caller's abort is what reverts them.
    /// </summary>
    private static CableCheckResult ComputeTurnRemoval(Database db, Transaction tr, ProjectSettings s, ObjectId poleId, bool apply)
    {
        CableCheckResult result = new CableCheckResult();
        // Geometry is worked in meters. Route vertices and the pole position are scaled by mpu,
        // which defaults to 1.0 when the settings have no value.
        double mpu = s.MetersPerUnit ?? 1.0;
        PoleRecord pole = Drawing.ReadPole(tr, poleId);
        if (pole == null)
        {
            result.Refusal = StringTable.PoleNotRead();
            return result;
        }
        ObjectId routeId = FindRouteForPole(db, tr, pole, s);
        if (routeId.IsNull)
        {
            result.Refusal = StringTable.PolePrefix() + pole.Number + StringTable.NotOnRouteSuffix();
            return result;
        }
        List<Pt> verts = Drawing.VerticesM((Polyline)tr.GetObject(routeId, OpenMode.ForRead), mpu);
        Pt p = new Pt(pole.Position.X * mpu, pole.Position.Y * mpu);
        // The tolerance 0.2 is given in the same meter units as verts; a negative result means the
        // pole sits on no vertex.
        int vi = RouteEditPlanner.NearestVertex(verts, p, 0.2);
        if (vi < 0)
        {
            result.Refusal = StringTable.PolePrefix() + pole.Number + StringTable.NotOnVertexSuffix();
            return result;
        }
        // End vertices cannot be removed; on a three-vertex route only index 1 is eligible.
        if (vi == 0 || vi == verts.Count - 1)
        {
            result.Refusal = StringTable.PolePrefix() + pole.Number + StringTable.RouteEndSuffix();
            return result;
        }
        RouteInfo ri = Drawing.ReadRoute(tr, routeId, s);
        // On a route with a source, the vertex at index 1 closes the first span from the source
        // and is refused.
        if (vi == 1 && ri != null && !ri.SourceId.IsNull)
        {
            result.Refusal = StringTable.PolePrefix() + pole.Number + StringTable.SourceSpanSuffix();
            return result;
        }
        // Removal is refused if any other route starts at this pole.
        foreach (ObjectId rid in Drawing.AllRoutes(db, tr))
        {
            if (rid != routeId && Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(rid, OpenMode.ForRead)) == poleId)
            {
                result.Refusal = StringTable.BranchPolePrefix() + pole.Number + StringTable.BranchStartSuffix();
                return result;
            }
        }
        Pt a = verts[vi - 1];
        Pt after = verts[vi + 1];
        result.AngleDeg = RoutePlacer.TurnAngleDeg(a, verts[vi], after);
        (int, double, double) segHit = default;
        // The vertex is projected onto the chord from its previous vertex to its next one. For
        // example, with a=(0,0), vertex=(5,1) and after=(10,0), the projection is (5,0) and ShiftM
        // is 1 m.
        Pt pt = RouteEditPlanner.Project(new List<Pt> { a, after }, verts[vi], out segHit);
        result.ShiftM = pt.DistanceTo(verts[vi]);
        string oldMark = pole.Mark;
        // A known mark is swapped for the plain support with the same circuits and post code. If
        // no plain support exists, or the mark is unknown, the mark stays and a warning is added.
        if (App.Reference.Supports.TryGetValue(pole.Mark, out SupportInfo sup))
        {
            SupportInfo plain = App.Reference.FindSupport(StringTable.PlainSupportKind(), sup.Circuits, sup.PostCode);
            if (plain == null)
            {
                result.Warnings.Add(StringTable.PolePrefix() + pole.Number + StringTable.NoPlainSupportMid() + pole.Mark + StringTable.NoPlainSupportSuffix());
            }
            else
            {
                pole.Mark = plain.Mark;
            }
        }
        else
        {
            result.Warnings.Add(StringTable.PolePrefix() + pole.Number + StringTable.UnknownMarkMid() + pole.Mark + StringTable.UnknownMarkSuffix());
        }
        // lockWas is true only when a turn lock was present and removed.
        bool lockWas = pole.Locks.Remove(StringTable.TurnLockName());
        Polyline pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        pl.RemoveVertexAt(vi);
        BlockReference br = (BlockReference)tr.GetObject(poleId, OpenMode.ForWrite);
        // Meters are converted back to drawing units by dividing by mpu while keeping the block's
        // Z; with mpu 0.5, a point at 10 m goes to 20 units.
        Point3d backTo = new Point3d(pt.X / mpu, pt.Y / mpu, br.Position.Z);
        br.Position = backTo;
        pole.Position = backTo;
        pole.Synced = backTo;
        pole.RouteId = routeId;
        Drawing.UpdatePole(db, tr, pole, s);
        // The route is analyzed again after the edit, and the state for this route alone is taken
        // from the full analysis.
        Topology.RouteState ro = (from x in Topology.AnalyzeAll(db, tr, s) where x.RouteId == routeId select x).FirstOrDefault();
        if (ro == null)
        {
            result.Refusal = StringTable.RouteNotAnalyzed();
            return result;
        }
        if (ro.Plan.Rejection != null)
        {
            result.Refusal = StringTable.TurnPolePrefix() + pole.Number + StringTable.RejectedMid() + ro.Plan.Rejection;
            return result;
        }
        if (oldMark != pole.Mark)
        {
            result.Changes.Add(StringTable.PolePrefix() + pole.Number + StringTable.MarkChangeMid() + oldMark + StringTable.MarkChangeArrow() + pole.Mark + StringTable.MarkChangeSuffix() + (lockWas ? StringTable.LockRemovedNote() : StringTable.GetString203()));
        }
        else if (lockWas)
        {
            result.Changes.Add(StringTable.PolePrefix() + pole.Number + StringTable.LockRemovedSuffix());
        }
        result.Changes.AddRange(ro.Plan.TypeChanges);
        result.Warnings.AddRange(ro.Plan.Warnings);
        if (pole.PlaceLocked)
        {
            result.Warnings.Add(StringTable.PolePrefix() + pole.Number + StringTable.PlaceLockedSuffix());
        }
        // Only the apply pass writes the topology plan; preview and apply build the same result
        // text.
        if (apply)
        {
            Topology.Apply(db, tr, s, ro);
        }
        // The question text holds the old mark and angle, then the shift, then the changes and
        // warnings as blank-line-separated blocks, and ends with the apply question.
        List<string> res = new List<string>();
        res.Add(StringTable.PolePrefix() + pole.Number + StringTable.Text710() + oldMark + StringTable.TurnAngleMid() + App.Num(result.AngleDeg, StringTable.AngleFormat()) + StringTable.TurnAngleSuffix());
        res.Add(StringTable.ShiftPrefix() + App.Num(result.ShiftM, StringTable.ShiftFormat()) + StringTable.ShiftSuffix());
        List<string> text = res;
        if (result.Changes.Count > 0)
        {
            text.Add(StringTable.GetString30());
            text.Add(StringTable.ChangesHeader());
            text.AddRange(result.Changes.Select(DelegateCache.Instance.PrefixName));
        }
        if (result.Warnings.Count > 0)
        {
            text.Add(StringTable.GetString30());
            text.Add(StringTable.WarningsHeader());
            text.AddRange(result.Warnings.Select(DelegateCache.Instance.PrefixLabel));
        }
        text.Add(StringTable.GetString30());
        text.Add(StringTable.ApplyQuestion());
        result.Question = string.Join(StringTable.GetString63(), text);
        return result;
    }

    /// <summary>
    /// Cuts the name at the first '#', so "A12#3" becomes "A12"; a name without '#' is returned
    /// unchanged.
    /// </summary>
    internal static string StripHashSuffix(string n)
    {
        int k = n.IndexOf('#');
        if (k >= 0)
        {
            return n.Substring(0, k);
        }
        return n;
    }

    /// <summary>
    /// A null list stores only the all-poles mode. Otherwise, handles are stored in pages of 150
    /// under the page key plus an index: 320 poles give pages 0, 1 and 2 holding 150, 150 and 20
    /// handles. An empty list stores the chosen mode with no pages.
    /// </summary>
    internal static Dictionary<string, string> DescribeIdList(List<PoleRecord> chosen)
    {
        Dictionary<string, string> m = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.PoleModeKey()] = chosen == null ? StringTable.PoleModeAll() : StringTable.PoleModeChosen()
        };
        if (chosen == null)
        {
            return m;
        }
        List<string> ids = chosen.Select(p => p.Handle).ToList();
        int pages = 0;
        for (int i = 0; i < ids.Count; i += 150)
        {
            m[StringTable.PolePageKey() + (pages++)] = string.Join(StringTable.GetString149(), ids.Skip(i).Take(150));
        }
        return m;
    }

    internal static List<PoleRecord> DeserializePoles(Database db, Transaction tr, Dictionary<string, string> m)
    {
        // Any mode other than chosen, including a missing key, reads every pole.
        if (m.GetValueOrDefault(StringTable.PoleModeKey()) != StringTable.PoleModeChosen())
        {
            return Drawing.ReadPoles(db, tr);
        }
        List<ObjectId> ids = new List<ObjectId>();
        int pages = 0;
        // Pages are read from index 0 until the first missing index, so a gap in the numbering
        // hides all later pages.
        while (m.TryGetValue(StringTable.PolePageKey() + (pages++), out string join))
        {
            // Page text is split on commas with empty entries dropped; handles that do not
            // resolve, or that point to erased objects, are skipped.
            foreach (string part in join.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ObjectId oid = CableLayout.HandleToId(db, part);
                if (!oid.IsNull && !oid.IsErased)
                {
                    ids.Add(oid);
                }
            }
        }
        return Drawing.ReadPoles(db, tr, ids);
    }

    private static string DescribeChunkState(Dictionary<string, string> m)
    {
        if (!(m.GetValueOrDefault(StringTable.PoleModeKey()) == StringTable.PoleModeChosen()))
        {
            return StringTable.AllPolesName();
        }
        return StringTable.ChosenPolesName();
    }

    private static DocTable BuildSpecTable(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> m)
    {
        List<PoleRecord> poles;
        // Outside chosen mode, all poles are read only when the drawing has routes or poles;
        // otherwise an empty list is passed on.
        if (m.GetValueOrDefault(StringTable.PoleModeKey()) == StringTable.PoleModeChosen())
        {
            poles = DeserializePoles(db, tr, m);
        }
        else if (Drawing.AllRoutes(db, tr).Count > 0 || Drawing.ReadPoles(db, tr).Count > 0)
        {
            poles = Drawing.ReadPoles(db, tr);
        }
        else
        {
            poles = new List<PoleRecord>();
        }
        List<BomRow> rows = CollectBomRows(db, tr, poles, s, out List<string> notes, out string err);
        // A null row list from CollectBomRows yields no table; the error text is otherwise passed
        // to SpecDoc.
        if (rows == null)
        {
            return null;
        }
        return Tables.SpecDoc(rows, err);
    }

    private static DocTable BuildPoleListTable(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> m)
    {
        // Without ice settings no pole list is built.
        if (s.Ice == null)
        {
            return null;
        }
        // Entries leaves out poles whose status is not the default one.
        List<PoleEntry> list = Documents.Entries(db, tr, DeserializePoles(db, tr, m), s);
        return Tables.PoleListDoc(SpecBuilder.PoleList(list, App.Reference), StringTable.PoleListTitle());
    }

    private static IEnumerable<Point3d> GetPolePoints(Transaction tr, IEnumerable<ObjectId> ids)
    {
        // At most 400 anchor points are produced, from ids that are not erased and whose anchor
        // has a value. The query runs lazily when enumerated, so tr must still be open at that
        // time.
        return (from id in ids.Where((ObjectId i) => !i.IsErased)
                select (tr.GetObject(id, OpenMode.ForRead)) into e
                select Preview.ReadAnchor(e) into p
                where p.HasValue
                select p.Value).Take(400);

    }
}
