/*
 * Runs a regression pass inside the active drawing and writes the results to a text file. It first
 * makes sure the project settings are complete, then logs the look of several layers and every
 * existing route. Next it builds new test lines, a branch, a bare polyline and a distribution
 * board beyond the existing geometry. A chain of stage helpers follows, each recording rows
 * through report.LogRow. After that come status, span-state, section, circuit and vertex edits,
 * each followed by a topology sync and route summaries. Finally it overrides and restores layer
 * looks, audits model-space entities for per-object styling, and writes the check and violation
 * counts to a UTF-8 file and an editor message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Тест: с нуля генерирует рабочий чертёж ВЛИ в текущем DWG и проверяет
        /// слои, статусы линий, пролёты и сечения.
        /// Результат — отчёт во временной папке.
        /// </summary>
        private void GenerateRouteReport()
        {
            var doc = Doc;
            // The report object carries the database, the log builder and the row and violation
            // counters that every LogRow call below adds to.
            var report = new PoleTableExport();
            var db = report.db = doc.Database;
            report.log = new StringBuilder();
            // The counters are zeroed here, so the totals at the end cover only this run.
            report.badCount = 0; report.rows = 0;
            try
            {
                // The context holds the settings, the report and the ObjectIds of the lines built
                // below (lineA, lineB, branch, bare). Later steps find those objects through it.
                var ctx = new LayoutContext3();
                ctx.Report = report;
                // Layer looks are registered and Props is started before settings are loaded and
                // before any Props.Describe call further down.
                App.RegisterLayerLooks();
                Props.Start();
                var s = ctx.s = ProjectSettings.Load(db);
                // If the stored settings are incomplete, a fixed set is saved and then loaded
                // again. The rest of the run therefore uses the values Load returns from the
                // database, not the in-memory initializer.
                if (!s.IsComplete)
                {
                    s = ctx.s = new ProjectSettings
                    {
                        Wind = StringTable.Qo(),
                        Ice = StringTable.QP(),
                        BuiltUp = true,
                        MetersPerUnit = 1d,
                        Section = 35,
                    };
                    s.Save(db); s = ctx.s = ProjectSettings.Load(db);
                }
                EnsureLabelBlock(db);
                report.log.AppendLine("Файл: " + Path.GetFileName(db.Filename) + "  МСК=" + s.MetersPerUnit + StringTable.SU());
                // This is a read-only open-close transaction that is never committed. It only logs
                // each layer's colour and weight, or a not-found note.
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (var layerName in new[] { StringTable.Qy(), StringTable.Pe(), StringTable.bMU(), StringTable.bMu(), StringTable.bMV() })
                    {
                        var look = Obvovio.Acad.Drawing.LayerLook.Current(tr, db, layerName);
                        report.log.AppendLine("  слой " + layerName + ": " + (look != null ? "цв " + look.Value.Item1 + ", вес " + look.Value.Item2 : "не найден"));
                    }
                    // For each existing route it logs the handle, name, layer, colour (or
                    // bylayer), weight, length, section, status and whether the polyline has arc
                    // segments.
                    foreach (var routeId in Drawing.AllRoutes(db, tr))
                    {
                        var polyline = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                        var route = Drawing.ReadRoute(tr, routeId, s);
                        double length = polyline.Length;
                        report.log.AppendLine("  МШ " + polyline.Handle + " '" + route.LineName + "' слой " + polyline.Layer + " цв " + (polyline.Color.IsByLayer ? "bylayer" : polyline.Color.ColorIndex.ToString(CultureInfo.InvariantCulture)) + " вес " + (int)polyline.LineWeight + " длина " + length.ToString(StringTable.eY()) + " секц " + route.Section + " статус " + route.Status + " дуг=" + (polyline.HasBulges ? "да" : "нет"));
                    }
                }
                report.log.AppendLine(new string('-', 60));

                ctx.WriteReport("РЕГРЕССИЯ СТАДИЙ 1–4 (на пустом чертеже)");
                var coords = new CoordState();
                // The test origin is the right edge of the extents, clamped at zero, plus 400
                // converted by ToUnits. New objects therefore sit to the right of existing
                // geometry. y0 takes the lower extent only when min is below max, and 0 otherwise.
                coords.x0 = Math.Max(db.Extmax.X, 0) + s.ToUnits(400d);
                coords.y0 = db.Extmin.Y < db.Extmax.Y ? db.Extmin.Y : 0;
                report.log.AppendLine(FormattableString.Invariant($"линия1: x0={coords.x0} y0={coords.y0} maxSpan={s.ToUnits(300d)} maxStaggerDev={s.ToUnits(82d)}"));
                // All stage 1–4 objects are created in this one write transaction. None of them
                // persist unless Commit further down is reached.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    // Every test point comes from ctx.OffsetPoint with an offset pair relative to
                    // coords. coords is passed by ref, so the helper may update it.
                    var anc = ctx.OffsetPoint(0d, 0d, ref coords);
                    var opId = FeedChecks.Insert(db, tr, ms, anc, "Анкерная", s, false);
                    var op = FeedChecks.Read(tr, opId);
                    string message;
                    // lineA starts at the anchor pole and has three vertices, the last of which
                    // turns off the straight run. The vertex-move step later depends on this bend.
                    // The extra argument pairs a pole name with a number.
                    ctx.lineA = FeedChecks.CreateLine(db, tr, op, new[] { ctx.OffsetPoint(4d, 0d, ref coords), ctx.OffsetPoint(204d, 0d, ref coords), ctx.OffsetPoint(300d, 70d, ref coords) }, s, out message,
                        new[] { ("Монолитная опора СВ105-3", 50) });
                    Ixdavel.Core.Reference.SpanLookup spans;
                    // The spans and message out values are overwritten by each PlacePoles call and
                    // are not read afterwards.
                    Drawing.PlacePoles(db, tr, ctx.lineA, s, true, 1, out spans, out message, false, null, null, null, null, null);
                    ctx.lineB = FeedChecks.CreateLine(db, tr, op, new[] { ctx.OffsetPoint(0d, -4d, ref coords), ctx.OffsetPoint(0d, -150d, ref coords) }, s, out message,
                        new[] { ("Деревянная опора ПД11", 35) });
                    Drawing.PlacePoles(db, tr, ctx.lineB, s, true, 1, out spans, out message, false, null, null, null, null, null);
                    // The test indexes poles 2, 4 and later 6 on lineA, so the line must carry at
                    // least seven poles. A shorter list throws, and the outer catch counts that as
                    // a violation.
                    var ownPoles = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(ctx.lineA, OpenMode.ForRead), s);
                    var poleBr = ownPoles[2].Item1;
                    // The branch leaves pole 2 with a single point 60 (via ToUnits) straight up in
                    // +Y.
                    ctx.branch = Network.CreateBranch(db, tr, Drawing.ReadPole(tr, poleBr.Id), new[] { new Point3d(poleBr.Position.X, poleBr.Position.Y + s.ToUnits(60d), 0) }, s, out message, null, 4, false, false);
                    Drawing.PlacePoles(db, tr, ctx.branch, s, true, 1, out spans, out message, false, null, null, null, null, null);
                    // The bare polyline gets colour 3 and weight 0.50 set on the object itself,
                    // not by layer. Only then is it marked as a route and given the Rebuilt status
                    // title.
                    var bare = new Polyline();
                    bare.LayerId = Drawing.EnsureLayer(db, tr, StringTable.bmD(), 3); bare.ColorIndex = 3; bare.LineWeight = LineWeight.LineWeight050;
                    bare.AddVertexAt(0, new Point2d(ctx.OffsetPoint(40d, -60d, ref coords).X, ctx.OffsetPoint(40d, -60d, ref coords).Y), 0, 1, 1);
                    bare.AddVertexAt(1, new Point2d(ctx.OffsetPoint(200d, -60d, ref coords).X, ctx.OffsetPoint(200d, -60d, ref coords).Y), 0, 1, 1);
                    ctx.bare = ms.AppendEntity(bare);
                    tr.AddNewlyCreatedDBObject(bare, true);
                    Drawing.MarkRoute(tr, bare, 0, false, default(ObjectId), 4);
                    Drawing.UpdateRouteData(tr, bare, data => data["Статус линии"] = LineStatus.Title(LineStatus.Rebuilt));
                    // Labels are synced once the routes exist, and again after the distribution
                    // board is inserted.
                    Labels.Sync(db, tr, s);
                    var poleV = ownPoles[4].Item1;
                    // The board sits 15 to the right of pole 4 and CoaxialDupM below it, both
                    // converted by ToUnits. PoleId ties the board to that pole.
                    var vru = new VruRecord
                    {
                        Position = new Point3d(poleV.Position.X + s.ToUnits(15d), poleV.Position.Y - s.ToUnits(CoaxialDupM), 0),
                        Name = "Тестовое ВРУ",
                        PoleId = poleV.Id,
                        End = StringTable.Wn(),
                    };
                    vru.Consumers.Add(new Ixdavel.Core.Loads.Consumer { Kind = Ixdavel.Core.Loads.ConsumerKind.House, Name = "Тестовое ВРУ", Count = 1, SpRow = StringTable.aDp(), StpRow = StringTable.aDQ(), HeatingKw = 10 });
                    DistributionBoard.Insert(db, tr, ms, vru, s);
                    DistributionBoard.SyncLines(db, tr, s);
                    Labels.Sync(db, tr, s);
                    // Span dimensions for lineA are drawn at an offset of 6 converted by ToUnits.
                    Drawing.DrawSpanDimensions(db, tr, ctx.lineA, s, s.ToUnits(6d));
                    tr.Commit();
                }
                // Topology is synced after the commit so the following stage helpers work on the
                // new objects. Helpers that receive ctx.SyncTopology can resync after their own
                // edits.
                ctx.SyncTopology();
                // The network built here is passed to the next helper. Every other helper only
                // reports through LogRow.
                var network = BuildTestNetwork(db, s, report.LogRow, ctx.SyncTopology);
                DrawRouteAndReport(db, s, network, report.LogRow, ctx.WriteReport);
                ProcessRouteBatch(db, s, report.LogRow);
                RunKerbClearanceTest(db, s, report.LogRow);
                BuildRouteSheet(db, s, report.LogRow, ctx.SyncTopology);
                RenderSpanLabelVariants(db, report.LogRow);
                DrawPoleSketch(db, report.LogRow);
                ReportQuantities(db, report.LogRow);
                RunSoilGroupCheck(db, report.LogRow);
                ReportCableClearance(db, report.LogRow);
                BuildPoleReport(db, report.LogRow);
                ReportPoleSpans(db, report.LogRow);
                DrawPoleRoute(db, report.LogRow);
                ReportSpanLabels(db, report.LogRow);
                BuildRouteReport(db, report.LogRow);
                ReportPoleSupports(db, report.LogRow);
                ReportBlockScaling(db, report.LogRow);
                ReportErasedObjects(db, report.LogRow);
                ReportErasedRoutes(db, report.LogRow);
                DrawSpanLabelDimension(db, report.LogRow);
                BuildRoute(db, report.LogRow);
                HighlightRouteAndSync(db, report.LogRow);

                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // FindRowByPart picks, from a route's or pole's description, the row matching
                    // the given part. These rows record the current status of lineA, the bare line
                    // and pole 1.
                    report.LogRow(StringTable.bmE(), StringTable.bme(), StringTable.bmF(), FindRowByPart(Props.DescribeRoute(ctx.lineA), StringTable.bmf()));
                    report.LogRow(StringTable.bmG(), StringTable.bme(), StringTable.bmF(), FindRowByPart(Props.DescribeRoute(ctx.bare), StringTable.bmf()));
                    var pole1 = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(ctx.lineA, OpenMode.ForRead), s)[1].Item1;
                    report.LogRow(StringTable.bmg(), StringTable.bme(), StringTable.bmH(), FindRowByPart(Props.DescribePole(pole1.Id), StringTable.bmh()));
                }
                WriteRouteSummaries(db, s, StringTable.bmI(), report.LogRow, new[] { ctx.lineA, ctx.lineB, ctx.branch });
                ReportLabels(db, s, new[] { ctx.lineA }, report.LogRow);
                // The bare line's status is changed through InvokeRowFormatter, topology is
                // resynced and the line is summarized. It is then switched to a second status and
                // resynced.
                InvokeRowFormatter(Props.DescribeRoute(ctx.bare), ctx.bare, StringTable.bmf(), LineStatus.Title(StringTable.aJm()));
                ctx.SyncTopology();
                WriteRouteSummaries(db, s, StringTable.bmi(), report.LogRow, new[] { ctx.bare });
                InvokeRowFormatter(Props.DescribeRoute(ctx.bare), ctx.bare, StringTable.bmf(), LineStatus.Title(StringTable.ajD()));
                ctx.SyncTopology();

                // Layer entries are grouped by layer name and one entry per group is kept, so each
                // layer gets exactly one test look.
                var entries = Obvovio.Acad.Drawing.LayerLook.Entries(null)
                    .GroupBy<Obvovio.Acad.Drawing.LayerEntry, string>(DelegateCache.Instance.GetLayerName)
                    .Select<IGrouping<string, Obvovio.Acad.Drawing.LayerEntry>, Obvovio.Acad.Drawing.LayerEntry>(DelegateCache.Instance.GetGroupKey)
                    .ToList();
                var looks = new Dictionary<string, (short, int)>();
                // Test colours step by 10 and wrap to 11 after 240. For example, entries 1 to 24
                // get 10 to 240; the counter then reaches 250, so entry 25 gets 11 and entry 26
                // gets 21. Weight is 50 or 30 for two named layers and 9 for all others.
                short color = 10;
                foreach (var entry in entries)
                {
                    looks[entry.Layer] = (color, entry.Layer == StringTable.Qy() ? 50 : entry.Layer == StringTable.bMU() ? 30 : 9);
                    color += 10;
                    if (color > 240) color = 11;
                }
                // lineB gets its own colour and weight before the layer looks are applied, so
                // later summaries show a per-object override next to layer-driven lines.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var plB = (Polyline)tr.GetObject(ctx.lineB, OpenMode.ForWrite);
                    plB.ColorIndex = 3;
                    plB.LineWeight = LineWeight.LineWeight050;
                    tr.Commit();
                }
                Obvovio.Acad.Drawing.LayerLook.Apply(db, looks);
                // Each applied look is read back and logged next to the expected value. A layer
                // that cannot be read logs an alternative text instead.
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (var kv in looks)
                    {
                        var current = Obvovio.Acad.Drawing.LayerLook.Current(tr, db, kv.Key);
                        report.LogRow(StringTable.Text966() + kv.Key, StringTable.bmJ(),
                            $"{kv.Value.Item1}{StringTable.Text775()}{kv.Value.Item2}",
                            current.HasValue ? $"{current.Value.Item1}{StringTable.Text775()}{current.Value.Item2}" : StringTable.bmj());
                    }
                }
                WriteRouteSummaries(db, s, StringTable.bmK(), report.LogRow, new[] { ctx.lineA, ctx.lineB, ctx.branch, ctx.bare });
                // Each of the three statuses is applied in turn to lineB, the bare line and the
                // branch. Topology is synced after every change so each summary reflects the new
                // state.
                foreach (var status in new[] { StringTable.aJm(), StringTable.aDr(), StringTable.ajD() })
                {
                    InvokeRowFormatter(Props.DescribeRoute(ctx.lineB), ctx.lineB, StringTable.bmf(), LineStatus.Title(status));
                    ctx.SyncTopology();
                    report.LogRow(StringTable.bmk(), StringTable.bmL() + LineStatus.Title(status), LineStatus.Title(status), FindRowByPart(Props.DescribeRoute(ctx.lineB), StringTable.bmf()));
                    WriteRouteSummaries(db, s, StringTable.bml() + LineStatus.Title(status), report.LogRow, new[] { ctx.lineB });
                    InvokeRowFormatter(Props.DescribeRoute(ctx.bare), ctx.bare, StringTable.bmf(), LineStatus.Title(status));
                    ctx.SyncTopology();
                    WriteRouteSummaries(db, s, StringTable.bmM() + LineStatus.Title(status), report.LogRow, new[] { ctx.bare });
                    InvokeRowFormatter(Props.DescribeRoute(ctx.branch), ctx.branch, StringTable.bmf(), LineStatus.Title(status));
                    ctx.SyncTopology();
                    WriteRouteSummaries(db, s, StringTable.bmm() + LineStatus.Title(status), report.LogRow, new[] { ctx.branch });
                }
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Span states are set for spans 0 to 1 and for span 3 alone, then widths are
                    // reapplied to match the new states.
                    States.SetSpans(db, tr, ctx.lineA, 0, 1, StringTable.aDr(), s);
                    States.SetSpans(db, tr, ctx.lineA, 3, 3, StringTable.aJm(), s);
                    Drawing.ApplyWidths(db, tr, ctx.lineA, s);
                    tr.Commit();
                }
                ctx.SyncTopology();
                WriteRouteSummaries(db, s, StringTable.bmN(), report.LogRow, new[] { ctx.lineA });
                ObjectId pole6;
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // Pole 6 is looked up in its own read transaction. Its status is then changed
                    // through the property path rather than through the route.
                    pole6 = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(ctx.lineA, OpenMode.ForRead), s)[6].Item1.Id;
                }
                InvokeRowFormatter(Props.DescribePole(pole6), pole6, StringTable.bmh(), LineStatus.Title(StringTable.aJm()));
                ctx.SyncTopology();
                WriteRouteSummaries(db, s, StringTable.bmn(), report.LogRow, new[] { ctx.lineA });
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Section 70 is assigned over every span of lineA, from index 0 to count − 1.
                    int spanCount = Drawing.Spans(db, tr, ctx.lineA, s).Count;
                    Network.AssignSection(db, tr, ctx.lineA, 0, spanCount - 1, 70, s, true);
                    tr.Commit();
                }
                ctx.SyncTopology();
                WriteRouteSummaries(db, s, StringTable.bmO(), report.LogRow, new[] { ctx.lineA });
                // The circuit step has its own try block. A failure logs one row with the
                // exception message and the run continues.
                try
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        AddCircuit(db, tr, ctx.lineA, StringTable.bmo(), 50, Ui.CircuitPoleAction.Keep, s);
                        tr.Commit();
                    }
                    ctx.SyncTopology();
                    WriteRouteSummaries(db, s, StringTable.bmP(), report.LogRow, new[] { ctx.lineA });
                }
                catch (System.Exception circuitError)
                {
                    report.LogRow(StringTable.bmp(), StringTable.bmQ(), StringTable.bmq(), StringTable.bmR() + circuitError.Message);
                }
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var pl = (Polyline)tr.GetObject(ctx.lineA, OpenMode.ForWrite);
                    // This loop finds the sharpest interior vertex as the absolute angle between
                    // the incoming and outgoing segments, keeping the first one on ties. For
                    // example, a straight run gives 0 and a right-angle turn gives π/2. With fewer
                    // than three vertices the loop does not run and vertex 0 is chosen.
                    int sharpest = 0;
                    double maxTurn = -1d;
                    for (int i = 1; i < pl.NumberOfVertices - 1; i++)
                    {
                        var prev = pl.GetPoint2dAt(i - 1);
                        var cur = pl.GetPoint2dAt(i);
                        var next = pl.GetPoint2dAt(i + 1);
                        double turn = Math.Abs((cur - prev).GetAngleTo(next - cur));
                        if (turn > maxTurn)
                        {
                            maxTurn = turn;
                            sharpest = i;
                        }
                    }
                    var moved = pl.GetPoint2dAt(sharpest);
                    // The chosen vertex is moved up by GeoCorridorM converted by ToUnits, so
                    // lineA's geometry changes under its existing poles before the next summary.
                    pl.SetPointAt(sharpest, new Point2d(moved.X, moved.Y + s.ToUnits(GeoCorridorM)));
                    tr.Commit();
                }
                ctx.SyncTopology();
                WriteRouteSummaries(db, s, StringTable.bmr(), report.LogRow, new[] { ctx.lineA });
                // Default looks from LayerColors are applied to undo the test colours. Only layers
                // that can be read back are logged.
                var defaults = LayerColors.All.ToDictionary<LayerColors.Entry, string, (short, int)>(DelegateCache.Instance.GetEntryLayerName, DelegateCache.Instance.GetDefaultAndWeight);
                Obvovio.Acad.Drawing.LayerLook.Apply(db, defaults);
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (var kv in defaults)
                    {
                        var current = Obvovio.Acad.Drawing.LayerLook.Current(tr, db, kv.Key);
                        if (current.HasValue)
                        {
                            report.LogRow(StringTable.Text966() + kv.Key, StringTable.bmS(),
                                $"{kv.Value.Item1}{StringTable.Text775()}{kv.Value.Item2}",
                                $"{current.Value.Item1}{StringTable.Text775()}{current.Value.Item2}");
                        }
                    }
                }
                WriteRouteSummaries(db, s, StringTable.bmS(), report.LogRow, new[] { ctx.lineA, ctx.lineB, ctx.branch, ctx.bare });
                List<ObjectId> otherRoutes;
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // Routes that IsOtherLine accepts are collected in a read transaction. Only
                    // the first 25 are then processed.
                    otherRoutes = Drawing.AllRoutes(db, tr).Where(ctx.IsOtherLine).ToList();
                }
                foreach (var rid in otherRoutes.Take(25))
                {
                    // Each route's status row is saved first and restored after the summary. If
                    // the saved row is empty, a fixed status title is used instead.
                    string before = FindRowByPart(Props.DescribeRoute(rid), StringTable.bmf());
                    InvokeRowFormatter(Props.DescribeRoute(rid), rid, StringTable.bmf(), LineStatus.Title(StringTable.aJm()));
                    ctx.SyncTopology();
                    WriteRouteSummaries(db, s, StringTable.bms(), report.LogRow, new[] { rid });
                    InvokeRowFormatter(Props.DescribeRoute(rid), rid, StringTable.bmf(), before.Length > 0 ? before : LineStatus.Title(StringTable.ajD()));
                    ctx.SyncTopology();
                }
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // This audit skips erased ids, non-entities, objects with no kind and two
                    // excluded kinds. It groups the rest by kind.
                    var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    var byKind = new SortedDictionary<string, (int, List<string>)>();
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id.IsErased) continue;
                        var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (ent == null) continue;
                        string kind = NzStore.Kind(tr, ent);
                        if (kind == null || kind == StringTable.lI() || kind == StringTable.bmT()) continue;
                        if (!byKind.TryGetValue(kind, out var entry))
                            entry = (0, new List<string>());
                        entry.Item1++;
                        var issues = new List<string>();
                        if (!ent.Color.IsByLayer)
                            issues.Add(StringTable.bMW() + ent.Color.ColorIndex.ToString());
                        // For one kind, a dashed linetype or zero weight is accepted when a data
                        // flag matches. Otherwise any non-ByLayer linetype or weight counts as an
                        // issue.
                        bool dashedByData = kind == StringTable.Text1033()
                            && NzStore.Read(tr, ent)?.GetValueOrDefault(StringTable.bmt()) == StringTable.GetString13()
                            && ent.Linetype == StringTable.aJp();
                        if (ent.LinetypeId != db.ByLayerLinetype && !dashedByData)
                            issues.Add(StringTable.bmU() + ent.Linetype);
                        bool thinByData = kind == StringTable.Text1033()
                            && NzStore.Read(tr, ent)?.GetValueOrDefault(StringTable.bmu()) == StringTable.GetString13()
                            && ent.LineWeight == LineWeight.LineWeight000;
                        if (ent.LineWeight != LineWeight.ByLayer && !thinByData)
                            issues.Add(StringTable.bmV() + ((int)ent.LineWeight).ToString());
                        // Only the first three issue descriptions per kind are kept. Every flagged
                        // entity also appends a marker entry, which the count below tallies with
                        // IsEmptyName. The output text keeps only the entries that IsNonEmptyName
                        // accepts.
                        if (issues.Count > 0 && entry.Item2.Count < 3)
                            entry.Item2.Add($"{ent.Handle}{StringTable.Text710()}{ent.Layer}{StringTable.vd()}{string.Join(StringTable.GetString223(), issues)}");
                        if (issues.Count > 0)
                            entry.Item2.Add(StringTable.GetString30());
                        // The entry is a value tuple, so the incremented count exists only in this
                        // local copy until it is written back here.
                        byKind[kind] = entry;
                    }
                    foreach (var kv in byKind)
                    {
                        int flagged = kv.Value.Item2.Count(DelegateCache.Instance.IsEmptyName);
                        report.LogRow($"{StringTable.bmv()}{kv.Key}{StringTable.Text719()}{kv.Value.Item1}{StringTable.dd()}", StringTable.bmW(), StringTable.bmw(),
                            flagged != 0
                                ? $"{StringTable.bmX()}{flagged}{StringTable.mW()}" + string.Join(StringTable.Fc(), kv.Value.Item2.Where(DelegateCache.Instance.IsNonEmptyName))
                                : StringTable.bmw());
                    }
                }
            }
            catch (System.Exception E)
            {
                // Any exception skips all remaining steps, logs the full exception text and counts
                // as one violation.
                report.log.AppendLine("ИСКЛЮЧЕНИЕ: " + E.ToString()); report.badCount++;
            }
            report.log.AppendLine("ПРОВЕРОК: " + report.rows + "    НАРУШЕНИЙ: " + report.badCount);
            // A pass needs zero violations and at least one logged row, so a run that logged
            // nothing is reported as failing.
            report.log.AppendLine(report.badCount == 0 && report.rows > 0 ? "РЕГРЕССИЯ СТАДИЙ 1-14: ВСЕ ПРОВЕРКИ ПРОЙДЕНЫ" : "ЕСТЬ НАРУШЕНИЯ");
            // The folder comes from an environment variable, falling back to the temp path.
            // UTF8Encoding(true) writes a byte-order mark at the start of the file.
            var reportPath = Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.bmz());
            File.WriteAllText(reportPath, report.log.ToString(), new UTF8Encoding(true));
            doc.Editor.WriteMessage(StringTable.bNA() + (report.badCount == 0 ? StringTable.GetString337() : StringTable.aKv()) + StringTable.GetString63());
        }
    }
}
