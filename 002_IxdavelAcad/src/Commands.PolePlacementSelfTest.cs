using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Loads;
using App.Text;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // Самотест: автоматическая проверка расстановки опор в живом чертеже.
        private static void BuildPoleReport(Database db, Action<string, string, string, string> R)
        {
            var ctx = new PlacementContext();
            ctx.CadDatabase = db;
            ctx.Settings = ProjectSettings.Load(ctx.CadDatabase);
            var s = ctx.Settings;
            // Test routes start to the right of the existing drawing extents, never left of zero,
            // offset by U(11000), so they do not overlap existing entities.
            ctx.OriginX = Math.Max(db.Extmax.X, 0) + s.U(11000);

            var d21 = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 0), ctx.ToPoint2d(200, 0) });
            var d2r = ctx.FindPoleByNumber(d21, StringTable.TC());
            ctx.UpdatePole(d2r.Id, DelegateCache.Instance.MarkLamp);
            var d2p = ctx.PlacePolesAlongRoute(d21, 7);
            var wa2 = d2p.Item1;
            var pd2 = ctx.ReadPoleIfPresent(d2r.Id);
            R(StringTable.bUI(), StringTable.bUi(), StringTable.bUJ(), pd2 != null && ctx.DistanceBetween(d2r, pd2) > 0.05 ? StringTable.bUJ() : pd2 == null ? StringTable.amg() : StringTable.aMl());
            R(StringTable.bUI(), StringTable.BwT(), StringTable.bUj(), pd2 != null ? StringTable.bUK() + (pd2.Lamp ? StringTable.afM() : StringTable.FB()) + StringTable.aJB() + (pd2.MarkLocked ? StringTable.aMh() : StringTable.bUk()) + StringTable.aJb() + (pd2.PlaceLocked ? StringTable.aJC() : StringTable.bUL()) : StringTable.bUl());
            R(StringTable.bUM(), StringTable.bUm(), StringTable.afM(), wa2.Any(DelegateCache.Instance.StartsWithKeyword) ? StringTable.afM() : StringTable.bOv() + string.Join(StringTable.Nm(), wa2));

            var d22 = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 40), ctx.ToPoint2d(200, 40) });
            var d2r2 = ctx.FindPoleByNumber(d22, StringTable.TC());
            ctx.UpdatePole(d2r2.Id, DelegateCache.Instance.AddConsumer);
            ctx.PlacePolesAlongRoute(d22, 7);
            var ik1 = ctx.ReadPoleIfPresent(d2r2.Id);
            R(StringTable.bUN(), StringTable.bNc(), StringTable.bUn(), ik1 != null && ctx.DistanceBetween(d2r2, ik1) < 0.05 && ik1.PlaceLocked
                ? StringTable.bUn()
                : ik1 != null ? StringTable.bUO() + App.Num(ctx.DistanceBetween(d2r2, ik1), StringTable.qB()) + StringTable.bUo() + ik1.PlaceLocked : StringTable.amg());
            // Clears the placement lock on the consumer pole, and ik0 records the position after
            // unlocking. The next replan with a different argument is expected to move the pole
            // while keeping exactly one consumer.
            using (var tr = db.TransactionManager.StartTransaction())
            { SetPoleLocks(db, tr, new List<PoleRecord> { ctx.ReadPoleIfPresent(d2r2.Id) }, StringTable.Vx(), false); tr.Commit(); }
            var ik0 = ctx.ReadPoleIfPresent(d2r2.Id);
            ctx.PlacePolesAlongRoute(d22, 5);
            var ik2 = ctx.ReadPoleIfPresent(d2r2.Id);
            R(StringTable.bUP(), StringTable.bNc(), StringTable.bUp(), ik2 != null && ctx.DistanceBetween(ik0, ik2) > 0.05 && ik2.Consumers.Count == 1 && !ik2.PlaceLocked
                ? StringTable.bUp()
                : ik2 != null ? StringTable.bUO() + App.Num(ctx.DistanceBetween(ik0, ik2), StringTable.qB()) + StringTable.bUQ() + ik2.Consumers.Count + StringTable.bUq() + ik2.PlaceLocked : StringTable.amg());

            // otherMark can be null. The coaxial pass then skips the mark change, and its expected
            // text reflects that.
            ctx.otherMark = App.Reference.Supports.Keys.FirstOrDefault(DelegateCache.Instance.StartsAndEndsWithKey);
            // Two passes, without and with a coaxial mark. They use separate Y offsets so their
            // routes and boards do not overlap.
            foreach (var withCoaxial in new[] { false, true })
            {
                var run = new SpanRunState();
                run.Owner = ctx;
                var tag = withCoaxial ? StringTable.bUr() : StringTable.bUR();
                var d2 = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, withCoaxial ? 440 : 400), ctx.ToPoint2d(200, withCoaxial ? 440 : 400) });
                var d2r2r = ctx.FindPoleByNumber(d2, StringTable.TC());
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms2 = (BlockTableRecord)tr.GetObject(((BlockReference)tr.GetObject(d2r2r.Id, OpenMode.ForRead)).OwnerId, OpenMode.ForWrite);
                    // The board sits at a fixed 4/14-unit offset from its pole. The same offset is
                    // rebuilt below to check that the board did not move (tolerance 1e-6).
                    var v2 = new VruRecord { Position = new Point3d(d2r2r.Position.X + s.U(4), d2r2r.Position.Y + s.U(14), d2r2r.Position.Z), Name = StringTable.bUS() + (withCoaxial ? StringTable.GY() : StringTable.g()), PoleId = d2r2r.Id, End = StringTable.Wn() };
                    v2.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
                    v2.Consumers[0].RowDefault = false;
                    run.vruId = DistributionBoard.Insert(db, tr, ms2, v2, s);
                    // Service lines are synced before placement so the replan sees the board's
                    // line.
                    DistributionBoard.SyncLines(db, tr, s);
                    tr.Commit();
                }
                ctx.PlacePolesAlongRoute(d2, 3);
                var pd2r = ctx.ReadPoleIfPresent(run.ReadPoleId());
                if (withCoaxial && ctx.otherMark != null) ctx.UpdatePole(pd2r.Id, ctx.SetMark);
                // Re-read so pd2r carries the changed mark into the replan and the comparison.
                pd2r = ctx.ReadPoleIfPresent(run.ReadPoleId());
                using (var tr = db.TransactionManager.StartTransaction())
                { var s2 = (Polyline)tr.GetObject(d2, OpenMode.ForWrite); var e2 = s2.GetPoint2dAt(s2.NumberOfVertices - 1); s2.SetPointAt(s2.NumberOfVertices - 1, new Point2d(e2.X + s.U(9), e2.Y)); var wa3 = new List<string>();
                  Drawing.PlacePoles(db, tr, d2, s, true, 1, out _, out _, false, null, new List<string>(), null, wa3, new HashSet<ObjectId> { pd2r.Id });
                  DistributionBoard.SyncLines(db, tr, s); tr.Commit(); }
                string vru2;
                var filter = new RouteLinkFilter();
                filter.Lookup = run;
                // filter.tr is disposed when this block ends, so filter must not be used after it.
                using (filter.tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    var check = new PoleReadContext2();
                    check.Filter = filter;
                    var rec = DistributionBoard.Read(filter.tr, run.vruId);
                    check.pole = rec != null && !rec.PoleId.IsNull ? Drawing.ReadPole(filter.tr, rec.PoleId) : null;
                    var sl2 = ((BlockTableRecord)filter.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Where(filter.IsMatchingPolyline).Select(filter.GetPolyline).ToList();
                    // A pole and at least one matching polyline are both required, because All()
                    // on an empty list would report contact with no lines present.
                    bool touch = check.pole != null && sl2.Count > 0 && sl2.All(check.IsNearPole);
                    vru2 = rec != null
                        ? check.pole != null
                            ? StringTable.bUs() + (ctx.DistanceBetween(pd2r, check.pole) > 0.05 ? StringTable.FA() : StringTable.FB()) + StringTable.bUT() + (check.pole.Id != pd2r.Id ? StringTable.FA() : StringTable.FB()) + StringTable.bUt() + sl2.Count + StringTable.bUU() + (touch ? StringTable.FA() : StringTable.FB()) + StringTable.bUu() + (rec.Position.DistanceTo(new Point3d(d2r2r.Position.X + s.U(4), d2r2r.Position.Y + s.U(14), d2r2r.Position.Z)) < 1e-6 ? StringTable.FA() : StringTable.FB())
                            : StringTable.bUV()
                        : StringTable.bUv();
                }
                // The board is erased before the next pass or test, so later checks do not pick up
                // its lines.
                ctx.EraseAndSync(run.vruId);
                R(StringTable.bUW() + tag + StringTable.dd(), StringTable.bUw(), StringTable.bUX() + (withCoaxial && ctx.otherMark != null ? StringTable.FA() : StringTable.FB()) + StringTable.bUx(), vru2);
            }

            var vruB = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 480), ctx.ToPoint2d(200, 480) });
            var vruRb = ctx.FindPoleByNumber(vruB, StringTable.TC());
            ObjectId vruId2;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms3 = (BlockTableRecord)tr.GetObject(((BlockReference)tr.GetObject(vruRb.Id, OpenMode.ForRead)).OwnerId, OpenMode.ForWrite);
                // The board is set back by CoaxialDupM along X and 60 units up, with a section of
                // 16.
                var v3 = new VruRecord { Position = new Point3d(vruRb.Position.X - s.U(CoaxialDupM), vruRb.Position.Y + s.U(60), vruRb.Position.Z), Name = StringTable.bUY(), PoleId = vruRb.Id, End = StringTable.Wn(), Section = 16 };
                v3.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
                v3.Consumers[0].RowDefault = false;
                vruId2 = DistributionBoard.Insert(db, tr, ms3, v3, s);
                DistributionBoard.SyncLines(db, tr, s);
                tr.Commit();
            }
            ctx.PlacePolesAlongRoute(vruB, 3);
            ObjectId vruPoleId;
            // The board's pole is read after placement and is the one passed in the set for the
            // extended replan.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction()) { vruPoleId = DistributionBoard.Read(tr, vruId2).PoleId; }
            var waV = new List<string>();
            using (var tr = db.TransactionManager.StartTransaction())
            { var s3 = (Polyline)tr.GetObject(vruB, OpenMode.ForWrite); var e3 = s3.GetPoint2dAt(s3.NumberOfVertices - 1); s3.SetPointAt(s3.NumberOfVertices - 1, new Point2d(e3.X + s.U(15), e3.Y)); Drawing.PlacePoles(db, tr, vruB, s, true, 1, out _, out _, false, null, new List<string>(), null, waV, new HashSet<ObjectId> { vruPoleId }); DistributionBoard.SyncLines(db, tr, s); tr.Commit(); }
            string vruLen;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            { var v4 = DistributionBoard.Read(tr, vruId2); var len = DistributionBoard.LengthM(db, tr, v4, s); var pole = Drawing.ReadPole(tr, v4.PoleId); vruLen = (len.HasValue ? App.Num(len.Value, StringTable.qB()) : StringTable.XD()) + StringTable.bUy() + (DistributionBoard.MaxServiceSpanM(v4, s) is double ms ? App.Num(ms, StringTable.eW()) + StringTable.SU() : StringTable.FB()) + StringTable.bUZ() + App.Num(pole == null ? -1 : pole.Position.DistanceTo(vruRb.Position) * (s.MetersPerUnit ?? 1.0), StringTable.qB()); }
            ctx.EraseAndSync(vruId2);
            R(StringTable.bUz(), StringTable.buA() + vruLen + StringTable.aWg(), StringTable.afM(), waV.Any(DelegateCache.Instance.ContainsTokenB) ? StringTable.afM() : StringTable.bOv() + string.Join(StringTable.Nm(), waV));

            // π/50 rad is 3.6°, so the route has only a slight turn at its middle vertex.
            const double r4a = Math.PI / 50;
            ctx.FirstRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 80), ctx.ToPoint2d(100, 80), ctx.ToPoint2d(100 + 100 * Math.Cos(r4a), 80 + 100 * Math.Sin(r4a)) });
            PoleRecord startP;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                startP = Drawing.ReadPoles(db, tr, null).Where(ctx.IsOnSourceRoute)
                             .OrderBy(ctx.DistanceToAnchor).First();
            ctx.UpdatePole(startP.Id, DelegateCache.Instance.AddDoubleLock);
            var startMark = ctx.ReadPoleIfPresent(startP.Id).Mark;
            // Replans with argument 0. The double-locked start pole is expected to keep both its
            // place (within 0.05) and its mark.
            var wa1r = ctx.PlacePolesAlongRoute(ctx.FirstRoute, 0).Item1;
            var startM2 = ctx.ReadPoleIfPresent(startP.Id);
            R(StringTable.bua(), StringTable.bNc(),
              StringTable.buB() + startMark + StringTable.bub(),
              startM2 != null && ctx.DistanceBetween(startP, startM2) < 0.05
                  ? StringTable.buB() + startM2.Mark + StringTable.aa() + (startM2.MarkLocked ? StringTable.aMh() : StringTable.bUk()) : startM2 == null ? StringTable.amg() : StringTable.buC());
            var firstWarn = wa1r.FirstOrDefault(DelegateCache.Instance.ContainsTokenC);
            R(StringTable.buc(), StringTable.buD(), StringTable.bud(), firstWarn != null && firstWarn.Contains(StringTable.buE()) && firstWarn.Contains(StringTable.bue()) ? StringTable.bud() : StringTable.bOv() + string.Join(StringTable.Nm(), wa1r));
            double mpu = s.MetersPerUnit ?? 1.0;
            var aa3 = ctx.ToPoint2d(0, 160);
            var aa1 = ctx.ToPoint2d(100, 160);
            var aa2 = ctx.ToPoint2d(100 + 100 * Math.Cos(r4a), 160 + 100 * Math.Sin(r4a));
            var dirAng = r4a + Math.PI / 9;
            // The tip segment turns a further π/9 (20°) from the second segment and runs 80 units.
            // This makes aa2 a real turn that must survive removal of the aa1 kink.
            var aaTip = new Point2d(aa2.X + s.U(80 * Math.Cos(dirAng)), aa2.Y + s.U(80 * Math.Sin(dirAng)));
            ctx.SecondRoute = ctx.CreateRoute(new[] { aa3, aa1, aa2, aaTip });
            ctx.FirstPole = ctx.FindNearestPole(ctx.SecondRoute, aa1);
            ctx.SecondPole = ctx.FindNearestPole(ctx.SecondRoute, aa2);
            var xa3 = ctx.FindNearestPole(ctx.SecondRoute, aa3);
            ctx.UpdatePole(ctx.FirstPole.Id, DelegateCache.Instance.AddLock);

            // Vertex coordinates are converted from drawing units to metres.
            var prAB1 = aa3.X * mpu; var prAC1 = aa3.Y * mpu;
            var prAb2 = aa2.X * mpu; var prAc2 = aa2.Y * mpu;
            var prBb3 = aa1.X * mpu; var prBC3 = aa1.Y * mpu;
            // Perpendicular distance in metres from the first kink aa1 to the straight chord
            // aa3→aa2, the sideways shift expected when that turn is removed. With points 100 m
            // apart, aa3=(0,0), aa1=(100,0) and aa2≈(199.80,6.28) give 628/199.90 ≈ 3.14 m, which
            // is 100·sin(1.8°).
            double chBq = Math.Abs((prAb2 - prAB1) * (prAC1 - prBC3) - (prAB1 - prBb3) * (prAc2 - prAC1))
                        / Math.Sqrt((prAb2 - prAB1) * (prAb2 - prAB1) + (prAc2 - prAC1) * (prAc2 - prAC1));
            // Removing the turn at the route's start pole is expected to be refused.
            var rA = PreviewTurnRemoval(db, s, xa3.Id);
            R(StringTable.buF(), StringTable.buf(), StringTable.buG(), rA.Refusal != null && rA.Refusal.Contains(StringTable.bug()) ? StringTable.buG() : StringTable.buH() + rA.Refusal);
            var rB = PreviewTurnRemoval(db, s, ctx.FirstPole.Id);
            R(StringTable.buh(), StringTable.buI(), StringTable.bui() + App.Num(chBq, StringTable.tl()) + StringTable.SU(),
                rB.Refusal != null ? StringTable.buJ() + rB.Refusal : rB.Question.Contains(StringTable.buE()) && rB.Question.Contains(App.Num(chBq, StringTable.tl()) + StringTable.SU()) ? StringTable.bui() + App.Num(chBq, StringTable.tl()) + StringTable.SU() : rB.Question);

            int aaLenM;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                aaLenM = ((Polyline)tr.GetObject(ctx.SecondRoute, OpenMode.ForRead)).NumberOfVertices;
            R(StringTable.buj(), StringTable.buK(), StringTable.buk(), aaLenM + StringTable.buL());

            var rBover = ApplyTurnRemoval(db, s, ctx.FirstPole.Id);
            PoleRecord beforeP; bool beforeOk; double beforeDist;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var aaLine = (Polyline)tr.GetObject(ctx.SecondRoute, OpenMode.ForRead); aaLenM = aaLine.NumberOfVertices;
                beforeP = Drawing.ReadPoles(db, tr, null).First(ctx.MatchesFromPole);
                var aaVer = Drawing.VerticesM(aaLine, mpu);
                // Passes only if the moved pole lies within 0.2 m of some route vertex, since
                // NearestVertex returns a negative index when none is that close.
                beforeOk = Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(aaVer, new Ixdavel.Core.Placement.Pt(beforeP.Position.X * mpu, beforeP.Position.Y * mpu), 0.2) >= 0;
                beforeDist = ctx.FirstPole.Position.DistanceTo(beforeP.Position) * mpu;
            }
            // beforeInfo stays null for an unknown mark, and the type comparison then fails.
            App.Reference.Supports.TryGetValue(beforeP.Mark, out var beforeInfo);
            R(StringTable.bul(), StringTable.amb(), StringTable.buM(), aaLenM + StringTable.bum() + (beforeOk ? StringTable.bun() : StringTable.buN()));
            R(StringTable.bul(), StringTable.buO(), App.Num(chBq, StringTable.tl()) + StringTable.SU(), App.Num(beforeDist, StringTable.tl()) + StringTable.SU());
            R(StringTable.bul(), StringTable.buo(), StringTable.buP(), (beforeInfo?.TypeCode == StringTable.rn() ? StringTable.buQ() : StringTable.bup() + beforeP.Mark) + StringTable.buq() + (beforeP.MarkLocked ? StringTable.afM() : StringTable.buR()));

            // Once the first kink is removed, the line into the aa2 pole runs along the chord at
            // r4a/2 = 1.8°, and the tip leaves at r4a+π/9 = 23.6°, so the remaining turn is 21.8°.
            var bendAngle = 21.8;
            PoleRecord bendP;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                bendP = Drawing.ReadPole(tr, Drawing.ReadPoles(db, tr, null).First(ctx.MatchesToPole).Id);
            App.Reference.Supports.TryGetValue(bendP.Mark, out var bendInfo);
            // Looks up a support of the StringTable.Vw() type with the same circuits and post
            // code. A null MaxLineAngleDeg counts as 0, so any positive angle fails.
            var bendFor = bendInfo == null ? null : App.Reference.FindSupport(StringTable.Vw(), bendInfo.Circuits, bendInfo.PostCode);
            R(StringTable.bur(), StringTable.buS() + App.Num(bendAngle, StringTable.eX()) + StringTable.ahK(),
              (bendFor != null && bendAngle <= bendFor.MaxLineAngleDeg.GetValueOrDefault()) ? StringTable.Vw() : StringTable.VX(),
              bendInfo?.TypeCode ?? bendP.Mark);
            R(StringTable.bus(), StringTable.buT(), StringTable.afM(), rBover.Contains(StringTable.but()) ? StringTable.afM() : rBover);
        }
    }
}
