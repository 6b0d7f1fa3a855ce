using AcadTools;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Fenêtre du schéma d'un TP : appareils d'arrivée, de protection et de
/// couplage, et barre de chaque ligne.
/// </summary>
public sealed class EkSchemeWindow : KlWindowBase
{
    /// <summary>Posé par le bouton qui ouvre les lignes du TP : la boîte se
    /// ferme alors sans valider.</summary>
    public bool OpenTpLines { get; private set; }
    private readonly TpRecord _tp;
    private readonly IReadOnlyList<KlLineRecord> _lines;
    private readonly DeviceInputPanel _input;
    private readonly DeviceInputPanel _inputProt;
    private readonly DeviceInputPanel _coupler;
    private readonly List<(KlLineRecord Line, System.Windows.Controls.ComboBox Crit, TextBlock Summary)> _rows;

    /// <summary>
    /// Le schéma unifilaire du TP : appareils d'entrée, de protection d'entrée et de couplage, puis
    /// une pastille par ligne avec sa barre ; <paramref name="target"/> nomme l'arrivée de la ligne.
    /// </summary>
    public EkSchemeWindow(TpRecord tp, IReadOnlyList<KlLineRecord> lines, Ixdavel.Core.Kl.KlReference rf, Func<KlLineRecord, string> target)
        : base(tp.Name, 900, 230, 460)
    {
        _tp = tp;
        _lines = lines;
        var kinds = new[] { ("ВА", DeviceKinds.CircuitBreaker), ("ВН", "выключатель нагрузки"), ("—", DeviceKinds.None) };
        _input = new DeviceInputPanel(kinds, new OneLineDevice { Kind = tp.InputKind, Type = tp.InputType, NominalA = tp.InputA });
        Row("Ввод", _input);
        _inputProt = new DeviceInputPanel(kinds, new OneLineDevice { Kind = tp.InputProtKind, Type = tp.InputProtType, NominalA = tp.InputProtA });
        Row("Защита ввода", _inputProt);
        _coupler = new DeviceInputPanel(kinds, new OneLineDevice { Kind = tp.CouplerKind, Type = tp.CouplerType, NominalA = tp.CouplerA });
        Row("Секционный", _coupler);
        _rows = new List<(KlLineRecord Line, System.Windows.Controls.ComboBox Crit, TextBlock Summary)>();
        foreach (var l in lines)
        {
            var crit = new System.Windows.Controls.ComboBox { Height = 24, ItemsSource = new[] { new Choice("1 с.ш.", 1), new Choice("2 с.ш.", 2) } };
            Select(crit, l.Bus == 2 ? 2 : 1);
            var summary = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            FillRow(summary, l, rf);
            Row(l.Name + " → " + target(l), crit);
            // The line's summary takes the row's hint column.
            System.Windows.Controls.Grid.SetRow(summary, Grid.RowDefinitions.Count - 1);
            System.Windows.Controls.Grid.SetColumn(summary, 2);
            summary.Margin = new Thickness(10, 0, 0, 0);
            Grid.Children.Add(summary);
            _rows.Add((l, crit, summary));
        }
        Refresh();
        var tpLines = Control("Линии ТП…", (_, _) => { OpenTpLines = true; DialogResult = false; });
        Finish(StringTable.OkText(), ApplyEdits, tpLines);
    }

    /// <summary>Le type d'appareil de départ d'une ligne suivi de son texte,
    /// <c>null</c> si la ligne n'en a pas.</summary>
    public static string Apparatus(KlLineRecord l)
    {
        string fd = CableLayout.FeederText(l.Feeder);
        // A feeder with empty text counts as no apparatus, the same as null.
        return fd == null || fd.Length == 0 ? null
            : (l.Feeder.IsFuse ? StringTable.DYF() : StringTable.DYe()) + fd;
    }

    /// <summary>Remplit la pastille d'une ligne : l'appareil (en alerte s'il
    /// n'est pas défini), puis le reste du résumé.</summary>
    private void FillRow(System.Windows.Controls.TextBlock block, KlLineRecord l,
        Ixdavel.Core.Kl.KlReference rf)
    {
        block.Inlines.Clear();
        string app = Apparatus(l);
        block.Inlines.Add(new System.Windows.Documents.Run(app ?? StringTable.vE())
        {
            Foreground = app == null ? Warn : Text
        });
        // Summary already contains the apparatus as one part; it is filtered out here so it is not
        // shown twice, once highlighted and once in the grey text.
        string sum = string.Join(StringTable.Fc(),
            Summary(l, rf).Split(new[] { StringTable.Fc() }, StringSplitOptions.None)
            .Where(x => x != (app ?? StringTable.DYG())));
        if (sum.Length > 0)
        {
            block.Inlines.Add(new System.Windows.Documents.Run(StringTable.Fc() + sum)
            {
                Foreground = Text2,
                FontSize = 11
            });
        }
    }

