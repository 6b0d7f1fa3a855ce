using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{

    private sealed partial class DelegateCache
    {
        internal string LineNameWithKind2(KlLineRecord line)
        {
            return line.Name + ((Ixdavel.Acad.PoleLayout.IsLine(line) ? StringTable.LoadString17100() : StringTable.GetString30()));
        }
        internal string GetCalcLineName((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.Line.Name + ((Ixdavel.Acad.PoleLayout.IsLine(m.Line) ? StringTable.LoadString17100() : StringTable.GetString30()));
        }
        internal string SheetName2(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name;
        }
        internal bool IsSheetZu(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2693();
        }
        internal bool IsSheetZw(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2697();
        }
        internal bool IsSheetZk(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2621();
        }
        internal bool IsSheetZq(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2685();
        }
    }
}
