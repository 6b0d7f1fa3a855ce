/*
 * Runs two AutoCAD self-test commands against the cable layout of the open drawing.
 * NZ_SELFTEST_P176 plans the layout and expects exactly two category-2 lines that list each other
 * as neighbours. It then flips the second line's CategoryI flag and calls ChooseTogetherOption in
 * several modes, reading the shared LastTogetherNote after each call to judge the text that call
 * left. Trench renames and a line move happen inside a transaction that is aborted; PairsCat2Apart
 * is then switched off and saved. Failures become one report file plus an editor status line.
 * NZ_SELFTEST_P176_PICK clears LastTogetherNote, turns PairsCat2Apart on and publishes a line
 * handle through a system variable.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixdavel.Core.Kl;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;


namespace Ixdavel.Acad;


public partial class Commands
{
    /// <summary>Источники мест пересечений и мини-самопроверка алгоритма.</summary>
    [CommandMethod("NZ_SELFTEST_P176")]
    public void SelfTestP176()
    {
        var doc = Doc;
        var db = doc.Database;
        // Filled on both the success and the error path, because the file is written after the
        // try/catch whatever happens.
        var report = new StringBuilder();

        try
        {
            // These settings are later changed and saved with Save(db), so the test leaves
            // PairsCat2Apart turned off in the drawing.
            var s = ProjectSettings.Load(db);
            var failures = new List<string>();
            // Read before this method calls ChooseTogetherOption, so it holds whatever an earlier
            // call left in the shared note.
            var fromCommand = LastTogetherNote;
            // Declared outside the transaction so the records and names stay usable after it ends.
            KlLineRecord a;
            KlLineRecord b;
            TrenchRecord trench;
            List<string> sec;
            string trenchName;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(db, tr, s);
                // Ordering by handle value fixes which line is a and which is b: a always has the
                // lower handle.
                var both = plan.Lines
                    .Where(l => !l.CategoryI)
                    .OrderBy(l => l.Id.Handle.Value)
                    .ToList();
                // Any count other than two throws straight into the catch, so the report gets an
                // error status and no other checks run.
                if (both.Count != 2) throw new InvalidOperationException($"Ожидались ровно две линии Кат.2 у Пятницкого шоссе, получено {both.Count}.");
                a = both[0];
                b = both[1];
                // The first trench whose name contains the substring wins; if there is none, the
                // test ends as an error.
                trench = plan.Trenches.FirstOrDefault(t => t.Name.Contains("4663")) ?? throw new InvalidOperationException("Профильная траншея 4663 не найдена.");
                // Sections are matched to the trench through TrenchId, which is compared with the
                // handle form of the trench id.
                sec = plan.Sections.Where(t => t.TrenchId == CableLayout.HandleOf(trench.Id)).Select(t => t.Name).ToList();
                trenchName = trench.Name;
                var secOfA = FindNeighbourLines(db, tr, s, plan, a);
                var secOfB = FindNeighbourLines(db, tr, s, plan, b);
                // The neighbour relation must hold both ways; if either line's list lacks the
                // other, one combined failure is added.
                if (secOfA.All(l => l.Id != b.Id) || secOfB.All(l => l.Id != a.Id))
                {
                    failures.Add($"Линии не видят друг друга. Соседи {a.Name}: {string.Join(", ", secOfA.Select(l => l.Name))}; соседи {b.Name}: {string.Join(", ", secOfB.Select(l => l.Name))}");
                }

                report.AppendLine($"Соседи {a.Name}: {string.Join("; ", secOfA.Select(l => l.Name))}; соседи {b.Name}: {string.Join("; ", secOfB.Select(l => l.Name))}");
                tr.Commit();
            }

            report.AppendLine($"Траншея: {trenchName}, секции: ({string.Join("; ", sec)}).");
            if (sec.Count < 2)
            {
                failures.Add($"У профильной траншеи не две и более секции, получено {sec.Count}");
            }

            report.AppendLine($"Источник: {fromCommand}.");
            // Every marker and every section name must appear in the note; if any one is missing,
            // a single failure is added for the whole group.
            if (!fromCommand.Contains("ПЕРЕСЕЧЕНИЯ") || sec.Any(n => !fromCommand.Contains(n)) || !fromCommand.Contains("импортному") || !fromCommand.Contains("яндексовым") || !fromCommand.Contains("опцией «Мгновенно»") || !fromCommand.Contains("ОККАЗИОНАЛ"))
            {
                failures.Add("Команда «Пересечения с фото» не отдаёт ручную подсказку, пользу и тайм-код по пункту 1 чек-листа.");
            }

            // The check is skipped when the trench name is empty or is itself one of the section
            // names, since quoting it would then be legitimate.
            if (trenchName.Length > 0 && !sec.Contains(trenchName) && fromCommand.Contains($"«{trenchName}»"))
            {
                failures.Add($"Источник называет траншею {trenchName} вместо её секций.");
            }

            // Each later ChooseTogetherOption call receives this pair through CopyLineRecords(db,
            // ...), never the a and b objects directly.
            var selectedLineForManual = new List<KlLineRecord> { a, b };
            using (var caty = db.TransactionManager.StartTransaction())
            {
                var selectedInManual = CableLayout.ReadLine(caty, b.Id);
                selectedInManual.CategoryI = true;
                CableLayout.WriteLine(caty, selectedInManual);
                caty.Commit();
            }
            SyncDrawingLayers(db, s);
            var manual = ChooseTogetherOption(db, s, trench, CopyLineRecords(db, selectedLineForManual), true, 1);
            var fromManual = LastTogetherNote;
            report.AppendLine($"Ручная категория I: {manual?.ToString() ?? "—"}; источник: {fromManual}.");
            // Passes only if the call returns null and the note names the manual case and category
            // 1 without the automatic-source marker.
            if (manual != null || fromManual.Contains("яндексовым") || !fromManual.Contains("окказионал") || !fromManual.Contains("Кат.1"))
            {
                failures.Add("«Безопасное расстояние» не ставит ручную пометку при назначении категории I без обязательной команды НАРУЗКА-ФОТО.");
            }

            using (var caty = db.TransactionManager.StartTransaction())
            {
                // Line b is set back to category 2 so that later calls see the original pair
                // again.
                var selectedInManual = CableLayout.ReadLine(caty, b.Id);
                selectedInManual.CategoryI = false;
                CableLayout.WriteLine(caty, selectedInManual);
                caty.Commit();
            }
            SyncDrawingLayers(db, s);
            // The return value is ignored; only the note is checked, and it must switch back to
            // the automatic source.
            ChooseTogetherOption(db, s, trench, CopyLineRecords(db, selectedLineForManual), false, null);
            var fromWithoutIntersections = LastTogetherNote;
            if (fromWithoutIntersections.Contains("ОККАЗИОНАЛ") || !fromWithoutIntersections.Contains("яндексовым"))
            {
                failures.Add($"После удаления пометок «Безопасное расстояние» снова проверяет сохранённый список без команд пересечений: {fromWithoutIntersections}.");
            }

            report.AppendLine($"Без данных пересечений, источник: {fromWithoutIntersections}.");

            // Same arguments as the first manual call, but b is now category 2 again, so the pair
            // is expected to be merged: result 1.
            var repeated = ChooseTogetherOption(db, s, trench, CopyLineRecords(db, selectedLineForManual), true, 1);
            var fromRepeated = LastTogetherNote;
            int apart;
            List<string> repeatedSections;
            using (var snap = db.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(db, snap, s);
                var tid = CableLayout.HandleOf(trench.Id);
                // Counts the distinct slots of the two lines; 1 means they share a slot, 2 means
                // they were kept apart.
                apart = selectedLineForManual.Select(l => CableLayout.GetLineSlot(plan, l)).Distinct().Count();
                repeatedSections = plan.Sections.Where(t => t.TrenchId == tid).Select(t => t.Name).ToList();
                snap.Commit();
            }

            report.AppendLine($"Повторная ручная категория I: {repeated}; разнесённых линий {apart} ({string.Join("; ", repeatedSections)}); источник: {fromRepeated}.");
            if (repeated.GetValueOrDefault() != 1 || apart != 1 || !fromRepeated.Contains("совместно"))
            {
                failures.Add("Повторная ручная пометка не сводит пару в одну секцию профильной траншеи.");
            }

            // With null as the last argument, the note is expected to report the automatic search
            // marker rather than the source one.
            ChooseTogetherOption(db, s, trench, CopyLineRecords(db, selectedLineForManual), true, null);
            var fromAutomatic = LastTogetherNote;
            report.AppendLine($"Авто-поиск: {fromAutomatic}.");
            if (!fromAutomatic.Contains("УГОЛ") || fromAutomatic.Contains("яндексовым"))
            {
                failures.Add($"«Безопасное расстояние» без готовых данных НАРУЗКА-ФОТО не сообщает пользе автоматического поиска: {fromAutomatic}.");
            }

            // Runs before the next transaction starts, so its effect is not undone by the Abort
            // below.
            ApplyTrenchLayout(db, s, trench.Id, false, new Dictionary<string, int>(StringComparer.Ordinal));
            using (var kx = db.TransactionManager.StartTransaction())
            {
                // Trenches are renamed ТР 1, ТР 2, … in the order AllTrenches yields them.
                var number = 0;
                foreach (var trk in CableLayout.AllTrenches(db, kx, s))
                {
                    trk.Name = "ТР " + (++number).ToString();
                    CableLayout.WriteTrench(kx, trk, false);
                }

                var warnings2 = new List<string>(CableLayout.Sync(db, kx, s));
                // The cast throws if b is not a polyline, which turns the run into an error. The
                // move shifts b 3 units down along Y after conversion through ToUnits.
                var focex = (Polyline)kx.GetObject(b.Id, OpenMode.ForWrite);
                focex.TransformBy(Matrix3d.Displacement(new Vector3d(0, s.ToUnits(-3), 0)));
                var planx = CableLayout.Plan(db, kx, s);
                // Falls back to an empty string, so the Contains checks fail instead of throwing
                // on null.
                var msg2 = planx.Warnings.FirstOrDefault(x => x.Contains(b.Name) && x.Contains("Кат.")) ?? "";
                report.AppendLine($"Синхронизирован: {b.Name}; коридор: {msg2}; вне полосы: {string.Join("; ", planx.OffAxis.Where(t => t.Item2 == trenchName).Select(t => t.Item1.Handle.ToString()))}");
                // Needs both the one-sided warning for b and at least one off-axis entry tied to
                // this trench name.
                if (!msg2.Contains("окказионал") || planx.OffAxis.All(t => t.Item2 != trenchName))
                {
                    failures.Add($"После синхронизации коридора не видно односторонней неопределённости или предупреждения об отсутствии шума с другой стороны: {msg2}.");
                }

                warnings2.AddRange(planx.Warnings);
                // Checks rows, label texts and pipe-run labels are pooled with the warnings so
                // that one scan covers all generated texts.
                warnings2.AddRange(CableLayout.Checks(db, kx, s).Rows.Select(r => string.Join(" ", r)));
                warnings2.AddRange(CableLayout.LabelCatalog(db, kx, s, planx).Values.Select(t => t.ToString()));
                warnings2.AddRange(CableLayout.PipeRuns(planx).Select(t => CableLayout.PipeRunLabel(planx, t)));
                // Looks for leftover zero-width spaces (U+200B) and invisible separators (U+2063)
                // in any text.
                var hidden = warnings2.Where(t => t.Contains('\u200B')).ToList();
                var separators = warnings2.Count(t => t.Contains('\u2063'));
                var nameOfTrench = CableLayout.ExpandHiddenReferences(planx, "Канава: " + CableLayout.TrenchMemberText(planx, trench));
                // Expanding with a null plan should leave the renamed trench name in place, so the
                // text must start with "Канава: ТР".
                var nameWithoutChange = CableLayout.ExpandHiddenReferences(null, "Канава: " + CableLayout.TrenchMemberText(planx, trench));
                report.AppendLine($"Все предупреждения после синхронизации (обычные {planx.Warnings.Count}, общие {warnings2.Count - planx.Warnings.Count}, скрытые метки {hidden.Count}, невидимые разделители {separators}); назва: {nameOfTrench}; без переключения: {nameWithoutChange}.");
                if (hidden.Count > 0 || separators > 0)
                {
                    failures.Add("После синхронизации в текстах остались скрытые метки: " + string.Join(" | ", hidden.Take(3)));
                }

                if (nameOfTrench != "Канава: " + CableLayout.TrenchShown(planx, planx.Trenches.First(t => t.Id == trench.Id)) || !nameWithoutChange.StartsWith("Канава: ТР"))
                {
                    failures.Add($"Короткая назва канавы не отвечает чек-листу: {nameOfTrench} / {nameWithoutChange}.");
                }

                // Abort rolls back the renames, the Sync and the move of b, so none of them stay
                // in the drawing.
                kx.Abort();
            }

            s.PairsCat2Apart = false;
            s.Save(db);
            SyncDrawingLayers(db, s);
            using (var kx2 = db.TransactionManager.StartTransaction())
            {
                var plan2 = CableLayout.Plan(db, kx2, s);
                // With pairing disabled, the two lines are still expected to occupy exactly one
                // distinct slot.
                var fallback = selectedLineForManual.Select(l => CableLayout.GetLineSlot(plan2, l)).Distinct().Count();
                report.AppendLine($"Запасной полевой путь при отсутствии данных БПЛА: разнесённых линий {fallback} ({CableLayout.TrenchShown(plan2, plan2.Trenches.First(t => t.Id == trench.Id))}).");
                if (fallback != 1)
                {
                    failures.Add("Отказ НАРУЗКА-ФОТО не даёт отдельное смещение полевой линии.");
                }

                kx2.Commit();
            }
            if (failures.Count > 0)
            {
                // All failures are joined into one message, so the catch records every one of them
                // under a single error status.
                throw new InvalidOperationException(string.Join("; ", failures));
            }

            report.AppendLine("P-176 СТАТУС=ok");
        }
        catch (Exception ex)
        {
            // ex.ToString() includes the exception type and stack trace in the report.
            report.AppendLine("P-176 СТАТУС=error " + ex);
        }

        // IXDAVEL_ACAD_TEST_DIR overrides the temp folder. The file is overwritten on each run and
        // written with a BOM.
        var path = Path.Combine(Environment.GetEnvironmentVariable("IXDAVEL_ACAD_TEST_DIR") ?? Path.GetTempPath(), "IXDAVEL-ACAD-SELFTEST-P176.txt");
        File.WriteAllText(path, report.ToString(), new UTF8Encoding(true));
        // The editor status is taken back from the report text, so it reads ok only when the
        // success line was appended.
        doc.Editor.WriteMessage($"\nНарузка P-176: отчёт записан; P-176 СТАТУС={(report.ToString().Contains("P-176 СТАТУС=ok") ? "ok" : "error")}.");
    }

    [CommandMethod("NZ_SELFTEST_P176_PICK", CommandFlags.Redraw)]
    public void SelfTestP176Pick()
    {
        var db = Doc.Database;
        var s = ProjectSettings.Load(db);

        ObjectId id;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Takes the category-2 line with the highest handle; if there is none, LastOrDefault
            // gives a null ObjectId.
            id = CableLayout.AllLines(db, tr)
            .Where(l => !l.CategoryI)
            .OrderBy(l => l.Id.Handle.Value)
            .Select(l => l.Id)
            .LastOrDefault();
            tr.Commit();
        }
        // Clears the shared note so that the next run cannot pick up text left by earlier option
        // calls.
        LastTogetherNote = "";
        var s2 = ProjectSettings.Load(db);
        s2.PairsCat2Apart = true;
        s2.Save(db);
        SyncDrawingLayers(db, s2);
        // Publishes the handle as text, or an empty value when no category-2 line was found.
        Application.SetSystemVariable("NZ_P176_PICK", id.IsNull ? "" : id.Handle.ToString());
    }

}
