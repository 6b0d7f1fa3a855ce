/*
 * Holds the state of one plan: inputs (database, lines, pipe runs, trenches) sit beside
 * collections that gather layouts, segments, joints, sections, crossings and warnings. Two lookups
 * read this state: one finds a line record by id, the other finds a line's slot within a trench
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public sealed partial class KlPlan
{
    /// <summary>Metres by which a section may lie farther than the closest one and still count as a candidate.</summary>
    public const double BandTol = 0.5;
    public bool BySections { get; set; }
    /// <summary>
    /// Starts as null despite the non-nullable type, so it must be assigned before any use.
    /// </summary>
    public Database Db { get; set; } = null!;
    public List<KlLineRecord> Lines { get; set; } = new();
    /// <summary>
    /// Like Db, this starts as null and must be assigned before being read.
    /// </summary>
    public List<CableLayout.PipeRun> Runs { get; set; } = null!;
    public List<TrenchRecord> Trenches { get; set; } = new();
    public List<string> TkDropped { get; } = new();
    public Dictionary<ObjectId, LineLayout> Layout { get; } = new();
    public List<TrenchInput> Inputs { get; } = new();
    public List<TrenchSegment> Segments { get; } = new();
    public Dictionary<ObjectId, List<JointPlan>> Joints { get; } = new();
    public Dictionary<ObjectId, List<string>> JointNotes { get; } = new();
    public List<TkSection> Sections { get; } = new();
    public string Compaction { get; set; } = StringTable.GetString30();
    /// <summary>
    /// Keys compare ordinally, so ids differing only in case are separate entries.
    /// </summary>
    public Dictionary<string, (double? Goal, double LayouT)> ProfileLengths { get; } = new(StringComparer.Ordinal);
    public List<string> Warnings { get; } = new();
    public List<(ObjectId Id, string Kind, double Distance)> OffAxis { get; } = new();
    public List<(ObjectId Line, ObjectId Trench)> Unused { get; } = new();
    /// <summary>
    /// Tuple equality is ordered, so (A, B) and (B, A) are stored as separate entries.
    /// </summary>
    public HashSet<(ObjectId A, ObjectId B)> Doubled { get; } = new();
    public List<(ObjectId A, ObjectId B, double A0, double A1, ObjectId BId, double B0, double B1)> Twins { get; } = new();
    public List<(ObjectId Owner, double At, CrossingRecord Record)> Crossings { get; } = new();
    public Dictionary<string, LayoutInput> LayoutInputs { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, LayoutResult> Layouts { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Scans the list linearly and returns the first match, or null when no line has that id.
    /// </summary>
    public KlLineRecord? Line(ObjectId id) => Lines.FirstOrDefault(l => l.Id == id);

    /// <summary>
    /// Yields 0 when the trench has no layout or the line has no slot in it, so a missing entry
    /// looks the same as a real slot 0.
    /// </summary>
    public int SlotOf(string trenchId, string lineId) =>
        Layouts.TryGetValue(trenchId, out var l) && l.Slot.TryGetValue(lineId, out var s)
            ? s : 0;
}
