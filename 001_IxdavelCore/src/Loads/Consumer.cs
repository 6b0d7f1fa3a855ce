using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixdavel.Core.Loads
{
    /// <summary>
    /// One load entry; the Serialize/Parse pair defines its stored text form, so keys added to one
    /// must be added to the other.
    /// </summary>
    public sealed class Consumer
    {
        private string _meter;

        public ConsumerKind Kind { get; set; }

        // --- Identity ---
        public string Name { get; set; } = "";
        public int Count { get; set; } = 1;         // how many identical sets
        public int Phases { get; set; } = 1;        // 1 or 3
        public string Stage { get; set; } = "existing";

        public string SpDegree { get; set; } = "prozrach";
        public string SpRow { get; set; } = "";
        public string StpRow { get; set; } = "";

        /// <summary>
        /// Copies by a full round trip through the text form, so any property that Serialize does
        /// not write is lost in the copy, such as Origin, NotInGroup and EmBoard.
        /// </summary>
        public Consumer Clone() => Parse(Serialize());

        // --- Classification ---
        public string Category { get; set; } = "";
        public string Source { get; set; } = "";
        public string Origin { get; set; } = "";

        public int Circuit { get; set; } = 1;

        public double? AreaM2 { get; set; }
        public double? InstalledKw { get; set; }
        public double? HeatingKw { get; set; }
        public double? HotWaterKw { get; set; }
        public bool RowDefault { get; set; }

        // --- Power ---
        public double? PowerKw { get; set; }
        public double? PowerDayKw { get; set; }
        public double? CosPhi { get; set; }
        public bool CosDefault { get; set; }
        public double? ParticipationK { get; set; } // participation coefficient
        public double? MotorKw { get; set; }
        public double? MotorEff { get; set; }
        public double? StartRatio { get; set; }
        public bool HeavyStart { get; set; }

        /// <summary>
        /// A motor is any entry with a positive motor power; zero or null means not a motor.
        /// </summary>
        public bool IsMotor => MotorKw is > 0;
        /// <summary>
        /// Electrical input is shaft power over efficiency, used only when efficiency is in (0, 1];
        /// e.g. 15 kW at 0.9 gives about 16.7 kW, otherwise null.
        /// </summary>
        public double? MotorInputKw => MotorKw is > 0 and { } kw && MotorEff is > 0 and { } eff && eff <= 1
            ? kw / eff
            : (double?)null;

        public bool SeparateProject { get; set; }

        public bool OwnWire { get; set; }

        public bool NotInGroup { get; set; }

        public bool NoGrowth { get; set; }

        public EmBoardShare? EmBoard { get; set; }

        public int? ServiceSection { get; set; }

        public double? ServiceLengthM { get; set; }

        public string Meter
        {
            // An unset meter falls back to the default for the current Kind, so changing Kind
            // changes the reported meter until one is set explicitly.
            get => _meter ?? MeterKinds.DefaultFor(Kind);
            set => _meter = MeterKinds.Normalize(value);
        }

        public Consumer()
        {
        }

        // --- Derived and calculation flags ---

        /// <summary>Участвует в расчёте (снятый флажок исключает потребителя).</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>1 — коэффициент использования (КИЕ) задан явно.</summary>
        public int ExplicitKie { get; set; }

        /// <summary>Учитывается в расчёте как потребитель I и II категории (прочие нагрузки).</summary>
        public bool? InCategory1And2 { get; set; } = true;

        /// <summary>Номинальная мощность пускаемого приёмника для проверки аппаратов, кВт.</summary>
        public double? Om { get; set; }

        /// <summary>Коэффициент мощности пускаемого приёмника.</summary>
        public double? SAm { get; set; }

        /// <summary>Линия подключения (назначение нагрузки), например «ГВС (Весь период)».</summary>
        public string LineVm { get; set; } = "";

        /// <summary>Давление в конце сети (для расчёта по СП).</summary>
        public bool PressureEndp { get; set; }

        /// <summary>Строится (новый потребитель).</summary>
        public bool IsNew => Stage == Periods.New;

        /// <summary>Дома (строка таблицы удельных нагрузок выбрана).</summary>
        public bool IsHouses => Kind == ConsumerKind.House && (StpRow.Length > 0 || SpRow.Length > 0);

        /// <summary>Число домов в записи.</summary>
        public int Houses => Kind == ConsumerKind.House ? Count : 0;

        /// <summary>Освещение общего пользования (улицы), учитывается как прочая нагрузка.</summary>
        public bool IsPublicLighting => Kind == ConsumerKind.Lighting && Meter != MeterKinds.None;

        /// <summary>Мощность одного светильника, Вт.</summary>
        public double PowerW => (PowerKw ?? 0) * 1000.0;

        /// <summary>Дом без плиты с утренним максимумом от отопления или ГВС.</summary>
        public bool NoStoveMorning => InstalledKw is null && (HeatingKw is > 0 || HotWaterKw is > 0);

        /// <summary>Отопление домов без плиты, кВт на все дома записи.</summary>
        public double NoStoveMorningKw => NoStoveMorning ? (HeatingKw ?? 0) * Count : 0;

        /// <summary>ГВС, кВт на все дома записи.</summary>
        public double HotWaterNotHeatedKw => (HotWaterKw ?? 0) * Count;

        private static string Esc(string s) => s
            .Replace(aea.ahu.Nw(), aea.ahu.NX()).Replace(aea.ahu.FS(), aea.ahu.Nx()).Replace(aea.ahu.gT(), aea.ahu.NY())
            .Replace(aea.ahu.Ny(), aea.ahu.NZ()).Replace(aea.ahu.ep(), aea.ahu.Nz()).Replace(aea.ahu.nA(), "");

        /// <summary>
        /// Reverses Esc in the opposite order, so an escape sequence produced by a later
        /// replacement is undone before the earlier ones.
        /// </summary>
        private static string Un(string s) => s
            .Replace(aea.ahu.Nz(), aea.ahu.ep()).Replace(aea.ahu.NZ(), aea.ahu.Ny()).Replace(aea.ahu.NY(), aea.ahu.gT())
            .Replace(aea.ahu.Nx(), aea.ahu.FS()).Replace(aea.ahu.NX(), aea.ahu.Nw());

        private static string Num(double v) => v.ToString(aea.ahu.It(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Kind, count, phases and stage are always written; other fields are written only when
        /// set, and flags only when true.
        /// </summary>
        public string Serialize()
        {
            var parts = new List<string> { aea.ahu.na() + Kind, aea.ahu.nB() + Count.ToString(CultureInfo.InvariantCulture), aea.ahu.nb() + Phases.ToString(CultureInfo.InvariantCulture), aea.ahu.nC() + Esc(Stage) };

            void AddText(string key, string value)
            {
                if (!string.IsNullOrEmpty(value)) parts.Add(key + aea.ahu.gT() + Esc(value));
            }

            void AddNum(string key, double? value)
            {
                if (value is double d) parts.Add(key + aea.ahu.gT() + Num(d));
            }

            AddText(aea.ahu.eu(), Name);
            AddText(aea.ahu.nc(), SpDegree);
            AddText(aea.ahu.nD(), SpRow);
            AddText(aea.ahu.nd(), StpRow);
            AddText(aea.ahu.nE(), Source);
            AddText(aea.ahu.ne(), Category);
            AddNum(aea.ahu.nF(), AreaM2);
            AddNum(aea.ahu.bR(), InstalledKw);
            AddNum(aea.ahu.nf(), HeatingKw);
            AddNum(aea.ahu.nG(), HotWaterKw);
            AddNum(aea.ahu.aG(), PowerKw);
            AddNum(aea.ahu.iI(), PowerDayKw);
            AddNum(aea.ahu.ng(), CosPhi);
            AddNum(aea.ahu.nH(), ParticipationK);
            AddNum(aea.ahu.nh(), ServiceLengthM);
            if (ServiceSection is int w) parts.Add(aea.ahu.nI() + w.ToString(CultureInfo.InvariantCulture));
            // Circuit 1 is the default and is omitted; Parse restores 1 when the key is absent.
            if (Circuit != 1) parts.Add(aea.ahu.ni() + Circuit.ToString(CultureInfo.InvariantCulture));
            // Writes the backing field rather than Meter, so a defaulted meter is not stored and
            // keeps following Kind after reading back.
            if (_meter is not null) parts.Add(aea.ahu.nJ() + _meter);
            // The default-cos flag is kept only alongside a stored cos value.
            if (CosDefault && CosPhi is not null) parts.Add(aea.ahu.nj());
            // The row-default flag is meaningful only for houses and is dropped for other kinds.
            if (RowDefault && Kind == ConsumerKind.House) parts.Add(aea.ahu.nK());
            if (SeparateProject) parts.Add(aea.ahu.nk());
            if (OwnWire) parts.Add(aea.ahu.nL());
            if (NoGrowth) parts.Add(aea.ahu.nl());
            AddNum(aea.ahu.nM(), MotorKw);
            AddNum(aea.ahu.nm(), MotorEff);
            AddNum(aea.ahu.nN(), StartRatio);
            if (HeavyStart) parts.Add(aea.ahu.nn());
            return string.Join(aea.ahu.FS(), parts);
        }

        /// <summary>
        /// Unknown keys and pairs without a colon or with an empty key are skipped; bad numbers
        /// become null rather than failing.
        /// </summary>
        public static Consumer Parse(string text)
        {
            // Starts with an empty degree so that an absent key can be told apart from a stored
            // one; houses get the default back below.
            var c = new Consumer { SpDegree = "" };
            // Splits on the raw separator before unescaping, so separators inside values must have
            // been escaped by Esc.
            foreach (var pair in text.Split(';'))
            {
                var i = pair.IndexOf(':');
                if (i <= 0) continue;

                var key = pair.Substring(0, i);
                // Only the first colon splits key from value, so values may contain further
                // colons.
                var v = Un(pair.Substring(i + 1));
                if (key == aea.ahu.ie()) { if (Enum.TryParse<ConsumerKind>(v, out var k)) c.Kind = k; }
                else if (key == aea.ahu.nO()) c.Circuit = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ci) && ci > 0 ? ci : 1;
                else if (key == "n") c.Count = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n > 0 ? n : 1;
                else if (key == aea.ahu.np()) c.Phases = v == aea.ahu.w() ? 3 : 1;
                else if (key == aea.ahu.nR()) c.Stage = v;
                else if (key == aea.ahu.eu()) c.Name = v;
                else if (key == aea.ahu.nc()) c.SpDegree = v;
                else if (key == aea.ahu.nD()) c.SpRow = v;
                else if (key == aea.ahu.nd()) c.StpRow = v;
                else if (key == aea.ahu.nE()) c.Source = v;
                else if (key == aea.ahu.ne()) c.Category = v;
                else if (key == aea.ahu.nF()) c.AreaM2 = D(v);
                else if (key == aea.ahu.bR()) c.InstalledKw = D(v);
                else if (key == aea.ahu.nf()) c.HeatingKw = D(v);
                else if (key == aea.ahu.nG()) c.HotWaterKw = D(v);
                else if (key == "p") c.PowerKw = D(v);
                else if (key == aea.ahu.iI()) c.PowerDayKw = D(v);
                else if (key == aea.ahu.ng()) c.CosPhi = D(v);
                else if (key == aea.ahu.no()) c.CosDefault = v == aea.ahu.W();
                else if (key == aea.ahu.nP()) c.RowDefault = v == aea.ahu.W();
                else if (key == aea.ahu.ns()) c.SeparateProject = v == aea.ahu.W();
                else if (key == aea.ahu.nQ()) c.OwnWire = v == aea.ahu.W();
                else if (key == aea.ahu.nq()) c.NoGrowth = v == aea.ahu.W();
                else if (key == aea.ahu.nH()) c.ParticipationK = D(v);
                else if (key == aea.ahu.nh()) c.ServiceLengthM = D(v);
                else if (key == aea.ahu.nM()) c.MotorKw = D(v);
                else if (key == aea.ahu.nm()) c.MotorEff = D(v);
                else if (key == aea.ahu.nN()) c.StartRatio = D(v);
                else if (key == aea.ahu.nr()) c.HeavyStart = v == aea.ahu.W();
                else if (key == aea.ahu.FL()) c.Meter = v;
                else if (key == aea.ahu.nS()) c.ServiceSection = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var s) ? s : (int?)null;
            }

            // Non-house entries read without a degree keep it empty instead of the constructor
            // default.
            if (c.Kind == ConsumerKind.House && c.SpDegree.Length == 0) c.SpDegree = "prozrach";
            return c;
        }

        /// <summary>
        /// Invariant culture with float style, matching Num, so stored text reads the same on any
        /// locale.
        /// </summary>
        private static double? D(string v)
        {
            return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (double?)null;
        }
    }
}
