using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
}
