using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>DXF names of the entities the debug timing pass (Commands.ExportDrawingReport) inspects.</summary>
internal static class RegenPolicy
{
    public const string BlockRefDxf = "INSERT";
    public const string Polyline3dDxf = "POLYLINE";
}

// Closures of the debug timing pass (Commands.TimingDiag.cs):
// each timed step runs the reading, sync, calculation or drawing its log line names.
public partial class Commands
{
    /// <summary>The pass's drawing, log and stopwatch.</summary>
    private sealed class RunContext2
    {
        public Database Database;
        public StringBuilder log;
        public Stopwatch Stopwatch;

        /// <summary>Milliseconds the step takes.</summary>
        internal double Time(Action step)
        {
            Stopwatch.Restart();
            step();
            Stopwatch.Stop();
            return Stopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>Reads the project settings stored in the drawing.</summary>
        internal void LoadSettings() => ProjectSettings.Load(Database);

        /// <summary>Runs the drawing sync (limited to the kinds, null = all) and logs its time under the name.</summary>
        internal void RunAndLog(string name, HashSet<string> kinds)
        {
            var sb = log;
            double ms = Time(() => LiveSync.SyncDatabase(Database, _ => false, m => sb.AppendLine("    " + m), m => sb.AppendLine("    ! " + m), kinds));
            log.AppendLine($"  {name}: {FormatInvariantNumber(ms)} мс");
        }
    }

    /// <summary>What the pass found and computed, shared by its steps.</summary>
    private sealed class ReportState2
    {
        public RunContext2 Timer;
        public ProjectSettings Settings;
        public List<ObjectId> foreign;
        /// <summary>Whether the foreign objects have to be read (through COM in AutoCAD).</summary>
        public bool need;
        public ObjectId poleId;
        public List<CalcResult> results;
        public ObjectId anyRoute;
        public ObjectId AnyVruId;

        /// <summary>Foreign objects (no plug-in data) need reading when there are any.</summary>
        internal void CollectNeed() => need = foreign.Count > 0;

        internal void CalcReport2() => CalcReport(results, Settings, false, false);

        internal void DescribePole() => SearchNear(poleId);

        internal void DescribeRoute() => SearchNear(anyRoute);

        internal void DescribeHouse() => Props.DescribeHouse(AnyVruId);

        /// <summary>
        /// Looks through model space for the target within 20 m of its own place, stopping at the
        /// target (the searches S11/S12 of the log).
        /// </summary>
        private void SearchNear(ObjectId target)
        {
            Database db = Timer.Database;
            double radius = Settings.ToUnits(20);
            using Transaction tr = db.TransactionManager.StartOpenCloseTransaction();
            Point3d? at = PlaceOf(tr.GetObject(target, OpenMode.ForRead));
            if (at == null)
                return;
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in ms)
            {
                if (id.IsErased)
                    continue;
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                Point3d? p = obj is Curve c ? c.GetClosestPointTo(at.Value, false) : PlaceOf(obj);
                if (p == null || p.Value.DistanceTo(at.Value) > radius)
                    continue;
                if (id == target)
                    break;
            }
        }

        private static Point3d? PlaceOf(DBObject obj) => obj switch
        {
            BlockReference br => br.Position,
            Curve c => c.StartPoint,
            _ => null
        };
    }

    /// <summary>Reads the poles and boards in the pass's read transaction.</summary>
    private sealed class PoleReadRunner
    {
        public ReportState2 State3;
        public Transaction Transaction;

        internal void ReadPoles() => Drawing.ReadPoles(State3.Timer.Database, Transaction, null);

        internal void ReadAllVru() => DistributionBoard.All(State3.Timer.Database, Transaction);
    }

    /// <summary>The model-space reads of the pass and the boards on poles.</summary>
    private sealed class SpaceMeasureContext
    {
        public PoleReadRunner Scanner;
        public BlockTableRecord space;
        public int EntityCount;
        public List<VruRecord> Vrus;

        private Transaction Tr => Scanner.Transaction;

        internal void CountEntities() => EntityCount = space.Cast<ObjectId>().Count();

