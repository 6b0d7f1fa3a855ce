/*
 * Maps meter-installation keys to membership checks, placement groups and Czech display labels.
 * Normalize keeps "split" and every key listed in Cabinets, and turns anything else into "none".
 * Title builds its label by calling Short for any key in Cabinets. Each plastic variant differs
 * from its plain key only by the "-p" suffix, which IsPlastic tests and Place folds away.
 */
using System;

namespace Ixdavel.Core.Loads;

/// <summary>
/// The kinds of accounting meter installation a consumer can be given, stored as short keys.
/// </summary>
public static class MeterKinds
{
    public const string None = "none";
    public const string Split = "split";
    public const string Cabinet = "cabinet";
    public const string CabinetPlastic = "cabinet-p";
    public const string Stand = "stand";
    public const string StandPlastic = "stand-p";
    public const string Prist = "prist";
    public const string Wall = "wall";
    public const string WallPlastic = "wall-p";

    /// <summary>
    /// Searches the whole Cabinets array, so stand, prist and wall keys count too; null gives
    /// false.
    /// </summary>
    public static bool IsCabinet(string? kind) => kind is not null && Array.IndexOf(Cabinets, kind) >= 0;
    /// <summary>True for the plastic variants.</summary>
    public static bool IsPlastic(string? kind) => kind is not null && kind.EndsWith("-p", StringComparison.Ordinal);

    /// <summary>Which placement a kind stands for, its plastic variant sharing the plain one's;
    /// "" for any other value.</summary>
    public static string Place(string? kind) => kind switch
    {
        Cabinet or CabinetPlastic => Cabinet,
        Stand or StandPlastic => Stand,
        Prist => Prist,
        Wall or WallPlastic => Wall,
        _ => string.Empty,
    };

    /// <summary>
    /// For example, "stand-p" is kept, while null, "none" or an unknown "foo" all become "none".
    /// </summary>
    public static string Normalize(string? value) =>
        value == Split || IsCabinet(value) ? value! : None;
    public static string DefaultFor(ConsumerKind kind) =>
        kind == ConsumerKind.Lighting ? None : Split;
    /// <summary>
    /// "wall" gives the cabinet prefix plus Short("wall"); null, "none" or an unknown key gives the
    /// unresolved title.
    /// </summary>
    public static string Title(string? kind) =>
        kind == Split ? "OČ + VP – oddělené"
        : !IsCabinet(kind) ? "Nevyřešeno"
        : "Skříňka z vnesené sady – " + Short(kind);
    public static string Short(string? kind) => kind switch
    {
        Split => "OČ + VP – plastické",
        Cabinet => "Dřevěná skříň",
        CabinetPlastic => "Plastická skříň",
        Stand => "OČ a VP – stojan se dvěma sloupci, doprava, plastické",
        StandPlastic => "Stojan se dvěma sloupci, doprava",
        Prist => "Přístřešek – stojan se dvěma sloupci, doleva",
        Wall => "Stěna – stojan k uchycení drátu, plastické",
        WallPlastic => "Stěna, plastické",
        _ => "—",
    };

    /// <summary>
    /// Adding a key here makes Normalize keep it and Title prefix it.
    /// </summary>
    public static readonly string[] Cabinets =
    {
        Cabinet, CabinetPlastic, Stand, StandPlastic, Prist, Wall, WallPlastic,
    };
}
