using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.IO;

namespace Ixdavel.Core.En
{
    /// <summary>Referentials (light norms, max-to-average, maintenance, line drop default, series pole schedule, brackets, inlet consoles) loaded from
    /// the reference directory. Each record carries its source.</summary>
    public sealed class EnReference
    {
        public List<LightNorm> Norms { get; } = new List<LightNorm>();
        /// <summary>Max-to-average ranges: the limit applies above a normative illuminance, between two values inclusive, or below one.</summary>
        public List<(double? AboveLx, double? FromLx, double? ToLx, double? BelowLx, double Limit)> MaxToAvg { get; } = new List<(double? AboveLx, double? FromLx, double? ToLx, double? BelowLx, double Limit)>();
        public string MaxToAvgSource { get; private set; } = En.aea.ahu.C();
        public double MaintenanceStreets14 { get; private set; }
        public double MaintenanceStreets56 { get; private set; }
        public double MaintenanceStreets7 { get; private set; }
        public double MaintenanceLedFactor { get; private set; } = 1.0;
        public string MaintenanceSource { get; private set; } = En.aea.ahu.C();
        public string MaintenanceNote { get; private set; } = En.aea.ahu.C();
        public double VoltageDropDefaultPercent { get; private set; }
        public string VoltageDropSource { get; private set; } = En.aea.ahu.C();
        public string VoltageDropNote { get; private set; } = En.aea.ahu.C();
        public string VoltageDropDefaultNote { get; private set; } = En.aea.ahu.C();
        public double CableRiseDefaultM { get; private set; }
        public string CableRiseNote { get; private set; } = En.aea.ahu.C();
        public string DefaultCableMark { get; private set; } = En.aea.ahu.C();
        public int DefaultCableCores { get; private set; } = 4;
        public double DemandFactor { get; private set; } = 1.0;
        public string DemandFactorSource { get; private set; } = En.aea.ahu.C();
        public double PowerFactorMin { get; private set; }
        public string PowerFactorSource { get; private set; } = En.aea.ahu.C();
        public double RcdMa { get; private set; }
        public string RcdSource { get; private set; } = En.aea.ahu.C();
        public string RcdNote { get; private set; } = En.aea.ahu.C();
        public string OneSectionSource { get; private set; } = En.aea.ahu.C();
        public string OneSectionNote { get; private set; } = En.aea.ahu.C();
        public string PhasesSource { get; private set; } = En.aea.ahu.C();
        public string PhasesNote { get; private set; } = En.aea.ahu.C();
        public double PenMinCuMm2 { get; private set; }
        public double PenMinAlMm2 { get; private set; }
        public string PenSource { get; private set; } = En.aea.ahu.C();
        public string EndJointPlace { get; private set; } = En.aea.ahu.ww();
        public string EndJointSource { get; private set; } = En.aea.ahu.C();
        public string EndJointNote { get; private set; } = En.aea.ahu.C();
        public double PoleWireReserveM { get; private set; }
        public string PoleWireName { get; private set; } = En.aea.ahu.C();
        public string PoleWireMark { get; private set; } = En.aea.ahu.C();
        public string PoleWireStandard { get; private set; } = En.aea.ahu.C();
        public double ConsoleTiltDeg { get; private set; }
        public string ConsoleTiltSource { get; private set; } = En.aea.ahu.C();
        public List<(string Kind, string Name, double DistanceM)> CurbDistance { get; } = new List<(string Kind, string Name, double DistanceM)>();
        public string CurbDistanceSource { get; private set; } = En.aea.ahu.C();
        public List<ChecklistItem> Checklist { get; } = new List<ChecklistItem>();
        public List<PoleSeries> Series { get; } = new List<PoleSeries>();
        public List<Bracket> Brackets { get; } = new List<Bracket>();
        public List<InletPanel> Panels { get; } = new List<InletPanel>();
        public List<FoundationItem> Foundations { get; } = new List<FoundationItem>();
        /// <summary>Kinds the loader stamps on foundation items: the first and second foundation sections.</summary>
        public static string KindOf => En.aea.ahu.wD();
        public static string KindDf => En.aea.ahu.wQ();
        /// <summary>Protection of an inlet panel with a residual-current device.</summary>
        public const string KindRcd = "uzo";

        public LightNorm? Norm(string key) => Norms.FirstOrDefault(x => x.Key == key);

        public PoleSeries? SeriesByKey(string key) => Series.FirstOrDefault(x => x.Key == key);

