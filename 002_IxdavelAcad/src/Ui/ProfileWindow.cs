/*
 * Collects the parameters of a bore profile in a dialog and writes them back into the ProfileData
 * it was given. The caller supplies the geometry calculation, the pipe text and the suggested
 * bottom as delegates. Each button either reads and validates the boxes, runs a calculation, or
 * records a ProfileAction and closes with it. Read is the single point where box text becomes
 * data, and every action passes through it first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad.Ui;

/// <summary>Чем закрыто окно профиля прокола: что команда делает дальше.</summary>
public enum ProfileAction
{
    /// <summary>Построить профиль на чертеже.</summary>
    Draw,
    /// <summary>Посмотреть чертёж и вернуться в окно.</summary>
    Peek,
    /// <summary>Указать отметки земли на чертеже.</summary>
    PickGround,
    /// <summary>Указать препятствия на чертеже.</summary>
    PickObstacle,
    /// <summary>Найти препятствия по сетям чертежа.</summary>
    FindGeo,
    /// <summary>Только сохранить данные профиля.</summary>
    Save,
}

/// <summary>
/// Профиль прокола (ГНБ): глубины и углы входа/выхода, радиус, дно; земля и препятствия
/// набираются на чертеже (окно закрывается с нужным Action и открывается снова). «Рассчитать»
/// строит ось по введённым данным и показывает итог; OK — построить профиль.
/// </summary>
public sealed class ProfileWindow : KlWindowBase
{
    /// <summary>
    /// Supplied by the caller, so the window itself does no profile geometry; each is called only
    /// after Read has succeeded.
    /// </summary>
    private readonly Func<ProfileData, BoreResult> _calcBore;
    private readonly Func<ProfileData, string> _pipeText;
    private readonly Func<ProfileData, double?> _suggestBottom;
    private readonly TextBox _entryDepth, _exitDepth, _entryAngle, _exitAngle, _radius, _bottom, _minDepth;
    private readonly CheckBox _byDepth;
    private readonly TextBlock _result;

    /// <summary>
    /// The same object passed in as work, edited in place by Read, so the caller sees the entered
    /// values after any successful close.
    /// </summary>
    public ProfileData Data { get; }
    /// <summary>
    /// Stays Draw unless a button records another action through Close.
    /// </summary>
    public ProfileAction Action { get; private set; } = ProfileAction.Draw;

    public ProfileWindow(ProfileData work, string title, string headerText, double lengthM, List<ObstacleKind> kinds,
        Func<ProfileData, BoreResult> calcBore, GnbPipeRules? gnb, Func<ProfileData, string> pipeText,
        Func<ProfileData, double?> suggestBottom, string radiusText)
        : base(title, 760, 260, 160)
    {
        Data = work;
        _calcBore = calcBore;
        _pipeText = pipeText;
        _suggestBottom = suggestBottom;
        UI.Add(Para(headerText));
        _entryDepth = Box(work.EntryDepthM);
        Row("Глубина входа, м", _entryDepth);
        _entryAngle = Box(work.EntryAngleDeg);
        Row("Угол входа, °", _entryAngle);
        _exitDepth = Box(work.ExitDepthM);
        Row("Глубина выхода, м", _exitDepth);
        _exitAngle = Box(work.ExitAngleDeg);
        Row("Угол выхода, °", _exitAngle);
        _radius = Box(work.RadiusM);
        Row("Радиус изгиба, м", _radius, radiusText);
        _byDepth = new CheckBox { IsChecked = work.BottomByDepth };
        Row("Дно — по глубине", _byDepth);
        // One box serves both bottom modes; the flag decides whether the stored depth or the
        // stored elevation is shown.
        _bottom = new TextBox { Height = 24, Text = Text(work.BottomByDepth ? work.BottomDepthM : work.BottomElevM) };
        Row("Дно, м", _bottom, "пусто — по расчёту");
        _minDepth = new TextBox { Height = 24, Text = Text(work.MinDepthM) };
        Row("Наименьшая глубина, м", _minDepth);
        UI.Add(Hint(FormatOrDefault(lengthM) + " м · земля: " + work.Ground.Count + " · препятствий: " + work.Obstacles.Count
            + (kinds.Count > 0 ? " (" + string.Join(", ", kinds.Select(k => k.ToString()).Distinct()) + ")" : "")
            + (gnb != null ? " · ГНБ" : "")));
        _result = Para("");
        UI.Add(_result);
        // Each button goes through Read first. The ground-bottom button also unticks by-depth, so
        // the suggested value is then read as an elevation.
        Finish(StringTable.OkText(), () => Close(ProfileAction.Draw),
            Control("Рассчитать", (_, _) => Calculate()),
            Control("Дно по земле", (_, _) => { if (Read() && _suggestBottom(Data) is double b) { _byDepth.IsChecked = false; _bottom.Text = Text(b); } }),
            Control("Земля…", (_, _) => CloseWith(ProfileAction.PickGround)),
            Control("Препятствия…", (_, _) => CloseWith(ProfileAction.PickObstacle)),
            Control("Найти по сетям", (_, _) => CloseWith(ProfileAction.FindGeo)),
            Control("Посмотреть", (_, _) => CloseWith(ProfileAction.Peek)),
            Control("Сохранить", (_, _) => CloseWith(ProfileAction.Save)));
    }

    /// <summary>
    /// Invariant culture with up to three decimals, so 1.23456 shows as "1.235" and 2.5 as "2.5".
    /// </summary>
    private static TextBox Box(double v) => new TextBox { Height = 24, Text = v.ToString("0.###", CultureInfo.InvariantCulture) };

    /// <summary>
    /// A null value gives an empty box, which Read turns back into null.
    /// </summary>
    private static string Text(double? v) => v is double d ? d.ToString("0.###", CultureInfo.InvariantCulture) : "";

    /// <summary>Reads the boxes into Data; false with a note when a number is wrong.</summary>
    private bool Read()
    {
        // Depths must not be negative and the radius must be above zero; the angles are not
        // range-checked.
        if (!Number(_entryDepth.Text, out var ed) || !Number(_exitDepth.Text, out var xd) || !Number(_entryAngle.Text, out var ea)
            || !Number(_exitAngle.Text, out var xa) || !Number(_radius.Text, out var r) || ed < 0 || xd < 0 || r <= 0)
        {
            Status.Text = "Глубины, углы и радиус — числа; радиус больше нуля.";
            return false;
        }
        // Empty bottom and minimum-depth boxes mean no value, not zero.
        double? bottom = null, min = null;
        if (_bottom.Text.Trim().Length > 0)
        {
            if (!Number(_bottom.Text, out var b)) { Status.Text = "Дно — число в метрах."; return false; }
            bottom = b;
        }
        if (_minDepth.Text.Trim().Length > 0)
        {
            if (!Number(_minDepth.Text, out var m) || m < 0) { Status.Text = "Наименьшая глубина — число не меньше нуля."; return false; }
            min = m;
        }
        // Data is written only after every check has passed, so a failed read leaves it unchanged.
        Data.EntryDepthM = ed; Data.ExitDepthM = xd; Data.EntryAngleDeg = ea; Data.ExitAngleDeg = xa; Data.RadiusM = r;
        Data.BottomByDepth = _byDepth.IsChecked == true;
        // Only the field matching the mode keeps the value; the other is cleared so the two never
        // disagree.
        if (Data.BottomByDepth) { Data.BottomDepthM = bottom; Data.BottomElevM = null; }
        else { Data.BottomElevM = bottom; Data.BottomDepthM = null; }
        Data.MinDepthM = min;
        // Clears any earlier validation note once the input is valid.
        Status.Text = "";
        return true;
    }

    private void Calculate()
    {
        if (!Read()) return;
        var r = _calcBore(Data);
        // A profile that was not built shows only its errors; a built one lists its errors below
        // the summary.
        _result.Text = r.Built
            ? "Длина " + FormatOrDefault(r.LengthM) + " м, наибольшая глубина " + FormatOrDefault(r.MaxDepthM) + " м; " + _pipeText(Data)
              + (r.Errors.Count > 0 ? "\n" + string.Join("\n", r.Errors) : "")
            : string.Join("\n", r.Errors);
        // The warning colour is used whenever errors exist, even if the profile was built.
        _result.Foreground = r.Errors.Count > 0 ? Warn : Text2;
    }

    /// <summary>
    /// Does not close the window; it records the action only if the input reads cleanly and reports
    /// whether it did.
    /// </summary>
    private bool Close(ProfileAction action)
    {
        if (!Read()) return false;
        Action = action;
        return true;
    }

    private void CloseWith(ProfileAction action)
    {
        // Setting DialogResult closes the dialog. On invalid input it stays open with the status
        // note.
        if (Close(action)) DialogResult = true;
    }
}
