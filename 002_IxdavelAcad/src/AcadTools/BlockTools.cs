using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcadTools;

/// <summary>
/// Block references: inserting with attributes, reading and setting dynamic properties and
/// attributes, and the block library the KTP blocks come from (the template file of
/// <see cref="GraphicsCache"/>).
/// </summary>
internal static class BlockTools
{
    /// <summary>The block library file, or null when it is not installed.</summary>
    public static string FilePath => GraphicsCache.FilePath;

    /// <summary>What the last <see cref="FitAttributeText"/> narrowed: tag and width factor.</summary>
    public static List<string> LastFit { get; } = new();

    /// <summary>A reference's own block name; for a dynamic block the name of the block it was made from.</summary>
    public static string GetBlockName(Transaction tr, BlockReference br)
    {
        var id = br.IsDynamicBlock ? br.DynamicBlockTableRecord : br.BlockTableRecord;
        return id.IsNull ? br.Name : ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
    }

    /// <summary>The kind of a block reference: the name of the block it was made from.</summary>
    public static string GetBlockKind(BlockReference br)
    {
        using var tr = br.Database.TransactionManager.StartOpenCloseTransaction();
        var name = GetBlockName(tr, br);
        tr.Commit();
        return name;
    }

    /// <summary>
    /// A dynamic property's value as text, else the attribute of that tag; null when the
    /// reference has neither.
    /// </summary>
    public static string GetPropertyText(BlockReference br, string name)
    {
        if (br.IsDynamicBlock)
            foreach (DynamicBlockReferenceProperty p in br.DynamicBlockReferencePropertyCollection)
                if (string.Equals(p.PropertyName, name, StringComparison.OrdinalIgnoreCase))
                    return Convert.ToString(p.Value, CultureInfo.InvariantCulture);
        using var tr = br.Database.TransactionManager.StartOpenCloseTransaction();
        string res = null;
        foreach (ObjectId ai in br.AttributeCollection)
            if (tr.GetObject(ai, OpenMode.ForRead) is AttributeReference ar && string.Equals(ar.Tag, name, StringComparison.OrdinalIgnoreCase))
            { res = ar.TextString; break; }
        tr.Commit();
        return res;
    }

