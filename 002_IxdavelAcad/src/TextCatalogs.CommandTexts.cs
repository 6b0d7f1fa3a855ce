/*
 * Static classes of text members that return strings without building anything. Each property
 * returns string.Empty on every read. The key and argument methods Localization.T, Nz.L,
 * Strings.Several, Bqv.C4, Bqv.C5 and At.By ignore what they are given and return string.Empty.
 * Loc.T returns its argument unchanged, null included. L.Pick returns one of the two wordings it
 * is passed, chosen by the current UI culture. No class holds state, so members need no call order
 * and give the same result on every read.
 */
using System;

namespace Ixdavel.Acad;

// Texts called by name from catalogues whose texts are hidden (the cable-line command files and a
// few others). Like the hidden string tables (App.Text.StringTable,
// Ixdavel.Core.Text.StringPool) and the key catalogues in MessageCatalogs.cs, no text stands in
// for them: every name and key reads as the empty string.

/// <summary>Texts of the cable-line commands (plan, journal, crossings, VRU loads).</summary>
public static class Loc
{
    /// <summary>The text shown for a catalogue text.</summary>
    public static string T(string text) => text;
    /// <summary>
    /// Each Loc property is an expression-bodied getter returning string.Empty, so any two compare
    /// equal with == and string.IsNullOrEmpty is true for all of them. Comma, ListBullet and Tab
    /// are empty too: a string.Join over them runs the pieces together with nothing between, and a
    /// line prefixed with them gains no characters.
    /// </summary>
    public static string Comma => string.Empty;
    public static string CrossTitleChambers => string.Empty;
    public static string CrossVariantTunnel => string.Empty;
    public static string EnGroundSelectChain => string.Empty;
    public static string EnSpan => string.Empty;
    public static string KlAlreadyDone => string.Empty;
    public static string KlAutoApply => string.Empty;
    public static string KlAutoAtPfx => string.Empty;
    public static string KlAutoCrossings => string.Empty;
    public static string KlAutoKeepWidth => string.Empty;
    public static string KlAutoKeptManual => string.Empty;
    public static string KlAutoLayerPfx => string.Empty;
    public static string KlAutoLinePfx => string.Empty;
    /// <summary>
    /// KlAutoNoLinesKey, KlAutoNoLinesText and KlAutoNoLinesTitle are three separate members with
    /// one value, so a key built from the first matches nothing that the other two could tell
    /// apart.
    /// </summary>
    public static string KlAutoNoLinesKey => string.Empty;
    public static string KlAutoNoLinesText => string.Empty;
    public static string KlAutoNoLinesTitle => string.Empty;
    public static string KlAutoPlaced => string.Empty;
    public static string KlAutoShipNo => string.Empty;
    public static string KlAutoStayTail => string.Empty;
    public static string KlAutoTitlePfx => string.Empty;
    public static string KlAutoZonesNo => string.Empty;
    public static string KlAutoZonesTail => string.Empty;
    public static string KlCalNever => string.Empty;
    /// <summary>
    /// KlCalcOff and KlCalcOn give the same empty text, so a message chosen between them by a flag
    /// reads alike in both states.
    /// </summary>
    public static string KlCalcOff => string.Empty;
    public static string KlCalcOn => string.Empty;
    public static string KlCheck => string.Empty;
    public static string KlCrossInClosed => string.Empty;
    public static string KlCrossNoPipe => string.Empty;
    /// <summary>
    /// Pairs such as KlCrossPipePfx with KlCrossPipeTail, or KlAutoZonesNo with KlAutoZonesTail,
    /// are both empty, so a message assembled as prefix plus value plus tail reduces to the value
    /// alone.
    /// </summary>
    public static string KlCrossPipePfx => string.Empty;
    public static string KlCrossPipeTail => string.Empty;
    public static string KlCrossTail => string.Empty;
    public static string KlCrossing => string.Empty;
    public static string KlCrossingNoneNow => string.Empty;
    public static string KlCrossingPick => string.Empty;
    public static string KlEmptyDoc => string.Empty;
    public static string KlJournal => string.Empty;
    public static string KlJournalEmpty => string.Empty;
    public static string KlJournalSheet => string.Empty;
    public static string KlLeaderReserveAsk => string.Empty;
    public static string KlLinesListed => string.Empty;
    public static string KlNoLines => string.Empty;
    public static string KlPipesFail => string.Empty;
    public static string KlPlanApply => string.Empty;
    public static string KlPlanAsk => string.Empty;
    public static string KlPlanAsk2 => string.Empty;
    public static string KlPlanAskTitle => string.Empty;
    public static string KlPlanCaption => string.Empty;
    public static string KlPlanDone => string.Empty;
    public static string KlPlanMore => string.Empty;
    public static string KlPlanSep => string.Empty;
    public static string KlPlanSkip => string.Empty;
    public static string KlRenameLines => string.Empty;
    public static string KlRenumberAlready => string.Empty;
    public static string KlRenumberAsk => string.Empty;
    public static string KlRenumberAsk2 => string.Empty;
    public static string KlRenumberAsk3 => string.Empty;
    public static string KlRenumberAsk4 => string.Empty;
    public static string KlRenumberCrossings => string.Empty;
    public static string KlRenumberDone => string.Empty;
    public static string KlRenumberOf => string.Empty;
    public static string KlRenumberUrl => string.Empty;
    public static string KlTrMark => string.Empty;
    public static string KlVruLoadAdd => string.Empty;
    public static string KlVruLoadAll => string.Empty;
    public static string KlVruLoadAsk => string.Empty;
    public static string KlVruLoadAsk2 => string.Empty;
    public static string KlVruLoadAsk3 => string.Empty;
    public static string KlVruLoadAsk4 => string.Empty;
    public static string KlVruLoadCaption => string.Empty;
    public static string KlVruLoadPick => string.Empty;
    public static string KlVruLoadSkip => string.Empty;
    public static string KlWrotePath => string.Empty;
    public static string LinesNoCable => string.Empty;
    public static string ListBullet => string.Empty;
    /// <summary>
    /// NoText is empty like every other member, so it cannot be told apart from a text that is
    /// empty for any other reason.
    /// </summary>
    public static string NoText => string.Empty;
    public static string Tab => string.Empty;
    public static string TplAllCable => string.Empty;
    public static string TplCrossClick => string.Empty;
    public static string TplCrossLines => string.Empty;
    public static string TplCrossTitle => string.Empty;
    public static string TplCrossVariant => string.Empty;
    public static string TrDot => string.Empty;
    /// <summary>
    /// UiArrow, UiCoord, UiIn and UiLen add nothing to a line they are concatenated into, so a
    /// coordinate or length shown with them prints bare.
    /// </summary>
    public static string UiArrow => string.Empty;
    public static string UiCoord => string.Empty;
    public static string UiIn => string.Empty;
    public static string UiLen => string.Empty;
}

