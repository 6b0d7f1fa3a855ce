using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>A trench segment for the self-test's messages: its title, its metres along the trench and the reason for its depth.</summary>
    private static string TrenchDescription(TrenchSegment c) =>
        c == null ? "—" : c.Title + " " + App.Num(c.FromM, "0.##") + "–" + App.Num(c.ToM, "0.##") + (c.DeepWhy.Length > 0 ? " (" + c.DeepWhy + ")" : "");
}
