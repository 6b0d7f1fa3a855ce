using System;
using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>Точка трассы (x, y)</summary>
public readonly struct RoutePoint
{
    public RoutePoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }
}

/// <summary>Участок трассы вблизи другого объекта: начало и конец вдоль трассы,
///  наименьший и наибольший зазор; длина участка — разность конца и начала (не меньше 0)</summary>
public sealed class NearRun
{
    public double FromM { get; set; }
    public double ToM { get; set; }
    public double MinGapM { get; set; }
    public double MaxGapM { get; set; }

    /// <summary>
    /// Reversed ends give a length of 0 rather than a negative value.
    /// </summary>
    public double Length => Math.Max(0, ToM - FromM);
}
