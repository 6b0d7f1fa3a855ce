/*
 * Asks for a spacing step along a line of known length and, after Ok, exposes the accepted StepM,
 * AtStart and Replace. UpdateInfo recomputes a preview of the interval count, the real spacing and
 * the pole count whenever the step or the start box changes. The named constructor chains to the
 * basic one, then adjusts title, template text, initial step and checkbox states before redrawing
 * the preview.
 */
using App.Text;
using System;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

public sealed class EnStepWindow : KlWindowBase
{
   private static new TextBox Text() => new TextBox { Height = 24 };

   public double StepM { get; private set; }
   public bool AtStart { get; private set; }
   public bool Replace { get; private set; }

   private readonly TextBox _step = Text();
   private readonly CheckBox _atStart = new() { IsChecked = true };
   private readonly CheckBox _replace = new() { IsChecked = true };
   private readonly TextBlock _info = Para("");
   private readonly double _lengthM;

   private void UpdateInfo()
   {
      if (!Number(_step.Text, out var st) || st <= 0)
      {
         _info.Text = StringTable.dAP() + App.Num(_lengthM, StringTable.qB()) + StringTable.dAp();
         return;
      }
      // Rounds length/step up, with a 1e-9 tolerance so an exact multiple is not bumped by float
      // error, and never goes below 1. For example, 100 m at step 30 gives 4 intervals of 25 m,
      // and 5 poles with the start box checked.
      var div = Math.Max(1, (int)Math.Ceiling(_lengthM / st - 1e-9));
      var count = div + (_atStart.IsChecked == true ? 1 : 0);
      _info.Text = StringTable.dAP() + App.Num(_lengthM, StringTable.qB()) + StringTable.dAQ()
                   + div + StringTable.BiJ() + App.Num(_lengthM / div, StringTable.qB()) + StringTable.dAq()
                   + count + StringTable.GetString203();
   }

   private bool Ok()
   {
      // Ok demands a step of at least 1, which is stricter than the preview's check of any
      // positive value.
      if (!Number(_step.Text, out var st) || st < 1)
      { Status.Text = StringTable.dAR(); return false; }
      StepM = st;
      AtStart = _atStart.IsChecked == true;
      Replace = _replace.IsChecked == true;
      return true;
   }

   /// <summary>
   /// Step of the poles of a lighting zone: the template pole is shown, the last step used starts
   /// the box, a start pole is offered when the line starts free, replacing only when poles stand.
   /// </summary>
   public EnStepWindow(string name, double lengthM, string template, bool allFree, int oldCount, double lastStepM)
      : this(lengthM, false)
   {
      Title += " · " + name;
      // Inserts the template paragraph at position 1 of UI, ahead of the rows added by the chained
      // constructor.
      UI.Insert(1, Para(template));
      if (lastStepM > 0) _step.Text = FormatOrDefault(lastStepM);
      _atStart.IsChecked = allFree;
      // The replace box is checked and enabled only when poles already exist (oldCount > 0).
      _replace.IsChecked = oldCount > 0;
      _replace.IsEnabled = oldCount > 0;
      UpdateInfo();
   }

   public EnStepWindow(double lengthM, bool zeroOnly) : base(Br.TitleSegment, 380, 200, 200)
   {
      _lengthM = lengthM;
      // In this branch the default step is 15 and no start row is added. _atStart keeps its
      // initial true, so AtStart reports true and the preview counts the extra pole.
      if (zeroOnly)
      {
         Row(StringTable.dAP(), _step, Br.SecondaryPeriod);
         _step.Text = "15";
      }
      else
      {
         Row(StringTable.dAP(), _step, Br.SecondaryPeriod);
         _step.Text = "30";
         Row(StringTable.dAp(), _atStart, Br.SegmentPoint);
      }
      Row(Br.SegmentReplace, _replace, StringTable.GetString30());
      Row(StringTable.GetString30(), _info, StringTable.GetString30());
      _step.TextChanged += (_, _) => UpdateInfo();
      _atStart.Checked += (_, _) => UpdateInfo();
      _atStart.Unchecked += (_, _) => UpdateInfo();
      UpdateInfo();

      Finish(Br.SegmentOk, Ok);
   }
}
