/*
 * Layout settings, with MaxCables defaulting to 6 and MaxSlots to 4.
 */
namespace Ixdavel.Core.Kl;
public sealed class LayoutRules {
    public int MaxCables { get; set; } = 6;
    public int MaxSlots { get; set; } = 4;
    public bool Cat2Apart { get; set; }
}
