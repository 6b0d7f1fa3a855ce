using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvovio.Core.Sheets
{
    /// <summary>Блок листа общих данных для компоновки: ключ, высота в мм,
    /// зазор перед блоком и признак «не отрывать от следующего» (KeepWithNext).</summary>
    public sealed class LayoutItem
    {
        public LayoutItem(string key, double height, double gapBefore = 0, bool keepWithNext = false)
        { Key = key; Height = height; GapBefore = gapBefore; KeepWithNext = keepWithNext; }
        public string Key { get; }
        public double Height { get; }
        public double GapBefore { get; }
        public bool KeepWithNext { get; }
    }

    /// <summary>Размещённый блок: индекс колонки, левый x, верх блока,
    /// высота. Низ блока = Top − Height.</summary>
    public sealed class PlacedItem
    {
        public PlacedItem(string key, int column, double x, double top, double height)
        { Key = key; Column = column; X = x; Top = top; Height = height; }
        public string Key { get; }
        public int Column { get; }
        public double X { get; }
        public double Top { get; }
        public double Height { get; }
    }

    public sealed class GeneralDataPlan
    {
        public GeneralDataPlan(SheetFormat format, int columns, IReadOnlyList<PlacedItem> items, bool fits)
        { Format = format; Columns = columns; Items = items; Fits = fits; }
        public SheetFormat Format { get; }
        public int Columns { get; }
        public IReadOnlyList<PlacedItem> Items { get; }
        public bool Fits { get; }
    }

    /// <summary>Компоновка листа общих данных без AutoCAD: колонки формата,
    /// порядок блоков, перенос в следующую колонку, выбор формата.</summary>
    public static class GeneralDataLayout
    {
        public const double ColumnWidth = 185.0;
        public const double MinGap = 3.5;          // минимальный межколоночный зазор, мм
        public const double Pad = 5.0;

        /// <summary>Форматы шириной от 420 мм по возрастанию площади.</summary>
        public static IReadOnlyList<SheetFormat> Formats { get; } =
            SheetFormats.All.Where(f => f.Width >= 420)
                            .OrderBy(f => f.Area).ToList();

        /// <summary>Число колонок шириной ColumnWidth с зазором не меньше MinGap
        /// между полем 20 мм слева и отступом Pad справа.</summary>
        public static int ColumnCount(SheetFormat f)
        {
            // Space between the 20 mm left margin and the right Pad. Example: width 420 gives 395.
            double avail = f.Width - 20.0 - GeneralDataLayout.Pad;
            // Adding one gap to the space lets n columns need only n−1 gaps. Example: (395 + 3.5)
            // / 188.5 gives 2 columns. The 1e-6 absorbs rounding on exact fits.
            return Math.Max(0, (int)Math.Floor((avail + MinGap + 1e-6) / (ColumnWidth + MinGap)));
        }

        /// <summary>Колонки (X, верх, нижняя граница в мм). Колонка, заходящая на зону
        /// основной надписи справа, ограничена снизу на 55 мм выше.</summary>
        public static List<(double X, double Top, double Bottom)> Columns(SheetFormat f)
        {
            int n = ColumnCount(f);
            var list = new List<(double, double, double)>();
            if (n == 0) return list;
            double width = f.Width - 20.0 - GeneralDataLayout.Pad;
            // Spare width is spread evenly between columns, so the last column ends exactly at the
            // Pad. Example: width 420 gives a gap of (395 − 370) / 1 = 25.
            double gap = n > 1 ? (width - n * GeneralDataLayout.ColumnWidth) / (n - 1) : 0;
            double right = f.Width - GeneralDataLayout.Pad - GeneralDataLayout.ColumnWidth;
            for (int i = 0; i < n; i++)
            {
                double x = 20.0 + i * (GeneralDataLayout.ColumnWidth + gap);
                // True for a column reaching past the point where a column flush with the right
                // Pad would start; in practice that is the rightmost column.
                bool notFirst = x + GeneralDataLayout.ColumnWidth > right + 1e-6;
                // Bottom limit is 10 mm, plus 55 mm for the right-hand column.
                double bottom = 10.0 + (notFirst ? 55.0 : 0.0);
                list.Add((x, f.Height - 5.0, bottom));
            }
            return list;
        }

        /// <summary>Разложить блоки по колонкам формата. Блок, не умещающийся в текущую
        /// колонку, переносится в следующую; цепочка KeepWithNext переносится целиком.
        /// Раскладка возвращается всегда, Fits показывает, поместилось ли всё.</summary>
        public static GeneralDataPlan Plan(SheetFormat format, IReadOnlyList<LayoutItem> items)
        {
            var cols = Columns(format);
            var placed = new List<PlacedItem>();
            // With no columns, nothing is placed, and the plan fits only for an empty item list.
            if (cols.Count == 0) return new GeneralDataPlan(format, 0, placed, items.Count == 0);
            bool fits = true;
            int col = 0;
            double y = cols[0].Top;
            bool first = true;
            for (int k = 0; k < items.Count; k++)
            {
                // Высота группы: блок плюс все следующие за ним по цепочке KeepWithNext.
                double groupH = 0;
                for (int j = k; j < items.Count; j++)
                {
                    // The first item of a column gets no gap, so it is left out of the height that
                    // must fit.
                    groupH += (j == k ? (first ? 0 : items[j].GapBefore) : items[j].GapBefore) + items[j].Height;
                    if (!items[j].KeepWithNext) break;
                }
                // Moving to a new column only when the column is not empty stops a too-tall group
                // from skipping every column. On the last column the items still go in, and Fits
                // becomes false.
                if (!first && y - groupH < cols[col].Bottom - 1e-6)
                {
                    if (col + 1 < cols.Count) { col++; y = cols[col].Top; first = true; }
                    else fits = false;
                }
                if (!first) y -= items[k].GapBefore; // в начале колонки зазор не ставится
                placed.Add(new PlacedItem(items[k].Key, col, cols[col].X, y, items[k].Height));
                y -= items[k].Height;
                // Catches an item that overflows even when placed first in a column.
                if (y < cols[col].Bottom - 1e-6) fits = false;
                first = false;
            }
            return new GeneralDataPlan(format, cols.Count, placed, fits);
        }

        /// <summary>Сначала предпочтительный формат, затем первый из Formats, где всё
        /// помещается; иначе — раскладка на последнем (самом большом) формате.</summary>
        public static GeneralDataPlan Choose(IReadOnlyList<LayoutItem> items, SheetFormat? preferred = null)
        {
            if (preferred != null)
            {
                var p = Plan(preferred, items);
                if (p.Fits) return p;
            }
            // Stays null only if Formats is empty, and then Choose returns null.
            GeneralDataPlan last = null!;
            foreach (var f in Formats)
            {
                last = Plan(f, items);
                if (last.Fits) return last;
            }
            return last;
        }
    }
}
