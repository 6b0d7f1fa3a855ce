using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Export;
using Ixdavel.Core.Kl;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands {
}
