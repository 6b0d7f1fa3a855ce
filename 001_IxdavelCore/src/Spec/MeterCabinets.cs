using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Spec;

/// <summary>Шкафы и панели учёта и их комплектации (СТП 33243.20.262-17).</summary>
public static class MeterCabinets
{
    /// <summary>
    /// Standard code kept for reference; nothing in this class reads it.
    /// </summary>
    private const string Doc = "СТП 33243.20.262-17";

    private static string PhaseCode(int phases) => phases == 3 ? aea.ahu.w() : aea.ahu.W();
    /// <summary>
    /// Orders cabinet codes for the two-cabinet set key, so the key is the same whatever order
    /// Split returned them in; unknown codes sort last with rank 4.
    /// </summary>
    private static int CabinetRank(string cabinet) => cabinet == aea.ahu.W() ? 0 : cabinet == aea.ahu.w() ? 1 : cabinet == aea.ahu.X() ? 2 : cabinet == aea.ahu.x() ? 3 : 4;

    /// <summary>Размещение счётчиков по шкафам.</summary>
    public static List<string> Split(int single, int three)
    {
        // Zero or negative totals match no branch and return an empty list.
        int total = single + three;
        List<string> lows = new();
        if (total == 1)
            lows.Add(single == 1 ? aea.ahu.W() : aea.ahu.w());
        else if (total == 2)
            lows.Add(single == 2 ? aea.ahu.X() : single == 1 ? aea.ahu.x() : aea.ahu.Y());
        else if (total == 3)
        {
            // With three meters, two single-phase meters share the first cabinet and the third
            // meter gets its own.
            if (single >= 2) { lows.Add(aea.ahu.X()); lows.Add(single == 3 ? aea.ahu.W() : aea.ahu.w()); }
            else if (single == 1) { lows.Add(aea.ahu.x()); lows.Add(aea.ahu.w()); }
            else { lows.Add(aea.ahu.Y()); lows.Add(aea.ahu.w()); }
        }
        else if (total >= 4)
        {
            // From four meters up, exactly two cabinets are always returned; callers cap the count
            // at four before calling.
            if (single >= 4) { lows.Add(aea.ahu.X()); lows.Add(aea.ahu.X()); }
            else if (single == 3) { lows.Add(aea.ahu.X()); lows.Add(aea.ahu.x()); }
            else if (single == 2) { lows.Add(aea.ahu.x()); lows.Add(aea.ahu.x()); }
            else if (single == 1) { lows.Add(aea.ahu.x()); lows.Add(aea.ahu.Y()); }
            else { lows.Add(aea.ahu.Y()); lows.Add(aea.ahu.Y()); }
        }
        return lows;
    }

    /// <summary>Сборки учёта для одного столба. Предупреждения дописываются
    /// в warnings с номером столба.</summary>
    public static List<InstallationInfo> Build(ReferenceData rf, IReadOnlyList<MeterAbonent> abonents, bool servicePole, string poleNumber, List<string>? warnings = null)
    {
        // Does nothing when no warnings list is passed, so callers may ignore warnings.
        void Warn(string text) => warnings?.Add(aea.ahu.bO() + poleNumber + aea.ahu.aC() + text);

        List<InstallationInfo> result = new();
        // Without meter parts in the reference data, Parts.Add would throw on every key, so an
        // empty list is returned instead.
        if (rf.MeterParts.Count == 0)
            return result;

        // All pole-mounted meters share one cabinet assembly, added before the per-abonent ones.
        List<MeterAbonent> onPole = abonents.Where(a => MeterKinds.Place(a.Kind) == aea.ahu.NQ()).ToList();
        if (onPole.Count > 0)
            result.Add(PoleCabinet(rf, onPole, servicePole, Warn));

        // Every abonent is visited again here; those already placed in the pole cabinet match none
        // of these branches.
        foreach (MeterAbonent abonent in abonents)
        {
            string place = MeterKinds.Place(abonent.Kind);
            if (place == aea.ahu.y())
                result.Add(BuildSingle(rf, abonent, Warn));
            else if (place == aea.ahu.Z())
                result.Add(BuildPanel(rf, abonent, Warn));
            else if (place == aea.ahu.z())
                result.Add(BuildKit(rf, abonent));
        }
        return result;
    }

