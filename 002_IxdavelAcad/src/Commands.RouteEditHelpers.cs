/*
 * Small helper classes nested in Commands. Each holds the values one predicate, projection or
 * action needs, so the method can be passed as a delegate to LINQ queries, jig callbacks or data
 * fillers. Most are one-line matchers that compare an id, name or number with a stored field. A
 * few do real work: placing a label in its own transaction, finding the best fixed pole that
 * projects onto a route segment, and measuring how much of a cable line runs beside a lead
 * polyline. All fields are public and the caller sets them before use; nothing here assigns them.
 * Some Func fields act as caches that a method fills with its own method group on first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        sealed partial class PartnerPlacement
        {
            /// <summary>
            /// Succeeds only when the class's other set holds the occupancy's ReserveOfLineId,
            /// returning partnerSide with that id.
            /// </summary>
            internal (Ixdavel.Core.Kl.PairPlace, string) ResolvePartner(Ixdavel.Core.Kl.CableOccupancy occupancy)
            {
                // On a miss the caller gets a default PairPlace and a table string in the second
                // slot, so it must not treat that slot as an id without checking the place.
                if (!other.Contains(occupancy.ReserveOfLineId))
                {
                    return (default(Ixdavel.Core.Kl.PairPlace), StringTable.GetString30());
                }

                return (partnerSide, occupancy.ReserveOfLineId);
            }
        }

        /// <summary>
        /// Carries one target line for two tests: whether a line is the one TargetLine names as its
        /// reserve, and whether a section cable belongs to TargetLine by name (ordinal equality).
        /// </summary>
        sealed class LineMatch2
        {
            public KlLineRecord TargetLine;
            internal bool MatchesReserve(KlLineRecord line) => line.Id == TargetLine.ReserveId;
            internal bool MatchesSectionName(Ixdavel.Core.Kl.SectionCable cable) => cable.LineName == TargetLine.Name;
        }

        /// <summary>
        /// Name-only variant of the section-cable test above.
        /// </summary>
        sealed class LineNameMatcher3
        {
            public KlLineRecord TargetLine;
            internal bool MatchesLineName(Ixdavel.Core.Kl.SectionCable cable) => cable.LineName == TargetLine.Name;
        }

        /// <summary>
        /// Supplies a pick jig with two callbacks: IsPicked rejects candidates whose id is already
        /// in picked, and PlaceLabelAt writes the chosen label.
        /// </summary>
        sealed class LabelPlacer
        {
            public List<ObjectId> picked;
            public Database Database;
            public ProjectSettings Settings;
            public Editor Editor;
            internal bool IsPicked(LabelPickJig.Candidate candidate) => picked.Contains(candidate.Id);
            /// <summary>
            /// Each placement opens and commits its own transaction, so every label is saved
            /// independently of later picks in the same jig session.
            /// </summary>
            internal void PlaceLabelAt(LabelPickJig.Candidate candidate, Point3d at)
            {
                using (var tr = Database.TransactionManager.StartTransaction())
                {
                    // The layout plan is rebuilt on every call, so labels placed earlier in the
                    // session are part of the drawing state it reads.
                    var plan = CableLayout.Plan(Database, tr, Settings);
                    var what = candidate.Item.What;
                    // Only candidates whose What equals one of two table strings look up the lines
                    // at the point; every other kind gets an empty list and so takes the
                    // single-label branch.
                    var exits = what == StringTable.amh() || what == StringTable.Bzr() ? CableLayout.LinesAt(tr, plan, at, Settings) : new List<KlLineRecord>();
                    // Two or more lines leaving the point produce one group label covering all of
                    // them; zero or one line produces an ordinary label for the candidate item.
                    if (exits.Count > 1)
                    {
                        CableLayout.CreateGroupLabel(Database, tr, Settings, plan, candidate.Id, at, exits, null);
                    }
                    else
                    {
                        CableLayout.CreateLabel(Database, tr, Settings, candidate.Id, at, candidate.Item, null, true, false);
                    }
                    // Committing before the screen update lets the redraw show the new entities;
                    // disposing without Commit would abort them.
                    tr.Commit();
                }

                Editor.UpdateScreen();
            }
        }

        /// <summary>
        /// FillVertsText writes the polyline's vertex text under a fixed table key, replacing any
        /// value already stored there.
        /// </summary>
        sealed class RouteReversal
        {
            public Polyline pl;
            internal void FillVertsText(Dictionary<string, string> data) => data[StringTable.CKq()] = Drawing.VertsText(pl);
        }

        /// <summary>
        /// Resolves stored numeric handles against Database and checks section notes using
        /// Settings.
        /// </summary>
        sealed class ObjectLookup
        {
            public Database Database;
            public ProjectSettings Settings;
            public Func<int, bool> SectionNoteFilter;
            /// <summary>
            /// Turns a stored handle into an ObjectId without creating one (first argument false).
            /// </summary>
            internal ObjectId ToObjectId(long handle)
            {
                try
                {
                    return Database.GetObjectId(false, new Handle(handle), 0);
                }
                catch
                {
                    // Any failure, such as a handle that is not in the database, yields
                    // ObjectId.Null, so callers test IsNull rather than catching.
                    return ObjectId.Null;
                }
            }
            /// <summary>
            /// True when MinSectionNote returns non-empty text for the section number.
            /// </summary>
            internal bool HasSectionNote(int section) => Drawing.MinSectionNote(section, Settings).Length > 0;
        }

        /// <summary>
        /// Route-wide predicates sharing one RouteInfo and the settings reached through Lookup.
        /// </summary>
        sealed class RouteContext3
        {
            public RouteInfo routeInfo;
            public ObjectLookup Lookup;
            public Func<SpanRecord, bool> SpanFilter;
            public Func<Ixdavel.Core.Loads.Consumer, bool> ConsumerFilter;
            public Func<(PoleRecord, double), bool> PoleLoadFilter;
            /// <summary>
            /// A span counts only when Max is null; then it is true if it has several sections, or
            /// one section that SmallTrunk rejects. Example: Max null with two sections gives true
            /// without calling SmallTrunk; Max set gives false.
            /// </summary>
            internal bool IsUnsupportedSpan(SpanRecord span) => span.Max == null && (span.Sections.Length > 1 || !Drawing.SmallTrunk(routeInfo, span.Section, Lookup.Settings));
            /// <summary>
            /// If ConsumerFilter is unset on first call, it is filled with ExceedsCircuitCount and
            /// reused afterwards; the result is true when any consumer on the pole passes it.
            /// </summary>
            internal bool HasOverloadedConsumer((PoleRecord Pole, double Dist) x) => x.Pole.Consumers.Any(ConsumerFilter ?? (ConsumerFilter = ExceedsCircuitCount));
            /// <summary>
            /// Compares against the route's circuit count. With 3 circuits, a consumer on circuit 4
            /// gives true and one on circuit 3 gives false.
            /// </summary>
            internal bool ExceedsCircuitCount(Ixdavel.Core.Loads.Consumer consumer) => consumer.Circuit > routeInfo.Circuits.Count;
        }

        /// <summary>
        /// Holds the poles found along a route, paired with a distance, for tests against
        /// distribution units.
        /// </summary>
        sealed class RouteOwnPoles
        {
            public List<(PoleRecord, double)> onRoute;
            public RouteContext3 RouteFilter;
            public Func<VruRecord, bool> VruPredicate;
            /// <summary>
            /// True when the unit's circuit is above the route's circuit count and its pole is one
            /// of the onRoute entries. The circuit test runs first, so the pole scan only happens
            /// for out-of-range circuits.
            /// </summary>
            internal bool HasRouteCrossingCircuit(VruRecord vru)
            {
                var matcher = new VruPoleMatcher2();
                matcher.Vru = vru;
                return matcher.Vru.Circuit > RouteFilter.routeInfo.Circuits.Count && onRoute.Any(matcher.IsOnVruPole);
            }
        }

        /// <summary>
        /// Matches a pole entry against the pole a distribution unit stands on.
        /// </summary>
        sealed class VruPoleMatcher2
        {
            public VruRecord Vru;
            internal bool IsOnVruPole((PoleRecord Pole, double Dist) x) => x.Pole.Id == Vru.PoleId;
        }

        /// <summary>
        /// Matches a pole entry against the stored head pole id.
        /// </summary>
        sealed class HeadPoleMatcher
        {
            public ObjectId head;
            internal bool IsAtHeadPole((PoleRecord Pole, double Dist) x) => x.Pole.Id == head;
        }

        /// <summary>
        /// cables maps circuit numbers to their cable line records for Route.
        /// </summary>
        sealed class CableRouteContext
        {
            public Dictionary<int, KlLineRecord> cables;
            public RouteInfo Route;
            /// <summary>
            /// True for route circuits that have no entry in cables.
            /// </summary>
            internal bool IsUncabled(Ixdavel.Core.Placement.RouteCircuit circuit) => !cables.ContainsKey(circuit.Number);
            /// <summary>
            /// Builds a label as circuit name, table separator, cable name. The circuit name is the
            /// LineName of the first route circuit with the entry's number.
            /// </summary>
            internal string BuildCableLabel(KeyValuePair<int, KlLineRecord> entry)
            {
                var matcher = new CableKeyMatcher();
                matcher.Entry = entry;
                var name = Route.Circuits.FirstOrDefault(matcher.MatchesCableKey)?.LineName;
                // If no circuit matches, or the match has a null LineName, the name becomes a
                // table prefix plus the key's digits. Example: key 2 with no circuit 2 gives
                // prefix + "2" + separator + cable Name.
                if (name == null)
                {
                    name = StringTable.sA() + matcher.Entry.Key.ToString();
                }

                return name + StringTable.aMt() + matcher.Entry.Value.Name;
            }
        }

        sealed class CableKeyMatcher
        {
            public KeyValuePair<int, KlLineRecord> Entry;
            internal bool MatchesCableKey(Ixdavel.Core.Placement.RouteCircuit circuit) => circuit.Number == Entry.Key;
        }

        /// <summary>
        /// Finds texts that refer to a cable, by its key or by its number placed between two table
        /// strings.
        /// </summary>
        sealed class CableTagMatcher
        {
            public string key;
            public string number;
            /// <summary>
            /// Both tests are ordinal substring searches, so a key that is a substring of a longer
            /// tag also matches.
            /// </summary>
            internal bool ContainsCableTag(string text) => text.Contains(key) || text.Contains(StringTable.VQ() + number + StringTable.vH());
        }

        /// <summary>
        /// Formats span lengths and recognises run labels belonging to RunKey.
        /// </summary>
        sealed class DimContext
        {
            public ProjectSettings Settings;
            public string RunKey;
            /// <summary>
            /// Scales the drawing length by MetersPerUnit, using 1 when that setting is unset.
            /// Example: 500 units at 0.1 passes 50 to SpanLabelText.
            /// </summary>
            internal string FormatSpanLength(double length) => Drawing.SpanLabelText(length * Settings.MetersPerUnit.GetValueOrDefault(1d), Settings);
            /// <summary>
            /// A text matches when it starts with the table prefix (ordinal), splits on '|' into
            /// exactly three parts, and its middle part equals RunKey. A text with four parts, or
            /// the right key in another slot, gives false.
            /// </summary>
            internal bool IsMatchingRunLabel(string text)
            {
                if (text.StartsWith(StringTable.ph(), StringComparison.Ordinal))
                {
                    var parts = text.Split('|');
                    if (parts.Length == 3)
                    {
                        return parts[1] == RunKey;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Helpers used while moving the pole held in pole.
        /// </summary>
        sealed class MoveContext
        {
            public PoleRecord pole;
            /// <summary>
            /// Among the other poles in weights, picks the one whose projection onto points.before
            /// falls on the given segment, keeping the largest projection value when forward and
            /// the smallest otherwise. Returns the scaled point with that value, or null when no
            /// pole qualifies.
            /// </summary>
            internal (Ixdavel.Core.Placement.Pt, double)? FindNearestProjection(int segment, bool forward, ref PoleWeights weights, ref PointsBefore points)
            {
                (Ixdavel.Core.Placement.Pt, double)? best = null;
                (int, double, double) projection = default;
                foreach (var entry in weights.Entries)
                {
                    var candidate = entry.Item1;
                    if (candidate.Id == pole.Id)
                    {
                        continue;
                    }

                    // Only poles that are place-locked, or whose mark is a support of one of two
                    // table type codes, can act as fixed points; all others are skipped.
                    if (!candidate.PlaceLocked
                        && !(App.Reference.Supports.TryGetValue(candidate.Mark, out Ixdavel.Core.Reference.SupportInfo support)
                             && (support.TypeCode == StringTable.Vw() || support.TypeCode == StringTable.VX())))
                    {
                        continue;
                    }

                    // Positions are scaled by weights.mpu before being compared with
                    // points.before.
                    var p = new Ixdavel.Core.Placement.Pt(candidate.Position.X * weights.mpu, candidate.Position.Y * weights.mpu);
                    // A pole within 0.2 of an existing vertex (NearestVertex returns an index of 0
                    // or more) is already represented and is skipped.
                    if (Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(points.before, p, 0.2) >= 0)
                    {
                        continue;
                    }

                    // projection is overwritten on each pass; Item1 is the segment index tested
                    // next.
                    Ixdavel.Core.Placement.RouteEditPlanner.Project(points.before, p, out projection);
                    if (projection.Item1 != segment)
                    {
                        continue;
                    }

                    // Example: forward with best value 3.0, a candidate at 5.0 replaces it and one
                    // at 2.0 is skipped. Equal values keep the earlier pole.
                    if (best.HasValue && !(forward ? projection.Item2 > best.Value.Item2 : projection.Item2 < best.Value.Item2))
                    {
                        continue;
                    }

                    best = (p, projection.Item2);
                }

                return best;
            }
            /// <summary>
            /// True for the entry whose pole is the pole being moved.
            /// </summary>
            internal bool IsOtherPole((PoleRecord Pole, double Dist) x) => x.Pole.Id == pole.Id;
        }

        /// <summary>
        /// Same vertex-text filler as RouteReversal, for the polyline of a turn.
        /// </summary>
        sealed class TurnContext
        {
            public Polyline Polyline;
            internal void FillVertsText(Dictionary<string, string> data) => data[StringTable.CKq()] = Drawing.VertsText(Polyline);
        }

        /// <summary>
        /// Selects lines leaving Junction that are not already among exits.
        /// </summary>
        sealed class TpContext
        {
            public TpRecord Junction;
            public HashSet<ObjectId> exits;
            public Func<KlLineRecord, bool> LineFilter;
            internal bool IsOutgoingFromTp(KlLineRecord line) => line.StartId == Junction.Id && !exits.Contains(line.Id);
        }

        sealed class LabelPointFinder
        {
            public ProjectSettings Settings;
            public Database Database;
            /// <summary>
            /// Opens its own short transaction, looks for a pole attachment near the point, and
            /// returns its At point, or null when none is found.
            /// </summary>
            internal Point3d? FindLabelPoint(Point3d point)
            {
                using (var tr = Database.TransactionManager.StartTransaction())
                {
                    var target = FindPoleAttachment(Database, tr, Settings, point);
                    tr.Commit();
                    return target?.At;
                }
            }
        }

        /// <summary>
        /// Reads routes inside the caller's transaction and finds isolated ones. Settings and
        /// Database are reached through PointFinder, so that field must be set too.
        /// </summary>
        sealed class IsolatedRouteReader
        {
            public Transaction Transaction;
            public LabelPointFinder PointFinder;
            /// <summary>
            /// Keeps the id next to the route so later steps can still use the object id.
            /// </summary>
            internal (ObjectId Id, RouteInfo Route) ReadRouteWithId(ObjectId id) => (id, Drawing.ReadRoute(Transaction, id, PointFinder.Settings));
            /// <summary>
            /// Isolated means no source, no start pole, not a service branch, and not fed overhead
            /// according to CableLayout. The overhead check is last, so it runs only for routes
            /// that pass the cheap field tests.
            /// </summary>
            internal bool IsIsolatedRoute((ObjectId Id, RouteInfo Route) x) => x.Route.SourceId.IsNull && x.Route.StartPoleId.IsNull && !x.Route.ServiceBranch && !CableLayout.FedOverhead(PointFinder.Database, Transaction, x.Id, PointFinder.Settings);
        }

        sealed class ServiceContext
        {
            public ProjectSettings Settings;
            public Database Database;
            public Transaction Transaction;
            internal RouteInfo ReadRouteAt(ObjectId id) => Drawing.ReadRoute(Transaction, id, Settings);
            /// <summary>
            /// Requires all three: not fed per FeedChecks, no start pole, and not a service branch.
            /// </summary>
            internal bool IsDeadEndUnfed(RouteInfo route) => !FeedChecks.IsFed(Database, Transaction, route, Settings) && route.StartPoleId.IsNull && !route.ServiceBranch;
        }

        sealed class FreeRouteChecker
        {
            public List<RouteInfo> free;
            /// <summary>
            /// Linear scan of free per call, using a fresh matcher on the id.
            /// </summary>
            internal bool IsFreeRoute(ObjectId id)
            {
                var matcher = new RouteIdMatcher4();
                matcher.Target = id;
                return free.Any(matcher.HasRouteId);
            }
        }

        sealed class RouteIdMatcher4
        {
            public ObjectId Target;
            internal bool HasRouteId(RouteInfo route) => route.Id == Target;
        }

        /// <summary>
        /// Collects warnings through a method group; duplicates are kept.
        /// </summary>
        sealed class ConnectResult
        {
            public List<string> warnings;
            internal void AddWarning(string warning) => warnings.Add(warning);
        }

        /// <summary>
        /// Pole filters around a flat point: distance within reach, plus a feed-record check.
        /// </summary>
        sealed class PoleReachFilter
        {
            public Point2d flatP;
            public double reach;
            public Transaction Transaction;
            /// <summary>
            /// Distance is measured in the XY plane; pole elevation is ignored.
            /// </summary>
            internal (PoleRecord Pole, double Dist) ToPoleDistance(PoleRecord pole) => (pole, new Point2d(pole.Position.X, pole.Position.Y).GetDistanceTo(flatP));
            /// <summary>
            /// Despite its name, this overload tests reach (inclusive): a pole exactly reach away
            /// passes.
            /// </summary>
            internal bool HasTpRecord((PoleRecord Pole, double Dist) x) => x.Dist <= reach;
            /// <summary>
            /// The tuple overload instead tests whether FeedChecks can read a record for the object
            /// id.
            /// </summary>
            internal bool HasTpRecord((KlLineRecord Rec, PoleRecord Pole, ObjectId ObjId) f) => FeedChecks.Read(Transaction, f.ObjId) != null;
        }

        sealed class VruContext
        {
            public VruRecord Anchor;
            /// <summary>
            /// Lines starting at the anchor unit, excluding those PoleLayout classes as a line.
            /// </summary>
            internal bool StartsAtVru(KlLineRecord line) => line.StartId == Anchor.Id && !PoleLayout.IsLine(line);
            /// <summary>
            /// Lines ending at the anchor unit, with no type exclusion.
            /// </summary>
            internal bool EndsAtVru(KlLineRecord line) => line.EndId == Anchor.Id;
        }

        sealed class TransactionHolder3
        {
            public Transaction Transaction;
            /// <summary>
            /// Titles the board at the line's end. When no board can be read there, a table string
            /// is returned in its place.
            /// </summary>
            internal string GetVruTitle(KlLineRecord line)
            {
                var other = DistributionBoard.Read(Transaction, line.EndId);
                if (other == null)
                {
                    return StringTable.GetString30();
                }

                return DistributionBoard.Title(other);
            }
        }

        sealed class ServiceResult2
        {
            public List<string> warnings;
            /// <summary>
            /// Same warning collector as ConnectResult, duplicates included.
            /// </summary>
            internal void AddWarning(string warning) => warnings.Add(warning);
        }

        sealed class RouteWalkState
        {
            public Transaction Transaction;
            public Func<(KlLineRecord, PoleRecord, ObjectId), bool> Test;
            /// <summary>
            /// True when a feed record can be read for the tuple's object id.
            /// </summary>
            internal bool HasTpRecordFor((KlLineRecord Rec, PoleRecord Pole, ObjectId ObjId) f) => FeedChecks.Read(Transaction, f.ObjId) != null;
        }

        sealed class CircuitTextFiller
        {
            public int circuit;
            /// <summary>
            /// Writes the circuit number with invariant culture, so the digits never vary with the
            /// user's locale.
            /// </summary>
            internal void FillCircuitText(Dictionary<string, string> data) => data[StringTable.ale()] = circuit.ToString(CultureInfo.InvariantCulture);
        }

        sealed class LineAssignment
        {
            public List<(string Name, int Number)> lines;
            public int Index;
            public Func<Ixdavel.Core.Placement.RouteCircuit, bool> CircuitFilter;
            /// <summary>
            /// Compares against lines[Index]; the caller changes Index to reuse one instance, and
            /// Index must be in range when the predicate runs.
            /// </summary>
            internal bool MatchesLineNumber(Ixdavel.Core.Placement.RouteCircuit circuit) => circuit.Number == lines[Index].Number;
        }

        sealed class CopyContext
        {
            public PoleRecord source;
            /// <summary>
            /// Excludes the source pole's own id, for example when choosing copy targets.
            /// </summary>
            internal bool IsNotSource(ObjectId id) => id != source.Id;
        }

        sealed class PoleLoader
        {
            public Transaction Transaction;
            internal PoleRecord ReadPoleAt(ObjectId id) => Drawing.ReadPole(Transaction, id);
        }

        sealed class ProjectContext3
        {
            public ProjectSettings Settings;
            public Database Database;
            /// <summary>
            /// Wraps one result in a single-item list so the shared report builder can be reused,
            /// passing false for both flags.
            /// </summary>
            internal List<Ixdavel.Acad.Ui.Dialogs.ReportBlock> BuildSingleReport(Ixdavel.Core.Calc.CalcResult result) => CalcReport(new List<Ixdavel.Core.Calc.CalcResult> { result }, Settings, false, false);
        }

        sealed class TransactionContext3
        {
            public Transaction Transaction;
            public ProjectContext3 Reporter;
            internal RouteInfo ReadRouteFor(ObjectId id) => Drawing.ReadRoute(Transaction, id, Reporter.Settings);
            /// <summary>
            /// Same unfed-root test as ServiceContext, reaching settings and database through
            /// Reporter.
            /// </summary>
            internal bool IsUnfedRootRoute(RouteInfo route) => !FeedChecks.IsFed(Reporter.Database, Transaction, route, Reporter.Settings) && route.StartPoleId.IsNull && !route.ServiceBranch;
        }

        sealed class SectionApplyState
        {
            public List<string> warnings;
            /// <summary>
            /// Adds only warnings not yet present, keeping first-seen order; the check is a linear
            /// scan.
            /// </summary>
            internal void AddUniqueWarning(string warning)
            {
                if (!warnings.Contains(warning))
                {
                    warnings.Add(warning);
                }
            }
        }

        sealed class OptimizeContext
        {
            public string source;
            public Transaction Transaction;
            public ProjectSettings Settings;
            public Database Database;
            /// <summary>
            /// Keeps calc inputs from this source that have more than one node and whose Kind
            /// differs from one table string.
            /// </summary>
            internal bool MatchesSourceCalc(Ixdavel.Core.Calc.CalcInput input) => input.SourceId == source && input.Nodes.Count > 1 && input.Kind != StringTable.xx();
            internal RouteInfo ReadRouteAtId(ObjectId id) => Drawing.ReadRoute(Transaction, id, Settings);
            /// <summary>
            /// Unfed, no start pole, and not a service branch.
            /// </summary>
            internal bool IsUnfedEndRoute(RouteInfo route) => !FeedChecks.IsFed(Database, Transaction, route, Settings) && route.StartPoleId.IsNull && !route.ServiceBranch;
        }

        sealed class ChosenFilter
        {
            public List<string> chosen;
            /// <summary>
            /// Filters names against chosen with a linear Contains.
            /// </summary>
            internal bool IsNotChosen(string name) => !chosen.Contains(name);
        }

        sealed class LineCalcBuilder
        {
            public List<(Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R)> lines0;
            public HashSet<string> poleKeys;
            public HashSet<string> off;
            public Func<Ixdavel.Core.Calc.CalcNode, bool> NodeFilter;
            /// <summary>
            /// Each line's report text is built against all results in lines0, which is enumerated
            /// again on every call.
            /// </summary>
            internal (string LineName, string V) BuildLineResultPair((Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) x) => (x.In.LineName, BuildReportText(x.R, lines0.Select(l => l.R)));
            /// <summary>
            /// Fills NodeFilter with IsPoleNode on first use unless it was already set; true when
            /// any node of the input passes it.
            /// </summary>
            internal bool HasPoleNode((Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) x) => x.In.Nodes.Any(NodeFilter ?? (NodeFilter = IsPoleNode));
            internal bool IsPoleNode(Ixdavel.Core.Calc.CalcNode node) => poleKeys.Contains(node.Id);
            /// <summary>
            /// Keeps names not in off.
            /// </summary>
            internal bool IsNotOff(string name) => !off.Contains(name);
        }

        sealed class ClearanceContext2
        {
            public ObjectId tpId;
            public ObjectId poleId;
            public ProjectSettings Settings;
            /// <summary>
            /// Matches the line running from tpId to poleId, excluding those PoleLayout classes as
            /// a line.
            /// </summary>
            internal bool IsTpToPoleLine(KlLineRecord line) => line.StartId == tpId && line.EndId == poleId && !PoleLayout.IsLine(line);
        }

        sealed class TrenchContext2
        {
            public Transaction Transaction;
            public List<TrenchRecord> trenches;
            public ObjectId leadId;
            public Polyline LeadPolyline;
            public ClearanceContext2 LineFilter;
            public Func<int, (Point2d, double)> VertexSource;
            /// <summary>
            /// True when the line is a member of any trench, regardless of whether that trench
            /// holds the lead.
            /// </summary>
            internal bool SharesTrenchWithLead(KlLineRecord line)
            {
                var matcher = new TrenchMembershipMatcher();
                matcher.Line = line;
                return trenches.Any(matcher.ContainsLine);
            }
            internal bool ContainsLead(TrenchRecord trench) => trench.Members.Contains(leadId);
            /// <summary>
            /// Samples the line every ToUnits(1) and counts samples within ToUnits(5) of the lead
            /// polyline; overlap holds when the near count reaches CoaxialDupShare of all samples.
            /// </summary>
            internal bool IsCoaxialOverlap(KlLineRecord line)
            {
                var pl = (Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead);
                double step = LineFilter.Settings.ToUnits(1d);
                double length = pl.Length;
                double tolerance = LineFilter.Settings.ToUnits(5d);
                int total = 0, near = 0;
                // Sampling starts at the smaller of one step and half the length, so a line
                // shorter than two steps still gets a midpoint sample. Example: length 1.5 steps
                // samples only at 0.75; length 0 takes no samples and returns false.
                for (double d = Math.Min(step, length / 2d); d < length; d += step)
                {
                    var pt = pl.GetPointAtDist(d);
                    total++;
                    // The closest point is taken on the lead itself (extend false), so points
                    // beyond its ends measure to its endpoints.
                    if (LeadPolyline.GetClosestPointTo(pt, false).DistanceTo(pt) <= tolerance)
                    {
                        near++;
                    }
                }

                // Example for a share of 0.5: 9 samples need at least 5 near ones (4.5 rounded up
                // by the comparison).
                return total > 0 && near >= CoaxialDupShare * total;
            }
            /// <summary>
            /// True for a line other than the lead that overlaps it and belongs to no trench. The
            /// trench scan runs only after the sampling passes.
            /// </summary>
            internal bool IsUnsharedTrenchLine(KlLineRecord line)
            {
                var matcher = new TrenchLineMatcher();
                matcher.Line = line;
                return matcher.Line.Id != leadId && IsCoaxialOverlap(matcher.Line) && !trenches.Any(matcher.ContainsLine);
            }
            /// <summary>
            /// Exposes the lead's vertex and bulge at an index, for use through VertexSource.
            /// </summary>
            internal (Point2d, double) GetVertexAt(int index) => (LeadPolyline.GetPoint2dAt(index), LeadPolyline.GetBulgeAt(index));
        }

        sealed class TrenchMembershipMatcher
        {
            public KlLineRecord Line;
            internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(Line.Id);
        }

        sealed class TrenchLineMatcher
        {
            public KlLineRecord Line;
            internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(Line.Id);
        }

        sealed class LineVertices
        {
            public List<(Point2d, double)> verts;
            /// <summary>
            /// Keeps the point but uses the negated bulge of the next vertex, the form the segment
            /// takes when walked in the opposite direction; the last vertex gets 0. Example: bulges
            /// [0.5, 0, -0.2] become [0, 0.2, 0].
            /// </summary>
            internal (Point2d, double) ComputeBulge((Point2d, double) v, int index) => (v.Item1, index + 1 < verts.Count ? -verts[index + 1].Item2 : 0d);
        }

        sealed class LineReportBuilder
        {
            public List<(Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R)> lines;
            /// <summary>
            /// Each line's text is built against all results in lines.
            /// </summary>
            internal string BuildLineResultText((Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) l) => BuildReportText(l.R, lines.Select(x => x.R));
        }

        sealed class OtherSourceResultFilter
        {
            public Ixdavel.Core.Calc.CalcResult Reference;
            public Func<Ixdavel.Core.Calc.CalcResult, bool> ResultFilter;
            /// <summary>
            /// Reference inequality excludes only this exact result object; another result with the
            /// same SourceId, even an equal copy, passes.
            /// </summary>
            internal bool IsOtherSameSource(Ixdavel.Core.Calc.CalcResult result) => !ReferenceEquals(result, Reference) && result.SourceId == Reference.SourceId;
        }

        sealed class FirstSegmentFilter
        {
            public Ixdavel.Core.Calc.CalcResult Result;
            /// <summary>
            /// True for a segment with a default Place when any segment of Result has the same
            /// ToId; a segment taken from Result matches itself.
            /// </summary>
            internal bool IsFirstSegmentToSameNode(Ixdavel.Core.Calc.SegmentResult segment)
            {
                var matcher = new SegmentToIdMatcher();
                matcher.Segment = segment;
                return matcher.Segment.Place == default && Result.Segments.Any(matcher.HasSameToId);
            }
        }

        sealed class SegmentToIdMatcher
        {
            public Ixdavel.Core.Calc.SegmentResult Segment;
            internal bool HasSameToId(Ixdavel.Core.Calc.SegmentResult other) => other.ToId == Segment.ToId;
        }

        sealed class LineBuildState
        {
            public TpRecord Junction;
            public Ixdavel.Core.Calc.NetworkCalculator calc;
            /// <summary>
            /// A junction line: Kind is not the excluded table value, its first node is named as
            /// Junction, and LineName ends with a table separator plus the junction name. Inputs
            /// must have at least one node.
            /// </summary>
            internal bool IsTpInputLine(Ixdavel.Core.Calc.CalcInput input) => input.Kind != StringTable.xx() && input.Nodes[0].Name == Junction.Name && input.LineName.EndsWith(StringTable.Qv() + Junction.Name, StringComparison.Ordinal);
            /// <summary>
            /// Pairs each input with its calculated result so later steps keep both.
            /// </summary>
            internal (Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) CalculateInput(Ixdavel.Core.Calc.CalcInput input) => (input, calc.Calculate(input));
        }

        sealed class PrefixMatcher4
        {
            public string Text4;
            /// <summary>
            /// Tests whether the stored Text4 begins with the argument, not the reverse, using
            /// ordinal comparison.
            /// </summary>
            internal bool IsPrefixOf(string prefix) => Text4.StartsWith(prefix, StringComparison.Ordinal);
        }
    }
}
