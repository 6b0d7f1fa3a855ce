// Members of Commands.123.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_SELFTEST_UPD1")]
    public void SelfTestUpd1() => ErrorLog.Run(StringTable.bwr(), DelegateCache.Instance.UpdateDocument2);
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_DIAG_UPD_REAL")]
    public void DiagUpdReal() => ErrorLog.Run(StringTable.bws(), DelegateCache.Instance.RunUpdate2);
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_DIAG_UPD_SCAN")]
    public void DiagUpdScan() => ErrorLog.Run(StringTable.bwT(), DelegateCache.Instance.CountTableEntities);
}
}

