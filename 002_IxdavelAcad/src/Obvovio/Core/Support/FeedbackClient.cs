using System;
using System.Collections.Generic;
using System.IO;
using Obvovio.Core.Licensing;

namespace Obvovio.Core.Support;

/// <summary>
/// Обратная связь автору: сообщение, снимок экрана и контакт уходят на сервер поддержки.
/// Сервер - из конфигурации лицензии, иначе запасной адрес из файла.
/// </summary>
public static class FeedbackClient
{
    const string KeyFile = "feedback-key.txt";
    const string ContactFile = "contact.txt";

    /// <summary>Запасной адрес сервера, когда в конфигурации лицензии его нет.</summary>
    public static string FallbackServerUrl { get; set; } = "";

    /// <summary>Адрес, по которому идут запросы.</summary>
    internal static string ServerUrl =>
        LicenseConfig.ServerUrl.Length > 0 ? LicenseConfig.ServerUrl : FallbackServerUrl ?? "";

    /// <summary>Есть ли куда отправлять.</summary>
    public static bool Available => ServerUrl.Length > 0;

    /// <summary>Ключ установки, которым подписываются сообщения.</summary>
    public static string Key
    {
        get => Read(KeyFile);
        set => Write(KeyFile, value);
    }

    /// <summary>Контакт, оставленный в прошлый раз.</summary>
    public static string Contact
    {
        get => Read(ContactFile);
        set => Write(ContactFile, value);
    }

    /// <summary>Адрес чата поддержки, если сервер его предлагает; иначе пустая строка.</summary>
    public static string ChatUrl()
    {
        if (!Available) return "";
        try
        {
            using var answer = ServerCall.Get(ServerUrl, "feedback/chat");
            return answer == null ? "" : ServerCall.Text(answer.RootElement, "url");
        }
        catch { return ""; }
    }

    /// <summary>Отправка сообщения; ошибка - текстом, без исключения.</summary>
    public static (bool ok, string error) Send(string kind, string text, string contact, byte[] jpeg)
    {
        if (!Available) return (false, "не задан адрес сервера обратной связи");
        try
        {
            using var answer = ServerCall.Post(ServerUrl, "feedback", new Dictionary<string, object>
            {
                ["kind"] = kind ?? "",
                ["text"] = text ?? "",
                ["contact"] = contact ?? "",
                ["key"] = Key,
                ["module"] = LicenseConfig.Module,
                ["version"] = LicenseManager.AppVersion,
                ["environment"] = ErrorJournal.EnvironmentText ?? "",
                ["screenshot"] = jpeg == null ? "" : Convert.ToBase64String(jpeg),
            });
            if (answer != null && ServerCall.Flag(answer.RootElement, "ok")) return (true, null);
            var error = answer == null ? "" : ServerCall.Text(answer.RootElement, "error");
            return (false, error.Length > 0 ? error : "сервер не принял сообщение");
        }
        catch (Exception e)
        {
            return (false, "сервер обратной связи недоступен: " + e.Message);
        }
    }

    static string Read(string name)
    {
        try
        {
            var path = Path.Combine(LicenseManager.Folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
        catch { return ""; }
    }

    static void Write(string name, string value)
    {
        try
        {
            Directory.CreateDirectory(LicenseManager.Folder);
            File.WriteAllText(Path.Combine(LicenseManager.Folder, name), value ?? "");
        }
        catch { }
    }
}
