using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Core.Sheets;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The sheets of a drawing: finding the frames in model space and on the layouts, their boxes,
/// and writing their numbers, titles and stamps back.
/// </summary>
public static class SheetDrawing
{
    /// <summary>A block reference's own name; for a dynamic block, the name of the block it was
    /// made from.</summary>
    public static string BlockName(Transaction tr, BlockReference br)
    {
        var id = br.IsDynamicBlock ? br.DynamicBlockTableRecord : br.BlockTableRecord;
        return id.IsNull ? br.Name : ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
    }

    /// <summary>Every frame on the drawing — a block whose attributes carry both the sheet
    /// title and the sheet number — in model space first, then layout by layout.</summary>
    public static List<FoundFrame> Scan(Database db)
    {
        var list = new List<FoundFrame>();
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        var ms = SymbolUtilityServices.GetBlockModelSpaceId(db);
        foreach (ObjectId btrId in bt)
        {
            var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
            if (!btr.IsLayout) continue;
            string layout = "";
            int tab = 0;
            if (btrId != ms && !btr.LayoutId.IsNull && tr.GetObject(btr.LayoutId, OpenMode.ForRead) is Layout lo)
            { layout = lo.LayoutName; tab = lo.TabOrder; }
            foreach (ObjectId id in btr)
            {
                if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) continue;
                var values = Attributes(tr, br);
                if (!SheetStamps.IsFrame(values.Keys)) continue;
                Extents3d ext;
                try { ext = br.GeometricExtents; }
                catch { ext = new Extents3d(br.Position, br.Position); }
                var f = new FoundFrame
                {
                    Id = id, SpaceId = btrId, InMs = btrId == ms, Block = BlockName(tr, br),
                    Layout = layout, TabOrder = tab, Bounds = (ext.MinPoint, ext.MaxPoint)
                };
                foreach (var kv in values) f.Values[kv.Key] = kv.Value;
                list.Add(f);
            }
        }
        tr.Commit();
        // Model space first, then by tab; within a space, the order the drawing holds them in.
        return list.Select((f, i) => (f, i)).OrderBy(p => p.f.InMs ? 0 : 1).ThenBy(p => p.f.TabOrder)
            .ThenBy(p => p.i).Select(p => p.f).ToList();
    }

    internal static Dictionary<string, string> Attributes(Transaction tr, BlockReference br)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (ObjectId ai in br.AttributeCollection)
            if (tr.GetObject(ai, OpenMode.ForRead) is AttributeReference ar) d[ar.Tag] = ar.TextString;
        return d;
    }

    /// <summary>
    /// The sheet of a frame: its lower-left corner and rotation on the drawing, and its size in
    /// sheet millimetres with the given drawing units per millimetre (1 where it is not
    /// positive). Null when the id is not a block reference.
    /// </summary>
    public static FrameBox Box(Database db, ObjectId id, double unitsPerMm)
    {
        var u = unitsPerMm > 0 ? unitsPerMm : 1.0;
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        if (id.IsNull || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) return null;
        var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
        // The definition's own box, from its entities; the block is drawn in millimetres.
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        foreach (ObjectId eid in btr)
        {
            if (tr.GetObject(eid, OpenMode.ForRead) is not Entity e || e is AttributeDefinition) continue;
            try
            {
                var x = e.GeometricExtents;
                minX = Math.Min(minX, x.MinPoint.X); minY = Math.Min(minY, x.MinPoint.Y);
                maxX = Math.Max(maxX, x.MaxPoint.X); maxY = Math.Max(maxY, x.MaxPoint.Y);
            }
            catch { }
        }
        if (minX > maxX) { minX = minY = 0; maxX = maxY = 0; }
        var sx = Math.Abs(br.ScaleFactors.X);
        var sy = Math.Abs(br.ScaleFactors.Y);
        double c = Math.Cos(br.Rotation), s = Math.Sin(br.Rotation);
        var lx = minX * sx; var ly = minY * sy;
        tr.Commit();
        return new FrameBox
        {
            Min = new Point3d(br.Position.X + lx * c - ly * s, br.Position.Y + lx * s + ly * c, br.Position.Z),
            Rotation = br.Rotation,
            UnitsPerMm = u,
            WidthMm = (maxX - minX) * sx / u,
            HeightMm = (maxY - minY) * sy / u
        };
    }

    /// <summary>
    /// Writes the numbers, titles and stamp into the frames: each entry goes to the found frame
    /// with its box; the number of sheets is counted within the entry's suffix group.
    /// </summary>
    public static void Write(Database db, IReadOnlyList<FoundFrame> found, IReadOnlyList<SheetEntry> order, StampData stamp)
    {
        using var tr = db.TransactionManager.StartTransaction();
        foreach (var e in order)
        {
            var f = found.FirstOrDefault(x => Same(x, e.Frame));
            if (f == null || f.Id.IsErased) continue;
            var total = order.Count(o => string.Equals(SheetStamps.Suffix(o.Frame.Document),
                SheetStamps.Suffix(e.Frame.Document), StringComparison.OrdinalIgnoreCase));
            var values = SheetStamps.Values(f.ToSheetFrame(), e.Number, total, e.Title, stamp);
            var br = (BlockReference)tr.GetObject(f.Id, OpenMode.ForRead);
            foreach (ObjectId ai in br.AttributeCollection)
            {
                var ar = (AttributeReference)tr.GetObject(ai, OpenMode.ForRead);
                if (!values.TryGetValue(ar.Tag, out var v) || ar.TextString == v) continue;
                ar.UpgradeOpen();
                ar.TextString = v;
                f.Values[ar.Tag] = v;
            }
        }
        tr.Commit();
    }

    static bool Same(FoundFrame f, SheetFrame s) =>
        s != null && Math.Abs(f.Bounds.Min.X - s.MinX) < 1e-6 && Math.Abs(f.Bounds.Min.Y - s.MinY) < 1e-6
        && Math.Abs(f.Bounds.Max.X - s.MaxX) < 1e-6 && Math.Abs(f.Bounds.Max.Y - s.MaxY) < 1e-6;

    /// <summary>Numbers the sheets anew and writes the stamp: the project card's values, the
    /// frames' own where the card is blank.</summary>
    public static void Renumber(Database db) =>
        Renumber(db, StampFields.FromDict(ProjectCard.Get(db)));

    /// <summary>Numbers the sheets anew and writes the given stamp, completed from the frames
    /// where it is blank.</summary>
    public static void Renumber(Database db, StampData stamp)
    {
        try
        {
            var found = Scan(db);
            var frames = found.Select(f => f.ToSheetFrame()).ToList();
            var merged = StampFields.Merge(stamp ?? new StampData(), SheetStamps.Read(frames), out _, out _);
            var order = SheetStamps.Order(frames);
            // Entries keep the frames' own titles; Write finds each frame again by its box.
            Write(db, found, order, merged);
        }
        catch (Exception ex) { SheetHost.Fail(nameof(Renumber), ex); }
    }

    /// <summary>Gets the drawing ready for the sheets: frames drawn with older blocks are taken
    /// over as the framework's own.</summary>
    public static void Prepare(Database db) => SheetFrameBlock.ConvertOld(db);
}

/// <summary>Measuring what a drawing step would place: the step runs, the height of what it
/// added is taken in sheet millimetres, and what it added is erased again.</summary>
public static class PlacedContent
{
    public static double Measure(Database db, Action render)
    {
        var ms = SymbolUtilityServices.GetBlockModelSpaceId(db);
        var before = new HashSet<ObjectId>();
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(ms, OpenMode.ForRead)) before.Add(id);
            tr.Commit();
        }
        render();
        double minY = double.MaxValue, maxY = double.MinValue;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(ms, OpenMode.ForRead))
            {
                if (before.Contains(id) || id.IsErased) continue;
                var e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                try { var x = e.GeometricExtents; minY = Math.Min(minY, x.MinPoint.Y); maxY = Math.Max(maxY, x.MaxPoint.Y); }
                catch { }
                e.Erase();
            }
            tr.Commit();
        }
        return maxY < minY ? 0 : (maxY - minY) / SheetHost.Scale(db);
    }
}
