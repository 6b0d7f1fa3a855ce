/*
 * Holds a key, a display label and an optional number; ToString returns the label.
 */
namespace Ixdavel.Core.Loads
{
    public sealed class TableRow
    {
        public string Key { get; set; } = "";

        public string Label { get; set; } = "";

        public double? First { get; set; }

        public override string ToString() => Label;
    }
}
