/*
 * Builds test routes in the open drawing, edits poles, boards and vertices on them, replans them,
 * and reads the results back to check pole placement. Each result goes to the callback R. The
 * third argument is the expected text, and the fourth repeats that text when the check passes;
 * otherwise it carries the observed values. A single PlacementContext holds the database, the
 * settings, the origin, two routes and two poles that its helpers share. Scenarios use separate Y
 * offsets. Within a scenario the order matters, because each replan or read depends on the edit
 * just before it, and the turn-removal checks need SecondRoute, FirstPole and SecondPole set
 * first.
 */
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
            // The context is filled before any route is built, because Settings is needed by s.U
            // and by every later helper call.
            var ctx = new PlacementContext();
            ctx.CadDatabase = db;
            ctx.Settings = ProjectSettings.Load(ctx.CadDatabase);
            var s = ctx.Settings;
            // Math.Max clamps negative extents to zero, so if Extmax.X is -50 the origin is
            // s.U(11000), and if it is 300 the origin is 300 + s.U(11000).
            ctx.OriginX = Math.Max(db.Extmax.X, 0) + s.U(11000);

            // Lamp scenario: a straight 200-unit route, whose pole found by the TC number is
            // changed by the MarkLamp delegate and then replanned with argument 7.
            var lampRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 0), ctx.ToPoint2d(200, 0) });
            var lampPole = ctx.FindPoleByNumber(lampRoute, StringTable.TC());
            ctx.UpdatePole(lampPole.Id, DelegateCache.Instance.MarkLamp);
            // Item1 of the returned tuple is the warning list, checked in the third report.
            var lampPlacement = ctx.PlacePolesAlongRoute(lampRoute, 7);
            var lampWarnings = lampPlacement.Item1;
            var lampPoleAfter = ctx.ReadPoleIfPresent(lampPole.Id);
            // Passes only when the pole still exists and moved more than 0.05 from where it was
            // before the replan; a missing pole and a pole that stayed give two different failure
            // texts.
            R(StringTable.bUI(), StringTable.bUi(), StringTable.bUJ(), lampPoleAfter != null && ctx.DistanceBetween(lampPole, lampPoleAfter) > 0.05 ? StringTable.bUJ() : lampPoleAfter == null ? StringTable.amg() : StringTable.aMl());
            // Reports the Lamp, MarkLocked and PlaceLocked flags of the re-read pole, or a fixed
            // text when the pole is gone.
            R(StringTable.bUI(), StringTable.BwT(), StringTable.bUj(), lampPoleAfter != null ? StringTable.bUK() + (lampPoleAfter.Lamp ? StringTable.afM() : StringTable.FB()) + StringTable.aJB() + (lampPoleAfter.MarkLocked ? StringTable.aMh() : StringTable.bUk()) + StringTable.aJb() + (lampPoleAfter.PlaceLocked ? StringTable.aJC() : StringTable.bUL()) : StringTable.bUl());
            // Passes if any warning satisfies StartsWithKeyword; otherwise the actual text lists
            // all the warnings joined.
            R(StringTable.bUM(), StringTable.bUm(), StringTable.afM(), lampWarnings.Any(DelegateCache.Instance.StartsWithKeyword) ? StringTable.afM() : StringTable.bOv() + string.Join(StringTable.Nm(), lampWarnings));

            // Consumer scenario on a parallel route at Y 40: a pole given a consumer is expected
            // to stay within 0.05 through the replan and come out PlaceLocked.
            var consumerRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 40), ctx.ToPoint2d(200, 40) });
            var consumerPole = ctx.FindPoleByNumber(consumerRoute, StringTable.TC());
            ctx.UpdatePole(consumerPole.Id, DelegateCache.Instance.AddConsumer);
            ctx.PlacePolesAlongRoute(consumerRoute, 7);
            var lockedPole = ctx.ReadPoleIfPresent(consumerPole.Id);
            R(StringTable.bUN(), StringTable.bNc(), StringTable.bUn(), lockedPole != null && ctx.DistanceBetween(consumerPole, lockedPole) < 0.05 && lockedPole.PlaceLocked
                ? StringTable.bUn()
                : lockedPole != null ? StringTable.bUO() + App.Num(ctx.DistanceBetween(consumerPole, lockedPole), StringTable.qB()) + StringTable.bUo() + lockedPole.PlaceLocked : StringTable.amg());
            // Clears the placement lock on the consumer pole, and unlockedPole records the position after
            // unlocking. The next replan with a different argument is expected to move the pole
            // while keeping exactly one consumer.
            using (var tr = db.TransactionManager.StartTransaction())
            { SetPoleLocks(db, tr, new List<PoleRecord> { ctx.ReadPoleIfPresent(consumerPole.Id) }, StringTable.Vx(), false); tr.Commit(); }
            // The position after unlocking is the baseline for the second replan, which uses
            // argument 5 instead of 7 so a different layout is requested.
            var unlockedPole = ctx.ReadPoleIfPresent(consumerPole.Id);
            ctx.PlacePolesAlongRoute(consumerRoute, 5);
            var replannedPole = ctx.ReadPoleIfPresent(consumerPole.Id);
            // All three conditions must hold: a move beyond 0.05, exactly one consumer, and no
            // placement lock; failure text shows the distance, the consumer count and the lock
            // flag.
            R(StringTable.bUP(), StringTable.bNc(), StringTable.bUp(), replannedPole != null && ctx.DistanceBetween(unlockedPole, replannedPole) > 0.05 && replannedPole.Consumers.Count == 1 && !replannedPole.PlaceLocked
                ? StringTable.bUp()
                : replannedPole != null ? StringTable.bUO() + App.Num(ctx.DistanceBetween(unlockedPole, replannedPole), StringTable.qB()) + StringTable.bUQ() + replannedPole.Consumers.Count + StringTable.bUq() + replannedPole.PlaceLocked : StringTable.amg());

            // The first reference support key accepted by StartsAndEndsWithKey; it is null when
            // none matches, and then the coaxial pass skips changing the mark.
            ctx.otherMark = App.Reference.Supports.Keys.FirstOrDefault(DelegateCache.Instance.StartsAndEndsWithKey);
            // Two board passes on routes at Y 400 and 440, the second one also changing the board
            // pole's mark before the route end is moved.
            foreach (var withCoaxial in new[] { false, true })
            {
                // The run state records the board id, gives the board's pole through ReadPoleId
                // and later acts as the lookup for the line filter.
                var run = new SpanRunState();
                run.Owner = ctx;
                var tag = withCoaxial ? StringTable.bUr() : StringTable.bUR();
                var boardRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, withCoaxial ? 440 : 400), ctx.ToPoint2d(200, withCoaxial ? 440 : 400) });
                var anchorPole = ctx.FindPoleByNumber(boardRoute, StringTable.TC());
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Model space is reached through the anchor pole's owner, so the board is
                    // inserted into the same block table record as the pole.
                    var ms = (BlockTableRecord)tr.GetObject(((BlockReference)tr.GetObject(anchorPole.Id, OpenMode.ForRead)).OwnerId, OpenMode.ForWrite);
                    // The board sits s.U(4) right of and s.U(14) above the anchor pole; the same
                    // offset is recomputed later to check that the board did not move.
                    var vru = new VruRecord { Position = new Point3d(anchorPole.Position.X + s.U(4), anchorPole.Position.Y + s.U(14), anchorPole.Position.Z), Name = StringTable.bUS() + (withCoaxial ? StringTable.GY() : StringTable.g()), PoleId = anchorPole.Id, End = StringTable.Wn() };
                    // One single-phase house consumer is filled from table defaults; RowDefault is
                    // then cleared on it.
                    vru.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
                    vru.Consumers[0].RowDefault = false;
                    run.vruId = DistributionBoard.Insert(db, tr, ms, vru, s);
                    DistributionBoard.SyncLines(db, tr, s);
                    tr.Commit();
                }
                // The first replan, with argument 3, attaches the board to a pole that is read
                // back through the run state.
                ctx.PlacePolesAlongRoute(boardRoute, 3);
                var boardPole = ctx.ReadPoleIfPresent(run.ReadPoleId());
                if (withCoaxial && ctx.otherMark != null) ctx.UpdatePole(boardPole.Id, ctx.SetMark);
                // Re-read so boardPole carries the changed mark into the replan and the comparison.
                boardPole = ctx.ReadPoleIfPresent(run.ReadPoleId());
                using (var tr = db.TransactionManager.StartTransaction())
                { var line = (Polyline)tr.GetObject(boardRoute, OpenMode.ForWrite); var lastPoint = line.GetPoint2dAt(line.NumberOfVertices - 1); line.SetPointAt(line.NumberOfVertices - 1, new Point2d(lastPoint.X + s.U(9), lastPoint.Y)); var boardWarnings = new List<string>();
                  Drawing.PlacePoles(db, tr, boardRoute, s, true, 1, out _, out _, false, null, new List<string>(), null, boardWarnings, new HashSet<ObjectId> { boardPole.Id });
                  DistributionBoard.SyncLines(db, tr, s); tr.Commit(); }
                string boardResult;
                var filter = new RouteLinkFilter();
                filter.Lookup = run;
                // The open-close transaction is stored on the filter so that its
                // IsMatchingPolyline and GetPolyline calls read through it.
                using (filter.tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    var check = new PoleReadContext2();
                    check.Filter = filter;
                    var rec = DistributionBoard.Read(filter.tr, run.vruId);
                    check.pole = rec != null && !rec.PoleId.IsNull ? Drawing.ReadPole(filter.tr, rec.PoleId) : null;
                    // Collects the model-space polylines accepted by the filter, converted by
                    // GetPolyline.
                    var lines = ((BlockTableRecord)filter.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Where(filter.IsMatchingPolyline).Select(filter.GetPolyline).ToList();
                    // The count check matters because All returns true on an empty list; touch is
                    // true only when there is a pole, at least one line, and every line is near
                    // that pole.
                    bool touch = check.pole != null && lines.Count > 0 && lines.All(check.IsNearPole);
                    // The result lists whether the board's pole moved beyond 0.05, whether its id
                    // changed, the line count, touch, and whether the board position is within
                    // 1e-6 of its insert point; a missing pole or board gives fixed texts instead.
                    boardResult = rec != null
                        ? check.pole != null
                            ? StringTable.bUs() + (ctx.DistanceBetween(boardPole, check.pole) > 0.05 ? StringTable.FA() : StringTable.FB()) + StringTable.bUT() + (check.pole.Id != boardPole.Id ? StringTable.FA() : StringTable.FB()) + StringTable.bUt() + lines.Count + StringTable.bUU() + (touch ? StringTable.FA() : StringTable.FB()) + StringTable.bUu() + (rec.Position.DistanceTo(new Point3d(anchorPole.Position.X + s.U(4), anchorPole.Position.Y + s.U(14), anchorPole.Position.Z)) < 1e-6 ? StringTable.FA() : StringTable.FB())
                            : StringTable.bUV()
                        : StringTable.bUv();
                }
                // The board is erased and the lines resynced before reporting, so the next pass
                // starts with only its own board.
                ctx.EraseAndSync(run.vruId);
                R(StringTable.bUW() + tag + StringTable.dd(), StringTable.bUw(), StringTable.bUX() + (withCoaxial && ctx.otherMark != null ? StringTable.FA() : StringTable.FB()) + StringTable.bUx(), boardResult);
            }

            // Service-length scenario at Y 480: the board is placed CoaxialDupM units left of and
            // 60 units above the anchor pole, with Section 16.
            var vruRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 480), ctx.ToPoint2d(200, 480) });
            var vruAnchorPole = ctx.FindPoleByNumber(vruRoute, StringTable.TC());
            ObjectId vruId;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(((BlockReference)tr.GetObject(vruAnchorPole.Id, OpenMode.ForRead)).OwnerId, OpenMode.ForWrite);
                var vru = new VruRecord { Position = new Point3d(vruAnchorPole.Position.X - s.U(CoaxialDupM), vruAnchorPole.Position.Y + s.U(60), vruAnchorPole.Position.Z), Name = StringTable.bUY(), PoleId = vruAnchorPole.Id, End = StringTable.Wn(), Section = 16 };
                vru.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1 }, null, null));
                vru.Consumers[0].RowDefault = false;
                vruId = DistributionBoard.Insert(db, tr, ms, vru, s);
                DistributionBoard.SyncLines(db, tr, s);
                tr.Commit();
            }
            ctx.PlacePolesAlongRoute(vruRoute, 3);
            ObjectId vruPoleId;
            // The pole the board was attached to after the first replan; its id goes into the set
            // argument of the next PlacePoles call.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction()) { vruPoleId = DistributionBoard.Read(tr, vruId).PoleId; }
            var vruWarnings = new List<string>();
            // The route end is moved s.U(15) along X and replanned, and the warnings are collected
            // for the final check of this scenario.
            using (var tr = db.TransactionManager.StartTransaction())
            { var line = (Polyline)tr.GetObject(vruRoute, OpenMode.ForWrite); var lastPoint = line.GetPoint2dAt(line.NumberOfVertices - 1); line.SetPointAt(line.NumberOfVertices - 1, new Point2d(lastPoint.X + s.U(15), lastPoint.Y)); Drawing.PlacePoles(db, tr, vruRoute, s, true, 1, out _, out _, false, null, new List<string>(), null, vruWarnings, new HashSet<ObjectId> { vruPoleId }); DistributionBoard.SyncLines(db, tr, s); tr.Commit(); }
            string vruLen;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            { var vru = DistributionBoard.Read(tr, vruId); var len = DistributionBoard.LengthM(db, tr, vru, s); var pole = Drawing.ReadPole(tr, vru.PoleId); vruLen = (len.HasValue ? App.Num(len.Value, StringTable.qB()) : StringTable.XD()) + StringTable.bUy() + (DistributionBoard.MaxServiceSpanM(vru, s) is double maxSpan ? App.Num(maxSpan, StringTable.eW()) + StringTable.SU() : StringTable.FB()) + StringTable.bUZ() + App.Num(pole == null ? -1 : pole.Position.DistanceTo(vruAnchorPole.Position) * (s.MetersPerUnit ?? 1.0), StringTable.qB()); }
            ctx.EraseAndSync(vruId);
            // Passes if any warning satisfies ContainsTokenB.
            R(StringTable.bUz(), StringTable.buA() + vruLen + StringTable.aWg(), StringTable.afM(), vruWarnings.Any(DelegateCache.Instance.ContainsTokenB) ? StringTable.afM() : StringTable.bOv() + string.Join(StringTable.Nm(), vruWarnings));

            // π/50 is 3.6°, the turn at the second vertex of both bent routes.
            const double turnAngle = Math.PI / 50;
            // Two 100-unit segments, the second turned by turnAngle, at Y 80.
            ctx.FirstRoute = ctx.CreateRoute(new[] { ctx.ToPoint2d(0, 80), ctx.ToPoint2d(100, 80), ctx.ToPoint2d(100 + 100 * Math.Cos(turnAngle), 80 + 100 * Math.Sin(turnAngle)) });
            PoleRecord startP;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                startP = Drawing.ReadPoles(db, tr, null).Where(ctx.IsOnSourceRoute)
                             .OrderBy(ctx.DistanceToAnchor).First();
            ctx.UpdatePole(startP.Id, DelegateCache.Instance.AddDoubleLock);
            // The mark is read after AddDoubleLock and before the replan, so the report can show
            // it as the expected mark.
            var startMark = ctx.ReadPoleIfPresent(startP.Id).Mark;
            var startWarnings = ctx.PlacePolesAlongRoute(ctx.FirstRoute, 0).Item1;
            var startPoleAfter = ctx.ReadPoleIfPresent(startP.Id);
            // Passes when the start pole stays within 0.05; the actual text then shows its mark
            // and mark-lock state.
            R(StringTable.bua(), StringTable.bNc(),
              StringTable.buB() + startMark + StringTable.bub(),
              startPoleAfter != null && ctx.DistanceBetween(startP, startPoleAfter) < 0.05
                  ? StringTable.buB() + startPoleAfter.Mark + StringTable.aa() + (startPoleAfter.MarkLocked ? StringTable.aMh() : StringTable.bUk()) : startPoleAfter == null ? StringTable.amg() : StringTable.buC());
            // The first warning accepted by ContainsTokenC must also contain both buE and bue.
            var firstWarn = startWarnings.FirstOrDefault(DelegateCache.Instance.ContainsTokenC);
            R(StringTable.buc(), StringTable.buD(), StringTable.bud(), firstWarn != null && firstWarn.Contains(StringTable.buE()) && firstWarn.Contains(StringTable.bue()) ? StringTable.bud() : StringTable.bOv() + string.Join(StringTable.Nm(), startWarnings));
            // Without MetersPerUnit, drawing units are treated as metres.
            double mpu = s.MetersPerUnit ?? 1.0;
            // The second route repeats the first route's geometry at Y 160 and adds the tip
            // segment.
            var routeStart = ctx.ToPoint2d(0, 160);
            var kink = ctx.ToPoint2d(100, 160);
            var bend = ctx.ToPoint2d(100 + 100 * Math.Cos(turnAngle), 160 + 100 * Math.Sin(turnAngle));
            var dirAng = turnAngle + Math.PI / 9;
            // The tip segment turns a further π/9 (20°) from the second segment and runs 80 units.
            // This makes bend a real turn that must survive removal of the kink.
            var tip = new Point2d(bend.X + s.U(80 * Math.Cos(dirAng)), bend.Y + s.U(80 * Math.Sin(dirAng)));
            ctx.SecondRoute = ctx.CreateRoute(new[] { routeStart, kink, bend, tip });
            // FirstPole and SecondPole are the poles nearest the kink and the bend; only the kink
            // pole gets AddLock before removal.
            ctx.FirstPole = ctx.FindNearestPole(ctx.SecondRoute, kink);
            ctx.SecondPole = ctx.FindNearestPole(ctx.SecondRoute, bend);
            var routeStartPole = ctx.FindNearestPole(ctx.SecondRoute, routeStart);
            ctx.UpdatePole(ctx.FirstPole.Id, DelegateCache.Instance.AddLock);

            // Coordinates are scaled to metres so that expectedShift can be compared with
            // distances in metres later.
            var startX = routeStart.X * mpu; var startY = routeStart.Y * mpu;
            var bendX = bend.X * mpu; var bendY = bend.Y * mpu;
            var kinkX = kink.X * mpu; var kinkY = kink.Y * mpu;
            // Perpendicular distance in metres from the first kink to the straight chord
            // routeStart→bend, the sideways shift expected when that turn is removed. With points 100 m
            // apart, routeStart=(0,0), kink=(100,0) and bend≈(199.80,6.28) give 628/199.90 ≈ 3.14 m, which
            // is 100·sin(1.8°).
            double expectedShift = Math.Abs((bendX - startX) * (startY - kinkY) - (startX - kinkX) * (bendY - startY))
                        / Math.Sqrt((bendX - startX) * (bendX - startX) + (bendY - startY) * (bendY - startY));
            // Removing the turn at the route's start pole is expected to be refused, with a
            // refusal containing bug.
            var startPreview = PreviewTurnRemoval(db, s, routeStartPole.Id);
            R(StringTable.buF(), StringTable.buf(), StringTable.buG(), startPreview.Refusal != null && startPreview.Refusal.Contains(StringTable.bug()) ? StringTable.buG() : StringTable.buH() + startPreview.Refusal);
            var kinkPreview = PreviewTurnRemoval(db, s, ctx.FirstPole.Id);
            // Passes only if there is no refusal and the question contains buE together with the
            // shift formatted exactly as App.Num(expectedShift, tl) plus SU.
            R(StringTable.buh(), StringTable.buI(), StringTable.bui() + App.Num(expectedShift, StringTable.tl()) + StringTable.SU(),
                kinkPreview.Refusal != null ? StringTable.buJ() + kinkPreview.Refusal : kinkPreview.Question.Contains(StringTable.buE()) && kinkPreview.Question.Contains(App.Num(expectedShift, StringTable.tl()) + StringTable.SU()) ? StringTable.bui() + App.Num(expectedShift, StringTable.tl()) + StringTable.SU() : kinkPreview.Question);

            int vertexCount;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                vertexCount = ((Polyline)tr.GetObject(ctx.SecondRoute, OpenMode.ForRead)).NumberOfVertices;
            // Reports the vertex count before removal, for comparison with the count read after
            // it.
            R(StringTable.buj(), StringTable.buK(), StringTable.buk(), vertexCount + StringTable.buL());

            var removalReport = ApplyTurnRemoval(db, s, ctx.FirstPole.Id);
            PoleRecord beforeP; bool beforeOk; double beforeDist;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                // After removal the vertex count is read again, and the pole matched by
                // MatchesFromPole counts as on a vertex only if NearestVertex finds one within 0.2
                // m.
                var line = (Polyline)tr.GetObject(ctx.SecondRoute, OpenMode.ForRead); vertexCount = line.NumberOfVertices;
                beforeP = Drawing.ReadPoles(db, tr, null).First(ctx.MatchesFromPole);
                var vertices = Drawing.VerticesM(line, mpu);
                beforeOk = Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(vertices, new Ixdavel.Core.Placement.Pt(beforeP.Position.X * mpu, beforeP.Position.Y * mpu), 0.2) >= 0;
                // The move is measured from FirstPole's position before removal and scaled to
                // metres to match expectedShift.
                beforeDist = ctx.FirstPole.Position.DistanceTo(beforeP.Position) * mpu;
            }
            // When the mark is not in the reference table, beforeInfo is null and the type-code
            // comparison below is false.
            App.Reference.Supports.TryGetValue(beforeP.Mark, out var beforeInfo);
            R(StringTable.bul(), StringTable.amb(), StringTable.buM(), vertexCount + StringTable.bum() + (beforeOk ? StringTable.bun() : StringTable.buN()));
            R(StringTable.bul(), StringTable.buO(), App.Num(expectedShift, StringTable.tl()) + StringTable.SU(), App.Num(beforeDist, StringTable.tl()) + StringTable.SU());
            R(StringTable.bul(), StringTable.buo(), StringTable.buP(), (beforeInfo?.TypeCode == StringTable.rn() ? StringTable.buQ() : StringTable.bup() + beforeP.Mark) + StringTable.buq() + (beforeP.MarkLocked ? StringTable.afM() : StringTable.buR()));

            // Once the first kink is removed, the line into the bend pole runs along the chord at
            // turnAngle/2 = 1.8°, and the tip leaves at turnAngle+π/9 = 23.6°, so the remaining turn is 21.8°.
            var bendAngle = 21.8;
            PoleRecord bendP;
            // The pole matched by MatchesToPole is re-read by id for its current mark.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                bendP = Drawing.ReadPole(tr, Drawing.ReadPoles(db, tr, null).First(ctx.MatchesToPole).Id);
            App.Reference.Supports.TryGetValue(bendP.Mark, out var bendInfo);
            // Looks for a Vw support with the same circuit count and post code; the bend passes
            // only if bendAngle does not exceed its MaxLineAngleDeg, and a missing limit counts as
            // 0.
            var bendFor = bendInfo == null ? null : App.Reference.FindSupport(StringTable.Vw(), bendInfo.Circuits, bendInfo.PostCode);
            R(StringTable.bur(), StringTable.buS() + App.Num(bendAngle, StringTable.eX()) + StringTable.ahK(),
              (bendFor != null && bendAngle <= bendFor.MaxLineAngleDeg.GetValueOrDefault()) ? StringTable.Vw() : StringTable.VX(),
              bendInfo?.TypeCode ?? bendP.Mark);
            // Passes if the removal report contains but; otherwise the whole report is the actual
            // text.
            R(StringTable.bus(), StringTable.buT(), StringTable.afM(), removalReport.Contains(StringTable.but()) ? StringTable.afM() : removalReport);
        }
    }
}
