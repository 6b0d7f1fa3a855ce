namespace Ixdavel.Core.Calc
{
    /// <summary>Способ смены сечений в варианте оптимизации.</summary>
    public enum SectionChangeMode
    {
        /// <summary>Стандартные сечения по участкам.</summary>
        Standard,
        /// <summary>Сочетание сечений (смена сечения по длине линии).</summary>
        Combined,
    }
}
