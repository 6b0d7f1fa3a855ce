/*
 * Builds, draws and keeps up to date cross-section drawings of cable trenches in an AutoCAD
 * drawing. SegmentAt maps a station on a cable line to a trench segment and its settings. Build
 * turns that segment into a TrenchSection through TrenchSectionBuilder, supplying pipe sizes,
 * spare pipes and the side on which a reserved line lies. PairAt, LayoutSiblings and NeighboursAt
 * build sections of nearby trenches as Pair objects, and Insert draws the main section and those
 * pairs into a new block whose reference stores the cut point, scale and title through NzStore.
 * Refresh reads that stored data back to rebuild and replace blocks, and Placed reports which
 * inserted sections no longer match a fresh build; every call needs an open Transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using static App.Text.StringTable;
using static AcadTools.DrawingMath;
using static AcadTools.EntityTextHashing;

namespace Ixdavel.Acad;

/// <summary>
/// Рисунок разреза траншеи.
/// </summary>
public static class KlSection
{
    public const string Layer = "NZ_КЛ_РАЗРЕЗ";
    public const string BlockPrefix = "NZ_KL_RAZREZ_";

    /// <summary>
    /// Every number written to or read from block data uses the invariant culture, so stored values
    /// parse back the same way under any locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Divides text height in metres by 0.0025 and rounds to get a scale denominator: 0.5 m gives
    /// 200 and 0.0025 m gives 1. Math.Max keeps the result at 1 or more, so later code that
    /// multiplies by this value never gets zero or a negative number.
    /// </summary>
    public static int PlanScale(ProjectSettings s) =>
        Math.Max(1, (int)Math.Round(s.TextHeightM / 0.0025));

    /// <summary>
    /// Copies the reference norms into the rules the section builder uses, turning metre values
    /// into millimetres by multiplying by 1000. The clearance comes from the trench settings, not
    /// the norms.
    /// </summary>
    public static SectionRules Rules(TrenchSettings settings)
    {
        var norms = CableLayout.Reference.Norms;
        var rules = new SectionRules
        {
            SandLayerMm = norms.BeddingM * 1000,
            SandSource = norms.SectionSandSource,
            DepthTo = norms.SectionDepthTo,
            DepthSource = norms.SectionDepthSource,
            ClearMm = settings.ClearMm,
            ClearSource = norms.CableClearMinMm > 0 && settings.ClearMm != norms.CableClearMinMm
                ? "ПУЭ 1.4.13/1.4.14: просвет между кабелями LS50 — " +
                  $"{norms.CableClearMinMm} мм, {norms.SectionClearSource}" + dd()
                : norms.SectionClearSource,
            TapeAboveMm = norms.TapeAboveCablesM * 1000,
            TapeOverhangMm = norms.TapeOverhangM * 1000,
            TapeSource = norms.TapeSource,
        };
        return rules;
    }

    /// <summary>Сегмент траншеи по точке линии.
    /// <paramref name="why"/> — почему не получилось.</summary>
    public static TrenchSegment? SegmentAt(
        KlPlan plan, ObjectId lineId, double stationM, out TrenchSettings settings, out string why)
    {
        // Both out values are set before any early return, so callers always get defined settings
        // and an empty reason on success.
        settings = new TrenchSettings();
        why = "";
        if (!plan.Layout.TryGetValue(lineId, out var lay))
        {
            why = "у линии не расставлены положения прокладки";
            return null;
        }
        // The 1e-6 tolerance lets a station that sits exactly on a piece boundary still match.
        // Where two pieces touch, the first one in list order wins.
        var piece = lay.Pieces.FirstOrDefault(pc =>
            pc.FromM - 1e-6 <= stationM && stationM <= pc.ToM + 1e-6);
        if (piece == null)
        {
            why = "под этим местом у линии нет участка с положением прокладки";
            return null;
        }
        // Only laying kinds that count as in earth have a trench section. Other kinds return null
        // with a reason that names the line and how it is laid.
        if (!LayingKinds.InEarth(piece.Laying.Kind))
        {
            why = $"линия «{lay.Line.Name}» лежит {LayingKinds.Title(piece.Laying.Kind)}, " +
                  "для такого положения разреза нет — его нужно нарисовать отдельным контуром";
            return null;
        }
        string id; double at;
        // In a shared trench the id is the trench handle and the station is turned into the
        // trench's own station by TrenchAt. A line's own trench gets the id "ОТД" plus the line
        // handle and keeps the line station. ReservePlace and TrenchLost rely on that prefix.
        if (piece.Shared != null)
        {
            id = CableLayout.HandleOf(piece.Shared.Trench.Id);
            at = piece.Shared.TrenchAt(stationM);
            settings = piece.Shared.Trench.Settings;
        }
        else
        {
            id = "ОТД" + CableLayout.HandleOf(lineId);
            at = stationM;
            settings = lay.Line.Own;
        }
        // Only shared trenches have layers (slots). A line's own trench always uses slot 0.
        int slot = piece.Shared != null ? plan.SlotOf(id, CableLayout.HandleOf(lineId)) : 0;
        // Chooses the segment of this trench and slot whose range is nearest to the station, with
        // distance 0 when the station lies inside it. For segments 0–10 and 12–20 and a station of
        // 11.5, the distances are 1.5 and 0.5, so the second segment is chosen; a station in a gap
        // still gets a result.
        var seg = plan.Segments
            .Where(s => s.TrenchId == id && s.Slot == slot)
            .OrderBy(s => at < s.FromM ? s.FromM - at : at > s.ToM ? at - s.ToM : 0)
            .FirstOrDefault();
        // Null here means the trench and slot have no segments at all, because the nearest-range
        // ordering otherwise always returns one.
        if (seg == null) why = "на этом участке трассы ни одна линия не лежит в траншее";
        return seg;
    }

    public static TrenchSection Build(
        Transaction tr, KlPlan plan, TrenchSegment seg, TrenchSettings settings,
        Point3d? at, ProjectSettings s, ObjectId viewLine = default)
    {
        var note = "";
        // A segment at a crossing with a nonempty Section is swapped for the nearest segment of
        // the same trench, slot and Section that is not at a crossing and has a positive width. A
        // note records that the drawing shows the section away from the crossing.
        if (seg.AtCrossing && seg.Section.Length > 0)
        {
            var self = seg;
            var alt = plan.Segments
                .Where(candidate => candidate.TrenchId == self.TrenchId && candidate.Slot == self.Slot &&
                            candidate.Section == self.Section && !candidate.AtCrossing && candidate.WidthMm > 0)
                .OrderBy(candidate => self.FromM > candidate.ToM ? self.FromM - candidate.ToM
                           : candidate.FromM > self.ToM ? candidate.FromM - self.ToM : 0)
                .FirstOrDefault();
            if (alt != null)
            {
                note = $"Разрез — {self.CrossingNote}, условная глубина {self.Section} мм; " +
                       "нарисован тот же разрез вдали от переезда.";
                seg = alt;
            }
        }
        var main = BuildCore(tr, plan, seg, settings, at, s, viewLine);
        // The substitution note goes first so it comes before the builder's own notes.
        if (note.Length > 0) main.Notes.Insert(0, note);
        return main;
    }

    private static TrenchSection BuildCore(
        Transaction tr, KlPlan plan, TrenchSegment seg, TrenchSettings settings,
        Point3d? at, ProjectSettings s, ObjectId viewLine)
    {
        // A missing MetersPerUnit is read as 1, meaning drawing units are metres. Every station
        // below is drawing length multiplied by this factor.
        double mpu = s.MetersPerUnit ?? 1.0;
        var runs = CableLayout.PipeRuns(plan);
        // Finds the pipe run of each in-pipe cable in this segment through RunOf. Cables whose
        // line has no run with a chosen pipe are dropped.
        var cut = seg.Cables
            .Where(c => c.InPipe)
            .Select(RunOf)
            .Where(r => r != null)
            .Select(r => r!)
            .ToList();
        // Collects spare pipes as (outer, inner, key). Each pipe place with spare pipes that
        // serves one of the cut runs adds ReserveCount copies of the pipe with the largest inner
        // diameter among its runs, with a missing pipe counted as 0. A place whose chosen pipe is
        // null adds nothing.
        var reserveList = new List<(double, double, string)>();
        foreach (var place in CableLayout.PipePlaces(tr, plan, s, runs)
            .Where(p => p.ReserveCount > 0 && p.Runs.Any(cut.Contains)))
        {
            var pipe = place.Runs.OrderByDescending(r => r.Choice.Pipe?.InnerMm ?? 0).First().Choice.Pipe;
            if (pipe == null) continue;
            for (int i = 0; i < place.ReserveCount; i++)
                reserveList.Add((pipe.OuterMm, pipe.InnerMm, pipe.Key));
        }

        // Works out each cable's reserve side once, so the builder's callback only looks it up
        // instead of redoing the geometry.
        var placeOf = seg.Cables.ToDictionary(c => c, c => ReservePlace(
            tr, plan, seg, c, at, viewLine, mpu));

        var main = TrenchSectionBuilder.Build(
            seg, CableLayout.Reference.Norms, Rules(settings),
            PipeOf,
            reserveList,
            c => placeOf.TryGetValue(c, out var p) ? p : (PairPlace.No, ""));
        // Adds a note when at least one cable has a decided or undecided reserve side. The wording
        // changes depending on whether a view line was given.
        if (placeOf.Values.Any(p => p.Item1 != PairPlace.No))
            main.Notes.Add("Там, где сохранённых условий нет и трасса двух линий двоится, " +
                (viewLine.IsNull ? "разрез" : "он") +
                " не обвиден: схему откройте с разреза той линии, которая идёт в траншее.");
        // Removes builder warnings that contain this phrase, matched as a substring.
        main.Warnings.RemoveAll(w => w.Contains("попарности нет"));
        return main;

        // Takes the runs of the cable's own line that have a chosen pipe and falls back to the
        // first one. With a cut point and a polyline line, it picks the run whose station range is
        // nearest to the cut station. A cut at 42 m with runs 0–30 and 35–60 picks the second run.
        CableLayout.PipeRun? RunOf(CableOccupancy c)
        {
            var own = runs
                .Where(r => CableLayout.HandleOf(r.Line.Id) == c.LineId && r.Choice.Pipe != null)
                .ToList();
            if (own.Count == 0) return null;
            var run = own[0];
            if (at is { } pt && tr.GetObject(run.Line.Id, OpenMode.ForRead) is Polyline pl)
            {
                double st = CableLayout.DistAt(pl, new Point2d(pt.X, pt.Y)) * mpu;
                run = own.OrderBy(r => st < r.FromM ? r.FromM - st : st > r.ToM ? st - r.ToM : 0).First();
            }
            return run;
        }

        (double, double, string)? PipeOf(CableOccupancy c)
        {
            var info = RunOf(c)?.Choice.Pipe;
            if (info == null) return null;
            return (info.OuterMm, info.InnerMm, info.Key);
        }
    }

    /// <summary>С какой стороны от линии разреза лежит линия, резервом которой служит кабель.</summary>
    internal static (PairPlace, string) ReservePlace(
        Transaction tr, KlPlan plan, TrenchSegment seg, CableOccupancy c,
        Point3d? at, ObjectId viewLine, double mpu)
    {
        // A cable that is not a reserve for any line has no side.
        if (c.ReserveOfLineId.Length == 0) return (PairPlace.No, "");
        // When the reserved line also has cables in this segment, both lie in one trench. The side
        // cannot be taken from the plan, so it is reported as Undecided with that line's id.
        if (seg.Cables.Any(other => other.LineId == c.ReserveOfLineId)) return (PairPlace.Undecided, c.ReserveOfLineId);
        if (at == null || plan.Db == null) return (PairPlace.No, "");
        var pair = CableLayout.HandleToId(plan.Db, c.ReserveOfLineId);
        // Uses the viewed line when given. Otherwise the trench id is resolved back to a line: an
        // own trench's id loses its "ОТД" prefix to leave the line handle, and a shared trench id
        // is used as it stands.
        var thisLine = !viewLine.IsNull
            ? viewLine
            : CableLayout.HandleToId(plan.Db, seg.TrenchId.StartsWith("ОТД", StringComparison.Ordinal)
                ? seg.TrenchId.Substring("ОТД".Length)
                : seg.TrenchId);
        if (pair.IsNull || thisLine.IsNull) return (PairPlace.No, "");
        if (tr.GetObject(pair, OpenMode.ForRead) is not Polyline pairPl ||
            tr.GetObject(thisLine, OpenMode.ForRead) is not Polyline thisPl)
            return (PairPlace.No, "");
        // Projects the cut point onto this line, then that foot point onto the paired line. If the
        // two lines are more than 5 m apart there, no side is reported.
        var p1 = thisPl.GetClosestPointTo(new Point3d(at.Value.X, at.Value.Y, thisPl.Elevation), false);
        var p2 = pairPl.GetClosestPointTo(new Point3d(p1.X, p1.Y, pairPl.Elevation), false);
        if (new Point2d(p1.X, p1.Y).GetDistanceTo(new Point2d(p2.X, p2.Y)) * mpu > 5.0)
            return (PairPlace.No, "");
        // The tangent comes from the curve parameter at the foot point. If that lookup throws, the
        // chord from start to end stands in.
        Vector3d dir;
        try { dir = thisPl.GetFirstDerivative(thisPl.GetParameterAtPoint(p1)); }
        catch { dir = thisPl.EndPoint - thisPl.StartPoint; }
        var dv = p2 - p1;
        // The z part of the cross product of the direction and the offset is positive when the
        // pair lies to the left of travel. For a direction of (1,0) and an offset of (0,2) it is
        // 2, so the result is Left.
        double cross = dir.X * dv.Y - dir.Y * dv.X;
        return (cross > 0 ? PairPlace.Left : PairPlace.Right, c.ReserveOfLineId);
    }

    /// <summary>Другие слои той же траншеи в месте разреза.</summary>
    public static List<Pair> LayoutSiblings(
        Transaction tr, KlPlan plan, ObjectId lineId, Point3d cut, TrenchSegment seg,
        ProjectSettings s, List<string>? warn = null)
    {
        var list = new List<Pair>();
        // Sibling layers exist only in trenches with more than one slot, and only for a line that
        // has a layout.
        if (seg.Slots <= 1 || !plan.Layout.TryGetValue(lineId, out var lay)) return list;
        if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline pl) return list;
        double mpu = s.MetersPerUnit ?? 1.0;
        double st = CableLayout.DistAt(pl, new Point2d(cut.X, cut.Y)) * mpu;
        var piece = lay.Pieces.FirstOrDefault(
            pc => pc.FromM - 1e-6 <= st && st <= pc.ToM + 1e-6);
        var sh = piece?.Shared;
        // Works only when the cut falls in a shared piece whose trench is the one being drawn.
        // Otherwise the list stays empty.
        if (sh == null || CableLayout.HandleOf(sh.Trench.Id) != seg.TrenchId) return list;
        var at = sh.TrenchAt(st);
        // sign is -1 when the line runs against the trench's station direction. Left and right on
        // the line are then the opposite of the trench's offsets.
        int sign = sh.TrenchToM >= sh.TrenchFromM ? 1 : -1;
        // partner is the handle of the line's reserve line, or an empty string when there is none.
        var partner = plan.Line(lineId)?.ReserveId is { IsNull: false } rid ? CableLayout.HandleOf(rid) : "";
        // The main section is built once here so cable distances to each sibling can be measured
        // against it.
        var main = Build(tr, plan, seg, sh.Trench.Settings, cut, s, lineId);
        // Takes the other slots of this trench that carry cables and whose range covers the trench
        // station, keeping one segment per slot.
        foreach (var other in plan.Segments
            .Where(candidate => candidate.TrenchId == seg.TrenchId && candidate.Slot != seg.Slot &&
                        candidate.CableCount > 0 &&
                        candidate.FromM - 1e-6 <= at && at <= candidate.ToM + 1e-6)
            .GroupBy(candidate => candidate.Slot)
            .Select(g => g.First()))
        {
            // A layer with no width or depth cannot be drawn. It is reported through warn when a
            // list is given, and skipped.
            if (other.WidthMm <= 0 || other.TrenchDepthMm <= 0)
            {
                warn?.Add(SiblingWhy(other));
                continue;
            }
            // Offsets are in mm across the trench. With the current slot at 0 and the other at
            // 400, axis is 400: sign 1 gives Left false, and sign -1 gives -400, which makes Left
            // true.
            double axis = other.AxisOffsetMm - seg.AxisOffsetMm;
            var p = new Pair
            {
                Sec = Build(tr, plan, other, sh.Trench.Settings, cut, s, lineId),
                TrenchId = seg.TrenchId + " слот " + other.Slot.ToString(Inv),
                Layout = true,
                AxisMm = Math.Abs(axis),
                Left = sign * axis < 0,
                Caption = other.Title + ": " +
                    string.Join(", ", other.Cables.GroupBy(c => c.LineName)
                        .Select(g => g.Key + (g.First().Count <= 1 ? "" : GetString343() + g.First().Count))),
            };
            // third is the reserve line, but only when that reserve line has cables in this other
            // layer.
            var third = partner.Length > 0 &&
                        other.Cables.Any(c => c.LineId == partner)
                ? plan.Line(plan.Line(lineId)!.ReserveId)
                : null;
            if (plan.Line(lineId) is { } own && third != null)
            {
                p.Line = own.Name;
                p.PairLine = third.Name;
                bool cat = CableLayout.PairCatI(own, third);
                // The distance is cable to cable when both sections have the needed cables, and
                // otherwise the axis distance. Either way it is changed to metres for grading.
                double cdist = CableDistanceMm(main, p) is { } d
                    ? d / 1000 : Math.Abs(axis) / 1000;
                p.CableMm = cdist * 1000;
                var norms = CableLayout.Reference.Norms;
                // Grades the pair: at or beyond ReserveBetweenTrenchesM it no longer counts as a
                // reserve. A non-category-I pair gets the CYT() text. Otherwise it is graded as
                // tight below the cramped threshold and without margin above it, with a 1e-6
                // tolerance at each limit.
                string grade = cdist >= norms.ReserveBetweenTrenchesM - 1e-6 ? "уже не резерв"
                    : !cat ? CYT()
                    : cdist < norms.ReserveBetweenTrenchesCrampedM - 1e-6 ? "впритык" : "без запаса";
                p.Caption = $"{own.Name}↔{third.Name}: {other.Title}, {App.Num(cdist, tl())} м, {grade}" +
                            $" — резерв {CableLayout.ReserveBasis(cat)}.";
            }
            else
            {
                // A layer that does not hold the reserve line is drawn as a plain neighbour.
                p.Neighbour = true;
            }
            list.Add(p);
        }
        return list;
    }

    /// <summary>Почему слой не попал в разрез.</summary>
    private static string SiblingWhy(TrenchSegment other)
    {
        // Builds the text that explains why a layer was left out: the layer title, its lines with
        // counts, and the first warning about a stale section if one exists.
        var cables = string.Join(", ",
            other.Cables.GroupBy(c => c.LineName)
                .Select(g => g.Key + (g.First().Count <= 1 ? "" : GetString343() + g.First().Count)));
        var stale = other.Warnings.FirstOrDefault(w => w.Contains("разрез по ним") || w.Contains(BEq())) ?? "";
        return "слой «" + other.Title + "» лишний (" + cables + (stale.Length > 0 ? " — " + stale : "") + ")";
    }

    /// <summary>Ближайшие параллельные траншеи других линий в пределах <paramref name="maxM"/>.</summary>
    public static List<Pair> NeighboursAt(
        Transaction tr, KlPlan plan, ObjectId lineId, Point3d cut,
        TrenchSegment seg, ProjectSettings s, double maxM, Pair? pair, List<string> warn)
    {
        var list = new List<Pair>();
        // An empty list comes back unless the cut line is a polyline with positive length.
        if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline main || main.Length <= 0)
            return list;
        double mpu = s.MetersPerUnit ?? 1.0;
        var p0 = main.GetClosestPointTo(new Point3d(cut.X, cut.Y, main.Elevation), false);
        // The main direction is the tangent at the cut projected into XY and normalised. A
        // degenerate tangent gives no neighbours.
        var mainTangent = TangentAt(main, p0);
        var tangentLen = new Vector3d(mainTangent.X, mainTangent.Y, 0);
        if (tangentLen.Length < 1e-12) return list;
        var tangent = tangentLen.GetNormal();

        // Holds trench ids that are already drawn: the main trench and the pair's trench. Add
        // returning false below skips repeats, so each trench appears once, at its nearest point.
        var others = new HashSet<string>(StringComparer.Ordinal) { seg.TrenchId };
        if (pair?.TrenchId is { Length: > 0 } pid) others.Add(pid);
        // Lines that already have cables in this segment, and the cut line itself, are never taken
        // as neighbours.
        var cable = new HashSet<string>(seg.Cables.Select(c => c.LineId)) { CableLayout.HandleOf(lineId) };
        var cands = new List<(double, ObjectId, Point3d)>();
        foreach (var line in plan.Lines)
        {
            if (cable.Contains(CableLayout.HandleOf(line.Id))) continue;
            if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl || pl.Length <= 0)
                continue;
            var p1 = pl.GetClosestPointTo(new Point3d(p0.X, p0.Y, pl.Elevation), false);
            var dvec = new Vector3d(p1.X - p0.X, p1.Y - p0.Y, 0);
            // Keeps lines whose nearest point lies between 0.05 m and maxM from the cut.
            double dm = dvec.Length * mpu;
            if (dm < 0.05 || dm > maxM) continue;
            var lineTangent = TangentAt(pl, p1);
            var lineDir = new Vector3d(lineTangent.X, lineTangent.Y, 0);
            if (lineDir.Length < 1e-12) continue;
            lineDir = lineDir.GetNormal();
            // The absolute cross product of the two unit tangents is the sine of the angle between
            // them. A value of 0.5 or less keeps lines within 30° of parallel in either direction.
            if (Math.Abs(tangent.X * lineDir.Y - tangent.Y * lineDir.X) > 0.5) continue;
            // The cosine between the main direction and the offset must be 0.5 or less, so the
            // nearest point lies off to the side and not ahead of or behind the cut.
            if (Math.Abs(tangent.DotProduct(dvec.GetNormal())) > 0.5) continue;
            cands.Add((dm, line.Id, p1));
        }
        // Nearest candidates are handled first, so when two lines share a trench the closer point
        // is the one that gets drawn.
        foreach (var (dm, id, p1) in cands.OrderBy(t => t.Item1))
        {
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            var sg = SegmentAt(plan, id, CableLayout.DistAt(pl, new Point2d(p1.X, p1.Y)) * mpu,
                out var nsettings, out var nwhy);
            if (sg == null || !others.Add(sg.TrenchId)) continue;
            if (sg.WidthMm <= 0 || sg.TrenchDepthMm <= 0)
            {
                warn.Add(SiblingWhy(sg));
                continue;
            }
            var dv = p1 - p0;
            list.Add(new Pair
            {
                Sec = Build(tr, plan, sg, nsettings, p1, s, lineId),
                TrenchId = sg.TrenchId,
                Neighbour = true,
                AxisMm = dm * 1000,
                Left = tangent.X * dv.Y - tangent.Y * dv.X > 0,
                Line = plan.Line(id)?.Name ?? "",
                Caption = sg.Own ? sg.Title
                    : sg.Title + ": " + string.Join(", ", sg.Cables
                        .GroupBy(c => c.LineName)
                        .Select(g => g.Key + (g.First().Count <= 1 ? "" : GetString343() + g.First().Count))),
            });
        }
        return list;
    }

    /// <summary>Траншея парной линии, идущая рядом с местом разреза.</summary>
    public static Pair? PairAt(
        Transaction tr, KlPlan plan, ObjectId lineId, Point3d cut,
        TrenchSegment seg, ProjectSettings s, double maxM, out string warn)
    {
        warn = "";
        var line = plan.Line(lineId);
        // Works only for a line that has a reserve line in the plan, and only when both are
        // polylines.
        if (line == null || line.ReserveId.IsNull) return null;
        var pair = plan.Line(line.ReserveId);
        if (pair == null) return null;
        if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline main ||
            tr.GetObject(pair.Id, OpenMode.ForRead) is not Polyline pl) return null;
        double mpu = s.MetersPerUnit ?? 1.0;

        // When the reserve line already has a slot in this multi-slot trench's layout,
        // LayoutSiblings draws it, so it is not drawn a second time here.
        if (seg.Slots > 1 && plan.Layouts.TryGetValue(seg.TrenchId, out var lay) &&
            lay.Slot.ContainsKey(CableLayout.HandleOf(pair.Id))) return null;

        var p0 = main.GetClosestPointTo(new Point3d(cut.X, cut.Y, main.Elevation), false);
        var p1 = pl.GetClosestPointTo(new Point3d(p0.X, p0.Y, pl.Elevation), false);
        // Distance between the cut's foot point and the nearest point of the reserve line, in
        // metres. A pair farther than maxM is ignored.
        double dist = new Point2d(p0.X, p0.Y).GetDistanceTo(new Point2d(p1.X, p1.Y)) * mpu;
        if (dist > maxM) return null;

        var norms = CableLayout.Reference.Norms;
        // If the reserve line has cables in this very segment, no side section is drawn. Instead a
        // warning explains the pairing, worded by whether the pair is category I.
        if (seg.Cables.Any(c => c.LineId == CableLayout.HandleOf(pair.Id)))
        {
            warn = CableLayout.PairCatI(line, pair)
                ? $"{line.Name} и {pair.Name} тянут воздушную в одной траншее (пара), но условий нет; " +
                  $"{CableLayout.ReserveBasis(true)}"
                : $"Остаток кабеля {line.Name} ушёл в пару {pair.Name}: это " +
                  $"{CableLayout.ReserveBasis(false)}";
            return null;
        }
        var pairSeg = SegmentAt(plan, pair.Id, CableLayout.DistAt(pl, new Point2d(p1.X, p1.Y)) * mpu,
            out var pairSettings, out var pwhy);
        // The pair's segment must exist and have a positive width.
        if (pairSeg == null || pairSeg.WidthMm <= 0) return null;
        var psec = Build(tr, plan, pairSeg, pairSettings, p1, s, lineId);

        // Left is decided from the main line's tangent at the cut. If the parameter lookup throws,
        // the chord is used.
        Vector3d dir;
        try { dir = main.GetFirstDerivative(main.GetParameterAtPoint(p0)); }
        catch { dir = main.EndPoint - main.StartPoint; }
        var off = p1 - p0;
        bool cat = CableLayout.PairCatI(line, pair);
        var pr = new Pair
        {
            Sec = psec,
            Line = line.Name,
            PairLine = pair.Name,
            AxisMm = dist * 1000,
            Left = dir.X * off.Y - dir.Y * off.X > 0,
            TrenchId = pairSeg.TrenchId,
        };
        // cableDist starts as the axis distance. It is replaced by the cable-to-cable distance
        // when the cut line's own section can be built and both cables are found.
        double cableDist = dist;
        var cutSeg = SegmentAt(plan, lineId, CableLayout.DistAt(main, new Point2d(p0.X, p0.Y)) * mpu,
            out var cutSettings, out _);
        if (cutSeg != null && cutSeg.WidthMm > 0 &&
            CableDistanceMm(Build(tr, plan, cutSeg, cutSettings, p0, s, lineId), pr) is { } cdist)
        {
            pr.CableMm = cdist;
            cableDist = cdist / 1000;
        }
        // Uses the same grading as LayoutSiblings: the reserve threshold, then the category, then
        // the cramped threshold.
        string grade = cableDist >= norms.ReserveBetweenTrenchesM - 1e-6 ? "уже не резерв"
            : !cat ? CYT()
            : cableDist < norms.ReserveBetweenTrenchesCrampedM - 1e-6 ? "впритык" : "без запаса";
        // A warning is raised only for category-I pairs that meet closer than the reserve
        // distance.
        if (cat && cableDist < norms.ReserveBetweenTrenchesM - 1e-6)
            warn = $"На траншее линии {line.Name} написал резерв в другую траншею линии {pair.Name}, а встретились они в {App.Num(cableDist, tl())} м: " +
                   $"{grade} — {CableLayout.ReserveBasis(true)}.";
        pr.Caption = $"{line.Name} и {pair.Name} в одной траншее, {pairSeg.Title}, кабелями {App.Num(cableDist, tl())} м, оси {App.Num(dist, tl())} м — {grade}, {CableLayout.ReserveBasis(cat)}.";
        return pr;
    }

    /// <summary>Смещение левого края разреза пары от левого края основного разреза, мм.</summary>
    public static double PairOffsetMm(TrenchSection main, Pair pr) =>
        main.WidthMm / 2 + (pr.Left ? -pr.AxisMm : pr.AxisMm) - pr.Sec.WidthMm / 2;

    /// <summary>Расстояние между парными кабелями — не осями траншей.</summary>
    public static double? CableDistanceMm(TrenchSection main, Pair pr)
    {
        // Compares the main section's first non-reserve cable of the line with the pair's
        // non-reserve cable of the pair line, or any non-reserve cable. With a 1600 offset, b at
        // 200 and a at 300, the distance is 1500. Returns null when either cable is missing.
        var a = main.Cables.FirstOrDefault(c => !c.Reserve && c.LineName == pr.Line);
        var b = pr.Sec.Cables.FirstOrDefault(c => !c.Reserve && c.LineName == pr.PairLine)
            ?? pr.Sec.Cables.FirstOrDefault(c => !c.Reserve);
        return a == null || b == null
            ? null
            : Math.Abs(PairOffsetMm(main, pr) + b.XMm - a.XMm);
    }

    /// <summary>
    /// Looks near station st (drawing units) for a point where pl runs alongside pp. The distance
    /// there must be under 3 m, and the distances 2 m either side must differ by less than 0.02 m.
    /// It tries st first, then st±0.5, ±1, up to ±30 m, with the forward step before the backward
    /// one, and returns null when nothing fits.
    /// </summary>
    public static double? ParallelStation(Polyline pl, Polyline pp, double st, ProjectSettings s)
    {
        double len = pl.Length;
        double skip = s.ToUnits(5), w = s.ToUnits(2), tol = s.ToUnits(0.02);
        if (Of2(st)) return st;
        for (double d = s.ToUnits(0.5); d <= s.ToUnits(30); d += s.ToUnits(0.5))
        {
            if (Of2(st + d)) return st + d;
            if (Of2(st - d)) return st - d;
        }
        return null;

        // Clamps x to the line so the probes at x±w never fall off either end.
        double Of(double x)
        {
            var p = pl.GetPointAtDist(Math.Max(0, Math.Min(len, x)));
            return p.DistanceTo(pp.GetClosestPointTo(p, false));
        }

        // A station is accepted only 7 m or more (skip plus w) from both ends, so the ±w probes
        // stay on the straight part.
        bool Of2(double x) =>
            x >= skip + w && x <= len - skip - w &&
            Of(x) < s.ToUnits(3) &&
            Math.Abs(Of(x - w) - Of(x)) < tol && Math.Abs(Of(x + w) - Of(x)) < tol;
    }

    /// <summary>Просвет между стенками основной траншеи и траншеи пары, мм.</summary>
    public static double PairClearMm(TrenchSection main, Pair pr)
    {
        // Returns 0 unless both sides have the non-reserve cables that are used for distances.
        if (pr.Sec.Cables.FirstOrDefault(c => !c.Reserve) == null ||
            main.Cables.FirstOrDefault(c => !c.Reserve && c.LineName == pr.Line) == null)
            return 0;
        double off = PairOffsetMm(main, pr);
        // Wall offsets at full depth give the wall's outer edge at ground level, measured from the
        // main section's left edge.
        double mainLeft = -main.WallOffsetMm(main.DepthMm);
        double mainRight = main.WidthMm + main.WallOffsetMm(main.DepthMm);
        double pairLeft = off - pr.Sec.WallOffsetMm(pr.Sec.DepthMm);
        double pairRight = off + pr.Sec.WidthMm + pr.Sec.WallOffsetMm(pr.Sec.DepthMm);
        // For a pair on the right the clearance is its left edge minus the main right edge, and
        // the mirror for a pair on the left. A negative value means the trenches overlap.
        if (!pr.Left) return pairLeft - mainRight;
        return mainLeft - pairRight;
    }

    /// <summary>Размеры рисунка разреза вокруг точки вставки: влево, вправо, вверх, вниз.</summary>
    public static (double, double, double, double) Extents(TrenchSection sec, double k, double h)
    {
        // k changes millimetres into drawing units and h is the text height. The berm is 0.45
        // times the width, with the width taken as at least 500 mm. Extra text-height margins
        // leave room for dimensions, the title and the legend and notes rows below, two rows per
        // line.
        double berm = 0.45 * Math.Max(sec.WidthMm, 500) * k;
        double slope = sec.WallOffsetMm(sec.DepthMm) * k;
        return (berm + slope + 14 * h,
                sec.WidthMm * k + slope + berm + 12 * h,
                6 * h + (slope > 0 ? 3 * h : 0),
                sec.DepthMm * k + (9 + 2 * (sec.Legend.Count + sec.Notes.Count + (slope > 0 ? 2 : 0))) * h);
    }

    /// <summary>Вставляет рисунок разреза блоком в пространство модели.</summary>
    public static ObjectId Insert(
        Database db, Transaction tr, TrenchSection sec, Point3d at, double k, int scale,
        ProjectSettings s, string trenchKey, bool notes, Pair? pair = null,
        Point3d? cutAt = null, ObjectId cutLine = default, IReadOnlyList<Pair>? others = null)
    {
        // Text height in drawing units. Most layout gaps below are multiples of it, so the drawing
        // scales with the text.
        double h = s.ToUnits(s.TextHeightM);
        var style = Labels.EnsureTextStyle(tr, db);
        var dimStyle = Labels.EnsureDimStyle(tr, db, s);
        var layerId = Drawing.EnsureLayer(db, tr, CYz(), 7);
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
        string blockName;
        int counter = 1;
        // Picks the first free block name: the prefix followed by 1, 2, and so on.
        do blockName = CyA() + (counter++).ToString(Inv);
        while (bt.Has(blockName));
        var btr = new BlockTableRecord { Name = blockName, Origin = Point3d.Origin };
        var btrId = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        // Section geometry below is in millimetres from the main section's left bottom corner at
        // ground level. Pt scales by k and flips y so depth is drawn downward.
        double width = sec.WidthMm, depth = sec.DepthMm;
        double berm = 0.45 * Math.Max(width, 500);
        double wall = 0.25 * h;
        double slope = sec.WallOffsetMm(depth);
        // Tick length and step are text sizes divided by k, so hatch ticks keep the same drawn
        // size at any scale.
        double tick = 0.8 * h / k;
        double step = 1.2 * h / k;
        double dimGap = 3.2 * h;
        var legend = new List<string>();
        var placed = new List<(Pair Pair, double Off, double L, double R)>();
        var overlaps = new List<string>();
        // bands holds the horizontal spans (left, right, axis) already taken, in mm. The main
        // section takes its width plus the slope on both sides.
        var bands = new List<(double L, double R, double Mid)> { (-slope, width + slope, width / 2) };
        List<(double L, double R, double Mid)> order;

        // The pair and other sections are placed in order of axis distance, so nearer trenches
        // claim space first.
        foreach (var p in (pair != null ? new[] { pair } : Array.Empty<Pair>())
                     .Concat(others ?? Enumerable.Empty<Pair>())
                     .OrderBy(q => q.AxisMm))
        {
            double off = PairOffsetMm(sec, p);
            double pw = p.Sec.WallOffsetMm(p.Sec.DepthMm);
            double l = off - pw, r = off + p.Sec.WidthMm + pw;
            // A reserve pair is drawn only when both sections have the non-reserve cables that the
            // distance dimension needs.
            if (!p.Neighbour &&
                (p.Sec.Cables.FirstOrDefault(c => !c.Reserve) == null ||
                 sec.Cables.FirstOrDefault(c => !c.Reserve && c.LineName == p.Line) == null))
                continue;
            // A section that overlaps a placed band by more than 1 mm is not drawn. When nothing
            // matches, FirstOrDefault returns a zero band whose R is not greater than L, and the
            // section is placed. An overlap adds a legend line with the overlap width.
            var hit = bands.FirstOrDefault(b => l < b.R - 1 && r > b.L + 1);
            if (hit.R > hit.L)
            {
                double common = Math.Min(r, hit.R) - Math.Max(l, hit.L);
                overlaps.Add(!p.Neighbour
                    ? $"{Cya()}{p.Line}{CyB()}{App.Num(Math.Round(p.AxisMm), GetString342())}{Cyb()}{App.Num(width, GetString342())}{sh()}{App.Num(p.Sec.WidthMm, GetString342())}{CyC()}{App.Num(Math.Round(common), GetString342())}{Cyc()}{p.Caption}"
                    : $"{CyD()}{p.Caption}{Cyd()}{App.Num(Math.Round(p.AxisMm), GetString342())}{CyC()}{App.Num(Math.Round(common), GetString342())}{CyE()}");
            }
            else
            {
                bands.Add((l, r, off + p.Sec.WidthMm / 2));
                placed.Add((p, off, l, r));
            }
        }

        // Sorting by left edge gives the left-to-right order that edge checks, dimensions and
        // neighbour lookups use.
        order = bands.OrderBy(b => b.L).ToList();
        double left = Math.Min(0, order[0].L);
        double right = Math.Max(width + slope, order[^1].R);
        // A berm is drawn only on a side where the section is the outermost band, so berms never
        // run into a neighbour.
        DrawSection(sec, 0, 0, AtEdge(-slope, true), AtEdge(-slope, false));
        // Cable numbers continue from section to section. With a main maximum of 3 and a first
        // pair maximum of 2, the pair is numbered from 4 and the next section starts after 5.
        int numBase = sec.Cables.Count == 0 ? 0 : sec.Cables.Max(c => c.Number);
        var baseOf = new Dictionary<Pair, int>();
        foreach (var (p, off, l, _) in placed)
        {
            baseOf[p] = numBase;
            DrawSection(p.Sec, off, numBase, AtEdge(l, true), AtEdge(l, false));
            numBase += p.Sec.Cables.Count == 0 ? 0 : p.Sec.Cables.Max(c => c.Number);
        }

        // Each gap between neighbouring bands gets a ground line and a clear-distance dimension.
        // When neighbour or layout sections exist, an axis-to-axis dimension is added higher up.
        for (int i = 0; i + 1 < order.Count; i++)
        {
            double a = order[i].R, b = order[i + 1].L;
            AddEntity(new Line(Pt(a, 0), Pt(b, 0)));
            AddEntity(new RotatedDimension(0, Pt(a, 0), Pt(b, 0),
                new Point3d((Pt(a, 0).X + Pt(b, 0).X) / 2, 1.6 * h, 0),
                App.Num(Math.Round(b - a), GetString342()), dimStyle));
            if (placed.Any(x => x.Pair.Neighbour || x.Pair.Layout))
            {
                double m1 = order[i].Mid, m2 = order[i + 1].Mid;
                AddEntity(new RotatedDimension(0, Pt(m1, 0), Pt(m2, 0),
                    new Point3d((Pt(m1, 0).X + Pt(m2, 0).X) / 2, 3.6 * h, 0),
                    App.Num(Math.Round(m2 - m1), GetString342()), dimStyle));
            }
        }

        foreach (var (p, off, l, r) in placed)
        {
            foreach (var text in p.Sec.Legend)
            {
                // A pair's legend entries that match the numbering pattern get the same shift as
                // its cable labels, so the legend numbers match the drawing.
                var m = Regex.Match(text, Cye(), RegexOptions.Singleline);
                legend.Add(!m.Success
                    ? text
                    : (int.Parse(m.Groups[1].Value, Inv) + baseOf[p]).ToString(Inv) + m.Groups[2].Value);
            }
            // The next band toward the main section lies to the right of a left pair and to the
            // left of a right pair. gap is the clear distance to that band.
            int idx = order.FindIndex(b => Math.Abs(b.L - l) < 1e-6);
            var next = p.Left ? order[idx + 1] : order[idx - 1];
            double gap = p.Left ? next.L - r : l - next.R;
            // Neighbour and layout sections get a bottom-width dimension below their bottom.
            if (p.Neighbour || p.Layout)
                AddEntity(new RotatedDimension(0, Pt(off, p.Sec.DepthMm), Pt(off + p.Sec.WidthMm, p.Sec.DepthMm),
                    new Point3d(Pt(off + p.Sec.WidthMm / 2, 0).X, -p.Sec.DepthMm * k - dimGap, 0),
                    App.Num(p.Sec.WidthMm, GetString342()), dimStyle));
            if (p.Neighbour)
            {
                var norms = CableLayout.Reference.Norms;
                string head = $"{BEO()}{p.Caption}{mW()}{(p.Left ? BdZ() : Bdy())}{CyF()}{App.Num(Math.Round(p.AxisMm), GetString342())}{Cyf()}{App.Num(Math.Round(gap), GetString342())}{tM()}";
                // The neighbour legend ends with the GetString207() text when the gap meets
                // BetweenParallelTrenchesM. Otherwise it cites the norm value and document, with a
                // 1 mm tolerance.
                string tail = !(gap < norms.BetweenParallelTrenchesM * 1000 - 1)
                    ? GetString207()
                    : $"{CyG()}{App.Num(norms.BetweenParallelTrenchesM * 1000, GetString342())}{Cyg()}{norms.Document}{CyH()}";
                legend.Add(head + tail);
            }
            else
            {
                // For a reserve pair the dimension runs between the centres of the two cables,
                // placed above the higher of the two. The legend adds that distance and the clear
                // gap between the trenches.
                var other = p.Sec.Cables.FirstOrDefault(c => !c.Reserve && c.LineName == p.PairLine)
                    ?? p.Sec.Cables.First(c => !c.Reserve);
                var own = sec.Cables.First(c => !c.Reserve && c.LineName == p.Line);
                double top = Math.Min(own.TopMm, other.TopMm);
                var a = Pt(own.XMm, own.YMm);
                var b = Pt(off + other.XMm, other.YMm);
                double dist = Math.Abs(off + other.XMm - own.XMm);
                AddEntity(new RotatedDimension(0, a, b,
                    new Point3d((a.X + b.X) / 2, Pt(0, top).Y + 2.6 * h, 0),
                    App.Num(Math.Round(dist), GetString342()), dimStyle));
                legend.Add(p.Caption +
                    $"{Cyh()}{App.Num(Math.Round(dist), GetString342())}{CyI()}{App.Num(Math.Round(gap), GetString342())}{Cyi()}");
            }
        }
        legend.AddRange(overlaps);

        // Draws the section's own dimensions. LineAtMm acts as the row index of the dimension
        // line, spaced by dimGap.
        foreach (var d in sec.Dims)
        {
            var a = Pt(d.X1, d.Y1);
            var b = Pt(d.X2, d.Y2);
            // With sloped walls, right-hand vertical dimensions that start at ground level are
            // moved out to the top of the right slope.
            if (d.Vertical && d.LineAtMm > 0 && slope > 0)
            {
                if (Math.Abs(d.Y1) < 1e-6) a = Pt(width + slope, 0);
                if (Math.Abs(d.Y2) < 1e-6) b = Pt(width + slope, 0);
            }
            Point3d dimLine;
            double rotation;
            if (d.Vertical)
            {
                rotation = Math.PI / 2;
                // Positive rows sit to the right of everything drawn and negative rows to the
                // left. Horizontal positive rows go below the bottom, and the others 1.6 text
                // heights under their lower point.
                double x = d.LineAtMm > 0
                    ? right * k + berm * k * 0.25 + d.LineAtMm * dimGap
                    : d.LineAtMm * dimGap - berm * k * 0.25 - slope * k + left * k;
                dimLine = new Point3d(x, (a.Y + b.Y) / 2, 0);
            }
            else
            {
                rotation = 0;
                double y = d.LineAtMm > 0 ? -depth * k - d.LineAtMm * dimGap : Math.Min(a.Y, b.Y) - 1.6 * h;
                dimLine = new Point3d((a.X + b.X) / 2, y, 0);
            }
            AddEntity(new RotatedDimension(rotation, a, b, dimLine, d.Text, dimStyle));
        }

        // With sloped walls, the top width is dimensioned and the slope text is written along the
        // right wall. The text is rotated to the wall direction and moved off it along the normal.
        if (slope > 0)
        {
            AddEntity(new RotatedDimension(0, Pt(-slope, 0), Pt(width + slope, 0),
                new Point3d(width * k / 2, 1.8 * h, 0),
                App.Num(Math.Round(sec.TopWidthMm), GetString342()), dimStyle));
            var foot = Pt(width, depth);
            var edge = Pt(width + slope, 0);
            var along = (edge - foot).GetNormal();
            var normal = new Vector3d(-along.Y, along.X, 0);
            AddText(edge + (foot - edge) * 0.3 + normal * (0.5 * h + 0.45 * h),
                sec.SlopeM > 0 ? SlopeNorms.Text(sec.SlopeM) : CyJ() + App.Num(sec.SlopeDeg, eX()) + ahK(),
                0.9 * h, AttachmentPoint.MiddleCenter, 0, Math.Atan2(along.Y, along.X));
        }

        // Выноски слоёв: песок, защита, грунт — к тому разрезу, что стоит слева.
        var lsec = sec;
        // lox is the horizontal offset of the section that gets the layer leaders. It is the main
        // section unless the leftmost band belongs to a placed pair.
        double lox = 0;
        var leftmost = placed.FirstOrDefault(x => Math.Abs(x.L - order[0].L) < 1e-6);
        if (Math.Abs(order[0].L + slope) > 1e-6 && leftmost.Pair != null)
        {
            lsec = leftmost.Pair.Sec;
            lox = leftmost.Off;
        }
        double lW = lsec.WidthMm;
        double lH = lsec.DepthMm;
        // Sand exists when its top is more than 1 mm above the bottom. The backfill region runs
        // from ground level down to the higher of the protection and the sand top.
        bool sand = lsec.SandTopMm < lH - 1;
        bool hasProt = lsec.ProtectionText.Length > 0;
        double fillBottom = Math.Min(hasProt ? lsec.ProtectionYMm : lH, sand ? lsec.SandTopMm : lH);
        double hMm = h / k;
        // band is the drawn thickness of the protection slab in mm, capped at the sand top. It is
        // 0 for the afx() kind, which is drawn as a line.
        double band = hasProt && lsec.Protection != afx() ? Math.Min(0.9 * h / k, lsec.SandTopMm) : 0;
        // Obstacle circles for the leaders: a cable in a pipe uses the pipe centre, and the radius
        // is half the cable's outer size.
        List<(double X, double Y, double R)> cab = lsec.Cables
            .Select(c => (c.XMm, c.PipeOuterMm.HasValue ? c.PipeYMm : c.YMm, c.OuterMm / 2))
            .ToList();
        // Backfill is always labelled, and protection and sand only when present. Items with no
        // candidate points are dropped.
        var items = new List<(string Text, List<Point3d> Points)> { (Cyj(), Candidates(0, fillBottom, false)) };
        if (hasProt) items.Add((lsec.ProtectionText, Candidates(0, 0, true)));
        if (sand) items.Add((CyK(), Candidates(lsec.SandTopMm, lH, false)));
        items.RemoveAll(it => it.Points.Count == 0);
        double lowest = sec.Dims
            .Where(d => d.Vertical && d.LineAtMm < 0)
            .SelectMany(d => new[] { d.Y1, d.Y2 })
            .DefaultIfEmpty(depth)
            .Min() * k - 0.4 * h;
        double firstRow = 2.5 * h;
        // Rows are spread to fill the space down to the left-hand dimensions, clamped to 1.35–1.9
        // text heights. With h = 1, lowest = 6.5 and three items, (6.5 - 2.5) / 2 = 2 is clamped
        // to 1.9.
        double rowStep = items.Count > 1
            ? Math.Max(1.35 * h, Math.Min(1.9 * h, (lowest - firstRow) / (items.Count - 1)))
            : 0;
        // Gathers what leaders must avoid from the entities already in the block: dimension lines,
        // and solid edges. Grey (colour 8) lines and polyline edges shorter than half a text
        // height are left out.
        var dimLines = new List<(Point3d, Point3d)>();
        var image = new List<(Point3d, Point3d)>();
        foreach (ObjectId id in btr)
        {
            var obj = tr.GetObject(id, OpenMode.ForRead);
            if (obj is RotatedDimension rd)
            {
                bool vert = Math.Abs(Math.Sin(rd.Rotation)) > 0.5;
                var x1 = rd.XLine1Point;
                var x2 = rd.XLine2Point;
                var dl = rd.DimLinePoint;
                dimLines.Add(vert
                    ? (new Point3d(dl.X, x1.Y, 0), new Point3d(dl.X, x2.Y, 0))
                    : (new Point3d(x1.X, dl.Y, 0), new Point3d(x2.X, dl.Y, 0)));
            }
            else if (obj is Line ln)
            {
                if (ln.ColorIndex != 8) image.Add((ln.StartPoint, ln.EndPoint));
            }
            else if (obj is Polyline poly)
            {
                // The condition adds the closing edge for closed polylines, and the modulo wraps
                // its end back to vertex 0.
                for (int i = 0; i + 1 < poly.NumberOfVertices || poly.Closed && i < poly.NumberOfVertices; i++)
                {
                    var a = poly.GetPoint3dAt(i);
                    var b = poly.GetPoint3dAt((i + 1) % poly.NumberOfVertices);
                    if (a.DistanceTo(b) > 0.5 * h) image.Add((a, b));
                }
            }
        }
        // Direction of the label section's left wall from ground to bottom. Leaders must meet it
        // at 15° or more.
        var wallDir = (Pt(lox, lH) - Pt(lox + LeftWallAt(0), 0)).GetNormal();

        // Moves the label column left from the leftmost band in half-text-height steps, up to 30
        // heights. At each x, every item takes its nearest candidate that passes the angle and
        // placement tests. The first x where all items succeed and no leaders cross wins;
        // otherwise the start column and first candidates are kept.
        double startX = order[0].L * k - 0.4 * h;
        double labelX = startX;
        var targets = items.Select(it => it.Points[0]).ToList();
        for (double dx = 0; dx <= 30 * h; dx += 0.5 * h)
        {
            double x = startX - dx;
            var picked = new List<Point3d>();
            bool ok = true;
            for (int i = 0; i < items.Count && ok; i++)
            {
                var from = new Point3d(x, -(firstRow + i * rowStep), 0);
                var best = items[i].Points
                    .Where(t => WallAngle(from, t) >= 15)
                    .OrderBy(t => t.DistanceTo(from))
                    .FirstOrDefault(t => CanPlaceLabel(from, t));
                // FirstOrDefault gives the default point when no candidate fits, and that counts
                // as failure for this column.
                if (best == default(Point3d)) ok = false;
                else picked.Add(best);
            }
            if (!ok) continue;
            bool crossed = false;
            for (int i = 0; i < picked.Count; i++)
                for (int j = i + 1; j < picked.Count; j++)
                    if (SegmentsCross(new Point3d(x, -(firstRow + i * rowStep), 0), picked[i],
                                      new Point3d(x, -(firstRow + j * rowStep), 0), picked[j]))
                        crossed = true;
            if (!crossed)
            {
                labelX = x;
                targets = picked;
                break;
            }
        }
        // Each label is right-aligned at the column above a grey shelf as wide as the text, or 0.7
        // text heights per character when ActualWidth is 0. A grey leader and a round dot mark the
        // target, the dot being a closed two-vertex polyline with bulge 1.
        for (int i = 0; i < items.Count; i++)
        {
            double y = -(firstRow + i * rowStep);
            var label = AddText(new Point3d(labelX - 0.2 * h, y + 0.15 * h, 0), items[i].Text, h,
                AttachmentPoint.BottomRight);
            double tw = label.ActualWidth > 0 ? label.ActualWidth : 0.7 * h * items[i].Text.Length;
            AddEntity(new Line(new Point3d(labelX - tw - 0.4 * h, y, 0), new Point3d(labelX, y, 0)), 8);
            AddEntity(new Line(new Point3d(labelX, y, 0), targets[i]), 8);
            var dot = new Polyline { Closed = true, ConstantWidth = 0.3 * h };
            dot.AddVertexAt(0, new Point2d(targets[i].X - 0.075 * h, targets[i].Y), 1, 0, 0);
            dot.AddVertexAt(1, new Point2d(targets[i].X + 0.075 * h, targets[i].Y), 1, 0, 0);
            AddEntity(dot, 8);
        }

        // Titles of neighbour and layout sections are added to the main title from left to right,
        // with the BER() text removed from each.
        var titles = placed
            .Where(x => x.Pair.Neighbour || x.Pair.Layout)
            .OrderBy(x => x.Off)
            .Select(x => x.Pair.Sec.Title.Replace(BER(), ""))
            .ToList();
        string title = titles.Count == 0 ? sec.Title : sec.Title + Cyk() + string.Join(Fc(), titles);
        // The title sits higher when a slope dimension and a neighbour dimension row take space
        // above ground.
        AddText(new Point3d((left + right) / 2 * k, ((slope > 0 ? 6.4 : 3.2) + (titles.Count > 0 ? 2.6 : 0)) * h, 0),
            $"{title}{Bhu()}{scale}{dd()}", 1.3 * h, AttachmentPoint.BottomCenter);

        // Notes text: the main legend, then the pair and overlap lines, then the builder notes if
        // requested, then slope information.
        var lines = new List<string>(sec.Legend);
        lines.AddRange(legend);
        if (notes) lines.AddRange(sec.Notes);
        if (slope > 0)
            lines.Add($"{CyL()}{SlopeNorms.Text(sec.SlopeM)}{Cyl()}{App.Num(sec.SlopeDeg, eX())}{CyM()}{App.Num(Math.Round(sec.TopWidthMm), GetString342())}{Cym()}{sec.SlopeSource}{CyN()}");
        else if (notes && sec.SlopeSource.Length > 0)
            lines.Add(Cyn() + sec.SlopeSource + GetString207());
        // The notes block starts at the far left below the deepest drawn section and spans the
        // whole drawing width.
        if (lines.Count > 0)
            AddText(new Point3d((left - berm - slope) * k,
                    -Math.Max(depth, placed.Select(x => x.Pair.Sec.DepthMm).DefaultIfEmpty(0).Max()) * k - 3.2 * dimGap, 0),
                string.Join(Fr(), lines), 0.9 * h, AttachmentPoint.TopLeft,
                (right - left + 2 * slope) * k + 2 * berm * k + 20 * h);

        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        // The reference is rotated to the current view angle.
        var blockRef = new BlockReference(at, btrId) { LayerId = layerId, Rotation = GetViewAngle(db) };
        var result = Tables.AppendEntityByLayer(db, tr, ms, blockRef);
        var data = new Dictionary<string, string>
        {
            [Bzr()] = trenchKey,
            [CyO()] = scale.ToString(Inv),
            [Ev()] = sec.Title,
        };
        // The cut point and station (in metres) are stored so Refresh and Placed can rebuild the
        // section at the same place later.
        if (cutAt.HasValue)
        {
            var cutPt = cutAt.Value;
            data[apu()] = cutPt.X.ToString(Qm(), Inv);
            data[apV()] = cutPt.Y.ToString(Qm(), Inv);
            if (!cutLine.IsNull && tr.GetObject(cutLine, OpenMode.ForRead) is Polyline cutPl)
            {
                data[aHz()] = CableLayout.HandleOf(cutLine);
                data[ahA()] = (CableLayout.DistAt(cutPl, new Point2d(cutPt.X, cutPt.Y)) * (s.MetersPerUnit ?? 1.0))
                    .ToString(eW(), Inv);
            }
        }
        if (pair != null)
        {
            data[aha()] = pair.AxisMm.ToString(GetString342(), Inv);
            data[Cyo()] = PairClearMm(sec, pair).ToString(GetString342(), Inv);
        }
        // k is stored so a rebuild keeps the same drawn size. The notes flag is stored as one of
        // two strings, and Refresh treats any value other than GetString342() as notes on.
        data[CyP()] = k.ToString(Qm(), Inv);
        data[EG()] = notes ? GetString13() : GetString342();
        NzStore.Write(tr, blockRef, aPH(), data, default);
        return result;

        // Turns section millimetres into block coordinates: both axes are scaled by k and depth
        // goes in negative y.
        Point3d Pt(double x, double y) => new Point3d(x * k, -y * k, 0);

        // Colour 256 is ByLayer and 8 marks grey helper geometry, which the leader and label
        // checks look for.
        ObjectId AddEntity(Entity e, short color = 256)
        {
            e.Layer = GetString342();
            e.ColorIndex = color;
            var id = btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            return id;
        }

        // Text goes through FontSafe.Clean first. A nonzero angle sets the direction vector, and a
        // positive width turns on wrapping.
        MText AddText(Point3d pos, string text, double height, AttachmentPoint attach,
            double textWidth = 0, double angle = 0)
        {
            var t = new MText
            {
                Contents = FontSafe.Clean(text),
                TextHeight = height,
                TextStyleId = style,
                Attachment = attach,
                Location = pos,
            };
            if (angle != 0) t.Direction = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
            if (textWidth > 0) t.Width = textWidth;
            AddEntity(t);
            return t;
        }

        // Any exception while hatching is logged and drawing goes on, so one bad hatch does not
        // stop the insert.
        void AddHatch(ObjectId boundary, string pattern, double patternScale)
        {
            try
            {
                var hatch = new Hatch();
                AddEntity(hatch, 8);
                hatch.SetHatchPattern(HatchPatternType.PreDefined, pattern);
                hatch.PatternScale = patternScale;
                hatch.SetHatchPattern(HatchPatternType.PreDefined, pattern);
                hatch.Associative = false;
                hatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection { boundary });
                hatch.EvaluateHatch(true);
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, Dvt(), DvU());
            }
        }

        // Draws one section shifted ox mm to the right: berms with ground ticks, the wall outline,
        // sand hatch, protection, pipes, cables and numbered labels. numShift is added to every
        // cable number.
        void DrawSection(TrenchSection ts, double ox, int numShift, bool leftBerm = true, bool rightBerm = true)
        {
            double tw = ts.WidthMm;
            double td = ts.DepthMm;
            double tb = 0.45 * Math.Max(tw, 500);
            double ws = ts.WallOffsetMm(td);
            // WallOffsetMm takes a height above the bottom: td gives the ground-level offset and
            // td minus SandTopMm gives the offset at the sand top.
            double wsSand = ts.WallOffsetMm(td - ts.SandTopMm);
            if (leftBerm)
            {
                AddEntity(new Line(Off(-ws - tb, 0), Off(-ws, 0)));
                for (double x = -ws - tb + step; x < -ws - step / 2; x += step)
                    AddEntity(new Line(Off(x, 0), Off(x - tick, tick)), 8);
            }
            if (rightBerm)
            {
                AddEntity(new Line(Off(tw + ws, 0), Off(tw + ws + tb, 0)));
                for (double x = tw + ws + step; x < tw + ws + tb; x += step)
                    AddEntity(new Line(Off(x, 0), Off(x - tick, tick)), 8);
            }
            AddEntity(CreatePolyline(false, wall,
                new[] { Off(-ws, 0), Off(0, td), Off(tw, td), Off(tw + ws, 0) }));
            if (ts.SandTopMm < td - 1)
            {
                var sandId = AddEntity(CreatePolyline(true, 0, new[]
                {
                    Off(-wsSand, ts.SandTopMm), Off(tw + wsSand, ts.SandTopMm), Off(tw, td), Off(0, td),
                }), 8);
                AddHatch(sandId, Dvu(), Math.Max(1e-6, 0.03 * h));
            }
            // The afx() protection kind is drawn as a thick red line. Any other kind with text,
            // apart from pp(), becomes a hatched slab bh thick above ProtectionYMm.
            if (ts.Protection == afx())
            {
                AddEntity(CreatePolyline(false, 0.35 * h, new[]
                {
                    Off(ts.ProtectionX1Mm, ts.ProtectionYMm), Off(ts.ProtectionX2Mm, ts.ProtectionYMm),
                }), 1);
            }
            else if (ts.Protection != pp() && ts.ProtectionText.Length > 0)
            {
                double bh = Math.Min(0.9 * h / k, ts.SandTopMm);
                var protId = AddEntity(CreatePolyline(true, 0, new[]
                {
                    Off(ts.ProtectionX1Mm, ts.ProtectionYMm - bh), Off(ts.ProtectionX2Mm, ts.ProtectionYMm - bh),
                    Off(ts.ProtectionX2Mm, ts.ProtectionYMm), Off(ts.ProtectionX1Mm, ts.ProtectionYMm),
                }));
                AddHatch(protId, DvV(), Math.Max(1e-6, 0.35 * h));
            }
            foreach (var c in ts.Cables)
            {
                // A pipe draws its outer circle and a grey inner circle. The cable circle
                // (magenta) is drawn only for non-reserve cables.
                if (c.PipeOuterMm is { } outer)
                {
                    AddEntity(new Circle(Off(c.XMm, c.PipeYMm), Vector3d.ZAxis, outer / 2 * k));
                    if (c.PipeInnerMm is { } inner)
                        AddEntity(new Circle(Off(c.XMm, c.PipeYMm), Vector3d.ZAxis, inner / 2 * k), 8);
                }
                if (!c.Reserve)
                    AddEntity(new Circle(Off(c.XMm, c.YMm), Vector3d.ZAxis, c.DiameterMm / 2 * k), 6);
                string number = (c.Number + numShift).ToString(Inv) + (c.Reserve ? Crg() : "");
                // The label moves to the left of the cable when its estimated width (0.48 text
                // heights per character plus a gap) would pass the right wall at the cable's top.
                bool flip = c.XMm + (0.25 * h + 0.48 * h * number.Length) / k >
                            tw + ts.WallOffsetMm(td - c.TopMm) - 0.15 * h / k;
                AddText(Off(c.XMm, c.TopMm) + new Vector3d((flip ? -0.25 : 0.25) * h, 0.35 * h, 0),
                    number, 0.8 * h, flip ? AttachmentPoint.BottomRight : AttachmentPoint.BottomLeft);
            }

            Point3d Off(double x, double y) => Pt(ox + x, y);
        }

        // Tells whether a band with left edge l is the leftmost or rightmost band, matched to
        // 1e-6.
        bool AtEdge(double l, bool leftSide) => leftSide
            ? Math.Abs(order[0].L - l) < 1e-6
            : Math.Abs(order[^1].L - l) < 1e-6;

        // y is depth from ground; the wall x comes from the height above the bottom, lH minus y.
        double LeftWallAt(double y) => -lsec.WallOffsetMm(lH - y);

        double RightWallAt(double y) => lW + lsec.WallOffsetMm(lH - y);

        // Clearance is the smallest distance from a point to the walls, the top and bottom of the
        // region, any cable circle, and, unless the point is on the protection, the slab's
        // underside.
        double Clearance(double x, double y, double top, double bottom, bool onProt)
        {
            double c = Math.Min(SegmentDistance(x, y, LeftWallAt(0), 0, 0, lH),
                                SegmentDistance(x, y, lW, lH, RightWallAt(0), 0));
            c = Math.Min(c, Math.Min(y - top, bottom - y));
            foreach (var q in cab)
                c = Math.Min(c, Math.Sqrt((x - q.X) * (x - q.X) + (y - q.Y) * (y - q.Y)) - q.R);
            if (hasProt && !onProt)
                c = Math.Min(c, SegmentDistance(x, y, lsec.ProtectionX1Mm, lsec.ProtectionYMm - band,
                    lsec.ProtectionX2Mm, lsec.ProtectionYMm - band));
            return c;
        }

        // On the protection, it samples 39 points along the slab's centre line and checks only
        // walls and cables. Otherwise it samples a 13 by 27 grid between the walls. Points with at
        // least one text height of clearance are kept; if none qualify, the best ones are kept.
        // The result is in block coordinates, shifted by lox.
        List<Point3d> Candidates(double top, double bottom, bool onProt)
        {
            var samples = new List<(double X, double Y, double Clear)>();
            if (onProt)
            {
                double y = lsec.ProtectionYMm - band / 2;
                for (int i = 1; i < 40; i++)
                {
                    double x = lsec.ProtectionX1Mm + (lsec.ProtectionX2Mm - lsec.ProtectionX1Mm) * i / 40.0;
                    double c = Math.Min(x - LeftWallAt(y), RightWallAt(y) - x);
                    foreach (var q in cab)
                        c = Math.Min(c, Math.Sqrt((x - q.X) * (x - q.X) + (y - q.Y) * (y - q.Y)) - q.R);
                    samples.Add((x, y, c));
                }
            }
            else
            {
                for (int i = 1; i < 14; i++)
                {
                    double y = top + (bottom - top) * i / 14.0;
                    for (int j = 1; j < 28; j++)
                    {
                        double x = LeftWallAt(y) + (RightWallAt(y) - LeftWallAt(y)) * j / 28.0;
                        samples.Add((x, y, Clearance(x, y, top, bottom, false)));
                    }
                }
            }
            if (samples.Count == 0) return new List<Point3d>();
            var good = samples.Where(sample => sample.Clear >= hMm - 1e-6).ToList();
            if (good.Count == 0)
            {
                double best = samples.Max(sample => sample.Clear);
                good = samples.Where(sample => sample.Clear >= best - 1e-6).ToList();
            }
            return good.Select(sample => Pt(lox + sample.X, sample.Y)).ToList();
        }

        // Returns the longest run, in 0.1-text-height steps, over which the segment a–b stays
        // within 0.25 text heights of some image edge. Edges outside the padded bounding box are
        // skipped, and the search stops once the worst run passes limit.
        double OverlapAlong(Point3d a, Point3d b, double limit = double.MaxValue)
        {
            double len = a.DistanceTo(b);
            double worst = 0;
            double pad = 0.3 * h;
            double x0 = Math.Min(a.X, b.X) - pad, x1 = Math.Max(a.X, b.X) + pad;
            double y0 = Math.Min(a.Y, b.Y) - pad, y1 = Math.Max(a.Y, b.Y) + pad;
            foreach (var (p, q) in image)
            {
                if (Math.Max(p.X, q.X) < x0 || Math.Min(p.X, q.X) > x1 ||
                    Math.Max(p.Y, q.Y) < y0 || Math.Min(p.Y, q.Y) > y1) continue;
                if (worst > limit) break;
                double run = 0;
                for (double t = 0; t <= len; t += 0.1 * h)
                {
                    var m = a + (b - a) * (len < 1e-9 ? 0 : t / len);
                    run = SegmentDistance(m.X, m.Y, p.X, p.Y, q.X, q.Y) < 0.25 * h ? run + 0.1 * h : 0;
                    worst = Math.Max(worst, run);
                }
            }
            return worst;
        }

        // Angle in degrees, from 0 to 90, between the leader and the wall, whichever way either
        // one points.
        double WallAngle(Point3d a, Point3d b) =>
            Math.Acos(Math.Min(1, Math.Abs((b - a).GetNormal().DotProduct(wallDir)))) * 180 / Math.PI;

        // A leader passes if it clears every cable circle by 0.15 text heights, crosses no
        // dimension line, and runs along drawing lines for no more than 0.8 text heights.
        bool CanPlaceLabel(Point3d a, Point3d b) =>
            cab.All(c => SegmentDistance(lox * k + c.X * k, -c.Y * k, a.X, a.Y, b.X, b.Y) > c.R * k + 0.15 * h) &&
            dimLines.All(d => !SegmentsCross(a, b, d.Item1, d.Item2)) &&
            OverlapAlong(a, b, 0.8 * h) <= 0.8 * h;
    }

    /// <summary>Тексты рисунка, которые перекрыты линиями, размерами или кабелями,
    /// и выноски, пересекающие друг друга или идущие вдоль линий.</summary>
    internal static string ExtractLabels(Transaction tr, BlockReference br, double h)
    {
        // Collects the block's texts, lines, polyline edges, circles and dimension lines. It then
        // reports texts hit by any of them, leaders that cross, leaders that run along solid edges
        // for more than one text height, and leaders that cross dimension lines. The findings are
        // joined with duplicates removed.
        var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
        var texts = new List<(string, Extents3d, Matrix3d)>();
        var segments = new List<(Point3d, Point3d, string)>();
        var leaders = new List<(Point3d, Point3d)>();
        var solid = new List<(Point3d, Point3d, string)>();
        var dims = new List<(Point3d, Point3d, string)>();
        var circles = new List<Extents3d>();
        foreach (ObjectId id in btr)
        {
            var ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
            if (ent is MText mtext)
            {
                try
                {
                    double angle = Math.Atan2(mtext.Direction.Y, mtext.Direction.X);
                    // A rotated MText is measured on a copy turned to horizontal about its
                    // location. toText is stored so the segments tested against it are moved into
                    // the same frame. A text whose extents throw is skipped.
                    if (Math.Abs(angle) < 1e-9)
                    {
                        texts.Add((mtext.Text, mtext.GeometricExtents, Matrix3d.Identity));
                    }
                    else
                    {
                        var toText = Matrix3d.Rotation(-angle, Vector3d.ZAxis, mtext.Location);
                        using var copy = (MText)mtext.Clone();
                        copy.TransformBy(toText);
                        texts.Add((mtext.Text, copy.GeometricExtents, toText));
                    }
                }
                catch
                {
                }
            }
            else if (ent is Line ln)
            {
                segments.Add((ln.StartPoint, ln.EndPoint, Cjb()));
                // Grey lines longer than two text heights count as leaders. Shorter grey lines,
                // such as ticks and shelves, are neither leaders nor solid.
                if (ln.ColorIndex == 8 && ln.Length > 2 * h)
                    leaders.Add((ln.StartPoint, ln.EndPoint));
                else if (ln.ColorIndex != 8)
                    solid.Add((ln.StartPoint, ln.EndPoint, Cjb()));
            }
            else if (ent is Polyline pl)
            {
                for (int i = 0; i + 1 < pl.NumberOfVertices || pl.Closed && i < pl.NumberOfVertices; i++)
                {
                    var edge = (pl.GetPoint3dAt(i), pl.GetPoint3dAt((i + 1) % pl.NumberOfVertices), Cyp());
                    segments.Add(edge);
                    if (edge.Item1.DistanceTo(edge.Item2) > 0.5 * h) solid.Add(edge);
                }
            }
            else if (ent is Circle circle)
            {
                circles.Add(circle.GeometricExtents);
            }
            else if (ent is RotatedDimension rd)
            {
                bool vert = Math.Abs(Math.Sin(rd.Rotation)) > 0.5;
                var x1 = rd.XLine1Point;
                var x2 = rd.XLine2Point;
                var dl = rd.DimLinePoint;
                var e1 = vert ? new Point3d(dl.X, x1.Y, 0) : new Point3d(x1.X, dl.Y, 0);
                var e2 = vert ? new Point3d(dl.X, x2.Y, 0) : new Point3d(x2.X, dl.Y, 0);
                string what = CyQ() + rd.DimensionText;
                // Each dimension adds its two extension lines and then its dimension line, so
                // every third entry, starting at index 2, is a dimension line.
                dims.Add((x1, e1, what));
                dims.Add((x2, e2, what));
                dims.Add((e1, e2, what));
                try { _ = rd.GeometricExtents; }
                catch { }
            }
        }

        var found = new List<string>();
        double pad = 0.05 * h;
        foreach (var (text, ext, toText) in texts)
        {
            // Long texts such as the notes block are skipped. Reported texts are cut to 24
            // characters.
            if (text.Length > 120) continue;
            // The box is shrunk by pad so a segment that only touches the text's edge does not
            // count as a hit.
            var box = new Extents3d(ext.MinPoint + new Vector3d(pad, pad, 0), ext.MaxPoint - new Vector3d(pad, pad, 0));
            string shown = text.Length > 24 ? text.Substring(0, 24) + mt() : text;
            var hits = segments.Where(q => Hits(q.Item1, q.Item2)).Select(q => q.Item3)
                .Concat(dims.Where(q => Hits(q.Item1, q.Item2)).Select(q => q.Item3))
                .Distinct()
                .ToList();
            // Circles are compared by bounding-box overlap in block coordinates, without the
            // text's rotation.
            if (circles.Any(c => c.MinPoint.X < box.MaxPoint.X && c.MaxPoint.X > box.MinPoint.X &&
                                 c.MinPoint.Y < box.MaxPoint.Y && c.MaxPoint.Y > box.MinPoint.Y))
                hits.Add(YB());
            if (hits.Count > 0)
                found.Add(GetString205() + shown + Cyq() + string.Join(GetString223(), hits));

            bool Hits(Point3d a, Point3d b) =>
                SegmentIntersectsBox(a.TransformBy(toText), b.TransformBy(toText), box);
        }

        for (int i = 0; i < leaders.Count; i++)
        {
            for (int j = i + 1; j < leaders.Count; j++)
                if (SegmentsCrossStrictly(leaders[i].Item1, leaders[i].Item2, leaders[j].Item1, leaders[j].Item2))
                    found.Add(CyR());
            var (a, b) = leaders[i];
            double len = a.DistanceTo(b);
            double probe = 0.1 * h;
            foreach (var edge in solid)
            {
                double run = 0, worst = 0;
                for (double t = 0; t <= len; t += probe)
                {
                    var m = a + (b - a) * (len < 1e-9 ? 0 : t / len);
                    double dist = SegmentDistance(m.X, m.Y, edge.Item1.X, edge.Item1.Y, edge.Item2.X, edge.Item2.Y);
                    run = dist < 0.25 * h ? run + probe : 0;
                    worst = Math.Max(worst, run);
                }
                if (worst > 1 * h)
                {
                    found.Add($"{Cyr()}{edge.Item3}{CyS()}{(worst / h).ToString(qB())}{Nh()}");
                    break;
                }
            }
            // Starting at 2 and stepping by 3 visits only dimension lines, skipping extension
            // lines.
            for (int d = 2; d < dims.Count; d += 3)
            {
                if (SegmentsCrossStrictly(leaders[i].Item1, leaders[i].Item2, dims[d].Item1, dims[d].Item2))
                {
                    found.Add(Cys() + dims[d].Item3);
                    break;
                }
            }
        }
        return string.Join(Fc(), found.Distinct());
    }

    /// <summary>Перерисовывает разрезы, в которых лежат кабели изменённых линий.</summary>
    public static int RebuildFor(Database db, ProjectSettings s, ICollection<string> changed)
    {
        // Runs in its own transaction and commits it. It redraws sections whose segment holds
        // cables of a changed line, or whose cut line's reserve line changed.
        using var tr = db.TransactionManager.StartTransaction();
        int count = Refresh(db, tr, s, CableLayout.Plan(db, tr, s),
            (seg, line, _) => seg.Cables.Any(c => changed.Contains(c.LineId)) ||
                              changed.Contains(CableLayout.HandleOf(line.ReserveId)));
        tr.Commit();
        return count;
    }

    /// <summary>Перерисовывает разрезы, заголовок которых уже не совпадает с траншеей.</summary>
    public static int RetitleStale(Database db, Transaction tr, ProjectSettings s, KlPlan plan) =>
        Refresh(db, tr, s, plan, (seg, _, data) =>
        {
            // Insert writes the BER() text followed by the title and sometimes appends neighbour
            // titles after the GetString149() text, so a stored title that starts that way is
            // still current.
            string title = data.GetValueOrDefault(Ev()) ?? "";
            string now = BER() + seg.Title;
            return title != now && !title.StartsWith(now + GetString149(), StringComparison.Ordinal);
        });

    /// <summary>Удаляет разрезы, траншеи которых больше нет.</summary>
    public static int Orphans(Database db, Transaction tr, ProjectSettings s, KlPlan plan)
    {
        // Refresh first rebuilds sections whose segment still resolves; the model-space sweep then
        // erases section blocks whose trench key no longer maps to an object, along with their
        // definition once nothing references it.
        int count = Refresh(db, tr, s, plan, (_, _, data) => TrenchLost(data));
        foreach (var id in ((BlockTableRecord)tr.GetObject(
                     SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().ToList())
        {
            if (id.IsErased || id.ObjectClass.DxfName != fn()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference old) continue;
            var data = NzStore.Read(tr, old);
            if (data == null || data.GetValueOrDefault(Nw()) != aPH() || !TrenchLost(data)) continue;
            var defId = old.BlockTableRecord;
            old.UpgradeOpen();
            old.Erase();
            if (tr.GetObject(defId, OpenMode.ForRead) is BlockTableRecord def &&
                def.GetBlockReferenceIds(true, false).Count == 0)
            {
                def.UpgradeOpen();
                def.Erase();
            }
            count++;
        }
        return count;

        // Only shared trench keys can be lost: an empty key or an "ОТД" own-trench key is never
        // treated as lost, whatever state its line is in.
        bool TrenchLost(Dictionary<string, string> data)
        {
            string? key = data.GetValueOrDefault(Bzr());
            if (key != null && key.Length > 0 && !key.StartsWith("ОТД", StringComparison.Ordinal))
                return CableLayout.HandleToId(db, key).IsNull;
            return false;
        }
    }

    /// <summary>
    /// One extra section drawn beside the main one. AxisMm is the axis distance and Left the side.
    /// Neighbour and Layout pick the dimensioning and legend style, and Line and PairLine name the
    /// reserve pair when there is one.
    /// </summary>
    public sealed class Pair
    {
        public string Line = "", PairLine = "";
        public double AxisMm, CableMm;
        public bool Left, Neighbour, Layout;
        public string TrenchId = "";
        public string Caption = "";
        public TrenchSection Sec = new();
    }

    /// <summary>
    /// Result row for Placed: the stored title, whether a current section could be built (Placed),
    /// the current title (Now), its legend, legend lines missing from the block (Lost), and whether
    /// the block needs redrawing (Stale).
    /// </summary>
    public sealed class PlacedSection
    {
        public ObjectId Id;
        public string Title = "";
        public bool Placed;
        public bool Stale;
        public string Now = "";
        public List<string> Legend = [];
        public List<string> Lost = [];
    }

    /// <summary>Вставленные разрезы и то, совпадают ли они с тем, что получится сейчас.</summary>
    public static List<PlacedSection> Placed(
        Database db, Transaction tr, ProjectSettings s, KlPlan plan)
    {
        var list = new List<PlacedSection>();
        double mpu = s.MetersPerUnit ?? 1.0;
        // Every section block in model space is listed. Only those whose line, station and segment
        // still resolve are compared with a fresh build.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.IsErased || id.ObjectClass.DxfName != fn()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference src) continue;
            var data = NzStore.Read(tr, src);
            if (data == null || data.GetValueOrDefault(Nw()) != aPH()) continue;
            var ps = new PlacedSection { Id = id, Title = data.GetValueOrDefault(Ev()) ?? "" };
            list.Add(ps);
            var lineId = CableLayout.HandleToId(db, data.GetValueOrDefault(aHz()));
            if (lineId.IsNull || lineId.IsErased) continue;
            if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline main ||
                plan.Line(lineId) == null) continue;
            if (!double.TryParse(data.GetValueOrDefault(ahA()), System.Globalization.NumberStyles.Float,
                    Inv, out var st)) continue;
            var seg = SegmentAt(plan, lineId, st, out var settings, out _);
            if (seg == null || seg.WidthMm <= 0 || seg.TrenchDepthMm <= 0) continue;
            // Uses the stored cut coordinates when both parse. Otherwise it takes the point at the
            // stored station, turned back into drawing units and capped at the line length.
            var cut = double.TryParse(data.GetValueOrDefault(apu()),
                    System.Globalization.NumberStyles.Float, Inv, out var cx) &&
                      double.TryParse(data.GetValueOrDefault(apV()),
                    System.Globalization.NumberStyles.Float, Inv, out var cy)
                ? new Point3d(cx, cy, main.Elevation)
                : main.GetPointAtDist(Math.Min(main.Length, st / mpu));
            var current = Build(tr, plan, seg, settings, cut, s);
            ps.Placed = true;
            ps.Now = current.Title;
            ps.Legend.AddRange(current.Legend);
            var shown = new StringBuilder();
            foreach (ObjectId eid in (BlockTableRecord)tr.GetObject(src.BlockTableRecord, OpenMode.ForRead))
            {
                var obj = tr.GetObject(eid, OpenMode.ForRead);
                // MText contents are compared with format codes stripped and "; " separators
                // replaced, so legend text can be matched as substrings.
                if (obj is MText mtext) { shown.Append(StripFormatCodes(mtext.Contents).Replace("; ", GetString63())).Append('\n'); continue; }
                if (obj is DBText dbText) shown.Append(dbText.TextString).Append('\n');
            }
            var contents = shown.ToString();
            ps.Lost.AddRange(current.Legend.Where(entry => !contents.Contains(entry)));
            // The && binds tighter than ||: the block is stale when its title neither equals the
            // current title nor starts with it followed by a space, or when any current legend
            // line is missing.
            ps.Stale = ps.Title != current.Title &&
                !ps.Title.StartsWith(current.Title + ' ', StringComparison.Ordinal) ||
                ps.Lost.Count > 0;
        }
        return list;
    }

    /// <summary>Перерисовывает разрезы с указанными id.</summary>
    public static int RebuildIds(Database db, Transaction tr, ProjectSettings s, KlPlan plan, ICollection<ObjectId> ids) =>
        Refresh(db, tr, s, plan, (_, _, _) => true, ids);

    /// <summary>
    /// Shared loop that rebuilds section blocks. It filters by the optional id set, the block's
    /// stored data, a resolvable line, station and segment, and the when predicate. The model-space
    /// ids are copied to a list first because blocks are erased while looping.
    /// </summary>
    private static int Refresh(
        Database db, Transaction tr, ProjectSettings s, KlPlan plan,
        Func<TrenchSegment, KlLineRecord, Dictionary<string, string>, bool> when,
        ICollection<ObjectId>? only = null)
    {
        int count = 0;
        double mpu = s.MetersPerUnit ?? 1.0;
        foreach (var id in ((BlockTableRecord)tr.GetObject(
                     SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().ToList())
        {
            if (only != null && !only.Contains(id)) continue;
            if (id.IsErased || id.ObjectClass.DxfName != fn()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference old) continue;
            var data = NzStore.Read(tr, old);
            if (data == null || data.GetValueOrDefault(Nw()) != aPH()) continue;
            var lineId = CableLayout.HandleToId(db, data.GetValueOrDefault(aHz()));
            if (lineId.IsNull || lineId.IsErased) continue;
            if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline main) continue;
            var line = plan.Line(lineId);
            if (line == null ||
                !double.TryParse(data.GetValueOrDefault(ahA()), NumberStyles.Float, Inv, out var st)) continue;
            var seg = SegmentAt(plan, lineId, st, out var settings, out _);
            if (seg == null || seg.WidthMm <= 0 || seg.TrenchDepthMm <= 0 || !when(seg, line, data)) continue;
            // Same fallback as in Placed: stored cut coordinates when present, otherwise the point
            // at the stored station.
            var cut = double.TryParse(data.GetValueOrDefault(apu()), NumberStyles.Float, Inv, out var cx) &&
                      double.TryParse(data.GetValueOrDefault(apV()), NumberStyles.Float, Inv, out var cy)
                ? new Point3d(cx, cy, main.Elevation)
                : main.GetPointAtDist(Math.Min(main.Length, st / mpu));
            var sec = Build(tr, plan, seg, settings, cut, s);
            // The reserve pair and neighbours are searched within 3 m. Their warnings join the
            // section's warnings, and the pair's trench id stops NeighboursAt from drawing it
            // again.
            var pair = PairAt(tr, plan, lineId, cut, seg, s, 3, out var warn);
            if (warn.Length > 0) sec.Warnings.Add(warn);
            var others = LayoutSiblings(tr, plan, lineId, cut, seg, s, sec.Warnings);
            others.AddRange(NeighboursAt(tr, plan, lineId, cut, seg, s, 3, pair, sec.Warnings));
            // A stored scale of 20 is used when none is stored. Without a stored k, k =
            // ToUnits(0.001) × PlanScale / scale: in metre units with 0.5 m text that is 0.001 ×
            // 200 / 20 = 0.01 units per mm.
            int scale = int.TryParse(data.GetValueOrDefault(CyO()), NumberStyles.None, Inv, out var storedScale) && storedScale > 0
                ? storedScale : 20;
            double k = double.TryParse(data.GetValueOrDefault(CyP()), NumberStyles.Float, Inv, out var storedK) && storedK > 0
                ? storedK : s.ToUnits(0.001) * PlanScale(s) / scale;
            var newId = Insert(db, tr, sec, old.Position, k, scale, s, seg.TrenchId,
                data.GetValueOrDefault(EG()) != GetString342(), pair, cut, lineId, others);
            // The new block takes the old one's rotation and layer. The old reference is erased,
            // and its definition too once no references remain.
            var fresh = (BlockReference)tr.GetObject(newId, OpenMode.ForWrite);
            fresh.Rotation = old.Rotation;
            fresh.LayerId = old.LayerId;
            var defId = old.BlockTableRecord;
            old.UpgradeOpen();
            old.Erase();
            if (tr.GetObject(defId, OpenMode.ForRead) is BlockTableRecord def &&
                def.GetBlockReferenceIds(true, false).Count == 0)
            {
                def.UpgradeOpen();
                def.Erase();
            }
            count++;
        }
        return count;
    }

    /// <summary>Касательная полилинии в точке p; если её не найти — хорда от начала к концу.</summary>
    internal static Vector3d TangentAt(Polyline pl, Point3d p)
    {
        // If the parameter lookup throws, for example because the point is not on the curve, the
        // chord from start to end stands in as the direction.
        try { return pl.GetFirstDerivative(pl.GetParameterAtPoint(p)); }
        catch { return pl.EndPoint - pl.StartPoint; }
    }

    /// <summary>
    /// h is the constant start and end width of every vertex. Bulges are 0, so every edge is
    /// straight.
    /// </summary>
    internal static Polyline CreatePolyline(bool closed, double h, Point3d[] pts)
    {
        var pl = new Polyline { Closed = closed };
        for (int i = 0; i < pts.Length; i++)
            pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, h, h);
        return pl;
    }

    /// <summary>Кратчайшее расстояние от точки до отрезка.</summary>
    internal static double SegmentDistance(double x, double y, double ax, double ay, double bx, double by)
    {
        // Projects the point onto the segment, clamps the projection to the segment's ends, and
        // measures to that point. A zero-length segment measures to its start.
        double dx = bx - ax, dy = by - ay;
        double d2 = dx * dx + dy * dy;
        double t = d2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / d2));
        return Math.Sqrt((ax + t * dx - x) * (ax + t * dx - x) +
                         (ay + t * dy - y) * (ay + t * dy - y));
    }

    /// <summary>
    /// True only when each segment's ends lie strictly on opposite sides of the other segment.
    /// Touching or collinear segments do not count as crossing.
    /// </summary>
    internal static bool SegmentsCross(Point3d a, Point3d b, Point3d c, Point3d d) =>
        CrossProduct(c, d, a) * CrossProduct(c, d, b) < 0 && CrossProduct(a, b, c) * CrossProduct(a, b, d) < 0;

    /// <summary>
    /// Twice the signed area of triangle a, b, c: positive when c lies to the left of a→b.
    /// </summary>
    internal static double CrossProduct(Point3d a, Point3d b, Point3d c) =>
        (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    /// <summary>
    /// Clips the segment's parameter range against each side of the box, the Liang–Barsky method. A
    /// quick bounding-box test rejects far segments first, and a segment parallel to a side is
    /// rejected only when it lies outside that side.
    /// </summary>
    internal static bool SegmentIntersectsBox(Point3d a, Point3d b, Extents3d box)
    {
        double x0 = box.MinPoint.X, x1 = box.MaxPoint.X, y0 = box.MinPoint.Y, y1 = box.MaxPoint.Y;
        if (Math.Max(a.X, b.X) < x0 || Math.Min(a.X, b.X) > x1 ||
            Math.Max(a.Y, b.Y) < y0 || Math.Min(a.Y, b.Y) > y1) return false;
        double tLo = 0, tHi = 1, dx = b.X - a.X, dy = b.Y - a.Y;
        foreach (var (p, q) in new[] { (-dx, a.X - x0), (dx, x1 - a.X),
                                       (-dy, a.Y - y0), (dy, y1 - a.Y) })
        {
            if (Math.Abs(p) < 1e-12) { if (q < 0) return false; continue; }
            var r = q / p;
            if (p < 0) { if (r > tHi) return false; if (r > tLo) tLo = r; }
            else { if (r < tLo) return false; if (r < tHi) tHi = r; }
        }
        return true;
    }

    /// <summary>
    /// Like SegmentsCross, but the products must be below -1e-12, so near-touching ends from
    /// rounding do not count as a crossing.
    /// </summary>
    internal static bool SegmentsCrossStrictly(Point3d a, Point3d b, Point3d c, Point3d d)
    {
        double ca = CrossProductCopy(c, d, a);
        double cb = CrossProductCopy(c, d, b);
        double cc = CrossProductCopy(a, b, c);
        double cd = CrossProductCopy(a, b, d);
        return ca * cb < -1e-12 && cc * cd < -1e-12;
    }

    internal static double CrossProductCopy(Point3d a, Point3d b, Point3d c) =>
        (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
}
