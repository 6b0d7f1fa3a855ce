using Autodesk.AutoCAD.Runtime;

[assembly: ExtensionApplication(typeof(Ixdavel.Acad.App))]
[assembly: CommandClass(typeof(Ixdavel.Acad.Commands))]
[assembly: CommandClass(typeof(Ixdavel.Acad.LibraryCommands))]
[assembly: CommandClass(typeof(Ixdavel.Acad.LicenseGuard))]

namespace Ixdavel.Acad;

/// <summary>
/// Точка входа надстройки: AutoCAD создаёт этот класс при загрузке и вызывает Initialize,
/// при выгрузке - Terminate.
/// </summary>
public partial class App : IExtensionApplication
{
    /// <summary>Запускает то, что само себя не запускает.</summary>
    public void Initialize()
    {
        // Errors first, so a failure in a later step is journaled. The licence check prints the
        // start-up line and arms the veto before any command can run. Without a window there is
        // no UI dispatcher to hook.
        if (!IsConsole) ErrorLog.HookUi();
        FeedbackService.Init();
        LicenseGuard.Initialize();
        GeneralFacts.Register();
        Props.Start();
        LiveSync.Start();
        // Grip overrules of cable lines, symbols and grounding polylines.
        KlGripOverrule.Start();
        SymbolGrips.Start();
        GroundGrips.Start();
        // Palettes and context menus are windows: only where AutoCAD has a window.
        if (!IsConsole)
        {
            Ui.PaletteHost.RegisterPages();
            Ui.PaletteHost.RegisterPanel();
            Ui.ContextMenus.Start();
        }
    }

    /// <summary>Снимает то, что поставил Initialize.</summary>
    public void Terminate()
    {
        LicenseGuard.Terminate();
        if (!IsConsole) ErrorLog.UnhookUi();
    }
}
