/*
 * Builds text for drawing sheets, such as pole labels, meter values and span and installation
 * descriptions, and holds the per-edit state used when re-placing poles along a route. Most
 * helpers are instance methods on small holder objects: the caller fills the holder's fields, then
 * passes a method as a predicate or selector to LINQ, so those fields must be set before the query
 * is enumerated. DelegateCache keeps a single delegate per stateless helper in static fields,
 * filled on first use with `??=`. CacheScope counts nested scopes over a shared pole cache and
 * drops that cache once the count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>Номер опоры из решения.</summary>
    static string FormatPoleLabel(int x, ref PlacementHolder y)
    {
        // An index outside the pole list, including a negative one, returns a table string instead
        // of throwing.
        if (x < 0 || x >= y.result.Poles.Count)
        {
            return StringTable.CLr();
        }
        // The label is a table prefix followed by the pole's Number as stored in the placement
        // result.
        return StringTable.VQ() + y.result.Poles[x].Number;
    }

    /// <summary>Форма слова после числа: 1 линия, 2 линии, 5 линий.</summary>
    internal static string PluralWord(int n) => n % 10 != 1 || n % 100 == 11 ? n % 10 is >= 2 and <= 4 && n % 100 is not (>= 12 and <= 14) ? StringTable.CLs() : StringTable.CLS() : StringTable.CLT();

    /// <summary>Число для листа (App.Num).</summary>
    internal static string FormatMeters(double x) => App.Num(x, StringTable.aSK());

    /// <summary>
    /// Disposable guard over the shared _poleCacheDepth counter. Each scope decrements the counter
    /// once, and _poleCache is cleared only when the count reaches zero. With a depth of 2, the
    /// first Dispose leaves 1 and keeps the cache; the second leaves 0 and sets the cache to null.
    /// </summary>
    private sealed class CacheScope : IDisposable
    {
        /// <summary>
        /// Makes repeated Dispose calls on the same scope do nothing, so one scope cannot decrement
        /// the shared depth twice.
        /// </summary>
        private bool _done;

        public void Dispose()
        {
            if (_done)
            {
                return;
            }
            _done = true;
            // The depth is clamped to 0, so extra disposals cannot leave a negative count that
            // would affect later scopes.
            if (--_poleCacheDepth <= 0)
            {
                _poleCacheDepth = 0;
                _poleCache = null;
            }
        }
    }

    /// <summary>
    /// Call sites fill these static fields with `DelegateCache.X ??=
    /// DelegateCache.Instance.Method`, so each delegate is created once and reused afterwards. None
    /// of the instance methods reads instance state, so the one shared Instance serves every field.
    /// </summary>
    [Serializable]
    private sealed class DelegateCache
    {
        public static Func<string, bool> IsNonEmpty;
        public static Func<(KlLineRecord, PoleRecord, ObjectId), string> TupleName;
        public static Func<string, bool> IsNonEmptyText;
        public static Func<PoleInstallation, string> InstallationText;
        public static Func<string, string> IdentityText;
        public static Func<PoleRecord, bool> IsLivePole;
        public static Func<PoleRecord, PoleRecord> DetachedPole;
        public static Func<PoleRecord, PoleRecord> DetachedCopy;
        public static Func<PoleRecord, string> PoleNumber;
        public static Func<(PoleRecord, double), double> TupleMeters;
        public static Func<RouteCircuit, int> CircuitSection;
        public static Func<SpanRecord, int> SpanSection;
        public static Func<SpanRecord, bool> HasNoMaxSpan;
        public static Func<SpanRecord, string> SpanDescription;
        public static Action<Dictionary<string, string>> DropPrimaryKey;
        public static Action<Dictionary<string, string>> SetPrimaryKey;
        public static Action<Dictionary<string, string>> SetSecondaryKey;
        public static Func<(double, int), double> TupleFirst;
        public static Action<Dictionary<string, string>> DropSecondaryKey;
        public static Func<Vector3d, bool> HasLength;
        public static Func<ObjectId, bool> IsValidId;
        public static Func<ObjectId, bool> IsNotNullId;
        public static Func<VruRecord, ObjectId> VruPoleId;
        public static Func<VruRecord, ObjectId> VruMeterPoleId;
        public static Func<ObjectId, bool> IsIdPresent;
        public static Func<PoleInstallation, bool> HasNoteText;
        public static Func<(PoleRecord, double), PoleRecord> TuplePole;
        public static Func<(PoleRecord, double), bool> TupleIsFeedPoint;
        public static Func<(PoleRecord, double), double> TupleDistance;
        public static Func<(PoleRecord, PlacedPole, double), double> TripleDistance;
        public static Func<string, bool> StartsWithPrefix;
        public static Func<(PoleRecord, double), bool> TupleHasSection;
        public static Func<ObjectId, bool> RouteIdFilter;
        public static Func<VruRecord, ObjectId> VruPoleIdAlt;
        public static Func<VruRecord, ObjectId> VruMeterIdAlt;
        public static Func<ObjectId, bool> IsNotNullIdC;
        public static Func<(PoleRecord, double), double> TupleDistanceAlt;
        public static Func<string, bool> StartsWithPrefixAlt;
        public static Func<(PoleRecord, double), double> TupleDistanceB;
        public static Func<(PoleRecord, double), PoleRecord> TuplePoleAlt;
        public static Func<string, string> PrefixedText;
        public static Func<PlacedPole, bool> IsVertexTagged;
        public static Func<PlacedPole, string> PlacedMark;
        public static Func<PlacedPole, string> PlacedPoleText;
        public static Func<string, bool> IsNotEmptyString;
        public static Func<ProximityHit, double> HitDistance;
        public static Func<(PoleRecord, double), double> TupleDistanceC;
        public static Predicate<(PoleRecord, double)> TupleFilter;
        public static Func<ObjectId, long> HandleValue;

        /// <summary>
        /// The single target object for every cached delegate. It carries no state.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Null input throws here because Length is read directly. IsNotEmptyText instead returns
        /// false for null.
        /// </summary>
        internal bool HasText(string x) => x.Length > 0;

        internal string LineNameOf((KlLineRecord, PoleRecord, ObjectId) f) => f.Item1.Name;

        internal bool HasTextAlt(string x) => x.Length > 0;

        internal string FormatInstallation(PoleInstallation x)
        {
            // Three table substrings in the note are each replaced with another table string
            // before the join. This includes the separator that the next line places between Key,
            // Qty and the note.
            string note = x.Note.Replace(StringTable.eu(), StringTable.GetString149()).Replace(StringTable.vH(), StringTable.GetString163()).Replace(StringTable.QU(), StringTable.GetString163());
            // Qty is formatted with the invariant culture, so the text does not depend on the
            // machine's locale.
            return $"{x.Key}{StringTable.vH()}{x.Qty.ToString(CultureInfo.InvariantCulture)}{StringTable.vH()}{note}";
        }

        internal string EchoText(string x) => x;

        /// <summary>
        /// Rejects records whose database object has been erased or whose id is no longer valid.
        /// </summary>
        internal bool IsLiveRecord(PoleRecord x) => !x.Id.IsErased && x.Id.IsValid;

        internal PoleRecord DetachRecord(PoleRecord x) => x.Detached();

        /// <summary>
        /// Does the same as DetachRecord. It is kept as a separate method because it fills a
        /// separate cache field.
        /// </summary>
        internal PoleRecord DetachCopy(PoleRecord x) => x.Detached();

        internal string PoleNumberOf(PoleRecord x) => x.Number;

        internal double PoleMetersOf((PoleRecord, double) x) => x.Item2;

        internal int CircuitSectionOf(RouteCircuit x) => x.Section;

        internal int SpanSectionOf(SpanRecord x) => x.Section;

        /// <summary>
        /// A span counts as lacking a maximum when Max is null, meaning no limit value was
        /// attached.
        /// </summary>
        internal bool SpanHasNoMax(SpanRecord x) => x.Max == null;

        /// <summary>
        /// Produces From number, separator, To number, table text, the length formatted by App.Num
        /// with a table format, then a closing table string.
        /// </summary>
        internal string SpanText(SpanRecord x) =>
            $"{x.From.Number}{StringTable.td()}{x.To.Number}{StringTable.Text710()}{App.Num(x.LengthM, StringTable.qB())}{StringTable.aWg()}";

        /// <summary>
        /// Dictionary.Remove does nothing when the key is absent, so this is safe to call on a
        /// dictionary without that key.
        /// </summary>
        internal void RemovePrimaryKey(Dictionary<string, string> x) => x.Remove(StringTable.aPC());

        /// <summary>
        /// The indexer adds the key or overwrites an existing value.
        /// </summary>
        internal void SetPrimaryValue(Dictionary<string, string> x) => x[StringTable.Ckp()] = StringTable.GetString13();

        internal void SetSecondaryValue(Dictionary<string, string> x) => x[StringTable.aPC()] = StringTable.GetString13();

        internal double WidthOf((double, int) x) => x.Item1;

        internal void RemoveSecondaryKey(Dictionary<string, string> x) => x.Remove(StringTable.amk());

        /// <summary>
        /// Vectors with length 1e-09 or shorter count as zero length, which absorbs floating-point
        /// noise from point subtraction.
        /// </summary>
        internal bool VectorHasLength(Vector3d x) => x.Length > 1e-09;

        internal bool IsNotNullIdD(ObjectId x) => !x.IsNull;

        internal bool IsNotNullIdE(ObjectId x) => !x.IsNull;

        internal ObjectId VruPoleOf(VruRecord x) => x.PoleId;

        internal ObjectId VruMeterOf(VruRecord x) => x.MeterPoleId;

        internal bool IsNotNullIdF(ObjectId x) => !x.IsNull;

        /// <summary>
        /// An installation counts as having a note when its Note differs from the table's default
        /// string.
        /// </summary>
        internal bool HasNoteChange(PoleInstallation x) => x.Note != StringTable.bQR();

        internal PoleRecord TuplePoleOf((PoleRecord, double) x) => x.Item1;

        internal bool TupleHasSectionAfter((PoleRecord, double) x) => x.Item1.SectionAfter.HasValue;

        internal double TupleMetersB((PoleRecord, double) x) => x.Item2;

        internal double TripleMetersOf((PoleRecord, PlacedPole, double) x) => x.Item3;

        /// <summary>
        /// Ordinal comparison keeps the prefix test independent of the current culture.
        /// </summary>
        internal bool StartsWithPrefixB(string x) => x.StartsWith(StringTable.brW(), StringComparison.Ordinal);

        internal bool TupleFeedPoint((PoleRecord, double) x) => x.Item1.FeedPoint;

        internal bool IsNotNullIdG(ObjectId x) => !x.IsNull;

        internal ObjectId VruPoleIdOf(VruRecord x) => x.PoleId;

        internal ObjectId VruMeterIdOf(VruRecord x) => x.MeterPoleId;

        internal bool IsNotNullIdH(ObjectId x) => !x.IsNull;

        internal double TupleMetersC((PoleRecord, double) x) => x.Item2;

        internal bool StartsWithPrefixC(string x) => x.StartsWith(StringTable.brW(), StringComparison.Ordinal);

        internal double TupleMetersD((PoleRecord, double) x) => x.Item2;

        internal PoleRecord TuplePoleOfD((PoleRecord, double) x) => x.Item1;

        internal string PrefixValue(string x) => StringTable.vc() + x;

        /// <summary>
        /// Both conditions are required: a vertex pole whose Reason lacks the table prefix returns
        /// false.
        /// </summary>
        internal bool IsVertexWithReason(PlacedPole x) => x.IsVertex && x.Reason.StartsWith(StringTable.DuS(), StringComparison.Ordinal);

        internal string PlacedLabel(PlacedPole x) => StringTable.VQ() + x.Number + StringTable.mW() + x.Reason;

        internal string PlacedMarkOf(PlacedPole x) => x.Mark;

        /// <summary>
        /// Both null and empty return false.
        /// </summary>
        internal bool IsNotEmptyText(string x) => !string.IsNullOrEmpty(x);

        internal double HitDistanceOf(ProximityHit x) => x.DistanceM;

        internal double TupleMetersE((PoleRecord, double) x) => x.Item2;

        internal bool TupleFeedPointE((PoleRecord, double) x) => x.Item1.FeedPoint;

        internal long HandleOf(ObjectId x) => x.Handle.Value;
    }

    /// <summary>
    /// Shared state for one route edit. The caller assigns the route, transaction, settings and id
    /// sets, then hands these methods to LINQ queries that sort existing poles into kept, moved and
    /// free groups. The id sets heads, withVru and withMeter must be non-null before StatusText
    /// runs, while moveAlso and keepAlso may be null.
    /// </summary>
    private sealed class RouteEditState
    {
        /// <summary>
        /// Selects which error message BuildSpanLookup throws, and whether a manual step can be
        /// used at all.
        /// </summary>
        public bool multi;
        public ProjectSettings Settings;
        public RouteInfo route;
        public ObjectId routeId;
        public Transaction Transaction;
        public HashSet<ObjectId> heads;
        public HashSet<ObjectId> withVru;
        public HashSet<ObjectId> withMeter;
        public HashSet<ObjectId> moveAlso;
        public HashSet<ObjectId> keepAlso;
        /// <summary>
        /// Scale from drawing units to meters. PointOfPole multiplies by it so distances can be
        /// compared with OnRouteToleranceM.
        /// </summary>
        public double MetersPerUnit;
        public List<PoleRecord> KeptPoles;
        public List<PlacedPole> FreePlacedPoles;
        public Dictionary<PlacedPole, PoleRecord> assign;
        public Polyline RoutePolyline;
        public Func<PoleRecord, bool> IsDeletable;
        public Func<(PoleRecord, double), bool> IsKeptCandidate;
        public Func<int, SpanLookup> SpanLookupFactory;
        public Func<(PoleRecord, double), IEnumerable<(PoleRecord, PlacedPole, double)>> CandidateSource;
        public Func<(PoleRecord, double), bool> IsUnassignedCandidate;

        internal SpanLookup BuildSpanLookup(int x)
        {
            // A lookup is returned only when multi and Settings.ManualStep are both true; any
            // other case throws. If multi is false, the message names the section x with wind and
            // ice. If multi is true but ManualStep is false, the message lists the route's span
            // tables and the circuit sections.
            if (!multi || !Settings.ManualStep)
            {
                string message = !multi
                    ? $"{StringTable.Dus()}{x}{StringTable.blk()}{Settings.Wind}{StringTable.Vc()}{Settings.Ice}"
                    : $"{StringTable.blL()}{SpanTablesText(route)}{StringTable.DuT()}{CircuitRules.SectionsText(CircuitSections(route, x))}{StringTable.blk()}{Settings.Wind}{StringTable.Vc()}{Settings.Ice}{StringTable.Dut()}";
                throw new InvalidOperationException(message);
            }
            // With a manual step, the span length comes directly from Settings.ManualStepM. Source
            // records the tables and sections this replaces, so the text can explain where the
            // value came from.
            var lookup = new SpanLookup { SpanM = Settings.ManualStepM };
            lookup.Source = $"{StringTable.blm()}{SpanTablesText(route)}{StringTable.DuU()}{CircuitRules.SectionsText(CircuitSections(route, x))}{StringTable.bln()}";
            return lookup;
        }

        /// <summary>
        /// Same result as MaxSpanAlt. Both delegate to MaxSpanForRoute with this route and
        /// settings.
        /// </summary>
        internal SpanLookup MaxSpanLookup(int x) => MaxSpanForRoute(route, x, Settings);

        internal bool IsOtherRoute(ObjectId x) => x != routeId;

        /// <summary>
        /// The cast throws InvalidCastException if the id opens an object that is not a Polyline.
        /// </summary>
        internal ObjectId StartPoleOfRoute(ObjectId x) => StartPoleOf(Transaction, (Polyline)Transaction.GetObject(x, OpenMode.ForRead));

        /// <summary>
        /// The checks run in priority order: head, VRU, meter, consumers, section break. A pole
        /// that is both a head and has a VRU gets the head string. Null means the pole has no
        /// reason to stay where it is.
        /// </summary>
        internal string StatusText(PoleRecord x)
        {
            if (heads.Contains(x.Id))
            {
                return StringTable.CLe();
            }
            if (withVru.Contains(x.Id))
            {
                return StringTable.CLE();
            }
            if (withMeter.Contains(x.Id))
            {
                return StringTable.CLd();
            }
            if (x.Consumers.Count > 0)
            {
                return StringTable.CLD();
            }
            return x.SectionAfter.HasValue ? StringTable.CLc() : null;
        }

        /// <summary>
        /// Locked poles yield null here, so only unlocked poles report a status.
        /// </summary>
        internal string UnlockedStatus(PoleRecord x) => !x.PlaceLocked ? StatusText(x) : null;

        /// <summary>
        /// True when the pole carries anything placed or entered by hand: a status, a changed
        /// installation note, manual ground text, a crossing, a locked mark, a manual strut or a
        /// lamp.
        /// </summary>
        internal bool NeedsGroundCheck(PoleRecord x)
        {
            if (StatusText(x) != null)
            {
                return true;
            }
            // Reading GroundManual.Length throws if GroundManual is null.
            if (x.Installations.Any(DelegateCache.HasNoteText ??= DelegateCache.Instance.HasNoteChange) || x.GroundManual.Length > 0 || x.GroundCrossing || x.MarkLocked)
            {
                return true;
            }
            return x.StrutManual.HasValue || x.Lamp;
        }

        /// <summary>
        /// A null moveAlso counts as empty. An unlocked pole that is marked freed also moves, even
        /// if it is not listed.
        /// </summary>
        internal bool IsMoveAlso(PoleRecord x) => (moveAlso?.Contains(x.Id) ?? false) || !x.PlaceLocked && x.PlaceFreed;

        /// <summary>
        /// keepAlso wins over everything else. Otherwise a pole is kept if it is locked or has an
        /// unlocked status, unless it must move. For example, a locked pole in moveAlso is not kept
        /// unless keepAlso also lists it.
        /// </summary>
        internal bool ShouldKeep(PoleRecord x) => (keepAlso?.Contains(x.Id) ?? false) || (x.PlaceLocked || UnlockedStatus(x) != null) && !IsMoveAlso(x);

        internal bool IsKeptTuple((PoleRecord, double) x) => ShouldKeep(x.Item1);

        /// <summary>
        /// A null keepAlso gives null from `?.`, which is not true, so the pole counts as not
        /// listed.
        /// </summary>
        internal bool NotKeptAlso(PoleRecord x) => !x.PlaceLocked && keepAlso?.Contains(x.Id) != true;

        /// <summary>
        /// IsFreeOnly and IsFreeNotKept split the non-kept poles into two complementary groups by
        /// NeedsGroundCheck.
        /// </summary>
        internal bool IsFreeOnly((PoleRecord, double) x) => !ShouldKeep(x.Item1) && NeedsGroundCheck(x.Item1);

        internal bool IsFreeNotKept((PoleRecord, double) x) => !ShouldKeep(x.Item1) && !NeedsGroundCheck(x.Item1);

        internal SpanLookup MaxSpanAlt(int x) => MaxSpanForRoute(route, x, Settings);

        /// <summary>
        /// Position is in drawing units. Multiplying by MetersPerUnit gives meters, the same frame
        /// as PlacedPole.Point.
        /// </summary>
        internal Pt PointOfPole(PoleRecord x) => new Pt(x.Position.X * MetersPerUnit, x.Position.Y * MetersPerUnit);

        /// <summary>
        /// True when no kept pole lies within OnRouteToleranceM of the placed pole.
        /// </summary>
        internal bool IsFarFromKept(PlacedPole x)
        {
            var matcher = new PlacedPoleMatcher { Owner = this, Target = x };
            return !KeptPoles.Any(matcher.IsNearTarget);
        }

        /// <summary>
        /// Select is lazy, so distances are computed, and FreePlacedPoles is read, only when the
        /// result is enumerated.
        /// </summary>
        internal IEnumerable<(PoleRecord, PlacedPole, double)> FreeCandidates((PoleRecord, double) c)
        {
            var builder = new CandidatePairBuilder { Owner = this, Candidate = c };
            return FreePlacedPoles.Select(builder.MakeCandidatePair);
        }

        /// <summary>
        /// ContainsValue scans every entry of assign, so the cost grows with the number of
        /// assignments.
        /// </summary>
        internal bool IsUnassigned((PoleRecord, double) c) => !assign.ContainsValue(c.Item1);

        internal void SetRouteVerts(Dictionary<string, string> x) => x[StringTable.CKq()] = VertsText(RoutePolyline);
    }

    /// <summary>
    /// Matches a tuple whose pole id equals EndId, which the caller sets before use.
    /// </summary>
    private sealed class EndMatcher
    {
        public ObjectId EndId;

        internal bool MatchesEnd((PoleRecord, double) x) => x.Item1.Id == EndId;
    }

    /// <summary>
    /// Target and Owner must both be set. The distance uses Owner.MetersPerUnit through
    /// PointOfPole.
    /// </summary>
    private sealed class PlacedPoleMatcher
    {
        public PlacedPole Target;
        public RouteEditState Owner;

        internal bool IsNearTarget(PoleRecord x) => Owner.PointOfPole(x).DistanceTo(Target.Point) <= OnRouteToleranceM;
    }

    /// <summary>
    /// Pairs the fixed Candidate pole with each placed pole, together with their distance in
    /// meters.
    /// </summary>
    private sealed class CandidatePairBuilder
    {
        public (PoleRecord, double) Candidate;
        public RouteEditState Owner;

        internal (PoleRecord, PlacedPole, double) MakeCandidatePair(PlacedPole x) =>
            (Candidate.Item1, x, Owner.PointOfPole(Candidate.Item1).DistanceTo(x.Point));
    }

    /// <summary>
    /// Same test as PlacedPoleMatcher.IsNearTarget, kept in a separate holder.
    /// </summary>
    private sealed class PlacedNearMatcher
    {
        public PlacedPole Target;
        public RouteEditState Owner;

        internal bool IsNearPlaced(PoleRecord x) => Owner.PointOfPole(x).DistanceTo(Target.Point) <= OnRouteToleranceM;
    }

    /// <summary>
    /// Holder with the same route-filter and start-pole lookup as RouteEditState, for callers that
    /// have only a route id and a transaction.
    /// </summary>
    private sealed class RouteStartFilter
    {
        public ObjectId routeId;
        public Transaction Transaction;

        internal bool IsOtherRouteE(ObjectId x) => x != routeId;

        /// <summary>
        /// Throws InvalidCastException if the id does not open a Polyline.
        /// </summary>
        internal ObjectId StartPoleOfRouteE(ObjectId x) => StartPoleOf(Transaction, (Polyline)Transaction.GetObject(x, OpenMode.ForRead));
    }

    /// <summary>
    /// fresh must be non-null before VruOnFresh runs, because its Id is read for every record.
    /// </summary>
    private sealed class FreshVruFilter
    {
        public ObjectId routeId;
        public PoleRecord fresh;
        public Func<ObjectId, bool> RouteIdFilter;
        public Func<VruRecord, bool> VruFilter;

        internal bool IsOtherRouteF(ObjectId x) => x != routeId;

        internal bool VruOnFresh(VruRecord x) => x.PoleId == fresh.Id;
    }

    private sealed class RouteEdit
    {
        public Polyline RoutePolylineF;

        /// <summary>
        /// Writes the vertex text of RoutePolylineF under the same key that
        /// RouteEditState.SetRouteVerts uses.
        /// </summary>
        internal void SetVerts(Dictionary<string, string> x) => x[StringTable.CKq()] = VertsText(RoutePolylineF);
    }

    private sealed class RouteProjector
    {
        public double MetersPerUnitF;
        public ObjectId routeId;
        public Transaction TransactionF;

        /// <summary>
        /// Converts to meters with MetersPerUnitF, in the same way as RouteEditState.PointOfPole.
        /// </summary>
        internal Pt ToPoint(PoleRecord x) => new Pt(x.Position.X * MetersPerUnitF, x.Position.Y * MetersPerUnitF);

        internal bool IsOtherRouteG(ObjectId x) => x != routeId;

        internal ObjectId StartPoleOfRouteG(ObjectId x) => StartPoleOf(TransactionF, (Polyline)TransactionF.GetObject(x, OpenMode.ForRead));
    }

    /// <summary>
    /// Turns a route point into text naming the nearest shape, or the first kerb, whose distance
    /// norm the point breaks. half is subtracted from measured distances before they are compared
    /// with a norm.
    /// </summary>
    private sealed class ProximityDescriber
    {
        public double half;
        public List<GeoShape> shapes;
        public List<KerbRecord> kerbs;
        public VliNorms RoadNorms;
        public List<Pt> Points;
        public List<PoleRecord> kept;
        public double Scale;
        public Func<string, double> AxisFunc;

        internal string DescribeAxis(double x)
        {
            // The negated test also catches NaN, so zero, negative and NaN values of half all use
            // the single-value form. Otherwise a range is shown: with half 0.5 and x 0.3, it runs
            // from 0 to 0.3.
            if (!(half > 0d))
            {
                return FormatMeters(x) + StringTable.SU();
            }
            return FormatMeters(Math.Max(0d, x - half)) + StringTable.Duu() + FormatMeters(x) + StringTable.aWg();
        }

        internal string DescribeNearest(Pt x)
        {
            var probes = new (string, Pt)[] { (StringTable.GetString30(), x) };
            // Assigns the norm resolver and the axis function on first use only. The default axis
            // function returns half for every key.
            var hits = Proximity.AtPoints(probes, shapes, DistanceNormSource.NormResolver ??= GeoScan.PoleNorm, AxisFunc ??= AxisValue);
            // The loop returns on its first pass, so it yields the nearest hit. With no hits, the
            // method falls through to the kerb check.
            foreach (ProximityHit hit in hits.OrderBy(DelegateCache.HitDistance ??= DelegateCache.Instance.HitDistanceOf))
            {
                return $"{hit.Shape.Kind.Title}{StringTable.BdX()}{DescribeAxis(hit.AxisM)}{StringTable.DuV()}{FormatMeters(hit.Norm.NormM)}{StringTable.BAk()}{hit.Norm.Source}{StringTable.dd()}";
            }

            Pt nearest = default;
            foreach (KerbRecord kerb in kerbs)
            {
                // A null RoadNorms or an unmatched road makes road null, and that kerb is skipped.
                var road = RoadNorms?.Road(kerb.Place, kerb.Build, kerb.Curb);
                if (road == null)
                {
                    continue;
                }
                double? norm = DistanceNorm.Number(road.Value);
                if (!norm.HasValue)
                {
                    continue;
                }
                double limit = norm.GetValueOrDefault();
                double distance = Proximity.Distance(x, kerb.Points, false, out nearest);
                // The kerb breaks the norm when distance minus half is below the limit, with a
                // 1e-09 tolerance. Distance 2.0, half 0.5 and limit 2.0 give 1.5 < 2.0, so it is
                // reported. Kerbs are checked in list order, and the first one that breaks its
                // norm is returned.
                if (distance - half < limit - 1e-09)
                {
                    return $"{StringTable.Duv()}{DescribeAxis(distance)}{StringTable.DuV()}{FormatMeters(limit)}{StringTable.BAk()}{road.Main}{StringTable.dd()}";
                }
            }
            // Null means no shape hit and no kerb broke its norm.
            return null;
        }

        /// <summary>
        /// The key is ignored; every axis gets the same value.
        /// </summary>
        internal double AxisValue(string x) => half;

        internal double AxisOffset(PlacedPole x)
        {
            (int, double, double) projection = default;
            RouteEditPlanner.Project(Points, x.Point, out projection);
            // Returns the third component of the projection of the placed point onto the route
            // points.
            return projection.Item3;
        }

        internal bool IsOnPoint(PlacedPole x)
        {
            var checker = new PoleNearPointChecker { Owner = this, Placed = x };
            // A vertex pole counts as on a point without any distance test.
            return checker.Placed.IsVertex || kept.Any(checker.IsNearPlacedPole);
        }

        internal string DescribePoint(double x) => DescribeNearest(AvoidPlacement.PointAt(Points, x));
    }

    private sealed class PoleNearPointChecker
    {
        public PlacedPole Placed;
        public ProximityDescriber Owner;

        /// <summary>
        /// Scales with Owner.Scale rather than a MetersPerUnit field, so Scale must be set on the
        /// owner.
        /// </summary>
        internal bool IsNearPlacedPole(PoleRecord x) =>
            new Pt(x.Position.X * Owner.Scale, x.Position.Y * Owner.Scale).DistanceTo(Placed.Point) <= OnRouteToleranceM;
    }

    private sealed class BranchContext
    {
        public ObjectId routeId;
        public Transaction TransactionH;
        public ObjectId headId;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the route itself always matches. Any other route
        /// matches only if it starts at headId and OwnBranchLetter returns null for it.
        /// </summary>
        internal bool IsOtherHeadBranch(ObjectId x) =>
            x == routeId || StartPoleOf(TransactionH, (Polyline)TransactionH.GetObject(x, OpenMode.ForRead)) == headId && OwnBranchLetter(TransactionH, x) == null;
    }

    private sealed class PrefixFilter
    {
        public string prefix;

        /// <summary>
        /// Returns the digits after the prefix, or 0 when the prefix is absent or the rest is not a
        /// plain number. With NumberStyles.None, a sign or whitespace fails, and so does overflow.
        /// With prefix "A", "A12" gives 12, while "A-1" and "B3" give 0.
        /// </summary>
        internal int ParseSuffix(PoleRecord x)
        {
            if (!x.Number.StartsWith(prefix, StringComparison.Ordinal)
                || !int.TryParse(x.Number.Substring(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int y))
            {
                return 0;
            }
            return y;
        }
    }

    private sealed class ConsecutiveDedupe
    {
        public List<string> kept;

        /// <summary>
        /// Joins the kept names with a table separator and stores the result under the same key
        /// that the vertex setters use.
        /// </summary>
        internal void SetKeptNames(Dictionary<string, string> x) => x[StringTable.CKq()] = string.Join(StringTable.eu(), kept);
    }

    private sealed partial class PoleReadFilter
    {
        public Transaction Transaction;
    }
}
