/*
 * Writes two diagnostic text reports into the folder named by an environment variable, or the temp
 * path when it is unset or empty. The pole report looks up a pole by number and records its sheet
 * result. It then assigns every distribution board that has no pole to the last own pole on the
 * route that starts at that pole, and commits. After resyncing topology, it reads the same data
 * again to record the state afterwards. The optimize report collects feeder data and setups inside
 * one transaction, then runs the section optimizer for each setup after that transaction ends.
 */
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
    /// <summary>
    /// Works in two phases around Topology.SyncAll: a committed transaction that changes boards,
    /// then a read-only pass. If either First call finds no match, it throws and no file is
    /// written.
    /// </summary>
    internal static void ExportPoleReport()
    {
        Database db = Doc.Database;
        var s = ProjectSettings.Load(db);
        // When the environment variable is unset, the pole number falls back to a fixed string.
        var want = Environment.GetEnvironmentVariable(StringTable.BDd()) ?? StringTable.GetString30();
        var dump = new System.Text.StringBuilder();
        {
            using var tr = db.TransactionManager.StartTransaction();
            PoleRecord main = Drawing.ReadPoles(db, tr, null).First(p => p.Number == want);
            ObjectId mainId = main.Id;
            dump.AppendLine($"{StringTable.LoadString17029()}{main.Number}{StringTable.GetString53()}{main.Mark}{StringTable.Fc()}{Sheet9.Build(db, tr, mainId, s)?.Text(ObjectId.Null) ?? StringTable.LoadString17030()}");
            // Takes the first route whose StartPoleId is the main pole.
            var (sTr, _) = Drawing.AllRoutes(db, tr).Select(id => (id, r: Drawing.ReadRoute(tr, id, s)))
                .First(x => x.r.StartPoleId == mainId);
            // Picks the pole with the largest second tuple value; Last throws if the route has no
            // own poles.
            var last = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(sTr, OpenMode.ForRead), s)
                .OrderBy(x => x.Item2).Last().Item1;
            var route = (Polyline)tr.GetObject(main.RouteId, OpenMode.ForRead);
            var tan = route.GetFirstDerivative(route.GetParameterAtPoint(route.GetClosestPointTo(
                new Point3d(main.Position.X, main.Position.Y, route.Elevation), false)));
            // ToList takes a snapshot of the poleless boards, so writing each board does not
            // disturb the query being enumerated.
            foreach (var v in DistributionBoard.All(db, tr).Where(v => v.PoleId.IsNull).ToList())
            {
                v.PoleId = last.Id;
                DistributionBoard.Write(db, tr, v, s);
                dump.AppendLine($"{StringTable.bWC()}{DistributionBoard.Caption(v)}{StringTable.LoadString17031()}{last.Number}");
            }
            // Lines are synced once, after all board writes and before the commit.
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }

        var warns = new List<string>();
        // Every item is accepted, progress is ignored, and warnings are kept to append after the
        // sheet output.
        Topology.SyncAll(db, s, _ => true, _ => { }, m => warns.Add(m));
        {
            // This transaction is never committed and only reads. The main pole is re-read because
            // the earlier record came from the disposed transaction.
            using var tr = db.TransactionManager.StartOpenCloseTransaction();
            var main = Drawing.ReadPoles(db, tr, null).First(p => p.Number == want);
            Sheet9.Result? check = Sheet9.Build(db, tr, main.Id, s);
            dump.AppendLine($"{StringTable.LoadString17032()}{main.Number}{StringTable.GetString53()}{main.Mark}{StringTable.Fc()}{check?.Text(ObjectId.Null) ?? StringTable.LoadString17030()}");
            foreach (var v in DistributionBoard.All(db, tr).Where(v => v.PoleId == main.Id))
                dump.AppendLine($"{StringTable.LoadString17033()}{DistributionBoard.Caption(v)}{StringTable.LoadString17034()}{Drawing.ReadPole(tr, v.PoleId)?.Number}{StringTable.LoadString17035()}{Drawing.ReadPole(tr, DistributionBoard.MeterPole(tr, v, s))?.Number}{StringTable.LoadString17036()}{check?.Text(v.Id)}");
            // Lists meter lines only for boards whose pole can be read and whose route is fed by
            // App.SelectedTpId.
            dump.AppendLine($"{StringTable.LoadString17037()}{main.Number}{StringTable.DEL()}{string.Join(StringTable.Nm(), HouseLabels.MeterLines(DistributionBoard.All(db, tr).Where(v => Drawing.ReadPole(tr, v.PoleId) is { } vp && Drawing.FeedingTp(db, tr, vp.RouteId, s) == App.SelectedTpId)))}{StringTable.eH()}");
        }
        // Each warning has one substring replaced by the same separator used in the meter list.
        foreach (var w in warns) dump.AppendLine(StringTable.UL() + w.Replace(StringTable.GetString63(), StringTable.Nm()));
        string dir = Environment.GetEnvironmentVariable(StringTable.UE());
        // UTF8Encoding(true) writes a byte order mark at the start of the file.
        File.WriteAllText(Path.Combine(dir is { Length: > 0 } ? dir : Path.GetTempPath(), StringTable.LoadString17038()), dump.ToString(), new System.Text.UTF8Encoding(true));
    }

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
            // Setups are built while the transaction is open but optimized only after it has been
            // committed.
            foreach (var tp in FeedChecks.All(db, tr)) setups.Add(BuildOptimizeSetup(db, tr, s, tp));
            foreach (var line in FeedChecks.AllFeederLines(db, tr, s))
            {
                var fd = FeedChecks.ReadFeeder(tr, line);
                // The cable pole part is added only when CablePole is set; a null NominalA prints
                // a placeholder instead of a number.
                dump.AppendLine($"{StringTable.LoadString17039()}{line.Name}{StringTable.Qv()}{line.Tp.Name}{StringTable.Text710()}{line.Exit}{(line.CablePole != null ? StringTable.cbC() + line.CablePole.Number : StringTable.GetString30())}{StringTable.LoadString17040()}{(fd.NominalA == null ? StringTable.bMr() : App.Num(fd.NominalA.Value, StringTable.eW()) + StringTable.vF())}");
            }
            tr.Commit();
        }
        foreach (var set in setups)
        {
            // Counts service nodes across all lines of the setup.
            int total = set.Lines.Sum(l => l.Nodes.Count(n => n.IsService));
            dump.AppendLine($"{set.TpName}{StringTable.bBJ()}{set.Lines.Count}{StringTable.Text710()}{string.Join(StringTable.GetString223(), set.Lines.Select(l => $"{l.LineName}{StringTable.aNK()}{l.Nodes.Count}"))}{StringTable.LoadString17041()}{total}");
            // A setup with no lines still gets its summary line, but no JSON file and no variants.
            if (set.Lines.Count == 0) continue;
            // Invalid file-name characters and spaces become underscores; for example, "TP 1/2"
            // gives "TP_1_2".
            string stem = string.Concat(set.TpName.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) || ch == ' ' ? '_' : ch));
            // The per-setup JSON is written without a byte order mark, unlike the summary file.
            File.WriteAllText(Path.Combine(dir, StringTable.LoadString17042() + stem + StringTable.LoadString17043()), Ui.OptimizeDump.ToJson(set), new System.Text.UTF8Encoding(false));
            var hyp = set.Options;
            // The minimum section and its norm reference depend on whether the setup lies in a
            // settlement.
            hyp.MinSection = set.InSettlement ? set.MinInSettlement : set.MinOutside;
            hyp.MinSectionSource = Norms385.L(set.InSettlement ? StringTable.cBO() : StringTable.cBn());
            // A new calculator and optimizer are created for each setup.
            var calc = new NetworkCalculator(NetCalc.Reference);
            var opt = new SectionOptimizer(calc, NetCalc.Reference);
            var variants = opt.Variants(set.Lines, hyp);
            foreach (var v in variants)
                dump.AppendLine($"{StringTable.mu()}{v.Title}{StringTable.mV()}{(v.Lines.Count == 0 ? StringTable.cTv() : v.Feasible ? StringTable.bRN() : StringTable.aZj())}{StringTable.LoadString17044()}{string.Join(StringTable.GetString223(), v.DistinctSections)}{StringTable.bFb()}{v.MaxLossPercent.ToString(StringTable.tl())}{StringTable.LoadString17045()}{v.ServiceIssues.Count}{StringTable.LoadString17046()}{v.ServiceChanges.Count}");
            var (extra, extraCount) = Ui.OptimizeWindow.Messages(variants, hyp.KeepSpans);
            dump.AppendLine($"{StringTable.LoadString17047()}{extraCount}");
            // The message text is split on '\n' so each line gets its own prefix.
            foreach (string l in extra.Split('\n')) dump.AppendLine($"{StringTable.BYE()}{l}");
        }
        // The summary file is written only after every setup has been processed.
        File.WriteAllText(Path.Combine(dir, StringTable.LoadString17048()), dump.ToString(), new System.Text.UTF8Encoding(true));
        App.Message(StringTable.LoadString17049());
    }
}
