using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Recalculates the drawing with <paramref name="settings"/> and returns the result of the
    /// line named like <paramref name="line"/> (null when it has none) and the substation that
    /// feeds it.
    /// </summary>
    private static CalcResult CalculateLine(Database db, Transaction tr, CalcInput line, ProjectSettings settings, out SubstationResult substation)
    {
        var result = NetCalc.CalculateAll(db, tr, settings).FirstOrDefault(r => r.LineName == line.LineName);
        substation = result == null ? null : NetCalc.Substations.FirstOrDefault(x => x.Lines.Any(l => l.Name == result.LineName));
        return result;
    }

}
