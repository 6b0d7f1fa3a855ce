/*
 * Finds, erases and redraws the marks that annotate the spans between poles along a route
 * polyline, each mark tagged in its stored data with the span-mark type and the route's handle.
 * RedrawSpanMarks walks every route, and for those with a parsable stored offset it calls
 * DrawSpanDimensions, which opens a symbol-edit scope and runs DrawRouteSpans. DrawRouteSpans
 * first captures placements of existing text labels, then erases all old marks and draws new ones.
 * It draws angular dimensions at turns and at the head pole, then line-name or circuit labels.
 * Each span gets either a text label with its length or an aligned dimension, and the results are
 * recorded back into the route data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ixdavel.Acad;

using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Placement;
using StringTable = global::App.Text.StringTable;
public static partial class Drawing
{
    /// <summary>Живые пометки пролётов маршрута в пространстве: размеры и подписи с меткой маршрута.</summary>
    public static List<ObjectId> SpanMarks(Transaction tr, ObjectId spaceId, string routeHandle)
    {
        var ids = new List<ObjectId>();
        // Class descriptor used to test each entity's class against Dimension before the entity
        // itself is opened.
        var dimRx = RXObject.GetClass(typeof(Dimension));
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead))
        {
            // Only dimensions and the two label DXF classes can be span marks, so every other
            // entity is skipped without reading its stored data.
            if (id.IsErased || !(id.ObjectClass.IsDerivedFrom(dimRx) || id.ObjectClass.DxfName == StringTable.LabelDxfName() || id.ObjectClass.DxfName == StringTable.AltLabelDxfName())) continue;
            // A null result means the entity carries no stored data and is not collected.
            var d = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
            // Both the stored type and the stored route handle must match, so marks of other
            // routes in the same space are left out.
            if (d != null && d.GetValueOrDefault(StringTable.TypeKey()) == StringTable.SpanMarkType() && d.GetValueOrDefault(StringTable.Text1033()) == routeHandle) ids.Add(id);
        }
        return ids;
    }

    /// <summary>Перерисовывает пометки пролётов всех маршрутов, у которых сохранено смещение.
    /// Возвращает число перерисованных маршрутов.</summary>
    public static int RedrawSpanMarks(Database db, Transaction tr, ProjectSettings s)
    {
        int drawn = 0;
        foreach (ObjectId pl in AllRoutes(db, tr))
        {
            var d = NzStore.Read(tr, tr.GetObject(pl, OpenMode.ForRead));
            // A missing data record yields a null string, which fails the parse, so the route is
            // skipped. The parse is culture-invariant, matching how numbers are written with
            // FormatNumber.
            if (double.TryParse(d?.GetValueOrDefault(StringTable.SignedOffsetKey()), NumberStyles.Float, CultureInfo.InvariantCulture, out var rawSignedOffset))
            {
                DrawSpanDimensions(db, tr, pl, s, rawSignedOffset);
                drawn++;
            }
        }
        // Counts routes redrawn, not marks drawn.
        return drawn;
    }

    /// <summary>
    /// The numeric part always uses the span-length format; only the suffix switches on the meters
    /// setting.
    /// </summary>
    public static string SpanLabelText(double lengthM, ProjectSettings s)
        => App.Num(lengthM, StringTable.SpanLengthFormat()) + (s.SpanLabelMeters ? StringTable.MetersSuffix() : StringTable.GetString30());

    /// <summary>Пометки пролётов между опорами маршрута: размер или текст длины, углы поворотов и ответвления, имя линии.</summary>
    public static int DrawSpanDimensions(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, double signedOffset)
    {
        // The scope returned here stays open until this method returns, so every mark drawn by
        // DrawRouteSpans falls inside it.
        using var _ = SymbolEdits.Program();
        return DrawRouteSpans(db, tr, routeId, s, signedOffset);
    }

    static int DrawRouteSpans(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, double signedOffset)
    {
        // The writer carries the shared drawing state (space, layer, style, pole list, hidden
        // keys, count) used by every branch below.
        var w = new RouteDimensionWriter { Settings = s, Database = db, Transaction = tr, signedOffset = signedOffset };
        var route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        w.routeHandle = route.Handle.ToString();
        w.hidden = SymbolEdits.Hidden(db, tr);
        w.space = (BlockTableRecord)tr.GetObject(route.OwnerId, OpenMode.ForWrite);
        // Poles ordered along the route; span i runs from pole i to pole i+1, so n poles give n-1
        // spans.
        w.PoleOffsets = PolesOnRoute(db, tr, route, s);
        // Maps a span key to the along/normal offsets of a label that already exists, so a redraw
        // can put the new label back where the old one stood.
        var labelTexts = new Dictionary<string, (double Along, double Normal)>();
        if (s.SpanLabels)
            foreach (var id in SpanMarks(tr, route.OwnerId, w.routeHandle))
            {
                var t = tr.GetObject(id, OpenMode.ForRead) as MText;
                if (t == null) continue;
                var d = NzStore.Read(tr, t);
                // Placements are captured only for marks whose manual-key value differs from that
                // marker. Capture must happen before the erase loop below, because these MText
                // objects are erased there.
                if (d?.GetValueOrDefault(StringTable.ManualKey()) != StringTable.GetString13())
                    if (ComputeSpanLabelPlacement(tr, t, w.PoleOffsets, s, route) is { } transform)
                        labelTexts[transform.Item1] = (transform.Item2, transform.Item3);
            }
        foreach (var id in SpanMarks(tr, route.OwnerId, w.routeHandle))
            tr.GetObject(id, OpenMode.ForWrite).Erase();
        // Collected only after the old marks are erased.
        _spanTexts = CollectLabelAnchors(db, tr, s.ToUnits(s.TextHeightM), route);
        w.dimStyle = Labels.EnsureDimStyle(tr, db, s);
        w.layer = EnsureLayer(db, tr, StringTable.SpanLayerName(), 8);
        w.count = 0;
        // Drawing units per meter default to 1 when unset; a 45-unit span at 0.5 m per unit is
        // labelled as 22.5 m.
        var mpu = s.MetersPerUnit ?? 1.0;
        // Example: text height 2.5 units and offset -4 give max(7.5, 4) = 7.5.
        w.ArmLength = Math.Max(3.0 * s.ToUnits(s.TextHeightM), Math.Abs(signedOffset));
        // Interior poles only: n poles give n-2 turn-angle dimensions, each between the incoming
        // and outgoing span directions.
        for (int i = 1; i < w.PoleOffsets.Count - 1; i++)
        {
            var prev = w.PoleOffsets[i - 1].Item1.Position;
            var at = w.PoleOffsets[i].Item1.Position;
            var next = w.PoleOffsets[i + 1].Item1.Position;
            w.AddAngularDimension(at, at - prev, next - at, w.PoleOffsets[i].Item1);
        }
        var routeInfo = ReadRoute(tr, routeId, s);
        // The head-pole angle needs a start pole on another route and at least one span on this
        // route.
        if (routeInfo != null && !routeInfo.StartPoleId.IsNull && w.PoleOffsets.Count >= 2)
        {
            w.head = ReadPole(tr, routeInfo.StartPoleId);
            if (w.head != null && !w.head.RouteId.IsNull && !w.head.RouteId.IsErased
                && tr.GetObject(w.head.RouteId, OpenMode.ForRead) is Polyline headRoute && headRoute.NumberOfVertices >= 2)
            {
                var headMpu = s.MetersPerUnit ?? 1.0;
                // Parent-route vertices and the head position are both scaled to meters so the
                // projection and tolerance below work in meters; the directions taken from them
                // keep the same orientation as in drawing units.
                var verts = VerticesM(headRoute, headMpu);
                var headPt = new Pt(w.head.Position.X * headMpu, w.head.Position.Y * headMpu);
                var projection = default((int, double, double));
                RouteEditPlanner.Project(verts, headPt, out projection);
                var dirs = new List<Vector3d>();
                int vi = RouteEditPlanner.NearestVertex(verts, headPt, OnRouteToleranceM);
                // Near a vertex, the trunk directions point back and forward to the neighbouring
                // vertices; vertex 0 or the last vertex contributes only one direction.
                if (vi >= 0)
                {
                    if (vi > 0) dirs.Add(new Vector3d(verts[vi - 1].X - verts[vi].X, verts[vi - 1].Y - verts[vi].Y, 0));
                    if (vi < verts.Count - 1) dirs.Add(new Vector3d(verts[vi + 1].X - verts[vi].X, verts[vi + 1].Y - verts[vi].Y, 0));
                }
                else
                {
                    // Off any vertex, the head lies on segment Item1 of the projection, so the
                    // trunk runs both ways along that segment.
                    var va = verts[projection.Item1];
                    var vb = verts[projection.Item1 + 1];
                    dirs.Add(new Vector3d(vb.X - va.X, vb.Y - va.Y, 0));
                    dirs.Add(new Vector3d(va.X - vb.X, va.Y - vb.Y, 0));
                }
                // The first pole on this route that is not the head sets the branch direction.
                var branchPole = w.PoleOffsets.FirstOrDefault(w.IsNotHead).Item1;
                if (branchPole != null)
                {
                    var angle = new BranchAngleSelector { branchDir = branchPole.Position - w.head.Position };
                    // Zero-length directions are dropped. The trunk direction with the smallest
                    // angle to the branch is dimensioned, and a default vector has zero length and
                    // fails the check below.
                    var trunkDir = dirs.Where(DelegateCache.HasLength ??= DelegateCache.Instance.VectorHasLength).OrderBy(angle.AngleToBranch).FirstOrDefault();
                    if (trunkDir.Length > 1e-9)
                        w.AddAngularDimension(w.head.Position, trunkDir, angle.branchDir, w.head);
                }
            }
        }
        // An empty line name disables name slots in the next line.
        var lineName = s.LineNameSpans == StringTable.LineNameSpansOff() ? StringTable.GetString30() : ResolveLineName(db, tr, routeId, s, 0);
        var labelSlots = lineName.Length == 0 ? new HashSet<int>() : FindLabelSlots(db, tr, route, w.PoleOffsets, routeId, s);
        var circuitTexts = new Dictionary<int, string>();
        w.routeR = ReadRoute(tr, routeId, s);
        if (w.routeR != null && !w.routeR.ServiceBranch && s.LineNameSpans != StringTable.LineNameSpansOff())
        {
            var spans = new SpanLabelSet { DimensionWriter = w };
            spans.recs = Spans(db, tr, routeId, s);
            var labels = new CircuitLabelSelector { Parent = spans };
            for (labels.Index = 0; labels.Index < w.PoleOffsets.Count - 1; labels.Index++)
            {
                var key = spans.WireTextAt(labels.Index);
                // Only the first span can be labelled through being fed by one of these four
                // checks.
                var fed = labels.Index == 0 && (FeedChecks.IsFed(db, tr, w.routeR, s) || !w.routeR.StartPoleId.IsNull || FeedChecks.FeederTp(db, tr, w.routeR, s) != null || CableLayout.FedOverhead(db, tr, routeId, s));
                // A later span is labelled where its wire text is non-empty and differs from the
                // previous span's non-empty wire text, so each run of identical wire text gets one
                // label at its start.
                if (key.Length > 0 && (fed || labels.Index > 0 && spans.WireTextAt(labels.Index - 1).Length > 0 && spans.WireTextAt(labels.Index - 1) != key))
                {
                    var text = w.routeR.Circuits.Count > 1
                        ? string.Join(StringTable.CircuitSeparator(), w.routeR.Circuits.Select(labels.CircuitLabel))
                        : (lineName.Length == 0 ? key : lineName + StringTable.GetString53() + key);
                    // Bounds check on the span records, because their count may differ from the
                    // pole-pair count.
                    if (labels.Index < spans.recs.Count && spans.recs[labels.Index].Status == StringTable.OpenSpanStatus()) text += StringTable.OpenSpanSuffix();
                    circuitTexts[labels.Index] = text;
                    labelSlots.Add(labels.Index);
                }
            }
        }
        for (int i = 0; i < w.PoleOffsets.Count - 1; i++)
        {
            var a = w.PoleOffsets[i].Item1.Position;
            var b = w.PoleOffsets[i + 1].Item1.Position;
            var d = b - a;
            // Coincident poles give no direction, so such a span gets no mark and no label.
            if (d.Length < 1e-9) continue;
            var mid = a + d * 0.5;
            var cin = PolePairKey(w.PoleOffsets[i].Item1, w.PoleOffsets[i + 1].Item1);
            if (labelSlots.Contains(i) && !w.IsHiddenKey(StringTable.LineNameHiddenKey(), cin))
            {
                var dir = d.GetNormal();
                var left = LeftNormal(d);
                // The parameter is floored and clamped to 0…NumberOfVertices-2 so the width
                // queries get a valid segment. Example: parameter 3.7 on a 4-vertex polyline gives
                // floor 3, clamped to 2.
                int seg = Math.Min(route.NumberOfVertices - 2, Math.Max(0, (int)Math.Floor(route.GetParameterAtPoint(route.GetClosestPointTo(new Point3d(mid.X, mid.Y, route.Elevation), false)))));
                var offset = SpanLabelOffset(s, Math.Max(route.GetStartWidthAt(seg), route.GetEndWidthAt(seg)));
                var name = circuitTexts.TryGetValue(i, out var circuitText) ? circuitText : lineName;
                // Circuit text that does not fit becomes a leader note. Example: text width 20 and
                // height 2.5 give 25, which exceeds a 22-unit span.
                if (circuitTexts.ContainsKey(i) && MeasureTextWidth(name, s.ToUnits(s.TextHeightM)) + 2.0 * s.ToUnits(s.TextHeightM) > d.Length)
                {
                    AddLeaderNote(db, tr, w.space, w.layer, name, mid, left * (signedOffset < 0 ? 1 : -1), w.routeHandle, s, cin);
                    pendingName = null;
                }
                else
                    pendingName = (i, name, mid, dir, left, offset);
            }
            else
                pendingName = null;
            // With span marks hidden for this span, only the pending name is drawn, on the offset
            // side.
            if (w.IsHiddenKey(StringTable.SpanMarkType(), cin))
            {
                if (pendingName is { } pend)
                {
                    var mt = AcadTools.DrawingMath.WithTextAngle(new MText
                    {
                        Contents = pend.Item2,
                        TextHeight = s.ToUnits(s.TextHeightM),
                        Attachment = AttachmentPoint.MiddleCenter,
                        Location = mid,
                    }, VectorMeasure(d, AcadTools.DrawingMath.GetViewAngle(db)));
                    // The temporary MText only supplies angle and size to PlaceSpanLabel and is
                    // disposed rather than added to the drawing.
                    PlaceSpanLabel(db, tr, w.space, w.layer, mt, pend.Item2, mid, pend.Item4, pend.Item5 * ((signedOffset < 0 ? -1 : 1) * pend.Item6), d.Length, w.routeHandle, s, cin);
                    mt.Dispose();
                }
            }
            else if (s.SpanLabels)
            {
                var placement = new LabelPlacement();
                var angle = AcadTools.DrawingMath.AlignAngleToVector(d, AcadTools.DrawingMath.GetViewAngle(db));
                var onRoute = new Point3d(mid.X, mid.Y, route.Elevation);
                int seg = Math.Min(route.NumberOfVertices - 2, Math.Max(0, (int)Math.Floor(route.GetParameterAtPoint(route.GetClosestPointTo(onRoute, false)))));
                var side = SpanLabelOffset(s, Math.Max(route.GetStartWidthAt(seg), route.GetEndWidthAt(seg))) * (signedOffset < 0 ? -1 : 1);
                // The length label sits on the same side of the span as the signed offset, pushed
                // out by the segment's widest end.
                placement.text = AcadTools.DrawingMath.WithTextAngle(new MText { Contents = SpanLabelText(d.Length * mpu, s), TextHeight = s.ToUnits(s.TextHeightM), TextStyleId = Labels.EnsureTextStyle(tr, db), Attachment = AttachmentPoint.MiddleCenter, Location = mid + LeftNormal(d) * side, LayerId = w.layer }, angle);
                placement.text.BackgroundFill = true;
                placement.text.UseBackgroundColor = true;
                placement.text.BackgroundScaleFactor = 1.2;
                w.space.AppendEntity(placement.text);
                tr.AddNewlyCreatedDBObject(placement.text, true);
                var unit = d.GetNormal();
                var leftn = LeftNormal(d);
                var p = new Dictionary<string, string> { [StringTable.Text1033()] = w.routeHandle, [StringTable.SpanKey()] = cin, [StringTable.MidXKey()] = FormatNumber(mid.X), [StringTable.MidYKey()] = FormatNumber(mid.Y), [StringTable.DirXKey()] = FormatNumber(unit.X), [StringTable.DirYKey()] = FormatNumber(unit.Y) };
                if (labelTexts.TryGetValue(cin, out var lab))
                {
                    // A label captured before the erase keeps its along/normal offsets and is
                    // flagged as placed.
                    placement.text.Location = mid + unit * lab.Along + leftn * lab.Normal;
                    p[StringTable.PlacedKey()] = StringTable.GetString13();
                }
                else
                {
                    // When no free spot is found, the pole numbers of the span are noted and the
                    // label falls back to its default offset from the midpoint.
                    var moved = FindFreeSpot(db, tr, placement.text, mid, unit, leftn * side, d.Length);
                    if (moved is null) SpanLabelNotes.Add($"{StringTable.SpanNotePrefix()}{w.PoleOffsets[i].Item1.Number}{StringTable.SpanNoteSeparator()}{w.PoleOffsets[i + 1].Item1.Number}{StringTable.SpanNoteSuffix()}");
                    placement.text.Location = moved ?? mid + leftn * side;
                }
                var boxes = GetSpanTexts(db, tr);
                // The label's own stale box is replaced by its current corners so later placements
                // in this loop avoid it.
                boxes.RemoveAll(placement.IsOwnText);
                boxes.Add((placement.text.ObjectId, GetTextCorners(placement.text, 0)));
                if (pendingName is { } pr)
                {
                    // The name goes opposite to the side where the length label actually landed,
                    // and keeps the label's position along the span.
                    var sign = (placement.text.Location - mid).DotProduct(pr.Item5) >= 0 ? 1 : -1;
                    var along2 = (placement.text.Location - mid).DotProduct(pr.Item4);
                    // If the name cannot be placed, it is appended to the length label's contents
                    // instead.
                    if (PlaceSpanLabel(db, tr, w.space, w.layer, placement.text, pr.Item2, mid + pr.Item4 * along2, pr.Item4, pr.Item5 * (-sign * pr.Item6), d.Length, w.routeHandle, s, cin) == null)
                        placement.text.Contents = placement.text.Contents + StringTable.GetString313() + FontSafe.Clean(pr.Item2);
                    // The box is refreshed again because the contents may have grown.
                    boxes.RemoveAll(placement.IsOwnTextId);
                    boxes.Add((placement.text.ObjectId, GetTextCorners(placement.text, 0)));
                }
                // The final label location is stored with the midpoint and direction recorded
                // above.
                p[StringTable.LabelXKey()] = FormatNumber(placement.text.Location.X);
                p[StringTable.LabelYKey()] = FormatNumber(placement.text.Location.Y);
                NzStore.Write(tr, placement.text, StringTable.SpanMarkType(), p);
                w.count++;
            }
            else
            {
                // The dimension line is offset from the span by the signed offset, so its sign
                // chooses the side.
                var dim = new AlignedDimension(a, b, mid + LeftNormal(d) * signedOffset, StringTable.GetString30(), w.dimStyle);
                dim.SetDatabaseDefaults(db);
                dim.DimensionStyle = w.dimStyle;
                dim.Dimtfill = 1; // подложка под текстом цвета фона
                dim.LayerId = w.layer;
                w.space.AppendEntity(dim); tr.AddNewlyCreatedDBObject(dim, true);
                NzStore.Write(tr, dim, StringTable.SpanMarkType(), new() { [StringTable.Text1033()] = w.routeHandle, [StringTable.SpanKey()] = cin });
                if (pendingName is { } p0)
                {
                    var mt = AcadTools.DrawingMath.WithTextAngle(new MText
                    {
                        Contents = p0.Item2,
                        TextHeight = s.ToUnits(s.TextHeightM),
                        Attachment = AttachmentPoint.MiddleCenter,
                        Location = mid,
                    }, VectorMeasure(d, AcadTools.DrawingMath.GetViewAngle(db)));
                    // Here the name goes opposite the dimension's side.
                    PlaceSpanLabel(db, tr, w.space, w.layer, mt, p0.Item2, mid, p0.Item4, p0.Item5 * (-(signedOffset < 0 ? -1 : 1) * p0.Item6), d.Length, w.routeHandle, s, cin);
                    mt.Dispose();
                }
                w.count++;
            }
        }
        // Route data is updated through the writer's offset-tag callback after all marks are
        // drawn.
        UpdateRouteData(tr, route, w.AddSignedOffsetTag);
        return w.count;
    }

    /// <summary>Перпендикуляр, смотрящий влево по ходу линии, в плоскости чертежа.</summary>
    public static Vector3d LeftNormal(Vector3d dir) => new Vector3d(-dir.Y, dir.X, 0).GetNormal();

    /// <summary>
    /// Text angle for a vector, with the view angle defaulting to 0.
    /// </summary>
    static double VectorMeasure(Vector3d x, double y = 0) => AcadTools.DrawingMath.AlignAngleToVector(x, y);
}
