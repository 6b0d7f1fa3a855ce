/*
 * Builds branch polylines off poles on a main line in an AutoCAD drawing, and re-picks pole marks
 * from the reference support table when the branches around a pole change. Front, BranchObstacle,
 * PoleTurnAngle and PoleBearingDeg derive facts about a pole's position on its main line, which
 * feed CreateBranch and the mark-selection passes. HeadAngles collects the first-segment
 * directions of ordinary branches per start pole. CrossingHeads, CrossingMisses and
 * CrossingWarnings pass those directions to NetworkRules and either rewrite marks or only report.
 * ServiceToBranch and PoleOnService build service branches toward a VruRecord, move it to the new
 * end pole, then resync labels and lines. ReadLine and AssignSection turn a route's poles into
 * SpanPole records for SpanSections and, when applied, write the changed marks and sections back;
 * every change goes through the caller's Transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public static class Network
{
    /// <summary>
    /// Returns the main-line polyline the pole is bound to, opened in the given mode. It throws
    /// InvalidOperationException when the link is null or erased, is not a Polyline, or is not
    /// tagged by NzStore as a line. BranchObstacle hands this message to the user as is.
    /// </summary>
    static Polyline Front(Transaction tr, PoleRecord pole, OpenMode mode)
    {
        if (pole.RouteId.IsNull || pole.RouteId.IsErased ||
            tr.GetObject(pole.RouteId, mode) is not Polyline pl || NzStore.Kind(tr, pl) != NzStore.KindLine)
            throw new InvalidOperationException("Опора " + pole.Number + ": нет привязанной линии");
        // Bulged segments are refused, so the vertex-based checks that follow can treat the line
        // as straight segments.
        if (pl.HasBulges) throw new InvalidOperationException("Линия ВЛЗ с дугами — отпайка не строится");
        return pl;
    }

    /// <summary>
    /// Returns null when a branch may start at this pole, otherwise a user-facing reason. A pole
    /// lying within the tolerance of the line's first or last vertex is refused. The message then
    /// names the distribution boards on that pole that currently have a warning.
    /// </summary>
    public static string? BranchObstacle(Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        Polyline pl;
        try
        {
            pl = Front(tr, pole, OpenMode.ForRead);
        }
        catch (InvalidOperationException ex)
        {
            // A failure in Front becomes the reason text, so callers only ever test for null and
            // never catch.
            return ex.Message;
        }
        // The 0.2 tolerance goes through ToUnits. The pole is lifted to the polyline's elevation
        // so that DistanceTo measures in the line's plane and ignores any height difference.
        var r = s.ToUnits(0.2);
        var at = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        // When both ends are farther than r, the pole is an intermediate pole and nothing blocks a
        // branch.
        if (pl.GetPoint3dAt(0).DistanceTo(at) > r && pl.GetPoint3dAt(pl.NumberOfVertices - 1).DistanceTo(at) > r)
            return null;
        var text = "Опора " + pole.Number + " стоит на линии ВЛЗ — к ней нельзя провести отпайку";
        var db = pole.Id.Database;
        // A board with an empty caption is listed under the generic word instead of a quoted name.
        var near = DistributionBoard.All(db, tr).Where(v => v.PoleId == pole.Id && DistributionBoard.Warning(db, tr, v, s) != null)
            .Select(v => DistributionBoard.Caption(v).Length > 0 ? "«" + DistributionBoard.Caption(v) + "»" : "абонент").ToList();
        if (near.Count > 0) text += " на выводу для аморты к " + string.Join(", ", near);
        return text;
    }

    /// <summary>
    /// Returns the turn angle of the line at the first interior vertex lying within the tolerance
    /// of the pole. The angle comes from the previous, current and next vertices. The first and
    /// last vertices are skipped because they lack a neighbour on one side. A pole at an end or
    /// mid-span gives 0. Example: a pole at vertex 2 of a 5-vertex line uses vertices 1, 2 and 3.
    /// </summary>
    internal static double PoleTurnAngle(Polyline pl, PoleRecord pole, ProjectSettings s)
    {
        var r = s.ToUnits(0.2);
        var at = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        for (int i = 1; i < pl.NumberOfVertices - 1; i++)
            if (pl.GetPoint3dAt(i).DistanceTo(at) <= r)
                return RoutePlacer.TurnAngleDeg(P(i - 1, pl), P(i, pl), P(i + 1, pl));
        return 0;
    }

    /// <summary>
    /// Draws a branch from the pole through the given points, in the same space as the main line,
    /// tags it as a route and returns its id. The obstacle and point-count checks run before any
    /// entity is created, so a failure adds nothing to the drawing. The section defaults to the
    /// project setting. The lighting wire is only applied when no section was passed.
    /// </summary>
    public static ObjectId CreateBranch(Database db, Transaction tr, PoleRecord pole, IReadOnlyList<Point3d> points, ProjectSettings s, out string message, int? section = null, int cores = 4, bool slack = false, bool service = false)
    {
        var sec = section ?? s.Section.Value;
        (BranchObstacle(tr, pole, s) is { } obs ? (Action)(() => throw new InvalidOperationException(obs)) : () => { })();
        if (points.Count < 1) throw new InvalidOperationException("Нужен хотя бы один пикет отпайки");
        var pl = Front(tr, pole, OpenMode.ForRead);
        // Gives 0 unless the pole sits on an interior vertex; BranchSupport uses this angle to
        // choose the support.
        var azimuth = PoleTurnAngle(pl, pole, s);
        // The slack and service variants never look at the reference table. Otherwise a mark
        // missing from the table, a locked mark, or a failed BranchSupport lookup only changes the
        // message. The pole's mark is rewritten only when BranchSupport returns a different mark.
        string lighting;
        // The slack distance is measured from the pole to the first point in the pole's plane,
        // then converted to metres; when MetersPerUnit is unset it counts as 1. Example: 12.5
        // units at 0.1 m per unit gives "1.25".
        if (slack) lighting = "Лямка на опоре " + pole.Number + " (марка " + pole.Mark + ", упрощ.): сечение провода сниж., гашение опоры " +
            App.Num(pole.Position.DistanceTo(new Point3d(points[0].X, points[0].Y, pole.Position.Z)) * (s.MetersPerUnit ?? 1), "0.00") +
            " м, протяжённость слабого провода " + App.Num(s.SlackMaxM, "0.##") + " м. При размещении базовой опоры оттяжка не ставится (типовые альбома УСЛ).";
        else if (service) lighting = "Ответвление от опоры " + pole.Number + " (марка " + pole.Mark + ", упрощ.): без марки, сечения и типа жил";
        else if (!App.Reference.Supports.TryGetValue(pole.Mark, out var target)) lighting = "Марка " + pole.Mark + " не найдена в таблице ссылки — опора не добавлена в линию";
        else if (pole.MarkLocked) lighting = "Опора " + pole.Number + ", марку подобрал руководитель вручную " + pole.Mark + ", линия собрана по ней (сечение и тип по жилам, дополнение опоры — порядок 4.7)";
        else if (NetworkRules.BranchSupport(target, azimuth, App.Reference, out var why) is not { } key)
            lighting = why == null
                ? "Опора " + pole.Number + ", к марке " + pole.Mark + " нет вводимых линейных (для перекрёстка)"
                : "Опора " + pole.Number + " (" + pole.Mark + "): " + why;
        else if (key.Mark == pole.Mark)
            lighting = "Опора " + pole.Number + ", марка " + pole.Mark;
        else
        {
            // The upgraded mark is stored on the pole record and the pole is redrawn before the
            // branch entity is added.
            lighting = "Опора " + pole.Number + ", марка " + pole.Mark + " дополнена до " + key.Mark + " (лист ссылки " + key.Source + "), тип опоры " + key.TypeName;
            pole.Mark = key.Mark;
            Drawing.UpdatePole(db, tr, pole, s);
        }
        // The elevation is copied so that the branch lies in the main line's plane. Vertex 0 is
        // the pole, then the points in order; their Z values are dropped.
        var ent = new Polyline { Elevation = pl.Elevation };
        ent.AddVertexAt(0, new Point2d(pole.Position.X, pole.Position.Y), 0, 0, 0);
        for (int i = 0; i < points.Count; i++) ent.AddVertexAt(i + 1, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
        ent.LayerId = Drawing.EnsureLayer(db, tr, Drawing.BranchLayer, 1);
        // Appending to the main line's owner keeps both lines in the same space;
        // AddNewlyCreatedDBObject lets the transaction track the new entity.
        var id = ((BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite)).AppendEntity(ent);
        tr.AddNewlyCreatedDBObject(ent, true);
        // Stores the section, the lighting flag (only for the default section with lighting on),
        // the start pole and the core count on the new route.
        Drawing.MarkRoute(tr, ent, sec, section == null && s.Lighting, pole.Id, cores);
        if (slack)
        {
            // Only slack branches get the branch flag and a kit from Slack.EnsureKit.
            Drawing.UpdateRouteData(tr, ent, d => d[NzStore.KeyBranch] = NzStore.ValTrue);
            Slack.EnsureKit(db, tr, id, s);
        }
        // The minimum-section note is added only when the default section was used.
        var note = section == null ? Drawing.MinSectionNote(sec, s) : "";
        // The length in metres is ent.Length times MetersPerUnit, or times 1 when that setting is
        // unset.
        message = "Отпаечная " + pole.Number + ": " + cores + " жил, сечение " + sec + " мм², " +
            (section == null && s.Lighting ? s.LightWireText + ", " : "") +
            App.Num(ent.Length * (s.MetersPerUnit ?? 1), "0.00") + " м, " + lighting +
            (note.Length > 0 ? "; " + note : "");
        return id;
    }

    /// <summary>
    /// For each ordinary route that starts at a pole and has a cable feed with a FeedChecks record,
    /// removes the two head keys from the route data. It returns one report line per route changed.
    /// Service branches and routes without a start pole are skipped.
    /// </summary>
    public static List<string> DropCableFedHeads(Database db, Transaction tr, ProjectSettings s)
    {
        var list = new List<string>();
        foreach (var id in Drawing.AllRoutes(db, tr))
        {
            if (Drawing.ReadRoute(tr, id, s) is not { } r || r.StartPoleId.IsNull || r.ServiceBranch)
                continue;
            // Only the first feed that has a FeedChecks record is used. When no feed has one,
            // FirstOrDefault returns a default tuple whose Item1 is null.
            var feed = CableLayout.CableFeeds(db, tr, id).FirstOrDefault(x => FeedChecks.Read(tr, x.Item3) != null);
            if (feed.Item1 == null) continue;
            if (FeedChecks.Read(tr, feed.Item3) is not { } tp) continue;
            var pole = Drawing.ReadPole(tr, r.StartPoleId);
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
            // When the route has no stored data, an empty dictionary is written back, so the route
            // is still tagged as a line.
            var data = NzStore.Read(tr, pl) ?? new Dictionary<string, string>();
            data.Remove(NzStore.KeyHeads);
            data.Remove(NzStore.KeyHeadSt);
            NzStore.Write(tr, pl, NzStore.KindLine, data, ObjectId.Null);
            list.Add("Опора " + feed.Item1.Name + ": кабель НН от " + tp.Name + " (опора " +
                (pole?.Number ?? "—") + ") через её плечо — схема заземления " + tp.Name + " к линии № " + feed.Item2.Number + ", тупиковый тип опоры");
        }
        return list;
    }

    /// <summary>
    /// Groups routes by start pole and reworks poles whose only branches are service branches, with
    /// slack-start routes also allowed. A qualifying pole must be unlocked and bound to a line, and
    /// its mark must be of the dead-end or Code38 type. The new support comes from
    /// Slack.FindSupportByAngle and is written only when its mark differs from the current one.
    /// </summary>
    public static List<string> UnbranchServiceHeads(Database db, Transaction tr, ProjectSettings s)
    {
        var list = new List<string>();
        var rsByStart = new Dictionary<ObjectId, List<RouteInfo>>();
        foreach (var id in Drawing.AllRoutes(db, tr))
        {
            if (Drawing.ReadRoute(tr, id, s) is not { } r || r.StartPoleId.IsNull)
                continue;
            // The first route from a pole creates that pole's list.
            if (!rsByStart.TryGetValue(r.StartPoleId, out var routes)) rsByStart[r.StartPoleId] = routes = [];
            routes.Add(r);
        }
        foreach (var pair in rsByStart)
        {
            var rs = pair.Value;
            // A pole is skipped when no service branch starts there, or when any route starting
            // there is neither a service branch nor slack-start.
            if (!rs.Any(r => r.ServiceBranch) || rs.Any(r => !r.ServiceBranch && !r.SlackStart))
                continue;
            if (Drawing.ReadPole(tr, pair.Key) is not { } pole || pole.MarkLocked || pole.RouteId.IsNull || pole.RouteId.IsErased)
                continue;
            if (!App.Reference.Supports.TryGetValue(pole.Mark, out var sp) || sp.TypeCode is not (NetworkRules.DeadendCode or NetworkRules.Code38))
                continue;
            if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl) continue;
            var slackObs = BranchObstacle(tr, pole, s) != null;
            var key = Slack.FindSupportByAngle(sp, PoleTurnAngle(pl, pole, s), slackObs);
            // For a pole that has a section change, the section-change variant is used when the
            // reference has one; otherwise the angle-based key is kept.
            if (key != null && pole.SectionAfter != null) key = NetworkRules.SectionChangeSupport(key, App.Reference) ?? key;
            if (key == null || key.Mark == pole.Mark) continue;
            list.Add("Опора " + pole.Number + ": марка " + pole.Mark + " заменена на " + key.Mark +
                " — триминг отпаечной без оттяжки к базовой (типовые альбома УСЛ УСЛ)");
            pole.Mark = key.Mark;
            Drawing.UpdatePole(db, tr, pole, s);
        }
        return list;
    }

    /// <summary>
    /// Maps each start pole to the directions of its ordinary branches. Service and slack-start
    /// routes and routes with fewer than two vertices are left out. Each direction is the first
    /// segment's Atan2 angle in degrees, in the range -180 to 180. Example: a segment from (0,0) to
    /// (0,5) gives 90. Poles with no qualifying route are absent from the map.
    /// </summary>
    static Dictionary<ObjectId, List<double>> HeadAngles(Database db, Transaction tr, ProjectSettings s)
    {
        var map = new Dictionary<ObjectId, List<double>>();
        foreach (var id in Drawing.AllRoutes(db, tr))
        {
            if (Drawing.ReadRoute(tr, id, s) is not { } r || r.StartPoleId.IsNull || r.ServiceBranch || r.SlackStart)
                continue;
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            if (pl.NumberOfVertices < 2) continue;
            var p0 = pl.GetPoint2dAt(0);
            var p1 = pl.GetPoint2dAt(1);
            if (!map.TryGetValue(r.StartPoleId, out var poleAngles)) map[r.StartPoleId] = poleAngles = [];
            poleAngles.Add(Math.Atan2(p1.Y - p0.Y, p1.X - p0.X) * 180 / Math.PI);
        }
        return map;
    }

    /// <summary>
    /// Re-picks marks at branch start poles and at every pole whose mark has the branch type, and
    /// returns one report line per change. Locked, unbound or unknown-mark poles are skipped.
    /// CrossingSupport is tried first. When it finds nothing and the pole is branch-type with at
    /// least one head, the angle-based branch support is tried next.
    /// </summary>
    public static List<string> CrossingHeads(Database db, Transaction tr, ProjectSettings s)
    {
        var list = new List<string>();
        var angles = HeadAngles(db, tr, s);
        var keys = new HashSet<ObjectId>(angles.Keys);
        // Branch-type poles with no remaining heads are added here; they still reach
        // CrossingSupport, with an empty angle list.
        foreach (var p in Drawing.ReadPoles(db, tr, null).Where(x => App.Reference.Supports.TryGetValue(x.Mark, out var xs) && xs.TypeCode == NetworkRules.BranchCode))
            keys.Add(p.Id);
        string? why = null;
        foreach (var pid in keys)
        {
            if (Drawing.ReadPole(tr, pid) is not { } pole || pole.MarkLocked)
                continue;
            if (pole.RouteId.IsNull || pole.RouteId.IsErased)
                continue;
            if (!App.Reference.Supports.TryGetValue(pole.Mark, out var sp))
                continue;
            if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl) continue;
            // A pole with no head angles gets an empty list.
            var ang = angles.TryGetValue(pid, out var poleAngles) ? poleAngles : [];
            double turn = PoleTurnAngle(pl, pole, s), bearing = PoleBearingDeg(pl, pole);
            var key = NetworkRules.CrossingSupport(sp, turn, bearing, ang, pole.SectionAfter != null, App.Reference, out why);
            if (key != null && key.Mark != pole.Mark)
            {
                // The report text takes its angles and maximum deviation from CheckCrossing.
                var ch = NetworkRules.CheckCrossing(sp, turn, bearing, ang, false, App.Reference);
                list.Add("Опора " + pole.Number + ": марка " + pole.Mark + " заменена на " + key.Mark + ", " + key.TypeName +
                    " (лист ссылки " + key.Sheet + "), углы " + ch.Angles + ", отклонение до " + App.Num(ch.MaxDeviationDeg, "0.##") + "°" +
                    " — перевод на тупиковый тип");
                pole.Mark = key.Mark;
                Drawing.UpdatePole(db, tr, pole, s);
            }
            else if (key == null && sp.TypeCode == NetworkRules.BranchCode && ang.Count > 0)
            {
                var branch = Slack.FindSupportByAngle(sp, turn, BranchObstacle(tr, pole, s) != null);
                var branchKey = branch == null ? null : NetworkRules.BranchSupport(branch, turn, App.Reference, out why);
                // When no branch support is found or its mark is the same, the pole is left
                // untouched.
                if (branchKey == null || branchKey.Mark == pole.Mark)
                    continue;
                var ch = NetworkRules.CheckCrossing(sp, turn, bearing, ang, pole.SectionAfter != null, App.Reference);
                list.Add("Опора " + pole.Number + ": марка " + pole.Mark + " заменена на " + branchKey.Mark + " — триминг отпаечной без оттяжки на базовой: " +
                    (ch != null ? string.Join("; ", ch.Reasons) : ang.Count + " отпаеч."));
                pole.Mark = branchKey.Mark;
                Drawing.UpdatePole(db, tr, pole, s);
            }
        }
        return list;
    }

    /// <summary>
    /// Returns the direction in degrees of the main line at the point closest to the pole, taken
    /// from the first derivative at that parameter. An AutoCAD runtime exception yields 0.
    /// </summary>
    internal static double PoleBearingDeg(Polyline pl, PoleRecord pole)
    {
        var at = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        try
        {
            var p = pl.GetParameterAtPoint(pl.GetClosestPointTo(at, false));
            // A point at the very end of the line is moved just inside the last segment, so that
            // the derivative is taken along that segment. Math.Max keeps the parameter from
            // falling below StartParam.
            if (p >= pl.EndParam - 1e-9) p = Math.Max(pl.StartParam, pl.EndParam - 1e-6);
            var d = pl.GetFirstDerivative(p);
            return Math.Atan2(d.Y, d.X) * 180 / Math.PI;
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Report-only: lists unlocked, bound poles with branch heads whose non-branch-type mark fails
    /// CheckCrossing. A pole is only listed when its support has no Extra and the reference has a
    /// branch-type support with the same circuits and post code. The drawing is not changed.
    /// </summary>
    public static List<(PoleRecord pole, SupportInfo need, NetworkRules.CrossingCheck why)> CrossingMisses(Database db, Transaction tr, ProjectSettings s)
    {
        var list = new List<(PoleRecord, SupportInfo, NetworkRules.CrossingCheck)>();
        foreach (var (pid, ang) in HeadAngles(db, tr, s))
        {
            if (Drawing.ReadPole(tr, pid) is not { } pole || pole.MarkLocked)
                continue;
            if (pole.RouteId.IsNull || pole.RouteId.IsErased)
                continue;
            if (!App.Reference.Supports.TryGetValue(pole.Mark, out var sp) || sp.TypeCode == NetworkRules.BranchCode)
                continue;
            if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl) continue;
            var ch = NetworkRules.CheckCrossing(sp, PoleTurnAngle(pl, pole, s), PoleBearingDeg(pl, pole), ang, pole.SectionAfter != null, App.Reference);
            // The property pattern also skips a null check result.
            if (ch is { Fits: false } && sp.Extra == null &&
                App.Reference.FindSupport(NetworkRules.BranchCode, sp.Circuits, sp.PostCode) is { } need)
                list.Add((pole, need, ch));
        }
        return list;
    }

    /// <summary>
    /// Returns warning texts, each paired with its pole id. Unlike the passes above, locked poles
    /// are included.
    /// </summary>
    public static List<(string, ObjectId)> CrossingWarnings(Database db, Transaction tr, ProjectSettings s)
    {
        var list = new List<(string, ObjectId)>();
        string? why = null;
        foreach (var (pid, ang) in HeadAngles(db, tr, s))
        {
            if (Drawing.ReadPole(tr, pid) is not { } pole)
                continue;
            if (pole.RouteId.IsNull || pole.RouteId.IsErased)
                continue;
            if (!App.Reference.Supports.TryGetValue(pole.Mark, out var sp))
                continue;
            if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl) continue;
            double turn = PoleTurnAngle(pl, pole, s), bearing = PoleBearingDeg(pl, pole);
            // A branch-type pole with exactly one head gets a dead-end suggestion, naming the
            // dead-end mark when the reference has one with the same circuits and post code.
            if (sp.TypeCode == NetworkRules.BranchCode && ang.Count == 1)
            {
                var dead = App.Reference.FindSupport(NetworkRules.DeadendCode, sp.Circuits, sp.PostCode);
                list.Add(("Опора " + pole.Number + " (" + pole.Mark + "): одна отпаечная под углом — на тупиковый тип " +
                    (dead != null ? "«" + dead.Mark + "» " : "") + "(набор «Тупиковые типы» по вводимым, см. УСЛ ~6,27)", pole.Id));
            }
            else if (NetworkRules.CheckCrossing(sp, turn, bearing, ang, pole.SectionAfter != null, App.Reference) is { } ch)
            {
                if (sp.TypeCode == NetworkRules.BranchCode)
                {
                    if (!ch.Fits)
                        list.Add(("Опора " + pole.Number + " (" + pole.Mark + ", тупиковая по ссылке): " +
                            string.Join("; ", ch.Reasons) + " (углы " + ch.Angles + ")", pole.Id));
                }
                else if (!ch.Fits)
                {
                    // The hint about automatic selection is added only when a branch-type support
                    // exists and the pole's mark is not locked.
                    var hasBranchType = sp.Extra == null && App.Reference.FindSupport(NetworkRules.BranchCode, sp.Circuits, sp.PostCode) != null;
                    list.Add(("Опора " + pole.Number + " (" + pole.Mark + "): " + string.Join("; ", ch.Reasons) +
                        " (углы " + ch.Angles + ")" + (hasBranchType && !pole.MarkLocked ? " — подбор по сближению сводит к марке без троса" : ""), pole.Id));
                }
                else
                {
                    // When the crossing fits, a warning is raised only if a different support
                    // would apply to a locked pole, or if none applies and a reason was given.
                    var key = NetworkRules.CrossingSupport(sp, turn, bearing, ang, pole.SectionAfter != null, App.Reference, out why);
                    if (key != null && pole.MarkLocked)
                        list.Add(("Опора " + pole.Number + " (" + pole.Mark + "): угол к левой " + ch.Angles +
                            " — по соседним углам подошла бы " + key.Mark + " (лист ссылки " + key.Sheet + "), но марка подобрана вручную — перекрёстка нет", pole.Id));
                    else if (key == null && why != null)
                        list.Add(("Опора " + pole.Number + ": перекрёстка нет, " + why, pole.Id));
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Replaces a service span that is too long with a branch carrying evenly spaced new poles, and
    /// moves the VruRecord to the last of them. When the distance fits the service span limit, it
    /// returns a message and changes nothing. Cable records, incomplete settings and a missing pole
    /// throw.
    /// </summary>
    public static string ServiceToBranch(Database db, Transaction tr, VruRecord vru, ProjectSettings s)
    {
        if (!s.IsComplete) throw new InvalidOperationException("Не заполнены настройки проекта: " + s.MissingText());
        var pole = vru.PoleId.IsNull ? null : Drawing.ReadPole(tr, vru.PoleId);
        if (pole == null) throw new InvalidOperationException("Нет опоры с вурезом");
        if (vru.Cable) throw new InvalidOperationException("Отпайку подбирают к проволочному вурезу");
        double mpu = s.MetersPerUnit.Value, dist = pole.Position.DistanceTo(vru.Position) * mpu;
        if (DistributionBoard.MaxServiceSpanM(vru, s) is not { } max)
            throw new InvalidOperationException("Для всех жил вурез (" + vru.WireText + ") НПГ не дают нормы пролётов по воде, на землю, через улицу — отпаечника к нему нет, отпайте линию трасчисло");
        // The 0.005 m tolerance keeps rounding noise in the distance from forcing a branch.
        if (dist <= max + 0.005) return "Пролёт до вуреза " + App.Num(dist, "0.00") + " м ≤ " + App.Num(max, "0.##") + " м — отпаечник не нужен, обход его ровно на 0,6 м ближе";
        if (BranchObstacle(tr, pole, s) is { } obs) throw new InvalidOperationException(obs + " — сначала перенесите отпаечник в свободное место (порядок 4.8)");
        if (DistributionBoard.MaxBranchSpanM(vru, s) is not { } branchMax)
            throw new InvalidOperationException("Для всех жил вурез (" + vru.WireText + ") НПГ не дают нормы пролётов отпайки");
        // The span count is n = ceil(dist / min(branchMax, max)), at least 2; subtracting 1e-9
        // stops exact multiples from rounding up. Example: dist 70 m, branchMax 40, max 25 → 2.8 →
        // n = 3, spans of 23.33 m, two new poles.
        int n = Math.Max(2, (int)Math.Ceiling(dist / Math.Min(branchMax, max) - 1e-9));
        // Dividing the vector by dist and multiplying by mpu gives dir a length of 1. At(i)
        // therefore lies i spans from the pole, and At(n) would be the VruRecord's position.
        double span = dist / n; var dir = (vru.Position - pole.Position) / dist * mpu;
        Point3d At(int i) => pole.Position + dir * (span * i / mpu);
        // The branch runs from the pole to the last intermediate pole; a three-phase record gets 4
        // cores, any other gets 2.
        var id = CreateBranch(db, tr, pole, [At(n - 1)], s, out var msg, vru.Section, vru.Phases == 3 ? 4 : 2, service: true);
        var pl = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
        Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyServiceBranch] = NzStore.ValTrue);
        var support = App.Reference.FindSupport("36", 1, NzStore.ValTrue) ?? throw new InvalidOperationException("В таблице ссылки нет опоры 36");
        var variant = vru.Phases == 3 ? 1 : 0;
        var space = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        var last = ObjectId.Null;
        var lastNumber = "";
        // New poles are numbered with this prefix followed by 1 to n−1 and face along dir.
        var prefix = Drawing.BranchPrefix(db, tr, id, pole);
        for (int i = 1; i <= n - 1; i++)
        {
            var at = new Point3d(At(i).X, At(i).Y, pl.Elevation);
            var rec = new PoleRecord
            {
                Number = prefix + i.ToString(CultureInfo.InvariantCulture), Mark = support.Mark, Variant = variant,
                Lighting = false, RouteId = id, Synced = at,
            };
            last = Drawing.InsertPole(db, tr, space, at, Math.Atan2(dir.Y, dir.X), rec, s);
            lastNumber = rec.Number;
        }
        // The vertex text and widths are refreshed only after all poles have been inserted.
        Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyVerts] = Drawing.VertsText(pl));
        Drawing.ApplyWidths(db, tr, id, s);
        // The VruRecord is re-read, re-pointed at the last new pole and written. Only after that
        // are labels and lines synced, so they see the new pole.
        var updated = DistributionBoard.Read(tr, vru.Id);
        updated.PoleId = last;
        DistributionBoard.Write(db, tr, updated, s);
        Labels.Sync(db, tr, s);
        DistributionBoard.SyncLines(db, tr, s);
        return "Пролёт до вуреза " + App.Num(dist, "0.00") + " м > " + App.Num(max, "0.##") + " м (" + vru.WireText + "); " +
            "пролётов " + n + " по " + App.Num(span, "0.00") + " м (норма отпайки " + App.Num(branchMax, "0.##") + " м, ввода " + App.Num(max, "0.##") + " м); " +
            "от опоры " + pole.Number + " марка " + support.Mark + ": " + (n - 1) + " опор " + prefix + "1 – " + lastNumber + "; " +
            DistributionBoard.Title(updated) + " на опоре " + lastNumber + ", " + App.Num(span, "0.00") + " м до вуреза; " + msg;
    }

    /// <summary>
    /// Puts a service branch and its end pole at the given point and attaches the VruRecord to that
    /// pole. A point within two pole diameters of the current pole falls back to ServiceToBranch,
    /// and the record's resulting pole is returned. Otherwise one segment is drawn from the pole to
    /// the point.
    /// </summary>
    public static ObjectId PoleOnService(Database db, Transaction tr, VruRecord vru, Point3d at, string mark, ProjectSettings s, out string message)
    {
        var pole = vru.PoleId.IsNull ? null : Drawing.ReadPole(tr, vru.PoleId);
        if (pole == null) throw new InvalidOperationException("Нет опоры с вурезом");
        if (BranchObstacle(tr, pole, s) is { } obs) throw new InvalidOperationException(obs);
        if (pole.Position.DistanceTo(new Point3d(at.X, at.Y, pole.Position.Z)) <= s.ToUnits(2 * s.PoleDiameterM))
        {
            message = ServiceToBranch(db, tr, vru, s);
            return DistributionBoard.Read(tr, vru.Id).PoleId;
        }
        var id = CreateBranch(db, tr, pole, [new Point3d(at.X, at.Y, pole.Position.Z)], s, out var branchMessage, vru.Section, vru.Phases == 3 ? 4 : 2, service: true);
        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(id, OpenMode.ForWrite), d => d[NzStore.KeyServiceBranch] = NzStore.ValTrue);
        var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead); var p0 = pl.GetPoint3dAt(0); var p1 = pl.GetPoint3dAt(1);
        // A chosen mark of type 10 or 15 with no Extra is swapped for the type 36 mark with the
        // same circuits and post code, when the reference has one.
        if (App.Reference.Supports.TryGetValue(mark, out var chosen) && chosen.TypeCode is ("10" or "15") && chosen.Extra == null &&
            App.Reference.FindSupport("36", chosen.Circuits, chosen.PostCode) is { } support36) mark = support36.Mark;
        var bndAt = new Point3d(at.X, at.Y, pl.Elevation);
        // The end pole is rotated along the branch's first segment.
        var bnd = Drawing.InsertPole(db, tr, (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite), bndAt, Math.Atan2(p1.Y - p0.Y, p1.X - p0.X),
            new PoleRecord { Mark = mark, RouteId = id, Position = bndAt }, s);
        // The variant is set after insertion and only for marks starting with "36": 1 for
        // three-phase, otherwise 0.
        if (Drawing.ReadPole(tr, bnd) is { } bndPole && bndPole.Mark.StartsWith("36"))
        {
            bndPole.Variant = vru.Phases == 3 ? 1 : 0;
            Drawing.UpdatePole(db, tr, bndPole, s);
        }
        var updated = DistributionBoard.Read(tr, vru.Id);
        updated.PoleId = bnd;
        DistributionBoard.Write(db, tr, updated, s);
        Labels.Sync(db, tr, s);
        DistributionBoard.SyncLines(db, tr, s);
        double mpu = s.MetersPerUnit ?? 1;
        message = DistributionBoard.Title(updated) + " встык на вурезе опоры " + pole.Number + ": " + App.Num(p0.DistanceTo(p1) * mpu, "0.00") + " м по линии (кронштейн 230 мм, нормы пролётов — межфазный промежуток, 6.2 не больше 0,11 м), развязка " +
            App.Num(new Point3d(at.X, at.Y, pole.Position.Z).DistanceTo(vru.Position) * mpu, "0.00") + " м до вурезной опоры; " + branchMessage;
        return bnd;
    }

    /// <summary>
    /// A snapshot of one route, with its poles and stations as returned by LinePoles and its
    /// per-span sections from SpanSections. HasHead is set when the route starts at a pole.
    /// </summary>
    public sealed class Line
    {
        public ObjectId RouteId;
        public int StartSection;
        public bool HasHead;
        public List<(PoleRecord pole, double station)> Poles = [];
        public List<int> Sections = [];
    }

    /// <summary>
    /// Converts the poles to SpanPole records, keyed by handle text so that AssignSection can match
    /// ChangedPoles. With a head, the first pole is marked Foreign and is never written back.
    /// </summary>
    static List<SpanPole> SpanPoles(Line line) =>
        line.Poles.Select((x, i) => new SpanPole
        {
            Id = x.pole.Id.Handle.ToString(), Number = x.pole.Number, Mark = x.pole.Mark,
            Station = x.station, SectionAfter = x.pole.SectionAfter, MarkBefore = x.pole.MarkBefore,
            Foreign = line.HasHead && i == 0, MarkLocked = x.pole.MarkLocked,
        }).ToList();

    /// <summary>
    /// Throws when the route has no stored data.
    /// </summary>
    public static Line ReadLine(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        var r = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException("Нет данных линии");
        var line = new Line
        {
            RouteId = routeId, StartSection = r.Section,
            Poles = Drawing.LinePoles(db, tr, pl, s), HasHead = !r.StartPoleId.IsNull,
        };
        line.Sections = SpanSections.Sections(r.Section, SpanPoles(line));
        return line;
    }

    /// <summary>
    /// Plans a section change for a range of spans, and applies it only when apply is true. A route
    /// needs at least two poles. Routes with more than one circuit use the route's span tables;
    /// others use section-based limits.
    /// </summary>
    public static SectionPlan AssignSection(Database db, Transaction tr, ObjectId routeId, int fromSpan, int toSpan, int section, ProjectSettings s, bool apply)
    {
        var line = ReadLine(db, tr, routeId, s);
        if (line.Poles.Count < 2)
            throw new InvalidOperationException("В линии нет пролётов");
        var poles = SpanPoles(line);
        var route = Drawing.ReadRoute(tr, routeId, s);
        var plan = route.Circuits.Count > 1
            ? SpanSections.Assign(line.StartSection, poles, fromSpan, toSpan, section, App.Reference,
                at => Drawing.MaxSpanForRoute(route, at, s), Drawing.SpanTablesText(route))
            : SpanSections.Assign(line.StartSection, poles, fromSpan, toSpan, section, App.Reference,
                at => Drawing.MaxSpanForSection(at, s), "нормы пролётов расчётом п. 3.2.8");
        if (!apply) return plan;
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        // The route's start section is rewritten only when the plan changed it.
        if (plan.StartSection != line.StartSection)
            Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyRouteSection] = plan.StartSection.ToString(CultureInfo.InvariantCulture));
        // poles and line.Poles share one order, so index i pairs each SpanPole with its record;
        // the mark and section values are copied from the SpanPole list that was handed to Assign.
        for (int i = 0; i < poles.Count; i++)
            if (!poles[i].Foreign && plan.ChangedPoles.Contains(poles[i].Id))
            {
                var rec = line.Poles[i].pole;
                rec.Mark = poles[i].Mark;
                rec.SectionAfter = poles[i].SectionAfter;
                rec.MarkBefore = poles[i].MarkBefore;
                Drawing.UpdatePole(db, tr, rec, s);
            }
        Drawing.ApplyWidths(db, tr, routeId, s);
        return plan;
    }

    /// <summary>
    /// Converts a polyline vertex to the Pt type that RoutePlacer.TurnAngleDeg takes.
    /// </summary>
    static Pt P(int i, Polyline pl)
    {
        var p = pl.GetPoint2dAt(i);
        return new Pt(p.X, p.Y);
    }
}
