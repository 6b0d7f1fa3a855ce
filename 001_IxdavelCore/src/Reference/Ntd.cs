using System.Globalization;

namespace Ixdavel.Core.Reference
{
    /// <summary>Обозначения по нормативно-технической документации.</summary>
    public static class Ntd
    {
        /// <summary>Устройство заземления по типовому альбому 141713-16, лист <paramref name="sheet"/>.</summary>
        public static string Mark141713(int sheet) =>
            "УЗ по 141713-16, лист " + sheet.ToString(CultureInfo.InvariantCulture);
    }
}
