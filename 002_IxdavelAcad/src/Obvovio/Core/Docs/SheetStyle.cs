namespace Obvovio.Core.Docs;

/// <summary>The captions a sheet's stamp is read by: the general-data title, and the signing
/// rows' captions as letters only, lower case.</summary>
public static class SheetStyle
{
    public const string GeneralData = "Общие данные";
    public const string ChiefEngineer = "гип";
    public const string Designer = "разраб";
    public const string Checker = "пров";
    public const string NormController = "нконтр";
    public const string NormControl = "нормоконтр";
    public const string Approves = "утв";
}
