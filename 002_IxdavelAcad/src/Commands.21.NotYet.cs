// Members of Commands.21.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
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

namespace Ixdavel.Acad
{
public partial class Commands
{
    // ========== Common: compose the sheet set ==========

    internal static List<XlsxSheet> BuildSheets(Database db, Transaction tr, ProjectSettings settings)
    {
        ProjectSettings s = settings;
        List<XlsxSheet> sheets = new();
        Dictionary<string, string> about = new(StringComparer.Ordinal);

        // Calculation for the whole drawing (every line with a route).
        List<CalcResult> res = NetCalc.CalculateAll(db, tr, s);
        (string, DocTable, string)? cap = null;
        if (res.Count > 0)
        {
            AddSheet(StringTable.zN(), Documents.Summary(res), StringTable.zn(), StringTable.zO(), false);
            foreach ((string name, DocTable t, string ab) in Documents.CalcSheets(res, s))
            {
                // The sheet with this name is held back here and appended after every other sheet,
                // so it lands at the end of the workbook.
                if (name == StringTable.zo()) { cap = (name, t, ab); continue; }
                AddSheet(name, t, ab, StringTable.zO(), name == StringTable.xu());
            }
        }

        List<PoleRecord> poles = Drawing.ReadPoles(db, tr);
        // Poles alone make this true even when there are no routes. The remarks sheet below checks
        // for routes separately.
        bool hasRoutes = poles.Count > 0 || Drawing.AllRoutes(db, tr).Count > 0;
        bool hasLines = CableLayout.AllLines(db, tr).Count > 0;

        if (hasRoutes)
        {
            AddSheet(StringTable.zP(), Documents.Wires(db, tr, s), StringTable.zp(), StringTable.zQ());
            AddSheet(StringTable.zq(), Documents.PolesByLine(db, tr, s), StringTable.zR(), StringTable.zQ());
            if (Drawing.AllRoutes(db, tr).Count > 0)
            {
                List<Remark>? remarks = Protocol.Collect(db, tr, s, out int total);
                if (remarks is { Count: > 0 })
                    AddSheet(StringTable.zr(), Protocol.Table(remarks, total, StringTable.uY()), StringTable.zS(), StringTable.zQ(), independent: true);
            }
        }

        // List of poles with their states: only when there are poles and the ice load is set.
        if (poles.Count > 0 && s.Ice != null)
        {
            IDictionary<ObjectId, string> newStates = States.PoleStatuses(db, tr, s);
            // Only poles with no entry in newStates, or an empty one, are listed; a pole with a
            // non-empty state is left off this sheet.
            List<PoleListRow> list = SpecBuilder.PoleList(poles.Where(p => !newStates.TryGetValue(p.Id, out string? state) || string.IsNullOrEmpty(state)).Select(p => p.ToEntry(s.Ice)), App.Reference);
            AddSheet(StringTable.ZR(), new DocTable
            {
                Title = StringTable.Zs(),
                Head = [StringTable.uR(), StringTable.Text735(), StringTable.Text950(), StringTable.Zt(), StringTable.zs()],
                Widths = [30.0, 85.0, 60.0, 60.0, CoaxialDupM],
                Left = [1, 2, 3],
                Rows = list.Select(r => new[] { r.Numbers, r.Mark, r.Title, r.Drawing, r.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) }).ToList(),
            }, StringTable.zT(), StringTable.zQ());
        }

        DocTable? sag = hasRoutes ? Documents.Sag(db, tr, s) : null;
        if (sag != null && sag.Rows is { Count: > 0 })
            AddSheet(StringTable.zt(), sag, StringTable.zU(), StringTable.zQ());

        if (hasLines)
            AddSheet(StringTable.zu(), CableLayout.Journal(db, tr, s), StringTable.zV(), StringTable.zQ());

        if (PoleLayout.AllLines(db, tr).Count > 0)
            AddSheet(StringTable.zv(), BuildCableTable(db, tr, s), StringTable.zW(), StringTable.zQ());