        internal void ReadEntities()
        {
            foreach (ObjectId id in space)
                if (!id.IsErased)
                    Tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>Reads the stored kind of every block reference.</summary>
        internal void ReadKinds()
        {
            foreach (ObjectId id in space)
                if (!id.IsErased && id.ObjectClass.DxfName == RegenPolicy.BlockRefDxf)
                    NzStore.Kind(Tr, Tr.GetObject(id, OpenMode.ForRead));
        }

        internal void ReadVruPoles()
        {
            foreach (VruRecord v in Vrus)
                Drawing.ReadPole(Tr, v.PoleId);
        }

        /// <summary>Reads the routes the boards' poles stand on.</summary>
        internal void ReadVruRoutes()
        {
            ProjectSettings s = Scanner.State3.Settings;
            foreach (VruRecord v in Vrus)
                if (Drawing.ReadPole(Tr, v.PoleId) is { } pole && !pole.RouteId.IsNull && !pole.RouteId.IsErased)
                    Drawing.ReadRoute(Tr, pole.RouteId, s);
        }

        /// <summary>Reads every route of the drawing (the branches to the boards among them).</summary>
        internal void ReadBranches()
        {
            ProjectSettings s = Scanner.State3.Settings;
            foreach (ObjectId id in Drawing.AllRoutes(Scanner.State3.Timer.Database, Tr))
                Drawing.ReadRoute(Tr, id, s);
        }
    }

    /// <summary>Reads model-space objects of the foreign-object scan.</summary>
    private sealed class ForeignScanContext
    {
        public Transaction Transaction;

        internal DBObject GetDbObject(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead);

        internal bool HasNoNzData(DBObject obj) => NzStore.Read(Transaction, obj) == null;
    }

    /// <summary>The calculation steps of the pass, in one transaction that is aborted after them.</summary>
    private sealed class CalcRunner
    {
        public ReportState2 State2;
        public Transaction Transaction;

        internal void CalculateResults() => State2.results = NetCalc.CalculateAll(State2.Timer.Database, Transaction, State2.Settings);

        internal void CalculateResultsAgain() => State2.results = NetCalc.CalculateAll(State2.Timer.Database, Transaction, State2.Settings);

        /// <summary>The calculation's document tables.</summary>
        internal void ReportCalc() => Documents.Calc(State2.results, State2.Settings);

        internal void CollectProtocol() => Protocol.Collect(State2.Timer.Database, Transaction, State2.Settings, out _);
    }

    /// <summary>The transaction the substation drawings of the pass are made (and aborted) in.</summary>
    private sealed class TpLogContext
    {
        public ReportState2 State4;
        public Transaction Transaction;
    }

    /// <summary>Draws one substation's scheme right of the drawing, the current way and the older one.</summary>
    private sealed class TpDrawingRunner
    {
        public TpLogContext Holder;
        public TpRecord Tp7;
        public List<(CalcInput In, CalcResult Res)> lines;
        public Point3d Extents;

        private Database Db => Holder.State4.Timer.Database;
        private ProjectSettings S => Holder.State4.Settings;

        /// <summary>The single-line scheme (EkScheme) built from the plan and the lines' calculation.</summary>
        internal void DrawTp()
        {
            Transaction tr = Holder.Transaction;
            KlPlan plan = CableLayout.Plan(Db, tr, S);
            OneLineDrawing drawing = OneLineLayout.Build(EkScheme.Model(Db, tr, S, Tp7, plan, lines), EkScheme.Rules());
            EkScheme.Insert(Db, tr, S, CableLayout.HandleOf(Tp7.Id), drawing, EkScheme.CalcTables(Tp7, plan, lines),
                new Point3d(Extents.X + S.ToUnits(50), Extents.Y, 0), null);
        }

        /// <summary>The older scheme drawing (Scheme.Draw) of the same lines.</summary>
        internal void DrawTpAlternate() =>
            Scheme.Draw(Db, Holder.Transaction, S, Tp7, lines, false, new Point3d(Extents.X + S.ToUnits(50), Extents.Y - S.ToUnits(100), 0));
    }

    /// <summary>The drawing and log of LogPoleGroups.</summary>
    private struct DatabaseLogStateLd
    {
        public Database db;
        public StringBuilder log;
    }

    private sealed partial class DelegateCache
    {
        internal string PoleNumber3(PoleRecord pole) => pole.Number;

        /// <summary>Numbers shared by more than one pole.</summary>
        internal bool GetGroupKey(IGrouping<string, PoleRecord> group) => group.Count() > 1;

        internal string CountOfGroup(IGrouping<string, PoleRecord> group) =>
            $" {group.Key}×{group.Count()}";
    }
}
