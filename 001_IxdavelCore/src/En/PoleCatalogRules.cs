namespace Ixdavel.Core.En {

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;

  /// <summary>
  /// Catalog rules for lighting poles: which brackets, inlet panels and foundation items suit a
  /// pole series and size. A part that does not fit is LISTED WITH THE REASON rather than hidden,
  /// and the fitting parts come first.
  /// The pole wall persists as formatted text (for example "8/5"), so it is read back with the
  /// invariant culture before any comparison.
  /// </summary>
  public static class PoleCatalogRules {

    /// <summary>Number as shown in the messages, in the Russian culture.</summary>
    private static string Num( double c ) => c.ToString( "0.##", Ru );
    /// <summary>
    /// Messages show numbers in the Russian culture (comma decimal separator); the stored wall text
    /// is parsed with the invariant culture instead, see Wall.
    /// </summary>
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo( "ru-RU" );


    /// <summary>
    /// Every cataloged bracket is a choice for a pole without a built-in bracket. A bracket
    /// outside the series' bracket group carries its mark, series and catalog page as the note.
    /// Fitting brackets come first.
    /// </summary>
    public static List<CatalogChoice<Bracket>> Brackets( EnReference rf, PoleSeries series ) {
      // A pole with a built-in bracket takes no separate bracket, so the list is empty rather than
      // all-unfit.
      if( series.Builtin ) {
        return new List<CatalogChoice<Bracket>>();
      }
      // An empty bracket group on the series never matches, so then every bracket gets a note and
      // counts as not fitting.
      return rf.Brackets.Select( c => new CatalogChoice<Bracket>( c, c.Group == series.BracketGroup
        && series.BracketGroup.Length > 0 ? "" : $"{c.Mark}: {c.ForSeries} - {c.Page}" ) )
        .OrderBy( c => c.Fits ? 0 : 1 ).ToList();
    }

    /// <summary>
    /// Lamp places: one on a pole with a built-in bracket, otherwise the bracket's arm count
    /// (one without a bracket).
    /// </summary>
    public static int LampPlaces( PoleSeries series, Bracket bracket ) => series.Builtin ? 1 : bracket?.Arms ?? 1;

    /// <summary>
    /// Inlet panels checked against the cable (cores and cross-section) and against the pole's
    /// bottom diameter and wall. Every problem found is listed; fitting panels come first.
    /// </summary>
    public static List<CatalogChoice<InletPanel>> Panels( EnReference rf, PoleSeries series, PoleSize size, int cableCores, double cableMm2 ) {
      var result = new List<CatalogChoice<InletPanel>>();
      foreach( var p in rf.Panels ) {
        var problems = new List<string>();
        if( cableCores > p.CableMaxCores ) {
          problems.Add( $"кабель {cableCores}×ТПЖ больше {p.Terminals}" );
        }
        // The 1e-9 tolerance keeps a cross-section equal to the limit but stored with rounding
        // error from being rejected.
        if( cableMm2 > p.CableMaxMm2 + 1e-9 ) {
          problems.Add( $"кабель {Num( cableMm2 )} мм² больше {Num( p.CableMaxMm2 )}" );
        }
        // A cross-section of zero (not given) skips the minimum check instead of failing every
        // panel that has a minimum.
        if( p.CableMinMm2.HasValue && cableMm2 > 0 && cableMm2 < p.CableMinMm2.Value - 1e-9 ) {
          problems.Add( $"кабель {Num( cableMm2 )} мм² меньше {Num( p.CableMinMm2.Value )}" );
        }
        if( size.BottomDiameterMm is double d ) {
          // Diameters within 0.5 mm of the panel's exact diameter count as equal, e.g. 108.4
          // against 108.
          if( p.BottomDiameterExactMm is double exact && !p.Wide && Math.Abs( d - exact ) > 0.5 ) {
            problems.Add( $"рассчитан на нижний {Num( exact )} мм, {Num( d )} мм" );
          }
          // A wide panel with an exact diameter rejects a bottom diameter below 107.5 mm, so 89
          // and 108 read as different sizes despite the 0.5 mm tolerance.
          if( p.BottomDiameterExactMm is double exact2 && p.Wide && d < 107 + 0.5 ) {
            problems.Add( $"нижний {Num( d )} мм - серия глухих для 89 и 108" );
          }
          if( p.BottomDiameterMinMm is double dmin && d < dmin - 0.5 ) {
            problems.Add( $"заводит нижний не менее {Num( dmin )} мм, {Num( d )} мм" );
          }
          // Inner diameter is bottom diameter minus two walls, e.g. 133 - 2×4 = 125 mm; the panel
          // needs it strictly above its limit. When the wall cannot be read, the check is skipped.
          if( p.InnerDiameterOverMm is double dover && Wall( size ) is double wall && d - 2 * wall <= dover ) {
            problems.Add( $"внутренний {Num( dover )} мм, d−2×st мм - {Num( d - 2 * wall )} мм" );
          }
        }
        result.Add( new CatalogChoice<InletPanel>( p, string.Join( "; ", problems ) ) );
      }
      // OrderBy is stable, so the catalog order is kept inside the fitting and the non-fitting
      // parts.
      return result.OrderBy( c => c.Fits ? 0 : 1 ).ToList();
    }

    /// <summary>First wall thickness of the size's wall list, null when it is not a positive number.</summary>
    private static double? Wall( PoleSize s ) {
      // Only the first wall of a list like "8/5" is used; a decimal comma is turned into a point
      // before parsing.
      string first = s.WallMm.Split( '/' )[ 0 ].Trim().Replace( ',', '.' );
      return double.TryParse( first, NumberStyles.Float, CultureInfo.InvariantCulture, out double w ) && w > 0 ? w : null;
    }

    /// <summary>
    /// Foundation items for a flanged series. An item fits when one of its marks matches the
    /// size's anchor or block, or when its height range takes the pole height; otherwise the
    /// note gives its marks, height range and catalog page.
    /// </summary>
    public static List<CatalogChoice<FoundationItem>> Foundations( EnReference rf, PoleSeries series, PoleSize size ) {
      var result = new List<CatalogChoice<FoundationItem>>();
      // Only flanged series get foundation items; for others the list is empty.
      if( !series.Flange ) {
        return result;
      }
      foreach( var f in rf.Foundations ) {
        bool anyMethod = f.Marks.Any( m => Same( m, size.Anchor ) || Same( m, size.Block ) );
        // A matching mark makes the item fit even when its height range does not take the pole
        // height.
        string summary = anyMethod || f.Fits( size.HeightM )
          ? ""
          : $"{string.Join( "/", f.Marks )}: высота пойдет для {HeightRange( f )}, у {Num( size.HeightM )}, стр. {f.Page}";
        result.Add( new CatalogChoice<FoundationItem>( f, summary ) );
      }
      // Matching marks first, then items that fit the height, then the rest.
      return result.OrderBy( c => !c.Item.Marks.Any( m => Same( m, size.Anchor ) || Same( m, size.Block ) ) ? c.Fits ? 1 : 2 : 0 ).ToList();
    }

    /// <summary>
    /// Text of an item's height range for the note; empty when no bound is given.
    /// </summary>
    private static string HeightRange( FoundationItem f ) {
      if( f.HeightOverM is double over ) {
        return $"до {Num( over )} м";
      }
      if( f.HeightFromM is double from && f.HeightToM is double to ) {
        return $"{Num( from )}-{Num( to )} м";
      }
      return f.HeightToM is double t ? $"не выше {Num( t )} м" : "";
    }

    public static bool Same( string a, string b ) {
      string x = Normalize( a ), y = Normalize( b );
      // Two blank or null marks never count as the same, so a size without anchor or block matches
      // nothing.
      return x.Length > 0 && x == y;
    }

    /// <summary>
    /// Keeps only letters and digits, upper-cased, and drops every Latin or Cyrillic x and the ×
    /// sign, so "20x400" and "20Х400" compare equal.
    /// </summary>
    private static string Normalize( string c ) => new string( ( c ?? "" )
      .Where( char.IsLetterOrDigit ).Select( ch => ch == '\u0445' || ch == '\u0425' || ch == 'x' || ch == 'X' ? '×' : char.ToUpperInvariant( ch ) )
      .Where( ch => ch != '×' ).ToArray() );
  }
}
