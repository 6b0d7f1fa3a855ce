/*
 * Collects the fixed strings that the cable-line code reads and writes: key names of the reference
 * files, file and folder names, message fragments, separators, and a few catalogue values that
 * data is compared with. Every member is a const string, so each use site takes the literal at
 * compile time, and the classes hold no state and need no order of calls. Most classes are
 * internal; the classes for documents, materials, joint kinds and origins, and section-drawing
 * rules are public, so their texts can be used outside this library.
 */
namespace Ixdavel.Core.Kl
{
    /// <summary>Field names of the cable-line reference files (norms, cables, joints, obstacles).</summary>
    internal static class KlFields
    {
    /// <summary>
    /// Each value is the key text itself. Editing a value changes the text used wherever the
    /// constant appears, while the constant's name stays the same. Entries are sorted by constant
    /// name, so Name, Note and Source sit in that order even though their texts are Cyrillic.
    /// </summary>
    public const string AboveCablesMm = "aboveCablesMm";
    public const string Ampacity = "ampacity";
    public const string Arable10Mm = "arable10Mm";
    public const string Armour = "armour";
    public const string AroundCrossingsM = "aroundCrossingsM";
    public const string AroundJointsM = "aroundJointsM";
    public const string BackfillM3 = "backfillM3";
    public const string BeddingMm = "beddingMm";
    public const string BendD = "bendD";
    public const string BendSource = "bendSource";
    public const string BetweenMm = "betweenMm";
    public const string BetweenTrenchesCrampedMm = "betweenTrenchesCrampedMm";
    public const string BetweenTrenchesMm = "betweenTrenchesMm";
    public const string Beyond = "beyond";
    public const string BottomBelowCableMm = "bottomBelowCableMm";
    public const string BrickRule = "brickRule";
    public const string BrickStripMm = "brickStripMm";
    public const string BricksPer100m = "bricksPer100m";
    public const string ByCores = "byCores";
    public const string ByCount = "byCount";
    public const string BySoil = "bySoil";
    public const string CableDepthMm = "cableDepthMm";
    public const string Cables = "cables";
    public const string ClearBetween = "clearBetween";
    public const string ClearMm = "clearMm";
    public const string ClearSource = "clearSource";
    public const string ClearanceM = "clearanceM";
    public const string Compiler = "compiler";
    public const string ConstructionLength = "constructionLength";
    public const string ConstructionSource = "constructionSource";
    public const string Cores = "cores";
    public const string CoresOptions = "coresOptions";
    public const string Count = "count";
    public const string Counts = "counts";
    public const string CoverMOffice = "coverMOffice";
    public const string CoverSource = "coverSource";
    public const string CurbMm = "curbMm";
    public const string DefaultCores = "defaultCores";
    public const string Defaults = "defaults";
    public const string DepthMm = "depthMm";
    public const string DepthSource = "depthSource";
    public const string Depths = "depths";
    public const string Designation = "designation";
    public const string Diameter = "diameter";
    public const string DiametersMm = "diametersMm";
    public const string DigM3 = "digM3";
    public const string DocTitle = "docTitle";
    public const string ElectricalsFrom = "electricalsFrom";
    public const string Extra = "extra";
    public const string Factors = "factors";
    public const string Family = "family";
    public const string File = "file";
    public const string Flag = "flag";
    public const string ForCategoryI = "forCategoryI";
    public const string Groups = "groups";
    public const string Id = "id";
    public const string InnerToCableMm = "innerToCableMm";
    public const string InnerToCableSolidAlMm = "innerToCableSolidAlMm";
    public const string Insulation = "insulation";
    public const string IntoJoints = "intoJoints";
    public const string JointClearMm = "jointClearMm";
    public const string Joints = "joints";
    public const string JointsNeedSource = "jointsNeedSource";
    public const string JointsPerKm = "jointsPerKm";
    public const string Key = "key";
    public const string Kind = "kind";
    public const string LayingTable = "layingTable";
    public const string Legal = "legal";
    public const string LengthByDiameter = "lengthByDiameter";
    public const string LimitsNote = "limitsNote";
    public const string LineCount = "lineCount";
    public const string Makers = "makers";
    public const string Manufacturer = "manufacturer";
    public const string Mass = "mass";
    public const string MassAl = "massAl";
    public const string MassCu = "massCu";
    public const string Material = "material";
    public const string MaxCables = "maxCables";
    public const string MaxLines = "maxLines";
    public const string MaxVoltageKv = "maxVoltageKv";
    public const string MinCount = "minCount";
    public const string MinInnerLonger = "minInnerLonger";
    public const string MinInnerUpTo5m = "minInnerUpTo5m";
    public const string MinWidthMm = "minWidthMm";
    public const string Mounting = "mounting";
    /// <summary>
    /// Name, Note and Source are the only keys in this class written in Russian rather than
    /// camelCase. A text search for them must use the Cyrillic form, not the constant name.
    /// </summary>
    public const string Name = "имя";
    public const string NearSwitchgearAllowed = "nearSwitchgearAllowed";
    public const string NearSwitchgearM = "nearSwitchgearM";
    public const string NotForIAbove1kV = "notForIAbove1kV";
    public const string Note = "примечание";
    public const string Numbering = "numbering";
    public const string ObstacleKinds = "obstacleKinds";
    public const string Origin = "origin";
    public const string OuterDiameter = "outerDiameter";
    public const string OverhangMm = "overhangMm";
    public const string OverlapMm = "overlapMm";
    public const string Phases = "phases";
    public const string Pipelet = "pipelet";
    public const string Protection = "protection";
    public const string Pue = "pue";
    public const string RadiusOfficeM = "radiusOfficeM";
    public const string RadiusOfficeText = "radiusOfficeText";
    public const string Records = "records";
    public const string ReducedCondition = "reducedCondition";
    public const string ReducedM = "reducedM";
    public const string ReducedMaxLengthM = "reducedMaxLengthM";
    public const string ReducedMm = "reducedMm";
    public const string Reserve = "reserve";
    public const string ReserveMm = "reserveMm";
    public const string Road = "road";
    public const string Rows = "rows";
    public const string Rule = "rule";
    public const string RulesClause = "rulesClause";
    public const string SandM3 = "sandM3";
    public const string SandSource = "sandSource";
    public const string Screen = "screen";
    public const string ScreenMm2 = "screenMm2";
    public const string Section = "section";
    public const string SectionDepthTo = "sectionDepthTo";
    public const string SectionKl = "sectionKl";
    public const string SectionMax = "sectionMax";
    public const string SectionMin = "sectionMin";
    public const string SectionMm2 = "sectionMm2";
    public const string Sections = "sections";
    public const string Selection = "selection";
    public const string ShapeFactor = "shapeFactor";
    public const string SheathMaterial = "sheathMaterial";
    public const string ShiftMinM = "shiftMinM";
    public const string Sizes = "sizes";
    public const string SizesFile = "sizesFile";
    public const string SizesFrom = "sizesFrom";
    public const string SizesSource = "sizesSource";
    public const string SlabAboveMm = "slabAboveMm";
    public const string SlabStripMm = "slabStripMm";
    public const string SlabType = "slabType";
    public const string SlabsPer100m = "slabsPer100m";
    public const string SlackFrom = "slackFrom";
    public const string SlackTo = "slackTo";
    public const string Soil = "soil";
    /// <summary>
    /// This has the same text as DistanceJson.Source, but the two are separate constants, so
    /// changing one leaves the other as it was.
    /// </summary>
    public const string Source = "источник";
    public const string SpecName = "specName";
    public const string SpecialGroupAxesMm = "specialGroupAxesMm";
    public const string Standard = "standard";
    public const string StandardSource = "standardSource";
    public const string StepMm = "stepMm";
    public const string StreetMm = "streetMm";
    public const string StripMm = "stripMm";
    public const string StripSource = "stripSource";
    public const string Surface = "surface";
    public const string Tape = "tape";
    public const string TapeRule = "tapeRule";
    public const string TapeRules = "tapeRules";
    public const string Trench = "trench";
    public const string TurnsMax = "turnsMax";
    public const string TypeName = "typeName";
    public const string Types = "types";
    public const string Voltage = "voltage";
    public const string VoltageKv = "voltageKv";
    public const string WallGapMm = "wallGapMm";
    public const string WidthMm = "widthMm";
    public const string WidthsMm = "widthsMm";
    public const string WidthsSource = "widthsSource";
    public const string ZoneM = "zoneM";
    }

