/*
 * Builds wire labels, minimum-section notes and span lists for route polylines, and keeps each
 * route's drawn style and widths in step with its stored data. Spans walks the poles on a route in
 * order of distance along it, carrying the section and status forward from each pole and looking
 * up a maximum span for each span. RouteOverlaps compares each polyline only with those visited
 * before it in Topology.Ordered order, and DuplicateRoutes builds on its result. ApplyWidths first
 * settles whether a route keeps a user style, then adds vertices at section-change poles and sets
 * per-segment widths; ResetRouteLook clears the stored style flags before calling it. Notes about
 * user styles collect in OwnLookNotes until TakeOwnLookNotes drains them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    public static string WireText(RouteInfo route, int section, ProjectSettings s)
    {
        // This is the circuit 1 form, so the light-wire suffix appears only when the route's
        // LightingCircuit is 1.
        return CircuitWireText(route, 1, section, s);
    }

    public static string CircuitWireText(RouteInfo route, int circuit, int section, ProjectSettings s)
    {
        // The settings light-wire text is appended only for a lighting route that is not a service
        // branch and whose lighting circuit equals the requested circuit; in every other case
        // StringTable.P() is appended.
        return $"{StringTable.CGP()}{route.Cores}{StringTable.Pk()}{section}" + (route.Lighting && !route.ServiceBranch && route.LightingCircuit == circuit ? s.LightWireText : StringTable.P());
    }

    public static string MinSectionNote(int section, ProjectSettings s)
    {
        var r = NetCalc.Reference;
        // A note is produced only inside a settlement and below the reference minimum; with a
        // minimum of 25, section 16 gives a note and section 25 gives StringTable.P().
        return s.InSettlement && section < r.MinSectionSettlement
            ? $"{StringTable.Ckh()}{section}{StringTable.CkI()}{r.MinSectionSettlement}{StringTable.Cki()}{r.MinSectionSource}{StringTable.CkJ()}"
            : StringTable.P();
    }

    public static int? MinSectionByIce(ProjectSettings s)
    {
        // A null ice value means there is no ice limit. A value equal to StringTable.wN() selects
        // MinSectionIceI, and any other non-null value selects MinSectionIceII.
        return s.Ice == null ? null : s.Ice == StringTable.wN() ? NetCalc.Reference.MinSectionIceI : NetCalc.Reference.MinSectionIceII;
    }

    public static bool SmallTrunk(RouteInfo route, int section, ProjectSettings s)
    {
        // Section 0 is treated as unset and is never flagged, and service branches are exempt.
        return !route.ServiceBranch && MinSectionByIce(s) is { } limit && section > 0 && section < limit;
    }

    public static List<string> SmallTrunkNotes(RouteInfo route, List<SpanRecord> spans, ProjectSettings s)
    {
        var notes = new List<string>();
        // Returns an empty list when there is no ice limit or the route is a service branch.
        if (MinSectionByIce(s) is not { } limit || route.ServiceBranch) return notes;
        // Builds one note per distinct undersized section; spans with section 0 are left out.
        foreach (var group in spans.Where(sp => sp.Section > 0 && sp.Section < limit).GroupBy(sp => sp.Section))
        {
            string note = $"{StringTable.CGP()}{route.Cores}{StringTable.Pk()}{group.Key}{StringTable.Ckj()}{limit}{StringTable.CkK()}{s.Ice}{StringTable.Ckk()}{NetCalc.Reference.MinSectionSource}{StringTable.CkL()}";
            // The branch-table check is added only when no span in the group received a max-span
            // lookup.
            if (group.All(sp => sp.Max == null))
            {
                if (App.Tables.BranchMaxSpanM(route.Cores, group.Key, s.Ice) is { } exceeded)
                {
                    // The 0.005 margin absorbs rounding: with a table value of 40, a 40.004 span
                    // is not listed but a 40.01 span is. The list holds the From pole numbers.
                    var tooLongFrom = group.Where(sp => sp.LengthM > exceeded + 0.005).Select(sp => sp.From.Number).ToList();
                    note += $"{StringTable.Ckl()}{group.Key}{StringTable.CkM()}{route.Cores}{StringTable.Pk()}{group.Key}{StringTable.GetString223()}{s.Ice}{StringTable.Ckm()}{App.Num(exceeded, StringTable.eW())}{StringTable.UO()}{(tooLongFrom.Count > 0 ? StringTable.Ckn() + string.Join(StringTable.GetString223(), tooLongFrom) + StringTable.GetString203() : StringTable.CkN())}";
                }
                else
                {
                    note += $"{StringTable.Ckl()}{group.Key}{StringTable.CkO()}";
                }
            }
            notes.Add(note);
        }
        return notes;
    }

    public static SpanLookup MaxSpanForRoute(RouteInfo route, int section, ProjectSettings s)
    {
        if (!route.ServiceBranch)
        {
            // Non-service routes are looked up by their circuit sections. A service branch uses
            // the branch table keyed by cores, section and ice, and yields null when the table has
            // no entry.
            return MaxSpanForSections(CircuitSections(route, section), s);
        }
        return App.Tables.BranchMaxSpanM(route.Cores, section, s.Ice) is { } span ? new SpanLookup { SpanM = span, Source = $"{StringTable.Cko()}{route.Cores}{StringTable.Pk()}{section}{StringTable.GetString223()}{s.Ice}{StringTable.CkP()}" } : null;
    }

    public static Dictionary<ObjectId, (double, ObjectId)> RouteOverlaps(Database db, Transaction tr, ProjectSettings s)
    {
        var result = new Dictionary<ObjectId, (double, ObjectId)>();
        // The tolerance is converted to drawing units, while the overlap is summed in meters. A
        // missing MetersPerUnit counts as 1.
        double tol = s.U(OnRouteToleranceM);
        double mpu = s.MetersPerUnit ?? 1.0;
        // Because seen grows during the loop, each route is tested only against routes earlier in
        // the order, so the first route never has an overlap.
        var seen = new List<Polyline>();
        var near = new OverlapContext { SeenRoutes = seen, Tolerance = tol };
        foreach (var plId in Topology.Ordered(db, tr, out _))
        {
            var plan = (Polyline)tr.GetObject(plId, OpenMode.ForRead);
            double overlap = 0;
            ObjectId holder = ObjectId.Null;
            // Polylines with bulges are not measured, so their overlap stays 0.
            if (!plan.HasBulges)
            {
                for (int v = 0; v < plan.NumberOfVertices - 1; v++)
                {
                    var a = plan.GetPoint2dAt(v);
                    var b = plan.GetPoint2dAt(v + 1);
                    // Segments shorter than the tolerance are skipped.
                    if (a.GetDistanceTo(b) < tol) continue;
                    var m = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                    // A segment counts only when both ends and the midpoint are near the same
                    // earlier route. The midpoint test rejects a segment whose ends touch a route
                    // but which crosses away from it. The holder ends up as the route found for
                    // the last counted segment.
                    if (FindRouteNear(a, out var onA, ref near) && FindRouteNear(b, out var onB, ref near) && FindRouteNear(m, out var onM, ref near) && onA == onB && onB == onM)
                    {
                        overlap += a.GetDistanceTo(b) * mpu;
                        holder = onM;
                    }
                }
            }
            // Only routes with a positive overlap are recorded.
            if (overlap > 0) result[plId] = (overlap, holder);
            seen.Add(plan);
        }
        return result;
    }

    public static Dictionary<ObjectId, ObjectId> DuplicateRoutes(Database db, Transaction tr, ProjectSettings s)
    {
        var result = new Dictionary<ObjectId, ObjectId>();
        foreach (var lap in RouteOverlaps(db, tr, s))
        {
            var plan = (Polyline)tr.GetObject(lap.Key, OpenMode.ForRead);
            // A route is a duplicate when its overlap covers its full length, converted to meters,
            // less OnRouteToleranceM, and no poles of its own lie on it.
            if (lap.Value.Item1 >= plan.Length * (s.MetersPerUnit ?? 1.0) - OnRouteToleranceM && OwnPolesOnRoute(db, tr, plan, s).Count == 0)
                result[lap.Key] = lap.Value.Item2;
        }
        return result;
    }

    public static List<(PoleRecord rec, double along)> LinePoles(Database db, Transaction tr, Polyline pl, ProjectSettings s)
    {
        var start = StartPoleOf(tr, pl);
        // The entries are sorted by distance along the route, which is the order that Spans and
        // ApplyWidths walk them in.
        return PolesOnRoute(db, tr, pl, s).Where(p => p.rec.Id == start).OrderBy(p => p.along).ToList();
    }

    public static List<SpanRecord> Spans(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        var poles = LinePoles(db, tr, pl, s);
        var start = StartPoleOf(tr, pl);
        var route = ReadRoute(tr, routeId, s);
        // A route without readable data falls back to section 0, 4 cores and the default status.
        int section = route?.Section ?? 0;
        int cores = route?.Cores ?? 4;
        string status = route?.Status ?? StringTable.ajD();
        var result = new List<SpanRecord>();
        for (int i = 0; i < poles.Count - 1; i++)
        {
            // A section change recorded on a pole applies from the span that starts at that pole.
            // The first pole and the start pole keep the route's own section.
            if (i > 0 && poles[i].rec.Id != start) section = poles[i].rec.SectionAfter ?? section;
            if (poles[i].rec.Id != start) status = poles[i].rec.StatusAfter ?? status;
            // Span length is the difference of the two along distances, which are already in
            // meters.
            double length = poles[i + 1].along - poles[i].along;
            var max = route != null ? MaxSpanForRoute(route, section, s) : MaxSpanForSection(section, s);
            // TooLong uses the same 0.005 margin as the notes. Service branches and routes without
            // data list only the single section.
            result.Add(new SpanRecord { From = poles[i].rec, To = poles[i + 1].rec, LengthM = length, Section = section, Status = status, Max = max, TooLong = max != null && length > max.SpanM + 0.005, WireText = route != null ? WireText(route, section, s) : $"{StringTable.CGP()}{cores}{StringTable.Pk()}{section}", Sections = route == null || route.ServiceBranch ? [section] : CircuitSections(route, section) });
        }
        return result;
    }

    /// <summary>
    /// The width factor is 0.06 + section/400; section 50 gives 0.185, so with a layer weight it
    /// yields exactly weight × UnitsPerPaperMm. Without a layer weight, the width scales with the
    /// text height.
    /// </summary>
    public static double RouteWidth(int section, ProjectSettings s, double? paperMm = null) => paperMm is { } w ? w * s.UnitsPerPaperMm * (0.06 + section / 400.0) / 0.185 : s.U(s.TextHeightM) * (0.06 + section / 400.0);

    public static double? RouteLayerWeightMm(Database db, Transaction tr)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (!lt.Has(StringTable.Qy())) return null;
        // LineWeight values are hundredths of a millimetre, so 35 becomes 0.35; zero and the
        // negative ByLayer, ByBlock and Default values give null.
        int bits = (int)((LayerTableRecord)tr.GetObject(lt[StringTable.Qy()], OpenMode.ForRead)).LineWeight;
        return bits > 0 ? bits / 100.0 : null;
    }

    public static List<string> TakeOwnLookNotes()
    {
        // Returns a distinct copy and then clears the list, so each note is handed out once.
        var result = OwnLookNotes.Distinct().ToList();
        OwnLookNotes.Clear();
        return result;
    }

    public static void ResetRouteLook(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        // The linetype and weight below are chosen from the data as it reads after these two flags
        // are cleared.
        UpdateRouteData(tr, pl, d => { d[StringTable.bmt()] = null; d[StringTable.bmu()] = null; });
        var data = NzStore.Read(tr, pl);
        // Colour index 256 is ByLayer.
        if (!pl.Color.IsByLayer) pl.ColorIndex = 256;
        var want = data?.GetValueOrDefault(StringTable.bmt()) == StringTable.GetString13() ? States.DashLinetypeId(db, tr) : db.ByLayerLinetype;
        if (pl.LinetypeId != want) pl.LinetypeId = want;
        var weight = data?.GetValueOrDefault(StringTable.bmu()) == StringTable.GetString13() ? LineWeight.LineWeight000 : LineWeight.ByLayer;
        if (pl.LineWeight != weight) pl.LineWeight = weight;
        ApplyWidths(db, tr, routeId, s);
    }

    public static bool ApplyWidths(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        var data = NzStore.Read(tr, pl);
        // Both checks test only whether a key is present, not what it holds.
        bool userStyle = data?.ContainsKey(StringTable.aPC()) ?? false;
        bool usesPlanLook = data?.ContainsKey(StringTable.Ckp()) ?? false;
        // On the first visit the marker is written and the data reread, but usesPlanLook stays
        // false, so user changes are not detected on that call.
        if (!usesPlanLook)
        {
            UpdateRouteData(tr, pl, d => d[StringTable.Ckp()] = "1");
            data = NzStore.Read(tr, pl);
        }
        if (!userStyle && usesPlanLook)
        {
            bool dash = data?.GetValueOrDefault(StringTable.bmt()) == StringTable.GetString13();
            bool weighted = data?.GetValueOrDefault(StringTable.bmu()) == StringTable.GetString13();
            // The style counts as user-changed when the linetype is neither ByLayer nor the
            // allowed dash linetype, the weight is neither ByLayer nor the allowed zero weight, or
            // the colour is not ByLayer.
            bool changedByUser = (pl.LinetypeId != db.ByLayerLinetype && (!dash || pl.LinetypeId != States.DashLinetypeId(db, tr)))
                || pl.LineWeight != LineWeight.ByLayer && (!weighted || pl.LineWeight != LineWeight.LineWeight000)
                || !pl.Color.IsByLayer;
            if (changedByUser)
            {
                userStyle = true;
                // From here the route keeps its user style: the flags are cleared,
                // StringTable.aPC() is set, and a note naming the line is queued.
                UpdateRouteData(tr, pl, d => { d[StringTable.bmt()] = null; d[StringTable.bmu()] = null; d[StringTable.aPC()] = "1"; });
                data = NzStore.Read(tr, pl);
                OwnLookNotes.Add($"{StringTable.CkQ()}{LineTitle(db, tr, routeId, s, out _, 0)}{StringTable.Ckq()}");
            }
        }
        if (!userStyle)
        {
            if (pl.Layer != StringTable.Qy()) pl.LayerId = EnsureLayer(db, tr, StringTable.Qy(), 5);
            if (!pl.Color.IsByLayer) pl.ColorIndex = 256;
            if (pl.LinetypeId != db.ByLayerLinetype && data?.GetValueOrDefault(StringTable.bmt()) != StringTable.GetString13()) pl.LinetypeId = db.ByLayerLinetype;
            if (pl.LineWeight != LineWeight.ByLayer && data?.GetValueOrDefault(StringTable.bmu()) != StringTable.GetString13()) pl.LineWeight = LineWeight.ByLayer;
            bool autoDashLt = data?.GetValueOrDefault(StringTable.bmt()) != StringTable.GetString13();
            // The linetype scale is managed only when the dash flag is not set and RouteLtNew is
            // neither empty nor StringTable.CkR().
            if (autoDashLt)
            {
                string lt = s.RouteLtNew;
                bool typeSetKnown = lt == "" || lt == StringTable.CkR();
                autoDashLt = !typeSetKnown;
            }
            if (autoDashLt)
            {
                double scale = s.UnitsPerPaperMm * s.RouteLtScale;
                if (Math.Abs(pl.LinetypeScale - scale) > 1e-12) pl.LinetypeScale = scale;
            }
        }
        // Routes with bulges keep their widths and skip States.Apply, so the call returns false.
        if (pl.HasBulges) return false;
        var start = StartPoleOf(tr, pl);
        int section = ReadRoute(tr, routeId, s)?.Section ?? 0;
        // Without a positive section no widths are set, and only the States.Apply result is
        // returned.
        if (section <= 0) return States.Apply(db, tr, routeId, s);
        double tol = s.U(OnRouteToleranceM);
        var poles = LinePoles(db, tr, pl, s).Where(p => p.rec.Id != start && p.rec.SectionAfter.HasValue).ToList();
        bool od = false;
        foreach (var (rec, _) in poles)
        {
            var pos = new Point3d(rec.Position.X, rec.Position.Y, pl.Elevation);
            var onPath = pl.GetClosestPointTo(pos, false);
            bool exists = false;
            // A vertex counts as present when any existing vertex lies within the tolerance of the
            // pole's closest point on the path.
            for (int v = 0; v < pl.NumberOfVertices && !exists; v++) exists = pl.GetPoint3dAt(v).DistanceTo(onPath) <= tol;
            if (!exists)
            {
                // The floor of the parameter picks the segment: a parameter of 2.4 lies between
                // vertices 2 and 3, so the new vertex goes in at index 3.
                pl.AddVertexAt((int)Math.Floor(pl.GetParameterAtPoint(onPath)) + 1, new Point2d(onPath.X, onPath.Y), 0, 0, 0);
                od = true;
            }
        }
        var ordered = poles.Select(p => (along: p.along, section: p.rec.SectionAfter.Value)).OrderBy(p => p.along).ToList();
        double? layerWeight = RouteLayerWeightMm(db, tr);
        for (int v = 0; v < pl.NumberOfVertices - 1; v++)
        {
            double pos = pl.GetDistanceAtParameter(v);
            int here = section;
            foreach (var waypoint in ordered)
                if (waypoint.along <= pos + tol) here = waypoint.section;
            double sw = RouteWidth(here, s, layerWeight);
            // Each segment gets a constant width, and values within 1e-9 are not rewritten.
            if (Math.Abs(pl.GetStartWidthAt(v) - sw) > 1e-9) pl.SetStartWidthAt(v, sw);
            if (Math.Abs(pl.GetEndWidthAt(v) - sw) > 1e-9) pl.SetEndWidthAt(v, sw);
        }
        // od is true here only when vertices were added. Width changes alone do not set it.
        if (od) UpdateRouteData(tr, pl, null);
        // The call returns true when vertices were added or States.Apply reports a change.
        if (States.Apply(db, tr, routeId, s)) od = true;
        return od;
    }

    public static int DeleteSpanDimensions(Database db, Transaction tr, ObjectId routeId)
    {
        // The pause stays in effect until the method returns, covering both the erases and the
        // data update.
        using var pause = SymbolEdits.Program();
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        int removed = 0;
        // Span marks are found by the owning space and by the route handle as a string.
        foreach (var dimId in SpanMarks(tr, pl.OwnerId, pl.Handle.ToString()))
        {
            tr.GetObject(dimId, OpenMode.ForWrite).Erase();
            removed++;
        }
        // The span-dimension entry is cleared even when nothing was erased, and the count returned
        // can then be 0.
        UpdateRouteData(tr, pl, d => d[SpanDimAppName] = null);
        return removed;
    }
}
