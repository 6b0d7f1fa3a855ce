using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
}
