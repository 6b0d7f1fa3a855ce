using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_UPD2")]
    public void SelfTestUpd2() => ErrorLog.Run(StringTable.bwS(), DelegateCache.Instance.RunUpdate);


    [CommandMethod("NZ_PEREMYCHKA_PROLET", CommandFlags.UsePickSet)]
    public void SlackSpan() => ErrorLog.Run(StringTable.bwV(), ToggleSpanAtPoint);

    [CommandMethod("NZ_SELFTEST_UPD1")]
    public void SelfTestUpd1() => ErrorLog.Run(StringTable.bwr(), DelegateCache.Instance.UpdateDocument2);

    [CommandMethod("NZ_DIAG_UPD_REAL")]
    public void DiagUpdReal() => ErrorLog.Run(StringTable.bws(), DelegateCache.Instance.RunUpdate2);

    [CommandMethod("NZ_DIAG_UPD_SCAN")]
    public void DiagUpdScan() => ErrorLog.Run(StringTable.bwT(), DelegateCache.Instance.CountTableEntities);

    [CommandMethod("NZ_SELFTEST_UPD3")]
    public void SelfTestUpd3() => ErrorLog.Run(StringTable.bwt(), DelegateCache.Instance.ApplyUpdates);

    private static List<string> SortedHandleLabels(Transaction tr,
        IEnumerable<ObjectId> ids)
    {
        var resolver = new BlockNameResolver();
        resolver.transaction = tr;
        // Ordinal sorting keeps the label order independent of the current culture.
        return ids
            .Where(DelegateCache.Instance.IsObjectLive3)
            .Select(resolver.ResolveBlockName)
            .OrderBy(DelegateCache.Instance.PassThroughTextB2, StringComparer.Ordinal)
            .ToList();
    }

    private static string JoinDistinctLayers(Transaction tr,
        IEnumerable<ObjectId> ids)
    {
        var labeler = new EntityLabeler();
        labeler.transaction = tr;
        // Duplicate descriptions are collapsed, keeping first-seen order.
        return string.Join(StringTable.GetString149(), ids
            .Where(DelegateCache.Instance.IsObjectLiveB)
            .Select(labeler.GetDbObject)
            .OfType<Entity>()
            .Select(DelegateCache.Instance.DescribeEntityColor)
            .Distinct());
    }

}
