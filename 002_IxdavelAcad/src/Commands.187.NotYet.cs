// Members of Commands.187.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class ExportContext
{
        internal IEnumerable<ObjectId> InsertJournalAndCollect(Transaction my, Point3d mz)
        {
            var matcher = new KeyMatcher2();
            matcher.Transaction = my;
            matcher.key = StringTable.GetString6134();
            // When the journal built for the drawing has no rows, a second key replaces the first.
            // That key then selects the LiveDocs builder, tags the insert and filters the result.
            if (Ixdavel.Acad.CableLayout.Journal(Database, matcher.Transaction, Settings).Rows.Count == 0) { matcher.key = StringTable.GetString5273(); }
            // This snapshot must be taken before the insert. Both the retagging loop and
            // MatchesKey use it to leave out entities that already existed.
            matcher.before = Tables.Snapshot(Database, matcher.Transaction);
            Commands.InsertDocument(Database, matcher.Transaction, Settings, Commands.LiveDocs[matcher.key](Database, matcher.Transaction, Settings),
                matcher.key, mz, null, null, 0, null, StringTable.GetString2786());
            // Each new entity gets one value set and three entries removed, then is written back
            // under the same tag that was passed to InsertDocument.
            foreach (var id in GetAddedEntityIds(matcher.Transaction, matcher.before))
            {
                var e = matcher.Transaction.GetObject(id, OpenMode.ForWrite);
                var record = NzStore.Read(matcher.Transaction, e);
                record[StringTable.GetString4370()] = StringTable.GetString17936();
                record.Remove(StringTable.GetString1397());
                record.Remove(StringTable.GetString7314());
                record.Remove(StringTable.GetString2322());
                NzStore.Write(matcher.Transaction, e, StringTable.GetString2786(), record, default);
            }
            // The documents are updated only after every new entity has been retagged.
            Commands.UpdateDocuments2(Database, matcher.Transaction, Settings);
            var modelSpace = (BlockTableRecord)matcher.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead);
            // The result is read from model space after UpdateDocuments2, not taken from the loop
            // above. So it holds every new, non-erased entity whose record carries the key at that
            // point.
            return modelSpace.Cast<ObjectId>().Where(matcher.MatchesKey).ToList();
        }
}
}
}

