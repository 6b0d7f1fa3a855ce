/*
 * Holds the text catalogues that the diagnostic, property, route-extension and renumbering
 * commands of Commands read by name. Keys exposes compile-time constants, while RU, Domain,
 * LineMaterial and Cs expose read-only static properties. The Cs catalogue is split into nested
 * groups. None of these classes keeps state or needs any call order. Each member yields an empty
 * string, so text built from them holds only what callers add around them, and members of one
 * catalogue compare equal to each other.
 */
namespace Ixdavel.Acad;

// Texts the diagnostic and property commands of Commands.ProjectDiag.cs and the route commands of
// Commands.RouteExtend.cs (and a few names of Commands.PropertiesAndRealSelfTest.cs, and the groups
// of Cs in Commands.RouteRenumber.cs) call by name from catalogues whose texts are hidden. Like the
// hidden string tables (App.Text.StringTable) and the other catalogues (TextCatalogs.CommandTexts.cs,
// MessageCatalogs.cs), no text stands in for them: every name reads as the empty string.

public partial class Commands
{
    /// <summary>Keys and texts of NZ_DIAG_PROJECT, NZ_DIAG_NOTES, NZ_DIAG_RURAL and NZ_SVOISTVA (constants: NZ_SVOISTVA matches kinds against them in a pattern).</summary>
    private static class Keys
    {
        /// <summary>
        /// Being const, these can serve as case labels and pattern constants, which the
        /// property-based catalogues below cannot. All of them share the value "", so an equality
        /// test between any two keys is true, and an empty input string matches every key.
        /// </summary>
        public const string AnalogComparison = "";
        public const string Assign = "";
        public const string BlockCountNull = "";
        public const string BlockOpenedOnce = "";
        public const string Bracket = "";
        public const string ChangedType = "";
        public const string Comma = "";
        public const string CommandProperties = "";
        public const string Common = "";
        public const string CommonBold_ = "";
        public const string CommonPlain = "";
        public const string DemoObject = "";
        public const string DemoRegime = "";
        public const string DemoType = "";
        public const string DiagRuralChecksLine = "";
        public const string DiagRuralHasStrict = "";
        public const string DiagRuralNoBasis = "";
        public const string DiagRuralNoReconcile = "";
        public const string DiagRuralOff = "";
        public const string DiagRuralOn = "";
        public const string DiagRuralShouldBeEmpty = "";
        public const string DiagRuralStillDiffers = "";
        public const string DiagRuralToggleLine = "";
        public const string DiagRuralTurnedOff = "";
        public const string DiagRuralTurnedOn = "";
        public const string EqualsArrow = "";
        public const string General = "";
        public const string HintCommon = "";
        public const string HintMixed = "";
        public const string HintOneComponent = "";
        public const string HintPickEntity = "";
        public const string HostPrefix = "";
        public const string KeyGeneralType = "";
        public const string KeyType = "";
        public const string KindPush = "";
        public const string LegacyChanged = "";
        public const string LegacyDict = "";
        public const string LegacyProtocol = "";
        public const string LineBreak = "";
        public const string LineBreakTag = "";
        public const string LoadCombos = "";
        public const string LoadMismatch = "";
        public const string LoadedLine = "";
        public const string MessageDone = "";
        public const string MismatchSuffix = "";
        public const string N = "";
        public const string NameMirror = "";
        public const string NoKind = "";
        public const string NotesDiagFile = "";
        public const string OkLine = "";
        public const string ProblemFlagsNotRead = "";
        public const string ProblemHostNoCatalog = "";
        public const string ProblemLine = "";
        public const string ProblemUnread = "";
        public const string ProjectDiagFile = "";
        public const string PromptCommandProperties = "";
        public const string ResPalette = "";
        public const string ResolvedLine = "";
        public const string RuralDiagFile = "";
        public const string SaveNotRoundTrip = "";
        public const string SaveOverwrite = "";
        public const string Slash = "";
        public const string Small = "";
        public const string StrictOnly = "";
        public const string SubLine = "";
        public const string SubLineCommon = "";
        public const string SubLineLeaveEmpty = "";
        public const string SubLineOf = "";
        public const string Temp = "";
        public const string TitleCommon = "";
        public const string TitleDesignData = "";
        public const string TitleGeneral = "";
        public const string TitleLoadCombos = "";
        public const string TitleProjectData = "";
        public const string TitleProperties = "";
        public const string WallMode = "";
        public const string WallStrictCheck = "";
        public const string WallStrictOnly = "";
        public const string WroteNotes = "";
        public const string WroteProject = "";
        public const string XGeneralType = "";
        public const string XObject = "";
        public const string XRegime = "";
        /// <summary>
        /// The NП_ members are plain constants like the rest, with the same empty value. Only their
        /// identifiers tell them apart.
        /// </summary>
        public const string NП_3p1 = "";
        public const string NП_46ск = "";
        public const string NП_Arabic_3 = "";
        public const string NП_CapLit_CSh = "";
        public const string NП_Cap_R = "";
        public const string NП_LowLit_CZd = "";
        public const string NП_Roman_II = "";
    }