        if (hasLines || CableLayout.AllTrenches(db, tr, s).Count > 0)
            AddSheet(StringTable.zw(), CableLayout.Trenches(db, tr, s), StringTable.zX(), StringTable.zQ());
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
        List<PoleEntry> specEntries = [];
        // Without poles, the grounding and extra entries get their own specification. With poles,
        // the same two entries are folded into the pole specification further down instead.
        if (poles.Count == 0 && CableLayout.SpecEntry(db, tr, s, null, null, true) is { } body) specEntries.Add(body);
        if (poles.Count == 0 && GetPoleSpec(db, tr, s) is { } hang) specEntries.Add(hang);
        if (specEntries.Count > 0)
        {
            List<BomRow> b = SpecBuilder.Bom(specEntries, App.Reference, out var n0);
            AppendBomRows(db, tr, b);
            DocTable specTable = new()
            {
                Title = StringTable.Zl(), Head = specHead, Widths = [CoaxialDupM, 130.0, 60.0, CoaxialDupM, CoaxialDupM, 25.0, 40.0],
                Left = [1, 2, 6],
                Notes = n0,
            };
            specTable.Rows = BuildBomTable(b, specTable.Bold);
            AddSheet(StringTable.Zk(), Documents.WithTotalMass(specTable), StringTable.aAC(), StringTable.aAc());
        }

        // Specification with poles: two variants, one per purpose flag.
        if (poles.Count > 0 && s.Ice != null)
        {
            List<PoleEntry> extra = Documents.Entries(db, tr, poles, s);
            if (CableLayout.SpecEntry(db, tr, s, null, null, true) is { } ent) extra.Add(ent);
            if (GetPoleSpec(db, tr, s) is { } tent) extra.Add(tent);
            // Each pass uses a different value of the purpose flag. The sheet named Zk() takes
            // s.SpecByPurpose and the other sheet takes its negation, so both variants are always
            // produced. This Zk() sheet cannot clash with the pole-less one above, because that
            // one needs zero poles and this block needs at least one.
            foreach ((string head, bool copy) in new[] { (StringTable.Zk(), s.SpecByPurpose), (s.SpecByPurpose ? StringTable.aAd() : StringTable.aAD(), !s.SpecByPurpose) })
            {
                // The Zk() variant is rebuilt from the poles and may come back null, which becomes
                // an empty table. The other variant is built from the collected entries, and only
                // that one gets the extra rows appended.
                List<BomRow> rows = head == StringTable.Zk()
                    ? BuildBomRowsWithNotes(db, tr, poles, s, copy, out var n2, null) ?? []
                    : SpecBuilder.Bom(extra, App.Reference, out n2, copy);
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

        if (cap is { } calc) AddSheet(calc.Item1, calc.Item2, calc.Item3, StringTable.aAG());

        // Summary page goes first.
        if (sheets.Count > 0)
            sheets.Insert(0, BuildCalcSummarySheet(db, s, res, sheets, about, hasRoutes, hasLines));
        return sheets;

        void AddSheet(string name, DocTable table, string description, string footer, bool independent = false)
        {
            sheets.Add(XlSheet(name, table, footer, independent));
            // The description is keyed by sheet name, so a repeated name would keep only the last
            // description, although both sheets stay in the list.
            about[name] = description;
        }
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    private void ExportWorkbook()
    {
        Document doc = Doc;
        Database database = doc.Database;
        ProjectSettings s = ProjectSettings.Load(database);

        if (!EnsureSettingsReady(database, s)) return;
        // The suggested file name gets a different suffix depending on whether the drawing holds
        // routes or poles. Cancelling the dialog stops here, before any calculation runs.
        string? file = PromptSavePath(Path.GetFileNameWithoutExtension(doc.Name) + (HasDrawingData(database) ? StringTable.aAU() : StringTable.aAt()), Path.GetDirectoryName(doc.Name));
        if (file is null) return;
        try
        {
            List<XlsxSheet> sheets;
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                sheets = BuildSheets(database, tr, s);
                // The transaction is only read from; committing it is the usual AutoCAD practice
                // and is cheaper than aborting. The file is written after the transaction is
                // closed.
                tr.Commit();
            }
            XlsxWriter.Write(file, sheets, CreateWorkbook(database, s));
            if (Confirm(StringTable.aAu() + file + StringTable.aAV() + sheets.Count + StringTable.Text710() + string.Join(StringTable.GetString223(), sheets.Select(f => f.Name)) + StringTable.aAv()))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        }
        catch (IOException e)
        {
            Report(StringTable.aAW() + e.Message + StringTable.aAw());
        }
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_EXCEL")]
    public void ExportExcel()
    {
        ErrorLog.Run(StringTable.aAT(), ExportWorkbook);
    }
}
}

