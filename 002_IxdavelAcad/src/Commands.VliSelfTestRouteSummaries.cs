/*
 * Checks each drawn route polyline against its own route data and reports the results. It also
 * provides the AutoCAD commands for the update self-tests, the update diagnostics and the slack
 * edits. WriteRouteSummaries reads everything inside one open-close transaction and sends a pair
 * of texts per check to the caller's write callback, keyed by line name and handle. For the width,
 * problem and pole checks, the two texts are equal when the check passes. The static UpdLog and
 * UpdProblems are written to a temp report file by WriteUpdateReport. RunSlackEdit commits a slack
 * change on a picked route, then resyncs topology and reports the outcome.
 */
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void WriteRouteSummaries(Database database, ProjectSettings settings, string section,
        Action<string, string, string, string> write, IEnumerable<ObjectId> routeIds)
    {
        // The context carries the settings and the pole states, which BuildSummary and
        // HasUnknownEndpoint use later.
        var context = new ReportContext3();
        context.settings = settings;
        // The transaction is only read from and never committed. It is disposed when the method
        // returns.
        using var tr = database.TransactionManager.StartOpenCloseTransaction();

        // The layer weight is read once and reused by every RouteWidth call below.
        var layerWeight = Drawing.RouteLayerWeightMm(database, tr);
        context.poleStates = States.PoleStatuses(database, tr, context.settings);

        foreach (var routeId in routeIds)
        {
            var entry = new RouteEntry2();
            if (routeId.IsErased) continue;
            entry.routePolyline = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            entry.route = Drawing.ReadRoute(tr, routeId, context.settings);
            // Ids whose route data ReadRoute cannot supply are skipped, and nothing is written for
            // them.
            if (entry.route is null) continue;
            var polyline = entry.routePolyline;
            // Appending the handle keeps keys distinct for two routes with the same line name. An
            // empty line name falls back to StringTable.amb().
            var lineName = entry.route.LineName.Length > 0 ? entry.route.LineName : StringTable.amb();
            var separator = StringTable.GetString53();
            var key = lineName + separator + polyline.Handle;
            entry.spans = Drawing.Spans(database, tr, routeId, context.settings);
            context.settings.ToUnits(0.2);
            var lengthByStatus = new Dictionary<string, double>();
            var unmarked = new List<(int, int)>();
            bool hasMarked = false, widthsOk;
            // Classifies each segment i (vertex i to i+1) by the status at its midpoint distance.
            // For example, a segment from 0 to 10 is looked up at 5. Segments with status ajD are
            // kept as unmarked with their section index; the rest add their length to
            // lengthByStatus. Two 10- and 5-long segments of one status give 15.
            for (int i = 0; i < polyline.NumberOfVertices - 1; i++)
            {
                double from = polyline.GetDistanceAtParameter(i),
                    to = polyline.GetDistanceAtParameter(i + 1);
                var (status, sectionIndex) = entry.ResolveStatusAt((from + to) / 2d); // точка заведомо внутри сегмента
                if (status != StringTable.ajD())
                { lengthByStatus[status] = lengthByStatus.GetValueOrDefault(status) + (to - from); hasMarked = true; }
                else unmarked.Add((i, sectionIndex));
            }
            // Route-wide flag: once any segment has status aDr, every segment is expected to be
            // width 0 in the loop below.
            bool hasExisting = lengthByStatus.ContainsKey(StringTable.aDr());
            widthsOk = true; var widthProblem = "";
            for (int i = 0; i < polyline.NumberOfVertices - 1; i++)
            {
                // Expected width is 0 for marked segments or when hasExisting is true. Otherwise,
                // with Section <= 0 the segment's own start width is taken, so the start width
                // always matches. With a positive Section it is the RouteWidth for that segment's
                // section index.
                var expectedWidth = hasExisting || !unmarked.Any(g => g.Item1 == i)
                    ? 0.0
                    : entry.route.Section <= 0
                        ? polyline.GetStartWidthAt(i)
                        : Drawing.RouteWidth(
                            unmarked.First(g => g.Item1 == i).Item2, context.settings, layerWeight);
                // Both start and end widths must match within 1e-6. Only the first mismatching
                // segment is described, but any mismatch clears widthsOk.
                if (Math.Abs(polyline.GetStartWidthAt(i) - expectedWidth) > 1e-6 ||
                    Math.Abs(polyline.GetEndWidthAt(i) - expectedWidth) > 1e-6)
                {
                    widthsOk = false;
                    if (widthProblem.Length == 0)
                        widthProblem = StringTable.bwK() + i + StringTable.mV() +
                            polyline.GetStartWidthAt(i).ToString("F2") +
                            StringTable.abo() + expectedWidth.ToString("F2");
                }
            }
            // The scale suffix is added only when the linetype scale differs from UnitsPerPaperMm
            // by more than 1e-9. A ByLayer linetype reports just bMx.
            string linetypeText = polyline.LinetypeId == database.ByLayerLinetype
                ? StringTable.bMx()
                : polyline.Linetype +
                  (Math.Abs(polyline.LinetypeScale - context.settings.UnitsPerPaperMm) < 1e-9
                      ? ""
                      : StringTable.YV() + polyline.LinetypeScale.ToString("F2"));
            write(key, section, StringTable.bwk() + (hasExisting ? StringTable.aJp() : StringTable.bMx()),
                StringTable.Text966() + polyline.Layer + StringTable.bea() +
                (polyline.Color.IsByLayer
                    ? StringTable.bMx()
                    : polyline.Color.ColorIndex.ToString(CultureInfo.InvariantCulture)) +
                StringTable.ago() + linetypeText);
            // LineWeight000 maps to the same text as hasMarked, ByLayer maps to bMx, and any other
            // weight is shown as its numeric enum value.
            write(key, section, StringTable.bmV() + (hasMarked ? StringTable.GetString342() : StringTable.bMx()),
                StringTable.bmV() +
                (polyline.LineWeight == LineWeight.LineWeight000
                    ? StringTable.GetString342()
                    : polyline.LineWeight == LineWeight.ByLayer
                        ? StringTable.bMx()
                        : ((int)polyline.LineWeight).ToString(CultureInfo.InvariantCulture)));
            write(key, section, StringTable.bwL(), widthsOk ? StringTable.bwL() : widthProblem);

            // When NzStore.Read returns null or lacks the aJP key, the handle list is empty and no
            // parts are checked.
            var storedData = NzStore.Read(tr, polyline);
            var lengthByLayer = new Dictionary<string, double>();
            int layerBlocks = 0;
            var problems = new List<string>();
            double ownLength = 0.0;
            // The stored value is a semicolon-separated list of hex handles, with empty entries
            // dropped. For example, "1A;2B;" yields two handles.
            foreach (var handleText in (storedData?.GetValueOrDefault(StringTable.aJP()) ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                // Handles that do not parse, are unknown to the database or are erased are
                // reported with their raw text and skipped.
                if (!long.TryParse(handleText, NumberStyles.HexNumber,
                        CultureInfo.InvariantCulture, out var handleValue) ||
                    !database.TryGetObjectId(new Handle(handleValue), out var partId) ||
                    partId.IsErased)
                { problems.Add(StringTable.bwl() + handleText); continue; }
                var partEntity = (Entity)tr.GetObject(partId, OpenMode.ForRead);
                // A part that is not fully ByLayer in colour, lineweight and linetype is flagged
                // but still examined below.
                if (!partEntity.Color.IsByLayer || partEntity.LineWeight != LineWeight.ByLayer ||
                    partEntity.LinetypeId != database.ByLayerLinetype)
                    problems.Add(partEntity.Handle + StringTable.bwM());
                if (partEntity is Polyline part)
                {
                    // A part's status comes from its layer. Layer Pe means aDr, bMU means aJm, and
                    // the route's own layer means ajD. Any other layer becomes qd plus the layer
                    // name.
                    string partStatus = part.Layer == StringTable.Pe()
                        ? StringTable.aDr()
                        : part.Layer == StringTable.bMU()
                            ? StringTable.aJm()
                            : part.Layer == polyline.Layer
                                ? StringTable.ajD()
                                : StringTable.qd() + part.Layer;
                    // Parts on the route's own layer count toward ownLength. Each of their
                    // segments must have the width of the route section found under its midpoint.
                    if (partStatus == StringTable.ajD())
                    {
                        ownLength += part.Length;
                        for (int vertex = 0; vertex < part.NumberOfVertices - 1; vertex++)
                        {
                            // Parameter vertex + 0.5 is the parametric middle of the part's
                            // segment. It is projected onto the route, without extension, to get a
                            // distance along the route.
                            var midPoint = part.GetPointAtParameter(vertex + 0.5);
                            var partSection = entry.ResolveStatusAt(
                                polyline.GetDistAtPoint(
                                    polyline.GetClosestPointTo(midPoint, false))).Item2;
                            // With Section <= 0 the width is compared with itself, so no width
                            // problem can arise here.
                            var partWidth = entry.route.Section <= 0
                                ? part.GetStartWidthAt(vertex)
                                : Drawing.RouteWidth(partSection, context.settings, layerWeight);
                            if (Math.Abs(part.GetStartWidthAt(vertex) - partWidth) > 1e-6)
                                problems.Add(part.Handle + StringTable.bwm() +
                                    part.GetStartWidthAt(vertex).ToString("F2") +
                                    StringTable.abo() + partWidth.ToString("F2"));
                        }
                    }
                    else
                    {
                        // Lengths per status or foreign layer feed the second summary, which is
                        // compared with the one built from segment statuses.
                        lengthByLayer[partStatus] = lengthByLayer.GetValueOrDefault(partStatus) + part.Length;
                        if (partStatus == StringTable.aDr())
                        {
                            // An aDr part's layer must use linetype aJp, and the part's linetype
                            // scale must equal UnitsPerPaperMm within 1e-9.
                            var layer = (LayerTableRecord)tr.GetObject(part.LayerId, OpenMode.ForRead);
                            var layerLinetype = ((LinetypeTableRecord)tr.GetObject(
                                        layer.LinetypeObjectId, OpenMode.ForRead))
                                .Name;
                            if (layerLinetype != StringTable.aJp() ||
                                Math.Abs(part.LinetypeScale - context.settings.UnitsPerPaperMm) > 1e-9)
                                problems.Add(part.Handle + StringTable.bwN() +
                                    layerLinetype + StringTable.aey() +
                                    part.LinetypeScale.ToString("F2") + StringTable.aOi() +
                                    StringTable.aJp() + StringTable.GetString223() +
                                    context.settings.UnitsPerPaperMm.ToString("F2") + StringTable.dd());
                        }
                        // Parts that are not on the route's own layer must have zero width
                        // everywhere.
                        if (PolylineMath.MaxWidth(part) > 1e-9) problems.Add(part.Handle + StringTable.bwn());
                    }
                }
                else if (partEntity is BlockReference partBlock && partBlock.Layer == StringTable.bMV())
                    layerBlocks++;
                else problems.Add(partEntity.Handle + StringTable.bwO() + partEntity.Layer);
            }
            // Both dictionaries go through the same BuildSummary, so the segment-based and
            // part-based texts are comparable.
            var statusSummary = context.BuildSummary(lengthByStatus);
            var layerSummary = context.BuildSummary(lengthByLayer);
            write(key, section, StringTable.bwo() + statusSummary, StringTable.bwo() + layerSummary);
            // This sums SpanLength over the unmarked segments, but only when the route has aDr
            // segments. It is compared with the length of the own-layer parts.
            double existingLength = hasExisting
                ? unmarked.Sum(g => entry.SpanLength(g))
                : 0.0;
            // A missing MetersPerUnit counts as 1.0. For example, 1234.5 units at 0.001 give
            // "1.235".
            var metersPerUnit = context.settings.MetersPerUnit.GetValueOrDefault(1.0);
            write(key, section,
                StringTable.bwP() + (existingLength * metersPerUnit).ToString("F3") + StringTable.SU(),
                StringTable.bwP() + (ownLength * metersPerUnit).ToString("F3") + StringTable.SU());
            // Unknown status here means an aJm segment or a span with an unknown endpoint. It is
            // compared with whether any bMV-layer block was listed among the parts.
            bool hasUnknown = lengthByStatus.ContainsKey(StringTable.aJm()) ||
                entry.spans.Any(context.HasUnknownEndpoint);
            write(key, section,
                StringTable.bwp() + (hasUnknown ? StringTable.afM() : StringTable.FB()),
                StringTable.bwp() + (layerBlocks > 0 ? StringTable.afM() : StringTable.FB()));
            // At most the first three problems are shown.
            write(key, section, StringTable.bwQ(),
                problems.Count == 0 ? StringTable.bwQ() : string.Join(StringTable.Fc(), problems.Take(3)));

            var poleProblems = new List<string>();
            // A pole with no recorded state is treated as ajD. aDr poles belong on aJQ, aJm poles
            // on aJq, and all others on bMu.
            foreach (var (pole, _) in Drawing.OwnPolesOnRoute(database, tr, polyline, context.settings))
            {
                string poleState =
                    context.poleStates.GetValueOrDefault(pole.Id) ?? StringTable.ajD();
                string expectedLayer = poleState == StringTable.aDr()
                    ? StringTable.aJQ()
                    : poleState == StringTable.aJm()
                        ? StringTable.aJq()
                        : StringTable.bMu();
                var poleBlock = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
                // A pole is flagged for a wrong layer or a non-ByLayer colour or lineweight. The
                // text names each deviation and the expected layer.
                if (poleBlock.Layer != expectedLayer || !poleBlock.Color.IsByLayer ||
                    poleBlock.LineWeight != LineWeight.ByLayer)
                    poleProblems.Add(StringTable.VQ() + pole.Number +
                        StringTable.mV() + poleBlock.Layer +
                        (poleBlock.Color.IsByLayer ? "" : StringTable.bea() + poleBlock.Color.ColorIndex) +
                        (poleBlock.LineWeight == LineWeight.ByLayer
                            ? ""
                            : StringTable.aJT() + ((int)poleBlock.LineWeight)) +
                        StringTable.aOi() + expectedLayer + StringTable.dd());
            }
            write(key, section, StringTable.bwq(),
                poleProblems.Count == 0 ? StringTable.bwq() : string.Join(StringTable.Fc(), poleProblems.Take(3)));
        }
    }

    /// <summary>
    /// True when any table read from the group contains the given text, as tested by
    /// TableQuery.ContainsText.
    /// </summary>
    private static bool HasMatchingTable(Transaction tr, DocGroup group, string text)
    {
        var query = new TableQuery();
        query.transaction = tr;
        query.text = text;
        return group.ReadTables(query.transaction).Any(query.ContainsText);
    }

    /// <summary>
    /// Each command runs its handler through ErrorLog.Run under a label from StringTable.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_UPD1")]
    public void SelfTestUpd1() => ErrorLog.Run(StringTable.bwr(), DelegateCache.Instance.UpdateDocument2);

    [CommandMethod("NZ_SELFTEST_UPD2")]
    public void SelfTestUpd2() => ErrorLog.Run(StringTable.bwS(), RunUpdate);

    [CommandMethod("NZ_DIAG_UPD_REAL")]
    public void DiagUpdReal() => ErrorLog.Run(StringTable.bws(), DelegateCache.Instance.RunUpdate2);

    [CommandMethod("NZ_DIAG_UPD_SCAN")]
    public void DiagUpdScan() => ErrorLog.Run(StringTable.bwT(), DelegateCache.Instance.CountTableEntities);

    [CommandMethod("NZ_SELFTEST_UPD3")]
    public void SelfTestUpd3() => ErrorLog.Run(StringTable.bwt(), DelegateCache.Instance.ApplyUpdates);

    /// <summary>
    /// The TEMP variable is preferred, with Path.GetTempPath as the fallback. The report always has
    /// the same file name, so each write replaces the previous report.
    /// </summary>
    private static string UpdReportPath =>
        Path.Combine(Environment.GetEnvironmentVariable("TEMP")
            ?? Path.GetTempPath(), "NZ_DataUpdReport.txt");

    /// <summary>
    /// With withResult set, a RESULT line is appended to UpdLog first. It reads OK when UpdProblems
    /// is empty, otherwise FAIL followed by the problems joined by "; ". The file is written as
    /// UTF-8 with a byte-order mark.
    /// </summary>
    private static void WriteUpdateReport(bool withResult = false)
    {
        if (withResult)
            UpdLog.AppendLine(UpdProblems.Count == 0 ? "RESULT: OK" : "RESULT: FAIL " +
                string.Join("; ", UpdProblems));
        File.WriteAllText(UpdReportPath, UpdLog.ToString(),
            new UTF8Encoding(true));
    }

    /// <summary>
    /// Ids rejected by IsObjectLive3 are dropped. The rest are mapped to names and sorted ordinally
    /// by the key from PassThroughTextB2.
    /// </summary>
    private static List<string> SortedHandleLabels(Transaction tr,
        IEnumerable<ObjectId> ids)
    {
        var resolver = new BlockNameResolver();
        resolver.transaction = tr;
        return ids
            .Where(DelegateCache.Instance.IsObjectLive3)
            .Select(resolver.ResolveBlockName)
            .OrderBy(DelegateCache.Instance.PassThroughTextB2, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The colour descriptions of the live entities are joined with the GetString149 separator, and
    /// duplicates appear once.
    /// </summary>
    private static string JoinDistinctLayers(Transaction tr,
        IEnumerable<ObjectId> ids)
    {
        var labeler = new EntityLabeler();
        labeler.transaction = tr;
        return string.Join(StringTable.GetString149(), ids
            .Where(DelegateCache.Instance.IsObjectLiveB)
            .Select(labeler.GetDbObject)
            .OfType<Entity>()
            .Select(DelegateCache.Instance.DescribeEntityColor)
            .Distinct());
    }

    /// <summary>
    /// UsePickSet lets the command see objects selected before it started.
    /// </summary>
    [CommandMethod("NZ_PEREMYCHKA", CommandFlags.UsePickSet)]
    public void MakeSlack() => ErrorLog.Run(StringTable.bwU(), EnableMode);

    [CommandMethod("NZ_PEREMYCHKA_SNYAT", CommandFlags.UsePickSet)]
    public void RemoveSlack() => ErrorLog.Run(StringTable.bwu(), DisableMode);

    private void RunSlackEdit(bool make)
    {
        var doc = Doc;
        var database = doc.Database;
        var settings = ProjectSettings.Load(database);
        // Nothing is picked or changed when the settings are incomplete.
        if (!CheckSettingsComplete(settings))
            return;
        var routeId = PickRouteId(doc.Editor, database, settings);
        if (routeId.IsNull) return;
        string message;
        try
        {
            // The slack edit is committed only if Slack.Make or Slack.Remove returns. An
            // InvalidOperationException leaves the transaction uncommitted, reports its message
            // and skips the topology sync.
            using var tr = database.TransactionManager.StartTransaction();
            message = make
                ? Slack.Make(database, tr, routeId, settings)
                : Slack.Remove(database, tr, routeId, settings);
            tr.Commit();
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
            return;
        }
        var warnings = new List<string>();
        // Topology is synced after the commit so it sees the edited route. Its warnings are
        // collected and added to the final message.
        Topology.SyncAll(database, settings,
            Confirm,
            Report,
            warning => warnings.Add(warning));
        // The yQ text is appended only for a make. The warning block is added only when there are
        // warnings.
        message += (make ? StringTable.yQ() : "") +
            (warnings.Count > 0 ? StringTable.SE() + string.Join("; ", warnings) : "") +
            StringTable.TM();
        Report(message);
    }

    [CommandMethod("NZ_PEREMYCHKA_PROLET", CommandFlags.UsePickSet)]
    public void SlackSpan() => ErrorLog.Run(StringTable.bwV(), ToggleSpanAtPoint);
}
