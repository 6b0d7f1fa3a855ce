using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Matrix3d = Autodesk.AutoCAD.Geometry.Matrix3d;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    }
}
