using System;
using System.IO;
using System.Linq;
using System.Text;
using Ixdavel.Acad.Ui;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Dbg = Autodesk.AutoCAD.DatabaseServices;
using Ge = Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private static void ZoomToEntities(Editor ed, Database db, ReportItem z)
        {
            var picked = z.Ids.Where(id => !id.IsNull && !id.IsErased).ToArray();
            if (picked.Length == 0) return;
            try
            {
                Extents3d? box = null;
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (var id in picked)
                        try
                        {
                            // Entities without extents throw. They are skipped so the rest can
                            // still set the zoom box.
                            var e = ((Dbg.Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                            // Extents3d is a struct, so it is copied, extended and stored back.
                            if (box is null) box = e; else { var bb = box.Value; bb.AddExtents(e); box = bb; }
                        }
                        catch { }
                    tr.Commit();
                }
                if (box is not null) ZoomToExtents(ed, box.Value);
                ed.SetImpliedSelection(picked);
                App.Message(Strings.UpdShowSel + z.Title + Strings.UpdShowHint);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, Strings.UpdFrameErr, Strings.UpdCrash);
            }
        }

        private static string CopyLineRecords(Database db, List<UpdateReport> report)
        {
            try
            {
                var dwg = db.Filename ?? "";
                // An unsaved or non-dwg drawing gets no log, and the empty result tells callers to
                // leave the log out of messages.
                if (dwg.Length == 0 || !File.Exists(dwg) || Path.GetExtension(dwg).ToLowerInvariant() != ".dwg") return "";
                var log = Path.Combine(Path.GetDirectoryName(dwg), Path.GetFileNameWithoutExtension(dwg) + Strings.UpdLogExt);
                var sb = new StringBuilder();
                sb.AppendLine(Strings.UpdAuditHeader + DateTime.Now.ToString(Strings.UpdDateFmt) + Strings.UpdParen);
                foreach (var r in report) sb.AppendLine(r.Text());
                sb.AppendLine();
                // Each run appends its own block, so the log keeps earlier runs.
                File.AppendAllText(log, sb.ToString(), new UTF8Encoding(true));
                return log;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, Strings.UpdLogErr, Strings.UpdCrash);
                return "";
            }
        }
    }
}
