// Members of Commands.106.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad
{
public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_DC")] public void SelfTestDc() => ErrorLog.Run(StringTable.Text9527(), RunReport2);
}
}

