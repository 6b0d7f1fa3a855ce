/*
 * Two AutoCAD self-test commands that drive the cable-layout model of the open drawing and write a
 * UTF-8 log to the temp folder. SelfTestKl2 works in three transactions. The first checks two
 * existing lines, adds a load and runs the 0.4 kV calculation. The second deep-clones the lines,
 * their shared trench and crossing mark, then shifts the clones. The third syncs the layout and
 * checks that the clones got their own names, numbers, membership and lengths. SelfTestEk1 uses
 * one transaction to fill feed, outgoing-line and board data for a one-line scheme. Both end the
 * log with a success or error marker, which the editor message reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Any failed check throws and skips the remaining steps; an open, uncommitted transaction is
    /// disposed and its changes are dropped.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_KL2")]
    public void SelfTestKl2() //dosymvol-ignore:C# command method; invoked from the AutoCAD command line, never called from code
    {
        var doc = Doc; var db = doc.Database;
        var sb = new System.Text.StringBuilder();
        try
        {
            // The same settings object feeds Plan, Write, CalculateAll and Sync throughout the
            // test.
            var settings = ProjectSettings.Load(db);
            ObjectId trenchId, copyLine1, copyLine2, crossingId, endId;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // This plan is built before anything changes. First throws if no line carries the
                // expected mark, and the catch below logs it.
                var plan0 = CableLayout.Plan(db, tr, settings);
                var line1 = plan0.Lines.First(l => string.Equals(l.Mark, ExcelGkmMatcher.TestL1Lk1, StringComparison.OrdinalIgnoreCase));
                var line2 = plan0.Lines.First(l => string.Equals(l.Mark, ExcelGkmMatcher.TestL1Lg3, StringComparison.OrdinalIgnoreCase));
                copyLine1 = line1.Id; copyLine2 = line2.Id;
                // TerminalText is added to the message to show what the start actually resolves to
                // when it is not a feed.
                var start = FeedChecks.Read(tr, line1.StartId)
                    ?? throw new InvalidOperationException("не открылась ТП как начало; " +
                        CableLayout.TerminalText(tr, line1.StartId, "начало"));
                var end = DistributionBoard.Read(tr, line1.EndId)
                    ?? throw new InvalidOperationException("не открылся ВРУ как конец");
                // Both lines must start at the same feed, so that the clones are later judged
                // against one source.
                if (line2.StartId != start.Id) throw new InvalidOperationException("Л2: ТП её начало — дубль считается от той же ТП");
                // The end board must have no pole attached, must be cabled, and its cable mark and
                // section must equal line1's.
                if (!end.PoleId.IsNull || !end.Cable || end.CableMark != line1.Mark || end.Section != line1.Section)
                    throw new InvalidOperationException("после перезаписи столбик не освободился или кабель не вписан: " + end.WireText + " / " + line1.CableText(CableLayout.Reference));
                endId = end.Id;
                // A calculation-blocked reason must be reported for line1 here. The check matches
                // only a substring of that reason.
                if (!CableLayout.NoCalcReason(tr, plan0, line1).Contains("партии СИП"))
                    throw new InvalidOperationException("расчёт должен быть закрыт чертежом СИП на чужих столбах: " + CableLayout.NoCalcReason(tr, plan0, line1));
                // A 3-phase 30 kW consumer is added and written to the board before CalculateAll,
                // so the calculation sees a load.
                end.Consumers.Add(new Core.Loads.Consumer { Kind = Core.Loads.ConsumerKind.Power263, Name = "бытовой спарка", Phases = 3,
                    PowerKw = 30, CosPhi = CoaxialDupShare, Source = "Excel", ParticipationK = 1 });
                DistributionBoard.Write(db, tr, end, settings);
                var calc = NetCalc.CalculateAll(db, tr, settings);
                // SingleOrDefault throws on its own when there are two or more results; the custom
                // message covers only the zero-result case.
                var result = calc.SingleOrDefault() ?? throw new InvalidOperationException($"расчёт КЛ-0,4 вернул не один лист: {calc.Count}");
                var seg = result.Segments.Single();
                // The result name must start with "Л1:" plus the feed name, the current must be
                // positive, and an allowable current must be present.
                if (!result.LineName.StartsWith("Л1:" + start.Name)
                    || seg.CurrentA <= 0 || !seg.AllowableA.HasValue)
                    throw new InvalidOperationException($"расчет линии: исход {result.LineName} ток {seg.CurrentA:0.#} допустимый {seg.AllowableA}");
                sb.AppendLine($"КЛ-0,4: {result.LineName}, {seg.WireText}, {seg.LengthM:0.#} м, I={seg.CurrentA:0.#} A, доп.={seg.AllowableA:0.#} A, Δu={seg.DeltaUPercent:0.00}%");
                // Adds a laying mark running from x=60 to x=70 at y=SameAxisM; WriteLine stores it
                // on the line entity.
                line1.Laying.Add(new LayingMark { Start = new Point2d(60, SameAxisM), End = new Point2d(70, SameAxisM), Kind = "bv" });
                CableLayout.WriteLine(tr, line1);
                // The trench with exactly two members and the drawing's single crossing mark are
                // captured so that they are cloned together with both lines.
                trenchId = plan0.Trenches.First(t => t.Members.Count == 2).Id;
                crossingId = CrossingMarks.All(db, tr).Single().Id;
                tr.Commit();
            }
            // Maps each original ObjectId to its clone's id; the third transaction looks up copies
            // through it.
            var copies = new Dictionary<ObjectId, ObjectId>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var map = new IdMapping();
                // DeepCloneObjects places the clones in model space; the last argument is false.
                db.DeepCloneObjects(new ObjectIdCollection(new[] { copyLine2, copyLine1, trenchId, crossingId }),
                    SymbolUtilityServices.GetBlockModelSpaceId(db), map, false);
                // Only primary, cloned pairs are kept, meaning the four requested objects and not
                // dependents pulled along. Each is moved 200 units along Y.
                foreach (IdPair p in map)
                    if (p.IsPrimary && p.IsCloned)
                    {
                        copies[p.Key] = p.Value;
                        ((Entity)tr.GetObject(p.Value, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(0, 200, 0)));
                    }
                tr.Commit();
            }
            // Checked after commit, so a short clone count still leaves the committed clones in
            // the drawing.
            if (copies.Count != 4) throw new InvalidOperationException($"клонирование линии должно дать 4 объекта: {copies.Count}");
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Before Sync, the raw clone must carry the Copied flag and have null start and
                // end terminals.
                var line1 = CableLayout.ReadLine(tr, copies[copyLine1]);
                if (!line1.Copied || !line1.StartId.IsNull || !line1.EndId.IsNull) throw new InvalidOperationException("копия линии не помечена как копия");
                // The report from this first Sync is logged at the end.
                var report = CableLayout.Sync(db, tr, settings); var plan = CableLayout.Plan(db, tr, settings);
                var c1 = plan.Line(copies[copyLine1]); var c2 = plan.Line(copies[copyLine2]);
                // After Sync the copy must lose its Copied flag, neither copy may keep the name
                // "Л?", and no two line names may coincide.
                if (c1.Copied || c1.Name == "Л?" || c2.Name == "Л?"
                    || plan.Lines.Select(l => l.Name).Distinct().Count() != plan.Lines.Count)
                    throw new InvalidOperationException("исходы: " + string.Join(", ", plan.Lines.Select(l => l.Name)));
                if (!c1.StartId.IsNull || !c1.EndId.IsNull) throw new InvalidOperationException("копия не разрешилась в трассу");
                // The source line must keep its original end board, and its start must still read
                // as a feed.
                var src1 = plan.Line(copyLine1);
                if (src1.EndId != endId || FeedChecks.Read(tr, src1.StartId) == null)
                    throw new InvalidOperationException("узлы линии разошлись между сборками");
                // The cloned trench must hold exactly the two cloned lines and must have a name
                // different from the original trench.
                var copiedTrench = plan.Trenches.First(t => t.Id == copies[trenchId]);
                if (copiedTrench.Members.Count != 2 || !copiedTrench.Members.Contains(c2.Id) || !copiedTrench.Members.Contains(c1.Id)
                    || copiedTrench.Name == plan.Trenches.First(t => t.Id == trenchId).Name)
                    throw new InvalidOperationException($"копии двойного дубля: {copiedTrench.Name}, членов {copiedTrench.Members.Count}");
                // The cloned crossing must get a different number and must reference both cloned
                // lines.
                var keptCrossing = CrossingMarks.Read(tr, copies[crossingId]);
                if (keptCrossing.Number == CrossingMarks.Read(tr, crossingId).Number
                    || keptCrossing.Lines.Count != 2 || !keptCrossing.Lines.Contains(c2.Id) || !keptCrossing.Lines.Contains(c1.Id))
                    throw new InvalidOperationException($"переход клона: №{keptCrossing.Number}, линий {keptCrossing.Lines.Count}");
                // Layout pieces are split by OnTrench. The copy's on-trench total must match the
                // original's within 0.01, the original's total must be at least 1.0, and the
                // off-trench total must be 4.11±0.01.
                var layout = plan.Layout[c1.Id];
                double longest = layout.Pieces.Where(p => p.OnTrench).Sum(p => p.LengthM), spur = layout.Pieces.Where(p => !p.OnTrench).Sum(p => p.LengthM);
                double popupH = plan.Layout[copyLine1].Pieces.Where(p => p.OnTrench).Sum(p => p.LengthM);
                if (Math.Abs(longest - popupH) > 0.01 || popupH < 1.0 || Math.Abs(spur - 4.11) > 0.01)
                    throw new InvalidOperationException($"физика лучей: бесскоб {longest:0.00} м, всплеск траншеи {popupH:0.00} м, спур {spur:0.00} м");
                // PipeRuns is called twice, once for the check and once for the message.
                if (CableLayout.PipeRuns(plan).Count != 4) throw new InvalidOperationException($"лучей двухточника 4, есть {CableLayout.PipeRuns(plan).Count}");
                // Segments are matched by the cloned trench's handle. Their lengths must sum to
                // 40±0.01, and none may carry a crossing note.
                var supplies = plan.Segments.Where(s => s.TrenchId == CableLayout.HandleOf(copiedTrench.Id)).ToList();
                if (Math.Abs(supplies.Sum(s => s.LengthM) - 40) > 0.01 || supplies.Any(s => s.CrossingNote.Length > 0))
                    throw new InvalidOperationException("пути копии: " + string.Join("; ", supplies.Select(s => s.LengthM.ToString("0.00") + "/пер." + s.CrossingNote)));
                // A second Sync must report nothing. A non-empty result means the first pass left
                // the layout unsettled.
                if (CableLayout.Sync(db, tr, settings).Count != 0) throw new InvalidOperationException("повторная синхронизация после клонирования не сошлась");
                sb.AppendLine("KL-2 клонирование: " + string.Join("; ", report));
                tr.Commit();
            }
            // This marker is reached only if every check passed; the editor message searches for
            // it.
            sb.AppendLine("ИТОГ_ГОТОВО");
        }
        catch (System.Exception ex)
        {
            // ex is appended through ToString, so the log gets the exception type, message and
            // stack trace.
            sb.AppendLine("ИТОГ_ОШИБКА: " + ex);
        }
        // Written whether the test passed or failed, overwriting the previous run. The path falls
        // back to GetTempPath when TEMP is unset, and the UTF-8 encoding writes a BOM.
        System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetTempPath(), "nz_kl2_result.txt"),
            sb.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nРезультат: " + (sb.ToString().Contains("ИТОГ_ГОТОВО") ? "готово" : "ошибка") + ".\n");
    }

    /// <summary>
    /// Writes data without checking results afterward. Every change sits in one transaction
    /// committed only at the end.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_EK1")]
    public void SelfTestEk1() //dosymvol-ignore:C# command method; invoked from the AutoCAD command line, never called from code
    {
        var doc = Doc; var db = doc.Database;
        var sb = new System.Text.StringBuilder();
        try
        {
            var settings = ProjectSettings.Load(db);
            // A using declaration means the transaction is disposed when the try block exits, so a
            // throw before Commit writes nothing.
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, settings);
            // Single requires exactly one feed in the drawing.
            var tp = FeedChecks.All(db, tr).Single();
            var lines = EkScheme.LinesOf(plan, tp);
            // The failure message lists every line in the plan with its mark and start, for
            // diagnosing which line did not attach.
            if (lines.Count != 3) throw new InvalidOperationException($"К линий исхода ТП 1: {lines.Count} — должно стать линий " + string.Join(", ", plan.Lines.Select(l => l.Name + ": " + l.Mark + " от " + (l.StartId.IsNull ? "—" : CableLayout.TerminalText(tr, l.StartId, "—")))));
            // Both transformer keys point to the first 25 kVA reference transformer; First throws
            // if there is none.
            var tr25 = App.Reference.Transformers.First(t => t.SnKva == 25);
            tp.TransformerKey = tr25.Key; tp.Transformer2Key = tr25.Key;
            tp.InputKind = "disconnector";
            tp.InputA = 400;
            FeedChecks.Write(db, tr, tp, settings);
            // Lines are picked by their current marks before the loop below renames them.
            var l1 = lines.First(l => l.Mark == "КЛ-0,4-1");
            var l2 = lines.First(l => l.Mark == "КЛ-0,4-2");
            var l3 = lines.First(l => l.Mark == "КЛ-0,4-3");
            // l1 and l2 must end at the same board, and l3 must end at a different one. end2 is
            // read only when end was found.
            var end = l1.EndId == l2.EndId ? DistributionBoard.Read(tr, l1.EndId) : null;
            var end2 = end != null ? DistributionBoard.Read(tr, l3.EndId) : null;
            if (end == null || end2 == null || end2.Id == end.Id)
                throw new InvalidOperationException("резерв двух разъединителей и их узловые концевые высотки не сошлись");
            // l1 and l2 get the same cable, feeder, switch and meter setup and differ only in bus:
            // l1 goes on bus 1 and l2 on bus 2.
            foreach (var l in new[] { l1, l2 })
            {
                l.Mark = "КЛ-0,4-1";
                l.Cores = 4; l.Section = 35;
                l.Bus = l == l1 ? 1 : 2;
                l.Feeder = new FeederData { ApparatusType = "disconnector", NominalA = 125 };
                l.SwitchOn = true;
                l.SwitchType = "Ввод";
                l.SwitchA = 100;
                l.Meter = new OneLineMeter
                {
                    Place = "снаружи", MeterType = "НАЛ-8.1",
                    CabinetText = "РУЭ трехфазный или Щ-1 (3 колодки ТТ, нулевая накоротко)",
                    HeadLaying = "СИП-2, дуплет к «Меркурий 231»", HeadLengthM = GeoCorridorM,
                    Input = new OneLineDevice { Kind = "disconnector", Type = "Ввод", NominalA = 100 },
                    After = new OneLineDevice { Kind = "fuse", Type = "disconnector", NominalA = 80 }
                };
                l.HeadMark = "2 аб 4х35";
                l.HeadCores = 4; l.HeadSection = 35;
            }
            // The two lines on the shared board reference each other as reserve.
            l1.ReserveId = l2.Id; l2.ReserveId = l1.Id;
            // l3 gets the same mark but a 16 mm² section on bus 1, with the switch off, an
            // automatic feeder and metering through current transformers.
            l3.Mark = "КЛ-0,4-1";
            l3.Cores = 4; l3.Section = 16; l3.Bus = 1;
            l3.SwitchOn = false;
            l3.Feeder = new FeederData { ApparatusType = "automatic", NominalA = 63 };
            l3.Meter = new OneLineMeter { Place = "в под. помещении", ViaCt = true, CtRatio = "50/5", CtClass = "0.2S", MeterType = "НАЛ-8.1" };
            // Every edited line is persisted before the boards are written.
            foreach (var l in lines) CableLayout.WriteLine(tr, l);
            // Both boards are renamed and given one 3-phase consumer each, 30 kW and 12 kW
            // respectively.
            end.Name = "потр.0,4 кВ";
            end.Consumers.Add(new Ixdavel.Core.Loads.Consumer { Kind = Core.Loads.ConsumerKind.Power263, Name = "9 ВРУ",
                Phases = 3, PowerKw = 30, CosPhi = 0.92, Source = "Excel", ParticipationK = 1 });
            end2.Name = "ВРУ 2";
            end2.Consumers.Add(new Ixdavel.Core.Loads.Consumer { Kind = Core.Loads.ConsumerKind.Power263, Name = "потребитель 2",
                Phases = 3, PowerKw = 12, CosPhi = CoaxialDupShare, Source = "Excel", ParticipationK = 1 });
            DistributionBoard.Write(db, tr, end, settings);
            DistributionBoard.Write(db, tr, end2, settings);
            tr.Commit();
            sb.AppendLine("ЭК-1: данные записаны");
            sb.AppendLine("ИТОГ_ГОТОВО");
        }
        catch (System.Exception ex)
        {
            sb.AppendLine("ИТОГ_ОШИБКА: " + ex);
        }
        // Same logging pattern as the KL2 test, written to its own file name.
        System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetTempPath(), "nz_ek1_result.txt"),
            sb.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nРезультат: " + (sb.ToString().Contains("ИТОГ_ГОТОВО") ? "готово" : "ошибка") + ".\n");
    }
}
