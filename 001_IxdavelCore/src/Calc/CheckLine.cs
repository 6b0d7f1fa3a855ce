namespace Ixdavel.Core.Calc
{
    /// <summary>Итог проверки.</summary>
    public enum CheckStatus
    {
        /// <summary>Проверка пройдена.</summary>
        Ok = 0,
        /// <summary>Не проходит.</summary>
        Fail = 1,
        /// <summary>Нет данных для проверки.</summary>
        NoData = 2,
        /// <summary>Справочно.</summary>
        Info = 3,
        /// <summary>Внимание.</summary>
        Warning = 4,
        /// <summary>Проверка относится к отдельному объекту (вне общего итога).</summary>
        Separate = 5,
        /// <summary>Нет источника нормы.</summary>
        NotSource = 6,

        Pass = Ok,
        Out = Fail,
        Exceeds = Fail,
        Failed = Fail,
        NotOk = Fail,
        Error = Fail,
        Fault = Fail,
        No = Fail,
        Mismatch = Fail,
        Missing = NoData,
        Empty = NoData,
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
        /// <summary>Метка узла, к которому относится проверка.</summary>
        public string ToTag { get; set; } = "";

        /// <summary>Итог словами.</summary>
        public string StatusText => Status switch
        {
            CheckStatus.Ok => "Соответствует",
            CheckStatus.Fail => "Не соответствует",
            CheckStatus.Info => "Справочно",
            CheckStatus.Warning => "Внимание",
            _ => "Нет данных",
        };
    }
}
