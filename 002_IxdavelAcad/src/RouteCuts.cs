/*
 * Finds route polylines that an edit has shortened and either splits them into a shortened front
 * line plus a remainder lying along the earlier shape, or restores the earlier shape. Handle runs
 * everything in one transaction. It first stamps unstamped lines and pairs copy lines with the
 * line their stored handle names. It then pairs the remaining shortened lines with an untagged
 * polyline of the same layer, and passes each pair to MergeLine. The earlier shape is the vertex
 * text stored under Keys.RouteCutA, which GetVerts(tr, id) parses and MergeLine rewrites after a
 * split.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad;

/// <summary>
/// «Лишні кути» (§6.3.3): лінію, скорочену правкою, складають із залишком, що лежить уздовж її
/// попередньої форми (після діалогу), або повертають до попередньої форми.
/// </summary>
public static class RouteCuts
{
	static readonly string[] LineKeys = { Keys.Conductors, Keys.WirelessLines, Keys.Cable, Keys.SpliceBoxes, Keys.IpTerminals, Keys.RepeatedTap, Keys.RepeatedWires, Keys.Cutouts, Keys.IsolatorsKey };

	/// <summary>
	/// Returns the third item of RouteEditPlanner.Project's result, which is used below to order
	/// poles along the old shape and to compare them with the boundary.
	/// </summary>
	static double Dist(List<Pt> r, Pt p)
	{
		var proj = default((int, double, double));
		RouteEditPlanner.Project(r, p, out proj);
		return proj.Item3;
	}

	/// <summary>
	/// Знаходить скорочені лінії з залишком і складає їх або повертає; true — якщо щось змінено.
	/// </summary>
	public static bool Handle(Database db, ProjectSettings s, Func<string, bool>? ask, Action<string>? warn)
	{
		// Without a meters-per-unit scale nothing is examined and false is returned.
		if (s.MetersPerUnit is not double mpu) return false;
		bool changed = false;
		// Disposing an uncommitted transaction aborts it, so an exception before Commit discards
		// every change of the pass.
		using var tr = db.TransactionManager.StartTransaction();
		// Допуск злиття — 20 см у реальних метрах.
		double tol = s.ToUnits(0.2);
		var lines = Drawing.AllRoutes(db, tr);
		// Pairs are only collected during both scans and merged afterwards, so the scans never see
		// half-edited lines.
		var passes = new List<(ObjectId A, ObjectId B, List<Pt> Old)>();
		// Ids already in a pair; they keep a line from joining a second pair and exclude it from
		// the second scan.
		var fix = new HashSet<ObjectId>();
		foreach (ObjectId lid in lines)
		{
			var pl = (Polyline)tr.GetObject(lid, OpenMode.ForRead);
			var dict = NzStore.Read(tr, pl);
			var aStr = dict.GetValueOrDefault(Keys.Own) ?? StringTable.GetString30();
			// A line with an empty owner text has never been stamped, so it gets its own handle
			// and is not examined further this pass.
			if (aStr.Length == 0)
			{
				StampHandle(tr, pl);
				changed = true;
				continue;
			}
			if (aStr != pl.Handle.ToString())
			{ // лінія-копія: збережений дескриптор вказує передню лінію
				var aId = ResolveHandle(db, aStr);
				List<Pt>? oldA;
				// A copy pairs only if its front line is a current route, not yet paired, has a
				// stored shape of at least two vertices, is shorter than that shape by more than
				// tol, and the copy lies along it; otherwise the copy loses its inherited data.
				if (!aId.IsNull && lines.Contains(aId) && !fix.Contains(aId)
					&& (oldA = GetVerts(tr, aId)) is { Count: >= 2 }
					&& IsShorter(tr, aId, oldA, tol) && RouteCut.Along(oldA, GetVerts(pl), tol) is not null)
				{ passes.Add((aId, lid, oldA)); fix.Add(aId); fix.Add(lid); }
				else { StripRouteCut(db, pl, tr, s); warn?.Invoke("До §6.3.3: кут без валідної передньої лінії — повернено."); changed = true; }
			}
		}
		// Second scan: shortened lines not yet paired look in their owner block for a remainder.
		foreach (ObjectId lid in lines)
		{
			if (fix.Contains(lid)) continue;
			var old = GetVerts(tr, lid);
			if (old is not { Count: >= 2 } || !IsShorter(tr, lid, old, tol) || RouteCut.Along(old, GetVerts((Polyline)tr.GetObject(lid, OpenMode.ForRead)), tol) is null) continue;
			var lpl = (Polyline)tr.GetObject(lid, OpenMode.ForRead);
			foreach (ObjectId wid in (BlockTableRecord)tr.GetObject(lpl.OwnerId, OpenMode.ForRead))
			{
				// Candidates are other polylines with DXF name Keys.LwPolyline that are not
				// already paired.
				if (wid == lid || wid.ObjectClass.DxfName != Keys.LwPolyline || fix.Contains(wid)) continue;
				var wpl = (Polyline)tr.GetObject(wid, OpenMode.ForRead);
				// The remainder must share the layer and have no kind recorded by NzStore.
				if (wpl.LayerId != lpl.LayerId || NzStore.Kind(tr, wpl) is not null) continue;
				// The first candidate that lies along the old shape wins.
				if (RouteCut.Along(old, GetVerts(wpl), tol) is not null)
				{ passes.Add((lid, wid, old)); fix.Add(lid); fix.Add(wid); break; }
			}
		}
		foreach (var (a, b, old) in passes)
		{
			// Changed is set even when MergeLine only reverts, because a revert also edits the
			// drawing.
			MergeLine(db, tr, s, a, b, old, tol, ask, warn); changed = true;
		}
		tr.Commit();
		return changed;
	}

	static void MergeLine(Database db, Transaction tr, ProjectSettings s, ObjectId aId, ObjectId b, List<Pt> old, double tol, Func<string, bool>? ask, Action<string>? warn)
	{
		var aPl = (Polyline)tr.GetObject(aId, OpenMode.ForWrite);
		var bPl = (Polyline)tr.GetObject(b, OpenMode.ForWrite);
		var info = Drawing.ReadRoute(tr, aId, s);
		var po = Drawing.ReadPoles(db, tr, null).Where(p => p.RouteId == aId).ToList();
		var at = po.Select(p => p.Synced is Point3d q ? new Pt(q.X, q.Y) : new Pt(p.Position.X, p.Position.Y)).ToList();
		// Pole positions prefer the synced point over the block position; Analyze uses them with
		// both current shapes.
		var plan = RouteCut.Analyze(old, GetVerts(aPl), GetVerts(bPl), at, tol);
		string head = "До §6.3.3: лінію «" + RouteName(info) + "» ";
		// OnlyRevert carries a reason text; the front line gets its old shape back and the
		// remainder is erased.
		if (plan.OnlyRevert is not null)
		{
			RevertLine(tr, aPl, bPl, old);
			warn?.Invoke(head + "повернено — " + plan.OnlyRevert + ".");
			return;
		}
		var poA = po[plan.EdgeBefore];
		var poC = po[plan.EdgeAfter];
		// With no ask callback the split proceeds unasked; a refusal reverts like OnlyRevert.
		if (ask is not null && !ask(head + "поновлює кут — зістуліть залишок за стовпом №" + poA.Number + " з новою ліннією, що веде до №" + poC.Number + "? Стовп №" + poC.Number + " почне нову секцію."))
		{
			RevertLine(tr, aPl, bPl, old);
			warn?.Invoke(head + "відхилено — залишено як було.");
			return;
		}
		// Секція нового кута — остання записана секція стовпів перед ним; без неї — секція лінії.
		int sec = info.Section;
		foreach (var (q, dq) in po.Select((x, i) => (x, Dist(old, at[i]))).OrderBy(x => x.Item2))
		{
			if (dq >= Dist(old, at[plan.EdgeAfter]) - tol) break;
			if (q.SectionAfter is int t) sec = t;
		}
		sec = po[plan.EdgeAfter].SectionAfter ?? sec;
		SetVerts(aPl, plan.First);
		SetVerts(bPl, plan.Second);
		// The remainder takes the front line's layer and has its style reset to match.
		bPl.LayerId = aPl.LayerId;
		Commands.ResetEntityStyle(db, bPl);
		var aDict = NzStore.Read(tr, aPl);
		aDict.Remove(Keys.WireArea); aDict.Remove(Keys.WireTurn);
		// Rewriting RouteCutA with the new vertices makes the next Handle measure against this
		// shape, so the line is not seen as shortened again.
		aDict[Keys.RouteCutA] = Drawing.VertsText(aPl); aDict[Keys.Own] = aPl.Handle.ToString();
		NzStore.Write(tr, aPl, StringTable.Text1033(), aDict, NzStore.ReadLink(tr, aPl));
		var bDict = new Dictionary<string, string>(aDict, StringComparer.Ordinal);
		// Line keys, exact or suffixed after StringTable.GetString203(), are dropped so the
		// remainder does not inherit the front line's data.
		foreach (var key in bDict.Keys.ToList()) if (LineKeys.Any(k => key == k || key.EndsWith(StringTable.GetString203() + k, StringComparison.Ordinal))) bDict.Remove(key);
		bDict[StringTable.Text849()] = sec.ToString(CultureInfo.InvariantCulture);
		bDict[Keys.RouteCutA] = Drawing.VertsText(bPl); bDict[Keys.Own] = bPl.Handle.ToString();
		NzStore.Write(tr, bPl, StringTable.Text1033(), bDict, ObjectId.Null);
		// Стовпи за новим кутом переходять до другої лінії; крайові стовпи втрачають секцію й можуть змінити опору.
		var boundary = Dist(old, at[plan.EdgeAfter]) - tol;
		var notes = new List<string>();
		for (int i = 0; i < po.Count; i++)
		{
			var p = po[i];
			bool behind = Dist(old, at[i]) >= boundary, edge = i == plan.EdgeBefore || i == plan.EdgeAfter;
			if (!(behind || edge)) continue;
			if (behind) p.RouteId = b;
			if (edge) p.SectionAfter = null;
			// An unlocked edge pole whose support has a post-group equivalent with the same
			// circuits and post code is swapped to it and noted; other affected poles are only
			// written back.
			if (edge && !p.MarkLocked && App.Reference.Supports.TryGetValue(p.Mark, out var spt) && spt.TypeCode != Keys.PostGroupCode && spt.Extra is null
				&& App.Reference.FindSupport(Keys.PostGroupCode, spt.Circuits, spt.PostCode) is { } po2)
			{ notes.Add("№" + p.Number + " " + p.Mark + "→" + po2.Mark); p.Mark = po2.Mark; Drawing.UpdatePole(db, tr, p, s); }
			else Drawing.WritePole(tr, (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite), p);
		}
		// Widths are reapplied to both lines after poles moved between them.
		Drawing.ApplyWidths(db, tr, aId, s);
		Drawing.ApplyWidths(db, tr, b, s);
		warn?.Invoke(head + "поновлено (" + RouteName(info) + ") — новий кут за стовпом №" + poA.Number + ", стовп №" + poC.Number + " починає нову секцію." + (notes.Count > 0 ? " Опори: " + string.Join(", ", notes) + StringTable.GetString203() : StringTable.GetString30()) + " Перевірте дроти.");
	}

	private static string RouteName(in RouteInfo info) => info.LineName.Length > 0 ? "«" + info.LineNames : "<без назви>";

	static void RevertLine(Transaction tr, Polyline a, Polyline b, List<Pt> old)
	{
		SetVerts(a, old);
		b.Erase();
	}

	/// <summary>
	/// Strips inherited line data from a copy and makes it its own owner, so later passes treat it
	/// as an independent line with no link.
	/// </summary>
	static void StripRouteCut(Database db, Polyline pl, Transaction tr, ProjectSettings s)
	{
		// The polyline arrives opened for read.
		pl.UpgradeOpen();
		var dict = NzStore.Read(tr, pl);
		dict.Remove(Keys.WireArea); dict.Remove(Keys.WireTurn);
		foreach (var key in dict.Keys.ToList()) if (LineKeys.Any(k => key == k || key.EndsWith(StringTable.GetString203() + k, StringComparison.Ordinal))) dict.Remove(key);
		dict[Keys.RouteCutA] = Drawing.VertsText(pl); dict[Keys.Own] = pl.Handle.ToString();
		NzStore.Write(tr, pl, StringTable.Text1033(), dict, ObjectId.Null);
	}

	static void StampHandle(Transaction tr, Polyline pl)
	{
		pl.UpgradeOpen();
		Drawing.UpdateRouteData(tr, pl, d => d[Keys.Own] = pl.Handle.ToString());
	}

	static List<Pt> GetVerts(Polyline p)
	{
		var r = new List<Pt>();
		for (int i = 0; i < p.NumberOfVertices; i++) { var q = p.GetPoint2dAt(i); r.Add(new Pt(q.X, q.Y)); }
		return r;
	}

	/// <summary>
	/// Parses "x,y;x,y" invariant-culture text; malformed parts are skipped, and a missing or empty
	/// value gives null.
	/// </summary>
	static List<Pt>? GetVerts(Transaction tr, ObjectId id)
	{
		var v = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead))?.GetValueOrDefault(Keys.RouteCutA);
		if (string.IsNullOrEmpty(v)) return null;
		var r = new List<Pt>();
		foreach (var part in v!.Split(';'))
		{
			var xy = part.Split(',');
			if (xy.Length == 2 && double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
				r.Add(new Pt(x, y));
		}
		return r;
	}

	/// <summary>
	/// Example: five vertices and three targets removes two trailing ones and overwrites three;
	/// extra targets are appended. Every bulge becomes 0, so segments are straight.
	/// </summary>
	static void SetVerts(Polyline p, IReadOnlyList<Pt> v)
	{
		while (p.NumberOfVertices > v.Count) p.RemoveVertexAt(p.NumberOfVertices - 1);
		for (int i = 0; i < v.Count; i++)
		{
			var q = new Point2d(v[i].X, v[i].Y);
			if (i < p.NumberOfVertices) { p.SetPointAt(i, q); p.SetBulgeAt(i, 0); }
			else p.AddVertexAt(i, q, 0, 0, 0);
		}
	}

	/// <summary>Чи лінія зараз коротша за збережену форму більше ніж на допуск.</summary>
	static bool IsShorter(Transaction tr, ObjectId id, List<Pt> old, double tol) => RouteCut.Length(GetVerts((Polyline)tr.GetObject(id, OpenMode.ForRead))) < RouteCut.Length(old) - tol;

	/// <summary>Об'єкт за шістнадцятковим дескриптором; ObjectId.Null, якщо його нема або він стертий.</summary>
	static ObjectId ResolveHandle(Database db, string s)
		=> !long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h)
			|| !db.TryGetObjectId(new Handle(h), out var id) || id.IsErased
			? ObjectId.Null : id;
}
