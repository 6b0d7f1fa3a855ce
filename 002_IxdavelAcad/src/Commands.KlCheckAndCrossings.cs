/*
 * Implements the cable-line commands for the drawing: a line list with zoom and an edit card, a
 * plan check, a cable journal, manual and automatic crossing marks, and renaming of lines. Each
 * command runs through ErrorLog.Run, loads ProjectSettings from the database and mostly stops
 * early when EnsureMetersPerUnit fails. Drawing data is read into plans, tables or records in
 * short transactions. Dialogs are shown with no transaction open, and changes are written in fresh
 * transactions. In console mode dialogs are skipped and fixed defaults are used, or results go to
 * messages and a text file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.En;

namespace Ixdavel.Acad;

/// <summary>Команды каталога.</summary>
public partial class Commands
{
    /// <summary>
    /// Builds one row per planned line, shows the list window, then zooms to and selects the picked
    /// line and can open its settings card.
    /// </summary>
    private void ShowLineList()
    {
        Document d = Doc!;
        Editor ed = d.Editor;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;

        List<Ui.LineRow> rows = new();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            KlPlan kp = CableLayout.Plan(db, tr, s);
            foreach (KlLineRecord r in kp.Lines)
            {
                LineLayout lo = kp.Layout[r.Id];
                // An empty reason string means the line is calculated, which decides the Calc
                // column.
                string why = CableLayout.NoCalcReason(tr, kp, r);
                rows.Add(new Ui.LineRow
                {
                    Key = CableLayout.HandleOf(r.Id),
                    Name = r.Name,
                    From = CableLayout.TerminalText(tr, r.StartId, r.StartText),
                    To = CableLayout.TerminalText(tr, r.EndId, r.EndText),
                    Cable = r.CableText(CableLayout.Reference),
                    LengthM = lo.LengthM,
                    Trenches = string.Join(Loc.Comma,
                        lo.Shared.Select(x => CableLayout.TrenchShown(kp, x.Trench)).Distinct()),
                    Calc = why.Length == 0 ? Loc.KlCalcOn : Loc.KlCalcOff
                });
            }
            tr.Commit();
        }
        if (rows.Count == 0) { Report(Loc.KlNoLines); return; }

        // In console mode only the row count is printed; no window, zoom or selection follows.
        if (App.IsConsole)
        {
            App.Message(Loc.KlLinesListed + rows.Count);
            return;
        }
        Ui.LinesWindow win = new(rows);
        // Modal.Show returns a nullable bool; `!null ?? true` and `!false` both give true, so only
        // an explicit true result continues.
        if (!Modal.Show(win) ?? true) return;
        if (win.PickedKey.Length == 0) return;

        ObjectId zid;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The picked row is matched by handle text against a fresh enumeration of lines; if
            // none matches, zid stays ObjectId.Null and the selection step is skipped.
            zid = CableLayout.AllLines(db, tr)
                .FirstOrDefault(r => CableLayout.HandleOf(r.Id) == win.PickedKey)
                ?.Id ?? ObjectId.Null;
            // Only a Polyline is zoomed, and a zoom failure is logged without stopping the
            // selection that follows.
            if (zid.IsNull == false
                && tr.GetObject(zid, OpenMode.ForRead) is Polyline z)
                try { ZoomToExtents(ed, z.GeometricExtents); }
                catch (System.Exception e) { ErrorLog.Note(e, "zoom do line", "exception"); }
            tr.Commit();
        }
        if (zid.IsNull) return;
        ed.SetImpliedSelection(new[] { zid });

        if (!win.OpenCard) return;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The plan is rebuilt inside this new transaction because objects from the earlier one
            // cannot be used after it ends.
            KlPlan kp = CableLayout.Plan(db, tr, s);
            KlLineRecord? r = kp.Line(zid);
            // When EditLineSettings returns false, the transaction is disposed without Commit, so
            // AutoCAD discards anything written in it.
            if (r != null && EditLineSettings(db, tr, r,
                    kp.Layout[zid].LengthM, s, kp))
            {
                CommitLine(db, tr, r, s);
                tr.Commit();
                App.Message("«" + r.Name + "» — " + Loc.LinesNoCable + r.CableText(CableLayout.Reference) + Loc.TrDot);
            }
        }
    }

    /// <summary>
    /// Builds the check table and, in the UI, first resolves reserve pairs, asks load-scope
    /// questions and rebuilds sheets, rebuilding the table only if one of these changed the
    /// drawing.
    /// </summary>
    private void RunPlanCheck()
    {
        Document d = Doc!;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        // Paper and model sync happens before any reading, so the checks below see the synced
        // state.
        if (!App.IsConsole) AcadTools.PaperModelSync.RunSync(d);
        bool empty;
        DocTable t;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The drawing counts as empty only when it has neither lines nor trenches.
            empty = CableLayout.AllLines(db, tr).Count == 0 && CableLayout.AllTrenches(db, tr, s).Count == 0;
            // The table is built here so that the console path, which skips all interactive steps,
            // still has it.
            t = CableLayout.Checks(db, tr, s);
            tr.Commit();
        }
        if (empty) { Report(Loc.KlEmptyDoc); return; }
        if (!App.IsConsole)
        {
            bool changed = false;
            List<ObjectId> lineIds;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // IDs are collected first, then each line is resolved in its own transaction, so
                // one line's commit is done before the next line is read.
                lineIds = CollectPairedLineIds(db, tr, s);
                tr.Commit();
            }
            foreach (ObjectId id in lineIds)
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                KlLineRecord? r = CableLayout.ReadLine(tr, id);
                // `|=` on bool does not short-circuit, so every pair is resolved even after one
                // has reported a change.
                if (r != null) changed |= ResolveReservePair(db, tr, r, s, null);
                tr.Commit();
            }
            List<(VruRecord v, double min, double max, string now)> scopeJobs;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Questions are gathered up front because ApplyScopeQuestion opens its own
                // transactions and shows a dialog, which must happen outside this one.
                scopeJobs = CableLayout.LoadScopeQuestions(tr, CableLayout.Plan(db, tr, s), s);
                tr.Commit();
            }
            foreach ((VruRecord v, double min, double max, string now) in scopeJobs)
                changed |= ApplyScopeQuestion(db, s, v.Id, min, max, now) != null;
            changed |= RunSheetBuild(db, s, Loc.KlLeaderReserveAsk);
            if (changed)
            {
                SyncDrawingLayers(db, s);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    t = CableLayout.Checks(db, tr, s);
                    tr.Commit();
                }
            }
        }
        // The console writes each table row as tab-joined cells to a text file in the temp folder.
        if (App.IsConsole)
            SaveReportFile(Loc.KlCheck, t.Rows.Select(r => string.Join(Loc.Tab, r)));
        // Declining the preview leaves the table unplaced.
        if (!ShowPreview(t)) return;
        PlaceDocTable(d, s, t, null, null);
    }

    /// <summary>Предлагает перестроить неиспользуемые траншеи и пары линий.
    /// answer — готовый ответ (1 — применить); без него спрашивает пользователя.</summary>
    internal static bool ConfirmAndApplyPlan(Database db, ProjectSettings s, int? answer = null)
    {
        // `found` holds display texts for distinct unused pairs followed by trenches that pass
        // DelegateCache.Instance.IsUnusedTrench2; it is used only to build the question.
        List<string> found;
        List<string> done;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            KlPlan plan = CableLayout.Plan(db, tr, s);
            PlanLineLabelFormatter formatter = new PlanLineLabelFormatter { plan = plan };
            found = plan.Unused.Distinct()
                .Select(formatter.DoubledPairLabel)
                .Concat(plan.Trenches.Where(DelegateCache.Instance.IsUnusedTrench2)
                    .Select(formatter.TrenchDisplayText))
                .ToList();
            tr.Commit();
        }
        // With nothing to rebuild, the method returns false without asking.
        if (found.Count == 0) return false;
        int? act = answer;
        if (!act.HasValue)
        {
            // Without an explicit answer, the console takes 0 (skip), so nothing is rebuilt there.
            if (App.IsConsole)
                act = 0;
            else
                act = ChooseOption(Loc.KlPlanAskTitle, Loc.KlPlanAsk
                        + string.Join(Loc.EnSpan, found.Take(12).Select(x => Loc.ListBullet + x))
                        + (found.Count <= 12 ? Loc.NoText : Loc.KlPlanMore + (found.Count - 12))
                        + Loc.KlPlanAsk2,
                        Loc.KlPlanCaption,
                        new List<(string, int)>
                        {
                            (Loc.KlPlanApply, 1), (Loc.KlPlanSkip, 0)
                        },
                        null);
        }
        // Only answer 1 applies; 0 or any other value returns false.
        if (act != 1) return false;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // RebuildTrenches returns the names it rebuilt, which are joined into the message.
            done = CableLayout.RebuildTrenches(db, tr, s, null);
            tr.Commit();
        }
        App.Message(Loc.KlPlanDone
            + (done.Count > 0 ? Loc.KlTrMark + string.Join(Loc.KlPlanSep, done) : Loc.NoText)
            + Loc.TrDot);
        return true;
    }

    /// <summary>Спрашивает, какую нагрузку учитывать для ВРУ id: min/max — допустимый
    /// диапазон, now — текущее значение. Возвращает выбранное значение или null.</summary>
    internal static string? ApplyScopeQuestion(Database db, ProjectSettings s, ObjectId id,
        double min, double max, string now, int? answer = null)
    {
        // The board title is read in its own short transaction so that no transaction stays open
        // while the dialog is up; a board that cannot be read gives a Loc.NoText title.
        string title;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            VruRecord? v = DistributionBoard.Read(tr, id);
            title = v != null ? DistributionBoard.Title(v) : Loc.NoText;
            tr.Commit();
        }
        int? act = answer;
        if (!act.HasValue)
        {
            // The console default is 0, which returns null and writes nothing.
            if (App.IsConsole)
                act = 0;
            else
                act = ChooseOption(Loc.KlVruLoadCaption, Loc.KlVruLoadAsk + title + Loc.TplCrossVariant
                        + App.Num(min, Loc.UiIn) + Loc.KlVruLoadAsk2 + now + Loc.KlTrMark
                        + App.Num(max, Loc.UiIn) + Loc.KlVruLoadAsk3 + Loc.KlVruLoadAsk4,
                        Loc.KlVruLoadCaption,
                        new List<(string, int)>
                        {
                            (Loc.KlVruLoadPick, 1), (Loc.KlVruLoadSkip, 2), (Loc.KlVruLoadAdd, 0)
                        },
                        null);
        }
        // Option 1 maps to KlVruLoadAll and option 2 to TplAllCable; option 0 (KlVruLoadAdd) or
        // any other value returns null without writing.
        if (act is not (1 or 2)) return null;
        string pick = act == 1 ? Loc.KlVruLoadAll : Loc.TplAllCable;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            VruRecord? v = DistributionBoard.Read(tr, id);
            // The board is read again after the dialog; if it can no longer be read, nothing is
            // written, but the pick is still returned.
            if (v != null)
            {
                v.LoadScope = pick;
                DistributionBoard.Write(db, tr, v, s);
            }
            tr.Commit();
        }
        return pick;
    }

    /// <summary>
    /// Writes lines to name + ".txt" in the TEMP folder, falling back to Path.GetTempPath when TEMP
    /// is unset or empty, and overwrites any existing file.
    /// </summary>
    internal static void SaveReportFile(string name, IEnumerable<string> lines)
    {
        string? dir = System.Environment.GetEnvironmentVariable("TEMP");
        string path = Path.Combine(!string.IsNullOrEmpty(dir) ? dir : Path.GetTempPath(), name + ".txt");
        try
        {
            // UTF8Encoding(true) writes a byte-order mark. A write failure is only logged, so
            // callers never see an exception.
            File.WriteAllLines(path, lines, new System.Text.UTF8Encoding(true));
            App.Message(name + Loc.KlWrotePath + path);
        }
        catch (System.Exception e) { ErrorLog.Note(e, "zapis", "exception"); }
    }

    [CommandMethod("NZ_KL_PROVERKA", CommandFlags.Modal)]
    public void KlCheck() => ErrorLog.Run(Loc.KlCheck, RunPlanCheck);

    [CommandMethod("NZ_KL_ZHURNAL", CommandFlags.Modal)]
    public void KlJournal() => ErrorLog.Run(Loc.KlJournal, RunJournal);

    /// <summary>
    /// Builds the cable journal table and places it on the KlJournalSheet sheet after a preview.
    /// </summary>
    private void RunJournal()
    {
        Document d = Doc!;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        DocTable t;
        int total;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            t = CableLayout.Journal(db, tr, s);
            total = PoleLayout.AllLines(db, tr).Count;
            tr.Commit();
        }
        // An empty journal gives KlJournalEmpty when lines exist (counted via PoleLayout.AllLines)
        // and KlNoLines when there are none.
        if (t.Rows.Count == 0) { Report(total > 0 ? Loc.KlJournalEmpty : Loc.KlNoLines); return; }
        if (!ShowPreview(t)) return;
        PlaceDocTable(d, s, t, Loc.KlJournalSheet, null);
    }

    // ------------------------------------------------------ пересечение кабеля

    [CommandMethod("NZ_KL_PERESECHENIE", CommandFlags.Modal)]
    public void KlCrossing() => ErrorLog.Run(Loc.KlCrossing, RunCrossing);

    /// <summary>
    /// Picks a line point, creates a crossing mark there for all lines found at that point, sets
    /// its variant, inserts it, renumbers all marks and reports the result with the pipe length.
    /// </summary>
    private void RunCrossing()
    {
        Document d = Doc!;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        Ixdavel.Core.Kl.CrossingCatalog? cat = CableLayout.Reference.Crossings;
        // Without the crossing catalog, no crossing can be described, so the command stops.
        if (cat == null) { Report(Loc.KlPipesFail); return; }
        EnsureLabelBlock(db);
        (PromptStatus st, ObjectId leaderId, Point3d at, double _) =
            PickLineWithJig(d, s, Loc.KlCrossingPick, Loc.KlCrossingNoneNow, null, false, null);
        if (st != PromptStatus.OK) return;

        using Transaction tr = db.TransactionManager.StartTransaction();
        CrossingRecord k = new() { Position = at, Number = CrossingMarks.NextNumber(db, tr) };
        k.Lines.AddRange(CrossingMarks.LinesAt(db, tr, at, s));
        // The picked line is added if the point search missed it, so the mark always includes at
        // least that line.
        if (!k.Lines.Contains(leaderId)) k.Lines.Add(leaderId);
        // Lines that cannot be read contribute Loc.NoText to the name list.
        string names = string.Join(Loc.Comma, k.Lines.Select(id =>
        {
            KlLineRecord? r = CableLayout.ReadLine(tr, id);
            return r != null ? r.Name : Loc.NoText;
        }));
        // The console uses fixed values: tunnel variant, chambers title, width 0.11 and a pipe.
        if (App.IsConsole)
        {
            k.VariantKey = Loc.CrossVariantTunnel;
            k.Title = Loc.CrossTitleChambers;
            k.WidthM = 0.11;
            k.Pipe = true;
        }
        else
        {
            Ui.CrossingWindow win = new(k, cat, CableLayout.Reference.Pipes, names, s.CrossingPipeFirst,
                k.Lines.Sum(id => CableLayout.ReadLine(tr, id)?.Cables(CableLayout.Reference) ?? 0));
            if (!Modal.Show(win) ?? true) return;
        }
        CrossingMarks.Insert(db, tr, k, s);
        CrossingMarks.ApplyPipe(db, tr, k, s, false, false);
        CrossingMarks.RefreshLeader(db, tr, k, s);
        // Renumbering can shift this mark's number, so the record is read back to report the final
        // value.
        CrossingMarks.Renumber(db, tr, s);
        CrossingRecord? shifted = CrossingMarks.Read(tr, k.Id);
        if (shifted != null) k.Number = shifted.Number;
        tr.Commit();

        bool inClosed;
        // The closed check runs in a new transaction after the commit, so it reads the mark as
        // stored.
        using (Transaction tr3 = db.TransactionManager.StartTransaction())
        {
            CrossingRecord? sit = CrossingMarks.Read(tr3, k.Id);
            inClosed = sit != null && CrossingMarks.InClosed(tr3, sit);
            tr3.Commit();
        }
        SyncDrawingLayers(db, s);
        // A mark inside a closed area reports no pipe length even when Pipe is set.
        double pipeM = inClosed ? 0 : CrossingMarks.PipeLengthM(k);
        // An unknown variant key shows KlCalNever instead of catalog text.
        Ixdavel.Core.Kl.CrossingVariant? variant = cat.Find(k.VariantKey);
        Report(Loc.TplCrossTitle + "«" + k.Number + Loc.KlTrMark
            + k.Title + Loc.TplCrossVariant + (variant != null ? cat.DocText(variant) : Loc.KlCalNever)
            + ", " + Loc.TplCrossLines + names + Loc.TrDot
            + (inClosed
                ? Loc.KlCrossInClosed
                : pipeM > 0
                    ? Loc.KlCrossPipePfx + App.Num(pipeM, Loc.UiLen) + Loc.KlCrossPipeTail
                    : Loc.KlCrossNoPipe)
            + Loc.KlCrossTail);
    }

    // --------------------------------------- автоматические пересечения

    [CommandMethod("NZ_KL_AVTO", CommandFlags.Modal)]
    public void KlAutoCrossings() => ErrorLog.Run(Loc.KlAutoCrossings, RunAutoCrossings);

    /// <summary>
    /// Finds candidate crossings with KlAuto.Find, lets the user accept some of them and toggle
    /// label masks, applies them and reports the counts, including lists of already-done and
    /// width-less items.
    /// </summary>
    private void RunAutoCrossings()
    {
        Database db = Doc!.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        if (CableLayout.Reference.Crossings == null) { Report(Loc.KlPipesFail); return; }
        if (KlAuto.HasRules == false) { Report(Loc.KlAutoShipNo); return; }
        EnsureLabelBlock(db);
        List<AutoCrossing> found;
        List<string> skip, noWidth;
        int lines;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            lines = CableLayout.AllLines(db, tr).Count;
            found = KlAuto.Find(db, tr, s, out skip, out noWidth);
            tr.Commit();
        }
        // The line count is checked after Find runs, so an empty drawing still goes through the
        // search before the editor command is sent.
        if (lines == 0)
        {
            SendCommandToEditor(Loc.KlAutoNoLinesTitle, Loc.KlAutoNoLinesText, Loc.KlAutoNoLinesKey);
            return;
        }
        if (found.Count == 0)
        {
            Report(Loc.KlAutoZonesNo + (skip.Count > 0
                ? Loc.KlAlreadyDone + string.Join(Loc.EnSpan,
                    skip.Select(x => Loc.ListBullet + x)) : Loc.NoText)
                + (noWidth.Count > 0
                ? Loc.KlAutoKeepWidth + string.Join(Loc.Comma, noWidth) + Loc.TrDot : Loc.NoText)
                + Loc.KlAutoZonesTail);
            return;
        }
        // `accepted` starts as every found item, which is what the console applies after printing
        // them.
        List<AutoCrossing>? accepted = found;
        if (App.IsConsole)
            foreach (AutoCrossing a in found)
                App.Message(Loc.KlAutoLinePfx + a.LineName + Loc.KlAutoLayerPfx + a.Layer
                    + Loc.KlAutoTitlePfx + a.Title + Loc.KlTrMark + a.VariantText
                    + Loc.KlAutoAtPfx + a.Point.X.ToString(Loc.UiCoord) + Loc.UiArrow + a.Point.Y.ToString(Loc.UiCoord));
        bool nextPipe = s.LabelMasks;
        // The assignment inside the condition runs only outside the console; a cancelled window
        // returns null and ends the command.
        if (!App.IsConsole
                && (accepted = ShowAutoCrossWindow(found, skip, noWidth, ref nextPipe)) is null)
            return;
        // Settings are saved only when the mask choice changed.
        if (nextPipe != s.LabelMasks)
        { s.LabelMasks = nextPipe; s.Save(db); }
        int made;
        int existing;
        using (Transaction tr2 = db.TransactionManager.StartTransaction())
        {
            made = KlAuto.Apply(db, tr2, s, accepted);
            // Counts existing piped crossings that lie in closed areas, which the report mentions
            // as kept.
            existing = CrossingMarks.All(db, tr2).Count(k => k.Pipe && CrossingMarks.InClosed(tr2, k));
            tr2.Commit();
        }
        SyncDrawingLayers(db, s);
        string hand = existing > 0
            ? Loc.KlAutoKeptManual + existing + Loc.KlAutoStayTail : Loc.NoText;
        // The report compares the number placed with the total found, for example 3 of 5 when two
        // candidates were not applied.
        Report(hand + Loc.KlAutoPlaced + made + Loc.KlRenumberOf + found.Count + Loc.KlAutoApply
            + (skip.Count > 0
                ? Loc.KlAlreadyDone + string.Join(Loc.EnSpan,
                skip.Select(x => Loc.ListBullet + x)) : Loc.NoText));
    }

    /// <summary>
    /// Returns null on cancel and leaves `masks` untouched; on OK it copies the window's mask flag
    /// and accepted list.
    /// </summary>
    private static List<AutoCrossing>? ShowAutoCrossWindow(List<AutoCrossing> found,
        List<string> skip, List<string> noWidth, ref bool masks)
    {
        // When no pipe reference is loaded, Loc.NoText is passed as the reserve rule.
        Ui.AutoCrossWindow win = new(found, skip, noWidth, masks,
            CableLayout.Reference.Pipes?.ReserveRule ?? Loc.NoText);
        if (!Modal.Show(win) ?? true) return null;
        masks = win.Masks;
        return win.Accepted;
    }

    // ------------------------------------------------- присвоение имён линий

    [CommandMethod("NZ_KL_IMENA", CommandFlags.Modal)]
    public void KlRenameLines() => ErrorLog.Run(Loc.KlRenameLines, RunRenameLines);

    /// <summary>
    /// Renames all lines with a prefix after confirmation, then refreshes layers and line labels.
    /// </summary>
    private void RunRenameLines()
    {
        Database db = Doc!.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        EnsureLabelBlock(db);
        string prefix;
        int count;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            prefix = CableLayout.NamePrefix(db, tr, s);
            count = CableLayout.AllLines(db, tr).Count;
            tr.Commit();
        }
        if (count == 0) { Report(Loc.KlNoLines); return; }
        if (!Confirm(Loc.KlRenumberAsk
                + count + Loc.KlRenumberAsk2
                + prefix + Loc.KlRenumberAsk3 + prefix + Loc.KlRenumberAsk4))
            return;
        int changed;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The computed prefix is stored only when settings have none, so later runs reuse the
            // same prefix.
            if (s.KlNamePrefix == null)
            {
                s.KlNamePrefix = prefix;
                s.Save(db);
            }
            changed = CableLayout.RenameLines(db, tr, s);
            tr.Commit();
        }
        SyncDrawingLayers(db, s);
        using (Transaction tr2 = db.TransactionManager.StartTransaction())
        {
            // Label refresh failures are logged and the transaction is still committed, so the
            // renaming itself is kept.
            try { CableLayout.UpdateLabels(db, tr2, s, false, null); }
            catch (System.Exception e) { ErrorLog.Note(e, "nadpisy linijam", "exception"); }
            tr2.Commit();
        }
        // Zero changes means every name already matched. Otherwise the message ends with the
        // prefix followed directly by the total count.
        Report(changed > 0
            ? Loc.KlRenumberDone + changed + Loc.KlRenumberOf + count + Loc.KlRenumberUrl + prefix + Loc.TplCrossClick
              + prefix + count + Loc.TrDot
            : Loc.KlRenumberAlready);
    }

    [CommandMethod("NZ_KL_NUMERA", CommandFlags.Modal)]
    public void KlRenumberCrossings() => ErrorLog.Run(Loc.KlRenumberCrossings, RenumberLines2);
}