/// <summary>Texts of the command files by key.</summary>
public static class Localization
{
    /// <summary>
    /// The key is never read: any key, including null, the empty string or one never seen before,
    /// returns string.Empty, and since no lookup happens no exception is raised for an unknown key.
    /// </summary>
    public static string T(string key) => string.Empty;
}

/// <summary>Texts of the cable-line commands by key.</summary>
public static class Nz
{
    /// <summary>
    /// Behaves like Localization.T: the key is ignored and every call returns string.Empty.
    /// </summary>
    public static string L(string key) => string.Empty;
}

/// <summary>Texts of the lamp commands.</summary>
public static class LampsLang
{
    /// <summary>
    /// All LampsLang members return string.Empty. LampsPrefix, LampsUnit, SpecPrefix and SpecEnd
    /// therefore add no characters around a number. HeightOpen and HeightClose are both empty, so a
    /// height wrapped between them prints on its own.
    /// </summary>
    public static string ActionAll => string.Empty;
    public static string ActionBrackets => string.Empty;
    public static string ActionClass => string.Empty;
    public static string ActionClose => string.Empty;
    public static string ActionOffPick => string.Empty;
    public static string ActionOffRoute => string.Empty;
    public static string ActionOnPick => string.Empty;
    public static string ActionOnRoute => string.Empty;
    public static string ActionSettings => string.Empty;
    public static string Angles => string.Empty;
    public static string ArmBracket => string.Empty;
    public static string ArmEnd => string.Empty;
    public static string ArmLength => string.Empty;
    public static string ArmTilt => string.Empty;
    public static string BadgePoles => string.Empty;
    public static string Command => string.Empty;
    public static string Estimate => string.Empty;
    public static string Hardware => string.Empty;
    public static string HeightClose => string.Empty;
    public static string HeightOpen => string.Empty;
    public static string HeightPrefix => string.Empty;
    public static string HeightUnknown => string.Empty;
    public static string LampsCommand => string.Empty;
    public static string LampsPrefix => string.Empty;
    public static string LampsUnit => string.Empty;
    public static string LegacyLamps => string.Empty;
    public static string NoPoles => string.Empty;
    public static string NoPolesCaption => string.Empty;
    public static string NoPolesHint => string.Empty;
    public static string NoPolesPick => string.Empty;
    public static string PickPoint => string.Empty;
    public static string PickPole => string.Empty;
    public static string Pitch => string.Empty;
    public static string SpecEnd => string.Empty;
    public static string SpecFlux => string.Empty;
    public static string SpecPrefix => string.Empty;
}