    /// <summary>File and folder names of the cable-line reference.</summary>
    internal static class KlFiles
    {
        /// <summary>
        /// Kl, SourcesRoot and SizesDir carry no extension and name folders rather than files; the
        /// other names end in .json, apart from Up.
        /// </summary>
        public const string Kl = "kl";
        public const string NormsJson = "kl_norms.json";
        /// <summary>
        /// Slopes, SoilGroups and GnbPipe name .json files even though their constant names lack
        /// the Json suffix.
        /// </summary>
        public const string Slopes = "slopes.json";
        public const string SoilGroups = "soil_groups.json";
        public const string CablesJson = "cables.json";
        public const string JointsJson = "joints.json";
        public const string DigWorksJson = "dig_works.json";
        public const string PipesJson = "pipes.json";
        public const string CrossingsJson = "crossings.json";
        public const string DistancesJson = "distances.json";
        public const string GnbPipe = "gnb_pipe.json";
        /// <summary>
        /// The constant named PrtsJson holds the obstacles file name, so search for it by this
        /// name, not by its text.
        /// </summary>
        public const string PrtsJson = "obstacles.json";
        /// <summary>
        /// Joined into a relative path, this steps up to the parent folder, so a path built with it
        /// leaves the current folder.
        /// </summary>
        public const string Up = "..";
        public const string SourcesRoot = "sources";
        public const string SizesDir = "sizes";
    }

