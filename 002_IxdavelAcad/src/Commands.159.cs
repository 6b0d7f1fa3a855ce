using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core.Calc;
using static Ixdavel.Acad.App;

namespace Ixdavel.Acad;

public partial class Commands
{
}
