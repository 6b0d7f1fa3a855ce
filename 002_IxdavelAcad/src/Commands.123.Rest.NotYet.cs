// Members of Commands.123.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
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
    [CommandMethod("NZ_SELFTEST_UPD2")]
    public void SelfTestUpd2() => ErrorLog.Run(StringTable.bwS(), RunUpdate);
}
}

