namespace Ixdavel.Acad;

/// <summary>
/// Тексты документов, записанные в исходнике по-русски: T отдаёт текст как он есть (язык документов — русский).
/// </summary>
internal static class Lang
{
    public static string T(string text) => text ?? "";
}
