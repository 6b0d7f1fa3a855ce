using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad
{
    /// <summary>Команды AutoCAD плагина.</summary>
    public partial class Commands
    {
    }
}
