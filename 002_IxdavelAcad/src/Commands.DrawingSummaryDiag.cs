/*
 * Runs the drawing synchronization as a diagnostic and writes the results as text files into the
 * NZ_OUT folder, or the temp folder when NZ_OUT is unset or empty. ExportDrawingSummary syncs the
 * topology and logs warnings and label-placement entries, then counts annotation entities whose
 * colour or lineweight is not ByLayer; it writes log.txt and, when bounds were recorded,
 * extents.txt. RunSyncReport inserts a distribution board next to the pole named by NZ_PARENT and
 * times the insert and two later sync passes. ExportTextReport lists substations, cable lines,
 * routes, objects near the matching poles, calc inputs and selected remarks into diag.txt. The
 * delegates these methods pass are created on first use and kept in static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using GE = Autodesk.AutoCAD.Geometry;
using NglApp = Ixdavel.Acad.App;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each field is filled by ??= from an Instance method the first time it is needed, and
        /// later runs reuse that stored delegate.
        /// </summary>
        public static Func<string, bool>? LayerFilter;
        public static Action<string>? LayerSink;
        public static Func<string, double>? ParseNumber;
        public static Func<string, bool>? PlanLayerFilter;
        public static Action<string>? PlanLayerSink;
        public static Func<string, bool>? ProfileLayerFilter;
        public static Action<string>? ProfileLayerSink;
        public static Func<(PoleRecord, double), string>? FormatPoleDistance;
        public static Func<CalcInput, string>? FormatCalcInput;
        public static Func<Remark, bool>? RemarkFilter;

        internal void ExportDrawingSummary()
        {
            var report = new DrawingReport();
            report.database = Commands.Doc.Database;
            report.settings = ProjectSettings.Load(report.database);
            report.log = new StringBuilder();
            // The bounds start inverted so that the first point recorded sets them; if minX is
            // still MaxValue, extents.txt is not written.
            report.minX = double.MaxValue;
            report.minY = double.MaxValue;
            report.maxX = double.MinValue;
            report.maxY = double.MinValue;
            // The layer report is taken once before and once after the sync, so the log shows both
            // states.
            report.WriteLayerReport("before");
            string? vp = Environment.GetEnvironmentVariable("NZ_PARENT");
            // PlaceLog becomes a list only when NZ_PARENT is non-empty; its entries are copied
            // into the log after the sync and it is then reset to null.
            if (vp is { Length: > 0 })
                Labels.PlaceLog = new List<string>();
            // The list is created before the sync, which gets report.AddWarning as its warning
            // callback; each entry is then logged with '|' replaced by '/'.
            report.warns = new List<string>();
            Topology.SyncAll(report.database, report.settings, LayerFilter ??= Instance.AcceptLayer, LayerSink ??= Instance.IgnoreLayer, report.AddWarning);
            foreach (string w in report.warns)
                report.log.AppendLine("⚠ " + w.Replace("|", "/"));
            if (Labels.PlaceLog is not null)
            {
                report.log.AppendLine("— разбор склейки подписи (NZ_NOPERSIST) —");
                foreach (string l in Labels.PlaceLog) report.log.AppendLine("  " + l);
                Labels.PlaceLog = null;
            }
            report.WriteLayerReport("after");
            // An open-close transaction that is only read from and never committed.
            using (var tr = report.database.TransactionManager.StartOpenCloseTransaction())
            {
                int prim = 0, all = 0;
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(report.database), OpenMode.ForRead);
                foreach (ObjectId id in ms)
                {
                    // Only model-space entities that NzStore classifies as "dim" are counted here.
                    if (tr.GetObject(id, OpenMode.ForRead) is not Entity e || NzStore.Kind(tr, e) != "dim") continue;
                    all++;
                    // prim counts entities that override colour or lineweight instead of taking
                    // them from their layer.
                    if (!e.Color.IsByLayer || e.LineWeight != LineWeight.ByLayer) prim++;
                }
                var bt = (BlockTable)tr.GetObject(report.database.BlockTableId, OpenMode.ForRead);
                // Entities inside the NZ_DIMS block definition are counted as well, whatever their
                // kind.
                if (bt.Has("NZ_DIMS"))
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt["NZ_DIMS"], OpenMode.ForRead))
                        if (tr.GetObject(id, OpenMode.ForRead) is Entity e1) { all++; if (!e1.Color.IsByLayer || e1.LineWeight != LineWeight.ByLayer) prim++; }
                // For example, 3 overriding entities out of 10 produce "⛔ заметки: 3 из 10"; with
                // none, the total is reported as all ByLayer.
                report.log.AppendLine(prim == 0 ? $"  заметки: {all} шт — все ПОВЕРХ ПОСЛОЯ" : $"  ⛔ заметки: {prim} из {all}");
            }
            string? outDir = Environment.GetEnvironmentVariable("NZ_OUT");
            string dir = outDir is { Length: > 0 } ? outDir : Path.GetTempPath();
            // UTF8Encoding(true) writes a byte-order mark, and any existing log.txt is
            // overwritten.
            File.WriteAllText(Path.Combine(dir, "log.txt"), report.log.ToString(), new UTF8Encoding(true));
            if (report.minX < double.MaxValue)
            {
                // A margin of 15 is converted with ToUnits and added on every side; with m = 15
                // and minX = 100, the file gets 85 as its first value, written in the invariant
                // culture and separated by semicolons.
                double m = report.settings.ToUnits(15);
                File.WriteAllText(Path.Combine(dir, "extents.txt"),
                    string.Create(CultureInfo.InvariantCulture, $"{report.minX - m};{report.minY - m};{report.maxX + m};{report.maxY + m}"));
            }
            NglApp.Message("DBG готов");
        }

        /// <summary>
        /// Only the status "removed" counts as inactive; any other status, null included, counts as
        /// active.
        /// </summary>
        internal bool IsSpanActive(SpanRecord span) => span.Status != "removed";

        /// <summary>
        /// A span from pole 3 to pole 4 with status "new" formats as "3-4:new".
        /// </summary>
        internal string FormatSpan(SpanRecord span) => $"{span.From.Number}-{span.To.Number}:{span.Status}";

        internal string FormatEntry(KeyValuePair<string, string> entry) => entry.Key + "=" + entry.Value;

        /// <summary>
        /// Accepts every layer name; the matching sink below does nothing.
        /// </summary>
        internal bool AcceptLayer(string name) => true;

        internal void IgnoreLayer(string name)
        {
        }

        /// <summary>
        /// Inserts a distribution board beside the parent pole and commits it, then runs the full
        /// sync twice and writes the timing of each step and the warnings into log.txt.
        /// </summary>
        internal void RunSyncReport()
        {
            var state = new PlanState();
            var db = Commands.Doc.Database;
            var s = ProjectSettings.Load(db);
            // With NZ_PARENT unset, the wanted number is the empty string.
            state.want = Environment.GetEnvironmentVariable("NZ_PARENT") ?? "";
            // NZ_OFF defaults to "-4,2", which gives offsets of -4 and 2; a value with fewer than
            // two parts throws at off[1], and a non-numeric part throws while parsing.
            double[] off = (Environment.GetEnvironmentVariable("NZ_OFF") ?? "-4,2").Split(',').Select(ParseNumber ??= Instance.ParseDouble).ToArray();
            var sb = new StringBuilder();
            var sw = Stopwatch.StartNew();
            using (TraceLog.MeasureScope("vru-insert"))
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // First throws if no pole matches the wanted number.
                var parent = Drawing.ReadPoles(db, tr, null).First(state.MatchesPoleNumber);
                var bref = (BlockReference)tr.GetObject(parent.Id, OpenMode.ForRead);
                // The owner of the pole's block reference is opened for write so the board goes
                // into the same block as the pole.
                var btr = (BlockTableRecord)tr.GetObject(bref.OwnerId, OpenMode.ForWrite);
                var vru = new VruRecord
                {
                    Position = new GE.Point3d(parent.Position.X + s.ToUnits(off[0]), parent.Position.Y + s.ToUnits(off[1]), bref.Position.Z),
                    Name = "",
                    PoleId = parent.Id,
                    End = "full",
                    EntryGround = s.EntryGroundDefault,
                };
                // One mixed, single-phase consumer with 10 kW of heating, passed through
                // HouseDefaults.
                vru.Consumers.Add(NglApp.HouseDefaults(new Consumer { Kind = ConsumerKind.Mixed, Count = 1, Phases = 1, HeatingKw = 10, Source = "" }));
                DistributionBoard.Insert(db, tr, btr, vru, s);
                DistributionBoard.SyncLines(db, tr, s);
                // The commit comes before the sync passes so that they see the new board.
                tr.Commit();
            }
            sb.AppendLine($"vru-sync: {sw.ElapsedMilliseconds} ms");
            sw.Restart();
            state.warns = new List<string>();
            Topology.SyncAll(db, s, PlanLayerFilter ??= Instance.AcceptPlanLayer, PlanLayerSink ??= Instance.IgnorePlanLayer, state.AddWarning);
            sb.AppendLine($"full-sync: {sw.ElapsedMilliseconds} ms");
            sw.Restart();
            // Running the sync again on the drawing just synced times a pass made when nothing has
            // changed.
            Topology.SyncAll(db, s, ProfileLayerFilter ??= Instance.AcceptProfileLayer, ProfileLayerSink ??= Instance.IgnoreProfileLayer, state.AddWarningMessage);
            sb.AppendLine($"nochange-resync: {sw.ElapsedMilliseconds} ms");
            // Warnings are written with '|' replaced by '-'.
            foreach (string w in state.warns) sb.AppendLine("  " + w.Replace("|", "-"));
            string dir = Environment.GetEnvironmentVariable("NZ_OUT") is { Length: > 0 } o ? o : Path.GetTempPath();
            // Writes the same log.txt name as ExportDrawingSummary, so with the same folder one
            // run's log overwrites the other's.
            File.WriteAllText(Path.Combine(dir, "log.txt"), sb.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// The invariant culture makes "2.5" parse the same under every locale; text that is not a
        /// number throws.
        /// </summary>
        internal double ParseDouble(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        internal bool AcceptPlanLayer(string name) => true;

        internal void IgnorePlanLayer(string name)
        {
        }

        internal bool AcceptProfileLayer(string name) => true;

        internal void IgnoreProfileLayer(string name)
        {
        }

        /// <summary>
        /// Writes one line per object, prefixed T, K, R, PARENT, "near" or "note", into diag.txt
        /// through a single open-close transaction.
        /// </summary>
        internal void ExportTextReport()
        {
            var matcher = new PoleNumberMatcher();
            var db = Commands.Doc.Database;
            var s = ProjectSettings.Load(db);
            matcher.want = Environment.GetEnvironmentVariable("NZ_PARENT") ?? "";
            var sb = new StringBuilder();
            // The transaction sits in a holder so that BuildAssetLabel can take it by ref.
            var holder = new OpenCloseTransactionHolder { tr = db.TransactionManager.StartOpenCloseTransaction() };
            using (holder.tr)
            {
                foreach (TpRecord tp in FeedChecks.All(db, holder.tr))
                    sb.AppendLine($"T{tp.Name} {CableLayout.HandleOf(tp.Id)} @{tp.Position.X:F2},{tp.Position.Y:F2}");
                foreach (KlLineRecord line in Ixdavel.Acad.CableLayout.AllLines(db, holder.tr))
                {
                    var pl = (Polyline)holder.tr.GetObject(line.Id, OpenMode.ForRead);
                    // Each cable line shows its handle, the handle and label of each end, its
                    // vertex count and its start and end points to two decimals.
                    sb.AppendLine($"K{line.Name} {CableLayout.HandleOf(line.Id)} start={CableLayout.HandleOf(line.StartId)}@{Commands.BuildAssetLabel(line.StartId, ref holder)}-{CableLayout.HandleOf(line.EndId)}@{Commands.BuildAssetLabel(line.EndId, ref holder)} verts={pl.NumberOfVertices} [{pl.StartPoint.X:F2},{pl.StartPoint.Y:F2}-{pl.EndPoint.X:F2},{pl.EndPoint.Y:F2}");
                }
                foreach (ObjectId id in Drawing.AllRoutes(db, holder.tr))
                {
                    var r = Drawing.ReadRoute(holder.tr, id, s);
                    var pl = (Polyline)holder.tr.GetObject(id, OpenMode.ForRead);
                    var own = Drawing.OwnPolesOnRoute(db, holder.tr, pl, s);
                    // own.Count is the full count, but only the first six poles are listed, each
                    // as number@distance.
                    sb.AppendLine($"R{CableLayout.HandleOf(id)} {r.LineName} src={CableLayout.HandleOf(r.SourceId)} start={CableLayout.HandleOf(r.StartPoleId)} branch={r.ServiceBranch} verts={pl.NumberOfVertices} [{pl.StartPoint.X:F2},{pl.StartPoint.Y:F2}-{pl.EndPoint.X:F2},{pl.EndPoint.Y:F2} | own={own.Count} [{string.Join(";", own.Take(6).Select(FormatPoleDistance ??= Instance.DescribePole))}] feed={Ixdavel.Acad.CableLayout.CableFeeds(db, holder.tr, id).Count} overhead={Ixdavel.Acad.CableLayout.FedOverhead(db, holder.tr, id, s)}");
                }
                // Only poles that match the wanted NZ_PARENT number are examined.
                foreach (var p in Drawing.ReadPoles(db, holder.tr, null).Where(matcher.MatchesWantedNumber))
                {
                    sb.AppendLine($"PARENT {p.Number} {p.Mark} {CableLayout.HandleOf(p.Id)} @{p.Position.X:F2},{p.Position.Y:F2} route={CableLayout.HandleOf(p.RouteId)}");
                    foreach (ObjectId id in (BlockTableRecord)holder.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id.IsErased) continue;
                        if (holder.tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                        string? k = NzStore.Kind(holder.tr, e);
                        if (k is null) continue;
                        // Distance is measured from a block's insertion point or a curve's closest
                        // point to the pole; any other entity falls back to the origin.
                        GE.Point3d c = (e is BlockReference b2) ? b2.Position : ((e is Curve cv) ? cv.GetClosestPointTo(p.Position, false) : GE.Point3d.Origin);
                        // Planar distance is scaled to metres by MetersPerUnit, taken as 1 when it
                        // is null; 5 units at 0.5 m per unit gives 2.5 m.
                        double d = new GE.Point2d(c.X, c.Y).GetDistanceTo(new GE.Point2d(p.Position.X, p.Position.Y)) * (s.MetersPerUnit ?? 1);
                        // Objects more than 8 m from the pole are left out.
                        if (d > 8) continue;
                        string verts = e is Polyline pln ? $" verts={pln.NumberOfVertices}" : "";
                        string pole = "";
                        if (k == "pole" && Drawing.ReadPole(holder.tr, id) is { } pr)
                            pole = $" pole={pr.Number} {pr.Mark} route={CableLayout.HandleOf(pr.RouteId)}";
                        sb.AppendLine($"  near {d:F2}m {k} {CableLayout.HandleOf(id)} {e.GetType().Name} layer={e.Layer}{verts}{pole}");
                    }
                }
                sb.AppendLine("no-change full sync @ " + string.Join(" | ", NetCalc.BuildInputs(db, holder.tr, s).Select(FormatCalcInput ??= Instance.DescribeCalcInput)));
                // Only the first 12 remarks whose text contains НЗ or КЗ are written.
                foreach (var n in Protocol.Collect(db, holder.tr, s, out _).Where(RemarkFilter ??= Instance.HasProtocolKeyword).Take(12))
                    sb.AppendLine("note " + n.Text);
            }
            string outp = Environment.GetEnvironmentVariable("NZ_OUT") is { Length: > 0 } x ? x : Path.GetTempPath();
            File.WriteAllText(Path.Combine(outp, "diag.txt"), sb.ToString(), new UTF8Encoding(true));
        }

        internal string DescribePole((PoleRecord, double) x) => x.Item1.Number + "@" + x.Item2.ToString("F1");

        /// <summary>
        /// A line L1 with five nodes becomes "L1: 5 узлов".
        /// </summary>
        internal string DescribeCalcInput(CalcInput input) => $"{input.LineName}: {input.Nodes.Count} узлов";

        /// <summary>
        /// Contains makes an ordinal, case-sensitive match on either keyword.
        /// </summary>
        internal bool HasProtocolKeyword(Remark remark) => remark.Text.Contains("НЗ") || remark.Text.Contains("КЗ");
    }

    /// <summary>What stands at a cable end: the substation, board or pole (CableLayout.TerminalText), else "".</summary>
    private static string BuildAssetLabel(ObjectId id, ref OpenCloseTransactionHolder holder) =>
        id.IsNull || id.IsErased ? "" : CableLayout.TerminalText(holder.tr, id, "");
}
