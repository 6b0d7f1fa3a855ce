/*
 * Helper members of the partial Commands class. They edit block data through NzStore, compute pole
 * and line geometry, and format numbers, points and angles as text. Other helpers look up line,
 * check and bus data, and build a straight route line with poles and angle report rows. Most
 * helpers take a context struct by ref, and that struct supplies the database, an open
 * transaction, a unit scale or callbacks. Helpers that open their own transaction commit or
 * dispose it before returning. Anything they return is a plain value or an already-materialized
 * list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// The id must refer to a BlockReference, or the cast throws. The block's stored key/value
        /// data and its link are read, five keys are cleared, one key is set to the value, and
        /// everything is written back.
        /// </summary>
        private static void WriteBlockSettings(ObjectId blockId, double value, ref TransactionHolder4 context)
        {
            var block = (BlockReference)context.tr.GetObject(blockId, OpenMode.ForWrite);
            Dictionary<string, string> data = NzStore.Read(context.tr, block);
            ObjectId link = NzStore.ReadLink(context.tr, block);
            foreach (string key in new string[] { StringTable.WR(), StringTable.Nw(), StringTable.aoZ(), StringTable.CHq(), StringTable.CHR() })
            {
                // Removing a key that is not present does nothing, so blocks that never had these
                // keys are handled the same way.
                data.Remove(key);
            }
            // Invariant culture keeps the period as the decimal separator under any locale. For
            // example, 2.5 is stored as "2.5".
            data[StringTable.Pu()] = value.ToString(CultureInfo.InvariantCulture);
            // The link read above is passed back unchanged, so rewriting the data keeps the
            // block's existing link.
            NzStore.Write(context.tr, block, StringTable.BsQ(), data, link);
        }

        /// <summary>
        /// Returns a unit vector perpendicular to the pole's polyline at the point nearest the
        /// pole. It returns null when the pole has no line, the object is not a Polyline, the
        /// polyline has fewer than two vertices, or the tangent has zero length.
        /// </summary>
        private static Vector3d? GetPoleDirection(EnPoleRecord pole, ref LineContext5 context)
        {
            if (pole.LineId.IsNull)
                return null;
            var line = context.tr.GetObject(pole.LineId, OpenMode.ForRead) as Polyline;
            if (line == null || line.NumberOfVertices < 2)
                return null;
            // The pole is projected at the polyline's elevation, so the nearest-point search works
            // in the polyline's plane.
            Point3d closest = line.GetClosestPointTo(new Point3d(pole.Position.X, pole.Position.Y, line.Elevation), false);
            Vector3d tangent;
            try
            {
                // The parameter is kept 1e-6 inside both ends. On a two-segment polyline, a
                // nearest point at parameter 2 becomes 1.999999, so the derivative comes from the
                // last segment rather than exactly at the end.
                tangent = line.GetFirstDerivative(Math.Min(line.EndParam - 1e-06, Math.Max(line.StartParam + 1e-06, line.GetParameterAtPoint(closest))));
            }
            catch
            {
                // If the derivative call throws, the start-to-end chord stands in as the
                // direction.
                tangent = line.EndPoint - line.StartPoint;
            }
            // Written as a negated comparison so that a NaN length is rejected too.
            if (!(tangent.Length > 1e-09))
                return null;
            // Turning (x, y) to (-y, x) rotates it 90° counter-clockwise. A tangent (1, 0) gives
            // (0, 1).
            return new Vector3d(-tangent.Y, tangent.X, 0d).GetNormal();
        }

        internal static double NormalizeAngle(double angle)
        {
            // C# % keeps the sign of the dividend, so negative inputs stay negative here. For
            // example, -π/2 stays -π/2, and the next step adds 2π to give 3π/2.
            angle %= 2 * Math.PI;
            if (!(angle < 0d))
                return angle;
            return angle + 2 * Math.PI;
        }

        /// <summary>
        /// Finds the first model-space block whose stored kind matches and whose link points to the
        /// lamp. It returns that block's first non-blank attribute text, trimmed and joined by a
        /// separator with the text style's name and font file. If nothing matches, it returns a
        /// fixed fallback string.
        /// </summary>
        private static string FindLampAttributeText(ref LampEditContext context)
        {
            var modelSpace = (BlockTableRecord)context.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.db), OpenMode.ForRead);
            foreach (ObjectId id in modelSpace)
            {
                // The DXF class name is checked from the ObjectId before anything is opened, so
                // other entities are skipped cheaply.
                if (id.ObjectClass.DxfName != StringTable.fn())
                    continue;
                DBObject obj = context.tr.GetObject(id, OpenMode.ForRead);
                if (NzStore.Kind(context.tr, obj) != StringTable.aPP() || NzStore.ReadLink(context.tr, obj) != context.lamp.Id)
                    continue;
                foreach (ObjectId attributeId in ((BlockReference)obj).AttributeCollection)
                {
                    var attribute = context.tr.GetObject(attributeId, OpenMode.ForRead) as AttributeReference;
                    if (attribute != null && attribute.TextString.Trim().Length > 0)
                    {
                        var style = (TextStyleTableRecord)context.tr.GetObject(attribute.TextStyleId, OpenMode.ForRead);
                        return attribute.TextString.Trim() + StringTable.GetString150() + style.Name + StringTable.GetString150() + style.FileName;
                    }
                }
            }
            return StringTable.GetString30();
        }

        private static string DescribeBlockReference(string title, ref DescribeContext context)
        {
            using (Transaction tr = context.db.TransactionManager.StartTransaction())
            {
                var sb = new StringBuilder(title + StringTable.mV());
                // An erased or invalid id gets a marker appended. The transaction commits and the
                // method returns before anything is opened.
                if (context.id.IsErased || !context.id.IsValid)
                {
                    sb.Append(StringTable.CHr());
                    tr.Commit();
                    return sb.ToString();
                }
                var block = (BlockReference)tr.GetObject(context.id, OpenMode.ForRead);
                var layer = (LayerTableRecord)tr.GetObject(block.LayerId, OpenMode.ForRead);
                var definition = (BlockTableRecord)tr.GetObject(block.BlockTableRecord, OpenMode.ForRead);
                int entityCount = 0;
                var nested = new List<string>();
                // Every entity in the definition is counted. Nested block references also report
                // their own definition's entity count and X scale, but only one level deep.
                foreach (ObjectId id in definition)
                {
                    entityCount++;
                    var child = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (child == null)
                        continue;
                    var childDefinition = (BlockTableRecord)tr.GetObject(child.BlockTableRecord, OpenMode.ForRead);
                    int childCount = 0;
                    foreach (ObjectId childId in childDefinition)
                    {
                        childCount++;
                    }
                    nested.Add(childDefinition.Name + StringTable.CHS() + childCount + StringTable.aey()
                        + child.ScaleFactors.X.ToString(StringTable.baZ()) + StringTable.dd());
                }

                string size;
                // If reading the extents throws, a placeholder replaces the width×height text.
                try
                {
                    Extents3d extents = block.GeometricExtents;
                    size = (extents.MaxPoint.X - extents.MinPoint.X).ToString(StringTable.eY()) + StringTable.arp()
                        + (extents.MaxPoint.Y - extents.MinPoint.Y).ToString(StringTable.eY());
                }
                catch
                {
                    size = StringTable.CHs();
                }
                // Only whether a record exists is reported. The record itself is not used.
                bool hasOutRecord = EnOut.Read(tr, context.id, null) != null;
                sb.Append(StringTable.CHT() + definition.Name
                    + StringTable.CHt() + entityCount
                    + StringTable.aCn() + string.Join(StringTable.Fc(), nested)
                    + StringTable.CHU() + block.ScaleFactors.X.ToString(StringTable.baZ())
                    + StringTable.CHu() + size
                    + StringTable.CHV() + layer.Name
                    + StringTable.afu() + (layer.IsOff ? StringTable.bIE() : StringTable.CHv())
                    + (layer.IsFrozen ? StringTable.CHW() : StringTable.GetString30())
                    + StringTable.CHw() + (block.Visible ? StringTable.FA() : StringTable.ez())
                    + StringTable.CHX() + (hasOutRecord ? StringTable.afM() : StringTable.ez()));

                // This takes the first pole in the drawing, not a pole tied to this block. When it
                // has extents, its size is appended, and any failure there is silently skipped.
                EnPoleRecord pole = PoleLayout.AllPoles(context.db, tr).FirstOrDefault();
                if (pole != null)
                {
                    var poleBlock = tr.GetObject(pole.Id, OpenMode.ForRead) as BlockReference;
                    if (poleBlock != null)
                    {
                        try
                        {
                            Extents3d poleExtents = poleBlock.GeometricExtents;
                            sb.Append(StringTable.CHx()
                                + (poleExtents.MaxPoint.X - poleExtents.MinPoint.X).ToString(StringTable.eY())
                                + StringTable.arp()
                                + (poleExtents.MaxPoint.Y - poleExtents.MinPoint.Y).ToString(StringTable.eY()));
                        }
                        catch
                        {
                        }
                    }
                }
                tr.Commit();
                return sb.ToString();
            }
        }

        internal static string FormatPoint(Point3d point)
        {
            // Only X and Y are written. The format string uses the current culture, unlike
            // FormatNumber3.
            return point.X.ToString(StringTable.tl()) + StringTable.GetString149() + point.Y.ToString(StringTable.tl());
        }

        internal static string FormatNumber3(double value)
        {
            return value.ToString(StringTable.aBN(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Finds the first line record whose id matches and applies the caller's change. It writes
        /// the record back and commits. First throws if no record matches.
        /// </summary>
        private static void UpdateLine(ObjectId id, Action<KlLineRecord> update, ref DatabaseHolderKm context)
        {
            var filter = new LineFilter();
            filter.TargetId = id;
            using (Transaction tr = context.db.TransactionManager.StartTransaction())
            {
                KlLineRecord line = CableLayout.AllLines(context.db, tr).First(filter.MatchesId);
                update(line);
                CableLayout.WriteLine(tr, line);
                tr.Commit();
            }
        }

        internal static double GetTableValue(Dictionary<string, Dictionary<string, (double, double)>> table, string row, string column)
        {
            // Returns -1 as the "not found" value when either the row or the column is missing.
            // Otherwise it returns the first value of the tuple.
            if (!table.TryGetValue(row, out var columns) || !columns.TryGetValue(column, out var value))
                return -1d;
            return value.Item1;
        }

        private static List<string[]> LoadChecks(ref DatabaseHolderKm context)
        {
            using (Transaction tr = context.db.TransactionManager.StartTransaction())
            {
                // ToList enumerates the check rows while the transaction is still open, so callers
                // receive finished data.
                List<string[]> rows = CableLayout.Checks(context.db, tr, ProjectSettings.Load(context.db)).Rows.ToList();
                tr.Commit();
                return rows;
            }
        }

        internal static bool AreClose(double a, double b)
        {
            // The tolerance is strict. 1.00 and 1.04 count as close, while a difference of 0.05 or
            // more does not.
            return Math.Abs(a - b) < 0.05;
        }

        /// <summary>
        /// Sums the power of qualifying consumers across all substations on the bus. A bus with no
        /// substations or consumers gives 0.
        /// </summary>
        internal static double SumBusLoad(int bus)
        {
            var filter = new BusFilter();
            filter.bus = bus;
            return NetCalc.Substations
                .Where(filter.MatchesBus)
                .SelectMany(DelegateCache.Instance.ConsumersOf)
                .Where(DelegateCache.Instance.IsNoGrowth2)
                .Sum(DelegateCache.Instance.PowerKwOrZero);
        }

        internal static string[] FindRowByPart(List<string[]> rows, string part)
        {
            var matcher = new PartMatcher();
            matcher.part = part;
            // Returns null when no row matches.
            return rows.FirstOrDefault(matcher.ContainsPart);
        }

        internal static double ParseDecimal(string text)
        {
            // Commas become periods, so "1,5" parses as 1.5. Unparsable text gives 0, for example
            // "1.234,5", which becomes "1.234.5". Null text throws on Replace.
            if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0d;
            return value;
        }

        internal static string BuildSummaryText()
        {
            // The first two parts are the reserve basis for true and false, in that order.
            return string.Join(StringTable.Nm(), new string[]
            {
                CableLayout.ReserveBasis(true),
                CableLayout.ReserveBasis(false),
                Ixdavel.Core.Placement.GroundingRules.SrcEnd,
                NetCalc.Reference.MinSectionSource,
                Ixdavel.Core.Reference.Norms385.L(StringTable.CHY())
            });
        }

        internal static bool IsFreeRoute(RouteInfo route)
        {
            // A route counts as free only when it has neither a source nor a start pole.
            if (route.SourceId.IsNull)
                return route.StartPoleId.IsNull;
            return false;
        }

        private static bool IsPoleNearPoint(PoleRecord pole, Point3d point, ref JunctionGapState state)
        {
            var position = new Point3d(pole.Position.X, pole.Position.Y, state.junction.Z);
            // The pole is lifted to the junction's Z so that only horizontal distance counts, and
            // it is scaled by mpu. The limit is at least 0.2: a gap of 0.5 allows 0.51, and a gap
            // of 0 allows 0.2.
            return position.DistanceTo(point) * state.mpu <= Math.Max(0.2, state.gap + 0.01);
        }

        private static Ixdavel.Core.Placement.Pt ToPlacementPoint(Point3d point, ref JunctionGapState state)
        {
            // Drops Z and converts drawing coordinates with the same mpu factor used in
            // IsPoleNearPoint.
            return new Ixdavel.Core.Placement.Pt(point.X * state.mpu, point.Y * state.mpu);
        }

        private static Point3d ToPoint(double x, double y, ref BuildContext context)
        {
            // x and y are offsets converted to drawing units and added to the build origin, with Z
            // fixed at 0.
            return new Point3d(context.x0 + context.s.ToUnits(x), context.y0 + context.s.ToUnits(y), 0d);
        }

        internal static string FormatAngleDegrees(double radians)
        {
            // Converts to whole degrees in the 0–360 range. For example, -π/2 gives -90, then -90
            // + 360 = 270, and 270 % 360 = 270. A value such as 359.6° rounds up and prints as
            // 360.
            return ((int)Math.Round((radians * 180d / Math.PI % 360d + 360d) % 360d)).ToString(CultureInfo.InvariantCulture) + StringTable.ahK();
        }

        private static double GetNearestPoleRotation(ObjectId routeId, ref BuildContext context)
        {
            // The open/close transaction is only read from and is never committed.
            using (OpenCloseTransaction tr = context.db.TransactionManager.StartOpenCloseTransaction())
            {
                var route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                PoleRecord pole = Drawing.OwnPolesOnRoute(context.db, tr, route, context.s)
                    .OrderBy(DelegateCache.Instance.GetPoleValue)
                    .First().Item1;
                return ((BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead)).Rotation;
            }
        }

        private static void PlacePolesOnRoute(ObjectId routeId, ref BuildContext context)
        {
            using (Transaction tr = context.db.TransactionManager.StartTransaction())
            {
                Ixdavel.Core.Reference.SpanLookup spans;
                string message;
                // Spans and message outputs are discarded. Only the poles placed in the drawing
                // matter here.
                Drawing.PlacePoles(context.db, tr, routeId, context.s, true, 1, out spans, out message, false, null, null, null, null, null);
                tr.Commit();
            }
            // sync runs only after the transaction has committed and been disposed.
            context.sync();
        }

        private static ObjectId CreateRouteLine(double x, ref BuildContext context, ref TransactionHolder5 transaction, ref BlockSpaceHolder2 space)
        {
            // Builds a vertical two-vertex polyline from (x, 0) to (x, 150) in layout units,
            // placed on the ensured layer.
            var line = new Polyline { LayerId = Drawing.EnsureLayer(context.db, transaction.tr, StringTable.Qy(), 5) };
            line.AddVertexAt(0, new Point2d(ToPoint(x, 0d, ref context).X, ToPoint(x, 0d, ref context).Y), 0d, 0d, 0d);
            line.AddVertexAt(1, new Point2d(ToPoint(x, 150d, ref context).X, ToPoint(x, 150d, ref context).Y), 0d, 0d, 0d);
            ObjectId id = space.ms.AppendEntity(line);
            // Registering the new polyline with the transaction lets it be committed together with
            // the append.
            transaction.tr.AddNewlyCreatedDBObject(line, true);
            Drawing.MarkRoute(transaction.tr, line, 50, false, default(ObjectId), 4);
            return id;
        }

        internal static double AngleDifference(double a, double b)
        {
            // Returns the smaller way around the circle. For a = 0.1 and b = 2π - 0.1, the raw
            // difference is 2π - 0.2, so the result is 0.2.
            double difference = Math.Abs(a - b) % (2 * Math.PI);
            return Math.Min(difference, 2 * Math.PI - difference);
        }

        private static void AddAngleRow(string first, string second, ObjectId routeId, ref BuildContext context)
        {
            double rotation = GetNearestPoleRotation(routeId, ref context);
            // Adds a row with the series angle and the nearest pole's rotation. A rotation within
            // 0.02 rad (about 1.15°) of the series is shown as the series value, so tiny
            // deviations read as equal.
            context.row(first, second,
                StringTable.aMa() + FormatAngleDegrees(context.series),
                StringTable.aMa() + FormatAngleDegrees(AngleDifference(rotation, context.series) < 0.02 ? context.series : rotation));
        }
    }
}
