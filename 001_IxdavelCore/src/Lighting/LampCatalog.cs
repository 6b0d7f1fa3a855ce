using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ixdavel.Core.Lighting
{
    /// <summary>
    /// Метка светильника — одна запись каталога с исходными строками IES-файла
    /// и их отпечатком для проверки совпадения.
    /// </summary>
    public sealed class LampMark
    {
        public string Key { get; set; } = "";
        public string Mark { get; set; } = "";
        public string Maker { get; set; } = "";
        public double PowerW { get; set; }

        public double? CosPhi { get; set; }

        /// <summary>Диапазон диаметров выступа.</summary>
        public double? SpigotMinMm { get; set; }
        public double? SpigotMaxMm { get; set; }

        /// <summary>
        /// The hash covers the lines joined with "\n", so it does not depend on the file's original
        /// line endings. It does change with any whitespace inside a line.
        /// </summary>
        public string FileName { get; set; } = "";
        /// <summary>Первые 8 байт SHA-256 строк IES в hex (пустой — метка без фотометрии).</summary>
        public string Sha { get; set; } = "";

        /// <summary>Строки IES-файла.</summary>
        public string[] Lines { get; set; }

        /// <summary>
        /// A mark counts as having photometry only when a hash was stored; Lines are not checked.
        /// </summary>
        public bool HasPhotometry => Sha.Length > 0;

        /// <summary>
        /// This is a shallow copy, so the Lines array is shared with the original.
        /// </summary>
        public LampMark Clone() => (LampMark)MemberwiseClone();
    }

    public static class LampCatalog
    {
        /// <summary>Первая метка, если <paramref name="key"/> пуст или равен "-";
        /// иначе метка с этим ключом.</summary>
        public static LampMark Find(IReadOnlyList<LampMark> marks, string key)
        {
            // key must not be null. An empty key or "-" means "take the first mark", and that is
            // null for an empty list.
            if (key.Length != 0 && key != "-")
                return marks.FirstOrDefault(b => b.Key == key);
            return marks.FirstOrDefault();
        }

        public static string NextKey(IEnumerable<LampMark> marks)
        {
            // Keys are compared ordinally, so "M1" does not block "m1".
            var keys = new HashSet<string>(marks.Select(b => b.Key), StringComparer.Ordinal);
            // Returns the smallest free number. For example, existing m1 and m3 give "m2".
            for (int i = 1; ; i++)
            {
                if (!keys.Contains("m" + i.ToString(CultureInfo.InvariantCulture)))
                    return "m" + i.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Метка из свежеразобранного файла: key задаётся вызывающим кодом.</summary>
        public static LampMark FromFile(Photometry p, IReadOnlyList<string> lines, string fileName, string key) => new()
        {
            Key = key,
            Mark = p.Name.Trim(),
            Maker = p.Manufacturer.Trim(),
            PowerW = p.PowerW > 0 ? Math.Round(p.PowerW, 3) : 0,
            FileName = fileName,
            Lines = lines.ToArray(),
            Sha = Sha(lines),
        };

        /// <summary>Первые 8 байт SHA-256 строк IES в hex.</summary>
        public static string Sha(IReadOnlyList<string> lines)
        {
            using var sha = SHA256.Create();
            var data = Encoding.UTF8.GetBytes(string.Join("\n", lines));
            // The first 8 hash bytes become 16 uppercase hex characters with the dashes removed.
            return BitConverter.ToString(sha.ComputeHash(data), 0, 8).Replace("-", "");
        }

        /// <summary>Сохранённое значение — ручной ввод вместо значения метки
        /// (допуск 0,0005).</summary>
        public static bool LegacyManual(double stored, double markValue) => stored > 0
            && (markValue <= 0 || Math.Abs(stored - markValue) > 0.0005);

        /// <summary>Значение расходится с выбранной меткой больше чем на 0,0005.</summary>
        public static bool Differs(double value, double markValue) =>
            value > 0 && Math.Abs(value - markValue) > 0.0005;

        static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru");

        /// <summary>Подпись метки: марка, изготовитель, мощность.</summary>
        public static string Text(LampMark m) =>
            (m.Mark.Length > 0 ? m.Mark : "—") +
            (m.Maker.Length > 0 ? " [" + m.Maker + "]" : "") +
            (m.PowerW > 0 ? " (" + m.PowerW.ToString("0.000", Ru) + " Вт)" : "");

        /// <summary>Заметка о выступе: null, если выступ проекта входит в диапазон метки.</summary>
        public static string SpigotRemark(LampMark m, double? tipMm)
        {
            if (m.SpigotMinMm == null && m.SpigotMaxMm == null)
                return tipMm == null ? null : $"Выступ {m.Mark} (паспорт): диапазон не указан, проверить выступ {Fmt(tipMm.Value)}.";
            if (tipMm == null) return $"Выступ {m.Mark}: выступ в проекте не задан.";
            // A single known bound is treated as an exact size. For example, a minimum of 60 alone
            // gives lo = hi = 60, which accepts 59.95–60.05 mm.
            double lo = m.SpigotMinMm ?? m.SpigotMaxMm.Value, hi = m.SpigotMaxMm ?? m.SpigotMinMm.Value;
            if (tipMm.Value >= lo - 0.05 && tipMm.Value <= hi + 0.05) return null;
            // Bounds closer than 0.05 mm are shown as one number instead of a range.
            string range = Math.Abs(hi - lo) < 0.05 ? Fmt(lo) : Fmt(lo) + "…" + Fmt(hi);
            return $"Выступ {m.Mark}: {range} мм, в проекте {Fmt(tipMm.Value)} мм.";
        }

        static string Fmt(double v) => v.ToString("0.#", Ru);
    }
}
