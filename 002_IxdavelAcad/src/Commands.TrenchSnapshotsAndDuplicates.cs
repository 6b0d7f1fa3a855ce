using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Snapshot of the kl-lines and trenches in its own transaction: lines keyed by
        /// handle with their points, trenches with shown name, ordered member names and
        /// metres; plus, when a plan is built, the section summary under the setting
        /// sentinel key.
        /// </summary>
        internal static Dictionary<string, CandidateGroup> CaptureSnapshot(Database db, ProjectSettings settings, bool usePlan)
        {
            var all = new Dictionary<string, CandidateGroup>(StringComparer.Ordinal);
            using (var t = db.TransactionManager.StartTransaction())
            {
                // Real lines use their handle key; the plan summary uses the fixed
                // setting sentinel.
                var plan = usePlan ? CableLayout.Plan(db, t, settings) : null;
                // Falls back to the handle when there is no plan or the plan has no name for the
                // member.
                string DescribeObject(ObjectId id) => plan?.Line(id)?.Name ?? CableLayout.H(id);
                // Records with bad points are left out, so a line whose points go bad is later
                // reported as removed.
                foreach (var rec in CableLayout.AllLines(db, t).Where(r => !HasBadPoints(t, r.Id)))
                    all[CableLayout.H(rec.Id)] = new CandidateGroup { Name = rec.Name, Points = PointsOf(t, rec.Id) };
                foreach (var tr in CableLayout.AllTrenches(db, t, settings).Where(r => !HasBadPoints(t, r.Id)))
                {
                    all[CableLayout.H(tr.Id)] = new CandidateGroup { Trench = true,
                        Name = plan?.Trenches.FirstOrDefault(p => p.Id == tr.Id) is { } pt
                            ? CableLayout.TrenchShown(plan, pt) : tr.Name,
                        Points = PointsOf(t, tr.Id), LengthM = tr.LengthM,
                        Members = string.Join(", ",
                            tr.Members.Select(DescribeObject)
                                .OrderBy(n => n, Core.Spec.NaturalComparer.Instance))};
                }
                // LengthM under the sentinel holds the number of distinct section names, not
                // metres; sections A, B, A give Name "A, B" and 2.
                if (plan != null)
                    all[SectionsKey] = new CandidateGroup { Name = string.Join(", ", plan.Sections.Select(s => s.Name).Distinct()),
                        LengthM = plan.Sections.Select(s => s.Name).Distinct().Count() };
                t.Commit();
                return all;
            }
        }
        internal static bool SnapshotsEqual(Dictionary<string, CandidateGroup> a, Dictionary<string, CandidateGroup> b)
        {
            if (a.Count != b.Count) return false;
            foreach (var kv in a)
            {
                // Members are compared as text; since they are naturally sorted, the same set
                // gives the same string. Names and lengths are not compared.
                if (!b.TryGetValue(kv.Key, out var y) || y.Members != kv.Value.Members || y.Points.Count != kv.Value.Points.Count) return false;
                // Vertices are compared in order, so a reversed polyline counts as changed.
                for (int i = 0; i < y.Points.Count; i++) if (y.Points[i].GetDistanceTo(kv.Value.Points[i]) > 1e-4) return false;
            }
            return true;
        }
        internal static List<string> DescribeChanges(Dictionary<string, CandidateGroup> before, Dictionary<string, CandidateGroup> after)
        {
            var lines = new List<string>();
            var trenches = new List<string>();
            foreach (var kv in before.Where(k => k.Key != SectionsKey))
            {
                var b = kv.Value;
                if (!after.TryGetValue(kv.Key, out var a))
                {
                    (b.Trench ? trenches : lines).Add(b.Trench
                        ? $"«{b.Name}» видалена ({App.Num(b.LengthM, "0.0")} м)."
                        : $"Лінія '{b.Name}' видалена (об'єднана або видалена вручну).");
                }
                else
                {
                    // Because of the short circuit, the indexed comparison only runs when both
                    // lists have the same count.
                    bool moved = a.Points.Count != b.Points.Count
                        || a.Points.Where((p, i) => p.GetDistanceTo(b.Points[i]) > 1e-4).Any();
                    if (!b.Trench)
                    {
                        if (moved)
                        {
                            // The shift is the largest distance of any vertex from the nearest
                            // vertex of the other line, taken both ways. Below 1 it is printed in
                            // mm, so 0.0123 gives 12 mm; 2.5 gives 2.50 m.
                            double maxd = Math.Max(a.Points.Count == 0 ? 0 : a.Points.Max(p => b.Points.Min(q => p.GetDistanceTo(q))),
                                b.Points.Count == 0 ? 0 : b.Points.Max(p => a.Points.Min(q => p.GetDistanceTo(q))));
                            lines.Add(maxd < 0.0005
                                ? $"{b.Name}: вершин {b.Points.Count} → {a.Points.Count}."
                                : $"{b.Name} змінена (зсув {(maxd < 1 ? App.Num(maxd * 1000, "0") + "мм" : App.Num(maxd, "0.00") + "м")}); вершин {b.Points.Count} → {a.Points.Count}.");
                        }
                    }
                    else
                    {
                        var info = new List<string>();
                        // A length change over 5 cm takes precedence, and a route change is only
                        // mentioned when the length stays within that.
                        if (Math.Abs(a.LengthM - b.LengthM) > 0.05)
                            info.Add(App.Num(b.LengthM, "0.0") + " → " + App.Num(a.LengthM, "0.0") + "м");
                        else if (moved)
                            info.Add("змінена траса");
                        // Members resolve by name, so a renamed or deleted member line
                        // shows up as an added or removed name.
                        var bm = b.Members.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        var am = a.Members.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        // Except is a set difference, so a name that appears more or fewer times
                        // is not reported.
                        if (am.Except(bm).Any()) info.Add("додано " + string.Join(", ", am.Except(bm)));
                        if (bm.Except(am).Any()) info.Add("прибрано " + string.Join(", ", bm.Except(am)));
                        if (info.Count > 0) trenches.Add($"«{b.Name}»: {string.Join("; ", info)}");
                    }
                }
            }
            foreach (var kv in after.Where(k => !before.ContainsKey(k.Key) && k.Key != SectionsKey))
            {
                (kv.Value.Trench ? trenches : lines).Add(kv.Value.Trench
                    ? $"Нова траншея {kv.Value.Name}, {App.Num(kv.Value.LengthM, "0.0")} м.п., фірми: {kv.Value.Members}."
                    : "Додана лінія " + kv.Value.Name);
            }
            // Lines sorted naturally, trench entries after them.
            var result = new List<string>(lines.OrderBy(s => s, Core.Spec.NaturalComparer.Instance));
            // Trench entries keep their found order and are not sorted.
            result.AddRange(trenches);
            // The section summary lives under the sentinel key and is compared by name only.
            if (before.TryGetValue(SectionsKey, out var pb) && after.TryGetValue(SectionsKey, out var pa)
                && pb.Name != pa.Name)
                result.Add($"Перелік фірм: {App.Num(pb.LengthM, "0")} → {App.Num(pa.LengthM, "0")}.");
            return result;
        }
        /// <summary>
        /// Trench groups that share near runs of 1 m or more, with the longest shared
        /// run per group.
        /// </summary>
        internal static List<(List<ObjectId> Members, double LengthM)> GetTrenchGroups(Database db, Transaction t, ProjectSettings settings, ICollection<ObjectId> only = null)
        {
            return FindOverlapGroups(db, t, settings, only).Select(g => (g.Members, g.LengthM)).ToList();
        }
        /// <summary>
        /// Trench groups that share near runs of 1 m or more; a pair also counts as a
        /// coaxial duplicate when the shared run reaches the absolute floor or the
        /// share of the shorter trench.
        /// </summary>
        internal static List<(List<ObjectId> Members, double LengthM, bool DupFan)> FindOverlapGroups(Database db, Transaction t, ProjectSettings settings, ICollection<ObjectId> only = null)
        {
            // With no scale set, one drawing unit counts as one metre.
            double mpu = settings.MetersPerUnit ?? 1.0;
            var ts = CableLayout.AllTrenches(db, t, settings).Where(r => !HasBadPoints(t, r.Id)).ToList();
            var L = ts.ToDictionary(r => r.Id, r => CableLayout.ToRoutePoints((Polyline)t.GetObject(r.Id, OpenMode.ForRead), mpu));
            var an = new List<(HashSet<ObjectId> Ids, double LengthM, bool DupFan)>();
            for (int i = 0; i < ts.Count; i++)
                for (int j = i + 1; j < ts.Count; j++)
                {
                    // A route with fewer than two points has no segment to compare.
                    if (L[ts[i].Id].Count < 2 || L[ts[j].Id].Count < 2) continue;
                    double R = Core.Kl.RouteGeometry.RunsNear(L[ts[i].Id], L[ts[j].Id], 0.1, 1.0, 0.25).Sum(v => v.Length);
                    if (R < 1) continue;
                    // A pair is a duplicate when the total shared run reaches CoaxialDupM, or
                    // reaches CoaxialDupShare times the route length of the shorter trench.
                    bool dup = R >= CoaxialDupM || R >= CoaxialDupShare * Math.Min(Core.Kl.RouteGeometry.Length(L[ts[i].Id]), Core.Kl.RouteGeometry.Length(L[ts[j].Id]));
                    // Each value is the index of the existing group holding that trench, or -1 if
                    // none does.
                    int ai = an.FindIndex(a => a.Ids.Contains(ts[i].Id)), bi = an.FindIndex(a => a.Ids.Contains(ts[j].Id));
                    // Both trenches already sit in the same group, so only its longest run and
                    // duplicate flag are updated.
                    if (ai >= 0 && ai == bi) { var a = an[ai]; an[ai] = (a.Ids, Math.Max(a.LengthM, R), a.DupFan || dup); continue; }
                    var m = new HashSet<ObjectId> { ts[i].Id, ts[j].Id }; double longest = R; bool dd = dup;
                    // Indexes are removed highest first, so removing one does not shift the other
                    // before it is removed; the two groups and the new pair become one group.
                    foreach (int h in new[] { ai, bi }.Where(h => h >= 0).OrderByDescending(h => h)) { m.UnionWith(an[h].Ids); longest = Math.Max(longest, an[h].LengthM); dd |= an[h].DupFan; an.RemoveAt(h); }
                    an.Add((m, longest, dd));
                }
            return an.Select(a => (a.Ids.ToList(), a.LengthM, a.DupFan)).ToList();
        }
        /// <summary>
        /// Splits the given trenches into the connected group around the trench with the
        /// most members and notes for trenches that cannot be grouped.
        /// </summary>
        internal static (List<ObjectId> Comp, List<string> Custom) CollectDuplicateTrenches(Transaction t, ProjectSettings settings, KlPlan plan, ICollection<ObjectId> only)
        {
            double mpu = settings.MetersPerUnit ?? 1.0;
            var ids = new List<ObjectId>();
            var custom = new List<string>();
            foreach (var r in only.Select(id => CableLayout.ReadTrench(t, id))
                                  .Where(r => r != null && !HasBadPoints(t, r.Id)).ToList())
            {
                // A custom section takes precedence over the drawn note; a trench with any note is
                // reported and kept out of grouping.
                string note = r.Settings.Custom
                    ? "нестандартний переріз (" + r.Settings.CustomWidthMm + "; " + r.Settings.CustomDepthMm + ")"
                    : r.Drawn ? "уже нанесена" : "";
                if (note.Length == 0) ids.Add(r.Id);
                else custom.Add($"{CableLayout.TrenchShown(plan, r)}: {note}");
            }
            // With fewer than two groupable trenches there is nothing to merge, and the zero or
            // one id comes back as the group.
            if (ids.Count < 2) return (ids, custom);
            // The seed is the trench with the most members, with ties going to the longer one.
            var g = ids.Select(id => CableLayout.ReadTrench(t, id)).ToList()
                       .OrderByDescending(r => r.Members.Count()).ThenByDescending(r => r.LengthM).First();
            var comp = new List<ObjectId> { g.Id };
            var L = ids.ToDictionary(id => id, id => CableLayout.ToRoutePoints((Polyline)t.GetObject(id, OpenMode.ForRead), mpu));
            // comp grows inside the loop and the bound is re-read each pass, so newly added
            // trenches are searched too; the result is everything linked to the seed through
            // chains of near runs of 1 m or more.
            for (int i = 0; i < comp.Count; i++)
                foreach (var id in ids.Where(id => !comp.Contains(id)).ToList())
                    if (Core.Kl.RouteGeometry.RunsNear(L[comp[i]], L[id], 0.1, 1.0, 0.25).Sum(v => v.Length) >= 1) comp.Add(id);
            return (comp, custom);
        }
        /// <summary>Key of the section summary in a snapshot; it cannot be a handle, so it never meets a real object.</summary>
        const string SectionsKey = "#sections";

        /// <summary>The plan vertices of a polyline, in order.</summary>
        static List<Point2d> PointsOf(Transaction t, ObjectId id)
        {
            var pl = (Polyline)t.GetObject(id, OpenMode.ForRead);
            return Enumerable.Range(0, pl.NumberOfVertices).Select(pl.GetPoint2dAt).ToList();
        }

        /// <summary>
        /// A line or trench whose polyline cannot be measured: missing, erased, not a polyline,
        /// fewer than two vertices or a vertex that is not a finite number.
        /// </summary>
        static bool HasBadPoints(Transaction t, ObjectId id)
        {
            if (id.IsNull || id.IsErased || t.GetObject(id, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2) return true;
            for (int i = 0; i < pl.NumberOfVertices; i++)
            {
                var p = pl.GetPoint2dAt(i);
                if (!double.IsFinite(p.X) || !double.IsFinite(p.Y)) return true;
            }
            return false;
        }
    }
}
