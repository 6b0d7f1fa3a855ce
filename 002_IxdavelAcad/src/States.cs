/*
 * Resolves route and pole statuses and draws them onto route polylines in an AutoCAD database, all
 * inside a transaction the caller supplies. Spread, PoleStatuses and PoleStatus work out each
 * pole's status from its own field, the spans next to it or the route's overall status. Apply uses
 * that result to split a route into stretches, add vertices, zero widths, set linetype and
 * lineweight, and create marks whose handles it stores in the route data so that the next call
 * erases them. SetSpans and SetRoute write statuses back. The linetype helpers, Sweep and
 * MarksByLayer maintain layers, linetypes and leftover marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Состояния трассы и опор (существующее, демонтаж): участки по пролётам, линии участков, крестики
/// демонтажа, слои опор и типы линий слоёв трасс.</summary>
public static class States
{
    // --- значения и слои --------------------------------------------------------------------------

    public const string LayerRouteExisting = "NZ_ТРАССА_СУЩ";
    public const string LayerRouteDismantle = "NZ_ТРАССА_ДЕМ";
    public const string LayerPolesExisting = "NZ_ОПОРЫ_СУЩ";
    public const string LayerPolesDismantle = "NZ_ОПОРЫ_ДЕМ";

    public const string LayerCross = "NZ_ДЕМОНТАЖ";

    private const string CrossBlock = "NZ_DEM_X";
    /// <summary>
    /// CrossStepMm is the spacing of crosses along a stretch and CrossSizeMm is their overall size,
    /// both in paper millimetres and multiplied by UnitsPerPaperMm in Apply. CrossSizeMm also sets
    /// the dash of the pen linetype.
    /// </summary>
    private const double CrossStepMm = 8, CrossSizeMm = 2.5;

    public const string DashLinetype = "OBVOVIO_ШТРИХОВАЯ";
    /// <summary>
    /// These are pattern lengths, so the drawn size follows the linetype scale that Apply sets on
    /// the route.
    /// </summary>
    private const double DashMm = 4, GapMm = 1.5;

    private const string DashSetKey = "IXDAVEL_LOOK_DASH";

    public const string FrameLinetype = "OBVOVIO_РАМКА";
    public const string PenLinetype = "OBVOVIO_PEN";
    public const string DashDotLinetype = "OBVOVIO_ШТРИХПУНКТИРНАЯ";

    // --- чтение ------------------------------------------------------------------------------------

    /// <summary>Состояния всех опор: сначала по трассам, затем опоры вне трасс — своё состояние или существующее.</summary>
    public static Dictionary<ObjectId, string> PoleStatuses(Database db, Transaction tr, ProjectSettings s)
    {
        // Each route fills byPole through Spread. A pole reached from several routes keeps the
        // status from the last route enumerated.
        var byPole = new Dictionary<ObjectId, string>();
        foreach (var routeId in Drawing.AllRoutes(db, tr)) Spread(db, tr, s, routeId, byPole);
        // Any pole that Spread never set gets its own status or StringTable.ajD(). This covers
        // each route's start pole and poles that lie off every route.
        foreach (var p in Drawing.ReadPoles(db, tr, null))
            if (!byPole.ContainsKey(p.Id)) byPole[p.Id] = p.StatusOwn ?? StringTable.ajD(); // опора вне трассы
        return byPole;
    }

    /// <summary>Состояние опор трассы, кроме начальной: своё, иначе по смежным пролётам, иначе общее состояние
    /// трассы.</summary>
    private static void Spread(Database db, Transaction tr, ProjectSettings s, ObjectId routeId,
                               Dictionary<ObjectId, string> byPole)
    {
        // If ReadRoute cannot read the route, it adds nothing, and its poles later fall back to
        // their own status.
        RouteInfo? r = Drawing.ReadRoute(tr, routeId, s);
        if (r is null) return;
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        List<SpanRecord> spans = Drawing.Spans(db, tr, routeId, s);
        foreach (var (pole, _) in Drawing.LinePoles(db, tr, pl, s))
        {
            // The start pole is skipped, so callers supply its status from elsewhere.
            if (pole.Id == r.StartPoleId) continue;
            // Collects the distinct statuses of the spans that begin or end at this pole. An
            // interior pole usually has two such spans and an end pole has one.
            List<string> status = spans.Where(sp => sp.From.Id == pole.Id || sp.To.Id == pole.Id)
                                       .Select(sp => sp.Status).Distinct().ToList();
            // The pole's own status wins. With no adjacent spans it takes the route status, and
            // with one distinct status it takes that status. Two different statuses give
            // StringTable.ajD() if it is among them, otherwise StringTable.aDr(). For example,
            // spans aJm and aDr on either side give aDr.
            byPole[pole.Id] = pole.StatusOwn
                ?? (status.Count == 0 ? r.Status
                    : status.Count == 1 ? status[0]
                    : status.Contains(StringTable.ajD()) ? StringTable.ajD() : StringTable.aDr());
        }
    }

    /// <summary>Состояние опоры: своё, иначе — по своей трассе.</summary>
    public static string PoleStatus(Database db, Transaction tr, ProjectSettings s, PoleRecord pole)
    {
        // Only a pole without its own status and with a live route needs the span-based
        // resolution. Spread is run for that one route into a throwaway dictionary.
        if (pole.StatusOwn is null && !pole.RouteId.IsNull && !pole.RouteId.IsErased)
        {
            var byPole = new Dictionary<ObjectId, string>();
            Spread(db, tr, s, pole.RouteId, byPole);
            // A pole missing from the result, such as the route's start pole, falls back to
            // StringTable.ajD().
            return byPole.TryGetValue(pole.Id, out string? own) ? own : StringTable.ajD();
        }
        return pole.StatusOwn ?? StringTable.ajD();
    }

    // --- геометрия ------------------------------------------------------------------------------------------

    /// <summary>Оформляет состояние трассы: участки по пролётам, вершины на их границах, ширины и тип линии трассы,
    /// линии участков, крестики демонтажа и слои опор. Возвращает true, если в трассу добавлены вершины.</summary>
    public static bool Apply(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        // Every call rebuilds from scratch: marks recorded by the previous call are erased and
        // redrawn. This lets the method run again after any edit to the route, its spans or its
        // poles.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        Dictionary<string, string>? data = NzStore.Read(tr, pl);
        RouteInfo? rInfo = Drawing.ReadRoute(tr, routeId, s);
        // Without stored route data or readable route info, nothing is touched and false is
        // returned.
        if (data is null || rInfo is null) return false;
        List<SpanRecord> spans = Drawing.Spans(db, tr, routeId, s);
        var byPole = new Dictionary<ObjectId, string>();
        Spread(db, tr, s, routeId, byPole);

        // This first value of added only decides the early exit. It is true when the route, any
        // span or any pole has a status other than StringTable.ajD().
        bool added = rInfo.Status != StringTable.ajD() || spans.Any(sp => sp.Status != StringTable.ajD())
            || byPole.Values.Any(v => v != StringTable.ajD());
        // old holds the hex handles of the marks drawn by the previous call, separated by
        // semicolons.
        string old = data.GetValueOrDefault(StringTable.aJP()) ?? StringTable.GetString30();
        // ownWeight and ownDash record that an earlier call overrode the route's lineweight or
        // linetype. Keeping them lets the override be taken back once it is no longer needed.
        bool ownWeight = data.GetValueOrDefault(StringTable.bmu()) == StringTable.GetString13();
        bool ownDash = data.GetValueOrDefault(StringTable.bmt()) == StringTable.GetString13();
        // The early return happens only when nothing needs drawing, there are no previous marks or
        // overrides to undo, and HatchUsed finds no pole left on a status layer.
        if (!added && old.Length == 0 && !ownWeight && !ownDash && !HatchUsed(tr, byPole)) return false;
        if (!pl.IsWriteEnabled) pl.UpgradeOpen();

        // Projects the pole position, placed at the route's elevation, onto the polyline and
        // returns the distance from the route start to that point.
        double DistanceAlongRoute(PoleRecord pole)
            => pl.GetDistAtPoint(pl.GetClosestPointTo(new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation), false));

        // Gives a segment's width as the larger of its start and end widths.
        double VertexWidth(int i) => Math.Max(pl.GetStartWidthAt(i), pl.GetEndWidthAt(i));

        // прежние метки трассы удаляются
        foreach (string hx in old.Split(';', StringSplitOptions.RemoveEmptyEntries))
            if (long.TryParse(hx, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long v)
                && db.TryGetObjectId(new Handle(v), out ObjectId p) && !p.IsErased)
                tr.GetObject(p, OpenMode.ForWrite).Erase();

        // участки состояния по дуге: до первого пролёта — общее состояние трассы, после последнего — его состояние
        var raw = new List<(double A, double B, string Status)>();
        if (spans.Count == 0)
        {
            if (rInfo.Status != StringTable.ajD()) raw.Add((0, pl.Length, rInfo.Status));
        }
        else
        {
            // The stretch before the first span takes the route status only when it is longer than
            // s.ToUnits(0.2); a shorter head produces no stretch.
            double head = DistanceAlongRoute(spans[0].From);
            if (head > s.ToUnits(0.2) && rInfo.Status != StringTable.ajD()) raw.Add((0, head, rInfo.Status));
            foreach (SpanRecord sp in spans.Where(sp => sp.Status != StringTable.ajD()))
                raw.Add((DistanceAlongRoute(sp.From), DistanceAlongRoute(sp.To), sp.Status));
            // Whatever remains after the last span takes that span's status, under the same length
            // tolerance. Spans whose status is StringTable.ajD() produce no stretch anywhere.
            double tail = DistanceAlongRoute(spans[^1].To);
            if (pl.Length - tail > s.ToUnits(0.2) && spans[^1].Status != StringTable.ajD())
                raw.Add((tail, pl.Length, spans[^1].Status));
        }
        // Stretches are sorted by start, and same-status stretches that meet end to start within
        // 1e-6 are merged. For example, (0, 10, X) and (10, 25, X) become (0, 25, X), while
        // differing or overlapping stretches stay separate.
        var segs = new List<(double A, double B, string Status)>();
        foreach (var g in raw.OrderBy(x => x.A))
        {
            if (segs.Count > 0 && segs[^1].Status == g.Status && Math.Abs(segs[^1].B - g.A) < 1e-6)
                segs[^1] = (segs[^1].A, g.B, g.Status);
            else segs.Add(g);
        }
        // From here on, added only reports whether vertices were inserted, which is the method's
        // result.
        added = false;

        // на границе участка добавляется вершина, если рядом её ещё нет
        double tol = s.ToUnits(0.2);
        // Each distinct stretch boundary gets a vertex unless it lies within tol of a route end or
        // of an existing vertex. The new vertex goes after segment floor(parameter) and uses that
        // segment's start width on both sides. The scan over existing vertices repeats for each
        // boundary because every insertion shifts the indices.
        foreach (double d in segs.SelectMany(x => new[] { x.A, x.B }).Distinct())
        {
            if (d <= tol || d >= pl.Length - tol) continue;
            Point3d cand = pl.GetPointAtDist(d);
            bool exist = false;
            for (int i = 0; i < pl.NumberOfVertices && !exist; i++)
                exist = pl.GetPoint3dAt(i).DistanceTo(cand) <= tol;
            if (exist) continue;
            int sgm = (int)Math.Floor(pl.GetParameterAtPoint(cand));
            double w = pl.GetStartWidthAt(sgm);
            pl.AddVertexAt(sgm + 1, new Point2d(cand.X, cand.Y), 0, w, w);
            added = true;
        }

        // ширины сегментов запоминаются и обнуляются там, где лежат участки (при демонтаже — по всей трассе)
        bool hasInner = segs.Any(g => g.Status == StringTable.aDr());
        // scale converts paper millimetres into drawing units for the linetype scale and the cross
        // sizes.
        double scale = s.UnitsPerPaperMm;
        // Widths are saved after vertices are inserted but before they are zeroed, so the gap
        // polylines below can repeat them.
        var vertW = Enumerable.Range(0, pl.NumberOfVertices - 1).Select(VertexWidth).ToList();
        for (int i = 0; i < pl.NumberOfVertices - 1; i++)
        {
            // A segment is judged by the distance of its midpoint; vertices at 0, 10 and 30 give
            // midpoints 5 and 20. The width is zeroed when a stretch covers that midpoint, or on
            // every segment when any stretch has status StringTable.aDr().
            double mid = (pl.GetDistanceAtParameter(i) + pl.GetDistanceAtParameter(i + 1)) / 2;
            if (hasInner || segs.Any(x => x.A - 1e-6 <= mid && mid <= x.B + 1e-6))
            {
                pl.SetStartWidthAt(i, 0);
                pl.SetEndWidthAt(i, 0);
            }
        }
        // A route whose stored data contains key StringTable.aPC() keeps its own linetype and
        // lineweight. The data is read again here, after the earlier steps.
        bool customised = NzStore.Read(tr, pl) is { } look && look.ContainsKey(StringTable.aPC());
        // An aDr stretch gives the whole route the dash linetype at scale UnitsPerPaperMm times
        // RouteLtScale, turns Plinegen off and marks the override as own. When no such stretch
        // remains, an override made here goes back to ByLayer at scale 1.
        if (!customised)
        {
            if (hasInner)
            {
                ObjectId lt = DashLinetypeId(db, tr);
                if (pl.LinetypeId != lt) pl.LinetypeId = lt;
                if (Math.Abs(pl.LinetypeScale - scale * s.RouteLtScale) > 1e-12)
                    pl.LinetypeScale = scale * s.RouteLtScale;
                if (pl.Plinegen) pl.Plinegen = false;
                ownDash = true;
            }
            else if (ownDash)
            {
                pl.LinetypeId = db.ByLayerLinetype;
                pl.LinetypeScale = 1;
                ownDash = false;
            }
        }
        if (!customised)
        {
            // Any stretch sets lineweight 0 on the route and marks it as own. When none remain, an
            // own override returns to ByLayer.
            if (segs.Count > 0)
            {
                if (pl.LineWeight != LineWeight.LineWeight000) pl.LineWeight = LineWeight.LineWeight000;
                ownWeight = true;
            }
            else if (ownWeight)
            {
                pl.LineWeight = LineWeight.ByLayer;
                ownWeight = false;
            }
        }

        var space = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        var marks = new List<ObjectId>();

        // Appends the entity to the route's owner space and tags it in NzStore with kind
        // StringTable.aPa(), the route handle and the route id. It is also collected in marks so
        // its handle gets stored and it can be brought to the front.
        ObjectId AddRouteEntity(Entity e)
        {
            ObjectId id = space.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            NzStore.Write(tr, e, StringTable.aPa(), new Dictionary<string, string> { [StringTable.Text1033()] = pl.Handle.ToString() }, routeId);
            marks.Add(id);
            return id;
        }

        // при демонтаже промежутки между участками повторяются полилиниями с прежними ширинами
        if (hasInner)
        {
            // Because every width was zeroed, the uncovered gaps between stretches are redrawn.
            // cur walks the stretches in order. For example, stretches (10, 20) and (30, 40) on a
            // route 50 long leave gaps (0, 10), (20, 30) and (40, 50), provided each gap exceeds
            // tol.
            double cur = 0;
            var gaps = new List<(double A, double B)>();
            foreach (var g in segs)
            {
                if (g.A - cur > tol) gaps.Add((cur, g.A));
                cur = Math.Max(cur, g.B);
            }
            if (pl.Length - cur > tol) gaps.Add((cur, pl.Length));
            foreach (var (a, b) in gaps)
            {
                var poly = new Polyline { LayerId = pl.LayerId, Elevation = pl.Elevation };
                int n = 0;
                for (int i = 0; i < pl.NumberOfVertices; i++)
                {
                    double d = pl.GetDistanceAtParameter(i);
                    if (d < a - 1e-6 || d > b + 1e-6) continue;
                    // A gap polyline takes the route vertices inside [a, b]. A vertex keeps its
                    // saved segment width only when the next vertex is also inside the gap, so the
                    // gap's last vertex gets width 0.
                    double w = i < vertW.Count && pl.GetDistanceAtParameter(Math.Min(i + 1, pl.NumberOfVertices - 1)) <= b + 1e-6
                        ? vertW[i] : 0;
                    poly.AddVertexAt(n++, pl.GetPoint2dAt(i), 0, w, w);
                }
                // A gap that contains fewer than two route vertices yields no polyline, and the
                // unused object is disposed.
                if (n >= 2) AddRouteEntity(poly); else poly.Dispose();
            }
        }

        // каждый участок — полилиния из его вершин на слое своего состояния
        foreach (var (a, b, st) in segs)
        {
            // An aDr stretch goes on the layer from EnsureStyleLayer, and any other stretch on
            // layer StringTable.bMU(). Either way it gets zero widths and the route's linetype
            // scale.
            var poly = new Polyline
            {
                LayerId = st == StringTable.aDr() ? EnsureStyleLayer(db, tr)
                        : Drawing.EnsureLayer(db, tr, StringTable.bMU(), LayerColors.DefaultOf(StringTable.bMU(), 5)),
                Elevation = pl.Elevation, LinetypeScale = scale * s.RouteLtScale
            };
            int off = 0;
            // The vertices are the points at a and b plus every interior route vertex strictly
            // between them, so the stretch follows the route's bends.
            poly.AddVertexAt(off++, Pt(pl.GetPointAtDist(a)), 0, 0, 0);
            for (int i = 1; i < pl.NumberOfVertices - 1; i++)
            {
                double d = pl.GetDistanceAtParameter(i);
                if (d > a + 1e-6 && d < b - 1e-6) poly.AddVertexAt(off++, pl.GetPoint2dAt(i), 0, 0, 0);
            }
            poly.AddVertexAt(off, Pt(pl.GetPointAtDist(b)), 0, 0, 0);
            AddRouteEntity(poly);

            // Only aJm stretches get crosses. They sit at a + step/2, a + 3·step/2 and onward
            // while below b; with scale 1 and a stretch from 0 to 20, they fall at 4 and 12. Each
            // cross turns with the route direction at its point. The block's line ends lie 1 from
            // its origin, so scale CrossSizeMm·scale/2 makes each diagonal 2.5 paper millimetres
            // long.
            if (st == StringTable.aJm())
            {
                // крестики вдоль участка с шагом 8 мм бумаги, по направлению трассы
                ObjectId cid = EnsureCrossBlock(db, tr);
                double step = CrossStepMm * scale;
                for (double d = a + step / 2; d < b; d += step)
                {
                    Point3d pt = pl.GetPointAtDist(d);
                    Vector3d dir = pl.GetFirstDerivative(pt);
                    AddRouteEntity(new BlockReference(pt, cid)
                    {
                        Rotation = Math.Atan2(dir.Y, dir.X),
                        ScaleFactors = new Scale3d(CrossSizeMm * scale / 2),
                        LayerId = Drawing.EnsureLayer(db, tr, StringTable.bMV(), 1)
                    });
                }
            }
        }

        // опоры переносятся на слой своего состояния; на демонтируемой опоре ставится крестик
        foreach (var (id, st) in byPole)
        {
            // Only poles that are block references are moved to another layer, and byPole here
            // holds just the poles Spread reached on this route.
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference mark) continue;
            // Status StringTable.aDr() maps to layer StringTable.aJQ(), StringTable.aJm() maps to
            // StringTable.aJq(), and any other status maps to StringTable.bMu(). A missing layer
            // is created.
            string layer = st == StringTable.aDr() ? StringTable.aJQ()
                          : st == StringTable.aJm() ? StringTable.aJq() : StringTable.bMu();
            if (mark.Layer != layer)
            {
                if (!mark.IsWriteEnabled) mark.UpgradeOpen();
                mark.LayerId = Drawing.EnsureLayer(db, tr, layer, LayerColors.DefaultOf(layer, 7));
            }
            // The pole's cross is unrotated, and each arm reaches 1.1 pole diameters from the
            // centre. It is stored as a route mark, so the next call erases it.
            if (st == StringTable.aJm())
                AddRouteEntity(new BlockReference(mark.Position, EnsureCrossBlock(db, tr))
                {
                    Rotation = 0,
                    ScaleFactors = new Scale3d(s.ToUnits(s.PoleDiameterM) * 1.1),
                    LayerId = Drawing.EnsureLayer(db, tr, StringTable.bMV(), 1)
                });
        }
        if (marks.Count > 0)
        {
            // метки выводятся поверх
            var dt = (DrawOrderTable)tr.GetObject(space.DrawOrderTableId, OpenMode.ForWrite);
            dt.MoveToTop(new ObjectIdCollection(marks.ToArray()));
        }

        // Stores the new mark handles and the ownership flags, plus the text from
        // Drawing.VertsText when vertices were added. An empty mark list or a cleared flag removes
        // its key, so a later call can take the early exit.
        void WriteRouteData(Dictionary<string, string> d)
        {
            if (marks.Count > 0) d[StringTable.aJP()] = string.Join(StringTable.eu(), marks.Select(i => i.Handle.ToString()));
            else d.Remove(StringTable.aJP());
            if (ownWeight) d[StringTable.bmu()] = StringTable.GetString13(); else d.Remove(StringTable.bmu());
            if (ownDash) d[StringTable.bmt()] = StringTable.GetString13(); else d.Remove(StringTable.bmt());
            if (added) d[StringTable.CKq()] = Drawing.VertsText(pl);
        }

        Drawing.UpdateRouteData(tr, pl, WriteRouteData);
        return added;
    }

    private static Point2d Pt(Point3d p) => new(p.X, p.Y);

    // --- типы линий ---

    /// <summary>Штриховой тип линии трассы: штрих 4 мм, пробел 1,5 мм.</summary>
    public static ObjectId DashLinetypeId(Database db, Transaction tr)
        => EnsureLinetype(db, tr, StringTable.aJp(), StringTable.chT(), DashMm, GapMm);

    /// <summary>Тип линии рамки: штрих 10 мм, пробел 5 мм.</summary>
    public static ObjectId FrameLinetypeId(Database db, Transaction tr)
        => EnsureLinetype(db, tr, StringTable.bej(), StringTable.cht(), 10, 5);

    /// <summary>Тип линии карандаша: штрих 2,5 мм, пробел 1,25 мм.</summary>
    public static ObjectId PenLinetypeId(Database db, Transaction tr)
        => EnsureLinetype(db, tr, StringTable.bek(), StringTable.chU(), CrossSizeMm, CrossSizeMm / 2);

    /// <summary>
    /// An existing linetype with this name is returned as it is, without its pattern being checked.
    /// A new one has two elements, a dash of length on and a gap of length off. The gap is
    /// negative, and PatternLength is on plus off.
    /// </summary>
    private static ObjectId EnsureLinetype(Database db, Transaction tr, string name, string desc, double on, double off)
    {
        var lts = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
        if (lts.Has(name)) return lts[name];
        lts.UpgradeOpen();
        var ltr = new LinetypeTableRecord
        {
            Name = name, AsciiDescription = desc, PatternLength = on + off, NumDashes = 2
        };
        ltr.SetDashLengthAt(0, on);
        ltr.SetDashLengthAt(1, -off);
        ObjectId id = lts.Add(ltr);
        tr.AddNewlyCreatedDBObject(ltr, true);
        return id;
    }

    /// <summary>Слой существующей трассы; штриховой тип линии ему назначается один раз, после чего в словаре
    /// чертежа записывается маркер.</summary>
    private static ObjectId EnsureStyleLayer(Database db, Transaction tr)
    {
        // The marker Xrecord in the named objects dictionary means the dash linetype is attached
        // to this layer only on the first call per drawing. After that, changes to the layer's
        // linetype are kept. ResetDash attaches it without checking the marker.
        ObjectId id = Drawing.EnsureLayer(db, tr, StringTable.Pe(), LayerColors.DefaultOf(StringTable.Pe(), 5));
        var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (dict.Contains(StringTable.chu())) return id;
        AttachStyle(db, tr, id);
        dict.UpgradeOpen();
        var mark = new Xrecord
        {
            Data = new ResultBuffer(new TypedValue(1, StringTable.GetString13()))
        };
        dict.SetAt(StringTable.chu(), mark);
        tr.AddNewlyCreatedDBObject(mark, true);
        return id;
    }

    /// <summary>
    /// The layer is opened for write only when its linetype differs from the dash linetype.
    /// </summary>
    private static void AttachStyle(Database db, Transaction tr, ObjectId id)
    {
        var ltr = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
        ObjectId want = DashLinetypeId(db, tr);
        if (ltr.LinetypeObjectId == want) return;
        ltr.UpgradeOpen();
        ltr.LinetypeObjectId = want;
    }

    /// <summary>Штрихпунктирный тип линии: штрих 12 мм, пробел 1,5 мм, точка, пробел 1,5 мм.</summary>
    public static ObjectId DashDotLinetypeId(Database db, Transaction tr)
    {
        // The pattern is a 12 dash, a 1.5 gap, a zero-length dash drawn as a dot, and another 1.5
        // gap, which totals the PatternLength of 15.
        var lts = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
        if (lts.Has(StringTable.chV())) return lts[StringTable.chV()];
        lts.UpgradeOpen();
        var ltr = new LinetypeTableRecord
        {
            Name = StringTable.chV(), AsciiDescription = StringTable.chv(),
            PatternLength = 15, NumDashes = 4
        };
        ltr.SetDashLengthAt(0, 12);
        ltr.SetDashLengthAt(1, -1.5);
        ltr.SetDashLengthAt(2, 0);
        ltr.SetDashLengthAt(3, -1.5);
        ObjectId id = lts.Add(ltr);
        tr.AddNewlyCreatedDBObject(ltr, true);
        return id;
    }

    /// <summary>Тип линии по выбору: непрерывная, штриховая, штрихпунктирная или по имени. Пустой выбор или
    /// неизвестное имя — <c>null</c>.</summary>
    public static ObjectId? LinetypeOf(Database db, Transaction tr, string choice) => choice switch
    {
        "" => null,
        _ when choice == StringTable.CkR() => db.ContinuousLinetype,
        _ when choice == StringTable.chW() => DashLinetypeId(db, tr),
        _ when choice == StringTable.chw() => DashDotLinetypeId(db, tr),
        _ => ((LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead)).Has(choice) ? ((LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead))[choice] : null
    };

    /// <summary>Назначает слоям трасс выбранные типы линий; если выбор не найден, слой сохраняет свой тип.</summary>
    public static void ApplyLinetypes(Database db, Transaction tr, ProjectSettings s)
    {
        var lts = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        // Layers missing from the table are skipped. The fallback is the layer's current linetype,
        // so a choice that LinetypeOf cannot resolve leaves the layer unchanged.
        void ApplyLinetype(string layer, string choice, Func<ObjectId> fallback)
        {
            if (!lts.Has(layer)) return;
            ObjectId want = LinetypeOf(db, tr, choice) ?? fallback();
            var ltr = (LayerTableRecord)tr.GetObject(lts[layer], OpenMode.ForRead);
            if (ltr.LinetypeObjectId == want) return;
            ltr.UpgradeOpen();
            ltr.LinetypeObjectId = want;
        }
        ObjectId LinetypeIdOf(string l) => lts.Has(l) ? ((LayerTableRecord)tr.GetObject(lts[l], OpenMode.ForRead)).LinetypeObjectId : db.ContinuousLinetype;
        ObjectId NewRouteLinetypeId() => LinetypeIdOf(StringTable.Qy());
        ObjectId ExistingRouteLinetypeId() => LinetypeIdOf(StringTable.Pe());
        ObjectId DismantleRouteLinetypeId() => LinetypeIdOf(StringTable.bMU());
        // An empty choice means no override, so the layer is not touched here; ApplyLinetypeChoice
        // handles a choice that has been cleared.
        if (s.RouteLtNew.Length > 0) ApplyLinetype(StringTable.Qy(), s.RouteLtNew, NewRouteLinetypeId);
        if (s.RouteLtExisting.Length > 0) ApplyLinetype(StringTable.Pe(), s.RouteLtExisting, ExistingRouteLinetypeId);
        if (s.RouteLtDismantle.Length > 0) ApplyLinetype(StringTable.bMU(), s.RouteLtDismantle, DismantleRouteLinetypeId);
    }

    /// <summary>Снятый выбор возвращает слою тип по умолчанию; затем назначаются выбранные типы и пересчитываются
    /// ширины всех трасс.</summary>
    public static void ApplyLinetypeChoice(Database db, Transaction tr, ProjectSettings old, ProjectSettings s)
    {
        // Only choices that were set in old and are empty in s restore the layer's default
        // linetype. The new choices are then applied and widths recalculated for every route.
        if (old.RouteLtNew.Length > 0 && s.RouteLtNew.Length == 0) DefaultLinetype(db, tr, StringTable.Qy());
        if (old.RouteLtExisting.Length > 0 && s.RouteLtExisting.Length == 0) DefaultLinetype(db, tr, StringTable.Pe());
        if (old.RouteLtDismantle.Length > 0 && s.RouteLtDismantle.Length == 0) DefaultLinetype(db, tr, StringTable.bMU());
        ApplyLinetypes(db, tr, s);
        foreach (ObjectId id in Drawing.AllRoutes(db, tr)) Drawing.ApplyWidths(db, tr, id, s);
    }

    /// <summary>Тип линии слоя по умолчанию: непрерывный, у слоя существующей трассы — штриховой.</summary>
    public static void DefaultLinetype(Database db, Transaction tr, string layer)
    {
        // Layer StringTable.Pe() gets the dash linetype back through ResetDash. Any other layer
        // that exists gets the continuous linetype.
        if (layer == StringTable.Pe()) { ResetDash(db, tr); return; }
        var lts = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (!lts.Has(layer)) return;
        var ltr = (LayerTableRecord)tr.GetObject(lts[layer], OpenMode.ForRead);
        if (ltr.LinetypeObjectId == db.ContinuousLinetype) return;
        ltr.UpgradeOpen();
        ltr.LinetypeObjectId = db.ContinuousLinetype;
    }

    /// <summary>Возвращает слою существующей трассы штриховой тип линии.</summary>
    public static void ResetDash(Database db, Transaction tr)
    {
        var lts = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (!lts.Has(StringTable.Pe())) return;
        AttachStyle(db, tr, lts[StringTable.Pe()]);
    }

    /// <summary>Удаляет из пространства модели метки, ссылка которых на трассу потеряна.</summary>
    public static void Sweep(Database db, Transaction tr)
    {
        // Only model space is scanned. Entities of the two DxfNames checked, with NzStore kind
        // StringTable.aPa(), are the marks that Apply's AddRouteEntity creates.
        var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in space)
        {
            if (id.IsErased || id.ObjectClass.DxfName != StringTable.aaj() && id.ObjectClass.DxfName != StringTable.fn()) continue;
            DBObject e = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, e) != StringTable.aPa()) continue;
            ObjectId link = NzStore.ReadLink(tr, e);
            // A mark whose link is null, erased, invalid or from another database has lost its
            // route and is erased.
            if (!link.IsNull && !link.IsErased && link.IsValid && link.Database == db) continue;
            e.UpgradeOpen();
            e.Erase();
        }
    }

    /// <summary>Есть ли опора на слое демонтажа или состояния, чьё состояние — существующее.</summary>
    private static bool HatchUsed(Transaction tr, Dictionary<ObjectId, string> byPole)
    {
        // Returns true when a block reference pole sits on layer StringTable.aJQ() or
        // StringTable.aJq() while its status is StringTable.ajD(). Apply would move such a pole to
        // layer StringTable.bMu(), so it must not exit early.
        foreach (var pair in byPole)
            if (tr.GetObject(pair.Key, OpenMode.ForRead) is BlockReference &&
                (((Entity)tr.GetObject(pair.Key, OpenMode.ForRead)).Layer == StringTable.aJQ()
                 || ((Entity)tr.GetObject(pair.Key, OpenMode.ForRead)).Layer == StringTable.aJq())
                && pair.Value == StringTable.ajD())
                return true;
        return false;
    }

    /// <summary>Приводит к ByLayer цвет, вес и тип линии в блоке крестика и в метках трасс; возвращает число
    /// исправленных объектов.</summary>
    public static int MarksByLayer(Database db, Transaction tr)
    {
        // Each corrected entity is counted once, however many of its three properties changed.
        int n = 0;
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // The entities inside the cross block definition are reset first, which affects every
        // inserted cross at once.
        if (bt.Has(StringTable.CIS()))
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[StringTable.CIS()], OpenMode.ForRead))
            {
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                if (e.Color.IsByLayer && e.LineWeight == LineWeight.ByLayer && e.LinetypeId == db.ByLayerLinetype) continue;
                e.UpgradeOpen();
                e.ColorIndex = 256; // ByLayer
                e.LineWeight = LineWeight.ByLayer;
                e.LinetypeId = db.ByLayerLinetype;
                n++;
            }
        // Next come the marks listed in each route's stored handles. Unparsable handles, unknown
        // or erased objects and non-entities are skipped.
        foreach (ObjectId rid in Drawing.AllRoutes(db, tr))
        {
            var d = NzStore.Read(tr, tr.GetObject(rid, OpenMode.ForRead));
            if (d?.GetValueOrDefault(StringTable.aJP()) is not { Length: > 0 } hex) continue;
            foreach (string x in hex.Split(';'))
            {
                if (!long.TryParse(x, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long v)
                    || !db.TryGetObjectId(new Handle(v), out ObjectId id) || id.IsErased) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                if (e.Color.IsByLayer && e.LineWeight == LineWeight.ByLayer && e.LinetypeId == db.ByLayerLinetype) continue;
                e.UpgradeOpen();
                if (!e.Color.IsByLayer) e.ColorIndex = 256;
                if (e.LineWeight != LineWeight.ByLayer) e.LineWeight = LineWeight.ByLayer;
                if (e.LinetypeId != db.ByLayerLinetype) e.LinetypeId = db.ByLayerLinetype;
                n++;
            }
        }
        return n;
    }

    /// <summary>Блок крестика: две диагонали единичной длины; цвет, вес и тип линии — ByLayer.</summary>
    private static ObjectId EnsureCrossBlock(Database db, Transaction tr)
    {
        // An existing block with this name is reused as it is. A new block holds two lines
        // crossing at the origin with their ends 1 from it, on layer StringTable.GetString342(),
        // with ByLayer colour, lineweight and linetype.
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(StringTable.CIS())) return bt[StringTable.CIS()];
        bt.UpgradeOpen();
        var blk = new BlockTableRecord { Name = StringTable.CIS(), Origin = Point3d.Origin };
        ObjectId bid = bt.Add(blk);
        tr.AddNewlyCreatedDBObject(blk, true);
        foreach (Line l in new Line[]
        {
            new(new Point3d(-0.7071, -0.7071, 0), new Point3d(0.7071, 0.7071, 0)),
            new(new Point3d(-0.7071, 0.7071, 0), new Point3d(0.7071, -0.7071, 0))
        })
        {
            l.Layer = StringTable.GetString342();
            l.ColorIndex = 256;
            l.LineWeight = LineWeight.ByLayer;
            l.LinetypeId = db.ByLayerLinetype;
            blk.AppendEntity(l);
            tr.AddNewlyCreatedDBObject(l, true);
        }
        return bid;
    }

    // --- поля НУС ---------------------------------------------------------------------------------

    /// <summary>Задаёт состояние пролётов с <paramref name="from"/> по <paramref name="to"/> через поля опор: опора
    /// получает состояние, отличное от предыдущего, иначе поле пустует. У начальной опоры оно должно совпадать с общим
    /// состоянием трассы.</summary>
    public static void SetSpans(Database db, Transaction tr, ObjectId routeId, int from, int to, string status, ProjectSettings s)
    {
        // The method throws when the route cannot be read or has no spans.
        RouteInfo r = Drawing.ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException(StringTable.qK());
        List<SpanRecord> spans = Drawing.Spans(db, tr, routeId, s);
        // Spans with an index from `from` to `to`, both inclusive, take the new status; the others
        // keep their current one.
        string StatusWithOverride(SpanRecord sp, int i) => i < from || i > to ? sp.Status : status;
        if (spans.Count == 0) throw new InvalidOperationException(StringTable.chX());
        var parsed = spans.Select(StatusWithOverride).ToList();
        string prev = r.Status;
        // Each span's From pole stores a StatusAfter only when the span differs from the one
        // before, and null otherwise. With route status X and spans X, Y, Y, X, the start pole's
        // span must be X, and the next three poles get Y, null and X.
        for (int i = 0; i < spans.Count; i++)
        {
            PoleRecord pole = spans[i].From;
            if (pole.Id == r.StartPoleId)
            {
                // The start pole stores no value, so its span must equal the route status;
                // otherwise the method throws.
                if (parsed[i] != prev) throw new InvalidOperationException(StringTable.chx());
                continue;
            }
            string? own = parsed[i] != prev ? parsed[i] : null; // равное предыдущему — поле пустует
            // A pole is rewritten only when its stored value actually changes.
            if (pole.StatusAfter != own)
            {
                PoleRecord rec = Drawing.ReadPole(tr, pole.Id);
                rec.StatusAfter = own;
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), rec);
            }
            prev = parsed[i];
        }
    }

    /// <summary>Задаёт общее состояние трассы и сбрасывает поля состояния у её опор.</summary>
    public static void SetRoute(Database db, Transaction tr, ObjectId routeId, string status, ProjectSettings s)
    {
        // The route status is written under key StringTable.CKQ(). Then every pole returned by
        // OwnPolesOnRoute that has a StatusAfter is cleared, so their spans take the route status
        // again.
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
        Drawing.UpdateRouteData(tr, pl, d => d[StringTable.CKQ()] = status);
        foreach (var (pole, _) in Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s)
                                         .Where(x => x.Item1.StatusAfter is not null))
        {
            PoleRecord rec = pole;
            rec.StatusAfter = null;
            Drawing.WritePole(tr, (BlockReference)tr.GetObject(rec.Id, OpenMode.ForWrite), rec);
        }
    }
}
