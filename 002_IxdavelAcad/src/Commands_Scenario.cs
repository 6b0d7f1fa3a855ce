using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Loads;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    }
}
