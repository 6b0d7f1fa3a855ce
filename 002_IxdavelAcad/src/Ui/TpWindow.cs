/*
 * Builds the editing card for a substation record: a name box, two transformer lists drawn from
 * the reference table, sorted by primary voltage and then by rated power, an "existing" check box,
 * and then the passed text lines shown as paragraphs. The controls start from the record's values.
 * The record is written only in Store, which Finish attaches to OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Карточка подстанции: название, тип первого и второго трансформатора, существующая ли; под ними —
/// отходящие линии и линии второй секции. Запись изменяется только по OK.
/// </summary>
public sealed class TpWindow : KlWindowBase
{
    private readonly TpRecord _tp;
    private readonly TextBox _name;
    private readonly ComboBox _t1, _t2;
    private readonly CheckBox _existing;

    public TpWindow(TpRecord tp, List<string> exits, string loadMethod, string ice, List<string> busLines)
        : base(tp.Name, 760, 230, 300)
    {
        _tp = tp;
        _name = new TextBox { Text = tp.Name, Height = 24 };
        Row("Название:", _name);
        var types = App.Reference.Transformers
            .OrderBy(t => t.U1Kv).ThenBy(t => t.SnKva)
            .Select(t => new Choice(t.Type + ", " + App.Num(t.SnKva) + " кВ·А, " + App.Num(t.U1Kv) + "/" + App.Num(t.U2Kv) + " кВ", t.Key)).ToArray();
        _t1 = new ComboBox { Height = 24, ItemsSource = types };
        Select(_t1, tp.TransformerKey);
        Row("Т1", _t1);
        // The Т2 list starts with a "—" entry whose value is the empty string, so choosing it
        // stores an empty key, meaning no second transformer.
        _t2 = new ComboBox { Height = 24, ItemsSource = new[] { new Choice("—", "") }.Concat(types).ToArray() };
        Select(_t2, tp.Transformer2Key);
        Row("Т2", _t2);
        _existing = new CheckBox { IsChecked = tp.Existing };
        Row("Существующая", _existing);
        // The hint appears only when at least one of the two strings is non-empty, and it joins
        // just the non-empty ones with " · ".
        if (!string.IsNullOrEmpty(loadMethod) || !string.IsNullOrEmpty(ice))
            UI.Add(Hint(string.Join(" · ", new[] { loadMethod, ice }.Where(x => !string.IsNullOrEmpty(x)))));
        foreach (var e in exits) UI.Add(Para(e));
        foreach (var b in busLines) UI.Add(Para(b, true));
        Finish(StringTable.OkText(), Store);
    }

    private bool Store()
    {
        var name = _name.Text.Trim();
        // Nothing is assigned before this check, so a blank or whitespace-only name leaves the
        // whole record unchanged.
        if (name.Length == 0) { Status.Text = "Укажите название"; return false; }
        _tp.Name = name;
        // When Т1 gives no value, the old key is kept. Т2 gives an empty key in that case instead.
        _tp.TransformerKey = Value<string>(_t1) ?? _tp.TransformerKey;
        _tp.Transformer2Key = Value<string>(_t2) ?? "";
        _tp.Existing = _existing.IsChecked == true;
        return true;
    }
}
