/*
 * These commands edit cable routes drawn as polylines with only straight segments. One cuts a
 * route's end off at a picked point; the other appends one route to another where their ends
 * nearly touch. Each runner checks the settings and the picked route end, then makes every drawing
 * edit in one transaction through TrimRouteEnd or MergeRoutes. Those methods refuse by throwing
 * InvalidOperationException, and the transaction is committed only when they return, so a refusal
 * partway through leaves nothing changed. After the commit, Topology.SyncAll runs and its log
 * lines are appended to the summary text the edit returned.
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

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Cuts the picked end of a route at the point nearest the pick and erases the poles on the
    /// cut-off side. It then reconciles the pole now at the cut, or inserts a separator pole there,
    /// and returns a summary. All distances are converted to metres with MetersPerUnit, and every
    /// refusal is an InvalidOperationException thrown before the caller commits.
    /// </summary>
    private static string TrimRouteEnd(Database db, Transaction tr, RouteEnd end, Point3d pick, ProjectSettings s,
                                       Func<string, bool> confirm)
    {
        // The end is checked again inside the editing transaction, because the caller's earlier
        // check ran in a separate, already finished transaction.
        string? refusal = DescribeRouteEnd(db, tr, end, s);
        if (refusal != null)
            throw new InvalidOperationException(refusal);
        double mpu = s.MetersPerUnit!.Value;
        var line = (Polyline)tr.GetObject(end.RouteId, OpenMode.ForWrite);
        if (line.HasBulges)
            throw new InvalidOperationException(StringTable.BulgeHint());
        var info = Drawing.ReadRoute(tr, end.RouteId, s);
        var own = Drawing.OwnPolesOnRoute(db, tr, line, s);
        // The pick is moved to the polyline's elevation so the closest point and its distance are
        // found in the route's own plane.
        var onPl = new Point3d(pick.X, pick.Y, line.Elevation);
        Point3d cut = line.GetClosestPointTo(onPl, false);
        double station = line.GetDistAtPoint(cut) * mpu;
        PoleRecord? endPole = null;
        // Snaps the cut onto the first route pole within 1.5 pole diameters of it. For example,
        // with a 0.3 m diameter the limit is 0.45 m. The station then comes from the pole record,
        // not from the projection.
        foreach ((PoleRecord p, double at) in own)
        {
            var pp = new Point3d(p.Position.X, p.Position.Y, line.Elevation);
            if (pp.DistanceTo(cut) * mpu <= 1.5 * s.PoleDiameterM)
            {
                endPole = p;
                station = at;
                cut = new Point3d(p.Position.X, p.Position.Y, line.Elevation);
                break;
            }
        }
        double len = line.Length * mpu;
        // Both tests keep a 0.2 m margin. With a 100 m route cut at its start, a station of 0.1
        // cuts nothing off, and a station of 99.9 would cut off almost the whole route.
        if (end.AtStart ? station <= 0.2 : station >= len - 0.2)
            throw new InvalidOperationException(StringTable.CutNearEnd());
        if (end.AtStart ? station >= len - 0.2 : station <= 0.2)
            throw new InvalidOperationException(StringTable.CutReachesEnd());
        // The comparison is strict, so a pole snapped to exactly this station stays on the route.
        var removed = own.Where(o => end.AtStart ? o.Item2 < station : o.Item2 > station)
            .Select(o => o.Item1).ToList();
        // Collects the start poles of every other route. Removing one of them would break that
        // route off, so such a pole blocks the cut.
        var heads = Drawing.AllRoutes(db, tr).Where(x => x != end.RouteId)
            .Select(x => Drawing.ReadRoute(tr, x, s).StartPoleId).ToHashSet();
        var branchHeads = removed.Where(p => heads.Contains(p.Id)).ToList();
        if (branchHeads.Count > 0)
            throw new InvalidOperationException(StringTable.BreakOffLabels() +
                                                string.Join(StringTable.GetString223(), branchHeads.Select(p => p.Number)) +
                                                StringTable.FixLabelsFirst());
        var removedLocked = removed.Where(p => p.PlaceLocked).ToList();
        if (removedLocked.Count > 0)
            throw new InvalidOperationException(StringTable.BreakOffLock() +
                                                string.Join(StringTable.GetString223(), removedLocked.Select(p => p.Number)) +
                                                StringTable.FixLockFirst());
        var vruPoles = DistributionBoard.All(db, tr).Select(v => v.PoleId).ToHashSet();
        // The served poles only add a warning to the question; once the user confirms, every pole
        // in the removed list is erased.
        var served = removed.Where(p => p.Consumers.Count > 0 || vruPoles.Contains(p.Id)).ToList();
        // When no poles fall on the cut-off side, the cut goes ahead without asking.
        if (removed.Count > 0)
        {
            string question = StringTable.BreakVruQuestion() +
                              string.Join(StringTable.GetString223(), removed.Select(p => p.Number)) +
                              StringTable.GetString203() +
                              (served.Count > 0
                                  ? StringTable.BreakVruCont() +
                                    string.Join(StringTable.GetString223(), served.Select(p => p.Number)) +
                                    StringTable.BreakVruWond()
                                  : StringTable.GetString30());
            if (!confirm(question + StringTable.ConfirmProceed()))
                throw new InvalidOperationException(StringTable.ShortenCancel());
        }
        // The index of the segment holding the cut. With five vertices and a cut at parameter 2.4,
        // i is 2. The 1e-9 keeps a cut lying exactly on vertex 2 from rounding down to segment 1.
        int i = (int)Math.Floor(line.GetParameterAtPoint(cut) + 1e-9);
        // The clamp keeps i + 1 a valid vertex index, so the kept part always has at least two
        // vertices.
        i = Math.Min(i, line.NumberOfVertices - 2);
        var cutPt = new Point2d(cut.X, cut.Y);
        if (end.AtStart)
        {
            // the head goes, the route starts at the cut
            for (int k = 0; k < i; k++) line.RemoveVertexAt(0);
            // Vertex 0 is now the old vertex i, which lies at or before the cut, so moving it onto
            // the cut leaves the rest of the path unchanged.
            line.SetPointAt(0, cutPt);
        }
        else
        {
            while (line.NumberOfVertices > i + 2) line.RemoveVertexAt(line.NumberOfVertices - 1);
            // Vertices 0 to i + 1 remain. The last of them lies at or after the cut and is moved
            // onto it.
            line.SetPointAt(line.NumberOfVertices - 1, cutPt);
        }

        foreach (var p in removed)
            ((Entity)tr.GetObject(p.Id, OpenMode.ForWrite)).Erase();

        var notes = new List<string>();
        // The pole the cut snapped to becomes the new route end, so its support may need to change
        // type.
        if (endPole != null)
        {
            if (endPole.MarkLocked)
            {
                notes.Add(StringTable.Pole() + endPole.Number + StringTable.Text710() + endPole.Mark +
                          StringTable.PoleLCantShorten());
            }
            else
            {
                // Only supports of the three listed type codes without an Extra value are swapped.
                // The swap is for the distribution-type support of the same circuit count and post
                // code.
                bool propagate = App.Reference.Supports.TryGetValue(endPole.Mark, out var cl) && cl.Extra == null &&
                                 (cl.TypeCode == StringTable.SupportTypeA() ||
                                  cl.TypeCode == StringTable.SupportTypeB() ||
                                  cl.TypeCode == StringTable.SupportTypeC());
                SupportInfo? back = propagate
                    ? App.Reference.FindSupport(StringTable.Distribution(), cl!.Circuits, cl.PostCode)
                    : null;
                if (back != null)
                {
                    string old = endPole.Mark;
                    endPole.Mark = back.Mark;
                    endPole.Synced = endPole.Position;
                    Drawing.UpdatePole(db, tr, endPole, s);
                    notes.Add(StringTable.Pole() + endPole.Number + StringTable.SupportReplaced() + old +
                              StringTable.SupportReplacedCont() + back.Mark + StringTable.MarkLock());
                }
                else if (cl?.TypeCode != StringTable.Distribution())
                {
                    notes.Add(StringTable.Pole() + endPole.Number + StringTable.Text710() + endPole.Mark +
                              StringTable.PoleLKeepRevise2());
                }
            }
        }
        else
        {
            // With no pole at the cut, a separator pole is inserted there. It takes the next route
            // number and a distribution-type support matching the route's circuit class.
            var (prefix, number) = NextPoleNumbering(db, tr, line, info, s);
            var (circuits, post) = Drawing.SupportClass(info);
            // Throwing here, after vertices and poles were already edited, still leaves the
            // drawing unchanged, because the caller does not commit.
            var sep = App.Reference.FindSupport(StringTable.Distribution(), circuits, post) ??
                      throw new InvalidOperationException(StringTable.NoCircuitClass());
            double z = line.Elevation;
            var pos = new Point3d(cut.X, cut.Y, z);
            var separator = new PoleRecord { Number = prefix + number.ToString(CultureInfo.InvariantCulture),
                Mark = sep.Mark, Lighting = info.Lighting, RouteId = end.RouteId, Synced = pos };
            var container = (BlockTableRecord)tr.GetObject(line.OwnerId, OpenMode.ForWrite);
            Drawing.InsertPole(db, tr, container, pos, 0.0, separator, s);
            notes.Add(StringTable.Separator() + separator.Number + StringTable.Text710() + sep.Mark +
                      StringTable.SeparatorStrength());
        }

        // Pole numbers run from the route start, so only a cut at the start needs renumbering.
        if (end.AtStart)
        {
            int labels = RenumberRoutePoles(db, tr, end.RouteId, s);
            if (labels > 0) notes.Add(StringTable.MutualLabels() + labels + StringTable.GetString203());
        }

        DistributionBoard.SyncLines(db, tr, s);
        RefreshRouteSpans(db, tr, end.RouteId, s);
        // The reported length is the length cut off: the station itself for a start cut, and the
        // rest of the route for an end cut.
        return StringTable.ShortenResult() + App.Num(end.AtStart ? station : len - station, StringTable.Measure3()) +
               StringTable.ShortenResultCont() + removed.Count + StringTable.GetString203() +
               (notes.Count > 0
                   ? StringTable.GetString63() + string.Join(StringTable.GetString63(), notes)
                   : StringTable.GetString30());
    }

    /// <summary>
    /// Registered with UsePickSet, so a route already selected before the command starts can serve
    /// as the pick.
    /// </summary>
    [CommandMethod("NZ_UKOROTIT", CommandFlags.UsePickSet)]
    public void ShortenRouteCommand() => ErrorLog.Run(StringTable.OpCutOffEnd(), RunShortenRoute);

    private void RunShortenRoute()
    {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s))
            return;
        EnsureLabelBlock(db);
        var sel = SelectRouteTarget(doc, s, StringTable.PickRedPrompt());
        if (sel == null)
            return;
        // This short transaction only lets the command refuse an unsuitable end before it asks for
        // the cut point.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            string? refusal = DescribeRouteEnd(db, tr, sel, s);
            if (refusal != null)
            {
                Report(refusal);
                return;
            }

            tr.Commit();
        }

        var res = ed.GetPoint(new PromptPointOptions(StringTable.PickCutPrompt()));
        if (res.Status != PromptStatus.OK)
            return;
        try
        {
            // GetPoint returns UCS coordinates; the route geometry is in WCS.
            Point3d pick = res.Value.TransformBy(ed.CurrentUserCoordinateSystem);
            string result;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                result = TrimRouteEnd(db, tr, sel, pick, s, Confirm);
                tr.Commit();
            }

            var log = new List<string>();
            // Runs after the commit so it sees the trimmed route. Its own messages are collected
            // and appended to the result.
            Topology.SyncAll(db, s, Confirm, Report, log.Add);
            Report(result + (log.Count > 0
                ? StringTable.LineBreak() + string.Join(StringTable.GetString63(), log)
                : StringTable.GetString30()));
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Joins the end of route A to the start of route B. B's vertices and poles are appended to A,
    /// and B is erased. A ends up holding the merged route, and the pole nearest the junction is
    /// reconciled as the joint. Refusals throw InvalidOperationException.
    /// </summary>
    private static string MergeRoutes(Database db, Transaction tr, RouteEnd endA, RouteEnd endB, ProjectSettings s)
    {
        if (endA.RouteId == endB.RouteId)
            throw new InvalidOperationException(StringTable.SameLines());
        double mpu = s.MetersPerUnit!.Value;
        var ra = Drawing.ReadRoute(tr, endA.RouteId, s);
        var rb = Drawing.ReadRoute(tr, endB.RouteId, s);
        // The route that passes IsFreeRoute must end up as B, so the two ends are swapped when
        // only A passes. If neither passes, the merge is refused.
        if (!IsFreeRoute(rb))
        {
            if (!IsFreeRoute(ra))
                throw new InvalidOperationException(StringTable.R6Missing());
            (endA, endB) = (endB, endA);
            (ra, rb) = (rb, ra);
        }

        if (ra.Circuits.Count > 1)
            throw new InvalidOperationException(StringTable.R6LineMayBeT() + ra.LineNames + StringTable.SplitR6First());
        var pa = (Polyline)tr.GetObject(endA.RouteId, OpenMode.ForWrite);
        var pb = (Polyline)tr.GetObject(endB.RouteId, OpenMode.ForWrite);
        if (pa.HasBulges || pb.HasBulges)
            throw new InvalidOperationException(StringTable.BulgeHint());
        // A route counts as occupied when any of its poles has SectionAfter set. Occupied routes
        // may not be reversed below.
        bool occA = Drawing.OwnPolesOnRoute(db, tr, pa, s).Any(o => o.Item1.SectionAfter.HasValue);
        bool occB = Drawing.OwnPolesOnRoute(db, tr, pb, s).Any(o => o.Item1.SectionAfter.HasValue);

        // When the picked end of A is its start, A is reversed so that its last vertex becomes the
        // junction. This happens only if that end passes DescribeRouteEnd.
        if (endA.AtStart)
        {
            if (!IsFreeRoute(ra))
                throw new InvalidOperationException(StringTable.TroublePoles());
            if (occA)
                throw new InvalidOperationException(StringTable.DropR6Occupied());
            if (DescribeRouteEnd(db, tr, endA, s) == null)
            {
                pa.ReverseCurve();
                endA.AtStart = false;
            }
        }

        // Whatever was picked, the end of A is now the junction and must be an acceptable route
        // end.
        string? anchor = DescribeRouteEnd(db, tr, new RouteEnd { RouteId = endA.RouteId, AtStart = false }, s);
        if (anchor != null)
            throw new InvalidOperationException(anchor);
        if (!endB.AtStart)
        {
            // make line B run away from the junction
            if (occB)
                throw new InvalidOperationException(StringTable.MoveR6Occupied());
            pb.ReverseCurve();
        }

        // Only the horizontal gap counts. For example, ends at (0,0) and (1.2,1.6) in a metre-unit
        // drawing are 2.0 m apart and still allowed.
        var junction = pa.GetPoint3dAt(pa.NumberOfVertices - 1);
        Point3d startB = pb.GetPoint3dAt(0);
        double gap = junction.DistanceTo(new Point3d(startB.X, startB.Y, junction.Z)) * mpu;
        var gapState = new JunctionGapState { junction = junction, mpu = mpu, gap = gap };
        if (gap > 2.0)
            throw new InvalidOperationException(StringTable.MoveR6Gap() + App.Num(gap, StringTable.Measure3()) +
                                                StringTable.MoveR6GapCont());

        var ownA = Drawing.OwnPolesOnRoute(db, tr, pa, s);
        var ownB = Drawing.OwnPolesOnRoute(db, tr, pb, s);
        var spans = Drawing.Spans(db, tr, endA.RouteId, s);
        // The section A has at the junction: the section of its last span, or the route's own
        // section when it has no spans.
        int secOld = spans.Count == 0 ? ra.Section : spans[spans.Count - 1].Section;
        var before = pa.NumberOfVertices > 1
            ? pa.GetPoint3dAt(pa.NumberOfVertices - 2)
            : junction;
        var afterR6 = pb.GetPoint3dAt(1);
        // The last pole of A becomes the joint pole when it stands near the junction. Otherwise
        // the first near-junction pole found on B takes that role below.
        var r6Host = ownA.Count > 0 && IsPoleNearPoint(ownA[ownA.Count - 1].Item1, junction, ref gapState)
            ? ownA[ownA.Count - 1].Item1
            : null;
        var notes = new List<string>();
        var consumed = new List<PoleRecord>();
        // Each pole of B near the junction or near B's start is merged into the joint pole. Its
        // consumers, boards and labels move over, any placement lock is carried across, and the
        // pole itself is erased. All other B poles move to A.
        foreach ((PoleRecord p, _) in ownB)
        {
            if (IsPoleNearPoint(p, junction, ref gapState) || IsPoleNearPoint(p, pb.GetPoint3dAt(0), ref gapState))
            {
                if (r6Host == null)
                {
                    r6Host = p;
                    consumed.Add(p);
                }
                else
                {
                    if (p.Consumers.Count > 0)
                    {
                        r6Host.Consumers.AddRange(p.Consumers);
                        notes.Add(StringTable.ConsumersMovedTo() + p.Number + StringTable.ConsumersMovedToCont() +
                                  r6Host.Number + StringTable.GetString203());
                    }

                    foreach (VruRecord vru in DistributionBoard.All(db, tr).Where(v => v.PoleId == p.Id))
                    {
                        vru.PoleId = r6Host.Id;
                        DistributionBoard.Write(db, tr, vru, s);
                    }

                    Labels.Relink(db, tr, p.Id, r6Host.Id);
                    if (p.PlaceLocked && !r6Host.PlaceLocked)
                    {
                        r6Host.Locks.Add(StringTable.GeoLock());
                        Drawing.WritePole(tr, (BlockReference)tr.GetObject(r6Host.Id, OpenMode.ForWrite),
                                          r6Host);
                    }

                    tr.GetObject(p.Id, OpenMode.ForWrite).Erase();
                    notes.Add(StringTable.DuplicatePole() + p.Number + StringTable.PoleRemovedAsDup());
                }
            }
            else
            {
                consumed.Add(p);
            }
        }

        // B's vertex 0 is skipped, so A's last vertex stays the junction. Each appended segment is
        // straight, with zero bulge and width.
        for (int i = 1; i < pb.NumberOfVertices; i++)
            pa.AddVertexAt(pa.NumberOfVertices, pb.GetPoint2dAt(i), 0.0, 0.0, 0.0);
        // The handle is read before B is erased, because span marks are found by B's handle.
        string handleB = pb.Handle.ToString();
        foreach (ObjectId label in Drawing.SpanMarks(tr, pb.OwnerId, handleB))
            tr.GetObject(label, OpenMode.ForWrite).Erase();
        pb.Erase();
        // Moved poles are rewritten to point at A, and their synced position is reset to where
        // they stand now.
        foreach (PoleRecord p in consumed)
        {
            p.RouteId = endA.RouteId;
            p.Synced = p.Position;
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite), p);
        }

        if (r6Host != null)
        {
            // When the section changes at the junction, the joint pole records the new section.
            // Unless its mark is locked, the pole also gets a section-change support; the old mark
            // is kept in MarkBefore.
            if (rb.Section != secOld)
            {
                r6Host.SectionAfter = rb.Section;
                if (!r6Host.MarkLocked && App.Reference.Supports.TryGetValue(r6Host.Mark, out var here))
                {
                    var to = here.TypeCode == StringTable.Distribution()
                        ? App.Reference.FindSupport(StringTable.Dead(), here.Circuits, here.PostCode)
                        : NetworkRules.SectionChangeSupport(here, App.Reference);
                    if (to != null && to.Mark != r6Host.Mark)
                    {
                        r6Host.MarkBefore = r6Host.Mark;
                        r6Host.Mark = to.Mark;
                    }
                }

                r6Host.Synced = r6Host.Position;
                Drawing.UpdatePole(db, tr, r6Host, s);
                notes.Add(
                    StringTable.SectionChanges() +
                    secOld +
                    StringTable.SectionTo() +
                    rb.Section +
                    StringTable.SectionPole() +
                    r6Host.Number +
                    StringTable.ToNewSectionType() +
                    r6Host.Mark +
                    StringTable.GetString203());
            }
            else
            {
                // With no section change, the joint pole's mark is checked against the turn angle
                // formed by A's previous vertex, the junction and B's next vertex.
                string? fix = SyncPoleMark(db, tr, r6Host, ToPlacementPoint(before, ref gapState),
                                           ToPlacementPoint(junction, ref gapState), ToPlacementPoint(afterR6, ref gapState), s);
                if (fix != null)
                    notes.Add(fix);
            }
        }
        else
        {
            notes.Add(StringTable.NoMastOnJunction());
        }

        if (rb.Lighting != ra.Lighting)
            notes.Add(StringTable.LightingDiffers());

        int relabeled = RenumberRoutePoles(db, tr, endA.RouteId, s);
        if (relabeled > 0)
            notes.Add(StringTable.MergeMutualLabels() + relabeled + StringTable.GetString203());
        DistributionBoard.SyncLines(db, tr, s);
        RefreshRouteSpans(db, tr, endA.RouteId, s);
        // The pole count is read again from the merged polyline, so it includes the moved poles
        // and leaves out the erased duplicates.
        return StringTable.MergeR6() + App.Num(pa.Length * mpu, StringTable.Measure3()) + StringTable.MergeR6Cont() +
               Drawing.OwnPolesOnRoute(db, tr, pa, s).Count + StringTable.GetString203() +
               (notes.Count > 0
                   ? StringTable.GetString63() + string.Join(StringTable.GetString63(), notes)
                   : StringTable.GetString30());
    }

    [CommandMethod("NZ_SOEDINIT", CommandFlags.UsePickSet)]
    public void JoinRoutesCommand() => ErrorLog.Run(StringTable.OpMoveR6(), RunJoinRoutes);

    /// <summary>
    /// The first pick chooses one route end and the second pick the end to join to it. Which route
    /// becomes A is decided inside MergeRoutes.
    /// </summary>
    private void RunJoinRoutes()
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s))
            return;
        EnsureLabelBlock(db);
        var r6end = SelectRouteTarget(doc, s, StringTable.PickMoveR6LazyPrompt());
        if (r6end == null)
            return;
        var other = PickRouteEnd(doc, s, StringTable.PickMoveR6TakeOver());
        if (other == null)
            return;
        try
        {
            string result;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                result = MergeRoutes(db, tr, r6end, other, s);
                tr.Commit();
            }

            var log = new List<string>();
            Topology.SyncAll(db, s, Confirm, Report, log.Add);
            Report(result + (log.Count > 0
                ? StringTable.LineBreak() + string.Join(StringTable.GetString63(), log)
                : StringTable.GetString30()));
        }
        catch (InvalidOperationException ex)
        {
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Registered like the other commands, with the route-labelling operation name passed to
    /// ErrorLog.Run.
    /// </summary>
    [CommandMethod("NZ_VYNOSKA_LINII", CommandFlags.UsePickSet)]
    public void RouteLabelCommand() => ErrorLog.Run(StringTable.OpRouteLabels(), PlaceRouteLabel);
}
