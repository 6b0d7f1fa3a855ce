using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Core.Sheets;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The framework's own sheet frames: blocks named <see cref="Prefix"/> plus the format, drawn in
/// millimetres (outer edge, the 20/5/5/5 mm border and the title-block at the bottom right),
/// with the title-block's fields as attributes. Frames drawn before carry the old prefix
/// <see cref="OldPrefix"/>.
/// </summary>
public static class SheetFrameBlock
{
    public const string Prefix = "ФР_";
    public const string OldPrefix = "FR_";

    /// <summary>The first sheet's title-block (form 3): 185 × 55 mm.</summary>
    public const double StampW = 185, StampH = 55;
    /// <summary>A following sheet's title-block (form 2a): 185 × 15 mm.</summary>
    public const double NextStampH = 15;

    /// <summary>The captions of the signing rows, top to bottom.</summary>
    static readonly string[] RowCaptions =
        { StampFields.Designer, StampFields.Checker, StampFields.Chief, StampFields.Norm, StampFields.Approver, "" };

    /// <summary>Whether a block is one of the framework's own frames.</summary>
    public static bool IsOwn(string blockName) =>
        (blockName ?? "").StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>The block name of an own frame of this format and kind.</summary>
    public static string NameOf(SheetFormat f, bool first) =>
        Prefix + f.Name + "_" + f.Width.ToString("0", CultureInfo.InvariantCulture) + "x"
        + f.Height.ToString("0", CultureInfo.InvariantCulture) + (first ? "" : "_2");

    /// <summary>The format an own (or old) frame block names; null for any other block.</summary>
    public static SheetFormat FormatOfPublic(BlockReference br)
    {
        var name = br.IsDynamicBlock ? "" : br.Name;
        if (br.IsDynamicBlock)
            using (var tr = br.Database.TransactionManager.StartOpenCloseTransaction())
            {
                name = SheetDrawing.BlockName(tr, br);
                tr.Commit();
            }
        return FormatOf(name);
    }

