/*
 * Packs a list of sheet descriptions into an .xlsx package: a ZIP of fixed OOXML parts plus one
 * worksheet part per sheet, written in one pass by Write. SheetXml turns each sheet into XML
 * first, registering every cell style in a shared StyleTable, so styles.xml can list every style
 * index the sheets use. Sheet i (from zero) becomes sheet{i+1}.xml, with sheetId and relationship
 * id rId{i+1}; localSheetId stays i. The page header is filled into each sheet through a
 * placeholder left in its XML. External hyperlinks get their own relationship part per sheet,
 * paired with the sheet's hyperlink elements by position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;

namespace Ixdavel.Core.Export
{
    /// <summary>
    /// Запись книги .xlsx (Office Open XML): листы с ячейками, стилями, объединениями, ширинами,
    /// высотами, закреплением, автофильтром, ссылками и параметрами печати.
    /// </summary>
    public static class XlsxWriter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Буквы столбца по индексу от нуля: 0 → A, 25 → Z, 26 → AA.</summary>
        public static string Column(int index)
        {
            // The digits are built in bijective base 26, where there is no zero digit. Index 26
            // gives n = 27: 26 % 26 = 0 puts 'A', then n = 1 puts another 'A', so the result is
            // "AA". A negative index yields an empty string.
            var sb = new StringBuilder();
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                sb.Insert(0, (char)('A' + (n - 1) % 26));
            return sb.ToString();
        }

        /// <summary>Адрес ячейки по индексам строки и столбца от нуля: (0, 0) → A1.</summary>
        public static string Cell(int row, int col) => Column(col) + (row + 1).ToString(Inv);

        /// <summary>Записывает книгу в файл, заменяя существующий.</summary>
        public static void Write(string path, IEnumerable<XlsxSheet> sheets, XlsxBook book = null)
        {
            // File.Create truncates an existing file; the using closes it after the ZIP has been
            // finished.
            using var file = File.Create(path);
            Write(file, sheets, book);
        }

        /// <summary>Записывает книгу в поток.</summary>
        public static void Write(Stream stream, IEnumerable<XlsxSheet> sheets, XlsxBook book = null)
        {
            // A null book means default title, program, date and header.
            book ??= new XlsxBook();
            var list = sheets.ToList();
            // With no sheets an empty one is added, so the workbook always has at least one sheet.
            if (list.Count == 0) list.Add(new XlsxSheet());
            var names = SheetNames(list);
            var styles = new StyleTable();
            // Each sheet's cell styles are registered before the styles part is written.
            var sheetXml = list.Select((s, i) => SheetXml(s, styles, out var links)).ToList();
            // The links are captured in the same order SheetXml enumerated them, so the k-th
            // hyperlink element and the k-th relationship both use rIdLk.
            var sheetLinks = list.Select(s => s.Links.ToList()).ToList();

            // leaveOpen keeps the caller's stream usable. The archive's central directory is
            // written when the using disposes it at the end of the method.
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            Entry(zip, "[Content_Types].xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                string.Concat(list.Select((_, i) => $"<Override PartName=\"/xl/worksheets/sheet{i + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>")) +
                "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>" +
                "<Override PartName=\"/docProps/core.xml\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\"/>" +
                "<Override PartName=\"/docProps/app.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.extended-properties+xml\"/>" +
                "</Types>");
            Entry(zip, "_rels/.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/>" +
                "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties\" Target=\"docProps/core.xml\"/>" +
                "<Relationship Id=\"rId3\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties\" Target=\"docProps/app.xml\"/>" +
                "</Relationships>");
            // The creation time is converted to UTC and written with a literal Z, in the W3CDTF
            // form the xsi:type names.
            Entry(zip, "docProps/core.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" " +
                "xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                $"<dc:title>{X(book.Title)}</dc:title><dc:creator>{X(book.Program)}</dc:creator>" +
                $"<dcterms:created xsi:type=\"dcterms:W3CDTF\">{book.Created.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", Inv)}</dcterms:created>" +
                "</cp:coreProperties>");
            Entry(zip, "docProps/app.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\">" +
                $"<Application>{X(book.Program)}</Application></Properties>");

            var wb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" " +
                "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>");
            // sheetId and r:id use i+1, so they match the worksheet relationships built below; the
            // names come from SheetNames, already unique.
            for (int i = 0; i < list.Count; i++)
                wb.Append($"<sheet name=\"{X(names[i])}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>");
            wb.Append("</sheets>");
            var defined = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                // The sheet name is quoted for a formula reference, with each apostrophe doubled;
                // O'Brien becomes 'O''Brien'.
                var q = "'" + names[i].Replace("'", "''") + "'";
                // Print title rows are zero-based and become an absolute row range: From = 0, To =
                // 1 gives $1:$2.
                if (list[i].PrintTitleRows is { } pt)
                    defined.Append($"<definedName name=\"_xlnm.Print_Titles\" localSheetId=\"{i}\">{X(q)}!${pt.From + 1}:${pt.To + 1}</definedName>");
                // The hidden filter range repeats the sheet's autoFilter with absolute references,
                // scoped to that sheet by localSheetId.
                if (list[i].AutoFilter is { } af)
                    defined.Append($"<definedName name=\"_xlnm._FilterDatabase\" localSheetId=\"{i}\" hidden=\"1\">{X(q)}!{Abs(af.R1, af.C1)}:{Abs(af.R2, af.C2)}</definedName>");
            }
            if (defined.Length > 0) wb.Append("<definedNames>").Append(defined).Append("</definedNames>");
            wb.Append("</workbook>");
            Entry(zip, "xl/workbook.xml", wb.ToString());

            var rels = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            for (int i = 0; i < list.Count; i++)
                rels.Append($"<Relationship Id=\"rId{i + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>");
            // The styles relationship takes the id after the last sheet's, so it never collides
            // with a worksheet id.
            rels.Append($"<Relationship Id=\"rId{list.Count + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/>");
            rels.Append("</Relationships>");
            Entry(zip, "xl/_rels/workbook.xml.rels", rels.ToString());
            Entry(zip, "xl/styles.xml", styles.Xml());

            for (int i = 0; i < list.Count; i++)
            {
                // &L is the header code for the left section; its ampersand must be escaped in
                // XML. An empty HeaderLeft removes the placeholder and writes no header.
                var header = book.HeaderLeft.Length > 0 ? $"<headerFooter><oddHeader>&amp;L{X(book.HeaderLeft)}</oddHeader></headerFooter>" : "";
                Entry(zip, $"xl/worksheets/sheet{i + 1}.xml", sheetXml[i].Replace("\u0001HEADER\u0001", header));
                // A relationship part is written only for sheets with links, matching the
                // hyperlinks element SheetXml emits only in that case.
                if (sheetLinks[i].Count > 0)
                {
                    var sr = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                        "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
                    for (int k = 0; k < sheetLinks[i].Count; k++)
                        sr.Append($"<Relationship Id=\"rIdL{k + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink\" Target=\"{X(sheetLinks[i][k].Value)}\" TargetMode=\"External\"/>");
                    sr.Append("</Relationships>");
                    Entry(zip, $"xl/worksheets/_rels/sheet{i + 1}.xml.rels", sr.ToString());
                }
            }
        }

        private static string Abs(int row, int col) => "$" + Column(col) + "$" + (row + 1).ToString(Inv);

        /// <summary>Имена листов: без запрещённых знаков, не длиннее 31 знака, без повторов.</summary>
        private static List<string> SheetNames(List<XlsxSheet> sheets)
        {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            foreach (var s in sheets)
            {
                // The characters []:*?/\ become underscores, and the name is trimmed.
                var name = new string((s.Name ?? "").Select(ch => "[]:*?/\\".IndexOf(ch) >= 0 ? '_' : ch).ToArray()).Trim();
                // A name that is empty after cleaning falls back to "Лист".
                if (name.Length == 0) name = "Лист";
                if (name.Length > 31) name = name.Substring(0, 31);
                var unique = name;
                // Uniqueness ignores case. Repeats get " (2)", " (3)" and so on, cutting the base
                // name so the total stays 31 characters; two sheets named "Итоги" give "Итоги" and
                // "Итоги (2)".
                for (int n = 2; !used.Add(unique); n++)
                {
                    var suffix = " (" + n.ToString(Inv) + ")";
                    unique = (name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix;
                }
                result.Add(unique);
            }
            return result;
        }

        private static string SheetXml(XlsxSheet s, StyleTable styles, out int links)
        {
            var bold = new XlsxStyle { Bold = true };
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" " +
                "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
            // sheetPr is always written, even when it stays empty.
            sb.Append("<sheetPr>");
            if (s.TabColor.Length > 0) sb.Append($"<tabColor rgb=\"{Argb(s.TabColor)}\"/>");
            // fitToPage here enables the fitToWidth and fitToHeight values written in pageSetup
            // below, so both are written only together.
            if (s.PageSetup) sb.Append("<pageSetUpPr fitToPage=\"1\"/>");
            sb.Append("</sheetPr>");
            sb.Append("<sheetViews><sheetView workbookViewId=\"0\"").Append(s.ShowGrid ? "" : " showGridLines=\"0\"").Append('>');
            // Frozen panes take xSplit and ySplit counts and the first scrolling cell. FreezeRows
            // = 1 with no frozen columns gives ySplit="1", topLeftCell A2 and active pane
            // bottomLeft.
            if (s.FreezeRows > 0 || s.FreezeColumns > 0)
            {
                sb.Append("<pane");
                if (s.FreezeColumns > 0) sb.Append($" xSplit=\"{s.FreezeColumns}\"");
                if (s.FreezeRows > 0) sb.Append($" ySplit=\"{s.FreezeRows}\"");
                var pane = s.FreezeRows > 0 && s.FreezeColumns > 0 ? "bottomRight" : s.FreezeRows > 0 ? "bottomLeft" : "topRight";
                sb.Append($" topLeftCell=\"{Cell(s.FreezeRows, s.FreezeColumns)}\" activePane=\"{pane}\" state=\"frozen\"/>");
            }
            sb.Append("</sheetView></sheetViews>");
            if (s.ColumnWidths.Count > 0)
            {
                sb.Append("<cols>");
                // Widths go one column each, from the first column; a sheet can't set a width for
                // a later column alone.
                for (int c = 0; c < s.ColumnWidths.Count; c++)
                    sb.Append($"<col min=\"{c + 1}\" max=\"{c + 1}\" width=\"{s.ColumnWidths[c].ToString("0.##", Inv)}\" customWidth=\"1\"/>");
                sb.Append("</cols>");
            }
            sb.Append("<sheetData>");
            for (int r = 0; r < s.Rows.Count; r++)
            {
                // A null row still writes an empty row element, keeping row numbers aligned with
                // indexes.
                var cells = s.Rows[r] ?? Array.Empty<object>();
                sb.Append($"<row r=\"{r + 1}\"");
                if (s.RowHeights.TryGetValue(r, out var ht)) sb.Append($" ht=\"{ht.ToString("0.##", Inv)}\" customHeight=\"1\"");
                sb.Append('>');
                // The loop runs past the last value when ColumnSpan asks for it, so styled empty
                // cells such as bordered blanks are still written.
                int span = Math.Max(cells.Length, s.ColumnSpan(r));
                for (int c = 0; c < span; c++)
                {
                    var value = c < cells.Length ? cells[c] : null;
                    // A per-cell style wins over the bold-row default; style index 0 is the plain
                    // default xf.
                    var style = s.StyleAt(r, c) ?? (s.BoldRows.Contains(r) ? bold : null);
                    int xf = style == null ? 0 : styles.Index(style);
                    // Cells with neither a value nor a style are left out entirely.
                    if (value == null && xf == 0) continue;
                    sb.Append($"<c r=\"{Cell(r, c)}\"").Append(xf > 0 ? $" s=\"{xf}\"" : "");
                    switch (value)
                    {
                        case null: sb.Append("/>"); break;
                        case XlsxFormula f:
                            // The leading '=' is removed because the f element holds the formula
                            // without it; the cached value lets readers show a result without
                            // recalculating.
                            sb.Append($"><f>{X(f.Formula.TrimStart('='))}</f><v>{Num(f.Value)}</v></c>"); break;
                        case bool b: sb.Append($" t=\"b\"><v>{(b ? 1 : 0)}</v></c>"); break;
                        case double or float or decimal or int or long or short or byte or uint or ulong:
                            // All the listed numeric types are stored as double, through Num.
                            sb.Append($"><v>{Num(Convert.ToDouble(value, Inv))}</v></c>"); break;
                        case DateTime dt:
                            // Dates are written as text "dd.MM.yyyy", not as date serial numbers,
                            // so spreadsheet date arithmetic won't apply to them.
                            sb.Append($" t=\"inlineStr\"><is><t>{X(dt.ToString("dd.MM.yyyy", Inv))}</t></is></c>"); break;
                        default:
                            // Any other value becomes invariant text; xml:space preserve keeps its
                            // leading and trailing spaces.
                            sb.Append($" t=\"inlineStr\"><is><t xml:space=\"preserve\">{X(Convert.ToString(value, Inv))}</t></is></c>"); break;
                    }
                }
                sb.Append("</row>");
            }
            sb.Append("</sheetData>");
            if (s.AutoFilter is { } af) sb.Append($"<autoFilter ref=\"{Cell(af.R1, af.C1)}:{Cell(af.R2, af.C2)}\"/>");
            if (s.Merges.Count > 0)
            {
                sb.Append($"<mergeCells count=\"{s.Merges.Count}\">");
                foreach (var m in s.Merges) sb.Append($"<mergeCell ref=\"{Cell(m.R1, m.C1)}:{Cell(m.R2, m.C2)}\"/>");
                sb.Append("</mergeCells>");
            }
            links = s.Links.Count;
            if (links > 0)
            {
                sb.Append("<hyperlinks>");
                int k = 0;
                foreach (var link in s.Links) sb.Append($"<hyperlink ref=\"{Cell(link.Key.Item1, link.Key.Item2)}\" r:id=\"rIdL{++k}\"/>");
                sb.Append("</hyperlinks>");
            }
            // Margins are fixed for every sheet and given in inches, as OOXML page margins are.
            sb.Append("<pageMargins left=\"0.7\" right=\"0.5\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/>");
            if (s.PageSetup)
                sb.Append($"<pageSetup paperSize=\"{s.PaperSize}\" orientation=\"{(s.Landscape ? "landscape" : "portrait")}\" fitToWidth=\"1\" fitToHeight=\"0\"/>");
            // The marker sits after pageSetup, where headerFooter belongs in worksheet element
            // order; Write replaces it.
            sb.Append("\u0001HEADER\u0001");
            sb.Append("</worksheet>");
            return sb.ToString();
        }

        /// <summary>
        /// Infinity and NaN can't be stored in a cell value, so they become 0; "R" keeps the double
        /// round-trippable.
        /// </summary>
        private static string Num(double v) => double.IsFinite(v) ? v.ToString("R", Inv) : "0";

        /// <summary>Цвет «RRGGBB» или «#RRGGBB» как ARGB для OOXML.</summary>
        private static string Argb(string color)
        {
            // A six-digit colour gets FF, fully opaque, in front: "#1f4e79" gives "FF1F4E79".
            // Other lengths pass through unchanged, so an eight-digit ARGB value works as given.
            var c = color.TrimStart('#').ToUpperInvariant();
            return c.Length == 6 ? "FF" + c : c;
        }

        /// <summary>
        /// Control characters other than tab, LF and CR are dropped because XML 1.0 can't carry
        /// them; then the five XML special characters are escaped.
        /// </summary>
        private static string X(string s) => SecurityElement.Escape(
            new string((s ?? "").Where(ch => ch == '\t' || ch == '\n' || ch == '\r' || ch >= ' ').ToArray()));

        private static void Entry(ZipArchive zip, string name, string content)
        {
            var e = zip.CreateEntry(name, CompressionLevel.Optimal);
            // UTF-8 without a BOM, matching the declared encoding. The writer is disposed at the
            // end of the method, closing the entry stream before the next CreateEntry, because
            // create mode allows one open entry at a time.
            using var w = new StreamWriter(e.Open(), new UTF8Encoding(false));
            w.Write(content);
        }

        /// <summary>Таблица стилей книги: шрифты, заливки, рамки, форматы и их сочетания по ключу стиля.</summary>
        private sealed class StyleTable
        {
            /// <summary>
            /// Index 0 of each list is the default the plain xf points to. The first two fills,
            /// none and gray125, are the reserved pair spreadsheet readers expect.
            /// </summary>
            private readonly List<string> _fonts = new() { "<font><sz val=\"10\"/><name val=\"Arial\"/></font>" };
            private readonly List<string> _fills = new() { "<fill><patternFill patternType=\"none\"/></fill>", "<fill><patternFill patternType=\"gray125\"/></fill>" };
            private readonly List<string> _borders = new() { "<border><left/><right/><top/><bottom/><diagonal/></border>" };
            private readonly List<string> _formats = new();
            private readonly List<string> _xfs = new() { "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>" };
            /// <summary>
            /// The cache goes by style Key alone, so two styles with equal keys share one xf even
            /// if other properties differ.
            /// </summary>
            private readonly Dictionary<string, int> _byKey = new(StringComparer.Ordinal);

            public int Index(XlsxStyle s)
            {
                // The first new style gets xf 1, because xf 0 is the default.
                if (_byKey.TryGetValue(s.Key, out var i)) return i;
                var font = "<font>" + (s.Bold ? "<b/>" : "") + (s.Italic ? "<i/>" : "") + (s.Underline ? "<u/>" : "") +
                           $"<sz val=\"{s.Size.ToString("0.##", Inv)}\"/>" + (s.Color.Length > 0 ? $"<color rgb=\"{Argb(s.Color)}\"/>" : "") +
                           "<name val=\"Arial\"/></font>";
                var fill = s.Fill.Length > 0
                    ? $"<fill><patternFill patternType=\"solid\"><fgColor rgb=\"{Argb(s.Fill)}\"/><bgColor indexed=\"64\"/></patternFill></fill>"
                    : _fills[0];
                // A medium top or bottom edge overrides the thin border. Left and right are thin
                // only when Border is set, otherwise empty.
                string Side(string name, bool medium) =>
                    medium ? $"<{name} style=\"medium\"><color auto=\"1\"/></{name}>"
                    : s.Border ? $"<{name} style=\"thin\"><color auto=\"1\"/></{name}>" : $"<{name}/>";
                var border = "<border>" + Side("left", false) + Side("right", false) + Side("top", s.TopMedium) +
                             Side("bottom", s.BottomMedium) + "<diagonal/></border>";
                int numFmt = 0;
                if (s.Format.Length > 0)
                {
                    int k = _formats.IndexOf(s.Format);
                    if (k < 0) { _formats.Add(s.Format); k = _formats.Count - 1; }
                    // Custom number formats start at id 164, above the built-in ids; the first
                    // distinct format gets 164, the next 165, and a repeated format reuses its id.
                    numFmt = 164 + k;
                }
                var align = "<alignment" + (s.HAlign.Length > 0 ? $" horizontal=\"{s.HAlign}\"" : "") +
                            (s.VAlign.Length > 0 ? $" vertical=\"{s.VAlign}\"" : "") + (s.Wrap ? " wrapText=\"1\"" : "") +
                            (s.Indent > 0 ? $" indent=\"{s.Indent}\"" : "") + "/>";
                // Fonts, fills and borders are deduplicated by exact XML text through Add, so
                // equal parts share one index.
                _xfs.Add($"<xf numFmtId=\"{numFmt}\" fontId=\"{Add(_fonts, font)}\" fillId=\"{Add(_fills, fill)}\" borderId=\"{Add(_borders, border)}\" xfId=\"0\"" +
                         (numFmt > 0 ? " applyNumberFormat=\"1\"" : "") + " applyFont=\"1\" applyFill=\"1\" applyBorder=\"1\" applyAlignment=\"1\">" + align + "</xf>");
                return _byKey[s.Key] = _xfs.Count - 1;
            }

            private static int Add(List<string> list, string item)
            {
                // The search is linear on the XML string; list order is the id order written by
                // Xml, so items are only ever appended.
                int i = list.IndexOf(item);
                if (i >= 0) return i;
                list.Add(item);
                return list.Count - 1;
            }

            public string Xml()
            {
                var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                    "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
                // numFmts is written only when a custom format exists; the ids here are the same
                // 164 + position that Index assigned.
                if (_formats.Count > 0)
                {
                    sb.Append($"<numFmts count=\"{_formats.Count}\">");
                    for (int i = 0; i < _formats.Count; i++) sb.Append($"<numFmt numFmtId=\"{164 + i}\" formatCode=\"{X(_formats[i])}\"/>");
                    sb.Append("</numFmts>");
                }
                sb.Append($"<fonts count=\"{_fonts.Count}\">").Append(string.Concat(_fonts)).Append("</fonts>");
                sb.Append($"<fills count=\"{_fills.Count}\">").Append(string.Concat(_fills)).Append("</fills>");
                sb.Append($"<borders count=\"{_borders.Count}\">").Append(string.Concat(_borders)).Append("</borders>");
                sb.Append("<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>");
                sb.Append($"<cellXfs count=\"{_xfs.Count}\">").Append(string.Concat(_xfs)).Append("</cellXfs>");
                sb.Append("<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles>");
                sb.Append("</styleSheet>");
                return sb.ToString();
            }
        }
    }
}
