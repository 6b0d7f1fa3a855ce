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
    private static string TrimRouteEnd(Database db, Transaction tr, RouteEnd end, Point3d pick, ProjectSettings s,
                                       Func<string, bool> confirm)
    {
        // This check is repeated inside the editing transaction because the drawing may change
        // while the cut point is being picked.
        string? refusal = DescribeRouteEnd(db, tr, end, s);
        if (refusal != null)
            throw new InvalidOperationException(refusal);
        double mpu = s.MetersPerUnit!.Value;
        var line = (Polyline)tr.GetObject(end.RouteId, OpenMode.ForWrite);
        if (line.HasBulges)
            throw new InvalidOperationException(StringTable.BulgeHint());
        var info = Drawing.ReadRoute(tr, end.RouteId, s);
        var own = Drawing.OwnPolesOnRoute(db, tr, line, s);
        var onPl = new Point3d(pick.X, pick.Y, line.Elevation);
        Point3d cut = line.GetClosestPointTo(onPl, false);
        double station = line.GetDistAtPoint(cut) * mpu;
        PoleRecord? endPole = null;
        // The cut snaps to the first own pole within 1.5 pole diameters, for example within 0.45 m
        // when the diameter is 0.3 m. The station and cut point are then taken from that pole.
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
        // The tolerance is 0.2 m. A cut within it of the trimmed end would remove nothing. A cut
        // within it of the opposite end would leave an almost empty route.
        if (end.AtStart ? station <= 0.2 : station >= len - 0.2)
            throw new InvalidOperationException(StringTable.CutNearEnd());
        if (end.AtStart ? station >= len - 0.2 : station <= 0.2)
            throw new InvalidOperationException(StringTable.CutReachesEnd());
        // The comparison is strict, so a pole snapped to exactly the cut station stays and becomes
        // the new end pole.
        var removed = own.Where(o => end.AtStart ? o.Item2 < station : o.Item2 > station)
            .Select(o => o.Item1).ToList();
        // A removed pole that starts another route would orphan that route, so the trim is
        // refused.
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
        // Served poles only change the wording of the question. They do not block the trim.
        var served = removed.Where(p => p.Consumers.Count > 0 || vruPoles.Contains(p.Id)).ToList();
        // Declining throws before any edit. The transaction is then disposed without commit, so
        // the drawing stays unchanged.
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
        // On a polyline the parameter is the vertex index plus the fraction along that segment.
        // The 1e-9 makes a cut that lands on a vertex, with a parameter like 2.9999999, count as
        // that vertex. The clamp keeps i a valid segment index when the cut is at the last vertex.
        // For example, with 5 vertices, parameter 2.4 gives i = 2 and parameter 4 is clamped to 3.
        int i = (int)Math.Floor(line.GetParameterAtPoint(cut) + 1e-9);
        i = Math.Min(i, line.NumberOfVertices - 2);
        var cutPt = new Point2d(cut.X, cut.Y);
        // With i = 2, trimming the start removes vertices 0 and 1, and the old vertex 2 is moved
        // onto the cut. Trimming the end keeps i + 2 = 4 vertices and moves the last kept one onto
        // the cut.
        if (end.AtStart)
        {
            // the head goes, the route starts at the cut
            for (int k = 0; k < i; k++) line.RemoveVertexAt(0);
            line.SetPointAt(0, cutPt);
        }
        else
        {
            while (line.NumberOfVertices > i + 2) line.RemoveVertexAt(line.NumberOfVertices - 1);
            line.SetPointAt(line.NumberOfVertices - 1, cutPt);
        }

        foreach (var p in removed)
            ((Entity)tr.GetObject(p.Id, OpenMode.ForWrite)).Erase();

        var notes = new List<string>();
        if (endPole != null)
        {
            if (endPole.MarkLocked)
            {
                notes.Add(StringTable.Pole() + endPole.Number + StringTable.Text710() + endPole.Mark +
                          StringTable.PoleLCantShorten());
            }
            else
            {
                // Only reference supports of types A, B or C with no Extra are swapped for a
                // Distribution support with the same circuits and post. A mark missing from the
                // reference leaves cl null, so it gets the revise note.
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
            // With no pole at the cut, a Distribution separator is inserted there. If no support
            // matches the route's class, the whole trim is refused.
            var (prefix, number) = NextPoleNumbering(db, tr, line, info, s);
            var (circuits, post) = Drawing.SupportClass(info);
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

        // Only trimming the start changes which pole comes first, so only then is the route
        // renumbered.
        if (end.AtStart)
        {
            int labels = RenumberRoutePoles(db, tr, end.RouteId, s);
            if (labels > 0) notes.Add(StringTable.MutualLabels() + labels + StringTable.GetString203());
        }

        DistributionBoard.SyncLines(db, tr, s);
        RefreshRouteSpans(db, tr, end.RouteId, s);
        // The reported length is what was cut off. For example, trimming the end of a 120 m route
        // at station 80 reports 40 m.
        return StringTable.ShortenResult() + App.Num(end.AtStart ? station : len - station, StringTable.Measure3()) +
               StringTable.ShortenResultCont() + removed.Count + StringTable.GetString203() +
               (notes.Count > 0
                   ? StringTable.GetString63() + string.Join(StringTable.GetString63(), notes)
                   : StringTable.GetString30());
    }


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
        // The end is checked before asking for a point, so a refusal is shown without a second
        // prompt.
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
            // GetPoint returns UCS coordinates, and the geometry is in WCS.
            Point3d pick = res.Value.TransformBy(ed.CurrentUserCoordinateSystem);
            string result;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                result = TrimRouteEnd(db, tr, sel, pick, s, Confirm);
                tr.Commit();
            }

            var log = new List<string>();
            // Topology sync runs after the commit, in its own step, so a failure there does not
            // undo the trim.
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

    [CommandMethod("NZ_VYNOSKA_LINII", CommandFlags.UsePickSet)]
    public void RouteLabelCommand() => ErrorLog.Run(StringTable.OpRouteLabels(), PlaceRouteLabel);

    [CommandMethod("NZ_UKOROTIT", CommandFlags.UsePickSet)]
    public void ShortenRouteCommand() => ErrorLog.Run(StringTable.OpCutOffEnd(), RunShortenRoute);

}
