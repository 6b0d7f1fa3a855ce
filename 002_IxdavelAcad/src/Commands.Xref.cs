/*
 * Holds captured state for filters and readers used while working over drawing data: trench and
 * segment matching, pole and distribution-unit matching by number or pole id, and route reading
 * within an open transaction. PlacementSampler turns a stretch of a polyline into evenly spaced
 * points moved sideways and scaled to meters. RemarkCollector builds remarks and, when marking is
 * on, adds marked places found in the drawing. DrawingReport writes a diagnostic log of selected
 * layers, routes, nodes, block references and the entities of one named block, and widens the
 * extent fields as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Placement;
using TrenchSegment = Ixdavel.Core.Kl.TrenchSegment;

namespace Ixdavel.Acad;

public partial class Commands
{
    class TrenchCableFilter
    {
        public string trenchId2;
        public bool MatchesTrenchWithCables(TrenchSegment segment) => segment.TrenchId == trenchId2 && segment.CableCount > 0;
    }

    class SegmentContext
    {
        public double mid;
        /// <summary>
        /// Both ends are inclusive, so a measure on a shared boundary matches both neighbouring
        /// segments.
        /// </summary>
        public bool CoversMeasure(TrenchSegment segment) => segment.FromM <= mid && mid <= segment.ToM;
    }

    class PlacementSampler
    {
        public KlPlan plan;
        public double metersPerUnit;
        public Func<LinePiece, bool> pieceFilter;

        /// <summary>
        /// Shared only when the span exists and its trench's layout entry lists more than one item;
        /// a missing entry counts as not shared.
        /// </summary>
        public bool IsSharedLayout(SharedSpan span) => span != null && plan.Layouts.TryGetValue(CableLayout.HandleOf(span.Trench.Id), out var hit) && hit.Count > 1;
        public bool IsSharedLinePiece(LinePiece piece) => IsSharedLayout(piece.Shared);

        /// <summary>
        /// Returns parts + 1 points covering both ends, where parts is the stretch length in meters
        /// rounded up, at least 1. Example: from 0 to 2.5 units at 1 m per unit gives parts 3 and
        /// distances 0, 0.833, 1.667, 2.5.
        /// </summary>
        public List<Pt> SamplePoints(Polyline polyline, double from, double to, double offset)
        {
            var rows = new List<Pt>();
            int parts = Math.Max(1, (int)Math.Ceiling((to - from) * metersPerUnit));
            for (int i = 0; i <= parts; i++)
            {
                // Distances are clamped to [0, polyline length], so ranges past either end repeat
                // the end point.
                double s = Math.Min(polyline.Length, Math.Max(0, from + (to - from) * i / parts));
                var p = polyline.GetPointAtDist(s);
                var dv = polyline.GetFirstDerivative(polyline.GetParameterAtDistance(s));
                double len = Math.Sqrt(dv.X * dv.X + dv.Y * dv.Y);
                // Unit normal (dy, -dx) of the tangent, which is the tangent turned clockwise; a
                // zero-length derivative gives no sideways offset.
                double ux = len > 1e-12 ? dv.Y / len : 0, uy = len > 1e-12 ? -dv.X / len : 0;
                rows.Add(new((p.X + ux * offset) * metersPerUnit, (p.Y + uy * offset) * metersPerUnit));
            }
            return rows;
        }
    }

    class RemarkCollector
    {
        public Dictionary<string, double> half;
        public bool mark;
        public Database database;
        public Transaction transaction;
        public ProjectSettings settings;
        public List<Remark> remarks;

        /// <summary>
        /// Unknown keys give 0.
        /// </summary>
        public double LookupHalfLength(string key) => half.TryGetValue(key, out var value) ? value : 0;

        public void AddRemark(string where, string text, string basis, Pt at, Pt near, bool bad)
        {
            var remark = new Remark
            {
                Where = where,
                Text = text,
                Key = RemarkText.Key(text),
                Basis = basis,
            };
            // Places are searched and added only when marking is on; the remark itself is always
            // added.
            if (mark)
                remark.Places.AddRange(GeoScan.Mark(database, transaction, settings, at, near, bad));
            remarks.Add(remark);
        }

        /// <summary>
        /// Only the Bad proximity level marks the place as bad.
        /// </summary>
        public void AddProximityRemark(string where, string text, Ixdavel.Core.Geo.ProximityHit hit) => AddRemark(where, text, hit.Norm.Source, hit.At, hit.Near, hit.Level == Ixdavel.Core.Geo.ProximityLevel.Bad);
    }

    class PoleReadContext
    {
        public Transaction transaction;

        public PoleRecord ReadPoleRecord(ObjectId id) => Drawing.ReadPole(transaction, id);
    }

    class LineReadContext
    {
        public Transaction transaction;

        public PoleRecord ReadPoleAt(ObjectId id) => Drawing.ReadPole(transaction, id);
    }

    class DrawingReport
    {
        public StringBuilder log;
        public Database database;
        public ProjectSettings settings;
        public double minX, minY, maxX, maxY;
        public List<string> warns;

        /// <summary>
        /// Writes the report in one open-close transaction that is disposed when the method
        /// returns. The extent fields are only narrowed with Math.Min and Math.Max, so the caller
        /// must set them beforehand.
        /// </summary>
        public void WriteLayerReport(string header)
        {
            log.AppendLine(StringTable.GetString10762() + header);
            using var tr = database.TransactionManager.StartOpenCloseTransaction();
            var lt = (LayerTable)tr.GetObject(database.LayerTableId, OpenMode.ForRead);
            // Layers missing from the drawing are skipped silently.
            foreach (var name in new[] { StringTable.Qy(), StringTable.Pe(), StringTable.bMU(), StringTable.bMV() }) if (lt.Has(name))
                {
                    var l = (LayerTableRecord)tr.GetObject(lt[name], OpenMode.ForRead);
                    log.AppendLine($"{StringTable.Text966()}{name}{StringTable.Dqp()}{l.Color.ColorIndex}{StringTable.aJT()}{(int)l.LineWeight}{StringTable.ago()}{((LinetypeTableRecord)tr.GetObject(l.LinetypeObjectId, OpenMode.ForRead)).Name}");
                }

            foreach (var id in Drawing.AllRoutes(database, tr))
            {
                var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                var info = Drawing.ReadRoute(tr, id, settings);
                var spans = Drawing.Spans(database, tr, id, settings);
                // A route is logged only if its status differs from the compared value or at least
                // one of its spans is not active.
                if (info.Status != StringTable.aJm() && spans.All(DelegateCache.Instance.IsSpanActive)) continue;
                // One start/end width pair per segment; the vertex count minus one is clamped to 0
                // so an empty polyline yields no pairs.
                var widths = Enumerable.Range(0, Math.Max(0, pl.NumberOfVertices - 1))
                    .Select(k => App.Num(pl.GetStartWidthAt(k), StringTable.eY()) + StringTable.Text775() + App.Num(pl.GetEndWidthAt(k), StringTable.eY()));
                var tags = NzStore.Read(tr, pl);
                log.AppendLine($"{StringTable.LoadString17013()}{pl.Handle}{StringTable.GetString53()}{info.LineName}{StringTable.DqQ()}{info.Status}{StringTable.Dqq()}{pl.Layer}{StringTable.bea()}{ColorLabel(pl)}{StringTable.aJT()}{LineWeightLabel(pl)}{StringTable.ago()}{pl.Linetype}{StringTable.DqR()}{string.Join(StringTable.GetString53(), widths)}{StringTable.Dqr()}{tags.GetValueOrDefault(StringTable.bmu())}{StringTable.DqS()}{tags.GetValueOrDefault(StringTable.bmt())}{StringTable.Dqs()}{tags.GetValueOrDefault(StringTable.aJP())}{StringTable.DqT()}{string.Join(StringTable.GetString223(), spans.Select(DelegateCache.Instance.FormatSpan))}");
                var ex = pl.GeometricExtents;
                minX = Math.Min(minX, ex.MinPoint.X); minY = Math.Min(minY, ex.MinPoint.Y);
                maxX = Math.Max(maxX, ex.MaxPoint.X); maxY = Math.Max(maxY, ex.MaxPoint.Y);
            }
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), OpenMode.ForRead);
            int nodes = 0, nAttr = 0;
            foreach (ObjectId id in ms)
            {
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                string kind = NzStore.Kind(tr, e);
                if (kind == StringTable.aPa() && e is Polyline node)
                {
                    // The counter is incremented even when a node is not logged, so only the first
                    // 30 nodes are written but the summary counts all of them.
                    if (nodes++ >= 30) continue;
                    log.AppendLine($"{StringTable.Dqt()}{node.Handle}{StringTable.bMX()}{node.Layer}{StringTable.bea()}{ColorLabel(node)}{StringTable.aJT()}{LineWeightLabel(node)}{StringTable.ago()}{node.Linetype}{StringTable.aIY()}{(node.NumberOfVertices > 0 ? App.Num(node.GetStartWidthAt(0), StringTable.eY()) : StringTable.GetString163())}{StringTable.ua()}{App.Num(node.Length, StringTable.qB())}{StringTable.DqU()}{string.Join(StringTable.eu(), NzStore.Read(tr, node).Select(DelegateCache.Instance.FormatEntry))}{StringTable.eH()}");
                }
                else if (e is BlockReference br && (br.Name.StartsWith(StringTable.Dqu(), StringComparison.Ordinal) || kind == StringTable.DqV()))
                {
                    // Same pattern: the first 8 matching block references are logged, and all are
                    // counted.
                    if (nAttr++ < 8) log.AppendLine($"{StringTable.Dqv()}{br.Handle}{StringTable.GetString53()}{br.Name}{StringTable.bMX()}{br.Layer}{StringTable.bea()}{ColorLabel(br)}{StringTable.aJT()}{LineWeightLabel(br)}{StringTable.Dlm()}{kind}");
                }
            }
            log.AppendLine($"{StringTable.bqF()}{nodes}{StringTable.aJs()}{nAttr}");
            var bt = (BlockTable)tr.GetObject(database.BlockTableId, OpenMode.ForRead);
            // Only runs when the named block exists in the block table.
            if (bt.Has(StringTable.CIS())) foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[StringTable.CIS()], OpenMode.ForRead))
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                    log.AppendLine($"{StringTable.DqW()}{e.GetType().Name}{StringTable.GetString16718()}{e.Layer}{StringTable.bea()}{ColorLabel(e)}{StringTable.aJT()}{LineWeightLabel(e)}");
                }
        }

        public void AddWarning(string message) => warns.Add(message);
    }

    class PolylineWidthFormatter
    {
        public Polyline polyline;

        public string FormatWidths(int index) => App.Num(polyline.GetStartWidthAt(index), StringTable.eY()) + StringTable.Text775() + App.Num(polyline.GetEndWidthAt(index), StringTable.eY());
    }

    class PlanState
    {
        public string want;
        public List<string> warns;

        public bool MatchesPoleNumber(PoleRecord pole) => pole.Number == want;
        public void AddWarning(string message) => warns.Add(message);
        public void AddWarningMessage(string message) => warns.Add(message);
    }

    class PoleNumberMatcher
    {
        public string want;
        public Func<PoleRecord, bool> numberFilter;

        public bool MatchesWantedNumber(PoleRecord pole) => pole.Number == want;
    }

    class MainPoleRouteFilter
    {
        public string want;
        public ProjectSettings settings;
        public ObjectId mainId;
        public List<string> warns;

        public bool IsWantedPole(PoleRecord pole) => pole.Number == want;
        /// <summary>
        /// Matches only service-branch routes whose start pole is the main pole.
        /// </summary>
        public bool IsServiceBranchFromMain((ObjectId, RouteInfo) x) => x.Item2 is { ServiceBranch: true } && x.Item2.StartPoleId == mainId;
        public void AddRouteWarning(string message) => warns.Add(message);
        public bool IsNumberedPole(PoleRecord pole) => pole.Number == want;
    }

    class ReadContext
    {
        public Transaction transaction;
        public MainPoleRouteFilter branchFilter;

        /// <summary>
        /// Reads the settings through branchFilter, so branchFilter must be set before this is
        /// called.
        /// </summary>
        public (ObjectId, RouteInfo) ReadRouteEntry(ObjectId id) => (id, Drawing.ReadRoute(transaction, id, branchFilter.settings));
    }

    class PoleSearch
    {
        public Vector3d tan;
        public PoleRecord main;
        public PoleRecord last;
        public ReadContext routeReader;
        public Func<VruRecord, bool> vruFilter;

        /// <summary>
        /// Sign of the cross product of the tangent with the vector from the main pole to the
        /// point; a point exactly on the line counts as side 1.
        /// </summary>
        public int SideOfLine(Point3d point) => tan.X * (point.Y - main.Position.Y) - tan.Y * (point.X - main.Position.X) >= 0 ? 1 : -1;
        /// <summary>
        /// Keeps non-cable units on the main pole that lie on the same side of the line as the last
        /// pole.
        /// </summary>
        public bool IsSameSideVru(VruRecord vru) => vru.PoleId == routeReader.branchFilter.mainId && !vru.Cable && SideOfLine(vru.Position) == SideOfLine(last.Position);
    }

    class MainPoleVruFilter
    {
        public OpenCloseTransaction transaction;
        public PoleRecord main;
        public MainPoleRouteFilter branchFilter;
        public Func<VruRecord, bool> vruPredicate;

        /// <summary>
        /// Units with no pole are excluded before the main-pole lookup is attempted.
        /// </summary>
        public bool BelongsToMainPole(VruRecord vru) => !vru.PoleId.IsNull && DistributionBoard.MainPoleOf(transaction, vru.PoleId, branchFilter.settings) == main.Id;
        public bool BelongsToMeterPole(VruRecord vru) => !vru.PoleId.IsNull && DistributionBoard.MeterPole(transaction, vru, branchFilter.settings) == main.Id;
    }

    class ExportState2
    {
        public string want;
        public Func<PoleRecord, bool> poleFilter;

        /// <summary>
        /// An empty wanted number matches every pole.
        /// </summary>
        public bool MatchesOptionalNumber(PoleRecord pole) => want.Length == 0 || pole.Number == want;
    }

    class RouteStartPoleResolver
    {
        public Transaction transaction;
        public Func<ObjectId, AttributeReference> attributeGetter;

        /// <summary>
        /// The cast requires the id to refer to a polyline; any other entity throws.
        /// </summary>
        public ObjectId FindStartPole(ObjectId id) => Drawing.StartPoleOf(transaction, (Polyline)transaction.GetObject(id, OpenMode.ForRead));
        public AttributeReference GetAttributeReference(ObjectId id) => (AttributeReference)transaction.GetObject(id, OpenMode.ForRead);
    }

    class NumberFilter
    {
        public HashSet<string> numbers;
        public bool IsInNumberSet(PoleRecord pole) => numbers.Contains(pole.Number);
    }

    class PoleContext
    {
        public PoleRecord pole2;
        public Func<VruRecord, bool> vruFilter;

        public bool IsOnPole(VruRecord vru) => vru.PoleId == pole2.Id;
        public bool IsAtPole(VruRecord vru) => vru.PoleId == pole2.Id;
        public bool IsOnTargetPole(VruRecord vru) => vru.PoleId == pole2.Id;
    }

    class BranchLabelFormatter
    {
        public VruRecord vru4;

        /// <summary>
        /// Joins the branch part and its wire text with the separator string.
        /// </summary>
        public string FormatBranchLabel(DistributionBoard.Branch branch) => branch.Part + StringTable.GetString53() + DistributionBoard.BranchWire(vru4, branch);
    }
}
