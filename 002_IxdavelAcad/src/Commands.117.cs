using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
}
