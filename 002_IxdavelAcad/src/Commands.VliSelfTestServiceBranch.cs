/*
 * Builds a throwaway test network to the right of the drawing's existing geometry and reports each
 * check through the supplied `add` callback. Each call passes four strings, the last being the
 * value read back from the drawing at that point. The steps are strictly ordered: every write
 * transaction commits, then `Topology.SyncAll` runs outside any transaction, and only then are
 * results read. A route with poles, two distribution boards and two pole branches is built up in
 * turn. Later checks depend on state kept in the shared `RouteContext2`: the main pole, its
 * initial mark, the pole line and the north branch pole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void BuildRoute(Database db, Action<string, string, string, string> add)
    {
        var ctx = new RouteContext2();
        ctx.SourceDatabase = db;
        ctx.Settings = ProjectSettings.Load(ctx.SourceDatabase);
        var s = ctx.Settings;
        ObjectId vruId;
        Point3d ext = db.Extmax;
        // Starting at `max(Extmax.X, 0)` plus `ToUnits(15000)` keeps the route clear of the
        // existing geometry. With `Extmax.X = -200` the origin is just `ToUnits(15000)`. With
        // `Extmax.X = 1000` it is `1000 + ToUnits(15000)`.
        ctx.OriginX = Math.Max(ext.X, 0) + s.ToUnits(15000);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.Qy(), 5) };
            pl.AddVertexAt(0, new Point2d(ctx.OriginX, 0), 0, 0, 0);
            // The route is a single straight segment `ToUnits(60)` long on the X axis.
            // `PlacePoles` below fills it with poles.
            pl.AddVertexAt(1, new Point2d(ctx.OriginX + s.ToUnits(60), 0), 0, 0, 0);
            ctx.routeId = ms.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            Drawing.MarkRoute(tr, pl, 50, false, ObjectId.Null, 4);
            Drawing.PlacePoles(db, tr, ctx.routeId, s, true, 1, out _, out _, false, null, null, null, null, null);
            // Index 1 takes the second entry of the poles found on the route, so the scenario
            // relies on `PlacePoles` producing at least two. That pole's id and its mark before
            // any sync are kept for later comparisons.
            PoleRecord mPole = Drawing.OwnPolesOnRoute(db, tr, pl, s)[1].Item1;
            ctx.mainId = mPole.Id;
            ctx.mark0 = mPole.Mark;
            // The first board sits `ToUnits(45)` below the main pole and is tied to it through
            // `PoleId`.
            var vru = new VruRecord { Position = new Point3d(mPole.Position.X, mPole.Position.Y - s.ToUnits(45), 0), Name = StringTable.bVt(), PoleId = mPole.Id, End = StringTable.Wn() };
            vru.Consumers.Add(App.Tables.HouseDefaults(new Core.Loads.Consumer { Kind = Core.Loads.ConsumerKind.House, Count = 1, Phases = 1, HeatingKw = 10, Source = StringTable.WO() }, null, null));
            vruId = DistributionBoard.Insert(db, tr, ms, vru, s);
            DistributionBoard.SyncLines(db, tr, s);
            // The board is read back by id after `Insert` and `SyncLines`, so `ServiceToBranch`
            // works on the stored record rather than the in-memory one.
            Network.ServiceToBranch(db, tr, DistributionBoard.Read(tr, vruId), s);
            tr.Commit();
        }

        // Syncing runs after commit so it sees the new route and board. The callbacks accept
        // everything and discard all messages.
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var p1 = Drawing.ReadPole(tr, ctx.mainId);
            // Compares the mark saved before the first sync with the mark after it.
            add(StringTable.bhb() + ctx.mark0 + StringTable.bVU(), StringTable.bVu(), ctx.mark0, p1.Mark);
            var vr = DistributionBoard.Read(tr, vruId);
            var p2 = Drawing.ReadPole(tr, vr.PoleId);
            ctx.PoleLineId = p2.Id;
            add(StringTable.bVV(), StringTable.bVv(), StringTable.afg(), p2.Mark);
            // The probe point is offset `(+10, -4)` units from the board's pole. The nearest
            // service pole to it is searched from the main pole.
            Point3d sp = new Point3d(p2.Position.X + s.ToUnits(10), p2.Position.Y - s.ToUnits(4), 0);
            var near = DistributionBoard.NearestServicePole(db, tr, ctx.mainId, sp, s);
            // A null result is reported with the `FB` string instead of a pole number.
            add(StringTable.bVW(), StringTable.bVw(), StringTable.VQ() + p2.Number, near == null ? StringTable.FB() : StringTable.VQ() + near.Number);

            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // If no nearest pole was found, the second board falls back to the main pole.
            var vru2 = new VruRecord { Position = sp, Name = StringTable.bVX(), PoleId = near?.Id ?? ctx.mainId, End = StringTable.Wn() };
            vru2.Consumers.Add(App.Tables.HouseDefaults(new Core.Loads.Consumer { Kind = Core.Loads.ConsumerKind.House, Count = 1, Phases = 1, HeatingKw = 10, Source = StringTable.WO() }, null, null));
            DistributionBoard.Insert(db, tr, ms, vru2, s);
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });

        // The scanner's `ActiveTransaction` must be set before the query, because `Select` and the
        // `Where`/`Sum` predicates use it. The query is lazy and only runs at `Sum`, which is
        // still inside the `using` block.
        var scanner = new BlockScanner { Owner = ctx };
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            scanner.ActiveTransaction = tr;
            var vruAll = DistributionBoard.All(db, tr).Where(ctx.IsVruAtPoleLine).ToList();
            add(StringTable.bVx(), StringTable.bVY(), StringTable.GY(), vruAll.Count.ToString());
            var rr = Drawing.ReadRoute(tr, Drawing.ReadPole(tr, ctx.PoleLineId).RouteId, s);
            add(StringTable.bVy(), StringTable.bVZ(), StringTable.bVz(), rr.Cores + StringTable.bvA());
            add(StringTable.bva(), StringTable.bVu(), ctx.mark0, Drawing.ReadPole(tr, ctx.mainId).Mark);
            add(StringTable.bvB(), StringTable.bvb(), StringTable.bvC(), ctx.DescribeHouseLabels(tr));
            int labels = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>().Where(DelegateCache.Instance.IsLiveEntityOfKind).Select(scanner.GetObjectForRead).OfType<BlockReference>()
                .Where(scanner.IsKindMatch).Sum(scanner.CountSpans);
            add(StringTable.bvc(), StringTable.bvD(), StringTable.GetString342(), labels.ToString());
        }
        // The meter pole result counts as expected only when the returned text starts with the
        // `bve` prefix, using an ordinal comparison.
        add(StringTable.bvd(), StringTable.bVE(), StringTable.bvE(), AssignMeterPole(db, s, ctx.PoleLineId).StartsWith(StringTable.bve(), StringComparison.Ordinal) ? StringTable.bvE() : StringTable.FB());
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            add(StringTable.bvF(), StringTable.bvb(), StringTable.bvf(), ctx.DescribeHouseLabels(tr));
        // The meter pole is assigned twice: first to the pole line, then back to the main pole.
        // House labels are described after each assignment.
        AssignMeterPole(db, s, ctx.mainId);
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            add(StringTable.bvG(), StringTable.bvb(), StringTable.bvC(), ctx.DescribeHouseLabels(tr));
        add(StringTable.bvg(), StringTable.bvH(), StringTable.bvh(), ExtractSegment(ctx.ReadSheetText()));
        Point3d op;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            op = Drawing.ReadPole(tr, ctx.mainId).Position;
        // The first branch starts at the main pole and is offset `CoaxialDupM` units north. Its
        // report string is kept and checked much later, after the board changes.
        string coax = BuildPoleBranch(db, s, ctx.mainId, op + new Vector3d(0, s.ToUnits(CoaxialDupM), 0), out ObjectId coaxId, 1);
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
        // The second branch starts from the first branch's pole at 40 units north of the main
        // pole. The branch pole id goes into `ctx.plNorth` for `AddVruAtNorth`.
        string north = BuildPoleBranch(db, s, coaxId, op + new Vector3d(0, s.ToUnits(40), 0), out ctx.plNorth, 1);
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
        // On failure, only the first line of the branch report is shown.
        add(StringTable.bvI(), StringTable.bvi(), StringTable.bvJ(), north.Contains(StringTable.bvj()) ? StringTable.bvJ() : north.Split('\n')[0]);

        // Boards are added near the north pole at offsets 6, -6 and 0. A sync follows each one so
        // the sheet text and remarks reflect it.
        ctx.AddVruAtNorth(StringTable.bvK(), 6);
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // Null-conditional reads turn a missing pole into an empty mark rather than an
            // exception.
            add(StringTable.bvk(), StringTable.bvL(), StringTable.bvl() + ctx.mark0, Drawing.ReadPole(tr, ctx.plNorth)?.Mark + StringTable.Fc() + Drawing.ReadPole(tr, ctx.mainId)?.Mark);
            add(StringTable.bvM(), StringTable.bvm(), StringTable.bvN(), ExtractSegment(ctx.ReadSheetText()));
            var remarks = Protocol.Collect(db, tr, s, out _);
            // The check fails if no info remark with markers exists or if any remark contains the
            // token.
            add(StringTable.bvn(), StringTable.bRk(), StringTable.bvO(),
                !remarks.Any(DelegateCache.Instance.IsInfoRemarkWithMarkers) || remarks.Any(DelegateCache.Instance.ContainsRemarkToken) ? StringTable.FB() : StringTable.bvO());
        }
        ctx.AddVruAtNorth(StringTable.bvo(), -6);
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
        add(StringTable.bvP(), StringTable.bvH(), StringTable.bvp(), ExtractSegment(ctx.ReadSheetText()));
        ctx.AddVruAtNorth(StringTable.bvQ(), 0);
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
        add(StringTable.bvq(), StringTable.bvH(), StringTable.bvR(), ExtractSegment(ctx.ReadSheetText()));
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            add(StringTable.bvq(), StringTable.bRk(), StringTable.bvr(), Protocol.Collect(db, tr, s, out _).Any(DelegateCache.Instance.IsMarkedRemark) ? StringTable.bvr() : StringTable.bvS());
        add(StringTable.bvs(), StringTable.bvi(), StringTable.bvT(), coax.Contains(StringTable.afg()) && coax.Contains(StringTable.bvt()) ? StringTable.bvT() : coax.Split('\n')[0]);

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // `First` throws if no reference support matches. Changing the main pole's mark here
            // drives the warning check below.
            PoleRecord pole = Drawing.ReadPole(tr, ctx.mainId);
            var support = App.Reference.Supports.Values.First(ctx.MatchesSupport);
            pole.Mark = support.Mark;
            Drawing.UpdatePole(db, tr, pole, s);
            tr.Commit();
        }
        // Warnings are reset so that only messages from this sync are collected by `AddWarning`.
        ctx.warns = new List<string>();
        Topology.SyncAll(db, s, _ => true, _ => { }, ctx.AddWarning);
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // Takes the route pole closest to the origin and throws if the route has none. The `L`
            // marker in the warnings decides the suffix of the reported value.
            PoleRecord first = Drawing.ReadPoles(db, tr, null).Where(ctx.IsOnRoute).OrderBy(ctx.DistanceFromOrigin).First();
            add(StringTable.bvU(), StringTable.bTb(), ctx.mark0 + StringTable.bvu(),
                first.Mark + StringTable.Fc() + (ctx.warns.Any(DelegateCache.Instance.ContainsMarkerL) ? StringTable.bUm() : StringTable.aGN()));
        }
    }
}
