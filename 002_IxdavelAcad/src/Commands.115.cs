using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    private struct PoleContext2
    {
        public Database db;
        public ProjectSettings s;
        public PoleRecord? pole;
        public double r;
    }

}
