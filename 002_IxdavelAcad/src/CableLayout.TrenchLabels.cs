/*
 * Builds display labels for trenches and pipe runs from a cable-layout plan. A label at a station
 * along a trench comes from the plan segments whose midpoint lies nearest that station. Pipe runs
 * fall back to trench or line names, and a run can be split wherever that label changes. Without
 * sections, member line names are joined instead, and references embedded in text are mapped back
 * to segment trench names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Spec;
namespace Ixdavel.Acad;
public static partial class CableLayout
{
    internal static string TrenchLabelAt(KlPlan plan, string trenchId, double st)
    {
        List<Ixdavel.Core.Kl.TrenchSegment> recs = plan.Segments.Where(s => s.TrenchId == trenchId).ToList();
        if (recs.Count == 0) return StringTable.GetString30();
        // Segments tied with the nearest midpoint within 1e-9 are all kept. For example, segments
        // 0–10 and 10–20 have midpoints 5 and 15, so at station 10 both are at distance 5 and both
        // section names are joined.
        double best = recs.Min(s => Math.Abs((s.FromM + s.ToM) / 2 - st));
        return string.Join(StringTable.GetString223(), (from s in recs
                                                        where Math.Abs((s.FromM + s.ToM) / 2 - st) <= best + 1e-9
                                                        orderby s.SectionNo, s.Slot
                                                        select s.Section).Distinct());
    }
    internal static string PipeRunLabel(KlPlan plan, PipeRun item)
    {
        // The label is taken at the run's midpoint only; a null or empty result falls back to the
        // trench name, then the line name.
        string label = TrenchLabelAt(plan, HandleOf(item.Line.Id), (item.FromM + item.ToM) / 2d);
        if (label == null || label.Length <= 0)
            return item.TrenchName.Length <= 0 ? item.Line.Name : item.TrenchName;
        return label;
    }
    internal static List<(string Label, double Length)> SplitPipeRunLabels(KlPlan plan, PipeRun run)
    {
        double from = run.FromM;
        double to = run.ToM;
        double span = to - from;
        string LabelAt(double m) => TrenchLabelAt(plan, HandleOf(run.Line.Id), m);
        if (span <= 1e-09)
            return new List<(string Label, double Length)> { (LabelAt(from), 0d) };
        // The run is sampled about every 0.5 m at interval centres. For a span of 1.2, count is 3
        // and step is 0.4, giving samples at from+0.2, from+0.6 and from+1.0.
        int count = Math.Max(1, (int)Math.Ceiling(span / 0.5));
        double step = span / count;
        List<double> samples = Enumerable.Range(0, count).Select(i => from + (i + 0.5) * step).ToList();
        List<(string Label, double Length)> parts = new List<(string Label, double Length)>();
        double start = from;
        string current = LabelAt(samples[0]);
        for (int i = 1; i < count; i++)
        {
            string next = LabelAt(samples[i]);
            if (next == current) continue;
            double lo = samples[i - 1];
            double hi = samples[i];
            // Bisection keeps lo on the current label and hi on the other, so 40 halvings place
            // the border within the sample gap divided by 2^40.
            for (int k = 0; k < 40; k++)
            {
                double mid = (lo + hi) / 2d;
                if (LabelAt(mid) == current) lo = mid;
                else hi = mid;
            }
            double border = (lo + hi) / 2d;
            // Each part runs from the previous border, or from the run start, so the lengths
            // always sum to the span.
            parts.Add((current, border - start));
            start = border;
            current = next;
        }
        parts.Add((current, to - start));
        return parts;
    }
    public static string TrenchShown(KlPlan plan, TrenchRecord t)
    {
        if (!plan.BySections) return t.Name;
        // Sections are matched to the trench by its handle; without any, member line names are
        // used.
        List<string> secs = plan.Sections.Where(s => s.TrenchId == HandleOf(t.Id)).Select(s => s.Name).ToList();
        return secs.Count <= 0
            ? JoinDistinctNames(t.Members.Select(id => plan.Lines.FirstOrDefault(l => l.Id == id)?.Name ?? ""))
            : string.Join(StringTable.GetString223(), secs);
    }
    internal static string JoinDistinctNames(IEnumerable<string> names)
    {
        // Empty names are dropped, duplicates removed and the rest sorted naturally; a single name
        // gets a different prefix than a list.
        List<string> sec = names.Where(n => !string.IsNullOrEmpty(n)).Distinct()
                                .OrderBy(n => n, NaturalComparer.Instance).ToList();
        return sec.Count == 0 ? StringTable.CRs()
             : sec.Count == 1 ? StringTable.tt() + sec[0]
                              : StringTable.aps() + string.Join(StringTable.GetString223(), sec);
    }
    internal static string ResolveObjectNames(Transaction tr, IEnumerable<ObjectId> ids)
        => JoinDistinctNames(ids.Where(id => !id.IsNull && !id.IsErased)
                                .Select(id => ReadLine(tr, id)?.Name ?? ""));
    internal static string WrapTrenchReference(TrenchRecord t, string name)
        => StringTable.CRT() + HandleOf(t.Id) + StringTable.CRt() + name + StringTable.CRT();
    internal static string TrenchMemberText(KlPlan plan, TrenchRecord t)
        => WrapTrenchReference(t, JoinDistinctNames(t.Members.Select(id => plan.Lines.FirstOrDefault(l => l.Id == id)?.Name ?? "")));
    internal static string ExpandHiddenReferences(KlPlan plan, string v)
    {
        // U+2063 marks embedded references, so text without it skips the regex entirely.
        if (v.IndexOf('\u2063') < 0) return v;
        return TRefRx.Replace(v, m =>
        {
            // The first segment with a matching trench id supplies the name; no match yields "?".
            foreach (Ixdavel.Core.Kl.TrenchSegment s in plan.Segments)
                if (s.TrenchId == m.Groups[1].Value)
                    return s.TrenchName;
            return "?";
        });
    }
    public static string TrenchShown(Database db, Transaction tr, ProjectSettings s, TrenchRecord t)
    {
        // When sections are off, this returns before any plan is built.
        if (!s.TrenchSections) return t.Name;
        return TrenchShown(Plan(db, tr, s), t);
    }
    public static string TrenchShown(Database db, ProjectSettings s, TrenchRecord t)
    {
        if (!s.TrenchSections) return t.Name;
        // The plan is read inside its own transaction, which is committed before the label is
        // returned.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            string shown = TrenchShown(Plan(db, tr, s), t);
            tr.Commit();
            return shown;
        }
    }
}
