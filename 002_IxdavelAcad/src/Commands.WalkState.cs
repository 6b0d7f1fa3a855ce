using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_WALK_STATE")]
    public void WalkState()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        var temp = Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath();
        try
        {
            var prize = ProjectSettings.Load(db);
            TpRecord? tp;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                tp = FeedChecks.All(db, tr).First(r => r.Name.Equals(NetCalc.KtpWalk, StringComparison.OrdinalIgnoreCase));
                tr.Commit();
            }
            sb.AppendLine();
            sb.AppendLine($"=== КТП {NetCalc.KtpWalk} ===");
            WriteStateReport(db, prize, tp!, sb);
        }
        catch (System.Exception ex)
        {
            sb.AppendLine($"ошибка {ex}");
        }
        File.AppendAllText(Path.Combine(temp, "ixdavel_calc.txt"), sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage("\nНЗ_ЛИНИИ_СОСТОЯНИЕ: OK.");
    }

    private static void WriteStateReport(Database db, ProjectSettings prize, TpRecord tp, StringBuilder sb)
    {
        using var tr2 = db.TransactionManager.StartTransaction();
        var plan = Ixdavel.Acad.CableLayout.Plan(db, tr2, prize);
        var id = CableLayout.HandleOf(tp.Id);
        NetCalc.CalculateAll(db, tr2, prize);
        var trl = NetCalc.Substations.Where(s => s.Id == id).OrderBy(s => s.BusSection).ToList();
        NetCalc.Whole.TryGetValue(id, out var whole);
        foreach (var sub in trl)
        {
            sb.AppendLine($"ТРЛ секция {sub.BusSection}: {App.Num(sub.BusKva)} кВА, загрузка {(sub.LoadingPercent is { } lp ? $"{App.Num(lp, format: "0.0")}%" : "—")}, проблемы: {string.Join(", ", NetCalc.BusProblems(sub).DefaultIfEmpty("—"))}");
        }
        foreach (var l in BuildSheetModel(db, tr2, prize, FeedChecks.Read(tr2, tp.Id)).Loads)
        {
            var match = trl.FirstOrDefault(t => t.BusSection == l.Section);
            var agrees = match is not null && (l.Kva is { } lk ? Math.Abs(lk - match.BusKva) < 0.05 : NetCalc.BusProblems(match).Count > 0);
            sb.AppendLine($"нагрузка {l.Section}: {(l.Kva is { } lka ? $"{App.Num(lka)} кВА" : "—")}, {l.Emergency} — {(agrees ? "да" : "нет")}");
        }
        var ulineKv = NetCalc.Reference.ULineKv;
        foreach (var sub in trl)
        {
            var t = LoadTable(sub, ulineKv, whole, NetCalc.WholeProblems.GetValueOrDefault(id));
            foreach (var row in t.Rows.Where(r => r.Length > 0 && r[0].Length > 0))
                sb.AppendLine($"ТРЛ секция {sub.BusSection}: {string.Join(" ", row)}");
            var footer = t.Rows.LastOrDefault(r => r is ["Итого по шине", _, _, _, _]);
            if (footer is null) continue;
            var foot = footer.Any(u => u == App.Num(sub.BusKva));
            sb.AppendLine($"ТРЛ секция {sub.BusSection}: {string.Join(" ", footer)} — {(foot ? "да" : "нет")}");
        }
        var oneCalc = EkScheme.Calc(db, tr2, prize, tp, plan);
        var oneModel = EkScheme.Model(db, tr2, prize, tp, plan, oneCalc);
        var calc = CollectPeakLoads(db, tr2, prize, WalkLines);
        foreach (var n in WalkLines)
        {
            var f = oneModel.Feeders.FirstOrDefault(x => x.Name == n);
            var sch = calc.TryGetValue("", out var byFeeder) && byFeeder.TryGetValue(n, out var s) ? (double?)s.Item2 : null;
            var all = calc.Where(kv => kv.Key != "" && kv.Value.ContainsKey(n)).Select(kv => (double?)kv.Value[n].Item2);
            var exp = all.DefaultIfEmpty(null).Max();
            var cur = f is null ? null : $"расчётно {f.Bus}, Pp {App.Num(f.Kw ?? 0)} кВт, ток {App.Num(f.CurrentA ?? 0)} А, ав Pp {(f.CurrentEmergencyA is { } ce ? $"{App.Num(f.KwEmergency ?? 0)} кВт, ток {App.Num(ce)} А" : "—")}" + (f.NoCalc.Length > 0 ? $", расчёт неу: {f.NoCalc}" : "");
            cur ??= "расчётно нет";
            var agrees = f is null || (sch is null || Math.Abs((f.CurrentA ?? 0) - sch.Value) < 0.05) && (exp is null || f.CurrentEmergencyA is null || Math.Abs(f.CurrentEmergencyA.Value - exp.Value) < 0.05);
            sb.AppendLine($"линия {n}: {cur}, схема {(sch is { } sa ? $"{App.Num(sa)} А" : "—")}, в аваре {(exp is { } ea ? $"{App.Num(ea)} А" : "—")}, {(agrees ? "да" : "нет")}");
        }
        foreach (var pl in WalkLines.Select(FindEndIdByName).Where(h => !h.IsNull).Distinct())
        {
            var v = DistributionBoard.Read(tr2, pl);
            var houses = Props.DescribeHouse(pl).Where(p => p.TryGetValue("кто", out var who) && (string?)who == "ЖЭУ").Select(p => $"{p["что"]}={p["кол-во"]}");
            sb.AppendLine($"питание {DistributionBoard.Caption(v)}: {string.Join(", ", houses)}");
        }
        var names = WalkLines.Concat(WalkLines.Select(FindEndIdByName).Where(h => !h.IsNull).Distinct().Select(TitleOf)).ToList();
        foreach (var c in CableLayout.Checks(db, tr2, prize).Rows.Where(r => names.Contains(r[1])))
            sb.AppendLine($"проверка: {c[0]} / {c[1]} / {c[3]}");
        var existing = EkScheme.Existing(db, tr2, id).Count;
        sb.AppendLine($"схема ТП в файле: {(existing > 0 ? $"{existing} объектов" : "—")}, документов на чертеже: {GetPlacedTables(db).Count}");
        tr2.Abort();

        ObjectId FindEndIdByName(string name) => plan.Lines.FirstOrDefault(line => line.Name == name)?.EndId ?? ObjectId.Null;
        string TitleOf(ObjectId vruId) => DistributionBoard.Caption(DistributionBoard.Read(tr2, vruId));
    }

    private void ExportWalkFiles(Database db, ProjectSettings prize, TpRecord tp, StringBuilder sb, string dir)
    {
        var reports = new List<string>();
        var tpId = CableLayout.HandleOf(tp.Id);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var tpRec = FeedChecks.Read(tr, tp.Id);
            var plan = CableLayout.Plan(db, tr, prize);
            var oneCalc = EkScheme.Calc(db, tr, prize, tpRec, plan);
            var doc = OneLineLayout.Build(EkScheme.Model(db, tr, prize, tpRec, plan, oneCalc), EkScheme.Rules());
            var tables = EkScheme.CalcTables(tpRec, plan, oneCalc);
            if (EkScheme.Existing(db, tr, tpId).Count > 0)
            {
                var u = EkScheme.Update(db, tr, prize, tpId, doc, tables, null);
                sb.AppendLine($"обновление существующего фрагмента {u.Changed} объектов, состав сохранён: {u.SameComposition}");
            }
            else
            {
                var e = db.Extmax;
                var at = new Autodesk.AutoCAD.Geometry.Point3d(e.X + 50, e.Y, 0);
                var n = EkScheme.Insert(db, tr, prize, tpId, doc, tables, at, null);
                sb.AppendLine($"чертёж схемы ЕК создан, объектов {n}");
            }
            var oneHandles = EkScheme.Existing(db, tr, tpId).Select(r => r.Item1).Where(id => !id.IsErased).ToList();
            _walkAngle = oneHandles.Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().Select(t => Math.Atan2(t.Direction.Y, t.Direction.X)).FirstOrDefault();
            var walk = GetRotatedBoundsText(tr, oneHandles, _walkAngle);
            if (walk is not null) reports.Add(walk + " напоже проверки");
            tr.Commit();
        }
        List<(string, string, DocTable)> parts;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            parts = Documents.CalcParts(NetCalc.CalculateAll(db, tr, prize), prize, false).Where(p => p.Item2 == NetCalc.KtpWalk).ToList();
            tr.Commit();
        }
        Dictionary<string, (Autodesk.AutoCAD.Geometry.Point3d, List<ObjectId>)> survey = GetPlacedTables(db);
        var matched = AttachPlacements(parts, survey);
        var toBuild = matched.Where(p => !string.IsNullOrEmpty(p.Item3)).ToList();
        int placed;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var e = db.Extmax;
            placed = PlaceTables(db, tr, prize, matched, survey, toBuild, new Autodesk.AutoCAD.Geometry.Point3d(e.X + 50, e.Y, 0), null, null, null);
            tr.Commit();
        }
        sb.AppendLine($"обновлено фрагментов {placed} из {toBuild.Count}");
        using (var tr2 = db.TransactionManager.StartTransaction())
        {
            var ok = 0;
            foreach (var (tmp, (_, ids)) in ScanPlacedTables(db, tr2).Where(s => Documents.IsCalc(s.Key)))
                foreach (var id in ids.Where(x => !x.IsNull && !x.IsErased && tr2.GetObject(x, OpenMode.ForRead) is Table))
                {
                    var ang = GetRotatedBoundsText(tr2, [id], _walkAngle);
                    if (ang is not null) reports.Add(ang + " напоже проверки " + ++ok);
                }
            tr2.Commit();
        }
        File.WriteAllLines(Path.Combine(dir, "refuse_calc.txt"), reports, new UTF8Encoding(false));
        ExportSubstationReport(db, prize, tp, Path.Combine(dir, "Расчёт схема.xlsx"));
    }
}
