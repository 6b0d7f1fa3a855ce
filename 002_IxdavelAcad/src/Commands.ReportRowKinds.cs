namespace Ixdavel.Acad
{
    // Helpers of the road-lighting report (Commands.Illuminance.cs).
    public partial class Commands
    {
        /// <summary>Row kinds of a report table (see Ui.Dialogs.ReportBlock.Kinds).</summary>
        private static class Note
        {
            /// <summary>A computed value shown as it is, without a check: the plain text row.</summary>
            internal const int Out = 0;
        }
    }
}
