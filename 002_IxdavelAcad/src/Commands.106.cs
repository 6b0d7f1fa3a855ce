using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
}
