/*
 * Edits a grid of free-text rows in which every row has one text box per column, and returns the
 * non-blank rows through Rows. If the title contains the Dyp() text, the window is wider and uses
 * the seven spec columns, widths and hint. Otherwise it uses five columns. Given rows come first,
 * followed by three blank ones, and a button appends more. Finish registers TryCollectRows as the
 * confirm check that fills Rows from _boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui
{
    public sealed class ExtraWorksWindow : KlWindowBase
    {
        /// <summary>
        /// Seven titles, one for each entry of SpecWidths, since the header loop indexes widths by
        /// title position.
        /// </summary>
        public static readonly string[] SpecTitles = new string[]
        {
            StringTable.cIP(),
            StringTable.cIp(),
            StringTable.cIq(),
            StringTable.Cig(),
            StringTable.ZU(),
            StringTable.aAb(),
            StringTable.Text736()
        };

        /// <summary>
        /// Defaults to five columns and is replaced by SpecWidths for the spec layout. AddRow sizes
        /// every row by this array, so titles and widths must have the same length.
        /// </summary>
        private readonly double[] Widths = new double[]
        {
            400.0,
            70.0,
            80.0,
            190.0,
            170.0
        };

        private static readonly double[] SpecWidths = new double[]
        {
            330.0,
            190.0,
            110.0,
            60.0,
            60.0,
            70.0,
            150.0
        };

        public List<string[]> Rows
        {
            get;
        } = new List<string[]>();

        private readonly StackPanel _rows = new StackPanel();

        private readonly List<TextBox[]> _boxes = new List<TextBox[]>();

        /// <summary>
        /// The base width is chosen by the same title test as isSpec: 1110 for the spec layout and
        /// 980 otherwise.
        /// </summary>
        public ExtraWorksWindow(IReadOnlyList<string[]> rows, string title = "свои строки ведомости работ") : base(title, title.Contains(StringTable.Dyp()) ? 1110 : 980, 230.0, 190.0)
        {
            bool isSpec = title.Contains(StringTable.Dyp());
            if (isSpec)
            {
                this.Widths = ExtraWorksWindow.SpecWidths;
            }
            base.Body.Children.Add(base.Hint(isSpec ? StringTable.DyR() : (title.Contains(StringTable.vS()) ? StringTable.Dyq() : StringTable.DyQ())));
            StackPanel header = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0.0, 6.0, 0.0, 2.0)
            };
            string[] titles = (isSpec ? ExtraWorksWindow.SpecTitles : new string[]
            {
                StringTable.Cwy(),
                StringTable.Cig(),
                StringTable.CwZ(),
                StringTable.Cwz(),
                StringTable.Text736()
            });
            for (int i = 0; i < titles.Length; i++)
            {
                string columnTitle = titles[i];
                header.Children.Add(new TextBlock()
                {
                    Text = columnTitle,
                    Width = this.Widths[i] + 6,
                    Foreground = this.Muted,
                    FontSize = 11.0,
                    TextWrapping = TextWrapping.Wrap
                });
            }
            foreach (string[] row in rows)
            {
                this.AddRow(row);
            }
            // Three spare rows. Blank rows are dropped by TryCollectRows, so they cost nothing on
            // apply.
            for (int j = 0; j < 3; j++)
            {
                this.AddRow(null);
            }
            Button button = new Button()
            {
                Content = StringTable.Dyr(),
                Height = 24,
                Padding = new Thickness(10.0, 0.0, 10.0, 0.0),
                Margin = new Thickness(0.0, 6.0, 0.0, 0.0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)base.Resources[StringTable.Text770()]
            };
            button.Click += new RoutedEventHandler(this.OnAddRowClick);
            base.Finish(StringTable.Text913(), new Func<bool>(this.TryCollectRows), new UIElement[]
            {
                header,
                this._rows,
                button
            });
        }

        private void AddRow(string[] values)
        {
            StackPanel row = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
            };
            TextBox[] boxes = new TextBox[this.Widths.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = new TextBox()
                {
                    Height = 24,
                    Width = this.Widths[i],
                    Margin = new Thickness(0.0, 0.0, 6.0, 0.0),
                    Text = (values != null && i < values.Length ? values[i] : StringTable.GetString30())
                };
                row.Children.Add(boxes[i]);
            }
            this._boxes.Add(boxes);
            this._rows.Children.Add(row);
        }

        /// <summary>
        /// A row whose first cell is blank is skipped if every other cell is blank and rejected
        /// otherwise. For example, ("", "2", "") fails with a status message. Rows is cleared first
        /// so repeated attempts do not duplicate entries, but after a rejection it holds the rows
        /// collected before the bad one.
        /// </summary>
        private bool TryCollectRows()
        {
            this.Rows.Clear();
            foreach (TextBox[] boxes in this._boxes)
            {
                if (boxes[0].Text.Trim().Length == 0)
                {
                    if (!boxes.Skip<TextBox>(1).Any<TextBox>((TextBox b) => b.Text.Trim().Length > 0))
                    {
                        continue;
                    }
                    base.Status.Text = StringTable.DyS();
                    return false;
                }
                else
                {
                    // Stored values are trimmed, with one entry per column.
                    this.Rows.Add((
                        from b in boxes
                        select b.Text.Trim()).ToArray<string>());
                }
            }
            return true;
        }

        private void OnAddRowClick(object sender, RoutedEventArgs e)
        {
            this.AddRow(null);
        }
    }
}
