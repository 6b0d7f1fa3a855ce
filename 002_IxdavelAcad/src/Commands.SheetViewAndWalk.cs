/*
 * Registers AutoCAD commands that turn the model view to a sheet viewport's twist or to a
 * two-point direction, restore north-up, and run stand walks that log to a file. ShowViewAsSheet
 * gathers viewport angles through CollectSheetAngles in one transaction and picks an angle. It
 * then passes the UCS angle to ApplyViewRotation, which writes a named UCS and the current model
 * viewport record between syncing tiled viewports into and back from the database. ApplyNorthUp
 * reuses ApplyViewRotation with the north-up flag. The walk commands pick the first TpRecord
 * matching a predicate, build a text report, catch any exception into it, and then write or append
 * it under one output file name.
 */
namespace Ixdavel.Acad;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Ixdavel.Acad.Ui;
using Ixdavel.Core.Geo;

using StringTable = global::App.Text.StringTable;

public partial class Commands
{
    /// <summary>Поворот вида чертежа под угол видового экрана листа
    /// (или под направление по двум точкам).</summary>
    [CommandMethod("NZ_VID_LIST")]
    public void ViewAsSheet()
        => ErrorLog.Run(StringTable.LoadString11240(), ShowViewAsSheet);
    /// <summary>
    /// Chooses the angle in one of four ways. With exactly one angle group it is taken directly. In
    /// console mode a 1-based index comes from an environment variable. Otherwise a window asks.
    /// Failing those, two picked points define the angle; any refusal leaves the drawing unchanged.
    /// </summary>
    void ShowViewAsSheet()
    {
        var doc = Doc!;
        var db = doc.Database;
        var ed = doc.Editor;

        ActivateLayout(doc);

        // все углы видовых экранов на всех листах, сгруппированные по углу
        List<SheetAngle> angs;
        // Read-only pass over all layouts; the transaction is committed only to close it.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            angs = CollectSheetAngles(db, tr);
            tr.Commit();
        }

        // консоль: номер из переменной окружения. GUI: окно выбора.
        var chosen = angs.Count == 1 ? angs[0] : null;
        var byPick = false;
        if (chosen is null)
        {
            if (App.IsConsole)
            {
                var env = Environment.GetEnvironmentVariable(StringTable.LoadString11242()) ?? StringTable.GetString30();
                // Example: the variable holds "2" with three groups, which selects angs[1]. A
                // missing or unparsable value, an out-of-range index, or an empty list switches to
                // point picking instead.
                if (angs.Count > 0 && int.TryParse(env, out var idx) && idx >= 1 && idx <= angs.Count)
                    chosen = angs[idx - 1];
                else byPick = true; // нет/пустой выбор → точки экрана (можно без окон)
            }
            else
            {
                var win = new Ui.ViewAngleWindow(angs);
                // Anything but an explicit true result cancels the command. If the window returns
                // no Chosen and no ByPoints, the return below also cancels.
                if (Modal.Show(win) != true) return;
                chosen = win.Chosen;
                byPick = win.ByPoints;
            }
        }
        string whatChosen;
        double ucsDeg;
        if (chosen is not null)
        {
            ucsDeg = chosen.UcsDeg;
            // Names the twist and the first layout carrying it. When the group spans several
            // layouts, the remaining count is added; with three layouts the suffix reports 2.
            whatChosen = $"{StringTable.LoadString11243()}{ViewRotation.Deg(chosen.TwistDeg)}{StringTable.LoadString11244()}{chosen.Layouts[0]}{StringTable.CloseParen()}"
                + (chosen.Layouts.Count > 1 ? $"{StringTable.AlsoOnPrefix()}{chosen.Layouts.Count - 1}{StringTable.LoadString11245()}" : StringTable.GetString30());
        }
        else
        {
            if (!byPick) return; // отказ: не чертим

            // две точки: направление отрезка задаёт угол ПСК
            if (PickTwoPoints(ed) is not (var p, var q))
                return; // отказ

            // UcsFromPoints can yield null. The user then gets a message and the view is left as
            // it was.
            if (ViewRotation.UcsFromPoints(p.X, p.Y, q.X, q.Y) is not double byPts)
            {
                Report(StringTable.LoadString11246());
                return;
            }
            ucsDeg = byPts;
            whatChosen = StringTable.LoadString11247();
        }

