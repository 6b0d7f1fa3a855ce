/*
 * Keeps table and linetype styling consistent for each drawing. ForActiveDocument is the entry
 * point: it opens a drawing-style scope for the active document, runs a one-time linetype repair,
 * and then re-ensures the table style if the drawing already has the legacy table style name.
 * Static sets of Database objects gate both one-time steps, so each runs at most once per database
 * per session. The repair is also recorded in the drawing itself by an Xrecord in the named
 * objects dictionary. Errors in these steps are logged through ErrorLog, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Acad.Drawing;

namespace Ixdavel.Acad;

public static class OwnStyle
{
    /// <summary>
    /// A database is added to this set before its check runs, so a check that fails is not retried
    /// in this session.
    /// </summary>
    private static readonly HashSet<Database> LegacyChecked = new();
    public const string LegacyTableStyleName = "OBVOVIO_OUT";
    /// <summary>
    /// The same margin, in drawing units, is the SetCellMargins default and the margin passed to
    /// EnsureTableStyle.
    /// </summary>
    private const double CellMargin = 1.5;
    private const string RepairKey = "IXDAVEL_OWNSTYLE";
    private const string RepairVersion = "1";

    internal static void SetCellMargins(Table table, double margin = CellMargin)
    {
        table.HorizontalCellMargin = margin;
        table.VerticalCellMargin = margin;
    }

    /// <summary>
    /// Returns null when TraceLog reports the key disabled, so callers must accept a null scope. A
    /// using statement on null does nothing.
    /// </summary>
    public static IDisposable? Scope(Database db)
    {
        if (!TraceLog.IsDisabled(StringTable.bYS()))
            return DrawingStyle.Scope(db);
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable? ForActiveDocument()
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        if (doc is null) return null;
        // The scope is created before the repair and style steps and returned undisposed, so the
        // caller owns its disposal.
        var d = Scope(doc.Database);
        Ensure(doc.Database);
        SyncLegacyStyleReference(doc.Database);
        return d;
    }

    private static void SyncLegacyStyleReference(Database db)
    {
        // HashSet.Add returns false for a database already seen, which makes this a
        // once-per-database check.
        if (!LegacyChecked.Add(db)) return;
        try
        {
            bool exists;
            // Nothing is modified here, so a read-only open-close transaction is enough. The style
            // work itself runs in TableStyle with its own transactions.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                exists = ((DBDictionary)tr.GetObject(db.TableStyleDictionaryId,
                    OpenMode.ForRead)).Contains(LegacyTableStyleName);
                tr.Commit();
            }
            if (exists) TableStyle(db);
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, "OwnStyle.forActiveDocument", StringTable.cCB());
        }
    }

    /// <summary>
    /// Ensures the project table style and returns its id, passing the legacy name to
    /// EnsureTableStyle. On any error it falls back to the database's current table style id.
    /// </summary>
    public static ObjectId TableStyle(Database db)
    {
        try
        {
            ObjectId textStyle;
            // The text style is created and committed in its own transaction first, because
            // EnsureTableStyle takes the database rather than this transaction.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                textStyle = Labels.EnsureTextStyle(tr, db);
                tr.Commit();
            }
            return DrawingStyle.EnsureTableStyle(db, textStyle, CellMargin, new[] { LegacyTableStyleName });
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, "OwnStyle.tableStyle", StringTable.cCB());
            return db.Tablestyle;
        }
    }

    private static readonly HashSet<Database> Checked = new();

    private static void Ensure(Database db)
    {
        // The database is marked before the try, so a repair that throws is not retried until the
        // next session. The drawing marker written below makes a successful repair persist across
        // sessions.
        if (!Checked.Add(db)) return;
        try
        {
            using var tr = db.TransactionManager.StartTransaction();
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (nod.Contains("IXDAVEL_OWNSTYLE")) return;          // уже починили этот документ
            // Drawings without OBVOVIO_TS are left alone, and no marker is written for them.
            if (!nod.Contains("OBVOVIO_TS")) return;                  // чужой проект — не трогаем
            int fixedCount = Repair(db, tr);
            nod.UpgradeOpen();
            // The marker is written even when nothing was fixed, so each drawing is repaired once
            // whatever the outcome. It holds a single text value under group code 1.
            var mark = new Xrecord { Data = new ResultBuffer(new TypedValue(1, "1")) };
            nod.SetAt("IXDAVEL_OWNSTYLE", mark);
            tr.AddNewlyCreatedDBObject(mark, true);
            tr.Commit();
            if (fixedCount > 0)
                App.Message($"Исправили объекты проекта после обновления AutoCAD ({fixedCount}) — тип линии пожаловался бы при открытии.");
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, "OwnStyle.ensure", StringTable.cCB());
        }
    }

    // Сбрасывает тип линии на ByLayer у объектов блоков OBVOVIO_* и у объектов листов на слоях OBVOVIO_*.
    // Полилинии листов с проектным типом линии (см. Intended) не трогаем.
    public static int Repair(Database db, Transaction tr)
    {
        // Counts the entities whose linetype was reset. An entity whose update throws is skipped
        // and not counted.
        int n = 0;
        ObjectId bl = db.ByLayerLinetype;
        var names = new Dictionary<ObjectId, string>();
        // Caches layer and linetype record names for this call, because the same few records are
        // read for many entities.
        string Nm(ObjectId id)
        {
            if (!names.TryGetValue(id, out var s)) names[id] = s = ((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
            return s;
        }
        foreach (ObjectId btrId in (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))
        {
            var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
            // Skips external-reference and dependent blocks. Only blocks with the OBVOVIO_ prefix
            // and layout blocks are scanned.
            if (btr.IsFromExternalReference || btr.IsDependent) continue;
            bool ourBlock = btr.Name.StartsWith("OBVOVIO_", StringComparison.OrdinalIgnoreCase);
            if (!ourBlock && !btr.IsLayout) continue;
            foreach (ObjectId id in btr)
            {
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                if (e.LinetypeId == bl) continue;
                if (e.LinetypeId.IsNull) continue;
                if (e.LinetypeId == db.ContinuousLinetype) continue;
                // Inside layouts only entities on OBVOVIO_ layers are touched; in OBVOVIO_ blocks
                // every entity is.
                if (!ourBlock && !Nm(e.LayerId).StartsWith("OBVOVIO_", StringComparison.OrdinalIgnoreCase)) continue;
                // Example: in a layout, a polyline on an OBVOVIO_ layer with linetype OBVOVIO_AXIS
                // is kept and one with DASHED is reset. The same OBVOVIO_AXIS polyline inside an
                // OBVOVIO_ block is reset, because this check applies only outside such blocks.
                if (!ourBlock && e is Polyline && Intended.Contains(Nm(e.LinetypeId))) continue;
                try
                {
                    e.UpgradeOpen();
                    // The linetype scale is reset together with the linetype. Attribute references
                    // are not visited by the block loop, so they are set to ByLayer separately.
                    e.LinetypeId = bl; e.LinetypeScale = 1.0;
                    if (e is BlockReference br)
                        foreach (ObjectId aid in br.AttributeCollection)
                            if (tr.GetObject(aid, OpenMode.ForWrite) is AttributeReference ar && ar.LinetypeId != bl) ar.LinetypeId = bl;
                    n++;
                }
                catch { }
            }
        }
        return n;
    }

    // Проектные типы линий полилиний на слоях OBVOVIO_*; Repair их не сбрасывает.
    private static readonly HashSet<string> Intended = new(StringComparer.OrdinalIgnoreCase)
    {
        "OBVOVIO_PLANTRAS", "OBVOVIO_PLANTRAS_PO", "OBVOVIO_PLANTRAS_UP",
        "OBVOVIO_AXIS", "OBVOVIO_RESKEY", "OBVOVIO_RESKEY_UP", "OBVOVIO_SERVICE", "OBVOVIO_DASHDOT",
        "OBVOVIO_KRIVAYA", "OBVOVIO_CURVE_TMP",
    };
}
