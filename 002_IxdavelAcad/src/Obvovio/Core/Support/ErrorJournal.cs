using System;
using System.IO;
using System.Threading;
using Obvovio.Core.Licensing;

namespace Obvovio.Core.Support;

/// <summary>
/// Журнал ошибок: запись в файл пользователя и, когда есть сервер поддержки, отправка туда.
/// Журнал сам ничего не бросает.
/// </summary>
public static class ErrorJournal
{
    static readonly object Gate = new();

    /// <summary>Строка о среде (версия AutoCAD, .NET, ОС) - её задаёт надстройка.</summary>
    public static string EnvironmentText { get; set; } = "";

    /// <summary>Файл журнала.</summary>
    public static string LogPath => Path.Combine(LicenseManager.Folder, "errors.log");

    /// <summary>Уходят ли записи на сервер.</summary>
    public static bool Sends => FeedbackClient.Available;

    /// <summary>Запись исключения; при наличии сервера - и отправка в фоне.</summary>
    public static void Report(string context, Exception ex)
    {
        var text = ex?.ToString() ?? "";
        Write(context, text);
        if (!Sends) return;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try { FeedbackClient.Send("error", context + Environment.NewLine + text, FeedbackClient.Contact, null); } catch { }
        });
    }

    /// <summary>Запись строки журнала: время, контекст, среда, текст.</summary>
    public static void Write(string context, string text)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath,
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {context}{Environment.NewLine}" +
                    (EnvironmentText.Length > 0 ? EnvironmentText + Environment.NewLine : "") +
                    text + Environment.NewLine + Environment.NewLine);
            }
        }
        catch { }
    }
}
