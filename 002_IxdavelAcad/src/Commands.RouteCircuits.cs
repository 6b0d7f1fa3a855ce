/*
 * Implements the interactive AutoCAD commands for a route's circuits. It adds a missing cable
 * branch from a feeder TP to a pole for one circuit, picks a route, names a circuit's line,
 * changes the cable section of one or all circuits of a multi-circuit route, and builds rows for
 * the split window. Most methods read the drawing in a short transaction and close it before
 * prompting the user. They then write in a fresh transaction, resync topology with
 * Topology.SyncAll and show the result through Report. An InvalidOperationException raised during
 * a write is shown to the user instead of being passed up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using StringTable = App.Text.StringTable;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using static Ixdavel.Acad.App;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Прокладка недостающего кабельного отхода цепи от фидерной ТП до опоры линии.
    /// </summary>
    private void AssignRouteSection(Document doc, ProjectSettings settings, ObjectId routeId, string lineName)
    {
        // The filter holds the requested line name and serves two roles: it matches the route's
        // circuit by name, and it supplies the name for every prompt and message below.
        CircuitNameFilter nameFilter = new CircuitNameFilter();
        nameFilter.name = lineName;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        TpRecord tp;
        PoleTarget target = null;
        int circuitNumber = 0;
        FeederData feeder = null;
        int existingLines;
        List<(string, int)> options;
        int? choice;
        List<List<Point3d>> routes;
        List<ObjectId> routeIds;
        string report;
        string jointing;
        PoleEndFinder poleFinder = new PoleEndFinder();
        // The read transaction is kept on poleFinder because the GetPoleAtEnd calls below run
        // inside it.
        poleFinder.ActiveTransaction = db.TransactionManager.StartTransaction();
        try
        {
            RouteInfo route = Drawing.ReadRoute(poleFinder.ActiveTransaction, routeId, settings);
            Dictionary<int, KlLineRecord> exits;
            PoleRecord pole;
            ObjectId sourceId = route.SourceId;
            // A TP is looked up only when the route has no source object. For a route that already
            // has a source, tp stays null and the method returns silently at the check after the
            // read.
            tp = sourceId.IsNull ? FeedChecks.FeederTp(db, poleFinder.ActiveTransaction, route, settings) : null;
            exits = (tp == null) ? new Dictionary<int, KlLineRecord>() : FeedChecks.ExitCables(db, poleFinder.ActiveTransaction, route);
            // If no circuit matches the name, the number becomes 0. The condition below then also
            // rules out circuit 1, so only circuit 2 or higher gets a branch. Example: circuits 1
            // and 2, the name matches 2, and exits holds only key 1, so the branch is planned.
            circuitNumber = route.Circuits.FirstOrDefault(nameFilter.MatchesCircuitName)?.Number ?? 0;
            if (tp != null && circuitNumber > 1 && !exits.ContainsKey(circuitNumber))
            {
                // The target is the first existing exit cable whose far end reaches a present
                // pole. The new branch is led to that same pole.
                pole = exits.Values.Select(poleFinder.GetPoleAtEnd).FirstOrDefault(DelegateCache.Instance.IsPolePresent);
                if (pole != null)
                {
                    target = new PoleTarget
                    {
                        Pole = pole,
                        RouteId = routeId,
                        At = pole.Position
                    };
                    // Feeder data for this circuit is read now, inside the read transaction, and
                    // passed later to BuildPlacementReport.
                    feeder = FeedChecks.ReadFeeder(poleFinder.ActiveTransaction, routeId, circuitNumber);
                }
            }
            poleFinder.ActiveTransaction.Commit();
        }
        finally
        {
            // Because the transaction is not in a using block, it must be disposed here whether or
            // not the read threw.
            if (poleFinder.ActiveTransaction != null)
            {
                ((IDisposable)poleFinder.ActiveTransaction).Dispose();
            }
        }
        // Without a feeder TP or a reachable pole there is nothing to route, so the method ends
        // without a message.
        if (tp == null || target == null)
        {
            return;
        }
        using (OpenCloseTransaction octr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // The number of lines already leaving the TP decides whether the "use existing line"
            // option is offered.
            existingLines = GetTpLines(db, octr, tp.Id).Count;
        }
        options = new List<(string, int)>();
        // The option values are 1 for drawing a new route from the TP to the pole, 2 for picking
        // an existing polyline (offered only when the TP already has lines), and 0 for cancel.
        options.Add((StringTable.BranchFromTpPrefix() + tp.Name + StringTable.ToPoleSeparator() + target.Pole.Number + StringTable.BranchFromTpSuffix(), 1));
        if (existingLines > 0)
        {
            options.Add((StringTable.ExistingLinePrefix() + tp.Name + StringTable.ExistingLineCountMiddle() + existingLines + StringTable.ExistingLineCountSuffix(), 2));
        }
        options.Add((StringTable.CancelOption(), 0));
        if (!IsConsole)
        {
            string title = StringTable.BranchTitlePrefix() + nameFilter.name;
            string message = StringTable.BranchMessageStart() + tp.Name + StringTable.BranchMessageLine() + nameFilter.name + StringTable.BranchMessageFeeder() + tp.Name + StringTable.ToPoleSeparator() + target.Pole.Number + StringTable.BranchMessageEnd();
            // When the TP has no lines yet, a note saying so is appended to the message.
            choice = ChooseOption(title, message + ((existingLines == 0) ? (StringTable.NoLinesNotePrefix() + tp.Name + StringTable.NoLinesNoteSuffix()) : StringTable.GetString30()), StringTable.BranchTitlePrefix() + nameFilter.name, options, null);
        }
        else
        {
            // In console mode no dialog is shown and a new route is always drawn.
            choice = 1;
        }
        // Closing the dialog (null) and choosing cancel (0) are both reported as a cancelled line.
        if (!choice.HasValue || choice.GetValueOrDefault() == 0)
        {
            Report(StringTable.LineWord() + nameFilter.name + StringTable.CancelledSuffix());
            return;
        }
        // routes and routeIds are parallel lists with one entry each. A picked polyline gives an
        // empty point list with a real id. A drawn route gives its points with ObjectId.Null.
        routes = new List<List<Point3d>>();
        routeIds = new List<ObjectId>();
        if (choice.GetValueOrDefault() == 2)
        {
            PromptEntityOptions entityOptions = new PromptEntityOptions(StringTable.PickPolylinePrefix() + nameFilter.name + StringTable.TpSeparator() + tp.Name + StringTable.ColonSeparator());
            entityOptions.SetRejectMessage(StringTable.RejectPolylineMessage());
            // The true flag also accepts classes derived from Polyline.
            entityOptions.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult entityResult = ed.GetEntity(entityOptions);
            if (entityResult.Status != PromptStatus.OK)
            {
                return;
            }
            routeIds.Add(entityResult.ObjectId);
            routes.Add(new List<Point3d>());
        }
        else
        {
            string firstPrompt = StringTable.DrawRoutePrefix() + nameFilter.name + StringTable.TpSeparator() + tp.Name + StringTable.RouteFromTpToPole() + target.Pole.Number + StringTable.RouteToPoleHint() + target.Pole.Number + StringTable.ColonSeparator();
            string nextPrompt = StringTable.DrawRoutePrefix() + nameFilter.name + StringTable.RouteNextPointToPole() + target.Pole.Number + StringTable.ColonSeparator();
            // Point collection starts at the TP position. A null result means the user aborted
            // drawing.
            List<Point3d> points = CollectRoutePoints(ed, settings, tp.Position, firstPrompt, null, nextPrompt, StringTable.RouteKeywordPrefix() + nameFilter.name, 6, null, null);
            if (points == null)
            {
                return;
            }
            // The pole position is appended as the last point, so a drawn route always ends
            // exactly at the target pole.
            points.Add(target.At);
            routes.Add(points);
            routeIds.Add(ObjectId.Null);
        }
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The circuit and feeder are wrapped in one-element lists so that they line up
                // index by index with routes and routeIds.
                report = BuildPlacementReport(db, tr, settings, tp, target, routes, new List<(string, int)>
                    {
                        (nameFilter.name, circuitNumber)
                    }, routeIds, new List<FeederData> { feeder });
                tr.Commit();
            }
        }
        catch (InvalidOperationException ex)
        {
            // If placement fails, the transaction is disposed uncommitted and rolled back. The
            // method then stops before jointing and sync.
            Report(ex.Message);
            return;
        }
        // Jointing is planned only after the placement has been committed, between the TP and the
        // target pole.
        jointing = PlanJointing(db, settings, tp.Id, target.Pole.Id);
        if (jointing != null && jointing.Length > 0)
        {
            report = report + StringTable.GetString63() + jointing;
        }
        // Topology is resynced before the layers, and the final report includes any jointing text.
        Topology.SyncAll(db, settings, Confirm, Report, App.Message);
        SyncDrawingLayers(db, settings);
        Report(report + StringTable.ReportEnd());
    }

    /// <summary>
    /// Выбор линии: из выделения или из списка линий, питаемых от ТП.
    /// </summary>
    private static ObjectId PickRouteEntity(Document doc, ProjectSettings settings, bool onlyMulti = false, string action = "\u0443\u0431\u0440\u0430\u0442\u044c")
    {
        // pickState carries onlyMulti so that PassesFilter can filter the fed routes by it.
        PickState pickState = new PickState();
        pickState.onlyMulti = onlyMulti;
        Database db = doc.Database;
        List<(ObjectId, string)> items = new List<(ObjectId, string)>();
        int? chosen;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // An existing pickfirst selection wins: the first selected object that reads as a
            // route is returned at once, and the list is never built.
            PromptSelectionResult implied = doc.Editor.SelectImplied();
            if (implied.Status == PromptStatus.OK)
            {
                foreach (ObjectId id in implied.Value.GetObjectIds())
                {
                    if (Drawing.ReadRoute(tr, id, settings) != null)
                    {
                        return id;
                    }
                }
            }
            // Without a usable selection, candidates are every route fed from every TP that passes
            // the filter.
            foreach (TpRecord tp in FeedChecks.All(db, tr))
            {
                foreach (RouteInfo route in FeedChecks.FedRoutes(db, tr, tp.Id, settings).Where(pickState.PassesFilter))
                {
                    string kindWord = route.Circuits.Count > 1 ? StringTable.MultiCircuitRouteWord() : StringTable.RouteWord();
                    kindWord += StringTable.GetString53();
                    // The label uses the route's stored line names when present; otherwise it uses
                    // a title computed from the drawing.
                    string label = kindWord + ((route.LineNames.Length > 0) ? route.LineNames : Drawing.LineTitle(db, tr, route.Id, settings, out _, 0)) + StringTable.TpSeparator() + tp.Name;
                    // Routes without a source object get an extra mark in their label.
                    label += (route.SourceId.IsNull ? StringTable.NoSourceMark() : StringTable.GetString30());
                    label += StringTable.LengthPrefix() + App.Num(route.LengthM, StringTable.LengthFormat()) + StringTable.MetersSuffix();
                    items.Add((route.Id, label));
                }
            }
            tr.Commit();
        }
        // In multi-circuit-only mode, an empty list gives a message that depends on whether the
        // action is removal.
        if (items.Count == 0 & pickState.onlyMulti)
        {
            Report((action == StringTable.RemoveActionWord()) ? StringTable.NoMultiCircuitToRemove() : StringTable.NoMultiCircuitRoutes());
            return ObjectId.Null;
        }
        if (items.Count == 0)
        {
            // With no routes at all, the user is offered an editor command instead of a list.
            SendCommandToEditor(StringTable.NoRoutesTitle(), StringTable.NoRoutesMessage(), StringTable.NoRoutesCommand());
            return ObjectId.Null;
        }
        if (items.Count == 1)
        {
            // A single candidate is returned without asking.
            return items[0].Item1;
        }
        // The value returned by ChooseOption is used directly as an index into items, so the
        // option values must be list positions.
        chosen = pickState.onlyMulti
            ? ChooseOption((action == StringTable.RemoveActionWord()) ? StringTable.PickRemoveTitle() : StringTable.PickMultiTitle(), (action == StringTable.RemoveActionWord()) ? StringTable.PickRemoveMessage() : StringTable.PickMultiMessage(), StringTable.MultiRouteWord(), items.Select(DelegateCache.Instance.PairWithIndex).ToList(), null)
            : ChooseOption(StringTable.PickRouteTitle(), StringTable.PickRouteMessage(), StringTable.RouteWord(), items.Select(DelegateCache.Instance.LineNameWithIndex).ToList(), null);
        if (chosen.HasValue)
        {
            return items[chosen.Value].Item1;
        }
        return ObjectId.Null;
    }

    /// <summary>
    /// Имя линии цепи: фидерная линия, имя цепи или номер цепи.
    /// </summary>
    internal static string LineLabel(Database db, Transaction tr, RouteInfo route, int circuit, ProjectSettings settings)
    {
        // The order of preference is the feeder line's name, then the circuit's own line name,
        // then a fallback prefix plus the number. Example: circuit 3 with neither name gives
        // prefix + "3".
        string feederLineName = FeedChecks.FeederLineOf(db, tr, route.Id, circuit, settings)?.Name;
        if (feederLineName != null && feederLineName.Length > 0)
        {
            return feederLineName;
        }
        string circuitLineName = route.Line(circuit).Circuit.LineName;
        if (circuitLineName != null && circuitLineName.Length > 0)
        {
            return circuitLineName;
        }
        return StringTable.CircuitFallbackPrefix() + circuit;
    }

    /// <summary>
    /// Выбор цепи многоцепной линии и смена её сечения.
    /// </summary>
    private static bool TrySplitCircuits(Database db, ProjectSettings settings, ObjectId routeId)
    {
        // namer carries the database, settings and route id. Later it also holds the read route,
        // the circuit names and the chosen circuit, and its methods act as selectors in the LINQ
        // calls.
        CircuitNamer namer = new CircuitNamer();
        namer.ActiveDb = db;
        namer.Project = settings;
        namer.routeId = routeId;
        List<(string, int)> options;
        RouteCircuit current;
        List<(string, int)> sections;
        int section;
        CircuitDescriber describer = new CircuitDescriber();
        describer.Context = namer;
        describer.ActiveTransaction = describer.Context.ActiveDb.TransactionManager.StartTransaction();
        try
        {
            describer.Context.route = Drawing.ReadRoute(describer.ActiveTransaction, describer.Context.routeId, describer.Context.Project);
            // Maps each circuit number to its description. Duplicate circuit numbers would make
            // ToDictionary throw.
            describer.Context.names = describer.Context.route.Circuits.ToDictionary(DelegateCache.Instance.RouteNumber, describer.DescribeCircuit);
            describer.ActiveTransaction.Commit();
        }
        finally
        {
            if (describer.ActiveTransaction != null)
            {
                ((IDisposable)describer.ActiveTransaction).Dispose();
            }
        }
        // A route with one circuit is not handled here, so false tells the caller that nothing was
        // done.
        if (namer.route.Circuits.Count <= 1)
        {
            return false;
        }
        options = namer.route.Circuits.Select(namer.MakeNameAndNumber).ToList();
        // An extra option with value 0 stands for all circuits at once.
        options.Add((StringTable.AllCircuitsPrefix() + string.Join(StringTable.GetString223(), namer.route.Circuits.Select(namer.GetCircuitName)) + StringTable.AllCircuitsSuffix(), 0));
        int? answer = ChooseOption(StringTable.SplitCircuitsTitle(), StringTable.SplitCircuitsMessagePrefix() + string.Join(StringTable.GetString223(), namer.route.Circuits.Select(namer.GetCircuitNameFor)) + StringTable.SplitCircuitsMessageSuffix(), StringTable.RouteWord(), options, null);
        if (!answer.HasValue)
        {
            // A cancelled dialog still returns true: the request counts as handled.
            return true;
        }
        namer.circuit = answer.GetValueOrDefault();
        if (namer.circuit == 1)
        {
            // Choosing circuit 1 returns false, leaving that circuit to the caller.
            return false;
        }
        if (namer.circuit == 0)
        {
            // Value 0 hands over to ApplyCircuitSections with the names already read.
            ApplyCircuitSections(namer.ActiveDb, namer.Project, namer.routeId, namer.route, namer.names);
            return true;
        }
        // The chosen circuit's record supplies the current section, shown as the old value.
        current = namer.route.Circuits.First(namer.IsCurrentCircuit);
        sections = NetworkRules.SectionRow(App.Reference).Select(DelegateCache.Instance.NumberedLabel).ToList();
        string title = StringTable.SectionTitlePrefix() + namer.names[namer.circuit];
        // The message lists the other circuits and the span tables so that the user sees the
        // context before choosing a section.
        string message = StringTable.LineWord() + namer.names[namer.circuit]
            + StringTable.OtherCircuitsPrefix() + string.Join(StringTable.GetString223(), namer.route.Circuits.Where(new CircuitFilter3 { circuit = namer.circuit }.IsOtherCircuit).Select(namer.GetName))
            + StringTable.CurrentSectionPrefix() + current.Section
            + StringTable.SpanTablesPrefix() + Drawing.SpanTablesText(namer.route)
            + StringTable.MessageEnd();
        answer = ChooseOption(title, message, StringTable.SectionWord(), sections, namer.BuildCircuitText);
        if (!answer.HasValue)
        {
            return true;
        }
        // The answer is the section value taken from the numbered section row.
        section = answer.GetValueOrDefault();
        try
        {
            string changeText;
            using (Transaction tr = namer.ActiveDb.TransactionManager.StartTransaction())
            {
                // The text returned for the change is appended to the report after the commit.
                changeText = DescribeSectionChange(namer.ActiveDb, tr, namer.routeId, namer.circuit, section, namer.Project);
                tr.Commit();
            }
            Topology.SyncAll(namer.ActiveDb, namer.Project, Confirm, Report, App.Message);
            // The report reads name, old section, arrow, new section, for example 70 to 95.
            Report(namer.names[namer.circuit] + StringTable.ColonSeparator() + current.Section + StringTable.ArrowSeparator() + section + StringTable.SectionChangedSuffix() + changeText);
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
        return true;
    }

    /// <summary>
    /// Одно сечение для всех цепей линии.
    /// </summary>
    private static void ApplyCircuitSections(Database db, ProjectSettings settings, ObjectId routeId, RouteInfo route, Dictionary<int, string> names)
    {
        // formatter holds the names and, once chosen, the section. AddChosenEntry reads that
        // section, so it is set before the write.
        CircuitLabelFormatter formatter = new CircuitLabelFormatter();
        formatter.names = names;
        List<(string, int)> sections = NetworkRules.SectionRow(App.Reference).Select(DelegateCache.Instance.NumberedLabelAlt).ToList();
        string circuitsText = string.Join(StringTable.ListSeparator(), route.Circuits.Select(formatter.FormatCircuitLabel));
        int? answer = ChooseOption(StringTable.AllSectionsTitle(), StringTable.AllSectionsMessagePrefix() + circuitsText + StringTable.AllSectionsMessageSuffix(), StringTable.SectionWord(), sections, null);
        if (!answer.HasValue)
        {
            return;
        }
        formatter.chosen = answer.GetValueOrDefault();
        try
        {
            List<string> changes = new List<string>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Network.Line line = Network.ReadLine(db, tr, routeId, settings);
                if (line.Poles.Count >= 2)
                {
                    // With at least two poles, the section is assigned over indices 0 through
                    // Count-2. Example: 5 poles gives 0..3.
                    Network.AssignSection(db, tr, routeId, 0, line.Poles.Count - 2, formatter.chosen, settings, true);
                }
                else
                {
                    // A line with fewer than two poles has no span range, so the section is
                    // written straight into the polyline data and the widths are reapplied.
                    Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite), formatter.AddChosenEntry);
                    Drawing.ApplyWidths(db, tr, routeId, settings);
                }
                // Circuit 1's old value is the distinct sections of the line. When that list is
                // empty, the route's own section is used instead.
                string oldSections = string.Join(StringTable.SectionsSeparator(), line.Sections.Distinct().Select(DelegateCache.Instance.IntText));
                changes.Add(formatter.names[1] + StringTable.ColonSeparator() + ((oldSections.Length > 0) ? oldSections : route.Section.ToString(CultureInfo.InvariantCulture)) + StringTable.ArrowSeparator() + formatter.chosen);
                // Circuit 1 is handled above, so only circuits numbered above one go through
                // DescribeSectionChange.
                foreach (RouteCircuit circuit in route.Circuits.Where(DelegateCache.Instance.NumberAboveOne))
                {
                    DescribeSectionChange(db, tr, routeId, circuit.Number, formatter.chosen, settings);
                    changes.Add(formatter.names[circuit.Number] + StringTable.ColonSeparator() + circuit.Section + StringTable.ArrowSeparator() + formatter.chosen);
                }
                tr.Commit();
            }
            // Topology is resynced only after the commit, and one report lists every circuit's
            // change.
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
            Report(StringTable.SectionsChangedPrefix() + string.Join(StringTable.ListSeparator(), changes) + StringTable.GetString203());
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Sorts the split items by pole index, then by kind, and turns each into a window row. One
    /// calculator built from NetCalc.Reference, the line inputs and the method name are shared by
    /// every row through calcSettings.
    /// </summary>
    public static List<Ixdavel.Acad.Ui.SplitWindow.Item> SplitRows(IReadOnlyDictionary<int, Ixdavel.Core.Calc.CalcInput> lines, IReadOnlyList<Ixdavel.Core.Calc.SplitItem> items, string method)
    {
        CalcSettings calcSettings = new CalcSettings();
        calcSettings.lines = lines;
        calcSettings.method = method;
        calcSettings.calc = new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference);
        return items
            .OrderBy(DelegateCache.Instance.SplitPoleIndex)
            .ThenBy(DelegateCache.Instance.SplitKindValue)
            .Select(calcSettings.BuildSplitWindowItem)
            .ToList();
    }
}
