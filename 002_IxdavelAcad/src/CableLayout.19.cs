using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using static Ixdavel.Acad.App;
using L = App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>Табличные построители раздела кабельных линий.</summary>
public static partial class CableLayout
{
    /// <summary>Таблица земляных работ по участкам траншей: строка на участок, итоговая строка
    /// и примечания по нормам подсыпки и откосов.</summary>
    public static DocTable Trenches(Database db, Transaction tr, ProjectSettings s)
    {
        var norms = Reference.Norms;
        var t = new DocTable
        {
            Title = L.CtD(),
            Head = [L.CoK(), L.CTg(), L.YX(), L.Ctd(), L.ST(), L.CtE(), L.Cte(), L.CtF(), L.Ctf(), L.CtG(), L.Ctg(), L.CtH(), L.Cth(), L.Text736()],
            Widths = [26, 26, 16, 18, 52, 16, 28, 22, 18, 20, 18, 56, 18, 61],
            Left = [0, 4, 11, 13],
            HeaderHeight = 12
        };
        var plan = Plan(db, tr, s);
        double dig = 0, back = 0, sand = 0, bricks = 0, tape = 0, pipe = 0;
        var slabs = new SortedDictionary<string, double>();
        // When the plan is split by sections, segments are ordered by section group, then section
        // order, then start station, so the merge sees each section's segments together; otherwise
        // the plan order is kept.
        foreach (var g in TrenchPlanner.Merged(plan.BySections
            ? plan.Segments.OrderBy(x => x.SectionGroup).ThenBy(x => SectionOrder(plan, x)).ThenBy(x => x.FromM).ToList() : plan.Segments, plan.BySections))
        {
            var coating = g.Protection == L.ahy() ? L.Cti() + Num(g.BricksPcs, L.GetString342()) + L.we()
                : g.Protection == L.Cpf() ? $"{L.CtI()}{g.SlabSize}{L.GetString223()}{Num(g.SlabsPcs, L.GetString342())}{L.we()}"
                : g.Protection == L.afx() ? $"{FormatTapeWidths(g.TapeWidthsMm)}{L.GetString223()}{Num(g.TapeM, L.qB())}{L.SU()}"
                : g.Protection == L.pp() && g.CableCount == 0 ? L.GetString30() : ProtectionKinds.Title(g.Protection);
            t.Rows.Add([g.Title, Num(g.FromM, L.qB()) + L.wV() + Num(g.ToM, L.qB()), Num(g.LengthM, L.qB()),
                g.CableCount.ToString(Ru), string.Join(L.GetString223(), g.Cables.GroupBy(c => c.Key).Select(c => c.First().Display)),
                g.TypeTitle.Length > 0 ? g.TypeTitle : L.XD(),
                g.WidthMm > 0 ? g.WidthMm + L.GetString343() + g.TrenchDepthMm + (g.SlopeM > 0 ? L.Fc() + SlopeNorms.Text(g.SlopeM) : L.GetString30()) : L.GetString30(),
                g.DepthM > 0 ? Num(g.DepthM, L.qB()) : L.GetString30(),
                Num(g.DigM3, L.qB()), Num(g.BackfillM3, L.qB()), Num(g.SandM3, L.qB()),
                coating,
                g.PipeM > 0 ? Num(g.PipeM, L.qB()) : L.GetString30(),
                string.Join(L.Fc(), new[] { g.OverfullNote,
                    g.BaseType != null && g.DeepWhy.Length > 0 ? L.CtJ() + Num(g.DepthM, L.qB()) + L.UO() + g.DeepWhy : L.GetString30(),
                    SlopeText(g, norms),
                    g.ReservePipes > 0 ? $"{L.Ctj()}{g.ReservePipes}" : L.GetString30() }.Where(x => x.Length > 0))]);
            dig += g.DigM3;
            back += g.BackfillM3;
            sand += g.SandM3;
            bricks += g.BricksPcs;
            tape += g.TapeM;
            pipe += g.PipeM;
            if (g.SlabsPcs > 0)
            {
                // A missing size leaves s0 at zero, so the first slab count for a size starts the
                // running total.
                slabs.TryGetValue(g.SlabSize, out var s0);
                slabs[g.SlabSize] = s0 + g.SlabsPcs;
            }
        }
        // The row index is taken before the totals row is added, so it marks that row as bold.
        t.Bold.Add(t.Rows.Count);
        var statParts = new List<string>();
        if (bricks > 0) statParts.Add(L.CtK() + Num(bricks, L.GetString342()) + L.we());
        foreach (var sz in slabs) statParts.Add($"{L.CtI()}{sz.Key}{L.mW()}{Num(sz.Value, L.GetString342())}{L.we()}");
        // Tape totals are grouped per width from every segment, so a segment with two tapes of one
        // width counts its length twice for that width.
        foreach (var mm in plan.Segments.SelectMany(g => g.TapeWidthsMm.Select(w => (Width: w, LengthM: g.TapeM))).GroupBy(w => w.Width).OrderBy(w => w.Key))
            statParts.Add($"{L.Ctk()}{mm.Key}{L.mW()}{Num(mm.Sum(x => x.LengthM), L.qB())}{L.SU()}");
        // The overall tape length counts each segment's length once, however many tapes it
        // carries, so it can be less than the sum of the per-width lines.
        if (plan.Segments.Any(g => g.TapeWidthsMm.Count > 0))
            statParts.Add(L.CtL() + Num(plan.Segments.Where(g => g.TapeWidthsMm.Count > 0).Sum(g => g.TapeM), L.qB()) + L.SU());
        // The length total comes from the unmerged plan segments, while volumes and pipe come from
        // the sums gathered over the merged rows.
        t.Rows.Add([L.aHa(), L.GetString30(), Num(plan.Segments.Sum(g => g.LengthM), L.qB()), L.GetString30(), L.GetString30(), L.GetString30(), L.GetString30(), L.GetString30(),
            Num(dig, L.qB()), Num(back, L.qB()), Num(sand, L.qB()), string.Join(L.GetString63(), statParts), pipe > 0 ? Num(pipe, L.qB()) : L.GetString30(), L.GetString30()]);
        if (tape > 0) t.Notes.Add(L.Ctl());
        // Bedding is held in metres and printed in millimetres; 0.1 m prints as 100.
        t.Notes.Add($"{L.CtM()}{norms.Document}{L.Ctm()}{Num(norms.BeddingM * 1000, L.GetString342())}{L.CtN()}");
        if (plan.BySections) t.Notes.Add(L.Ctn() + (plan.Sections.Any(s0 => s0.Existing) ? L.GetString30() : L.CtO()) + L.Cto());
        // The capped-layout note takes precedence, and the cross-substitution note is added only
        // when no layout is capped.
        if (plan.Layouts.Values.Any(x => x.Capped)) t.Notes.Add(L.aVZ());
        else if (plan.Segments.Any(g => g.CrossSubstitutedM > 0)) t.Notes.Add(L.CtP());
        var slopes = norms.Slopes;
        // The slope note is written only when slope norms are loaded and at least one segment has
        // a slope; repeated slope notes are listed once.
        if (slopes.Loaded)
        {
            var sloped = plan.Segments.Where(g => g.SlopeM > 0).ToList();
            if (sloped.Count > 0)
                t.Notes.Add(L.Ctp() + string.Join(L.GetString223(), sloped.Select(g => g.SlopeNote).Distinct()) + L.CtQ() + slopes.Document + L.GetString223() + slopes.SteepnessSource + L.GetString203());
        }
        return t;
    }

    /// <summary>
    /// An empty width list gives its own label; repeated widths are shown once with their count.
    /// </summary>
    internal static string FormatTapeWidths(IReadOnlyList<int> mm) =>
        mm.Count == 0 ? L.Ctq()
            : string.Join(L.Xk(), mm.GroupBy(v => v).Select(v => v.Count() > 1 ? $"{L.mW()}{v.Key}{L.mW()}{v.Count()}{L.GetString311()}" : $"{L.mW()}{v.Key}{L.mW()}"));
}
