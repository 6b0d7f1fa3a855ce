/*
 * Two diagnostic AutoCAD commands gather data about substations, cable lines and distribution
 * boards into a text log, save it in the TEMP folder and print the file path on the command line.
 * NZ_DIAG_P181 walks each substation's lines and feeders and counts panels per layout. It then
 * test-inserts the single-line scheme for the substation named "ТП1" and reruns the substation log
 * after moving bus-3 lines to bus 2. All of this happens in one transaction that is aborted at the
 * end. NZ_DIAG_P182 reports board loads, the board-versus-cable check rows and first-segment
 * results for lines starting with "КЛ1.", then commits. An exception is appended to the log as
 * text, and the file is still written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Диагностика: что вставит ЕК-схема (без записи в чертёж).</summary>
        [CommandMethod("NZ_DIAG_P181")]
        public void DiagP181()
        {
            var doc = Doc;
            var db = doc.Database;
            var log = new StringBuilder();
            try
            {
                var s = ProjectSettings.Load(db);
                using var tr = db.TransactionManager.StartTransaction();
                // The cable plan is built once and reused for every substation and for the test
                // insertion below.
                var plan = CableLayout.Plan(db, tr, s);
                foreach (TpRecord tp in FeedChecks.All(db, tr))
                {
                    // Null-conditional access lets a substation without a transformer print empty
                    // type and rating; a missing second transformer prints "-".
                    log.AppendLine($"ТП {tp.Name}: трафо {tp.Transformer?.Type}/{tp.Transformer?.SnKva} key={tp.Transformer2Key}/{(tp.Transformer2 == null ? "-" : tp.Transformer2.Type + "/" + tp.Transformer2.SnKva)} Ru={(tp.Ru != null ? "ок" : "-")}");
                    // Reflection dumps every property of Ru except Errors and HasErrors, with
                    // "Name" removed from each property name, so a property TypeName prints as
                    // Type=value.
                    if (tp.Ru != null)
                        log.AppendLine($"  Ru: {string.Join(";", tp.Ru.GetType().GetProperties().Where(p => p.Name != "Errors" && p.Name != "HasErrors").Select(p => p.Name.Replace("Name", "") + "=" + p.GetValue(tp.Ru)))}");
                    var lines = EkScheme.LinesOf(plan, tp).OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
                    var lineCalcs = EkScheme.Calc(db, tr, s, tp, plan);
                    // The model is built from the line calculations of the step above, and its
                    // feeders are matched to lines in the loop.
                    var model = EkScheme.Model(db, tr, s, tp, plan, lineCalcs);
                    foreach (var l in lines)
                    {
                        // A feeder is found by the handle of the line's ReserveId; when none
                        // matches, its bus and protection fields print empty.
                        var feeder = model.Feeders.FirstOrDefault(f => f.Id == CableLayout.HandleOf(l.ReserveId));
                        log.AppendLine($"  Л {l.Name}: → опора {plan.Line(l.ReserveId)?.Name ?? "—"} \"{l.EndText}\" Sн={l.Bus} Провод={l.CableText(CableLayout.Reference)} Ручн={l.SectionManual} | Ф {CableLayout.FeederText(l.Feeder)} [{l.Feeder.ApparatusType} {l.Feeder.NominalA} кат={l.Feeder.CatalogKey} Пр={l.Feeder.Unz}] Ручн={l.FeederManual} -> Защ.сек.{feeder?.Bus} {feeder?.Protection.Type} {feeder?.Protection.NominalA}");
                    }
                }
                // какие панели есть в чертеже
                var schemeCount = new Dictionary<string, int>(StringComparer.Ordinal);
                // Every block table record is visited, but only layout records (model space and
                // paper layouts) are scanned for panels.
                foreach (ObjectId bid in (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))
                {
                    var btr = (BlockTableRecord)tr.GetObject(bid, OpenMode.ForRead);
                    if (!btr.IsLayout) continue;
                    string layout = btr.Name;
                    foreach (ObjectId oid in btr)
                    {
                        // Kind returns null for objects that are not panels; counts are kept per
                        // "layout|kind" key, with GetValueOrDefault starting at 0.
                        string kind = NzStore.Kind(tr, tr.GetObject(oid, OpenMode.ForRead));
                        if (kind == null) continue;
                        string k = layout + "|" + kind;
                        schemeCount[k] = schemeCount.GetValueOrDefault(k) + 1;
                    }
                }
                // Sorting by key keeps the panel list in a stable order between runs.
                log.AppendLine("Панели в чертеже: " + string.Join("; ", schemeCount.OrderBy(k => k.Key).Select(k => k.Key + "=" + k.Value)));
                // The substation is looked up by exact name; if none is named "ТП1", the test
                // insertion is skipped.
                var tp1 = FeedChecks.All(db, tr).FirstOrDefault(t => t.Name == "ТП1");
                if (tp1 != null)
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    // Model space ids are captured before insertion, so afterwards only the newly
                    // added entities are read for text.
                    var before = new HashSet<ObjectId>(ms.Cast<ObjectId>());
                    var tpLines = EkScheme.Calc(db, tr, s, tp1, plan);
                    // The scheme is inserted at (0, -100000, 0) inside this transaction, and the
                    // abort further down discards it.
                    int groups = EkScheme.Insert(db, tr, s, "Схема ЕК ТП " + CableLayout.HandleOf(tp1.Id), Ixdavel.Core.Scheme.OneLineLayout.Build(EkScheme.Model(db, tr, s, tp1, plan, tpLines), EkScheme.Rules()), EkScheme.CalcTables(tp1, plan, tpLines), new Point3d(0, -100000, 0), null);
                    var texts = new List<string>();
                    foreach (ObjectId oid in ms)
                    {
                        if (before.Contains(oid)) continue;
                        var e = tr.GetObject(oid, OpenMode.ForRead) as Entity;
                        if (e != null)
                            CollectEntityTexts(tr, e, texts);
                    }
                    // t2 holds the distinct non-null texts; texts.Count still counts duplicates.
                    var t2 = texts.Where(t => t != null).Distinct().ToList();
                    // Texts made only of letters, digits, '-' and '.' are kept, up to 6 distinct
                    // ones; an empty string also passes, because All is true on an empty sequence.
                    var digits = texts.Where(t => t != null && t.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.')).Distinct().Take(6).ToList();
                    log.AppendLine($"Схема ТП1: групп={groups} с текстом: {texts.Count} уникальных: {t2.Count} примеры: {string.Join(" | ", t2.Take(8))}");
                    log.AppendLine("  цифровые: " + string.Join(" | ", digits));
                }
                // The same substation log is written before and after bus-3 lines are moved to bus
                // 2, so the two blocks can be compared.
                WriteSubstationLog("-- проверка по приборам с ТТ/ТН --", db, tr, s, log);
                foreach (var l in CableLayout.AllLines(db, tr).Where(x => x.Bus == 3)) { l.Bus = 2; CableLayout.WriteLine(tr, l); }
                WriteSubstationLog("-- после --", db, tr, s, log);
                // Aborting discards the inserted scheme and the bus changes, so the drawing is
                // left as it was.
                tr.Abort();
                log.AppendLine("== ok ==");
            }
            catch (System.Exception ex) { log.AppendLine("ERROR " + ex); }
            // The TEMP variable is used when set, otherwise Path.GetTempPath; UTF8Encoding(true)
            // writes a byte order mark ahead of the Cyrillic text, and this write runs after the
            // catch, so errors are logged too.
            File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_kl_diag.txt"), log.ToString(), new UTF8Encoding(true));
            doc.Editor.WriteMessage("\nDiag -> %TEMP%/nz_kl_diag.txt");
        }

        /// <summary>Диагностика нагрузок ВРУ ТП (допфайл): данные ВРУ и расчёта, без записи.</summary>
        [CommandMethod("NZ_DIAG_P182")]
        public void DiagP182()
        {
            var doc = Doc;
            var db = doc.Database;
            var log = new StringBuilder();
            try
            {
                var s = ProjectSettings.Load(db);
                using var tr = db.TransactionManager.StartTransaction();
                var plan = CableLayout.Plan(db, tr, s);
                var calc = new NetworkCalculator(NetCalc.Reference);
                // Each board fed by a bus-2 line is visited once, since lines are grouped by their
                // end id.
                foreach (var vid in plan.Lines.Where(l => l.Bus == 2).GroupBy(l => l.EndId).Select(g => g.Key).ToList())
                {
                    // Line ends that do not read as a distribution board are skipped.
                    var vru = DistributionBoard.Read(tr, vid); if (vru == null) continue;
                    // up lists the lines ending at the board (its inputs); out_ lists the lines
                    // leaving it.
                    var up = plan.Lines.Where(l => l.EndId == vid).OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
                    var out_ = plan.Lines.Where(l => l.StartId == vid).OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
                    log.AppendLine($"==== {DistributionBoard.Title(vru)} | вводы: {string.Join(", ", up.Select(l => l.Name))} | линии: {string.Join(", ", out_.Select(l => l.Name))}");
                    log.AppendLine($"ВРУ: {vru.Consumers.Count} нагр. {DescribeLoad(calc, vru.Consumers)} Режим={vru.LoadScope} Ко групп={vru.GroupKo}");
                    foreach (var l in out_)
                    {
                        var v2 = DistributionBoard.Read(tr, l.EndId);
                        if (v2 != null) log.AppendLine($"   → {DistributionBoard.Title(v2)}: {v2.Consumers.Count} нагр. {DescribeLoad(calc, v2.Consumers)}");
                    }
                    var all = new List<Consumer>(vru.Consumers);
                    // The network total adds the board's own consumers to those of each board
                    // directly downstream; boards reached by several lines are deduplicated by Id
                    // so their loads count once.
                    foreach (var v2 in out_.Select(l => DistributionBoard.Read(tr, l.EndId)).Where(v => v != null).GroupBy(v => v.Id).Select(g => g.First())) all.AddRange(v2.Consumers);
                    log.AppendLine($"Вся сеть: {DescribeLoad(calc, all)}");
                }
                // Only check rows whose second column is exactly "Нагрузки ВРУ = Расчёт КЛ" are
                // kept, and the first 3 are printed.
                var checks = CableLayout.Checks(db, tr, s).Rows.Where(r => r.Length > 1 && r[1] == "Нагрузки ВРУ = Расчёт КЛ").ToList();
                log.AppendLine($"Сверка ВРУ↔КЛ: {checks.Count} " + string.Concat(checks.Take(3).Select(r => " | " + string.Join(" ", r))));
                var results = NetCalc.CalculateAll(db, tr, s);
                var inputs = CableLayout.BuildInputs(db, tr, s, plan);
                // Results and inputs are paired by index up to the shorter list, so the pairing
                // relies on both lists being in the same line order.
                for (int i = 0; i < Math.Min(results.Count, inputs.Count); i++)
                {
                    var ci = inputs[i]; var res = results[i];
                    if (!ci.LineName.StartsWith("КЛ1.")) continue;
                    var step0 = res.Segments.FirstOrDefault();
                    // With no segments, the first-segment fields print empty, and DefaultIfEmpty
                    // makes maxKw 0.
                    log.AppendLine($"Расчёт {ci.LineName}: Idx а0={step0?.CurrentA:F1} Kw={step0?.Load.Kw:F1} maxKw={res.Segments.Select(x => x.Load.Kw).DefaultIfEmpty(0).Max():F1} idle={(ci.IdleText.Length > 0 ? ci.IdleText : "нет")}");
                }
                tr.Commit(); log.AppendLine("== ok ==");

                // The load of a set of consumers by the project's method and growth.
                string DescribeLoad(NetworkCalculator c, List<Consumer> list)
                {
                    // The local function captures s, so every load uses the project's load method
                    // and growth percent.
                    var r = c.Load(list, s.LoadMethod, s.GrowthPercent);
                    return $"{App.Num(r.Kw, "0.0")} кВт, {App.Num(r.Kvar, "0.0")} квар, cos {App.Num(r.CosPhi, "0.00")}";
                }
            }
            catch (System.Exception ex) { log.AppendLine("ERROR " + ex); }
            // A different file name from the other command keeps the two logs from overwriting
            // each other.
            File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_kl_diag2.txt"), log.ToString(), new UTF8Encoding(true));
            doc.Editor.WriteMessage("\nDiag -> %TEMP%/nz_kl_diag2.txt");
        }
    }
}
