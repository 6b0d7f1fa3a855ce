/*
 * Plans fillets for the sharp bends of cable-route polylines, rewrites those polylines, and builds
 * the obstacle and depth data of a crossing profile. RunFillet collects the picked polylines and
 * plans them in a read transaction with PlanFillets. PlanFillets works in meters, finds
 * straight-segment kinks, takes the bend radius from the cable reference and leaves out kinks that
 * lie on shared trench pieces. RunFillet then reports each line through DescribeFillet, asks for
 * confirmation and swaps the vertices in a second transaction. BuildProfile fills ProfileData from
 * CountLineObstacles and the plan crossings, both named through ClassifyObstacle and kept apart by
 * at least 0.01 m, and then finishes depths with ApplyDepthRules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;
using AcGeom = Autodesk.AutoCAD.Geometry;
using GkLine  = Ixdavel.Core.Kl.CableLinePlanner;
using TextTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    /// <summary>Команды AutoCAD.</summary>
    public partial class Commands
    {
        /// <summary>Скругление изломов кабельных линий: для каждой линии с 3+ вершинами — радиус, вершины в траншее и новые вершины.</summary>
        private static List<BendState> PlanFillets(Database db, Transaction tr, ProjectSettings s, ICollection<ObjectId> only)
        {
            var plan = CableLayout.Plan(db, tr, s);
            var reference = CableLayout.Reference;
            // Factor from drawing units to meters; when the setting is missing, coordinates are
            // taken as meters already.
            var f = s.MetersPerUnit ?? 1.0;
            var result = new List<BendState>();

            // A vertex is a kink only when both segments meeting at it are straight (the bulge at
            // a belongs to segment a–b, the one at b to b–c) and the turn exceeds 1e-3 rad.
            // Atan2(cross, dot) gives the signed turn, e.g. a(0,0), b(1,0), c(1,1) gives cross 1
            // and dot 0, so π/2 and a kink; collinear points give 0.
            static bool IsKink(List<RouteVertex> verts, int i)
            {
                var a = verts[i - 1];
                var b = verts[i];
                var c = verts[i + 1];
                if (Math.Abs(a.Bulge) > 1e-9 || Math.Abs(b.Bulge) > 1e-9) return false;
                double ux = b.X - a.X, uy = b.Y - a.Y, vx = c.X - b.X, vy = c.Y - b.Y;
                return Math.Abs(Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy)) > 1e-3;
            }

            // A null filter plans every line; natural name order keeps the report order stable.
            foreach (var line in plan.Lines.Where(l => only == null || only.Contains(l.Id))
                         .OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance))
            {
                if (!(tr.GetObject(line.Id, OpenMode.ForRead) is Polyline pl) || pl.NumberOfVertices < 3) continue;

                var verts = new List<RouteVertex>();
                for (int i = 0; i < pl.NumberOfVertices; i++)
                {
                    var p = pl.GetPoint2dAt(i);
                    // Coordinates are scaled to meters; bulge is a ratio and is copied unchanged.
                    verts.Add(new RouteVertex { X = p.X * f, Y = p.Y * f, Bulge = pl.GetBulgeAt(i) });
                }
                // Only interior vertices can be kinks; indices here are zero-based and become
                // one-based (i + 1) in every list shown to the user.
                var kinks = Enumerable.Range(1, verts.Count - 2).Where(i => IsKink(verts, i)).ToList();
                // Lines without kinks are not added to the result at all.
                if (kinks.Count == 0) continue;

                var cable = reference.Cable(line.Mark);
                // The state is added before the radius is known, so a line without a radius still
                // appears in the report.
                var state = new BendState { Line = line, Cable = line.CableOne(reference), Source = cable?.BendRadiusSource ?? "" };
                result.Add(state);

                // With no reference cable or no minimum radius for this section and core count,
                // every kink is reported as tight and RadiusM is not assigned, which
                // DescribeFillet detects by RadiusM <= 0.
                if (!(cable?.MinBendRadiusM(line.Section, line.Cores) is { } radius))
                {
                    state.Tight.AddRange(kinks.Select(i => i + 1));
                    continue;
                }
                // Rounds the radius up to whole centimeters, e.g. 1.201 → 120.1 → 121 → 1.21; the
                // 1e-9 keeps an exact 1.20 from becoming 1.21.
                state.RadiusM = Math.Ceiling(radius * 100 - 1e-9) / 100;

                // Only layout pieces with Shared set count as trench; a line with no layout has
                // none.
                var pieces = plan.Layout.TryGetValue(line.Id, out var layout)
                    ? layout.Pieces.Where(piece => piece.Shared != null).ToList()
                    : new List<LinePiece>();
                var free = new HashSet<int>();
                foreach (var k in kinks)
                {
                    // For a polyline, parameter k is vertex k, so this is the distance along the
                    // line to the kink, in meters after scaling; kinks within a trench piece,
                    // bounds included, are kept out of the free set and not filleted.
                    var station = pl.GetDistanceAtParameter(k) * f;
                    if (pieces.Any(piece => station >= piece.FromM && station <= piece.ToM))
                        state.InTrench.Add(k + 1);
                    else
                        free.Add(k);
                }

                List<int> done = null, tight = null;
                // Fillet gets only the free kinks; done and tight come back as zero-based indices.
                state.New = GkLine.Fillet(verts, state.RadiusM, out done, out tight, free);
                state.Done.AddRange(done.Select(i => i + 1));
                // Tight indices are filtered to free kinks so that a trench kink is not listed
                // twice.
                state.Tight.AddRange(tight.Where(free.Contains).Select(i => i + 1));
            }
            return result;
        }

        /// <summary>Строка отчёта о скруглении одной линии.</summary>
        private static string DescribeFillet(BendState state)
        {
            var parts = new List<string>();
            // Without a radius the line gets a single entry listing all its kinks as tight.
            if (state.RadiusM <= 0)
                return $"{state.Line.Name}{TextTable.Text710()}{state.Cable}{TextTable.Text6865()}{DescribeIdList(state.Tight)}{TextTable.Text371()}";

            if (state.Done.Count > 0)
                parts.Add($"{TextTable.Text6866()}{state.Done.Count}{TextTable.Text710()}{DescribeIdList(state.Done)}{TextTable.Text371()}");
            if (state.Tight.Count > 0)
                parts.Add(TextTable.Text6867() + DescribeIdList(state.Tight) + TextTable.Text6868());
            if (state.InTrench.Count > 0)
                parts.Add(TextTable.Text6869() + DescribeIdList(state.InTrench) + TextTable.Text6870());

            // The reference source of the radius is appended only when it is non-empty; the part
            // entries follow the head in order done, tight, in trench.
            var head = $"{state.Line.Name}{TextTable.Text710()}{state.Cable}{TextTable.Text6871()}{App.Num(state.RadiusM, TextTable.Text2051())}{TextTable.Text1912()}"
                     + (state.Source.Length > 0 ? TextTable.Text710() + state.Source + TextTable.Text371() : "")
                     + TextTable.Text1342();
            return head + string.Join(TextTable.Text525(), parts);
        }

        [CommandMethod("NZ_KL_SKRUGLIT", CommandFlags.UsePickSet)]
        public void KlFillet()
        {
            ErrorLog.Run("Скруглить", RunFillet);
        }

        private void RunFillet()
        {
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var s  = ProjectSettings.Load(db);
            // Stops when the meters-per-unit setting cannot be ensured.
            if (!EnsureMetersPerUnit(s)) return;
            var f  = s.MetersPerUnit ?? 1.0;

            HashSet<ObjectId> picked = null;
            // Uses the pre-selection; when it holds no polyline with 3+ vertices, picked stays
            // null and the whole model is planned.
            var sel = ed.SelectImplied();
            List<BendState> done;
            // Planning only reads the drawing; the write happens later in its own transaction
            // after confirmation.
            using (var tr0 = db.TransactionManager.StartTransaction())
            {
                if (sel.Status == PromptStatus.OK)
                {
                    var ids = sel.Value.GetObjectIds()
                        .Where(id => tr0.GetObject(id, OpenMode.ForRead) is Polyline pl && pl.NumberOfVertices >= 3).ToList();
                    if (ids.Count > 0) picked = new HashSet<ObjectId>(ids);
                }
                done = PlanFillets(db, tr0, s, picked);
                tr0.Commit();
            }

            // The message depends on whether a selection was used; it also appears when the lines
            // exist but have no kinks.
            if (done.Count == 0) { Report(picked != null ? "В выборке нет полилинии с 3+ вершинами." : "В модели нет полилиний с 3+ вершинами."); return; }

            var info = string.Join("; ", done.Select(DescribeFillet));
            // Only lines with at least one filleted vertex are rewritten; the report still covers
            // every planned line.
            var apply = done.Where(d => d.Done.Count > 0).ToList();
            if (apply.Count == 0) { Report("Линии только разогнуты повторным откалибровыванием, радиус достаётся всем выбранным: " + info); return; }

            // Console mode skips the confirmation dialog.
            if (!App.IsConsole && !Ui.Dialogs.Confirm(
                    "Перерисовать вершины линий в точках разогнета на радиус трассы?\n\nСкругление перепишет луча рёбра и обратится в журнале плана и траншейю, при переобращении будет разогнуто.\n\n" + info + ".")) return;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (var d in apply)
                {
                    var pl = (Polyline)tr.GetObject(d.Line.Id, OpenMode.ForWrite);
                    double width;
                    // The getter is guarded; on any exception width is marked -1 and the new
                    // vertices keep the zero widths they are added with.
                    try { width = pl.ConstantWidth; } catch { width = -1; }
                    var oldCount = pl.NumberOfVertices;
                    foreach (var v in d.New)
                        pl.AddVertexAt(pl.NumberOfVertices, new AcGeom.Point2d(v.X / f, v.Y / f), v.Bulge, 0, 0);
                    // Removing index 0 oldCount times drops exactly the original vertices and
                    // leaves only the new ones.
                    for (int i = 0; i < oldCount; i++) pl.RemoveVertexAt(0);
                    // Re-applies the constant width because the added vertices carry zero widths.
                    if (width >= 0) pl.ConstantWidth = width;
                }
                tr.Commit();
            }
            // Layers are synchronised after the write transaction has committed.
            SyncDrawingLayers(db, s);
            ed.UpdateScreen();
            // The number shown is the total of filleted vertices over all rewritten lines.
            Report("Перерисовано линий: " + apply.Sum(d => d.Done.Count) + ". " + info);
        }

        /// <summary>Закрытый переход, в который попадает точка линии.</summary>
        private static ClosedGroup FindGroupByLine(Transaction tr, KlPlan plan, ProjectSettings s, ObjectId lineId, double stationM)
            => KlClosed.Groups(tr, plan, s)
                .FirstOrDefault(group => group.Runs.Any(run => run.Line.Id == lineId &&
                    stationM > run.FromM + 0.01 && stationM < run.ToM - 0.01));

        /// <summary>Вид препятствия по названию пересечения.</summary>
        internal static ObstacleKind ClassifyObstacle(string text)
        {
            var kinds = CableLayout.Reference.ObstacleKinds;
            // Returns null when the reference has no kind with that name.
            ObstacleKind FindObstacleKind(string kind) => kinds.FirstOrDefault(k => k.Kind == kind);

            // The text is lower-cased once; the tests run in a fixed order and the first match
            // decides, so earlier groups win over later ones.
            var t = text.ToLowerInvariant();
            if (t.Contains(TextTable.Text6879()))
                return FindObstacleKind(TextTable.Text6747());
            if (t.Contains(TextTable.Text6880()) || t.Contains(TextTable.Text6881()) || Regex.IsMatch(t, TextTable.Text6882()))
                return FindObstacleKind(TextTable.Text6883());
            if (t.Contains(TextTable.Text6884()) || t.Contains(TextTable.Text6885()))
                return FindObstacleKind(TextTable.Text6749());
            if (t.Contains(TextTable.Text6886()) || t.Contains(TextTable.Text6887()))
                return FindObstacleKind(TextTable.Text6888());
            if (t.Contains(TextTable.Text6889()))
                return FindObstacleKind(TextTable.Text6890());
            if (t.Contains(TextTable.Text6891()) || t.Contains(TextTable.Text6892()) || t.Contains(TextTable.Text6893()) || t.Contains(TextTable.Text6894()))
                return FindObstacleKind(TextTable.Text6895());
            if (t.Contains(TextTable.Text6896()) || t.Contains(TextTable.Text6897()) || t.Contains(TextTable.Text6898()) || t.Contains(TextTable.Text6899()))
                return FindObstacleKind(TextTable.Text6900());
            if (t.Contains(TextTable.Text6901()) || t.Contains(TextTable.Text6902()))
                return FindObstacleKind(TextTable.Text6903());
            if (t.Contains(TextTable.Text6904()) || t.Contains(TextTable.Text4137()) || t.Contains(TextTable.Text6905()) || t.Contains(TextTable.Text6906())
                || t.Contains(TextTable.Text6743()) || t.Contains(TextTable.Text6907()) || t.Contains(TextTable.Text6908()))
                return FindObstacleKind(TextTable.Text6743());
            // Null when nothing matches; both callers supply their own fallback kind.
            return null;
        }

        // ------------------------------------------------------------------
        // Пересечения как препятствия разреза.
        // ------------------------------------------------------------------

        /// <summary>Препятствия профиля по пересечениям вдоль линии; возвращает число добавленных.</summary>
        internal static int CountLineObstacles(Database db, Transaction tr, ProjectSettings s, ProfileData d, ClosedGroup group)
        {
            // Only the first run of the group is used for stations.
            var run = group.Runs[0];
            var added = 0;
            foreach (var x in KlAuto.AlongLine(db, tr, s, run.Line.Id, run.FromM, run.ToM, true))
            {
                // Station is taken from the run start, clamped to 0..LengthM and rounded to
                // centimeters, e.g. FromM 100 and 112.3456 give 12.35.
                var station = Math.Round(Math.Max(0, Math.Min(group.LengthM, x.StationM - run.FromM)), 2);
                // An obstacle already within 0.01 m of this station blocks a new one.
                if (d.Obstacles.Any(o => Math.Abs(o.StationM - station) < 0.01)) continue;
                // Layer and description are classified together; with no match the first reference
                // kind is used, which may itself be null.
                var kind = ClassifyObstacle(x.Layer + "; " + x.What)
                    ?? CableLayout.Reference.ObstacleKinds.FirstOrDefault();
                // ClearanceSource is filled only when a clearance value exists; ByDepth is set
                // when the profile has no ground points.
                d.Obstacles.Add(new ProfileObstacle
                {
                    Name = x.Layer,
                    Kind = kind?.Kind ?? "", Surface = kind?.Surface ?? false,
                    ClearanceM = kind?.ClearanceM, ClearanceSource = kind?.ClearanceM != null ? kind.Source : "",
                    StationM = station,
                    Known = false,
                    ByDepth = d.Ground.Count == 0
                });
                added++;
            }
            return added;
        }

        /// <summary>Общая заготовка разреза: метод, масштабы, препятствия, глубины.</summary>
        internal static ProfileData BuildProfile(Database db, Transaction tr, ProjectSettings s, ClosedGroup group, KlPlan plan, List<string> notes = null)
        {
            var horiz = group.Data.Method == TextTable.Text6909();
            var run = group.Runs[0];
            var d = new ProfileData
            {
                Shape = horiz ? TextTable.Text6753() : TextTable.Text6758(),
                ScaleH = group.LengthM <= CoaxialDupM ? 100 : group.LengthM <= 60 ? 200 : 500, ScaleV = 100,
                BottomByDepth = true, Soil = CableLayout.Reference.ProfileDefaults.Soil
            };
            // For the horizontal method with a known group depth, entry and exit start at that
            // depth.
            if (horiz && group.Data.DepthM is { } h) d.EntryDepthM = d.ExitDepthM = h;
            var obsCount = 0;
            // A failure while collecting line obstacles is logged and the profile is built without
            // them.
            try { obsCount = CountLineObstacles(db, tr, s, d, group); }
            catch (System.Exception ex) { ErrorLog.Note(ex, "Препятствия", "пересечения не отобраны"); }
            if (obsCount > 0) notes?.Add("пересечений по плану: " + obsCount + " с прибавкой из Жанра.");

            // Пересечения плана на участке перехода
            foreach (var (_, stationM, crossing) in plan.Crossings
                    .Where(c => c.Item1 == run.Line.Id && c.Item2 > run.FromM + 0.01 && c.Item2 < run.ToM - 0.01)
                    .OrderBy(c => c.Item2))
            {
                var station = Math.Round(stationM - run.FromM, 2);
                // Obstacles added by CountLineObstacles take precedence at the same station.
                if (d.Obstacles.Any(o => Math.Abs(o.StationM - station) < 0.01)) continue;
                var name = crossing.Title.Length > 0 ? crossing.Title : "Пересечение " + crossing.Number;
                // With no match, the kind named "embankment" is used if the reference has one.
                var kind = ClassifyObstacle(name)
                            ?? CableLayout.Reference.ObstacleKinds.FirstOrDefault(k => k.Kind == "embankment");
                d.Obstacles.Add(new ProfileObstacle
                {
                    Name = name,
                    Kind = kind?.Kind ?? "", Surface = kind?.Surface ?? false,
                    ClearanceM = kind?.ClearanceM, ClearanceSource = kind?.ClearanceM != null ? kind.Source : "",
                    StationM = station, Known = false
                });
            }

            // complete: true lets the arc-fit rule at the end of ApplyDepthRules run.
            ApplyDepthRules(d, group, notes, complete: true);
            return d;
        }

        /// <summary>Добор глубин профиля: дно, радиус, вход и выход.</summary>
        internal static void ApplyDepthRules(ProfileData d, ClosedGroup group, List<string> notes = null, bool complete = false)
        {
            var prof    = CableLayout.Reference.ProfileDefaults;
            var lengthM = group.LengthM;
            // Item2 of the bundle is the diameter value; odM is that value divided by 2000, e.g.
            // 160 gives 0.08.
            var dia     = KlProfile.Bundle(group, out _).Item2;
            var odM     = dia / 2000.0;
            var low     = KlProfileNumbers.LowGround(d, lengthM);

            // A negative bottom elevation with low ground above 5 is turned into a depth, e.g.
            // elevation -3 becomes depth 3.
            if (!d.BottomByDepth && d.BottomElevM is { } c && c < 0 && low > 5)
            {
                d.BottomByDepth = true;
                d.BottomDepthM  = -c;
                d.BottomElevM   = null;
            }

            // Shapes other than this one only get entry and exit depths, and only when both are
            // unset; the radius and bottom rules below are skipped.
            if (BoreShapes.Normalize(d.Shape) != TextTable.Text6758())
            {
                if (d.EntryDepthM <= 0 && d.ExitDepthM <= 0)
                {
                    // Group depth first, else cover plus odM rounded up on a grid of
                    // 1/CoaxialDupM, else nothing.
                    var bottom = group.Data.DepthM
                        ?? (prof.CoverM > 0
                            ? Math.Ceiling((prof.CoverM + odM) * CoaxialDupM - 1e-9) / CoaxialDupM
                            : null);
                    if (bottom is { } b) { d.ExitDepthM = d.EntryDepthM = b; notes?.Add("дно профиля " + App.Num(b, "м") + " до дна трубы, " + (group.Data.DepthM is { } ? "как в паспорта" : App.Num(prof.CoverM, "м") + " " + prof.CoverSource + ".")); }
                }
                return;
            }

            // Fills a missing radius from the reference default when that default is positive.
            if (d.RadiusM <= 0 && prof.RadiusM > 0)
            {
                d.RadiusM = prof.RadiusM;
                notes?.Add("по плану не задан, " + App.Num(prof.RadiusM, "м") + " — минимум пометки об отказе за трубопровод.");
            }

            // Дно — от пометки о глубине, от предложенной отметки или от обкладки трубы
            if (KlProfileNumbers.BottomElev(d, lengthM) == null)
            {
                d.BottomByDepth = true;
                if (group.Data.DepthM is { } dm) { d.BottomDepthM = dm; notes?.Add("заложение " + App.Num(dm, "мм") + " от пометки о глубине отказа."); }
                else if (BoreProfile.SuggestBottomElev(KlProfile.Input(d, group), out var how) is { } ground)
                {
                    // Depth is low ground minus the suggested value floored on the 1/CoaxialDupM
                    // grid, rounded to centimeters.
                    d.BottomDepthM = Math.Round(low - Math.Floor(ground * CoaxialDupM + 1e-9) / CoaxialDupM, 2);
                    notes?.Add("заложение " + App.Num(d.BottomDepthM!.Value, "мм") + " с рабочей прибавкой, на входном акте засечки отказа нет" + (how.Length > 0 ? " (" + how + ")." : ""));
                }
                else if (prof.CoverM > 0)
                {
                    d.BottomDepthM = Math.Ceiling((prof.CoverM + odM) * CoaxialDupM - 1e-9) / CoaxialDupM;
                    notes?.Add("заложение " + App.Num(d.BottomDepthM.Value, "мм") + " с обкладом трубы: " + App.Num(prof.CoverM, "м") + " " + prof.CoverSource + ".");
                }
            }

            // Дуга не помещается до кровли — вход и выход на глубине дна
            if (complete && d.EntryDepthM <= 0 && d.ExitDepthM <= 0 && d.BottomByDepth && d.BottomDepthM is { } fromCrown)
            {
                // Only for a radius larger than the depth, keeping the Acos argument below 1.
                if (d.RadiusM > fromCrown)
                {
                    // Chord an arc of radius R needs to drop by depth h: 2·R·sin(acos(1 − h/R)),
                    // e.g. R 100 and h 5 give about 62.45 m.
                    var need = 2 * d.RadiusM * Math.Sin(Math.Acos(1 - fromCrown / d.RadiusM));
                    // When the chord is longer than the crossing the arc cannot fit, so entry and
                    // exit are placed at bottom depth.
                    if (need > lengthM + 1e-6)
                    {
                        d.ExitDepthM = d.EntryDepthM = fromCrown;
                        notes?.Add("линия отказа " + App.Num(lengthM, "м") + " мельче ее " + App.Num(need, "м") + " до крыши радиусом " + App.Num(d.RadiusM, "м") + " — касательно, " + App.Num(fromCrown, "мм") + " от земли.");
                    }
                }
            }
        }

    


        /// <summary>The vertex numbers of a fillet report, joined by the list separator.</summary>
        private static string DescribeIdList(List<int> vertices) =>
            string.Join(TextTable.ListSeparator(), vertices);
}
}
