/*
 * Collects feed choices from a Setup and exposes them as properties once Ok accepts them. These
 * cover an existing Tps entry or a new one, the exit mode, the place, whether cable exists, a gap,
 * and a keep flag. Every combo change and gap edit calls UpdateTp, which enables dependent
 * controls and rebuilds the summary text. The Disconnect button sets only Disconnect and Keep and
 * closes with DialogResult true without running Ok, so the other properties keep their defaults.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

public sealed class FeedWindow : KlWindowBase
{
   /// <summary>
   /// Caller-filled input. Its values choose the listed entries, the initial selections, the gap
   /// default and limit, and whether the keep box is shown.
   /// </summary>
   public sealed class Setup
   {
      public bool Connected;
      public double? ZeroSpanMaxM;
      public string Route = StringTable.GetString30(), Now = StringTable.GetString30();
      public List<(string Label, string Key)> Tps = [];
      public string TpKey = StringTable.GetString30();
      public bool Air = true;
      public List<(string Label, string Key)> Places = [];
      public string Place = StringTable.GetString38();
      public int Circuits = 1;
      public double GapM = 2, GapMaxM = 15;
      public string ZeroSpanSource = StringTable.GetString30();
   }

   public const string PickTp = "pick";
   public const string PlaceStart = "start";
   public const string PlaceEnd = "end";
   public const string PlacePick = "pick";

   public string TpKey { get; private set; } = StringTable.GetString30();
   public bool Air { get; private set; }
   public string Place { get; private set; } = StringTable.GetString38();
   public bool ExistingCable { get; private set; }
   public double GapM { get; private set; }
   public bool Disconnect { get; private set; }
   public bool Keep { get; private set; }

   private readonly Setup _s;
   private readonly ComboBox _tp = Combo(), _exit = Combo(), _place = Combo(), _cable = Combo();
   private readonly TextBox _gap = new() { Height = 24 };
   private readonly TextBlock _will = Para("");
   private readonly CheckBox _keep = new() { IsChecked = true };

   /// <summary>
   /// True when the selected place key starts with one StringTable prefix or equals another value;
   /// only then is the gap box enabled and validated.
   /// </summary>
   private bool Middle => Value<string>(_place) is { } p
      && (p.StartsWith(StringTable.Bao(), StringComparison.Ordinal) || p == StringTable.ale());

   private void UpdateTp()
   {
      // The exit combo holds bools. True disables place and cable, and the gap additionally
      // requires Middle.
      var air = Value<bool>(_exit);
      _place.IsEnabled = _cable.IsEnabled = !air;
      _gap.IsEnabled = !air && Middle;
      _keep.Visibility = _s.Connected ? Visibility.Visible : Visibility.Collapsed;
      var key = Value<string>(_tp) ?? StringTable.ale();
      // For a listed entry this is the part of its label before the first separator. An unmatched
      // key gives FirstOrDefault's default tuple with a null Label, so ?. and ?? produce the
      // fallback text.
      var kind = key != StringTable.ale()
         ? _s.Tps.FirstOrDefault(t => t.Key == key).Label?.Split(new[] { StringTable.mW() }, StringSplitOptions.None)[0] ?? StringTable.sY()
         : StringTable.daB();
      var place = (_place.SelectedItem as Choice)?.Label ?? StringTable.GetString30();
      var what = air
         ? StringTable.dae() + kind + StringTable.daF()
         : (Value<bool>(_cable)
            ? StringTable.daD() + kind + StringTable.dad() + place + StringTable.GetString203()
            : StringTable.daC() + kind + StringTable.dac() + place + StringTable.GetString203())
           + StringTable.daE();
      _will.Text = StringTable.dab() + what + (_s.Connected ? StringTable.daf() : StringTable.GetString30()) + StringTable.Ud();
      // Clears the status so an earlier gap error disappears after any change.
      Status.Text = StringTable.GetString30();
   }

   private bool Ok()
   {
      var air = Value<bool>(_exit);
      if (!air && Middle)
      {
         // The gap must lie in [0.5, GapMaxM]; with the default maximum of 15, both 0.4 and 16
         // fail, and the message embeds the maximum.
         if (!Number(_gap.Text, out var gap) || gap < 0.5 || gap > _s.GapMaxM)
         {
            Status.Text = StringTable.daG() + App.Num(_s.GapMaxM, StringTable.eW()) + StringTable.qg();
            return false;
         }
         // When the gap is not validated, GapM keeps its default of 0.
         GapM = gap;
      }
      TpKey = Value<string>(_tp) ?? StringTable.ale();
      Air = air;
      Place = Value<string>(_place) ?? StringTable.GetString38();
      // Existing cable is forced false whenever the exit mode is true.
      ExistingCable = !air && Value<bool>(_cable);
      Keep = _keep.IsChecked == true;
      return true;
   }

   public FeedWindow(Setup s) : base(Br.TitleFeed, 500, 200, 210)
   {
      _s = s;

      Row(Br.TpPick, _tp, Br.TpTip);
      _tp.ItemsSource = new[]
      {
         new Choice(Br.TpNew + s.Now, StringTable.ale()),
      }.Concat(s.Tps.Select(t => new Choice(t.Label, t.Key))).ToArray();
      // Preselects s.TpKey only if listed; otherwise the new-entry choice, which always comes
      // first.
      Select(_tp, s.Tps.Any(t => t.Key == s.TpKey) ? s.TpKey : StringTable.ale());
      Row(Br.ChainInterruptor, _exit, Br.ChainInterruptorTip);
      _exit.ItemsSource = new[] { new Choice(Br.ChainNo, false), new Choice(Br.ChainYes, true) };
      Select(_exit, s.Air);
      Row(Br.DoorPick, _place, Br.PrimaryShieldFittingEnd);
      _place.ItemsSource = s.Places.Select(p => new Choice(p.Label, p.Key)).ToArray();
      Select(_place, s.Place);
      Row(Br.DbUpdate, _cable, Br.DbUpdateTip);
      _cable.ItemsSource = new[] { new Choice(Br.DbUpdateNone, false), new Choice(Br.DbUpdateOther, true) };
      Select(_cable, false);
      Row(Br.CancelIntersectingEnd, _gap, Br.CancelIntersectingEndTip);
      _gap.Text = FormatOrDefault(s.GapM);
      Row(Br.Connected, _keep, Br.DbUpdateData);
      if (!s.Connected) _keep.Visibility = Visibility.Collapsed;

      SelectionChangedEventHandler changed = (_, _) => UpdateTp();
      _tp.SelectionChanged += changed;
      _exit.SelectionChanged += changed;
      _place.SelectionChanged += changed;
      _cable.SelectionChanged += changed;
      _gap.TextChanged += (_, _) => UpdateTp();
      UpdateTp();

      // The extra button sets Disconnect and copies the keep box, then closes the dialog as
      // accepted without validation.
      Finish(Br.Apply, Ok, [Control(Br.Disconnect, (_, _) =>
      {
         Disconnect = true;
         Keep = _keep.IsChecked == true;
         DialogResult = true;
      })]);
   }
}
