/*
 * Finds the first line, in natural name order, that has a reserve and lies near some other line,
 * and writes a text report about that spot. The search pass records three ids and a point: the
 * line, its reserve and the neighbouring line, plus the midpoint of their first close stretch.
 * Later passes reuse these in this order: they attach the reserve to trenches, list flagged check
 * rows, sample gaps, resolve reserve pairs, and report the gaps again. The last pass inserts a
 * section drawing beside the drawing extents. Each stage runs in its own transaction, and
 * SyncDrawingLayers runs between them, so every stage reads the data the previous stage committed.
 * The report is written as UTF-8 to the folder named by an environment variable, or to the temp
 * folder when that is unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Spec;
using StringTable = App.Text.StringTable;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Static delegate slots, each filled the first time its `??` expression runs and reused on
        /// later runs. They are shared by every instance because they are static.
        /// </summary>
        public static Func<KlLineRecord, bool> LineFilter2;

        public static Func<KlLineRecord, string> NameKey;

        public static Func<KlLineRecord, string> LineNames;

        public static Func<string[], bool> RowMatchesMarker;

        public static Func<TrenchRecord, bool> TrenchHasMembers;

        public static Func<SectionCable, string> CableLabel;

        /// <summary>
        /// Runs the whole diagnostic and collects its output in one StringBuilder before writing
        /// the file. If no near pair is found, the report holds only the not-found message.
        /// </summary>
        internal void RunReport()
        {
            ReportState state = new ReportState();
            Database database = Doc.Database;
            ProjectSettings settings = ProjectSettings.Load(database);
            StringBuilder stringBuilder = new StringBuilder();
            // These ids stay null until the search below succeeds. Later code tests First2.IsNull
            // to decide whether the detailed report runs.
            state.First2 = ObjectId.Null;
            ObjectId reserveId = ObjectId.Null;
            state.third = ObjectId.Null;
            Point3d nearPoint;
            nearPoint = default(Point3d);
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                KlPlan plan = CableLayout.Plan(database, transaction, settings);
                // Only lines with a reserve that PoleLayout does not treat as a line are tried,
                // sorted by name with NaturalComparer. The first one that has any near neighbour
                // wins.
                foreach (KlLineRecord line in plan.Lines.Where(LineFilter2 ?? (LineFilter2 = Instance.IsReservedNonLine)).OrderBy(NameKey ?? (NameKey = Instance.GetLineName4), NaturalComparer.Instance))
                {
                    LineCursor cursor = new LineCursor();
                    cursor.Line12 = line;
                    Polyline linePolyline = (Polyline)transaction.GetObject(cursor.Line12.Id, OpenMode.ForRead);
                    // The filter is cached on the cursor that holds the current line, so it is
                    // rebuilt for each candidate line.
                    foreach (KlLineRecord other in plan.Lines.Where(cursor.Filter ?? (cursor.Filter = new Func<KlLineRecord, bool>(cursor.IsNotPairLine))))
                    {
                        // The thresholds are given in metres and passed through settings.ToUnits
                        // before the call. An empty list means the two polylines are not near
                        // anywhere.
                        List<(double, double)> intervals = KlStack.Near(linePolyline, (Polyline)transaction.GetObject(other.Id, OpenMode.ForRead), settings.ToUnits(0.1), settings.ToUnits(0.25), settings.ToUnits(5.0), 0.0);
                        if (intervals.Count != 0)
                        {
                            state.First2 = cursor.Line12.Id;
                            reserveId = cursor.Line12.ReserveId;
                            state.third = other.Id;
                            // The interval items are used as distances along linePolyline, so the
                            // point is the middle of the first close stretch. For example, (100,
                            // 140) gives the point at distance 120.
                            nearPoint = linePolyline.GetPointAtDist((intervals[0].Item1 + intervals[0].Item2) / 2.0);
                            break;
                        }
                    }
                    // Stops the outer loop as soon as one line has matched, so only one spot is
                    // reported.
                    if (!state.First2.IsNull)
                    {
                        break;
                    }
                }
                transaction.Commit();
            }
            if (state.First2.IsNull)
            {
                stringBuilder.AppendLine(StringTable.GetString16599());
            }
            else
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(database, transaction, settings);
                    // The station on the neighbour line is DistAt multiplied by MetersPerUnit, or
                    // by 1.0 when that is unset. For example, 250 units at 0.01 gives 2.5. Both
                    // out values are discarded.
                    TrenchSegment sectionSegment = KlSection.SegmentAt(plan, state.third, CableLayout.DistAt((Polyline)transaction.GetObject(state.third, OpenMode.ForRead), new Point2d(nearPoint.X, nearPoint.Y)) * (settings.MetersPerUnit ?? 1.0), out var _, out var _);
                    stringBuilder.AppendLine(StringTable.GetString16600() + string.Join(StringTable.GetString223(), FindNeighbourLines(transaction, plan, state.third, nearPoint, sectionSegment, settings).Select(LineNames ?? (LineNames = Instance.GetLineDisplayName))));
                    transaction.Commit();
                }
                // The joined-trench description gets the line id and the point, plus a list
                // holding the reserve and the neighbour line.
                stringBuilder.AppendLine(StringTable.GetString16601() + DescribeJoinedTrench(database, settings, state.First2, nearPoint, new List<ObjectId>
                {
                    reserveId,
                    state.third
                }));
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // The filter is cached on this run's state, so it can see the ids found above.
                    foreach (TrenchRecord trench in CableLayout.AllTrenches(database, transaction, settings).Where(state.Filter ?? (state.Filter = new Func<TrenchRecord, bool>(state.ContainsBothMembers))))
                    {
                        // The trench is read again by id. Records that come back null are skipped,
                        // and the Contains test keeps the reserve from being added twice.
                        TrenchRecord trenchRecord = CableLayout.ReadTrench(transaction, trench.Id);
                        if (trenchRecord != null && !trenchRecord.Members.Contains(reserveId))
                        {
                            trenchRecord.Members.Add(reserveId);
                            CableLayout.WriteTrench(transaction, trenchRecord, false);
                            StringBuilder output = stringBuilder;
                            // The two numbers are only capacity hints for the handler. The text
                            // itself comes from the literals and values appended after it.
                            StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(51, 1, output);
                            handler.AppendLiteral(StringTable.GetString16602());
                            handler.AppendFormatted(trenchRecord.Name);
                            output.AppendLine(ref handler);
                        }
                    }
                    transaction.Commit();
                }
                // Runs after the trench changes are committed, so the sync sees the new members.
                SyncDrawingLayers(database, settings);
                CheckContext checkContext = new CheckContext();
                // The transaction is stored on checkContext before use, so the ReadLineName
                // delegate below reads names in this same transaction.
                checkContext.Transaction = database.TransactionManager.StartTransaction();
                using (checkContext.Transaction)
                {
                    // Rows are indexed up to [3], and HasFlaggedText reads row[3], so every check
                    // row needs at least four columns.
                    foreach (string[] row in CableLayout.Checks(database, checkContext.Transaction, settings).Rows.Where(RowMatchesMarker ?? (RowMatchesMarker = Instance.HasFlaggedText)))
                    {
                        StringBuilder output = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(14, 3, output);
                        handler.AppendLiteral(StringTable.bxb());
                        handler.AppendFormatted(row[1]);
                        handler.AppendLiteral(StringTable.aCn());
                        handler.AppendFormatted(row[2]);
                        handler.AppendLiteral(StringTable.NM());
                        handler.AppendFormatted(row[3]);
                        output.AppendLine(ref handler);
                    }
                    stringBuilder.AppendLine(StringTable.GetString16603() + string.Join(StringTable.GetString223(), CollectPairedLineIds(database, checkContext.Transaction, settings).Select(new Func<ObjectId, string>(checkContext.ReadLineName))));
                    checkContext.Transaction.Commit();
                }
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    Polyline reserveLine = (Polyline)transaction.GetObject(reserveId, OpenMode.ForRead);
                    Polyline line = (Polyline)transaction.GetObject(state.First2, OpenMode.ForRead);
                    double metersPerUnit = settings.MetersPerUnit ?? 1.0;
                    // This is the gap report between the reserve and its line before pair
                    // resolution. Distances are scaled by metersPerUnit to print in metres.
                    foreach (var (fromDist, toDist) in KlStack.Near(reserveLine, line, settings.ToUnits(0.99), settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(5.0)))
                    {
                        StringBuilder output = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(27, 2, output);
                        handler.AppendLiteral(StringTable.GetString16604());
                        handler.AppendFormatted(fromDist * metersPerUnit, StringTable.qB());
                        handler.AppendLiteral(StringTable.td());
                        handler.AppendFormatted(toDist * metersPerUnit, StringTable.qB());
                        output.AppendLine(ref handler);
                    }
                    // This samples the reserve from 200 m to 216 m in 2 m steps, up to nine points,
                    // stopping at the end of the reserve. Metres go back to drawing units by dividing
                    // by metersPerUnit, so 200 m at 0.001 m per unit is 200000 units.
                    for (double distM = 200.0; distM <= 216.0 && distM / metersPerUnit <= reserveLine.Length; distM += 2.0)
                    {
                        Point3d reservePoint = reserveLine.GetPointAtDist(distM / metersPerUnit);
                        // The closest point is taken without extending the line. The output gives
                        // the gap in metres and the line parameter at that point.
                        Point3d point = line.GetClosestPointTo(reservePoint, false);
                        StringBuilder output = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(32, 3, output);
                        handler.AppendLiteral(StringTable.bAN());
                        handler.AppendFormatted(distM);
                        handler.AppendLiteral(StringTable.GetString16605());
                        handler.AppendFormatted(reservePoint.DistanceTo(point) * metersPerUnit, StringTable.tl());
                        handler.AppendLiteral(StringTable.GetString16606());
                        handler.AppendFormatted(line.GetParameterAtPoint(point), StringTable.tl());
                        output.AppendLine(ref handler);
                    }
                    // Lists the reserve vertices strictly between 195 m and 220 m along it. This
                    // window is a little wider than the 200–216 m sampling above.
                    for (int vertex = 0; vertex < reserveLine.NumberOfVertices; vertex++)
                    {
                        double vertexDistM = reserveLine.GetDistAtPoint(reserveLine.GetPoint3dAt(vertex)) * metersPerUnit;
                        if (vertexDistM > 195.0 && vertexDistM < 220.0)
                        {
                            StringBuilder output = stringBuilder;
                            StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(23, 2, output);
                            handler.AppendLiteral(StringTable.GetString16607());
                            handler.AppendFormatted(vertex);
                            handler.AppendLiteral(StringTable.GetString16608());
                            handler.AppendFormatted(vertexDistM, StringTable.qB());
                            output.AppendLine(ref handler);
                        }
                    }
                    transaction.Commit();
                }
                bool anyResolved = false;
                using (Transaction tr2 = database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId pairedId in CollectPairedLineIds(database, tr2, settings))
                    {
                        // `|=` does not short-circuit, so every paired line is resolved even after
                        // one has already returned true.
                        anyResolved |= ResolveReservePair(database, tr2, CableLayout.ReadLine(tr2, pairedId), settings, 1);
                    }
                    tr2.Commit();
                }
                // Syncs again, so the pass below reads the layout as it is after pair resolution.
                SyncDrawingLayers(database, settings);
                using (Transaction tr3 = database.TransactionManager.StartTransaction())
                {
                    // The plan is kept on planContext so the DescribeTrench delegate used below
                    // can read it.
                    PlanContext planContext = new PlanContext();
                    planContext.plan = CableLayout.Plan(database, tr3, settings);
                    Polyline reserveLine = (Polyline)tr3.GetObject(reserveId, OpenMode.ForRead);
                    Polyline line = (Polyline)tr3.GetObject(state.First2, OpenMode.ForRead);
                    double metersPerUnit = settings.MetersPerUnit ?? 1.0;
                    // Repeats the interval report after resolution, so it can be compared with the
                    // earlier one. Each line also prints the reserve length and the minimum
                    // distance within that interval.
                    foreach (var (fromDist, toDist) in KlStack.Near(reserveLine, line, settings.ToUnits(0.99), settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(5.0)))
                    {
                        StringBuilder output = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(40, 4, output);
                        handler.AppendLiteral(StringTable.GetString16609());
                        handler.AppendFormatted(fromDist * metersPerUnit, StringTable.qB());
                        handler.AppendLiteral(StringTable.td());
                        handler.AppendFormatted(toDist * metersPerUnit, StringTable.qB());
                        handler.AppendLiteral(StringTable.Ft());
                        handler.AppendFormatted(reserveLine.Length * metersPerUnit, StringTable.qB());
                        handler.AppendLiteral(StringTable.GetString16610());
                        handler.AppendFormatted(KlStack.MinDistance(reserveLine, line, new (double Item1, double Item2)[1] { (fromDist, toDist) }, settings.ToUnits(0.1)) * metersPerUnit, StringTable.tl());
                        handler.AppendLiteral(StringTable.SU());
                        output.AppendLine(ref handler);
                    }
                    // anyResolved is a bool, so the summary prints True or False.
                    string coilSummary = StringTable.GetString16611() + anyResolved + StringTable.GetString16612();
                    string trenchNames = string.Join(StringTable.Fc(), planContext.plan.Trenches.Where(TrenchHasMembers ?? (TrenchHasMembers = Instance.HasMembers)).Select(new Func<TrenchRecord, string>(planContext.DescribeTrench)));
                    // The final count comes from CollectPairedLineIds, called again after
                    // resolution.
                    stringBuilder.AppendLine(coilSummary + trenchNames + StringTable.GetString16613() + CollectPairedLineIds(database, tr3, settings).Count);
                    Polyline sectionLine = (Polyline)tr3.GetObject(state.First2, OpenMode.ForRead);
                    // nearPoint was taken on this line in the first pass. Projecting it again
                    // keeps the section point on the line's current geometry.
                    Point3d sectionPoint = sectionLine.GetClosestPointTo(nearPoint, false);
                    KlPlan plan = planContext.plan;
                    ObjectId lineId = state.First2;
                    // The station is in metres, converted the same way as the neighbour-line
                    // station in the second pass.
                    double stationM = CableLayout.DistAt(sectionLine, new Point2d(sectionPoint.X, sectionPoint.Y)) * (settings.MetersPerUnit ?? 1.0);
                    TrenchSegment sectionSegment = KlSection.SegmentAt(plan, lineId, stationM, out TrenchSettings trenchSettings, out string errorCode);
                    // When no segment is found, only the error code is reported and no section is
                    // drawn.
                    if (sectionSegment == null)
                    {
                        stringBuilder.AppendLine(StringTable.GetString10864() + errorCode);
                    }
                    else
                    {
                        TrenchSection card = KlSection.Build(tr3, planContext.plan, sectionSegment, trenchSettings, sectionPoint, settings, default(ObjectId));
                        // A non-empty reason is kept as a warning on the card. The Length test
                        // expects reason to be non-null.
                        KlSection.Pair pair = KlSection.PairAt(tr3, planContext.plan, state.First2, sectionPoint, sectionSegment, settings, 3.0, out var reason);
                        if (reason.Length > 0)
                        {
                            card.Warnings.Add(reason);
                        }
                        // The section goes CoaxialDupM, converted to drawing units, to the right
                        // of the drawing's maximum extent, level with its top and at z = 0.
                        Point3d insertPoint = new Point3d(database.Extmax.X + settings.ToUnits(CoaxialDupM), database.Extmax.Y, 0.0);
                        double sectionScale = settings.ToUnits(0.001) * KlSection.PlanScale(settings) / CoaxialDupM;
                        // The override applies only while Insert runs. The finally block clears it
                        // even if Insert throws.
                        global::AcadTools.DrawingMath.Override = 0.0;
                        try
                        {
                            KlSection.Insert(database, tr3, card, insertPoint, sectionScale, 20, settings, sectionSegment.TrenchId, true, pair, null, default(ObjectId), null);
                        }
                        finally
                        {
                            global::AcadTools.DrawingMath.Override = null;
                        }
                        // Resets the UCS to world and clears the view twist. Any failure while
                        // setting the view is ignored, so the report still gets written.
                        Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
                        try
                        {
                            ViewTableRecord currentView = Doc.Editor.GetCurrentView();
                            currentView.ViewTwist = 0.0;
                            Doc.Editor.SetCurrentView(currentView);
                        }
                        catch
                        {
                        }
                        // Items 1 and 2 are the left and right offsets from insertPoint, and items 3
                        // and 4 are the upper and lower offsets, all scaled by sectionScale.
                        var (extLeft, extRight, extTop, extBottom) = KlSection.Extents(card, sectionScale, settings.ToUnits(settings.TextHeightM));
                        double left = extLeft;
                        double right = extRight;
                        double top = extTop;
                        double bottom = extBottom;
                        // With a pair, the box widens on both sides by (WidthMm + AxisMm) * sectionScale.
                        // For example, 400 and 300 give 700 * sectionScale. Without a pair it does not
                        // widen.
                        double pairWidening = ((pair != null) ? ((double)pair.Sec.WidthMm + pair.AxisMm) : 0.0) * sectionScale;
                        string pairText;
                        if (pair != null)
                        {
                            pairText = pair.AxisMm.ToString(StringTable.GetString342()) + StringTable.bDK() + pair.Caption;
                        }
                        else
                        {
                            pairText = StringTable.FB();
                        }
                        StringBuilder cardOutput = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(17, 3, cardOutput);
                        handler.AppendLiteral(StringTable.apR());
                        handler.AppendFormatted(card.Title);
                        handler.AppendLiteral(StringTable.mV());
                        handler.AppendFormatted(string.Join(StringTable.GetString223(), card.Cables.Select(CableLabel ?? (CableLabel = Instance.FormatCableLabel))));
                        handler.AppendLiteral(StringTable.LoadString11216());
                        handler.AppendFormatted(pairText);
                        cardOutput.AppendLine(ref handler);
                        StringBuilder boxOutput = stringBuilder;
                        handler = new StringBuilder.AppendInterpolatedStringHandler(21, 4, boxOutput);
                        handler.AppendLiteral(StringTable.Cgu());
                        // The printed box is the insert point shifted by the extents and by the
                        // pair widening. For example, X = 1000, left = 50 and widening = 7 gives a
                        // left edge of 943.
                        handler.AppendFormatted(FormatLevel2(insertPoint.X - left - pairWidening));
                        handler.AppendLiteral(StringTable.GetString149());
                        handler.AppendFormatted(FormatLevel2(insertPoint.Y - bottom));
                        handler.AppendLiteral(StringTable.GetString150());
                        handler.AppendFormatted(FormatLevel2(insertPoint.X + right + pairWidening));
                        handler.AppendLiteral(StringTable.GetString149());
                        handler.AppendFormatted(FormatLevel2(insertPoint.Y + top));
                        handler.AppendLiteral(StringTable.GetString16596());
                        boxOutput.AppendLine(ref handler);
                    }
                    tr3.Commit();
                }
            }
            // The variable's name comes from the string table. An unset or empty value falls back
            // to the temp path.
            string reportFolder = Environment.GetEnvironmentVariable(StringTable.UE());
            if (string.IsNullOrEmpty(reportFolder))
            {
                reportFolder = Path.GetTempPath();
            }

            // WriteAllText replaces any earlier report with the same name.
            File.WriteAllText(Path.Combine(reportFolder, StringTable.GetString16614()), stringBuilder.ToString(), Encoding.UTF8);
            App.Message(StringTable.GetString16615() + Path.Combine(reportFolder, StringTable.GetString16614()));
        }

        /// <summary>
        /// True only for a line that has a reserve and that PoleLayout.IsLine rejects. A line with
        /// no reserve is always false.
        /// </summary>
        internal bool IsReservedNonLine(KlLineRecord line)
        {
            if (!line.ReserveId.IsNull)
            {
                return !PoleLayout.IsLine(line);
            }

            return false;
        }

        /// <summary>
        /// Used as the sort key for the search order. It returns the same Name as
        /// GetLineDisplayName.
        /// </summary>
        internal string GetLineName4(KlLineRecord line)
        {
            return line.Name;
        }

        internal string GetLineDisplayName(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// A row is flagged when its fourth column contains either of two string-table markers. The
        /// first marker is checked first.
        /// </summary>
        internal bool HasFlaggedText(string[] row)
        {
            if (!row[3].Contains(StringTable.bnM()))
            {
                return row[3].Contains(StringTable.aHG());
            }

            return true;
        }

        /// <summary>
        /// Trenches with no members are left out of the final trench list.
        /// </summary>
        internal bool HasMembers(TrenchRecord trench)
        {
            return trench.Members.Count > 0;
        }

        /// <summary>
        /// The label is the cable number, a separator from the string table, then the cable's line
        /// name.
        /// </summary>
        internal string FormatCableLabel(SectionCable cable)
        {
            return cable.Number.ToString() + StringTable.GetString53() + cable.LineName;
        }
    }
}
