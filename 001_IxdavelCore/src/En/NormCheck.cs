/*
 * Checks measured mean and maximum illuminance against a norm: the mean is compared with the norm
 * value, the reference supplies a max-to-mean limit for that norm, and the ratio is tested only
 * when a limit exists and the mean is positive.
 */
namespace Ixdavel.Core.En {
  using System.Collections.Generic;
  using System.Globalization;

  /// <summary>
  /// Verdict on the lighting norm: mean illuminance against the norm and, where the reference
  /// gives a limit, the maximum-to-mean ratio.
  /// </summary>
  public sealed class NormVerdict {

    public bool AvgOk { get; set; }
    public List<string> Lines { get; } = new List<string>();
    public double MaxToAvg { get; set; }
    public bool? MaxToAvgOk { get; set; }
    public double? MaxToAvgLimit { get; set; }

    /// <summary>
    /// A ratio test that was never made (null) does not fail the verdict; only an explicit false
    /// does.
    /// </summary>
    public bool Ok => AvgOk && MaxToAvgOk != false;
  }

  public static class NormCheck {

    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo( "ru-RU" );

    public static NormVerdict Check( EnReference rf, LightNorm norm, double eAvg, double eMax ) {
      // The 1e-9 tolerance lets a mean equal to the norm pass. A zero mean gives a ratio of 0
      // instead of dividing by zero.
      var r = new NormVerdict { AvgOk = eAvg >= norm.EAvgLx - 1e-9, MaxToAvg = eAvg > 0 ? eMax / eAvg : 0, MaxToAvgLimit = rf.MaxToAvgLimit( norm.EAvgLx ) };
      r.Lines.Add( $"При обслуживании работа без приборов: mean {eAvg.ToString( "0.#", Ru )} величт., DER 11-35 CL5-5-1 Am1 {norm.EAvgLx.ToString( "0.##", Ru )}, {norm.Source} - {( r.AvgOk ? "выполняется" : "НЕ выполняется" )}" );
      if( r.MaxToAvgLimit is double lim && eAvg > 0 ) {
        r.MaxToAvgOk = r.MaxToAvg <= lim + 1e-9;
        r.Lines.Add( $"max/mean {r.MaxToAvg.ToString( "0.#", Ru )} ({lim.ToString( "0.##", Ru )}), {rf.MaxToAvgSource} - {( r.MaxToAvgOk == true ? "выполняется" : "НЕ выполняется" )}" );
      }
      return r;
    }
  }
}
