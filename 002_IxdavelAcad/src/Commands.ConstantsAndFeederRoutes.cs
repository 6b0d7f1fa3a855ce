/*
 * Holds the shared constants and static state for this command class (prompt texts, specification
 * and scheme titles, defaults), along with the routines that draw overhead and cable feeder routes
 * from a substation (ТП). DrawFeederRoute turns one line into a call to DrawCableRoutes.
 * DrawCableRoutes lays the route polyline, writes circuit data onto it, places a first pole when a
 * support type is found, and draws one cable per line through DrawLineRouteCore, with cable specs
 * from ExitCableSpec. FindPoleAttachment finds a pole or route end near a picked point and records
 * why it cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Ступени запроса трассы кабеля.
    /// </summary>
    internal const string CableStepNext =
        "\nШАГ 1 из 2 — КАБЕЛЬ: ещё точка поворота, уже {0} м; Enter — кабель закончен, последняя точка — первая опора ВЛИ (концевая с муфтой): ";
    /// <summary>
    /// Used for the first point of step 2, so it has no running length; VliStepNext carries the
    /// same text plus a {0} placeholder for the length so far.
    /// </summary>
    internal const string VliStepFirst =
        "\nШАГ 2 из 2 — трасса ВЛИ: следующая точка трассы (поворот или конец линии); Enter — линия закончена: ";
    internal const string VliStepNext =
        "\nШАГ 2 из 2 — трасса ВЛИ: ещё точка трассы, уже {0} м; Enter — линия закончена: ";

    internal const double ConvergeGapM = 2.0;

    internal static (List<ObjectId> Lines, string Offer, string Re)? ConvergeOffer;

    /// <summary>Доля общего участка двух ВЛ от короткой: больше — одна ВЛ дважды, не два ввода.</summary>
    internal const double CoaxialDupShare = 0.90;
    internal const double CoaxialDupM = 20.0;

    /// <summary>
    /// Типовое отопление жилого дома, кВт — значение по умолчанию, не норма.
    /// </summary>
    internal const double DefaultHouseHeatingKw = 10;

    /// <summary>
    /// The number 10 is literal text here, so this note must be edited whenever
    /// DefaultHouseHeatingKw changes.
    /// </summary>
    internal const string DefaultHeatingNote =
        "отопление 10 кВт — значение по умолчанию (не норма), уточните";

    /// <summary>
    /// Обозначение комбинированного спецификационного документа.
    /// </summary>
    internal const string SpecDocument = ".СО";

    internal const string SpecCableTitle =
        "Спецификация оборудования, изделий и материалов";

    /// <summary>
    /// Приписка расчётной таблицы.
    /// </summary>
    internal const string CalcTableKind = "calctab";

    private static bool _labelWarned;

    private const string KeepDataQuestion =
        "Сохранить данные линии (наименование, аппарат защиты, уставки) для повторного подключения?\n\n«Да» — они останутся у трассы и подставятся, когда её снова подключат к ТП.\n«Нет» — стереть.";

    /// <summary>
    /// ThreadStatic gives each thread its own list, and there is no initializer, so each thread
    /// sees null until it assigns the list.
    /// </summary>
    [ThreadStatic]
    internal static List<(string, ObjectId)> SpareFrames;

    public const string SpareTitle = "Листы без таблицы";

    private static bool EmptyDeleteNext;
    private const string EmptyKey = "spec#9";
    private const string EmptyOldRow = "Изделие прежней версии программы (проверка)";
    private static int _emptyNeed;
    private static int _emptyTotal;

    private static EnPoleRecord _enTemplate;
    private static double _enLastStepM;
    private static (string, int, int, bool)? _enLastLine;
    private static EnOutLampRecord _outTemplate;

    private const string SchemeFrameTitle = "Поопорная схема линий наружного освещения";
    private const double SchemeHeadW = 26;
    private const double SchemeSegW = 10;
    private const double SchemePoleW = 11;

    private const double GeoCorridorM = 12;
    private static (string, int, int, int)? _klLast;
    internal const double SameAxisM = 0.3;
    internal static List<string> TidySkipLog;

    private const string KtpLine = "Отх.линия НКУ";
    private const string KtpInput = "Ввод НКУ";
    internal const string DefaultKtpConductors = "PEN";

    internal const string LiveDocKind = "kldoc";
    internal static List<string> LiveLog;
    private const string PreviewLayer = "NZ_ПРЕДПРОСМОТР";

    private static Point3d _updSpecCorner;
    private static Point3d _updLongCorner;
    private const double UpdTh = 0.9862855603019955;
    private const string UpdDgu = "Дизель генераторная установка 800кВа (ДГУ) во всепогодном исполнении";

    internal const string SpecOwnKey = "IXDAVEL_SPEC_OWN";
    internal const int SpecOwnFields = 7;
    internal const string SpecOwnSection = "Прочее оборудование и материалы";

    private const string TkOffText =
        "Участки «ТК» выключены в «Параметрах» (Оформление → «Траншеи — участками ТК»): номера траншей — наименования из карточек траншей.";

    private const string GroupCalc = "Расчёт";
    private const string GroupSchemes = "Схемы";
    private const string GroupTables = "Таблицы и ведомости";
    private const string GroupSections = "Разрезы траншей";
    private const string GroupPlan = "На плане";

    internal static string UpdKeysNext;

    public const string GpUcsName = "ГП";

    private static double _walkAngle;
    private const double CorridorGapM = 2.5;

    /// <summary>
    /// Joins the head, the line name, the separator, the target and the tail, then adds the on or
    /// off suffix picked by the flag.
    /// </summary>
    internal static string BuildLineCaption(string lineName, string target, bool on)
    {
        string head = $"{StringTable.LineCaptionHead()}{lineName}{StringTable.Separator()}{target}{StringTable.LineCaptionTail()}";
        return head + (on ? StringTable.LineCaptionOn() : StringTable.LineCaptionOff());
    }

    /// <summary>
    /// The cable is a straight two-point path from the substation position to route[0], and no
    /// cable spec is passed, so the section comes from ExitCableSpec and the load. route must hold
    /// at least one point here, because route[0] is read before DrawCableRoutes checks the count.
    /// </summary>
    internal static ObjectId DrawFeederRoute(Database db, Transaction tr, TpRecord tp, IReadOnlyList<Point3d> route, ProjectSettings ps, string lineName, int load, out string report)
    {
        return DrawCableRoutes(db, tr, tp,
            new IReadOnlyList<Point3d>[] { new[] { tp.Position, route[0] } },
            route, ps, new List<(string, int)> { (lineName, load) }, out report, null);
    }

    internal static ObjectId DrawCableRoutes(Database db, Transaction tr, TpRecord tp, IReadOnlyList<IReadOnlyList<Point3d>> cablePaths, IReadOnlyList<Point3d> route, ProjectSettings ps, List<(string, int)> lines, out string report, IReadOnlyList<(string, int)> cableSpecs = null)
    {
        // The writer keeps the line list, and its SetFirstLine or WriteCircuits method is later
        // handed to UpdateRouteData as a callback.
        var writer = new CircuitWriter { lines = lines };
        // At least two points are needed, because the pole angle below reads route[1].
        if (route.Count < 2)
            throw new InvalidOperationException(StringTable.RouteTooShortError());
        // cablePaths[i] pairs with lines[i] by index, so both lists must have the same length.
        if (cablePaths.Count != writer.lines.Count)
            throw new InvalidOperationException(StringTable.RouteCountMismatchError());

        var tpRef = (BlockReference)tr.GetObject(tp.Id, OpenMode.ForRead);
        // The route is added to the same block table record that owns the substation block
        // reference, which is opened for write so the route can be appended.
        var space = (BlockTableRecord)tr.GetObject(tpRef.OwnerId, OpenMode.ForWrite);

        var pl = new Polyline();
        // Vertices are flattened to 2D with zero bulge, so each segment is straight and Z is
        // dropped.
        for (int i = 0; i < route.Count; i++)
            pl.AddVertexAt(i, new Point2d(route[i].X, route[i].Y), 0, 0, 0);
        pl.LayerId = Drawing.EnsureLayer(db, tr, StringTable.RouteLayerName(), 1);
        ObjectId routeId = space.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);

        // The route is marked with the load of the first line only.
        Drawing.MarkRoute(tr, pl, writer.lines[0].Item2, ps.Lighting, ObjectId.Null, 4);
        // A single line is written through SetFirstLine; several lines are written as circuits
        // through WriteCircuits.
        if (writer.lines.Count == 1)
            Drawing.UpdateRouteData(tr, pl, writer.SetFirstLine);
        else
            Drawing.UpdateRouteData(tr, pl, writer.WriteCircuits);
        Drawing.ApplyWidths(db, tr, routeId, ps);

        // The support class is derived from the route as read back after the marking, data and
        // width steps above.
        var (supportClass, supportKind) = Drawing.SupportClass(Drawing.ReadRoute(tr, routeId, ps));
        SupportInfo support = App.Reference.FindSupport(StringTable.SupportKindKey(), supportClass, supportKind);
        string supportNote = StringTable.GetString30();
        if (support != null)
        {
            // The pole stands at the first route point and faces along the first segment; Atan2
            // gives radians, for example π/2 when route[1] lies straight north of route[0].
            AddPole(db, tr, ps, support.Mark, route[0], routeId,
                Math.Atan2(route[1].Y - route[0].Y, route[1].X - route[0].X));
        }
        else
        {
            // When no support is found, no pole is placed, the note names the class, and rise
            // stays null further down.
            supportNote = $"{StringTable.NoSupportHead()}{supportClass}{StringTable.NoSupportTail()}";
        }

        var captions = new List<string>();
        for (int i = 0; i < writer.lines.Count; i++)
        {
            (string, int, int) spec = cableSpecs != null && i < cableSpecs.Count && cableSpecs[i].Item2 > 0
                ? (cableSpecs[i].Item1, CableLayout.Reference.Cable(cableSpecs[i].Item1)?.DefaultCores ?? 4, cableSpecs[i].Item2)
                : ExitCableSpec(ps, writer.lines[i].Item2);
            // Circuits are numbered 1..n when there are several lines; a single line gets 1.
            DrawLineRouteCore(db, tr, tp, space, cablePaths[i], ps, writer.lines[i].Item1, null, out KlLineRecord line,
                writer.lines.Count > 1 ? i + 1 : 1, spec);
            // The length is summed over the given path points, path[0] included, then scaled by
            // MetersPerUnit, which defaults to 1. For example, (0,0)→(3,4)→(3,10) is 5+6=11 units,
            // and at 0.5 m per unit that gives 5.5 m.
            double lengthM = BuildInstallationRows(cablePaths[i]) * ps.MetersPerUnit.GetValueOrDefault(1);
            captions.Add($"{writer.lines[i].Item1}{StringTable.LineCableSeparator()}{line.CableText(CableLayout.Reference)}{StringTable.Separator()}{tp.Name}{StringTable.GetString223()}{App.Num(lengthM, StringTable.NumberFormat())}{StringTable.LengthSuffix()}");
        }

        (double, int, string)? rise = support == null ? null : CableLayout.PoleRise(support.Mark);

        // This length is the 2D length of the route polyline, unlike the per-cable lengths above,
        // which include Z.
        double routeM = pl.Length * ps.MetersPerUnit.GetValueOrDefault(1);
        // The report shows the load of the first line only, even when there are several circuits.
        string supportText =
            $"{StringTable.SupportHead()}{support?.Mark ?? StringTable.NoSupportMark()}{StringTable.SupportRiseHead()}{rise?.Item2.ToString() ?? StringTable.NoRiseText()}{StringTable.SupportNoteHead()}{supportNote}{StringTable.LoadHead()}{writer.lines[0].Item2}{StringTable.RouteLengthHead()}{App.Num(routeM, StringTable.NumberFormat())}{StringTable.RouteLengthTail()}";
        // When there is no rise, the text falls back to GetString30; otherwise it shows the height
        // and the count from the PoleRise tuple.
        string riseText = !rise.HasValue
            ? StringTable.GetString30()
            : $"{StringTable.RiseHead()}{App.Num(rise.Value.Item1, StringTable.NumberFormat())}{StringTable.RiseMiddle()}{rise.Value.Item2}{StringTable.RiseTail()}";

        // The report reads: head, substation name, the line captions joined by GetString63,
        // support text, rise text, tail.
        report = string.Concat(new[]
        {
            StringTable.ReportHead(),
            tp.Name,
            StringTable.ReportLinesHead(),
            string.Join(StringTable.GetString63(), captions),
            supportText,
            riseText,
            StringTable.ReportTail()
        });
        return routeId;
    }

    /// <summary>
    /// Sums the 3D distances between consecutive points and returns 0 when there are fewer than two
    /// points.
    /// </summary>
    private static double BuildInstallationRows(IReadOnlyList<Point3d> path)
    {
        double length = 0;
        for (int i = 1; i < path.Count; i++)
            length += path[i - 1].DistanceTo(path[i]);
        return length;
    }

    internal static string ResolveExitCableMark(ProjectSettings ps)
    {
        // An empty mark, or one that the cable reference does not know, falls back to the mark a
        // fresh KlLineRecord holds by default.
        if (ps.ExitCableMark.Length <= 0 || CableLayout.Reference.Cable(ps.ExitCableMark) == null)
            return new KlLineRecord().Mark;
        return ps.ExitCableMark;
    }

    /// <summary>
    /// The section comes from the load, the cable's series and the step-up setting. An explicit
    /// mark missing from the reference yields a null cable, so cores default to 4.
    /// </summary>
    internal static (string Mark, int Cores, int Section) ExitCableSpec(ProjectSettings ps, int load, string mark = null)
    {
        if (mark == null)
            mark = ResolveExitCableMark(ps);
        var cable = CableLayout.Reference.Cable(mark);
        int section = ExitCable.Section(load, ExitCable.Series(cable), ps.ExitCableStepUp);
        return (mark, cable?.DefaultCores ?? 4, section);
    }

    /// <summary>
    /// Draws a straight two-point cable from the substation to end, as circuit 1 with no preset
    /// spec.
    /// </summary>
    private static ObjectId DrawSingleLineRoute(Database db, Transaction tr, TpRecord tp, BlockTableRecord space, Point3d end, ProjectSettings ps, string name, FeederData feeder, out KlLineRecord line)
    {
        return DrawLineRouteCore(db, tr, tp, space, new[] { tp.Position, end }, ps, name, feeder, out line, 1, null);
    }

    /// <summary>
    /// Vertex 0 is always the substation position; path[0] is skipped and vertices are taken from
    /// index 1 on. Without a spec, the record keeps its default mark, cores and section.
    /// </summary>
    private static ObjectId DrawLineRouteCore(Database db, Transaction tr, TpRecord tp, BlockTableRecord space, IReadOnlyList<Point3d> path, ProjectSettings ps, string name, FeederData feeder, out KlLineRecord line, int circuit = 1, (string Mark, int Cores, int Section)? spec = null)
    {
        var pl = new Polyline();
        pl.AddVertexAt(0, new Point2d(tp.Position.X, tp.Position.Y), 0, 0, 0);
        for (int i = 1; i < path.Count; i++)
            pl.AddVertexAt(i, new Point2d(path[i].X, path[i].Y), 0, 0, 0);
        pl.LayerId = Drawing.EnsureLayer(db, tr, StringTable.CableLayerName(), 6);
        pl.ConstantWidth = CableLayout.LineWidth(ps);

        line = new KlLineRecord();
        if (spec.HasValue)
        {
            var s = spec.Value;
            line.Mark = s.Mark;
            line.Cores = s.Cores;
            line.Section = s.Section;
            line.Parallel = 1;
        }
        line.Name = name;
        line.VliCircuit = circuit;
        if (feeder != null)
        {
            // The name is cleared on the clone, not on the caller's feeder object.
            FeederData copy = feeder.Clone();
            copy.Name = StringTable.GetString30();
            line.Feeder = copy;
        }
        // The record gets the polyline's id before BindEnds and WriteLine receive it.
        line.Id = space.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        CableLayout.BindEnds(db, tr, pl, line, ps, false);
        CableLayout.WriteLine(tr, line);
        return line.Id;
    }

    // ------------- ВЛ / ВЛИ (НЗ-73 / НЗ-74) -------------

    [CommandMethod("NZ_KABEL_K_OPORE", CommandFlags.UsePickSet)]
    public void CableToPole()
    {
        // Runs ClearTpRecord inside ErrorLog.Run under a localized title.
        ErrorLog.Run(L.Pick("Кабель к опоре (НЗ-73)","Cable to pole (NZ-73)"), ClearTpRecord);
    }

    /// <summary>
    /// Опора там, куда указали: стоящая в чертеже или конец трассы рядом с точкой.
    /// </summary>
    internal static PoleTarget FindPoleAttachment(Database db, Transaction tr, ProjectSettings ps, Point3d at)
    {
        // The search radius is 1.5 pole diameters in drawing units; for example, a 0.3 m diameter
        // gives 0.45 m.
        double reach = ps.ToUnits(ps.PoleDiameterM) * 1.5;
        var flatP = new Point2d(at.X, at.Y);
        // Only poles whose Prof is null are considered, and the nearest one within reach in plan
        // wins.
        var stood = Drawing.ReadPoles(db, tr, null).Where(q => q.Prof == null)
            .Select(q => (P: q, D: new Point2d(q.Position.X, q.Position.Y).GetDistanceTo(flatP))).Where(x => x.D <= reach)
            .OrderBy(x => x.D).Select(x => x.P).FirstOrDefault();
        PoleTarget hit = stood == null ? null : new PoleTarget { Pole = stood, RouteId = stood.RouteId, At = stood.Position };
        // When no pole is close, the first route whose start or end vertex is within reach is
        // taken, so scan order, not distance, breaks ties.
        if (hit == null) foreach (var id in Drawing.AllRoutes(db, tr))
        {
            var r = (Polyline)tr.GetObject(id, OpenMode.ForRead);
            foreach (int i in new[] { 0, r.NumberOfVertices - 1 })
                if (r.GetPoint2dAt(i).GetDistanceTo(flatP) <= reach) { hit = new PoleTarget { RouteId = id, At = r.GetPoint3dAt(i) }; break; }
            if (hit != null) break;
        }
        if (hit == null) return null;
        var info = Drawing.ReadRoute(tr, hit.RouteId, ps);
        var line = (Polyline)tr.GetObject(hit.RouteId, OpenMode.ForRead);
        // The obstacle checks run in order and only the first that applies is recorded; Middle is
        // set only when none applies.
        if (info == null) { hit.Obstacle = L.Pick("не размечен (НАЗ-13)","not marked (NAZ-13)"); return hit; }
        if (!info.SourceId.IsNull) hit.Obstacle = L.Pick("щит (" + info.LineName + ") не распознан","panel (" + info.LineName + ") not recognized");
        else if (!info.StartPoleId.IsNull) hit.Obstacle = L.Pick("РУ-0,4 (КЛ-0,4) не распознаны","RU-0.4 (KL-0.4) not recognized");
        else if (CableLayout.CableFeeds(db, tr, hit.RouteId).Any(q => q.Item2 != null && new Point2d(q.Item2.Position.X, q.Item2.Position.Y).GetDistanceTo(flatP) <= reach)) hit.Obstacle = L.Pick("здесь уже начинается другая линия","another line already starts here");
        else
        {
            // The point gets the polyline's elevation, so the end checks compare in the polyline's
            // plane. Middle is true when the point is more than 0.2 m from both ends, which only a
            // pole can give, since a matched route end is itself an end vertex.
            var lp = new Point3d(hit.At.X, hit.At.Y, line.Elevation);
            double r1 = ps.ToUnits(0.2);
            hit.Middle = !(line.GetPoint3dAt(0).DistanceTo(lp) <= r1 || line.GetPoint3dAt(line.NumberOfVertices - 1).DistanceTo(lp) <= r1);
        }
        return hit;
    }

    internal static List<(string Mark, int Cores)> ListRouteCircuits(Database db, Transaction tr, ProjectSettings ps, TpRecord tp, ObjectId id)
    {
        var r = Drawing.ReadRoute(tr, id, ps);
        // Each circuit gives its line name and its section.
        if (r.Circuits.Count > 1)
            return r.Circuits.Select(c => (c.LineName, c.Section)).ToList();
        // A route with one circuit, or none, yields a single entry: the route's line name or the
        // substation's first free line name, paired with 1.
        return [(r.LineName.Length > 0 ? r.LineName : FeedChecks.FirstFreeLineName(db, tr, tp.Id, ps), 1)];
    }
}
