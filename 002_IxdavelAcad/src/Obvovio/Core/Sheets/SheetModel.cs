using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;

namespace Obvovio.Core.Sheets;

/// <summary>A sheet format: its name and its size in millimetres, width across.</summary>
public sealed class SheetFormat
{
    public SheetFormat(string name, double width, double height)
    { Name = name; Width = width; Height = height; }
    public string Name { get; }
    public double Width { get; }
    public double Height { get; }
    public double Area => Width * Height;
}

/// <summary>A format chosen for a drawing of a given size.</summary>
public sealed class SheetFit
{
    public SheetFit(SheetFormat format) { Format = format; }
    public SheetFormat Format { get; }
}

/// <summary>The formats of the sheets, in both orientations where they are used so.</summary>
public static class SheetFormats
{
    /// <summary>Every known format, main formats first, then the extended ones.</summary>
    public static IReadOnlyList<SheetFormat> All { get; } = new List<SheetFormat>
    {
        new("А4", 210, 297), new("А4", 297, 210),
        new("А3", 420, 297), new("А3", 297, 420),
        new("А2", 594, 420), new("А2", 420, 594),
        new("А1", 841, 594), new("А1", 594, 841),
        new("А0", 1189, 841), new("А0", 841, 1189),
        new("А4x3", 630, 297), new("А4x4", 841, 297), new("А4x5", 1051, 297),
        new("А3x3", 891, 420), new("А3x4", 1189, 420),
        new("А2x3", 1261, 594),
    };

    /// <summary>The format of exactly this size (within the tolerance, mm); a format of its own,
    /// named by its size, when none is known.</summary>
    public static SheetFormat BySize(double width, double height, double tolerance = 1)
        => All.FirstOrDefault(f => Math.Abs(f.Width - width) <= tolerance && Math.Abs(f.Height - height) <= tolerance)
           ?? new SheetFormat(width.ToString("0", CultureInfo.InvariantCulture) + "x"
                              + height.ToString("0", CultureInfo.InvariantCulture), width, height);

    /// <summary>The smallest format (by area) that holds a drawing of this size with the margin
    /// on every side; null when none does.</summary>
    public static SheetFit Fit(double width, double height, double margin)
    {
        var f = All.Where(x => x.Width + 1e-6 >= width + 2 * margin && x.Height + 1e-6 >= height + 2 * margin)
            .OrderBy(x => x.Area).FirstOrDefault();
        return f == null ? null : new SheetFit(f);
    }
}

/// <summary>A sheet's role in signing a stamp.</summary>
public enum StampRole { None, ChiefEngineer, Designer, Checker, NormController, Approver }

/// <summary>The attribute tags of a sheet frame's title-block.</summary>
public static class StampTags
{
    public const string SheetTitle = SheetStamps.TagTitle;
    public const string Sheet = SheetStamps.TagSheet;
    public const string Sheets = SheetStamps.TagSheets;
    public const string Document = SheetStamps.TagDocument;
    public const string Format = SheetStamps.TagFormat;
    public const string Object = SheetStamps.TagObject;
    public const string Building = SheetStamps.TagBuilding;
    public const string Organization = SheetStamps.TagOrganization;
    public const string Stage = SheetStamps.TagStage;
    /// <summary>A signing row's date: this tag and the row number.</summary>
    public const string Date = StampFields.Date;
    /// <summary>A signing row's name: row number, this tag, row number.</summary>
    public const string Signer = "ФАМИЛИЯ";
    public const string SignDate = StampFields.Date;
    public const string SignChief = StampFields.Chief;
    public const string SignDesigner = StampFields.Designer;
    public const string SignChecker = StampFields.Checker;
    public const string SignNormController = StampFields.Norm;
    public const string SignApprover = StampFields.Approver;
}

/// <summary>A project's stamp: the object, the document, and who signs it.</summary>
public sealed class StampData
{
    public string Object { get; set; } = "";
    public string Building { get; set; } = "";
    public string Code { get; set; } = "";
    public string Stage { get; set; } = "";
    public string Organization { get; set; } = "";
    public string Date { get; set; } = "";
    public string ChiefEngineer { get; set; } = "";
    public string Designer { get; set; } = "";
    public string Checker { get; set; } = "";
    public string NormController { get; set; } = "";
    public string Approver { get; set; } = "";
}

/// <summary>A sheet frame found on a drawing: its box, where it stands and its title-block's
/// attribute values.</summary>
public sealed class SheetFrame
{
    public SheetFrame(double minX, double minY, double maxX, double maxY)
    { MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY; }
    public double MinX { get; }
    public double MinY { get; }
    public double MaxX { get; }
    public double MaxY { get; }
    /// <summary>The left edge, read left to right.</summary>
    public double X => MinX;
    /// <summary>The top edge, read top to bottom.</summary>
    public double Y => MaxY;
    /// <summary>Position of the frame's layout tab; 0 for the model.</summary>
    public int TabOrder { get; set; }
    public bool InModel { get; set; } = true;
    /// <summary>The layout the frame stands on.</summary>
    public string Space { get; set; } = "";
    public Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

    public bool Has(string tag) => Values.ContainsKey(tag ?? "");
    public string Get(string tag) => Values.TryGetValue(tag ?? "", out var v) ? v ?? "" : "";
    public string Document => Get(StampTags.Document);
    public string Title => Get(StampTags.SheetTitle);
    public string Format => Get(StampTags.Format);
    /// <summary>The number written on the sheet; null when it is not a whole number.</summary>
    public int? Number => int.TryParse(Get(StampTags.Sheet).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
        ? n : null;
}

/// <summary>A sheet in its place in the documentation: its frame, number and title.</summary>
public sealed class SheetEntry
{
    public SheetFrame Frame { get; set; }
    public int Number { get; set; }
    public string Title { get; set; } = "";
}

/// <summary>A field of the project card whose value differs between the sheets.</summary>
public sealed class ProjectConflict
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    /// <summary>Each differing value (Key) with where it was read (Value).</summary>
    public List<KeyValuePair<string, string>> Options { get; } = new();
}

/// <summary>A field of the project card: its tag, its caption and whether it names a person.</summary>
public sealed class ProjectField
{
    public ProjectField(string key, string label, bool person) { Key = key; Label = label; Person = person; }
    public string Key { get; }
    public string Label { get; }
    public bool Person { get; }
}

/// <summary>The project card's fields in the order they are edited.</summary>
public static class ProjectFields
{
    /// <summary>The stages of the work.</summary>
    public static IReadOnlyList<string> Stages { get; } = new[] { "П", "Р", "И" };

    public static IReadOnlyList<ProjectField> All { get; } = new[]
    {
        new ProjectField(StampTags.Object, StringTable.mO(), false),
        new ProjectField(StampTags.Building, StringTable.mo(), false),
        new ProjectField(StampTags.Document, StringTable.mP(), false),
        new ProjectField(StampTags.Stage, StringTable.mp(), false),
        new ProjectField(StampTags.Organization, StringTable.mQ(), false),
        new ProjectField(StampTags.SignDate, StringTable.mq(), false),
        new ProjectField(StampTags.SignChief, StampTags.SignChief, true),
        new ProjectField(StampTags.SignDesigner, StringTable.mR(), true),
        new ProjectField(StampTags.SignChecker, StringTable.mr(), true),
        new ProjectField(StampTags.SignNormController, StringTable.mS(), true),
        new ProjectField(StampTags.SignApprover, StringTable.ms(), true),
    };
}
