/*
 * Lets the user mark a span of one or more cable lines in the drawing with a laying method, such
 * as a closed crossing or ground laying, and stores it as a LayingMark on the line records.
 * RunLayingCommand takes an implied selection of lines and a jig pick for the start. It then
 * chooses the set of lines the span covers and takes a second jig pick for the end, locked to the
 * base line. Both picks become meter distances along the polyline. Mark details come from a
 * window, or from environment variables in console mode. Closed crossings, single lines and
 * multi-line spans are written in different ways, and MeasureLinesAlong measures how far other
 * lines run beside the base line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Each cancelled prompt, failed check or cancelled window returns early without committing, so
    /// nothing is written.
    /// </summary>
    private void RunLayingCommand(string kind)
    {
        var doc = Doc!;
        var editor = doc.Editor;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings))
            return;
        var metersPerUnit = settings.MetersPerUnit ?? 1.0;
        var selected = new List<ObjectId>();
        var implied = editor.SelectImplied();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Only selected objects that CableLayout.ReadLine recognises as cable lines are kept.
            if (implied.Status == PromptStatus.OK)
                selected = implied.Value!.GetObjectIds().Where(id => CableLayout.ReadLine(tr, id) != null).ToList();
            tr.Commit();
        }
        // A non-empty selection restricts the jig to those lines, and null lets any line be
        // picked.
        var (firstStatus, pickedId, pickedPoint, pickedDist) = PickLineWithJig(doc, settings,
            StringTable.PromptLayingStart(), StringTable.PromptLayingStartHint(),
            selected.Count == 0 ? null : selected, false, null);
        if (firstStatus != PromptStatus.OK)
            return;
        var lineId = pickedId;
        List<ObjectId> lineIds;
        // The picked line goes first and the rest of the selection follows without duplicating it,
        // because lineIds[0] serves as the base line from here on.
        if (selected.Count > 0)
            lineIds = new List<ObjectId> { lineId }.Concat(selected.Where(id => id != lineId)).ToList();
        else if (kind == StringTable.LayingKindClosed())
            lineIds = [lineId];
        else
        {
            // PickLinesAt returns an empty list when its dialog is cancelled, which ends the
            // command.
            lineIds = PickLinesAt(db, settings, pickedPoint, lineId);
            if (lineIds.Count == 0)
                return;
            lineId = lineIds[0];
        }

        var startDist = pickedDist;
        // pickedDist was measured on the picked line, so when the base line differs, the start
        // distance is measured again on the base line and converted to meters.
        if (lineId != pickedId)
            using (var distTr = db.TransactionManager.StartTransaction())
            {
                startDist = CableLayout.DistAt((Polyline)distTr.GetObject(lineId, OpenMode.ForRead), new Point2d(pickedPoint.X, pickedPoint.Y)) * metersPerUnit;
                distTr.Commit();
            }

        // The end pick is locked to the base line alone, and the prompt names that line only when
        // several lines are involved.
        var (secondStatus, _, endPick, _) = PickLineWithJig(doc, settings,
            lineIds.Count > 1
                ? StringTable.PromptLayingEndPrefix() + GetLineName(db, lineId) + StringTable.PromptLayingEndSuffix()
                : StringTable.PromptLayingEnd(),
            StringTable.PromptHint(), new[] { lineId }, false, startDist);
        if (secondStatus != PromptStatus.OK)
            return;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var line = CableLayout.ReadLine(tr, lineId);
            if (line == null)
            {
                Report(StringTable.MessageLineNotFound());
                return;
            }

            var polyline = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            // The picks are moved to the polyline's elevation and snapped to the nearest point on
            // the curve, without extending it, before being turned into distances.
            var startPick = new Point3d(pickedPoint.X, pickedPoint.Y, polyline.Elevation);
            var endPickOnPlane = new Point3d(endPick.X, endPick.Y, polyline.Elevation);
            var startPoint = polyline.GetClosestPointTo(startPick, false);
            var endPoint = polyline.GetClosestPointTo(endPickOnPlane, false);
            var fromM = CableLayout.DistAt(polyline, new Point2d(startPoint.X, startPoint.Y)) * metersPerUnit;
            var toM = CableLayout.DistAt(polyline, new Point2d(endPoint.X, endPoint.Y)) * metersPerUnit;
            // Spans shorter than 0.1 m are rejected in either direction. For example, 12.34 m and
            // 12.40 m differ by 0.06 m.
            if (Math.Abs(toM - fromM) < 0.1)
            {
                Report(StringTable.MessageSpanTooShort());
                return;
            }

            var mark = new LayingMark { Start = new Point2d(startPoint.X, startPoint.Y), End = new Point2d(endPoint.X, endPoint.Y) };
            // The bundle holds the lines found at both the start and the end point. The base line
            // is put first if it is not already among them.
            var startLines = CrossingMarks.LinesAt(db, tr, startPoint, settings);
            var endLines = CrossingMarks.LinesAt(db, tr, endPoint, settings);
            var bundle = startLines.Where(endLines.Contains)
                .Select(id => CableLayout.ReadLine(tr, id))
                .Where(x => x != null)
                .Select(x => x!)
                .ToList();
            if (bundle.All(x => x.Id != line.Id))
                bundle.Insert(0, line);
            ClosedCrossing? closed = null;
            if (!App.IsConsole)
            {
                string linesText;
                using (var nameTr = db.TransactionManager.StartTransaction())
                {
                    linesText = string.Join(StringTable.GetString223(), lineIds.Select(id => CableLayout.ReadLine(nameTr, id)?.Name));
                    nameTr.Commit();
                }
                var window = lineIds.Count <= 1
                    ? new LayingWindow(line.Name, fromM, toM,
                        CableLayout.Reference.Ampacity, CableLayout.Reference.Pipes,
                        kind,
                        bundle.Count > 1 ? string.Join(StringTable.GetString223(), bundle.Select(x => x.Name)) : StringTable.GetString30(),
                        line.Cables(CableLayout.Reference), bundle.Sum(x => x.Cables(CableLayout.Reference)), false)
                    : new LayingWindow(line.Name + StringTable.CaptionLinesSeparator() + lineIds.Count + StringTable.CaptionLinesSuffix(),
                        fromM, toM, CableLayout.Reference.Ampacity, CableLayout.Reference.Pipes, kind, linesText,
                        line.Cables(CableLayout.Reference), bundle.Sum(x => x.Cables(CableLayout.Reference)), true);
                // Closing the window without confirming leaves the transaction uncommitted, so the
                // drawing is unchanged.
                if (Modal.Show(window) != true)
                    return;
                mark.Kind = window.Kind;
                mark.BundleCount = window.BundleCount;
                mark.SingleLayer = window.SingleLayer;
                mark.Pipe = window.Pipe;
                mark.Reserve = window.Reserve;
                mark.Transport = window.Transport;
                mark.Street = window.Street;
                mark.ManualA = window.ManualA;
                mark.FloorC = window.FloorC;
                closed = window.ClosedData;
            }
            else if (Environment.GetEnvironmentVariable(StringTable.StreetFlagVariable()) == StringTable.GetString13())
                mark.Street = true;
            else if (kind == StringTable.LayingKindClosed())
            {
                mark.Kind = StringTable.LayingKindClosed();
                closed = new ClosedCrossing();
                if (Environment.GetEnvironmentVariable(StringTable.PitFlagVariable()) == StringTable.GetString13())
                {
                    // When the pit flag is set in console mode, both pits get fixed sizes of 2 ×
                    // 1.5 × 1.5 m.
                    closed.PitStart = new PitSize { LengthM = 2, WidthM = 1.5, DepthM = 1.5 };
                    closed.PitEnd = new PitSize { LengthM = 2, WidthM = 1.5, DepthM = 1.5 };
                }
            }

            // A closed crossing writes its own mark to every bundle line rather than using mark.
            // Each mark is snapped onto that line's polyline, and every mark carries the same
            // serialized crossing and the summed cable count.
            if (mark.Kind == StringTable.LayingKindClosed() && closed != null)
            {
                closed.Cables = bundle.Sum(x => x.Cables(CableLayout.Reference));
                foreach (var bundleLine in bundle)
                {
                    var bundlePolyline = (Polyline)tr.GetObject(bundleLine.Id, OpenMode.ForRead);
                    var bundleStart = bundlePolyline.GetClosestPointTo(new Point3d(startPoint.X, startPoint.Y, bundlePolyline.Elevation), false);
                    var bundleEnd = bundlePolyline.GetClosestPointTo(new Point3d(endPoint.X, endPoint.Y, bundlePolyline.Elevation), false);
                    bundleLine.Laying.Add(new LayingMark
                    {
                        Start = new Point2d(bundleStart.X, bundleStart.Y), End = new Point2d(bundleEnd.X, bundleEnd.Y),
                        Kind = StringTable.LayingKindClosed(), Pipe = mark.Pipe, Closed = closed.Serialize()
                    });
                    CableLayout.WriteLine(tr, bundleLine);
                }

                // Commit comes before SyncDrawingLayers and the report, so the layer sync works on
                // the written marks.
                tr.Commit();
                SyncDrawingLayers(db, settings);
                var message = StringTable.ClosedReportPrefix() + ClosedMethods.Short(closed.Method) + StringTable.ClosedReportLength() +
                              App.Num(Math.Abs(toM - fromM), StringTable.MetersFormat()) +
                              StringTable.ClosedReportLines() + string.Join(StringTable.GetString223(), bundle.Select(x => x.Name)) + StringTable.ClosedReportCables() +
                              closed.Cables +
                              (closed.Reserve <= 0 ? StringTable.GetString30() : StringTable.ClosedReportReserve() + closed.Reserve) + StringTable.ClosedReportSuffix();
                Report(message);
                return;
            }

            if (lineIds.Count == 1)
            {
                // With a single line, the mark is added to that line's record alone, even when
                // other lines were found in the bundle.
                line.Laying.Add(mark);
                CableLayout.WriteLine(tr, line);
                tr.Commit();
                SyncDrawingLayers(db, settings);
                // From and to are printed in ascending order whatever the pick direction. The
                // ampacity note appears only for ground laying and shows the manual value when
                // ManualA is greater than zero.
                Report(StringTable.LayingReportPrefix() +
                  line.Name + StringTable.LayingReportFrom() + App.Num(Math.Min(fromM, toM), StringTable.MetersFormat()) + StringTable.LayingReportTo() + App.Num(Math.Max(fromM, toM), StringTable.MetersFormat()) + StringTable.LayingReportKind() + LayingKinds.Title(mark.Kind) +
                  (mark.Kind == StringTable.LayingKindBundle() ? StringTable.LayingReportBundle() + mark.BundleCount : StringTable.GetString30()) +
                  (mark.Street ? StringTable.LayingReportStreetPrefix() + App.Num(CableLayout.Reference.Norms.StreetDepthM, StringTable.MetersFormat()) + StringTable.LayingReportStreetSuffix() : StringTable.GetString30()) +
                  (mark.Kind == StringTable.LayingKindGround()
                      ? StringTable.LayingReportAmpacity() + (mark.ManualA > 0
                          ? StringTable.ManualAmpacityPrefix() + App.Num(mark.ManualA, StringTable.AmpsFormat()) + StringTable.ManualAmpacitySuffix()
                          : StringTable.AutoAmpacityPrefix() + StringTable.AutoAmpacityNote() + StringTable.AutoAmpacityGround() + GroundDepthNote(mark.FloorC) + StringTable.AutoAmpacitySuffix())
                      : StringTable.GetString30()) + StringTable.LayingReportSuffix());
                return;
            }

            // Spans over several lines go to BuildLayingReport inside the same transaction, which
            // is committed afterwards.
            var report = BuildLayingReport(db, tr, settings, lineId, lineIds, startPoint, endPoint, mark);
            tr.Commit();
            SyncDrawingLayers(db, settings);
            Report(report);
        }
    }

    /// <summary>
    /// Opens its own short transaction and falls back to StringTable.GetString30() when the object
    /// has no line record.
    /// </summary>
    private static string GetLineName(Database db, ObjectId lineId)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var name = CableLayout.ReadLine(tr, lineId)?.Name ?? StringTable.GetString30();
        tr.Commit();
        return name;
    }

    /// <summary>
    /// Builds a list with the hit line first, then the other lines at the point sorted by name with
    /// the natural comparer. Objects without a line record are skipped.
    /// </summary>
    private static List<ObjectId> PickLinesAt(Database db, ProjectSettings settings, Point3d point, ObjectId hit)
    {
        // Console mode has no dialog, so only the hit line is used.
        if (App.IsConsole)
            return [hit];
        var ids = new List<ObjectId>();
        var labels = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var nearby = CrossingMarks.LinesAt(db, tr, point, settings);
            var ordered = nearby.Where(x => x != hit)
                .Select(x => (Id: x, Name: CableLayout.ReadLine(tr, x)?.Name ?? string.Empty))
                .OrderBy(x => x.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
                .Select(x => x.Id);
            foreach (var id in new[] { hit }.Concat(ordered))
            {
                var line = CableLayout.ReadLine(tr, id);
                if (line == null) continue;
                ids.Add(id);
                labels.Add(line.Name + StringTable.LineCableSeparator() + line.CableText(CableLayout.Reference) + (id == hit ? StringTable.PickedLineMark() : StringTable.GetString30()));
            }
            tr.Commit();
        }
        // With fewer than two candidates no dialog is shown. If none were readable, the hit id is
        // returned anyway.
        if (ids.Count < 2)
            return ids.Count > 0 ? ids : [hit];
        var marks = Dialogs.ChooseMany(StringTable.ChooseLinesTitle(), StringTable.ChooseLinesPrompt(), labels, null);
        // The dialog's flags run parallel to ids by index, and a cancelled dialog (null) yields an
        // empty list.
        return marks == null ? [] : ids.Where((_, index) => marks[index]).ToList();
    }

    /// <summary>
    /// For each distinct line, finds how far it runs beside the base line from start towards end.
    /// It returns the matching endpoints on that line and their distances along it in meters,
    /// smaller first.
    /// </summary>
    internal static List<(KlLineRecord Line, Point2d A, Point2d B, double First, double Second)> MeasureLinesAlong(Transaction tr,
        ProjectSettings settings, ObjectId lineId, IEnumerable<ObjectId> lineIds, Point3d start, Point3d end)
    {
        var result = new List<(KlLineRecord Line, Point2d A, Point2d B, double First, double Second)>();
        var metersPerUnit = settings.MetersPerUnit.GetValueOrDefault(1.0);
        // The tolerance is 0.1 m in drawing units plus a tiny epsilon, and the sampling step is
        // 0.25 m.
        var tolerance = settings.ToUnits(0.1) + 1e-9;
        var step = settings.ToUnits(0.25);
        var basePolyline = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
        var startDist = CableLayout.DistAt(basePolyline, new Point2d(start.X, start.Y));
        var endDist = CableLayout.DistAt(basePolyline, new Point2d(end.X, end.Y));
        // The direction sign lets the walk run backwards along the base line when the end lies
        // before the start.
        var direction = endDist >= startDist ? 1 : -1;
        var span = Math.Abs(endDist - startDist);
        foreach (var id in lineIds.Distinct())
        {
            var record = CableLayout.ReadLine(tr, id);
            if (record == null) continue;
            var polyline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
            if (polyline == null) continue;
            // A shared value of -1 marks a line that is already farther than the tolerance from
            // the base line at the start sample.
            var shared = -1.0;
            // The base line shares the whole span without sampling.
            if (id == lineId)
                shared = span;
            else
                for (int i = 0, count = (int)Math.Ceiling(span / step); i <= count; i++)
                {
                    var offset = Math.Min(span, i * step);
                    if (DistanceToCurve(basePolyline.GetPointAtDist(startDist + direction * offset), polyline) > tolerance) break;
                    shared = offset;
                }
            var baseStart = basePolyline.GetPointAtDist(startDist);
            // Math.Max keeps a shared value of -1 from stepping past the start, so the end then
            // equals the start.
            var baseEnd = basePolyline.GetPointAtDist(startDist + direction * Math.Max(0, shared));
            var lineStart = polyline.GetClosestPointTo(new Point3d(baseStart.X, baseStart.Y, polyline.Elevation), false);
            var lineEnd = polyline.GetClosestPointTo(new Point3d(baseEnd.X, baseEnd.Y, polyline.Elevation), false);
            var firstM = CableLayout.DistAt(polyline, new Point2d(lineStart.X, lineStart.Y)) * metersPerUnit;
            var secondM = CableLayout.DistAt(polyline, new Point2d(lineEnd.X, lineEnd.Y)) * metersPerUnit;
            // A line with no shared run gets firstM for both distances, a zero-length entry.
            // Otherwise the two distances are ordered ascending.
            result.Add((record, new Point2d(lineStart.X, lineStart.Y), new Point2d(lineEnd.X, lineEnd.Y), shared < 0 ? firstM : Math.Min(firstM, secondM),
                shared < 0 ? firstM : Math.Max(firstM, secondM)));
        }
        return result;
    }
}
