using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{

}
