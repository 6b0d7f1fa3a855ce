using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad
{
    // Helpers of the road-lighting report (Commands.62.cs).
    public partial class Commands
    {
        /// <summary>Row kinds of a report table (see Ui.Dialogs.ReportBlock.Kinds).</summary>
        private static class Note
        {
            /// <summary>A computed value shown as it is, without a check: the plain text row.</summary>
            internal const int Out = 0;
        }

        /// <summary>
        /// A lamp of the project's own poles (route and power-line poles, which carry no source
        /// record) lights the roadway; separate outdoor lamps (EnOut, with their source) stand
        /// beside the route.
        /// </summary>
        private static bool IlluminatesRoad(LampPlace lamp) => string.IsNullOrEmpty(lamp.Source);
    }
}
