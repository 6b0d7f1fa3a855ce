using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad;

/// <summary>
/// Specification documents and their placement on sheets: the specification and pole-list
/// documents, the split of a table into sheet pages, the paged insert and the sheet frames.
/// </summary>
public static partial class Tables
{
    /// <summary>Column widths of the specification form, paper millimetres (395 mm in all).</summary>
    private static readonly double[] SpecWidths = { 20, 130, 60, 35, 45, 20, 20, 25, 40 };

    /// <summary>
    /// The specification as a document: position, name, type or designation, product code,
    /// supplier, unit, quantity, mass of one unit, note; group rows (level 1) are bold.
    /// </summary>
    public static DocTable SpecDoc(List<BomRow> rows, string title)
    {
        var doc = new DocTable
        {
            Title = title ?? "",
            Head = new[] { "Поз.", "Наименование и техническая характеристика", "Тип, марка, обозначение документа",
                "Код продукции", "Поставщик", "Ед. изм.", "Кол.", "Масса 1 ед., кг", "Примечание" },
            Widths = SpecWidths.ToArray(),
            Left = new[] { 1, 2 },
        };
        foreach (var r in rows)
        {
            if (r.Level == 1) doc.Bold.Add(doc.Rows.Count);
            doc.Rows.Add(new[]
            {
                r.Number, r.Name, r.Designation, "", r.Supplier, r.Unit,
                r.QtyText.Length > 0 ? r.QtyText : r.Qty != 0 ? App.Num(r.Qty) : "",
                r.MassKg is double m ? App.Num(m) : "",
                r.Note,
            });
        }
        return doc;
    }

    /// <summary>The specification as a table object of the drawing, not yet inserted.</summary>
    public static Table Bom(Database db, List<BomRow> rows, string title) => FromDoc(db, SpecDoc(rows, title));

    /// <summary>The list of poles grouped by type: mark, name, drawing, count and the pole numbers.</summary>
    public static DocTable PoleListDoc(List<PoleListRow> rows, string title) => new DocTable
    {
        Title = title ?? "",
        Head = new[] { "Марка", "Наименование", "Чертёж", "Кол.", "Номера опор" },
        Widths = new double[] { 30, 80, 40, 15, 120 },
        Left = new[] { 1, 4 },
        Rows = rows.Select(r => new[] { r.Mark, r.Title, r.Drawing, r.Count.ToString(CultureInfo.InvariantCulture), r.Numbers }).ToList(),
    };

    /// <summary>
    /// The sheet rules a document is placed by. The rules file holds one set for all documents,
    /// so every key gets the current rules (null when the file is missing or invalid).
    /// </summary>
    public static SheetRules ResolveSheetRules(SheetRules current, string key) => current;

    /// <summary>
    /// Splits a table into sheet pages: the first page holds the title and head rows and as many
    /// rows as fit the first sheet's height above its stamp, every later page the head row and as
    /// many rows as fit a following sheet. A table that fits stays one page.
    /// </summary>
    public static List<Table> Paginate(Database db, Transaction tr, Table table, SheetRules rules)
    {
        double k = ProjectSettings.Load(db).UnitsPerPaperMm;
        int total = table.Rows.Count;
        // A merged first row is the title; the head row follows it.
        int lead = Math.Min(total, table.Cells[0, 0].IsMerged == true && table.Columns.Count > 1 ? 2 : 1);
        int head = lead - 1;
        var pages = new List<Table>();
        int next = lead;
        double leadH = Enumerable.Range(0, lead).Sum(r => table.Rows[r].Height);
        double headH = table.Rows[head].Height;
        while (true)
        {
            bool first = pages.Count == 0;
            double room = (first ? rules.FirstH : rules.NextH) * k - (first ? leadH : headH);
            int from = next;
            double used = 0;
            // At least one row goes on every page, so a row taller than the page still moves on.
            while (next < total && (next == from || used + table.Rows[next].Height <= room + 1e-9))
                used += table.Rows[next++].Height;
            var rowsOf = new List<int>();
            if (first) rowsOf.AddRange(Enumerable.Range(0, lead));
            else rowsOf.Add(head);
            rowsOf.AddRange(Enumerable.Range(from, next - from));
            pages.Add(CopyRows(table, rowsOf, first && lead == 2));
            if (next >= total) break;
        }
        return pages;
    }

