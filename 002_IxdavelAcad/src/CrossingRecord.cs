using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>
/// Plain mutable holder for one crossing; it does no validation, so every property takes any value.
/// </summary>
public sealed class CrossingRecord
{
    public ObjectId Id
    {
        get;
        set;
    }

    /// <summary>Handle of the mark as text.</summary>
    public string HandleHex => CableLayout.HandleOf(Id);

    public Point3d Position
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    } = "";


    public string VariantKey
    {
        get;
        set;
    } = "";


    public string PipeKey
    {
        get;
        set;
    } = "";


    public int Number
    {
        get;
        set;
    }

    public double WidthM
    {
        get;
        set;
    }

    /// <summary>
    /// Starts at -1 rather than 0, so an unset reserve stays distinguishable from zero.
    /// </summary>
    public int Reserve
    {
        get;
        set;
    } = -1;


    public string Note
    {
        get;
        set;
    } = "";


    public bool Pipe
    {
        get;
        set;
    }

    public bool Copied
    {
        get;
        set;
    }

    public bool Leader
    {
        get;
        set;
    }

    /// <summary>
    /// The list is created with the record and cannot be replaced, only filled or cleared.
    /// </summary>
    public List<ObjectId> Lines { get; } = new List<ObjectId>();

    /// <summary>The crossing is bound to the line (the line is among its lines).</summary>
    public bool BoundAbove(KlLineRecord line) => Lines.Contains(line.Id);

    /// <summary>The laying mark that the crossing put on a line (tagged with the crossing's mark tag).</summary>
    public bool On(LayingMark mark) => mark.Tag == CrossingMarks.MarkTag(Id);

}
