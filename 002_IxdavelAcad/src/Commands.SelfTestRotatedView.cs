/*
 * Runs a rotated-view self-test next to an existing block reference and reports seven result
 * strings through the report callback. Everything happens inside one transaction that is aborted
 * at the end, so none of the test objects persist. Before building anything it sets the shared
 * DrawingMath.Override to the aligner's reference angle, and it clears that override in the
 * finally block. Each stage builds objects: leaders, a stamp block, a line with poles and span
 * texts, a table, labels rotated by RotateLabels, distribution boards, and symbol grips. It then
 * checks their angles against that reference angle. If any stage throws, every result becomes the
 * same error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Reference;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The sheet value is passed unchanged as the first argument of every report call. Each result
    /// is a set of fields joined by StringTable.Fc().
    /// </summary>
    private static void BuildBlockReport(Database db, ProjectSettings settings, Action<string, string, string, string>
        report, ObjectId blockId, string sheet)
    {
        // The reference angle comes from UpdTh, and every alignment check below measures against
        // it.
        var aligner = new AngleAligner { ReferenceAngle = UpdTh };
        string leaderResult, stampResult, spanResult, tableResult;
        string bufferResult = StringTable.GetString30(), vruResult = StringTable.GetString30(), gripResult = StringTable.GetString30();
        // This stays in effect for the whole test except where it is set to 0 for a few steps. The
        // finally clause resets it to null even when an exception escapes.
        DrawingMath.Override = aligner.ReferenceAngle;
        try
        {
            // The transaction is stored on the fetcher, so its attribute and rotation lookups read
            // through the same transaction that creates the test objects.
            var fetch = new AttributeFetcher2 { Tx = db.TransactionManager.StartTransaction() };
            using (fetch.Tx)
            {
                var tx = fetch.Tx;
                // The catch below handles any exception by overwriting all seven results with one
                // error string, which is the first line of the exception message.
                try
                {
                    var origin = ((BlockReference)tx.GetObject(blockId, OpenMode.ForRead)).Position;
                    var modelSpace = (BlockTableRecord)tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    // Every offset goes through settings.ToUnits, so the test layout scales with
                    // the drawing units. This leader sits 500 units up and right of the block's
                    // insertion point.
                    var leaderPoint = origin + new Vector3d(settings.ToUnits(500), settings.ToUnits(500), 0);
                    var leader = Labels.CreateLeader(db, tx, modelSpace, leaderPoint, StringTable.bpH(), StringTable.bph(), settings, false, StringTable.bpI(), 7, 3.5, null, false, null, null, StringTable.bpi());
                    // Attributes with empty text are filtered out first. All() on an empty
                    // sequence is true, so a leader with no non-empty attributes counts as
                    // aligned.
                    var leaderAttsAligned = leader.AttributeCollection.Cast<ObjectId>().Select(x => fetch.GetAttribute(x)).Where(a => DelegateCache.Instance.HasNonEmptyText(a)).All(a => aligner.IsTextAxisAligned(a));
                    var tip = Labels.GetTipPoint(leader);
                    // The tolerance scales with the unit factor but never drops below 1e-6. For
                    // example, if ToUnits(1) is 1000 the tolerance is 0.001, and if it is 0.001
                    // the tolerance stays 1e-6.
                    var tipAtPoint = tip.HasValue && tip.GetValueOrDefault().DistanceTo(leaderPoint) < 1e-6 * Math.Max(1, settings.ToUnits(1));
                    var movedPoint = leaderPoint + new Vector3d(settings.ToUnits(3), -settings.ToUnits(2), 0);
                    // This moves the leader point by (+3, −2) units so the next check can confirm
                    // that the tip follows the update.
                    Labels.UpdateLeader(db, tx, leader, movedPoint, StringTable.bpH(), StringTable.bph());
                    var movedTip = Labels.GetTipPoint(leader);
                    var tipMoved = movedTip.HasValue && movedTip.GetValueOrDefault().DistanceTo(movedPoint) < 1e-6 * Math.Max(1, settings.ToUnits(1));
                    // The four fields are leader rotation, attribute alignment, tip at creation
                    // and tip after the move. A failing rotation is shown in degrees, so for
                    // example π/2 is printed as 90.
                    leaderResult = $"{(!aligner.IsAxisAligned(leader.Rotation) ? StringTable.boE() + (leader.Rotation * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ() : StringTable.bpj())}{StringTable.Fc()}{(leaderAttsAligned ? StringTable.bpj() : StringTable.FB())}{StringTable.Fc()}{(tipAtPoint ? StringTable.bpk() : StringTable.bpK())}{StringTable.Fc()}{(tipMoved ? StringTable.bpk() : StringTable.bpK())}";

                    // The stamp is reused later: its record feeds CreateLine, and its block is the
                    // target of the grip checks.
                    var stampId = FeedChecks.Insert(db, tx, modelSpace, origin + new Vector3d(settings.ToUnits(520), settings.ToUnits(480), 0), StringTable.bpL(), settings, false);
                    var stamp = (BlockReference)tx.GetObject(stampId, OpenMode.ForRead);
                    // Unlike the leader check, no empty-text filter is applied here, so every
                    // attribute must pass IsTextAligned.
                    var stampAttsAligned = stamp.AttributeCollection.Cast<ObjectId>().Select(x => fetch.GetAttributeRef(x)).All(a => aligner.IsTextAligned(a));
                    stampResult = (aligner.IsAxisAligned(stamp.Rotation) ? StringTable.bpj() : StringTable.FB()) + StringTable.Fc() + (stampAttsAligned ? StringTable.bpj() : StringTable.FB());

                    // Settings are loaded separately from the database, so setting Section to 95
                    // does not alter the caller's settings object.
                    var lineSettings = ProjectSettings.Load(db); lineSettings.Section = 95;
                    var lineStart = origin + new Vector3d(settings.ToUnits(600), settings.ToUnits(400), 0);
                    // This builds three vertices: a 150-unit leg at 200°, then another 150-unit
                    // leg at 110°. The turn at the middle vertex is therefore 90°.
                    var lineId = FeedChecks.CreateLine(db, tx, FeedChecks.Read(tx, stampId), new Point3d[] { lineStart, lineStart + DrawingMath.RotateOffset(settings.ToUnits(150), 0, Math.PI * 200 / 180), lineStart + DrawingMath.RotateOffset(settings.ToUnits(150), 0, Math.PI * 200 / 180) + DrawingMath.RotateOffset(settings.ToUnits(150), 0, Math.PI * 110 / 180) }, lineSettings, out _, null);
                    Drawing.PlacePoles(db, tx, lineId, lineSettings, true, 1, out _, out _);
                    Drawing.DrawSpanDimensions(db, tx, lineId, lineSettings, settings.ToUnits(3));
                    var spanAngles = new List<double>();
                    // Span texts are found by scanning model space for MText whose stored data
                    // under the Text1033 key equals the line's handle string.
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id.IsErased) continue;
                        if (tx.GetObject(id, OpenMode.ForRead) is MText text && NzStore.Read(tx, text) is { } data && data.GetValueOrDefault(StringTable.Text1033()) == lineId.Handle.ToString())
                            spanAngles.Add(aligner.NormalizeDegrees(DrawingMath.GetTextAngle(text)));
                    }
                    // There are three outcomes: no span texts found, all angles passing
                    // IsLatitudeRange, or a failure string listing every formatted angle.
                    spanResult = spanAngles.Count == 0 ? StringTable.bpm() : spanAngles.All(u => DelegateCache.Instance.IsLatitudeRange(u)) ? StringTable.bpM() : StringTable.bpl() + string.Join(StringTable.GetString223(), spanAngles.Select(u => DelegateCache.Instance.FormatCoordinate(u)));

                    // The snapshot is taken before the insert so that Tables.ToView receives the
                    // drawing state from before the new table existed.
                    var before = Tables.Snapshot(db, tx);
                    var tablePoint = origin + new Vector3d(settings.ToUnits(700), settings.ToUnits(700), 0);
                    var doc = new DocTable { Title = StringTable.bpN(), Head = new[] { StringTable.mE(), StringTable.bpn() }, Widths = new[] { 30.0, 30.0 } };
                    doc.Rows.Add(new[] { StringTable.GetString13(), StringTable.GY() });
                    var tableId = Tables.InsertDoc(db, tx, doc, tablePoint, settings, out _, null, 0);
                    Tables.ToView(db, tx, before, tablePoint, null);
                    var table = (Table)tx.GetObject(tableId, OpenMode.ForRead);
                    var direction = table.Direction;
                    // The table angle is taken from its direction vector. For example, direction
                    // (0, 1) gives atan2 = π/2, which fails unless that angle is axis-aligned to
                    // the reference and is reported as 90.
                    tableResult = aligner.IsAxisAligned(Math.Atan2(direction.Y, direction.X)) ? StringTable.bpj() : StringTable.boE() + (Math.Atan2(direction.Y, direction.X) * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ();

                    // The override is 0 while these label objects are created. It goes back to the
                    // reference angle only to record their starting positions, then returns to 0
                    // for the formula.
                    DrawingMath.Override = 0;
                    var bufferPoint = origin + new Vector3d(settings.ToUnits(540), settings.ToUnits(560), 0);
                    var bufferLeader = Labels.CreateLeader(db, tx, modelSpace, bufferPoint, StringTable.bpO(), StringTable.bpo(), settings, false, StringTable.bpI(), 7, 3.5, null, false, null, null, StringTable.bpi());
                    NzStore.Write(tx, bufferLeader, StringTable.aPP(), new Dictionary<string, string> { [StringTable.Text786()] = StringTable.bfJ() });
                    // The caption is deliberately set a half turn (reference + π) away from the
                    // reference. After rotation it must read within (−90°, 90°] while its centre
                    // stays in place.
                    var caption = DrawingMath.WithTextAngle(new MText { Contents = StringTable.bpP(), TextHeight = settings.ToUnits(settings.TextHeightM), Attachment = AttachmentPoint.MiddleCenter, Location = origin + new Vector3d(settings.ToUnits(560), settings.ToUnits(560), 0) }, aligner.ReferenceAngle + Math.PI);
                    modelSpace.AppendEntity(caption); tx.AddNewlyCreatedDBObject(caption, true);
                    NzStore.Write(tx, caption, StringTable.ph(), new Dictionary<string, string> { [StringTable.Text1033()] = StringTable.GetString342() });
                    var mleader = new MLeader();
                    mleader.SetDatabaseDefaults(db);
                    mleader.ContentType = ContentType.MTextContent;
                    var mleaderText = new MText();
                    mleaderText.SetDatabaseDefaults(db);
                    mleaderText.Contents = StringTable.bpp();
                    mleaderText.TextHeight = settings.ToUnits(settings.TextHeightM);
                    mleaderText.Location = origin + new Vector3d(settings.ToUnits(580), settings.ToUnits(560), 0);
                    // The text location is copied from the MText so the content and the leader
                    // line start out consistent.
                    mleader.MText = mleaderText; mleader.AddLeaderLine(origin + new Vector3d(settings.ToUnits(575), settings.ToUnits(555), 0)); mleader.TextLocation = mleaderText.Location;
                    modelSpace.AppendEntity(mleader); tx.AddNewlyCreatedDBObject(mleader, true);
                    NzStore.Write(tx, mleader, StringTable.Wq(), new Dictionary<string, string>());
                    DrawingMath.Override = aligner.ReferenceAngle;
                    // The leader position and caption centre are recorded under the reference
                    // override and compared after RotateLabels runs.
                    var bufferLeaderPosition = bufferLeader.Position;
                    var captionExtents = caption.GeometricExtents;
                    var captionCenter = captionExtents.MinPoint + (captionExtents.MaxPoint - captionExtents.MinPoint) / 2;
                    DrawingMath.Override = 0;
                    var formulaLine = new Polyline();
                    formulaLine.AddVertexAt(0, new Point2d(origin.X + settings.ToUnits(560), origin.Y + settings.ToUnits(600)), 0, 0, 0);
                    formulaLine.AddVertexAt(1, new Point2d(origin.X + settings.ToUnits(600), origin.Y + settings.ToUnits(640)), 0, 0, 0);
                    modelSpace.AppendEntity(formulaLine); tx.AddNewlyCreatedDBObject(formulaLine, true);
                    // The formula text sits at 45° on the midpoint of a segment running from (560,
                    // 600) to (600, 640), which is also 45°. The formula is tied to that polyline
                    // through the ObjectId written with its data.
                    var formula = DrawingMath.WithTextAngle(new MText { Contents = StringTable.bpQ(), TextHeight = settings.ToUnits(settings.TextHeightM), Attachment = AttachmentPoint.BottomCenter, Location = formulaLine.GetPointAtDist(formulaLine.Length / 2) }, Math.PI / 4);
                    modelSpace.AppendEntity(formula); tx.AddNewlyCreatedDBObject(formula, true);
                    NzStore.Write(tx, formula, StringTable.aPj(), new Dictionary<string, string> { [StringTable.GetString191()] = StringTable.bfJ() }, formulaLine.ObjectId);
                    DrawingMath.Override = aligner.ReferenceAngle;
                    // TkAlong is forced off for this RotateLabels call and put back immediately
                    // afterwards.
                    var tkAlong = settings.TkAlong; settings.TkAlong = false;
                    var rotateReport = RotateLabels(db, tx, settings, new[] { bufferLeader.ObjectId, caption.ObjectId, mleader.ObjectId, formula.ObjectId }, aligner.ReferenceAngle);
                    settings.TkAlong = tkAlong;
                    var formulaExtents = formula.GeometricExtents;
                    var formulaCenter = formulaExtents.MinPoint + (formulaExtents.MaxPoint - formulaExtents.MinPoint) / 2;
                    // The formula must end up axis-aligned and moved off its line by more than
                    // half a text height. With a text height of 2.5, for example, it must be more
                    // than 1.25 converted units away.
                    var formulaOk = aligner.IsAxisAligned(DrawingMath.GetTextAngle(formula)) && formulaCenter.DistanceTo(formulaLine.GetClosestPointTo(formulaCenter, false)) > 0.5 * settings.ToUnits(settings.TextHeightM);
                    bool mleaderOk;
                    // The MText taken from the multileader is disposed once its angle has been
                    // read.
                    using (var contents = mleader.MText) mleaderOk = aligner.IsAxisAligned(DrawingMath.GetTextAngle(contents));
                    // The leader must be axis-aligned, with its position unchanged within 1e-9 and
                    // its tip still at the original point.
                    var bufferLeaderOk = aligner.IsAxisAligned(bufferLeader.Rotation) && bufferLeader.Position.DistanceTo(bufferLeaderPosition) < 1e-9 && Labels.GetTipPoint(bufferLeader) is { } bufferTip && bufferTip.DistanceTo(bufferPoint) < 1e-6 * Math.Max(1, settings.ToUnits(1));
                    var captionExtentsNow = caption.GeometricExtents;
                    var captionCenterNow = captionExtentsNow.MinPoint + (captionExtentsNow.MaxPoint - captionExtentsNow.MinPoint) / 2;
                    // The upper bound of 90.000001 lets an angle of exactly 90° pass despite
                    // floating-point rounding.
                    var captionOk = aligner.NormalizeDegrees(DrawingMath.GetTextAngle(caption)) > -90 && aligner.NormalizeDegrees(DrawingMath.GetTextAngle(caption)) <= 90.000001 && captionCenterNow.DistanceTo(captionCenter) < 1e-6 * Math.Max(1, settings.ToUnits(1));
                    bufferResult = $"{(!bufferLeaderOk ? StringTable.boE() + (bufferLeader.Rotation * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ() : StringTable.bpq())}{StringTable.Fc()}{(!captionOk ? StringTable.boE() + aligner.NormalizeDegrees(DrawingMath.GetTextAngle(caption)).ToString(StringTable.eX()) + StringTable.bpJ() : StringTable.bpR())}{StringTable.Fc()}{(mleaderOk ? StringTable.bpj() : StringTable.FB())}{StringTable.Fc()}{(!formulaOk ? StringTable.boE() + (DrawingMath.GetTextAngle(formula) * 180 / Math.PI).ToString(StringTable.eX()) + StringTable.bpJ() : StringTable.bpr())}";
                    // The RotateLabels report is appended only when it lacks the bpS() marker.
                    if (!rotateReport.Contains(StringTable.bpS())) bufferResult += StringTable.bps() + rotateReport;

                    // Four boards are placed. A is placed normally and B sits on a line at 30°. C
                    // is reset to rotation 0 with no symbol rotation. D is manually set to the
                    // reference angle plus SameAxisM.
                    var vruA = DistributionBoard.Insert(db, tx, modelSpace, new VruRecord { Position = origin + new Vector3d(settings.ToUnits(600), settings.ToUnits(560), 0), Name = StringTable.bpT() }, settings);
                    var gapPoint = origin + new Vector3d(settings.ToUnits(640), settings.ToUnits(560), 0); var gapAngle = Math.PI / 6;
                    // The 20-unit line through gapPoint at 30° gives board B a line to align with.
                    var gapLine = new Line(gapPoint - DrawingMath.RotateOffset(settings.ToUnits(10), 0, gapAngle), gapPoint + DrawingMath.RotateOffset(settings.ToUnits(10), 0, gapAngle));
                    modelSpace.AppendEntity(gapLine); tx.AddNewlyCreatedDBObject(gapLine, true);
                    var vruB = DistributionBoard.Insert(db, tx, modelSpace, new VruRecord { Position = gapPoint, Name = StringTable.bpt() }, settings);
                    var vruC = DistributionBoard.Insert(db, tx, modelSpace, new VruRecord { Position = origin + new Vector3d(settings.ToUnits(680), settings.ToUnits(560), 0), Name = StringTable.bpU() }, settings);
                    var vruD = DistributionBoard.Insert(db, tx, modelSpace, new VruRecord { Position = origin + new Vector3d(settings.ToUnits(700), settings.ToUnits(560), 0), Name = StringTable.bpu() }, settings);
                    ((BlockReference)tx.GetObject(vruC, OpenMode.ForWrite)).Rotation = 0; { var record = DistributionBoard.Read(tx, vruC)!; record.SymbolRotation = null; record.ViewAngle = 0; DistributionBoard.Write(db, tx, record, settings); }
                    ((BlockReference)tx.GetObject(vruD, OpenMode.ForWrite)).Rotation = aligner.ReferenceAngle + SameAxisM; { var record = DistributionBoard.Read(tx, vruD)!; record.ManualRotation = true; record.SymbolRotation = aligner.ReferenceAngle + SameAxisM; DistributionBoard.Write(db, tx, record, settings); }
                    // After this call C is expected at the reference angle. D must keep the
                    // reference angle plus SameAxisM within 1e-9 because it is flagged as manually
                    // rotated.
                    RotateLabels(db, tx, settings, new[] { vruC, vruD }, aligner.ReferenceAngle);
                    // A 3° deviation with no gap angle should snap back to the reference, and its
                    // note must equal bpj().
                    var snapped = AngleMath.SnapRotation(aligner.ReferenceAngle + 3 * Math.PI / 180, aligner.ReferenceAngle, null, out var snapNote);
                    // A 4° deviation from the 30° gap angle should snap to 30°, and its note must
                    // equal bpv().
                    var snappedGap = AngleMath.SnapRotation(gapAngle + 4 * Math.PI / 180, aligner.ReferenceAngle, gapAngle, out var snapGapNote);
                    // The five fields are board A rotation, board B rotation, both snap checks
                    // combined, board C rotation and board D rotation.
                    vruResult = $"{(!IsSameAngle(fetch.GetBlockRotation(vruA), aligner.ReferenceAngle) ? StringTable.boE() + (fetch.GetBlockRotation(vruA) * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ() : StringTable.bpj())}{StringTable.Fc()}{(!IsSameAngle(fetch.GetBlockRotation(vruB), gapAngle) ? StringTable.boE() + (fetch.GetBlockRotation(vruB) * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ() : StringTable.bpV())}{StringTable.Fc()}{(IsSameAngle(snapped, aligner.ReferenceAngle) && snapNote == StringTable.bpj() && IsSameAngle(snappedGap, gapAngle) && snapGapNote == StringTable.bpv() ? StringTable.bpW() : StringTable.boE() + snapNote + StringTable.GetString53() + snapGapNote + StringTable.dd())}{StringTable.Fc()}{(IsSameAngle(fetch.GetBlockRotation(vruC), aligner.ReferenceAngle) ? StringTable.bpj() : StringTable.FB())}{StringTable.Fc()}{(Math.Abs(fetch.GetBlockRotation(vruD) - (aligner.ReferenceAngle + SameAxisM)) < 1e-9 ? StringTable.bpX() : StringTable.bpw())}";

                    var grip = new GripContext();
                    var vruBlock = (BlockReference)tx.GetObject(vruA, OpenMode.ForRead);
                    var vruPosition = vruBlock.Position;
                    // Stock returns a grip count and the resulting angle for a request of the
                    // reference angle plus 33°.
                    var (vruGripCount, vruGripAngle) = SymbolGrips.Stock(vruBlock, aligner.ReferenceAngle + ToRadians(33));
                    var stampBlock = (BlockReference)tx.GetObject(stampId, OpenMode.ForRead);
                    var (stampGripCount, stampGripAngle) = SymbolGrips.Stock(stampBlock, aligner.ReferenceAngle + ToRadians(2));
                    stampBlock.DowngradeOpen();
                    // A third Stock call at +40° gives the target angle that every stamp attribute
                    // must lie near.
                    grip.TargetAngle = SymbolGrips.Stock(stampBlock, aligner.ReferenceAngle + ToRadians(40)).Item2;
                    var stampAttsNear = stampBlock.AttributeCollection.Cast<ObjectId>().Select(x => fetch.FetchAttribute(x)).All(a => grip.IsNearTargetAngle(a));
                    SymbolGrips.Apply(db, tx, settings);
                    var vruRecord = DistributionBoard.Read(tx, vruA);
                    // This holds only when board A is marked manual with a symbol rotation within
                    // 1e-9 of the grip angle, and the stamp record is marked manual too.
                    var manualKept = vruRecord != null && vruRecord.ManualRotation && vruRecord.SymbolRotation is { } symbolRotation && Math.Abs(symbolRotation - vruGripAngle) < 1e-9 && FeedChecks.Read(tx, stampId) is { } stampRecord && stampRecord.ManualRotation;
                    // The board's relative angle must be 33° within 1e-6. The stamp passes when
                    // the sine of its relative angle is near zero, which happens at 0° or 180°;
                    // for example, sin(π) is about 1.2e-16. Position and attribute checks share
                    // one field.
                    gripResult = $"{vruGripCount}{StringTable.Fc()}{stampGripCount}{StringTable.Fc()}{(Math.Abs(DrawingMath.NormalizeAngle(vruGripAngle - aligner.ReferenceAngle) - ToRadians(33)) < 1e-6 ? StringTable.bpx() : (DrawingMath.NormalizeAngle(vruGripAngle - aligner.ReferenceAngle) * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.ahK())}{StringTable.Fc()}{(Math.Abs(Math.Sin(stampGripAngle - aligner.ReferenceAngle)) < 1e-9 ? StringTable.bpY() : (DrawingMath.NormalizeAngle(stampGripAngle - aligner.ReferenceAngle) * 180 / Math.PI).ToString(StringTable.eW()) + StringTable.ahK())}{StringTable.Fc()}{(vruBlock.Position.DistanceTo(vruPosition) < 1e-9 && stampAttsNear ? StringTable.bpZ() : StringTable.bpy())}{StringTable.Fc()}{(manualKept ? StringTable.bpz() : StringTable.FB())}";
                }
                catch (System.Exception ex) { var error = StringTable.bon() + ex.Message.Split('\n')[0]; gripResult = vruResult = bufferResult = tableResult = spanResult = stampResult = leaderResult = error; }
                // The abort runs after both success and the catch, so every object created above
                // is rolled back.
                tx.Abort();
            }
        }
        finally { DrawingMath.Override = null; }
        // Each report call passes the sheet, two StringTable values and one result, in a fixed
        // order ending with the grip result.
        report(sheet, StringTable.bQA(), StringTable.bQa(), leaderResult); report(sheet, StringTable.bQB(), StringTable.bQb(), stampResult); report(sheet, StringTable.bQC(), StringTable.bpM(), spanResult); report(sheet, StringTable.bQc(), StringTable.bpj(), tableResult);
        report(sheet, StringTable.bQD(), StringTable.bQd(), bufferResult); report(sheet, StringTable.bQE(), StringTable.bQe(), vruResult); report(sheet, StringTable.bQF(), StringTable.bQf(), gripResult);
    }
}
