/*
 * Two drawing self-tests that add houses beside a pole, check the result, and then undo their
 * changes. ConnectPoleHouses picks a pole that passes the calc-pole check and places six household
 * distribution boards around it. It then loads their connection rows, edits and applies them, and
 * changes one house's heating through the property description, reporting each stage through show.
 * AddHouseAtPole inserts one board next to a pole that has a route mark, counts the new
 * model-space entities, and checks that none remain after erasing. Both tests snapshot the
 * model-space ids before inserting, and EraseUnlisted uses that snapshot to remove everything the
 * test added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void ConnectPoleHouses(Database db, ProjectSettings s, Action<string, string, string, string> show)
    {
        var loader = new ConnectionRowsLoader();
        loader.db = db;
        loader.Settings = s;
        // The settings that were passed in are replaced by those loaded from the drawing, and the
        // load method is then set explicitly, so every later step uses this loader's settings.
        loader.Settings = ProjectSettings.Load(loader.db);
        loader.Settings.LoadMethod = Str.xI();

        PoleRecord pole;
        HashSet<ObjectId> before;
        using (var tr = loader.db.TransactionManager.StartOpenCloseTransaction())
        {
            var matcher = new CalcPoleMatcher();
            // The matcher's sets hold the node ids already used as network calculation inputs and
            // the poles that already carry a board; IsCalcPoleCandidate tests poles against them.
            matcher.inCalc = new HashSet<string>(NetCalc.BuildInputs(loader.db, tr, loader.Settings)
                .SelectMany(DelegateCache.Instance.GetNodes)
                .Select(DelegateCache.Instance.GetNodeId));
            matcher.used = new HashSet<ObjectId>(DistributionBoard.All(loader.db, tr).Select(DelegateCache.Instance.GetPoleId));
            // Takes the first pole that passes the calc-pole check, so with no
            // candidates pole is null and the check reports and stops.
            pole = Drawing.ReadPoles(loader.db, tr, null).Where(matcher.IsCalcPoleCandidate).FirstOrDefault();
            // Snapshot of model space taken before anything is inserted; EraseUnlisted later
            // deletes every entity whose id is not in this set.
            before = new HashSet<ObjectId>(((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(loader.db), OpenMode.ForRead)).Cast<ObjectId>());
        }
        if (pole == null)
        {
            show(Str.bsE(), Str.bSo(), Str.afM(), Str.FB());
            return;
        }

        using (var tr = loader.db.TransactionManager.StartTransaction())
        {
            var poleRef = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);
            for (var i = 0; i < 6; i++)
            {
                // The angle steps by π/3.5, so the six boards sit on an offset ellipse below the
                // pole. For i = 0 the board is at 14 units right of the pole and 10 units below
                // it.
                var angle = i * Math.PI / 3.5;
                var vru = new VruRecord
                {
                    Position = new Point3d(
                        pole.Position.X + loader.Settings.ToUnits(14) * Math.Cos(angle),
                        pole.Position.Y - loader.Settings.ToUnits(10) - loader.Settings.ToUnits(4) * Math.Sin(angle),
                        poleRef.Position.Z),
                    Name = $"{Str.bse()}{i + 1}",
                    PoleId = pole.Id,
                    End = Str.Wn(),
                };
                // Each house gets a 10 kW heating load, and the later read-back checks for a
                // change away from that value.
                var consumer = App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 1, Phases = 1 }, null, null);
                consumer.HeatingKw = 10;
                vru.Consumers.Add(consumer);
                DistributionBoard.Insert(loader.db, tr, space, vru, loader.Settings);
            }
            DistributionBoard.SyncLines(loader.db, tr, loader.Settings);
            tr.Commit();
        }

        // The rows are read after the insert transaction has committed, so they include the six
        // new boards.
        loader.rows = loader.LoadConnectionRows();
        show(Str.bsE(), Str.bsF(), Str.bsf(),
            $"{loader.rows.Count}{Str.Fc()}{(loader.rows.All(DelegateCache.Instance.HasAllPhases) ? Str.FA() : Str.bOv() + string.Join(Str.GetString53(), loader.rows.Select(DelegateCache.Instance.JoinPhases)))}");
        // Later steps index rows 0 to 5, so with fewer than six rows the test removes what it
        // added and stops.
        if (loader.rows.Count < 6)
        {
            EraseUnlisted(loader.db, loader.Settings, before);
            return;
        }

        var firstPr = loader.rows[0].Meter;
        var targets = new[] { Str.asw(), Str.bsG(), Str.bsg(), Str.aCa(), Str.aby() };
        // Rows 0 to 4 get one value each from targets, and row 5 gets its own separate value.
        for (var i = 0; i < targets.Length; i++)
            ConnectionsWindow.SetValue(loader.rows[i], Str.bsH(), targets[i]);
        ConnectionsWindow.SetValue(loader.rows[5], Str.bsH(), Str.bsh());
        // This takes the first option key on row 1 that IsNotFirstRow accepts; if none is
        // accepted, row 1 keeps its current row.
        var rowChoice = loader.rows[1].RowOptions.Select(DelegateCache.Instance.GetOptKey).FirstOrDefault(loader.IsNotFirstRow) ?? loader.rows[1].Row;
        ConnectionsWindow.SetValue(loader.rows[1], Str.bsI(), rowChoice);
        show(Str.bsE(), Str.bsi(), Str.bsJ(),
            $"{loader.rows.Count(DelegateCache.Instance.IsItemDirty)}{Str.Fc()}{(loader.rows[5].Error.Length > 0 ? Str.afM() : Str.FB())}{Str.GetString223()}{(loader.rows[5].Dirty ? Str.FA() : Str.FB())}");

        // Only rows marked dirty by the edits above are passed on to be applied.
        var applied = ApplyConnectionChanges(loader.db, loader.Settings, loader.rows.Where(DelegateCache.Instance.HasDirtyFlag).ToList());
        string names, tail;
        using (var tr = loader.db.TransactionManager.StartOpenCloseTransaction())
        {
            var vrus = DistributionBoard.All(loader.db, tr)
                .Where(DelegateCache.Instance.HasNamePrefix)
                .OrderBy(DelegateCache.Instance.GetVruName, NaturalComparer.Instance)
                .ToList();
            names = string.Join(Str.GetString53(), vrus.Select(DelegateCache.Instance.FormatHeatingKw));
            // The reported row comes from the second board's first consumer, and the load method
            // decides whether SpRow or StpRow is shown.
            tail = vrus.Count > 1
                ? (loader.Settings.LoadMethod == Str.PJ() ? vrus[1].Consumers[0].SpRow : vrus[1].Consumers[0].StpRow)
                : Str.GetString30();
        }

        var after = loader.LoadConnectionRows();
        // The check passes only if the first row's meter differs from the value captured before
        // the edits. Otherwise it reports the old value and the new one, or a placeholder when no
        // rows are left.
        var firstCheck = after.Count > 0 && after[0].Meter != firstPr
            ? Str.FA()
            : Str.bOv() + firstPr + Str.sf() + (after.Count > 0 ? after[0].Meter : Str.qd());
        show(Str.bsE(), Str.bsj(), Str.bsK() + rowChoice + Str.bsk(),
            $"{names}{Str.Fc()}{tail}{Str.Fc()}{firstCheck}{Str.Fc()}{(applied.StartsWith(Str.bsL(), StringComparison.Ordinal) ? Str.afM() : applied)}");

        ObjectId houseId;
        using (var tr = loader.db.TransactionManager.StartOpenCloseTransaction())
        {
            houseId = DistributionBoard.All(loader.db, tr).First(DelegateCache.Instance.IsVruNamed).Id;
        }
        var row = Props.DescribeHouse(houseId).FirstOrDefault(DelegateCache.Instance.HasStringEntry);
        // The property description exposes a setter delegate under a string key, and it is called
        // with 9.0; if no such row or delegate is found, a fallback message is used.
        var answer = row != null && row.TryGetValue(Str.ajY(), out var value) && value is Func<ObjectId, object, string> setter
            ? setter(houseId, 9d)
            : Str.bOY();

        double? heating;
        using (var tr = loader.db.TransactionManager.StartOpenCloseTransaction())
        {
            // The value is read back in a fresh transaction to confirm that the setter's change
            // was stored.
            heating = DistributionBoard.Read(tr, houseId).Consumers[0].HeatingKw;
        }
        show(Str.bsE(), Str.bsl(), Str.bsM(),
            !heating.HasValue
                ? Str.aYM() + (answer != null ? Str.Text710() + answer + Str.dd() : Str.GetString30())
                : App.Num(heating.Value, Str.eW()));
        // Cleanup also runs here on success, leaving the drawing as it was before the test.
        EraseUnlisted(loader.db, loader.Settings, before);
    }

    private static void AddHouseAtPole(Database db, ProjectSettings s, Action<string, string, string, string> show)
    {
        var filter = new NewEntityFilter();
        PoleRecord pole;
        int countBefore, added;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            pole = Drawing.ReadPoles(db, tr, null).FirstOrDefault(DelegateCache.Instance.HasRouteMark);
            filter.before = new HashSet<ObjectId>(((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>());
            // The board count taken before the insert appears in the final report for comparison.
            countBefore = DistributionBoard.All(db, tr).Count;
        }
        if (pole == null)
        {
            show(Str.bsm(), Str.bRs(), Str.afM(), Str.FB());
            return;
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var poleRef = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);
            var vru = new VruRecord
            {
                Position = new Point3d(pole.Position.X + s.ToUnits(GeoCorridorM), pole.Position.Y + s.ToUnits(9), poleRef.Position.Z),
                Name = Str.GetString30(),
                PoleId = pole.Id,
                End = Str.Wn(),
            };
            vru.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 1, Phases = 1 }, null, null));
            DistributionBoard.Insert(db, tr, space, vru, s);
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }

        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // This counts the entities that the insert and SyncLines added to model space, judged
            // against the snapshot held by the filter.
            added = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(filter.IsNewEntity);
        }
        EraseUnlisted(db, s, filter.before);

        using var check = db.TransactionManager.StartOpenCloseTransaction();
        // After EraseUnlisted the count of new entities is taken again, and it is expected to be
        // zero. The using declaration keeps this transaction open through the board count in the
        // report.
        var left = ((BlockTableRecord)check.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(filter.IsNewEntityCopy);
        show(Str.bsm(), Str.bsN(), $"{Str.bsn()}{countBefore}",
            $"{(added > 0 ? Str.afM() : Str.Byb())}{Str.Fc()}{left}{Str.Fc()}{DistributionBoard.All(db, check).Count}");
    }
}
