using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>Справочники ядра, загружаемые один раз из папки справочников надстройки.</summary>
public partial class App
{
    private static ReferenceData _reference;
    private static ReferenceTables _tables;

    /// <summary>Справочник опор, пролётов, трансформаторов и изделий.</summary>
    public static ReferenceData Reference => _reference ??= ReferenceData.Load(ReferenceDir);

    /// <summary>Справочники нагрузок (типовые планировки, допустимые пролёты).</summary>
    public static ReferenceTables Tables => _tables ??= ReferenceTables.Load(ReferenceDir);

    /// <summary>Потребитель с типовыми значениями нагрузки из справочника.</summary>
    public static Consumer HouseDefaults(Consumer consumer) => Tables.HouseDefaults(consumer);

    /// <summary>Картинка листа каталога, на котором стоит опора.</summary>
    public static string SheetImagePath(SupportInfo support) => SheetPath(support?.PageImage);
}
