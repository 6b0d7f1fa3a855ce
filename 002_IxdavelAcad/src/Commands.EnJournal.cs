/*
 * Builds a pole specification entry from the drawing's pole lines and poles, and exposes the
 * command that starts the journal build. For each line, it passes the line's mark to the shared
 * CableLayout.Reference and adds that line's per-line cable rows. It also sums the line's segment
 * cable lengths by section into a grouper. The grouped rows, built against that same reference,
 * and then the installation rows are placed at the front of the assembly's rows. The method
 * returns null when there are no lines and no poles, or when no rows result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Exception = System.Exception;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private static Core.Spec.PoleEntry BuildPoleEntry(Database db, Transaction tr, ProjectSettings settings)
        {
            var reference = CableLayout.Reference;
            var lines = PoleLayout.AllLines(db, tr);
            var poles = PoleLayout.AllPoles(db, tr);
            // Poles without lines still go on, so installation rows alone can fill the entry.
            if (lines.Count == 0 && poles.Count == 0)
            {
                return null;
            }
            var info = new Core.Reference.InstallationInfo
            {
                Key = StringTable.GetString30(),
                Title = StringTable.InstallationTitle(),
                Kind = StringTable.InstallationKind(),
                Source = StringTable.InstallationSource()
            };
            var grouper = new CableLayout.CableGrouper();
            foreach (var line in lines)
            {
                reference.Cable(line.Mark);
                var segments = PoleLayout.Segments(tr, line, poles, settings);
                foreach (var group in segments.GroupBy(segment => segment.Section))
                {
                    // One entry per section per line: segments of 40 and 15 of one section
                    // give 55.
                    grouper.Add2(StringTable.CableWorkName(), line.Mark, line.Cores, group.Key, group.Sum(segment => segment.CableM));
                }
                AddCableRows(info, tr, line, poles, settings);
            }
            foreach (var item in grouper.BuildRows(reference))
            {
                item.Item2.Rank = Core.Spec.SpecBuilder.RankEnCable;
                // Inserting each row at index 0 reverses the order BuildRows yields (A, B ends as
                // B, A), ahead of rows from AddCableRows.
                info.Rows.Insert(0, item.Item2);
            }
            // The range keeps its own order and lands before every cable row.
            info.Rows.InsertRange(0, BuildInstallationRows(poles));
            if (info.Rows.Count == 0)
            {
                return null;
            }
            return new Core.Spec.PoleEntry
            {
                Number = StringTable.GetString112(),
                Mark = StringTable.GetString30(),
                Assemblies = { info }
            };
        }

        [CommandMethod("NZ_EN_ZHURNAL")]
        public void EnJournalCommand()
        {
            // BuildPoleList runs inside ErrorLog.Run under the journal command's name.
            ErrorLog.Run(StringTable.JournalCommandName(), () => BuildPoleList());
        }
    }
}
