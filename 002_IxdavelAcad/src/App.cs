using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Core.Licensing;

namespace Ixdavel.Acad;

/// <summary>
/// Точка входа надстройки (App.Start.cs) и общие мелочи для всех команд: вывод, числа, пути.
/// </summary>
public partial class App
{
    /// <summary>Русские правила чисел и дат.</summary>
    public static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Разделитель перечня в сообщениях.</summary>
    public const string Separator = "; ";

    /// <summary>Папка надстройки: там, где лежит её сборка, со справочниками рядом.</summary>
    public static string RootDir => Path.GetDirectoryName(typeof(App).Assembly.Location) ?? "";

    /// <summary>Папка справочников.</summary>
    public static string ReferenceDir => Path.Combine(RootDir, StringTable.GetString190());

    /// <summary>Заголовок окон: модуль и версия.</summary>
    public static string Version => LicenseManager.VersionText;

    /// <summary>Класс (DXF) объектов, на которых надстройка хранит свои данные.</summary>
    public static string NzEntity => StringTable.fn();

    /// <summary>Подстанция, выбранная в палитре; пока не выбрана - пустой идентификатор.</summary>
    public static ObjectId SelectedTpId { get; set; } = ObjectId.Null;

    /// <summary>
    /// Без окна AutoCAD (консольный AutoCAD, сценарии, проверки) окна не показываются,
    /// сообщения идут в строку команд. Окно есть только у процесса acad.
    /// </summary>
    public static bool IsConsole { get; } =
        !string.Equals(Process.GetCurrentProcess().ProcessName, "acad", StringComparison.OrdinalIgnoreCase);

    /// <summary>Сообщение в строку команд активного чертежа (без чертежа - в консоль).</summary>
    public static void Message(string text)
    {
        var editor = Application.DocumentManager.MdiActiveDocument?.Editor;
        if (editor != null) editor.WriteMessage("\n" + text);
        else Console.WriteLine(text);
    }

    /// <summary>Вопрос «да/нет»; в консоли вопрос печатается и принимается ответ «да».</summary>
    public static bool Confirm(string question, string title, bool showCancel = true)
    {
        if (IsConsole)
        {
            Message(title + ": " + question);
            return true;
        }
        return Ask(question, title, showCancel);
    }

    /// <summary>Окно вопроса отдельно: WPF грузится, только когда окно действительно нужно.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool Ask(string question, string title, bool showCancel) =>
        System.Windows.MessageBox.Show(question, title,
            showCancel ? System.Windows.MessageBoxButton.YesNoCancel : System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;

    /// <summary>Число по-русски в заданном формате.</summary>
    public static string Num(double value, string format = "0.##") => value.ToString(format, Ru);

    /// <summary>Координата чертежа для сообщений.</summary>
    public static string Coord(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Количество в спецификации: штуки и комплекты - целым числом (дробное округляется вверх),
    /// остальное - до сотых.
    /// </summary>
    public static string Qty(double qty, string unit)
    {
        var u = (unit ?? "").Trim().TrimEnd('.').ToLower(Ru);
        if (u == "шт" || u == "компл" || u == "к-т" || u == "комплект")
            return Math.Ceiling(qty - 1e-9).ToString("0", Ru);
        return qty.ToString("0.##", Ru);
    }

    /// <summary>Дескриптор объекта, если он жив; иначе пустая строка.</summary>
    public static string HandleOf(Transaction tr, ObjectId id)
    {
        if (id.IsNull || id.IsErased) return "";
        return tr.GetObject(id, OpenMode.ForRead, false) is DBObject obj ? obj.Handle.ToString() : "";
    }

    /// <summary>Полный путь к картинке листа каталога из справочника, если она есть.</summary>
    public static string SheetPath(string pageImage)
    {
        if (string.IsNullOrEmpty(pageImage)) return null;
        try
        {
            var path = Path.Combine(ReferenceDir, pageImage);
            return File.Exists(path) ? path : null;
        }
        catch (ArgumentException) { return null; }
    }
}
