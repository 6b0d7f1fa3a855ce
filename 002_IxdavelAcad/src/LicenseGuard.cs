/*
 * Enforces a license in an AutoCAD plugin by vetoing guarded commands while the license is not
 * allowed. Both the license window and an update offer wait for the Idle event, so neither opens
 * in the middle of a command. Initialize starts the license manager and a background update probe;
 * the probe sets _update and then _updateChecked, which OnIdleUpdate polls on each Idle. A veto
 * sets _pending and subscribes OnIdleLicenseDialog once; that handler unsubscribes, clears the
 * flag and shows the window, and _lastDialog limits repeats to one per three seconds. Terminate
 * removes every subscription these paths add.
 */
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Obvovio.Core.Licensing;
using System;
using System.Threading;

namespace Ixdavel.Acad
{
    public class LicenseGuard
    {
        /// <summary>
        /// True from the moment a license dialog is queued on Idle until its handler runs. It
        /// blocks a second subscription and holds back the update offer meanwhile.
        /// </summary>
        private static bool _pending;
        /// <summary>
        /// UTC time the last license dialog closed or failed. MinValue lets the first request pass
        /// the three-second throttle.
        /// </summary>
        private static DateTime _lastDialog = DateTime.MinValue;

        // Результат проверки обновлений в фоне: или предложение, или null.
        private static volatile Obvovio.Core.Support.ReleaseInfo _update;
        /// <summary>
        /// Set in the worker's finally block, after _update is written, so it becomes true even
        /// when the probe throws and _update stays null.
        /// </summary>
        private static volatile bool _updateChecked;   // проба завершена

        // Лицензия и обновления спрашиваются у пользователя в открытом AutoCAD:
        // одно окно не перекрывает другое. Проверка обновлений - в ThreadPool;
        // в AutoCAD идет только показ этих окон.
        internal static void Initialize()
        {
            LicenseManager.Start(20);
            StartUpdateCheck();

            // The update probe above starts whether or not a license is required; only the command
            // guard and the startup message depend on this flag.
            if (!LicenseConfig.Required)
                return;

            Application.DocumentManager.DocumentLockModeChanged += OnDocumentLockModeChanged;

            LicenseStatus status = LicenseManager.Current;
            App.Message(StringTable.StartupPrefix() + LicenseManager.VersionText + StringTable.StartupSeparator() + (status.Allowed ? StringTable.LicensedSuffix() : status.Message + StringTable.UnlicensedSuffix()));
        }

        // Выгрузка: снимает подписки, поставленные Initialize и запросами окон.
        internal static void Terminate()
        {
            Application.DocumentManager.DocumentLockModeChanged -= OnDocumentLockModeChanged;
            Application.Idle -= OnIdleUpdate;
            Application.Idle -= OnIdleLicenseDialog;
            _pending = false;
        }

        // Обновления: только в открытом AutoCAD, и только если лицензия разрешена.
        private static void StartUpdateCheck()
        {
            if (App.IsConsole)
                return;

            // Any exception from the probe is swallowed and leaves _update null, which
            // OnIdleUpdate treats as having no offer.
            ThreadPool.QueueUserWorkItem(state => { try { _update = Obvovio.Core.Support.UpdateCheck.ToOffer(); } catch { } finally { _updateChecked = true; } });

            Application.Idle += OnIdleUpdate;
        }

        // Окно спрашивает только при бездействии AutoCAD, иначе перекроет команду и фокус.
        private static void OnIdleUpdate(object sender, EventArgs args)
        {
            if (!_updateChecked)
                return;

            try
            {
                // The handler stays subscribed while an offer exists but the license is not
                // allowed, a license dialog is pending, or a command is running. With no offer it
                // falls through and unsubscribes. If this check throws, the exception is ignored
                // and the offer is shown anyway.
                if (_update != null && (!LicenseManager.Current.Allowed || _pending || !string.IsNullOrEmpty(Application.DocumentManager.MdiActiveDocument?.CommandInProgress)))
                    return;
            }
            catch { }

            Application.Idle -= OnIdleUpdate;
            Obvovio.Core.Support.ReleaseInfo release = _update;

            if (release == null)
                return;

            // _update is cleared before the window opens so the offer appears only once. Errors
            // are logged and reported instead of escaping the Idle handler.
            _update = null; try { ShowUpdate(release); } catch (System.Exception e) { ErrorLog.Note(e, StringTable.UpdateErrorContext(), StringTable.LogCategory()); App.Message(StringTable.UpdateErrorPrefix() + e.Message); } }

