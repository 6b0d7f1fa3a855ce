using App.Text;

namespace Ixdavel.Acad;

/// <summary>Значения кромки проезжей части по умолчанию (те же, что подставляет чтение кромок, <see cref="Kerbs"/>).</summary>
public static class Kerb
{
    public static string PlaceAlongline => StringTable.DefaultPlace();
    public static string BuildComplete => StringTable.DefaultBuild();
    public static string CurbNone => StringTable.DefaultCurb();
}
