using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// These are three-form plurals. 1, 21 and 101 take one; 11 takes many. 2 to 4 and 22 to 24
    /// take few; 12 to 14 take many. 0, 5 to 20 and 25 take many.
    /// </summary>
    private static string PluralForm(int n, string one, string few, string many) =>
        n % 10 == 1 && n % 100 != 11 ? one
        : n % 10 is >= 2 and <= 4 && (n % 100 < 10 || n % 100 >= 20) ? few
        : many;

}
