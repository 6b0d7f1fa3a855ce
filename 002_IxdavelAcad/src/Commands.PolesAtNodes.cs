/*
 * Places poles along a route polyline in AutoCAD. PlacePolesInteractive has the user pick a route
 * and then drag pole positions onto it one at a time until the drag is cancelled. Each drop runs
 * PlacePolesOnRoute in its own transaction. That method merges kept poles and new points into the
 * route vertices, runs RoutePlacer over them, inserts the new pole blocks and renumbers the kept
 * ones. After the loop, topology is synced and a summary with warnings is reported. DiagP171 is a
 * separate command that lists labeled blocks before and after a label fix and writes the lists to
 * a text file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using SysMath = System.Math;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>AutoCAD commands — this class is discovered automatically by AutoCAD when the DLL is loaded.</summary>
public partial class Commands
{
	/// <summary>
	/// Returns the chosen index into options, or null; describe turns an index into its display
	/// text. A null picker means marks are never offered for choice.
	/// </summary>
	internal delegate int? OptionPicker(string title, string prompt, List<(string Name, int Index)> options, Func<int, string> describe);

	/// <param name="keepExisting">co-placement, not a reroute: poles already on the route stay</param>
	internal static string PlacePolesOnRoute(Database db, Transaction tr, ObjectId routeId, IReadOnlyList<Pt> placements, ProjectSettings s, int firstNumber, OptionPicker? choose, out List<string> warnings, bool keepExisting = false)
	{
		// Runs inside the caller's transaction, so an exception thrown here leaves nothing behind
		// once the caller disposes the transaction uncommitted.
		warnings = [];

		// Both refusals happen before any pole is erased or inserted.
		var route = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException(Text.NotARoute);
		var pl    = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
		if (pl.HasBulges)
			throw new InvalidOperationException(Text.RouteHasArcs);

		var mpu       = s.MetersPerUnit!.Value;
		var span      = Drawing.MaxSpanFor(route, s);
		// Start poles of every other route. Those routes hang off these poles, so the poles must
		// survive a reroute.
		var heads     = Drawing.AllRoutes(db, tr).Where(id => id != routeId)
			.Select(id => Drawing.ReadRoute(tr, id, s)?.StartPoleId ?? ObjectId.Null)
			.Where(id => id.IsValid).ToHashSet();
		var existing  = Drawing.OwnPolesOnRoute(db, tr, pl, s);
		var withVru   = DistributionBoard.All(db, tr).Select(v => v.PoleId).ToHashSet();

		// In co-placement mode every existing pole is kept; otherwise only branch heads and poles
		// carrying a distribution board survive, and the rest are erased below.
		bool IsKept((PoleRecord Pole, double) e) => keepExisting || heads.Contains(e.Pole.Id) || withVru.Contains(e.Pole.Id);
		// Pole positions are in drawing units and placer output is in meters, so the pole is
		// scaled by mpu before the 0.01 m match.
		bool IsNear(PoleRecord pole, PlacedPole p) =>
			SysMath.Abs(pole.Position.X * mpu - p.Point.X) < 0.01 && SysMath.Abs(pole.Position.Y * mpu - p.Point.Y) < 0.01;

		var kept       = existing.Where(IsKept).Select(e => e.Po).ToList();
		foreach (var (pole, _) in existing.Where(e => !IsKept(e)))
			tr.GetObject(pole.Id, OpenMode.ForWrite).Erase();

		var pts = Drawing.VerticesM(pl, mpu);
		// Projects the point onto the current vertex list and inserts it after index at.Item1,
		// unless it lands within 1e-6 m of an existing vertex.
		void InsertVertex(Pt p)
		{
			var q = RouteEditPlanner.Project(pts, p, out var at);
			if (pts.Any(v => SysMath.Abs(v.X - q.X) < 1e-6 && SysMath.Abs(v.Y - q.Y) < 1e-6))
				return;
			pts.Insert(at.Item1 + 1, q);
		}
		// Kept poles become vertices first, so the placer puts a pole exactly where each kept pole
		// stands and IsNear can match them afterwards.
		foreach (var pole in kept)
			InsertVertex(new(pole.Position.X * mpu, pole.Position.Y * mpu));
		foreach (var pt in placements)
			InsertVertex(pt);

		var (circuits, code) = Drawing.SupportClass(route);
		// The span limit is set to 1e9 m here; the route's own span is checked separately against
		// the result in the warning loop further down.
		var settings = new PlacementSettings
		{
			MaxSpanM     = 1e9,
			Circuits     = circuits,
			PostCode     = code,
			SourceStart  = !route.SourceId.IsNull || route.SlackStart,
			SlackStart   = route.SlackStart,
			FirstNumber  = firstNumber,
		};
		// A route starting at an existing pole does not get a new start pole. Numbering continues
		// from that pole when it ends a route and its number is plain digits (NumberStyles.None:
		// "12" gives 13, "12а" fails). Otherwise numbering restarts at 1 under a branch prefix.
		if (!route.StartPoleId.IsNull && Drawing.ReadPole(tr, route.StartPoleId) is { } startPole)
		{
			settings.PlaceStartPole = false;
			if (Drawing.IsRouteEnd(tr, startPole, s) && int.TryParse(startPole.Number, NumberStyles.None, CultureInfo.InvariantCulture, out var startNum))
				settings.FirstNumber = startNum + 1;
			else
			{
				settings.NumberPrefix = Drawing.BranchPrefix(db, tr, routeId, startPole);
				settings.FirstNumber  = 1;
			}
		}

		var result = RoutePlacer.Place(pts, settings, App.Reference);
		var changes = new List<string>();
		// Only ОПС/ОПП poles whose turn angle exceeds the straight tolerance are offered a choice,
		// limited to reinforced-concrete marks whose AngleElimination covers the turn angle.
		foreach (var p in result.Poles)
		{
			if (kept.Any(k => IsNear(k, p)))
				continue; // остаётся существующая
			if (!App.Reference.Supports.TryGetValue(p.Mark, out var sup) || sup.TypeCode is not ("ОПС" or "ОПП") || p.TurnAngleDeg <= settings.StraightToleranceDeg)
				continue;
			var options = App.Reference.Supports.Values
				.Where(r => r.Material == "ж/б" && r.Extra is null && r.TypeCode is "ОП" or "ОП2" or "ОПУ" or "ОП-1-4" && AngleElimination(r) >= p.TurnAngleDeg)
				.OrderBy(r => r.Mark == p.Mark ? 0 : 1).ThenBy(r => AngleElimination(r)).ThenBy(r => r.Mark).ToList();
			// The placer's own mark sorts to index 0 when it qualifies, so only a pick above 0 and
			// inside the list changes the mark. A null, zero or out-of-range answer keeps it.
			if (options.Count > 1 && choose is not null
				&& choose($"Опора {p.Number}: угол {App.Num(p.TurnAngleDeg)}°", Text.ChooseSupportPrompt, [.. options.Select((o, i) => (o.Mark, i))], i => options[i].Mark) is { } pick && pick > 0 && pick < options.Count)
			{
				p.Mark = options[pick].Mark;
				changes.Add(Text.MarkChangePrefix + p.Number + Text.MarkChangeSeparator + options[pick].Mark);
			}
		}

		// Second pass over the placer result. Matched kept poles only get their number updated and
		// queued for renumbering; every other result point becomes a newly inserted pole.
		var toRenumber = new List<PoleRecord>();
		var ms = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
		var inserted = 0;
		foreach (var p in result.Poles)
		{
			var keep = kept.FirstOrDefault(e => IsNear(e, p));
			if (keep is not null)
			{
				if (keep.Number != p.Number)
				{
					keep.Number = p.Number;
					Drawing.UpdatePole(db, tr, keep, s);
					toRenumber.Add(keep);
				}
				// In co-placement mode this warns when a kept, non-head pole of one of these types
				// has no SectionAfter and the placer calls for a different mark. The mark itself
				// is left unchanged.
				if (keepExisting && keep.Mark != p.Mark && !heads.Contains(keep.Id) && keep.SectionAfter is null
					&& App.Reference.Supports.TryGetValue(keep.Mark, out var atp) && atp.Extra is null
					&& (atp.TypeCode == Text.KeepTypeCodeA || atp.TypeCode == "ОПС" || atp.TypeCode == "ОПП" || atp.TypeCode == Text.KeepTypeCodeB))
					warnings.Add($"Опора {p.Number} ({keep.Mark}) по расчёту не спускается до следующей — нужна {p.Mark}. Замените марку и перезапустите.");
				continue;
			}
			// Placer meters are converted back to drawing units at the polyline's elevation; a
			// missing strut direction becomes 0.
			var target = new Point3d(p.Point.X / mpu, p.Point.Y / mpu, pl.Elevation);
			var pole = new PoleRecord
			{
				Number   = p.Number,
				Mark     = p.Mark,
				Lighting = route.Lighting,
				RouteId  = routeId,
				Synced   = target,
			};
			Drawing.InsertPole(db, tr, ms, target, p.StrutDirectionRad.GetValueOrDefault(), pole, s);
			inserted++;
		}

		// pl was opened for read, so it is upgraded before its stored vertex list is rewritten.
		pl.UpgradeOpen();
		Drawing.UpdateRouteData(tr, pl, d => { d[Drawing.KeyVerts] = CableLayout.SerializeVertices(pl); });
		// Renumbering runs onward from each kept pole whose number changed, then widths and labels
		// are refreshed for the whole drawing.
		foreach (var pole in toRenumber)
			Drawing.RenumberFrom(db, tr, pole, s, null);
		Drawing.ApplyWidths(db, tr, routeId, s);
		Labels.Sync(db, tr, s);

		// Allows 0.005 m of slack: with a 40 m span, 40.004 m passes and 40.01 m is reported.
		if (span is not null)
			for (var i = 0; i < result.Poles.Count - 1; i++)
				if (result.Poles[i].SpanToNextM > span.SpanM + 0.005)
					warnings.Add($"между опорами {result.Poles[i].Number} и {result.Poles[i + 1].Number} расстояние {App.Num(result.Poles[i].SpanToNextM)} м больше спана трассы ({App.Num(span.SpanM, "F1")} м, {span.Source})");
		warnings.AddRange(result.Warnings);
		warnings.AddRange(result.Poles.SelectMany(p => p.Warnings));
		var choices = result.Poles.GroupBy(p => p.Mark)
			.Select(g => g.Key + " ×" + g.Count());

		return $"Расставлено опор: {inserted}"
			 + (kept.Count > 0 ? $", изменено номеров: {kept.Count}" : "")
			 + ", марки: " + string.Join(", ", choices)
			 + "."
			 + (changes.Count > 0 ? Text.MarkChangesHeader + string.Join(Text.ListSeparator, changes) + "." : "")
			 + " Номера заново по маршруту.";
	}

	[CommandMethod("NZ_OPORY_UZLY", CommandFlags.Session)]
	public void PlacePolesAtNodesCommand() => ErrorLog.Run(Text.PlaceAtNodesError, PlacePolesInteractive);

	/// <summary>
	/// Interactive loop: each successful drag adds one pole to the chosen route and redistributes
	/// numbers along it.
	/// </summary>
	void PlacePolesInteractive()
	{
		var warnings = new List<string>();
		var doc = Doc;
		var ed  = doc.Editor;
		var db  = doc.Database;
		var s   = ProjectSettings.Load(db);

		if (!CheckSettingsComplete(s))
			return;
		EnsureLabelBlock(db);

		var routeId = PickRouteId(ed, db, s);
		if (routeId.IsNull)
			return;

		if (!ConfirmRouteDirection(doc, s, routeId))
			return;

		var mpu = s.MetersPerUnit!.Value;
		List<Pt> pts;
		double elevation;
		double? spanM;
		int existingCount;
		int firstNum;

		// Snapshot for the jig, read in a short committed transaction. firstNum comes from the
		// first existing pole's number, or 1 when there are none or it is not numeric.
		using (var tr = db.TransactionManager.StartTransaction())
		{
			var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
			var route = Drawing.ReadRoute(tr, routeId, s);
			pts       = Drawing.VerticesM(pl, mpu);
			elevation = pl.Elevation;
			spanM     = Drawing.MaxSpanFor(route, s)?.SpanM;
			var existing = Drawing.OwnPolesOnRoute(db, tr, pl, s);
			existingCount = existing.Count;
			firstNum = existingCount > 0 && int.TryParse(existing[0].Po.Number, out var n) ? n : 1;
			tr.Commit();
		}

		// With existing poles, the user either adds to them (co-placement) or must confirm
		// replacing them; declining both aborts the command.
		var keepExisting = existingCount > 0 && Confirm($"На этом маршруте уже {existingCount} опор — добавить ещё перетаскиванием (вставка в любое место, нумерация заново по всей линии)?");
		if (existingCount > 0 && !keepExisting && !Confirm(Text.ReplaceExistingQuestion))
			return;

		var stations = new List<double>();
		var inserted = 0;
		var skipped  = 0;
		// In console mode no picker is passed, so marks are never offered for choice there.
		OptionPicker? choose = App.IsConsole ? null : (title, prompt, options, describe) => ChooseOption(title, prompt, null, options, describe);

		while (true)
		{
			var view = new PlacePoleJig.RouteView
			{
				Id = routeId, Vertices = pts, Elevation = elevation,
				MaxSpanM = spanM, PoleStations = stations.OrderBy(m => m).ToList(),
			};
			var jig = new PlacePoleJig([view], $"ставится опора {inserted + 1}", s);
			// Any drag result other than OK ends the placement loop.
			if (ed.Drag(jig).Status != PromptStatus.OK)
				break;
			if (jig.RouteId.IsNull)
			{
				App.Message(Text.PpouOutside);
				continue;
			}
			// The jig target is in drawing units; it is scaled to meters before projection onto
			// the snapshot vertices.
			var target  = new Pt(jig.Target.X * mpu, jig.Target.Y * mpu);
			var routeRw = RouteEditPlanner.Project(pts, target, out var hit);

			try
			{
				using (var tr = db.TransactionManager.StartTransaction())
				{
					// After the first successful drop keep mode is forced on, so later drops do
					// not erase poles placed earlier in this session.
					PlacePolesOnRoute(db, tr, routeId, [routeRw], s, firstNum, choose, out var note, keepExisting || inserted > 0);
					foreach (var w in note)
						if (!warnings.Contains(w))
							warnings.Add(w);
					tr.Commit();
				}
				// The third item of the projection result is stored and fed back to the jig as a
				// pole station on the next pass.
				stations.Add(hit.Item3);
				inserted++;
				keepExisting = true;
				ed.UpdateScreen();        // так, чтобы были видны уже растыкнутые в этой сессии опоры
			}
			catch (InvalidOperationException e)
			{
				skipped++;
				App.Message(e.Message);
			}
		}

		if (inserted == 0)
		{
			// Nothing was dropped but replacement was confirmed: placement runs with no new
			// points, so non-kept poles are erased and re-placed on the existing vertices. Its
			// warnings replace the collected list.
			if (existingCount > 0 && !keepExisting)
				try
				{
					using var tr = db.TransactionManager.StartTransaction();
					PlacePolesOnRoute(db, tr, routeId, Array.Empty<Pt>(), s, firstNum, choose, out warnings, false);
					tr.Commit();
				}
				catch (InvalidOperationException e)
				{
					Report(e.Message);
					return;
				}
			else
			{
				Report(Text.NoFilledPoints);
				return;
			}
		}

		// Topology sync runs after all placement transactions have committed, sharing the confirm
		// and report callbacks and the warning list.
		Topology.SyncAll(db, s, Confirm, Report, w => warnings.Add(w));

		int after;
		// The final count is read in a fresh transaction so it includes changes from the topology
		// sync.
		using (var tr = db.TransactionManager.StartTransaction())
		{
			var route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
			after = Drawing.OwnPolesOnRoute(db, tr, route, s).Count;
			tr.Commit();
		}

		var summary = $"Добавлено и расставлено опор: {inserted}{Text.PolesOnRouteTotal}{after}." + (skipped > 0 ? $"; пропущено {skipped}." : "") + " Номера заново по маршруту.";
		// Identical warnings are reported once.
		Report(summary + (warnings.Count > 0 ? Environment.NewLine + "ВНИМАНИЕ: " + string.Join(App.Separator, warnings.Distinct()) : ""));
	}

	/// <summary>
	/// Diagnostic that lists labeled blocks, runs SignLabels.Fix and CableLayout.UpdateLabels,
	/// lists them again, and commits.
	/// </summary>
	[CommandMethod("NZ_DIAG_P171")]
	public void DiagP171()
	{
		var doc = Doc;
		var db  = doc.Database;
		var lines = new StringBuilder();

		try
		{
			var s = ProjectSettings.Load(db);
			using var tr = db.TransactionManager.StartTransaction();
			var slot = new DatabaseSlot { db = db };
			var wires = CollectLabeledBlocks(tr, out var poleRead, ref slot);

			lines.AppendLine("всего проводов " + poleRead + ", на задвижках " + wires.Count);
			foreach (var w in wires)
				lines.AppendLine("  " + w);

			SignLabels.Fix(db, tr, s);
			CableLayout.UpdateLabels(db, tr, s, false, null);

			wires = CollectLabeledBlocks(tr, out poleRead, ref slot);
			lines.AppendLine("после проверки: всего проводов " + poleRead + ", на задвижках " + wires.Count);
			foreach (var w in wires)
				lines.AppendLine("  " + w);

			tr.Commit();
		}
		catch (System.Exception ex) { lines.AppendLine("ошибка: " + ex); }

		// Written as UTF-8 with a byte-order mark to the TEMP directory, or the system temp path
		// when TEMP is unset.
		File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel_diag.txt"),
			lines.ToString(), new UTF8Encoding(true));
	}
}
