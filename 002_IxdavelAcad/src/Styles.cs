using App.Text;

namespace Ixdavel.Acad;

/// <summary>Оформление выносок установок на опорах.</summary>
public static class Styles
{
    /// <summary>Перенос строки в тексте выноски.</summary>
    public static string LineBreak => StringTable.LineBreak();

    /// <summary>Подпись заземляющего устройства опоры в группе собственных установок.</summary>
    public const string GroundingSelfCaption = "Повторное заземление";

    public static class Layers
    {
        /// <summary>Слой выносок установок.</summary>
        public const string InstallLabels = "NZ_УСТАНОВКИ";
    }
}

/// <summary>Пометки установок на опоре (<see cref="PoleInstallation.Note"/>).</summary>
public static class NzNotes
{
    /// <summary>Заземляющее устройство опоры.</summary>
    public const string GroundingDevice = "ground";
}

/// <summary>Ключи данных выносок, расставленных вручную.</summary>
public static class Housekeeper
{
    /// <summary>Выноска оставлена на месте пользователем: при пересчёте не переносится.</summary>
    public const string Resident = "resident";
}
