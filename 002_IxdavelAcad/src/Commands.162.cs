using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal static void ExportOptimizeReport()
    {
        Database db = Doc.Database;
        var s = ProjectSettings.Load(db);
        string dir = Environment.GetEnvironmentVariable(StringTable.UE());
        dir = dir is { Length: > 0 } ? dir : Path.GetTempPath();
        var dump = new System.Text.StringBuilder();
        var setups = new List<Ui.OptimizeWindow.Setup>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Setups are built while the transaction is open; the optimisation below uses only
            // these setups.
            foreach (var tp in FeedChecks.All(db, tr)) setups.Add(BuildOptimizeSetup(db, tr, s, tp));
            foreach (var line in FeedChecks.AllFeederLines(db, tr, s))
            {
                var fd = FeedChecks.ReadFeeder(tr, line);
                dump.AppendLine($"{StringTable.LoadString17039()}{line.Name}{StringTable.Qv()}{line.Tp.Name}{StringTable.Text710()}{line.Exit}{(line.CablePole != null ? StringTable.cbC() + line.CablePole.Number : StringTable.GetString30())}{StringTable.LoadString17040()}{(fd.NominalA == null ? StringTable.bMr() : App.Num(fd.NominalA.Value, StringTable.eW()) + StringTable.vF())}");
            }
            tr.Commit();
        }
        foreach (var set in setups)
        {
            int total = set.Lines.Sum(l => l.Nodes.Count(n => n.IsService));
            dump.AppendLine($"{set.TpName}{StringTable.bBJ()}{set.Lines.Count}{StringTable.Text710()}{string.Join(StringTable.GetString223(), set.Lines.Select(l => $"{l.LineName}{StringTable.aNK()}{l.Nodes.Count}"))}{StringTable.LoadString17041()}{total}");
            // A substation without lines still gets its summary line but no JSON file and no
            // variants.
            if (set.Lines.Count == 0) continue;
            // Invalid file-name characters and spaces become '_', e.g. "TP 12" gives "TP_12".
            string stem = string.Concat(set.TpName.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) || ch == ' ' ? '_' : ch));
            // The JSON dump is written without a BOM, unlike the text reports.
            File.WriteAllText(Path.Combine(dir, StringTable.LoadString17042() + stem + StringTable.LoadString17043()), Ui.OptimizeDump.ToJson(set), new System.Text.UTF8Encoding(false));
            var hyp = set.Options;
            // The minimum section and its norm reference follow the in-settlement flag.
            hyp.MinSection = set.InSettlement ? set.MinInSettlement : set.MinOutside;
            hyp.MinSectionSource = Norms385.L(set.InSettlement ? StringTable.cBO() : StringTable.cBn());
            var calc = new NetworkCalculator(NetCalc.Reference);
            var opt = new SectionOptimizer(calc, NetCalc.Reference);
            var variants = opt.Variants(set.Lines, hyp);
            foreach (var v in variants)
                dump.AppendLine($"{StringTable.mu()}{v.Title}{StringTable.mV()}{(v.Lines.Count == 0 ? StringTable.cTv() : v.Feasible ? StringTable.bRN() : StringTable.aZj())}{StringTable.LoadString17044()}{string.Join(StringTable.GetString223(), v.DistinctSections)}{StringTable.bFb()}{v.MaxLossPercent.ToString(StringTable.tl())}{StringTable.LoadString17045()}{v.ServiceIssues.Count}{StringTable.LoadString17046()}{v.ServiceChanges.Count}");
            var (extra, extraCount) = Ui.OptimizeWindow.Messages(variants, hyp.KeepSpans);
            dump.AppendLine($"{StringTable.LoadString17047()}{extraCount}");
            foreach (string l in extra.Split('\n')) dump.AppendLine($"{StringTable.BYE()}{l}");
        }
        File.WriteAllText(Path.Combine(dir, StringTable.LoadString17048()), dump.ToString(), new System.Text.UTF8Encoding(true));
        App.Message(StringTable.LoadString17049());
    }
}
