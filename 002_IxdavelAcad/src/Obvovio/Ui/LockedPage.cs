/*
 * Builds a scrollable page for a locked section. From top to bottom it shows an icon, a heading
 * with the section title, an extra description when there is one, the lock reason in the danger
 * colour, an access or licence message and the action buttons. Every text and action is taken from
 * `Sections` using the same section key. "Открыть ключ" always appears. The request button and its
 * message depend on `Sections.CanRequest`.
 */
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Obvovio.Core.Support;
using Obvovio.Ui.Controls;

namespace Obvovio.Ui;

/// <summary>
/// Страница закрытого раздела: что это за раздел, почему закрыт
/// и кнопки «открыть ключ» / «запросить».
/// </summary>
public sealed class LockedPage : ScrollViewer {
    public LockedPage(string section) {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        // With horizontal scrolling off, the content is held to the viewer's width, so the
        // wrapping text blocks break into lines.
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Focusable = false;

        var panel = new StackPanel { Margin = new Thickness(14) };
        var ico = new Ico { Kind = "C", Size = 28,
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 8) };
        // A resource reference makes the colour follow whatever "A.Danger" resolves to, including
        // later theme changes.
        ico.SetResourceReference(Ico.ForegroundProperty, "A.Danger");
        panel.Children.Add(ico);
        panel.Children.Add(new TextBlock {
            Text = "Доступно с: " + Sections.Title(section) + StringTable.Text827(),
            FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });

        // Описание уже в заголовке (Title/Description совпадают), повтор
        // показываем только если он различается
        var desc = Sections.Description(section);
        // Shows only the part of the description after the title. For title "X" and description "X
        // — more", the extra line is "more".
        if (desc != Sections.Title(section))
            panel.Children.Add(Body(
                desc[Sections.Title(section).Length..].TrimStart(' ', '—')));
        ((TextBlock)panel.Children[^1]).Margin = new Thickness(0, 0, 0, 8);

        // Что именно закрывает эту страницу
        string reason = Sections.LockReason(section);
        if (reason.Length > 0) {
            var why = new TextBlock { Text = reason,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 10) };
            why.SetResourceReference(TextBlock.ForegroundProperty, "A.Danger");
            panel.Children.Add(why);
        }

        // The same flag chooses the access-list message rather than the licence message, and it
        // adds the request button.
        bool request = Sections.CanRequest(section);
        panel.Children.Add(Body(request
            ? "Такого пункта нет на твоём листе доступа."
            : "У тебя нет лицензии на этот функциональный раздел."));
        panel.Children.Add(Body("Недоступно:на появляются сама, без перезапуска Revit."));

        var actions = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        var act = new Button { Content = "Открыть ключ",
            Margin = new Thickness(0, 0, 8, 6), MinWidth = 120,
            ToolTip = "Ввести и подписать ключ или лицензионный файл" };
        // The style applies only if the dark theme holds a Style under that key; otherwise the
        // default button look stays.
        if (UiTheme.Dark["P.ButtonPrimary"] is Style ks) act.Style = ks;
        act.Click += (_, _) => Sections.OpenKey(section);
        actions.Children.Add(act);
        if (request) {
            var req = new Button { Content = "Запросить лицензию",
                Margin = new Thickness(0, 0, 8, 6), MinWidth = 120,
                ToolTip = "Отправить запрос разработчику: «" + Sections.Description(section) + "»" };
            req.Click += (_, _) => Sections.Request(section);
            actions.Children.Add(req);
        }
        panel.Children.Add(actions);
        Content = panel;
    }

    /// <summary>
    /// Secondary text is smaller, wrapped and drawn in the theme hint colour.
    /// </summary>
    private static TextBlock Body(string text) {
        var b = new TextBlock {
            Text = text, FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8) };
        b.SetResourceReference(TextBlock.ForegroundProperty, "A.TextHint");
        return b;
    }
}
