using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>Типы прокладки — ОДНО определение для редактора кабеля на маршруте, FIO-контракта
/// и калькулятора.</summary>
public static class LayingKinds
{
    public const string Ground = "ground";
    public const string Pipe = "pipe";
    public const string Air = "air";
    public const string Bundle = "bundle";
    public const string Closed = "closed";
    public const string Floor = "floor";

    /// <summary>
    /// Order here differs from the declaration order above; anything that enumerates All sees
    /// Closed and Floor before Air and Bundle.
    /// </summary>
    public static readonly string[] All = { Ground, Pipe, Closed, Floor, Air, Bundle };

    /// <summary>
    /// Any unknown, empty or null kind falls back to Ground, so Resolve never carries an
    /// unrecognised kind forward.
    /// </summary>
    public static string Normalize(string? kind) =>
        kind is Pipe or Air or Bundle or Closed or Floor ? kind : Ground;

    /// <summary>Самостоятельная линия в земле — идёт строкой «трасса линии» РПСО 146.</summary>
    public static bool InEarth(string? kind) => kind is Ground or Pipe;

    /// <summary>В трубе — идёт к траншее под трубы.</summary>
    public static bool InPipe(string? kind) => kind is Pipe or Closed;

    public static string Title(string? kind) => kind switch
    {
        Pipe => "В трубе",
        Closed => "В закрытой трубе",
        Air => "Открыто",
        Bundle => "Пучком",
        Floor => "По полу",
        _ => "В земле"
    };

    /// <summary>
    /// Labels differ from Title: Pipe reads as closed in earth, and the default Ground reads as
    /// open in earth.
    /// </summary>
    public static string Full(string? kind) => kind switch
    {
        Closed => "Закрыто, в трубе",
        Pipe => "Закрыто, в земле",
        Air => "Открыто, по воздуху",
        Bundle => "Пучком",
        Floor => "По полу",
        _ => "Открыто, в земле"
    };
}

/// <summary>Отрезок трассы ОДНОЙ прокладки: одна линия — разная прокладка по участкам.
/// Добавить/убрать/сместить/сменить тип — могут соседи, поэтому классификация после правки
/// всей линии заново (<see cref="Resolve"/>).</summary>
public sealed class LayingSpan
{
    public double FromM { get; set; }
    public double ToM { get; set; }
    public string Kind { get; set; } = LayingKinds.Ground;
    public int BundleCount { get; set; } = 1;
    public bool SingleLayer { get; set; }
    public string Pipe { get; set; } = "";
    public string Closed { get; set; } = "";
    public int Reserve { get; set; } = -1;
    public string Transport { get; set; } = "";
    public double ManualA { get; set; }
    public double? FloorC { get; set; }
    public bool NoSign { get; set; }

    /// <summary>
    /// Clamped at zero, so a span with ToM below FromM counts as length 0 rather than negative.
    /// </summary>
    public double Length => Math.Max(0, ToM - FromM);

