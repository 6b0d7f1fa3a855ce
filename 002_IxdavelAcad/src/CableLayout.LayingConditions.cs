/*
 * Keeps the drawn pipe outlines in step with a cable plan and turns each cable line's route pieces
 * into laying conditions for current-capacity lookups. SyncPipeSymbols matches existing symbols to
 * plan runs by span key, erases stale ones and draws missing ones as closed offset outlines.
 * Conditions feeds Ampacity and WireFor, and WireFor scales the looked-up current and resistances
 * by the number of parallel lines. IsFedFromSource and NoCalcReason walk the plan's lines from
 * board to board to decide whether a line can be calculated at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
	/// <summary>
	/// Brings the pipe symbols in line with the plan: one closed outline per pipe run, keyed by
	/// its route span. Symbols left without a run are erased, missing ones are drawn.
	/// </summary>
	public static int SyncPipeSymbols(Database db, Transaction tr, ProjectSettings s, KlPlan plan)
	{
		double mu = s.MetersPerUnit ?? 1.0;
		// Half the outline width in drawing units, so the finished symbol is 0.6 text heights
		// wide.
		double half = 0.3 * s.ToUnits(s.TextHeightM);
		var have = IndexLabelsByKey(db, tr);
		var want = new Dictionary<string, PipeRun>(StringComparer.Ordinal);
		foreach (PipeRun r in PipeRuns(plan).Concat(FloorRuns(plan)))
		{
			string key = FormatPipeRunSpan(tr, r, mu);
			// Runs with an empty key or 5 cm or less of length get no symbol, and for a repeated
			// key the first run wins.
			if (key.Length > 0 && r.LengthM > 0.05 && !want.ContainsKey(key))
				want[key] = r;
		}
		int count = 0;
		foreach (var kv in have.ToList())
		{
			// A pipe symbol whose key is still wanted is reused unless it is a side-zero polyline
			// with arcs; such a one is rekeyed under a handle-based key so the erase pass removes it
			// and a fresh outline is drawn.
			if (!want.ContainsKey(kv.Key) || tr.GetObject(kv.Value, OpenMode.ForRead) is not Polyline pl) continue;
			if (KlPlanEdits.Side(NzStore.Read(tr, pl)) != 0) continue;
			if (!Enumerable.Range(0, pl.NumberOfVertices).Any(i => pl.GetBulgeAt(i) != 0.0)) continue;
			have.Remove(kv.Key);
			have[StringTable.GetString10711() + HandleOf(kv.Value)] = kv.Value;
		}
		// A reused symbol whose stored floor marker disagrees with the run's Floor flag is also
		// moved under a handle-based key, so it is erased and redrawn with the right marker.
		foreach (var kv in have.ToList())
		{
			if (want.TryGetValue(kv.Key, out PipeRun run) == false) continue;
			if (tr.GetObject(kv.Value, OpenMode.ForRead) is not Polyline pl2) continue;
			var rec2 = NzStore.Read(tr, pl2);
			string recorded = rec2?.GetValueOrDefault("floor");
			// Parsed as (recorded == marker) == run.Floor, so the symbol is kept only when the
			// marker's presence matches the flag.
			if (recorded == StringTable.GetString13() == run.Floor) continue;
			have.Remove(kv.Key);
			have[StringTable.GetString10711() + HandleOf(kv.Value)] = kv.Value;
		}
		// The counter stays raised only for the erase pass, and the finally block lowers it again
		// even if an Erase throws.
		KlPlanEdits.ProgramErase++;
		try
		{
			foreach (var kv in have.Where(e => !want.ContainsKey(e.Key)))
			{
				tr.GetObject(kv.Value, OpenMode.ForWrite).Erase();
				count++;
			}
		}
		finally
		{
			KlPlanEdits.ProgramErase--;
		}
		// Erased entries stay in have, but their keys are not wanted, so this only checks whether
		// every wanted key already has a kept symbol; the return value then counts erasures only.
		if (want.Keys.All(have.ContainsKey)) return count;
		var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
		ObjectId layerId = Drawing.EnsureLayer(db, tr, StringTable.PipeLayer(), 5);
		foreach (var kv in want.Where(e => !have.ContainsKey(e.Key)))
		{
			PipeRun pipe = kv.Value;
			var route = (Polyline)tr.GetObject(pipe.Line.Id, OpenMode.ForRead);
			using (var path = new Polyline { Elevation = route.Elevation })
			{
				// Route metres become drawing units here, e.g. FromM 10 and ToM 25 with 0.5 m per
				// unit take the stretch from 20 to 50 units.
				foreach ((Point2d pt, double bulge) in StretchVerts(route, pipe.FromM / mu, pipe.ToM / mu))
					path.AddVertexAt(path.NumberOfVertices, pt, bulge, 0.0, 0.0);
				if (path.NumberOfVertices < 2) continue;
				using (Polyline left = KlOffsetJig.Offset(path, half))
				using (Polyline right = KlOffsetJig.Offset(path, -half))
				{
					if (left == null || right == null) continue;
					var outline = new Polyline { Closed = true, Elevation = route.Elevation, LayerId = layerId };
					// The left side goes forward with its own bulges, except that the last vertex
					// gets bulge 0 so the end cap to the right side is straight.
					for (int i = 0; i < left.NumberOfVertices; i++)
						outline.AddVertexAt(outline.NumberOfVertices, left.GetPoint2dAt(i), i < left.NumberOfVertices - 1 ? left.GetBulgeAt(i) : 0.0, 0.0, 0.0);
					// The right side is walked backwards, so each arc's bulge comes from the
					// previous vertex and is negated; vertex 0 gets 0 for the straight closing
					// cap.
					for (int i = right.NumberOfVertices - 1; i >= 0; i--)
						outline.AddVertexAt(outline.NumberOfVertices, right.GetPoint2dAt(i), i > 0 ? -right.GetBulgeAt(i - 1) : 0.0, 0.0, 0.0);
					space.AppendEntity(outline);
					tr.AddNewlyCreatedDBObject(outline, true);
					var rWrite = new Dictionary<string, string>
					{
						[StringTable.GetString191()] = kv.Key,
						[StringTable.PipeField()] = pipe.Choice.Pipe?.Key ?? string.Empty,
						[StringTable.SideVertexField()] = left.NumberOfVertices.ToString(Inv)
					};
					if (pipe.Floor) rWrite["floor"] = StringTable.GetString13();
					NzStore.Write(tr, outline, StringTable.PipeSymbolKind(), rWrite, pipe.Line.Id);
					// The returned count adds erased and newly drawn symbols together.
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The laying conditions of one line, one per route piece (split further by trench segments
	/// in earth). Empty when there is no cable mark or the line has no layout.
	/// </summary>
	public static List<LayingCondition> Conditions(KlPlan plan, KlLineRecord line, ProjectSettings s)
	{
		var list = new List<LayingCondition>();
		CableMark cable = Reference.Cable(line.Mark);
		if (cable == null || !plan.Layout.TryGetValue(line.Id, out LineLayout lay)) return list;
		foreach (LinePiece piece in lay.Pieces)
		{
			// The shared base request; the branches below add the fields that depend on the laying
			// kind.
			var req = new AmpacityRequest
			{
				Material = cable.Material,
				Xlpe = cable.Xlpe,
				Cores = line.Cores,
				SectionMm2 = line.Section,
				Doc = s.AmpacityDoc,
				Laying = piece.Laying.Kind,
				ReducedNeutral = line.NeutralSection(Reference) != null
			};
			string lay2 = LayingKinds.Title(piece.Laying.Kind);
			if (LayingKinds.InEarth(piece.Laying.Kind))
			{
				var sh = piece.Shared;
				if (sh != null)
				{
					double aPos = sh.TrenchAt(piece.FromM), bPos = sh.TrenchAt(piece.ToM);
					double jLo = Math.Min(aPos, bPos), jHi = Math.Max(aPos, bPos);
					// Route metres per trench metre: a piece over route 0-20 m that maps to trench
					// 5-15 m gives 2.0, and the 1e-9 floor avoids dividing by zero.
					double toTrench = (piece.ToM - piece.FromM) / Math.Max(1e-9, jHi - jLo);
					int slot = plan.SlotOf(HandleOf(sh.Trench.Id), HandleOf(line.Id));
					// Only segments of this trench and of this line's slot that overlap the piece
					// are taken, in trench order.
					var segs = plan.Segments.Where(d => d.TrenchId == HandleOf(sh.Trench.Id) && d.Slot == slot && d.ToM > jLo && d.FromM < jHi).OrderBy(d => d.FromM).ToList();
					// When the route runs against the trench direction, the segments are reversed
					// so they follow the route.
					if (aPos > bPos) segs.Reverse();
					double open = piece.FromM;
					foreach (TrenchSegment seg in segs)
					{
						// The overlap is clipped to the piece and scaled to route metres; a
						// segment over 10-30 m with the piece at 5-15 gives 5 trench m, which is
						// 10 route m at ratio 2.
						double len = (Math.Min(seg.ToM, jHi) - Math.Max(seg.FromM, jLo)) * toTrench;
						AmpacityRequest sreq = new AmpacityRequest { Material = req.Material, Xlpe = req.Xlpe, Cores = req.Cores, SectionMm2 = req.SectionMm2, Doc = req.Doc, Laying = req.Laying, ReducedNeutral = req.ReducedNeutral,
							NearbyCount = Math.Max(seg.CableCount, Math.Max(1, line.Parallel)), ClearMm = sh.Trench.Settings.ClearMm, Soil = sh.Trench.Settings.Soil };
						// The conditions are laid end to end from the piece start, each with its
						// own nearby-cable count.
						list.Add(new LayingCondition { FromM = open, ToM = open + len, Where = lay2 + StringTable.InTrenchText() + (seg.Section.Length > 0 ? seg.Section : TrenchShown(plan, sh.Trench)), Request = sreq });
						open += len;
					}
					// Segments replace the whole-piece condition; without any, the trench settings
					// apply to the whole piece below.
					if (segs.Count > 0) continue;
					req.NearbyCount = Math.Max(1, line.Parallel);
					req.ClearMm = sh.Trench.Settings.ClearMm;
					req.Soil = sh.Trench.Settings.Soil;
					lay2 += StringTable.InTrenchText() + TrenchShown(plan, sh.Trench);
				}
				else
				{
					// No trench schedule at all: the line's own will, applied to the whole of it.
					req.NearbyCount = Math.Max(1, line.Parallel);
					req.ClearMm = line.Own.ClearMm;
					req.Soil = line.Own.Soil;
					lay2 += StringTable.NoTrenchText();
				}
			}
			else if (piece.Laying.Kind == "bundle")
			{
				// The bundle size is never less than the line's own parallel count.
				req.BundleCount = Math.Max(piece.Laying.BundleCount, Math.Max(1, line.Parallel));
				req.SingleLayer = piece.Laying.SingleLayer;
			}
			else if (piece.Laying.Kind == "floor")
			{
				req.ManualA = piece.Laying.ManualA;
				req.FloorC = piece.Laying.FloorC;
			}
			else if (piece.Laying.Kind == "closed")
			{
				ClosedCrossing cross = ClosedCrossing.Parse(piece.Laying.Closed);
				// With no parsable crossing, the count falls back to 1 or to the parallel count.
				req.NearbyCount = Math.Max(cross?.Cables ?? 1, Math.Max(1, line.Parallel));
				if (cross != null) lay2 += ", in " + ClosedMethods.Short(cross.Method) + ")";
			}
			list.Add(new LayingCondition { FromM = piece.FromM, ToM = piece.ToM, Where = lay2, Request = req });
		}
		return list;
	}

	/// <summary>
	/// Allowable current for the line from its laying conditions. Null when the cable has no
	/// electrical data.
	/// </summary>
	public static LineAmpacity Ampacity(KlPlan plan, KlLineRecord line, ProjectSettings s)
	{
		CableMark cable = Reference.Cable(line.Mark);
		if (cable == null || !cable.HasElectrical || Reference.Ampacity is null) return null;
		// The cable mark is looked up again here, so a missing mark or missing tables give null
		// before any condition is built.
		return Reference.Ampacity.Line(Conditions(plan, line, s), Reference.Norms);
	}

	/// <summary>The cell without the route key prefix, cut at the tail marker.</summary>
	internal static string NormalizeKey(string cell, string routeKey)
	{
		// Skips the route key plus the separator (length + 1).
		string text = cell.StartsWith(routeKey + "|", StringComparison.Ordinal) ? cell.Substring(routeKey.Length + 1) : cell;
		int cut = text.IndexOf(StringTable.KeyTailMarker(), StringComparison.Ordinal);
		// A missing marker or a marker at position 0 leaves the text whole, so the result is never
		// cut down to empty by the marker.
		if (cut <= 0) return text;
		return text.Substring(0, cut);
	}

	/// <summary>
	/// Cable characteristics for the calculation headline. Null when the cable's electrical
	/// data is not available from the reference (the note says which one).
	/// </summary>
	public static Ixdavel.Core.Calc.WireData WireFor(KlPlan plan, KlLineRecord line, ProjectSettings s, out string note)
	{
		// Every return path leaves a note: the reason on a null result, or the allowance and its
		// basis on success.
		note = string.Empty;
		KlReference data = Reference;
		Ampacity1kV tables = data.Ampacity;
		CableMark mark = data.Cable(line.Mark);
		if (mark == null) { note = $"{line.Name}: mark \"{line.Mark}\", no data"; return null; }
		if (!mark.HasElectrical || tables == null) { note = $"{line.Name}: mark {mark.Mark} is not in the catalogue (table 2)"; return null; }
		if (tables.R20(mark.Material, line.Section) is not { } r20)
		{
			note = $"{line.Name}: section {line.Section} mm2 is not in the {mark.Material} resistance table";
			return null;
		}
		LineAmpacity cap = tables.Line(Conditions(plan, line, s), data.Norms);
		// The worst condition decides the current; without an allowed value it names the failing
		// stretch, where one is known, and gives up.
		if (cap.Worst?.AllowedA is not { } th)
		{
			note = $"{line.Name}: no allowable current ({cap.Worst?.NoData ?? "no basis"}" + (cap.WorstAt is { } w ? $", in {w.Where} {App.Num(w.FromM, StringTable.GetString342())}-{App.Num(w.ToM, StringTable.GetString342())} m" : string.Empty) + "), the allowance goes past the table - cable not calculated";
			return null;
		}
		int parallel = Math.Max(1, line.Parallel);
		var basis = new List<string> { cap.Worst.Basis };
		if (cap.Rule.Length > 0) basis.Add(cap.Rule);
		// Parallel lines multiply the current and divide every resistance and reactance, e.g. 2
		// lines at 100 A and 0.5 ohm/km give 200 A and 0.25 ohm/km.
		if (parallel > 1) basis.Add($"{parallel} parallel lines: current x{parallel}, resistance /{parallel}");
		string source = string.Join(" -> ", basis);
		note = $"{line.Name}: allowable {App.Num(th * parallel, "0.##")} A - {source}";
		double x = tables.ReactanceOhmPerKm;
		// This may be null, and R90 then stays null after the division.
		double? r90 = tables.RAt(mark.Material, line.Section, 90.0);
		var wire = new Ixdavel.Core.Calc.WireData
		{
			Section = line.Section,
			R20 = r20 / parallel,
			R90 = r90 / parallel,
			RDeltaU = tables.RDeltaU(mark.Material, line.Section) / parallel,
			X0TwoCore = x / parallel,
			X0FourCore = x / parallel,
			AllowableA = th * parallel,
			AllowableSource = source
		};
		if (line.NeutralSection(data) is { } n)
		{
			// A reduced neutral missing from the table fails the whole result and overwrites the
			// success note.
			if (tables.R20(mark.Material, n) is not { } rn20)
			{
				note = $"{line.Name}: neutral {n} mm2 is not in the {mark.Material} resistance table";
				return null;
			}
			wire.RNeutral20 = rn20 / parallel;
			wire.RNeutral90 = tables.RAt(mark.Material, n, 90.0) / parallel;
			// Only the text before the first colon of the source is appended.
			note += $"; neutral conductor {n} mm2 ({tables.ReducedNeutralSource.Split(':')[0]})";
		}
		return wire;
	}

	/// <summary>
	/// Whether the line is fed: it starts at a transformer, at a pole, at a board bound to a live
	/// pole, or at a board reached by another fed line.
	/// </summary>
	private static bool IsFedFromSource(Transaction tr, KlPlan plan, KlLineRecord line, HashSet<ObjectId> seen)
	{
		// Seen guards against loops of boards feeding each other; a line reached a second time
		// counts as not fed along that path.
		if (!seen.Add(line.Id)) return false;
		if (FeedChecks.Read(tr, line.StartId) is not null) return true;
		if (PoleEnd(tr, line.StartId) is not null) return true;
		VruRecord vru = DistributionBoard.Read(tr, line.StartId);
		if (vru == null) return false;
		if (!vru.PoleId.IsNull && !vru.PoleId.IsErased) return true;
		// Otherwise the board counts as fed if some other line ends at it and is itself fed,
		// followed recursively.
		return plan.Lines.Any(feed => feed.Id != line.Id && feed.EndId == vru.Id && IsFedFromSource(tr, plan, feed, seen));
	}

	/// <summary>Why the line is not calculated; empty when it is.</summary>
	public static string NoCalcReason(Transaction tr, KlPlan plan, KlLineRecord line)
	{
		if (line.HighVoltage(Reference)) return $"Not calculated: the voltage class {line.VoltageKv(Reference)} kV, the spec applies below 1 kV";
		if (line.StartId.IsNull) return "Not calculated: the \u201cFeeds\u201d column is empty";
		// A fresh set per call, so earlier searches do not hide lines.
		if (IsFedFromSource(tr, plan, line, []) == false) return "Not calculated: the route has no traced chain to the distribution board";
		// A pole at either end is enough, and the board and load checks below are skipped.
		if (PoleEnd(tr, line.EndId) is not null || PoleEnd(tr, line.StartId) is not null) return string.Empty;
		VruRecord end = DistributionBoard.Read(tr, line.EndId);
		if (end == null) return "Not calculated: the consumer end is outside the table";
		// A board end with no consumers still counts when another line starts from it.
		if (end.Consumers.Count == 0 && !plan.Lines.Any(o => o.StartId == end.Id)) return "Not calculated: no load behind the end";
		return string.Empty;
	}

	private static string VruTitle(VruRecord v) => DistributionBoard.Title(v);

	internal static List<KlLineRecord> FindConnectedLines(Transaction tr, KlPlan plan, KlLineRecord line)
	{
		// Only lines that start at a distribution board are returned; a line starting elsewhere
		// gets an empty list.
		return plan.Lines.Where(l => l.Id != line.Id && l.StartId == line.StartId && DistributionBoard.Read(tr, l.StartId) != null).ToList();
	}

	/// <summary>
	/// When several lines end at the board, the first by natural name order is taken; null when
	/// none does.
	/// </summary>
	private static KlLineRecord FirstLineAtVru(KlPlan plan, ObjectId vruId) => plan.Lines.Where(l => l.EndId == vruId).OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).FirstOrDefault();
}
