using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad
{
    /// <summary>Подбор коммутационного аппарата фидера.</summary>
    public static class TpLineTools
    {
        /// <summary>Серия тока того же аппарата — по обозначению, иначе по типу.</summary>
        public static BreakerInfo SeriesOf(FeederData f, IEnumerable<BreakerInfo> breakers)
            => breakers.FirstOrDefault(b => f.CatalogKey.Length > 0 && b.Key == f.CatalogKey)
               ?? (f.CatalogKey.Length == 0 && f.ApparatusType.Length > 0
                   ? breakers.FirstOrDefault(b => b.TypeText == f.ApparatusType) : null);

        /// <summary>Стандартные номиналы в пределах диапазона серии.</summary>
        public static List<double> Ratings(BreakerInfo series, IEnumerable<double> standard)
            => standard.Where(i => i <= series.InMaxA + 1e-9
                                   && (series.InMinA <= 0 || i >= series.InMinA - 1e-9))
                       .OrderBy(i => i).ToList();

        /// <summary>Варианты отсечки для серии и номинала из каталога; у модульных — нет.</summary>
        public static List<double> Instants(BreakerInfo series, double nominal,
            IReadOnlyDictionary<string, Dictionary<double, List<double>>> options)
            => series.Modular || !options.TryGetValue(series.Name, out var byR)
               || !byR.TryGetValue(nominal, out var inst)
               ? [] : inst.OrderBy(x => x).ToList();

        /// <param name="instant">отсечка из диалога: у системных расцепителей — его
        /// значение, у модульных не используется: её определяет кривая.</param>
        public static FeederData MakeFeeder(FeederData was, BreakerInfo series, double nominal,
                                  string curve, double? instant) => new()
        {
            Name = was.Name,
            ApparatusType = series.TypeText,
            CatalogKey = series.Key,
            NominalA = nominal,
            Curve = series.Modular ? curve : StringTable.GetString30(),
            InstantaneousA = series.Modular ? null : instant,
            TripA = null,
            UnzA = was.UnzA,
            Unz = was.Unz,
            UnzK = was.UnzK,
            UnzTimeS = was.UnzTimeS,
            Bus = was.Bus,
            // время срабатывания относилось к прежнему аппарату, не новому
            TripTimeS = (was.CatalogKey.Length > 0
                ? was.CatalogKey == series.Key
                : was.ApparatusType == series.TypeText) ? was.TripTimeS : null,
        };

        /// <summary>Совпадают ли параметры аппаратов двух фидеров.</summary>
        public static bool SameFeeder(FeederData a, FeederData b)
            => a.ApparatusType == b.ApparatusType && a.CatalogKey == b.CatalogKey
               && a.NominalA == b.NominalA && a.TripA == b.TripA && a.Curve == b.Curve
               && a.InstantaneousA == b.InstantaneousA && a.TripTimeS == b.TripTimeS
               && a.Fuse == b.Fuse;

    }
}
