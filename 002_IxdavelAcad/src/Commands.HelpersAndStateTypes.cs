/*
 * Helpers for the drawing commands: they read data from the drawing inside short-lived open-close
 * transactions and turn it into summary strings built from StringTable pieces. They also do small
 * geometry work (rotated rectangles, an overlap test, bounds and curve parameters), parse and
 * encode text, and choose the input modes that other command methods run. Each transaction is
 * started and disposed within the same method. Every query is materialized before it is disposed.
 * The nested classes are mutable state holders that other command code fills and reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Loads the project settings and the rows of CrossingMarks.Works, then keeps only the rows
    /// accepted by SecondColumnEqualsCb. The ToList call runs the lazy filter while the transaction
    /// is still open, so callers get a finished list.
    /// </summary>
    private static List<string[]> LoadRows(ref DatabaseHolderMg context)
    {
        using (OpenCloseTransaction transaction = context.db.TransactionManager.StartOpenCloseTransaction())
        {
            return CrossingMarks.Works(context.db, transaction, ProjectSettings.Load(context.db), true).Rows
                .Where(new Func<string[], bool>(DelegateCache.Instance.SecondColumnEqualsCb))
                .ToList<string[]>();
        }
    }

    /// <summary>
    /// Joins the value picked by GetFifthOrDefault from each row, using the row separator. An empty
    /// list yields NoRowsText instead of an empty string.
    /// </summary>
    internal static string DescribeIdList(List<string[]> rows)
    {
        if (rows.Count != 0)
        {
            return string.Join(StringTable.RowSeparator(), rows.Select(new Func<string[], string>(DelegateCache.Instance.GetFifthOrDefault)));
        }
        return StringTable.NoRowsText();
    }

    /// <summary>
    /// The reader holds the transaction so its ReadPole delegate can open each id. The poles are
    /// materialized once because they are enumerated twice: once for the joined ground values and
    /// once for the grounded count. A null common ground is shown as EmptyValue.
    /// </summary>
    private static string BuildPoleSummary(ref IdListContext context)
    {
        PoleReader2 reader = new PoleReader2();
        reader.Transaction = context.db.TransactionManager.StartOpenCloseTransaction();
        try
        {
            List<PoleRecord> poles = context.ids.Select(new Func<ObjectId, PoleRecord>(reader.ReadPole)).ToList<PoleRecord>();
            return string.Join(StringTable.Text775(), poles.Select(new Func<PoleRecord, string>(DelegateCache.Instance.GetGroundOrDefault)))
                + StringTable.GroundedCountLabel()
                + poles.Count(new Func<PoleRecord, bool>(DelegateCache.Instance.IsGrounded2))
                + StringTable.CommonGroundLabel()
                + (GetCommonGround(reader.Transaction, context.ids) ?? StringTable.EmptyValue());
        }
        finally
        {
            if (reader.Transaction != null)
            {
                ((IDisposable)reader.Transaction).Dispose();
            }
        }
    }

    /// <summary>
    /// A mark with no entry in the reference supports gives UnknownTypeCode rather than throwing.
    /// </summary>
    internal static string PoleTypeCode(PoleRecord pole)
    {
        SupportInfo supportInfo;
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out supportInfo))
        {
            return StringTable.UnknownTypeCode();
        }
        return supportInfo.TypeCode;
    }

    /// <summary>
    /// Uses only the X scale factor. Example: a scale of 2 and a diameter of 0.46 in drawing units
    /// give 2 × 1.38 / 0.46 = 6. A zero diameter gives infinity, not an exception.
    /// </summary>
    private static double ComputeScale(Transaction transaction, ObjectId blockId, ref PoleScaleContext context)
    {
        return ((BlockReference)transaction.GetObject(blockId, OpenMode.ForRead)).ScaleFactors.X * 1.38 / context.Settings.ToUnits(context.Settings.PoleDiameterM);
    }

    internal static string DescribeSelection(ObjectId id)
    {
        if (!id.IsNull)
        {
            return StringTable.AssignedText();
        }
        return StringTable.EmptyValue();
    }

    /// <summary>
    /// Finds the span marks in model space that are tied to the route's handle string, and opens
    /// each one for read. Single throws unless exactly one of them is an MText.
    /// </summary>
    private static MText FindSpanText(Transaction transaction, ref RouteDbState state)
    {
        ObjectReader reader = new ObjectReader();
        reader.ActiveTransaction = transaction;
        string handle = reader.ActiveTransaction.GetObject(state.routeId, OpenMode.ForRead).Handle.ToString();
        return Drawing.SpanMarks(reader.ActiveTransaction, SymbolUtilityServices.GetBlockModelSpaceId(state.db), handle)
            .Select(new Func<ObjectId, DBObject>(reader.GetObjectForRead))
            .OfType<MText>()
            .Single<MText>();
    }

    /// <summary>
    /// When the marker token appears anywhere, the token alone is returned. Otherwise the result
    /// starts at the start token and stops before the end token, searched from the start position.
    /// Example: start at index 4 and end at 9 gives Substring(4, 5). A missing end token makes
    /// IndexOf return -1, so the rest of the text is returned.
    /// </summary>
    internal static string ExtractSegment(string text)
    {
        if (text.Contains(StringTable.MarkerToken()))
        {
            return StringTable.MarkerToken();
        }
        int start = text.IndexOf(StringTable.SegmentStartToken(), StringComparison.Ordinal);
        if (start < 0)
        {
            return text;
        }
        int end = text.IndexOf(StringTable.SegmentEndToken(), start, StringComparison.Ordinal);
        if (end <= start)
        {
            return text.Substring(start);
        }
        return text.Substring(start, end - start);
    }

    /// <summary>
    /// Counts style overrides on the entities linked to a route and on the loose-lines block. The
    /// linked handles are read from the route's NzStore data as a ';'-separated list of hexadecimal
    /// handles.
    /// </summary>
    private static string DescribeRoute(ref RouteBuildState state)
    {
        NonDefaultStyleFilter filter = new NonDefaultStyleFilter();
        filter.transaction = state.db.TransactionManager.StartOpenCloseTransaction();
        try
        {
            Dictionary<string, string> data = NzStore.Read(filter.transaction, filter.transaction.GetObject(state.routeId, OpenMode.ForRead));
            string text = ((data != null) ? data.GetValueOrDefault(StringTable.LinkedHandlesKey()) : null) ?? StringTable.GetString30();
            int styled = 0;
            int total = 0;
            // RemoveEmptyEntries skips empty pieces such as those from a trailing ';'. A piece
            // that is not valid hex makes Convert.ToInt64 throw.
            string[] handles = text.Split(new char[]
            {
                ';'
            }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < handles.Length; i++)
            {
                ObjectId id;
                // Handles that no longer resolve, erased objects and non-entities are skipped
                // without being counted in total.
                if (!state.db.TryGetObjectId(new Handle(Convert.ToInt64(handles[i], 16)), out id) || id.IsErased)
                {
                    continue;
                }
                Entity entity = filter.transaction.GetObject(id, OpenMode.ForRead) as Entity;
                if (entity == null)
                {
                    continue;
                }
                total++;
                // An entity counts once as styled if either its colour or its lineweight is not
                // ByLayer.
                if (!entity.Color.IsByLayer || entity.LineWeight != LineWeight.ByLayer)
                {
                    styled++;
                }
            }
            BlockTable blockTable = (BlockTable)filter.transaction.GetObject(state.db.BlockTableId, OpenMode.ForRead);
            // The loose count uses filter.HasNonDefaultStyle, which reads through the same
            // transaction. It is zero when the block does not exist.
            int loose = blockTable.Has(StringTable.LooseLinesBlockName())
                ? ((BlockTableRecord)filter.transaction.GetObject(blockTable[StringTable.LooseLinesBlockName()], OpenMode.ForRead)).Cast<ObjectId>().Count(new Func<ObjectId, bool>(filter.HasNonDefaultStyle))
                : 0;
            string result;
            // With no linked entities the result is NoLinkedEntitiesText, even when loose lines
            // have overrides. Example: 5 linked entities, 2 styled and 0 loose give the overrides
            // text with 2, 5 and 0.
            if (total != 0)
            {
                if (styled != 0 || loose != 0)
                {
                    result = StringTable.StyleOverridesPrefix() + styled + StringTable.OfTotalLabel() + total + StringTable.LooseLinesLabel() + loose;
                }
                else
                {
                    result = StringTable.AllByLayerText();
                }
            }
            else
            {
                result = StringTable.NoLinkedEntitiesText();
            }
            return result;
        }
        finally
        {
            if (filter.transaction != null)
            {
                ((IDisposable)filter.transaction).Dispose();
            }
        }
    }

    internal static string ToDegreesText(double radians)
    {
        // The double modulo moves negative angles into the range 0 to 360. Example: -π/2 gives
        // -90, and (-90 % 360 + 360) % 360 = 270. Math.Round uses banker's rounding, so 0.5
        // becomes 0 and 1.5 becomes 2.
        return ((int)Math.Round(((radians * 180.0 / 3.141592653589793) % 360.0 + 360.0) % 360.0)).ToString(CultureInfo.InvariantCulture) + StringTable.DegreeSign();
    }

    /// <summary>
    /// Corners run origin, end of the length side, far corner, end of the width side. The normal is
    /// the axis turned 90° counterclockwise. Example: angle 0, length 4 and width 2 from (0,0) give
    /// (0,0), (4,0), (4,2), (0,2).
    /// </summary>
    internal static Point2d[] MakeRectangle(Point2d origin, double angle, double length, double width)
    {
        Vector2d axis = new Vector2d(Math.Cos(angle), Math.Sin(angle));
        Vector2d normal = new Vector2d(-axis.Y, axis.X);
        return new Point2d[]
        {
            origin,
            origin + axis * length,
            origin + axis * length + normal * width,
            origin + normal * width
        };
    }

    internal static string CleanText(string text)
    {
        return Regex.Replace(text, StringTable.FormatCodePattern(), StringTable.GetString30());
    }

    // SAT по осям всех рёбер.
    internal static bool RectanglesApart(Point2d[] first, Point2d[] second)
    {
        // Each edge normal of both quadrilaterals is tried as an axis, eight in total. The % 4
        // means both arrays must hold at least four points, as MakeRectangle returns. The normals
        // are not normalized, which is harmless because both shapes are compared on the same axis.
        foreach (Point2d[] polygon in new Point2d[][]
        {
            first,
            second
        })
        {
            for (int j = 0; j < 4; j++)
            {
                // A fresh projector per axis, because the direction lives in the object that the
                // four projection delegates are bound to.
                AxisProjector3 projector = new AxisProjector3();
                Vector2d edge = polygon[(j + 1) % 4] - polygon[j];
                projector.direction = new Vector2d(-edge.Y, edge.X);
                double firstMin = first.Min(new Func<Point2d, double>(projector.ProjectFirst));
                double firstMax = first.Max(new Func<Point2d, double>(projector.ProjectSecond));
                double secondMin = second.Min(new Func<Point2d, double>(projector.ProjectThird));
                double secondMax = second.Max(new Func<Point2d, double>(projector.ProjectFourth));
                // The 1E-09 tolerance makes touching or nearly touching edges count as apart. True
                // is returned on the first separating axis. False means the projections overlap on
                // all eight axes.
                if (firstMax <= secondMin + 1E-09 || secondMax <= firstMin + 1E-09)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void EnableMode()
    {
        this.RunSlackEdit(true);
    }

    private void DisableMode()
    {
        this.RunSlackEdit(false);
    }

    internal static string NormalizeText2(string text)
    {
        // Each match of Text709 is replaced, then surrounding whitespace is trimmed.
        return Regex.Replace(text, StringTable.Text709(), StringTable.GetString53()).Trim();
    }

    /// <summary>
    /// OrderBy is stable, so sections with equal display numbers keep their original order. The
    /// separator is the same string NormalizeText2 substitutes.
    /// </summary>
    internal static string JoinSections(KlPlan plan)
    {
        return string.Join(StringTable.GetString53(), plan.Sections
            .OrderBy(new Func<TkSection, int>(DelegateCache.Instance.GetSectionDisplayNumber))
            .Select(new Func<TkSection, string>(DelegateCache.Instance.GetSectionLabelWithPin)));
    }

    /// <summary>
    /// Any exception, including one from a null action, is logged and swallowed. Callers cannot
    /// tell that the action failed.
    /// </summary>
    internal static void RunSafely(Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.SafeRunContext(), StringTable.SafeRunTitle());
        }
    }

    internal static string JoinParts(string[] parts)
    {
        return string.Join(StringTable.CellSeparator(), parts);
    }

    /// <summary>
    /// The CellReader carries the table and row so that ReadCell only needs the column index, from
    /// 0 to Columns.Count - 1.
    /// </summary>
    internal static string RowText(Table table, int row)
    {
        CellReader reader = new CellReader();
        reader.Table = table;
        reader.Row5 = row;
        return string.Join(StringTable.CellSeparator(), Enumerable.Range(0, reader.Table.Columns.Count).Select(new Func<int, string>(reader.ReadCell)));
    }

    /// <summary>
    /// Passes null to RunUpdate, unlike PickEntities, which always passes at least one id.
    /// </summary>
    private void ClearSelection()
    {
        this.RunUpdate(null);
    }

    private void PickEntities()
    {
        // The implied selection wins. Only when it is empty is the user asked for a single entity.
        // A cancelled prompt returns without calling RunUpdate.
        ObjectId[] ids = SelectionHelper.GetImpliedSelection(Doc.Editor);
        if (ids.Length == 0)
        {
            PromptEntityResult pick = Doc.Editor.GetEntity(new PromptEntityOptions(StringTable.SelectObjectPrompt()));
            if (pick.Status != PromptStatus.OK)
            {
                return;
            }
            ids = new ObjectId[]
            {
                pick.ObjectId
            };
        }
        this.RunUpdate(ids);
    }

    /// <summary>
    /// Only the bold row indices are re-collected, into a new array sorted ascending. The other
    /// table members are passed as they are.
    /// </summary>
    internal static object SnapshotTable(DocTable table)
    {
        return new TableBlock<string, string[], List<string[]>, int[], List<string>>(table.Title, table.Head, table.Rows, (from x in table.Bold
        orderby x
        select x).ToArray<int>(), table.Notes);
    }

    /// <summary>
    /// Unset or empty variables fall back. A value of whitespace only is returned unchanged.
    /// </summary>
    internal static string GetEnvOrDefault(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        if (value == null || value.Length <= 0)
        {
            return fallback;
        }
        return value;
    }

    /// <summary>
    /// Expects "x,y" in invariant culture, with Z set to 0. Extra parts are ignored. Fewer than two
    /// parts throw IndexOutOfRangeException, and bad numbers throw FormatException.
    /// </summary>
    internal static Point3d ParsePoint(string text)
    {
        string[] parts = text.Split(',', StringSplitOptions.None);
        return new Point3d(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), 0.0);
    }

    /// <summary>
    /// Needs exactly two parts. Example: "1.5,2" gives (1.5, 2, 0), while "1,5,2" gives null.
    /// NumberStyles.Float accepts a sign, an exponent and surrounding whitespace, but no thousands
    /// separators.
    /// </summary>
    internal static Point3d? TryParsePoint(string text)
    {
        string[] parts = text.Split(',', StringSplitOptions.None);
        double x;
        double y;
        if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            return new Point3d?(new Point3d(x, y, 0.0));
        }
        return null;
    }

    internal static string EncodeHtml(string text)
    {
        return WebUtility.HtmlEncode(text);
    }

    /// <summary>
    /// The point is transformed by bounds.rot before being compared, so the box is measured in that
    /// rotated frame. The box only ever widens, so its starting values decide whether the first
    /// point defines it.
    /// </summary>
    private static void ExpandBounds(Point3d point, ref BoundsAccumulator bounds)
    {
        Point3d rotated = point.TransformBy(bounds.rot);
        bounds.StartX = Math.Min(bounds.StartX, rotated.X);
        bounds.StartY = Math.Min(bounds.StartY, rotated.Y);
        bounds.EndX = Math.Max(bounds.EndX, rotated.X);
        bounds.EndY = Math.Max(bounds.EndY, rotated.Y);
    }

    /// <summary>
    /// Each of the four mode setters runs the same kerb command with a fixed mode.
    /// </summary>
    private void SetPickMode()
    {
        this.RunKerbCommand(KerbMode.Pick);
    }

    private void SetDrawMode()
    {
        this.RunKerbCommand(KerbMode.Draw);
    }

    private void SetLayerMode()
    {
        this.RunKerbCommand(KerbMode.Layer);
    }

    private void SetPartMode()
    {
        this.RunKerbCommand(KerbMode.Part);
    }

    /// <summary>
    /// The point is transformed by ucs into the curve's coordinates. With extend set to false, the
    /// closest point stays on the curve, so its parameter lies within the curve's range.
    /// </summary>
    private static double GetParamOnCurve(Point3d point, Matrix3d ucs, Curve curve)
    {
        Point3d pointOnCurve = curve.GetClosestPointTo(point.TransformBy(ucs), false);
        return curve.GetParameterAtPoint(pointOnCurve);
    }

    private static double GetParamOnSpline(Point3d point, Matrix3d ucs, Curve curve)
    {
        return curve.GetParameterAtPoint(curve.GetClosestPointTo(point.TransformBy(ucs), false));
    }

    /// <summary>
    /// Builds a probe trench input of fixed 10 m length from the group's first line. The group must
    /// be non-empty. Its own settings and slope apply to the whole group, and every cable occupies
    /// the full 0 to 10 m.
    /// </summary>
    private static TrenchSection BuildTrenchSection(List<KlLineRecord> group, PairPlace partnerSide, out TrenchSegment segment, ref SplitContext2 context)
    {
        PartnerPlacement placement = new PartnerPlacement();
        placement.partnerSide = partnerSide;
        TrenchInput trenchInput = new TrenchInput
        {
            TrenchId = (placement.partnerSide == PairPlace.AD) ? StringTable.LeftTrenchId() : StringTable.RightTrenchId(),
            Name = StringTable.GetString30(),
            LengthM = 10.0
        };
        group[0].Own.Apply(trenchInput);
        trenchInput.SlopeM = group[0].Own.SlopeFor(context.Settings);
        foreach (KlLineRecord line in group)
        {
            trenchInput.Cables.Add(CableLayout.MakeOccupancy(line, 0.0, 10.0, false));
        }
        // The segment that SegmentCableCount2 ranks highest is chosen. The out value is assigned
        // before the width check, so a caller can receive a segment even when null is returned.
        segment = TrenchPlanner.Segments(trenchInput, context.Reference.Norms)
            .OrderByDescending(new Func<TrenchSegment, int>(DelegateCache.Instance.SegmentCableCount2))
            .FirstOrDefault<TrenchSegment>();
        if (segment == null || segment.WidthMm <= 0)
        {
            return null;
        }
        // Lines on the AD side take their partners from split.Second, and the others from
        // split.First. ResolvePartner reads these handles from placement.
        List<KlLineRecord> partners = (placement.partnerSide == PairPlace.AD) ? context.split.Second : context.split.First;
        placement.other = new HashSet<string>(partners.Select(new Func<KlLineRecord, string>(DelegateCache.Instance.LineHandle)));
        return TrenchSectionBuilder.Build(segment, context.Reference.Norms, KlSection.Rules(group[0].Own), (Func<CableOccupancy, ValueTuple<double, double, string>?>)null, (IReadOnlyList<ValueTuple<double, double, string>>)null, new Func<CableOccupancy, ValueTuple<PairPlace, string>>(placement.ResolvePartner));
    }

    internal static bool HasAssetRecord(Transaction transaction, ObjectId id)
    {
        // The readers are tried in order and stop at the first non-null record.
        return DistributionBoard.Read(transaction, id) != null || FeedChecks.Read(transaction, id) != null || PoleLayout.ReadPole(transaction, id) != null || EnOut.Read(transaction, id, null) != null;
    }

    internal sealed class PoleTarget
    {
        public PoleRecord Pole;
        public ObjectId RouteId;
        public Point3d At;
        public bool Middle;
        /// <summary>
        /// A null Pole yields the lookup string instead of a numbered caption.
        /// </summary>
        public string Caption
        {
            get
            {
                if (this.Pole == null)
                {
                    return StringTable.LookupString16304();
                }
                return StringTable.PolePrefix() + this.Pole.Number;
            }
        }
        public string Obstacle = StringTable.GetString30();
    }

    internal sealed class CandidateGroup
    {
        public bool Trench;
        public double LengthM;
        public string Name = StringTable.GetString30();
        public List<Point2d> Points = new List<Point2d>();
        public string Members = StringTable.GetString30();
    }

    internal sealed class CableSlots
    {
        /// <summary>
        /// The readonly fields fix the list instances, but their contents stay mutable.
        /// </summary>
        public readonly List<ValueTuple<ObjectId, string, string>> Empty = new List<ValueTuple<ObjectId, string, string>>();
        public readonly List<ValueTuple<ObjectId, string, string>> Busy = new List<ValueTuple<ObjectId, string, string>>();
    }

    internal sealed class ConnectionState
    {
        public RouteKind Kind;
        public TpRecord Tp;
        public List<ValueTuple<KlLineRecord, PoleRecord, ObjectId>> Cables = new List<ValueTuple<KlLineRecord, PoleRecord, ObjectId>>();
        public string Text = StringTable.GetString30();
    }

    internal sealed class ConnectOptions
    {
        public bool Existing;
        public bool Disconnect;
        public string TpKey = StringTable.GetString30();
        /// <summary>
        /// Air and Keep start true and the gap starts at 2.0, so these apply unless the caller
        /// changes them.
        /// </summary>
        public bool Air = true;
        public bool Keep = true;
        public string Place = StringTable.GetString38();
        public double GapM = 2.0;
    }

    private sealed class BendState
    {
        public KlLineRecord Line;
        public double RadiusM;
        public string Cable = StringTable.GetString30();
        public string Source = StringTable.GetString30();
        public List<RouteVertex> New = new List<RouteVertex>();
        public List<int> Done = new List<int>();
        public List<int> Tight = new List<int>();
        public List<int> InTrench = new List<int>();
    }

    internal sealed class RowEntry
    {
        public Action Apply;
        public Ui.TidyRow Row = new Ui.TidyRow();
        public List<ObjectId> Show = new List<ObjectId>();
    }

    private sealed class LayoutSpec
    {
        public bool AtRef;
        public string Symbol = StringTable.GetString30();
        public string Block = StringTable.GetString30();
        public string Mode = StringTable.LookupString16305();
        public string Ref = StringTable.GetString30();
        public string[] Base = new string[0];
        public string[] State = new string[0];
        /// <summary>
        /// The limits default to the full double range, so no bound applies until one is set.
        /// </summary>
        public double YMin = double.MinValue;
        public double YMax = double.MaxValue;
        public double XMin = double.MinValue;
        public double XMax = double.MaxValue;
    }

    internal sealed class DocGroup
    {
        public bool NotesNow;
        public bool HadNotes;
        public bool NoNotes;
        public bool Legacy;
        private List<ObjectId> _hand;

        /// <summary>
        /// The result is cached in _hand on the first call. Later calls ignore their transaction
        /// and return the same list, even if parts are added or erased afterwards. Kept ids are
        /// non-erased parts whose HasTextChanged is true, and null counts as false.
        /// </summary>
        public List<ObjectId> ReadLiveParts(Transaction transaction)
        {
            return this._hand ?? (this._hand = this.Parts.Where(delegate (ObjectId id)
            {
                if (!id.IsErased)
                {
                    return EntityTextHashing.HasTextChanged(transaction, transaction.GetObject(id, OpenMode.ForRead)).GetValueOrDefault();
                }
                return false;
            }).ToList<ObjectId>());
        }

        /// <summary>
        /// Unlike ReadLiveParts, this is re-evaluated on every call.
        /// </summary>
        public List<Table> ReadTables(Transaction transaction)
        {
            return this.Parts
                .Where(id => !id.IsErased)
                .Select(id => transaction.GetObject(id, OpenMode.ForRead))
                .OfType<Table>()
                .ToList<Table>();
        }

        public string Key = StringTable.GetString30();
        public string Signature = StringTable.GetString30();
        public string Mode = StringTable.GetString30();
        public readonly List<ObjectId> Parts = new List<ObjectId>();
        public readonly List<ObjectId> Frames = new List<ObjectId>();
        /// <summary>
        /// Keys are compared ordinally, so they are case-sensitive.
        /// </summary>
        public Dictionary<string, string> Data = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}
