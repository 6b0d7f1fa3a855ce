using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Settings are loaded once, before the transaction, and the same snapshot drives both
            /// Restyle and Sync. Sync runs after Restyle inside the same transaction, so it sees
            /// the restyled lines before anything is committed.
            /// </summary>
            internal void RestyleAndRegen()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                ProjectSettings cfg = ProjectSettings.Load(db);
                int touched;
                // The OwnStyle scope encloses the whole transaction and is disposed only after
                // Commit.
                using (OwnStyle.ForActiveDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        touched = CableLayout.Restyle(tr, CableLayout.AllLines(db, tr), cfg);
                        CableLayout.Sync(db, tr, cfg);
                        tr.Commit();
                    }
                }
                // Regen runs after the transaction is committed and disposed, so the redraw shows
                // the committed state.
                doc.Editor.Regen();
                string head = StringTable.LookupString16317() + App.Num(cfg.KlLineWidthMm, StringTable.eW()) + StringTable.LookupString16318() + App.Num(cfg.TkTextHeightM, StringTable.eW()) + StringTable.SU();
                // The count appears in the message only when at least one line was touched. When
                // it is zero, only the closing text is shown.
                string tail = (touched > 0) ? (StringTable.LookupString16319() + touched.ToString() + StringTable.GetString203()) : StringTable.GetString203();
                App.Message(head + tail);
            }
        }

        private sealed partial class DelegateCache
        {
            internal void ShowIfNoDocument()
            {
                // The report is shown only when RunSync returns false.
                if (!global::AcadTools.PaperModelSync.RunSync(Commands.Doc))
                {
                    Commands.Report(StringTable.LookupString16321());
                }
            }
        }
    }
}
