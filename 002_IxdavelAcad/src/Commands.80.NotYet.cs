// Members of Commands.80.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad
{
public partial class Commands
{
        /// <summary>
        /// Renumbering self-test. It clears the numbers on poles and cables and checks that the
        /// documents rebuild. It then adds stacked copies of one line, erases them, and checks the
        /// tables after each step.
        /// </summary>
        [CommandMethod("NZ_DIAG_P194")]
        public void DiagP194()
        {
            // Each field is set one by one. Both must be set before the struct can be passed by
            // ref to the search and report calls.
            BlockSearch scope;
            scope.db = Doc.Database;
            var sb = new StringBuilder();
            scope.bad = new List<string>();
            try
            {
                var report = new ReportWriter();
                var proj = ProjectSettings.Load(scope.db);
                report.Scale = proj.UnitsPerPaperMm;
                string joint = Environment.GetEnvironmentVariable(StringTable.P194JointEnvVar()) ?? StringTable.P194DefaultJoint();
                // Only a positive integer is accepted. "0", "-3" or text fall back to 5 copies.
                int copies = int.TryParse(Environment.GetEnvironmentVariable(StringTable.P194CopiesEnvVar()), out int cc) && cc > 0 ? cc : 5;
                // LiveLog collects messages only for this run. The finally block sets it to null
                // even when a step throws.
                LiveLog = new List<string>();

                List<ObjectId> roots;
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // Poles and cables are the roots that renumbering works from. With none of
                    // either, a journal document is seeded instead.
                    roots = FindEntitiesByDxf(tr, StringTable.P194PoleKind(), ref scope).Concat(FindEntitiesByDxf(tr, StringTable.P194CableKind(), ref scope)).ToList();
                    if (roots.Count == 0)
                    {
                        // The seed is placed 50 paper mm to the right of the drawing extents. At a
                        // scale of 1 unit per paper mm, X is Extmax.X + 50.
                        var m0 = scope.db.Extmax;
                        InsertDocument(scope.db, tr, proj, CableLayout.Journal(scope.db, tr, proj), StringTable.P194SeedCategory(),
                            new Point3d(m0.X + 50 * report.Scale, m0.Y, 0), null, joint, 0, null, StringTable.NumbersStoreKey());
                        sb.AppendLine(StringTable.P194SeedCreated());
                    }
                    else
                    {
                        foreach (var rid in roots)
                        {
                            var dbo = tr.GetObject(rid, OpenMode.ForWrite);
                            var st = NzStore.Read(tr, dbo);
                            // Removing the number and joint keys makes the next document update
                            // assign fresh numbers instead of keeping the old ones.
                            st.Remove(StringTable.NumberKey());
                            st.Remove(StringTable.JointKey());
                            st[StringTable.ApprovedByKey()] = StringTable.GetString30();
                            st[StringTable.MarkedWithKey()] = joint;
                            NzStore.Write(tr, dbo, StringTable.NumbersStoreKey(), st, ObjectId.Null);
                        }
                        // UpdateDocuments2 runs inside the same transaction before the commit, so
                        // it sees the stripped numbers.
                        sb.AppendLine($"{StringTable.P194Unnumbered()}{roots.Count}{StringTable.P194UnnumberedJoint()}{joint}{StringTable.P194UnnumberedUpdated()}{UpdateDocuments2(scope.db, tr, proj)}");
                    }
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport(StringTable.P194RenumberTitle(), ref scope));

                var copied = new List<ObjectId>();
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // Natural ordering of the names makes the chosen source line the same on every
                    // run. First() throws when there are no lines, and the catch reports that as a
                    // failure.
                    KlLineRecord j = CableLayout.AllLines(scope.db, tr).OrderBy(DelegateCache.Instance.LineRecordName, NaturalComparer.Instance).First();
                    var src = (Polyline)tr.GetObject(j.Id, OpenMode.ForRead);
                    var btr = (BlockTableRecord)tr.GetObject(src.OwnerId, OpenMode.ForWrite);
                    for (int cn = 1; cn <= copies; cn++)
                    {
                        var pl = (Polyline)src.Clone();
                        // Each copy moves further along Y by SameAxisM metres times its index. No
                        // two copies share a position.
                        pl.TransformBy(Matrix3d.Displacement(new Vector3d(0, proj.ToUnits(SameAxisM * cn), 0)));
                        var idn = btr.AppendEntity(pl);
                        tr.AddNewlyCreatedDBObject(pl, true);
                        // The record is read from the source line and then pointed at the clone,
                        // so each copy takes the source's data under a new name.
                        var lr = CableLayout.ReadLine(tr, j.Id);
                        lr.Id = idn;
                        lr.Name = StringTable.P194CopyName() + cn.ToString();
                        CableLayout.WriteLine(tr, lr);
                        copied.Add(idn);
                    }
                    sb.AppendLine($"{StringTable.Text1012()}{copies}{StringTable.P194CopiesOn()}{j.Name}{StringTable.P194CopiesUpdated()}{UpdateDocuments2(scope.db, tr, proj)}");
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport($"{StringTable.P194AfterCopiesTitle()}{copies}", ref scope));
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // The copies are erased so the last report can show the tables after their
                    // removal.
                    foreach (var id in copied) tr.GetObject(id, OpenMode.ForWrite).Erase();
                    sb.AppendLine($"{StringTable.Text1010()}{copies}{StringTable.P194CopiesErased()}{UpdateDocuments2(scope.db, tr, proj)}");
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport($"{StringTable.P194AfterEraseTitle()}{copies}", ref scope));
                foreach (string line in LiveLog) sb.AppendLine(StringTable.LiveLogPrefix() + line);
                sb.AppendLine(scope.bad.Count == 0 ? StringTable.AllChecksPassed() : StringTable.FailedPrefix() + string.Join(StringTable.ListSeparator(), scope.bad));
            }
            catch (System.Exception e) { sb.AppendLine(StringTable.FailedPrefix() + e); }
            finally { LiveLog = null; }
            // This runs after the catch, so a report is written even when a step threw. The true
            // argument writes a UTF-8 byte order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempEnvVar()) ?? Path.GetTempPath(), StringTable.P194ReportFile()), sb.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.P194Done());
        }
}
}

