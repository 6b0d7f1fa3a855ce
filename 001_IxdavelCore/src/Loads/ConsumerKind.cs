namespace Ixdavel.Core.Loads
{
    /// <summary>Вид потребителя. Значение по умолчанию — жилой дом.</summary>
    public enum ConsumerKind
    {
        /// <summary>Жилой дом (квартира, усадьба).</summary>
        House = 0,
        /// <summary>Общественное здание.</summary>
        Public,
        /// <summary>Производственный потребитель.</summary>
        Production,
        /// <summary>Наружное освещение.</summary>
        Lighting,
        /// <summary>Прочие.</summary>
        Other,
        /// <summary>Нагрузка, заданная по п. 263 (мощность по договору).</summary>
        Power263,
        /// <summary>Многоквартирный жилой дом.</summary>
        ApartmentBuilding,

        /// <summary>То же, что <see cref="House"/>.</summary>
        Residential = House,
        /// <summary>То же, что <see cref="House"/>.</summary>
        Household = House,
        /// <summary>То же, что <see cref="Lighting"/>.</summary>
        OutdoorLight = Lighting,
        /// <summary>Оборудование, группируемое по категории (коэффициент группы).</summary>
        Grouped,
        /// <summary>Испытательная (измерительная) нагрузка: в состав оборудования не входит.</summary>
        Megger,
        /// <summary>То же, что <see cref="House"/>: бытовое электропотребление.</summary>
        Electricity = House,
        /// <summary>То же, что <see cref="Lighting"/>: освещение от ТП.</summary>
        TPLighting = Lighting,
        /// <summary>То же, что <see cref="Public"/>.</summary>
        Nonresidential = Public,
        /// <summary>То же, что <see cref="Production"/>: машины и механизмы.</summary>
        Machine = Production,
        /// <summary>Сторонний (внешний) потребитель, питаемый от сети.</summary>
        External,
        /// <summary>То же, что <see cref="Lighting"/>: светильник.</summary>
        Lamp = Lighting,
        /// <summary>То же, что <see cref="Public"/>: торговля и услуги.</summary>
        Commercial = Public,
        /// <summary>То же, что <see cref="Production"/>.</summary>
        Industrial = Production,
        /// <summary>Ответвление к вводу (нагрузка на вводе).</summary>
        Service,
        /// <summary>Кабельный ввод.</summary>
        Cable,
        /// <summary>Электродвигатель.</summary>
        Motor,
        /// <summary>Сварочный аппарат.</summary>
        Welding,
        /// <summary>Электронагрев.</summary>
        Heating,
        /// <summary>Постоянная нагрузка.</summary>
        Fixed,
        /// <summary>Мелкомоторная нагрузка.</summary>
        Small,
        /// <summary>Силовая нагрузка.</summary>
        Power,
        /// <summary>Смешанная нагрузка.</summary>
        Mixed,
        /// <summary>Нагрузка по строке прежней таблицы удельных нагрузок: вечерний максимум — основная мощность, дневной — дневная.</summary>
        LegacyEvening,
    }
}
