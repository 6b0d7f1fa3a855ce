/*
 * Two scenario routines build small throwaway networks to the right of the current drawing and
 * report what the drawing logic produces through a caller-supplied check callback. Each check call
 * passes four strings; the fourth equals the third when the inspected condition holds, and
 * otherwise carries the observed text. BuildRouteReport adds a two-vertex route with poles and
 * three distribution boards, then runs a sequence of transactions. Later transactions depend on
 * state committed by earlier ones, both drawing objects and saved project settings.
 * HighlightRouteAndSync recolours a route's entities while temporarily changing the database's
 * current colour and lineweight, and always restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Loads;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Everything this creates stays in the drawing after commit. Settings it changes are put
        /// back to the fallback text before the last commit.
        /// </summary>
        private static void BuildRouteReport(Database db, Action<string, string, string, string> check)
        {
            var bd = ProjectSettings.Load(db);
            // Math.Max keeps the start at or right of zero: with Extmax.X at -50 the route starts
            // at U(15000), and with 2000 it starts at 2000 + U(15000).
            var startX = Math.Max(db.Extmax.X, 0) + bd.U(15000);
            ObjectId route;
            Point3d housesAt;
            PoleRecord end;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Model space is opened for write so the route and the boards can be appended.
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, Str.Text1713(), 5) };
                pl.AddVertexAt(0, new Point2d(startX, 0), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(startX + bd.U(80), 0), 0, 0, 0);
                route = ms.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                // The route is marked first, then poles are placed on it. OwnPolesOnRoute then
                // reads those poles back in an order where First and Last are used as the route's
                // two ends.
                Drawing.MarkRoute(tr, pl, 50, false, default(ObjectId), 4);
                Drawing.PlacePoles(db, tr, route, bd, true, 1, out _, out _, false, null, null, null, null, null);
                end = Drawing.OwnPolesOnRoute(db, tr, pl, bd).Last().Item1;
                // Houses sit beside the last pole, offset by U(15) in X and -U(17) in Y. Later
                // HouseAt probes measure from this point.
                housesAt = new Point3d(end.Position.X + bd.U(15), end.Position.Y - bd.U(17), 0);
                // Two houses are placed U(0.2) apart, both tied to the end pole. This puts more
                // than one board on the same pole.
                for (var i = 0; i < 2; i++)
                {
                    var house = new VruRecord
                    {
                        Position = new Point3d(housesAt.X + bd.U(0.2 * i), housesAt.Y, 0),
                        Name = Str.GetString30(),
                        PoleId = end.Id,
                        End = Str.Text2315()
                    };
                    house.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1, HeatingKw = 10, Source = Str.Text2316() }, null, null));
                    DistributionBoard.Insert(db, tr, ms, house, bd);
                }
                var firstPole = Drawing.OwnPolesOnRoute(db, tr, pl, bd).First().Item1;
                // This board lies U(40) before the first pole, on the side away from the route.
                // Its name is later used to find it again.
                var far = new VruRecord
                {
                    Position = new Point3d(firstPole.Position.X - bd.U(40), firstPole.Position.Y, 0),
                    Name = Str.Text10390(),
                    PoleId = firstPole.Id,
                    End = Str.Text2315()
                };
                far.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
                DistributionBoard.Insert(db, tr, ms, far, bd);
                // Lines are synced after all three boards exist so that the service polylines are
                // in place before commit.
                DistributionBoard.SyncLines(db, tr, bd);
                tr.Commit();
            }
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                var firstPole = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(route, OpenMode.ForRead), bd).First().Item1;
                // Null results fall back to the same text so the Contains calls do not throw. The
                // check passes only if all three fragments appear.
                var obstacle = Network.BranchObstacle(tr, firstPole, bd) ?? Str.GetString30();
                check(Str.Text10391(), Str.Text10365(), Str.Text10392(),
                    obstacle.Contains(Str.Text10393()) && obstacle.Contains(Str.Text10394()) && obstacle.Contains(Str.Text10395()) ? Str.Text10392() : obstacle);
                var farVru = DistributionBoard.All(db, tr).First(v => v.Name == Str.Text10390());
                var warning = DistributionBoard.Warning(db, tr, farVru, bd) ?? Str.GetString30();
                check(Str.Text10396(), Str.Text10397(), Str.Text10398(), warning.Contains(Str.Text10399()) ? Str.Text10398() : warning);
                // Finds the model-space polyline whose service owner is the far board. First
                // throws if SyncLines created none.
                var serviceId = ms.Cast<ObjectId>()
                    .Where(id => !id.IsErased && id.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Polyline))))
                    .First(id => DistributionBoard.OfService(tr, id)?.Id == farVru.Id);
                var serviceName = DistributionBoard.OfService(tr, serviceId)?.Name;
                check(Str.Text10400(), Str.Text10401(), Str.Text10402(),
                    serviceName != null ? Str.Text10404() + serviceName + Str.Text644() : Str.Text10403());
            }
            List<Remark> remarks;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // Item2 of the label lookup for the end pole is reported with one substring
                // replaced.
                var label = HouseLabels.FindLabelText(db, tr, end.Id)?.Item2 ?? Str.GetString30();
                check(Str.Text10405(), Str.Text10406(), Str.Text10407(), label.Replace(Str.Text555(), Str.Text2726()));
                // Remarks are collected once here and reused by the plan-block check and the dome
                // count below.
                remarks = Protocol.Collect(db, tr, bd, out _);
                check(Str.Text10408(), Str.Text9901(), Str.Text10409(),
                    remarks.Any(m => m.Kind == RemarkKind.BadPlanBlock) ? Str.Text10409() : Str.Text10384());
                var nearHouse = DistributionBoard.HouseAt(db, tr, new Point3d(housesAt.X + bd.U(0.5), housesAt.Y + bd.U(SameAxisM), 0), bd);
                check(Str.Text10410(), Str.Text10411(), Str.Text10412(), nearHouse != null ? Str.Text10412() : Str.Text10413());
                var farHouse = DistributionBoard.HouseAt(db, tr, new Point3d(housesAt.X + bd.U(6), housesAt.Y, 0), bd);
                check(Str.Text10414(), Str.Text10411(), Str.Text10415(), farHouse == null ? Str.Text10415() : Str.Text10416());
                var building = DistributionBoard.All(db, tr).Where(v => v.PoleId == end.Id).OrderBy(v => v.Id.Handle.Value).First();
                check(Str.Text10417(), Str.Text10418(), Str.Text10419(),
                    (DistributionBoard.Title(building).StartsWith(Str.Text2545(), StringComparison.Ordinal) ? Str.Text10420() : DistributionBoard.Title(building))
                    + Str.Text10421() + (SignLabels.VruItem(building, new List<string>(), null).Top.StartsWith(Str.Text2545(), StringComparison.Ordinal) ? Str.Text10420() : SignLabels.VruItem(building, new List<string>(), null).Top) + Str.Text644());
                // These three records are never inserted. They only show how Title formats each
                // combination of End, Name and Cable.
                var y = new VruRecord { End = Str.Text10422(), Name = Str.Text10423() };
                var z = new VruRecord { Cable = true, Name = Str.Text3049() };
                var aa = new VruRecord { End = Str.Text2315() };
                check(Str.Text10424(), Str.Text10425(), Str.Text10426(),
                    DistributionBoard.Title(y) + Str.Text2726() + DistributionBoard.Title(z) + Str.Text2726() + DistributionBoard.Title(aa));
                var consumer = DistributionBoard.All(db, tr).Where(v => v.PoleId == end.Id).OrderBy(v => v.Id.Handle.Value).First().Consumers[0];
                check(Str.Text10427(), Str.Text10428(), Str.Text10429(),
                    Str.Text10430() + consumer.StpRow + Str.Text10431() + consumer.SpRow + Str.Text644() + (consumer.RowDefault ? Str.Text10432() : Str.GetString30()));
                var domes = remarks.Count(m => m.Kind == RemarkKind.ThreeFrameDome);
                // Passes only when exactly one dome remark exists; otherwise the count is appended
                // to the reported text.
                check(Str.Text10433(), Str.Text10434(), Str.Text10435(),
                    domes != 1 ? Str.Text10436() + domes : Str.Text10435());
            }
            // RowDefault is cleared on every board attached to this route's poles and written
            // back. The summary must then be empty, and the change is committed.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ours = new HashSet<ObjectId>(Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(route, OpenMode.ForRead), bd).Select(p => p.Item1.Id));
                foreach (var vru in DistributionBoard.All(db, tr).Where(v => ours.Contains(v.PoleId)))
                {
                    foreach (var c in vru.Consumers) c.RowDefault = false;
                    DistributionBoard.Write(db, tr, vru, bd);
                }
                check(Str.Text10437(), Str.Text9901(), Str.Text3354(),
                    Protocol.BuildSummary(db, tr, bd, out _).Length == 0 ? Str.Text3354() : Str.Text10438());
                tr.Commit();
            }
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The pole set is rebuilt inside this transaction because ObjectIds from the
                // previous one are only used as keys, and the route is read again here.
                var ours = new HashSet<ObjectId>(Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(route, OpenMode.ForRead), bd).Select(p => p.Item1.Id));
                foreach (var vru in DistributionBoard.All(db, tr).Where(v => ours.Contains(v.PoleId)))
                {
                    foreach (var c in vru.Consumers) c.RowDefault = true;
                    DistributionBoard.Write(db, tr, vru, bd);
                }
                // StpRows needs at least three entries. For SpRows, the second entry is used only
                // when more than one exists, else the fallback text.
                var stp = App.Tables.StpRows[2].Key;
                var sp = App.Tables.SpRows(Str.Text2366()).Count > 1 ? App.Tables.SpRows(Str.Text2366())[1].Key : Str.GetString30();
                // The defaults are saved for later Load calls and also copied into bd.
                // ApplyDefaultHouseRows reads bd, which was loaded before this change.
                var saved = ProjectSettings.Load(db);
                saved.DefaultHouseStp = stp;
                saved.DefaultHouseSp = sp;
                saved.Save(db);
                bd.DefaultHouseStp = stp;
                bd.DefaultHouseSp = sp;
                var applied = DistributionBoard.ApplyDefaultHouseRows(db, tr, bd);
                // Despite the name, this reads the first route-linked consumer's StpRow after the
                // defaults were applied.
                var stpBefore = DistributionBoard.All(db, tr).First(v => ours.Contains(v.PoleId)).Consumers[0].StpRow;
                var remarksAfter = Protocol.Collect(db, tr, bd, out _);
                var shaped = remarksAfter.FirstOrDefault(m => m.Kind == RemarkKind.ShapedRowExempt);
                var note = shaped != null ? (shaped.Info ? Str.Text10440() : Str.Text10439()) : Str.Text3465();
                var coveredFree = !remarksAfter.Any(m => m.Kind == RemarkKind.CoveredRowAmbiguous);
                var probe = App.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 });
                // The expected text always shows at least one applied board. The actual text
                // switches to other wording when applied is zero or less, so such a run cannot
                // match.
                check(Str.Text10441(), Str.Text10442(),
                    Str.Text10443() + Math.Max(1, applied) + Str.Text10444() + stp + Str.Text10445() + stp,
                    Str.Text10443() + (applied <= 0 ? Str.GetString342() : Math.Max(1, applied) + Str.Text1012()) + Str.Text525()
                    + stpBefore + Str.Text525() + note + Str.Text525() + (coveredFree ? Str.Text7907() : Str.Text7908()) + Str.Text525() + probe.StpRow);
                // Both copies of the defaults are reset and reapplied. The board must then fall
                // back to the first StpRows key.
                saved.DefaultHouseStp = Str.GetString30();
                saved.DefaultHouseSp = Str.GetString30();
                saved.Save(db);
                bd.DefaultHouseStp = Str.GetString30();
                bd.DefaultHouseSp = Str.GetString30();
                DistributionBoard.ApplyDefaultHouseRows(db, tr, bd);
                check(Str.Text10446(), Str.Text10447(), App.Tables.StpRows[0].Key,
                    DistributionBoard.All(db, tr).First(v => ours.Contains(v.PoleId)).Consumers[0].StpRow);
                tr.Commit();
            }
        }

        /// <summary>
        /// The current colour and lineweight are captured first so the finally block can restore
        /// them even if a step throws.
        /// </summary>
        private static void HighlightRouteAndSync(Database db, Action<string, string, string, string> check)
        {
            var bd = ProjectSettings.Load(db);
            var originalColor = db.Cecolor;
            var originalWeight = db.Celweight;
            // Same placement rule as the report scenario, but U(13000) past the extents and with a
            // U(120) route.
            var exhibitX = Math.Max(db.Extmax.X, 0) + bd.U(13000);
            ObjectId routeId;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var pl = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, Str.Text1713(), 5) };
                pl.AddVertexAt(0, new Point2d(exhibitX, 0), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(exhibitX + bd.U(120), 0), 0, 0, 0);
                routeId = ms.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                Drawing.MarkRoute(tr, pl, 50, false, default(ObjectId), 4);
                Drawing.PlacePoles(db, tr, routeId, bd, true, 1, out _, out _, false, null, null, null, null, null);
                tr.Commit();
            }
            // The same state object is passed by ref to both DescribeRoute checks, so the second
            // call sees whatever the first left in it.
            var routeState = new RouteBuildState { db = db, routeId = routeId };
            try
            {
                db.Cecolor = Color.FromRgb(19, 155, 72);
                db.Celweight = LineWeight.LineWeight100;
                ((Func<ObjectId, object, string>)Props.DescribeRoute(routeId).First(row => row.ContainsKey(Str.Text3740()))[Str.Text3740()])
                    .Invoke(routeId, LineStatus.Title(Str.Text3665()));
                check(Str.Text10448(), Str.Text10449(), Str.Text10450(), DescribeRoute(ref routeState));
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The stored value is a ';'-separated list of hexadecimal handles. Each one
                    // resolving to an entity gets colour index 114 and lineweight 100.
                    foreach (var handle in NzStore.Read(tr, tr.GetObject(routeId, OpenMode.ForRead)).GetValueOrDefault(Str.Text3670()).Split(';', StringSplitOptions.None))
                    {
                        if (db.TryGetObjectId(new Handle(Convert.ToInt64(handle, 16)), out var id)
                            && tr.GetObject(id, OpenMode.ForWrite) is Entity entity)
                        {
                            entity.ColorIndex = 114;
                            entity.LineWeight = LineWeight.LineWeight100;
                        }
                    }
                    tr.Commit();
                }
                // The settings are restored before SyncAll so that syncing runs with the user's
                // own current colour and lineweight.
                db.Cecolor = originalColor;
                db.Celweight = originalWeight;
                // The first delegate accepts every item and the other two ignore their argument.
                Topology.SyncAll(db, bd, _ => true, _ => { }, _ => { });
                check(Str.Text10451(), Str.Text9288(), Str.Text10450(), DescribeRoute(ref routeState));
            }
            finally
            {
                // Repeats the restore so it also happens when an earlier step throws.
                db.Cecolor = originalColor;
                db.Celweight = originalWeight;
            }
        }
    }
}
