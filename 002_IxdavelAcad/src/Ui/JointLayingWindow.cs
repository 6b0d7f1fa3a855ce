using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// What the joint laying dialog is given about two lines running side by side.
/// </summary>
public sealed class JointLayingInfo
{
    /// <summary>
    /// Filled by the caller; the window's own checks use only the gap range.
    /// </summary>
    public bool IntoExisting { get; set; }
    public string Stretch { get; set; } = StringTable.GetString30();
    public List<string> Lines { get; } = new();
    public string One { get; set; } = StringTable.GetString30();
    public List<string> OneByLine { get; } = new();
    public List<string> OneWarnings { get; } = new();
    public string OneBlocked { get; set; } = StringTable.GetString30();
    public string Beside { get; set; } = StringTable.GetString30();
    /// <summary>The gap between the two lines, mm.</summary>
    public int ClearMm { get; set; } = 100;
    public string ClearHint { get; set; } = StringTable.GetString30();
    /// <summary>The smallest gap allowed, mm.</summary>
    public int ClearMinMm { get; set; } = 100;
    public string ClearSource { get; set; } = StringTable.GetString30();
}

/// <summary>
/// Asks how two lines running side by side are laid: in one trench, with the gap
/// between them, or each in a trench of its own.
/// </summary>
public sealed class JointLayingWindow : KlWindowBase
{
    private readonly RadioButton _one, _beside;
    private readonly TextBox _clearBox;

    public bool OneTrench { get; private set; }

    /// <summary>
    /// The gap between the two lines, mm; only asked for one trench.
    /// </summary>
    public int ClearMm { get; private set; }

    /// <summary>
    /// One trench is offered unless the info blocks it; <paramref name="beside"/> starts with
    /// separate trenches checked.
    /// </summary>
    public JointLayingWindow(JointLayingInfo info, bool beside) : base(info.Stretch, 620, 200, 120)
    {
        ClearMm = info.ClearMm;
        foreach (var l in info.Lines) UI.Add(Para(l));
        _one = new RadioButton { Content = info.One, GroupName = "laying", Foreground = Text, Margin = new Thickness(0, 8, 0, 0) };
        _beside = new RadioButton { Content = info.Beside, GroupName = "laying", Foreground = Text, Margin = new Thickness(0, 8, 0, 0) };
        UI.Add(_one);
        foreach (var l in info.OneByLine) UI.Add(Hint(l));
        foreach (var w in info.OneWarnings) UI.Add(Para(w, true));
        if (info.OneBlocked.Length > 0)
        {
            _one.IsEnabled = false;
            UI.Add(Para(info.OneBlocked, true));
        }
        UI.Add(_beside);
        _one.IsChecked = !beside && _one.IsEnabled;
        _beside.IsChecked = !(_one.IsChecked == true);
        _clearBox = new TextBox { Text = info.ClearMm.ToString(System.Globalization.CultureInfo.InvariantCulture), Height = 24 };
        Row(info.ClearHint, _clearBox, info.ClearSource);
        _clearBox.IsEnabled = _one.IsChecked == true;
        _one.Checked += (_, _) => _clearBox.IsEnabled = true;
        _beside.Checked += (_, _) => _clearBox.IsEnabled = false;
        Finish(StringTable.OkText(), TryApply);
    }

    private bool TryApply()
    {
        // Neither button checked is refused, so a default answer is never assumed.
        if (_one.IsChecked != true && _beside.IsChecked != true)
        {
            Status.Text = StringTable.dDG();
            return false;
        }

        OneTrench = _one.IsChecked == true;
        if (OneTrench)
        {
            // The gap is asked only for one trench and must be 20 to 2000 mm; it is then rounded,
            // so 99.6 gives 100.
            if (!Number(_clearBox.Text, out double m) || m < 20 || m > 2000)
            {
                Status.Text = StringTable.dDg();
                return false;
            }

            // For separate trenches ClearMm keeps its earlier value.
            ClearMm = (int)Math.Round(m);
        }

        return true;
    }
}
