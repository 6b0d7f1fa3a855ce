namespace Ixdavel.Acad;

/// <summary>Значения полей ВРУ (<see cref="VruRecord"/>), хранимые в его данных.</summary>
public static class Q
{
    /// <summary>Охват нагрузки щита.</summary>
    public static class LoadScope
    {
        /// <summary>Нагрузка щита охватывает всю питаемую от него ветвь.</summary>
        public const string EntireBranch = "branch";
    }

    /// <summary>Режим вводов щита.</summary>
    public static class InputMode
    {
        /// <summary>Вводы разделены: нагрузка делится между вводами.</summary>
        public const string Split = "split";
        /// <summary>Секционированный щит (1 и 3 категории).</summary>
        public const string Sections13 = "sections13";
    }

    /// <summary>Материал жил кабеля ввода.</summary>
    public static class Material
    {
        public const string Aluminum = "Al";
    }

    /// <summary>Вид конца ввода.</summary>
    public static class VruEnd
    {
        /// <summary>Щит по имени (без особого вида конца).</summary>
        public const string Name = "";
    }
}
