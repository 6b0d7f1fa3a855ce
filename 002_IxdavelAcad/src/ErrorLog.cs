using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Obvovio.Core.Support;
using Exception = System.Exception;

namespace Ixdavel.Acad;

/// <summary>
/// Перехват исключений внутри команд: ошибка уходит в журнал
/// Obvovio.Core.Support.ErrorJournal, пользователю — короткое сообщение.
/// </summary>
public static class ErrorLog
{
    /// <summary>
    /// Частая ошибка вида «тихо не получилось»: слой объекта заблокирован,
    /// и AutoCAD не даёт внести то, ради чего нажата команда. Это не сбой
    /// программы, а состояние чертежа — краткой подсказкой и без журнала.
    /// </summary>
    internal const string LockedText =
        "Команда не выполнена: объект, который она меняет, лежит на заблокированном слое. " +
        "Программа слои не разблокирует — снимите блокировку слоя (замок в списке слоёв) и повторите команду.";

    /// <summary>Среда со ссылкой на AutoCAD — Ixdavel.Acad.
    /// Ixdavel.Core её показать не может: он не знает AutoCAD.</summary>
    static ErrorLog()
    {
        // A failure here must not stop the type from loading, since every command wrapper goes
        // through this class.
        try { ErrorJournal.EnvironmentText = EnvironmentText; } catch { }
    }

    public static string EnvironmentText
    {
        get
        {
            var app = StringTable.GetString30();
            // Each part falls back to the GetString30 text on failure, so the line is still built
            // when the host version or OS cannot be read.
            try { app = AppVersionText(); } catch { }
            var os = StringTable.GetString30();
            try { os = Environment.OSVersion.VersionString; } catch { }
            // Trim drops a leading or trailing space or semicolon left when a part is missing.
            return $"{app}{StringTable.EnvironmentSeparator()}{StringTable.RuntimeLabel()}{StringTable.Text710()}{Environment.Version}{StringTable.OsSeparator()}{os}"
                .Trim(' ', ';');
        }
    }

    /// <summary>Версия AutoCAD не статическим вызовом: этого API на старых
    /// сборках нет, и его обращение тогда валит загрузку всей программы
    /// ещё до первой команды.</summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string AppVersionText()
        => StringTable.AppVersionPrefix() + Autodesk.AutoCAD.ApplicationServices.Core.Application
            .Version?.ToString();

    /// <summary>
    /// Оборачивает тело команды: исключение не роняет AutoCAD,
    /// а уходит в журнал и в диалог.
    ///
    /// Отказ включения стиля не срывает саму команду.
    /// </summary>
    public static void Run(string command, Action body)
    {
        IDisposable owned = null;
        // Style setup runs before the body, and its failure is swallowed so the command still
        // runs.
        try { owned = OwnStyle.ForActiveDocument(); }
        catch { /* нет документа/контекста — просто идём без стиля */ }

        try
        {
            body();
        }
        catch (System.Exception ex) when (LayerGuard.IsLockedException(ex))
        {
            // Заблокированный слой — состояние чертежа, а не сбой:
            // краткая подсказка, без журнала.
            try
            {
                // Locked-layer failures return here before Report, so they never reach the
                // journal.
                if (App.IsConsole) App.Message(StringTable.LockedConsoleText());
                else Commands.B(StringTable.LockedDialogText());
            }
            catch { /* подсказку показать не смогли — просто возвращаемся */ }
            return;
        }
        catch (Exception ex)
        {
            // The journal is written before the dialog is shown, so the record exists even if
            // showing the dialog fails.
            Report(StringTable.GetString96() + command, ex);
            ShowError(StringTable.CommandErrorPrefix() + ex.Message, ex);
        }
        finally
        {
            // Runs on every exit path, including the early return for a locked layer, so the style
            // is always released.
            try { owned?.Dispose(); } catch { }
        }
    }

    /// <summary>
    /// Пишет исключение в журнал и сразу возвращает вызывающему коду
    /// управление. Для внутреннего восстановления, когда остаётся
    /// запасной путь и показывать тут нечего.
    /// </summary>
    public static void Note(Exception ex,
        [System.Runtime.CompilerServices.CallerMemberName] string member = "",
        [System.Runtime.CompilerServices.CallerFilePath] string file = "")
    {
        // Same locked-layer rule as Run: a command-line hint only, no journal entry.
        if (LayerGuard.IsLockedException(ex))
        {
            // Заблокированный слой — подсказка в строке команд, без журнала.
            try { App.Message(StringTable.LockedNoteText()); } catch { }
            return;
        }

        var owner = StringTable.GetString30();
        // The caller file path comes from the compiler; only its bare name is kept as the owner
        // part of the context.
        try { owner = Path.GetFileNameWithoutExtension(file); } catch { }
        Report(owner + StringTable.GetString203() + member, ex);
    }

