/*
 * Lets the user renumber trench TK sections. The sections come from a preselected TK label, from a
 * single preselected trench object, or from a click on highlighted trench lines. The numbers are
 * chosen in a dialog and written through CableLayout inside a transaction. PickSections runs the
 * click loop with transient graphics and keeps an ordered list of section groups that clicks
 * toggle in and out; in multi mode, Enter can also place the remaining sections into it.
 * BuildNumberingReport numbers such a group list sequentially from 1 as pin records and builds a
 * summary, while CollectStaleLabels compares each model-space TK label with the text recomputed
 * from the plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using TkSection = Ixdavel.Core.Kl.TkSection;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Returns the picked groups in order, or null when the prompt is cancelled; in single mode
        /// the first hit chain comes back at once as a one-group list. It takes ownership of the
        /// polylines in pieces: the finally block disposes each of them on every exit path, so
        /// callers must not use them afterwards.
        /// </summary>
        static List<List<TkSection>>? PickSections(Autodesk.AutoCAD.EditorInput.Editor editor, ProjectSettings settings, KlPlan plan, List<(TkSection, Autodesk.AutoCAD.DatabaseServices.Polyline)> pieces, bool single)
        {
            var picker = new TrenchPicker();
            picker.pieces = pieces;
            picker.Settings = settings;
            picker.plan = plan;
            picker.single = single;
            picker.clicked = new List<List<TkSection>>();
            // Colours are cycled by piece index so that neighbouring pieces differ; piece 12 takes
            // colors[2], which is 5.
            var colors = new short[] { 1, 3, 5, 6, 4, 30, 140, 210, 90, 170 };
            picker.TransientManager = null;
            // Transient graphics are optional here; if the manager can't be obtained, picking
            // still works, just without previews.
            try { picker.TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager; }
            catch { }
            var transients = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
            picker.marks = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
            picker.hover = null;
            picker.hoverAt = -1;
            picker.LineWidth = picker.Settings.UnitsPerPaperMm;
            picker.TextHeight = picker.Settings.U(picker.Settings.TkTextHeightM);

            for (int i = 0; i < picker.pieces.Count; i++)
            {
                // Clones are drawn so the caller's polylines stay untouched; the transients list
                // holds these clones until the finally block clears them.
                var p = (Autodesk.AutoCAD.DatabaseServices.Polyline)picker.pieces[i].Item2.Clone();
                p.ColorIndex = colors[i % colors.Length];
                p.ConstantWidth = 1.2 * picker.LineWidth;
                picker.AddMark(p, transients);
            }

            Autodesk.AutoCAD.EditorInput.PointMonitorEventHandler pmHandler = picker.OnPointMonitor;
            // Hover feedback comes from this handler; it is detached in finally even when the loop
            // returns early.
            editor.PointMonitor += pmHandler;
            try
            {
                while (true)
                {
                    // allowNone ⇒ Enter finishes the batch; single mode keeps the plain "click or Esc" prompt
                    string prompt = picker.single
                        ? StringTable.PickRowPrompt()
                        : StringTable.PickNextRowPromptStart() + picker.CountSelected() + StringTable.PickNextRowPromptEnd();
                    var o = new Autodesk.AutoCAD.EditorInput.PromptPointOptions(prompt) { AllowNone = !picker.single };
                    var r = editor.GetPoint(o);
                    if (r.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None)
                    {
                        // Enter offers the remaining pieces only in multi mode, after at least one
                        // click and outside console mode; in every other case it ends the loop and
                        // returns what was clicked so far.
                        List<int> idxs = picker.single || picker.clicked.Count == 0 || App.IsConsole ? new List<int>() : Enumerable.Range(0, picker.pieces.Count).Where(picker.IsPieceUnclicked).ToList();
                        if (idxs.Count == 0) break;
                        var batch = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
                        foreach (var i in idxs)
                        {
                            var p = (Autodesk.AutoCAD.DatabaseServices.Polyline)picker.pieces[i].Item2.Clone();
                            // The remaining pieces are drawn thicker in colour 1 only while the
                            // dialog is open, then cleared.
                            p.ColorIndex = 1; p.ConstantWidth = 3 * picker.LineWidth;
                            picker.AddMark(p, batch);
                        }
                        var describer = new SectionDescriber();
                        describer.flat = picker.clicked.SelectMany(x => x).ToList();
                        // The dialog gets one description per remaining piece and the numbers they
                        // would take after the sections already clicked; with 4 clicked and 3
                        // remaining, that is 5 to 7.
                        int? ans = Ui.TkLeft.Ask(idxs.Select(picker.PieceSectionAt).Select(describer.DescribeSection).ToList(), describer.flat.Count + 1, describer.flat.Count + idxs.Count);
                        picker.ClearMarks(batch);
                        // Answer 2 ends picking without the remaining pieces, answer 3 adds them
                        // below, and any other answer returns to the prompt.
                        if (ans == 2) break;
                        if (ans != 3) continue;
                        // Remaining sections are grouped by trench key, and the groups are
                        // processed in ordinal key order and then by size, so insertion is
                        // deterministic.
                        foreach (var g in idxs.Select(picker.PieceSectionOf)
                                              .GroupBy(DelegateCache.Instance.GetTrenchGroupKey)
                                              .OrderBy(DelegateCache.Instance.GetGroupKey, StringComparer.Ordinal)
                                              .ThenBy(DelegateCache.Instance.CountOfGroup))
                        {
                            var neighbours = new NeighbourFilter();
                            neighbours.Anchor = g.First();
                            // The target is the clicked section before the anchor with the largest
                            // end position. The new group goes right after the group holding it;
                            // with no target, it goes before the first group that has a section
                            // after the anchor, else at the end.
                            neighbours.Target = picker.clicked.SelectMany(c => c).Where(neighbours.IsBeforeAnchor)
                                .OrderByDescending(DelegateCache.Instance.GetSectionEndMetersValue).FirstOrDefault();
                            int ci = neighbours.Target == null ? -1 : picker.clicked.FindIndex(neighbours.ContainsTarget);
                            int endAt = picker.clicked.FindIndex(neighbours.AnyAfterAnchor);
                            var newGroup = g.OrderBy(DelegateCache.Instance.GetSlot).ToList();
                            // Each insertion changes clicked, so later groups in this loop are
                            // placed relative to the groups inserted earlier.
                            if (ci >= 0) picker.clicked.Insert(ci + 1, newGroup); else if (endAt >= 0) picker.clicked.Insert(endAt, newGroup); else picker.clicked.Add(newGroup);
                        }
                        break;
                    }
                    // Any status other than None or OK, such as Esc, cancels the whole pick and
                    // returns null; the finally block still cleans up.
                    if (r.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                        return null; // cancelled

                    // The picked point is in UCS and is moved to WCS before it is matched against
                    // the piece geometry.
                    var (idx, dist, along) = picker.FindNearestPiece(r.Value.TransformBy(editor.CurrentUserCoordinateSystem));
                    if (idx < 0 || dist > picker.ComputeTolerance())
                    {
                        editor.WriteMessage(StringTable.RowNotFound());
                    }
                    else
                    {
                        var chain = picker.GetSectionsAt(idx, along);
                        if (picker.single) return new List<List<TkSection>> { chain };
                        // A click adds only the chain's sections not yet in any group. If all were
                        // already picked, it removes them from every group and drops emptied
                        // groups, so a second click on the same chain undoes the first.
                        var fresh = chain.Where(picker.IsNotClicked).ToList();
                        if (fresh.Count > 0) picker.clicked.Add(fresh);
                        else
                        {
                            foreach (var c in picker.clicked) c.RemoveAll(chain.Contains);
                            picker.clicked.RemoveAll(c => c.Count == 0);
                        }
                        picker.DrawMarks();
                    }
                }
            }
            finally
            {
                editor.PointMonitor -= pmHandler;
                // Erase errors are swallowed so the hover entity is still disposed.
                if (picker.hover != null) { try { picker.TransientManager?.EraseTransient(picker.hover, new Autodesk.AutoCAD.Geometry.IntegerCollection()); } catch { } picker.hover.Dispose(); }
                picker.ClearMarks(picker.marks);
                picker.ClearMarks(transients);
                foreach (var p in picker.pieces) p.Item2.Dispose();
            }
            return picker.clicked;
        }

        /// <summary>
        /// Numbers the flattened groups 1, 2, 3 and so on, writes them as pin records, re-syncs TK
        /// labels and replans. The counter advances even when a section has no point, so each
        /// number equals the section's position in the flattened list, and a section without a
        /// point simply gets no record.
        /// </summary>
        internal static string BuildNumberingReport(Autodesk.AutoCAD.DatabaseServices.Database db, ProjectSettings settings, KlPlan plan, List<List<TkSection>> groups)
        {
            var filter = new PinnedFilter();
            double m = settings.MetersPerUnit ?? 1;
            filter.all = groups.SelectMany(x => x).ToList();
            // Counts plan sections for which PinnedFilter.IsPinnedOutside holds against the
            // flattened list; the count appears in the report only when it is positive.
            int tkCount = plan.Sections.Count(filter.IsPinnedOutside);
            var extra = new List<string>();
            KlPlan updated;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var rows = new List<CableLayout.ExistingTkMark>();
                int n = 1;
                foreach (var x in filter.all)
                {
                    var c = CableLayout.SectionPoint(tr, plan, x, m);
                    if (c is { } p) rows.Add(new CableLayout.ExistingTkMark { Number = n, TrenchId = x.TrenchId, Slot = x.Slot, X = p.X, Y = p.Y });
                    n++;
                }
                // Records are written first and the plan is rebuilt last, all in one transaction,
                // so the updated plan is built after the new records exist.
                CableLayout.WritePinRecords(db, tr, rows);
                extra.AddRange(CableLayout.SyncTkLabels2(db, tr, settings));
                updated = CableLayout.Plan(db, tr, settings);
                tr.Commit();
            }
            // Example: 3 pieces and 5 sections after replanning give the range 1, dash, 3, then 2
            // for the rest and new numbers 4, dash, 5. With 4 sections the new part is just 4;
            // with 3 or fewer it is left out.
            int pieces = filter.all.Count, rowsTotal = updated.Sections.Count;
            return StringTable.UpdatedRowsPrefix() + pieces + StringTable.UpdatedRowsMiddle()
                + (pieces > 1 ? StringTable.RangeDash() + pieces : StringTable.GetString30())
                + StringTable.TotalRowsMiddle() + (rowsTotal - pieces) + StringTable.TotalRowsEnd()
                + (rowsTotal <= pieces ? StringTable.GetString30()
                    : StringTable.NewRowsPrefix() + (pieces + 1) + (rowsTotal > pieces + 1 ? StringTable.RangeDash() + rowsTotal : StringTable.GetString30()))
                + StringTable.GetString203()
                + (tkCount <= 0 ? StringTable.GetString30() : StringTable.SampleRowsPrefix() + tkCount + StringTable.SampleRowsSuffix())
                + StringTable.NoGapsNote()
                + (extra.Count > 0 ? StringTable.GetString63() + string.Join(StringTable.GetString63(), extra) : StringTable.GetString30())
                + StringTable.ReportEnd();
        }

        /// <summary>
        /// UsePickSet keeps objects selected before the command available to SelectImplied.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_KL_TK_NOMER", Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
        public void KlTkNumber()
        {
            ErrorLog.Run(StringTable.TkNumberCommandName(), RunTrenchNumbering);
        }

        private void RunTrenchNumbering()
        {
            var labeler = new TrenchLabeler();
            var doc = Doc; var editor = doc.Editor; var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            // The command stops if no scale can be ensured; with trench sections off, it only
            // reports and returns.
            if (!EnsureMetersPerUnit(settings)) return;
            if (!settings.TrenchSections) { Report(StringTable.ManualLabelsInChart()); return; }

            double m = settings.MetersPerUnit ?? 1;
            List<TkSection>? secs = null;
            List<(TkSection, Autodesk.AutoCAD.DatabaseServices.Polyline)>? pieces = null;

            var ssr = editor.SelectImplied();
            // With no implied selection, picked is empty and the code falls through to the
            // interactive pick.
            var picked = ssr.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK ? ssr.Value.GetObjectIds() : Array.Empty<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The plan is built once and reused after this transaction, for the dialog and for
                // ApplyNumbering.
                labeler.plan = CableLayout.Plan(db, tr, settings);
                // 1) labels already selected (pre-select / current selection)
                foreach (var id in picked)
                    if (tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is Autodesk.AutoCAD.DatabaseServices.MText t && NzStore.Read(tr, t) is { } data && data.GetValueOrDefault(StringTable.KindKey()) == StringTable.TkLabelKind())
                    { secs = CableLayout.FindNearestSections(tr, labeler.plan, data.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30(), m, data.GetValueOrDefault(StringTable.LabelTextKey()) ?? t.Text.Trim()); break; }
                // The first selected TK label, matched by its stored kind, decides the sections,
                // found from its stored key and label text (or the trimmed MText text); any later
                // selected objects are ignored.
                if (secs == null && picked.Length == 1)
                {
                    var matcher = new LabelFilter();
                    matcher.TrenchKey = CableLayout.HandleOf(picked[0]);
                    var inSlot = labeler.plan.Sections.Where(matcher.MatchesTrench).ToList();
                    // A single selected object is matched by handle, and its sections are used
                    // only if the ordered sections for the first match are exactly as many as the
                    // matches.
                    if (inSlot.Count > 0 && CableLayout.OrderedSectionsFor(labeler.plan, inSlot[0]).Count == inSlot.Count) secs = CableLayout.OrderedSectionsFor(labeler.plan, inSlot[0]);
                }
                // 2) otherwise: click on the trench's TK line
                if (secs == null || secs.Count == 0)
                    pieces = CollectTrenchSections(tr, labeler.plan, settings);
                tr.Commit();
            }
            if (secs == null || secs.Count == 0)
            {
                if (pieces == null || pieces.Count == 0) { Report(StringTable.NoTrenchSelected()); return; }
                // Single mode returns just one chain; a cancel or an empty result leaves the
                // drawing unchanged.
                var clicked = PickSections(editor, settings, labeler.plan, pieces, true);
                if (clicked == null || clicked.Count == 0) return;
                secs = clicked[0];
            }

            labeler.Sections = secs;
            string title = StringTable.SectionsPrefix()
                + string.Join(StringTable.GetString223(), labeler.Sections.Select(DelegateCache.Instance.GetSectionTitle2))
                + StringTable.TitleSeparator() + labeler.DescribeTrench(labeler.Sections[0]) + StringTable.GetString203();
            // The window gets the current ordinals, whether any section is pinned, and the
            // DescribeFreed callback.
            var win = new Ui.TkNumberWindow(title, labeler.Sections.Select(DelegateCache.Instance.GetSectionOrdinal).ToList(), labeler.Sections.Any(DelegateCache.Instance.IsPinnedState), labeler.DescribeFreed);
            if (!Modal.Show(win).GetValueOrDefault()) return;
            var nums = win.Numbers;
            // Nothing is written when the dialog returns the current numbers and every section
            // already has a pinned mark; null numbers still go on to ApplyNumbering.
            if (nums != null && nums.SequenceEqual(labeler.Sections.Select(DelegateCache.Instance.GetSectionNo)) && labeler.Sections.All(DelegateCache.Instance.IsPinnedMark)) return;
            var extra = new List<string>();
            string range;
            using (var tr2 = db.TransactionManager.StartTransaction())
            {
                // A second transaction is opened because the modal dialog ran after the first was
                // committed; the range text it returns goes into the report.
                range = CableLayout.ApplyNumbering(db, tr2, settings, labeler.plan, labeler.Sections, nums, true);
                extra.AddRange(CableLayout.SyncTkLabels2(db, tr2, settings));
                tr2.Commit();
            }
            Report(StringTable.UpdatedPrefix() + range + StringTable.GetString203()
                + (extra.Count > 0 ? StringTable.GetString63() + string.Join(StringTable.GetString63(), extra) : StringTable.GetString30())
                + StringTable.UpdatedSuffix());
        }

        /// <summary>
        /// Builds one message per TK label whose text is out of date; it only reads the drawing.
        /// </summary>
        private static List<string> CollectStaleLabels(Autodesk.AutoCAD.DatabaseServices.Database db, Autodesk.AutoCAD.DatabaseServices.Transaction tr, ProjectSettings settings, KlPlan plan)
        {
            var stale = new List<string>();
            double m = settings.MetersPerUnit.GetValueOrDefault(1);
            var space = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(db), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in space)
            {
                // The DXF name check filters ids before opening, so only MText objects are opened.
                if (id.IsErased || id.ObjectClass.DxfName != StringTable.MTextDxfName()) continue;
                if (tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.MText t) continue;
                var data = NzStore.Read(tr, t);
                if (data == null || data.GetValueOrDefault(StringTable.KindKey()) != StringTable.TkLabelKind()) continue;
                // The expected text joins the distinct captions of the sections found for the
                // label's stored key and text.
                string text = string.Join(StringTable.GetString223(),
                    CableLayout.FindNearestSections(tr, plan, data.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30(), m, data.GetValueOrDefault(StringTable.LabelTextKey()) ?? t.Text.Trim())
                        .Select(DelegateCache.Instance.GetSectionCaption).Distinct());
                // A label counts as stale when its visible trimmed text or its stored label text
                // differs from the expected text.
                if (t.Text.Trim() != text || data.GetValueOrDefault(StringTable.LabelTextKey()) != text)
                    stale.Add(StringTable.GetString205() + t.Text + StringTable.StaleLabelMiddle() + data.GetValueOrDefault(StringTable.LabelTextKey())
                        + StringTable.StaleLabelArrow() + text + StringTable.StaleLabelEnd());
            }
            return stale;
        }
    }
}
