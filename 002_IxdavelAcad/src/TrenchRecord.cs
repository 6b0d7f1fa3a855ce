using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Траншея на чертеже: её объекты и параметры.</summary>
public sealed partial class TrenchRecord
{
    public string Name { get; set; } = StringTable.GetString30();
    public ObjectId Id { get; set; }
    /// <summary>Id of the trench in the plan's sections and segments: its handle.</summary>
    public string TrenchId => CableLayout.HandleOf(Id);
    public TrenchSettings Settings { get; set; } = new();
    public List<ObjectId> Members { get; } = new();
    /// <summary>
    /// Maps drawing objects to integer values; each key appears at most once.
    /// </summary>
    public Dictionary<ObjectId, int> Pins { get; } = new();

    /// <summary>
    /// Trench length in metres.
    /// </summary>
    public double LengthM { get; set; }

    public int Recorded { get; set; }

    public bool Copied { get; set; }

    public bool Drawn { get; set; }

    public bool Work { get; set; }

    /// <summary>At least one member line runs along the trench (set when the plan is built).</summary>
    public bool Needed { get; set; } = true;

    public bool OneTrench { get; set; }

    /// <summary>The trench's own settings, as a line's Own holds those of its own trench.</summary>
    public TrenchSettings Own => Settings;
}
