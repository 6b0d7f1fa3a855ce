/*
 * Checks a drawing after an update against expected values held in the _upd fields. It writes
 * findings to UpdLog and one message per failed check to UpdProblems. First it reads a report file
 * that sits beside UpdReportPath. Then, in one transaction, it groups model space and checks one
 * group's tables, frames, sheet labels, signature and layers, as well as other placed groups, a
 * table's last cell and the extra-works rows. Last, it builds the report items, applies one of
 * them and regroups in a new transaction to confirm the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Any exception stops the remaining checks and becomes one problem entry, so the report
        /// and the editor message at the end are still produced.
        /// </summary>
        internal static void RunUpdate()
        {
            Database db = Doc.Database;
            try
            {
                ProjectSettings settings = ProjectSettings.Load(db);
                // If the file next to UpdReportPath is missing, a fixed fallback string is checked
                // in its place.
                string reportText = File.Exists(Path.Combine(Path.GetDirectoryName(UpdReportPath), StringTable.GetString10753()))
                    ? File.ReadAllText(Path.Combine(Path.GetDirectoryName(UpdReportPath), StringTable.GetString10753()))
                    : StringTable.GetString30();
                UpdLog.AppendLine(StringTable.CachedString17732());
                // Only the first 40 lines are logged. Splitting on '\n' leaves any '\r', which
                // TrimEnd removes.
                foreach (string line in reportText.Split('\n').Take(40))
                {
                    UpdLog.AppendLine(StringTable.abL() + line.TrimEnd());
                }
                if (!reportText.Contains(StringTable.agI()))
                {
                    UpdProblems.Add(StringTable.CachedString17733());
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    TaggedEntityFilter tagFilter = new TaggedEntityFilter();
                    tagFilter.transaction = tr;
                    FrameMembershipFilter frameFilter = new FrameMembershipFilter();
                    Dictionary<string, DocGroup> groups = GroupModelSpaceByKey(db, tr);
                    // The dictionary indexer throws if the key is absent. The outer catch records
                    // this and skips every later check.
                    frameFilter.spec2 = groups[StringTable.kv()];
                    List<Autodesk.AutoCAD.DatabaseServices.Table> tables = frameFilter.spec2.ReadTables(tr);
                    // An empty table list throws here. Atan2 gives the first table's direction in
                    // radians in the range (-π, π].
                    double angle = Math.Atan2(tables[0].Direction.Y, tables[0].Direction.X);
                    Point3d corner = FindAnchorPoint(tables, UpdTh);
                    List<string> sheets = SortedHandleLabels(tr, frameFilter.spec2.Frames);
                    bool framesOk = _updSpecFrames.All(frameFilter.IsActiveFrame);
                    // The angle is logged in degrees, so a direction of (0,1) gives π/2, which
                    // logs as 90.
                    UpdLog.AppendLine(StringTable.CachedString17734() + corner.DistanceTo(_updSpecCorner).ToString(StringTable.bjg()) + StringTable.GetString16709() + (angle * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.CachedString17735() + framesOk + StringTable.bbI() + string.Join(StringTable.GetString149(), sheets) + StringTable.CachedString17736() + string.Join(StringTable.GetString149(), _updSpecSheets) + StringTable.Doc() + (frameFilter.spec2.Signature != _updSpecSig ? StringTable.CiY() : StringTable.CachedString17738()) + StringTable.bea() + JoinDistinctLayers(tr, frameFilter.spec2.Parts));
                    // The distance tolerance grows with the units scale but never drops below
                    // 1e-6. With UnitsPerPaperMm 0.5 it stays 1e-6, and with 10 it becomes 1e-5.
                    if (corner.DistanceTo(_updSpecCorner) > 0.000001 * Math.Max(1, settings.UnitsPerPaperMm) || Math.Abs(AcadTools.DrawingMath.NormalizeAngle(angle - UpdTh)) > 0.000001)
                    {
                        UpdProblems.Add(StringTable.CachedString17739());
                    }
                    // Every expected frame must pass IsActiveFrame and every expected sheet label
                    // must be present. Extra labels found in the drawing are not a problem.
                    if (!framesOk || !_updSpecSheets.All(sheets.Contains))
                    {
                        UpdProblems.Add(StringTable.CachedString17740());
                    }
                    // A signature equal to the stored one counts as a failure, so this check
                    // requires that the signature has changed.
                    if (frameFilter.spec2.Signature == _updSpecSig)
                    {
                        UpdProblems.Add(StringTable.CachedString17741());
                    }
                    // The joined layer string must match a fixed string exactly, including order
                    // and separators.
                    if (JoinDistinctLayers(tr, frameFilter.spec2.Parts) != StringTable.CachedString17685())
                    {
                        UpdProblems.Add(StringTable.CachedString17742());
                    }
                    Dictionary<string, (Point3d, List<ObjectId>)> placed = ScanPlacedTables(db, tr);
                    // The lookup by _updLongKey throws if that group was not placed.
                    DocGroup longGroup = CollectGroup(tr, placed[_updLongKey].Item2, _updLongKey);
                    Point3d longCorner = FindAnchorPoint(longGroup.ReadTables(tr), UpdTh);
                    UpdLog.AppendLine(StringTable.CachedString17743() + _updLongFrames.Count + StringTable.CachedString17744() + longGroup.ReadTables(tr).Count + StringTable.CachedString17745() + longCorner.DistanceTo(_updLongCorner).ToString(StringTable.bjg()) + StringTable.CachedString17746() + _updLongFrames.Count(id => !id.IsErased) + StringTable.Ft() + _updLongFrames.Count);
                    if (longCorner.DistanceTo(_updLongCorner) > 0.000001 * Math.Max(1, settings.UnitsPerPaperMm))
                    {
                        UpdProblems.Add(StringTable.CachedString17747());
                    }
                    // Any erased id in the stored frame list is a problem, even if the others
                    // survive.
                    if (_updLongFrames.Any(id => id.IsErased))
                    {
                        UpdProblems.Add(StringTable.CachedString17748());
                    }
                    DocGroup notesGroup = CollectGroup(tr, placed[_updNotesKey].Item2, _updNotesKey);
                    UpdLog.AppendLine(StringTable.CachedString17749() + notesGroup.Parts.Count(tagFilter.HasTaggedValue) + StringTable.CachedString17750() + notesGroup.NoNotes);
                    // Fails when NotesNow is true or NoNotes is false.
                    if (notesGroup.NotesNow || !notesGroup.NoNotes)
                    {
                        UpdProblems.Add(StringTable.CachedString17751());
                    }
                    Autodesk.AutoCAD.DatabaseServices.Table table = groups[StringTable.BgZ()].ReadTables(tr)[0];
                    // Reads column 0 of the last row. A table with no rows would give index -1.
                    string lastCell = table.Cells[table.Rows.Count - 1, 0].TextString;
                    UpdLog.AppendLine(StringTable.CachedString17752() + lastCell + StringTable.GK());
                    if (lastCell != StringTable.CachedString17696())
                    {
                        UpdProblems.Add(StringTable.CachedString17753());
                    }
                    List<string[]> extraWorks = LoadExtraWorks(db, tr);
                    bool hasFirst = HasMatchingTable(tr, frameFilter.spec2, StringTable.CachedString17687());
                    bool hasSecond = HasMatchingTable(tr, frameFilter.spec2, StringTable.bXB());
                    UpdLog.AppendLine(StringTable.CachedString17754() + string.Join(StringTable.Fc(), extraWorks.Select(row => row[0] + StringTable.mW() + row[4] + StringTable.GetString53() + row[3])) + StringTable.CachedString17755() + hasFirst + StringTable.CachedString17756() + StringTable.bXB() + StringTable.Gn() + hasSecond);
                    // Each row needs at least five entries. The check fails if no row matches all
                    // three values, or if either matching table is missing.
                    if (!extraWorks.Any(row => row[0] == StringTable.CachedString17687() && row[3] == StringTable.CachedString17688() && row[4] == StringTable.GetString13()) || !hasFirst || !hasSecond)
                    {
                        UpdProblems.Add(StringTable.Dom());
                    }
                    // Only reads happen above, so the commit just ends the transaction cleanly.
                    tr.Commit();
                }
                List<ReportItem> items = BuildItems(db, settings);
                // The same three-way key filter appears again in the check below, so a change to
                // one should be made to both.
                foreach (ReportItem item in items.Where(entry => entry.Key == StringTable.CachedString17720() || entry.Key == StringTable.GetString10688() || entry.Key.StartsWith(StringTable.ByY(), StringComparison.Ordinal)))
                {
                    UpdLog.AppendLine(StringTable.CachedString17758() + item.Key + StringTable.Nm() + item.State + StringTable.Nm() + item.Status);
                }
                // Any selected item whose State is not Fresh is a problem.
                if (items.Any(entry => (entry.Key == StringTable.CachedString17720() || entry.Key == StringTable.GetString10688() || entry.Key.StartsWith(StringTable.ByY(), StringComparison.Ordinal)) && entry.State != UpdateState.Fresh))
                {
                    UpdProblems.Add(StringTable.CachedString17759());
                }
                ReportItem oldItem = items.FirstOrDefault(entry => entry.Key == _updOldKey);
                // A missing item and an item with no Apply delegate are both reported the same
                // way.
                if (oldItem == null || oldItem.Apply == null)
                {
                    UpdProblems.Add(StringTable.CachedString17760());
                }
                else
                {
                    List<Ui.UpdateReport> reports = new List<Ui.UpdateReport>();
                    List<string> warnings = new List<string>();
                    // Apply fills the reports and warnings lists passed to it. It runs before the
                    // next transaction opens.
                    oldItem.Apply(db, settings, reports, warnings);
                    // A new transaction regroups model space so that the changes made by Apply are
                    // visible.
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Takes the first group, in dictionary order, whose key starts with the
                        // prefix.
                        DocGroup updated = GroupModelSpaceByKey(db, tr).Values.FirstOrDefault(group => group.Key.StartsWith(StringTable.CachedString17767(), StringComparison.Ordinal));
                        UpdLog.AppendLine(StringTable.CachedString17761() + (updated == null ? StringTable.CachedString17764() : StringTable.CachedString17762() + updated.Key + StringTable.GetString10716() + updated.ReadTables(tr).Count + StringTable.CachedString17763() + (updated.Signature.Length > 0 ? StringTable.afM() : StringTable.FB())) + StringTable.Fc() + string.Join(StringTable.Nm(), reports.Select(report => report.Text().Replace(Environment.NewLine, StringTable.aAL()))));
                        // A null group or an empty signature both fail this check.
                        if (updated == null || updated.Signature.Length == 0)
                        {
                            UpdProblems.Add(StringTable.CachedString17765());
                        }
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Concatenating the exception adds its full ToString, including the stack trace.
                UpdProblems.Add(StringTable.LoadString16929() + ex);
            }

            // Placed after the try/catch, so the report is written whether or not a check threw.
            WriteUpdateReport(false);
            // The message is chosen only by whether any problem was recorded.
            Doc.Editor.WriteMessage(StringTable.CachedString17766() + (UpdProblems.Count == 0 ? StringTable.GetString337() : StringTable.aKv()) + StringTable.GetString63());
        }
    }
}
