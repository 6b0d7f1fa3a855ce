/*
 * Builds the network calculation inputs from drawing objects, runs the calculation and stores the
 * results in static collections. BuildInputs starts one input per substation line and one per
 * cable line that ends at a pole. The AddFrom overloads then walk routes, cut spans, poles,
 * distribution boards, cables and branches recursively, while NodeOf turns each pole into a node
 * with its consumers and lamp. The static fields _lamp, _klPlan, _split and _splitRoute are set by
 * BuildInputs or BuildSplit and read during that recursion, so split items are only collected
 * while BuildSplit runs. CalculateAll clears and refills Last, LastAll, Substations, Whole and
 * WholeProblems, and ApplySections writes an optimized variant's sections back into the drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad {
public static partial class NetCalc {
  /// <summary>
  /// Loaded lazily on the first read of Reference and reused for the rest of the process.
  /// </summary>
  static CalcReference _reference;
  public static CalcReference Reference =>
    _reference ??= CalcReference.Load(Path.Combine(App.RootDir, StringTable.GetString190()));
  /// <summary>
  /// Null until the first CalculateAll finishes, then the local time of the latest full
  /// calculation.
  /// </summary>
  public static DateTime? LastTime { get; private set; }

  const string P263Key = "IXDAVEL_P263";
  public const string P263Why =
    "щит с вводами «по секциям», обе секции которого питаются от этой ТП, — один потребитель «Рр щита в целом» по разделу ЭМ; незаданный коэффициент участия щита — по табл. 5.4 / 5.5 СТП 33240.20.178-20, а не 1";
  /// <summary>
  /// Set by BuildInputs and read by NodeOf and the pole-level AddFrom, so both hold the values from
  /// the most recent BuildInputs call.
  /// </summary>
  static Consumer? _lamp;
  static KlPlan? _klPlan;
  /// <summary>
  /// Set by CalculateAll to true when the marker record is absent. MarkP263 clears it only when it
  /// actually adds the record.
  /// </summary>
  public static bool P263Pending { get; private set; }
  /// <summary>
  /// Reports whether the marker key is present in the drawing's named objects dictionary.
  /// </summary>
  static bool HasP263(Database db, Transaction tr) =>
    ((DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead)).Contains(StringTable.cBB());
  /// <summary>
  /// Idempotent: if the key already exists, it returns without touching P263Pending. Otherwise it
  /// stores an Xrecord holding one text value and registers it with the transaction, so the marker
  /// persists only if the caller commits.
  /// </summary>
  public static void MarkP263(Database db, Transaction tr) {
    var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
    if (dict.Contains(StringTable.cBB())) return;
    var xr = new Xrecord {
      Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, StringTable.cBb()))
    };
    dict.SetAt(StringTable.cBB(), xr);
    tr.AddNewlyCreatedDBObject(xr, true);
    P263Pending = false;
  }
  /// <summary>
  /// Returns nothing unless the marker is pending. Otherwise it lists substation results first and
  /// then two-transformer whole results, one line each for every result with a recorded previous kW
  /// value, pairing that value with the current total kW.
  /// </summary>
  public static List<string> P263Lines() {
    if (!P263Pending) return new();
    return Substations.Where(s => s.P263BeforeKw != null)
      .Select(s => s.Name + StringTable.Up() + App.Num(s.P263BeforeKw!.Value, StringTable.qB()) + StringTable.DWG() + App.Num(s.Total.Kw, StringTable.qB()) + StringTable.Xj())
      .Concat(Whole.Values.Where(s => s.P263BeforeKw != null)
        .Select(s => s.Name + StringTable.DWg() + App.Num(s.P263BeforeKw!.Value, StringTable.qB()) + StringTable.DWG() + App.Num(s.Total.Kw, StringTable.qB()) + StringTable.Xj()))
      .ToList();
  }
  /// <summary>
  /// Uses the bus load when present, else the total, then adds the total and every line's problems.
  /// Distinct removes the repeat that appears when BusLoad is null and Total is read twice.
  /// </summary>
  public static List<string> BusProblems(SubstationResult sub) =>
    (sub.BusLoad ?? sub.Total).Problems.Concat(sub.Total.Problems)
      .Concat(sub.Lines.SelectMany(l => l.Load.Problems))
      .Distinct().ToList();
  /// <summary>
  /// Falls back to 5 percent when the reference default is zero or negative.
  /// </summary>
  static double LightLimit =>
    PoleLayout.Reference.VoltageDropDefaultPercent > 0 ? PoleLayout.Reference.VoltageDropDefaultPercent : 5;
  /// <summary>
  /// Trimming spaces and colons removes the dangling separator left when the source text is empty.
  /// </summary>
  static string LightLimitSource =>
    ($"{PoleLayout.Reference.VoltageDropSource}" + StringTable.cBC() + App.Num(LightLimit, StringTable.eW()) + StringTable.cBc() + App.Num(LightLimit, StringTable.eW()) + StringTable.cBD()).Trim(' ', ':');
  // Лимит потери: задан в проекте — из проекта; иначе по справочнику.
  public static (double? Limit, string? Source) LossLimit(ProjectSettings s, string kind) {
    // Precedence is the project value, then the rural reference limit, then the cable-kind limit
    // only when it is positive. A (null, null) result means no limit applies.
    var r = Reference;
    if (s.LossLimitPercent is { } l) return (l, StringTable.cBd());
    if (s.Rural) return (r.VoltageLossLimitPercent, r.VoltageLossSource);
    if (kind == StringTable.xx() && r.VoltageLossLimitCablePercent > 0)
      return (r.VoltageLossLimitCablePercent, StringTable.cBE());
    return (null, null);
  }
  // Моментная отсечка из каталога: уставка ровно равна одному из значений каталога.
  public static bool CatalogInstant(FeederData f) {
    // Both the instantaneous setting and the nominal current must be set, otherwise the setting is
    // not treated as a catalog value.
    if (f.InstantaneousA is not { } ii || f.NominalA is not { } inNom) return false;
    string? cat = Reference.Breakers.FirstOrDefault(b => b.Key == f.CatalogKey)?.Name;
    // The breaker name is found by catalog key, then its curve table is looked up by nominal
    // current; a miss at any step returns false.
    if (cat == null || !Reference.InstantOptions.TryGetValue(cat, out var curves)
        || !curves.TryGetValue(inNom, out var options)) return false;
    // The 1e-6 tolerance absorbs floating-point noise, so 630.0000001 still matches a catalog
    // value of 630.
    return options.Any(o => Math.Abs(o - ii) < 1e-6);
  }
  // Входы расчёта всей сети: линии от каждой ТП, затем кабельные линии к опорам.
  public static List<CalcInput> BuildInputs(Database db, Transaction tr, ProjectSettings s) {
    // When the project supplies no lamp consumer, a single-phase lighting consumer with the
    // project's lamp cosφ is used.
    var lamp = Lighting.LampConsumer(s) ?? new Consumer {
      Kind = ConsumerKind.Lighting, Name = StringTable.xg(), Count = 1, Phases = 1,
      CosPhi = s.LampCos, Meter = StringTable.pp()
    };
    // NodeOf clones this instance for every lamp pole, so the clones never share state.
    _lamp = lamp;
    var inputs = new List<CalcInput>();
    // Only the heads map (pole to outgoing route ids) is used here; the ordered result is
    // discarded.
    Topology.Ordered(db, tr, out var heads);
    var vrus = DistributionBoard.All(db, tr);
    // Produces one CalcInput per line of each substation.
    foreach (var tp in FeedChecks.All(db, tr)) foreach (var t in FeedChecks.LinesOf(db, tr, tp.Id, s)) {
      var feeder = FeedChecks.ReadFeeder(tr, t);
      // Bus section 2 is chosen only when a second transformer exists and the feeder sits on bus
      // 2, so single-transformer substations always get section 1.
      var input = new CalcInput {
        LineName = t.LineName + StringTable.Qv() + tp.Name, LineKey = t.Key,
        SourceId = tp.Id.Handle.ToString(), Method = s.LoadMethod,
        BusSection = tp.Transformer2 != null && feeder.Bus == 2 ? 2 : 1,
        Transformer = tp.TransformerOf(tp.Transformer2 != null && feeder.Bus == 2 ? 2 : 1),
        ApparatusType = feeder.ApparatusType, Fuse = feeder.IsFuse, NominalA = feeder.NominalA,
        TripA = feeder.TripA, UnzA = feeder.UnzA, Curve = feeder.Curve,
        InstantaneousA = feeder.InstantaneousA,
        InstantSpread = Reference.SpreadFor(Reference.Breakers.FirstOrDefault(b => b.Key == feeder.CatalogKey)?.Name),
        MakerCurve = Reference.CurveFor(Reference.Breakers.FirstOrDefault(b => b.Key == feeder.CatalogKey)?.Name, feeder.NominalA),
        InstantFromCatalog = CatalogInstant(feeder),
        LossLimitPercent = s.LossLimitPercent,
        LossLimitSource = s.LossLimitPercent is not null ? StringTable.cBd() : null,
        ShortCircuitTempC = s.ShortCircuitTempC, DeltaUTempC = s.DeltaUTempC,
        GrowthPercent = s.GrowthPercent, LightWireSection = s.LightSection,
        LightLimitPercent = LightLimit, LightLimitSource = LightLimitSource
      };
      // Root node of the tree. Every first-level node uses this same id as its parent.
      input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
      // Line number 1 or lower walks the route from its head; higher numbers take the
      // separate-circuit path of a multi-circuit line. Each input gets its own seen set, so routes
      // may recur across inputs but not within one.
      if (t.Number <= 1) AddFrom(db, tr, s, t.RouteId, StringTable.aiF(), input, heads, new HashSet<ObjectId>(), vrus);
      else AddFrom(db, tr, s, t, StringTable.aiF(), input, heads, vrus);
      inputs.Add(input);
    }
    // The cable plan is built after the overhead inputs and kept in _klPlan so that pole-level
    // recursion can follow cables.
    var klPlan = CableLayout.Plan(db, tr, s);
    _klPlan = klPlan;
    // Only cable lines that start at this substation and end at a pole are taken.
    foreach (var tp in FeedChecks.All(db, tr)) foreach (var kl in klPlan.Lines.Where(k => k.StartId == tp.Id && CableLayout.PoleEnd(tr, k.EndId) != null)) {
      // Poles with no live route are skipped without a note.
      var pole = CableLayout.PoleEnd(tr, kl.EndId)!; if (pole.RouteId.IsNull || pole.RouteId.IsErased) continue;
      var feeder = kl.Feeder;
      var input = new CalcInput {
        LineName = kl.Name + StringTable.Qv() + tp.Name, LineKey = StringTable.CLU() + CableLayout.HandleOf(kl.Id),
        SourceId = tp.Id.Handle.ToString(), Method = s.LoadMethod,
        Transformer = tp.TransformerOf(kl.Bus),
        BusSection = tp.Transformer2 != null && kl.Bus == 2 ? 2 : 1,
        ApparatusType = feeder.ApparatusType, Fuse = feeder.IsFuse, NominalA = feeder.NominalA,
        TripA = feeder.TripA, UnzA = feeder.UnzA, Curve = feeder.Curve,
        InstantaneousA = feeder.InstantaneousA,
        InstantSpread = Reference.SpreadFor(Reference.Breakers.FirstOrDefault(b => b.Key == feeder.CatalogKey)?.Name),
        MakerCurve = Reference.CurveFor(Reference.Breakers.FirstOrDefault(b => b.Key == feeder.CatalogKey)?.Name, feeder.NominalA),
        InstantFromCatalog = CatalogInstant(feeder),
        LossLimitPercent = s.LossLimitPercent,
        LossLimitSource = s.LossLimitPercent is not null ? StringTable.cBd() : null,
        ShortCircuitTempC = s.ShortCircuitTempC, DeltaUTempC = s.DeltaUTempC,
        GrowthPercent = s.GrowthPercent, LightWireSection = s.LightSection,
        LightLimitPercent = LightLimit, LightLimitSource = LightLimitSource
      };
      input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
      // The input is kept only when AddFrom accepted the cable as the feed of that route.
      if (AddFrom(db, tr, s, input, kl, pole, StringTable.aiF(), heads, new HashSet<ObjectId>(), vrus))
        inputs.Add(input);
    }
    // Attaching and adding cable-only inputs is skipped entirely when the plan has no lines.
    if (klPlan.Lines.Count > 0) {
      CableLayout.AttachToOverhead(db, tr, s, inputs, klPlan);
      inputs.AddRange(CableLayout.BuildInputs(db, tr, s, klPlan));
    }
    return inputs;
  }

  /// <summary>
  /// Attaches an overhead route fed by a cable at one of its poles. It returns false when no plan
  /// exists, when the route already has a source, when the pole is not on the route, or when the
  /// connection is rejected with a note.
  /// </summary>
  static bool AddFrom(Database db, Transaction tr, ProjectSettings s,
    CalcInput input, KlLineRecord kl, PoleRecord pole, string parent,
    Dictionary<ObjectId, List<ObjectId>> heads, HashSet<ObjectId> seen, List<VruRecord> vrus) {
    if (_klPlan == null) return false;
    var routeLine = (Polyline)tr.GetObject(pole.RouteId, OpenMode.ForRead);
    var route = Drawing.ReadRoute(tr, pole.RouteId, s);
    // A route with its own source is already fed from a substation line, so the cable does not
    // become a second feed.
    if (route == null || !route.SourceId.IsNull) return false;
    var poles = Drawing.LinePoles(db, tr, routeLine, s);
    if (poles.Count == 0) return false;
    var at = poles.FindIndex(x => x.Item1.Id == pole.Id);
    if (at < 0) return false;
    // A cable landing on a non-first pole of a route that has a start pole is refused and noted.
    if (at > 0 && !route.StartPoleId.IsNull) {
      input.Notes.Add(kl.Name + StringTable.cBe() + pole.Number + StringTable.cBF());
      return false;
    }
    var owner = Owner(route, poles);
    // The cable's circuit is used only when the route has several circuits and one carries that
    // number; otherwise circuit 1 is used.
    var lineCircuit = route.Circuits.Count > 1 && route.Circuits.Any(c => c.Number == kl.VliCircuit) ? kl.VliCircuit : 1;
    // A circuit other than the first can be fed only at the first pole.
    if (lineCircuit > 1 && at > 0) { input.Notes.Add(kl.Name + StringTable.cBf()); return false; }
    var node = NodeOf(pole, parent, CableLayout.CableLengthM(_klPlan, kl, s), kl.Section, lineCircuit, owner,
      route.LightingCircuit == lineCircuit, route, orderIndex: 0);
    node.Wire = CableLayout.WireFor(_klPlan, kl, s, out var noWire);
    // When no wire is found, section 0 and the normalized reason mark the node; any reason text is
    // also noted.
    if (node.Wire == null) { node.Section = 0; node.NoWireWhy = CableLayout.NormalizeKey(noWire, kl.Name); }
    if (noWire.Length > 0) input.Notes.Add(noWire);
    node.WireText = kl.CableText(CableLayout.Reference);
    node.Tag = StringTable.CLU() + CableLayout.HandleOf(kl.Id); node.Locked = true; node.Joint = JointKind.Tap;
    // Three phases when the cable's core count is three-phase, else one.
    node.Phases = Ixdavel.Core.Kl.Ampacity1kV.ThreePhase(kl.Cores) ? 3 : 1;
    input.Notes.Add($"{kl.Name}{StringTable.qa()}{node.WireText}{StringTable.Sj()}{pole.Number}{StringTable.cBG()}{App.Num(node.LengthM, StringTable.qB())}{StringTable.cBg()}" +
      (at > 0 ? StringTable.cBH() : StringTable.GetString203()));
    input.Nodes.Add(node);
    // Other circuits continue through the separate-circuit walk with take 1, so the cable's pole
    // gets no second node. Circuit 1 at the first pole walks from the head; at a middle pole it
    // walks both ways.
    if (lineCircuit > 1) AddFrom(db, tr, s, route.Line(lineCircuit), node.Id, input, heads, vrus, take: 1);
    else if (at == 0) AddFrom(db, tr, s, pole.RouteId, node.Id, input, heads, seen, vrus);
    else AddFrom(db, tr, s, pole.RouteId, at, input, heads, seen, vrus);
    return true;
  }

  // Линия, к средней опоре которой подключён кабель: пролёты в обе стороны от этой опоры.
  static void AddFrom(Database db, Transaction tr, ProjectSettings s,
    ObjectId routeId, int at, CalcInput input, Dictionary<ObjectId, List<ObjectId>> heads,
    HashSet<ObjectId> seen, List<VruRecord> vrus) {
    // Visiting a route once per input stops cycles and repeat nodes.
    if (!seen.Add(routeId)) return;
    var line = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
    var route = Drawing.ReadRoute(tr, routeId, s);
    var poles = Drawing.LinePoles(db, tr, line, s);
    var spans = Drawing.Spans(db, tr, routeId, s);
    var owner = Owner(route, poles);
    bool multi = route.Circuits.Count > 1;
    bool lamps = route.LightingCircuit <= 1;
    // Maps each pole id to its position along the line.
    var index = poles.Select((x, i) => (x.Item1.Id, i)).ToDictionary(x => x.Id, x => x.i);
    var feed = poles[at].Item1;
    // Collects the poles reachable from the feed pole without crossing a cut.
    var reached = new HashSet<ObjectId> { feed.Id };
    // A node is created for the span end farther from the feed, and its parent is the nearer
    // pole's handle. The span touching the feed pole is a tap; other spans get joint limits from
    // the nearer pole's support.
    void AddSpan(SpanRecord sp, bool forward) {
      var pole = forward ? sp.From : sp.To;
      var up = forward ? sp.To : sp.From;
      var node = NodeOf(up, pole.Id.Handle.ToString(), sp.LengthM, sp.Section, 1, owner,
        lamps, route, index[up.Id]);
      node.CheckSpan = true;
      node.Locked = route.SectionLocked;
      // On multi-circuit lines every span node is locked and excluded from span checks.
      if (multi) { node.Locked = true; node.CheckSpan = false; }
      if (pole.Id == feed.Id) node.Joint = JointKind.Tap;
      else (node.JointMaxSteps, node.JointNeedsAnchor) = JointOf(pole);
      input.Nodes.Add(node);
    }
    // Walks toward the line start, nearest span first. With the feed at index 3, spans 2→3, 1→2
    // and 0→1 are processed in that order, stopping with a note at the first cut span.
    foreach (var sp in spans.Where(z => index[z.To.Id] <= at).OrderByDescending(z => index[z.To.Id])) {
      if (sp.Status == StringTable.aJm()) {
        input.Notes.Add(StringTable.bYJ() + sp.To.Number + StringTable.cBh());
        break;
      }
      AddSpan(sp, forward: false);
      reached.Add(sp.From.Id);
    }
    // Walks toward the line end in ascending order of the From pole, also stopping at the first
    // cut.
    foreach (var sp in spans.Where(z => index[z.From.Id] >= at).OrderBy(z => index[z.From.Id])) {
      if (sp.Status == StringTable.aJm()) {
        input.Notes.Add(StringTable.bYJ() + sp.From.Number + StringTable.cBI());
        break;
      }
      AddSpan(sp, forward: true);
      reached.Add(sp.To.Id);
    }
    // Only reached poles get their attachments, always on circuit 1.
    foreach (var (p, _) in poles)
      if (reached.Contains(p.Id)) AddFrom(db, tr, s, route, p, index[p.Id], 1, owner, input, heads, seen, vrus);
  }

  // Линия от своей головной опоры (или от источника) до разрыва.
  static void AddFrom(Database db, Transaction tr, ProjectSettings s,
    ObjectId routeId, string parent, CalcInput input, Dictionary<ObjectId, List<ObjectId>> heads,
    HashSet<ObjectId> seen, List<VruRecord> vrus) {
    // Same per-input guard against revisiting a route.
    if (!seen.Add(routeId)) return;
    var line = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
    var route = Drawing.ReadRoute(tr, routeId, s);
    var poles = Drawing.LinePoles(db, tr, line, s);
    var spans = Drawing.Spans(db, tr, routeId, s);
    // A route with a source gets a head node for its first pole; without one, the first span hangs
    // from the given parent.
    bool fed = !route.SourceId.IsNull;
    var owner = Owner(route, poles);
    bool multi = route.Circuits.Count > 1;
    bool lamps = route.LightingCircuit <= 1;
    var index = poles.Select((x, i) => (x.Item1.Id, i)).ToDictionary(x => x.Id, x => x.i);
    // A cut line contributes nothing but a note; a cut first span is handled below as any cut.
    if (route.Status == StringTable.aJm()) {
      input.Notes.Add((route.LineName.Length > 0 ? StringTable.Rr() + route.LineName : StringTable.Sz()) + StringTable.cBi());
      return;
    }
    // Only spans before the first cut are kept. With spans 0 to 4 and the cut at span 2 (pole
    // 2→3), spans 0 and 1 remain, along with poles 0 to 2.
    int cut = spans.FindIndex(z => z.Status == StringTable.aJm());
    if (cut >= 0) {
      input.Notes.Add(StringTable.bYJ() + spans[cut].From.Number +
        (route.LineName.Length > 0 ? StringTable.qq() + route.LineName : StringTable.GetString30()) + StringTable.cBI());
      int stopAt = index[spans[cut].From.Id];
      spans = spans.Take(cut).ToList();
      poles = poles.Where(x => index[x.Item1.Id] <= stopAt).ToList();
    }
    // The head node's length is the first pole's value from LinePoles.
    if (fed && poles.Count > 0) {
      var (first, firstAt) = poles[0];
      var head = NodeOf(first, parent, firstAt, route.Section, 1, owner, lamps, route, 0);
      head.Locked = route.SectionLocked | multi;
      input.Nodes.Add(head);
    }
    for (int i = 0; i < spans.Count; i++) {
      var sp = spans[i];
      // The first span of an unfed branch starting at its start pole hangs from the parent (the
      // branching pole); every other span hangs from its From pole's handle.
      var node = NodeOf(sp.To, fed || sp.From.Id != route.StartPoleId ? PoleHandle(sp.From) : parent,
        sp.LengthM, sp.Section, 1, owner, lamps, route, index[sp.To.Id]);
      // Service branch spans skip span checks, keep their wire text, and take 1 phase for 2 cores,
      // otherwise 3.
      node.CheckSpan = !route.ServiceBranch;
      node.Locked = route.SectionLocked;
      if (multi) { node.Locked = true; node.CheckSpan = false; }
      if (route.ServiceBranch) {
        node.ServiceBranch = true;
        node.Phases = route.Cores == 2 ? 1 : 3;
        node.WireText = sp.WireText;
      }
      // The first span of a fed route is a tap. The first span of a branch leaving a pole that is
      // not a route end is a branch joint. All others get support limits.
      if (i == 0 && fed) node.Joint = JointKind.Tap;
      else if (i == 0 && !route.StartPoleId.IsNull && !Drawing.IsRouteEnd(tr, sp.From, s)) node.Joint = JointKind.Branch;
      else (node.JointMaxSteps, node.JointNeedsAnchor) = JointOf(sp.From);
      input.Nodes.Add(node);
    }
    // The start pole belongs to the parent line and is handled there, so it is skipped here.
    foreach (var (p, _) in poles)
      if (p.Id != route.StartPoleId) AddFrom(db, tr, s, route, p, index[p.Id], 1, owner, input, heads, seen, vrus);
  }

  // Всё, что подключено к опоре: ВРУ, кабельные линии к другим ВЛ и ответвления.
  static void AddFrom(Database db, Transaction tr, ProjectSettings s, RouteInfo route,
    PoleRecord pole, int poleIndex, int circuit, Func<PoleRecord, int, int> owner, CalcInput input,
    Dictionary<ObjectId, List<ObjectId>> heads, HashSet<ObjectId> seen, List<VruRecord> vrus) {
    // This equals the pole node's id from NodeOf, so attached nodes become children of the pole.
    string node = pole.Id.Handle.ToString();
    // Only distribution boards whose recorded circuit maps through owner to the current circuit
    // are attached.
    foreach (var vru in vrus.Where(v => v.PoleId == pole.Id && owner(pole, v.Circuit) == circuit)) {
      var vNode = DistributionBoard.ToNode(db, tr, vru, node, s);
      vNode.IsService = true;
      input.Nodes.Add(vNode);
      // Attach records the split item only while BuildSplit runs for this route.
      Attach(route, new SplitItem {
        Key = SplitKeys.Vru(vru.Id), Kind = SplitKind.Building, PoleId = node,
        PoleNumber = pole.Number, PoleIndex = poleIndex, Circuit = circuit,
        Recorded = vru.Circuit, Title = (vru.Cable ? StringTable.cBj() : StringTable.cBJ()) + vNode.Name
      }, vNode.Id);
    }
    if (_klPlan != null)
      foreach (var kl in _klPlan.Lines) {
        // Finds the cable's opposite end when either end is this pole.
        var far = kl.StartId == pole.Id ? kl.EndId : kl.EndId == pole.Id ? kl.StartId : ObjectId.Null;
        if (far.IsNull || seen.Contains(kl.Id)) continue;
        var sub = CableLayout.PoleEnd(tr, far); if (sub == null || sub.RouteId == route.Id) continue;
        // Follows the cable only to a pole on another, unseen route, and only on circuit 1. Adding
        // the cable id to seen prevents following it twice.
        if (!sub.RouteId.IsNull && !seen.Contains(sub.RouteId) && owner(pole, 1) == circuit) {
          seen.Add(kl.Id); AddFrom(db, tr, s, input, kl, sub, node, heads, seen, vrus); }
      }
    // Poles with no outgoing branches stop here.
    if (!heads.TryGetValue(pole.Id, out var outs)) return;
    foreach (var outId in outs) {
      if (seen.Contains(outId)) continue;
      var sub = Drawing.ReadRoute(tr, outId, s);
      // Branches that are already seen, unreadable, or starting on another circuit are skipped.
      if (sub == null || owner(pole, sub.FromCircuit) != circuit) continue;
      // The node count before the recursion marks where the branch's nodes begin. Its direct
      // children of this pole become the split item's roots.
      int mark = input.Nodes.Count;
      AddFrom(db, tr, s, outId, node, input, heads, seen, vrus);
      var baseIds = input.Nodes.Skip(mark).Where(n => n.ParentId == node).Select(n => n.Id).ToArray();
      Attach(route, new SplitItem {
        Key = SplitKeys.Branch(outId), Kind = SplitKind.Unmanaged, PoleId = node,
        PoleNumber = pole.Number, PoleIndex = poleIndex, Circuit = circuit,
        Recorded = sub.FromCircuit,
        Title = sub.ServiceBranch ? StringTable.CJJ() : Drawing.IsRouteEnd(tr, pole, s) ? StringTable.cBk() : StringTable.cBK() + App.Num(sub.LengthM, StringTable.GetString342()) + StringTable.SU()
      }, baseIds);
    }
  }

  /// <summary>
  /// Nothing is recorded outside BuildSplit, for other routes, or for a non-consumer item with no
  /// roots, such as a branch that produced no nodes.
  /// </summary>
  static void Attach(RouteInfo route, SplitItem item, params string[] roots) {
    if (_split == null || route.Id != _splitRoute || item.Kind != SplitKind.Consumer && roots.Length == 0) return;
    item.Roots.AddRange(roots);
    _split.Add(item);
  }

  /// <summary>
  /// Non-null only inside BuildSplit; the finally block there resets both fields.
  /// </summary>
  static List<SplitItem>? _split;
  static ObjectId _splitRoute;
  /// <summary>
  /// Runs a full BuildInputs while collecting split items for one route, and adds a lighting item
  /// if the route is lit and none was collected. It returns the first input per circuit whose
  /// LineKey matches; circuits without one are omitted.
  /// </summary>
  public static Dictionary<int, CalcInput> BuildSplit(Database db, Transaction tr,
      ProjectSettings s, ObjectId routeId, out List<SplitItem> items) {
    _splitRoute = routeId; _split = items = new();
    try {
      var inputs = BuildInputs(db, tr, s);
      var route = Drawing.ReadRoute(tr, routeId, s);
      if (route.Lighting && items.All(i => i.Kind != SplitKind.Lighting))
        items.Add(new SplitItem { Key = StringTable.cBL(), Kind = SplitKind.Lighting,
          Circuit = route.LightingCircuit, PoleIndex = -1, Title = StringTable.cBl() });
      return route.Circuits.Where(c => inputs.Any(i => i.LineKey == route.LineKey(c.Number)))
        .ToDictionary(c => c.Number, c => inputs.First(i => i.LineKey == route.LineKey(c.Number)));
    } finally { _split = null; _splitRoute = ObjectId.Null; }
  }

  // Отдельная цепь многоцепной линии: её опоры по порядку, с первых take опор — без новых узлов.
  static void AddFrom(Database db, Transaction tr, ProjectSettings s, RouteLine line,
    string parent, CalcInput input, Dictionary<ObjectId, List<ObjectId>> heads, List<VruRecord> vrus,
    int take = 0) {
    // Builds one circuit of a multi-circuit line as a chain of locked nodes.
    var dwg = (Polyline)tr.GetObject(line.RouteId, OpenMode.ForRead);
    var poles = Drawing.LinePoles(db, tr, dwg, s);
    var owner = Owner(line.Route, poles);
    bool lamps = line.Route.LightingCircuit == line.Number;
    // Seeding seen with the line's own route keeps the attachment walk from re-entering it.
    var seen = new HashSet<ObjectId> { line.RouteId };
    string last = parent;
    // Node lengths are differences of LinePoles values. With take 1 and values 0, 40 and 85, the
    // nodes for poles 1 and 2 get lengths 40 and 45.
    double fedAt = take > 0 && poles.Count >= take ? poles[take - 1].Item2 : 0;
    var spanLegs = new List<(PoleRecord pole, int idx)>();
    // The To pole of each cut span stops the chain. A cut status on the whole route adds the first
    // pole, so no nodes are built.
    var cuts = new HashSet<ObjectId>(Drawing.Spans(db, tr, line.RouteId, s).Where(z => z.Status == StringTable.aJm()).Select(z => z.To.Id));
    if (line.Route.Status == StringTable.aJm() && poles.Count > 0) cuts.Add(poles[0].Item1.Id);
    // The first take poles contribute attachments but no nodes.
    for (int i = 0; i < take && i < poles.Count; i++) spanLegs.Add((poles[i].Item1, i));
    for (int i = take; i < poles.Count; i++) {
      var (pole, fed) = poles[i];
      if (cuts.Contains(pole.Id)) {
        input.Notes.Add($"{StringTable.Rr()}{line.LineName}{StringTable.cBM()}{pole.Number}{StringTable.cBm()}");
        break;
      }
      // Each node hangs from the previous one, starting at parent.
      var node = NodeOf(pole, last, fed - fedAt, line.Section, line.Number, owner, lamps, line.Route, i);
      node.Locked = true;
      input.Nodes.Add(node);
      spanLegs.Add((pole, i));
      last = node.Id;
      fedAt = fed;
      // The chain ends at the circuit's end pole when one is set.
      if (line.Circuit.ToPole.Length > 0 && node.Id == line.Circuit.ToPole) break;
    }
    foreach (var (pole, idx) in spanLegs)
      AddFrom(db, tr, s, line.Route, pole, idx, line.Number, owner, input, heads, seen, vrus);
  }

  // Ограничения смены сечения на опоре: число шагов и нужен ли анкер.
  static (int Steps, bool NeedsAnchor) JointOf(PoleRecord pole) {
    // MarkBefore takes precedence over Mark. An unknown support allows no step and needs no
    // anchor.
    if (!App.Reference.Supports.TryGetValue(pole.MarkBefore ?? pole.Mark, out var support)) return (0, false);
    // A support without its own section-change data is replaced by the support NetworkRules picks
    // for it.
    var change = support.SectionChange != null ? support : NetworkRules.SectionChangeSupport(support, App.Reference);
    if (change?.SectionChange == null) return (0, false);
    // Steps are 0 when the first keyword appears, unlimited when the second does, and 1 otherwise.
    // An anchor is needed when the chosen support differs from the pole's own.
    return (change.SectionChange.IndexOf(StringTable.CuB(), StringComparison.OrdinalIgnoreCase) >= 0 ? 0
        : change.SectionChange.IndexOf(StringTable.cBN(), StringComparison.OrdinalIgnoreCase) >= 0 ? int.MaxValue : 1,
      change.Mark != support.Mark);
  }

  public static Ixdavel.Core.Calc.OptimizeOptions OptimizeOptions(ProjectSettings s) {
    var r = Reference;
    // The minimum section depends on the ice class. In a settlement the larger of that and the
    // settlement minimum applies, so an ice minimum of 50 and a settlement minimum of 70 give 70.
    int iceMin = s.Ice == StringTable.wN() ? r.MinSectionIceI : r.MinSectionIceII;
    int minSection = s.InSettlement ? Math.Max(iceMin, r.MinSectionSettlement) : iceMin;
    return new Ixdavel.Core.Calc.OptimizeOptions {
      Row = NetworkRules.SectionRow(App.Reference), MinSection = minSection,
      MinSectionSource = Norms385.L(s.InSettlement ? StringTable.cBO() : StringTable.cBn()),
      LossLimitPercent = s.LossLimitPercent ?? r.VoltageLossLimitPercent,
      MaxSections = r.MaxSectionsPerSubstation,
      MaxSectionsSource = StringTable.cBo(),
      KeepSpans = s.KeepSpans,
      MaxSpanM = section => Drawing.MaxSpanForSection(section, s)?.SpanM,
      WireExists = (a, b) => App.Reference.HasSipMark(a, b, 0, 0)
    };
  }

  // Запись сечений выбранного варианта оптимизации в чертёж по всем линиям ТП.
  public static (int Applied, List<string> Warnings) ApplySections(
      Database db, Transaction tr, ProjectSettings s, ObjectId tpId, OptimizedVariant variant) {
    // Maps node id to section from circuit-1 lines only; a later line overwrites an earlier one
    // for the same node.
    var map = new Dictionary<string, int>();
    foreach (var l in variant.Lines.Where(x => Ixdavel.Core.Placement.RouteCircuits.ParseLineKey(x.Input.LineKey).Item2 <= 1))
      foreach (var kv in l.Sections) map[kv.Key] = kv.Value;
    Topology.Ordered(db, tr, out var heads);
    var todo = new List<(ObjectId Line, List<int> Target, int? Only)>();
    var seen = new HashSet<ObjectId>();
    // Depth-first over routes fed from the substation, visiting each route once and gathering each
    // line's target section per span.
    void Collect(ObjectId routeId) {
      if (!seen.Add(routeId)) return;
      var line = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
      var spans = Drawing.Spans(db, tr, routeId, s);
      var poles = Drawing.LinePoles(db, tr, line, s);
      var route = Drawing.ReadRoute(tr, routeId, s);
      // A fed route with poles but no spans stores only the first pole's section as a whole-route
      // value.
      int? resume = !route.SourceId.IsNull && spans.Count == 0 && poles.Count > 0
        && map.TryGetValue(poles[0].Item1.Id.Handle.ToString(), out int rs) ? rs : null;
      // For an unfed route without a start pole, this is the index of the pole where a cable feed
      // with a readable feeder lands; otherwise it stays -1.
      int at = -1;
      if (route.SourceId.IsNull) {
        if (route.StartPoleId.IsNull) {
          var feed = CableLayout.CableFeeds(db, tr, routeId).FirstOrDefault(f => FeedChecks.Read(tr, f.Item3) != null);
          if (feed.Item1 != null) at = poles.FindIndex(x => x.Item1.Id == feed.Item2.Id);
        }
      }
      var index = new Dictionary<ObjectId, int>();
      for (int i = 0; i < poles.Count; i++) index[poles[i].Item1.Id] = i;
      // Spans at or before the cable's pole are keyed by their From pole, matching the node that
      // AddFrom creates walking backward. With the pole at 3, span 1→2 maps by pole 1.
      string key(SpanRecord z) => (at > 0 && index.TryGetValue(z.To.Id, out int u) && u <= at ? z.From : z.To).Id.Handle.ToString();
      // Spans the variant does not mention keep their current section.
      int siting(SpanRecord z) => map.TryGetValue(key(z), out int g) ? g : z.Section;
      todo.Add((routeId, spans.Select(siting).ToList(), resume));
      foreach (var (pole, _) in poles) if (pole.Id != route.StartPoleId && heads.TryGetValue(pole.Id, out var outs))
        foreach (var outId in outs) Collect(outId);
    }
    foreach (var child in FeedChecks.FedRoutes(db, tr, tpId, s)) Collect(child.Id);
    int applied = 0; var warnings = new List<string>();
    foreach (var (lineId, target, only) in todo) {
      // Single-value routes write the route data field and widths, then skip span assignment.
      if (only != null) {
        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(lineId, OpenMode.ForWrite),
          d => d[StringTable.Text849()] = only.Value.ToString(CultureInfo.InvariantCulture));
        Drawing.ApplyWidths(db, tr, lineId, s); continue; }
      for (int i = 0; i < target.Count; i++) {
        // Runs of equal targets are assigned together. Targets [50, 50, 70] give spans 0 to 1 at
        // 50, then span 2 at 70. Spans are re-read each time because an assignment may change
        // them, and only runs with a mismatch are written.
        int j = i; while (j + 1 < target.Count && target[j + 1] == target[i]) j++;
        var now = Drawing.Spans(db, tr, lineId, s);
        if (Enumerable.Range(i, j - i + 1).Any(k => now[k].Section != target[i])) {
          var plan = Network.AssignSection(db, tr, lineId, i, j, target[i], s, apply: true);
          applied += plan.MarkChanges.Count;
        }
        i = j;
      }
      // A non-applying pass over span 0 only gathers warnings, with duplicates dropped.
      if (target.Count > 0) foreach (var w in Network.AssignSection(db, tr, lineId, 0, 0, target[0], s,
          apply: false).Warnings)
          if (!warnings.Contains(w)) warnings.Add(w);
    }
    bool vruChanged = false;
    foreach (var ch in variant.ServiceChanges)
      foreach (var h in ch.NodeIds) {
        // Node ids are hex handles. Unparsable, unknown, erased or other-class objects are
        // skipped.
        if (!long.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hv)
          || !db.TryGetObjectId(new Handle(hv), out var id) || id.IsNull || id.IsErased
          || id.ObjectClass.DxfName != StringTable.fn()) continue;
        if (DistributionBoard.Read(tr, id) is not { } v) continue;
        v.Phases = ch.Phases; v.Section = ch.Section;
        foreach (var c in v.Consumers) c.Phases = ch.Phases;
        // If automatic phase selection would differ from the variant's value, the board is flagged
        // as manually phased.
        if (DistributionBoard.AutoPhases(v, s, out _) is { } auto && auto.Item1 != ch.Phases) v.PhasesManual = true;
        DistributionBoard.Write(db, tr, v, s); vruChanged = true;
        warnings.Add($"{ch.Title}{StringTable.mV()}{ch.From}{StringTable.cBP()}{ch.To}{StringTable.cBp()}");
      }
    // Lines are synced once after all boards are written.
    if (vruChanged) DistributionBoard.SyncLines(db, tr, s);
    return (applied, warnings);
  }
  static Func<PoleRecord, int, int> Owner(RouteInfo route, List<(PoleRecord, double)> poles) {
    // A single-circuit route puts every consumer on circuit 1.
    if (route.Circuits.Count <= 1) return (_, _) => 1;
    var order = poles.Select(x => x.Item1.Id.Handle.ToString()).ToList();
    return (p, c) => RouteCircuits.CircuitAt(c, route.Circuits, order, p.Id.Handle.ToString());
  }

  static CalcNode NodeOf(PoleRecord p, string parent, double lengthM, int sectionLine, int circuit,
      System.Func<PoleRecord, int, int> owner, bool takesLamps, RouteInfo route, int orderIndex) {
    // The node id is the pole handle, which is how children and split items refer back to it.
    var node = new CalcNode {
      Id = p.Id.Handle.ToString(), Name = StringTable.CGm() + p.Number,
      ParentId = parent, LengthM = lengthM, Section = sectionLine
    };
    for (int i = 0; i < p.Consumers.Count; i++) {
      var c = p.Consumers[i];
      // Consumers of other circuits are left for that circuit's walk.
      if (owner(p, c.Circuit) != circuit) continue;
      c.Origin = StringTable.bhb() + p.Number + (c.Name.Trim().Length > 0 ? StringTable.GetString223() + c.Name.Trim() : StringTable.GetString30());
      // A nonresidential consumer whose cleaned address differs gets a renamed clone, so the
      // pole's own consumer keeps its name.
      if (c.Kind == ConsumerKind.Nonresidential && DistributionBoard.CleanAddress(c.Name) is var addr && addr != c.Name.Trim()) {
        var copy = c.Clone(); copy.Name = addr;
        copy.Origin = StringTable.bhb() + p.Number + StringTable.GetString223() + addr; node.Consumers.Add(copy);
      }
      else node.Consumers.Add(c);
      if (_split != null && route.Id == _splitRoute) {
        // The key uses i across all the pole's consumers, including skipped ones, so the index
        // stays stable between circuits.
        var item = new SplitItem {
          Key = SplitKeys.Consumer(p.Id, i), Kind = SplitKind.Consumer,
          PoleId = node.Id, PoleNumber = p.Number, PoleIndex = orderIndex, Circuit = circuit,
          Recorded = c.Circuit, Title = ConsumerText.Line(c) };
        item.Consumers.Add((node.Id, c));
        _split.Add(item);
      }
    }
    if (takesLamps && p.Lamp && _lamp != null) {
      // Each lamp pole gets its own clone. OwnWire is set for lit routes that are not service
      // branches.
      var lamp = _lamp.Clone();
      lamp.OwnWire = route.Lighting && !route.ServiceBranch;
      node.Consumers.Add(lamp);
      if (_split != null && route.Id == _splitRoute) {
        // A single lighting item gathers the lamps of all poles on the route.
        var lit = _split.FirstOrDefault(i => i.Kind == SplitKind.Lighting);
        if (lit == null) _split.Add(lit = new SplitItem { Key = StringTable.cBL(), Kind = SplitKind.Lighting,
          Circuit = circuit, PoleIndex = -1, Title = StringTable.cBQ() });
        lit.Consumers.Add((node.Id, lamp));
      }
    }
    return node;
  }

  /// <summary>
  /// Keyed by segment end node. A later input overwrites the earlier entry here, while LastAll
  /// keeps every entry.
  /// </summary>
  public static Dictionary<string, (SegmentResult Segment, string LineName)> Last { get; } = new();
  public static Dictionary<string, List<(SegmentResult Segment, string LineName)>> LastAll { get; } = new();
  public static List<SubstationResult> Substations { get; } = new();

  public static Dictionary<string, SubstationResult> Whole { get; } = new();
  public static Dictionary<string, string> WholeProblems { get; } = new();

  public static List<CalcResult> CalculateAll(Database db, Transaction tr, ProjectSettings s) {
    var calc = new NetworkCalculator(Reference);
    var results = new List<CalcResult>();
    Last.Clear(); LastAll.Clear(); Substations.Clear();
    Whole.Clear(); WholeProblems.Clear();
    // Recomputed on every run from the presence of the marker record.
    P263Pending = !HasP263(db, tr);
    var inputs = BuildInputs(db, tr, s);
    foreach (var input in inputs) {
      var result = calc.Calculate(input);
      CableLayout.AddProtectionChecks(tr, db, input, result, null);
      results.Add(result);
      // Post-emergency inputs are calculated but are not added to Last, LastAll or the substation
      // totals.
      if (!input.PostEmergency)
        foreach (var seg in result.Segments) {
          Last[seg.ToId] = (seg, result.LineName);
          if (!LastAll.TryGetValue(seg.ToId, out var all)) LastAll[seg.ToId] = all = new();
          all.Add((seg, result.LineName));
        }
    }
    var txs = FeedChecks.All(db, tr).ToDictionary(t => t.Id.Handle.ToString());
    // Inputs are grouped by substation handle, and the name comes from each group's root node.
    foreach (var g in inputs.Where(i => !i.PostEmergency).GroupBy(i => i.SourceId)) {
      var owner = g.First().Nodes[0].Name;
      // Unknown sources and single-transformer substations give one result. Existing load is added
      // only when the substation record exists.
      if (!txs.TryGetValue(g.Key, out var tp) || tp.Transformer2 == null) {
        var sub = calc.Substation(owner, g.First().Transformer, g.ToList());
        if (tp != null) calc.AddExisting(sub, tp.Existing1, tp.ExistingK, s.LoadMethod);
        Substations.Add(sub);
      }
      else CalcWhole(calc, tp, owner, g.Key, g.ToList(), s);
    }
    // Substations with existing load but no calculated lines still get a result.
    foreach (var (hid, tp) in txs.Where(k => Substations.All(x => x.Id != k.Key) && (k.Value.Existing1.Any || k.Value.Existing2.Any))) {
      if (tp.Transformer2 != null) { CalcWhole(calc, tp, tp.Name, hid, new(), s); continue; }
      var sb = calc.Substation(tp.Name, tp.Transformer, new List<CalcInput>());
      sb.Id = hid; sb.GrowthPercent = s.GrowthPercent;
      calc.AddExisting(sb, tp.Existing1, tp.ExistingK, s.LoadMethod);
      Substations.Add(sb);
    }
    // Every line check and substation check is adjusted after all results exist.
    foreach (var chk in results.SelectMany(r => r.Checks).Concat(Substations.Select(x => x.Check)))
      Ixdavel.Core.Reference.Norms385.Adjust(chk);
    LastTime = DateTime.Now;
    return results;
  }

  // Расчёт ТП с двумя трансформаторами: общий итог и отдельный отчёт по каждой секции шин.
  static void CalcWhole(NetworkCalculator calc, TpRecord tp, string name, string id,
      List<CalcInput> inputs, ProjectSettings s) {
    // The whole-substation result has no transformer, so bus-section results carry the ratings.
    var data = calc.Substation(name, null, inputs);
    double kva = 0, kvar = 0;
    // Simple existing loads are scaled by growth when it is positive, with kvar = kW·tanφ. For
    // example, 100 kW at cosφ 0.8 gives 75 kvar.
    foreach (var sup in new[] { tp.Existing1, tp.Existing2 }.Where(e => e.IsSet && !e.UsesComposition)) {
      double kw = sup.Kw * (sup.GrowthK > 0 ? sup.GrowthK : 1);
      kva += kw; kvar += kw * Math.Sqrt(1 - sup.CosPhi * sup.CosPhi) / sup.CosPhi;
    }
    var composed = new ExistingLoad();
    foreach (var sup in new[] { tp.Existing1, tp.Existing2 }.Where(e => e.UsesComposition)) {
      composed.Composition.AddRange(sup.Composition);
    }
    // With a composition present, it goes through AddExisting, and the simple loads are added
    // straight onto the bus and existing totals.
    if (composed.UsesComposition) {
      calc.AddExisting(data, composed, tp.ExistingK, s.LoadMethod);
      if (kva > 0) {
        data.BusKw += kva; data.BusKvar += kvar;
        data.ExistingKw += kva; data.ExistingKvar += kvar;
      }
    }
    else if (kva > 0)
      calc.AddExisting(data, new ExistingLoad { Kw = kva, CosPhi = kva / Math.Sqrt(kva * kva + kvar * kvar) },
        tp.ExistingK, s.LoadMethod);
    bool hasAny = composed.UsesComposition || kva > 0;
    // A whole result is stored only when it has no problems; otherwise its joined problem texts
    // are stored instead.
    if (data.Total.Problems.Count == 0) Whole[id] = data;
    else WholeProblems[id] = string.Join(StringTable.Fc(), data.Total.Problems);
    for (int bus = 1; bus <= 2; bus++) {
      var trans = tp.TransformerOf(bus);
      // Each bus gets its own result from its bus-section inputs and its own existing load, and
      // gets the substation id if the calculator set none.
      var d = calc.Substation(name + StringTable.cBq() + bus + StringTable.Text710() + bus + StringTable.cBR(), trans, inputs.Where(i => i.BusSection == bus).ToList());
      if (d.Id.Length == 0) d.Id = id;
      d.BusSection = bus;
      d.Check.Name = d.Check.Name.Replace(StringTable.cBr(), StringTable.cBS() + bus + StringTable.cBs());
      calc.AddExisting(d, tp.ExistingOf(bus), tp.ExistingK, s.LoadMethod);
      // Appends the whole load's share of this transformer's rating, BusKva / SnKva × 100, so 400
      // kVA on 630 kVA gives about 63.5.
      if (data.Total.Problems.Count == 0 && data.BusKva > 0 && trans != null && trans.SnKva > 0) {
        d.Check.Value += StringTable.cBT() + (bus == 1 ? StringTable.BKs() : StringTable.BKS()) + StringTable.cBt() +
          (hasAny ? StringTable.cBU() : StringTable.GetString30()) + StringTable.mW() +
          App.Num(data.BusKva, StringTable.qB()) + StringTable.BRr() +
          App.Num(data.BusKva / trans.SnKva * 100, StringTable.GetString342()) + StringTable.BRS() + bus;
      }
      Substations.Add(d);
    }
  }

  /// <summary>
  /// Gives the same id NodeOf assigns to a pole, used as the parent of span nodes.
  /// </summary>
  internal static string PoleHandle(PoleRecord pole) => pole.Id.Handle.ToString();

  public static class SplitKeys {
    public const string Light = "light";
    /// <summary>
    /// The key combines the pole handle with the consumer's index in that pole's list.
    /// </summary>
    public static string Consumer(ObjectId pole, int index) =>
      $"{StringTable.DWe()}{pole.Handle}{StringTable.vH()}{index.ToString(CultureInfo.InvariantCulture)}";
    public static string Vru(ObjectId vru) => StringTable.DWF() + vru.Handle.ToString();
    public static string Branch(ObjectId route) => StringTable.DWf() + route.Handle.ToString();
  }
}
}