/// <summary>Units and separators of the lamp and cable reports.</summary>
public static class KlLang
{
    /// <summary>
    /// Each KlLang member returns string.Empty. Meters, UnitKw and UnitLumens add no unit after a
    /// value. DeferPrefix, DeferSuffix and OutParens add no wrapping around it.
    /// </summary>
    public static string Batch => string.Empty;
    public static string Comma => string.Empty;
    public static string CutDash => string.Empty;
    public static string CutSeparator => string.Empty;
    public static string DeferPrefix => string.Empty;
    public static string DeferSuffix => string.Empty;
    public static string ImportRouteEmpty => string.Empty;
    public static string ImportRouteLost => string.Empty;
    public static string ImportRouteMessage => string.Empty;
    public static string Laid => string.Empty;
    public static string LeadOutNextPoint => string.Empty;
    /// <summary>
    /// LeadOutPointKeywords is empty. Splitting it with string.Split and no options yields a single
    /// empty entry rather than any keyword.
    /// </summary>
    public static string LeadOutPointKeywords => string.Empty;
    public static string Meters => string.Empty;
    public static string Normalized => string.Empty;
    public static string NotLaid => string.Empty;
    public static string OutParens => string.Empty;
    public static string OutletAtEnd => string.Empty;
    public static string OutletOffLine => string.Empty;
    public static string PickLeadOutPoint => string.Empty;
    /// <summary>
    /// TwoSpaces and TwoSpacesCopyright return string.Empty as well, so whatever their names, they
    /// put no spacing into the text.
    /// </summary>
    public static string TwoSpaces => string.Empty;
    public static string TwoSpacesCopyright => string.Empty;
    public static string UnitKw => string.Empty;
    public static string UnitLumens => string.Empty;
}