    /// <summary>
    /// Sets a dynamic property from text: a number for numeric properties, else one of its allowed
    /// values (or the text itself when it lists none). False, with the reason, when the reference
    /// has no such property or the value does not suit it.
    /// </summary>
    public static bool SetDynamicProperty(BlockReference br, string name, string value, out string error)
    {
        error = "";
        if (!br.IsDynamicBlock) { error = name + ": блок не динамический"; return false; }
        foreach (DynamicBlockReferenceProperty p in br.DynamicBlockReferencePropertyCollection)
        {
            if (!string.Equals(p.PropertyName, name, StringComparison.OrdinalIgnoreCase)) continue;
            if (p.ReadOnly) { error = name + ": только для чтения"; return false; }
            try
            {
                if (p.Value is double)
                {
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    { error = name + ": не число " + value; return false; }
                    p.Value = d;
                    return true;
                }
                var allowed = p.GetAllowedValues();
                if (allowed.Length > 0)
                {
                    var hit = allowed.FirstOrDefault(a => string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase));
                    if (hit == null) { error = name + ": нет значения " + value; return false; }
                    p.Value = hit;
                }
                else p.Value = value;
                return true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex) { error = name + ": " + ex.Message; return false; }
        }
        error = name + ": нет такого свойства";
        return false;
    }

    /// <summary>Inserts a block at the point and scale with its attributes at their defaults.</summary>
    public static BlockReference InsertBlockWithAttributes(Transaction tr, BlockTableRecord space, ObjectId blockId, Point3d at, double scale)
    {
        var br = new BlockReference(at, blockId) { ScaleFactors = new Scale3d(scale) };
        space.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        var def = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
        foreach (ObjectId id in def)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not AttributeDefinition ad || ad.Constant) continue;
            var ar = new AttributeReference();
            ar.SetAttributeFromBlock(ad, br.BlockTransform);
            ar.TextString = ad.TextString;
            br.AttributeCollection.AppendAttribute(ar);
            tr.AddNewlyCreatedDBObject(ar, true);
        }
        return br;
    }

    /// <summary>Inserts a block of the library, copying its definition in first when the
    /// drawing lacks it; null when neither has it.</summary>
    public static BlockReference InsertBlockFromFile(Database db, Transaction tr, BlockTableRecord space, string name, Point3d at, double scale)
    {
        var id = GraphicsCache.ImportBlock(db, tr, name);
        return id.IsNull ? null : InsertBlockWithAttributes(tr, space, id, at, scale);
    }

    /// <summary>Copies every named block of the library that the drawing lacks; false when the
    /// library is not installed.</summary>
    public static bool ImportBlockDefinitions(Database db, Transaction tr)
    {
        var path = FilePath;
        if (path == null) return false;
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        using var src = new Database(false, true);
        src.ReadDwgFile(path, FileShare.Read, true, null);
        var ids = new ObjectIdCollection();
        using (var str = src.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in (BlockTable)str.GetObject(src.BlockTableId, OpenMode.ForRead))
            {
                var b = (BlockTableRecord)str.GetObject(id, OpenMode.ForRead);
                if (!b.IsLayout && !b.IsAnonymous && !b.IsFromExternalReference && !bt.Has(b.Name)) ids.Add(id);
            }
            str.Commit();
        }
        if (ids.Count > 0)
            src.WblockCloneObjects(ids, db.BlockTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
        return true;
    }

    /// <summary>Sets the text of the reference's attributes of that tag.</summary>
    public static void SetAttributeValue(Transaction tr, BlockReference br, string tag, string value)
    {
        foreach (ObjectId ai in br.AttributeCollection)
            if (tr.GetObject(ai, OpenMode.ForRead) is AttributeReference ar && string.Equals(ar.Tag, tag, StringComparison.OrdinalIgnoreCase))
            {
                ar.UpgradeOpen();
                ar.TextString = value ?? "";
            }
    }

    /// <summary>
    /// Narrows the attributes that run past the block's right edge: each one's width factor is
    /// cut so that its text ends at the edge (never below 0.5); what was narrowed goes to
    /// <see cref="LastFit"/>. <paramref name="left"/> is where the block's box begins, <paramref name="k"/>
    /// the drawing units per block unit.
    /// </summary>
    public static void FitAttributeText(Database db, Transaction tr, BlockReference br, double k, double left)
    {
        LastFit.Clear();
        var def = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
        double maxX = double.MinValue;
        foreach (ObjectId id in def)
            if (tr.GetObject(id, OpenMode.ForRead) is Entity e and not AttributeDefinition)
                try { maxX = Math.Max(maxX, e.GeometricExtents.MaxPoint.X); } catch { }
        if (maxX == double.MinValue) return;
        var right = left + maxX * k;
        foreach (ObjectId ai in br.AttributeCollection)
        {
            if (tr.GetObject(ai, OpenMode.ForRead) is not AttributeReference ar || ar.TextString.Length == 0) continue;
            Extents3d x;
            try { x = ar.GeometricExtents; } catch { continue; }
            var width = x.MaxPoint.X - x.MinPoint.X;
            if (x.MaxPoint.X <= right + 1e-9 || width <= 0) continue;
            var room = right - x.MinPoint.X;
            var factor = Math.Max(0.5, ar.WidthFactor * room / width);
            ar.UpgradeOpen();
            ar.WidthFactor = factor;
            LastFit.Add(ar.Tag + " " + factor.ToString("0.##", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Turns the field texts of a block definition into the plain text they show;
    /// gives how many it changed.</summary>
    public static int ReplaceTextInBlock(Transaction tr, ObjectId blockId)
    {
        var n = 0;
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
        {
            var o = tr.GetObject(id, OpenMode.ForRead);
            if (o is DBText t && t.HasFields)
            {
                t.UpgradeOpen();
                var s = t.TextString;
                t.RemoveField();
                t.TextString = s;
                n++;
            }
            else if (o is MText m && m.HasFields)
            {
                m.UpgradeOpen();
                var s = m.Contents;
                m.RemoveField();
                m.Contents = s;
                n++;
            }
        }
        return n;
    }

    /// <summary>The key of the mark <see cref="MarkWithExtensionRecord"/> leaves.</summary>
    public const string MarkKey = "NZ_MARK";

    /// <summary>Marks an object with a tag in its extension dictionary.</summary>
    public static void MarkWithExtensionRecord(Transaction tr, DBObject obj, string tag)
    {
        if (obj.ExtensionDictionary.IsNull)
        {
            if (!obj.IsWriteEnabled) obj.UpgradeOpen();
            obj.CreateExtensionDictionary();
        }
        var dict = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
        var rb = new ResultBuffer(new TypedValue((int)DxfCode.Text, tag ?? ""));
        if (dict.Contains(MarkKey))
            ((Xrecord)tr.GetObject(dict.GetAt(MarkKey), OpenMode.ForWrite)).Data = rb;
        else
        {
            var x = new Xrecord { Data = rb };
            dict.SetAt(MarkKey, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }
}
