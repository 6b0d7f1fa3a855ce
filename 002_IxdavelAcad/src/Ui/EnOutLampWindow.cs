/*
 * Edits an EnOutLampRecord in a dialog. The constructor fills each row from the record, and Ok
 * writes every field back only after height, arm and tilt all pass their checks. The lamp combo
 * lists the supplied LampMark entries. Mark maps the selected key back to its entry, and
 * UpdateInfo redraws the info line on every selection change. The refresh button asks editList for
 * a new list, swaps _marks and rebuilds the combo through Refill, keeping the previous key
 * selected where it still exists.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad.Ui;

public sealed class EnOutLampWindow : KlWindowBase
{
   private static new TextBox Text() => new TextBox { Height = 24 };

   private readonly EnOutLampRecord _p;
   /// <summary>
   /// This field is not readonly because the refresh action replaces it; Mark, Refill and
   /// UpdateInfo always read the current list.
   /// </summary>
   private IReadOnlyList<LampMark> _marks;
   /// <summary>
   /// Invoked by the refresh button; a null result leaves both the list and the selection
   /// untouched.
   /// </summary>
   private readonly Func<IReadOnlyList<LampMark>> _editList;
   private readonly ComboBox _lamp = Combo();
   private readonly ComboBox _source = Combo();
   private readonly TextBox _height = Text(), _arm = Text(), _tilt = Text();
   private readonly TextBox _note = new() { Height = 24 }, _label = new() { Height = 24 };
   private readonly TextBlock _info = Para("");
   /// <summary>
   /// Maps a source key to its default label text. It is used at construction, when the source
   /// changes, and in Ok when the label box is left blank.
   /// </summary>
   private readonly Func<string, string> _labelDefault;

   /// <summary>
   /// Substitutes a StringTable value when nothing is selected, and yields null when no entry has
   /// that key; Ok then stores a fallback key and a null LampInfo.
   /// </summary>
   private LampMark? Mark => _marks.FirstOrDefault(b => b.Key == (Value<string>(_lamp) ?? StringTable.GetString30()));

   private void Refill(string? key)
   {
      // An empty list gives a single placeholder choice and a disabled combo. Otherwise each text
      // is the mark, plus the power only when PowerW is positive, plus a suffix chosen by
      // HasPhotometry.
      _lamp.ItemsSource = _marks.Count == 0
         ? new[] { new Choice(StringTable.Dzg(), StringTable.GetString30()) }
         : _marks.Select(b => new Choice(
            b.Mark + (b.PowerW > 0 ? StringTable.GetString223() + FormatOrDefault(b.PowerW) + StringTable.arY() : StringTable.GetString30())
            + (b.HasPhotometry ? StringTable.GetString30() : StringTable.dkV()), b.Key)).ToArray();
      _lamp.IsEnabled = _marks.Count > 0;
      Select(_lamp, key ?? StringTable.GetString30());
   }

   private void UpdateInfo()
   {
      var sel = Mark;
      _info.Text = sel is null
         ? StringTable.dAG()
         : StringTable.BrP() + LampCatalog.Text(sel) + StringTable.GetString203()
           + (sel.HasPhotometry ? StringTable.GetString30() : StringTable.dAg());
   }

   private bool Ok()
   {
      // Height must parse and lie in (0, 40], so 0 or 41 fails and 40 passes. Arm and tilt are
      // optional: a blank box keeps 0, otherwise arm must be in [0, 10] and tilt in [0, 60].
      if (!Number(_height.Text, out var height) || height <= 0 || height > 40)
      { Status.Text = StringTable.dAH(); return false; }
      double arm = 0, tilt = 0;
      if (_arm.Text.Trim().Length > 0 && (!Number(_arm.Text, out arm) || arm < 0 || arm > 10))
      { Status.Text = StringTable.dAh(); return false; }
      if (_tilt.Text.Trim().Length > 0 && (!Number(_tilt.Text, out tilt) || tilt < 0 || tilt > 60))
      { Status.Text = StringTable.cSV(); return false; }
      // Nothing is written to the record before all three checks pass, so a rejected Ok leaves it
      // unchanged.
      _p.Lamp = Mark?.Key ?? StringTable.GetString30();
      _p.LampInfo = Mark;
      _p.Source = Value<string>(_source) ?? StringTable.bGQ();
      _p.HeightM = height;
      _p.ArmM = arm;
      _p.TiltDeg = tilt;
      _p.Note = _note.Text.Trim();
      var label = _label.Text.Replace(StringTable.GetString63(), StringTable.GetString53()).Trim();
      // A label that is empty after the replacement and trim falls back to the default for the
      // chosen source.
      _p.Label = label.Length > 0 ? label : _labelDefault(_p.Source);
      return true;
   }

   public EnOutLampWindow(EnOutLampRecord p,
      IReadOnlyList<LampMark> lamps, bool compact, Func<IReadOnlyList<LampMark>?> editList,
      Func<string, string> labelDefault)
      : base(compact ? Br.TitleOutLampCompact : Br.TitleOutLamp, 440, 180, compact ? 580 : 340)
   {
      _p = p;
      _marks = lamps;
      _editList = editList;
      _labelDefault = labelDefault;

      Row(Br.LampPick, _lamp, StringTable.GetString30());
      // The handler is attached before Refill runs, so selections made by Refill also redraw the
      // info line.
      _lamp.SelectionChanged += (_, _) => UpdateInfo();

      Row(Br.LampHeight, _height, Br.LampHeightTip);
      _height.Text = _p.HeightM.ToString();
      Row(Br.LampArm, _arm, Br.LampArmTip);
      _arm.Text = _p.ArmM.ToString();
      Row(Br.LampTilt, _tilt, StringTable.GetString30());
      _tilt.Text = _p.TiltDeg.ToString();
      Row(Br.LampSource, _source, Br.LampSourceTip);
      _source.ItemsSource = new[]
      {
         new Choice(Br.LampSourceHp, StringTable.bGQ()),
         new Choice(Br.LampSourceNa, StringTable.bGq()),
      };
      Select(_source, p.Source);
      // Overwrites the label only when it is blank or still equals the other source's default.
      // Switching sources with the old default in place swaps it for the new one; a typed label
      // stays.
      _source.SelectionChanged += (_, _) =>
      {
         var key = Value<string>(_source) ?? StringTable.bGQ();
         var other = key == StringTable.bGQ() ? StringTable.bGq() : StringTable.bGQ();
         if (_label.Text.Trim() != _labelDefault(other) && _label.Text.Trim().Length > 0) return;
         _label.Text = _labelDefault(key);
      };
      Row(Br.LampLabel, _label, StringTable.GetString30());
      _label.Text = _p.Label.Length > 0 ? _p.Label : _labelDefault(p.Source);
      Row(Br.ContourLabel, _note, string.Join(", ", Br.DeviceInline, Br.Note));
      _note.Text = _p.Note;
      Row(Br.ContourPlacement, _info, Br.PlacementFormula);

      // The record's lamp is preselected only if the list contains it; otherwise null makes Refill
      // select the fallback value.
      Refill(_marks.Any(b => b.Key == p.Lamp) ? p.Lamp : null);
      UpdateInfo();

      Finish(Br.Apply, Ok, [Control(Br.LampRefresh, (_, _) =>
      {
         var marks = _editList?.Invoke();
         if (marks is null) return;
         // The key is read before _marks is swapped, so Refill can reselect the same lamp if the
         // new list still holds it.
         var key = Value<string>(_lamp);
         _marks = marks;
         Refill(key);
         UpdateInfo();
      })]);
   }
}
