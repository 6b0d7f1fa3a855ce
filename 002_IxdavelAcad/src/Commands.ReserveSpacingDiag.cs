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
        /// These static delegates are created on first use and bound to Instance, so later runs
        /// reuse them.
        /// </summary>
        public static Func<KlLineRecord, bool> LineFilter2;

        public static Func<KlLineRecord, string> NameKey;

        public static Func<KlLineRecord, string> LineNames;

        public static Func<string[], bool> RowMatchesMarker;

        public static Func<TrenchRecord, bool> TrenchHasMembers;

        public static Func<SectionCable, string> CableLabel;

        internal void RunReport()
        {
            ReportState m = new ReportState();
            Database database = Doc.Database;
            ProjectSettings settings = ProjectSettings.Load(database);
            StringBuilder stringBuilder = new StringBuilder();
            m.First2 = ObjectId.Null;
            ObjectId reserveId = ObjectId.Null;
            m.third = ObjectId.Null;
            Point3d pointLevel;
            pointLevel = default(Point3d);
            using (Transaction transaction2 = database.TransactionManager.StartTransaction())
            {
                KlPlan plan = CableLayout.Plan(database, transaction2, settings);
                // Only lines with a reserve that are not pole lines are tried, in natural name
                // order. The first line that has any near interval with another line wins, and
                // both loops stop there.
                foreach (KlLineRecord item in plan.Lines.Where(LineFilter2 ?? (LineFilter2 = Instance.IsReservedNonLine)).OrderBy(NameKey ?? (NameKey = Instance.GetLineName4), NaturalComparer.Instance))
                {
                    LineCursor nestedFrame = new LineCursor();
                    nestedFrame.Line12 = item;
                    Polyline pole = (Polyline)transaction2.GetObject(nestedFrame.Line12.Id, OpenMode.ForRead);
                    foreach (KlLineRecord item2 in plan.Lines.Where(nestedFrame.Filter ?? (nestedFrame.Filter = new Func<KlLineRecord, bool>(nestedFrame.IsNotPairLine))))
                    {
                        List<(double, double)> list = KlStack.Near(pole, (Polyline)transaction2.GetObject(item2.Id, OpenMode.ForRead), settings.ToUnits(0.1), settings.ToUnits(0.25), settings.ToUnits(5.0), 0.0);
                        if (list.Count != 0)
                        {
                            m.First2 = nestedFrame.Line12.Id;
                            reserveId = nestedFrame.Line12.ReserveId;
                            m.third = item2.Id;
                            // The point is the midpoint of the first interval Near returned,
                            // measured along the candidate line. For example, an interval of (40,
                            // 60) gives the point 50 units along.
                            pointLevel = pole.GetPointAtDist((list[0].Item1 + list[0].Item2) / 2.0);
                            break;
                        }
                    }
                    if (!m.First2.IsNull)
                    {
                        break;
                    }
                }
                transaction2.Commit();
            }
            // When nothing is found, the report holds a single line, but it is still written to
            // the file.
            if (m.First2.IsNull)
            {
                stringBuilder.AppendLine(StringTable.GetString16599());
            }
            else
            {
                using (Transaction transaction3 = database.TransactionManager.StartTransaction())
                {
                    // The plan is built again because objects from the committed transaction
                    // cannot be used in this one.
                    KlPlan plan = CableLayout.Plan(database, transaction3, settings);
                    // Drawing distances are turned into metres with MetersPerUnit, and drawing
                    // units count as metres when it is unset. For example, 500 units at 0.01 gives
                    // 5 m.
                    TrenchSegment sectionSegment = KlSection.SegmentAt(plan, m.third, CableLayout.DistAt((Polyline)transaction3.GetObject(m.third, OpenMode.ForRead), new Point2d(pointLevel.X, pointLevel.Y)) * (settings.MetersPerUnit ?? 1.0), out var _, out var _);
                    stringBuilder.AppendLine(StringTable.GetString16600() + string.Join(StringTable.GetString223(), FindNeighbourLines(transaction3, plan, m.third, pointLevel, sectionSegment, settings).Select(LineNames ?? (LineNames = Instance.GetLineDisplayName))));
                    transaction3.Commit();
                }
                stringBuilder.AppendLine(StringTable.GetString16601() + DescribeJoinedTrench(database, settings, m.First2, pointLevel, new List<ObjectId>
                {
                    reserveId,
                    m.third
                }));
                using (Transaction transaction5 = database.TransactionManager.StartTransaction())
                {
                    // Only trenches accepted by ContainsBothMembers get the reserve added.
                    foreach (TrenchRecord item3 in CableLayout.AllTrenches(database, transaction5, settings).Where(m.Filter ?? (m.Filter = new Func<TrenchRecord, bool>(m.ContainsBothMembers))))
                    {
                        TrenchRecord trenchRecord = CableLayout.ReadTrench(transaction5, item3.Id);
                        // The trench is read again before it is edited. A null record is skipped,
                        // and the Contains check stops the reserve being added twice.
                        if (trenchRecord != null && !trenchRecord.Members.Contains(reserveId))
                        {
                            trenchRecord.Members.Add(reserveId);
                            CableLayout.WriteTrench(transaction5, trenchRecord, false);
                            StringBuilder stringBuilder2 = stringBuilder;
                            // The two numbers are only size hints for the handler's buffer. They
                            // do not limit the output.
                            StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(51, 1, stringBuilder2);
                            handler.AppendLiteral(StringTable.GetString16602());
                            handler.AppendFormatted(trenchRecord.Name);
                            stringBuilder2.AppendLine(ref handler);
                        }
                    }
                    transaction5.Commit();
                }
                // Layers are synced after the membership commit and before the checks are read.
                SyncDrawingLayers(database, settings);
                CheckContext checkContext = new CheckContext();
                // The transaction is stored on the context before the query because ReadLineName
                // reads names through checkContext.Transaction.
                checkContext.Transaction = database.TransactionManager.StartTransaction();
                using (checkContext.Transaction)
                {
                    // HasFlaggedText reads column 3, so every row needs at least four entries.
                    // Columns 1 to 3 are written out.
                    foreach (string[] item4 in CableLayout.Checks(database, checkContext.Transaction, settings).Rows.Where(RowMatchesMarker ?? (RowMatchesMarker = Instance.HasFlaggedText)))
                    {
                        StringBuilder stringBuilder3 = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(14, 3, stringBuilder3);
                        handler.AppendLiteral(StringTable.bxb());
                        handler.AppendFormatted(item4[1]);
                        handler.AppendLiteral(StringTable.aCn());
                        handler.AppendFormatted(item4[2]);
                        handler.AppendLiteral(StringTable.NM());
                        handler.AppendFormatted(item4[3]);
                        stringBuilder3.AppendLine(ref handler);
                    }
                    stringBuilder.AppendLine(StringTable.GetString16603() + string.Join(StringTable.GetString223(), CollectPairedLineIds(database, checkContext.Transaction, settings).Select(new Func<ObjectId, string>(checkContext.ReadLineName))));
                    checkContext.Transaction.Commit();
                }
                using (Transaction transaction6 = database.TransactionManager.StartTransaction())
                {
                    Polyline polyline = (Polyline)transaction6.GetObject(reserveId, OpenMode.ForRead);
                    Polyline polyline2 = (Polyline)transaction6.GetObject(m.First2, OpenMode.ForRead);
                    double num13 = settings.MetersPerUnit ?? 1.0;
                    foreach (var (item5, item6) in KlStack.Near(polyline, polyline2, settings.ToUnits(0.99), settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(5.0)))
                    {
                        StringBuilder stringBuilder4 = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(27, 2, stringBuilder4);
                        handler.AppendLiteral(StringTable.GetString16604());
                        handler.AppendFormatted(item5 * num13, StringTable.qB());
                        handler.AppendLiteral(StringTable.td());
                        handler.AppendFormatted(item6 * num13, StringTable.qB());
                        stringBuilder4.AppendLine(ref handler);
                    }
                    // This samples the reserve from 200 m to 216 m in 2 m steps, up to nine points,
                    // stopping at the end of the reserve. Metres go back to drawing units by dividing
                    // by num13, so 200 m at 0.001 m per unit is 200000 units.
                    for (double num14 = 200.0; num14 <= 216.0 && num14 / num13 <= polyline.Length; num14 += 2.0)
                    {
                        Point3d pointLevel2 = polyline.GetPointAtDist(num14 / num13);
                        Point3d point = polyline2.GetClosestPointTo(pointLevel2, false);
                        StringBuilder stringBuilder5 = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(32, 3, stringBuilder5);
                        handler.AppendLiteral(StringTable.bAN());
                        handler.AppendFormatted(num14);
                        handler.AppendLiteral(StringTable.GetString16605());
                        handler.AppendFormatted(pointLevel2.DistanceTo(point) * num13, StringTable.tl());
                        handler.AppendLiteral(StringTable.GetString16606());
                        // For a polyline, the parameter's integer part is the index of the
                        // segment's start vertex.
                        handler.AppendFormatted(polyline2.GetParameterAtPoint(point), StringTable.tl());
                        stringBuilder5.AppendLine(ref handler);
                    }
                    for (int num16 = 0; num16 < polyline.NumberOfVertices; num16++)
                    {
                        double num17 = polyline.GetDistAtPoint(polyline.GetPoint3dAt(num16)) * num13;
                        // Vertices are kept only when their distance along the reserve lies
                        // strictly between 195 m and 220 m. This window is a little wider than the
                        // sampled range.
                        if (num17 > 195.0 && num17 < 220.0)
                        {
                            StringBuilder stringBuilder6 = stringBuilder;
                            StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(23, 2, stringBuilder6);
                            handler.AppendLiteral(StringTable.GetString16607());
                            handler.AppendFormatted(num16);
                            handler.AppendLiteral(StringTable.GetString16608());
                            handler.AppendFormatted(num17, StringTable.qB());
                            stringBuilder6.AppendLine(ref handler);
                        }
                    }
                    transaction6.Commit();
                }
                // The |= operator does not short-circuit, so ResolveReservePair runs for every
                // paired line even after one has returned true; the flag records whether any call
                // returned true.
                bool num18 = false;
                using (Transaction tr2 = database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId item7 in CollectPairedLineIds(database, tr2, settings))
                    {
                        num18 |= ResolveReservePair(database, tr2, CableLayout.ReadLine(tr2, item7), settings, 1);
                    }
                    tr2.Commit();
                }
                // Layers are synced again after pair resolution, and the plan below is rebuilt so
                // it reflects those changes.
                SyncDrawingLayers(database, settings);
                using (Transaction tr3 = database.TransactionManager.StartTransaction())
                {
                    PlanContext nestedFrame2 = new PlanContext();
                    nestedFrame2.plan = CableLayout.Plan(database, tr3, settings);
                    Polyline polyline5 = (Polyline)tr3.GetObject(reserveId, OpenMode.ForRead);
                    Polyline polyline6 = (Polyline)tr3.GetObject(m.First2, OpenMode.ForRead);
                    double num13 = settings.MetersPerUnit ?? 1.0;
                    // This is the same Near query as before pair resolution, so the two blocks of
                    // output can be compared. Here it also adds the reserve length and the minimum
                    // gap within each interval.
                    foreach (var (item8, item9) in KlStack.Near(polyline5, polyline6, settings.ToUnits(0.99), settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(5.0)))
                    {
                        StringBuilder stringBuilder7 = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(40, 4, stringBuilder7);
                        handler.AppendLiteral(StringTable.GetString16609());
                        handler.AppendFormatted(item8 * num13, StringTable.qB());
                        handler.AppendLiteral(StringTable.td());
                        handler.AppendFormatted(item9 * num13, StringTable.qB());
                        handler.AppendLiteral(StringTable.Ft());
                        handler.AppendFormatted(polyline5.Length * num13, StringTable.qB());
                        handler.AppendLiteral(StringTable.GetString16610());
                        handler.AppendFormatted(KlStack.MinDistance(polyline5, polyline6, new (double Item1, double Item2)[1] { (item8, item9) }, settings.ToUnits(0.1)) * num13, StringTable.tl());
                        handler.AppendLiteral(StringTable.SU());
                        stringBuilder7.AppendLine(ref handler);
                    }
                    // num18 is a bool, so the summary prints True or False.
                    string coilSummary = StringTable.GetString16611() + num18 + StringTable.GetString16612();
                    string trenchNames = string.Join(StringTable.Fc(), nestedFrame2.plan.Trenches.Where(TrenchHasMembers ?? (TrenchHasMembers = Instance.HasMembers)).Select(new Func<TrenchRecord, string>(nestedFrame2.DescribeTrench)));
                    stringBuilder.AppendLine(coilSummary + trenchNames + StringTable.GetString16613() + CollectPairedLineIds(database, tr3, settings).Count);
                    Polyline polyline7 = (Polyline)tr3.GetObject(m.First2, OpenMode.ForRead);
                    // pointLevel was taken on this line in the first pass. Projecting it again
                    // keeps the section point on the line's current geometry.
                    Point3d point2 = polyline7.GetClosestPointTo(pointLevel, false);
                    KlPlan klPlan2 = nestedFrame2.plan;
                    ObjectId lineId = m.First2;
                    double num19 = CableLayout.DistAt(polyline7, new Point2d(point2.X, point2.Y)) * (settings.MetersPerUnit ?? 1.0);
                    TrenchSegment sectionSegment3 = KlSection.SegmentAt(klPlan2, lineId, num19, out TrenchSettings trenchSettings, out string errorCode6);
                    // With no segment, only the error code is reported, and no section is built or
                    // inserted.
                    if (sectionSegment3 == null)
                    {
                        stringBuilder.AppendLine(StringTable.GetString10864() + errorCode6);
                    }
                    else
                    {
                        TrenchSection card = KlSection.Build(tr3, nestedFrame2.plan, sectionSegment3, trenchSettings, point2, settings, default(ObjectId));
                        KlSection.Pair pair = KlSection.PairAt(tr3, nestedFrame2.plan, m.First2, point2, sectionSegment3, settings, 3.0, out var reason);
                        // A non-empty reason from PairAt is kept as a warning on the card.
                        if (reason.Length > 0)
                        {
                            card.Warnings.Add(reason);
                        }
                        // The section goes to the right of the drawing extents, offset by
                        // CoaxialDupM metres, at the height of the extents' upper edge.
                        Point3d point3 = new Point3d(database.Extmax.X + settings.ToUnits(CoaxialDupM), database.Extmax.Y, 0.0);
                        double num20 = settings.ToUnits(0.001) * KlSection.PlanScale(settings) / CoaxialDupM;
                        // The override is set only around the insert, and the finally block always
                        // puts it back to null, even when Insert throws.
                        global::AcadTools.DrawingMath.Override = 0.0;
                        try
                        {
                            KlSection.Insert(database, tr3, card, point3, num20, 20, settings, sectionSegment3.TrenchId, true, pair, null, default(ObjectId), null);
                        }
                        finally
                        {
                            global::AcadTools.DrawingMath.Override = null;
                        }
                        // The UCS and view twist are reset to world and zero. Any failure while
                        // setting the view is swallowed so the report is still written.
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
                        // Items 1 and 2 are the left and right offsets from point3, and items 3
                        // and 4 are the upper and lower offsets, all scaled by num20.
                        var (num21, num22, num23, num24) = KlSection.Extents(card, num20, settings.ToUnits(settings.TextHeightM));
                        double num25 = num21;
                        double num26 = num22;
                        double num27 = num23;
                        double num28 = num24;
                        // With a pair, the box widens on both sides by (WidthMm + AxisMm) * num20.
                        // For example, 400 and 300 give 700 * num20. Without a pair it does not
                        // widen.
                        double num29 = ((pair != null) ? ((double)pair.Sec.WidthMm + pair.AxisMm) : 0.0) * num20;
                        string value;
                        if (pair != null)
                        {
                            value = pair.AxisMm.ToString(StringTable.GetString342()) + StringTable.bDK() + pair.Caption;
                        }
                        else
                        {
                            value = StringTable.FB();
                        }
                        StringBuilder stringBuilder8 = stringBuilder;
                        StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(17, 3, stringBuilder8);
                        handler.AppendLiteral(StringTable.apR());
                        handler.AppendFormatted(card.Title);
                        handler.AppendLiteral(StringTable.mV());
                        handler.AppendFormatted(string.Join(StringTable.GetString223(), card.Cables.Select(CableLabel ?? (CableLabel = Instance.FormatCableLabel))));
                        handler.AppendLiteral(StringTable.LoadString11216());
                        handler.AppendFormatted(value);
                        stringBuilder8.AppendLine(ref handler);
                        StringBuilder stringBuilder9 = stringBuilder;
                        handler = new StringBuilder.AppendInterpolatedStringHandler(21, 4, stringBuilder9);
                        handler.AppendLiteral(StringTable.Cgu());
                        handler.AppendFormatted(FormatLevel2(point3.X - num25 - num29));
                        handler.AppendLiteral(StringTable.GetString149());
                        handler.AppendFormatted(FormatLevel2(point3.Y - num28));
                        handler.AppendLiteral(StringTable.GetString150());
                        handler.AppendFormatted(FormatLevel2(point3.X + num26 + num29));
                        handler.AppendLiteral(StringTable.GetString149());
                        handler.AppendFormatted(FormatLevel2(point3.Y + num27));
                        handler.AppendLiteral(StringTable.GetString16596());
                        stringBuilder9.AppendLine(ref handler);
                    }
                    tr3.Commit();
                }
            }
            // The report folder comes from an environment variable, and the temp folder is used
            // when that variable is unset or empty.
            string environmentVariable = Environment.GetEnvironmentVariable(StringTable.UE());
            if (string.IsNullOrEmpty(environmentVariable))
            {
                environmentVariable = Path.GetTempPath();
            }

            // The file is overwritten on every run. Encoding.UTF8 writes a byte order mark.
            File.WriteAllText(Path.Combine(environmentVariable, StringTable.GetString16614()), stringBuilder.ToString(), Encoding.UTF8);
            App.Message(StringTable.GetString16615() + Path.Combine(environmentVariable, StringTable.GetString16614()));
        }

        /// <summary>
        /// Returns true only when a reserve is set and the line is not a pole line.
        /// </summary>
        internal bool IsReservedNonLine(KlLineRecord k)
        {
            if (!k.ReserveId.IsNull)
            {
                return !PoleLayout.IsLine(k);
            }

            return false;
        }

        internal string GetLineName4(KlLineRecord k)
        {
            return k.Name;
        }

        internal string GetLineDisplayName(KlLineRecord p)
        {
            return p.Name;
        }

        /// <summary>
        /// Returns true when column 3 contains either marker. A row shorter than four entries or a
        /// null cell makes this throw.
        /// </summary>
        internal bool HasFlaggedText(string[] r)
        {
            if (!r[3].Contains(StringTable.bnM()))
            {
                return r[3].Contains(StringTable.aHG());
            }

            return true;
        }

        internal bool HasMembers(TrenchRecord t)
        {
            return t.Members.Count > 0;
        }

        internal string FormatCableLabel(SectionCable c)
        {
            return c.Number.ToString() + StringTable.GetString53() + c.LineName;
        }
    }
}
