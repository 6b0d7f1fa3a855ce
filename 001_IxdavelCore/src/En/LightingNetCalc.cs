namespace Ixdavel.Core.En {

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Numerics;

  /// <summary>
  /// One node of the lighting network, walked from the feeder. RPhase is the resistance per km
  /// of the phase conductor, RNeutral that of the neutral conductor the summed current runs
  /// through. RPhaseSc and RNeutralSc are the resistances per km used for the fault loop.
  /// X is the inductive reactance per km.
  /// </summary>
  public sealed class EnNode {

    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string ParentId { get; set; } = "";
    public double LengthM { get; set; }

    /// <summary>Per-phase luminaire power, A, B, C.</summary>
    public double[] PowerW { get; set; } = new double[ 3 ];

    public double CosPhi { get; set; } = 1;
    public double RPhase { get; set; }
    public double RNeutral { get; set; }
    public double X { get; set; }
    public double RPhaseSc { get; set; }
    public double RNeutralSc { get; set; }
  }

  /// <summary>
  /// Voltage, current, losses and fault loop at one node.
  /// </summary>
  public sealed class EnNodeResult {

    public string Id { get; set; } = "";
    public double[] CurrentA { get; set; } = new double[ 3 ];
    public double[] DeltaUPercent { get; set; } = new double[ 3 ];
    public string DeltaUMaxPhase { get; set; } = "";
    public double[] DownstreamW { get; set; } = new double[ 3 ];
    public double NeutralA { get; set; }
    public double DeltaUMaxPercent { get; set; }
    public double LoopOhm { get; set; }
    public double? Ik1A { get; set; }
  }

  /// <summary>Results of the network: phase totals, largest voltage drop, weakest fault current and problems.</summary>
  public sealed class EnCalcResult {

    public double[] PhaseW { get; set; } = new double[ 3 ];
    public double TotalW => PhaseW.Sum();
    public double DeltaUMaxPercent { get; set; }
    public string DeltaUMaxNode { get; set; } = "";
    public string DeltaUMaxPhase { get; set; } = "";
    public double? Ik1MinA { get; set; }
    public string Ik1MinNode { get; set; } = "";
    public Dictionary<string, EnNodeResult> Nodes { get; } = new Dictionary<string, EnNodeResult>();
    public List<string> Problems { get; } = new List<string>();
  }

  /// <summary>
  /// Load flow in a branched lighting network: three phases side by side, each phase current
  /// run through its own phase conductor and the summed current through the neutral. Gives
  /// the voltage drop per node and phase and, when the transformer impedance is known, the
  /// single-phase fault current at every node.
  /// </summary>
  public static class LightingNetCalc {

    public static readonly string[] Phases = { "A", "B", "C" };
    private static readonly double[] AngleDeg = { 0, -120, 120 };

    /// <summary>Per-node loads, voltages, fault loops and the network totals.</summary>
    /// <param name="upstreamLoopOhm">Fault loop impedance upstream of the feeder nodes.</param>
    public static EnCalcResult Calculate( IReadOnlyList<EnNode> nodes, double uPhaseV, double? zt3Ohm, double upstreamLoopOhm = 0, double upstreamDeltaUPercent = 0 ) {
      var r = new EnCalcResult();
      var byId = new Dictionary<string, EnNode>();
      foreach( var n in nodes ) {
        // The first node with an Id is kept; later duplicates are reported and left out of the
        // calculation.
        if( byId.ContainsKey( n.Id ) ) {
          r.Problems.Add( $"Узел {n.Id} задан дважды" );
        } else {
          byId[ n.Id ] = n;
        }
      }
      var children = byId.Values.Where( b => b.ParentId.Length > 0 ).GroupBy( b => b.ParentId ).ToDictionary( b => b.Key, b => b.ToList() );
      // A node whose parent is not found is treated as a feeder, so its line is still calculated,
      // with a problem noted.
      var roots = byId.Values.Where( b => b.ParentId.Length == 0 || !byId.ContainsKey( b.ParentId ) ).ToList();
      foreach( var a in roots.Where( b => b.ParentId.Length > 0 ) ) {
        r.Problems.Add( $"У узла {a.Name} родитель не найден, линия не учтена" );
      }
      // Every current divides by the phase voltage, so without it nothing more is computed.
      if( uPhaseV <= 0 ) {
        r.Problems.Add( "Не задано рабочее фазное напряжение" );
        return r;
      }
      if( zt3Ohm is null ) {
        r.Problems.Add( "Не задано высокое сопротивление трансформатора - ток КЗ не рассчитан" );
      }
      // Walk order from the feeders outward; a node met twice is a cycle.
      var load = new Dictionary<string, Complex[]>();
      var sums = new Dictionary<string, double[]>();
      var order = new List<EnNode>();
      var on = new HashSet<string>();
      var lifo = new Stack<EnNode>( roots );
      while( lifo.Count > 0 ) {
        var n = lifo.Pop();
        // A node reached again is not walked a second time, so the stack walk always ends.
        if( !on.Add( n.Id ) ) {
          r.Problems.Add( $"Цикл в сети у узла {n.Name} - полная загрузка не вычислена" );
          continue;
        }
        order.Add( n );
        if( children.TryGetValue( n.Id, out var kids ) ) {
          foreach( var k in kids ) {
            lifo.Push( k );
          }
        }
      }
      // Nodes never reached from a feeder sit on a closed loop of parent links.
      foreach( var n in byId.Values.Where( b => !on.Contains( b.Id ) ) ) {
        r.Problems.Add( $"Цикл в сети у узла {n.Name} - полная загрузка не вычислена" );
      }
      // Loads fold upstream - reversed order guarantees a node's contributions are all in.
      for( int oi = order.Count - 1; oi >= 0; oi-- ) {
        var n = order[ oi ];
        var I = new Complex[ 3 ];
        var S = new double[ 3 ];
        // A cos φ outside (0, 1] is taken as 1. The current lags its phase voltage by acos(cos φ),
        // e.g. cos φ 0.9 gives about 25.8°.
        double cf = n.CosPhi > 0 && n.CosPhi <= 1 ? n.CosPhi : 1, shift = Math.Acos( cf );
        for( int k = 0; k < 3; k++ ) {
          double p = n.PowerW.Length > k ? Math.Max( 0, n.PowerW[ k ] ) : 0;
          S[ k ] = p;
          if( p > 0 ) {
            // Phase current magnitude P/(U·cos φ), e.g. 1000 W at 220 V and cos φ 1 gives about
            // 4.55 A.
            I[ k ] = Complex.FromPolarCoordinates( p / ( uPhaseV * cf ), AngleDeg[ k ] * Math.PI / 180 - shift );
          }
        }
        if( children.TryGetValue( n.Id, out var kc ) ) {
          foreach( var k in kc ) {
            // A child that was not walked (cycle) has no load and is skipped.
            if( load.TryGetValue( k.Id, out var li ) ) {
              for( int p = 0; p < 3; p++ ) {
                I[ p ] += li[ p ];
                S[ p ] += sums[ k.Id ][ p ];
              }
            }
          }
        }
        load[ n.Id ] = I;
        sums[ n.Id ] = S;
      }
      // Downstream walk root outward.
      var end = new Dictionary<string, Complex[]>();
      var loop = new Dictionary<string, double>();
      // Feeders start below the phase voltage by the drop already spent upstream.
      double start = uPhaseV * ( 1 - upstreamDeltaUPercent / 100 );
      foreach( var n in order ) {
        bool feeder = n.ParentId.Length == 0 || !byId.ContainsKey( n.ParentId );
        var xin = feeder ? Enumerable.Range( 0, 3 ).Select( i => Complex.FromPolarCoordinates( start, AngleDeg[ i ] * Math.PI / 180 ) ).ToArray() : end[ n.ParentId ];
        // A feeder node has zero length, so its own section adds no drop and no loop impedance.
        double lenKm = feeder ? 0 : Math.Max( 0, n.LengthM ) / 1e3;
        // Section impedances of the phase and neutral conductors; the neutral carries the summed current.
        var cur = new Complex( n.RPhase * lenKm, n.X * lenKm );
        var cab = new Complex( n.RNeutral * lenKm, n.X * lenKm );
        var I = load[ n.Id ];
        var Inum = I[ 0 ] + I[ 1 ] + I[ 2 ];
        var V = new Complex[ 3 ];
        for( int ph = 0; ph < 3; ph++ ) {
          // Each phase drops by its own current across the phase conductor plus the summed current
          // across the neutral.
          V[ ph ] = xin[ ph ] - I[ ph ] * cur - Inum * cab;
        }
        end[ n.Id ] = V;
        // Loop impedance from the source, the upstream part included.
        double section = lenKm * Math.Sqrt( Math.Pow( n.RPhaseSc + n.RNeutralSc, 2 ) + Math.Pow( 2 * n.X, 2 ) );
        loop[ n.Id ] = ( feeder ? upstreamLoopOhm : loop[ n.ParentId ] ) + section;
        var res = new EnNodeResult { Id = n.Id, NeutralA = Inum.Magnitude, LoopOhm = loop[ n.Id ], DownstreamW = sums[ n.Id ] };
        for( int k = 0; k < 3; k++ ) {
          res.CurrentA[ k ] = I[ k ].Magnitude;
          // The drop is measured against the nominal phase voltage, so it includes the upstream
          // drop.
          res.DeltaUPercent[ k ] = ( uPhaseV - V[ k ].Magnitude ) / uPhaseV * 100;
          // Only phases loaded at the node itself count; strictly greater keeps A over B.
          if( n.PowerW.Length > k && n.PowerW[ k ] > 0 && ( res.DeltaUMaxPhase.Length == 0 || res.DeltaUPercent[ k ] > res.DeltaUMaxPercent ) ) {
            res.DeltaUMaxPercent = res.DeltaUPercent[ k ];
            res.DeltaUMaxPhase = Phases[ k ];
          }
        }
        if( zt3Ohm is double z ) {
          // Fault current is the phase voltage over transformer plus loop impedance, e.g.
          // 230/(0.1+0.9) = 230 A.
          res.Ik1A = uPhaseV / ( z + res.LoopOhm );
        }
        r.Nodes[ n.Id ] = res;
        // Strictly greater keeps the first node met when drops are equal.
        if( res.DeltaUMaxPhase.Length > 0 && ( r.DeltaUMaxNode.Length == 0 || res.DeltaUMaxPercent > r.DeltaUMaxPercent ) ) {
          r.DeltaUMaxPercent = res.DeltaUMaxPercent;
          r.DeltaUMaxNode = n.Id;
          r.DeltaUMaxPhase = res.DeltaUMaxPhase;
        }
        // The weakest fault current is looked for beyond the feeder nodes.
        if( !feeder && res.Ik1A is double ik && ( r.Ik1MinA is null || ik < r.Ik1MinA.Value ) ) {
          r.Ik1MinA = ik;
          r.Ik1MinNode = n.Id;
        }
      }
      foreach( var a in roots ) {
        for( int k = 0; k < 3; k++ ) {
          // Phase totals sum the feeders only, because each feeder already holds its downstream
          // load.
          r.PhaseW[ k ] += sums[ a.Id ][ k ];
        }
      }
      return r;
    }
  }
}
