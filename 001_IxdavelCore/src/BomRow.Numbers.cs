using System.Globalization;

namespace Ixdavel.Core.Spec;

public sealed partial class BomRow
{
    /// <summary>Строка раздела верхнего уровня (номер без точки: «1», «2», ...).</summary>
    public static bool IsFile(BomRow r) => r.Level == 1 && !r.Number.Contains('.');

    /// <summary>Номер строки числом; 0, если номер не число.</summary>
    public static int Ordinal(BomRow r) =>
        int.TryParse(r.Number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
}
