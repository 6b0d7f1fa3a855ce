using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Scheme
{
    /// <summary>Коммутационный или защитный аппарат на однолинейной схеме.</summary>
    public sealed class OneLineDevice
    {
        /// <summary>Вид: «breaker», «fuse», «disconnector» …; пусто — аппарата нет.</summary>
        public string Kind { get; set; } = "";
        public string Type { get; set; } = "";
        public double? NominalA { get; set; }
        /// <summary>Аппарат задан.</summary>
        public bool Present => Kind.Length > 0 || Type.Length > 0 || NominalA.HasValue;
    }

    /// <summary>Узел учёта отходящей линии.</summary>
    public sealed class OneLineMeter
    {
        /// <summary>Место установки; пусто — учёта нет.</summary>
        public string Place { get; set; } = "";
        /// <summary>Учёт через трансформаторы тока.</summary>
        public bool ViaCt { get; set; }
        public bool CtInCabinet { get; set; }
        public string CtRatio { get; set; } = "";
        public string CtClass { get; set; } = "";
        public int CtCount { get; set; } = 3;
        public string MeterType { get; set; } = "";
        /// <summary>Аппарат до счётчика и после него.</summary>
        public OneLineDevice Input { get; set; } = new OneLineDevice();
        public OneLineDevice After { get; set; } = new OneLineDevice();
        public string CabinetText { get; set; } = "";
        public string ControlCable { get; set; } = "";
        /// <summary>Головной кабель до шкафа учёта.</summary>
        public string HeadCable { get; set; } = "";
        public string HeadLaying { get; set; } = "";
        public double HeadLengthM { get; set; }
        public bool Present => Place.Length > 0 || MeterType.Length > 0 || ViaCt;
    }

    /// <summary>Отходящая линия РУ-0,4 кВ с аппаратами, кабелем и расчётными величинами.</summary>
    public sealed class OneLineFeeder
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>Секция шин: 1 или 2.</summary>
        public int Bus { get; set; } = 1;
        public OneLineDevice Switch { get; set; } = new OneLineDevice();
        public OneLineDevice Protection { get; set; } = new OneLineDevice();
        public double? TripA { get; set; }
        public double? InstantA { get; set; }
        public bool Unz { get; set; }
        public double? UnzA { get; set; }
        public OneLineMeter Meter { get; set; } = new OneLineMeter();
        public string Cable { get; set; } = "";
        public double LengthM { get; set; }
        public string Laying { get; set; } = "";
        public string TargetId { get; set; } = "";
        public string TargetName { get; set; } = "";
        public bool TargetGround { get; set; }
        public int? TargetInput { get; set; }
        public string ReserveName { get; set; } = "";
        /// <summary>Почему линия не посчитана; пусто — посчитана.</summary>
        public string NoCalc { get; set; } = "";
        // Расчёт: нормальный и послеаварийный режимы.
        public double? Kw { get; set; }
        public double? CosPhi { get; set; }
        public double? CurrentA { get; set; }
        public double? DeltaUPercent { get; set; }
        public double? Ik1A { get; set; }
        public double? KwEmergency { get; set; }
        public double? CurrentEmergencyA { get; set; }
        public double? DeltaUEmergencyPercent { get; set; }
    }

    /// <summary>Силовой трансформатор с вводным аппаратом.</summary>
    public sealed class OneLineTransformer
    {
        public string Designation { get; set; } = "";
        public string Type { get; set; } = "";
        public double? SnKva { get; set; }
        public string Connection { get; set; } = "";
        public OneLineDevice Input { get; set; } = new OneLineDevice();
        public OneLineDevice Protection { get; set; } = new OneLineDevice();
    }

    /// <summary>Исходные данные однолинейной схемы ТП.</summary>
    public sealed class OneLineModel
    {
        public string TpId { get; set; } = "";
        public string TpName { get; set; } = "";
        public string VoltageLabel { get; set; } = "";
        /// <summary>Связывать линии одного потребителя на схеме.</summary>
        public bool PairLinks { get; set; }
        public List<OneLineTransformer> Transformers { get; } = new List<OneLineTransformer>();
        /// <summary>Секционный аппарат (при двух трансформаторах).</summary>
        public OneLineDevice Coupler { get; set; } = new OneLineDevice();
        public List<OneLineFeeder> Feeders { get; } = new List<OneLineFeeder>();
        public List<string> Notes { get; } = new List<string>();
    }

    /// <summary>Размеры условных обозначений и текста схемы, мм.</summary>
    public sealed class OneLineRules
    {
        public double TextH { get; set; } = 2.5;
        public double RowH { get; set; } = 8;
        public double CircleMm { get; set; } = 10;
        public double PinH { get; set; } = 5;
        /// <summary>Шаг колонок отходящих линий.</summary>
        public double DeviceSlot { get; set; } = 25;
        public double TransformerSlot { get; set; } = 40;
        public double CtSlot { get; set; } = 12;
        public double CtLeadX { get; set; } = 6;
        /// <summary>Прочие размеры по имени.</summary>
        public Dictionary<string, double> Values { get; } = new Dictionary<string, double>(StringComparer.Ordinal);

        public double Value(string name, double fallback) => Values.TryGetValue(name, out var v) ? v : fallback;

        /// <summary>Правила из словаря размеров: известные имена задают свойства, прочие остаются в <see cref="Values"/>.</summary>
        public static OneLineRules From(IReadOnlyDictionary<string, double> sizes)
        {
            var r = new OneLineRules();
            foreach (var (k, v) in sizes)
            {
                r.Values[k] = v;
                switch (k)
                {
                    case nameof(TextH): r.TextH = v; break;
                    case nameof(RowH): r.RowH = v; break;
                    case nameof(CircleMm): r.CircleMm = v; break;
                    case nameof(PinH): r.PinH = v; break;
                    case nameof(DeviceSlot): r.DeviceSlot = v; break;
                    case nameof(TransformerSlot): r.TransformerSlot = v; break;
                    case nameof(CtSlot): r.CtSlot = v; break;
                    case nameof(CtLeadX): r.CtLeadX = v; break;
                }
            }
            return r;
        }
    }

    /// <summary>Условное обозначение (блок) на схеме.</summary>
    public sealed class OneLineElement
    {
        /// <summary>Назначение: «transformer», «bus», «device», «meter», «cable» …</summary>
        public string Role { get; set; } = "";
        /// <summary>Имя условного обозначения.</summary>
        public string Symbol { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public double Scale { get; set; } = 1;
        public string Layer { get; set; } = "";
        /// <summary>Сторона подписей: 1 — справа, −1 — слева.</summary>
        public int LabelSide { get; set; } = 1;
        /// <summary>Файл блока обозначения; пусто — блок по имени <see cref="Symbol"/>.</summary>
        public string Template { get; set; } = "";
        /// <summary>Динамические параметры блока.</summary>
        public Dictionary<string, double> Dyn { get; } = new Dictionary<string, double>(StringComparer.Ordinal);
        /// <summary>Данные обозначения (ключ — значение), записываемые вместе с ним.</summary>
        public Dictionary<string, string> DataValues { get; } = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>Подписи обозначения по тегам.</summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    /// <summary>Линия (провод, шина, рамка) на схеме.</summary>
    public sealed class OneLineWire
    {
        public string Style { get; set; } = "";
        public bool Closed { get; set; }
        public List<(double X, double Y)> Points { get; } = new List<(double X, double Y)>();
    }

    /// <summary>Надпись на схеме.</summary>
    public sealed class OneLineText
    {
        public string Role { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public string Text { get; set; } = "";
        /// <summary>«left», «center» или «right».</summary>
        public string Align { get; set; } = "left";
        public double Scale { get; set; } = 1;
        public double RotationDeg { get; set; }
        /// <summary>Цвет (номер ACI); 0 — по слою.</summary>
        public int Color { get; set; }
    }

    /// <summary>Таблица на схеме: ширины колонок, строки (первые <see cref="HeadRows"/> — шапка) и примечания.</summary>
    public sealed class OneLineTable
    {
        public string Role { get; set; } = "";
        public string Title { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public int HeadRows { get; set; }
        public List<double> Widths { get; } = new List<double>();
        /// <summary>Колонки с выравниванием по левому краю.</summary>
        public List<int> Left { get; } = new List<int>();
        public List<string[]> Rows { get; } = new List<string[]>();
        /// <summary>Поля ячеек, мм; null — по стилю таблицы.</summary>
        public double? Margin { get; set; }
        /// <summary>Объединения ячеек строки: строка, первая и последняя колонки.</summary>
        public List<(int Row, int First, int Last)> Merges { get; } = new List<(int Row, int First, int Last)>();
        public List<double> RowHeights { get; } = new List<double>();
        /// <summary>Множитель высоты текста строки и отдельных ячеек (строка, колонка).</summary>
        public List<double> RowTextScale { get; } = new List<double>();
        public Dictionary<(int Row, int Col), double> CellTextScale { get; } = new Dictionary<(int Row, int Col), double>();
        public List<string> Notes { get; } = new List<string>();
    }

    /// <summary>Готовая однолинейная схема: обозначения, линии, надписи, таблицы.</summary>
    public sealed class OneLineDrawing
    {
        public List<OneLineElement> Elements { get; } = new List<OneLineElement>();
        public List<OneLineWire> Wires { get; } = new List<OneLineWire>();
        public List<OneLineText> Texts { get; } = new List<OneLineText>();
        public List<OneLineTable> Tables { get; } = new List<OneLineTable>();
        public List<string> Notes { get; } = new List<string>();
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
