using System;
using System.IO;
using System.Linq;
using System.Text;
using Ixdavel.Acad.Ui;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Dbg = Autodesk.AutoCAD.DatabaseServices;
using Ge = Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

    }
}
