using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
}
