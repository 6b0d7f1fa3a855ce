using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Delegates are filled on first use with ??=, so the method groups are converted once
        /// instead of on every report.
        /// </summary>
        public static Func<Ixdavel.Core.Kl.CableOccupancy, string>? CableLabelSelector;
        public static Func<(double A, double B), double>? SegmentLengthSelector;


        internal bool HasText(AttributeReference attribute)
            => attribute.TextString.Length > 0;


        /// <summary>
        /// The count suffix appears only when there is more than one, e.g. "K1×2" but plain "K1".
        /// </summary>
        internal string FormatCableLabel(Ixdavel.Core.Kl.CableOccupancy my)
            => $"{my.LineName}{(my.Count > 1 ? "×" + my.Count : "")}";

        /// <summary>
        /// Length of one interval, B minus A, summed per pair for the report.
        /// </summary>
        internal double FirstItemIsBql((double A, double B) x)
            => x.B - x.A;
    }
}
