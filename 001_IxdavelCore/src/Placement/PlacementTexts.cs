namespace Ixdavel.Core.Placement
{
    /// <summary>Type codes of overhead-line supports as the support reference names them.</summary>
    internal static class Codes
    {
        /// <summary>Intermediate (straight) support.</summary>
        public const string Through = "10";
        /// <summary>Intermediate angle support.</summary>
        public const string Angle = "15";
        /// <summary>Transition angle support.</summary>
        public const string TransitionAngle = "20";
        /// <summary>Reinforced angle support.</summary>
        public const string AngleReinforced = "25";
        /// <summary>Section (anchor) support.</summary>
        public const string Section = "30";
        /// <summary>End support.</summary>
        public const string End = "36";
        /// <summary>Terminal (anchor end) support.</summary>
        public const string Terminal = "38";
        /// <summary>Branch (tap) support.</summary>
        public const string Tap = "40";
    }

    /// <summary>Support kinds the route placer looks up in the support reference.</summary>
    internal static class SupportAssortment
    {
        public const string Tangent = Codes.Through;
        public const string AngleIntermediate = Codes.Angle;
        public const string Anchor = Codes.AngleReinforced;
        public const string MechanicalDeadEndForExcavation = Codes.End;
        public const string SlackAnchor = Codes.Terminal;
    }

    /// <summary>Where a support's transverse strut is placed, as the support reference states it.</summary>
    internal static class SupportPlacement
    {
        public const string RouteStart = "в начале трассы";
        public const string TangentialRouteStart = "по касательной в начале трассы";
        public const string RouteEnd = "в конце трассы";
        public const string TangentialRouteEnd = "по касательной в конце трассы";
    }

    /// <summary>Field keys of a route's own data.</summary>
    internal static class RouteLine
    {
        public const string LineName = "name";
        public const string CircuitsCount = "circuits";
    }

    /// <summary>
    /// Keys of a route's own data: the fields of a circuit (the main circuit's plain, the others'
    /// prefixed per circuit), the fields a cut moves between the two pieces, and what a cut
    /// checks the drawing and the supports by.
    /// </summary>
    public static class Keys
    {
        public const string Section = "section";
        public const string FromPole = "fromPole";
        public const string ToPole = "toPole";

        // Per-circuit line fields a cut takes off the second piece.
        public const string Conductors = "conductors";
        public const string WirelessLines = "wirelessLines";
        public const string Cable = "cable";
        public const string SpliceBoxes = "spliceBoxes";
        public const string IpTerminals = "ipTerminals";
        public const string RepeatedTap = "repeatedTap";
        public const string RepeatedWires = "repeatedWires";
        public const string Cutouts = "cutouts";
        public const string IsolatorsKey = "isolators";

        /// <summary>Handle of the route the data was written for.</summary>
        public const string Own = "own";
        /// <summary>Vertices of the route as it was cut.</summary>
        public const string RouteCutA = "routeCutA";
        public const string WireArea = "wireArea";
        public const string WireTurn = "wireTurn";

        /// <summary>DXF name of the route polyline.</summary>
        public const string LwPolyline = "LWPOLYLINE";
        /// <summary>Support type an edge pole of a cut route takes: the end support.</summary>
        public const string PostGroupCode = Codes.End;
    }

    /// <summary>Fixed words and patterns of remarks on a line's supports.</summary>
    internal static class Remark
    {
        public const string Locale = "ru-RU";
        public const string ItemSep = ", ";
        public const string SentenceEnd = ".";
        public const string OnLine = "по линии в целом";
        public const string WhereOnPole = "опора № ";
        public const string WhereBetween = "пролёт ";
        public const string WhereBetweenRight = "–";
        public const string Span1 = "пролёт ";
        public const string At = " м при ";
        public const string NoSourceTitle = "источник не указан";
        public const string RuleTitle = RemarkText.ProgramRule;

        /// <summary>A document citation: the code's name and what follows it up to a bracket or semicolon.</summary>
        public const string DocRef = @"((?:ТКП|СТП|СТО|ПУЭ|ГОСТ|СН|ТУ)\s[^;()]+)";
        /// <summary>A support number: "опора № 12", "опоре №3а".</summary>
        public const string PoleRef = @"[Оо]пор[аеуы]?\s*№\s*([0-9][\w\-/]*)";
        /// <summary>A span between two supports: "пролёт 3–4", "пролете 12-13:".</summary>
        public const string SpanRef = @"[Пп]рол[её]т[а-я]*\s+([0-9][\w/]*)\s*[–—-]\s*([0-9][\w/,:]*)";
        /// <summary>A long slack span: its length and the section it is laid with.</summary>
        public const string SlackLong = @"слабин[а-я]*\s+([0-9]+(?:[.,][0-9]+)?)\s*м\D+?([0-9]+)\s*мм²";

        public const string TurnAboveBranchCap = "Поворот линии на опоре ответвления ";
        public const string CrossingTurn = "Поворот магистрали на опоре пересечения ";
        public const string CrossingTurnEnd = " ° - пересечение ставят только на прямом участке";
        public const string CrossingSameSide = "Оба ответвления уходят по одну сторону магистрали";
        public const string CrossingDeviation = "Ответвление ";
        public const string CrossingDeviationIs = " отклоняется от перпендикуляра к магистрали на ";
        public const string CrossingDeviationMax = " °, допускается не более ";
        public const string CrossingDeviationEnd = " °";
        public const string CrossingSectionChange = "На опоре пересечения сечение не меняют";
        public const string WayNorth = "на север";
        public const string WaySouth = "на юг";
        public const string WayEast = "на восток";
        public const string WayWest = "на запад";
        /// <summary>Section change allowed on a support for any sections.</summary>
        public const string FromAnyToAny = "любого на любое";
        /// <summary>Section change that a table of the support's sheet rules.</summary>
        public const string TableNumber = "табл.";
    }

    /// <summary>Ending of a remark that rests on the program's own rule.</summary>
    internal static class RuleRemark
    {
        public const string Suffix = " (" + RemarkText.ProgramRule + ").";
    }
}
