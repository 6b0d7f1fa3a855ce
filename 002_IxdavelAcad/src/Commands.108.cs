using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad;
public partial class Commands
{
}