    /// <summary>Le résumé d'une ligne : sectionnement, appareil, compteur
    /// et, s'il y en a une, la tête.</summary>
    public static string Summary(KlLineRecord l, Ixdavel.Core.Kl.KlReference rf)
    {
        var parts = new List<string>
        {
            l.SwitchOn
                ? StringTable.cGB()
                    + (l.SwitchType.Length > 0 ? StringTable.GetString53() + l.SwitchType : StringTable.GetString30())
                    + (l.SwitchA is { } psa ? StringTable.GetString53() + App.Num(psa, StringTable.eW()) + StringTable.vF() : StringTable.GetString30())
                : StringTable.DYf()
        };
        parts.Add(Apparatus(l) ?? StringTable.DYG());
        OneLineMeter m = l.Meter;
        // With no meter placement the summary stops after the meter part, so the after-meter
        // device and the head are not listed even if set.
        if (m.Place == StringTable.pp())
        {
            parts.Add(StringTable.DYg());
            return string.Join(StringTable.Fc(), parts);
        }
        else
        {
            parts.Add(StringTable.DYH() + MeterPlaces.Title(m.Place)
                + (m.ViaCt
                    ? StringTable.DYI() + (m.CtRatio.Length > 0 ? StringTable.GetString53() + m.CtRatio : StringTable.GetString30())
                    + (MeterPlaces.Cabinet(m.Place)
                        ? (m.CtInCabinet ? StringTable.DYJ() : StringTable.DYi()) : StringTable.GetString30())
                    : StringTable.DYh()));
            if (m.After.Present)
                parts.Add(StringTable.DYj() + (m.After.Kind == StringTable.aSH() ? StringTable.DxZ() : StringTable.bdD()) + (m.After.NominalA is { } aa ? StringTable.GetString53() + App.Num(aa, StringTable.eW()) + StringTable.vF() : StringTable.GetString30()));
            if (l.HasHead)
                parts.Add(StringTable.DYK() + l.HeadText(rf) + StringTable.GetString223() + App.Num(m.HeadLengthM, StringTable.eX()) + StringTable.SU());
        }
        return string.Join(StringTable.Fc(), parts);
    }

    /// <summary>Les cases suivent le second transfo : s’il n’y en a pas, le n° 2
    /// n’est proposé nulle part — les valeurs sont remises à 1.</summary>
    private void Refresh()
    {
        // Without a second transformer the coupler and the bus choices are disabled and every bus
        // choice is reset to 1.
        bool two = _tp.Transformer2 is not null;
        _coupler.IsEnabled = two;
        foreach ((KlLineRecord Line, System.Windows.Controls.ComboBox Crit, TextBlock Summary) in _rows)
        {
            System.Windows.Controls.ComboBox crit = Crit;
            crit.IsEnabled = two;
            if (!two)
                Select(crit, 1);
        }
    }

    /// <summary>
    /// Recopie les trois appareils saisis dans le TP, puis la barre de chaque
    /// ligne — <c>false</c> si une saisie est invalide.
    /// </summary>
    private bool ApplyEdits()
    {
        var input = new OneLineDevice();
        var inputProt = new OneLineDevice();
        var coupler = new OneLineDevice();
        // The three devices are read into scratch objects first, so the TP is only written once
        // all three have passed; the first failure sets its own status text.
        if (!_input.TryReadInput(input))
        {
            Status.Text = StringTable.DYk();
            return false;
        }
        if (!_inputProt.TryReadInput(inputProt))
        {
            Status.Text = StringTable.DYL();
            return false;
        }
        if (!_coupler.TryReadInput(coupler))
        {
            Status.Text = StringTable.DYl();
            return false;
        }
        _tp.InputKind = input.Kind;
        _tp.InputType = input.Type;
        _tp.InputA = input.NominalA;
        _tp.InputProtKind = inputProt.Kind;
        _tp.InputProtType = inputProt.Type;
        _tp.InputProtA = inputProt.NominalA;
        _tp.CouplerKind = coupler.Kind;
        _tp.CouplerType = coupler.Type;
        _tp.CouplerA = coupler.NominalA;
        // Called after all nine fields are set, so it sees the new devices.
        _tp.SchemeToRu();
        foreach ((KlLineRecord line, System.Windows.Controls.ComboBox crit, TextBlock summary) in _rows)
            line.Bus = _tp.Transformer2Key.Length > 0 && Value<int>(crit) == 2 ? 2 : 1;
        return true;
    }
}