    /// <summary>Texts of the route extension and pole placement (Commands.RouteExtend.cs).</summary>
    private static class RU
    {
        /// <summary>
        /// Each RU member is an expression-bodied property, so it is evaluated on every read rather
        /// than stored. Each read returns string.Empty, never null. Passed to string.Format as the
        /// format, any of them gives an empty result whatever the arguments.
        /// </summary>
        public static string CmdExtendRoute => string.Empty;
        public static string FmtDist => string.Empty;
        public static string PoleMotionKtpSeparator => string.Empty;
        public static string PoleMotionNoBulges => string.Empty;
        public static string PoleMotionPlaced => string.Empty;
        public static string PoleMotionPlacedWarnings => string.Empty;
        public static string PoleMotionWarningSeparator => string.Empty;
        public static string PoleNeedPoints => string.Empty;
        public static string PromptPickRouteEnd => string.Empty;
        public static string PromptPlacePoles => string.Empty;
        public static string SlackContinuationBetweenPoints => string.Empty;
        public static string SlackContinuationSkipped => string.Empty;
        public static string SlackContinuationWarningSeparator => string.Empty;
        public static string SpanNamesUpdated => string.Empty;
        public static string SpanNoKeyMulti => string.Empty;
        public static string SpanNoKeyOne => string.Empty;
        public static string SpanSectionsSource => string.Empty;
    }

    /// <summary>Command names of the property editor (Commands.PropertiesAndRealSelfTest.cs).</summary>
    private static class Domain
    {
        /// <summary>
        /// This is a property rather than a constant, so it cannot appear as a case label. Reading
        /// it gives an empty command name.
        /// </summary>
        public static string PropertiesCommand => string.Empty;
    }

    /// <summary>The two calculation methods the full recalculation of Commands.PropertiesAndRealSelfTest.cs runs.</summary>
    private static class LineMaterial
    {
        /// <summary>
        /// Material and Insulation read as the same empty string, so any text or comparison built
        /// from them cannot tell the two calculation methods apart.
        /// </summary>
        public static string Material => string.Empty;
        public static string Insulation => string.Empty;
    }

    /// <summary>
    /// Texts of the route and pole-numbering commands (Commands.RouteRenumber.cs), by group, and the separators
    /// Commands.LeadLineRuns.cs reads (the same names as the top-level Cs catalogue, which this one hides inside
    /// Commands).
    /// </summary>
    private static class Cs
    {
        /// <summary>
        /// Inside Commands, the simple name Cs resolves to this nested class before any top-level
        /// type of that name, so Commands code reads these members rather than the outer ones.
        /// Outside Commands this class is private and cannot be reached.
        /// </summary>
        public static string CommaSep => string.Empty;
        public static string LA => string.Empty;
        public static string RA => string.Empty;
        public static string S => string.Empty;
        public static string W => string.Empty;

        /// <summary>
        /// The nested groups are public static classes, but the private Cs around them limits their
        /// reach, so only Commands code can write Cs.Cmd.RenumberAll and its siblings.
        /// </summary>
        public static class Cmd
        {
            public static string RenumberAll => string.Empty;
        }

        /// <summary>
        /// Joining any of these pieces with other text adds no characters. A message assembled from
        /// prefixes, suffixes and From/To parts therefore equals the values placed between them.
        /// </summary>
        public static class Err
        {
            public static string LockedMarkPrefix => string.Empty;
            public static string NoMarkAngle => string.Empty;
            public static string NoMarkPrefix => string.Empty;
            public static string NoMarkSuffix => string.Empty;
            public static string ReplacedAnglePrefix => string.Empty;
            public static string ReplacedFrom => string.Empty;
            public static string ReplacedPrefix => string.Empty;
            public static string ReplacedSuffix => string.Empty;
            public static string ReplacedTo => string.Empty;
            public static string UnknownMarkBracket => string.Empty;
            public static string UnknownMarkPrefix => string.Empty;
            public static string UnknownMarkSuffix => string.Empty;
        }

        /// <summary>
        /// Fmt.Angle and Kind.Angle share a member name, so callers must qualify each by its group
        /// to pick the right one.
        /// </summary>
        public static class Fmt
        {
            public static string Angle => string.Empty;
        }

        /// <summary>
        /// Angle, Anker, Line and Pole all read as the same empty string. A kind test against one
        /// of them therefore succeeds for the other three as well.
        /// </summary>
        public static class Kind
        {
            public static string Angle => string.Empty;
            public static string Anker => string.Empty;
            public static string Line => string.Empty;
            public static string Pole => string.Empty;
        }

        /// <summary>
        /// These prompts and messages are read on each access like the other groups. A prompt shown
        /// from one of them has empty text.
        /// </summary>
        public static class Msg
        {
            public static string AlreadyHere => string.Empty;
            public static string EndPoleRef => string.Empty;
            public static string NotRoute => string.Empty;
            public static string PickRouteSide => string.Empty;
            public static string RouteFromOwn => string.Empty;
            public static string SelectRoute => string.Empty;
        }

        /// <summary>
        /// RenumberChanged and RenumberChangedSuffix are separate members, so a note built from
        /// both still adds nothing beyond the values callers insert between them.
        /// </summary>
        public static class Note
        {
            public static string RenumberChanged => string.Empty;
            public static string RenumberChangedSuffix => string.Empty;
            public static string RenumberNone => string.Empty;
        }
    }
}
