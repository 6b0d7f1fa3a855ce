namespace Ixdavel.Core.Calc {

  using Core.Loads;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// A balance group: a set of options, each with its free and prohibited consumers, of which
  /// one is chosen.
  /// </summary>
  public sealed class BalanceGroup {

    public string Name { get; set; } = "";
    /// <summary>
    /// Index of the chosen option in Options.
    /// </summary>
    public int Current { get; set; }
    public List<(List<Consumer> Free, List<Consumer> Prohibited)> Options { get; } = new List<(List<Consumer> Free, List<Consumer> Prohibited)>();
  }

  /// <summary>Best phase split of all groups together.</summary>
  public sealed class BalanceResult {

    /// <summary>
    /// Score of the best split found; how it is computed is not shown here.
    /// </summary>
    public double Score { get; set; }

    /// <summary>One chosen option per group.</summary>
    public int[] Pick { get; set; } = Array.Empty<int>();

    /// <summary>Number of combinations evaluated.</summary>
    public long Evaluated { get; set; }

    /// <summary>
    /// Tells whether every combination was evaluated, so the pick is the best overall, not just the
    /// best one found.
    /// </summary>
    public bool Exhaustive { get; set; }
  }
}
