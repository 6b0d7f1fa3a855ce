/*
 * Runs a self-test of how street lamps enter line load and lighting output, and reports each check
 * through the `want` callback. It first compares two synthetic loads built outside the drawing. It
 * then opens a transaction, marks poles on the first line with at least four nodes as lamps, and
 * recalculates that line with lamps on or off and route "tp" data present or removed. Lamp flags
 * and route data are switched back after those runs. Project settings are saved to the database
 * twice along the way. On the normal path the transaction is aborted at the end, and `finally`
 * disposes it on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Each `want` call passes a group title, a check name, an expected text and an actual text
    /// built from the computed values.
    /// </summary>
    private static void RunLampReport(Database db, Action<string, string, string, string> want)
    {
        // Counts poles switched from no lamp to lamp; it is assigned only inside the transaction
        // and reused in the last report.
        int welded;
        var pr = new NetworkCalculator(NetCalc.Reference);
        // Eighteen outdoor lights of 0.05 kW at cos φ 0.95, added to the apartment defaults so
        // `calc` and `none` differ only by them.
        var far = new Consumer { Kind = ConsumerKind.OutdoorLight, Name = "далёконадуто", PowerKw = 0.05, CosPhi = 0.95, Count = 18 };
        var homes = App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.ApartmentBuilding, Count = 10 }, null, null);
        var calc = pr.Load(new List<Consumer> { homes, far }, "Ft");
        var none = pr.Load(new List<Consumer> { homes }, "Ft").Kw;
        // Wraps `calc` in a one-line substation result so `LoadTable` can be searched for rows by
        // the text of their first cell.
        var tlsBlock = LoadTable(new SubstationResult { Name = "БТП", Total = calc, BusKw = calc.Kw, BusKvar = calc.Kvar, Lines = { new SubstationLine { Name = "ф", Load = calc } } }, NetCalc.Reference.ULineKv, null, null);
        var tlsRow = tlsBlock.Rows.FirstOrDefault(r => r[0].StartsWith("ТЛС", StringComparison.Ordinal));
        var occupancyRow = tlsBlock.Rows.FirstOrDefault(r => r[0].StartsWith("точек учёта ", StringComparison.Ordinal));
        // The last part reads "да" only when `calc.Kw − none` equals `CoaxialDupShare` within
        // 1e-9; otherwise it prints `calc.Kw`. The occupancy cell is shown with its fixed prefix
        // cut off.
        want("Контроль чисел", "Нагрузка вокруг участка без приборов", $"по-старому → загрузка {App.Num(none, "0.###")} кВт. Передача {App.Num(none + CoaxialDupShare, "0.###")} кВт", $"{(tlsRow == null ? "—" : tlsRow[0] + "|" + tlsRow[5] + "|>")} / {(occupancyRow == null ? "—" : occupancyRow[0].Substring("точек учёта ".Length))} / {(Math.Abs(calc.Kw - none - CoaxialDupShare) < 1e-9 ? "да" : App.Num(calc.Kw, "0.###"))}");
        var tr = db.TransactionManager.StartTransaction();
        try
        {
            // The settings start with zero lamp power and an empty lamp file, so the first
            // calculations run with no lamp wattage.
            var ps = ProjectSettings.Load(db);
            ps.LoadMethod = "Ft";
            ps.LampFile = "";
            ps.LampPowerW = 0;
            ps.LampCos = 0.95;
            // Lines with fewer than four nodes are skipped. If none qualifies, the check reports
            // "нет" and aborts before any drawing change.
            var line = NetCalc.BuildInputs(db, tr, ps).FirstOrDefault(l => l.Nodes.Count >= 4);
            if (line == null)
            {
                want("Контроль чисел", "Номиналы схемы", "есть", "нет");
                tr.Abort();
                return;
            }
            welded = 0;
            // The first node is skipped. Each other node id is read as a hex handle, and only
            // poles found with `Lamp` false are switched on and counted.
            foreach (var node in line.Nodes.Skip(1))
            {
                if (long.TryParse(node.Id, System.Globalization.NumberStyles.HexNumber, null, out var h)
                    && db.TryGetObjectId(new Handle(h), out var oid)
                    && Drawing.ReadPole(tr, oid) is { Lamp: false } fresh)
                {
                    fresh.Lamp = true;
                    Drawing.WritePole(tr, (BlockReference)tr.GetObject(oid, OpenMode.ForWrite), fresh);
                    welded++;
                }
            }
            // Counts lamp poles over the whole drawing, not just the chosen line.
            var totalLamps = Drawing.ReadPoles(db, tr, null).Count(p => p.Lamp);
            var remark = Protocol.Collect(db, tr, ps, out _).FirstOrDefault(x => x.Text.Contains("для этого режима"));
            // If the remark text begins with that count and a space, only the number is shown;
            // otherwise the whole remark text is shown.
            want("Контроль чисел", "Лампы привязались на проводке", $"Лампы {totalLamps} / для этого режима", remark != null ? "Лампы " + (remark.Text.StartsWith(totalLamps + " ", StringComparison.Ordinal) ? totalLamps.ToString(App.Ru) : remark.Text) + " / " + remark.Basis : "нет");
            var before = NetCalc.CalculateAll(db, tr, ps).FirstOrDefault(r => r.LineName == line.LineName);
            var beforeS = before == null ? null : NetCalc.Substations.FirstOrDefault(x => x.Lines.Any(l => l.Name == before.LineName));
            // The TLS label may sit in the first or the second cell, so both are tried.
            var beforeTls = beforeS == null ? null : LoadTable(beforeS, NetCalc.Reference.ULineKv, null, null).Rows.FirstOrDefault(r => r[0].StartsWith("ТЛС", StringComparison.Ordinal) || (r.Length > 1 && r[1].StartsWith("ТЛС", StringComparison.Ordinal)));
            // A 7-cell row is remapped so its cells 1 and 2 land at indexes 0 and 5, matching the
            // `[0]`/`[5]` reads used for the other row shape.
            var beforeR = beforeTls == null ? null : beforeTls.Length == 7 ? new[] { beforeTls[1], "", "", "", "", beforeTls[2] } : beforeTls;
            // With no result, the report is empty and both heading flags below come out false.
            var reportBlocks = before != null ? CalcReport(new List<CalcResult> { before }, ps, false, false) : new List<Ui.Dialogs.ReportBlock>();
            var warningsBefore = reportBlocks.Any(b => b.Heading.Contains("Удостоверение")
                || b.Heading.Contains("Наконечники"));
            var thresholdBefore = reportBlocks.Any(b => b.Heading.Contains("Загрузка")
                || b.Heading.Contains("Ток"));
            want("Контроль чисел"
                , "Номера проволоки"
                , "по-старому → " + FormatWithPluralForm(totalLamps) + " не проверялись"
                , $"{(beforeR == null ? "—" : beforeR[0] + "|" + beforeR[5] + "|>")} / {(warningsBefore ? "есть" : "нет")} / {(thresholdBefore ? "есть" : "нет")} / {(before == null || !before.Checks.Any(c => c.Status != CheckStatus.Ok && c.Name.Contains("освещ")) ? "нет" : "да")}"
);
            // Same method as `ps`, but with 50 W lamps at 0.95, so lamp poles now add load.
            var lampSettings = ProjectSettings.Load(db);
            lampSettings.LoadMethod = "Ft";
            lampSettings.LampFile = "";
            lampSettings.LampName = "";
            lampSettings.LampPowerW = 50;
            lampSettings.LampCos = 0.95;
            var withLamps = CalculateLine(db, tr, line, lampSettings, out _);
            var beforeNoLamp = Protocol.Collect(db, tr, lampSettings, out _).Any(x => x.Text.Contains("какого-то из расчётов"));
            // Keeps each route's "tp" value by id before removing it, so the lines that follow can
            // calculate without it and the values can be written back later.
            var routeTp = Drawing.AllRoutes(db, tr).ToDictionary(id => id, id => Drawing.ReadRouteData(tr, id).GetValueOrDefault("tp"));
            foreach (var id in routeTp.Keys)
            {
                Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(id, OpenMode.ForWrite), d => d.Remove("tp"));
            }
            var withoutTp = CalculateLine(db, tr, line, lampSettings, out var withoutTpSub);
            var lampNodes = string.Join(", ", NetCalc.BuildInputs(db, tr, lampSettings).Where(l => l.LineName == line.LineName).SelectMany(l => l.Nodes).Where(n => n.Consumers.Any(c => c.Kind == ConsumerKind.OutdoorLight)).Select(n => n.Id));
            var lampCount = NetCalc.BuildInputs(db, tr, lampSettings).Where(l => l.LineName == line.LineName).SelectMany(l => l.Nodes).Sum(n => n.Consumers.Count(c => c.Kind == ConsumerKind.OutdoorLight));
            // Lamp flags are cleared only to compute `noLamps`, then set back on the same poles.
            var lampPoles = Drawing.ReadPoles(db, tr, null).Where(p => p.Lamp).ToList();
            foreach (var pole in lampPoles)
            {
                pole.Lamp = false;
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
            }
            var noLamps = CalculateLine(db, tr, line, lampSettings, out var noLampsSub);
            foreach (var pole in lampPoles)
            {
                pole.Lamp = true;
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
            }
            foreach (var kv in routeTp)
            {
                Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(kv.Key, OpenMode.ForWrite), d => d["tp"] = kv.Value);
            }
            // The expected lamp share goes through the same calculator and "Ft" method, with one
            // 0.05 kW consumer per counted lamp, instead of a plain sum.
            var lampKw = new NetworkCalculator(NetCalc.Reference).Load(Enumerable.Range(0, lampCount).Select(_ => new Consumer { Kind = ConsumerKind.OutdoorLight, PowerKw = 0.05, CosPhi = 0.95, Count = 1 }).ToList(), "Ft").Kw;
            // The head-segment difference must equal `lampKw` within 1e-6. When no lamps were
            // counted, the largest voltage drop must also be unchanged within 1e-9.
            var lampsMatch = withoutTp != null && noLamps != null && Math.Abs(withoutTp.Segments[0].Load.Kw - noLamps.Segments[0].Load.Kw - lampKw) < 1e-6
                && (lampCount > 0 || Math.Abs(withoutTp.Segments.Max(s => s.DeltaUPercent) - noLamps.Segments.Max(s => s.DeltaUPercent)) < 1e-9);
            // Compares the run with routes intact against the run with "tp" removed and lamps off.
            var lampsLoaded = withLamps != null && noLamps != null && withLamps.Segments[0].Load.Kw > noLamps.Segments[0].Load.Kw + 1e-9;
            var lampBlocks = withoutTp == null ? new List<Ui.Dialogs.ReportBlock>() : CalcReport(new List<CalcResult> { withoutTp }, lampSettings, false, false);
            var lampNote = lampBlocks.Any(b => b.Heading.StartsWith("Участки", StringComparison.Ordinal) && b.Notes.Any(n => n.StartsWith("Освещение", StringComparison.Ordinal)));
            var lampCheck = withoutTp != null ? withoutTp.Checks.Any(c => c.Name.Contains("провод освещения")) : false;
            var substationGrew = withoutTpSub != null && noLampsSub != null && withoutTpSub.Total.Kw > noLampsSub.Total.Kw + 1e-9;
            // On a mismatch, both head-segment loads and the ids of the lamp nodes are printed in
            // place of "да".
            want("Контроль чисел", "Лампы в нагрузке линии", "по-старому → лампы не входили в нагрузку",
                $"{(lampsLoaded ? "да" : "нет")} / {(beforeNoLamp ? "есть" : "нет")} / {(lampsMatch ? "да" : $"<<{FormatNumber5(withoutTp?.Segments[0].Load.Kw ?? 0)} − {FormatNumber5(noLamps?.Segments[0].Load.Kw ?? 0)} без ламп: {lampNodes}|>")} / {(lampNote ? "есть" : "<<" + string.Join("; ", lampBlocks.Where(b => b.Heading.StartsWith("Участки", StringComparison.Ordinal)).SelectMany(b => b.Notes).Where(n => n.Contains("освещ"))) + "|>")} / {(lampCheck ? "провод освещения проверен" : withoutTp?.LightWire?.Text ?? "—")} / {(substationGrew ? "да" : "нет")}");
            var brackets = new BracketHolder { br = Lighting.Brackets() };
            var lampPolesNow = Drawing.ReadPoles(db, tr, null).Where(p => p.Lamp).ToList();
            var bracketPole = lampPolesNow.FirstOrDefault(p => p.Installations.Any(i => i.Key == "Кронштейн"));
            var consolePole = lampPolesNow.FirstOrDefault(p => p.Installations.Any(i => i.Key == "Консоль"));
            // These tilted settings are never saved; they are only passed in to describe a light
            // position.
            var tilted = ProjectSettings.Load(db);
            tilted.LampByBracket = false;
            tilted.LampTiltDeg = 5;
            tilted.LampArmM = 1;
            var placed = Lighting.Places(db, tr, ps, new List<string>(), null);
            // Saves the non-bracket mode with a 5° tilt, and reading it back checks that the flag
            // persisted. The next block then saves bracket mode with zero tilt and arm, which is
            // the state left in the database.
            var saved = ProjectSettings.Load(db);
            saved.LampTiltDeg = 5;
            saved.LampByBracket = false;
            saved.Save(db);
            var plane = !ProjectSettings.Load(db).LampByBracket;
            var savedBr = ProjectSettings.Load(db);
            savedBr.LampTiltDeg = 0;
            savedBr.LampArmM = 0;
            savedBr.LampByBracket = true;
            savedBr.Save(db);
            want("Контроль чисел", "Лампы через кронштейн", "по-старому → все стоят в одном дне / TILT — для каждого", $"{DescribeBracket("КР-1", ref brackets)} / {DescribeBracket("КР-2", ref brackets)} / {DescribeLightPosition(bracketPole, ps)} / {DescribeLightPosition(consolePole, ps)} / {DescribeLightPosition(bracketPole, tilted)} / {string.Join(", ", placed.Select(x => x.TiltDeg.ToString(App.Ru)).Distinct().OrderBy(x => x))} / {(Lighting.TypeMissing(ps) ? "да" : "нет")} / {(plane ? "да" : "нет")}");
            Grounding.Apply(db, tr, ps, out _);
            // Lamp poles that carry a distribution board are left out. Any remaining grounded lamp
            // pole is listed against an expected "—".
            var withVru = new HashSet<ObjectId>(DistributionBoard.All(db, tr).Select(v => v.PoleId));
            var want0 = Drawing.ReadPoles(db, tr, null).Where(p => p.Lamp && !withVru.Contains(p.Id)).ToList()
                .Where(p => p.Grounded).Select(p => p.Number)
                .ToList();
            want(
                "Контроль чисел",
                "повторное заземление"
                , "—",
                want0.Count == 0 ? "—" : string.Join(", ", want0));
            // `ps` still had zero lamp power, so it is raised to 50 W before the final line
            // calculation.
            ps.LampPowerW = 50;
            var resA = NetCalc.CalculateAll(db, tr, ps).FirstOrDefault(r => r.LineName == line.LineName);
            var lampNodeCount = line.Nodes.Count == 0 ? 0 : NetCalc.BuildInputs(db, tr, ps).First(l => l.LineName == line.LineName).Nodes.Sum(n => n.Consumers.Count(c => c.Kind == ConsumerKind.OutdoorLight));
            // Expected lighting load at 0.05 kW per lamp consumer, e.g. 6 lamps give 0.3 kW.
            var lampLoad = lampNodeCount * 0.05;
            var segs = resA != null ? CalcReport(new List<CalcResult> { resA }, ps, false, false).FirstOrDefault(b => b.Heading.StartsWith("Участки", StringComparison.Ordinal)) : null;
            var lightColumn = segs == null ? -1 : Array.IndexOf(segs.Head, "Освещение, кВт");
            // Reads the lighting column from the first row whose length equals the header's, and
            // shows "—" when the table or column is missing.
            var lightCell = segs != null && lightColumn >= 0 ? segs.Rows.First(r => r.Length == segs.Head.Length)[lightColumn] : "—";
            // The expected text pairs `welded` with itself. The actual text pairs the counted lamp
            // consumers with `welded`, so the two match only when every switched pole added
            // exactly one lamp consumer.
            want("Контроль чисел", "Нумерация участков на уличном освещении", $"{welded}|{welded} × {App.Num(lampLoad, "0.###")} кВт", $"{lampNodeCount}|{welded} / {(resA != null && resA.Total.OutdoorLightKw > 0 && Math.Abs(resA.Total.OutdoorLightKw - lampLoad) < 1e-9 ? "да" : resA == null ? "расчёт не собран" : App.Num(resA.Total.OutdoorLightKw, "0.###"))} / {lightCell} / {(segs == null || !segs.Notes.Any(n => n.StartsWith("Уличное освещение", StringComparison.Ordinal)) ? "нет" : "есть")}");
            // Rolls back every change made through the transaction during the test.
            tr.Abort();
        }
        finally { tr.Dispose(); }
    }
}
