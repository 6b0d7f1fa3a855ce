using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{
}
