using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

/// <summary>Keeps the TK tick lines in model space in step with the computed plan: adds the ticks the plan needs,
/// erases the ones it no longer needs, and writes nothing when everything is already up to date.
/// </summary>
public static partial class CableLayout
{
    /// <summary>Puts a tick line where section ends of the plan meet, erases the stale ticks and returns the number
    /// of ticks added and erased.</summary>
    public static int SyncTkTicks(Database db, Transaction tr, ProjectSettings s, KlPlan plan)
    {
        // A missing scale treats one drawing unit as one metre.
        double m = s.MetersPerUnit ?? 1.0;
        // Two ends count as one spot when they lie within 5 cm of each other; e.g. with 0.001 m
        // per unit that is 50 drawing units.
        double near = 0.05 / m;

        var have = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
        ObjectId ms = SymbolUtilityServices.GetBlockModelSpaceId(db);
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(ms, OpenMode.ForRead))
            if (id.ObjectClass.DxfName == StringTable.Bsb())
            {
                var p = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
                if (p == null || p.GetValueOrDefault(StringTable.Nw()) != StringTable.CRQ())
                    continue;
                // A tick without a stored id, or with an id already taken, is kept under a key
                // built from its handle, so no plan key matches it and it is erased below.
                string tid = p.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
                if (tid.Length > 0 && !have.ContainsKey(tid)) have[tid] = id;
                else have[StringTable.CRq() + HandleOf(id)] = id;
            }

        // The wished ticks in drawing units: position, direction, section name, line width, ownership, trench id,
        // the lines of the section and its slot, at each end of every section.
        var secs = new List<(Point3d pt, Vector3d dir, string txt, double w, bool own, string tid,
            HashSet<string> cols, int slot)>();
        foreach (TkSection ts in plan.Sections)
        {
            // An own section hangs on its line, any other on its trench; either way the tick is
            // placed along that polyline.
            ObjectId eid = (ts.Own
                ? plan.Lines.FirstOrDefault(l => l.TrenchId == ts.TrenchId)?.Id
                : plan.Trenches.FirstOrDefault(t => t.TrenchId == ts.TrenchId)?.Id) ?? ObjectId.Null;
            // Sections shorter than 5 cm get no ticks, and neither does a missing, non-polyline or
            // zero-length entity.
            if (eid.IsNull || !(tr.GetObject(eid, OpenMode.ForRead) is Polyline pl) || pl.Length <= 0 ||
                ts.LengthM < 0.05)
                continue;
            double wpl;
            try
            {
                // ConstantWidth throws when the polyline's segments differ in width; such a line
                // counts as width zero.
                wpl = pl.ConstantWidth;
            }
            catch
            {
                wpl = 0;
            }

            // An own section's trench id is a prefix plus the line handle, so stripping the prefix
            // leaves the handle.
            IEnumerable<string> cols = ts.Own
                ? new[] { ts.TrenchId.Substring(StringTable.Cfi().Length) }
                : ts.Segments.SelectMany(g => g.Colors);
            var set = new HashSet<string>(cols);
            foreach (double off in new[] { ts.FromM, ts.ToM })
            {
                // The metre offset is clamped to the polyline so GetPointAtDist never gets a
                // distance past either end.
                double dist = Math.Max(0, Math.Min(pl.Length, off / m));
                Point3d pt = pl.GetPointAtDist(dist);
                Vector3d d = pl.GetFirstDerivative(pl.GetParameterAtDistance(dist));
                // A zero tangent has no direction to turn a tick across, so that end is skipped.
                if (d.Length < 1e-12)
                {
                    continue;
                }

                secs.Add((pt, d.GetNormal(), ts.Name, wpl, ts.Own, ts.TrenchId, set, ts.Slot));
            }
        }

        // One tick per spot where section ends coincide, keyed by its position and half-length in metres.
        var want = new Dictionary<string, (Point3d pt, Vector3d dir, double w)>(StringComparer.Ordinal);
        for (int i = 0; i < secs.Count; i++)
        {
            var e = secs[i];
            // A lone section end gets no tick; a tick marks only where two or more ends meet.
            var more = secs.Where((o, j) => j != i && o.pt.DistanceTo(e.pt) <= near).ToList();
            if (more.Count == 0)
            {
                continue;
            }

            // At a shared spot the tick takes its position and direction from the end with the
            // lowest slot.
            var first = new[] { e }.Concat(more).OrderBy(o => o.slot).First();
            // Half-length is half the widest polyline there plus half a paper millimetre, so the
            // tick shows past the widest line.
            double cw = more.Concat(new[] { e }).Max(o => o.w) / 2 + s.UnitsPerPaperMm * .5;
            // The key is built from rounded metre values, so coinciding ends give one key and a
            // tick that is already in place matches again on the next run.
            string key =
                (e.pt.X * m).ToString(StringTable.qB(), Inv) + StringTable.eu() +
                (e.pt.Y * m).ToString(StringTable.qB(), Inv) + StringTable.eu() +
                (cw * m).ToString(StringTable.PH(), Inv);
            // Every end at a shared spot builds the key again; only the first one adds the tick.
            if (!want.ContainsKey(key))
            {
                want[key] = (first.pt, first.dir.GetPerpendicularVector(), cw);
            }
        }

