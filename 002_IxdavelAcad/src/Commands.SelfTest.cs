/*
 * Two AutoCAD commands run self-tests against the open drawing, each inside a single transaction.
 * Each collects failure messages in a list and builds a text report. The transaction is committed
 * only when that list is empty; otherwise an exception carries the joined messages into the
 * report. SelfTestP174 switches the substation between its two-transformer, mixed-pair and
 * single-transformer states, then restores the original keys. SelfTestP175 toggles PairsCat2Apart
 * and checks ResolveReservePair on line pairs picked by depth. Both write the report to a file in
 * the temp folder and print OK or FAIL, based only on whether the report contains the "ИТОГО: OK"
 * marker.
 */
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

namespace Ixdavel.Acad;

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
            // Single throws unless exactly one substation is found; the catch block records that
            // as a failure rather than letting it escape the command.
            var tp = FeedChecks.All(db, tr).Single();
            var mainTransformerKey = tp.TransformerKey;
            var secondTransformerKey = tp.Transformer2Key;
            var errs = new List<string>();
            var t250 = tp.Transformer!;
            // The starting label must read "2 x <rating> кВА". The rating is the main
            // transformer's SnKva formatted with up to three decimals, so 250 prints as "2 x 250
            // кВА".
            if (tp.Transformer2 == null || FeedChecks.InfoText(tp) != "2 x " + App.Num(t250.SnKva, "0.###") + " кВА")
                errs.Add("Начальное состояние построено не на исходном project_re.kl/.tp: " +
                         FeedChecks.InfoText(tp));
            // Applies ReplaceCapPreserving three times in a row, each time on the cap that
            // SelectCap picks from the previous result. It returns the final InfoText, or "" if
            // the last call returns null.
            string FindLabel() =>
                EkScheme.ReplaceCapPreserving(db, tr, tp, s,
                        FeedChecks.SelectCap(EkScheme.ReplaceCapPreserving(db, tr, tp, s,
                            FeedChecks.SelectCap(EkScheme.ReplaceCapPreserving(db, tr, tp, s, FeedChecks.SelectCap(tp), true),
                                true)!, true)!)!)
                    ?.InfoText ?? "";

            var capOne = FindLabel();
            // Three chained replacements must bring the label back to where it started, so the
            // switching cycle is expected to close on itself.
            if (capOne != FeedChecks.InfoText(tp)) errs.Add("Циклические переключения КТП не обратимы: " + capOne + " → " + FeedChecks.InfoText(tp));
            if (tp.RuOrDefault().Sections != 2) errs.Add("Эталон self-test не меняет исходный project_re.kl/.tp");
            var lines = FeedChecks.SecondBusLines(db, tr, tp.Id, s);
            // The collection expression requires the second bus to hold exactly one line, named
            // "702", and nothing else.
            if (!lines.SequenceEqual(["702"])) errs.Add("Вторая шина фикстуры содержит несколько линий: " + string.Join(", ", lines));
            sb.AppendLine($"Цикл КТП: {capOne}, секции {tp.RuOrDefault().Sections}, линии секции 2: {string.Join(", ", lines)}");

            // Prefers a 400 kVA reference transformer; if there is none, it takes the first one
            // rated above 250.
            var t400 = App.Reference.Transformers.FirstOrDefault(t => t.SnKva == 400) ?? App.Reference.Transformers.First(t => t.SnKva > 250);
            tp.Transformer2Key = t400.Key;
            // The new second key must be written to the drawing before FindLabel runs, so the
            // cycle starts from the mixed pair.
            FeedChecks.Write(db, tr, tp, s);
            var differentCap = FindLabel();
            var scenarios = EkScheme.Calc(db, tr, s, tp, CableLayout.Plan(db, tr, s));
            // First throws if Calc returned no scenario of that case, which also ends up as a
            // reported failure.
            var first = scenarios.First(x => x.Item1.Case == WorstCase.MostLoaded);
            var second = scenarios.First(x => x.Item1.Case == WorstCase.HighestImpedance);
            NetCalc.CalculateAll(db, tr, s);
            var subs = NetCalc.Substations.Where(r => r.IsCapTp).ToList();
            // The mixed pair must be labelled main + second, for example "250 + 400 кВА".
            if (differentCap != App.Num(t250.SnKva, "0.###") + " + " + App.Num(t400.SnKva, "0.###") + " кВА")
                errs.Add("Разноименная замена не сохранила пару 250 + 400: " + differentCap);
            if (first.Item1.Transformer?.SnKva != 400 || second.Item1.Transformer?.SnKva != 250)
                errs.Add($"Сверх-сценарии выбраны неверные трансформаторы: {first.Item1.Transformer?.SnKva}, {second.Item1.Transformer?.SnKva}");
            if (subs.Count != 2) errs.Add($"После разноименной замены построено КТП: {subs.Count}");
            sb.AppendLine($"Разноименная КТП как новое состояние: {differentCap} — ok; сверх-сценарии: {first.Item1.Transformer?.SnKva}, {second.Item1.Transformer?.SnKva}; КТП 0.4 = {string.Join("; ", subs.Select(r => App.Num(r.TransformerSnKva, "0.###")))}");
            tp.Transformer2Key = null;

            var moveNote = SaveTpAndSection(db, tp, true, s);
            // Re-reads the record, because SaveTpAndSection changed the stored state.
            tp = FeedChecks.Read(tr, tp.Id);
            // The first line that satisfies HasSpecificName is treated as the moved line. Its Bus
            // is checked here and set back to 2 further down.
            var movedLine = CableLayout.AllLines(db, tr).First(DelegateCache.Instance.HasSpecificName);
            var singleCap = FindLabel();
            NetCalc.CalculateAll(db, tr, s);
            var singleSubs = NetCalc.Substations.Count(r => r.IsCapTp);
            if (movedLine.Bus != 1 || !moveNote.Contains("702") || !moveNote.Contains("секция 1"))
                errs.Add($"Линия второй секции не перенесена на шину 1: шина={movedLine.Bus}, {moveNote}");
            // The single state must meet four conditions: the main transformer's own label, one
            // section, one cap substation and an empty second bus.
            if (singleCap != App.Num(t250.SnKva, "0.###") + " кВА" || tp.RuOrDefault().Sections != 1 || singleSubs != 1 || FeedChecks.SecondBusLines(db, tr, tp.Id, s).Count != 0)
                errs.Add($"Обратное циклическое переключение не восстановило исходную КТП: {singleCap}, секции {tp.RuOrDefault().Sections}, КТП 0.4 = {singleSubs}");
            sb.AppendLine($"Перенос линий второй секции: {moveNote.Trim()}; после двух циклических замен остался исходный режим: {singleCap}, секции {tp.RuOrDefault().Sections}, КТП 0.4 = {singleSubs}");

            // A second save with the flag false must return an empty note.
            if (SaveTpAndSection(db, tp, false, s).Length != 0) errs.Add("Ремонты без расчёта сохранили ошибки");
            // Restores the original keys and puts the moved line back on bus 2, so the committed
            // drawing matches the fixture again.
            tp.TransformerKey = mainTransformerKey;
            tp.Transformer2Key = secondTransformerKey;
            FeedChecks.Write(db, tr, tp, s);
            movedLine.Bus = 2;
            CableLayout.WriteLine(tr, movedLine);

            // Throwing before Commit leaves the transaction uncommitted when the using disposes
            // it. All changes made by the test are then discarded.
            if (errs.Count > 0) throw new InvalidOperationException(string.Join("; ", errs));
            tr.Commit();
            sb.AppendLine("ИТОГО: OK");
        }
        catch (System.Exception ex)
        {
            // The exception's ToString, stack trace included, goes into the report.
            sb.AppendLine("ОШИБКА: " + ex);
        }

        // Uses the TEMP variable, or falls back to Path.GetTempPath. The UTF8Encoding(true)
        // instance writes a byte-order mark before the text.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel-selftest-p174.txt"), sb.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage("\nIxdavel self-test результат сохранён в %TEMP%\\ixdavel-selftest-p174.txt: " + (sb.ToString().Contains("ИТОГО: OK") ? "OK" : "FAIL") + "\n");
    }

    [CommandMethod("NZ_SELFTEST_P175")]
    public void SelfTestP175()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            var errs = new List<string>();
            using var tr = db.TransactionManager.StartTransaction();
            // The P175 helpers work in this transaction and drawing.
            var p175 = new RunContextP175 { ActiveTransaction = tr, Settings = s };
            // This wrapper is passed by ref to every GetLineAtDepth and FindTrench call below.
            var p175Db = new DatabaseWrapper { db = db };
            // The fixture must start with PairsCat2Apart off. The test then turns it on, saves it
            // and syncs the layers before the first case.
            if (s.PairsCat2Apart) errs.Add("Исходный self-test занял режим PairsCat2Apart");
            s.PairsCat2Apart = true;
            s.Save(db);
            SyncDrawingLayers(db, s);

            // Takes the first and second lines at depth -60 as the pair under test.
            var src = p175.GetLineAtDepth(-60, 0, ref p175Db);
            var dst = p175.GetLineAtDepth(-60, 1, ref p175Db);
            if (p175.FindTrench(src.Id, dst.Id, ref p175Db) != null)
                errs.Add("P175: фикстура не должна включать отдельную резервную трассу перед проверяемым вызовом");
            // The vertex strings are captured so the test can confirm that ResolveReservePair left
            // both polylines' geometry unchanged.
            var priorViolationSignDetail = p175.FormatPolylineVertices(src.Id);
            var priorReserveSignDetail = p175.FormatPolylineVertices(dst.Id);
            p175.SwapReserveIds(dst, src);
            // Re-reads dst after SwapReserveIds, because the swap changed its stored data.
            dst = CableLayout.ReadLine(tr, dst.Id);
            // Resetting the note ensures the value read afterwards comes from this call alone. If
            // the call leaves it null, the Contains check below throws and the test fails.
            LastReserveNote = null;
            ResolveReservePair(db, tr, dst, s, null);
            var reservePath = p175.FindTrench(src.Id, dst.Id, ref p175Db);
            var reserveNote = LastReserveNote;
            if (p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail || p175.FormatPolylineVertices(src.Id) != priorViolationSignDetail)
                errs.Add("P175 должен игнорировать включённые экранной графикой подписи и носить зависимый символ выбранной линии: " + p175.FormatPolylineVertices(dst.Id));
            if (reservePath == null)
                errs.Add("Несовместимого мостика трансформатор↔секция больше нет после новой червонной резервной линии");
            // Every one of the five labels must appear in the note.
            if (new[] { "Авто-резерв", "08кВ/н", "Дв.пара", "Обесточ.", "ИНМ" }.Any(label => !reserveNote!.Contains(label)))
                errs.Add("Большой червонный путь не даёт в PlanNote прямое условие линии: " + reserveNote);
            sb.AppendLine($"Несовместимая микрошина: новый резерв {(reservePath != null ? "найден" : "не нужен")}; {reserveNote} — ok");

            s.PairsCat2Apart = false;
            s.Save(db);
            SyncDrawingLayers(db, s);
            LastReserveNote = null;
            ResolveReservePair(db, tr, CableLayout.ReadLine(tr, dst.Id), s, null);
            var unpairedNote = LastReserveNote;
            // With pairing off, the note must mention the parallel two-cable condition and the
            // de-energised mark, and dst's geometry must stay as captured.
            if (!unpairedNote!.Contains("паралл. 2-КЛ") || !unpairedNote.Contains("Обесточ.") || p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail)
                errs.Add("Сбой без двойной линии не увёл существующий резерв в червонное и не объяснил пару: " + unpairedNote);
            sb.AppendLine($"Микрошина без двойной линии: {unpairedNote} — ok");

            s.PairsCat2Apart = true;
            s.Save(db);
            SyncDrawingLayers(db, s);
            var sourcePlusNoLoad = CableLayout.ReadLine(tr, dst.Id);
            // Marks dst as category I, then syncs the layers again so the third case sees that
            // flag.
            sourcePlusNoLoad.CategoryI = true;
            CableLayout.WriteLine(tr, sourcePlusNoLoad);
            SyncDrawingLayers(db, s);
            LastReserveNote = null;
            ResolveReservePair(db, tr, CableLayout.ReadLine(tr, dst.Id), s, null);
            var noLoadNote = LastReserveNote;
            if (!noLoadNote!.Contains("ИнфПост 2") || !noLoadNote.Contains("Обесточ.") || p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail)
                errs.Add("Сбой ИнфПост 2 не увёл видимый существующий резерв и не объяснил элемент 8.59: " + noLoadNote);
            sb.AppendLine($"Микрошина c ИнфПост 2: {noLoadNote} — ok");
            sourcePlusNoLoad = CableLayout.ReadLine(tr, dst.Id);
            sourcePlusNoLoad.CategoryI = false;
            CableLayout.WriteLine(tr, sourcePlusNoLoad);

            var dropSource = p175.GetLineAtDepth(-80, 0, ref p175Db);
            // Two lines at nearby depths, -80 and -80.5. This call passes 3 instead of null as the
            // last argument.
            var dropSink = p175.GetLineAtDepth(-80.5, 0, ref p175Db);
            p175.SwapReserveIds(dropSink, dropSource);
            dropSink = CableLayout.ReadLine(tr, dropSink.Id);
            ResolveReservePair(db, tr, dropSink, s, 3);
            var dropPl = (Polyline)tr.GetObject(dropSink.Id, OpenMode.ForRead);
            // Measures from the source polyline to the sink's midpoint, using the closest point
            // without extending the curve.
            var dropDist = ((Polyline)tr.GetObject(dropSource.Id, OpenMode.ForRead))
                .GetClosestPointTo(dropPl.GetPointAtDist(dropPl.Length / 2), false).DistanceTo(dropPl.GetPointAtDist(dropPl.Length / 2));
            // The limit is 0.05 m converted with ToUnits. The message converts back with
            // MetersPerUnit, defaulting to 1, so 20 units at 0.001 m per unit print as 0.02 м.
            if (dropDist > s.ToUnits(0.05) || p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) == null)
                errs.Add($"P175 red-удлинитель не ограничен обычной линией: dist={dropDist * s.MetersPerUnit.GetValueOrDefault(1):F2} м, путь={(p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) != null ? "найден" : "не нужен")}");
            sb.AppendLine($"Специализированный red-удлинитель от выводов проекта: dist={dropDist * s.MetersPerUnit.GetValueOrDefault(1):F2} м, путь={(p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) != null ? "найден" : "не нужен")}; {LastReserveNote} — ok");

            var fresh = p175.GetLineAtDepth(-100, 0, ref p175Db);
            var remote = p175.GetLineAtDepth(-101, 0, ref p175Db);
            var remoteSignDetail = p175.FormatPolylineVertices(remote.Id);
            p175.SwapReserveIds(remote, fresh);
            remote = CableLayout.ReadLine(tr, remote.Id);
            // For this pair at depths -100 and -101, ResolveReservePair must return false. The
            // remote line's geometry must stay the same, and no trench may join the two lines.
            if (ResolveReservePair(db, tr, remote, s, null) || p175.FormatPolylineVertices(remote.Id) != remoteSignDetail || p175.FindTrench(fresh.Id, remote.Id, ref p175Db) != null)
                errs.Add("P175 подмена прямой резервной линии от выводов: экранная подпись/изоляция мостика не выдержана");
            sb.AppendLine("P175 прямая резервная линия без соседства с сервисом — ok");
            // Turns the setting back off before commit, so the drawing ends the test in its
            // starting mode.
            s.PairsCat2Apart = false;
            s.Save(db);
            SyncDrawingLayers(db, s);

            if (errs.Count > 0) throw new InvalidOperationException(string.Join("; ", errs));
            tr.Commit();
            sb.AppendLine("ИТОГО: OK");
        }
        catch (System.Exception ex)
        {
            sb.AppendLine("ОШИБКА: " + ex);
        }

        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel-selftest-p175.txt"), sb.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage("\nIxdavel self-test результат сохранён в %TEMP%\\ixdavel-selftest-p175.txt: " + (sb.ToString().Contains("ИТОГО: OK") ? "OK" : "FAIL") + "\n");
    }
}
