using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

/// <summary>Команды плагина.</summary>
public partial class Commands
{
}
