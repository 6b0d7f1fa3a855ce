namespace Ixdavel.Acad;

public sealed partial class PoleRecord
{
    /// <summary>
    /// Профиль, на котором стоит эта копия опоры; null — опора плана (к ней можно подвести кабель).
    /// </summary>
    public string? Prof { get; set; }
}
