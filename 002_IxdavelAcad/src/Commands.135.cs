using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    /// <summary>AutoCAD-команды по кромочной ленте:
    /// <b>NZ_KROMKA_SNYAT</b> — удалить выбранные кромки, <b>NZ_KROMKA_SLUCHAJ</b> — «уточнить случай».</summary>
    public partial class Commands
    {



    }
}
