using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>
/// The small state objects the cable-line methods build their filters and steps on: each holds
/// the values its method sets and answers the questions the method asks of a line, node or run.
/// </summary>
public static partial class CableLayout
{
    // ─── Нагрузки ВРУ (FedLoad, CollectConsumers) ─────────────────────────

    private sealed class FedLoadContext
    {
        public VruRecord vru;
        public Transaction transaction;

        /// <summary>A line leaving this board that has a far end.</summary>
        internal bool StartsAtVruWithEnd(KlLineRecord l) => l.StartId == vru.Id && !l.EndId.IsNull;

        /// <summary>The board a line feeds, by its title; the line's own end text when the end is no board.</summary>
        internal string DescribeEndVruLabel(KlLineRecord l)
            => DistributionBoard.Read(transaction, l.EndId) is { } v ? VruTitle(v) : l.EndText;
    }

    private sealed class ConsumerCollectContext
    {
        public ObjectId vruId;

        internal bool StartsAtVruId(KlLineRecord l) => l.StartId == vruId;
    }

    // ─── Входы расчёта (BuildInputsFor, BuildCalcInputs) ──────────────────

    private sealed class InputsForContext
    {
        public ObjectId lineId;
        public KlPlan plan;
        public HashSet<ObjectId> upstreamIds;

        /// <summary>A line leaving a board upstream of the given line (the given line included).</summary>
        internal bool IsUpstreamOrNull(KlLineRecord l) => l.Id == lineId || upstreamIds.Contains(l.StartId);
    }

    private sealed class EndVruOnlyFilter
    {
        public ObjectId vruId2;

        internal bool EndsAtVruOnly(KlLineRecord l) => l.EndId == vruId2;
    }

    private sealed class BuildContext
    {
        public ProjectSettings settings;
        public Transaction transaction;
        public KlPlan plan;
        public bool normalOnly;
        public HashSet<ObjectId> heads;
        public HashSet<ObjectId> byInputs;

        /// <summary>A line from a substation to a board input (input 1 or 2 of the board).</summary>
        internal bool IsBoundLine(KlLineRecord l)
            => l.VruInput is 1 or 2
               && FeedChecks.Read(transaction, l.StartId) != null
               && DistributionBoard.Read(transaction, l.EndId) != null;

        /// <summary>Normal mode: every line bound to a board input is a source of its own input.</summary>
        internal bool IsInputLine(KlLineRecord l) => IsBoundLine(l);

        /// <summary>Post-emergency mode: each bound input line in turn is the one switched off.</summary>
        internal bool IsNormalInput(KlLineRecord l) => IsBoundLine(l);

        /// <summary>
        /// The calculation input of a line fed from a substation, with the line's feeder apparatus,
        /// the transformer of its bus and the project's calculation settings; the suffix names the
        /// mode (empty in normal mode).
        /// </summary>
        internal CalcInput BuildCalcInput(KlLineRecord line, TpRecord tp, string suffix)
        {
            var feeder = line.Feeder;
            var breaker = NetCalc.Reference.Breakers.FirstOrDefault(b => b.Key == feeder.CatalogKey);
            return new CalcInput
            {
                LineName = line.Name + suffix + StringTable.Qv() + tp.Name,
                LineKey = StringTable.CLU() + HandleOf(line.Id),
                SourceId = tp.Id.Handle.ToString(),
                Kind = StringTable.TpKind(),
                Method = settings.LoadMethod,
                Transformer = tp.TransformerOf(line.Bus),
                BusSection = tp.Transformer2 != null && line.Bus == 2 ? 2 : 1,
                ApparatusType = feeder.ApparatusType, Fuse = feeder.IsFuse, NominalA = feeder.NominalA,
                TripA = feeder.TripA, Curve = feeder.Curve, InstantaneousA = feeder.InstantaneousA,
                Unz = feeder.Unz, UnzA = feeder.UnzA, UnzK = feeder.UnzK, UnzTimeS = feeder.UnzTimeS,
                InstantSpread = NetCalc.Reference.SpreadFor(breaker?.Name),
                MakerCurve = NetCalc.Reference.CurveFor(breaker),
                InstantFromCatalog = NetCalc.CatalogInstant(feeder),
                LossLimitPercent = settings.LossLimitPercent,
                LossLimitSource = settings.LossLimitPercent is not null ? StringTable.cBd() : null,
                ShortCircuitTempC = settings.ShortCircuitTempC, DeltaUTempC = settings.DeltaUTempC,
                GrowthPercent = settings.GrowthPercent, LightWireSection = settings.LightSection,
            };
        }
    }

    private sealed class DownstreamContext2
    {
        public BuildContext owner5;
        public KlLineRecord down;

        /// <summary>Every other bound input line (within the asked heads) is recomputed with the failed line off.</summary>
        internal bool IsDownstreamInput(KlLineRecord l)
            => l.Id != down.Id && owner5.IsBoundLine(l)
               && (owner5.heads == null || owner5.heads.Contains(l.Id));
    }

    // ─── Проверки защиты (AttachToOverhead, AddProtectionChecks) ──────────

    private sealed class NodeLineFilter
    {
        public CalcNode node;

        /// <summary>A cable line starting at the board this service node stands for.</summary>
        internal bool StartsAtNode(KlLineRecord l) => !l.StartId.IsNull && HandleOf(l.StartId) == node.Id;
    }

    private sealed class CurrentFilter
    {
        public double currentA;

        internal bool IsAboveCurrent(double v) => v > currentA;
    }

    private sealed class SegmentToNodeFilter
    {
        public CalcNode hostNode;

        internal bool EndsAtHostNode(SegmentResult seg) => seg.ToId == hostNode.Id;
    }

