using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Светильники проекта: перечень с числом установленных; для марки можно выбрать замену. Марка,
/// заменённая другой, уходит из перечня; Replacements — прежний ключ → новый.
/// </summary>
public sealed class LightingWindow : KlWindowBase
{
    private readonly ProjectSettings _s;
    private readonly List<(LampMark Lamp, ComboBox Into)> _rows = new();

    public Dictionary<string, string> Replacements { get; } = new();

    public LightingWindow(ProjectSettings s, IReadOnlyDictionary<string, int> usage) : base(StringTable.GetString30(), 760, 330, 300)
    {
        _s = s;
        foreach (var lamp in s.Lamps)
        {
            var into = new ComboBox
            {
                Height = 24,
                ItemsSource = s.Lamps.Select(l => new Choice(l.Mark + (l.PowerW > 0 ? ", " + FormatOrDefault(l.PowerW) + " Вт" : ""), l.Key)).ToArray(),
            };
            Select(into, lamp.Key);
            Row(lamp.Mark + (lamp.Maker.Length > 0 ? " (" + lamp.Maker + ")" : ""), into,
                (usage.TryGetValue(lamp.Key, out var n) ? n : 0).ToString(System.Globalization.CultureInfo.CurrentCulture));
            _rows.Add((lamp, into));
        }
        if (s.Lamps.Count == 0) UI.Add(Para(StringTable.GetString30()));
        Finish(StringTable.OkText(), Store);
    }

    private bool Store()
    {
        Replacements.Clear();
        foreach (var (lamp, into) in _rows)
            if (Value<string>(into) is { Length: > 0 } key && key != lamp.Key && !Replacements.ContainsKey(key))
                Replacements[lamp.Key] = key;
        // A mark replaced by another is no longer offered in the project.
        _s.Lamps.RemoveAll(l => Replacements.ContainsKey(l.Key));
        return true;
    }
}