        int changed = 0;
        // Stale ticks are erased before any are added, and the count returned covers both.
        foreach (var ex in have.Where(h => !want.ContainsKey(h.Key)))
        {
            tr.GetObject(ex.Value, OpenMode.ForWrite).Erase();
            changed++;
        }

        var add = want.Where(w => !have.ContainsKey(w.Key)).ToList();
        // With nothing to add no layer is touched, so an up-to-date drawing is left unwritten.
        if (add.Count == 0)
        {
            return changed;
        }

        bool fresh = !((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead)).Has(StringTable.CRR());
        ObjectId lay = Drawing.EnsureLayer(db, tr, StringTable.CRR(), 7);
        // A new layer gets a 0.18 mm lineweight.
        // An existing layer's weight is the user's, left alone.
        if (fresh) ((LayerTableRecord)tr.GetObject(lay, OpenMode.ForWrite)).LineWeight = LineWeight.LineWeight018;
        var btr = (BlockTableRecord)tr.GetObject(ms, OpenMode.ForWrite);
        foreach (var (tag, (pt, dir, w)) in add)
        {
            // The tick is centred on the meeting point and runs across the line, w to each side.
            var line = new Line(pt - dir * w, pt + dir * w)
            {
                LayerId = lay,
                ColorIndex = 256,
                LineWeight = LineWeight.ByLayer,
                Linetype = StringTable.fg()
            };
            btr.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);
            // The key is stored on the line so the next run recognises it and leaves it.
            NzStore.Write(tr, line, StringTable.CRQ(),
                new Dictionary<string, string>
                {
                    [StringTable.GetString191()] = tag
                });
            changed++;
        }

        return changed;
    }

    /// <summary>Drops the trench segments that lie wholly inside the trench spans covered by the layout-end pieces
    /// of the lines.</summary>
    private static void PruneSegments(KlPlan d)
    {
        var zones = new Dictionary<string, List<(double a, double b)>>(StringComparer.Ordinal);
        foreach (LineLayout lay in d.Layout.Values)
            foreach (LinePiece p in lay.Pieces.Where(x => IsLayoutEnd(lay, x)))
                foreach (SharedSpan g in lay.Shared)
                {
                    // Spans touching the layout-end piece within 1e-6 m count as overlapping.
                    if (!(g.FromM < p.ToM + 1e-6 && g.ToM > p.FromM - 1e-6))
                    {
                        continue;
                    }

                    double lo = Math.Max(p.FromM, g.FromM), hi = Math.Min(p.ToM, g.ToM);
                    // The overlap is mapped to trench positions, which may run backwards along the
                    // line, so the range is ordered below.
                    double a = g.TrenchAt(lo), b = g.TrenchAt(hi);
                    string key = HandleOf(g.Trench.Id);
                    if (!zones.TryGetValue(key, out var list))
                    {
                        zones[key] = list = new List<(double a, double b)>();
                    }

                    list.Add((Math.Min(a, b), Math.Max(a, b)));
                }

        // Only segments lying wholly inside a zone go; one that sticks out is kept.
        d.Segments.RemoveAll(g => zones.TryGetValue(g.TrenchId, out var z) &&
                                  z.Any(c => c.a <= g.FromM + 1e-6 && g.ToM <= c.b + 1e-6));
    }

    /// <summary>Folds each own line section into the trench section that adjoins it on the line, after it or else
    /// before it, and removes it from the list.</summary>
    private static void AttachSectionsToLines(KlPlan d, List<TkSection> f)
    {
        if (P177Off)
        {
            return;
        }

        // The list is copied first because folded sections are removed from f inside the loop.
        foreach (TkSection x in f.Where(x => x.Own).ToList())
        {
            KlLineRecord line = d.Lines.FirstOrDefault(l => l.TrenchId == x.TrenchId);
            if (line != null && d.Layout.TryGetValue(line.Id, out LineLayout lay))
            {
                var pieces = lay.Pieces.Where(p => p.Shared != null).ToList();
                LinePiece after = pieces.FirstOrDefault(p => Math.Abs(p.FromM - x.ToM) <= 1e-6);
                TkSection next = after != null ? nearest(after.Shared, after.FromM) : null;
                LinePiece before = pieces.LastOrDefault(p => Math.Abs(p.ToM - x.FromM) <= 1e-6);
                TkSection previous = before != null ? nearest(before.Shared, before.ToM) : null;
                // The section after the own section wins over the one before it.
                TkSection host = next ?? previous;
                if (host != null)
                {
                    host.Segments.AddRange(x.Segments);
                    f.Remove(x);
                }
            }
        }

        // Picks the trench section on the same trench nearest the given trench position; a section
        // containing it has distance zero.
        TkSection nearest(SharedSpan g, double at)
        {
            double pos = g.TrenchAt(at);
            string id = HandleOf(g.Trench.Id);
            return f.Where(o => !o.Own && o.TrenchId == id)
                .OrderBy(o => pos < o.FromM ? o.FromM - pos : pos > o.ToM ? pos - o.ToM : 0)
                .FirstOrDefault();
        }
    }

    /// <summary>Splits the plan into sections, orders them from the supply points along the lines and numbers
    /// them.</summary>
    private static void NumberTkSections(Transaction tr, KlPlan d, double near)
    {
        d.BySections = true;
        // Own line sections are folded in before ordering, so they are never numbered on their
        // own.
        var sections = TrenchPlanner.TkSections(d.Segments.ToList());
        // Own line sections fold into the trench sections next to them.
        AttachSectionsToLines(d, sections);
        var cmp = NaturalComparer.Instance;
        // Pass 1: the sections reached from each supply point.
        var ordered = new List<TkSection>();
        var taken = new HashSet<TkSection>();
        var done = new HashSet<ObjectId>();
        var starts = new HashSet<ObjectId>();
        // Without a database there are no supply points, and ordering starts at pass 2.
        if (d.Db != null)
            foreach (var t in FeedChecks.All(d.Db, tr).OrderBy(k => k.Name, cmp))
                if (starts.Add(t.Id))
                {
                    take(t.Id);
                }

        // Pass 2: the remaining lines, from their starts, else their own pieces and then their ends.
        foreach (var l in d.Lines.Select(l => new { l, ctx = context(l.Id) })
                     .OrderBy(x => x.ctx, cmp).ThenBy(x => x.ctx, cmp).Select(x => x.l))
            if (!done.Contains(l.Id))
                if (!l.StartId.IsNull && starts.Add(l.StartId))
                    take(l.StartId);
                else
                {
                    done.Add(l.Id);
                    add(l);
                    if (!l.EndId.IsNull && starts.Add(l.EndId))
                        take(l.EndId);
                }

        // Sections no pass reached go last, by prefix in natural order and then by number.
        ordered.AddRange(sections.Where(x => !taken.Contains(x)).OrderBy(x => x.Prefix, cmp).ThenBy(x => x.Number));

        // Pass 3: the numbers, keeping the ones already in the drawing.
        var known = d.Db != null ? ReadTkMarks(d.Db, tr) : new List<ExistingTkMark>();
        // Pins built from the marks already in the drawing let numbers given earlier stay as they
        // are.
        foreach (var (tk, targetId) in TrenchPlanner.NumberTk(ordered, BuildTkPins(tr, d, ordered, near, known)))
        {
            d.TkDropped.Add(StringTable.CRr() + tk.Number.ToString(Inv) + StringTable.CRS() + targetId);
        }

        d.Sections.AddRange(ordered);
        return;

        string context(ObjectId id) => TpContext(tr, d, id, near);
        void add(KlLineRecord l)
        {
            if (!d.Layout.TryGetValue(l.Id, out var lay))
            {
                return;
            }

            foreach (var p in lay.Pieces.Where(x => x.Shared == null))
            {
                TkSection sec = TrenchPlanner.TkSections(new[] { OwnSegment(l, p) })[0];
                sec.Segments.Clear();
                // A piece overlapping, within near, a section already ordered for the same line is
                // skipped so it is not listed twice.
                if (ordered.Any(x =>
                        x.TrenchId == l.TrenchId && x.FromM < sec.ToM + near && sec.FromM < x.ToM + near))
                {
                    continue;
                }

                ordered.Add(sec);
                taken.Add(sec);
            }
        }

        // The starts set is what stops take from going round a loop of lines again and again.
        void take(ObjectId id)
        {
            // the layout-end pieces lead on to the ends of their lines
            if (d.Layout.TryGetValue(id, out var lay))
                foreach (var p in lay.Pieces.Where(x => x.Shared == null && IsLayoutEnd(lay, x)))
                    if (starts.Add(lay.Line.EndId))
                        take(lay.Line.EndId);

            foreach (var t in d.Trenches.Where(t => t.Members.Any(m => d.Line(m)?.StartId == id)))
            {
                var extra = sections.Where(x => !x.Own && x.TrenchId == t.TrenchId).Where(x => !taken.Contains(x)).ToList();
                extra = extra.OrderBy(x => x.FromM).ToList();
                bool or = extra.Any(x => d.Layout.TryGetValue(LineOf(d, x.Segments[0]), out var l) &&
                                         l.Pieces.Any(p => IsLayoutEnd(l, p) && p.Own && p.FromM < x.ToM &&
                                             x.FromM < p.ToM));
                bool not = extra.Any(x => !d.Layout.TryGetValue(LineOf(d, x.Segments[0]), out var l) ||
                                          l.Pieces.Any(p =>
                                              IsLayoutEnd(l, p) && !p.Own && p.FromM < x.ToM && x.FromM < p.ToM));
                // tie holds when one section covers the whole trench while another, lying strictly
                // inside it, is a dead fork.
                bool tie = extra.Any(x => x.FromM <= 1e-6 && x.ToM >= x.LengthM - 1e-6) && extra.Any(x =>
                    x.FromM > 1e-6 && x.ToM < x.LengthM - 1e-6 && IsDeadFork(d, x));
                int c = TpClass(or, not, tie);
                // With own sections a dead fork is kept only as the first one; with other sections
                // some dead forks before a later dead fork are dropped.
                extra = extra.Where((x, i) => !(c > 0 && IsDeadFork(d, x) && i > 0) &&
                                              !(c < 0 && IsDeadFork(d, x) && x.ToM < x.LengthM - 1e-6 &&
                                                  extra.Skip(i + 2).Any(_ =>
                                                      extra[i + 1].ToM >= extra[i + 1].LengthM - 1e-6) &&
                                                  IsDeadFork(d, extra[i + 1]))).ToList();
                foreach (TkSection sec in extra)
                {
                    ordered.Add(sec);
                    taken.Add(sec);
                }
            }
        }
    }

    /// <summary>Classifies a trench's sections by the pieces they lie under: 0 when mixed, 1 when own, -1
    /// otherwise.</summary>
    private static int TpClass(bool or, bool not, bool tie) => or && not || or && tie ? 0 : or ? 1 : -1;

    /// <summary>The name of the trench section nearest to the given position along the line, or the default text
    /// when the plan is not split by sections or the line has no layout.</summary>
    internal static string FindTrenchSection(KlPlan d, ObjectId lineId, double at)
    {
        if (!d.BySections || !d.Layout.TryGetValue(lineId, out LineLayout lay))
        {
            return StringTable.GetString30();
        }

        string best = StringTable.GetString30();
        double bestGap = double.MaxValue;
        // Layout-end pieces never name a section.
        foreach (LinePiece p in lay.Pieces.Where(x => !IsLayoutEnd(lay, x)))
        {
            double gap = at < p.FromM ? p.FromM - at : at > p.ToM ? at - p.ToM : 0;
            // On an equal gap the earlier piece wins.
            if (gap >= bestGap)
            {
                continue;
            }

            double clamped = Math.Max(p.FromM, Math.Min(p.ToM, at));
            // A piece outside any trench uses the line's own trench id, the prefix plus the line
            // handle, and slot 0.
            string id = p.Shared != null ? HandleOf(p.Shared.Trench.Id) : StringTable.Cfi() + HandleOf(lineId);
            double pos = p.Shared?.TrenchAt(clamped) ?? clamped;
            int slot = p.Shared != null ? d.SlotOf(id, HandleOf(lineId)) : 0;
            TrenchSegment seg = d.Segments
                .Where(g => g.TrenchId == id && g.Slot == slot && g.Section != null)
                .OrderBy(g => pos < g.FromM ? g.FromM - pos : pos > g.ToM ? pos - g.ToM : 0)
                .FirstOrDefault();
            if (seg != null)
            {
                best = seg.Section;
                bestGap = gap;
            }
        }

        return best;
    }
}
