using System;
using System.IO;
using System.Text.Json;
using App.Text;
using Obvovio.Core.Licensing;
using Obvovio.Core.Support;

namespace Ixdavel.Acad;

/// <summary>
/// Диагностика → автору: адрес сервера обратной связи и строка сборки.
/// </summary>
public static class FeedbackService
{
    /// <summary>Откуда взялся адрес сервера обратной связи.</summary>
    public static string ConfigSource { get; private set; } = StringTable.NoConfigSource();

    public static void Init()
    {
        try
        {
            // Адрес из конфигурации лицензии важнее файла на диске;
            // файл — только запасной путь.
            if (LicenseConfig.ServerUrl.Length > 0)
            {
                // When the license configuration has a server, the file is never read and
                // FallbackServerUrl stays unset.
                ConfigSource = StringTable.LicenseConfigSource();
                return;
            }

            var path = Path.Combine(App.RootDir, StringTable.GetString190(),
                StringTable.FeedbackConfigDir(), StringTable.FeedbackConfigFile());
            // A missing file is a normal case: there is simply no fallback address.
            if (!File.Exists(path)) return;

            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            // GetProperty throws when the key is absent; the catch below then leaves the address
            // unset.
            var server = doc.RootElement.GetProperty(StringTable.ServerProperty());
            FeedbackClient.FallbackServerUrl =
                server.GetString() ?? StringTable.GetString30();
            // ConfigSource names the file only when the client reports itself available with the
            // address read from it.
            if (FeedbackClient.Available) ConfigSource = StringTable.FileConfigSource();
        }
        catch
        {
            // Конфигурация не прочитана — остаёмся без запасного адреса.
        }
    }

    /// <summary>Строка сборки: версия и время сборки надстройки.</summary>
    public static string BuildLine
    {
        get
        {
            try
            {
                // The build time is the write time of the assembly file on disk, not a stamp
                // stored in the assembly.
                var built = File.GetLastWriteTime(typeof(FeedbackService).Assembly.Location).ToString(StringTable.GetString198());
                // The version is shown only when AppVersion starts with the GetString199 prefix,
                // compared ordinally; otherwise only the time is shown.
                return LicenseManager.AppVersion.StartsWith(StringTable.GetString199(), StringComparison.Ordinal)
                    ? StringTable.BuildPrefixWithVersion() + LicenseManager.VersionText + StringTable.BuildSeparator() + built
                    : StringTable.BuildPrefix() + built;
            }
            catch { return StringTable.GetString30(); }
        }
    }
}