        ApplyViewRotation(doc, ucsDeg, false);
        AcadTools.UcsStatusMonitor.RefreshOnSelection();
        // The report shows both the UCS angle and the view twist derived from it by TwistFromUcs.
        Report($"{StringTable.LoadString11248()}{StringTable.LoadString11249()}{StringTable.UcsAngleLabel()}{ViewRotation.Deg(ucsDeg)}{StringTable.LoadString11250()}{ViewRotation.Deg(ViewRotation.TwistFromUcs(ucsDeg))}{StringTable.Text710()}{whatChosen}{StringTable.MessageTail()}"
            + StringTable.LoadString11251());
    }

    /// <summary>Север вверх: мировая ПСК и вид без поворота.</summary>
    [CommandMethod("NZ_SEVER")]
    public void NorthUp()
        => ErrorLog.Run(StringTable.LoadString11241(), ApplyNorthUp);
    void ApplyNorthUp()
    {
        var doc = Doc!;
        ActivateLayout(doc);
        // Angle 0 together with the north-up flag gives the world UCS and zero twist. The named
        // UCS record is not touched.
        ApplyViewRotation(doc, 0, true);
        AcadTools.UcsStatusMonitor.RefreshOnSelection();
        Report(StringTable.LoadString11252());
    }

    /// <summary>Все видовые экраны всех листов, сгруппированные по углу
    /// поворота вида (в градусах).</summary>
    internal static List<SheetAngle> CollectSheetAngles(Database db, Transaction tr)
    {
        // Each pair holds a layout name and a viewport twist in degrees, one entry per viewport.
        // ViewRotation.Group turns these pairs into SheetAngle entries.
        var raw = new List<(string Layout, double Deg)>();
        var lays = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
        foreach (DBDictionaryEntry lay in lays)
        {
            // The model layout has no sheet viewports of interest, so it is skipped.
            if (tr.GetObject(lay.Value, OpenMode.ForRead) is not Layout la || la.ModelType) continue;
            var layBtr = (BlockTableRecord)tr.GetObject(la.BlockTableRecordId, OpenMode.ForRead);
            // The first viewport of a sheet is its overall paper viewport, not a view of the model.
            var sheetVps = la.GetViewports();
            // When GetViewports returns null or an empty collection, ObjectId.Null is used and no
            // entity is excluded.
            var paperVpId = sheetVps != null && sheetVps.Count > 0 ? sheetVps[0] : ObjectId.Null;
            foreach (var id in layBtr)
            {
                // Testing the DXF class name on the ObjectId avoids opening every entity of the
                // layout block.
                if (id.IsErased || id.ObjectClass.DxfName != StringTable.ViewportClassDxf()) continue;
                if (id == paperVpId) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not Viewport vp) continue;
                // TwistAngle is in radians; for example π/6 becomes 30 degrees.
                raw.Add((la.LayoutName, vp.TwistAngle * 180.0 / Math.PI));
            }
        }
        return ViewRotation.Group(raw);
    }

    static void ActivateLayout(Document doc)
    {
        // When TileMode is on, model space is already active and the layout is left alone.
        // Otherwise a failure to switch is only noted, not rethrown.
        if (doc.Database.TileMode) return;
        try { LayoutManager.Current.CurrentLayout = StringTable.Text756(); }
        catch (System.Exception e)
        {
            ErrorLog.Note(e, StringTable.LoadString11253(), StringTable.LoadString11254());
        }
    }

    static (Point3d, Point3d)? PickTwoPoints(Editor ed)
    {
        if (App.IsConsole)
        {
            // The console form expects exactly two point strings separated by ';'. Any other count
            // or an unparsable point returns null.
            var parts = (Environment.GetEnvironmentVariable(StringTable.LoadString11255()) ?? StringTable.GetString30()).Split(';');
            if (parts.Length == 2 && TryParsePoint(parts[0]) is Point3d a && TryParsePoint(parts[1]) is Point3d b)
                return (a, b);
            return null;
        }

        var first = ed.GetPoint(new PromptPointOptions(StringTable.LoadString11256()));
        if (first.Status != PromptStatus.OK) return null;
        // The second prompt draws a dashed rubber band from the first point.
        var opts = new PromptPointOptions(StringTable.LoadString11257()) { UseBasePoint = true };
        opts.BasePoint = first.Value;
        opts.UseDashedLine = true;
        var second = ed.GetPoint(opts);
        if (second.Status != PromptStatus.OK) return null;
        // GetPoint returns UCS coordinates, so both points are moved to WCS before the direction
        // is measured. Console points are returned as parsed, without this transform.
        var ucs = ed.CurrentUserCoordinateSystem;
        return (first.Value.TransformBy(ucs), second.Value.TransformBy(ucs));
    }

    internal static void ApplyViewRotation(Document doc, double ucsDeg, bool northUp)
    {
        var db = doc.Database;
        var rad = ucsDeg * Math.PI / 180.0;
        // Copies the on-screen view into the viewport table record so the edits below start from
        // what is shown. A failure is only traced.
        try { doc.Editor.UpdateTiledViewportsInDatabase(); }
        catch (System.Exception e)
        {
            AcadTools.TraceLog.Write(StringTable.LoadString11258() + e.Message);
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // 1) ПСК с углом поворота; при «север вверх» — мировая
            var ucsId = ObjectId.Null;
            if (!northUp)
            {
                var ucsTbl = (UcsTable)tr.GetObject(db.UcsTableId, OpenMode.ForRead);
                UcsTableRecord ucs;
                // Reuses the UCS record with this name if present; otherwise the table is upgraded
                // to write so the new record can be added.
                if (ucsTbl.Has(StringTable.LoadString11249()))
                    ucs = (UcsTableRecord)tr.GetObject(ucsTbl[StringTable.LoadString11249()], OpenMode.ForWrite);
                else
                {
                    ucsTbl.UpgradeOpen();
                    ucs = new UcsTableRecord { Name = StringTable.LoadString11249() };
                    ucsTbl.Add(ucs);
                    tr.AddNewlyCreatedDBObject(ucs, true);
                }
                ucs.Origin = Point3d.Origin;
                // The axes are the world X and Y axes rotated by rad in the XY plane. At 90° X
                // becomes (0,1,0) and Y becomes (-1,0,0).
                ucs.XAxis = new Vector3d(Math.Cos(rad), Math.Sin(rad), 0);
                ucs.YAxis = new Vector3d(-Math.Sin(rad), Math.Cos(rad), 0);
                ucsId = ucs.ObjectId;
            }

            // 2) текущий видовой экран модели — под выбранный угол
            var cur = (ViewportTableRecord)tr.GetObject(db.CurrentViewportTableRecordId, OpenMode.ForWrite);
            // Builds the display-to-world transform for the current view from the plane of the
            // view direction, the shift to the target, and the undoing of the twist.
            var invView = Matrix3d.Rotation(-cur.ViewTwist, cur.ViewDirection, cur.Target)
                * Matrix3d.Displacement(cur.Target - Point3d.Origin) * Matrix3d.PlaneToWorld(cur.ViewDirection);
            // The view centre is mapped to world and then flattened to z=0, so the new top-down
            // view stays over the same model point.
            var centerWorld = new Point3d(cur.CenterPoint.X, cur.CenterPoint.Y, 0).TransformBy(invView);
            if (northUp) cur.SetUcsToWorld();
            else cur.SetUcs(ucsId);
            // The view looks straight down the Z axis. The target is at that point and the centre
            // offset is zero, which keeps the same spot in the middle of the screen.
            cur.ViewDirection = Vector3d.ZAxis;
            cur.Target = new Point3d(centerWorld.X, centerWorld.Y, 0);
            cur.CenterPoint = Point2d.Origin;
            // The twist is derived from the UCS angle in degrees, then converted to radians;
            // north-up forces 0.
            cur.ViewTwist = (northUp ? 0 : ViewRotation.TwistFromUcs(ucsDeg)) * Math.PI / 180.0;
            tr.Commit();
        }
        // Pushes the edited record back to the screen; a failure is only traced, and the database
        // changes stay committed.
        try { doc.Editor.UpdateTiledViewportsFromDatabase(); }
        catch (System.Exception e)
        {
            AcadTools.TraceLog.Write(StringTable.LoadString11259() + e.Message);
        }
    }

    /// <summary>Стенд: пошаговый прогон с записью лога в файл.</summary>
    [CommandMethod("NZ_WALK_P184")]
    public void WalkP184()
    {
        var context = new CommandContext3();
        var doc = Doc!;
        context.Database = doc.Database;
        context.log = new StringBuilder();
        // The output folder comes from an environment variable, falling back to the system temp
        // path.
        var outDir = Environment.GetEnvironmentVariable(StringTable.EnvOutRoot()) ?? Path.GetTempPath();

        // The value defaults to 6 when the variable is missing or not an integer.
        context.last = int.TryParse(Environment.GetEnvironmentVariable(StringTable.LoadString11260()), out var l)
            ? l : 6;

        try
        {
            var runner = new StepRunner();
            runner.Context = context;
            runner.Settings = ProjectSettings.Load(runner.Context.Database);
            using (var tr = runner.Context.Database.TransactionManager.StartTransaction())
            {
                // First throws when no TpRecord matches. The catch below then records the error in
                // the log, which is still written.
                runner.Transformer = FeedChecks.All(runner.Context.Database, tr).First(DelegateCache.Instance.HasTransformer2);
                tr.Commit();
            }
            runner.Context.log.AppendLine($"{StringTable.LoadString11261()}{runner.Context.last}{StringTable.LoadString11262()}{runner.Transformer.Name}{StringTable.LoadString11263()}{runner.Transformer.Transformer?.SnKva}{StringTable.LoadString11264()}{runner.Transformer.Transformer2?.SnKva}{StringTable.P184HeaderTail()}");

            runner.Context.log.AppendLine(StringTable.LoadString11265());

            // Stand files are exported only when the variable equals the expected string from
            // StringTable.
            if (Environment.GetEnvironmentVariable(StringTable.LoadString11266()) == StringTable.GetString13())
            {
                ExportWalkFiles(runner.Context.Database, runner.Settings, runner.Transformer, runner.Context.log, outDir);
                runner.Context.log.AppendLine(StringTable.LoadString11267());
            }

            WriteStateReport(runner.Context.Database, runner.Settings, runner.Transformer, runner.Context.log);

            // Each FindLineEndId lookup is keyed by a string from StringTable, and the resulting
            // ids are stored on the runner before the steps run.
            runner.RowId = runner.Context.FindLineEndId(StringTable.LoadString11268());
            runner.SecondaryId = runner.Context.FindLineEndId(StringTable.LayerWalls());
            runner.PrimaryId = runner.Context.FindLineEndId(StringTable.LayerWires());
            runner.ResultId = runner.Context.FindLineEndId(StringTable.LayerLabels());

            // The steps are numbered 1 to 5 and run in this order through LogStep.
            runner.LogStep(1, StringTable.LoadString11269(), runner.WriteConsumerDefaults);
            runner.LogStep(2, StringTable.LoadString11270(), runner.UpdateVruRecord);
            runner.LogStep(3, StringTable.LoadString11271(), runner.WriteSecondaryDefaults);
            runner.LogStep(4, StringTable.LoadString11272(), runner.RunPlanStep);
            runner.LogStep(5, StringTable.LoadString11273(), runner.RunSecondaryPlan);

            runner.Context.log.AppendLine(StringTable.EndP184());
        }
        catch (System.Exception e) { context.log.AppendLine(StringTable.ErrorPrefix() + e); }

        // Overwrites the log with a UTF-8 BOM. The balance and redraw commands later append to the
        // same file name in the same folder.
        File.WriteAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            context.log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11275());
    }

    /// <summary>Стенд: баланс нагрузок КЛ по вводам ТП, перерисовка изменений
    /// и отчёт, дописываемый в лог.</summary>
    [CommandMethod("NZ_WALK_BAL")]
    public void WalkBalance()
    {
        var doc = Doc!;
        var db = doc.Database;
        var sb = new StringBuilder();
        var outDir = Environment.GetEnvironmentVariable(StringTable.EnvOutRoot()) ?? Path.GetTempPath();

        try
        {
            var s = ProjectSettings.Load(db);
            TpRecord tp;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                tp = FeedChecks.All(db, tr).First(DelegateCache.Instance.HasTransformer2Alt);
                tr.Commit();
            }
            sb.AppendLine();
            sb.AppendLine(StringTable.LoadString11276());
            List<KlLineRecord> kls;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The transformer's cable lines from the current plan are sorted with a natural
                // comparer, so names that differ by numbers order by numeric value.
                kls = EkScheme.LinesOf(CableLayout.Plan(db, tr, s), tp)
                    .OrderBy(DelegateCache.Instance.LineNameThird, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
                tr.Commit();
            }
            // Starting loads come from BuildInstallationRows when every line passes IsNotBus22.
            // Otherwise each line is mapped to its BusSideNumber.
            var exists = kls.All(DelegateCache.Instance.IsNotBus22);
            var initLoadByKl = exists
                ? BuildInstallationRows(kls)
                : kls.ToDictionary(DelegateCache.Instance.LineItself, DelegateCache.Instance.BusSideNumber);
            sb.AppendLine($"{StringTable.LoadString11277()}{(exists ? StringTable.LoadString11278() : StringTable.FreshDistribute())}");
            var st = AcadTools.CableBalancer.Build(db, s, tp);
            var bal = CreateBalancer(st, kls);
            // Takes the current value of each work in the balancer state as the starting stacks.
            var exStacks = st.Works.Select(DelegateCache.Instance.CurrentOf).ToArray();
            sb.AppendLine(StringTable.LoadString11279() + bal.Describe(initLoadByKl, exStacks).Item1.Replace(StringTable.GetString63(), StringTable.ItogSepComma()));
            // Balance is given two empty sets. It returns new loads, stacks and a cause string for
            // the report.
            var (loadByKl, stacks, cause) = bal.Balance(initLoadByKl, exStacks,
                new HashSet<KlLineRecord>(), new HashSet<int>());
            sb.AppendLine(StringTable.LoadString11280() + cause);
            // A null load result falls back to the starting loads, both for the description and
            // for the redraw below.
            var (alg, pl) = bal.Describe(loadByKl ?? initLoadByKl, stacks);
            sb.AppendLine(StringTable.LoadString11281() + alg.Replace(StringTable.GetString63(), StringTable.ItogSepComma())
                + (pl.Length > 0 ? StringTable.LoadString11282() + pl : StringTable.GetString30()));
            sb.AppendLine(StringTable.LoadString11283() +
                string.Join(StringTable.GridSep(), st.FixedVrus.Select(DelegateCache.Instance.FirstItemMatches)
                    .DefaultIfEmpty(StringTable.ValueNone())));
            List<string> draw;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The loads are re-keyed by FormatCountEntryLower before redrawing. The returned
                // list names what was redrawn and is reported as a special message when empty.
                draw = ApplyBusAndWorkChanges(db, tr, s, st,
                    (loadByKl ?? initLoadByKl).ToDictionary(DelegateCache.Instance.FormatCountEntryLower, DelegateCache.Instance.PairValue),
                    stacks);
                tr.Commit();
            }
            sb.AppendLine(StringTable.LoadString11284() + (draw.Count == 0 ? StringTable.WalkBalDrawEmpty() : string.Join(StringTable.GridSep(), draw)));
            // A null from CollectWarnings is reported as the "none" value.
            sb.AppendLine(StringTable.LoadString11285() + (CollectWarnings(db, tp, false) ?? StringTable.ValueNone()));
            WriteStateReport(db, s, tp, sb);
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.LoadString11286() + e); }

        File.AppendAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11287());
    }

    /// <summary>Стенд «Перерисовка» (NZ_WALK_REDRAW): выгрузка файлов стенда
    /// с отчётом, дописываемым в лог.</summary>
    [CommandMethod("NZ_WALK_REDRAW")]
    public void WalkRedrawCmd()
    {
        var doc = Doc!;
        var db = doc.Database;
        var sb = new StringBuilder();
        var outDir = Environment.GetEnvironmentVariable(StringTable.EnvOutRoot()) ?? Path.GetTempPath();
        try
        {
            var s = ProjectSettings.Load(db);
            TpRecord tp;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Uses yet another predicate to pick the transformer; as above, no match throws
                // into the catch.
                tp = FeedChecks.All(db, tr).First(DelegateCache.Instance.HasTransformer2Third);
                tr.Commit();
            }
            sb.AppendLine();
            sb.AppendLine(StringTable.LoadString11288());
            ExportWalkFiles(db, s, tp, sb, outDir);
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.LoadString11289() + e); }
        // Appends this report to the same log file with a UTF-8 BOM, even when the export failed.
        File.AppendAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11290());
    }
}
