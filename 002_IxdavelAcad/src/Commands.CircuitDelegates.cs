/*
 * Defines the shared instance of a nested helper class. Its small instance methods fit LINQ
 * selectors, predicates, key functions and index-taking Select callbacks over pole, span, circuit,
 * cable-line, trench, text-style, consumer and remark records. Most of them pick a field, build a
 * tuple key, test a flag, or copy values into a result or UI row. A few are whole command bodies
 * that open a transaction on the active document, change it, commit and report through
 * App.Message. The only shared state is the static Instance, the lazily filled PointFormatter, and
 * the cached Commands.SyncCallbacks.ObjectIdToName delegate. No method here keeps data between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Stays null until DescribePointGroup first runs. That call then stores a delegate
            /// over Instance.FormatPoint, and every later call reuses it instead of allocating a
            /// new one.
            /// </summary>
            public static Func<Point2d, string> PointFormatter;

            /// <summary>
            /// The one instance that the cached delegates are bound to. The class declares no
            /// instance fields, so each method's result depends only on its arguments and static
            /// state.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// Turns a zero-based position into a one-based circuit number, so the element at index
            /// 0 becomes circuit 1 and index 4 becomes circuit 5. The line name is trimmed and the
            /// section is copied unchanged. A null name throws in Trim.
            /// </summary>
            internal Ixdavel.Core.Placement.RouteCircuit PairWithIndex(ValueTuple<string, int> line, int index)
            {
                return new Ixdavel.Core.Placement.RouteCircuit
                {
                    Number = index + 1,
                    LineName = line.Item1.Trim(),
                    Section = line.Item2
                };
            }

            /// <summary>
            /// Returns true only when the pole has a route id that is set and not erased. A null id
            /// returns false before IsErased is ever asked.
            /// </summary>
            internal bool HasRouteId(PoleRecord pole)
            {
                if (!pole.RouteId.IsNull)
                {
                    return !pole.RouteId.IsErased;
                }
                return false;
            }

            /// <summary>
            /// Returns the double paired with the pole. This is the value that CalcResultOf and
            /// FirstItemMatches store as StationM.
            /// </summary>
            internal double HasSpans(ValueTuple<PoleRecord, double> x)
            {
                return x.Item2;
            }

            /// <summary>
            /// Returns only the pole half of a (pole, station) pair.
            /// </summary>
            internal PoleRecord LabelText(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1;
            }

            /// <summary>
            /// Keys a circuit by line name and circuit number. SectionKeyOf and SectionPairOf key
            /// it by line name and section instead.
            /// </summary>
            internal ValueTuple<string, int> LineKeyOf(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.LineName, circuit.Number);
            }

            internal string LineNameOf(KlLineRecord line)
            {
                return line.Name;
            }

            internal string KlLineNameOf(KlLineRecord line)
            {
                return line.Name;
            }

            /// <summary>
            /// Returns the station value of a (pole, station) pair, the same value the other tuple
            /// selectors here read.
            /// </summary>
            internal double CalcLineName(ValueTuple<PoleRecord, double> x)
            {
                return x.Item2;
            }

            internal ValueTuple<string, int> SectionKeyOf(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.LineName, circuit.Section);
            }

            internal int SectionOf(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.Section;
            }

            /// <summary>
            /// Copies one (pole, station) pair into a CircuitPole. The id is the handle's text
            /// form, which stays the same for the object across sessions, unlike its ObjectId.
            /// </summary>
            internal Ixdavel.Core.Placement.CircuitPole CalcResultOf(ValueTuple<PoleRecord, double> x)
            {
                return new Ixdavel.Core.Placement.CircuitPole
                {
                    Id = x.Item1.Id.Handle.ToString(),
                    Number = x.Item1.Number,
                    Mark = x.Item1.Mark,
                    StationM = x.Item2
                };
            }

            internal int SpanSection3(SpanRecord span)
            {
                return span.Section;
            }

            /// <summary>
            /// Gives the pole's handle as text. This matches the Id string that CalcResultOf
            /// writes, so the two can be compared.
            /// </summary>
            internal string FirstComponent(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1.Id.Handle.ToString();
            }

            internal PoleRecord GetCalcLineName(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1;
            }

            /// <summary>
            /// Removes one fixed key from the dictionary in place. Dictionary.Remove leaves the
            /// dictionary unchanged and does not throw when the key is absent. A null dictionary
            /// throws.
            /// </summary>
            internal void LacksRequiredKeys(Dictionary<string, string> values)
            {
                values.Remove(StringTable.CKs());
            }

            internal bool IsPoleNotNull(PoleRecord pole)
            {
                return pole != null;
            }

            /// <summary>
            /// True only when the text starts with neither of two fixed table prefixes. Comparison
            /// is ordinal, so the current culture never changes the match. A null Item1 throws, and
            /// the bool half is ignored.
            /// </summary>
            internal bool HasSpans(ValueTuple<string, bool> x)
            {
                return !x.Item1.StartsWith(StringTable.LookupString16314(), StringComparison.Ordinal) && !x.Item1.StartsWith(StringTable.LookupString16315(), StringComparison.Ordinal);
            }

            /// <summary>
            /// Binds the pole to a new labeler and maps each of the pole's warnings through
            /// PrefixedLabel. Select is lazy, so each labelled line is built only when the caller
            /// enumerates the result.
            /// </summary>
            internal IEnumerable<string> WarningLines(Ixdavel.Core.Placement.PlacedPole pole)
            {
                PoleNumberLabeler labeler = new PoleNumberLabeler();
                labeler.PlacedPole = pole;
                return labeler.PlacedPole.Warnings.Select(new Func<string, string>(labeler.PrefixedLabel));
            }

            /// <summary>
            /// Returns the span's TooLong flag as stored. It does not compare any length against a
            /// limit here.
            /// </summary>
            internal bool IsSpanTooLong(SpanRecord span)
            {
                return span.TooLong;
            }

            internal int SectionIndex(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.Section;
            }

            internal int SectionValue(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.Section;
            }

            internal Ixdavel.Core.Placement.CircuitPole FirstItemMatches(ValueTuple<PoleRecord, double> x)
            {
                return new Ixdavel.Core.Placement.CircuitPole
                {
                    Id = x.Item1.Id.Handle.ToString(),
                    Number = x.Item1.Number,
                    Mark = x.Item1.Mark,
                    StationM = x.Item2
                };
            }

            internal int SpanSectionNumber(SpanRecord span)
            {
                return span.Section;
            }

            internal string DescribeCountedItem(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1.Id.Handle.ToString();
            }

            internal PoleRecord FirstItemIsBql(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1;
            }

            /// <summary>
            /// Uses the same two-prefix ordinal test as the (string, bool) HasSpans overload, so
            /// both filters keep and drop the same strings.
            /// </summary>
            internal bool LabelText(ValueTuple<string, bool> x)
            {
                return !x.Item1.StartsWith(StringTable.LookupString16314(), StringComparison.Ordinal) && !x.Item1.StartsWith(StringTable.LookupString16315(), StringComparison.Ordinal);
            }

            internal bool IsSpanLong(SpanRecord span)
            {
                return span.TooLong;
            }

            internal int ConsumerCount(Ixdavel.Core.Loads.Consumer consumer)
            {
                return consumer.Count;
            }

            /// <summary>
            /// Prepends a fixed table string to the text half of the pair. The bool half is
            /// ignored.
            /// </summary>
            internal string CalcLineName(ValueTuple<string, bool> x)
            {
                return StringTable.vc() + x.Item1;
            }

            /// <summary>
            /// Keeps the third tuple item together with the zero-based index unchanged. Unlike the
            /// circuit overload, no one is added.
            /// </summary>
            internal ValueTuple<string, int> PairWithIndex(ValueTuple<int, string, string> choice, int index)
            {
                return (choice.Item3, index);
            }

            internal bool SpanTooLong(SpanRecord span)
            {
                return span.TooLong;
            }

            /// <summary>
            /// A span counts as limited only when Max is non-null. The limit's value is not
            /// checked.
            /// </summary>
            internal bool HasMaxLimit(SpanRecord span)
            {
                return span.Max != null;
            }

            internal string PrefixWithAf(string text)
            {
                return StringTable.GetString63() + text;
            }

            internal int SpanSectionIndex(SpanRecord span)
            {
                return span.Section;
            }

            /// <summary>
            /// Builds a span description from the two end pole numbers joined by a fixed separator.
            /// </summary>
            internal string SpanEndsText(SpanRecord span)
            {
                return span.From.Number + StringTable.td() + span.To.Number;
            }

            internal ValueTuple<string, int> SectionPairOf(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.LineName, circuit.Section);
            }

            /// <summary>
            /// True when the pole in the pair has at least one consumer. An empty collection gives
            /// false.
            /// </summary>
            internal bool GetInstallationName(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1.Consumers.Count > 0;
            }

            internal bool IsPolePresent(PoleRecord pole)
            {
                return pole != null;
            }

            /// <summary>
            /// Pairs the row's text with its zero-based index. The ObjectId half is dropped.
            /// </summary>
            internal ValueTuple<string, int> PairWithIndex(ValueTuple<ObjectId, string> row, int index)
            {
                return (row.Item2, index);
            }

            internal ValueTuple<string, int> LineNameWithIndex(ValueTuple<ObjectId, string> row, int index)
            {
                return (row.Item2, index);
            }

            internal int RouteNumber(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.Number;
            }

            /// <summary>
            /// The label text uses int.ToString with the current culture, and the raw number is
            /// also kept so callers can sort by it. For example, 3 becomes (prefix + "3", 3).
            /// </summary>
            internal ValueTuple<string, int> NumberedLabel(int number)
            {
                return (StringTable.bKn() + number.ToString(), number);
            }

            internal ValueTuple<string, int> NumberedLabelAlt(int number)
            {
                return (StringTable.bKn() + number.ToString(), number);
            }

            /// <summary>
            /// Formats with the invariant culture, so the digits do not depend on the user's locale
            /// settings.
            /// </summary>
            internal string IntText(int number)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// True for circuit numbers 2 and up. Circuit 1, and any zero or negative number, gives
            /// false.
            /// </summary>
            internal bool NumberAboveOne(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.Number > 1;
            }

            internal Ixdavel.Core.Loads.Consumer HasSpans(ValueTuple<string, Ixdavel.Core.Loads.Consumer> x)
            {
                return x.Item2;
            }

            internal IEnumerable<Ixdavel.Core.Loads.Consumer> NodeConsumers(Ixdavel.Core.Calc.CalcNode node)
            {
                return node.Consumers;
            }

            /// <summary>
            /// As a sort key, this puts every lighting item after all other items, because
            /// int.MaxValue is never below a real pole index. For example, items with indexes 2,
            /// lighting and 0 order as 0, 2, lighting.
            /// </summary>
            internal int SplitPoleIndex(Ixdavel.Core.Calc.SplitItem item)
            {
                if (item.Kind != Ixdavel.Core.Calc.SplitKind.Lighting)
                {
                    return item.PoleIndex;
                }
                return int.MaxValue;
            }

            /// <summary>
            /// Uses the enum's underlying integer, so ordering by this follows the order of the
            /// values in SplitKind.
            /// </summary>
            internal int SplitKindValue(Ixdavel.Core.Calc.SplitItem item)
            {
                return (int)item.Kind;
            }

            internal ValueTuple<int, string> NumberAndLine(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.Number, circuit.LineName);
            }

            internal ValueTuple<int, string> NumberAndLineAlt(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.Number, circuit.LineName);
            }

            internal string PoleHandle(PoleRecord pole)
            {
                return pole.Id.Handle.ToString();
            }

            internal string PoleNumber(PoleRecord pole)
            {
                return pole.Number;
            }

            internal string Identity2(string text)
            {
                return text;
            }

            /// <summary>
            /// Swaps a (number, text) pair into (text, number), the shape used by the other
            /// name-with-index tuples here.
            /// </summary>
            internal ValueTuple<string, int> HasSpans(ValueTuple<int, string> numbered)
            {
                return (numbered.Item2, numbered.Item1);
            }

            internal string SplitKey(Ixdavel.Core.Calc.SplitItem item)
            {
                return item.Key;
            }

            /// <summary>
            /// Keeps only marks that are rated at 1 kV or below, have electrical data, and list 4
            /// among their core options. All three conditions must hold.
            /// </summary>
            internal bool IsSingleCoreCable(Ixdavel.Core.Kl.CableMark mark)
            {
                return mark.VoltageKv <= 1 && mark.HasElectrical && mark.CoresOptions.Contains(4);
            }

            /// <summary>
            /// Pairs each mark's text with the list that ExitCable.Series returns for it. The
            /// (string, list) HasSpans overload then drops pairs whose list is empty.
            /// </summary>
            internal ValueTuple<string, IReadOnlyList<int>> CableSeriesPair(Ixdavel.Core.Kl.CableMark mark)
            {
                return (mark.Mark, Ixdavel.Core.Kl.ExitCable.Series(mark));
            }

            /// <summary>
            /// True only for a non-empty series. A null list throws.
            /// </summary>
            internal bool HasSpans(ValueTuple<string, IReadOnlyList<int>> series)
            {
                return series.Item2.Count > 0;
            }

            internal bool IsNotTarget(TextUnify.StyleUse use)
            {
                return !use.Target;
            }

            internal ObjectId StyleObjectId(TextUnify.StyleUse use)
            {
                return use.Id;
            }

            /// <summary>
            /// Copies one style usage into a UI row. The Key is the style's handle text, which is
            /// what ties the row back to its object.
            /// </summary>
            internal Ui.TextStyleRow ToStyleRow(TextUnify.StyleUse use)
            {
                return new Ui.TextStyleRow
                {
                    Key = use.Id.Handle.ToString(),
                    Name = use.Name,
                    Font = use.Font,
                    ObliqueDeg = use.ObliqueDeg,
                    Count = use.Count,
                    Overrides = use.Overrides,
                    Target = use.Target
                };
            }

            internal ObjectId StyleObjectIdAlt(TextUnify.StyleUse use)
            {
                return use.Id;
            }

            /// <summary>
            /// Does nothing in console mode. Otherwise it queues a fixed command string on the
            /// active document. SendStringToExecute runs that input only after the current command
            /// returns, with the document activated and the command not echoed.
            /// </summary>
            internal void ShowIfInteractive()
            {
                if (App.IsConsole)
                {
                    return;
                }
                Commands.Doc.SendStringToExecute(StringTable.LookupString16316(), true, false, false);
            }

            /// <summary>
            /// Loads the project settings from the drawing, then restyles every cable line and runs
            /// CableLayout.Sync inside one transaction. It commits, regenerates the view and
            /// reports the widths and text heights it used.
            /// </summary>
            internal void RestyleAndRegen()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                ProjectSettings cfg = ProjectSettings.Load(db);
                int touched;
                // The scope returned by OwnStyle.ForActiveDocument encloses the whole transaction
                // and is disposed only after the commit.
                using (OwnStyle.ForActiveDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Restyle returns how many lines it changed. Sync runs afterwards on the
                        // same transaction, so it sees those uncommitted edits.
                        touched = CableLayout.Restyle(tr, CableLayout.AllLines(db, tr), cfg);
                        CableLayout.Sync(db, tr, cfg);
                        // Without this commit, disposing the transaction would discard both the
                        // restyle and the sync.
                        tr.Commit();
                    }
                }
                // The regen comes after the commit so the screen shows the committed styles.
                doc.Editor.Regen();
                string head = StringTable.LookupString16317() + App.Num(cfg.KlLineWidthMm, StringTable.eW()) + StringTable.LookupString16318() + App.Num(cfg.TkTextHeightM, StringTable.eW()) + StringTable.SU();
                // The count appears only when lines were changed. With touched = 0 the message
                // ends with the closing text alone, and with touched = 7 the count 7 sits between
                // two fixed strings.
                string tail = (touched > 0) ? (StringTable.LookupString16319() + touched.ToString() + StringTable.GetString203()) : StringTable.GetString203();
                App.Message(head + tail);
            }

            /// <summary>
            /// Builds a window option from the row's label and key, passed in that order to Opt's
            /// constructor.
            /// </summary>
            internal Ui.ConnectionsWindow.Opt ToConnectionOption(Ixdavel.Core.Loads.TableRow row)
            {
                return new Ui.ConnectionsWindow.Opt(row.Label, row.Key);
            }

            internal double DeltaUPercent(Ixdavel.Core.Calc.ServiceResult result)
            {
                return result.DeltaUFromSourcePercent;
            }

            /// <summary>
            /// Filter to apply before Ik1Value. Nullable.Value throws when no current is present.
            /// </summary>
            internal bool HasIk1(Ixdavel.Core.Calc.ServiceResult result)
            {
                return result.Ik1A.HasValue;
            }

            /// <summary>
            /// Reads the current directly and assumes HasIk1 has already filtered out empty
            /// results.
            /// </summary>
            internal double Ik1Value(Ixdavel.Core.Calc.ServiceResult result)
            {
                return result.Ik1A.Value;
            }

            /// <summary>
            /// Matches only the Household kind. Every other consumer kind gives false.
            /// </summary>
            internal bool IsKindZero2(Ixdavel.Core.Loads.Consumer consumer)
            {
                return consumer.Kind == Ixdavel.Core.Loads.ConsumerKind.Household;
            }

            internal string FormatWindowItem(Ui.ConnectionsWindow.Item item)
            {
                return item.Line;
            }

            internal string PoleOfItem(Ui.ConnectionsWindow.Item item)
            {
                return item.Pole;
            }

            internal bool IsObjectLive(ObjectId id)
            {
                return !id.IsErased;
            }

            internal string KlLineName(KlLineRecord line)
            {
                return line.Name;
            }

            internal ObjectId KlLineObjectId(KlLineRecord line)
            {
                return line.Id;
            }

            /// <summary>
            /// Upper-cases the first character using the current culture and appends a full stop,
            /// so "pole" becomes "Pole.". The text must be non-empty, because text[0] throws on an
            /// empty string.
            /// </summary>
            internal string CapitalizeWithDot(string text)
            {
                return string.Concat(char.ToUpper(text[0]).ToString(), text.Substring(1), ".");
            }

            /// <summary>
            /// Checks only that a reserve id is set. The id may still point to an erased object.
            /// </summary>
            internal bool HasReserveId(KlLineRecord line)
            {
                return !line.ReserveId.IsNull;
            }

            internal ObjectId KlLineIdValue(KlLineRecord line)
            {
                return line.Id;
            }

            internal KlLineRecord KlLineItself(KlLineRecord line)
            {
                return line;
            }

            internal bool TrenchNotNull(TrenchRecord trench)
            {
                return trench != null;
            }

            internal TrenchRecord TrenchItself(TrenchRecord trench)
            {
                return trench;
            }

            /// <summary>
            /// Returns the start of a (start, end) range.
            /// </summary>
            internal double HasSpans(ValueTuple<double, double> range)
            {
                return range.Item1;
            }

            internal ObjectId KlLineIdOf(KlLineRecord line)
            {
                return line.Id;
            }

            internal string KlLineLabel(KlLineRecord line)
            {
                return line.Name;
            }

            internal ObjectId KlLineIdE(KlLineRecord line)
            {
                return line.Id;
            }

            /// <summary>
            /// Gives the range length as end minus start. For example, (12.5, 40) gives 27.5, and a
            /// reversed range gives a negative value.
            /// </summary>
            internal double LabelText(ValueTuple<double, double> range)
            {
                return range.Item2 - range.Item1;
            }

            internal int TrenchMemberCount(TrenchRecord trench)
            {
                return trench.Members.Count;
            }

            internal double TrenchLength2(TrenchRecord trench)
            {
                return trench.LengthM;
            }

            internal double CalcLineName(ValueTuple<double, double> range)
            {
                return range.Item2 - range.Item1;
            }

            internal ObjectId KlLineIdF(KlLineRecord line)
            {
                return line.Id;
            }

            internal ObjectId KlLineIdG(KlLineRecord line)
            {
                return line.Id;
            }

            internal string KlLineNameG(KlLineRecord line)
            {
                return line.Name;
            }

            /// <summary>
            /// Keeps lines whose object is not erased. The record itself must be non-null.
            /// </summary>
            internal bool IsKlLineLive(KlLineRecord line)
            {
                return !line.Id.IsErased;
            }

            internal bool IsTrenchLive(TrenchRecord trench)
            {
                return !trench.Id.IsErased;
            }

            internal string Self2(string text)
            {
                return text;
            }

            internal string TkSectionName(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            internal string TkSectionLabel(Ixdavel.Core.Kl.TkSection section)
            {
                return section.Name;
            }

            /// <summary>
            /// Keeps every entry except the one whose key equals a single fixed table string. The
            /// comparison is ordinal string equality.
            /// </summary>
            internal bool BuildSummaryRow(KeyValuePair<string, CandidateGroup> entry)
            {
                return entry.Key != StringTable.tj();
            }

            internal string StringSelf(string text)
            {
                return text;
            }

            /// <summary>
            /// Drops the bool third item and keeps the id list and the double unchanged.
            /// </summary>
            internal ValueTuple<List<ObjectId>, double> HasSpans(ValueTuple<List<ObjectId>, double, bool> group)
            {
                return (group.Item1, group.Item2);
            }

            internal ObjectId TrenchIdValue(TrenchRecord trench)
            {
                return trench.Id;
            }

            internal double NearRunLength(Ixdavel.Core.Kl.NearRun run)
            {
                return run.Length;
            }

            /// <summary>
            /// Zero counts as non-negative. Only values below zero are rejected.
            /// </summary>
            internal bool IsNonNegative(int number)
            {
                return number >= 0;
            }

            internal int IntSelf(int number)
            {
                return number;
            }

            /// <summary>
            /// Copies the id set into a new list. The list order follows the HashSet's enumeration
            /// order, which the set does not define.
            /// </summary>
            internal ValueTuple<List<ObjectId>, double, bool> HasSpans(ValueTuple<HashSet<ObjectId>, double, bool> group)
            {
                return (group.Item1.ToList(), group.Item2, group.Item3);
            }

            internal TrenchRecord TrenchItselfD(TrenchRecord trench)
            {
                return trench;
            }

            internal int TrenchMemberTotal(TrenchRecord trench)
            {
                return trench.Members.Count;
            }

            internal double TrenchLengthE(TrenchRecord trench)
            {
                return trench.LengthM;
            }

            internal ObjectId ObjectIdSelf(ObjectId id)
            {
                return id;
            }

            internal double NearRunLengthAlt(Ixdavel.Core.Kl.NearRun run)
            {
                return run.Length;
            }

            /// <summary>
            /// A null-safe form of the trench liveness test. A null trench returns false before Id
            /// is read.
            /// </summary>
            internal bool IsTrenchAlive(TrenchRecord trench)
            {
                if (trench != null)
                {
                    return !trench.Id.IsErased;
                }
                return false;
            }

            internal TrenchRecord TrenchItselfF(TrenchRecord trench)
            {
                return trench;
            }

            internal int TrenchMemberCountF(TrenchRecord trench)
            {
                return trench.Members.Count;
            }

            internal double TrenchLengthG(TrenchRecord trench)
            {
                return trench.LengthM;
            }

            /// <summary>
            /// Returns the run's start position, FromM. NearRunLength returns its length instead.
            /// </summary>
            internal double NearRunFromM(Ixdavel.Core.Kl.NearRun run)
            {
                return run.FromM;
            }

            internal double CalcResultOf(ValueTuple<double, double> range)
            {
                return range.Item2 - range.Item1;
            }

            /// <summary>
            /// Returns only the group's third (bool) item, for filtering.
            /// </summary>
            internal bool LabelText(ValueTuple<List<ObjectId>, double, bool> group)
            {
                return group.Item3;
            }

            /// <summary>
            /// True for any non-empty text. A null string throws.
            /// </summary>
            internal bool HasText2(string text)
            {
                return text.Length > 0;
            }

            internal ObjectId KlLineIdH(KlLineRecord line)
            {
                return line.Id;
            }

            internal string KlLineNameH(KlLineRecord line)
            {
                return line.Name;
            }

            internal string KlLineNameI(KlLineRecord line)
            {
                return line.Name;
            }

            internal string EntryKey(KeyValuePair<string, CandidateGroup> entry)
            {
                return entry.Key;
            }

            /// <summary>
            /// Builds the text as key, member count, then every point, with fixed separators
            /// between them. The points are formatted through the PointFormatter delegate, which is
            /// created on first use.
            /// </summary>
            internal string DescribePointGroup(KeyValuePair<string, CandidateGroup> entry)
            {
                return entry.Key + StringTable.vH() + entry.Value.Members + StringTable.vH() + string.Join(StringTable.eu(), entry.Value.Points.Select(PointFormatter ?? (PointFormatter = new Func<Point2d, string>(Instance.FormatPoint))));
            }

            /// <summary>
            /// Rounds each coordinate to four decimals before applying the table's format, so
            /// 10.123456 is written as 10.1235. Math.Round rounds exact midpoints to even by
            /// default.
            /// </summary>
            internal string FormatPoint(Point2d point)
            {
                return Math.Round(point.X, 4).ToString(StringTable.aGt()) + StringTable.GetString149() + Math.Round(point.Y, 4).ToString(StringTable.aGt());
            }

            internal int PointCount(CandidateGroup group)
            {
                return group.Points.Count;
            }

            internal string KlLineNameJ(KlLineRecord line)
            {
                return line.Name;
            }

            /// <summary>
            /// Joins the group's object handles through Commands.SyncCallbacks.ObjectIdToName,
            /// which is created on first use over CableLayout.HandleOf. It then appends the length
            /// formatted by App.Num. LabelText builds the same text.
            /// </summary>
            internal string HasSpans(ValueTuple<List<ObjectId>, double> group)
            {
                return string.Join(StringTable.GetString223(), group.Item1.Select(Commands.SyncCallbacks.ObjectIdToName ?? (Commands.SyncCallbacks.ObjectIdToName = new Func<ObjectId, string>(CableLayout.HandleOf)))) + StringTable.Text710() + App.Num(group.Item2, StringTable.qB()) + StringTable.aWg();
            }

            internal ObjectId KlLineIdJ(KlLineRecord line)
            {
                return line.Id;
            }

            /// <summary>
            /// Accepts values strictly above 1e-05 up to and including 0.1. So 0.1 passes, while 0,
            /// 1e-05 and any negative value fail.
            /// </summary>
            internal bool IsSmallStep(double value)
            {
                return value > 1e-05 && value <= 0.1;
            }

            internal string LabelText(ValueTuple<List<ObjectId>, double> group)
            {
                return string.Join(StringTable.GetString223(), group.Item1.Select(Commands.SyncCallbacks.ObjectIdToName ?? (Commands.SyncCallbacks.ObjectIdToName = new Func<ObjectId, string>(CableLayout.HandleOf)))) + StringTable.Text710() + App.Num(group.Item2, StringTable.qB()) + StringTable.aWg();
            }

            /// <summary>
            /// Subtracts fixed constants from each coordinate before formatting and wraps the
            /// result in table strings. For example, X = 2262512.5 is written as 12.5.
            /// </summary>
            internal string FormatOffsetPoint(Point2d point)
            {
                return StringTable.afK() + (point.X - 2262500.0).ToString(StringTable.aGt()) + StringTable.eu() + (point.Y - 6192900.0).ToString(StringTable.aGt()) + StringTable.dd();
            }

            internal string FormatOffsetPointAlt(Point2d point)
            {
                return StringTable.afK() + (point.X - 2262500.0).ToString(StringTable.aGt()) + StringTable.eu() + (point.Y - 6192900.0).ToString(StringTable.aGt()) + StringTable.dd();
            }

            /// <summary>
            /// Keeps rows whose section is 0, 1 or 2, and any negative section. Section 3 and above
            /// are dropped.
            /// </summary>
            internal bool RowSectionBelowThree(RowEntry entry)
            {
                return entry.Row.Section < 3;
            }

            /// <summary>
            /// Picks one of two prefixes according to Enabled, then appends the row's What text.
            /// </summary>
            internal string RowLabel(RowEntry entry)
            {
                return (entry.Row.Enabled ? StringTable.GetString30() : StringTable.LookupString16320()) + entry.Row.What;
            }

            internal string PrefixVc(string text)
            {
                return StringTable.vc() + text;
            }

            internal string PoleMark(Ixdavel.Core.Placement.PlacedPole pole)
            {
                return pole.Mark;
            }

            /// <summary>
            /// Count() enumerates the group to produce the text "key, separator, member count".
            /// </summary>
            internal string GetGroupKey(IGrouping<string, Ixdavel.Core.Placement.PlacedPole> group)
            {
                return group.Key + StringTable.mW() + group.Count().ToString();
            }

            /// <summary>
            /// Works like WarningLines but uses PoleNumberLabel.BuildPoleLabel. Each warning is
            /// likewise mapped only when the result is enumerated.
            /// </summary>
            internal IEnumerable<string> PoleWarningLines(Ixdavel.Core.Placement.PlacedPole pole)
            {
                PoleNumberLabel label = new PoleNumberLabel();
                label.Pole4 = pole;
                return label.Pole4.Warnings.Select(new Func<string, string>(label.BuildPoleLabel));
            }

            internal int SupportCircuits(Ixdavel.Core.Reference.SupportInfo support)
            {
                return support.Circuits;
            }

            internal int SupportSheet(Ixdavel.Core.Reference.SupportInfo support)
            {
                return support.Sheet;
            }

            /// <summary>
            /// When Extra is null, one fixed table string takes its place. Otherwise a different
            /// prefix plus Extra is appended. The index is passed through unchanged.
            /// </summary>
            internal ValueTuple<string, int> SupportLabel(Ixdavel.Core.Reference.SupportInfo support, int index)
            {
                return (support.Mark + StringTable.mW() + support.TypeName + (support.Extra == null ? StringTable.GetString30() : StringTable.GetString53() + support.Extra), index);
            }

            internal double HeadColumnsAllMatch(ValueTuple<PoleRecord, double> x)
            {
                return x.Item2;
            }

            /// <summary>
            /// Pole numbers that int.TryParse rejects map to 0, so "12" gives 12 while "12a" or an
            /// empty number gives 0. Sorting by this key puts those numbers among the real zeros.
            /// </summary>
            internal int PoleNumberParsed(PoleRecord pole)
            {
                if (!int.TryParse(pole.Number, out int number))
                {
                    return 0;
                }
                return number;
            }

            internal PoleRecord HasTagKindX(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1;
            }

            /// <summary>
            /// Applies the same parse-or-zero rule to the pole half of a (pole, station) pair.
            /// </summary>
            internal int GetTupleWeight(ValueTuple<PoleRecord, double> x)
            {
                if (!int.TryParse(x.Item1.Number, out int number))
                {
                    return 0;
                }
                return number;
            }

            /// <summary>
            /// True when the pole has a SectionAfter value, or when its SlackAfter flag is set.
            /// </summary>
            internal bool FormatPoleTuple(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1.SectionAfter.HasValue || x.Item1.SlackAfter;
            }

            internal bool GetTupleDistance(ValueTuple<PoleRecord, double> x)
            {
                return x.Item1.FeedPoint;
            }

            /// <summary>
            /// Runs PaperModelSync.RunSync on the active document and reports a fixed message only
            /// when that call returns false.
            /// </summary>
            internal void ShowIfNoDocument()
            {
                if (!global::AcadTools.PaperModelSync.RunSync(Commands.Doc))
                {
                    Commands.Report(StringTable.LookupString16321());
                }
            }

            internal bool IsRemarkInfo(Remark remark)
            {
                return remark.Info;
            }

            internal string RemarkText(Remark remark)
            {
                return StringTable.GetString53() + remark.Text;
            }

            internal bool IsRemarkNotInfo(Remark remark)
            {
                return !remark.Info;
            }

            /// <summary>
            /// True only for remarks that are not informational and have been accepted. Both
            /// conditions must hold.
            /// </summary>
            internal bool IsAcceptedNonInfo(Remark remark)
            {
                return !remark.Info && remark.Accepted;
            }

            /// <summary>
            /// Rejects both unset and erased ids. IsNull is tested first.
            /// </summary>
            internal bool IsValidObjectId(ObjectId id)
            {
                return !id.IsNull && !id.IsErased;
            }

            internal bool IsRemarkAccepted(Remark remark)
            {
                return remark.Accepted;
            }

            internal int SpanSectionE(SpanRecord span)
            {
                return span.Section;
            }

            /// <summary>
            /// Spans with zero or one section use WireText. Spans with two or more sections use
            /// SpanWires.
            /// </summary>
            internal string SpanWireText(SpanRecord span)
            {
                if (span.Sections.Length <= 1)
                {
                    return span.WireText;
                }
                return span.SpanWires;
            }

            internal bool SpanTooLongF(SpanRecord span)
            {
                return span.TooLong;
            }

            /// <summary>
            /// A rejection replaces all warnings, so the result is then a one-element array.
            /// Otherwise the warnings are copied to an array, so later changes to Plan.Warnings do
            /// not alter what was returned.
            /// </summary>
            internal IEnumerable<string> RouteWarnings(Topology.RouteState state)
            {
                if (state.Plan.Rejection == null)
                {
                    return state.Plan.Warnings.ToArray();
                }
                return new string[] { state.Plan.Rejection };
            }

            /// <summary>
            /// Keeps text that does not start with one fixed table prefix. The comparison is
            /// ordinal.
            /// </summary>
            internal bool NotSpanPrefixed(string text)
            {
                return !text.StartsWith(StringTable.LookupString16322(), StringComparison.Ordinal);
            }

            internal int BuildSummaryRow(KeyValuePair<int, KlLineRecord> entry)
            {
                return entry.Key;
            }

            internal string LineNameF(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return circuit.LineName;
            }

            /// <summary>
            /// Describes a crossing from the support mark, the pole number and the check's angles.
            /// It numbers the entries from one, so index 0 becomes entry 1.
            /// </summary>
            internal ValueTuple<string, int> PairWithIndex(ValueTuple<PoleRecord, Ixdavel.Core.Reference.SupportInfo, Ixdavel.Core.Placement.NetworkRules.CrossingCheck> match, int index)
            {
                string text = StringTable.LookupString16323() + match.Item2.Mark + StringTable.LookupString16324() + match.Item1.Number + StringTable.Day() + match.Item3.Angles + StringTable.dd();
                return (text, index + 1);
            }

            /// <summary>
            /// Joins all of the crossing check's reasons with a fixed separator after the pole
            /// number.
            /// </summary>
            internal string HasSpans(ValueTuple<PoleRecord, Ixdavel.Core.Reference.SupportInfo, Ixdavel.Core.Placement.NetworkRules.CrossingCheck> match)
            {
                return StringTable.CQu() + match.Item1.Number + StringTable.mW() + string.Join(StringTable.Fc(), match.Item3.Reasons) + StringTable.GetString203();
            }

            internal IEnumerable<string> RouteWarningsAlt(Topology.RouteState state)
            {
                if (state.Plan.Rejection == null)
                {
                    return state.Plan.Warnings.ToArray();
                }
                return new string[] { state.Plan.Rejection };
            }

            internal string PrefixVcE(string text)
            {
                return StringTable.vc() + text;
            }

            internal bool IsConsumerKindZero(Ixdavel.Core.Loads.Consumer consumer)
            {
                return consumer.Kind == Ixdavel.Core.Loads.ConsumerKind.Household;
            }

            /// <summary>
            /// Matches the Motor, Welding and Heating kinds. Household and any other kind give
            /// false.
            /// </summary>
            internal bool IsConsumerKindDriven(Ixdavel.Core.Loads.Consumer consumer)
            {
                Ixdavel.Core.Loads.ConsumerKind kind = consumer.Kind;
                return kind == Ixdavel.Core.Loads.ConsumerKind.Motor || kind == Ixdavel.Core.Loads.ConsumerKind.Welding || kind == Ixdavel.Core.Loads.ConsumerKind.Heating;
            }

            internal bool HasTextE(string text)
            {
                return text.Length > 0;
            }

            internal string KlLineNameK(KlLineRecord line)
            {
                return line.Name;
            }

            /// <summary>
            /// Works on the objects already selected in the drawing. It falls back to asking for
            /// one entity when nothing is preselected, and passes the ids to CollectPeakLoads
            /// inside one committed transaction.
            /// </summary>
            internal void SelectAndApply()
            {
                Document doc = Commands.Doc;
                Database db = doc.Database;
                ProjectSettings cfg = ProjectSettings.Load(db);
                PromptSelectionResult implied = doc.Editor.SelectImplied();
                // A non-OK status, such as when nothing is preselected, gives an empty list, which
                // triggers the single-entity prompt below.
                List<ObjectId> ids = implied.Status == PromptStatus.OK ? implied.Value.GetObjectIds().ToList() : new List<ObjectId>();
                int changed;
                if (ids.Count == 0)
                {
                    PromptEntityResult picked = doc.Editor.GetEntity(StringTable.LookupString16326());
                    if (picked.Status != PromptStatus.OK)
                    {
                        // Cancelling the prompt ends the command without opening a transaction or
                        // showing a message.
                        return;
                    }
                    ids.Add(picked.ObjectId);
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    changed = Commands.CollectPeakLoads(db, tr, cfg, ids);
                    tr.Commit();
                }
                // Shows the changed count between two fixed strings when it is above zero.
                // Otherwise it shows a separate fixed message.
                App.Message((changed > 0) ? (StringTable.LookupString16328() + changed.ToString() + StringTable.LookupString16329()) : StringTable.LookupString16327());
            }

            internal int ConsumerCountC(Ixdavel.Core.Loads.Consumer consumer)
            {
                return consumer.Count;
            }

            internal ValueTuple<int, string> NumberAndLineF(Ixdavel.Core.Placement.RouteCircuit circuit)
            {
                return (circuit.Number, circuit.LineName);
            }

            internal bool IsPoleNotNullD(PoleRecord pole)
            {
                return pole != null;
            }

            internal PoleRecord PoleItself(PoleRecord pole)
            {
                return pole;
            }

            /// <summary>
            /// True when the pole has at least one consumer. The pole must be non-null.
            /// </summary>
            internal bool HasConsumersPole(PoleRecord pole)
            {
                return pole.Consumers.Count > 0;
            }

            /// <summary>
            /// Returns whatever Consumer.Clone produces, so the caller gets a separate Consumer
            /// instance to work with.
            /// </summary>
            internal Ixdavel.Core.Loads.Consumer CloneConsumer2(Ixdavel.Core.Loads.Consumer consumer)
            {
                return consumer.Clone();
            }
        }
    }
}
