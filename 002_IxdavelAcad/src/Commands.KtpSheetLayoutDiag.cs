/*
 * Builds diagnostic diagrams for every record returned by FeedChecks.All and writes a text report
 * about them to a file in the temp folder. The code first loads settings and collects the records,
 * along with an initial count, in one transaction. For each record it then inserts a one-line
 * diagram, a second variant when there are two transformers, and KTP sheets with 1 and 2 sections,
 * each group in its own transaction. The StringBuilder, the notes list and the vertical cursor y
 * are shared by all stages, and every insertion moves y downward. An exception stops the remaining
 * records, but the report file is still written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;

using DrawingPoint = Autodesk.AutoCAD.Geometry.Point3d;
using DrawingTransaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        [CommandMethod("NZ_DIAG_P202")]
        public void DiagP202()
        {
            var db = Doc.Database;
            var sb = new System.Text.StringBuilder();
            // Problems found along the way go here instead of stopping the run, and they are
            // joined into the final summary line.
            var notes = new List<string>();
            try
            {
                var settings = ProjectSettings.Load(db);
                // Offsets below are in paper millimetres multiplied by u, so with u = 10 the 60 mm
                // shift puts origins 600 drawing units right of Extmax.X.
                double u = settings.UnitsPerPaperMm;
                // Extmax is read once, before anything is inserted, so every origin is measured
                // from the extents as they stood when the command started.
                DrawingPoint area = db.Extmax;
                double y = area.Y;
                List<TpRecord> kls;
                using (DrawingTransaction tr = db.TransactionManager.StartTransaction())
                {
                    // ToList enumerates the records while this transaction is still open, and the
                    // loop below then uses the materialized list.
                    kls = FeedChecks.All(db, tr).ToList();
                    sb.AppendLine($"БД П-202: ПС={CountMatchingLines(tr, db)}");
                    tr.Commit();
                }
                foreach (TpRecord tp in kls)
                {
                    using (DrawingTransaction tr = db.TransactionManager.StartTransaction())
                    {
                        var plan = CableLayout.Plan(db, tr, settings);
                        List<(CalcInput Input, CalcResult Result)> feederPairs = EkScheme.Calc(db, tr, settings, tp, plan);
                        var model = EkScheme.Model(db, tr, settings, tp, plan, feederPairs);
                        var d1 = OneLineLayout.Build(model, EkScheme.Rules());
                        var origin1 = new DrawingPoint(area.X + 60.0 * u, y, 0);
                        string clean = CableLayout.HandleOf(tp.Id) + "П202";
                        EkScheme.Erase(db, tr, clean);
                        EkScheme.Insert(db, tr, settings, clean, d1, new List<OneLineTable>(), origin1, null);
                        // The expected count is one mark per feeder plus one per transformer, for
                        // example 5 feeders and 2 transformers should give 7; a mismatch is noted
                        // at the next line.
                        int letters = d1.Elements.Count(IsPanelMark);
                        sb.AppendLine($"{tp.Name}: Т={model.Transformers.Count} ABC={model.Feeders.Count} буквы={letters} origin=({App.Num(origin1.X, "0.0")},{App.Num(origin1.Y, "0.0")}) size={App.Num(d1.Width, "0.0")}x{App.Num(d1.Height, "0.0")} мм");
                        if (letters != model.Feeders.Count + model.Transformers.Count) notes.Add($"{tp.Name}: букв {letters}, ABC {model.Feeders.Count}, Т {model.Transformers.Count}");
                        // The cursor drops by the diagram height plus a 40 mm gap, so a 120 mm
                        // tall diagram with u = 1 moves y down by 160.
                        y -= (d1.Height + 40.0) * u;
                        if (model.Transformers.Count == 2)
                        {
                            // This reassigns buses on the shared model objects in place, using an
                            // ordinal prefix test: names starting with "БСД" go to bus 2 and all
                            // others to bus 1. The second build then reflects the split.
                            foreach (OneLineFeeder feeder in model.Feeders) feeder.Bus = feeder.Name.StartsWith("БСД", StringComparison.Ordinal) ? 2 : 1;
                            var d2 = OneLineLayout.Build(model, EkScheme.Rules());
                            var origin2 = new DrawingPoint(area.X + 60.0 * u, y, 0);
                            EkScheme.Erase(db, tr, clean + "_2Т");
                            EkScheme.Insert(db, tr, settings, clean + "_2Т", d2, new List<OneLineTable>(), origin2, null);
                            // Single throws unless exactly one table and one bus anchor (the coupler between the
                            // sections) exist. The
                            // outer catch then records the error and skips every remaining
                            // substation.
                            OneLineTable table = d2.Tables.Single();
                            OneLineElement anchor = d2.Elements.Single(e => e.Role == "coupler");
                            int terminalColumn = Array.IndexOf(table.Rows[0], "500кВА");
                            // The column centre is the table X plus the widths of the preceding
                            // columns plus half its own width; with X=10, widths 20,30,40 and
                            // column 2 this gives 10+50+20=80.
                            double terminalX = terminalColumn < 0 ? double.NaN : table.X + table.Widths.Take(terminalColumn).Sum() + table.Widths[terminalColumn] / 2.0;
                            // Takes the largest spread of distinct cell X values among column indices
                            // 1 to n-1. It is 0 when no index has more than one X.
                            double maxBaseDelta = Enumerable.Range(1, table.Rows[0].Length - 1).Select(c => table.Rows.Select(_ => table.X + table.Widths.Take(c).Sum()).Distinct().ToList()).Where(v => v.Count > 1).Select(v => v.Max() - v.Min()).DefaultIfEmpty(0).Max();
                            // ElementAtOrDefault yields null for short rows or for index -1, so
                            // string.Join prints empty segments instead of throwing.
                            sb.AppendLine($"{tp.Name} 2Т: Б={model.Feeders.Count(f => f.Bus == 1)} Ш={model.Feeders.Count(f => f.Bus == 2)} столбцов={table.Widths.Count - 1} 500={terminalColumn} строки={string.Join("/", table.Rows.Select(r => r.ElementAtOrDefault(terminalColumn)))} terminal={App.Num(terminalX, "0.0")} anchor={App.Num(anchor.X, "0.0")} dBase={App.Num(maxBaseDelta, "0.0")} origin2=({App.Num(origin2.X, "0.0")},{App.Num(origin2.Y, "0.0")}) size2={App.Num(d2.Width, "0.0")}x{App.Num(d2.Height, "0.0")} мм");
                            // A note is recorded when the header is missing or the coupler X is
                            // more than 1e-6 mm away from the column centre.
                            if (terminalColumn < 0 || Math.Abs(terminalX - anchor.X) > 1e-6) notes.Add(tp.Name + " 2Т: бисекторная перемычка mid-500кВА опорной секции");
                            if (maxBaseDelta > 1e-6) notes.Add($"{tp.Name} 2Т: база бисекторной перемычки Δ={App.Num(maxBaseDelta, "0.0")}мм");
                            y -= (d2.Height + 40.0) * u;
                        }
                        tr.Commit();
                    }
                    // Each section count gets a fresh model from BuildSheetModel and its own
                    // transaction, and the using declaration disposes trk at the end of each pass.
                    foreach (int sections in new[] { 1, 2 })
                    {
                        using DrawingTransaction trk = db.TransactionManager.StartTransaction();
                        KtpSheetModel ktpModel = BuildSheetModel(db, trk, settings, tp);
                        ktpModel.Sections = sections;
                        // This first build only supplies the line columns sorted left to right;
                        // its drawing is discarded.
                        List<OneLineFeeder> ordered = KtpSheetLayout.Build(ktpModel, EkScheme.Rules(), AcadTools.GraphicsCache.LoadGraphics()).Columns.Where(c => c.Kind == KtpColumn.Line).OrderBy(c => c.X).Select(c => c.Feeder).ToList();
                        // Takes the first two columns plus the last one when there are more than
                        // two. Five columns give indices 0, 1 and 4, while two or fewer columns
                        // are all kept.
                        List<OneLineFeeder> visible = ordered.Take(2).Concat(ordered.Count > 2 ? new[] { ordered[^1] } : Array.Empty<OneLineFeeder>()).ToList();
                        foreach (OneLineFeeder mergedFeeder in visible) { mergedFeeder.Unz = true; mergedFeeder.UnzA = 100; }
                        // The layout is rebuilt after setting Unz, so the columns reflect the
                        // flag. The Single lookup at line 94 throws unless this build keeps the
                        // same feeder instances as Feeder.
                        KtpSheet ktp = KtpSheetLayout.Build(ktpModel, EkScheme.Rules(), AcadTools.GraphicsCache.LoadGraphics());
                        var origin3 = new DrawingPoint(area.X + 60.0 * u, y, 0);
                        // The key includes the section count, so the 1-section and 2-section
                        // sheets use separate keys for Erase and Insert.
                        string cleanK = SheetKey(tp) + "П202К" + sections;
                        EkScheme.Erase(db, trk, cleanK);
                        EkScheme.Insert(db, trk, settings, cleanK, ktp.Drawing, new List<OneLineTable>(), origin3, null);
                        var d3 = ktp.Drawing;
                        sb.AppendLine($"{tp.Name} К{sections}: origin=({App.Num(origin3.X, "0.0")},{App.Num(origin3.Y, "0.0")}) size={App.Num(d3.Width, "0.0")}x{App.Num(d3.Height, "0.0")} мм");
                        foreach (OneLineFeeder f in visible)
                        {
                            var col = ktp.Columns.Single(c => ReferenceEquals(c.Feeder, f));
                            var breaker = d3.Elements.FirstOrDefault(e => Math.Abs(e.X - col.X) < 1e-6);
                            var bottom = d3.Elements.FirstOrDefault(e => Math.Abs(e.X - col.X) < 1e-6);
                            // When no element is found at the column X, the feeder is noted as
                            // missing and skipped.
                            if (breaker == null || bottom == null) { notes.Add($"{tp.Name} К{sections}: нет {f.Name}"); continue; }
                            double right = col.Left + col.Width;
                            // Tag and frame positions are converted to drawing coordinates as
                            // origin3 plus a millimetre offset times u.
                            sb.AppendLine($"  {f.Name}: пять черт={App.Num(col.X, "0.0")}…{App.Num(right, "0.0")} коридор={App.Num(breaker.X - CorridorGapM, "0.0")}…{App.Num(breaker.X + CorridorGapM, "0.0")} низ={App.Num(bottom.X, "0.0")},{App.Num(bottom.Y, "0.0")} tag=({App.Num(origin3.X + (col.Left - 2.0) * u, "0.0")};{App.Num(origin3.Y + (bottom.Y - 6) * u, "0.0")}) кадр=({App.Num(origin3.X + (right + col.Width + 2.0) * u, "0.0")};{App.Num(origin3.Y + (breaker.Y + 14) * u, "0.0")})");
                            // The label end is estimated as breaker.X + 0.8 + 2.1 text heights, so
                            // TextH 2.5 reaches 6.05 mm past the breaker. The limit is the centre
                            // of a column-width span to the right, minus 7.2.
                            double nominalChar = breaker.X + 0.8 + 2.1 * EkScheme.Rules().TextH, rightCenter = right + col.Width / 2.0 - 7.2;
                            if (breaker.X + CorridorGapM > right) notes.Add($"{tp.Name} К{sections}: зазор выключателя шире {f.Name}");
                            if (nominalChar > rightCenter) notes.Add($"{tp.Name} К{sections}: подпись {f.Name} {App.Num(nominalChar, "0.0")}…{App.Num(rightCenter, "0.0")}");
                        }
                        y -= (d3.Height + 40.0) * u;
                        trk.Commit();
                    }
                }
                // The count is taken again in a new transaction after all insertions, and any
                // positive result becomes a note.
                using (DrawingTransaction tr = db.TransactionManager.StartTransaction()) { int k = CountMatchingLines(tr, db); sb.AppendLine($"дериватив после полного цикла ПС={k}"); if (k > 0) notes.Add($"дериватив ПС даёт coq/cosblf: ПС={k}"); tr.Commit(); }
                sb.AppendLine(notes.Count == 0 ? "готово: проблемы не найдены" : "готово: найдены " + string.Join("; ", notes));
            }
            catch (System.Exception ex)
            {
                // ex.ToString adds the type, message and stack trace after the report lines
                // already collected.
                sb.AppendLine("ошибка: " + ex);
            }
            // Runs outside the try, so a report is written even after an error. It falls back to
            // Path.GetTempPath when TEMP is unset, overwrites any earlier file, and writes UTF-8
            // with a byte order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel_p202_diag.txt"), sb.ToString(), new System.Text.UTF8Encoding(true));
            Doc.Editor.WriteMessage("\nДиагностика П-202 записана.\n");
        }
    }
}
