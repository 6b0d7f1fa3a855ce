using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obvovio.Core.Licensing;

namespace Obvovio.Core.Support;

/// <summary>
/// Разделы палитры (модули): их названия, видимость, текущий раздел и замок лицензии.
/// Раздел закрыт, пока его проверка доступа не разрешает работу.
/// </summary>
public static class Sections
{
    sealed class Entry
    {
        public string Title, Description, Build;
        public string[] Modules;
        public Action OpenKey;
        public Func<bool> Allowed;
    }

    static readonly object Gate = new();
    static readonly Dictionary<string, Entry> Registered = new(StringComparer.Ordinal);
    static readonly List<string> Order = new();
    static List<string> _visible = new();
    static readonly List<Action<string>> SwitchListeners = new();
    static readonly List<Action> LockListeners = new();

    /// <summary>Разделы в порядке регистрации.</summary>
    public static IReadOnlyList<string> Ids { get { lock (Gate) return Order.ToList(); } }

    /// <summary>Разделы, показанные на палитре.</summary>
    public static IReadOnlyList<string> Visible { get { lock (Gate) return _visible.ToList(); } }

    /// <summary>Текущий раздел; до первого переключения - null.</summary>
    public static string Current { get; private set; }

    /// <summary>
    /// Регистрирует раздел: название, описание, модули лицензии, действие «ввести ключ» и проверку
    /// доступа (null - доступ по лицензии). Повторная регистрация заменяет прежнюю.
    /// </summary>
    public static void Register(string id, string title, string description, string[] modules, Action openKey, Func<bool> allowed)
    {
        var build = Assembly.GetCallingAssembly().GetName().Version?.ToString() ?? "";
        lock (Gate)
        {
            if (!Registered.ContainsKey(id)) Order.Add(id);
            Registered[id] = new Entry
            {
                Title = title ?? id, Description = description ?? "", Build = build,
                Modules = modules ?? Array.Empty<string>(), OpenKey = openKey,
                Allowed = allowed ?? (() => LicenseManager.Current.Allowed),
            };
        }
        LocksChanged();
    }

    static Entry Find(string id)
    {
        lock (Gate) return id != null && Registered.TryGetValue(id, out var e) ? e : null;
    }

    public static string Title(string id) => Find(id)?.Title ?? id ?? "";

    public static string Description(string id) => Find(id)?.Description ?? "";

    /// <summary>Версия сборки, зарегистрировавшей раздел.</summary>
    public static string Build(string id) => Find(id)?.Build ?? "";

    /// <summary>Закрыт ли раздел: зарегистрирован, и проверка доступа не разрешает (или падает).</summary>
    public static bool Locked(string id)
    {
        var e = Find(id);
        if (e == null) return false;
        try { return !e.Allowed(); }
        catch { return true; }
    }

    /// <summary>Почему закрыт: состояние лицензии; открытый раздел - пустая строка.</summary>
    public static string LockReason(string id) => Locked(id) ? LicenseManager.Current.Message : "";

    /// <summary>Можно ли попросить доступ у разработчика: раздел закрыт и сервер известен.</summary>
    public static bool CanRequest(string id) => Locked(id) && FeedbackClient.Available;

    /// <summary>Окно ввода ключа для раздела, если раздел его дал.</summary>
    public static void OpenKey(string id) => Find(id)?.OpenKey?.Invoke();

    /// <summary>Запрос доступа к разделу - сообщением на сервер поддержки, в фоне.</summary>
    public static void Request(string id)
    {
        var e = Find(id);
        if (e == null || !FeedbackClient.Available) return;
        var text = "Запрос доступа к разделу «" + e.Title + "» (" + e.Description + ")"
            + (e.Modules.Length > 0 ? ", модули: " + string.Join(", ", e.Modules) : "")
            + ". " + LicenseManager.Current.Message;
        ThreadPool.QueueUserWorkItem(_ => FeedbackClient.Send("request", text, FeedbackClient.Contact, null));
    }

    /// <summary>Переключение текущего раздела; подписчики узнают о новом.</summary>
    public static void Switch(string id)
    {
        Action<string>[] listeners;
        lock (Gate)
        {
            if (Current == id) return;
            Current = id;
            listeners = SwitchListeners.ToArray();
        }
        foreach (var l in listeners)
            try { l(id); } catch (Exception ex) { ErrorJournal.Report("Sections.Switch", ex); }
    }

    /// <summary>Палитра показывает эти разделы, текущим - id.</summary>
    public static void Show(List<string> visible, string id)
    {
        lock (Gate) _visible = visible?.ToList() ?? new List<string>();
        Switch(id);
    }

    public static void Subscribe(Action<string> onSwitch) { lock (Gate) SwitchListeners.Add(onSwitch); }

    public static void SubscribeLocks(Action onLocks) { lock (Gate) LockListeners.Add(onLocks); }

    /// <summary>Состояние замков могло измениться (лицензия проверена, раздел зарегистрирован).</summary>
    internal static void LocksChanged()
    {
        Action[] listeners;
        lock (Gate) listeners = LockListeners.ToArray();
        foreach (var l in listeners)
            try { l(); } catch (Exception ex) { ErrorJournal.Report("Sections.Locks", ex); }
    }
}