    private static Table CopyRows(Table source, List<int> rows, bool titled)
    {
        int columns = source.Columns.Count;
        var t = new Table();
        t.SetSize(rows.Count, columns);
        for (int c = 0; c < columns; c++) t.Columns[c].Width = source.Columns[c].Width;
        for (int i = 0; i < rows.Count; i++)
        {
            t.Rows[i].Height = source.Rows[rows[i]].Height;
            for (int c = 0; c < columns; c++)
            {
                t.Cells[i, c].TextString = source.Cells[rows[i], c].TextString;
                t.Cells[i, c].TextHeight = source.Cells[rows[i], c].TextHeight;
            }
        }
        if (titled && columns > 1) t.MergeCells(CellRange.Create(t, 0, 0, 0, columns - 1));
        return t;
    }

    /// <summary>
    /// Inserts a table split into sheet pages, the pages side by side from <paramref name="at"/>
    /// one sheet width plus the gap apart; without sheet rules the table goes in whole. Returns
    /// the ids of the page tables; height is the tallest page, width the whole row of pages, end
    /// the point right of the last page.
    /// </summary>
    public static List<ObjectId> InsertPaged(Database db, Transaction tr, Table table, Point3d at, ProjectSettings s,
        out double height, out Point3d end, out double width, List<string> notes, List<ObjectId> sink,
        int firstSlot, string mode, string docCode, int gapMm)
    {
        double k = s.UnitsPerPaperMm;
        SheetRules rules = ResolveSheetRules(SheetRules.Current, docCode);
        List<Table> pages = rules != null ? Paginate(db, tr, table, rules) : new List<Table> { table };
        double step = rules != null ? (rules.WidthMm + (gapMm > 0 ? gapMm : rules.GapMm)) * k : 0;
        var ids = new List<ObjectId>();
        height = 0;
        width = 0;
        double x = at.X + firstSlot * step;
        foreach (Table page in pages)
        {
            ids.Add(Insert(db, tr, page, new Point3d(x, at.Y, at.Z), s));
            height = Math.Max(height, page.Height);
            width = x + page.Width - at.X;
            x += step > 0 ? step : page.Width;
        }
        end = new Point3d(at.X + width, at.Y, at.Z);
        sink?.AddRange(ids);
        LastMode = mode ?? string.Empty;
        LastSlots = pages.Count;
        LastSheets = pages.Select((p, i) => (firstSlot + i + 1).ToString(CultureInfo.InvariantCulture)).ToList();
        LastMissing = 0;
        if (notes != null && notes.Count > 0 && ids.Count > 0)
        {
            var text = new MText
            {
                Location = new Point3d(at.X, at.Y - height - 5 * k, at.Z),
                TextHeight = 2.5 * k,
                Width = pages[0].Width,
                Contents = string.Join("\\P", notes),
            };
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            NotesSink?.Add(AppendEntityByLayer(db, tr, ms, text));
        }
        return ids;
    }

    /// <summary>
    /// Places the sheet frame of slot <paramref name="slot"/> of a row of sheets starting at
    /// <paramref name="origin"/>; the frame's id is added to <see cref="LastFrames"/>.
    /// </summary>
    public static PlaceResult InsertSheetFrame(Database db, ProjectSettings s, SheetRules rules, Point3d origin, int slot,
        string title, string docCode, bool first)
    {
        double k = s.UnitsPerPaperMm;
        var at = new Point3d(origin.X + slot * (rules.WidthMm + rules.GapMm) * k, origin.Y - rules.HeightMm * k, origin.Z);
        var format = new SheetFormat(docCode ?? "", rules.WidthMm, rules.HeightMm);
        var res = SheetFrameNext.PlaceSheet(db, at, format, (slot + 1).ToString(CultureInfo.InvariantCulture), title, first || slot == 0, 0);
        if (res.Ok) LastFrames.Add(res.Id);
        return res;
    }

    /// <summary>Frames drawn with older blocks are taken over as the framework's own.</summary>
    public static (int Renamed, int Skipped) ConvertOldSheetFrames(Database db) => SheetFrameBlock.ConvertOld(db);

    /// <summary>The stamp of the sheets from the project card.</summary>
    public static StampData ReadStamp(Database db) => StampFields.FromDict(Obvovio.Acad.Sheets.ProjectCard.Get(db));

    /// <summary>Numbers the sheets anew and writes their stamp.</summary>
    public static void RenumberSheets(Database db) => SheetDrawing.Renumber(db);
}
