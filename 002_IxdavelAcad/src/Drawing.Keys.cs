using App.Text;

namespace Ixdavel.Acad;

/// <summary>Ключи данных трасс и общие части текстов сообщений.</summary>
public static partial class Drawing
{
    /// <summary>Имя (ТП, линии) в данных объекта.</summary>
    public const string KName = "name";

    /// <summary>Вершины трассы в её данных.</summary>
    public const string KPts = NzStore.KeyVerts;
    public const string KeyVerts = NzStore.KeyVerts;

    /// <summary>Запрет присоединения (снимается при подключении линии к ТП).</summary>
    public const string KDeny = "deny";

    /// <summary>Цепь освещения в данных трассы.</summary>
    public const string KLightCircuit = NzStore.KeyLightingCircuit;

    public const string KindLine = NzStore.KindLine;

    /// <summary>Разделитель ключа цепи и поля (RouteCircuits).</summary>
    public const string CircuitSep = ".";

    /// <summary>Вводной аппарат по умолчанию — автоматический выключатель; защиты нет.</summary>
    public const string CbNo = DeviceKinds.CircuitBreaker;
    public const string ProtNone = DeviceKinds.None;

    /// <summary>Питатель на второй секции шин.</summary>
    public const string Bus2U = "2";

    /// <summary>Начало имени новой линии.</summary>
    public static string LineNamePrefix => StringTable.LineNamePrefix();

    // части сообщений
    public const string Sep = "; ";
    public const string OrSep = " или ";
    public const string AmpMark = " кВА";
    public const string Text2 = "2×";
    public const string Text3 = "+";

    /// <summary>Ключ данных трассы: шаг размеров пролётов (снимается вместе с размерами).</summary>
    public const string SpanDimAppName = "spandim";

    /// <summary>Слой ответвлений — слой трасс.</summary>
    public const string BranchLayer = LayerRoute;

    /// <summary>Слой опор.</summary>
    public const string LayerPole = LayerPoles;

    /// <summary>Слой точек определения (не печатается).</summary>
    public const string DefPointsLayer = "Defpoints";
}