        // Окно поверх открытого чертежа.
        private static void ShowUpdate(Obvovio.Core.Support.ReleaseInfo release) { Modal.Show(new Obvovio.Ui.UpdateWindow(release)); }

        /// <summary>
        /// Case-insensitive prefix test; command names without the prefix are not guarded.
        /// </summary>
        private static bool IsGuardedCommand(string command) { return command.StartsWith(StringTable.CommandPrefix(), StringComparison.OrdinalIgnoreCase); }

        private static void OnDocumentLockModeChanged(object sender, DocumentLockModeChangedEventArgs e)
        {
            try
            {
                if (LicenseManager.Current.Allowed)
                    return;

                // Leading '#' characters are stripped before the comparisons below, and a null
                // name is replaced by a table string.
                string command = (e.GlobalCommandName ?? StringTable.GetString30()).TrimStart('#');

                // The license command itself is exempt from the veto, so the user can still open
                // the window that activates the license.
                if (command.Length == 0 || !IsGuardedCommand(command) || command.Equals(StringTable.LicenseCommandName(), StringComparison.OrdinalIgnoreCase))
                    return;

                // Veto cancels the command here; the dialog is only requested and opens later on
                // Idle.
                e.Veto();
                RequestLicenseDialog();
            }
            catch { }
        }

        // Окно лицензии нельзя открыть внутри этого события - оно перекрыло бы команду и сбило фокус.
        private static void RequestLicenseDialog()
        {
            if (App.IsConsole)
            {
                App.Message(StringTable.ConsoleLicensePrefix() + LicenseManager.Current.Message + StringTable.ConsoleLicenseSuffix());
                return;
            }

            // Example: a guarded command vetoed one second after the dialog closed is still
            // cancelled, but no dialog opens. After three seconds a new veto shows it again.
            if (_pending || (DateTime.UtcNow - _lastDialog).TotalSeconds < 3)
                return;

            _pending = true;
            Application.Idle += OnIdleLicenseDialog;
        }

        // К этому моменту команда уже отменена, событие закрыто - окно можно показывать.
        private static void OnIdleLicenseDialog(object sender, EventArgs args)
        {
            Application.Idle -= OnIdleLicenseDialog;
            _pending = false;
            ShowLicenseDialog();
        }
        private static void ShowLicenseDialog()
        {
            try
            {
                ShowLicenseWindow();
            }
            catch (System.Exception e)
            {
                ErrorLog.Note(e, StringTable.LicenseErrorContext(), StringTable.LogCategory());
                App.Message(StringTable.LicenseErrorPrefix() + e.Message);
            }

            // Set after the window closes, even on failure, so the throttle counts from the end of
            // the dialog.
            _lastDialog = DateTime.UtcNow;
        }

        private static void ShowLicenseWindow()
        {
            Modal.Show(new Obvovio.Ui.LicenseWindow());
        }

        // Показывает окно лицензии, если она не разрешена (не в консоли).
        internal static void CheckLicense()
        {
            // Unlike RequestLicenseDialog, this opens the window at once and ignores both the
            // throttle and _pending.
            if (App.IsConsole || LicenseManager.Current.Allowed)
                return;

            ShowLicenseDialog();
        }

        // Команда открывает окно лицензии; в консоли - проверяет лицензию и выводит состояние.
        [CommandMethod("NZ_KLYUCH")]
        public void License()
        {
            ErrorLog.Run(StringTable.LicenseCommandName(), RunLicenseCommand);
        }
        private void RunLicenseCommand()
        {
            if (App.IsConsole)
            {
                string key = Environment.GetEnvironmentVariable(StringTable.LicenseKeyVariable());
                // In the console, a non-empty key from the environment variable is activated;
                // otherwise Check(true) runs. The status line is printed in either case.
                if (key != null && key.Length > 0)
                    LicenseManager.Activate(key);
                else
                    LicenseManager.Check(true);

                LicenseStatus st = LicenseManager.Current;
                App.Message(StringTable.StatusRequiredLabel() + LicenseConfig.Required + StringTable.StatusModuleLabel() + LicenseConfig.Module + StringTable.StatusVersionLabel() + LicenseManager.AppVersion + StringTable.StatusStateLabel() + st.State + StringTable.StatusAllowedLabel() + st.Allowed + StringTable.GetString53() + st.Message);
            }
            else if (!LicenseConfig.Required)
                Commands.B(StringTable.NotRequiredMessage());
            else
                ShowLicenseDialog();
        }
    }
}
