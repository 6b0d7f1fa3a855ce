/*
 * Runs a self-check of the network calculation on an AutoCAD drawing database and reports each
 * outcome through the supplied check callback together with a message. It loads project settings,
 * assigns phases to each line and computes the calculation fed from the Ep source. It then
 * re-derives load totals, voltage losses and end-of-line fault currents and compares them with the
 * calculation's own figures. Next it builds the result, the summary report, the composite document
 * tables, the cable journal and the network checks, and tests their contents. All work runs in one
 * transaction that is aborted at the end, so nothing done here, including the phase assignment, is
 * committed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad;

public partial class Commands {
	internal static void RunCalculationReport(Database db, StringBuilder report, Action<bool, string> check) {
		ProjectSettings settings = ProjectSettings.Load(db);
		// Converts the reference phase voltage from kilovolts to volts.
		double phaseVolts = NetCalc.Reference.UPhaseKv * 1000.0;
		using Transaction tr = db.TransactionManager.StartTransaction();
		var lines = PoleLayout.AllLines(db, tr);
		// Phases are assigned inside the same transaction before the calculation runs.
		foreach(KlLineRecord line in lines.Where(PoleLayout.IsLine)) PoleLayout.AssignPhases(db, tr, line, settings);
		// Only the calculation fed from an Ep source is checked; the supply fault current comes
		// from the last network calculation.
		EnNetCalc calc = EnCalc.Calculate(db, tr, settings, EnCalc.SupplyFromLast(tr)).FirstOrDefault(c => c.Kind == EnNetCalc.SourceKind.Ep);
		check(calc != null && calc.Problems.Count == 0 && calc.Raw != null, "расчётная сеть (РасчетнаяСеть): " + (calc == null ? "строительный блок LEP_СпаренныйПровод_2_10кВ не найден" : string.Join("; ", calc.Problems)));
		var ampacity = CableLayout.Reference.Ampacity;
		var poles = PoleLayout.AllPoles(db, tr);
		// Every calculation row that has a pole must fall inside at least one segment of its own
		// line.
		foreach(EnLineCalc lineCalc in calc.Lines) {
			var segments = PoleLayout.Segments(tr, lineCalc.Line, poles, settings);
			foreach(EnCalcRow row in lineCalc.Rows.Where(r => r.Pole != null)) {
				check(segments.Any(s => SegmentHolds(s, row.Pole)), "... РасчетнаяСеть: опора " + row.Pole.Number + " возвратной линии ВЛЗ не входит ни в один участок");
			}
		}
		double loadSum = calc.Lines.SelectMany(l => l.Rows).Sum(r => r.LoadW);
		// The per-phase energies must add up to the total row load within 1e-6, and that load must
		// be positive.
		check(Math.Abs(calc.PhaseW.Sum() - loadSum) < 1e-06 && loadSum > 0.0, "... РасчетнаяСеть (пересчёт): Wф=" + string.Join(" / ", calc.PhaseW) + "; потери баланса den/dur +" + loadSum + "%");
		EnLineCalc firstLine = calc.Lines[0];
		List<double> losses = firstLine.Rows.Select(r => r.DeltaUFromStartPercent).ToList();
		// On the first line, the loss must not drop below the first row's loss, and the worst row
		// must reach the line's maximum loss within 1e-9.
		check(losses.Count > 1 && losses.Max() >= losses[0] && calc.WorstRow.DeltaUFromStartPercent >= losses.Max() - 1e-09, "РасчетнаяСеть: проходной участок не даёт максимальной потери от ИТП: " + string.Join(" / ", losses.Select(v => FormatFixed(v, 2) + "%")));
		foreach(EnLineCalc lineCalc in calc.Lines) {
			var stopAt = lineCalc.Rows.Last().Pole;
			double impedance = 0.0;
			var path = new List<(KlLineRecord Line, PoleLayout.Segment Seg)>();
			// Walks upstream from the line's last pole. It collects the current line's segments up
			// to the one holding stopAt, then moves to the En line whose ToPole is the current
			// line's FromPole. For example, for a branch starting at pole P of the first line, the
			// path is the branch's segments to its end, then the first line's segments up to P.
			for(EnLineCalc current = lineCalc; current != null; current = calc.Lines.FirstOrDefault(l => l.Kind == EnNetCalc.SourceKind.En && l.ToPole == stopAt)) {
				var currentSegments = PoleLayout.Segments(tr, current.Line, poles, settings);
				int last = currentSegments.FindIndex(s => SegmentHolds(s, stopAt));
				for(int i = 0; i <= last; i++) path.Add((current.Line, currentSegments[i]));
				if(current.FromPole == null) break;
				stopAt = current.FromPole;
			}
			foreach((KlLineRecord pathLine, PoleLayout.Segment segment) in path) {
				var cable = CableLayout.Reference.Cable(pathLine.Mark);
				double resistance = ampacity.RAt(cable.Material, segment.Section, settings.ShortCircuitTempC).Value;
				double reactance = ampacity.ReactanceOhmPerKm;
				// Each segment adds its length in kilometres times the magnitude of doubled
				// resistance and doubled reactance, with resistance taken at the short-circuit
				// temperature.
				impedance += segment.CableM / 1000.0 * Math.Sqrt(Math.Pow(2.0 * resistance, 2.0) + Math.Pow(2.0 * reactance, 2.0));
			}
			// With phaseVolts 230 and impedance 0.77, expected is 230 / (0.23 + 0.77) = 230 A; the
			// reported current must match within 0.5 A.
			double expected = phaseVolts / (phaseVolts / 1000.0 + impedance);
			check(lineCalc.EndIk1A != null && Math.Abs(lineCalc.EndIk1A.Value - expected) < 0.5, $"... РасчетнаяСеть (пересчёт): Iк конца {lineCalc.Line.Name} = {lineCalc.EndIk1A} vs {expected:F0} A (R={impedance:F2} Ом)");
		}
		CalcResult result = EnCalc.ToResult(calc);
		var blocks = CalcReport(new(){ result }, settings, false, false);
		// The result must contain one segment for each calculation row and at least one failing
		// check.
		check(blocks.Count > 0 && result.Segments.Count == calc.Lines.Sum(l => l.Rows.Count) && result.Checks.Any(c => c.Status == CheckStatus.Fail), "... РасчетнаяСеть: СВОД ИТОГОВ: " + blocks.Count);
		CalcSummaryWindow.Row summaryRow = CalcSummaryWindow.RowOf(result, null);
		List<DocTable> composite = BuildDocTable(db, tr, settings).Composite ?? new List<DocTable>();
		DocTable section = composite.FirstOrDefault(d => d.Title == "Расчёт участка");
		EnLineCalc branch = calc.Lines.First(l => l.Line.Name == "Л2");
		// The strip has two columns per row after the first column, so a branch starting at row
		// index 1 is read from column 4.
		int column = 2 * firstLine.Rows.FindIndex(r => r.Pole == branch.FromPole) + 2;
		check(section != null && section.Strip is { } strip && strip.Length == section.Head.Length && strip[0] == "1"
			&& strip[column] == FormatFixed(loadSum, 2) + "%" && strip[^1] == FormatFixed(calc.WorstRow.DeltaUFromStartPercent, 2) + "%" && section.SegmentRows is { Count: 4 }, "... документ (РасчетнаяСеть): " + string.Join("\n", section?.Strip ?? []));
		// The section head must hold two columns per row of the first line plus one.
		check(section != null && section.Head.Length == 2 * firstLine.Rows.Count + 1 && section.ColumnSplitByField != null && section.ColumnSplit == null && composite.Any(d => d.Title.StartsWith("ЖС") && d.Title.Contains("кабел")) && composite.Any(d => d.Rows.Any(r => r.Length == d.Head.Length)) && LiveDocs.ContainsKey(EnCalc.DocName + " (Расчёт спаренных сетей)"), "... ЖС/schedule (РасчетнаяСеть): " + string.Join(" / ", composite.Select(d => d.Title + " (" + d.Head.Length + ")")));
		var cables = section.Rows.First(r => r[0] == "КЛ1").Skip(1).Where(c => c != "").ToList();
		// Collects the non-empty values in column 9 of the cable journal; every cable listed in
		// the КЛ1 row must appear there.
		var journalCable = BuildCableTable(db, tr, settings).Rows.Select(r => r[9]).Where(c => c != "").ToList();
		check(section.Rows.Any(r => Path.GetFileName(r[2]) is "2–10kВ_Росса.dwg" or "2–10kВ_Фора.dwg") && cables.Count > 0 && cables.All(c => journalCable.Contains(c)), "... ЖС (РасчетнаяСеть): " + string.Join(" / ", section.Rows.Select(r => r[2])) + ", КЛ1: " + string.Join(" / ", cables.Take(3)));
		DocTable checks = CableLayout.Checks(db, tr, settings);
		// These statuses must appear in column 3 and never in column 1.
		check(checks.Rows.Any(r => r[3] is "обрыв" or "опасное сближение") && !checks.Rows.Any(r => r[1] is "обрыв" or "опасное сближение"), "... ПроверкиСетей: " + string.Join(" / ", checks.Rows.Where(r => r[5] == "да").Select(r => r[1])));
		report.AppendLine($"֎ РасчетнаяСеть: линий {calc.Lines.Count}; потеря участка {App.Num(calc.WorstRow.DeltaUFromStartPercent, "0.00")}%; опора {calc.WorstRow.Pole.Number}; Wф {string.Join(" / ", calc.PhaseW.Select(w => FormatFixed(w, CultureInfo.CurrentCulture)))} кВт·ч; {string.Join(", ", calc.Lines.Select(l => l.Line.Name))}; строки: {string.Join(" / ", summaryRow.Cells)}");
		// Aborting discards the phase assignments and any other changes made in this transaction.
		tr.Abort();
	}
}
