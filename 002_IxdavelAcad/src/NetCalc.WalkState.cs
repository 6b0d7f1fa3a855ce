namespace Ixdavel.Acad;

public static partial class NetCalc {
  /// <summary>
  /// The substation the walk-through diagnostic (NZ_WALK_STATE) runs on: a hidden text, like the
  /// names of the lines it walks (Commands.WalkLines); see TextCatalogs.PoleTestMarkers.cs.
  /// </summary>
  public static string KtpWalk => WalkMarkers.KtpName;
}
