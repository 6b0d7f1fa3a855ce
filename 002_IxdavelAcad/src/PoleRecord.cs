/*
 * Holds the in-memory state of poles, spans between them and routes with their circuits for an
 * AutoCAD drawing. PoleRecord carries a pole's number, mark, consumers, installations and lock
 * flags, and ToEntry turns it into a PoleEntry for the core load calculations. RouteInfo describes
 * a route object and its circuits. RouteLine pairs one route with one circuit and reads its key,
 * name and section through both references. SpanRecord links two poles and shows either one wire
 * text or a list of sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public sealed partial class PoleRecord
{
    public const string LockMark = "mark";
    public const string LockPlace = "place";
    public const string LockPlaceFree = "placeFree";

    /// <summary>
    /// The copy is shallow: it shares Consumers, Installations, InstallationsOff and Locks with the
    /// original, so editing those collections through the copy also changes the source.
    /// </summary>
    public PoleRecord Copy()
    {
        return (PoleRecord)MemberwiseClone();
    }

    /// <summary>
    /// Each consumer is cloned, and the installation list and both sets become new containers with
    /// ordinal comparison, so later adds and removes do not reach the source. The PoleInstallation
    /// objects themselves are still shared, because only the list is new.
    /// </summary>
    public PoleRecord Detached()
    {
        PoleRecord copy = (PoleRecord)MemberwiseClone();
        copy.Consumers = Consumers.Select(consumer => consumer.Clone()).ToList();
        copy.Installations = new List<PoleInstallation>(Installations);
        copy.InstallationsOff = new HashSet<string>(InstallationsOff, StringComparer.Ordinal);
        copy.Locks = new HashSet<string>(Locks, StringComparer.Ordinal);
        return copy;
    }

    public string Number { get; set; } = "";

    public string Mark { get; set; } = "";

    public List<Consumer> Consumers { get; set; } = [];

    public string GroundManual { get; set; } = "";

    public string GroundReason { get; set; } = "";

    public List<PoleInstallation> Installations { get; set; } = [];

    public HashSet<string> InstallationsOff { get; set; } =
        new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// Holds the LockMark, LockPlace and LockPlaceFree strings read by the three lock properties
    /// below. Ordinal comparison makes case matter, so "Mark" does not count as the mark lock.
    /// </summary>
    public HashSet<string> Locks { get; set; } = new HashSet<string>(StringComparer.Ordinal);

    public string Shift { get; set; } = "";

    public double? StrutManual { get; set; }

    public bool SlackAfter { get; set; }

    public bool FeedPoint { get; set; }

    public string? StatusOwn { get; set; }
    public string? StatusAfter { get; set; }

    public double Rotation { get; set; }

    public bool Lighting { get; set; }

    public bool NoBreak { get; set; }

    public int Variant { get; set; }

    public ObjectId RouteId { get; set; }

    public Point3d? Synced { get; set; }

    public int? SectionAfter { get; set; }

    public string? MarkBefore { get; set; }

    public bool GroundCrossing { get; set; }

    public bool Grounded { get; set; }

    public bool Lamp { get; set; }

    public double LampDir { get; set; }

    public string? GroundRemoved { get; set; }

    public string? LampRemoved { get; set; }

    public bool MarkLocked => Locks.Contains(LockMark);

    public bool PlaceLocked => Locks.Contains(LockPlace);

    public bool PlaceFreed => Locks.Contains(LockPlaceFree);

    public ObjectId Id { get; set; }

    /// <summary>Handle вставки опоры (текстом).</summary>
    public string Handle => Id.Handle.ToString();

    public Point3d Position { get; set; }

    /// <summary>
    /// An installation whose Note is exactly "hanging" and whose Key is found in
    /// App.Reference.Installations becomes an assembly built by Slack.KitInfo with its Qty. A
    /// "hanging" key missing from the reference, or any other note, is added as a plain (Key, Qty)
    /// pair.
    /// </summary>
    public PoleEntry ToEntry(string? iceRegion)
    {
        PoleEntry entry = new PoleEntry { Number = Number, Mark = Mark, Options = new PoleOptions { Lighting = Lighting, NoBreak = NoBreak, VariantIndex = Variant, IceRegion = iceRegion } };
        foreach (PoleInstallation installation in Installations)
        {
            if (installation.Note == "hanging" && App.Reference.Installations.TryGetValue(installation.Key, out Ixdavel.Core.Reference.InstallationInfo info))
            {
                entry.Assemblies.Add(Slack.KitInfo(info, installation.Qty));
            }
            else
            {
                entry.Installations.Add((installation.Key, installation.Qty));
            }
        }
        return entry;
    }
}

public sealed class SpanRecord
{
    public PoleRecord? From { get; set; }

    public PoleRecord? To { get; set; }

    public double LengthM { get; set; }

    public bool TooLong { get; set; }

    public int Section { get; set; }

    public Ixdavel.Core.Reference.SpanLookup? Max { get; set; }

    public string WireText { get; set; } = "";

    public int[] Sections { get; set; } = Array.Empty<int>();

    public string SpanWires
    {
        get
        {
            // Zero or one section shows WireText. Two or more sections show the fixed prefix
            // followed by whatever CircuitRules.SectionsText builds from the array.
            return Sections.Length <= 1 ? WireText : $"Провод" + Ixdavel.Core.Placement.CircuitRules.SectionsText(Sections);
        }
    }

    public string Status { get; set; } = "";
}

public sealed class RouteInfo
{
    public ObjectId Id { get; set; }

    public int Section { get; set; }

    public bool ServiceBranch { get; set; }

    public int Cores { get; set; } = 4;

    public bool SlackStart { get; set; }

    public string LineName { get; set; } = "";

    public string Status { get; set; } = "";

    /// <summary>
    /// Cores and Section are joined with no separator, so 4 cores and section 16 give "416".
    /// </summary>
    public string WireText => $"{Cores}{Section}";

    public int LightingCircuit { get; set; } = 1;

    public bool Lighting { get; set; }

    public double LengthM { get; set; }

    public ObjectId StartPoleId { get; set; }

    public ObjectId SourceId { get; set; }

    public bool SectionLocked { get; set; }

    /// <summary>
    /// Passes the route handle's text and the circuit number to RouteCircuits.LineKey.
    /// RouteLine.Key calls this with its own circuit.
    /// </summary>
    public string LineKey(int circuit = 1)
    {
        return Ixdavel.Core.Placement.RouteCircuits.LineKey(Id.Handle.ToString(), circuit);
    }

    /// <summary>
    /// Builds new RouteLine objects, one per circuit, on every read.
    /// </summary>
    public List<RouteLine> Lines => Circuits.Select(c => new RouteLine { Route = this, Circuit = c }).ToList();

    public RouteLine Line(int circuit = 1)
    {
        // When no circuit has the requested number, the first circuit is used. An empty Circuits
        // list makes the index throw.
        return new RouteLine { Route = this, Circuit = Circuits.FirstOrDefault(c => c.Number == circuit) ?? Circuits[0] };
    }

    public int PickedCircuit { get; set; }

    /// <summary>
    /// With two or more circuits, empty circuit names are skipped, so names "L1", "" and "L3" give
    /// "L1 ⇒ L3".
    /// </summary>
    public string LineNames => Circuits.Count <= 1
        ? LineName
        : string.Join(" ⇒ ", Circuits.Select(c => c.LineName).Where(n => n.Length > 0));

    public List<Ixdavel.Core.Placement.RouteCircuit> Circuits { get; set; } = [];

    public int FromCircuit { get; set; } = 1;
}

public sealed class RouteLine
{
    public RouteInfo? Route { get; set; }

    public Ixdavel.Core.Placement.RouteCircuit? Circuit { get; set; }

    /// <summary>
    /// These getters use null-forgiving access, so reading them before Route and Circuit are set
    /// throws NullReferenceException.
    /// </summary>
    public ObjectId RouteId => Route!.Id;

    public int Number => Circuit!.Number;

    public string Key => Route!.LineKey(Circuit!.Number);

    public string LineName => Circuit!.LineName;

    public int Section => Circuit!.Section;
}

/// <summary>Установка на опоре (ключ справочника установок), её количество и пометка.</summary>
public sealed class PoleInstallation
{
    public string Key { get; set; } = "";

    public int Qty { get; set; } = 1;

    public string Note { get; set; } = "";

    /// <summary>Куда направлена установка (линия, ввод), пусто — не задано.</summary>
    public string To { get; set; } = "";
}
