namespace Ixdavel.Core.Scheme
{
    /// <summary>Место установки узла учёта отходящей линии.</summary>
    public static class MeterPlaces
    {
        /// <summary>Значение из настроек: без пробелов по краям; пусто — учёта нет.</summary>
        public static string Normalize(string place) => (place ?? "").Trim();

        /// <summary>Показываемое имя места учёта: место хранится своим названием.</summary>
        public static string Title(string place) => Normalize(place);

        /// <summary>Учёт в шкафу (тогда трансформаторы тока могут стоять в нём же).</summary>
        public static bool Cabinet(string place) =>
            Normalize(place).IndexOf("шкаф", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