    public static void Report(string context, Exception ex)
        => ErrorJournal.Report(context, ex);

    /// <summary>
    /// Относится ли исключение к нашим сборкам. Чужие (сам AutoCAD,
    /// чужой плагин) не перехватываем: это чужая забота, и спрятать её
    /// за своим сообщением — ухудшить диагностику.
    /// </summary>
    public static bool IsOurs(Exception ex)
    {
        try
        {
            // Only these two assemblies count as ours; a frame from any other assembly is ignored.
            var mine = new HashSet<Assembly>
            {
                typeof(ErrorLog).Assembly,       // Ixdavel.Acad
                typeof(NetworkCalculator).Assembly, // Ixdavel.Core
            };

            // The whole InnerException chain is walked, so a host exception that wraps one of ours
            // still counts as ours.
            for (var cur = ex; cur != null; cur = cur.InnerException)
            {
                var frames = new StackTrace(cur, false).GetFrames();
                // An exception that was never thrown can have no frames; that link is skipped.
                if (frames == null) continue;
                foreach (var frame in frames)
                {
                    var asm = frame.GetMethod()?.Module.Assembly;
                    if (asm != null && mine.Contains(asm)) return true;
                }
            }
        }
        catch
        {
            // Не смогли разобрать след — считаем исключение чужим.
        }
        return false;
    }

    private static void ShowError(string message, Exception ex)
    {
        // The tail of the message depends on whether the journal sends reports: either the
        // reports-sent text or the local log path.
        var d = ErrorJournal.Sends
            ? StringTable.DiagnosticsSentText()
            : StringTable.LogPathPrefix() + ErrorJournal.LogPath;
        try
        {
            // В консоли диалогового окна нет. Есть строка команд.
            if (App.IsConsole)
            {
                // In the console the message is flattened with the GetString63 to GetString53
                // replacement and followed by the full exception text.
                App.Message(StringTable.ConsoleWarningPrefix()
                    + message.Replace(StringTable.GetString63(), StringTable.GetString53())
                    + StringTable.GetString53() + ex?.ToString());
                return;
            }
            Commands.B(message + StringTable.Text795() + d);
        }
        catch
        {
            // Диалог показать не смогли — журнал записан, пишем в строку команд.
            try
            {
                // The fallback line ends with the diagnostics text rather than the stack trace.
                App.Message(StringTable.ConsoleWarningPrefix()
                    + message.Replace(StringTable.GetString63(), StringTable.GetString53())
                    + StringTable.GetString53() + d);
            }
            catch
            {
                // Крайний случай: молчим сознательно.
            }
        }
    }

    /// <summary>
    /// Ловушки необработанных исключений окна и домена: ловят только
    /// исключения наших сборок.
    /// </summary>
    public static void HookUi()
    {
        try
        {
            // Hooks the dispatcher of the calling thread, so this must be called on the UI thread.
            // A second call subscribes the handlers a second time.
            Dispatcher.CurrentDispatcher.UnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
        }
        catch { }
    }

    /// <summary>Снимает ловушки HookUi (при выгрузке надстройки).</summary>
    public static void UnhookUi()
    {
        try
        {
            Dispatcher.CurrentDispatcher.UnhandledException -= OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException -= OnDomainUnhandledException;
        }
        catch { }
    }

    private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Exceptions already handled or from other assemblies are left to their owners.
        if (e.Handled || !IsOurs(e.Exception)) return;
        // Marks the exception handled before any feedback, so even a locked-layer case no longer
        // brings the window down.
        e.Handled = true;

        if (LayerGuard.IsLockedException(e.Exception))
        {
            try
            {
                Commands.B(StringTable.LockedDialogText()
                    .Replace(StringTable.LockedUiFind1(), StringTable.LockedUiReplace1())
                    .Replace(StringTable.LockedUiFind2(), StringTable.LockedUiReplace2()));
            }
            catch { }
            return;
        }

        Report(StringTable.UiErrorContext(), e.Exception);
        ShowError(StringTable.UiErrorPrefix() + e.Exception.Message, e.Exception);
    }

    private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception ex && IsOurs(ex))
        {
            // The domain handler can only log: the process may be ending, so no dialog is shown.
            try { ErrorJournal.Write(StringTable.DomainErrorContext(), ex.ToString()); } catch { }
        }
    }
}
