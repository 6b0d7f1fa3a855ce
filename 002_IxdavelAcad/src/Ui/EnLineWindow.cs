/*
 * Edits one low-voltage line segment in a dialog. The constructor fills the inputs from a line
 * record and its electrical data, then attaches selection handlers that rebuild the dependent
 * lists and the info text. The phase choice filters the core counts, and the cable mark drives
 * both the core and section lists; each list is rebuilt while the _loading flag keeps the handlers
 * quiet. Refresh describes the cable and adds either a PEN minimum or an RCD note. Apply checks
 * every input and writes back into the shared record and data objects only when all checks pass.
 */
using System;
namespace Ixdavel.Acad.Ui;

using System.Collections.Generic;
using System.Linq;
using global::App.Text;
using Ixdavel.Core.Kl;
using Ixdavel.Core.En;
using NWindows = System.Windows;
using System.Windows.Controls;

/// Interaktivní okno úseku linky nn: název, marka kabelu, počet a průřez vodičů z databáze, vodiče 1f a 3f,
/// fáze, úbytek napětí a stoupání; informuje o minimálním průřezu PEN nebo o citlivosti proudového chrániče.
public sealed partial class EnLineWindow : KlWindowBase
{
    readonly KlLineRecord _line;
    readonly EnLineData _data;
    readonly KlReference _rf;
    readonly TextBox _name = new() { Height = 24 };
    readonly TextBox _du = new() { Height = 24 };
    readonly TextBox _rise = new() { Height = 24 };
    readonly ComboBox _mark = new() { Height = 24 };
    readonly ComboBox _phases = new() { Height = 24 };
    readonly ComboBox _cores = new() { Height = 24 };
    readonly ComboBox _section = new() { Height = 24 };
    readonly ComboBox _phase = new() { Height = 24 };
    readonly TextBlock _info = new() { TextWrapping = NWindows.TextWrapping.Wrap, Margin = new NWindows.Thickness(0, 8, 0, 0) };
    /// <summary>
    /// Stays true during construction and during each list rebuild, so the SelectionChanged
    /// handlers skip their work. The reload methods save and restore the previous value, so a
    /// rebuild started inside the constructor does not clear the flag early.
    /// </summary>
    bool _loading = true;

    public EnLineWindow(KlLineRecord line, EnLineData data, KlReference rf, EnReference en, string fromText, double lengthM)
        : base(StringTable.EnLineTitle() + line.Name, 900, 230, 300)
    {
        _line = line;
        _data = data;
        _rf = rf;
        _info.Foreground = Text2;
        Body.Children.Add(Hint(StringTable.EnFromTo() + fromText + StringTable.EnLengthPrefix() + App.Num(lengthM, StringTable.EnM()) + StringTable.EnHintEnd()));
        _name.Text = line.Name;
        Row(StringTable.Text735(), _name, StringTable.EnNewsegment());
        _phases.ItemsSource = new[] { new Choice(StringTable.EnPhase3(), true), new Choice(StringTable.EnPhase1(), false) };
        Select(_phases, data.ThreePhase);
        // The phases source is shown only when the reference carries a non-empty phase note.
        Row(StringTable.EnConductors(), _phases, en.PhasesNote.Length > 0 ? en.PhasesSource + StringTable.EnPhasesSuffix() : StringTable.GetString30());
        _phase.ItemsSource = PhaseRotation.Phases.Select(p => new Choice(PoleLayout.PhaseName(p), p)).ToArray();
        Select(_phase, data.Phase);
        Row(StringTable.EnPhase(), _phase, StringTable.EnWhichphase());
        // Only cables rated at 1 kV or less are offered, and each mark is also its choice's value.
        _mark.ItemsSource = rf.Cables.Where(c => c.VoltageKv <= 1).Select(c => new Choice(c.Mark, c.Mark)).ToArray();
        Select(_mark, line.Mark);
        Row(StringTable.EnCable(), _mark, StringTable.EnCableName());
        Row(StringTable.EnWires(), _cores, StringTable.GetString30());
        Row(StringTable.EnSection(), _section, StringTable.EnMm2());
        _du.Text = data.DeltaUMax is { } u ? FormatOrDefault(u) : StringTable.GetString30();
        Row(StringTable.EnMaxDrop(), _du, StringTable.EnTypical() + FormatOrDefault(en.VoltageDropDefaultPercent) + StringTable.EnDropSourcePrefix() + en.VoltageDropSource + StringTable.EnDropSourceSuffix());
        _rise.Text = FormatOrDefault(data.RiseStartM);
        Row(StringTable.EnRiseAtStart(), _rise, StringTable.EnRiseHint());
        // Cores and sections load after the mark is selected because both lists come from the
        // chosen cable; _loading is still true here, so no handler runs.
        ReloadCores(line.Cores);
        ReloadSection(line.Section);
        _loading = false;
        // A phase change passes null, so the previous core count is dropped and ReloadCores falls
        // back to the mark's default or the first fitting count.
        _phases.SelectionChanged += (_, _) => { if (!_loading) { ReloadCores(null); Refresh(); } };
        // A mark change passes the current core and section as wanted values, so they stay
        // selected whenever the new cable offers them.
        _mark.SelectionChanged += (_, _) => { if (!_loading) { ReloadCores(Value<int>(_cores)); ReloadSection(Value<int>(_section)); Refresh(); } };
        _cores.SelectionChanged += (_, _) => { if (!_loading) { Refresh(); } };
        _section.SelectionChanged += (_, _) => { if (!_loading) { Refresh(); } };
        Finish(StringTable.Text913(), Apply, _info);
        Refresh();
    }

    /// <summary>
    /// True when the selected phase choice carries the value true.
    /// </summary>
    bool Three => Value<bool>(_phases);

