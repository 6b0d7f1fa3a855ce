namespace Ixdavel.Core.Loads
{
    /// <summary>Очерёдность потребителя (<see cref="Consumer.Stage"/>).</summary>
    public static class Periods
    {
        /// <summary>Существующий.</summary>
        public const string Existing = "existing";
        /// <summary>Новый, строящийся.</summary>
        public const string New = "new";
        /// <summary>Вне очерёдности: рост нагрузки относится только к нему.</summary>
        public const string NonStage = "nonstage";
    }
}
