using System;
using System.IO;
using System.Net;
using Obvovio.Core.Licensing;

namespace Obvovio.Core.Support;

/// <summary>
/// Данные модуля на этой машине: кэши, справочные файлы, общие настройки. Лежат в локальной
/// папке пользователя, отдельно от папки лицензии.
/// </summary>
public static class ModuleData
{
    /// <summary>Папка данных модуля.</summary>
    public static string Folder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvovio", LicenseConfig.Module);

    /// <summary>Текст файла из папки данных; нет файла или не читается - пустая строка.</summary>
    public static string Read(string name)
    {
        try
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
        catch { return ""; }
    }

    /// <summary>Перед запросом по https: разрешает современные версии TLS.</summary>
    public static void EnsureProtocol()
    {
#pragma warning disable SYSLIB0014
        try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13; }
        catch (NotSupportedException) { }
#pragma warning restore SYSLIB0014
    }
}
