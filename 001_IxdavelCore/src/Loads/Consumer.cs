/*
 * Describes one load entry: its identity, reference-table rows, power and motor data, and figures
 * derived from those fields on each read. Serialize writes the set fields as key-value parts
 * joined by FS(), escaping text values through Esc. Parse builds a consumer from such text through
 * Un and falls back to defaults for anything missing or unreadable. Clone is a round trip through
 * both methods. Meter is stored only once it is assigned; until then it follows Kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Loads
{
    /// <summary>
    /// Every property can be set and nothing is checked on assignment; range checks live in
    /// ConsumerText.Missing and in the fallbacks Parse applies.
    /// </summary>
    public sealed class Consumer
    {
        /// <summary>
        /// Stays null until Meter is assigned. Serialize writes the meter only when this field is
        /// set, so an unset meter keeps following Kind after a reload.
        /// </summary>
        private string _meter;

        public ConsumerKind Kind { get; set; }

        // --- Identity ---
        public string Name { get; set; } = "";
        public int Count { get; set; } = 1;         // how many identical sets
        public int Phases { get; set; } = 1;        // 1 or 3
        /// <summary>
        /// IsNew compares this value with Periods.New, and ConsumerText.Line leaves the stage out
        /// only when it equals "existing".
        /// </summary>
        public string Stage { get; set; } = "existing";

        /// <summary>
        /// Parse starts from an empty degree and restores "prozrach" only for houses, so a
        /// non-house consumer read from text without this key ends up with an empty SpDegree.
        /// </summary>
        public string SpDegree { get; set; } = "prozrach";
        public string SpRow { get; set; } = "";
        public string StpRow { get; set; } = "";

        /// <summary>
        /// Copies only what Serialize writes and Parse reads. Properties such as Origin, EmBoard,
        /// NotInGroup, Enabled and LineVm are not written, so the copy gets their initial values.
        /// </summary>
        public Consumer Clone() => Parse(Serialize());

        // --- Classification ---
        public string Category { get; set; } = "";
        public string Source { get; set; } = "";
        public string Origin { get; set; } = "";

        /// <summary>
        /// Serialize leaves out the value 1, and Parse turns a missing, non-integer or non-positive
        /// value into 1, so the default survives a round trip.
        /// </summary>
        public int Circuit { get; set; } = 1;

        public double? AreaM2 { get; set; }
        public double? InstalledKw { get; set; }
        public double? HeatingKw { get; set; }
        public double? HotWaterKw { get; set; }
        /// <summary>
        /// Serialize writes this flag only for House consumers, so other kinds lose it when cloned.
        /// </summary>
        public bool RowDefault { get; set; }

        // --- Power ---
        public double? PowerKw { get; set; }
        public double? PowerDayKw { get; set; }
        public double? CosPhi { get; set; }
        /// <summary>
        /// Written only when CosPhi has a value, so the flag on its own does not survive Clone.
        /// </summary>
        public bool CosDefault { get; set; }
        public double? ParticipationK { get; set; } // participation coefficient
        public double? MotorKw { get; set; }
        public double? MotorEff { get; set; }
        public double? StartRatio { get; set; }
        public bool HeavyStart { get; set; }

        /// <summary>
        /// A null, zero or negative motor power counts as not a motor.
        /// </summary>
        public bool IsMotor => MotorKw is > 0;
        /// <summary>
        /// Input power is shaft power divided by efficiency, only when power is positive and
        /// efficiency lies in (0, 1]. For example, 7.5 kW at 0.9 gives about 8.33 kW; otherwise the
        /// result is null.
        /// </summary>
        public double? MotorInputKw => MotorKw is > 0 and { } kw && MotorEff is > 0 and { } eff && eff <= 1
            ? kw / eff
            : null;

        public bool SeparateProject { get; set; }

        public bool OwnWire { get; set; }

        public bool NotInGroup { get; set; }

        public bool NoGrowth { get; set; }

        public EmBoardShare? EmBoard { get; set; }

        /// <summary>
        /// Parse sets this to null when the value is not an integer, but unlike Count it keeps zero
        /// or negative numbers.
        /// </summary>
        public int? ServiceSection { get; set; }

        public double? ServiceLengthM { get; set; }

        public string Meter
        {
            // With nothing stored, the result is MeterKinds' default for the current Kind, so
            // changing Kind changes the meter too.
            get => _meter ?? MeterKinds.DefaultFor(Kind);
            // The value is normalized before it is stored, and Serialize writes that stored form.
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

        /// <summary>
        /// Replaces five texts with their substitutes in this order, then deletes every nA() text.
        /// FS() and gT(), which Serialize puts between parts and between key and value, are among
        /// the replaced texts.
        /// </summary>
        private static string Esc(string s) => s
            .Replace(CoreStringTable.Nw(), CoreStringTable.NX()).Replace(CoreStringTable.FS(), CoreStringTable.Nx()).Replace(CoreStringTable.gT(), CoreStringTable.NY())
            .Replace(CoreStringTable.Ny(), CoreStringTable.NZ()).Replace(CoreStringTable.ep(), CoreStringTable.Nz()).Replace(CoreStringTable.nA(), "");

        /// <summary>
        /// Undoes Esc's substitutions in reverse order, last one first. The text Esc deleted is not
        /// put back.
        /// </summary>
        private static string Un(string s) => s
            .Replace(CoreStringTable.Nz(), CoreStringTable.ep()).Replace(CoreStringTable.NZ(), CoreStringTable.Ny()).Replace(CoreStringTable.NY(), CoreStringTable.gT())
            .Replace(CoreStringTable.Nx(), CoreStringTable.FS()).Replace(CoreStringTable.NX(), CoreStringTable.Nw());

        /// <summary>
        /// Uses the invariant culture so the decimal separator does not depend on the machine's
        /// culture, matching how D parses.
        /// </summary>
        private static string Num(double v) => v.ToString(CoreStringTable.It(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes the four leading parts first, then only the text, number and flag values that are
        /// set. Output is therefore short for a mostly empty consumer, and Parse fills the gaps
        /// with defaults.
        /// </summary>
        public string Serialize()
        {
            // Kind, count, phases and stage are written every time, even at their default values.
            var parts = new List<string> { CoreStringTable.na() + Kind, CoreStringTable.nB() + Count.ToString(CultureInfo.InvariantCulture), CoreStringTable.nb() + Phases.ToString(CultureInfo.InvariantCulture), CoreStringTable.nC() + Esc(Stage) };

            void AddText(string key, string value)
            {
                // Null or empty text is skipped, so after Parse the property keeps its
                // initializer, not an empty string from the text.
                if (!string.IsNullOrEmpty(value)) parts.Add(key + CoreStringTable.gT() + Esc(value));
            }

            void AddNum(string key, double? value)
            {
                // A null number is left out, and Parse then leaves the property null.
                if (value is double d) parts.Add(key + CoreStringTable.gT() + Num(d));
            }

            AddText(CoreStringTable.eu(), Name);
            AddText(CoreStringTable.nc(), SpDegree);
            AddText(CoreStringTable.nD(), SpRow);
            AddText(CoreStringTable.nd(), StpRow);
            AddText(CoreStringTable.nE(), Source);
            AddText(CoreStringTable.ne(), Category);
            AddNum(CoreStringTable.nF(), AreaM2);
            AddNum(CoreStringTable.bR(), InstalledKw);
            AddNum(CoreStringTable.nf(), HeatingKw);
            AddNum(CoreStringTable.nG(), HotWaterKw);
            AddNum(CoreStringTable.aG(), PowerKw);
            AddNum(CoreStringTable.iI(), PowerDayKw);
            AddNum(CoreStringTable.ng(), CosPhi);
            AddNum(CoreStringTable.nH(), ParticipationK);
            AddNum(CoreStringTable.nh(), ServiceLengthM);
            if (ServiceSection is int w) parts.Add(CoreStringTable.nI() + w.ToString(CultureInfo.InvariantCulture));
            if (Circuit != 1) parts.Add(CoreStringTable.ni() + Circuit.ToString(CultureInfo.InvariantCulture));
            if (_meter is not null) parts.Add(CoreStringTable.nJ() + _meter);
            if (CosDefault && CosPhi is not null) parts.Add(CoreStringTable.nj());
            if (RowDefault && Kind == ConsumerKind.House) parts.Add(CoreStringTable.nK());
            if (SeparateProject) parts.Add(CoreStringTable.nk());
            if (OwnWire) parts.Add(CoreStringTable.nL());
            if (NoGrowth) parts.Add(CoreStringTable.nl());
            AddNum(CoreStringTable.nM(), MotorKw);
            AddNum(CoreStringTable.nm(), MotorEff);
            AddNum(CoreStringTable.nN(), StartRatio);
            if (HeavyStart) parts.Add(CoreStringTable.nn());
            return string.Join(CoreStringTable.FS(), parts);
        }

        /// <summary>
        /// Each ';' part is split at its first ':'. Parts with no colon or an empty key are
        /// skipped, and unknown keys are ignored. A repeated key overwrites the earlier value.
        /// Unreadable numbers become null rather than throwing.
        /// </summary>
        public static Consumer Parse(string text)
        {
            var c = new Consumer { SpDegree = "" };
            foreach (var pair in text.Split(';'))
            {
                var i = pair.IndexOf(':');
                if (i <= 0) continue;

                var key = pair.Substring(0, i);
                // Only the value is unescaped; keys are compared exactly as written.
                var v = Un(pair.Substring(i + 1));
                // Count and Circuit fall back to 1 when missing, non-integer or not positive, so
                // "n:0" reads as Count 1. Phases becomes 3 only for the w() value and 1 for
                // anything else. Flags are true only when the value equals W(). A failed enum
                // parse leaves Kind at its default.
                if (key == CoreStringTable.ie()) { if (Enum.TryParse<ConsumerKind>(v, out var k)) c.Kind = k; }
                else if (key == CoreStringTable.nO()) c.Circuit = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ci) && ci > 0 ? ci : 1;
                else if (key == "n") c.Count = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n > 0 ? n : 1;
                else if (key == CoreStringTable.np()) c.Phases = v == CoreStringTable.w() ? 3 : 1;
                else if (key == CoreStringTable.nR()) c.Stage = v;
                else if (key == CoreStringTable.eu()) c.Name = v;
                else if (key == CoreStringTable.nc()) c.SpDegree = v;
                else if (key == CoreStringTable.nD()) c.SpRow = v;
                else if (key == CoreStringTable.nd()) c.StpRow = v;
                else if (key == CoreStringTable.nE()) c.Source = v;
                else if (key == CoreStringTable.ne()) c.Category = v;
                else if (key == CoreStringTable.nF()) c.AreaM2 = D(v);
                else if (key == CoreStringTable.bR()) c.InstalledKw = D(v);
                else if (key == CoreStringTable.nf()) c.HeatingKw = D(v);
                else if (key == CoreStringTable.nG()) c.HotWaterKw = D(v);
                else if (key == "p") c.PowerKw = D(v);
                else if (key == CoreStringTable.iI()) c.PowerDayKw = D(v);
                else if (key == CoreStringTable.ng()) c.CosPhi = D(v);
                else if (key == CoreStringTable.no()) c.CosDefault = v == CoreStringTable.W();
                else if (key == CoreStringTable.nP()) c.RowDefault = v == CoreStringTable.W();
                else if (key == CoreStringTable.ns()) c.SeparateProject = v == CoreStringTable.W();
                else if (key == CoreStringTable.nQ()) c.OwnWire = v == CoreStringTable.W();
                else if (key == CoreStringTable.nq()) c.NoGrowth = v == CoreStringTable.W();
                else if (key == CoreStringTable.nH()) c.ParticipationK = D(v);
                else if (key == CoreStringTable.nh()) c.ServiceLengthM = D(v);
                else if (key == CoreStringTable.nM()) c.MotorKw = D(v);
                else if (key == CoreStringTable.nm()) c.MotorEff = D(v);
                else if (key == CoreStringTable.nN()) c.StartRatio = D(v);
                else if (key == CoreStringTable.nr()) c.HeavyStart = v == CoreStringTable.W();
                else if (key == CoreStringTable.FL()) c.Meter = v;
                else if (key == CoreStringTable.nS()) c.ServiceSection = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var s) ? s : null;
            }

            // Houses need a degree for the table lookup in Missing, so an empty one is reset to
            // "prozrach".
            if (c.Kind == ConsumerKind.House && c.SpDegree.Length == 0) c.SpDegree = "prozrach";
            return c;
        }

        /// <summary>
        /// Uses NumberStyles.Float with the invariant culture, matching Num, so "2.5" parses on any
        /// machine; text that does not parse yields null.
        /// </summary>
        private static double? D(string v)
        {
            return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        }
    }
}
