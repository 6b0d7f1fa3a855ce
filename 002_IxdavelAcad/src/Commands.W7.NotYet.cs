// Members of Commands.W7.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class DocUpdateContext
{

        internal void RunKeyUpdate(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> skipped) =>
            UpdateSingleDoc(db, s, key, reports, skipped);
}
}
}

