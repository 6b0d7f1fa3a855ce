using System.Runtime.CompilerServices;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Сообщение пользователю: окно поверх AutoCAD; в консоли окна нет - строка команд.
    /// </summary>
    public static void B(string text)
    {
        if (App.IsConsole)
        {
            App.Message(text);
            return;
        }
        ShowBox(text);
    }

    /// <summary>Окно отдельно: WPF грузится, только когда окно действительно показывается.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowBox(string text)
    {
        System.Windows.MessageBox.Show(text, LicenseVersion());
    }

    private static string LicenseVersion() => Obvovio.Core.Licensing.LicenseManager.VersionText;
}
