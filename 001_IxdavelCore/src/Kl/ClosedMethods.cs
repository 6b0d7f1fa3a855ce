/*
 * Maps a stored crossing method to its canonical code and to short and full labels, treating every
 * value other than Prokol, unknown ones included, as Gnb.
 */
namespace Ixdavel.Core.Kl;

/// <summary>
/// Sposoby zakrytogo perekhoda.
/// </summary>
public static class ClosedMethods
{
    public const string Gnb = "gnb";      // gorizontal'no-napravlennoe burenie
    public const string Prokol = "prokol"; // prokol

    public static string Normalize(string m) => m == Prokol ? Prokol : Gnb;

    public static string Short(string m) => m == Prokol ? "Бестренч.\nпрокол" : "Бестренч.\nГНБ";

    public static string Full(string m) => m == Prokol ? "Бестренчевой прокол" : "ГНБ";
}
