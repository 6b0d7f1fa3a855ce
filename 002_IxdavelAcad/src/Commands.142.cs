using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;


namespace Ixdavel.Acad
{
    public partial class Commands
    {
        internal static string FormatAddress(string address)
        {
            var (street, house) = DistributionBoard.SplitAddress(address);
            return street + StringTable.GetString150() + house;
        }

        internal static string GetCellText(Table table, int row, int column)
        {
            // Only the upper bounds are checked. A row or column past the end yields the fallback
            // text instead of throwing.
            if (row >= table.Rows.Count || column >= table.Columns.Count)
                return StringTable.GetString30();
            return table.Cells[row, column].TextString;
        }

        internal static string BomRowLabel(BomRow row)
        {
            return row.Name + StringTable.GetString150() + row.Unit;
        }

        internal static bool IsSameAngle(double first, double second)
        {
            // This compares directions modulo π: 0 and π give sin π ≈ 1.2e-16, so opposite angles
            // also count as the same. The tolerance is about 1e-6 rad.
            return Math.Abs(Math.Sin(first - second)) < 1e-06;
        }

        internal static double ToRadians(double degrees)
        {
            // Example: 90 gives π/2 ≈ 1.5708.
            return degrees * Math.PI / 180d;
        }

        internal static Consumer CreateConsumer(int count, string origin, string stage)
        {
            var consumer = App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = count, Stage = stage }, null, null);
            consumer.Origin = origin;
            return consumer;
        }

        private static string GetNeighborRowText(int offset, ref NeighborRows rows)
        {
            // Returns a dash when no row was found or the offset runs past the last row.
            if (rows.k < 0 || rows.k + offset >= rows.t.Rows.Count)
                return StringTable.Dash();
            var name = rows.t.Rows[rows.k + offset][0];
            // Rows at or before the found one show only their name. Later rows add columns 1 to 3
            // in brackets.
            var details = offset <= 0
                ? StringTable.GetString30()
                : $"{StringTable.DetailOpen()}{rows.t.Rows[rows.k + offset][1]}{StringTable.GetString150()}{rows.t.Rows[rows.k + offset][2]}{StringTable.GetString150()}{rows.t.Rows[rows.k + offset][3]}{StringTable.DetailClose()}";
            return name + details;
        }

        internal static string FormatNumber5(double value)
        {
            return App.Num(value, StringTable.NumberFormat5());
        }

        private static string DescribeBracket(string key, ref BracketHolder holder)
        {
            if (!holder.br.TryGetValue(key, out Lighting.Bracket bracket))
                return StringTable.Dash();
            return $"{bracket.Key}{StringTable.GetString53()}{App.Num(bracket.TiltDeg, StringTable.NumberFormat1())}{StringTable.DegreeSeparator()}{App.Num(bracket.ArmM, StringTable.NumberFormat1())}{StringTable.Closing()}";
        }

        internal static string DescribeLightPosition(PoleRecord p, ProjectSettings settings)
        {
            if (p != null)
                return App.Num(Lighting.Geometry(p, settings).Item1, StringTable.NumberFormat1()) + StringTable.DegreeSeparator() + App.Num(Lighting.Geometry(p, settings).Item2, StringTable.NumberFormat1()) + StringTable.Closing();
            return StringTable.NoPole();
        }

        internal static string FormatPoint3(Point3d point)
        {
            return App.Num(point.X, StringTable.CoordinateFormat()) + StringTable.CoordinateSeparator() + App.Num(point.Y, StringTable.CoordinateFormat());
        }

        private static void SyncAndFit(ref PoleContext2 context)
        {
            // Line sync is committed first, and the labels are fitted only after it, so fitting
            // sees the synced lines.
            using (var tr = context.db.TransactionManager.StartTransaction())
            {
                DistributionBoard.SyncLines(context.db, tr, context.s);
                tr.Commit();
                HouseLabels.FitNew(context.db);
            }
        }

        private static void AddHouseRecord(int index, ref PoleContext2 context)
        {
            using var tr = context.db.TransactionManager.StartTransaction();
            var poleRef = (BlockReference)tr.GetObject(context.pole.Id, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);
            // Houses are spread around the pole in steps of π/3.5 ≈ 51.4°. Index 0 sits 14 m right
            // and 10 m below the pole. Index 1 sits ≈ 8.73 m right and ≈ 13.13 m below. Z follows
            // the pole block.
            double angle = index * Math.PI / 3.5;
            var vru = new VruRecord
            {
                Position = new Point3d(
                    context.pole.Position.X + context.s.ToUnits(14d) * Math.Cos(angle),
                    context.pole.Position.Y - context.s.ToUnits(10d) - context.s.ToUnits(4d) * Math.Sin(angle),
                    poleRef.Position.Z),
                Name = $"{StringTable.HouseNamePrefix()}{index + 1}",
                PoleId = context.pole.Id,
                End = StringTable.EndKindHouse(),
                Meter = StringTable.DefaultMeter()
            };
            vru.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 1, Phases = 1 }, null, null));
            DistributionBoard.Insert(context.db, tr, space, vru, context.s);
            tr.Commit();
        }

        private static (ObjectId, int, bool, Point3d, bool, Point3d) ReadPoleLabel(ref PoleContext2 context)
        {
            using (var tr = context.db.TransactionManager.StartOpenCloseTransaction())
            {
                var label = HouseLabels.FindLabelText(context.db, tr, context.pole.Id);
                // Without a label the method returns a null id, zero lines and no block data.
                if (!label.HasValue)
                    return (ObjectId.Null, 0, false, default(Point3d), false, default(Point3d));
                var obj = tr.GetObject(label.Value.Item1, OpenMode.ForRead);
                // The count is the number of pieces after splitting, so text without a line break
                // gives 1.
                int lineCount = label.Value.Item2.Split(new[] { StringTable.LineBreak() }, StringSplitOptions.None).Length;
                // Flip state and tip point are read only for block labels. A missing tip point
                // becomes the default point.
                return obj is BlockReference block
                    ? (block.ObjectId, lineCount, true, block.Position, Labels.IsFlippedFlagSet(block), Labels.GetTipPoint(block).GetValueOrDefault())
                    : (obj.ObjectId, lineCount, false, default(Point3d), false, default(Point3d));
            }
        }

        private static bool IsNearPole(Point3d point, ref PoleContext2 context)
        {
            var flat = new Point2d(point.X, point.Y);
            // True when the planar distance to the pole is within 0.02 m of radius r. Z is
            // ignored.
            return Math.Abs(flat.GetDistanceTo(new Point2d(context.pole.Position.X, context.pole.Position.Y)) - context.r) < context.s.ToUnits(0.02);
        }

        internal static double ParseInvariant(string text)
        {
            // double.Parse throws on unreadable text, unlike ParseRowValue, which falls back to 0.
            return double.Parse(text, App.Ru);
        }

        internal static string FormatValue(double value)
        {
            return App.Num(value, StringTable.ValueFormat());
        }

        internal static bool IsCountedRow(string[] row)
        {
            // A row counts when column 1 ends with the suffix and either starts with the prefix or
            // is the suffix alone. The row needs at least two columns.
            return row[1].EndsWith(StringTable.CountedSuffix(), StringComparison.Ordinal)
                && (row[1].StartsWith(StringTable.CountedPrefix(), StringComparison.Ordinal) || row[1] == StringTable.CountedSuffix());
        }

        internal static double ParseRowValue(string[] row)
        {
            // The comma is swapped for a dot so both decimal marks parse with the invariant
            // culture, for example "12,5" gives 12.5. Unreadable text gives 0.
            if (!double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0d;
            return value;
        }

        internal static string MergeConnectedLines(IEnumerable<string[]> rows)
        {
            var counted = rows.Where(IsCountedRow).ToList();
            // Reports how many rows are counted and the sum of their column 3. Unreadable values
            // add 0.
            return $"{StringTable.CountedRowsPrefix()}{counted.Count}{StringTable.Comma()}{App.Num(counted.Sum(ParseRowValue), StringTable.SumFormat())}{StringTable.Closing()}";
        }

        internal static double ParseRowAmount(string[] row)
        {
            if (!double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0d;
            return value;
        }
    }
}
