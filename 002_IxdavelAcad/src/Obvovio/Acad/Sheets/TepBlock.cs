using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The indicator sheet: a title over one native table — a name column, one column per
/// input and a unit column — sized in millimetres of the block.
/// </summary>
public static class TepBlock
{
    /// <summary>
    /// Widths and heights in block millimetres: name column 70, unit column 25, header 15, body
    /// rows 8.
    /// </summary>
    const double NameW = 10 * 7, InputW = 5 * 5, UnitW = 5 * 5, HeadH = 3 * 5, RowH = 8;
    const double TextH = 2.5, TitleH = 3.5;

    public const double CaptionH = 7;
    public static double MeasureMm(Autodesk.AutoCAD.ApplicationServices.Document doc, TepData table)
    {
        // Reset so a failed render leaves zero, and the estimate below takes over.
        _lastMm = 0;

        PlacedContent.Measure(doc.Database, () => Render(doc, table));

        // Falls back to caption, header and fixed rows; with 4 rows that is 7 + 15 + 32 = 54 mm.
        return Math.Max(_lastMm, CaptionH + HeadH + RowH * table.Rows.Count);
    }

    static double _lastMm;

    public static void Render(Autodesk.AutoCAD.ApplicationServices.Document doc, TepData table,
        Point3d? at = null)
    {
        var db = doc.Database;
        var sc = SheetHost.Scale(db);   // the drawing's mm → drawing units

        using var tr = db.TransactionManager.StartTransaction();
        var style = SheetHost.Style(tr, db);
        var layer = SheetHost.Layer;
        var tableStyle = SheetHost.TepStyle(tr, db, style);

        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForWrite);

        var cols = 2 + table.Columns.Count;
        var w = new double[cols];
        // Input columns share 90 mm but never exceed 25: six columns get 15 each, two get 25;
        // Math.Max keeps zero columns from dividing by zero.
        var inputW = Math.Min(25, 90.0 / Math.Max(1, table.Columns.Count));
        w[0] = NameW;
        for (var i = 0; i < table.Columns.Count; i++) w[1 + i] = inputW;
        w[cols - 1] = UnitW;

        // the table's top left stands a caption's height below the given point, the title
        // above it; with no point, at the origin
        var l = at?.X ?? 0;
        // With no point the table stands at the origin and the caption offset is not applied.
        var b = at?.Y - CaptionH * sc ?? 0;

        // the title, centred over the table
        var title = new MText
        {
            Contents = StringTable.Text761(),
            TextHeight = TitleH * sc,
            TextStyleId = style,
            Location = new Point3d(l + w.Sum() * sc / 2, b + 3 * sc, 0),
            Attachment = AttachmentPoint.BottomCenter
        };
        if (layer.Length > 0) title.Layer = layer;
        ms.AppendEntity(title);
        tr.AddNewlyCreatedDBObject(title, true);

        var t = new Autodesk.AutoCAD.DatabaseServices.Table();
        t.SetDatabaseDefaults(db);
        t.TableStyle = tableStyle;
        // One header row above the data rows.
        t.SetSize(table.Rows.Count + 1, cols);

        // the style's merged title row is split back into cells; with nothing merged
        // this throws, and there is nothing to do
        try { t.UnmergeCells(CellRange.Create(t, 0, 0, 0, cols - 1)); }
        catch { }

        t.Position = new Point3d(l, b, 0);

        for (var i = 0; i < cols; i++) t.Columns[i].Width = w[i] * sc;
        t.Rows[0].Height = HeadH * sc;
        for (var i = 1; i <= table.Rows.Count; i++) t.Rows[i].Height = RowH * sc;

        for (var i = 0; i <= table.Rows.Count; i++)
        {
            for (var j = 0; j < cols; j++)
            {
                var cell = t.Cells[i, j];

                cell.TextHeight = TextH * sc;
                cell.TextStyleId = style;
                // Only the body's name column is left-aligned; headers and value cells are
                // centred.
                cell.Alignment = i == 0 || j > 0 ? CellAlignment.MiddleCenter : CellAlignment.MiddleLeft;

                var text = i == 0
                    ? j == 0 ? StringTable.Text764()
                             : j == cols - 1 ? StringTable.Text763()
                                             : StringTable.Text762() + table.Columns[j - 1]
                    : j == 0 ? table.Rows[i - 1].Item1
                    : j == cols - 1 ? table.Rows[i - 1].Unit
                    : table.Rows[i - 1].Cells[j - 1];

                if (text.Length > 0) cell.TextString = text;
            }
        }

        ms.AppendEntity(t);
        tr.AddNewlyCreatedDBObject(t, true);

        // Recomputing builds the table's block so that Height below reflects the set rows.
        t.RecomputeTableBlock(true);

        if (layer.Length > 0) t.Layer = layer;              // after the build: the build carries its own

        // the built table's height in millimetres of the block, with the caption above it
        try
        {
            // Height comes back in drawing units; dividing by the scale gives millimetres, and the
            // caption is added on top.
            _lastMm = CaptionH + t.Height / sc;
        }
        catch
        {
            _lastMm = 0;
        }

        tr.Commit();
    }
}
