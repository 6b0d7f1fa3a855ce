using System;
using System.Collections.Generic;
using System.IO;
using Obvovio.Core.Licensing;
using Obvovio.Core.Support;

namespace Obvovio.Ui;

/// <summary>
/// Режим обучения: один на процесс, сохраняется в файле пользователя.
/// </summary>
public static class TrainingMode {
    private const string FileName = "training.txt";
    /// <summary>
    /// AppDomain data slot name. Every copy of this class that uses the same string shares one
    /// state.
    /// </summary>
    private const string Slot = "OBVOVIO.Training.v1";

    /// <summary>Тестовый стенд: режим обучения включён и не сохраняется.</summary>
    private static bool Stand =>
        Environment.GetEnvironmentVariable("OBVOVIO_STAND") == "1"
        || Environment.GetEnvironmentVariable("OBVOVIO_STAND_OPEN") == "1";

    /// <summary>
    /// Общее состояние в AppDomain: несколько сборок с собственными копиями
    /// этого класса видят одно и то же значение и подписчиков.
    /// </summary>
    private static Dictionary<string, object> Shared {
        get {
            // Locking on the AppDomain type object is visible to every loaded copy of this class,
            // so only one dictionary is ever created.
            lock (typeof(AppDomain)) {
                if (AppDomain.CurrentDomain.GetData(Slot) is Dictionary<string, object> d)
                    return d;
                // "h" holds the subscribers and "t" holds the cached flag once it is read.
                d = new Dictionary<string, object> {
                    ["h"] = new List<Action>()
                };
                AppDomain.CurrentDomain.SetData(Slot, d);
                return d;
            }
        }
    }

    private static string CommonFile =>
        Path.Combine(LicenseManager.Folder, FileName);

    /// <summary>Смена режима.</summary>
    public static event Action Changed {
        add {
            if (value != null)
                lock (Shared) ((List<Action>)Shared["h"]).Add(value);
        }
        remove {
            if (value != null)
                lock (Shared) ((List<Action>)Shared["h"]).Remove(value);
        }
    }

    /// <summary>
    /// Включён, пока в файле не записано «0».
    /// </summary>
    public static bool Enabled {
        get {
            lock (Shared) {
                // The cached value wins, so the file is read only once per process.
                if (Shared.TryGetValue("t", out var v) && v is bool b) return b;
                // A missing file or any text other than "0" means the mode is on.
                bool res = Stand || ReadFile() != "0";
                Shared["t"] = res;
                return res;
            }
        }
        set {
            List<Action> subs;
            lock (Shared) {
                // Setting the current value does nothing: no write and no notifications.
                if (Enabled == value) return;
                Shared["t"] = value;
                // The subscriber list is copied under the lock, so handlers run outside it and may
                // subscribe or unsubscribe.
                subs = new List<Action>((List<Action>)Shared["h"]);
            }
            if (!Stand) {
                try {
                    Directory.CreateDirectory(LicenseManager.Folder);
                    File.WriteAllText(CommonFile, value ? "1" : "0");
                } catch { }
            }
            foreach (var s in subs)
                try { s(); } catch (Exception ex) { ErrorJournal.Report("Режим обучения", ex); }
        }
    }

    /// <summary>Файл в папке лицензии, иначе - данные модуля.</summary>
    private static string ReadFile() {
        try {
            // A read error falls through to the module data the same way a missing file does.
            if (File.Exists(CommonFile)) return File.ReadAllText(CommonFile).Trim();
        } catch { }
        return ModuleData.Read(FileName);
    }
}
