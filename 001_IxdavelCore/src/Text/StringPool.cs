namespace Ixdavel.Core.Text
{
    /// <summary>
    /// Тексты по умолчанию для результатов расчёта. Сами тексты скрыты (см. README, «Hidden strings»):
    /// каждый член возвращает пустую строку.
    /// </summary>
    public static class StringPool
    {
        public static string DefaultText() => "";

        public static string DefaultSegmentMethod() => "";

        public static string DefaultLineKind() => "";
    }
}
