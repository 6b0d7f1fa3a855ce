using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Палитра справочника.
    /// </summary>
    [CommandMethod("NZ_SPRAVOCHNIK")]
    public void ReferenceCommand()
    {
        ErrorLog.Run("NZ_SPRAVOCHNIK", ShowReferencePalette);
    }

    private void ShowReferencePalette()
    {
        if (App.IsConsole) return;   // инспекция в консоли не стартует интерфейс
        Ui.PaletteHost.Show(5);
    }

    [CommandMethod("NZ_SELFTEST_LOOK")]
    public void SelfTestLook()
    {
        ErrorLog.Run("NZ_SELFTEST_LOOK", GenerateRouteReport);
    }
}
