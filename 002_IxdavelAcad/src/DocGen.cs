namespace Ixdavel.Acad;

/// <summary>Общие части документов-таблиц.</summary>
public static class DocGen
{
    /// <summary>Начало первой ячейки шапки на продолжении таблицы.</summary>
    public const string Continuation = "Продолжение. ";
}
