/*
 * Groups pipe runs under one closed crossing and computes its display values on each read: lengths
 * from the first run, cable and pipe counts, joined pipe and line names, and a numbered title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public sealed class ClosedGroup
{
    public int Number { get; set; }
    public double LengthM => Runs.Count > 0 ? Runs[0].LengthM : 0;
    public double DocLengthM => Runs.Count > 0 ? Runs[0].DocLengthM : 0;
    /// <summary>
    /// A run counts as present when it is on the same line and starts within 0.01 of a stored run.
    /// </summary>
    public bool Has(CableLayout.PipeRun run) =>
        Runs.Any(b => b.Line.Id == run.Line.Id && Math.Abs(b.FromM - run.FromM) < 0.01);
    public int Cables => Runs.Sum(b => b.Count);
    /// <summary>
    /// A negative reserve adds nothing, so 3 cables with reserve -1 give 3 pipes.
    /// </summary>
    public int Pipes => Cables + Math.Max(0, Data.Reserve);
    public string PipeText => string.Join("+", Runs.Select(b => b.Choice.Pipe?.Key ?? "?")
                                                   .Distinct());
    public string Lines => string.Join("+", Runs.Select(b => b.Line.Name).Distinct());
    public string Title => (Data.Method == Ixdavel.Core.Kl.ClosedMethods.Gnb ? "Перетин" : "Засвітло")
                         + " № " + Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public string Key { get; set; } = "";
    public Ixdavel.Core.Kl.ClosedCrossing Data { get; set; } = new();
    public List<CableLayout.PipeRun> Runs { get; } = new();
}
