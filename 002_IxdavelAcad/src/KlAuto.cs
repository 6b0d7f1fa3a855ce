/*
 * Finds where design lines cross other curves in the drawing and classifies each crossing with
 * substring rules matched against the curve's layer name. The rules come from a JSON file that is
 * read only once. Find checks every line, arc, polyline and spline in model space against all
 * design lines and proposes AutoCrossing entries with a catalogue variant. AlongLine runs a
 * similar scan for one line and reports hits by station in metres. Apply turns accepted proposals
 * into crossing marks through CrossingMarks and renumbers them at the end. Find and AlongLine call
 * LoadRules first, because their loops read _ignore.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Автоматический поиск пересечений проектных линий с чужими коммуникациями
/// по правилам, заданным для имён слоёв.</summary>
public static class KlAuto
{
    /// <summary>
    /// One rule entry. A rule matches a layer when any of its lowercase Contains pieces occurs in
    /// the lowercased layer name. Kind selects catalogue variants by TableName, Title falls back to
    /// Kind when it is empty, and Why is only filled for manual-check entries.
    /// </summary>
    private sealed class CrossingRule
    {
        public string[] Contains  = System.Array.Empty<string>();   // куски имени слоя
        public string   Kind      = StringTable.GetString30();
        public string   Title     = StringTable.GetString30();
        public string   Why       = StringTable.GetString30();
    }
    /// <summary>
    /// A null value means the rules are not loaded yet. LoadRules assigns the list before reading
    /// anything, so a missing or broken file is never read again.
    /// </summary>
    private static System.Collections.Generic.List<CrossingRule> _rules;    // правила по имени слоя
    private static System.Collections.Generic.List<CrossingRule> _manual;   // слои, требующие ручной проверки
    private static void LoadRules()
    {
        if (_rules != null) return;
        // Both lists are created before the try block. A missing file or bad JSON then leaves
        // empty lists instead of null, and HasRules and FindRule still work.
        _rules = new System.Collections.Generic.List<CrossingRule>(); _manual = new System.Collections.Generic.List<CrossingRule>();
        try
        {
            var path = System.IO.Path.Combine(App.RootDir, StringTable.GetString190(), StringTable.GetString107(), StringTable.AutoRulesFile());
            // No file means no rules at all. _rules is already non-null, so later calls return
            // early and do not look for the file again.
            if (!System.IO.File.Exists(path)) return;
            using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty(StringTable.Rules(), out var rl))
            {
                // EnumerateArray throws if the value is not an array. The catch below keeps
                // whatever entries were added before the failure.
                foreach (var e in rl.EnumerateArray())
                    _rules.Add(new CrossingRule { Contains = ReadContains(e), Kind = ReadString(e, StringTable.Kind()),
                                                Title = ReadString(e, StringTable.Title()) });
            }
            if (doc.RootElement.TryGetProperty(StringTable.Manual(), out var ml))
            {
                foreach (var e in ml.EnumerateArray())
                    _manual.Add(new CrossingRule { Contains = ReadContains(e), Why = ReadString(e, StringTable.Why()) });
            }
            // Ignore entries are lowercased and empty ones are dropped. This matches the
            // lowercased layer name tested in Find and AlongLine.
            if (doc.RootElement.TryGetProperty(StringTable.Ignore(), out var ig))
                _ignore = ig.EnumerateArray().Select(x => (x.GetString() ?? StringTable.GetString30()).ToLowerInvariant())
                            .Where(s => s.Length > 0).ToArray();
        }
        catch (System.Exception e) { ErrorLog.Note(e, StringTable.KlAutoTag(), StringTable.LoadRulesTag()); }
    }

    /// <summary>Есть ли правила в файле правил.</summary>
    public static bool HasRules { get { LoadRules(); return _rules.Count > 0; } }

    /// <summary>
    /// Returns the first rule in file order that has any matching piece, so order in the file
    /// decides ties. Example: for layer "Gas_Main", n = "gas_main" and a rule with piece "gas"
    /// matches. A rule with no pieces never matches.
    /// </summary>
    private static CrossingRule? FindRule(System.Collections.Generic.List<CrossingRule> rs, string layer)
    {
        var n = layer.ToLowerInvariant();
        return rs.FirstOrDefault(r => r.Contains.Any(c => n.Contains(c)));
    }

    /// <summary>Поиск пересечений во всём рисунке. manual - сообщения о встречах со слоями ручной проверки,
    /// unknown - слои без правила.</summary>
    public static System.Collections.Generic.List<AutoCrossing> Find(Database db, Transaction tr, ProjectSettings s,
        out System.Collections.Generic.List<string> manual, out System.Collections.Generic.List<string> unknown)
    {
        // Rules must be loaded before the loop reads _ignore, _rules and _manual.
        LoadRules();
        manual = new System.Collections.Generic.List<string>(); unknown = new System.Collections.Generic.List<string>();
        var res = new System.Collections.Generic.List<AutoCrossing>();
        var cat = CableLayout.Reference.Crossings;
        var lines = CableLayout.AllLines(db, tr);
        // The out lists are already assigned above, so this early exit returns empty results
        // without leaving them unassigned.
        if (cat == null || lines.Count == 0) return res;
        // s.ToUnits converts 1.5 into drawing units. Two points closer than this distance count as
        // the same crossing.
        var tol = s.ToUnits(1.5);
        var have = CrossingMarks.All(db, tr).Select(c => c.Position).ToList();   // что на рисунке уже есть
        // Caches layer names by LayerId, so each layer record is opened only once.
        var layerName = new System.Collections.Generic.Dictionary<ObjectId, string>();
        // Case-insensitive sorted sets remove repeated messages and give sorted output lists.
        var claimed = new System.Collections.Generic.SortedSet<string>(System.StringComparer.OrdinalIgnoreCase);
        var unfathomed = new System.Collections.Generic.SortedSet<string>(System.StringComparer.OrdinalIgnoreCase);
        // Полилинии линий и их габариты считаются один раз.
        var lineParts = lines.Select(l => (l, (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(l.Id, OpenMode.ForRead))).ToList();
        // If a line's extents cannot be computed, its entry is null and that line is skipped in
        // the inner loop.
        var lineExt   = lineParts.Select(t => { try { return (Extents3d?)t.Item2.GeometricExtents; } catch { return null; } }).ToList();
        // The XY plane is passed as the projection plane for IntersectWith, so curves at different
        // elevations still meet in plan. The points are then flattened to Z = 0.
        var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
        {
            // Filters on the DXF class name before opening the object, so other entity types are
            // never opened.
            var cl = id.ObjectClass.DxfName;
            if (cl != StringTable.DxfLine() && cl != StringTable.DxfArc() && cl != StringTable.DxfPolyline() &&
                cl != StringTable.DxfLwPolyline() && cl != StringTable.DxfSpline()) continue;
            if (!(tr.GetObject(id, OpenMode.ForRead) is Autodesk.AutoCAD.DatabaseServices.Curve cv)) continue;
            if (!layerName.TryGetValue(cv.LayerId, out var lay))
                layerName[cv.LayerId] = lay = ((LayerTableRecord)tr.GetObject(cv.LayerId, OpenMode.ForRead)).Name;
            var lowerLayer = lay.ToLowerInvariant();
            if (_ignore.Any(lowerLayer.Contains)) continue;
            // Skips curves that carry NzStore data. Checking IsNull first avoids reading when the
            // curve has no extension dictionary.
            if (!cv.ExtensionDictionary.IsNull && NzStore.Read(tr, cv) != null) continue;
            Extents3d ex; try { ex = cv.GeometricExtents; } catch { continue; }
            var rule = FindRule(_rules, lay);
            // Manual-check entries are consulted only when no regular rule matches, so a regular
            // rule always takes precedence.
            var mn = rule == null ? FindRule(_manual, lay) : null;
            for (int vi = 0; vi < lineParts.Count; vi++)
            {
                var pre = lineExt[vi];
                if (pre == null) continue;
                var pe = pre.Value;
                // A cheap bounding-box test rejects pairs whose extents cannot overlap before the
                // costly IntersectWith call.
                if (ex.MinPoint.X > pe.MaxPoint.X || ex.MaxPoint.X < pe.MinPoint.X ||
                    ex.MinPoint.Y > pe.MaxPoint.Y || ex.MaxPoint.Y < pe.MinPoint.Y) continue;
                var pts = new Point3dCollection();
                try { lineParts[vi].Item2.IntersectWith(cv, Intersect.OnBothOperands, plane, pts, System.IntPtr.Zero, System.IntPtr.Zero); }
                catch { continue; }
                foreach (Point3d pt in pts)
                {
                    // Curves with no rule produce no proposal. Each intersection point adds a
                    // manual-check message or the unknown layer, and the sets keep only one copy
                    // of each.
                    if (rule == null) { if (mn != null) claimed.Add(StringTable.GetString205() + lay + StringTable.ManualSeparator() + mn.Why); else unfathomed.Add(lay); continue; }
                    var pt2 = new Point3d(pt.X, pt.Y, 0);
                    if (have.Any(h => Distance2d(h, pt2) <= tol)) continue;       // пересечение уже принято
                    // Keeps one proposal per foreign curve near a point. Example: with tol 1.5,
                    // two points on the same curve 1.0 apart produce only the first proposal.
                    if (res.Any(r => r.ForeignId == id && Distance2d(r.Point, pt2) <= tol)) continue;   // одно на объект
                    var vs = cat.Variants.Where(v => v.TableName == rule.Kind).ToList();
                    // The rule's Kind has no catalogue variant, so the layer is reported as
                    // unknown instead.
                    if (vs.Count == 0) { unfathomed.Add(lay); continue; }
                    // With CrossingPipeFirst set, the first pipe variant is preferred, otherwise
                    // the first variant is used.
                    var v = s.CrossingPipeFirst ? vs.FirstOrDefault(p => p.Pipe) ?? vs[0] : vs[0];
                    res.Add(new AutoCrossing { LineId = lineParts[vi].l.Id, LineName = lineParts[vi].l.Name, Point = pt2, Layer = lay,
                        ForeignId = id, Kind = rule.Kind, Title = rule.Title.Length > 0 ? rule.Title : rule.Kind,
                        VariantKey = v.Key, VariantText = v.Title + (v.Pipe ? StringTable.PipeSuffix() : StringTable.NoPipeSuffix()), Pipe = v.Pipe });
                }
            }
        }
        manual = claimed.ToList(); unknown = unfathomed.ToList();
        // Sorts by line name in natural order (so "L2" comes before "L10"), then by layer.
        return res.OrderBy(r => r.LineName, Ixdavel.Core.Spec.NaturalComparer.Instance).ThenBy(r => r.Layer, System.StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Starts empty, so the ignore checks work even when the file is missing or has no ignore list.
    /// </summary>
    private static string[] _ignore = System.Array.Empty<string>();
    /// <summary>
    /// A missing "contains" property gives an empty array, and such a rule never matches any layer.
    /// </summary>
    internal static string[] ReadContains(System.Text.Json.JsonElement e) => e.TryGetProperty(StringTable.Contains(), out var c) ?
        c.EnumerateArray().Select(x => (x.GetString() ?? StringTable.GetString30()).ToLowerInvariant()).Where(s => s.Length > 0).ToArray()
        : System.Array.Empty<string>();
    /// <summary>
    /// A missing or null property gives the GetString30 default, which is the same default the
    /// CrossingRule fields start with.
    /// </summary>
    internal static string ReadString(System.Text.Json.JsonElement e, string k) => e.TryGetProperty(k, out var v) ? v.GetString() ?? StringTable.GetString30() : StringTable.GetString30();

    // ===================== пересечения вдоль выбранной линии =====================
    /// <summary>Пересечения, лежащие вдоль одной проектной линии.</summary>
    public sealed class LineHit
    {
        public string Layer { get; set; } = StringTable.GetString30();                  // инженерный слой
        public double StationM { get; set; }                                             // пикет, м от начала линии
        public string What  { get; set; } = StringTable.GetString30();                  // вид объекта
    }

    /// <summary>Пересечения выбранной линии с коммуникациями в заданном диапазоне пикетов;
    /// known - только слои, для которых есть правило.</summary>
    public static System.Collections.Generic.List<LineHit> AlongLine(Database db, Transaction tr,
        ProjectSettings s, ObjectId lineId, double fromM, double toM, bool known = true)
    {
        LoadRules();
        var hits = new System.Collections.Generic.List<LineHit>();
        var line = tr.GetObject(lineId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Polyline;
        if (line == null) return hits;
        // When MetersPerUnit is null, f = 1 and stations stay in drawing units. If the line's
        // extents fail, no hits are returned.
        double f = s.MetersPerUnit ?? 1; Extents3d lx; try { lx = line.GeometricExtents; } catch { return hits; }
        var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
        var layerName = new System.Collections.Generic.Dictionary<ObjectId, string>();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
        {
            // Skips the selected line itself, because it would intersect along its whole length.
            if (id == lineId) continue;
            var cl = id.ObjectClass.DxfName;
            if (cl != StringTable.DxfLine() && cl != StringTable.DxfArc() && cl != StringTable.DxfPolyline() && cl != StringTable.DxfLwPolyline() && cl != StringTable.DxfSpline()) continue;
            if (!(tr.GetObject(id, OpenMode.ForRead) is Autodesk.AutoCAD.DatabaseServices.Curve cv)) continue;
            if (!layerName.TryGetValue(cv.LayerId, out var layer))
                layerName[cv.LayerId] = layer = ((LayerTableRecord)tr.GetObject(cv.LayerId, OpenMode.ForRead)).Name;
            var lowerLayer = layer.ToLowerInvariant();
            if (_ignore.Any(lowerLayer.Contains)) continue;
            if (!cv.ExtensionDictionary.IsNull && NzStore.Read(tr, cv) != null) continue;   // своё — не дублируем
            var rule = FindRule(_rules, layer);
            var mn = rule == null ? FindRule(_manual, layer) : null;
            // With known = true, only layers that have a regular rule or a manual entry are
            // scanned. With false, unmatched layers are included and What takes the default value.
            if (known && rule == null && mn == null) continue;
            Extents3d ex; try { ex = cv.GeometricExtents; } catch { continue; }
            // Only the selected line's extents are compared, since this scan uses a single design
            // line.
            if (ex.MinPoint.X > lx.MaxPoint.X || ex.MaxPoint.X < lx.MinPoint.X ||
                ex.MinPoint.Y > lx.MaxPoint.Y || ex.MaxPoint.Y < lx.MinPoint.Y) continue;
            var pts = new Point3dCollection();
            try { line.IntersectWith(cv, Intersect.OnBothOperands, plane, pts, System.IntPtr.Zero, System.IntPtr.Zero); }
            catch { continue; }
            foreach (Point3d pt in pts)
            {
                // Station = distance along the line × f. Example: a point 250 units along the line
                // with f = 0.5 gives 125 m.
                double st = CableLayout.DistAt(line, new Point2d(pt.X, pt.Y)) * f;
                // A 0.01 slack keeps hits that fall on a range end despite rounding. Example: with
                // fromM = 100, a station of 99.995 is kept.
                if (st < fromM - 0.01 || st > toM + 0.01) continue;
                // Hits on the same layer within 0.3 m are merged. Hits on different layers at the
                // same station are all kept.
                if (hits.Any(h => h.Layer == layer && System.Math.Abs(h.StationM - st) < 0.3)) continue;
                hits.Add(new LineHit { StationM = st, Layer = layer,
                    What = rule != null ? (rule.Title.Length > 0 ? rule.Title : rule.Kind) : (mn?.Why ?? StringTable.GetString30()) });
            }
        }
        return hits.OrderBy(h => h.StationM).ToList();
    }

    /// <summary>
    /// Planar distance that ignores Z. Find compares it against tol.
    /// </summary>
    private static double Distance2d(Point3d a, Point3d b) => System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));


    /// <summary>Записывает принятые пересечения и перенумеровывает их.</summary>
    public static int Apply(Database db, Transaction tr, ProjectSettings s, System.Collections.Generic.IEnumerable<AutoCrossing> accepted)
    {
        // Counts the records written. The count is returned and controls renumbering.
        int n = 0;
        foreach (var a in accepted)
        {
            var c = new CrossingRecord { Position = a.Point, Number = CrossingMarks.NextNumber(db, tr),
                                         VariantKey = a.VariantKey, Title = a.Title, Pipe = a.Pipe };
            // Every line found at the point is attached. The line that produced the proposal is
            // added if LinesAt missed it.
            c.Lines.AddRange(CrossingMarks.LinesAt(db, tr, a.Point, s));
            if (!c.Lines.Contains(a.LineId)) c.Lines.Add(a.LineId);
            // Reserve is set only for pipe variants and is clamped at zero, so -2 becomes 0.
            if (c.Pipe) c.Reserve = System.Math.Max(0, a.Reserve);
            // The record is inserted before ApplyPipe and RefreshLeader are called on it.
            CrossingMarks.Insert(db, tr, c, s);
            CrossingMarks.ApplyPipe(db, tr, c, s);
            CrossingMarks.RefreshLeader(db, tr, c, s);
            n++;
        }
        // The numbers given during the loop are provisional. Renumbering runs once, and only if at
        // least one record was written.
        if (n > 0) CrossingMarks.Renumber(db, tr, s);
        return n;
    }
}
