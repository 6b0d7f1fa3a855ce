/*
 * Registers AutoCAD commands for a calculation window and for restoring annotation on linked
 * drawing objects. NZ_TT shows a modal CtCalcWindow in a loop. The window can export its report to
 * an xlsx file. On a draw request, the report's tables are inserted at a picked point and the
 * window reopens with its captured state. EraseRouteObjects sorts the given objects by their
 * stored kind into three id sets, unhides matching symbols, erases linked annotation entities in
 * model space, redraws route span dimensions and returns a summary text. Smaller helpers build a
 * fixed row list, dump lines to a file and format padded bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.Export;
using Obvovio.Core.Licensing;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Builds a fixed layout of 117 rows: 12 header rows, 9 filler rows, 5 and 6 marker and column
    /// rows, then 11 more filler rows. After these come the 37 values in invariant form and the
    /// same 37 values again through FormatAngle, in the same order.
    /// </summary>
    private static string[] BuildReportRows()
    {
        // Indices 0 to 36 give 37 values, and the count row below is taken from values.Length, so
        // it stays in step if the range changes.
        double[] values = Enumerable.Range(0, 37).Select<int, double>(ScaleByFive).ToArray();
        var rows = new List<string>
        {
            StringTable.RowsTitle(), StringTable.GetString13(), StringTable.GetString13(), StringTable.GetString13(),
            StringTable.GetString342(), values.Length.ToString(CultureInfo.InvariantCulture), StringTable.GetString342(),
            StringTable.GetString30(), StringTable.RowsCaptionA(), StringTable.RowsCaptionB(),
            StringTable.GetString30(), StringTable.GetString30(),
        };
        for (int i = 0; i < 9; i++)
            rows.Add(StringTable.GetString342());
        rows.AddRange(new[] { StringTable.RowsMarker(), StringTable.RowsMarker(), StringTable.GetString13(), StringTable.GetString342(), StringTable.GetString13() });
        rows.AddRange(new[] { StringTable.GetString13(), StringTable.RowsColumnA(), StringTable.RowsColumnB(), StringTable.RowsColumnC(), StringTable.RowsColumnD(), StringTable.RowsMarker() });
        for (int i = 0; i < 10; i++)
            rows.Add(StringTable.GetString342());
        rows.Add(StringTable.GetString342());
        rows.AddRange(values.Select<double, string>(FormatInvariant));
        rows.AddRange(values.Select<double, string>(FormatAngle));
        return rows.ToArray();
    }

    /// <summary>Окно расчёта: параметры, выгрузка в Excel и вставка таблиц в чертёж.</summary>
    [CommandMethod("NZ_TT")]
    public void CtCalcCommand() => ErrorLog.Run(StringTable.CtCalcTitle(), RunCalcWindow);

    /// <summary>
    /// Each pass shows the window once. Closing it without a draw request ends the command; a draw
    /// request inserts tables and then reopens the window.
    /// </summary>
    private void RunCalcWindow()
    {
        // With no interactive UI the modal window cannot be shown, so the command does nothing.
        if (App.IsConsole)
            return;
        // Null on the first pass; later it holds the previous window's captured inputs, so the
        // reopened window starts where the user left off.
        Dictionary<string, string> state = null;
        while (true)
        {
            CtCalcWindow window;
            try
            {
                window = new CtCalcWindow(state);
                // The lambda captures this window so the export's message boxes are owned by it.
                window.ExcelRequested = report => ExportReportToXlsx(window, report);
                Modal.Show(window);
            }
            catch (System.Exception ex)
            {
                // A failure while building or showing the window is logged and reported, then the
                // loop ends rather than retrying.
                ErrorLog.Note(ex, StringTable.CtCalcErrorWhere(), StringTable.CtCalcErrorWhat());
                Report(StringTable.CtCalcErrorPrefix() + ex.Message);
                break;
            }
            if (!window.DrawRequested)
                return;
            // State is captured before insertion, so the next window keeps the inputs even if
            // insertion stops early.
            state = window.Capture();
            InsertReportTables(window.Report());
        }
    }

    /// <summary>
    /// Stops silently if project settings are incomplete or the user cancels the pick; otherwise
    /// all tables go into the drawing in one transaction.
    /// </summary>
    private void InsertReportTables(CtCalcReport report)
    {
        Document doc = Doc;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings))
            return;
        List<DocTable> tables = CtCalcDocs.Tables(report);
        // The placement preview is built from tables[0] only, so at least one table is expected.
        Point3d? picked = PlaceJig.Pick(doc.Editor, StringTable.PlaceTablesPrompt(), BuildPlacementJig(tables[0], settings), null);
        if (!picked.HasValue)
            return;
        Point3d at = picked.Value;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Tables that existed before insertion are recorded so ToView can tell the new ones
            // apart.
            HashSet<ObjectId> before = Tables.Snapshot(db, tr);
            Point3d origin = at;
            foreach (DocTable table in tables)
            {
                Tables.InsertDoc(db, tr, table, at, settings, out double height, null, 0);
                // Stacks tables downward with a 10 paper-mm gap converted to drawing units; e.g.
                // height 500 and UnitsPerPaperMm 100 move the next table down by 1500.
                at += new Vector3d(0d, -(height + 10d * settings.UnitsPerPaperMm), 0d);
            }
            // The first pick point is passed as the origin, not the position after the last table.
            Tables.ToView(db, tr, before, origin, null);
            tr.Commit();
        }
        App.Message(StringTable.TablesPlacedMessage());
    }

    /// <summary>
    /// Suggests a file name from the current document, writes one sheet and offers to open the
    /// result.
    /// </summary>
    private static void ExportReportToXlsx(Window owner, CtCalcReport report)
    {
        string folder = null;
        string name = StringTable.GetString30();
        // If the document name cannot be read, folder stays null and name keeps its default.
        try
        {
            Document doc = Doc;
            name = Path.GetFileNameWithoutExtension(doc.Name);
            folder = Path.GetDirectoryName(doc.Name);
        }
        catch
        {
        }
        // A non-empty document name is followed by the separator and the suffix; otherwise
        // GetString30 takes its place.
        string path = PromptSavePath((name.Length > 0 ? name + StringTable.FileNameSeparator() : StringTable.GetString30()) + StringTable.CtCalcFileSuffix(), folder);
        // A null path ends the export without writing anything.
        if (path == null)
            return;
        try
        {
            var book = new XlsxBook
            {
                Title = StringTable.CtCalcBookTitle(),
                HeaderLeft = name,
                Program = StringTable.ProgramNamePrefix() + LicenseManager.VersionText,
            };
            XlsxWriter.Write(path, new XlsxSheet[] { CtCalcDocs.Sheet(report) }, book);
            if (MessageBox.Show(owner, StringTable.ExportSavedPrefix() + path + StringTable.ExportOpenQuestion(), StringTable.ExportCaption(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (IOException ex)
        {
            // Only IOException is turned into a warning; other exceptions propagate to the caller.
            MessageBox.Show(owner, StringTable.ExportFailedPrefix() + ex.Message + StringTable.ExportFailedSuffix(), StringTable.ExportCaption(),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Writes the lines, UTF-8 with a byte-order mark, to a fixed file name in the folder named by
    /// an environment variable, or the temp folder when that is unset or empty; an existing file is
    /// overwritten.
    /// </summary>
    private static void MergeConnectedLines(IEnumerable<string> lines)
    {
        string folder = Environment.GetEnvironmentVariable(StringTable.DumpFolderVariable());
        File.WriteAllLines(Path.Combine(!string.IsNullOrEmpty(folder) ? folder : Path.GetTempPath(), StringTable.DumpFileName()),
            lines, new UTF8Encoding(true));
    }

    /// <summary>
    /// Grows the bounds by margin on every side; min (0,0), max (10,5), margin 2 give (-2,-2) and
    /// (12,7).
    /// </summary>
    private static string FormatBoundsLabel(string label, Extents3d bounds, double margin) =>
        string.Format(CultureInfo.InvariantCulture, StringTable.BoundsFormat(), label,
            bounds.MinPoint.X - margin, bounds.MinPoint.Y - margin, bounds.MaxPoint.X + margin, bounds.MaxPoint.Y + margin);

    [CommandMethod("NZ_DEMO_EV")]
    public void DemoEv() => ErrorLog.Run(StringTable.DemoEvTitle(), BuildSampleNetwork);

    [CommandMethod("NZ_DEMO_EN")]
    public void DemoEn() => ErrorLog.Run(StringTable.DemoEnTitle(), DelegateCache.Instance.InsertSummaryTables);

    /// <summary>
    /// UsePickSet lets the command act on objects selected before it starts.
    /// </summary>
    [CommandMethod("NZ_VERNUT_OFORMLENIE", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void RestoreDesignCommand() => ErrorLog.Run(StringTable.RestoreDesignTitle(), DelegateCache.Instance.SelectAndInsertTables);

    /// <summary>
    /// Works in two phases: it first resolves every given object to primary, route or secondary
    /// ids, either the object itself or its stored link, and then edits the drawing.
    /// </summary>
    internal static string EraseRouteObjects(Database db, Transaction tr, ProjectSettings settings, IEnumerable<ObjectId> ids)
    {
        var primaryIds = new HashSet<ObjectId>();
        var routeIds = new HashSet<ObjectId>();
        var secondaryIds = new HashSet<ObjectId>();
        foreach (ObjectId id in ids)
        {
            if (id.IsErased)
                continue;
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            Dictionary<string, string> store = NzStore.Read(tr, obj);
            // A missing store or kind key falls back to GetString30, so the comparisons below
            // never see null.
            string kind = (store != null ? store.GetValueOrDefault(StringTable.KindKey()) : null) ?? StringTable.GetString30();
            ObjectId link = store != null ? NzStore.ReadLink(tr, obj) : ObjectId.Null;

            if (kind == StringTable.PrimaryKind())
                primaryIds.Add(id);
            else if (kind == StringTable.Text1033())
                routeIds.Add(id);
            else if (kind == StringTable.SecondaryKind())
                secondaryIds.Add(id);
            else if (kind == StringTable.GetString67() && store.GetValueOrDefault(StringTable.TargetKey()) == StringTable.Text1033())
            {
                if (!link.IsNull)
                    routeIds.Add(link);
            }
            else if (kind == StringTable.GetString67() || kind == StringTable.PrimaryLinkKindA() || kind == StringTable.PrimaryLinkKindB()
                     || kind == StringTable.PrimaryLinkKindC() || kind == StringTable.PrimaryLinkKindD())
            {
                if (!link.IsNull)
                    primaryIds.Add(link);
            }
            else if (kind == StringTable.SecondaryLinkKindA() || kind == StringTable.Text860())
            {
                if (!link.IsNull)
                    secondaryIds.Add(link);
            }
            else if (kind == StringTable.RouteLinkKind() || kind == StringTable.RouteHandleKind())
            {
                // RouteHandleKind stores the route as handle text under the Text1033 key, so it is
                // resolved from the handle rather than from the link.
                ObjectId routeId = kind == StringTable.RouteHandleKind()
                    ? CableLayout.HandleToId(db, store.GetValueOrDefault(StringTable.Text1033()) ?? StringTable.GetString30())
                    : link;
                if (!routeId.IsNull)
                    routeIds.Add(routeId);
            }
        }
        // Returns before any change when nothing resolved.
        if (primaryIds.Count + routeIds.Count + secondaryIds.Count == 0)
            return StringTable.NothingToRestore();

        HashSet<string> primaryKeys = primaryIds.Select<ObjectId, string>(DelegateCache.Instance.GetHandle).ToHashSet();
        HashSet<string> routeKeys = routeIds.Select<ObjectId, string>(DelegateCache.Instance.FormatHandle).ToHashSet();
        HashSet<string> secondaryKeys = secondaryIds.Select<ObjectId, string>(DelegateCache.Instance.HandleToText).ToHashSet();
        // Each set is turned into keys by its own delegate, and a symbol is unhidden if its key is
        // in any of the three sets.
        int unhidden = SymbolEdits.Unhide(db, tr, key => primaryKeys.Contains(key) || routeKeys.Contains(key) || secondaryKeys.Contains(key));

        using (SymbolEdits.Program())
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in modelSpace)
            {
                if (id.IsErased)
                    continue;
                string dxfName = id.ObjectClass.DxfName;
                // Only entities of the two listed DXF classes that carry an extension dictionary
                // and a store are considered.
                if (dxfName != StringTable.DxfNameA() && dxfName != StringTable.DxfNameB())
                    continue;
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                if (obj.ExtensionDictionary.IsNull)
                    continue;
                Dictionary<string, string> store = NzStore.Read(tr, obj);
                if (store == null)
                    continue;
                string kind = store.GetValueOrDefault(StringTable.KindKey()) ?? StringTable.GetString30();
                ObjectId link = NzStore.ReadLink(tr, obj);
                bool erase;
                // A GetString67 annotation is erased only when it does not target Text1033 and
                // links to a primary id; route-targeted ones are kept.
                if (kind == StringTable.GetString67())
                    erase = store.GetValueOrDefault(StringTable.TargetKey()) != StringTable.Text1033() && primaryIds.Contains(link);
                else if (kind == StringTable.PrimaryLinkKindC() || kind == StringTable.PrimaryLinkKindD()
                         || kind == StringTable.PrimaryLinkKindB() || kind == StringTable.PrimaryLinkKindA())
                    erase = primaryIds.Contains(link);
                else if (kind == StringTable.SecondaryLinkKindA())
                    erase = secondaryIds.Contains(link);
                else
                    erase = false;
                if (erase)
                {
                    // The object was opened for read, so it must be upgraded before Erase.
                    obj.UpgradeOpen();
                    obj.Erase();
                }
            }

            // Each resolved route that is still a Polyline gets its look reset; other object types
            // are skipped.
            foreach (ObjectId routeId in routeIds)
            {
                if (routeId.IsErased)
                    continue;
                if (!(tr.GetObject(routeId, OpenMode.ForRead) is Polyline route))
                    continue;
                Dictionary<string, string> store = NzStore.Read(tr, route);
                Drawing.ResetRouteLook(db, tr, routeId, settings);
                string spanText = store?.GetValueOrDefault(StringTable.SpanLengthKey());
                // Span dimensions are rebuilt only when the stored span length parses; old marks
                // are erased first so they are not doubled.
                if (double.TryParse(spanText, NumberStyles.Float, CultureInfo.InvariantCulture, out double span))
                {
                    foreach (ObjectId markId in Drawing.SpanMarks(tr, route.OwnerId, route.Handle.ToString()))
                        tr.GetObject(markId, OpenMode.ForWrite).Erase();
                    Drawing.DrawSpanDimensions(db, tr, routeId, settings, span);
                }
            }
        }

        // Only non-zero counts appear; e.g. 2 primary and 1 secondary give two joined parts. The
        // unhidden count is added only when above zero.
        var parts = new List<string>();
        if (primaryIds.Count > 0)
            parts.Add($"{StringTable.PrimaryCountLabel()}{primaryIds.Count}");
        if (routeIds.Count > 0)
            parts.Add($"{StringTable.RouteCountLabel()}{routeIds.Count}");
        if (secondaryIds.Count > 0)
            parts.Add($"{StringTable.SecondaryCountLabel()}{secondaryIds.Count}");
        return StringTable.RestoredPrefix()
               + string.Join(StringTable.GetString223(), parts)
               + StringTable.RestoredMiddle()
               + (unhidden > 0 ? $"{StringTable.UnhiddenLabel()}{unhidden}" : StringTable.GetString30())
               + StringTable.RestoredSuffix();
    }

    [CommandMethod("NZ_PODPISI_PO_VIDU", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void AlignToViewCommand() => ErrorLog.Run(StringTable.AlignToViewTitle(), DelegateCache.Instance.UpdateAngleLabel);
}
