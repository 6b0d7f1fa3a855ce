using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Obvovio.Core.Support;

namespace Obvovio.Core.Licensing;

/// <summary>
/// Лицензия спрашивается у сервера лицензий: при запуске, по команде и при вводе ключа.
/// Разрешает работу только ответ сервера; без ответа лицензия не разрешена.
/// </summary>
public static class LicenseManager
{
    const string KeyFile = "license.key";

    static readonly object Gate = new();
    static LicenseStatus _current = new(LicenseState.NotChecked, "лицензия ещё не проверена");

    /// <summary>Последнее известное состояние лицензии.</summary>
    public static LicenseStatus Current { get { lock (Gate) return _current; } }

    /// <summary>Версия надстройки (версия сборки).</summary>
    public static string AppVersion
    {
        get
        {
            var asm = typeof(LicenseManager).Assembly;
            var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // The informational version may carry a "+commit" suffix; only the version is kept.
            if (!string.IsNullOrEmpty(info)) return info.Split('+')[0];
            return asm.GetName().Version?.ToString() ?? "";
        }
    }

    /// <summary>Версия для показа: модуль и версия.</summary>
    public static string VersionText => LicenseConfig.Module + " " + AppVersion;

    /// <summary>Папка пользователя для файлов лицензии и настроек модуля.</summary>
    public static string Folder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obvovio", LicenseConfig.Module);

    /// <summary>Первая проверка при загрузке; timeoutSeconds - сколько ждать сервер.</summary>
    public static void Start(int timeoutSeconds)
    {
        ServerCall.Timeout = TimeSpan.FromSeconds(Math.Max(1, timeoutSeconds));
        Check(true);
    }

    /// <summary>
    /// Спрашивает сервер с сохранённым ключом. Без force уже полученное состояние не
    /// перепроверяется, пока оно разрешает работу.
    /// </summary>
    public static LicenseStatus Check(bool force)
    {
        if (!force && Current.Allowed) return Current;
        return Ask("license/check", StoredKey());
    }

    /// <summary>Ввод ключа: ключ сохраняется, только если сервер его подтвердил.</summary>
    public static LicenseStatus Activate(string key)
    {
        key = (key ?? "").Trim();
        if (key.Length == 0) return Set(new LicenseStatus(LicenseState.Refused, "ключ не введён"));

        var status = Ask("license/activate", key);
        if (status.Allowed)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, KeyFile), key);
            }
            catch { }
        }
        return status;
    }

    static LicenseStatus Ask(string path, string key)
    {
        var server = LicenseConfig.ServerUrl;
        if (server.Length == 0)
            return Set(new LicenseStatus(LicenseState.NoServer, "не задан адрес сервера лицензий"));

        try
        {
            using var answer = ServerCall.Post(server, path, new Dictionary<string, object>
            {
                ["module"] = LicenseConfig.Module,
                ["version"] = AppVersion,
                ["machine"] = MachineId(),
                ["key"] = key,
            });
            if (answer == null)
                return Set(new LicenseStatus(LicenseState.Refused, "сервер лицензий не дал ответа"));

            // Only an explicit "allowed": true counts; anything else is a refusal with the
            // server's reason.
            var root = answer.RootElement;
            var message = ServerCall.Text(root, "message");
            return ServerCall.Flag(root, "allowed")
                ? Set(new LicenseStatus(LicenseState.Allowed, message))
                : Set(new LicenseStatus(LicenseState.Refused, message.Length > 0 ? message : "сервер лицензий отказал"));
        }
        catch (Exception e)
        {
            return Set(new LicenseStatus(LicenseState.Unreachable, "сервер лицензий недоступен: " + e.Message));
        }
    }

    static LicenseStatus Set(LicenseStatus status)
    {
        lock (Gate) _current = status;
        // Sections locked by the licence open or close with it.
        Support.Sections.LocksChanged();
        return status;
    }

    static string StoredKey()
    {
        try
        {
            var path = Path.Combine(Folder, KeyFile);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
        catch { return ""; }
    }

    /// <summary>Отпечаток рабочего места: хэш имени машины и пользователя.</summary>
    static string MachineId()
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + Environment.UserName));
        return Convert.ToHexString(bytes, 0, 16);
    }
}