/// <summary>Texts of the self-tests, the update report and the properties window.</summary>
public static class Strings
{
    /// <summary>The caption for several objects of one kind.</summary>
    public static string Several(string kind, int count) => string.Empty;
    /// <summary>
    /// Several, just above, ignores both kind and count, so any pair, including zero or negative
    /// counts, gives string.Empty. Every property below also returns string.Empty.
    /// </summary>
    public static string AllChecksPassed => string.Empty;
    public static string Autocad => string.Empty;
    public static string BrokenLayer => string.Empty;
    public static string BuildingDots => string.Empty;
    public static string Chains => string.Empty;
    public static string Consumer => string.Empty;
    public static string ConsumerMenu => string.Empty;
    /// <summary>
    /// Dash here, like Sep, sep and semi further down, is empty, so parts joined with any of them
    /// have nothing between them.
    /// </summary>
    public static string Dash => string.Empty;
    public static string Drawing => string.Empty;
    public static string FailedN => string.Empty;
    public static string FieldError => string.Empty;
    public static string FreshDrawing => string.Empty;
    public static string From => string.Empty;
    public static string KlNotFound => string.Empty;
    public static string KlPole1 => string.Empty;
    public static string KlSelfTestInit => string.Empty;
    public static string KlSelfTestPrefix => string.Empty;
    public static string KlSuggestElev => string.Empty;
    public static string KlTitle => string.Empty;
    public static string KlTrenchesCommand => string.Empty;
    public static string Load => string.Empty;
    public static string Material => string.Empty;
    public static string NoElementsHere => string.Empty;
    public static string NotLocked => string.Empty;
    public static string OK => string.Empty;
    public static string Report => string.Empty;
    public static string Rubber => string.Empty;
    public static string SaveAgainHint => string.Empty;
    public static string SelfTestBoth => string.Empty;
    public static string SelfTestTapeEnv => string.Empty;
    public static string SelfTestTapeOn => string.Empty;
    public static string Sep => string.Empty;
    public static string SheetFrames => string.Empty;
    public static string SheetList => string.Empty;
    public static string SheetsPdf => string.Empty;
    public static string SingleObject => string.Empty;
    public static string Text => string.Empty;
    public static string TitleBuildingsSection => string.Empty;
    public static string TitleElement => string.Empty;
    public static string TitleLineSection => string.Empty;
    public static string TitleSame => string.Empty;
    public static string TitleSupport => string.Empty;
    /// <summary>
    /// TxtExt and UpdLogExt are empty, so a file name built as stem plus one of them carries no
    /// extension.
    /// </summary>
    public static string TxtExt => string.Empty;
    public static string UpdAlsoInTitle => string.Empty;
    public static string UpdAuditHeader => string.Empty;
    public static string UpdBoard => string.Empty;
    public static string UpdBoardEnd => string.Empty;
    public static string UpdBracket => string.Empty;
    public static string UpdBuildAnyway => string.Empty;
    public static string UpdCantFixShort => string.Empty;
    public static string UpdChanged => string.Empty;
    public static string UpdChooseAll => string.Empty;
    public static string UpdColon => string.Empty;
    public static string UpdCrash => string.Empty;
    /// <summary>
    /// UpdDateFmt is empty. DateTime.ToString with an empty format uses the general format, the
    /// same result as passing no format at all.
    /// </summary>
    public static string UpdDateFmt => string.Empty;
    public static string UpdDone => string.Empty;
    public static string UpdFailed => string.Empty;
    public static string UpdFrameErr => string.Empty;
    public static string UpdFullReport => string.Empty;
    public static string UpdHandTail => string.Empty;
    public static string UpdInTitle => string.Empty;
    public static string UpdIs => string.Empty;
    public static string UpdItem => string.Empty;
    public static string UpdJournal => string.Empty;
    public static string UpdJournalEnd => string.Empty;
    public static string UpdKeys => string.Empty;
    /// <summary>
    /// UpdLogDir is empty. Path.Combine skips an empty leading part, so a path combined as
    /// UpdLogDir plus a name is the name alone, relative to the current directory.
    /// </summary>
    public static string UpdLogDir => string.Empty;
    public static string UpdLogErr => string.Empty;
    public static string UpdLogExt => string.Empty;
    public static string UpdManual => string.Empty;
    public static string UpdNoneNow => string.Empty;
    public static string UpdNotMs => string.Empty;
    public static string UpdNotStocked => string.Empty;
    public static string UpdNotZone => string.Empty;
    public static string UpdNote => string.Empty;
    public static string UpdParen => string.Empty;
    public static string UpdProtocolShort => string.Empty;
    public static string UpdShowHint => string.Empty;
    public static string UpdShowSel => string.Empty;
    public static string UpdStrayFrames => string.Empty;
    public static string UpdTxt => string.Empty;
    public static string UpdUpdateErr => string.Empty;
    public static string UpdWhatUpdate => string.Empty;
    public static string Voltage => string.Empty;
    public static string Wire => string.Empty;
    public static string WriteField => string.Empty;
    /// <summary>
    /// The lower-case members from adj to wires follow the same rule: every read gives
    /// string.Empty.
    /// </summary>
    public static string adj => string.Empty;
    public static string awaywrong => string.Empty;
    public static string cat1 => string.Empty;
    public static string empty => string.Empty;
    public static string fact => string.Empty;
    public static string forkAt => string.Empty;
    public static string issues => string.Empty;
    public static string kv35er => string.Empty;
    public static string no => string.Empty;
    public static string points => string.Empty;
    public static string protected2 => string.Empty;
    public static string psg => string.Empty;
    public static string r1 => string.Empty;
    public static string r2 => string.Empty;
    public static string r4 => string.Empty;
    public static string rm => string.Empty;
    public static string road => string.Empty;
    public static string semi => string.Empty;
    public static string sep => string.Empty;
    public static string suitable2 => string.Empty;
    public static string wires => string.Empty;
}

