using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>
/// Document tables in model space: the snapshot an insert is measured against, the insert of a
/// <see cref="DocTable"/> as a table object, and turning what an insert added to the view.
/// </summary>
public static partial class Tables
{
    /// <summary>The mode the latest <see cref="InsertDoc"/> was asked for (empty for none).</summary>
    public static string LastMode { get; private set; } = string.Empty;

    /// <summary>Sheet frames the latest insert drew (a plain table insert draws none).</summary>
    public static List<ObjectId> LastFrames { get; set; } = new List<ObjectId>();

    /// <summary>Sheets the latest insert filled.</summary>
    public static List<string> LastSheets { get; private set; } = new List<string>();

    /// <summary>Sheet slots the latest insert took.</summary>
    public static int LastSlots { get; private set; }

    /// <summary>Sheets the latest insert needed but could not find.</summary>
    public static int LastMissing { get; private set; }

    /// <summary>When set, the ids of the note texts an insert draws are added here.</summary>
    public static List<ObjectId> NotesSink { get; set; }

    /// <summary>Set by callers around inserts that should not ask the user about short tables.</summary>
    public static bool AskShort { get; set; }

    /// <summary>Every object now in model space, so the objects an insert adds can be told apart.</summary>
    public static HashSet<ObjectId> Snapshot(Database db, Transaction tr)
    {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        return new HashSet<ObjectId>(ms.Cast<ObjectId>());
    }

    /// <summary>
    /// Inserts a document as one table object with its upper left corner at <paramref name="at"/>:
    /// a title row when the document has a title, the head row when it has a head, then its rows.
    /// Column widths are the document's widths in paper millimetres (20 mm where none is given),
    /// rows are 8 mm high and texts 2.5 mm, all scaled by the project's units per paper millimetre.
    /// Returns the table's id; <paramref name="height"/> is its height in drawing units.
    /// </summary>
    public static ObjectId InsertDoc(Database db, Transaction tr, DocTable doc, Point3d at, ProjectSettings s,
        out double height, string mode, int page)
    {
        double k = s.UnitsPerPaperMm;
        Table table = BuildTable(doc, k);
        table.Position = at;
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        ObjectId id = AppendEntityByLayer(db, tr, ms, table);
        height = table.Height;
        LastMode = mode ?? string.Empty;
        LastFrames = new List<ObjectId>();
        LastSheets = new List<string>();
        LastSlots = 0;
        LastMissing = 0;
        // The document's notes go below the table, one paragraph each, 5 mm under its bottom.
        if (doc.Notes.Count > 0)
        {
            var notes = new MText
            {
                Location = new Point3d(at.X, at.Y - height - 5 * k, at.Z),
                TextHeight = 2.5 * k,
                Width = table.Width,
                Contents = string.Join("\\P", doc.Notes),
            };
            ObjectId notesId = AppendEntityByLayer(db, tr, ms, notes);
            NotesSink?.Add(notesId);
            height += 5 * k + (notes.Bounds is { } box ? box.MaxPoint.Y - box.MinPoint.Y : notes.TextHeight * doc.Notes.Count);
        }
        return id;
    }

    /// <summary>
    /// A document as a table object that is not yet in the drawing, laid out as
    /// <see cref="InsertDoc"/> lays it out, with the drawing's units per paper millimetre.
    /// </summary>
    public static Table FromDoc(Database db, DocTable doc) => BuildTable(doc, ProjectSettings.Load(db).UnitsPerPaperMm);

    private static Table BuildTable(DocTable doc, double k)
    {
        bool titled = !string.IsNullOrEmpty(doc.Title);
        bool headed = doc.Head.Length > 0;
        int columns = Math.Max(1, Math.Max(doc.Head.Length, doc.Rows.Count == 0 ? 0 : doc.Rows.Max(r => r.Length)));
        int rows = (titled ? 1 : 0) + (headed ? 1 : 0) + doc.Rows.Count;
        var table = new Table();
        table.SetSize(Math.Max(1, rows), columns);
        for (int c = 0; c < columns; c++)
            table.Columns[c].Width = (c < doc.Widths.Length && doc.Widths[c] > 0 ? doc.Widths[c] : 20) * k;
        for (int r = 0; r < table.Rows.Count; r++)
            table.Rows[r].Height = 8 * k;
        int row = 0;
        if (titled)
        {
            SetText(table, row, 0, doc.Title, doc.TitleHeight * k);
            if (columns > 1) table.MergeCells(CellRange.Create(table, row, 0, row, columns - 1));
            row++;
        }
        if (headed)
        {
            for (int c = 0; c < doc.Head.Length; c++) SetText(table, row, c, doc.Head[c], 2.5 * k);
            row++;
        }
        foreach (string[] cells in doc.Rows)
        {
            for (int c = 0; c < cells.Length; c++) SetText(table, row, c, cells[c], 2.5 * k);
            row++;
        }
        return table;
    }

    private static void SetText(Table table, int row, int column, string text, double textHeight)
    {
        table.Cells[row, column].TextString = text ?? string.Empty;
        table.Cells[row, column].TextHeight = textHeight;
    }

    /// <summary>
    /// Turns the objects added since <paramref name="before"/> to the view's angle about
    /// <paramref name="at"/>; with a positive <paramref name="width"/> they are first scaled about
    /// the same point so that together they are that wide.
    /// </summary>
    public static void ToView(Database db, Transaction tr, HashSet<ObjectId> before, Point3d at, double? width = null)
    {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        List<Entity> added = ms.Cast<ObjectId>()
            .Where(id => !before.Contains(id) && !id.IsErased)
            .Select(id => tr.GetObject(id, OpenMode.ForWrite) as Entity)
            .Where(e => e != null)
            .ToList();
        if (added.Count == 0) return;
        if (width is > 0)
        {
            double minX = double.MaxValue, maxX = double.MinValue;
            foreach (Entity e in added)
            {
                if (e.Bounds is not { } ext) continue;
                minX = Math.Min(minX, ext.MinPoint.X);
                maxX = Math.Max(maxX, ext.MaxPoint.X);
            }
            if (maxX > minX)
            {
                Matrix3d scale = Matrix3d.Scaling(width.Value / (maxX - minX), at);
                foreach (Entity e in added) e.TransformBy(scale);
            }
        }
        double angle = AcadTools.DrawingMath.GetViewAngle(db);
        if (angle == 0) return;
        Matrix3d turn = Matrix3d.Rotation(angle, Vector3d.ZAxis, at);
        foreach (Entity e in added) e.TransformBy(turn);
    }
}
