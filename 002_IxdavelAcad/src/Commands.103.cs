using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    static RouteEnd? FindRouteEnd(Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        if (pole.RouteId.IsNull || pole.RouteId.IsErased) return null;
        if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2)
            return null;

        // The tolerance is 0.2 m converted to drawing units. The route end is tested before the
        // start.
        var tol = s.ToUnits(0.2);
        var p3 = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        if (pl.GetPoint3dAt(pl.NumberOfVertices - 1).DistanceTo(p3) <= tol)
            return new RouteEnd { RouteId = pole.RouteId, AtStart = false };
        if (pl.GetPoint3dAt(0).DistanceTo(p3) <= tol)
            return new RouteEnd { RouteId = pole.RouteId, AtStart = true };
        return null;
    }

    static (RouteEnd Att, PoleRecord Pole)? FindNearestRouteEnd(
        Database db, Transaction tr, Point3d p, ProjectSettings s)
    {
        var reach = 1.5 * s.PoleDiameterM;
        foreach (var rid in Drawing.AllRoutes(db, tr))
        {
            var pl = (Polyline)tr.GetObject(rid, OpenMode.ForRead);
            if (pl.NumberOfVertices < 2) continue;
            // The end is tried before the start. The first route whose end passes the check wins.
            foreach (var atStart in new[] { false, true })
            {
                var end = atStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
                var end3 = new Point3d(p.X, p.Y, pl.Elevation);
                // The distance is taken in meters, or as raw units when MetersPerUnit is null.
                // Reach is 1.5 pole diameters, so a 0.3 m pole gives 0.45 m.
                if (end3.DistanceTo(end) * (s.MetersPerUnit ?? 1.0) > reach) continue;
                var att = new RouteEnd { RouteId = rid, AtStart = atStart };
                if (DescribeRouteEnd(db, tr, att, s) == null)
                    return (att, FindEndPole(db, tr, pl, s, atStart));
            }
        }
        return null;
    }

}
