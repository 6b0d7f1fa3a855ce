using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using Ixdavel.Core;

namespace AcadTools;

/// <summary>
/// Process-wide editing state shared between commands; none of it is tied to one document except
/// HoverTips.
/// </summary>
internal static class EditState
{
    /// <summary>Ids of objects edited by the user.</summary>
    internal static HashSet<Autodesk.AutoCAD.DatabaseServices.ObjectId>? UserEdited;

    /// <summary>An edit to one object of a group: the edited object, the group and its name.</summary>
    internal static (Autodesk.AutoCAD.DatabaseServices.ObjectId Edited, List<Autodesk.AutoCAD.DatabaseServices.ObjectId> Group, string Name)?
        LoneEditOffer;

    /// <summary>Information about an edge edit: the prompt text and its invariant form.</summary>
    internal static (string Prompt, string Invariant)? EdgeEditInfo;

    /// <summary>Groups whose offer the operator declined.</summary>
    internal static readonly HashSet<string> LoneDeclined = new(StringComparer.Ordinal);

    /// <summary>Per database, per entity: the tooltip text.</summary>
    internal static readonly Dictionary<Database, Dictionary<ObjectId, string>> HoverTips = new();
}
