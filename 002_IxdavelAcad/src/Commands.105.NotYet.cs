// Members of Commands.105.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_SELFTEST_LOOK")]
    public void SelfTestLook()
    {
        ErrorLog.Run("NZ_SELFTEST_LOOK", GenerateRouteReport);
    }
}
}

