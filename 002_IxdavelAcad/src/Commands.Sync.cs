using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Ixdavel.Acad;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

public partial class Commands
{
}
