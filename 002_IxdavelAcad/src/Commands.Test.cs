/*
 * Builds a plain-text diagnostic report about the open drawing and writes it next to the drawing
 * file, or to the temp folder when the drawing's path has no directory. The base section lists the
 * project settings and, for each TP, its feeder lines, the calculation inputs tied to that TP and
 * the line weights. Environment variables equal to exactly "1" turn on extra sections:
 * NZTEST_INLINE checks labels, tables and connections, NZTEST_INLINE or NZTEST_HOUSE adds
 * house-label geometry plus a frame script, and NZTEST_PLAN draws the summary schemes and writes
 * an overlay script. Each section opens its own transactions in a fixed order, and some of them
 * commit real edits to the drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Диагностический отчёт по чертежу: настройки, TP, линии, калькул; пишется в nzn_test_out.txt рядом с чертежом.
    /// Переменные окружения NZTEST_INLINE, NZTEST_HOUSE и NZTEST_PLAN добавляют проверки выносок, домов и сводных схем.</summary>
    private static void WriteReports()
    {
        StringBuilder report = new();
        Database db = Doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        // Settings are read outside the try block, so a failure here escapes the method and no
        // report file gets written.
        report.AppendLine($"чертёж={db.Filename}; полный TP={s.IsComplete}");
        report.AppendLine($"высота текста на плане {s.TextHeightM} м; " +
                          $"диаметр стойки {s.PoleDiameterM} м; масштаб «земли» {s.GroundSymbolScale}; " +
                          $"подписи пролётов {s.LineNameSpans}; способ нагрузки {s.LoadMethod}; " +
                          $"подпись дома {s.HouseLabelStyle}");
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // FeedChecks.All is enumerated here only to count it; the loop below enumerates it
                // again.
                report.AppendLine($"трасс TP в чертеже {FeedChecks.All(db, tr).Count()}, всех контуров {Drawing.AllRoutes(db, tr).Count()}");
                // Inputs are built once for all TPs and then split per TP by source handle in the
                // loop below.
                List<CalcInput> inputs = NetCalc.BuildInputs(db, tr, s);

                foreach (TpRecord tp in FeedChecks.All(db, tr))
                {
                    report.AppendLine($"  TP «{tp.Name}» #{tp.Id.Handle}: линии {string.Join(";", FeedChecks.FeederLines(db, tr, tp.Id, s).Select(DelegateCache.Instance.FormatTpLine))}");
                    // A calculation input belongs to this TP when its source is the TP's handle
                    // (as EkScheme.Calc picks a TP's inputs).
                    foreach (CalcInput input in inputs.Where(candidate => candidate.SourceId == CableLayout.HandleOf(tp.Id)))
                    {
                        // Reads Nodes[0], so each input of a TP must have at least one node.
                        report.AppendLine($"    {input.LineName}: {input.Kind} ({input.Nodes.Count} уз.) от «{input.Nodes[0].Name}» ключ {input.LineKey}");
                    }

                    report.AppendLine("    Калькул линий: " + string.Join(";", BuildSchemeLines(db, tr, s, tp).Select(DelegateCache.Instance.GetTupleWeight)));
                }

                // The committed transaction leaves the drawing as the later sections expect to
                // find it.
                tr.Commit();
            }

            if (Environment.GetEnvironmentVariable("NZTEST_INLINE") == "1")
            {
                Labels.EnsureBlock(db);
                // Each step is timed outside any transaction. MeasureElapsedMs returns the elapsed
                // milliseconds of the delegate it runs.
                long matchMs = MeasureElapsedMs(() => DrawingStore.Match(db));
                long mapMs = MeasureElapsedMs(() => Labels.Map(db));
                long layerMs = MeasureElapsedMs(() => Protocol.EnsureLayer(db));
                // The global:: prefix makes Report resolve from the root namespace, so no nearer
                // member named Report can be picked.
                long reportMs = MeasureElapsedMs(() => global::Ixdavel.Acad.Report.Build(db, null));
                report.AppendLine($"шаги до транзакции: сопоставление {matchMs} мс, карта {mapMs} мс, слой протокола {layerMs} мс, отчёт без окружения {reportMs} мс");
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Labels are synced and committed in their own transaction before the protocol
                    // is collected, so Collect sees the synced labels.
                    Labels.Sync(db, tr, s);
                    tr.Commit();
                }

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    int remarkCount;
                    // Only remarks flagged Info are written.
                    foreach (Remark remark in Protocol.Collect(db, tr, s, out remarkCount).Where(r => r.Info))
                    {
                        report.AppendLine($"  протокол [{(remark.Info ? "инф" : "пробел")}]: {remark.Text}");
                    }

                    List<CalcResult> results = NetCalc.CalculateAll(db, tr, s);
                    foreach (SubstationResult? substation in NetCalc.Substations)
                    {
                        // Keeps only table rows whose first and fourth cells equal the two given
                        // literals.
                        foreach (string[]? row in LoadTable(substation, NetCalc.Reference.ULineKv).Rows.Where(cells => cells[0] == "интерпол" && cells[3] == "экстра"))
                        {
                            report.AppendLine($"  Uлин{substation.Name} {row[0]}");
                        }
                    }

                    // Keyed by table title. The count printed next compares the number of titles
                    // with the total number of object ids placed under them.
                    Dictionary<string, (Point3d Mid, List<ObjectId> Ids)> placed = GetPlacedTables(db);
                    report.AppendLine($"листы: калькул {s.CalcTableKinds}, внутри отмен {s.CalcTableOff}; линии {placed.Keys.Count}, а объектов контуров {placed.Values.Sum(entry => entry.Ids.Count)}");
                    // Only blocks without a heading are searched for rows of the one line named by
                    // the literal.
                    foreach (Dialogs.ReportBlock? block in CalcReport(results, s, false, false).Where(b => b.Heading == null))
                    {
                        foreach (string[]? row in block.Rows.Where(cells => cells[0] == "Л-3015 L1"))
                        {
                            report.AppendLine($"  {string.Join(" ", row)}");
                        }
                    }

                    // Pole numbers accepted by StreetTable.CandidateLine are listed in
                    // NaturalComparer order.
                    report.AppendLine("выбросы подрядчика в сводке: " + string.Join(";", Drawing.ReadPoles(db, tr)
                        .Select(pole => pole.Number).Where(number => StreetTable.CandidateLine(number)).OrderBy(number => number, NaturalComparer.Instance)));
                    // Collects every non-erased block reference in model space once, so the
                    // overlap check below does not reopen objects.
                    List<BlockReference> blocks = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>()
                        .Where(id => !id.IsErased).Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().ToList();
                    // Groups blocks by the object each one links to, so a block is compared only
                    // with other blocks that share its link.
                    var labelsByPole = blocks.Where(b => !b.IsErased).ToLookup(b => NzStore.ReadLink(tr, b), b => b);
                    int total, hits, overlaps;
                    total = hits = overlaps = 0;
                    List<string> hitPoles = new();
                    // A pair of blocks with the same link is visited from both sides. hits uses
                    // the label's sheet extents when BlockExtents returns a value, and overlaps
                    // uses its geometric extents.
                    foreach (BlockReference? mark in blocks.Where(b => !b.IsErased))
                    {
                        total++;
                        ObjectId poleId = NzStore.ReadLink(tr, mark);
                        Extents3d markExtents = mark.GeometricExtents;
                        foreach (BlockReference? label in labelsByPole[poleId].Where(l => l.ObjectId != mark.ObjectId))
                        {
                            if (Labels.BlockExtents(tr, label) is Extents3d sheetExtents)
                            {
                                if (ExtentsOverlap(markExtents, sheetExtents))
                                {
                                    hits++;
                                    // Records the linked pole's number, or "?" when no pole record
                                    // is read for that id.
                                    hitPoles.Add(Drawing.ReadPole(tr, poleId)?.Number ?? "?");
                                }
                            }

                            if (ExtentsOverlap(markExtents, label.GeometricExtents))
                            {
                                overlaps++;
                            }
                        }
                    }

                    report.AppendLine($"  выноски опор: труб {total}, попали {hits}{(hitPoles.Count > 0 ? $" [{string.Join(";", hitPoles)}]" : "")}, поверх {overlaps}");
                    foreach (CalcResult? result in results)
                    {
                        // Shows the Ik1A of the last segment, or a dash when there are no segments
                        // or the value is null, plus at most three problems.
                        report.AppendLine($"  {result.LineName}: Iк {(result.Segments.Count > 0 && result.Segments[result.Segments.Count - 1].Ik1A is double lastIk ? App.Num(lastIk, "0.###") : "—")} Problems={(result.Problems.Count == 0 ? "нет" : string.Join("|", result.Problems.Take(3)))}");
                    }

                    List<ConnectionsWindow.Item> items = BuildConnectionItems(db, tr, s, null, null);
                    report.AppendLine($"присоединения: дома {items.Count}, ВРУ {items.Count(DelegateCache.Instance.IsVruItem)}, не ВРУ {items.Count(DelegateCache.Instance.IsNonVruItem)}, к линии {items.Count(DelegateCache.Instance.HasPrimaryMatch)}, к соседу {items.Count(DelegateCache.Instance.HasSecondaryMatch)}, Iк {items.Count(DelegateCache.Instance.HasIkPrefix)}");
                    // Lists at most the first eight items that match HasIkPrefixOrPrimary.
                    foreach (ConnectionsWindow.Item? item in items.Where(DelegateCache.Instance.HasIkPrefixOrPrimary).Take(8))
                    {
                        report.AppendLine($"    нет {item.Line} опора {item.Pole}, {item.Street}, {item.Number} ({item.Project}/{item.Duty}) {item.Kind}");
                    }

                    // The route ids are copied to a list before DescribeRoute runs for each one.
                    foreach (ObjectId routeId in Drawing.AllRoutes(db, tr).Where(id => !id.IsErased).Cast<ObjectId>().ToList())
                    {
                        foreach (Dictionary<string, object> props in Props.DescribeRoute(routeId))
                        {
                            // A missing or non-string Type property becomes "", so the prefix and
                            // suffix tests below simply fail for it.
                            string type = props.TryGetValue(Props.Type, out object? typeValue) ? typeValue as string ?? "" : "";
                            // Only route entries whose type starts or ends with one of the four
                            // fixed fragments are reported.
                            if (type.StartsWith("дуб", StringComparison.Ordinal) || type.StartsWith("пере", StringComparison.Ordinal) || type.EndsWith("гороД", StringComparison.Ordinal) || type.EndsWith("опуски", StringComparison.Ordinal))
                            {
                                // Next is formatted with the invariant culture, or shown as "?"
                                // when the property is absent.
                                report.AppendLine($"    {routeId.Handle} {type} -> {(props.TryGetValue(Props.Next, out object? nextValue) ? Convert.ToString(nextValue, CultureInfo.InvariantCulture) : "?")}");
                            }
                        }
                    }

                    foreach (string title in placed.Keys)
                    {
                        report.AppendLine($"    подложка у «{title}»");
                    }

                    // Each calculation document is matched by exact title against the tables found
                    // in the drawing.
                    foreach ((string _, string _, DocTable doc) in Documents.CalcParts(results, s, false))
                    {
                        report.AppendLine($"  том-2 {doc.Title}: подложка {(placed.ContainsKey(doc.Title) ? "есть" : "НЕТ")}");
                    }

                    // Abort rolls back whatever this transaction changed, so this section only
                    // reads from the drawing.
                    tr.Abort();
                }

                // These values carry the moved label and its pre-sync position and tip into the
                // sync check that follows.
                ObjectId planId = ObjectId.Null;
                Point3d planPosition = default;
                Point3d planTip = default;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        // Takes the first non-erased insert in model space whose stored kind is
                        // LabelKind and then stops.
                        if (!id.IsErased && id.ObjectClass.DxfName == Config.InsertDxf && tr.GetObject(id, OpenMode.ForRead) is BlockReference candidate &&
                            NzStore.Kind(tr, candidate) == NzStore.LabelKind)
                        {
                            planId = id;
                            break;
                        }
                    }

                    if (planId.IsNull == false)
                    {
                        BlockReference plan = (BlockReference)tr.GetObject(planId, OpenMode.ForWrite);
                        // Moves the label 3 m up in +Y. This edit is committed and stays in the
                        // drawing.
                        plan.TransformBy(Matrix3d.Displacement(new Vector3d(0, s.ToUnits(3), 0)));
                        planPosition = plan.Position;
                        // A null tip point becomes the default point, which is the origin.
                        planTip = Labels.GetTipPoint(plan) ?? default;
                    }

                    tr.Commit();
                }

                if (planId.IsNull == false)
                {
                    // The timing includes starting and committing the sync transaction.
                    long syncMs = MeasureElapsedMs(() => { using Transaction syncTr = db.TransactionManager.StartTransaction(); Labels.Sync(db, syncTr, s); syncTr.Commit(); });
                    using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        BlockReference plan = (BlockReference)tr.GetObject(planId, OpenMode.ForRead);
                        // Answers yes when, after the sync, the block lies within 0.01 m of where
                        // it was moved. The tip shift is converted to metres with MetersPerUnit,
                        // or a factor of 1 when that is null.
                        report.AppendLine($"плитка за {syncMs} мс ушла следом: {(plan.Position.DistanceTo(planPosition) < s.ToUnits(0.01) ? "да" : "НЕТ")}, выноска {App.Num((Labels.GetTipPoint(plan).GetValueOrDefault() - planTip).Length * (s.MetersPerUnit ?? 1), "0.##")} м");
                    }
                }
            }

            if (Environment.GetEnvironmentVariable("NZTEST_INLINE") == "1" || Environment.GetEnvironmentVariable("NZTEST_HOUSE") == "1")
            {
                using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    StringBuilder script = new();
                    int unseen = 0;
                    int seen = 0;
                    int framed = 0;
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        // The `is ... or ...` pattern binds before &&, so the DXF-name test and
                        // the house-kind test must both hold.
                        if (!id.IsErased && id.ObjectClass.DxfName is Config.InsertDxf or Config.PolylineDxf && NzStore.Kind(tr, (Entity)tr.GetObject(id, OpenMode.ForRead)) == Config.KindHouseMark)
                        {
                            Entity house = (Entity)tr.GetObject(id, OpenMode.ForRead);
                            // Only block references are tested with Unseenable; a house drawn any
                            // other way always counts as seen.
                            if (house is BlockReference flagged && Labels.Unseenable(tr, flagged))
                            {
                                unseen++;
                            }
                            else
                            {
                                seen++;
                            }

                            PoleRecord? pole = Drawing.ReadPole(tr, NzStore.ReadLink(tr, house));
                            (ObjectId Id, string Text, bool Plain)? label = HouseLabels.FindLabelText(db, tr, pole?.Id ?? ObjectId.Null);
                            // Counts the label text's CRLF-separated lines, or 0 when no label
                            // text is found for the pole.
                            report.AppendLine($"  дом {pole?.Number ?? "?"} {(house is BlockReference ? "блок" : "выноска")}: заговаривает {(label.HasValue ? label.Value.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length : 0)}");
                            if (house is BlockReference labelBlock)
                            {
                                Extents3d? sheetExtents = Labels.BlockExtents(tr, labelBlock);
                                // Every point is written as an offset from the linked pole through
                                // FormatOffsetFromPole.
                                report.AppendLine($"    мир ({FormatOffsetFromPole(labelBlock.Position, pole)})/виден {Labels.IsFlippedFlagSet(labelBlock)}/" +
                                                  $"невид ({(Labels.GetTipPoint(labelBlock) is Point3d tip ? FormatOffsetFromPole(tip, pole) : "—")})/" +
                                                  $"лист {(sheetExtents is Extents3d sheet ? FormatOffsetFromPole(sheet.MinPoint, pole) + ".." + FormatOffsetFromPole(sheet.MaxPoint, pole) : "—")}");
                                foreach (ObjectId attributeId in labelBlock.AttributeCollection)
                                {
                                    AttributeReference? attribute = tr.GetObject(attributeId, OpenMode.ForRead) as AttributeReference;
                                    if (attribute != null && attribute.IsMTextAttribute)
                                    {
                                        using MText? text = attribute.MTextAttribute;
                                        string attributeExtents;
                                        // Extents can throw for some attributes; that attribute is
                                        // then shown as a fixed failure marker and the listing
                                        // goes on.
                                        try
                                        {
                                            Extents3d extents = attribute.GeometricExtents;
                                            attributeExtents = FormatOffsetFromPole(extents.MinPoint, pole) + ".." + FormatOffsetFromPole(extents.MaxPoint, pole);
                                        }
                                        catch
                                        {
                                            attributeExtents = "(сбой)";
                                        }

                                        report.AppendLine($"    атс ({FormatOffsetFromPole(attribute.Position, pole)}, goал {attribute.Justify}, {FormatOffsetFromPole(attribute.AlignmentPoint, pole)}) {attributeExtents} слова: mt ({FormatOffsetFromPole(text.Location, pole)}, {text.Attachment}); слово {FormatOffsetFromPole(text.GeometricExtents.MinPoint, pole)}..{FormatOffsetFromPole(text.GeometricExtents.MaxPoint, pole)}");
                                    }
                                }
                            }
                            else if (house is MLeader leader)
                            {
                                report.AppendLine($"    макет {FormatOffsetFromPole(leader.TextLocation, pole)}");
                            }

                            // framed is incremented for every house, even when the pole is null,
                            // so only houses among the first 20 can get a frame. The first house
                            // gets number 1 in the script; at the 21st, 20 < 20 fails.
                            if (framed++ < 20 && pole != null)
                            {
                                try
                                {
                                    // The frame covers both the house and its pole, with a 4 m
                                    // margin added on every side.
                                    Extents3d frame = house.GeometricExtents;
                                    frame.AddPoint(pole.Position);
                                    double margin = s.ToUnits(4);
                                    // Slashes in the pole number become hyphens for the image
                                    // name, so pole "12/3" is written as "12-3".
                                    script.AppendLine($"RECTANG {FormatRounded3(frame.MinPoint.X - margin)},{FormatRounded3(frame.MinPoint.Y - margin)} {FormatRounded3(frame.MaxPoint.X + margin)},{FormatRounded3(frame.MaxPoint.Y + margin)} _\nCHANGE L {framed} \"\" LAYER 0 CLOSE\n!ZOOM S 16;IMG doc/sites/nzn_house_combat/{pole.Number.Replace('/', '-')}");
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // Printed once, after every house has been counted.
                    report.AppendLine($"непокор: {unseen}/{seen}");
                    {
                        string? dir = Path.GetDirectoryName(db.Filename);
                        // The script is written as UTF-8 without a byte-order mark.
                        File.WriteAllText(Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nzn_house_labels.txt"), script.ToString(), new UTF8Encoding(false));
                    }
                }
            }

            if (Environment.GetEnvironmentVariable("NZTEST_PLAN") == "1")
            {
                StringBuilder script = new();
                // Schemes are placed 300 m to the right of the drawing extents, with X clamped at
                // 0, and start at the top of the extents.
                double x = Math.Max(db.Extmax.X, 0) + s.ToUnits(300);
                double y = db.Extmax.Y;
                int sheetNo = 0;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    NetCalc.CalculateAll(db, tr, s);
                    foreach (TpRecord tp in FeedChecks.All(db, tr).ToList())
                    {
                        List<(CalcInput In, CalcResult Res)> lines = BuildSchemeLines(db, tr, s, tp);
                        // A TP without scheme lines produces no sheet and does not move y.
                        if (lines.Count == 0)
                        {
                            continue;
                        }

                        // Each TP is drawn twice, once with kind 0 and once with kind 2.
                        int[] kinds = { 0, 2 };
                        for (int i = 0; i < kinds.Length; i++)
                        {
                            int kind = kinds[i];
                            // Ids already in the current space are saved before drawing, so the
                            // new entities are found as the difference.
                            HashSet<ObjectId> before = new(((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>());
                            DrawSchemeAt(db, tr, s, tp, lines, lines.Select(line => line.Res.LineName).ToList(), kind, new Point3d(x, y, 0), false);
                            Extents3d? drawn = null;
                            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead))
                            {
                                if (!before.Contains(id) && tr.GetObject(id, OpenMode.ForRead) is Entity entity)
                                {
                                    try
                                    {
                                        Extents3d entityExtents = entity.GeometricExtents;
                                        // Extents3d is a struct, so AddExtents works on the copy
                                        // and the result has to be stored back into drawn.
                                        if (drawn is Extents3d sum)
                                        {
                                            sum.AddExtents(entityExtents);
                                            drawn = sum;
                                        }
                                        else
                                        {
                                            drawn = entityExtents;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            if (drawn is Extents3d area)
                            {
                                // sheetNo grows only when something was drawn, so the first drawn
                                // scheme is sheet 1 whatever its kind.
                                string sheetName = $"т{++sheetNo} {(kind == 0 ? "оп" : "до")}";
                                // FormattableString.Invariant keeps '.' as the decimal separator
                                // in the script whatever the current culture is.
                                script.AppendLine(FormattableString.Invariant($"; {sheetName}\nRECTANG {area.MinPoint.X - s.ToUnits(2)},{area.MinPoint.Y - s.ToUnits(2)} {area.MaxPoint.X + s.ToUnits(2)},{area.MaxPoint.Y + s.ToUnits(2)} _\nCHANGE L \"\" LAYER 0 CLOSE"));
                                // The Scheme.Last* values describe the most recent DrawSchemeAt
                                // call, so they have to be read before the next draw.
                                report.AppendLine($"  сводка «{tp.Name}» {(kind == 0 ? "опоры" : "до")}: скрестов {Scheme.LastCrossings}, плиток {Scheme.LastTables}, плиток внахлёст {Scheme.LastTableOverlaps}");
                                int boxNo = 0;
                                foreach (Extents3d box in Scheme.LastTableBoxes)
                                {
                                    double width = box.MaxPoint.X - box.MinPoint.X;
                                    double height = box.MaxPoint.Y - box.MinPoint.Y;
                                    double pad = s.ToUnits(6);
                                    // Each table box is padded by 6 m and also widened to the left
                                    // by 15% of its width and downward by twice its height. For
                                    // width 10 and height 4 that gives minX − pad − 1.5 and minY −
                                    // pad − 8.
                                    script.AppendLine(FormattableString.Invariant($"; {sheetName} #{++boxNo}\nRECTANG {box.MinPoint.X - pad - 0.15 * width},{box.MinPoint.Y - pad - 2 * height} {box.MaxPoint.X + pad},{box.MaxPoint.Y + pad} _\nCHANGE L \"\" LAYER 0 CLOSE"));
                                }

                                // The next scheme starts 100 m below the bottom of this one.
                                y = area.MinPoint.Y - s.ToUnits(100);
                            }
                        }
                    }

                    // The commit keeps every drawn scheme in the drawing.
                    tr.Commit();
                }

                string? dir = Path.GetDirectoryName(db.Filename);
                File.WriteAllText(Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nzn_overlay.scr"), script.ToString(), new UTF8Encoding(false));
            }
        }
        catch (Exception ex)
        {
            // Any exception from the sections is added to the report. The lines already gathered
            // are kept and the file is still written.
            report.AppendLine("ошибка: " + ex);
        }

        {
            string? dir = Path.GetDirectoryName(db.Filename);
            // The report is written as UTF-8 with a byte-order mark, unlike the two script files.
            File.WriteAllText(Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nzn_test_out.txt"), report.ToString(), new UTF8Encoding(true));
        }
    }
}
