namespace Ixdavel.Acad;

// Texts the jigs (RuText), the lamp list (PublicRes: keys of the lamp records) and the 5/9 sheet
// rules (Autos.Ka) call by name from catalogues whose texts are hidden. Like the hidden string
// tables (App.Text.StringTable) and the other catalogues (TextCatalogs.CommandTexts.cs,
// Commands.TextCatalogs.cs), no text stands in for them: every name reads as the empty string.

/// <summary>Prompt and label texts of the pole and board placement jigs.</summary>
internal static class RuText
{
    public const string LabelClose = "";
    public const string ListSep = "";
    public const string PickMaxChars = "";
    public const string PickMaxCharsClose = "";
    public const string PickPolePlace = "";
    public const string PickPoleRoute = "";
    public const string PickRouteHint = "";
    public const string PickSignFree = "";
    public const string PickSignOn = "";
    public const string PickSignPoint = "";
    public const string PickSignSuffix = "";
    public const string ServicePlace = "";
}

/// <summary>Keys of the lamp records in the drawing's lamp list.</summary>
internal static class PublicRes
{
    public const string key08b30712 = "";
    public const string key114781a8 = "";
    public const string key193883ba = "";
    public const string key1b38cb10 = "";
    public const string key1da063bf = "";
    public const string key26773a9e = "";
    public const string key3923eb4c = "";
    public const string key399b7409 = "";
    public const string key39a5e4ed = "";
    public const string key41fee0c9 = "";
    public const string key484b7b4b = "";
    public const string key530a362a = "";
    public const string key5acd12ce = "";
    public const string key5d40ecde = "";
    public const string key62776d9a = "";
    public const string key7bf01626 = "";
    public const string key8c80bb2f = "";
    public const string keyLegacySeed = "";
    public const string keya391f578 = "";
    public const string keyc58f853c = "";
    public const string keyd358d8c1 = "";
    public const string keyd54e7544 = "";
    public const string keyd8ac4a8f = "";
    public const string keyee06b692 = "";
    public const string keyf6f71e0a = "";
    public const string keyfa7295a4 = "";
    public const string keyfb04eb09 = "";
}

/// <summary>Text catalogues of the 5/9 sheet rules.</summary>
internal static class Autos
{
    internal static class Ka
    {
        public const string CIM = "";
        public const string CaA = "";
        public const string CaB = "";
        public const string CaC = "";
        public const string CaD = "";
        public const string CaE = "";
        public const string CaF = "";
        public const string CaG = "";
        public const string CaK = "";
        public const string CaL = "";
        public const string CaM = "";
        public const string CaN = "";
        public const string CaW = "";
        public const string CaБ = "";
        public const string DA_M = "";
        public const string DiR = "";
        public const string DiW = "";
        public const string Na = "";
        public const string PP_E = "";
        public const string RW = "";
        public const string T_BK = "";
        public const string T_BKN = "";
    }
}
