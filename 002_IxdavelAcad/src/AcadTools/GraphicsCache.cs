/*
 * Reads a base DWG file found under the application root and, for each block definition whose name
 * starts with the KTP prefix, builds a bounding box and a list of level heights. The result is
 * cached until the file's last-write time changes. ImportBlock uses the same file to copy a named
 * block definition into a working drawing when that drawing lacks it. Both methods depend on
 * FilePath, which gives null when the file is absent; they then return null or ObjectId.Null.
 */
using System;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools;

/// <summary>Загрузка графики КТП из файла-основы: коробка корпуса и рабочие уровни
/// по вертикальным координатам штриховок.</summary>
internal static class GraphicsCache
{
    /// <summary>
    /// Cached result and the file's UTC write time it was built from; they are set together at the
    /// end of LoadGraphics.
    /// </summary>
    private static Ixdavel.Core.Scheme.KtpGraphics _graphics;
    private static DateTime _stamp;

    /// <summary>Путь к файлу или null, если его нет.</summary>
    public static string FilePath
    {
        get
        {
            // The path is rebuilt and checked on each read, so a file added or deleted later is
            // picked up.
            string p = Path.Combine(Ixdavel.Acad.App.RootDir, StringTable.GraphicsFolder(), StringTable.GraphicsFile());
            return File.Exists(p) ? p : null;
        }
    }

    public static Ixdavel.Core.Scheme.KtpGraphics LoadGraphics()
    {
        string path = FilePath;
        // With no file, null is returned and the existing cache is left as it is.
        if (path == null) return null;
        DateTime stamp = File.GetLastWriteTimeUtc(path);
        if (_graphics != null && stamp == _stamp)
            return _graphics;
        var g = new Ixdavel.Core.Scheme.KtpGraphics();
        // The database is built without a default drawing and without a document, so it is read
        // purely as a side file and disposed at the end.
        using var db = new Database(false, true);
        db.ReadDwgFile(path, FileShare.Read, true, null);
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        foreach (ObjectId id in bt)
        {
            var br = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
            if (!br.Name.StartsWith(StringTable.KtpBlockPrefix(), StringComparison.Ordinal)) continue;
            // The minimums start at MaxValue and the maximums at MinValue, so the first extents
            // read replaces them.
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            foreach (ObjectId oid in br)
            {
                // Any object whose extents cannot be read, or which is not an entity, throws and
                // is skipped by the empty catch.
                try
                {
                    // подписи не учитываем
                    if (tr.GetObject(oid, OpenMode.ForRead) is DBText or MText) continue;
                    var e = tr.GetObject(oid, OpenMode.ForRead) as Entity;
                    Extents3d x = e.GeometricExtents;
                    minX = Math.Min(minX, x.MinPoint.X); maxX = Math.Max(maxX, x.MaxPoint.X);
                    minY = Math.Min(minY, x.MinPoint.Y); maxY = Math.Max(maxY, x.MaxPoint.Y);
                }
                catch { }
            }
            string type = br.Name.Substring(StringTable.KtpTypePrefix().Length);
            // minX <= maxX holds only if at least one extents was read. The box always spans Y =
            // 0: for minY 5 and maxY 20, Bottom is 0 and Top is 20.
            if (minX <= maxX) g.Boxes[type] = new Ixdavel.Core.Scheme.KtpBox
            { Left = minX, Right = maxX, Bottom = Math.Min(minY, 0), Top = Math.Max(maxY, 0) };
            // уровни — только по штриховкам
            var ys = new System.Collections.Generic.List<double>();
            foreach (ObjectId oid in br)
            {
                if (tr.GetObject(oid, OpenMode.ForRead) is not Hatch h) continue;
                // Each hatch gives its vertical midpoint; a hatch from Y 10 to 30 gives level 20.
                try { Extents3d x = h.GeometricExtents; ys.Add((x.MinPoint.Y + x.MaxPoint.Y) / 2); } catch { }
            }
            // Levels are stored highest first.
            if (ys.Count > 0) g.Levels[type] = ys.OrderByDescending(y => y).ToArray();
        }
        tr.Commit();
        _graphics = g;
        _stamp = stamp;
        return g;
    }

    /// <summary>Определение блока с заданным именем: из чертежа, а если его там нет —
    /// копируется из файла-основы. ObjectId.Null, если найти не удалось.</summary>
    public static ObjectId ImportBlock(Database work, Transaction tr, string wanted)
    {
        var bt = (BlockTable)tr.GetObject(work.BlockTableId, OpenMode.ForRead);
        // A definition already in the drawing is returned without opening the file.
        if (bt.Has(wanted)) return bt[wanted];             // определение блока уже есть в чертеже
        string path = FilePath;
        if (path == null) return ObjectId.Null;
        using var db = new Database(false, true);
        db.ReadDwgFile(path, FileShare.Read, true, null);
        var ids = new ObjectIdCollection();
        using (Transaction trb = db.TransactionManager.StartTransaction())
        {
            var bb = (BlockTable)trb.GetObject(db.BlockTableId, OpenMode.ForRead);
            if (bb.Has(wanted)) ids.Add(bb[wanted]);
            trb.Commit();
        }
        if (ids.Count == 0) return ObjectId.Null;
        // Ignore keeps any record the drawing already has instead of overwriting it.
        db.WblockCloneObjects(ids, work.BlockTableId, new IdMapping(),
            DuplicateRecordCloning.Ignore, false);
        // The drawing's block table is checked again after cloning to get the id of the copied
        // definition.
        return bt.Has(wanted) ? bt[wanted] : ObjectId.Null;
    }
}
