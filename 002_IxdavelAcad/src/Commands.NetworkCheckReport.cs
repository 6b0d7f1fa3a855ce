/*
 * Checks the network drawing and reports what is wrong with it. RunReport first loads the project
 * settings from the database and stops if they are incomplete. It then takes one of two paths.
 * Outside the console it collects protocol remarks and lets the user insert a table, zoom to a
 * remark or write marks. In the console it builds a plain text report from routes, spans, cable
 * lines, distribution boards and topology analysis. CollectRouteWarnings and CollectNumberWarnings
 * read through a transaction the caller passes in. ReportCrossingMisses changes a pole's mark only
 * after the user picks it, then resynchronises the topology.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands {
    /// <summary>
    /// Runs the network check. Each transaction is committed or disposed before any window or
    /// prompt is shown, so no transaction stays open while the user interacts.
    /// </summary>
    private void RunReport() {
        Document doc = Doc!;
        Editor ed = doc.Editor;
        Database db = doc.Database;

        ProjectSettings settings = ProjectSettings.Load(db);

        // CheckSettingsComplete decides whether the check can proceed; when it returns false
        // nothing is read or synchronised.
        if (!CheckSettingsComplete(settings))
            return;

        // Runs the paper and model synchronisation before any route is read, so the check sees the
        // synchronised drawing.
        if (!App.IsConsole)
            PaperModelSync.RunSync(doc);

        if (!App.IsConsole) {
            List<Remark> all;
            int computed;

            using (Transaction scan = db.TransactionManager.StartTransaction()) {
                // A drawing with no routes gets a single report line. The scan transaction is
                // committed before returning.
                if (Drawing.AllRoutes(db, scan).Count == 0) {
                    scan.Commit();
                    Report(StringTable.uV());

                    return;
                }

                // computed comes back through the out parameter and is placed in every header line
                // built below.
                all = Protocol.Collect(db, scan, settings, out computed);
                scan.Commit();
            }

            // All returns true for an empty list, so a drawing with no remarks also takes this
            // short path. The header is followed by the concatenated remark texts, which here are
            // all info remarks.
            if (all.All(rk => rk.Info)) {
                Report(StringTable.uv() + computed + StringTable.uW() + string.Concat(all.Select(rk => rk.Text)));

                return;
            }

            // The header carries three numbers: the computed count, the number of non-info
            // remarks, and how many of those are accepted.
            ProtocolWindow window = new(all, StringTable.uv() + computed + StringTable.uw() + all.Count(rk => !rk.Info) + StringTable.uX() + all.Count(rk => rk.Accepted && !rk.Info) + StringTable.GetString203(), StringTable.ux(), null);

            // Show returns a nullable bool. False and null both cancel, and in that case no marks
            // are written.
            if (Modal.Show(window) != true)
                return;

            // Marks for every remark are written before the chosen action is handled, so Insert,
            // Show and plain close all leave the same marks.
            using (Transaction marks = db.TransactionManager.StartTransaction()) {
                Protocol.WriteMarks(marks, db, all);
                marks.Commit();
            }

            if (window.Action == ProtocolWindow.Act.Insert) {
                PlaceDocTable(doc, settings, Protocol.Table(all, computed, StringTable.uY(), null), null, null);

                return;
            }

            if (window.Action == ProtocolWindow.Act.Show && window.ShowRemark is { } shown) {
                // Stored handles that no longer resolve to an object in this database become
                // ObjectId.Null and are filtered out.
                ObjectId[] places = shown.Places.Select(h => db.TryGetObjectId(new Handle(h), out ObjectId found) ? found : ObjectId.Null)
                    .Where(id => !id.IsNull)
                    .ToArray();

                if (places.Length == 0)
                    return;

                using (Transaction marks = db.TransactionManager.StartTransaction()) {
                    Extents3d extents = default;
                    bool found = false;

                    // found records whether a first box has been taken. The default Extents3d is
                    // replaced rather than merged, and every later box widens it. An entity whose
                    // GeometricExtents throws is skipped, and the other places still count.
                    foreach (ObjectId place in places) {
                        try {
                            Extents3d box = ((Entity)marks.GetObject(place, OpenMode.ForRead)).GeometricExtents;

                            if (found) {
                                extents.AddExtents(box);
                            }
                            else {
                                extents = box;
                                found = true;
                            }
                        }
                        catch {
                        }
                    }

                    marks.Commit();

                    if (found)
                        ZoomToExtents(ed, extents);
                }

                // The selection uses every resolved place, even when none of them produced extents
                // to zoom to.
                ed.SetImpliedSelection(places);
                App.Message(StringTable.uy() + shown.Where + StringTable.uZ());

                return;
            }
            
            // The closing message counts all accepted remarks, info ones included, against the
            // total number of remarks.
            App.Message(StringTable.uz() + all.Count(rk => rk.Accepted) + StringTable.Ft() + all.Count + StringTable.GetString203());
            return;
        }
        
        StringBuilder issues = new();
        // bad gathers the end pole ids of spans longer than their allowed maximum so they can be
        // selected afterwards. smallCount totals the spans of every route.
        List<ObjectId> bad = [];
        int smallCount = 0;

        using (var tr = db.TransactionManager.StartTransaction()) {
            var routes = Drawing.AllRoutes(db, tr);
            if (routes.Count == 0) {
                Report(StringTable.uV());
                return;
            }

            foreach (var id in routes) {
                List<SpanRecord> spans = Drawing.Spans(db, tr, id, settings);
                smallCount += spans.Count;

                var route = Drawing.ReadRoute(tr, id, settings)!;
                var source = route.SourceId;
                
                // A route is reported as unfed only when four things hold together: it has no
                // source, no start pole, it is not a service branch, and no cable feeds it
                // overhead.
                if (source.IsNull && route.StartPoleId.IsNull && !route.ServiceBranch
                                  && !CableLayout.FedOverhead(db, tr, id, settings))
                    issues.AppendLine($"{DescribeRouteSource(db, tr, id, settings)}{StringTable.VA()}");

                if (!route.ServiceBranch) {
                    // Each distinct section is checked once, and a route without spans falls back
                    // to its own section. For example, spans with sections 50, 50 and 70 give one
                    // check for 50 and one for 70.
                    foreach (int t in spans.Select(x => x.Section).DefaultIfEmpty(route.Section)
                                 .Distinct().Where(t => Drawing.MinSectionNote(t, settings) != null))
                        issues.AppendLine(DescribeRouteSource(db, tr, id, settings) + StringTable.mV() +
                                          Drawing.MinSectionNote(t, settings));
                }

                foreach (var note in Drawing.SmallTrunkNotes(route, spans, settings))
                    issues.AppendLine(DescribeRouteSource(db, tr, id, settings) + StringTable.mV() + note);

                // Too-long spans are grouped by wire. If the first span of a group has more than
                // one section, the line names the span tables, wind, ice and the group count.
                // Otherwise it gives only the wire with a fixed suffix.
                foreach (var group in spans.Where(s => s.TooLong).GroupBy(s => s.SpanWires)) {
                    issues.AppendLine(group.First().Sections.Length > 1
                        ? $"{DescribeRouteSource(db, tr, id, settings)}{StringTable.VB()}{group.Key}{StringTable.Vb()}{Drawing.SpanTablesText(route)}{StringTable.VC()}{settings.Wind}{StringTable.Vc()}{settings.Ice}{StringTable.VD()}{group.Count()}{StringTable.Vd()}"
                        : group.Key + StringTable.Va());
                }

                // The circuit note looked up in the reference data is always the one stored under
                // key 3, whatever the actual circuit count of three or more.
                if (route.Circuits.Count >= 3 && App.Reference.CircuitNotes.TryGetValue(3, out var task))
                    issues.AppendLine(
                        $"{DescribeRouteSource(db, tr, id, settings)}{StringTable.VE()}{task.Item1}{StringTable.Text710()}{task.Item2}{StringTable.Oj()}");
                
                foreach (string note in BuildRouteWarnings(route, settings))
                    issues.AppendLine(note);

                // Circuit-number checks only apply when a route has more than one circuit, since a
                // consumer, board or branch can only exceed a larger count.
                if (route.Circuits.Count > 1) {
                    var line = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                    var onRoute = Drawing.OwnPolesOnRoute(db, tr, line, settings);

                    // Poles on this route with a consumer on a circuit number above the route's circuit
                    // count.
                    foreach (var (pole, _) in onRoute.Where(h => h.Item1.Consumers.Any(c => c.Circuit > route.Circuits.Count)))
                        issues.AppendLine($"{StringTable.qr()}{pole.Number}{StringTable.Ve()}{route.LineName}{StringTable.VF()}");
                    
                    // Every distribution board in the drawing is compared with this route's
                    // circuit count, not only the boards on this route.
                    foreach (var vru in DistributionBoard.All(db, tr).Where(v => v.Circuit > route.Circuits.Count))
                        issues.AppendLine($"{DistributionBoard.Title(vru)}{StringTable.Vf()}{route.LineName}{StringTable.VF()}");
                    
                    // This catches another route that starts at a pole of this route but branches
                    // from a circuit number above this route's count.
                    foreach (var other in routes) {
                        var head = Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(other, OpenMode.ForRead));
                        if (head.IsNull)
                            continue;

                        var pole = onRoute.FirstOrDefault(h => h.Item1.Id == head).Item1;
                        if (pole == null)
                            continue;

                        var od = Drawing.ReadRoute(tr, other, settings);
                        if (od != null && od.FromCircuit > route.Circuits.Count)
                            issues.AppendLine(
                                $"{StringTable.VG()}{pole.Number}{StringTable.Vg()}{route.LineName}{StringTable.VF()}");
                    }
                }
                
                // Both end poles of each over-long span are added to bad. Shared poles are removed
                // later by Distinct.
                foreach (SpanRecord span in spans.Where(s => s.LengthM > s.Max.SpanM)) {
                    issues.AppendLine(
                        $"{StringTable.VH()}{span.From.Number}{StringTable.td()}{span.To.Number}{StringTable.mV()}" +
                        $"{App.Num(span.LengthM, StringTable.qB())}{StringTable.Vh()}{App.Num(span.Max.SpanM, StringTable.eW())}" +
                        $"{StringTable.VI()}{span.SpanWires}{StringTable.Text710()}{span.Max.Source}{StringTable.Oj()}");

                    bad.Add(span.From.Id);
                    bad.Add(span.To.Id);
                }
            }

            foreach (TpRecord tp in FeedChecks.All(db, tr))
                foreach (string note in FeedChecks.OutletWarnings(db, tr, tp, settings))
                    issues.AppendLine(note);
            
            foreach (var (message, _) in Network.CrossingWarnings(db, tr, settings))
                issues.AppendLine(message);

            foreach (string message in CollectRouteWarnings(db, tr, settings))
                issues.AppendLine(message);

            foreach (string message in Slack.Check(db, tr, settings))
                issues.AppendLine(message);

            // Both ends of every cable line are checked. An end pole is reported if its mark is
            // missing from the support reference or its type code differs from the expected one.
            foreach (KlLineRecord line in CableLayout.AllLines(db, tr))
                foreach (ObjectId id in new[] { line.StartId, line.EndId }) {
                    PoleRecord? pole = CableLayout.PoleEnd(tr, id);
                    
                    if (pole != null &&
                        (!App.Reference.Supports.TryGetValue(pole.Mark, out SupportInfo? support) ||
                         support.TypeCode != StringTable.QZ()))
                        issues.AppendLine(
                            $"{StringTable.qr()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.Vi()}{line.Name}{
                                StringTable.VJ()}");
                }

            // A board without a pole gets only the fixed note. Its phase check runs either way.
            foreach (var vru in DistributionBoard.All(db, tr)) {
                if (vru.PoleId.IsNull)
                    issues.AppendLine($"{DistributionBoard.Title(vru)}{StringTable.Vj()}");
                else {
                    var issue = DistributionBoard.Warning(db, tr, vru, settings);
                    if (issue != null)
                        issues.AppendLine(issue);
                }

                var phase = DistributionBoard.PhaseWarning(vru, settings);

                if (phase != null) {
                    issues.AppendLine(phase);
                }
            }

            // Topology warnings that start with the same prefix as the span-length lines above are
            // dropped, so those spans are not reported twice. Distinct then removes repeated
            // messages.
            foreach (string issue in Topology.AnalyzeAll(db, tr, settings).SelectMany(DelegateCache.Instance.RouteWarnings)
                         .Where(issue => !issue.StartsWith(StringTable.VH(), StringComparison.Ordinal)).Distinct())
                issues.AppendLine(issue);
            
            tr.Commit();
        }

        // Ids are de-duplicated before selection, because adjacent over-long spans add their
        // shared pole twice.
        if (bad.Count > 0 && !App.IsConsole) {
            ed.SetImpliedSelection(bad.Distinct().ToArray());
        }

        // With no issues and no bad spans the report is the header, the span count and a fixed
        // closing. Otherwise the collected issues follow the span count, with trailing line breaks
        // trimmed.
        string info = bad.Count == 0 && issues.Length == 0
            ? $"{StringTable.uv()}{smallCount}{StringTable.VK()}"
            : $"{StringTable.uv()}{smallCount}{StringTable.dl()}" + issues.ToString().TrimEnd();
        
        Report(info);

        // Crossing misses are offered only after the report has been shown.
        if (!App.IsConsole)
            ReportCrossingMisses(db, settings);
    }

    /// <summary>
    /// Collects issues for routes with at least two circuits and no source whose exit cables do not
    /// cover every circuit. For example, circuits 1, 2 and 3 with cables only for 1 and 3 produce
    /// one line that names circuit 2's line.
    /// </summary>
    internal static List<string> CollectRouteWarnings(Database db, Transaction tr, ProjectSettings settings)
    {
        List<string> issues = [];

        foreach (ObjectId u in Drawing.AllRoutes(db, tr))
        {
            RouteInfo? route = Drawing.ReadRoute(tr, u, settings);

            // The property pattern also skips a route that ReadRoute returned as null.
            if (route is not { Circuits.Count: >= 2 } || !route.SourceId.IsNull)
                continue;

            Dictionary<int, KlLineRecord> cables = FeedChecks.ExitCables(db, tr, route);

            // A route with no exit cables at all is skipped here rather than reported.
            if (cables.Count == 0)
                continue;

            var cut = route.Circuits.Where(c => !cables.ContainsKey(c.Number)).ToList();

            if (cut.Count == 0)
                continue;

            // The head pole is taken from the end of the first cable in dictionary order. If that
            // end is not a pole, a fixed text is used in place of its number.
            PoleRecord? head = CableLayout.PoleEnd(tr, cables.Values.First().EndId);
            // Cables are listed by ascending circuit number as number–name pairs.
            string series    = string.Join(StringTable.GetString223(), cables.OrderBy(p => p.Key).Select(p => $"{p.Key}–{p.Value.Name}"));

            issues.Add(
                $"{StringTable.qr()}{head?.Number ?? StringTable.qd()}{StringTable.Vk()}{series}{StringTable.VL()}{
                    string.Join(StringTable.GetString223(), cut.Select(c => c.LineName))}{StringTable.Vl()}" + StringTable.VM());
        }

        return issues;
    }

    /// <summary>
    /// Offers to replace the support mark of a pole whose crossing check was missed. The misses are
    /// read through an open-close transaction that is not committed.
    /// </summary>
    private static void ReportCrossingMisses(Database db, ProjectSettings settings)
    {
        List<(PoleRecord Pole, SupportInfo Support, NetworkRules.CrossingCheck Check)> pairs;

        using (OpenCloseTransaction raster = db.TransactionManager.StartOpenCloseTransaction())
            pairs = Network.CrossingMisses(db, raster, settings);

        if (pairs.Count == 0)
            return;

        // Options are numbered 1 to n in the same order as pairs, and an extra option with value 0
        // declines.
        List<(string name, int value)> options = pairs.Select((_, k) => (StringTable.Vm() + (k + 1), k + 1)).ToList();

        options.Add((StringTable.Vm(), 0));

        int? chosen = ChooseOption(StringTable.VN(),
            StringTable.Vn() + string.Join(StringTable.GetString53(), pairs.Select(it => $"{it.Pole.Number} «{it.Support.Mark}»")) + StringTable.VO(),
            StringTable.Sd(), options, null);

        // Null and 0 both return without changes. Otherwise at indexes pairs from one, so a choice
        // of 2 selects pairs[1].
        if (chosen is not (>= 1 and var at))
            return;

        (PoleRecord Pole, SupportInfo Support, NetworkRules.CrossingCheck Check) chose = pairs[at - 1];

        // The pole is read again inside a writing transaction, its mark is replaced, a lock entry
        // is added, and it is updated before commit.
        using (Transaction fix = db.TransactionManager.StartTransaction()) {
            PoleRecord pole = Drawing.ReadPole(fix, chose.Pole.Id);
            pole.Mark  = chose.Support.Mark;
            pole.Locks.Add(StringTable.Vo());
            Drawing.UpdatePole(db, fix, pole, settings);
            fix.Commit();
        }

        // Topology is synchronised only after the change is committed, so the sync sees the new
        // mark.
        Topology.SyncAll(db, settings, Confirm, Report, App.Message);
        Report($"{StringTable.qr()}{chose.Pole.Number}{StringTable.VP()}{chose.Support.Mark}{StringTable.rj()}{chose.Support.Sheet}{StringTable.Vp()}");
    }

    /// <summary>
    /// Returns the distinct topology warnings whose text contains the line number wrapped in the
    /// fixed prefix and separator. It returns an empty list when settings are incomplete or the
    /// number is empty.
    /// </summary>
    internal static List<string> CollectNumberWarnings(Database db, Transaction tr, ProjectSettings settings, string lineNumber)
    {
        if (!settings.IsComplete || lineNumber.Length == 0)
        {
            return [];
        }

        string key = StringTable.VQ() + lineNumber + StringTable.GetString53();

        return (from s in Topology.AnalyzeAll(db, tr, settings)
                from message in DelegateCache.Instance.RouteWarnings(s)
                where message.Contains(key)
                select message)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Session-flagged command that runs DimensionSpan through ErrorLog.Run under a fixed label.
    /// </summary>
    [CommandMethod("NZ_RAZMERY", CommandFlags.Session)]
    public void SpanDimensions()
    {
        ErrorLog.Run(StringTable.Vq(), DimensionSpan);
    }
}
