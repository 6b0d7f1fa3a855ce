using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using AcadTools;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad;

/// <summary>AutoCAD commands.</summary>
public partial class Commands
{
    private sealed partial class DelegateCache
    {
    }
}
