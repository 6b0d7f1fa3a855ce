/*
 * String tags naming the kinds of objects kept under the kind key of an object's data, plus the
 * plugin's application name taken from NzStore.
 */
namespace Ixdavel.Acad;

/// <summary>Виды объектов в их данных (<see cref="NzStore.FieldKind"/>).</summary>
public static class NzKind
{
    /// <summary>
    /// Holds the same value as NzStore.KindStartPole, so a pole and a start pole carry the same
    /// kind tag.
    /// </summary>
    public const string Pole = Drawing.KindPole;
    public const string PoleNew = "pole.new";
    public const string PoleService = "pole.service";
    public const string Cabinet = "cabinet";
    public const string Breaker = "breaker";
    public const string Crossing = "crossing";
    public const string Annotation = "annotation";
    public const string SetNorm = "set.norm";
    public const string SetGap = "set.gap";
    public const string SetFigure = "set.figure";
}

/// <summary>Имя приложения данных плагина (начало меток объектов).</summary>
public static class NzXData
{
    public const string AppName = NzStore.XDataAppName;
}
