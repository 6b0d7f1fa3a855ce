// Members of Commands.63.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
public partial class Commands
{

    internal static int UpdateDocuments2(Database db, Transaction tr, ProjectSettings settings)
    {
        var modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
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
                ErrorLog.Note(ex, "Автодокументация", "сборка таблицы");
                continue;
            }
            // A lapse is passed to PlaceFrames as the fallback, which clears the notes and marks
            // the document "Nz-Notes-None".
            var lapse = NeedsNoteUpdate(record, table);
            if (lapse) ClearNotes(table);
            // An empty table that is not composite leaves the drawing as it is.
            if (table.Rows.Count == 0 && table.Composite == null) continue;
            if (ComputeTableHash(table) == record.Signature) continue;
            // Existing live parts mean a hand edit, which is reported only once per drawing and
            // key.
            if (record.ReadLiveParts(tr).Count > 0)
            {
                if (!HandTold.TryGetValue(db.UnmanagedObject, out var told))
                    HandTold[db.UnmanagedObject] = told = new HashSet<string>(StringComparer.Ordinal);
                if (told.Add(record.Key))
                    ShowMessage("Таблица «" + table.Title + "» изменена вручную и не обновляется");
            }
            else
            {
                var lines = new List<string>();
                // Only a placement that inserted parts counts as an update and reports its log
                // lines.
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
}
}

