/*
 * Most of these nested helpers of Commands hold one or two values (a transaction, a record, a
 * string) and expose small predicate, loader or formatter methods that are passed as delegates to
 * LINQ calls such as Select, Where and Any. CommandContext2 builds label text for a polyline and
 * formats lengths and warnings. RouteLogWriter appends calculation results to the owner's log.
 * CableBuilder creates polylines, cable line records and distribution board records in model
 * space, then matches trench segments, calc results and table rows against the records it holds.
 * Any helper that reads the drawing needs its transaction field set to an open transaction before
 * its first call, and objects are opened ForRead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class CommandContext2
    {
        /// <summary>
        /// Joins the start width of each polyline segment (indices 0 through NumberOfVertices - 2,
        /// so a 3-vertex polyline gives two widths) and the span labels from Drawing.Spans, then
        /// returns the spans followed by the vertex count and the widths. A polyline with no
        /// vertices makes the count -1, which Enumerable.Range rejects with an exception.
        /// </summary>
        internal string BuildLabelText(Transaction transaction, ObjectId polylineId)
        {
            PolylineWidthFormatter2 widths = new();
            // The formatter must hold the polyline before the Select runs, because StartWidthText
            // reads Line35 for every index and string.Join enumerates at once.
            widths.Line35 = (Polyline)transaction.GetObject(polylineId, OpenMode.ForRead);
            string widthText = string.Join(StringTable.Text775(), Enumerable.Select(Enumerable.Range(0, widths.Line35.NumberOfVertices - 1), widths.StartWidthText));
            // Spans are looked up by polyline id in the owner's database with the current
            // settings, and each span becomes text through a cached delegate.
            string spanText = string.Join(StringTable.GetString53(), Drawing.Spans(Owner.Database, transaction, polylineId, Settings).Select(DelegateCache.Instance.SpanLabel));
            return spanText + $"{StringTable.CachedString17868()}{widths.Line35.NumberOfVertices}{StringTable.CachedString17869()}{widthText}";
        }

        /// <summary>
        /// Every occurrence of one table string is replaced before the warning is stored in
        /// tpWarnings; a null warning throws on Replace.
        /// </summary>
        internal void AddWarning(string warning) => tpWarnings.Add(warning.Replace(StringTable.GetString63(), StringTable.aAL()));

        /// <summary>
        /// The comparison is strict, so a length exactly equal to 0.01 converted by
        /// Settings.ToUnits does not count as above the minimum.
        /// </summary>
        internal bool IsAboveMinimum(double length) => length > Settings.ToUnits(0.01);

        /// <summary>
        /// Dividing by ToUnits(1.0) turns a drawing length back into setting units before App.Num
        /// formats it and a suffix is appended; for example, if ToUnits(1.0) returned 1000, a
        /// length of 2500 would be formatted from 2.5.
        /// </summary>
        internal string FormatLength(double length) => App.Num(length / Settings.ToUnits(1.0), StringTable.tl()) + StringTable.SU();
    }

    /// <summary>
    /// Matches by pole number only, so every record sharing the end pole's number matches; endPole
    /// must be set before the predicate is used.
    /// </summary>
    private sealed class EndPoleMatcher
    {
        public PoleRecord endPole;

        internal bool MatchesEndPole(PoleRecord pole) => pole.Number == endPole.Number;
    }

    private sealed class PoleNumberLookup
    {
        public string number;

        internal bool MatchesNumber(PoleRecord pole) => pole.Number == number;
    }

    private sealed class PolylineWidthFormatter2
    {
        public Polyline Line35;

        /// <summary>
        /// Invariant culture keeps the decimal separator the same on every machine locale.
        /// </summary>
        internal string StartWidthText(int index) => Line35.GetStartWidthAt(index).ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    }

    private sealed class AttributeReader
    {
        public Transaction OpenTransaction;

        /// <summary>
        /// The cast throws InvalidCastException when the id refers to something other than an
        /// attribute reference.
        /// </summary>
        internal AttributeReference GetAttribute(ObjectId id) => (AttributeReference)OpenTransaction.GetObject(id, OpenMode.ForRead);
    }

    private sealed class LockedPoleMatcher
    {
        public string lockedNumber;

        internal bool MatchesLockedNumber(PoleRecord pole) => pole.Number == lockedNumber;
    }

    private sealed class AttributeFetcher
    {
        public Transaction OpenTransaction;

        /// <summary>
        /// Same behaviour as AttributeReader.GetAttribute, including the cast failure on other
        /// object types.
        /// </summary>
        internal AttributeReference GetAttribute(ObjectId id) => (AttributeReference)OpenTransaction.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>
    /// Parent supplies the database, settings and log; OpenTransaction must be open for the whole
    /// of WriteCalcLog.
    /// </summary>
    private sealed class RouteLogWriter
    {
        public Transaction OpenTransaction;
        public CommandContext2 Parent;

        /// <summary>
        /// For each result of NetCalc.CalculateAll, writes one summary line, then one line per
        /// segment, then one per check, so each result's segments and checks follow its own header
        /// in the log.
        /// </summary>
        internal void WriteCalcLog(string caption)
        {
            foreach (CalcResult result in NetCalc.CalculateAll(Parent.Owner.Database, OpenTransaction, Parent.Settings))
            {
                StringBuilder log = Parent.Owner.log;
                // The two constructor numbers are size hints for literal length and hole count (10
                // formatted values here); they do not limit the output.
                StringBuilder.AppendInterpolatedStringHandler line = new(61, 10, log);
                line.AppendLiteral(StringTable.CachedString17870());
                line.AppendFormatted(caption);
                line.AppendLiteral(StringTable.NM());
                line.AppendFormatted(result.LineName);
                line.AppendLiteral(StringTable.CachedString17871());
                line.AppendFormatted(result.Total.Kw, StringTable.tl());
                line.AppendLiteral(StringTable.CachedString17872());
                line.AppendFormatted(result.Total.EveningKw, StringTable.tl());
                line.AppendLiteral(StringTable.CachedString17873());
                line.AppendFormatted(result.Total.DayKw, StringTable.tl());
                line.AppendLiteral(StringTable.CachedString17874());
                line.AppendFormatted(result.Total.CosPhi, StringTable.PH());
                line.AppendLiteral(StringTable.CachedString17875());
                line.AppendFormatted(result.Total.Kva, StringTable.tl());
                line.AppendLiteral(StringTable.CachedString17876());
                line.AppendFormatted(result.Total.Houses);
                line.AppendLiteral(StringTable.CachedString17877());
                line.AppendFormatted(result.Problems.Count);
                line.AppendLiteral(StringTable.mV());
                // Problems are joined with a separator; an empty list gives an empty string after
                // a count of 0.
                line.AppendFormatted(string.Join(StringTable.Nm(), result.Problems));
                // AppendLine with the handler writes the composed text and a newline straight into
                // the builder the handler was created with.
                log.AppendLine(ref line);
                foreach (SegmentResult segment in result.Segments)
                {
                    log = Parent.Owner.log;
                    // Segment lines use 11 formatted values; the handler is rebuilt for each
                    // segment because a handler is consumed by AppendLine.
                    line = new StringBuilder.AppendInterpolatedStringHandler(44, 11, log);
                    line.AppendLiteral(StringTable.CachedString17878());
                    line.AppendFormatted(segment.FromName);
                    line.AppendLiteral(StringTable.aCi());
                    line.AppendFormatted(segment.ToName);
                    line.AppendLiteral(StringTable.CachedString17879());
                    line.AppendFormatted(segment.LengthM, StringTable.qB());
                    line.AppendLiteral(StringTable.CachedString17880());
                    line.AppendFormatted(segment.Section);
                    line.AppendLiteral(StringTable.afc());
                    line.AppendFormatted(segment.Load.Kw, StringTable.tl());
                    line.AppendLiteral(StringTable.afD());
                    line.AppendFormatted(segment.CurrentA, StringTable.qB());
                    line.AppendLiteral(StringTable.Text775());
                    line.AppendFormatted(segment.AllowableA);
                    line.AppendLiteral(StringTable.ada());
                    line.AppendFormatted(segment.DeltaUPercent, StringTable.PH());
                    line.AppendLiteral(StringTable.afd());
                    line.AppendFormatted(segment.DeltaUFromSourcePercent, StringTable.PH());
                    line.AppendLiteral(StringTable.afE());
                    line.AppendFormatted(segment.Ik1A, StringTable.GetString342());
                    line.AppendLiteral(StringTable.CachedString17881());
                    line.AppendFormatted(segment.Ik1HotA, StringTable.GetString342());
                    log.AppendLine(ref line);
                }

                foreach (CheckLine check in result.Checks)
                {
                    log = Parent.Owner.log;
                    // Check lines write name, value, limit and status, each separated by the same
                    // table string.
                    line = new StringBuilder.AppendInterpolatedStringHandler(23, 4, log);
                    line.AppendLiteral(StringTable.CachedString17882());
                    line.AppendFormatted(check.Name);
                    line.AppendLiteral(StringTable.Nm());
                    line.AppendFormatted(check.Value);
                    line.AppendLiteral(StringTable.Nm());
                    line.AppendFormatted(check.Limit);
                    line.AppendLiteral(StringTable.Nm());
                    line.AppendFormatted(check.StatusText);
                    log.AppendLine(ref line);
                }
            }
        }

        /// <summary>
        /// Both span formatters use the same separator and route lookup and differ only in the
        /// delegate that maps each span.
        /// </summary>
        internal string FormatSpanIds(RouteInfo route) => string.Join(StringTable.GetString149(), Drawing.Spans(Parent.Owner.Database, OpenTransaction, route.Id, Parent.Settings).Select(DelegateCache.Instance.SpanSectionOf));

        internal string FormatSpanCodes(RouteInfo route) => string.Join(StringTable.GetString149(), Drawing.Spans(Parent.Owner.Database, OpenTransaction, route.Id, Parent.Settings).Select(DelegateCache.Instance.SectionOfSpan));
    }

    private sealed class TpResultMatcher
    {
        public TpRecord Tp5;

        /// <summary>
        /// The result's SourceId is compared with the string form of the TP's handle, so both sides
        /// must use that same handle text.
        /// </summary>
        internal bool MatchesTpSource(CalcResult result) => result.SourceId == Tp5.Id.Handle.ToString();
    }

    private sealed class EntityKindFilter
    {
        public Transaction OpenTransaction;

        /// <summary>
        /// IsErased is tested first, and the &amp;&amp; short-circuits, so erased ids are never
        /// opened.
        /// </summary>
        internal bool IsKindOne(ObjectId id) => !id.IsErased && NzStore.Kind(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == StringTable.aoZ();

        internal bool IsKindTwo(ObjectId id) => !id.IsErased && NzStore.Kind(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == StringTable.aPJ();

        internal bool IsKindThree(ObjectId id) => !id.IsErased && NzStore.Kind(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == StringTable.lI();

        internal DBObject GetEntity(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);

        /// <summary>
        /// Same kind test as IsKindThree, applied to an MText that is already open.
        /// </summary>
        internal bool IsMTextKindThree(MText text) => NzStore.Kind(OpenTransaction, text) == StringTable.lI();
    }

    private sealed class AttributeTextFormatter
    {
        public Transaction OpenTransaction;

        internal AttributeReference GetAttribute(ObjectId id) => (AttributeReference)OpenTransaction.GetObject(id, OpenMode.ForRead);

        /// <summary>
        /// Returns tag, text, height and text style name joined by table strings; the height uses
        /// the format without a provider, so its separator follows the current culture, unlike
        /// StartWidthText.
        /// </summary>
        internal string FormatAttribute(AttributeReference attribute)
        {
            return $"{attribute.Tag}{StringTable.LookupString16340()}{attribute.TextString}{StringTable.LookupString16341()}{attribute.Height.ToString(StringTable.eY())}"
                + $"{StringTable.CachedString17883()}{((TextStyleTableRecord)OpenTransaction.GetObject(attribute.TextStyleId, OpenMode.ForRead)).Name}";
        }

        /// <summary>
        /// The three loaders below are identical and return the object opened ForRead without
        /// casting.
        /// </summary>
        internal DBObject LoadObject(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);

        internal DBObject LoadObjectChecked(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);

        internal DBObject LoadObjectRaw(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);
    }

    private sealed class BomNameFilter
    {
        public string name;

        /// <summary>
        /// Skips rows at level 1; the StartsWith overload without a comparison argument is
        /// culture-sensitive.
        /// </summary>
        internal bool MatchesBomName(BomRow row) => row.Level != 1 && row.Name.StartsWith(name);
    }

    private sealed class PolylineKindFilter
    {
        public Transaction OpenTransaction;

        internal Polyline GetPolyline(ObjectId id) => (Polyline)OpenTransaction.GetObject(id, OpenMode.ForRead);

        internal bool IsPolylineKindA(Polyline polyline) => NzStore.Kind(OpenTransaction, polyline) == StringTable.bjb();

        internal Polyline LoadPolyline(ObjectId id) => (Polyline)OpenTransaction.GetObject(id, OpenMode.ForRead);

        internal bool IsPolylineKindB(Polyline polyline) => NzStore.Kind(OpenTransaction, polyline) == StringTable.CoS();

        /// <summary>
        /// The DXF class name is checked before opening, so objects of other classes are never
        /// opened or read through NzStore.
        /// </summary>
        internal bool IsPolylineByClass(ObjectId id) => id.ObjectClass.DxfName == StringTable.aaj() && NzStore.Kind(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == StringTable.CoS();
    }

    private sealed class AirVruPoleMatcher
    {
        public VruRecord AirVru;

        /// <summary>
        /// Matches the pole whose id equals the distribution board record's PoleId.
        /// </summary>
        internal bool MatchesAirPole(PoleRecord pole) => pole.Id == AirVru.PoleId;
    }

    private sealed class BomPartFilter
    {
        public string part;

        internal bool MatchesBomPart(BomRow row) => row.Name.StartsWith(part);
    }

    private sealed class AirKeyTupleMatcher
    {
        public string airKey;

        /// <summary>
        /// Only the tuple's first item is compared; the int is ignored.
        /// </summary>
        internal bool MatchesAirKey((string, int) item) => item.Item1 == airKey;
    }

    private sealed class VruWarningFilter
    {
        public Transaction OpenTransaction;
        public CommandContext2 Parent;

        /// <summary>
        /// True whenever DistributionBoard.Warning returns any non-null value for the record.
        /// </summary>
        internal bool HasVruWarning(VruRecord vru) => DistributionBoard.Warning(Parent.Owner.Database, OpenTransaction, vru, Parent.Settings) != null;
    }

    private sealed class ConsumerPhaseFilter
    {
        public ServiceChange Change;

        /// <summary>
        /// True for consumers whose phase count differs from the service change's phase count.
        /// </summary>
        internal bool HasDifferentPhases(Ixdavel.Core.Loads.Consumer consumer) => consumer.Phases != Change.Phases;
    }

    private sealed class DictionaryEntityFilter
    {
        public Transaction OpenTransaction;
        public CommandContext2 Parent;

        internal DBObject FetchObject(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);

        internal DBObject FetchObjectAgain(ObjectId id) => OpenTransaction.GetObject(id, OpenMode.ForRead);

        /// <summary>
        /// Returns true only when the id is not erased, its DXF class matches, NzStore.Read returns
        /// data, and two stored keys hold the expected values; any failed test returns false.
        /// </summary>
        internal bool IsCalcEntity(ObjectId id)
        {
            if (!id.IsErased && id.ObjectClass.DxfName == StringTable.fn())
            {
                Dictionary<string, string> data = NzStore.Read(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead));
                if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.aPP())
                {
                    return data.GetValueOrDefault(StringTable.Text786()) == StringTable.Bzr();
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Holds model space, the line and trench records built so far and table state; FilterContext
    /// supplies the transaction, database and settings for every method.
    /// </summary>
    private sealed class CableBuilder
    {
        public BlockTableRecord ModelSpace;
        public KlLineRecord Line1;
        public KlLineRecord Line2;
        public TrenchRecord tJoint;
        public KlLineRecord Line3;
        public TrenchRecord tOnly;
        public TrenchRecord tNone;
        public KlLineRecord Line5;
        public string defPipe;
        public DocTable works;
        public string[] LineNames;
        public int jNote;
        public DictionaryEntityFilter FilterContext;

        /// <summary>
        /// Adds the points in order with zero bulge and widths, sets the layer from
        /// Drawing.EnsureLayer and a constant width converted by ToUnits, then appends the entity
        /// to model space. AddNewlyCreatedDBObject ties the new polyline to the transaction so it
        /// is committed or aborted with it.
        /// </summary>
        internal ObjectId AddPolylineEntity(string layer, short color, double width, Point2d[] points)
        {
            Polyline polyline = new();
            for (int index = 0; index < points.Length; index++)
            {
                polyline.AddVertexAt(index, points[index], 0.0, 0.0, 0.0);
            }

            polyline.LayerId = Drawing.EnsureLayer(FilterContext.Parent.Owner.Database, FilterContext.OpenTransaction, layer, color);
            polyline.ConstantWidth = FilterContext.Parent.Settings.ToUnits(width);
            ObjectId id = ModelSpace.AppendEntity(polyline);
            FilterContext.OpenTransaction.AddNewlyCreatedDBObject(polyline, true);
            return id;
        }

        internal KlLineRecord AddKlLine(string mark, int cores, int section, Point2d[] points)
        {
            // Every cable line is drawn with color 6 and width 0.15 before unit conversion.
            ObjectId lineId = AddPolylineEntity(StringTable.qJ(), 6, 0.15, points);
            // The name comes from CableLayout.NextLineName at creation time.
            KlLineRecord klLineRecord = new()
            {
                Id = lineId,
                Name = CableLayout.NextLineName(FilterContext.Parent.Owner.Database, FilterContext.OpenTransaction),
                Mark = mark,
                Cores = cores,
                Section = section
            };
            // The new polyline is reopened by id and BindLineEnds receives the record before
            // CableLayout.WriteLine stores it.
            Commands.BindLineEnds(FilterContext.Parent.Owner.Database, FilterContext.OpenTransaction, (Polyline)FilterContext.OpenTransaction.GetObject(lineId, OpenMode.ForRead), klLineRecord, FilterContext.Parent.Settings);
            CableLayout.WriteLine(FilterContext.OpenTransaction, klLineRecord);
            return klLineRecord;
        }

        /// <summary>
        /// Builds a three-phase cable record with section 95 and one lighting consumer carrying the
        /// same name and the given power (cos phi 0.85, factor 1.0), then inserts it through
        /// DistributionBoard.Insert.
        /// </summary>
        internal VruRecord AddVruPole(Point3d position, string name, double powerKw)
        {
            VruRecord vruRecord = new()
            {
                Position = position,
                Name = name,
                Cable = true,
                Phases = 3,
                Section = 95,
                Material = StringTable.aep(),
                CableMark = StringTable.aeQ(),
                InGround = true,
                CableEntry = StringTable.aeq(),
            };
            vruRecord.Consumers.Add(new Ixdavel.Core.Loads.Consumer
            {
                Kind = Ixdavel.Core.Loads.ConsumerKind.Lighting,
                Name = name,
                Phases = 3,
                PowerKw = powerKw,
                CosPhi = 0.85,
                Source = StringTable.adV(),
                ParticipationK = 1.0
            });
            DistributionBoard.Insert(FilterContext.Parent.Owner.Database, FilterContext.OpenTransaction, ModelSpace, vruRecord, FilterContext.Parent.Settings);
            return vruRecord;
        }

        /// <summary>
        /// Trench ids tied to a line are a table prefix plus the line's handle, while tJoint, tOnly
        /// and tNone are compared by bare handle.
        /// </summary>
        internal bool IsInLine1Trench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(Line1.Id);

        /// <summary>
        /// The five predicates below are identical: a line name starting with Line1's name plus a
        /// separator.
        /// </summary>
        internal bool ResultStartsWithLine1(CalcResult result) => result.LineName.StartsWith(Line1.Name + StringTable.CachedString17884());
        internal bool ResultStartsWithLine1Alt(CalcResult result) => result.LineName.StartsWith(Line1.Name + StringTable.CachedString17884());
        internal bool ResultStartsWithLine1Second(CalcResult result) => result.LineName.StartsWith(Line1.Name + StringTable.CachedString17884());
        internal bool ResultStartsWithLine1Third(CalcResult result) => result.LineName.StartsWith(Line1.Name + StringTable.CachedString17884());
        internal bool ResultStartsWithLine1Fourth(CalcResult result) => result.LineName.StartsWith(Line1.Name + StringTable.CachedString17884());
        /// <summary>
        /// Uses a different separator string from the Line1 result predicates.
        /// </summary>
        internal bool InputStartsWithLine2(CalcInput input) => input.LineName.StartsWith(Line2.Name + StringTable.GetString53());

        /// <summary>
        /// Requires both the joint trench id and exactly two cables in the segment.
        /// </summary>
        internal bool IsInJointTrenchWithTwoCables(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == CableLayout.HandleOf(tJoint.Id) && segment.CableCount == 2;
        internal bool IsInJointTrench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == CableLayout.HandleOf(tJoint.Id);

        internal bool IsInLine1TrenchSegment(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(Line1.Id);
        internal bool IsInLine2Trench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(Line2.Id);
        internal bool IsInLine1TrenchAlt(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(Line1.Id);

        /// <summary>
        /// Rereads Line3's record from the drawing on every call, so the current stored name is
        /// used.
        /// </summary>
        internal bool TextContainsLine3Name(MText text) => text.Text.Contains(StringTable.LookupString16554() + CableLayout.ReadLine(FilterContext.OpenTransaction, Line3.Id).Name);

        internal bool IsInOnlyTrench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == CableLayout.HandleOf(tOnly.Id);

        internal bool IsInNoneTrench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == CableLayout.HandleOf(tNone.Id);
        internal bool IsInJointTrenchAlt(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == CableLayout.HandleOf(tJoint.Id);

        internal bool IsInLine5Trench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == StringTable.Cfi() + CableLayout.HandleOf(Line5.Id);

        /// <summary>
        /// Reads column 1, so each row needs at least two entries.
        /// </summary>
        internal bool Row1StartsWithPipe(string[] row) => row[1].StartsWith(StringTable.CXr() + defPipe);

        /// <summary>
        /// Matches rows whose first column is empty and whose position in works.Rows is not listed
        /// in works.Sections.
        /// </summary>
        internal bool IsUnlistedEmptyRow(string[] row) => row[0].Length == 0 && !works.Sections.Contains(works.Rows.IndexOf(row));

        internal bool Row1StartsWithPipeAlt(string[] row) => row[1].StartsWith(StringTable.CXM() + defPipe);

        internal bool HasLine0Name(KlLineRecord line) => line.Name == LineNames[0];

        /// <summary>
        /// True if the note column contains any of three table strings.
        /// </summary>
        internal bool RowNoteHasKeyword(string[] row) => row[jNote].Contains(StringTable.DAs()) || row[jNote].Contains(StringTable.BtI()) || row[jNote].Contains(StringTable.CachedString17885());

        internal string RowNote(string[] row) => row[jNote];

        /// <summary>
        /// Matches on the joint trench name in column 0 and a fixed value in column 5.
        /// </summary>
        internal bool IsJointRow(string[] row) => row[0] == tJoint.Name && row[5] == StringTable.agh();

        /// <summary>
        /// Both the name prefix and the designation prefix (defPipe plus a table string) must
        /// match.
        /// </summary>
        internal bool IsPipeBomRow(BomRow row) => row.Name.StartsWith(StringTable.CachedString17886()) && row.Designation.StartsWith(defPipe + StringTable.GetString63());
    }

    private sealed class TrenchRouteMatcher
    {
        public Polyline Trace;
        public KlLineRecord Line4;
        public KlLineRecord PrimaryLine;

        internal Point2d GetPoint2dAtIndex(int index) => Trace.GetPoint2dAt(index);

        internal bool HasLine4Id(KlLineRecord line) => line.Id == Line4.Id;

        /// <summary>
        /// Needs exact equality on column 1 but only containment on column 3.
        /// </summary>
        internal bool IsLine4Row(string[] row) => row[1] == Line4.Name && row[3].Contains(StringTable.bjn());

        /// <summary>
        /// Column 1 only has to contain the primary line's name, and column 3 must contain both
        /// table strings.
        /// </summary>
        internal bool IsPrimaryRowWithFlags(string[] row) => row[1].Contains(PrimaryLine.Name) && row[3].Contains(StringTable.CuB()) && row[3].Contains(StringTable.aHg());
    }

    private sealed class BomRootMatcher
    {
        public string name;

        /// <summary>
        /// Only level-0 rows with an exactly equal name match.
        /// </summary>
        internal bool IsRootNamed(BomRow row) => row.Level == 0 && row.Name == name;
    }

    private sealed class DimensionMatcher
    {
        public string cableText;
        public Ixdavel.Core.Kl.TrenchSection secR;
        public KlSection.Pair pairR;
        public Polyline Trace;
        public KlLineRecord EndLine;

        internal bool HasCableText(RotatedDimension dimension) => dimension.DimensionText == cableText;

        /// <summary>
        /// The clearance in millimetres is rounded with Math.Round's default to-even rule and
        /// printed in invariant culture, so 12.5 gives "12" and 13.5 gives "14".
        /// </summary>
        internal bool HasClearanceText(RotatedDimension dimension) => dimension.DimensionText == Math.Round(KlSection.PairClearMm(secR, pairR)).ToString(CultureInfo.InvariantCulture);

        internal Point2d GetPoint2dAtIndex(int index) => Trace.GetPoint2dAt(index);

        /// <summary>
        /// Containment tests on both columns, so longer line names that include EndLine's name also
        /// match.
        /// </summary>
        internal bool IsEndLineRow(string[] row) => row[1].Contains(EndLine.Name) && row[3].Contains(StringTable.CachedString17887());

        internal bool HasEndLineId(KlLineRecord line) => line.Id == EndLine.Id;
        internal bool HasEndLineIdAlt(KlLineRecord line) => line.Id == EndLine.Id;
    }

    private sealed class BlockNameMatcher
    {
        public BlockReference secBr;
        public CableBuilder CableBuilder;

        /// <summary>
        /// Opens secBr's block definition on each call and compares ordinally against its name plus
        /// a separator.
        /// </summary>
        internal bool StartsWithBlockName(string name) => name.StartsWith(((BlockTableRecord)CableBuilder.FilterContext.OpenTransaction.GetObject(secBr.BlockTableRecord, OpenMode.ForRead)).Name + StringTable.Text775(), StringComparison.Ordinal);
    }

    private sealed class RouteTpMatcher
    {
        public Transaction OpenTransaction;
        public CommandContext2 Parent;
        public Func<RouteInfo, bool> RouteMatch;

        /// <summary>
        /// When RouteMatch is null it is set to HasPoleOnRoute on first use and kept; a preset
        /// RouteMatch is used instead.
        /// </summary>
        internal bool HasRouteOnTp(TpRecord tp) => FeedChecks.RoutesOf(Parent.Owner.Database, OpenTransaction, tp.Id, Parent.Settings).Any(RouteMatch ?? (RouteMatch = HasPoleOnRoute));

        /// <summary>
        /// Passes null to ReadPoles and returns true when any pole is on this route and has at
        /// least one consumer.
        /// </summary>
        internal bool HasPoleOnRoute(RouteInfo route)
        {
            RouteInputCollector filter = new() { route = route };
            return Drawing.ReadPoles(Parent.Owner.Database, OpenTransaction, null).Any(filter.HasRouteConsumers);
        }

        /// <summary>
        /// Same test as HasPoleOnRoute.
        /// </summary>
        internal bool HasPoleOnRouteAlt(RouteInfo route)
        {
            RouteInputCollector filter = new() { route = route };
            return Drawing.ReadPoles(Parent.Owner.Database, OpenTransaction, null).Any(filter.HasRouteConsumers);
        }
    }

    private sealed partial class RouteInputCollector
    {
        public string source;
        public RouteInfo route;
        public PoleRecord firstPole;
        public RouteTpMatcher RouteFilter;

        /// <summary>
        /// Needs RouteFilter and source set; builds every input, keeps those from this source, and
        /// copies them into a list.
        /// </summary>
        internal List<CalcInput> CollectRouteInputs() => NetCalc.BuildInputs(RouteFilter.Parent.Owner.Database, RouteFilter.OpenTransaction, RouteFilter.Parent.Settings).Where(IsSourceInput).ToList();

        /// <summary>
        /// Excludes inputs of one kind even when their source matches.
        /// </summary>
        internal bool IsSourceInput(CalcInput input) => input.SourceId == source && input.Kind != StringTable.xx();

        /// <summary>
        /// route.LineKey(1) is recomputed for each input tested.
        /// </summary>
        internal bool IsLineKey1Input(CalcInput input) => input.LineKey == route.LineKey(1);

        /// <summary>
        /// Matches only line number 2 of this route.
        /// </summary>
        internal bool IsRouteLine2(RouteLine line) => line.RouteId == route.Id && line.Number == 2;

        internal bool IsSameRoute(RouteInfo other) => other.Id == route.Id;
        internal bool IsLineKey1InputAlt(CalcInput input) => input.LineKey == route.LineKey(1);
        internal bool IsLineKey2Input(CalcInput input) => input.LineKey == route.LineKey(2);

        /// <summary>
        /// Poles on the route with no consumers do not count.
        /// </summary>
        internal bool HasRouteConsumers(PoleRecord pole) => pole.RouteId == route.Id && pole.Consumers.Count > 0;

        internal bool IsLineKey1InputThird(CalcInput input) => input.LineKey == route.LineKey(1);
    }
}
