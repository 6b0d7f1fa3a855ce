/*
 * Decides which poles of a tree of overhead-line nodes get grounded and why, and which nodes get a
 * grounding-device mark. Nodes link to their parent by ParentId, and a node without a parent is a
 * substation root. Both entry points build a parent-to-children map and treat a node with no
 * children, or only service-pole children, as a feed end. Decide runs fixed passes over one shared
 * table of decisions: direct triggers, a distance check near poles with service drops, and a
 * service-pole distance check, with an interval walk from each root run before and after the last
 * two. A designer's "не заземлять" mark turns each grounding made through the Ground helper into a
 * recorded proposal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Grounding decision for one pole. A pole is grounded when TKP 339-2022 / TKP 385-2022
    /// require it or the designer marked it manually. Pure logic, no COM.
    /// </summary>
    public sealed class GroundDecision
    {
        public string Id { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public bool Ground { get; set; }
        /// <summary>
        /// Span length summed from the nearest grounded pole up the tree, reset to 0 at a grounded
        /// pole; the interval walk writes it.
        /// </summary>
        public double DistanceToPreviousM { get; set; }
        /// <summary>
        /// The Ground helper adds reasons without duplicates, but the substation and manual reasons
        /// are added directly.
        /// </summary>
        public List<string> Reasons { get; } = new List<string>();
    }

    public static class GroundingRules
    {
        private static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

        public const string SrcInterval = "ТКП 339-2022 п. 5.2.7.9; ТКП 385-2022 п. 14.3.1";

        public const string SrcImportant = "ТКП 339-2022 п. 5.2.7.9 (1); ТКП 385-2022 п. 14.3.1";

        public const string SrcEndService = "ТКП 339-2022 п. 5.2.7.9 (2); ТКП 385-2022 п. 14.3.1";

        public const string SrcServicePole = "ТКП 385-2022 п. 14.3.1";

        public const string SrcCrossing = "ТКП 339-2022 п. 5.2.7.5; ТКП 385-2022 п. 14.3.1";

        public const string SrcFirst = "ТКП 339-2022 п. 5.2.7.10 (зажимы для переносного "
            + "заземления или УЗ ВЛИ в начале магистрали)";

        public const string SrcUz = "ТКП 339-2022 п. 5.2.7.10; СТП 33240.20.186-19, лист 5";

        private static string A(double b)
        {
            // Keeps at most one decimal in Russian format: 12.34 gives "12,3" and 150 gives "150".
            return b.ToString("0.#", Ru);
        }

        public static string SrcEnd => Norms385.L(Norms385.GroundingAtEnd385_141);

        /// <summary>Якоря заземлений магистрали по 141713-16: начало магистрали (голова-ответвление, первый опорный столб, оба у ЦТП) и концевые опорные столбы — где проставляется устройство заземления на схеме.</summary>
        public static Dictionary<string, string> UzDevices(IReadOnlyList<GroundNode> nodes)
        {
            // Maps each parent Id to its direct children; roots appear only as keys.
            Dictionary<string, List<GroundNode>> children = nodes.Where(n => n.ParentId != null)
                .GroupBy(n => n.ParentId!)
                .ToDictionary(g => g.Key, g => g.ToList());
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (GroundNode node in nodes)
            {
                // Roots and service poles never receive a mark.
                if (node.ParentId == null || node.IsServicePole)
                {
                    continue;
                }
                // The branches are checked in order, so a node gets at most one mark: a first pole
                // that is also a crossing gets 19.
                if (node.IsFirstFromTp)
                {
                    result[node.Id] = Ixdavel.Core.Reference.Ntd.Mark141713(19);
                }
                else if (node.Crossing)
                {
                    result[node.Id] = Ixdavel.Core.Reference.Ntd.Mark141713(18);
                }
                else if (LeavesNoGroundedFeed(node))
                {
                    result[node.Id] = Ixdavel.Core.Reference.Ntd.Mark141713(20);
                }
            }
            return result;

            bool LeavesNoGroundedFeed(GroundNode node)
            {
                // True for a node with no children or with only service-pole children.
                return !children.TryGetValue(node.Id, out List<GroundNode>? ch)
                    || ch.All(c => c.IsServicePole);
            }
        }

        /// <summary>Решение о заземлении столбов: проверки ТКП 339-2022 (п. 5.2.7.8-5.2.7.11) и конструктивные указания ТКП 385-2022 (п. 9.5.9.10-9.5.9.13).</summary>
        public static List<GroundDecision> Decide(IReadOnlyList<GroundNode> nodes, GroundingOptions o)
        {
            // ToDictionary throws on a duplicate Id, and each later byId lookup throws if a
            // ParentId names no node in the list.
            Dictionary<string, GroundNode> byId = nodes.ToDictionary(n => n.Id);
            Dictionary<string, List<GroundNode>> children = nodes.Where(n => n.ParentId != null)
                .GroupBy(n => n.ParentId!).ToDictionary(g => g.Key, g => g.ToList());
            List<GroundNode> services = nodes.Where(n => n.ParentId == null).ToList();

            Dictionary<string, GroundDecision> dec = nodes.ToDictionary(n => n.Id, n => new GroundDecision
            {
                Id = n.Id, Number = n.Number,
            });

            foreach (GroundNode node in nodes)
            {
                // Roots are grounded without the Ground helper, so a manual refusal cannot clear
                // them; this also makes every upward walk below stop at a root at the latest.
                if (node.ParentId == null)
                {
                    dec[node.Id].Ground = true;
                    dec[node.Id].Reasons.Add("заземление трансформаторной подстанции (ЗТП)");
                    continue;
                }
                // The manual mark sets Ground directly; the following checks may still add rule
                // reasons.
                if (node.Manual == "заземлить")
                {
                    dec[node.Id].Ground = true;
                    dec[node.Id].Reasons.Add("решение проектировщика");
                }
                if (node.IsFirstFromTp && o.GroundFirstPole)
                {
                    Ground(node, "первый опорный столб линии");
                }
                if (node.ImportantBuilding)
                {
                    Ground(node, SrcImportant);
                }
                if (node.Crossing)
                {
                    Ground(node, SrcCrossing);
                }
                // Only feed ends that are not service poles go on to the end checks below.
                if (!Grounded(node) || node.IsServicePole)
                {
                    continue;
                }
                // A feed end that is not a branch end is always grounded.
                if (!node.IsBranchEnd)
                {
                    Ground(node, SrcInterval + SrcImportant + SrcEnd + Norms385.CrossRef());
                    continue;
                }
                // The 0.005 m tolerance keeps rounding noise from triggering: with a 40 m limit, a
                // 40.004 m branch is not over it.
                if (node.BranchLengthM > o.BranchRepeatLengthM + 0.005)
                {
                    Ground(node, "длина ответвления " + A(node.BranchLengthM) + " м превышает "
                        + A(o.BranchRepeatLengthM) + " м - в конце ответвления и в промежутках его "
                        + "основной магистрали по заземляемым столбам " + SrcEnd + Norms385.CrossRef());
                    continue;
                }
                if (node.HasServiceDrops)
                {
                    Ground(node, SrcImportant);
                }
            }

            // This first interval walk can ground poles that the checks below then treat as
            // grounded.
            foreach (GroundNode s in services)
            {
                DistanceAlong(s, 0);
            }

            // For each grounded feed end with service drops, walks toward the root until it
            // reaches a grounded pole, looking for an ungrounded pole to ground within
            // EndDistanceM.
            foreach (GroundNode node in nodes.Where(n => n.ParentId != null))
            {
                if (!Grounded(node) || !node.HasServiceDrops || node.IsServicePole)
                {
                    continue;
                }
                double toEnd = 0;
                GroundNode from = byId[node.ParentId!];
                GroundNode? anchor = null;
                double anchorDist = 0;
                GroundNode last = node;
                while (true)
                {
                    // LengthM is the span from a pole to its parent, so toEnd is the distance from
                    // the feed end to from.
                    toEnd += last.LengthM;
                    if (dec[from.Id].Ground)
                    {
                        break;
                    }
                    // Each qualifying step overwrites anchor, so it ends as the farthest
                    // ungrounded pole within the limit. With a 100 m limit and spans 40, 50, 30 up
                    // to a grounded pole, toEnd runs 40, 90, 120, and the pole at 90 m becomes the
                    // anchor.
                    if (toEnd <= o.EndDistanceM + 0.005)
                    {
                        anchor = from;
                        anchorDist = toEnd;
                    }
                    if (from.ParentId == null)
                    {
                        break;
                    }
                    last = from;
                    from = byId[from.ParentId];
                }
                // A grounded pole already within the limit satisfies the rule.
                if (dec[from.Id].Ground && toEnd <= o.EndDistanceM + 0.005)
                {
                    continue;
                }
                if (anchor != null)
                {
                    Ground(anchor, "в пределах " + A(o.EndDistanceM) + " м от опоры " + node.Number
                        + " с вводами в здания (фактически " + A(anchorDist) + " м) " + SrcEndService);
                }
                else
                {
                    // Only a warning is recorded; nothing is grounded.
                    dec[node.Id].Reasons.Add("ответвление с вводами: в "
                        + A(o.EndDistanceM) + " м от его столба нет заземляемого - проверьте трассу");
                }
            }

            foreach (GroundNode node in nodes.Where(n => n.IsServicePole))
            {
                if (dec[node.Id].Ground)
                {
                    continue;
                }
                // Sums spans upward until the first grounded pole, or the root, which the first
                // pass grounded.
                double toGround = 0;
                GroundNode cur = node;
                while (cur.ParentId != null)
                {
                    toGround += cur.LengthM;
                    cur = byId[cur.ParentId];
                    if (dec[cur.Id].Ground)
                    {
                        break;
                    }
                }
                // With a 100 m limit, a service pole 100.004 m from a grounded pole stays
                // ungrounded, while 100.01 m grounds it.
                if (toGround > o.ServicePoleDistanceM + 0.005)
                {
                    Ground(node, "служебный столб (заходит в РУ) - ближайший заземляемый столб находится на "
                        + A(toGround) + " м, не ближе " + A(o.ServicePoleDistanceM) + " м " + SrcServicePole);
                }
            }

            // A second walk so that DistanceToPreviousM reflects groundings added by the passes
            // above; it can itself add interval groundings.
            foreach (GroundNode s in services)
            {
                DistanceAlong(s, 0);
            }

            // Decisions come back in the order of the input list.
            return nodes.Select(n => dec[n.Id]).ToList();

            bool Grounded(GroundNode node)
            {
                return !children.TryGetValue(node.Id, out List<GroundNode>? ch)
                    || ch.All(c => c.IsServicePole);
            }

            void Ground(GroundNode node, string reason)
            {
                GroundDecision d = dec[node.Id];
                // A refused pole keeps Ground unchanged and gets a single proposal reason, so
                // callers that re-check dec[...].Ground see it as still ungrounded.
                if (node.Manual == "не заземлять")
                {
                    if (!d.Reasons.Contains("заземлить (1/2) - предложение ТРМ: " + reason))
                    {
                        d.Reasons.Add("заземлить (1/2) - предложение ТРМ: " + reason);
                    }
                    return;
                }
                d.Ground = true;
                if (!d.Reasons.Contains(reason))
                {
                    d.Reasons.Add(reason);
                }
            }

            void DistanceAlong(GroundNode node, double d)
            {
                // d is the distance accumulated since the last grounded pole; a grounded pole
                // restarts it at 0.
                if (dec[node.Id].Ground)
                {
                    d = 0;
                }
                dec[node.Id].DistanceToPreviousM = d;
                if (!children.TryGetValue(node.Id, out List<GroundNode>? ch))
                {
                    return;
                }
                foreach (GroundNode child in ch)
                {
                    // With IntervalM 200, a pole at d = 150 whose child span is 60 reaches 210 >
                    // 200.005, so the pole is grounded and the child starts at 60. Roots and
                    // service-pole children never trigger this.
                    if (!dec[node.Id].Ground && node.ParentId != null
                        && d + child.LengthM > o.IntervalM + 0.005 && !child.IsServicePole)
                    {
                        Ground(node, "пролёт от предыдущего не заземляемого столба составил "
                            + A(o.IntervalM) + " м и больше " + A(d + child.LengthM) + " м " + SrcCrossing);
                        // The reset happens only if the grounding succeeded; a refused pole keeps
                        // counting, and siblings visited later see the reset d.
                        if (dec[node.Id].Ground)
                        {
                            d = 0;
                            dec[node.Id].DistanceToPreviousM = 0;
                        }
                    }
                    DistanceAlong(child, d + child.LengthM);
                }
            }
        }
    }
}
