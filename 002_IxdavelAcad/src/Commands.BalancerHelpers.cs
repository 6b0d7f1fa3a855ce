/*
 * Holds the helper objects behind the balancing, network-log and scheme commands. The balancer
 * context runs the cable balancer and formats reports: one comparing the stored baseline with a
 * proposed assignment of lines to buses and switch positions, and one describing a solved
 * scenario. Small matcher classes each capture one value in a field and expose a predicate for
 * LINQ filters over lines, transformers, feeders or substation results. The other classes read
 * drawing data through an open transaction: they gather texts from entities, scale polyline
 * vertices, describe line loads and endpoints, and load per-sheet peak loads in a transaction of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;

using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class BalancerContext
    {
        /// <summary>
        /// Returns the report text and the warnings joined into one string. The text shows the
        /// baseline evaluation (FirstResult/Result2 with BusIndex and work0) beside the evaluation
        /// of the given buses and works, followed by a list of changes, or a no-change message when
        /// nothing differs.
        /// </summary>
        internal (string, string) BuildComparisonReport(IReadOnlyDictionary<KlLineRecord, int> buses, IReadOnlyList<int> works)
        {
            var (first, second) = Network.EvaluateFixedBuses(ToObjectIdMap(buses), works);
            var changes = new List<string>();
            foreach (KlLineRecord line in lines)
            {
                // A line counts as changed only if it appears in both the proposed map and
                // BusIndex with different bus numbers, so lines missing from either map are left
                // out.
                if (buses.TryGetValue(line, out int bus) && BusIndex.TryGetValue(line.Id, out int oldBus) && bus != oldBus)
                    changes.Add($"{line.Name}{StringTable.mV()}{oldBus}{StringTable.sf()}{bus}{StringTable.BXf()}");
            }
            // Both bounds are checked so a works list shorter or longer than Network.Works cannot
            // index past either one.
            for (int i = 0; i < Network.Works.Count && i < works.Count; i++)
            {
                // Work values are 1-based positions in Inputs, so a value of 2 names Inputs[1].
                if (works[i] != Network.Works[i].Current)
                    changes.Add(Network.Works[i].Name + StringTable.BYm() + Network.Works[i].Inputs[works[i] - 1]);
            }
            string text = $"{StringTable.Drc()}{FormatComparison(Network, FirstResult, Result2, BusIndex, work0)}{StringTable.BYs()}{DescribeLoading(Network, FirstResult, Result2)}{StringTable.dl()}"
                + $"{StringTable.DrD()}{FormatComparison(Network, first, second, ToObjectIdMap(buses), works)}{StringTable.BYs()}{DescribeLoading(Network, first, second)}{StringTable.dl()}"
                + (changes.Count == 0 ? StringTable.DrE() : StringTable.Drd() + string.Join(StringTable.Fc(), changes) + StringTable.GetString203());
            // The formatter delegate is created on first use and kept in CachedLabelSelector for
            // later calls.
            var warnings = FindOverloadedTransformers(Network, first, second).Select(CachedLabelSelector ??= FormatFirstLoad).ToList();
            // A single general warning is added when either evaluated result reports any problem.
            if (first.Total.Problems.Count > 0 || second.Total.Problems.Count > 0)
                warnings.Add(StringTable.Dre());
            return (text, string.Join(StringTable.GetString53(), warnings));
        }

        /// <summary>
        /// Formats one overloaded transformer as its number and load, followed by the
        /// LoadingReference range (From to To) and its source.
        /// </summary>
        internal string FormatFirstLoad((int, double) load) =>
            $"{StringTable.DrF()}{load.Item1}{StringTable.GetString53()}{App.Num(load.Item2, StringTable.GetString342())}{StringTable.Drf()}"
            + $"{App.Num(LoadingReference.LoadingFrom, StringTable.eW())}{StringTable.td()}{App.Num(LoadingReference.LoadingTo, StringTable.eW())}"
            + $"{StringTable.DrG()}{LoadingReference.LoadingSource}{StringTable.GetString203()}";

        /// <summary>
        /// Runs the balancer with the given lines and works held fixed. On success it returns every
        /// line's bus, the chosen works and a summary. On failure it returns a null map, an
        /// unchanged copy of works and the balancer's message with its first letter capitalised and
        /// a full stop added.
        /// </summary>
        internal (Dictionary<KlLineRecord, int>, int[], string) SolveScenario(IReadOnlyDictionary<KlLineRecord, int> buses, IReadOnlyList<int> works, ISet<KlLineRecord> fixedLines, ISet<int> fixedWorks)
        {
            var resolver = new BusResolver { bus = buses };
            resolver.Outcome = Network.Balance(ToObjectIdMap(resolver.bus), works,
                new HashSet<ObjectId>(fixedLines.Select(l => l.Id)), fixedWorks, 20000L);
            if (resolver.Outcome.Nothing.Length > 0)
                return (null, works.ToArray(), char.ToUpper(resolver.Outcome.Nothing[0]) + resolver.Outcome.Nothing.Substring(1) + ".");

            // Lines the balancer left out of Outcome.Bus keep their input bus through ResolveBus.
            Dictionary<KlLineRecord, int> result = lines.ToDictionary(l => l, resolver.ResolveBus);
            // A non-exhaustive search reports how many combinations were evaluated out of the
            // total that CountCombinations gives for the same fixed sets. An exhaustive one
            // reports only the evaluated count.
            string search = !resolver.Outcome.Exhaustive
                ? $"{StringTable.Drg()}{resolver.Outcome.Evaluated}{StringTable.DrH()}{Network.CountCombinations(new HashSet<ObjectId>(fixedLines.Select(l => l.Id)), fixedWorks)}"
                : $"{StringTable.Drh()}{resolver.Outcome.Evaluated}{StringTable.DrI()}";
            // The chosen buses and works are evaluated again so that overloads are reported for
            // the solution itself, not for the input.
            var (first, second) = Network.EvaluateFixedBuses(resolver.Outcome.Bus, resolver.Outcome.Work);
            string overloads = string.Concat(FindOverloadedTransformers(Network, first, second).Select(CachedLabelSelectorAlt ??= FormatSecondLoad));
            return (result, resolver.Outcome.Work,
                $"{StringTable.Dri()}{search}{StringTable.GetString223()}{App.Num(resolver.Outcome.Seconds, StringTable.qB())}{StringTable.DrJ()}{overloads}{StringTable.Drj()}");
        }

        internal string FormatSecondLoad((int, double) load) =>
            $"{StringTable.DrK()}{load.Item1}{StringTable.LoadString17211()}{App.Num(load.Item2, StringTable.GetString342())}{StringTable.Drf()}"
            + $"{App.Num(LoadingReference.LoadingFrom, StringTable.eW())}{StringTable.td()}{App.Num(LoadingReference.LoadingTo, StringTable.eW())}"
            + $"{StringTable.DrG()}{LoadingReference.LoadingSource}{StringTable.Drk()}";
    }

    /// <summary>
    /// Pairs a balance outcome with the input bus map so ResolveBus can be passed as a ToDictionary
    /// selector.
    /// </summary>
    private sealed class BusResolver
    {
        public CableBalancer.BalanceOutcome Outcome;
        public IReadOnlyDictionary<KlLineRecord, int> bus;

        internal int ResolveBus(KlLineRecord line) =>
            Outcome.Bus.TryGetValue(line.Id, out int value) ? value : bus[line];
    }

    private sealed class PlanContext8
    {
        public KlPlan plan;

        internal bool HasMultipleLines(TpRecord record)
        {
            var matcher = new StartIdMatcher { Transformer = record };
            // Needs both a second transformer and at least two lines starting at this record; with
            // Transformer2 null, the lines are never counted.
            return matcher.Transformer.Transformer2 is not null && plan.Lines.Count(matcher.StartsAtTransformer) >= 2;
        }
    }

    private sealed class StartIdMatcher
    {
        public TpRecord Transformer;

        internal bool StartsAtTransformer(KlLineRecord line) => line.StartId == Transformer.Id;
    }

    private sealed class NetworkLogWriter
    {
        public KlPlan plan;
        public Transaction Transaction;
        public ProjectSettings Settings;

        internal bool HasLines(TpRecord record)
        {
            var matcher = new TransformerStartMatcher { Transformer = record };
            return plan.Lines.Any(matcher.StartsAtTransformer);
        }

        /// <summary>
        /// Appends the visible strings of an entity to holder.texts. Plain and multiline texts give
        /// one string each, and tables give one string per cell. Block references give their
        /// attribute values and then, through recursion, the texts of every entity in the block
        /// definition.
        /// </summary>
        internal void CollectEntityTexts(Entity entity, ref TextListHolder holder)
        {
            if (entity is DBText text)
            {
                holder.texts.Add(text.TextString);
                return;
            }
            if (entity is MText mtext)
            {
                holder.texts.Add(mtext.Text);
                return;
            }
            if (entity is Table table)
            {
                for (int row = 0; row < table.Rows.Count; row++)
                {
                    for (int col = 0; col < table.Columns.Count; col++)
                    {
                        // Any cell whose text cannot be read is skipped, so one bad cell does not
                        // stop the table.
                        try { holder.texts.Add(table.Cells[row, col].TextString); }
                        catch { }
                    }
                }
                return;
            }
            if (entity is BlockReference block)
            {
                foreach (ObjectId id in block.AttributeCollection)
                {
                    if (Transaction.GetObject(id, OpenMode.ForRead) is AttributeReference attribute)
                        holder.texts.Add(attribute.TextString);
                }
                foreach (ObjectId id in (BlockTableRecord)Transaction.GetObject(block.BlockTableRecord, OpenMode.ForRead))
                {
                    if (Transaction.GetObject(id, OpenMode.ForRead) is Entity child)
                        CollectEntityTexts(child, ref holder);
                }
            }
        }

        internal void WriteSubstationLog(string title, ref DbLogState state)
        {
            // Recalculates the whole database before NetCalc.Substations is read, so each log line
            // uses the current data.
            NetCalc.CalculateAll(state.db, Transaction, Settings);
            foreach (SubstationResult result in NetCalc.Substations)
            {
                state.log.AppendLine($"{StringTable.mu()}{title}{StringTable.mV()}{result.Name}{StringTable.LoadString11295()}{App.Num(result.BusKva, StringTable.qB())}{StringTable.bql()}{result.Check.Value}");
            }
        }
    }

    private sealed class PropertyFormatter
    {
        public TpRecord Transformer;

        /// <summary>
        /// Reads the property by reflection from Transformer.Ru, so the PropertyInfo must belong to
        /// that object's type.
        /// </summary>
        internal string FormatProperty(PropertyInfo property) =>
            $"{property.Name}{StringTable.QU()}{property.GetValue(Transformer.Ru)}";
    }

    private sealed class FeederIdMatcher
    {
        public KlLineRecord Line48;

        /// <summary>
        /// Feeders are matched by the handle string of the line's ObjectId, not by the ObjectId
        /// itself.
        /// </summary>
        internal bool MatchesFeeder(OneLineFeeder feeder) => feeder.Id == CableLayout.HandleOf(Line48.Id);
    }

    private sealed class TransformerStartMatcher
    {
        public TpRecord Transformer;

        internal bool StartsAtTransformer(KlLineRecord line) => line.StartId == Transformer.Id;
    }

    private sealed class LineDescriber
    {
        public NetworkCalculator calc;
        public ProjectSettings Settings;
        public Transaction Transaction;
        public KlPlan plan;
        public Func<KlLineRecord, string> NameFormatter;
        public Func<KlLineRecord, string> EndpointFormatter;
        public Func<KlLineRecord, VruRecord> VruResolver;

        /// <summary>
        /// Summarises a consumer group as power, power factor and current, plus the first load
        /// problem if any. An empty group returns a fixed message without calling the calculator.
        /// </summary>
        internal string DescribeLoad(IEnumerable<Consumer> list)
        {
            var consumers = list.ToList();
            if (consumers.Count == 0)
                return StringTable.DrL();
            LoadResult load = calc.Load(consumers, Settings.LoadMethod, Settings.GrowthPercent);
            // This is the three-phase current formula I = P / (√3 · U · cosφ) with U = 0.4, so 100
            // kW at cosφ 0.92 gives 100 / 0.6374 ≈ 156.9. A power factor of zero or less gives 0
            // instead of dividing by zero.
            double current = load.CosPhi > 0d ? load.Kw / (Math.Sqrt(3d) * 0.4 * load.CosPhi) : 0d;
            return $"{load.Kw.ToString(StringTable.qB())}{StringTable.GetString10837()}{load.CosPhi.ToString(StringTable.tl())}{StringTable.GetString223()}{current.ToString(StringTable.qB())}{StringTable.vF()}"
                + (load.Problems.Count > 0 ? StringTable.Drl() + load.Problems[0] + StringTable.dd() : StringTable.GetString30());
        }

        /// <summary>
        /// Shows the name of the reserve line when the plan finds one, otherwise a fixed
        /// placeholder.
        /// </summary>
        internal string DescribeLine(KlLineRecord line) =>
            $"{line.Name}{StringTable.DrM()}{CableLayout.TerminalText(Transaction, line.StartId, StringTable.GetString30())}{StringTable.Drm()}{line.Bus}{StringTable.GetString10912()}{plan.Line(line.ReserveId)?.Name ?? StringTable.XD()}{StringTable.dd()}";

        internal string DescribeEndpoint(KlLineRecord line)
        {
            VruRecord vru = DistributionBoard.Read(Transaction, line.EndId);
            // Uses the distribution board title when a board record can be read at the line's end,
            // otherwise the line's stored EndText.
            return line.Name + StringTable.sf() + (vru != null ? DistributionBoard.Title(vru) : line.EndText);
        }

        internal VruRecord ReadEndVru(KlLineRecord line) => DistributionBoard.Read(Transaction, line.EndId);
    }

    private sealed class EndpointIdMatcher
    {
        public ObjectId EndpointId;

        internal bool EndsAtId(KlLineRecord line) => line.EndId == EndpointId;

        internal bool StartsAtId(KlLineRecord line) => line.StartId == EndpointId;
    }

    private sealed class LineNameMatcher4
    {
        public string name;

        internal bool HasName(KlLineRecord line) => line.Name == name;
    }

    private sealed class LineMatchContext
    {
        public KlLineRecord Line49;
        public CalcNode node;

        /// <summary>
        /// Node tags are a fixed prefix followed by the line's handle, so only the node built for
        /// this exact line matches.
        /// </summary>
        internal bool MatchesNodeTag(CalcNode candidate) => candidate.Tag == StringTable.CLU() + CableLayout.HandleOf(Line49.Id);

        internal bool EndsAtNode(SegmentResult segment) => segment.ToId == node.Id;
    }

    private sealed class ParameterTable
    {
        public Dictionary<string, Dictionary<string, (double, double)>> Values;
    }

    private sealed class ParameterLookup
    {
        public string mode;
        public ParameterTable Table;

        /// <summary>
        /// A mode missing from Table.Values throws, while a key missing within the mode only gives
        /// the key with a not-found marker.
        /// </summary>
        internal string FormatParameter(string key)
        {
            if (!Table.Values[mode].TryGetValue(key, out var value))
                return key + StringTable.DrN();
            return $"{key}{StringTable.GetString53()}{value.Item1.ToString(StringTable.qB())}{StringTable.LoadString11306()}{value.Item2.ToString(StringTable.qB())}{StringTable.vF()}";
        }
    }

    private sealed class LineNameMatcher5
    {
        public string Name7;

        internal bool HasLineName(KlLineRecord line) => line.Name == Name7;
    }

    private sealed class VruNameMatcher
    {
        public string Text3;

        /// <summary>
        /// string.Contains(string) compares ordinally, so the match is case-sensitive.
        /// </summary>
        internal bool TitleContains(VruRecord vru) => DistributionBoard.Title(vru).Contains(Text3);
    }

    private sealed class SchemeLinesContext
    {
        public Transaction Transaction;

        internal VruRecord ReadVru(ObjectId id) => DistributionBoard.Read(Transaction, id);
    }

    private sealed class SingleLineFilter
    {
        public CableBalancer Network;
        public TpRecord Transformer;

        internal bool IsSingleLine(KlLineRecord line) => Network.Single.Contains(line.Id);

        internal bool IsSingleLineAgain(KlLineRecord line) => Network.Single.Contains(line.Id);

        internal bool MatchesTransformer(SubstationResult result) => result.Id == CableLayout.HandleOf(Transformer.Id);

        internal bool MatchesTransformerAgain(SubstationResult result) => result.Id == CableLayout.HandleOf(Transformer.Id);
    }

    private sealed class CalcContext3
    {
        public CableBalancer Network;
        public TpRecord Transformer;
        public Dictionary<ObjectId, int> BusBaseline;
        public List<int> work0;

        internal bool IsSingleLine(KlLineRecord line) => Network.Single.Contains(line.Id);

        internal bool MatchesTransformer(SubstationResult result) => result.Id == CableLayout.HandleOf(Transformer.Id);

        internal bool MatchesTransformerAgain(SubstationResult result) => result.Id == CableLayout.HandleOf(Transformer.Id);

        /// <summary>
        /// Counts every difference from the baseline: each line whose bus differs from BusBaseline
        /// plus each work that differs from work0 at the same index. Two moved lines and one
        /// switched work give 3. BusBaseline must hold every key in outcome.Bus, and work0 must be
        /// at least as long as outcome.Work.
        /// </summary>
        internal int CountChanges(CableBalancer.BalanceOutcome outcome) =>
            outcome.Bus.Count(pair => pair.Value != BusBaseline[pair.Key])
            + outcome.Work.Where((work, index) => work != work0[index]).Count();

        internal bool IsSingleLineAgain(KlLineRecord line) => Network.Single.Contains(line.Id);
    }

    private sealed class PolylineReader
    {
        public Transaction Transaction;
        public double MillimetersPerUnit;
        public KlPlan plan;
        public Func<ObjectId, string> NameFormatter;

        /// <summary>
        /// Returns the polyline's vertices multiplied by MillimetersPerUnit, or an empty list when
        /// the id does not open as a Polyline.
        /// </summary>
        internal List<Point2d> ReadPolylinePoints(ObjectId id)
        {
            var scaler = new PolylinePointScaler { Reader = this };
            scaler.Polyline = Transaction.GetObject(id, OpenMode.ForRead) as Polyline;
            if (scaler.Polyline is null)
                return new List<Point2d>();
            return Enumerable.Range(0, scaler.Polyline.NumberOfVertices).Select(scaler.ScaledPoint).ToList();
        }

        /// <summary>
        /// Uses the plan line's name when there is one, otherwise the handle; a null plan also
        /// falls back to the handle.
        /// </summary>
        internal string DescribeObject(ObjectId id) => plan?.Line(id)?.Name ?? CableLayout.HandleOf(id);
    }

    private sealed class PolylinePointScaler
    {
        public Polyline Polyline;
        public PolylineReader Reader;

        internal Point2d ScaledPoint(int index)
        {
            Point2d point = Polyline.GetPoint2dAt(index);
            // Both coordinates are scaled by the same factor, so (10, 2.5) with a factor of 1000
            // becomes (10000, 2500).
            return new Point2d(point.X * Reader.MillimetersPerUnit, point.Y * Reader.MillimetersPerUnit);
        }
    }

    private sealed class TrenchIdMatcher5
    {
        public TrenchRecord Trench21;

        internal bool MatchesTrench(TrenchRecord trench) => trench.Id == Trench21.Id;
    }

    private sealed class NzStoreFilter
    {
        public OpenCloseTransaction Transaction;

        /// <summary>
        /// True only for an unerased object of the expected DXF class whose stored data holds the
        /// expected value under the kind key.
        /// </summary>
        internal bool HasStoredKind(ObjectId id)
        {
            // The class and erased state are checked from the id before anything is opened, so
            // other objects are never read.
            if (!id.IsErased && id.ObjectClass.DxfName == StringTable.fn())
            {
                Dictionary<string, string> data = NzStore.Read(Transaction, Transaction.GetObject(id, OpenMode.ForRead));
                // A null result from NzStore.Read gives a null lookup, so the comparison is false.
                return data?.GetValueOrDefault(StringTable.Nw()) == StringTable.aPH();
            }
            return false;
        }
    }

    private sealed partial class ProjectDataLoader
    {
        public string[] ExcludedNames;
        public List<Dictionary<string, object>> Rows;
        public string[] names;

        /// <summary>
        /// True when the row's string value is one of ExcludedNames.
        /// </summary>
        internal bool BuildSummary(Dictionary<string, object> row) => ExcludedNames.Contains(GetStringValue(row));

        internal bool HasRowNamed(string name)
        {
            var matcher = new ValueMatcher { expectedValue = name };
            return Rows.Any(matcher.Matches);
        }

        /// <summary>
        /// Loads the settings and collects peak loads for names in a transaction of its own, which
        /// is committed before the result is returned and then disposed by the using block.
        /// </summary>
        internal Dictionary<string, Dictionary<string, (double, double)>> LoadSheets(ref HouseContext2 context)
        {
            using (var tr = context.Database2.TransactionManager.StartTransaction())
            {
                var result = CollectPeakLoads(context.Database2, tr, ProjectSettings.Load(context.Database2), names);
                tr.Commit();
                return result;
            }
        }
    }
}