        /// <summary>
        /// Returns the limit of the first range that matches, in list order, so overlapping ranges
        /// resolve to whichever came first in the file. Each test needs its own bound to be
        /// present; a row that has none of them never matches. When no row matches, the result is
        /// null rather than zero.
        /// </summary>
        public double? MaxToAvgLimit(double normLx)
        {
            foreach (var range in MaxToAvg)
            {
                // Strictly above: a norm equal to AboveLx does not match this test.
                if (range.AboveLx is double above && normLx > above)
                {
                    return range.Limit;
                }
                // Both ends are inclusive. With From 10 and To 20, norms of 10 and 20 both match.
                if (range.FromLx is double from && range.ToLx is double to && normLx >= from && normLx <= to)
                {
                    return range.Limit;
                }
                // Strictly below: a norm equal to BelowLx does not match this test.
                if (range.BelowLx is double below && normLx < below)
                {
                    return range.Limit;
                }
            }
            return null;
        }

        /// <summary>
        /// Groups 1 to 4, 5 to 6 and 7 and above map to the three street factors. Group 0 or a
        /// negative group falls into the first band. For LED the factor is scaled and rounded to
        /// three places: 0.8 times 0.95 gives 0.76.
        /// </summary>
        public double Maintenance(int group, bool led)
        {
            var non = group <= 4 ? MaintenanceStreets14 : group <= 6 ? MaintenanceStreets56 : MaintenanceStreets7;
            // A missing street row leaves the factor at 0, and a missing LED factor leaves it at
            // 1.0, so the non-LED value passes through unchanged.
            return led ? Math.Round(non * MaintenanceLedFactor, 3) : non;
        }

        /// <summary>Loads the lighting and remote-line norms and then every catalogue file of the norms folder, in ordinal name order.</summary>
        public static EnReference Load(string referenceDir)
        {
            // Each file is optional. A missing file leaves the defaults in place: 0 for numbers,
            // the initializer value for strings, 1.0 and 4 where set.
            var r = new EnReference();
            var norms = Path.Combine(referenceDir, Ixdavel.Core.En.aea.ahu.br());
            var lighting = Path.Combine(norms, Ixdavel.Core.En.aea.ahu.Wb());
            var remote = Path.Combine(norms, Ixdavel.Core.En.aea.ahu.WC());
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
                // The ordinal sort makes the order of Series, Brackets, Panels and Foundations the
                // same on every machine. Norm and SeriesByKey return the first match, so when keys
                // repeat, the earlier file wins.
                foreach (var file in Directory.GetFiles(norms, Ixdavel.Core.En.aea.ahu.Wc()).OrderBy(w => w, StringComparer.Ordinal))
                {
                    r.ParseCatalogue(file);
                }
            }
            return r;
        }

