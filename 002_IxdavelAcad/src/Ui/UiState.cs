using System;
using System.IO;
using System.Linq;
using Obvovio.Core.Support;
using Obvovio.Ui;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Состояние интерфейса палитр: режим обучения (общий с Obvovio.Ui.TrainingMode) и раскрытые шаги.
/// </summary>
public static class UiState
{
    /// <summary>Режим обучения; запись оповещает подписчиков TrainingChanged.</summary>
    public static bool Training
    {
        get => TrainingMode.Enabled;
        set => TrainingMode.Enabled = value;
    }

    /// <summary>Смена режима обучения.</summary>
    public static event Action TrainingChanged
    {
        add => TrainingMode.Changed += value;
        remove => TrainingMode.Changed -= value;
    }

    private static string StepsFile(string key) => "steps" + key + ".txt";

    /// <summary>
    /// Раскрытые шаги палитры по порядку: ровно count значений; чего нет в файле, то раскрыто
    /// только у первого шага.
    /// </summary>
    public static bool[] ReadSteps(int count, string key)
    {
        var text = ModuleData.Read(StepsFile(key));
        var res = new bool[count];
        for (int i = 0; i < count; i++)
            res[i] = i < text.Length ? text[i] == '1' : i == 0;
        return res;
    }

    /// <summary>Запоминает раскрытые шаги палитры в данных модуля.</summary>
    public static void WriteSteps(bool[] states, string key)
    {
        try
        {
            Directory.CreateDirectory(ModuleData.Folder);
            File.WriteAllText(Path.Combine(ModuleData.Folder, StepsFile(key)),
                new string(states.Select(s => s ? '1' : '0').ToArray()));
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
