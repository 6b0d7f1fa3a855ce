/*
 * Places a distribution board beside the first pole that passes a route-and-mark check, labels its
 * branch line, moves it, and reports the service-line length before and after the move through a
 * four-string callback. Model-space contents are recorded before anything is added, and that
 * record is passed to EraseUnlisted at the end. Each step commits its own transaction, so later
 * reads see the board, lines and label already written. When no pole qualifies, the callback gets
 * a not-found message and nothing is changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geometry;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The after callback is invoked exactly once, on either the not-found path or after the move.
    /// </summary>
    static void PlaceVruOnPole(Database db, ProjectSettings s, Action<string, string, string, string> after)
    {
        PoleRecord pole;
        HashSet<ObjectId> membersBeforeRechain;
        ObjectId vruId;
        using (var tr0 = db.TransactionManager.StartOpenCloseTransaction())
        {
            // FirstOrDefault yields null when no pole passes the predicate, which the check below
            // handles.
            pole = Drawing.ReadPoles(db, tr0, null).FirstOrDefault(DelegateCache.Instance.HasRouteAndRnMark);
            // Taken before any insertion, so the set holds only pre-existing model-space objects.
            membersBeforeRechain = new HashSet<ObjectId>(((BlockTableRecord)tr0.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>());
        }
        if (pole == null)
        {
            after(App.Get(Ixdavel.Core.Texts.S.Closed), App.Get(Ixdavel.Core.Texts.S.FocusedPlaceOutsideAnyPole), App.Get(Ixdavel.Core.Texts.S.PoleNotFoundStep), App.Get(Ixdavel.Core.Texts.S.PoleNotFoundRange));
            return;
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var pb = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
            var ms = (BlockTableRecord)tr.GetObject(pb.OwnerId, OpenMode.ForWrite);
            // The board sits 14 units left and 10 units below the pole, converted through ToUnits,
            // at the pole block's own Z.
            var rec = new VruRecord
            {
                Position = new Point3d(pole.Position.X - s.ToUnits(14), pole.Position.Y - s.ToUnits(10), pb.Position.Z),
                Name = App.Get(Ixdavel.Core.Texts.S.Main), PoleId = pole.Id, End = App.Get(Ixdavel.Core.Texts.S.Cottage)
            };
            // One single-phase small consumer, filled with house defaults.
            rec.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Small, Count = 1, Phases = 1 }, null, null));
            vruId = DistributionBoard.Insert(db, tr, ms, rec, s);
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var rec = DistributionBoard.Read(tr, vruId);
            // First throws if SyncLines created no branch line for the board; Item2 is the line's
            // polyline id.
            var b = DistributionBoard.BranchLines(db, tr, rec).First();
            var pl = (Polyline)tr.GetObject(b.Item2, OpenMode.ForRead);
            // The board's branch label: a leader of the branch-label kind linked to the board.
            bool IsVruBlock(BlockReference x) => NzStore.Kind(tr, x) == global::App.Text.StringTable.aPA() && NzStore.ReadLink(tr, x) == vruId;
            var lbl = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>()
                .Where(DelegateCache.Instance.IsFnEntityCopy).Select(x => tr.GetObject(x, OpenMode.ForRead)).OfType<BlockReference>().First(IsVruBlock);
            // Length in metres uses MetersPerUnit, or 1 when unset; e.g. a 25-unit polyline at 0.5
            // m per unit gives 12.5.
            var (d, dt) = HouseLabels.BranchTexts(rec, b.Item1, pl.Length * s.MetersPerUnit.GetValueOrDefault(1d), s);
            // The leader is anchored at 80% of the way along the branch polyline.
            Labels.UpdateLeader(db, tr, lbl, pl.GetPointAtDist(pl.Length * 0.8), d, dt);
            tr.Commit();
        }

        using (var tr = db.TransactionManager.StartTransaction()) { DistributionBoard.SyncLines(db, tr, s); tr.Commit(); }

        // The length of the board's service line in metres (0 while it has none).
        double CalculateVruDistance(Transaction t) => DistributionBoard.LengthM(db, t, DistributionBoard.Read(t, vruId), s) ?? 0d;
        string range;
        // First reading, taken before the board is moved.
        using (var tr = db.TransactionManager.StartOpenCloseTransaction()) range = App.Num(CalculateVruDistance(tr), App.Get(Ixdavel.Core.Texts.S.EditRange));
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var r = (BlockReference)tr.GetObject(vruId, OpenMode.ForWrite);
            // Shifts the board by (-4, -3) units, a 5-unit diagonal step.
            r.TransformBy(Matrix3d.Displacement(new(s.ToUnits(-4), s.ToUnits(-3), 0)));
            var moved = DistributionBoard.Read(tr, vruId);
            // The stored record is given the block's new position so the written data and
            // SyncLines match the moved geometry.
            moved.Position = r.Position;
            DistributionBoard.Write(db, tr, moved, s);
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }
        // Appends the post-move reading, so range reads "before, separator, after".
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            range += App.Get(Ixdavel.Core.Texts.S.RangeSeparator) + App.Num(CalculateVruDistance(tr), App.Get(Ixdavel.Core.Texts.S.EditRange));
        after(App.Get(Ixdavel.Core.Texts.S.Closed), App.Get(Ixdavel.Core.Texts.S.EditingPanelOpened), App.Get(Ixdavel.Core.Texts.S.RightClickAfterYoureDoneToSave), range);
        EraseUnlisted(db, s, membersBeforeRechain);
    }
}
