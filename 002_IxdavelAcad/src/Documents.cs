/*
 * Builds documentation tables (DocTable) from an AutoCAD drawing database and from network
 * calculation results, and writes any such table onto an Excel sheet. Wires, PolesByLine and Sag
 * walk the routes in Topology.Ordered order and read spans, poles and statuses through Drawing and
 * States. Entries combines PoleSections, CableEnds, AirExitFirstPoles and AutoInstallations into
 * one specification entry per pole. CalcParts and CalcSheets turn the blocks returned by
 * Commands.CalcReport into tables via BlockTable; SourceTable and Compact produce a condensed
 * per-source table, and the static KlCovered map is cleared by CalcParts and then filled by
 * SourceTable. Append renders a DocTable with the styles in Xl, and every drawing reader uses the
 * caller's open Transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

/// <summary>Сборка таблиц документации по данным чертежа.</summary>
public static partial class Documents
{
    public const string AirExitOff = "68exit";

    /// <summary>Таблица длин проводов по участкам линий с учётом запаса.</summary>
    public static DocTable Wires(Database db, Transaction tr, ProjectSettings s)
    {
        // WireLengths returns eight values, and this deconstruction depends on their order.
        // RemovedCount counts the routes that contributed removed length, not the number of wire
        // entries in Removed.
        var (main, branch, vru, supports, removed, removedNotes, feederBranch, removedCount) =
            WireLengths(db, tr, s);
        // Multiplier applied to every printed length. For example, WireReservePercent 5 gives
        // 1.05, so 200 m prints as 210. At 0 the multiplier is exactly 1, and the column header
        // and first note switch to their "без запаса" wording.
        var reserve = 1 + s.WireReservePercent / 100d;
        // The table and the row counter n are created together. n numbers the data rows
        // consecutively across all four groups below (main, feeder, consumer inputs, boards), so
        // numbering does not restart between groups.
        var (t, n) = (new DocTable
        {
            Title = Lang.T("Wires"),
            Head = [Lang.T("№"), Lang.T("Описание"), Lang.T("Провод"), Lang.T("ед."),
                reserve > 1 ? Lang.T("+запас, м") : Lang.T("без запаса, м"), Lang.T("примечание")],
            Widths = [12, 70, 40, 18, 28, 80],
            Left = [1, 2, 5]
        }, 0);
        // Main-line rows keyed by wire text. The description is chosen by whether the key contains
        // the translated "кабель" or "шинопровод". The second tuple value is the lighting share
        // that W accumulates, and it appears in the note column only when it is positive.
        foreach (var (key, (total, svc)) in main)
            t.Rows.Add([(++n).ToString(App.Ru), key.Contains(Lang.T("кабель")) ? Lang.T("линия в кабеле")
                : key.Contains(Lang.T("шинопровод")) ? Lang.T("шинопровод (комплект с ТП)") : Lang.T("линия в лес"),
                key, Lang.T("м"), App.Num(total * reserve, Lang.T("0.#")),
                svc > 0 ? Lang.T("фидерный участок ") + App.Num(svc, Lang.T("0.#")) + Lang.T(" м") : Lang.T("-")]);
        // Lengths that W routed here because their route was marked ServiceBranch. They are listed
        // separately, but they still count in the total row.
        foreach (var (key, total) in feederBranch)
            t.Rows.Add([(++n).ToString(App.Ru), Lang.T("внутри объекта (не ведомость)"), key, Lang.T("м"),
                App.Num(total * reserve, Lang.T("0.#")), Lang.T("-")]);
        // Consumer input rows keyed by (wire count, section). WireLengths uses 4 wires for
        // three-phase consumers and 2 otherwise. The note column shows the number of inputs summed
        // from consumer counts.
        foreach (var ((wires, section), (len, count)) in branch)
            t.Rows.Add([(++n).ToString(App.Ru), StringTable.CiL(), Lang.T("ввод с опоры ") + wires + Lang.T("—") + section, Lang.T("м"),
                App.Num(len * reserve, Lang.T("0.#")), StringTable.Cil() + count]);
        // Board branch rows. The description depends only on whether the wire key starts with
        // StringTable.CiM(), compared ordinally.
        foreach (var (key, (len, count)) in vru)
            t.Rows.Add([(++n).ToString(App.Ru), key.StartsWith(StringTable.CiM(), StringComparison.Ordinal) ? StringTable.CiN() : StringTable.Cim(),
                key, Lang.T("м"), App.Num(len * reserve, Lang.T("0.#")), StringTable.Cil() + count]);
        // The index is taken before the row is added, so it points at the total row that follows.
        t.Bold.Add(t.Rows.Count);
        // The raw lengths of all four groups are summed first and the reserve is applied once.
        // Removed lengths are absent here because Removed never sends them to W.
        t.Rows.Add([Lang.T("-"), Lang.T("Итого (без отобранного оборудования)"), Lang.T("-"), Lang.T("м"),
            App.Num((main.Values.Sum(v => v.Item1) + feederBranch.Values.Sum() + branch.Values.Sum(v => v.Item1) + vru.Values.Sum(v => v.Item1)) * reserve, Lang.T("0.#")), Lang.T("-")]);
        t.Notes.Add(reserve > 1
            ? Lang.T("Длины провода + ") + App.Num(s.WireReservePercent, Lang.T("0.#"))
                + Lang.T(" % запаса на подход и заделку. В строке «Итого» оборудование с графически или в «Выборе объектов» отобранной линии уже вычтено.")
            : Lang.T("Длины провода от конца до конца HStpl.PLL; запас на подход к опоре и заделку не добавлен (задайте % запаса в настройках). В строке «Итого» оборудование с графически или в «Выборе объектов» отобранной линии уже вычтено."));
        // supports counts routes without spans whose status equals StringTable.aDr(); each such
        // route also added its own text to removedNotes.
        if (supports > 0)
            t.Notes.Add(StringTable.CiP() + supports + StringTable.Cip());
        t.Notes.AddRange(removedNotes);
        // Summary of removed wire: the route count with its plural ending, the total length, and
        // one "wire — length" item per removed wire key in sorted order.
        if (removed.Count > 0)
            t.Notes.Add(StringTable.CiQ() + removedCount + StringTable.GetString53() + PluralEnding(removedCount)
                + StringTable.GetString223() + App.Num(removed.Values.Sum(), StringTable.qB()) + StringTable.tq()
                + string.Join(Lang.T("; "), from r in removed
                    select r.Key + Lang.T(" — ") + App.Num(r.Value, Lang.T("0.##")) + Lang.T(" м")) + StringTable.Ciq());
        // Any stops at the first route whose own status, or one of whose spans' status, equals
        // StringTable.aDr(). ReadRoute may return null, which the null-conditional comparison
        // treats as no match.
        if (Drawing.AllRoutes(db, tr).Any(i =>
        {
            var r = Drawing.ReadRoute(tr, i, s);
            return r?.Status == StringTable.aDr() || Drawing.Spans(db, tr, i, s).Any(x => x.Status == StringTable.aDr());
        }))
            t.Notes.Add(Lang.T("В длину не входят участки к отдельным ТП (ввод, существующая ТП в смету не включается) и демонтаж (см. ниже)."));
        return t;
    }

    /// <summary>
    /// Russian-style plural ending chosen from the count. Examples: 1 and 21 give "я"; 2, 3, 4 and
    /// 22 give "и"; 5, 11, 12 and 14 give "й", because the last two digits 11–14 fall outside both
    /// patterns.
    /// </summary>
    static string PluralEnding(int p) => p % 10 == 1 && p % 100 != 11 ? Lang.T("я") : p % 10 is >= 2 and <= 4 && p % 100 is < 12 or > 14 ? Lang.T("и") : Lang.T("й");

    /// <summary>Длины проводов по линиям: магистрали, вводы к потребителям, ВРУ, отобранное и фидерные участки.</summary>
    public static (
        SortedDictionary<string, (double Total, double Svc)> Main,
        SortedDictionary<(int Wires, int Section), (double Len, int N)> Branch,
        SortedDictionary<string, (double Len, int N)> Vru,
        int Supports,
        SortedDictionary<string, double> Removed,
        List<string> RemovedNotes,
        SortedDictionary<string, double> FeederBranch,
        int RemovedCount)
        WireLengths(Database db, Transaction tr, ProjectSettings s)
    {
        var main = new SortedDictionary<string, (double, double)>(StringComparer.Ordinal);   // магистраль: всего/для освещения
        var branch = new SortedDictionary<(int, int), (double, int)>();      // ввод к потребителю: провод → длина, вводов
        var vru = new SortedDictionary<string, (double, int)>(StringComparer.CurrentCulture); // ввод ВРУ: провод → длина, вводов
        var feederBranch = new SortedDictionary<string, double>(StringComparer.Ordinal); // провод → длина на ответвлениях
        // svcNow and current are closure state read by the local functions W and Removed. They are
        // set once per route before any of its lengths are recorded.
        var svcNow = false;
        var removed = new SortedDictionary<string, double>(StringComparer.Ordinal);
        // removedIds collects each route that had at least one length filed as removed. Its count
        // becomes RemovedCount.
        var removedIds = new HashSet<ObjectId>(); var current = ObjectId.Null;
        var (supports, removedNotes) = (0, new List<string>());

        // Per route id, Item1 of the overlap value is the length of the route lying inside a cable
        // line. That length is subtracted from the overhead total below.
        var overlaps = Drawing.RouteOverlaps(db, tr, s);
        // Adds a length under one wire key. It goes to feederBranch while the current route is a
        // service branch, and otherwise to main, where the lighting flag also adds the same length
        // to the second value.
        void W(string wire, double len, bool lighting)
        {
            if (svcNow) { feederBranch.TryGetValue(wire, out var f); feederBranch[wire] = f + len; }
            else { main.TryGetValue(wire, out var v); main[wire] = (v.Item1 + len, v.Item2 + (lighting ? len : 0)); }
        }
        // Dispatches a length by status. StringTable.ajD() counts it through W, StringTable.aJm()
        // files it under removed and remembers the current route, and any other status drops it.
        // Negative lengths follow the same path and reduce the totals.
        void Removed(string status, string wire, double len, bool lighting) { if (status == StringTable.ajD()) W(wire, len, lighting); else if (status == StringTable.aJm()) { removed.TryGetValue(wire, out var lx); removed[wire] = lx + len; removedIds.Add(current); } };
        // The first circuit is recorded by the caller. Every further circuit of a multi-circuit
        // route gets the same length under its own wire text, and it is flagged as lighting only
        // when it is the route's lighting circuit.
        void OtherCircuits(string status, double len, RouteInfo route)
        { foreach (var c in route.Circuits.Skip(1)) Removed(status, Drawing.CircuitWireText(route, c.Number, c.Section, s), len, route.Lighting && route.LightingCircuit == c.Number); }
        foreach (var id in Topology.Ordered(db, tr, out _))
        {
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            var route = Drawing.ReadRoute(tr, id, s);
            var spans = Drawing.Spans(db, tr, id, s);
            svcNow = route.ServiceBranch;
            current = id;
            overlaps.TryGetValue(id, out var ovl);
            // The note about a line nested in a cable line is added whenever an overlap exists,
            // with or without spans.
            if (ovl.Item1 > 0) removedNotes.Add($"{Drawing.LineTitle(db, tr, id, s, out _)} (высота {App.Num(route.LengthM, Lang.T("0.#"))} м) вложена в кабельную линию — её длина ({App.Num(ovl.Item1, Lang.T("0.#"))} м) в {Lang.T("линию в лес")} не включена");
            if (spans.Count == 0)
            {
                // Without spans, the whole route length minus the overlap is used, clamped at
                // zero. Example: a 120 m route with a 30 m overlap records 90 m, while a 150 m
                // overlap records 0 m.
                var own = Math.Max(0, route.LengthM - ovl.Item1);
                Removed(route.Status, Drawing.WireText(route, route.Section, s), own, route.Lighting && route.LightingCircuit == 1); OtherCircuits(route.Status, own, route);
                // This only counts the route and adds a note. Whether its length reaches the
                // tables still depends on Removed, which acts only on the two statuses it checks.
                if (route.Status == StringTable.aDr()) { ++supports; removedNotes.Add(Drawing.LineTitle(db, tr, id, s, out _) + Lang.T(" — проектируемый демонтаж (не смета на строительство), длина ") + App.Num(route.LengthM, Lang.T("0.#")) + Lang.T(" м, в таблицу не включена (демонтаж — в разделе 8 КС)")); }
            }
            else
            {
                // The overlap is taken off by recording a negative length under the first span's
                // status and wire. Example: spans of 40 m and 50 m with a 30 m overlap net 60 m
                // for that wire.
                if (ovl.Item1 > 0) { Removed(spans[0].Status, spans[0].WireText, -ovl.Item1, route.Lighting && route.LightingCircuit == 1); OtherCircuits(spans[0].Status, -ovl.Item1, route); }
                foreach (var sp in spans) { Removed(sp.Status, sp.WireText, sp.LengthM, route.Lighting && route.LightingCircuit == 1); OtherCircuits(sp.Status, sp.LengthM, route); }
                var startId = route.SourceId;
                // For a route fed from a source, the Item2 value of the first entry of LinePoles
                // is recorded as an extra length. It uses the route's own status and main-section
                // wire, and it repeats for the other circuits.
                if (!startId.IsNull)   // спуск с первой опоры к источнику
                {
                    var drop = Drawing.LinePoles(db, tr, pl, s)[0].Item2;
                    Removed(route.Status, Drawing.WireText(route, route.Section, s), drop, route.Lighting && route.LightingCircuit == 1);
                    OtherCircuits(route.Status, drop, route);
                }
            }
        }

        // Consumer inputs come from every pole, not per route. Only consumers with a service
        // length, a service section and no SeparateProject flag count. Length is multiplied by
        // Count; for example, 3 consumers at 15 m add 45 m and 3 inputs.
        foreach (var pole in Drawing.ReadPoles(db, tr, null))
            foreach (var c in pole.Consumers.Where(c => c.ServiceLengthM.HasValue))
                if (c.ServiceSection is int ts && !c.SeparateProject)
                { var k = (c.Phases == 3 ? 4 : 2, ts); branch.TryGetValue(k, out var x); branch[k] = (x.Item1 + c.ServiceLengthM.Value * c.Count, x.Item2 + c.Count); }

        // A board branch counts only when BranchLengthM returns a value and the board is attached
        // to a pole. Each branch adds one input under its BranchWire key.
        foreach (var r in DistributionBoard.All(db, tr))
            foreach (var b in DistributionBoard.Branches(r))
                if (DistributionBoard.BranchLengthM(db, tr, r, b, s) is { } blen && r.PoleId is { IsNull: false })
                {
                    var key = DistributionBoard.BranchWire(r, b); vru.TryGetValue(key, out var x);
                    vru[key] = (x.Item1 + blen, x.Item2 + 1);
                }
        return (main, branch, vru, supports, removed, removedNotes, feederBranch, removedIds.Count);
    }

    /// <summary>Провода пролёта по цепям линии.</summary>
    public static string LineWires(RouteInfo route, SpanRecord span, ProjectSettings s) => route.Circuits.Count > 1
        ? string.Join(Lang.T("; "), route.Circuits.Select(c => (c.LineName + Lang.T(". ")
            + (c.Number == 1 ? span.WireText : Drawing.CircuitWireText(route, c.Number, c.Section, s))).Trim()))
        : span.WireText;

    /// <summary>Ведомость опор по линиям: номер, марка, тип, пролёт, провода, установки и особенности.</summary>
    public static DocTable PolesByLine(Database db, Transaction tr, ProjectSettings s)
    {
        var t = new DocTable
        {
            Title = Lang.T("Параметры опор на линиях и установки на опорах"),
            Head = [Lang.T("Опора (длина до следующей), провода"), Lang.T("Марка"),
                Lang.T("Тип"), Lang.T("Длина от предыдущей, м"), Lang.T("Провода под сечения, мм²"),
                Lang.T("Установки (по границе 68 исключения)"), Lang.T("Прочее")],
            Widths = [18, 24, 50, 28, 28, 60, 60],
            Left = [2, 5, 6],
            HeaderHeight = 15
        };
        // byStart, filled by Topology.Ordered, maps pole ids to lists of stems. It is used below
        // to mark poles that carry several lines.
        var allRoutes = Topology.Ordered(db, tr, out var byStart);
        // Boards grouped by the pole they sit on. Boards without a pole are excluded before
        // grouping.
        var vrus = DistributionBoard.All(db, tr).Where(v => !v.PoleId.IsNull).GroupBy(v => v.PoleId).ToDictionary(g => g.Key, g => g.ToList());
        // Poles absent from this map are treated below as having status StringTable.ajD().
        var statuses = States.PoleStatuses(db, tr, s);
        foreach (var id in allRoutes)
        {
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            var route = Drawing.ReadRoute(tr, id, s);
            var own = Drawing.OwnPolesOnRoute(db, tr, pl, s);     // опоры, принадлежащие этой линии
            // Routes with no poles of their own produce neither a heading row nor pole rows.
            if (own.Count == 0) continue;
            // Spans are keyed by their starting pole, so each span must start at a distinct pole
            // for ToDictionary to succeed. A pole that starts no span, such as the last one, gets
            // "-" in the length and wire columns.
            var byId = Drawing.Spans(db, tr, id, s).ToDictionary(x => x.From.Id);
            t.Bold.Add(t.Rows.Count);
            // Bold heading row holding the line title followed by the number of own poles.
            t.Rows.Add([Lang.T("-"), Lang.T("-"), Drawing.LineTitle(db, tr, id, s, out _) + StringTable.CiX() + own.Count, Lang.T("-"), Lang.T("-"), Lang.T("-"), Lang.T("-")]);
            foreach (var (x, _) in own)
            {
                App.Reference.Supports.TryGetValue(x.Mark, out var info);
                byId.TryGetValue(x.Id, out var sp);
                var parts = new List<string>();
                // Only a status other than StringTable.ajD() is printed. When the span leaving the
                // pole has a different status, a "→ далее" note follows, showing either the
                // existing-line text or the short form of that status.
                var status = statuses.TryGetValue(x.Id, out var st) ? st : StringTable.ajD();
                if (status != StringTable.ajD()) parts.Add(LineStatus.Short(status));
                if (sp != null && sp.Status != status) parts.Add(Lang.T("→ далее: ") + (sp.Status == StringTable.ajD() ? Lang.T("существующая ВЛ") : LineStatus.Short(sp.Status)));
                if (x.SectionAfter.HasValue) parts.Add(Lang.T("после этой опоры - участок ") + x.SectionAfter);
                // A byStart entry with exactly one stem is labelled as being on its own line; any
                // other count is printed as the number of lines.
                if (byStart.TryGetValue(x.Id, out var stems)) parts.Add(stems.Count != 1 ? Lang.T("опора на нескольких линиях: ") + stems.Count : Lang.T("на своей линии"));
                if (x.FeedPoint) parts.Add(Lang.T("крепление к существующей опоре (разные линии пересекают опору в её точке)"));
                // The grounding text depends on the pole's support type code. A mark not found in
                // the reference takes the second wording.
                if (x.Installations.Any(i => i.Note == Lang.T("из сцепленных колец"))) parts.Add(App.Reference.Supports.TryGetValue(x.Mark, out var sup) && sup.TypeCode == Lang.T("к") ? Lang.T("установка заземления ЗУ к развилки воздушной") : Lang.T("установка заземления ВЛ"));
                if (x.Grounded) parts.Add(Lang.T("заземливается к опоре ВЛ"));
                var inst = new List<string>();
                if (x.Consumers.Count > 0) inst.Add(Labels.ConnectedText(tr, x, s.HouseLabelStyle));
                // Each board on the pole is listed with its entry kind and wire. The length is
                // appended only when DistributionBoard.LengthM returns one.
                if (vrus.TryGetValue(x.Id, out var vs)) foreach (var v in vs) inst.Add(DistributionBoard.Title(v) + Lang.T(" — ") + (v.Cable ? Lang.T("кабельный ввод") : Lang.T("исходящая воздушная ВЛ")) + Lang.T(": ") + v.WireText + (DistributionBoard.LengthM(db, tr, v, s) is { } vlen ? Lang.T(", ") + App.Num(vlen, Lang.T("0.#")) + Lang.T(" м") : Lang.T("")));
                t.Rows.Add([x.Number, x.Mark, info?.TypeName ?? Lang.T("-"),
                    sp == null ? Lang.T("-") : App.Num(sp.LengthM, Lang.T("0.#")),
                    sp == null ? Lang.T("-") : LineWires(route, sp, s),
                    string.Join(Lang.T("; "), inst), string.Join(Lang.T("; "), parts)]);
            }
        }
        return t;
    }

    /// <summary>Ведомость стрел провеса по пролётам линий для температур из таблиц справочника.</summary>
    public static DocTable Sag(Database db, Transaction tr, ProjectSettings s)
    {
        var reference = App.Reference;
        // Temperature columns come only from the first sag table. Without any sag tables the array
        // is empty and the method returns a header-only table below.
        var temps = reference.SagTables.FirstOrDefault()?.TemperaturesC ?? Array.Empty<double>();
        // Layout: five fixed columns, then one column per temperature, then two closing columns.
        // The widths list mirrors this order, and the last column is left-aligned.
        var head = new List<string> { StringTable.aAr(), StringTable.CJd(), StringTable.YX(), StringTable.Yw(), StringTable.CJE() };
        head.AddRange(temps.Select(TemperatureHead));
        head.Add(StringTable.CJe());
        head.Add(StringTable.Text736());
        var widths = new List<double> { 10, 45, 16, 30, 18 };
        widths.AddRange(temps.Select(_ => 14.0));
        widths.Add(18);
        widths.Add(75);
        var t = new DocTable
        {
            Title = StringTable.CJF(),
            Head = head.ToArray(),
            Widths = widths.ToArray(),
            Left = [1, head.Count - 1],
            HeaderHeight = 15
        };
        // Without an ice setting or temperatures, only the header is produced, with no rows or
        // notes.
        if (s.Ice == null || temps.Length == 0) return t;
        var cols = head.Count;
        var n = 0;
        // These flags are set while rows are built and decide which explanatory notes are added
        // after the loop.
        bool noTable = false, lighting = false, fixedUsed = false, multi = false;

        // Fills one row in the layout above and advances the row number. Example with three
        // temperatures: cols is 10, sags go to indexes 5–7, ice to 8 and the note to 9. The sag
        // delegate receives the temperature index.
        string[] Row(string span, double len, string wire, string table, Func<int, string> sag, string ice, string note)
        {
            var r = new string[cols];
            r[0] = (++n).ToString(App.Ru);
            r[1] = span; r[2] = App.Num(len, StringTable.qB()); r[3] = wire; r[4] = table;
            for (var i = 0; i < temps.Length; i++) r[5 + i] = sag(i);
            r[cols - 2] = ice;
            r[cols - 1] = note;
            return r;
        }

        foreach (var id in Topology.Ordered(db, tr, out _))
        {
            var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            var route = Drawing.ReadRoute(tr, id, s);
            var spans = Drawing.Spans(db, tr, id, s);
            var poles = Drawing.LinePoles(db, tr, pl, s);
            if (poles.Count == 0) continue;
            var title = new string[cols];
            // Heading row with every cell set to StringTable.GetString30() and the line title in
            // column 1.
            for (var i = 0; i < cols; i++) title[i] = StringTable.GetString30();
            title[1] = Drawing.LineTitle(db, tr, id, s, out _);
            t.Bold.Add(t.Rows.Count);
            t.Rows.Add(title);
            // The lighting note is needed only for lighting routes that are not service branches.
            lighting |= route.Lighting && !route.ServiceBranch;
            var tp = FeedChecks.Read(tr, route.SourceId);
            // The extra row for the span from the source's outlet to the first pole appears only
            // when FeedChecks finds the source and that first distance exceeds 5 mm (0.005 m). Its
            // sag depends on the optional KtpOutlet reference value.
            if (tp != null && poles[0].Item2 > 0.005)
            {
                var min = reference.KtpOutlet?.MinSagZeroSpanM is double m
                    ? StringTable.CJf() + App.Num(m, StringTable.tl()) : StringTable.XD();
                t.Rows.Add(Row(tp.Name + StringTable.wV() + poles[0].Item1.Number, poles[0].Item2, Drawing.WireText(route, route.Section, s),
                    reference.KtpOutlet?.MinSagZeroSpanM.HasValue == true ? StringTable.amV() : StringTable.GetString30(),
                    _ => min, StringTable.XD(),
                    reference.KtpOutlet?.MinSagZeroSpanM is double zero
                        ? StringTable.CJg() + App.Num(zero, StringTable.eW()) + StringTable.tq() + reference.KtpOutlet.Source + StringTable.CJH()
                        : StringTable.CJG()));
            }
            foreach (var sp in spans)
            {
                var name = sp.From.Number + StringTable.wV() + sp.To.Number;
                // Spans of multi-circuit routes get a row with combined wire text but no sag
                // values, and they skip the table lookup entirely.
                if (route.Circuits.Count > 1)
                {
                    multi = true;
                    t.Rows.Add(Row(name, sp.LengthM, LineWires(route, sp, s), StringTable.GetString30(), _ => StringTable.XD(), StringTable.XD(),
                        CircuitRules.CircuitsWord(route.Circuits.Count) + StringTable.CJh()));
                    continue;
                }
                // A fixed sag applies only to wires listed as cores, separator and section, and
                // only on service branches or on branch lines whose section has no sag table.
                var listed = reference.BranchSagWires.Contains($"{route.Cores}{StringTable.Pk()}{sp.Section}");
                var noSectionTable = !route.ServiceBranch && !route.StartPoleId.IsNull && reference.SagTables.All(x => x.Section != sp.Section);
                if (reference.BranchSagM is double fixedSag && listed && (route.ServiceBranch || noSectionTable))
                {
                    fixedUsed = true;
                    t.Rows.Add(Row(name, sp.LengthM, sp.WireText, StringTable.CJI(), _ => App.Num(fixedSag, StringTable.tl()), StringTable.XD(),
                        (route.ServiceBranch ? StringTable.CJJ() : $"{StringTable.CJi()}{route.Cores}{StringTable.Pk()}{sp.Section}") + StringTable.CJj()));
                }
                else
                {
                    // When the lookup finds no sag, the row carries the lookup's Reason. The table
                    // name is shown only if a table was matched.
                    var look = reference.Sag(sp.Section, s.Ice, sp.LengthM, true);
                    if (look.SagM == null)
                    {
                        noTable = true;
                        t.Rows.Add(Row(name, sp.LengthM, sp.WireText, look.Table is null ? StringTable.GetString30() : StringTable.CJK() + look.Table.Table,
                            _ => StringTable.XD(), StringTable.XD(), look.Reason));
                    }
                    else
                        t.Rows.Add(Row(name, sp.LengthM, sp.WireText, StringTable.CJK() + look.Table.Table, i => App.Num(look.SagM[i], StringTable.tl()),
                            look.IceM is double ice ? App.Num(ice, StringTable.tl()) : StringTable.XD(), StringTable.GetString30()));
                }
            }
        }
        // The first two notes are always added once rows can exist; the rest depend on the flags
        // set in the loop and on the BranchSagM reference value.
        t.Notes.Add(StringTable.CJk() + s.Ice + StringTable.CJL());
        t.Notes.Add(StringTable.CJl());
        if (reference.BranchSagM is double branchSag)
            t.Notes.Add(StringTable.CJM() + string.Join(StringTable.GetString223(), reference.BranchSagWires) + StringTable.CJm()
                + App.Num(branchSag, StringTable.eW()) + StringTable.CJN() + reference.BranchSagSource + StringTable.Oj()
                + (fixedUsed ? StringTable.GetString30() : StringTable.CJn()));
        if (lighting) t.Notes.Add(StringTable.CJO());
        if (noTable) t.Notes.Add(StringTable.CJo());
        if (multi) t.Notes.Add(StringTable.CJP());
        return t;
    }

    /// <summary>
    /// Sign prefix followed by the absolute value and a unit suffix. Example: -40 becomes
    /// StringTable.Text1010() + "40" + StringTable.YM(), and 0 takes StringTable.GetString30() as
    /// its prefix.
    /// </summary>
    static string TemperatureHead(double p) =>
        (p > 0 ? StringTable.Text1012() : p < 0 ? StringTable.Text1010() : StringTable.GetString30())
        + App.Num(Math.Abs(p), StringTable.eW()) + StringTable.YM();

    /// <summary>Первые опоры линий, отходящих от источника.</summary>
    public static HashSet<ObjectId> AirExitFirstPoles(Database db, Transaction tr, ProjectSettings s)
    {
        // For each route fed from a source, the own pole with the smallest Item2 is taken. When a
        // route has no own poles, FirstOrDefault yields a default tuple whose Item1 is null, and
        // that route is skipped.
        var poles = new HashSet<ObjectId>();
        foreach (var id in Drawing.AllRoutes(db, tr))
        {
            var route = Drawing.ReadRoute(tr, id, s);
            if (route == null || route.SourceId.IsNull) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) continue;
            var first = Drawing.OwnPolesOnRoute(db, tr, pl, s).OrderBy(x => x.Item2).FirstOrDefault().Item1;
            if (first != null) poles.Add(first.Id);
        }
        return poles;
    }

    /// <summary>Число концов кабельных линий на каждой опоре.</summary>
    public static Dictionary<ObjectId, int> CableEnds(Database db, Transaction tr)
    {
        // Each cable line adds max(1, Parallel) to every end that PoleEnd resolves. Example: a
        // line with Parallel 2 between two poles adds 2 at each, and Parallel 0 still counts as 1.
        var ends = new Dictionary<ObjectId, int>();
        foreach (var line in CableLayout.AllLines(db, tr))
            foreach (var id in new[] { line.StartId, line.EndId })
                if (CableLayout.PoleEnd(tr, id) != null)
                    ends[id] = ends.TryGetValue(id, out var v) ? v + Math.Max(1, line.Parallel) : Math.Max(1, line.Parallel);
        return ends;
    }

    /// <summary>Установки, добавляемые на опору автоматически: выход с источника, светильник, кабельные концы.</summary>
    public static List<(string, int)> AutoInstallations(PoleRecord pole, Dictionary<ObjectId, int> cableEnds, List<string>? notes = null, ICollection<ObjectId>? airExitFirst = null)
    {
        // Three independent checks may each add one installation: the source exit, the lamp, and
        // the cable-end fitting. notes collects problems only when the caller passes a list.
        var list = new List<(string, int)>();
        // The exit installation is added for first poles unless it is switched off on the pole,
        // already present without the StringTable.bQR() note, or missing from the reference.
        if (airExitFirst != null && airExitFirst.Contains(pole.Id) && !pole.InstallationsOff.Contains(StringTable.bqC())
            && !pole.Installations.Any(i => i.Key == StringTable.bQq() && i.Note != StringTable.bQR())
            && App.Reference.Installations.ContainsKey(StringTable.bQq()))
            list.Add((StringTable.bQq(), 1));
        // The lamp installation is skipped when the pole already has any of the six listed
        // installation keys.
        if (pole.Lamp && !pole.Installations.Any(i => i.Key == StringTable.bQW() || i.Key == StringTable.bRo() || i.Key == StringTable.DuN()
                || i.Key == StringTable.Dun() || i.Key == StringTable.DuO() || i.Key == StringTable.Duo()))
            list.Add((Lighting.InstallationKey(pole), 1));
        if (cableEnds.TryGetValue(pole.Id, out var ends)
            && !pole.Installations.Any(i => i.Key == StringTable.aoC() || i.Key == StringTable.CJp() || i.Key == StringTable.CJQ()))
        {
            App.Reference.Supports.TryGetValue(pole.Mark, out var support);
            // A cable-end key exists only for supports with type code StringTable.QZ() and 1, 2 or
            // 3 circuits. Any other mark, or a mark not found in the reference, leads to the final
            // note instead.
            var key = support?.TypeCode == StringTable.QZ()
                ? support.Circuits switch { 1 => StringTable.aoC(), 2 => StringTable.CJp(), 3 => StringTable.CJQ(), _ => null }
                : null;
            if (key != null && App.Reference.Installations.ContainsKey(key))
            {
                // The single-circuit key is counted once per cable end. The multi-circuit keys are
                // counted once, and a note is added when the ends exceed or fall short of the
                // support's circuits; for example, 3 ends on a 2-circuit support adds the first
                // note.
                list.Add((key, key == StringTable.aoC() ? ends : 1));
                if (key != StringTable.aoC() && ends > support!.Circuits)
                {
                    notes?.Add($"{StringTable.qr()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.CJq()}{ends}{StringTable.CJR()}{key}{StringTable.CJr()}{support.Circuits}{StringTable.CJS()}");
                }
                else if (key != StringTable.aoC() && ends < support!.Circuits && notes != null)
                    notes.Add($"{StringTable.qr()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.CJs()}{ends}{StringTable.Ft()}{support.Circuits}{StringTable.CJT()}{key}{StringTable.CJt()}{support.Circuits}{StringTable.CJU()}");
            }
            else
                notes?.Add($"{StringTable.qr()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.CJu()}");
        }
        return list;
    }

    /// <summary>Сечения проводов у опор: своих линий, чужих линий и число жил своей линии.</summary>
    internal static (Dictionary<ObjectId, List<int>> Main, Dictionary<ObjectId, List<int>> Branch, Dictionary<ObjectId, int> Cores) PoleSections(Database db, Transaction tr, ProjectSettings s)
    {
        // main holds sections of spans belonging to the pole's own route, branch holds sections of
        // other routes' spans touching the pole, and cores holds the own route's core count. Lists
        // keep duplicates, one entry per span end.
        var main = new Dictionary<ObjectId, List<int>>();
        var branch = new Dictionary<ObjectId, List<int>>();
        var cores = new Dictionary<ObjectId, int>();
        try
        {
            foreach (var id in Drawing.AllRoutes(db, tr))
            {
                var route = Drawing.ReadRoute(tr, id, s);
                if (route == null) continue;
                foreach (var sp in Drawing.Spans(db, tr, id, s))
                {
                    // A span without a Sections array falls back to its single Section.
                    var sections = sp.Sections.Length != 0 ? sp.Sections : new[] { sp.Section };
                    foreach (var pole in new[] { sp.From, sp.To })
                    {
                        var map = pole.RouteId == id ? main : branch;
                        if (!map.TryGetValue(pole.Id, out var list)) map[pole.Id] = list = new List<int>();
                        list.AddRange(sections);
                        if (pole.RouteId == id) cores[pole.Id] = route.Cores;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged, and the maps gathered so far are still returned.
            ErrorLog.Note(ex, StringTable.CJV(), StringTable.CJv());
        }
        return (main, branch, cores);
    }

    /// <summary>Строки спецификации по опорам: установки, вводы, учёт и заземление.</summary>
    public static List<PoleEntry> Entries(Database db, Transaction tr, IEnumerable<PoleRecord> poles, ProjectSettings s, List<string>? notes = null)
    {
        // All lookups are computed once for the whole batch of poles before the loop.
        var vrus = DistributionBoard.All(db, tr).Where(v => !v.PoleId.IsNull).GroupBy(v => v.PoleId).ToDictionary(g => g.Key, g => g.ToList());
        var entries = new List<PoleEntry>();
        var groundKey = App.Reference.PoleGroundKey(s.GroundElectrode);
        var noGround = new List<string>();
        var branchRoutes = new Dictionary<ObjectId, bool>();
        var cableEnds = CableEnds(db, tr);
        var airExit = AirExitFirstPoles(db, tr, s);
        var statuses = States.PoleStatuses(db, tr, s);
        var skipped = new List<string>();
        var (mainSections, branchSections, cores) = PoleSections(db, tr, s);
        foreach (var pole in poles)
        {
            // Poles whose status differs from StringTable.ajD() get no entry. They are listed in a
            // note capped at 12 names.
            if (statuses.TryGetValue(pole.Id, out var status) && status != StringTable.ajD())
            {
                skipped.Add(StringTable.VQ() + pole.Number + StringTable.mW() + LineStatus.Short(status));
                continue;
            }
            var entry = pole.ToEntry(s.Ice);
            if (mainSections.TryGetValue(pole.Id, out var ms)) entry.Options.MainSections = ms;
            if (branchSections.TryGetValue(pole.Id, out var bs)) entry.Options.BranchSections = bs;
            if (cores.TryGetValue(pole.Id, out var coreCount)) entry.Options.Cores = coreCount;
            if (!pole.RouteId.IsNull && !pole.RouteId.IsErased)
            {
                // Route branch flags are cached per route id, so ReadRoute runs once per route. A
                // route counts as a branch when it has a start pole.
                if (!branchRoutes.TryGetValue(pole.RouteId, out var isBranch))
                    branchRoutes[pole.RouteId] = isBranch = Drawing.ReadRoute(tr, pole.RouteId, s) is { } route && !route.StartPoleId.IsNull;
                entry.Branch = isBranch;
            }
            // Grounded poles get the electrode installation with at least one electrode. When the
            // reference has no key for the electrode setting, the pole number is collected for a
            // combined note.
            if (pole.Grounded)
            {
                if (groundKey != null) entry.Installations.Add((groundKey, Math.Max(1, s.GroundElectrodes)));
                else noGround.Add(pole.Number);
            }
            // A pole whose support type code is StringTable.aFF() takes no inlet installation in
            // AddEntry and is passed to MeterCabinets.Build.
            var servicePole = App.Reference.Supports.TryGetValue(pole.Mark, out var support) && support.TypeCode == StringTable.aFF();
            var cabinetAbonents = new List<MeterAbonent>();

            // Adds the wall entry, unless the meter place is StringTable.Wn(), and the inlet
            // fitting for one input. The air variant text is used only for a non-empty variant. A
            // missing wall key becomes a note instead.
            void AddEntry(int wires, int section, int count, string who, string meter, string variant = "")
            {
                var air = App.Reference.AirEntries.FirstOrDefault(a => a.Item1 == variant && variant.Length > 0).Item2;
                var airText = air != null && air.Length > 0 ? StringTable.GetString223() + air : StringTable.GetString30();
                if (MeterKinds.Place(meter) != StringTable.Wn())
                {
                    var key = App.Reference.WallEntryKey(wires, section, variant);
                    if (key != null) entry.Installations.Add((key, count));
                    else notes?.Add($"{StringTable.qr()}{pole.Number}{StringTable.CKF()}{wires}{StringTable.Pk()}{section}{airText}{StringTable.Text710()}{who}{StringTable.CKf()}");
                }
                var inlet = wires == 4 ? StringTable.CKg() : StringTable.CKG();
                if (!servicePole && MeterKinds.Place(meter) != StringTable.aiV() && App.Reference.Installations.ContainsKey(inlet))
                    entry.Installations.Add((inlet, count));
            }

            // A meter of kind StringTable.adt() becomes an assembly copied from the reference,
            // with quantities multiplied by count and a phase suffix on names; without reference
            // rows it becomes a plain installation. Cabinet meters are only collected here; other
            // meter kinds add nothing.
            void AddMeter(string meter, int phases, int count, string who, bool cable = false)
            {
                if (meter == StringTable.adt())
                {
                    if (App.Reference.Installations.TryGetValue(StringTable.adt(), out var meterInfo) && meterInfo.Rows.Count > 0)
                    {
                        var copy = new InstallationInfo { Key = StringTable.GetString30(), Title = meterInfo.Title, Kind = meterInfo.Kind, InstalledOn = meterInfo.InstalledOn, Note = meterInfo.Note, Source = meterInfo.Source };
                        foreach (var row in meterInfo.Rows)
                            copy.Rows.Add(new InstallationRow
                            {
                                Group = row.Group, Pos = row.Pos, Designation = row.Designation,
                                Name = row.Name + (phases == 3 ? StringTable.CKh() : StringTable.CKH()),
                                Qty = row.Qty * count, Unit = row.Unit, MassKg = row.MassKg, Note = row.Note
                            });
                        entry.Assemblies.Add(copy);
                        return;
                    }
                    entry.Installations.Add((StringTable.adt(), count));
                    return;
                }
                if (MeterKinds.IsCabinet(meter))
                    for (var i = 0; i < count; i++)
                        cabinetAbonents.Add(new MeterAbonent { Phases = phases == 3 ? 3 : 1, Cable = cable, Kind = meter, Who = who });
            }

            // Automatic installations are added first so that the loop below can turn those of
            // kind StringTable.CJW() into assemblies.
            entry.Installations.AddRange(AutoInstallations(pole, cableEnds, notes, airExit));
            // The loop walks backwards so RemoveAt does not shift entries that are still
            // unvisited. Each matching note text is added only once across all poles.
            if (cableEnds.ContainsKey(pole.Id))
                for (var i = entry.Installations.Count - 1; i >= 0; i--)
                    if (App.Reference.Installations.TryGetValue(entry.Installations[i].Item1, out var info) && info.Kind == StringTable.CJW())
                    {
                        entry.Assemblies.Add(SpecBuilder.WithoutCableJoints(info, entry.Installations[i].Item2));
                        entry.Installations.RemoveAt(i);
                        var note = $"{StringTable.qr()}{pole.Number}{StringTable.CJw()}{StringTable.aMY()}{StringTable.CJX()}{info.Sheet}{StringTable.CJx()}";
                        if (notes != null && !notes.Contains(note)) notes.Add(note);
                    }
            if (vrus.TryGetValue(pole.Id, out var boards))
                foreach (var board in boards)
                {
                    // Overhead boards add one entry per branch. Cable boards add a single
                    // cable-entry installation unless their meter place is StringTable.Wn().
                    if (!board.Cable)
                    {
                        foreach (var b in DistributionBoard.Branches(board))
                            AddEntry(b.Cores, b.Section, 1, DistributionBoard.Title(board) + (b.Title.Length > 0 ? StringTable.GetString223() + b.Title : StringTable.GetString30()), board.Meter, board.CableEntry);
                    }
                    else if (MeterKinds.Place(board.Meter) != StringTable.Wn())
                    {
                        var key = App.Reference.CableEntryKey(board.CableEntry);
                        if (key != null) entry.Installations.Add((key, 1));
                        else notes?.Add($"{StringTable.qr()}{pole.Number}{StringTable.CJY()}{DistributionBoard.Title(board)}{StringTable.CJy()}");
                    }
                    foreach (var (phases, title) in DistributionBoard.MeterNodes(board))
                        AddMeter(board.Meter, phases, 1, DistributionBoard.Title(board) + (title.Length > 0 ? StringTable.GetString223() + title : StringTable.GetString30()), board.Cable);
                    // The entry ground becomes a quantity-based assembly when GroundDevice returns
                    // quantities and the reference has the key, and otherwise a single
                    // installation.
                    var entryGround = App.Reference.EntryGroundKey(board.EntryGround);
                    if (entryGround != null)
                    {
                        var quantities = GroundDevice.Of(db, tr, s, board.Id);
                        if (quantities != null && App.Reference.Installations.TryGetValue(entryGround, out var groundInfo))
                            entry.Assemblies.Add(GroundDevice.Assembly(groundInfo, quantities));
                        else
                            entry.Installations.Add((entryGround, 1));
                    }
                }
            // Consumers in a separate project are skipped. Count is raised to at least 1, the
            // entry is added only with a service section, and a meter is added for every remaining
            // consumer.
            foreach (var c in pole.Consumers.Where(c => !c.SeparateProject))
            {
                if (c.ServiceSection.HasValue)
                    AddEntry(c.Phases == 3 ? 4 : 2, c.ServiceSection.Value, Math.Max(1, c.Count), ConsumerText.KindName(c.Kind), c.Meter, StringTable.GetString30());
                AddMeter(c.Meter, c.Phases, Math.Max(1, c.Count), ConsumerText.KindName(c.Kind));
            }
            // Cabinet meters from boards and consumers on this pole are built together once the
            // whole pole has been processed.
            if (cabinetAbonents.Count > 0)
                entry.Assemblies.AddRange(MeterCabinets.Build(App.Reference, cabinetAbonents, servicePole, pole.Number, notes));
            entries.Add(entry);
        }
        if (noGround.Count > 0)
            notes?.Add($"{StringTable.CJZ()}{noGround.Count}{StringTable.CJz()}{string.Join(StringTable.GetString223(), noGround.Take(12))}{(noGround.Count > 12 ? StringTable.mt() : StringTable.GetString30())}{StringTable.CjA()}");
        if (skipped.Count > 0)
            notes?.Add($"{StringTable.Cja()}{skipped.Count}{StringTable.mV()}{string.Join(StringTable.GetString223(), skipped.Take(12))}{(skipped.Count > 12 ? StringTable.mt() : StringTable.GetString30())}{StringTable.dd()}");
        return entries;
    }

    /// <summary>Таблицы расчёта.</summary>
    public static List<DocTable> Calc(List<CalcResult> results, ProjectSettings s, bool full = false) =>
        CalcParts(results, s, full).Select(p => p.Table).ToList();

    /// <summary>Таблицы расчёта с их заголовком и разделом; без full сводки по линиям собираются в таблицу по источнику.</summary>
    public static List<(string Heading, string Section, DocTable Table)> CalcParts(List<CalcResult> results, ProjectSettings s, bool full = false)
    {
        var parts = new List<(string Heading, string Section, DocTable Table)>();
        // section holds the heading of the most recent block starting with StringTable.Rr() or
        // StringTable.xK(). Blocks without a Head only update it.
        var section = StringTable.GetString30();
        // Maps a section heading (StringTable.Rr() + line name) to the first result of kind
        // StringTable.xx() for that line.
        var lines = results.Where(r => r.Kind == StringTable.xx()).GroupBy(r => StringTable.Rr() + r.LineName).ToDictionary(g => g.Key, g => g.First());
        var sources = new HashSet<string>();
        // KlCovered is static and shared, so it is cleared here so that it reflects only the
        // source tables built in this call.
        KlCovered.Clear();
        foreach (var block in Commands.CalcReport(results, s, full, true))
        {
            if (block.Heading.StartsWith(StringTable.Rr(), StringComparison.Ordinal) || block.Heading.StartsWith(StringTable.xK(), StringComparison.Ordinal))
                section = block.Heading;
            if (block.Head == null) continue;
            // In compact mode, the two per-line table kinds are replaced by one SourceTable per
            // source. The sources set keeps later lines of the same source from adding it again.
            if (!full && (block.Heading == StringTable.YN() || block.Heading == StringTable.YT()) && lines.TryGetValue(section, out var line))
            {
                if (sources.Add(line.SourceId) && SourceTable(results, line.SourceId, s) is { } src)
                    parts.Add((StringTable.YN(), src.Name, Compact(src.Table)));
            }
            else
            {
                // Otherwise the block is kept with section in its title, and only tables of
                // heading StringTable.YN() are compacted.
                var table = BlockTable(block, block.Heading + StringTable.FM() + section);
                parts.Add((block.Heading, section, block.Heading == StringTable.YN() ? Compact(table) : table));
            }
        }
        return parts;
    }

    /// <summary>Сводная таблица участков всех линий одного источника по секциям шин.</summary>
    internal static (string Name, DocTable Table)? SourceTable(List<CalcResult> results, string sourceId, ProjectSettings s)
    {
        // Normal results exclude post-emergency ones. With none left there is no table, and
        // KlCovered is not touched.
        var all = results.Where(r => r.Kind == StringTable.xx() && r.SourceId == sourceId).ToList();
        var normal = all.Where(r => !r.PostEmergency).ToList();
        if (normal.Count == 0) return null;
        // The source name is the text of the first normal line name starting four characters past
        // the StringTable.Qv() marker. When the marker is absent or at position 0,
        // StringTable.sY() is used.
        var at = normal[0].LineName.IndexOf(StringTable.Qv(), StringComparison.Ordinal);
        var source = at > 0 ? normal[0].LineName.Substring(at + 4) : StringTable.sY();
        var name = StringTable.CjB() + source;
        var head = new List<string>
        {
            StringTable.Cjb(), StringTable.CjC(), StringTable.YB(), StringTable.xz(), StringTable.Yg(), StringTable.Xa(), StringTable.XB(),
            StringTable.wN(), StringTable.Yi(), StringTable.Yk(), StringTable.YL(),
            App.Num(s.ShortCircuitTempC, StringTable.eW()) + StringTable.YM(), StringTable.Ym(), StringTable.bCT()
        };
        // Group spans 4+3+2+2+2+1 total 14, matching the 14 header columns, so Compact and Append
        // can lay groups over the columns.
        var groups = new List<(string, int)>
        {
            (StringTable.Ss(), 4), (StringTable.YG(), 3), (StringTable.YI(), 2), (StringTable.Yj(), 2), (StringTable.Yl(), 2), (StringTable.GetString30(), 1)
        };
        var rows = new List<string[]>();
        var sections = new HashSet<int>();
        var reserveUsed = false;
        var extraBranches = false;
        var buses = normal.GroupBy(r => r.BusSection).OrderBy(g => g.Key).ToList();
        // Bus heading rows appear when the source has several bus sections, or when its id occurs
        // more than once among the substations.
        var splitBuses = buses.Count > 1 || NetCalc.Substations.Count(x => x.Id == sourceId) > 1;
        KlCovered[name] = all.Select(r => StringTable.Rr() + r.LineName).ToList();
        foreach (var bus in buses)
        {
            if (splitBuses)
            {
                sections.Add(rows.Count);
                var title = new string[head.Count];
                for (var i = 0; i < title.Length; i++) title[i] = StringTable.GetString30();
                title[0] = StringTable.Cjc() + bus.Key;
                rows.Add(title);
            }
            foreach (var line in bus.OrderBy(x => BaseLine(x.LineName), NaturalComparer.Instance))
            {
                // Post-emergency variants of a line are those whose name starts with the line name
                // followed by StringTable.mW().
                var post = all.Where(x => x.PostEmergency && x.LineName.StartsWith(line.LineName + StringTable.mW(), StringComparison.Ordinal)).ToList();
                // A line with idle text that has variants is shown only by the first segment of
                // its first variant, marked with StringTable.ya(). Other lines list every segment
                // in tree order.
                var useReserve = line.IdleText.Length > 0 && post.Count > 0;
                var segs = OrderedSegments(useReserve ? post[0] : line);
                if (segs.Count == 0) continue;
                reserveUsed |= useReserve;
                for (var i = 0; i < (useReserve ? 1 : segs.Count); i++)
                {
                    var seg = segs[i];
                    // The first row carries the base line name. Later rows describe the segment as
                    // the last part of its start name plus its end. A zero-load segment whose end
                    // id contains '@' gets the StringTable.Cjd() suffix, which a note later
                    // explains.
                    rows.Add(i == 0
                        ? SegmentRow(BaseLine(line.LineName) + (useReserve ? StringTable.ya() : StringTable.GetString30()), seg.ToName, seg, line.ReserveName)
                        : SegmentRow(StringTable.GetString30(), StringTable.BaD() + LastPart(seg.FromName) + StringTable.CjD() + seg.ToName
                            + (IsZeroLoad(seg) && seg.ToId.IndexOf('@') >= 0 ? StringTable.Cjd() : StringTable.GetString30()), seg, StringTable.GetString30()));
                }
                if (!useReserve)
                    foreach (var alt in post)
                    {
                        var first = OrderedSegments(alt).FirstOrDefault();
                        // A variant row is added only when its first-segment load differs by more
                        // than max(0.01, 0.5 %) kW. Example: 20 kW against 20.15 kW gives a
                        // tolerance of 0.1 and a difference of 0.15, so a row is added.
                        if (first != null && Math.Abs(first.Load.Kw - segs[0].Load.Kw) > Math.Max(0.01, 0.005 * Math.Abs(segs[0].Load.Kw)))
                        {
                            rows.Add(SegmentRow(StringTable.GetString30(), alt.LineName.Substring(line.LineName.Length).Trim(' ', '—'), first, StringTable.GetString30()));
                            extraBranches = true;
                        }
                    }
            }
        }
        var notes = new List<string> { StringTable.CjE() };
        if (normal.Any(r => r.ReserveName.Length > 0)) notes.Add(StringTable.Cje());
        if (reserveUsed) notes.Add(StringTable.CjF());
        if (rows.Any(r => r[1].EndsWith(StringTable.Cjd(), StringComparison.Ordinal))) notes.Add(StringTable.Cjf());
        if (extraBranches) notes.Add(StringTable.CjG());
        return (name, new DocTable
        {
            Title = StringTable.Cjg() + source,
            Head = head.ToArray(),
            Rows = rows,
            Widths = head.Select(_ => 15.0).ToArray(),
            Left = [0, 1],
            HeaderHeight = 12,
            Groups = groups,
            Sections = sections,
            Bold = new HashSet<int>(sections),
            Notes = notes
        });
    }

    /// <summary>Убирает пустые и одинаковые во всех строках столбцы (выносит их в заметки) и подбирает ширины под лист.</summary>
    internal static DocTable Compact(DocTable t)
    {
        // Section rows are excluded so that their titles do not count as column values.
        var data = Enumerable.Range(0, t.Rows.Count).Where(i => !t.Sections.Contains(i)).Select(i => t.Rows[i]).ToList();
        var drop = new HashSet<int>();
        var notes = new List<string>();
        // Column 0 is never dropped. Other columns are dropped when every data row is blank there,
        // which requires at least one data row.
        for (var c = 1; c < t.Head.Length; c++)
            if (data.Count > 0 && data.All(r => IsBlank(Cell(r, c)))) drop.Add(c);
        int Col(string name) => Array.FindIndex(t.Head, h => h == name);
        var reserveCol = Col(StringTable.YK());
        // The reserve column is always dropped when present.
        if (reserveCol >= 0) drop.Add(reserveCol);
        var mx = Col(StringTable.YH());
        // A column with at most one distinct non-blank value is dropped. A single value is turned
        // into a note whose wording depends on whether it starts with StringTable.Cjh().
        if (mx >= 0 && !drop.Contains(mx))
        {
            var values = data.Select(r => Cell(r, mx)).Where(v => !IsBlank(v)).Distinct().ToList();
            if (values.Count <= 1)
            {
                drop.Add(mx);
                if (values.Count == 1)
                    notes.Add(StringTable.CjH() + (values[0].StartsWith(StringTable.Cjh(), StringComparison.Ordinal) ? StringTable.xE() : StringTable.xd()) + StringTable.GetString203());
            }
        }
        var cosCol = Col(StringTable.Xa());
        var sCol = Col(StringTable.XB());
        var pCol = Col(StringTable.Yg());
        var cos = StringTable.GetString30();
        // The same single-value rule applies to the power-factor column, but its value is kept for
        // the combined note below.
        if (cosCol >= 0)
        {
            var values = data.Select(r => Cell(r, cosCol)).Where(v => !IsBlank(v)).Distinct().ToList();
            if (values.Count <= 1)
            {
                drop.Add(cosCol);
                cos = values.Count == 1 ? values[0] : StringTable.GetString30();
            }
        }
        // S is dropped when, in every row, it is within 0.5 % of P (for example 10.03 against 10).
        // Rows where P is not a positive number pass only if S is blank or not a number.
        var sameAsP = sCol >= 0 && pCol >= 0 && data.All(r =>
        {
            if (ParseNumber(Cell(r, sCol)) is double sv && ParseNumber(Cell(r, pCol)) is double pv && !(pv <= 1e-9))
                return Math.Abs(sv - pv) / pv < 0.005;
            return IsBlank(Cell(r, sCol)) || !ParseNumber(Cell(r, sCol)).HasValue;
        });
        if (sameAsP) drop.Add(sCol);
        if (cos.Length > 0) notes.Add(StringTable.CjI() + cos + (sameAsP ? StringTable.Cji() : StringTable.GetString203()));
        else if (sameAsP) notes.Add(StringTable.CjJ());
        var keep = Enumerable.Range(0, t.Head.Length).Where(i => !drop.Contains(i)).ToList();
        // Headers are renamed through HeadAlias, while Col keeps searching the original t.Head.
        var head = t.Head.Select(HeadAlias).ToArray();
        var ikCol = Col(StringTable.Yi());
        // Short-circuit values are floored to whole numbers in the input table's own row arrays,
        // for example 1234.9 becomes 1234. The data list is rebuilt afterwards.
        if (ikCol >= 0)
            foreach (var row in t.Rows)
                if (ikCol < row.Length && ParseNumber(row[ikCol] ?? StringTable.GetString30()) is double ik)
                    row[ikCol] = Math.Floor(ik + 1e-9).ToString(StringTable.GetString342(), CultureInfo.InvariantCulture);
        data = Enumerable.Range(0, t.Rows.Count).Where(i => !t.Sections.Contains(i)).Select(i => t.Rows[i]).ToList();
        List<(string, int)>? groups = null;
        // Groups are recounted over the kept columns. Groups with nothing kept disappear, a
        // multi-column group reduced to one column loses its name, and a StringTable.Yj() group
        // with at most two kept columns is renamed.
        if (t.Groups != null)
        {
            groups = new List<(string, int)>();
            var start = 0;
            foreach (var (name, span) in t.Groups)
            {
                var kept = Enumerable.Range(start, span).Count(i => !drop.Contains(i));
                if (kept > 0)
                    groups.Add((kept == 1 && span > 1 ? StringTable.GetString30()
                        : name.StartsWith(StringTable.Yj(), StringComparison.Ordinal) && kept <= 2 ? StringTable.BtM() : name, kept));
                start += span;
            }
        }
        var why = new List<string>();

        // Width is 3 plus the estimated width of the wider of the longest header word and the
        // longest cell value. Cells are split into words only in the wrapping columns. Each choice
        // is recorded in why.
        double ColumnWidth(int c)
        {
            var headWord = Words(head[c]).OrderByDescending(TextWidth).FirstOrDefault() ?? StringTable.GetString30();
            var wrap = c == 0 || head[c] == StringTable.Ya() || head[c] == StringTable.YB() || head[c] == StringTable.CjC();
            var cellWord = data.Select(r => Cell(r, c)).SelectMany(v => wrap ? Words(v) : new[] { v })
                .OrderByDescending(TextWidth).FirstOrDefault() ?? StringTable.GetString30();
            var widest = TextWidth(headWord) >= TextWidth(cellWord) ? headWord : cellWord;
            why.Add($"{head[c]}{StringTable.mV()}{Math.Round(TextWidth(widest) + 3, 1)}{StringTable.mT()}{widest}{StringTable.lx()}");
            return TextWidth(widest) + 3;
        }

        var widths = keep.Select(ColumnWidth).ToArray();
        // When a group label needs more than its columns provide, the deficit is spread evenly.
        // Example: need 40, have 30, two columns, so each column grows by 5.
        if (groups != null)
        {
            var at = 0;
            foreach (var (name, span) in groups)
            {
                var need = Words(name).Select(TextWidth).DefaultIfEmpty(0).Max() + 3;
                var have = Enumerable.Range(at, span).Sum(i => widths[i]);
                if (name.Length > 0 && need > have)
                {
                    for (var i = at; i < at + span; i++) widths[i] += (need - have) / span;
                    why.Add($"{StringTable.Cjj()}{name}{StringTable.CjK()}{Math.Round(need - have, 1)}");
                }
                at += span;
            }
        }
        // Up to 185 the widths are scaled to 185 for portrait, and up to 395 they are scaled to
        // 395 for landscape. Above 395 they are left unchanged. Example: 150 scales by 185/150,
        // and 300 scales to 395.
        var total = widths.Sum();
        var portrait = total <= 185.000001;
        var target = portrait ? 185 : Math.Max(total, 395);
        if (total <= 395.000001)
            for (var i = 0; i < widths.Length; i++) widths[i] *= target / total;
        var current = SheetRules.Current;
        // The sheet rules copy the current margins and stamps but set the page to 210 or 420 mm
        // wide to match the chosen orientation. Without current rules no sheet is attached.
        var sheet = current == null ? null : new SheetRules
        {
            WidthMm = portrait ? 210 : 420,
            HeightMm = 297,
            Left = current.Left,
            Right = current.Right,
            Top = current.Top,
            Bottom = current.Bottom,
            StampFirst = current.StampFirst,
            StampNext = current.StampNext,
            GapMm = current.GapMm,
            SpecHeaderMm = current.SpecHeaderMm
        };
        var rows = new List<string[]>();
        var sections = new HashSet<int>();
        var bold = new HashSet<int>();
        // Rows are rebuilt over the kept columns. Section rows keep only their first cell, and
        // section and bold indexes are remapped to the new row positions.
        for (var r = 0; r < t.Rows.Count; r++)
        {
            if (t.Sections.Contains(r))
            {
                sections.Add(rows.Count);
                var title = new string[keep.Count];
                for (var i = 0; i < title.Length; i++) title[i] = StringTable.GetString30();
                title[0] = Cell(t.Rows[r], 0);
                rows.Add(title);
            }
            else
                rows.Add(keep.Select(c => Cell(t.Rows[r], c)).ToArray());
            if (t.Bold.Contains(r)) bold.Add(rows.Count - 1);
        }
        // The first note starting with StringTable.Duq() becomes the bold line, cut at
        // StringTable.Cjk() when found. Notes starting with StringTable.Dur() are removed, and the
        // rest get a text replacement.
        var boldLine = t.Notes.FirstOrDefault(x => x.StartsWith(StringTable.Duq(), StringComparison.Ordinal)) ?? StringTable.GetString30();
        var rest = t.Notes.Where(x => x != boldLine && !x.StartsWith(StringTable.Dur(), StringComparison.Ordinal))
            .Select(x => x.Replace(StringTable.YR(), StringTable.DuR())).ToList();
        if (boldLine.Length > 0)
        {
            var cut = boldLine.IndexOf(StringTable.Cjk(), StringComparison.Ordinal);
            if (cut > 0) boldLine = boldLine.Substring(0, cut);
        }
        // Left indexes of dropped columns are removed and the rest remapped. MinWidthMm keeps the
        // width total before scaling.
        return new DocTable
        {
            Title = t.Title,
            Head = keep.Select(i => head[i]).ToArray(),
            Rows = rows,
            Widths = widths,
            Left = t.Left.Where(i => !drop.Contains(i)).Select(i => keep.IndexOf(i)).ToArray(),
            HeaderHeight = t.HeaderHeight,
            Groups = groups,
            Sections = sections,
            Bold = bold,
            Notes = notes.Concat(rest).ToList(),
            Sheet = sheet,
            TitleHeight = 2.5,
            BoldLine = boldLine,
            MinWidthMm = total,
            MinWidthWhy = string.Join(StringTable.Fc(), why)
        };
    }

    static string HeadAlias(string p) =>
        p == StringTable.xz() ? StringTable.DuP() : p == StringTable.YC() ? StringTable.Dup() : p == StringTable.Yc() ? StringTable.DuQ() : p;

    /// <summary>Строка заголовков групп: имя группы в её первом столбце.</summary>
    public static object[] GroupRow(List<(string, int)> groups, int columns)
    {
        // Each group name goes into its starting column, and the other cells stay null. Example:
        // groups (A,4),(B,3) over 7 columns put A at 0 and B at 4. Groups starting at or beyond
        // the column count are skipped.
        var row = new object[columns];
        var at = 0;
        foreach (var (name, span) in groups)
        {
            if (at < columns) row[at] = name;
            at += span;
        }
        return row;
    }

    static DocTable BlockTable(ReportBlock s, string h)
    {
        // Fallback widths by block heading, trimmed to the header length. Widths supplied by the
        // block take precedence.
        var t = s.Heading == StringTable.xu() ? new double[] { 45, 40, 40, 20, 40 }
            : s.Heading == StringTable.wy() ? (s.Head.Length >= 7 ? new double[] { 70, 14, 18, 14, 18, 16, 20 } : new double[] { 70, 14, 18, 14, 18, 20 })
            : new double[] { 22, 45, 13, 14, 15, 18, 18, 18, 22 };
        // Block lines starting with StringTable.wR() are appended to the title.
        var extra = s.Lines.Where(l => l.StartsWith(StringTable.wR(), StringComparison.Ordinal)).ToList();
        if (extra.Count > 0) h += StringTable.FM() + string.Join(StringTable.Fc(), extra);
        // The table takes the block's Rows list itself. CalcSheets therefore gives the first table
        // of each heading a new list before appending to it.
        return new DocTable { Title = h, Head = s.Head, Rows = s.Rows,
            Widths = s.Widths ?? t.Take(s.Head.Length).ToArray(),
            Left = s.Left.Length > 0 ? s.Left : s.Heading == StringTable.xu() ? [0, 1, 2, 4]
                : s.Heading == StringTable.YT() ? [1] : s.Heading == StringTable.wy() ? [0] : [],
            HeaderHeight = s.Groups != null ? 12 : 15, Groups = s.Groups, Sections = s.Sections,
            Bold = [.. s.Sections], Notes = [.. s.Notes] };
    }

    /// <summary>Листы расчёта: таблицы одного вида со всех разделов вместе и лист заметок к расчёту.</summary>
    public static List<(string Name, DocTable Table, string Tab)> CalcSheets(List<CalcResult> results, ProjectSettings s)
    {
        // Tables with the same heading from different calculation sections are merged into one
        // sheet, in order of first appearance. A notes table gathers the text lines of the blocks.
        var tables = new Dictionary<string, DocTable>(StringComparer.Ordinal);
        var order = new List<string>();
        var notes = new DocTable
        {
            Title = Lang.T("Вкладка значений «Заметки к расчёту»"),
            Head = [Lang.T("№"), Lang.T("Примечание")], Widths = [10, 175], Left = [1]
        };
        var assumed = new List<string>();
        var calc = StringTable.GetString30();
        var n = 0;
        // Idle lines are left out of the report before it is built.
        foreach (var r in Commands.CalcReport(results.Where(r => !Idle(r)).ToList(), s, true, true))
        {
            if (r.Heading.StartsWith(StringTable.Rr(), StringComparison.Ordinal) || r.Heading.StartsWith(StringTable.xK(), StringComparison.Ordinal))
            {
                // A new section resets the note counter n and adds a major row to the notes table.
                calc = r.Heading; n = 0;
                notes.Major.Add(notes.Rows.Count); notes.Rows.Add([calc, StringTable.GetString30()]);
            }
            // Lines are collected before the Head check, so blocks without a table still
            // contribute notes.
            Assume(r.Heading, r.Lines);
            if (r.Head == null) continue;
            var built = BlockTable(r, r.Heading);
            // On first appearance, the built table's rows, sections, bold set and notes are
            // replaced with new collections, so its own block rows are added only through the loop
            // below.
            if (!tables.TryGetValue(r.Heading, out var table))
            {
                tables[r.Heading] = table = built;
                order.Add(r.Heading);
                table.Rows = new List<string[]>();
                table.Sections = new HashSet<int>();
                table.Bold = new HashSet<int>();
                table.Notes = new List<string>();
            }
            var title = new string[table.Head.Length];
            for (var i = 0; i < title.Length; i++) title[i] = StringTable.GetString30();
            title[0] = calc + string.Concat(r.Lines.Where(l => l.StartsWith(StringTable.wR(), StringComparison.Ordinal)).Select(l => StringTable.FM() + l));
            // Each block opens with a major row naming the section and its extra lines. Section
            // indexes of the block are shifted to their new position in the merged table.
            table.Major.Add(table.Rows.Count);
            table.Rows.Add(title);
            for (var i = 0; i < r.Rows.Count; i++)
            {
                if (r.Sections.Contains(i)) table.Sections.Add(table.Rows.Count);
                table.Rows.Add(r.Rows[i].Select(CleanCell).ToArray());
            }
            foreach (var note in r.Notes)
                if (!table.Notes.Contains(note)) table.Notes.Add(note);
        }
        // Assumptions gathered from all sections appear once, numbered from 1, under a single
        // heading at the end.
        if (assumed.Count > 0)
        {
            notes.Major.Add(notes.Rows.Count); notes.Rows.Add([Lang.T("Принято"), Lang.T("")]);
            for (var i = 0; i < assumed.Count; i++) notes.Rows.Add([(i + 1).ToString(App.Ru), assumed[i]]);
        }

        var list = new List<(string Name, DocTable Table, string Tab)>();
        foreach (var heading in order)
        {
            var t = tables[heading];
            // The four known headings get their own sheet name, title and tab caption. Any other
            // heading is used as both name and title, with StringTable.GetString30() as the tab
            // caption.
            var (name, title, tab) =
                heading == StringTable.wy() ? (StringTable.CjM(), StringTable.Cjm(), StringTable.CjN()) :
                heading == StringTable.xu() ? (StringTable.xu(), StringTable.Cjn(), StringTable.CjO()) :
                heading == StringTable.YN() ? (StringTable.YN(), StringTable.Cjo(), StringTable.CjP()) :
                heading == StringTable.YT() ? (StringTable.YT(), StringTable.Cjp(), StringTable.CjQ()) :
                (heading, heading, StringTable.GetString30());
            t.Title = title;
            list.Add((name, t, tab));
        }
        if (notes.Rows.Count > 0) list.Add((Lang.T("Примечания"), notes, Lang.T("Вкладка значений «Примечания»")));
        return list;

        void Assume(string s, IEnumerable<string> lines)
        {
            foreach (var l in lines)
            {
                // Lines starting with StringTable.vc() lose their first two characters. Lines from
                // the "Принято" block are deduplicated into assumed; other lines are numbered into
                // the notes table.
                var m = l.StartsWith(StringTable.vc(), StringComparison.Ordinal) ? l.Substring(2) : l;
                if (m.Length == 0) continue;
                if (s == Lang.T("Принято")) { if (!assumed.Contains(m)) assumed.Add(m); }
                else notes.Rows.Add([(++n).ToString(App.Ru), CleanCell(s == StringTable.xU() ? StringTable.CKi() + m : m)]);
            }
        }
    }

    static string CleanCell(string p)
    {
        // Three marker strings are always removed. Further replacements apply only to text
        // containing StringTable.Cjs().
        foreach (var s in new[] { StringTable.CjR(), StringTable.Cjr(), StringTable.CjS() })
            if (p.Contains(s)) p = p.Replace(s, StringTable.GetString30());
        if (p.IndexOf(StringTable.Cjs(), StringComparison.Ordinal) >= 0)
            return p.Replace(StringTable.CjT(), StringTable.GetString30()).Replace(StringTable.Cjt(), StringTable.GetString30())
                .Replace(StringTable.CjU(), StringTable.GetString30()).Replace(StringTable.Cju(), StringTable.GetString30())
                .Replace(StringTable.CjV(), StringTable.GetString30()).Replace(StringTable.Cjv(), StringTable.CjW())
                .Replace(StringTable.Cjw(), StringTable.CjX());
        return p;
    }

    /// <summary>Линия без нагрузки и без замечаний.</summary>
    public static bool Idle(CalcResult r) => r.Total.Kw <= 1e-9 && r.Total.Problems.Count == 0;

    /// <summary>Итог проверок линии одной строкой.</summary>
    public static string Verdict(CalcResult r)
    {
        // Idle lines show their idle text with a capitalised first letter, or StringTable.Cjx()
        // when there is none. Errors take precedence over warnings; without either,
        // StringTable.aAO() needs at least one passed check.
        if (Idle(r))
            return r.IdleText.Length <= 0 ? StringTable.Cjx() : char.ToUpper(r.IdleText[0], App.Ru) + r.IdleText.Substring(1);
        var failed = r.Checks.Where(c => c.Status == CheckStatus.Error).ToList();
        var warned = r.Checks.Where(c => c.Status == CheckStatus.Warning).ToList();
        if (failed.Count > 0)
            return StringTable.Cjy() + string.Join(StringTable.Fc(), failed.Select(c => LowerFirst(c.Name)));
        if (warned.Count > 0)
            return StringTable.CjY() + string.Join(StringTable.Fc(), warned.Select(c => LowerFirst(c.Name)));
        return r.Checks.Any(c => c.Status == CheckStatus.Ok) ? StringTable.aAO() : StringTable.XD();
    }

    /// <summary>Сводка по линиям: нагрузка, ток, загрузка трансформатора, потери напряжения, проверки и вердикт.</summary>
    public static DocTable Summary(List<CalcResult> results)
    {
        var t = new DocTable
        {
            Title = Lang.T("Сводка"),
            Head = [Lang.T("Источник"), Lang.T("Линия"), Lang.T("Нагрузка, кВт"), Lang.T("Полная, кВА"),
                Lang.T("Фазный ток, А"), Lang.T("Загрузка, %"), Lang.T("Потеря напряжения от ТП, %"),
                Lang.T("Потеря от источника в аварии, %"), Lang.T("Ток КЗ конца, кА (конец±10 °C)"), Lang.T("вердикт")],
            Widths = [24, 36, 20, 20, 18, 30, 24, 30, 30, 70],
            Left = [0, 1, 9]
        };
        // The line voltage in kV is used for the phase current below.
        var uln = NetCalc.Reference.ULineKv;
        foreach (var r in results)
        {
            var src = NetCalc.Substations.FirstOrDefault(x => x.Id == r.SourceId);
            // An idle line gets dashes in every numeric column, with only the source, name and
            // verdict filled.
            if (Idle(r)) { t.Rows.Add([src?.Name ?? "-", r.LineName, "-", "-", "-", "-", "-", "-", "-", Verdict(r)]); continue; }
            // The largest voltage drop from the source over segments and services. With neither
            // present it stays NaN and prints "-".
            var dmax = r.Segments.Select(s => s.DeltaUFromSourcePercent).Concat(r.Services.Select(x => x.DeltaUFromSourcePercent)).DefaultIfEmpty(double.NaN).Max();
            // Current is kVA / (√3 · U kV); for example, 100 kVA at 0.4 kV gives about 144.3 A.
            // Loading is kVA / SnKva · 100, so 100 of 250 kVA prints 40, and it is shown only for
            // a known transformer.
            t.Rows.Add([src?.Name ?? "-", r.LineName,
                App.Num(r.Total.Kw, Lang.T("0.##")), App.Num(r.Total.Kva, Lang.T("0.##")),
                App.Num(r.Total.Kva / (Math.Sqrt(3) * uln), Lang.T("0.##")),
                src?.Transformer is { SnKva: > 0 } trf ? App.Num(r.Total.Kva / trf.SnKva * 100, Lang.T("0")) : "-",
                double.IsNaN(dmax) ? "-" : App.Num(dmax, Lang.T("0.#")),
                Find(r.Checks, Lang.T("Падение напряжения от источника в аварии"))?.StatusText ?? "-",
                Find(r.Checks, Lang.T("Ток КЗ в конце линии с концевым сопротивлением ЗОЛ, ИП и вдп"))?.StatusText ?? "-",
                Verdict(r)]);
        }
        return t;

        // Checks are matched by name prefix; the first match is used.
        static CheckLine? Find(List<CheckLine> cs, string start) => cs.FirstOrDefault(c => c.Name.StartsWith(start, StringComparison.Ordinal));
    }

    /// <summary>Спецификация со столбцом общей массы позиции и итоговой строкой.</summary>
    public static DocTable WithTotalMass(DocTable spec)
    {
        // Tables with five or fewer columns are returned unchanged. Otherwise the mass column is
        // inserted at index 6, widths get 26 there, and Left indexes above 5 shift by one.
        if (spec.Head.Length <= 5) return spec;
        var t = new DocTable
        {
            Title = spec.Title,
            Head = InsertMassColumn(spec.Head, StringTable.CKC()),
            Widths = spec.Widths.Take(6).Concat(new double[] { 26 }).Concat(spec.Widths.Skip(6)).ToArray(),
            Left = spec.Left.Select(i => i <= 5 ? i : i + 1).ToArray(),
            Bold = new HashSet<int>(spec.Bold),
            Sections = new HashSet<int>(spec.Sections),
            Notes = spec.Notes.ToList(),
            Groups = null
        };
        var total = 0.0;
        var missing = 0;
        for (var i = 0; i < spec.Rows.Count; i++)
        {
            var row = spec.Rows[i];
            var mass = StringTable.GetString30();
            // Column 4 is read as quantity and column 5 as unit mass, both parsed with App.Ru.
            // Bold rows are skipped. Example: 3 × 12.5 gives 37.5. Rows with a positive quantity
            // but no positive unit mass are counted as missing.
            if (!spec.Bold.Contains(i) && row.Length > 5 && double.TryParse(row[4], NumberStyles.Float, App.Ru, out var qty) && qty > 0)
            {
                if (double.TryParse(row[5], NumberStyles.Float, App.Ru, out var unit) && unit > 0)
                {
                    var m = Math.Round(qty * unit, 2);
                    total += m;
                    mass = App.Num(m, StringTable.tl());
                }
                else missing++;
            }
            t.Rows.Add(InsertMassColumn(row, mass));
        }
        // The total row and the missing-mass note are added only when some mass was summed.
        if (total > 0)
        {
            var sum = new string[t.Head.Length];
            for (var i = 0; i < sum.Length; i++) sum[i] = StringTable.GetString30();
            sum[1] = StringTable.aHa();
            sum[3] = StringTable.CKc();
            sum[6] = App.Num(total, StringTable.tl());
            t.Bold.Add(t.Rows.Count);
            t.Rows.Add(sum);
            if (missing > 0) t.Notes.Add(StringTable.CKD() + missing + StringTable.GetString203());
        }
        return t;
    }

    /// <summary>Дописывает таблицу на лист книги Excel: заголовок, шапка с группами, строки со стилями, итоги формулами и заметки.</summary>
    public static void Append(XlsxSheet sheet, DocTable t, string tabColor = "", bool filter = false)
    {
        // Several tables can be appended to one sheet. Only the first one sets freeze panes, print
        // titles, the filter and page setup.
        var cols = t.Head.Length;
        var rows = sheet.Rows;
        var first = rows.Count == 0;
        if (!first) sheet.Add(Array.Empty<object>());
        var widths = new double[cols];
        for (var c = 0; c < cols; c++)
        {
            // Width in characters is the longest word of the header and of the data cells,
            // ignoring section and major rows. It is at least 6 or the table width divided by 2.2,
            // whichever is larger, while the word part is capped at 24. Example: Widths 70 gives
            // about 31.8. The widest value already on the sheet is kept.
            var w = t.Head[c].Split(' ', '\n').Max(x => x.Length);
            for (var i = 0; i < t.Rows.Count; i++)
                if (!t.Sections.Contains(i) && !t.Major.Contains(i) && c < t.Rows[i].Length)
                    w = Math.Max(w, t.Rows[i][c].Split(' ', '\n').Max(x => x.Length));
            widths[c] = Math.Max(Math.Max(6, (c < t.Widths.Length ? t.Widths[c] : 22) / 2.2), Math.Min(24, w + 2));
            if (c < sheet.ColumnWidths.Count)
                sheet.ColumnWidths[c] = widths[c] = Math.Max(sheet.ColumnWidths[c], widths[c]);
            else
                sheet.ColumnWidths.Add(widths[c]);
        }
        var total = sheet.ColumnWidths.Sum();
        var cache = new Dictionary<string, XlsxStyle>(StringComparer.Ordinal);

        // Writes one text line merged across all columns, with its height estimated from the total
        // sheet width. Sizes above 10 get 4 extra points.
        void Line(string text, XlsxStyle style)
        {
            var r = sheet.AddStyled(style, new object[] { text });
            sheet.Merge(r, 0, cols - 1, style);
            sheet.RowHeights[r] = XlsxSheet.HeightFor(text, total, style.Size, style.Bold) + (style.Size > 10 ? 4 : 0);
        }

        // Cell styles are cached per alignment, bold, fill and format combination, so identical
        // cells share one style object within this call.
        XlsxStyle CellStyle(string align, bool bold, string fill, string format)
        {
            var key = $"{align}{StringTable.GetString150()}{bold}{StringTable.GetString150()}{fill}{StringTable.GetString150()}{format}";
            if (!cache.TryGetValue(key, out var style))
                cache[key] = style = Xl.Cell.With(x =>
                {
                    x.HAlign = align;
                    x.Bold = bold;
                    x.Fill = fill;
                    x.Format = format;
                    x.Indent = align == StringTable.Text1057() ? 1 : 0;
                });
            return style;
        }

        Line(t.Title, Xl.Title);
        sheet.Add(Array.Empty<object>());
        var start = rows.Count;
        if (t.Groups != null)
        {
            // Group names are merged over their column spans. The row height fits the tallest name
            // for its merged width, never below 15.
            var groupRow = sheet.AddStyled(Xl.Head, GroupRow(t.Groups, cols));
            var at = 0;
            var height = 15.0;
            foreach (var (name, span) in t.Groups)
            {
                if (at >= cols) break;
                var end = Math.Min(cols, at + span) - 1;
                sheet.Merge(groupRow, at, end, Xl.Head);
                height = Math.Max(height, XlsxSheet.HeightFor(name, widths.Skip(at).Take(end - at + 1).Sum(), 10, true));
                at += span;
            }
            sheet.RowHeights[groupRow] = height;
        }
        var headRow = sheet.AddStyled(Xl.Head, t.Head.Cast<object>().ToArray());
        // For unnamed groups, each header cell is moved up into the group row and merged
        // vertically over both rows, and the merge over that range is removed first.
        if (t.Groups != null)
        {
            var at = 0;
            foreach (var (name, span) in t.Groups)
            {
                if (name.Length == 0)
                    for (var c = at; c < Math.Min(cols, at + span); c++)
                    {
                        sheet.Merges.RemoveAll(m => m.Item1 == headRow - 1 && m.Item2 <= c && c <= m.Item4);
                        rows[headRow - 1][c] = t.Head[c];
                        rows[headRow][c] = null!;
                        sheet.Merges.Add((headRow - 1, c, headRow, c));
                    }
                at += span;
            }
        }
        if (first)
        {
            sheet.FreezeRows = headRow + 1;
            sheet.PrintTitleRows = (start, headRow);
        }
        // Columns in which any number is written with a comma get the indented alignment for their
        // numbers, so decimals line up.
        var commaCols = new bool[cols];
        for (var c = 0; c < cols; c++)
            commaCols[c] = t.Rows.Any(r => c < r.Length && ParseCell(r[c]) is double && r[c].Contains(','));
        for (var i = 0; i < t.Rows.Count; i++)
        {
            // Major and section rows become single merged lines showing their first non-empty
            // cell.
            if (t.Major.Contains(i) || t.Sections.Contains(i))
            {
                Line(t.Rows[i].FirstOrDefault(x => x.Length > 0) ?? StringTable.GetString30(), t.Major.Contains(i) ? Xl.Major : Xl.Section);
                continue;
            }
            var bold = t.Bold.Contains(i);
            // A bold row with only one non-empty cell is printed as a section line.
            if (bold && t.Rows[i].Count(x => x.Length > 0) == 1)
            {
                Line(t.Rows[i].First(x => x.Length > 0), Xl.Section);
                continue;
            }
            var cells = new object[cols];
            var at = rows.Count;
            // A bold row containing StringTable.aHa() is a total row. Its numbers become SUM
            // formulas over the data rows above when the sum, rounded to the cell's decimals,
            // equals the printed value; for example, 1,5 + 2,3 against 3,8.
            var totalRow = bold && t.Rows[i].Any(x => x == StringTable.aHa());
            for (var c = 0; c < cols; c++)
            {
                var text = c < t.Rows[i].Length ? t.Rows[i][c] : StringTable.GetString30();
                cells[c] = ParseCell(text);
                var number = cells[c] is double;
                if (totalRow && number && at > headRow + 1)
                {
                    var comma = text.IndexOf(',');
                    var digits = comma >= 0 ? text.Length - comma - 1 : 0;
                    var sum = 0.0;
                    var count = 0;
                    for (var k = headRow + 1; k < at; k++)
                        if (c < rows[k].Length && rows[k][c] is double d)
                        {
                            sum += d;
                            count++;
                        }
                    if (count > 0 && Math.Abs(Math.Round(sum, digits) - (double)cells[c]) < 1e-9)
                        cells[c] = new XlsxFormula($"{StringTable.CKd()}{XlsxWriter.Column(c)}{headRow + 2}{StringTable.vH()}{XlsxWriter.Column(c)}{at}{StringTable.dd()}", (double)cells[c]);
                }
                var fill = number ? StringTable.GetString30() : Xl.StatusFill(text);
                string format;
                if (number)
                {
                    var comma = text.IndexOf(',');
                    // Number format follows the written decimals: one zero per digit after the
                    // comma, otherwise StringTable.GetString342().
                    format = comma >= 0 ? StringTable.CKE() + new string('0', text.Length - comma - 1) : StringTable.GetString342();
                }
                else format = StringTable.GetString30();
                // Columns listed in Left, and text longer than 28 characters, are left-aligned.
                // Other numbers are centred or indented, and other short text is centred.
                var align = Array.IndexOf(t.Left, c) < 0 && (number || text.Length <= 28)
                    ? (number && commaCols[c] ? StringTable.Text1057() : StringTable.CiC())
                    : StringTable.Kj();
                // Status-filled cells are bold only when their text is at most 25 characters. Bold
                // rows without a status fill get the StringTable.CKe() fill.
                sheet.Style(at, c, CellStyle(align, bold || fill.Length > 0 && !(text.Length > 25),
                    fill.Length > 0 ? fill : bold ? StringTable.CKe() : StringTable.GetString30(), format));
            }
            rows.Add(cells);
        }
        if (filter && first && t.Rows.Count > 0)
            sheet.AutoFilter = (headRow, 0, rows.Count - 1, cols - 1);
        if (t.Notes.Count > 0)
        {
            sheet.Add(Array.Empty<object>());
            for (var i = 0; i < t.Notes.Count; i++)
            {
                // Notes lose a leading StringTable.vc() prefix. When there are several, each is
                // numbered unless it already starts with a digit.
                var note = t.Notes[i].StartsWith(StringTable.vc(), StringComparison.Ordinal) ? t.Notes[i].Substring(2) : t.Notes[i];
                Line(t.Notes.Count <= 1 || char.IsDigit(note.FirstOrDefault()) ? note : $"{i + 1}{StringTable.FM()}{note}", Xl.Note);
            }
        }
        if (first) Xl.Page(sheet, total, tabColor);
    }

    static object ParseCell(string p)
    {
        // Only text made of digits, commas and minus signs, with at most one comma, is parsed as a
        // number with App.Ru. For example "12,5" becomes a number, while "1 200" stays text.
        if (string.IsNullOrEmpty(p) || p == StringTable.XD()) return p;
        if (p.All(ch => char.IsDigit(ch) || ch == ',' || ch == '-')
            && p.Count(ch => ch == ',') <= 1 && double.TryParse(p, NumberStyles.Float, App.Ru, out var q))
            return q;
        return p;
    }

    /// <summary>
    /// Filled by SourceTable with each source table's name and the StringTable.Rr()-prefixed names
    /// of the lines it covers. CalcParts clears it at the start of each run.
    /// </summary>
    internal static readonly Dictionary<string, List<string>> KlCovered = new(StringComparer.Ordinal);

    /// <summary>
    /// Text before the StringTable.Qv() marker. The whole string is returned when the marker is
    /// absent or at index 0.
    /// </summary>
    internal static string BaseLine(string p)
    {
        var q = p.IndexOf(StringTable.Qv(), StringComparison.Ordinal);
        return q <= 0 ? p : p.Substring(0, q);
    }

    /// <summary>
    /// Text after the last StringTable.GetString223() separator, skipping two characters. The whole
    /// string is returned when no separator is found after index 0.
    /// </summary>
    internal static string LastPart(string p)
    {
        var q = p.LastIndexOf(StringTable.GetString223(), StringComparison.Ordinal);
        return q <= 0 ? p : p.Substring(q + 2);
    }

    internal static bool IsZeroLoad(SegmentResult p) => Math.Abs(p.Load.Kw) <= 1e-9;

    /// <summary>
    /// Produces the 14 cells in SourceTable's header order. Power factor and apparent power print
    /// StringTable.XD() for zero-load segments.
    /// </summary>
    internal static string[] SegmentRow(string line, string to, SegmentResult r, string reserve) =>
    [
        line, to, r.WireText, App.Num(r.LengthM, StringTable.qB()), App.Num(r.Load.Kw, StringTable.tl()),
        IsZeroLoad(r) ? StringTable.XD() : App.Num(r.Load.CosPhi, StringTable.tl()),
        IsZeroLoad(r) ? StringTable.XD() : App.Num(r.Load.Kva, StringTable.tl()),
        App.Num(r.CurrentA, StringTable.qB()),
        r.AllowableA.HasValue ? App.Num(r.AllowableA.Value, StringTable.eW()) : StringTable.XD(),
        App.Num(r.DeltaUPercent, StringTable.tl()), App.Num(r.DeltaUFromSourcePercent, StringTable.tl()),
        r.Ik1A.HasValue ? App.Num(r.Ik1A.Value, StringTable.GetString342()) : StringTable.XD(),
        r.Ik1HotA.HasValue ? App.Num(r.Ik1HotA.Value, StringTable.GetString342()) : StringTable.XD(),
        reserve
    ];

    /// <summary>Участки расчёта в порядке обхода дерева от начала линии.</summary>
    internal static List<SegmentResult> OrderedSegments(CalcResult p)
    {
        // Children are grouped by start id and walked depth-first from the first segment's start.
        // Example: A→B, B→C, A→D gives A→B, B→C, A→D. Segments not reachable from that start are
        // left out.
        var kids = p.Segments.GroupBy(x => x.FromId).ToDictionary(g => g.Key, g => g.ToList());
        var res = new List<SegmentResult>();
        void Walk(string from)
        {
            if (!kids.TryGetValue(from, out var list)) return;
            foreach (var seg in list)
            {
                res.Add(seg);
                Walk(seg.ToId);
            }
        }
        Walk(p.Segments.FirstOrDefault()?.FromId ?? StringTable.GetString30());
        return res;
    }

    /// <summary>
    /// Returns StringTable.GetString30() for a missing index or a null cell, and trims everything
    /// else.
    /// </summary>
    internal static string Cell(string[] p, int q) => q >= p.Length ? StringTable.GetString30() : (p[q] ?? StringTable.GetString30()).Trim();

    internal static bool IsBlank(string p) => p.Length == 0 || p == StringTable.XD();

    /// <summary>
    /// Removes StringTable.GetString53() and turns non-breaking spaces into spaces and commas into
    /// dots before an invariant-culture parse. Unparsable text gives null.
    /// </summary>
    internal static double? ParseNumber(string p) =>
        double.TryParse(p.Replace(StringTable.GetString53(), StringTable.GetString30()).Replace('\u00A0', ' ')
            .Replace(StringTable.GetString53(), StringTable.GetString30()).Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var q) ? q : null;

    /// <summary>
    /// Relative glyph widths for estimating column widths. TextWidth multiplies the sum by 2.5; for
    /// example "10,5" gives (3·0.69 + 0.39)·2.5 ≈ 6.15.
    /// </summary>
    internal static double CharWidth(char p) =>
        char.IsDigit(p) ? 0.69
        : p == ',' || p == '.' ? 0.39
        : p == 'I' ? 0.22
        : p == ' ' ? 0.35
        : StringTable.CKI().IndexOf(p) >= 0 ? 0.88
        : char.IsUpper(p) ? 0.82 : 0.73;

    internal static double TextWidth(string p) => p.Sum(ch => CharWidth(ch)) * 2.5;

    internal static IEnumerable<string> Words(string p) => p.Split(new[] { ' ', '\n', '|' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>Первая буква слова — строчная (кроме полностью прописных аббревиатур: ТП, ВРУ, ВЛ, КЛ).</summary>
    internal static string LowerFirst(string t) =>
        t.Length > 1 && char.IsUpper(t[0]) && char.IsLower(t[1]) ? char.ToLower(t[0], App.Ru) + t[1..] : t;

    /// <summary>
    /// Inserts the value at index 6. For arrays shorter than six items, the value is simply
    /// appended at the end.
    /// </summary>
    internal static string[] InsertMassColumn(string[] p, string q) => p.Take(6).Concat(new[] { q }).Concat(p.Skip(6)).ToArray();

    /// <summary>Цвета и стили листов Excel.</summary>
    public static class Xl
    {
        public const string Gray = "D9D9D9";
        public const string Light = "F2F2F2";
        public const string Red = "FFC7CE";
        public const string Yellow = "FFEB9C";
        public const string TabCalc = "4472C4";
        public const string TabList = "70AD47";
        public const string TabSpec = "ED7D31";
        public const string TabInfo = "7F7F7F";

        public static string StatusFill(string text)
        {
            // Cells whose text starts with one of the listed prefixes, ignoring case, get a status
            // fill. Append treats a non-empty result as a status cell.
            if (text.StartsWith(StringTable.aZj(), StringComparison.OrdinalIgnoreCase)) return StringTable.CiE();
            if (text.StartsWith(StringTable.CachedString17838(), StringComparison.OrdinalIgnoreCase)
                || text.StartsWith(StringTable.aMW(), StringComparison.OrdinalIgnoreCase)
                || text.StartsWith(StringTable.DuL(), StringComparison.OrdinalIgnoreCase)
                || text.StartsWith(StringTable.Dul(), StringComparison.OrdinalIgnoreCase))
                return StringTable.Cie();
            return StringTable.GetString30();
        }

        public static void Page(XlsxSheet sheet, double totalChars, string tabColor)
        {
            sheet.PageSetup = true;
            sheet.ShowGrid = false;
            sheet.TabColor = tabColor;
            // Above 100 width characters the page is landscape, and above 165 a different paper
            // size code is set.
            sheet.Landscape = totalChars > 100;
            sheet.PaperSize = totalChars > 165 ? 8 : 9;
        }

        /// <summary>
        /// These styles are shared static instances. Append derives per-cell variants from Cell
        /// through With rather than changing them.
        /// </summary>
        public static readonly XlsxStyle Title = new() { Size = 14, Bold = true, VAlign = StringTable.CiC() };
        public static readonly XlsxStyle Head = new() { Bold = true, Fill = StringTable.DuM(), Border = true, HAlign = StringTable.CiC(), VAlign = StringTable.CiC() };
        public static readonly XlsxStyle Major = new() { Size = 11, Bold = true, Fill = StringTable.DuM(), Border = true, VAlign = StringTable.CiC() };
        public static readonly XlsxStyle Section = new() { Bold = true, Fill = StringTable.CKe(), Border = true, VAlign = StringTable.CiC() };
        public static readonly XlsxStyle Cell = new() { Border = true, VAlign = StringTable.CiC(), HAlign = StringTable.CiC() };
        public static readonly XlsxStyle Left = new() { Border = true, VAlign = StringTable.CiC(), HAlign = StringTable.Kj() };
        public static readonly XlsxStyle Label = new() { Border = true, VAlign = StringTable.CiC(), HAlign = StringTable.Kj(), Bold = true, Fill = StringTable.CKe() };
        public static readonly XlsxStyle Note = new() { Size = 9, VAlign = StringTable.BNb(), HAlign = StringTable.Kj() };
        public static readonly XlsxStyle Link = new() { Border = true, VAlign = StringTable.CiC(), HAlign = StringTable.Kj(), Underline = true, Color = StringTable.Dum() };
    }
}
