using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
}