    /// <summary>Отрезки линии → сплошное покрытие с прокладкой каждого метра. Склеивает соседние
    /// с одинаковой прокладкой, зеркалит границы и обрезает за концами. Инвариант: после
    /// <see cref="Resolve"/> пересечений и щелей нет.</summary>
    public static List<LayingSpan> Resolve(double lengthM, IEnumerable<LayingSpan> marks)
    {
        // Works on copies, so the caller's marks are not mutated; ends are swapped if reversed and
        // clamped to 0..lengthM, e.g. a mark 120..80 on a 100 m line becomes 80..100.
        var clean = marks.Select(m => new LayingSpan
        {
            FromM = Math.Max(0, Math.Min(lengthM, Math.Min(m.FromM, m.ToM))),
            ToM = Math.Max(0, Math.Min(lengthM, Math.Max(m.FromM, m.ToM))),
            Kind = LayingKinds.Normalize(m.Kind),
            BundleCount = m.BundleCount,
            SingleLayer = m.SingleLayer,
            Pipe = m.Pipe,
            Closed = m.Closed,
            Reserve = m.Reserve,
            Transport = m.Transport,
            ManualA = m.ManualA,
            FloorC = m.FloorC,
            NoSign = m.NoSign,
            CablesOverride = m.CablesOverride
        }).ToList();

        // The line ends are always boundaries, so the result covers the whole 0..lengthM even
        // where no mark exists; a negative length collapses to a single boundary 0 and yields an
        // empty list.
        var bounds = new SortedSet<double> { 0, Math.Max(0, lengthM) };
        foreach (var m in clean) { bounds.Add(m.FromM); bounds.Add(m.ToM); }

        var nodes = bounds.ToList();
        var result = new List<LayingSpan>();
        for (var i = 0; i < nodes.Count - 1; i++)
        {
            var from = nodes[i];
            var to = nodes[i + 1];
            // Slices under 5 mm are dropped entirely, so their metres are not assigned to any span
            // and a tiny gap can appear between neighbours.
            if (to - from < 0.005) continue; // осколки границ — не отрезки
            // Midpoint sampling avoids ambiguity at shared boundaries where one mark ends and
            // another starts.
            var mid = (from + to) / 2;
            // LastOrDefault makes a later mark win over an earlier overlapping one; uncovered
            // slices get Ground defaults.
            var cover = clean.LastOrDefault(m => m.FromM <= mid && mid <= m.ToM);
            var span = new LayingSpan
            {
                FromM = from,
                ToM = to,
                Kind = cover?.Kind ?? LayingKinds.Ground,
                BundleCount = cover?.BundleCount ?? 1,
                SingleLayer = cover?.SingleLayer ?? false,
                Pipe = cover?.Pipe ?? "",
                Closed = cover?.Closed ?? "",
                Reserve = cover?.Reserve ?? -1,
                Transport = cover?.Transport ?? "",
                ManualA = cover?.ManualA ?? 0,
                FloorC = cover?.FloorC,
                NoSign = cover?.NoSign ?? false,
                CablesOverride = cover?.CablesOverride
            };
            var last = result.Count > 0 ? result[result.Count - 1] : null;
            // All attributes except Reserve must match for a merge; a merged span keeps the first
            // slice's Reserve.
            if (last != null && last.Kind == span.Kind && last.Pipe == span.Pipe
                && last.Closed == span.Closed && last.Transport == span.Transport
                && Math.Abs(last.ManualA - span.ManualA) < 1e-9 && last.FloorC == span.FloorC
                && last.NoSign == span.NoSign && last.CablesOverride == span.CablesOverride
                // Пучок склеиваем ТОЛЬКО при том же числе жил — Ркон считается по длине жилы
                // (порог 300 м), а ЦП ведёт каждый пучок отдельным монтажом; иначе расчёт
                // потеряет линию на 295–304 м.
                && (span.Kind != LayingKinds.Bundle
                    || (last.BundleCount == span.BundleCount && last.SingleLayer == span.SingleLayer)))
            {
                // Extends the previous span in place instead of adding, which keeps neighbours
                // with identical laying as one span.
                last.ToM = to;
                continue;
            }
            result.Add(span);
        }
        return result;
    }

    /// <summary>Number of cables on the span when it is set by hand; null when none is set.</summary>
    public int? CablesOverride { get; set; }
}

/// <summary>Условия прокладки ДЛИНЫ — для счёта длиннее и токовой нагрузки (РД 34.20.185)
/// свои, не для изображения линии.</summary>
public sealed class LayingCondition
{
    public double FromM { get; set; }
    public double ToM { get; set; }
    public string Where { get; set; } = "";
    public AmpacityRequest Request { get; set; } = new();
    public double Length => Math.Max(0, ToM - FromM);
}

public sealed class AmpacityRequest
{
    public bool Xlpe { get; set; }
    public string Material { get; set; } = "Cu";
    public int Cores { get; set; } = 4;
    public double SectionMm2 { get; set; }
    public bool SingleLayer { get; set; }
    public bool ReducedNeutral { get; set; }
    public string Doc { get; set; } = "ppke";
    public string Laying { get; set; } = LayingKinds.Ground;
    public int NearbyCount { get; set; } = 1;
    public int ClearMm { get; set; } = 100;
    public string Soil { get; set; } = "";
    public int BundleCount { get; set; } = 1;
    public double ManualA { get; set; }
    public double? FloorC { get; set; }
}

public sealed class AmpacityAnswer
{
    public double? TableA { get; set; }
    public double Kt { get; set; } = 1;
    /// <summary>null — для воздуха/пучка/по полу РД 34.20.185 группы не считают (Kg≈1).</summary>
    public double? Kgroup { get; set; } = 1;
    public double Ksoil { get; set; } = 1;
    public double Kcores { get; set; } = 1;
    public double? AllowedA { get; set; }
    public string Basis { get; set; } = "";
    public string? NoData { get; set; }
}
