// Members of Commands.199.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class DuplicateFinder
{

        internal string SummarizeCandidates()
        {
            return Commands.ClassifySheets(this.Database, Settings, cand);
        }
}
}
}

