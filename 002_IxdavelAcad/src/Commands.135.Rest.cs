using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    /// <summary>AutoCAD-команды по кромочной ленте:
    /// <b>NZ_KROMKA_SNYAT</b> — удалить выбранные кромки, <b>NZ_KROMKA_SLUCHAJ</b> — «уточнить случай».</summary>
    public partial class Commands
    {

        /// <summary>
        /// Sets place, build and curb on one or more strips. The dialog opens with the values of
        /// one of them.
        /// </summary>
        private void ApplyKerbCase()
        {
            Document doc = Doc;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ProjectSettings settings = ProjectSettings.Load(db);
            List<ObjectId> ids = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult implied = ed.SelectImplied();
                if (implied != null && implied.Status == PromptStatus.OK)
                    ids.AddRange(implied.Value.GetObjectIds().Where(id => NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.KerbKind()));
                tr.Commit();
            }

            if (ids.Count == 0)
            {
                PromptEntityResult picked = ed.GetEntity(new PromptEntityOptions(StringTable.PickKerbPrompt()));
                if (picked.Status != PromptStatus.OK) return;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Entity ent = (Entity)tr.GetObject(picked.ObjectId, OpenMode.ForRead);
                    if (NzStore.Kind(tr, ent) != StringTable.KerbKind()) { tr.Commit(); Report(StringTable.NotAKerbMessage()); return; }
                    ids.Add(picked.ObjectId);
                    tr.Commit();
                }
            }

            KerbRecord first;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                // The dialog's initial values come from the first match in the order of Kerbs.All,
                // not the order of selection.
                first = Kerbs.All(db, t, settings).First(r => ids.Contains(r.Id));
                t.Commit();
            }

            // In the console the command selects strips but changes nothing.
            if (App.IsConsole) return;
            Ixdavel.Acad.Ui.KerbWindow window = new Ixdavel.Acad.Ui.KerbWindow(GeoScan.VliData, first.Place, first.Build, first.Curb, ids.Count);
            // ShowDialog-style bool?: null or false both mean cancel.
            if (Modal.Show(window) != true) return;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Polyline kerb = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                    var data = NzStore.Read(tr, kerb);
                    // Each strip keeps its own source, re-resolved from its stored key. Only
                    // place, build and curb from the dialog are shared.
                    Kerbs.Write(tr, kerb, Kerbs.Source(db, data.GetValueOrDefault(StringTable.SourceKey()))
                        , window.Place, window.Build, window.Curb);
                }

                tr.Commit();
            }

            App.Message(StringTable.KerbCaseUpdatedStart() + ids.Count + StringTable.GetString203());
        }

        /// <summary>NZ_KROMKA_SLUCHAJ — уточнить случай: выбрать кромки (или одну) и задать их параметры.</summary>
        [CommandMethod("NZ_KROMKA_SLUCHAJ", CommandFlags.Modal)]
        public void KerbCase()
        {
            ErrorLog.Run(StringTable.KerbCaseCommand(), ApplyKerbCase);
        }
    }
}
