using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// Turns a label block to the angle (radians) and fits its attributes to it again from their
    /// definitions, keeping their texts. The block must be open for write.
    /// </summary>
    public static void Refit(Transaction tr, BlockReference br, double angle)
    {
        br.Rotation = angle;
        var btr = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
        foreach (ObjectId id in btr)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not AttributeDefinition def || def.Constant) continue;
            foreach (ObjectId aid in br.AttributeCollection)
            {
                if (tr.GetObject(aid, OpenMode.ForRead) is not AttributeReference ar || ar.Tag != def.Tag) continue;
                string text = ar.TextString;
                ar.UpgradeOpen();
                ar.SetAttributeFromBlock(def, br.BlockTransform);
                ar.TextString = text;
            }
        }
    }

    /// <summary>The drawn width of the block's attribute with this tag; 0 when it has none or no extents.</summary>
    public static double GetAttributeTextWidth(Transaction tr, BlockReference br, string tag)
    {
        foreach (ObjectId aid in br.AttributeCollection)
        {
            if (tr.GetObject(aid, OpenMode.ForRead) is not AttributeReference ar || ar.Tag != tag) continue;
            if (ar.TextString.Length == 0) return 0;
            try
            {
                var box = ar.GeometricExtents;
                return box.MaxPoint.X - box.MinPoint.X;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception) { return 0; }
        }
        return 0;
    }
}
