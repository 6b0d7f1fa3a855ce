using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Obvovio.Acad.Sheets;
using static Ixdavel.Acad.App;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad;

// Диагностируемые команды: каждый вывод - конкретный, часто разовый вопрос к чертежу.
public partial class Commands
{
}
