namespace Ixdavel.Core.Spec;

/// <summary>Абонент узла учёта: фазность, ввод кабелем, вид счётчика и кто он.</summary>
public sealed class MeterAbonent
{
    /// <summary>1 или 3.</summary>
    public int Phases { get; set; } = 1;
    /// <summary>Ввод кабелем (иначе проводом).</summary>
    public bool Cable { get; set; }
    /// <summary>Вид счётчика (см. <see cref="Loads.MeterKinds"/>).</summary>
    public string Kind { get; set; } = "";
    /// <summary>Подпись абонента для сообщений.</summary>
    public string Who { get; set; } = "";
}
