/*
 * Converts an optimization setup, including its shared parameters, optimizer options and each
 * line's node tree, to indented JSON and back. ToJson copies the setup into the plain Data, Line,
 * Node and Part classes, turning the two option delegates into a map and a list and turning
 * consumers into strings via Serialize. FromJson walks the same classes in the same order to
 * rebuild Setup, CalcInput, CalcNode and ServicePart objects, parsing consumers back with
 * Consumer.Parse and wrapping the stored map and list in new delegates. Both directions share one
 * serializer options instance, so a dump is read back with the same settings it was written with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Дамп готового плана — JSON: общие параметры, настройки оптимизации и по каждой линии
/// дерево узлов с участками, проводом и полным составом потребителей.
/// </summary>
public static class OptimizeDump
{
  private static readonly JsonSerializerOptions Options = new()
  {
    WriteIndented = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
  };

  public static string ToJson(OptimizeWindow.Setup s)
  {
    var o = s.Options;
    var d = new Data
    {
      TpName = s.TpName,
      MinInSettlement = s.MinInSettlement,
      MinOutside = s.MinOutside,
      InSettlement = s.InSettlement,
      NormLossLimit = s.NormLossLimit,
      NormLossSource = s.NormLossSource,
      DeltaUTempC = s.DeltaUTempC,
      GrowthPercent = s.GrowthPercent,
      FreeRoutes = s.FreeRoutes,
      Row = o.Row.ToList(),
      LossLimitPercent = o.LossLimitPercent,
      MaxSections = o.MaxSections,
      MaxSectionsSource = o.MaxSectionsSource,
      KeepSpans = o.KeepSpans,
      FixServices = o.FixServices,
    };

    // The MaxSpanM delegate cannot be serialized, so it is sampled only for the phase counts
    // listed in Row, and a null delegate or a null answer leaves no entry. Keys are the counts
    // formatted with App.Ru, the culture FromJson parses them with. For example, Row [2, 4] with
    // answers 40 and null gives just {"2": 40}.
    foreach (var ph in o.Row)
    {
      if (o.MaxSpanM?.Invoke(ph) is { } max)
        d.MaxSpanM[ph.ToString(App.Ru)] = max;
    }
    // WireExists is probed over a fixed grid of 2 or 4 phases and sections 16 to 120, fourteen
    // pairs in all, and each accepted pair is stored as text such as "4x50". A null delegate
    // leaves Wires null, while a delegate that rejects every pair gives an empty list, and
    // FromJson treats the two differently. Pairs outside the grid are not recorded, so after a
    // round trip they read as absent.
    if (o.WireExists != null)
    {
      d.Wires = [];
      foreach (var ph in new[] { 2, 4 })
      {
        foreach (var s2 in new[] { 16, 25, 35, 50, 70, 95, 120 })
        {
          if (o.WireExists(ph, s2)) d.Wires.Add(ph + "x" + s2);
        }
      }
    }

    // Nodes are written as a flat list per line; the tree shape is kept only through each node's
    // ParentId.
    foreach (var line in s.Lines)
    {
      var dl = new Line
      {
        LineName = line.LineName,
        LineKey = line.LineKey,
        Kind = line.Kind,
        Notes = [.. line.Notes],
        LossLimitPercent = line.LossLimitPercent,
        LossLimitSource = line.LossLimitSource,
        PostEmergency = line.PostEmergency,
        SourceId = line.SourceId,
        Method = line.Method,
        Transformer = line.Transformer,
        BusSection = line.BusSection,
        ApparatusType = line.ApparatusType,
        NominalA = line.NominalA,
        TripA = line.TripA,
        UnzA = line.UnzA,
        Curve = line.Curve,
        InstantaneousA = line.InstantaneousA,
        InstantSpread = line.InstantSpread,
        ShortCircuitTempC = line.ShortCircuitTempC,
        DeltaUTempC = line.DeltaUTempC,
        GrowthPercent = line.GrowthPercent,
      };
      foreach (var n in line.Nodes)
      {
        // Consumers of the node and of its parts, including the Minus lists, become strings
        // through Serialize and are read back in FromJson by Consumer.Parse.
        dl.Nodes.Add(new()
        {
          Id = n.Id,
          Name = n.Name,
          ParentId = n.ParentId,
          LengthM = n.LengthM,
          Section = n.Section,
          Phases = n.Phases,
          Wire = n.Wire,
          WireText = n.WireText,
          Tag = n.Tag,
          Consumers = [.. n.Consumers.Select(c => c.Serialize())],
          Parts = [.. n.Parts.Select(p => new Part
          {
            Name = p.Name,
            LengthM = p.LengthM,
            Section = p.Section,
            Phases = p.Phases,
            Consumers = [.. p.Consumers.Select(c => c.Serialize())],
            Minus = [.. p.Minus.Select(c => c.Serialize())],
          })],
          IsService = n.IsService,
          ServiceBranch = n.ServiceBranch,
          Locked = n.Locked,
          Joint = n.Joint,
          JointMaxSteps = n.JointMaxSteps,
          JointNeedsAnchor = n.JointNeedsAnchor,
          CheckSpan = n.CheckSpan,
        });
      }
      d.Lines.Add(dl);
    }
    return JsonSerializer.Serialize(d, Options);
  }

  /// <summary>Дамп снова в Setup — без переоптимизации.</summary>
  public static OptimizeWindow.Setup FromJson(string json)
  {
    // Input that deserializes to JSON null yields an empty Data, so the result is a setup with no
    // lines rather than null. Properties missing from the JSON keep the defaults declared in the
    // classes below.
    var d = JsonSerializer.Deserialize<Data>(json, Options) ?? new Data();
    // Keys are parsed with the same App.Ru culture used to write them; a key that is not an
    // integer makes int.Parse throw.
    var spans = d.MaxSpanM.ToDictionary(p => int.Parse(p.Key, App.Ru), p => p.Value);
    // A null list means no wire check was dumped, so WireExists stays null. Otherwise the rebuilt
    // delegate looks up the same text ToJson wrote, so (4, 50) checks "4x50".
    var wires = d.Wires == null ? null : new HashSet<string>(d.Wires);
    var o = new OptimizeWindow.Setup
    {
      TpName = d.TpName,
      MinInSettlement = d.MinInSettlement,
      MinOutside = d.MinOutside,
      InSettlement = d.InSettlement,
      NormLossLimit = d.NormLossLimit,
      NormLossSource = d.NormLossSource,
      DeltaUTempC = d.DeltaUTempC,
      GrowthPercent = d.GrowthPercent,
      FreeRoutes = d.FreeRoutes,
      Options = new OptimizeOptions
      {
        Row = d.Row,
        LossLimitPercent = d.LossLimitPercent,
        MaxSections = d.MaxSections,
        MaxSectionsSource = d.MaxSectionsSource,
        KeepSpans = d.KeepSpans,
        FixServices = d.FixServices,
        MaxSpanM = ph => spans.TryGetValue(ph, out var m) ? m : null,
        WireExists = wires == null ? null : (ph, s) => wires.Contains(ph + "x" + s),
      },
    };
    // Lines, nodes and parts are appended in dump order, so the order ToJson wrote them in is
    // preserved.
    foreach (var dl in d.Lines)
    {
      var line = new CalcInput
      {
        LineName = dl.LineName,
        LineKey = dl.LineKey,
        Kind = dl.Kind,
        LossLimitPercent = dl.LossLimitPercent,
        LossLimitSource = dl.LossLimitSource,
        PostEmergency = dl.PostEmergency,
        SourceId = dl.SourceId,
        Method = dl.Method,
        Transformer = dl.Transformer,
        BusSection = dl.BusSection,
        ApparatusType = dl.ApparatusType,
        NominalA = dl.NominalA,
        TripA = dl.TripA,
        UnzA = dl.UnzA,
        Curve = dl.Curve,
        InstantaneousA = dl.InstantaneousA,
        InstantSpread = dl.InstantSpread,
        ShortCircuitTempC = dl.ShortCircuitTempC,
        DeltaUTempC = dl.DeltaUTempC,
        GrowthPercent = dl.GrowthPercent,
      };
      line.Notes.AddRange(dl.Notes);
      foreach (var n in dl.Nodes)
      {
        var cn = new CalcNode
        {
          Id = n.Id,
          Name = n.Name,
          ParentId = n.ParentId,
          LengthM = n.LengthM,
          Section = n.Section,
          Phases = n.Phases,
          Wire = n.Wire,
          WireText = n.WireText,
          Tag = n.Tag,
          IsService = n.IsService,
          ServiceBranch = n.ServiceBranch,
          Locked = n.Locked,
          Joint = n.Joint,
          JointMaxSteps = n.JointMaxSteps,
          JointNeedsAnchor = n.JointNeedsAnchor,
          CheckSpan = n.CheckSpan,
        };
        // Each consumer string is turned back into an object by Consumer.Parse, the counterpart of
        // the Serialize call used in ToJson.
        cn.Consumers.AddRange(n.Consumers.Select(Consumer.Parse));
        foreach (var p in n.Parts)
        {
          var sp = new ServicePart
          {
            Name = p.Name,
            LengthM = p.LengthM,
            Section = p.Section,
            Phases = p.Phases,
          };
          sp.Consumers.AddRange(p.Consumers.Select(Consumer.Parse));
          sp.Minus.AddRange(p.Minus.Select(Consumer.Parse));
          cn.Parts.Add(sp);
        }
        line.Nodes.Add(cn);
      }
      o.Lines.Add(line);
    }
    return o;
  }

  /// <summary>
  /// Top-level JSON shape holding the setup's general parameters, the flattened optimizer options
  /// and the lines. String and list properties default to empty, so a dump that omits them still
  /// deserializes to non-null values.
  /// </summary>
  public sealed class Data
  {
    public string TpName { get; set; } = "";
    public int MinInSettlement { get; set; }
    public int MinOutside { get; set; }
    public bool InSettlement { get; set; }
    public List<Line> Lines { get; set; } = [];
    public double NormLossLimit { get; set; }
    public string NormLossSource { get; set; } = "";
    public double DeltaUTempC { get; set; }
    public double GrowthPercent { get; set; }
    public int FreeRoutes { get; set; }
    public List<int> Row { get; set; } = [];
    public double LossLimitPercent { get; set; }
    public int MaxSections { get; set; }
    public string MaxSectionsSource { get; set; } = "";
    public bool KeepSpans { get; set; }
    public bool FixServices { get; set; }
    /// <summary>
    /// Maps the phase count, written as culture-formatted text because JSON object keys are
    /// strings, to the maximum span.
    /// </summary>
    public Dictionary<string, double> MaxSpanM { get; set; } = [];
    /// <summary>
    /// Null and empty differ here: null restores no WireExists delegate, while an empty list
    /// restores one that rejects every pair.
    /// </summary>
    public List<string>? Wires { get; set; }
  }

  /// <summary>
  /// Per-line part of the dump, mirroring the CalcInput fields copied in both directions; nullable
  /// numbers and strings carry an unset value through unchanged.
  /// </summary>
  public sealed class Line
  {
    public string LineName { get; set; } = "";
    public string LineKey { get; set; } = "";
    public string Kind { get; set; } = "";
    public List<string> Notes { get; set; } = [];
    public double? LossLimitPercent { get; set; }
    public string? LossLimitSource { get; set; }
    public bool PostEmergency { get; set; }
    public string SourceId { get; set; } = "";
    public string? Method { get; set; }
    public TransformerInfo? Transformer { get; set; }
    public int BusSection { get; set; }
    public string ApparatusType { get; set; } = "";
    public double? NominalA { get; set; }
    public double? TripA { get; set; }
    public double? UnzA { get; set; }
    public string Curve { get; set; } = "";
    public double? InstantaneousA { get; set; }
    public double? InstantSpread { get; set; }
    public List<Node> Nodes { get; set; } = [];
    public double ShortCircuitTempC { get; set; }
    public double DeltaUTempC { get; set; }
    public double GrowthPercent { get; set; }
  }

  /// <summary>
  /// One node of a line's tree, linked to its parent by ParentId; Consumers holds the strings
  /// produced by Serialize.
  /// </summary>
  public sealed class Node
  {
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? ParentId { get; set; }
    public double LengthM { get; set; }
    public int Section { get; set; }
    public int Phases { get; set; }
    public List<string> Consumers { get; set; } = [];
    public List<Part> Parts { get; set; } = [];
    public WireData? Wire { get; set; }
    public string WireText { get; set; } = "";
    public string Tag { get; set; } = "";
    public bool IsService { get; set; }
    public bool ServiceBranch { get; set; }
    public bool Locked { get; set; }
    public JointKind Joint { get; set; }
    public int JointMaxSteps { get; set; }
    public bool JointNeedsAnchor { get; set; }
    public bool CheckSpan { get; set; }
  }

  /// <summary>
  /// A part of a node with its own length, section and phases; Minus holds consumer strings in the
  /// same form as Consumers and is rebuilt into the ServicePart's Minus list.
  /// </summary>
  public sealed class Part
  {
    public string Name { get; set; } = "";
    public double LengthM { get; set; }
    public int Section { get; set; }
    public int Phases { get; set; }
    public List<string> Consumers { get; set; } = [];
    public List<string> Minus { get; set; } = [];
  }
}
