using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using FontStyle = System.Drawing.FontStyle;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
}
