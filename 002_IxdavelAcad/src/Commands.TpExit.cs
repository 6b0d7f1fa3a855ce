/*
 * Implements AutoCAD commands that link a TpRecord to poles and routes, plus static helpers that
 * check and plan route circuits. Each command loads ProjectSettings and stops if they are
 * incomplete. It then reads the selection or picked objects in one transaction, prompts for route
 * points while no transaction is open, and writes all changes in a second transaction. After that
 * commit it calls Topology.SyncAll and reports the result. BuildSectionWarnings,
 * BuildRouteWarnings, CheckRouteStatus and PlanCircuits only read the route, its circuits and the
 * drawing, and return text or a plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace Ixdavel.Acad;

/// <summary>All NZ_ commands.</summary>
public partial class Commands
{
    /// <summary>
    /// Finds the TpRecord and the pole, either from the argument and the implied selection or from
    /// prompts. It finds where a feeder can attach at the pole and asks for one routed path per
    /// circuit on that route. It then builds the placement report and syncs topology and layers.
    /// Any cancel or failed check returns before the write transaction starts, so nothing is
    /// changed.
    /// </summary>
    private void ConnectFeederToPole(TpRecord tp)
    {
        Document doc = Doc;
        Editor editor = doc.Editor;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;

        TpRecord record = tp;
        PoleRecord pole = null;
        PoleTarget target;
        List<(string, int)> circuits;
        List<List<Point3d>> routes;
        string report;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            PromptSelectionResult implied = editor.SelectImplied();
            if (implied != null && implied.Status == PromptStatus.OK)
            {
                foreach (ObjectId id in implied.Value.GetObjectIds())
                {
                    // The first selected object that reads as a TpRecord is kept; later selected
                    // objects do not replace it.
                    if (record == null)
                        record = FeedChecks.Read(tr, id);
                    if (pole == null)
                    {
                        // A selected label resolves to its pole; otherwise the selected id itself
                        // is tried as a pole.
                        ObjectId poleId = Labels.PoleOf(tr, id);
                        pole = Drawing.ReadPole(tr, !poleId.IsNull ? poleId : id);
                    }
                    // For a selected route, the own pole with the smallest Item2 is used. On an
                    // empty list FirstOrDefault yields a default tuple whose Item1 is null, which
                    // the null check below handles.
                    if (pole == null && Drawing.ReadRoute(tr, id, settings) != null)
                    {
                        PoleRecord first = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), settings)
                            .OrderBy(p => p.Item2)
                            .FirstOrDefault().Item1;
                        if (first != null)
                            pole = first;
                    }
                }
            }
            // A lone TpRecord in the drawing is used without asking; with zero or several, the
            // user is prompted after this transaction.
            List<TpRecord> all = FeedChecks.All(db, tr).ToList();
            if (record == null && all.Count == 1)
                record = all[0];
            tr.Commit();
        }
        // Clears the pickfirst set so the pick prompts below start with no preselected objects.
        editor.SetImpliedSelection(Array.Empty<ObjectId>());

        if (pole == null)
            pole = PickPole(doc, StringTable.Rk());
        if (pole == null) return;
        if (record == null)
            record = PickTp(doc, StringTable.RL());
        if (record == null) return;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            target = FindPoleAttachment(db, tr, settings, pole.Position);
            // Circuits are listed only for a usable target; in the other cases the checks below
            // return before the empty list is read.
            circuits = target == null || target.Obstacle.Length > 0
                ? new List<(string, int)>()
                : ListRouteCircuits(db, tr, settings, record, target.RouteId);
            tr.Commit();
        }
        if (target == null)
        {
            Report(StringTable.qr() + pole.Number + StringTable.Rl());
            return;
        }
        if (target.Obstacle.Length > 0)
        {
            Report(target.Obstacle);
            return;
        }
        // A middle attachment is reported and refused, like a missing target or an obstacle.
        if (target.Middle)
        {
            Report(StringTable.qr() + pole.Number + StringTable.RM());
            return;
        }

        routes = new List<List<Point3d>>();
        foreach (var circuit in circuits)
        {
            string name = circuit.Item1;
            string prompt = StringTable.Rh() + name + StringTable.Qv() + record.Name + StringTable.Rm()
                + pole.Number + StringTable.RN() + pole.Number + StringTable.mV();
            string nextPrompt = StringTable.Rh() + name + StringTable.Rn() + pole.Number + StringTable.mV();
            // Each path starts at the record's position. A null result means the user cancelled,
            // and the whole command stops with no circuit drawn.
            List<Point3d> points = CollectRoutePoints(editor, settings, record.Position, prompt, null,
                nextPrompt, StringTable.Rj() + name, 6, null, null);
            if (points == null) return;
            // The pole position is appended so every path ends exactly at the pole.
            points.Add(pole.Position);
            routes.Add(points);
        }

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            report = BuildPlacementReport(db, tr, settings, record, target, routes, circuits, null, null);
            tr.Commit();
        }
        // Runs after the commit so the sync sees the newly placed objects.
        Topology.SyncAll(db, settings, Confirm, Report, App.Message);
        SyncDrawingLayers(db, settings);
        Report(report + StringTable.RO());
    }

    /// <summary>
    /// UsePickSet lets PickRouteId see a route selected before the command was run.
    /// </summary>
    [CommandMethod("NZ_VYHOD_KABEL", CommandFlags.UsePickSet)]
    public void ExitToCable() => ErrorLog.Run(StringTable.Ro(), ExitToCableCore);

    /// <summary>
    /// Replaces a route's feed from its TpRecord with a drawn cable line. The read phase records
    /// the vertex count and the second vertex. When the route has a source TpRecord, at most one
    /// circuit, more than two vertices and a non-console session, the user draws a path that ends
    /// at that second vertex. Otherwise the new line goes straight from the TpRecord to the first
    /// vertex.
    /// </summary>
    private void ExitToCableCore()
    {
        Document doc = Doc;
        Database db = doc.Database;
        Editor editor = doc.Editor;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        ObjectId routeId = PickRouteId(editor, db, settings);
        if (routeId.IsNull) return;

        List<Point3d> points = null;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            RouteInfo route = Drawing.ReadRoute(tr, routeId, settings);
            TpRecord tp = route == null ? null : FeedChecks.Read(tr, route.SourceId);
            Polyline polyline = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            // The polyline is read before Commit closes it.
            int vertices = polyline.NumberOfVertices;
            Point3d second = vertices > 1 ? polyline.GetPoint3dAt(1) : Point3d.Origin;
            tr.Commit();
            // Example: a three-vertex, single-circuit route prompts for a path; a two-vertex route
            // skips the prompt and leaves points null.
            if (tp != null && route.Circuits.Count <= 1 && vertices > 2 && !App.IsConsole)
            {
                string prompt = StringTable.Rh() + route.LineName + StringTable.Qv() + tp.Name + StringTable.RP();
                points = CollectRoutePoints(editor, settings, tp.Position, prompt, null,
                    StringTable.Rp(), StringTable.RQ(), 6, null, null);
                // Cancelling here returns before any write transaction exists.
                if (points == null) return;
                points.Add(second);
            }
        }

        try
        {
            string report;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RouteInfo route = Drawing.ReadRoute(tr, routeId, settings);
                // The route is read again because the first transaction has ended. Both checks
                // throw InvalidOperationException, which the catch below turns into a message; the
                // transaction is then disposed without Commit, so the disconnect is not kept.
                TpRecord tp = FeedChecks.Read(tr, route.SourceId)
                    ?? throw new InvalidOperationException(StringTable.Rq());
                if (route.Circuits.Count > 1)
                    throw new InvalidOperationException(StringTable.RR());
                // Feeder data and the line name are taken before Disconnect so that the new line
                // route can carry them.
                FeederData feeder = FeedChecks.ReadFeeder(tr, routeId, 1);
                string lineName = route.LineName;
                FeedChecks.Disconnect(db, tr, routeId, settings, true);
                Polyline polyline = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                // New entities go into the same space that owns the route polyline.
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(polyline.OwnerId, OpenMode.ForWrite);
                (string, int, int)? exitCable = route.Section <= 0
                    ? null
                    : ExitCableSpec(settings, route.Section, null);
                // exitCable stays null when the route section is zero or negative, and
                // DrawLineRouteCore then receives no cable spec.
                if (points != null)
                {
                    DrawLineRouteCore(db, tr, tp, space, points, settings, lineName, feeder, out _, 1, exitCable);
                }
                else
                {
                    DrawLineRouteCore(db, tr, tp, space, new[] { tp.Position, polyline.GetPoint3dAt(0) },
                        settings, lineName, feeder, out _, 1, exitCable);
                }
                report = StringTable.Rr() + lineName + StringTable.RS() + tp.Name + StringTable.Rs()
                    + tp.Name + StringTable.RT() + lineName + StringTable.Rt();
                tr.Commit();
            }
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
            SyncDrawingLayers(db, settings);
            Report(report);
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    [CommandMethod("NZ_VYHOD_VOZDUH", CommandFlags.UsePickSet)]
    public void ExitToOverhead() => ErrorLog.Run(StringTable.RU(), ExitToOverheadCore);

    /// <summary>
    /// Turns the first cable feed on the route that passes context.HasPoleRecord back into a direct
    /// connection. It copies that feed's feeder data and name, erases the cable entity, connects
    /// the route to the TpRecord and writes the copy at index 1.
    /// </summary>
    private void ExitToOverheadCore()
    {
        Document doc = Doc;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        ObjectId routeId = PickRouteId(doc.Editor, db, settings);
        if (routeId.IsNull) return;

        try
        {
            string report;
            var context = new CableFeedContext();
            using (context.Transaction = db.TransactionManager.StartTransaction())
            {
                var feed = CableLayout.CableFeeds(db, context.Transaction, routeId)
                    .FirstOrDefault(context.HasPoleRecord);
                // When no feed matches, FirstOrDefault gives a default tuple with a null Item1.
                if (feed.Item1 == null)
                    throw new InvalidOperationException(StringTable.Ru());
                TpRecord tp = FeedChecks.Read(context.Transaction, feed.Item3);
                // The clone is taken before the erase so the feeder data outlives the erased
                // entity.
                FeederData feeder = feed.Item1.Feeder.Clone();
                feeder.Name = feed.Item1.Name;
                context.Transaction.GetObject(feed.Item1.Id, OpenMode.ForWrite).Erase();
                FeedChecks.Connect(db, context.Transaction, routeId, tp, settings, out report);
                FeedChecks.WriteFeeder(context.Transaction, routeId, feeder, 1);
                context.Transaction.Commit();
            }
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
            Report(report + StringTable.RV());
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Adds one warning for each other circuit whose section has a note from
    /// Drawing.MinSectionNote. When there is exactly one other circuit, the route is a lighting
    /// route and a wire rule exists, it also compares the lighting and power sections.
    /// </summary>
    internal static List<string> BuildSectionWarnings(RouteInfo route, IReadOnlyList<(string, int)> others, ProjectSettings settings)
    {
        var warnings = new List<string>();
        foreach (var other in others)
        {
            string name = other.Item1;
            string note = Drawing.MinSectionNote(other.Item2, settings);
            if (!string.IsNullOrEmpty(note))
                warnings.Add(StringTable.Rr() + name + StringTable.mV() + note);
        }
        if (others.Count == 1 && route.Lighting)
        {
            (string, string)? rule = App.Reference.LightingWireRule;
            if (rule.HasValue)
            {
                var wire = rule.Value;
                var pair = new List<(string, int)> { (route.LineName, route.Section), others[0] };
                // pair[0] is the route itself and pair[1] the other circuit. Example:
                // LightingCircuit 2 with route section 50 and other section 70 gives lighting=1
                // and power=0; since 70 > 50, a warning is added.
                int lighting = route.LightingCircuit == 2 ? 1 : 0;
                int power = 1 - lighting;
                if (pair[lighting].Item2 > pair[power].Item2)
                {
                    warnings.Add(StringTable.Rv() + pair[lighting].Item1 + StringTable.RW() + pair[lighting].Item2
                        + StringTable.Rw() + pair[power].Item1 + StringTable.RX() + pair[power].Item2
                        + StringTable.qw() + wire.Item1 + StringTable.Text710() + wire.Item2 + StringTable.Rx());
                }
            }
        }
        return warnings;
    }

    /// <summary>
    /// Leaves out the first entry of Circuits, so only the following circuits are checked.
    /// </summary>
    internal static List<string> BuildRouteWarnings(RouteInfo route, ProjectSettings settings) =>
        BuildSectionWarnings(route,
            route.Circuits.Skip(1).Select(DelegateCache.Instance.SectionKeyOf).ToList(),
            settings);

    /// <summary>
    /// Returns null when none of the checks applies. The checks run in order: service branch, then
    /// no feeding TpRecord (split by whether a start pole is set), then three or more circuits.
    /// </summary>
    internal static string CheckRouteStatus(Transaction tr, RouteInfo route)
    {
        if (route.ServiceBranch)
            return StringTable.RY();
        if (FeedChecks.FeederTp(route.Id.Database, tr, route, ProjectSettings.Load(route.Id.Database)) == null)
        {
            if (!route.StartPoleId.IsNull)
                return StringTable.Ry();
            return StringTable.RZ();
        }
        if (route.Circuits.Count >= 3)
            return StringTable.Rz() + route.LineNames + StringTable.rA();
        return null;
    }

    internal static CircuitPlan PlanCircuits(Database db, Transaction tr, RouteInfo route, int section, ProjectSettings settings)
    {
        var context = new PlanContext4 { Settings = settings };
        Polyline polyline = (Polyline)tr.GetObject(route.Id, OpenMode.ForRead);
        List<(PoleRecord, double)> poles = Drawing.OwnPolesOnRoute(db, tr, polyline, context.Settings);
        List<SpanRecord> spans = Drawing.Spans(db, tr, route.Id, context.Settings);
        // The current sections come from the circuits after the first. The proposed list appends
        // the new section, e.g. current [50, 70] with section 35 gives [50, 70, 35].
        List<int> current = route.Circuits.Skip(1).Select(DelegateCache.Instance.SectionOf).ToList();
        return CircuitRules.Plan(
            poles.Select(DelegateCache.Instance.CalcResultOf).ToList(),
            spans.Select(DelegateCache.Instance.SpanSection3).ToList(),
            current,
            current.Concat(new[] { section }).ToList(),
            App.Reference,
            context.ResolveSpan,
            null);
    }
}
