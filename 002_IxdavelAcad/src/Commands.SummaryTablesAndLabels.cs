/*
 * Provides model-space commands that rebuild summary tables under the drawing, pass selected
 * objects to route or label clean-up routines, rotate labels to the view angle, and log each board
 * label's placement to a file. The nested DelegateCache keeps static delegate fields that are
 * filled from Instance methods on first use and then reused by the LINQ queries and the sync call.
 * Most commands take objects already selected through the context menu and otherwise prompt for a
 * selection, then do their work in one transaction and report the returned text.
 * InsertSummaryTables runs three passes in order, each relying on what the previous pass
 * committed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Each delegate field is null until its first use and is then assigned with the "?? (X
            /// = ...)" pattern, so one delegate instance is shared by every later call in the
            /// process.
            /// </summary>
            public static Func<Table, Extents3d> TableExtents;
            public static Func<Extents3d, double> ExtentsMinY;
            public static Func<string, bool> NameFilter;
            public static Action<string> OnProgress;
            public static Action<string> OnWarning;
            /// <summary>
            /// Key selector for ToDictionary over board records: two records with the same Id would
            /// make ToDictionary throw.
            /// </summary>
            public static Func<VruRecord, ObjectId> RecordId;

            /// <summary>Удаляет прежние таблицы и вставляет под чертежом таблицы кабелей и опор.</summary>
            internal void InsertSummaryTables()
            {
                Database db = Commands.Doc.Database;
                ProjectSettings settings = ProjectSettings.Load(db);
                List<string> created = new List<string>();

                // First pass: erase earlier tables and notes, measure the drawing, and insert the
                // cable table. It commits before the second pass so the new table can be read
                // there.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    foreach (ObjectId id in modelSpace)
                    {
                        // GetObject on an erased id without the open-erased flag would throw, so
                        // erased entries are skipped.
                        if (id.IsErased) continue;
                        Entity e = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (e == null) continue;
                        // An entity counts as generated output if it is any Table, or an MText
                        // that has no NzStore kind and whose text starts with the table-note
                        // prefix (ordinal, so case-sensitive).
                        bool application = e is Table || (e is MText tx && NzStore.Kind(tr, tx) == null && tx.Text.StartsWith(StringTable.TableNotePrefix(), StringComparison.Ordinal));
                        if (!application) continue;
                        tr.GetObject(id, OpenMode.ForWrite).Erase();
                    }
                    // The bounds cover only entities that carry an NzStore kind. The first extents
                    // found replace the default-constructed value instead of being merged into it.
                    // If no entity qualifies, the bounds stay as constructed.
                    Extents3d bounds = new Extents3d();
                    bool firstExtents = true;
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id.IsErased) continue;
                        Entity e = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (e == null || NzStore.Kind(tr, e) == null) continue;
                        // Entities whose GeometricExtents throws (for example, ones with no
                        // geometry) are left out of the bounds by the empty catch.
                        try
                        {
                            Extents3d entityExtents = e.GeometricExtents;
                            if (firstExtents) { bounds = entityExtents; firstExtents = false; }
                            else bounds.AddExtents(entityExtents);
                        }
                        catch { }
                    }
                    created.Add(Commands.FormatBoundsLabel(StringTable.LookupString16456(), bounds, 6d));
                    // The cable table's insertion point is 30 drawing units below the bottom of
                    // the measured bounds, at their left X. For bounds with a minimum point of
                    // (100, 50), it is (100, 20).
                    Tables.InsertDoc(db, tr, Commands.BuildCableTable(db, tr, settings), new Point3d(bounds.MinPoint.X, bounds.MinPoint.Y - 30d, 0d), settings, out _, null, 0);
                    tr.Commit();
                }

                // Second pass: read every table now in model space to find the lowest bottom edge,
                // then insert the pole table 30 units under it. bY is a running minimum, while bX
                // is the left X of the last table in iteration order.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    double bY = double.MaxValue; double bX = 0d;
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (!(tr.GetObject(id, OpenMode.ForRead) is Table t)) continue;
                        Extents3d ext = t.GeometricExtents;
                        created.Add(Commands.FormatBoundsLabel(StringTable.LookupString16457(), ext, 4d));
                        bY = Math.Min(bY, ext.MinPoint.Y); bX = ext.MinPoint.X;
                    }
                    Tables.InsertDoc(db, tr, Commands.BuildPoleTable(db, tr, settings), new Point3d(bX, bY - 30d, 0d), settings, out _, null, 0);
                    tr.Commit();
                }

                // Third pass uses an open-close transaction through ObjectOpener to read back
                // every table's extents. It sorts them by bottom Y ascending, so extents[0] is the
                // lowest table.
                Commands.ObjectOpener opener = new Commands.ObjectOpener();
                opener.Transaction = db.TransactionManager.StartOpenCloseTransaction();
                try
                {
                    BlockTableRecord modelSpace = (BlockTableRecord)opener.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    List<Extents3d> extents = modelSpace.Cast<ObjectId>()
                        .Select<ObjectId, DBObject>(opener.OpenObject)
                        .OfType<Table>()
                        .Select(TableExtents ?? (TableExtents = Instance.GetTableExtents))
                        .OrderBy(ExtentsMinY ?? (ExtentsMinY = Instance.GetMinY))
                        .ToList();
                    // With no tables in model space, the list is empty and no label is added.
                    if (extents.Count > 0) created.Add(Commands.FormatBoundsLabel(StringTable.LowestTableLabel(), extents[0], 4d));
                }
                finally
                {
                    // The transaction is disposed without Commit. This pass only reads, so nothing
                    // needs saving.
                    opener.Transaction?.Dispose();
                }
                // Every label collected across the three passes is handed over together once all
                // transactions are closed.
                Commands.MergeConnectedLines(created);
            }

            /// <summary>
            /// Used as the TableExtents projection in InsertSummaryTables.
            /// </summary>
            internal Extents3d GetTableExtents(Table table)
            {
                return table.GeometricExtents;
            }

            /// <summary>
            /// Sort key for ordering table extents from lowest to highest bottom edge.
            /// </summary>
            internal double GetMinY(Extents3d extents)
            {
                return extents.MinPoint.Y;
            }

            /// <summary>
            /// Uses context-menu preselection first. If nothing is preselected, it prompts, and a
            /// cancelled or failed prompt ends the command with no changes.
            /// </summary>
            internal void SelectAndInsertTables()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                ProjectSettings settings = ProjectSettings.Load(db);

                ObjectId[] ids;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ids = Ixdavel.Acad.Ui.ContextMenus.SelectedObjects(doc, tr);
                    tr.Commit();
                }
                if (ids.Length == 0)
                {
                    PromptSelectionResult pr = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = StringTable.LookupString16458() });
                    if (pr.Status != PromptStatus.OK) return;
                    ids = pr.Value.GetObjectIds();
                }

                string done;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The chosen ids and the loaded settings go to Commands.EraseRouteObjects in
                    // one transaction, and its returned text is reported after the commit.
                    done = Commands.EraseRouteObjects(db, tr, settings, ids);
                    tr.Commit();
                }
                Commands.Report(done);
            }

            internal string GetHandle(ObjectId id)
            {
                // Handle.ToString gives the object's handle as hexadecimal text. The handle
                // helpers that follow all return that same value.
                return id.Handle.ToString();
            }

            internal string FormatHandle(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal string HandleToText(ObjectId id)
            {
                return id.Handle.ToString();
            }

            /// <summary>Применяет угол вида чертежа к выбранным (или, после подтверждения, ко всем) подписям.</summary>
            internal void UpdateAngleLabel()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                ProjectSettings settings = ProjectSettings.Load(db);

                ObjectId[] ids;
                using (Transaction tr = db.TransactionManager.StartTransaction()) { ids = Ixdavel.Acad.Ui.ContextMenus.SelectedObjects(doc, tr); tr.Commit(); }
                // The view angle is in radians. Zero selects the no-offset text, and any other
                // value is converted to degrees for display, so π/6 is shown as 30 in AngleFormat.
                double offsetRad = global::AcadTools.DrawingMath.GetViewAngle(db);
                string offsetLabel = offsetRad == 0d
                    ? StringTable.LookupString16460()
                    : StringTable.LookupString16459() + App.Num(offsetRad * 180d / Math.PI, StringTable.AngleFormat()) + StringTable.DegreeSuffix();
                // With nothing preselected, every label is affected, so the user must confirm
                // first. In console mode the confirmation is skipped and the command proceeds.
                if (ids.Length == 0 && !App.IsConsole && !Commands.Confirm(StringTable.LookupString16461() + offsetLabel + StringTable.LookupString16462())) return;
                string done;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // A null id array tells RotateLabels to act on all labels rather than a
                    // selection.
                    done = Commands.RotateLabels(db, tr, settings, ids.Length == 0 ? null : ids, offsetRad);
                    tr.Commit();
                }
                // A placeholder in the returned report is replaced with the offset description
                // built above.
                Commands.Report(done.Replace(StringTable.LookupString16463(), offsetLabel));
            }

            internal string ToHandleText(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal void ExportSelectedLabels()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                ObjectId[] ids;
                bool all;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ids = Ixdavel.Acad.Ui.ContextMenus.SelectedObjects(doc, tr);
                    tr.Commit();
                }
                all = false;
                if (ids.Length == 0)
                {
                    // Prompt outcomes: OK uses the picked objects. Error or None (for example,
                    // Enter with nothing picked) asks to confirm acting on all labels. Any other
                    // status, such as cancel, ends the command.
                    PromptSelectionResult psr = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = StringTable.LookupString16464() });
                    if (psr.Status == PromptStatus.OK)
                    {
                        ids = psr.Value.GetObjectIds();
                    }
                    else if (psr.Status == PromptStatus.Error || psr.Status == PromptStatus.None)
                    {
                        if (!Commands.Confirm(StringTable.LookupString16465())) return;
                        all = true;
                    }
                    else
                    {
                        return;
                    }
                }

                string done;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // When all is true, ids is empty and EraseLabelData is told to act on every
                    // label.
                    done = Commands.EraseLabelData(db, tr, ids, all);
                    tr.Commit();
                }
                Commands.Report(done);
            }

            internal bool IsNotErased(ObjectId id)
            {
                return !id.IsErased;
            }

            internal string HandleKey(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal string DescribeChar(char c)
            {
                // Builds a bracketed description of a character: a prefix, the character's numeric
                // code formatted with a lookup format string, a space, then the character itself.
                return string.Concat(
                    StringTable.LookupString16373(),
                    ((int)c).ToString(StringTable.LookupString16374()),
                    StringTable.SpaceSeparator(),
                    c.ToString(),
                    StringTable.ClosingBracket());
            }

            /// <summary>Пишет в журнал положение подписей щитов и связанных с ними блоков.</summary>
            internal void ExportAllLabels()
            {
                Commands.ExportContext3 context = new Commands.ExportContext3();
                context.Database = Commands.Doc.Database;
                // The user variable holds "title:mode" text. A missing or non-string value falls
                // back to a default string.
                string variable = Application.GetSystemVariable(StringTable.UserVariableName()) as string ?? StringTable.GetString30();
                // The title is the text before the first colon and the mode is everything after
                // it, so "A:b:c" gives title "A" and mode "b:c". Without a colon the mode is the
                // default string.
                string title = variable.Split(':')[0];
                string mode = variable.Contains(':') ? variable.Substring(variable.IndexOf(':') + 1) : StringTable.GetString30();

                if (mode.StartsWith(StringTable.LookupString16466(), StringComparison.Ordinal))
                {
                    using (Transaction tr = context.Database.TransactionManager.StartTransaction())
                    {
                        // The text from index 5 of the mode is parsed as degrees using invariant
                        // culture and converted to radians, so a trailing "90" gives π/2.
                        // Non-numeric text throws a FormatException before any board is changed.
                        double angle = double.Parse(mode.Substring(5), CultureInfo.InvariantCulture) * Math.PI / 180d;
                        foreach (VruRecord record in DistributionBoard.All(context.Database, tr))
                        {
                            // Each distribution board's block reference is opened for write and
                            // passed with the same angle. The changes are kept only through the
                            // Commit below.
                            SymbolGrips.Stock((BlockReference)tr.GetObject(record.Id, OpenMode.ForWrite), angle);
                        }
                        tr.Commit();
                    }
                }
                // Unless the mode equals one specific lookup value, the whole database is
                // synchronised with a filter that accepts every name and progress and warning
                // callbacks that do nothing.
                if (mode != StringTable.LookupString16467())
                {
                    LiveSync.SyncDatabase(
                        context.Database,
                        NameFilter ?? (NameFilter = Instance.AcceptAll2),
                        OnProgress ?? (OnProgress = Instance.OnProgressReported),
                        OnWarning ?? (OnWarning = Instance.OnWarningReported),
                        null);
                }

                StringBuilder log = new StringBuilder();
                // The transaction is stored on the context so the context's formatting methods,
                // passed into Select below, can read objects through it.
                context.Transaction = context.Database.TransactionManager.StartTransaction();
                try
                {
                    // Boards are keyed by object id so each label's owner link can be checked and
                    // its record found in one lookup.
                    Dictionary<ObjectId, VruRecord> boards = DistributionBoard.All(context.Database, context.Transaction)
                        .ToDictionary(RecordId ?? (RecordId = Instance.GetRecordId));
                    // The header line holds the title, the board count and every board formatted
                    // by the context, joined by the item separator.
                    log.AppendLine(string.Concat(
                        title,
                        StringTable.LookupString16468(),
                        boards.Count.ToString(),
                        StringTable.CountSuffix(),
                        string.Join(StringTable.ItemSeparator(), boards.Values.Select(context.FormatVruLabel))));

                    foreach (ObjectId id in (BlockTableRecord)context.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.Database), OpenMode.ForRead))
                    {
                        // A fresh LabelContext is created for each model-space entry, so the owner
                        // checked by IsOwnedPolyline always belongs to the current label.
                        Commands.LabelContext labelContext = new Commands.LabelContext();
                        labelContext.Formatter = context;
                        // Comparing the DXF class name filters out non-insert entities without
                        // opening them.
                        if (id.ObjectClass.DxfName != StringTable.InsertDxfName()) continue;
                        BlockReference label = context.Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (label == null) continue;
                        Dictionary<string, string> data = NzStore.Read(context.Transaction, label);
                        // Only block references whose NzStore data marks them as labels pass. When
                        // there is no data, the null-conditional makes the comparison fail and the
                        // entry is skipped.
                        if (data?.GetValueOrDefault(StringTable.KindKey()) != StringTable.LabelKindValue()) continue;
                        labelContext.owner = NzStore.ReadLink(context.Transaction, label);
                        // Labels with no owner link, or linked to an object that is not a known
                        // board, are skipped.
                        if (labelContext.owner.IsNull || !boards.ContainsKey(labelContext.owner)) continue;

                        BlockReference board = (BlockReference)context.Transaction.GetObject(labelContext.owner, OpenMode.ForRead);
                        Point3d? tip = Labels.GetTipPoint(label);
                        (double, double)? polar = Labels.GetTipPolar(label);
                        string boardExtents;
                        // If the board has no computable extents, a fixed text replaces the range
                        // in the log line.
                        try
                        {
                            Extents3d extents = board.GeometricExtents;
                            boardExtents = string.Concat(StringTable.LookupString16469(), Commands.FormatPoint2(extents.MinPoint), StringTable.RangeSeparator(), Commands.FormatPoint2(extents.MaxPoint));
                        }
                        catch
                        {
                            boardExtents = StringTable.LookupString16470();
                        }
                        BlockTableRecord blockRecord = (BlockTableRecord)context.Transaction.GetObject(board.BlockTableRecord, OpenMode.ForRead);

                        string tipText = tip.HasValue ? Commands.FormatPoint2(tip.Value) : StringTable.MissingValue();
                        // The tip distance is measured in plan (XY only) from the tip to the
                        // board's insertion point. A tip at (3, 4) with the board at (0, 0) gives
                        // 5.
                        string tipDistance = tip.HasValue
                            ? new Point2d(tip.Value.X, tip.Value.Y).GetDistanceTo(new Point2d(board.Position.X, board.Position.Y)).ToString(StringTable.DistanceFormat())
                            : StringTable.MissingValue();
                        double? polarLength = polar?.Item1;
                        // A missing polar value leaves the length null, which string.Concat writes
                        // as empty, and the angle NaN, which is formatted as NaN text.
                        double polarAngle = polar.HasValue ? polar.Value.Item2 * 180d / Math.PI : double.NaN;

                        string line = string.Concat(new[]
                        {
                            title,
                            StringTable.LookupString16471(),
                            board.Handle.ToString(),
                            StringTable.SpaceSeparator(),
                            DistributionBoard.Caption(boards[labelContext.owner]),
                            StringTable.LookupString16472(),
                            blockRecord.Name,
                            StringTable.LookupString16473(),
                            Commands.FormatPoint2(board.Position),
                            StringTable.LookupString16474(),
                            Commands.ToDegrees(board.Rotation).ToString(StringTable.AngleFormat()),
                            StringTable.ExtentsFieldLabel(),
                            boardExtents,
                            StringTable.FieldCloser(),
                            StringTable.LabelSectionHeader(),
                            label.Handle.ToString(),
                            StringTable.GetString53(),
                            Commands.FormatPoint2(label.Position),
                            StringTable.LookupString16474(),
                            Commands.ToDegrees(label.Rotation).ToString(StringTable.AngleFormat()),
                            StringTable.LookupString16475(),
                            (Labels.IsFlippedFlagSet(label) ? 1 : 0).ToString(),
                            StringTable.LookupString16476(),
                            label.ScaleFactors.X.ToString(StringTable.DistanceFormat()),
                            StringTable.FieldCloser(),
                            StringTable.TipFieldLabel(),
                            tipText,
                            StringTable.LookupString16477(),
                            tipDistance,
                            StringTable.LookupString16478(),
                            polarLength?.ToString(StringTable.DistanceFormat()),
                            StringTable.AngleFieldLabel(),
                            polarAngle.ToString(StringTable.AngleFormat()),
                            StringTable.LookupString16479(),
                            StringTable.LookupString16480(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey1()),
                            StringTable.GetString149(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey2()),
                            StringTable.LookupString16481(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey3()),
                            StringTable.GetString149(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey4()),
                            StringTable.LookupString16482(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey5()),
                            StringTable.FieldCloser(),
                        });

                        // For every label, all cable lines are enumerated again and filtered to
                        // those owned by this label's board, so the work grows with labels times
                        // lines.
                        IEnumerable<string> lineNames = Ixdavel.Acad.CableLayout.AllLines(context.Database, context.Transaction)
                            .Where(labelContext.IsOwnedPolyline)
                            .Select(context.NameFormatter ?? (context.NameFormatter = context.FormatLineLabel));
                        log.AppendLine(string.Concat(line, StringTable.LookupString16483(), string.Join(StringTable.GetString223(), lineNames)));
                    }
                    context.Transaction.Commit();
                }
                finally
                {
                    context.Transaction?.Dispose();
                }

                // The log goes to the folder named by an environment variable, or to the system
                // temp folder when it is unset or empty. Text is appended to the same file name on
                // each run.
                string folder = Environment.GetEnvironmentVariable(StringTable.LogFolderVariable());
                File.AppendAllText(
                    Path.Combine(!string.IsNullOrEmpty(folder) ? folder : Path.GetTempPath(), StringTable.LookupString16484()),
                    log.ToString(),
                    new UTF8Encoding(true));
            }

            /// <summary>
            /// Name filter for LiveSync that accepts every name.
            /// </summary>
            internal bool AcceptAll2(string text)
            {
                return true;
            }

            /// <summary>
            /// Progress callback for LiveSync that ignores its messages.
            /// </summary>
            internal void OnProgressReported(string text)
            {
            }

            /// <summary>
            /// Warning callback for LiveSync that ignores its messages.
            /// </summary>
            internal void OnWarningReported(string text)
            {
            }

            /// <summary>
            /// Key selector that maps a board record to its block reference id.
            /// </summary>
            internal ObjectId GetRecordId(VruRecord record)
            {
                return record.Id;
            }
        }
    }
}
