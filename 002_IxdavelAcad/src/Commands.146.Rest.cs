using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private sealed partial class DelegateCache
        {
            internal string SheetNameOf(XlsxSheet my)
            {
                return my.Name;
            }
        }
    }
}
