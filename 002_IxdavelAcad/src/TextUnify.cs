using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static class TextUnify
{
    /// <summary>
    /// Matches an MText inline font switch: backslash f or F, the name characters, then a
    /// pipe-separated parameter run closed by a semicolon. A switch with no pipe part does not
    /// match.
    /// </summary>
    private static readonly Regex InlineFont =
        new(@"\\[Ff](arial|[^|;]|&#[0-9a-fA-F]+;)*(\|[^;]*;)", RegexOptions.Compiled);

    /// <summary>
    /// Matches an inline oblique code with an optional sign, such as \Q-12.5; in the contents.
    /// </summary>
    private static readonly Regex InlineOblique =
        new(@"\\Q-?[0-9.]+;", RegexOptions.Compiled);
    /// <summary>
    /// Font codes are removed first, then oblique codes. The result differs from the input only if
    /// some override was present, which is how overrides are detected.
    /// </summary>
    private static string Strip(string c) => InlineOblique.Replace(InlineFont.Replace(c, ""), "");

    /// <summary>
    /// Holds one survey row. Font falls back to the font file name when the typeface is empty, and
    /// Overrides counts the objects on this style that carry overrides.
    /// </summary>
    public sealed class StyleUse
    {
        public ObjectId Id;
        public string Name = "", Font = "";
        public double ObliqueDeg;
        public int Count;
        public bool Target;
        public int Overrides;
    }

    private static IEnumerable<DBObject> Targets(Database db, Transaction tr)
    {
        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        foreach (ObjectId bid in bt)
        {
            var rec = (BlockTableRecord)tr.GetObject(bid, OpenMode.ForRead);
            if (rec.IsFromExternalReference || rec.IsDependent) continue;
            if (rec.IsAnonymous && (rec.Name.StartsWith("*acsh_", StringComparison.OrdinalIgnoreCase)
                                    || rec.Name.StartsWith("*acad_", StringComparison.OrdinalIgnoreCase)))
                continue;
            foreach (ObjectId oid in rec)
            {
                DBObject o = tr.GetObject(oid, OpenMode.ForRead);
                // An attributed reference contributes its live attributes instead of itself. Table
                // is excluded here so that it reaches the type check below.
                if (o is BlockReference br && o is not Table)
                {
                    foreach (ObjectId aid in br.AttributeCollection)
                    {
                        if (aid.IsErased) continue;
                        yield return tr.GetObject(aid, OpenMode.ForRead);
                    }
                    continue;
                }
                if (o is DBText or MText or MLeader or Dimension or Table)
                    yield return o;
            }
        }
    }

    /// <summary>
    /// Returns the style and whether the object carries overrides. For DBText that means a nonzero
    /// oblique; for MText and MText-content leaders it means strippable inline codes. Dimensions
    /// never report overrides, and any other case or a thrown exception yields ObjectId.Null, which
    /// callers skip.
    /// </summary>
    private static (ObjectId style, bool overrides) StyleAndStripped(DBObject o)
    {
        try
        {
            switch (o)
            {
                case DBText t:
                    return (t.TextStyleId, Math.Abs(t.Oblique) > 1e-9);
                case MText m:
                    return (m.TextStyleId, Strip(m.Contents) != m.Contents);
                case MLeader l when l.ContentType == ContentType.MTextContent:
                    // The MText taken from the leader is disposed once it has been checked.
                    using (MText v = l.MText)
                        return (l.TextStyleId, v != null && Strip(v.Contents) != v.Contents);
                case Dimension d:
                    return (d.TextStyleId, false);
            }
        }
        catch
        {
        }
        return (ObjectId.Null, false);
    }

    public static List<StyleUse> Survey(Database db, Transaction tr)
    {
        // Creates the target style if needed and registers it first, so it is listed even with
        // zero uses.
        ObjectId target = Labels.EnsureTextStyle(tr, db);
        var map = new Dictionary<ObjectId, StyleUse>();
        // Keeps one cached entry per style. ObliquingAngle is in radians, so 0.2618 becomes about
        // 15 degrees.
        StyleUse Use(ObjectId id)
        {
            if (map.TryGetValue(id, out StyleUse u)) return u;
            var rec = (TextStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
            string typeface = rec.Font.TypeFace is { Length: > 0 } tf ? tf : rec.FileName;
            return map[id] = new StyleUse { Id = id, Name = rec.Name, Font = typeface,
                ObliqueDeg = rec.ObliquingAngle * 180.0 / Math.PI, Target = id == target };
        }
        Use(target);

        foreach (DBObject o in Targets(db, tr))
        {
            if (o is Table tbl)
            {
                // A table adds one use per distinct cell style, so twelve cells on two styles add
                // 1 to each style.
                var seen = new HashSet<ObjectId>();
                try
                {
                    for (int r = 0; r < tbl.Rows.Count; r++)
                        for (int c2 = 0; c2 < tbl.Columns.Count; c2++)
                        {
                            ObjectId s = tbl.Cells[r, c2].TextStyleId ?? ObjectId.Null;
                            if (!s.IsNull && s.IsValid) seen.Add(s);
                        }
                }
                catch
                {
                }
                foreach (ObjectId s in seen) Use(s).Count++;
                continue;
            }
            var (sid, over) = StyleAndStripped(o);
            if (sid.IsNull || !sid.IsValid) continue;
            StyleUse use = Use(sid);
            use.Count++;
            if (over) use.Overrides++;
        }
        // Keeps the target plus any used style, puts the target first, then orders by use count
        // descending.
        return map.Values.Where(s => s.Target || s.Count > 0)
            .OrderBy(s => s.Target ? 0 : 1).ThenByDescending(s => s.Count).ToList();
    }

    /// <summary>
    /// Returns how many objects and dimension styles changed, counting a table once. Skipped counts
    /// objects whose update threw an AutoCAD exception.
    /// </summary>
    public static int Apply(Database db, Transaction tr, ICollection<ObjectId> styles,
                            out int skipped)
    {
        ObjectId target = Labels.EnsureTextStyle(tr, db);
        var src = new HashSet<ObjectId>(styles);
        // Including the target lets objects already on it have their overrides stripped. The check
        // below leaves those without overrides alone.
        src.Add(target);
        int done = 0, err = 0;
        // The walk is fully collected before any object is opened for write.
        foreach (DBObject o in Targets(db, tr).ToList())
        {
            try
            {
                if (o is Table tbl)
                {
                    bool hit = false;
                    for (int r = 0; r < tbl.Rows.Count; r++)
                        for (int c2 = 0; c2 < tbl.Columns.Count; c2++)
                        {
                            ObjectId s = tbl.Cells[r, c2].TextStyleId ?? ObjectId.Null;
                            if (s.IsNull || s == target || !src.Contains(s)) continue;
                            // The table is opened for write only when the first cell needs
                            // changing.
                            if (!tbl.IsWriteEnabled) tbl.UpgradeOpen();
                            tbl.Cells[r, c2].TextStyleId = target;
                            hit = true;
                        }
                    if (hit) done++;
                    continue;
                }
                var (sid, over) = StyleAndStripped(o);
                // Skips objects not on a source style, and objects already on the target with
                // nothing to strip.
                if (sid.IsNull || !src.Contains(sid) || sid == target && !over) continue;
                o.UpgradeOpen();
                switch (o)
                {
                    case DBText t:
                        if (t.TextStyleId != target) t.TextStyleId = target;
                        if (Math.Abs(t.Oblique) > 1e-9) t.Oblique = 0;
                        // Realigns the text after the style or oblique changes. A failure here is
                        // ignored, and the object still counts as done.
                        try { t.AdjustAlignment(db); } catch { }
                        break;
                    case MText m:
                        if (m.TextStyleId != target) m.TextStyleId = target;
                        if (over) m.Contents = Strip(m.Contents);
                        break;
                    case MLeader l:
                        if (l.TextStyleId != target) l.TextStyleId = target;
                        if (over)
                        {
                            using (MText v = l.MText)
                            {
                                v.Contents = Strip(v.Contents);
                                v.TextStyleId = target;
                                // The edited MText is assigned back so the leader takes the new
                                // contents and style.
                                l.MText = v;
                            }
                        }
                        break;
                    case Dimension d:
                        d.TextStyleId = target;
                        break;
                }
                done++;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception) { err++; }
        }
        // Dimension styles are handled last. Dependent ones are skipped, as are those already on
        // the target or not on a source style.
        var dimTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForRead);
        foreach (ObjectId id in dimTable)
        {
            var ds = (DimStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
            if (ds.IsDependent || ds.Dimtxsty == target || !src.Contains(ds.Dimtxsty))
                continue;
            ds.UpgradeOpen();
            ds.Dimtxsty = target;
            done++;
        }
        skipped = err;
        return done;
    }
}
