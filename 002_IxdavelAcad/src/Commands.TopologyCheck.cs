/*
 * Connects a route polyline to a TpRecord station and handles related route upkeep. Interactive
 * code gathers a feeder polyline or docking-pole points for each missing line, then hands parallel
 * lists (extras, targets, missing) to BuildRouteConnection, which funnels into
 * BuildPlacementReport. The other helpers name the lines of a route, anchor a connection at a
 * picked pole or point, inserting a pole mid-span when needed, renumber poles that are out of
 * order, and attach a free route end to a nearby KTP. Failures inside connection building surface
 * as InvalidOperationException, whose message is reported instead of being rethrown. A feedback
 * command at the end opens a screenshot-based window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static Ixdavel.Acad.App;
using Obvovio.Acad.Sheets;
using Obvovio.Ui;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Для недостающих линий спрашивает фидерную линию или точки стыковочного столба, ведёт переход к ТП и сообщает итог.</summary>
    private void ImportMissingPoles(Document doc, ProjectSettings project, ObjectId routeId, TpRecord station,
        PoleRecord pole, List<(string New, int Number)> missing, bool pickFirst)
    {
        Database db = doc.Database;
        Editor ed = doc.Editor;
        var extras = new List<List<Point3d>>();
        var targets = new List<ObjectId>();
        string xrec, link;
        // extras and targets get one entry per missing line in the same order, so index i in every
        // list refers to the same line.
        for (var i = 0; i < missing.Count; i++)
        {
            if (pickFirst && i == 0)
            {
                var ask = new PromptEntityOptions($"\n{missing[i].New}: выберите фидерную линию для «{station.Name}» (Esc - без линии): ");
                ask.SetRejectMessage("\nСняла сюда не выбирается: перед выбором необходимо её переключить на «{new}».");
                ask.AddAllowedClass(typeof(Polyline), true);
                var got = ed.GetEntity(ask);
                // Esc at any prompt leaves the whole method before the transaction starts, so
                // nothing is drawn for any line.
                if (got.Status != PromptStatus.OK) return;
                targets.Add(got.ObjectId);
                // An empty point list keeps extras aligned with targets when a feeder polyline is
                // chosen instead of points.
                extras.Add([]);
            }
            else
            {
                targets.Add(ObjectId.Null);
                var addToInsert = CollectRoutePoints(ed, project, station.Position,
                    $"\n{missing[i].New}: выберите где сделать стыковочный столб для перехода на «{station.Name}» {pole.Number} (Esc - без столба): ",
                    null,
                    $"\n{missing[i].New}: следующая точка к опоре {pole.Number} (Esc - без столба): ",
                    $"столба для линии {missing[i].New}", 6, null, null);
                if (addToInsert == null) return;
                // The collected path is closed off at the existing pole, so every docking route
                // ends there.
                addToInsert.Add(pole.Position);
                extras.Add(addToInsert);
            }
        }

        try
        {
            using var t = db.TransactionManager.StartTransaction();
            xrec = BuildRouteConnection(db, t, project, routeId, station, pole.Id, extras, targets, missing);
            t.Commit();
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
            return;
        }

        link = PlanJointing(db, project, station.Id, pole.Id);
        if (!string.IsNullOrEmpty(link)) xrec += "\n" + link;

        // Topology sync and layer sync run only after a successful commit, so they see the new
        // connection.
        Topology.SyncAll(db, project, Confirm, Report, App.Message);
        SyncDrawingLayers(db, project);
        Report(xrec + "\nПереход выполнен.");
    }

    /// <summary>Ведёт переход к ТП от существующего столба: фидерные данные линий читаются с трассы.</summary>
    internal static string BuildRouteConnection(Database db, Transaction tr, ProjectSettings project, ObjectId routeId,
        TpRecord station, ObjectId poleId, List<List<Point3d>> extras, List<ObjectId> targets,
        List<(string New, int Number)> missing)
    {
        // The exception thrown here is caught by ImportMissingPoles and shown as its message.
        PoleRecord pole = Drawing.ReadPole(tr, poleId)
                          ?? throw new InvalidOperationException("У столба перехода в базе нет записи.");
        var insert = new PoleTarget { Pole = pole, RouteId = routeId, At = pole.Position };
        // Feeder data is read per missing line by its circuit number, in the same order as
        // missing.
        var feeds = missing.Select(m => FeedChecks.ReadFeeder(tr, routeId, m.Number)).ToList();
        return BuildPlacementReport(db, tr, project, station, insert, extras, missing, targets, feeds);
    }

    /// <summary>Подключает трассу к ТП; если связка не простая, сначала снимаются кабели.</summary>
    internal static string ConnectWithSpec(Database db, Transaction tr, ProjectSettings project, ObjectId routeId,
        ConnectionState state, TpRecord station)
    {
        // Any existing connection kind is detached before the route is connected.
        if (state.Kind != RouteKind.None)
            DisconnectCables(db, tr, project, routeId, state, true);
        FeedChecks.Connect(db, tr, routeId, station, project, out string xrec);
        return xrec;
    }

    /// <summary>Имена и номера линий трассы: по цепям, а при одной цепи - имя линии, фидера или первое свободное имя ТП.</summary>
    internal static List<(string New, int Number)> ReadLineNames(Database db, Transaction tr, ProjectSettings project,
        ObjectId routeId, TpRecord station)
    {
        var route = Drawing.ReadRoute(tr, routeId, project);
        // With zero or one circuit, a single line numbered 1 is returned. For an empty LineName
        // and an empty feeder name, the station's first free line name is used.
        if (route.Circuits.Count <= 1)
        {
            var lines = new List<(string New, int Number)>();
            string name;
            if (route.LineName.Length <= 0)
            {
                string feeder = FeedChecks.ReadFeeder(tr, routeId, 1).Name;
                name = !string.IsNullOrEmpty(feeder) ? feeder : FeedChecks.FirstFreeLineName(db, tr, station.Id, project);
            }
            else
            {
                name = route.LineName;
            }
            lines.Add((name, 1));
            return lines;
        }

        return route.Circuits.Select(c => (c.LineName, c.Number)).ToList();
    }

    /// <summary>Ведёт переход к ТП от точки или выбранного столба; при попадании в середину пролёта вставляет опору перехода.</summary>
    internal static string ConnectRouteSegments(Database db, Transaction tr, ProjectSettings project, ObjectId routeId,
        ConnectionState state, TpRecord station, ObjectId pickedPole, Point3d near, double retreat,
        List<List<Point3d>> extras, List<ObjectId> targets, List<(string New, int Number)> lines,
        out ObjectId insertedBefore)
    {
        insertedBefore = ObjectId.Null;
        var feeds = lines.Select(_ => new FeederData()).ToList();
        // Air routes have feeder data read before the cables are disconnected, and cable routes
        // after. For RouteKind.None, the entries stay as empty FeederData.
        if (state.Kind == RouteKind.Air)
            for (var i = 0; i < lines.Count; i++)
                feeds[i] = FeedChecks.ReadFeeder(tr, routeId, lines[i].Number);
        if (state.Kind != RouteKind.None)
            DisconnectCables(db, tr, project, routeId, state, true);
        if (state.Kind == RouteKind.Cable)
            for (var i = 0; i < lines.Count; i++)
                feeds[i] = FeedChecks.ReadFeeder(tr, routeId, lines[i].Number);

        var extra = new List<string>();
        // A picked pole takes precedence over the clicked point as the place to search for an
        // attachment.
        var anchor = FindPoleAttachment(db, tr, project, !pickedPole.IsNull ? Drawing.ReadPole(tr, pickedPole).Position : near);
        if (anchor == null) throw new InvalidOperationException("В этой точке нельзя поставить опору перехода.");
        if (anchor.Obstacle.Length > 0) throw new InvalidOperationException(anchor.Obstacle);
        // A mid-span hit on a pole that is not a feed point gets a new pole inserted by
        // Slack.InsertFeed, and the anchor is then moved to that inserted pole.
        if (anchor.Middle && anchor.Pole is { FeedPoint: false })
        {
            extra.Add(Slack.InsertFeed(db, tr, anchor.Pole, retreat, project, out insertedBefore, true));
            var inserted = Drawing.ReadPole(tr, insertedBefore);
            anchor = new PoleTarget { Pole = inserted, RouteId = routeId, At = inserted.Position };
        }

        // The placement report comes first in the output, ahead of the insertion message.
        extra.Insert(0, BuildPlacementReport(db, tr, project, station, anchor, extras, lines, targets, feeds));

        return string.Join("\n", extra);
    }

    /// <summary>Если номера опор трассы идут не по порядку, предлагает пронумеровать линию заново с 1.</summary>
    internal static string RenumberRouteText(Database db, ProjectSettings project, ObjectId pole)
    {
        bool bad;
        using (var rt = db.TransactionManager.StartTransaction())
        {
            ObjectId r = Drawing.ReadPole(rt, pole).RouteId;
            var on = Drawing.OwnPolesOnRoute(db, rt, (Polyline)rt.GetObject(r, OpenMode.ForRead), project);
            // Flags the route when any pole's number differs from its 1-based position in
            // numbering order. For example, poles ordered as "1", "3", "2" fail at position 2.
            bad = on.Count > 0 && Drawing.NumberingOrder(on).Select((o, i) => (o.Item1.Number, i + 1)).Any(x => x.Item1 != x.Item2.ToString());
            rt.Commit();
        }

        // Returns empty when the order is fine. Outside the console the user must confirm, while
        // in the console renumbering proceeds without asking.
        if (!bad || !IsConsole && !Confirm("\nЛиния приходит в ТП двумя спусками или в подъездную идёт обратно - ради перехода её можно разобрать, как их ждет ход: с 1 за подстанцию.")) return "";

        using var t = db.TransactionManager.StartTransaction();
        var first = Drawing.RenumberRoute(db, t, Drawing.ReadPole(t, pole)?.RouteId ?? ObjectId.Null, project, 1);
        t.Commit();
        return $"\nЛинию разобрали и пронумеровали заново с {first}.";
    }

    /// <summary>Свободный конец трассы без источника подключает к ближайшей КТП, если она ближе нормы выхода КТП.</summary>
    internal static string ConnectKtpOutlet(Database db, Transaction tr, ObjectId routeId, ProjectSettings project)
    {
        var limit = App.Reference.KtpOutlet;
        if (limit == null) return null;
        RouteInfo route = Drawing.ReadRoute(tr, routeId, project);
        // Only a route with no source, no start pole and no service-branch flag qualifies.
        if (route == null || !route.SourceId.IsNull || !route.StartPoleId.IsNull || route.ServiceBranch) return null;
        if (CableLayout.CableFeeds(db, tr, routeId).Count > 0) return null;
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        // Endpoints are taken as vertices, so polylines with arcs or fewer than two vertices are
        // skipped.
        if (pl.NumberOfVertices < 2 || pl.HasBulges) return null;

        double mpu = project.MetersPerUnit.GetValueOrDefault(1d);
        Point2d[] ends = { pl.GetPoint2dAt(0), pl.GetPoint2dAt(pl.NumberOfVertices - 1) };
        // Each station's distance is the nearer of the two ends, in drawing units times
        // MetersPerUnit (default 1). With ends 12 and 40 units away and 0.5 m per unit, it is 6 m,
        // accepted under a 10 m limit.
        var nearest = FeedChecks.All(db, tr)
            .Select(tp => (Tp: tp, Distance: ends.Min(e => e.GetDistanceTo(new Point2d(tp.Position.X, tp.Position.Y))) * mpu))
            .Where(x => x.Distance <= limit.MaxDistanceKtpToSupportM)
            .OrderBy(x => x.Distance)
            .FirstOrDefault();
        if (nearest.Tp == null) return null;

        // A failed connection returns an explanatory message instead of throwing, so callers
        // always get text or null.
        try
        {
            FeedChecks.Connect(db, tr, routeId, nearest.Tp, project, out string xrec);
            return $"\nВыход КТП «{nearest.Tp.Name}»: конец трассы ближе {App.Num(limit.MaxDistanceKtpToSupportM, "0.#")} м ({limit.Source}) - трасса подключена к КТП. " + xrec + "\n";
        }
        catch (InvalidOperationException ex)
        {
            return $"\nВыход КТП «{nearest.Tp.Name}»: не подключено - " + ex.Message;
        }
    }

    /// <summary>
    /// The window is opened through ErrorLog.Run under the label "Отзыв".
    /// </summary>
    [CommandMethod("NZ_OTZYV")]
    public void FeedbackCommand() => ErrorLog.Run("Отзыв", ShowFeedbackWindow);

    private void ShowFeedbackWindow()
    {
        // In the console there is no window to show, so the command does nothing there.
        if (IsConsole) return;
        try
        {
            Modal.Show(new FeedbackWindow(ScreenShot.CaptureMainWindow()));
        }
        catch (System.Exception ex)
        {
            // The failure is logged and also shown to the user, and it is not rethrown.
            ErrorLog.Note(ex, "Отзыв", "окно отзыва");
            Report("Не удалось открыть окно отзыва: " + ex.Message);
        }
    }
}
