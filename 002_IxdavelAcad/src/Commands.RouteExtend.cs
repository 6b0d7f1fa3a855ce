/*
 * Extends an existing polyline route from one of its ends through points the user picks, places
 * new poles along the added stretch with the placement engine, and then refreshes spans and
 * numbering. ExtendRouteCommand asks for a route end and reads its vertex in a short transaction.
 * It then collects points and runs ExtendRouteSpans and the outlet connection together in a second
 * transaction, and finally syncs topology. ExtendRouteWithSlack performs the same extension and
 * can also add a slack span. FindRouteEnd and FindNearestRouteEnd locate a usable route end from a
 * pole or from a picked point.
 */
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
    /// <summary>
    /// Validates the end, adds the picked points to the polyline and places poles from the old end
    /// through those points. It returns a summary text and throws InvalidOperationException for an
    /// invalid end, an empty point list, a route with bulges, or a missing span value.
    /// </summary>
    static string ExtendRouteSpans(Database db, Transaction tr,
        RouteEnd att, IReadOnlyList<Point3d> userPts, ProjectSettings s)
    {
        var vr = DescribeRouteEnd(db, tr, att, s);
        if (vr != null) throw new InvalidOperationException(vr);
        if (userPts.Count == 0) throw new InvalidOperationException(RU.PoleNeedPoints);

        // Placement works in meters, so drawing units are multiplied by this factor; with 0.001, a
        // span of 50000 units becomes 50 m.
        var mpu  = s.MetersPerUnit!.Value;
        Ixdavel.Core.Placement.Pt ToPlacementPoint(Point3d p) => new(p.X * mpu, p.Y * mpu);

        // Opened for write because the picked points are added as vertices further down.
        var pl = (Polyline)tr.GetObject(att.RouteId, OpenMode.ForWrite);
        if (pl.HasBulges)
            throw new InvalidOperationException(RU.PoleMotionNoBulges);

        var route = Drawing.ReadRoute(tr, att.RouteId, s);
        var spans = Drawing.Spans(db, tr, att.RouteId, s);
        // At the start, or on a route with no spans yet, the route's own section applies; at the
        // end, the section of the last span is used.
        var section = att.AtStart || spans.Count == 0
            ? route.Section : spans[^1].Section;
        var multi = route.Circuits.Count > 1;
        var sectionsText = Ixdavel.Core.Placement.CircuitRules.SectionsText(Drawing.CircuitSections(route, section));
        // Routes with several circuits look up one span for the whole route; single-circuit routes
        // look it up from the section alone.
        SpanLookup? lookup = multi
            ? Drawing.MaxSpanForRoute(route, section, s)
            : Drawing.MaxSpanForSection(section, s);
        if (lookup == null)
        {
            // The manual step is a fallback only for multi-circuit routes; a single-circuit route
            // with no table entry always throws.
            if (multi && s.ManualStep)
            {
                lookup = new SpanLookup { SpanM = s.ManualStepM, Source = string.Format(RU.SpanSectionsSource, Drawing.SpanTablesText(route), sectionsText) };
            }
            else
            {
                throw new InvalidOperationException(multi
                    ? string.Format(RU.SpanNoKeyMulti, Drawing.SpanTablesText(route), sectionsText, s.Wind, s.Ice)
                    : string.Format(RU.SpanNoKeyOne, section, s.Wind, s.Ice));
            }
        }
        var step = Drawing.PlacementStep(section, s, lookup, out var spanSrc,
                       multi ? i => Drawing.MaxSpanForSection(i, s) : null);
        var (support, post) = Drawing.SupportClass(route);
        // If a pole already stands at this end, the placer is told not to place a start pole.
        var startPole = FindEndPole(db, tr, pl, s, att.AtStart);
        var anchor = att.AtStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
        // The vertex next to the attached end, read before new vertices are added; it falls back
        // to the end itself on a one-vertex polyline.
        var prev = pl.NumberOfVertices > 1
            ? att.AtStart ? pl.GetPoint3dAt(1) : pl.GetPoint3dAt(pl.NumberOfVertices - 2)
            : anchor;
        // Numbering is worked out before any pole is inserted so that it continues from the
        // existing poles.
        var (numPrefix, firstNum) = NextPoleNumbering(db, tr, pl, route, s);

        // Append the drawn points to the route.
        for (var i = 0; i < userPts.Count; i++)
        {
            var p2 = new Point2d(userPts[i].X, userPts[i].Y);
            // Inserting each point at index 0 reverses them on the polyline, so picks A then B
            // give B, A, old start, and the last pick becomes the new start.
            if (att.AtStart) pl.AddVertexAt(0, p2, 0, 0, 0);
            else pl.AddVertexAt(pl.NumberOfVertices, p2, 0, 0, 0);
        }

        // The placement path begins at the old end and follows the picks in the order they were
        // picked.
        var ptsM = new List<Ixdavel.Core.Placement.Pt> { ToPlacementPoint(anchor) };
        ptsM.AddRange(userPts.Select(ToPlacementPoint));
        var s2 = new PlacementSettings { MaxSpanM = step, Circuits = support, PostCode = post,
                                         PlaceStartPole = startPole == null,
                                         FirstNumber = firstNum, NumberPrefix = numPrefix };
        var res = Ixdavel.Core.Placement.RoutePlacer.Place(ptsM, s2, App.Reference);

        var route2 = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        // Meters, because ptsM and the pole points are in meters; a placed pole within this
        // distance of the old end duplicates the existing end pole and is skipped.
        const double coinc = 0.2;
        var count = 0;
        foreach (var pole in res.Poles)
        {
            if (startPole != null && pole.Point.DistanceTo(ptsM[0]) <= coinc) continue;
            // Converted back to drawing units and set at the route's elevation.
            var p = new Point3d(pole.Point.X / mpu, pole.Point.Y / mpu, pl.Elevation);
            var rec = new PoleRecord { Number = pole.Number, Mark = pole.Mark,
                                       Lighting = route.Lighting, RouteId = att.RouteId, Synced = p };
            Drawing.InsertPole(db, tr, route2, p, pole.StrutDirectionRad ?? 0.0, rec, s);
            count++;
        }

        var warnings = new List<string>();
        if (startPole != null)
        {
            // The former end pole now has neighbours on both sides, so its mark is re-evaluated
            // from the previous vertex, the old end and the first new point.
            var w = SyncPoleMark(db, tr, startPole, ToPlacementPoint(prev), ToPlacementPoint(anchor), ToPlacementPoint(userPts[0]), s);
            if (w != null) warnings.Add(w);
        }

        if (att.AtStart)
        {
            // Extending the start puts the new poles ahead of the old ones along the route, so the
            // route's poles are renumbered, and any change is reported.
            var renamed = RenumberRoutePoles(db, tr, att.RouteId, s);
            if (renamed > 0) warnings.Add(string.Format(RU.SpanNamesUpdated, renamed));
        }
        RefreshRouteSpans(db, tr, att.RouteId, s);

        // Length of the added stretch only; for example, an end at (0,0) with picks (30,40) and
        // (30,100) gives 50 + 60 = 110 units, which is then converted to meters for the text.
        double len = 0;
        var prevP = anchor;
        foreach (var v in userPts) { len += prevP.DistanceTo(v); prevP = v; }
        warnings.AddRange(res.Warnings);
        return string.Format(RU.PoleMotionPlaced, App.Num(len * mpu, RU.FmtDist),
                             count, spanSrc, App.Num(lookup.SpanM, RU.FmtDist))
               + (warnings.Count > 0 ? RU.PoleMotionWarningSeparator + string.Join(RU.PoleMotionWarningSeparator, warnings) : "");
    }

    /// <summary>
    /// Returns the route end that lies within 0.2 m of the pole. The last vertex is tested first,
    /// so when both ends coincide the end wins. A missing or erased route, a non-polyline, or fewer
    /// than two vertices gives null.
    /// </summary>
    static RouteEnd? FindRouteEnd(Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        if (pole.RouteId.IsNull || pole.RouteId.IsErased) return null;
        if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2)
            return null;

        var tol = s.ToUnits(0.2);
        var p3 = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        if (pl.GetPoint3dAt(pl.NumberOfVertices - 1).DistanceTo(p3) <= tol)
            return new RouteEnd { RouteId = pole.RouteId, AtStart = false };
        if (pl.GetPoint3dAt(0).DistanceTo(p3) <= tol)
            return new RouteEnd { RouteId = pole.RouteId, AtStart = true };
        return null;
    }

    /// <summary>
    /// After the extension, and only when cont is set, it looks for own poles at the middle point
    /// and at the first end point. A slack span is made only when these two poles are adjacent in
    /// the ordered list.
    /// </summary>
    static string ExtendRouteWithSlack(Database db, Transaction tr, RouteEnd att,
        Point3d middle, IReadOnlyList<Point3d> endPts, bool cont, ProjectSettings s)
    {
        var motion = ExtendRouteSpans(db, tr, att, endPts, s);
        if (!cont) return motion;

        var pl = (Polyline)tr.GetObject(att.RouteId, OpenMode.ForRead);
        // Ordered by the tuple's second value so that index distance reflects adjacency.
        var own = Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(e => e.Item2).ToList();
        var tol = s.ToUnits(0.2);
        int FindOwnPoleIndex(Point3d p)
        {
            for (var i = 0; i < own.Count; i++)
            {
                var pos = own[i].Item1.Position;
                if (new Point3d(pos.X, pos.Y, pl.Elevation).DistanceTo(p) <= tol) return i;
            }
            return -1;
        }
        var idx = FindOwnPoleIndex(middle);
        var newIdx = FindOwnPoleIndex(endPts[0]);
        if (idx < 0 || newIdx < 0)
            return motion + RU.SlackContinuationSkipped;

        if (Math.Abs(idx - newIdx) != 1)
            return motion + string.Format(RU.SlackContinuationBetweenPoints,
                own[idx].Item1.Number, own[newIdx].Item1.Number, App.Num(s.SlackMaxM, RU.FmtDist));
        // The pair is passed with the lower-indexed pole first, whichever pick it came from.
        var (a, b) = idx < newIdx ? (own[idx].Item1, own[newIdx].Item1) : (own[newIdx].Item1, own[idx].Item1);
        return motion + RU.SlackContinuationWarningSeparator + Slack.MakeSpan(db, tr, att.RouteId, a, b, s);
    }

    /// <summary>
    /// Scans every route, checking the last vertex before the first, and returns the first end
    /// within reach that DescribeRouteEnd accepts, along with the pole at that end.
    /// </summary>
    static (RouteEnd Att, PoleRecord Pole)? FindNearestRouteEnd(
        Database db, Transaction tr, Point3d p, ProjectSettings s)
    {
        // Reach is in meters; a 0.3 m pole diameter gives 0.45 m.
        var reach = 1.5 * s.PoleDiameterM;
        foreach (var rid in Drawing.AllRoutes(db, tr))
        {
            var pl = (Polyline)tr.GetObject(rid, OpenMode.ForRead);
            if (pl.NumberOfVertices < 2) continue;
            foreach (var atStart in new[] { false, true })
            {
                var end = atStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
                var end3 = new Point3d(p.X, p.Y, pl.Elevation);
                // The distance is converted to meters, treating an unset unit factor as 1.
                if (end3.DistanceTo(end) * (s.MetersPerUnit ?? 1.0) > reach) continue;
                var att = new RouteEnd { RouteId = rid, AtStart = atStart };
                if (DescribeRouteEnd(db, tr, att, s) == null)
                    return (att, FindEndPole(db, tr, pl, s, atStart));
            }
        }
        return null;
    }

    // ------------------------------------------------------------ commands

    [CommandMethod("NZ_PRODLIT", CommandFlags.UsePickSet)]
    public void ExtendRouteCommand()
    {
        ErrorLog.Run(RU.CmdExtendRoute, () =>
        {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;
        EnsureLabelBlock(db);

        var att = SelectRouteTarget(doc, s, RU.PromptPickRouteEnd);
        if (att == null) return;

        Point3d endPt;
        // Only validates the end and reads its vertex, and is committed before the interactive
        // prompt so that no transaction stays open while the user picks.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var endError = DescribeRouteEnd(db, tr, att, s);
            if (endError != null) { Report(endError); return; }
            var pl = (Polyline)tr.GetObject(att.RouteId, OpenMode.ForRead);
            endPt = att.AtStart ? pl.GetPoint3dAt(0) : pl.GetPoint3dAt(pl.NumberOfVertices - 1);
            tr.Commit();
        }

        // Point collection starts at the route end, which comes back as the first point; fewer
        // than two points means nothing was added, and Skip(1) drops that end.
        var pts = CollectRoutePoints(ed, s, endPt, RU.PromptPlacePoles, null, null, null, 1, null, null);
        if (pts == null || pts.Count < 2) return;

        try
        {
            string r;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                r = ExtendRouteSpans(db, tr, att, pts.Skip(1).ToList(), s);
                var outlet = ConnectKtpOutlet(db, tr, att.RouteId, s);
                if (outlet != null) r = r + RU.PoleMotionKtpSeparator + outlet;
                tr.Commit();
            }
            var warns = new List<string>();
            // Runs after the commit so that topology sync sees the new poles; its warnings are
            // appended to the report.
            Topology.SyncAll(db, s, Confirm, Report, w => warns.Add(w));
            Report(r + (warns.Count > 0 ? RU.PoleMotionPlacedWarnings + string.Join(RU.PoleMotionWarningSeparator, warns) : ""));
        }
        catch (InvalidOperationException ex) { Report(ex.Message); }
        });
    }
}
