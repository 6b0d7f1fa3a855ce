using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    }
}
