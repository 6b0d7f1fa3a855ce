using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Slope 0.5, then protection is applied.
        /// </summary>
        internal void ApplyHalfOffsetChecked(TrenchSection section)
        {
            Commands.SetSlope(section, 0.5);
            Commands.ApplyProtection(section);
        }
        internal void ApplyHalfOffsetAndClear(TrenchSection section)
        {
            // Slope 0.5, then the sand top is reset.
            Commands.SetSlope(section, 0.5);
            Commands.ResetSandTop(section);
        }
        internal void ApplyZeroOffsetAndClear(TrenchSection section)
        {
            // Slope 0, then the sand top is reset.
            Commands.SetSlope(section, 0.0);
            Commands.ResetSandTop(section);
        }
        internal void ApplyZeroOffsetAndReset(TrenchSection section)
        {
            // Slope 0, then a sibling cable is added.
            Commands.SetSlope(section, 0.0);
            Commands.AddSiblingCable(section);
        }
    }
}