    /// <summary>Заголовок сборки и её источники.</summary>
    private static InstallationInfo NewInfo(Parts parts, string title, string note = "")
    {
        return new InstallationInfo
        {
            Key = aea.ahu.C(), Title = title, Kind = aea.ahu.aA(), InstalledOn = aea.ahu.aa(),
            Symbol = aea.ahu.aB(), Source = aea.ahu.ab() + (parts.Sources.Count > 0 ? aea.ahu.aC() + string.Join(aea.ahu.ac(), parts.Sources) : aea.ahu.C()), Note = note,
        };
    }

    private static InstallationInfo Fill(Parts parts, InstallationInfo info)
    {
        // Rows come out in the order the parts were first added.
        info.Rows.AddRange(parts.Rows());
        return info;
    }

    /// <summary>Шкаф учёта на опоре: в него идут не более четырёх счётчиков,
    /// об остальных — предупреждение.</summary>
    private static InstallationInfo PoleCabinet(ReferenceData rf, List<MeterAbonent> abonents, bool servicePole, Action<string> warn)
    {
        List<MeterAbonent> meters = abonents;
        // Only the first four meters are placed; the names of the rest go into the warning.
        if (meters.Count > 4)
        {
            warn(string.Format(aea.ahu.aD(), meters.Count, aea.ahu.ab(),
                string.Join(aea.ahu.L(), meters.Skip(4).Select(a => a.Who))));
            meters = meters.Take(4).ToList();
        }

        // A mix of plastic and other kinds is built as non-plastic and warned about.
        bool plastic = meters.All(a => MeterKinds.IsPlastic(a.Kind));
        if (!plastic && meters.Any(a => MeterKinds.IsPlastic(a.Kind)))
            warn(aea.ahu.ad());

        bool allCable = meters.All(a => a.Cable);
        bool mixedCable = !allCable && meters.Any(a => a.Cable);
        // Anything not three-phase counts as single-phase, including zero or bad phase values.
        int single = meters.Count(a => a.Phases != 3);
        int three = meters.Count - single;

        List<string> cabinets = Split(single, three);
        bool twoCabinets = cabinets.Count == 2;
        Parts parts = new(rf);
        // Must be set before the Add calls below, since Swap is applied inside Add.
        if (plastic) parts.Swap[aea.ahu.aE()] = aea.ahu.ae();            // основной корпус — пластиковый
        foreach (string cabinet in cabinets)
            parts.Add(aea.ahu.aF() + (plastic ? aea.ahu.aG() : aea.ahu.af()) + (cabinet.Contains(aea.ahu.ag()) ? aea.ahu.aH() : aea.ahu.W()), 1);

        List<int> setsPerCabinet = new();
        foreach (string cabinet in cabinets)
        {
            // All-cable gives 1 set per cabinet and mixed gives 2; otherwise the count comes from
            // reference data, and 0 means missing and is warned.
            int count = allCable ? 1 : mixedCable ? 2 : rf.MeterSets.TryGetValue(aea.ahu.ah(), out var entry) && entry.Item2.TryGetValue(cabinet, out var value) ? (int)value : 0;
            if (count == 0) warn(aea.ahu.aI() + cabinet + aea.ahu.ai());
            setsPerCabinet.Add(count);
        }

        int sets = setsPerCabinet.Sum();
        // Example: two cabinets with counts 1 and 2 give sets = 3, so three of each part are
        // added.
        if (sets > 0) parts.Add(plastic ? aea.ahu.aj() : aea.ahu.aJ(), sets);
        if (plastic && sets > 0) parts.Add(aea.ahu.aK(), sets);

        int cabled = meters.Count(a => a.Cable);
        if (cabled > 0)
        {
            // Plastic cabinets take one part per cabinet, other cabinets one per cabled meter.
            if (plastic) parts.Add(aea.ahu.ak(), cabinets.Count); else parts.Add(aea.ahu.aL(), cabled);
            foreach (string cabinet in cabinets) parts.Add(cabinet.Contains(aea.ahu.ag()) ? aea.ahu.aM() : aea.ahu.al(), 1);
            parts.Sources.Add(twoCabinets ? plastic ? aea.ahu.aO() : aea.ahu.an() : plastic ? aea.ahu.aN() : aea.ahu.am());
        }
        else
            parts.Sources.Add(twoCabinets ? plastic ? aea.ahu.aQ() : aea.ahu.ap() : plastic ? aea.ahu.aP() : aea.ahu.ao());

        parts.Add(aea.ahu.aq(), cabinets.Count);

        string placeCode = servicePole ? aea.ahu.ar() : aea.ahu.aR();
        bool found;
        // For mixed cable no kit is looked up; this warning replaces the not-found warning below.
        if (mixedCable)
        {
            found = false; warn(aea.ahu.aS());
        }
        else if (!allCable)
        {
            found = twoCabinets ? parts.AddSet(aea.ahu.aT() + string.Join(aea.ahu.at(), cabinets.OrderBy(b => CabinetRank(b)))) : parts.AddSet(aea.ahu.@as() + placeCode + aea.ahu.n() + cabinets[0]);
        }
        else
        {
            string phaseCode = three > 0 ? aea.ahu.w() : aea.ahu.W();
            // A two-cabinet kit is used only if every cabinet code has the marker and, with
            // three-phase meters present, no cabinet has code X.
            found = twoCabinets
                ? cabinets.All(a => a.Contains(aea.ahu.ag())) && (three == 0 || !cabinets.Contains(aea.ahu.X())) && parts.AddSet(aea.ahu.au() + phaseCode)
                : parts.AddSet(aea.ahu.aU() + placeCode + aea.ahu.n() + phaseCode);
        }

        if (!found && !mixedCable) warn(string.Format(aea.ahu.aV(), meters.Count, string.Join(aea.ahu.av(), cabinets), allCable ? aea.ahu.aw() : aea.ahu.aW(), aea.ahu.ab()));
        // Bitwise & on bools evaluates both sides; the result is the same as &&.
        if (twoCabinets & servicePole) warn(aea.ahu.aX());
        parts.AddSet(twoCabinets ? aea.ahu.aY() : aea.ahu.ax(), 1);
        // Only per-cabinet counts from 1 to 3 get an extra set.
        foreach (int cabinetSets in setsPerCabinet.Where(a => a >= 1 && a <= 3)) parts.AddSet(aea.ahu.ay() + cabinetSets, 1);
        parts.AddSet(twoCabinets ? aea.ahu.az() : aea.ahu.aZ(), 1);
        if (!plastic && sets > 0) parts.AddSet(aea.ahu.BA(), sets);

        string cabinetName = (twoCabinets ? aea.ahu.Bb() : cabinets[0].Contains(aea.ahu.ag()) ? aea.ahu.BB() : aea.ahu.Ba()) + aea.ahu.BC() + (plastic ? aea.ahu.BD() : aea.ahu.Bc()) + aea.ahu.Bd();
        string title = string.Format(aea.ahu.BE(), cabinetName, meters.Count, string.Join(aea.ahu.av(), cabinets).Replace(aea.ahu.W(), aea.ahu.Be()).Replace(aea.ahu.w(), aea.ahu.BF()),
            mixedCable ? aea.ahu.Bg() : allCable ? aea.ahu.BG() : aea.ahu.Bf(), sets);
        return Fill(parts, NewInfo(parts, title, aea.ahu.BH()));
    }