        /// <summary>
        /// Never returns null. A missing property, a non-object element or a non-string value all
        /// yield the same value as an absent field.
        /// </summary>
        static string JStr(JsonElement el, string prop)
        {
            if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var v) || v.ValueKind != JsonValueKind.String)
            {
                return En.aea.ahu.C();
            }
            return v.GetString() ?? En.aea.ahu.C();
        }

        /// <summary>
        /// Only JSON numbers are read; a number written as a string yields null.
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
        /// Rounds to the nearest integer with banker's rounding, so 2.5 gives 2. An absent value
        /// gives 0.
        /// </summary>
        static int JInt(JsonElement el, string prop)
        {
            return (int)Math.Round(JDouble(el, prop) ?? 0);
        }

        /// <summary>
        /// The array is copied into a list so the result stays usable as an enumerable. It must
        /// still be consumed before the owning JsonDocument is disposed.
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
        /// Returns a default element, whose kind is Undefined, when the property is absent. Every
        /// J* reader treats that as missing, so chained lookups on absent sections never throw.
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
            // Elements are read only while the document is alive; every value is copied into a
            // string or double before the using block ends.
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            foreach (var group in JArray(root, Ixdavel.Core.En.aea.ahu.Lb()))
            {
                foreach (var row in JArray(group, Ixdavel.Core.En.aea.ahu.Ch()))
                {
                    Norms.Add(new LightNorm
                    {
                        Key = JStr(row, Ixdavel.Core.En.aea.ahu.jx()),
                        Group = JStr(group, Ixdavel.Core.En.aea.ahu.jx()),
                        GroupTitle = JStr(group, Ixdavel.Core.En.aea.ahu.cC()),
                        Name = JStr(row, Ixdavel.Core.En.aea.ahu.eu()),
                        EAvgLx = JDouble(row, Ixdavel.Core.En.aea.ahu.WD()) ?? 0,
                        LuminanceCdM2 = JDouble(row, Ixdavel.Core.En.aea.ahu.Wd()),
                        Source = JStr(row, Ixdavel.Core.En.aea.ahu.CH()).Length > 0 ? JStr(row, Ixdavel.Core.En.aea.ahu.CH()) : JStr(group, Ixdavel.Core.En.aea.ahu.CH()),
                        Note = JStr(row, Ixdavel.Core.En.aea.ahu.CL()).Length > 0 ? JStr(row, Ixdavel.Core.En.aea.ahu.CL()) : JStr(group, Ixdavel.Core.En.aea.ahu.CL()),
                    });
                }
            }
            var mr = JObj(root, Ixdavel.Core.En.aea.ahu.WE());
            MaxToAvgSource = JStr(mr, Ixdavel.Core.En.aea.ahu.CH());
            foreach (var row in JArray(mr, Ixdavel.Core.En.aea.ahu.Ch()))
            {
                MaxToAvg.Add((JDouble(row, Ixdavel.Core.En.aea.ahu.We()), JDouble(row, Ixdavel.Core.En.aea.ahu.WF()), JDouble(row, Ixdavel.Core.En.aea.ahu.Wf()), JDouble(row, Ixdavel.Core.En.aea.ahu.WG()), JDouble(row, Ixdavel.Core.En.aea.ahu.Wg()) ?? 0));
            }
            var mt = JObj(root, Ixdavel.Core.En.aea.ahu.WH());
            MaintenanceSource = JStr(mt, Ixdavel.Core.En.aea.ahu.CH());
            MaintenanceNote = JStr(mt, Ixdavel.Core.En.aea.ahu.CL());
            MaintenanceLedFactor = JDouble(mt, Ixdavel.Core.En.aea.ahu.Wh()) ?? 1.0;
            foreach (var row in JArray(mt, Ixdavel.Core.En.aea.ahu.Ch()))
            {
                // Only the row with this key sets the three street factors. If several rows match,
                // the last one wins.
                if (JStr(row, Ixdavel.Core.En.aea.ahu.jx()) == Ixdavel.Core.En.aea.ahu.WI())
                {
                    MaintenanceStreets14 = JDouble(row, Ixdavel.Core.En.aea.ahu.Wi()) ?? 0;
                    MaintenanceStreets56 = JDouble(row, Ixdavel.Core.En.aea.ahu.WJ()) ?? 0;
                    MaintenanceStreets7 = JDouble(row, Ixdavel.Core.En.aea.ahu.Wj()) ?? 0;
                }
            }
        }

        void ParseRemote(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            var vd = JObj(root, Ixdavel.Core.En.aea.ahu.WK());
            VoltageDropDefaultPercent = JDouble(vd, Ixdavel.Core.En.aea.ahu.Wk()) ?? 0;
            VoltageDropSource = JStr(vd, Ixdavel.Core.En.aea.ahu.CH());
            VoltageDropNote = JStr(vd, Ixdavel.Core.En.aea.ahu.CL());
            VoltageDropDefaultNote = JStr(vd, Ixdavel.Core.En.aea.ahu.WL());
            CableRiseDefaultM = JDouble(JObj(root, Ixdavel.Core.En.aea.ahu.Wl()), Ixdavel.Core.En.aea.ahu.WM()) ?? 0;
            CableRiseNote = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.Wl()), Ixdavel.Core.En.aea.ahu.CL());
            DefaultCableMark = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.Wm()), Ixdavel.Core.En.aea.ahu.jF());
            // Truncates toward zero rather than rounding, so 4.9 gives 4.
            DefaultCableCores = (int)(JDouble(JObj(root, Ixdavel.Core.En.aea.ahu.Wm()), Ixdavel.Core.En.aea.ahu.Kt()) ?? 4);
            DemandFactor = JDouble(JObj(root, Ixdavel.Core.En.aea.ahu.WN()), Ixdavel.Core.En.aea.ahu.LE()) ?? 1.0;
            DemandFactorSource = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.WN()), Ixdavel.Core.En.aea.ahu.CH());
            PowerFactorMin = JDouble(JObj(root, Ixdavel.Core.En.aea.ahu.Wn()), Ixdavel.Core.En.aea.ahu.LE()) ?? 0;
            PowerFactorSource = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.Wn()), Ixdavel.Core.En.aea.ahu.CH());
            RcdMa = JDouble(JObj(root, Ixdavel.Core.En.aea.ahu.WO()), Ixdavel.Core.En.aea.ahu.Wo()) ?? 0;
            RcdSource = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.WO()), Ixdavel.Core.En.aea.ahu.CH());
            RcdNote = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.WO()), Ixdavel.Core.En.aea.ahu.CL());
            OneSectionSource = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.WP()), Ixdavel.Core.En.aea.ahu.CH());
            OneSectionNote = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.WP()), Ixdavel.Core.En.aea.ahu.CL());
            PhasesSource = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.Wp()), Ixdavel.Core.En.aea.ahu.CH());
            PhasesNote = JStr(JObj(root, Ixdavel.Core.En.aea.ahu.Wp()), Ixdavel.Core.En.aea.ahu.CL());
            var ej = JObj(root, Ixdavel.Core.En.aea.ahu.WQ());
            var ejp = JStr(ej, Ixdavel.Core.En.aea.ahu.LJ());
            // The place is replaced only by a non-empty value, so an empty field keeps the
            // initializer default instead of blanking it. The other fields in this block take
            // whatever is read, including empty.
            if (ejp != null && ejp.Length > 0)
            {
                EndJointPlace = ejp;
            }
            EndJointSource = JStr(ej, Ixdavel.Core.En.aea.ahu.CH());
            EndJointNote = JStr(ej, Ixdavel.Core.En.aea.ahu.CL());
            var pw = JObj(root, Ixdavel.Core.En.aea.ahu.Wq());
            PoleWireName = JStr(pw, Ixdavel.Core.En.aea.ahu.eu());
            PoleWireMark = JStr(pw, Ixdavel.Core.En.aea.ahu.jF());
            PoleWireStandard = JStr(pw, Ixdavel.Core.En.aea.ahu.rm());
            PoleWireReserveM = JDouble(pw, Ixdavel.Core.En.aea.ahu.WR()) ?? 0;
            var pen = JObj(root, Ixdavel.Core.En.aea.ahu.Hw());
            PenMinCuMm2 = JDouble(pen, Ixdavel.Core.En.aea.ahu.Wr()) ?? 0;
            PenMinAlMm2 = JDouble(pen, Ixdavel.Core.En.aea.ahu.WS()) ?? 0;
            PenSource = JStr(pen, Ixdavel.Core.En.aea.ahu.Ws());
            var cr = JObj(root, Ixdavel.Core.En.aea.ahu.WT());
            ConsoleTiltDeg = JDouble(cr, Ixdavel.Core.En.aea.ahu.Wt()) ?? 0;
            ConsoleTiltSource = JStr(cr, Ixdavel.Core.En.aea.ahu.WU());
            CurbDistanceSource = JStr(cr, Ixdavel.Core.En.aea.ahu.Wu());
            foreach (var row in JArray(cr, Ixdavel.Core.En.aea.ahu.WV()))
            {
                CurbDistance.Add((JStr(row, Ixdavel.Core.En.aea.ahu.jx()), JStr(row, Ixdavel.Core.En.aea.ahu.eu()), JDouble(row, Ixdavel.Core.En.aea.ahu.Wv()) ?? 0));
            }
            foreach (var row in JArray(root, Ixdavel.Core.En.aea.ahu.WW()))
            {
                Checklist.Add(new ChecklistItem { Key = JStr(row, Ixdavel.Core.En.aea.ahu.jx()), Text = JStr(row, Ixdavel.Core.En.aea.ahu.ix()), Source = JStr(row, Ixdavel.Core.En.aea.ahu.CH()) });
            }
        }

        void ParseCatalogue(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            // Manufacturer and pages come from the file root and are stamped on every item, so
            // each record keeps the source it was loaded from.
            var manufacturer = JStr(root, Ixdavel.Core.En.aea.ahu.Ww());
            var pages = JStr(root, Ixdavel.Core.En.aea.ahu.WX());
            foreach (var item in JArray(root, Ixdavel.Core.En.aea.ahu.kk()))
            {
                var series = new PoleSeries
                {
                    Key = JStr(item, Ixdavel.Core.En.aea.ahu.jx()),
                    Name = JStr(item, Ixdavel.Core.En.aea.ahu.eu()),
                    Designation = JStr(item, Ixdavel.Core.En.aea.ahu.jS()),
                    Manufacturer = manufacturer,
                    Shape = JStr(item, Ixdavel.Core.En.aea.ahu.Wx()),
                    Mount = JStr(item, Ixdavel.Core.En.aea.ahu.WY()),
                    PagesDir = pages,
                    Kind = JStr(item, Ixdavel.Core.En.aea.ahu.ie()),
                    BracketGroup = JStr(item, Ixdavel.Core.En.aea.ahu.Wy()),
                    BuiltinLuminaire = JStr(item, Ixdavel.Core.En.aea.ahu.WZ()),
                    Tu = JStr(item, Ixdavel.Core.En.aea.ahu.Wz()),
                    Page = JInt(item, Ixdavel.Core.En.aea.ahu.ks()),
                    HatchMm = JStr(item, Ixdavel.Core.En.aea.ahu.wA()),
                };
                foreach (var note in JArray(item, Ixdavel.Core.En.aea.ahu.jN()))
                {
                    if (note.ValueKind == JsonValueKind.String)
                    {
                        // Entries that are not strings are skipped instead of throwing.
                        series.Notes.Add(note.GetString() ?? En.aea.ahu.C());
                    }
                }
                foreach (var size in JArray(item, Ixdavel.Core.En.aea.ahu.rt()))
                {
                    series.Sizes.Add(new PoleSize
                    {
                        HeightM = JDouble(size, Ixdavel.Core.En.aea.ahu.wa()) ?? 0,
                        BuriedM = JDouble(size, Ixdavel.Core.En.aea.ahu.wB()),
                        BottomDiameterMm = JDouble(size, Ixdavel.Core.En.aea.ahu.wb()),
                        MassKg = JDouble(size, Ixdavel.Core.En.aea.ahu.jY()),
                        WallMm = JStr(size, Ixdavel.Core.En.aea.ahu.wC()),
                        Anchor = JStr(size, Ixdavel.Core.En.aea.ahu.wc()),
                        Block = JStr(size, Ixdavel.Core.En.aea.ahu.wD()),
                        Mark = JStr(size, Ixdavel.Core.En.aea.ahu.jF()),
                    });
                }
                Series.Add(series);
            }
            foreach (var group in JArray(root, Ixdavel.Core.En.aea.ahu.wd()))
            {
                foreach (var model in JArray(group, Ixdavel.Core.En.aea.ahu.jX()))
                {
                    Brackets.Add(new Bracket
                    {
                        Group = JStr(group, Ixdavel.Core.En.aea.ahu.Ji()),
                        ForSeries = JStr(group, Ixdavel.Core.En.aea.ahu.wE()),
                        Page = JInt(group, Ixdavel.Core.En.aea.ahu.ks()),
                        PagesDir = pages,
                        TiltDeg = JDouble(group, Ixdavel.Core.En.aea.ahu.we()),
                        Mark = JStr(model, Ixdavel.Core.En.aea.ahu.jF()),
                        ReachM = (JDouble(model, Ixdavel.Core.En.aea.ahu.wF()) ?? JDouble(model, Ixdavel.Core.En.aea.ahu.wf()) ?? 0) / 1000.0,
                        HeightM = (JDouble(model, Ixdavel.Core.En.aea.ahu.iw()) ?? 0) / 1000.0,
                        MassKg = JDouble(model, Ixdavel.Core.En.aea.ahu.jY()) ?? 0,
                        Arms = Math.Max(1, JInt(model, Ixdavel.Core.En.aea.ahu.wG())),
                        TipMm = JDouble(model, Ixdavel.Core.En.aea.ahu.wg()),
                        ArmsFromDrawing = JStr(model, Ixdavel.Core.En.aea.ahu.wH()) == Ixdavel.Core.En.aea.ahu.wh(),
                    });
                }
            }
            foreach (var system in JArray(JObj(root, Ixdavel.Core.En.aea.ahu.wI()), Ixdavel.Core.En.aea.ahu.wi()))
            {
                foreach (var model in JArray(system, Ixdavel.Core.En.aea.ahu.jX()))
                {
                    Panels.Add(new InletPanel
                    {
                        Family = JStr(system, Ixdavel.Core.En.aea.ahu.eu()),
                        Mark = JStr(model, Ixdavel.Core.En.aea.ahu.jF()),
                        Protection = JStr(model, Ixdavel.Core.En.aea.ahu.Pt()),
                        Devices = Math.Max(1, JInt(model, Ixdavel.Core.En.aea.ahu.wJ()) + JInt(model, Ixdavel.Core.En.aea.ahu.wj())),
                        RatedA = JDouble(model, Ixdavel.Core.En.aea.ahu.wK()),
                        Terminals = JStr(system, Ixdavel.Core.En.aea.ahu.wk()),
                        CableMaxCores = JInt(system, Ixdavel.Core.En.aea.ahu.wL()),
                        CableMaxMm2 = JDouble(system, Ixdavel.Core.En.aea.ahu.wl()) ?? 0,
                        CableMinMm2 = JDouble(system, Ixdavel.Core.En.aea.ahu.wM()),
                        MassKg = JDouble(model, Ixdavel.Core.En.aea.ahu.jY()) ?? JDouble(system, Ixdavel.Core.En.aea.ahu.jY()),
                        ForPoles = JStr(system, Ixdavel.Core.En.aea.ahu.wm()),
                        BottomDiameterExactMm = JDouble(system, Ixdavel.Core.En.aea.ahu.wN()),
                        BottomDiameterMinMm = JDouble(system, Ixdavel.Core.En.aea.ahu.wn()),
                        InnerDiameterOverMm = JDouble(system, Ixdavel.Core.En.aea.ahu.wO()),
                        Wide = model.ValueKind == JsonValueKind.Object && model.TryGetProperty(Ixdavel.Core.En.aea.ahu.wo(), out var wide) && wide.ValueKind == JsonValueKind.True,
                        Page = JInt(system, Ixdavel.Core.En.aea.ahu.ks()),
                        PagesDir = pages,
                    });
                }
            }
            // Three sections share one reader, and each is tagged with its own kind constant.
            AddFoundations(JObj(root, Ixdavel.Core.En.aea.ahu.wP()), Ixdavel.Core.En.aea.ahu.wD(), pages);
            AddFoundations(JObj(root, Ixdavel.Core.En.aea.ahu.wp()), Ixdavel.Core.En.aea.ahu.wQ(), pages);
            AddFoundations(JObj(root, Ixdavel.Core.En.aea.ahu.wq()), Ixdavel.Core.En.aea.ahu.wc(), pages);
        }

        /// <summary>
        /// Returns the initializer-style empty value when there is no folder or the page is not
        /// positive. Otherwise the page number is formatted invariantly, so the path does not
        /// depend on the machine's culture.
        /// </summary>
        public static string PageImage(string pagesDir, int page)
        {
            return pagesDir.Length == 0 || page <= 0 ? En.aea.ahu.C() : pagesDir + Ixdavel.Core.En.aea.ahu.wR() + page.ToString(Ixdavel.Core.En.aea.ahu.wr(), CultureInfo.InvariantCulture) + Ixdavel.Core.En.aea.ahu.wS();
        }

        void AddFoundations(JsonElement section, string kind, string pages)
        {
            foreach (var model in JArray(section, Ixdavel.Core.En.aea.ahu.jX()))
            {
                var item = new FoundationItem
                {
                    Kind = kind,
                    HeightFromM = JDouble(model, Ixdavel.Core.En.aea.ahu.ws()),
                    HeightToM = JDouble(model, Ixdavel.Core.En.aea.ahu.wT()),
                    HeightOverM = JDouble(model, Ixdavel.Core.En.aea.ahu.wt()),
                    DepthMm = JDouble(model, Ixdavel.Core.En.aea.ahu.SR()),
                    BoreDiameterMm = JDouble(model, Ixdavel.Core.En.aea.ahu.wU()),
                    ConcreteM3 = JDouble(model, Ixdavel.Core.En.aea.ahu.wu()),
                    ConcreteClass = JStr(section, Ixdavel.Core.En.aea.ahu.wV()),
                    Page = JInt(section, Ixdavel.Core.En.aea.ahu.ks()),
                    PagesDir = pages,
                    MassKg = JDouble(model, Ixdavel.Core.En.aea.ahu.jY()),
                    MassNote = JStr(model, Ixdavel.Core.En.aea.ahu.wv()),
                };
                // The single mark goes first, then any list of marks. Duplicates between the two
                // are kept.
                if (JStr(model, Ixdavel.Core.En.aea.ahu.jF()).Length > 0)
                {
                    item.Marks.Add(JStr(model, Ixdavel.Core.En.aea.ahu.jF()));
                }
                foreach (var mark in JArray(model, Ixdavel.Core.En.aea.ahu.wW()))
                {
                    if (mark.ValueKind == JsonValueKind.String)
                    {
                        item.Marks.Add(mark.GetString() ?? En.aea.ahu.C());
                    }
                }
                Foundations.Add(item);
            }
        }
    }
}
