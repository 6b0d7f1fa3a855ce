/*
 * Checks the specification side of the core. SpecBuilder turns pole entries and reference
 * installations into a numbered bill of materials and picks per-pole quantities. XlsxWriter packs
 * sheets into an xlsx zip, which the test opens again as XML parts. RuConfig writes a switchgear
 * configuration into a string dictionary and reads it back. Each fact builds its own inputs in
 * place.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Ixdavel.Core;
using Ixdavel.Core.Export;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Specification rows, xlsx export read back, switchgear configuration stored in drawing properties.</summary>
    public class SpecExportTests
    {
        [Fact]
        public void Bill_of_materials_sums_installation_rows_over_poles_and_warns_of_unknown_ones()
        {
            // The reference holds one grounding installation keyed "12" with a single row of 2 per
            // installation, and the bill looks installations up by this key.
            var reference = new ReferenceData();
            var inst = new InstallationInfo { Key = "12", Sheet = 12, Title = "Заземление опоры", Kind = InstallationClasses.Grounding };
            inst.Rows.Add(new InstallationRow { Name = "Заземлитель", Qty = 2, Unit = "шт.", MassKg = 1.5 });
            reference.Installations[inst.Key] = inst;
            var poles = new List<PoleEntry>();
            // Pole "1" uses installation "12" once and pole "2" uses it twice, so 3 installations
            // are counted in all.
            foreach (var (number, qty) in new[] { ("1", 1), ("2", 2) })
            {
                var pole = new PoleEntry { Number = number };
                pole.Installations.Add(("12", qty));
                poles.Add(pole);
            }
            // Key "99" is not in the reference. It adds no bill row (the count stays 2) and only
            // shows up in the warnings.
            poles[1].Installations.Add(("99", 1));

            var bom = SpecBuilder.Bom(poles, reference, out var warnings);

            Assert.Equal(2, bom.Count);
            // A level-1 heading row numbered "1" and named PurposeOther comes before the material
            // rows, which take numbers under it.
            Assert.Equal((1, "1", SpecBuilder.PurposeOther), (bom[0].Level, bom[0].Number, bom[0].Name));
            // 2 per installation × (1 + 2) installations.
            Assert.Equal(("1.1", "Заземлитель", 6.0), (bom[1].Number, bom[1].Name, bom[1].Qty));
            Assert.Contains(warnings, w => w.Contains("99"));
        }

        [Theory]
        // Bracketed figure: its own quantity for lighting poles.
        [InlineData("2 [3]", false, false, 2)]
        [InlineData("2 [3]", true, false, 3)]
        // A row with no-break quantities uses them on a pole without a break.
        [InlineData("2", false, true, 5)]
        [InlineData("2", true, true, 7)]
        public void Pole_spec_quantity_depends_on_lighting_and_break(string text, bool lighting, bool noBreak, double expected)
        {
            // The four figures 2, 3, 5 and 7 all differ, so the expected value shows which one
            // Quantity picked for each mix of lighting and no-break.
            var row = new SpecRow { QtyText = text, Qty = 2, QtyInBrackets = 3, HasNoBreak = noBreak, NoBreakQty = 5, NoBreakQtyInBrackets = 7 };
            Assert.Equal(expected, SpecBuilder.Quantity(row, new PoleOptions { Lighting = lighting, NoBreak = noBreak }));
        }

        [Fact]
        public void Xlsx_export_reads_back_cells_formulas_merges_and_styles()
        {
            // The sheet name holds a slash, which the writer replaces in workbook.xml. FreezeRows
            // 1 keeps the header row fixed.
            var sheet = new XlsxSheet { Name = "Спецификация/1", FreezeRows = 1 };
            sheet.AddBold("Наименование", "Кол.");
            sheet.Add("Заземлитель", 6.0);
            // The formula carries a cached result of 6 along with its text, but only the formula
            // text is checked below.
            sheet.Add("Итого", new XlsxFormula("SUM(B2:B2)", 6));
            sheet.Add("Примечание");
            // Zero-based row 3 with the column arguments 0 and 1 comes out as the range A4:B4. The
            // fill-and-border style becomes the third cellXfs entry.
            sheet.Merge(3, 0, 1, new XlsxStyle { Fill = "FFEB9C", Border = true });
            sheet.ColumnWidths.AddRange(new[] { 40.0, 10 });
            // The zip is opened on a copy of the written bytes, so the stream position left by
            // Write does not matter.
            var stream = new MemoryStream();
            XlsxWriter.Write(stream, new[] { sheet }, new XlsxBook { Title = "Спецификация" });

            using var zip = new ZipArchive(new MemoryStream(stream.ToArray()));
            XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            // Parses one named part of the package, opening the entry again on each call.
            XDocument Part(string name) => XDocument.Load(zip.GetEntry(name).Open());
            // The slash is not allowed in a sheet name.
            Assert.Equal("Спецификация_1", Part("xl/workbook.xml").Descendants(ns + "sheet").Single().Attribute("name").Value);
            // Cells are keyed by their r reference, such as "B2", which is written with column
            // letters and 1-based row numbers.
            var cells = Part("xl/worksheets/sheet1.xml").Descendants(ns + "c").ToDictionary(c => c.Attribute("r").Value);
            Assert.Equal("Заземлитель", cells["A2"].Value);
            Assert.Equal("6", cells["B2"].Element(ns + "v").Value);
            Assert.Equal("SUM(B2:B2)", cells["B3"].Element(ns + "f").Value);
            // The bold header cell carries a style index.
            Assert.NotNull(cells["A1"].Attribute("s"));
            Assert.Equal("A4:B4", Part("xl/worksheets/sheet1.xml").Descendants(ns + "mergeCell").Single().Attribute("ref").Value);
            // Default, bold and filled-with-border styles.
            Assert.Equal(3, Part("xl/styles.xml").Descendants(ns + "cellXfs").Single().Elements().Count());
        }

        /// <summary>
        /// Column letters count in base 26 with no zero digit. Index 26 wraps to AA, 701 = 26 × 26
        /// + 25 gives ZZ, and 702 is the first three-letter column.
        /// </summary>
        [Theory]
        [InlineData(0, "A")]
        [InlineData(25, "Z")]
        [InlineData(26, "AA")]
        [InlineData(701, "ZZ")]
        [InlineData(702, "AAA")]
        public void Xlsx_column_letters(int index, string letters) => Assert.Equal(letters, XlsxWriter.Column(index));

        [Fact]
        public void Switchgear_configuration_reads_back_its_inputs_and_couplers()
        {
            // After Align(2) the configuration holds two sources, which read back with ids T1 and
            // T2.
            var config = new RuConfig { Sections = 2, Ats = true, BusA = 1000 };
            config.Align(2);
            config.Couplers.Add(new RuCoupler { Apparatus = new RuApparatus { Type = "ВА-1000", NominalA = 1000, Electronic = true, Ir = 800 } });
            var store = new Dictionary<string, string>();
            // Write stores everything as string pairs, and Read rebuilds it from the same
            // dictionary. The nullable ratings NominalA and Ir come back with values.
            config.Write(store);

            var back = RuConfig.Read(store);

            Assert.Equal(new[] { "T1", "T2" }, back.Sources.Select(s => s.Id));
            Assert.Equal((1000.0, 800.0), (back.Couplers.Single().Apparatus.NominalA.Value, back.Couplers.Single().Apparatus.Ir.Value));
            Assert.True(back.Ats);
            Assert.Equal(1000, back.BusA);
        }

        [Fact]
        public void Post_name_names_the_first_version_and_lists_the_others_as_alternatives()
        {
            // In the output the word "high" is gone, the first two versions are joined by a comma,
            // and the third is put in brackets.
            Assert.Equal("Стойка СВ95, СВ95-1 (СВ95-2)", SpecBuilder.PostName("Стойка СВ95 high, СВ95-1, СВ95-2", ReferenceData.Regions[0]));
        }
    }
}
