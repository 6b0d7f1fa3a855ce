using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    }
}
