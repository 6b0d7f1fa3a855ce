/*
 * Provides AutoCAD commands that draw a branch or slack span from a pole and assign cable sections
 * to spans of a route. The routing flow loads the project settings and picks a pole. Inside one
 * transaction it resolves the pole's route and checks for obstacles; if the pole sits at a usable
 * route end, the flow switches to extending that route end. Otherwise it asks which circuit to
 * follow, collects points, creates the branch in a committed transaction, then runs
 * Topology.SyncAll and reports. The section commands pick a span with a jig or take a whole route,
 * and both go through AssignSectionToRoute. That method previews each choice in a transaction that
 * is never committed, then applies the chosen one. Dialogs are skipped when App.IsConsole is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Read again on every access; each command reads it once at its start and keeps the document
    /// in a local.
    /// </summary>
    private static Document Doc => AcApp.DocumentManager.MdiActiveDocument;

    /// <summary>
    /// UsePickSet lets a pole selected before the command start be picked up by PickPole;
    /// ErrorLog.Run receives a table string and the routine to run.
    /// </summary>
    [CommandMethod("NZ_OTVETVLENIE", CommandFlags.UsePickSet)]
    public void DrawBranch() => ErrorLog.Run(StringTable.GetString2554(), DrawPreview);

    [CommandMethod("NZ_OTVETVLENIE_PEREMYCHKA", CommandFlags.UsePickSet)]
    public void DrawSlackBranch() => ErrorLog.Run(StringTable.GetString2555(), ErasePreview);

    // slack: true — a slack span attached to the pole's circuit; false — a branch.
    private void RunRouting(bool slack)
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        // Settings are read from the drawing's database, and the command stops before any prompt
        // when CheckSettingsComplete rejects them.
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        EnsureLabelBlock(db);

        // The prompt text depends on slack; a null pole means the operator cancelled or picked
        // something that is not a pole, and nothing further happens.
        PoleRecord? pole = PickPole(doc, slack ? StringTable.GetString2557() : StringTable.GetString2556());
        if (pole == null) return;

        // These three values are filled inside the transaction and only acted on after it closes,
        // so the dialogs and the second flow run with no transaction open.
        string warn = null;
        RouteEnd attachTo = null;
        string targetHint = StringTable.GetString30();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // A detached pole gets the route it lies on.
            if (pole.RouteId.IsNull) pole.RouteId = FindRouteForPole(db, tr, pole, settings);
            // BranchObstacle returns a message when a branch cannot start at this pole, or null
            // when it can.
            string obstacle = Network.BranchObstacle(tr, pole, settings);
            if (obstacle != null)
            {
                // If the pole has a route end and DescribeRouteEnd finds nothing against extending
                // it, the obstacle is dropped and the route end is continued instead of drawing a
                // new branch.
                RouteEnd routeEnd = FindRouteEnd(tr, pole, settings);
                if (routeEnd != null && DescribeRouteEnd(db, tr, routeEnd, settings) == null)
                {
                    attachTo = routeEnd;
                    // targetHint keeps the obstacle text from the marker string to its end; for
                    // example, a marker found at index 12 keeps characters 12 onward, and with no
                    // marker the hint falls back to table string 30.
                    int mark = obstacle.IndexOf(StringTable.GetString2558(), StringComparison.Ordinal);
                    targetHint = mark >= 0 ? obstacle.Substring(mark) : StringTable.GetString30();
                    obstacle = null;
                }
            }

            // The support check runs only for a plain branch, on a pole whose mark is not locked
            // and is listed in App.Reference.Supports.
            if (obstacle == null && attachTo == null
                && !slack && !pole.MarkLocked
                && App.Reference.Supports.TryGetValue(pole.Mark, out SupportInfo support))
            {
                // The cast uses "as", so a route object that is not a Polyline skips the check and
                // leaves warn null.
                Polyline sLine = tr.GetObject(pole.RouteId, OpenMode.ForRead) as Polyline;
                // Only when BranchSupport returns null is a warning composed; it offers the slack
                // limit settings.SlackMaxM as an alternative.
                if (sLine != null && NetworkRules.BranchSupport(
                        support, Network.PoleTurnAngle(sLine, pole, settings),
                        App.Reference, out string sVariant) == null)
                {
                    // The variant text gets an upper-case first letter, so "angle" becomes
                    // "Angle"; with no variant, a table string is used.
                    string variantText = sVariant == null
                        ? StringTable.GetString2559()
                        : char.ToUpper(sVariant[0]) + sVariant.Substring(1);
                    warn = $"{StringTable.GetString1751()}{pole.Number}{StringTable.GetString1344()}{pole.Mark}{StringTable.GetString544()}{variantText}{StringTable.GetString358()}"
                           + $"{StringTable.GetString2560()}{pole.Number}{StringTable.GetString2561()}{pole.Mark}{StringTable.GetString2562()}{App.Num(settings.SlackMaxM, StringTable.GetString512())}{StringTable.GetString2563()}"
                           + StringTable.GetString2564();
                }
            }
            // The commit happens even when an obstacle is reported, so a route found by
            // FindRouteForPole is not undone; returning inside the using block still disposes the
            // transaction.
            tr.Commit();
            if (obstacle != null)
            {
                Report(obstacle);
                return;
            }
        }

        if (attachTo != null)
        {
            ReportBranchPlan(doc, settings, pole, attachTo, slack, targetHint);
            return;
        }

        // Choice 1 switches to slack and 0 keeps a branch, while cancel ends the command. In
        // console mode no dialog appears and the warning is ignored.
        if (warn != null && !App.IsConsole)
        {
            int? choice = ChooseOption(StringTable.GetString2196() + pole.Number, warn, StringTable.GetString2565(),
                new List<(string, int)> { (StringTable.GetString2566(), 1), (StringTable.GetString2567(), 0) }, null);
            if (!choice.HasValue) return;
            slack = choice.GetValueOrDefault() == 1;
        }
        if (slack)
            ed.WriteMessage(StringTable.GetString2568() + App.Num(settings.SlackMaxM, StringTable.GetString512()) + StringTable.GetString2569());

        // fromCircuit 0 means no circuit was chosen, which later skips the circuit stamping and
        // leaves lblOld unused.
        int fromCircuit = 0;
        ObjectId lblOld = ObjectId.Null;
        string followDesignation = StringTable.GetString30();
        if (!App.IsConsole)
        {
            using Transaction trC = db.TransactionManager.StartTransaction();
            // GetRouteLines returns null when there is nothing to choose; it also outputs the
            // label id that SetRouteCircuit updates later.
            var lines = GetRouteLines(db, trC, pole.Id, settings, out lblOld);
            trC.Commit();
            if (lines != null)
            {
                // Each option shows the line's name and returns its circuit number (Item1), which
                // becomes fromCircuit.
                List<(string, int)> options = lines.Lines
                    .Select(l => (lines.Name(l.Item1), l.Item1))
                    .ToList();
                int? pick0 = ChooseOption(StringTable.GetString2196() + pole.Number,
                    StringTable.GetString2570() + string.Join(StringTable.GetString223(), lines.Lines.Select(l => l.Item2)) + StringTable.GetString2571(),
                    StringTable.GetString1909(), options, null);
                if (!pick0.HasValue) return;
                fromCircuit = pick0.GetValueOrDefault();
                followDesignation = lines.Name(fromCircuit);
            }
        }

        // The code treats points[0] as the start at the pole, which is why only points.Skip(1) are
        // passed on; null means the operator cancelled.
        List<Point3d> points = CollectRoutePoints(ed, settings, pole.Position, null, null, null, null, 1, null, null);
        if (points == null) return;
        // With fewer than two points there is no segment to draw.
        if (points.Count < 2)
        {
            Report(StringTable.GetString2572());
            return;
        }

        // The first segment is converted to metres with MetersPerUnit, which defaults to 1 when
        // unset; for example, 1200 units at 0.01 gives 12 m.
        double gapLen = points[0].DistanceTo(points[1]) * settings.MetersPerUnit.GetValueOrDefault(1d);
        // The 0.005 m tolerance absorbs rounding: with SlackMaxM 10, a 10.004 m gap passes and a
        // 10.006 m gap asks whether to draw a branch or keep slack.
        if (slack && gapLen > settings.SlackMaxM + 0.005 && !App.IsConsole)
        {
            int? pick = ChooseOption(StringTable.GetString2196() + pole.Number,
                $"{StringTable.GetString2573()}{App.Num(gapLen, StringTable.GetString1718())}{StringTable.GetString2574()}{App.Num(settings.SlackMaxM, StringTable.GetString512())}{StringTable.GetString2575()}" + StringTable.GetString2576(),
                StringTable.GetString2577(),
                new List<(string, int)>
                {
                    (StringTable.GetString2578(), 0),
                    (StringTable.GetString2579() + App.Num(gapLen, StringTable.GetString1718()) + StringTable.GetString1912(), 1)
                }, null);
            if (!pick.HasValue) return;
            slack = pick.GetValueOrDefault() == 1;
        }

        string message;
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // CreateBranch may throw InvalidOperationException; the catch below reports it and
                // the transaction is disposed uncommitted, so no partial branch stays in the
                // drawing.
                ObjectId branchId = Network.CreateBranch(db, tr, pole, points.Skip(1).ToList(), settings, out message, null, 4, slack, false);
                if (slack) message += StringTable.GetString2580();
                // Stamping the circuit key on the new polyline and calling SetRouteCircuit on
                // lblOld keeps the branch and the old label on the same circuit number.
                if (fromCircuit > 0)
                {
                    // The branch taken off a circuit carries that circuit's number.
                    Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(branchId, OpenMode.ForWrite),
                        d => d[RouteCircuit.RouteCircuitKey] = fromCircuit.ToString(CultureInfo.InvariantCulture));
                    SetRouteCircuit(tr, lblOld, fromCircuit);
                    message = message + StringTable.GetString2581() + followDesignation + StringTable.GetString203();
                }
                tr.Commit();
            }
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
            return;
        }

        // SyncAll runs after the commit so it sees the new branch; its warnings are collected and
        // appended to the single final report.
        var warnings = new List<string>();
        Topology.SyncAll(db, settings, Confirm, Report, w => warnings.Add(w));
        Report(message + (warnings.Count > 0 ? StringTable.GetString1880() + string.Join(StringTable.GetString63(), warnings) : StringTable.GetString30()) + StringTable.GetString2582());
    }

    // Continues an existing route end from the pole instead of drawing a separate branch.
    private void ReportBranchPlan(Document doc, ProjectSettings settings, PoleRecord pole, RouteEnd routeEnd, bool slack, string targetHint)
    {
        Editor ed = doc.Editor;
        Database db = doc.Database;
        // The wording differs for slack, which also quotes the SlackMaxM limit before any points
        // are asked for.
        ed.WriteMessage(!slack
            ? StringTable.GetString2583() + pole.Number + StringTable.GetString2584()
            : $"{StringTable.GetString2583()}{pole.Number}{StringTable.GetString2585()}{App.Num(settings.SlackMaxM, StringTable.GetString512())}{StringTable.GetString2586()}");

        List<Point3d> points = CollectRoutePoints(ed, settings, pole.Position, StringTable.GetString2587(), null, null, null, 1, null, null);
        if (points == null) return;
        if (points.Count < 2)
        {
            Report(StringTable.GetString2588());
            return;
        }

        // Same metre conversion and 0.005 m tolerance as in RunRouting, with this flow's own
        // dialog strings.
        double gapLen = points[0].DistanceTo(points[1]) * settings.MetersPerUnit.GetValueOrDefault(1d);
        if (slack && gapLen > settings.SlackMaxM + 0.005 && !App.IsConsole)
        {
            int? pick = ChooseOption(StringTable.GetString2589() + pole.Number,
                $"{StringTable.GetString2573()}{App.Num(gapLen, StringTable.GetString1718())}{StringTable.GetString2574()}{App.Num(settings.SlackMaxM, StringTable.GetString512())}{StringTable.GetString2575()}" + StringTable.GetString2590(),
                StringTable.GetString2577(),
                new List<(string, int)>
                {
                    (StringTable.GetString2591(), 0),
                    (StringTable.GetString2579() + App.Num(gapLen, StringTable.GetString1718()) + StringTable.GetString1912(), 1)
                }, null);
            if (!pick.HasValue) return;
            slack = pick.GetValueOrDefault() == 1;
        }

        string message;
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // ExtendRouteWithSlack continues routeEnd from the pole position through the
                // picked points, dropping the first one, and returns text that is appended to the
                // message; an InvalidOperationException discards the transaction.
                message = StringTable.GetString1751() + pole.Number + StringTable.GetString2592()
                          + ExtendRouteWithSlack(db, tr, routeEnd, pole.Position, points.Skip(1).ToList(), slack, settings);
                if (slack) message += StringTable.GetString2580();
                tr.Commit();
            }
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
            return;
        }

        var warnings = new List<string>();
        Topology.SyncAll(db, settings, Confirm, Report, w => warnings.Add(w));
        // targetHint, taken from the obstacle text in RunRouting, is placed between the result and
        // any sync warnings.
        Report(message + targetHint + (warnings.Count > 0 ? StringTable.GetString1880() + string.Join(StringTable.GetString63(), warnings) : StringTable.GetString30()) + StringTable.GetString2000());
    }

    // ------------------------------------------------------------------ //
    // Section: mark a span between two picked points on one route
    // ------------------------------------------------------------------ //

    [CommandMethod("NZ_SECHENIE")]
    public void SpanSection() => ErrorLog.Run(StringTable.GetString2593(), PickSpan);

    private void PickSpan()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        EnsureLabelBlock(db);

        // Only routes with at least two poles become views, since a span needs two poles; each
        // view carries pole positions, numbers and current sections for the jig.
        var views = new List<SpanPickJig.LineView>();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId line in Drawing.AllRoutes(db, tr))
            {
                Network.Line l = Network.ReadLine(db, tr, line, settings);
                if (l.Poles.Count < 2) continue;
                views.Add(new SpanPickJig.LineView
                {
                    RouteId = line,
                    Poles = l.Poles.Select(s => s.Item1.Position).ToList(),
                    Numbers = l.Poles.Select(s => s.Item1.Number).ToList(),
                    Sections = l.Sections
                });
            }
            tr.Commit();
        }
        // With no usable route, a command is sent to the editor instead of starting the jig.
        if (views.Count == 0)
        {
            SendCommandToEditor(StringTable.GetString2594(), StringTable.GetString2595(), StringTable.GetString2145());
            return;
        }
        var jig = new SpanPickJig(views, settings);
        PromptResult r;
        // Each OK from Drag is a click passed to the jig; the loop ends on the first other status.
        while (true)
        {
            r = ed.Drag(jig);
            if (r.Status != PromptStatus.OK) break;
            jig.Click();
        }
        // Only PromptStatus.None, together with a chosen line, goes on; a cancel or error returns,
        // and jig.Line indexes views.
        if (r.Status != PromptStatus.None || jig.Line < 0) return;
        AssignSectionToRoute(db, settings, views[jig.Line].RouteId, jig.From, jig.To, StringTable.GetString2596() + jig.Summary() + StringTable.GetString203(), false);
    }

    // ------------------------------------------------------------------ //
    // Section by route
    // ------------------------------------------------------------------ //

    [CommandMethod("NZ_SECHENIE_TRASSY", CommandFlags.UsePickSet)]
    public void SetRouteSection() => ErrorLog.Run(StringTable.GetString2597(), ApplyRouteSection);

    private void ApplyRouteSection()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        EnsureLabelBlock(db);

        ObjectId routeId = PickRouteId(ed, db, settings);
        if (routeId.IsNull) return;
        // In interactive mode TrySplitCircuits may handle the route itself, and when it returns
        // true nothing more is done.
        if (!App.IsConsole && TrySplitCircuits(db, settings, routeId)) return;

        RouteInfo route;
        Network.Line line;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            route = Drawing.ReadRoute(tr, routeId, settings);
            line = Network.ReadLine(db, tr, routeId, settings);
            tr.Commit();
        }
        // With fewer than two poles there are no spans, so the section is stored on the route
        // itself; the options leave out the route's current section.
        if (line.Poles.Count < 2)
        {
            // A route with no poles: the whole route is one section.
            List<(string, int)> options = NetworkRules.SectionRow(App.Reference)
                .Where(s => s != route.Section)
                .Select(s => ($"Секция {s}", s)).ToList();
            int? pick = ChooseOption(StringTable.GetString2598(),
                $"{StringTable.GetString2599()}{App.Num(route.LengthM, StringTable.GetString1718())}{StringTable.GetString2600()}{route.Section}{StringTable.GetString203()}",
                StringTable.GetString2601(), options, null);
            if (!pick.HasValue) return;
            int section = pick.GetValueOrDefault();
            Transaction tr0 = db.TransactionManager.StartTransaction();
            try
            {
                Drawing.UpdateRouteData(tr0, (Polyline)tr0.GetObject(routeId, OpenMode.ForWrite),
                    d =>
                    {
                        // The in-memory route is updated together with the stored key, and
                        // ApplyWidths runs next in the same transaction so the line width follows
                        // the new section.
                        route.Section = section;
                        d[NzStore.KeySection] = section.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    });
                Drawing.ApplyWidths(db, tr0, routeId, settings);
                tr0.Commit();
            }
            finally { tr0?.Dispose(); }
            return;
        }
        // The message lists each distinct section currently on the route once.
        string sec = string.Join(StringTable.GetString1939(), line.Sections.Distinct().Select(s => $"секция {s}"));
        // The whole route is passed as from 0 and to Poles.Count - 2; with five poles that is 0 to
        // 3.
        AssignSectionToRoute(db, settings, routeId, 0, line.Poles.Count - 2,
            $"{StringTable.GetString2602()}{line.Poles[0].Item1.Number}{StringTable.GetString2035()}{line.Poles[line.Poles.Count - 1].Item1.Number}{StringTable.GetString223()}" +
            $"{App.Num(route.LengthM, StringTable.GetString1718())}{StringTable.GetString2603()}{sec}{StringTable.GetString203()}", multi: true);
    }

    // from/to: indices into the line's pole list (all on one route).
    private static void AssignSectionToRoute(Database db, ProjectSettings settings, ObjectId routeId,
        int from, int to, string message, bool multi = false)
    {
        // Unlike the no-pole case, every section in the reference row is offered, including ones
        // already in use.
        List<(string, int)> options = NetworkRules.SectionRow(App.Reference)
            .Select(s => ($"Секция {s}", s)).ToList();
        string firstCircuit = StringTable.GetString30();

        Transaction tr0 = db.TransactionManager.StartTransaction();
        try
        {
            RouteInfo route = Drawing.ReadRoute(tr0, routeId, settings);
            if (route != null)
            {
                List<RouteCircuit> circuits = route.Circuits;
                // For a route with several circuits, the circuit names are added to the message,
                // and the first one is also named in the final result line.
                if (circuits != null && circuits.Count > 1)
                {
                    List<string> names = route.Circuits
                        .Select(c => LineLabel(db, tr0, route, c.Number, settings))
                        .ToList();
                    firstCircuit = names[0];
                    message = message + $"{StringTable.GetString2604()}{string.Join(StringTable.GetString223(), names)}{StringTable.GetString2605()}{firstCircuit}{StringTable.GetString2606()}";
                }
            }
            tr0.Commit();
        }
        finally { tr0?.Dispose(); }

        string content = message + (multi ? StringTable.GetString2608() : StringTable.GetString2607());
        // The describe callback previews each option by calling AssignSection with apply false, in
        // a transaction disposed without commit, so nothing changes until a choice is made.
        int? pick = ChooseOption(multi ? StringTable.GetString2610() : StringTable.GetString2609(), content,
            StringTable.GetString1934(), options,
            value =>
            {
                using Transaction preview = db.TransactionManager.StartTransaction();
                return DescribeSectionPlan(Network.AssignSection(db, preview, routeId, from, to, value, settings, false));
            });
        if (!pick.HasValue) return;
        int section = pick.GetValueOrDefault();

        try
        {
            SectionPlan plan;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The same call with apply true is committed, then SyncAll runs with App.Message
                // receiving its warnings; an InvalidOperationException from either step is
                // reported.
                plan = Network.AssignSection(db, tr, routeId, from, to, section, settings, true);
                tr.Commit();
            }
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
            // The result states the section, the number of mark changes and the number of warnings
            // from the plan.
            App.Message(
                $"{StringTable.GetString2611()}{(firstCircuit.Length > 0 ? StringTable.GetString1749() + firstCircuit : StringTable.GetString30())}{StringTable.GetString2612()}{section}{StringTable.GetString2364()}{plan.MarkChanges.Count}{StringTable.GetString2613()}{plan.Warnings.Count}"
                + (plan.Warnings.Count > 0 ? StringTable.GetString2614() : StringTable.GetString203()));
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Callers treat a null result as a cancel and otherwise use the int paired with the chosen
    /// label.
    /// </summary>
    private static int? ChooseOption(string title, string content, string windowTitle,
        List<(string, int)> options, Func<int, string> describe) =>
        Ui.Dialogs.Choose(title, content, windowTitle, options, describe);

    // The pole pre-selected in the drawing, or one picked by the operator.
    private static PoleRecord? PickPole(Document doc, string prompt)
    {
        // A pre-selection is used only when it holds exactly one pole; with none or several, the
        // operator is prompted.
        var preselected = CollectPoles(doc, true);
        if (preselected.Count == 1) return preselected[0];
        PromptEntityResult res = doc.Editor.GetEntity(new PromptEntityOptions(prompt));
        if (res.Status != PromptStatus.OK) return null;
        using Transaction tr = doc.Database.TransactionManager.StartTransaction();
        // Picking a pole's label resolves to its pole through Labels.PoleOf; otherwise the picked
        // entity itself is read as a pole.
        ObjectId lbl = Labels.PoleOf(tr, res.ObjectId);
        PoleRecord pole = Drawing.ReadPole(tr, lbl.IsNull ? res.ObjectId : lbl);
        tr.Commit();
        if (pole == null) Report(StringTable.GetString2615());
        return pole;
    }

    // The polyline this pole belongs to. Prefer the recorded pointer;
    // otherwise recover it by position (a pole drawn on or near its route).
    private static ObjectId FindRouteForPole(Database db, Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        var routes = Drawing.AllRoutes(db, tr);
        ObjectId id = pole.RouteId;
        // The recorded route is kept only if it is still among the drawing's routes; otherwise the
        // search below runs.
        if (!id.IsNull && routes.Contains(pole.RouteId)) return pole.RouteId;
        foreach (ObjectId rid in routes)
        {
            var pl = (Polyline)tr.GetObject(rid, OpenMode.ForRead);
            // The pole is lifted to the polyline's elevation so the closest-point distance
            // measures only the offset in plan.
            Point3d p3 = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
            // The first route within 0.2 m wins; for example, at 0.001 m per unit, 150 units gives
            // 0.15 m and is accepted.
            if (pl.GetClosestPointTo(p3, false).DistanceTo(p3) * s.MetersPerUnit.GetValueOrDefault(1d) <= 0.2) { id = rid; return id; }
        }
        return ObjectId.Null;
    }

    /// <summary>
    /// Registered without UsePickSet; ErrorLog.Run wraps RestyleAndReport with a table string.
    /// </summary>
    [CommandMethod("NZ_OFORMLENIE")]
    public void Restyle() => ErrorLog.Run(StringTable.GetString2616(), RestyleAndReport);
}
