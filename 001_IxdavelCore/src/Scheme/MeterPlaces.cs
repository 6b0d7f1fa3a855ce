namespace Ixdavel.Core.Scheme
{
    /// <summary>Место установки узла учёта отходящей линии.</summary>
    public static class MeterPlaces
    {
        /// <summary>Значение из настроек: без пробелов по краям; пусто — учёта нет.</summary>
        public static string Normalize(string place) => (place ?? "").Trim();
    }
}
