/*
 * Builds a WPF card for one reference element and rebuilds it on every assignment of Card. Render
 * clears the root panel and adds, in order, the picture box, the header with its check chip, the
 * catalogue fact grid, the calculated-value box, the action buttons, the status line and the
 * source line. The picture loads asynchronously through LoadPictureAsync, whose task is exposed as
 * Ready, and a result that arrives after the card has been replaced is dropped. Page pills, sheet
 * buttons and the picture all go through OpenFromCitation, which calls the shared OpenSheet
 * delegate and shows any exception in the status text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Text;
using Obvovio.Core.Reference;

namespace Obvovio.Ui.Reference
{
    // Visual card for ONE reference element: the cropped catalogue page first as the
    // visual anchor, then the title with its check chip, the catalogue properties,
    // the calculated values, the action buttons and finally the source line.
    // Every page pill opens the extracted page in the built-in viewer.
    public sealed class RefCardView : Border
    {
        /// <summary>
        /// Render clears this panel first, so the reused elements (_picBox, _status) lose their
        /// parent and can be added again without being duplicated.
        /// </summary>
        private readonly StackPanel _root;
        private readonly Border _picBox;
        private readonly Image _pic;
        private readonly TextBlock _picNote;
        private readonly TextBlock _picCaption;
        private readonly TextBlock _status;
        private RefCard _card;
        /// <summary>
        /// Set only when a card has a picture, so for a card without one it still holds the
        /// previous task.
        /// </summary>
        public Task Ready { get; private set; }

        public RefCard Card
        {
            get { return _card; }
            set
            {
                // Every assignment re-renders, including the same card again; null collapses the
                // whole view.
                _card = value;
                Render();
            }
        }

        /// <summary>
        /// Static, so one replacement applies to every card; the default opens the sheet in
        /// SheetViewerWindow with the hosting window as owner.
        /// </summary>
        public static Action<RefCard, RefSheet, Window> OpenSheet { get; set; } =
            (c, s, owner) => SheetViewerWindow.Show(c, s, owner);

        // Resolve a citation to its OWN card sheet (catalog+page) — that sheet's box
        // + ordinal belong to that sheet, so the screenshot is always the right one.
        private RefSheet SheetFor(string catalog, int page)
        {
            // Matches on both catalogue and page; with duplicates the first sheet in the list
            // wins.
            var exact = _card?.Sheets.FirstOrDefault(s => s.Catalog == catalog && s.Page == page);
            // With no match a bare RefSheet is built from catalogue and page alone; with no card,
            // null is returned and callers open nothing.
            if (exact != null) return exact;
            // Fallback: the raw page.
            return _card == null ? null : new RefSheet { What = StringTable.Text992(), Catalog = catalog, Page = page };
        }

        private void OpenFromCitation(RefSheet s)
        {
            if (_card == null) return;
            // Any exception from the viewer is caught here and its message shown in the status
            // line, so a failed open never escapes the click handler.
            try { OpenSheet(_card, s, Window.GetWindow(this)); }
            catch (Exception ex) { _status.Text = StringTable.Text993() + ex.Message; }
        }

        // Clicking the picture opens the page it was cropped from.
        private void OnPictureClick(object sender, MouseButtonEventArgs e)
        {
            var picture = _card?.Picture;
            // A card without a picture has nothing to open.
            if (picture == null) return;
            var sheet = SheetFor(picture.Catalog, picture.Page);
            if (sheet != null) OpenFromCitation(sheet);
        }

        // ---- visual helpers ----------------------------------------------

        private TextBlock Text(string text, string brushKey, double size = 12.5,
            System.Windows.FontWeight? weight = null, TextWrapping wrap = TextWrapping.Wrap)
        {
            var t = new TextBlock { Text = text, FontSize = size, TextWrapping = wrap };
            t.FontWeight = weight ?? FontWeights.Normal;
            // The key is bound as a dynamic resource reference, so the foreground follows later
            // changes to that resource.
            t.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
            return t;
        }

        // A small outlined pill in its own accent.
        private Border Pill(string text, string brushKey, string borderKey)
        {
            // The left margin of 8 separates the pill from the cell before it in a grid row.
            var pill = new Border
            {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3),
                Padding = new Thickness(4, 0, 4, 0), Margin = new Thickness(8, 1, 0, 1),
                VerticalAlignment = VerticalAlignment.Center
            };
            pill.SetResourceReference(Border.BorderBrushProperty, borderKey);
            pill.Child = Text(text, brushKey, 10.5, wrap: TextWrapping.NoWrap);
            return pill;
        }

        private void Render()
        {
            _root.Children.Clear();
            // Status text is reset on each render, so a message from the previous card does not
            // carry over.
            _status.Text = StringTable.GetString30();
            var card = _card;
            // A null card hides the view instead of showing an empty frame.
            Visibility = card == null ? Visibility.Collapsed : Visibility.Visible;
            if (card == null) return;

            // --- Picture anchor: the rendered catalogue page of the element itself.
            _pic.Source = null;
            // Source, caption and note are cleared before the new load, so the previous card's
            // crop and text never show under the new title.
            _picCaption.Text = StringTable.GetString30();
            _picNote.Text = StringTable.GetString30();
            if (card.Picture != null)
            {
                _root.Children.Add(_picBox);
                _picNote.Text = StringTable.Text994();
                // The load task is stored, not awaited, so Render finishes building the rest of
                // the card synchronously while the picture arrives later.
                Ready = LoadPictureAsync(card);
            }

            // --- Title + check chip.
            var header = new WrapPanel { Margin = new Thickness(0, 8, 0, 1) };
            header.Children.Add(Text(card.Title, StringTable.Text768(), 14, FontWeights.SemiBold));
            var check = new Border
            {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(9),
                Padding = new Thickness(7, 0, 7, 0), Margin = new Thickness(6, 2, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // One brush key per state drives both the chip border and its text, so the two always
            // match.
            check.SetResourceReference(Border.BorderBrushProperty, card.Checked ? StringTable.Text995() : StringTable.Text825());
            check.Child = Text(card.Checked ? StringTable.Text997() : StringTable.Text996(),
                card.Checked ? StringTable.Text995() : StringTable.Text825(), 11, wrap: TextWrapping.NoWrap);
            header.Children.Add(check);
            _root.Children.Add(header);
            // Subtitle is read through Length, so it must be non-null; an empty one adds no line.
            if (card.Subtitle.Length > 0)
                _root.Children.Add(Text(card.Subtitle, StringTable.Text772(), 12));

            // --- Catalog characteristics (readable table).
            if (card.Catalog.Count > 0)
            {
                _root.Children.Add(FactGridRow(StringTable.Text998(), StringTable.Text999(), StringTable.Text834(),
                    new Thickness(0, 8, 0, 2)));
                // Each fact becomes one grid row; the third column gets a clickable page pill only
                // when the fact has a sheet, otherwise it stays empty.
                _root.Children.Add(FactGrid(card.Catalog.Select(f => (f.Label, f.Value,
                    (FrameworkElement)(f.Sheet != null ? SheetPill(f.Sheet) : null)))));
            }

            // --- Calculated values (formula chip).
            if (card.Calc.Count > 0)
            {
                var box = new Border
                {
                    BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(7, 5, 7, 6), Margin = new Thickness(0, 8, 0, 0)
                };
                box.SetResourceReference(Border.BorderBrushProperty, StringTable.Text995());
                box.SetResourceReference(Border.BackgroundProperty, StringTable.Text1000());
                var panel = new StackPanel();
                panel.Children.Add(FactGridRow(StringTable.Text1001(), StringTable.Text1002(), StringTable.Text995(), new Thickness(0, 0, 0, 2)));
                panel.Children.Add(FactGrid(card.Calc.Select(f =>
                {
                    // Each calculated row gets the same chip, and the formula appears only in its
                    // tooltip, wrapped at 420 pixels.
                    var chip = Pill(StringTable.Text16261(), StringTable.Text995(), StringTable.Text995());
                    chip.Cursor = Cursors.Help;
                    chip.ToolTip = new TextBlock { Text = f.Formula, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };
                    // 60000 ms keeps the tooltip open for a minute so long formulas can be read.
                    ToolTipService.SetShowDuration(chip, 60000);
                    return (f.Label, f.Value, (FrameworkElement)chip);
                })));
                box.Child = panel;
                _root.Children.Add(box);
            }

            // --- Actions.
            var actions = new WrapPanel { Margin = new Thickness(0, 9, 0, 0) };
            // bi counts buttons so the first sheet gets different treatment from the rest.
            int bi = 0;
            foreach (var s in card.Sheets)
            {
                // Each button captures its own sheet, so a click opens that button's sheet.
                var sheet = s;
                // Arguments run left to right: on the first pass bi++ == 0 is true and bi becomes
                // 1, so bi == 1 makes the button primary; on the second pass 1 == 0 is false and
                // bi becomes 2, so the button is neither.
                actions.Children.Add(Button(bi++ == 0 ? StringTable.Text992() : sheet.What, bi == 1,
                    () => OpenFromCitation(sheet), sheet.What + StringTable.GetString223() + sheet.PageLabel + StringTable.Text1003()));
            }
            actions.Children.Add(Button(StringTable.Text1004(), false, () =>
            {
                try
                {
                    // Clipboard access can throw; the catch below puts the message in the status
                    // line instead.
                    Clipboard.SetText(card.CopyText());
                    _status.Text = StringTable.Text16262();
                    _status.SetResourceReference(TextBlock.ForegroundProperty, StringTable.Text995());
                }
                catch (Exception ex)
                {
                    _status.Text = StringTable.Text16263() + ex.Message;
                }
            }, StringTable.Text1005()));
            string url = card.OriginUrl;
            // The link button appears only for a non-empty URL; OpenUrl then filters it again by
            // prefix.
            if (url != null && url.Length > 0)
                actions.Children.Add(Button(StringTable.Text1006(), false,
                    () => OpenUrl(url), StringTable.Text1007()));
            _root.Children.Add(actions);
            // The shared status line sits directly under the buttons whose results it reports.
            _root.Children.Add(_status);

            // --- Source line.
            if (card.Source.Length > 0)
            {
                // The source line is added last, in a smaller size and muted brush.
                var source = Text(card.Source, StringTable.Text772(), 11, wrap: TextWrapping.Wrap);
                source.Margin = new Thickness(0, 6, 0, 0);
                _root.Children.Add(source);
            }
        }

        // Clickable page pill of a fact row.
        private Border SheetPill(RefSheet s)
        {
            var pill = Pill(s.PageLabel, StringTable.Text844(), StringTable.Text844());
            pill.Cursor = Cursors.Hand;
            pill.ToolTip = s.What + StringTable.GetString223() + s.PageLabel + StringTable.Text1008();
            // Pills are created anew on each render, so handlers never pile up on one element.
            pill.MouseLeftButtonUp += (_, __) => OpenFromCitation(s);
            return pill;
        }

        // One label/value row of a 2-column grid, value right-aligned.
        private Grid FactGridRow(string label, string value, string labelBrush, Thickness margin)
        {
            var g = new Grid { Margin = margin };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The label column is sized to content and the value column takes the remaining width,
            // where the value is right-aligned.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var l = Text(label, labelBrush, 11.5, FontWeights.SemiBold, TextWrapping.NoWrap);
            var v = Text(value, StringTable.Text772(), 11, wrap: TextWrapping.Wrap);
            v.TextAlignment = TextAlignment.Right;
            v.Margin = new Thickness(10, 0, 0, 0);
            Grid.SetColumn(v, 1);
            g.Children.Add(l);
            g.Children.Add(v);
            return g;
        }

        // Readable table grid: 3 columns, optional annex in the last one.
        private Grid FactGrid(IEnumerable<(string Label, string Value, FrameworkElement Annex)> rows)
        {
            var g = new Grid();
            // Only the label column stretches and wraps; value and annex columns are sized to
            // content, so values stay on one line.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // r indexes the RowDefinition added for each row; an empty sequence yields a grid with
            // no rows.
            int r = 0;
            foreach (var (label, value, annex) in rows)
            {
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var l = Text(label, StringTable.Text834(), 12.5, wrap: TextWrapping.Wrap);
                l.Margin = new Thickness(0, 1, 8, 1);
                var v = Text(value, StringTable.Text768(), 12.5, FontWeights.SemiBold, TextWrapping.NoWrap);
                v.TextAlignment = TextAlignment.Right;
                v.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(l, r);
                Grid.SetRow(v, r);
                Grid.SetColumn(v, 1);
                g.Children.Add(l);
                g.Children.Add(v);
                if (annex != null)
                {
                    Grid.SetRow(annex, r);
                    Grid.SetColumn(annex, 2);
                    g.Children.Add(annex);
                }
                r++;
            }
            return g;
        }

        private Button Button(string caption, bool primary, Action click, string tip)
        {
            var b = new Button { Content = caption, Height = 28, Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 6, 6), ToolTip = tip };
            // The style is looked up by resource key; if the key is not found the button keeps its
            // default style.
            var style = TryFindResource(primary ? StringTable.Text771() : StringTable.Text770()) as System.Windows.Style;
            if (style != null) b.Style = style;
            b.Click += (_, __) => click();
            return b;
        }

        // Fetch the element's own extracted page and crop it to the element's box.
        private async Task LoadPictureAsync(RefCard card)
        {
            var pictureRef = card.Picture;
            RefFileResult r = await RefSheets.GetAsync(pictureRef.Catalog, pictureRef.Page);
            // card was captured before the await; if Card has changed meanwhile, this late result
            // is discarded so it cannot overwrite the new card's picture.
            if (card != _card) return; // selection moved on
            // A null path means the page could not be fetched, and the message from the result is
            // shown in the note.
            if (r.Path == null)
            {
                _picNote.Text = StringTable.Text16264() + r.Message;
                return;
            }
            try
            {
                var full = SheetViewerWindow.LoadBitmap(r.Path);
                // Box values are fractions of the page: a box of 0.25, 0.5, 0.5, 0.25 on a
                // 1000×800 page gives x 250, y 400, width min(750, 500) = 500 and height min(400,
                // 200) = 200.
                int x = (int)Math.Round(pictureRef.Box.X * full.PixelWidth);
                int y = (int)Math.Round(pictureRef.Box.Y * full.PixelHeight);
                // Width and height are clamped to what remains right of and below the origin, and
                // to at least 1 pixel.
                int w = Math.Max(1, Math.Min(full.PixelWidth - x, (int)Math.Round(pictureRef.Box.Width * full.PixelWidth)));
                int h = Math.Max(1, Math.Min(full.PixelHeight - y, (int)Math.Round(pictureRef.Box.Height * full.PixelHeight)));
                var crop = new System.Windows.Media.Imaging.CroppedBitmap(full, new System.Windows.Int32Rect(x, y, w, h));
                // Freezing makes the crop immutable, which WPF requires before a bitmap can be
                // used from another thread.
                crop.Freeze();
                _pic.Source = crop;
                _picNote.Text = StringTable.GetString30();
                var src = RefSheets.Catalog(pictureRef.Catalog);
                // The manufacturer part is included only when the catalogue is known and has a
                // non-empty manufacturer, reduced to its leading token; the page number always
                // ends the caption.
                _picCaption.Text = StringTable.Text16265() + (src != null && src.Manufacturer.Length > 0
                    ? StringTable.GetString53() + RefCardView.GetLeadingToken(src.Manufacturer) : StringTable.GetString30()) + StringTable.Text16266() + pictureRef.Page;
            }
            catch (Exception ex)
            {
                // Any failure while loading or cropping, including a crop rectangle outside the
                // bitmap, ends up as note text instead of an exception.
                _picNote.Text = StringTable.Text16267() + ex.Message;
            }
        }

        // The main code of a name is what precedes the first space, "(" or ",".
        internal static string GetLeadingToken(string name)
        {
            var n = name.Trim();
            int cut = n.IndexOfAny(new[] { ' ', ',', '(' });
            // For "ABC Corp (X)" the cut is at index 3, giving "ABC"; a name starting with "," or
            // "(" gives cut 0 and returns the whole trimmed name.
            return cut > 0 ? n.Substring(0, cut) : n;
        }

        internal static void OpenUrl(string url)
        {
            // Null URLs and URLs that lack the expected prefix (compared case-insensitively) are
            // ignored.
            if (url == null || !url.StartsWith(StringTable.Text773(), StringComparison.OrdinalIgnoreCase)) return;
            // Shell execution hands the URL to the system's default handler; if there is none, the
            // error is swallowed.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch { /* no browser / handler — the citation text still stands */ }
        }
    }
}
