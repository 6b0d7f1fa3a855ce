/*
 * Rebuilds live documentation tables in model space. UpdateDocuments2 builds each keyed record's
 * table through its registered builder and skips records whose computed hash still matches the
 * stored signature. ApplyEntityData folds one entity's stored data into a DocGroup, separating
 * frames from table parts and collecting note flags. PlaceFrames erases the old parts, reinserts
 * the document at the anchor of the existing tables, stamps frames with the record key and logs
 * how frames were used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

// Live autodocumentation: document tables are recomputed from the drawing and laid out
// on the sheet frames that carry them.
public partial class Commands
{
    /// <summary>
    /// Only the first non-frame entity seen while Data is empty supplies Data, Signature and
    /// Legacy. Later entities can still set Mode and raise note flags, which nothing here resets.
    /// </summary>
    private static void ApplyEntityData(Transaction tr, DocGroup record, ObjectId id,
        DBObject obj, Dictionary<string, string> data)
    {
        if (record.Data.Count == 0 && id.ObjectClass.DxfName != "NZ_MFRAME")
        {
            record.Data = data;
            record.Signature = data.GetValueOrDefault("Nz-Doc") ?? "";
            record.Legacy = !data.ContainsKey("Nz-Notes-Block");
        }

        // Frames are only collected, and their data never reaches the record's flags.
        if (id.ObjectClass.DxfName == "NZ_MFRAME") { record.Frames.Add(id); return; }
        record.Parts.Add(id);
        var mode = data.GetValueOrDefault("Nz-Doc-Mode");
        if (!string.IsNullOrEmpty(mode)) record.Mode = mode;
        if (data.GetValueOrDefault("Nz-Notes-Block") == "1") record.HadNotes = true;
        if (data.GetValueOrDefault("Nz-Notes-None") == "1") record.NoNotes = true;
        // Without the Nz-Notes-Block marker, an MText that passes the long-or-marked check also
        // counts as notes present now.
        if (data.GetValueOrDefault("Nz-Notes-Found") == "1" ||
            (!data.ContainsKey("Nz-Notes-Block") && obj is MText t && AcadTools.EntityTextHashing.IsLongOrMarked(t)))
            record.NotesNow = true;
    }

    // "NoNotes" always counts; otherwise notes must be scheduled, be missing now, and
    // have existed before (or the record predates the notes marker).
    internal static bool NeedsNoteUpdate(DocGroup record, DocTable table)
    {
        // A non-composite table is treated as a one-sheet list, so both cases share one path.
        var sheets = table.Composite ?? [table];
        var schedulesNotes = sheets.Any(s => s.Notes.Count > 0);
        return record.NoNotes || (schedulesNotes && !record.NotesNow &&
            (record.HadNotes || record.Legacy));
    }

    internal static void ClearNotes(DocTable table)
    {
        var sheets = table.Composite ?? [table];
        foreach (var t in sheets)
        {
            t.Notes.Clear();
            t.BoldLine = "";
        }
    }

    internal static List<ObjectId> PlaceFrames(Database db, Transaction tr, ProjectSettings settings,
        DocGroup record, DocTable table, List<string> log, bool fallback, string layer = "kldoc")
    {
        var tables = record.ReadTables(tr);
        // With no existing tables there is nothing to anchor to, so nothing is erased or inserted.
        if (tables.Count == 0) return [];
        // Direction (0,1), for example, gives a rotation of π/2.
        var rotation = Math.Atan2(tables[0].Direction.Y, tables[0].Direction.X);
        var ins = FindAnchorPoint(tables, rotation);
        // Note markers are dropped so the reinserted document carries only the marker set below,
        // if any.
        var info = record.Data.Where(p => p.Key is not ("Nz-Notes-Block" or "Nz-Notes-None"))
            .ToDictionary(p => p.Key, p => p.Value);
        if (fallback)
        {
            ClearNotes(table);
            info["Nz-Notes-None"] = "1";
        }
        // Old parts are erased before insertion, while frames are kept and reused.
        foreach (var id in record.Parts)
            if (!id.IsErased) tr.GetObject(id, OpenMode.ForWrite).Erase();
        var frames = record.Frames.Where(id => !id.IsErased).ToList();
        // An explicit record mode wins; otherwise existing frames imply "frames" and no frames
        // imply "free".
        var mode = record.Mode.Length > 0 ? record.Mode : frames.Count > 0 ? "frames" : "free";
        var parts = InsertDocument(db, tr, settings, table, record.Key, ins, rotation, mode, frames.Count, info, layer);
        foreach (var id in frames)
        {
            var frame = tr.GetObject(id, OpenMode.ForRead);
            var data = (NzStore.Read(tr, frame) ?? new Dictionary<string, string>())
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Key, p => p.Value);
            // A frame is opened for write only when its Nz-Rev-Doc differs from the record key.
            if (data.GetValueOrDefault("Nz-Rev-Doc") != record.Key)
            {
                data["Nz-Rev-Doc"] = record.Key;
                NzStore.Write(tr, tr.GetObject(id, OpenMode.ForWrite), layer, data, default);
            }
        }
        // Tables.Last* is static state read right after InsertDocument. Without frames in either
        // sense there is nothing to report.
        if (Tables.LastMode != "frames" && frames.Count == 0) return parts;
        var slotsU = Tables.LastSlots;
        if (Tables.LastFrames.Count > 0)
        {
            string sheets;
            if (Tables.LastSheets.Count <= 0) sheets = $"рамок: {Tables.LastFrames.Count}";
            else if (Tables.LastSheets.Count != 1) sheets = "листы " + string.Join(", ", Tables.LastSheets);
            else sheets = $"лист {Tables.LastSheets[0]}";
            log.Add($"{table.Title} — заполнена записка (+{Tables.LastFrames.Count} лист{(Tables.LastFrames.Count > 1 ? "а" : "")} {sheets})");
        }
        else if (slotsU < frames.Count)
        {
            // Frames are ranked by their projection onto the table direction. At rotation 0 that
            // is plain X, so with 3 frames and 2 slots the rightmost frame is left over.
            var cos = Math.Cos(rotation);
            var sin = Math.Sin(rotation);
            var spare = frames.Select(id => (BlockReference)tr.GetObject(id, OpenMode.ForRead))
                .OrderBy(b => b.Position.X * cos + b.Position.Y * sin).Skip(slotsU).ToList();
            // When a SpareFrames collector is set, leftover frames go to it under the frame title
            // (or the table title) and no log line is written.
            if (SpareFrames != null) { foreach (var b in spare) SpareFrames.Add((table.FrameTitle ?? table.Title, b.ObjectId)); return parts; }
            var sheets = spare.Select(b => GetAttributeValue(tr, b)).ToList();
            // Each leftover frame is named by its SHEET attribute, and "?" is shown when that is
            // empty.
            log.Add($"{table.Title} — не хватило рамок, нужен ещё лист{(sheets.Count > 1 ? "а" : "")} {string.Join(", ", sheets.Select(s => string.IsNullOrEmpty(s) ? "?" : s))}" +
                $": добавьте %<[Nz-Doc]> на рамк{(sheets.Count > 1 ? "ах" : "е")} этих листов");
        }
        return parts;
    }

    // The top-most table along the table direction, leftmost among equals.
    internal static Point3d FindAnchorPoint(List<Table> tables, double rotation)
    {
        var cos = Math.Cos(rotation);
        var sin = Math.Sin(rotation);
        // The perpendicular coordinate is rounded to 3 decimals, so tiny offsets tie. At rotation
        // 0, tables at (0,10), (5,10.0004) and (0,5) give (0,10): the first two tie at 10 and the
        // smaller X wins.
        return tables.OrderByDescending(t => Math.Round(t.Position.Y * cos - t.Position.X * sin, 3))
            .ThenBy(t => t.Position.X * cos + t.Position.Y * sin).First().Position;
    }

    internal static int UpdateDocuments2(Database db, Transaction tr, ProjectSettings settings)
    {
        var modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
        // The update runs only while model space is current; otherwise it reports zero updates.
        if (db.CurrentSpaceId != modelSpace) return 0;
        Obvovio.Acad.Sheets.SheetFrameBlock.ConvertOld(db);
        var count = 0;
        foreach (var record in GroupModelSpaceByKey(db, tr).Values)
        {
            if (!LiveDocs.TryGetValue(record.Key, out var build)) continue;
            DocTable table;
            try
            {
                table = build(db, tr, settings);
            }
            catch (Exception ex)
            {
                // A builder that throws is logged and its record skipped, so the other records
                // still update.
                ErrorLog.Note(ex, "Автодокументация", "сборка таблицы");
                continue;
            }
            var lapse = NeedsNoteUpdate(record, table);
            // Notes are cleared before hashing, so the comparison sees the table as it would be
            // placed.
            if (lapse) ClearNotes(table);
            if (table.Rows.Count == 0 && table.Composite == null) continue;
            // A matching hash means the placed document is current.
            if (ComputeTableHash(table) == record.Signature) continue;
            if (record.ReadLiveParts(tr).Count > 0)
            {
                // The set keyed by the database's unmanaged pointer remembers reported keys, so
                // each record's warning appears once per database and the record is left
                // untouched.
                if (!HandTold.TryGetValue(db.UnmanagedObject, out var told))
                    HandTold[db.UnmanagedObject] = told = new HashSet<string>(StringComparer.Ordinal);
                if (told.Add(record.Key))
                    ShowMessage("Таблица «" + table.Title + "» изменена вручную и не обновляется");
            }
            else
            {
                var lines = new List<string>();
                // lapse is passed as the fallback, so a note lapse places the table without notes
                // and marks it Nz-Notes-None. The count rises only when parts were inserted.
                if (PlaceFrames(db, tr, settings, record, table, lines, lapse, "kldoc").Count != 0)
                {
                    count++;
                    foreach (var line in lines)
                        ShowMessage("Автодокументация: " + line);
                }
            }
        }
        return count;
    }

    private static void ShowMessage(string message)
    {
        // Messages also go to LiveLog when that collector is set.
        LiveLog?.Add(message);
        App.Message(message);
    }

    internal static string GetAttributeValue(Transaction tr, BlockReference block)
    {
        // The result is the trimmed text of the first attribute tagged SHEET, case-insensitive, or
        // an empty string when there is none.
        foreach (ObjectId id in block.AttributeCollection)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is AttributeReference attr &&
                string.Equals(attr.Tag, "SHEET", StringComparison.OrdinalIgnoreCase))
                return attr.TextString.Trim();
        }
        return "";
    }
}
