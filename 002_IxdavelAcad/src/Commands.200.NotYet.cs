// Members of Commands.200.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class SelfTestSettings
{

        internal void LogSummary(ref ProjectContext2 context)
        {
            context.log.AppendLine(StringTable.DSK() + Commands.ClassifySheets(context.db, this.Settings, Commands.BuildTidyItems(context.db, this.Settings)));
        }
}
}
}

