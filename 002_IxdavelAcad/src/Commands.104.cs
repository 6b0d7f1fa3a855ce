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
    private static string MergeRoutes(Database db, Transaction tr, RouteEnd endA, RouteEnd endB, ProjectSettings s)
    {
        if (endA.RouteId == endB.RouteId)
            throw new InvalidOperationException(StringTable.SameLines());
        double mpu = s.MetersPerUnit!.Value;
        var ra = Drawing.ReadRoute(tr, endA.RouteId, s);
        var rb = Drawing.ReadRoute(tr, endB.RouteId, s);
        // After this step B is always a free route, the one taken over. If neither route is free,
        // the merge is refused.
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
        bool occA = Drawing.OwnPolesOnRoute(db, tr, pa, s).Any(o => o.Item1.SectionAfter.HasValue);
        bool occB = Drawing.OwnPolesOnRoute(db, tr, pb, s).Any(o => o.Item1.SectionAfter.HasValue);

        if (endA.AtStart)
        {
            if (!IsFreeRoute(ra))
                throw new InvalidOperationException(StringTable.TroublePoles());
            if (occA)
                throw new InvalidOperationException(StringTable.DropR6Occupied());
            // A is reversed only when its picked start passes the end check. Either way, the
            // junction is A's last vertex from here on.
            if (DescribeRouteEnd(db, tr, endA, s) == null)
            {
                pa.ReverseCurve();
                endA.AtStart = false;
            }
        }

        string? anchor = DescribeRouteEnd(db, tr, new RouteEnd { RouteId = endA.RouteId, AtStart = false }, s);
        if (anchor != null)
            throw new InvalidOperationException(anchor);
        // Reversing B is refused once any of its poles carries a section change.
        if (!endB.AtStart)
        {
            // make line B run away from the junction
            if (occB)
                throw new InvalidOperationException(StringTable.MoveR6Occupied());
            pb.ReverseCurve();
        }

        var junction = pa.GetPoint3dAt(pa.NumberOfVertices - 1);
        Point3d startB = pb.GetPoint3dAt(0);
        // The gap is measured in plan, because B's start is lifted to the junction's Z. Up to 2 m
        // is accepted.
        double gap = junction.DistanceTo(new Point3d(startB.X, startB.Y, junction.Z)) * mpu;
        var gapState = new JunctionGapState { junction = junction, mpu = mpu, gap = gap };
        if (gap > 2.0)
            throw new InvalidOperationException(StringTable.MoveR6Gap() + App.Num(gap, StringTable.Measure3()) +
                                                StringTable.MoveR6GapCont());

        var ownA = Drawing.OwnPolesOnRoute(db, tr, pa, s);
        var ownB = Drawing.OwnPolesOnRoute(db, tr, pb, s);
        var spans = Drawing.Spans(db, tr, endA.RouteId, s);
        int secOld = spans.Count == 0 ? ra.Section : spans[spans.Count - 1].Section;
        // B must have at least two vertices for GetPoint3dAt(1) below.
        var before = pa.NumberOfVertices > 1
            ? pa.GetPoint3dAt(pa.NumberOfVertices - 2)
            : junction;
        var afterR6 = pb.GetPoint3dAt(1);
        // The host is the last entry of A's own poles, but only if it stands at the junction.
        var r6Host = ownA.Count > 0 && IsPoleNearPoint(ownA[ownA.Count - 1].Item1, junction, ref gapState)
            ? ownA[ownA.Count - 1].Item1
            : null;
        var notes = new List<string>();
        var consumed = new List<PoleRecord>();
        foreach ((PoleRecord p, _) in ownB)
        {
            // Both points are tested because the junction and B's start may be up to 2 m apart.
            // The first matching B pole becomes the host only when A has none. Every later match
            // is folded into the host and erased.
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

        // Vertex 0 of B is skipped because it coincides with A's last vertex, the junction. Zero
        // bulges are safe here because curved routes were refused above.
        for (int i = 1; i < pb.NumberOfVertices; i++)
            pa.AddVertexAt(pa.NumberOfVertices, pb.GetPoint2dAt(i), 0.0, 0.0, 0.0);
        // B's span marks are found by B's handle, so they are erased before B itself.
        string handleB = pb.Handle.ToString();
        foreach (ObjectId label in Drawing.SpanMarks(tr, pb.OwnerId, handleB))
            tr.GetObject(label, OpenMode.ForWrite).Erase();
        pb.Erase();
        // Only consumed poles are moved to A. This includes a host taken from B, while merged
        // duplicates are already erased.
        foreach (PoleRecord p in consumed)
        {
            p.RouteId = endA.RouteId;
            p.Synced = p.Position;
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite), p);
        }

        if (r6Host != null)
        {
            // A different section on B turns the host into a section break. A Distribution support
            // becomes a Dead one, and other types follow the network rule. The previous mark is
            // kept in MarkBefore. A locked mark is left as it is.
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
                // In the same section, the host mark is matched to the turn formed by A's second
                // to last vertex, the junction and B's second vertex.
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
        return StringTable.MergeR6() + App.Num(pa.Length * mpu, StringTable.Measure3()) + StringTable.MergeR6Cont() +
               Drawing.OwnPolesOnRoute(db, tr, pa, s).Count + StringTable.GetString203() +
               (notes.Count > 0
                   ? StringTable.GetString63() + string.Join(StringTable.GetString63(), notes)
                   : StringTable.GetString30());
    }

    [CommandMethod("NZ_SOEDINIT", CommandFlags.UsePickSet)]
    public void JoinRoutesCommand() => ErrorLog.Run(StringTable.OpMoveR6(), RunJoinRoutes);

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

}
