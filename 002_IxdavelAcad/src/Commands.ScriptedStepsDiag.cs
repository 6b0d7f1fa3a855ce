/*
 * Runs a scripted series of diagnostic steps against the active drawing and writes a text log of
 * their results. The script comes from an AutoCAD system variable as '|'-separated entries. In
 * each entry the first word selects a check and the rest is a comma-separated argument list. Each
 * check works inside its own transactions. Some checks edit polylines and then run the layout sync
 * with shared static switches on CableLayout and EditState, which are set before the sync and
 * cleared after it. After every step the drawing layers are synced again, a line is appended to
 * the log and the report is refreshed; the log file is written once, after the last step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using AcadTools;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad;

/// <summary>AutoCAD commands.</summary>
public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Steps run strictly in script order, and each step sees the edits committed by the steps
        /// before it, because every transaction is committed before the next step starts. An
        /// exception thrown inside a step leaves the method before the log file is written.
        /// </summary>
        internal void Execute()
        {
            // The ReportBuilder carries the database, the project settings, the log buffer and the
            // watch set, and RunReport reads them all, so they must be filled in before the first
            // RunReport call.
            var report = new ReportBuilder();
            report.Database = Commands.Doc.Database;
            report.Settings = ProjectSettings.Load(report.Database);
            report.Log = new StringBuilder();
            var db = report.Database;
            var s = report.Settings;
            // If the system variable is not a string, the StringTable fallback is used instead.
            // Each '|'-separated piece goes through TrimText8 and is kept only if IsNonEmpty5
            // accepts it. For example, "A x,y|B" yields the two entries "A x,y" and "B".
            var spec = (Application.GetSystemVariable(StringTable.LookupString16512()) as string ?? StringTable.GetString30())
                .Split('|').Select(TrimText8).Where(IsNonEmpty5).ToList();
            // Names mentioned by any check, so the report can watch them.
            report.watch = new HashSet<string>(spec.SelectMany(SkipFirstToken).SelectMany(SplitByComma)
                .Select(TrimInput).Where(HasContent2));
            // One report pass runs before any step, so it shows the state before the script
            // changes anything.
            report.RunReport(StringTable.GetString16652());
            foreach (var line in spec)
            {
                var lead = new LeadNameFilter();
                lead.Owner = report;
                // Splitting with a limit of 2 breaks the entry only at its first space. "X a, b,c"
                // gives the command "X" and the rest "a, b,c", which then becomes three arguments,
                // each passed through TrimLabel. An entry with no space has no arguments.
                var tok = line.Split(new[] { ' ' }, 2);
                var cmd = tok[0];
                lead.Arguments = tok.Length > 1 ? tok[1].Split(',').Select(TrimLabel).ToList() : new List<string>();
                List<ObjectId> ids;
                // The argument names are resolved to line ids in a short read transaction. Names
                // that FindLineId cannot resolve are dropped by IsValidId, so ids can be shorter
                // than Arguments and its positions need not match the argument positions.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var finder = new LineIdFinder();
                    finder.AllLines2 = CableLayout.AllLines(db, tr);
                    ids = lead.Arguments.Select(finder.FindLineId).Where(IsValidId).ToList();
                    tr.Commit();
                }
                string result;
                // Two commands share the snap path. Only the second one supplies a midpoint, and
                // the first passes null.
                if (cmd == StringTable.GetString16653() || cmd == StringTable.GetString16654())
                {
                    Point3d? mid = null;
                    if (cmd == StringTable.GetString16654())
                    {
                        // This needs at least one resolved id. The midpoint is taken at half the
                        // polyline's length: a 40-unit guide gives the point at distance 20.
                        using var tr = db.TransactionManager.StartTransaction();
                        var guide = (Polyline)tr.GetObject(ids[0], OpenMode.ForRead);
                        mid = guide.GetPointAtDist(guide.Length / 2);
                        tr.Commit();
                    }
                    List<KlLineRecord> snap;
                    KlLineRecord removed;
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // CollectSnapLines returns the snapped lines and reports the removed line
                        // through its out parameter. Both are used only after this transaction has
                        // committed.
                        snap = Commands.CollectSnapLines(db, tr, s, ids, mid, out removed);
                        tr.Commit();
                    }
                    // The run is described only when a line was removed and at least two lines
                    // remain in the snap set; otherwise a fixed message is reported.
                    result = removed != null && snap.Count >= 2
                        ? $"{StringTable.GetString481()}{string.Join(StringTable.GetString223(), snap.Select(ReadLineName))}{StringTable.GetString2096()}{removed.Name}{StringTable.GetString1376()}"
                          + Commands.DescribeLeadRun(db, s, snap.Select(ReadLineId).ToList(), removed.Id)
                        : StringTable.GetString16655();
                }
                else if (cmd == StringTable.GetString16656())
                {
                    // When the report text is null or empty, the reason given by BuildLeadReport
                    // is appended to a fixed message, so the step never logs a blank result.
                    var text = Commands.BuildLeadReport(db, s, ids, null, 1, out var reason);
                    result = text != null && text.Length > 0 ? text : StringTable.GetString16657() + reason;
                }
                else if (cmd == StringTable.GetString16658())
                {
                    // This command only records the step. Its effect comes from the layer sync and
                    // the report pass that follow every step.
                    result = StringTable.GetString30();
                }
                else if (cmd == StringTable.GetString13600())
                {
                    // TkLog is given a fresh list only for this sync and is reset to null
                    // afterwards. Only the entries accepted by StartsWithPrefix3 are reported.
                    CableLayout.TkLog = new List<string>();
                    Commands.SyncDrawingLayers(db, s);
                    result = StringTable.GetString16659()
                        + string.Join(StringTable.GetString13192(), CableLayout.TkLog.Where(StartsWithPrefix3));
                    CableLayout.TkLog = null;
                }
                else if (cmd == StringTable.GetString16660())
                {
                    using var tr = db.TransactionManager.StartTransaction();
                    // CalculateAll runs first because the Substations, Whole and WholeProblems
                    // collections read below are taken from NetCalc after it.
                    NetCalc.CalculateAll(db, tr, s);
                    var lines = new List<string>();
                    var subs = NetCalc.Substations.ToList();
                    // BuildSummaryRow supplies the dictionary key and EntryKey supplies the value.
                    // The keys are later looked up by substation Id. As with any ToDictionary, a
                    // duplicate key throws.
                    var whole = NetCalc.Whole.ToDictionary(BuildSummaryRow, EntryKey);
                    var problems = NetCalc.WholeProblems.ToDictionary(DescribePointGroup, FormatCountEntry);
                    foreach (var sub in subs)
                    {
                        var busFilter = new BusSectionFilter();
                        busFilter.Substation = sub;
                        // A substation with no summary entry or no problem entry gets null for
                        // that argument.
                        var block = Commands.LoadTable(sub, NetCalc.Reference.ULineKv,
                            whole.TryGetValue(sub.Id, out var wholeResult) ? wholeResult : null,
                            problems.TryGetValue(sub.Id, out var problem) ? problem : null);
                        lines.Add($"{StringTable.GetString16661()}{sub.Name}{StringTable.GetString16662()}{string.Join(StringTable.GetString1377(), block.Head)}{StringTable.GetString482()}");
                        foreach (string[] row in block.Rows)
                            lines.Add(StringTable.GetString2882() + string.Join(StringTable.GetString1377(), row));
                        // The substation Id is parsed as a hexadecimal handle, so "1A3" becomes
                        // handle 419. If no object has that handle, the bus-section rows for this
                        // substation are skipped.
                        if (db.TryGetObjectId(new Handle(long.Parse(sub.Id, NumberStyles.HexNumber)), out var tpId))
                        {
                            var tp = FeedChecks.Read(tr, tpId);
                            if (tp != null)
                            {
                                // Only the loads accepted by this substation's busFilter are
                                // listed, each with its section and emergency value.
                                foreach (var load in Commands.BuildSheetModel(db, tr, s, tp).Loads.Where(busFilter.IsBusSection))
                                    lines.Add($"{StringTable.GetString16663()}{load.Section}{StringTable.GetString1342()}{load.Emergency}");
                            }
                        }
                    }
                    // The separator also comes before the first line, so every row of the block
                    // starts with it.
                    result = StringTable.GetString63() + string.Join(StringTable.GetString63(), lines);
                    tr.Commit();
                }
                else if (cmd == StringTable.GetString16664())
                {
                    var matcher = new FirstLineMatcher();
                    // The first argument has the form name@vertex@dx x dy. For example,
                    // "L1@2@3x-4" gives vertex 2 and delta (3, -4).
                    matcher.Names = (lead.Arguments.FirstOrDefault() ?? StringTable.GetString30()).Split('@');
                    int vertex = int.Parse(matcher.Names[1], CultureInfo.InvariantCulture);
                    double[] delta = matcher.Names[2].Split('x').Select(ParseInvariant).ToArray();
                    // The deltas are in meters and are divided by the meters-per-unit factor,
                    // which defaults to 1. With k = 0.5, dx = 3 moves the vertex 6 drawing units.
                    double k = s.MetersPerUnit ?? 1;
                    // Before the edit, the vertex text of every line and trench is recorded by id.
                    // After the sync these are compared to find what moved with the edited line.
                    var grid = new Dictionary<ObjectId, string>();
                    ObjectId hostId;
                    string before;
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var anchor = CableLayout.Plan(db, tr, s);
                        var host = anchor.Lines.First(matcher.MatchesFirstLine);
                        hostId = host.Id;
                        foreach (var l in anchor.Lines) grid[l.Id] = Commands.DescribePolylineVertices(tr, l.Id);
                        foreach (var tn in anchor.Trenches) grid[tn.Id] = Commands.DescribePolylineVertices(tr, tn.Id);
                        var b = (Polyline)tr.GetObject(host.Id, OpenMode.ForWrite);
                        var at = b.GetPoint2dAt(vertex);
                        var fmt = StringTable.GetString2051();
                        before = at.X.ToString(fmt) + StringTable.GetString149() + at.Y.ToString(fmt);
                        // Only the chosen vertex of the host polyline changes. The old position is
                        // kept in before for the result.
                        b.SetPointAt(vertex, new Point2d(at.X + delta[0] / k, at.Y + delta[1] / k));
                        tr.Commit();
                    }
                    // The sync reads these shared flags: only the host counts as user-edited,
                    // trench following is on, and any earlier lone-edit offer is cleared. The
                    // finally block resets the following flag and the edited set even when Sync
                    // throws.
                    CableLayout.FollowLog = new List<string>();
                    EditState.UserEdited = new HashSet<ObjectId> { hostId };
                    EditState.LoneEditOffer = null;
                    CableLayout.FollowTrenchEdits = true;
                    List<string> syncLog;
                    try
                    {
                        // The sync runs in a new transaction after the edit has committed, so it
                        // works from the moved vertex.
                        using var t2 = db.TransactionManager.StartTransaction();
                        syncLog = CableLayout.Sync(db, t2, s);
                        t2.Commit();
                    }
                    finally
                    {
                        CableLayout.FollowTrenchEdits = false;
                        EditState.UserEdited = null;
                    }
                    // The follow log and the offer are copied out and then cleared, so later steps
                    // start with empty static state.
                    var log = CableLayout.FollowLog.Where(LacksMarker).ToList();
                    CableLayout.FollowLog = null;
                    var offer = EditState.LoneEditOffer;
                    EditState.LoneEditOffer = null;
                    var drag = new List<string>();
                    // Only ids present in the snapshot are compared, so objects first created by
                    // the sync never appear in the drag list. Trench names get a prefix to tell
                    // them apart from line names.
                    using (var t3 = db.TransactionManager.StartTransaction())
                    {
                        var after = CableLayout.Plan(db, t3, s);
                        foreach (var l in after.Lines)
                            if (grid.TryGetValue(l.Id, out var was) && was != Commands.DescribePolylineVertices(t3, l.Id)) drag.Add(l.Name);
                        foreach (var tn in after.Trenches)
                            if (grid.TryGetValue(tn.Id, out var was) && was != Commands.DescribePolylineVertices(t3, tn.Id))
                                drag.Add(StringTable.GetString16665() + tn.Name);
                        t3.Commit();
                    }
                    // When there was no lone-edit offer, a fallback text stands in for it. At most
                    // six follow-log entries are shown.
                    result = $"{StringTable.GetString11512()}{vertex}{StringTable.Text710()}{before}{StringTable.GetString16666()}{matcher.Names[0]}{StringTable.GetString3961()}{matcher.Names[2]}"
                        + $"{StringTable.GetString16667()}{string.Join(StringTable.GetString223(), drag)}{StringTable.GetString6660()}{string.Join(StringTable.GetString1377(), syncLog)}"
                        + $"{StringTable.GetString16668()}{(offer.HasValue ? offer.Value.Item3 : StringTable.GetString522())}"
                        + $"{StringTable.GetString16669()}{string.Join(StringTable.GetString1377(), log.Take(6))}";
                }
                else if (cmd == StringTable.GetString16670())
                {
                    var job = new MoveJob();
                    job.Filter = lead;
                    // The first argument has the form name@along@offset, with both values in
                    // meters.
                    job.Names = (lead.Arguments.FirstOrDefault() ?? StringTable.GetString30()).Split('@');
                    double along = double.Parse(job.Names[1], CultureInfo.InvariantCulture);
                    double offset = double.Parse(job.Names[2], CultureInfo.InvariantCulture);
                    int added = 0;
                    int dropped = 0;
                    string notes = StringTable.GetString30();
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var host = CableLayout.AllLines(db, tr).First(job.MatchesFirstName);
                        job.lineId = host.Id;
                        var pl = (Polyline)tr.GetObject(host.Id, OpenMode.ForWrite);
                        // The distance along the line and the offset are converted to drawing
                        // units. The normal (-y, x) is the tangent turned 90 degrees
                        // counter-clockwise. With tangent (1,0), an offset of 2 m and k = 0.5, the
                        // new point lies 4 units above the line.
                        double dist = along / (s.MetersPerUnit ?? 1);
                        var at = pl.GetPointAtDist(dist);
                        var dir = pl.GetFirstDerivative(pl.GetParameterAtPoint(at)).GetNormal();
                        var normal = new Vector3d(-dir.Y, dir.X, 0);
                        job.moved = at + normal * (offset / (s.MetersPerUnit ?? 1));
                        // The integer part of the parameter is the segment the point lies on. A
                        // parameter of 2.4 gives index 3, which puts the new vertex between
                        // vertices 2 and 3. A bulge of 0 keeps both new segments straight.
                        int index = (int)Math.Floor(pl.GetParameterAtPoint(at)) + 1;
                        pl.AddVertexAt(index, new Point2d(job.moved.X, job.moved.Y), 0, 0, 0);
                        tr.Commit();
                    }
                    // Trench following is switched on only while this layer sync runs, and the
                    // finally block switches it off even when the sync throws.
                    CableLayout.FollowLog = new List<string>();
                    CableLayout.FollowTrenchEdits = true;
                    try
                    {
                        Commands.SyncDrawingLayers(db, s);
                    }
                    finally
                    {
                        CableLayout.FollowTrenchEdits = false;
                    }
                    var log = CableLayout.FollowLog.Where(LacksToken).ToList();
                    CableLayout.FollowLog = null;
                    // MoveScope holds the moved point and the transaction for the near-member
                    // test. The finally block disposes the transaction on every path, and it is
                    // committed only when the report is built without error.
                    var scope = new MoveScope();
                    scope.MovedState = job;
                    scope.Transaction2 = db.TransactionManager.StartTransaction();
                    try
                    {
                        var plan = CableLayout.Plan(db, scope.Transaction2, s);
                        var tn = plan.Trenches.FirstOrDefault(job.ContainsLine);
                        if (tn == null)
                        {
                            result = StringTable.GetString16671();
                        }
                        else
                        {
                            // The closest point is taken on the trench itself, not on its
                            // extension. The gap is converted back to meters.
                            var cp = ((Polyline)scope.Transaction2.GetObject(tn.Id, OpenMode.ForRead)).GetClosestPointTo(job.moved, false);
                            double off = cp.DistanceTo(job.moved) * (s.MetersPerUnit ?? 1);
                            // The count is the number of trench members that
                            // scope.IsNearMovedPoint treats as near the inserted point, out of all
                            // members.
                            int near = tn.Members.Count(scope.IsNearMovedPoint);
                            result = $"{StringTable.GetString16672()}{added}{StringTable.GetString559()}{dropped}{StringTable.GetString16673()}{notes.Trim()}"
                                + $"{StringTable.GetString16674()}{CableLayout.TrenchShown(plan, tn)}{StringTable.GetString16675()}{off.ToString(StringTable.GetString2051())}"
                                + $"{StringTable.GetString16676()}{near}{StringTable.GetString559()}{tn.Members.Count}{StringTable.GetString4908()}{Commands.ListUnusedItems(db, s)}{StringTable.GetString644()}"
                                + (log.Count > 0 ? StringTable.GetString16669() + string.Join(StringTable.GetString1377(), log.Take(4)) : StringTable.GetString30());
                        }
                        scope.Transaction2.Commit();
                    }
                    finally
                    {
                        scope.Transaction2?.Dispose();
                    }
                }
                else if (cmd == StringTable.GetString16677())
                {
                    var nearby = new NearbyJob();
                    using var tr = db.TransactionManager.StartTransaction();
                    var plan = CableLayout.Plan(db, tr, s);
                    double k = s.MetersPerUnit ?? 1;
                    // The target is the first plan line accepted by the lead filter, and every
                    // other plan line is tested against it.
                    nearby.Target = plan.Lines.First(lead.MatchesLeadName);
                    var targetLine = (Polyline)tr.GetObject(nearby.Target.Id, OpenMode.ForRead);
                    var lines = new List<string>();
                    foreach (var other in plan.Lines.Where(nearby.IsOtherLine))
                    {
                        var otherLine = (Polyline)tr.GetObject(other.Id, OpenMode.ForRead);
                        // The thresholds are given in meters and converted with ToUnits. The
                        // summed results are multiplied by k to report meters again.
                        var first = KlStack.Near(targetLine, otherLine, s.ToUnits(1), s.ToUnits(0.25), s.ToUnits(5), s.ToUnits(5));
                        var second = KlStack.Near(targetLine, otherLine, s.ToUnits(1), s.ToUnits(0.25), s.ToUnits(5), s.ToUnits(5));
                        // A line is listed only when at least one of the two searches returns
                        // something.
                        if (first.Count + second.Count != 0)
                        {
                            // A reserve link in either direction wins over a side-by-side link.
                            // When neither holds, the fallback text is used and no relation suffix
                            // is added.
                            string relation = other.Id == nearby.Target.ReserveId || other.ReserveId == nearby.Target.Id
                                ? StringTable.GetString3481()
                                : nearby.Target.Beside.Contains(other.Id) || other.Beside.Contains(nearby.Target.Id)
                                    ? StringTable.GetString16678()
                                    : StringTable.GetString30();
                            lines.Add($"{other.Name}{StringTable.GetString16679()}{1.0}{StringTable.GetString2160()}{(first.Sum(GetInstallationName) * k).ToString(StringTable.GetString1718())}"
                                + $"{StringTable.GetString16680()}{1.0}{StringTable.GetString2160()}{(second.Sum(HeadColumnsAllMatch) * k).ToString(StringTable.GetString1718())}"
                                + $"{StringTable.GetString1912()}{(relation.Length > 0 ? StringTable.GetString16681() + relation : StringTable.GetString30())}");
                        }
                    }
                    // When no other line is near the target, a single fixed message is reported.
                    result = lines.Count == 0 ? StringTable.GetString16682() : string.Join(StringTable.GetString1377(), lines);
                    tr.Commit();
                }
                else if (cmd == StringTable.GetString2047())
                {
                    var filter = new NameMatchFilter();
                    // The argument has the form name@distance@radius, in meters. The distance is
                    // clamped to the line length, so a station past the end uses the end point.
                    filter.Names = (lead.Arguments.FirstOrDefault() ?? StringTable.GetString30()).Split('@');
                    using var tr = db.TransactionManager.StartTransaction();
                    var host = CableLayout.AllLines(db, tr).First(filter.MatchesFirstName);
                    var hl = (Polyline)tr.GetObject(host.Id, OpenMode.ForRead);
                    double k = s.MetersPerUnit ?? 1;
                    var at = hl.GetPointAtDist(Math.Min(hl.Length, double.Parse(filter.Names[1], CultureInfo.InvariantCulture) / k));
                    double radius = double.Parse(filter.Names[2], CultureInfo.InvariantCulture) / k;
                    var plan = CableLayout.Plan(db, tr, s);
                    var lines = new List<string>();
                    var boxes = new List<(string Text, Point2d[] Corners)>();
                    var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    foreach (ObjectId id in modelSpace)
                    {
                        var note = new TextNote();
                        // Checking the DXF class name first means only text objects of that class
                        // are opened at all.
                        if (id.ObjectClass.DxfName != StringTable.GetString5047()) continue;
                        note.Note = tr.GetObject(id, OpenMode.ForRead) as MText;
                        // A note is kept only when it is MText, NzStore.Kind returns the expected
                        // value, and it lies within the radius of the station point.
                        if (note.Note == null || NzStore.Kind(tr, note.Note) != StringTable.GetString4283()
                            || note.Note.Location.DistanceTo(at) > radius)
                            continue;
                        var data = NzStore.Read(tr, note.Note);
                        var key = data?.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
                        // Only the part of the key before the first ';' is used: "T7;x" gives
                        // "T7". A missing key falls back to the StringTable text.
                        note.TrenchKey = key.Split(';')[0];
                        var sections = plan.Sections.Where(note.MatchesSection).Select(FormatSectionRange);
                        lines.Add($"{StringTable.GetString205()}{note.Note.Text}{StringTable.GetString3317()}{(note.Note.Location.DistanceTo(at) * k).ToString(StringTable.GetString1718())}"
                            + $"{StringTable.GetString16683()}{note.TrenchKey}{StringTable.GetString1342()}{string.Join(StringTable.GetString223(), sections)}");
                        var corners = note.Note.GetBoundingPoints();
                        // Boxes are kept only when four bounding points are returned. They are
                        // reordered 0,1,3,2 so that consecutive corners run around the rectangle
                        // for PolygonsOverlap.
                        if (corners.Count == 4)
                            boxes.Add((note.Note.Text, new[] { corners[0], corners[1], corners[3], corners[2] }.Select(ToPoint2d).ToArray()));
                    }
                    var overlaps = new List<string>();
                    // Each unordered pair is tested once because j starts after i. With 4 boxes
                    // this makes 6 tests.
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        for (int j = i + 1; j < boxes.Count; j++)
                        {
                            if (Commands.PolygonsOverlap(boxes[i].Corners, boxes[j].Corners))
                                overlaps.Add($"{StringTable.GetString205()}{boxes[i].Text}{StringTable.GetString5048()}{boxes[j].Text}{StringTable.GetString644()}");
                        }
                    }
                    // The overlap count line is always added, even when it is zero.
                    lines.Add($"{StringTable.GetString9838()}{overlaps.Count}"
                        + (overlaps.Count > 0 ? StringTable.GetString1342() + string.Join(StringTable.GetString223(), overlaps) : StringTable.GetString30()));
                    result = string.Join(StringTable.GetString1377(), lines);
                    tr.Commit();
                }
                else if (cmd == StringTable.GetString16684())
                {
                    var nameFilter = new FirstNameFilter();
                    // The argument has the form name@along@half, in meters. The reported window is
                    // a square of side 2*half around the station point. A point at (100,50) with
                    // half = 10 gives (90,40) to (110,60).
                    nameFilter.Names = (lead.Arguments.FirstOrDefault() ?? StringTable.GetString30()).Split('@');
                    using var tr = db.TransactionManager.StartTransaction();
                    var host = CableLayout.AllLines(db, tr).First(nameFilter.MatchesLineName);
                    var hl = (Polyline)tr.GetObject(host.Id, OpenMode.ForRead);
                    double k = s.MetersPerUnit ?? 1;
                    double along = double.Parse(nameFilter.Names[1], CultureInfo.InvariantCulture) / k;
                    double half = double.Parse(nameFilter.Names[2], CultureInfo.InvariantCulture) / k;
                    var at = hl.GetPointAtDist(Math.Min(hl.Length, along));
                    // The UCS is reset to world and the view twist to zero so that the printed
                    // world-coordinate window lines up with the screen. Any failure while changing
                    // the view is ignored.
                    Commands.Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
                    try
                    {
                        var view = Commands.Doc.Editor.GetCurrentView();
                        view.ViewTwist = 0;
                        Commands.Doc.Editor.SetCurrentView(view);
                    }
                    catch
                    {
                    }
                    result = $"{StringTable.GetString11533()}{Commands.FormatRounded(at.X - half)}{StringTable.GetString149()}{Commands.FormatRounded(at.Y - half)}"
                        + $"{StringTable.GetString150()}{Commands.FormatRounded(at.X + half)}{StringTable.GetString149()}{Commands.FormatRounded(at.Y + half)}{StringTable.GetString16685()}";
                    tr.Commit();
                }
                else if (cmd == StringTable.GetString16686())
                {
                    using var tr = db.TransactionManager.StartTransaction();
                    // Only remarks accepted by RemarkMatches2 are counted as picked, and at most
                    // four of them are printed.
                    var remarks = Commands.BuildRemarks(db, tr, s, false, out var summary, true, false);
                    var picked = remarks.Where(RemarkMatches2).ToList();
                    result = $"{summary}{StringTable.GetString3044()}{remarks.Count}{StringTable.GetString16687()}{picked.Count}"
                        + string.Concat(picked.Take(4).Select(PrefixRemarkText));
                    tr.Commit();
                }
                else if (cmd == StringTable.GetString16688())
                {
                    var lineFilter = new LineNameFilter();
                    string arg = lead.Arguments.FirstOrDefault() ?? StringTable.GetString30();
                    int sep = arg.IndexOf('@');
                    lineFilter.LineName = sep > 0 ? arg.Substring(0, sep) : arg;
                    double station = sep > 0 ? double.Parse(arg.Substring(sep + 1), CultureInfo.InvariantCulture) : 0;
                    using var tr = db.TransactionManager.StartTransaction();
                    var plan = CableLayout.Plan(db, tr, s);
                    var host = plan.Lines.First(lineFilter.MatchesLine);
                    var hl = (Polyline)tr.GetObject(host.Id, OpenMode.ForRead);
                    var point = hl.GetPointAtDist(Math.Min(hl.Length, station / (s.MetersPerUnit ?? 1)));
                    // When no segment is found at the station, only the reason is reported and
                    // nothing is inserted.
                    var segment = KlSection.SegmentAt(plan, host.Id, station, out var trenchSettings, out var why);
                    if (segment == null)
                    {
                        result = StringTable.GetString10864() + why;
                    }
                    else
                    {
                        var scale = new SectionScale();
                        var section = KlSection.Build(tr, plan, segment, trenchSettings, point, s, host.Id);
                        // Up to 3 pairs or neighbours are sought. Warnings from the pairing and
                        // from the sibling searches all go into the section's warning list.
                        var pair = KlSection.PairAt(tr, plan, host.Id, point, segment, s, 3, out var pairWarning);
                        if (pairWarning.Length > 0)
                            section.Warnings.Add(pairWarning);
                        var siblings = KlSection.LayoutSiblings(tr, plan, host.Id, point, segment, s, section.Warnings);
                        siblings.AddRange(KlSection.NeighboursAt(tr, plan, host.Id, point, segment, s, 3, pair, section.Warnings));
                        // The drawing extents are used when they are valid; otherwise a 0 to 100
                        // square stands in. The section is placed to the right of the drawing,
                        // CoaxialDupM meters past its right edge.
                        var drawn = db.Extmax.X > db.Extmin.X
                            ? new Extents3d(db.Extmin, db.Extmax)
                            : new Extents3d(Point3d.Origin, new Point3d(100, 100, 0));
                        var origin = new Point3d(drawn.MaxPoint.X + s.ToUnits(CoaxialDupM), drawn.MaxPoint.Y, 0);
                        scale.Scale = s.ToUnits(0.001) * KlSection.PlanScale(s) / CoaxialDupM;
                        // DrawingMath.Override is 0 only during the insert and is restored to null
                        // in finally, even when the insert throws.
                        DrawingMath.Override = 0;
                        try
                        {
                            KlSection.Insert(db, tr, section, origin, scale.Scale, 20, s, segment.TrenchId, true, pair, point, host.Id, siblings);
                        }
                        finally
                        {
                            DrawingMath.Override = null;
                        }
                        Commands.Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
                        try
                        {
                            var view = Commands.Doc.Editor.GetCurrentView();
                            view.ViewTwist = 0;
                            Commands.Doc.Editor.SetCurrentView(view);
                        }
                        catch
                        {
                        }
                        // The frame starts from the section extents. It widens left and right by
                        // the largest pair width on each side, or 0 if there is none. Its bottom
                        // drops 3 text heights per pair and its top rises 3 text heights. Two
                        // pairs with a text height of 0.5 lower the bottom by 3 units.
                        double textHeight = s.ToUnits(s.TextHeightM);
                        var (left, right, top, bottom) = KlSection.Extents(section, scale.Scale, textHeight);
                        var pairs = siblings.Concat(pair != null ? new[] { pair } : Array.Empty<KlSection.Pair>()).ToList();
                        double leftExtra = pairs.Where(IsLeft).Select(scale.WeightedWidth).DefaultIfEmpty(0).Max();
                        double rightExtra = pairs.Where(IsRight).Select(scale.WeightedSpan).DefaultIfEmpty(0).Max();
                        var box = new Extents3d(
                            origin + new Vector3d(-left - leftExtra, -bottom - pairs.Count * 3 * textHeight, 0),
                            origin + new Vector3d(right + rightExtra, top + 3 * textHeight, 0));
                        // The printed window adds 1 m of margin on every side of the computed
                        // frame.
                        result = $"{StringTable.GetString4350()}{section.Title}{StringTable.LookupString16595()}{string.Join(StringTable.GetString223(), section.Cables.Select(FormatCableLabel2))}"
                            + $"{StringTable.LoadString11216()}{(pair == null ? StringTable.GetString522() : pair.Caption)}"
                            + $"{StringTable.GetString16689()}{string.Join(StringTable.GetString1377(), siblings.Select(FormatPairCaption))}"
                            + $"{StringTable.GetString6660()}{string.Join(StringTable.GetString1377(), section.Warnings)}{StringTable.GetString63()}"
                            + $"{StringTable.GetString11533()}{Commands.FormatPrecise(box.MinPoint.X - s.ToUnits(1))}{StringTable.GetString149()}{Commands.FormatPrecise(box.MinPoint.Y - s.ToUnits(1))}"
                            + $"{StringTable.GetString150()}{Commands.FormatPrecise(box.MaxPoint.X + s.ToUnits(1))}{StringTable.GetString149()}{Commands.FormatPrecise(box.MaxPoint.Y + s.ToUnits(1))}{StringTable.GetString16596()}";
                    }
                    tr.Commit();
                }
                else
                {
                    // An unrecognised command is logged with a fixed message, but it still gets
                    // the layer sync and report pass below.
                    result = StringTable.GetString16690();
                }
                // The layers are synced after every step, so each report pass and each later step
                // sees the drawing after the sync.
                Commands.SyncDrawingLayers(db, s);
                // Each log line holds a prefix, the raw script entry, a separator and the step's
                // result.
                report.Log.AppendLine($"{StringTable.GetString2883()}{line}{StringTable.GetString1342()}{result}");
                report.RunReport(string.Concat(StringTable.GetString16691(), line, StringTable.GetString644()));
            }
            // The log goes to the folder named by the environment variable, or to the temp folder
            // when it is unset or empty. It is written as UTF-8 with a byte-order mark and
            // replaces any earlier file of the same name.
            var folder = Environment.GetEnvironmentVariable(StringTable.GetString2088());
            File.WriteAllText(
                Path.Combine(folder != null && folder.Length > 0 ? folder : Path.GetTempPath(), StringTable.GetString16692()),
                report.Log.ToString(), new UTF8Encoding(true));
        }
    }
}
