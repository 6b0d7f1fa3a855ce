/*
 * Works with polyline routes in AutoCAD. It picks which end of a route to act on, checks whether
 * that end is already taken, works out the next pole number, renumbers poles on one route or on
 * every route, chooses a support mark from the turn angle and redraws span data. PickRouteEnd and
 * SelectRouteTarget both settle on an end by comparing a point with the first and last vertex, and
 * SelectRouteTarget uses DescribeRouteEnd to learn which ends are free. The helpers that take a
 * Transaction use the caller's transaction and never commit it; PickRouteEnd, SelectRouteTarget
 * and RenumberAll open and commit their own.
 */
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// Выбор существующей трассы; возвращает её Id и сторону (true — от первой опоры).
    static RouteEnd? PickRouteEnd(Document doc, ProjectSettings settings, string prompt)
    {
        var ed = doc.Editor;
        Database db = doc.Database;
        PromptEntityOptions opt = new(prompt);
        opt.SetRejectMessage(Cs.Msg.SelectRoute);
        // exactMatch means only a Polyline itself can be picked, not a derived class.
        opt.AddAllowedClass(typeof(Polyline), exactMatch: true);
        PromptEntityResult res = ed.GetEntity(opt);
        if (res.Status != PromptStatus.OK)
            return null;
        using Transaction tr = db.TransactionManager.StartTransaction();
        // A polyline that ReadRoute cannot read as a route is refused with a message, and the
        // read-only transaction is disposed without a commit.
        if (Drawing.ReadRoute(tr, res.ObjectId, settings) == null)
        {
            Report(Cs.Msg.NotRoute);
            return null;
        }
        Polyline pline = (Polyline)tr.GetObject(res.ObjectId, OpenMode.ForRead);
        // PickedPoint is in UCS, so it is moved to WCS and then set to the polyline's elevation,
        // making the comparison depend only on X and Y. Example: with start (0,0), end (100,0) and
        // a pick at (10,0), 10 < 90 gives AtStart true. A tie gives the end.
        Point3d p = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
        Point3d pp = new(p.X, p.Y, pline.Elevation);
        bool atStart = pp.DistanceTo(pline.GetPoint3dAt(0)) < pp.DistanceTo(pline.GetPoint3dAt(pline.NumberOfVertices - 1));
        tr.Commit();
        return new RouteEnd { RouteId = res.ObjectId, AtStart = atStart };
    }
    /// <summary>Выбор трассы с учётом заранее выбранных объектов: одна выбранная трасса берётся сразу, иначе — запрос указать трассу.</summary>
    static RouteEnd SelectRouteTarget(Document doc, ProjectSettings settings, string prompt)
    {
        var ed = doc.Editor;
        Database db = doc.Database;
        PromptSelectionResult sel = ed.SelectImplied();                                 // именно выбранные заранее
        ObjectId id = ObjectId.Null;
        bool atStartS = false, atStartE = false;
        Point3d a = new(), b = new();
        if (sel.Status == PromptStatus.OK)
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            // Only preselected objects that read as routes are counted. Zero or several routes
            // leave id null, and the user is asked to pick one.
            var routes = sel.Value.GetObjectIds()
                .Where(i => Drawing.ReadRoute(tr, i, settings) != null).ToList();
            if (routes.Count == 1)
            {
                id = routes[0];
                // DescribeRouteEnd returns null for a free end, so atStartS means "start is free"
                // and atStartE means "end is free".
                atStartS = DescribeRouteEnd(db, tr, new RouteEnd { RouteId = id, AtStart = true }, settings) == null;
                atStartE = DescribeRouteEnd(db, tr, new RouteEnd { RouteId = id, AtStart = false }, settings) == null;
                Polyline p = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                a = p.GetPoint3dAt(0);
                b = p.GetPoint3dAt(p.NumberOfVertices - 1);
            }
            tr.Commit();
        }
        if (id.IsNull)
            return PickRouteEnd(doc, settings, prompt);                                  // ничего не выбрано/несколько — просим указать
        // Exactly one free end: when the start is free, atStartS is true and the start is
        // returned; otherwise the end is returned.
        if (atStartS != atStartE)
            return new RouteEnd { RouteId = id, AtStart = atStartS };                     // свободна только одна сторона
        if (!atStartS)
            return new RouteEnd { RouteId = id, AtStart = false };                        // обе стороны заняты — берём конец
        // Both ends are free, so the user points near the side they want. Cancelling returns null.
        var side = ed.GetPoint(Cs.Msg.PickRouteSide);
        if (side.Status != PromptStatus.OK)
            return null;
        Point3d p2 = side.Value.TransformBy(ed.CurrentUserCoordinateSystem);
        // The point is flattened to the start vertex's Z, then the nearer vertex decides, as in
        // PickRouteEnd.
        Point3d pp = new(p2.X, p2.Y, a.Z);
        return new RouteEnd { RouteId = id, AtStart = pp.DistanceTo(a) < pp.DistanceTo(b) };
    }
    /// <summary>Сообщение о том, что выбранный конец трассы занят; null — конец свободен.</summary>
    static string DescribeRouteEnd(Database db, Transaction tr, RouteEnd end, ProjectSettings settings)
    {
        // The caller must pass an id that reads as a route; route is used without a null check.
        RouteInfo route = Drawing.ReadRoute(tr, end.RouteId, settings);
        if (end.AtStart)
        {
            // The start counts as taken when the route has a source, or when its start pole can be
            // read. That pole's number is then put in the message.
            if (!route.SourceId.IsNull)
                return Cs.Msg.EndPoleRef;
            if (!route.StartPoleId.IsNull && Drawing.ReadPole(tr, route.StartPoleId) is { } sp)
                return "точке опоры №" + sp.Number + Cs.Msg.AlreadyHere;
            return null;
        }
        var pl = (Polyline)tr.GetObject(end.RouteId, OpenMode.ForRead);
        // The end counts as taken only when one of the route's own poles sits at the last vertex
        // and another route starts from that same pole.
        PoleRecord endPole = FindEndPole(db, tr, pl, settings, false);
        if (endPole != null)
        {
            foreach (ObjectId id in Drawing.AllRoutes(db, tr))
                if (id != end.RouteId
                    && Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(id, OpenMode.ForRead)) == endPole.Id
                    && Drawing.IsRouteEnd(tr, endPole, settings))
                    return "точке опоры №" + endPole.Number + Cs.Msg.RouteFromOwn;
        }
        return null;
    }
    static PoleRecord FindEndPole(Database db, Transaction tr, Polyline pl, ProjectSettings settings, bool atStart)
    {
        var own = Drawing.OwnPolesOnRoute(db, tr, pl, settings);
        if (own.Count == 0)
            return null;
        // The first own pole is tested for the start and the last one for the end. No other pole
        // is considered.
        PoleRecord pole = atStart ? own[0].Item1 : own[own.Count - 1].Item1;
        Point3d mid = atStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
        Point3d pc = pole.Position;
        // The pole is kept only if its planar distance to that vertex, scaled by MetersPerUnit (1
        // when unset), is at most 0.2. Example: 0.15 units at scale 1 passes, and 150 units at
        // 0.001 also gives 0.15. The negated form also rejects a NaN distance.
        if (!(new Point3d(pc.X, pc.Y, pl.Elevation).DistanceTo(mid) * settings.MetersPerUnit.GetValueOrDefault(1) <= 0.2))
            return null;
        return pole;
    }
    /// <summary>Приставка и номер новой опоры трассы: у ответвления — приставка ветки, иначе следующий номер.</summary>
    static (string prefix, int number) NextPoleNumbering(Database db, Transaction tr, Polyline pl,
        RouteInfo route, ProjectSettings settings)
    {
        var own = Drawing.OwnPolesOnRoute(db, tr, pl, settings);
        if (!route.StartPoleId.IsNull)
        {
            PoleRecord start = Drawing.ReadPole(tr, route.StartPoleId);
            // A start pole that IsRouteEnd rejects marks a branch. The branch prefix is then used,
            // and NextBranchNumber picks the next number among the own poles.
            if (start != null && !Drawing.IsRouteEnd(tr, start, settings))
            {
                string prefixB = Drawing.BranchPrefix(db, tr, pl.ObjectId, start);
                return (prefixB, Drawing.NextBranchNumber(own.Select(o => o.Item1), prefixB));
            }
        }
        int max = 0;
        foreach (var o in own)
        {
            // Only the part after the last '/' is parsed. NumberStyles.None rejects signs and
            // spaces. Example: "3", "A/5" and "x" give 3 and 5, so the result is 6. With no own
            // poles the result is Line prefix and 1.
            string tail = o.Item1.Number.Contains('/')
                ? o.Item1.Number[(o.Item1.Number.LastIndexOf('/') + 1)..] : o.Item1.Number;
            if (int.TryParse(tail, NumberStyles.None, CultureInfo.InvariantCulture, out int n))
                max = Math.Max(max, n);                                                // следующий номер после наибольшего по ВСЕМ опорам трассы
        }
        return (Cs.Kind.Line, max + 1);
    }
    /// <summary>Перенумеровывает свои опоры трассы подряд; возвращает число изменённых.</summary>
    static int RenumberRoutePoles(Database db, Transaction tr, ObjectId id, ProjectSettings settings)
    {
        var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
        RouteInfo route = Drawing.ReadRoute(tr, id, settings);
        var own = Drawing.OwnPolesOnRoute(db, tr, pl, settings);
        string prefix = Cs.Kind.Line;
        int next = 1;
        if (!route.StartPoleId.IsNull && Drawing.ReadPole(tr, route.StartPoleId) is { } start)
        {
            // Numbering continues after the start pole only when it is a route end and its whole
            // number is plain digits. In every other case with a start pole, next stays 1 under
            // the branch prefix.
            if (Drawing.IsRouteEnd(tr, start, settings) && int.TryParse(start.Number, NumberStyles.None, CultureInfo.InvariantCulture, out int numStart))
                next = numStart + 1;                                                      // продолжаем нумерацию от опоры начала
            else
                prefix = Drawing.BranchPrefix(db, tr, id, start);
        }
        else
        {
            // With no start pole, the positive numeric tails are collected and the smallest
            // becomes the first number. Example: tails 4, 7 and 9 become 4, 5 and 6. With no tails
            // the count starts at 1.
            var nums = own
                .Select(o => int.TryParse(o.Item1.Number.Contains('/') ? o.Item1.Number[(o.Item1.Number.LastIndexOf('/') + 1)..] : o.Item1.Number,
                        NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : 0)
                .Where(n => n > 0).ToList();
            if (nums.Count > 0)
                next = nums.Min();                                                       // начинаем с НАИМЕНЬШЕГО номера среди своих опор
        }
        int updated = 0;
        for (int i = 0; i < own.Count; i++)
        {
            string number = prefix + (next + i).ToString(CultureInfo.InvariantCulture);
            PoleRecord p = own[i].Item1;
            // A pole whose number already matches is neither rewritten nor counted. A changed pole
            // is saved, then passed to Drawing.RenumberFrom.
            if (p.Number == number)
                continue;
            p.Number = number;
            Drawing.UpdatePole(db, tr, p, settings);
            Drawing.RenumberFrom(db, tr, p, settings, null);
            updated++;
        }
        return updated;
    }
    /// Подбор марки опоры по углу поворота трассы. Возвращает текст сообщения (замена, пропуск или ошибка) либо null; сообщения не показывает.
    static string SyncPoleMark(Database db, Transaction tr, PoleRecord pole, Pt prev, Pt center, Pt next, ProjectSettings settings)
    {
        // Checks run in this order: unknown mark, locked mark, non-pole type (null, with no
        // message), then a pole with Extra set (skipped as a portal).
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out SupportInfo info))
            return Cs.Err.UnknownMarkPrefix + pole.Number + Cs.Err.UnknownMarkBracket + pole.Mark + Cs.Err.UnknownMarkSuffix;
        if (pole.MarkLocked)
            return Cs.Err.LockedMarkPrefix + pole.Number + "» (" + pole.Mark + ") — установленная вручную, пропущена";
        if (info.Extra != null || info.TypeCode != Cs.Kind.Pole)
        {
            if (info.TypeCode != Cs.Kind.Pole)
                return null;
            return Cs.Err.LockedMarkPrefix + pole.Number + "» (" + pole.Mark
                + ") — портальная опора пропущена, угол можно определить по AnkerPodgon";
        }
        double angle = RoutePlacer.TurnAngleDeg(prev, center, next);
        var line = App.Reference.FindSupport(Cs.Kind.Line, info.Circuits, info.PostCode);
        // Example: 0.5° gives Anker. 3° gives Line when the matching line support allows at least
        // 3°, and Angle when that support allows less or is missing, since a missing limit counts
        // as 0.
        string kind = angle <= 1
            ? Cs.Kind.Anker
            : line != null && angle <= line.MaxLineAngleDeg.GetValueOrDefault(0)
                ? Cs.Kind.Line : Cs.Kind.Angle;
        // The replacement keeps the current mark's circuit count and post code. Only the kind may
        // change.
        SupportInfo best = App.Reference.FindSupport(kind, info.Circuits, info.PostCode);
        if (best == null)
            return Cs.Err.NoMarkPrefix + pole.Number + "» для угла " + App.Num(angle, Cs.Fmt.Angle)
                + Cs.Err.NoMarkAngle + kind + Cs.Err.NoMarkSuffix;
        if (best.Mark == pole.Mark)
            return null;                                    // менять нечего
        string old = pole.Mark;
        pole.Mark = best.Mark;
        // The position is saved in Synced along with the new mark before the pole is written back.
        pole.Synced = pole.Position;
        Drawing.UpdatePole(db, tr, pole, settings);
        return Cs.Err.ReplacedPrefix + pole.Number + Cs.Err.ReplacedFrom + old + Cs.Err.ReplacedTo + best.Mark
            + Cs.Err.ReplacedAnglePrefix + App.Num(angle, Cs.Fmt.Angle) + Cs.Err.ReplacedSuffix;
    }
    private static void RefreshRouteSpans(Database db, Transaction tr, ObjectId id, ProjectSettings settings)
    {
        RouteSpanContext context = new RouteSpanContext();
        // The polyline is opened for write because UpdateRouteData passes the context's WriteVerts
        // callback to rewrite the stored route data.
        context.pl = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
        Drawing.UpdateRouteData(tr, context.pl, new System.Action<Dictionary<string, string>>(context.WriteVerts));
        Drawing.ApplyWidths(db, tr, id, settings);
        Dictionary<string, string> data = NzStore.Read(tr, context.pl);
        string text;
        if (data == null)
        {
            text = null;
        }
        else
        {
            // Missing data or a missing key leaves text null, so TryParse fails and the span
            // dimensions are not redrawn. Labels are still synced.
            text = data.GetValueOrDefault("13");
        }
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double span))
        {
            Drawing.DrawSpanDimensions(db, tr, id, settings, span);
        }
        Labels.Sync(db, tr, settings);
    }
    [CommandMethod("NZ_PERENUMEROVAT")]
    public void RenumberAllCommand()
    {
        ErrorLog.Run(Cs.Cmd.RenumberAll, RenumberAll);
    }
    private void RenumberAll()
    {
        Document doc = Doc;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        // Stops before any change if the project settings are incomplete.
        if (!CheckSettingsComplete(settings))
            return;
        // The label block is made ready before the transaction that syncs labels.
        EnsureLabelBlock(db);
        int changed;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Renumbering and the label sync share one transaction, so they are committed
            // together.
            changed = RenumberAllPoles(db, tr, settings);
            Labels.Sync(db, tr, settings);
            tr.Commit();
        }
        doc.Editor.UpdateScreen();
        Report(changed != 0
            ? Cs.Note.RenumberChanged + changed + Cs.Note.RenumberChangedSuffix
            : Cs.Note.RenumberNone);
    }
    /// <summary>Перенумерация всех трасс чертежа: приставки и сквозная нумерация от первой опоры. Возвращает число опор с изменённым номером.</summary>
    internal static int RenumberAllPoles(Database db, Transaction tr, ProjectSettings settings)
    {
        PoleRenumberer renumberer = new PoleRenumberer();
        renumberer.tr = tr;
        renumberer.db = db;
        renumberer.s = settings;
        // was holds each pole's number from before any change. It must be filled before
        // RenumberRoute runs so the final count can compare against it.
        renumberer.was = Drawing.ReadPoles(db, tr, null).ToDictionary(p => p.Id, p => p.Number);
        renumberer.next = 1;
        renumberer.done = new HashSet<ObjectId>();
        // Substations are taken in current-culture name order, and each one's fed routes in
        // line-name order. This order fixes which route gets which numbers.
        foreach (TpRecord tp in FeedChecks.All(db, tr).OrderBy(t => t.Name, StringComparer.CurrentCulture))
            foreach (RouteInfo fed in FeedChecks.FedRoutes(db, tr, tp.Id, settings).OrderBy(r => r.LineName, StringComparer.CurrentCulture))
            {
                renumberer.next = 1;                                                        // каждая питаемая линия — с единицы
                renumberer.RenumberRoute(fed.Id);
            }
        // A second pass numbers, from 1, every route not yet in done that has no start pole.
        // Routes that start at a pole are not started from here.
        foreach (ObjectId id in Drawing.AllRoutes(db, tr))
        {
            if (renumberer.done.Contains(id))
                continue;
            RouteInfo route = Drawing.ReadRoute(tr, id, settings);
            if (route != null && route.StartPoleId.IsNull)
            {
                renumberer.next = 1;
                renumberer.RenumberRoute(id);
            }
        }
        // All poles are read again and the changed ones are counted with PoleNumberChanged.
        return Drawing.ReadPoles(db, tr, null).Count(renumberer.PoleNumberChanged);
    }
}