    /// Naplní výběr průřezu vodičů hodnotami zvolené marky kabelu z databáze; požadovaná hodnota
    /// zůstává vždy zvolitelná.
    /// <summary>
    /// Core counts of the chosen mark that suit the phase count: four or more for three phases, up
    /// to three for one phase (all options when none suit). The wanted count stays selected when
    /// offered, else the mark's default, else the first.
    /// </summary>
    void ReloadCores(int? want)
    {
        var loading = _loading;
        _loading = true;
        var cable = _rf.Cable(Value<string>(_mark) ?? StringTable.GetString30());
        var all = cable?.CoresOptions ?? Array.Empty<int>();
        // For example, options 2, 3, 4 and 5 leave 4 and 5 for three phases and 2 and 3 for one
        // phase.
        var fit = all.Where(c => Three ? c >= 4 : c <= 3).ToList();
        if (fit.Count == 0) fit = all.ToList();
        _cores.ItemsSource = fit.Select(c => new Choice(c.ToString(System.Globalization.CultureInfo.InvariantCulture), c)).ToArray();
        // For example, with fitting counts 4 and 5, a wanted 3 and a default 5, the code selects
        // 5. With no cable and no options, it selects 0.
        Select(_cores, want is int w && fit.Contains(w) ? w : cable != null && fit.Contains(cable.DefaultCores) ? cable.DefaultCores : fit.FirstOrDefault());
        _loading = loading;
    }

    void ReloadSection(int? want)
    {
        var loading = _loading;
        _loading = true;
        // Builds distinct, ascending sections, or an empty list when no cable matches the mark.
        var sizes = _rf.Cable(Value<string>(_mark) ?? StringTable.GetString30())?.Sizes.Select(s => s.SectionMm2).Distinct().OrderBy(v => v).ToList() ?? new();
        // A positive wanted section missing from the cable is added. For example, a wanted 35 with
        // sizes 16, 25 and 50 gives 16, 25, 35 and 50 after sorting, so a stored section is never
        // dropped from the list.
        if (want is > 0 && !sizes.Contains(want.Value))
        {
            sizes.Add(want.Value);
        }
        _section.ItemsSource = sizes.OrderBy(v => v).Select(v => new Choice(v.ToString(System.Globalization.CultureInfo.InvariantCulture), v)).ToArray();
        Select(_section, want);
        _loading = loading;
    }

    void Refresh()
    {
        var en = PoleLayout.Reference;
        var cable = _rf.Cable(Value<string>(_mark) ?? StringTable.GetString30());
        var cores = Value<int>(_cores);
        var section = Value<int>(_section);
        var lines = new List<string>();
        if (cable is not null)
        {
            lines.Add(cable.Text(cores, section) + $"{StringTable.EnCableSeparator()}{(cable.Material == StringTable.EnCopperMaterial() ? StringTable.EnCopper() : StringTable.EnAluminium())}{StringTable.GetString223()}{cable.Standard}{StringTable.GetString203()}");
        }
        // True for 4 cores on three phases or 2 cores on one phase. That case gets the PEN note,
        // and every other count gets the RCD note.
        var four = cores == (Three ? 4 : 2);
        // A non-copper or missing cable uses the aluminium minimum.
        var pen = cable?.Material == StringTable.EnCopperMaterial() ? en.PenMinCuMm2 : en.PenMinAlMm2;
        if (four && pen > 0)
        {
            // The too-small warning is added only when a section is chosen and lies below the
            // minimum, for example a section of 10 against a minimum of 16.
            lines.Add($"{StringTable.EnPen()}{FormatOrDefault(pen)}{StringTable.EnMm2Unit()}{en.PenSource}{StringTable.EnPenSuffix()}{(section > 0 && section < pen ? StringTable.EnPenTooSmall() : StringTable.GetString30())}");
        }
        if (!four && en.RcdMa > 0)
        {
            lines.Add(StringTable.EnRcdPrefix() + en.RcdSource + StringTable.EnRcdSeparator() + FormatOrDefault(en.RcdMa) + StringTable.EnSensitively());
        }
        _info.Text = string.Join(StringTable.GetString63(), lines);
    }

    bool Apply()
    {
        // The checks run in order. The first failure sets Status and returns false before anything
        // is written.
        if (_name.Text.Trim().Length == 0)
        {
            Status.Text = StringTable.EnSpecifyname();
            return false;
        }
        var mark = Value<string>(_mark);
        if (mark is not { Length: > 0 })
        {
            Status.Text = StringTable.EnSelectcable();
            return false;
        }
        if (Value<int>(_section) <= 0)
        {
            Status.Text = StringTable.EnEnterconductor();
            return false;
        }
        double? du = null;
        // An empty drop field is allowed and stores null. A filled one must parse to a value above
        // 0 and at most 20.
        if (_du.Text.Trim().Length > 0)
        {
            if (!Number(_du.Text, out var u) || u <= 0 || u > 20)
            {
                Status.Text = StringTable.EnEnterThedrop();
                return false;
            }
            du = u;
        }
        // The rise is required and must lie between 0 and 20 inclusive.
        if (!Number(_rise.Text, out var rise) || rise < 0 || rise > 20)
        {
            Status.Text = StringTable.EnEnterbetween();
            return false;
        }
        // The record and data are changed only here, after every check has passed. The phase falls
        // back to the L1 string when none is selected.
        _line.Name = _name.Text.Trim();
        _line.Mark = mark;
        _line.Cores = Value<int>(_cores);
        _line.Section = Value<int>(_section);
        _data.ThreePhase = Three;
        _data.Phase = Value<string>(_phase) ?? StringTable.EnL1();
        _data.DeltaUMax = du;
        _data.RiseStartM = rise;
        return true;
    }
}
