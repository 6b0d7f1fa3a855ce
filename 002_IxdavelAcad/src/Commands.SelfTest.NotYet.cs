// Members of Commands.SelfTest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad
{
public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_P174")]
    public void SelfTestP174()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            using var tr = db.TransactionManager.StartTransaction();
            // Single throws unless the drawing holds exactly one feed. The catch then records the
            // exception.
            var tp = FeedChecks.All(db, tr).Single();
            var mainTransformerKey = tp.TransformerKey;
            var secondTransformerKey = tp.Transformer2Key;
            var errs = new List<string>();
            var t250 = tp.Transformer!;
            // The fixture must start as two equal units. With SnKva 250 the expected label is "2 x
            // 250 кВА".
            if (tp.Transformer2 == null || FeedChecks.InfoText(tp) != "2 x " + App.Num(t250.SnKva, "0.###") + " кВА")
                errs.Add("Начальное состояние построено не на исходном project_re.kl/.tp: " +
                         FeedChecks.InfoText(tp));
            // Chains three ReplaceCapPreserving calls, each fed the SelectCap of the previous
            // result, and returns the final label. A null final result gives "", so the label
            // comparison fails instead of throwing.
            string FindLabel() =>
                EkScheme.ReplaceCapPreserving(db, tr, tp, s,
                        FeedChecks.SelectCap(EkScheme.ReplaceCapPreserving(db, tr, tp, s,
                            FeedChecks.SelectCap(EkScheme.ReplaceCapPreserving(db, tr, tp, s, FeedChecks.SelectCap(tp), true),
                                true)!, true)!)!)
                    ?.InfoText ?? "";

            var capOne = FindLabel();
            // After three swaps the label must match the starting one. The cycle has to be
            // reversible.
            if (capOne != FeedChecks.InfoText(tp)) errs.Add("Циклические переключения КТП не обратимы: " + capOne + " → " + FeedChecks.InfoText(tp));
            if (tp.RuOrDefault().Sections != 2) errs.Add("Эталон self-test не меняет исходный project_re.kl/.tp");
            var lines = FeedChecks.SecondBusLines(db, tr, tp.Id, s);
            if (!lines.SequenceEqual(["702"])) errs.Add("Вторая шина фикстуры содержит несколько линий: " + string.Join(", ", lines));
            sb.AppendLine($"Цикл КТП: {capOne}, секции {tp.RuOrDefault().Sections}, линии секции 2: {string.Join(", ", lines)}");

            // Prefers a 400 kVA reference unit, otherwise the first one above 250. First throws if
            // neither exists.
            var t400 = App.Reference.Transformers.FirstOrDefault(t => t.SnKva == 400) ?? App.Reference.Transformers.First(t => t.SnKva > 250);
            tp.Transformer2Key = t400.Key;
            FeedChecks.Write(db, tr, tp, s);
            var differentCap = FindLabel();
            var scenarios = EkScheme.Calc(db, tr, s, tp, CableLayout.Plan(db, tr, s));
            var first = scenarios.First(x => x.Item1.Case == WorstCase.MostLoaded);
            var second = scenarios.First(x => x.Item1.Case == WorstCase.HighestImpedance);
            NetCalc.CalculateAll(db, tr, s);
            var subs = NetCalc.Substations.Where(r => r.IsCapTp).ToList();
            // With SnKva 250 and 400 the mixed label must read "250 + 400 кВА".
            if (differentCap != App.Num(t250.SnKva, "0.###") + " + " + App.Num(t400.SnKva, "0.###") + " кВА")
                errs.Add("Разноименная замена не сохранила пару 250 + 400: " + differentCap);
            if (first.Item1.Transformer?.SnKva != 400 || second.Item1.Transformer?.SnKva != 250)
                errs.Add($"Сверх-сценарии выбраны неверные трансформаторы: {first.Item1.Transformer?.SnKva}, {second.Item1.Transformer?.SnKva}");
            if (subs.Count != 2) errs.Add($"После разноименной замены построено КТП: {subs.Count}");
            sb.AppendLine($"Разноименная КТП как новое состояние: {differentCap} — ok; сверх-сценарии: {first.Item1.Transformer?.SnKva}, {second.Item1.Transformer?.SnKva}; КТП 0.4 = {string.Join("; ", subs.Select(r => App.Num(r.TransformerSnKva, "0.###")))}");
            tp.Transformer2Key = null;

            var moveNote = SaveTpAndSection(db, tp, true, s);
            // Re-read so the checks below see the stored state after SaveTpAndSection.
            tp = FeedChecks.Read(tr, tp.Id);
            var movedLine = CableLayout.AllLines(db, tr).First(DelegateCache.Instance.HasSpecificName);
            var singleCap = FindLabel();
            NetCalc.CalculateAll(db, tr, s);
            var singleSubs = NetCalc.Substations.Count(r => r.IsCapTp);
            // Saving the now single-transformer scheme must move line 702 onto bus 1 and say so in
            // the note.
            if (movedLine.Bus != 1 || !moveNote.Contains("702") || !moveNote.Contains("секция 1"))
                errs.Add($"Линия второй секции не перенесена на шину 1: шина={movedLine.Bus}, {moveNote}");
            if (singleCap != App.Num(t250.SnKva, "0.###") + " кВА" || tp.RuOrDefault().Sections != 1 || singleSubs != 1 || FeedChecks.SecondBusLines(db, tr, tp.Id, s).Count != 0)
                errs.Add($"Обратное циклическое переключение не восстановило исходную КТП: {singleCap}, секции {tp.RuOrDefault().Sections}, КТП 0.4 = {singleSubs}");
            sb.AppendLine($"Перенос линий второй секции: {moveNote.Trim()}; после двух циклических замен остался исходный режим: {singleCap}, секции {tp.RuOrDefault().Sections}, КТП 0.4 = {singleSubs}");

            // A second save with false must report nothing.
            if (SaveTpAndSection(db, tp, false, s).Length != 0) errs.Add("Ремонты без расчёта сохранили ошибки");
            // Restores the original transformer keys and returns the moved line to bus 2, so a
            // passing run commits the fixture in its starting shape.
            tp.TransformerKey = mainTransformerKey;
            tp.Transformer2Key = secondTransformerKey;
            FeedChecks.Write(db, tr, tp, s);
            movedLine.Bus = 2;
            CableLayout.WriteLine(tr, movedLine);

            // Throwing before Commit leaves the transaction disposed without a commit, so AutoCAD
            // rolls back every edit made in it and the fixture stays untouched on failure.
            if (errs.Count > 0) throw new InvalidOperationException(string.Join("; ", errs));
            tr.Commit();
            sb.AppendLine("ИТОГО: OK");
        }
        catch (System.Exception ex)
        {
            sb.AppendLine("ОШИБКА: " + ex);
        }

        // Written outside the try, so a failed run also leaves a file. It is saved UTF-8 with a
        // BOM.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel-selftest-p174.txt"), sb.ToString(), new UTF8Encoding(true));
        // OK or FAIL depends only on the "ИТОГО: OK" marker, which is appended after Commit.
        Doc.Editor.WriteMessage("\nIxdavel self-test результат сохранён в %TEMP%\\ixdavel-selftest-p174.txt: " + (sb.ToString().Contains("ИТОГО: OK") ? "OK" : "FAIL") + "\n");
    }
}
}

