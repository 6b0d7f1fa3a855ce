using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

// Bodies of the diagnostic dumps of Commands.39.cs (NZ_DIAG_DEM, NZ_DIAG_VVOD, NZ_DIAG_FEED,
// NZ_DIAG_POLE) and the laying test of the joint check.
public partial class Commands
{
    /// <summary>A piece laid other than plainly in the ground (pipe, air, bundle …).</summary>
    private static bool HasNonDefaultLaying(LinePiece piece) =>
        piece.Laying.Kind != Ixdavel.Core.Kl.LayingKinds.Ground;

    /// <summary>NZ_DIAG_DEM: the poles to be dismantled (own status or the status after them).</summary>
    private static void ExportDrawingSummary()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var poles = Drawing.ReadPoles(db, tr, null);
            var own = poles.Where(p => p.StatusOwn == LineStatus.Dismantle).Select(p => p.Number).ToList();
            var after = poles.Where(p => p.StatusAfter == LineStatus.Dismantle).Select(p => p.Number).ToList();
            sb.AppendLine($"Опор всего: {poles.Count}; демонтируемых: {own.Count}; демонтаж после опоры: {after.Count}.");
            if (own.Count > 0) sb.AppendLine("Демонтируемые опоры: " + string.Join(", ", own));
            if (after.Count > 0) sb.AppendLine("Демонтаж линии после опор: " + string.Join(", ", after));
            tr.Commit();
        }
        Report(sb.ToString().TrimEnd());
    }

    /// <summary>NZ_DIAG_VVOD: every service board with the pole it is fed from and its consumers.</summary>
    private static void RunSyncReport()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var boards = DistributionBoard.All(db, tr);
            var poles = Drawing.ReadPoles(db, tr, null).ToDictionary(p => p.Id, p => p.Number);
            sb.AppendLine($"Вводов: {boards.Count}; без опоры: {boards.Count(v => v.PoleId.IsNull)}.");
            foreach (var v in boards)
                sb.AppendLine($"{DistributionBoard.Caption(v)}: опора {(v.PoleId.IsNull ? "—" : poles.TryGetValue(v.PoleId, out var n) ? n : "?")}, потребителей {v.Consumers.Count}");
            tr.Commit();
        }
        Report(sb.ToString().TrimEnd());
    }

    /// <summary>NZ_DIAG_FEED: every substation with its outgoing lines and their feeders.</summary>
    private static void ExportTextReport()
    {
        var db = Doc.Database;
        var s = ProjectSettings.Load(db);
        var sb = new StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var tps = FeedChecks.All(db, tr);
            sb.AppendLine($"Подстанций: {tps.Count}.");
            foreach (var tp in tps)
            {
                var lines = FeedChecks.FeederLines(db, tr, tp.Id, s);
                sb.AppendLine($"{tp.Name}: линий {lines.Count}");
                foreach (var line in lines)
                {
                    var f = FeedChecks.ReadFeeder(tr, line);
                    sb.AppendLine($"  {line.Name} ({line.Exit}): шина {f.Bus}, {(f.NominalA is double a ? App.Num(a) + " А" : "ток не задан")}");
                }
            }
            tr.Commit();
        }
        Report(sb.ToString().TrimEnd());
    }

    /// <summary>NZ_DIAG_POLE: the picked pole's record: mark, statuses, route and consumers.</summary>
    private static void BuildReport2()
    {
        var doc = Doc;
        var pole = PickPole(doc, "опоры для отчёта");
        if (pole is null) return;
        var sb = new StringBuilder();
        sb.AppendLine($"Опора {pole.Number}: {pole.Mark}");
        sb.AppendLine($"Состояние: {LineStatus.Title(pole.StatusOwn)}; после опоры: {LineStatus.Title(pole.StatusAfter)}");
        sb.AppendLine($"Трасса: {(pole.RouteId.IsNull ? "—" : pole.RouteId.Handle.ToString())}");
        sb.AppendLine($"Потребителей: {pole.Consumers.Count}");
        foreach (var c in pole.Consumers)
            sb.AppendLine($"  {(c.Name.Length > 0 ? c.Name : Ixdavel.Core.Loads.ConsumerText.KindName(c.Kind))}: {(c.PowerKw is double kw ? App.Num(kw) : "—")} кВт × {c.Count}");
        Report(sb.ToString().TrimEnd());
    }
}
