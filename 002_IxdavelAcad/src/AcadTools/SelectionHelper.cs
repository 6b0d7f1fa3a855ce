/*
 * Reads the editor's pickfirst (implied) selection as object ids and turns an unavailable or
 * failed selection into an empty array instead of an error.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace AcadTools;

internal static class SelectionHelper
{
    public static PromptSelectionResult? TrySelectImplied(Editor ed)
    {
        // Only the NotApplicable error becomes null here. Any other AutoCAD exception still
        // propagates to the caller.
        try { return ed.SelectImplied(); } catch (Autodesk.AutoCAD.Runtime.Exception ex) when (ex.ErrorStatus == ErrorStatus.NotApplicable) { return null; }
    }

    public static Autodesk.AutoCAD.DatabaseServices.ObjectId[] GetImpliedSelection(Editor ed)
    {
        var r = TrySelectImplied(ed);
        if (r is null || r.Status != PromptStatus.OK || r.Value is null) return Array.Empty<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
        return r.Value.GetObjectIds();
    }
}
