using System.Collections.Generic;
using System.Linq;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Состояние линии (трассы, участка после опоры): хранится своим названием, поэтому заголовок
/// состояния — оно само. Незаданное или неизвестное состояние — существующая линия.
/// </summary>
public static class LineStatus
{
    public static string Existing => StringTable.ajD();
    public static string Designed => StringTable.StatusDesigned();
    public static string Rebuilt => StringTable.aJm();
    public static string Hold => StringTable.aDr();
    public static string Dismantle => StringTable.StatusDismantle();

    /// <summary>Название линии, у которой нет питания (нет ни ТП, ни питающей линии).</summary>
    public const string NoPower = "без питания";

    /// <summary>Все состояния по порядку выбора.</summary>
    public static List<string> All => new[] { Existing, Designed, Rebuilt, Hold, Dismantle }.Distinct().ToList();

    public static string Parse(string stored) => stored != null && All.Contains(stored) ? stored : Existing;

    public static string Title(string status) => status ?? Existing;

    public static string FromTitle(string title) => title ?? Existing;

    public static string Short(string status) => Title(status);
}

/// <summary>Правила имён в таблицах.</summary>
public static class TableRules
{
    /// <summary>Начало названия ответвления.</summary>
    public const string BranchLead = "отп. ";
}
