/*
 * Implements a command that re-places the poles lying strictly between two picked poles on one
 * route, and the span-mode dialog that runs before placement. EvenSpansCore picks the two poles
 * and works out which poles stay. It then calls RunPlacementDialog, which builds the window model
 * through BuildSetup and DescribeSlack and shows it with a live preview driven by a
 * PlacementApplier. The chosen mode is written into the same in-memory ProjectSettings object that
 * EvenSpansCore then passes to Drawing.PlacePoles. The dialog also fills the sets of spared poles
 * and routes that placement uses.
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
using Ixdavel.Core.Placement;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Ixdavel.Core.Reference;
using PlacementWindow = Ixdavel.Acad.Ui.PlacementWindow;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Builds the window model with the span modes for the route.
    /// </summary>
    /// <returns>Window model; null if the route or its span limit can't be read.</returns>
    internal static PlacementWindow.Setup? BuildSetup(Database db, Transaction tr, ProjectSettings s, ObjectId routeId, string what)
    {
        var r = Drawing.ReadRoute(tr, routeId, s);
        if (r is null) return null;

        // Without a span limit for the route's own section there is no base step to offer, so no
        // window model is built.
        if (Drawing.MaxSpanFor(r, s) is not { } our) return null;

        // A route with more than one circuit is "branchy". Its reserve limits are then computed
        // for the whole route rather than for a bare section, and its wire row lists each
        // circuit's section.
        var branchy = r.Circuits.Count > 1;
        // Reserve candidates come only from single-circuit span tables: every section found in
        // their rows, without duplicates, sorted ascending.
        var reserves = App.Reference.SpanTables
            .Where(HasSingleCircuit)
            .SelectMany(t => t.Rows)
            .SelectMany(row => row.Sections).Distinct().OrderBy(x => x).ToList();

        // The route row adds the polyline length converted to meters. With no MetersPerUnit set,
        // drawing units count as meters (factor 1).
        var w = new PlacementWindow.Setup
        {
            What = what,
            Section = r.Section,
            MaxM = our.SpanM,
            MaxSource = our.Source,
            ManualM = s.ManualStepM,
            Route = (r.LineName.Length > 0 ? StringTable.RouteLinePrefix() + r.LineName : StringTable.RouteUnnamed())
                    + StringTable.GetString223() + App.Num(((Polyline)tr.GetObject(routeId, OpenMode.ForRead)).Length * (s.MetersPerUnit ?? 1), StringTable.LengthFormat()) + StringTable.UnitSuffix(),
            Wire = branchy
                ? CircuitRules.SectionsText(Drawing.CircuitSections(r, r.Section))
                : $"{StringTable.WireSectionPrefix()}{r.Section}",
            Conditions = $"{StringTable.WindPrefix()}{s.Wind}{StringTable.IcePrefix()}{s.Ice}{StringTable.GetString223()}{(s.BuiltUp == true ? StringTable.BuiltUpText() : StringTable.OpenAreaText())}{StringTable.ConditionsSuffix()}",
        };
        var opts = w.Options;
        opts.Add(new PlacementWindow.Option { Title = $"{StringTable.OwnSectionOptionPrefix()}{r.Section}{StringTable.SectionSpanSeparator()}{App.Num(our.SpanM, StringTable.SpanFormat())}{StringTable.OwnSectionOptionSuffix()}", StepM = our.SpanM });
        // Only sections larger than the route's own are offered as reserves. For example, with
        // reserves 35, 50, 70 and 95 and a route section of 50, only 70 and 95 are tried, and
        // ReserveSteps is 1 for 70 and 0 for 95.
        foreach (var sec in reserves.Where(b => b > r.Section))
        {
            var rs = branchy ? Drawing.MaxSpanForRoute(r, sec, s) : Drawing.MaxSpanForSection(sec, s);
            // A reserve option is dropped if its span is unknown or longer than the own-section
            // span. The 1e-9 tolerance keeps an exactly equal span from being dropped by rounding.
            if (rs is null || rs.SpanM > our.SpanM + 1e-9) continue;
            opts.Add(new PlacementWindow.Option
            {
                Title = $"{StringTable.ReserveSectionOptionPrefix()}{sec}{StringTable.SectionSpanSeparator()}{App.Num(rs.SpanM, StringTable.SpanFormat())}{StringTable.UnitSuffix()}",
                StepM = rs.SpanM, ReserveSection = sec,
                ReserveSteps = reserves.Count(x => x > sec),
            });
        }
        // The manual option is always added last, so index Count - 1 identifies it below.
        opts.Add(new PlacementWindow.Option { Title = StringTable.ManualOptionTitle(), Manual = true });
        // If no option matches the saved StepSection, FindIndex returns -1 and Math.Max falls back
        // to 0, the own-section option.
        w.Current = s.ManualStep ? opts.Count - 1 : Math.Max(0, opts.FindIndex(o => o.Manual == s.ManualStep && o.ReserveSection == s.StepSection));

        var own = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s);
        if (own.Count > 0)
        {
            var spans = Drawing.Spans(db, tr, routeId, s);
            // Counts existing poles whose place is locked. These are reported as conflicts in the
            // "before" row.
            var conflicts = own.Count(IsPlaceLocked);
            w.Before = $"{StringTable.ExistingPolesPrefix()}{own.Count}" + (spans.Count > 0
                ? StringTable.LongestSpanPrefix() + App.Num(spans.Max(x => x.LengthM), StringTable.LengthFormat()) + StringTable.UnitSuffix()
                : StringTable.GetString30())
                + (conflicts > 0 ? $"{StringTable.ConflictsPrefix()}{conflicts}{StringTable.ConflictsSuffix()}" : StringTable.GetString30()) + StringTable.GetString203();
        }
        // The slack row is computed by its own method, so the same text and flag can be produced
        // wherever a route is available.
        w.Slack = DescribeSlack(tr, routeId, s, out var slackTooLong);
        w.SlackTooLong = slackTooLong;
        return w;
    }

    /// <summary>
    /// Describes the slack between the structure and the line end and whether it exceeds its limit.
    /// </summary>
    /// <returns>Slack row.</returns>
    internal static string DescribeSlack(Transaction tr, ObjectId routeId, ProjectSettings s, out bool tooLong)
    {
        tooLong = false;
        // No slack is described unless the route is marked SlackStart and is a polyline with at
        // least two vertices. The slack is taken to be its first segment.
        if (Drawing.ReadRoute(tr, routeId, s) is not { SlackStart: true }
            || tr.GetObject(routeId, OpenMode.ForRead) is not Polyline poly || poly.NumberOfVertices < 2)
        {
            return StringTable.GetString30();
        }

        var slackN = poly.GetPoint3dAt(0).DistanceTo(poly.GetPoint3dAt(1));
        var slackM = slackN * (s.MetersPerUnit ?? 1);
        // The 0.005 m tolerance keeps values that round to the limit from being flagged. With a
        // limit of 40, a slack of 40.003 m passes, but 40.01 m is too long.
        tooLong = slackM > s.SlackMaxM + 0.005;
        return $"{StringTable.SlackPrefix()}{App.Num(slackM, StringTable.LengthFormat())}{StringTable.SlackLimitPrefix()}{App.Num(s.SlackMaxM, StringTable.SpanFormat())}{StringTable.SlackLimitSuffix()}" +
               $"{StringTable.SlackStatusPrefix()}{(tooLong ? StringTable.SlackTooLongText() : StringTable.GetString30())}";
    }

    /// <summary>
    /// Writes the chosen mode into the settings.
    /// </summary>
    private static void ApplySelection(ProjectSettings s, PlacementWindow.Option o, double manualM)
    {
        s.ManualStep = o.Manual;
        s.StepSection = o.ReserveSection;
        // The manual step length is overwritten only when the manual mode is chosen. Choosing
        // another mode keeps the previous manual value in the settings.
        if (o.Manual) s.ManualStepM = manualM;
    }

    /// <summary>
    /// Lets the designer choose the span mode: whether to account for reserve lines.
    /// </summary>
    /// <returns>true if the chosen mode needs replacing the poles,
    /// false if all that's left is to close the window.</returns>
    private static bool RunPlacementDialog(Document doc, ProjectSettings s, ObjectId routeId, int first,
        HashSet<ObjectId> keepAlso, string what, HashSet<ObjectId>? moveAlso = null, HashSet<ObjectId>? keepExtra = null)
    {
        var applier = new PlacementApplier
        {
            keepAlso = keepAlso,
            Settings = s,
            routeId = routeId,
            first = first,
            doc = doc,
        };
        // In the console no dialog is shown, and true makes the caller place poles with the
        // settings as they are.
        if (App.IsConsole) return true;
        applier.TargetDatabase = doc.Database;
        applier.MetersPerUnit = s.MetersPerUnit ?? 1;
        applier.stayIds = new Dictionary<string, (ObjectId Id, bool Locked)>();

        using (var tr = applier.TargetDatabase.TransactionManager.StartTransaction())
        {
            applier.setup = BuildSetup(applier.TargetDatabase, tr, s, routeId, what);
            if (applier.setup is not null)
            {
                // Poles the caller already keeps are excluded from the stay candidates. Each
                // remaining candidate is remembered by its handle string, so the window's entries
                // can be mapped back to ObjectIds and the locked flag.
                foreach (var (p, reason, locked) in Drawing.StayCandidates(applier.TargetDatabase, tr, routeId, s).Where(applier.IsNotKept))
                {
                    var key = p.Id.Handle.ToString();
                    applier.stayIds[key] = (p.Id, locked);
                    applier.setup.Stays.Add(new PlacementWindow.Stay
                    {
                        Key = key, Number = p.Number, Reason = reason, Move = locked
                    });
                }
            }
            tr.Commit();
        }
        // If the window model could not be built, placement still goes ahead without a dialog.
        if (applier.setup is null) return true;

        applier.temps = new List<ObjectId>();
        // The window calls PlaceRoute to preview a mode. The temporary objects it draws are
        // tracked in temps.
        applier.setup.Evaluate = applier.PlaceRoute;

        var window = new PlacementWindow(applier.setup);
        bool ok;
        // The finally block erases the preview objects and redraws even if the modal window
        // throws, so no previews stay in the drawing.
        try { ok = Modal.Show(window).GetValueOrDefault(); }
        finally
        {
            applier.EraseTemps();
            doc.Editor.UpdateScreen();
        }

        if (window.OpenSettings)
        {
            SendCommand(StringTable.PlacementSettingsCommand());
            return false;
        }

        // After the slack is removed and the topology is resynced, the dialog is reopened
        // recursively with the same arguments, so the model is rebuilt from the changed geometry.
        // A failure during removal is reported and ends the command.
        if (window.RemoveSlack)
        {
            string got;
            try
            {
                using (var tr = applier.TargetDatabase.TransactionManager.StartTransaction())
                {
                    got = Slack.Remove(applier.TargetDatabase, tr, routeId, s);
                    tr.Commit();
                }
                Topology.SyncAll(applier.TargetDatabase, s, Confirm, Report, _ => { });
            }
            catch (InvalidOperationException e) { Report(e.Message); return false; }
            App.Message(StringTable.SlackRemovedPrefix() + got.Replace(StringTable.GetString63(), StringTable.GetString53()));
            return RunPlacementDialog(doc, s, routeId, first, keepAlso, what, moveAlso, keepExtra);
        }

        // A cancelled window, or one closed without a chosen option, stops the caller's placement.
        if (!ok || window.Chosen is null) return false;
        ApplySelection(s, window.Chosen, window.ManualM);

        // The poles kept through the window are handed back to the caller's optional sets, which
        // EvenSpansCore passes on to PlacePoles.
        moveAlso?.UnionWith(applier.CollectKeptIds());
        keepExtra?.UnionWith(applier.CollectAllKeptIds());

        // Settings are reloaded from the database before saving. Only the chosen mode is stored,
        // not any other in-memory changes made to s.
        if (window.Remember)
        {
            var ps = ProjectSettings.Load(applier.TargetDatabase);
            ApplySelection(ps, window.Chosen, window.ManualM);
            ps.Save(applier.TargetDatabase);
        }
        return true;
    }

    [CommandMethod("NZ_VYROVNYAT", CommandFlags.Modal)]
    public void EvenSpans() => ErrorLog.Run(StringTable.EvenSpansTitle(), EvenSpansCore);

    private void EvenSpansCore()
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;

        // Poles already selected before the command count toward the pair. The implied selection
        // is then cleared so it does not linger.
        var picked = CollectPoles(doc, true);
        doc.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
        // The user is prompted until two distinct poles are picked, and picking the same pole
        // twice is ignored. Cancelling a prompt ends the command.
        while (picked.Count < 2)
        {
            var p = PickPole(doc, picked.Count == 0 ? StringTable.PickFirstPolePrompt() : StringTable.PickSecondPolePrompt());
            if (p is null) return;
            if (picked.All(o => o.Id != p.Id)) picked.Add(p);
        }
        if (picked.Count > 2) { Report(StringTable.TooManyPolesPicked()); return; }
        var a = picked[0];
        var b = picked[1];
        // Both poles must lie on the same, non-null route, because spans are evened along a single
        // route.
        if (a.RouteId.IsNull || a.RouteId != b.RouteId) { Report(StringTable.PolesOnDifferentRoutes()); return; }
        var routeId = a.RouteId;

        HashSet<ObjectId> kept;
        int firstStep;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var own = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s);
            var alongA = own.First(o => o.Item1.Id == a.Id).Item2;
            var alongB = own.First(o => o.Item1.Id == b.Id).Item2;
            var lo = Math.Min(alongA, alongB);
            var hi = Math.Max(alongA, alongB);
            // Poles at or beyond either picked pole, within 1e-6, are kept, so only interior poles
            // are re-placed. For example, with poles at 0, 50, 100, 150 and 200 and picks at 50
            // and 150, only the pole at 100 is free to move.
            kept = new HashSet<ObjectId>(own.Where(o => o.Item2 <= lo + 1e-6 || o.Item2 >= hi - 1e-6)
                .Select(o => o.Item1.Id));
            // Numbering restarts from the number of the first pole in the list when it parses as
            // an integer, and from 1 otherwise.
            firstStep = own.Count > 0 && int.TryParse(own[0].Item1.Number, out var so) ? so : 1;
            tr.Commit();
        }

        // These sets are filled by the dialog. sparedPoles starts with the kept poles and gains
        // the ones chosen in the window.
        var sparedRoutes = new HashSet<ObjectId>();
        var sparedPoles = new HashSet<ObjectId>(kept);
        if (!RunPlacementDialog(doc, s, routeId, firstStep, kept, StringTable.EvenSpansScopePrefix() + a.Number + StringTable.PoleRangeSeparator() + b.Number,
                sparedRoutes, sparedPoles)) return;

        try
        {
            using var tr = db.TransactionManager.StartTransaction();
            var starting = new List<string>();
            var adjusted = new List<string>();
            // Placement, label sync and commit share one transaction. If PlacePoles or Labels.Sync
            // throws, the transaction is disposed uncommitted and the drawing is left unchanged.
            var result = Drawing.PlacePoles(db, tr, routeId, s, true, firstStep, out SpanLookup _, out string source, false, sparedPoles,
                starting, new List<string>(), adjusted, sparedRoutes);
            Labels.Sync(db, tr, s);
            tr.Commit();
            // Only the adjusted-pole notes that pass IsPrefixedText are listed in the report.
            var shown = adjusted.Where(DelegateCache.Instance.IsPrefixedText).ToList();
            Report($"{StringTable.EvenSpansDonePrefix()}{source}{StringTable.EvenSpansRangePrefix()}{a.Number}{StringTable.PoleRangeSeparator()}{b.Number}{StringTable.PlacedCountPrefix()}{result.Poles.Count}{StringTable.GetString203()}"
                   + (starting.Count > 0
                       ? StringTable.StartingNotesPrefix() + String.Join(StringTable.ListSeparator(), starting) + StringTable.GetString203()
                       : StringTable.GetString30())
                   + (shown.Count > 0
                       ? StringTable.GetString63() + String.Join(StringTable.GetString63(), shown)
                       : StringTable.GetString30())
                   + StringTable.EvenSpansDoneSuffix());
        }
        catch (InvalidOperationException e)
        {
            // Placement errors raised as InvalidOperationException are shown to the user instead
            // of escaping the command.
            Report(e.Message);
        }
    }


    /// <summary>A span table for single-circuit lines.</summary>
    private static bool HasSingleCircuit(SpanTable t) => t.Circuits == 1;

    /// <summary>A pole on the route whose place is locked.</summary>
    private static bool IsPlaceLocked((PoleRecord Po, double Dist) p) => p.Po.PlaceLocked;
}
