/*
 * Project-wide settings for a drawing are kept as properties with defaults and stored as a
 * key/value Xrecord in the database's named objects dictionary. Load starts from a new instance
 * and overlays each key found in the parsed record, checking format and range. It then reads the
 * lamp list, which may overwrite the lamp fields from its first entry. Save turns the properties
 * back into invariant-culture strings, writing some keys only when they differ from the value Load
 * assumes when the key is absent, and stores them with the lamp list in one transaction. ToUnits
 * and U convert metres to drawing units through MetersPerUnit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public sealed partial class ProjectSettings
{
    public const string StoreKey = "IXDAVEL_PROJECT";

    private const string DictKey = "IXDAVEL_PROJECT";

    public const string KlPrefixStb = "W1.";
    public const string KlPrefixOld = "КЛ-";
    public const string KlPrefixLighting = "W4.";

    /// <summary>
    /// Supplies the initial value of Section. Any exception from reading the reference value is
    /// swallowed, and a zero or negative value also gives null. A null Section makes IsComplete
    /// false and appears in MissingText, so the user must then pick a section.
    /// </summary>
    private static int? DefaultSection()
    {
        try
        {
            int n = NetCalc.Reference.MinSectionSettlement;
            return n > 0 ? n : null;
        }
        catch
        {
            return null;
        }
    }

    public bool Lighting { get; set; }

    /// <summary>
    /// Load accepts a stored value only if it parses as a plain non-negative integer greater than
    /// zero. Otherwise this default stays.
    /// </summary>
    public int LightSection { get; set; } = 16;

    /// <summary>
    /// Load accepts only 1 or 2 from the record. Any other stored count keeps this default.
    /// </summary>
    public int LightCores { get; set; } = 1;

    /// <summary>
    /// Replaced in Load by the list read through LampList. If that read throws, the error is logged
    /// and this empty list is kept.
    /// </summary>
    public List<Ixdavel.Core.Lighting.LampMark> Lamps { get; set; } = new();

    public string LampFile { get; set; } = "";

    public string LampName { get; set; } = "";

    public double LampPowerW { get; set; }

    public double LampTiltDeg { get; set; }

    public double LampArmM { get; set; }

    public double LuxStepM { get; set; } = 2;

    /// <summary>
    /// When the record has no key for this flag, Load sets it true only if both LampTiltDeg and
    /// LampArmM are zero.
    /// </summary>
    public bool LampByBracket { get; set; } = true;

    /// <summary>
    /// Null means the key was absent. When the key is present, Load stores Num(..., 0), so a stored
    /// non-positive or unparsable value becomes 0 rather than null. LampCos and LampKz follow the
    /// same rule.
    /// </summary>
    public double? LampHeightM { get; set; }

    public double? LampCos { get; set; }

    public double? LampKz { get; set; }

    public bool InSettlement { get; set; } = true;

    public bool Rural { get; set; } = true;

    public bool KeepSpans { get; set; } = true;

    /// <summary>
    /// Load copies the stored text without checking it.
    /// </summary>
    public string CalcTableKinds { get; set; } = "leg,standart";

    public string CalcTableOff { get; set; } = "";

    /// <summary>
    /// Load replaces this default only when the stored text equals one specific alternative value.
    /// Any other stored text is ignored.
    /// </summary>
    public string AmpacityDoc { get; set; } = "СТБ 1070-2015";

    public double GrowthPercent { get; set; } = 0;

    /// <summary>
    /// Null unless the record holds a value greater than zero. Save writes the key only when this
    /// has a value.
    /// </summary>
    public double? LossLimitPercent { get; set; }

    public bool GeoBound { get; set; }

    public bool GeoChecked { get; set; }

    public string GeoName { get; set; } = "";

    public bool KtpFactoryBlocks { get; set; } = true;

    public bool PairsCat2Apart { get; set; }

    public double DeltaUTempC { get; set; } = 20;

    /// <summary>
    /// Wind and Ice are required. A null here makes IsComplete false, and Save then omits the key.
    /// </summary>
    public string Wind { get; set; } = StringTable.GetString1693();

    public string Ice { get; set; } = StringTable.GetString1694();

    public bool? BuiltUp { get; set; } = true;

    /// <summary>
    /// Nullable so that a missing scale can be reported by MissingText. ToUnits treats null as 1.
    /// </summary>
    public double? MetersPerUnit { get; set; } = 1.0;
public double TextHeightM { get; set; } = 1.25;
    public double PoleDiameterM { get; set; } = 1.25;
    /// <summary>
    /// Evaluated once per new instance, so each Load starts from the current reference value before
    /// the record overrides it.
    /// </summary>
    public int? Section { get; set; } = DefaultSection();
    /// <summary>
    /// DropUselessReserve clears this when it does not exceed Section. Save writes it only when it
    /// has a value.
    /// </summary>
    public int? StepSection { get; set; }

    public bool ManualStep { get; set; }

    public double ManualStepM { get; set; } = 30;

    /// <summary>
    /// Null until a non-empty method is loaded or assigned. DefaultHouseRow compares it with one
    /// specific method string to choose which default house row to use.
    /// </summary>
    public string LoadMethod { get; set; }

    public bool TapeEverywhere { get; set; } = true;

    public bool CrossingPipeFirst { get; set; } = true;

    public bool CrossingNumberOnly { get; set; } = true;

    public double SlackMaxM { get; set; } = 15;

    public double CableReservePercent { get; set; } = 5;

    public double ShortCircuitTempC { get; set; } = 20;

    public double WireReservePercent { get; set; } = 5;

    public bool SpecByPurpose { get; set; } = true;

    public bool SplitTables { get; set; } = true;

    /// <summary>
    /// Accepted by Load only when it equals one of the two values that LongTablesMode recognises.
    /// Empty means LongTablesMode derives the mode from SplitTables.
    /// </summary>
    public string LongTables { get; set; } = "";

    /// <summary>
    /// Load reads GeoDx and GeoDy only when GeoBound is stored as yes. Save writes them only while
    /// GeoBound is true.
    /// </summary>
    public double GeoDx { get; set; }
    public double GeoDy { get; set; }

    public bool LabelMasks { get; set; }

    public bool SpanLabels { get; set; } = true;

    public bool SpanLabelMeters { get; set; }

    public bool HouseCaption { get; set; } = true;

    public bool InstallLabels { get; set; } = true;

    public string InstallLabelsOff { get; set; } = StringTable.GetString1696();

    /// <summary>
    /// Null when the record holds neither a usable slope nor a usable angle. Load accepts a stored
    /// slope only in the range 0 to 3.
    /// </summary>
    public double? TrenchSlopeM { get; set; }

    public bool SchemePairLinks { get; set; }

    /// <summary>
    /// Load accepts only a plain positive integer. Save writes an empty string when this is null.
    /// </summary>
    public int? SoilGroup { get; set; }

    /// <summary>
    /// Load accepts only 0 to 3 and falls back to 0 otherwise. Save omits the key for 0.
    /// </summary>
    public int SchemeKind { get; set; }

    public string GroundElectrode { get; set; } = "";

    /// <summary>
    /// Null unless the record holds a value that is not blank after trimming. Load stores it
    /// trimmed.
    /// </summary>
    public string KlNamePrefix { get; set; }

    public string EntryGroundDefault { get; set; } = StringTable.GetString1699();

    /// <summary>
    /// Load accepts only 1 to 20 electrodes. Other stored counts keep the default of 2.
    /// </summary>
    public int GroundElectrodes { get; set; } = 2;

    public bool SchemeCompact { get; set; } = true;

    public string SchemeLinesOff { get; set; } = "";

    public string HouseLabelStyle { get; set; } = StringTable.GetString1697();

    public string LastStreet { get; set; } = "";

    public string LineNameSpans { get; set; } = StringTable.GetString1644();

    public bool KlLabelNamesOnly { get; set; } = true;

    public bool ProximityFromAxis { get; set; }

    public double KlLineWidthMm { get; set; } = 0.7;

    public double TkTextHeightM { get; set; } = 1;

    public bool TkAlong { get; set; } = true;

    public bool HeatingThreePhase { get; set; } = true;

    public bool ExitCableStepUp { get; set; } = true;

    public string ExitCableMark { get; set; } = "";

    public string RouteLtNew { get; set; } = "";

    public string RouteLtExisting { get; set; } = "";

    public string RouteLtDismantle { get; set; } = "";

    /// <summary>
    /// Load accepts only 0.1 to 10. Save omits the key when the scale is within 1e-9 of 1, so an
    /// absent key reloads as this default.
    /// </summary>
    public double RouteLtScale { get; set; } = 1.0;

    /// <summary>
    /// Load accepts a stored scale only in the range 1 to 2.5.
    /// </summary>
    public double GroundSymbolScale { get; set; } = 1.5;

    /// <summary>
    /// Load accepts 60 to 2000 mm for this and 60 to 3000 mm for SchemePartWidthMm.
    /// </summary>
    public double SchemePartMm { get; set; } = 350;

    public double SchemePartWidthMm { get; set; } = 395;

    public string DefaultHouseStp { get; set; } = "";

    public string DefaultHouseSp { get; set; } = "";

    public bool TrenchSections { get; set; } = true;

    public string ObjectName { get; set; } = "";

    public string JointMaker { get; set; } = StringTable.GetString1698();

    public string PipeCompaction { get; set; } = "";

    public double TrenchLabelStepM { get; set; } = 50;

    public bool PickUnz { get; set; } = true;

    public string PickMaker { get; set; } = StringTable.GetString1700();

    public int PickMinSection { get; set; } = 4;

    public int PickMaxSection { get; set; } = 240;

    /// <summary>
    /// Set by Load to the database it read from. TakeHidden copies it only when this instance has
    /// none.
    /// </summary>
    internal Database Db { get; set; }

    public string DefaultHouseRow => LoadMethod == StringTable.GetString1578() ? DefaultHouseSp : DefaultHouseStp;

    /// <summary>
    /// Returns LongTables when it holds one of the two recognised modes. Otherwise the mode is
    /// chosen from SplitTables, so an empty or unknown LongTables still yields one of the same two
    /// strings.
    /// </summary>
    public string LongTablesMode
    {
        get
        {
            if (LongTables == StringTable.GetString1579() || LongTables == StringTable.GetString1580())
                return LongTables;
            return SplitTables ? StringTable.GetString1580() : StringTable.GetString1579();
        }
    }

    /// <summary>
    /// Joins fixed text pieces with the core count and the section. For example, with the defaults
    /// of 1 core and section 16, both numbers appear in that order between the fixed pieces.
    /// </summary>
    public string LightWireText => $"{StringTable.Text1012()}{LightCores}{StringTable.GetString1581()}{LightSection}";

    /// <summary>
    /// Checks the same five values that MissingText reports. A true result means MissingText
    /// returns an empty string.
    /// </summary>
    public bool IsComplete => Wind != null && Ice != null && BuiltUp.HasValue && MetersPerUnit.HasValue && Section.HasValue;

    /// <summary>
    /// Drawing units per millimetre of paper, taking TextHeightM as the height of 2.5 mm text. With
    /// the defaults 1.25 m and MetersPerUnit 1, this is 1.25 / 2.5 = 0.5.
    /// </summary>
    public double UnitsPerPaperMm => ToUnits(TextHeightM) / 2.5;

    /// <summary>
    /// Clears StepSection when it is not larger than Section and returns a message naming both
    /// values. The check is skipped when the step is set manually or either value is null. For
    /// example, StepSection 16 with Section 25 is cleared and a message is returned. StepSection 35
    /// with Section 25 is kept and the result is null.
    /// </summary>
    public string DropUselessReserve()
    {
        if (ManualStep || StepSection is not int step || Section is not int section || step > section)
            return null;

        StepSection = null;
        return $"{StringTable.GetString1575()}{step}{StringTable.GetString1576()}{section}{StringTable.GetString1577()}";
    }

    /// <summary>
    /// Copies onto this instance the settings that are taken from another instance, such as the
    /// loaded one, rather than edited here. The copy includes lamp, geo-binding, pick and scheme
    /// fields. Lamps is a List, so after the copy both instances refer to the same list object.
    /// Fields not listed, such as Wind or Section, keep this instance's values.
    /// </summary>
    public void TakeHidden(ProjectSettings saved)
    {
        InSettlement = saved.InSettlement;
        KeepSpans = saved.KeepSpans;
        LoadMethod = saved.LoadMethod;
        TrenchLabelStepM = saved.TrenchLabelStepM;
        CalcTableKinds = saved.CalcTableKinds;
        CalcTableOff = saved.CalcTableOff;
        LastStreet = saved.LastStreet;
        SchemeKind = saved.SchemeKind;
        SchemeLinesOff = saved.SchemeLinesOff;
        SchemeCompact = saved.SchemeCompact;
        LampFile = saved.LampFile;
        LampName = saved.LampName;
        LampPowerW = saved.LampPowerW;
        LampHeightM = saved.LampHeightM;
        LampTiltDeg = saved.LampTiltDeg;
        LampArmM = saved.LampArmM;
        LampCos = saved.LampCos;
        LampKz = saved.LampKz;
        LuxStepM = saved.LuxStepM;
        LampByBracket = saved.LampByBracket;
        Lamps = saved.Lamps;
        if (Db == null)
            Db = saved.Db;
        GeoBound = saved.GeoBound;
        GeoDx = saved.GeoDx;
        GeoDy = saved.GeoDy;
        GeoChecked = saved.GeoChecked;
        GeoName = saved.GeoName;
        PickMaker = saved.PickMaker;
        PickMinSection = saved.PickMinSection;
        PickMaxSection = saved.PickMaxSection;
        PickUnz = saved.PickUnz;
    }

    /// <summary>
    /// Builds one entry for each required value that is missing, in a fixed order: scale, wind,
    /// ice, built-up and section. The entries are joined with a separator, and the result is an
    /// empty string when nothing is missing.
    /// </summary>
    public string MissingText()
    {
        var missing = new List<string>();
        if (!MetersPerUnit.HasValue)
            missing.Add(StringTable.GetString1582());
        if (Wind == null)
            missing.Add(StringTable.GetString1583());
        if (Ice == null)
            missing.Add(StringTable.GetString1584());
        if (!BuiltUp.HasValue)
            missing.Add(StringTable.GetString1585());
        if (!Section.HasValue)
            missing.Add(StringTable.GetString1586());
        return string.Join(StringTable.GetString223(), missing);
    }

    /// <summary>
    /// Divides metres by the metres per drawing unit. For example, with MetersPerUnit 0.001, 1.25 m
    /// becomes 1250 units. A null scale counts as 1, so metres pass through unchanged.
    /// </summary>
    public double ToUnits(double meters)
    {
        return meters / MetersPerUnit.GetValueOrDefault(1d);
    }

    /// <summary>Слой трасс.</summary>
    public const string RouteLayer = Drawing.LayerRoute;

    /// <summary>Metres to drawing units (short name used by the drawing code).</summary>
    public double U(double meters) => ToUnits(meters);

    /// <summary>
    /// Reads the settings Xrecord if the named objects dictionary holds one. Keys that are absent,
    /// or whose values fail the checks below, leave the constructor defaults in place. The lamp
    /// list is read even when no record exists. The transaction is committed before the instance is
    /// returned.
    /// </summary>
    public static ProjectSettings Load(Database db)
    {
        var settings = new ProjectSettings();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (nod.Contains(StringTable.GetString1587()) &&
                tr.GetObject(nod.GetAt(StringTable.GetString1587()), OpenMode.ForRead) is Xrecord rec)
            {
                // The parsed record is a flat string dictionary, and yes and no are the stored
                // forms of booleans. Some flags compare with yes, so they default to false when
                // absent. Others compare with no, so they default to true when absent.
                Dictionary<string, string> d = NzStore.Parse(rec);
                string yes = StringTable.GetString13();
                string no = StringTable.GetString342();

                // Returns the stored number only when it parses with the invariant culture and is
                // greater than zero. Otherwise it returns the fallback. For example, a stored "0"
                // or "-3" gives the fallback, as does "1,5" because the comma is not a decimal
                // separator in the invariant culture.
                double Num(string key, double fallback)
                {
                    return d.TryGetValue(key, out string text)
                        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                        && value > 0
                        ? value
                        : fallback;
                }

                // Unlike Num, this applies no sign or range check, so each caller tests the parsed
                // value itself. The value is 0 when the key is missing or does not parse.
                bool TryNumber(string key, out double value)
                {
                    value = 0;
                    return d.TryGetValue(key, out string text)
                        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                }

                // NumberStyles.None accepts only digits, with no sign, spaces or thousands
                // separators. A stored "-2" or " 3" therefore fails and the caller keeps its
                // default.
                bool TryCount(string key, out int value)
                {
                    value = 0;
                    return d.TryGetValue(key, out string text)
                        && int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
                }

                if (d.TryGetValue(StringTable.GetString1588(), out string wind))
                    settings.Wind = wind;
                if (d.TryGetValue(StringTable.GetString1589(), out string ice))
                    settings.Ice = ice;
                // Any stored text other than yes, including no, makes BuiltUp false. An absent key
                // keeps the default of true.
                if (d.TryGetValue(StringTable.GetString1590(), out string builtUp))
                    settings.BuiltUp = builtUp == yes;

                // The fallback is the current scale, or 1 if it is null. A stored non-positive
                // scale therefore cannot reach ToUnits as a divisor.
                settings.MetersPerUnit = Num(StringTable.GetString1591(), settings.MetersPerUnit.GetValueOrDefault(1d));
                settings.TextHeightM = Num(StringTable.GetString1592(), settings.TextHeightM);
                settings.PoleDiameterM = Num(StringTable.GetString1593(), settings.PoleDiameterM);
                if (d.TryGetValue(StringTable.Text849(), out string section))
                    settings.Section = int.Parse(section, CultureInfo.InvariantCulture);
                if (d.TryGetValue(StringTable.GetString1594(), out string stepSection))
                    settings.StepSection = int.Parse(stepSection, CultureInfo.InvariantCulture);
                // Stored as yes or no. An absent key means the step is not manual.
                settings.ManualStep = d.GetValueOrDefault(StringTable.GetString1595()) == yes;
                settings.ManualStepM = Num(StringTable.GetString1596(), settings.ManualStepM);
                if (TryNumber(StringTable.GetString1597(), out double slack) && slack > 0)
                    settings.SlackMaxM = slack;

                settings.Lighting = d.GetValueOrDefault(StringTable.GetString1598()) == yes;
                settings.LampFile = d.GetValueOrDefault(StringTable.GetString1599()) ?? "";
                settings.LampName = d.GetValueOrDefault(StringTable.GetString1600()) ?? "";
                // These use a fallback of 0, not the current property value. An unusable stored
                // value therefore resets them, except LuxStepM, which falls back to 2.
                settings.LampPowerW = Num(StringTable.GetString1601(), 0);
                settings.LampTiltDeg = Num(StringTable.GetString1602(), 0);
                settings.LampArmM = Num(StringTable.GetString1603(), 0);
                settings.LuxStepM = Num(StringTable.GetString1604(), 2);
                string bracket = d.GetValueOrDefault(StringTable.GetString1605());
                settings.LampByBracket = bracket != null
                    ? bracket == yes
                    : settings.LampTiltDeg == 0 && settings.LampArmM == 0;
                // Present keys always set a value, which is 0 when the stored text is unusable.
                // Only an absent key leaves the property null.
                if (d.ContainsKey(StringTable.GetString1606()))
                    settings.LampHeightM = Num(StringTable.GetString1606(), 0);
                if (d.ContainsKey(StringTable.GetString1607()))
                    settings.LampCos = Num(StringTable.GetString1607(), 0);
                if (d.ContainsKey(StringTable.GetString1608()))
                    settings.LampKz = Num(StringTable.GetString1608(), 0);
                if (TryCount(StringTable.GetString1609(), out int lightSection) && lightSection > 0)
                    settings.LightSection = lightSection;
                if (TryCount(StringTable.GetString1610(), out int cores) && (cores == 1 || cores == 2))
                    settings.LightCores = cores;

                if (d.TryGetValue(StringTable.GetString1611(), out string method) && method.Length > 0)
                    settings.LoadMethod = method;
                settings.GroundElectrode = d.GetValueOrDefault(StringTable.GetString1612()) ?? "";
                if (d.TryGetValue(StringTable.GetString1613(), out string entryGround))
                    settings.EntryGroundDefault = entryGround;
                if (TryCount(StringTable.GetString1614(), out int electrodes) && electrodes >= 1 && electrodes <= 20)
                    settings.GroundElectrodes = electrodes;
                settings.ShortCircuitTempC = Num(StringTable.GetString1615(), settings.ShortCircuitTempC);
                settings.DeltaUTempC = Num(StringTable.GetString1616(), settings.DeltaUTempC);
                if (TryNumber(StringTable.GetString1617(), out double wireReserve) && wireReserve >= 0)
                    settings.WireReservePercent = wireReserve;
                if (TryNumber(StringTable.GetString1618(), out double cableReserve) && cableReserve >= 0)
                    settings.CableReservePercent = cableReserve;
                if (d.TryGetValue(StringTable.GetString1619(), out string pipeFirst))
                    settings.CrossingPipeFirst = pipeFirst != no;
                if (d.TryGetValue(StringTable.GetString1620(), out string byPurpose))
                    settings.SpecByPurpose = byPurpose != no;
                if (d.TryGetValue(StringTable.GetString1621(), out string splitTables))
                    settings.SplitTables = splitTables != no;
                // Only the two recognised mode strings are taken, so LongTables never holds
                // another non-empty value after Load.
                if (d.TryGetValue(StringTable.GetString1622(), out string longTables)
                    && (longTables == StringTable.GetString1579() || longTables == StringTable.GetString1580()))
                    settings.LongTables = longTables;
                if (d.TryGetValue(StringTable.GetString1623(), out string numberOnly))
                    settings.CrossingNumberOnly = numberOnly != no;
                if (d.TryGetValue(StringTable.GetString1624(), out string tape))
                    settings.TapeEverywhere = tape != no;
                if (d.TryGetValue(StringTable.GetString1625(), out string masks))
                    settings.LabelMasks = masks == yes;
                // True unless the stored text equals the one specific off value. Save writes
                // either that value or another string, so anything else, including an absent key,
                // turns span labels on.
                settings.SpanLabels = d.GetValueOrDefault(StringTable.GetString1626()) != StringTable.GetString1627();
                settings.SpanLabelMeters = d.GetValueOrDefault(StringTable.GetString1628()) == yes;
                settings.HouseCaption = d.GetValueOrDefault(StringTable.GetString1629()) != no;
                settings.InstallLabels = d.GetValueOrDefault(StringTable.GetString1630()) != no;
                if (d.TryGetValue(StringTable.GetString1631(), out string installOff))
                    settings.InstallLabelsOff = installOff;
                settings.DefaultHouseStp = d.GetValueOrDefault(StringTable.GetString1632()) ?? "";
                if (TryNumber(StringTable.GetString1633(), out double symbolScale) && symbolScale >= 1 && symbolScale <= 2.5)
                    settings.GroundSymbolScale = symbolScale;
                if (TryNumber(StringTable.GetString1634(), out double partMm) && partMm >= 60 && partMm <= 2000)
                    settings.SchemePartMm = partMm;
                if (TryNumber(StringTable.GetString1635(), out double partWidthMm) && partWidthMm >= 60 && partWidthMm <= 3000)
                    settings.SchemePartWidthMm = partWidthMm;
                settings.DefaultHouseSp = d.GetValueOrDefault(StringTable.GetString1636()) ?? "";
                // int.TryParse here uses the current culture and default integer style, unlike
                // TryCount. Values outside 0 to 3, or an absent key, give scheme kind 0.
                settings.SchemeKind = int.TryParse(d.GetValueOrDefault(StringTable.GetString1637()), out int kind) && kind >= 0 && kind <= 3 ? kind : 0;
                settings.SchemeLinesOff = d.GetValueOrDefault(StringTable.GetString1638()) ?? "";
                settings.SchemeCompact = d.GetValueOrDefault(StringTable.GetString1639()) != no;
                string labelStyle = d.GetValueOrDefault(StringTable.GetString1640());
                if (!string.IsNullOrEmpty(labelStyle))
                    settings.HouseLabelStyle = labelStyle;
                settings.KlLabelNamesOnly = d.GetValueOrDefault(StringTable.GetString1641()) != no;
                string spans = d.GetValueOrDefault(StringTable.GetString1642());
                // Only the three recognised span-naming values are taken. Otherwise the default
                // from the constructor stays.
                if (spans == StringTable.GetString1643() || spans == StringTable.GetString1644() || spans == StringTable.GetString1645())
                    settings.LineNameSpans = spans;
                settings.LastStreet = d.GetValueOrDefault(StringTable.GetString1646()) ?? "";
                settings.ProximityFromAxis = d.GetValueOrDefault(StringTable.GetString1647()) == yes;
                settings.KlLineWidthMm = Num(StringTable.GetString1648(), settings.KlLineWidthMm);
                settings.TkTextHeightM = Num(StringTable.GetString1649(), settings.TkTextHeightM);
                settings.TkAlong = d.GetValueOrDefault(StringTable.GetString1650()) != no;
                settings.PairsCat2Apart = d.GetValueOrDefault(StringTable.GetString1651()) == yes;
                settings.HeatingThreePhase = d.GetValueOrDefault(StringTable.GetString1652()) != no;
                settings.ExitCableStepUp = d.GetValueOrDefault(StringTable.GetString1653()) != no;
                settings.ExitCableMark = d.GetValueOrDefault(StringTable.GetString1654()) ?? "";
                settings.RouteLtNew = d.GetValueOrDefault(StringTable.GetString1655()) ?? "";
                settings.RouteLtExisting = d.GetValueOrDefault(StringTable.GetString1656()) ?? "";
                settings.RouteLtDismantle = d.GetValueOrDefault(StringTable.GetString1657()) ?? "";
                if (TryNumber(StringTable.GetString1658(), out double routeScale) && routeScale >= 0.1 && routeScale <= 10)
                    settings.RouteLtScale = routeScale;
                if (d.TryGetValue(StringTable.GetString1659(), out string trenchSections))
                    settings.TrenchSections = trenchSections != no;
                if (d.TryGetValue(StringTable.GetString1660(), out string compaction))
                    settings.PipeCompaction = compaction;
                if (TryCount(StringTable.GetString1661(), out int soil) && soil > 0)
                    settings.SoilGroup = soil;
                if (d.TryGetValue(StringTable.GetString1662(), out string objectName))
                    settings.ObjectName = objectName;
                if (d.TryGetValue(StringTable.GetString1663(), out string jointMaker) && jointMaker.Length > 0)
                    settings.JointMaker = jointMaker;
                settings.SchemePairLinks = d.GetValueOrDefault(StringTable.GetString1664()) == yes;
                settings.KtpFactoryBlocks = d.GetValueOrDefault(StringTable.GetString1665()) != no;
                if (TryNumber(StringTable.GetString1666(), out double labelStep) && labelStep > 0)
                    settings.TrenchLabelStepM = labelStep;
                // A prefix that is blank after trimming is ignored, so KlNamePrefix stays null.
                if (d.TryGetValue(StringTable.GetString1667(), out string prefix) && prefix.Trim().Length > 0)
                    settings.KlNamePrefix = prefix.Trim();

                // The geo offsets, name and checked flag are read only when binding is stored as
                // yes. Otherwise they keep their defaults of zero, empty and false.
                if (d.TryGetValue(StringTable.GetString1668(), out string geoBound) && geoBound == yes)
                {
                    settings.GeoBound = true;
                    settings.GeoChecked = d.TryGetValue(StringTable.GetString1669(), out string geoChecked) && geoChecked == yes;
                    settings.GeoName = d.TryGetValue(StringTable.GetString1670(), out string geoName) ? geoName : "";
                    if (TryNumber(StringTable.GetString1671(), out double dx))
                        settings.GeoDx = dx;
                    if (TryNumber(StringTable.GetString1672(), out double dy))
                        settings.GeoDy = dy;
                }

                // A stored slope takes precedence. If the slope key exists but is unusable, the
                // angle key is not consulted. Save always writes the slope key, so the angle
                // branch only applies to records that lack it.
                if (d.ContainsKey(StringTable.GetString1673()))
                {
                    if (TryNumber(StringTable.GetString1673(), out double slope) && slope >= 0 && slope <= 3)
                        settings.TrenchSlopeM = slope;
                }
                else if (TryNumber(StringTable.GetString1674(), out double angle) && angle > 0 && angle < 70)
                {
                    // Converts a slope angle in degrees to a rise ratio rounded to two places. For
                    // example, 45 degrees gives 1.00 and 30 degrees gives tan 0.5236 = 0.577,
                    // stored as 0.58. Angles must be above 0 and below 70.
                    settings.TrenchSlopeM = Math.Round(Math.Tan(angle * Math.PI / 180), 2);
                }

                if (d.TryGetValue(StringTable.GetString1675(), out string inSettlement))
                    settings.InSettlement = inSettlement != no;
                if (d.TryGetValue(StringTable.GetString1676(), out string rural))
                    settings.Rural = rural != no;
                if (d.TryGetValue(StringTable.GetString1677(), out string keepSpans))
                    settings.KeepSpans = keepSpans != no;
                if (d.TryGetValue(StringTable.GetString1678(), out string calcKinds))
                    settings.CalcTableKinds = calcKinds;
                if (d.TryGetValue(StringTable.GetString1679(), out string calcOff))
                    settings.CalcTableOff = calcOff;
                if (TryNumber(StringTable.GetString1680(), out double lossLimit) && lossLimit > 0)
                    settings.LossLimitPercent = lossLimit;
                if (d.TryGetValue(StringTable.GetString1681(), out string ampacityDoc) && ampacityDoc == StringTable.GetString1682())
                    settings.AmpacityDoc = ampacityDoc;
                if (TryNumber(StringTable.GetString1683(), out double growth) && growth >= 0)
                    settings.GrowthPercent = growth;
                if (d.TryGetValue(StringTable.GetString1684(), out string pickMaker))
                    settings.PickMaker = pickMaker;
                if (d.TryGetValue(StringTable.GetString1685(), out string pickUnz))
                    settings.PickUnz = pickUnz != no;
                if (TryCount(StringTable.GetString1686(), out int minSection) && minSection > 0)
                    settings.PickMinSection = minSection;
                if (TryCount(StringTable.GetString1687(), out int maxSection) && maxSection > 0)
                    settings.PickMaxSection = maxSection;
            }

            // Assigned before the lamp list is read, because this instance is passed into
            // LampList.Load.
            settings.Db = db;
            try
            {
                settings.Lamps = LampList.Load(db, tr, settings);
                // When a stored lamp list exists, its first entry overrides the lamp file, name,
                // power and cos values read from the dictionary above.
                if (LampList.Stored(db, tr))
                    settings.ApplyFirstLamp();
            }
            catch (Exception ex)
            {
                // A failure here is logged and does not stop Load. The settings read so far are
                // still returned with Db set.
                ErrorLog.Note(ex, StringTable.GetString1688(), StringTable.GetString1531());
            }
            tr.Commit();
            return settings;
        }
    }

    /// <summary>
    /// Takes file, mark, power and cos from the first lamp in Lamps. With an empty list, these four
    /// fields are cleared instead, and the other lamp fields are left as they are.
    /// </summary>
    internal void ApplyFirstLamp()
    {
        Ixdavel.Core.Lighting.LampMark first = Lamps.FirstOrDefault();
        if (first != null)
        {
            LampFile = first.FileName;
            LampName = first.Mark;
            LampPowerW = first.PowerW;
            LampCos = first.CosPhi;
            return;
        }
        LampFile = "";
        LampName = "";
        LampPowerW = 0;
        LampCos = null;
    }

    /// <summary>
    /// First builds the full key/value map, then writes it in one transaction, overwriting the
    /// Xrecord's data or creating and registering a new Xrecord. Boolean keys whose Load default is
    /// true, such as HouseCaption or TkAlong, are written only when false. Keys whose Load default
    /// is false, such as SpanLabelMeters, are written only when true. An absent key therefore
    /// reloads to the same value.
    /// </summary>
    public void Save(Database db)
    {
        string yes = StringTable.GetString13();
        string no = StringTable.GetString342();
        var d = new Dictionary<string, string>
        {
            [StringTable.GetString1598()] = Lighting ? yes : no,
            [StringTable.GetString1592()] = FormatDouble(TextHeightM),
            [StringTable.GetString1593()] = FormatDouble(PoleDiameterM),
            [StringTable.GetString1595()] = ManualStep ? yes : no,
            [StringTable.GetString1596()] = FormatDouble(ManualStepM),
            [StringTable.GetString1597()] = FormatDouble(SlackMaxM),
        };
        // Nullable required values are written only when set, so a null reloads as the constructor
        // default rather than as null.
        if (Wind != null)
            d[StringTable.GetString1588()] = Wind;
        if (Ice != null)
            d[StringTable.GetString1589()] = Ice;
        if (BuiltUp.HasValue)
            d[StringTable.GetString1590()] = BuiltUp.Value ? yes : no;
        if (MetersPerUnit.HasValue)
            d[StringTable.GetString1591()] = FormatDouble(MetersPerUnit.Value);
        if (Section.HasValue)
            d[StringTable.Text849()] = Section.Value.ToString(CultureInfo.InvariantCulture);
        if (StepSection.HasValue)
            d[StringTable.GetString1594()] = StepSection.Value.ToString(CultureInfo.InvariantCulture);
        if (LoadMethod != null)
            d[StringTable.GetString1611()] = LoadMethod;
        d[StringTable.GetString1615()] = FormatDouble(ShortCircuitTempC);
        d[StringTable.GetString1683()] = FormatDouble(GrowthPercent);
        d[StringTable.GetString1681()] = AmpacityDoc;
        d[StringTable.GetString1609()] = LightSection.ToString(CultureInfo.InvariantCulture);
        d[StringTable.GetString1610()] = LightCores.ToString(CultureInfo.InvariantCulture);
        d[StringTable.GetString1620()] = SpecByPurpose ? yes : no;
        d[StringTable.GetString1621()] = SplitTables ? yes : no;
        if (LongTables.Length > 0)
            d[StringTable.GetString1622()] = LongTables;
        d[StringTable.GetString1618()] = FormatDouble(CableReservePercent);
        d[StringTable.GetString1619()] = CrossingPipeFirst ? yes : no;
        d[StringTable.GetString1623()] = CrossingNumberOnly ? yes : no;
        d[StringTable.GetString1624()] = TapeEverywhere ? yes : no;
        d[StringTable.GetString1625()] = LabelMasks ? yes : no;
        d[StringTable.GetString1626()] = SpanLabels ? StringTable.GetString67() : StringTable.GetString1627();
        if (SpanLabelMeters)
            d[StringTable.GetString1628()] = yes;
        if (!HouseCaption)
            d[StringTable.GetString1629()] = no;
        if (!InstallLabels)
            d[StringTable.GetString1630()] = no;
        d[StringTable.GetString1631()] = InstallLabelsOff;
        d[StringTable.GetString1633()] = FormatDouble(GroundSymbolScale);
        d[StringTable.GetString1634()] = FormatDouble(SchemePartMm);
        d[StringTable.GetString1635()] = FormatDouble(SchemePartWidthMm);
        if (DefaultHouseStp.Length > 0)
            d[StringTable.GetString1632()] = DefaultHouseStp;
        if (DefaultHouseSp.Length > 0)
            d[StringTable.GetString1636()] = DefaultHouseSp;
        // Kind 0 is omitted because Load treats an absent key as 0.
        if (SchemeKind != 0)
            d[StringTable.GetString1637()] = SchemeKind.ToString(CultureInfo.InvariantCulture);
        if (SchemeLinesOff.Length > 0)
            d[StringTable.GetString1638()] = SchemeLinesOff;
        d[StringTable.GetString1639()] = SchemeCompact ? yes : no;
        d[StringTable.GetString1640()] = HouseLabelStyle;
        d[StringTable.GetString1641()] = KlLabelNamesOnly ? yes : no;
        d[StringTable.GetString1642()] = LineNameSpans;
        // The same substring replacement is applied to GeoName and CalcTableOff before storing.
        // Load does not reverse it.
        if (LastStreet.Length > 0)
            d[StringTable.GetString1646()] = LastStreet.Replace(StringTable.GetString63(), StringTable.GetString53());
        if (ProximityFromAxis)
            d[StringTable.GetString1647()] = yes;
        d[StringTable.GetString1648()] = FormatDouble(KlLineWidthMm);
        d[StringTable.GetString1649()] = FormatDouble(TkTextHeightM);
        if (!TkAlong)
            d[StringTable.GetString1650()] = no;
        d[StringTable.GetString1659()] = TrenchSections ? yes : no;
        d[StringTable.GetString1660()] = PipeCompaction;
        d[StringTable.GetString1661()] = SoilGroup.HasValue ? SoilGroup.Value.ToString(CultureInfo.InvariantCulture) : "";
        d[StringTable.GetString1662()] = ObjectName;
        d[StringTable.GetString1666()] = FormatDouble(TrenchLabelStepM);
        if (KlNamePrefix != null)
            d[StringTable.GetString1667()] = KlNamePrefix;
        if (GeoBound)
        {
            d[StringTable.GetString1668()] = yes;
            // The offsets use a format string from the string table rather than FormatDouble.
            d[StringTable.GetString1671()] = GeoDx.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
            d[StringTable.GetString1672()] = GeoDy.ToString(StringTable.GetString1689(), CultureInfo.InvariantCulture);
            d[StringTable.GetString1669()] = GeoChecked ? yes : no;
            d[StringTable.GetString1670()] = GeoName.Replace(StringTable.GetString63(), StringTable.GetString53());
        }
        // Always written, either as the slope or as a placeholder string when TrenchSlopeM is
        // null. Load then takes the slope branch instead of the angle key.
        d[StringTable.GetString1673()] = TrenchSlopeM.HasValue ? FormatDouble(TrenchSlopeM.Value) : StringTable.GetString1690();
        if (!HeatingThreePhase)
            d[StringTable.GetString1652()] = no;
        d[StringTable.GetString1663()] = JointMaker;
        if (SchemePairLinks)
            d[StringTable.GetString1664()] = yes;
        if (!KtpFactoryBlocks)
            d[StringTable.GetString1665()] = no;
        d[StringTable.GetString1651()] = PairsCat2Apart ? yes : no;
        if (!ExitCableStepUp)
            d[StringTable.GetString1653()] = no;
        if (ExitCableMark.Length > 0)
            d[StringTable.GetString1654()] = ExitCableMark;
        if (RouteLtNew.Length > 0)
            d[StringTable.GetString1655()] = RouteLtNew;
        if (RouteLtExisting.Length > 0)
            d[StringTable.GetString1656()] = RouteLtExisting;
        if (RouteLtDismantle.Length > 0)
            d[StringTable.GetString1657()] = RouteLtDismantle;
        // Compared with a tolerance of 1e-9 so that a scale of 1 produced by arithmetic is not
        // written. An absent key reloads as 1.0.
        if (Math.Abs(RouteLtScale - 1) > 1e-9)
            d[StringTable.GetString1658()] = FormatDouble(RouteLtScale);
        d[StringTable.GetString1616()] = FormatDouble(DeltaUTempC);
        d[StringTable.GetString1617()] = FormatDouble(WireReservePercent);
        d[StringTable.GetString1675()] = InSettlement ? yes : no;
        d[StringTable.GetString1676()] = Rural ? yes : no;
        d[StringTable.GetString1677()] = KeepSpans ? yes : no;
        d[StringTable.GetString1678()] = CalcTableKinds;
        d[StringTable.GetString1679()] = CalcTableOff.Replace(StringTable.GetString63(), StringTable.GetString53());
        if (LossLimitPercent.HasValue)
            d[StringTable.GetString1680()] = FormatDouble(LossLimitPercent.Value);
        d[StringTable.GetString1685()] = PickUnz ? yes : no;
        d[StringTable.GetString1684()] = PickMaker;
        d[StringTable.GetString1686()] = PickMinSection.ToString(CultureInfo.InvariantCulture);
        d[StringTable.GetString1687()] = PickMaxSection.ToString(CultureInfo.InvariantCulture);
        if (GroundElectrode.Length > 0)
            d[StringTable.GetString1612()] = GroundElectrode;
        d[StringTable.GetString1613()] = EntryGroundDefault;
        d[StringTable.GetString1614()] = GroundElectrodes.ToString(CultureInfo.InvariantCulture);
        // File, name and power are written only when a lamp file is set. The geometry and bracket
        // fields below are written regardless.
        if (LampFile.Length > 0)
        {
            d[StringTable.GetString1599()] = LampFile;
            d[StringTable.GetString1600()] = LampName;
            d[StringTable.GetString1601()] = FormatDouble(LampPowerW);
        }
        d[StringTable.GetString1602()] = FormatDouble(LampTiltDeg);
        d[StringTable.GetString1603()] = FormatDouble(LampArmM);
        d[StringTable.GetString1604()] = FormatDouble(LuxStepM);
        d[StringTable.GetString1605()] = LampByBracket ? yes : no;
        if (LampHeightM.HasValue)
            d[StringTable.GetString1606()] = FormatDouble(LampHeightM.Value);
        if (LampCos.HasValue)
            d[StringTable.GetString1607()] = FormatDouble(LampCos.Value);
        if (LampKz.HasValue)
            d[StringTable.GetString1608()] = FormatDouble(LampKz.Value);

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
            if (nod.Contains(StringTable.GetString1587()))
            {
                var rec = (Xrecord)tr.GetObject(nod.GetAt(StringTable.GetString1587()), OpenMode.ForWrite);
                // NzStore.Build receives an empty ObjectId here. The whole record is replaced, so
                // keys not in the map are dropped.
                rec.Data = NzStore.Build(StringTable.GetString1691(), d, default(ObjectId));
            }
            else
            {
                var rec = new Xrecord { Data = NzStore.Build(StringTable.GetString1691(), d, default(ObjectId)) };
                // The new Xrecord is added to the dictionary and then registered with the
                // transaction, so it is committed together with the dictionary change.
                nod.SetAt(StringTable.GetString1587(), rec);
                tr.AddNewlyCreatedDBObject(rec, true);
            }
            try
            {
                // Runs in the same transaction as the settings record. A failure is logged and the
                // settings are still committed.
                LampList.StoreLegacy(db, tr, Lamps);
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString1692(), StringTable.GetString1531());
            }
            tr.Commit();
        }
    }

    /// <summary>
    /// Uses the invariant culture so the decimal separator is always a dot, which matches the
    /// invariant parsing in Load's Num and TryNumber.
    /// </summary>
    internal static string FormatDouble(double value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