    /// <summary>Одиночный шкаф учёта; для счётчика без кабеля — предупреждение.</summary>
    private static InstallationInfo BuildSingle(ReferenceData rf, MeterAbonent abonent, Action<string> warn)
    {
        Parts parts = new(rf);
        parts.Add(MeterKinds.IsPlastic(abonent.Kind) ? aea.ahu.BI() : aea.ahu.Bh(), 1);
        parts.AddSet(aea.ahu.y(), 1);
        // A single cabinet with no cable is still built, only warned about.
        if (!abonent.Cable)
            warn(aea.ahu.Bi() + abonent.Who + aea.ahu.BJ());
        return Fill(parts, NewInfo(parts, aea.ahu.Bj() + (MeterKinds.IsPlastic(abonent.Kind) ? aea.ahu.BD() : aea.ahu.Bc()) + aea.ahu.BK() + abonent.Who + aea.ahu.Bk(), aea.ahu.BL()));
    }

    private static InstallationInfo BuildPanel(ReferenceData rf, MeterAbonent abonent, Action<string> warn)
    {
        Parts parts = new(rf);
        // A three-phase meter takes two boards; the second board adds one more set.
        int boards = abonent.Phases == 3 ? 2 : 1;
        parts.Add(aea.ahu.Bh(), 1);                                              // корпус
        parts.Add(aea.ahu.Bl(), boards);
        parts.AddSet(aea.ahu.BM(), 1);
        if (boards == 2) parts.AddSet(aea.ahu.Bm(), 1);
        parts.AddSet(aea.ahu.BN(), 1);
        parts.AddSet(aea.ahu.Bn(), 1);
        // Here a cabled meter is the case that gets the warning, the opposite of BuildSingle.
        if (abonent.Cable)
            warn(aea.ahu.BO() + abonent.Who + aea.ahu.Bo());
        return Fill(parts, NewInfo(parts, string.Format(aea.ahu.BP(), boards, abonent.Who), aea.ahu.Bp()));
    }

