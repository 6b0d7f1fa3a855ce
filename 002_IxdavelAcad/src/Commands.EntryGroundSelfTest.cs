/*
 * Runs an in-drawing self-test of the entry grounding device tied to the first distribution board.
 * It assigns a test entry ground, syncs the ground device, then edits the target polyline step by
 * step: stretching a vertex, setting the grip angle, adding and removing vertices, and moving the
 * board. After each sync it checks grips, linked dot polylines, lengths, electrode count and label
 * text. Everything runs in one transaction held by an EditSession, whose lookup helpers read its
 * fields. Any mismatch or exception fails the run and leaves the transaction uncommitted, and a
 * report is written to a UTF-8 file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Самопроверка синхронизации заземлителя ВРУ (NZ_SELFTEST_P173)
    [CommandMethod("NZ_SELFTEST_P173")]
    public void SelfTestP173()
    {
        var doc = Doc;
        var db = doc.Database;
        var report = new StringBuilder();
        try
        {
            var session = new EditSession();
            var settings = ProjectSettings.Load(db);
            // Lengths in drawing units are multiplied by this factor to get meters; a missing
            // setting means one unit is one meter.
            double mpu = settings.MetersPerUnit ?? 1.0;
            using var tr = db.TransactionManager.StartTransaction();
            session.ActiveTransaction = tr;
            // The session's helpers use ActiveTransaction and Vru, so both are set before any
            // lookup; a drawing with no board fails the test here.
            var vru = session.Vru = DistributionBoard.All(db, tr).FirstOrDefault() ?? throw new System.InvalidOperationException(StringTable.NoVruFound());
            // The original entry ground value is kept so it can be written back before commit.
            var entryGround = vru.EntryGround;
            var rv = DistributionBoard.Read(tr, vru.Id);
            rv.EntryGround = StringTable.TestEntryGround();
            DistributionBoard.Write(db, tr, rv, settings);
            // Sync rebuilds the ground device from the board data; afterwards the target polyline
            // must have exactly three vertices.
            GroundDevice.Sync(db, tr, settings);
            session.ModelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            var problems = new List<string>();
            var pl = session.TargetPolyline = session.FindTargetPolyline();
            if (pl.NumberOfVertices != 3) throw new System.InvalidOperationException(StringTable.UnexpectedVertexCount() + pl.NumberOfVertices);
            GroundGrips.Start();
            var grips = session.grips = new GripDataCollection();
            // Grips are collected with GripPointsOnly at a size of one meter in units, then
            // matched against the start grip and the vertices.
            pl.GetGripPoints(grips, settings.ToUnits(1.0), 5, Vector3d.ZAxis, GetGripPointsFlags.GripPointsOnly);
            session.StartGrip = GroundGrips.BuildGripState(pl) ?? throw new System.InvalidOperationException(StringTable.NoStartGrip());
            // Expected: no grip at the target start, exactly one at the start grip point, and
            // grips at vertices 1 and 2.
            int stretch = grips.Cast<GripData>().Count(session.IsAtTargetStart);
            int rotate = grips.Cast<GripData>().Count(session.IsAtStartGripPoint);
            int generic = Enumerable.Range(1, pl.NumberOfVertices - 1).Count(session.HasGripAtVertex);
            report.AppendLine(StringTable.GripCountLabel() + grips.Count + StringTable.StretchLabel() + stretch + StringTable.GenericLabel() + generic + StringTable.RotateLabel() + rotate);
            if (stretch != 0 || rotate != 1 || generic != 2)
                problems.Add(StringTable.GripMismatch() + stretch + StringTable.GripMismatchRotate() + rotate + StringTable.GripMismatchGeneric() + generic + StringTable.GripMismatchEnd());
            // These vertices are saved so later checks can confirm that edits at the far end leave
            // the anchor and the first bend in place.
            var v1 = pl.GetPoint2dAt(1);
            var v2 = pl.GetPoint2dAt(2);
            var p0 = pl.GetPoint2dAt(0);
            pl.UpgradeOpen();
            // Moves the end vertex two meters along Y; after sync, vertices 0 and 1 must not move
            // and a dot must sit at the end vertex.
            pl.SetPointAt(2, v2 + new Vector2d(0.0, settings.ToUnits(2.0)));
            GroundDevice.Sync(db, tr, settings);
            // The polyline is looked up again after each sync rather than reused.
            pl = session.TargetPolyline = session.FindTargetPolyline();
            var dots = session.dots = session.FindLinkedPolylines(pl);
            if (pl.GetPoint2dAt(1).GetDistanceTo(v1) > 1e-9 ||
                pl.GetPoint2dAt(0).GetDistanceTo(p0) > 1e-9 || !dots.Any(session.IsAtEndVertex))
                problems.Add(StringTable.StretchMovedAnchor());
            var stretchedDevice = GroundDevice.Of(db, tr, settings, vru.Id);
            // The expected horizontal length after the stretch is the fixed value sqrt(29) meters,
            // within 1e-6.
            if (System.Math.Abs(stretchedDevice.HorizontalM - System.Math.Sqrt(29.0)) > 1e-6)
                problems.Add(StringTable.HorizontalMismatch() + stretchedDevice.HorizontalM.ToString(StringTable.NumberFormat()) + StringTable.ExpectedLabel() + System.Math.Sqrt(29.0).ToString(StringTable.NumberFormat()));
            var seg = pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2));
            var anchor = session.BaseAngle = AcadTools.DrawingMath.GetViewAngle(db);
            pl.UpgradeOpen();
            // Two angles are requested relative to the view angle; the first must report 1 in
            // Item1 and 33 degrees, the second must come back as 0 or 360 degrees.
            var byDist = GroundGrips.SetGripAngle(pl, anchor + 0.5759586531581288);
            var byAngle = GroundGrips.SetGripAngle(pl, anchor + 0.034906585039886591);
            if (byDist.Item1 != 1 || System.Math.Abs(session.AngleDegrees(byDist.Item2) - 33.0) > 1e-6 ||
                (System.Math.Abs(session.AngleDegrees(byAngle.Item2)) > 1e-6 && System.Math.Abs(session.AngleDegrees(byAngle.Item2) - 360.0) > 1e-6))
                problems.Add(StringTable.AngleMismatch() + session.AngleDegrees(byDist.Item2) + StringTable.AngleSeparator() + session.AngleDegrees(byAngle.Item2) + StringTable.AngleMismatchEnd());
            // Rotation must keep the length of segment 1–2 and must not move vertices 0 and 1.
            if (System.Math.Abs(pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2)) - seg) > 1e-9 ||
                pl.GetPoint2dAt(1).GetDistanceTo(v1) > 1e-9 ||
                pl.GetPoint2dAt(0).GetDistanceTo(p0) > 1e-9)
                problems.Add(StringTable.RotateChangedLength());
            report.AppendLine(StringTable.RotationResultLabel() + session.AngleDegrees(byDist.Item2) + StringTable.AngleSeparator() + session.AngleDegrees(byAngle.Item2) + StringTable.SegmentLabel() + (seg * mpu).ToString(StringTable.NumberFormat()) + StringTable.SegmentEnd());
            var head = pl.GetPoint2dAt(2);
            // Appends a fourth vertex six meters past the end, along the direction of the last
            // segment.
            pl.AddVertexAt(3, head + (head - pl.GetPoint2dAt(1)).GetNormal() * settings.ToUnits(6.0), 0.0, 0.0, 0.0);
            var seg2Before = pl.GetPoint2dAt(2).GetDistanceTo(pl.GetPoint2dAt(3));
            var seg1Before = pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2));
            // After this angle change and sync, the angle must read 90 degrees and both segment
            // lengths must match those measured before.
            var liveAngle = GroundGrips.SetGripAngle(pl, anchor + 1.5777776438028739).Item2;
            GroundDevice.Sync(db, tr, settings);
            pl = session.TargetPolyline = session.FindTargetPolyline();
            dots = session.dots = session.FindLinkedPolylines(pl);
            if (System.Math.Abs(session.AngleDegrees(liveAngle) - 90.0) > 1e-6 ||
                System.Math.Abs(pl.GetPoint2dAt(2).GetDistanceTo(pl.GetPoint2dAt(3)) - seg2Before) > 1e-9 ||
                System.Math.Abs(pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2)) - seg1Before) > 1e-9)
                problems.Add(StringTable.LiveAngleMismatch() + session.AngleDegrees(liveAngle) + StringTable.LiveAngleMismatchEnd());
            // Three dots are expected, one for each of indices 1 to 3.
            if (dots.Count != 3 || Enumerable.Range(1, 3).Any(session.HasNoDotAtIndex))
                problems.Add(StringTable.DotCountMismatch() + dots.Count + StringTable.DotCountMismatchEnd());
            var extendedDevice = GroundDevice.Of(db, tr, settings, vru.Id);
            // With three electrodes, the horizontal length must equal the two segment lengths
            // measured before rotation, converted to meters.
            if (extendedDevice.Electrodes != 3 || System.Math.Abs(extendedDevice.HorizontalM - (seg1Before + seg2Before) * mpu) > 1e-6)
                problems.Add(StringTable.QuantityMismatch() + extendedDevice.Electrodes + StringTable.QuantityHorizontalLabel() + extendedDevice.HorizontalM.ToString(StringTable.NumberFormat()) + StringTable.UnitSuffix());
            report.AppendLine(StringTable.AddedVertexLabel() + session.AngleDegrees(liveAngle) + StringTable.DotsLabel() + dots.Count + StringTable.ElectrodesLabel() + extendedDevice.Electrodes + StringTable.HorizontalLabel() + extendedDevice.HorizontalM.ToString(StringTable.LengthFormat()) + StringTable.ConductorLabel() + extendedDevice.ConductorM.ToString(StringTable.LengthFormat()) + StringTable.UnitSuffix());
            // The dot aligned with the end must resolve to the target polyline as its device, and
            // the polyline itself must not resolve to any device.
            var endDot = dots.First(session.IsEndAligned);
            if (GroundDevice.DeviceOfPoint(tr, endDot.ObjectId) != pl.ObjectId)
                problems.Add(StringTable.DotNotLinked());
            if (GroundDevice.DeviceOfPoint(tr, pl.ObjectId) != ObjectId.Null)
                problems.Add(StringTable.DeviceLinkedToItself());
            var c = GetPolylineMidpoint(endDot);
            // Reads the label nearest a point 0.1 m right of the end dot's midpoint; if none is
            // found, a fallback string is used and the tag check then fails.
            var tag = AcadTools.LabelIndex.FindNearestLabel(db, endDot.ObjectId, new Point3d(c.X + settings.ToUnits(0.1), c.Y, 0.0)) ?? StringTable.GetString30();
            // The tag must show segments 0–1 plus 1–2 in meters, formatted with LengthFormat.
            double horizontal = (pl.GetPoint2dAt(0).GetDistanceTo(pl.GetPoint2dAt(1)) + seg1Before) * mpu;
            if (!tag.Contains(StringTable.TagFirstPart()) || !tag.Contains(StringTable.TagSecondPart()) || !tag.Contains(StringTable.TagLengthPrefix() + App.Num(horizontal, StringTable.LengthFormat()) + StringTable.UnitSuffix()))
                problems.Add(StringTable.TagMismatch() + tag + StringTable.ClosingMark());
            report.AppendLine(StringTable.TagLabel() + tag + StringTable.ClosingMark());
            pl.UpgradeOpen();
            // Vertex 3 is removed before vertex 2 so the second index still points at the intended
            // vertex; with two vertices left, no start grip state is expected.
            pl.RemoveVertexAt(3);
            pl.RemoveVertexAt(2);
            if (GroundGrips.BuildGripState(pl) != null)
                problems.Add(StringTable.GripsAfterTrim());
            GroundDevice.Sync(db, tr, settings);
            // After trimming to one segment, exactly one linked dot must remain.
            if (session.FindLinkedPolylines(session.FindTargetPolyline()).Count != 1)
                problems.Add(StringTable.DotsAfterTrim());
            var boardRef = (BlockReference)tr.GetObject(vru.Id, OpenMode.ForWrite);
            // Vertex 1 is captured before the move to confirm that only the start follows the
            // board.
            var keptVertex = session.FindTargetPolyline().GetPoint2dAt(1);
            // Shifting the board three meters along X must pull vertex 0 onto the board's
            // insertion point while vertex 1 stays put.
            boardRef.TransformBy(Matrix3d.Displacement(new Vector3d(settings.ToUnits(3.0), 0.0, 0.0)));
            GroundDevice.Sync(db, tr, settings);
            pl = session.TargetPolyline = session.FindTargetPolyline();
            if (pl.GetPoint2dAt(0).GetDistanceTo(new Point2d(boardRef.Position.X, boardRef.Position.Y)) > 1e-9 ||
                pl.GetPoint2dAt(1).GetDistanceTo(keptVertex) > 1e-9)
                problems.Add(StringTable.MoveDidNotFollow());
            // Position and entry ground are restored and synced before commit, so a passing run
            // commits the board at its original position with its original entry ground value.
            boardRef.TransformBy(Matrix3d.Displacement(new Vector3d(-settings.ToUnits(3.0), 0.0, 0.0)));
            var rvBack = DistributionBoard.Read(tr, vru.Id);
            rvBack.EntryGround = entryGround;
            DistributionBoard.Write(db, tr, rvBack, settings);
            GroundDevice.Sync(db, tr, settings);
            // Throwing here skips Commit, so when any check failed none of the test edits are
            // kept.
            if (problems.Count > 0) throw new System.InvalidOperationException(string.Join(StringTable.ProblemSeparator(), problems));
            tr.Commit();
            report.AppendLine(StringTable.TestPassed());
        }
        catch (System.Exception ex) { report.AppendLine(StringTable.TestFailed() + ex); }
        // The report goes to the folder named by an environment variable, or to the temp folder
        // when it is unset, and is written with a byte order mark.
        File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.ReportFolderVariable()) ?? Path.GetTempPath(), StringTable.ReportFileName()), report.ToString(), new UTF8Encoding(true));
        // Pass or fail is decided by whether the report contains the pass line.
        doc.Editor.WriteMessage(StringTable.ReportSavedPrefix() + (report.ToString().Contains(StringTable.TestPassed()) ? StringTable.GetString337() : StringTable.FailedWord()) + StringTable.GetString63());
    }
}
