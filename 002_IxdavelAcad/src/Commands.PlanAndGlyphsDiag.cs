/*
 * Builds two plain-text diagnostic dumps of the current drawing and writes them to the temp
 * folder. ExportPlanReport runs the net calculation and cable planning in one transaction. For
 * each TP record it appends transformer, substation, one-line scheme and RU reserve lines, plus a
 * preview of the record with a generator added. It then aborts the transaction, so the preview
 * record written into the database is rolled back. ExportNameList collects drawing texts in a
 * committed transaction and writes them under a count header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal void ExportPlanReport()
    {
        var db = Ixdavel.Acad.Commands.Doc.Database;
        ProjectSettings ps = ProjectSettings.Load(db);
        var sb = new StringBuilder();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Called before the per-record loop, which later reads NetCalc.Substations, and before
            // planning, whose kl result is passed to every EkScheme call below.
            NetCalc.CalculateAll(db, tr, ps);
            KlPlan kl = CableLayout.Plan(db, tr, ps);
            sb.AppendLine($"load_method={ps.LoadMethod}  growth%={ps.GrowthPercent}");
            foreach (TpRecord tp in FeedChecks.All(db, tr))
            {
                sb.AppendLine($"=== {tp.Name}  ({tp.Id.Handle})");
                sb.AppendLine($"  trn1={tp.Transformer?.Type} ({AppendOnOffSuffix(tp.Transformer?.SnKva, "0.0")})  conn={tp.Transformer?.Connection}  2nd={(tp.Transformer2 != null ? $"{tp.Transformer2.Type} ({AppendOnOffSuffix(tp.Transformer2.SnKva, "0.0")}) {tp.Transformer2.Connection}" : "none")}");
                sb.AppendLine($"  existing1={(tp.Existing1.Any ? AppendOnOffSuffix(tp.Existing1.Kw, "0.0") + " kW" : "none")}  existing2={(tp.Existing2.Any ? AppendOnOffSuffix(tp.Existing2.Kw, "0.0") + " kW" : "none")}");
                // Substation results are matched to this record by comparing their string Id with
                // the record's handle text, so only this TP's buses are listed.
                foreach (SubstationResult sub in Enumerable.Where(NetCalc.Substations, s => s.Id == tp.Id.Handle.ToString()))
                    sb.AppendLine($"  substation \"{sub.Name}\" bus {sub.BusSection}: {AppendOnOffSuffix(sub.BusKw, "0.0")} kW  {AppendOnOffSuffix(sub.BusKvar, "0.0")} kvar  {AppendOnOffSuffix(sub.BusKva, "0.0")} kVA  cosphi {AppendOnOffSuffix(sub.BusCosPhi, "0.00")}  load {AppendOnOffSuffix(sub.LoadingPercent, "0")}%  {sub.Check.Name} {sub.Check.Value}");
                List<(CalcInput Input, CalcResult Result)> calc = EkScheme.Calc(db, tr, ps, tp, kl);
                // The model is built from the calc list just produced, with the same kl, so feeder
                // figures and scheme devices come from one calculation pass.
                OneLineModel model = EkScheme.Model(db, tr, ps, tp, kl, calc);
                foreach (OneLineTransformer t in model.Transformers)
                    sb.AppendLine($"  trn {t.Designation} = {t.Type} ({AppendOnOffSuffix(t.SnKva, "0.0")})  {t.Connection}  input {DescribeDevice(t.Input)}  protection {DescribeDevice(t.Protection)}");
                sb.AppendLine($"  coupler = {DescribeDevice(model.Coupler)}");
                // Feeders are grouped by bus and then ordered by natural name comparison, so for
                // example "F2" comes before "F10". The NO-CALC marker is appended only when NoCalc
                // is non-empty.
                foreach (OneLineFeeder f in model.Feeders.OrderBy(feeder => feeder.Bus).ThenBy(feeder => feeder.Name, NaturalComparer.Instance))
                    sb.AppendLine($"  feeder \"{f.Name}\" (bus {f.Bus}) protection {DescribeDevice(f.Protection)}  switch {DescribeDevice(f.Switch)}  cable \"{f.Cable}\" {AppendOnOffSuffix(f.LengthM, "0.0")} m  | {AppendOnOffSuffix(f.Kw, "0.0")} kW  cosphi {AppendOnOffSuffix(f.CosPhi, "0.00")}  {AppendOnOffSuffix(f.CurrentA, "0.0")} A  dU {AppendOnOffSuffix(f.DeltaUPercent, "0.00")}%  Ik1 {AppendOnOffSuffix(f.Ik1A, "0")} A  | at {AppendOnOffSuffix(f.KwEmergency, "0.0")} kW  {AppendOnOffSuffix(f.CurrentEmergencyA, "0.0")} A  dU {AppendOnOffSuffix(f.DeltaUEmergencyPercent, "0.00")}%  | meter {f.Meter.Place} ТТ {f.Meter.CtRatio}  | target \"{f.TargetName}\"{(f.NoCalc.Length > 0 ? "  | NO-CALC" + f.NoCalc : "")}");
                foreach (string note in model.Notes)
                    sb.AppendLine($"  NOTE: {note}");

                RuConfig ruPv = tp.RuOrDefault();
                var reservePv = CollectFeederSections(db, tr, ps, tp);
                // The base is reported as "starter" when the record has no stored Ru, because
                // RuOrDefault then supplies the configuration.
                sb.AppendLine($"  | RU-PV base ({(tp.Ru == null ? "starter" : "stored")})  sections {ruPv.Sections}  sources {string.Join(", ", ruPv.Sources.Select(src => src.Designation + "/" + src.Section))}  couplers {ruPv.Couplers.Count}, {ruPv.AtsText}");
                for (int sec = 1; sec <= 2; sec++)
                {
                    // Each section's rule is given that section's list plus the flattened lists of
                    // all sections. Indexing by 1 and 2 requires reservePv to hold both section
                    // keys.
                    RuReserve rule = RuConfig.ReserveRule(sec,
                        reservePv[sec],
                        reservePv.Values.SelectMany(list => list));
                    // A null NominalA prints a fixed text instead of an amp value.
                    sb.AppendLine($"  | RU-PV układy s.{sec}  wolnostojące/skrajne {rule.Count}  potrzebna {(rule.NominalA == null ? "brak poboru" : AppendOnOffSuffix(rule.NominalA, "0.0") + " A")}  PEŁNA kolumna {reservePv[sec].Count}: {string.Join(", ", reservePv[sec].Select(amps => AppendOnOffSuffix(amps, "0.0")))}");
                }
                // The preview runs only when a first transformer exists, because the summary line
                // dereferences tp.Transformer for its rating and current.
                if (tp.Transformer != null)
                {
                    TpRecord lvn = FeedChecks.Read(tr, tp.Id);                       // private copy
                    if (lvn.Transformer2 == null) lvn.Transformer2Key = lvn.TransformerKey; // trn 2 = trn 1
                    lvn.Ru = null;                                                   // fresh starter, never merge
                    RuConfig cfg = lvn.RuOrDefault();
                    // The 630 here must match the "+generator 630kVA" label in the summary line
                    // below.
                    cfg.AddGenerator(2).SnKva = 630;                                 // a preview generator on section 2
                    cfg.Ats = true;
                    // Motor drive is switched on for every source and coupler before the
                    // configuration is stored.
                    foreach (RuSource s in cfg.Sources) s.Apparatus.MotorDrive = true;
                    foreach (RuCoupler y in cfg.Couplers) y.Apparatus.MotorDrive = true;
                    lvn.Ru = cfg;
                    lvn.RuToScheme();
                    FeedChecks.Write(db, tr, lvn, ps);                               // discarded by the abort below
                    // The record is read back after Write so the summary shows what was actually
                    // stored, not the in-memory cfg.
                    TpRecord pvTp = FeedChecks.Read(tr, tp.Id);
                    sb.AppendLine($"  | RU-PV +generator 630kVA  trn {AppendOnOffSuffix(tp.Transformer.SnKva, "0.0")}  ATS {pvTp.Ru?.AtsText}  sources {string.Join(", ", pvTp.Ru.Sources.Select(src => src.Designation + "/" + src.Section))}  remarks {(pvTp.Ru.Remarks().Count == 0 ? "none" : string.Join(" · ", pvTp.Ru.Remarks()))}  (ComEd: {AppendOnOffSuffix(RuConfig.TransformerCurrentA(tp.Transformer.SnKva, tp.Transformer.U2Kv), "0.0")} A)");
                }
            }
            tr.Abort(); // dry run
        }
        // An unset or empty TEMP variable falls back to Path.GetTempPath.
        string tmpDir = Environment.GetEnvironmentVariable("TEMP");
        // UTF8Encoding(true) writes a byte-order mark, and WriteAllText replaces any earlier dump
        // with the same name.
        File.WriteAllText(Path.Combine(tmpDir != null && tmpDir.Length > 0 ? tmpDir : Path.GetTempPath(), "dzina-next-dump.txt"), sb.ToString(), new UTF8Encoding(true));
    }

    internal void ExportNameList()
    {
        Database db = Ixdavel.Acad.Commands.Doc.Database;
        List<string> results;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            results = CollectDrawingTexts(db, tr);
            tr.Commit();
        }
        string tmpDir = Environment.GetEnvironmentVariable("TEMP");
        string path = Path.Combine(tmpDir != null && tmpDir.Length > 0 ? tmpDir : Path.GetTempPath(), "dzina-next-legalize.txt");
        // The first line gives the entry count, followed by one entry per line, joined with "\n"
        // only.
        File.WriteAllText(path, $"scanned: {results.Count}\n" + string.Join("\n", results), new UTF8Encoding(true));
        App.Message($"Report saved to the TEMP folder, entries: {results.Count}");
    }
}
