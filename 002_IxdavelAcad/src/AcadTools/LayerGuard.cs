/*
 * Detects locked layers and runs edits so that a locked-layer failure skips one item instead of
 * ending the whole command. TryRunTransaction wraps an action in a nested transaction. On a
 * locked-layer error, recognised by IsLockedException, it aborts that transaction and records a
 * label. Labels collect in a shared, locked, de-duplicated list until TakeSkippedSummary drains
 * them into one message and keeps the full list in LastAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad;

namespace AcadTools;

internal static class LayerGuard
{
    /// <summary>
    /// True when the entity's own layer is locked. For a block reference with withAttributes set,
    /// it is also true when any non-erased attribute sits on a locked layer. The first locked layer
    /// found ends the search.
    /// </summary>
    public static bool IsEntityLocked(Transaction tr, Entity entity, bool withAttributes = true)
    {
        if (IsLayerLocked(tr, entity.LayerId))
        {
            return true;
        }
        if (withAttributes && entity is BlockReference blockReference)
        {
            foreach (ObjectId item in blockReference.AttributeCollection)
            {
                if (!item.IsErased && tr.GetObject(item, OpenMode.ForRead) is Entity attribute && IsLayerLocked(tr, attribute.LayerId))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool IsLayerLocked(Transaction tr, ObjectId layerId)
    {
        if (!layerId.IsNull && tr.GetObject(layerId, OpenMode.ForRead) is LayerTableRecord layerTableRecord)
        {
            return layerTableRecord.IsLocked;
        }

        return false;
    }

    /// <summary>
    /// Opens its own open-close transaction, so it needs no running transaction from the caller.
    /// The scan stops at the first locked layer.
    /// </summary>
    public static bool HasLockedLayers(Database db)
    {
        using OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction();
        bool result = false;
        LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        foreach (ObjectId item in layerTable)
        {
            if (((LayerTableRecord)tr.GetObject(item, OpenMode.ForRead)).IsLocked)
            {
                result = true;
                break;
            }
        }

        tr.Commit();
        return result;
    }

    public static bool TryRunTransaction(Transaction tr, bool guarded, string what,
        Action<Transaction> action)
    {
        return TryRunTransaction(tr, guarded, () => what, action);
    }

    public static bool TryRunTransaction(Transaction tr, bool guarded, Func<string> what,
        Action<Transaction> action)
    {
        // Unguarded runs use the caller's transaction directly, so every exception, locked-layer
        // ones included, reaches the caller.
        if (!guarded)
        {
            action(tr);
            return true;
        }

        using Transaction inner = tr.TransactionManager.StartTransaction();
        // Only locked-layer errors are caught here. Any other exception propagates, and the inner
        // transaction is disposed without a commit.
        try
        {
            action(inner);
            inner.Commit();
            return true;
        }
        catch (System.Exception ex) when (IsLockedException(ex))
        {
            inner.Abort();
            Drawing.ClearPoleCache();
            AddSkipped(what());
            return false;
        }
    }

    private static readonly List<string> Skipped = [];

    internal static List<string> LastAll { get; private set; } = [];

    public static bool IsLockedException(System.Exception ex)
    {
        // Compares the full name of the exception's type, and of each base type, with the name
        // from StringTable. Only on a match is the status checked. An exception with no matching
        // type is not a locked-layer error.
        for (Type type = ex.GetType(); type != null; type = type.BaseType)
        {
            if (!(type.FullName == StringTable.AcadExceptionTypeName()))
            {
                continue;
            }

            return IsLockedStatus(ex);
        }

        return false;
    }

    /// <summary>
    /// Because this method is not inlined, the Autodesk exception type is only touched after the
    /// name check has matched.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsLockedStatus(System.Exception ex)
    {
        return ex is Autodesk.AutoCAD.Runtime.Exception { ErrorStatus: ErrorStatus.OnLockedLayer };
    }

    public static void AddSkipped(string what)
    {
        lock (Skipped)
        {
            if (!Skipped.Contains(what))
            {
                Skipped.Add(what);
            }
        }
    }

    public static string TakeSkippedSummary()
    {
        List<string> list;
        lock (Skipped)
        {
            // Add takes the same lock, so a label added concurrently lands in either this summary
            // or the next one.
            list = Skipped.ToList();
            Skipped.Clear();
        }

        LastAll = list;
        if (list.Count == 0)
        {
            return null;
        }

        string shown = string.Join(StringTable.GetString223(), list.Take<string>(8));
        // At most eight labels are listed. With eleven, the first eight are joined and the
        // remainder part carries the count 3.
        string rest = ((list.Count <= 8)
            ? StringTable.GetString30()
            : $"{StringTable.SkippedMorePrefix()}{list.Count - 8}");
        return $"{StringTable.SkippedHeader()}{shown + rest}{StringTable.SkippedFooter()}";
    }
}
