using System;
using System.Collections.Generic;
using System.IO;
using Obvovio.Core.Licensing;

namespace Obvovio.Core.Support;

/// <summary>
/// Проверка обновлений: сервер называет последний выпуск модуля и страницу загрузки;
/// предлагается только выпуск новее текущего и не отложенный пользователем.
/// </summary>
public static class UpdateCheck
{
    const string SkipFile = "skipped-version.txt";

    /// <summary>Страница загрузки последнего выпуска, названная сервером.</summary>
    public static string PageUrl { get; private set; } = "";

    /// <summary>Версия, которую пользователь решил пропустить.</summary>
    public static string SkippedVersion
    {
        get
        {
            try
            {
                var path = Path.Combine(LicenseManager.Folder, SkipFile);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            }
            catch { return ""; }
        }
        set
        {
            try
            {
                Directory.CreateDirectory(LicenseManager.Folder);
                File.WriteAllText(Path.Combine(LicenseManager.Folder, SkipFile), value ?? "");
            }
            catch { }
        }
    }

    /// <summary>Выпуск, который стоит предложить, или null.</summary>
    public static ReleaseInfo ToOffer()
    {
        var server = FeedbackClient.ServerUrl;
        if (server.Length == 0) return null;

        using var answer = ServerCall.Get(server, "update", new Dictionary<string, string>
        {
            ["module"] = LicenseConfig.Module,
            ["version"] = LicenseManager.AppVersion,
        });
        if (answer == null) return null;

        var version = ServerCall.Text(answer.RootElement, "version");
        if (!IsNewer(version, LicenseManager.AppVersion) || version == SkippedVersion) return null;

        PageUrl = ServerCall.Text(answer.RootElement, "page");
        return new ReleaseInfo(version);
    }

    /// <summary>Сравнение номеров версий по частям; нечисловой номер новее не считается.</summary>
    internal static bool IsNewer(string offered, string current)
    {
        if (!Version.TryParse(offered, out var a)) return false;
        if (!Version.TryParse(current, out var b)) return true;
        return a > b;
    }
}
