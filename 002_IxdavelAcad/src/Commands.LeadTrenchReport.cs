/*
 * Private helper classes nested in Commands. Each one captures a few values, such as a
 * transaction, a plan, a line record, ids or hash sets, in public fields. Its instance methods are
 * then passed as predicates, selectors or formatters to LINQ calls, so those fields must be set
 * before any method runs. Several classes store a delegate in a Func field with ??= on first use
 * and reuse it on later calls. LeadTrenchReporter.BuildReport does the most work: in one
 * transaction it finds the set lines that pass close to the lead line's midpoint, maps each one to
 * a trench name, counts the matching check rows and returns a summary text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Acad.Ui;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class ColocatedPoleFilter
    {
        /// <summary>
        /// True only when the pole has exactly one consumer and its position is within 1e-6 of
        /// keptC; a pole with zero or several consumers is rejected before any distance is
        /// measured.
        /// </summary>
        internal bool IsSingleConsumerNear((PoleRecord, double) x)
        {
            if (x.Item1.Consumers.Count == 1)
                return x.Item1.Position.DistanceTo(keptC) < 1e-06;
            return false;
        }
    }

    /// <summary>
    /// Transaction and RouteContext must be set first; the route polyline is opened read-only, and
    /// each result from Drawing.OwnPolesOnRoute is projected to its PoleRecord.
    /// </summary>
    private sealed class RoutePoleLoader
    {
        public Transaction Transaction;
        public RouteStateFilter RouteContext;

        internal IEnumerable<PoleRecord> GetOwnPolesOnRoute(RouteInfo route) =>
            Drawing.OwnPolesOnRoute(RouteContext.Context.Context.db, Transaction,
                    (Polyline)Transaction.GetObject(route.Id, OpenMode.ForRead), RouteContext.Context.Settings)
                .Select(DelegateCache.Instance.FirstCoordinate);
    }

    private sealed class RouteSplitFilter
    {
        public LineSplit.Suggestion hint;
        public RouteInfo route;
        public RouteStateFilter Context;

        /// <summary>
        /// An item whose key has no entry in hint.Assignment gives false; only an entry that names
        /// a different circuit counts as changed.
        /// </summary>
        internal bool HasChangedAssignment(SplitItem item) =>
            hint.Assignment.TryGetValue(item.Key, out var circuit) && circuit != item.Circuit;

        /// <summary>
        /// Passes every item whose Kind is not Lighting; Lighting items pass only when
        /// route.Lighting is set.
        /// </summary>
        internal bool IsLightingItem(SplitItem item) =>
            item.Kind != SplitKind.Lighting || route.Lighting;

        /// <summary>
        /// Compares the row's third column with the wire text generated for this route, so every
        /// row needs at least three entries.
        /// </summary>
        internal bool MatchesWireText(string[] row) =>
            row[2] == Drawing.CircuitWireText(route, 2, 70, Context.Context.Settings);

        internal bool MatchesLineKey(CalcInput input) =>
            input.LineKey == route.LineKey(1);
    }

    private sealed class CableFeedContext
    {
        public Transaction Transaction;

        /// <summary>
        /// Reads FeedChecks for the tuple's third item (the ObjectId) and keeps the entry only when
        /// that read gives a non-null result.
        /// </summary>
        internal bool HasPoleRecord((KlLineRecord, PoleRecord, ObjectId) f) =>
            FeedChecks.Read(Transaction, f.Item3) != null;
    }

    private sealed class CalcReportShower
    {
        public CtCalcWindow window;

        internal void ShowReport(CtCalcReport report) =>
            ExportReportToXlsx(window, report);
    }

    private sealed class ObjectOpener
    {
        public OpenCloseTransaction Transaction;

        internal DBObject OpenObject(ObjectId id) =>
            Transaction.GetObject(id, OpenMode.ForRead);
    }

    private sealed class LayerKeyFilter
    {
        public HashSet<string> PrimaryKeys;
        public HashSet<string> SecondaryKeys;
        public HashSet<string> TertiaryKeys;

        /// <summary>
        /// The key is split on '|' and a key with fewer than two parts is rejected. The first part
        /// chooses the set, and only the second part is looked up. For example, with kind "k" and
        /// key "k|a|b", the lookup is for "a" and "b" is ignored. Three kinds use PrimaryKeys, one
        /// uses SecondaryKeys, and any kind starting with the ph() prefix uses TertiaryKeys; any
        /// other kind gives false.
        /// </summary>
        internal bool IsAllowedKey(string key)
        {
            string[] parts = key.Split('|', StringSplitOptions.None);
            if (parts.Length < 2) return false;
            string kind = parts[0];
            if (kind == StringTable.GetString67() || kind == StringTable.Ckb() || kind == StringTable.cIA())
                return PrimaryKeys.Contains(parts[1]);
            if (kind == StringTable.cIa())
                return SecondaryKeys.Contains(parts[1]);
            return kind.StartsWith(StringTable.ph(), StringComparison.Ordinal) && TertiaryKeys.Contains(parts[1]);
        }
    }

    private sealed class ExportContext3
    {
        public Database Database;
        public Transaction Transaction;
        public Func<KlLineRecord, string> NameFormatter;

        /// <summary>
        /// The label is the block handle, a separator, the board caption, another separator, and
        /// then one of two marks chosen by whether SignLabels finds a label on the VRU.
        /// </summary>
        internal string FormatVruLabel(VruRecord vru)
        {
            var block = (BlockReference)Transaction.GetObject(vru.Id, OpenMode.ForRead);
            string mark = SignLabels.HasLabel(Database, Transaction, vru.Id) ? StringTable.afM() : StringTable.FB();
            return $"{block.Handle}{StringTable.GN()}{DistributionBoard.Caption(vru)}{StringTable.CachedString17900()}{mark}";
        }

        /// <summary>
        /// Appends the polyline's last vertex, formatted by FormatPoint2, to the line name, so the
        /// polyline needs at least one vertex.
        /// </summary>
        internal string FormatLineLabel(KlLineRecord line)
        {
            var pl = (Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead);
            return line.Name + StringTable.GetString53() + FormatPoint2(pl.GetPoint3dAt(pl.NumberOfVertices - 1));
        }
    }

    private sealed class LabelContext
    {
        public ObjectId owner;
        public ExportContext3 Formatter;

        /// <summary>
        /// Requires both that the line ends at owner and that its id opens as a Polyline.
        /// </summary>
        internal bool IsOwnedPolyline(KlLineRecord line) =>
            line.EndId == owner && Formatter.Transaction.GetObject(line.Id, OpenMode.ForRead) is Polyline;
    }

    private sealed class ExportContext4
    {
        public Transaction Transaction;
        public List<KlLineRecord> lines;
        public KlPlan plan;
        public double MetersPerUnit;

        /// <summary>
        /// Returns the name of the first line in lines whose id matches. When none matches, it
        /// falls back to a prefix plus the id's handle, and an erased id gets a different prefix
        /// from a live one.
        /// </summary>
        internal string ResolveName(ObjectId id)
        {
            var matcher = new LineIdMatcher2 { Id7 = id };
            string name = lines.FirstOrDefault(matcher.MatchesId)?.Name;
            if (name != null) return name;
            if (!matcher.Id7.IsErased)
                return StringTable.CachedString17901() + matcher.Id7.Handle;
            return StringTable.CachedString17902() + matcher.Id7.Handle;
        }
    }

    private sealed class LineIdMatcher2
    {
        public ObjectId Id7;

        internal bool MatchesId(KlLineRecord line) => line.Id == Id7;
    }

    private sealed class SharedSpanCollector
    {
        public TrenchRecord Trench15;
        public ExportContext4 NameResolver;
        public Func<SharedSpan, bool> SpanFilter;

        /// <summary>
        /// A line with no layout entry in the plan yields an empty list. Otherwise its shared spans
        /// are filtered by SpanFilter, which becomes IsOnTrenchAxis on first use unless a caller
        /// has already set it.
        /// </summary>
        internal (KlLineRecord, List<SharedSpan>) CollectSharedSpans(KlLineRecord line) =>
            (line, NameResolver.plan.Layout.TryGetValue(line.Id, out LineLayout layout)
                ? layout.Shared.Where(SpanFilter ??= IsOnTrenchAxis).ToList()
                : new List<SharedSpan>());

        /// <summary>
        /// A span qualifies only if it belongs to Trench15 and lies on the trench axis.
        /// </summary>
        internal bool IsOnTrenchAxis(SharedSpan span) =>
            span.Trench.Id == Trench15.Id && span.OnAxis;
    }

    private sealed class TargetLineMatcher
    {
        public ObjectId LineId;
        public ExportContext4 NameResolver;

        internal bool MatchesLineId(KlLineRecord line) => line.Id == LineId;
    }

    private sealed class CoaxialOffsetMeasure
    {
        public Polyline TopPolyline;
        public Polyline LinePolyline;
        public KlLineRecord Line36;
        public TargetLineMatcher Context;

        /// <summary>
        /// Length * step is computed as a double before the division, so the step fraction is not
        /// truncated. The closest point is searched without extending LinePolyline, so probes
        /// beyond its ends measure to its endpoints.
        /// </summary>
        internal double MeasureOffset(int step)
        {
            // step is a step index, so the probe sits at step/CoaxialDupM of TopPolyline's length.
            // Steps 0..CoaxialDupM run from start to end, and the gap is converted with
            // MetersPerUnit.
            Point3d probe = TopPolyline.GetPointAtDist(TopPolyline.Length * step / CoaxialDupM);
            return LinePolyline.GetClosestPointTo(probe, false).DistanceTo(probe) * Context.NameResolver.MetersPerUnit;
        }

        /// <summary>
        /// Opens Line36's reserve line and measures from a point on LinePolyline to the nearest
        /// point of the reserve, converted with MetersPerUnit and formatted with the invariant
        /// culture.
        /// </summary>
        internal string FormatOffset(int step)
        {
            var reserve = (Polyline)Context.NameResolver.Transaction.GetObject(Line36.ReserveId, OpenMode.ForRead);
            // Uses a fixed ten steps: on a 50-unit line, step = 3 probes at 15 units along.
            Point3d probe = LinePolyline.GetPointAtDist(LinePolyline.Length * step / 10d);
            return (reserve.GetClosestPointTo(probe, false).DistanceTo(probe) * Context.NameResolver.MetersPerUnit)
                .ToString(StringTable.tl(), CultureInfo.InvariantCulture);
        }
    }

    private sealed class LineContext2
    {
        public KlLineRecord Line37;

        internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(Line37.Id);

        internal bool IsReserveOf(KlLineRecord line) => line.Id == Line37.ReserveId;
    }

    private sealed class NameFilterState
    {
        public List<string> names;

        /// <summary>
        /// Compares with names[0], so names must not be empty.
        /// </summary>
        internal bool HasFirstName(KlLineRecord line) => line.Name == names[0];
    }

    private sealed class LineIdByName
    {
        public List<KlLineRecord> all;

        /// <summary>
        /// Returns the id of the first line with that exact name; when names repeat, the earliest
        /// one wins, and First throws if none matches.
        /// </summary>
        internal ObjectId FindLineId(string name)
        {
            var matcher = new LineNameMatcher { Name3 = name };
            return all.First(matcher.HasName).Id;
        }
    }

    private sealed class LineNameMatcher
    {
        public string Name3;

        internal bool HasName(KlLineRecord line) => line.Name == Name3;
    }

    private sealed class SubstationMatcher
    {
        public TpRecord Transformer;
        public Func<SubstationResult, bool> Filter;

        /// <summary>
        /// Matches either when the substation id equals the transformer's handle or when the
        /// substation name starts with the transformer name under ordinal comparison.
        /// </summary>
        internal bool MatchesSubstation(SubstationResult substation) =>
            substation.Id == CableLayout.HandleOf(Transformer.Id) || substation.Name.StartsWith(Transformer.Name, StringComparison.Ordinal);
    }

    private sealed class SourceLabelFormatter
    {
        public TpRecord back;

        /// <summary>
        /// A generator source shows its SnKva, with null read as 0, formatted and followed by a
        /// suffix. Any other source shows the type of transformer 2 of back when its Id equals
        /// BRN(), and transformer 1 otherwise; a missing transformer leaves that part of the label
        /// empty.
        /// </summary>
        internal string FormatSourceLabel(RuSource source)
        {
            string kind = source.IsGenerator
                ? FormatNumber(source.SnKva.GetValueOrDefault(), StringTable.eX()) + StringTable.Xp()
                : back.TransformerOf(source.Id == StringTable.BRN() ? 2 : 1)?.Type;
            return $"{source.Designation}{StringTable.Text710()}{kind}{StringTable.BYN()}{source.Section}{StringTable.BXf()}";
        }
    }

    private sealed class SyncContext
    {
        public Transaction Transaction;

        /// <summary>
        /// Ids that are not entities, and entities other than MText or BlockReference, give false.
        /// MText is compared by rebuilding its rotation about Z at its location; a block is
        /// compared by its BlockTransform. Both cases read entry.Value.Value, so the stored matrix
        /// must not be null.
        /// </summary>
        internal bool IsTransformChanged(KeyValuePair<ObjectId, Matrix3d?> entry)
        {
            if (Transaction.GetObject(entry.Key, OpenMode.ForRead) is not Entity entity) return false;
            if (entity is MText text)
                return !Matrix3d.Rotation(text.Rotation, Vector3d.ZAxis, text.Location).IsEqualTo(entry.Value.Value);
            if (entity is BlockReference block)
                return !block.BlockTransform.IsEqualTo(entry.Value.Value);
            return false;
        }
    }

    private sealed class AttributeRotationStats
    {
        public double Threshold;
        public SortedDictionary<string, (int, int, List<string>)> stat;
        public Dictionary<string, ObjectId> samples;
        public Transaction Transaction;
        public Func<ObjectId, AttributeReference> AttributeSelector;
        public Func<AttributeReference, bool> AttributeMatcher;
        public Func<ObjectId, AttributeReference> SecondAttributeSelector;
        public Func<AttributeReference, bool> SecondAttributeMatcher;

        /// <summary>
        /// Both tests work on angle − Threshold. Aligned means the sine is near zero and the cosine
        /// is positive, so the two angles point the same way. Parallel accepts the opposite
        /// direction too. For example, with Threshold 0 and angle π, the angle is parallel but not
        /// aligned.
        /// </summary>
        internal bool IsAlignedToAxis(double angle) =>
            Math.Abs(Math.Sin(angle - Threshold)) < 1e-06 && Math.Cos(angle - Threshold) > 0d;

        internal bool IsAxisParallel(double angle) =>
            Math.Abs(Math.Sin(angle - Threshold)) < 1e-06;

        /// <summary>
        /// delta is first wrapped into (−π, π] and then kept to a window just inside ±π/2 with a
        /// tolerance of about 1e-9. For example, with Threshold 0 and angle 3π/2, delta wraps to
        /// −π/2 and falls just outside the window, so the result is false.
        /// </summary>
        internal bool IsWithinRightHalfPlane(double angle)
        {
            double delta = angle - Threshold;
            while (delta > Math.PI) delta -= 2 * Math.PI;
            while (delta <= -Math.PI) delta += 2 * Math.PI;
            return delta > -1.5707963257948965 && delta <= 1.5707963277948966;
        }

        /// <summary>
        /// Each key keeps a running total, an aligned count, and up to five handles of non-aligned
        /// ids. samples, when set, keeps only the first id seen for each key.
        /// </summary>
        internal void RecordStatistic(string key, bool aligned, ObjectId id)
        {
            var entry = stat.TryGetValue(key, out var old) ? old : (0, 0, new List<string>());
            entry.Item1++;
            if (aligned)
                entry.Item2++;
            else if (entry.Item3.Count < 5)
                entry.Item3.Add(id.Handle.ToString());
            if (samples != null && !samples.ContainsKey(key))
                samples[key] = id;
            // The tuple is a value type, so the incremented copy must be written back; the handle
            // list is shared by reference either way.
            stat[key] = entry;
        }

        internal AttributeReference LookupAttributeReference(ObjectId id) =>
            (AttributeReference)Transaction.GetObject(id, OpenMode.ForRead);

        /// <summary>
        /// Both this and IsAttributeRotated test the attribute's Rotation with IsAlignedToAxis
        /// against Threshold.
        /// </summary>
        internal bool IsAttributeHorizontal(AttributeReference attribute) =>
            IsAlignedToAxis(attribute.Rotation);

        internal AttributeReference LookupAttributeReferenceAgain(ObjectId id) =>
            (AttributeReference)Transaction.GetObject(id, OpenMode.ForRead);

        internal bool IsAttributeRotated(AttributeReference attribute) =>
            IsAlignedToAxis(attribute.Rotation);
    }

    private sealed class LineNameLookup
    {
        public KlPlan plan;
        public Func<ObjectId, string> NameSelector;
        public Func<ObjectId, string> HandleNameSelector;

        internal string GetLineName(ObjectId id) => plan.Line(id)?.Name;

        /// <summary>
        /// Falls back to the id's handle text when the plan has no line or the line has no name.
        /// </summary>
        internal string GetLineNameOrHandle(ObjectId id) => plan.Line(id)?.Name ?? id.Handle.ToString();
    }

    private sealed class LineNameOf
    {
        public KlPlan plan;

        /// <summary>
        /// Unlike GetLineName there is no null check, so an id the plan does not resolve fails
        /// here.
        /// </summary>
        internal string GetRequiredLineName(ObjectId id) => plan.Line(id).Name;
    }

    private sealed class LineProbe
    {
        public KlLineRecord Line11;
        public Func<KlLineRecord, bool> Filter;

        /// <summary>
        /// Excludes both Line11 itself and its reserve line.
        /// </summary>
        internal bool IsNotLine(KlLineRecord line) => line.Id != Line11.Id && line.Id != Line11.ReserveId;
    }

    private sealed class ReportState
    {
        public ObjectId First2;
        public ObjectId third;
        public Func<TrenchRecord, bool> Filter;

        /// <summary>
        /// A trench qualifies only when First2 and third are both among its members.
        /// </summary>
        internal bool ContainsBothMembers(TrenchRecord trench) =>
            trench.Members.Contains(First2) && trench.Members.Contains(third);
    }

    private sealed class LineCursor
    {
        public KlLineRecord Line12;
        public Func<KlLineRecord, bool> Filter;

        internal bool IsNotPairLine(KlLineRecord line) => line.Id != Line12.Id && line.Id != Line12.ReserveId;
    }

    private sealed class CheckContext
    {
        public Transaction Transaction;

        internal string ReadLineName(ObjectId id) => CableLayout.ReadLine(Transaction, id).Name;
    }

    private sealed class PlanContext
    {
        public KlPlan plan;
        public Func<ObjectId, string> MemberNameSelector;

        /// <summary>
        /// Joins the trench name with its member names. MemberNameSelector defaults to
        /// GetLineNameOf, so a member the plan does not know gives null, which string.Join writes
        /// as empty.
        /// </summary>
        internal string DescribeTrench(TrenchRecord trench) =>
            trench.Name + StringTable.mV() + string.Join(StringTable.GetString223(),
                trench.Members.Select(MemberNameSelector ??= GetLineNameOf));

        internal string GetLineNameOf(ObjectId id) => plan.Line(id)?.Name;
    }

    private sealed class LinePairContext
    {
        public KlLineRecord line;
        public KlLineRecord pairRec;
        public Func<string[], bool> Filter;

        /// <summary>
        /// Plain substring tests on column 1: both names must occur somewhere in it, in either
        /// order.
        /// </summary>
        internal bool ContainsBothNames(string[] row) =>
            row[1].Contains(line.Name) && row[1].Contains(pairRec.Name);
    }

    private sealed class LineNameLoader
    {
        public Transaction Transaction;

        internal string LoadLineName(ObjectId id) => CableLayout.ReadLine(Transaction, id).Name;
    }

    private sealed class PlanHolder
    {
        public KlPlan plan;
        public Func<ObjectId, string> NameSelector;

        internal string GetPlanLineName(ObjectId id) => plan.Line(id)?.Name;
    }

    /// <summary>
    /// set and lead must be assigned before IsInSet or BuildReport is called.
    /// </summary>
    private sealed class LeadTrenchReporter
    {
        public List<KlLineRecord> set;
        public KlLineRecord lead;

        /// <summary>
        /// True when line's reserve line is itself in the set.
        /// </summary>
        internal bool IsInSet(KlLineRecord line)
        {
            var matcher = new ReserveIdMatcher { Line13 = line };
            return set.Any(matcher.IsReserveMatch);
        }

        /// <summary>
        /// Works in a single transaction. It takes the midpoint of the lead line and keeps each set
        /// line that passes within two meters of it, as converted by ToUnits. For each kept line it
        /// records the trench it shares at that point, then counts matching check rows. The three
        /// out values are the distinct trench count, the special check row count and the prefix row
        /// count.
        /// </summary>
        internal string BuildReport(out int trenchCount, out int checkCount, out int prefixCount, ref ExportState state)
        {
            var rowFilter = new ReportRowFilter();
            using Transaction tr = state.db.TransactionManager.StartTransaction();
            KlPlan plan = CableLayout.Plan(state.db, tr, state.Settings);
            var leadLine = (Polyline)tr.GetObject(lead.Id, OpenMode.ForRead);
            Point3d mid = leadLine.GetPointAtDist(leadLine.Length / 2d);
            var trenches = new HashSet<string>();
            var entries = new List<string>();
            foreach (KlLineRecord line in set)
            {
                var pieceMatcher = new PieceRangeMatcher();
                var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
                Point3d closest = pl.GetClosestPointTo(mid, false);
                // Example: at 0.5 m per unit, ToUnits(2d) would be 4 units, so a line whose
                // nearest point is 4.1 units away is skipped.
                if (closest.DistanceTo(mid) > state.Settings.ToUnits(2d)) continue;

                // The station is the distance along the line to the closest point, scaled to
                // meters with MetersPerUnit, or 1 when it is unset. For example, 120 units at 0.5
                // gives 60.
                pieceMatcher.Station = CableLayout.DistAt(pl, new Point2d(closest.X, closest.Y))
                    * state.Settings.MetersPerUnit.GetValueOrDefault(1d);
                // Takes the first piece that covers the station; a missing piece or a piece with
                // no shared span leaves trenchId null.
                ObjectId? trenchId = plan.Layout[line.Id].Pieces.FirstOrDefault(pieceMatcher.CoversStation)?.Shared?.Trench.Id;
                string trenchName;
                if (trenchId.HasValue)
                {
                    pieceMatcher.TrenchId = trenchId.GetValueOrDefault();
                    trenchName = CableLayout.TrenchShown(plan, plan.Trenches.First(pieceMatcher.IsTrenchMatch));
                }
                else
                {
                    // A line not in a shared trench gets its own name with a prefix, so each such
                    // line counts as a separate trench.
                    trenchName = StringTable.BWL() + line.Name;
                }
                // The HashSet merges lines that share a trench, so trenchCount counts distinct
                // names and not lines.
                trenches.Add(trenchName);
                double offset = closest.DistanceTo(mid) * state.Settings.MetersPerUnit.GetValueOrDefault(1d);
                // Only the text before the first comma of the trench name goes into the log entry.
                entries.Add(line.Name + StringTable.GetString53() + offset.ToString(StringTable.tl())
                    + StringTable.bXZ() + trenchName.Split(',', StringSplitOptions.None)[0]);
            }
            state.Log.AppendLine(StringTable.CachedString17903() + string.Join(StringTable.Fc(), entries));
            trenchCount = trenches.Count;

            rowFilter.names = set.Select(DelegateCache.Instance.GetLineLabel2).ToList();
            List<string[]> rows = CableLayout.Checks(state.db, tr, state.Settings).Rows;
            // Both row counts use the set's line labels that were stored in rowFilter.names just
            // before.
            List<string[]> special = rows.Where(rowFilter.IsSpecialRow).ToList();
            checkCount = special.Count;
            prefixCount = rows.Count(rowFilter.IsRowStartingWithPrefix);
            // Commit comes after every read; the text below is built only from values already
            // gathered.
            tr.Commit();

            string head = StringTable.CachedString17904() + trenchCount + StringTable.Text710()
                + string.Join(StringTable.GetString223(), trenches) + StringTable.CachedString17905() + checkCount;
            // At most four special rows are shown as samples, even when checkCount is larger.
            string samples = string.Concat(special.Take(4).Select(DelegateCache.Instance.FormatCheckRow));
            string tail = StringTable.CachedString17906() + prefixCount + StringTable.CachedString17907()
                + ListUnusedItems(state.db, state.Settings) + StringTable.GK();
            return head + samples + tail;
        }
    }

    private sealed class ReserveIdMatcher
    {
        public KlLineRecord Line13;

        internal bool IsReserveMatch(KlLineRecord line) => line.Id == Line13.ReserveId;
    }

    private sealed class ReportRowFilter
    {
        public List<string> names;

        /// <summary>
        /// Column 1 is split on commas and each piece is trimmed; a row matches only when a piece
        /// equals one of the names exactly.
        /// </summary>
        internal bool IsNamedRow(string[] row)
        {
            var matcher = new CommaFieldMatcher { Fields = row };
            return names.Any(matcher.ContainsField);
        }

        /// <summary>
        /// Column 2 must equal aXS(). Then column 1 either equals BFf() as a whole or names a line
        /// in the set.
        /// </summary>
        internal bool IsSpecialRow(string[] row) =>
            row[2] == StringTable.aXS() && (row[1] == StringTable.BFf() || IsNamedRow(row));

        internal bool IsRowStartingWithPrefix(string[] row) =>
            row[3].StartsWith(StringTable.LoadString16960(), StringComparison.Ordinal) && IsNamedRow(row);
    }

    private sealed class PieceRangeMatcher
    {
        public double Station;
        public ObjectId TrenchId;

        /// <summary>
        /// Both ends are inclusive with a 1e-6 tolerance, so a station on the boundary between two
        /// pieces matches the earlier piece that FirstOrDefault reaches.
        /// </summary>
        internal bool CoversStation(LinePiece piece) =>
            piece.FromM - 1e-06 <= Station && Station <= piece.ToM + 1e-06;

        internal bool IsTrenchMatch(TrenchRecord trench) => trench.Id == TrenchId;
    }

    private sealed class CommaFieldMatcher
    {
        public string[] Fields;

        /// <summary>
        /// Matching is exact after trimming, so "L1" does not match a field "L10".
        /// </summary>
        internal bool ContainsField(string name) =>
            Fields[1].Split(',', StringSplitOptions.None).Select(DelegateCache.Instance.TrimText7).Contains(name);
    }

    private sealed partial class ReportBuilder
    {
        public Database Database;
        public ProjectSettings Settings;
        public StringBuilder Log;
        public HashSet<string> watch;
        public Func<LineLayout, bool> LayoutFilter;
    }
}
