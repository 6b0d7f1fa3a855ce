/*
 * Holds the small predicates, selectors and factories that LINQ queries elsewhere in Commands use
 * over bill-of-materials rows, report blocks, check lines, consumers, poles and AutoCAD objects,
 * plus one routine that builds a test pole line in the active drawing. Where one method hands
 * another to a LINQ call, the delegate is built once and kept in a static field, so later calls
 * reuse it. Text comparisons get their literals from StringTable at call time, and prefix and
 * suffix tests pass StringComparison.Ordinal. BuildPoleSpanDrawing is the only member with a side
 * effect on the drawing. It sets the shared DrawingMath.Override for the length of its work and
 * clears it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Filled on the first GetGroupKey3 call and reused afterwards. The field is static but
            /// the delegate wraps the instance method BomRowQty, so it stays bound to the instance
            /// that first created it. BomRowQty reads only its argument, so the sum does not depend
            /// on that instance.
            /// </summary>
            public static Func<Ixdavel.Core.Spec.BomRow, double> BomQtySelector;

            /// <summary>
            /// Used by SumGroupQty in the same lazy way as BomQtySelector. It is a separate field,
            /// so each of the two sum methods fills and reuses its own delegate.
            /// </summary>
            public static Func<Ixdavel.Core.Spec.BomRow, double> BomQtyTotalSelector;

            /// <summary>
            /// Cached form of IsDotChar, created by the first HasDotInNumber call.
            /// </summary>
            public static Func<char, bool> DotCharPredicate;

            /// <summary>
            /// Cached form of ContainsAnyCode2, created by the first AnyFieldMatchesCodeKeyword
            /// call.
            /// </summary>
            public static Func<string, bool> CodeKeywordPredicate;

            /// <summary>
            /// Cached form of StartsWithAsx, created by the first AnyOfFirstTwoStartsWithAsx call.
            /// </summary>
            public static Func<string, bool> AsxPrefixPredicate;

            /// <summary>
            /// Cached form of ContainsDngMarker. It is only built when YnBlockHasRemarkNote sees a
            /// block whose heading matches.
            /// </summary>
            public static Func<string, bool> RemarkNotePredicate;

            /// <summary>
            /// Cached form of FirstFieldStartsWithXg, built on the first matching block in
            /// YtBlockHasRowStartingXg.
            /// </summary>
            public static Func<string[], bool> RowStartsWithXgPredicate;

            /// <summary>
            /// Cached form of IsSpareConsumer, used by NodeHasWireLessConsumer.
            /// </summary>
            public static Func<Ixdavel.Core.Loads.Consumer, bool> ConsumerNeedsWirePredicate;

            /// <summary>
            /// Cached form of IsUnwiredSpare, used by CountSpareConsumers. It applies the same test
            /// as the field above, but the two are filled separately.
            /// </summary>
            public static Func<Ixdavel.Core.Loads.Consumer, bool> SpareConsumerCountPredicate;

            /// <summary>
            /// Cached form of NoteStartsWithDniAndContains, built by YnBlockHasNoteStartingDni.
            /// </summary>
            public static Func<string, bool> DniNotePredicate;

            /// <summary>
            /// Cached form of IsKindThree3, used by CountKindThreeConsumers.
            /// </summary>
            public static Func<Ixdavel.Core.Loads.Consumer, bool> KindThreeConsumerPredicate;

            /// <summary>
            /// Cached form of HasAtPoles, the inner test of the nested Any in
            /// AnySubstationLineMatch.
            /// </summary>
            public static Func<Ixdavel.Core.Calc.HouseGroupInfo, bool> HouseGroupAtPolesPredicate;

            /// <summary>
            /// Cached form of AnyHouseGroupMatch, the outer test in AnySubstationLineMatch.
            /// </summary>
            public static Func<Ixdavel.Core.Calc.SubstationLine, bool> SubstationHouseGroupPredicate;

            internal double GetGroupKey3(IGrouping<string, Ixdavel.Core.Spec.BomRow> group)
            {
                // Adds up Qty over every row of one group. For example, rows with Qty 2 and 3.5
                // give 5.5. A group produced by GroupBy always has at least one row, so the sum
                // covers real rows.
                return System.Linq.Enumerable.Sum(group, BomQtySelector ?? (BomQtySelector = BomRowQty));
            }

            internal double BomRowQty(Ixdavel.Core.Spec.BomRow row)
            {
                return row.Qty;
            }

            internal bool IsLevelZeroRow(Ixdavel.Core.Spec.BomRow row)
            {
                // Picks rows at level 0. IsRootRow applies the same test.
                return row.Level == 0;
            }

            internal string GetFirstId(IGrouping<string, Ixdavel.Core.Spec.BomRow> group)
            {
                return group.Key;
            }

            internal double SumGroupQty(IGrouping<string, Ixdavel.Core.Spec.BomRow> group)
            {
                // Computes the same total as GetGroupKey3, but goes through its own cached
                // selector, BomQtyTotalSelector.
                return System.Linq.Enumerable.Sum(group, BomQtyTotalSelector ?? (BomQtyTotalSelector = BomRowQuantity));
            }

            internal double BomRowQuantity(Ixdavel.Core.Spec.BomRow row)
            {
                return row.Qty;
            }

            internal bool IsTopLevelItem(Ixdavel.Core.Spec.BomRow row)
            {
                // Both conditions must hold. A level-1 row numbered "3" passes, while "3.1" fails
                // because of the dot. A null Number throws.
                return row.Level == 1 && !row.Number.Contains('.');
            }

            internal string BomRowName2(Ixdavel.Core.Spec.BomRow row)
            {
                return row.Name;
            }

            internal bool MatchesPrefixAndInfix(string text)
            {
                // Requires the ordinal prefix first, then the second string anywhere in the text.
                // string.Contains(string) is also an ordinal, case-sensitive comparison.
                return text.StartsWith(StringTable.GetString17612(), StringComparison.Ordinal) && text.Contains(StringTable.GetString1707());
            }

            internal bool MatchesPrefixAndSuffix(string text)
            {
                // Passes only when the text begins with one table string and ends with another,
                // both compared ordinally. A text shorter than the two combined can still pass
                // only if the prefix and suffix overlap.
                return text.StartsWith(StringTable.GetString2630(), StringComparison.Ordinal) && text.EndsWith(StringTable.CachedString17613(), StringComparison.Ordinal);
            }

            internal bool IsRootRow(Ixdavel.Core.Spec.BomRow row)
            {
                return row.Level == 0;
            }

            internal bool HasDotInNumber(Ixdavel.Core.Spec.BomRow row)
            {
                // Counts every '.' in the number and tests for at least one, so the result equals
                // "contains a dot". The whole string is always scanned.
                return System.Linq.Enumerable.Count(row.Number, DotCharPredicate ?? (DotCharPredicate = IsDotChar)) >= 1;
            }

            internal bool IsDotChar(char c)
            {
                return c == '.';
            }

            internal bool ContainsDbvMarker(string text)
            {
                // Case-sensitive ordinal substring test. The two methods after it follow the same
                // pattern with other table strings.
                return text.Contains(StringTable.LookupString16422());
            }

            internal bool ContainsAisMarker(string text)
            {
                return text.Contains(StringTable.GetString3572());
            }

            internal bool ContainsNtMarker(string text)
            {
                return text.Contains(StringTable.CachedString17614());
            }

            internal bool FirstItemMatches((string, string, DocTable) p)
            {
                // Tuple equality on Item1 uses string ==, which compares values ordinally. The
                // same table string is the heading test in HeadingIsYn, IsYnBlock and
                // IsYnBlockAlias.
                return p.Item1 == StringTable.GetString2522();
            }

            internal bool HeadingIsYn(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                return block.Heading == StringTable.GetString2522();
            }

            internal bool DescribeCountedItem((string, string, DocTable) p)
            {
                // Compares the summed column widths with a target width and accepts a difference
                // under 0.05. If MinWidthMm is at most 185.000001, the target is 185. Otherwise
                // the target is the larger of 395 and MinWidthMm. For example, MinWidthMm 150 and
                // widths 100 + 85.03 give 185.03, which passes. MinWidthMm 500 needs the widths to
                // sum to about 500.
                return Math.Abs(System.Linq.Enumerable.Sum(p.Item3.Widths) - ((p.Item3.MinWidthMm <= 185.000001) ? 185 : Math.Max(395, p.Item3.MinWidthMm))) < 0.05;
            }

            internal bool FirstItemIsBql((string, string, DocTable) p)
            {
                // With no Sheet attached, the method returns false and does not look at
                // MinWidthMm.
                SheetRules sheet = p.Item3.Sheet;
                if (sheet != null)
                {
                    // The expected sheet width follows the same 185.000001 threshold used in
                    // DescribeCountedItem: 210 at or below it, 420 above it, with a tolerance of
                    // 1e-6.
                    if (Math.Abs(sheet.WidthMm - ((p.Item3.MinWidthMm <= 185.000001) ? 210 : 420)) < 1E-06)
                    {
                        // Once the width matches, FirstH must also equal 232 within 1e-6.
                        return Math.Abs(sheet.FirstH - 232.0) < 1E-06;
                    }
                }
                return false;
            }

            internal bool GetInstallationName((string, string, DocTable) p)
            {
                // Returns true when the table head lacks the given entry. HeadContainsYk applies
                // the opposite test to a ReportBlock head.
                return !System.Linq.Enumerable.Contains(p.Item3.Head, StringTable.GetString2516());
            }

            internal bool HeadContainsYk(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                return System.Linq.Enumerable.Contains(block.Head, StringTable.GetString2516());
            }

            internal bool HeadColumnsAllMatch((string, string, DocTable) p)
            {
                // HeadRangeCheck carries the tuple, so its HasDataRow method can read the table
                // for each column index.
                Commands.HeadRangeCheck headCheck = new Commands.HeadRangeCheck();
                headCheck.Data2 = p;
                // Checks columns 1 through Head.Length - 1, skipping column 0. A head with one
                // entry gives an empty range, so All returns true. An empty head makes the count
                // -1, and Enumerable.Range throws ArgumentOutOfRangeException.
                return System.Linq.Enumerable.All(System.Linq.Enumerable.Range(1, headCheck.Data2.Item3.Head.Length - 1), headCheck.HasDataRow);
            }

            internal bool HasTagKindX((string, string, DocTable) p)
            {
                Commands.RowDistinctCheck distinctCheck = new Commands.RowDistinctCheck();
                distinctCheck.Data3 = p;
                // Passes when the head lacks the entry. Otherwise, the rows kept by
                // IsOutsideSection are read through ReadHeadValue, and they must hold more than
                // one distinct value. One distinct value, or no rows, fails.
                return !System.Linq.Enumerable.Contains(distinctCheck.Data3.Item3.Head, StringTable.GetString2510()) || System.Linq.Enumerable.Count(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(distinctCheck.Data3.Item3.Rows, distinctCheck.IsOutsideSection), distinctCheck.ReadHeadValue))) > 1;
            }

            internal bool GetTupleWeight((string, string, DocTable) p)
            {
                // Compares TitleHeight with the CorridorGapM member of Commands within 1e-9, so
                // the two must be equal apart from rounding.
                return Math.Abs(p.Item3.TitleHeight - CorridorGapM) < 1E-09;
            }

            internal string FormatPoleTuple((string, string, DocTable) p)
            {
                // Sums the column widths and formats the total through App.Num with a format
                // string taken from the table.
                return App.Num(System.Linq.Enumerable.Sum(p.Item3.Widths), StringTable.GetString1718());
            }

            internal string KlLineName3(KlLineRecord line)
            {
                return line.Name;
            }

            internal bool RemarkHasMarker(Remark remark)
            {
                // Looks for a substring in the remark text. RemarkContainsDng and
                // InfoRemarkContainsDnh follow the same pattern with other table strings.
                return remark.Text.Contains(StringTable.CachedString17615());
            }

            internal bool StartsWithNoteTag(string text)
            {
                return text.StartsWith(StringTable.CachedString17616(), StringComparison.Ordinal);
            }

            internal bool StartsWithAdcTag(string text)
            {
                // StartsWithAdcMarker and StartsWithAdcCode test this same table string. Likewise,
                // StartsWithNoteTag and StartsWithNoteTagAlt share one prefix.
                return text.StartsWith(StringTable.GetString3021(), StringComparison.Ordinal);
            }

            internal bool StartsWithOqTag(string text)
            {
                return text.StartsWith(StringTable.GetString9600(), StringComparison.Ordinal);
            }

            internal bool StartsWithOuTag(string text)
            {
                return text.StartsWith(StringTable.GetString9608(), StringComparison.Ordinal);
            }

            internal bool ContainsDnuTag(string text)
            {
                return text.Contains(StringTable.CachedString17617());
            }

            internal bool StartsWithAdcMarker(string text)
            {
                return text.StartsWith(StringTable.GetString3021(), StringComparison.Ordinal);
            }

            internal bool IsTransformer250Kva(Ixdavel.Core.Reference.TransformerInfo transformer)
            {
                // Exact double equality, so a rating stored as 249.9999 does not match.
                // IsTransformer250KvaStrict and IsTransformerRated250 apply the identical test.
                return transformer.SnKva == 250.0;
            }

            internal bool ContainsDnvTag(string text)
            {
                return text.Contains(StringTable.CachedString17618());
            }

            internal bool ContainsDnvMarker(string text)
            {
                return text.Contains(StringTable.CachedString17619());
            }

            internal bool StartsWithBeqTag(string text)
            {
                return text.StartsWith(StringTable.GetString8560(), StringComparison.Ordinal);
            }

            internal bool StartsWithNoteTagAlt(string text)
            {
                return text.StartsWith(StringTable.CachedString17616(), StringComparison.Ordinal);
            }

            internal bool StartsWithAdcCode(string text)
            {
                return text.StartsWith(StringTable.GetString3021(), StringComparison.Ordinal);
            }

            internal bool IsLiveWpEntity(ObjectId id)
            {
                // Checks IsErased first, then compares the DXF class name through
                // ObjectId.ObjectClass, so the object is never opened. IsActiveWpEntity and
                // IsActiveWpEntityCopy use the same test. HasWpDxfName drops the erased check, so
                // it also accepts erased ids.
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString2319();
            }

            internal bool ContainsDnwTag(string text)
            {
                return text.Contains(StringTable.CachedString17620());
            }

            internal string MTextAfterMarker(MText mtext)
            {
                // When the marker is absent, the contents are returned unchanged, so the IndexOf
                // below always finds a position.
                if (!mtext.Contents.Contains(StringTable.GetString313()))
                {
                    return mtext.Contents;
                }

                // Skips three characters from the position where the marker first starts and
                // returns the rest of the raw Contents string, formatting codes included. If fewer
                // than three characters remain after that position, Substring throws.
                return mtext.Contents.Substring(mtext.Contents.IndexOf(StringTable.GetString313(), StringComparison.Ordinal) + 3);
            }

            internal string LeaderTextOrDefault(MLeader leader)
            {
                // Falls back to the table string both when the leader has no MText and when that
                // MText's Text is null.
                return leader.MText?.Text ?? StringTable.GetString30();
            }

            internal bool StartsWithBplAndContains(string text)
            {
                return text.StartsWith(StringTable.GetString9694(), StringComparison.Ordinal) && text.Contains(StringTable.CachedString17621());
            }

            internal bool PlaceIsZero(Ixdavel.Core.Calc.SegmentResult segment)
            {
                // PlaceIsNonZero below is its exact complement, so the two split any segment list
                // into two parts with no overlap.
                return segment.Place == 0;
            }

            internal bool PlaceIsNonZero(Ixdavel.Core.Calc.SegmentResult segment)
            {
                return segment.Place != 0;
            }

            internal bool HasDayAndEveningPower(global::AcadTools.RateTablePicker.RateRow row)
            {
                // Three conditions must all hold: the row's Table matches, DayKw has a value above
                // zero, and EveningKw has a value above zero. A null value in either power field
                // gives false.
                if (row.Table == StringTable.CachedString17622())
                {
                    double? dayKw = row.DayKw;
                    if (dayKw.HasValue && dayKw.GetValueOrDefault() > 0.0)
                    {
                        // The local variable is reused to hold EveningKw once DayKw has passed.
                        dayKw = row.EveningKw;
                        if (dayKw.HasValue)
                        {
                            return dayKw.GetValueOrDefault() > 0.0;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            internal Ixdavel.Core.Loads.Consumer ToConsumer(global::AcadTools.RateTablePicker.RateRow row)
            {
                Ixdavel.Core.Loads.Consumer consumer = new Ixdavel.Core.Loads.Consumer();
                // EveningKw becomes the main PowerKw, and DayKw is kept separately as PowerDayKw.
                // Either can be null here, since this method checks neither. HasDayAndEveningPower
                // is the test that requires both values to be positive.
                consumer.Kind = Ixdavel.Core.Loads.ConsumerKind.LegacyEvening;
                consumer.Name = row.Title;
                consumer.PowerKw = row.EveningKw;
                consumer.PowerDayKw = row.DayKw;
                // CosPhi 0.8 and three phases are fixed for every converted row, whatever the
                // source row holds.
                consumer.CosPhi = 0.8;
                consumer.Phases = 3;
                consumer.Source = row.Source;
                return consumer;
            }

            internal void BuildPoleSpanDrawing()
            {
                // projectSettings supplies ToUnits for every offset. A second copy, loaded below,
                // carries the Section change into line creation.
                Database database = Commands.Doc.Database;
                ProjectSettings projectSettings = ProjectSettings.Load(database);
                double hStart = Commands.UpdTh;
                // The global Override is set before any geometry is built and is cleared in
                // finally, so even an early return or an exception leaves it null.
                global::AcadTools.DrawingMath.Override = hStart;
                try
                {
                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        // Uses only the first record that FeedChecks.All returns. With none, the
                        // method reports a message and leaves. The transaction is disposed without
                        // Commit, so nothing is written.
                        TpRecord tpRecord = System.Linq.Enumerable.FirstOrDefault(FeedChecks.All(database, transaction));
                        if (tpRecord == null)
                        {
                            App.Message(StringTable.CachedString17623());
                            return;
                        }

                        Point3d position = tpRecord.Position;
                        ProjectSettings settings = ProjectSettings.Load(database);
                        // Only this separately loaded copy gets Section 95. projectSettings keeps
                        // its loaded value.
                        settings.Section = 95;
                        // Builds four vertices from the record's position, each offset turned by
                        // hStart. The offsets are (4, 0), (60, 0), (60, -70) and (130, -95),
                        // passed through ToUnits.
                        Point3d[] points = new Point3d[4]
                        {
                            position + global::AcadTools.DrawingMath.RotateOffset(projectSettings.ToUnits(4.0), 0.0, hStart),
                            position + global::AcadTools.DrawingMath.RotateOffset(projectSettings.ToUnits(60.0), 0.0, hStart),
                            position + global::AcadTools.DrawingMath.RotateOffset(projectSettings.ToUnits(60.0), 0.0 - projectSettings.ToUnits(70.0), hStart),
                            position + global::AcadTools.DrawingMath.RotateOffset(projectSettings.ToUnits(130.0), 0.0 - projectSettings.ToUnits(95.0), hStart)
                        };
                        // The line must exist before poles can be placed on it and spans measured
                        // along it, so these three calls must stay in this order inside one
                        // transaction.
                        ObjectId lineId = FeedChecks.CreateLine(database, transaction, tpRecord, points, settings, out var _);
                        Drawing.PlacePoles(database, transaction, lineId, settings, true, 1, out _, out _);
                        Drawing.DrawSpanDimensions(database, transaction, lineId, settings, projectSettings.ToUnits(3.0));
                        // Commit comes before SyncAll because topology sync runs outside this
                        // transaction and must see the new entities.
                        transaction.Commit();
                    }

                    // App.Message is passed as both callbacks, so both kinds of output from the
                    // sync reach the user.
                    Topology.SyncAll(database, projectSettings, null, App.Message, App.Message);
                    App.Message(StringTable.CachedString17624());
                }
                finally
                {
                    global::AcadTools.DrawingMath.Override = null;
                }
            }

            internal bool HasNonEmptyText(AttributeReference attribute)
            {
                // Tests length rather than whitespace, so a single space counts as text. A null
                // TextString throws.
                return attribute.TextString.Length > 0;
            }

            internal bool IsLatitudeRange(double latitude)
            {
                // The lower bound is exclusive and the upper bound inclusive, each widened by
                // 1e-6. So -90 and 90.000001 pass, while -90.000001 fails. NaN fails both
                // comparisons and returns false.
                if (latitude > -90.000001)
                {
                    return latitude <= 90.000001;
                }

                return false;
            }

            internal string FormatCoordinate(double value)
            {
                // double.ToString(string) formats with the current culture, so the decimal
                // separator can vary between machines.
                return value.ToString(StringTable.GetString514());
            }

            internal double SecondItemValue((PoleRecord, double) x)
            {
                return x.Item2;
            }

            internal bool IsSpecialPoleKey(PoleInstallation installation)
            {
                // Matches when the key equals any one of four table strings. The first three are
                // checked as "not equal" to reach the fourth test.
                string key = installation.Key;
                if (key != StringTable.GetString3637() && key != StringTable.CachedString17625() && key != StringTable.GetString9797())
                {
                    return key == StringTable.CachedString17626();
                }

                return true;
            }

            internal string PoleKeyOf(PoleInstallation installation)
            {
                return installation.Key;
            }

            internal void IsFlagSet(Dictionary<string, string> data)
            {
                // Sets the entry through the indexer, so an existing value under that key is
                // overwritten instead of throwing. IsSecondMarker does the same with a different
                // key.
                data[StringTable.GetString11894()] = StringTable.GetString13();
            }

            internal bool IsLiveFnEntity(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal bool HasKeyBqk(PoleInstallation installation)
            {
                return installation.Key == StringTable.GetString9797();
            }

            internal bool HasWpDxfName(ObjectId id)
            {
                // Unlike IsLiveWpEntity, there is no IsErased check, so erased ids with this class
                // name also match.
                return id.ObjectClass.DxfName == StringTable.GetString2319();
            }

            internal IEnumerable<Ixdavel.Core.Reference.InstallationInfo> PoleAssemblies(Ixdavel.Core.Spec.PoleEntry entry)
            {
                return entry.Assemblies;
            }

            internal bool TitleStartsWithCpx(Ixdavel.Core.Reference.InstallationInfo installation)
            {
                // Ordinal prefix test on the title. A null Title throws.
                return installation.Title.StartsWith(StringTable.GetString12423(), StringComparison.Ordinal);
            }

            internal IEnumerable<(string, int)> PoleInstallations(Ixdavel.Core.Spec.PoleEntry entry)
            {
                return entry.Installations;
            }

            internal bool FirstItemIsBql((string, int) i)
            {
                // Matches installations by the text in Item1 only. The count in Item2 is ignored.
                return i.Item1 == StringTable.GetString9809();
            }

            internal bool SecondFieldStartsDnz(string[] fields)
            {
                // Reads fields[1], so an array with fewer than two entries throws
                // IndexOutOfRangeException. SecondFieldStartsDna and SecondFieldEquals have the
                // same requirement.
                return fields[1].StartsWith(StringTable.CachedString17627(), StringComparison.Ordinal);
            }

            internal bool NoteIsBqr(PoleInstallation installation)
            {
                return installation.Note == StringTable.GetString9810();
            }

            internal bool SecondFieldStartsDna(string[] fields)
            {
                return fields[1].StartsWith(StringTable.CachedString17628(), StringComparison.Ordinal);
            }

            internal bool KeyIsBqw(PoleInstallation installation)
            {
                return installation.Key == StringTable.GetString9820();
            }

            internal bool SecondFieldEquals(string[] fields)
            {
                return fields[1] == StringTable.GetString14542();
            }

            internal bool AnyFieldMatchesCodeKeyword(string[] fields)
            {
                // True as soon as any field contains one of the three strings tested in
                // ContainsAnyCode2. An empty array gives false.
                return System.Linq.Enumerable.Any(fields, CodeKeywordPredicate ?? (CodeKeywordPredicate = ContainsAnyCode2));
            }

            internal bool ContainsAnyCode2(string text)
            {
                // The three substrings are tried in order and the first hit returns true. The last
                // test is reached only when the first two are absent.
                if (!text.Contains(StringTable.CachedString17629()) && !text.Contains(StringTable.CachedString17630()))
                {
                    return text.Contains(StringTable.GetString13976());
                }

                return true;
            }

            internal bool ContainsDnb(string text)
            {
                return text.Contains(StringTable.CachedString17631());
            }

            internal bool IsActiveWpEntity(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString2319();
            }

            internal bool IsActiveWpEntityCopy(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString2319();
            }

            internal bool HasFnDxfName(ObjectId id)
            {
                return id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal bool IsVisibleNonEmptyText(AttributeReference attribute)
            {
                // Invisible attributes are rejected before their text is read. Visible ones must
                // have a non-empty TextString.
                if (!attribute.Invisible)
                {
                    return attribute.TextString.Length > 0;
                }

                return false;
            }

            internal double TextPositionY(AttributeReference attribute)
            {
                return attribute.Position.Y;
            }

            internal string TextValue(AttributeReference attribute)
            {
                return attribute.TextString;
            }

            internal bool IsTransformer160Kva(Ixdavel.Core.Reference.TransformerInfo transformer)
            {
                return transformer.SnKva == 160.0;
            }

            internal bool IsTransformer250KvaStrict(Ixdavel.Core.Reference.TransformerInfo transformer)
            {
                return transformer.SnKva == 250.0;
            }

            internal bool BusSectionIsTwo(Ixdavel.Core.Calc.SubstationResult substation)
            {
                // BusSectionIsOne is the counterpart for section 1. A substation with any other
                // section number matches neither.
                return substation.BusSection == 2;
            }

            internal bool BusSectionIsOne(Ixdavel.Core.Calc.SubstationResult substation)
            {
                return substation.BusSection == 1;
            }

            internal bool IsTransformerRated250(Ixdavel.Core.Reference.TransformerInfo transformer)
            {
                return transformer.SnKva == 250.0;
            }

            internal bool ContainsDnC(string text)
            {
                return text.Contains(StringTable.CachedString17632());
            }

            internal bool ContainsDncMarker(string text)
            {
                return text.Contains(StringTable.CachedString17633());
            }

            internal bool StartsWithDbbTag(string text)
            {
                return text.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            internal bool FirstFieldIsDnD(string[] fields)
            {
                // Exact ordinal equality on the first field, so surrounding spaces prevent a
                // match. Every FirstField… method reads fields[0] and throws on an empty array.
                return fields[0] == StringTable.CachedString17634();
            }

            internal bool FirstFieldIsDnd(string[] fields)
            {
                return fields[0] == StringTable.CachedString17635();
            }

            internal bool StartsWithDbbPrefix(string text)
            {
                return text.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            internal bool FirstFieldContainsDnE(string[] fields)
            {
                return fields[0].Contains(StringTable.CachedString17636());
            }

            internal bool FirstFieldStartsWithXx(string[] fields)
            {
                // FirstFieldStartsWithXxAlt tests this same prefix.
                return fields[0].StartsWith(StringTable.GetString2438(), StringComparison.Ordinal);
            }

            internal bool FirstFieldIsDne(string[] fields)
            {
                return fields[0] == StringTable.CachedString17637();
            }

            internal bool FirstFieldStartsWithDnF(string[] fields)
            {
                return fields[0].StartsWith(StringTable.CachedString17638(), StringComparison.Ordinal);
            }

            internal bool FirstFieldStartsWithXxAlt(string[] fields)
            {
                return fields[0].StartsWith(StringTable.GetString2438(), StringComparison.Ordinal);
            }

            internal bool FirstFieldContainsBhb(string[] fields)
            {
                return fields[0].Contains(StringTable.GetString8895());
            }

            internal bool FirstFieldStartsWithAdq(string[] fields)
            {
                return fields[0].StartsWith(StringTable.GetString3049(), StringComparison.Ordinal);
            }

            internal bool FirstFieldStartsWithDnFAlt(string[] fields)
            {
                return fields[0].StartsWith(StringTable.CachedString17639(), StringComparison.Ordinal);
            }

            internal bool FirstFieldStartsWithAsx(string[] fields)
            {
                return fields[0].StartsWith(StringTable.GetString4623(), StringComparison.Ordinal);
            }

            internal bool FirstFieldStartsWithDnG(string[] fields)
            {
                return fields[0].StartsWith(StringTable.CachedString17640(), StringComparison.Ordinal);
            }

            internal bool IsCalcInputWithFourNodes(Ixdavel.Core.Calc.CalcInput input)
            {
                // Needs all three conditions: a Kind other than the table string, a LineName
                // containing the separator string also used in MatchesPrefixAndInfix, and at least
                // four nodes.
                if (input.Kind != StringTable.GetString2491() && input.LineName.Contains(StringTable.GetString1707()))
                {
                    return input.Nodes.Count >= 4;
                }

                return false;
            }

            internal bool IsLampPole(PoleRecord pole)
            {
                return pole.Lamp;
            }

            internal bool RemarkContainsDng(Remark remark)
            {
                return remark.Text.Contains(StringTable.CachedString17641());
            }

            internal bool AnyOfFirstTwoStartsWithAsx(string[] fields)
            {
                // Take(2) limits the test to the first two fields and tolerates shorter arrays. An
                // empty array gives false.
                return System.Linq.Enumerable.Any(System.Linq.Enumerable.Take(fields, 2), AsxPrefixPredicate ?? (AsxPrefixPredicate = StartsWithAsx));
            }

            internal bool StartsWithAsx(string text)
            {
                return text.StartsWith(StringTable.GetString4623(), StringComparison.Ordinal);
            }

            internal bool YnBlockHasRemarkNote(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                // Notes are searched only for blocks whose heading matches. Other blocks return
                // false without building the cached delegate.
                if (block.Heading == StringTable.GetString2522())
                {
                    return System.Linq.Enumerable.Any(block.Notes, RemarkNotePredicate ?? (RemarkNotePredicate = ContainsDngMarker));
                }

                return false;
            }

            internal bool ContainsDngMarker(string text)
            {
                return text.Contains(StringTable.CachedString17641());
            }

            internal bool YtBlockHasRowStartingXg(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                // Applies the same two-step pattern to a different heading, testing the first
                // field of each row.
                if (block.Heading == StringTable.GetString2534())
                {
                    return System.Linq.Enumerable.Any(block.Rows, RowStartsWithXgPredicate ?? (RowStartsWithXgPredicate = FirstFieldStartsWithXg));
                }

                return false;
            }

            internal bool FirstFieldStartsWithXg(string[] fields)
            {
                // The prefix is the same table string that MakeSpareConsumer uses as the consumer
                // name.
                return fields[0].StartsWith(StringTable.GetString2457(), StringComparison.Ordinal);
            }

            internal bool CheckFailedWithDnh(Ixdavel.Core.Calc.CheckLine check)
            {
                // A check must both have failed and carry a name with the given prefix.
                // CheckPendingDnj instead requires a status of Ok.
                if (check.Status == Ixdavel.Core.Calc.CheckStatus.Fail)
                {
                    return check.Name.StartsWith(StringTable.CachedString17642(), StringComparison.Ordinal);
                }

                return false;
            }

            internal bool InfoRemarkContainsDnh(Remark remark)
            {
                // Only info remarks are searched. Other remarks return false whatever their text.
                if (remark.Info)
                {
                    return remark.Text.Contains(StringTable.CachedString17643());
                }

                return false;
            }

            internal ObjectId ReturnObjectId(ObjectId id)
            {
                return id;
            }

            internal void IsSecondMarker(Dictionary<string, string> data)
            {
                data[StringTable.GetString1598()] = StringTable.GetString13();
            }

            internal IEnumerable<Ixdavel.Core.Calc.CalcNode> CalcInputNodes(Ixdavel.Core.Calc.CalcInput input)
            {
                return input.Nodes;
            }

            internal bool NodeHasWireLessConsumer(Ixdavel.Core.Calc.CalcNode node)
            {
                // True when any consumer at the node is an OutdoorLight without OwnWire. A node
                // without consumers gives false.
                return System.Linq.Enumerable.Any(node.Consumers, ConsumerNeedsWirePredicate ?? (ConsumerNeedsWirePredicate = IsSpareConsumer));
            }

            internal bool IsSpareConsumer(Ixdavel.Core.Loads.Consumer consumer)
            {
                if (consumer.Kind == Ixdavel.Core.Loads.ConsumerKind.OutdoorLight)
                {
                    return !consumer.OwnWire;
                }

                return false;
            }

            internal string NodeLabel(Ixdavel.Core.Calc.CalcNode node)
            {
                // Builds the label from three parts. The name comes first, then a suffix if
                // ServiceBranch is set, then a separator and the Tag if Tag is non-empty. For
                // example, name "N1", no branch and tag "A" give "N1", the separator, then "A". A
                // null Tag throws.
                return node.Name + (node.ServiceBranch ? StringTable.CachedString17644() : StringTable.GetString30()) + ((node.Tag.Length > 0) ? (StringTable.GetString53() + node.Tag) : StringTable.GetString30());
            }

            internal IEnumerable<Ixdavel.Core.Calc.CalcNode> CalcInputNodeList(Ixdavel.Core.Calc.CalcInput input)
            {
                return input.Nodes;
            }

            internal int CountSpareConsumers(Ixdavel.Core.Calc.CalcNode node)
            {
                // Counts the same consumers that NodeHasWireLessConsumer looks for, through its
                // own cached delegate.
                return System.Linq.Enumerable.Count(node.Consumers, SpareConsumerCountPredicate ?? (SpareConsumerCountPredicate = IsUnwiredSpare));
            }

            internal bool IsUnwiredSpare(Ixdavel.Core.Loads.Consumer consumer)
            {
                if (consumer.Kind == Ixdavel.Core.Loads.ConsumerKind.OutdoorLight)
                {
                    return !consumer.OwnWire;
                }

                return false;
            }

            internal bool IsLampPoleCheck(PoleRecord pole)
            {
                return pole.Lamp;
            }

            internal Ixdavel.Core.Loads.Consumer MakeSpareConsumer(int index)
            {
                // The index argument is not read. Every call gives an identical consumer: one
                // OutdoorLight of 0.05 kW at CosPhi 0.95. OwnWire is left at whatever Consumer
                // sets by default.
                Ixdavel.Core.Loads.Consumer consumer = new Ixdavel.Core.Loads.Consumer();
                consumer.Kind = Ixdavel.Core.Loads.ConsumerKind.OutdoorLight;
                consumer.Name = StringTable.GetString2457();
                consumer.PowerKw = 0.05;
                consumer.CosPhi = 0.95;
                consumer.Count = 1;
                return consumer;
            }

            internal double DeltaUPercent2(Ixdavel.Core.Calc.SegmentResult segment)
            {
                // DeltaUPercentCopy returns the same value. Both read the voltage drop measured
                // from the source.
                return segment.DeltaUFromSourcePercent;
            }

            internal double DeltaUPercentCopy(Ixdavel.Core.Calc.SegmentResult segment)
            {
                return segment.DeltaUFromSourcePercent;
            }

            internal bool YnBlockHasNoteStartingDni(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                if (block.Heading == StringTable.GetString2522())
                {
                    return System.Linq.Enumerable.Any(block.Notes, DniNotePredicate ?? (DniNotePredicate = NoteStartsWithDniAndContains));
                }

                return false;
            }

            internal bool NoteStartsWithDniAndContains(string text)
            {
                // A note must start with one table string and also contain another.
                if (text.StartsWith(StringTable.CachedString17645(), StringComparison.Ordinal))
                {
                    return text.Contains(StringTable.CachedString17646());
                }

                return false;
            }

            internal bool CheckPendingDnj(Ixdavel.Core.Calc.CheckLine check)
            {
                if (check.Name.StartsWith(StringTable.CachedString17647(), StringComparison.Ordinal))
                {
                    return check.Status == Ixdavel.Core.Calc.CheckStatus.Ok;
                }

                return false;
            }

            internal bool IsYnBlock(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                return block.Heading == StringTable.GetString2522();
            }

            internal IEnumerable<string> BlockNotes(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                return block.Notes;
            }

            internal bool ContainsDnK(string text)
            {
                return text.Contains(StringTable.CachedString17648());
            }

            internal bool IsLampPoleFlag(PoleRecord pole)
            {
                return pole.Lamp;
            }

            internal bool IsBqwInstallation(PoleRecord pole)
            {
                // Compares the key that Lighting.InstallationKey derives for the pole.
                // IsBroInstallation tests a second key the same way.
                return Lighting.InstallationKey(pole) == StringTable.GetString9820();
            }

            internal bool IsBroInstallation(PoleRecord pole)
            {
                return Lighting.InstallationKey(pole) == StringTable.GetString9909();
            }

            internal string LampTiltText(Ixdavel.Core.Lighting.LampPlace lamp)
            {
                // Formats the tilt through App.Num and then appends a fixed suffix.
                return App.Num(lamp.TiltDeg, StringTable.GetString512()) + StringTable.GetString3504();
            }

            internal string ReturnString(string text)
            {
                return text;
            }

            internal ObjectId VruPoleId3(VruRecord vru)
            {
                return vru.PoleId;
            }

            internal bool IsGroundedWithReason(PoleRecord pole)
            {
                // Only grounded poles are checked, and GroundReason must contain the table string.
                // An ungrounded pole returns false even if a reason is recorded.
                if (pole.Grounded)
                {
                    return pole.GroundReason.Contains(StringTable.CachedString17649());
                }

                return false;
            }

            internal string GroundedLabel(PoleRecord pole)
            {
                // Joins the number and the ground reason with two table strings. The reason is
                // placed inside without a null check.
                return pole.Number + StringTable.Text710() + pole.GroundReason + StringTable.GetString371();
            }

            internal int CountKindThreeConsumers(Ixdavel.Core.Calc.CalcNode node)
            {
                return System.Linq.Enumerable.Count(node.Consumers, KindThreeConsumerPredicate ?? (KindThreeConsumerPredicate = IsKindThree3));
            }

            internal bool IsKindThree3(Ixdavel.Core.Loads.Consumer consumer)
            {
                // Unlike IsSpareConsumer, this counts every OutdoorLight consumer, whether or not
                // it has its own wire.
                return consumer.Kind == Ixdavel.Core.Loads.ConsumerKind.OutdoorLight;
            }

            internal bool IsYnBlockAlias(Ixdavel.Acad.Ui.Dialogs.ReportBlock block)
            {
                return block.Heading == StringTable.GetString2522();
            }

            internal bool StartsWithYpTag(string text)
            {
                return text.StartsWith(StringTable.GetString2526(), StringComparison.Ordinal);
            }

            internal bool HasRouteAndRnMark(PoleRecord pole)
            {
                if (!pole.RouteId.IsNull)
                {
                    // Poles with a null RouteId are rejected first. For the rest, Mark must start
                    // with the table prefix. HasRouteAndRn is identical.
                    return pole.Mark.StartsWith(StringTable.GetString1847(), StringComparison.Ordinal);
                }

                return false;
            }

            internal bool IsFnEntityAlt(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal bool IsFnEntityCopy(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal bool HasRouteAndRn(PoleRecord pole)
            {
                if (!pole.RouteId.IsNull)
                {
                    return pole.Mark.StartsWith(StringTable.GetString1847(), StringComparison.Ordinal);
                }

                return false;
            }

            internal bool IsFnEntityB(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal double TextPositionYAlt(AttributeReference attribute)
            {
                return attribute.Position.Y;
            }

            internal double TextPositionYB(AttributeReference attribute)
            {
                return attribute.Position.Y;
            }

            internal string TextStringAlt(AttributeReference attribute)
            {
                return attribute.TextString;
            }

            internal bool IsFnEntityC(ObjectId id)
            {
                return !id.IsErased && id.ObjectClass.DxfName == StringTable.GetString599();
            }

            internal bool TextStartsCffContainsDnl(Remark remark)
            {
                // Requires both a prefix and a substring in the remark text.
                if (remark.Text.StartsWith(StringTable.GetString14050(), StringComparison.Ordinal))
                {
                    return remark.Text.Contains(StringTable.CachedString17650());
                }

                return false;
            }

            internal ObjectId VruPoleIdAlt(VruRecord vru)
            {
                return vru.PoleId;
            }

            internal IEnumerable<Ixdavel.Core.Calc.CalcNode> CalcInputNodesB(Ixdavel.Core.Calc.CalcInput input)
            {
                return input.Nodes;
            }

            internal string NodeId2(Ixdavel.Core.Calc.CalcNode node)
            {
                return node.Id;
            }

            internal ObjectId VruPoleIdB(VruRecord vru)
            {
                return vru.PoleId;
            }

            internal bool TagIsCzh(AttributeReference attribute)
            {
                // Compares the attribute tag exactly. AutoCAD tags are case-sensitive under ==.
                return attribute.Tag == StringTable.GetString13430();
            }

            internal bool AddDefaultConsumer(PoleRecord pole)
            {
                // Starts from a single-phase House consumer with Count 1 and lets
                // App.Tables.HouseDefaults fill in the rest. InstalledKw is then set to 10
                // whatever those defaults gave.
                Ixdavel.Core.Loads.Consumer consumer = App.Tables.HouseDefaults(new Ixdavel.Core.Loads.Consumer
                {
                    Kind = Ixdavel.Core.Loads.ConsumerKind.House,
                    Count = 1,
                    Phases = 1,
                    Name = StringTable.GetString10012()
                });
                consumer.InstalledKw = 10;
                // The method changes the pole's consumer list and always returns true. Used as a
                // predicate, it keeps every pole and adds one consumer to each.
                pole.Consumers.Add(consumer);
                return true;
            }

            internal bool AlwaysFalsePoleA(PoleRecord pole)
            {
                // Ignores the pole and always returns false, as does AlwaysFalsePoleB. Used as a
                // filter, either one yields no poles.
                return false;
            }

            internal bool AlwaysFalsePoleB(PoleRecord pole)
            {
                return false;
            }

            internal IEnumerable<Ixdavel.Core.Calc.CheckLine> CheckLines(Ixdavel.Core.Calc.CalcResult result)
            {
                return result.Checks;
            }

            internal bool NameStartsYj(Ixdavel.Core.Calc.CheckLine check)
            {
                return check.Name.StartsWith(StringTable.GetString2515(), StringComparison.Ordinal);
            }

            internal bool CheckHasBadMarker(Ixdavel.Core.Calc.CheckLine check)
            {
                // True when the name contains any of three strings, or the value contains any of
                // three others. The last value test runs only when all five earlier tests failed.
                if (!check.Name.Contains(StringTable.CachedString17651()) && !check.Name.Contains(StringTable.CachedString17652()) && !check.Name.Contains(StringTable.GetString11465()) && !check.Value.Contains(StringTable.GetString9588()) && !check.Value.Contains(StringTable.CachedString17653()))
                {
                    return check.Value.Contains(StringTable.CachedString17654());
                }

                return true;
            }

            internal string CheckNameAndValue(Ixdavel.Core.Calc.CheckLine check)
            {
                // Joins name and value with a table separator, for example for listing the matched
                // checks.
                return check.Name + StringTable.GetString1377() + check.Value;
            }

            internal System.Text.RegularExpressions.Match MatchCheckValue(Ixdavel.Core.Calc.CheckLine check)
            {
                // The pattern comes from the table. SumsBalanced expects it to define at least
                // three capture groups holding numbers.
                return System.Text.RegularExpressions.Regex.Match(check.Value, StringTable.CachedString17655());
            }

            internal bool MatchSucceeded(System.Text.RegularExpressions.Match match)
            {
                return match.Success;
            }

            internal bool SumsBalanced(System.Text.RegularExpressions.Match match)
            {
                // Passes when group 2 plus group 3 equals group 1 within 0.011. For example, 4.99
                // + 5.00 against 10.00 is off by 0.01 and passes. Against 10.02 it is off by 0.03
                // and fails.
                return Math.Abs(Commands.ParseInvariant(match.Groups[2].Value) + Commands.ParseInvariant(match.Groups[3].Value) - Commands.ParseInvariant(match.Groups[1].Value)) <= 0.011000000000000001;
            }

            internal IEnumerable<Ixdavel.Core.Calc.CheckLine> CheckLinesAlt(Ixdavel.Core.Calc.CalcResult result)
            {
                return result.Checks;
            }

            internal bool NameIsDnO(Ixdavel.Core.Calc.CheckLine check)
            {
                return check.Name == StringTable.CachedString17656();
            }

            internal IEnumerable<(Ixdavel.Core.Calc.SegmentResult, string)> AsEnumerable(List<(Ixdavel.Core.Calc.SegmentResult, string)> l)
            {
                // Returns the same list typed as IEnumerable, so LINQ calls on it use Enumerable
                // methods rather than List members.
                return l;
            }

            internal bool AnySubstationLineMatch(Ixdavel.Core.Calc.SubstationResult substation)
            {
                // Nested Any: a substation matches when any line has any house group with AtPoles
                // set. Substations, lines or loads without groups give false.
                return System.Linq.Enumerable.Any(substation.Lines, SubstationHouseGroupPredicate ?? (SubstationHouseGroupPredicate = AnyHouseGroupMatch));
            }

            internal bool AnyHouseGroupMatch(Ixdavel.Core.Calc.SubstationLine line)
            {
                return System.Linq.Enumerable.Any(line.Load.HouseGroups, HouseGroupAtPolesPredicate ?? (HouseGroupAtPolesPredicate = HasAtPoles));
            }

            internal bool HasAtPoles(Ixdavel.Core.Calc.HouseGroupInfo group)
            {
                return group.AtPoles;
            }
        }
    }
}
