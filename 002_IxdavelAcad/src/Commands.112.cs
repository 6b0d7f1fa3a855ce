using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
}
