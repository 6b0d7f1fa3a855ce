/*
 * Builds a drawing's remark protocol and the table that prints it. Collect walks routes, spans,
 * poles, distribution boards, cable lines, block references and the extra handlers in Sources, and
 * feeds each finding through one local AddRemark that normalises the text, drops duplicates and
 * attaches the handles to show. BuildSummary adds a line on how many default house consumers were
 * counted and by which load table row. Accepted marks persist in an Xrecord in the named objects
 * dictionary: ReadMarks loads them onto the collected remarks, and WriteMarks merges changes back
 * by remark key. Table then lays plain remarks out as numbered rows and informational ones as
 * notes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>Протокол замечаний и таблица к нему.</summary>
public static class Protocol
{
    /// <summary>
    /// Key of the Xrecord in the named objects dictionary holding accepted marks, one tab-separated
    /// key, note and date string per entry.
    /// </summary>
    const string DictName = "IXDAVEL_PROTOCOL";

    /// <summary>Дополнительные обработчики замечаний.</summary>
    public static readonly List<Func<Database, Transaction, ProjectSettings, IEnumerable<string>>> Sources = new();

    /// <summary>
    /// Only house consumers flagged RowDefault count toward the summary, since those are the ones
    /// loaded by the project's default row.
    /// </summary>
    static bool IsDefaultRow(Consumer c) => c.Kind == ConsumerKind.House && c.RowDefault;

    /// <summary>
    /// A consumer with Count 0 or less still weighs 1, so three consumers with counts 0, 1 and 4
    /// add up to 6.
    /// </summary>
    static int ConsumerWeight(Consumer c) => Math.Max(1, c.Count);

    /// <summary>
    /// Строка о числе потребителей для протокола: по какой строке таблицы нагрузок
    /// они учтены; <paramref name="ok"/> — строка найдена.
    /// </summary>
    internal static string BuildSummary(Database db, Transaction tr, ProjectSettings s, out bool ok)
    {
        // ok stays false on every path except a found row, so an empty or fallback summary can be
        // sent as a plain remark.
        ok = false;
        var consumers = 0;
        // Default house consumers are counted from three places: boards, poles, and both existing
        // compositions of each feed check.
        foreach (var v in DistributionBoard.All(db, tr)) consumers += v.Consumers.Where(IsDefaultRow).Sum(ConsumerWeight);
        foreach (var p in Drawing.ReadPoles(db, tr)) consumers += p.Consumers.Where(IsDefaultRow).Sum(ConsumerWeight);
        foreach (var t in FeedChecks.All(db, tr))
            consumers += t.Existing1.Composition.Concat(t.Existing2.Composition).Where(IsDefaultRow).Sum(ConsumerWeight);
        // Nothing to report with no such consumers or no loaded tables; the caller treats the
        // empty string as no summary.
        if (consumers == 0 || App.Tables == null) return "";
        // The load method picks the source table and the wording: SpRows of the wN() table for
        // PJ(), StpRows otherwise.
        var own = s.LoadMethod == StringTable.PJ();
        IReadOnlyList<TableRow> rows = own ? App.Tables.SpRows(StringTable.wN()) : App.Tables.StpRows;
        var what = own ? StringTable.cey() : StringTable.ceY();
        var row = rows.FirstOrDefault(r => r.Key == s.DefaultHouseRow);
        if (row != null)
        {
            ok = true;
            return $"{StringTable.ceZ()}{row.Label}{StringTable.Text719()}{what}{StringTable.cez()}{consumers}{StringTable.GetString203()}";
        }
        // With no row matching DefaultHouseRow, the first row's label (or an empty one when the
        // table is empty) is named, and the count gets its plural form.
        var alt = rows.FirstOrDefault()?.Label ?? "";
        return $"{StringTable.cFA()}{alt}{StringTable.cFa()}{consumers}{StringTable.GetString53()}{Plural(consumers)}" +
               $"{StringTable.Text710()}{what}{StringTable.qw()}" + StringTable.cFB();
    }

    /// <summary>
    /// Picks between two word forms by the last digits: 1, 21 and 101 take cFb(), while 11, 111, 2
    /// and 5 take YC().
    /// </summary>
    static string Plural(int n) => n % 10 == 1 && n % 100 != 11 ? StringTable.cFb() : StringTable.YC();

    /// <summary>Список замечаний: пустой — чертёж в порядке.</summary>
    public static List<Remark> Collect(Database db, Transaction tr, ProjectSettings s, out int total)
    {
        // The order of the checks below matters, because AddRemark keeps only the first copy of a
        // text or same-key: a later duplicate never replaces an earlier remark, even when one is
        // informational and the other plain.
        var list = new List<Remark>();
        var poles = Drawing.ReadPoles(db, tr);
        // same holds RemarkText.SameKey values already used; rootOf caches the root route found
        // for each route id.
        var same = new HashSet<string>(StringComparer.Ordinal);
        var rootOf = new Dictionary<ObjectId, ObjectId>();
        // total ends up as the number of spans over all routes and is printed in the table's
        // summary note.
        total = 0;

        // Справочное (Remark.Info) печатается в таблице примечанием, а не строкой протокола.
        void AddRemark(string text, bool isInfo, params ObjectId[] places)
        {
            // Orientir texts always become informational, whatever the caller asked for.
            if (Norms385.Orientir(text)) isInfo = true;
            text = Norms385.L(text).Trim();
            // Texts that are empty after normalising, or identical to one already listed, are
            // dropped.
            if (text.Length == 0 || list.Any(r => r.Text == text)) return;
            var sameKey = RemarkText.SameKey(text);
            if (sameKey != null && !same.Add(sameKey)) return;
            var remark = new Remark
            {
                Text = text, Key = RemarkText.Key(text),
                Where = RemarkText.Where(text), Basis = RemarkText.BasisOrRule(text), Info = isInfo,
            };
            // Places are stored as handle values, skipping null ids, so they survive the
            // transaction.
            remark.Places.AddRange(places.Where(id => !id.IsNull).Select(id => id.Handle.Value));
            // Only when the caller gave no place is a pole number parsed from the text; every pole
            // with that number is attached, which can be several.
            if (places.Length == 0)
            {
                // Про опору в целом (а не про её элемент): ищем по номеру опоры в тексте и
                // показываем её план.
                string? pn = RemarkText.PoleNumber(text);
                if (pn != null) remark.Places.AddRange(poles.Where(p => p.Number == pn).Select(p => p.Id.Handle.Value));
            }
            list.Add(remark);
        }

        void AddPlainRemark(string text, params ObjectId[] places) => AddRemark(text, false, places);
        void AddInfoRemark(string text, params ObjectId[] places) => AddRemark(text, true, places);

        // A cable line counts here when it is not a pole layout line and its start object carries
        // a feed check record.
        bool IsUnstructuredTpLine(KlLineRecord line) =>
            !PoleLayout.IsLine(line) && FeedChecks.Read(tr, line.StartId) != null;

        ObjectId MainPole(VruRecord v) => DistributionBoard.MainPoleOf(tr, v.PoleId, s);

        // A route is orphaned when its status equals ajD() and it has none of its own poles on it.
        bool IsOrphanRoute(ObjectId id) =>
            Drawing.ReadRoute(tr, id, s)?.Status == StringTable.ajD()
            && Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), s).Count == 0;

        // Finds the top route of a branch chain by going from a route to its start pole and on to
        // that pole's route. For example, A starts on a pole of B, B on a pole of C, and C has no
        // start pole, so the root of A is C. The walk stops at a missing route, start pole or pole
        // route, or at a pole that lies on the current route. The 64-hop cap ends longer cycles.
        // Only the queried id is cached, not the routes passed on the way.
        ObjectId RootRoute(ObjectId id)
        {
            if (rootOf.TryGetValue(id, out var known)) return known;
            var current = id;
            for (var hops = 0; hops < 64; hops++)
            {
                var route = Drawing.ReadRoute(tr, current, s);
                if (route == null || route.StartPoleId.IsNull) break;
                var start = Drawing.ReadPole(tr, route.StartPoleId);
                if (start == null || start.RouteId.IsNull || start.RouteId == current) break;
                current = start.RouteId;
            }
            rootOf[id] = current;
            return current;
        }

        (ObjectId, string) PoleRootKey(PoleRecord p) => (RootRoute(p.RouteId), p.Number);

        // Paper and model space mismatches come first and so win any duplicate text.
        foreach (var (syncText, syncId) in AcadTools.PaperModelSync.BuildReport(AcadTools.PaperModelSync.CollectSyncItems(db, tr)))
            AddPlainRemark(syncText, syncId);

        var routes = Drawing.AllRoutes(db, tr);
        foreach (var rt in routes)
        {
            var spans = Drawing.Spans(db, tr, rt, s);
            // Each route adds its span count to total before any check on it.
            total += spans.Count;
            var info = Drawing.ReadRoute(tr, rt, s);
            var name = Drawing.LineTitle(db, tr, rt, s, out _);
            if (info.Status == StringTable.ajD())
            {
                var src = info.SourceId;
                // Without an explicit source, the start pole counts as the feed; the remark is
                // raised only when there is neither and the route is not a service branch or fed
                // overhead through a cable.
                if (src.IsNull) src = info.StartPoleId;
                if (src.IsNull && !info.ServiceBranch && !CableLayout.FedOverhead(db, tr, rt, s))
                    AddPlainRemark(name + StringTable.VA(), rt);
            }
            // Distinct reports each section once per route; DefaultIfEmpty lets a route without
            // spans still check its own section.
            if (!info.ServiceBranch)
                foreach (var sec in spans.Select(sp => sp.Section).Distinct().DefaultIfEmpty(info.Section)
                    .Where(section => Drawing.MinSectionNote(section, s).Length > 0))
                    AddPlainRemark(name + StringTable.mV() + Drawing.MinSectionNote(sec, s), rt);
            foreach (var note in Drawing.SmallTrunkNotes(info, spans, s))
                AddPlainRemark(name + StringTable.mV() + note, rt);
            // Spans with no span table match are grouped by wire text for single-section spans and
            // by the span wire set otherwise, giving one remark per group with its count.
            // Single-section spans of a small trunk are left out.
            foreach (var g in spans.Where(sp => sp.Max == null && (sp.Sections.Length > 1 || !Drawing.SmallTrunk(info, sp.Section, s)))
                         .GroupBy(sp => sp.Sections.Length <= 1 ? sp.WireText : sp.SpanWires))
                AddPlainRemark(g.First().Sections.Length <= 1
                    ? g.Key + StringTable.Va()
                    : $"{name}{StringTable.VB()}{g.Key}{StringTable.Vb()}{Drawing.SpanTablesText(info)}{StringTable.VC()}{s.Wind}" +
                      $"{StringTable.Vc()}{s.Ice}{StringTable.VD()}{g.Count()}{StringTable.Vd()}", rt);
            // Routes with three or more circuits get the reference note stored under key 3.
            if (info.Circuits.Count >= 3 && App.Reference.CircuitNotes.TryGetValue(3, out var c0))
                AddPlainRemark($"{name}{StringTable.VE()}{c0.Item1}{StringTable.Text710()}{c0.Item2}{StringTable.Oj()}", rt);
            foreach (var line in Commands.BuildRouteWarnings(info, s))
                AddPlainRemark(line, rt);
            // With more than one circuit, consumers, boards and branch routes on this route that
            // name a circuit number above the route's circuit count are reported.
            if (info.Circuits.Count > 1)
            {
                var onRoute = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(rt, OpenMode.ForRead), s);
                foreach (var (p, _) in onRoute.Where(x => x.Item1.Consumers.Any(c => c.Circuit > info.Circuits.Count)))
                    AddPlainRemark($"{StringTable.qr()}{p.Number}{StringTable.Ve()}{info.LineName}{StringTable.VF()}", p.Id);
                foreach (var board in DistributionBoard.All(db, tr).Where(v => v.Circuit > info.Circuits.Count && onRoute.Any(x => x.Item1.Id == v.PoleId)))
                    AddPlainRemark(DistributionBoard.Title(board) + StringTable.Vf() + info.LineName + StringTable.VF(), board.Id);
                // A branch counts as on this route when its head pole is one of this route's own
                // poles; its FromCircuit is then checked against the circuit count.
                foreach (var rt2 in routes)
                {
                    var head = Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(rt2, OpenMode.ForRead));
                    if (head.IsNull) continue;
                    if (onRoute.FirstOrDefault(x => x.Item1.Id == head).Item1 is not { } p2) continue;
                    var info2 = Drawing.ReadRoute(tr, rt2, s);
                    if (info2 != null && info2.FromCircuit > info.Circuits.Count)
                        AddPlainRemark($"{StringTable.VG()}{p2.Number}{StringTable.Vg()}{info.LineName}{StringTable.VF()}", rt2);
                }
            }
            // Too-long spans are placed at both end poles so both plans are shown.
            foreach (var span in spans.Where(sp => sp.TooLong))
                AddPlainRemark($"{StringTable.VH()}{span.From.Number}{StringTable.td()}{span.To.Number}{StringTable.mV()}" +
                               $"{App.Num(span.LengthM, StringTable.qB())}{StringTable.Vh()}{App.Num(span.Max.SpanM, StringTable.eW())}" +
                               $"{StringTable.VI()}{span.SpanWires}{StringTable.Text710()}{span.Max.Source}{StringTable.Oj()}",
                    span.From.Id, span.To.Id);
        }
        foreach (var tp in FeedChecks.All(db, tr))
            foreach (var w in FeedChecks.OutletWarnings(db, tr, tp, s))
                AddPlainRemark(w, tp.Id);
        foreach (var (Text, Place) in Network.CrossingWarnings(db, tr, s))
            AddPlainRemark(Text, Place);
        foreach (var slackText in Slack.Check(db, tr, s))
            AddPlainRemark(slackText);
        // Each end of every cable line that lands on a pole is checked: the pole's support mark
        // must exist in the reference and have type code QZ().
        foreach (var c in CableLayout.AllLines(db, tr))
            foreach (var end in new[] { c.StartId, c.EndId })
            {
                var pe = CableLayout.PoleEnd(tr, end);
                if (pe != null && (!App.Reference.Supports.TryGetValue(pe.Mark, out var sup) || sup.TypeCode != StringTable.QZ()))
                    AddPlainRemark($"{StringTable.qr()}{pe.Number}{StringTable.Text710()}{pe.Mark}{StringTable.Vi()}{c.Name}{StringTable.VJ()}", pe.Id);
            }
        // For cable lines out of a feed point, the cable is compared with the circuit section it
        // joins, falling back to the route section when the circuit has no positive section.
        foreach (var kl in CableLayout.AllLines(db, tr).Where(IsUnstructuredTpLine))
        {
            var pole = CableLayout.PoleEnd(tr, kl.EndId);
            if (pole == null || pole.RouteId.IsNull) continue;
            var route = Drawing.ReadRoute(tr, pole.RouteId, s);
            if (route == null) continue;
            var circuitSection = route.Circuits.FirstOrDefault(rc => rc.Number == kl.VliCircuit)?.Section;
            var section = circuitSection is int cs && cs > 0 ? cs : route.Section;
            if (Ixdavel.Core.Kl.ExitCable.Thinner(kl.Section, section))
                AddPlainRemark($"{StringTable.qp()}{kl.Name}{StringTable.cFC()}{kl.CableText(CableLayout.Reference)}" +
                               $"{StringTable.cFc()}{section}{StringTable.cFD()}", kl.Id);
        }
        // SortedDictionary keeps side numbers ascending in the printed note; each list holds a
        // pole number once.
        var sidePoles = new SortedDictionary<int, List<string>>();
        // Only boards not fed by cable and placed on a pole are used, reduced to distinct main
        // poles so each pole is built once.
        foreach (var poleId in DistributionBoard.All(db, tr).Where(v => !v.Cable && !v.PoleId.IsNull).Select(MainPole).Distinct().ToList())
        {
            var result = Sheet9.Build(db, tr, poleId, s);
            if (result == null) continue;
            var pole = Drawing.ReadPole(tr, poleId);
            if (pole == null) continue;
            // A failed build gives its own remark, and that pole adds nothing to the side summary.
            if (!result.Ok)
            {
                AddPlainRemark($"{StringTable.qr()}{pole.Number}{StringTable.mV()}{result.Text(ObjectId.Null)}{StringTable.GetString203()}", poleId);
                continue;
            }
            // When the build reports Both, that single value stands for the pole; otherwise every
            // side number is used.
            var sides = result.Both is int both ? new[] { both } : result.Sides.Select(side => side.Number.Value).ToArray();
            foreach (var side in sides)
            {
                if (!sidePoles.TryGetValue(side, out var numbers)) sidePoles[side] = numbers = new List<string>();
                if (!numbers.Contains(pole.Number)) numbers.Add(pole.Number);
            }
        }
        // All side groups go into one informational remark, with pole numbers in natural order, so
        // 2 sorts before 10.
        if (sidePoles.Count > 0)
            AddInfoRemark(StringTable.cFd() + string.Join(StringTable.Fc(), sidePoles.Select(e =>
                $"{StringTable.bCp()}{e.Key}{StringTable.mW()}{(e.Value.Count > 1 ? StringTable.bHz() : StringTable.buo())}{StringTable.bLJ()}" +
                string.Join(StringTable.GetString223(), e.Value.OrderBy(x => x, Ixdavel.Core.Spec.NaturalComparer.Instance)))) +
                StringTable.GetString203());
        foreach (var v in DistributionBoard.All(db, tr))
        {
            // A board with no pole gets only the missing-pole remark; the phase and twin checks
            // run for every board.
            if (v.PoleId.IsNull)
                AddPlainRemark(DistributionBoard.Title(v) + StringTable.Vj(), v.Id);
            else if (DistributionBoard.Warning(db, tr, v, s) is { } warning)
                AddPlainRemark(warning, v.Id);
            if (DistributionBoard.PhaseWarning(v, s) is { } phase)
                AddPlainRemark(phase, v.Id);
            // The twin remark is placed at both boards.
            if (DistributionBoard.EarlierTwin(db, tr, v, s) is { } twin)
                AddPlainRemark(DistributionBoard.Title(v) + StringTable.cFE() + DistributionBoard.Title(twin) + StringTable.cFe(), v.Id, twin.Id);
        }
        var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        // Scans model space for block references of the fn() DXF class whose NzStore kind is aPA()
        // and which overlap other blocks, and reports the board each one links to.
        foreach (ObjectId id in modelSpace)
        {
            if (id.IsErased || id.ObjectClass.DxfName != StringTable.fn()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br && NzStore.Kind(tr, br) == StringTable.aPA()
                && Commands.CountOverlappingBlocks(db, tr, br) > 0)
            {
                var linked = DistributionBoard.Read(tr, NzStore.ReadLink(tr, br));
                if (linked != null)
                    AddPlainRemark($"{StringTable.cFF()}{DistributionBoard.Title(linked)}{StringTable.cFf()}" +
                                   $"{Drawing.ReadPole(tr, linked.PoleId)?.Number ?? StringTable.qd()}{StringTable.cFG()}", id);
            }
        }
        // The summary becomes informational when its row was found and a plain remark when the
        // fallback text was produced.
        var summary = BuildSummary(db, tr, s, out var summaryOk);
        if (summary != null && summary.Length > 0)
        {
            if (summaryOk) AddInfoRemark(summary);
            else AddPlainRemark(summary);
        }
        // A plan's Rejection replaces its warnings; texts starting with the LookupString16322()
        // prefix are filtered out.
        foreach (var warning in Topology.AnalyzeAll(db, tr, s)
                     .SelectMany(state => state.Plan.Rejection == null ? state.Plan.Warnings.ToArray() : new[] { state.Plan.Rejection })
                     .Where(t => !t.StartsWith(StringTable.LookupString16322(), StringComparison.Ordinal)))
            AddPlainRemark(warning);
        foreach (var sourceText in FromSources(db, tr, s))
            AddPlainRemark(sourceText);
        var duplicates = Drawing.DuplicateRoutes(db, tr, s);
        // An overlap also listed among duplicate routes names the other route; otherwise only the
        // overlapping length is given.
        foreach (var overlap in Drawing.RouteOverlaps(db, tr, s))
        {
            var (length, other) = overlap.Value;
            var text = !duplicates.ContainsKey(overlap.Key)
                ? Drawing.LineTitle(db, tr, overlap.Key, s, out _) + StringTable.cFg() + App.Num(length, StringTable.qB()) + StringTable.cFH()
                : $"{Drawing.LineTitle(db, tr, overlap.Key, s, out _)}{StringTable.cFh()}{Drawing.LineTitle(db, tr, other, s, out _, 0)}" +
                  $"{StringTable.Text710()}{App.Num(length, StringTable.qB())}{StringTable.cFI()}";
            AddPlainRemark(text, overlap.Key, other);
        }
        foreach (var rt in routes.Where(IsOrphanRoute))
            AddPlainRemark(Drawing.LineTitle(db, tr, rt, s, out _) + StringTable.Cit() +
                           App.Num(Drawing.ReadRoute(tr, rt, s).LengthM, StringTable.qB()) + StringTable.cFi(), rt);
        // Poles with an empty number or no live route are skipped; the remark carries every pole
        // of the clashing group.
        foreach (var group in poles.Where(p => p.Number.Length > 0 && !p.RouteId.IsNull && !p.RouteId.IsErased)
                     .GroupBy(PoleRootKey).Where(g => g.Count() > 1))
            AddPlainRemark($"{StringTable.qr()}{group.Key.Item2}{StringTable.cFJ()}{group.Count()}{StringTable.cFj()}",
                group.Select(p => p.Id).ToArray());
        // Boards grouped by pole id, used below to match a pole's consumers with boards on the
        // same pole.
        var boardsByPole = DistributionBoard.All(db, tr).Where(v => !v.PoleId.IsNull)
            .GroupBy(v => v.PoleId).ToDictionary(g => g.Key, g => g.ToList());
        // Each pole with consumers gets an informational list of all of them, plus a plain remark
        // listing those not marked SeparateProject.
        foreach (var pole in poles.Where(p => p.Consumers.Count > 0))
        {
            var names = string.Join(StringTable.Fc(), pole.Consumers.Select(ConsumerLabel));
            AddInfoRemark($"{StringTable.qr()}{pole.Number}{StringTable.cFK()}{names}{StringTable.GetString203()}", pole.Id);
            var ownConsumers = pole.Consumers.Where(c => !c.SeparateProject).ToList();
            if (ownConsumers.Count > 0)
                AddPlainRemark($"{StringTable.qr()}{pole.Number}{StringTable.cFk()}" +
                               $"{string.Join(StringTable.Fc(), ownConsumers.Select(ConsumerLabel))}{StringTable.cFL()}", pole.Id);
            // A named consumer that matches a board on the same pole, by name or address parts, is
            // reported with both places.
            if (boardsByPole.TryGetValue(pole.Id, out var boards))
                foreach (var consumer in pole.Consumers.Where(c => c.Name.Trim().Length > 0))
                    foreach (var board in boards.Where(v => Same(v.Name, consumer.Name)))
                        AddPlainRemark($"{StringTable.qr()}{pole.Number}{StringTable.Text815()}{consumer.Name.Trim()}" +
                                       $"{StringTable.cFl()}{board.Name.Trim()}{StringTable.cFM()}", pole.Id, board.Id);
        }
        // Lamp counts per route, skipping lighting routes and service branches.
        foreach (var group in poles.Where(p => p.Lamp && !p.RouteId.IsNull && !p.RouteId.IsErased).GroupBy(p => p.RouteId))
        {
            var route = Drawing.ReadRoute(tr, group.Key, s);
            if (route == null || route.Lighting || route.ServiceBranch) continue;
            var count = group.Count();
            // Three word forms: 1 and 21 take xg(); 2 to 4 and 22 to 24 take xh(); 5 to 20, 11 to
            // 14 and 112 take xH(). For 12, 12 % 10 is 2 but 12 % 100 is 12, so it gets xH().
            var word = count % 10 == 1 && count % 100 != 11 ? StringTable.xg()
                : count % 10 is >= 2 and <= 4 && count % 100 is < 12 or > 14 ? StringTable.xh() : StringTable.xH();
            AddInfoRemark($"{Drawing.LineTitle(db, tr, group.Key, s, out _)}{StringTable.mV()}{count}{StringTable.GetString53()}{word}{StringTable.cFm()}",
                group.Select(p => p.Id).ToArray());
        }
        var lamps = poles.Where(p => p.Lamp).ToList();
        // Lamps placed while no lamp consumer is set up give one plain remark over all lamp poles.
        if (lamps.Count > 0 && Lighting.LampConsumer(s) == null)
        {
            var count = lamps.Count;
            var word = count % 10 == 1 && count % 100 != 11 ? StringTable.xg()
                : count % 10 is >= 2 and <= 4 && count % 100 is < 12 or > 14 ? StringTable.xh() : StringTable.xH();
            AddPlainRemark($"{StringTable.bRJ()}{count}{StringTable.GetString53()}{word}{StringTable.cFN()}",
                lamps.Select(p => p.Id).ToArray());
        }
        foreach (var pole in poles.Where(p => p.Shift.Length > 0))
            AddPlainRemark($"{StringTable.qr()}{pole.Number}{StringTable.cFn()}{pole.Shift}{StringTable.cFO()}", pole.Id);
        // An IOException from BuildRemarks is swallowed, so the protocol is still built without
        // those remarks.
        try
        {
            foreach (var remark in Commands.BuildRemarks(db, tr, s, false, out _, false, true))
                AddPlainRemark(remark.Text);
        }
        catch (IOException)
        {
        }
        // Stored marks are applied by key after collection; marks whose remark no longer appears
        // stay in storage and are simply not shown.
        var marks = ReadMarks(tr, db);
        foreach (var remark in list)
            if (marks.TryGetValue(remark.Key, out var mark))
            {
                remark.Accepted = true;
                remark.Note = mark.Note;
                remark.Date = mark.Date;
            }
        return list;
    }

    /// <summary>Подпись потребителя: имя или вид, число, мощность, отметка отдельного проекта.</summary>
    static string ConsumerLabel(Consumer c)
    {
        // A named house shows its cleaned address and other kinds their trimmed name; unnamed ones
        // fall back to bLW() for houses or the kind's name.
        var text = c.Name.Trim().Length > 0
            ? c.Kind == ConsumerKind.House ? DistributionBoard.CleanAddress(c.Name) : c.Name.Trim()
            : c.Kind == ConsumerKind.House ? StringTable.bLW() : ConsumerText.KindName(c.Kind);
        if (c.Count > 1) text += $"{StringTable.YV()}{c.Count}";
        // Houses report installed power and other kinds PowerKw; no value means no power part.
        double? kw = c.Kind == ConsumerKind.House ? c.InstalledKw : c.PowerKw;
        if (kw is double value) text = text + StringTable.GetString223() + App.Num(value, StringTable.eW()) + StringTable.Xj();
        return text + (c.SeparateProject ? StringTable.cFo() : "");
    }

    /// <summary>Одно и то же имя: совпадение без учёта регистра или одинаковые части адреса.</summary>
    static bool Same(string x, string y)
    {
        x = x.Trim();
        y = y.Trim();
        // An empty name never matches, not even another empty name.
        if (x.Length == 0 || y.Length == 0) return false;
        if (string.Equals(x, y, StringComparison.OrdinalIgnoreCase)) return true;
        var (du, dv) = DistributionBoard.SplitAddress(x);
        var (au, av) = DistributionBoard.SplitAddress(y);
        // Otherwise the second address parts must be non-empty and equal ignoring case; the first
        // parts must agree unless either is empty.
        return dv.Length > 0 && string.Equals(dv, av, StringComparison.OrdinalIgnoreCase)
               && (du.Length == 0 || au.Length == 0 || string.Equals(du, au, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Замечания из добавленных обработчиков.</summary>
    static IEnumerable<string> FromSources(Database db, Transaction tr, ProjectSettings s) =>
        Sources.SelectMany(source => source(db, tr, s));

    /// <summary>Отметки принятых замечаний из словаря именованных объектов чертежа.</summary>
    /// <summary>Makes the layer of the protocol's marks (the proximity marks) in the drawing.</summary>
    public static ObjectId EnsureLayer(Database db)
    {
        // Runs in its own transaction and commits it, separate from any transaction the caller
        // holds.
        using var tr = db.TransactionManager.StartTransaction();
        var id = Drawing.EnsureLayer(db, tr, GeoScan.MarkLayer, 1);
        tr.Commit();
        return id;
    }

    public static Dictionary<string, (string Note, string Date)> ReadMarks(Transaction tr, Database db)
    {
        // Ordinal keys, matching the keys that Collect looks up.
        var map = new Dictionary<string, (string, string)>(StringComparer.Ordinal);
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        // A missing entry, a non-Xrecord object or an Xrecord without data all give an empty map.
        if (!nod.Contains(DictName) || tr.GetObject(nod.GetAt(DictName), OpenMode.ForRead) is not Xrecord x
            || x.Data == null) return map;
        foreach (TypedValue v in x.Data)
            if (v.Value is string { } s)
            {
                // Each string splits as key, note and date; missing fields become empty, empty
                // keys are skipped, and a later entry with the same key replaces an earlier one.
                var p = s.Split('\t');
                if (p is { Length: >= 1 } && p[0].Length > 0)
                    map[p[0]] = (p.Length > 1 ? p[1] : "", p.Length > 2 ? p[2] : "");
            }
        return map;
    }

    /// <summary>Записать принятые замечания, снять с непринятых. Уже проставленная
    /// дата не меняется: протокол остаётся таким, каким подписали.</summary>
    public static void WriteMarks(Transaction tr, Database db, IEnumerable<Remark> remarks)
    {
        // Starts from the stored map, so marks of remarks not passed in are kept unchanged.
        var map = ReadMarks(tr, db);
        foreach (var r in remarks)
            if (r.Accepted) map[r.Key] = (r.Note.Replace('\t', ' ').Replace('\n', ' '),
                r.Date.Length > 0 ? r.Date : DateTime.Now.ToString(StringTable.nZ()));
            else map.Remove(r.Key);
        // Needs a transaction that allows writing the named objects dictionary; the Xrecord is
        // created and registered on first use.
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
        Xrecord x;
        if (nod.Contains(DictName)) x = (Xrecord)tr.GetObject(nod.GetAt(DictName), OpenMode.ForWrite);
        else { x = new Xrecord(); nod.SetAt(DictName, x); tr.AddNewlyCreatedDBObject(x, true); }
        var buf = new ResultBuffer();
        foreach (var (k, (note, date)) in map) buf.Add(new(1, $"{k}\t{note}\t{date}"));
        // An empty map is stored as one empty string, which ReadMarks skips because its key is
        // empty.
        if (map.Count == 0) buf.Add(new(1, ""));
        x.Data = buf;
    }

    /// <summary>Таблица протокола: замечания строками, справочные записи — в примечаниях.</summary>
    public static DocTable Table(List<Remark> remarks, int total, string title = "Протокол замечаний ВЛИ-0,38 кВ",
        string? summary = null)
    {
        // Five columns whose widths line up with Head; Left lists columns 1 to 4, so the first
        // column is not among them.
        var table = new DocTable
        {
            Title = title,
            Head = [StringTable.aAr(), StringTable.Text930(), StringTable.CtS(), StringTable.xX(), StringTable.cFp()],
            Widths = [8, 25, 87, 35, 30], Left = [1, 2, 3, 4],
        };
        var n = 0;
        // Only plain remarks are numbered as rows; informational ones go to the notes.
        var list = remarks.Where(r => !r.Info).ToList();
        foreach (var remark in list)
            table.Rows.Add([(++n).ToString(App.Ru), remark.Where, remark.Text,
                remark.Basis.Length > 0 ? remark.Basis : StringTable.cFQ(),
                remark.Accepted ? StringTable.CVr() + (remark.Note.Length > 0 ? StringTable.mV() + remark.Note : "") +
                                  (remark.Date.Length > 0 ? StringTable.Text710() + remark.Date + StringTable.dd() : "") : ""]);
        // The first note is the given summary or the span total, followed by the row count and the
        // number of accepted rows.
        table.Notes.Add((summary ?? $"{StringTable.uv()}{total}{StringTable.GetString203()}") +
                        $"{StringTable.cFq()}{list.Count}{StringTable.cFR()}{list.Count(r => r.Accepted)}{StringTable.cFr()}");
        // Each informational remark becomes its own note with the cFS() prefix, in collection
        // order.
        foreach (var remark in remarks.Where(r => r.Info))
            table.Notes.Add(StringTable.cFS() + remark.Text);
        return table;
    }
}
