/*
 * Runs one timed diagnostic pass over the drawing and writes the results as a text log. Each step
 * is timed through a shared RunContext2, and its lines go into one StringBuilder. The steps, in
 * order, are: counting stored records, reading poles and boards, collecting foreign objects,
 * moving a pole and an annotation and then rerunning, calculating inside aborted transactions, a
 * check pass, drawing one substation, and search timings. The small static helpers around it
 * format numbers, handles, offsets and overlap tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Debug only: one synchronous pass over the whole drawing with timings of the reading and
    /// calculation steps. The log is written next to the drawing, or to the temp folder.
    /// </summary>
    private void ExportDrawingReport()
    {
        var db = Doc.Database;
        // The context carries the database, log and stopwatch, and report.Timer points to the same
        // context, so every step writes into one log.
        var context = new RunContext2();
        context.Database = db;
        context.log = new StringBuilder();
        context.Stopwatch = new Stopwatch();
        var log = context.log;

        // An exception is added to the log, not rethrown, so the file still gets written with the
        // timings gathered before the failure.
        try
        {
            var report = new ReportState2();
            report.Timer = context;
            report.Settings = ProjectSettings.Load(db);
            var s = report.Settings;

            log.AppendLine($"Наружка, расчет   {Path.GetFileName(db.Filename)}");

            // ---- documents and storage ----
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // total counts every model space entity, but withStore and bad count only block
                // references or 3D polylines that have an extension dictionary. For example, 10
                // entities with 4 such objects, 3 of them holding a store, give total 10,
                // withStore 3 and bad 1.
                int total = 0, withStore = 0, bad = 0;
                foreach (ObjectId id in modelSpace)
                {
                    total++;
                    var cls = id.ObjectClass.DxfName;
                    // Checking the DXF class on the ObjectId avoids opening objects of any other
                    // class.
                    if (cls != RegenPolicy.BlockRefDxf && cls != RegenPolicy.Polyline3dDxf) continue;
                    DBObject tp = tr.GetObject(id, OpenMode.ForRead);
                    if (tp.ExtensionDictionary.IsNull) continue;
                    if (NzStore.Read(tr, tp) != null) withStore++;
                    else bad++;
                }
                log.AppendLine($"  документы: {total} объектов, «Наружка.Тип» — у {withStore}, без него {bad}");
                tr.Commit();
            }

            // The settings-load timing is taken after the scan, so it does not include the scan's
            // duration.
            log.AppendLine($"[читаем структуру файла]  {FormatInvariantNumber(context.Time(context.LoadSettings))} мс");

            // ---- read all record kinds ----
            var reader = new PoleReadRunner();
            reader.State3 = report;
            using (reader.Transaction = db.TransactionManager.StartOpenCloseTransaction())
            {
                var scan = new SpaceMeasureContext();
                scan.Scanner = reader;
                scan.space = (BlockTableRecord)reader.Transaction.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // The count is reset so that the number logged below comes only from CountEntities
                // in this pass.
                scan.EntityCount = 0;

                double tCount = context.Time(scan.CountEntities);
                double tRead = context.Time(scan.ReadEntities);
                double tKinds = context.Time(scan.ReadKinds);
                log.AppendLine($"  объекты {scan.EntityCount}: перебор {FormatInvariantNumber(tCount)} мс, чтение {FormatInvariantNumber(tRead)} мс, виды {FormatInvariantNumber(tKinds)} мс, опоры {FormatInvariantNumber(context.Time(reader.ReadPoles))} мс, все ВРУ {FormatInvariantNumber(context.Time(reader.ReadAllVru))} мс");

                // Only boards that pass HasPoleId are kept, and the three board timings below work
                // on this filtered list.
                scan.Vrus = DistributionBoard.All(db, reader.Transaction)
                    .Where(DelegateCache.Instance.HasPoleId).ToList();
                double tVruPoles = context.Time(scan.ReadVruPoles);
                double tVruRoutes = context.Time(scan.ReadVruRoutes);
                double tBranches = context.Time(scan.ReadBranches);
                log.AppendLine($"  ВРУ            {scan.Vrus.Count}   опоры {FormatInvariantNumber(tVruPoles)} мс, трассы {FormatInvariantNumber(tVruRoutes)} мс, ответвления {FormatInvariantNumber(tBranches)} мс");
                reader.Transaction.Commit();
            }

            // ---- foreign objects ----
            var foreignScan = new ForeignScanContext();
            using (foreignScan.Transaction = db.TransactionManager.StartOpenCloseTransaction())
            {
                var modelSpace = (BlockTableRecord)foreignScan.Transaction.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                // The filter on the id runs before each object is opened. Take(50) ends
                // enumeration at the fiftieth match, so later objects are never opened.
                report.foreign = modelSpace.Cast<ObjectId>()
                    .Where(DelegateCache.Instance.IsOfDxfClass2)
                    .Select(foreignScan.GetDbObject)
                    .Where(foreignScan.HasNoNzData)
                    .Select(DelegateCache.Instance.GetDbObjectId)
                    .Take(50)
                    .ToList();
                foreignScan.Transaction.Commit();
            }

            // need is reset before CollectNeed, so the log shows <read> only when that call sets
            // it.
            report.need = false;
            log.AppendLine($"  foreign: {report.foreign.Count}   [{FormatInvariantNumber(context.Time(report.CollectNeed))} мс]  COM: {(report.need ? "<read>" : "<skip>")}");

            context.RunAndLog("ForeignColor", null);
            context.RunAndLog("Labels", null);
            context.RunAndLog("Highlight", null);

            // ---- pole and annotation moves ----
            report.poleId = ObjectId.Null;
            var newPole = ObjectId.Null;
            // A full transaction is used because the pole is opened for write. Committing keeps
            // the move, which the rerun below then processes.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var found = Drawing.ReadPoles(db, tr, null)
                    .FirstOrDefault(DelegateCache.Instance.HasRouteAndMark);
                if (found != null)
                {
                    // Both displacement components go through s.ToUnits: SameAxisM for X and 0.5
                    // for Y.
                    report.poleId = found.Id;
                    ((Entity)tr.GetObject(found.Id, OpenMode.ForWrite)).TransformBy(
                        Matrix3d.Displacement(new Vector3d(s.ToUnits(Commands.SameAxisM), s.ToUnits(0.5), 0)));
                }
                tr.Commit();
            }
            // The rerun happens only if a pole was found and moved, and it is restricted to the
            // pole kind.
            if (!report.poleId.IsNull) context.RunAndLog("by pole number", new HashSet<string> { NzKind.Pole });

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                foreach (ObjectId id in modelSpace)
                {
                    // Erased ids and other DXF classes are skipped before anything is opened.
                    if (id.IsErased) continue;
                    if (id.ObjectClass.DxfName != RegenPolicy.BlockRefDxf) continue;
                    var ent = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (ent == null) continue;

                    var kind = NzStore.Kind(tr, ent);
                    if (kind != NzKind.Annotation) continue;

                    // Only the first annotation found is moved, because of the break below. Its id
                    // is kept in newPole.
                    newPole = id;
                    // The entity was opened for read, so it must be upgraded to write before
                    // TransformBy.
                    ent.UpgradeOpen();
                    // The move is along Y only, by 3.0 converted through s.ToUnits.
                    ent.TransformBy(Matrix3d.Displacement(new Vector3d(0, s.ToUnits(3.0), 0)));
                    break;
                }

                tr.Commit();
            }
            if (!newPole.IsNull) context.RunAndLog("by kind annotation", new HashSet<string> { NzKind.Annotation });

            report.results = new List<CalcResult>();

            // ---- calculation ----
            var calc = new CalcRunner();
            calc.State2 = report;
            // The transaction is aborted at the end, so anything the calculation writes is
            // discarded and only the timings remain.
            using (calc.Transaction = db.TransactionManager.StartTransaction())
            {
                // Both calculations run in the same transaction, so the second timing measures a
                // repeat over the state the first one left.
                log.AppendLine($"  расчёт: {FormatInvariantNumber(context.Time(calc.CalculateResults))} мс, повтор: {FormatInvariantNumber(context.Time(calc.CalculateResultsAgain))} мс");
                log.AppendLine($"  отчёт расчёта: {FormatInvariantNumber(context.Time(report.CalcReport2))} мс");
                log.AppendLine($"  вывод расчёта: {FormatInvariantNumber(context.Time(calc.ReportCalc))} мс");
                log.AppendLine($"  протокол: {FormatInvariantNumber(context.Time(calc.CollectProtocol))} мс");
                calc.Transaction.Abort();
            }

            // The check pass runs outside any transaction opened here.
            log.AppendLine($"  проверка: {FormatInvariantNumber(context.Time(RunCheckPass))} мс");

            // ---- substation drawing ----
            var tpLog = new TpLogContext();
            tpLog.State4 = report;
            using (tpLog.Transaction = db.TransactionManager.StartTransaction())
            {
                // Take(1) limits the drawing timings to the first substation only.
                foreach (var tp in FeedChecks.All(db, tpLog.Transaction).Take(1))
                {
                    var drawing = new TpDrawingRunner();
                    drawing.Holder = tpLog;
                    drawing.Tp7 = tp;
                    drawing.lines = BuildSchemeLines(db, tpLog.Transaction, s, tp);
                    drawing.Extents = db.Extmax;

                    log.AppendLine($"  PERF: TS {tp.Name}: calc {FormatInvariantNumber(context.Time(drawing.DrawTp))} мс, alt {FormatInvariantNumber(context.Time(drawing.DrawTpAlternate))} мс");
                }
                // Aborting throws away the geometry drawn by both drawing methods.
                tpLog.Transaction.Abort();
            }

            // These ids are reset so that the guarded timings below are skipped when the drawing
            // has no route or board.
            report.anyRoute = ObjectId.Null;
            report.AnyVruId = ObjectId.Null;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                report.anyRoute = Drawing.AllRoutes(db, tr).FirstOrDefault();
                // Takes the pole id of the first board, whatever its value.
                report.AnyVruId = DistributionBoard.All(db, tr).Select(DelegateCache.Instance.GetPoleId3).FirstOrDefault();
                tr.Commit();
            }
            if (!report.poleId.IsNull) log.AppendLine($"  pole search S11 on 20 m (target found, with breaking off) {FormatInvariantNumber(context.Time(report.DescribePole))} мс");
            if (!report.anyRoute.IsNull) log.AppendLine($"  TS search S12 on 20 m (target found, with breaking off)   {FormatInvariantNumber(context.Time(report.DescribeRoute))} мс");
            if (!report.AnyVruId.IsNull) log.AppendLine($"  VRU wash S13 washed out of cache                          {FormatInvariantNumber(context.Time(report.DescribeHouse))} мс");
        }
        catch (System.Exception ex)
        {
            log.AppendLine("ОШИБКА: " + ex?.ToString());
        }
        finally
        {
            // TraceLog collection is cleared whether the pass succeeded or failed.
            global::AcadTools.TraceLog.Collect = null;
        }

        // If the drawing's directory is null or empty, the file goes to the temp folder instead.
        var dir = Path.GetDirectoryName(db.Filename);
        // This write sits outside the try block, so an I/O error here reaches the caller.
        // UTF8Encoding(true) makes the file start with a byte-order mark.
        File.WriteAllText(
            Path.Combine(!string.IsNullOrEmpty(dir) ? dir : Path.GetTempPath(), "НАРУЗКА_В.xml"),
            log.ToString(),
            new UTF8Encoding(true));
    }

    internal static string FormatInvariantNumber(double value)
    {
        // The "0" format rounds to a whole number using the invariant culture: 12.6 gives "13".
        return value.ToString("0", CultureInfo.InvariantCulture);
    }

    private void RunCheckPass()
    {
        CalculateAndPlaceTables();
    }

    /// <summary>
    /// The stopwatch starts just before the action runs and returns whole milliseconds. An
    /// exception from the action escapes without any result.
    /// </summary>
    internal static long MeasureElapsedMs(Action action)
    {
        var sw = Stopwatch.StartNew();
        action();
        return sw.ElapsedMilliseconds;
    }

    /// <summary>
    /// Touching edges count as overlap: a.MaxPoint.X = 5 and b.MinPoint.X = 5 gives true. Only X
    /// and Y are compared, so Z is ignored.
    /// </summary>
    internal static bool ExtentsOverlap(Extents3d a, Extents3d b)
    {
        return !(a.MaxPoint.X < b.MinPoint.X)
            && !(a.MinPoint.X > b.MaxPoint.X)
            && !(a.MaxPoint.Y < b.MinPoint.Y)
            && !(a.MinPoint.Y > b.MaxPoint.Y);
    }

    private static string FormatOffsetFromPole(Point3d point, PoleRecord pole)
    {
        // With a null pole the offset is measured from the origin. Otherwise it is the point minus
        // the pole position, e.g. point (12.345, 3) and pole (10, 1) give 2.345 and 2 before
        // App.Num formats them.
        double poleX = pole == null ? 0d : pole.Position.X;
        double poleY = pole == null ? 0d : pole.Position.Y;
        return $"({App.Num(point.X - poleX, "0.##")}; {App.Num(point.Y - poleY, "0.##")})";
    }

    internal static string FormatRounded3(double value)
    {
        // Shows up to three decimals and drops trailing zeros: 1.5 gives "1.5" and 2.0004 gives
        // "2".
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    internal static string HandleText(ObjectId id)
    {
        // A null id and an erased id get separate text, so the log can tell them apart from a live
        // handle.
        if (id.IsNull) return "null";
        if (id.IsErased) return id.Handle.ToString() + " (erased)";
        return id.Handle.ToString();
    }

    /// <summary>
    /// Groups poles by PoleNumber3 and keeps the groups that pass GetGroupKey. It logs their count
    /// followed by each group's CountOfGroup text. Of the state passed by ref, only db and log are
    /// read.
    /// </summary>
    private static void LogPoleGroups(Transaction tr, string title, ref DatabaseLogStateLd state)
    {
        var groups = Drawing.ReadPoles(state.db, tr, null)
            .GroupBy(DelegateCache.Instance.PoleNumber3)
            .Where(DelegateCache.Instance.GetGroupKey)
            .ToList();
        state.log.AppendLine($"{title}: повторы номеров: {groups.Count}"
            + string.Concat(groups.Select(DelegateCache.Instance.CountOfGroup)));
    }
}
