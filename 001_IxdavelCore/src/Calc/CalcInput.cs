using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Calc
{
    /// <summary>Исходные данные расчёта одной линии: узлы дерева от шин, режим, аппарат защиты.</summary>
    public sealed class CalcInput
    {
        public string LineName { get; set; } = "";
        public string LineKey { get; set; } = "";
        /// <summary>Ид. источника (шин ТП).</summary>
        public string SourceId { get; set; } = "";
        /// <summary>
        /// Копия линии, в которой узлы из <paramref name="sections"/> (по id) получают заданное сечение;
        /// пустой словарь оставляет сечения узлов. Исходная линия не меняется.
        /// </summary>
        public CalcInput WithSections(Dictionary<string, int> sections)
        {
            var copy = new CalcInput();
            foreach (var p in typeof(CalcInput).GetProperties())
                if (p.CanWrite && p.GetIndexParameters().Length == 0) p.SetValue(copy, p.GetValue(this));
            copy.Notes.AddRange(Notes);
            foreach (var n in Nodes)
                copy.Nodes.Add(sections != null && sections.TryGetValue(n.Id, out int sec) ? n.WithSection(sec) : n.WithSection(n.Section));
            return copy;
        }

        /// <summary>То же, что <see cref="SourceId"/>.</summary>
        public string Source { get => SourceId; set => SourceId = value; }
        /// <summary>Вид линии (питающая, полная …).</summary>
        public string Kind { get; set; } = "";
        public string IdleText { get; set; } = "";
        public string IdleNote { get; set; } = "";
        public int BusSection { get; set; } = 1;
        public bool PostEmergency { get; set; }
        public string ReserveName { get; set; } = "";

        /// <summary>Узлы; первый — шины источника, у остальных задан <see cref="CalcNode.ParentId"/>.</summary>
        public List<CalcNode> Nodes { get; } = new List<CalcNode>();
        /// <summary>Допущения, добавляемые к результату.</summary>
        public List<string> Notes { get; } = new List<string>();

        /// <summary>Способ расчёта нагрузок.</summary>
        public string Method { get; set; } = "";
        public double GrowthPercent { get; set; }
        public TransformerInfo Transformer { get; set; }

        /// <summary>Температура провода для потерь напряжения и для тока КЗ, °C.</summary>
        public double DeltaUTempC { get; set; } = 20;
        public double ShortCircuitTempC { get; set; } = 20;

        /// <summary>Предел потерь напряжения, %; null — по справочнику.</summary>
        public double? LossLimitPercent { get; set; }
        public string LossLimitSource { get; set; }

        // Провод освещения.
        public int LightWireSection { get; set; }
        public double LightLimitPercent { get; set; }
        public string LightLimitSource { get; set; } = "";

        // Аппарат защиты линии.
        public string ApparatusType { get; set; } = "";
        public double? NominalA { get; set; }
        /// <summary>Ток срабатывания расцепителя, если задан; иначе номинальный ток.</summary>
        public double? TripA { get; set; }
        /// <summary>Характеристика расцепителя (B, C, D …).</summary>
        public string Curve { get; set; } = "";
        public double? InstantaneousA { get; set; }
        /// <summary>Ток мгновенного расцепления взят из каталога.</summary>
        public bool InstantFromCatalog { get; set; }
        /// <summary>Разброс тока мгновенного расцепления.</summary>
        public double? InstantSpread { get; set; }
        public MakerCurve MakerCurve { get; set; }
        /// <summary>Аппарат — предохранитель.</summary>
        public bool Fuse { get; set; }
        public bool IsFuse => Fuse;

        // Устройство защиты от замыканий на землю (УНЗ).
        public bool Unz { get; set; }
        public double? UnzA { get; set; }
        public double? UnzK { get; set; }
        public double? UnzTimeS { get; set; }
    }

    /// <summary>Вид присоединения узла к родителю.</summary>
    public enum JointKind
    {
        None = 0,
        /// <summary>Ответвление от магистрали.</summary>
        Branch,
        /// <summary>Параллельная трасса.</summary>
        Parallel,
        /// <summary>Кабельная муфта (переход ВЛ—КЛ).</summary>
        Kl,
        /// <summary>Сварное (неразъёмное) соединение.</summary>
        Welded,
        /// <summary>То же, что <see cref="Branch"/>: отпайка.</summary>
        Tap = Branch,
    }

    /// <summary>Узел расчётного дерева: опора, щит или потребитель, с участком от родителя.</summary>
    public sealed class CalcNode
    {
        public string Id { get; set; } = "";
        /// <summary>Родительский узел; null у шин источника.</summary>
        public string ParentId { get; set; }
        public string Name { get; set; } = "";
        public string Tag { get; set; } = "";

        // Участок от родителя.
        public int Phases { get; set; } = 3;
        public double LengthM { get; set; }
        public int Section { get; set; }
        public string WireText { get; set; } = "";
        /// <summary>Данные провода участка; null — по сечению из справочника.</summary>
        public WireData Wire { get; set; }
        /// <summary>Почему данных провода нет.</summary>
        public string NoWireWhy { get; set; } = "";
        /// <summary>Провод задан и не пересчитывается (ввод, кабель к щиту).</summary>
        public bool FixedWire { get; set; }
        public JointKind Joint { get; set; }
        /// <summary>Наибольшее число пролётов до места присоединения (int.MaxValue — без ограничения).</summary>
        public int JointMaxSteps { get; set; } = int.MaxValue;
        /// <summary>Присоединение требует анкерной опоры.</summary>
        public bool JointNeedsAnchor { get; set; }
        /// <summary>Пролёт узла проверяется на допустимую длину по сечению.</summary>
        public bool CheckSpan { get; set; }

        /// <summary>Узел — ввод (отпайка к потребителю).</summary>
        public bool IsService { get; set; }
        public bool ServiceBranch { get; set; }
        /// <summary>Узел за коммутационным аппаратом: ид. узла, от которого он отключается.</summary>
        public string NodeSwitch { get; set; }
        /// <summary>Узлы, питаемые через контакты (в нагрузку шин не входят).</summary>
        public List<string> Contact { get; } = new List<string>();
        public bool Locked { get; set; }
        public bool OwnProtection { get; set; }
        public string Origin { get; set; } = "";

        /// <summary>Светильников в узле.</summary>
        public int LampsHere { get; set; }
        public List<Consumer> Consumers { get; } = new List<Consumer>();
        /// <summary>Коэффициент одновременности группы оборудования щита (null — не задан).</summary>
        public double? GroupKo { get; set; }
        /// <summary>Обоснование коэффициента группы.</summary>
        public string GroupKoSource { get; set; } = "";
        /// <summary>Нагрузка щита уже включает нагрузку присоединённых к нему ветвей.</summary>
        public bool LoadCoversChildren { get; set; }
        /// <summary>Копия узла с сечением <paramref name="section"/>; провод другого сечения сбрасывается, чтобы взять его по таблице.</summary>
        public CalcNode WithSection(int section)
        {
            var c = (CalcNode)MemberwiseClone();
            if (c.Section != section)
            {
                c.Section = section;
                if (c.Wire != null && c.Wire.Section != section) c.Wire = null;
            }
            return c;
        }

        /// <summary>Число потребителей узла (наборы по их количеству).</summary>
        public int People => Consumers.Sum(c => c.Count);
        /// <summary>Отходящие вводы с их кабелями.</summary>
        public List<ServicePart> Parts { get; } = new List<ServicePart>();
    }

    /// <summary>Ввод от узла: кабель и потребители на нём.</summary>
    public sealed class ServicePart
    {
        public string Name { get; set; } = "";
        public int Phases { get; set; } = 1;
        public double LengthM { get; set; }
        public int Section { get; set; }
        public List<Consumer> Consumers { get; } = new List<Consumer>();
        /// <summary>Нагрузки, вычитаемые из нагрузки ввода.</summary>
        public List<Consumer> Minus { get; } = new List<Consumer>();
    }
}
