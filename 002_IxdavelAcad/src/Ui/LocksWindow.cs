/*
 * Collects the answers for two yes/no/undecided questions in step 3 of a seven-step dialog series.
 * The constructor builds the hint and two three-state checkboxes. It then hands the base window a
 * callback that copies their states into Cable and Feeder.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

/// <summary>Step 3: жорсткі проводи та фідери.</summary>
public sealed class LocksWindow : KlWindowBase
{
    private readonly CheckBox _cable;
    private readonly CheckBox _feeder;
    /// <summary>
    /// Null means the user left the box in its indeterminate state, not that no answer was read.
    /// </summary>
    public bool? Cable { get; private set; }
    public bool? Feeder { get; private set; }

    public LocksWindow() : base("Етап 3 з 7 · Жорсткі проводи і фідери", 600, 150, 170)
    {
        Hint("Жорсткий провід Кейблесом спазначається ОДИН раз — собі на нотатку, для окремого кабеля. "
            + "Тут же фідер: сполошнений серийним в усі стовпи, або запасний у один. Натисніть «Уточнити щодо бази»: "
            + "узгодження навпроти бази цінніше і визначить точний номер опори.");

        _cable = Check("Жорсткий проводник до опори: так / нідна", 34);
        _feeder = Check("Фідер Кейблесом: так / ні", 60);

        // The callback always returns true, so this step never blocks on validation.
        Finish("ёрооватись", () =>
        {
            Cable = _cable.IsChecked;
            Feeder = _feeder.IsChecked;
            return true;
        });
    }

    private CheckBox Check(string text, double y)
    {
        var box = new CheckBox
        {
            IsThreeState = true,
            Margin = new Thickness(0, y, 0, 0),
        };
        // All three state events rewrite the caption, so the suffix appears or disappears as the
        // user cycles through the states.
        box.Checked += delegate { ApplyCaption(box, text); };
        box.Unchecked += delegate { ApplyCaption(box, text); };
        box.Indeterminate += delegate { ApplyCaption(box, text); };
        ApplyCaption(box, text);
        Body.Children.Add(box);
        return box;
    }

    internal static void ApplyCaption(CheckBox b, string text)
    {
        // The suffix is added only for the indeterminate state; checked and unchecked show the
        // bare text.
        b.Content = text + (b.IsChecked == null ? "бору" : "");
    }
}
