/*
 * Shows a transformer type's reference data, read only, in a window whose OK action just returns
 * true, so nothing is stored. Show builds the private card window, sets its owner only when one is
 * passed, and hands it to Modal.Show.
 */
using System.Globalization;
using System.Windows;
using App.Text;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>Справочная карточка типа трансформатора: только показ, в документ ничего не пишется.</summary>
public static class TransformerRefCard
{
    public static void Show(TransformerInfo t, string title, Window owner)
    {
        var w = new CardWindow(t, title);
        if (owner != null) w.Owner = owner;
        Modal.Show(w);
    }

    private sealed class CardWindow : KlWindowBase
    {
        public CardWindow(TransformerInfo t, string title) : base(title, 520, 200, 260)
        {
            // Row labels are the property names themselves, taken with nameof (for example
            // "SnKva"), not translated captions.
            Row(nameof(t.Type), Value(t.Type));
            Row(nameof(t.SnKva), Value(App.Num(t.SnKva)));
            Row(nameof(t.U1Kv), Value(App.Num(t.U1Kv) + " / " + App.Num(t.U2Kv)));
            Row(nameof(t.Connection), Value(t.Connection));
            Row(nameof(t.UkPercent), Value(App.Num(t.UkPercent)));
            // The two loss rows are added only when their nullable values are present. The text
            // fields below are tested with Length, so each must be non-null, even if empty.
            if (t.PkW is double pk) Row(nameof(t.PkW), Value(App.Num(pk)));
            if (t.P0W is double p0) Row(nameof(t.P0W), Value(App.Num(p0)));
            if (t.Insulation.Length > 0) Row(nameof(t.Insulation), Value(t.Insulation));
            if (t.Execution.Length > 0) Row(nameof(t.Execution), Value(t.Execution));
            if (t.Note.Length > 0) UI.Add(Para(t.Note));
            if (t.Source.Length > 0) UI.Add(Hint(t.Source));
            Finish(StringTable.OkText(), () => true);
        }

        private System.Windows.Controls.TextBlock Value(string text) =>
            new System.Windows.Controls.TextBlock { Text = text, Foreground = Text, TextWrapping = TextWrapping.Wrap };
    }
}
