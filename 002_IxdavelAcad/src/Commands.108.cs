using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad;
public partial class Commands
{
 [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_DIAG_P129")]
 public void DiagP129()
 =>ErrorLog.Run(StringTable.Text9737(),DelegateCache.Instance.BuildPoleSpanDrawing);
}
