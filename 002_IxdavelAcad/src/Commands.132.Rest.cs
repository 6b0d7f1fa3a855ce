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
                kls = EkScheme.LinesOf(CableLayout.Plan(db, tr, s), tp)
                    .OrderBy(DelegateCache.Instance.LineNameThird, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
                tr.Commit();
            }
            // The initial loads come from installation rows only when every line passes
            // IsNotBus22; otherwise they come from BusSideNumber.
            var exists = kls.All(DelegateCache.Instance.IsNotBus22);
            var initLoadByKl = exists
                ? BuildInstallationRows(kls)
                : kls.ToDictionary(DelegateCache.Instance.LineItself, DelegateCache.Instance.BusSideNumber);
            sb.AppendLine($"{StringTable.LoadString11277()}{(exists ? StringTable.LoadString11278() : StringTable.FreshDistribute())}");
            var st = AcadTools.CableBalancer.Build(db, s, tp);
            var bal = CreateBalancer(st, kls);
            var exStacks = st.Works.Select(DelegateCache.Instance.CurrentOf).ToArray();
            sb.AppendLine(StringTable.LoadString11279() + bal.Describe(initLoadByKl, exStacks).Item1.Replace(StringTable.GetString63(), StringTable.ItogSepComma()));
            var (loadByKl, stacks, cause) = bal.Balance(initLoadByKl, exStacks,
                new HashSet<KlLineRecord>(), new HashSet<int>());
            sb.AppendLine(StringTable.LoadString11280() + cause);
            // Balance may return no loads; the initial loads are then described and drawn
            // unchanged.
            var (alg, pl) = bal.Describe(loadByKl ?? initLoadByKl, stacks);
            sb.AppendLine(StringTable.LoadString11281() + alg.Replace(StringTable.GetString63(), StringTable.ItogSepComma())
                + (pl.Length > 0 ? StringTable.LoadString11282() + pl : StringTable.GetString30()));
            sb.AppendLine(StringTable.LoadString11283() +
                string.Join(StringTable.GridSep(), st.FixedVrus.Select(DelegateCache.Instance.FirstItemMatches)
                    .DefaultIfEmpty(StringTable.ValueNone())));
            List<string> draw;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Drawing uses the same fallback as the report so the two agree.
                draw = ApplyBusAndWorkChanges(db, tr, s, st,
                    (loadByKl ?? initLoadByKl).ToDictionary(DelegateCache.Instance.FormatCountEntryLower, DelegateCache.Instance.PairValue),
                    stacks);
                tr.Commit();
            }
            sb.AppendLine(StringTable.LoadString11284() + (draw.Count == 0 ? StringTable.WalkBalDrawEmpty() : string.Join(StringTable.GridSep(), draw)));
            sb.AppendLine(StringTable.LoadString11285() + (CollectWarnings(db, tp, false) ?? StringTable.ValueNone()));
            WriteStateReport(db, s, tp, sb);
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.LoadString11286() + e); }

        // Appends to the log file; it is created if absent.
        File.AppendAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11287());
    }


    /// <summary>Стенд: пошаговый прогон с записью лога в файл.</summary>
    [CommandMethod("NZ_WALK_P184")]
    public void WalkP184()
    {
        var context = new CommandContext3();
        var doc = Doc!;
        context.Database = doc.Database;
        context.log = new StringBuilder();
        var outDir = Environment.GetEnvironmentVariable(StringTable.EnvOutRoot()) ?? Path.GetTempPath();

        // Falls back to 6 when the variable is missing or not an integer.
        context.last = int.TryParse(Environment.GetEnvironmentVariable(StringTable.LoadString11260()), out var l)
            ? l : 6;

        // Any failure, including First finding no matching record, ends up in the log, and the
        // file is still written.
        try
        {
            var runner = new StepRunner();
            runner.Context = context;
            runner.Settings = ProjectSettings.Load(runner.Context.Database);
            using (var tr = runner.Context.Database.TransactionManager.StartTransaction())
            {
                runner.Transformer = FeedChecks.All(runner.Context.Database, tr).First(DelegateCache.Instance.HasTransformer2);
                tr.Commit();
            }
            runner.Context.log.AppendLine($"{StringTable.LoadString11261()}{runner.Context.last}{StringTable.LoadString11262()}{runner.Transformer.Name}{StringTable.LoadString11263()}{runner.Transformer.Transformer?.SnKva}{StringTable.LoadString11264()}{runner.Transformer.Transformer2?.SnKva}{StringTable.P184HeaderTail()}");

            runner.Context.log.AppendLine(StringTable.LoadString11265());

            if (Environment.GetEnvironmentVariable(StringTable.LoadString11266()) == StringTable.GetString13())
            {
                ExportWalkFiles(runner.Context.Database, runner.Settings, runner.Transformer, runner.Context.log, outDir);
                runner.Context.log.AppendLine(StringTable.LoadString11267());
            }

            WriteStateReport(runner.Context.Database, runner.Settings, runner.Transformer, runner.Context.log);

            // Ids are looked up once before the steps; the steps run strictly in the numbered
            // order.
            runner.RowId = runner.Context.FindLineEndId(StringTable.LoadString11268());
            runner.SecondaryId = runner.Context.FindLineEndId(StringTable.LayerWalls());
            runner.PrimaryId = runner.Context.FindLineEndId(StringTable.LayerWires());
            runner.ResultId = runner.Context.FindLineEndId(StringTable.LayerLabels());

            runner.LogStep(1, StringTable.LoadString11269(), runner.WriteConsumerDefaults);
            runner.LogStep(2, StringTable.LoadString11270(), runner.UpdateVruRecord);
            runner.LogStep(3, StringTable.LoadString11271(), runner.WriteSecondaryDefaults);
            runner.LogStep(4, StringTable.LoadString11272(), runner.RunPlanStep);
            runner.LogStep(5, StringTable.LoadString11273(), runner.RunSecondaryPlan);

            runner.Context.log.AppendLine(StringTable.EndP184());
        }
        catch (System.Exception e) { context.log.AppendLine(StringTable.ErrorPrefix() + e); }

        // This command overwrites the log. NZ_WALK_BAL and NZ_WALK_REDRAW append to the same file,
        // so they are meant to run after it.
        File.WriteAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            context.log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11275());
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
                tp = FeedChecks.All(db, tr).First(DelegateCache.Instance.HasTransformer2Third);
                tr.Commit();
            }
            sb.AppendLine();
            sb.AppendLine(StringTable.LoadString11288());
            ExportWalkFiles(db, s, tp, sb, outDir);
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.LoadString11289() + e); }
        File.AppendAllText(Path.Combine(outDir, StringTable.LoadString11274()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.LoadString11290());
    }

    void ShowViewAsSheet()
    {
        var doc = Doc!;
        var db = doc.Database;
        var ed = doc.Editor;

        ActivateLayout(doc);

        // все углы видовых экранов на всех листах, сгруппированные по углу
        List<SheetAngle> angs;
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
                // The index is 1-based. A missing, zero, out-of-range or non-numeric value
                // switches to points rather than failing.
                if (angs.Count > 0 && int.TryParse(env, out var idx) && idx >= 1 && idx <= angs.Count)
                    chosen = angs[idx - 1];
                else byPick = true; // нет/пустой выбор → точки экрана (можно без окон)
            }
            else
            {
                var win = new Ui.ViewAngleWindow(angs);
                // Closing the window without confirming leaves the drawing untouched.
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
            whatChosen = $"{StringTable.LoadString11243()}{ViewRotation.Deg(chosen.TwistDeg)}{StringTable.LoadString11244()}{chosen.Layouts[0]}{StringTable.CloseParen()}"
                + (chosen.Layouts.Count > 1 ? $"{StringTable.AlsoOnPrefix()}{chosen.Layouts.Count - 1}{StringTable.LoadString11245()}" : StringTable.GetString30());
        }
        else
        {
            if (!byPick) return; // отказ: не чертим

            // две точки: направление отрезка задаёт угол ПСК
            if (PickTwoPoints(ed) is not (var p, var q))
                return; // отказ

            // When no angle comes back from the points the user is told and nothing changes.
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
        Report($"{StringTable.LoadString11248()}{StringTable.LoadString11249()}{StringTable.UcsAngleLabel()}{ViewRotation.Deg(ucsDeg)}{StringTable.LoadString11250()}{ViewRotation.Deg(ViewRotation.TwistFromUcs(ucsDeg))}{StringTable.Text710()}{whatChosen}{StringTable.MessageTail()}"
            + StringTable.LoadString11251());
    }

    void ApplyNorthUp()
    {
        var doc = Doc!;
        ActivateLayout(doc);
        ApplyViewRotation(doc, 0, true);
        AcadTools.UcsStatusMonitor.RefreshOnSelection();
        Report(StringTable.LoadString11252());
    }


    /// <summary>Поворот вида чертежа под угол видового экрана листа
    /// (или под направление по двум точкам).</summary>
    [CommandMethod("NZ_VID_LIST")]
    public void ViewAsSheet()
        => ErrorLog.Run(StringTable.LoadString11240(), ShowViewAsSheet);
    /// <summary>Север вверх: мировая ПСК и вид без поворота.</summary>
    [CommandMethod("NZ_SEVER")]
    public void NorthUp()
        => ErrorLog.Run(StringTable.LoadString11241(), ApplyNorthUp);
}
