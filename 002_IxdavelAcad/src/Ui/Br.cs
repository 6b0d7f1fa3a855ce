/*
 * Holds the Russian captions, field labels and tooltips for the outdoor-lighting and line-feed
 * windows as compile-time constants, so their values are built into the code that uses them and a
 * change needs a rebuild.
 */
namespace Ixdavel.Acad.Ui;

/// <summary>Подписи окон наружного освещения и питания (кнопки, строки, подсказки).</summary>
internal static class Br
{
    public const string Apply = "Применить";
    public const string TitleOutLamp = "Светильник наружного освещения";
    public const string TitleOutLampCompact = "Светильник";
    public const string LampPick = "Светильник:";
    public const string LampHeight = "Высота установки, м:";
    public const string LampHeightTip = "над уровнем земли";
    public const string LampArm = "Вылет кронштейна, м:";
    /// <summary>
    /// This tooltip tells the user that an arm overhang of 0 means the lamp has no bracket.
    /// </summary>
    public const string LampArmTip = "0 — без кронштейна";
    public const string LampTilt = "Наклон, °:";
    public const string LampSource = "Источник света:";
    public const string LampSourceTip = "для расчёта освещённости";
    /// <summary>
    /// These are the two light-source choices, the standard abbreviations for mercury and
    /// high-pressure sodium lamps.
    /// </summary>
    public const string LampSourceHp = "ДРЛ";
    public const string LampSourceNa = "ДНаТ";
    public const string LampLabel = "Подпись:";
    public const string LampRefresh = "Обновить перечень";
    public const string ContourLabel = "Примечание:";
    public const string DeviceInline = "аппарат в линии";
    public const string Note = "в перечень";
    public const string ContourPlacement = "Размещение:";
    public const string PlacementFormula = "по высоте и вылету";
    /// <summary>
    /// The texts from here to SegmentOk label the window that splits a segment at a set step.
    /// </summary>
    public const string TitleSegment = "Разбивка участка";
    public const string SecondaryPeriod = "шаг разбивки";
    public const string SegmentPoint = "точка в начале участка";
    public const string SegmentReplace = "Заменить прежнюю разбивку";
    public const string SegmentOk = "Разбить";
    /// <summary>
    /// The texts from here on label the line-feed window, where a source, apparatus, connection
    /// point and input cable are chosen.
    /// </summary>
    public const string TitleFeed = "Питание линии";
    public const string TpPick = "Источник питания:";
    public const string TpTip = "ТП или новый источник";
    /// <summary>
    /// The trailing space keeps whatever is appended after "Новый:" apart from the label.
    /// </summary>
    public const string TpNew = "Новый: ";
    public const string ChainInterruptor = "Аппарат в цепи:";
    public const string ChainInterruptorTip = "разъединитель на выходе";
    public const string ChainNo = "Нет";
    public const string ChainYes = "Есть";
    public const string DoorPick = "Место подключения:";
    public const string PrimaryShieldFittingEnd = "щит или конец линии";
    public const string DbUpdate = "Кабель ввода:";
    public const string DbUpdateTip = "из базы или свой";
    /// <summary>
    /// This and DbUpdateOther are the two choices for the input cable: from the database, or the
    /// user's own.
    /// </summary>
    public const string DbUpdateNone = "Из базы";
    public const string DbUpdateOther = "Свой";
    public const string DbUpdateData = "оставить связь с источником";
    /// <summary>
    /// This offset in metres from a line's end is for connecting in the middle of a line.
    /// </summary>
    public const string CancelIntersectingEnd = "Отступ от конца, м:";
    public const string CancelIntersectingEndTip = "для подключения в середине линии";
    public const string Connected = "Подключена";
    public const string Disconnect = "Отключить";
}
