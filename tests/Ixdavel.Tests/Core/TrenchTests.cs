/*
 * Exercises trench planning. TrenchPlanner.Segments cuts a trench into stretches wherever the
 * cable set, a deep zone, a no-dig zone or an extra cut changes, and gives each stretch a type,
 * volumes and protection taken from KlNorms. TkSections, NumberTk and TkGaps then group and number
 * those stretches, while Merged joins equal neighbours into table rows. TrenchLayout.Assign works
 * one level up, sharing lines out between trenches. The planner tests all use the Norms table
 * built here.
 */
using System.Linq;
using Ixdavel.Core.Kl;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Trench layout: segments, type choice and volumes, protection, TK sections.</summary>
    public class TrenchTests
    {
        /// <summary>
        /// In this table Т-1 (300 mm) takes 2 cables and Т-2 (500 mm) takes 4, with volumes per 100
        /// m. Wider trenches are built from 50 mm wall gaps in 100 mm steps. Tape is allowed for up
        /// to 2 lines at up to 1 kV, in widths of 150 or 300 mm.
        /// </summary>
        static KlNorms Norms()
        {
            var n = new KlNorms
            {
                MaxCablesInTrench = 4,
                DiametersUpToMm = new[] { 50 },
                BeyondWallGapMm = 50,
                BeyondStepMm = 100,
                BeyondMinWidthMm = 600,
                TapeMaxLines = 2,
                TapeMaxVoltageKv = 1,
                TapeWidthsMm = new[] { 150, 300 },
                TapeOverhangM = 0.05,
            };
            n.TrenchTypes.Add(new TrenchType { Name = "Т-1", WidthMm = 300, DepthMm = 800, DigM3Per100m = 24, BackfillM3Per100m = 20, SandM3Per100m = 3, CableDepthMm = 700 });
            n.TrenchTypes.Add(new TrenchType { Name = "Т-2", WidthMm = 500, DepthMm = 800, DigM3Per100m = 40, BackfillM3Per100m = 34, SandM3Per100m = 5, CableDepthMm = 700 });
            n.Selection.Add(new TrenchSelectionRow { WidthMm = 300, Types = new[] { "Т-1" }, Cables = new int?[] { 2 } });
            n.Selection.Add(new TrenchSelectionRow { WidthMm = 500, Types = new[] { "Т-2" }, Cables = new int?[] { 4 } });
            return n;
        }

        /// <summary>
        /// Every test cable is 40 mm across at 0 kV, which is under the 50 mm diameter row and
        /// within the tape voltage limit.
        /// </summary>
        static CableOccupancy Cable(string id, double from, double to) =>
            new CableOccupancy { LineId = id, LineName = id, FromM = from, ToM = to, DiameterMm = 40, VoltageKv = 0 };

        [Fact]
        public void Segments_cut_where_cables_change_and_take_type_volumes_and_protection()
        {
            var t = new TrenchInput { TrenchId = "T", Name = "Траншея", LengthM = 100 };
            t.Cables.Add(Cable("A", 0, 100));
            t.Cables.Add(Cable("B", 40, 100));
            t.Cables.Add(Cable("C", 40, 100));

            var segs = TrenchPlanner.Segments(t, Norms());

            Assert.Equal(new[] { (0.0, 40.0), (40.0, 100.0) }, segs.Select(s => (s.FromM, s.ToM)));
            // One cable fits the narrow type, three need the wide one; volumes are per 100 m.
            Assert.Equal("Т-1", segs[0].Type.Name);
            // Т-1 digs 24 m³ per 100 m, so the 40 m stretch gives 24 × 0.4 = 9.6.
            Assert.Equal(9.6, segs[0].DigM3, 6);
            Assert.Equal("Т-2", segs[1].Type.Name);
            // Over 60 m, Т-2 gives 40 × 0.6 = 24 m³ of digging and 5 × 0.6 = 3 m³ of sand.
            Assert.Equal(24.0, segs[1].DigM3, 6);
            Assert.Equal(3.0, segs[1].SandM3, 6);
            // One line takes tape (140 mm of row and overhang -> the 150 mm tape); three lines are over the tape limit.
            Assert.Equal(ProtectionKinds.Tape, segs[0].Protection);
            Assert.Equal(new[] { 150 }, segs[0].TapeWidthsMm);
            // Tape length equals the 40 m segment length for the single tape width.
            Assert.Equal(40.0, segs[0].TapeM, 6);
            Assert.Equal(ProtectionKinds.Brick, segs[1].Protection);
        }

        [Fact]
        public void Deep_zone_deepens_the_trench_and_no_dig_zone_is_left_out()
        {
            var t = new TrenchInput { TrenchId = "T", LengthM = 100 };
            t.Cables.Add(Cable("A", 0, 100));
            // The deep zone over 60–80 m asks for 1000 mm cable depth. The no-dig zone over 90–100
            // m drops that stretch, so the last segment starts at 80.
            t.DeepZones.Add((60, 80, 1000, "под дорогой"));
            t.NoDigZones.Add((90, 100));

            var segs = TrenchPlanner.Segments(t, Norms());

            Assert.Equal(new[] { 0.0, 60.0, 80.0 }, segs.Select(s => s.FromM));
            var deep = segs[1];
            // 1100 = 1000 mm cable depth plus the 100 mm that Т-1 keeps between its 800 mm trench
            // depth and 700 mm cable depth.
            Assert.Equal(1100, deep.TrenchDepthMm);
            Assert.Equal(1.0, deep.DepthM, 6);
            Assert.Equal("под дорогой", deep.DeepWhy);
            // Off the table's shape: a prism 0.3 m wide, 1.1 m deep, 20 m long.
            Assert.Equal(6.6, deep.DigM3, 6);
        }

        [Fact]
        public void Beyond_the_selection_table_the_trench_is_widened_and_marked_overfull()
        {
            var t = new TrenchInput { TrenchId = "T", LengthM = 10 };
            // Five cables along the whole 10 m, one more than the widest table row holds.
            foreach (var id in new[] { "A", "B", "C", "D", "E" }) t.Cables.Add(Cable(id, 0, 10));

            var seg = Assert.Single(TrenchPlanner.Segments(t, Norms()));

            // 5 × 40 + 4 × 100 clearances + 2 × 50 wall gaps = 700 mm, on the 100 mm step.
            Assert.Null(seg.Type);
            // Type stays null because no selection row takes five cables. BaseType still records
            // Т-2.
            Assert.Equal("Т-2", seg.BaseType.Name);
            Assert.Equal(700, seg.WidthMm);
            Assert.True(seg.Overfull);
            // Five cables against the limit of 4 leaves the trench one cable over.
            Assert.Equal(1, seg.OverfullOver);
        }

        [Fact]
        public void Tk_sections_join_touching_segments_and_keep_pinned_numbers()
        {
            // Cables on 0–30 and 60–100 leave 30–60 empty. SkipEmpty keeps that stretch out, so
            // the two cabled stretches no longer touch and form two sections.
            var t = new TrenchInput { TrenchId = "T", LengthM = 100 };
            t.Cables.Add(Cable("A", 0, 30));
            t.Cables.Add(Cable("B", 60, 100));
            t.SkipEmpty = true;
            var segs = TrenchPlanner.Segments(t, Norms());

            var sections = TrenchPlanner.TkSections(segs);
            Assert.Equal(2, sections.Count);

            // The pin for trench T at 70 m falls in the second section. The pin for trench X
            // matches no section and is returned as dropped.
            var dropped = TrenchPlanner.NumberTk(sections, new[]
            {
                new TkPin { Number = 3, TrenchId = "T", StationM = 70 },
                new TkPin { Number = 5, TrenchId = "X", StationM = 0 },
            });
            // The first section takes 1 and the pinned one keeps 3, leaving 2 unused, which TkGaps
            // reports.
            Assert.Equal(new[] { 1, 3 }, sections.Select(s => s.Number));
            Assert.True(sections[1].Pinned);
            Assert.Equal("X", Assert.Single(dropped).TargetId);
            Assert.Equal(new[] { 2 }, TrenchPlanner.TkGaps(sections));
            // The section number is also written onto its segments, as the last segment shows.
            Assert.Equal(3, segs.Last().SectionNo);
        }

        [Fact]
        public void Merged_joins_equal_neighbours_and_sums_their_volumes()
        {
            var t = new TrenchInput { TrenchId = "T", LengthM = 100 };
            t.Cables.Add(Cable("A", 0, 100));
            // An extra cut at 50 m splits a uniform trench into two segments of 12 m³ digging
            // each.
            t.ExtraCuts.Add(50);
            var segs = TrenchPlanner.Segments(t, Norms());
            Assert.Equal(2, segs.Count);

            // The two equal neighbours come back as one 100 m row, with digging summed as 12 + 12
            // = 24 m³.
            var row = Assert.Single(TrenchPlanner.Merged(segs, false));
            Assert.Equal(100.0, row.LengthM, 6);
            Assert.Equal(24.0, row.DigM3, 6);
        }

        [Fact]
        public void Layout_uses_the_fewest_trenches_for_the_cable_limit_and_parts_a_category_I_pair()
        {
            var input = new LayoutInput();
            input.Lines.Add(new LayoutLine { Id = "1", Name = "Л-1", Cables = 3, LengthM = 300, CategoryI = true, PartnerId = "2" });
            input.Lines.Add(new LayoutLine { Id = "2", Name = "Л-2", Cables = 1, LengthM = 200 });
            input.Lines.Add(new LayoutLine { Id = "3", Name = "Л-3", Cables = 3, LengthM = 100 });
            input.Groups.Add(new System.Collections.Generic.HashSet<string> { "1", "2", "3" });

            var r = TrenchLayout.Assign(input, new LayoutRules { MaxCables = 4 });

            // 7 cables at 4 a trench need two trenches; the category I pair lies apart.
            Assert.Equal(2, r.Count);
            Assert.NotEqual(r.Slot["1"], r.Slot["2"]);
            Assert.NotEqual(r.Slot["1"], r.Slot["3"]);
            Assert.Empty(r.Warnings);

            // "All in one trench" still gives the second line of a category I pair its own trench,
            // and warns about it and about the cables over the limit.
            input.OneTrench = true;
            var one = TrenchLayout.Assign(input, new LayoutRules { MaxCables = 4 });
            Assert.Equal(0, one.Slot["3"]);
            Assert.NotEqual(one.Slot["1"], one.Slot["2"]);
            Assert.Equal(2, one.Warnings.Count);
        }
    }
}
