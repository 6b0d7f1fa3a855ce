/*
 * Holds a fixed array of seven copy items, read from the string table once when the class
 * initializes.
 */
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Пункты для копирования.</summary>
public static class EnCopyText
{
    public static readonly string[] Items = { StringTable.CopyItem1(), StringTable.CopyItem2(), StringTable.CopyItem3(), StringTable.CopyItem4(),
        StringTable.CopyItem5(), StringTable.CopyItem6(), StringTable.CopyItem7()};
}