/// <summary>Texts of the layer-state command.</summary>
public static class Notices
{
    /// <summary>
    /// Each Notices member returns string.Empty. A notice assembled from a prefix, a name, the
    /// infix, another name and a suffix therefore shows only the two names run together.
    /// </summary>
    public static string OcttInstalledBlockInfix => string.Empty;
    public static string OcttInstalledPrefix => string.Empty;
    public static string OcttInstalledSuffix => string.Empty;
    public static string OcttNoLayerOrBlockPrefix => string.Empty;
    public static string OcttNoLayerOrBlockSuffix => string.Empty;
    public static string OcttNoPlacementSuffix => string.Empty;
}

/// <summary>Texts of the pole-support check by number.</summary>
public static class Bqv
{
    /// <summary>
    /// C4 and C5 ignore the number they receive: any id, zero or negative included, returns
    /// string.Empty.
    /// </summary>
    public static string C4(int id) => string.Empty;
    public static string C5(int id) => string.Empty;
}

/// <summary>Separators and number formats of the stacking report.</summary>
public static class Cs
{
    /// <summary>
    /// Every Cs member returns string.Empty. Used as a numeric format string, Fmt gives the same
    /// text as ToString with no format, because an empty format means the general one.
    /// </summary>
    public static string Cmd => string.Empty;
    public static string CommaSep => string.Empty;
    public static string Err => string.Empty;
    public static string Fmt => string.Empty;
    public static string Kind => string.Empty;
    public static string LA => string.Empty;
    public static string Msg => string.Empty;
    public static string Note => string.Empty;
    public static string RA => string.Empty;
    public static string S => string.Empty;
    public static string W => string.Empty;
}

/// <summary>Picks the Russian or the English wording of a report line by the UI language.</summary>
public static class L
{
    /// <summary>
    /// Compares the two-letter ISO language names of the calling thread's current UI culture and of
    /// App.Ru, returning ru on a match and en otherwise. Only the language part is compared, so
    /// cultures of one language differing by region, such as ru-RU and ru-BY, give the same answer.
    /// The invariant culture's two-letter name is iv. Null arguments are returned unchanged.
    /// </summary>
    public static string Pick(string ru, string en) =>
        System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == App.Ru.TwoLetterISOLanguageName ? ru : en;
}

/// <summary>Names of the title-block templates the leader diagnostic inserts.</summary>
public static class Tpl
{
    /// <summary>
    /// Banner and Legacy both return string.Empty, so the two template names equal each other and
    /// the empty string.
    /// </summary>
    public static string Banner => string.Empty;
    public static string Legacy => string.Empty;
}