    private sealed class NodeSegmentFilter
    {
        public CalcNode node;

        internal bool EndsAtNode(SegmentResult seg) => seg.ToId == node.Id;

        /// <summary>A device node (tagged with the device prefix) hanging directly below this node.</summary>
        internal bool IsParentOfTag(CalcNode n)
            => n.ParentId == node.Id && n.Tag.StartsWith(StringTable.DeviceTagPrefix(), StringComparison.Ordinal);
    }

    private sealed class LineWork
    {
        public KlLineRecord line;
        public List<(double, double)> upstream;

        /// <summary>
        /// Adds the resistance and reactance of a node's wire over its length (ohm per km times
        /// km); a node without wire data adds nothing.
        /// </summary>
        internal void AddUpstreamImpedance(CalcNode node)
        {
            if (node.Wire == null || node.LengthM <= 0) return;
            var km = node.LengthM / 1000.0;
            var x = node.Phases == 3 ? node.Wire.X0FourCore : node.Wire.X0TwoCore;
            upstream.Add((node.Wire.R20 * km, x * km));
        }

        internal bool MatchesLineBreaker(BreakerInfo b) => b.Key == line.Feeder.CatalogKey;
    }

    // ─── Спецификация (Kl.Spec) ───────────────────────────────────────────

    private sealed class PairContext2
    {
        public KlLineRecord line;
        public KlLineRecord pair;

        internal bool ContainsBothLines(TrenchRecord t) => t.Members.Contains(line.Id) && t.Members.Contains(pair.Id);
    }

    private sealed class LayingFilter
    {
        public Func<LinePiece, bool> skip;

        /// <summary>A piece laid in the earth (in the ground or in a pipe) that the caller does not skip.</summary>
        internal bool IsEarthLaid(LinePiece p) => LayingKinds.InEarth(p.Laying.Kind) && (skip == null || !skip(p));
    }

    private sealed class InstallationResolver
    {
        public Func<KlLineRecord, bool> lineFilter;
        public KlReference Reference4;
        public KlNorms Norms;
        public List<InstallationInfo> sections;

        internal bool PassesLineFilter(KlLineRecord l) => lineFilter == null || lineFilter(l);

        /// <summary>The section with this title, added at the end when there is none yet.</summary>
        internal InstallationInfo FindOrAddInstallation(string title)
        {
            var found = sections.FirstOrDefault(i => i.Title == title);
            if (found != null) return found;
            found = new InstallationInfo { Title = title };
            sections.Add(found);
            return found;
        }

        internal string CableTextOrDefault(KlLineRecord l) => l.CableText(Reference4);
    }

    private sealed class PipeGroupContext
    {
        public IGrouping<string, PipeRun> Group2;

        /// <summary>Reserve pipes of a closed crossing with the pipe of this group.</summary>
        internal bool MatchesClosedGroup(ReservePipes r) => r.Closed && r.Pipe?.Key == Group2.Key;

        /// <summary>Free reserve pipes in open trench with the pipe of this group.</summary>
        internal bool MatchesOpenGroup(ReservePipes r) => !r.Closed && r.Pipe?.Key == Group2.Key;
    }

    // ─── Подбор аппарата защиты линии ─────────────────────────────────────

    /// <summary>The line whose protection is chosen, with the plan, calculator and caches its trials share.</summary>
    private sealed partial class CalcContext
    {
        public Database Database;
        public Transaction Transaction;
        public ProjectSettings Settings;
        public ObjectId lineId;
        public Func<BreakerInfo, bool> only;
        public bool? unzEnabled;
        public KlPlan plan;
        public KlLineRecord line;
        public string tag;
        public NetworkCalculator calc;
        public FeederData original;
        public Func<CalcInput, bool> CachedInputPredicate;
        public Func<CalcNode, bool> CachedNodePredicate;
        public Func<CalcNode, bool> CachedNodeTagPredicate;
    }

    // ─── Подбор сечений по цепочке линий ──────────────────────────────────

    private sealed partial class MassPickContext
    {
        public Database Database;
        public Transaction Transaction;
        public ProjectSettings Settings;
        public KlPlan plan;
        public List<KlLineRecord> order;
        public Dictionary<ObjectId, MassPickRow> rows;

        /// <summary>Length of a line's polyline in metres; 0 when it is gone or not a polyline.</summary>
        internal double PolylineLengthInMetres(ObjectId lineId)
            => !lineId.IsNull && !lineId.IsErased && Transaction.GetObject(lineId, OpenMode.ForRead) is Polyline pl
                ? pl.Length * (Settings.MetersPerUnit ?? 1.0) : 0;

        /// <summary>
        /// The line is fed from the head through at most 20 lines of the chain (each line starting
        /// where the one before it ends); the cap keeps a closed loop from spinning forever.
        /// </summary>
        internal bool IsConnectedWithin20(KlLineRecord line, KlLineRecord head)
        {
            var current = line;
            for (int i = 0; i < 20 && current != null; i++)
            {
                if (!current.StartId.IsNull && current.StartId == head.EndId) return true;
                var c = current;
                current = plan.Lines.FirstOrDefault(l => !l.EndId.IsNull && l.EndId == c.StartId);
            }
            return false;
        }
    }

    private sealed partial class PlanTrenchKey
    {
        /// <summary>Names of the trench's sections in this slot; the slot number (from 1) when it has none.</summary>
        internal string BuildSectionLabels(int slot)
        {
            var names = plan.Sections.Where(x => x.TrenchId == TrenchId8 && x.Slot == slot)
                .Select(x => x.Name).Where(n => n.Length > 0).Distinct().ToList();
            return names.Count > 0 ? string.Join(StringTable.GetString223(), names)
                : (slot + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
