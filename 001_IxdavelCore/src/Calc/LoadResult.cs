using System;
using System.Collections.Generic;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc
{
    /// <summary>
    /// Расчётная нагрузка: вечерний и дневной максимумы, реактивная мощность, разбивка по видам
    /// потребителей, шаги расчёта и замечания.
    /// </summary>
    public sealed partial class LoadResult
    {
        public double EveningKw { get; set; }
        public double DayKw { get; set; }
        public double Kvar { get; set; }

        /// <summary>Расчётная активная мощность — большее из вечернего и дневного слагаемых, кВт.</summary>
        public double Kw => Math.Max(EveningKw, DayKw);
        /// <summary>Полная мощность, кВА.</summary>
        public double Kva => Math.Sqrt(Kw * Kw + Kvar * Kvar);
        /// <summary>Дневной максимум больше вечернего.</summary>
        public bool DayMax => DayKw > EveningKw;
        /// <summary>Коэффициент мощности; без нагрузки — 1.</summary>
        public double CosPhi => Kva > 1e-12 ? Kw / Kva : 1.0;

        /// <summary>Коэффициент роста нагрузки, применённый к итогу; 1 — без роста.</summary>
        public double GrowthK { get; set; } = 1.0;

        // Разбивка по видам потребителей, кВт.
        public double HousesKw { get; set; }
        public double HouseholdKw { get; set; }
        public double HeatingKw { get; set; }
        public double PublicKw { get; set; }
        public double ProductionKw { get; set; }
        public double LightingKw { get; set; }
        public double OtherKw { get; set; }
        /// <summary>Отопление и ГВС в нагрузке домов, кВт.</summary>
        public double HouseHeatKw { get; set; }

        /// <summary>Число домов.</summary>
        public int Houses { get; set; }

        // Наружное освещение.
        public int OutdoorLightMissing { get; set; }
        public string OutdoorLightMissingWhy { get; set; } = "";
        public double OutdoorLightKw { get; set; }
        public double OutdoorLightCos { get; set; }
        public string OutdoorLightText { get; set; } = "";

        /// <summary>Формула сведения слагаемых.</summary>
        public string Formula { get; set; } = "";
        public List<LoadPartInfo> Parts { get; } = new List<LoadPartInfo>();
        public List<HouseGroupInfo> HouseGroups { get; } = new List<HouseGroupInfo>();
        public List<string> Steps { get; } = new List<string>();
        public List<string> Problems { get; } = new List<string>();
    }

    /// <summary>Слагаемое сведения нагрузок: строка с её максимумами и коэффициентом участия.</summary>
    public sealed class LoadPartInfo
    {
        public string Name { get; set; } = "";
        public bool IsHouses { get; set; }
        public ConsumerKind Kind { get; set; }
        public int DesignCount { get; set; }
        public int ExistingCount { get; set; }
        public double Evening { get; set; }
        public double Day { get; set; }
        public double CosPhi { get; set; }
        /// <summary>Строка с наибольшим максимумом (берётся полностью).</summary>
        public bool IsMax { get; set; }
        /// <summary>Коэффициент участия; null у строки максимума.</summary>
        public double? K { get; set; }
        public string KSource { get; set; } = "";
        public string Source { get; set; } = "";
    }

    /// <summary>Группа жилых домов одной строки таблицы удельных нагрузок.</summary>
    public sealed class HouseGroupInfo
    {
        public string Label { get; set; } = "";
        public string Kind { get; set; } = "";
        /// <summary>Дома у опор (присоединены к линии).</summary>
        public bool AtPoles { get; set; }
        /// <summary>Таблица, по которой взята удельная нагрузка.</summary>
        public string Table { get; set; } = "";
        public int DesignCount { get; set; }
        public int ExistingCount { get; set; }
        public int TotalHouses { get; set; }
        /// <summary>Удельная нагрузка на дом, кВт; null — плиты по установленной мощности.</summary>
        public double? UnitKw { get; set; }
        public double Evening { get; set; }
        public double Day { get; set; }
        public double CosPhi { get; set; }
    }
}
