/*
 * Holds the small state objects whose methods the Commands checks pass straight to LINQ calls such
 * as Where, Count, OrderBy and FirstOrDefault, over cable lines, trenches, crossings and trench
 * segments. Each class carries the values a lambda would otherwise capture, such as an open
 * transaction, a plan, an id or a point. PlanChecker.RecordSection is the main flow. For one
 * section point on an underline, it gathers nearby lines and picks the trench there. It then
 * checks the rows from FindTrenchCandidates against the lines and caption that the geometry
 * implies, and adds a note to BadEntries for each disagreement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class LineNameLookup5
    {
        public Transaction OpenTransaction;

        /// <summary>
        /// Pairs the id with the line's name. When the id does not read as a line, the pair holds
        /// the fallback string from the string table instead, so the result is never a null name.
        /// </summary>
        internal (ObjectId, string) LineNameOf(ObjectId id)
        {
            return (id, CableLayout.ReadLine(OpenTransaction, id)?.Name ?? StringTable.GetString30());
        }
    }

    private sealed class MainLineFilter
    {
        public ObjectId mainId;

        /// <summary>
        /// Compares only the line record in the tuple; the two points and two numbers are ignored.
        /// </summary>
        internal bool MatchesMainLine((KlLineRecord, Point2d, Point2d, double, double) x)
        {
            return x.Item1.Id == mainId;
        }
    }

    private sealed partial class TrenchSearch
    {
        public TrenchRecord trench;
        public double axis;
        public KlPlan plan;
        public List<KlLineRecord> lines;

        /// <summary>
        /// Projects Origin onto the polyline's elevation, takes the closest point on the polyline
        /// without extending it, and measures the planar distance. A non-polyline or zero-length
        /// polyline returns double.MaxValue, so it can never satisfy a distance limit such as axis.
        /// </summary>
        internal double DistanceToCentreline(ObjectId id)
        {
            Polyline pl = OpenTransaction.GetObject(id, OpenMode.ForRead) as Polyline;
            if (pl == null || !(pl.Length > 0d))
                return double.MaxValue;
            Point2d flat = new Point2d(Origin.X, Origin.Y);
            Point3d closest = pl.GetClosestPointTo(new Point3d(Origin.X, Origin.Y, pl.Elevation), false);
            return flat.GetDistanceTo(new Point2d(closest.X, closest.Y));
        }

        /// <summary>
        /// A line counts as in the trench if any one of three tests passes, cheapest first: it is
        /// the searched line itself, it is a listed member of the trench, or it lies within axis of
        /// the centreline. The geometry lookup runs only when the first two tests fail.
        /// </summary>
        internal bool WithinAxis(KlLineRecord line)
        {
            if (line.Id == LineId)
                return true;
            if (trench != null && trench.Members.Contains(line.Id))
                return true;
            return DistanceToCentreline(line.Id) <= axis;
        }

        /// <summary>
        /// Builds the caption from the trench's shown name and the number of lines in the lines
        /// list that are members of t.
        /// </summary>
        internal string TrenchLabel(TrenchRecord t)
        {
            var filter = new TrenchMemberFilter2 { Trench17 = t };
            string shown = CableLayout.TrenchShown(plan, filter.Trench17);
            // In section mode the name is replaced by the section label at Origin's station, when
            // that label is non-empty.
            if (plan.BySections)
            {
                Polyline pl = OpenTransaction.GetObject(filter.Trench17.Id, OpenMode.ForRead) as Polyline;
                if (pl != null)
                {
                    // The station is the length along the trench polyline from its start to the
                    // point closest to Origin, scaled to metres. For example, a closest point 250
                    // units along with MetresPerUnit 0.5 gives station 125.
                    double station = pl.GetDistAtPoint(pl.GetClosestPointTo(new Point3d(Origin.X, Origin.Y, pl.Elevation), false)) * MetresPerUnit;
                    string label = CableLayout.TrenchLabelAt(plan, CableLayout.HandleOf(filter.Trench17.Id), station);
                    if (label != null && label.Length > 0)
                        shown = label;
                }
            }
            // The count uses only the lines held in this search, so a member missing from lines is
            // not counted.
            return StringTable.TrenchCaptionOpen() + shown + StringTable.TrenchCaptionCount()
                + lines.Count(filter.HasMember) + StringTable.TrenchCaptionClose();
        }

        internal bool IsSameLine(KlLineRecord line)
        {
            return line.Id == LineId;
        }
    }

    private sealed class TrenchMemberFilter2
    {
        public TrenchRecord Trench17;

        internal bool HasMember(KlLineRecord line)
        {
            return Trench17.Members.Contains(line.Id);
        }
    }

    private sealed class LineIdMatcher
    {
        public KlLineRecord Line16;

        /// <summary>
        /// Matches on the ObjectId half of the (label, id) row; the label text is not compared.
        /// </summary>
        internal bool MatchesLineId((string, ObjectId) x)
        {
            return x.Item2 == Line16.Id;
        }
    }

    private sealed partial class PlanChecker
    {
        /// <summary>
        /// Accumulators filled across repeated RecordSection calls. apart7 lists lines near a
        /// section but outside its trench, and seen7 lists each section with its rows. single7
        /// counts sections with at most one trenched line, and sets7 holds distinct trench line
        /// sets.
        /// </summary>
        public KlPlan plan7;
        public double axis7;
        public SortedSet<string> apart7;
        public List<string> seen7;
        public int single7;
        public HashSet<string> sets7;
        public string apartLine;

        /// <summary>
        /// Despite the name, this is the straight distance from at to the closest point on the
        /// polyline. at is moved to the polyline's elevation first, so Z differences play no part.
        /// A non-polyline or zero-length polyline gives double.MaxValue.
        /// </summary>
        internal double DistanceAlongLine(ObjectId id, Point3d at)
        {
            Polyline pl = OpenTransaction.GetObject(id, OpenMode.ForRead) as Polyline;
            if (pl == null || !(pl.Length > 0d))
                return double.MaxValue;
            Point3d flat = new Point3d(at.X, at.Y, pl.Elevation);
            return pl.GetClosestPointTo(flat, false).DistanceTo(flat);
        }

        /// <summary>
        /// Returns every plan line whose closest point lies within ReachRadius of at.
        /// </summary>
        internal List<KlLineRecord> LinesAt(Point3d at)
        {
            var filter = new LineReachFilter { Owner = this, Point = at };
            return plan7.Lines.Where(filter.WithinReach).ToList();
        }

        internal void RecordSection(ObjectId under, Point3d at, string name)
        {
            // Checks one section, named name, taken at point at on the underline under. The
            // underline must open as a Polyline, because the cast below throws for any other
            // entity.
            var context = new UnderlineTrenchContext { Owner = this, under = under };
            List<(string, ObjectId)> rows = FindTrenchCandidates(Database, OpenTransaction, Settings, context.under, at);
            Polyline underline = (Polyline)OpenTransaction.GetObject(context.under, OpenMode.ForRead);
            // All later distances are measured from the point on the underline closest to at, not
            // from at itself.
            context.Point = underline.GetClosestPointTo(new Point3d(at.X, at.Y, underline.Elevation), false);
            // Keeps trenches that are the underline itself, or that list it as a member and lie
            // within reach. The underline sorts first because it scores -1, and Take(1) leaves at
            // most one trench.
            context.trenchHere = CableLayout.AllTrenches(Database, OpenTransaction, Settings)
                .Where(context.IsUnderlineOrMember)
                .OrderBy(context.DistanceFromUnderline)
                .Take(1)
                .ToList();
            List<KlLineRecord> nearby = LinesAt(context.Point);
            // A nearby line is in the trench if it is the underline, a member of the chosen
            // trench, or within axis7 of the point. The rest are reported as apart.
            List<KlLineRecord> inTrench = nearby.Where(context.NearOrOnTrench).ToList();
            foreach (KlLineRecord other in nearby.Except(inTrench))
            {
                // apart7 is a SortedSet, so repeated reports of the same line at the same distance
                // collapse into one entry.
                apart7.Add(other.Name + StringTable.Text710()
                    + (DistanceAlongLine(other.Id, context.Point) * MetresPerUnit).ToString(StringTable.DistanceFormat())
                    + StringTable.DistanceSuffix());
            }
            bool underIsTrench = context.trenchHere.Any(context.IsUnderlineTrench);
            string found = string.Join(StringTable.ListSeparator(), rows.Select(x => DelegateCache.Instance.LabelText(x)));
            seen7.Add(name + StringTable.SectionSeparator() + (rows.Count == 0 ? StringTable.NoTrenchesText() : found));
            // A section whose underline is not itself a trench and that has at most one trenched
            // line counts as a lone line. Any rows found for it are flagged, and no further checks
            // run.
            if (!underIsTrench && inTrench.Count <= 1)
            {
                single7++;
                if (rows.Count > 0)
                    BadEntries.Add(name + StringTable.LoneLineNote() + found + StringTable.NoteClose());
                return;
            }
            // Only rows whose id reads as a line take part. The set comparison ignores order and
            // duplicates, so the same lines listed twice still match.
            var foundLines = new HashSet<ObjectId>(rows.Where(ResolvesLine).Select(x => DelegateCache.Instance.CalcLineName(x)).ToList());
            if (!foundLines.SetEquals(inTrench.Select(l => DelegateCache.Instance.LineIdForWrite(l))))
            {
                BadEntries.Add(name + StringTable.LineMismatchNote() + found + StringTable.LineMismatchExpected()
                    + string.Join(StringTable.GetString223(), inTrench.Select(l => DelegateCache.Instance.LineNameForWrite(l))));
            }
            // The first row must be the underline itself; an empty row list also fails this test.
            if (rows.Count == 0 || rows[0].Item2 != context.under)
                BadEntries.Add(name + StringTable.FirstNotUnderNote() + found + StringTable.NoteClose());
            // Names are sorted before joining, so the same set of lines found at different
            // sections produces one sets7 key.
            sets7.Add(string.Join(StringTable.GetString149(),
                inTrench.Select(l => DelegateCache.Instance.LineNameForExport(l)).OrderBy(n => DelegateCache.Instance.PassThroughName(n))));
            if (context.trenchHere.Count == 0)
                return;
            // FirstOrDefault on a value tuple returns the default tuple, whose null label is the
            // sign that no row resolves to a trench.
            context.tRow = rows.FirstOrDefault(ResolvesTrench);
            if (context.tRow.Item1 == null)
            {
                BadEntries.Add(name + StringTable.TrenchRowMissingNote() + found + StringTable.NoteClose());
                return;
            }
            // Exactly one trench row is expected. A second trench row is flagged, but checking
            // continues with the first one.
            if (rows.Count(HasTrenchRow) != 1)
                BadEntries.Add(name + StringTable.TrenchRowCountNote() + found + StringTable.NoteClose());
            // trenchHere holds at most one trench, so this is null unless the trench row names
            // that same trench.
            context.Trench4 = context.trenchHere.FirstOrDefault(context.IsRowTrench);
            if (context.Trench4 == null)
            {
                BadEntries.Add(name + StringTable.TrenchRowMismatchNote() + context.tRow.Item1 + StringTable.NoteClose());
                return;
            }
            Polyline trenchLine = (Polyline)OpenTransaction.GetObject(context.Trench4.Id, OpenMode.ForRead);
            double station = trenchLine.GetDistAtPoint(trenchLine.GetClosestPointTo(new Point3d(context.Point.X, context.Point.Y, trenchLine.Elevation), false)) * MetresPerUnit;
            string shown;
            // Outside section mode the trench's own name is shown. In section mode the label at
            // this station is used, falling back to the trench's shown name when the label is
            // missing or empty.
            if (!plan7.BySections)
            {
                shown = context.Trench4.Name;
            }
            else
            {
                string label = CableLayout.TrenchLabelAt(plan7, CableLayout.HandleOf(context.Trench4.Id), station);
                shown = label != null && label.Length > 0 ? label : CableLayout.TrenchShown(plan7, context.Trench4);
            }
            // Counts only lines that are listed members of the trench. A line taken in by axis
            // distance alone does not raise the count.
            int count = inTrench.Count(context.IsTrenchMember);
            TrenchKeys.Add(shown);
            string expected = StringTable.TrenchCaptionOpen() + shown + StringTable.TrenchCaptionCount() + count + StringTable.TrenchCaptionClose();
            // The row text must match the rebuilt caption exactly. The note adds the station so
            // the place can be found.
            if (context.tRow.Item1 != expected)
            {
                BadEntries.Add(name + StringTable.TrenchRowMismatchNote() + context.tRow.Item1 + StringTable.TrenchRowExpected()
                    + shown + StringTable.TrenchCaptionCount() + count + StringTable.TrenchRowAtStation()
                    + station.ToString(StringTable.StationFormat()) + StringTable.DistanceSuffix());
            }
        }

        internal bool ResolvesLine((string, ObjectId) x)
        {
            return CableLayout.ReadLine(OpenTransaction, x.Item2) != null;
        }

        /// <summary>
        /// True when the row's id reads as a trench rather than a line.
        /// </summary>
        internal bool ResolvesTrench((string, ObjectId) x)
        {
            return CableLayout.ReadTrench(OpenTransaction, x.Item2) != null;
        }

        internal bool HasTrenchRow((string, ObjectId) x)
        {
            return CableLayout.ReadTrench(OpenTransaction, x.Item2) != null;
        }

        /// <summary>
        /// Ordinal prefix test, so case and culture never affect which entries belong to apartLine.
        /// </summary>
        internal bool StartsWithApart(string text)
        {
            return text.StartsWith(apartLine + StringTable.GetString53(), StringComparison.Ordinal);
        }
    }

    private sealed class LineReachFilter
    {
        public Point3d Point;
        public PlanChecker Owner;

        internal bool WithinReach(KlLineRecord line)
        {
            // The 1e-09 allowance keeps a line lying exactly at ReachRadius from being dropped
            // through floating-point rounding.
            return Owner.DistanceAlongLine(line.Id, Point) <= Owner.ReachRadius + 1e-09;
        }
    }

    private sealed class UnderlineTrenchContext
    {
        public ObjectId under;
        public Point3d Point;
        public List<TrenchRecord> trenchHere;
        public (string, ObjectId) tRow;
        public TrenchRecord Trench4;
        public PlanChecker Owner;

        internal bool IsUnderlineOrMember(TrenchRecord t)
        {
            // && binds tighter than ||. The underline itself always passes, while a trench that
            // merely lists it must also lie within reach of Point.
            return t.Id == under || t.Members.Contains(under) && Owner.DistanceAlongLine(t.Id, Point) <= Owner.ReachRadius + 1e-09;
        }

        internal double DistanceFromUnderline(TrenchRecord t)
        {
            // The underline scores -1, below any real distance, which is never negative, so it
            // always wins the OrderBy ahead of trenches that contain it.
            if (!(t.Id == under))
                return Owner.DistanceAlongLine(t.Id, Point);
            return -1d;
        }

        internal bool NearOrOnTrench(KlLineRecord line)
        {
            var filter = new LineMemberFilter { Line17 = line };
            // Membership is tested only against the trench in trenchHere. An empty trenchHere
            // leaves just the identity and axis-distance tests.
            return filter.Line17.Id == under
                || trenchHere.Any(filter.IsMemberOf)
                || Owner.DistanceAlongLine(filter.Line17.Id, Point) <= Owner.axis7 + 1e-09;
        }

        internal bool IsUnderlineTrench(TrenchRecord t)
        {
            return t.Id == under;
        }

        internal bool IsRowTrench(TrenchRecord t)
        {
            return t.Id == tRow.Item2;
        }

        internal bool IsTrenchMember(KlLineRecord line)
        {
            return Trench4.Members.Contains(line.Id);
        }
    }

    private sealed class LineMemberFilter
    {
        public KlLineRecord Line17;

        internal bool IsMemberOf(TrenchRecord t)
        {
            return t.Members.Contains(Line17.Id);
        }
    }

    private sealed partial class PlanLabelFormatter
    {
        public KlPlan plan;

        /// <summary>
        /// Falls back to the handle when the plan has no line with this id, so every pair still
        /// gets readable text.
        /// </summary>
        internal string LineLabel(ObjectId id)
        {
            return plan.Line(id)?.Name ?? CableLayout.HandleOf(id);
        }

        /// <summary>
        /// Looks the trench up by id in the plan, and shows the handle when the plan has no trench
        /// with that id.
        /// </summary>
        internal string TrenchLabelById(ObjectId id)
        {
            var filter = new TrenchIdMatcher { Id3 = id };
            TrenchRecord t = plan.Trenches.FirstOrDefault(filter.MatchesId);
            if (t == null)
                return CableLayout.HandleOf(filter.Id3);
            return CableLayout.TrenchShown(plan, t);
        }

        internal string PairLabel((ObjectId, ObjectId) u)
        {
            return LineLabel(u.Item1) + StringTable.PairArrow() + TrenchLabelById(u.Item2) + StringTable.PairClose();
        }

        /// <summary>
        /// Adds the trench length formatted through App.Num after the shown name.
        /// </summary>
        internal string TrenchDescription(TrenchRecord t)
        {
            return StringTable.TrenchCaptionOpen() + CableLayout.TrenchShown(plan, t) + StringTable.Text710()
                + App.Num(t.LengthM, StringTable.GetString342()) + StringTable.TrenchLengthSuffix();
        }
    }

    private sealed class TrenchIdMatcher
    {
        public ObjectId Id3;

        internal bool MatchesId(TrenchRecord t)
        {
            return t.Id == Id3;
        }
    }

    private sealed partial class HandleLinkScan
    {
        public Func<KeyValuePair<string, string>, bool> Predicate;

        /// <summary>
        /// Two reserved keys are never matched. For any other key, the value is split on commas,
        /// semicolons and bars, and Token must equal one piece exactly, not just appear inside one.
        /// </summary>
        internal bool MatchesToken(KeyValuePair<string, string> entry)
        {
            string key = entry.Key;
            bool reserved = key == StringTable.ReservedKeyOne() || key == StringTable.ReservedKeyTwo();
            return !reserved && entry.Value.Split(new[] { ',', ';', '|' }).Contains(Token);
        }
    }

    private sealed class TextStyleState
    {
        public Ixdavel.Acad.Ui.TextStyleWindow Window;

        /// <summary>
        /// Target uses always return false. Other uses match when the handle text of their id is
        /// among the window's chosen entries.
        /// </summary>
        internal bool IsChosenUnused(TextUnify.StyleUse use)
        {
            if (!use.Target)
                return Window.Chosen.Contains(use.Id.Handle.ToString());
            return false;
        }
    }

    private sealed class TargetState
    {
        public ObjectId Id4;

        internal bool MatchesId(TrenchRecord t)
        {
            return t.Id == Id4;
        }

        internal bool ContainsId(TrenchRecord t)
        {
            return t.Members.Contains(Id4);
        }
    }

    private sealed class LineLookupByTransaction
    {
        public Transaction OpenTransaction;

        internal string LineName(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id)?.Name ?? StringTable.UnknownName();
        }

        internal KlLineRecord Line18(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id);
        }

        internal int Cables2(ObjectId id)
        {
            // A missing line counts as one cable rather than zero.
            return CableLayout.ReadLine(OpenTransaction, id)?.Cables(CableLayout.Reference) ?? 1;
        }
    }

    private sealed class CrossingContext
    {
        public CrossingRecord Crossing;

        internal bool IsMerged(LayingMark mark)
        {
            return CrossingMarks.IsMergedOf(mark, Crossing.Id);
        }
    }

    private sealed class TrenchSegmentFilter3
    {
        public ObjectId Id5;

        internal bool ContainsId(TrenchRecord t)
        {
            return t.Members.Contains(Id5);
        }

        /// <summary>
        /// The segment's TrenchId is compared with the handle text after a fixed prefix from the
        /// string table.
        /// </summary>
        internal bool MatchesTrench(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.TrenchId == StringTable.TrenchIdPrefix() + CableLayout.HandleOf(Id5);
        }
    }

    private sealed class PickedLineFilter
    {
        public Ixdavel.Acad.Ui.LinesWindow Window;

        internal bool MatchesPicked(KlLineRecord line)
        {
            return CableLayout.HandleOf(line.Id) == Window.PickedKey;
        }
    }

    private sealed class LinePlanHolder
    {
        public KlPlan plan;
        public Func<SharedSpan, string> Labeler;

        internal string ShownLabel(SharedSpan span)
        {
            return CableLayout.TrenchShown(plan, span.Trench);
        }
    }

    private sealed class PlanLineLabelFormatter
    {
        public KlPlan plan;

        internal string TrenchOrLineLabel(ObjectId id)
        {
            var filter = new TrenchIdFilter { Id6 = id };
            TrenchRecord t = plan.Trenches.FirstOrDefault(filter.MatchesId);
            if (t == null)
                return CableLayout.HandleOf(filter.Id6);
            return CableLayout.TrenchShown(plan, t);
        }

        internal string DoubledPairLabel((ObjectId, ObjectId) u)
        {
            // A missing line shows the unknown-name text. The trailing mark tells whether this
            // exact (line, trench) pair is listed in the plan's Doubled set.
            return (plan.Line(u.Item1)?.Name ?? StringTable.UnknownName()) + StringTable.PairTrenchSeparator()
                + TrenchOrLineLabel(u.Item2)
                + (plan.Doubled.Contains(u) ? StringTable.DoubledMark() : StringTable.SingleMark());
        }

        internal string TrenchDisplayText(TrenchRecord t)
        {
            return StringTable.TrenchCaptionOpen() + CableLayout.TrenchShown(plan, t) + StringTable.TrenchCaptionCloseShort();
        }
    }

    private sealed class TrenchIdFilter
    {
        public ObjectId Id6;

        internal bool MatchesId(TrenchRecord t)
        {
            return t.Id == Id6;
        }
    }

    private sealed class CrossingScope
    {
        public Transaction OpenTransaction;

        internal string LineName(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id)?.Name ?? StringTable.UnknownName();
        }

        internal int CableCount(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id)?.Cables(CableLayout.Reference) ?? 1;
        }
    }

    private sealed class AutoCrossingScope
    {
        public Transaction OpenTransaction;

        internal bool IsClosedPipe(CrossingRecord crossing)
        {
            // && short-circuits, so InClosed is consulted only for pipe crossings.
            return crossing.Pipe && CrossingMarks.InClosed(OpenTransaction, crossing);
        }
    }

    private sealed class SectionChoiceFilter
    {
        public int chosen;

        internal bool IsChosen(CableLayout.SectionCandidate candidate)
        {
            return candidate.Section == chosen;
        }
    }

    private sealed class LineExistsFilter
    {
        public Transaction OpenTransaction;

        internal bool LineExists(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id) != null;
        }
    }

    private sealed class FeederPickState
    {
        public Transaction OpenTransaction;

        internal bool LineExists(ObjectId id)
        {
            return CableLayout.ReadLine(OpenTransaction, id) != null;
        }
    }

    private sealed class SectionContext
    {
        public PromptSelectionResult Selection;
        public KlPlan plan;
        public Ixdavel.Core.Kl.TrenchSegment Segment;

        internal bool IsSelected(TrenchRecord t)
        {
            // Compares against the first selected id only. The selection must hold a value with at
            // least one id, or the index throws.
            return t.Id == Selection.Value.GetObjectIds()[0];
        }

        internal KlLineRecord LineForCable(Ixdavel.Core.Kl.CableOccupancy cable)
        {
            var filter = new LineCableFilter { Cable5 = cable };
            // Matches by handle text, since cable occupancy stores the line as a handle string.
            // Returns null when no plan line has that handle.
            return plan.Lines.FirstOrDefault(filter.MatchesCable);
        }

        internal bool IsFullyOccupied(KlLineRecord line)
        {
            // Only lines that have a reserve line can be fully occupied. A null line or an unset
            // ReserveId gives false.
            var filter = new ReserveCableFilter { Line19 = line };
            if (filter.Line19 != null && !filter.Line19.ReserveId.IsNull)
                return Segment.Cables.All(filter.IsOffReserve);
            return false;
        }
    }

    private sealed class EmptyTrenchSegmentFilter
    {
        public TrenchRecord empty;

        internal bool IsInEmpty(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            // The segment's TrenchId is compared with the bare handle of the trench, with no
            // prefix.
            return segment.TrenchId == CableLayout.HandleOf(empty.Id);
        }
    }

    private sealed class LineCableFilter
    {
        public Ixdavel.Core.Kl.CableOccupancy Cable5;

        internal bool MatchesCable(KlLineRecord line)
        {
            return CableLayout.HandleOf(line.Id) == Cable5.LineId;
        }
    }

    private sealed partial class ReserveCableFilter
    {
        /// <summary>
        /// Its ReserveId handle is the value every cable's LineId is compared with.
        /// </summary>
        public KlLineRecord Line19;

        // A cable that does not belong to the line's reserve line.
        internal bool IsOffReserve(Ixdavel.Core.Kl.CableOccupancy cable)
        {
            return cable.LineId != CableLayout.HandleOf(Line19.ReserveId);
        }
    }
}
