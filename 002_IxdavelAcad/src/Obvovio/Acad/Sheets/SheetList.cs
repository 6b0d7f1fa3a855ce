using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Core.Sheets;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The list of the set's sheets on the general-data sheet: the own sheets by number and title,
/// then the reused documents by designation, laid out in the sheet's columns.
/// </summary>
public static class SheetList
{
    /// <summary>A list row's height and the caption's, in millimetres.</summary>
    public const double RowMm = 8, HeadMm = 15;

    /// <summary>What placing the list came to; <see cref="Why"/> is empty when it was placed.</summary>
    public sealed class Result
    {
        public string Why { get; set; } = "";
        public int Sheets { get; set; }
        /// <summary>The list's height, in millimetres.</summary>
        public double FirstMm { get; set; }
        public int Columns { get; set; }
        /// <summary>The general-data sheet's format.</summary>
        public string SheetMm { get; set; } = "";
        public bool Fits { get; set; }
        public ObjectId Id { get; set; }
    }

    /// <summary>The list's lines: number and title of each own sheet, then designation and
    /// title of each reused document.</summary>
    public static List<string> Lines(IEnumerable<SheetFrame> frames)
    {
        var (own, typical) = SheetStamps.Lists(frames);
        return own.Select(r => r.No.ToString(CultureInfo.InvariantCulture) + "\t" + r.Name)
            .Concat(typical.Select(r => r.Designation + "\t" + r.Name)).ToList();
    }

    /// <summary>
    /// Places the list on the general-data sheet — at the given point when there is one, else in
    /// the sheet's first column — as a multiline text.
    /// </summary>
    public static Result Put(Database db, Point3d? at)
    {
        var found = SheetDrawing.Scan(db);
        var frames = found.Select(f => f.ToSheetFrame()).ToList();
        var gd = found.FirstOrDefault(f => SheetStamps.IsGeneralData(f.ToSheetFrame().Title));
        if (gd == null && at == null) return new Result { Why = "нет листа общих данных" };
        var lines = Lines(frames);
        var res = new Result { Sheets = lines.Count, FirstMm = HeadMm + RowMm * lines.Count };

        // A frame on a layout is drawn in paper millimetres; only model space is scaled.
        var u = gd != null && !gd.InMs && at == null ? 1.0 : SheetHost.Scale(db);
        Point3d where;
        double rotation = 0;
        if (at is { } p)
        {
            where = p;
            res.Fits = true;
        }
        else
        {
            var box = SheetDrawing.Box(db, gd.Id, u);
            var fmt = SheetFormats.BySize(box.WidthMm, box.HeightMm);
            var plan = GeneralDataLayout.Plan(fmt, new[] { new LayoutItem("list", res.FirstMm) });
            res.Columns = plan.Columns;
            res.SheetMm = fmt.Name;
            res.Fits = plan.Fits;
            if (plan.Items.Count == 0) return new Result { Why = "на листе нет места для колонки", Sheets = lines.Count };
            var item = plan.Items[0];
            double c = Math.Cos(box.Rotation), s = Math.Sin(box.Rotation);
            where = new Point3d(box.Min.X + (item.X * c - item.Top * s) * u, box.Min.Y + (item.X * s + item.Top * c) * u, 0);
            rotation = box.Rotation;
        }

        using var tr = db.TransactionManager.StartTransaction();
        var spaceId = gd != null && at == null ? gd.SpaceId : SymbolUtilityServices.GetBlockModelSpaceId(db);
        var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
        var t = new MText
        {
            Contents = string.Join("\\P", lines),
            TextHeight = SheetTexts.TextH * u,
            Width = SheetTexts.WidthMm * u,
            Location = where,
            Rotation = rotation,
            Attachment = AttachmentPoint.TopLeft,
            TextStyleId = SheetHost.Style(tr, db)
        };
        if (SheetHost.Layer.Length > 0) t.Layer = SheetHost.Layer;
        res.Id = space.AppendEntity(t);
        tr.AddNewlyCreatedDBObject(t, true);
        tr.Commit();
        return res;
    }
}

/// <summary>Sheets made from model space on layouts of their own.</summary>
public static class SheetLayouts
{
    /// <summary>
    /// A layout showing the model box from <paramref name="min"/> to <paramref name="max"/>
    /// through one viewport at <paramref name="unitsPerPaperMm"/> drawing units per paper
    /// millimetre, twisted by <paramref name="rotation"/>, inside an own frame of the smallest
    /// format that holds it.
    /// </summary>
    public static PlaceResult FromModel(Database db, Point3d min, Point3d max, string name, double unitsPerPaperMm, double rotation)
    {
        if (!(unitsPerPaperMm > 0)) return PlaceResult.Failed("масштаб не больше нуля");
        var wMm = Math.Abs(max.X - min.X) / unitsPerPaperMm;
        var hMm = Math.Abs(max.Y - min.Y) / unitsPerPaperMm;
        // The border's 20 mm on the left and 5 mm elsewhere, and the title-block below.
        var fit = SheetFormats.Fit(wMm + 15, hMm + SheetFrameBlock.StampH, 5);
        if (fit == null) return PlaceResult.Failed("нет формата такого размера");
        try
        {
            var lm = LayoutManager.Current;
            var layoutId = lm.GetLayoutId(name);
            if (layoutId.IsNull) layoutId = lm.CreateLayout(name);
            ObjectId paperId;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layout = (Layout)tr.GetObject(layoutId, OpenMode.ForRead);
                paperId = layout.BlockTableRecordId;
                var paper = (BlockTableRecord)tr.GetObject(paperId, OpenMode.ForWrite);
                var vp = new Viewport
                {
                    CenterPoint = new Point3d(20 + wMm / 2, 5 + SheetFrameBlock.StampH + hMm / 2, 0),
                    Width = wMm,
                    Height = hMm,
                    ViewCenter = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2),
                    ViewHeight = Math.Abs(max.Y - min.Y),
                    TwistAngle = rotation,
                    CustomScale = 1.0 / unitsPerPaperMm
                };
                paper.AppendEntity(vp);
                tr.AddNewlyCreatedDBObject(vp, true);
                vp.On = true;
                tr.Commit();
            }
            return SheetFrameBlock.Place(db, paperId, Point3d.Origin, fit.Format, 1.0, 0, true, 1, name);
        }
        catch (Exception ex)
        {
            SheetHost.Fail(nameof(FromModel), ex);
            return PlaceResult.Failed(ex.Message);
        }
    }
}
