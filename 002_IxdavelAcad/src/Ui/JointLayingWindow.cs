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
