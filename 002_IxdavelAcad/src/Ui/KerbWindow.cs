/*
 * A dialog for choosing a kerb's place, build and curb type, each from two options, that shows the
 * matching norm as the selection changes. The constructor preselects the passed values, wires
 * every combo box to Refresh and hands Finish a callback that copies the three selections into the
 * public properties. Refresh looks the norm up in VliNorms and rebuilds the norm text.
 */
using Ixdavel.Core.Reference;
using System.Windows;
using System.Windows.Controls;
using static App.Text.StringTable;
using WinApp = System.Windows.Application;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Место установки, тротуар и тип бортового камня; рядом видно найденную норму.
/// </summary>
public sealed class KerbWindow : KlWindowBase
{
  /// <summary>
  /// These start at the first option of each list and change only inside the callback given to
  /// Finish.
  /// </summary>
  public string Place { get; private set; } = anl();
  public string Build { get; private set; } = anM();
  public string Curb { get; private set; } = anm();

  private readonly VliNorms _norms;
  private readonly ComboBox _place = new() { Height = 24 };
  private readonly ComboBox _build = new() { Height = 24 };
  private readonly ComboBox _curb = new() { Height = 24 };
  private readonly TextBlock _norm = new()
  {
    TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0)
  };

  public KerbWindow(VliNorms norms, string? place, string? build, string? curb,
    int count) : base(ans(), 760, 220, 300)
  {
    _norms = norms;
    _norm.Foreground = Text2;
    Body.Children.Add(Hint($"{daq()}{count}{daR()}"));
    // The first option of each list carries the same value the code falls back to when a box has
    // no selection.
    _place.ItemsSource = new[] { new Choice(csl(), anl()),
      new Choice(dar(), LoadString11159()) };
    _build.ItemsSource = new[] { new Choice(daS(), anM()),
      new Choice(csW(), ajD()) };
    _curb.ItemsSource = new[] { new Choice(das(), anm()),
      new Choice(daT(), BCr()) };
    Select(_place, place);
    Select(_build, build);
    Select(_curb, curb);
    Row(dat(), _place, daU());
    Row(csm(), _build, dau());
    Row(csO(), _curb, daV());
    // The handlers are attached after Select, so the explicit Refresh call at the end shows the
    // norm for the initial selection.
    foreach (var cb in new[] { _place, _build, _curb })
      cb.SelectionChanged += (_, _) => Refresh();
    Finish(Text913(), () =>
    {
      Place = Value<string>(_place) ?? anl();
      Build = Value<string>(_build) ?? anM();
      Curb = Value<string>(_curb) ?? anm();
      return true;
    }, _norm);
    Refresh();
  }

  private void Refresh()
  {
    var place = Value<string>(_place) ?? anl();
    // Build and curb only apply when place is its first option. Otherwise both boxes are disabled,
    // but their values still go into the lookup.
    var inBuild = place == anl();
    _build.IsEnabled = _curb.IsEnabled = inBuild;
    // A null result, from missing norms or no match, shows the fallback text. The second, reduced
    // and note parts are appended only when non-empty, and the fence text only when the norm sets
    // Fence.
    var norm = _norms?.Road(place,
      Value<string>(_build) ?? anM(), Value<string>(_curb) ?? anm());
    _norm.Text = norm == null ? daw()
      : $"{dav()}{norm.Value}{mW()}{norm.Measure}{Text710()}{norm.Main}"
        + (norm.Second.Length > 0 ? $"{Fc()}{norm.Second}" : GetString30())
        + $"{Oj()}"
        + (norm.Reduced.Length > 0 ? $"{daW()}{norm.Reduced}{GetString203()}" : GetString30())
        + (norm.Note.Length > 0 ? $"{GetString63()}{norm.Note}" : GetString30())
        + (norm.Fence && _norms != null ? $"{GetString63()}{_norms.RoadFence}" : GetString30());
  }
}
