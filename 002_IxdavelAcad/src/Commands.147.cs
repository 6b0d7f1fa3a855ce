using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
}
