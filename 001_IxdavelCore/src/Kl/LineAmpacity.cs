/*
 * Holds a line's ampacity results: the worst answer and its laying condition, plus every
 * condition's answer.
 */
using System.Collections.Generic;
namespace Ixdavel.Core.Kl {
 public sealed class LineAmpacity {
 public AmpacityAnswer Worst { get; set; }
 public LayingCondition WorstAt { get; set; }
 /// <summary>
 /// Nothing here keeps Worst and WorstAt in step with this list; callers fill each separately.
 /// </summary>
 public List<(LayingCondition Cnd, AmpacityAnswer Ans)> All { get; } = new List<(LayingCondition Cnd, AmpacityAnswer Ans)>();
 public string Rule { get; set; } = BaMkgostRuntime.Empty;
 }
}
