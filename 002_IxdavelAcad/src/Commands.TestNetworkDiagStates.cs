using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and the NZ_DIAG_P119 diagnostic body of Commands.TestNetworkDiag.cs.
public partial class Commands
{
    /// <summary>State of BuildTestNetwork's cable edit: the polyline whose vertex list is written back.</summary>
    private sealed class PolylineExporter
    {
        public Polyline Polyline;

        /// <summary>Route-data edit: the stored vertex list follows the polyline as it is now.</summary>
        public void WriteVerts(Dictionary<string, string> data) => data[NzStore.KeyVerts] = Drawing.VertsText(Polyline);
    }

    /// <summary>State of AnalyzeRouteAtPole: the route under test and its substation.</summary>
    private sealed class ConsumerUpdateContext
    {
        public ObjectId routeId;
        public ObjectId TpId;
        public ProjectSettings Settings;
        public Database Database;

        /// <summary>A feeder line of the substation that runs along the route.</summary>
        public bool IsOnRoute(FeedChecks.TpLine line) => line.RouteId == routeId && line.Tp.Id == TpId;

        public bool MatchesTp(SubstationResult result) => result.Id == CableLayout.HandleOf(TpId);

        /// <summary>A pole of the route that carries consumers (cleared after the analysis).</summary>
        public bool HasRouteConsumer(PoleRecord pole) => pole.RouteId == routeId && pole.Consumers.Count > 0;
    }

    /// <summary>State of the analysis transaction of AnalyzeRouteAtPole.</summary>
    private sealed class FeederAnalysisContext
    {
        public ConsumerUpdateContext RouteFilter;
        public Transaction Transaction;

        public RouteInfo ReadRoute(ObjectId id) => Drawing.ReadRoute(Transaction, id, RouteFilter.Settings);

        /// <summary>A marked route fed neither from a source nor from a start pole.</summary>
        public bool IsUnfedRoute(RouteInfo route) => route != null && IsFreeRoute(route);
    }

    /// <summary>The sections the optimizer chose, by the handle of the pole that ends each span.</summary>
    private sealed class OptimizeContext2
    {
        public Dictionary<string, int> want;

        public bool IsSectionChanged(SpanRecord span) =>
            span.To != null && want.TryGetValue(span.To.Id.Handle.ToString(), out int section) && span.Section != section;
    }

    /// <summary>
    /// Runs one diagnostic on the active drawing and writes its rows (check, condition, expected,
    /// actual, mark) to <paramref name="fileName"/> in the debug folder (the temp folder when the
    /// variable is unset); the message names the file and the count of rows that differ.
    /// </summary>
    private static void WriteDiagRows(string fileName, Action<Database, ProjectSettings, Action<string, string, string, string>> body)
    {
        Database db = Doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        var log = new StringBuilder();
        int rows = 0, bad = 0;
        void Row(string name, string kind, string expected, string actual)
        {
            rows++;
            bool same = expected == actual;
            if (!same) bad++;
            log.AppendLine($"{name}{StringTable.Nm()}{kind}{StringTable.Nm()}{expected}{StringTable.Nm()}{actual}{StringTable.Nm()}{(same ? StringTable.GetString337() : StringTable.ez())}");
        }
        try { body(db, s, Row); }
        catch (System.Exception ex) { Row(fileName, ex.GetType().Name, StringTable.GetString30(), ex.Message); }
        string path = Path.Combine(Environment.GetEnvironmentVariable(StringTable.DebugDirVariable()) ?? Path.GetTempPath(), fileName);
        File.WriteAllText(path, log.ToString(), new UTF8Encoding(true));
        App.Message($"{path}{StringTable.Nm()}{bad}{StringTable.Nm()}{rows}");
    }

    /// <summary>The topology sync the diagnostics run between their steps: every question accepted, messages dropped.</summary>
    private static Func<bool> DiagSync(Database db, ProjectSettings s) =>
        () => Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// NZ_DIAG_P119: the test network, then the feeder, load, substation and optimization
        /// analysis of its second route at its first own pole (AnalyzeRouteAtPole).
        /// </summary>
        internal void ExportReport() => WriteDiagRows("NZ_DIAG_P119.txt", (db, s, row) =>
        {
            ObjectId routeId = BuildTestNetwork(db, s, row, DiagSync(db, s));
            ObjectId tpId;
            PoleRecord pole;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                tpId = FeedChecks.FeederLineOf(db, tr, routeId, 1, s)?.Tp.Id ?? FeedChecks.All(db, tr).Last().Id;
                pole = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s).First().Item1;
                tr.Commit();
            }
            AnalyzeRouteAtPole(db, s, row, tpId, routeId, pole);
        });
    }
}
