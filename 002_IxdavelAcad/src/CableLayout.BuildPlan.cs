/*
 * Builds the cable-laying plan for a drawing. Each cable-line polyline is measured in meters and
 * its laying marks are resolved into spans. The line is matched against the drawn trench polylines
 * that list it as a member, giving shared spans, and is then cut into pieces at every span
 * boundary. No-tape, deeper-laying and crossing zones are collected in line meters and mapped
 * through those pieces into trench meters. They feed one TrenchInput per drawn trench and one per
 * line for earth pieces outside trenches, before the pipe, layout, segment and numbering stages
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
		static KlPlan BuildPlan(Database db, Transaction tr, ProjectSettings ps)
		{
			var plan = new KlPlan
			{
				Lines = AllLines(db, tr),
				Trenches = AllTrenches(db, tr, ps),
				Db = db,
				Compaction = ps.PipeCompaction,
			};
			// Read once, so every stage below uses the same norms and crossing variants.
			var reference = Reference;
			// A missing setting means drawing units are meters; with 0.001, a 1200-unit polyline
			// becomes 1.2 m.
			double mpu = ps.MetersPerUnit ?? 1.0;

			foreach (var line in plan.Lines)
			{
				var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
				// LengthM comes from the polyline's own length, while Points are route points;
				// lenScale below reconciles the two measures.
				var lay = new LineLayout { Line = line, LengthM = pl.Length * mpu };
				lay.Points.AddRange(ToRoutePoints(pl, mpu));

				// Closed marks become ordered meter intervals, because a mark may be drawn against
				// the line's direction. They never become laying spans; they only suppress shared
				// spans in AddSharedSpan.
				var closedRanges = line.Laying.Where(mk => mk.Kind == Ixdavel.Core.Kl.LayingKinds.Closed)
					.Select(mk => (Math.Min(DistAt(pl, mk.Start), DistAt(pl, mk.End)) * mpu, Math.Max(DistAt(pl, mk.Start), DistAt(pl, mk.End)) * mpu)).ToList();

				// All other marks are ordered the same way and resolved over the whole line
				// length.
				lay.Laying = Ixdavel.Core.Kl.LayingSpan.Resolve(lay.LengthM, line.Laying.Where(mk => mk.Kind != Ixdavel.Core.Kl.LayingKinds.Closed)
					.Select(mk => new Ixdavel.Core.Kl.LayingSpan
					{
						FromM = Math.Min(DistAt(pl, mk.Start), DistAt(pl, mk.End)) * mpu,
						ToM = Math.Max(DistAt(pl, mk.Start), DistAt(pl, mk.End)) * mpu,
						Kind = mk.Kind
					}));

				double routeLen = Ixdavel.Core.Kl.RouteGeometry.Length(lay.Points);
				// Converts distances along the route points into line meters, e.g. LengthM 101
				// over a route length of 100 gives 1.01. A zero route length falls back to 1 so
				// nothing is divided by zero.
				double lenScale = routeLen > 0 ? lay.LengthM / routeLen : 1;
				foreach (var tIds in plan.Trenches.Where(t => t.Members.Contains(line.Id)))
				{
					var bt = (Polyline)tr.GetObject(tIds.Id, OpenMode.ForRead);
					// A trench with fewer than two vertices, or with zero route length, has no
					// axis to follow and is skipped.
					if (bt.NumberOfVertices < 2)
						continue;
					var tPts = ToRoutePoints(bt, mpu);
					double tLen = Ixdavel.Core.Kl.RouteGeometry.Length(tPts);
					if (tLen <= 0)
						continue;
					// Converts trench route distances into the trench's stated LengthM, which is
					// what every TrenchFromM/TrenchToM below is measured in.
					double mScale = tIds.LengthM / tLen;
					var nears = Ixdavel.Core.Kl.RouteGeometry.RunsNear(tPts, lay.Points, AxisTolM, 0.5, 0.25);
					if (nears.Count == 0)
					{
						// No run lies on the axis, so the trench is placed on the line by
						// projecting its two end vertices.
						double fromMp = DistAt(pl, bt.GetPoint2dAt(0)) * mpu,
							toMp = DistAt(pl, bt.GetPoint2dAt(bt.NumberOfVertices - 1)) * mpu;
						// When both ends project within SnapMergeM of each other, the trench
						// crosses the line rather than running along it, so it only produces a
						// warning.
						if (Math.Abs(toMp - fromMp) < SnapMergeM)
							plan.Warnings.Add(StringTable.TY() + TrenchMemberText(plan, tIds) + StringTable.CRG() + line.Name + StringTable.CRg());
						else
						{
							// The whole trench is shared between the projected ends. Trench meters
							// run backwards when the trench is drawn against the line: fromMp 40,
							// toMp 10 gives FromM 10, ToM 40, TrenchFromM LengthM and TrenchToM 0.
							AddSharedSpan(new SharedSpan
							{
								Trench = tIds,
								FromM = Math.Min(fromMp, toMp),
								ToM = Math.Max(fromMp, toMp),
								TrenchFromM = fromMp <= toMp ? 0 : tIds.LengthM,
								TrenchToM = fromMp <= toMp ? tIds.LengthM : 0,
							});

							// The trench does not follow the line: find its largest distance from the line.
							double worstD = 0, worstFt = 0, tLenM = bt.Length;
							// 21 samples, both trench ends included, spaced one twentieth of the
							// polyline length apart; worstFt is the trench distance of the worst
							// one.
							const int nSamples = 20;
							for (int ik = 0; ik <= nSamples && tLenM > 0; ik++)
							{
								double at = tLenM * ik / nSamples;
								var p = bt.GetPointAtDist(at);
								double dev = Ixdavel.Core.Kl.RouteGeometry.Closest(lay.Points, p.X * mpu, p.Y * mpu).Item1;
								if (dev > worstD)
								{
									worstD = dev;
									worstFt = at * mpu;
								}
							}
							// A largest deviation above 2 m is recorded as off-axis and reported.
							if (worstD > 2)
								plan.OffAxis.Add((tIds.Id, line.Name, worstD));
							if (worstD > 2)
							{
								plan.Warnings.Add(StringTable.Ta() + line.Name + StringTable.CRH() + TrenchMemberText(plan, tIds) + StringTable.aBq() + App.Num(worstD, StringTable.qB()) + StringTable.tD() + App.Num(worstFt, StringTable.GetString342()) + StringTable.CRh());
							}
						}

						continue;
					}
					// Exact points on the trench: its ends and the line vertices lying on its axis.
					var exact = new List<double> { 0, tLen };
					foreach (var mpnt in lay.Points)
					{
						var closestp = Ixdavel.Core.Kl.RouteGeometry.Closest(tPts, mpnt.X, mpnt.Y);
						double overD = closestp.Item1;
						double overM = closestp.Item2;
						if (overD <= AxisTolM)
							exact.Add(overM);
					}
					foreach (var run in nears)
					{
						// A start snaps to the smallest exact point within AxisTolM and an end to
						// the largest one; with no exact point in reach, the run end stays as
						// measured.
						double fromM = ResolveSnap(run.FromM, false),
							toM = ResolveSnap(run.ToM, true);
						// Runs shorter than 5 cm on the trench, or projecting onto less than 5 cm
						// of the line, are dropped.
						if (toM - fromM < 0.05)
							continue;
						var a = Ixdavel.Core.Kl.RouteGeometry.PointAt(tPts, fromM);
						var b = Ixdavel.Core.Kl.RouteGeometry.PointAt(tPts, toM);
						// Both run ends are projected back onto the line and scaled into line
						// meters.
						double onLayStart = Ixdavel.Core.Kl.RouteGeometry.Closest(lay.Points, a.X, a.Y).Item2 * lenScale,
							onLayEnd = Ixdavel.Core.Kl.RouteGeometry.Closest(lay.Points, b.X, b.Y).Item2 * lenScale;
						if (Math.Abs(onLayEnd - onLayStart) < 0.05)
							continue;
						double lo = Math.Min(onLayStart, onLayEnd), hi = Math.Max(onLayStart, onLayEnd);
						// Ends within 1 m of the line's start or end are pulled onto it, so no
						// sliver piece is left at either end.
						if (lo < 1)
							lo = 0;
						if (lay.LengthM - hi < 1)
							hi = lay.LengthM;
						// When the line runs opposite to the trench, the trench meters are swapped
						// so that TrenchFromM always belongs to FromM.
						AddSharedSpan(onLayStart <= onLayEnd
							? new SharedSpan { Trench = tIds, FromM = lo, ToM = hi, TrenchFromM = fromM * mScale, TrenchToM = toM * mScale, OnAxis = true }
							: new SharedSpan { Trench = tIds, FromM = lo, ToM = hi, TrenchFromM = toM * mScale, TrenchToM = fromM * mScale, OnAxis = true });
					}
					// A gap can only lie between two axis runs.
					if (nears.Count <= 1)
						continue;
					// Wider runs at 2 m tolerance are matched against the axis runs they overlap.
					// A gap of 1 m or more between consecutive axis runs inside one wide run means
					// the line leaves the axis there but stays near the trench; it is recorded
					// with the wide run's MaxGapM.
					foreach (var near in Ixdavel.Core.Kl.RouteGeometry.RunsNear(tPts, lay.Points, 2, 0.5, 0.25))
					{
						var clonests = nears.Where(n => n.FromM < near.ToM && near.FromM < n.ToM)
							.OrderBy(rn => rn.FromM)
							.ToList();
						for (int ti = 1; ti < clonests.Count; ti++)
						{
							if (clonests[ti].FromM - clonests[ti - 1].ToM < 1)
								continue;
							plan.OffAxis.Add((tIds.Id, line.Name, near.MaxGapM));
							plan.Warnings.Add(StringTable.Ta() + line.Name + StringTable.CRe() + App.Num(clonests[ti - 1].ToM * mScale, StringTable.GetString342()) + StringTable.td() + App.Num(clonests[ti].FromM * mScale, StringTable.GetString342()) + StringTable.baN() + TrenchMemberText(plan, tIds) + StringTable.CRF() + App.Num(near.MaxGapM, StringTable.qB()) + StringTable.CRf());
						}
					}

					double ResolveSnap(double m, bool isEnd)
					{
						double snapped = m;
						bool found = false;
						foreach (double e in exact)
						{
							if (Math.Abs(e - m) > AxisTolM)
								continue;
							if (!found || (isEnd ? e > snapped : e < snapped))
								snapped = e;
							found = true;
						}
						return snapped;
					}
				}

				// Trenches of the line that the line does not run along.
				foreach (var tIds in plan.Trenches.Where(t => t.Members.Contains(line.Id)))
				{
					// A member trench with no shared span on this line, for example one suppressed
					// by a closed range or only warned about, is recorded as unused; this decides
					// Needed at the end.
					if (!lay.Shared.Any(x => x.Trench == tIds))
						plan.Unused.Add((line.Id, tIds.Id));
				}

				// Marks: line start, line end and every vertex, measured along the line.
				var marks = new List<double> { 0, lay.LengthM };
				var cum = new List<double>();
				double acm = 0;
				for (int i = 1; i < lay.Points.Count; i++)
				{
					double dx = lay.Points[i].X - lay.Points[i - 1].X;
					double dy = lay.Points[i].Y - lay.Points[i - 1].Y;
					acm += Math.Sqrt(dx * dx + dy * dy);
					cum.Add(acm);
				}

				// Same scaling as lenScale, applied to the cumulative vertex distances.
				double lsc = acm > 0 ? lay.LengthM / acm : 1;
				marks.AddRange(cum.Select(c => c * lsc));
				// The sorted set removes exact duplicates. Laying boundaries are snapped to nearby
				// marks, but shared-span boundaries are kept as computed.
				var knots = new SortedSet<double>() { 0, lay.LengthM };
				foreach (var iv in lay.Laying)
				{
					knots.Add(SnapToMark(iv.FromM));
					knots.Add(SnapToMark(iv.ToM));
				}
				foreach (var iv in lay.Shared)
				{
					knots.Add(iv.FromM);
					knots.Add(iv.ToM);
				}
				var kns = knots.ToList();
				for (int i = 0; i < kns.Count - 1; i++)
				{
					double mid = (kns[i] + kns[i + 1]) / 2;
					// Knots less than 5 mm apart produce no piece.
					if (kns[i + 1] - kns[i] < 0.005)
						continue;
					// Each piece takes the laying span holding its midpoint, or a fresh span with
					// a default kind if none does. It is shared only when that laying is in earth;
					// overlapping shared spans resolve to the first one added.
					var span = lay.Laying.FirstOrDefault(sp => sp.FromM <= mid && mid < sp.ToM) ?? new Ixdavel.Core.Kl.LayingSpan { FromM = kns[i], ToM = kns[i + 1] };
					var sh = Ixdavel.Core.Kl.LayingKinds.InEarth(span.Kind) ? lay.Shared.FirstOrDefault(x => x.FromM <= mid && mid < x.ToM) : null;
					lay.Pieces.Add(new LinePiece { FromM = kns[i], ToM = kns[i + 1], Laying = span, Shared = sh, Layout = lay });
				}

				// A short piece in earth between pieces not in earth takes the laying of its neighbour.
				for (int i = 0; i < lay.Pieces.Count; i++)
				{
					var pc = lay.Pieces[i];
					// Only unshared earth pieces shorter than 1 m between two non-earth neighbours
					// are changed. For pipe 0–10, earth 10–10.4 and pipe 10.4–20, the middle piece
					// takes the laying of the previous piece, or of the next piece when it is the
					// first.
					if (pc.Shared != null || !Ixdavel.Core.Kl.LayingKinds.InEarth(pc.Laying.Kind) || pc.Length >= 1)
						continue;
					var lf = i > 0 ? lay.Pieces[i - 1] : null;
					var lt = i + 1 < lay.Pieces.Count ? lay.Pieces[i + 1] : null;
					if (lf != null && Ixdavel.Core.Kl.LayingKinds.InEarth(lf.Laying.Kind) || lt != null && Ixdavel.Core.Kl.LayingKinds.InEarth(lt.Laying.Kind))
						continue;
					var mg = lf ?? lt;
					if (mg != null)
						pc.Laying = mg.Laying;
				}

				// Every later stage reads the layouts from here, keyed by line id.
				plan.Layout[line.Id] = lay;

				// A shared span is dropped only if it lies wholly inside one closed range; a
				// partial overlap keeps it.
				void AddSharedSpan(SharedSpan shared)
				{
					if (closedRanges.Any(r => r.Item1 <= shared.FromM && shared.ToM <= r.Item2))
						return;
					lay.Shared.Add(shared);
				}

				// Returns the first mark in list order within SnapMergeM: start, end, then the
				// vertices.
				double SnapToMark(double m)
				{
					foreach (double mark in marks)
					{
						if (Math.Abs(mark - m) < SnapMergeM)
							return mark;
					}
					return m;
				}
			}

			// Crossings over each line and the no-tape zones around them.
			var zones = new List<(string, double, double, string)>();
			var norms = reference.Norms;
			// All crossings are read once and reused for deeper laying and for the handle lookup.
			var allx = CrossingMarks.All(db, tr);
			foreach (var lay in plan.Layout.Values)
			{
				var lin = lay.Line;
				var pl = (Polyline)tr.GetObject(lin.Id, OpenMode.ForRead);
				foreach (var x in allx.Where(x => x.BoundAbove(lin)))
				{
					double xM = DistAt(pl, new Point2d(x.Position.X, x.Position.Y)) * mpu;
					plan.Crossings.Add((lin.Id, xM, x));
					// A crossing at 50 m with a 3 m norm gives a zone from 47 to 53 m. Ranges that
					// pass the line ends are clipped by TrenchRanges.
					if (norms.TapeForbiddenAroundCrossingsM > 0 && !ps.TapeEverywhere)
						AddZones(lay, xM - norms.TapeForbiddenAroundCrossingsM, xM + norms.TapeForbiddenAroundCrossingsM, StringTable.BOZ() + x.Number.ToString(Inv));
				}
			}

			// Must run before JointsOf below, which reads the placed joints. Unlike crossing
			// zones, joint and switchgear zones are not skipped when TapeEverywhere is set.
			PlaceJoints(plan, reference, null);
			foreach (var lay in plan.Layout.Values)
			{
				var lin = lay.Line;
				if (norms.TapeForbiddenAroundJointsM > 0)
				{
					foreach (var jnt in JointsOf(plan, lin))
						AddZones(lay, jnt.AtM - norms.TapeForbiddenAroundJointsM, jnt.AtM + norms.TapeForbiddenAroundJointsM, StringTable.CPS());
				}
				if (norms.TapeForbiddenNearSwitchgearM > 0)
				{
					// A non-empty terminal text at the start gives a zone from 0 to the norm
					// distance; the end is mirrored from LengthM.
					string distro = TerminalText(tr, lin.StartId, StringTable.GetString30());
					if (distro != null && distro.Length > 0)
						AddZones(lay, 0, norms.TapeForbiddenNearSwitchgearM, StringTable.CRI() + distro);
					string distro2 = TerminalText(tr, lin.EndId, StringTable.GetString30());
					if (distro2 != null && distro2.Length > 0)
						AddZones(lay, lay.LengthM - norms.TapeForbiddenNearSwitchgearM, lay.LengthM, StringTable.CRI() + distro2);
				}
			}

			// Deeper laying under crossings that require it and along streets.
			var deep = new List<(string, double, double, int, string)>();
			foreach (var lay in plan.Layout.Values)
			{
				var lin = lay.Line;
				var pl = (Polyline)tr.GetObject(lin.Id, OpenMode.ForRead);
				foreach (var x in allx.Where(x => x.BoundAbove(lin)))
				{
					// A crossing is skipped when there is no variant table, the key is unknown, or
					// the variant has no minimum depth.
					var variant = reference.Crossings?.Find(x.VariantKey);
					if (variant is not null && variant.MinDepthMm > 0)
					{
						string title = StringTable.BOZ() + x.Number.ToString(Inv) + StringTable.mW() + Regex.Replace(variant.MinDepthSource, StringTable.CRi(), StringTable.GetString30());
						// A laying mark matching the crossing gives the exact span; otherwise a
						// width around the crossing point is used.
						var mark = lin.Laying.FirstOrDefault(x.On);
						if (mark is not null)
						{ // marked crossing: the span between both points
							double pp1 = DistAt(pl, mark.Start) * mpu, pp2 = DistAt(pl, mark.End) * mpu;
							AddDeepZones(lay, Math.Min(pp1, pp2), Math.Max(pp1, pp2), variant.MinDepthMm, title);
						}
						else
						{
							// unmarked crossing: pipe length or width around the crossing point
							double xM = DistAt(pl, new Point2d(x.Position.X, x.Position.Y)) * mpu;
							// At least 1 m each side: half the pipe length if it is positive, else
							// half the crossing width plus EachSideM. Width 6 with EachSideM 1
							// gives 4 m, so xM−4 to xM+4.
							double halfM = Math.Max(1, variant.PipeLengthM(x.WidthM) > 0 ? variant.PipeLengthM(x.WidthM) / 2
								: x.WidthM / 2 + variant.EachSideM);
							AddDeepZones(lay, xM - halfM, xM + halfM, variant.MinDepthMm, title);
						}
					}
				}

				if (norms.StreetDepthM > 0)
				{
					foreach (var isStreetSpan in lin.Laying.Where(mk => mk.Street))
					{
						double sa = DistAt(pl, isStreetSpan.Start) * mpu, sb = DistAt(pl, isStreetSpan.End) * mpu;
						// The street depth norm is given in meters and becomes whole millimeters,
						// e.g. 1.2 gives 1200.
						AddDeepZones(lay, Math.Min(sa, sb), Math.Max(sa, sb), (int)Math.Round(norms.StreetDepthM * 1000), StringTable.CRJ());
					}
				}
			}

			// Crossings written on the laying marks, mapped onto the trenches.
			var cross = new List<(string, double, double, string)>();
			// Keyed by handle with ordinal comparison; two crossings sharing a handle would make
			// ToDictionary throw.
			var byXHandle = allx.ToDictionary(c => c.HandleHex, StringComparer.Ordinal);
			foreach (var lay in plan.Layout.Values)
			{
				var pl = (Polyline)tr.GetObject(lay.Line.Id, OpenMode.ForRead);
				foreach (var ls in lay.Line.Laying.Where(mk => mk.Kind == StringTable.agV()))
				{
					string iht;
					// One tag prefix carries a single crossing handle after its first two
					// characters, another carries '+'-separated handles, and any other tag is
					// ignored. Unknown handles yield empty numbers and are filtered out.
					if (ls.Tag.StartsWith(StringTable.Blw(), StringComparison.Ordinal) && byXHandle.TryGetValue(ls.Tag.Substring(2), out var x))
						iht = StringTable.BOZ() + x.Number.ToString(Inv);
					else if (ls.Tag.StartsWith(StringTable.CRj(), StringComparison.Ordinal))
					{
						var bis = ls.Tag.Substring(StringTable.CRj().Length).Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(CrossingNumberFor).Where(c => c.Length > 0).ToList();
						iht = bis.Count > 0 ? StringTable.CRk() + string.Join(StringTable.GetString223(), bis) : StringTable.CRK();
					}
					else
						continue;
					iht += ls.Pipe.Length > 0 ? StringTable.CRl() + ls.Pipe : StringTable.CRL();

					double ga = DistAt(pl, ls.Start) * mpu;
					double gb = DistAt(pl, ls.End) * mpu;
					foreach (var piece in lay.Pieces)
					{
						// The mark's range is clipped to each earth piece. Shared pieces are
						// mapped into trench meters under the trench handle; the rest go under the
						// line's own-trench id.
						double half = Math.Max(Math.Min(ga, gb), piece.FromM), toMp = Math.Min(Math.Max(ga, gb), piece.ToM);
						if (toMp - half < SnapMergeM || !Ixdavel.Core.Kl.LayingKinds.InEarth(piece.Laying.Kind))
							continue;
						if (piece.Shared is { } shared)
						{
							double lo = shared.TrenchAt(half), hi = shared.TrenchAt(toMp);
							cross.Add((HandleOf(shared.Trench.Id), Math.Min(lo, hi), Math.Max(lo, hi), iht));
						}
						else
							cross.Add((StringTable.Cfi() + HandleOf(lay.Line.Id), half, toMp, iht));
					}
				}
			}

			// Inputs of the drawn trenches.
			foreach (var t in plan.Trenches)
			{
				// Every drawn trench gets an input, even when no line piece lies in it.
				var it = new Ixdavel.Core.Kl.TrenchInput
				{
					TrenchId = HandleOf(t.Id),
					Name = t.Name,
					LengthM = t.LengthM,
				};
				t.Settings.Apply(it);
				it.SlopeM = t.Settings.SlopeFor(ps);
				it.TapeEverywhere = ps.TapeEverywhere;
				foreach (var lay in plan.Layout.Values)
				{
					foreach (var pc in lay.Pieces.Where(pc => pc.Shared != null && pc.Shared.Trench == t))
						it.Cables.Add(OccupancyOf(lay.Line, pc.Shared.TrenchAt(pc.FromM), pc.Shared.TrenchAt(pc.ToM), pc.Laying.Kind == StringTable.agV()));
				}

				// No digging where a line runs along this trench but is not laid in earth.
				foreach (var jk in plan.Layout.Values)
				{
					// Non-earth pieces have no Shared, so the overlap is taken against the line's
					// shared spans with this trench instead.
					foreach (var pc in jk.Pieces.Where(pc => !Ixdavel.Core.Kl.LayingKinds.InEarth(pc.Laying.Kind)))
					{
						foreach (var r in jk.Shared.Where(x => x.Trench == t))
						{
							double df = Math.Max(pc.FromM, r.FromM), dt = Math.Min(pc.ToM, r.ToM);
							if (dt - df < SnapMergeM)
								continue;
							double lo = r.TrenchAt(df), hi = r.TrenchAt(dt);
							it.NoDigZones.Add((Math.Min(lo, hi), Math.Max(lo, hi)));
						}
					}
				}
				// Zones are matched to inputs by exact TrenchId, which is why both kinds of id are
				// built the same way in TrenchRanges.
				ApplyZonesTo(it);
				plan.Inputs.Add(it);
			}

			// Own trenches of the lines for the pieces in earth outside the drawn trenches.
			foreach (var lay in plan.Lines.Select(line => plan.Layout[line.Id]))
			{
				var it = new Ixdavel.Core.Kl.TrenchInput
				{
					TrenchId = StringTable.Cfi() + HandleOf(lay.Line.Id),
					Name = lay.Line.Name,
					LengthM = lay.LengthM,
					SkipEmpty = true,
					Own = true,
				};
				lay.Line.Own.Apply(it);
				it.SlopeM = lay.Line.Own.SlopeFor(ps);
				it.TapeEverywhere = ps.TapeEverywhere;
				foreach (var pc in lay.Pieces.Where(pc => pc.Shared == null && Ixdavel.Core.Kl.LayingKinds.InEarth(pc.Laying.Kind)))
					it.Cables.Add(OccupancyOf(lay.Line, pc.FromM, pc.ToM, pc.Laying.Kind == StringTable.agV()));
				ApplyZonesTo(it);
				if (it.Cables.Count > 0)
					plan.Inputs.Add(it);
			}

			// Pipe diameters of the cables and the reserve pipes.
			try
			{
				// Largest outer diameter per line handle, taken from runs with no Closed value;
				// in-pipe cables of lines without such a run keep their diameter.
				var meterPipeMm = PipeRuns(plan).Where(run => run.Closed == null).GroupBy(run => HandleOf(run.Line.Id)).ToDictionary(e => e.Key, e => e.Max(run => run.OuterMm));
				foreach (var it in plan.Inputs)
				{
					foreach (var cable in it.Cables.Where(cable => cable.InPipe))
					{
						if (meterPipeMm.TryGetValue(cable.LineId, out double outerMm))
							cable.PipeOuterMm = outerMm;
					}
				}

				// Each place with reserve pipes adds a zone to the input holding each overlapping
				// earth piece, in that input's meters, using the largest outer diameter in the
				// place; with no matching input, nothing is added.
				foreach (var ck in PipePlaces(tr, plan, ps, null).Where(place => place.ReserveCount > 0))
				{
					var run = ck.First;
					double od = ck.Runs.Max(rn => rn.OuterMm);
					if (!plan.Layout.TryGetValue(run.Line.Id, out var lay))
						continue;
					foreach (var pc in lay.Pieces.Where(pc => Ixdavel.Core.Kl.LayingKinds.InEarth(pc.Laying.Kind) && pc.FromM < run.ToM && run.FromM < pc.ToM))
					{
						double lo = Math.Max(pc.FromM, run.FromM), hi = Math.Min(pc.ToM, run.ToM);
						string hd = pc.Shared is { } x ? HandleOf(x.Trench.Id) : StringTable.Cfi() + HandleOf(run.Line.Id);
						double sl = pc.Shared?.TrenchAt(lo) ?? lo, sh = pc.Shared?.TrenchAt(hi) ?? hi;
						plan.Inputs.FirstOrDefault(f => f.TrenchId == hd)?.ReserveZones.Add((Math.Min(sl, sh), Math.Max(sl, sh), ck.ReserveCount, od));
					}
				}
			}
			catch (Exception ex)
			{
				// A failure here is logged and the plan continues with whatever was already set.
				ErrorLog.Note(ex, StringTable.CRM(), StringTable.CqV());
			}

			try
			{
				// Each later stage has its own try, so one failing stage does not stop the others;
				// segment building is the exception and propagates.
				LayoutTrenches(plan, ps);
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, StringTable.CRM(), StringTable.CqV());
			}

			foreach (var u in plan.Inputs)
				plan.Segments.AddRange(Ixdavel.Core.Kl.TrenchPlanner.Segments(u, reference.Norms));
			try
			{
				AssignSegmentOffsets(plan);
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, StringTable.CRM(), StringTable.CqV());
			}

			try
			{
				PruneSegments(plan);
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, StringTable.CRM(), StringTable.CqV());
			}

			if (ps.TrenchSections)
				NumberTkSections(tr, plan, mpu);

			// A trench is needed while at least one of its lines runs along it.
			foreach (var t in plan.Trenches)
				t.Needed = t.Members.Any(m => !plan.Unused.Contains((m, t.Id)));
			for (int i = 0; i < plan.Warnings.Count; i++)
				plan.Warnings[i] = ExpandHiddenReferences(plan, plan.Warnings[i]);
			return plan;

			// Clips a line-meter range to each earth piece longer than SnapMergeM. A zone 47–53
			// over a shared piece 0–50 and an own piece 50–80 gives the trench range
			// TrenchAt(47)–TrenchAt(50) and the own-trench range 50–53.
			IEnumerable<(string, double, double)> TrenchRanges(LineLayout layout, double fromM, double toM)
			{
				foreach (var piece in layout.Pieces)
				{
					double lo = Math.Max(fromM, piece.FromM), hi = Math.Min(toM, piece.ToM);
					if (hi - lo < SnapMergeM || !Ixdavel.Core.Kl.LayingKinds.InEarth(piece.Laying.Kind))
						continue;
					if (piece.Shared != null)
					{
						double start = piece.Shared.TrenchAt(lo), end = piece.Shared.TrenchAt(hi);
						yield return (HandleOf(piece.Shared.Trench.Id), Math.Min(start, end), Math.Max(start, end));
					}
					else
						yield return (StringTable.Cfi() + HandleOf(layout.Line.Id), lo, hi);
				}
			}

			void AddZones(LineLayout layout, double fromM, double toM, string why)
			{
				foreach (var range in TrenchRanges(layout, fromM, toM))
					zones.Add((range.Item1, range.Item2, range.Item3, why));
			}

			void AddDeepZones(LineLayout layout, double fromM, double toM, int depthMm, string why)
			{
				foreach (var range in TrenchRanges(layout, fromM, toM))
					deep.Add((range.Item1, range.Item2, range.Item3, depthMm, why));
			}

			// Must run only after all zone lists are filled, since it copies what is present at
			// the time of the call.
			void ApplyZonesTo(Ixdavel.Core.Kl.TrenchInput input)
			{
				foreach (var zone in zones.Where(z => z.Item1 == input.TrenchId))
					input.NoTapeZones.Add((zone.Item2, zone.Item3, zone.Item4));
				foreach (var zone in deep.Where(z => z.Item1 == input.TrenchId))
					input.DeepZones.Add((zone.Item2, zone.Item3, zone.Item4, zone.Item5));
				foreach (var zone in cross.Where(z => z.Item1 == input.TrenchId))
					input.CrossingZones.Add((zone.Item2, zone.Item3, zone.Item4));
			}

			// An unknown handle yields an empty string, which the caller filters out.
			string CrossingNumberFor(string token)
			{
				return byXHandle.TryGetValue(token, out var crossing) ? crossing.Number.ToString(Inv) : "";
			}
		}
    }
}
