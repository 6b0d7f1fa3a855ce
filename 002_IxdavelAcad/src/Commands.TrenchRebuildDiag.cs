/*
 * Three AutoCAD commands and one helper run the cable-trench layout against the open drawing and
 * write plain-text reports. DiagP193 summarises layers and syncs ground, optionally after
 * GroundDevice.Sync. It then checks that a snapshot stays the same and that a second sync changes
 * nothing. DiagP190B builds trench plans in three passes inside an outer transaction that is
 * aborted at the end. SelfTestP190 numbers a section of one trench, moves that trench's label,
 * erases and restores the trench twice, then checks the erase log. Each command catches exceptions
 * into its report and writes the report to NZ_LOG_DIR, or to the temp folder when that variable is
 * unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // ============================================================================================
        /// <summary>
        /// Диагностика P-193: сверяет состояние СС до и после синхронизации и пишет отчёт в файл.
        /// </summary>
        // ============================================================================================
        [CommandMethod("NZ_DIAG_P193")]
        public void DiagP193()
        {
            var ctx = new LayerSummaryBuilder();
            // The database is assigned before anything else because the settings on the next line
            // are loaded from it.
            ctx.Database = Doc.Database;
            var log = new StringBuilder();
            try
            {
                // Loading happens inside the try so that a failure is written into the report
                // instead of skipping the file write.
                ctx.Settings = ProjectSettings.Load(ctx.Database);
                log.AppendLine(ctx.BuildLayerSummary("[СС как есть]"));

                // The parity branch runs only when the variable is exactly "1"; an unset variable
                // or any other value skips it.
                bool prod = Environment.GetEnvironmentVariable("__P193_PROD_PARITY") == "1";
                if (prod)
                {
                    // GroundDevice.Sync runs in its own committed transaction, so the summary that
                    // follows already sees what it created.
                    using (var tr = ctx.Database.TransactionManager.StartTransaction())
                    {
                        GroundDevice.Sync(ctx.Database, tr, ctx.Settings);
                        tr.Commit();
                    }
                    log.AppendLine(ctx.BuildLayerSummary("[ПАРИТЕТ С ПРОДОМ] плагин включён — GroundDevice.Sync создал СС по картам"));
                    // Both values are set to twice their defaults and saved into the drawing, so
                    // a repeated run with the variable set leaves them as they are.
                    ctx.Settings.TextHeightM = new ProjectSettings().TextHeightM * 2;
                    ctx.Settings.PoleDiameterM = new ProjectSettings().PoleDiameterM * 2;
                    ctx.Settings.Save(ctx.Database);
                    log.AppendLine("[ПАРИТЕТ С ПРОДОМ] размеры установлены как у продовского");
                }

                log.AppendLine($"масштаб бумаги: {ctx.Settings.UnitsPerPaperMm:F4} ед/мм  |  ltscale(стиля)={ctx.Settings.RouteLtScale}  |  LTSCALE(аксесса)={ctx.Database.Ltscale}");
                // The snapshot is taken before SyncGround, so the check below passes only if the
                // sync left everything CaptureSnapshot records unchanged.
                var snapshot = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                // The value returned by SyncGround is logged as the number of changed objects.
                log.AppendLine($"[СС после синка] изменено объектов: {ctx.SyncGround()}");
                log.AppendLine(ctx.BuildLayerSummary("[СС после синка]"));
                log.AppendLine("повторная сборка даёт тот же снимок: " + (SnapshotsEqual(snapshot, CaptureSnapshot(ctx.Database, ctx.Settings, false)) ? "✓" : "✗"));
                // Both summaries use the same heading, so a plain string comparison shows whether
                // the second sync changed anything; on a mismatch the summary is rebuilt under its
                // own heading for the log.
                string before = ctx.BuildLayerSummary("СС");
                ctx.SyncGround();
                log.AppendLine("повторный синк ничего не меняет: " + (ctx.BuildLayerSummary("СС") == before ? "✓" : "✗ " + ctx.BuildLayerSummary("[СС после повторного синка]")));
                log.AppendLine("OK");
            }
            catch (Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
            // The write sits outside the try, so a report is produced even after an exception;
            // UTF8Encoding(true) writes a byte-order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("NZ_LOG_DIR") ?? Path.GetTempPath(), "NZ_P193.txt"), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage("\nNZ_DIAG_P193: отчёт записан в NZ_P193.txt\n");
        }

        [CommandMethod("NZ_DIAG_P190B")]
        public void DiagP190B()
        {
            var db = Doc.Database;
            var log = new StringBuilder();
            try
            {
                // The same scale value is passed by ref into every BuildTrenchSummary call; mpu
                // falls back to 1.0 when MetersPerUnit is null.
                MillimetersHolder scale = default;
                var s = ProjectSettings.Load(db);
                scale.mpu = s.MetersPerUnit ?? 1.0;
                // The outer transaction stays open across all passes and is aborted at the end,
                // which rolls back what the nested tr1 and tr2 committed. If an exception occurs
                // before the abort, the finally block disposes it without a commit.
                var tr = db.TransactionManager.StartTransaction();
                try
                {
                    for (int pass = 1; pass <= 3; pass++)
                    {
                        // Each trench id and its shown name are kept from the first transaction,
                        // so they can be summarised again after the commit and layer sync under
                        // the same label.
                        List<(ObjectId tid, string th)> seen;
                        using (var tr1 = db.TransactionManager.StartTransaction())
                        {
                            var plan = CableLayout.Plan(db, tr1, s);
                            var trenches0 = CableLayout.PlanTrenchGaps(plan);
                            // Item1 is the trench, Item2 its point pairs and Item3 the values
                            // formatted as tape widths.
                            seen = trenches0.Select(a => (a.Item1.Id, CableLayout.TrenchShown(plan, a.Item1))).ToList();
                            log.AppendLine($"[проход {pass}] построено траншей: {trenches0.Count}");
                            foreach (var a in trenches0)
                            {
                                log.AppendLine($"  {CableLayout.HandleOf(a.Item1.Id)} {CableLayout.TrenchShown(plan, a.Item1)} точки={string.Join(",", a.Item2.Select(p => $"({p.Item1:F1},{p.Item2:F1})"))} отклонения={CableLayout.FormatTapeWidths(a.Item3)}");
                                // Member pieces are logged only in the first pass, for at most two
                                // members and five pieces each, to keep the report short.
                                if (pass == 1)
                                {
                                    foreach (var m in a.Item1.Members.Take(2))
                                    {
                                        if (plan.Layout.TryGetValue(m, out var lo))
                                            log.AppendLine($"    член {lo.Line.Name}: " + string.Join(", ", lo.Pieces.Take(5).Select(p => $"({p.P0.X:F0},{p.P0.Y:F0})-({p.P1.X:F0},{p.P1.Y:F0})e{p.Elevation}")));
                                    }
                                }
                                // Three views per trench: the current plan, the result of
                                // SplitTrench on the trench's own points, and a plan rebuilt in
                                // the same transaction after that split.
                                log.AppendLine($"    [после перестроения] {BuildTrenchSummary(tr1, plan, a.Item1.Id, ref scale)}");
                                log.AppendLine($"    [сам-с-собой]        {CableLayout.SplitTrench(db, tr1, plan, a.Item1, a.Item2)}");
                                log.AppendLine($"    [перестроенный план] {BuildTrenchSummary(tr1, CableLayout.Plan(db, tr1, s), a.Item1.Id, ref scale)}");
                            }
                            tr1.Commit();
                        }
                        // Layers are synced between the two transactions, so tr2 plans against the
                        // drawing as committed by tr1.
                        SyncDrawingLayers(db, s);
                        using (var tr2 = db.TransactionManager.StartTransaction())
                        {
                            var plan = CableLayout.Plan(db, tr2, s);
                            foreach (var (tid, th) in seen)
                            {
                                log.AppendLine($"  после коммита {CableLayout.HandleOf(tid)} {th}: {BuildTrenchSummary(tr2, plan, tid, ref scale)}");
                            }
                            tr2.Commit();
                        }
                    }
                    tr.Abort();
                    log.AppendLine("OK");
                }
                finally { tr.Dispose(); }
            }
            catch (Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("NZ_LOG_DIR") ?? Path.GetTempPath(), "NZ_P190B.txt"), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage("\nNZ_DIAG_P190B: отчёт записан в NZ_P190B.txt\n");
        }

        // ============================================================================================
        /// <summary>
        /// Самопроверка P-190: построить → сдвинуть надпись траншеи → удалить траншею с восстановлением →
        /// проверить журнал удаления и перестроение. Вывод — NZ_P190.txt.
        /// </summary>
        // ============================================================================================
        [CommandMethod("NZ_SELFTEST_P190")]
        public void SelfTestP190()
        {
            // run carries the database, the log and the failure list, and is passed by ref so
            // helpers add to the same log and list.
            ProjectContext2 run = default;
            run.db = Doc.Database;
            run.log = new StringBuilder();
            run.bad = new List<string>();
            try
            {
                var ctx = new SelfTestSettings();
                ctx.Settings = ProjectSettings.Load(run.db);
                // Trench sections are switched on and saved before the first layer sync when the
                // drawing has them off.
                if (!ctx.Settings.TrenchSections) { ctx.Settings.TrenchSections = true; ctx.Settings.Save(run.db); }
                SyncDrawingLayers(run.db, ctx.Settings);

                ctx.pinAt = default;

                List<string> erased;
                using (var tr = run.db.TransactionManager.StartTransaction())
                {
                    var plan = CableLayout.Plan(run.db, tr, ctx.Settings);
                    // The target trench has at least two members, the most members and, on a tie,
                    // the greatest LengthM. For example, with trenches of 3 members and 40 m, 3
                    // members and 55 m, and 2 members and 90 m, the 55 m trench is chosen. First
                    // throws when no trench qualifies.
                    var t = plan.Trenches.Where(x => x.Members.Count >= 2).OrderByDescending(x => x.Members.Count).ThenByDescending(x => x.LengthM).First();
                    ctx.TrenchObjectId = t.Id; ctx.TrenchId = CableLayout.HandleOf(ctx.TrenchObjectId); ctx.members = t.Members.Count;
                    // The longest section of the trench is used; its midpoint, for example 20 for
                    // 10–30 m, and its slot are later used to find the same section again in a
                    // rebuilt plan.
                    var sec = plan.Sections.Where(ctx.MatchesTrenchId).OrderByDescending(q => q.LengthM).First();
                    ctx.mid = (sec.FromM + sec.ToM) / 2;
                    ctx.slot = sec.Slot;
                    // The new number is the current maximum plus 7, for example 12 becomes 19, so
                    // it differs from every existing section number.
                    ctx.Count = plan.Sections.Max(q => q.Number) + 7;
                    run.log.AppendLine($"цель: {CableLayout.TrenchShown(plan, t)} {ctx.TrenchId} членов={ctx.members}  участок {sec.Name} {sec.FromM:F1}-{sec.ToM:F1}м  № будет {ctx.Count}: "
                        + CableLayout.ApplyNumbering(run.db, tr, ctx.Settings, plan, new List<Ixdavel.Core.Kl.TkSection> { sec }, new List<int> { ctx.Count }, false));
                    CableLayout.SyncTkLabels2(run.db, tr, ctx.Settings); tr.Commit();
                }
                SyncDrawingLayers(run.db, ctx.Settings);

                using (var tr = run.db.TransactionManager.StartTransaction())
                {
                    // The section is found again in a fresh plan and must be pinned, otherwise the
                    // run stops with an exception.
                    var target = CableLayout.Plan(run.db, tr, ctx.Settings).Sections.FirstOrDefault(ctx.MatchesTrenchSlotAtMid);
                    if (target == null || !target.Pinned) throw new InvalidOperationException("P-190: построение не закрепило участок схемой: " + (target?.Name ?? "—"));
                    // If the number changed, the actual number is adopted so that the label search
                    // below looks for the right text.
                    if (target.Number != ctx.Count) run.log.AppendLine($"  номер сменился до прогона: {target.Name} был {ctx.Count}, берётся фактический");
                    ctx.Count = target.Number;
                    // pinAt falls back to the default point when SectionPoint returns null.
                    ctx.pinAt = CableLayout.SectionPoint(tr, CableLayout.Plan(run.db, tr, ctx.Settings), target, ctx.Settings.MetersPerUnit ?? 1.0) ?? default;
                    tr.Commit();
                }

                ctx.moved = ObjectId.Null;
                ctx.movedAt = default;
                using (var tr = run.db.TransactionManager.StartTransaction())
                {
                    // The first trench-label MText whose text contains "T_" plus the number is
                    // moved by ToUnits(2) in both X and Y, and its id and new location are
                    // recorded.
                    foreach (ObjectId oid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(run.db), OpenMode.ForRead))
                    {
                        if (oid.IsErased) continue;
                        if (oid.ObjectClass.DxfName != "MTEXT") continue;
                        var mt = tr.GetObject(oid, OpenMode.ForRead) as MText;
                        if (mt == null) continue;
                        var data = NzStore.Read(tr, mt);
                        if (data?.GetValueOrDefault(NzStore.FArt) != ArtTextTrench) continue;
                        if (!mt.Text.Contains("T_" + ctx.Count)) continue;
                        mt.UpgradeOpen();
                        mt.Location = mt.Location + new Vector3d(ctx.Settings.ToUnits(2), ctx.Settings.ToUnits(2), 0);
                        ctx.moved = oid; ctx.movedAt = mt.Location;
                        break;
                    }
                    tr.Commit();
                }
                // When no label matched, every trench label text is collected for the error
                // message; the transaction is committed before the throw and disposed in finally.
                if (ctx.moved.IsNull)
                {
                    var reader = new LabelTextReader();
                    reader.Transaction = run.db.TransactionManager.StartTransaction();
                    try
                    {
                        var texts = CollectLabelPoints(run.db).Keys.Select(reader.ReadText).OrderBy(x => x).ToList();
                        reader.Transaction.Commit();
                        throw new InvalidOperationException($"P-190: среди свежих текстов нет траншеи с T_{ctx.Count}. Тексты: {string.Join("; ", texts)}");
                    }
                    finally { reader.Transaction?.Dispose(); }
                }

                // The label positions taken after the move are kept in labels0 for the reports
                // that follow.
                ctx.labels0 = CollectLabelPoints(run.db);
                run.log.AppendLine($"  траншея переставлена: {ctx.labels0.Count} свежих текстов, один из них — {CableLayout.HandleOf(ctx.moved)}");
                ctx.EraseTrench(ref run);
                // asked is cleared so that the next check can tell whether RecordAnswer received
                // any prompt text during the restore.
                ctx.asked = "";
                erased = KlTrenchErase.RestoreErasedTrenches(run.db, ctx.Settings, new[] { ctx.TrenchObjectId }, ctx.RecordAnswer);
                if (ctx.asked.Length == 0) run.bad.Add("запрос удаления дал пустую строку");
                run.log.AppendLine($"  текст запроса: {ctx.asked}");
                run.log.AppendLine("  удалено перестроением: " + string.Join(", ", erased));
                SyncDrawingLayers(run.db, ctx.Settings);
                // The report is built twice with a summary and layer sync in between, to show
                // whether a repeated rebuild keeps the moved label and the numbering.
                run.log.AppendLine(ctx.BuildReport("переставлена: после перестроения", true, ref run));
                ctx.LogSummary(ref run);
                SyncDrawingLayers(run.db, ctx.Settings);
                run.log.AppendLine(ctx.BuildReport("переставлена: после перестроения (вторично)", true, ref run));

                ctx.EraseTrench(ref run);
                // In the second erase the callback returns 2 for every prompt instead of recording
                // it.
                erased = KlTrenchErase.RestoreErasedTrenches(run.db, ctx.Settings, new[] { ctx.TrenchObjectId }, (a, b) => 2);
                run.log.AppendLine("  удалено перестроением: " + string.Join(", ", erased));
                SyncDrawingLayers(run.db, ctx.Settings);

                using (var tr = run.db.TransactionManager.StartTransaction())
                {
                    // The last log entry must name the trench id in quotes and contain the section
                    // number, and it must not contain "плана:". An empty log gives "" and counts
                    // as a failure.
                    var last = KlTrenchErase.ReadTrenchLog(run.db, tr).LastOrDefault() ?? "";
                    if (!(last.Contains("'" + ctx.TrenchId + "'") && !last.Contains("плана:") && last.Contains("T_" + ctx.Count))) run.bad.Add($"якорей после полного уничтожения: {last}");
                    // Entries longer than 300 characters are cut to 300 and end with an ellipsis.
                    run.log.AppendLine($"  уничтожено: {(last.Length > 300 ? last.Substring(0, 300) + "…" : last)}");
                    tr.Commit();
                }
                if (!ctx.TrenchObjectId.IsErased) run.bad.Add("сама траншея не уничтожена");
                run.log.AppendLine(ctx.BuildReport("после полного уничтожения", false, ref run));

                ctx.LogSummary(ref run);
                SyncDrawingLayers(run.db, ctx.Settings);
                run.log.AppendLine(ctx.BuildReport("после удаления, пересборка", false, ref run));

                // "OK" appears only when no check failed; after an exception, the catch logs the
                // exception and the failure list is not printed.
                run.log.AppendLine(run.bad.Count == 0 ? "OK" : "ОШИБКА: " + string.Join("; ", run.bad));
            }
            catch (Exception ex) { run.log.AppendLine("ОШИБКА: " + ex); }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("NZ_LOG_DIR") ?? Path.GetTempPath(), "NZ_P190.txt"), run.log.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Opens its own transaction and maps each live trench-label MText in model space to its
        /// location, using the same filter as the label scan in SelfTestP190.
        /// </summary>
        static Dictionary<ObjectId, Point3d> CollectLabelPoints(Database db)
        {
            var res = new Dictionary<ObjectId, Point3d>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId oid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Erased entries and entries that are not MTEXT are skipped by id before any
                    // object is opened.
                    if (oid.IsErased || oid.ObjectClass.DxfName != "MTEXT") continue;
                    var mt = tr.GetObject(oid, OpenMode.ForRead) as MText;
                    if (mt == null) continue;
                    var data = NzStore.Read(tr, mt);
                    if (data?.GetValueOrDefault(NzStore.FArt) != ArtTextTrench) continue;
                    res[oid] = mt.Location;
                }
                tr.Commit();
                // The result is returned after the commit, and the using block then disposes the
                // transaction.
                return res;
            }
        }
    }
}
