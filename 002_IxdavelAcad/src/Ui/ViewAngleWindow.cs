/*
 * Shows one radio button per distinct sheet rotation, followed by a last option to pick a frame by
 * two points, and pre-selects the first rotation. The callback passed to Finish reads the checked
 * button into Chosen and ByPoints, which callers read afterwards. With no rotations, only a
 * message is shown, ByPoints is set true and Chosen stays null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixdavel.Core.Geo;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// A viewport touching N&#39;s text border ≈ a sheet frame: its UCS rotation
/// is the sheet&#39;s X direction. This picks which angle to use (and, for none,
/// falls back to picking a frame by its two edge midpoints).
/// </summary>
public sealed class ViewAngleWindow : KlWindowBase
{
    public SheetAngle? Chosen { get; private set; }
    public bool ByPoints { get; private set; }

    /// <summary>
    /// Pairs each radio button with its rotation; the null rotation marks the two-point option,
    /// which is added last.
    /// </summary>
    private readonly List<(RadioButton rb, SheetAngle? angle)> _options = new();

    public ViewAngleWindow(IReadOnlyList<SheetAngle> angles)
        : base("Разворот для вариантов нормы", 620)
    {
        if (angles.Count == 0)   // nothing on the sheet — only the two-point pick left
        {
            Body.Children.Add(Para("На листе подходящих (касающихся N) видовых экранов нет."));
            Body.Children.Add(Para("Выберите рамку двумя точками (ответите на запрос в командной строке)."));
            ByPoints = true;
            Finish("Ок", () => true);
            return;
        }
        Body.Children.Add(Hint("Листы под N смотрят в разные стороны — у каждого набора рамок свой разворот:"));
        var stack = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        foreach (var a in angles)
        {
            // Lists at most three layout names; five layouts give three quoted names plus " и ещё
            // 2".
            string ls = string.Join(", ", a.Layouts.Take(3).Select(l => "«" + l + "»"));
            if (a.Layouts.Count > 3) ls += $" и ещё {a.Layouts.Count - 3}";
            var rb = new RadioButton { GroupName = "ang", Margin = new Thickness(0, 4, 0, 4), Foreground = Text };
            rb.Content = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Foreground   = Text,
                Text = $"как на вид — {ViewRotation.Deg(a.UcsDeg)}, на листе — {ViewRotation.Deg(a.TwistDeg)}  ({ls}) · экр. {a.Viewports}"
            };
            _options.Add((rb, a));
            stack.Children.Add(rb);
        }
        var other = new RadioButton { GroupName = "ang", Margin = new Thickness(0, 4, 0, 4), Foreground = Text,
            Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Text, Text = "выбрать рамку двумя точками, на себя" } };
        _options.Add((other, null));
        stack.Children.Add(other);
        // Checking the first rotation up front means confirming without a click returns that
        // rotation.
        _options[0].rb.IsChecked = true;
        Body.Children.Add(stack);
        Finish("Ок", SubmitAngle);
    }

    private bool SubmitAngle()
    {
        var hit = _options.FirstOrDefault(o => o.rb.IsChecked == true);
        // FirstOrDefault on this tuple list yields (null, null) when nothing is checked; returning
        // false rejects the submit.
        if (hit.rb is null) { Status.Text = "Выберите вариант."; return false; }
        Chosen   = hit.angle;
        // Only the trailing two-point option has a null rotation, so choosing it sets ByPoints
        // true and Chosen null.
        ByPoints = hit.angle is null;
        return true;
    }
}
