using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The drawn sheet's textual part: the caption and the paragraphs, placed as
/// multiline texts in the sheet's text style and on its layer.
/// </summary>
public static class SheetTexts
{
    /// <summary>The block's width, in millimetres.</summary>
    public const double WidthMm = 185;

    /// <summary>The paragraphs' text height, in millimetres.</summary>
    public const double TextH = 2.5;

    /// <summary>
    /// The caption's height in millimetres; Render and RenderChunks scale it by the drawing's
    /// factor.
    /// </summary>
    public const double TitleH = 3.5;

    /// <summary>The paragraphs' line spacing factor.</summary>
    public const double LineFactor = 1.1;

    /// <summary>The caption's height, in millimetres.</summary>
    public const double CaptionH = 6;

    /// <summary>
    /// The style comes from the open transaction, so every caller needs one running before it asks
    /// for the host.
    /// </summary>
    static (ObjectId style, string layer) Host(Transaction tr, Database db) =>
        (SheetHost.Style(tr, db), SheetHost.Layer);

    /// <summary>
    /// An empty layer name leaves the entity on whatever layer the drawing defaults it to.
    /// </summary>
    static void Place(Transaction tr, BlockTableRecord space, Entity e, string layer)
    {
        if (layer.Length > 0) e.Layer = layer;
        space.AppendEntity(e);
        tr.AddNewlyCreatedDBObject(e, true);
    }

    /// <summary>The caption and the text, each its own MText.</summary>
    public static void Render(Autodesk.AutoCAD.ApplicationServices.Document doc, string mtext)
    {
        var db = doc.Database;
        // Sizes below are millimetres of the block times this factor; a factor of 2 turns the 185
        // mm width into 370 units.
        var sc = SheetHost.Scale(db);

        using var tr = db.TransactionManager.StartTransaction();
        var (style, layer) = Host(tr, db);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForWrite);

        // Bottom-centre attachment lets the caption sit on y = 0 while the paragraph starts 3 mm
        // below, leaving a gap between them.
        Place(tr, ms, new MText
        {
            Contents = StringTable.eK(),
            TextHeight = TitleH * sc,
            TextStyleId = style,
            // centred over the block, standing on its top edge
            Location = new Point3d(WidthMm * sc / 2, 0, 0),
            Attachment = AttachmentPoint.BottomCenter
        }, layer);

        // At a factor of 1 the paragraph's top left is at (0, -3), under the caption.
        Place(tr, ms, Para(mtext, new Point3d(0, -3 * sc, 0), sc, style), layer);

        tr.Commit();
    }

    /// <summary>One paragraph on its own, at the origin.</summary>
    public static void RenderPlain(Autodesk.AutoCAD.ApplicationServices.Document doc, string mtext)
    {
        var db = doc.Database;
        var sc = SheetHost.Scale(db);

        using var tr = db.TransactionManager.StartTransaction();
        var (style, layer) = Host(tr, db);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForWrite);

        Place(tr, ms, Para(mtext, Point3d.Origin, sc, style), layer);

        tr.Commit();
    }

    /// <summary>
    /// The caption at its own point, and one multiline per given chunk, each at its own place.
    /// </summary>
    public static void RenderChunks(Autodesk.AutoCAD.ApplicationServices.Document doc,
        Point3d captionAt, IReadOnlyList<(Point3d at, string text)> chunks, double k)
    {
        // Here the factor k is supplied by the caller rather than read from the drawing, so chunk
        // points and sizes share the caller's scale.
        var db = doc.Database;

        using var tr = db.TransactionManager.StartTransaction();
        var (style, layer) = Host(tr, db);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForWrite);

        // Top-centre attachment hangs the caption down from captionAt, unlike Render, where it
        // stands on its point.
        Place(tr, ms, new MText
        {
            Contents = StringTable.eK(),
            TextHeight = TitleH * k,
            TextStyleId = style,
            // at the caption's own y, centred over the block
            Location = new Point3d(captionAt.X + WidthMm * k / 2, captionAt.Y, 0),
            Attachment = AttachmentPoint.TopCenter
        }, layer);

        // An empty chunk list still places the caption.
        foreach (var (at, text) in chunks)
            Place(tr, ms, Para(text, at, k, style), layer);

        tr.Commit();
    }

    /// <summary>
    /// Width fixes the wrap at the block's width, so the measured height depends on k only through
    /// the text's scaled size.
    /// </summary>
    static MText Para(string text, Point3d at, double k, ObjectId style) => new()
    {
        Contents = text,
        TextHeight = TextH * k,
        TextStyleId = style,
        Width = WidthMm * k,
        Location = at,
        Attachment = AttachmentPoint.TopLeft,
        LineSpacingFactor = LineFactor
    };

    /// <summary>
    /// The paragraphs' heights, measured in millimetres of the block: each is appended as an
    /// MText, its ActualHeight read, and the transaction aborted, so the drawing keeps
    /// nothing. The style and layer are set up beforehand in a transaction of their own.
    /// </summary>
    public static (double[] rows, double width, double height) Measure(Database db,
        IReadOnlyList<string> paragraphs, double k)
    {
        // Whatever Host creates is committed here so the later abort cannot undo it.
        using (var s0 = db.TransactionManager.StartTransaction())
        {
            Host(s0, db);
            s0.Commit();
        }

        using var tr = db.TransactionManager.StartTransaction();
        var (style, layer) = Host(tr, db);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForWrite);

        double H(string text)
        {
            var t = Para(text, Point3d.Origin, k, style);
            Place(tr, ms, t, layer);
            // Dividing by k turns drawing units back into block millimetres; an entity 5 units
            // tall at k = 2 measures 2.5.
            var h = t.ActualHeight / k;
            return h;
        }

        // two sample texts first, then the paragraphs
        var capH = H(StringTable.Text759());
        // The first sample is returned as the width and the difference between the two as the
        // height, so the order of the two calls matters.
        var stageH = H(StringTable.Text760());

        var rows = paragraphs.Select(H).ToArray();
        // Aborting discards every MText appended above, leaving the drawing as it was.
        tr.Abort();                                   // measuring changes nothing

        return (rows, capH, stageH - capH);
    }
}
