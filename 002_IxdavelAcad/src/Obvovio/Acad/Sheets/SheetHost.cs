using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// What the plug-in hosting the sheets tells them: drawing units per sheet millimetre, the layer
/// the sheets' texts go on, and where problems are reported.
/// </summary>
public static class SheetHost
{
    /// <summary>Drawing units per sheet millimetre; unset means 1.</summary>
    public static Func<Database, double> UnitsPerMm { get; set; }

    /// <summary>Where a failing step reports itself; unset means nowhere.</summary>
    public static Action<string, Exception> Report { get; set; }

    /// <summary>The layer of the sheets' texts; empty leaves the drawing's current layer.</summary>
    public static string Layer { get; set; } = "";

    /// <summary>The drawing's factor from sheet millimetres to drawing units.</summary>
    public static double Scale(Database db)
    {
        var u = UnitsPerMm?.Invoke(db) ?? 1.0;
        return u > 0 && !double.IsNaN(u) && !double.IsInfinity(u) ? u : 1.0;
    }

    /// <summary>The text style of the sheets' texts: the drawing's current one.</summary>
    public static ObjectId Style(Transaction tr, Database db) => db.Textstyle;

    /// <summary>The table style of the tables on the sheets: the drawing's current one.</summary>
    public static ObjectId TepStyle(Transaction tr, Database db, ObjectId textStyle) => db.Tablestyle;

    /// <summary>The project card the drawing keeps; null when it keeps none.</summary>
    public static Dictionary<string, string> Dictionary(Database db) => ProjectCard.Stored(db);

    /// <summary>Short form of <see cref="Dictionary"/>.</summary>
    public static Dictionary<string, string> a(Database db) => Dictionary(db);

    /// <summary>The host's set-up in one line: the layer and whether a unit converter and a
    /// report target are set.</summary>
    public static string A() =>
        (Layer.Length > 0 ? Layer : "0") + "; " + (UnitsPerMm != null ? "units" : "1:1") + "; " + (Report != null ? "report" : "-");

    /// <summary>Reports a failing step where the host asked; never throws.</summary>
    internal static void Fail(string step, Exception ex)
    {
        try { Report?.Invoke(step, ex); }
        catch { }
    }
}

/// <summary>The outcome of placing a sheet: the block placed, and what went wrong.</summary>
public sealed class PlaceResult
{
    public bool Ok { get; set; }
    public ObjectId Id { get; set; }
    public string Report { get; set; } = "";

    internal static PlaceResult Done(ObjectId id) => new() { Ok = true, Id = id };
    internal static PlaceResult Failed(string why) => new() { Ok = false, Id = ObjectId.Null, Report = why };
}

/// <summary>A sheet frame found on the drawing.</summary>
public sealed class FoundFrame
{
    public ObjectId Id { get; set; }
    /// <summary>The block (model or a layout) the frame stands in.</summary>
    public ObjectId SpaceId { get; set; }
    /// <summary>Whether the frame stands in model space.</summary>
    public bool InMs { get; set; }
    /// <summary>The frame's block name.</summary>
    public string Block { get; set; } = "";
    /// <summary>The layout's name, or empty for model space.</summary>
    public string Layout { get; set; } = "";
    public int TabOrder { get; set; }
    /// <summary>The frame's box on the drawing.</summary>
    public (Point3d Min, Point3d Max) Bounds { get; set; }
    /// <summary>The title-block's attribute values by tag.</summary>
    public Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The frame as the sheet rules read it.</summary>
    public Obvovio.Core.Sheets.SheetFrame ToSheetFrame()
    {
        var f = new Obvovio.Core.Sheets.SheetFrame(Bounds.Min.X, Bounds.Min.Y, Bounds.Max.X, Bounds.Max.Y)
        { TabOrder = TabOrder, InModel = InMs, Space = Layout };
        foreach (var kv in Values) f.Values[kv.Key] = kv.Value;
        return f;
    }
}

/// <summary>A frame's sheet on the drawing: lower-left corner, rotation, drawing units per
/// millimetre and the sheet's size in millimetres.</summary>
public sealed class FrameBox
{
    public Point3d Min { get; set; }
    public double Rotation { get; set; }
    public double UnitsPerMm { get; set; } = 1;
    public double WidthMm { get; set; }
    public double HeightMm { get; set; }
}
