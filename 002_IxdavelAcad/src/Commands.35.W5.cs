namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>A number in the plug-in's default format (the frame dump of Commands.35.cs).</summary>
        internal static string FormatNumber(double value) => App.Num(value);
    }
}
