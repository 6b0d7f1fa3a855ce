namespace Ixdavel.Core.Calc
{
    /// <summary>Итог проверки.</summary>
    public enum CheckStatus
    {
        /// <summary>Проверка пройдена.</summary>
        Ok = 0,
        /// <summary>Не проходит.</summary>
        Fail,
        /// <summary>Нет данных для проверки.</summary>
        NoData,
        /// <summary>Справочно.</summary>
        Info,
        /// <summary>Внимание.</summary>
        Warning,

        Pass = Ok,
        Out = Fail,
        Exceeds = Fail,
        Failed = Fail,
        NotOk = Fail,
        Missing = NoData,
        Warn = Warning,
        Attention = Warning,
    }

    /// <summary>Строка проверки: что проверено, значение, требование, итог и источник.</summary>
    public sealed class CheckLine
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string Limit { get; set; } = "";
        public CheckStatus Status { get; set; } = CheckStatus.NoData;
        public string Source { get; set; } = "";
    }
}
