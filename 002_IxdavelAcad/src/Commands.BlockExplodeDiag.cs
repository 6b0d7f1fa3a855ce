/*
 * Writes a plain-text diagnostic report about block references placed directly in layouts. A first
 * pass lists, for references whose block name is in a fixed list, their extents size and X scale.
 * A second pass reads '|'-separated specs from a system variable and finds the first matching
 * reference for each. It clones that reference, sets dynamic properties on the clone, explodes it
 * and lists each piece relative to the clone's position. Everything runs in one transaction that
 * is aborted, and the report is then written to a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Reports the frame blocks placed in layouts, then, for every block spec in the
    /// system variable ("NAME@Property=Value@..."), applies the property values on a
    /// clone of the block and reports the clone's exploded geometry.
    /// Discards all changes.
    /// </summary>
    private static void ExportBlockReports()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        // Both passes and the deep clone share this transaction, which is aborted rather than
        // committed so that nothing reaches the drawing.
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

        // Size and scale of every frame block placed in a layout.
        var fwNames = new[] { StringTable.GetString16703() };
        foreach (ObjectId btrId in bt)
        {
            var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
            // Only layout records are scanned, so references nested inside other block definitions
            // are never reported.
            if (!btr.IsLayout) continue;
            foreach (ObjectId entId in btr)
            {
                // Checking the DXF class name first means non-reference entities are never opened.
                if (entId.ObjectClass.DxfName != StringTable.BlockReferenceDxfName()) continue;
                if (tr.GetObject(entId, OpenMode.ForRead) is not BlockReference br) continue;
                // A dynamic reference's own record may be an anonymous variant, so the dynamic
                // block's record is used to get the block's name.
                var blockName = ((BlockTableRecord)tr.GetObject(
                    br.IsDynamicBlock ? br.DynamicBlockTableRecord : br.BlockTableRecord, OpenMode.ForRead)).Name;
                if (!fwNames.Contains(blockName)) continue;
                // GeometricExtents can throw, and a reference that throws is left out of the
                // report without a message.
                try
                {
                    var ge = br.GeometricExtents;
                    // Size is extents width by height, so extents from (0,0) to (420,297) print as
                    // 420x297mm; only the X scale factor is shown.
                    sb.AppendLine($"FWBLOCK {blockName} layout={((Layout)tr.GetObject(btr.LayoutId, OpenMode.ForRead)).LayoutName} size={FormatWithDigits(ge.MaxPoint.X - ge.MinPoint.X)}x{FormatWithDigits(ge.MaxPoint.Y - ge.MinPoint.Y)}mm scale={FormatWithDigits(br.ScaleFactors.X)}");
                }
                catch { }
            }
        }

        // Per-block overrides, separated by '|' in the system variable.
        var specs = (Application.GetSystemVariable(StringTable.LookupString16512()) as string ?? StringTable.GetString30())
            .Split('|').Select(s => s.Trim()).Where(s => s.Length > 0);
        // Each trimmed, non-empty segment is one spec, so "FRAME@Size=A3|TITLE" yields two specs.
        foreach (var spec in specs)
        {
            var parts = spec.Split('@');
            // Split always returns at least one element, so the name is the text before the first
            // '@', or the whole spec.
            var name = parts[0];
            BlockReference best = null;
            string bestLayout = StringTable.GetString30();
            // Layouts are searched in block table order and the first reference with that name is
            // used. Later duplicates are ignored.
            foreach (ObjectId btrId in bt)
            {
                var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                if (!btr.IsLayout) continue;
                foreach (ObjectId entId in btr)
                {
                    if (entId.ObjectClass.DxfName != StringTable.BlockReferenceDxfName()) continue;
                    if (tr.GetObject(entId, OpenMode.ForRead) is not BlockReference br) continue;
                    var blockName = ((BlockTableRecord)tr.GetObject(
                        br.IsDynamicBlock ? br.DynamicBlockTableRecord : br.BlockTableRecord, OpenMode.ForRead)).Name;
                    if (blockName != name) continue;
                    best = br; bestLayout = ((Layout)tr.GetObject(btr.LayoutId, OpenMode.ForRead)).LayoutName;
                    break;
                }
                if (best != null) break;
            }
            if (best == null) { sb.AppendLine($"!! block {spec} not found"); continue; }

            // Clone the block and apply the overrides on the clone,
            // leaving the drawing's own instance untouched.
            var idm = new IdMapping();
            // The clone goes into the original's owner, and the mapping from original id to clone
            // id is read on the next line.
            db.DeepCloneObjects(new ObjectIdCollection { best.ObjectId }, best.OwnerId, idm, false);
            var br2 = (BlockReference)tr.GetObject(idm[best.ObjectId].Value, OpenMode.ForWrite);
            // Each override is split at its first '=' only, so "Size=A3" gives property "Size" and
            // value "A3". Segments without '=' are skipped.
            foreach (var overr in spec.Split('@').Skip(1).Select(o => o.Split('=', 2)))
            {
                if (overr.Length < 2) continue;
                foreach (DynamicBlockReferenceProperty prp in br2.DynamicBlockReferencePropertyCollection)
                {
                    if (prp.PropertyName != overr[0]) continue;
                    // Values are matched by their string form against the allowed values. If
                    // nothing matches, the property keeps its current value.
                    var target = prp.GetAllowedValues().FirstOrDefault(v => v.ToString() == overr[1]);
                    if (target != null) prp.Value = target;
                }
            }

            // Rotation is stored in radians and printed in degrees, so π/2 prints as 90°.
            sb.AppendLine($"BLOCK {spec} (clone) layout={bestLayout} pos=({FormatWithDigits(br2.Position.X)},{FormatWithDigits(br2.Position.Y)}) scale={FormatWithDigits(br2.ScaleFactors.X)} rot={FormatWithDigits(br2.Rotation * 180 / Math.PI)}°");
            var exploded = new DBObjectCollection();
            // Exploded pieces come back in world coordinates and are not added to the database.
            br2.Explode(exploded);
            int hidden = 0, tinyCount = 0;
            foreach (Entity e in exploded)
            {
                if (!e.Visible) { hidden++; continue; }
                Extents3d ex;
                try { ex = e.GeometricExtents; } catch { sb.AppendLine($"  ? {e.GetType().Name} (no extents)"); continue; }
                var size = Math.Max(ex.MaxPoint.X - ex.MinPoint.X, ex.MaxPoint.Y - ex.MinPoint.Y);
                // A piece counts as tiny when the larger side of its extents is under 1 unit times
                // the absolute X scale. At scale 50, anything under 50 units is counted rather
                // than listed. Points are exempt.
                if (size < 1.0 * Math.Abs(br2.ScaleFactors.X) && e is not DBPoint) { tinyCount++; continue; }
                // AttributeDefinition derives from DBText, so it must be tested before DBText to
                // report its tag.
                string extra = e is AttributeDefinition ad ? $" tag={ad.Tag} text='{ad.TextString}' h={FormatWithDigits(ad.Height)}"
                    : e is DBText t ? $" text='{t.TextString}' h={FormatWithDigits(t.Height)}"
                    : e is MText mt ? $" text='{mt.Text}' h={FormatWithDigits(mt.TextHeight)}"
                    : e is Line ln ? $" P={FormatWithDigits(ln.StartPoint.X - br2.Position.X)},{FormatWithDigits(ln.StartPoint.Y - br2.Position.Y)}→{FormatWithDigits(ln.EndPoint.X - br2.Position.X)},{FormatWithDigits(ln.EndPoint.Y - br2.Position.Y)}"
                    : e is Circle ci ? $" C={FormatWithDigits(ci.Center.X - br2.Position.X)},{FormatWithDigits(ci.Center.Y - br2.Position.Y)} R={FormatWithDigits(ci.Radius)}"
                    : e is BlockReference bi ? $" nested={((BlockTableRecord)tr.GetObject(bi.BlockTableRecord, OpenMode.ForRead)).Name}"
                    : "";
                sb.AppendLine($"  • {e.GetType().Name} layer={e.Layer} color={e.Color.ColorIndex} lt={e.Linetype} b=({FormatWithDigits(ex.MinPoint.X - br2.Position.X)},{FormatWithDigits(ex.MinPoint.Y - br2.Position.Y)})→({FormatWithDigits(ex.MaxPoint.X - br2.Position.X)},{FormatWithDigits(ex.MaxPoint.Y - br2.Position.Y)}){extra}");
            }
            sb.AppendLine($"  (hidden: {hidden}, tiny: {tinyCount})");
            br2.Erase(); // clone is never persisted; the drawing's instance is untouched
        }

        // Aborting rolls back the clone, its property changes and its erase together.
        tr.Abort();
        var dir = Environment.GetEnvironmentVariable(StringTable.ReportDirVariable());
        // The directory from the environment variable is used only when non-empty. The file is
        // overwritten and encoded as UTF-8 with a byte-order mark.
        File.WriteAllText(Path.Combine(dir is { Length: > 0 } ? dir : Path.GetTempPath(), StringTable.GetString16724()), sb.ToString(), new UTF8Encoding(true));
    }
}