/// <summary>Texts, keys and file names of the cable-line diagnostics (Commands.LayingMarksSelfTest.cs).</summary>
public static class DiagTestLine
{
    /// <summary>
    /// All DiagTestLine members return string.Empty. FileName, FileStem, OrderFile and ReportFile
    /// therefore give empty names, and OrderDictKey and TmpKey give empty keys.
    /// </summary>
    public static string BottomIssue => string.Empty;
    public static string ClearIssue => string.Empty;
    public static string DrawOrderBase => string.Empty;
    public static string DrawOrderConnection => string.Empty;
    public static string DrawOrderFirst => string.Empty;
    public static string DrawOrderIssue => string.Empty;
    public static string DrawOrderSecond => string.Empty;
    public static string DrawOrderStatus => string.Empty;
    public static string DrawOrderTail => string.Empty;
    public static string ErpLabel => string.Empty;
    public static string FileName => string.Empty;
    public static string FileStem => string.Empty;
    public static string GapIssue => string.Empty;
    public static string ListSeparator => string.Empty;
    public static string Ln => string.Empty;
    public static string MechanicalKind => string.Empty;
    public static string MicroIssue => string.Empty;
    public static string NewLineIssue => string.Empty;
    public static string NewLineOf => string.Empty;
    public static string NewLineStatus => string.Empty;
    public static string NewLineTail => string.Empty;
    public static string OrderArrow => string.Empty;
    public static string OrderDictKey => string.Empty;
    public static string OrderDone => string.Empty;
    public static string OrderField => string.Empty;
    public static string OrderFieldTwo => string.Empty;
    public static string OrderFile => string.Empty;
    public static string OrderIssue => string.Empty;
    public static string OrderStatus => string.Empty;
    public static string OverlapIssue => string.Empty;
    public static string PieceSeparator => string.Empty;
    public static string ReportColdSeconds => string.Empty;
    public static string ReportDone => string.Empty;
    public static string ReportFile => string.Empty;
    public static string ReportFileEnv => string.Empty;
    public static string ReportWarmSeconds => string.Empty;
    public static string ScenarioName => string.Empty;
    public static string ScenarioTwoName => string.Empty;
    public static string SegmentsLabel => string.Empty;
    public static string SplitIssue => string.Empty;
    public static string Status => string.Empty;
    /// <summary>
    /// Status and StatusTwo to StatusEleven all return the same empty value, so they compare equal
    /// to one another and cannot mark different states by their text.
    /// </summary>
    public static string StatusEight => string.Empty;
    public static string StatusEleven => string.Empty;
    public static string StatusFive => string.Empty;
    public static string StatusFour => string.Empty;
    public static string StatusNine => string.Empty;
    public static string StatusSeven => string.Empty;
    public static string StatusSix => string.Empty;
    public static string StatusTen => string.Empty;
    public static string StatusThree => string.Empty;
    public static string StatusTwo => string.Empty;
    public static string TmpKey => string.Empty;
    public static string TooFewLines => string.Empty;
}

/// <summary>Texts of the route-marking commands (Commands.PolesAtNodes.cs).</summary>
public static class Text
{
    /// <summary>
    /// Each Text member returns string.Empty. Its ListSeparator is as empty as
    /// DiagTestLine.ListSeparator, so items joined with either have nothing between them.
    /// </summary>
    public static string ChooseSupportPrompt => string.Empty;
    public static string KeepTypeCodeA => string.Empty;
    public static string KeepTypeCodeB => string.Empty;
    public static string ListSeparator => string.Empty;
    public static string MarkChangePrefix => string.Empty;
    public static string MarkChangeSeparator => string.Empty;
    public static string MarkChangesHeader => string.Empty;
    public static string NoFilledPoints => string.Empty;
    public static string NotARoute => string.Empty;
    public static string PlaceAtNodesError => string.Empty;
    public static string PolesOnRouteTotal => string.Empty;
    public static string PpouOutside => string.Empty;
    public static string ReplaceExistingQuestion => string.Empty;
    public static string RouteHasArcs => string.Empty;
}

/// <summary>Texts and number format of the joint-laying plan (Commands.KlNeighboursAndScheme.cs).</summary>
public static class At
{
    /// <summary>
    /// Wl returns string.Empty on every read.
    /// </summary>
    public static string Wl => string.Empty;
    /// <summary>
    /// By takes no arguments and returns string.Empty on every call, the same value as reading any
    /// property in this file.
    /// </summary>
    public static string By() => string.Empty;
}
