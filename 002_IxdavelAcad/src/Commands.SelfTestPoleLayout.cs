/*
 * Runs a self-test on a drawing. It takes the first pole that passes a route check, places two
 * distribution boards under it, and then edits their branch labels and leaders one step at a time.
 * The edits are label shifts, leader slides, a board move, a flip, a section change, an overlap
 * with the pole, a paired-branch move and a data strip. Each step reads the branch connection,
 * edits, calls SyncLines, reads again, and passes the comparison to `report` as four strings.
 * Later steps reuse the label, line and readings of earlier ones, so the order matters. The method
 * ends by erasing every model-space object that was not present at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
// Цикл: две ВРУ одной опоры — проверка, что подписи ответвлений и выноски
// следуют за перемещением, отражением, сменой сечения и очисткой данных.
private static void BuildPoleLayout(Autodesk.AutoCAD.DatabaseServices.Database db, ProjectSettings settings, System.Action<string, string, string, string> report)
{
    // The context carries the database and settings, and later `pole` and `line1`, which its
    // helper methods read.
    LeaderContext ctx = new LeaderContext { Database = db, Settings = settings };
    // Snapshot of model-space ids taken before anything is inserted; EraseUnlisted uses it at the
    // end to remove only what the test added.
    HashSet<Autodesk.AutoCAD.DatabaseServices.ObjectId> existing;
    using (var tr = ctx.Database.TransactionManager.StartOpenCloseTransaction())
    {
        // FirstOrDefault yields null when no pole passes the predicate.
        ctx.pole = Drawing.ReadPoles(ctx.Database, tr, null).FirstOrDefault(DelegateCache.Instance.HasRouteAndRn);
        existing = new HashSet<Autodesk.AutoCAD.DatabaseServices.ObjectId>(((Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)
            tr.GetObject(Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(ctx.Database),
                Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Cast<Autodesk.AutoCAD.DatabaseServices.ObjectId>());
    }
    // Without a suitable pole the test reports and returns before creating anything, so no cleanup
    // is needed.
    if (ctx.pole == null) { report(StringTable.bRU(), StringTable.bRs(), StringTable.afM(), StringTable.FB()); return; }

    ObjectId firstVru, secondVru;
    using (var tr = ctx.Database.TransactionManager.StartTransaction())
    {
        var poleRef = (BlockReference)tr.GetObject(ctx.pole.Id, OpenMode.ForRead);
        // Both boards go into the block that owns the pole reference, so it is opened for write.
        var space = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);

        // The boards sit on either side of the pole. If ToUnits returned its argument unchanged,
        // the first would be at (X−16, Y−GeoCorridorM) and the second at (X+16, Y−14). Both take
        // the Z of the pole's block reference.
        var first = new VruRecord
        {
            Position = new Point3d(
                ctx.pole.Position.X - ctx.Settings.ToUnits(16),
                ctx.pole.Position.Y - ctx.Settings.ToUnits(GeoCorridorM),
                poleRef.Position.Z),
            Name = StringTable.bRu(),
            PoleId = ctx.pole.Id,
            End = StringTable.Wn(),
        };
        // One single-phase house consumer, so the first board is expected to produce one house
        // branch.
        first.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
        firstVru = DistributionBoard.Insert(ctx.Database, tr, space, first, ctx.Settings);

        // The second board has separate three-phase heating and a 10 kW heating load; the
        // paired-branch step below checks that this gives exactly two house branches.
        var second = new VruRecord
        {
            Position = new Point3d(
                ctx.pole.Position.X + ctx.Settings.ToUnits(16),
                ctx.pole.Position.Y - ctx.Settings.ToUnits(14),
                poleRef.Position.Z),
            Name = StringTable.bRV(),
            PoleId = ctx.pole.Id,
            End = StringTable.Wn(),
            SeparateHeat = true,
            HeatPhases = 3,
            Meter = StringTable.adt(),
        };
        second.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1, HeatingKw = 10 }, null, null));
        secondVru = DistributionBoard.Insert(ctx.Database, tr, space, second, ctx.Settings);

        // Lines are synced inside the insert transaction so branches exist before GetHouseBranches
        // is called.
        DistributionBoard.SyncLines(ctx.Database, tr, ctx.Settings);
        tr.Commit();
    }

    // Indexing [0] throws if the board produced no house branch.
    var firstBranch = ctx.GetHouseBranches(firstVru)[0];
    ObjectId label = firstBranch.Item1;
    ctx.line1 = firstBranch.Item2;
    ctx.ReadBranchConnection(label, ctx.line1);

    var moves = new List<string>();
    var shifts = new (string, Vector3d)[]
    {
        (StringTable.bRv(), new Vector3d(0, ctx.Settings.ToUnits(3), 0)),
        (StringTable.bRW(), new Vector3d(ctx.Settings.ToUnits(3), 0, 0)),
        (StringTable.bRw(), new Vector3d(ctx.Settings.ToUnits(2.1), ctx.Settings.ToUnits(2.1), 0)),
    };
    // For each shift only the label block moves. Item1 is expected to move by exactly the shift,
    // and Item2 is expected to stay put. The diagonal case moves about 2.97 converted units
    // (2.1·√2).
    foreach (var (title, shift) in shifts)
    {
        var beforeShift = ctx.ReadBranchConnection(label, ctx.line1);
        ctx.MoveBlock(label, shift);
        ctx.SyncLines();
        var afterShift = ctx.ReadBranchConnection(label, ctx.line1);
        string labelState = ctx.IsWithinTolerance(afterShift.Item1, beforeShift.Item1 + shift)
            ? StringTable.bRX()
            : StringTable.alO() + FormatPoint3(afterShift.Item1);
        string lineState = ctx.IsWithinTolerance(afterShift.Item2, beforeShift.Item2)
            ? StringTable.bRY()
            : StringTable.bRx() + FormatPoint3(afterShift.Item2);
        moves.Add($"{title}{StringTable.mV()}{labelState}{StringTable.GetString223()}{lineState}");
    }

    var afterMoves = ctx.ReadBranchConnection(label, ctx.line1);
    // After the three shifts, the report also records whether the connection data (Item7) holds
    // the bRz key.
    report(StringTable.bRU(), StringTable.bRy(), StringTable.bRZ(),
        string.Join(StringTable.Fc(), moves) + StringTable.Fc() +
        (afterMoves.Item7.ContainsKey(StringTable.bRz()) ? StringTable.bRz() : StringTable.brA()));

    // The leader end slides to 70% along the line; the check expects Item1 to stay where it was
    // after the moves.
    ctx.UpdateLeader(label, ctx.GetPointAlongLine(0.7));
    ctx.SyncLines();
    var slid = ctx.ReadBranchConnection(label, ctx.line1);
    report(StringTable.bRU(), StringTable.bra(), StringTable.brB(),
        App.Num(slid.Item3, StringTable.tl()) + StringTable.Fc() +
        (ctx.IsWithinTolerance(slid.Item1, afterMoves.Item1) ? StringTable.brb() : StringTable.alO() + FormatPoint3(slid.Item1)));

    // The point at SameAxisM is taken on the line, and the direction runs from it toward the 0.31
    // point. (−dy, dx) rotates that direction 90° counter-clockwise, so a direction of (1,0) puts
    // offAxis ToUnits(2) straight above onAxis.
    Point3d onAxis = ctx.GetPointAlongLine(SameAxisM);
    Vector3d direction = (ctx.GetPointAlongLine(0.31) - onAxis).GetNormal();
    Point3d offAxis = onAxis + new Vector3d(-direction.Y, direction.X, 0) * ctx.Settings.ToUnits(2);
    ctx.UpdateLeader(label, offAxis);
    ctx.SyncLines();
    var offset = ctx.ReadBranchConnection(label, ctx.line1);
    // Item4 is reported as a gap only when it is at least ToUnits(0.01), scaled to meters by
    // MetersPerUnit (1 when unset). The negated comparison also takes this branch for NaN.
    string gap = !(offset.Item4 < ctx.Settings.ToUnits(0.01))
        ? StringTable.brD() + App.Num(offset.Item4 * (ctx.Settings.MetersPerUnit ?? 1), StringTable.tl()) + StringTable.SU()
        : StringTable.brd();
    string offsetLabel = ctx.IsWithinTolerance(offset.Item1, slid.Item1)
        ? StringTable.brb()
        : StringTable.alO() + FormatPoint3(offset.Item1);
    report(StringTable.bRU(), StringTable.brC(), StringTable.brc(),
        $"{gap}{StringTable.Fc()}{App.Num(offset.Item3, StringTable.tl())}{StringTable.Fc()}{offsetLabel}");

    // The board is displaced by (−4, −3) converted units, and its record position is rewritten
    // from the moved reference before Write and SyncLines, so stored data and geometry agree.
    var beforeVruMove = ctx.ReadBranchConnection(label, ctx.line1);
    using (var tr = ctx.Database.TransactionManager.StartTransaction())
    {
        var vruRef = (BlockReference)tr.GetObject(firstVru, OpenMode.ForWrite);
        vruRef.TransformBy(Matrix3d.Displacement(new Vector3d(ctx.Settings.ToUnits(-4), ctx.Settings.ToUnits(-3), 0)));
        VruRecord movedRecord = DistributionBoard.Read(tr, firstVru);
        movedRecord.Position = vruRef.Position;
        DistributionBoard.Write(ctx.Database, tr, movedRecord, ctx.Settings);
        DistributionBoard.SyncLines(ctx.Database, tr, ctx.Settings);
        tr.Commit();
    }

    // Branches are looked up again after the move; the report notes whether the label id is still
    // the original one.
    var movedBranch = ctx.GetHouseBranches(firstVru)[0];
    ObjectId movedLabel = movedBranch.Item1;
    ObjectId movedLine = movedBranch.Item2;
    var follow = ctx.ReadBranchConnection(movedLabel, movedLine);
    // The check is rigid when label and line point moved by the same vector. If both moved by (−4,
    // −3), the difference is zero, which is below ToUnits(0.01).
    bool rigid = (follow.Item1 - beforeVruMove.Item1 - (follow.Item2 - beforeVruMove.Item2)).Length < ctx.Settings.ToUnits(0.01);
    report(StringTable.bRU(), StringTable.brE(), StringTable.bre(),
        $"{App.Num(follow.Item3, StringTable.tl())}{StringTable.Fc()}{(rigid ? StringTable.brf() : StringTable.brF())}{StringTable.Fc()}{(movedLabel == label ? StringTable.brg() : StringTable.brG())}");

    // Only the label's flip flag is toggled. The connection is read before the flip, right after
    // it, and after SyncLines, so the report can compare the side (Item6), the line point and the
    // label position across the sync.
    var beforeFlip = ctx.ReadBranchConnection(label, movedLine);
    using (var tr = ctx.Database.TransactionManager.StartTransaction())
    {
        var flipRef = (BlockReference)tr.GetObject(label, OpenMode.ForWrite);
        Labels.SetFlipped(flipRef, !Labels.IsFlippedFlagSet(flipRef));
        tr.Commit();
    }
    var flipped = ctx.ReadBranchConnection(label, movedLine);
    ctx.SyncLines();
    var synced = ctx.ReadBranchConnection(label, movedLine);
    string sideState = synced.Item6 != beforeFlip.Item6 ? StringTable.bri() : StringTable.brI();
    string lineAfterFlip = ctx.IsWithinTolerance(synced.Item2, beforeFlip.Item2)
        ? StringTable.bRY()
        : StringTable.bRx() + FormatPoint3(synced.Item2);
    string labelAfterFlip = ctx.IsWithinTolerance(synced.Item1, flipped.Item1)
        ? StringTable.brj()
        : StringTable.brJ() + FormatPoint3(flipped.Item1) + StringTable.sf() + FormatPoint3(synced.Item1);
    report(StringTable.bRU(), StringTable.brH(), StringTable.brh(),
        $"{sideState}{StringTable.Fc()}{lineAfterFlip}{StringTable.Fc()}{labelAfterFlip}");

    // Changing the section to 25 is expected to change the branch text (Item5) but leave both the
    // label and the line point where they were after the flip sync.
    using (var tr = ctx.Database.TransactionManager.StartTransaction())
    {
        VruRecord resizedRecord = DistributionBoard.Read(tr, firstVru);
        resizedRecord.Section = 25;
        DistributionBoard.Write(ctx.Database, tr, resizedRecord, ctx.Settings);
        DistributionBoard.SyncLines(ctx.Database, tr, ctx.Settings);
        tr.Commit();
    }
    var resized = ctx.ReadBranchConnection(label, movedLine);
    report(StringTable.bRU(), StringTable.brK(), StringTable.brk(),
        (resized.Item5.Contains(StringTable.brL()) ? StringTable.brl() : resized.Item5) + StringTable.Fc() +
        (ctx.IsWithinTolerance(resized.Item1, synced.Item1) && ctx.IsWithinTolerance(resized.Item2, synced.Item2)
            ? StringTable.brm()
            : StringTable.brM()));

    // The scope carries the transaction that its GetDbObject and IsPoleBlock delegates use. The
    // finally block disposes it whether or not Commit runs.
    var scope = new BlockTransactionScope { LeaderContext = ctx };
    scope.ActiveTransaction = scope.LeaderContext.Database.TransactionManager.StartTransaction();
    try
    {
        var overlapRef = (BlockReference)scope.ActiveTransaction.GetObject(label, OpenMode.ForWrite);
        BlockReference poleBlock = ((BlockTableRecord)scope.ActiveTransaction.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(scope.LeaderContext.Database), OpenMode.ForRead))
            .Cast<ObjectId>()
            .Where(DelegateCache.Instance.IsFnEntityC)
            .Select(scope.GetDbObject)
            .OfType<BlockReference>()
            .FirstOrDefault(scope.IsPoleBlock);
        // The label is moved only when a pole block is found and both it and the label have
        // extents; otherwise the transaction commits unchanged.
        if (poleBlock != null)
        {
            Extents3d? poleBox = Labels.BlockExtents(scope.ActiveTransaction, poleBlock);
            if (poleBox.HasValue)
            {
                Extents3d? labelBox = Labels.BlockExtents(scope.ActiveTransaction, overlapRef);
                if (labelBox.HasValue)
                {
                    Extents3d pb = poleBox.Value;
                    Extents3d lb = labelBox.Value;
                    // Both centres are taken in XY with Z set to 0, so the displacement is planar.
                    // A pole box (0,0)–(4,2) has centre (2,1), and a label box (10,10)–(12,11) has
                    // centre (11,10.5), giving a move of (−9, −9.5).
                    var poleCentre = new Point3d((pb.MinPoint.X + pb.MaxPoint.X) / 2, (pb.MinPoint.Y + pb.MaxPoint.Y) / 2, 0);
                    var labelCentre = new Point3d((lb.MinPoint.X + lb.MaxPoint.X) / 2, (lb.MinPoint.Y + lb.MaxPoint.Y) / 2, 0);
                    overlapRef.TransformBy(Matrix3d.Displacement(poleCentre - labelCentre));
                }
            }
        }
        scope.ActiveTransaction.Commit();
    }
    finally
    {
        scope.ActiveTransaction?.Dispose();
    }

    // This reading is taken before SyncLines, so it is the overlapped position that the sync is
    // tested against.
    var overlapped = ctx.ReadBranchConnection(label, movedLine);
    ctx.SyncLines();
    string verdict;
    using (var tr = ctx.Database.TransactionManager.StartOpenCloseTransaction())
    {
        // If SyncLines erased the label, the pre-sync reading stands in, and the verdict takes its
        // failing branch because `alive` is false.
        bool alive = !label.IsErased;
        var resolved = alive ? ctx.ReadBranchConnection(label, movedLine) : overlapped;
        // `flagged` is true when any protocol entry matches the DelegateCache predicate.
        bool flagged = Protocol.Collect(ctx.Database, tr, ctx.Settings, out _).Any(DelegateCache.Instance.TextStartsCffContainsDnl);
        verdict = (alive && ctx.IsWithinTolerance(resolved.Item1, overlapped.Item1) ? StringTable.aMl() : StringTable.brN()) +
            StringTable.Fc() + (flagged ? StringTable.brn() : StringTable.aGN());
    }
    report(StringTable.bRU(), StringTable.brO(), StringTable.bro(), verdict);

    var secondBranches = ctx.GetHouseBranches(secondVru);
    string pairResult = StringTable.brP() + secondBranches.Count.ToString();
    // Moving the first branch label of the second board up by ToUnits(4) must leave the other
    // branch's label and line point unchanged.
    if (secondBranches.Count == 2)
    {
        var otherBefore = ctx.ReadBranchConnection(secondBranches[1].Item1, secondBranches[1].Item2);
        ctx.MoveBlock(secondBranches[0].Item1, new Vector3d(0, ctx.Settings.ToUnits(4), 0));
        ctx.SyncLines();
        var otherAfter = ctx.ReadBranchConnection(secondBranches[1].Item1, secondBranches[1].Item2);
        var movedOne = ctx.ReadBranchConnection(secondBranches[0].Item1, secondBranches[0].Item2);
        pairResult = (ctx.IsWithinTolerance(otherAfter.Item1, otherBefore.Item1) && ctx.IsWithinTolerance(otherAfter.Item2, otherBefore.Item2)
                ? StringTable.brQ()
                : StringTable.brp()) +
            StringTable.Fc() + (movedOne.Item7.ContainsKey(StringTable.bRz()) ? StringTable.brR() : StringTable.brq());
    }
    report(StringTable.bRU(), StringTable.brr(), StringTable.brS(), pairResult);

    // The strip test uses the second board's second branch when it has more than one branch, and
    // otherwise falls back to the first board's label and moved line.
    ObjectId lastLabel = secondBranches.Count > 1 ? secondBranches[1].Item1 : label;
    ObjectId lastLine = secondBranches.Count > 1 ? secondBranches[1].Item2 : movedLine;
    ctx.ReadBranchConnection(lastLabel, lastLine);
    // Nine keys are removed from the label's stored data, which is written back with its original
    // link. The label is then shifted 1.5 converted units right in the same transaction, before
    // any sync.
    using (var tr = ctx.Database.TransactionManager.StartTransaction())
    {
        var strippedRef = (BlockReference)tr.GetObject(lastLabel, OpenMode.ForWrite);
        Dictionary<string, string> data = NzStore.Read(tr, strippedRef);
        ObjectId link = NzStore.ReadLink(tr, strippedRef);
        var keys = new[]
        {
            StringTable.brs(), StringTable.brT(), StringTable.brt(), StringTable.brU(),
            StringTable.bRz(), StringTable.bru(), StringTable.aYv(),
        };
        foreach (string key in keys)
            data.Remove(key);
        data.Remove(StringTable.Nw());
        data.Remove(StringTable.WR());
        NzStore.Write(tr, strippedRef, StringTable.aPA(), data, link);
        strippedRef.TransformBy(Matrix3d.Displacement(new Vector3d(ctx.Settings.ToUnits(1.5), 0, 0)));
        tr.Commit();
    }
    var stripped = ctx.ReadBranchConnection(lastLabel, lastLine);
    ctx.SyncLines();
    var restored = ctx.ReadBranchConnection(lastLabel, lastLine);
    // A pass requires that SyncLines keeps the stripped label and line point in place and restores
    // at least the brs and brt keys.
    report(StringTable.bRU(), StringTable.brV(), StringTable.brv(),
        (ctx.IsWithinTolerance(restored.Item1, stripped.Item1) && ctx.IsWithinTolerance(restored.Item2, stripped.Item2)
            ? StringTable.brw()
            : StringTable.brW()) +
        StringTable.Fc() +
        (restored.Item7.ContainsKey(StringTable.brs()) && restored.Item7.ContainsKey(StringTable.brt())
            ? StringTable.brx()
            : StringTable.brX()));

    report(StringTable.bRU(), StringTable.brY(), StringTable.bry(), StringTable.bry());
    // Everything added since the initial snapshot is erased, including both boards and their
    // branches.
    EraseUnlisted(ctx.Database, ctx.Settings, existing);
}
}
