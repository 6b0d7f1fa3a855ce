namespace Ixdavel.Core.En.aea
{
    /// <summary>
    /// The core's hidden-string table as the En files name it (En.aea.ahu): the same table,
    /// reached through its own accessors.
    /// </summary>
    internal sealed class ahu : global::aea.ahu
    {
    }
}
