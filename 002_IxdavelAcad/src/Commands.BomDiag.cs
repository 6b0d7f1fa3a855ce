/*
 * Implements the BOMDIAG command, which writes a text report of pole, route, address,
 * specification and calculation data from the current drawing, without changing it. All reads
 * share one transaction. The local helper LogPoleGroups runs twice: once at the start, and again
 * after a trial renumbering inside that same transaction, so the two duplicate-number lists can be
 * compared. The transaction is aborted, never committed, so the renumbering does not persist.
 * Output builds up in one StringBuilder and is written to BOMDIAG.txt even if a step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad
{
	public partial class Commands
	{
		/// <summary>BOMDIAG — диагностика данных для спецификации: повторы номеров столбов, надписи столбов,
		/// объекты modelspace в заданных диапазонах handle, маршруты и их столбы, разбор адресов ВРУ и
		/// потребителей, таблицы, расчёт, замечания протокола и пробная перенумерация в транзакции,
		/// которая затем откатывается. Результат — BOMDIAG.txt в папке чертежа.</summary>
		[CommandMethod("BOMDIAG")]
		public static void BomDiag()
		{
			var db = Doc!.Database;
			var cfg = ProjectSettings.Load(db);
			var log = new StringBuilder();

			// Captures db and log from the enclosing method and reads the poles fresh on each
			// call, so the second call sees numbers changed earlier in the same transaction.
			void LogPoleGroups(Transaction t, string title)
			{
				log.AppendLine(title);
				// Lists only numbers that occur on more than one pole, as "number: poleHandle /
				// routeHandle, …"; unique numbers produce no output.
				foreach (var line in Drawing.ReadPoles(db, t).GroupBy(p => p.Number).Where(g => g.Count() > 1)
					.Select(g => "  " + g.Key + ": " + string.Join(", ", g.Select(p => HandleText(p.Id) + " / " + HandleText(p.RouteId)))))
					log.AppendLine(line);
			}

			try
			{
				using var tr = db.TransactionManager.StartTransaction();
				LogPoleGroups(tr, "=== Повторяющиеся номера столбов ===");

				// The returned map goes from a pole id to its label ids, and poles with no entry
				// get an empty list below; labels not attached to any pole come back through
				// unlinked.
				var labels = Labels.Map(db, tr, out var unlinked);
				log.AppendLine($"=== Надписи без столба: {unlinked.Count}");
				foreach (var pole in Drawing.ReadPoles(db, tr).Where(p => p.Number.StartsWith(Ixdavel.Core.Routes.Lines.VliPrefix, StringComparison.Ordinal)))
					log.AppendLine($"pole {HandleText(pole.Id)}  Pole={Drawing.ReadPole(tr, pole.Id)?.Number}  надписи: {string.Join(", ", (labels.TryGetValue(pole.Id, out var ids) ? ids : new List<ObjectId>()).Select(id => HandleText(id) + " " + tr.GetObject(id, OpenMode.ForRead).GetType().Name))}");

				var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
				foreach (var id in ms)
				{
					var h = id.Handle.Value;
					// Only objects whose handle falls in one of two fixed inclusive ranges are
					// logged; every other model-space object is skipped.
					if (!(h is >= 0x31B80 and <= 0x31CA0 || h is >= 0x33560 and <= 0x335A0)) continue;
					var obj = tr.GetObject(id, OpenMode.ForRead);
					log.AppendLine($"{id.Handle}  {obj.GetType().Name}  layer={(obj as Entity)?.Layer}  {NzStore.Kind(tr, obj)}  link={HandleText(NzStore.ReadLink(tr, obj))}");
				}

				// Indexes poles by id so the start pole of each route is found by lookup; a
				// missing id leaves sp null, and the line is then logged as having no first pole.
				var polesById = Drawing.ReadPoles(db, tr).ToDictionary(r => r.Id);
				foreach (var id in Drawing.AllRoutes(db, tr))
				{
					var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
					var s = Drawing.StartPoleOf(tr, pl);
					polesById.TryGetValue(s, out var sp);
					var route = Drawing.PolesOnRoute(db, tr, pl, cfg);
					var own = Drawing.OwnPolesOnRoute(db, tr, pl, cfg);
					// A route is skipped unless at least one pole on it, or its start pole, has a
					// number beginning with the VLI prefix.
					if (!route.Any(x => x.Item1.Number.StartsWith(Ixdavel.Core.Routes.Lines.VliPrefix, StringComparison.Ordinal))
						&& sp?.Number.StartsWith(Ixdavel.Core.Routes.Lines.VliPrefix, StringComparison.Ordinal) != true) continue;
					// Length is converted with MetersPerUnit, which falls back to 1 when unset;
					// for example, a length of 12.5 with no factor prints as 12.500.
					log.AppendLine($"route {id.Handle}  verts {pl.NumberOfVertices}  {App.Num(pl.Length * (cfg.MetersPerUnit ?? 1), "F3")} м  {(sp is not null ? $"\u2192 {sp.Number} {HandleText(sp.Id)} end={Drawing.IsRouteEnd(tr, sp, cfg)} route={HandleText(sp.RouteId)}" : "без первого столба")}");
					// Poles that are on the route but absent from the route's own-pole list are
					// marked as foreign.
					foreach (var (p, dist) in route) log.AppendLine($"    @{App.Num(dist, "F3")}  {p.Number}  {HandleText(p.Id)}  …{p.Mark}  line={HandleText(p.RouteId)}{(own.Any(x => x.Item1 == p) ? "" : "  [чужой, не строим]")}");
				}

				log.AppendLine($"=== Адреса, стиль подписи домов: {cfg.HouseLabelStyle}");
				foreach (var vru in DistributionBoard.All(db, tr).Where(x => x.Name.Contains("/") || x.Name.IndexOfAny(new[] { '-', '–', '—' }) >= 0))
				{
					// Lists every character that is not a letter, digit, space or comma as a code
					// point; for example, "/" prints as U+002F. This shows which dash or slash
					// variant the name really contains.
					var codes = string.Join("  ", vru.Name.Where(ch => !char.IsLetterOrDigit(ch) && ch != ' ' && ch != ',').Select(ch => $"U+{(int)ch:X4}"));
					var (street, house) = DistributionBoard.SplitAddress(vru.Name);
					log.AppendLine($"ВРУ '{vru.Name}'  символы: {codes}  улица='{street}' дом='{house}'  план='{DistributionBoard.PlanCaption(vru, cfg)}' заголовок='{DistributionBoard.Title(vru)}'");
				}
				foreach (var pole in Drawing.ReadPoles(db, tr))
				{
					foreach (var consumer in pole.Consumers.Where(x => x.Kind == ConsumerKind.House))
					{
						var codes = string.Join("  ", consumer.Name.Where(ch => !char.IsLetterOrDigit(ch) && ch != ' ' && ch != ',').Select(ch => $"U+{(int)ch:X4}"));
						var (street, house) = DistributionBoard.SplitAddress(consumer.Name);
						log.AppendLine($"столб {pole.Number}\t'{consumer.Name}'  символы: {codes}  ×{consumer.Count}  улица='{street}' дом='{house}'  подпись='{DistributionBoard.HouseCaption(consumer.Name, cfg.HouseLabelStyle)}'");
					}
				}

				{
					var wires = Documents.Wires(db, tr, cfg);
					foreach (var r in wires.Rows) log.AppendLine("ВЭ\t" + string.Join("\t", r));
					foreach (var n in wires.Notes) log.AppendLine("ВЭ!\t\t\t\t" + n);

					foreach (var r in VliWorks.Table(db, tr, cfg, true).Rows.Where(r => r.Length > 1 && (r[1].StartsWith("ПРС", StringComparison.Ordinal) || r[1].StartsWith("09-", StringComparison.Ordinal))))
						log.AppendLine("Фн\t" + string.Join("\t", r));

					var poles = Drawing.ReadPoles(db, tr);
					// A null result from the BOM builder is replaced by an empty list, so the
					// comparisons below still run.
					var bom = BuildBomRowsWithNotes(db, tr, poles, cfg, cfg.SpecByPurpose, out _, null) ?? [];
					var entries = Documents.Entries(db, tr, poles, cfg);
					if (CableLayout.SpecEntry(db, tr, cfg, materials: true) is { } own) entries.Add(own);
					if (GetPoleSpec(db, tr, cfg) is { } tail) entries.Add(tail);
					var bomDefault = Ixdavel.Core.Spec.SpecBuilder.Bom(entries, App.Reference, out _, false);

					// The key joins name and unit with a NUL separator, so the same name in
					// different units stays separate; quantities for equal keys are summed.
					var firstValues = bom.Where(r => r.Level == 0).GroupBy(r => r.Name + "\u0000" + r.Unit).ToDictionary(g => g.Key, g => g.Sum(r => r.Qty));
					var secondValues = bomDefault.Where(r => r.Level == 0).GroupBy(r => r.Name + "\u0000" + r.Unit).ToDictionary(g => g.Key, g => g.Sum(r => r.Qty));
					// Counts keys that are missing on either side or whose quantities differ by
					// more than 1e-6; for example, {A:2} against {A:2.5, B:1} gives 2.
					var diff = firstValues.Keys.Union(secondValues.Keys).Count(k => !firstValues.TryGetValue(k, out var a) || !secondValues.TryGetValue(k, out var b) || Math.Abs(a - b) > 1e-6);
					log.AppendLine("Разделы: " + string.Join("\t", bom.Where(r => r.Level == 1 && !r.Number.Contains('.')).Select(r => r.Number + " " + r.Name))
						+ $"  СпецОтч⊂СпецВэл: {firstValues.Count} строк; ВведениеЭлектроснабжения⇒Спецификация: {secondValues.Count} строк; расхождение свыше допуска: {diff}");
					foreach (var result in NetCalc.CalculateAll(db, tr, cfg).Where(result => result.Segments.Count > 0))
						log.AppendLine($"ТА\t{result.LineName}\t{App.Num(result.Segments[0].Load.Kw, "F2")}кВт\t{App.Num(result.Segments.Max(s => s.DeltaUFromSourcePercent), "F2")}%\t" + (result.LightWire?.Text ?? "вне области расчета ВЛ-0,4кВ/огневой порог"));
					foreach (var warning in Slack.Check(db, tr, cfg).Where(x => x.Contains("Увис")))
						log.AppendLine("УВИС\t" + warning);

					foreach (var id in Drawing.AllRoutes(db, tr))
					{
						var add = DescribeSlack(tr, id, cfg, out var manual);
						// Only routes whose description is non-empty and flagged manual are
						// logged.
						if (add is { Length: > 0 } && manual) log.AppendLine($"Прог\t{id.Handle}\t{add}");
					}
					{
						var rems = Protocol.Collect(db, tr, cfg, out _);
						foreach (var r in rems.Where(r => r.Text.Contains("Пр.Э")))
							log.AppendLine($"ПрогП\t{r.Text}\t{r.Basis}\t{r.Places.Count}");

						// Snapshot of numbers before renumbering; only poles whose number changed
						// are listed, as old→new.
						var oldPoleNumbers = Drawing.ReadPoles(db, tr).ToDictionary(p => p.Id, p => p.Number);
						var renumbered = RenumberAllPoles(db, tr, cfg);
						var rows = Drawing.ReadPoles(db, tr);
						log.AppendLine($"=== Перенумерация: изменено {renumbered}\t" + string.Join(", ", rows
							.Where(p => oldPoleNumbers.TryGetValue(p.Id, out var was) && was != p.Number)
							.Select(p => oldPoleNumbers[p.Id] + "\u2192" + p.Number)));
						LogPoleGroups(tr, "=== Повторяющиеся номера столбов после перенумерации ===");
						// Rolls back the renumbering and everything else done in this transaction,
						// so the drawing is unchanged.
						tr.Abort();
					}
				}
			}
			catch (System.Exception ex)
			{
				// The full exception text goes into the report, and everything logged before the
				// failure is still written.
				log.AppendLine("ОШИБКА: " + ex);
			}

			// When the drawing path yields no directory, null or empty, the report goes to the
			// temp folder instead.
			var dir = Path.GetDirectoryName(db.Filename);
			// UTF-8 with a byte order mark, so editors detect the Cyrillic text correctly.
			File.WriteAllText(Path.Combine(dir is { Length: > 0 } ? dir : Path.GetTempPath(), "BOMDIAG.txt"), log.ToString(), new UTF8Encoding(true));
		}
	}
}