    internal static SheetFormat FormatOf(string blockName)
    {
        var n = blockName ?? "";
        if (IsOwn(n)) n = n[Prefix.Length..];
        else if (n.StartsWith(OldPrefix, StringComparison.OrdinalIgnoreCase)) n = n[OldPrefix.Length..];
        else return null;
        var parts = n.Split('_');
        var size = parts.Length > 1 ? parts[1].Split('x') : Array.Empty<string>();
        if (size.Length == 2
            && double.TryParse(size[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
            && double.TryParse(size[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var h))
            return SheetFormats.BySize(w, h);
        return SheetFormats.All.FirstOrDefault(f => string.Equals(f.Name, parts[0], StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The block definitions still named the old way.</summary>
    public static int CountOld(Database db)
    {
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        var n = 0;
        foreach (ObjectId id in bt)
            if (((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name.StartsWith(OldPrefix, StringComparison.OrdinalIgnoreCase)) n++;
        tr.Commit();
        return n;
    }

    /// <summary>
    /// Renames the old frame blocks to the own prefix. A block whose name does not give a known
    /// format, or whose new name is taken already, is skipped.
    /// </summary>
    public static (int Renamed, int Skipped) ConvertOld(Database db)
    {
        int renamed = 0, skipped = 0;
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        foreach (ObjectId id in bt.Cast<ObjectId>().ToList())
        {
            var btr = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
            if (!btr.Name.StartsWith(OldPrefix, StringComparison.OrdinalIgnoreCase)) continue;
            var to = Prefix + btr.Name[OldPrefix.Length..];
            if (FormatOf(btr.Name) == null || bt.Has(to)) { skipped++; continue; }
            btr.UpgradeOpen();
            btr.Name = to;
            renamed++;
        }
        tr.Commit();
        return (renamed, skipped);
    }

    /// <summary>
    /// Places a first-sheet frame in model space over the box from <paramref name="min"/> to
    /// <paramref name="max"/> (drawing units): the format of that size, numbered after the
    /// frames already there, with the title and the project card's stamp.
    /// </summary>
    public static PlaceResult PlaceInModel(Database db, Point3d min, Point3d max, string title)
    {
        var u = SheetHost.Scale(db);
        var w = Math.Abs(max.X - min.X) / u;
        var h = Math.Abs(max.Y - min.Y) / u;
        if (w < StampW || h < StampH + 10) return PlaceResult.Failed("рамка меньше основной надписи");
        var at = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), 0);
        return Place(db, SymbolUtilityServices.GetBlockModelSpaceId(db), at, SheetFormats.BySize(w, h), u, 0,
            true, SheetDrawing.Scan(db).Count + 1, title);
    }

    /// <summary>
    /// Puts an own frame in place of another frame: same box and space, the old frame's field
    /// values kept where the own frame has the tag, the old frame erased.
    /// </summary>
    public static PlaceResult Replace(Database db, ObjectId frameId, string title)
    {
        ObjectId space;
        Dictionary<string, string> old;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            if (frameId.IsNull || tr.GetObject(frameId, OpenMode.ForRead) is not BlockReference br)
                return PlaceResult.Failed("не блок");
            space = br.OwnerId;
            old = SheetDrawing.Attributes(tr, br);
            tr.Commit();
        }
        // A frame on a layout is drawn in paper millimetres; only model space is scaled.
        var box = SheetDrawing.Box(db, frameId,
            space == SymbolUtilityServices.GetBlockModelSpaceId(db) ? SheetHost.Scale(db) : 1.0);
        var fmt = SheetFormats.BySize(box.WidthMm, box.HeightMm);
        var res = Place(db, space, box.Min, fmt, box.UnitsPerMm, box.Rotation, true, 1,
            old.TryGetValue(StampTags.SheetTitle, out var t) && t.Trim().Length > 0 ? t : title, old);
        if (!res.Ok) return res;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            tr.GetObject(frameId, OpenMode.ForWrite).Erase();
            tr.Commit();
        }
        return res;
    }

    /// <summary>
    /// Places an own frame of a format: lower-left at <paramref name="at"/>, scaled to drawing
    /// units, rotated, its fields filled from the project card, the number and the title; the
    /// values given in <paramref name="keep"/> win over the card.
    /// </summary>
    internal static PlaceResult Place(Database db, ObjectId spaceId, Point3d at, SheetFormat format, double unitsPerMm,
        double rotation, bool first, int number, string title, IReadOnlyDictionary<string, string> keep = null)
    {
        try
        {
            using var tr = db.TransactionManager.StartTransaction();
            var defId = Define(tr, db, format, first);
            var def = (BlockTableRecord)tr.GetObject(defId, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
            var br = new BlockReference(at, defId) { ScaleFactors = new Scale3d(unitsPerMm), Rotation = rotation };
            if (SheetHost.Layer.Length > 0) br.Layer = SheetHost.Layer;
            var id = space.AppendEntity(br);
            tr.AddNewlyCreatedDBObject(br, true);

            var tags = new SheetFrame(0, 0, 0, 0);
            foreach (ObjectId eid in def)
                if (tr.GetObject(eid, OpenMode.ForRead) is AttributeDefinition ad) tags.Values[ad.Tag] = ad.TextString;
            var values = SheetStamps.Values(tags, number, number, title,
                StampFields.FromDict(ProjectCard.Get(db)));
            values[StampTags.Format] = format.Name;
            if (keep != null)
                foreach (var kv in keep)
                    if (tags.Has(kv.Key) && (kv.Value ?? "").Trim().Length > 0) values[kv.Key] = kv.Value;

            foreach (ObjectId eid in def)
            {
                if (tr.GetObject(eid, OpenMode.ForRead) is not AttributeDefinition ad || ad.Constant) continue;
                var ar = new AttributeReference();
                ar.SetAttributeFromBlock(ad, br.BlockTransform);
                ar.TextString = values.TryGetValue(ad.Tag, out var v) ? v : ad.TextString;
                br.AttributeCollection.AppendAttribute(ar);
                tr.AddNewlyCreatedDBObject(ar, true);
            }
            tr.Commit();
            return PlaceResult.Done(id);
        }
        catch (Exception ex)
        {
            SheetHost.Fail(nameof(Place), ex);
            return PlaceResult.Failed(ex.Message);
        }
    }

    /// <summary>The own frame block of a format, drawn when the drawing lacks it.</summary>
    internal static ObjectId Define(Transaction tr, Database db, SheetFormat f, bool first)
    {
        var name = NameOf(f, first);
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(name)) return bt[name];
        bt.UpgradeOpen();
        var btr = new BlockTableRecord { Name = name, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        void Add(Entity e) { btr.AppendEntity(e); tr.AddNewlyCreatedDBObject(e, true); }
        void Rect(double x0, double y0, double x1, double y1)
        {
            var p = new Polyline();
            p.AddVertexAt(0, new Point2d(x0, y0), 0, 0, 0);
            p.AddVertexAt(1, new Point2d(x1, y0), 0, 0, 0);
            p.AddVertexAt(2, new Point2d(x1, y1), 0, 0, 0);
            p.AddVertexAt(3, new Point2d(x0, y1), 0, 0, 0);
            p.Closed = true;
            Add(p);
        }
        void Att(string tag, string text, double x, double y, double hgt = 2.5)
            => Add(new AttributeDefinition { Tag = tag, TextString = text, Prompt = tag, Position = new Point3d(x, y, 0), Height = hgt });

        Rect(0, 0, f.Width, f.Height);
        Rect(20, 5, f.Width - 5, f.Height - 5);
        var sh = first ? StampH : NextStampH;
        var x0 = f.Width - 5 - StampW;
        Rect(x0, 5, f.Width - 5, 5 + sh);

        // The fields stand in the title-block's cells, text 1 mm above a cell's bottom line.
        var right = f.Width - 5;
        Att(StampTags.Document, "", x0 + 70, 5 + sh - 9, 5);
        Att(StampTags.Sheet, "", right - 8, 5 + 2);
        Att(StampTags.SheetTitle, "", x0 + 70, 5 + 2, first ? 3.5 : 2.5);
        Att(StampTags.Format, f.Name, right - 40, 1);
        if (first)
        {
            Att(StampTags.Object, "", x0 + 70, 5 + sh - 20);
            Att(StampTags.Building, "", x0 + 70, 5 + sh - 30);
            Att(StampTags.Stage, "", right - 48, 5 + 22);
            Att(StampTags.Sheets, "", right - 18, 5 + 22);
            Att(StampTags.Organization, "", right - 48, 5 + 2);
            // Signing rows 1..6, 5 mm each, from the top of the lower part of the title-block.
            for (var r = 1; r <= SheetStamps.SignRows; r++)
            {
                var y = 5 + 30 - r * 5 + 1;
                var row = r.ToString(CultureInfo.InvariantCulture);
                Att(row, RowCaptions[r - 1], x0 + 1, y);
                Att(row + StampTags.Signer + row, "", x0 + 18, y);
                Att(StampTags.Date + row, "", x0 + 55, y);
            }
        }
        return id;
    }
}

/// <summary>Placing the following sheets of a set.</summary>
public static class SheetFrameNext
{
    /// <summary>
    /// Places an own frame of the format with its lower-left at <paramref name="at"/> in model
    /// space: sheet number and title written, the card's stamp filled; <paramref name="first"/>
    /// gives the first sheet's full title-block, else a following sheet's; rotated by
    /// <paramref name="rotation"/> radians.
    /// </summary>
    public static PlaceResult PlaceSheet(Database db, Point3d at, SheetFormat format, string number, string title,
        bool first, double rotation)
    {
        int n = int.TryParse((number ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var k) ? k : 0;
        var res = SheetFrameBlock.Place(db, SymbolUtilityServices.GetBlockModelSpaceId(db), at, format, SheetHost.Scale(db),
            rotation, first, Math.Max(1, n), title);
        if (!res.Ok || n > 0) return res;
        // A number that is not a whole number is written as it is.
        using var tr = db.TransactionManager.StartTransaction();
        var br = (BlockReference)tr.GetObject(res.Id, OpenMode.ForRead);
        foreach (ObjectId ai in br.AttributeCollection)
            if (tr.GetObject(ai, OpenMode.ForWrite) is AttributeReference ar && string.Equals(ar.Tag, StampTags.Sheet, StringComparison.OrdinalIgnoreCase))
                ar.TextString = number ?? "";
        tr.Commit();
        return res;
    }
}
