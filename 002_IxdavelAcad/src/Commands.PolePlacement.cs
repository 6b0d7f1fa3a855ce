/*
 * Marks picked polylines as project routes, places poles along a route automatically or one at a
 * time with a jig, and checks which end a route starts from. Each command loads the project
 * settings from the drawing, returns early if they are incomplete or the user cancels, and works
 * in short transactions. Labels are synced inside the transaction that changes poles. Topology is
 * synced only after a commit, because it reads the committed data. Results go to the user as one
 * assembled report string.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Marks the selected polylines as project routes: unlocked, not yet owned
    /// lines are styled and moved to the route layer; the rest of the selection is skipped.</summary>
    private void StyleRoutes()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings))
            return;
        // An empty selection ends the command without any report.
        List<ObjectId> pick = SelectObjectIds(ed, StringTable.RoutesPrompt());
        if (pick.Count == 0)
            return;
        int made = 0; int skippedKind = 0; int skippedLocked = 0;
        var createdMarks = new List<string>();
        // One transaction covers the whole selection, so every route styled and every outlet
        // connection is committed together.
        using (Transaction tx = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in pick)
            {
                // Only Made counts toward the summary and triggers the outlet connection. Skipped
                // and any other outcome fall into skippedKind, and Locked gets its own count.
                switch (StyleRoute(db, tx, id, settings))
                {
                    case PlacementOutcome.Made:
                        made++;
                        string tag = ConnectKtpOutlet(db, tx, id, settings);
                        // A null tag means no mark was created for this route, so it is left out
                        // of the later sync and the report.
                        if (tag is not null) createdMarks.Add(tag);
                        break;
                    case PlacementOutcome.Locked: skippedLocked++; break;
                    default: skippedKind++; break;
                }
            }
            tx.Commit();   // before the sync, which reads the committed data
        }
        // Topology is synced only when at least one new mark exists, so a run that created nothing
        // leaves the network untouched.
        if (createdMarks.Count > 0)
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
        string lockedNote = skippedLocked > 0
            ? $"{StringTable.LockedCountPrefix()}{skippedLocked}{StringTable.LockedCountSuffix()}"
            : StringTable.GetString30();
        string text;
        // With nothing made, the report has no section or skip count and only the nothing-made
        // text plus any locked note.
        if (made != 0)
        {
            string skipped = skippedKind > 0
                ? $"{StringTable.SkippedCountPrefix()}{skippedKind}{StringTable.GetString203()}"
                : StringTable.GetString30();
            text = $"{StringTable.MadeCountPrefix()}{made}{StringTable.SectionPrefix()}{settings.Section}{StringTable.GetString203()}"
                + skipped + lockedNote;
        }
        else
        {
            text = StringTable.NothingMadeText() + lockedNote;
        }
        // The separator string is placed both before the list and between its items, so each
        // created mark follows it once.
        Report(text + (createdMarks.Count > 0
            ? StringTable.Text795() + string.Join(StringTable.Text795(), createdMarks)
            : StringTable.GetString30()));
    }

    /// <summary>Turns one polyline into a project route: skipped when it is already owned or
    /// degenerate, refused when its layer is locked.</summary>
    internal static PlacementOutcome StyleRoute(Database db, Transaction tx, ObjectId id, ProjectSettings settings)
    {
        // The direct cast assumes the id refers to a Polyline; any other entity type throws here.
        var line = (Polyline)tx.GetObject(id, OpenMode.ForRead);
        // An owned or degenerate line is reported as Skipped before the layer is checked, so it
        // never counts as Locked even on a locked layer.
        if (NzStore.Kind(tx, line) != null || line.NumberOfVertices < 2)
            return PlacementOutcome.Skipped;
        if (((LayerTableRecord)tx.GetObject(line.LayerId, OpenMode.ForRead)).IsLocked)
            return PlacementOutcome.Locked;
        // The upgrade to write comes only after all refusals, so skipped and locked lines are
        // never opened for write.
        line.UpgradeOpen();
        Drawing.MarkRoute(tx, line, settings.Section.Value, settings.Lighting, ObjectId.Null, 4);
        // The layer is set before the style reset, so the ByLayer colour, linetype and lineweight
        // then come from the route layer.
        line.LayerId = Drawing.EnsureLayer(db, tx, StringTable.RouteLayerName(), 1);
        ResetEntityStyle(db, line);
        // Widths are applied by id after the layer move, so they act on the line as it now stands.
        Drawing.ApplyWidths(db, tx, id, settings);
        return PlacementOutcome.Made;
    }

    /// <summary>Colour, linetype and lineweight follow the layer.</summary>
    internal static void ResetEntityStyle(Database db, Entity entity)
    {
        // Colour index 256 is ByLayer. Each property is written only when it differs, so an entity
        // already following its layer is not modified.
        if (!entity.Color.IsByLayer)
            entity.ColorIndex = 256;
        if (entity.LinetypeId != db.ByLayerLinetype)
            entity.LinetypeId = db.ByLayerLinetype;
        if (entity.LineWeight != LineWeight.ByLayer)
            entity.LineWeight = LineWeight.ByLayer;
    }

    /// <summary>
    /// UsePickSet lets the command see objects the user selected before starting it.
    /// </summary>
    [CommandMethod("NZ_RASSTAVIT", CommandFlags.UsePickSet)]
    public void PlacePoles()
    {
        // The work runs through ErrorLog.Run, which is given the command's error text.
        ErrorLog.Run(StringTable.PlacePolesError(), RunPlacePoles);
    }

    /// <summary>Places the standard poles along the picked route and reports the result.</summary>
    private void RunPlacePoles()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings))
            return;

        // A null id means no route was picked, and the command ends without a report.
        ObjectId routeId = PickRouteId(ed, db, settings);
        if (routeId.IsNull)
            return;

        // The label block is prepared before any transaction opens, since the label sync below
        // relies on it.
        EnsureLabelBlock(db);

        // These two sets start empty and are handed to the dialog, which may fill them. They are
        // then passed to the placement, where the pole set is passed only when it is not empty.
        var badSpanRouteIds = new HashSet<ObjectId>();
        var badSpanPoleIds = new HashSet<ObjectId>();
        using (Transaction tx = db.TransactionManager.StartTransaction())
        {
            var mine = Drawing.OwnPolesOnRoute(db, tx,
                (Polyline)tx.GetObject(routeId, OpenMode.ForRead), settings);
            // The read-only transaction is committed before the modal dialog runs, so no open data
            // is held while the user works in it.
            tx.Commit();
            // The first own pole's number sets the start when it parses as an integer. For
            // example, "7" gives 7, while "A3" or no own poles give 1.
            int startNumber = mine.Count > 0 && int.TryParse(mine[0].Item1.Number, out int parsedStart)
                ? parsedStart : 1;
            if (!RunPlacementDialog(doc, settings, routeId, startNumber, null,
                mine.Count > 0 ? StringTable.OwnPolesQuestion() : StringTable.NoOwnPolesQuestion(),
                badSpanRouteIds, badSpanPoleIds))
                return;
        }

        // This may reverse the route, which is why the own poles and start number are read again
        // in a fresh transaction below.
        if (!ConfirmRouteDirection(doc, settings, routeId))
            return;
        using Transaction tx2 = db.TransactionManager.StartTransaction();
        // Re-read in the saving transaction.
        var line = (Polyline)tx2.GetObject(routeId, OpenMode.ForRead);
        var mine2 = Drawing.OwnPolesOnRoute(db, tx2, line, settings);
        int start = mine2.Count > 0 && int.TryParse(mine2[0].Item1.Number, out int firstNumber)
            ? firstNumber : 1;
        try
        {
            var warnings = new List<string>();
            var warningKeys = new List<string>();
            var badHops = new List<string>();
            // Everything from the placement through the label sync and report reads shares tx2. If
            // anything throws before the commit, disposing tx2 discards all of it.
            PlacementResult result = Drawing.PlacePoles(db, tx2, routeId, settings, true,
                start, out SpanLookup lookup, out string source,
                false,
                badSpanPoleIds.Count > 0 ? badSpanPoleIds : null,
                warnings, warningKeys, badHops, badSpanRouteIds);
            // Labels are synced before the commit so that the new poles and their labels are saved
            // together.
            Labels.Sync(db, tx2, settings);
            // The route is read again after placement so the report shows its circuits and section
            // as they now stand.
            RouteInfo after = Drawing.ReadRoute(tx2, routeId, settings);
            string slack = DescribeSlack(tx2, routeId, settings, out _);
            tx2.Commit();

            var sb = new StringBuilder();
            sb.AppendLine($"{StringTable.SpanSourcePrefix()}{source}{StringTable.SpanSourceSuffix()}");
            sb.AppendLine($"{StringTable.PlacedCountPrefix()}{result.Poles.Count}{StringTable.PlacedCountSuffix()}");
            if (slack.Length > 0)
                sb.AppendLine(slack + StringTable.SlackSuffix());
            foreach (string w in badHops)
                sb.AppendLine(w);
            if (warnings.Count > 0)
                sb.AppendLine($"{StringTable.WarningsPrefix()}{string.Join(StringTable.WarningsSeparator(), warnings)}{StringTable.WarningsSuffix()}");
            if (warningKeys.Count > 0)
                sb.AppendLine(StringTable.KeysPrefix() + string.Join(StringTable.GetString63(), warningKeys.Select(DelegateCache.Instance.PrefixVc)) + StringTable.KeysSuffix());
            // Several circuits give a report with line names, sections and the span source. A
            // single circuit gives only the span and a fixed note.
            if (after.Circuits.Count > 1)
            {
                sb.AppendLine($"{StringTable.CircuitsPrefix()}{after.LineNames}{StringTable.SectionsPrefix()}" +
                    $"{CircuitRules.SectionsText(Drawing.CircuitSections(after, after.Section))}{StringTable.SpanPrefix()}" +
                    $"{App.Num(lookup.SpanM, StringTable.SpanFormat())}{StringTable.SpanSourceSeparator()}{lookup.Source}{StringTable.GetString203()}");
                sb.AppendLine($"{StringTable.CircuitPolesPrefix()}{Ui.CircuitTexts.PolesText(after.Circuits.Count)}{StringTable.GetString203()}");
            }
            else
            {
                sb.AppendLine($"{StringTable.SingleSpanPrefix()}{App.Num(lookup.SpanM, StringTable.SpanFormat())}" +
                    $"{StringTable.SingleSourceSeparator()}{lookup.Source}{StringTable.GetString203()}");
                sb.AppendLine(StringTable.SingleCircuitNote());
            }
            // Poles are grouped by mark, and each group contributes one entry to the pole-kinds
            // line.
            sb.AppendLine(StringTable.PoleKindsPrefix() + string.Join(StringTable.GetString223(),
                result.Poles.GroupBy(DelegateCache.Instance.PoleMark).Select(DelegateCache.Instance.GetGroupKey)));
            foreach (string w in result.Warnings.Concat(result.Poles.SelectMany(DelegateCache.Instance.PoleWarningLines)))
                sb.AppendLine(StringTable.WarningPrefix() + w);
            Report(sb.ToString().TrimEnd());
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    [CommandMethod("NZ_OPORA")]
    public void PlacePoleManually()
    {
        ErrorLog.Run(StringTable.PlacePoleError(), RunPlacePoleManually);
    }

    /// <summary>Places chosen supports one by one with the jig until the user stops: on a
    /// route, on a service line, or standalone.</summary>
    private void RunPlacePoleManually()
    {
        // The context holds the sorted support list, because the caption callback passed to
        // ChooseOption reads from it.
        var context = new PlacementContext2();
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings))
            return;
        EnsureLabelBlock(db);
        // The supports are sorted by circuits, then by sheet, and the option labels use the same
        // order. That is why the picked index maps straight back into context.supports.
        context.supports = App.Reference.Supports.Values.OrderBy(DelegateCache.Instance.SupportCircuits).ThenBy(DelegateCache.Instance.SupportSheet).ToList();
        var options = context.supports.Select(DelegateCache.Instance.SupportLabel).ToList();
        int? picked = ChooseOption(
            StringTable.ChooseSupportTitle(),
            StringTable.ChooseSupportHeader(),
            StringTable.ChooseSupportPrompt(),
            options,
            context.BuildSupportCaption);
        if (picked == null)
            return;
        SupportInfo support = context.supports[picked.Value];

        int placedCount = 0;
        int onRouteCount = 0;
        // Each pass places one pole, and the loop ends only when the drag is not OK, for example
        // on cancel.
        while (true)
        {
            // The snap views are rebuilt every pass, so a pole placed in the previous pass already
            // shows as a station on its route.
            var views = new List<PlacePoleJig.RouteView>();
            var serviceRouteIds = new Dictionary<ObjectId, ObjectId>();
            PlacePoleJig jig;
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                // When metres per unit is unset, a factor of 1.0 is used for converting vertices
                // to metres.
                double mpu = settings.MetersPerUnit ?? 1.0;
                foreach (ObjectId rid in Drawing.AllRoutes(db, tx))
                {
                    var pl = (Polyline)tx.GetObject(rid, OpenMode.ForRead);
                    if (pl.HasBulges || pl.NumberOfVertices < 2)
                        continue;   // the jig needs plain straight-segment polylines
                    var info = Drawing.ReadRoute(tx, rid, settings);
                    views.Add(new PlacePoleJig.RouteView
                    {
                        Id = rid, Vertices = Drawing.VerticesM(pl, mpu), Elevation = pl.Elevation,
                        MaxSpanM = Drawing.MaxSpanFor(info, settings)?.SpanM,
                        PoleStations = Drawing.PolesOnRoute(db, tx, pl, settings).Select(t => t.Item2).ToList(),
                    });
                }
                // Service lines are snap targets too.
                foreach ((ObjectId lineId, VruRecord service) in DistributionBoard.ServiceLines(db, tx))
                {
                    var pl = (Polyline)tx.GetObject(lineId, OpenMode.ForRead);
                    if (pl.NumberOfVertices < 2)
                        continue;   // a collapsed service line is not snappable
                    views.Add(new PlacePoleJig.RouteView
                    {
                        Id = lineId, Vertices = Drawing.VerticesM(pl, mpu), Elevation = pl.Elevation,
                        IsService = true,
                    });
                    // The service line id is mapped to its record id, so a snap to that line can
                    // be traced back to its record after the drag.
                    serviceRouteIds[lineId] = service.Id;
                }
                tx.Commit();
            }

            jig = new PlacePoleJig(views, support.Mark, settings);
            if (ed.Drag(jig).Status != PromptStatus.OK)
                break;

            try
            {
                using var tx = db.TransactionManager.StartTransaction();
                // The wire record is read only when the jig snapped to a service line. A route
                // snap or a free point gives null and takes the ordinary pole path.
                VruRecord wire = !jig.RouteId.IsNull && serviceRouteIds.TryGetValue(jig.RouteId, out ObjectId wireMarkId)
                    ? DistributionBoard.Read(tx, wireMarkId)
                    : null;
                if (wire is not null)
                {
                    Network.PoleOnService(db, tx, wire, jig.Target, support.Mark, settings, out string wireMessage);
                    Labels.Sync(db, tx, settings);
                    tx.Commit();
                    Report(wireMessage);
                }
                else
                {
                    // The jig's direction is passed along, but AddPole uses it only when the pole
                    // is on a route.
                    AddPole(db, tx, settings, support.Mark, jig.Target, jig.RouteId, jig.DirectionRad);
                    Labels.Sync(db, tx, settings);
                    tx.Commit();
                }
            }
            catch (InvalidOperationException ex)
            {
                Report(ex.Message);
                // A failed placement is reported and skipped. It is not counted and does not
                // trigger a topology sync, and the loop offers the next placement.
                continue;
            }
            placedCount++;
            if (!jig.RouteId.IsNull)
                onRouteCount++;
            // The topology sync runs after each committed placement, outside any transaction,
            // because it reads the committed data.
            Topology.SyncAll(db, settings, Confirm, Report, App.Message);
        }
        // Poles snapped to service lines count as on-route, since their RouteId is set. Free is
        // the remainder, for example 5 placed with 3 on routes gives 2 free.
        if (placedCount > 0)
            App.Message($"{StringTable.PlacedPolesPrefix()}{support.Mark}{StringTable.PlacedTotalPrefix()}{placedCount}" +
                $"{StringTable.OnRoutesPrefix()}{onRouteCount}{StringTable.FreePrefix()}{placedCount - onRouteCount}{StringTable.GetString203()}");
    }

    /// <summary>Inserts one pole: numbered after the drawing's poles, or on a route after its
    /// own poles (with the branch prefix when the route starts at a pole).</summary>
    internal static ObjectId AddPole(Database db, Transaction tx, ProjectSettings settings,
        string mark, Point3d target, ObjectId routeId, double routeDir)
    {
        // The default number is one more than the highest parsed number among all poles. For
        // example, poles 3 and 7 give "8", and a drawing with no poles gives "1".
        string number = (Drawing.ReadPoles(db, tx, null)
            .Select(DelegateCache.Instance.PoleNumberParsed).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
        bool lighting = settings.Lighting;

        BlockTableRecord dest;
        if (!routeId.IsNull)
        {
            // The route's owning space, not always the model space.
            var line = (Polyline)tx.GetObject(routeId, OpenMode.ForRead);
            var route = Drawing.ReadRoute(tx, routeId, settings);
            // A pole on a route takes the route's lighting flag instead of the project setting.
            lighting = route.Lighting;

            var own = Drawing.OwnPolesOnRoute(db, tx, line, settings);
            // When the route starts at a readable pole, the number is the branch prefix plus the
            // next branch number among this route's own poles. Otherwise it is one more than the
            // highest value among the own poles.
            if (!route.StartPoleId.IsNull && Drawing.ReadPole(tx, route.StartPoleId) is { } startPole)
            {
                string prefix = Drawing.BranchPrefix(db, tx, routeId, startPole);
                number = prefix + Drawing.NextBranchNumber(own.Select(t => t.Item1), prefix)
                    .ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                number = (own.Select(DelegateCache.Instance.GetTupleWeight).DefaultIfEmpty(0).Max() + 1)
                    .ToString(CultureInfo.InvariantCulture);
            }
            // The route's owner is opened for write, so the pole lands in whatever space holds the
            // route.
            dest = (BlockTableRecord)tx.GetObject(line.OwnerId, OpenMode.ForWrite);
        }
        else
        {
            dest = (BlockTableRecord)tx.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        }

        var rec = new PoleRecord
        {
            Number = number, Mark = mark, Lighting = lighting,
            RouteId = routeId,
            Synced = routeId.IsNull ? null : target,
        };
        // Free poles are inserted with zero rotation, while route poles follow the route
        // direction.
        return Drawing.InsertPole(db, tx, dest, target, routeId.IsNull ? 0d : routeDir, rec, settings);
    }

    /// <summary>For a route with no source and no start pole, asks which end it starts from
    /// and reverses it when the far end is picked, unless poles already stand on it.</summary>
    private static bool ConfirmRouteDirection(Document doc, ProjectSettings settings, ObjectId routeId)
    {
        // In console mode the prompt is skipped and the current direction is accepted.
        if (App.IsConsole) return true;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        Point3d first, last;
        bool hasPoles;
        using (Transaction tx = db.TransactionManager.StartTransaction())
        {
            var line = (Polyline)tx.GetObject(routeId, OpenMode.ForRead);
            RouteInfo route = Drawing.ReadRoute(tx, routeId, settings);
            // A route with a source, a start pole or fewer than two vertices already has a fixed
            // start, so it is accepted without asking.
            if (!route.SourceId.IsNull || !route.StartPoleId.IsNull || line.NumberOfVertices < 2)
                return true;
            first = line.GetPoint3dAt(0);
            last = line.GetPoint3dAt(line.NumberOfVertices - 1);
            // Two predicates run over the same pole list. The first only records whether a later
            // reversal must be refused, and the second ends the check at once with the direction
            // accepted.
            hasPoles = Drawing.LinePoles(db, tx, line, settings).Any(DelegateCache.Instance.FormatPoleTuple);
            if (Drawing.LinePoles(db, tx, line, settings).Any(DelegateCache.Instance.GetTupleDistance))
            {
                tx.Commit();
                return true;
            }
            tx.Commit();
        }

        // AllowNone lets Enter keep the current direction, which is reported as PromptStatus.None
        // below.
        var options = new PromptPointOptions(StringTable.RouteStartPrompt())
        {
            AllowNone = true,
        };
        PromptPointResult picked = ed.GetPoint(options);
        if (picked.Status == PromptStatus.None)
            return true;
        // Any status other than OK or None, such as cancel, returns false and aborts the calling
        // placement.
        if (picked.Status != PromptStatus.OK)
            return false;
        // The picked point is in the current UCS, so it is transformed to world coordinates to
        // match the vertices.
        Point3d point = picked.Value.TransformBy(ed.CurrentUserCoordinateSystem);
        // The Z is set to the first vertex's, so only plan distance decides. A tie counts as the
        // first end and keeps the direction.
        var flat = new Point3d(point.X, point.Y, first.Z);
        if (flat.DistanceTo(first) <= flat.DistanceTo(last))
            return true;
        // The far end was picked but the route already has poles, so reversal is refused and the
        // placement is aborted.
        if (hasPoles)
        {
            Report(StringTable.ReverseRefused());
            return false;
        }
        using (Transaction tx = db.TransactionManager.StartTransaction())
        {
            var reversal = new RouteReversal();
            reversal.pl = (Polyline)tx.GetObject(routeId, OpenMode.ForWrite);
            reversal.pl.ReverseCurve();
            // The route's stored data is refreshed right after the reversal, using the context's
            // vertex-text callback, within the same transaction.
            Drawing.UpdateRouteData(tx, reversal.pl, reversal.FillVertsText);
            tx.Commit();
        }
        return true;
    }

    [CommandMethod("NZ_NA_PLAN")]
    public void ToPlan()
    {
        // The command's work runs through ErrorLog.Run with its own error text.
        ErrorLog.Run(StringTable.ToPlanError(), DelegateCache.Instance.ShowIfNoDocument);
    }

    [CommandMethod("NZ_PROVERKA")]
    public void CheckSpans()
    {
        // The span check runs RunReport through ErrorLog.Run.
        ErrorLog.Run(StringTable.CheckSpansError(), RunReport);
    }
}
