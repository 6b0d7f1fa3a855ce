using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    // ================= Доп. работы чертежа =================

    /// <summary>Доп. работы, сохранённые в документе.</summary>
    internal static System.Collections.Generic.List<string[]> LoadExtraWorks(Database db, Transaction tr)
    {
        return KlClosed.ExtraWorks(db, tr, "EXTRA_WORKS", 7);
    }

    /// <summary>Список доп. работ — в документ.</summary>
    internal static void SaveExtraWorks(Database db, Transaction tr, System.Collections.Generic.IReadOnlyList<string[]> extras)
    {
        KlClosed.SaveExtraWorks(db, tr, extras, "EXTRA_WORKS", 7);
    }

    /// <summary>Строка количества из ведомости: сырой текст («100 + 11%», «2 компл.») как есть,
    /// иначе число и единица из справочника.</summary>
    internal static string GetBomQty(Ixdavel.Core.Spec.BomRow r)
    {
        return r.QtyText.Length > 0 ? r.QtyText : App.Qty(r.Qty, r.Unit);
    }

    private static void BuildLineReport(Database db, ProjectSettings s, ObjectId id, double? manual)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var r = Drawing.ReadPole(tr, id);
            if (r != null)
            {
                r.StrutManual = manual;
                var br = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                Drawing.WritePole(tr, br, r);
                // Rotation is touched only for a manual value; with null the block keeps the
                // rotation it had.
                if (manual is double m) br.Rotation = m;
            }
            tr.Commit();
        }
        // Sync runs unattended here. Every confirmation is answered yes, and reports and warnings
        // are dropped.
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
    }

}
