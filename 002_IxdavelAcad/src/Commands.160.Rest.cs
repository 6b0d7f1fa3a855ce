using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{

    /// <summary>Расчёт сети и отчёт о нагрузках в файл.</summary>
    [CommandMethod("MEOZ_RUN", CommandFlags.Session)]
    public void MeozRun()
    {
        var db = Doc.Database;
        var ps = ProjectSettings.Load(db);
        var sb = new StringBuilder();
        // Seeding runs only when PARS_SEED_TPS is exactly "1". It clears the second transformer
        // key on every substation that has one and commits before the calculation transaction
        // opens, so the calculation reads the cleared records.
        bool seed = Environment.GetEnvironmentVariable("PARS_SEED_TPS") == "1";
        if (seed)
        {
            using var trSeed = db.TransactionManager.StartTransaction();
            foreach (var t in FeedChecks.All(db, trSeed)
                .Where((TpRecord t) => t.Transformer2Key.Length > 0))
            {
                t.Transformer2Key = "";
                FeedChecks.Write(db, trSeed, t, ps);
                sb.AppendLine($"TP-{t.Name} — сброшен второй трансформатор");
            }
            trSeed.Commit();
        }

        // расчёт нагрузок и сечений
        using var strob = db.TransactionManager.StartTransaction();
        var calcs = NetCalc.CalculateAll(db, strob, ps);
        foreach (CalcResult cr in calcs)
        {
            sb.AppendLine($"КЛ «{cr.LineName}», замечаний: {cr.Problems.Count}");
            foreach (string p in cr.Problems) sb.AppendLine($"  ! {p}");
        }

        // очередь документов
        var parts = Documents.CalcParts(calcs, ps, true);
        foreach (var (cat, kind, table) in parts)
        {
            sb.AppendLine($"== {cat}; {kind}; {table.Title}");
            sb.AppendLine(string.Join("; ", table.Head));
            foreach (string[] r in table.Rows) sb.AppendLine(string.Join("; ", r));
            foreach (string n in table.Notes) sb.AppendLine("  note: " + n);
        }
        // Sorting by handle keeps board lines in the same order from run to run. Null values print
        // as a non-breaking hyphen.
        foreach (VruRecord v in DistributionBoard.All(db, strob).OrderBy((VruRecord v) => v.Id.Handle.Value))
            sb.AppendLine($"ОбщВРУ h{v.Id.Handle}: \u00AB{DistributionBoard.PlanCaption(v, ps)}\u00BB \u00AB{DistributionBoard.Title(v)}\u00BB режим={v.InputMode} {v.Em1Kw?.ToString() ?? "\u2011"}/{v.Em2Kw?.ToString() ?? "\u2011"}/{v.EmTotalKw?.ToString() ?? "\u2011"} sinφ={v.EmCos?.ToString() ?? "\u2011"} K={v.EmKu?.ToString() ?? "\u2011"}");
        sb.AppendLine($"РТМ pending={NetCalc.P263Pending}; hегн=" + string.Join("; ", NetCalc.P263Lines()));
        // Substations are listed first, then whole networks. Both are printed by the same loop,
        // with only the name prefix differing.
        var substations = NetCalc.Substations.Select(r => ("ТП " + r.Name, r))
            .Concat(NetCalc.Whole.Select(kv => ("Сеть " + kv.Key + " " + kv.Value.Name, kv.Value)));
        foreach (var (nm, s) in substations)
        {
            sb.AppendLine($"{nm}: объем {s.Total.Kw:0.0}/шина {s.BusKw:0.0}; КЗИ={s.Total.Kvar:0.0}; РТМ={s.Total.EveningKw:0.0}; РТП={s.Total.DayKw:0.0}; Сэ={s.P263BeforeKw?.ToString("0.0") ?? "\u2011"}; {s.Total.Formula}");
            foreach (Ixdavel.Core.Calc.LoadPartInfo pp in s.Total.Parts) sb.AppendLine($"   {pp.Name} {pp.Kind} Пэ={pp.Evening:0.0}/Пn={pp.Day:0.0} sinφ={pp.CosPhi:0.0} макс={pp.IsMax} K={pp.K?.ToString("0.0") ?? "\u2011"}({pp.KSource})");
            foreach (Ixdavel.Core.Loads.Consumer c in s.Consumers) sb.AppendLine($"   - {c.Name} {c.Kind}/{c.Category}x{c.Count} Pэ={c.PowerKw?.ToString("0.0") ?? "\u2011"} Pn={c.PowerDayKw?.ToString("0.0") ?? "\u2011"} sinφ={c.CosPhi?.ToString("0.0") ?? "\u2011"} P={c.ParticipationK?.ToString("0.0") ?? "\u2011"}");
            foreach (string v in s.Total.Steps) sb.AppendLine($"     * {v}");
        }
        strob.Commit();
        string dir = Environment.GetEnvironmentVariable("TEMP");
        // When TEMP is unset or empty, the system temp path is used. The file is overwritten on
        // every run and written with a UTF-8 byte order mark.
        File.WriteAllText(Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nz_meoz_probe.txt"), sb.ToString(), new UTF8Encoding(true));
        App.Message("Отчёт: " + Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nz_meoz_probe.txt"));
    }

    // The empty-frames test looks for the specification's own update item ("NZ_SPEC", as inserted
    // above) that is still open, i.e. would still be applied by the update window.
    private static bool MatchesKey(ReportItem item)
        => item.Key == global::App.Text.StringTable.GetString10698() + "NZ_SPEC" && item.Actionable;
}
