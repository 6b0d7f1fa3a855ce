/*
 * Tests for the drawing layouts. OneLineLayout.Build turns a OneLineModel (transformers, coupler,
 * feeders on buses) into a drawing of positioned elements plus a feeder table, and Order gives the
 * feeder order it uses. KtpSheetLayout.Build gives each section's input, feeder and tie cells a
 * panel number, and CellText reads a column's text for a questionnaire row. Feeder gives every
 * feeder the same cable and 250 A breaker, so only name, bus and kW differ.
 */
using System.Linq;
using Ixdavel.Core.Scheme;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Single-line scheme and switchgear sheet layout.</summary>
    public class SchemeTests
    {
        static OneLineFeeder Feeder(string name, int bus, double? kw = null) => new OneLineFeeder
        {
            Name = name, Bus = bus, Kw = kw, Cable = "АВБШв 4×95",
            Protection = new OneLineDevice { Kind = "breaker", Type = "ВА-250", NominalA = 250 },
        };

        [Fact]
        public void Single_line_scheme_puts_feeders_under_their_bus_and_lists_them_in_the_table()
        {
            var model = new OneLineModel { TpName = "ТП-1" };
            model.Transformers.Add(new OneLineTransformer { Designation = "Т1", Type = "ТМГ-400", SnKva = 400 });
            model.Transformers.Add(new OneLineTransformer { Designation = "Т2", Type = "ТМГ-400", SnKva = 400 });
            model.Coupler = new OneLineDevice { Kind = "breaker", NominalA = 630 };
            // Feeders are added out of order, so Order and the cable positions must rearrange them
            // to Л-1, Л-2, Л-3.
            model.Feeders.Add(Feeder("Л-3", 2));
            model.Feeders.Add(Feeder("Л-1", 1, 42.5));
            model.Feeders.Add(Feeder("Л-2", 1));

            var d = OneLineLayout.Build(model, new OneLineRules());

            Assert.Equal(new[] { "Л-1", "Л-2", "Л-3" }, OneLineLayout.Order(model).Select(f => f.Name));
            var cables = d.Elements.Where(e => e.Role == "cable").ToList();
            Assert.True(cables[0].X < cables[1].X && cables[1].X < cables[2].X);
            // The second section's transformer stands to the right of the first section's feeders.
            Assert.True(d.Elements.Where(e => e.Role == "transformer").Last().X > cables[1].X);
            Assert.Single(d.Elements, e => e.Role == "coupler");
            var table = d.Tables.Single();
            Assert.Equal(4, table.Rows.Count);
            // Only Л-1 has a kW value. "42,5" shows it formatted with a decimal comma, and that it
            // sits at row index 1, column 4.
            Assert.Equal("42,5", table.Rows[1][4]);
        }

        [Fact]
        public void Switchgear_sheet_numbers_panels_by_section_and_fills_the_questionnaire()
        {
            var m = new KtpSheetModel { TpName = "ТП-1", Sections = 2 };
            m.Sources.Add(new KtpSource { Designation = "Т1", Section = 1, SnKva = 400, Apparatus = new OneLineDevice { Kind = "breaker", Type = "ВА-630", NominalA = 630 } });
            m.Sources.Add(new KtpSource { Designation = "Т2", Section = 2, SnKva = 400, Apparatus = new OneLineDevice { Kind = "breaker", Type = "ВА-630", NominalA = 630 } });
            // Feeders Л-1 to Л-3 go on section 1 and Л-4 and Л-5 on section 2. PanelLines[1] = 2
            // lets two lines share a panel in section 1. Section 2's two lines share panel 6
            // without any entry.
            for (int i = 1; i <= 5; i++) m.Feeders.Add(Feeder("Л-" + i, i <= 3 ? 1 : 2));
            m.PanelLines[1] = 2;

            var sheet = KtpSheetLayout.Build(m);

            // Section 1: input panel 1, lines in panels 2 (two cells) and 3; coupler panel 4; section 2: input 5, lines 6.
            Assert.Equal(new[] { 1, 2, 2, 3, 4, 5, 6, 6 }, sheet.Columns.Select(c => c.Panel));
            Assert.Equal(KtpColumn.Tie, sheet.Columns[4].Kind);
            // Column 0 is Т1's input, so the "Ток" row shows its apparatus's 630 A with the unit.
            Assert.Equal("630 А", KtpSheetLayout.CellText(m, sheet.Columns, sheet.Columns[0], "Ток"));
            // Each panel table contributes its rows after the first. The total must equal the
            // column count, one row per column.
            var panels = sheet.Drawing.Tables.Where(t => t.Role.StartsWith("pan")).SelectMany(t => t.Rows.Skip(1)).ToList();
            Assert.Equal(sheet.Columns.Count, panels.Count);
        }
    }
}
