/*
 * Keeps lighting lines and their poles in an AutoCAD drawing: line settings live as keyed text in
 * the line record's Extra map, and pole settings as a dictionary written through NzStore onto each
 * pole's block reference, linked to its line. Data/SetData and ReadPole/Write are the matching
 * read and write pairs, and AllLines/AllPoles feed every model-wide query. PolesOn orders a line's
 * poles by distance along its polyline, and Segments, Renumber, Walk, AssignPhases and Check build
 * on that order. Sync reconciles edited geometry through each pole's Synced point and the vertex
 * text saved on the line, then writes changed poles back with Update. Check and LampRemarks only
 * collect text remarks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

/// <summary>Lighting lines and poles of the model: line data in the polyline's extra keys,
/// pole data stored on the pole's block reference.</summary>
public static partial class PoleLayout
{
    /// <summary>
    /// Prefix put before every line key that SetData writes, except the kind flag, which IsLine and
    /// SetData use without it.
    /// </summary>
    public const string KeyPrefix = "en.";

    /// <summary>Layer of the pole blocks.</summary>
    public const string LayerPoles = "NZ_ЭН_ОПОРЫ";

    /// <summary>
    /// Cache for Reference; it is filled on first access and kept for the rest of the process.
    /// </summary>
    private static EnReference? _reference;

    /// <summary>
    /// Loaded from a file under App.RootDir the first time any member needs reference defaults
    /// (rise, voltage drop, PEN and power factor limits).
    /// </summary>
    public static EnReference Reference =>
        _reference ??= EnReference.Load(Path.Combine(App.RootDir, StringTable.GetString190()));

    /// <summary>
    /// Keys and values used in the line Extra map and the pole store, all taken from StringTable on
    /// each access. Read and write paths must use the same property so stored data round-trips.
    /// </summary>
    private static string FlagValue => StringTable.GetString13();
    private static string TrueValue => StringTable.TC();
    private static string PropKind => StringTable.ahf();
    private static string PropThreePhase => StringTable.Clx();
    private static string PropPhase => StringTable.kS();
    private static string PhaseL1 => StringTable.BAc();
    private static string PhaseL2 => StringTable.BAD();
    private static string PhaseL3 => StringTable.BAd();
    private static string PropDeltaUMax => StringTable.ClY();
    private static string PropRiseStart => StringTable.Cly();
    private static string PropFromPole => StringTable.ClZ();
    private static string PropVerts => StringTable.CKq();
    private static string ShortNumber => StringTable.eW();
    private static string NumberFormat => StringTable.eY();
    private static string CoordFormat => StringTable.Qm();
    private static string NamePrefix => StringTable.Clz();
    private static string BlockPrefix => StringTable.CMA();
    private static string ConsoleKind => StringTable.CMa();
    private static string KindProp => StringTable.CIl();
    private static string PropSeries => StringTable.CMb();
    private static string PropHeightM => StringTable.Nh();
    private static string PropBracket => StringTable.CMC();
    private static string PropFoundation => StringTable.CMc();
    private static string PropPanel => StringTable.CMD();
    private static string PropMode => StringTable.BSZ();
    private static string PropLeadMark => StringTable.Ckw();
    private static string PropRise => StringTable.CMd();
    private static string PropPhaseLock => StringTable.Text824();
    private static string PropSectionAfter => StringTable.CKZ();
    private static string PropLamp => StringTable.aoZ();
    private static string CustomLampKey => StringTable.GetString163();
    private static string PropLampW => StringTable.Pu();
    private static string PropCosPhi => StringTable.CME();
    private static string PropLampWManual => StringTable.CHq();
    private static string PropCosManual => StringTable.CHR();
    private static string PropSyncedX => StringTable.bSh();
    private static string PropSyncedY => StringTable.bSI();
    private static string KindEn => StringTable.BsQ();
    private static string StoreKindKey => StringTable.Nw();
    private static string BlockReferenceDxf => StringTable.fn();
    private static string PoleMark => StringTable.bhb();
    private static string PolePrefix => StringTable.aRk();

    /// <summary>
    /// A record counts as a lighting line only when its unprefixed kind key holds FlagValue, which
    /// SetData always writes.
    /// </summary>
    public static bool IsLine(KlLineRecord line) =>
        line.Extra.GetValueOrDefault(PropKind) == FlagValue;

    public static EnLineData Data(KlLineRecord line)
    {
        // Missing keys read as "", so each field below falls to its default when the line has
        // never been saved.
        string text(string key) => line.Extra.GetValueOrDefault(KeyPrefix + key) ?? "";
        // ThreePhase is true unless the stored value is FlagValue, so a missing key reads as
        // three-phase; phase keeps L2 or L3 and turns anything else into L1; a voltage drop limit
        // that is not a positive number becomes null; a rise that is negative or unparsable
        // becomes the reference default.
        return new EnLineData
        {
            ThreePhase = text(PropThreePhase) != FlagValue,
            Phase = text(PropPhase) is var phase && (phase == PhaseL2 || phase == PhaseL3)
                ? text(PropPhase) : PhaseL1,
            DeltaUMax = double.TryParse(text(PropDeltaUMax), NumberStyles.Float, Inv, out var d) && d > 0 ? d : null,
            RiseStartM = double.TryParse(text(PropRiseStart), NumberStyles.Float, Inv, out var r) && r >= 0
                ? r : Reference.CableRiseDefaultM,
            FromPole = text(PropFromPole),
            Verts = text(PropVerts),
        };
    }

    public static void SetData(KlLineRecord line, EnLineData d)
    {
        // Marks the record as a lighting line so IsLine and AllLines find it.
        line.Extra[PropKind] = FlagValue;
        void put(string key, string value)
        {
            // Empty values remove their key instead of storing "", so Data sees the same default
            // as for a never-written key.
            if (value.Length > 0)
                line.Extra[KeyPrefix + key] = value;
            else
                line.Extra.Remove(KeyPrefix + key);
        }
        // A single-phase line stores FlagValue here, the only value Data reads back as not
        // three-phase.
        put(PropThreePhase, d.ThreePhase ? TrueValue : FlagValue);
        // The phase is cleared for three-phase lines, so its key is removed and Data reads it back
        // as L1.
        put(PropPhase, d.ThreePhase ? "" : d.Phase);
        // A null limit removes the key; Data then reports null and DeltaUMax falls back to the
        // reference default.
        put(PropDeltaUMax, d.DeltaUMax?.ToString(ShortNumber, Inv) ?? "");
        put(PropRiseStart, d.RiseStartM.ToString(ShortNumber, Inv));
        put(PropFromPole, d.FromPole);
        put(PropVerts, d.Verts);
    }

    /// <summary>
    /// Filters every cable-layout line down to lighting lines by the kind flag.
    /// </summary>
    public static List<KlLineRecord> AllLines(Database db, Transaction tr) =>
        CableLayout.AllLines(db, tr).Where(IsLine).ToList();

    /// <summary>Next free line name made of the name prefix and a number.</summary>
    public static string NextLineName(Database db, Transaction tr)
    {
        // Names of all cable-layout lines are collected, not only lighting ones, so the new name
        // is unique among both kinds.
        var used = new HashSet<string>(CableLayout.AllLines(db, tr).Select(l => l.Name));
        // Tries numbers upward from 1 and returns the first free one: with NamePrefix+1 and
        // NamePrefix+2 taken, the result ends in 3. The loop ends because the used set is finite.
        for (var i = 1; ; i++)
            if (!used.Contains(NamePrefix + i.ToString(Inv))) return NamePrefix + i.ToString(Inv);
    }

    /// <summary>Part of a line name after the last '.' or '-'.</summary>
    public static string LineIndex(string name)
    {
        // Example: "L.12" gives "12", "A-3" gives "3" and "7" gives "7".
        var dot = name.LastIndexOfAny(['.', '-']);
        var rest = dot >= 0 ? name[(dot + 1)..] : name;
        // When the separator is the last character the tail is empty and the whole name is
        // returned, so "A-" stays "A-".
        return rest.Length > 0 ? rest : name;
    }

    /// <summary>Voltage drop limit of the line, or the reference default.</summary>
    public static double DeltaUMax(KlLineRecord line) =>
        Data(line).DeltaUMax ?? Reference.VoltageDropDefaultPercent;

    // ------------------------------------------------------------- pole block ---

    /// <summary>Pole block for a lamp count: a top-mounted pole gets four short ticks,
    /// otherwise one lamp block per arm.</summary>
    public static ObjectId EnsureBlock(Database db, Transaction tr, int lamps, bool top)
    {
        // Lamp counts are clamped to 1..4: 0 becomes 1 and 7 becomes 4, which keeps block names
        // within five variants per prefix.
        lamps = Math.Max(1, Math.Min(4, lamps));
        // Top-mounted poles share one block regardless of lamp count; other poles get one block
        // per clamped count.
        var name = top ? "Груша" : BlockPrefix + lamps.ToString(Inv);
        var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // An existing definition is reused as it is, so geometry changes below reach only drawings
        // that do not yet have the block.
        if (table.Has(name)) return table[name];

        // The lamp symbol block is ensured before the table is re-fetched and opened for write
        // here.
        var cone = top ? ObjectId.Null : Lighting.EnsureBlock(db, tr);
        table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        table.UpgradeOpen();
        var btr = new BlockTableRecord { Name = name, Origin = Point3d.Origin };
        var id = table.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        void Add(Entity e)
        {
            e.Layer = "0";
            e.ColorIndex = 0;
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }

        // Unit circle for the pole outline; the reference scale from Insert sizes it in the
        // drawing.
        Add(new Circle(Point3d.Origin, Vector3d.ZAxis, 1));
        var arm = new Polyline();
        // Two vertices with bulge 1 and constant width 0.45 in a closed polyline draw a full
        // circle of radius 0.225 with a 0.45 band, giving a filled dot reaching radius 0.45.
        arm.AddVertexAt(0, new Point2d(-0.225, 0), 1, 0.45, 0.45);
        arm.AddVertexAt(1, new Point2d(0.225, 0), 1, 0.45, 0.45);
        arm.Closed = true;
        Add(arm);

        if (top)
        {
            // Four ticks at 45°, 135°, 225° and 315°, each running from radius 1.25 to 2.0, mark
            // the top-mounted pole.
            for (var i = 0; i < 4; i++)
            {
                var a = Math.PI / 4 + i * Math.PI / 2;
                Add(new Line(new Point3d(1.25 * Math.Cos(a), 1.25 * Math.Sin(a), 0),
                             new Point3d(2.0 * Math.Cos(a), 2.0 * Math.Sin(a), 0)));
            }
            return id;
        }

        // Every arm's lamp symbol is scaled by this fixed factor inside the block.
        const double drop = 2.3188405797101455;
        // The lamp symbol is turned a quarter turn past the arm angle: an arm at 0 gets rotation
        // π/2.
        foreach (var angle in ArmAngles(lamps))
            Add(new BlockReference(Point3d.Origin, cone)
            {
                Rotation = angle + Math.PI / 2,
                ScaleFactors = new Scale3d(drop),
            });
        return id;
    }

    /// <summary>Arm directions in radians per lamp count.</summary>
    public static double[] ArmAngles(int lamps) => lamps switch
    {
        <= 1 => [0.0],
        2 => [0.0, Math.PI],
        3 => [0.0, Math.PI / 2, -Math.PI / 2],
        _ => [0.0, Math.PI / 2, Math.PI, -Math.PI / 2],
    };

    /// <summary>
    /// A series is a console series when its kind equals ConsoleKind.
    /// </summary>
    public static bool IsConsole(PoleSeries s) => s.Kind == ConsoleKind;

    /// <summary>A pole of a non-builtin, non-console series without a bracket.</summary>
    internal static bool IsCustomPole(EnPoleRecord p)
        => p.SeriesInfo is { Builtin: false } s && !IsConsole(s) && p.Bracket.Length == 0;

    /// <summary>
    /// Picks the block from the pole's lamp count, using the top-mounted variant for custom poles.
    /// </summary>
    private static ObjectId EnsureBlock(Database db, Transaction tr, EnPoleRecord p)
        => EnsureBlock(db, tr, p.Lamps, IsCustomPole(p));

    // ---------------------------------------------------------------- pole ---

    public static ObjectId Insert(Database db, Transaction tr,
        BlockTableRecord space, EnPoleRecord p, ProjectSettings s)
    {
        // The reference scale comes from the project settings; the layer is created with color 1
        // when missing.
        var br = new BlockReference(p.Position, EnsureBlock(db, tr, p))
        {
            Rotation = p.Rotation,
            ScaleFactors = new Scale3d(Drawing.PoleBlockScale(s)),
            LayerId = Drawing.EnsureLayer(db, tr, LayerPoles, 1),
        };
        // The block reference is added to the space and transaction before Write stores its data,
        // and p.Id is set here so callers get the new id back on the record.
        p.Id = space.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        Write(tr, br, p);
        return p.Id;
    }

    /// <summary>Stores the pole's attributes on its block reference, linked to its line.</summary>
    public static void Write(Transaction tr, BlockReference br, EnPoleRecord p)
    {
        // Number, series and height are always stored; height uses NumberFormat in the invariant
        // culture.
        var d = new Dictionary<string, string>
        {
            [KindProp] = p.Number,
            [PropSeries] = p.Series,
            [PropHeightM] = p.HeightM.ToString(NumberFormat, Inv),
        };
        void put(string key, string value)
        {
            // Empty text values are left out; ReadPole's "?? \"\"" turns a missing key back into
            // empty.
            if (value.Length > 0) d[key] = value;
        }
        put(PropBracket, p.Bracket);
        put(PropFoundation, p.Foundation);
        put(PropPanel, p.Panel);
        put(PropPhase, p.Phase);
        put(PropMode, p.Mode);
        put(PropLeadMark, p.LeadMark);
        // Rise is always stored, so ReadPole falls back to the reference default only for data
        // that never had it.
        d[PropRise] = p.RiseM.ToString(ShortNumber, Inv);
        if (p.PhaseLock) d[PropPhaseLock] = FlagValue;
        if (p.SectionAfter is { } section)
            d[PropSectionAfter] = section.ToString(Inv);
        // An empty lamp is written as CustomLampKey, not omitted: ReadPole then knows a lamp
        // choice was made, which affects how it derives the manual flags.
        d[PropLamp] = p.Lamp.Length > 0 ? p.Lamp : CustomLampKey;
        // Power and cos φ are stored only when positive; missing values read back as 0.
        if (p.LampW > 0)
            d[PropLampW] = p.LampW.ToString(NumberFormat, Inv);
        if (p.CosPhi > 0)
            d[PropCosPhi] = p.CosPhi.ToString(NumberFormat, Inv);
        if (p.LampWManual) d[PropLampWManual] = FlagValue;
        if (p.CosManual) d[PropCosManual] = FlagValue;
        // Both synced coordinates are written together; ReadPole restores Synced only when both
        // are present.
        if (p.Synced is { } s)
        {
            d[PropSyncedX] = s.X.ToString(CoordFormat, Inv);
            d[PropSyncedY] = s.Y.ToString(CoordFormat, Inv);
        }
        // Writes the dictionary under KindEn and links the block reference to the pole's line.
        NzStore.Write(tr, br, KindEn, d, p.LineId);
    }

    /// <summary>Pushes a pole's data to its block reference.</summary>
    public static void Update(Database db, Transaction tr, EnPoleRecord p)
    {
        // Opened for write, so the pole must already exist in the drawing with a valid Id.
        var br = (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite);
        // The block may change when the lamp count or the custom status changed since the last
        // write.
        var btr = EnsureBlock(db, tr, p);
        // Each property is assigned only when it differs, by more than 1e-9 for rotation and
        // position, so unchanged values are not reassigned.
        if (br.BlockTableRecord != btr) br.BlockTableRecord = btr;
        if (Math.Abs(br.Rotation - p.Rotation) > 1e-9) br.Rotation = p.Rotation;
        if (br.Position.DistanceTo(p.Position) > 1e-9) br.Position = p.Position;
        Write(tr, br, p);
    }

    /// <summary>Reads a pole back from its block reference.</summary>
    public static EnPoleRecord? ReadPole(Transaction tr, ObjectId id) =>
        ReadPole(tr, id, null);

    /// <summary>Reads a pole back from its block reference.</summary>
    public static EnPoleRecord? ReadPole(Transaction tr, ObjectId id, IReadOnlyList<LampMark>? marks)
    {
        // Null, erased, invalid ids and objects that are not block references give null, so
        // callers can pass any handle lookup result.
        if (id.IsNull || id.IsErased || !id.IsValid
            || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) return null;
        // Block references without a store, or whose stored kind is not KindEn, are not poles and
        // give null.
        var d = NzStore.Read(tr, br);
        if (d is null || d.GetValueOrDefault(StoreKindKey) != KindEn) return null;
        var linkId = NzStore.ReadLink(tr, br);

        // Parses with invariant culture; a missing or malformed value yields the given fallback.
        double Num(string key, double fallback) =>
            double.TryParse(d.GetValueOrDefault(key), NumberStyles.Float, Inv, out var value) ? value : fallback;

        // A line link that is null, erased, invalid or from another database is dropped to
        // ObjectId.Null, which Check reports as a pole without a line.
        var p = new EnPoleRecord
        {
            Id = id,
            Position = br.Position,
            Rotation = br.Rotation,
            Number = d.GetValueOrDefault(KindProp) ?? "",
            LineId = linkId.IsNull || linkId.IsErased || !linkId.IsValid || linkId.Database != br.Database
                ? ObjectId.Null : linkId,
            Series = d.GetValueOrDefault(PropSeries) ?? "",
            HeightM = Num(PropHeightM, 0),
            Bracket = d.GetValueOrDefault(PropBracket) ?? "",
            Foundation = d.GetValueOrDefault(PropFoundation) ?? "",
            Panel = d.GetValueOrDefault(PropPanel) ?? "",
            RiseM = Num(PropRise, Reference.CableRiseDefaultM),
            Phase = d.GetValueOrDefault(PropPhase) is var phase
                && (phase == PhaseL1 || phase == PhaseL2 || phase == PhaseL3)
                ? d[PropPhase] : "",
            PhaseLock = d.GetValueOrDefault(PropPhaseLock) == FlagValue,
            LampW = Num(PropLampW, 0),
            CosPhi = Num(PropCosPhi, 0),
            Mode = d.GetValueOrDefault(PropMode) ?? "",
            LeadMark = d.GetValueOrDefault(PropLeadMark) ?? "",
            SectionAfter = int.TryParse(
                d.GetValueOrDefault(PropSectionAfter), NumberStyles.None, Inv, out var section)
                ? section : null,
        };
        // Z comes from the block position because only plan coordinates are stored.
        if (d.ContainsKey(PropSyncedX) && d.ContainsKey(PropSyncedY))
            p.Synced = new Point3d(Num(PropSyncedX, 0), Num(PropSyncedY, 0), br.Position.Z);

        // The catalogue is loaded per call only when the caller passes none; AllPoles loads it
        // once for all poles.
        marks ??= LampList.Load(br.Database, tr, null);
        var hasLampKey = d.ContainsKey(PropLamp);
        var stored = d.GetValueOrDefault(PropLamp) ?? "";
        // A stored key found in the catalogue becomes that entry's key; otherwise the stored text
        // is kept, and CustomLampKey reads as "".
        var lamp = LampCatalog.Find(marks, stored);
        p.Lamp = lamp?.Key
            ?? (stored == CustomLampKey ? "" : stored);      // "" = custom
        // An explicit flag always wins. Without a lamp key, or when the lamp is not in the
        // catalogue, LampCatalog.LegacyManual decides from the stored value and the catalogue
        // value, 0 when there is no lamp.
        p.LampWManual = d.GetValueOrDefault(PropLampWManual) == FlagValue
            || ((!hasLampKey || lamp is null) && LampCatalog.LegacyManual(p.LampW, lamp?.PowerW ?? 0));
        p.CosManual = d.GetValueOrDefault(PropCosManual) == FlagValue
            || ((!hasLampKey || lamp is null) && LampCatalog.LegacyManual(p.CosPhi, lamp?.CosPhi ?? 0));
        // Catalogue values replace W and cos φ unless the matching manual flag is set.
        Resolve(p, marks);
        return p;
    }

    /// <summary>Fills W/cos φ from the catalogue when the stored lamp is in it.</summary>
    public static void Resolve(EnPoleRecord p, IReadOnlyList<LampMark> marks)
    {
        // Empty or unknown keys leave LampInfo null and the stored W and cos φ untouched.
        var lamp = p.Lamp.Length > 0 ? marks.FirstOrDefault(l => l.Key == p.Lamp) : null;
        p.LampInfo = lamp;
        if (lamp is null)
            return;
        if (!p.LampWManual) p.LampW = lamp.PowerW;
        // A catalogue lamp without cos φ sets 0, which Write then omits and Check does not
        // compare.
        if (!p.CosManual) p.CosPhi = lamp.CosPhi ?? 0;
    }

    // --------------------------------------------------------- model queries ---

    public static List<EnPoleRecord> AllPoles(Database db, Transaction tr) =>
        AllPoles(db, tr, null);

    /// <summary>All poles in model space.</summary>
    public static List<EnPoleRecord> AllPoles(Database db, Transaction tr, IReadOnlyList<LampMark>? marks)
    {
        // Model space only; poles placed inside other blocks are not seen.
        var result = new List<EnPoleRecord>();
        // The catalogue is loaded once and shared by every ReadPole call below.
        marks ??= LampList.Load(db, tr, null);
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            // The DXF class name is checked first so only block references get opened.
            if (id.ObjectClass.DxfName != BlockReferenceDxf) continue;
            var pole = ReadPole(tr, id, marks);
            if (pole is not null) result.Add(pole);
        }
        return result;
    }

    /// <summary>Display name of a stored phase: its number in the rotation, else the value itself.</summary>
    public static string PhaseName(string stored)
    {
        // Example: if stored equals the second entry of PhaseRotation.Phases, the result is the
        // StringTable prefix followed by "2".
        var index = Array.IndexOf(PhaseRotation.Phases, stored);
        return index < 0
            ? stored
            : StringTable.CMe() + (index + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Label content of a pole.</summary>
    public static CableLayout.LabelItem PoleItem(EnPoleRecord p) => new()
    {
        Top = p.Number.Length > 0 ? p.Number : StringTable.CMF(),
        Bottom = p.Mark + (p.Bracket.Length > 0 ? StringTable.GetString223() + p.Bracket : ""),
        What = KindEn,
        Auto = false,
        Rise = 4.5,
        Title = PoleMark + (p.Number.Length > 0 ? p.Number : p.Mark),
    };

    /// <summary>Lamp positions of all poles for the lighting calculation; poles without a series
    /// or height go to <paramref name="skipped"/>, lamps without photometry to
    /// <paramref name="noPhoto"/>.</summary>
    public static List<LampPlace> LampPlaces(Database db, Transaction tr, ProjectSettings s,
        List<string> skipped, List<string>? noPhoto = null)
    {
        // Without a scale, one drawing unit counts as one metre.
        var mpu = s.MetersPerUnit ?? 1;
        var places = new List<LampPlace>();

        foreach (var p in AllPoles(db, tr))
        {
            var series = p.SeriesInfo;
            // Poles without a series or a positive height are listed by number, or a placeholder,
            // in skipped and give no lamps.
            if (series is null || p.HeightM <= 0)
            {
                skipped.Add(p.Number.Length > 0 ? p.Number : "(без номера)");
                continue;
            }
            Photometry? photo = null;
            // Photometry is looked up only for catalogue lamps on non-builtin series; builtin
            // series and poles without a catalogue lamp get a null Photo.
            if (p.LampInfo is { } lamp && !series.Builtin)
            {
                photo = LampList.Photometry(db, lamp, out _);
                // A lamp with no photometry data excludes the whole pole and is listed in noPhoto
                // when a list is given, not in skipped.
                if (photo is null)
                {
                    noPhoto?.Add((p.Number.Length > 0 ? p.Number : "(без номера)")
                        + StringTable.Text710() + lamp.Mark + StringTable.dd());
                    continue;
                }
            }
            var bracket = p.BracketInfo;
            // Lamp height is the pole height plus the bracket height; reach and tilt come from the
            // bracket, tilt falling back to the project's LampTiltDeg.
            var tip = p.HeightM + (bracket?.HeightM ?? 0);
            var reach = bracket?.ReachM ?? 0;
            var tilt = bracket?.TiltDeg ?? s.LampTiltDeg;
            // Custom and builtin poles give one lamp at angle 0 (new double[1] holds 0); others
            // get one lamp per ArmAngles entry.
            var angles = IsCustomPole(p) || series.Builtin ? new double[1] : ArmAngles(p.Lamps);
            foreach (var angle in angles)
            {
                // Example: a pole at (10,0) with mpu 1, rotation 0, reach 1.5 and two lamps gives
                // lamps at (11.5,0) azimuth 0 and (8.5,0) azimuth 180.
                var head = p.Rotation + angle;
                places.Add(new LampPlace
                {
                    X = p.Position.X * mpu + reach * Math.Cos(head),
                    Y = p.Position.Y * mpu + reach * Math.Sin(head),
                    Z = tip,
                    AzimuthDeg = head * 180.0 / Math.PI,
                    TiltDeg = IsCustomPole(p) ? 0 : tilt,
                    Photo = photo,
                });
            }
        }
        return places;
    }

    /// <summary>The line's poles with their offset along the polyline in metres, in order.</summary>
    public static List<(EnPoleRecord Pole, double OffsetM)> PolesOn(Transaction tr,
        KlLineRecord line, IEnumerable<EnPoleRecord> poles, ProjectSettings s)
    {
        var result = new List<(EnPoleRecord Pole, double OffsetM)>();
        // Records whose id is not a polyline give an empty list.
        if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline polyline)
            return result;
        var mpu = s.MetersPerUnit ?? 1;
        // Only poles already linked by LineId count; nearby unlinked poles are ignored here.
        foreach (var p in poles.Where(p => p.LineId == line.Id))
        {
            // Each pole is projected onto the polyline at its elevation without extending it, and
            // the distance along it is converted to metres.
            var on = polyline.GetClosestPointTo(
                new Point3d(p.Position.X, p.Position.Y, polyline.Elevation), false);
            result.Add((p, polyline.GetDistAtPoint(on) * mpu));
        }
        // Sorted by offset, so the first entry is nearest the line's start; callers rely on this
        // order.
        return result.OrderBy(x => x.OffsetM).ToList();
    }

    /// <summary>The line split into spans between consecutive poles.</summary>
    public static List<Segment> Segments(Transaction tr, KlLineRecord line,
        IEnumerable<EnPoleRecord> allPoles, ProjectSettings s)
    {
        var result = new List<Segment>();
        // The line's starting rise, section and start text are used until a pole replaces them.
        var data = Data(line);
        var ordered = PolesOn(tr, line, allPoles, s);
        var reserve = CableLayout.ReservePercent(s, CableLayout.Reference.Norms, line);
        var start = StartText(tr, line, data);

        EnPoleRecord? from = null;
        var fromOffset = 0.0;
        var section = line.Section;
        var rise = data.RiseStartM;
        var fromText = start;

        foreach (var (to, offset) in ordered)
        {
            // a pole at the very start of the polyline is the start of the first span
            if (from is null && offset < 0.05)
            {
                from = to;
                fromOffset = offset;
                rise = to.RiseM;
                fromText = PoleMark + to.Number;
                section = to.SectionAfter ?? section;
                continue;
            }
            // Example: poles at 0.02, 30 and 65 m give spans 0.02→30 and 30→65; with no pole near
            // the start the first span runs 0→30 with From null and the line's own start text and
            // rise.
            result.Add(new Segment
            {
                Line = line,
                From = from, To = to,
                FromText = fromText, ToText = PoleMark + to.Number,
                FromM = fromOffset, ToM = offset,
                Section = section,
                PlanM = offset - fromOffset,
                CableM = CableSegments.Length(offset - fromOffset, rise, to.RiseM, reserve),
            });
            from = to;
            fromOffset = offset;
            rise = to.RiseM;
            fromText = PoleMark + to.Number;
            // A pole's SectionAfter sets the section for every following span until another pole
            // sets one.
            section = to.SectionAfter ?? section;
        }
        return result;
    }

    /// <summary>Start of the line: the source pole or the start terminal.</summary>
    public static string StartText(Transaction tr, KlLineRecord line, EnLineData data)
    {
        // A line that starts from a pole is named after that pole; an unreadable or deleted pole
        // falls through to the terminal text.
        if (data.FromPole.Length > 0)
        {
            var pole = ReadPole(tr, CableLayout.HandleToId(line.Id.Database, data.FromPole));
            if (pole is not null) return PoleMark + pole.Number;
        }
        var start = CableLayout.TerminalText(tr, line.StartId, line.StartText);
        // The fixed text is used when the line has neither a start pole nor a start terminal text.
        return start.Length > 0 ? start : "для розрахунку";
    }

    /// <summary>
    /// One span of a line: its end poles and texts, offsets along the line, plan and cable lengths
    /// in metres, and section.
    /// </summary>
    public sealed class Segment
    {
        public KlLineRecord Line = null!;
        public EnPoleRecord? From, To;
        public string FromText = "", ToText = "";
        public double FromM, ToM, PlanM, CableM;
        public int Section;
    }

    /// <summary>Renumbers a line's poles in order along it. Returns the count of renumbered poles.</summary>
    public static int Renumber(Database db, Transaction tr, KlLineRecord line, ProjectSettings s)
    {
        var n = 0;
        var i = 0;
        // Example: a line named "L-3" numbers its poles "3.1", "3.2", … in order along the
        // polyline.
        var prefix = LineIndex(line.Name);
        foreach (var (p, _) in PolesOn(tr, line, AllPoles(db, tr), s))
        {
            var number = prefix + "." + (++i).ToString(Inv);
            // Only poles whose number changes are written, so the return value counts real
            // changes.
            if (p.Number != number)
            {
                p.Number = number;
                Update(db, tr, p);
                n++;
            }
        }
        return n;
    }

    /// <summary>Lines branching off the given poles: those whose start pole is one of them.</summary>
    public static List<KlLineRecord> Branches(KlLineRecord line,
        IEnumerable<EnPoleRecord> linePoles, IEnumerable<KlLineRecord> all)
    {
        // Poles are compared by handle text, the same form stored in a line's FromPole.
        var handles = new HashSet<string>(linePoles.Select(p => CableLayout.HandleOf(p.Id)));
        // The line itself is excluded even when its own FromPole names one of its poles.
        return all.Where(l => l.Id != line.Id
            && Data(l).FromPole is { Length: > 0 } from && handles.Contains(from)).ToList();
    }

    /// <summary>Poles of a line and its branches in walking order; the «seen» set stops cycles.</summary>
    public static List<EnPoleRecord> Walk(Transaction tr, KlLineRecord line,
        List<KlLineRecord> all, List<EnPoleRecord> poles, ProjectSettings s,
        HashSet<ObjectId>? seen = null)
    {
        // One set is shared through the recursion, so a line reached twice, including via a cycle,
        // is walked once.
        seen ??= [];
        var result = new List<EnPoleRecord>();
        if (!seen.Add(line.Id)) return result;

        // Depth first: each pole is followed at once by the poles of all branches starting at it,
        // then the walk goes on along this line.
        foreach (var (p, _) in PolesOn(tr, line, poles, s))
        {
            result.Add(p);
            var h = CableLayout.HandleOf(p.Id);
            foreach (var branch in all.Where(l => l.Id != line.Id && Data(l).FromPole == h))
                result.AddRange(Walk(tr, branch, all, poles, s, seen));
        }
        return result;
    }

    /// <summary>Assigns phases along the line and its branches and returns the load per phase.</summary>
    public static double[] AssignPhases(Database db, Transaction tr, KlLineRecord line,
        ProjectSettings s)
    {
        var all = AllLines(db, tr);
        var poles = AllPoles(db, tr);
        var data = Data(line);
        var walked = Walk(tr, line, all, poles, s);

        // Nodes follow the walk order one for one; the loop below relies on walked[i] matching
        // nodes[i].
        var nodes = walked.Select(p => new PhaseNode
        {
            Id = CableLayout.HandleOf(p.Id),
            PowerW = p.PowerW > 0 ? p.PowerW : 1,
            Locked = p.PhaseLock ? p.Phase : "",
        }).ToList();
        // The line's three-phase flag and phase are passed to PhaseRotation.Assign, which sets
        // each node's Phase.
        PhaseRotation.Assign(nodes, data.ThreePhase, data.Phase);

        // Only poles whose phase changed are written back to the drawing.
        for (var i = 0; i < walked.Count; i++)
            if (walked[i].Phase != nodes[i].Phase)
            {
                walked[i].Phase = nodes[i].Phase;
                Update(db, tr, walked[i]);
            }

        // Loads are summed with the real PowerW, not the 1 W weighting, into the slot of each
        // phase's index in PhaseRotation.Phases; phases outside it are not counted.
        var txt = new double[3];
        foreach (var p in walked)
        {
            var slot = Array.IndexOf(PhaseRotation.Phases, p.Phase);
            if (slot >= 0) txt[slot] += p.PowerW;
        }
        return txt;
    }

    /// <summary>
    /// Invariant culture for every stored number, so stored text parses the same on any system
    /// locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static string PolyText(Polyline p) => Drawing.VertsText(p);

    /// <summary>
    /// Parses "x,y;x,y" vertex text; entries without exactly two numbers are skipped, so
    /// "0,0;10,5;bad" gives two points and empty text gives none.
    /// </summary>
    private static List<Point2d> ParseVerts(string text)
    {
        var result = new List<Point2d>();
        foreach (var vertex in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var xy = vertex.Split(',');
            if (xy.Length == 2
                && double.TryParse(xy[0], NumberStyles.Float, Inv, out var x)
                && double.TryParse(xy[1], NumberStyles.Float, Inv, out var y))
                result.Add(new Point2d(x, y));
        }
        return result;
    }

    // ------------------------------------------------------- model-wide sync ---

    /// <summary>Model-wide sync of output labels, line vertices, pole positions and blocks,
    /// pole labels and dimensions. Each step runs under the locked-layer guard; a step that
    /// fails is rolled back in memory.</summary>
    public static List<string> Sync(Database db, Transaction tr, ProjectSettings s)
    {
        var notes = new List<string>();
        // When any layer is locked, each step below runs through LayerGuard, which may reject it;
        // the in-memory records are then restored by hand.
        var locked = LayerGuard.HasLockedLayers(db);
        try
        {
            // Output labels are synced first; an exception is logged and the other steps still
            // run.
            LayerGuard.TryRunTransaction(tr, locked, StringTable.CMG(), t => EnOut.SyncLabels(db, t, s));
        }
        catch (Exception ex) { ErrorLog.Note(ex, StringTable.CMg(), StringTable.CMH()); }

        var poles = AllPoles(db, tr);
        var lines = AllLines(db, tr);
        // Nothing else to do when the drawing has no poles and no lines.
        if (poles.Count == 0 && lines.Count == 0) return notes;

        // Tolerance for matching points and the snap distance for a start pole, from 0.02 and 1.5
        // pole diameters passed through s.U.
        var tol = s.U(0.02);
        var snap = s.U(1.5 * s.PoleDiameterM);
        var changed = new HashSet<ObjectId>();

        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            // With locked layers, each linked pole's position, Synced point and changed state are
            // saved first, because DragLine alters the records before the step can fail.
            var saved = locked
                ? poles.Where(p => p.LineId == line.Id)
                    .Select(p => (p, p.Position, p.Synced, changed.Contains(p.Id)))
                    .ToList()
                : null;
            var lineNotes = new List<string>();
            if (LayerGuard.TryRunTransaction(tr, locked, StringTable.CMh() + line.Name + StringTable.CMI(),
                    t => DragLine(t, line, lineNotes)))
                notes.AddRange(lineNotes);
            else
            {
                foreach (var (pole, position, synced, wasChanged) in saved!)
                {
                    pole.Position = position;
                    pole.Synced = synced;
                    if (!wasChanged) changed.Remove(pole.Id);
                }
                var reread = CableLayout.ReadLine(tr, line.Id);
                if (reread != null) lines[i] = reread;
            }
        }

        // poles without a line are attached to the first line that passes through them
        foreach (var pole in poles.Where(p => p.LineId.IsNull))
        {
            var at = new Point3d(pole.Position.X, pole.Position.Y, 0);
            foreach (var line in lines)
            {
                if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline polyline) continue;
                var on = polyline.GetClosestPointTo(new Point3d(at.X, at.Y, polyline.Elevation), false);
                // A line that starts from this pole is skipped, so a branch's source pole is not
                // attached to the branch.
                if (new Point2d(on.X, on.Y).GetDistanceTo(new Point2d(at.X, at.Y)) > tol
                    || Data(line).FromPole == CableLayout.HandleOf(pole.Id))
                    continue;
                pole.LineId = line.Id;
                pole.Synced = pole.Position;
                changed.Add(pole.Id);
                notes.Add(PoleMark + Pole(pole) + StringTable.CMi() + line.Name);
                break;
            }
        }

        // Poles changed above, never synced, or showing the wrong block are written; new Synced
        // values reach the drawing only here.
        foreach (var p in poles.Where(p => changed.Contains(p.Id) || p.Synced is null || IsMovedOnDb(p)))
        {
            var previous = p.Synced;
            // A missing Synced point takes the current position so the next Sync has a reference
            // point; it is undone if the write fails.
            p.Synced ??= p.Position;
            if (!LayerGuard.TryRunTransaction(tr, locked, StringTable.CMJ() + Pole(p), t => Update(db, t, p)))
                p.Synced = previous;
        }

        if (poles.Count > 0 && Labels.BlockAvailable(db, tr))
        {
            var labelled = new HashSet<ObjectId>();
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            var poleIds = new HashSet<ObjectId>(poles.Select(p => p.Id));
            // Existing pole labels are found by their store kind and their link to a pole, then
            // refreshed with the current label content.
            foreach (ObjectId id in space)
            {
                if (id.ObjectClass.DxfName != BlockReferenceDxf) continue;
                var label = tr.GetObject(id, OpenMode.ForRead);
                if (NzStore.Kind(tr, label) != StringTable.aPP()) continue;
                var owner = NzStore.ReadLink(tr, label);
                if (!poleIds.Contains(owner)) continue;
                labelled.Add(owner);
                var pole = poles.First(p => p.Id == owner);
                LayerGuard.TryRunTransaction(tr, locked, StringTable.CMj() + Pole(pole),
                    t => CableLayout.RefreshLabel(db, t, id, owner, PoleItem(pole)));
            }

            // Leader boxes are loaded at most once, and only when some pole needs a new label.
            List<Extents3d>? boxes = null;
            foreach (var p in poles.Where(p => !labelled.Contains(p.Id)))
            {
                var me = CableLayout.HandleOf(p.Id);
                // A pole whose LeadMark equals its own handle already had a label created, so none
                // is created again.
                if (p.LeadMark == me) continue;
                boxes ??= Labels.LeaderBoxes(db, tr);
                var lead = p.LeadMark;
                if (!LayerGuard.TryRunTransaction(tr, locked, StringTable.CMj() + Pole(p), t =>
                    {
                        CableLayout.CreateLabel(db, t, s, p.Id, p.Position, PoleItem(p), boxes, false, true);
                        p.LeadMark = me;
                        Update(db, t, p);
                    }))
                    p.LeadMark = lead;
            }
        }

        try
        {
            // Dimensions are synced last with the updated lines and poles; an exception is logged,
            // and the notes are still returned.
            LayerGuard.TryRunTransaction(tr, locked, StringTable.CMK(),
                t => EnDims.Sync(db, t, s, lines, poles, false));
        }
        catch (Exception ex) { ErrorLog.Note(ex, StringTable.CMg(), StringTable.CMH()); }
        return notes;

        // True when the pole's block reference uses a block other than the one EnsureBlock picks
        // for it.
        bool IsMovedOnDb(EnPoleRecord p) =>
            tr.GetObject(p.Id, OpenMode.ForRead) is BlockReference br
            && br.BlockTableRecord != EnsureBlock(db, tr, p);

        // matches the line's vertices and its poles: a moved pole drags its vertex, a moved
        // line carries its poles along
        void DragLine(Transaction t, KlLineRecord line, List<string> lineNotes)
        {
            // Lines that are not polylines or have fewer than two vertices are left alone.
            if (t.GetObject(line.Id, OpenMode.ForRead) is not Polyline polyline
                || polyline.NumberOfVertices < 2) return;
            var data = Data(line);
            var old = ParseVerts(data.Verts);
            var now = Enumerable.Range(0, polyline.NumberOfVertices)
                .Select(polyline.GetPoint2dAt).ToList();

            // the whole line moved by one vector
            var found = old.Count == now.Count;
            Vector2d? shift = null;
            if (found && old.Count > 0)
            {
                var d0 = now[0] - old[0];
                if (d0.Length > tol
                    && Enumerable.Range(0, now.Count).All(i => (now[i] - old[i] - d0).Length <= tol))
                    shift = d0;
            }
            var linePoles = poles.Where(p => p.LineId == line.Id).ToList();
            var dragged = new HashSet<ObjectId>();
            // Without a whole-line move, a pole moved since its last sync and sitting on a vertex
            // drags that vertex to its new plan point.
            if (shift is null)
                foreach (var p in linePoles)
                {
                    var curXY = PlanPoint(p);
                    var was = SyncedPlanPoint(p);
                    if ((curXY - was).Length <= tol) continue;
                    var n = old.FindIndex(q => (q - was).Length <= tol);
                    // The vertex is looked up in the saved list when counts match, else in the
                    // current vertices.
                    var idx = n >= 0 && found ? n : now.FindIndex(q => (q - was).Length <= tol);
                    if (idx >= 0)
                    {
                        if (!polyline.IsWriteEnabled) polyline.UpgradeOpen();
                        polyline.SetPointAt(idx, curXY);
                        now[idx] = curXY;
                        p.Synced = p.Position;
                        changed.Add(p.Id);
                        dragged.Add(p.Id);
                    }
                }

            // Remaining poles follow the line: with a shift they move by it unless moved
            // themselves, an unmoved pole on a saved vertex follows that vertex, and all others
            // are projected onto the polyline.
            foreach (var p in linePoles.Where(p => !dragged.Contains(p.Id)))
            {
                var curXY = PlanPoint(p);
                var was = SyncedPlanPoint(p);
                var apart = (curXY - was).Length > tol;

                var n = old.FindIndex(v => (v - was).Length <= tol);

                Point2d target;
                if (shift is { } d)
                    target = apart ? curXY : was + d;
                else if (!apart && n >= 0 && found)
                    target = now[n];
                else
                {
                    var onLine = polyline.GetClosestPointTo(
                        new Point3d(curXY.X, curXY.Y, polyline.Elevation), false);
                    target = new Point2d(onLine.X, onLine.Y);
                }

                // Nothing is changed when the pole is already at its target, has a Synced point
                // and that point is also at the target.
                if ((target - curXY).Length <= tol && p.Synced is not null
                    && (target - was).Length <= tol)
                    continue;

                // Position and Synced are changed in memory only; the Update loop in Sync writes
                // them.
                p.Position = new Point3d(target.X, target.Y, p.Position.Z);
                p.Synced = p.Position;
                changed.Add(p.Id);
            }

            // a pole of another line at this line's start is its source when the line has
            // no start terminal
            var start = now[0];
            // The first pole of another line within snap of the first vertex becomes the source,
            // but only when the line has no start terminal.
            var atStart = poles.FirstOrDefault(p => !p.LineId.IsNull && p.LineId != line.Id
                && (PlanPoint(p) - start).Length <= snap);
            var fromPole = atStart is null || !line.StartId.IsNull ? "" : CableLayout.HandleOf(atStart.Id);

            var verts = PolyText(polyline);
            // Line data is written only when the source or the vertex text changed; a new
            // non-empty source adds a note.
            if (fromPole != data.FromPole || verts != data.Verts)
            {
                if (fromPole != data.FromPole && fromPole.Length > 0)
                    lineNotes.Add(StringTable.Ta() + line.Name + StringTable.DuC() + atStart!.Number);
                data.FromPole = fromPole;
                data.Verts = verts;
                SetData(line, data);
                CableLayout.WriteLine(t, line);
            }
        }
    }

    internal static Point2d PlanPoint(EnPoleRecord p) => new(p.Position.X, p.Position.Y);

    /// <summary>
    /// A pole never synced falls back to its current position, so it never counts as moved.
    /// </summary>
    internal static Point2d SyncedPlanPoint(EnPoleRecord p)
        => p.Synced is { } s ? new Point2d(s.X, s.Y) : PlanPoint(p);

    // ---------------------------------------------------------- checks ---

    public static List<string> Check(Database db, Transaction tr, ProjectSettings s)
    {
        var remarks = new List<string>();
        var reference = Reference;
        var lines = AllLines(db, tr);
        var poles = AllPoles(db, tr);

        // Poles without a valid line link are reported first.
        foreach (var p in poles.Where(p => p.LineId.IsNull))
            remarks.Add($"{PolePrefix}{Pole(p)}: не належить жодній лінії");

        foreach (var line in lines)
        {
            var data = Data(line);
            // A line needs a source pole, a feed or a distribution board at its start terminal.
            if (data.FromPole.Length == 0 && FeedChecks.Read(tr, line.StartId) is null
                && DistributionBoard.Read(tr, line.StartId) is null)
                remarks.Add($"Лінія {line.Name}: джерело не задано — «ЖД-5/Б3/{(line.StartText.Trim().Length > 0 ? $" {line.StartText.Trim()}» у кружечку" : "")}{StringTable.CMM()}");
            var ordered = PolesOn(tr, line, poles, s);

            if (ordered.Count == 0)
            {
                remarks.Add($"Лінія {line.Name} не має об'єктів освітлення");
                continue;
            }
            var length = tr.GetObject(line.Id, OpenMode.ForRead) is Polyline pl
                ? pl.Length * (s.MetersPerUnit ?? 1) : 0;
            // More than 0.5 m of polyline past the last pole is reported.
            if (length - ordered[^1].OffsetM > 0.5)
                remarks.Add($"Лінія {line.Name}: після {Pole(ordered[^1].Pole)} зайва довжина {App.Num(length - ordered[^1].OffsetM, "0.0")} м, витік?");

            // More than one distinct section across the line's spans is reported as a split
            // feeder.
            var sections = Segments(tr, line, poles, s)
                .Select(x => x.Section).Distinct().ToList();
            if (sections.Count > 1)
                remarks.Add($"Лінія {line.Name} за переліком має {string.Join(StringTable.GetString223(), sections)} ділянки: їх треба з'єднувати відгалуженнями на магістралі, а не ділити фідер ({reference.OneSectionNote}{StringTable.Text710()}{reference.OneSectionSource})");

            var cable = CableLayout.Reference.Cable(line.Mark);
            // Three-phase lines need at least 4 cores, single-phase lines at least 2.
            if (!(data.ThreePhase ? line.Cores >= 4 : line.Cores >= 2))
                remarks.Add($"Лінія {line.Name}: {(data.ThreePhase ? StringTable.CMp() : StringTable.CMP())}{StringTable.CMQ()}{line.Cores}.");

            // With exactly the minimum core count, the section values are compared with the PEN
            // minimum for the cable's material.
            var needAreaIsFour = data.ThreePhase ? line.Cores == 4 : line.Cores == 2;
            var minPen = cable?.Material == StringTable.CMq() ? reference.PenMinCuMm2 : reference.PenMinAlMm2;
            if (needAreaIsFour && minPen > 0
                && sections.Any(x => x < minPen))
                remarks.Add($"Лінія {line.Name}: провідник {line.Cores}x{App.Num(minPen, ShortNumber)} мм² (ПЕН-провідник, appendix Б.5; {reference.PenSource})");

            var withoutCatalog = new List<string>();
            foreach (var (p, _) in ordered)
            {
                // Poles outside the series list are reported and skip the other pole checks.
                if (p.SeriesInfo is null)
                {
                    remarks.Add($"{PolePrefix}{Pole(p)}: поза переліком — звіряти зовнішній захист лінії T<sub>c</sub>");
                    continue;
                }
                // cos φ is compared only when power is set and cos φ is positive, with 1e-9 slack
                // on the limit.
                if (p.LampW <= 0) remarks.Add($"{PolePrefix}{Pole(p)}: потужність не заповнено — задати або обрати світильник");
                else if (p.CosPhi > 0 && p.CosPhi < reference.PowerFactorMin - 1e-9)
                    remarks.Add($"{PolePrefix}{Pole(p)}: cos φ {App.Num(p.CosPhi, "0.##")} меньше {App.Num(reference.PowerFactorMin, "0.##")}{StringTable.Text710()}{reference.PowerFactorSource})");
                // Powered poles without a phase are collected; one gives a pole remark, several a
                // line remark listing them, or a fixed text when it is every pole.
                if (p.Phase.Length == 0 && p.LampW > 0) withoutCatalog.Add(Pole(p));
                remarks.AddRange(CatalogRemarks(p, line).Select(r => $"{PolePrefix}{Pole(p)}: {r}."));
            }
            if (withoutCatalog.Count == 1)
                remarks.Add($"{PolePrefix}{withoutCatalog[0]}: фазу не призначено");
            else if (withoutCatalog.Count > 1)
                remarks.Add($"Лінія {line.Name}: фазу не призначено на {withoutCatalog.Count}{StringTable.CMV()}" +
                    (withoutCatalog.Count == ordered.Count ? StringTable.CMv() : string.Join(StringTable.GetString223(), withoutCatalog)) +
                    StringTable.CMW());
            if (withoutCatalog.Count > 0 && data.ThreePhase)
                remarks.Add($"Лінія {line.Name}: однофазову лінію позначено як трифазову (appendix Б.5 ч. 1 § 3.1)");

            // gaps in the «prefix.N» numbering of the line's poles
            var numbers = ordered.Select(x => x.Pole.Number).Where(n => n.Contains('.')).ToList();
            if (numbers.Count == ordered.Count && numbers.Count > 1
                && numbers.Select(n => n[..n.LastIndexOf('.')]).Distinct().Count() == 1)
            {
                var suffixes = numbers.Select(n => int.TryParse(n[(n.LastIndexOf('.') + 1)..], out var v) ? v : -1).ToList();
                if (suffixes.All(v => v > 0))
                {
                    var prefix = numbers[0][..numbers[0].LastIndexOf('.')];
                    // Missing suffixes are counted from 1 to the highest: "3.1", "3.2", "3.4"
                    // report "3.3".
                    var missing = Enumerable.Range(1, suffixes.Max()).Except(suffixes)
                        .Select(v => prefix + "." + v.ToString(CultureInfo.InvariantCulture)).ToList();
                    if (missing.Count > 0)
                        remarks.Add($"Лінія {line.Name}: переріз «…» за переліком — немає розрахунків {string.Join(StringTable.GetString223(), missing)}{StringTable.CMx()}");
                }
            }
        }

        remarks.AddRange(LampRemarks(db, tr, poles));
        remarks.AddRange(EnOut.Remarks(db, tr, s, poles));

        try
        {
            // Network calculation problems and failed checks are added; an exception here is
            // logged and the remarks gathered so far are still returned.
            foreach (var net in EnCalc.Calculate(db, tr, s, EnCalc.SupplyFromLast(tr)))
            {
                foreach (var fault in net.Problems)
                    remarks.Add($"Лінія {net.Root.Name}{StringTable.CMY()}{fault}.");
                foreach (var line in net.Checks.Where(c => c.Status == CheckStatus.Fault))
                    remarks.Add($"{line.Name}: {line.Value} не відповідає {line.Limit}{StringTable.Text710()}{line.Source})");
            }
        }
        catch (Exception ex) { ErrorLog.Note(ex, "Перевірка напруги і pени", StringTable.CMH()); }

        return remarks;
    }

    /// <summary>Signature of the lamps in use, from all poles and the output lamps.</summary>
    public static string LampSignature(Database db, Transaction tr) =>
        LampSignature(db, tr, AllPoles(db, tr));

    /// <summary>Signature of the lamps of the given poles and of the output lamps.</summary>
    public static string LampSignature(Database db, Transaction tr, IEnumerable<EnPoleRecord> poles) =>
        string.Join(StringTable.eu(),
            poles
            .OrderBy(p => p.Id.Handle.Value)
            .Select(p => p.Id.Handle + "=" + (p.LampInfo is { } l ? l.Key + ":" + l.Sha : p.Lamp))
            .Concat(EnOut.SignatureParts(db, tr)));

    /// <summary>Lamp remarks: poles without a catalogue lamp, lamps without photometry, spigot
    /// mismatches, and lamp changes against the signatures stored on referenced drawings.</summary>
    public static List<string> LampRemarks(Database db, Transaction tr,
        IReadOnlyList<EnPoleRecord> poles)
    {
        var remarks = new List<string>();
        var marks = LampList.Load(db, tr, null);

        // Catalogue-based remarks are skipped when the project has no lamp catalogue.
        if (marks.Count > 0)
        {
            var without = poles.Where(p =>
                p.SeriesInfo is { Builtin: false } && p.LampInfo is null)
                .Select(p => p.Number).ToList();
            if (without.Count > 0)
                remarks.Add(StringTable.CMZ() +
                    Commands.B(without) +
                    StringTable.CMz());

            foreach (var lamp in marks.Where(l => !l.HasPhotometry
                && poles.Any(p => p.LampInfo?.Key == l.Key)))
                remarks.Add(StringTable.CmA() + lamp.Mark +
                    StringTable.Cma());

            // Poles sharing a lamp key and bracket are checked once, using the first pole's lamp
            // and bracket tip.
            foreach (var group in poles.Where(p => p.LampInfo is not null && p.BracketInfo is not null)
                .GroupBy(p => (p.LampInfo!.Key, p.Bracket)))
            {
                var lamp = group.First();
                if (LampCatalog.SpigotRemark(lamp.LampInfo, lamp.BracketInfo!.TipMm) is { } spigot)
                    remarks.Add(StringTable.CMZ() +
                        Commands.B(group.Select(p => p.Number)) +
                        StringTable.CmB() + group.Key.Bracket + ": " +
                        spigot + ".");
            }
        }

        var current = ParseExtraMap(LampSignature(db, tr, poles));
        // Handles map to pole names and output names for display; a handle missing here is shown
        // raw.
        var byHandle = poles.ToDictionary(
            p => p.Id.Handle.ToString(), p => Pole(p), StringComparer.Ordinal);
        foreach (var x in EnOut.All(db, tr, null))
            byHandle[x.Id.Handle.ToString()] = "вывод " + CableLayout.HandleOf(x.Id);

        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != BlockReferenceDxf) continue;
            var data = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
            if (data is null || data.GetValueOrDefault(StoreKindKey) != StringTable.BSp())
                continue;
            // Each stored signature block is compared with the current signature parsed the same
            // way.
            var then = ParseExtraMap(data.GetValueOrDefault("ls.signature") ?? "");
            // Example: stored {A=k1:s1, B=k2:s2} against current {A=k1:s9, C=…} gives A changed, 1
            // added and 1 removed.
            var changed = current.Where(kv =>
                then.TryGetValue(kv.Key, out var v) && v != kv.Value)
                .Select(kv => byHandle.GetValueOrDefault(kv.Key) ?? kv.Key).ToList();
            var added = current.Keys.Count(k => !then.ContainsKey(k));
            var removed = then.Keys.Count(k => !current.ContainsKey(k));
            // Blocks whose signature still matches produce no remark.
            if (changed.Count == 0 && added == 0 && removed == 0) continue;

            var what = new List<string>();
            if (changed.Count > 0) what.Add("змінено світильник у опори «" +
                Commands.B(changed));
            if (added > 0) what.Add("прибавлено світильників " + added);
            if (removed > 0) what.Add("знято світильників " + removed);
            remarks.Add(StringTable.Cmd() + id.Handle +
                StringTable.CmE() + string.Join(StringTable.GetString223(), what) +
                StringTable.Cme());
        }
        return remarks;
    }

    /// <summary>
    /// Display name of a pole: its number, else its mark.
    /// </summary>
    private static string Pole(EnPoleRecord p) => p.Number.Length > 0 ? p.Number : p.Mark;

    internal static Dictionary<string, string> ParseExtraMap(string text)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=');
            // Splits at the first '=' only, so "a=b=c" maps a to "b=c"; entries with an empty key
            // or no '=' are skipped, and a later duplicate key overwrites an earlier one.
            if (eq > 0) result[pair[..eq]] = pair[(eq + 1)..];
        }
        return result;
    }

    /// <summary>Catalogue remarks for a pole: bracket, foundation and inlet panel that do not fit
    /// its series and size.</summary>
    public static List<string> CatalogRemarks(EnPoleRecord p, KlLineRecord line)
    {
        var result = new List<string>();
        var reference = Reference;
        // No remarks when the pole has no series or the series has no size for its height.
        if (p.SeriesInfo is not { } series || series.Size(p.HeightM) is not { } size) return result;

        // The bracket must match by mark and be the same catalogue item as BracketInfo before its
        // fit is judged.
        if (p.Bracket.Length > 0
            && PoleCatalogRules.Brackets(reference, series).FirstOrDefault(
                   c => c.Item.Mark == p.Bracket && ReferenceEquals(c.Item, p.BracketInfo)) is { Fits: false } a)
            result.Add(a.Remark);
        // Flange series require a foundation.
        if (series.Flange && p.Foundation.Length == 0)
            result.Add(StringTable.CmF());

        if (p.Foundation.Length > 0
            && PoleCatalogRules.Foundations(reference, series, size).FirstOrDefault(
                   c => c.Item.Marks.Contains(p.Foundation)) is { Fits: false } f)
            result.Add(f.Remark);

        if (p.Panel.Length == 0)
            result.Add(StringTable.Cmf());
        else if (PoleCatalogRules.Panels(reference, series, size, line?.Cores ?? 0, line?.Section ?? 0).FirstOrDefault(
                     c => c.Item.Mark == p.Panel) is { Fits: false } m)
            result.Add(StringTable.CmG() + p.Panel + ": " + m.Remark);

        return result;
    }
}
