/*
 * Adds AutoCAD commands to the partial Commands class for TK section numbering on cable trenches.
 * The self-test builds a CableLayout plan, then changes the drawing step by step: renumbering, a
 * manual label, a taken number, a new pad and removing all pins. After each change it rebuilds the
 * plan, so every check sees the current drawing. All the self-test's work runs in one transaction
 * that is committed only if every step passes. The rule command clears the pin records after
 * confirmation and resyncs the labels, and the last command hands off to ShowTpLines.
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
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Any failed check throws, which skips the rest of the steps and the commit, so the changes
    /// are dropped with the uncommitted transaction. The report file is written either way.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_TK")]
    public void SelfTestTk()
    {
        // Самопроверка автоматической нумерации ТК. Ничего не спрашивает,
        // результат пишет в klseltest.txt.
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            // A missing MetersPerUnit falls back to 1.0. The factor turns polyline distances into
            // meters (DistAt * mpu) and meters back into drawing units (placeFrom / mpu).
            double mpu = s.MetersPerUnit ?? 1.0;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(db, tr, s);

                // --- 1. Исходное закрепление: ТК в головах трубы 1 и ТК пандуса.
                TkSection heads = FindNearestSection(tr, plan, s, new Point3d(50, 15, 0));
                var vhod = CableLayout.OrderedSectionsFor(plan, FindNearestSection(tr, plan, s, new Point3d(25, 0, 0)));
                // The test depends on the drawing's geometry. The section nearest one fixed point
                // must be TK 1, and the first ordered section near the other point must be TK 2,
                // both pinned.
                if (heads.Number != 1 || !heads.Pinned || vhod[0].Number != 2 || !vhod[0].Pinned)
                    throw new InvalidOperationException($"ТК в головах трубы 1 '{heads.Name}'{(heads.Pinned ? " закреплена" : "")}, ТК пандуса '{vhod[0].Name}'{(vhod[0].Pinned ? " закреплена" : "")}, ждалась ТК 1 закреплённая и ТК 2 закреплённая. {JoinSections(plan)}");
                // Every section in the ordered list must be pinned along with the heads section,
                // and nothing else. For example, a two-section list means exactly 3 pinned
                // sections and no numbering gaps.
                if (TrenchPlanner.TkGaps(plan.Sections).Count > 0
                    || plan.Sections.Count(x => x.Pinned) != 1 + vhod.Count)
                    throw new InvalidOperationException($"Ожидался план из {1 + vhod.Count} закреплённых ТК без пропусков, а {JoinSections(plan)}.");
                Validate(plan, "исходный план");
                sb.AppendLine($"исходный план: {JoinSections(plan)}.");

                // --- 2. Номер 1 последней ТК: без заполнения и с заполнением.
                int before = plan.Sections.Count;
                if (before < 4) throw new InvalidOperationException($"В плане {before} участков, ждалось по две ТК с каждой стороны и выбивка трубы 2 Е–Г");
                TkSection last = plan.Sections.OrderBy(x => x.Slot).Last();
                // Sections are matched by trench, slot and start distance, not by reference,
                // because each Plan call makes new section objects. Value tuples compare component
                // by component.
                var lastKey = (last.TrenchId, last.Slot, last.FromM);
                // The call with false must return an empty string. The call with true applies the
                // numbering, and its result is kept for the report.
                string applied = CableLayout.ApplyNumbering(db, tr, s, plan, CableLayout.OrderedSectionsFor(plan, last), new List<int> { 1 }, false);
                if (applied.Length != 0) throw new InvalidOperationException("ТК у входного закрепления не должна отказаться от открытого конца: " + applied);
                applied = CableLayout.ApplyNumbering(db, tr, s, plan, CableLayout.OrderedSectionsFor(plan, last), new List<int> { 1 }, true);
                CableLayout.SyncTkLabels2(db, tr, s);
                // Labels are synced before re-planning so the new plan picks up the applied
                // numbers.
                plan = CableLayout.Plan(db, tr, s);
                TkSection first = plan.Sections.First(x => (x.TrenchId, x.Slot, x.FromM) == lastKey);
                TkSection ink = FindNearestSection(tr, plan, s, new Point3d(50, 15, 0));
                // The former last section must now be 1. The heads section must carry the old
                // section count: with 6 sections, it goes from 1 to 6 and stays pinned.
                if (first.Number != 1 || ink.Number != before || !ink.Pinned)
                    throw new InvalidOperationException("После вторичного получения нумерация не та. Отказали: " + applied + ". " + JoinSections(plan));
                Validate(plan, "вторичное получение");
                sb.AppendLine($"вторичное получение (применить): {applied}; {JoinSections(plan)}");

                // --- 3. Ручной номер в подписи свободной ТК.
                var free = plan.Sections.Where(x => !x.Pinned)
                    .Select(x => (Section: x, Note: FindMatchingNote(plan, x)))
                    .First(t => t.Note != null);
                var freeKey = (free.Section.TrenchId, free.Section.Slot, free.Section.FromM);
                // The note's Contents can be written only after it is opened for write.
                free.Note.UpgradeOpen();
                free.Note.Contents = "ТК77";
                List<string> warnings = CableLayout.Sync(db, tr, s);
                plan = CableLayout.Plan(db, tr, s);
                TkSection manual = plan.Sections.First(x => (x.TrenchId, x.Slot, x.FromM) == freeKey);
                if (manual.Number != 77 || !manual.Pinned || !warnings.Any(w => w.Contains("77")))
                    throw new InvalidOperationException("Ручной номер 77 не принят у '" + manual.Name + "': " + string.Join("; ", warnings));
                Validate(plan, "ручной номер 77");

                // Column 3 of the check rows must offer the next free number after the old count.
                // The trailing space in "ТК7 " keeps a number such as ТК77 from matching when
                // before is 6.
                string[] check = CableLayout.Checks(db, tr, s).Rows.FirstOrDefault(r => r.Length > 3 && r[3].Contains("ТК"));
                if (check == null || !check[3].Contains($"ТК{before + 1} "))
                    throw new InvalidOperationException("Проверки не предложили ТК" + (before + 1) + " после ручного номера: " + (check != null ? check[3] : "нет строки"));
                sb.AppendLine($"проверки после ручного номера: {check[3]}.");

                // --- 4. Занятый номер в подписи другой ТК отклоняется.
                var other = plan.Sections.Where(x => !x.Pinned)
                    .Select(x => (Section: x, Note: FindMatchingNote(plan, x)))
                    .First(t => t.Note != null);
                string otherName = other.Section.Name;
                other.Note.UpgradeOpen();
                other.Note.Contents = "ТК1";
                warnings = CableLayout.Sync(db, tr, s);
                plan = CableLayout.Plan(db, tr, s);
                // Sync must warn about ТК1. The renamed section must stay unpinned, and the pinned
                // total must be exactly 3 + vhod.Count.
                if (!warnings.Any(w => w.Contains("ТК1"))
                    || (plan.Sections.Count(x => x.Pinned) != 3 + vhod.Count || plan.Sections.First(x => x.Name == otherName).Pinned))
                    throw new InvalidOperationException("Занятый номер не отклонён: " + string.Join("; ", warnings));
                Validate(plan, "занятый номер");
                sb.AppendLine($"занятый номер отклонён у {otherName}.");

                // --- 5. Новая площадка внутри закреплённого участка.
                TkSection pinned = FindNearestSection(tr, plan, s, new Point3d(50, 15, 0));
                var mark = CableLayout.ReadTkMarks(db, tr).First(q => q.Number == pinned.Number);
                ObjectId lineId = plan.Lines.First(q => q.Name == pinned.TrenchId).Id;
                var pl = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
                // The station of the pin mark is its distance along the trench polyline, converted
                // to meters.
                double stPin = CableLayout.DistAt(pl, new Point2d(mark.X, mark.Y)) * mpu;
                // The 3 m pad starts 1 m after the section start if the mark lies more than 6 m
                // in. Otherwise it starts 2 m past the mark. For example, FromM 10 and stPin 20
                // give 11–14, while stPin 14 gives 16–19.
                double placeFrom = stPin - pinned.FromM > 6 ? pinned.FromM + 1 : stPin + 2, placeTo = placeFrom + 3;
                // The pad must end at least 0.5 m before the section end.
                if (placeTo > pinned.ToM - 0.5)
                    throw new InvalidOperationException($"Площадка не влезла в закреплённую {pinned.Name} {pinned.FromM:0.##}–{pinned.ToM:0.##} м");
                KlLineRecord ls = CableLayout.ReadLine(tr, lineId);
                // GetPointAtDist takes drawing units, hence the division by mpu.
                Point3d o1 = pl.GetPointAtDist(placeFrom / mpu), o2 = pl.GetPointAtDist(placeTo / mpu);
                // The pad is stored as a laying mark on the line record and written back before
                // Sync.
                ls.Laying.Add(new LayingMark { Start = new Point2d(o1.X, o1.Y), End = new Point2d(o2.X, o2.Y), Kind = "площадка", Reserve = 1 });
                CableLayout.WriteLine(tr, ls);
                int beforeOccupy = plan.Sections.Count;
                CableLayout.Sync(db, tr, s);
                plan = CableLayout.Plan(db, tr, s);
                var occupants = plan.Sections.Where(x => x.TrenchId == pinned.TrenchId).OrderBy(x => x.FromM).ToList();
                TkSection straight = occupants.First(x => x.FromM <= stPin && stPin <= x.ToM);
                // The tolerance of 1e-6 keeps rounding at the old section bounds from dropping a
                // piece.
                var kso = occupants.Where(x => x.FromM >= pinned.FromM - 1e-6 && x.ToM <= pinned.ToM + 1e-6).ToList();
                // The section count must grow, and the old pinned range must split into at least
                // two pieces. The piece holding the mark keeps its number and pin, and it is the
                // only pinned piece.
                if (plan.Sections.Count <= beforeOccupy || kso.Count < 2
                    || straight.Number != pinned.Number || !straight.Pinned || kso.Count(x => x.Pinned) != 1)
                    throw new InvalidOperationException($"Площадка {placeFrom:0.##}–{placeTo:0.##} м не разделила закрепление (было {beforeOccupy} участков, стало {plan.Sections.Count}): {string.Join(", ", occupants.Select(x => $"{x.Name} {x.FromM:0.##}–{x.ToM:0.##}"))}");
                Validate(plan, "площадка внутри закрепления");
                sb.AppendLine($"новая площадка делит закрепление: {string.Join(", ", occupants.Select(x => x.Name))}; пикет закрепления {stPin:0.##} м");

                // --- 6. Снятие всех закреплений: план сплошной, предупреждений нет.
                CableLayout.WritePinRecords(db, tr, new List<CableLayout.ExistingTkMark>());
                CableLayout.SyncTkLabels2(db, tr, s);
                plan = CableLayout.Plan(db, tr, s);
                // With no pins, the numbers must run 1..Count with no gaps.
                if (plan.Sections.Any(x => x.Pinned) || TrenchPlanner.TkGaps(plan.Sections).Count > 0
                    || plan.Sections.Max(x => x.Number) != plan.Sections.Count)
                    throw new InvalidOperationException("Нумерация сдвинулась после снятия закреплений: " + JoinSections(plan));
                Validate(plan, "снятие закреплений");
                // No check row may still mention pinning.
                if (CableLayout.Checks(db, tr, s).Rows.Any(r => r.Length > 3 && r[3].Contains("закрепл")))
                    throw new InvalidOperationException("Предупреждения о ТК не сняты, хотя закреплений нет");
                sb.AppendLine($"после снятия: {JoinSections(plan)}");
                tr.Commit();
                sb.AppendLine("ОК");
            }
        }
        catch (Exception ex)
        {
            sb.AppendLine("ПРОВЕРКА ПРОВАЛЕНА: " + ex);
        }
        // The report goes to the directory in BSTD_V3_DEV, or to the temp folder if that is unset.
        // It is written as UTF-8 with a byte-order mark.
        string dir = Environment.GetEnvironmentVariable("BSTD_V3_DEV") ?? Path.GetTempPath();
        File.WriteAllText(Path.Combine(dir, "klseltest.txt"), sb.ToString(), new UTF8Encoding(true));
        // Pass or fail is decided by looking for "ОК" in the report text.
        doc.Editor.WriteMessage("\n" + (sb.ToString().Contains("ОК") ? "Самопроверка участка ТК пройдена — см. klseltest.txt" : "Самопроверка участка ТК провалена — см. klseltest.txt") + "\n");
    }

    [CommandMethod("NZ_KL_TK_PO_PRAVILU")]
    public void KlTkByRule() => ErrorLog.Run("Переделка участков подхода", ApplyRuleToTrenches);

    /// <summary>
    /// The first transaction only reads the mark numbers. Nothing is changed if there are no marks
    /// or the user declines. The second transaction clears all pins and collects the messages
    /// returned by SyncTkLabels2.
    /// </summary>
    private void ApplyRuleToTrenches()
    {
        var db = Doc.Database;
        var s = ProjectSettings.Load(db);
        // Stops quietly when EnsureMetersPerUnit returns false.
        if (!EnsureMetersPerUnit(s)) return;
        List<int> found;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Numbers are de-duplicated and sorted for the count and for FormatNumberRanges.
            found = CableLayout.ReadTkMarks(db, tr).Select(q => q.Number).Distinct().OrderBy(x => x).ToList();
            tr.Commit();
        }
        if (found.Count == 0) { Report("Помеченных участков нет (марка 14)."); return; }
        if (!Confirm($"Помечено участков: {found.Count} (№{CableLayout.FormatNumberRanges(found)}).\nПеределать все, что есть: убрать ТК на открытом конце, а там где надо — закрепить остаток. Сделать?")) return;
        var outs = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            CableLayout.WritePinRecords(db, tr, new List<CableLayout.ExistingTkMark>());
            outs.AddRange(CableLayout.SyncTkLabels2(db, tr, s));
            tr.Commit();
        }
        Report("Участки переделаны" + (outs.Count > 0 ? "\n" + string.Join("\n", outs) : "") + ".");
    }

    /// <summary>
    /// CommandFlags.Session runs the command in the application context rather than a single
    /// document's context.
    /// </summary>
    [CommandMethod("NZ_KL_LINII_TP", CommandFlags.Session)]
    public void KlTpLines() => ErrorLog.Run("Линии ТП и ПС-4", ShowTpLines);
}
