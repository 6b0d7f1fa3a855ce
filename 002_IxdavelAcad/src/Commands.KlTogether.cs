/*
 * Implements an AutoCAD command that lays selected cable lines together in one trench, either a
 * new trench or an existing one. The command builds a plan once, sorts the selected ids into lines
 * and trench members, and can widen the selection with neighbouring lines or a further prompt. It
 * then takes the stretch length from the existing trench, or from two points picked along the
 * first line. BuildJointLayingInfo assembles the texts and limits shown in a window, and the
 * user's choice of one trench and a clearance goes to DescribeLayout. Layers are synced
 * afterwards, and for a single trench closed groups are merged; FindNeighbourLines supplies lines
 * that share a trench with, or lie close to, a single selected line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Готовит данные окна совместной прокладки: линии <paramref name="lines"/> вместе с
        /// линиями существующей траншеи <paramref name="existing"/>, клиренс, итог для одной траншеи,
        /// допустимые токи по линиям, предупреждения, блокировку одной траншеи и текст для
        /// раздельной прокладки.</summary>
        internal static Ui.JointLayingInfo BuildJointLayingInfo(KlPlan plan, List<KlLineRecord> lines, TrenchRecord? existing,
            double lengthM, string stretch, ProjectSettings settings, int? clearMm = null,
            string clearHint = "")
        {
            // Norms from the shared reference supply the minimum clearance, the maximum cable
            // count, the document name and the parallel-trench spacing used below.
            var reference = CableLayout.Reference;
            var norms = reference.Norms;
            var ui = new Ui.JointLayingInfo
            { Stretch = stretch, IntoExisting = existing != null };
            // all starts with the new lines and then takes the existing trench's members not
            // already among them; members that plan.Line cannot resolve are dropped.
            var all = new List<KlLineRecord>(lines);
            if (existing != null)
            {
                all.AddRange(existing.Members.Select(plan.Line).Where(l => l != null && !all.Contains(l!))!);
            }
            // Without an existing trench, soil and cable depth come from the first new line, so
            // lines must not be empty here.
            TrenchSettings ts = existing?.Settings.Clone()
                                ?? new TrenchSettings { Soil = lines[0].Own.Soil, CableDepthMm = lines[0].Own.CableDepthMm };
            // A norm of zero or less falls back to 100 mm.
            int minClearMm = norms.CableClearMinMm > 0 ? norms.CableClearMinMm : 100;
            // Precedence is the explicit clearMm, then the existing trench's clearance, then the
            // minimum; for example, a new trench with no argument and a zero norm gets 100 mm.
            ts.ClearMm = clearMm ?? (existing != null ? existing.Settings.ClearMm : minClearMm);
            ui.ClearMm = ts.ClearMm; ui.ClearMinMm = minClearMm; ui.ClearSource = norms.CableClearSource;
            // A non-empty caller hint wins; otherwise the label names either the existing trench
            // or a new one.
            ui.ClearHint = clearHint.Length > 0 ? clearHint
                : existing != null ? "Клиренс траншеи: " + CableLayout.TrenchShown(plan, existing) : "Клиренс новой траншеи:";
            // The trial segment covers every line, existing members included; it may be null, in
            // which case the summary shows an empty type, zero volume and a fallback protection
            // key.
            var seg = BuildTrialSegment(all, ts);
            // Each line's Parallel count is summed, so lines with 2 and 1 parallel cables give 3;
            // this total drives the group judgement and the cable-count limit.
            int cables = all.Sum(l => l.Parallel);
            foreach (KlLineRecord line in lines)
            {
                ui.Lines.Add(line.Name + ": " + line.CableText(reference));
            }
            if (existing != null)
            {
                ui.Lines.Add("Существующая нитка " + CableLayout.TrenchShown(plan, existing) + ": "
                    + string.Join(", ", existing.Members.Select(plan.Line).Where(l => l != null).Select(l => l!.Name)));
            }
            string names = string.Join(", ", lines.Select(l => l.Name));
            // Cable length covers only the new lines, each at length × max(1, Parallel); for
            // example, 40 m with Parallel 0 and 2 gives 40 + 80 = 120 m.
            double section = lines.Sum(l => lengthM * Math.Max(1, l.Parallel));
            ui.One = $"Итого: {cables} кабеля в одном траншее, тип траншеи — {FormatTrenchType(seg)}, грунт — {norms.Document}; линии: {names}.\n"
                     + $"Длина траншеи: {App.Num(lengthM, "м")}, объём земли (грунт I): {App.Num(seg?.DigM3 ?? 0, "м")}, "
                     + $"длина кабелей: {App.Num(section, "м")}.\nТип работ — {Ixdavel.Core.Kl.ProtectionKinds.Title(seg?.Protection ?? "же")}.\n"
                     + "Зазор не задан.";
            // Per-line current texts are built only when the reference has an ampacity table.
            var amp = reference.Ampacity;
            if (amp != null)
            {
                foreach (KlLineRecord line in lines)
                {
                    var cable = reference.Cable(line.Mark);
                    // A line whose mark is not in the cable table, or has no electrical data, gets
                    // a note instead and is skipped.
                    if (cable == null || !cable.HasElectrical)
                    {
                        ui.OneByLine.Add($"{line.Name}: {line.Mark} — маркировка вне таблицы, сведений о нитке нет.");
                        continue;
                    }
                    // own judges the line alone with its own cable count and settings; one judges
                    // it among all cables under the shared trench settings ts.
                    var own = JudgeAmpacity(amp, line, cable, Math.Max(1, line.Parallel), line.Own, settings);
                    var one = JudgeAmpacity(amp, line, cable, cables, ts, settings);
                    int m = Math.Max(1, line.Parallel);
                    // Allowed current per cable is multiplied by the parallel count m; if either
                    // judgement has no value, the joint judgement's no-data text is shown, else
                    // the line's own.
                    ui.OneByLine.Add(one.AllowedA == null || own.AllowedA == null
                        ? line.Name + ": " + (one.NoData ?? own.NoData)
                        : $"{line.Name}: {App.Num(own.AllowedA.Value * m, "А")} и {App.Num(one.AllowedA.Value * m, "А")} в {cables}— сечений, k = {App.Num(one.Kgroup ?? 1, "—")} и {App.Num(own.Kgroup ?? 1, "—")}.");
                }
            }
            if (seg != null)
            {
                // Segment warnings containing that word are left out of the list.
                ui.OneWarnings.AddRange(seg.Warnings.Where(w => !w.Contains("сечению")));
            }
            // Only the first line in all that has a reserve link is considered.
            KlLineRecord? reserve = all.FirstOrDefault(l => l.ReserveId != ObjectId.Null);
            // PairCatI selects the reserve case: when true, a single trench is blocked, otherwise
            // only a warning is added.
            bool baseReserve = reserve != null && CableLayout.PairCatI(reserve, plan.Line(reserve.ReserveId));
            if (reserve != null && !baseReserve)
            {
                ui.OneWarnings.Add($"Линия {reserve.Name} связана с {plan.Line(reserve.ReserveId)?.Name} хладагентной линией; её резерв— как у основной линии "
                                   + CableLayout.ReserveBasis(false));
            }
            // The reserve block is checked before the cable-count limit, so it wins; any non-empty
            // OneBlocked tells the command that one trench is not allowed.
            if (reserve != null && baseReserve)
            {
                ui.OneBlocked = $"Линия {reserve.Name} связана с {plan.Line(reserve.ReserveId)?.Name} хладагентной линией, единственный траншей ей невозможен; резерв— у хладагента "
                                + CableLayout.ReserveBasis(true);
            }
            else if (cables > norms.MaxCablesInTrench)
            {
                ui.OneBlocked = $"Кабелей {cables}— больше {norms.MaxCablesInTrench}, см. {norms.Document}.";
            }
            // Beside is the text for separate trenches; the report uses it when one trench is not
            // chosen.
            ui.Beside = $"Расстояние между параллельными траншеями: {App.Num(norms.BetweenParallelTrenchesM, "—")} м, {norms.Document}."
                + (reserve != null ? " [" + CableLayout.ReserveBasis(baseReserve) + "]" : "")
                + " [70]";
            return ui;
        }

        /// <summary>Прокладка выбранных линий кабеля в одной траншее: новой для двух и более линий или
        /// существующей. Длина берётся по существующей траншее или по двум указанным точкам на первой
        /// линии; решение принимается в окне, итог выводится в отчёт.</summary>
        [CommandMethod("NZ_KL_VMESTE", CommandFlags.UsePickSet)]
        public void KlTogether()
        {
            // Everything runs inside ErrorLog.Run under a title; each return inside the lambda
            // just ends the command.
            ErrorLog.Run("Линии кабеля вместе", () =>
            {
                Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings settings = ProjectSettings.Load(db);
                // Lengths are converted with MetersPerUnit, so the command stops if
                // EnsureMetersPerUnit fails.
                if (!EnsureMetersPerUnit(settings))
                {
                    return;
                }
                List<ObjectId> ids = SelectObjectIds(ed, "Выберите линии кабеля");
                if (ids.Count == 0)
                {
                    return;
                }
                double unit = settings.MetersPerUnit ?? 1;
                var lines = new List<KlLineRecord>();
                var picked = new List<KlLineRecord>();
                TrenchRecord? existing = null;
                int trenchCount = 0;
                KlPlan plan;
                // The plan is built once and all later lookups use it; it is not rebuilt when the
                // selection grows.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    plan = CableLayout.Plan(db, tr, settings);
                    tr.Commit();
                }
                // CollectLines resets and reclassifies ids on each call. An id that resolves to a
                // line goes to lines; otherwise an id inside a trench counts toward trenchCount.
                // For a cable trench it also sets existing, overwriting any earlier one, and adds
                // the resolvable members to picked without duplicates.
                void CollectLines()
                {
                    lines.Clear(); picked.Clear(); existing = null; trenchCount = 0;
                    foreach (ObjectId id in ids)
                    {
                        KlLineRecord? line = plan.Line(id);
                        if (line != null)
                        {
                            lines.Add(line);
                            continue;
                        }
                        TrenchRecord? trench = plan.Trenches.FirstOrDefault(t => t.Members.Contains(id));
                        if (trench != null)
                        {
                            trenchCount++;
                            if (trench.IsKl)
                            {
                                existing = trench;
                                foreach (ObjectId m in trench.Members)
                                {
                                    KlLineRecord? l = plan.Line(m);
                                    if (l != null && !picked.Contains(l))
                                    {
                                        picked.Add(l);
                                    }
                                }
                            }
                        }
                    }
                }
                CollectLines();

                // Линии, идущие с единственной выбранной линией в одной траншее или стыкующиеся с ней, добавляются к выбору.
                if (trenchCount == 0 && lines.Count == 1)
                {
                    // Runs only when exactly one line and no trench were selected; found lines are
                    // added to ids and everything is collected again.
                    List<KlLineRecord> under;
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        under = FindNeighbourLines(db, tr, settings, plan, lines[0]);
                        tr.Commit();
                    }
                    if (under.Count > 0)
                    {
                        App.Message($"Под линией {lines[0].Name}: "
                                    + string.Join(", ", under.Select(l => l.Name)) + " — найдены без своего траншэя в одной подтрассе с ней и включены в состав одного траншэя.");
                        ids = ids.Concat(under.Select(l => l.Id)).Distinct().ToList();
                        CollectLines();
                    }
                }

                // Interactive only: prompt again when a new trench has fewer than two lines, or
                // the picked trench has no resolvable member lines. The implied selection is
                // cleared first, and the filter accepts only lightweight polylines.
                if (!App.IsConsole && trenchCount <= 1
                    && ((existing == null && lines.Count < 2) || (existing != null && picked.Count == 0)))
                {
                    ed.SetImpliedSelection(Array.Empty<ObjectId>());
                    string p = existing != null
                        ? "Выберите линии, которые идут с ниткой " + CableLayout.TrenchShown(plan, existing) + ": "
                        : lines.Count == 1 ? "Выбрана только " + lines[0].Name + "— тракт с новой линией выбирают тем же путём. "
                            + "Добавьте линии кабелей к выбору." : "Выберите линии кабеля";
                    PromptSelectionResult r = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = p },
                        new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "LWPOLYLINE") }));
                    if (r.Status != PromptStatus.OK)
                    {
                        return;
                    }
                    // New picks are merged with the earlier ids, and Distinct drops repeats before
                    // reclassifying.
                    ids = ids.Concat(r.Value.GetObjectIds()).Distinct().ToList();
                    CollectLines();
                }
                // Ids from more than one trench are rejected.
                if (trenchCount > 1)
                {
                    Report("Выберите ровно одну существующую полилинию; добавлять по одной паре или группе нельзя.");
                    return;
                }
                // With a trench and no lines, the target is that trench; with two or more lines
                // and no trench, it is the first trench already holding all of them; otherwise
                // null. ChooseTogetherOption then decides, and any answer other than 3 ends the
                // command.
                TrenchRecord? targetExisting = existing != null && lines.Count == 0 && picked.Count > 0 ? existing
                    : existing == null && lines.Count >= 2
                      ? plan.Trenches.FirstOrDefault(t => lines.All(l => t.Members.Contains(l.Id)))
                      : null;
                if (targetExisting != null
                    && ChooseTogetherOption(db, settings, targetExisting, existing != null ? picked : lines, existing == null, null) != 3)
                {
                    return;
                }
                if (existing == null && lines.Count < 2)
                {
                    Report("Новый траншей: выбрано связанных линий— " + lines.Count + ".");
                    return;
                }
                if (existing != null && lines.Count == 0)
                {
                    Report("В траншэе уже есть нитка " + CableLayout.TrenchShown(plan, existing) + "— выберите хотя бы одну линию, которая с ней идёт.");
                    return;
                }
                // The first line's polyline is the one the stretch is measured along.
                KlLineRecord first = lines[0];

                // The gaps stay 0 when an existing trench supplies the length.
                double startGap = 0, endGap = 0;
                double lengthM;
                string stretch;
                if (existing != null)
                {
                    lengthM = existing.LengthM;
                    stretch = "Существующая нитка " + CableLayout.TrenchShown(plan, existing) + ", " + App.Num(lengthM, "м") + ".";
                }
                else
                {
                    (PromptStatus s, ObjectId id, Point3d first3, double stol) = PickLineWithJig(doc, settings,
                        "Укажите точку, с которой начнётся тракт " + first.Name + ":", "началом", new[] { first.Id }, false, null);
                    if (s != PromptStatus.OK)
                    {
                        return;
                    }
                    (PromptStatus s2, _, Point3d last3, _) = PickLineWithJig(doc, settings,
                        "Укажите точку, которой он закончится", "окончанием", new[] { first.Id }, false, stol);
                    // The second pick reuses the tolerance stol returned by the first pick.
                    if (s2 != PromptStatus.OK)
                    {
                        return;
                    }
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var pl = (Polyline)tr.GetObject(first.Id, OpenMode.ForRead);
                        // DistAt gives distances along the first polyline in drawing units.
                        startGap = CableLayout.DistAt(pl, new Point2d(first3.X, first3.Y));
                        endGap = CableLayout.DistAt(pl, new Point2d(last3.X, last3.Y));
                        tr.Commit();
                    }
                    // Taking the absolute difference makes the pick order irrelevant; for example,
                    // gaps of 120 and 20 units at 0.5 m per unit give 50 m.
                    lengthM = Math.Abs(endGap - startGap) * unit;
                    // Stretches shorter than 0.5 m are rejected.
                    if (lengthM < 0.5)
                    {
                        Report("Тракт укладывается на себя от этой точки до той же: " + first.Name + ".");
                        return;
                    }
                    stretch = $"На плане выбраны полилинии {App.Num(lengthM, "м")} — {first.Name}; "
                        + $"нулевая точка слоя DimPnt015 от {App.Num(Math.Min(startGap, endGap) * unit, "мм")} до {App.Num(Math.Max(startGap, endGap) * unit, "мм")}.";
                }
                // The window data is built with no explicit clearance and no hint, so the defaults
                // in BuildJointLayingInfo apply.
                Ui.JointLayingInfo info = BuildJointLayingInfo(plan, lines, existing, lengthM, stretch, settings, null, "");
                bool oneTrench = info.OneBlocked.Length == 0;
                // In console mode an existing trench passes a null clearance and a new trench uses
                // the computed one; the window's result overrides both.
                int? clearMm = existing != null ? null : info.ClearMm;
                if (!App.IsConsole)
                {
                    var one = new Ui.JointLayingWindow(info, false);
                    if (Modal.Show(one) != true)
                    {
                        return;
                    }
                    oneTrench = one.OneTrench;
                    clearMm = one.ClearMm;
                }
                else if (!oneTrench && existing != null)
                {
                    // This stop is only for an existing trench; a blocked new trench in the
                    // console goes on with separate trenches.
                    App.Message("В консоли единственный траншей создать нельзя: " + info.OneBlocked);
                    return;
                }
                // DescribeLayout does the layout work and reports through created whether anything
                // was made; when nothing was, only its message is reported.
                string msg = DescribeLayout(db, settings, lines, first, startGap, endGap, lengthM,
                    oneTrench, existing, out bool created, 5, null, clearMm, true, false);
                SyncDrawingLayers(db, settings);
                if (oneTrench)
                {
                    // After a single trench, MergeClosedGroups runs on the new lines; a non-empty
                    // problem triggers another layer sync and is appended to the message.
                    string problem = MergeClosedGroups(db, settings, lines.Select(l => l.Id).ToList(), null);
                    if (problem != null && problem.Length > 0)
                    {
                        SyncDrawingLayers(db, settings);
                        msg += "\n" + problem;
                    }
                }
                // When something was created, the summary adds either the one-trench total with
                // per-line currents and warnings, or the separate-trench text.
                Report(!created
                    ? msg
                    : msg + "\nТаким образом: " + (oneTrench
                        ? info.One + (info.OneByLine.Count > 0 ? "\n" + string.Join("\n", info.OneByLine) : "")
                          + (info.OneWarnings.Count > 0 ? "\n" + string.Join("\n", info.OneWarnings) : "")
                        : info.Beside));
            });
        }

        /// <summary>Линии рядом с линией <paramref name="line"/>: другие линии её траншей и линии,
        /// полилинии которых лежат вплотную к ней. Сама линия не включается; результат упорядочен по имени.</summary>
        internal static List<KlLineRecord> FindNeighbourLines(Database db, Transaction tr, ProjectSettings settings, KlPlan plan, KlLineRecord line)
        {
            var under = new List<KlLineRecord>();
            // An id that is not a polyline, or a polyline of zero length, yields an empty list.
            var first = tr.GetObject(line.Id, OpenMode.ForRead) as Polyline;
            if (first == null || first.Length <= 0)
            {
                return under;
            }
            // First, the other members of every trench that contains the line are added once each.
            foreach (TrenchRecord t in plan.Trenches.Where(t => t.Members.Contains(line.Id)))
            {
                foreach (ObjectId id in t.Members)
                {
                    if (id != line.Id)
                    {
                        KlLineRecord? l = plan.Line(id);
                        if (l != null && under.All(u => u.Id != id))
                        {
                            under.Add(l);
                        }
                    }
                }
            }
            // Then every other non-erased plan line whose polyline KlStack.Near finds close to the
            // first is added; the four limits are metre values passed through settings.ToUnits,
            // and a non-empty result counts as near.
            foreach (KlLineRecord l in plan.Lines)
            {
                if (l.Id == line.Id || l.Id.IsErased || under.Any(u => u.Id == l.Id))
                {
                    continue;
                }
                var p = tr.GetObject(l.Id, OpenMode.ForRead) as Polyline;
                if (p == null || p.Length <= 0
                    || KlStack.Near(first, p, settings.ToUnits(0.1), settings.ToUnits(0.25), settings.ToUnits(5), settings.ToUnits(5)).Count == 0)
                {
                    continue;
                }
                under.Add(l);
            }
            // Natural ordering puts a name like L2 before L10.
            return under.OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
        }
    

    /// <summary>The trench type of a segment: the type's name, else its bottom width × depth in mm.</summary>
    private static string FormatTrenchType(Ixdavel.Core.Kl.TrenchSegment seg) =>
        seg == null ? ""
        : seg.Type != null && seg.Type.Name.Length > 0 ? seg.Type.Name
        : seg.WidthMm + "×" + seg.TrenchDepthMm;
}
}
