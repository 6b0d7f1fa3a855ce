using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Spec;

/// <summary>Виды изделий (<see cref="InstallationInfo.Kind"/>) для разделов спецификации.</summary>
public static class InstallationClasses
{
    /// <summary>Ввод в здание.</summary>
    public const string Electricity = "entry";
    /// <summary>Узел учёта.</summary>
    public const string Metering = "metering";
    /// <summary>Освещение (в т. ч. кабельные линии освещения).</summary>
    public const string Lighting = "lighting";
    /// <summary>Подвеска светильников.</summary>
    public const string Suspension = "suspension";
    /// <summary>Светильники.</summary>
    public const string Lamps = "lamps";
    /// <summary>Заземление.</summary>
    public const string Grounding = "grounding";
}

/// <summary>Значения столбцов спецификации: виды, префиксы, подписи разделов.</summary>
public static class ColumnOps
{
    /// <summary>Вид изделия: электроснабжение (ввод от опоры).</summary>
    public const string Electricity = "electricity";
    public const string Lighting = InstallationClasses.Lighting;
    public const string Suspension = InstallationClasses.Suspension;

    /// <summary>Префикс наименования кабеля (6 знаков), снимаемый при печати.</summary>
    public const string CablePrefix = "Кабель";
    /// <summary>Обозначение единого кабельного документа, заменяемое на «по заказу».</summary>
    public const string CableUnified = "ТУ 16.К71";
    public const string HandCable = "по заказу";
    /// <summary>Начало названия раздела кабельных линий выше 0,4 кВ.</summary>
    public const string KlHigh = "Кабельные линии (КЛ-";
    /// <summary>Префикс (3 знака) группы кабельной линии освещения.</summary>
    public const string Technical = "КЛ:";
    public const string OtherMaterials = "Прочие материалы";
    /// <summary>Слова «ВЛ», снимаемые из названия изделия в подписи.</summary>
    public const string OverheadLine = "ВЛ-0,4 кВ ";
    /// <summary>Сводная пометка: {0} — перечень, {1} — количество.</summary>
    public const string Passthrough = "{0} (всего {1})";
    /// <summary>Способ крепления: на стойке опоры.</summary>
    public const string SupportPost = "post";
    /// <summary>Ключ изделия «стойка опоры».</summary>
    public const string SupportPostItem = "post";
    public const string Undescribed = "Опора без описания";
    /// <summary>Строка лампы в изделии освещения и её замена.</summary>
    public const string LampDefect = "Лампа";
    public const string LampLink = "Лампа (в комплекте светильника)";
}

/// <summary>Районы по гололёду (<see cref="ReferenceData.Regions"/>).</summary>
public static class IceRegion
{
    public static readonly string Third = ReferenceData.Regions[2];
    public static readonly string Fourth = ReferenceData.Regions[3];
}
