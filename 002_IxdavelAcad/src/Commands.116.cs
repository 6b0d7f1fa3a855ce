using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Ступени запроса трассы кабеля.
    /// </summary>
    internal const string CableStepNext =
        "\nШАГ 1 из 2 — КАБЕЛЬ: ещё точка поворота, уже {0} м; Enter — кабель закончен, последняя точка — первая опора ВЛИ (концевая с муфтой): ";
    /// <summary>
    /// This prompt has no placeholder, while the "Next" prompts take the length so far in {0}.
    /// </summary>
    internal const string VliStepFirst =
        "\nШАГ 2 из 2 — трасса ВЛИ: следующая точка трассы (поворот или конец линии); Enter — линия закончена: ";
    internal const string VliStepNext =
        "\nШАГ 2 из 2 — трасса ВЛИ: ещё точка трассы, уже {0} м; Enter — линия закончена: ";

    internal const double ConvergeGapM = 2.0;

    internal static (List<ObjectId> Lines, string Offer, string Re)? ConvergeOffer;

    /// <summary>Доля общего участка двух ВЛ от короткой: больше — одна ВЛ дважды, не два ввода.</summary>
    internal const double CoaxialDupShare = 0.90;
    internal const double CoaxialDupM = 20.0;

    /// <summary>
    /// Типовое отопление жилого дома, кВт — значение по умолчанию, не норма.
    /// </summary>
    internal const double DefaultHouseHeatingKw = 10;

    /// <summary>
    /// The text repeats DefaultHouseHeatingKw, so both must change together.
    /// </summary>
    internal const string DefaultHeatingNote =
        "отопление 10 кВт — значение по умолчанию (не норма), уточните";

    /// <summary>
    /// Обозначение комбинированного спецификационного документа.
    /// </summary>
    internal const string SpecDocument = ".СО";

    internal const string SpecCableTitle =
        "Спецификация оборудования, изделий и материалов";

    /// <summary>
    /// Приписка расчётной таблицы.
    /// </summary>
    internal const string CalcTableKind = "calctab";

    private static bool _labelWarned;

    private const string KeepDataQuestion =
        "Сохранить данные линии (наименование, аппарат защиты, уставки) для повторного подключения?\n\n«Да» — они останутся у трассы и подставятся, когда её снова подключат к ТП.\n«Нет» — стереть.";

    /// <summary>
    /// Each thread sees its own list, which stays null on a thread that never set it.
    /// </summary>
    [ThreadStatic]
    internal static List<(string, ObjectId)> SpareFrames;

    public const string SpareTitle = "Листы без таблицы";

    private static bool EmptyDeleteNext;
    private const string EmptyKey = "spec#9";
    private const string EmptyOldRow = "Изделие прежней версии программы (проверка)";
    private static int _emptyNeed;
    private static int _emptyTotal;

    private static EnPoleRecord _enTemplate;
    private static double _enLastStepM;
    private static (string, int, int, bool)? _enLastLine;
    private static EnOutLampRecord _outTemplate;

    private const string SchemeFrameTitle = "Поопорная схема линий наружного освещения";
    private const double SchemeHeadW = 26;
    private const double SchemeSegW = 10;
    private const double SchemePoleW = 11;

    private const double GeoCorridorM = 12;
    private static (string, int, int, int)? _klLast;
    internal const double SameAxisM = 0.3;
    internal static List<string> TidySkipLog;

    private const string KtpLine = "Отх.линия НКУ";
    private const string KtpInput = "Ввод НКУ";
    internal const string DefaultKtpConductors = "PEN";

    internal const string LiveDocKind = "kldoc";
    internal static List<string> LiveLog;
    private const string PreviewLayer = "NZ_ПРЕДПРОСМОТР";

    private static Point3d _updSpecCorner;
    private static Point3d _updLongCorner;
    private const double UpdTh = 0.9862855603019955;
    private const string UpdDgu = "Дизель генераторная установка 800кВа (ДГУ) во всепогодном исполнении";

    internal const string SpecOwnKey = "IXDAVEL_SPEC_OWN";
    internal const int SpecOwnFields = 7;
    internal const string SpecOwnSection = "Прочее оборудование и материалы";

    private const string TkOffText =
        "Участки «ТК» выключены в «Параметрах» (Оформление → «Траншеи — участками ТК»): номера траншей — наименования из карточек траншей.";

    private const string GroupCalc = "Расчёт";
    private const string GroupSchemes = "Схемы";
    private const string GroupTables = "Таблицы и ведомости";
    private const string GroupSections = "Разрезы траншей";
    private const string GroupPlan = "На плане";

    internal static string UpdKeysNext;

    public const string GpUcsName = "ГП";

    private static double _walkAngle;
    private const double CorridorGapM = 2.5;

    internal static string BuildLineCaption(string lineName, string target, bool on)
    {
        string head = $"{StringTable.LineCaptionHead()}{lineName}{StringTable.Separator()}{target}{StringTable.LineCaptionTail()}";
        return head + (on ? StringTable.LineCaptionOn() : StringTable.LineCaptionOff());
    }

    /// <summary>
    /// Sums the segment lengths, so a path with fewer than two points gives 0.
    /// </summary>
    private static double BuildInstallationRows(IReadOnlyList<Point3d> path)
    {
        double length = 0;
        for (int i = 1; i < path.Count; i++)
            length += path[i - 1].DistanceTo(path[i]);
        return length;
    }

    internal static string ResolveExitCableMark(ProjectSettings ps)
    {
        // An empty mark, or one missing from the reference, falls back to the default mark of a
        // new line record.
        if (ps.ExitCableMark.Length <= 0 || CableLayout.Reference.Cable(ps.ExitCableMark) == null)
            return new KlLineRecord().Mark;
        return ps.ExitCableMark;
    }

    internal static (string Mark, int Cores, int Section) ExitCableSpec(ProjectSettings ps, int load, string mark = null)
    {
        // A mark passed in is used as given, without the reference check.
        if (mark == null)
            mark = ResolveExitCableMark(ps);
        var cable = CableLayout.Reference.Cable(mark);
        int section = ExitCable.Section(load, ExitCable.Series(cable), ps.ExitCableStepUp);
        return (mark, cable?.DefaultCores ?? 4, section);
    }

}
