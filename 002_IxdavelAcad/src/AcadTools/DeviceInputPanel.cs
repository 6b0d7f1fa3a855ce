/*
 * A horizontal row for editing one device: a kind combo filled from (label, tag) pairs, a type box
 * and a nominal-current box, all preloaded from a OneLineDevice. Selection changes and enabled
 * changes both run Refresh, which greys the type and current boxes when the kind equals
 * StringTable.pp() or the panel is disabled, then raises KindChanged. TryReadInput checks the
 * current text and writes the row back into a device.
 */
using App.Text;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AcadTools;

/// <summary>
/// Ligne de saisie d'un appareil du schéma : kind, type et In éditables.
/// </summary>
internal sealed class DeviceInputPanel : StackPanel
{
    private static readonly Brush Caption = new SolidColorBrush(Color.FromRgb(169, 177, 189));
    private readonly ComboBox _kind = new ComboBox { Height = 24, Width = 122 };
    private readonly TextBox _type = new TextBox { Height = 24, Width = 104, ToolTip = StringTable.cQG() };
    private readonly TextBox _amp = new TextBox { Height = 24, Width = 50, ToolTip = StringTable.cQg() };

    private static TextBlock Cap(string text) => new TextBlock
    {
        Text = text,
        Foreground = Caption,
        FontSize = 11,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(8, 0, 4, 0)
    };

    public DeviceInputPanel(IReadOnlyList<(string Label, string Tag)> kinds,
        OneLineDevice d)
    {
        Orientation = Orientation.Horizontal;
        foreach ((string label, string tag) in kinds)
            _kind.Items.Add(new ComboBoxItem { Content = label, Tag = tag });
        // When no tag matches d.Kind the first item is chosen, so kinds must hold at least one
        // entry.
        _kind.SelectedItem = _kind.Items.Cast<ComboBoxItem>()
            .FirstOrDefault(i => (string)i.Tag == d.Kind) ?? _kind.Items[0];
        _type.Text = d.Type;
        _amp.Text = d.NominalA is { } a
            ? a.ToString(StringTable.eY(), CultureInfo.GetCultureInfo(StringTable.GetString340()))
            : StringTable.GetString30();

        Children.Add(_kind);
        Children.Add(Cap(StringTable.cQH()));
        Children.Add(_type);
        Children.Add(Cap(StringTable.cQh()));
        Children.Add(_amp);

        _kind.SelectionChanged += (_, _) => Refresh();
        IsEnabledChanged += (_, _) => Refresh();
        // The initial call sets the boxes' enabled state for the preloaded kind; KindChanged fires
        // here before any caller can subscribe.
        Refresh();
    }

    /// <summary>Le <c>kind</c> courant, lu sur l'élément choisi.</summary>
    public string Kind => (string)((ComboBoxItem)_kind.SelectedItem).Tag;

    /// <summary>Levé à chaque rafraîchissement de la ligne.</summary>
    public event System.Action KindChanged;

    private void Refresh()
    {
        bool connected = Kind != StringTable.pp() && IsEnabled;
        _type.IsEnabled = connected;
        _amp.IsEnabled = connected;
        KindChanged?.Invoke();
    }

    /// <summary>Recopie ce qui décrit le device dans <paramref name="d"/> —
    /// <c>false</c> si le champ <c>In</c> est rempli mais pas un nombre strictement
    /// positif.</summary>
    public bool TryReadInput(OneLineDevice d)
    {
        double? amps = null;
        if (_amp.Text.Trim().Length > 0)
        {
            // The comma becomes a dot, so "12,5" parses as 12.5 under the invariant culture; "0"
            // or "-3" is rejected, while a blank field leaves amps null.
            if (!double.TryParse(_amp.Text.Trim().Replace(',', '.'),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out double v) || v <= 0)
            {
                // Returning here leaves d untouched, so a bad entry never half-writes the device.
                return false;
            }
            amps = v;
        }
        d.Kind = Kind;
        // For this kind the type and current are cleared, whatever text the disabled boxes still
        // hold.
        if (Kind == StringTable.pp())
        {
            d.Type = StringTable.GetString30();
            d.NominalA = null;
        }
        else
        {
            d.Type = _type.Text.Trim();
            d.NominalA = amps;
        }
        return true;
    }
}
