/*
 * Loads a cable-line reference catalogue from JSON files in the KlFiles.Kl subfolder of the
 * reference directory, then answers lookups against it. Load builds a new KlReference in a fixed
 * order: norms first, then soil groups, cables with their sizes, a second pass that copies sizes
 * from donor cables, joints and their makers, and finally the optional catalogues, each set only
 * when its file exists. The small readers at the end (Str, Mfr, Int, Num, Flag, Items, StrOf)
 * return defaults for absent properties or properties of the wrong JSON kind. As a result, sparse
 * files produce zeros, empty lists and KlReferenceJson.NotStated texts instead of exceptions.
 * Cable, JointsFor and JointFor search the lists that Load filled, while JointsPerKmLimit is
 * static and depends only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Kl;

public sealed partial class KlReference
{
    /// <summary>
    /// The instance is created here and filled in place by LoadNorms; Load also sets its Slopes
    /// and, when a pipes catalogue exists, its ReserveRule.
    /// </summary>
    public KlNorms Norms { get; } = new();
    public List<CableMark> Cables { get; } = new();
    public List<JointMark> Joints { get; } = new();
    /// <summary>
    /// Filled from the string array in the joints file; non-string entries are skipped.
    /// </summary>
    public List<string> JointsNeedSource { get; } = new();
    public List<ObstacleKind> ObstacleKinds { get; } = new();
    public ProfileDefaultNumbers ProfileDefaults { get; } = new();
    /// <summary>
    /// Keyed by the JSON property name with ordinal, case-sensitive comparison; a repeated maker
    /// key overwrites the earlier entry.
    /// </summary>
    public Dictionary<string, JointMaker> JointMakers { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// This and the following catalogues stay null when their file is absent, so callers must check
    /// them before use.
    /// </summary>
    public Ampacity1kV? Ampacity { get; private set; }
    public PipeCatalog? Pipes { get; private set; }
    public CrossingCatalog? Crossings { get; private set; }
    public KlDistances? Distances { get; private set; }
    public GnbPipeRules? GnbPipe { get; private set; }

    /// <summary>
    /// Default maker for JointFor; it is compared exactly with JointMark.Maker.
    /// </summary>
    public const string DefaultJointMaker = "kvt";

    /// <summary>
    /// Exact ordinal match on Mark; with duplicate marks the cable loaded first wins, and null
    /// means no match.
    /// </summary>
    public CableMark? Cable(string mark) =>
        Cables.FirstOrDefault(c => c.Mark == mark);

    /// <summary>
    /// Splits every end joint into the ones that fit and the ones that don't, with the reason Fits
    /// gives; unlike JointFor it ignores maker and origin, so each end joint lands in exactly one
    /// list, in load order.
    /// </summary>
    public (List<JointMark> Fit, List<(JointMark Joint, string Reason)> Dropped) JointsFor(
        CableMark cable, int cores, int sectionMm2)
    {
        // Both lists start empty, so a catalogue with no end joints returns two empty lists rather
        // than null.
        var fit = new List<JointMark>();
        var dropped = new List<(JointMark, string)>();
        foreach (var j in Joints.Where(j => j.Kind == KlJointKinds.EndJoint))
        {
            if (j.Fits(cable, cores, sectionMm2, out var why)) fit.Add(j);
            else dropped.Add((j, why));
        }
        return (fit, dropped);
    }

    /// <summary>
    /// Подходящая муфта изготовителя с самым узким диапазоном сечений.
    /// </summary>
    public JointMark? JointFor(CableMark cable, int cores, int sectionMm2,
        string kind, string place = "", string maker = DefaultJointMaker) =>
        Joints
            .Where(j => j.Maker == maker
                        && j.Origin == KlJointOrigins.Primary
                        && j.Kind == kind
                        && (place.Length == 0 || j.MountsAt(place))
                        && j.Fits(cable, cores, sectionMm2, out _))
            .OrderBy(j => j.SectionMaxMm2 - j.SectionMinMm2)
            .ThenBy(j => j.SectionMaxMm2)
            .FirstOrDefault();

    /// <summary>
    /// Допустимое число муфт на 1 км кабельной линии; null — норма не задана.
    /// </summary>
    public static int? JointsPerKmLimit(CableMark cable, int cores, int sectionMm2,
        ref bool assumption, ref string source)
    {
        // Both ref outputs are assigned on every path; assumption is true for 4- and 5-core cables
        // whichever branch returns.
        assumption = cores is 4 or 5;
        // Single-core, high-voltage XLPE cables take the note-based limit of 2 per km whatever the
        // section.
        if (cores == 1 && cable.HighVoltage && cable.Xlpe)
        {
            source = KlNorms.T + KlNorms.Tbl17Note4;
            return 2;
        }
        // This source is kept for the 3-, 4- and 5-core branch and overwritten below for all other
        // core counts.
        source = KlNorms.T + KlNorms.Tbl17;
        // Worked example: 3 cores and 120 mm² gives 3; 4 cores and 185 mm² gives 4; 5 cores and
        // 300 mm² gives 5.
        if (cores is 3 or 4 or 5)
            return sectionMm2 <= 120 ? 3 : sectionMm2 <= 240 ? 4 : 5;
        // Any other case, such as a 2-core cable or a single-core cable that is not high-voltage
        // XLPE, has no limit: the result is null and the source is NotStated.
        source = KlReferenceJson.NotStated;
        return null;
    }

    /// <summary>
    /// Adds per-core diameter, mass and screen data to an existing cable, taken from a sizes file
    /// and from inline Extra records in the spec; the file path is tried under klDir first and then
    /// two levels above referenceDir under the sources sizes folder.
    /// </summary>
    private static void MergeSizesFile(CableMark cable, JsonElement spec, string klDir, string referenceDir)
    {
        var file = Str(spec, KlFields.File);
        var family = Str(spec, KlFields.Family);
        // An empty or absent file name falls back to the second path, and the merge then uses only
        // the Extra records.
        var path = Path.Combine(klDir, file);
        if (!File.Exists(path))
            path = Path.GetFullPath(Path.Combine(referenceDir, KlFiles.Up, KlFiles.Up,
                KlFiles.SourcesRoot, KlFiles.SizesDir, KlFields.Cables, file));

        // File records are added before Extra records, so when both give the same section and core
        // count the file's record wins.
        var records = new List<JsonElement>();
        // The document is kept open until after the loop because the collected JsonElements point
        // into it.
        JsonDocument? doc = null;
        if (File.Exists(path))
        {
            doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
            records.AddRange(Items(doc.RootElement, KlFields.Records));
        }
        records.AddRange(Items(spec, KlFields.Extra));

        foreach (var p in records)
        {
            // A record counts only if its family matches the spec's family exactly.
            if (Str(p, KlFields.Family) != family) continue;
            // Records without a numeric voltage are skipped; the cable's whole-kV value is
            // compared with a tiny tolerance, so 10 matches 10.0.
            if (Num(p, KlFields.Voltage) is not { } kv || Math.Abs(kv - cable.VoltageKv) > 1e-9) continue;
            // A missing core count or section becomes 0 and is then rejected by the core check or
            // the section lookup.
            var cores = Int(p, KlFields.Cores) ?? 0;
            var section = Int(p, KlFields.SectionMm2) ?? 0;
            if (!cable.CoresOptions.Contains(cores)) continue;
            var size = cable.Size(section);
            // Sections the cable doesn't list are skipped, and existing per-core data is never
            // overwritten, including inline byCores data read earlier from the cables file.
            if (size == null || size.ByCores.ContainsKey(cores)) continue;
            // The mass field is chosen by conductor material: MassAl for aluminium, MassCu for
            // anything else.
            size.ByCores[cores] = (Num(p, KlFields.OuterDiameter),
                Num(p, cable.Material == KlTexts.MaterialAl ? KlFields.MassAl : KlFields.MassCu));
            // Screen cross-section is stored only when the record gives one.
            if (Int(p, KlFields.ScreenMm2) is { } screen)
                size.ScreenByCores[cores] = screen;
        }
        doc?.Dispose();

        // This replaces any SizesSource read from the cables file; the suffix records whether the
        // resolved sizes file existed.
        cable.SizesSource = Str(spec, KlFields.Source)
                            + (File.Exists(path) ? KlReferenceJson.NotStated : KlTexts.SizesFileMissing);
    }

    /// <summary>
    /// Builds a complete reference; only the norms file is required, and JSON parse errors in any
    /// file propagate to the caller.
    /// </summary>
    public static KlReference Load(string referenceDir)
    {
        var r = new KlReference();

        // 1. Нормы — обязательны
        var klDir = Path.Combine(referenceDir, KlFiles.Kl);
        // Throws FileNotFoundException when the norms file is absent, so a missing norms file
        // stops the whole load.
        LoadNorms(r.Norms, Path.Combine(klDir, KlFiles.NormsJson));
        r.Norms.Slopes = SlopeNorms.Load(Path.Combine(klDir, KlFiles.Slopes));

        var groups = Path.Combine(klDir, KlFiles.SoilGroups);
        if (File.Exists(groups))
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(groups), new JsonDocumentOptions { AllowTrailingCommas = true });
            // Soil groups must be JSON numbers; GetInt32 throws on any other element.
            r.Norms.SoilGroups.AddRange(Items(doc.RootElement, KlFields.Groups).Select(x => x.GetInt32()));
            // The source text joins the legal basis and the source with the Note separator.
            r.Norms.SoilGroupsSource = Str(doc.RootElement, KlFields.Legal)
                                       + KlReferenceJson.Note + Str(doc.RootElement, KlFields.Source);
        }

        // 2. Кабели и их размеры
        var cablePath = Path.Combine(klDir, KlFiles.CablesJson);
        if (File.Exists(cablePath))
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(cablePath), new JsonDocumentOptions { AllowTrailingCommas = true });
            foreach (var c in Items(doc.RootElement, KlFields.Cables))
            {
                // Missing fields get defaults: voltage 0, default cores 4, bend radius 0;
                // SizesSource falls back to NotStated, and SizesFrom becomes null when absent.
                var cd = new CableMark
                {
                    Mark = Str(c, KlFields.Key),
                    Maker = Mfr(c, KlFields.Manufacturer),
                    Standard = Str(c, KlFields.Standard),
                    VoltageKv = Int(c, KlFields.VoltageKv) ?? 0,
                    Material = Str(c, KlFields.Material),
                    Insulation = Str(c, KlFields.Insulation),
                    Armour = Str(c, KlFields.Armour),
                    Screen = Flag(c, KlFields.Screen),
                    Sheath = Str(c, KlFields.SheathMaterial),
                    CoresOptions = Items(c, KlFields.CoresOptions).Select(x => x.GetInt32()).ToArray(),
                    DefaultCores = Int(c, KlFields.DefaultCores) ?? 4,
                    ElectricalFrom = Mfr(c, KlFields.ElectricalsFrom),
                    BendRadiusD = Num(c, KlFields.BendD) ?? 0,
                    BendRadiusSource = Str(c, KlFields.BendSource),
                    ConstructionLengthSource = Str(c, KlFields.ConstructionSource),
                    Note = Mfr(c, KlFields.Note),
                    SizesSource = Mfr(c, KlFields.SizesSource) ?? KlReferenceJson.NotStated,
                    SizesFrom = Mfr(c, KlFields.SizesFrom),
                };
                foreach (var s in Items(c, KlFields.Sizes))
                {
                    // Section defaults to 0 and the other numbers stay null when absent, so a size
                    // row always exists even if its data is incomplete.
                    var rec = new CableSize
                    {
                        SectionMm2 = Int(s, KlFields.Section) ?? 0,
                        DiameterMm = Num(s, KlFields.Diameter),
                        MassKgPerKm = Num(s, KlFields.Mass),
                        ConstructionLengthM = Num(s, KlFields.ConstructionLength),
                    };
                    // byCores keys are core counts written as strings, such as "4"; keys that
                    // don't parse as integers are ignored.
                    if (s.TryGetProperty(KlFields.ByCores, out var byCores) && byCores.ValueKind == JsonValueKind.Object)
                        foreach (var kv in byCores.EnumerateObject())
                            if (int.TryParse(kv.Name, out var cores))
                                rec.ByCores[cores] = (Num(kv.Value, KlFields.Diameter), Num(kv.Value, KlFields.Mass));
                    cd.Sizes.Add(rec);
                }
                cd.StandardSource = Str(c, KlFields.StandardSource);
                // Only two-element rows are used, read as a pair of doubles; rows of any other
                // shape are skipped.
                if (c.TryGetProperty(KlFields.LengthByDiameter, out var segs))
                    foreach (var s in Items(segs, KlFields.Rows))
                        if (s.ValueKind == JsonValueKind.Array && s.GetArrayLength() == 2)
                            cd.LengthByDiameter.Add((s[0].GetDouble(), s[1].GetDouble()));
                // The merge runs after the inline sizes are read so that inline per-core data
                // takes precedence over file data.
                if (c.TryGetProperty(KlFields.SizesFile, out var sf))
                    MergeSizesFile(cd, sf, klDir, referenceDir);
                r.Cables.Add(cd);
            }
        }

        // 2б. Размеры по жилам, которых нет у кабеля, берутся у кабеля-донора —
        //     после того, как прочитаны все кабели.
        foreach (var cd in r.Cables.Where(c => !string.IsNullOrEmpty(c.SizesFrom)))
        {
            // Donors are found only in this second pass, once every cable is loaded; an unknown
            // donor mark is silently skipped.
            var donor = r.Cable(cd.SizesFrom);
            if (donor == null) continue;
            // Only sizes with no per-core data are filled, and only for core counts the receiving
            // cable offers; a donor that borrows itself passes on only what it held when its turn
            // came, so list order matters for chains.
            foreach (var s in cd.Sizes.Where(s => s.ByCores.Count == 0))
            {
                var d = donor.Size(s.SectionMm2);
                if (d == null) continue;
                foreach (var kv in d.ByCores.Where(kv => cd.CoresOptions.Contains(kv.Key)))
                    s.ByCores[kv.Key] = kv.Value;
            }
            // The borrowed source note is written only when the cable has no source text of its
            // own.
            if (cd.SizesSource.Length == 0)
                cd.SizesSource = KlNorms.TzNorms + donor.Mark + KlReferenceJson.Semi + donor.SizesSource;
        }

        // 3. Муфты
        var jointsPath = Path.Combine(klDir, KlFiles.JointsJson);
        if (File.Exists(jointsPath))
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(jointsPath), new JsonDocumentOptions { AllowTrailingCommas = true });
            // Makers are read only when the property is a JSON object; each property name becomes
            // the maker key.
            if (doc.RootElement.TryGetProperty(KlFields.Makers, out var makers) && makers.ValueKind == JsonValueKind.Object)
                foreach (var m in makers.EnumerateObject())
                    r.JointMakers[m.Name] = new JointMaker
                    {
                        Key = m.Name,
                        Name = Str(m.Value, KlFields.Name),
                        Standard = Str(m.Value, KlFields.Standard),
                    };
            foreach (var j in Items(doc.RootElement, KlFields.Joints))
            {
                // The source may be an object, giving file and compiler joined by Semi, or a plain
                // string.
                var src = j.TryGetProperty(KlFields.Source, out var srcObj) && srcObj.ValueKind == JsonValueKind.Object
                    ? Str(srcObj, KlFields.File) + KlReferenceJson.Semi + Str(srcObj, KlFields.Compiler)
                    : Str(j, KlFields.Source);
                // Defaults: numbers 0, phases 1, and armour ArmourAny when the value is missing or
                // empty.
                r.Joints.Add(new JointMark
                {
                    Id = Str(j, KlFields.Id),
                    Mark = Str(j, KlFields.Key),
                    Maker = Str(j, KlFields.Manufacturer),
                    Kind = Str(j, KlFields.Kind),
                    VoltageKv = Int(j, KlFields.VoltageKv) ?? 0,
                    Insulation = StrOf(j, KlFields.Insulation),
                    Cores = Int(j, KlFields.Cores) ?? 0,
                    SectionsMm2 = Items(j, KlFields.Sections).Select(x => x.GetInt32()).ToArray(),
                    SectionMinMm2 = Int(j, KlFields.SectionMin) ?? 0,
                    SectionMaxMm2 = Int(j, KlFields.SectionMax) ?? 0,
                    Armour = Str(j, KlFields.Armour) is { Length: > 0 } ar ? ar : KlReferenceJson.ArmourAny,
                    Screen = Str(j, KlFields.Screen),
                    Mount = Str(j, KlFields.Mounting),
                    Phases = Int(j, KlFields.Phases) ?? 1,
                    Standard = Str(j, KlFields.Standard),
                    SpecName = Str(j, KlFields.SpecName),
                    Origin = Str(j, KlFields.Origin),
                    Source = src,
                });
            }
            // Read inside the joints block, so this list stays empty when the joints file is
            // absent.
            r.JointsNeedSource.AddRange(StrOf(doc.RootElement, KlFields.JointsNeedSource));
        }

        // 4. Прочие справочники
        var dw = Path.Combine(klDir, KlFiles.DigWorksJson);
        // Each optional catalogue below is loaded by its own Load method only when its file
        // exists.
        if (File.Exists(dw)) r.Ampacity = Ampacity1kV.Load(dw);
        var pipesPath = Path.Combine(klDir, KlFiles.PipesJson);
        if (File.Exists(pipesPath))
        {
            r.Pipes = PipeCatalog.Load(pipesPath);
            // The pipes catalogue's reserve rule is copied into the norms, so Norms.ReserveRule
            // keeps its default when the pipes file is missing.
            r.Norms.ReserveRule = r.Pipes.ReserveRule;
        }
        var crossingsPath = Path.Combine(klDir, KlFiles.CrossingsJson);
        if (File.Exists(crossingsPath)) r.Crossings = CrossingCatalog.Load(crossingsPath);
        var distancesPath = Path.Combine(klDir, KlFiles.DistancesJson);
        if (File.Exists(distancesPath)) r.Distances = KlDistances.Load(distancesPath);
        var gnbPipePath = Path.Combine(klDir, KlFiles.GnbPipe);
        if (File.Exists(gnbPipePath)) r.GnbPipe = GnbPipeRules.Load(gnbPipePath);

        // One file holds both the profile defaults and the obstacle kinds; either part may be
        // absent.
        var obstaclesPath = Path.Combine(klDir, KlFiles.PrtsJson);
        if (File.Exists(obstaclesPath))
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(obstaclesPath), new JsonDocumentOptions { AllowTrailingCommas = true });
            // Missing default numbers become 0 and missing texts become NotStated.
            if (doc.RootElement.TryGetProperty(KlFields.Defaults, out var pd) && pd.ValueKind == JsonValueKind.Object)
            {
                r.ProfileDefaults.RadiusM = Num(pd, KlFields.RadiusOfficeM) ?? 0;
                r.ProfileDefaults.RadiusText = Str(pd, KlFields.RadiusOfficeText);
                r.ProfileDefaults.CoverM = Num(pd, KlFields.CoverMOffice) ?? 0;
                r.ProfileDefaults.CoverSource = Str(pd, KlFields.CoverSource);
                r.ProfileDefaults.Soil = Str(pd, KlFields.Soil);
            }
            // Clearance and reduced distance stay null when absent, so they can be told apart from
            // zero.
            foreach (var k in Items(doc.RootElement, KlFields.ObstacleKinds))
                r.ObstacleKinds.Add(new ObstacleKind
                {
                    Kind = Str(k, KlFields.Kind),
                    Surface = Flag(k, KlFields.Surface),
                    ClearanceM = Num(k, KlFields.ClearanceM),
                    ReducedM = Num(k, KlFields.ReducedM),
                    ReducedCondition = Str(k, KlFields.ReducedCondition),
                    Source = Str(k, KlFields.Source),
                });
        }

        return r;
    }

    /// <summary>
    /// Fills the norms object section by section; every section is optional, missing numbers become
    /// 0 unless another default is given, and millimetre fields pass through Depth to become
    /// metres.
    /// </summary>
    private static void LoadNorms(KlNorms n, string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException(KlTexts.Nf + path, path);
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;

        // Какому документу это нормы.
        n.DocumentTitle = Str(root, KlFields.DocTitle);
        // A title containing the LvlKL marker is replaced by the fixed LvlKLDoc name; any other
        // title is used as it stands.
        n.Document = n.DocumentTitle.Contains(KlTexts.LvlKL) ? KlTexts.LvlKLDoc : n.DocumentTitle;
        // Only the first row of the table is read; an empty array yields an Undefined element,
        // which the kind check rejects.
        if (root.TryGetProperty(KlFields.ClearBetween, out var tb)
            && Items(tb, KlFields.Rows).FirstOrDefault() is var tbr
            && tbr.ValueKind == JsonValueKind.Object)
        {
            n.CableClearMinMm = Int(tbr, KlFields.ClearMm) ?? 0;
            n.CableClearSource = n.Document + KlReferenceJson.Note + Str(tb, KlFields.Source);
        }
        if (root.TryGetProperty(KlFields.Depths, out var de))
        {
            // Example: a value of 700 in the file is stored as 0.7 m.
            n.NormalDepthM = Depth(de, KlFields.ClearMm);
            n.StreetDepthM = Depth(de, KlFields.StreetMm);
            n.ArableDepth10kVM = Depth(de, KlFields.Arable10Mm);
            n.ReducedDepthM = Depth(de, KlFields.ReducedMm);
            n.ReducedMaxLengthM = Num(de, KlFields.ReducedMaxLengthM) ?? 0;
            n.TrenchBottomBelowCableM = Depth(de, KlFields.BottomBelowCableMm);
            n.DepthSource = Str(de, KlFields.Source);
        }
        if (root.TryGetProperty(KlFields.Trench, out var tr))
        {
            // Defaults to 6 cables when the field is absent.
            n.MaxCablesInTrench = Int(tr, KlFields.MaxCables) ?? 6;
            n.BetweenParallelTrenchesM = Depth(tr, KlFields.BetweenMm);
            n.BeddingM = Depth(tr, KlFields.BeddingMm);
            n.ProtectedZoneEachSideM = Depth(tr, KlFields.ZoneM);
            n.TrenchSource = Str(tr, KlFields.Source);
            foreach (var t in Items(tr, KlFields.Types))
                n.TrenchTypes.Add(new TrenchType
                {
                    Name = Str(t, KlFields.TypeName),
                    WidthMm = Int(t, KlFields.WidthMm) ?? 0,
                    DepthMm = Int(t, KlFields.DepthMm) ?? 0,
                    DigM3Per100m = Num(t, KlFields.DigM3) ?? 0,
                    BackfillM3Per100m = Num(t, KlFields.BackfillM3) ?? 0,
                    SandM3Per100m = Num(t, KlFields.SandM3) ?? 0,
                    CableDepthMm = Int(t, KlFields.CableDepthMm) ?? 0,
                    Flag = Mfr(t, KlFields.Flag),
                });
            if (tr.TryGetProperty(KlFields.Selection, out var sel))
            {
                n.SelectionSource = Str(sel, KlFields.Source);
                // Diameters must be JSON numbers; GetInt32 throws on any other element.
                n.DiametersUpToMm = Items(sel, KlFields.DiametersMm).Select(x => x.GetInt32()).ToArray();
                if (sel.TryGetProperty(KlFields.Beyond, out var ex) && ex.ValueKind == JsonValueKind.Object)
                {
                    n.BeyondWallGapMm = Int(ex, KlFields.WallGapMm) ?? 0;
                    n.BeyondStepMm = Int(ex, KlFields.StepMm) ?? 0;
                    n.BeyondMinWidthMm = Int(ex, KlFields.MinWidthMm) ?? 0;
                    n.BeyondSource = Str(ex, KlFields.Source);
                }
                // Non-number cells become null instead of being dropped, so each cell keeps its
                // position in the row.
                foreach (var row in Items(sel, KlFields.Rows))
                    n.Selection.Add(new TrenchSelectionRow
                    {
                        WidthMm = Int(row, KlFields.WidthMm) ?? 0,
                        Types = StrOf(row, KlFields.Types),
                        Cables = Items(row, KlFields.Cables)
                            .Select(x => x.ValueKind == JsonValueKind.Number ? x.GetInt32() : (int?)null).ToArray(),
                    });
            }
        }
        if (root.TryGetProperty(KlFields.Protection, out var pr))
        {
            n.ProtectionSource = Str(pr, KlFields.Source);
            n.BrickRule = Str(pr, KlFields.BrickRule);
            n.TapeRule = Str(pr, KlFields.TapeRule);
            n.SlabAboveCableMinM = Depth(pr, KlFields.SlabAboveMm);
            // Each row pairs the trench types it applies to with a count, which defaults to 0.
            foreach (var row in Items(pr, KlFields.BricksPer100m))
                n.BricksPer100m.Add((StrOf(row, KlFields.Types), Int(row, KlFields.Count) ?? 0));
            foreach (var row in Items(pr, KlFields.SlabsPer100m))
                n.SlabsPer100m.Add((StrOf(row, KlFields.Types), Str(row, KlFields.SlabType), Int(row, KlFields.Count) ?? 0));
        }
        if (root.TryGetProperty(KlFields.Pue, out var pue))
        {
            n.PueSource = Str(pue, KlFields.Source);
            // The rule limits are read before the tape block so that a specific tape can relax
            // them afterwards.
            if (pue.TryGetProperty(KlFields.TapeRules, out var rules))
            {
                n.TapeMaxLines = Int(rules, KlFields.MaxLines) ?? 0;
                n.TapeMaxVoltageKv = Int(rules, KlFields.MaxVoltageKv) ?? 0;
                n.TapeNotForCategoryIAbove1kV = Flag(rules, KlFields.NotForIAbove1kV);
                n.TapeForbiddenAroundCrossingsM = Num(rules, KlFields.AroundCrossingsM) ?? 0;
                n.TapeForbiddenAroundJointsM = Num(rules, KlFields.AroundJointsM) ?? 0;
                n.TapeForbiddenNearSwitchgearM = Num(rules, KlFields.NearSwitchgearM) ?? 0;
                n.TapeAboveCablesM = Depth(rules, KlFields.AboveCablesMm);
                // The tape source text joins the rules link and the clause.
                n.TapeSource = KlTexts.RulesLink + Str(rules, KlFields.RulesClause);
                n.TapeOverhangM = Depth(rules, KlFields.OverhangMm);
                n.TapeOverlapM = Depth(rules, KlFields.OverlapMm);
                // Non-positive widths are dropped and the rest sorted ascending: [300, 0, 150]
                // becomes [150, 300].
                n.TapeWidthsMm = Items(rules, KlFields.WidthsMm).Select(x => x.GetInt32()).Where(w => w > 0).OrderBy(w => w).ToArray();
                n.TapeWidthsSource = Str(rules, KlFields.WidthsSource);
                // До выбора марки лента обозначена правилом, не названием.
                n.TapeDesignation = n.TapeSource;
            }
            if (pue.TryGetProperty(KlFields.Tape, out var tape))
            {
                // Конкретная марка ленты задаёт обозначение и может снять часть ограничений правил.
                n.TapeName = Str(tape, KlFields.Name);
                n.TapeDesignation = Str(tape, KlFields.Designation);
                n.TapeLimitsNote = Str(tape, KlFields.LimitsNote);
                n.TapeSpecName = Str(tape, KlFields.SpecName);
                n.TapeMark = Str(tape, KlFields.Key);
                // A tape can only raise the voltage limit: rules 10 and tape 20 give 20, while
                // tape 6 keeps 10.
                if (Int(tape, KlFields.MaxVoltageKv) is { } tKv && tKv > n.TapeMaxVoltageKv)
                    n.TapeMaxVoltageKv = tKv;
                // Each of these flags only lifts a restriction; a false or absent flag leaves the
                // rule value unchanged.
                if (Flag(tape, KlFields.ForCategoryI)) n.TapeNotForCategoryIAbove1kV = false;
                if (Flag(tape, KlFields.IntoJoints)) n.TapeForbiddenAroundJointsM = 0;
                if (Flag(tape, KlFields.NearSwitchgearAllowed)) n.TapeForbiddenNearSwitchgearM = 0;
                // The suffix marks that the tape specification has overridden the rules.
                n.TapeSource += KlTexts.SpecOverride;
            }
            if (pue.TryGetProperty(KlFields.Road, out var road))
                n.RoadCurbMm = Int(road, KlFields.CurbMm) ?? 0;
            if (pue.TryGetProperty(KlFields.Numbering, out var numbering))
                n.NumberingRule = Str(numbering, KlFields.Rule);
        }
        // Разрез траншеи: от чего отсчитывается глубина и ширина полосы защиты.
        if (root.TryGetProperty(KlFields.SectionKl, out var kl1))
        {
            // Only exact matches select T1 or T2; any other text, including NotStated for a
            // missing field, selects T3.
            var sec = Str(kl1, KlFields.SectionDepthTo);
            n.SectionDepthTo = sec == KlTexts.T1 ? DepthReference.T1
                : sec == KlTexts.T2 ? DepthReference.T2
                : DepthReference.T3;
            n.SectionDepthSource = Str(kl1, KlFields.DepthSource);
            n.SectionSandSource = Str(kl1, KlFields.SandSource);
            n.SectionClearSource = Str(kl1, KlFields.ClearSource);
            n.SectionStripSource = Str(kl1, KlFields.StripSource);
            // Each strip row pairs trench types with a strip width in millimetres, kept in
            // millimetres rather than converted.
            foreach (var row in Items(kl1, KlFields.BrickStripMm))
                n.BrickStripMm.Add((StrOf(row, KlFields.Types), Int(row, KlFields.StripMm) ?? 0));
            foreach (var row in Items(kl1, KlFields.SlabStripMm))
                n.SlabStripMm.Add((StrOf(row, KlFields.Types), Int(row, KlFields.StripMm) ?? 0));
        }
        if (root.TryGetProperty(KlFields.LayingTable, out var pl))
        {
            n.LayingSource = Str(pl, KlFields.Source);
            // Slack percentages and the joint shift are stored as given, with no mm-to-m
            // conversion.
            n.SlackPercentFrom = Num(pl, KlFields.SlackFrom) ?? 0;
            n.SlackPercentTo = Num(pl, KlFields.SlackTo) ?? 0;
            n.JointShiftMinM = Num(pl, KlFields.ShiftMinM) ?? 0;
            // The end reserve and joint clearance are read in millimetres and stored in metres.
            n.JointEndReserveM = Depth(pl, KlFields.ReserveMm);
            n.TurnsPerDrumLengthMax = Int(pl, KlFields.TurnsMax) ?? 0;
            n.JointClearanceM = Depth(pl, KlFields.JointClearMm);
            // Each row pairs a cable text with a minimum count, which defaults to 0.
            foreach (var row in Items(pl, KlFields.JointsPerKm))
                n.JointsPerKm.Add((Str(row, KlFields.Cables), Int(row, KlFields.MinCount) ?? 0));
        }
        // Поправочные коэффициенты к допустимому току: по грунту и по числу кабелей.
        if (root.TryGetProperty(KlFields.Ampacity, out var am))
        {
            n.AmpacitySource = Str(am, KlFields.Source);
            foreach (var row in Items(am, KlFields.BySoil))
                n.AmpacityBySoil.Add((Str(row, KlFields.Soil), Num(row, KlFields.ShapeFactor) ?? 0, Num(row, KlFields.Factors) ?? 1));
            if (am.TryGetProperty(KlFields.ByCount, out var bc))
            {
                // Counts and per-row factors must be JSON numbers; GetInt32 and GetDouble throw on
                // any other element.
                n.AmpacityCounts = Items(bc, KlFields.Counts).Select(x => x.GetInt32()).ToArray();
                foreach (var row in Items(bc, KlFields.Rows))
                    n.AmpacityByCount.Add((Int(row, KlFields.LineCount) ?? 0, Items(row, KlFields.Factors).Select(x => x.GetDouble()).ToArray()));
            }
        }
        if (root.TryGetProperty(KlFields.Reserve, out var rs))
        {
            n.ReserveSource = Str(rs, KlFields.Source);
            n.ReserveText = Str(rs, KlFields.Rule);
            // These reserve distances are read in millimetres and stored in metres.
            n.ReserveBetweenTrenchesM = Depth(rs, KlFields.BetweenTrenchesMm);
            n.ReserveBetweenTrenchesCrampedM = Depth(rs, KlFields.BetweenTrenchesCrampedMm);
            n.ReserveSpecialGroupAxesM = Depth(rs, KlFields.SpecialGroupAxesMm);
        }
        if (root.TryGetProperty(KlFields.Pipelet, out var pi))
        {
            n.PipeSource = Str(pi, KlFields.Source);
            // The two ratios are stored as given; the minimum inner diameters are whole
            // millimetres.
            n.PipeInnerToCableStranded = Num(pi, KlFields.InnerToCableMm) ?? 0;
            n.PipeInnerToCableSolidAl = Num(pi, KlFields.InnerToCableSolidAlMm) ?? 0;
            n.PipeMinInnerUpTo5mMm = Int(pi, KlFields.MinInnerUpTo5m) ?? 0;
            n.PipeMinInnerLongerMm = Int(pi, KlFields.MinInnerLonger) ?? 0;
        }
    }

    /// <summary>
    /// Converts millimetres to metres; an absent or non-numeric value gives 0, not null.
    /// </summary>
    private static double Depth(JsonElement e, string prop) => Num(e, prop) is { } v ? v / 1000.0 : 0;

    /// <summary>
    /// Same as Mfr, but returns NotStated instead of null so callers can use the string without a
    /// null check.
    /// </summary>
    private static string Str(JsonElement e, string prop) => Mfr(e, prop) ?? KlReferenceJson.NotStated;
    private static string? Mfr(JsonElement e, string prop) =>
        e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    /// <summary>
    /// Rounds any JSON number with Math.Round's default to-even rule: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    private static int? Int(JsonElement e, string prop) =>
        e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number ? (int)Math.Round(v.GetDouble()) : null;
    private static double? Num(JsonElement e, string prop) =>
        e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;
    /// <summary>
    /// Only a JSON true literal counts; the string "true", numbers and absent properties all give
    /// false.
    /// </summary>
    private static bool Flag(JsonElement e, string prop) =>
        e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.True;
    private static IEnumerable<JsonElement> Items(JsonElement e, string prop)
    {
        // A property that is missing or not an array yields an empty sequence instead of an error.
        if (!e.TryGetProperty(prop, out var v) || v.ValueKind != JsonValueKind.Array) return Enumerable.Empty<JsonElement>();
        // The elements are copied into a list so the result can be enumerated more than once.
        return v.EnumerateArray().ToList();
    }
    /// <summary>
    /// Non-string entries are skipped, so a mixed array gives only its strings.
    /// </summary>
    private static string[] StrOf(JsonElement e, string prop) =>
        Items(e, prop).Where(x => x.ValueKind == JsonValueKind.String).Select(x => x.GetString()!).ToArray();
}
