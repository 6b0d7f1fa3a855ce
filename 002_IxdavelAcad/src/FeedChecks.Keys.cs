namespace Ixdavel.Acad;

/// <summary>Ключи данных ТП в её вставке и данных питателя в трассе линии.</summary>
public static partial class FeedChecks
{
    /// <summary>Ключ вида объекта и вид «ТП».</summary>
    const string Kind = NzStore.FieldKind;
    const string KindValue = "tp";
    const string KName = Drawing.KName;

    // трансформаторы, вводной аппарат, защита ввода, секционный аппарат
    const string Trans = "tr1";
    const string Trans2 = "tr2";
    const string Input1 = "in";
    const string Cb1T = "in.t";
    const string Cb1A = "in.a";
    const string Prot1 = "prot";
    const string Prot1T = "prot.t";
    const string Prot1A = "prot.a";
    const string Coupler = "cpl";
    const string CouplerT = "cpl.t";
    public const string CouplerA = "cpl.a";
    const string ManualBase = "manrot";

    /// <summary>Существующая ТП; с номером секции — её существующая нагрузка.</summary>
    public const string Existing = "ex";
    const string KEx = "ex.k";
    const string FieldSep = ";";
    const string SourceKey = ".src";
    const string Comp = ".c";
    const string Bymeasure = ".meas";

    // поля питателя (ключ цепи — RouteCircuits.Key)
    const string FApparatus = "app";
    const string FNominal = "nom";
    const string FTrip = "trip";
    const string FUnz = "unz";
    const string FInst = "inst";
    const string FCurve = "curve";
    const string FCatalog = "cat";
    const string FFuse = "fuse";
    const string FBus = "bus";

    /// <summary>Начало ключа линии ТП, заданной кабелем (дальше — handle кабеля).</summary>
    const string CableKeyPrefix = "kl:";

    /// <summary>Начало имени новой ТП.</summary>
    const string TpPrefix = "ТП-";

    /// <summary>Форматы чисел (App.Num): мощности и пролёты, длины.</summary>
    const string NumberFormat = "0.##";
    const string MetersFormat = "0.#";
}
