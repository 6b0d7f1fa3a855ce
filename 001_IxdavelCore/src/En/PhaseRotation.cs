namespace Ixdavel.Core.En {

  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// One luminaire node in line order, with its load and phase.
  /// </summary>
  public sealed class PhaseNode {
    public string Id { get; set; } = "";
    public double PowerW { get; set; }

    /// <summary>Node's own fixed phase, "" on a node without one.</summary>
    public string Locked { get; set; } = "";

    /// <summary>The phase assigned here ("" on a node without load).</summary>
    public string Phase { get; set; } = "";
  }

  /// <summary>
  /// Phase rotation along a line: in three-phase mode each loaded node without a fixed phase
  /// takes the least-loaded phase, starting from the one after the previous node's, and a
  /// locked node keeps its own phase.
  /// </summary>
  public static class PhaseRotation {

    public static readonly string[] Phases = { "A", "B", "C" };

    /// <summary>
    /// Assigns phases in place ("" on nodes without load). In single-phase mode every loaded
    /// node takes singlePhase.
    /// </summary>
    public static void Assign( IReadOnlyList<PhaseNode> nodes, bool threePhase, string singlePhase = "A" ) {
      if( !threePhase ) {
        foreach( var n in nodes ) {
          n.Phase = n.PowerW > 0 ? singlePhase : "";
        }
        return;
      }
      // Locked loads are counted up front so free nodes avoid phases that locked nodes further
      // down the line will fill.
      double[] load = new double[ 3 ];
      foreach( var n in nodes ) {
        int p = Array.IndexOf( Phases, n.Locked );
        if( p >= 0 && n.PowerW > 0 ) {
          load[ p ] += n.PowerW;
        }
      }
      int last = -1;
      foreach( var n in nodes ) {
        if( n.PowerW <= 0 ) {
          n.Phase = "";
          continue;
        }
        int p = Array.IndexOf( Phases, n.Locked );
        if( p < 0 ) {
          // The search starts after the last phase used, and a phase replaces it only when its
          // load is lower by more than 1e-9; on equal loads the line rotates A, B, C.
          p = ( last + 1 ) % 3;
          for( int k = 0; k < 3; k++ ) {
            int c = ( last + 1 + k ) % 3;
            if( load[ c ] < load[ p ] - 1e-9 ) {
              p = c;
            }
          }
          // Locked nodes are not added here; their load was counted in the first pass.
          load[ p ] += n.PowerW;
        }
        n.Phase = Phases[ p ];
        last = p;
      }
    }

    /// <summary>Load totals per phase of a set of nodes, A, B, C.</summary>
    public static double[] Totals( IEnumerable<PhaseNode> nodes ) {
      double[] sums = new double[ 3 ];
      foreach( var n in nodes ) {
        int p = Array.IndexOf( Phases, n.Phase );
        if( p >= 0 ) {
          sums[ p ] += n.PowerW;
        }
      }
      return sums;
    }

    /// <summary>100*(max - min)/mean - the spread a three-phase line is judged by.</summary>
    public static double ImbalancePercent( double[] totals ) {
      double mean = totals.Average();
      // Zero total load gives 0 instead of dividing by zero. Example: 300, 200, 100 W gives mean
      // 200 and (300-100)/200×100 = 100 %.
      return mean > 0 ? ( totals.Max() - totals.Min() ) / mean * 100 : 0;
    }
  }
}
