using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Keys and values of the data a cable line (КЛ) polyline stores in its object data
/// (<see cref="NzStore"/>), as <see cref="CableLayout.ReadLine"/> reads and
/// <see cref="CableLayout.WriteLine"/> writes them, plus the few fixed values those two use.
/// </summary>
internal static class ThrenSchema
{
    // record kind
    public const string K = NzStore.FieldKind;
    public const string Kl = "kl";

    // cable
    public const string Name = "name";
    public const string Mark = "mark";
    public const string Cores = "cores";
    public const string Section = "sect";
    public const string Parallel = "par";
    public const string Cat1 = "cat1";
    public const string Overload = "overload";
    public const string SectionManual = "sectman";
    public const string FeederManual = "feedman";
    public const string Slack = "slack";
    public const string EndsExtra = "endsextra";
    public const string VliC = "vlic";

    // ends and links (handles); PaStart/PaEnd are the older keys read when the current ones are missing
    public const string CutStart = "start";
    public const string CutEnd = "end";
    public const string PaStart = "from";
    public const string PaEnd = "to";
    public const string StartText = "starttext";
    public const string EndText = "endtext";
    public const string Reserve = "reserve";
    public const string Beside = "beside";

    // end points saved to detect a moved polyline ("x;y")
    public const string CQn = "p0";
    public const string CQO = "p1";

    // prefixes of keyed groups
    public const string TrenchPfx = "tr.";
    public const string LayPfx = "lay";
    public const string KlExtraPfx = PoleLayout.KeyPrefix;

    // feeder apparatus
    public const string ApType = "aptype";
    public const string Nominal = "nom";
    public const string Trip = "trip";
    public const string Instant = "inst";
    public const string TimeSp = "trips";
    public const string Curve = "curve";
    public const string Catalog = "cat";
    public const string Fuse = "fuse";
    public const string Unz = "unz";
    public const string UnzA = "unza";
    public const string UnzK = "unzk";
    public const string UnzS = "unzs";

    // board side
    public const string RedN = "redn";
    public const string Bus = "bus";
    public const string SwitchOn = "swon";
    public const string SwitchType = "swtype";
    public const string SwitchA = "swa";
    public const string VruInput = "vruin";
    public const string VruFrom = "vrufrom";

    // metering
    public const string Place = "mplace";
    public const string ViaCt = "viact";
    public const string CtIn = "ctin";
    public const string CtRatio = "ctratio";
    public const string CtClass = "ctclass";
    public const string Device = "meter";
    public const string Input = "min.";
    public const string AfterMeter = "mafter.";
    public const string Cabinet = "cabinet";
    public const string ControlCable = "ctrlcable";
    public const string HeadLaying = "headlay";
    public const string HeadLength = "headlen";
    public const string HeadMark = "headmark";
    public const string HeadCores = "headcores";
    public const string HeadSect = "headsect";

    // stored values
    public const string Nz = "";
    public const string Yes = "1";
    public const string One1 = "2";
    public const string No0 = "0";
    /// <summary>Default meter place and default device kind: none given.</summary>
    public const string In0 = "";
    /// <summary>Meter place outdoors, where the current transformers stand in the cabinet.</summary>
    public const string PlOut = "out";
    /// <summary>Supply sources a board line may name (input 1 of a 0.4 kV board with 64 A, inputs 1/2, automatic transfer).</summary>
    public const string ZhoV1_64 = "v1-64";
    public const string Jo_V1 = "v1";
    public const string Jo_V2 = "v2";
    public const string JoA = "avr";

    // formats and separators
    public const string F2 = "0.##";
    public const string Fx = "0.##";
    public const string Xg = "G17";
    public const string Cc = ";";
    public const string Bw = ",";
    public const string Plus = " + ";

    // names
    public const string Tn = "Т";
    public const string W = "W";
    public const string PrefixW = "W";
    public const string PrefixB = "Л";

    /// <summary>DXF class name of the polylines cable lines are drawn with.</summary>
    public const string Acdbpl = "LWPOLYLINE";

    // shown texts
    public static string KlMarkDflt => StringTable.DefaultCableMark();
    public static string PolePfx => StringTable.Pole();
    public static string PoleM => StringTable.MetreUnit();
    public static string PoleDflt => StringTable.NoRiseText();
}
