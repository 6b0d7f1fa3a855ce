/*
 * Two AutoCAD diagnostic commands build a substation sheet for each record from FeedChecks.All,
 * place each drawing to the right of the drawing extents, and write a text report of sizes, counts
 * and detected anomalies to a file. The first lays out sheets with KtpSheetLayout and checks bus
 * wires against other wires. The second builds each one-line scheme twice, without and then with
 * pair links, and compares table positions between the two. It then renames one cable inside a
 * transaction that is aborted, to see whether EkScheme.Update keeps the same composition. Both
 * commands stack drawings downward with a running y value and still write the report if an
 * exception stops the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        [CommandMethod("NZ_DIAG_P198")]
        public void DiagP198()
        {
            var db = Doc.Database;
            var log = new StringBuilder();
            // Each anomaly is one entry, and the closing report line joins all of them; with none,
            // a different closing text is written.
            var anomalies = new System.Collections.Generic.List<string>();
            try
            {
                var s = ProjectSettings.Load(db);
                // Scale factor applied to every layout size and gap when converting drawing
                // dimensions into model-space offsets.
                double totalPad = s.UnitsPerPaperMm;
                // The override applies only when the environment variable parses as 1 or 2;
                // anything else, or no variable, leaves null so the model keeps its own section
                // count.
                int? forcedSections = int.TryParse(Environment.GetEnvironmentVariable(StringTable.bCe()), out int fs)
                    && (fs == 1 || fs == 2) ? fs : null;
                // Extents are read once before any insert, so every sheet shares the same x even
                // though inserting enlarges the extents.
                var ex = db.Extmax;
                double y = ex.Y;
                List<TpRecord> tps;
                // Records are materialized in a short transaction of their own so each record can
                // then run in a separate transaction.
                using (var tr = db.TransactionManager.StartTransaction()) { tps = FeedChecks.All(db, tr).ToList(); tr.Commit(); }
                foreach (var tp in tps)
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var m = BuildSheetModel(db, tr, s, tp);
                        if (forcedSections.HasValue) m.Sections = forcedSections.Value;
                        var r = KtpSheetLayout.Build(m, EkScheme.Rules(), AcadTools.GraphicsCache.LoadGraphics());
                        // With totalPad 2 the sheet starts 120 units right of the extents.
                        var loc = new Point3d(ex.X + 60 * totalPad, y, 0);
                        // Erasing by the same key before inserting keeps a rerun from leaving
                        // duplicate sheets.
                        EkScheme.Erase(db, tr, SheetKey(tp));
                        int last = EkScheme.Insert(db, tr, s, SheetKey(tp), r.Drawing,
                            new System.Collections.Generic.List<OneLineTable>(), loc, null);
                        var drw = r.Drawing;
                        // Wires split into bus wires and those accepted by IsOtherWire; the checks
                        // below compare the two groups.
                        var bars = drw.Wires.Where(w => w.Style == "bus").ToList();
                        var pens = drw.Wires.Where(IsOtherWire).ToList();
                        int nD = r.Columns.Count(c => c.Kind == KtpColumn.Line);
                        int nE = r.Columns.Count(c => c.Kind.Length == 0);
                        log.AppendLine($"{tp.Name}{StringTable.bCF()}{m.Sections}{StringTable.bCf()}{m.Conductors}{StringTable.BiI()}{nD}{StringTable.bCG()}{nE}{StringTable.bCg()}{drw.Elements.Count(e => e.Role == "arrow")}{StringTable.bCH()}{bars.Count}{StringTable.bCh()}{last}");
                        // The far corner is loc plus width times pad in x and loc minus height
                        // times pad in y, since the drawing extends downward from its insertion
                        // point.
                        log.AppendLine($"{StringTable.bCI()}{App.Num(loc.X, StringTable.eY())}{StringTable.GetString149()}{App.Num(loc.Y, StringTable.eY())}{StringTable.GetString223()}{App.Num(drw.Width, StringTable.GetString342())}{StringTable.GetString343()}{App.Num(drw.Height, StringTable.GetString342())}{StringTable.bCi()}{App.Num(loc.X + drw.Width * totalPad, StringTable.eY())}{StringTable.GetString149()}{App.Num(loc.Y - drw.Height * totalPad, StringTable.eY())}");
                        foreach (var pen in pens)
                        {
                            // Span is taken from the minimum and maximum X, while the height uses
                            // only the first point.
                            double px1 = pen.Points.Min(p => p.X), px2 = pen.Points.Max(p => p.X), pyy = pen.Points[0].Y;
                            // Counts bus wires whose first point lies inside the span (with 1e-6
                            // tolerance) and strictly above it: for a span of X 10 to 50 at Y 5, a
                            // bus starting at (30, 8) counts and one at (30, 5) does not.
                            int elsUnder = bars.Count(e => e.Points[0].X >= px1 - 1e-6 && e.Points[0].X <= px2 + 1e-6 && e.Points[0].Y > pyy + 1e-6);
                            log.AppendLine($"{StringTable.bCJ()}{App.Num(px1, StringTable.qB())}{StringTable.td()}{App.Num(px2, StringTable.qB())}{StringTable.bCj()}{App.Num(pyy, StringTable.qB())}{StringTable.bCK()}{elsUnder}");
                        }
                        log.AppendLine(StringTable.bCk() + drw.Texts.Count(t => t.Role == "background"));
                        // Compares the first two points, so a bus is flagged when it is vertical
                        // at its start.
                        if (AcadTools.GraphicsCache.LoadGraphics() != null && bars.Any(b => Math.Abs(b.Points[0].X - b.Points[1].X) < 1e-6)) anomalies.Add(tp.Name + StringTable.bCL());
                        // Requires at least min(2, Sections) other wires: two for a two-section
                        // sheet, one for a single section.
                        if (AcadTools.GraphicsCache.LoadGraphics() != null && pens.Count < Math.Min(2, m.Sections)) anomalies.Add($"{tp.Name}{StringTable.bCl()}{pens.Count}{StringTable.bCM()}{m.Sections}");
                        // Height 100 with pad 2 moves the next sheet down by 280 units.
                        y -= (drw.Height + 40) * totalPad;
                        tr.Commit();
                    }
                }
                log.AppendLine(anomalies.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Fc(), anomalies));
            }
            catch (System.Exception e) { log.AppendLine(StringTable.US() + e); }
            // The report goes to the directory named by the environment variable, or to the temp
            // path when it is unset, written as UTF-8 with a byte order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.bCm()), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.bCN());
        }

        [CommandMethod("NZ_DIAG_P199")]
        public void DiagP199()
        {
            var db = Doc.Database;
            var log = new StringBuilder();
            var anomalies = new System.Collections.Generic.List<string>();
            try
            {
                var s = ProjectSettings.Load(db);
                double totalPad = s.UnitsPerPaperMm;
                var ex = db.Extmax;
                double y = ex.Y;
                List<TpRecord> tps;
                using (var tr = db.TransactionManager.StartTransaction()) { tps = FeedChecks.All(db, tr).ToList(); tr.Commit(); }
                foreach (var tp in tps)
                {
                    // Filled by the single pass and read by the pair pass, so the loop order
                    // matters.
                    double? singleTableTop = null;
                    for (int i = 0; i < 2; i++)
                    {
                        bool pair = i == 1;
                        using var tr = db.TransactionManager.StartTransaction();
                        // The flag is changed on the shared settings object before planning, so
                        // Plan, Calc and Model all see the current pass's setting.
                        s.SchemePairLinks = pair;
                        var plan = CableLayout.Plan(db, tr, s);
                        var cells = EkScheme.Calc(db, tr, s, tp, plan);
                        var model = EkScheme.Model(db, tr, s, tp, plan, cells);
                        var drawing = OneLineLayout.Build(model, EkScheme.Rules());
                        EkScheme.CalcTables(tp, plan, cells);
                        var loc = new Point3d(ex.X + 60 * totalPad, y, 0);
                        // Different key suffixes let the single and pair drawings exist side by
                        // side instead of erasing each other.
                        string h = CableLayout.HandleOf(tp.Id) + (pair ? StringTable.GetString30() : StringTable.bCn());
                        EkScheme.Erase(db, tr, h);
                        EkScheme.Insert(db, tr, s, h, drawing,
                            new System.Collections.Generic.List<OneLineTable>(), loc, null);
                        // Passed by ref to LookupRowText, so the holder goes in as a variable
                        // rather than a copy.
                        OneLineTableHolder tb = default;
                        tb.Table = drawing.Tables.FirstOrDefault();
                        int fCapacitor = model.Feeders.Count(IsCapacitorFeeder);
                        log.AppendLine($"{tp.Name}{StringTable.GetString223()}{(pair ? StringTable.bCo() : StringTable.bCO())}{StringTable.bCF()}{model.Transformers.Count}{StringTable.Big()}{model.Feeders.Count}{StringTable.bCP()}{fCapacitor}{StringTable.Fc()}{StringTable.bCp()}{App.Num(drawing.Width, StringTable.GetString342())}{StringTable.GetString343()}{App.Num(drawing.Height, StringTable.GetString342())}{StringTable.bCQ()}{App.Num(-(tb.Table?.Y ?? 0), StringTable.GetString342())}{StringTable.bCq()}{App.Num(loc.X, StringTable.eY())}{StringTable.GetString149()}{App.Num(loc.Y, StringTable.eY())}");
                        log.AppendLine(StringTable.bCR() + string.Join(StringTable.GetString53(), OneLineLayout.Order(model).Select(f => f.Name)));
                        log.AppendLine(StringTable.bCr() + LookupRowText(StringTable.bCS(), ref tb));
                        log.AppendLine(StringTable.bCs() + LookupRowText(StringTable.bCT(), ref tb));
                        if (!pair)
                        {
                            // Table top is the negated table Y, or 0 when the drawing has no
                            // table.
                            singleTableTop = -(tb.Table?.Y ?? 0);
                            // With capacitor feeders present, either looked-up row equalling the
                            // given text is recorded as an anomaly.
                            if (fCapacitor > 0 && (LookupRowText(StringTable.bCS(), ref tb) == StringTable.aHq() || LookupRowText(StringTable.bCT(), ref tb) == StringTable.aHq()))
                                anomalies.Add(tp.Name + StringTable.bCt());
                            // Counts distinct X positions of input elements; more than one
                            // position is reported.
                            int bars = drawing.Elements.Where(e => e.Role == "input").Select(e => e.X).Distinct().Count();
                            if (bars > 1) anomalies.Add($"{tp.Name}{StringTable.bCU()}{bars}{StringTable.bCu()}");
                        }
                        else if (singleTableTop.HasValue)
                        {
                            // Flags the pair table when its top is lower than the single table's
                            // top, within 1e-6.
                            if (-(tb.Table?.Y ?? 0) < singleTableTop.Value - 1e-6) anomalies.Add(tp.Name + StringTable.bCV());
                        }
                        y -= (drawing.Height + 60) * totalPad;
                        tr.Commit();
                    }
                    // A separate transaction renames the record's first outgoing cable and tests
                    // how the single-pass sheet reacts to that edit.
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // Reset so the plan and the updated sheet match the single-pass key used
                        // below.
                        s.SchemePairLinks = false;
                        var plan0 = CableLayout.Plan(db, tr, s);
                        var cable = EkScheme.LinesOf(plan0, tp).FirstOrDefault(l => l.StartId == tp.Id);
                        if (cable != null)
                        {
                            var newLine = CableLayout.ReadLine(tr, cable.Id);
                            var before = newLine.Name;
                            // The rename is written inside this transaction and undone by the
                            // abort further down, together with the sheet update.
                            newLine.Name = before + StringTable.bCv();
                            CableLayout.WriteLine(tr, newLine);
                            var plan = CableLayout.Plan(db, tr, s);
                            var cells = EkScheme.Calc(db, tr, s, tp, plan);
                            var up = EkScheme.Update(db, tr, s, CableLayout.HandleOf(tp.Id) + StringTable.bCn(),
                                OneLineLayout.Build(EkScheme.Model(db, tr, s, tp, plan, cells), EkScheme.Rules()),
                                new System.Collections.Generic.List<OneLineTable>(), null);
                            // Shows at most four of the missing and extra items combined when the
                            // composition differs.
                            log.AppendLine($"{StringTable.bCW()}{before}{StringTable.sf()}{newLine.Name}{StringTable.bCw()}{up.Changed}{StringTable.bCX()}{(up.SameComposition ? StringTable.bCY() : StringTable.bCx() + string.Join(StringTable.GetString223(), up.Missing.Concat(up.Extra).Take(4)))}");
                            if (!up.SameComposition) anomalies.Add(tp.Name + StringTable.bCy());
                            // Abort rolls back both the cable rename and the sheet update, leaving
                            // the drawing as the earlier passes left it.
                            tr.Abort();
                        }
                        else tr.Commit();
                    }
                }
                log.AppendLine(anomalies.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Fc(), anomalies));
            }
            catch (System.Exception e) { log.AppendLine(StringTable.US() + e); }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.bCZ()), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.bCz());
        }
    }
}
