using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Сообщение о том, что выбранный конец трассы занят; null — конец свободен.</summary>
    static string DescribeRouteEnd(Database db, Transaction tr, RouteEnd end, ProjectSettings settings)
    {
        // The route must be one that ReadRoute accepts. SelectRouteTarget only passes ids that
        // already passed that filter.
        RouteInfo route = Drawing.ReadRoute(tr, end.RouteId, settings);
        if (end.AtStart)
        {
            if (!route.SourceId.IsNull)
                return Cs.Msg.EndPoleRef;
            if (!route.StartPoleId.IsNull && Drawing.ReadPole(tr, route.StartPoleId) is { } sp)
                return "точке опоры №" + sp.Number + Cs.Msg.AlreadyHere;
            return null;
        }
        var pl = (Polyline)tr.GetObject(end.RouteId, OpenMode.ForRead);
        // The end side counts as taken only when another route starts at this route's last own
        // pole and that pole is a route end.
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
        PoleRecord pole = atStart ? own[0].Item1 : own[own.Count - 1].Item1;
        Point3d mid = atStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
        Point3d pc = pole.Position;
        // The test is written negated so that a NaN distance also gives null. The tolerance is 0.2
        // m, and MetersPerUnit is taken as 1 when it is unset.
        if (!(new Point3d(pc.X, pc.Y, pl.Elevation).DistanceTo(mid) * settings.MetersPerUnit.GetValueOrDefault(1) <= 0.2))
            return null;
        return pole;
    }
    /// Подбор марки опоры по углу поворота трассы. Возвращает текст сообщения (замена, пропуск или ошибка) либо null; сообщения не показывает.
    static string SyncPoleMark(Database db, Transaction tr, PoleRecord pole, Pt prev, Pt center, Pt next, ProjectSettings settings)
    {
        // An unknown mark is reported before the lock check, so even a locked pole with an unknown
        // mark gets the error.
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out SupportInfo info))
            return Cs.Err.UnknownMarkPrefix + pole.Number + Cs.Err.UnknownMarkBracket + pole.Mark + Cs.Err.UnknownMarkSuffix;
        if (pole.MarkLocked)
            return Cs.Err.LockedMarkPrefix + pole.Number + "» (" + pole.Mark + ") — установленная вручную, пропущена";
        // Non-pole types return null silently. Only a pole-type support with extra data gets a
        // skip message.
        if (info.Extra != null || info.TypeCode != Cs.Kind.Pole)
        {
            if (info.TypeCode != Cs.Kind.Pole)
                return null;
            return Cs.Err.LockedMarkPrefix + pole.Number + "» (" + pole.Mark
                + ") — портальная опора пропущена, угол можно определить по AnkerPodgon";
        }
        double angle = RoutePlacer.TurnAngleDeg(prev, center, next);
        var line = App.Reference.FindSupport(Cs.Kind.Line, info.Circuits, info.PostCode);
        // Up to 1° the pole is an anchor. Up to the line support's MaxLineAngleDeg it is a line
        // pole, otherwise an angle pole. With a 5° limit, 3° gives a line pole and 12° an angle
        // pole. With no limit set, every angle above 1° becomes an angle pole.
        string kind = angle <= 1
            ? Cs.Kind.Anker
            : line != null && angle <= line.MaxLineAngleDeg.GetValueOrDefault(0)
                ? Cs.Kind.Line : Cs.Kind.Angle;
        SupportInfo best = App.Reference.FindSupport(kind, info.Circuits, info.PostCode);
        if (best == null)
            return Cs.Err.NoMarkPrefix + pole.Number + "» для угла " + App.Num(angle, Cs.Fmt.Angle)
                + Cs.Err.NoMarkAngle + kind + Cs.Err.NoMarkSuffix;
        if (best.Mark == pole.Mark)
            return null;                                    // менять нечего
        string old = pole.Mark;
        pole.Mark = best.Mark;
        // Synced stores the position at which the mark was chosen.
        pole.Synced = pole.Position;
        Drawing.UpdatePole(db, tr, pole, settings);
        return Cs.Err.ReplacedPrefix + pole.Number + Cs.Err.ReplacedFrom + old + Cs.Err.ReplacedTo + best.Mark
            + Cs.Err.ReplacedAnglePrefix + App.Num(angle, Cs.Fmt.Angle) + Cs.Err.ReplacedSuffix;
    }
    /// <summary>Перенумерация всех трасс чертежа: приставки и сквозная нумерация от первой опоры. Возвращает число опор с изменённым номером.</summary>
    internal static int RenumberAllPoles(Database db, Transaction tr, ProjectSettings settings)
    {
        PoleRenumberer renumberer = new PoleRenumberer();
        renumberer.tr = tr;
        renumberer.db = db;
        renumberer.s = settings;
        // The old numbers are captured before any change so that the final count compares against
        // them.
        renumberer.was = Drawing.ReadPoles(db, tr, null).ToDictionary(p => p.Id, p => p.Number);
        renumberer.next = 1;
        renumberer.done = new HashSet<ObjectId>();
        // Sorting by name gives a stable order for a given culture, which makes the sequence of
        // renumbering repeatable.
        foreach (TpRecord tp in FeedChecks.All(db, tr).OrderBy(t => t.Name, StringComparer.CurrentCulture))
            foreach (RouteInfo fed in FeedChecks.FedRoutes(db, tr, tp.Id, settings).OrderBy(r => r.LineName, StringComparer.CurrentCulture))
            {
                renumberer.next = 1;                                                        // каждая питаемая линия — с единицы
                renumberer.RenumberRoute(fed.Id);
            }
        foreach (ObjectId id in Drawing.AllRoutes(db, tr))
        {
            // Routes already in done are skipped. Routes that have a start pole are not started by
            // this loop.
            if (renumberer.done.Contains(id))
                continue;
            RouteInfo route = Drawing.ReadRoute(tr, id, settings);
            if (route != null && route.StartPoleId.IsNull)
            {
                renumberer.next = 1;
                renumberer.RenumberRoute(id);
            }
        }
        return Drawing.ReadPoles(db, tr, null).Count(renumberer.PoleNumberChanged);
    }
}
