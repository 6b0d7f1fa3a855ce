using Ixdavel.Core.Placement;

namespace Ixdavel.Core
{
    /// <summary>
    /// Support type codes and number formats the plug-in's slack (jumper) span commands use, named
    /// after the codes of the support reference (<see cref="Codes"/>).
    /// </summary>
    public static class Constants
    {
        /// <summary>Intermediate (straight) support.</summary>
        public const string ConcreteStraight = Codes.Through;
        /// <summary>Intermediate angle support; its reference angle limit says how far it turns.</summary>
        public const string ConcreteHighCorner = Codes.Angle;
        /// <summary>Anchor support, as the route placer looks it up.</summary>
        public const string ConcreteHighAnchor = SupportAssortment.Anchor;
        /// <summary>End support, used above the angle limit of the corner type.</summary>
        public const string ConcreteHighEnd = Codes.End;
        /// <summary>The slack span's own anchor support.</summary>
        public const string ConcreteL900 = SupportAssortment.SlackAnchor;
        /// <summary>Line supports a slack start may take over: straight and turning.</summary>
        public const string LineStraight = Codes.Through;
        public const string LineTurn = Codes.Angle;
        /// <summary>Number formats: metres to one decimal, degrees whole.</summary>
        public const string Meter = "0.#";
        public const string Degree = "0";
    }
}
