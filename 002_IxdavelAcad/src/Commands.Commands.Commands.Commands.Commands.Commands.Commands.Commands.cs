using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands {
}
