/*
 * Builds the metering assemblies for one pole from its list of abonents, using the meter parts and
 * meter sets held in ReferenceData. Build first gathers every abonent whose place matches the NQ
 * entry into one shared pole cabinet (PoleCabinet). It then walks all abonents in input order and
 * adds a single cabinet, a panel or a kit for each one, depending on its place. Each builder
 * collects quantities in its own Parts accumulator, which checks keys against rf.MeterParts and
 * expands named sets from rf.MeterSets. Fill then copies the collected rows into the header made
 * by NewInfo. Problems are reported as warnings, and an unknown part key throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Spec;

/// <summary>Шкафы и панели учёта и их комплектации (СТП 33243.20.262-17).</summary>
public static class MeterCabinets
{
    private const string Doc = "СТП 33243.20.262-17";

    /// <summary>
    /// Only exactly 3 phases maps to w(). Every other value, including 0 or negative, maps to W().
    /// </summary>
    private static string PhaseCode(int phases) => phases == 3 ? CoreStringTable.w() : CoreStringTable.W();
    /// <summary>
    /// Ranks the four known cabinet codes 0–3 and any other string 4, so that the two-cabinet set
    /// key in PoleCabinet is built in a fixed order whatever order Split produced.
    /// </summary>
    private static int CabinetRank(string cabinet) => cabinet == CoreStringTable.W() ? 0 : cabinet == CoreStringTable.w() ? 1 : cabinet == CoreStringTable.X() ? 2 : cabinet == CoreStringTable.x() ? 3 : 4;

    /// <summary>Размещение счётчиков по шкафам.</summary>
    public static List<string> Split(int single, int three)
    {
        // Only the total and the single-phase count choose the layout. Three-phase meters count
        // through the total and the fallback branches. A total of 0 or less matches no branch and
        // returns an empty list. A total above four is treated like four, so the result never has
        // more than two cabinets.
        int total = single + three;
        List<string> lows = new();
        if (total == 1)
            lows.Add(single == 1 ? CoreStringTable.W() : CoreStringTable.w());
        else if (total == 2)
            lows.Add(single == 2 ? CoreStringTable.X() : single == 1 ? CoreStringTable.x() : CoreStringTable.Y());
        else if (total == 3)
        {
            // Example: single=2, three=1 gives total 3. That takes this branch and yields X() and
            // then w(), because single is not 3.
            if (single >= 2) { lows.Add(CoreStringTable.X()); lows.Add(single == 3 ? CoreStringTable.W() : CoreStringTable.w()); }
            else if (single == 1) { lows.Add(CoreStringTable.x()); lows.Add(CoreStringTable.w()); }
            else { lows.Add(CoreStringTable.Y()); lows.Add(CoreStringTable.w()); }
        }
        else if (total >= 4)
        {
            if (single >= 4) { lows.Add(CoreStringTable.X()); lows.Add(CoreStringTable.X()); }
            else if (single == 3) { lows.Add(CoreStringTable.X()); lows.Add(CoreStringTable.x()); }
            else if (single == 2) { lows.Add(CoreStringTable.x()); lows.Add(CoreStringTable.x()); }
            else if (single == 1) { lows.Add(CoreStringTable.x()); lows.Add(CoreStringTable.Y()); }
            else { lows.Add(CoreStringTable.Y()); lows.Add(CoreStringTable.Y()); }
        }
        return lows;
    }

    /// <summary>Сборки учёта для одного столба. Предупреждения дописываются
    /// в warnings с номером столба.</summary>
    public static List<InstallationInfo> Build(ReferenceData rf, IReadOnlyList<MeterAbonent> abonents, bool servicePole, string poleNumber, List<string>? warnings = null)
    {
        // If warnings is null, the message is dropped. Otherwise each message is prefixed with
        // bO(), the pole number and aC().
        void Warn(string text) => warnings?.Add(CoreStringTable.bO() + poleNumber + CoreStringTable.aC() + text);

        List<InstallationInfo> result = new();
        // With no meter parts in the reference, no assembly is built and no warning is given.
        if (rf.MeterParts.Count == 0)
            return result;

        // All pole-mounted meters share one cabinet assembly, which is placed first in the result,
        // ahead of the per-abonent assemblies.
        List<MeterAbonent> onPole = abonents.Where(a => MeterKinds.Place(a.Kind) == CoreStringTable.NQ()).ToList();
        if (onPole.Count > 0)
            result.Add(PoleCabinet(rf, onPole, servicePole, Warn));

        foreach (MeterAbonent abonent in abonents)
        {
            string place = MeterKinds.Place(abonent.Kind);
            // An abonent whose place matches none of these three entries adds nothing in this
            // loop.
            if (place == CoreStringTable.y())
                result.Add(BuildSingle(rf, abonent, Warn));
            else if (place == CoreStringTable.Z())
                result.Add(BuildPanel(rf, abonent, Warn));
            else if (place == CoreStringTable.z())
                result.Add(BuildKit(rf, abonent));
        }
        return result;
    }

    /// <summary>Заголовок сборки и её источники.</summary>
    private static InstallationInfo NewInfo(Parts parts, string title, string note = "")
    {
        // Source reads parts.Sources, so NewInfo has to run after every AddSet call. Fill(parts,
        // NewInfo(parts, …)) keeps that order. With no sources, Source is ab() followed by C().
        return new InstallationInfo
        {
            Key = CoreStringTable.C(), Title = title, Kind = CoreStringTable.aA(), InstalledOn = CoreStringTable.aa(),
            Symbol = CoreStringTable.aB(), Source = CoreStringTable.ab() + (parts.Sources.Count > 0 ? CoreStringTable.aC() + string.Join(CoreStringTable.ac(), parts.Sources) : CoreStringTable.C()), Note = note,
        };
    }

    private static InstallationInfo Fill(Parts parts, InstallationInfo info)
    {
        // Rows come out in the order each part key was first added, not sorted.
        info.Rows.AddRange(parts.Rows());
        return info;
    }

    /// <summary>Шкаф учёта на опоре: в него идут не более четырёх счётчиков,
    /// об остальных — предупреждение.</summary>
    private static InstallationInfo PoleCabinet(ReferenceData rf, List<MeterAbonent> abonents, bool servicePole, Action<string> warn)
    {
        List<MeterAbonent> meters = abonents;
        // The cabinet takes at most four meters. The rest are named in a warning and left out of
        // every count below.
        if (meters.Count > 4)
        {
            warn(string.Format(CoreStringTable.aD(), meters.Count, CoreStringTable.ab(),
                string.Join(CoreStringTable.L(), meters.Skip(4).Select(a => a.Who))));
            meters = meters.Take(4).ToList();
        }

        // The plastic variant is chosen only when all meters are plastic. A mix warns and falls
        // back to the non-plastic parts.
        bool plastic = meters.All(a => MeterKinds.IsPlastic(a.Kind));
        if (!plastic && meters.Any(a => MeterKinds.IsPlastic(a.Kind)))
            warn(CoreStringTable.ad());

        bool allCable = meters.All(a => a.Cable);
        bool mixedCable = !allCable && meters.Any(a => a.Cable);
        // Any phase count other than 3 is counted as single-phase.
        int single = meters.Count(a => a.Phases != 3);
        int three = meters.Count - single;

        List<string> cabinets = Split(single, three);
        bool twoCabinets = cabinets.Count == 2;
        Parts parts = new(rf);
        // The swap must be set before any Add. From here on, every Add of aE(), including those
        // inside AddSet, is booked under ae().
        if (plastic) parts.Swap[CoreStringTable.aE()] = CoreStringTable.ae();            // основной корпус — пластиковый
        foreach (string cabinet in cabinets)
            parts.Add(CoreStringTable.aF() + (plastic ? CoreStringTable.aG() : CoreStringTable.af()) + (cabinet.Contains(CoreStringTable.ag()) ? CoreStringTable.aH() : CoreStringTable.W()), 1);

        List<int> setsPerCabinet = new();
        foreach (string cabinet in cabinets)
        {
            // All-cable cabinets get 1 set each and mixed ones get 2. Otherwise the count comes
            // from the ah() set's entry for that cabinet code, truncated to int. A missing set or
            // cabinet gives 0 and a warning. Example: two cabinets, all cable, gives sets = 1 + 1
            // = 2.
            int count = allCable ? 1 : mixedCable ? 2 : rf.MeterSets.TryGetValue(CoreStringTable.ah(), out var entry) && entry.Item2.TryGetValue(cabinet, out var value) ? (int)value : 0;
            if (count == 0) warn(CoreStringTable.aI() + cabinet + CoreStringTable.ai());
            setsPerCabinet.Add(count);
        }

        int sets = setsPerCabinet.Sum();
        if (sets > 0) parts.Add(plastic ? CoreStringTable.aj() : CoreStringTable.aJ(), sets);
        if (plastic && sets > 0) parts.Add(CoreStringTable.aK(), sets);

        int cabled = meters.Count(a => a.Cable);
        if (cabled > 0)
        {
            // Plastic adds ak() once per cabinet; otherwise aL() is added once per cabled meter.
            if (plastic) parts.Add(CoreStringTable.ak(), cabinets.Count); else parts.Add(CoreStringTable.aL(), cabled);
            foreach (string cabinet in cabinets) parts.Add(cabinet.Contains(CoreStringTable.ag()) ? CoreStringTable.aM() : CoreStringTable.al(), 1);
            // These sources are added by hand because the parts above come from Add, which records
            // no source.
            parts.Sources.Add(twoCabinets ? plastic ? CoreStringTable.aO() : CoreStringTable.an() : plastic ? CoreStringTable.aN() : CoreStringTable.am());
        }
        else
            parts.Sources.Add(twoCabinets ? plastic ? CoreStringTable.aQ() : CoreStringTable.ap() : plastic ? CoreStringTable.aP() : CoreStringTable.ao());

        parts.Add(CoreStringTable.aq(), cabinets.Count);

        string placeCode = servicePole ? CoreStringTable.ar() : CoreStringTable.aR();
        bool found;
        if (mixedCable)
        {
            found = false; warn(CoreStringTable.aS());
        }
        else if (!allCable)
        {
            // With no cable, two cabinets look up a set named by both codes in CabinetRank order.
            // One cabinet uses the place code and its own cabinet code.
            found = twoCabinets ? parts.AddSet(CoreStringTable.aT() + string.Join(CoreStringTable.at(), cabinets.OrderBy(b => CabinetRank(b)))) : parts.AddSet(CoreStringTable.@as() + placeCode + CoreStringTable.n() + cabinets[0]);
        }
        else
        {
            string phaseCode = three > 0 ? CoreStringTable.w() : CoreStringTable.W();
            // The && short-circuits, so when the cabinet or phase checks fail, AddSet is not
            // called and found is false with no parts added.
            found = twoCabinets
                ? cabinets.All(a => a.Contains(CoreStringTable.ag())) && (three == 0 || !cabinets.Contains(CoreStringTable.X())) && parts.AddSet(CoreStringTable.au() + phaseCode)
                : parts.AddSet(CoreStringTable.aU() + placeCode + CoreStringTable.n() + phaseCode);
        }

        // Mixed cable has already warned above, so it is excluded here to avoid a second message.
        if (!found && !mixedCable) warn(string.Format(CoreStringTable.aV(), meters.Count, string.Join(CoreStringTable.av(), cabinets), allCable ? CoreStringTable.aw() : CoreStringTable.aW(), CoreStringTable.ab()));
        if (twoCabinets & servicePole) warn(CoreStringTable.aX());
        parts.AddSet(twoCabinets ? CoreStringTable.aY() : CoreStringTable.ax(), 1);
        // Only per-cabinet set counts from 1 to 3 add an ay() set. Counts of 0 or above 3 add
        // none.
        foreach (int cabinetSets in setsPerCabinet.Where(a => a >= 1 && a <= 3)) parts.AddSet(CoreStringTable.ay() + cabinetSets, 1);
        parts.AddSet(twoCabinets ? CoreStringTable.az() : CoreStringTable.aZ(), 1);
        // AddSet's result is ignored here and on the lines above, so a missing set adds nothing
        // and raises no warning.
        if (!plastic && sets > 0) parts.AddSet(CoreStringTable.BA(), sets);

        string cabinetName = (twoCabinets ? CoreStringTable.Bb() : cabinets[0].Contains(CoreStringTable.ag()) ? CoreStringTable.BB() : CoreStringTable.Ba()) + CoreStringTable.BC() + (plastic ? CoreStringTable.BD() : CoreStringTable.Bc()) + CoreStringTable.Bd();
        // The cabinet codes in the title are rewritten through Replace: W() becomes Be() and w()
        // becomes BF().
        string title = string.Format(CoreStringTable.BE(), cabinetName, meters.Count, string.Join(CoreStringTable.av(), cabinets).Replace(CoreStringTable.W(), CoreStringTable.Be()).Replace(CoreStringTable.w(), CoreStringTable.BF()),
            mixedCable ? CoreStringTable.Bg() : allCable ? CoreStringTable.BG() : CoreStringTable.Bf(), sets);
        return Fill(parts, NewInfo(parts, title, CoreStringTable.BH()));
    }

    /// <summary>Одиночный шкаф учёта; для счётчика без кабеля — предупреждение.</summary>
    private static InstallationInfo BuildSingle(ReferenceData rf, MeterAbonent abonent, Action<string> warn)
    {
        Parts parts = new(rf);
        parts.Add(MeterKinds.IsPlastic(abonent.Kind) ? CoreStringTable.BI() : CoreStringTable.Bh(), 1);
        // The return value is ignored, so if this set is missing the assembly holds only the
        // housing row.
        parts.AddSet(CoreStringTable.y(), 1);
        if (!abonent.Cable)
            warn(CoreStringTable.Bi() + abonent.Who + CoreStringTable.BJ());
        return Fill(parts, NewInfo(parts, CoreStringTable.Bj() + (MeterKinds.IsPlastic(abonent.Kind) ? CoreStringTable.BD() : CoreStringTable.Bc()) + CoreStringTable.BK() + abonent.Who + CoreStringTable.Bk(), CoreStringTable.BL()));
    }

    private static InstallationInfo BuildPanel(ReferenceData rf, MeterAbonent abonent, Action<string> warn)
    {
        Parts parts = new(rf);
        // A three-phase abonent gets two boards and the extra Bm() set; any other phase count gets
        // one.
        int boards = abonent.Phases == 3 ? 2 : 1;
        parts.Add(CoreStringTable.Bh(), 1);                                              // корпус
        parts.Add(CoreStringTable.Bl(), boards);
        parts.AddSet(CoreStringTable.BM(), 1);
        if (boards == 2) parts.AddSet(CoreStringTable.Bm(), 1);
        parts.AddSet(CoreStringTable.BN(), 1);
        parts.AddSet(CoreStringTable.Bn(), 1);
        // In a panel, cable is the case that warns, which is the opposite of BuildSingle.
        if (abonent.Cable)
            warn(CoreStringTable.BO() + abonent.Who + CoreStringTable.Bo());
        return Fill(parts, NewInfo(parts, string.Format(CoreStringTable.BP(), boards, abonent.Who), CoreStringTable.Bp()));
    }

    private static InstallationInfo BuildKit(ReferenceData rf, MeterAbonent abonent)
    {
        Parts parts = new(rf);
        bool plastic = MeterKinds.IsPlastic(abonent.Kind);
        parts.Add(plastic ? CoreStringTable.BI() : CoreStringTable.Bh(), 1);
        // The set key joins the cable choice, the material choice and the phase code with n(). If
        // no set has that name, only the housing is added and no warning is given.
        parts.AddSet(CoreStringTable.BQ() + (abonent.Cable ? CoreStringTable.BR() : CoreStringTable.Bq()) + CoreStringTable.n() + (plastic ? CoreStringTable.BS() : CoreStringTable.Br()) + CoreStringTable.n() + PhaseCode(abonent.Phases), 1);
        return Fill(parts, NewInfo(parts, CoreStringTable.Bj() + (plastic ? CoreStringTable.BD() : CoreStringTable.Bc()) + CoreStringTable.Bs() + (abonent.Cable ? CoreStringTable.Bt() : CoreStringTable.BT()) + CoreStringTable.BU() + (abonent.Phases == 3 ? CoreStringTable.BV() : CoreStringTable.Bu()) + CoreStringTable.Bv() + abonent.Who + CoreStringTable.Bk(), abonent.Cable ? CoreStringTable.Bw() : CoreStringTable.BW()));
    }

    /// <summary>Накопитель деталей сборки в порядке добавления.</summary>
    private sealed class Parts
    {
        private readonly ReferenceData _rf;
        private readonly List<string> _order = new();
        /// <summary>
        /// Keeps the summed quantity per part key. _order keeps the first-seen order, so a repeated
        /// key adds to its quantity without adding a new row.
        /// </summary>
        private readonly Dictionary<string, double> _qty = new(StringComparer.Ordinal);
        public readonly List<string> Sources = new();
        /// <summary>
        /// Maps one part key to another before lookup. The mapping is applied once, not chained.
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
            // The swapped key must exist in rf.MeterParts. Otherwise InvalidOperationException
            // aborts the whole Build call.
            if (!_rf.MeterParts.ContainsKey(key))
                throw new InvalidOperationException(CoreStringTable.aDD() + key + CoreStringTable.QR());
            if (!_qty.ContainsKey(key))
            {
                _order.Add(key);
                _qty[key] = 0;
            }
            _qty[key] += qty;
        }

        public bool AddSet(string key, int times = 1)
        {
            // Returns false and adds nothing when the set is unknown. Otherwise each part's
            // quantity is multiplied by times.
            if (!_rf.MeterSets.TryGetValue(key, out var set))
                return false;
            foreach (KeyValuePair<string, double> part in set.Item2)
                Add(part.Key, part.Value * times);
            // A set's source is recorded once, and only when it is not empty.
            if (set.Item1.Length > 0 && !Sources.Contains(set.Item1))
                Sources.Add(set.Item1);
            return true;
        }

        public List<InstallationRow> Rows() => _order.Select(Row).ToList();

        private InstallationRow Row(string key)
        {
            InstallationRow part = _rf.MeterParts[key];
            // The quantity is rounded to three decimals. All other fields are copied from the
            // reference part, and Pos is set to C().
            return new InstallationRow
            {
                Pos = CoreStringTable.C(), Designation = part.Designation, Name = part.Name, Qty = Math.Round(_qty[key], 3),
                Unit = part.Unit, MassKg = part.MassKg, Note = part.Note,
            };
        }
    }
}