    /// <summary>Fixed texts of the cable-line reference loader.</summary>
    internal static class KlTexts
    {
        /// <summary>Section depth measured to the top of the cable.</summary>
        public const string T1 = "верх";
        /// <summary>Section depth measured to the bottom of the cable.</summary>
        public const string T2 = "низ";
        public const string MaterialAl = "AL";
        /// <summary>
        /// Ends with a colon and a space, so it reads as a lead-in to the text appended after it.
        /// </summary>
        public const string Nf = "Не найден файл норм КЛ: ";
        /// <summary>Marker of the cable-line code in a norms title, and the document name it stands for.</summary>
        public const string LvlKL = "339";
        /// <summary>
        /// This document name contains the LvlKL text, so a title built from it still carries the
        /// marker.
        /// </summary>
        public const string LvlKLDoc = "ТКП 339-2022";
        /// <summary>
        /// Ends with a comma and a space, so it works as a prefix for the text that follows.
        /// </summary>
        public const string RulesLink = "Правила, ";
        /// <summary>
        /// Starts with a space and is wrapped in parentheses, so it can be appended straight after
        /// another text without extra spacing.
        /// </summary>
        public const string SizesFileMissing = " (файл размеров не найден)";
        /// <summary>
        /// Starts with the same semicolon and space as KlReferenceJson.Semi, so when appended to a
        /// text it reads as one more clause.
        /// </summary>
        public const string SpecOverride = "; по данным изготовителя ленты";
    }

    /// <summary>Joining texts and defaults of the reference loader.</summary>
    internal static class KlReferenceJson
    {
        /// <summary>A field the file does not state reads as empty.</summary>
        public const string NotStated = "";
        /// <summary>
        /// Note and Semi are the separators that join parts of one text: comma plus space, and
        /// semicolon plus space.
        /// </summary>
        public const string Note = ", ";
        public const string Semi = "; ";
        /// <summary>Armour of a joint that fits any cable.</summary>
        public const string ArmourAny = "любая";
    }

    /// <summary>Documents a cable's data may come from.</summary>
    public static class KlDocuments
    {
        /// <summary>
        /// These are Cyrillic letters, so an equality check will not match Latin look-alike
        /// letters. Because the class is public and the members are const, other assemblies compile
        /// these texts into their own code and keep the old text until they are rebuilt.
        /// </summary>
        public const string Gost = "ГОСТ";
        public const string Tu = "ТУ";
        /// <summary>Leading word of a cable's specification name.</summary>
        public const string Mark = "Кабель";
    }

    /// <summary>Conductor materials of a cable that change its specification name.</summary>
    public static class KlMaterials
    {
        /// <summary>
        /// Upper-case Latin texts with a CU- prefix, unlike the Cyrillic texts in the neighbouring
        /// classes. Any check that compares with them sees exactly this case and spelling.
        /// </summary>
        public const string Tinned = "CU-TINNED";
        public const string Hot = "CU-HOT";
    }

    /// <summary>Insulation names the joint catalogue compares a cable's insulation with.</summary>
    public static class Materials
    {
        /// <summary>
        /// IsXlpeGost begins with the whole IsXlpe text, so a prefix or contains test against
        /// IsXlpe also matches IsXlpeGost. Only an exact comparison tells them apart.
        /// </summary>
        public const string IsXlpe = "СПЭ";
        public const string IsXlpeGost = "СПЭ ГОСТ";
    }

    /// <summary>Kinds of joints.</summary>
    public static class KlJointKinds
    {
        public const string EndJoint = "концевая";
    }

    /// <summary>Origins of joint records: the maker's own catalogue or a derived record.</summary>
    public static class KlJointOrigins
    {
        public const string Primary = "primary";
    }

    /// <summary>Field names of the distances file.</summary>
    internal static class DistanceJson
    {
        /// <summary>
        /// Document, Approved and Source are Cyrillic keys, while the rest are English. Records and
        /// Id have the same texts as KlFields.Records and KlFields.Id, yet they are separate
        /// constants.
        /// </summary>
        public const string Document = "документ";
        public const string Approved = "утверждён";
        public const string Records = "records";
        public const string Id = "id";
        public const string Group = "group";
        public const string Object = "object";
        public const string Situation = "situation";
        public const string Measure = "measure";
        public const string Value = "value";
        public const string Condition = "condition";
        public const string Reduced = "reduced";
        public const string AsReduced = "asReduced";
        public const string Protection = "protection";
        public const string Clause = "clause";
        public const string Source = "источник";
        public const string Applies = "applies";
    }

    /// <summary>Rule texts of the section drawing.</summary>
    public static class NarRules
    {
        /// <summary>Protection chosen for a section by default: slabs.</summary>
        public static class ProtectionChoice
        {
            /// <summary>
            /// Tile is bound to ProtectionKinds.Slab at compile time, so it always carries that
            /// constant's text and follows any change to it after a rebuild.
            /// </summary>
            public const string Tile = ProtectionKinds.Slab;
        }
    }

    /// <summary>Initial texts of result records.</summary>
    internal static class BaMkgostRuntime
    {
        public const string Empty = "";
    }
}
