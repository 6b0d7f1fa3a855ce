/*
 * Builds an in-memory set of lighting and electrical reference data from JSON files under a
 * reference directory. Load creates an empty instance and fills it in three steps: norms,
 * max-to-average ranges and maintenance factors from the lighting file; single-valued line, cable
 * and pole defaults from the remote-line file; then pole series, brackets, inlet panels and
 * foundations appended from every matching catalogue file. The J* helpers read properties
 * leniently, so a missing or wrong-typed value becomes a fallback and a partial file still loads.
 * After Load, the lookups Norm, SeriesByKey, MaxToAvgLimit and Maintenance only read what was
 * filled; no member of the class changes the data again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.IO;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.En
{
    /// <summary>Referentials (light norms, max-to-average, maintenance, line drop default, series pole schedule, brackets, inlet consoles) loaded from
    /// the reference directory. Each record carries its source.</summary>
    public sealed class EnReference
    {
        public List<LightNorm> Norms { get; } = new List<LightNorm>();
        /// <summary>Max-to-average ranges: the limit applies above a normative illuminance, between two values inclusive, or below one.</summary>
        public List<(double? AboveLx, double? FromLx, double? ToLx, double? BelowLx, double Limit)> MaxToAvg { get; } = new List<(double? AboveLx, double? FromLx, double? ToLx, double? BelowLx, double Limit)>();
        /// <summary>
        /// String properties start as the table's C value, which JStr also returns for an absent
        /// property, so to callers a missing file and a missing field look the same.
        /// </summary>
        public string MaxToAvgSource { get; private set; } = CoreStringTable.C();
        public double MaintenanceStreets14 { get; private set; }
        public double MaintenanceStreets56 { get; private set; }
        public double MaintenanceStreets7 { get; private set; }
        /// <summary>
        /// Starting at 1.0 keeps LED maintenance equal to the non-LED value when the lighting file
        /// or its factor is absent.
        /// </summary>
        public double MaintenanceLedFactor { get; private set; } = 1.0;
        public string MaintenanceSource { get; private set; } = CoreStringTable.C();
        public string MaintenanceNote { get; private set; } = CoreStringTable.C();
        public double VoltageDropDefaultPercent { get; private set; }
        public string VoltageDropSource { get; private set; } = CoreStringTable.C();
        public string VoltageDropNote { get; private set; } = CoreStringTable.C();
        public string VoltageDropDefaultNote { get; private set; } = CoreStringTable.C();
        public double CableRiseDefaultM { get; private set; }
        public string CableRiseNote { get; private set; } = CoreStringTable.C();
        public string DefaultCableMark { get; private set; } = CoreStringTable.C();
        /// <summary>
        /// Cores 4 and demand factor 1.0 survive when the remote file is missing, and ParseRemote
        /// reuses them as fallbacks for missing fields; the other numeric defaults stay 0.
        /// </summary>
        public int DefaultCableCores { get; private set; } = 4;
        public double DemandFactor { get; private set; } = 1.0;
        public string DemandFactorSource { get; private set; } = CoreStringTable.C();
        public double PowerFactorMin { get; private set; }
        public string PowerFactorSource { get; private set; } = CoreStringTable.C();
        public double RcdMa { get; private set; }
        public string RcdSource { get; private set; } = CoreStringTable.C();
        public string RcdNote { get; private set; } = CoreStringTable.C();
        public string OneSectionSource { get; private set; } = CoreStringTable.C();
        public string OneSectionNote { get; private set; } = CoreStringTable.C();
        public string PhasesSource { get; private set; } = CoreStringTable.C();
        public string PhasesNote { get; private set; } = CoreStringTable.C();
        public double PenMinCuMm2 { get; private set; }
        public double PenMinAlMm2 { get; private set; }
        public string PenSource { get; private set; } = CoreStringTable.C();
        /// <summary>
        /// Starts from the table's ww value rather than the general fallback, and ParseRemote
        /// replaces it only with a non-empty value, so a blank or missing field keeps this start.
        /// </summary>
        public string EndJointPlace { get; private set; } = CoreStringTable.ww();
        public string EndJointSource { get; private set; } = CoreStringTable.C();
        public string EndJointNote { get; private set; } = CoreStringTable.C();
        public double PoleWireReserveM { get; private set; }
        public string PoleWireName { get; private set; } = CoreStringTable.C();
        public string PoleWireMark { get; private set; } = CoreStringTable.C();
        public string PoleWireStandard { get; private set; } = CoreStringTable.C();
        public double ConsoleTiltDeg { get; private set; }
        public string ConsoleTiltSource { get; private set; } = CoreStringTable.C();
        /// <summary>
        /// Filled in file order from the console section; a row without a distance gets 0.
        /// </summary>
        public List<(string Kind, string Name, double DistanceM)> CurbDistance { get; } = new List<(string Kind, string Name, double DistanceM)>();
        public string CurbDistanceSource { get; private set; } = CoreStringTable.C();
        public List<ChecklistItem> Checklist { get; } = new List<ChecklistItem>();
        public List<PoleSeries> Series { get; } = new List<PoleSeries>();
        public List<Bracket> Brackets { get; } = new List<Bracket>();
        public List<InletPanel> Panels { get; } = new List<InletPanel>();
        public List<FoundationItem> Foundations { get; } = new List<FoundationItem>();
        /// <summary>Kinds the loader stamps on foundation items: the first and second foundation sections.</summary>
        public static string KindOf => CoreStringTable.wD();
        public static string KindDf => CoreStringTable.wQ();
        /// <summary>Protection of an inlet panel with a residual-current device.</summary>
        public const string KindRcd = "uzo";

        /// <summary>
        /// Returns the first match in list order with an ordinal string compare, or null. With
        /// duplicate keys the earlier-loaded entry wins.
        /// </summary>
        public LightNorm? Norm(string key) => Norms.FirstOrDefault(x => x.Key == key);

        /// <summary>
        /// Series are appended per catalogue file in ordinal file-name order, so with duplicate
        /// keys the series from the earliest file is returned.
        /// </summary>
        public PoleSeries? SeriesByKey(string key) => Series.FirstOrDefault(x => x.Key == key);

        /// <summary>
        /// Walks the ranges in file order and returns the first row that matches. Each row is
        /// tested above, then between, then below. Example: rows {Above 10, Limit 3} and {From 5,
        /// To 10, Limit 4}; at 10 lx the first test fails because 10 &gt; 10 is false, so 4 is
        /// returned; at 10.5 lx the first row gives 3.
        /// </summary>
        public double? MaxToAvgLimit(double normLx)
        {
            foreach (var range in MaxToAvg)
            {
                if (range.AboveLx is double above && normLx > above)
                {
                    return range.Limit;
                }
                // Both bounds must be present; a row with only From or only To never matches this
                // test.
                if (range.FromLx is double from && range.ToLx is double to && normLx >= from && normLx <= to)
                {
                    return range.Limit;
                }
                if (range.BelowLx is double below && normLx < below)
                {
                    return range.Limit;
                }
            }
            // Null when no row matches, including when the lighting file was never found.
            return null;
        }

        /// <summary>
        /// Picks the street factor by group and, for LED, scales it by the LED factor.
        /// </summary>
        public double Maintenance(int group, bool led)
        {
            // Groups up to 4, including zero or negatives, use the first value, 5 and 6 the
            // second, and 7 or more the third.
            var non = group <= 4 ? MaintenanceStreets14 : group <= 6 ? MaintenanceStreets56 : MaintenanceStreets7;
            // Example: non-LED 0.7 with LED factor 0.93 gives 0.651 after rounding to three
            // decimals.
            return led ? Math.Round(non * MaintenanceLedFactor, 3) : non;
        }

        /// <summary>Loads the lighting and remote-line norms and then every catalogue file of the norms folder, in ordinal name order.</summary>
        public static EnReference Load(string referenceDir)
        {
            // A missing file or folder is skipped silently and its values keep their defaults;
            // malformed JSON or a read failure throws out of Load.
            var r = new EnReference();
            var norms = Path.Combine(referenceDir, CoreStringTable.br());
            var lighting = Path.Combine(norms, CoreStringTable.Wb());
            var remote = Path.Combine(norms, CoreStringTable.WC());
            if (File.Exists(lighting))
            {
                r.ParseLighting(lighting);
            }
            if (File.Exists(remote))
            {
                r.ParseRemote(remote);
            }
            if (Directory.Exists(norms))
            {
                // Sorting ordinally makes the load order, and so which duplicate key wins,
                // independent of the file system's listing order; "B.json" sorts before "a.json".
                foreach (var file in Directory.GetFiles(norms, CoreStringTable.Wc()).OrderBy(w => w, StringComparer.Ordinal))
                {
                    r.ParseCatalogue(file);
                }
            }
            return r;
        }

        /// <summary>
        /// Returns the fallback when the element is not an object (including the Undefined value
        /// from JObj), the property is absent, or its value is not a JSON string, so a number there
        /// is not converted.
        /// </summary>
        static string JStr(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var v) || v.ValueKind != JsonValueKind.String)
            {
                return CoreStringTable.C();
            }
            return v.GetString() ?? CoreStringTable.C();
        }

        /// <summary>
        /// Only a JSON number is read; a number written as a string yields null, and callers then
        /// apply their own default.
        /// </summary>
        static double? JDouble(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var v) || v.ValueKind != JsonValueKind.Number)
            {
                return null;
            }
            return v.GetDouble();
        }

        /// <summary>
        /// A missing value becomes 0; Math.Round rounds halves to even, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        static int JInt(JsonElement el, string prop)
        {
            return (int)Math.Round(JDouble(el, prop) ?? 0);
        }

        /// <summary>
        /// An absent or non-array property yields an empty list, so the callers' foreach loops
        /// simply do nothing.
        /// </summary>
        static IEnumerable<JsonElement> JArray(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var v) || v.ValueKind != JsonValueKind.Array)
            {
                return new List<JsonElement>();
            }
            return v.EnumerateArray().ToList();
        }

        /// <summary>
        /// A missing property gives the default element, whose kind is Undefined, so later helper
        /// calls on it return fallbacks instead of throwing; ParseRemote relies on this to chain
        /// lookups on absent sections.
        /// </summary>
        static JsonElement JObj(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var v))
            {
                return default(JsonElement);
            }
            return v;
        }

        void ParseLighting(string file)
        {
            // JsonElement values depend on the document, so every value is read out into strings
            // and numbers before the using scope ends.
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            // Two levels: each group's jx value becomes Group, and each row's jx value becomes
            // Key.
            foreach (var group in JArray(root, CoreStringTable.Lb()))
            {
                foreach (var row in JArray(group, CoreStringTable.Ch()))
                {
                    Norms.Add(new LightNorm
                    {
                        Key = JStr(row, CoreStringTable.jx()),
                        Group = JStr(group, CoreStringTable.jx()),
                        GroupTitle = JStr(group, CoreStringTable.cC()),
                        Name = JStr(row, CoreStringTable.eu()),
                        EAvgLx = JDouble(row, CoreStringTable.WD()) ?? 0,
                        LuminanceCdM2 = JDouble(row, CoreStringTable.Wd()),
                        Source = JStr(row, CoreStringTable.CH()).Length > 0 ? JStr(row, CoreStringTable.CH()) : JStr(group, CoreStringTable.CH()),
                        Note = JStr(row, CoreStringTable.CL()).Length > 0 ? JStr(row, CoreStringTable.CL()) : JStr(group, CoreStringTable.CL()),
                    });
                }
            }
            var mr = JObj(root, CoreStringTable.WE());
            MaxToAvgSource = JStr(mr, CoreStringTable.CH());
            foreach (var row in JArray(mr, CoreStringTable.Ch()))
            {
                // Tuple order is Above, From, To, Below, Limit; a missing limit becomes 0, so such
                // a range returns a zero limit when it matches.
                MaxToAvg.Add((JDouble(row, CoreStringTable.We()), JDouble(row, CoreStringTable.WF()), JDouble(row, CoreStringTable.Wf()), JDouble(row, CoreStringTable.WG()), JDouble(row, CoreStringTable.Wg()) ?? 0));
            }
            var mt = JObj(root, CoreStringTable.WH());
            MaintenanceSource = JStr(mt, CoreStringTable.CH());
            MaintenanceNote = JStr(mt, CoreStringTable.CL());
            // Absent factor keeps 1.0.
            MaintenanceLedFactor = JDouble(mt, CoreStringTable.Wh()) ?? 1.0;
            foreach (var row in JArray(mt, CoreStringTable.Ch()))
            {
                // Only the row whose key equals the table's WI value sets the street factors; if
                // several match the last wins, and if none match they stay 0.
                if (JStr(row, CoreStringTable.jx()) == CoreStringTable.WI())
                {
                    MaintenanceStreets14 = JDouble(row, CoreStringTable.Wi()) ?? 0;
                    MaintenanceStreets56 = JDouble(row, CoreStringTable.WJ()) ?? 0;
                    MaintenanceStreets7 = JDouble(row, CoreStringTable.Wj()) ?? 0;
                }
            }
        }

        void ParseRemote(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            var vd = JObj(root, CoreStringTable.WK());
            VoltageDropDefaultPercent = JDouble(vd, CoreStringTable.Wk()) ?? 0;
            VoltageDropSource = JStr(vd, CoreStringTable.CH());
            VoltageDropNote = JStr(vd, CoreStringTable.CL());
            VoltageDropDefaultNote = JStr(vd, CoreStringTable.WL());
            CableRiseDefaultM = JDouble(JObj(root, CoreStringTable.Wl()), CoreStringTable.WM()) ?? 0;
            CableRiseNote = JStr(JObj(root, CoreStringTable.Wl()), CoreStringTable.CL());
            DefaultCableMark = JStr(JObj(root, CoreStringTable.Wm()), CoreStringTable.jF());
            // The cast truncates, unlike JInt, which rounds: 3.7 becomes 3 here.
            DefaultCableCores = (int)(JDouble(JObj(root, CoreStringTable.Wm()), CoreStringTable.Kt()) ?? 4);
            DemandFactor = JDouble(JObj(root, CoreStringTable.WN()), CoreStringTable.LE()) ?? 1.0;
            DemandFactorSource = JStr(JObj(root, CoreStringTable.WN()), CoreStringTable.CH());
            PowerFactorMin = JDouble(JObj(root, CoreStringTable.Wn()), CoreStringTable.LE()) ?? 0;
            PowerFactorSource = JStr(JObj(root, CoreStringTable.Wn()), CoreStringTable.CH());
            RcdMa = JDouble(JObj(root, CoreStringTable.WO()), CoreStringTable.Wo()) ?? 0;
            RcdSource = JStr(JObj(root, CoreStringTable.WO()), CoreStringTable.CH());
            RcdNote = JStr(JObj(root, CoreStringTable.WO()), CoreStringTable.CL());
            OneSectionSource = JStr(JObj(root, CoreStringTable.WP()), CoreStringTable.CH());
            OneSectionNote = JStr(JObj(root, CoreStringTable.WP()), CoreStringTable.CL());
            PhasesSource = JStr(JObj(root, CoreStringTable.Wp()), CoreStringTable.CH());
            PhasesNote = JStr(JObj(root, CoreStringTable.Wp()), CoreStringTable.CL());
            var ej = JObj(root, CoreStringTable.WQ());
            var ejp = JStr(ej, CoreStringTable.LJ());
            // Only a non-empty value replaces the starting place.
            if (ejp != null && ejp.Length > 0)
            {
                EndJointPlace = ejp;
            }
            EndJointSource = JStr(ej, CoreStringTable.CH());
            EndJointNote = JStr(ej, CoreStringTable.CL());
            var pw = JObj(root, CoreStringTable.Wq());
            PoleWireName = JStr(pw, CoreStringTable.eu());
            PoleWireMark = JStr(pw, CoreStringTable.jF());
            PoleWireStandard = JStr(pw, CoreStringTable.rm());
            PoleWireReserveM = JDouble(pw, CoreStringTable.WR()) ?? 0;
            var pen = JObj(root, CoreStringTable.Hw());
            PenMinCuMm2 = JDouble(pen, CoreStringTable.Wr()) ?? 0;
            PenMinAlMm2 = JDouble(pen, CoreStringTable.WS()) ?? 0;
            PenSource = JStr(pen, CoreStringTable.Ws());
            // The same section supplies the console tilt and the curb distances.
            var cr = JObj(root, CoreStringTable.WT());
            ConsoleTiltDeg = JDouble(cr, CoreStringTable.Wt()) ?? 0;
            ConsoleTiltSource = JStr(cr, CoreStringTable.WU());
            CurbDistanceSource = JStr(cr, CoreStringTable.Wu());
            foreach (var row in JArray(cr, CoreStringTable.WV()))
            {
                CurbDistance.Add((JStr(row, CoreStringTable.jx()), JStr(row, CoreStringTable.eu()), JDouble(row, CoreStringTable.Wv()) ?? 0));
            }
            // Checklist rows sit at the root of the file, not inside a section.
            foreach (var row in JArray(root, CoreStringTable.WW()))
            {
                Checklist.Add(new ChecklistItem { Key = JStr(row, CoreStringTable.jx()), Text = JStr(row, CoreStringTable.ix()), Source = JStr(row, CoreStringTable.CH()) });
            }
        }

        void ParseCatalogue(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            // Read once per file and stamped on every series, bracket, panel and foundation from
            // that file, so PageImage resolves pages against that file's folder.
            var manufacturer = JStr(root, CoreStringTable.Ww());
            var pages = JStr(root, CoreStringTable.WX());
            foreach (var item in JArray(root, CoreStringTable.kk()))
            {
                var series = new PoleSeries
                {
                    Key = JStr(item, CoreStringTable.jx()),
                    Name = JStr(item, CoreStringTable.eu()),
                    Designation = JStr(item, CoreStringTable.jS()),
                    Manufacturer = manufacturer,
                    Shape = JStr(item, CoreStringTable.Wx()),
                    Mount = JStr(item, CoreStringTable.WY()),
                    PagesDir = pages,
                    Kind = JStr(item, CoreStringTable.ie()),
                    BracketGroup = JStr(item, CoreStringTable.Wy()),
                    BuiltinLuminaire = JStr(item, CoreStringTable.WZ()),
                    Tu = JStr(item, CoreStringTable.Wz()),
                    Page = JInt(item, CoreStringTable.ks()),
                    HatchMm = JStr(item, CoreStringTable.wA()),
                };
                // Non-string notes are skipped.
                foreach (var note in JArray(item, CoreStringTable.jN()))
                {
                    if (note.ValueKind == JsonValueKind.String)
                    {
                        series.Notes.Add(note.GetString() ?? CoreStringTable.C());
                    }
                }
                foreach (var size in JArray(item, CoreStringTable.rt()))
                {
                    // A size without a height gets 0; the other numeric fields stay null when
                    // absent.
                    series.Sizes.Add(new PoleSize
                    {
                        HeightM = JDouble(size, CoreStringTable.wa()) ?? 0,
                        BuriedM = JDouble(size, CoreStringTable.wB()),
                        BottomDiameterMm = JDouble(size, CoreStringTable.wb()),
                        MassKg = JDouble(size, CoreStringTable.jY()),
                        WallMm = JStr(size, CoreStringTable.wC()),
                        Anchor = JStr(size, CoreStringTable.wc()),
                        Block = JStr(size, CoreStringTable.wD()),
                        Mark = JStr(size, CoreStringTable.jF()),
                    });
                }
                Series.Add(series);
            }
            foreach (var group in JArray(root, CoreStringTable.wd()))
            {
                foreach (var model in JArray(group, CoreStringTable.jX()))
                {
                    Brackets.Add(new Bracket
                    {
                        Group = JStr(group, CoreStringTable.Ji()),
                        ForSeries = JStr(group, CoreStringTable.wE()),
                        Page = JInt(group, CoreStringTable.ks()),
                        PagesDir = pages,
                        TiltDeg = JDouble(group, CoreStringTable.we()),
                        Mark = JStr(model, CoreStringTable.jF()),
                        ReachM = (JDouble(model, CoreStringTable.wF()) ?? JDouble(model, CoreStringTable.wf()) ?? 0) / 1000.0,
                        HeightM = (JDouble(model, CoreStringTable.iw()) ?? 0) / 1000.0,
                        MassKg = JDouble(model, CoreStringTable.jY()) ?? 0,
                        Arms = Math.Max(1, JInt(model, CoreStringTable.wG())),
                        TipMm = JDouble(model, CoreStringTable.wg()),
                        ArmsFromDrawing = JStr(model, CoreStringTable.wH()) == CoreStringTable.wh(),
                    });
                }
            }
            foreach (var system in JArray(JObj(root, CoreStringTable.wI()), CoreStringTable.wi()))
            {
                foreach (var model in JArray(system, CoreStringTable.jX()))
                {
                    Panels.Add(new InletPanel
                    {
                        Family = JStr(system, CoreStringTable.eu()),
                        Mark = JStr(model, CoreStringTable.jF()),
                        Protection = JStr(model, CoreStringTable.Pt()),
                        Devices = Math.Max(1, JInt(model, CoreStringTable.wJ()) + JInt(model, CoreStringTable.wj())),
                        RatedA = JDouble(model, CoreStringTable.wK()),
                        Terminals = JStr(system, CoreStringTable.wk()),
                        CableMaxCores = JInt(system, CoreStringTable.wL()),
                        CableMaxMm2 = JDouble(system, CoreStringTable.wl()) ?? 0,
                        CableMinMm2 = JDouble(system, CoreStringTable.wM()),
                        MassKg = JDouble(model, CoreStringTable.jY()) ?? JDouble(system, CoreStringTable.jY()),
                        ForPoles = JStr(system, CoreStringTable.wm()),
                        BottomDiameterExactMm = JDouble(system, CoreStringTable.wN()),
                        BottomDiameterMinMm = JDouble(system, CoreStringTable.wn()),
                        InnerDiameterOverMm = JDouble(system, CoreStringTable.wO()),
                        Wide = model.ValueKind == JsonValueKind.Object && model.TryGetProperty(CoreStringTable.wo(), out var wide) && wide.ValueKind == JsonValueKind.True,
                        Page = JInt(system, CoreStringTable.ks()),
                        PagesDir = pages,
                    });
                }
            }
            // Three foundation sections, each stamped with its own kind string; a missing section
            // adds nothing.
            AddFoundations(JObj(root, CoreStringTable.wP()), CoreStringTable.wD(), pages);
            AddFoundations(JObj(root, CoreStringTable.wp()), CoreStringTable.wQ(), pages);
            AddFoundations(JObj(root, CoreStringTable.wq()), CoreStringTable.wc(), pages);
        }

        /// <summary>
        /// Returns the fallback when the folder has zero length or the page is 0 or less, which
        /// covers items whose page JInt defaulted to 0. Otherwise it joins the folder, a separator,
        /// the page number formatted with the table's format in invariant culture, and a suffix.
        /// </summary>
        public static string PageImage(string pagesDir, int page)
        {
            return pagesDir.Length == 0 || page <= 0 ? CoreStringTable.C() : pagesDir + CoreStringTable.wR() + page.ToString(CoreStringTable.wr(), CultureInfo.InvariantCulture) + CoreStringTable.wS();
        }

        void AddFoundations(JsonElement section, string kind, string pages)
        {
            // Concrete class and page come from the section, so all models of one section share
            // them.
            foreach (var model in JArray(section, CoreStringTable.jX()))
            {
                var item = new FoundationItem
                {
                    Kind = kind,
                    HeightFromM = JDouble(model, CoreStringTable.ws()),
                    HeightToM = JDouble(model, CoreStringTable.wT()),
                    HeightOverM = JDouble(model, CoreStringTable.wt()),
                    DepthMm = JDouble(model, CoreStringTable.SR()),
                    BoreDiameterMm = JDouble(model, CoreStringTable.wU()),
                    ConcreteM3 = JDouble(model, CoreStringTable.wu()),
                    ConcreteClass = JStr(section, CoreStringTable.wV()),
                    Page = JInt(section, CoreStringTable.ks()),
                    PagesDir = pages,
                    MassKg = JDouble(model, CoreStringTable.jY()),
                    MassNote = JStr(model, CoreStringTable.wv()),
                };
                // The single mark is added first when non-empty, then any strings from the mark
                // list; non-string entries are skipped.
                if (JStr(model, CoreStringTable.jF()).Length > 0)
                {
                    item.Marks.Add(JStr(model, CoreStringTable.jF()));
                }
                foreach (var mark in JArray(model, CoreStringTable.wW()))
                {
                    if (mark.ValueKind == JsonValueKind.String)
                    {
                        item.Marks.Add(mark.GetString() ?? CoreStringTable.C());
                    }
                }
                Foundations.Add(item);
            }
        }
    }
}
