/*
 * Resource dictionary that, wherever it is merged, replaces the system brushes for an unfocused
 * selection and its text with fixed frozen colours: a mostly transparent blue fill (alpha 0x2A)
 * and a light grey foreground.
 */
using System.Windows;
using System.Windows.Media;

namespace Obvovio.Ui.Controls
{
    public sealed class InactiveSelectionBrushes : ResourceDictionary
    {
        public InactiveSelectionBrushes()
        {
            // Если ключ неактивного выделения совпадает с ControlBrushKey — ничего не переопределяем.
            if (Equals(SystemColors.InactiveSelectionHighlightBrushKey, SystemColors.ControlBrushKey))
                return;

            this[SystemColors.InactiveSelectionHighlightBrushKey] =
                F(Color.FromArgb(0x2A, 0x4C, 0x8D, 0xFF));
            this[SystemColors.InactiveSelectionHighlightTextBrushKey] =
                F(Color.FromRgb(0xE6, 0xE9, 0xEE));
        }

        /// <summary>
        /// Frozen so that one immutable brush serves every element that uses the key.
        /// </summary>
        private static SolidColorBrush F(Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            return b;
        }
    }
}
