using System;
using System.Windows;
using App.Text;

namespace AcadTools;

/// <summary>The dark theme's resource dictionary, loaded once.</summary>
internal static class ThemeResources
{
    static ResourceDictionary? _dark;

    /// <summary>
    /// The dictionary is created on first request and the same instance is returned after.
    /// </summary>
    public static ResourceDictionary GetDarkTheme() => _dark ??= new() { Source = new(StringTable.Text765(), UriKind.Relative) };
}
