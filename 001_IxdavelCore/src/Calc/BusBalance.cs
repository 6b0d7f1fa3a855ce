using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc
{
    /// <summary>Phase balancing between two busbars: chooses one option per group so the
    /// score of the two buses is as low as possible. Full search of all combinations when
    /// the total is small, otherwise a seeded multi-start greedy search. Among results within
    /// the tie margin, the one with the fewest changes from the current assignment is preferred.</summary>
    public static class BusBalance
    {
        public const long FullLimit = 20000;
        public const double Tie = 1.0;
        public const int Starts = 40;
        public const long MinChangeBudget = 15000;

        /// <summary>Product of group option counts, saturating (then compare vs the full limit).</summary>
        public static long Count(IReadOnlyList<BalanceGroup> groups)
        {
            long c = 1;
            foreach (var g in groups)
            {
                c *= Math.Max(1, g.Options.Count);
                if (c > long.MaxValue / 64) return long.MaxValue;
            }
            return c;
        }

        /// <param name="score">Score of the consumers on bus 1 and bus 2; lower is better.</param>
        public static BalanceResult Solve(
            IReadOnlyList<Consumer> fixed1, IReadOnlyList<Consumer> fixed2,
            IReadOnlyList<BalanceGroup> groups,
            Func<List<Consumer>, List<Consumer>, double> score,
            long fullLimit = FullLimit, double tie = Tie)
        {
            int n = groups.Count;
            long evaluated = 0;
            var memo = new Dictionary<string, double>(StringComparer.Ordinal);
            // Clamps each current choice into the option range so it can be used as a start index;
            // a group with no options still gets 0, which Eval then skips.
            var cur0 = groups.Select(g => Math.Max(0, Math.Min(g.Current, g.Options.Count - 1))).ToArray();

            double Eval(int[] choice)
            {
                // The memo key is the comma-joined choice indices, so two choices are equal only
                // when every group picks the same option.
                var key = string.Join(",", choice);
                if (memo.TryGetValue(key, out var cached)) return cached;
                var p1 = new List<Consumer>(fixed1);
                var p2 = new List<Consumer>(fixed2);
                for (int g = 0; g < n; g++)
                {
                    if (groups[g].Options.Count == 0) continue;
                    var pair = groups[g].Options[choice[g]];
                    p1.AddRange(pair.Item1);
                    p2.AddRange(pair.Item2);
                }
                evaluated++;
                var r = score(p1, p2);
                // Once 200000 entries are stored, new results are still returned but no longer
                // cached, and evaluated keeps counting repeats.
                if (memo.Count < 200000) memo[key] = r; // bound memory
                return r;
            }

            int Distance(int[] c)
            {
                int d = 0;
                // Compares against the raw Current, not the clamped cur0, so an out-of-range
                // Current counts as changed in every result.
                for (int g = 0; g < n; g++) if (c[g] != groups[g].Current) d++;
                return d;
            }

            // Greedy single moves (and pair moves when no single move helps) under a round cap.
            (int[] choice, double score) GreedyRun(int[] startChoice, bool pairMoves)
            {
                var choice = (int[])startChoice.Clone();
                double s = Eval(choice);
                for (int round = 0; round < 500; round++)
                {
                    int[] bestMove = null;
                    // A move is taken only if it beats the current score by more than 1e-9, which
                    // stops the loop cycling between equal scores.
                    double bestMoveScore = s - 1e-9;
                    for (int g = 0; g < n; g++)
                    {
                        for (int opt = 0; opt < groups[g].Options.Count; opt++)
                        {
                            if (opt == choice[g]) continue;
                            var t = (int[])choice.Clone(); t[g] = opt;
                            double v = Eval(t);
                            if (v < bestMoveScore) { bestMove = t; bestMoveScore = v; }
                        }
                    }
                    // Pair moves are tried only after no single move helps; they cost about n
                    // squared times the option counts per round.
                    if (bestMove == null && pairMoves)
                    {
                        for (int g1 = 0; g1 < n; g1++)
                            for (int g2 = g1 + 1; g2 < n; g2++)
                                for (int opt1 = 0; opt1 < groups[g1].Options.Count; opt1++)
                                    for (int opt2 = 0; opt2 < groups[g2].Options.Count; opt2++)
                                    {
                                        if (opt1 == choice[g1] || opt2 == choice[g2]) continue;
                                        var t = (int[])choice.Clone(); t[g1] = opt1; t[g2] = opt2;
                                        double v = Eval(t);
                                        if (v < bestMoveScore) { bestMove = t; bestMoveScore = v; }
                                    }
                    }
                    // Stops at a local minimum; the 500-round cap bounds the run even when scores
                    // keep improving by tiny steps.
                    if (bestMove == null) break;
                    choice = bestMove;
                    s = bestMoveScore;
                }
                return (choice, s);
            }

            // A fixed seed makes the random starts, and so the result, the same on every run with
            // the same input.
            var rnd = new Random(183); // deterministic

            // Count saturates, so a huge product compares as long.MaxValue and falls through to
            // the greedy search.
            if (Count(groups) <= fullLimit)
            {
                var allChoices = new List<(int[] c, double s)>();
                var idx = new int[n];
                // Odometer enumeration: group 0 is the fastest digit, and the loop ends when the
                // carry passes the last group; with n = 0 the single empty choice is scored once.
                while (true)
                {
                    allChoices.Add(((int[])idx.Clone(), Eval(idx)));
                    int i = 0;
                    while (i < n)
                    {
                        idx[i]++;
                        if (idx[i] < groups[i].Options.Count) break;
                        idx[i] = 0;
                        i++;
                    }
                    if (i == n) break;
                }
                double minScore = allChoices.Min(x => x.s);
                // Within tie of the minimum, the fewest changes win, then the lower score; e.g.
                // scores 10.0 with 3 changes and 10.8 with 1 change give the 10.8 result.
                var bestFull = allChoices.Where(x => x.s <= minScore + tie).OrderBy(x => Distance(x.c))
                                         .ThenBy(x => x.s).First();
                return new BalanceResult { Pick = bestFull.c, Score = bestFull.s, Evaluated = evaluated, Exhaustive = true };
            }

            var randomResults = new List<(int[] c, double s)>();
            // The current assignment is always one of the starts, so the greedy result is never
            // worse than improving the existing layout.
            randomResults.Add(GreedyRun(cur0, false));
            for (int start = 0; start < Starts; start++)
            {
                randomResults.Add(GreedyRun(groups.Select(g => rnd.Next(g.Options.Count)).ToArray(), false));
            }
            // Re-run the three best results with pair moves (escape single-move plateaus).
            var starved = randomResults.OrderBy(x => x.s).Take(3).ToList();
            // Pair-move reruns start from the three best single-move results and are added next to
            // them, so the best is never lost.
            foreach (var st in starved) randomResults.Add(GreedyRun(st.c, true));

            var best = randomResults.OrderBy(x => x.s).First();
            // Prefer fewest changes within tie.
            double bound = best.s + tie;
            (int[] c, double s) bestPair = ((int[])best.c.Clone(), best.s);
            // Search by increasing number of changed groups, limited by an evaluation budget.
            long budget = evaluated + MinChangeBudget;
            // Tries 0, 1, 2 changed groups in turn; the first level that has any result within
            // bound wins, so the change count is minimal as far as the budget reached.
            for (int kTarget = 0; kTarget <= n && evaluated < budget; kTarget++)
            {
                int[] kBest = null;
                double kBestScore = double.MaxValue;
                var kP = (int[])cur0.Clone();
                void Rec(int start, int remaining)
                {
                    if (evaluated >= budget) return;
                    if (remaining == 0)
                    {
                        double v = Eval(kP);
                        if (v <= bound && v < kBestScore) { kBest = (int[])kP.Clone(); kBestScore = v; }
                        return;
                    }
                    // Upper limit leaves enough later groups to place the remaining changes.
                    for (int g = start; g <= n - remaining; g++)
                    {
                        for (int opt = 0; opt < groups[g].Options.Count; opt++)
                        {
                            if (opt == cur0[g]) continue;
                            kP[g] = opt;
                            Rec(g + 1, remaining - 1);
                        }
                        // Restores the group before moving on so kP always equals cur0 outside the
                        // groups currently changed.
                        kP[g] = cur0[g];
                    }
                }
                Rec(0, kTarget);
                // If the budget runs out before any level yields a result, the greedy best is
                // kept.
                if (kBest != null) { bestPair = (kBest, kBestScore); break; }
            }
            var pickFinal = bestPair.c;
            double scoreFinal = bestPair.s;

            return new BalanceResult { Pick = pickFinal, Score = scoreFinal, Evaluated = evaluated, Exhaustive = false };
        }
    }
}
