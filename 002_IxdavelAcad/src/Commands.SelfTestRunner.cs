/*
 * Runs a self-test of the drawing tools against the active document's database and writes a
 * pass/fail report. RunReport2 first makes sure project settings exist. It then runs a fixed
 * series of scenario steps, each given logger.LogRow as its reporting callback. After that it
 * checks that table placement repeats, survives moved tables, and follows the chosen kinds, and it
 * compares address and caption formatting with expected strings. Row and failure counts build up
 * in the ProjectLogger. They end in a report file and a one-line editor message. The static
 * helpers below format numbers, points and addresses and parse table rows. Some take context
 * structs by ref, with PoleContext2 shared by the pole and house helpers.
 */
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
        /// <summary>
        /// The logger's fields are all set before any step runs, because every step reports through
        /// the same logger instance and its counters.
        /// </summary>
        private void RunReport2()
        {
            var logger = new ProjectLogger();
            var doc = Doc;
            logger.database = doc.Database;
            logger.log = new StringBuilder();
            logger.badRows = 0;
            logger.rows = 0;
            // The directory comes from the environment variable named by DebugDirVariable and
            // falls back to the temp path when that variable is not set.
            logger.progress = Path.Combine(Environment.GetEnvironmentVariable(StringTable.DebugDirVariable()) ?? Path.GetTempPath(), StringTable.ProgressFileName());
            // Errors while resetting the progress file are swallowed, so a missing or locked file
            // does not stop the self-test.
            try
            { File.WriteAllText(logger.progress, StringTable.GetString30()); }
            catch { }
            // One catch covers all checks, so the first exception skips every later step but is
            // still counted as a failed row before the summary is written.
            try
            {
                var caption = new HouseCaptionBuilder();
                caption.logger = logger;
                App.RegisterLayerLooks();
                caption.projectSettings = ProjectSettings.Load(logger.database);
                // Incomplete settings are replaced by defaults, saved, and then reloaded, so later
                // steps work with exactly what the database returns.
                if (!caption.projectSettings.IsComplete)
                {
                    caption.projectSettings = new ProjectSettings
                    {
                        Wind = StringTable.DefaultWind(), Ice = StringTable.DefaultIce(), BuiltUp = true, MetersPerUnit = 1,
                        Section = 35, LoadMethod = StringTable.DefaultLoadMethod()
                    };
                    caption.projectSettings.Save(logger.database);
                    caption.projectSettings = ProjectSettings.Load(logger.database);
                }
                EnsureLabelBlock(logger.database);

                logger.log.AppendLine(StringTable.SelfTestTitle());
                // Each step is announced through WriteProgress before it runs, and all steps use
                // the same database and settings in this fixed order.
                logger.WriteProgress(StringTable.StepPlacement());
                RunPlacementScenario(logger.database, caption.projectSettings, logger.LogRow, caption.SyncAll);
                logger.WriteProgress(StringTable.StepNetwork());
                BuildNetworkAndReport(logger.database, caption.projectSettings, logger.LogRow, caption.SyncAll);
                logger.WriteProgress(StringTable.StepSubstation());
                RunSubstationReport(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepHouseAtPole());
                AddHouseAtPole(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepVruOnPole());
                PlaceVruOnPole(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepPoleLayout());
                BuildPoleLayout(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepPoleLabels());
                CreatePoleLabels(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepPoleReport());
                WritePoleReport(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepLampReport());
                RunLampReport(logger.database, logger.LogRow);
                logger.WriteProgress(StringTable.StepPoleHouses());
                ConnectPoleHouses(logger.database, caption.projectSettings, logger.LogRow);
                logger.WriteProgress(StringTable.StepTables());

                // Settings are reloaded because earlier steps may have saved changes. The new
                // kinds are saved to the database before CalculateAndPlaceTables runs, since that
                // method takes no arguments.
                caption.projectSettings = ProjectSettings.Load(logger.database);
                caption.projectSettings.CalcTableKinds = StringTable.CalcKindsAll();
                caption.projectSettings.CalcTableOff = StringTable.GetString30();
                caption.projectSettings.Save(logger.database);
                CalculateAndPlaceTables();
                // Calculating twice and logging both counts side by side shows whether a repeated
                // run adds or drops tables.
                int firstTotal = logger.CountEntries(out int firstPlaced);
                CalculateAndPlaceTables();
                int secondTotal = logger.CountEntries(out int secondPlaced);
                logger.LogRow(StringTable.GroupTables(), StringTable.CheckRepeatPlacement(),
                    $"{StringTable.TablesPrefix()}{firstPlaced}{StringTable.RowsInfix()}{firstTotal}",
                    $"{StringTable.TablesPrefix()}{secondPlaced}{StringTable.RowsInfix()}{secondTotal}");

                // Every placed table is moved by 40 and -25 project units in one transaction. Then
                // the first group's entries lose their placement and position data and are
                // re-keyed, so the next recalculation meets tables that are no longer where it put
                // them.
                using (var tr = logger.database.TransactionManager.StartTransaction())
                {
                    var placed = GetPlacedTables(logger.database);
                    var shift = Matrix3d.Displacement(new Vector3d(caption.projectSettings.ToUnits(40d), caption.projectSettings.ToUnits(-25d), 0d));
                    // SelectMany flattens the id lists of all groups, so every placed entity is
                    // moved, not only the first group.
                    foreach (var id in placed.Values.SelectMany(v => v.Item2))
                        ((Entity)tr.GetObject(id, OpenMode.ForWrite)).TransformBy(shift);
                    // First throws InvalidOperationException when no tables were placed; the outer
                    // catch then logs it as a failure.
                    var first = placed.First();
                    // The new key is the old key with its GetString150 separator replaced by
                    // KeySeparatorReplacement, plus MovedKeySuffix.
                    var movedKey = first.Key.Replace(StringTable.GetString150(), StringTable.KeySeparatorReplacement()) + StringTable.MovedKeySuffix();
                    foreach (var id in first.Value.Item2)
                    {
                        var obj = tr.GetObject(id, OpenMode.ForWrite);
                        var data = NzStore.Read(tr, obj);
                        data.Remove(StringTable.KeyPlacement());
                        data.Remove(StringTable.KeyPosition());
                        data[StringTable.GetString191()] = movedKey;
                        // The edited data is written back under TableDataKind with a null owner
                        // id.
                        NzStore.Write(tr, obj, StringTable.TableDataKind(), data, default(ObjectId));
                    }
                    // The commit must come before ListTableHandles and the recalculation, so that
                    // both see the moved, re-keyed tables.
                    tr.Commit();
                }
                // SequenceEqual is order-sensitive, so the same handles returned in a different
                // order are reported as changed keys.
                var keysBefore = logger.ListTableHandles();
                CalculateAndPlaceTables();
                int movedTotal = logger.CountEntries(out int movedPlaced);
                var keysAfter = logger.ListTableHandles();
                logger.LogRow(StringTable.GroupMovedTables(), StringTable.CheckMovedKept(),
                    $"{StringTable.TablesPrefix()}{firstPlaced}{StringTable.RowsInfix()}{firstTotal}{StringTable.MovedSuffix()}",
                    $"{StringTable.TablesPrefix()}{movedPlaced}{StringTable.RowsInfix()}{movedTotal}{StringTable.ListSeparator()}{(keysBefore.SequenceEqual(keysAfter) ? StringTable.SameKeys() : StringTable.ChangedKeysPrefix() + string.Join(StringTable.GetString53(), keysAfter) + StringTable.BeforeInfix() + string.Join(StringTable.GetString53(), keysBefore))}");
                // The scan for stale entries runs only when the placed count changed after the
                // move. It logs one row per key whose entries have no table.
                if (movedPlaced != firstPlaced)
                {
                    var query = new TableEntryQuery();
                    // This open-close transaction is used only for reading and is disposed in
                    // finally without a commit.
                    query.transaction = logger.database.TransactionManager.StartOpenCloseTransaction();
                    try
                    {
                        foreach (var entry in ScanPlacedTables(logger.database, query.transaction).Where(query.HasNoTable))
                            logger.LogRow(StringTable.GroupMovedTables(), StringTable.CheckStaleEntry(), StringTable.Dash(),
                                StringTable.GetString205() + entry.Key + StringTable.EntrySeparator() + string.Join(StringTable.Comma(), entry.Value.Item2.Select(query.DescribeEntry)));
                    }
                    finally
                    {
                        query.transaction?.Dispose();
                    }
                }

                // Switching to CalcKindsLocal and recalculating lets the placed count be compared
                // with the first all-kinds run. The next row checks that the saved kinds come back
                // unchanged from Load.
                caption.projectSettings = ProjectSettings.Load(logger.database);
                caption.projectSettings.CalcTableKinds = StringTable.CalcKindsLocal();
                caption.projectSettings.Save(logger.database);
                CalculateAndPlaceTables();
                logger.CountEntries(out int localPlaced);
                logger.LogRow(StringTable.GroupTables(), StringTable.CheckLocalKinds(),
                    $"{StringTable.TablesPrefix()}{firstPlaced}",
                    $"{StringTable.TablesPrefix()}{localPlaced}");
                logger.LogRow(StringTable.GroupTables(), StringTable.CheckKindsSaved(), StringTable.CalcKindsLocal(), ProjectSettings.Load(logger.database).CalcTableKinds);

                // Four sample addresses go through FormatAddress and are joined with
                // ListSeparator, then compared as one string with ExpectedAddresses.
                logger.LogRow(StringTable.GroupAddresses(), StringTable.CheckAddressFormat(), StringTable.ExpectedAddresses(),
                    string.Join(StringTable.ListSeparator(), new[] { StringTable.SampleAddress1(), StringTable.SampleAddress2(), StringTable.SampleAddress3(), StringTable.SampleAddress4() }.Select(FormatAddress)));
                logger.LogRow(StringTable.GroupAddresses(), StringTable.CheckJoinAddress(), StringTable.JoinedAddress(),
                    DistributionBoard.JoinAddress(StringTable.SampleStreet(), StringTable.SampleHouse()));

                // The sample VRU has one household consumer, and PlanCaption gets a fresh
                // ProjectSettings, so the expected caption does not depend on this project's saved
                // values.
                var sampleVru = new VruRecord { Name = StringTable.SampleVruAddress(), End = StringTable.EndKindHouse() };
                sampleVru.Consumers.Add(new Consumer { Kind = ConsumerKind.Household, Count = 1, StpRow = StringTable.DefaultStpRow() });
                logger.LogRow(StringTable.GroupCaptions(), StringTable.CheckPlanCaption(), StringTable.ExpectedPlanCaption(),
                    FormatAddress(StringTable.SampleVruAddress()) + StringTable.ListSeparator() + DistributionBoard.PlanCaption(sampleVru, new ProjectSettings()));

                // caption.house is assigned before the CaptionWithStyle calls below, which run on
                // the same builder.
                caption.house = new VruRecord { Name = StringTable.JoinedAddress(), End = StringTable.EndKindHouse() };
                caption.house.Consumers.Add(new Consumer { Kind = ConsumerKind.Household, Count = 1, StpRow = StringTable.DefaultStpRow() });
                var powerVru = new VruRecord { Name = StringTable.PowerVruName(), End = StringTable.EndKindHouse() };
                // The power consumer is a 10 kW three-phase load whose CosPhi is taken from
                // CoaxialDupShare.
                powerVru.Consumers.Add(new Consumer { Kind = ConsumerKind.Power, Name = StringTable.PowerConsumerName(), PowerKw = 10, CosPhi = CoaxialDupShare, Source = StringTable.PowerSource(), Phases = 3 });
                logger.LogRow(StringTable.GroupAddresses(), StringTable.CheckHouseCaption(), StringTable.ExpectedHouseCaption(),
                    $"{DistributionBoard.PlanCaption(caption.house, new ProjectSettings())}{StringTable.CaptionSeparator()}{caption.CaptionWithStyle(StringTable.CaptionKeyA())}{StringTable.CaptionSeparator()}{caption.CaptionWithStyle(StringTable.CaptionKeyB())}{StringTable.CaptionSeparator()}{caption.CaptionWithStyle(StringTable.CaptionKeyC())}");
                logger.LogRow(StringTable.GroupAddresses(), StringTable.CheckPowerCaption(), StringTable.ExpectedPowerCaption(),
                    DistributionBoard.PlanCaption(powerVru, new ProjectSettings()) + StringTable.ListSeparator() + SignLabels.VruItem(caption.house, new List<string>(), new ProjectSettings()).Top);
            }
            catch (System.Exception ex)
            {
                // The full exception text, including its stack trace, goes into the report and
                // counts as one failed row.
                logger.log.AppendLine(StringTable.ErrorPrefix() + ex?.ToString());
                logger.badRows++;
            }

            logger.log.AppendLine($"{StringTable.TotalPrefix()}{logger.rows}{StringTable.FailedInfix()}{logger.badRows}");
            // A run passes only with zero failures and at least one logged row, so a run that logs
            // nothing is reported as failed.
            logger.log.AppendLine(logger.badRows == 0 && logger.rows > 0 ? StringTable.AllPassed() : StringTable.SomeFailed());
            // The report goes to the same directory as the progress file. UTF8Encoding(true)
            // writes a byte-order mark.
            File.WriteAllText(
                Path.Combine(Environment.GetEnvironmentVariable(StringTable.DebugDirVariable()) ?? Path.GetTempPath(), StringTable.ReportFileName()),
                logger.log.ToString(), new UTF8Encoding(true));
            // The editor message looks only at badRows and not at rows.
            doc.Editor.WriteMessage(StringTable.EditorMessagePrefix() + (logger.badRows == 0 ? StringTable.GetString337() : StringTable.FailMark()) + StringTable.GetString63());
        }

        internal static string FormatAddress(string address)
        {
            // SplitAddress divides the address into street and house, which are joined again with
            // the GetString150 separator.
            var (street, house) = DistributionBoard.SplitAddress(address);
            return street + StringTable.GetString150() + house;
        }

        internal static string PrefixFirstField(string text, string prefix)
        {
            // The text is returned unchanged unless every comma-split field passes
            // StartsWithPrefix and the first field equals the prefix plus GetString13. In that
            // case the whole text collapses to the prefix plus PrefixAllSuffix.
            var matcher = new PrefixMatcher { Prefix = prefix };
            if (!text.Split(',').All(matcher.StartsWithPrefix) || text.Split(',')[0] != matcher.Prefix + StringTable.GetString13())
                return text;
            return matcher.Prefix + StringTable.PrefixAllSuffix();
        }

        private static double SumBomCost(string name, ref BomContext context)
        {
            // Sums the quantity of every BOM row that passes the name-prefix match; Sum returns 0
            // when no row matches.
            var matcher = new BomNamePrefixMatcher { name = name };
            return context.bom.Where(matcher.HasBomNamePrefix).Sum(DelegateCache.Instance.GetBomQuantity);
        }

        private static string FindRowValue(string label, ref RowsHolder holder)
        {
            // Takes the value of the first row with a matching label as a string, or MissingValue
            // when no row matches.
            var matcher = new LabelMatcher { label = label };
            return holder.rows.Where(matcher.HasLabel).Select(DelegateCache.Instance.GetValueAsString).FirstOrDefault() ?? StringTable.MissingValue();
        }

        internal static string GetCellText(Table table, int row, int column)
        {
            // A row or column past the table's end returns GetString30 instead of throwing;
            // negative indices are not checked here.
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
            // Comparing the sine of the difference treats angles a multiple of π apart as equal,
            // for example 0 and π (the sine is about 1.2e-16), so opposite directions also match.
            return Math.Abs(Math.Sin(first - second)) < 1e-06;
        }

        internal static double ToRadians(double degrees)
        {
            // For example, 90 gives π/2, about 1.5708.
            return degrees * Math.PI / 180d;
        }

        internal static Consumer CreateConsumer(int count, string origin, string stage)
        {
            // Household defaults come from HouseDefaults with both extra arguments null. Origin is
            // set on the returned consumer after the defaults are applied.
            var consumer = App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = count, Stage = stage }, null, null);
            consumer.Origin = origin;
            return consumer;
        }

        private static string GetNeighborRowText(int offset, ref NeighborRows rows)
        {
            // Returns Dash when k is negative or k + offset is past the last row.
            if (rows.k < 0 || rows.k + offset >= rows.t.Rows.Count)
                return StringTable.Dash();
            var name = rows.t.Rows[rows.k + offset][0];
            // Rows at or before k show only column 0; rows after k also show columns 1 to 3
            // between DetailOpen and DetailClose. For example, with k = 2 and offset = 1, row 3 is
            // read.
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
            // A key not in holder.br gives Dash; otherwise the key, tilt and arm length are shown
            // with one decimal each.
            if (!holder.br.TryGetValue(key, out Lighting.Bracket bracket))
                return StringTable.Dash();
            return $"{bracket.Key}{StringTable.GetString53()}{App.Num(bracket.TiltDeg, StringTable.NumberFormat1())}{StringTable.DegreeSeparator()}{App.Num(bracket.ArmM, StringTable.NumberFormat1())}{StringTable.Closing()}";
        }

        internal static string DescribeLightPosition(PoleRecord p, ProjectSettings settings)
        {
            // Lighting.Geometry is evaluated twice, once for each tuple item, each formatted with
            // one decimal; a null pole gives NoPole.
            if (p != null)
                return App.Num(Lighting.Geometry(p, settings).Item1, StringTable.NumberFormat1()) + StringTable.DegreeSeparator() + App.Num(Lighting.Geometry(p, settings).Item2, StringTable.NumberFormat1()) + StringTable.Closing();
            return StringTable.NoPole();
        }

        internal static string FormatPoint3(Point3d point)
        {
            // Only X and Y are formatted; Z is dropped.
            return App.Num(point.X, StringTable.CoordinateFormat()) + StringTable.CoordinateSeparator() + App.Num(point.Y, StringTable.CoordinateFormat());
        }

        private static void SyncAndFit(ref PoleContext2 context)
        {
            // The lines are synced and committed first; HouseLabels.FitNew runs after the commit
            // and takes only the database.
            using (var tr = context.db.TransactionManager.StartTransaction())
            {
                DistributionBoard.SyncLines(context.db, tr, context.s);
                tr.Commit();
                HouseLabels.FitNew(context.db);
            }
        }

        /// <summary>
        /// The house is inserted into the same space that owns the pole's block reference, which is
        /// opened for write.
        /// </summary>
        private static void AddHouseRecord(int index, ref PoleContext2 context)
        {
            using var tr = context.db.TransactionManager.StartTransaction();
            var poleRef = (BlockReference)tr.GetObject(context.pole.Id, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);
            // Each index advances about 51.4 degrees (π/3.5). Index 0 gives an offset of (+14,
            // -10) units from the pole. Index 1, at about 0.898 rad, gives about (+8.72, -13.13).
            // This places the houses on an ellipse below the pole.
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
            // The single household consumer is single-phase, with the rest filled by
            // HouseDefaults.
            vru.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 1, Phases = 1 }, null, null));
            DistributionBoard.Insert(context.db, tr, space, vru, context.s);
            tr.Commit();
        }

        private static (ObjectId, int, bool, Point3d, bool, Point3d) ReadPoleLabel(ref PoleContext2 context)
        {
            // The tuple holds the label id, its line count, whether it is a block, its position,
            // the flipped flag, and the tip point. With no label it holds a null id and defaults,
            // and a non-block label fills only the id and line count.
            using (var tr = context.db.TransactionManager.StartOpenCloseTransaction())
            {
                var label = HouseLabels.FindLabelText(context.db, tr, context.pole.Id);
                if (!label.HasValue)
                    return (ObjectId.Null, 0, false, default(Point3d), false, default(Point3d));
                var obj = tr.GetObject(label.Value.Item1, OpenMode.ForRead);
                // Split always returns at least one element, so any found label counts at least
                // one line.
                int lineCount = label.Value.Item2.Split(new[] { StringTable.LineBreak() }, StringSplitOptions.None).Length;
                // A block without a tip point gets the default Point3d.
                return obj is BlockReference block
                    ? (block.ObjectId, lineCount, true, block.Position, Labels.IsFlippedFlagSet(block), Labels.GetTipPoint(block).GetValueOrDefault())
                    : (obj.ObjectId, lineCount, false, default(Point3d), false, default(Point3d));
            }
        }

        private static bool IsNearPole(Point3d point, ref PoleContext2 context)
        {
            var flat = new Point2d(point.X, point.Y);
            // Checks, in plan view, whether the point's distance from the pole is within
            // ToUnits(0.02) of context.r, that is, on a circle of radius r around the pole.
            return Math.Abs(flat.GetDistanceTo(new Point2d(context.pole.Position.X, context.pole.Position.Y)) - context.r) < context.s.ToUnits(0.02);
        }

        internal static double ParseInvariant(string text)
        {
            // Parses with the App.Ru format provider; double.Parse throws FormatException when the
            // text does not parse.
            return double.Parse(text, App.Ru);
        }

        internal static string FormatValue(double value)
        {
            return App.Num(value, StringTable.ValueFormat());
        }

        internal static bool IsCountedRow(string[] row)
        {
            // Column 1 must end with CountedSuffix and either start with CountedPrefix or be
            // exactly CountedSuffix; the row needs at least two elements.
            return row[1].EndsWith(StringTable.CountedSuffix(), StringComparison.Ordinal)
                && (row[1].StartsWith(StringTable.CountedPrefix(), StringComparison.Ordinal) || row[1] == StringTable.CountedSuffix());
        }

        internal static double ParseRowValue(string[] row)
        {
            // Commas in column 3 become dots before invariant parsing, so "12,5" gives 12.5.
            // "1,234.5" becomes "1.234.5", fails to parse, and gives 0.
            if (!double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0d;
            return value;
        }

        internal static string MergeConnectedLines(IEnumerable<string[]> rows)
        {
            var counted = rows.Where(IsCountedRow).ToList();
            // Counts the qualifying rows and sums their column-3 values; with no qualifying rows
            // both are 0.
            return $"{StringTable.CountedRowsPrefix()}{counted.Count}{StringTable.Comma()}{App.Num(counted.Sum(ParseRowValue), StringTable.SumFormat())}{StringTable.Closing()}";
        }

        internal static double ParseRowAmount(string[] row)
        {
            // Parses column 3 the same way as ParseRowValue, returning 0 on failure.
            if (!double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return 0d;
            return value;
        }
    }
}
