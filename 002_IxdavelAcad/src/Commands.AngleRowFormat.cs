using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Угол ряда отчёта: 0, 5, 10 … градусов.</summary>
    private static double ScaleByFive(int index) => index * 5.0;

    /// <summary>Угол в градусах по формату углов.</summary>
    private static string FormatAngle(double degrees) => App.Num(degrees, StringTable.AngleFormat());
}
