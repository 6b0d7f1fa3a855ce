// Members of Commands.W10.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixdavel.Core.Kl;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Acad.Ui;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class TableUpdate
{

        /// <summary>
        /// Replaces the old table (its parts and notes) by the document generated now, inserted at
        /// the first part's place under the table's key, in the frames if it stood in frames; the
        /// report shows the rows before and after.
        /// </summary>
        internal void ApplyNotes(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> warnings)
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            List<Table> old = partIds.Where(id => !id.IsErased).Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
            // The parts may have been deleted since the scan; then there is nothing to replace.
            if (old.Count == 0)
            {
                tr.Commit();
                return;
            }
            var pick = SheetLookup.titles.First(MatchesTitle);
            var args = new Dictionary<string, string>(StringComparer.Ordinal) { [StringTable.GetString10644()] = StringTable.GetString5200() };
            DocTable doc = ResolveDoc(db, tr, s, pick.Item1, args);
            if (doc == null)
            {
                tr.Commit();
                return;
            }
            List<string[]> before = TableDiffReporter.BuildTableRows(old);
            Point3d at = old[0].Position;
            foreach (ObjectId id in partIds.Concat(notes).Where(id => !id.IsErased))
                tr.GetObject(id, OpenMode.ForWrite).Erase();
            List<ObjectId> added = InsertDocument(db, tr, s, doc, key, at, null, mode);
            List<Table> now = added.Where(id => !id.IsErased).Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
            reports.Add(TableDiffReporter.BuildUpdateReport(doc.FrameTitle ?? doc.Title, StringTable.GetString30(), before,
                TableDiffReporter.BuildTableRows(now), 40));
            tr.Commit();
        }
}
}
}

