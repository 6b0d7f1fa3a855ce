#nullable enable
namespace Ixdavel.Acad;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using StringTable = global::App.Text.StringTable;

public partial class Commands
{
}
