/*
 * Builds a plain-text report of cable trenches in the current drawing and defines small helper
 * classes whose instance methods serve as LINQ predicates and selectors. RunReport computes the
 * cable plan inside one transaction and maps line ids to names. It then writes, for each trench
 * holding a watched line, a summary line, the lines sharing its axis, the slot layout and its
 * crowded segments, followed by watched line pieces, flat segments and warning check rows.
 * PlanContext2 and TrenchShareCollector hold the state their methods read, and cache each method
 * as a delegate in a field through ??= so the same instance is reused within that context. Each
 * remaining helper pairs caller-set fields with one or more matching or computing methods.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixdavel.Acad;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class ReportBuilder
        {
            internal void RunReport(string title)
            {
                // A fresh context per call means its cached delegates and name map never carry
                // over between reports.
                PlanContext2 context = new PlanContext2();
                context.Owner = this;
                using (Transaction tr = Database.TransactionManager.StartTransaction())
                {
                    // The plan must be set before any trench filtering, since the filters read
                    // context.names and context.plan.
                    context.plan = CableLayout.Plan(Database, tr, Settings);
                    // ToDictionary throws on a repeated line Id, so the plan's lines are expected
                    // to have distinct ids.
                    context.names = context.plan.Lines.ToDictionary((KlLineRecord line) => line.Id, (KlLineRecord line) => line.Name);
                    Log.AppendLine($"======== {title} : {Commands.ListUnusedItems(Database, Settings)} ========");
                    // Only trenches that are not erased and have at least one member whose name is
                    // in the watch set pass HasActiveMember.
                    foreach (TrenchRecord trench in context.plan.Trenches.Where(context.TrenchFilter ??= context.HasActiveMember))
                    {
                        // A new collector per trench keeps its cached SharedFilter and
                        // SegmentFilter bound to this trench only.
                        TrenchShareCollector share = new TrenchShareCollector();
                        share.Trench3 = trench;
                        // The direct cast throws if the trench id refers to anything other than a
                        // Polyline.
                        Polyline polyline = (Polyline)tr.GetObject(share.Trench3.Id, OpenMode.ForRead);
                        // A line is listed only when more than one of its shared spans lies on
                        // this trench's axis; a line with exactly one such span is left out.
                        IEnumerable<string> sharedWith = context.plan.Layout.Values
                            .Select(share.BuildSharedSpans)
                            .Where(((string Name, List<SharedSpan> Spans) entry) => entry.Spans.Count > 1)
                            .Select(((string Name, List<SharedSpan> Spans) entry) => entry.Name);
                        // Member ids missing from the name map print as "#", and the draft marker
                        // appears only when Work is true.
                        Log.AppendLine($"  Канавка #{share.Trench3.Id.Handle} \"{share.Trench3.Name}\"  траса={CableLayout.TrenchShown(context.plan, share.Trench3)}  всего{share.Trench3.LengthM:F1}м  узлов={polyline.NumberOfVertices}{(share.Trench3.Work ? "  (черновой)" : "")}\r\n    записей={share.Trench3.Members.Count} : {string.Join(", ", share.Trench3.Members.Select(context.MemberNameSelector ??= context.GetMemberName))}\r\n    общий участок с: {string.Join(", ", sharedWith)}");
                        // Layout results are keyed by the trench's handle string, the same key
                        // HandleOf gives segments.
                        if (context.plan.Layouts.TryGetValue(CableLayout.HandleOf(share.Trench3.Id), out Ixdavel.Core.Kl.LayoutResult layout))
                        {
                            // Slots are sorted by their zero-based position and printed one-based,
                            // so a slot value of 0 appears as "#1"; warnings follow "!!" only when
                            // present.
                            Log.AppendLine($"    укладка: позиций={layout.Count}  положение: "
                                + string.Join(", ", layout.Slot.OrderBy((KeyValuePair<string, int> slot) => slot.Value).Select(context.SlotOrderSelector ??= context.DescribeSlot))
                                + ((layout.Warnings.Count > 0) ? ("  !! " + string.Join("; ", layout.Warnings)) : ""));
                        }
                        // Only this trench's segments that carry more than 6 cables, have several
                        // slots, or sit past the first slot are reported, ordered by start metre
                        // then slot.
                        foreach (Ixdavel.Core.Kl.TrenchSegment segment in context.plan.Segments.Where(share.SegmentFilter ??= share.IsMultiCableSegment).OrderBy((Ixdavel.Core.Kl.TrenchSegment s) => s.FromM).ThenBy((Ixdavel.Core.Kl.TrenchSegment s) => s.Slot))
                        {
                            // Cable line names are deduplicated, so a line with several cables in
                            // the segment is named once.
                            Log.AppendLine($"    !! участок {segment.Title} {segment.FromM:F1}-{segment.ToM:F1}м  положение {segment.Slot + 1} из {segment.Slots} сечения по {segment.AxisOffsetMm:0}  кабелей {segment.CableCount} : {string.Join(", ", segment.Cables.Select((Ixdavel.Core.Kl.CableOccupancy cable) => cable.LineName).Distinct())}  моноблок {segment.TypeTitle} : {segment.WidthMm}х{segment.TrenchDepthMm} {segment.DigM3:F1}м³  {segment.OverfullNote}");
                        }
                    }
                    // LayoutFilter is cached on the builder, so later calls reuse the same
                    // HasWatchedName delegate.
                    foreach (LineLayout lineLayout in context.plan.Layout.Values.Where(LayoutFilter ??= HasWatchedName))
                    {
                        Log.AppendLine("  шнур " + lineLayout.Line.Name + ": " + string.Join(" / ", lineLayout.Pieces.Select((LinePiece piece) => piece.NameSrc)));
                    }
                    // Flat segments are listed across the whole plan, not only for watched
                    // trenches.
                    foreach (Ixdavel.Core.Kl.TrenchSegment flat in context.plan.Segments.Where((Ixdavel.Core.Kl.TrenchSegment s) => s.Flat))
                    {
                        Log.AppendLine($"  укладные—линия {flat.Title} {flat.FromM:F1}-{flat.ToM:F1}");
                    }
                    // Rows flagged "ВНИМ" in column 0 are printed with columns 1 and 3, so each
                    // such row needs at least four entries.
                    foreach (string[] row in CableLayout.Checks(Database, tr, Settings).Rows.Where((string[] r) => r[0] == "ВНИМ"))
                    {
                        Log.AppendLine($"  проверка !! {row[1]} : {row[3]}");
                    }
                    tr.Commit();
                }
            }

            internal bool HasWatchedName(LineLayout layout) => watch.Contains(layout.Line.Name);
        }

        /// <summary>
        /// Shared state for the report's lambdas; names and plan must be assigned before any of its
        /// methods run, and Owner supplies the watch set.
        /// </summary>
        private sealed class PlanContext2
        {
            public Dictionary<ObjectId, string> names;
            public KlPlan plan;
            public ReportBuilder Owner;
            public Func<ObjectId, bool> MemberFilter;
            public Func<TrenchRecord, bool> TrenchFilter;
            public Func<ObjectId, string> MemberNameSelector;
            public Func<KeyValuePair<string, int>, string> SlotOrderSelector;

            internal bool HasActiveMember(TrenchRecord trench)
            {
                if (!trench.Id.IsErased)
                {
                    // MemberFilter is created once and reused for every trench in this context.
                    return trench.Members.Any(MemberFilter ??= IsWatchedMember);
                }
                return false;
            }

            internal bool IsWatchedMember(ObjectId id)
            {
                // An id with no entry in the name map is never treated as watched.
                return names.TryGetValue(id, out string name) && Owner.watch.Contains(name);
            }

            internal string GetMemberName(ObjectId id)
            {
                if (!names.TryGetValue(id, out string name))
                {
                    return "#";
                }
                return name;
            }

            /// <summary>
            /// The key is a line's handle string and the value a zero-based slot; for a line named
            /// "Л1" in slot 2 the result is "Л1-&gt;#3", and an unmatched handle leaves the name
            /// part empty.
            /// </summary>
            internal string DescribeSlot(KeyValuePair<string, int> slot)
            {
                LineKeyMatcher matcher = new LineKeyMatcher();
                matcher.KeyValue = slot;
                return $"{plan.Lines.FirstOrDefault(matcher.MatchesLineKey)?.Name}->#{matcher.KeyValue.Value + 1}";
            }
        }

        private sealed class MoveJob
        {
            public string[] Names;
            public ObjectId lineId;
            public Point3d moved;
            public LeadNameFilter Filter;
            /// <summary>
            /// Names must hold at least one element; only the first is compared.
            /// </summary>
            internal bool MatchesFirstName(KlLineRecord line) => line.Name == Names[0];
            internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(lineId);
        }

        private sealed class MoveScope
        {
            public Transaction Transaction2;
            public MoveJob MovedState;
            /// <summary>
            /// Converts the gap between the polyline and the moved point from drawing units to
            /// metres using MetersPerUnit, taken as 1.0 when unset, and accepts anything under 0.05
            /// m. At 0.001 m per unit, a 30-unit gap gives 0.03 m and returns true. Non-polyline
            /// objects return false.
            /// </summary>
            internal bool IsNearMovedPoint(ObjectId id)
            {
                Polyline polyline = Transaction2.GetObject(id, OpenMode.ForRead) as Polyline;
                if (polyline != null)
                {
                    return polyline.GetClosestPointTo(MovedState.moved, extend: false).DistanceTo(MovedState.moved) * MovedState.Filter.Owner.Settings.MetersPerUnit.GetValueOrDefault(1.0) < 0.05;
                }
                return false;
            }
        }

        private sealed class NearbyJob
        {
            public KlLineRecord Target;
            public Func<KlLineRecord, bool> NotSameFilter;
            /// <summary>
            /// Compares ids rather than names, so two records sharing a name still count as
            /// different lines.
            /// </summary>
            internal bool IsOtherLine(KlLineRecord line) => line.Id != Target.Id;
        }

        private sealed class NameMatchFilter
        {
            public string[] Names;
            internal bool MatchesFirstName(KlLineRecord line) => line.Name == Names[0];
        }

        private sealed class TextNote
        {
            public MText Note;
            public string TrenchKey;
            internal bool MatchesSection(Ixdavel.Core.Kl.TkSection section)
            {
                // Both conditions are needed: the section must belong to this trench and its name
                // must appear somewhere in the note text.
                return section.TrenchId == TrenchKey && Note.Text.Contains(section.Name);
            }
        }

        /// <summary>
        /// All four methods give the same dot product of Axis with the point's position vector. For
        /// axis (1,0) and point (3,4) the result is 3; a non-unit axis scales the result by its
        /// length.
        /// </summary>
        private sealed class AxisProjector
        {
            public Vector2d Axis;
            internal double ProjectOntoAxis(Point2d point) => Axis.DotProduct(point.GetAsVector());
            internal double ProjectPointOnAxis(Point2d point) => Axis.DotProduct(point.GetAsVector());
            internal double ProjectOnDirection(Point2d point) => Axis.DotProduct(point.GetAsVector());
            internal double ProjectAlongAxis(Point2d point) => Axis.DotProduct(point.GetAsVector());
        }

        private sealed class FirstNameFilter
        {
            public string[] Names;
            internal bool MatchesLineName(KlLineRecord line) => line.Name == Names[0];
        }

        private sealed class LineNameFilter
        {
            public string LineName;
            internal bool MatchesLine(KlLineRecord line) => line.Name == LineName;
        }

        private sealed class SectionScale
        {
            public double Scale;
            /// <summary>
            /// Both methods return the same value; with axis 200 mm, width 300 mm and Scale 0.001
            /// the result is 0.5.
            /// </summary>
            internal double WeightedWidth(KlSection.Pair pair)
            {
                return (pair.AxisMm + pair.Sec.WidthMm) * Scale;
            }
            internal double WeightedSpan(KlSection.Pair pair)
            {
                return (pair.AxisMm + pair.Sec.WidthMm) * Scale;
            }
        }

        private sealed class TrenchShareCollector
        {
            public TrenchRecord Trench3;
            public Func<SharedSpan, bool> SharedFilter;
            public Func<Ixdavel.Core.Kl.TrenchSegment, bool> SegmentFilter;
            /// <summary>
            /// Returns the line's name together with its spans on this trench's axis; SharedFilter
            /// is cached after the first call.
            /// </summary>
            internal (string, List<SharedSpan>) BuildSharedSpans(LineLayout layout)
            {
                return (layout.Line.Name, layout.Shared.Where(SharedFilter ??= IsOnTrenchAxis).ToList());
            }
            internal bool IsOnTrenchAxis(SharedSpan span)
            {
                return span.Trench.Id == Trench3.Id && span.OnAxis;
            }
            internal bool IsMultiCableSegment(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                // The handle comparison ties the segment to this trench; a segment with 4 cables,
                // one slot and slot index 0 is rejected.
                return segment.TrenchId == CableLayout.HandleOf(Trench3.Id) && (segment.CableCount > 6 || segment.Slots > 1 || segment.Slot > 0);
            }
        }

        private sealed class LineKeyMatcher
        {
            public KeyValuePair<string, int> KeyValue;
            internal bool MatchesLineKey(KlLineRecord line)
            {
                // Matches by handle string, so the key must come from HandleOf for a comparison to
                // succeed.
                return CableLayout.HandleOf(line.Id) == KeyValue.Key;
            }
        }

        private sealed class LeadNameFilter
        {
            public List<string> Arguments;
            public ReportBuilder Owner;
            internal bool MatchesLeadName(KlLineRecord line) => line.Name == Arguments[0];
        }

        private sealed class LineIdFinder
        {
            public List<KlLineRecord> AllLines2;
            /// <summary>
            /// Returns the first line with an exactly equal name, or ObjectId.Null when none
            /// matches.
            /// </summary>
            internal ObjectId FindLineId(string name)
            {
                LineNameEquals matcher = new LineNameEquals();
                matcher.WantedName = name;
                return AllLines2.FirstOrDefault(matcher.NameEquals)?.Id ?? ObjectId.Null;
            }
        }

        private sealed class LineNameEquals
        {
            public string WantedName;
            internal bool NameEquals(KlLineRecord line) => line.Name == WantedName;
        }

        private sealed class BusSectionFilter
        {
            public SubstationResult Substation;
            public Func<KtpSectionLoad, bool> SectionFilter;
            internal bool IsBusSection(KtpSectionLoad load) => load.Section == Substation.BusSection;
        }

        private sealed class FirstLineMatcher
        {
            public string[] Names;
            internal bool MatchesFirstLine(KlLineRecord line) => line.Name == Names[0];
        }

        private sealed class PolylineVertexFormatter
        {
            public Polyline Path;
            /// <summary>
            /// Uses the invariant culture so coordinates always use a dot as the decimal separator,
            /// whatever the locale.
            /// </summary>
            internal string FormatVertex(int index) => Path.GetPoint2dAt(index).X.ToString(CultureInfo.InvariantCulture) + ":" + Path.GetPoint2dAt(index).Y.ToString(CultureInfo.InvariantCulture);
        }

        private sealed class PropertyChoice
        {
            public string[] Pair;
            public Func<object, bool> ValueFilter;
            internal bool MatchesValue(object value)
            {
                // Compares the value's invariant-culture text against the second element of Pair,
                // so Pair needs at least two entries.
                return Convert.ToString(value, CultureInfo.InvariantCulture) == Pair[1];
            }
        }

        private sealed class PropertyEntry
        {
            public DynamicBlockReferenceProperty Property;
            /// <summary>
            /// Ordinal comparison makes the prefix test case-sensitive and culture-independent.
            /// </summary>
            internal bool StartsWithPrefix(string prefix) => Property.PropertyName.StartsWith(prefix, StringComparison.Ordinal);
        }

        private sealed class ChunkMatcher
        {
            public List<string> chunk;
            public int Index;
            public Func<object, bool> ChunkFilter;
            /// <summary>
            /// A null value converts to an empty string, so it matches only an empty chunk entry.
            /// </summary>
            internal bool MatchesChunkItem(object value) => (Convert.ToString(value, CultureInfo.InvariantCulture) ?? "") == chunk[Index];
        }

        private sealed class LineNamesReader
        {
            public Database db;
            public ProjectSettings Settings;
            public ObjectId id;
            /// <summary>
            /// Opens and commits its own transaction, so it can be called outside the report's
            /// transaction. Each pole's distance is formatted with the current culture, so the
            /// decimal separator follows the locale.
            /// </summary>
            internal string ReadLineNames(ObjectId lineId)
            {
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    KlLineRecord lineRecord = CableLayout.ReadLine(transaction, lineId);
                    List<string> labels = PoleLayout.PolesOn(transaction, lineRecord, PoleLayout.AllPoles(db, transaction), Settings).Select(((EnPoleRecord, double) entry) =>
                    {
                        EnPoleRecord pole = entry.Item1;
                        string result = pole.Number;
                        // Each pole is listed with its distance along the line.
                        result += " @" + entry.Item2.ToString("0.0");
                        return result;
                    }).ToList();
                    transaction.Commit();
                    return string.Join(", ", labels);
                }
            }
            /// <summary>
            /// Matches poles by the id captured in the id field, not by the lineId argument of
            /// ReadLineNames.
            /// </summary>
            internal bool IsOnLine(EnPoleRecord pole) => pole.LineId == id;
        }

        private sealed class BlockKindFilter
        {
            public Transaction tr;
            internal bool IsBlockOfKind(ObjectId id)
            {
                // The erased and class-name checks run first and short-circuit, so only live block
                // references are opened and passed to NzStore.Kind.
                return !id.IsErased && id.ObjectClass.DxfName == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(BlockReference)).DxfName && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == "RsSchemaCard";
            }
        }

        private sealed class LineNameResolver
        {
            public KlPlan plan;
            public Func<ObjectId, string> IdToName;
            internal string ResolveLineName(ObjectId id)
            {
                // Lines unknown to the plan fall back to "#" plus their handle, so a name is
                // always returned.
                string name = plan.Line(id)?.Name;
                if (name == null)
                {
                    name = "#" + id.Handle.ToString();
                }
                return name;
            }
        }

        private sealed class TrenchSegmentFilter
        {
            public TrenchRecord Trench2;
            internal bool IsInTrench(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                // Segments identify their trench by handle string, so the trench id is converted
                // with HandleOf before comparing.
                return segment.TrenchId == CableLayout.HandleOf(Trench2.Id);
            }
        }

        private sealed class SegmentLineFilter
        {
            public Ixdavel.Core.Kl.TrenchSegment Segment;
            /// <summary>
            /// True when any cable in the segment belongs to the given line, checked through a
            /// CableLineMatcher per call.
            /// </summary>
            internal bool HasCableOnLine(KlLineRecord line)
            {
                CableLineMatcher matcher = new CableLineMatcher();
                matcher.Line14 = line;
                return Segment.Cables.Any(matcher.IsOnLine);
            }
        }

        private sealed class CableLineMatcher
        {
            public KlLineRecord Line14;
            internal bool IsOnLine(Ixdavel.Core.Kl.CableOccupancy cable)
            {
                // Cable occupancies store line handles as strings, so the line's ObjectId is
                // converted before comparing.
                return cable.LineId == CableLayout.HandleOf(Line14.Id);
            }
        }

        private sealed partial class ExportContext
        {
            public bool report;
            public string dir;
            public Database Database;
            public double Angle2;
            public StringBuilder log;
            public double Factor;
            public int BadCount;
            public ProjectSettings Settings;
        }
    }
}
