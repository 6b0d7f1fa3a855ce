using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

/// <summary>Виды коммутационных аппаратов ТП (значения как в схеме РУ, <see cref="RuApparatus.Kind"/>).</summary>
public static class DeviceKinds
{
    /// <summary>Автоматический выключатель — вид аппарата по умолчанию.</summary>
    public const string CircuitBreaker = RuApparatus.KindAutomaticSwitch;

    /// <summary>Аппарата нет.</summary>
    public const string None = "";

    /// <summary>Аппарат с плавкой вставкой — по его типу.</summary>
    public static bool IsFuseType(string type) => KtpGraphics.FuseSwitch(type);
}
