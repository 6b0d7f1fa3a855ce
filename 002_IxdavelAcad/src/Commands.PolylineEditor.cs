/*
 * Small helper classes nested in Commands hold state in public fields and expose predicate,
 * selector or action methods that callers pass to LINQ calls or invoke directly. Several of them
 * open a short transaction on the drawing database, reached through the Context, Owner and Parent
 * chain, then read, create or move polylines and commit before returning. The rest filter trench
 * records, trench segments, sections, table cells and key-value rows by comparing object handles
 * or fixed table strings. The fields are read as they stand, so a caller must fill them before
 * using the methods. Some instances point to another through Parent to reuse its ids, transaction
 * or table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class LabelFilter
    {
        /// <summary>
        /// Requires two things: the stored kind of the MText must equal a fixed table string, and
        /// at least one entry of names5 must appear as a whole line of its text. The &amp;&amp;
        /// short-circuits, so lines are only split when the kind already matches.
        /// </summary>
        internal bool MatchesLabel(MText text)
        {
            MTextLineMatcher matcher = new MTextLineMatcher();
            matcher.Line15 = text;
            return NzStore.Kind(Owner.ActiveTransaction, matcher.Line15) == StringTable.aPj() && names5.Any(matcher.HasTextLine);
        }

        internal bool MatchesNameColumn(string[] row)
        {
            // Only the first column of the row is compared, so an empty row array throws.
            return names5.Contains(row[0]);
        }

        /// <summary>
        /// Unlike MatchesLabel, this is a plain substring test. For example, names5 {"A1"} matches
        /// the text "xA12". With an empty names5, All returns true for any text.
        /// </summary>
        internal bool ContainsAllNames(string text)
        {
            SubstringMatcher matcher = new SubstringMatcher();
            matcher.x = text;
            return names5.All(matcher.ContainsText);
        }
    }

    private sealed class MTextLineMatcher
    {
        public MText Line15;

        internal bool HasTextLine(string name)
        {
            // StringSplitOptions.None keeps empty lines, and Contains needs an exact,
            // case-sensitive whole-line match. For example, a text made of "L1", the separator and
            // "L2" matches "L2" but not "L".
            return Line15.Text.Split(new string[] { StringTable.GetString223() }, StringSplitOptions.None).Contains(name);
        }
    }

    private sealed class SubstringMatcher
    {
        public string x;

        internal bool ContainsText(string part)
        {
            // string.Contains(string) compares ordinally and is case-sensitive.
            return x.Contains(part);
        }
    }

    private sealed class LayoutCounter
    {
        public ObjectId LayoutId;
        public Commands.DrawingContext2 Context;

        /// <summary>
        /// Builds the full cable layout plan in a fresh transaction and looks up this layout by the
        /// handle of LayoutId. It returns that layout's Count, or 1 when the plan has no entry for
        /// the handle.
        /// </summary>
        internal int CountLayouts()
        {
            using (Transaction tr = Context.Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                int count = CableLayout.Plan(Context.Owner.Parent.Context.Context.db, tr, Context.Owner.Parent.Context.Settings).Layouts.TryGetValue(CableLayout.HandleOf(LayoutId), out Ixdavel.Core.Kl.LayoutResult layout) ? layout.Count : 1;
                tr.Commit();
                return count;
            }
        }
    }

    private sealed class SlotLocator
    {
        public KlPlan Plan;
        public Commands.LayoutCounter Parent;

        /// <summary>
        /// Both the layout and the object are keyed by handle, so Plan must already come from the
        /// same database as LayoutId and id.
        /// </summary>
        internal int FindSlot(ObjectId id)
        {
            return Plan.SlotOf(CableLayout.HandleOf(Parent.LayoutId), CableLayout.HandleOf(id));
        }
    }

    private sealed class TrenchLabelFinder
    {
        public ProjectSettings Settings;
        public ObjectId FirstId;
        public ObjectId SecondId;
        public ObjectId ThirdId;
        public ObjectId FourthId;
        public Commands.DrawingContext2 Context;

        /// <summary>
        /// Plans with this instance's Settings field rather than a context setting. First throws
        /// when no trench has FirstId as a member; the using block then disposes the transaction
        /// without committing it.
        /// </summary>
        internal string GetTrenchLabel()
        {
            using (Transaction tr = Context.Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                KlPlan plan = CableLayout.Plan(Context.Owner.Parent.Context.Context.db, tr, Settings);
                TrenchRecord trench = plan.Trenches.First(ContainsFirstMember);
                string label = CableLayout.TrenchShown(plan, trench);
                tr.Commit();
                return label;
            }
        }

        internal bool ContainsFirstMember(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstId);
        }

        internal bool ContainsSecondMember(TrenchRecord trench)
        {
            return trench.Members.Contains(SecondId);
        }
    }

    private sealed class CorridorSegmentFinder
    {
        public TrenchRecord corr;
        public double StationMeters;
        public Commands.TrenchLabelFinder Parent;

        /// <summary>
        /// Both ends are inclusive, so a station on a shared boundary matches two adjacent
        /// segments. For example, segments 0–50 and 50–100 both match StationMeters 50.
        /// </summary>
        internal bool MatchesCorridorSegment(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.TrenchId == CableLayout.HandleOf(corr.Id) && segment.FromM <= StationMeters && StationMeters <= segment.ToM;
        }

        /// <summary>
        /// Excludes corr itself by Id, then needs both the third and fourth ids taken from the
        /// parent finder.
        /// </summary>
        internal bool IsOtherTrenchWithBoth(TrenchRecord trench)
        {
            return trench.Id != corr.Id && trench.Members.Contains(Parent.ThirdId) && trench.Members.Contains(Parent.FourthId);
        }
    }

    private sealed class CableSegmentFinder
    {
        public string TrenchId;

        internal bool IsCabledAt47(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            // Checks a fixed station of 47.5 with inclusive bounds. Segments with no cables are
            // rejected even when they cover that station.
            return segment.TrenchId == TrenchId && segment.CableCount > 0 && segment.FromM <= 47.5 && 47.5 <= segment.ToM;
        }
    }

    private sealed class SectionFilter
    {
        public Dictionary<Ixdavel.Core.Spec.BomRow, string> sectionOf;
        public string want;

        internal bool IsInSection(Ixdavel.Core.Spec.BomRow row)
        {
            // The dictionary indexer throws KeyNotFoundException for a row that was never given a
            // section.
            return sectionOf[row] == want;
        }

        internal string GetSection(Ixdavel.Core.Spec.BomRow row)
        {
            return sectionOf[row];
        }
    }

    private sealed class VertexDescriber
    {
        public Polyline Polyline;
        public Commands.DrawingContext2 Context;

        /// <summary>
        /// Reads the vertex twice. X uses one format string, and Y is first shifted down by
        /// Context.BaseElevation and then uses another. For example, vertex (12, 105) with
        /// BaseElevation 100 formats 12 and 5 around the separator.
        /// </summary>
        internal string FormatVertex(int index)
        {
            return Polyline.GetPoint2dAt(index).X.ToString(StringTable.qB())
                + StringTable.GetString149()
                + (Polyline.GetPoint2dAt(index).Y - Context.BaseElevation).ToString(StringTable.tl());
        }
    }

    private sealed class PolylineEditor
    {
        public double BaseY;
        public ObjectId FirstId;
        public ObjectId SecondId;
        public Commands.DrawingContext2 Context;

        /// <summary>
        /// Each pair is appended at the end with zero bulge and zero widths, and every y is shifted
        /// by BaseY. For example, BaseY 1000 with pts (0,0),(50,-2) gives vertices (0,1000) and
        /// (50,998). The entity is appended and registered before WriteLine, so the stored line
        /// record refers to a live id with a fixed mark, 4 cores and section 95.
        /// </summary>
        internal ObjectId DrawPolyline(string name, (double, double)[] pts)
        {
            Database db = Context.Owner.Parent.Context.Context.db;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                Polyline polyline = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
                foreach ((double x, double y) in pts)
                {
                    polyline.AddVertexAt(polyline.NumberOfVertices, new Point2d(x, BaseY + y), 0d, 0d, 0d);
                }
                ObjectId id = modelSpace.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);
                CableLayout.WriteLine(tr, new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95 });
                tr.Commit();
                return id;
            }
        }

        internal bool ContainsBothEnds(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstId) && trench.Members.Contains(SecondId);
        }

        /// <summary>
        /// Projects a point 50 units above the baseline at x onto the polyline along the Y
        /// direction, without extending the curve, and returns the found Y relative to BaseY. For
        /// example, a horizontal run at BaseY - 3 gives -3.
        /// </summary>
        internal double GetYOffset(ObjectId id, double x)
        {
            using (Transaction tr = Context.Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                Point3d closest = ((Polyline)tr.GetObject(id, OpenMode.ForRead)).GetClosestPointTo(new Point3d(x, BaseY + 50d, 0d), new Vector3d(0d, 1d, 0d), false);
                double offset = closest.Y - BaseY;
                tr.Commit();
                return offset;
            }
        }

        internal Point2d GetVertexOffset(ObjectId id, int index)
        {
            using (Transaction tr = Context.Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                Polyline polyline = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                // A negative index counts back from the end: with 5 vertices, -1 reads vertex 4.
                // Any index below -NumberOfVertices, or at or above the vertex count, throws.
                Point2d point = polyline.GetPoint2dAt(index < 0 ? polyline.NumberOfVertices + index : index);
                tr.Commit();
                return new Point2d(point.X, point.Y - BaseY);
            }
        }

        /// <summary>
        /// Scans only interior vertices, skipping the first and the last. It moves the first one
        /// lying within SameAxisM of x and of BaseY by (dx, dy), then stops. When none qualifies,
        /// the polyline stays unchanged, but the commit and the follow-up below still run.
        /// </summary>
        internal void MoveVertexNear(ObjectId id, double x, double dx, double dy)
        {
            using (Transaction tr = Context.Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                Polyline polyline = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                for (int i = 1; i < polyline.NumberOfVertices - 1; i++)
                {
                    Point2d point = polyline.GetPoint2dAt(i);
                    if (Math.Abs(point.X - x) < SameAxisM && Math.Abs(point.Y - BaseY) < SameAxisM)
                    {
                        polyline.SetPointAt(i, new Point2d(point.X + dx, point.Y + dy));
                        break;
                    }
                }
                tr.Commit();
            }
            // Runs after the commit, so the trench follow-up reads the moved geometry. The
            // edge-edit state is cleared before that follow-up starts.
            global::AcadTools.EditState.EdgeEditInfo = null;
            Context.Owner.Parent.Context.FollowTrenchEdits(id);
        }
    }

    private sealed class AxisProjector2
    {
        public Vector2d Axis;

        /// <summary>
        /// The dot product gives the point's coordinate along Axis, scaled by the length of Axis.
        /// For example, Axis (0.6, 0.8) and point (10, 5) give 6 + 4 = 10.
        /// </summary>
        internal double ProjectOntoAxis(Point2d point)
        {
            return Axis.DotProduct(point.GetAsVector());
        }

        internal double ProjectOntoAxisCopy(Point2d point)
        {
            return Axis.DotProduct(point.GetAsVector());
        }

        internal double ProjectOntoAxisSecond(Point2d point)
        {
            return Axis.DotProduct(point.GetAsVector());
        }

        internal double ProjectOntoAxisThird(Point2d point)
        {
            return Axis.DotProduct(point.GetAsVector());
        }
    }

    private sealed class LayingDescriber
    {
        public KlPlan plan;
        public string kind;

        /// <summary>
        /// Joins the line name, one separator, and the spans of the wanted kind, each formatted by
        /// the shared cached delegate. When no span matches, the result ends with the separator and
        /// nothing after it.
        /// </summary>
        internal string DescribeLine(ObjectId id)
        {
            return plan.Line(id).Name + StringTable.GetString53() + string.Join(StringTable.GetString149(),
                plan.Layout[id].Laying.Where(IsOfKind).Select(new Func<Ixdavel.Core.Kl.LayingSpan, string>(Commands.DelegateCache.Instance.FormatLayingSpan)));
        }

        internal bool IsOfKind(Ixdavel.Core.Kl.LayingSpan span)
        {
            // Ordinal string equality, so the kind must match exactly, including case.
            return span.Kind == kind;
        }
    }

    private sealed class IdCounter
    {
        public Transaction Transaction;

        internal int CountLayingSpans(ObjectId id)
        {
            // Reads the stored line record through the caller's transaction, which must still be
            // open.
            return CableLayout.ReadLine(Transaction, id).Laying.Count;
        }
    }

    private sealed class CandidateMatcher
    {
        public string prefix;
        public ObjectId[] ids;

        /// <summary>
        /// The prefix test is ordinal. After it, every id must appear in row.Show, so an empty ids
        /// array accepts any row that has the prefix.
        /// </summary>
        internal bool MatchesPrefixAndShown(Commands.RowEntry row)
        {
            if (row.Row.Key.StartsWith(prefix, StringComparison.Ordinal))
            {
                return ids.All(row.Show.Contains);
            }
            return false;
        }
    }

    private sealed class TrenchIdPair
    {
        public ObjectId FirstId;
        public ObjectId SecondId;

        internal bool ContainsBothMembers(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstId) && trench.Members.Contains(SecondId);
        }
    }

    private sealed class BlockNameReader2
    {
        public Transaction Transaction;

        internal string GetBlockName(ObjectId id)
        {
            // Opens the reference and then its block definition to read the name. A non-block id
            // throws on the cast here, unlike the as-check in LampBlockMatcher.
            return ((BlockTableRecord)Transaction.GetObject(((BlockReference)Transaction.GetObject(id, OpenMode.ForRead)).BlockTableRecord, OpenMode.ForRead)).Name;
        }
    }

    private sealed class PoleRotationMatcher
    {
        public double Threshold;
        public EnPoleRecord lastWas;

        internal bool IsFartherThanThreshold((EnPoleRecord, double) x)
        {
            // The second value must exceed Threshold by more than 0.1. For example, with Threshold
            // 5, 5.1 fails and 5.11 passes.
            return x.Item2 > Threshold + 0.1;
        }

        internal bool IsAlignedWithLast(EnPoleRecord pole)
        {
            // An absolute cosine above 0.99 accepts rotation differences within about 8 degrees of
            // 0 or of π, so opposite directions also count as aligned. Any pole passes when the
            // last rotation is exactly 0.
            return Math.Abs(Math.Cos(pole.Rotation - lastWas.Rotation)) > 0.99 || lastWas.Rotation == 0d;
        }

        internal bool HasSameMark(EnPoleRecord pole)
        {
            return pole.Mark == lastWas.Mark;
        }
    }

    private sealed class CategoryTextMatcher
    {
        public bool UseFirstCategory;
        public Commands.ProjectContext Context;

        /// <summary>
        /// Column 3 must contain one fixed text. Then column 1 must contain one of two texts,
        /// chosen by UseFirstCategory. Rows with fewer than four entries throw.
        /// </summary>
        internal bool MatchesCategory(string[] row)
        {
            if (row[3].Contains(StringTable.Dql()))
            {
                return row[1].Contains(UseFirstCategory ? StringTable.aXQ() : StringTable.aXp());
            }
            return false;
        }
    }

    private sealed class ConnectorLineBuilder
    {
        public double Y3;
        public ObjectId FirstId;
        public ObjectId SecondId;
        public Commands.CategoryTextMatcher Parent;

        /// <summary>
        /// Draws a straight two-vertex polyline from (0, Y3) to (100, Y3). It uses the same layer
        /// call and the same fixed line-record values as DrawPolyline, and reaches the database
        /// through Parent.Context.
        /// </summary>
        internal ObjectId CreateConnectorLine(string name)
        {
            Database db = Parent.Context.Context.db;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                Polyline polyline = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
                polyline.AddVertexAt(0, new Point2d(0d, Y3), 0d, 0d, 0d);
                polyline.AddVertexAt(1, new Point2d(100d, Y3), 0d, 0d, 0d);
                ObjectId id = modelSpace.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);
                CableLayout.WriteLine(tr, new KlLineRecord { Id = id, Name = name, Mark = StringTable.aeQ(), Cores = 4, Section = 95 });
                tr.Commit();
                return id;
            }
        }

        internal bool IsConnectorEnd(ObjectId id)
        {
            return id == FirstId || id == SecondId;
        }
    }

    private sealed class MassPickResolver
    {
        public ObjectId FirstLineId;
        public ObjectId SecondLineId;
        public ObjectId PoleId;
        public List<CableLayout.MassPickRow> mrows;
        public Commands.ProjectContext Context;

        /// <summary>
        /// Reads both line records in a short transaction and commits it. It then calls
        /// DescribeLayout outside that transaction, with the first line as the subject and fixed
        /// numeric arguments, one of them converted by Settings.ToUnits. The out flag is discarded.
        /// </summary>
        internal string RunCableCalc()
        {
            List<KlLineRecord> lines;
            using (Transaction tr = Context.Context.db.TransactionManager.StartTransaction())
            {
                lines = new List<KlLineRecord> { CableLayout.ReadLine(tr, FirstLineId), CableLayout.ReadLine(tr, SecondLineId) };
                tr.Commit();
            }
            return Commands.DescribeLayout(Context.Context.db, Context.Settings, lines, lines[0], 0d, Context.Settings.ToUnits(100d), 100d, true, null, out bool _, 5d, null, default(int?), false, false);
        }

        internal int CountMatchingTrenches()
        {
            using (Transaction tr = Context.Context.db.TransactionManager.StartTransaction())
            {
                // Counts every trench that has both line ids as members, not only the first one.
                int count = CableLayout.AllTrenches(Context.Context.db, tr, Context.Settings).Count(ContainsBothLines);
                tr.Commit();
                return count;
            }
        }

        internal bool ContainsBothLines(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstLineId) && trench.Members.Contains(SecondLineId);
        }

        internal bool ContainsBothLinesAlt(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstLineId) && trench.Members.Contains(SecondLineId);
        }

        internal bool HasPoleNode(Ixdavel.Core.Calc.CalcInput input)
        {
            // Skips post-emergency inputs. The name prefix test uses the culture-sensitive
            // StartsWith overload.
            if (!input.PostEmergency && input.LineName.StartsWith(StringTable.LoadString16976()))
            {
                return input.Nodes.Any(MatchesPoleTag);
            }
            return false;
        }

        internal bool MatchesPoleTag(Ixdavel.Core.Calc.CalcNode node)
        {
            // A node tag must equal a fixed prefix followed by the pole's handle.
            return node.Tag == StringTable.CLU() + CableLayout.HandleOf(PoleId);
        }

        /// <summary>
        /// Builds a new matcher for each id. First throws when mrows holds no row for that line.
        /// </summary>
        internal CableLayout.MassPickRow FindMassRow(ObjectId id)
        {
            LineIdMatcher5 matcher = new LineIdMatcher5();
            matcher.id = id;
            return mrows.First(matcher.MatchesLineId);
        }
    }

    private sealed class LineIdMatcher5
    {
        public ObjectId id;

        internal bool MatchesLineId(CableLayout.MassPickRow row)
        {
            return row.LineId == id;
        }
    }

    private sealed class ObjectReader2
    {
        public Transaction Transaction;
        public Func<ObjectId, DBObject> Reader;

        internal DBObject ReadObject(ObjectId id)
        {
            return Transaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class KeyResolver
    {
        public Type keys;

        /// <summary>
        /// Reads a static field of the type in keys by reflection. When no field has that name,
        /// GetField returns null and the GetValue call throws.
        /// </summary>
        internal string GetConstantValue(string fieldName)
        {
            return (string)keys.GetField(fieldName).GetValue(null);
        }

        /// <summary>
        /// The dictionary key itself is resolved through reflection. A missing entry and a
        /// non-string value both yield the same fallback string.
        /// </summary>
        internal string ReadKeyValue(Dictionary<string, object> r)
        {
            if (!r.TryGetValue(GetConstantValue(StringTable.Text969()), out object value))
            {
                return StringTable.GetString30();
            }
            return value as string ?? StringTable.GetString30();
        }

        internal bool IsFirstKind(Dictionary<string, object> r)
        {
            return ReadKeyValue(r) == StringTable.cdn();
        }

        internal bool IsSecondKind(Dictionary<string, object> r)
        {
            return ReadKeyValue(r) == StringTable.cdo();
        }

        /// <summary>
        /// Reads the value once and compares it with both accepted kinds.
        /// </summary>
        internal bool IsEitherKind(Dictionary<string, object> r)
        {
            string value = ReadKeyValue(r);
            return value == StringTable.cdn() || value == StringTable.cdo();
        }
    }

    private sealed class OccupancyMatcher
    {
        public ObjectId FirstLineId;
        public ObjectId SecondLineId;
        public ObjectId FirstTrenchId;
        public ObjectId SecondTrenchId;

        /// <summary>
        /// Only segments marked Own count, and then only when any cable on them belongs to either
        /// line.
        /// </summary>
        internal bool HasOwnedOccupancy(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            if (segment.Own)
            {
                return segment.Cables.Any(MatchesEitherLine);
            }
            return false;
        }

        internal bool MatchesEitherLine(Ixdavel.Core.Kl.CableOccupancy cable)
        {
            return cable.LineId == CableLayout.HandleOf(FirstLineId) || cable.LineId == CableLayout.HandleOf(SecondLineId);
        }

        internal bool ContainsBothTrenchEnds(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstTrenchId) && trench.Members.Contains(SecondTrenchId);
        }
    }

    private sealed class TrenchSectionMatcher
    {
        public ObjectId TrenchId;
        public ObjectId SecondTrenchId;
        public ObjectId ThirdTrenchId;

        internal bool MatchesTrench(Ixdavel.Core.Kl.TkSection section)
        {
            return section.TrenchId == CableLayout.HandleOf(TrenchId);
        }

        /// <summary>
        /// The second trench is compared as a prefixed handle, but the third as a bare handle, so
        /// the two ids are stored in different forms.
        /// </summary>
        internal bool MatchesEitherTrench(Ixdavel.Core.Kl.TkSection section)
        {
            return section.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(SecondTrenchId) || section.TrenchId == CableLayout.HandleOf(ThirdTrenchId);
        }
    }

    private sealed class LampBlockMatcher
    {
        public string lampName;
        public Commands.BlockNameReader2 Parent;

        internal bool IsLampBlock(ObjectId id)
        {
            // The as-cast makes non-block entities return false instead of throwing.
            BlockReference block = Parent.Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
            return block != null && ((BlockTableRecord)Parent.Transaction.GetObject(block.BlockTableRecord, OpenMode.ForRead)).Name == lampName;
        }
    }

    private sealed class LineEntityFilter
    {
        public Transaction Transaction;

        internal bool IsLineEntity(ObjectId id)
        {
            // The cheap checks on the erased flag and DXF class name run first, so erased or
            // foreign objects are never opened for the kind lookup.
            return !id.IsErased && id.ObjectClass.DxfName == StringTable.Bsb() && NzStore.Kind(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == StringTable.CRQ();
        }

        /// <summary>
        /// A direct cast, so it throws for anything but a Line; run IsLineEntity first.
        /// </summary>
        internal Line GetLine(ObjectId id)
        {
            return (Line)Transaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class SectionMatcher2
    {
        public ObjectId LineId;

        internal bool SectionHasOccupancy(Ixdavel.Core.Kl.TkSection section)
        {
            // A section whose id equals the prefixed handle of LineId matches at once. Any other
            // section matches only when one of its segments carries a cable of that line.
            if (!(section.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(LineId)))
            {
                return section.Segments.Any(SegmentHasOccupancy);
            }
            return true;
        }

        internal bool SegmentHasOccupancy(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.Cables.Any(OccupancyMatchesLine);
        }

        internal bool OccupancyMatchesLine(Ixdavel.Core.Kl.CableOccupancy cable)
        {
            return cable.LineId == CableLayout.HandleOf(LineId);
        }
    }

    private sealed class TableReader
    {
        public Transaction Transaction;

        internal Table GetTable(ObjectId id)
        {
            return (Table)Transaction.GetObject(id, OpenMode.ForRead);
        }

        internal bool IsTableOfKind(Table table)
        {
            // The null-conditional handles a missing data store. A null store or a missing key
            // leaves kind null, which never equals the wanted kind.
            Dictionary<string, string> data = NzStore.Read(Transaction, table);
            string kind = data?.GetValueOrDefault(StringTable.GetString191());
            return kind == StringTable.ayk();
        }
    }

    private sealed class RowColumnMatcher
    {
        public Table Table;

        internal bool HasRowWithText(int row)
        {
            CellTextMatcher matcher = new CellTextMatcher();
            matcher.Parent = this;
            matcher.Row8 = row;
            // Checks every column of the given row. The per-row matcher keeps the row index fixed
            // while Any walks the columns.
            return Enumerable.Range(0, Table.Columns.Count).Any(matcher.CellContainsText);
        }
    }

    private sealed class CellTextMatcher
    {
        public int Row8;
        public Commands.RowColumnMatcher Parent;

        internal bool CellContainsText(int column)
        {
            // A null cell text is replaced by the fallback string before the Contains test, so
            // empty cells never throw.
            return (Parent.Table.Cells[Row8, column].TextString ?? StringTable.GetString30()).Contains(StringTable.ayL());
        }
    }

    private sealed class CandidateIdMatcher
    {
        public ObjectId CandidateId;

        internal bool MatchesCandidate(LabelPickJig.Candidate candidate)
        {
            return candidate.Id == CandidateId;
        }
    }

    private sealed class AttributeReader2
    {
        public Transaction Transaction;

        internal AttributeReference GetAttribute(ObjectId id)
        {
            // A direct cast, so the id must refer to an attribute reference.
            return (AttributeReference)Transaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class LineRecordIdMatcher
    {
        public ObjectId LineId;

        internal bool MatchesRecordId(KlLineRecord line)
        {
            return line.Id == LineId;
        }
    }

    private sealed partial class LineManualFilter
    {
        public Transaction ActiveTransaction;
    }
}
