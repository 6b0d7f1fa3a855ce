/*
 * Sets up, undoes and checks slack spans on cable routes in an AutoCAD drawing. A slack span can
 * sit at the start of a route or between two adjacent poles, and InsertFeed can split an
 * intermediate pole into an anchor and a counter pole with a gap between them. Every operation
 * runs inside the caller's Transaction and reads pole and route records through Drawing.
 * Replacement support marks come from App.Reference: FindSupportByFlags picks them when a span is
 * set up, and FindSupportByAngle or the branch rule picks them when it is undone. The records are
 * then stored back with Drawing.UpdatePole or WritePole. A slack span at the route start is kept
 * in the route data under KeyStartSlack, and a span between poles is kept as SlackAfter on its
 * first pole. A fixing kit keyed "68" and tagged with KitNote is added to the poles at both ends;
 * Make, Remove and InsertFeed throw InvalidOperationException only when a precondition fails, and
 * otherwise return warnings joined with "; ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ns = Ixdavel.Core;

using Qc = Ixdavel.Core.Constants;

namespace Ixdavel.Acad;

/// <summary>
/// Перемычка без тяжения на маршруте: марки опор на её концах, комплект крепления
/// по аналогии с листом 68 и проверка длины перемычек.
/// </summary>
public static class Slack
{
    /// <summary>
    /// Stored as the Note of every kit entry this class adds. Together with KitKey it is the match
    /// used to find and remove those entries, so a sheet-68 entry with any other note is left alone
    /// here.
    /// </summary>
    public const string KitNote = "перемычка без тяжения — по аналогии с листом 68";
    public const string KitTitle = "Крепление перемычки без тяжения — по аналогии с СТП 33240.20.186-19, лист 68";
    /// <summary>
    /// Reference installation key. If App.Reference.Installations has no entry under it, EnsureKit
    /// and AddKit add nothing; a pole that lists it in InstallationsOff also gets no kit.
    /// </summary>
    private const string KitKey = "68";
    public const string Why =
        "Перемычка без тяжения: провод в ней почти не натянут, тяжение держит опора анкерного " +
        "типа на её краю (ТКП 339-2022 п. 5.2.8.1, 4)) — анкерная А41-1 " +
        "(лист 36 альбома: провод без разрыва, натяжные зажимы по обе стороны; решение заказчика " +
        "18.10.2026); с кабельной муфтой и в конце трассы — концевая К41-1. Опора магистрали " +
        "остаётся своей марки: ответвительной может быть опора любого типа (там же, п. 5.2.8.1), " +
        "перемычка тянет меньше, чем ответвление к вводу, а на тяжение ответвлений к вводам " +
        "рассчитаны даже промежуточные опоры (п. 5.2.8.4, 1)–2)) — это пояснение, а не " +
        "требование нормы. Над проезжей частью провод — не ниже 6 м при наибольшей стреле " +
        "(СН 4.04.05-2025, прил. А, А.3). Листа «перемычка без тяжения» в серии " +
        "СТП 33240.20.186-19 нет: решение обоснуйте в пояснительной записке и согласуйте с РЭС; " +
        "крепление на опорах — по аналогии с листом 68.";

    /// <summary>Комплект крепления перемычки: строки листа 68, количества — на каждую
    /// опору перемычки.</summary>
    public static InstallationInfo KitInfo(InstallationInfo sheet68, int qty)
    {
        // Header fields are copied from the sheet-68 entry, except Key, Title and Kind, which mark
        // the copy as the slack-span kit.
        var info = new InstallationInfo
        {
            Key = KitKey,
            Sheet = sheet68.Sheet,
            Title = KitTitle,
            Kind = KitNote,
            InstalledOn = sheet68.InstalledOn,
            Note = sheet68.Note,
            Source = sheet68.Source,
        };
        // Each row is rebuilt as a new InstallationRow. A null Qty stays null; any other Qty is
        // multiplied by qty, with a floor of 1. For example, a row of 2 with qty 3 gives 6, and
        // with qty 0 it stays 2.
        foreach (var r in sheet68.Rows)
            info.Rows.Add(new InstallationRow
            {
                Group = r.Group, Pos = r.Pos, Designation = r.Designation, Name = r.Name,
                Qty = r.Qty == null ? null : r.Qty.Value * Math.Max(1, qty),
                Unit = r.Unit, MassKg = r.MassKg, Note = r.Note,
            });
        return info;
    }

    /// <summary>
    /// Марка опоры по углу поворота трассы: на прямом маршруте — анкерная, без поворота —
    /// своя, иначе угловая, пока её предел угла не превышен, или концевая.
    /// </summary>
    internal static SupportInfo? FindSupportByAngle(SupportInfo branch, double turnDeg, bool straightRoute)
    {
        // Every lookup keeps the circuit count and post code of the given support, so only the
        // support type changes.
        var r = App.Reference;
        // A true flag takes priority over the angle: the high anchor type is returned whatever
        // turnDeg is.
        if (straightRoute) return r.FindSupport(Qc.ConcreteHighAnchor, branch.Circuits, branch.PostCode);
        // A turn of up to 1 degree counts as no turn and selects the straight type.
        if (turnDeg <= 1) return r.FindSupport(Qc.ConcreteStraight, branch.Circuits, branch.PostCode);
        var corner = r.FindSupport(Qc.ConcreteHighCorner, branch.Circuits, branch.PostCode);
        // The corner type is kept only when it declares an angle limit and the turn stays within
        // it, e.g. a turn of 30 with a limit of 45. A turn of 60, or a corner type with no limit,
        // falls through.
        if (corner?.MaxLineAngleDeg is { } m && turnDeg <= m) return corner;
        // Past the limit the end type is preferred. If the reference has no end type, the corner
        // type is returned anyway; the result is null only when both lookups fail.
        return r.FindSupport(Qc.ConcreteHighEnd, branch.Circuits, branch.PostCode) ?? corner;
    }

    /// <summary>
    /// Марка опоры по её связям: к опоре подходит линия или она на конце маршрута —
    /// анкерная; иначе своя, а без неё в справочнике — анкерная.
    /// </summary>
    internal static SupportInfo? FindSupportByFlags(SupportInfo branch, bool hasLine, bool atRouteEnd)
    {
        var r = App.Reference;
        // A pole with a cable line, or one at a route end, takes the high anchor type.
        if (hasLine || atRouteEnd)
            return r.FindSupport(Qc.ConcreteHighAnchor, branch.Circuits, branch.PostCode);
        // Otherwise the L900 type is tried first, then the high anchor type. The result is null
        // when the reference has neither for these circuits and post.
        return r.FindSupport(Qc.ConcreteL900, branch.Circuits, branch.PostCode)
            ?? r.FindSupport(Qc.ConcreteHighAnchor, branch.Circuits, branch.PostCode);
    }

    /// <summary>Опора — точка питания или к ней подходит линия.</summary>
    internal static bool HasLineAtPole(Database db, Transaction tr, PoleRecord pole) =>
        pole.FeedPoint
        || CableLayout.AllLines(db, tr).Any(l => l.StartId == pole.Id || l.EndId == pole.Id);

    /// <summary>Опора стоит у первой или последней вершины маршрута.</summary>
    private static bool IsAtRouteEnd(Polyline pl, PoleRecord pole, ProjectSettings s)
    {
        // The tolerance comes from s.U(0.2). The pole is moved to the polyline's elevation, so
        // only the plan distance to the first and last vertex counts.
        var reach = s.U(0.2);
        var at = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        return pl.GetPoint3dAt(0).DistanceTo(at) <= reach
            || pl.GetPoint3dAt(pl.NumberOfVertices - 1).DistanceTo(at) <= reach;
    }

    /// <summary>
    /// These are the three type codes Check accepts at the ends of a slack span; any other known
    /// type there is reported.
    /// </summary>
    private static bool IsAnchorType(string typeCode) =>
        typeCode == Qc.ConcreteHighAnchor || typeCode == Qc.ConcreteL900 || typeCode == Qc.ConcreteHighEnd;

    /// <summary>Первая своя опора маршрута и расстояние до неё.</summary>
    private static (PoleRecord Pole, double Dist)? AnchorSupport(Database db, Transaction tr, Polyline pl, ProjectSettings s) =>
        Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(p => p.Dist)
            .Cast<(PoleRecord, double)?>().FirstOrDefault();

    /// <summary>Комплект крепления — на начальную опору маршрута и на первую опору на нём.</summary>
    public static void EnsureKit(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        // Without the sheet in the reference there is nothing to attach, so the route is left as
        // it is.
        if (!App.Reference.Installations.ContainsKey(KitKey)) return;
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        var points = new List<PoleRecord>();
        // The route's start pole and its nearest own pole are the two ends of the start slack
        // span; either one may be missing.
        var start = Drawing.ReadPole(tr, Drawing.StartPoleOf(tr, pl));
        if (start != null) points.Add(start);
        // The positional pattern matches only a non-null result, so a route with no own poles adds
        // no second pole.
        if (AnchorSupport(db, tr, pl, s) is var (anchorPole, _)) points.Add(anchorPole);
        foreach (var p in points)
        {
            // A pole that has this kit switched off is skipped.
            if (p.InstallationsOff.Contains(KitKey)) continue;
            // The kit is added only when no entry with the same key and note exists, so repeated
            // runs leave one kit per pole. The block is written only when something was added.
            if (!p.Installations.Any(i => i.Key == KitKey && i.Note == KitNote))
            {
                p.Installations.Add(new PoleInstallation { Key = KitKey, Qty = 1, Note = KitNote });
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite), p);
            }
        }
    }

    /// <summary>
    /// Removes every entry that matches both KitKey and KitNote, changing the caller's record in
    /// place. The block is written only if at least one entry was removed.
    /// </summary>
    private static void DropKit(Transaction tr, PoleRecord pole)
    {
        if (pole.Installations.RemoveAll(i => i.Key == KitKey && i.Note == KitNote) > 0)
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
    }

    /// <summary>
    /// Сделать начало маршрута перемычкой без тяжения: подобрать марки опор на её концах
    /// и добавить комплект крепления.
    /// </summary>
    public static string Make(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        // A route that cannot be read, or one with no start pole, is an error. A route already
        // flagged as slack returns a message and nothing is changed.
        var route = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException(LS.Get("Slack.Make.H-1792"));
        if (route.StartPoleId.IsNull)
            throw new InvalidOperationException(LS.Get("Slack.Make.H-1793"));
        if (route.SlackStart) return LS.Get("Slack.Make.H-1794");
        // The route is opened for write because a vertex may be added at the nearest own pole.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        var start = Drawing.ReadPole(tr, route.StartPoleId);
        var warnings = new List<string>();
        // Without MetersPerUnit, drawing units are taken as meters.
        var perMeters = s.MetersPerUnit ?? 1;
        // The nearest own pole along the route is the far end of the slack span.
        if (AnchorSupport(db, tr, pl, s) is var (pole, anchorDist))
        {
            var anchorPt = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
            // The floor of the curve parameter at the closest point gives the index of the segment
            // that holds the pole. The vertex after it is clamped to the last vertex.
            var seg = (int)Math.Floor(pl.GetParameterAtPoint(pl.GetClosestPointTo(anchorPt, false)));
            var svzPt = pl.GetPoint3dAt(Math.Min(seg + 1, pl.NumberOfVertices - 1));
            // A vertex is inserted only when both ends of the segment holding the anchor are more
            // than 0.2 m from it, so a second run does not add a duplicate vertex.
            if (svzPt.DistanceTo(anchorPt) * perMeters > 0.2
                && pl.GetPoint3dAt(seg).DistanceTo(anchorPt) * perMeters > 0.2)
            {
                pl.AddVertexAt(seg + 1, new Point2d(anchorPt.X, anchorPt.Y), 0, 0, 0);
                Drawing.UpdateRouteData(
                    tr, pl, d => d[NzStore.KeyVerts] = Drawing.VertsText(pl));
            }
            // A mark missing from the reference is only reported.
            if (!App.Reference.Supports.TryGetValue(pole.Mark, out var cur))
                warnings.Add(LS.F("Slack.Make.H-1795", pole.Number, pole.Mark));
            else
            {
                // The end-of-route test counts the vertices after any insertion above. So a
                // two-vertex route that just received this pole's vertex no longer counts as
                // ending at it.
                var fit = FindSupportByFlags(cur, HasLineAtPole(db, tr, pole),
                                             pl.NumberOfVertices <= 2);
                // A null suggestion, or one equal to the current mark, leaves the pole unchanged.
                if (fit != null && fit.Mark != pole.Mark)
                {
                    // A locked mark is reported together with the suggested one, but it is not
                    // changed.
                    if (pole.MarkLocked)
                        warnings.Add(LS.F("Slack.Make.H-1796", pole.Number, pole.Mark, fit.Mark));
                    else
                    {
                        // The last argument chooses the note text depending on whether the
                        // suggested type is L900.
                        warnings.Add(LS.F("Slack.Make.H-1797", pole.Number, pole.Mark, fit.Mark,
                                          fit.Source,
                                          fit.TypeCode == Qc.ConcreteL900 ? LS.Get("Slack.Make.H-1798") : LS.Get("Slack.Make.H-1799")));
                        pole.Mark = fit.Mark;
                        Drawing.UpdatePole(db, tr, pole, s);
                    }
                }
            }
            // The summary with the span length is placed first in the joined text. Lengths up to
            // SlackMaxM plus 5 mm pass: with a 40 m limit, 40.004 m passes and 40.006 m is
            // flagged.
            warnings.Insert(0, string.Format(LS.Get("Slack.Make.H-1800"),
                                             start!.Number, pole.Number, App.Num(anchorDist, Qc.Meter),
                                             anchorDist > s.SlackMaxM + 0.005
                                                 ? LS.Get("Slack.Make.H-1801") + App.Num(s.SlackMaxM, Qc.Meter) + LS.Get("Slack.Make.H-1802")
                                                 : LS.Get("Slack.Make.H-872")));
        }
        else
            warnings.Add(LS.F("Slack.Make.H-1803", start!.Number));
        // The route is flagged as slack-start whether or not an own pole was found.
        Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyStartSlack] = NzStore.ValueTrue);
        // Declared ahead with null because an out variable set inside the short-circuited
        // condition is not definitely assigned for the code that uses it later.
        SupportInfo? startCur = null;
        // The start pole's mark is reconsidered only when it is unlocked, known in the reference,
        // and of the line-turn or line-straight type.
        var startSource = !start!.MarkLocked
                          && App.Reference.Supports.TryGetValue(start.Mark, out startCur)
                          && (startCur.TypeCode == Qc.LineTurn || startCur.TypeCode == Qc.LineStraight);
        // A further condition is that no other route starts from this pole unless that route is
        // itself slack-start. A route whose data cannot be read counts as such another route.
        if (startSource && !HasFeedPoint(db, tr, start.Id, routeId, s))
        {
            // RouteId is the polyline the start pole stands on, not the slack route, and that
            // line's turn angle at the pole drives the choice.
            var lid = start.RouteId;
            if (!lid.IsNull
                && tr.GetObject(lid, OpenMode.ForRead) is Polyline line)
            {
                // A non-null branch obstacle is passed as the straight-route flag, which selects
                // the high anchor type regardless of the angle.
                var branch = Network.BranchObstacle(tr, start, s) != null;
                var cur = FindSupportByAngle(startCur!, Network.PoleTurnAngle(line, start, s), branch);
                if (cur != null && cur.Mark != start.Mark)
                {
                    warnings.Add(LS.F("Slack.Make.H-1804", start.Number, start.Mark, cur.Mark, LS.Get("Slack.Make.H-1805")));
                    start.Mark = cur.Mark;
                    Drawing.UpdatePole(db, tr, start, s);
                }
            }
        }
        // EnsureKit reads both poles from the drawing again, after the mark changes above have
        // already been written.
        EnsureKit(db, tr, routeId, s);
        return string.Join("; ", warnings);
    }

    /// <summary>Удалить перемычку у начала маршрута; марки опор — обратно по их роли.</summary>
    public static string Remove(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        // Raises the same unreadable-route error as Make. A route without the slack flag returns a
        // message and is left unchanged.
        var r = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException(LS.Get("Slack.Make.H-1792"));
        if (!r.SlackStart) return LS.Get("Slack.Make.H-1806");
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        // The flag is cleared first; everything after this only adjusts poles.
        Drawing.UpdateRouteData(tr, pl, d => d.Remove(NzStore.KeyStartSlack));
        var warnings = new List<string> { LS.Get("Slack.Make.H-1807") };
        var start = Drawing.ReadPole(tr, r.StartPoleId);
        if (AnchorSupport(db, tr, pl, s) is var (pole, _))
        {
            DropKit(tr, pole);
            // A two-vertex route counts as straight with no turn. Otherwise the turn at vertex 1,
            // the vertex after the route start, is used.
            var straight = pl.NumberOfVertices <= 2;
            var turn = straight ? 0 : TurnAngleAt(pl, 1);
            // Only an unlocked pole with no Extra is re-marked from the angle, and only if its
            // type is high anchor, or L900 without a SectionAfter value. For example, a turn under
            // 1 degree gives the straight type.
            if (!pole.MarkLocked && App.Reference.Supports.TryGetValue(pole.Mark, out var cur)
                && (cur.TypeCode == Qc.ConcreteHighAnchor
                    || (cur.TypeCode == Qc.ConcreteL900 && !pole.SectionAfter.HasValue))
                && cur.Extra == null
                && FindSupportByAngle(cur, turn, straight) is { } fit && fit.Mark != pole.Mark)
            {
                warnings.Add(LS.F("Slack.Make.H-1807a", pole.Number, pole.Mark, fit.Mark, App.Num(turn, Qc.Degree)));
                pole.Mark = fit.Mark;
                Drawing.UpdatePole(db, tr, pole, s);
            }
        }
        // The start pole loses its kit even when its mark stays the same.
        if (start != null)
        {
            DropKit(tr, start);
            var startLid = start.RouteId;
            // The start pole's mark is revised only when it is unlocked, stands on a polyline, and
            // is known in the reference.
            if (!start.MarkLocked && (!start.RouteId.IsNull)
                && tr.GetObject(startLid, OpenMode.ForRead) is Polyline sline
                && App.Reference.Supports.TryGetValue(start.Mark, out var scur))
            {
                // The branch rule picks a mark from the turn angle of the line the pole stands on.
                // A null result comes with a reason text, which is reported instead of a change.
                var fit = Ixdavel.Core.Placement.NetworkRules.BranchSupport(
                    scur, Network.PoleTurnAngle(sline, start, s),
                    App.Reference, out var why);
                if (fit != null && fit.Mark != start.Mark)
                {
                    warnings.Add(LS.F("Slack.Make.H-1809", start.Number, start.Mark, fit.Mark, fit.Source, LS.Get("Slack.Make.H-1810")));
                    start.Mark = fit.Mark;
                    Drawing.UpdatePole(db, tr, start, s);
                }
                else if (fit == null)
                    warnings.Add(LS.F("Slack.Make.H-1811", start.Number, start.Mark, why ?? LS.Get("Slack.Make.H-1812"), LS.Get("Slack.Make.H-1813")));
            }
        }
        return string.Join("; ", warnings);
    }

    /// <summary>Угол поворота трассы в вершине <paramref name="index"/>, градусы.</summary>
    private static double TurnAngleAt(Polyline pl, int index)
    {
        // Requires a vertex on both sides of index. Callers pass 1 only when there are three or
        // more vertices, and otherwise pass interior indexes only.
        return Ixdavel.Core.Placement.RoutePlacer.TurnAngleDeg(Pt(index - 1), Pt(index), Pt(index + 1));

        // Converts a polyline vertex to the core point type.
        Ixdavel.Core.Placement.Pt Pt(int i)
        {
            var p = pl.GetPoint2dAt(i);
            return new(p.X, p.Y);
        }
    }

    /// <summary>От опоры начинается другой маршрут, не являющийся перемычкой.</summary>
    private static bool HasFeedPoint(Database db, Transaction tr, ObjectId poleId, ObjectId except, ProjectSettings s) =>
        Drawing.AllRoutes(db, tr).Any(id =>
            id != except
            && Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(id, OpenMode.ForRead)) == poleId
            && Drawing.ReadRoute(tr, id, s)?.SlackStart != true);

    /// <summary>Добавить вершину маршрута в точке, если рядом вершины нет.</summary>
    private static void EnsureVertex(Transaction tr, Polyline pl, Point3d pt, ProjectSettings s)
    {
        // If any vertex already lies within s.U(0.2) of the point, nothing is added, so repeated
        // calls do not duplicate vertices.
        var reach = s.U(0.2);
        var o = new Point3d(pt.X, pt.Y, pl.Elevation);
        for (int i = 0; i < pl.NumberOfVertices; i++)
            if (pl.GetPoint3dAt(i).DistanceTo(o) <= reach) return;
        // The new vertex goes after the segment that holds the closest point. Clamping keeps a
        // point closest to the final vertex just before it, not past the end.
        var i0 = (int)Math.Floor(pl.GetParameterAtPoint(pl.GetClosestPointTo(o, false)));
        // Callers may pass a polyline that is open only for read.
        if (!pl.IsWriteEnabled) pl.UpgradeOpen();
        pl.AddVertexAt(Math.Min(i0 + 1, pl.NumberOfVertices - 1), new Point2d(o.X, o.Y), 0, 0, 0);
        // The stored vertex text is refreshed so the route data matches the new geometry.
        Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyVerts] = Drawing.VertsText(pl));
    }

    /// <summary>Добавить комплект крепления в запись опоры, если его ещё нет.</summary>
    private static void AddKit(Transaction tr, PoleRecord pole)
    {
        // Changes only the in-memory record; the caller must write it through UpdatePole or
        // InsertPole.
        if (!App.Reference.Installations.ContainsKey(KitKey)
            || pole.InstallationsOff.Contains(KitKey)
            || pole.Installations.Any(i => i.Key == KitKey && i.Note == KitNote))
            return;
        pole.Installations.Add(new PoleInstallation { Key = KitKey, Qty = 1, Note = KitNote });
    }

    /// <summary>Подобрать марку опоры конца перемычки; закреплённую марку не менять.</summary>
    private static void AnchorFit(Database db, Transaction tr, Polyline pl, PoleRecord pole,
                                 ProjectSettings s, List<string> warnings)
    {
        // For an unknown mark only a warning is added, and nothing else is checked.
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out var cur))
        {
            warnings.Add(LS.F("Slack.Make.H-1795", pole.Number, pole.Mark));
            return;
        }
        // Unlike Make, the end-of-route test here is the distance to the first or last vertex.
        var fit = FindSupportByFlags(cur, HasLineAtPole(db, tr, pole), IsAtRouteEnd(pl, pole, s));
        // No suggestion, or the same mark, means no change and no warning.
        if (fit == null || fit.Mark == pole.Mark) return;
        if (pole.MarkLocked)
        {
            warnings.Add(LS.F("Slack.Make.H-1814", pole.Number, pole.Mark, fit.Mark));
            return;
        }
        warnings.Add(LS.F("Slack.Make.H-1815", pole.Number, pole.Mark, fit.Mark, fit.Source,
                          fit.TypeCode == Qc.ConcreteL900 ? LS.Get("Slack.Make.H-1816") : LS.Get("Slack.Make.H-1817")));
        // Only the record is changed here; MakeSpan writes it to the drawing.
        pole.Mark = fit.Mark;
    }

    /// <summary>
    /// По точке указания — пролёт маршрута между двумя соседними опорами. Порядок
    /// опор — по ходу маршрута.
    /// </summary>
    public static (PoleRecord A, PoleRecord B)? SpanAt(Database db, Transaction tr,
        ObjectId routeId, Point3d pick, ProjectSettings s)
    {
        // Opened for read because this method only measures.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        var poles = Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(p => p.Dist).ToList();
        // The pick point is projected onto the route, and its distance along the route is
        // converted to meters, the unit of the poles' Dist values.
        double dist = pl.GetDistAtPoint(pl.GetClosestPointTo(
            new Point3d(pick.X, pick.Y, pl.Elevation), false)) * (s.MetersPerUnit ?? 1);
        // Returns the first pair of consecutive poles that brackets that distance, within 1e-6, so
        // a pick right on a pole gives the span ending at it. Returns null when there are fewer
        // than two poles or the pick lies outside them.
        for (int i = 0; i + 1 < poles.Count; i++)
            if (dist >= poles[i].Dist - 1e-6 && dist <= poles[i + 1].Dist + 1e-6)
                return (poles[i].Po, poles[i + 1].Po);
        return null;
    }

    /// <summary>Сформировать перемычку без тяжения на отрезке <paramref name="a"/>–<paramref name="b"/>.</summary>
    public static string MakeSpan(Database db, Transaction tr, ObjectId routeId, PoleRecord a, PoleRecord b,
                                  ProjectSettings s)
    {
        // Opened for write because EnsureVertex may add vertices at both poles.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        // A span already flagged on its first pole returns a message and nothing is changed.
        if (a.SlackAfter)
            return string.Format(LS.Get("Slack.MakeSpan.H-1820"), a.Number, b.Number);
        EnsureVertex(tr, pl, a.Position, s); EnsureVertex(tr, pl, b.Position, s);
        var warnings = new List<string>();
        // The span length here is the straight distance between the two poles, not the distance
        // along the route that Check uses.
        var span = a.Position.DistanceTo(b.Position) * (s.MetersPerUnit ?? 1);
        warnings.Add(LS.F("Slack.MakeSpan.H-1821", a.Number, b.Number, App.Num(span, Qc.Meter),
                          span > s.SlackMaxM + 0.005
                              ? LS.Get("Slack.Make.H-1801") + App.Num(s.SlackMaxM, Qc.Meter) + LS.Get("Slack.Make.H-1802")
                              : LS.Get("Slack.Make.H-872")));
        // Each end gets a mark fit, the kit and a write. Only the first pole carries the
        // SlackAfter flag.
        foreach (var p in new[] { a, b })
        {
            AnchorFit(db, tr, pl, p, s, warnings);
            if (p == a) p.SlackAfter = true;
            AddKit(tr, p);
            Drawing.UpdatePole(db, tr, p, s);
        }
        return string.Join("; ", warnings);
    }

    /// <summary>Удалить перемычку отрезка; марки опор вернуть по их месту на маршруте.</summary>
    public static string RemoveSpan(Database db, Transaction tr, ObjectId routeId, PoleRecord a, PoleRecord b,
                                    ProjectSettings s)
    {
        // Opened for read; vertex positions are used only to find each pole's place on the route.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        var warnings = new List<string>
        {
            string.Format(LS.Get("Slack.RemoveSpan.H-1822"), a.Number, b.Number),
        };
        // When the first pole is a feed point, a warning is added and the mark revert below is
        // skipped for both poles.
        if (a.FeedPoint) warnings.Add(LS.F("Slack.Make.H-1823", a.Number));
        double reach = s.U(0.2);
        foreach (var p in new[] { a, b })
        {
            if (p == a) p.SlackAfter = false;
            // Only kit entries that carry KitNote are removed.
            p.Installations.RemoveAll(i => i.Key == KitKey && i.Note == KitNote);
            // j is set to the first vertex within reach of the pole, or stays -1 if there is none.
            int j = -1;
            for (int i = 0; i < pl.NumberOfVertices && j < 0; i++)
            {
                var pt = pl.GetPoint3dAt(i);
                if (pt.DistanceTo(new Point3d(p.Position.X, p.Position.Y, pl.Elevation)) <= reach) j = i;
            }
            // A pole at the first or last vertex counts as straight, which selects the high anchor
            // type. An interior vertex uses its turn angle. With no matching vertex the angle is
            // 0, which selects the straight type.
            bool straight = j == 0 || j == pl.NumberOfVertices - 1;
            double turn = j > 0 && j < pl.NumberOfVertices - 1 ? TurnAngleAt(pl, j) : 0;
            // The same lock, type and Extra conditions as in Remove decide whether the mark is
            // reverted.
            if (!a.FeedPoint
                && !p.MarkLocked && App.Reference.Supports.TryGetValue(p.Mark, out var pCur)
                && (pCur.TypeCode == Qc.ConcreteHighAnchor
                    || pCur.TypeCode == Qc.ConcreteL900 && !p.SectionAfter.HasValue)
                && pCur.Extra == null
                && FindSupportByAngle(pCur, turn, straight) is { } fit && fit.Mark != p.Mark)
            {
                warnings.Add(LS.F("Slack.RemoveSpan.H-1824", p.Number, p.Mark, fit.Mark, App.Num(turn, Qc.Degree)));
                p.Mark = fit.Mark;
            }
            // Every pole is written, so the cleared flag and the kit removal reach the drawing
            // even when the mark stays.
            Drawing.UpdatePole(db, tr, p, s);
        }
        return string.Join("; ", warnings);
    }

    /// <summary>
    /// Заменить промежуточную опору разрывом длиной <paramref name="gapM"/>: анкерная опора
    /// с перемычкой после неё и встречная опора; линии прежней опоры переходят к анкерной.
    /// </summary>
    public static string InsertFeed(Database db, Transaction tr, PoleRecord pole,
                                    double gapM, ProjectSettings s, out ObjectId feed,
                                    bool cableFollows = false)
    {
        // Assigned first, so the caller's variable holds Null when a precondition below throws.
        feed = ObjectId.Null;
        // The pole must stand on a readable route polyline. A route with a SourceId or with a
        // start pole is refused.
        if (pole.RouteId.IsNull || tr.GetObject(pole.RouteId, OpenMode.ForWrite) is not Polyline pl
            || Drawing.ReadRoute(tr, pole.RouteId, s) is not { } route)
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1825", pole.Number));
        if (!route.SourceId.IsNull)
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1826", route.LineName));
        if (!route.StartPoleId.IsNull)
            throw new InvalidOperationException(LS.Get("Slack.InsertFeed.H-1827"));
        var perMeters = s.MetersPerUnit ?? 1;
        // The poles are ordered by their distance along the route, in meters.
        var list = Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(p => p.Dist).ToList();
        int idx = list.FindIndex(x => x.Po.Id == pole.Id);
        // The pole must have a neighbour on each side. A pole missing from the list gives -1 and
        // is refused as well.
        if (idx <= 0 || idx >= list.Count - 1)
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1828", pole.Number));
        // Only one feed point is allowed on a route.
        if (list.Any(x => x.Po.FeedPoint))
            throw new InvalidOperationException(LS.Get("Slack.InsertFeed.H-1829"));
        // A pole that has consumers or a distribution board, or that starts another route, cannot
        // be replaced.
        if (pole.Consumers.Count > 0 || DistributionBoard.All(db, tr).Any(b => b.PoleId == pole.Id)
            || Drawing.AllRoutes(db, tr).Any(id => Drawing.StartPoleOf(tr,
                   (Polyline)tr.GetObject(id, OpenMode.ForRead)) == pole.Id))
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1830", pole.Number));
        // Only a pole with a turn of at most 1 degree can be split.
        if (Network.PoleTurnAngle(pl, pole, s) > 1)
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1831", pole.Number));
        double at = list[idx].Dist;
        double half = gapM / 2;
        // Each gap end must stay more than 0.5 m from the neighbouring poles. For example, a pole
        // at 50 m with gapM 10 puts the ends at 45 and 55 m; a neighbour at 45.3 m is refused
        // because 45 ≤ 45.8.
        if (at - half <= list[idx - 1].Dist + 0.5 || at + half >= list[idx + 1].Dist - 0.5)
            throw new InvalidOperationException(string.Format(LS.Get("Slack.InsertFeed.H-1832"),
                App.Num(gapM, Qc.Meter), list[idx - 1].Po.Number, list[idx + 1].Po.Number));
        // The angle rule with the straight flag set gives the high anchor type for the pole's
        // circuits and post; if there is none, the split is refused.
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out var cur)
            || FindSupportByAngle(cur, 0, true) is not { } fit)
            throw new InvalidOperationException(LS.F("Slack.InsertFeed.H-1833", pole.Mark));
        // The new blocks go into the block table record that owns the route.
        var ms = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        // Meters are converted back to drawing units for the point lookups along the route.
        var pBack = pl.GetPointAtDist((at - half) / perMeters);
        var pFwd = pl.GetPointAtDist((at + half) / perMeters);
        EnsureVertex(tr, pl, pBack, s); EnsureVertex(tr, pl, pFwd, s);
        // Direction from the back point to the forward point; the anchor block is turned half a
        // turn from it.
        var tangent = Math.Atan2(pFwd.Y - pBack.Y, pFwd.X - pBack.X);
        // The counter pole takes the L900 type if available, then high anchor, and otherwise the
        // anchor mark.
        var sub = FindSupportByFlags(cur, false, false) ?? fit;
        // The anchor pole keeps the old number and carries both the slack flag and the feed point
        // flag.
        var anchorInfo = new PoleRecord
        {
            Number = pole.Number, Mark = fit.Mark, Lighting = pole.Lighting,
            RouteId = pole.RouteId, Synced = pBack,
            SlackAfter = true,
            FeedPoint = true,
        };
        // The counter pole's number is the old number plus a localized suffix.
        var cntNum = pole.Number + LS.Get("Slack.InsertFeed.H-238");
        var counter = new PoleRecord
        {
            Number = cntNum, Mark = sub.Mark, Lighting = pole.Lighting,
            RouteId = pole.RouteId, Synced = pFwd,
        };
        // Kits are added to the records before insertion so they are stored with the new blocks.
        AddKit(tr, anchorInfo);
        AddKit(tr, counter);
        var anchorId = Drawing.InsertPole(db, tr, ms, pBack, tangent + Math.PI, anchorInfo, s);
        Drawing.InsertPole(db, tr, ms, pFwd, tangent, counter, s);
        // Counts the cable lines moved to the anchor pole, for the returned message.
        int j = 0;
        foreach (var ln in CableLayout.AllLines(db, tr))
        {
            // For a line that ends at the old pole the end is moved; otherwise its start is moved.
            // The matching polyline vertex is moved to the back point.
            bool isEnd = ln.EndId == pole.Id, isStart = ln.StartId == pole.Id;
            if (!isEnd && !isStart) continue;
            if (isEnd) ln.EndId = anchorId; else ln.StartId = anchorId;
            CableLayout.WriteLine(tr, ln);
            if (tr.GetObject(ln.Id, OpenMode.ForWrite) is Polyline wl && wl.NumberOfVertices > 1)
                wl.SetPointAt(isEnd ? wl.NumberOfVertices - 1 : 0, new Point2d(pBack.X, pBack.Y));
            j++;
        }
        // Labels are relinked to the anchor before the old pole block is erased.
        Labels.Relink(db, tr, pole.Id, anchorId);
        tr.GetObject(pole.Id, OpenMode.ForWrite).Erase();
        feed = anchorId;
        // The message varies with the counter type, and either states the number of lines moved
        // or, when none were moved, a text chosen by cableFollows.
        return LS.F("Slack.InsertFeed.H-1834", pole.Number, App.Num(gapM, Qc.Meter),
                    anchorInfo.Number, fit.Mark, fit.Source, counter.Number,
                    sub.TypeCode == Qc.ConcreteL900 ? LS.Get("Slack.InsertFeed.H-1835") : LS.Get("Slack.InsertFeed.H-1836"),
                    sub.Mark, sub.Source)
               + (j > 0 ? string.Format(LS.Get("Slack.InsertFeed.H-1838"), j)
                   : cableFollows
                       ? LS.Get("Slack.InsertFeed.H-1839")
                       : LS.Get("Slack.InsertFeed.H-1840"))
               + LS.Get("Slack.InsertFeed.H-1841");
    }

    /// <summary>
    /// Проверка перемычек: длина пролёта перемычки, тип опор на её концах и линия
    /// у анкерной опоры разрыва.
    /// </summary>
    public static List<string> Check(Database db, Transaction tr, ProjectSettings s)
    {
        var warnings = new List<string>();
        // First pass covers every span flagged by SlackAfter on its first pole.
        foreach (var ruId in Drawing.AllRoutes(db, tr))
        {
            var pl = (Polyline)tr.GetObject(ruId, OpenMode.ForRead);
            var list = Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(p => p.Dist).ToList();
            for (int i = 0; i < list.Count - 1; i++)
            {
                var a = list[i];
                if (!a.Po.SlackAfter) continue;
                var b = list[i + 1].Po;
                // The span length is the difference of the two distances along the route, in
                // meters.
                var span = list[i + 1].Dist - list[i].Dist;
                var pBrief = a.Po.FeedPoint ? LS.Get("Slack.Check.H-1842") : LS.Get("Slack.AttachmentAt.H-255");
                // Every slack span adds a line; the warning form is used when the span exceeds
                // SlackMaxM by more than 5 mm.
                warnings.Add(span > s.SlackMaxM + 0.005
                    ? string.Format(LS.Get("Slack.Check.H-1843"),
                        a.Po.Number, b.Number, pBrief, App.Num(span, Qc.Meter),
                        App.Num(s.SlackMaxM, Qc.Meter))
                    : string.Format(LS.Get("Slack.Check.H-1844"),
                        a.Po.Number, b.Number, pBrief, App.Num(span, Qc.Meter)));
                // Both end poles must be of an anchor type. A mark unknown to the reference is not
                // reported here.
                foreach (var p in new[] { a.Po, b })
                    if (App.Reference.Supports.TryGetValue(p.Mark, out var cur)
                        && !IsAnchorType(cur.TypeCode))
                        warnings.Add(LS.F("Slack.Check.H-1845", p.Number, p.Mark));
                // A feed point at the start of a slack span must have a cable line attached.
                if (a.Po.FeedPoint && !CableLayout.AllLines(db, tr).Any(l =>
                        l.EndId == a.Po.Id || l.StartId == a.Po.Id))
                    warnings.Add(LS.F("Slack.Check.H-1846", a.Po.Number, a.Po.Number));
            }
        }
        // Second pass covers routes flagged as slack at the start.
        foreach (var ruId in Drawing.AllRoutes(db, tr))
        {
            var r = Drawing.ReadRoute(tr, ruId, s);
            if (r?.SlackStart != true) continue;
            var pl = (Polyline)tr.GetObject(ruId, OpenMode.ForRead);
            var pole = Drawing.ReadPole(tr, r.StartPoleId);
            // Routes whose start pole cannot be read are skipped.
            if (pole == null)
                continue;
            var first = AnchorSupport(db, tr, pl, s);
            // With no own pole on the route, the first segment's length stands for the span and is
            // reported only when it is too long.
            if (first == null)
            {
                var span = pl.NumberOfVertices >= 2
                    ? pl.GetPoint3dAt(0).DistanceTo(pl.GetPoint3dAt(1)) * (s.MetersPerUnit ?? 1) : 0;
                if (span > s.SlackMaxM + 0.005)
                    warnings.Add(LS.F("Slack.Check.H-1848", pole.Number,
                        App.Num(span, Qc.Meter), App.Num(s.SlackMaxM, Qc.Meter)));
                continue;
            }
            var (anchor, dist) = first.Value;
            var len = App.Num(dist, Qc.Meter);
            // Otherwise the length to the nearest own pole is always reported, in the warning form
            // when it is past the limit.
            warnings.Add(dist > s.SlackMaxM + 0.005
                ? LS.F("Slack.Check.H-1850", pole.Number, anchor.Number, len, App.Num(s.SlackMaxM, Qc.Meter))
                : LS.F("Slack.Check.H-1847", pole.Number, anchor.Number, len));
            // The far end must be of an anchor type; the start pole's type is not checked here.
            if (App.Reference.Supports.TryGetValue(anchor.Mark, out var cur) && !IsAnchorType(cur.TypeCode))
                warnings.Add(LS.F("Slack.Check.H-1849", anchor.Number, anchor.Mark));
        }
        return warnings;
    }
}
