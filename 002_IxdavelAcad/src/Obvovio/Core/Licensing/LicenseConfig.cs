using System;
using System.IO;
using System.Text.Json;

namespace Obvovio.Core.Licensing;

/// <summary>
/// Настройки лицензирования: модуль, для которого спрашивается лицензия, и адрес сервера
/// (файл settings.json рядом со сборкой). Лицензия обязательна всегда.
/// </summary>
public static class LicenseConfig
{
    /// <summary>Имя файла настроек рядом со сборкой.</summary>
    public const string FileName = "settings.json";

    static LicenseConfig()
    {
        try
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(LicenseConfig).Assembly.Location) ?? "", FileName);
            // A missing or unreadable file leaves the defaults: no server, the assembly's name as
            // the module.
            if (!File.Exists(path)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty("module", out var module) && module.ValueKind == JsonValueKind.String)
                Module = module.GetString() ?? Module;
            if (doc.RootElement.TryGetProperty("server", out var server) && server.ValueKind == JsonValueKind.String)
                ServerUrl = server.GetString() ?? "";
        }
        catch { }
    }

    /// <summary>Лицензия обязательна: этого не меняет ни настройка, ни файл, ни переменная.</summary>
    public static bool Required => true;

    /// <summary>Модуль, на который выдаётся лицензия.</summary>
    public static string Module { get; private set; } = typeof(LicenseConfig).Assembly.GetName().Name ?? "";

    /// <summary>Адрес сервера лицензий (он же сервер обновлений и обратной связи); пусто - не задан.</summary>
    public static string ServerUrl { get; set; } = "";
}
