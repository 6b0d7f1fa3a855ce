/*
 * Keeps a bus scheme configuration of one or two sections and round-trips it through a flat string
 * dictionary. The configuration holds sources (transformers and generators), couplers between
 * sections, per-section reserves and free-text settings. Write clears every key under RuPrefix and
 * rewrites the whole state; Read rebuilds it and marks it Stored, or returns null when no section
 * count is present. Default builds an unstored configuration, and Align clamps sections and
 * transformer sources to one or two and drops whatever points past the last section. Reserve
 * helpers take each section's reserve from stored Reserves or derive its nominal from the most
 * common feeder rating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Scheme
{
    public sealed partial class RuConfig
    {
        /// <summary>
        /// Prefix of the section count key, the one key Read requires.
        /// </summary>
        public const string Prefix = "ru.";
        /// <summary>
        /// Used by PanelLinesOf whenever a section has no positive entry in PanelLines.
        /// </summary>
        public const int DefaultPanelLines = 4;

        public string BusMaterial { get; set; } = string.Empty;
        public string Conductors { get; set; } = string.Empty;
        public string Segregation { get; set; } = string.Empty;
        public string MeteringScheme { get; set; } = string.Empty;
        public string Shn { get; set; } = string.Empty;
        public string Telemechanics { get; set; } = string.Empty;

        public string SheetFormat { get; set; } = string.Empty;

        public List<RuReserve> Reserves { get; } = new List<RuReserve>();

        /// <summary>
        /// Keyed by section number; Read only loads sections 1 and 2, and Write only saves positive
        /// counts.
        /// </summary>
        public Dictionary<int, int> PanelLines { get; } = new Dictionary<int, int>();

        public string PanelType { get; set; } = string.Empty;

        public Dictionary<string, string> SheetOverrides { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        public bool Ats { get; set; }

        public double? BusA { get; set; }

        /// <summary>
        /// Returns the stored count only when it is positive; e.g. with PanelLines {1: 6}, section
        /// 1 gives 6 while section 2, or a stored 0, gives 4.
        /// </summary>
        public int PanelLinesOf(int section) =>
            PanelLines.TryGetValue(section, out var lines) && lines > 0 ? lines : DefaultPanelLines;

        // Признак записи конфигурации; false — конфигурация сформирована по умолчанию (Default).
        public bool Stored { get; private set; }

        /// <summary>
        /// Read only raises values below 1; Align is what caps it at 2.
        /// </summary>
        public int Sections { get; set; } = 1;            // 1 или 2
        public List<RuSource> Sources { get; } = new List<RuSource>();
        public List<RuCoupler> Couplers { get; } = new List<RuCoupler>();

        /// <summary>
        /// E.g. two sources and one coupler give "2х1".
        /// </summary>
        public string AtsVariant => Sources.Count + "х" + Couplers.Count;

        /// <summary>
        /// Line current of a three-phase transformer, I = S / (√3·U) with S in kVA and U in kV;
        /// e.g. 1000 kVA at 0.4 kV gives about 1443 A.
        /// </summary>
        public static double TransformerCurrentA(double snKva, double uKv) => snKva / (Math.Sqrt(3) * uKv);

        /// <summary>
        /// Collects warnings in a fixed order: unrated generators, ATS checks, empty sections, then
        /// negative reserves; an empty list means nothing to flag.
        /// </summary>
        public List<string> Remarks()
        {
            var remarks = new List<string>();
            // A generator counts as unrated when SnKva is null or not positive.
            foreach (var source in Sources.Where(s => s.IsGenerator && (!s.SnKva.HasValue || s.SnKva.Value <= 0)))
            {
                remarks.Add(source.Designation + " — резервный агрегат автоввода АВР");
            }

            if (Ats)
            {
                // ATS with fewer than two sources has no second input to switch to.
                if (Sources.Count < 2)
                {
                    remarks.Add("АВР без резервного ввода — резерв секции по генпланам проекта не выполняется (ТС СКО, ст. 37777)");
                }
                // Lists sources and couplers whose apparatus lacks a motor drive, each coupler
                // written as its two section numbers joined by a dash.
                var variant = Sources.Where(s => !s.Apparatus.MotorDrive).Select(s => s.Designation)
                    .Concat(Couplers.Where(c => !c.Apparatus.MotorDrive).Select(c => $"{c.SectionA}БВ–{c.SectionB}БВ")).ToList();
                if (variant.Count > 0)
                {
                    remarks.Add("АВР задействует " + string.Join(", ", variant) + " согласно матрице схем включения ABBYG 34-103169");
                }
            }

            for (var s = 1; s <= Sections; s++)
            {
                // A section is empty when no source sits on it and no coupler touches it from
                // either side.
                if (!Sources.Any(x => x.Section == s) && !Couplers.Any(c => c.SectionA == s || c.SectionB == s))
                {
                    remarks.Add($"Секция ШН{s}: фидеры и выключатели не заданы — требуется открытие рабочего места");
                }
            }

            // A negative Count, which Read loads as is, yields a remark; SheetReserves drops these
            // same entries.
            foreach (var reserve in Reserves.Where(r => r.Count < 0))
            {
                remarks.Add($"Секция ШН{reserve.Section}: резерв0 — стационарное исполнение выключателя без комбинированного прибора (планки прокатки)");
            }

            return remarks;
        }

        /// <summary>
        /// A reserve stored for the section wins, and only the first one found is used; otherwise
        /// ReserveRule derives one and byRule is set true so the caller can tell the two apart.
        /// </summary>
        public RuReserve ReserveOf(int section, IEnumerable<double?> feederNominals, out bool byRule,
            IEnumerable<double?> tpNominals = null)
        {
            var stored = Reserves.FirstOrDefault(r => r.Section == section);
            byRule = stored == null;
            return stored ?? ReserveRule(section, feederNominals, tpNominals);
        }

        /// <summary>
        /// Picks the most frequent positive feeder rating; ties go to the value seen most often in
        /// tpNominals, then to the smallest. E.g. feeders 250, 250, 400, 400, 630 with tp 400 give
        /// 400; without tp they give 250. With no positive ratings NominalA stays null, and Count
        /// is always 1.
        /// </summary>
        public static RuReserve ReserveRule(int section, IEnumerable<double?> feederNominals,
            IEnumerable<double?> tpNominals = null)
        {
            var nominals = NominalsOf(feederNominals);
            double? nominal = null;
            if (nominals.Count > 0)
            {
                // Size of the largest group of equal ratings.
                var top = nominals.GroupBy(n => n).Max(g => g.Count());
                var candidates = nominals.GroupBy(n => n)
                    .Where(g => g.Count() == top).Select(g => g.Key).ToList();
                // An absent tp list counts as empty, so only the ascending order breaks ties.
                var tp = tpNominals == null ? new List<double>() : NominalsOf(tpNominals);
                nominal = candidates.OrderByDescending(v => tp.Count(x => x == v))
                    .ThenBy(v => v).First();
            }

            return new RuReserve { Section = section, Count = 1, NominalA = nominal };
        }

        /// <summary>
        /// With one section every list in bySection is merged whatever its key; with two, only the
        /// section's own list is copied, or an empty list when the key is missing.
        /// </summary>
        public List<double?> NominalsOf(int section, IReadOnlyDictionary<int, List<double?>> bySection)
        {
            if (Sections < 2)
            {
                return bySection.Values.SelectMany(v => v).ToList();
            }

            return bySection.TryGetValue(section, out var nominals) ? nominals.ToList() : new List<double?>();
        }

        /// <summary>
        /// Builds reserve rows for at most two sections, passing the ratings of every section as
        /// the tie-breaking tp list.
        /// </summary>
        public List<RuReserve> SheetReserves(IReadOnlyDictionary<int, List<double?>> bySection)
        {
            var reserves = new List<RuReserve>();
            // Clamps Sections to 1..2, so an unaligned value neither skips the loop nor runs past
            // two.
            var count = Math.Max(1, Math.Min(2, Sections));
            for (var s = 1; s <= count; s++)
            {
                var reserve = ReserveOf(s, NominalsOf(s, bySection), out _, bySection.Values.SelectMany(v => v));
                // Stored reserves with a zero or negative Count are left off; rule-derived ones
                // always have Count 1 and stay.
                if (reserve.Count > 0)
                {
                    // A fresh copy, so callers editing these rows don't change Reserves.
                    reserves.Add(new RuReserve { Section = s, Count = reserve.Count, NominalA = reserve.NominalA });
                }
            }

            return reserves;
        }

        /// <summary>
        /// Adds a generator with the lowest free number; e.g. with GeneratorPrefix+1 and +3 taken
        /// it uses +2. The section is clamped into 1..Sections.
        /// </summary>
        public RuSource AddGenerator(int section)
        {
            var n = 1;
            while (Sources.Any(s => s.Id == GeneratorPrefix + n))
            {
                n++;
            }

            var source = new RuSource
            {
                Id = GeneratorPrefix + n,
                Kind = RuSource.GeneratorKind,
                Designation = GeneratorPrefix + n,
                Section = Math.Max(1, Math.Min(Sections, section))
            };
            Sources.Add(source);
            return source;
        }

        /// <summary>
        /// Normalizes the configuration to the given transformer count, itself clamped to 1 or 2,
        /// and keeps sources, couplers and reserves within the clamped sections; Default calls it
        /// right after setting Sections.
        /// </summary>
        public void Align(int transformers)
        {
            transformers = Math.Max(1, Math.Min(2, transformers));
            if (Sections < 1) Sections = 1;
            if (Sections > 2) Sections = 2;
            // Only non-generator sources whose Id parses to a number above the count go; ids
            // TransformerNumber can't read give 0 and are kept.
            Sources.RemoveAll(s => !s.IsGenerator && TransformerNumber(s.Id) > transformers);
            for (var i = 1; i <= transformers; i++)
            {
                // A missing transformer source is inserted at index i-1, or at the end when the
                // list is shorter, and goes to section i, or to the last section when i exceeds
                // Sections.
                if (!Sources.Any(s => s.Id == TransformerPrefix + i))
                {
                    Sources.Insert(Math.Min(i - 1, Sources.Count), new RuSource
                    {
                        Id = TransformerPrefix + i,
                        Kind = RuSource.TransformerKind,
                        Designation = TransformerDesignationPrefix + i,
                        Section = Math.Min(i, Sections)
                    });
                }
            }

            foreach (var s in Sources)
            {
                // Sources left on a removed or invalid section move to the last section.
                if (s.Section < 1 || s.Section > Sections)
                {
                    s.Section = Sections;
                }
            }

            // Drops couplers that reach past the last section or join a section to itself, then
            // reserves for removed sections.
            Couplers.RemoveAll(c => c.SectionA > Sections || c.SectionB > Sections || c.SectionA == c.SectionB);
            Reserves.RemoveAll(r => r.Section > Sections);
        }

        /// <summary>
        /// Builds an unstored configuration with one section per transformer (1 or 2); with two
        /// sections it adds one coupler with RuCoupler's defaults.
        /// </summary>
        public static RuConfig Default(int transformers)
        {
            var n = Math.Max(1, Math.Min(2, transformers));
            var c = new RuConfig { Sections = n };
            c.Align(n);
            if (n == 2)
            {
                c.Couplers.Add(new RuCoupler());
            }

            return c;
        }

        /// <summary>
        /// Serializes into d, replacing everything under RuPrefix; flags are written as the set
        /// value only when true and empty strings are skipped, which Read turns back into false and
        /// empty.
        /// </summary>
        public void Write(IDictionary<string, string> d)
        {
            // Old keys must go first: Read takes sources and couplers by consecutive index until
            // one is missing, so stale keys from a longer list would come back as extra entries.
            // ToList copies the keys so d can change while looping.
            foreach (var key in d.Keys.Where(k => k.StartsWith(RuPrefix, StringComparison.Ordinal)).ToList())
            {
                d.Remove(key);
            }

            // Always written, since Read returns null without it.
            d[Prefix + CfSections] = Sections.ToString(CultureInfo.InvariantCulture);
            if (Ats)
            {
                d[CfAts] = set;
            }

            if (FeedersWithdrawable)
            {
                d[CfFeeders] = set;
            }

            if (SheetFormat.Length > 0)
            {
                d[CfSheetFormat] = SheetFormat;
            }

            SetValue(NameBusMaterial, BusMaterial);
            SetValue(NameConductors, Conductors);
            SetValue(NameSegregation, Segregation);
            SetValue(NameMeteringScheme, MeteringScheme);
            SetValue(NameShn, Shn);
            SetValue(NameTelemechanics, Telemechanics);
            SetValue(NamePanelType, PanelType);
            foreach (var pair in PanelLines.Where(p => p.Value > 0))
            {
                d[CfPanelLinesPrefix + pair.Key.ToString(CultureInfo.InvariantCulture)] =
                    pair.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (BusA.HasValue)
            {
                d[CfBusA] = Format(BusA);
            }

            for (var i = 0; i < Sources.Count; i++)
            {
                var source = Sources[i];
                // Sources get consecutive indexes from 0, matching the loop in Read that stops at
                // the first missing index.
                var p = InpPrefix + i.ToString(CultureInfo.InvariantCulture) + ".";
                d[p + CfSuffixId] = source.Id;
                d[p + CfSuffixKind] = source.Kind;
                d[p + CfSuffixDesignation] = source.Designation;
                d[p + CfSuffixSection] = source.Section.ToString(CultureInfo.InvariantCulture);
                if (source.SnKva.HasValue)
                {
                    d[p + CfSuffixSn] = Format(source.SnKva);
                }

                Set(d, p + CfSuffixApparatus, source.Apparatus);
                if (source.Meter.CtRatio.Length > 0)
                {
                    d[p + CfSuffixCtRatio] = source.Meter.CtRatio;
                }

                if (source.Meter.CtClass.Length > 0)
                {
                    d[p + CfSuffixCtClass] = source.Meter.CtClass;
                }

                if (source.Meter.MeterType.Length > 0)
                {
                    d[p + CfSuffixMeterType] = source.Meter.MeterType;
                }

                if (source.Meter.Ammeter)
                {
                    d[p + CfSuffixMeterAmmeter] = set;
                }

                if (source.Meter.Voltmeter)
                {
                    d[p + CfSuffixMeterVoltmeter] = set;
                }

                if (source.Meter.Digital)
                {
                    d[p + CfSuffixMeterDigital] = set;
                }

                if (source.Rkn)
                {
                    d[p + CfSuffixRkn] = set;
                }
            }

            for (var i = 0; i < Couplers.Count; i++)
            {
                var coupler = Couplers[i];
                var p = CouPrefix + i.ToString(CultureInfo.InvariantCulture) + ".";
                d[p + CfSuffixSectionA] = coupler.SectionA.ToString(CultureInfo.InvariantCulture);
                d[p + CfSuffixSectionB] = coupler.SectionB.ToString(CultureInfo.InvariantCulture);
                Set(d, p + CfSuffixApparatus, coupler.Apparatus);
            }

            foreach (var reserve in Reserves)
            {
                // Reserves are keyed by section number rather than list index, so two entries for
                // one section overwrite each other.
                var p = RePrefix + reserve.Section.ToString(CultureInfo.InvariantCulture) + ".";
                d[p + CfSuffixCount] = reserve.Count.ToString(CultureInfo.InvariantCulture);
                if (reserve.NominalA.HasValue)
                {
                    d[p + CfSuffixSn] = Format(reserve.NominalA);
                }
            }

            // Overrides with empty values aren't stored.
            foreach (var pair in SheetOverrides.Where(p => p.Value.Length > 0))
            {
                d[SheetPrefix + pair.Key] = pair.Value;
            }

            // Trims the value and skips it when only whitespace remains.
            void SetValue(string name, string value)
            {
                if (value.Trim().Length > 0)
                {
                    d[RuPrefix + name] = value.Trim();
                }
            }
        }

        /// <summary>
        /// Returns null when the section count is missing or not an integer; every other key is
        /// optional and falls back to empty, false, null or a default.
        /// </summary>
        public static RuConfig Read(IDictionary<string, string> d)
        {
            if (!d.TryGetValue(Prefix + CfSections, out var sec) ||
                !int.TryParse(sec, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sections))
            {
                return null;
            }

            // Sections is only floored at 1 here; values above 2 stay until Align runs.
            var c = new RuConfig
            {
                Stored = true,
                Sections = Math.Max(1, sections),
                Ats = Get(d, CfAts) == set,
                FeedersWithdrawable = Get(d, CfFeeders) == set,
                SheetFormat = Get(d, CfSheetFormat),
                BusMaterial = Get(d, CfBusMaterial),
                BusA = Parse(d, CfBusA),
                Conductors = Get(d, CfConductors),
                Segregation = Get(d, CfSegregation),
                MeteringScheme = Get(d, CfMeteringScheme),
                Shn = Get(d, CfShn),
                Telemechanics = Get(d, CfTelemechanics),
                PanelType = Get(d, CfPanelType)
            };
            // Panel line counts are read for sections 1 and 2 only, and non-positive ones are
            // ignored.
            for (var i = 1; i <= 2; i++)
            {
                if (int.TryParse(Get(d, CfPanelLinesPrefix + i), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var lines) && lines > 0)
                {
                    c.PanelLines[i] = lines;
                }
            }

            // Stops at the first index with no Id key, so a gap ends the list.
            for (var i = 0; d.ContainsKey(InpPrefix + i + "." + CfSuffixId); i++)
            {
                var p = InpPrefix + i + ".";
                // Any kind other than the generator kind is read as a transformer, and an
                // unreadable section falls back to 1.
                c.Sources.Add(new RuSource
                {
                    Id = Get(d, p + CfSuffixId),
                    Kind = Get(d, p + CfSuffixKind) == RuSource.GeneratorKind
                        ? RuSource.GeneratorKind : RuSource.TransformerKind,
                    Designation = Get(d, p + CfSuffixDesignation),
                    Section = int.TryParse(Get(d, p + CfSuffixSection), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var sect) ? sect : 1,
                    SnKva = Parse(d, p + CfSuffixSn),
                    Apparatus = ReadApparatus(d, p + CfSuffixApparatus),
                    Meter = new RuInputMeter
                    {
                        CtRatio = Get(d, p + CfSuffixCtRatio),
                        CtClass = Get(d, p + CfSuffixCtClass),
                        MeterType = Get(d, p + CfSuffixMeterType),
                        Ammeter = Get(d, p + CfSuffixMeterAmmeter) == set,
                        Voltmeter = Get(d, p + CfSuffixMeterVoltmeter) == set,
                        Digital = Get(d, p + CfSuffixMeterDigital) == set
                    },
                    Rkn = Get(d, p + CfSuffixRkn) == set
                });
            }

            // Couplers whose sections can't be parsed default to 1 and 2.
            for (var i = 0; d.ContainsKey(CouPrefix + i + "." + CfSuffixSectionA); i++)
            {
                var p = CouPrefix + i + ".";
                c.Couplers.Add(new RuCoupler
                {
                    SectionA = int.TryParse(Get(d, p + CfSuffixSectionA), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var a) ? a : 1,
                    SectionB = int.TryParse(Get(d, p + CfSuffixSectionB), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var b) ? b : 2,
                    Apparatus = ReadApparatus(d, p + CfSuffixApparatus)
                });
            }

            // Reserves are read only for sections 1..Sections; the count is kept even when zero or
            // negative.
            for (var s = 1; s <= c.Sections; s++)
            {
                var p = RePrefix + s + ".";
                if (d.TryGetValue(p + CfSuffixCount, out var count) &&
                    int.TryParse(count, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    c.Reserves.Add(new RuReserve
                    {
                        Section = s,
                        Count = number,
                        NominalA = Parse(d, p + CfSuffixSn)
                    });
                }
            }

            foreach (var pair in d.Where(e => e.Key.StartsWith(SheetPrefix, StringComparison.Ordinal)))
            {
                // Drops the first RuPrefix.Length + 3 characters of the key to recover the
                // override name.
                c.SheetOverrides[pair.Key.Substring(RuPrefix.Length + 3)] = pair.Value;
            }

            return c;
        }

        public bool FeedersWithdrawable { get; set; }

        /// <summary>
        /// Keeps only positive values; e.g. null, 0, 250, -1 give just 250.
        /// </summary>
        internal static List<double> NominalsOf(IEnumerable<double?> values) =>
            values.Where(v => v.HasValue && v.Value > 0).Select(v => v.Value).ToList();

        /// <summary>
        /// Uses the localized ATS text, filled with AtsVariant and the source and coupler counts
        /// when enabled.
        /// </summary>
        public string AtsText => Ats ? string.Format(Texts.Current.ScnAtsEnabled, AtsVariant, Sources.Count, Couplers.Count) : Texts.Current.ScnAtsDisabled;

        /// <summary>
        /// Kind falls back to the automatic switch kind when not stored; numbers go through Parse
        /// and flags compare to set.
        /// </summary>
        private static RuApparatus ReadApparatus(IDictionary<string, string> d, string prefix)
        {
            var kind = Get(d, prefix + CfSuffixKind);
            return new RuApparatus
            {
                Kind = kind != null && kind.Length > 0 ? kind : RuApparatus.KindAutomaticSwitch,
                Type = Get(d, prefix + CfSuffixDeviceType),
                NominalA = Parse(d, prefix + CfSuffixSn),
                Withdrawable = Get(d, prefix + CfSuffixWithdrawable) == set,
                MotorDrive = Get(d, prefix + CfSuffixMotorDrive) == set,
                Electronic = Get(d, prefix + CfSuffixElectronic) == set,
                Ir = Parse(d, prefix + RuApparatus.CfSuffixLongActuation),
                Tr = Parse(d, prefix + RuApparatus.CfSuffixLongDelayS),
                Isd = Parse(d, prefix + RuApparatus.CfSuffixShortActuation),
                Tsd = Parse(d, prefix + RuApparatus.CfSuffixShortDelay),
                Ii = Parse(d, prefix + RuApparatus.CfSuffixInstantaneous)
            };
        }

        /// <summary>
        /// Null when the key is absent, the value isn't an invariant-culture number, or it is not
        /// positive, so a stored 0 reads back as null.
        /// </summary>
        private static double? Parse(IDictionary<string, string> d, string key) =>
            d.TryGetValue(key, out var v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && x > 0
                ? x : null;

        /// <summary>
        /// Missing keys read as an empty string, never null.
        /// </summary>
        private static string Get(IDictionary<string, string> d, string key) =>
            d.TryGetValue(key, out var v) ? v : string.Empty;

        /// <summary>
        /// "T2" gives 2; "T", "G1" or "Tx" give 0.
        /// </summary>
        private static int TransformerNumber(string id) =>
            id.Length > 1 && id[0] == 'T' && int.TryParse(id.Substring(1), out var n) ? n : 0;

        /// <summary>
        /// Kind is always written; type, rating, flags and trip settings only when present, so
        /// Read's defaults restore the rest.
        /// </summary>
        private static void Set(IDictionary<string, string> d, string name, RuApparatus apparatus)
        {
            d[name + CfSuffixKind] = apparatus.Kind;
            if (apparatus.Type.Length > 0)
            {
                d[name + CfSuffixDeviceType] = apparatus.Type;
            }

            if (apparatus.NominalA.HasValue)
            {
                d[name + CfSuffixSn] = Format(apparatus.NominalA);
            }

            if (apparatus.Withdrawable)
            {
                d[name + CfSuffixWithdrawable] = set;
            }

            if (apparatus.MotorDrive)
            {
                d[name + CfSuffixMotorDrive] = set;
            }

            if (apparatus.Electronic)
            {
                d[name + CfSuffixElectronic] = set;
            }

            // Trip settings are stored under RuApparatus suffixes, each skipped when null.
            foreach (var (key, value) in new (string, double?)[]
            {
                (RuApparatus.CfSuffixLongActuation, apparatus.Ir),
                (RuApparatus.CfSuffixLongDelayS, apparatus.Tr),
                (RuApparatus.CfSuffixShortActuation, apparatus.Isd),
                (RuApparatus.CfSuffixShortDelay, apparatus.Tsd),
                (RuApparatus.CfSuffixInstantaneous, apparatus.Ii)
            })
            {
                if (value.HasValue)
                {
                    d[name + key] = Format(value);
                }
            }
        }

        /// <summary>
        /// Invariant culture with at most three decimals, so 1443.3756 is written as "1443.376" and
        /// 250 as "250"; null gives an empty string.
        /// </summary>
        private static string Format(double? value) =>
            value.HasValue ? value.Value.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty;
    }
}
