/*
 * Runs the document update command: it picks which report items to rebuild, from a picked
 * selection, from console keys or from a checklist dialog, then applies them in sort-rank order
 * and collects UpdateReport entries. SpareFrames is shared state, set to an empty list only for
 * the apply loop and drained afterwards by ProcessSpares. StaleCount keeps a count per open
 * database and is updated at the end of each run. A failing item is logged and turned into a
 * warning report, so the run goes on. The report is appended to a log beside the saved drawing,
 * summed up in messages, and then either written to a text file in the console or shown in a
 * window.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ixdavel.Acad.Ui;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Dbg = Autodesk.AutoCAD.DatabaseServices;
using Ge = Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private void RunUpdate(ObjectId[] picked)
        {
            var doc = Doc;
            var db = doc.Database;
            var ed = doc.Editor;
            var set = ProjectSettings.Load(db);

            // The update runs only while model space is the current space; from a layout it
            // reports and stops before anything is converted or built.
            if (db.CurrentSpaceId != SymbolUtilityServices.GetBlockModelSpaceId(db))
            {
                Report(Strings.UpdNotMs);
                return;
            }

            // This runs before BuildItems, so the items are built from the drawing after old sheet
            // frames are converted.
            Tables.ConvertOldSheetFrames(db);

            var items = BuildItems(db, set);
            ObjectId justOne = ObjectId.Null;
            List<ReportItem> chosen;
            if (picked != null)
            {
                // Only the first item whose Ids overlap the selection is used, even if the picked
                // objects belong to several items.
                var hitU = items.FirstOrDefault(z => z.Ids.Intersect(picked).Any());
                if (hitU == null) { Report(Strings.UpdNotZone); return; }
                if (!hitU.Actionable) { Report(Strings.UpdItem + hitU.Title + Strings.UpdIs + hitU.Status + Strings.UpdManual); return; }
                // In the console, old items and items carrying a hand-edit warning are built
                // without asking.
                if ((hitU.State == UpdateState.Old || hitU.HandWarn.Length > 0) && !App.IsConsole
                    && !Dialogs.Confirm(Strings.UpdItem + hitU.Title + Strings.UpdNotStocked +
                           (hitU.HandWarn.Length > 0 ? hitU.HandWarn : hitU.Status) + Strings.UpdBuildAnyway))
                    return;

                chosen = new List<ReportItem> { hitU };
                // justOne is the first picked id that belongs to this item; it stays null when the
                // item has no ApplyOne, so the whole item is rebuilt.
                if (hitU.ApplyOne != null)
                    justOne = hitU.Ids.Intersect(picked).First();
            }
            else if (App.IsConsole)
            {
                // A key string queued in UpdKeysNext wins over the environment variable and is
                // used for one run only. Keys are state numbers: for "1, 3" the split gives "1",
                // "" and "3", so items whose (int)State is 1 or 3 are chosen and the empty token
                // matches nothing.
                var keys = UpdKeysNext ?? Environment.GetEnvironmentVariable(Strings.UpdKeys);
                UpdKeysNext = null;
                chosen = keys == null ? items.Where(z => z.Actionable).ToList()
                    : keys == Strings.UpdChanged ? items.Where(z => z.Actionable && z.State == UpdateState.Stale).ToList()
                    : items.Where(z => keys.Split(',', ';', ' ').Select(t => t.Trim())
                                       .Contains(((int)z.State).ToString())).ToList();
            }
            else
            {
                // Rows are built in the same order as items, and Enabled mirrors Actionable, so
                // the dialog cannot check an item that the loop would skip.
                var rows = items.Select(z => new Ixdavel.Acad.Ui.UpdateDocsWindow.DocRow
                {
                    Group = z.Group, Title = z.Title, How = z.How, Status = z.Status, Kind = z.Kind,
                    HandWarn = z.HandWarn, Checked = z.Checked, Enabled = z.Actionable
                }).ToList();
                // When no row is enabled, no dialog opens; with two items or fewer, an extra hint
                // is added to the message.
                if (rows.All(r => !r.Enabled))
                {
                    Report(Strings.UpdNoneNow + (items.Count <= 2 ? Strings.UpdChooseAll : ""));
                    return;
                }
                var picker = new Ixdavel.Acad.Ui.UpdateDocsWindow(
                    Strings.UpdWhatUpdate + Path.GetFileNameWithoutExtension(db.Filename) + Strings.UpdBracket, rows);
                if (Modal.Show(picker) != true)
                {
                    // Rows map one-to-one onto items, so the row index is also an index into items.
                    if (picker.ShowRow >= 0) ZoomToEntities(ed, db, items[picker.ShowRow]);
                    return;
                }
                chosen = picker.Chosen.Select(i => items[i]).ToList();
            }

            var report = new List<UpdateReport>();
            var notes = new List<string>();
            // The first Info item's Apply (the calculation summary's) runs before the chosen items on every run that wasn't
            // started from a selection, whether or not it was chosen.
            var corr = items.FirstOrDefault(z => z.State == UpdateState.Info);
            if (corr != null && corr.Apply != null && picked == null)
                corr.Apply(db, set, report, notes);
            // A fresh list for each run, reset in the finally block, so anything added to it
            // during the loop is handed to ProcessSpares once, even if the loop ends early.
            SpareFrames = new List<(string, ObjectId)>();
            try
            {
                // Console state-number keys can select items that aren't actionable, so this
                // filter applies on every path. Items run by sort rank, not in the order they were
                // chosen.
                foreach (var d in chosen.Where(z => z.Actionable).OrderBy(DelegateCache.Instance.GetSortRank))
                {
                    // reportMark lets the code tell how many reports this item added. If it added
                    // exactly one and left Where empty, the item's own Where is filled in. This
                    // includes the failure report added in the catch.
                    int reportMark = report.Count;
                    try
                    {
                        // justOne is set only on pick runs, so console and dialog runs always take
                        // the whole-item path.
                        if (!justOne.IsNull && d.ApplyOne != null)
                            d.ApplyOne(db, set, justOne, report, notes);
                        else
                            d.Apply?.Invoke(db, set, report, notes);
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.Note(ex, Strings.UpdUpdateErr, Strings.UpdCrash);
                        report.Add(new UpdateReport { Title = d.Title,
                            Lines = { new UpdateLine { Text = Strings.UpdFailed + ex.Message, Warn = true } } });
                    }
                    if (report.Count == reportMark + 1 && report[reportMark].Where.Length == 0)
                        report[reportMark].Where = d.Where;
                }
            }
            finally
            {
                // The field is cleared before ProcessSpares runs. If that step throws, its error
                // becomes a warning report under its own title and the rest of the report is kept.
                var spL = SpareFrames;
                SpareFrames = null;
                if (spL != null && spL.Count > 0)
                    try
                    {
                        report.Add(ProcessSpares(db, set, spL, notes));
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.Note(ex, Strings.UpdUpdateErr, Strings.UpdCrash);
                        report.Add(new UpdateReport { Title = Strings.UpdStrayFrames,
                            Lines = { new UpdateLine { Text = Strings.UpdCantFixShort + ex.Message, Warn = true } } });
                    }
            }

            // Items in a hand-edited or unknown state are listed for the user only on full runs; a
            // single pick reports only its own item.
            var manual = items.Where(DelegateCache.Instance.IsHandOrUnknownState).ToList();
            if (manual.Count > 0 && picked == null)
                report.Add(new UpdateReport { Title = Strings.UpdAlsoInTitle,
                    Lines = manual.Select(z => new UpdateLine { Text = z.Title + Strings.UpdColon + z.Status }).ToList() });

            // Counts are keyed per open database. A single-pick run lowers the previous count by
            // one, never below zero. A full run recounts the manual items with hand edits.
            StaleCount[db.UnmanagedObject] = picked != null && StaleCount.TryGetValue(db.UnmanagedObject, out var was)
                ? System.Math.Max(0, was - 1)
                : manual.Count(z => z.State == UpdateState.Hand);

            // logPath is empty when the drawing has no saved .dwg file or the append failed. The
            // summary and the report window use this to decide whether to name a log.
            var logPath = CopyLineRecords(db, report);
            // Counts the chosen items that were Stale, using the states read when the items were
            // built.
            int fixedCount = chosen.Count(z => z.State == UpdateState.Stale);
            App.Message(Strings.UpdBoard + fixedCount
                + (manual.Count <= 0 ? "" : Strings.UpdHandTail + manual.Count)
                + Strings.UpdBoardEnd
                + (logPath.Length > 0 ? Strings.UpdJournal + Path.GetFileName(logPath) + Strings.UpdJournalEnd : ""));
            // Each note gathered by the apply delegates is printed after the summary line.
            foreach (var n in notes) App.Message(Strings.UpdNote + n);

            if (App.IsConsole)
            {
                // In the console the full report overwrites a fixed-name text file in the
                // directory from the environment, or in the temp path, with reports separated by
                // blank lines. No window is shown.
                var seedDir = Environment.GetEnvironmentVariable(Strings.UpdLogDir) ?? Path.GetTempPath();
                File.WriteAllText(Path.Combine(seedDir, Strings.UpdTxt),
                    string.Join(Environment.NewLine + Environment.NewLine, report.Select(r => r.Text())), new UTF8Encoding(true));
                return;                                          
            }
            Modal.Show(new UpdateReportWindow(report,
                (logPath.Length > 0 ? Strings.UpdFullReport + Path.GetFileName(logPath) + Strings.UpdInTitle
                                    : Strings.UpdProtocolShort) + Strings.UpdDone));
        }

        /// <summary>
        /// Zooms to the union of a report item's entity extents and selects those entities. Errors
        /// are logged and never reach the caller, so a failed zoom just ends the command.
        /// </summary>
        private static void ZoomToEntities(Editor ed, Database db, ReportItem z)
        {
            // Null and erased ids are dropped first; if none are left, nothing happens and no
            // message is shown.
            var picked = z.Ids.Where(id => !id.IsNull && !id.IsErased).ToArray();
            if (picked.Length == 0) return;
            try
            {
                Extents3d? box = null;
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (var id in picked)
                        try
                        {
                            // An entity whose extents cannot be read is skipped by the empty
                            // catch, but it still stays in the implied selection below.
                            var e = ((Dbg.Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                            // Extents3d is a struct, so the value is copied out, extended and
                            // stored back; calling AddExtents on box.Value would only change a
                            // temporary copy.
                            if (box is null) box = e; else { var bb = box.Value; bb.AddExtents(e); box = bb; }
                        }
                        catch { }
                    tr.Commit();
                }
                if (box is not null) ZoomToExtents(ed, box.Value);
                ed.SetImpliedSelection(picked);
                App.Message(Strings.UpdShowSel + z.Title + Strings.UpdShowHint);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, Strings.UpdFrameErr, Strings.UpdCrash);
            }
        }

        /// <summary>
        /// Appends the report, under a timestamped header, to a log file named after the drawing in
        /// the same folder, and returns its path. It returns "" when there is no existing .dwg file
        /// or the write fails.
        /// </summary>
        private static string CopyLineRecords(Database db, List<UpdateReport> report)
        {
            try
            {
                var dwg = db.Filename ?? "";
                // The extension check ignores case, so "Plan.DWG" passes while an unsaved or
                // template path returns "" without writing anything.
                if (dwg.Length == 0 || !File.Exists(dwg) || Path.GetExtension(dwg).ToLowerInvariant() != ".dwg") return "";
                var log = Path.Combine(Path.GetDirectoryName(dwg), Path.GetFileNameWithoutExtension(dwg) + Strings.UpdLogExt);
                var sb = new StringBuilder();
                sb.AppendLine(Strings.UpdAuditHeader + DateTime.Now.ToString(Strings.UpdDateFmt) + Strings.UpdParen);
                foreach (var r in report) sb.AppendLine(r.Text());
                sb.AppendLine();
                // Entries accumulate: each run adds its block followed by a blank line, and the
                // file is created on first use.
                File.AppendAllText(log, sb.ToString(), new UTF8Encoding(true));
                return log;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, Strings.UpdLogErr, Strings.UpdCrash);
                return "";
            }
        }
    }
}
