/*
 * Self-test routines that each take a drawing database and a four-string row callback, run
 * quantity, soil-group, cable-clearance and pole-route logic against it, and report labelled
 * results through the callback. Checks that need geometry draw lines or routes to the right of the
 * current drawing extents, commit them, then re-read the plan, poles or protocol in fresh
 * transactions. The soil-group check changes project settings and one line's own value, then
 * resets both. The routines share no state with each other; each one opens and commits its own
 * transactions.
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

namespace Ixdavel.Acad {

public partial class Commands {


    /// <summary>
    /// Reads several quantity tables in one read-only pass and reports their merged rows, the rows
    /// before a marker row, sums after it, and total widths.
    /// </summary>
    private static void ReportQuantities(Autodesk.AutoCAD.DatabaseServices.Database db, Action<string, string, string, string> row) {
        var quantities = new QuantityContext();
        // The open-close transaction is never committed and is disposed when the method returns;
        // it is used only for reads.
        ProjectSettings s = ProjectSettings.Load(db); using var tr = db.TransactionManager.StartOpenCloseTransaction();
        DocTable table = VliWorks.Table(db, tr, s, true), works = CrossingMarks.Works(db, tr, s, true); quantities.all = CrossingMarks.WorksAll(db, tr, s);
        // wi is the index of the first row whose second column matches, or -1 when none does.
        int wi = quantities.all.Rows.FindIndex(DelegateCache.Instance.SecondColumnMatches);
        var sum = CrossingMarks.CollectPoleRises(db, tr, CableLayout.AllLines(db, tr));
        string kv = MergeConnectedLines(sum.Select(DelegateCache.Instance.BuildSummaryRow));
        row(StringTable.btN(), StringTable.btn(), kv, MergeConnectedLines(table.Rows)); row(StringTable.btN(), StringTable.btO(), kv, MergeConnectedLines(works.Rows)); row(StringTable.btN(), StringTable.bto(), kv, MergeConnectedLines(quantities.all.Rows));
        // Math.Max turns a missing marker (-1) into Take(0), which gives an empty list; with wi =
        // 4 the first four rows are merged.
        row(StringTable.btN(), StringTable.btP(), StringTable.btp(), MergeConnectedLines(quantities.all.Rows.Take(Math.Max(0, wi))));
        row(StringTable.btQ(), StringTable.btq(), StringTable.btR(), string.Join(StringTable.sf(), quantities.all.Sections.OrderBy(x => x).Select(quantities.ReadSecondColumn)));
        // Skip with a negative count skips nothing, so with no marker the whole list is searched.
        string[]? work = quantities.all.Rows.Skip(wi).FirstOrDefault(DelegateCache.Instance.SecondColumnEqualsCa);
        double work_sum = quantities.all.Rows.Skip(wi).Where(DelegateCache.Instance.SecondColumnIsKnown).Sum(r => ParseRowValue(r));
        // When no matching row exists, a fixed placeholder stands in for the single value while
        // the sum is still reported.
        row(StringTable.btr(), StringTable.btS(), work == null ? StringTable.aHq() : App.Num(ParseRowValue(work), StringTable.eX()), App.Num(work_sum, StringTable.eX()));
        row(StringTable.btQ(), StringTable.bts(), StringTable.btT(), App.Num(quantities.all.Widths.Sum(), StringTable.GetString342()));
    }

    /// <summary>
    /// Loads rows three times, first with no project soil group, then with group 2, then with a
    /// per-line override of 3 on one trench line. It reports each result and the totals with and
    /// without the override.
    /// </summary>
    private static void RunSoilGroupCheck(Autodesk.AutoCAD.DatabaseServices.Database db, Action<string, string, string, string> row) {
        DatabaseHolderMg context = default; context.db = db;
        // The previous project value is kept so the finally block can restore it even if a step
        // throws.
        ProjectSettings s0 = ProjectSettings.Load(context.db); int? prev = s0.SoilGroup; s0.SoilGroup = null; s0.Save(context.db);
        try {
        List<string[]> noGroup = LoadRows(ref context); row(StringTable.btt(), StringTable.btU(), StringTable.aYM(), DescribeIdList(noGroup));
        s0.SoilGroup = 2; s0.Save(context.db);
        List<string[]> group2 = LoadRows(ref context); row(StringTable.btt(), StringTable.btu(), StringTable.btV(), DescribeIdList(group2));
        ObjectId route_id;
        using (var tmp_range = context.db.TransactionManager.StartTransaction()) {
            var match = new SegmentContext2();
            KlPlan p0 = CableLayout.Plan(context.db, tmp_range, s0);
            // First throws when no segment is diggable; the finally block then still restores the
            // project setting.
            match.Segment = p0.Segments.First(DelegateCache.Instance.IsDiggableTrench);
            KlLineRecord route_soil = p0.Lines.First(match.IsInSegmentTrench);
            // The change is committed before LoadRows so the next load sees the override, and
            // route_id keeps the line so it can be found again to undo it.
            route_id = route_soil.Id; route_soil.Own.SoilGroup = 3; CableLayout.WriteLine(tmp_range, route_soil); tmp_range.Commit();
        }
        List<string[]> lineGroup = LoadRows(ref context); row(StringTable.btt(), StringTable.btv(), StringTable.btW(), DescribeIdList(lineGroup));
        // Compares the total amount of the baseline run with the override run; the group-2 run is
        // only listed.
        row(StringTable.btt(), StringTable.btw(), App.Num(noGroup.Sum(r => ParseRowAmount(r)), StringTable.eX()) + StringTable.BQu(), App.Num(lineGroup.Sum(r => ParseRowAmount(r)), StringTable.eX()) + StringTable.BQu());
        using (var tmp_info = context.db.TransactionManager.StartTransaction()) {
            // Clears the line's own soil group by re-reading it by id in a new transaction.
            KlLineRecord route_off = CableLayout.ReadLine(tmp_info, route_id); route_off.Own.SoilGroup = null; CableLayout.WriteLine(tmp_info, route_off); tmp_info.Commit();
        }
        } finally { s0.SoilGroup = prev; s0.Save(context.db); }
    }

    /// <summary>
    /// Draws pairs of nearby test lines, runs DescribeLayout on each pair with a given size and
    /// range, and writes trench rows and a size-text check for each case.
    /// </summary>
    private static void ReportCableClearance(Autodesk.AutoCAD.DatabaseServices.Database db, Action<string, string, string, string> row) {
        var context = new ClearanceContext();
        context.Database = db; context.row = row; context.Settings = ProjectSettings.Load(context.Database); context.Norms = CableLayout.Reference.Norms;
        // Geometry starts 9000 units right of the drawing's maximum X, or right of 0 when the
        // extents lie left of the origin, so it does not overlap existing entities.
        context.OriginX = Math.Max(context.Database.Extmax.X, 0) + context.Settings.ToUnits(9000);
        KlLineRecord segc_ln, doc_ln, arrows, arrow_ref, mk;
        using (var tr_num = context.Database.TransactionManager.StartTransaction()) {
            var ms = (BlockTableRecord)tr_num.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.Database), OpenMode.ForWrite);
            // Each pair is a main line plus a neighbour offset slightly in Y; ToPoint places them
            // relative to OriginX.
            segc_ln = context.CreateLine(tr_num, ms, context.ToPoint(0, 0), context.ToPoint(100, 0)); doc_ln = context.CreateLine(tr_num, ms, context.ToPoint(0, .5), context.ToPoint(100, .5));
            arrows = context.CreateLine(tr_num, ms, context.ToPoint(0, 30), context.ToPoint(100, 30)); arrow_ref = context.CreateLine(tr_num, ms, context.ToPoint(CoaxialDupM, 30.1), context.ToPoint(60, 30.1));
            context.Line34 = context.CreateLine(tr_num, ms, context.ToPoint(0, 60), context.ToPoint(100, 60)); mk = context.CreateLine(tr_num, ms, context.ToPoint(0, 60.3), context.ToPoint(100, 60.3));
            tr_num.Commit();
        }
        (int ln, string kr_txt) = CableSizeInfo(segc_ln, .5);
        // Math.Max(5d, 1d) evaluates to 5; the neighbour's id is passed as the line to compare
        // against.
        DescribeLayout(context.Database, context.Settings, new List<KlLineRecord> { segc_ln, doc_ln }, segc_ln, 0, context.MeasureLength(segc_ln), 100, true, null, out bool found, Math.Max(5d, 1d), new List<ObjectId> { doc_ln.Id }, ln, false, false);
        // The last flag is true when the computed size is below the norm's minimum clearance.
        context.WriteTrenchRows(StringTable.btX(), segc_ln.Id, ln, ln < context.Norms.CableClearMinMm);
        // Both result columns get the same label when the size text holds the computed size
        // between the two marker strings; otherwise the raw text is shown.
        row(StringTable.btx(), StringTable.btY(), kr_txt.Contains(StringTable.bty() + ln + StringTable.BfQ()) ? StringTable.btZ() : StringTable.qd(), kr_txt.Contains(StringTable.bty() + ln + StringTable.BfQ()) ? StringTable.btZ() : kr_txt);
        int ahn = CableSizeInfo(arrows, .1).Item1;
        // The range runs from CoaxialDupM to 60, matching the X extent of arrow_ref; Math.Max(5d,
        // 0.6) evaluates to 5.
        DescribeLayout(context.Database, context.Settings, new List<KlLineRecord> { arrows, arrow_ref }, arrows, context.Settings.ToUnits(CoaxialDupM), context.Settings.ToUnits(60), 40, true, null, out found, Math.Max(5d, 0.6), new List<ObjectId> { arrow_ref.Id }, ahn, false, false);
        context.WriteTrenchRows(StringTable.btz(), arrows.Id, ahn, true);
        // A fixed size of 300 is passed instead of a computed one, with no neighbour id list.
        DescribeLayout(context.Database, context.Settings, new List<KlLineRecord> { context.Line34, mk }, context.Line34, 0, context.MeasureLength(context.Line34), 100, true, null, out found, 5, null, 300, false, false);
        context.WriteTrenchRows(StringTable.bUA(), context.Line34.Id, 300, false);
        KlLineRecord st_ln;
        using (var tmp_dim = context.Database.TransactionManager.StartTransaction()) {
            var mst = (BlockTableRecord)tmp_dim.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.Database), OpenMode.ForWrite);
            // The extra line is committed before the plan is read so the plan includes it.
            st_ln = context.CreateLine(tmp_dim, mst, context.ToPoint(0, 60.6), context.ToPoint(100, 60.6)); tmp_dim.Commit();
        }
        TrenchRecord tr_seg;
        using (var tmp_ext = context.Database.TransactionManager.StartOpenCloseTransaction()) {
            // First throws if no trench holds the new line.
            tr_seg = CableLayout.Plan(context.Database, tmp_ext, context.Settings).Trenches.First(context.ContainsLine);
        }
        // Runs with zero length and the found trench, then rows are written again under Line34 to
        // show how that trench is affected.
        DescribeLayout(context.Database, context.Settings, new List<KlLineRecord> { st_ln }, st_ln, 0, 0, 100, true, tr_seg, out found, 5, null, null, false, false);
        context.WriteTrenchRows(StringTable.bUa(), context.Line34.Id, 300, false);
    }

    /// <summary>
    /// Draws a two-vertex route, places poles on it, then changes the ground on two inner poles
    /// step by step and reports a summary after each step.
    /// </summary>
    private static void DrawPoleRoute(Autodesk.AutoCAD.DatabaseServices.Database db, Action<string, string, string, string> row) {
        IdListContext context = default; context.db = db;
        ProjectSettings prj = ProjectSettings.Load(context.db);
        // Starts 500 units right of the drawing extents, or right of 0 when they lie left of the
        // origin.
        double x = Math.Max(context.db.Extmax.X, 0) + prj.ToUnits(500);
        ObjectId route_id;
        using (var tr = context.db.TransactionManager.StartTransaction()) {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.db), OpenMode.ForWrite);
            var pl = new Polyline { LayerId = Drawing.EnsureLayer(context.db, tr, StringTable.Qy(), 5) };
            pl.AddVertexAt(0, new Point2d(x, prj.ToUnits(900)), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(x + prj.ToUnits(100), prj.ToUnits(900)), 0, 0, 0);
            route_id = ms.AppendEntity(pl);
            // The new polyline must be registered with the transaction, and MarkRoute and
            // PlacePoles run before the commit so they work on the same uncommitted entity.
            tr.AddNewlyCreatedDBObject(pl, true);
            Drawing.MarkRoute(tr, pl, 50, false, default(ObjectId), 4);
            Drawing.PlacePoles(context.db, tr, route_id, prj, true, 1, out Ixdavel.Core.Reference.SpanLookup _, out string _, false, null, null, null, null, null);
            tr.Commit();
        }
        List<PoleRecord> poles;
        using (var tr = context.db.TransactionManager.StartOpenCloseTransaction()) {
            // Poles are sorted by their second tuple value and reduced to the pole records.
            poles = Drawing.OwnPolesOnRoute(context.db, tr, (Polyline)tr.GetObject(route_id, OpenMode.ForRead), prj).OrderBy(p => p.Item2).Select(p => p.Item1).ToList();
        }
        // Takes the second and third poles; a route with fewer poles gives a shorter list without
        // error.
        context.ids = poles.Skip(1).Take(2).Select(DelegateCache.Instance.GetPoleObjectId2).ToList();
        string first = BuildPoleSummary(ref context);
        ApplyGroundToPoles(context.db, prj, context.ids, StringTable.anm());
        string second = BuildPoleSummary(ref context);
        ApplyGroundToPoles(context.db, prj, context.ids, StringTable.BCr());
        string third = BuildPoleSummary(ref context);
        // The fourth step applies the value to the first selected pole only; the fifth applies it
        // to both.
        ApplyGroundToPoles(context.db, prj, context.ids.Take(1).ToList(), StringTable.GetString30());
        string fourth = BuildPoleSummary(ref context);
        ApplyGroundToPoles(context.db, prj, context.ids, StringTable.GetString30());
        string fifth = BuildPoleSummary(ref context);
        row(StringTable.bUB(), StringTable.bUb(), StringTable.bUC(), first + StringTable.Fc() + second + StringTable.Fc() + third + StringTable.Fc() + fourth + StringTable.Fc() + fifth);
    }

    /// <summary>
    /// For two widths, builds a route, extends it from its last pole with slack across a gap, and
    /// reports end detection, route count change, pole types and slack notes. It then checks the
    /// protocol remark for a branch taken from a middle pole.
    /// </summary>
    private static void ReportPoleSpans(Autodesk.AutoCAD.DatabaseServices.Database db, Action<string, string, string, string> row) {
        var builder = new PoleRouteBuilder();
        builder.Database = db; builder.Settings = ProjectSettings.Load(builder.Database);
        builder.OriginX = Math.Max(builder.Database.Extmax.X, 0) + builder.Settings.ToUnits(500);
        foreach (double w in new[] { GeoCorridorM, 18d }) {
            var section = new BranchContext2(); section.Owner = builder;
            // Each width gets its own Y so the two test routes stay apart.
            double y = w < 15 ? 700 : 740;
            ObjectId o = section.Owner.CreateRouteFromPoints(new[] { section.Owner.ToPoint3d(0, y), section.Owner.ToPoint3d(60, y) });
            List<PoleRecord> k = section.Owner.RoutePoles(o);
            // The last pole is the reference; k[1] below needs at least two poles.
            section.ReferencePole = k[k.Count - 1];
            string lastEnd, innerEnd;
            using (var tr = section.Owner.Database.TransactionManager.StartOpenCloseTransaction()) {
                var end = FindRouteEnd(tr, section.ReferencePole, section.Owner.Settings);
                lastEnd = end != null && !end.AtStart ? StringTable.bUc() : StringTable.FB();
                innerEnd = FindRouteEnd(tr, k[1], section.Owner.Settings) == null ? StringTable.bUD() : StringTable.bUc();
            }
            int routesBefore = section.Owner.CountRoutes();
            string occ;
            using (var tr_num = section.Owner.Database.TransactionManager.StartTransaction()) {
                // The extension points sit 28 units apart after a gap of w beyond the end at 60;
                // for w = 18 they are at 78, 106 and 134.
                occ = ExtendRouteWithSlack(section.Owner.Database, tr_num, FindRouteEnd(tr_num, section.ReferencePole, section.Owner.Settings), section.ReferencePole.Position, new[] { section.Owner.ToPoint3d(60 + w, y), section.Owner.ToPoint3d(88 + w, y), section.Owner.ToPoint3d(116 + w, y) }, true, section.Owner.Settings);
                tr_num.Commit();
            }
            // Synchronises every route, with no filtering and no-op callbacks.
            Topology.SyncAll(section.Owner.Database, section.Owner.Settings, _ => true, _ => { }, _ => { });
            List<PoleRecord> nums = section.Owner.RoutePoles(o);
            PoleRecord? nearPole = nums.FirstOrDefault(section.IsNearReference);
            // When no pole is near the reference, at is -1 and sk stays null.
            int at = nearPole == null ? -1 : nums.IndexOf(nearPole);
            PoleRecord? sk = at >= 0 && at + 1 < nums.Count ? nums[at + 1] : null;
            // Poles beyond the original count are the ones added by the extension.
            string added = string.Join(StringTable.GetString223(), nums.Skip(k.Count).Select(DelegateCache.Instance.GetPoleNumber2));
            row(StringTable.bUd() + App.Num(w, StringTable.eW()) + StringTable.SU(), StringTable.bUE(), StringTable.bUe(), lastEnd + StringTable.GetString223() + innerEnd + StringTable.Fc() + (section.Owner.CountRoutes() - routesBefore) + StringTable.Fc() + (nearPole?.SlackAfter == true ? StringTable.FA() : StringTable.FB()) + StringTable.Fc() + (nearPole == null ? StringTable.qd() : PoleTypeCode(nearPole)) + StringTable.GetString223() + (sk == null ? StringTable.qd() : PoleTypeCode(sk)) + StringTable.Fc() + added);
            List<string> notes = nearPole == null || sk == null ? new List<string>() : section.Owner.FindMatchingSlack(nearPole.Number, sk.Number);
            section.lenText = StringTable.afK() + App.Num(w, StringTable.qB()) + StringTable.aWg();
            // The expected label depends on w > 15; the result is the matching label when a note
            // holds the exact length text, another label when a note holds only a length,
            // otherwise the slack message with one string replaced.
            row(StringTable.bUd() + App.Num(w, StringTable.eW()) + StringTable.SU(), StringTable.bUF(), w > 15 ? StringTable.afM() : StringTable.FB(), notes.Any(section.ContainsLengthText) ? StringTable.afM() : notes.Any(section.ContainsLength) ? StringTable.FB() : StringTable.bUf() + occ.Replace(StringTable.af(), StringTable.Nm()));
        }
        // A separate route at Y 780; its second pole is the branch origin.
        ObjectId br = builder.CreateRouteFromPoints(new[] { builder.ToPoint3d(0, 780), builder.ToPoint3d(90, 780) });
        builder.mid = builder.RoutePoles(br)[1];
        using (var msp = builder.Database.TransactionManager.StartTransaction()) {
            // Branch points are passed through AlignToMidX before the branch is created; message
            // is reused by PlacePoles.
            ObjectId sk_mid_id = Network.CreateBranch(builder.Database, msp, builder.mid, new[] { builder.ToPoint3d(30, 796.3), builder.ToPoint3d(30, 830) }.Select(builder.AlignToMidX).ToList(), builder.Settings, out string message, null, 4, true, false);
            Drawing.PlacePoles(builder.Database, msp, sk_mid_id, builder.Settings, true, 1, out Ixdavel.Core.Reference.SpanLookup _, out message, false, null, null, null, null, null);
            msp.Commit();
        }
        Topology.SyncAll(builder.Database, builder.Settings, _ => true, _ => { }, _ => { });
        string text;
        using (var tr = builder.Database.TransactionManager.StartTransaction()) {
            // Falls back to a fixed string when no remark concerns the middle pole.
            text = Protocol.Collect(builder.Database, tr, builder.Settings, out _).FirstOrDefault(builder.IsMidPoleRemark)?.Text ?? StringTable.GetString30();
            tr.Commit();
        }
        // An empty text, a text containing the marker, or any other text each yields a different
        // fourth column.
        row(StringTable.bUG(), StringTable.bUg(), StringTable.bUH(), text.Length == 0 ? StringTable.FB() : text.Contains(StringTable.bUh()) ? StringTable.bUH() : text);
    }
}

}
