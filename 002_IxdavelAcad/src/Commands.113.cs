using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geometry;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
}
