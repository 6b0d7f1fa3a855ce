/*
 * Builds the six-column work-volume table for an overhead line from what is drawn in the AutoCAD
 * database, using the caller's open transaction. It reads poles, routes, spans, distribution
 * boards, consumers and wire lengths, totals them into keyed dictionaries, and turns each total
 * into a numbered row. The local helpers share the running row number `pos`, so every row goes
 * through AddRow after the single AddSection call. Rows come in a fixed order: line lengths,
 * wires, drops, supports, concreting, slack, installations, lamps, grounding, meters, optional
 * cable rises, dismantling items, then extra works. Notes are appended last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Geometry;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

/// <summary>Ведомость объёмов работ по ВЛИ.</summary>
public static class VliWorks
{
    /// <summary>
    /// `db` and `tr` must belong to the same open transaction, because every reader below takes
    /// both. `rises` only switches the cable-rise rows on or off.
    /// </summary>
    public static DocTable Table(Database db, Transaction tr, ProjectSettings s, bool rises = true)
    {
        // Every row array added below has six cells, to match the six Head entries and the six
        // Widths.
        var Table3 = new DocTable
        {
            Title = StringTable.VolumesTitle(),
            Head = new[] { StringTable.HeadNumber(), StringTable.HeadWork(), StringTable.HeadUnit(), StringTable.HeadQuantity(), StringTable.HeadDesignation(), StringTable.Text736() },
            Widths = new[] { 10.0, 80, 14, 18, 36, 27 }, Left = new[] { 1, 4, 5 }, HeaderHeight = 10,
        };
        // Running item number: AddSection resets it to zero and AddRow pre-increments it. At the
        // end it doubles as the count of numbered rows.
        int pos = 0;
        void AddSection(string h)
        {
            // The header row's index is recorded before the row is added, so it points at the
            // header itself.
            Table3.Sections.Add(Table3.Rows.Count);
            Table3.Rows.Add(new[] { StringTable.GetString30(), h, StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30() });
            pos = 0;
        }
        // The first cell is the next number in Ru formatting, so the third row after a section
        // header is numbered "3".
        void AddRow(string n, string w, string u, string ap, string g)
            => Table3.Rows.Add(new[] { (++pos).ToString("G", App.Ru), n, w, u, ap, g });

        var Reference = App.Reference;
        // Only poles whose route reference is non-null and not erased are counted anywhere below.
        var poles = Drawing.ReadPoles(db, tr).Where(p => !p.RouteId.IsNull && !p.RouteId.IsErased).ToList();
        var states = States.PoleStatuses(db, tr, s);
        // A pole with no entry in the status map counts as designed, so it lands in `projected`.
        string GetStatus(PoleRecord p) => states.TryGetValue(p.Id, out var v) ? v : StringTable.StatusDesigned();
        bool IsComplete(PoleRecord p) => GetStatus(p) == StringTable.StatusDesigned();
        bool IsPending(PoleRecord p) => GetStatus(p) == StringTable.StatusDismantle();
        var projected = poles.Where(IsComplete).ToList();
        var dismount = poles.Where(IsPending).ToList();
        var wl = Documents.WireLengths(db, tr, s);

        AddSection(StringTable.VliSectionTitle());
        var overlaps = Drawing.RouteOverlaps(db, tr, s);
        var sections = new SortedDictionary<int, double>();
        foreach (var rid in Drawing.AllRoutes(db, tr))
        {
            var r = Drawing.ReadRoute(tr, rid, s);
            if (r == null) continue;
            var spans = Drawing.Spans(db, tr, rid, s);
            // A route with no spans counts its whole length, but only if the route itself is
            // designed. Otherwise only designed spans are summed.
            var len = spans.Count == 0 ? (r.Status == StringTable.StatusDesigned() ? r.LengthM : 0)
                : spans.Where(t2 => t2.Status == StringTable.StatusDesigned()).Sum(t2 => t2.LengthM);
            // For a designed route with spans and a non-null SourceId, Item2 of the first entry
            // from LinePoles on the route polyline is added to the length.
            if (spans.Count > 0 && !r.SourceId.IsNull && r.Status == StringTable.StatusDesigned())
                len += Drawing.LinePoles(db, tr, (Polyline)tr.GetObject(rid, OpenMode.ForRead), s)[0].Item2;
            // The overlap length is subtracted and the result clamped at zero. For example, a 120
            // m route with a 150 m overlap contributes 0.
            if (overlaps.TryGetValue(rid, out var ov)) len = Math.Max(0, len - ov.Item1);
            // A route with no circuits is counted as single-circuit.
            var c = Math.Max(1, r.Circuits.Count);
            sections.TryGetValue(c, out var prev);
            sections[c] = prev + len;
        }

        // A second pass over the routes sums designed span lengths on designed service-branch
        // routes. This total is shown only as a note on the single-circuit row.
        double tcM = 0;
        foreach (var rid in Drawing.AllRoutes(db, tr))
        {
            var r = Drawing.ReadRoute(tr, rid, s);
            if (r != null && r.ServiceBranch && r.Status == StringTable.StatusDesigned())
                tcM += Drawing.Spans(db, tr, rid, s).Where(t2 => t2.Status == StringTable.StatusDesigned()).Sum(t2 => t2.LengthM);
        }
        // Sections with zero total are skipped. Key 1 reads as single, key 2 as double, and any
        // other key as triple circuit. The SortedDictionary emits them in ascending order.
        foreach (var kv in sections.Where(k => k.Value > 0))
            AddRow(StringTable.LineRowPrefix() + (kv.Key == 1 ? StringTable.SingleCircuit() : kv.Key == 2 ? StringTable.DoubleCircuit() : StringTable.TripleCircuit()) + StringTable.ClosingSuffix(),
                StringTable.UnitLength(), FormatMeters(kv.Value), StringTable.GetString30(),
                kv.Key == 1 && tcM > 0 ? StringTable.ServiceBranchPrefix() + FormatMeters(tcM) + StringTable.NoteSuffix() : StringTable.GetString30());

        // The reserve factor is 1 plus the reserve percentage over 100. The reserve text stays
        // empty unless the factor exceeds 1.
        var wireKoef = 1 + s.WireReservePercent / 100;
        var reserve = wireKoef > 1 ? StringTable.ReservePrefix() + App.Num(s.WireReservePercent, StringTable.QtyFormat()) + StringTable.Text1024() : StringTable.GetString30();
        // Both the main length and the extra length in the note are scaled by the reserve factor.
        // Empty note parts are dropped before joining.
        foreach (var w in wl.Item1)
            AddRow(StringTable.WireRow(), StringTable.UnitLength(), FormatMeters(w.Value.Item1 * wireKoef), w.Key,
                string.Join(StringTable.ListSeparator(), new[] { reserve, w.Value.Item2 > 0 ? StringTable.RefsPrefix() + FormatMeters(w.Value.Item2 * wireKoef) + StringTable.NoteSuffix() : StringTable.GetString30() }
                    .Where(x => x.Length > 0)));
        foreach (var kv in wl.Item7)
            AddRow(StringTable.WireSectionRow(), StringTable.UnitLength(), FormatMeters(kv.Value * wireKoef), kv.Key, reserve);

        // Drops are keyed by cable flag and phase count.
        var drops = new SortedDictionary<(bool cab, int ph), int>();
        void AddDrop(bool cab, int ph, int cnt)
        {
            // Any phase count other than 3 is folded into 1.
            var key = (cab, ph == 3 ? 3 : 1);
            drops.TryGetValue(key, out var h);
            drops[key] = h + cnt;
        }
        // Each branch of a board attached to a pole adds one drop, cable or wire as the board
        // says.
        foreach (var v in DistributionBoard.All(db, tr).Where(v2 => !v2.PoleId.IsNull))
            foreach (var b in DistributionBoard.Branches(v))
                AddDrop(v.Cable, b.Phases, 1);
        // Consumers on designed poles count only with a service section and not in a separate
        // project. Each counts as at least one.
        foreach (var p in projected)
            foreach (var c in p.Consumers.Where(cn => cn.ServiceSection != null && !cn.SeparateProject))
                AddDrop(false, c.Phases, Math.Max(1, c.Count));
        // The output order is fixed: cable three-phase, cable single-phase, wire single-phase,
        // wire three-phase. Missing or zero keys produce no row.
        foreach (var k in new[] { (true, 3), (true, 1), (false, 1), (false, 3) })
            if (drops.TryGetValue(k, out var n) && n > 0)
                AddRow(StringTable.DropRowPrefix() + (k.Item1 ? StringTable.DropCable() : StringTable.DropWire()) + StringTable.GetString53() + (k.Item2 == 3 ? StringTable.DropThreePhase() : StringTable.DropSinglePhase()) + StringTable.DropRowSuffix(),
                    StringTable.UnitPiece(), n.ToString("G", App.Ru), StringTable.GetString30(), StringTable.DropDesignation());

        // Keyed by support mark, so each mark's BOM is built once. The result is reused for
        // support notes and for the grounding split.
        var postsCache = new Dictionary<string, (int, string)>();
        (int, string) GetPostSummary(string mark)
        {
            if (postsCache.TryGetValue(mark, out var cached)) return cached;
            // The BOM is built for a single pole carrying only the mark, with the project's ice
            // value or the default. Level-1 items are dropped, and only names with the post prefix
            // are kept.
            var items = Ixdavel.Core.Spec.SpecBuilder.Bom(
                    new[] { new PoleRecord { Mark = mark }.ToEntry(s.Ice ?? StringTable.DefaultIce()) }, Reference, out _, false)
                .Where(x => x.Level != 1 && x.Name.StartsWith(StringTable.PostItemPrefix(), StringComparison.Ordinal)).ToList();
            // Math.Round uses banker's rounding, so a total of 2.5 becomes 2.
            var count = (int)Math.Round(items.Sum(x => x.Qty));
            var text = items.Count == 0 ? StringTable.GetString30()
                : StringTable.PostSummaryPrefix() + string.Join(StringTable.GetString223(), items.Select(x => x.Name.Substring(x.Name.IndexOf(' ') + 1).Trim()))
                  + StringTable.QtySeparator() + count + StringTable.PostCountSuffix()
                  + (items.All(x => x.MassKg.HasValue)
                      ? StringTable.GetString223() + App.Num(items.Sum(x => x.MassKg.Value * x.Qty), StringTable.GetString342()) + StringTable.MassSuffix()
                      : StringTable.GetString30());
            return postsCache[mark] = (count, text);
        }
        bool NeedsConcrete(PoleRecord p) => Reference.Supports.TryGetValue(p.Mark, out var e) && e.ConcretingRequired;
        bool HasSlackStart(ObjectId id) => Drawing.ReadRoute(tr, id, s)?.SlackStart ?? false;
        // Installations missing from the reference get sheet 999, so they sort after known sheets.
        int GetSheet(IGrouping<string, (PoleRecord p, PoleInstallation i)> g)
            => Reference.Installations.TryGetValue(g.Key, out var d) ? d.Sheet : 999;

        // Designed poles are grouped by mark in ordinal order; the quantity is the group size.
        foreach (var row in projected.GroupBy(p => p.Mark).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            Reference.Supports.TryGetValue(row.Key, out var support);
            AddRow(support?.Title ?? StringTable.SupportPrefix() + row.Key, StringTable.UnitSupport(), row.Count().ToString("G", App.Ru),
                support is null ? StringTable.SupportNoSheet() : StringTable.SheetPrefix() + support.Sheet, GetPostSummary(row.Key).Item2);
        }
        // Only marks present in Supports pass NeedsConcrete, so the indexer below finds its key.
        foreach (var row in projected.Where(NeedsConcrete).GroupBy(p => p.Mark).OrderBy(g => g.Key, StringComparer.Ordinal))
            AddRow(StringTable.ConcretingPrefix() + row.Key, StringTable.UnitPiece(), row.Count().ToString("G", App.Ru),
                StringTable.SheetPrefix() + Reference.Supports[row.Key].Sheet, StringTable.ConcretingNote());
        {
            // Slack counts designed poles with SlackAfter plus routes whose SlackStart is set. A
            // route that reads as null counts as no slack.
            int slackCnt = projected.Count(p => p.SlackAfter) + Drawing.AllRoutes(db, tr).Count(HasSlackStart);
            if (slackCnt > 0) AddRow(StringTable.SlackRow(), StringTable.UnitPiece(), slackCnt.ToString("G", App.Ru), StringTable.SlackDesignation(), StringTable.GetString30());
        }
        // Each non-skipped installation is paired with its pole and grouped by key. Groups are
        // ordered by reference sheet, then key. Every installation counts at least 1.
        foreach (var row in projected.SelectMany(p => p.Installations.Where(i => i.Note != StringTable.NoteSkip()).Select(i => (p, i)))
                     .GroupBy(x => x.i.Key).OrderBy(g => GetSheet(g)).ThenBy(g => g.Key, StringComparer.Ordinal))
        {
            Reference.Installations.TryGetValue(row.Key, out var ii);
            var title = ii?.Title ?? row.Key;
            var m3 = Regex.Match(title, StringTable.InstallationTitlePattern());
            // A title matching the pattern is rebuilt from its first capture group.
            if (m3.Success) title = StringTable.InstallationTitlePrefix() + m3.Groups[1].Value + StringTable.ClosingSuffix();
            AddRow(title, StringTable.UnitPiece(), row.Sum(x => Math.Max(1, x.i.Qty)).ToString("G", App.Ru),
                ii is { Sheet: > 0 } ? StringTable.SheetRef() + ii.Sheet : ii?.Source ?? StringTable.GetString30(), StringTable.GetString30());
        }
        // A lamp pole is counted only if none of its installation keys parses as an integer from
        // 58 to 63 inclusive. Counted poles also raise a warning.
        var lamps = projected.Where(p => p.Lamp && !p.Installations.Any(i => int.TryParse(i.Key, out var code) && code >= 58 && code <= 63)).ToList();
        if (lamps.Count > 0)
        {
            AddRow(StringTable.LampRow(), StringTable.UnitPiece(), lamps.Count.ToString("G", App.Ru), StringTable.GetString30(), PoleNumbers(lamps));
            Table3.Warnings.Add(StringTable.LampWarningPrefix() + PoleNumbers(lamps) + StringTable.LampWarningSuffix());
        }
        var withGnd = projected.Where(p => p.Grounded).ToList();

        // Grounded poles are split by post count from GetPostSummary: two or more posts goes to
        // the first pass, fewer to the second.
        foreach (var complex in new[] { true, false })
        {
            var rows = withGnd.Where(p => GetPostSummary(p.Mark).Item1 >= 2 == complex).ToList();
            if (rows.Count == 0) continue;
            // The grounding BOM comes from the first pole of the group alone, and its items are
            // quoted for the whole group. The name filter ignores case.
            var ann = Ixdavel.Core.Spec.SpecBuilder.Bom(
                    Documents.Entries(db, tr, new[] { rows[0] }, s), Reference, out _, false)
                .Where(x => x.Level != 1 && x.Name.IndexOf(StringTable.CachedString17610(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var str = ann.Count == 0 ? StringTable.GetString30()
                : StringTable.GroundingPrefix() + string.Join(StringTable.ListSeparator(), ann.Select(x => x.Name + StringTable.QtySeparator() + App.Num(x.Qty, StringTable.QtyFormat()) + StringTable.GetString53() + x.Unit));
            // When no matching item is found, the row keeps an empty note and a warning lists the
            // affected poles.
            if (ann.Count == 0)
                Table3.Warnings.Add(StringTable.GroundingWarningPrefix() + (complex ? StringTable.GroundingComplex() : StringTable.GroundingSimple()) + StringTable.GetString223() + PoleNumbers(rows) + StringTable.GroundingWarningSuffix());
            AddRow(complex ? StringTable.GroundingComplexRow() : StringTable.GroundingSimpleRow(), StringTable.UnitSupport(), rows.Count.ToString("G", App.Ru), StringTable.GroundingDesignation(), str);
        }

        // Meters are keyed by kind and phase count (3 or 1). Sorted order decides the row order.
        var meters = new SortedDictionary<(string, int), int>();
        void AddMeter(string kind, int ph, int cnt)
        {
            // The "none" kind and counts of zero or below are ignored.
            if (kind == StringTable.MeterKindNone() || cnt <= 0) return;
            var key = (kind, ph == 3 ? 3 : 1);
            meters.TryGetValue(key, out var h);
            meters[key] = h + cnt;
        }
        foreach (var v in DistributionBoard.All(db, tr).Where(a => !a.PoleId.IsNull))
            foreach (var b in DistributionBoard.MeterNodes(v)) AddMeter(v.Meter, b.Item1, 1);
        foreach (var p in projected)
            foreach (var c in p.Consumers)
                AddMeter(c.Meter, c.Phases, Math.Max(1, c.Count));
        // The default kind gets its own wording. Other kinds use their short name, and cabinet
        // kinds get a cabinet designation.
        foreach (var m in meters)
            AddRow(m.Key.Item1 == StringTable.MeterKindDefault()
                    ? StringTable.MeterDefaultRow() + (m.Key.Item2 == 3 ? StringTable.MeterDefaultThreePhase() : StringTable.MeterDefaultSinglePhase())
                    : StringTable.MeterRowPrefix() + Ixdavel.Core.Loads.MeterKinds.Short(m.Key.Item1) + StringTable.MeterRowSeparator()
                      + (m.Key.Item2 == 3 ? StringTable.MeterThreePhase() : StringTable.MeterSinglePhase()) + StringTable.MeterRowSuffix(),
                StringTable.UnitPiece(), m.Value.ToString("G", App.Ru), Ixdavel.Core.Loads.MeterKinds.IsCabinet(m.Key.Item1) ? StringTable.MeterCabinet() : StringTable.GetString30(), StringTable.GetString30());

        if (rises)
        {
            // Rises are collected over every cable line. Item1 is the length, Item2 the count and
            // Item3 the sheets joined into the designation.
            var klRows = CrossingMarks.CollectPoleRises(db, tr, CableLayout.AllLines(db, tr));
            foreach (var kv in klRows)
                AddRow(StringTable.RisePrefix() + kv.Key + StringTable.RiseSuffix(), StringTable.UnitLength(), FormatMeters(kv.Value.Item1),
                    StringTable.SheetRef() + string.Join(StringTable.GetString223(), kv.Value.Item3), StringTable.RiseCountPrefix() + kv.Value.Item2);
        }

        // Supports to dismantle are grouped by mark, with their pole numbers in the last column.
        foreach (var row in dismount.GroupBy(p => p.Mark).OrderBy(g => g.Key, StringComparer.Ordinal))
            AddRow(StringTable.DismantleSupportPrefix() + row.Key, StringTable.UnitSupport(), row.Count().ToString("G", App.Ru), StringTable.GetString30(), PoleNumbers(row));
        // Dismantled wire lengths come from Item5 and, unlike new wire, are not scaled by the
        // reserve factor.
        foreach (var kv in wl.Item5)
            AddRow(StringTable.DismantleWireRow(), StringTable.UnitLength(), FormatMeters(kv.Value), kv.Key, StringTable.DismantleWireNote());

        foreach (var row in dismount.SelectMany(p => p.Installations.Where(i => i.Note != StringTable.NoteSkip()).Select(i => (p, i)))
                     .GroupBy(x => x.i.Key).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            Reference.Installations.TryGetValue(row.Key, out var ii);
            var title = ii?.Title ?? row.Key;
            // If the title starts with the dismantle prefix, its first ten characters are dropped
            // before the row prefix is added.
            AddRow(StringTable.DismantleInstallationPrefix() + (title.StartsWith(StringTable.DismantleTitlePrefix(), StringComparison.Ordinal) ? title.Substring(10) : title),
                StringTable.UnitPiece(), row.Sum(x => Math.Max(1, x.i.Qty)).ToString("G", App.Ru), StringTable.GetString30(), PoleNumbers(row.Select(x => x.p)));
        }

        // Dismantled lamps use the same 58 to 63 installation-key exclusion as new lamps.
        var dismountLamps = dismount.Where(p => p.Lamp && !p.Installations.Any(i => int.TryParse(i.Key, out var code) && code >= 58 && code <= 63)).ToList();
        if (dismountLamps.Count > 0)
            AddRow(StringTable.DismantleLampRow(), StringTable.UnitPiece(), dismountLamps.Count.ToString("G", App.Ru), StringTable.GetString30(), PoleNumbers(dismountLamps));
        // Each extra-work entry supplies all five cells after the number, used as given.
        foreach (var cd in KlClosed.ExtraWorks(db, tr, StringTable.ExtraWorksKey(), 5))
            AddRow(cd[0], cd[1], cd[2], cd[3], cd[4]);
        // With no numbered row, only the section header would remain, so the rows are cleared.
        if (pos == 0) Table3.Rows.Clear();
        Table3.Notes.Add(StringTable.NoteFirst());
        Table3.Notes.Add(StringTable.NoteSecond());
        Table3.Notes.AddRange(wl.Item6);
        // Poles with a status that is neither designed nor dismantle are counted in neither list,
        // which triggers this note.
        if (poles.Count > projected.Count + dismount.Count)
            Table3.Notes.Add(StringTable.NoteUnknownStatus());
        return Table3;
    }

    /// <summary>
    /// Keeps distinct, non-empty pole numbers in natural order. Up to 8 are listed in full. Above
    /// that, the first 6 are listed plus the remainder count, so 11 numbers show 6 and "5".
    /// </summary>
    static string PoleNumbers(IEnumerable<PoleRecord> x)
    {
        var a = x.Select(p => p.Number).Where(n => n.Length > 0).Distinct().OrderBy(n => n, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
        if (a.Count == 0) return StringTable.GetString30();
        return a.Count <= 8
            ? StringTable.PoleListPrefix() + string.Join(StringTable.GetString223(), a)
            : StringTable.PoleListPrefix() + string.Join(StringTable.GetString223(), a.Take(6)) + StringTable.PoleListMore() + (a.Count - 6);
    }

    /// <summary>
    /// Shared number format for every length column in this table.
    /// </summary>
    internal static string FormatMeters(double x)
        => App.Num(x, StringTable.MetersFormat());
}