    private static InstallationInfo BuildKit(ReferenceData rf, MeterAbonent abonent)
    {
        Parts parts = new(rf);
        bool plastic = MeterKinds.IsPlastic(abonent.Kind);
        parts.Add(plastic ? aea.ahu.BI() : aea.ahu.Bh(), 1);
        // The kit key is made from cable, material and phase codes; AddSet returns false if it is
        // missing, and that result is ignored.
        parts.AddSet(aea.ahu.BQ() + (abonent.Cable ? aea.ahu.BR() : aea.ahu.Bq()) + aea.ahu.n() + (plastic ? aea.ahu.BS() : aea.ahu.Br()) + aea.ahu.n() + PhaseCode(abonent.Phases), 1);
        return Fill(parts, NewInfo(parts, aea.ahu.Bj() + (plastic ? aea.ahu.BD() : aea.ahu.Bc()) + aea.ahu.Bs() + (abonent.Cable ? aea.ahu.Bt() : aea.ahu.BT()) + aea.ahu.BU() + (abonent.Phases == 3 ? aea.ahu.BV() : aea.ahu.Bu()) + aea.ahu.Bv() + abonent.Who + aea.ahu.Bk(), abonent.Cable ? aea.ahu.Bw() : aea.ahu.BW()));
    }

    /// <summary>Накопитель деталей сборки в порядке добавления.</summary>
    private sealed class Parts
    {
        private readonly ReferenceData _rf;
        private readonly List<string> _order = new();
        private readonly Dictionary<string, double> _qty = new(StringComparer.Ordinal);
        public readonly List<string> Sources = new();
        /// <summary>
        /// Maps one part key to another; Add looks it up once, so chains are not followed.
        /// </summary>
        public readonly Dictionary<string, string> Swap = new(StringComparer.Ordinal);

        public Parts(ReferenceData rf)
        {
            _rf = rf;
        }

        public void Add(string key, double qty)
        {
            if (Swap.TryGetValue(key, out string? swapped))
                key = swapped;
            // An unknown part key throws, stopping the whole pole build.
            if (!_rf.MeterParts.ContainsKey(key))
                throw new InvalidOperationException(aea.ahu.aDD() + key + aea.ahu.QR());
            // The first add fixes the row position; later adds only increase the quantity.
            if (!_qty.ContainsKey(key))
            {
                _order.Add(key);
                _qty[key] = 0;
            }
            _qty[key] += qty;
        }

        public bool AddSet(string key, int times = 1)
        {
            if (!_rf.MeterSets.TryGetValue(key, out var set))
                return false;
            // Quantities scale by times, e.g. 0.5 per set times 3 gives 1.5.
            foreach (KeyValuePair<string, double> part in set.Item2)
                Add(part.Key, part.Value * times);
            // Sources are kept unique and in first-seen order; empty names are skipped.
            if (set.Item1.Length > 0 && !Sources.Contains(set.Item1))
                Sources.Add(set.Item1);
            return true;
        }

        public List<InstallationRow> Rows() => _order.Select(Row).ToList();

        private InstallationRow Row(string key)
        {
            InstallationRow part = _rf.MeterParts[key];
            return new InstallationRow
            {
                Pos = aea.ahu.C(), Designation = part.Designation, Name = part.Name, Qty = Math.Round(_qty[key], 3),
                Unit = part.Unit, MassKg = part.MassKg, Note = part.Note,
            };
        }
    }
}
