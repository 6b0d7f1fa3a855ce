namespace Obvovio.Core.Support;

/// <summary>Выпуск надстройки, который предлагает сервер обновлений.</summary>
public sealed class ReleaseInfo
{
    public ReleaseInfo(string version) { Version = version; }

    /// <summary>Номер версии выпуска.</summary>
    public string Version { get; }
}
