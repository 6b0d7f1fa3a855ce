/*
 * Builds the earthworks table for cable trenches. It gets the trench plan from Plan, merges its
 * segments with TrenchPlanner.Merged and adds one row per merged group while summing volumes and
 * materials. A bold total row follows, then notes chosen by plan flags and the loaded norms.
 * FormatTapeWidths renders the tape-width list used in the coating column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using static Ixdavel.Acad.App;
using Lt = global::App.Text.StringTable;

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
            Title = Lt.CtD(),
            Head = [Lt.CoK(), Lt.CTg(), Lt.YX(), Lt.Ctd(), Lt.ST(), Lt.CtE(), Lt.Cte(), Lt.CtF(), Lt.Ctf(), Lt.CtG(), Lt.Ctg(), Lt.CtH(), Lt.Cth(), Lt.Text736()],
            Widths = [26, 26, 16, 18, 52, 16, 28, 22, 18, 20, 18, 56, 18, 61],
            Left = [0, 4, 11, 13],
            HeaderHeight = 12
        };
        var plan = Plan(db, tr, s);
        double dig = 0, back = 0, sand = 0, bricks = 0, tape = 0, pipe = 0;
        var slabs = new SortedDictionary<string, double>();
        // When the plan is by sections, segments are ordered by section group, then section order,
        // then start chainage before merging; otherwise the plan order is kept.
        foreach (var g in TrenchPlanner.Merged(plan.BySections
            ? plan.Segments.OrderBy(x => x.SectionGroup).ThenBy(x => new PlanHolder { plan = plan }.SectionOrder(x)).ThenBy(x => x.FromM).ToList() : plan.Segments, plan.BySections))
        {
            // Coating text depends on the protection kind: brick count, slab size and count, tape
            // widths with length, or the protection title; a group with protection Lt.pp() and no
            // cables gets an empty cell.
            var coating = g.Protection == Lt.ahy() ? Lt.Cti() + Num(g.BricksPcs, Lt.GetString342()) + Lt.we()
                : g.Protection == Lt.Cpf() ? $"{Lt.CtI()}{g.SlabSize}{Lt.GetString223()}{Num(g.SlabsPcs, Lt.GetString342())}{Lt.we()}"
                : g.Protection == Lt.afx() ? $"{FormatTapeWidths(g.TapeWidthsMm)}{Lt.GetString223()}{Num(g.TapeM, Lt.qB())}{Lt.SU()}"
                : g.Protection == Lt.pp() && g.CableCount == 0 ? Lt.GetString30() : ProtectionKinds.Title(g.Protection);
            // The row has fourteen cells, matching the fourteen headers and widths.
            t.Rows.Add([g.Title, Num(g.FromM, Lt.qB()) + Lt.wV() + Num(g.ToM, Lt.qB()), Num(g.LengthM, Lt.qB()),
                g.CableCount.ToString(Ru), string.Join(Lt.GetString223(), g.Cables.GroupBy(c => c.Key).Select(c => c.First().Display)),
                g.TypeTitle.Length > 0 ? g.TypeTitle : Lt.XD(),
                g.WidthMm > 0 ? g.WidthMm + Lt.GetString343() + g.TrenchDepthMm + (g.SlopeM > 0 ? Lt.Fc() + SlopeNorms.Text(g.SlopeM) : Lt.GetString30()) : Lt.GetString30(),
                g.DepthM > 0 ? Num(g.DepthM, Lt.qB()) : Lt.GetString30(),
                Num(g.DigM3, Lt.qB()), Num(g.BackfillM3, Lt.qB()), Num(g.SandM3, Lt.qB()),
                coating,
                g.PipeM > 0 ? Num(g.PipeM, Lt.qB()) : Lt.GetString30(),
                string.Join(Lt.Fc(), new[] { g.OverfullNote,
                    g.BaseType != null && g.DeepWhy.Length > 0 ? Lt.CtJ() + Num(g.DepthM, Lt.qB()) + Lt.UO() + g.DeepWhy : Lt.GetString30(),
                    SlopeText(g, norms),
                    g.ReservePipes > 0 ? $"{Lt.Ctj()}{g.ReservePipes}" : Lt.GetString30() }.Where(x => x.Length > 0))]);
            // These totals come from merged groups, while the total length and tape-width
            // breakdown below sum the plan's segments directly.
            dig += g.DigM3;
            back += g.BackfillM3;
            sand += g.SandM3;
            bricks += g.BricksPcs;
            tape += g.TapeM;
            pipe += g.PipeM;
            if (g.SlabsPcs > 0)
            {
                // A missing size leaves s0 at zero, so two groups with slab size X and 6 and 10
                // pieces give X → 16.
                slabs.TryGetValue(g.SlabSize, out var s0);
                slabs[g.SlabSize] = s0 + g.SlabsPcs;
            }
        }
        // Rows.Count is read before the total row is added, so this index points at that row.
        t.Bold.Add(t.Rows.Count);
        var statParts = new List<string>();
        if (bricks > 0) statParts.Add(Lt.CtK() + Num(bricks, Lt.GetString342()) + Lt.we());
        foreach (var sz in slabs) statParts.Add($"{Lt.CtI()}{sz.Key}{Lt.mW()}{Num(sz.Value, Lt.GetString342())}{Lt.we()}");
        // A segment adds its full tape length once per listed width, so widths [150, 150] with 20
        // m add 40 m under 150.
        foreach (var mm in plan.Segments.SelectMany(g => g.TapeWidthsMm.Select(w => (Width: w, LengthM: g.TapeM))).GroupBy(w => w.Width).OrderBy(w => w.Key))
            statParts.Add($"{Lt.Ctk()}{mm.Key}{Lt.mW()}{Num(mm.Sum(x => x.LengthM), Lt.qB())}{Lt.SU()}");
        // The overall tape total counts each segment with any tape width only once.
        if (plan.Segments.Any(g => g.TapeWidthsMm.Count > 0))
            statParts.Add(Lt.CtL() + Num(plan.Segments.Where(g => g.TapeWidthsMm.Count > 0).Sum(g => g.TapeM), Lt.qB()) + Lt.SU());
        t.Rows.Add([Lt.aHa(), Lt.GetString30(), Num(plan.Segments.Sum(g => g.LengthM), Lt.qB()), Lt.GetString30(), Lt.GetString30(), Lt.GetString30(), Lt.GetString30(), Lt.GetString30(),
            Num(dig, Lt.qB()), Num(back, Lt.qB()), Num(sand, Lt.qB()), string.Join(Lt.GetString63(), statParts), pipe > 0 ? Num(pipe, Lt.qB()) : Lt.GetString30(), Lt.GetString30()]);
        if (tape > 0) t.Notes.Add(Lt.Ctl());
        // Bedding is stored in metres and shown in millimetres, so 0.1 becomes 100.
        t.Notes.Add($"{Lt.CtM()}{norms.Document}{Lt.Ctm()}{Num(norms.BeddingM * 1000, Lt.GetString342())}{Lt.CtN()}");
        // The middle text is dropped when any section is existing.
        if (plan.BySections) t.Notes.Add(Lt.Ctn() + (plan.Sections.Any(s0 => s0.Existing) ? Lt.GetString30() : Lt.CtO()) + Lt.Cto());
        // The capped-layout note takes precedence over the cross-substitution note.
        if (plan.Layouts.Values.Any(x => x.Capped)) t.Notes.Add(Lt.aVZ());
        else if (plan.Segments.Any(g => g.CrossSubstitutedM > 0)) t.Notes.Add(Lt.CtP());
        var slopes = norms.Slopes;
        // The slope note appears only when slope norms are loaded and some segment has a slope;
        // repeated slope notes are listed once.
        if (slopes.Loaded)
        {
            var sloped = plan.Segments.Where(g => g.SlopeM > 0).ToList();
            if (sloped.Count > 0)
                t.Notes.Add(Lt.Ctp() + string.Join(Lt.GetString223(), sloped.Select(g => g.SlopeNote).Distinct()) + Lt.CtQ() + slopes.Document + Lt.GetString223() + slopes.SteepnessSource + Lt.GetString203());
        }
        return t;
    }

    /// <summary>
    /// An empty list gives Lt.Ctq(); equal widths are grouped in first-seen order and a repeated
    /// width also shows its count, so [150, 150, 300] yields two parts.
    /// </summary>
    internal static string FormatTapeWidths(IReadOnlyList<int> mm) =>
        mm.Count == 0 ? Lt.Ctq()
            : string.Join(Lt.Xk(), mm.GroupBy(v => v).Select(v => v.Count() > 1 ? $"{Lt.mW()}{v.Key}{Lt.mW()}{v.Count()}{Lt.GetString311()}" : $"{Lt.mW()}{v.Key}{Lt.mW()}"));
}
