/*
 * Helpers for the cable-line commands, all members of the partial Commands class. CommandContext3
 * looks up lines by name, writes labelled house fields and edits line records, each inside its own
 * transaction, and appends a line to a shared log for every change. StepRunner runs numbered
 * scripted steps that set house values, edit lines, rebuild the plan and write a line's slot back
 * into a house note, with a state report after each step it runs. The many small sealed classes
 * hold captured values (a name, a transaction, a record) and expose predicates or projections that
 * are passed to LINQ calls. SplitContext holds the state for arranging a group of lines beside a
 * lead polyline, and BuildChains chooses which line of each reserve pair goes to the outer level.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class CommandContext3
        {
            /// <summary>
            /// Reads the end id of the first line whose name equals lineName. First throws
            /// InvalidOperationException when no line matches, so the caller must pass an existing
            /// name. The transaction is committed only after the id has been read.
            /// </summary>
            internal ObjectId FindLineEndId(string lineName)
            {
                LineNameMatcher2 matcher = new LineNameMatcher2 { line = lineName };
                using (Transaction tr = Database.TransactionManager.StartTransaction())
                {
                    ObjectId endId = CableLayout.AllLines(Database, tr).First(matcher.NameEquals).EndId;
                    tr.Commit();
                    return endId;
                }
            }

            /// <summary>
            /// Finds the house row whose label entry equals label and throws
            /// InvalidOperationException, naming the label, when there is none. The row's setter
            /// entry is cast to a delegate taking the id and value and returning a note, and is
            /// then invoked, so a row holding any other value type fails with InvalidCastException.
            /// </summary>
            internal void SetHouseValue(ObjectId houseId, string label, object value)
            {
                RowLabelMatcher2 matcher = new RowLabelMatcher2 { label = label };
                string note = ((Func<ObjectId, object, string>)(Props.DescribeHouse(houseId).FirstOrDefault(matcher.LabelEquals)
                    ?? throw new InvalidOperationException(StringTable.CachedString17847() + matcher.label + StringTable.HouseFieldNotFoundTail()))[StringTable.HouseSetterKey()])(houseId, value);
                // The log shows the null-value text in place of a null value, and adds the note in
                // parentheses only when the setter returned a non-empty note.
                log.AppendLine(StringTable.CachedString17848() + matcher.label + StringTable.ValueArrow() + (value ?? StringTable.NullValueText())
                    + (string.IsNullOrEmpty(note) ? StringTable.GetString30() : StringTable.CachedString17849() + note + StringTable.ClosingParen()));
            }

            /// <summary>
            /// Loads the named line, lets the caller mutate it through edit, and writes it back
            /// before committing, so the edit only persists through WriteLine. If no line matches,
            /// First throws before edit runs and the transaction is disposed without a commit.
            /// </summary>
            internal void EditLine(string lineName, Action<KlLineRecord> edit, string note)
            {
                NamedLineMatcher matcher = new NamedLineMatcher { name = lineName };
                using Transaction tr = Database.TransactionManager.StartTransaction();
                KlLineRecord line = CableLayout.AllLines(Database, tr).First(matcher.NameMatches);
                edit(line);
                CableLayout.WriteLine(tr, line);
                tr.Commit();
                log.AppendLine(StringTable.CachedString17850() + matcher.name + StringTable.LineEditSeparator() + note);
            }
        }

        /// <summary>
        /// Fields are assigned by the creator before any method is called. Context must be set,
        /// because every method reads its log or database.
        /// </summary>
        private sealed class StepRunner
        {
            public ProjectSettings Settings;
            public TpRecord Transformer;
            public ObjectId RowId;
            public ObjectId SecondaryId;
            public ObjectId PrimaryId;
            public ObjectId ResultId;
            public CommandContext3 Context;

            public StepRunner()
            {
            }

            /// <summary>
            /// Runs one numbered step only when step is at most Context.last; for example, with
            /// last = 3, step 4 returns at once with no header, no action and no report. A step
            /// that throws gets no state report.
            /// </summary>
            internal void LogStep(int step, string title, Action action)
            {
                if (step > Context.last)
                {
                    return;
                }

                Context.log.AppendLine();
                Context.log.AppendLine(StringTable.CachedString17851() + step + StringTable.DashSeparator() + title);
                action();
                WriteStateReport(Context.Database, Settings, Transformer, Context.log);
            }

            /// <summary>
            /// Marks RowId with the kind value and two channel powers of 72 plus a total of 144,
            /// clears the cos field with null, and then logs the save question, or fixed text when
            /// SaveQuestion returns null.
            /// </summary>
            internal void WriteConsumerDefaults()
            {
                Context.SetHouseValue(RowId, StringTable.HouseKindField(), StringTable.HouseKindEm());
                Context.SetHouseValue(RowId, StringTable.HouseEm1Field(), 72.0);
                Context.SetHouseValue(RowId, StringTable.HouseEm2Field(), 72.0);
                Context.SetHouseValue(RowId, StringTable.HouseEmTotalField(), 144.0);
                Context.SetHouseValue(RowId, StringTable.HouseEmCosField(), null);
                Context.log.AppendLine(StringTable.CachedString17852() + (Props.SaveQuestion(new[] { RowId }) ?? StringTable.NoQuestionText()));
            }

            /// <summary>
            /// Reads the board record for RowId, builds a VruData with fixed power values, and
            /// carries WorkInput and EmKu over from the record unchanged.
            /// </summary>
            internal void UpdateVruRecord()
            {
                using (Transaction tr = Context.Database.TransactionManager.StartTransaction())
                {
                    VruRecord record = DistributionBoard.Read(tr, RowId);
                    Ui.ConsumersWindow.VruData data = new Ui.ConsumersWindow.VruData
                    {
                        InputMode = StringTable.GetString300(),
                        WorkInput = record.WorkInput,
                        Em1Kw = 72.0,
                        Em2Kw = 72.0,
                        EmTotalKw = 144.0,
                        EmCos = CoaxialDupShare,
                        EmKu = record.EmKu
                    };
                    // Copies each VruData field back into the record one by one. A field added to
                    // VruData is not saved unless it is also copied here.
                    record.InputMode = data.InputMode;
                    record.WorkInput = data.WorkInput;
                    record.Em1Kw = data.Em1Kw;
                    record.Em2Kw = data.Em2Kw;
                    record.EmTotalKw = data.EmTotalKw;
                    record.EmCos = data.EmCos;
                    record.EmKu = data.EmKu;
                    // Write receives the database and settings as well as the record, and the
                    // record is committed before the log lines are written.
                    DistributionBoard.Write(Context.Database, tr, record, Settings);
                    tr.Commit();
                    Context.log.AppendLine(StringTable.VruRecordSavedText());
                    Context.log.AppendLine(StringTable.CachedString17852() + (Props.SaveQuestion(new[] { RowId }) ?? StringTable.NoQuestionText()));
                }
            }

            /// <summary>
            /// Marks the secondary house as a meter and gives it the first note text.
            /// </summary>
            internal void WriteSecondaryDefaults()
            {
                Context.SetHouseValue(SecondaryId, StringTable.HouseKindField(), StringTable.HouseKindMeter());
                Context.SetHouseValue(SecondaryId, StringTable.HouseNoteField(), StringTable.HouseNoteFirst());
            }

            /// <summary>
            /// The two EditLine calls each commit their own transaction before the plan is rebuilt
            /// here, so the slot read below reflects those edits. Reordering them would read a
            /// stale plan.
            /// </summary>
            internal void RunPlanStep()
            {
                Context.SetHouseValue(PrimaryId, StringTable.HouseKindField(), StringTable.HouseKindMeter());
                Context.SetHouseValue(PrimaryId, StringTable.HouseNoteField(), StringTable.HouseNoteSecond());
                Context.EditLine(StringTable.TestLineFirst(), DelegateCache.Instance.SetVruFromYes, StringTable.CachedString17854());
                Context.EditLine(StringTable.TestLineSecond(), DelegateCache.Instance.SetVruFromAlt, StringTable.CachedString17855());
                int slot;
                using (Transaction tr = Context.Database.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(Context.Database, tr, Settings);
                    // First throws if no line in the rebuilt plan satisfies the cached
                    // special-line predicate.
                    slot = CableLayout.GetLineSlot(plan, plan.Lines.First(DelegateCache.Instance.IsNamedSpecialLine));
                    tr.Commit();
                }
                // The computed slot is written as prefix text plus the integer, so it is stored in
                // the note as a string.
                Context.SetHouseValue(ResultId, StringTable.HouseKindField(), StringTable.HouseKindMeter());
                Context.SetHouseValue(ResultId, StringTable.HouseNoteField(), StringTable.SlotNotePrefix() + slot);
            }

            /// <summary>
            /// Switches the primary house to the power-input kind with new values, edits only the
            /// first test line, and then rebuilds the plan to read the slot of the line the other
            /// predicate selects.
            /// </summary>
            internal void RunSecondaryPlan()
            {
                Context.SetHouseValue(PrimaryId, StringTable.HouseKindField(), StringTable.HouseKindEm());
                Context.SetHouseValue(PrimaryId, StringTable.HouseEm1Field(), 70.0);
                Context.SetHouseValue(PrimaryId, StringTable.HouseEm2Field(), CoaxialDupM);
                Context.SetHouseValue(PrimaryId, StringTable.HouseEmTotalField(), 80.0);
                Context.SetHouseValue(PrimaryId, StringTable.HouseEmCosField(), 0.85);
                Context.EditLine(StringTable.TestLineFirst(), DelegateCache.Instance.SetVruFromThird, StringTable.CachedString17856());
                int slot;
                using (Transaction tr = Context.Database.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(Context.Database, tr, Settings);
                    slot = CableLayout.GetLineSlot(plan, plan.Lines.First(DelegateCache.Instance.IsNamedOtherLine));
                    tr.Commit();
                }
                // Only the note of ResultId is updated here. Its kind stays as earlier steps left
                // it.
                Context.SetHouseValue(ResultId, StringTable.HouseNoteField(), StringTable.SlotNotePrefix() + slot);
            }
        }

        /// <summary>
        /// Captures a line name so that NameEquals can be passed to First. The comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        private sealed class LineNameMatcher2
        {
            public string line;

            public LineNameMatcher2()
            {
            }

            internal bool NameEquals(KlLineRecord record)
            {
                return record.Name == line;
            }
        }

        /// <summary>
        /// Captures a label for matching rows returned by DescribeHouse.
        /// </summary>
        private sealed class RowLabelMatcher2
        {
            public string label;

            public RowLabelMatcher2()
            {
            }

            internal bool LabelEquals(Dictionary<string, object> row)
            {
                // The dictionary indexer throws KeyNotFoundException when a row lacks the label
                // key. A non-string value converts to null through as, and then matches only a
                // null label.
                return row[StringTable.GetString67()] as string == label;
            }
        }

        /// <summary>
        /// Same ordinal name test as LineNameMatcher2, used by EditLine.
        /// </summary>
        private sealed class NamedLineMatcher
        {
            public string name;

            public NamedLineMatcher()
            {
            }

            internal bool NameMatches(KlLineRecord record)
            {
                return record.Name == name;
            }
        }

        /// <summary>
        /// Shared state for calculation lambdas. plan, Transaction and names must be set before the
        /// methods that read them are called.
        /// </summary>
        private sealed class CalcState
        {
            public string id;
            public KlPlan plan;
            public Transaction Transaction;
            public List<string> names;
            public Func<string, ObjectId> LookupEndId;
            public Func<string[], bool> RowMatcher;

            public CalcState()
            {
            }

            internal bool SubstationIdEquals(SubstationResult result)
            {
                return result.Id == id;
            }

            /// <summary>
            /// Returns ObjectId.Null instead of throwing when no plan line has the name, because
            /// the null-conditional turns a missing record into null before the fallback.
            /// </summary>
            internal ObjectId FindEndIdByName(string lineName)
            {
                LineNameLookup4 matcher = new LineNameLookup4 { LineName = lineName };
                return plan.Lines.FirstOrDefault(matcher.NameEquals)?.EndId ?? ObjectId.Null;
            }

            /// <summary>
            /// Same lookup and same ObjectId.Null fallback as FindEndIdByName.
            /// </summary>
            internal ObjectId FindEndIdByNameOrDefault(string lineName)
            {
                LineNameFinder matcher = new LineNameFinder { LineName = lineName };
                return plan.Lines.FirstOrDefault(matcher.NameEquals)?.EndId ?? ObjectId.Null;
            }

            /// <summary>
            /// Opens the board record through the captured Transaction, which must still be active.
            /// </summary>
            internal string TitleOf(ObjectId vruId)
            {
                return DistributionBoard.Title(DistributionBoard.Read(Transaction, vruId));
            }

            /// <summary>
            /// True when any captured name matches the row through RowTextMatcher. An empty names
            /// list gives false.
            /// </summary>
            internal bool AnyNameMatchesRow(string[] row)
            {
                RowTextMatcher matcher = new RowTextMatcher { Row6 = row };
                return names.Any(matcher.RowContainsOrStarts);
            }
        }

        private sealed class LoadContext
        {
            public KtpSectionLoad Section;

            public LoadContext()
            {
            }

            /// <summary>
            /// Matches a substation result to the captured section by bus section.
            /// </summary>
            internal bool BusSectionEquals(SubstationResult result)
            {
                return result.BusSection == Section.Section;
            }
        }

        private sealed class BusKvaMatcher
        {
            public SubstationResult sub;

            public BusKvaMatcher()
            {
            }

            /// <summary>
            /// Compares against BusKva formatted with the kva format, so only text rendered exactly
            /// that way matches.
            /// </summary>
            internal bool KvaTextEquals(string text)
            {
                return text == App.Num(sub.BusKva, StringTable.KvaFormat());
            }
        }

        private sealed class RowPrefixMatcher2
        {
            public string[] Cells;

            public RowPrefixMatcher2()
            {
            }

            /// <summary>
            /// An empty row never matches. Otherwise the first cell must equal prefix or start with
            /// prefix followed by the separator text, compared ordinally.
            /// </summary>
            internal bool CellMatchesPrefix(string prefix)
            {
                return Cells.Length != 0 && (Cells[0] == prefix || Cells[0].StartsWith(prefix + StringTable.GetString53(), StringComparison.Ordinal));
            }
        }

        private sealed class FeederContext
        {
            public string FeederName;

            public FeederContext()
            {
            }

            internal bool FeederNameEquals(OneLineFeeder feeder)
            {
                return feeder.Name == FeederName;
            }

            internal bool HasLineEntry(KeyValuePair<string, Dictionary<string, (double, double)>> entry)
            {
                // Skips entries with an empty key and keeps only those that have a value for this
                // feeder.
                return entry.Key.Length > 0 && entry.Value.ContainsKey(FeederName);
            }

            /// <summary>
            /// The indexer throws when the feeder is missing, so this projection is only valid
            /// after HasLineEntry has filtered the entries. The second tuple item is widened to a
            /// nullable double.
            /// </summary>
            internal double? LineSecondValue(KeyValuePair<string, Dictionary<string, (double, double)>> entry)
            {
                return entry.Value[FeederName].Item2;
            }
        }

        private sealed class LineNameLookup4
        {
            public string LineName;

            public LineNameLookup4()
            {
            }

            /// <summary>
            /// Identical ordinal name test used by CalcState.FindEndIdByName.
            /// </summary>
            internal bool NameEquals(KlLineRecord record)
            {
                return record.Name == LineName;
            }
        }

        private sealed class LineNameFinder
        {
            public string LineName;

            public LineNameFinder()
            {
            }

            /// <summary>
            /// Identical ordinal name test used by CalcState.FindEndIdByNameOrDefault.
            /// </summary>
            internal bool NameEquals(KlLineRecord record)
            {
                return record.Name == LineName;
            }
        }

        private sealed class RowTextMatcher
        {
            public string[] Row6;

            public RowTextMatcher()
            {
            }

            /// <summary>
            /// The row needs at least four cells. The name may appear anywhere in cell 0, or must
            /// start cell 3 with an ordinal comparison.
            /// </summary>
            internal bool RowContainsOrStarts(string name)
            {
                return Row6[0].Contains(name) || Row6[3].StartsWith(name, StringComparison.Ordinal);
            }
        }

        private sealed class ConversionContext
        {
            public Transaction Transaction;

            public ConversionContext()
            {
            }

            /// <summary>
            /// Opens the object read-only through the captured transaction.
            /// </summary>
            internal DBObject OpenObject(ObjectId id)
            {
                return Transaction.GetObject(id, OpenMode.ForRead);
            }
        }

        private sealed class DrawingContext4
        {
            public Transaction Transaction;
            public Func<ObjectId, bool> IdMatcher;

            public DrawingContext4()
            {
            }

            /// <summary>
            /// Erased ids are rejected before they are opened. Only objects that open as Table
            /// pass.
            /// </summary>
            internal bool IsLiveTable(ObjectId id)
            {
                return !id.IsErased && Transaction.GetObject(id, OpenMode.ForRead) is Table;
            }
        }

        private sealed class SubstationMatcher2
        {
            public string id;
            public Func<SubstationResult, bool> SubstationFilter;

            public SubstationMatcher2()
            {
            }

            /// <summary>
            /// Matches a substation result by its id string.
            /// </summary>
            internal bool SubstationIdEquals(SubstationResult result)
            {
                return result.Id == id;
            }
        }

        private sealed class PoleNumberLabel
        {
            public PlacedPole Pole4;

            public PoleNumberLabel()
            {
            }

            /// <summary>
            /// Builds the label from the prefix, the pole number, the separator and the given
            /// suffix.
            /// </summary>
            internal string BuildPoleLabel(string suffix)
            {
                return StringTable.PoleLabelPrefix() + Pole4.Number + StringTable.PoleLabelSeparator() + suffix;
            }
        }

        private sealed class EntityKindFilter2
        {
            public Transaction Transaction;

            public EntityKindFilter2()
            {
            }

            /// <summary>
            /// True when the stored kind of the opened object equals the table kind text.
            /// </summary>
            internal bool IsKindEntity(ObjectId id)
            {
                return NzStore.Kind(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == StringTable.TableKind();
            }
        }

        private sealed class EntityKindChecker
        {
            public Transaction Transaction;

            public EntityKindChecker()
            {
            }

            /// <summary>
            /// Same kind test as EntityKindFilter2.IsKindEntity.
            /// </summary>
            internal bool IsKindEntityCheck(ObjectId id)
            {
                return NzStore.Kind(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == StringTable.TableKind();
            }
        }

        private sealed class CaseIdsHolder
        {
            public List<ObjectId> ids;

            public CaseIdsHolder()
            {
            }

            /// <summary>
            /// Compares only with the first captured id, so ids must hold at least one element.
            /// </summary>
            internal bool KerbIdEquals(KerbRecord kerb)
            {
                return kerb.Id == ids[0];
            }
        }

        private sealed class CaseSelectionHolder
        {
            public Transaction Transaction;

            public CaseSelectionHolder()
            {
            }

            /// <summary>
            /// Same kind test as EntityKindFilter2.IsKindEntity.
            /// </summary>
            internal bool IsKindEntityProbe(ObjectId id)
            {
                return NzStore.Kind(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == StringTable.TableKind();
            }
        }

        /// <summary>
        /// Working state for ordering a line group. set holds the group, lead and leadPl are the
        /// reference line and its polyline, free and pairs feed BuildChains, and UnitSpacing is the
        /// distance of one level.
        /// </summary>
        private sealed class SplitContext
        {
            public Transaction Transaction;
            public ProjectSettings Settings;
            public List<KlLineRecord> set;
            public List<KlLineRecord> free;
            public KlLineRecord lead;
            public Polyline leadPl;
            public List<KlLineRecord> pairs;
            public double UnitSpacing;
            public KlPlan plan;
            public Func<KlLineRecord, bool> GroupFilter;
            public Func<KlLineRecord, bool> FreeFilter;

            public SplitContext()
            {
            }

            internal bool IsPolyline(KlLineRecord line)
            {
                return Transaction.GetObject(line.Id, OpenMode.ForRead) is Polyline;
            }

            /// <summary>
            /// The cast throws InvalidCastException for a line whose entity is not a Polyline,
            /// which is why IsPolyline exists as a filter.
            /// </summary>
            internal Polyline GetPolyline(KlLineRecord line)
            {
                return (Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead);
            }

            internal bool AreCorridorNeighbours(KlLineRecord first, KlLineRecord second)
            {
                // Two lines count as neighbours when KlStack.Near reports at least one overlapping
                // range. All distances are passed through Settings.ToUnits.
                return KlStack.Near(GetPolyline(first), GetPolyline(second), Settings.ToUnits(CorridorGapM), Settings.ToUnits(0.5), Settings.ToUnits(5.0), Settings.ToUnits(5.0)).Count > 0;
            }

            internal bool HasReserveInGroup(KlLineRecord line)
            {
                ReserveMatcher2 matcher = new ReserveMatcher2 { Line39 = line };
                // When two lines in the group name each other as reserve, only the one whose
                // handle sorts first ordinally passes, so each pair is counted once. The order is
                // by string, not by number: handle "1F" sorts before "9".
                return !matcher.Line39.ReserveId.IsNull && set.Any(matcher.IsReserveOfLine) && string.CompareOrdinal(CableLayout.HandleOf(matcher.Line39.Id), CableLayout.HandleOf(matcher.Line39.ReserveId)) < 0;
            }

            internal bool ReserveNotInGroup(KlLineRecord line)
            {
                NotReserveMatcher matcher = new NotReserveMatcher { Line40 = line };
                // True when the line has no reserve or its reserve is outside the group.
                return matcher.Line40.ReserveId.IsNull || set.All(matcher.IsNotReserveOfLine);
            }

            internal double LengthMeters(KlLineRecord line)
            {
                // Rounds to the nearest half meter, using a scale of 1.0 when MetersPerUnit is
                // null. For example, 12.3 becomes 24.6, then 25, then 12.5. Math.Round rounds half
                // to even, so 12.25 becomes 24.5, then 24, then 12.0.
                return Math.Round(GetPolyline(line).Length * Settings.MetersPerUnit.GetValueOrDefault(1.0) * 2.0) / 2.0;
            }

            internal double LengthUnits(KlLineRecord line)
            {
                return GetPolyline(line).Length;
            }

            internal bool IsNotFree(KlLineRecord line)
            {
                // Uses the list's Contains, so the test depends on how KlLineRecord defines
                // equality.
                return !free.Contains(line);
            }

            /// <summary>
            /// Signed mean distance of a line from the lead. The lead itself gives 0. For each
            /// range shared with the lead, five interior points are sampled at one sixth to five
            /// sixths of the range; a range from 0 to 12 gives samples at 2, 4, 6, 8 and 10. A line
            /// with no shared range gives 0.
            /// </summary>
            internal double AverageOffset(KlLineRecord line)
            {
                if (line.Id == lead.Id)
                {
                    return 0.0;
                }
                List<(double, double)> ranges = KlStack.Near(GetPolyline(line), leadPl, Settings.ToUnits(CorridorGapM), Settings.ToUnits(0.5), Settings.ToUnits(1.0), Settings.ToUnits(5.0));
                double sum = 0.0;
                int count = 0;
                foreach ((double from, double to) in ranges)
                {
                    for (int i = 1; i <= 5; i++)
                    {
                        Point3d point = GetPolyline(line).GetPointAtDist(from + (to - from) * i / 6.0);
                        Point3d closest = leadPl.GetClosestPointTo(point, false);
                        Vector3d tangent = leadPl.GetFirstDerivative(leadPl.GetParameterAtPoint(closest)).GetNormal();
                        Vector3d offset = point - closest;
                        // The sign comes from the z part of the cross product of the lead tangent
                        // and the offset, so points left of the lead's direction add positively
                        // and points right of it add negatively.
                        sum += Math.Sign(tangent.X * offset.Y - tangent.Y * offset.X) * offset.Length;
                        count++;
                    }
                }
                if (count != 0)
                {
                    return sum / count;
                }
                return 0.0;
            }

            /// <summary>
            /// Builds a layout for one level. The chain starts with the lead and every free line
            /// except the lead, and its base cost is the sum of their absolute offsets. For each
            /// pair line, its reserve must be in set, or First throws. One line of the pair becomes
            /// the outer line, aimed at level times UnitSpacing, and the other becomes the partner,
            /// aimed at offset 0.
            /// </summary>
            internal (double, int, List<KlLineRecord>, List<KlLineRecord>) BuildChains(int level)
            {
                List<KlLineRecord> chain = new List<KlLineRecord> { lead };
                chain.AddRange(free.Where(IsNotLeadA));
                List<KlLineRecord> outers = new List<KlLineRecord>();
                double cost = chain.Sum(AbsoluteOffset);
                int swaps = 0;
                foreach (KlLineRecord line in pairs)
                {
                    PairReserveMatcher pairMatcher = new PairReserveMatcher { Pair = line };
                    PartnerMatcher partnerMatcher = new PartnerMatcher();
                    KlLineRecord reserve = set.First(pairMatcher.IsReserveOfPair);
                    KlLineRecord outer;
                    // When the lead belongs to the pair, the lead always stays as the partner near
                    // offset 0.
                    if (pairMatcher.Pair.Id == lead.Id)
                    {
                        partnerMatcher.Partner = pairMatcher.Pair;
                        outer = reserve;
                    }
                    else if (reserve.Id == lead.Id)
                    {
                        partnerMatcher.Partner = reserve;
                        outer = pairMatcher.Pair;
                    }
                    else
                    {
                        // direct places the pair line outer and swapped places its reserve outer.
                        // For example, with level 1, UnitSpacing 2, a pair offset of 1.8 and a
                        // reserve offset of 0.1: direct = 0.2 + 0.1 = 0.3 and swapped = 1.9 + 1.8
                        // = 3.7, so the pair line goes outer.
                        double direct = Math.Abs(level * UnitSpacing - AverageOffset(pairMatcher.Pair)) + Math.Abs(AverageOffset(reserve));
                        double swapped = Math.Abs(level * UnitSpacing - AverageOffset(reserve)) + Math.Abs(AverageOffset(pairMatcher.Pair));
                        // Costs within ToUnits(0.05) of each other count as a tie, and so does a
                        // NaN comparison. Ties are broken by natural name order, with the lower
                        // name kept as the partner.
                        if (!(Math.Abs(direct - swapped) > Settings.ToUnits(0.05)))
                        {
                            if (NaturalComparer.Instance.Compare(pairMatcher.Pair.Name, reserve.Name) <= 0)
                            {
                                partnerMatcher.Partner = pairMatcher.Pair;
                                outer = reserve;
                            }
                            else
                            {
                                partnerMatcher.Partner = reserve;
                                outer = pairMatcher.Pair;
                            }
                        }
                        else if (!(direct < swapped))
                        {
                            partnerMatcher.Partner = pairMatcher.Pair;
                            outer = reserve;
                        }
                        else
                        {
                            partnerMatcher.Partner = reserve;
                            outer = pairMatcher.Pair;
                        }
                    }
                    // Adds the outer line's distance from its target level and the partner's
                    // distance from 0 to the total cost.
                    cost += Math.Abs(level * UnitSpacing - AverageOffset(outer)) + Math.Abs(AverageOffset(partnerMatcher.Partner));
                    // Counts pairs where the outer line's name sorts after the partner's name in
                    // natural order.
                    if (NaturalComparer.Instance.Compare(outer.Name, partnerMatcher.Partner.Name) > 0)
                    {
                        swaps++;
                    }
                    // Appends the partner only when no chain entry has the same id, so a partner
                    // that is already the lead or a free line is not listed twice.
                    if (chain.All(partnerMatcher.IsNotPartner))
                    {
                        chain.Add(partnerMatcher.Partner);
                    }
                    outers.Add(outer);
                }
                return (cost, swaps, chain, outers);
            }

            internal bool IsNotLeadA(KlLineRecord line)
            {
                return line.Id != lead.Id;
            }

            internal double AbsoluteOffset(KlLineRecord line)
            {
                return Math.Abs(AverageOffset(line));
            }

            /// <summary>
            /// Same lead-exclusion test as IsNotLeadA.
            /// </summary>
            internal bool IsNotLeadB(KlLineRecord line)
            {
                return line.Id != lead.Id;
            }

            /// <summary>
            /// Same lead-exclusion test as IsNotLeadA.
            /// </summary>
            internal bool IsNotLeadC(KlLineRecord line)
            {
                return line.Id != lead.Id;
            }

            internal bool CrossesTrench(KlLineRecord line)
            {
                // True when any trench in the plan holds this line and its reserve and passes
                // TrenchPairChecker's test.
                TrenchPairChecker checker = new TrenchPairChecker { Planner = this, Pair = line };
                return plan.Trenches.Any(checker.TrenchHasPair);
            }

            internal string PairLabel(KlLineRecord line)
            {
                ReserveNameMatcher matcher = new ReserveNameMatcher { Pair = line };
                // Joins the pair's name and its reserve's name with a separator. First throws if
                // the reserve is not in set.
                return matcher.Pair.Name + StringTable.Text775() + set.First(matcher.IsReserveForPair).Name;
            }
        }

        private sealed class CandidateLine
        {
            public KlLineRecord Line38;

            public CandidateLine()
            {
            }

            /// <summary>
            /// Matches records by id against the captured candidate.
            /// </summary>
            internal bool IdEquals(KlLineRecord line)
            {
                return line.Id == Line38.Id;
            }
        }

        private sealed class OtherLineMatcher
        {
            public KlLineRecord Other;

            public OtherLineMatcher()
            {
            }

            /// <summary>
            /// Excludes the captured record by id.
            /// </summary>
            internal bool IdDiffers(KlLineRecord line)
            {
                return line.Id != Other.Id;
            }
        }

        private sealed class ReserveMatcher2
        {
            public KlLineRecord Line39;

            public ReserveMatcher2()
            {
            }

            internal bool IsReserveOfLine(KlLineRecord line)
            {
                // Finds the group line whose id is the captured line's reserve id.
                return line.Id == Line39.ReserveId;
            }
        }

        private sealed class NotReserveMatcher
        {
            public KlLineRecord Line40;

            public NotReserveMatcher()
            {
            }

            internal bool IsNotReserveOfLine(KlLineRecord line)
            {
                // True for every line that is not the captured line's reserve.
                return line.Id != Line40.ReserveId;
            }
        }

        private sealed class PairReserveMatcher
        {
            public KlLineRecord Pair;

            public PairReserveMatcher()
            {
            }

            /// <summary>
            /// Locates the reserve of the captured pair line.
            /// </summary>
            internal bool IsReserveOfPair(KlLineRecord line)
            {
                return line.Id == Pair.ReserveId;
            }
        }

        private sealed class PartnerMatcher
        {
            public KlLineRecord Partner;

            public PartnerMatcher()
            {
            }

            /// <summary>
            /// True for lines other than the chosen partner, compared by id.
            /// </summary>
            internal bool IsNotPartner(KlLineRecord line)
            {
                return line.Id != Partner.Id;
            }
        }

        private sealed class StationRangeMatcher
        {
            public double Station;

            public StationRangeMatcher()
            {
            }

            /// <summary>
            /// Inclusive at both ends with a tolerance of 1e-6. For pieces from 10 to 20 and from
            /// 20 to 30, station 20 matches both, and First keeps the earlier piece.
            /// </summary>
            internal bool StationInRange(LinePiece piece)
            {
                return piece.FromM - 1e-06 <= Station && Station <= piece.ToM + 1e-06;
            }
        }

        private sealed class TrenchPairChecker
        {
            public KlLineRecord Pair;
            public SplitContext Planner;
            public Func<KlLineRecord, bool> TrenchLineFilter;

            public TrenchPairChecker()
            {
            }

            internal bool TrenchHasPair(TrenchRecord trench)
            {
                // Both lines of the pair must be trench members. A work trench then passes at
                // once, and any other trench is judged by PairCatI on the pair and its reserve.
                if (trench.Members.Contains(Pair.Id) && trench.Members.Contains(Pair.ReserveId))
                {
                    if (!trench.Work)
                    {
                        // The reserve filter is created once and cached in TrenchLineFilter.
                        // FirstOrDefault passes null when the reserve is not in the group.
                        return CableLayout.PairCatI(Pair, Planner.set.FirstOrDefault(TrenchLineFilter ??= IsPairReserve));
                    }
                    return true;
                }
                return false;
            }

            internal bool IsPairReserve(KlLineRecord line)
            {
                return line.Id == Pair.ReserveId;
            }
        }

        private sealed class ReserveNameMatcher
        {
            public KlLineRecord Pair;

            public ReserveNameMatcher()
            {
            }

            internal bool IsReserveForPair(KlLineRecord line)
            {
                // Finds the reserve of the captured pair line by id.
                return line.Id == Pair.ReserveId;
            }
        }

        private sealed class SplitCandidateFilter
        {
            public PairSplit split;
            public TrenchRecord firstTrench;
            public double MetersPerUnit;

            public SplitCandidateFilter()
            {
            }

            internal bool TrenchContainsLead(TrenchRecord trench)
            {
                // Selects trenches that contain the split's lead line.
                return trench.Members.Contains(split.Lead.Id);
            }

            internal bool IsSplitCandidate(KlLineRecord line)
            {
                // Excludes the lead and every member of firstTrench. A null firstTrench excludes
                // only the lead.
                return line.Id != split.Lead.Id && (firstTrench == null || !firstTrench.Members.Contains(line.Id));
            }
        }

        private sealed class SplitIdSets
        {
            public HashSet<ObjectId> first;
            public HashSet<ObjectId> second;
            public Func<TrenchRecord, bool> TrenchFilter;

            public SplitIdSets()
            {
            }

            internal bool TrenchSpansBoth(TrenchRecord trench)
            {
                // True only when the trench has at least one member in first and at least one in
                // second.
                if (trench.Members.Any(first.Contains))
                {
                    return trench.Members.Any(second.Contains);
                }
                return false;
            }
        }

        private sealed class LineMeters
        {
            public Transaction Transaction;
            public SplitCandidateFilter Split2;

            public LineMeters()
            {
            }

            internal double RoundedMeters(KlLineRecord line)
            {
                // Same half-meter rounding as SplitContext.LengthMeters, but it uses the filter's
                // MetersPerUnit directly, with no default value.
                return Math.Round(((Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead)).Length * Split2.MetersPerUnit * 2.0) / 2.0;
            }
        }

        private sealed class PlacementContext2
        {
            public List<SupportInfo> supports;

            public PlacementContext2()
            {
            }

            /// <summary>
            /// Builds a caption from the title, post and source of one support. index must be
            /// within supports.
            /// </summary>
            internal string BuildSupportCaption(int index)
            {
                return $"{supports[index].Title}{StringTable.SupportPostSeparator()}{supports[index].Post}{StringTable.DashSeparator()}{supports[index].Source}{StringTable.GetString203()}";
            }
        }

        private sealed partial class PartnerPlacement
        {
            /// <summary>
            /// Additional fields of PartnerPlacement, which is declared as a partial class.
            /// </summary>
            public HashSet<string> other;
            public Ixdavel.Core.Kl.PairPlace partnerSide;
        }
    }
}
