/*
 * Edits X and Y values for a GeoCross plus a coordinate system name, prefilled from the cross and
 * the caller. Each row's hint shows the drawing point scaled to metres by metersPerUnit. Apply
 * parses both values and sets the properties only when both succeed.
 */
using App.Text;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

public sealed class GeoWindow : KlWindowBase
{
   public double? X { get; private set; }
   public double? Y { get; private set; }
   public string SystemName { get; private set; } = StringTable.GetString30();

   private readonly TextBox _x = new() { Height = 24 }, _y = new() { Height = 24 }, _name = new() { Height = 24 };

   /// <summary>
   /// Uses one fixed format and culture, so both the prefilled boxes and the hints render
   /// coordinates the same way.
   /// </summary>
   internal static string FormatCoordinate(double b) => b.ToString(StringTable.tl(), CultureInfo.GetCultureInfo(StringTable.GetString340()));

   public GeoWindow(string title, GeoCross cross, double metersPerUnit, string systemName, bool control) : base(title, 860, 230, 200)
   {
      var yM = cross.Point.Y * metersPerUnit;
      var xM = cross.Point.X * metersPerUnit;
      Body.Children.Add(Hint(control ? StringTable.dak() : StringTable.daK()));

      _x.Text = cross.X is { } x ? FormatCoordinate(x) : StringTable.GetString30();
      _y.Text = cross.Y is { } y ? FormatCoordinate(y) : StringTable.GetString30();
      _name.Text = systemName;
      Row(StringTable.daL(), _x, StringTable.dal() + FormatCoordinate(yM));
      // The X row is paired with the drawing Y in metres, and the Y row with the drawing X.
      Row(StringTable.daM(), _y, StringTable.dam() + FormatCoordinate(xM));
      // In control mode the name row is hidden, and SystemName then takes the trimmed systemName
      // passed in.
      if (!control)
         Row(StringTable.daN(), _name, StringTable.dan());

      if (cross.X is null || cross.Y is null)
         Body.Children.Add(Para(StringTable.daO(), true));

      Finish(control ? StringTable.daP() : StringTable.dao(), Apply);
   }

   private bool Apply()
   {
      // X and Y stay null until both boxes parse.
      if (!Number(_x.Text, out var x) || !Number(_y.Text, out var y))
      { Status.Text = StringTable.dap(); return false; }
      X = x; Y = y; SystemName = _name.Text.Trim();
      return true;
   }
}
