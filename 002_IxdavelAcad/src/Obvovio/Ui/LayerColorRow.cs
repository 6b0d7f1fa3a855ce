/*
 * Plain mutable record for one layer: three text fields, an optional color and weight, and a
 * separate default for each.
 */
using App.Text;

namespace Obvovio.Ui;

public sealed class LayerColorRow
{
    public string Layer = StringTable.GetString30();
    public string Title = StringTable.GetString30();
    public string Group = StringTable.GetString30();
    public short? Color;
    public int? Weight;
    public short DefaultColor = 7;
    public int DefaultWeight = -3;
}
