namespace Obvovio.Core.Licensing;

/// <summary>Итог последней проверки лицензии.</summary>
public enum LicenseState
{
    /// <summary>Проверки ещё не было.</summary>
    NotChecked,
    /// <summary>Адрес сервера лицензий не задан.</summary>
    NoServer,
    /// <summary>Сервер не ответил.</summary>
    Unreachable,
    /// <summary>Сервер отказал.</summary>
    Refused,
    /// <summary>Сервер подтвердил лицензию.</summary>
    Allowed,
}

/// <summary>Состояние лицензии: разрешена ли работа и почему.</summary>
public sealed class LicenseStatus
{
    public LicenseStatus(LicenseState state, string message)
    {
        State = state;
        Message = message ?? "";
    }

    public LicenseState State { get; }

    /// <summary>Только подтверждение сервера разрешает работу.</summary>
    public bool Allowed => State == LicenseState.Allowed;

    public string Message { get; }
}
