namespace Ixdavel.Core.En {

  using System;

  public static class CableSegments {

    /// <summary>Cable length = plan * (1 + reserve) + rise start + rise end.</summary>
    public static double Length( double planM, double riseStartM, double riseEndM, double reservePercent )
      => planM * ( 1 + Math.Max( 0, reservePercent ) / 100 ) + Math.Max( 0, riseStartM ) + Math.Max( 0, riseEndM );

    /// <summary>
    /// Cable inside the pole: for every lamp, from the inlet panel at panelHeightM up the pole,
    /// plus the bracket's height and reach.
    /// </summary>
    public static double InsidePole( double poleHeightM, double panelHeightM, double bracketReachM, double bracketHeightM, int lamps )
      => Math.Max( 0, lamps ) * ( Math.Max( 0, poleHeightM - panelHeightM ) + Math.Max( 0, bracketHeightM ) + Math.Max( 0, bracketReachM ) );
  }
}
