/*
 * Builds the label text for every labelled object in a cable layout and brings the label entities
 * in model space in line with it, and also trims line geometry against a trench axis. LabelCatalog
 * collects one LabelItem per owner ObjectId from a KlPlan (trenches, cable lines, pipe runs,
 * under-floor runs) and from feed points, boards, poles and further items. UpdateLabels matches
 * existing label entities to that catalog through each label's stored owner link, erasing orphans,
 * refreshing linked labels and, if asked, creating missing ones. Every method works inside the
 * caller's Transaction, and writes that may hit locked layers go through
 * LayerGuard.TryRunTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>Drops the free end vertex of a line polyline when its last jog meets the trench axis;
    /// the line record is written back when anything was cut.</summary>
    public static void DropEndJogs(Transaction tr, KlLineRecord line, ObjectId trenchId, ProjectSettings s, double maxM)
    {
        // Both the line and the trench must be polylines, otherwise nothing is changed and nothing
        // is written.
        if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline part ||
            tr.GetObject(trenchId, OpenMode.ForRead) is not Polyline trench)
            return;
        // Both thresholds pass through s.U: tol comes from a fixed 0.001 and max from maxM.
        double tol = s.U(0.001), max = s.U(maxM);
        bool cut = false;
        // Only an end with no connected element (EndId null) is a candidate, and more than two
        // vertices are required so the polyline keeps at least two.
        if (line.EndId.IsNull && part.NumberOfVertices > 2
            && IsFreeNearbyPoint(part.GetPoint2dAt(part.NumberOfVertices - 1), part.GetPoint2dAt(part.NumberOfVertices - 2)))
        {
            // The IsWriteEnabled check lets the start-side branch below run without a second
            // upgrade.
            if (!part.IsWriteEnabled) part.UpgradeOpen();
            part.RemoveVertexAt(part.NumberOfVertices - 1);
            cut = true;
        }
        // This runs after the end cut, so a three-vertex line that lost its last vertex has only
        // two left and keeps its start; with four vertices both ends can go.
        if (line.StartId.IsNull && part.NumberOfVertices > 2 && IsFreeNearbyPoint(part.GetPoint2dAt(0), part.GetPoint2dAt(1)))
        {
            if (!part.IsWriteEnabled) part.UpgradeOpen();
            part.RemoveVertexAt(0);
            cut = true;
        }
        // The record is written only when a vertex was actually removed.
        if (cut) WriteLine(tr, line);

        // A vertex counts as lying on the axis when it is within tol of its closest trench point,
        // and the neighbouring vertex must be within max of that same trench point; e.g. a vertex
        // 0.0005 units off the axis whose neighbour is 2 units from the foot point is dropped when
        // max is 3.
        bool IsFreeNearbyPoint(Point2d v, Point2d prev)
        {
            var a = v;
            // Passing false keeps the search on the trench itself, without extending it; the 2D
            // vertex is lifted to z 0.
            var b = trench.GetClosestPointTo(new Point3d(v.X, v.Y, 0), false);
            return !(a.GetDistanceTo(new Point2d(b.X, b.Y)) > tol)
                && new Point2d(prev.X, prev.Y).GetDistanceTo(new Point2d(b.X, b.Y)) <= max;
        }
    }

    /// <summary>Names of the trench's member lines that do not lie on its axis.</summary>
    public static List<string> LayMembersOnAxis(Transaction tr, TrenchRecord t, ProjectSettings s)
    {
        var bad = new List<string>();
        foreach (var id in t.Members)
        {
            var l = ReadLine(tr, id);
            // Members that ReadLine cannot read are skipped and never reported, and a member is
            // listed only when LayOnAxis returns false.
            if (l != null && !LayOnAxis(tr, id, t.Id, s, 5, false)) bad.Add(l.Name);
        }
        return bad;
    }

    /// <summary>
    /// Groups lines by cable text and writes key×total cables×total route length per group; e.g.
    /// two lines with the same text, 2 and 3 cables, 40 and 25 m, give "key×5×65".
    /// </summary>
    static string ClosedPipeIds(IEnumerable<KlLineRecord> ls, KlReference rf, KlPlan plan)
    {
        return string.Join(StringTable.Fc(), ls.GroupBy(l => l.CableText(rf)).Select(
            g => $"{g.Key}×{g.Sum(l => l.Cables(rf))}×{g.Sum(l => RouteLengthM(plan, l.Id))}"));
    }

    /// <summary>Brings the labels in model space in line with the label catalog: erases labels whose
    /// owner is gone, updates linked ones and, when <paramref name="createNew"/>, creates missing ones.</summary>
    public static (int created, int updated, int removed) UpdateLabels(Database db, Transaction tr,
        ProjectSettings s, bool createNew = true, ICollection<string>? what = null)
    {
        var bt = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        // When no new labels are wanted and model space holds no entity of the label kind, it
        // returns zeros before building the plan or opening model space for write.
        if (!createNew && !bt.Cast<ObjectId>().Any(IsRouteEntityOfKind)) return (0, 0, 0);
        var plan = Plan(db, tr, s);
        _ = Reference;
        var btw = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        double k = s.MetersPerUnit ?? 1.0, th = s.U(s.TextHeightM);
        Labels.EnsureTextStyle(tr, db);
        Drawing.EnsureLayer(db, tr, StringTable.Cre(), 7);
        // Keep-out boxes are gathered only when labels may be created and the block is available;
        // CreateLabel receives null otherwise.
        var keepOut = Labels.BlockAvailable(db, tr) && createNew ? Labels.LeaderBoxes(db, tr) : null;
        IndexLabelsByKey(db, tr);
        var catalog = LabelCatalog(db, tr, s, plan);
        var linked = new Dictionary<ObjectId, List<ObjectId>>();
        int removed = 0;
        var locked = AcadTools.LayerGuard.HasLockedLayers(db);
        // First pass: groups label entities by owner and erases those whose link is null, erased,
        // invalid, from another database or absent from the catalog.
        foreach (ObjectId id in btw)
        {
            var ent = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, ent) != StringTable.aPP()) continue;
            var own = NzStore.ReadLink(tr, ent);
            if (own.IsNull || own.IsErased || !own.IsValid || own.Database != db || !catalog.ContainsKey(own))
            {
                // removed counts only erasures that LayerGuard actually ran.
                if (AcadTools.LayerGuard.TryRunTransaction(tr, locked, StringTable.CrF(),
                    t => t.GetObject(id, OpenMode.ForWrite).Erase())) removed++;
                continue;
            }
            // One owner may have several labels, and each of them is refreshed below.
            if (!linked.TryGetValue(own, out var grp)) linked[own] = grp = [];
            grp.Add(id);
        }
        int created = 0, updated = 0;
        foreach (var (owner, item) in catalog)
        {
            if (linked.TryGetValue(owner, out var existing))
            {
                foreach (var labelId in existing)
                {
                    bool done = false;
                    // The description uses the item title or a fallback string; done stays false
                    // unless the callback ran and RefreshLabel returned true.
                    AcadTools.LayerGuard.TryRunTransaction(tr, locked,
                        StringTable.aoH() + (!string.IsNullOrEmpty(item.Title) ? item.Title : StringTable.Crf()),
                        _ => done = RefreshLabel(db, tr, labelId, owner, item));
                    if (done) updated++;
                }
                continue;
            }
            // Owners with labels never get here; with a what set only items whose What is in it
            // are created, otherwise only Auto items.
            if (!createNew || (what != null ? !what.Contains(item.What) : !item.Auto)) continue;
            // Without an item tip a block owner supplies its position; any other owner is skipped
            // and not counted.
            var tip = item.Tip ?? (tr.GetObject(owner, OpenMode.ForRead) is BlockReference br ? br.Position : null);
            if (tip is not { } tp) continue;
            CreateLabel(db, tr, s, owner, tp, item, keepOut, false, false);
            created++;
        }
        return (created, updated, removed);

        bool IsRouteEntityOfKind(ObjectId id) =>
            NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.aPP();
    }

    /// <summary>The label text of every labelled object, keyed by its owner: trenches, cable lines,
    /// pipe runs, under-floor runs, feed points, boards, poles and stand-alone lamps.</summary>
    public static Dictionary<ObjectId, LabelItem> LabelCatalog(Database db, Transaction tr, ProjectSettings s,
        KlPlan? plan = null)
    {
        // The plan is built here only when the caller did not supply one, as UpdateLabels does.
        plan ??= Plan(db, tr, s);
        var rf = Reference;
        double k = s.MetersPerUnit ?? 1.0;
        var cat = new Dictionary<ObjectId, LabelItem>();

        foreach (var t in plan.Trenches)
        {
            // When the plan is split by sections and every section belongs to this trench or to
            // the trench of one of its member lines, the top text uses a fixed string instead of
            // TrenchShown.
            var tops = plan.BySections && plan.Sections.All(x => x.TrenchId == t.TrenchId || t.Members.Any(m => plan.Line(m)?.TrenchId == x.TrenchId))
                ? StringTable.arr() : TrenchShown(plan, t);
            var coded = plan.Segments.Where(g => g.TrenchId == t.TrenchId).Select(g => g.Section).Distinct().ToList();
            // The natural comparer sorts names like L2 before L10.
            var lines = t.Members.Select(plan.Line).Where(l => l != null).OrderBy(l => l!.Name, Core.Spec.NaturalComparer.Instance).ToList();
            var pl = (Polyline)tr.GetObject(t.Id, OpenMode.ForRead);
            // A trench of zero length gets no tip, so UpdateLabels skips creating a label for it
            // unless the owner is a block.
            cat[t.Id] = new LabelItem
            {
                Top = tops + StringTable.GetString223() + string.Join(StringTable.aAL(), coded),
                Bottom = lines.Count == 0 ? StringTable.CRs() : ClosedPipeIds(lines!, rf, plan),
                What = StringTable.Bzr(), Left = true, Rise = 5.5, Tip = pl.Length > 0 ? pl.GetPointAtDist(pl.Length / 2) : null,
                Title = StringTable.TY() + TrenchShown(plan, t),
            };
        }

        foreach (var l in plan.Lines)
        {
            var lay = plan.Layout[l.Id];
            var pl = (Polyline)tr.GetObject(l.Id, OpenMode.ForRead);
            // Picks the longest non-phantom piece. If it is shorter than three text heights there
            // is no tip, and its midpoint in metres divided by k gives a drawing distance clamped
            // to the polyline; e.g. 10–30 m with k 0.5 gives 40 units.
            var mid = lay.Pieces.Where(p => !p.Phantom).OrderByDescending(p => p.Length).FirstOrDefault();
            Point3d? tip = mid != null && !(mid.Length < 3 * s.TextHeightM) ? pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, (mid.FromM + mid.ToM) / 2 / k))) : null;
            // KlLabelNamesOnly reduces the label to the line name; otherwise cable text and route
            // length are added.
            cat[l.Id] = s.KlLabelNamesOnly
                ? new LabelItem
                {
                    Top = l.Name,
                    Bottom = StringTable.GetString30(), What = StringTable.amh(), Tip = tip,
                    Title = StringTable.Ta() + l.Name,
                }
                : new LabelItem
                {
                    Top = l.Name + StringTable.mu() + l.CableText(rf),
                    Bottom = StringTable.CrG() + App.Num(RouteLengthM(plan, l.Id), StringTable.qB()) + StringTable.SU(), What = StringTable.amh(), Tip = tip,
                    Title = StringTable.Ta() + l.Name,
                };
        }

        // Pipe runs: one leader per labelled pipe polyline, placed at the middle of the run on its line.
        var linked = IndexLabelsByKey(db, tr);
        var closed = KlClosed.Groups(tr, plan, s);
        // Only pipe runs without a floor are used here. Each group key must map to a linked
        // polyline, whose id becomes the catalog key.
        foreach (var grp in PipeRuns(plan).Where(r => r.Floor == null).GroupBy(r => r.CatalogKey))
        {
            if (!linked.TryGetValue(grp.Key, out var belId) || tr.GetObject(belId, OpenMode.ForRead) is not Polyline) continue;
            var top = grp.First();
            int n = grp.Sum(r => r.Count);
            // Reserve columns are shown only when the first run is not closed, and Math.Max keeps
            // negative reserves out.
            int cols = top.Closed == null ? Math.Max(0, grp.Max(r => r.Reserve)) : 0;
            // The count prefix appears only when the group holds more than one pipe.
            string cnt = n > 1 ? n.ToString(Inv) + StringTable.arp() : StringTable.GetString30();
            string row = string.Join(StringTable.aAL(), grp.Select(r => r.Line.Name).Distinct());
            string tag = cols > 0 ? $"{StringTable.Xk()}{cols}{StringTable.Crg()}" : StringTable.GetString30();
            string txt = cnt + row + tag;
            string two = string.Join(StringTable.GetString223(), grp.Select(r => r.Choice.Pipe?.Key ?? "").Distinct()) + StringTable.CrH()
                + App.Num(top.LengthM, StringTable.qB()) + StringTable.SU();
            string title = StringTable.Crh() + txt;
            // A closed first run found in a closed group takes its texts and title from that group
            // instead.
            if (top.Closed != null
                && closed.FirstOrDefault(g => g.Has(top)) is { } gr) { (txt, two) = KlClosed.LabelTexts(gr); title = gr.Title; }
            var pl = (Polyline)tr.GetObject(top.Line.Id, OpenMode.ForRead);
            cat[belId] = new LabelItem { Top = txt, Bottom = two, What = StringTable.agV(), Rise = 2.5,
                Tip = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, (top.FromM + top.ToM) / 2 / k))), Title = title };
        }

        // Under-floor runs get leaders of their own.
        foreach (var grp in FloorRuns(plan).GroupBy(r => r.CatalogKey))
        {
            if (!linked.TryGetValue(grp.Key, out var belId) || tr.GetObject(belId, OpenMode.ForRead) is not Polyline) continue;
            var top = grp.First();
            int n = grp.Sum(r => r.Count);
            // Floor runs always get the CrI suffix and have no reserve or closed-group handling.
            string cnt = (n > 1 ? n.ToString(Inv) + StringTable.arp() : StringTable.GetString30()) + StringTable.CrI();
            var pl = (Polyline)tr.GetObject(top.Line.Id, OpenMode.ForRead);
            cat[belId] = new LabelItem { Top = cnt,
                Bottom = string.Join(StringTable.GetString223(), grp.Select(r => r.Line.Name).Distinct()) + StringTable.CrH()
                    + App.Num(top.LengthM, StringTable.qB()) + StringTable.SU(), What = StringTable.agV(), Rise = 2.5,
                Tip = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, (top.FromM + top.ToM) / 2 / k))), Title = StringTable.Crh() + cnt };
        }

        // These assignments use the indexer, so an id already in the catalog gets the later item.
        foreach (var tp in FeedChecks.All(db, tr)) cat[tp.Id] = SignLabels.TpItem(tp);
        foreach (var v in DistributionBoard.All(db, tr)) cat[v.Id] = SignLabels.VruItem(v, GetLinesAtVru(plan, v.Id).Select(l => l.Name).ToList(), s);
        foreach (var po in PoleLayout.AllPoles(db, tr)) cat[po.Id] = PoleLayout.PoleItem(po);
        foreach (var o in EnOut.All(db, tr, null)) cat[o.Id] = EnOut.Item(o);
        return cat;
    }

    /// <summary>The closest point on a curve owner, a block's insertion point, or the tip itself otherwise.</summary>
    static Point3d NearestPointOnEntity(Transaction tr, ObjectId id, Point3d tip)
    {
        // Curves give their closest point to the tip lifted to z 0, without extension.
        var o = tr.GetObject(id, OpenMode.ForRead);
        return o is Curve cv
            ? cv.GetClosestPointTo(new Point3d(tip.X, tip.Y, 0), false)
            : o is BlockReference b ? b.Position : tip;
    }
}
