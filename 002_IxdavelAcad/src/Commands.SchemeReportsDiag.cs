/*
 * Holds a cache of static delegates, filled on first use through `??=`, and the small predicates
 * and selectors they point at. It also holds two diagnostic routines that write text files.
 * RunSelfTestReport collects probe output and runs TraceLog's disabled-check and write path
 * against a scratch folder it creates and then removes. WriteSchemeReport recalculates the
 * networks inside one transaction and draws every TP's scheme in several variants, each in wide
 * and compact mode. It measures what each drawing added and writes one report file and one file of
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// These fields are shared by every instance and start as null. The first caller that
            /// assigns one with `??=` binds it to that caller's Instance, and later calls reuse
            /// that same delegate.
            /// </summary>
            public static Action<ObjectId> SelectHandler;
            public static Action<ObjectId> FindHandler;
            /// <summary>
            /// Once assigned, this holds GetTupleDistance and serves as the key selector of the
            /// ToDictionary call in WriteSchemeReport. Two lines with the same name in one TP make
            /// ToDictionary throw, which ends up as an error line in the report.
            /// </summary>
            public static Func<(CalcInput, CalcResult), string> LineNameSelector2;
            public static Func<CalcNode, bool> NotServiceFilter;
            public static Func<CalcNode, string> NodeNameSelector;
            public static Func<IGrouping<string, CalcNode>, bool> DuplicateGroupFilter;
            public static Func<CalcNode, string> WireTextSelector;

            /// <summary>
            /// Joins the line name, a fixed separator text, the exit and a suffix text with no
            /// further formatting.
            /// </summary>
            internal string FormatTpLine(FeedChecks.TpLine line) => line.Name + StringTable.Text710() + line.Exit + StringTable.ExitSuffix();

            internal string GetTupleWeight((CalcInput, CalcResult) x) => x.Item1.LineName;

            internal bool AcceptTitle(string text) => true;

            internal void IgnoreTitle(string text) { }

            internal void IgnoreLabel2(string text) { }

            internal bool AcceptLabel(string text) => true;

            internal void IgnoreNote2(string text) { }

            internal void IgnoreEntry(string text) { }

            /// <summary>
            /// Returns true when the remark text holds any of three table words; string.Contains
            /// here is ordinal and case-sensitive.
            /// </summary>
            internal bool IsIgnoredRemark(Remark remark) =>
                remark.Text.Contains(StringTable.IgnoredRemarkWord1()) || remark.Text.Contains(StringTable.IgnoredRemarkWord2()) || remark.Text.Contains(StringTable.IgnoredRemarkWord3());

            /// <summary>
            /// Looks only at the first column, so an empty row array throws
            /// IndexOutOfRangeException.
            /// </summary>
            internal bool IsIgnoredRow(string[] row) => row[0].Contains(StringTable.IgnoredRowWord1()) || row[0].Contains(StringTable.IgnoredRowWord2());

            /// <summary>
            /// Returns the number of ids in the tuple rather than a bool; zero means the point has
            /// no ids.
            /// </summary>
            internal int HasSpans((Point3d, List<ObjectId>) v) => v.Item2.Count;

            internal bool IsSummaryBlock(Ui.Dialogs.ReportBlock block) => block.Heading == StringTable.SummaryHeading();

            /// <summary>
            /// Reads the sixth column, so the row needs at least six elements; the match is ordinal
            /// and case-sensitive.
            /// </summary>
            internal bool IsRowEndingWithSuffix(string[] row) => row[5].EndsWith(StringTable.RowSuffix(), StringComparison.Ordinal);

            internal string GetPoleNumber2(PoleRecord pole) => pole.Number;

            internal bool HasLinePrefix(string text) => text.StartsWith(StringTable.LinePrefix(), StringComparison.Ordinal);

            internal string Identity3(string text) => text;

            /// <summary>
            /// Erased ids are rejected before the DXF class name is read, and the name must match
            /// exactly.
            /// </summary>
            internal bool IsLiveEntity(ObjectId id) => !id.IsErased && id.ObjectClass.DxfName == StringTable.EntityDxfName();

            internal bool IsVruItem(Ui.ConnectionsWindow.Item item) => item.IsVru;

            internal bool IsNonVruItem(Ui.ConnectionsWindow.Item item) => !item.IsVru;

            internal bool HasPrimaryMatch(Ui.ConnectionsWindow.Item item) => item.Project == StringTable.MarkText();

            internal bool HasSecondaryMatch(Ui.ConnectionsWindow.Item item) => item.Duty == StringTable.MarkText();

            internal bool HasIkPrefix(Ui.ConnectionsWindow.Item item) => item.Kind.StartsWith(StringTable.MarkText());

            /// <summary>
            /// Combines the HasIkPrefix and HasPrimaryMatch tests with OR.
            /// </summary>
            internal bool HasIkPrefixOrPrimary(Ui.ConnectionsWindow.Item item) => item.Kind.StartsWith(StringTable.MarkText()) || item.Project == StringTable.MarkText();

            internal bool AcceptText(string text) => true;

            internal void IgnoreText4(string text) { }

            internal void IgnoreValue2(string text) { }

            internal string FormatPoleTuple((CalcInput, CalcResult) l) => l.Item1.LineName;

            internal void RunSelfTestReport()
            {
                var probe = new LinetypeProbe();
                probe.Database = Doc.Database;
                var sb = new StringBuilder();

                Props.Start();
                // Each CreateProbe result is appended as one line. The first call binds
                // SelectHandler to Instance.OnEntitySelected, which has an empty body, so this
                // probe gets a handler that does nothing.
                sb.AppendLine(probe.CreateProbe("ТП", SelectHandler ??= Instance.OnEntitySelected));
                sb.AppendLine(probe.CreateProbe("Полюс", probe.TouchObject));
                sb.AppendLine(probe.CreateProbe("Секция", FindHandler ??= Instance.FindProperties));
                sb.AppendLine(probe.CreateProbe("Remark", probe.KindOf));

                // Reads an AppDomain data slot and reports its element count, or -1 when the slot
                // is missing or is not an IList.
                int cats = System.AppDomain.CurrentDomain.GetData("Ixdavel.Acad.Props.CategoryCount") as System.Collections.IList is { } cl ? cl.Count : -1;
                sb.AppendLine("--- схема: категорий свойств прочитано = " + cats);

                // The "N" GUID format gives 32 hex digits, and the first 8 form a folder name that
                // is unlikely to collide.
                var tmp = Path.Combine(Path.GetTempPath(), "ixdavel_ui_" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Directory.CreateDirectory(tmp);
                var param = Path.Combine(tmp, "Param.html");
                var defs = Path.Combine(tmp, "defaults.xml");
                // Seeds the scratch folder with two files before TraceLog is pointed at it.
                File.WriteAllText(param, "<html><title>Параметры</title></html>");
                File.WriteAllText(defs, "<defaults><line><id value=\"полюс 1\"/><e value=\"polyus1\"/><o value=\"Полюс 1\"/></line></defaults>");
                // TestDir is set before ResetCache, so the IsDisabled lookups that follow are
                // computed again against the scratch folder instead of reusing cached answers.
                TraceLog.TestDir = tmp;
                try
                {
                    TraceLog.ResetCache();
                    bool h = TraceLog.IsDisabled("Param");
                    bool o = TraceLog.IsDisabled("WireSizer");
                    bool ill = TraceLog.IsDisabled("GroundingForm");
                    bool m = TraceLog.IsDisabled("Motors");
                    TraceLog.Write("НАЙДЕНЫ");
                    string lp = TraceLog.LogPath;
                    // Reports FOUND only if the log file exists and its text contains the marker
                    // that was just written.
                    bool log = File.Exists(lp) && File.ReadAllText(lp).Contains("НАЙДЕНЫ");
                    sb.AppendLine("--- UI Param: Param=" + h + " WireSizer=" + o + " Ill=" + ill + " Motors=" + m +
                                  " dir=" + TraceLog.OffText + " result=" + (log ? "FOUND" : "NOT_FOUND") +
                                  " path=" + lp + " internal=" + lp.StartsWith(tmp, StringComparison.OrdinalIgnoreCase));
                    // The log is deleted here so that only the scratch folder, removed in finally,
                    // is left to clean up.
                    if (File.Exists(lp)) File.Delete(lp);
                }
                finally
                {
                    // The finally block always restores TestDir and clears the cache again, so
                    // later TraceLog callers do not see the scratch folder. A failure to delete
                    // the folder is swallowed.
                    TraceLog.TestDir = null;
                    TraceLog.ResetCache();
                    try { Directory.Delete(tmp, true); } catch { }
                }

                sb.AppendLine("SEARCHED: " + string.Join(" | ", TraceLog.SearchedDirs));

                sb.AppendLine(probe.CreateProbe("ТП", probe.KindOfChecked));

                // The drawing's folder is used only when App.IsConsole is true. Otherwise, or when
                // the file name has no directory part, the file goes to the temp folder.
                string dir = App.IsConsole ? Path.GetDirectoryName(probe.Database.Filename) : null;
                string folder = dir != null && dir.Length > 0 ? dir : Path.GetTempPath();
                string path = Path.Combine(folder, "ixdavel_props.txt");
                // UTF8Encoding(true) writes a byte order mark at the start of the file.
                File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(true));
                App.Message("ixdavel: сохранено → " + path);
            }

            internal void OnEntitySelected(ObjectId id) { }

            internal void FindProperties(ObjectId id) => Obvovio.Acad.PropertyHost.Find(id);

            internal void WriteSchemeReport()
            {
                var db = Doc.Database;
                var settings = ProjectSettings.Load(db);
                var report = new StringBuilder();
                var boxes = new StringBuilder();
                // mmPerUnit converts drawing distances to millimetres, assuming CorridorGapM
                // millimetres per text height. For example, a gap of 5 and a text height of 2.5
                // units gives 2 mm per unit. A zero text height makes the ratio infinite.
                double textHeight = settings.ToUnits(settings.TextHeightM);
                double mmPerUnit = CorridorGapM / textHeight;
                report.AppendLine(StringTable.SchemeReportHeader() + db.Filename + StringTable.SchemeReportHeightLabel() + settings.TextHeightM + StringTable.SchemeReportHeaderEnd());
                try
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // Networks are recalculated in the same transaction before any scheme is
                        // drawn, so BuildSchemeLines reads fresh results.
                        NetCalc.CalculateAll(db, tr, settings);
                        // Drawings start to the right of the current drawing extents, or of 0 if
                        // the extents are negative, at the top of the extents. y then moves down
                        // after each drawing.
                        double x = Math.Max(db.Extmax.X, 0d) + settings.ToUnits(300d);
                        double y = db.Extmax.Y;
                        // ToList fixes the TP set before any entities are added to the drawing.
                        foreach (TpRecord tp in FeedChecks.All(db, tr).ToList())
                        {
                            var formatter = new CalcLineFormatter();
                            formatter.lines = Commands.BuildSchemeLines(db, tr, settings, tp);
                            // A TP without scheme lines adds nothing to either file.
                            if (formatter.lines.Count == 0) continue;

                            var lineTexts = formatter.lines.ToDictionary(LineNameSelector2 ??= Instance.GetTupleDistance, l => formatter.FormatLine(l));

                            // Within each line, non-service nodes are grouped by name. Each name
                            // held by more than one node produces a report row listing those
                            // nodes.
                            foreach (var line in formatter.lines)
                                foreach (var group in line.Item1.Nodes
                                             .Where(NotServiceFilter ??= Instance.IsNotService)
                                             .GroupBy(NodeNameSelector ??= Instance.GetNodeName)
                                             .Where(DuplicateGroupFilter ??= Instance.GetGroupKey))
                                    report.AppendLine(line.Item1.LineName + StringTable.DuplicateNodeLabel() + group.Key + StringTable.DuplicateCountLabel() + group.Count()
                                        + StringTable.DuplicateListLabel() + string.Join(" | ", group.Select(WireTextSelector ??= Instance.DescribeNode2)));

                            // There are two fixed variants, one per line and one full, so N lines
                            // give N+3 variants. Each variant is drawn in both modes, so 2 lines
                            // lead to 10 drawings. Item4 and Item5 are passed to Scheme.Draw as
                            // positional flags.
                            var variants = new List<(string Key, string Title, List<(CalcInput, CalcResult)> Lines, bool, bool)>
                            {
                                (StringTable.CommonVariantKey(), StringTable.CommonVariantTitle(), formatter.lines, false, false),
                                (StringTable.LightingVariantKey(), StringTable.LightingVariantTitle(), formatter.lines, true, false),
                            };
                            for (int i = 0; i < formatter.lines.Count; i++)
                                variants.Add((StringTable.LineVariantPrefix() + (i + 1).ToString(), StringTable.LineVariantTitle() + formatter.lines[i].Item1.LineName,
                                    new List<(CalcInput, CalcResult)> { formatter.lines[i] }, true, false));
                            variants.Add((StringTable.FullVariantKey(), StringTable.FullVariantTitle(), formatter.lines, true, true));

                            foreach (var variant in variants)
                            {
                                foreach (bool compact in new[] { false, true })
                                {
                                    // Snapshots the ids in the current space before drawing, so
                                    // that the entities this Draw adds can be told apart
                                    // afterwards.
                                    var before = new HashSet<ObjectId>(((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>());
                                    // Only per-line variants get a one-entry filter built from
                                    // their single line's name; the other variants pass null.
                                    string[] filter = variant.Key.StartsWith(StringTable.LineVariantPrefix(), StringComparison.Ordinal)
                                        ? new[] { StringTable.LineFilterPrefix() + variant.Lines[0].Item1.LineName }
                                        : null;
                                    Scheme.Draw(db, tr, settings, tp, variant.Lines, variant.Item4, new Point3d(x, y, 0d), compact, null, filter, null, lineTexts, variant.Item5,
                                        StringTable.SchemeTagPrefix() + variant.Key, false);

                                    // Merges the extents of the new entities. Entities whose
                                    // GeometricExtents throws are skipped.
                                    Extents3d? ext = null;
                                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead))
                                    {
                                        if (before.Contains(id)) continue;
                                        if (!(tr.GetObject(id, OpenMode.ForRead) is Entity ent)) continue;
                                        try
                                        {
                                            var e = ent.GeometricExtents;
                                            if (ext.HasValue) { var sum = ext.Value; sum.AddExtents(e); ext = sum; }
                                            else ext = e;
                                        }
                                        catch { }
                                    }
                                    // If nothing measurable was drawn, no rows are written and y
                                    // is not moved.
                                    if (!ext.HasValue) continue;

                                    var box = ext.Value;
                                    // The extent size in drawing units is multiplied by mmPerUnit
                                    // to give millimetres.
                                    double width = (box.MaxPoint.X - box.MinPoint.X) * mmPerUnit;
                                    double height = (box.MaxPoint.Y - box.MinPoint.Y) * mmPerUnit;
                                    string name = StringTable.SchemeNamePrefix() + variant.Key + StringTable.NameSeparator() + (compact ? StringTable.CompactSuffix() : StringTable.WideSuffix());
                                    // Invariant formatting keeps a '.' decimal separator whatever
                                    // the culture. The Scheme.Last* values read here describe the
                                    // Draw call just made.
                                    report.AppendLine(FormattableString.Invariant(FormattableStringFactory.Create(StringTable.SchemeRowFormat(),
                                        tp.Name, variant.Key, variant.Title, compact ? StringTable.CompactMode() : StringTable.WideMode(), width, height, Scheme.LastParts,
                                        compact ? settings.SchemePartMm : settings.SchemePartWidthMm, compact ? StringTable.PartHeightLabel() : StringTable.PartWidthLabel(),
                                        Scheme.LastNodes.Count, Scheme.LastTables, Scheme.LastCrossings, Scheme.LastTableOverlaps, name)));
                                    // The box written out is the drawing extent widened by
                                    // ToUnits(2) on every side.
                                    boxes.AppendLine(FormattableString.Invariant(FormattableStringFactory.Create(StringTable.BoxRowFormat(),
                                        name, box.MinPoint.X - settings.ToUnits(2d), box.MinPoint.Y - settings.ToUnits(2d), box.MaxPoint.X + settings.ToUnits(2d), box.MaxPoint.Y + settings.ToUnits(2d))));
                                    // Only the first table box is used. A 160×110 mm rectangle is
                                    // centred on it and converted back to units, so with 2 mm per
                                    // unit the offsets are dx=40 and dy=27.5.
                                    if (Scheme.LastTableBoxes.Count > 0)
                                    {
                                        var table = Scheme.LastTableBoxes[0];
                                        double cx = (table.MinPoint.X + table.MaxPoint.X) / 2d;
                                        double cy = (table.MinPoint.Y + table.MaxPoint.Y) / 2d;
                                        double dx = 80d / mmPerUnit;
                                        double dy = 55d / mmPerUnit;
                                        boxes.AppendLine(FormattableString.Invariant(FormattableStringFactory.Create(StringTable.TableBoxRowFormat(),
                                            name, cx - dx, cy - dy, cx + dx, cy + dy)));
                                    }
                                    // The node list is written once per TP, only after the wide
                                    // drawing of the lighting variant.
                                    if (variant.Key == StringTable.LightingVariantKey() && !compact)
                                    {
                                        report.AppendLine(StringTable.NodeListHeader());
                                        foreach (string node in Scheme.LastNodes) report.AppendLine(StringTable.NodeListIndent() + node);
                                    }
                                    // The next drawing starts ToUnits(150) below the bottom of
                                    // this one, so drawings stack downward.
                                    y = box.MinPoint.Y - settings.ToUnits(150d);
                                }
                            }
                        }
                        // Without this Commit the drawn entities would be discarded when the
                        // transaction is disposed.
                        tr.Commit();
                    }
                }
                catch (Exception ex) { report.AppendLine(StringTable.ErrorPrefix() + ex); }

                // After an exception, its text ends the report and both files are still written.
                // The transaction was disposed without Commit, so anything drawn before the
                // exception is not kept.
                string dir = Path.GetDirectoryName(db.Filename);
                string folder = dir != null && dir.Length > 0 ? dir : Path.GetTempPath();
                // The report is written with a byte order mark and the boxes file without one.
                File.WriteAllText(Path.Combine(folder, StringTable.SchemeReportFileName()), report.ToString(), new UTF8Encoding(true));
                File.WriteAllText(Path.Combine(folder, StringTable.SchemeBoxesFileName()), boxes.ToString(), new UTF8Encoding(false));
            }

            internal string GetTupleDistance((CalcInput, CalcResult) l) => l.Item1.LineName;

            internal CalcResult GetTupleValue2((CalcInput, CalcResult) r) => r.Item2;

            internal bool IsNotService(CalcNode node) => !node.IsService;

            internal string GetNodeName(CalcNode node) => node.Name;

            /// <summary>
            /// Despite its name, this returns true for groups that hold more than one node, which
            /// marks them as duplicates.
            /// </summary>
            internal bool GetGroupKey(IGrouping<string, CalcNode> group) => group.Count() > 1;

            /// <summary>
            /// Builds a node description from its id, parent id, length formatted by App.Num and
            /// wire text.
            /// </summary>
            internal string DescribeNode2(CalcNode node) =>
                node.Id + StringTable.ParentSeparator() + node.ParentId + StringTable.GetString223() + App.Num(node.LengthM, StringTable.LengthFormat()) + StringTable.WireSeparator() + node.WireText;
        }
    }
}
