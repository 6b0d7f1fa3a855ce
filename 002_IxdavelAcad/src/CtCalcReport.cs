using System.Collections.Generic;
using App.Text;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

/// <summary>Результат проверки выбора трансформатора тока: вердикт и всё,
/// из чего он следует, — для отчёта в текстовом окне.</summary>
public sealed class CtCalcReport
{
    public CtCheckState VerdictState;
    /// <summary>
    /// Subtitle and Verdict start from the same default text until a check fills them in.
    /// </summary>
    public string Subtitle = StringTable.GetString30();
    public string Verdict = StringTable.GetString30();
    /// <summary>
    /// The lists start empty, never null.
    /// </summary>
    public List<(string Group, string Title, string Value)> Inputs = new();
    public List<CtCheckLine> Lines = new();
    public List<string> Notes = new();
}
