/*
 * Builds the Excel workbook from the drawing's calculations, routes, poles, cable lines and
 * specification data, and writes it through the NZ_EXCEL command. It also provides a single-pole
 * bill-of-materials command, a label-library command and the settings checks these commands share.
 * BuildSheets runs inside one transaction and adds each sheet through a local helper that also
 * records a description under the sheet's name. The summary sheet is built last from those
 * collected sheets and descriptions, then inserted in front of them. ExportWorkbook checks the
 * settings first, then asks for a path, builds the sheets, writes the file and offers to open it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
using Ixdavel.Core.Export;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    // ========== Common: compose the sheet set ==========

    internal static List<XlsxSheet> BuildSheets(Database db, Transaction tr, ProjectSettings settings)
    {
        ProjectSettings s = settings;
        List<XlsxSheet> sheets = new();
        // Maps each sheet name to its description for the summary's sheet list, with ordinal
        // comparison. A repeated name overwrites its description, but the sheet list keeps both
        // entries.
        Dictionary<string, string> about = new(StringComparer.Ordinal);

        // Calculation for the whole drawing (every line with a route).
        List<CalcResult> res = NetCalc.CalculateAll(db, tr, s);
        (string, DocTable, string)? cap = null;
        if (res.Count > 0)
        {
            // The summary and per-line calculation sheets exist only when the drawing-wide
            // calculation returned at least one result.
            AddSheet(StringTable.zN(), Documents.Summary(res), StringTable.zn(), StringTable.zO(), false);
            foreach ((string name, DocTable t, string ab) in Documents.CalcSheets(res, s))
            {
                // The calculation sheet with this name is held back in cap rather than added here,
                // so that it lands after the specification sheets.
                if (name == StringTable.zo()) { cap = (name, t, ab); continue; }
                // Only the sheet named by StringTable.xu() is added with the independent flag set.
                AddSheet(name, t, ab, StringTable.zO(), name == StringTable.xu());
            }
        }

        List<PoleRecord> poles = Drawing.ReadPoles(db, tr);
        // Poles alone are enough to count as having routes here, so the wire and pole sheets can
        // appear without any route.
        bool hasRoutes = poles.Count > 0 || Drawing.AllRoutes(db, tr).Count > 0;
        bool hasLines = CableLayout.AllLines(db, tr).Count > 0;

        if (hasRoutes)
        {
            AddSheet(StringTable.zP(), Documents.Wires(db, tr, s), StringTable.zp(), StringTable.zQ());
            AddSheet(StringTable.zq(), Documents.PolesByLine(db, tr, s), StringTable.zR(), StringTable.zQ());
            // The remarks protocol needs actual routes, unlike the two sheets above, which poles
            // alone can trigger.
            if (Drawing.AllRoutes(db, tr).Count > 0)
            {
                List<Remark>? remarks = Protocol.Collect(db, tr, s, out int total);
                // The property pattern skips both a null and an empty remark list.
                if (remarks is { Count: > 0 })
                    AddSheet(StringTable.zr(), Protocol.Table(remarks, total, StringTable.uY()), StringTable.zS(), StringTable.zQ(), independent: true);
            }
        }

        // List of poles with their states: only when there are poles and the ice load is set.
        if (poles.Count > 0 && s.Ice != null)
        {
            // Pole statuses keyed by object id, used to keep poles out of the list below.
            IDictionary<ObjectId, string> newStates = States.PoleStatuses(db, tr, s);
            // Only poles with no status entry, or an empty one, are listed. For example, with
            // three poles where one has a non-empty status, the list is built from two entries.
            // s.Ice is non-null here because of the guard above.
            List<PoleListRow> list = SpecBuilder.PoleList(poles.Where(p => !newStates.TryGetValue(p.Id, out string? state) || string.IsNullOrEmpty(state)).Select(p => p.ToEntry(s.Ice)), App.Reference);
            AddSheet(StringTable.ZR(), new DocTable
            {
                Title = StringTable.Zs(),
                Head = [StringTable.uR(), StringTable.Text735(), StringTable.Text950(), StringTable.Zt(), StringTable.zs()],
                Widths = [30.0, 85.0, 60.0, 60.0, CoaxialDupM],
                Left = [1, 2, 3],
                Rows = list.Select(DelegateCache.Instance.PoleListCells).ToList(),
            }, StringTable.zT(), StringTable.zQ());
        }

        // The sag table is computed only when routes or poles exist, and it is added only when it
        // has rows.
        DocTable? sag = hasRoutes ? Documents.Sag(db, tr, s) : null;
        if (sag != null && sag.Rows is { Count: > 0 })
            AddSheet(StringTable.zt(), sag, StringTable.zU(), StringTable.zQ());

        if (hasLines)
            AddSheet(StringTable.zu(), CableLayout.Journal(db, tr, s), StringTable.zV(), StringTable.zQ());

        if (PoleLayout.AllLines(db, tr).Count > 0)
            AddSheet(StringTable.zv(), BuildCableTable(db, tr, s), StringTable.zW(), StringTable.zQ());

        // The trench sheet appears for cable lines, or for trenches found without any cable line.
        if (hasLines || CableLayout.AllTrenches(db, tr, s).Count > 0)
            AddSheet(StringTable.zw(), CableLayout.Trenches(db, tr, s), StringTable.zX(), StringTable.zQ());
        // The pipe, crossing and works tables are each added only when non-null with at least one
        // row.
        DocTable? U = CableLayout.Pipes(db, tr, s);
        if (U != null && U.Rows is { Count: > 0 })
            AddSheet(StringTable.zx(), U, StringTable.zY(), StringTable.zQ());
        DocTable? L = CrossingMarks.Table(db, tr, s);
        if (L != null && L.Rows is { Count: > 0 })
            AddSheet(StringTable.zy(), L, StringTable.zZ(), StringTable.zQ());

        DocTable? W = CrossingMarks.WorksAll(db, tr, s);
        if (W != null && W.Rows is { Count: > 0 })
            AddSheet(StringTable.zz(), W, StringTable.aAA(), StringTable.zQ());

        // Specification without poles in the drawing: grounding and extra entries only.
        string[] specHead = [StringTable.aAa(), StringTable.Text735(), StringTable.Text740(), StringTable.aAB(), StringTable.ZU(), StringTable.aAb(), StringTable.Text736()];
        // This specification applies only when the drawing has no poles, so it never coexists with
        // the same-named sheet in the pole branch below. It holds up to two entries.
        List<PoleEntry> specEntries = [];
        if (poles.Count == 0 && CableLayout.SpecEntry(db, tr, s, null, null, true) is { } body) specEntries.Add(body);
        if (poles.Count == 0 && GetPoleSpec(db, tr, s) is { } hang) specEntries.Add(hang);
        if (specEntries.Count > 0)
        {
            // n0 receives the notes produced with the bill, and they become the table's Notes.
            List<BomRow> b = SpecBuilder.Bom(specEntries, App.Reference, out var n0);
            // Called before the table rows are built, so any rows it appends to b end up in the
            // table.
            AppendBomRows(db, tr, b);
            DocTable specTable = new()
            {
                Title = StringTable.Zl(), Head = specHead, Widths = [CoaxialDupM, 130.0, 60.0, CoaxialDupM, CoaxialDupM, 25.0, 40.0],
                Left = [1, 2, 6],
                Notes = n0,
            };
            // Rows are set after construction because BuildBomTable needs the new table's Bold
            // collection.
            specTable.Rows = BuildBomTable(b, specTable.Bold);
            AddSheet(StringTable.Zk(), Documents.WithTotalMass(specTable), StringTable.aAC(), StringTable.aAc());
        }

        // Specification with poles: two variants, one per purpose flag.
        if (poles.Count > 0 && s.Ice != null)
        {
            // Entries for every pole, plus the same two optional extra entries used in the no-pole
            // branch.
            List<PoleEntry> extra = Documents.Entries(db, tr, poles, s);
            if (CableLayout.SpecEntry(db, tr, s, null, null, true) is { } ent) extra.Add(ent);
            if (GetPoleSpec(db, tr, s) is { } tent) extra.Add(tent);
            // Produces two sheets with opposite copy flags. The first is always named
            // StringTable.Zk() and copies SpecByPurpose. With SpecByPurpose true, the pair is (Zk,
            // true) then (aAd, false). With it false, the pair is (Zk, false) then (aAD, true).
            foreach ((string head, bool copy) in new[] { (StringTable.Zk(), s.SpecByPurpose), (s.SpecByPurpose ? StringTable.aAd() : StringTable.aAD(), !s.SpecByPurpose) })
            {
                // The first variant comes from the pole-based builder, with null replaced by an
                // empty list. The second comes from SpecBuilder.Bom over the extra entries. Either
                // branch assigns n2.
                List<BomRow> rows = head == StringTable.Zk()
                    ? BuildBomRowsWithNotes(db, tr, poles, s, copy, out var n2, null) ?? []
                    : SpecBuilder.Bom(extra, App.Reference, out n2, copy);
                // Only the second variant gets the appended drawing rows.
                if (head != StringTable.Zk()) AppendBomRows(db, tr, rows);
                DocTable table = new()
                {
                    Title = StringTable.ZM() + poles.Count + StringTable.dd() + (copy ? StringTable.aAe() : StringTable.aAE()), Head = specHead,
                    Widths = [CoaxialDupM, 130.0, 60.0, CoaxialDupM, CoaxialDupM, 25.0, 40.0], Left = [1, 2, 6],
                    Notes = n2,
                };
                table.Rows = BuildBomTable(rows, table.Bold);
                AddSheet(head, Documents.WithTotalMass(table), copy ? StringTable.aAf() : StringTable.aAF(), StringTable.aAc());
            }
        }

        // The held-back calculation sheet goes last, just before the summary is prepended.
        if (cap is { } calc) AddSheet(calc.Item1, calc.Item2, calc.Item3, StringTable.aAG());

        // Summary page goes first.
        if (sheets.Count > 0)
            sheets.Insert(0, BuildCalcSummarySheet(db, s, res, sheets, about, hasRoutes, hasLines));
        return sheets;

        // Every sheet passes through here so that each one has a description for the summary.
        void AddSheet(string name, DocTable table, string description, string footer, bool independent = false)
        {
            sheets.Add(XlSheet(name, table, footer, independent));
            about[name] = description;
        }
    }

    /// <summary>
    /// Lays out the first sheet: a title, project details, a per-line check table when there are
    /// results, and a hyperlinked list of the other sheets with descriptions and row counts. Column
    /// indexes in the merges below refer to the seven widths in w.
    /// </summary>
    private static XlsxSheet BuildCalcSummarySheet(Database db, ProjectSettings s, List<CalcResult> res, List<XlsxSheet> names, Dictionary<string, string> about, bool wire, bool line)
    {
        XlsxStyle cell = Documents.Xl.Cell;
        XlsxStyle left = Documents.Xl.Left, label = Documents.Xl.Label, head = Documents.Xl.Head;
        XlsxSheet sh = new()
        {
            Name = StringTable.aAg(),
        };
        double[] w = [6.0, SchemeHeadW, SchemePoleW, SchemePoleW, 13.0, GeoCorridorM, 34.0];
        sh.ColumnWidths.AddRange(w);
        // The title suffix depends on what the drawing holds: one text for routes and lines, one
        // for routes only, and a third otherwise.
        AddStyledRow(StringTable.aAH() + (wire && line ? StringTable.aAI() : wire ? StringTable.aAh() : StringTable.nR()), Documents.Xl.Title);
        sh.Add();
        AddMergedTextRow(StringTable.aAi(), ProjectCard.ObjectName(db, s));
        // Falls back to StringTable.GetString30() when the database has no file name.
        AddMergedTextRow(StringTable.Em(), Path.GetFileName(db.Filename ?? StringTable.GetString30()));
        AddMergedTextRow(StringTable.aAJ(), DateTime.Now.ToString(StringTable.nZ(), App.Ru));
        AddMergedTextRow(StringTable.aAj(), StringTable.zm() + Obvovio.Core.Licensing.LicenseManager.VersionText);
        // The load-method row appears only when some line counts houses. Two known methods map to
        // their own texts, and any other value shows the fallback string.
        if (res.Any(c => c.Total.Houses > 0))
            AddMergedTextRow(StringTable.aAK(), s.LoadMethod == StringTable.PJ() ? StringTable.xj() : s.LoadMethod == StringTable.xI() ? StringTable.xJ() : StringTable.GetString30());
        if (wire)
            AddMergedTextRow(StringTable.aAk(), (s.Wind ?? StringTable.XD()) + StringTable.aAL() + (s.Ice ?? StringTable.XD()));
        // Voltage loss limit: project default and the one actually checked.
        if (res.Count > 0)
        {
            double std = NetCalc.Reference.VoltageLossLimitPercent;
            // chk is the checked limit for the StringTable.vS() case, or the reference default
            // when that case has none. metal then prefers the StringTable.xx() case and falls back
            // to chk.
            double chk = NetCalc.LossLimit(s, StringTable.vS()).Item1 ?? std;
            (double? over, _) = NetCalc.LossLimit(s, StringTable.xx());
            double metal = over ?? chk;
            // An explicit project limit always wins. Otherwise, with both routes and lines and
            // metal differing from std, both values are shown. For example, with std 5 and metal
            // 4, both appear. Otherwise metal is shown for lines only, and std in all other cases.
            AddMergedTextRow(StringTable.aAl(), s.LossLimitPercent is { } val ? App.Num(val, StringTable.eW()) + StringTable.Text1024() :
                wire && line && Math.Abs(metal - std) > 1e-9
                    ? StringTable.aAM() + App.Num(std, StringTable.eW()) + StringTable.aAm() + App.Num(metal, StringTable.eW()) + StringTable.Text1024()
                    : App.Num(line && !wire ? metal : std, StringTable.eW()) + StringTable.Text1024());
        }
        if (res.Count > 0)
        {
            sh.Add();
            AddStyledRow(StringTable.aAN(), Documents.Xl.Section);
            int pn = sh.AddStyled(head, StringTable.Ss(), null, StringTable.aAn(), StringTable.aAO(), StringTable.aAo(), StringTable.aAP(), StringTable.aAp());
            sh.Merge(pn, 0, 1, head);
            // Running totals for the final row. Idle lines are left out of them.
            int ok = 0, warn = 0, fail = 0;
            foreach (CalcResult r in res)
            {
                List<CheckLine> passed = r.Checks.Where(c => c.Status == CheckStatus.Ok).ToList(), warned = r.Checks.Where(c => c.Status == CheckStatus.Warning).ToList(), failed = r.Checks.Where(c => c.Status == CheckStatus.Error).ToList();
                bool idle = Documents.Idle(r);
                if (!idle) { ok += passed.Count; warn += warned.Count; fail += failed.Count; }
                string verdict = Documents.Verdict(r);
                // Idle lines get placeholder texts in every count column, while active lines get
                // total, passed, warned and failed counts.
                int row = idle ? sh.AddRow(r.LineName, null, StringTable.XD(), StringTable.XD(), StringTable.XD(), StringTable.XD(), verdict)
                              : sh.AddRow(r.LineName, null, passed.Count + warned.Count + failed.Count, passed.Count, warned.Count, failed.Count, verdict);
                sh.Merge(row, 0, 1, left);
                for (int c = 2; c <= 5; c++) sh.Style(row, c, cell);
                string fill = Documents.Xl.StatusFill(verdict);
                sh.Style(row, 6, left.With(f => f.Fill = fill));
                // The row height fits the longer of two texts: the line name across columns 0 and
                // 1, and the verdict in column 6.
                sh.RowHeights[row] = Math.Max(XlsxSheet.HeightFor(r.LineName, w[0] + w[1]),
                                              XlsxSheet.HeightFor(verdict, w[6]));
            }
            // Total row over all lines.
            if (res.Count > 1)
            {
                string verdict = fail > 0 ? StringTable.aAQ() : warn > 0 ? StringTable.aAo() : StringTable.aAO();
                string resFill = Documents.Xl.StatusFill(verdict);
                XlsxStyle resLabel = label.With(f => f.Wrap = false);
                int row = sh.AddRow(StringTable.aAq(), null, ok + warn + fail, ok, warn, fail, verdict);
                sh.Merge(row, 0, 1, label.With(f => f.HAlign = "left"));
                for (int c = 2; c <= 5; c++) sh.Style(row, c, resLabel);
                sh.Style(row, 6, label.With(f => f.Fill = resFill));
            }
        }
        sh.Add();
        AddStyledRow(StringTable.aAR(), Documents.Xl.Section);
        int hn = sh.AddStyled(head, StringTable.aAr(), StringTable.GV(), StringTable.aAS(), null, null, null, StringTable.aAs());
        sh.Merge(hn, 2, 5, head);
        // Sheet rows are numbered from 1. The name cell links to the sheet of the same name, and
        // the last column shows that sheet's row count.
        for (int i = 0; i < names.Count; i++)
        {
            // A sheet without a recorded description shows the fallback string.
            string what = about.TryGetValue(names[i].Name, out string? v) ? v : StringTable.GetString30();
            int row = sh.AddRow(i + 1, names[i].Name, what, null, null, null, names[i].Rows.Count);
            sh.Style(row, 0, cell);
            sh.Style(row, 1, Documents.Xl.Link);
            sh.Merge(row, 2, 5, left);
            sh.Style(row, 6, cell);
            sh.Links[(row, 1)] = names[i].Name;
            // The height is measured against the merged description width of columns 2 through 5.
            sh.RowHeights[row] = XlsxSheet.HeightFor(what, w.Skip(2).Take(4).Sum());
        }
        Documents.Xl.Page(sh, w.Sum(), StringTable.aAG());
        // Set after the page setup so the summary always prints in portrait, whatever Page
        // applied.
        sh.Landscape = false;
        return sh;

        // Writes one text merged across all seven columns.
        void AddStyledRow(string text, XlsxStyle style)
        {
            int row = sh.AddStyled(style, text);
            sh.Merge(row, 0, w.Length - 1, style);
        }

        // The label spans columns 0 and 1, and the value spans the rest. The row height follows
        // the value's wrapped height at that width.
        void AddMergedTextRow(string name, string value)
        {
            int row = sh.AddRow(name, null, value);
            sh.Merge(row, 0, 1, label);
            sh.Merge(row, 2, w.Length - 1, left);
            sh.RowHeights[row] = XlsxSheet.HeightFor(value, w.Skip(2).Sum());
        }
    }

    [CommandMethod("NZ_EXCEL")]
    public void ExportExcel()
    {
        // ErrorLog.Run wraps the export, so exceptions that ExportWorkbook itself does not catch
        // go to it.
        ErrorLog.Run(StringTable.aAT(), ExportWorkbook);
    }

    /// <summary>
    /// The settings are checked before the save dialog, so an incomplete project stops the export
    /// without prompting for a path.
    /// </summary>
    private void ExportWorkbook()
    {
        Document doc = Doc;
        Database database = doc.Database;
        ProjectSettings s = ProjectSettings.Load(database);

        if (!EnsureSettingsReady(database, s)) return;
        // The default file name suffix depends on whether the drawing has routes or poles. That
        // check opens its own short transaction.
        string? file = PromptSavePath(Path.GetFileNameWithoutExtension(doc.Name) + (HasDrawingData(database) ? StringTable.aAU() : StringTable.aAt()), Path.GetDirectoryName(doc.Name));
        if (file is null) return;
        try
        {
            List<XlsxSheet> sheets;
            // All sheets are materialized in memory inside the transaction, so writing the file
            // happens after it has closed.
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                sheets = BuildSheets(database, tr, s);
                tr.Commit();
            }
            XlsxWriter.Write(file, sheets, CreateWorkbook(database, s));
            // The confirmation lists the path, the sheet count and every sheet name. Accepting it
            // opens the file through the shell.
            if (Confirm(StringTable.aAu() + file + StringTable.aAV() + sheets.Count + StringTable.Text710() + string.Join(StringTable.GetString223(), sheets.Select(f => f.Name)) + StringTable.aAv()))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        }
        catch (IOException e)
        {
            Report(StringTable.aAW() + e.Message + StringTable.aAw());
        }
    }

    /// <summary>
    /// Returns the chosen path, or null when the dialog is cancelled.
    /// </summary>
    private static string? PromptSavePath(string name, string? folder)
    {
        SaveFileDialog dialog = new()
        {
            FileName = name,
            Filter = StringTable.aAX(),
            DefaultExt = StringTable.aAx(),
            AddExtension = true,
            OverwritePrompt = true,
        };
        // The initial directory is used only when the drawing's folder is non-empty and exists,
        // such as for a saved drawing.
        if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) dialog.InitialDirectory = folder;
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    // ========== One pole: specification for a sheet ==========

    [CommandMethod("NZ_SPEC_OPORY", CommandFlags.UsePickSet)]
    public void OnePoleSpec()
    {
        ErrorLog.Run(StringTable.aAY(), ExportSinglePoleSpec);
    }

    /// <summary>
    /// Unlike the workbook export, this requires complete settings unconditionally.
    /// </summary>
    private void ExportSinglePoleSpec()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database database = doc.Database;
        ProjectSettings s = ProjectSettings.Load(database);
        if (!CheckSettingsComplete(s)) return;
        // Pole from the current selection, otherwise ask to select.
        PoleRecord? pole = CollectPoles(doc, true).FirstOrDefault();
        if (pole is null)
        {
            PromptEntityResult r = ed.GetEntity(new PromptEntityOptions(StringTable.aAy()));
            if (r.Status != PromptStatus.OK) return;
            using Transaction tr = database.TransactionManager.StartTransaction();
            // ReadPole can yield null for an entity that is not a pole, which the next check
            // reports.
            pole = Drawing.ReadPole(tr, r.ObjectId);
            tr.Commit();
        }
        if (pole is null) { Report(StringTable.Zh()); return; }
        // The pole's mark must exist in the reference supports table before any bill is built.
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out Ixdavel.Core.Reference.SupportInfo? type))
        { Report(StringTable.aAZ() + pole.Mark + StringTable.aAz()); return; }
        // The pole's own bill of materials, built as for the whole specification.
        IReadOnlyList<BomRow> lines = SpecBuilder.Bom(new[] { pole.ToEntry(s.Ice) }, App.Reference, out _);
        // The table is created by the callback and titled with the pole's mark and number.
        PlaceLayoutTable(doc, s, target => Tables.Bom(target, lines.ToList(), pole.Mark + " " + pole.Number), StringTable.GetString30());
    }

    // ========== Label block library ==========

    /// <summary>
    /// Checks that the label block is available; warns once when it is missing.
    /// </summary>
    internal static bool EnsureLabelBlock(Database db)
    {
        // Tries to provide the block first, then checks its availability in a separate open-close
        // transaction.
        Labels.EnsureBlock(db);
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            if (Labels.BlockAvailable(db, tr)) return true;
        // The warning appears only while the flag is unset, so repeated failures stay silent after
        // the first.
        if (!_labelWarned)
        {
            _labelWarned = true;
            App.Message(StringTable.aaA());
        }
        return false;
    }

    [CommandMethod("NZ_MAKELIB")]
    public void MakeLibrary()
    {
        ErrorLog.Run(StringTable.aaa(), MakeLibraryFile);
    }

    private void MakeLibraryFile()
    {
        // Paths come from environment variables, not from the command line.
        string? library = Environment.GetEnvironmentVariable(StringTable.aaB());
        // Both environment variables must be set. If either is missing, a message is shown and
        // nothing is built.
        string? json = Environment.GetEnvironmentVariable(StringTable.aab());
        if (library is null || json is null)
        {
            App.Message(StringTable.aaC());
            return;
        }

        string report;
        // Any exception is turned into the report text, so a report file is still written on
        // failure.
        try { report = Labels.MakeLibrary(library, StringTable.aac(), json); }
        catch (System.Exception e) { report = StringTable.aaD() + e; }
        // The report is written next to the JSON path with an added suffix, in UTF-8 with a byte
        // order mark.
        File.WriteAllText(json + StringTable.aad(), report, new UTF8Encoding(true));
        App.Message(StringTable.aaE() + report);
    }

    // ========== Settings checks ==========

    /// <summary>
    /// True when the drawing holds routes or poles.
    /// </summary>
    private static bool HasDrawingData(Database db)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        // Routes are checked first, so poles are read only when there are no routes.
        bool all = Drawing.AllRoutes(db, tr).Count > 0 || Drawing.ReadPoles(db, tr).Count > 0;
        tr.Commit();
        return all;
    }

    /// <summary>
    /// Incomplete settings are let through only when a units scale is set and the drawing has
    /// neither routes nor poles. In every other incomplete case, CheckSettingsComplete reports and
    /// returns false.
    /// </summary>
    private static bool EnsureSettingsReady(Database db, ProjectSettings s)
    {
        if (!s.IsComplete)
        {
            if (!s.MetersPerUnit.HasValue || HasDrawingData(db))
                return CheckSettingsComplete(s);
        }
        return true;
    }

    /// <summary>
    /// In console mode this only reports the message. Otherwise, after confirmation, it queues the
    /// command with a suffix appended.
    /// </summary>
    private static void SendCommandToEditor(string message, string question, string command)
    {
        if (App.IsConsole) { Report(message); return; }
        if (ShowConfirm(message + StringTable.Text795() + question))
            Doc.SendStringToExecute(command + StringTable.GetString53(), true, false, false);
    }

    /// <summary>
    /// Asks for the drawing units when they are unset. Choice 0 means 1.0 meters per unit, and
    /// choice 1 means 0.001. The value is stored in both the passed settings and a freshly loaded
    /// copy saved under a document lock.
    /// </summary>
    private static bool EnsureMetersPerUnit(ProjectSettings s)
    {
        if (s.MetersPerUnit.HasValue) return true;
        if (App.IsConsole)
        {
            Report(StringTable.aae());
            return false;
        }
        int? choice = ChooseOption(StringTable.aaF(), StringTable.aaf(), StringTable.aaG(),
            new List<(string, int)> { (StringTable.aag(), 0), (StringTable.aaH(), 1) }, null);
        if (!choice.HasValue) return false;
        Document doc = Doc;
        try
        {
            using (doc.LockDocument())
            {
                ProjectSettings stored = ProjectSettings.Load(doc.Database);
                stored.MetersPerUnit = s.MetersPerUnit = choice.Value == 0 ? 1.0 : 0.001;
                stored.Save(doc.Database);
            }
        }
        catch (System.Exception e)
        {
            // A failed save is logged and reported, and the caller gets false. s may already hold
            // the new value at that point.
            ErrorLog.Note(e, StringTable.aah(), StringTable.Uu());
            Report(StringTable.aaI() + e.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reports the missing items, and outside console mode opens the settings palette before
    /// returning false.
    /// </summary>
    private static bool CheckSettingsComplete(ProjectSettings s)
    {
        if (s.IsComplete) return true;
        Report(StringTable.aai() + s.MissingText() + StringTable.aaJ());
        if (!App.IsConsole) ShowSettingsPalette();
        return false;
    }

    /// <summary>Opens the palette on its settings tab.</summary>
    private static void ShowSettingsPalette() => Ui.PaletteHost.Show(Ui.PaletteHost.TabSettings);
}
