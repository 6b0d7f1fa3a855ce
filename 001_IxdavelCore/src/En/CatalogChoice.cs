namespace Ixdavel.Core.En
{
    /// <summary>A catalogue item with a remark on why it does not fit; the remark is empty when it fits.</summary>
    public sealed class CatalogChoice<T>
    {
        public CatalogChoice(T item, string remark)
        {
            Item = item;
            Remark = remark;
        }

        public T Item { get; }
        public string Remark { get; }
        /// <summary>
        /// Fits is true only for an empty remark; the remark must not be null, or reading Fits
        /// throws.
        /// </summary>
        public bool Fits => Remark.Length == 0;
    }
}
