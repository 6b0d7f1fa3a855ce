/*
 * Shows a PNG sheet image in a scrollable window with Ctrl+wheel zoom and drag panning, a top
 * toolbar of zoom and fit buttons, and, when given an existing PDF path, a button that opens that
 * PDF outside the app. The constructor loads the bitmap, hooks mouse handlers on the ScrollViewer,
 * builds the toolbar through the local Btn helper, and restores saved bounds before the window is
 * shown. Loaded fits the sheet to the width, and Closing saves the bounds. Every zoom path writes
 * the shared ScaleTransform, which is the image's LayoutTransform, so the scroll extent follows
 * the zoom.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixdavel.Core;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// 도면 미리보기 — PNG 본문(Ctrl+휠 줌·드래그 이동) + 상단 도구 막대.
/// 인쇄용 PDF는 외부 뷰어로 연다.
/// </summary>
public sealed class SheetWindow : Window
{
    private readonly ScrollViewer _scroll;
    private readonly Image _img;
    /// <summary>
    /// ScaleX and ScaleY are always set together, so ScaleX alone stands for the current zoom, and
    /// ZoomFactor reads it.
    /// </summary>
    private readonly ScaleTransform _scale = new(1, 1);
    private readonly TextBlock _zoom = new()
    {
        Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(10, 0, 0, 0), MinWidth = 48,
    };
    /// <summary>
    /// Null when no drag is in progress; otherwise it holds the press point in ScrollViewer
    /// coordinates, and _dragOffset holds the scroll offsets at that moment.
    /// </summary>
    private Point? _drag;
    private Point _dragOffset;
    private readonly string? _statePath;   // 창 크기·위치 저장 파일

    /// <param name="pdf">인쇄용 PDF 경로와 페이지 — 있으면 외부 뷰어로 여는 단추를 추가.</param>
    public SheetWindow(string path, string caption, (string pdfPath, int page)? pdf = null, string? statePath = null)
    {
        Title = "도면 미리보기 — " + caption;
        Width = 1200;
        Height = 860;
        Background = new SolidColorBrush(Color.FromRgb(0x2B, 0x2E, 0x35));
        _statePath = statePath;
        var bmp = new BitmapImage();
        bmp.BeginInit();
        // OnLoad decodes the whole file during EndInit, so the file is not held open, and Freeze
        // then makes the bitmap read-only.
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.UriSource = new Uri(path);
        bmp.EndInit();
        bmp.Freeze();

        // Sizing the Image to the bitmap's pixel count gives one pixel per unit at 100%, so the
        // fit methods can divide the viewport size by _img.Width and _img.Height.
        _img = new Image
        {
            Source = bmp,
            Width = bmp.PixelWidth,
            Height = bmp.PixelHeight,
            Stretch = Stretch.Fill,
            LayoutTransform = _scale,
        };
        RenderOptions.SetBitmapScalingMode(_img, BitmapScalingMode.HighQuality);
        _scroll = new ScrollViewer
        {
            Content = _img,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        _scroll.PreviewMouseWheel += (_, e) =>
        {
            // Only Control with no other modifier zooms; otherwise the event is left unhandled and
            // the wheel scrolls normally.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }
            // Each notch multiplies or divides the scale by 1.15 around the pointer, so one notch
            // up and one notch down return to the same scale unless the clamp was hit.
            Zoom(e.Delta > 0 ? 1.15 : 1 / 1.15, e.GetPosition(_scroll));
            e.Handled = true;
        };
        _scroll.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // Presses on the scrollbars or on empty space around the image do not start a drag.
            if (!_img.IsMouseOver)
            {
                return;
            }
            _drag = e.GetPosition(_scroll);
            _dragOffset = new Point(_scroll.HorizontalOffset, _scroll.VerticalOffset);
            // Capturing the mouse keeps move and release events coming even when the pointer
            // leaves the viewer mid-drag.
            _scroll.CaptureMouse();
        };
        _scroll.PreviewMouseMove += (_, e) =>
        {
            if (_drag is not { } start || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var cur = e.GetPosition(_scroll);
            // Moving the pointer 50 right lowers the offset by 50, so the sheet follows the
            // pointer.
            _scroll.ScrollToHorizontalOffset(_dragOffset.X - (cur.X - start.X));
            _scroll.ScrollToVerticalOffset(_dragOffset.Y - (cur.Y - start.Y));
        };
        _scroll.PreviewMouseLeftButtonUp += (_, _) =>
        {
            _drag = null;
            _scroll.ReleaseMouseCapture();
        };

        StackPanel bar;
        DockPanel root;
        bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 6, 8, 6) };
        Btn("＋", "확대 (Ctrl + 휠 위)", () => Zoom(1.25, null));
        Btn("−", "축소 (Ctrl + 휠 아래)", () => Zoom(1 / 1.25, null));
        Btn("가로 맞춤", "창 폭에 맞춤 (더블클릭과 동일)", FitWidth);
        Btn("도면 맞춤", "창 전체 보이기", FitPage);
        // The PDF button exists only if the file was present when the window was built.
        if (pdf is { } p && File.Exists(p.pdfPath))
        {
            Btn("인쇄용 PDF", $"원본 시트 — 기본 앱에서 열기, 페이지 {p.page}", () => OpenAt(p.pdfPath, p.page));
        }
        bar.Children.Add(_zoom);
        var hint = new TextBlock
        {
            Text = " 더블클릭=폭맞춤 · Ctrl+휠=줌 · 드래그=이동 · Esc=닫기",
            Foreground = Brushes.Gainsboro, Margin = new Thickness(8, 2, 8, 6),
        };

        root = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        DockPanel.SetDock(hint, Dock.Bottom);
        root.Children.Add(bar);
        root.Children.Add(hint);
        root.Children.Add(_scroll);
        Content = root;
        // This must run before the window is shown, because Manual placement only takes effect at
        // startup.
        ApplyStateBounds();
        Loaded += (_, _) => FitWidth();  // 창 폭에 맞춰 표시
        Closing += (_, _) => SaveStateBounds();
        KeyDown += (_, e) => { if (e.Key == Key.Escape) { Close(); } };

        Button Btn(string t, string tip, Action act)
        {
            var b = new Button
            {
                Content = t, MinWidth = 34, Height = 28, Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 6, 0), ToolTip = tip,
            };
            b.Click += (_, _) => act();
            bar.Children.Add(b);
            return b;
        }
    }

    // PDF를 지정 페이지로 연다 — Acrobat Reader가 있으면 그 페이지로, 없으면 기본 앱으로.
    private static void OpenAt(string pdfPath, int page)
    {
        // Builds a file URI with a #page=N fragment, which is passed to Reader in quotes so that
        // spaces in the path survive.
        var acro = new Uri(pdfPath).AbsoluteUri + "#page=" + page.ToString(CultureInfo.InvariantCulture);
        foreach (var exe in new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Adobe", "Acrobat Reader DC", "Reader", "AcroRd32.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Adobe", "Acrobat Reader DC", "Reader", "AcroRd32.exe"),
        })
        {
            if (File.Exists(exe))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe, "\"" + acro + "\"")
                { UseShellExecute = false });
                return;
            }
        }
        // Fallback: the shell opens the file with its associated app, and the page number is not
        // passed.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pdfPath) { UseShellExecute = true });
    }

    // 마지막 창 크기·위치를 기억(다음 열 때 적용).
    private void ApplyStateBounds()
    {
        // Centered is the default that every early return below leaves in place.
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        if (_statePath is null)
        {
            return;
        }
        try
        {
            if (!File.Exists(_statePath))
            {
                return;
            }
            // Expects left;top;width;height in invariant culture. A value that does not parse
            // throws and is swallowed, so the window stays centered, and any extra values are
            // ignored.
            var v = File.ReadAllText(_statePath).Split(';').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length < 4)
            {
                return;
            }
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            // Enforces a minimum size: a saved width of 300 becomes 500.
            var r = new Rect(v[0], v[1], Math.Max(500, v[2]), Math.Max(400, v[3]));
            if (!screen.IntersectsWith(r))
            {
                return;   // 분리된 모니터 위면 중앙에 다시
            }
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = r.Left;
            Top = r.Top;
            Width = r.Width;
            Height = r.Height;
        }
        catch
        {
        }
    }

    private void SaveStateBounds()
    {
        // Minimized or maximized bounds are not saved, so the last normal bounds are kept.
        if (_statePath is null || WindowState != WindowState.Normal)
        {
            return;   // 최대화 상태는 저장 생략
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            // F0 rounds to whole units, so 1200.4 is written as 1200.
            File.WriteAllText(_statePath, string.Join(";", new[] { Left, Top, Width, Height }.Select(d => d.ToString("F0", CultureInfo.InvariantCulture))));
        }
        catch
        {
        }
    }

    private void Zoom(double factor, Point? at = null)
    {
        var old = _scale.ScaleX;
        var s = Math.Min(4, Math.Max(0.1, old * factor));
        var focus = at ?? new Point(_scroll.ViewportWidth / 2, _scroll.ViewportHeight / 2);
        // This is the image coordinate under the focus point. With offset 200, focus 100 and old
        // scale 2, ix is 150; at the new scale 3 the offset becomes 450 − 100 = 350, which keeps
        // that point under the pointer.
        var ix = (_scroll.HorizontalOffset + focus.X) / old;
        var iy = (_scroll.VerticalOffset + focus.Y) / old;
        _scale.ScaleX = _scale.ScaleY = s;
        // The layout must be updated before scrolling so the extent reflects the new scale;
        // otherwise the offset would be clamped to the old extent.
        _scroll.UpdateLayout();
        _scroll.ScrollToHorizontalOffset(ix * s - focus.X);
        _scroll.ScrollToVerticalOffset(iy * s - focus.Y);
        _zoom.Text = $"{s * 100:F0}%";
    }

    /// <summary>
    /// Sets an absolute scale for the fit methods and returns to the top-left corner instead of
    /// keeping a focus point.
    /// </summary>
    private void Zoom(double scale)
    {
        _scale.ScaleX = _scale.ScaleY = Math.Min(4, Math.Max(0.1, scale));
        _zoom.Text = $"{_scale.ScaleX * 100:F0}%";
        _scroll.ScrollToHome();
    }

    public void FitWidth()
    {
        // 도면 구간(viewport 폭, 스크롤바 제외)을 꽉 채움 — 과도하게 줌인되지 않도록 상한 4.
        _scroll.UpdateLayout();
        // If the window is not laid out yet, the window width minus 30 is used. The scrollbar
        // width and 4 are subtracted: 1180 − 17 − 4 = 1159, and an image 2318 pixels wide then
        // gets 0.5.
        var vw = (_scroll.ActualWidth > 0 ? _scroll.ActualWidth : Width - 30) - SystemParameters.VerticalScrollBarWidth - 4;
        if (vw > 0)
        {
            Zoom(vw / _img.Width);
        }
    }

    /// <summary>도면 전체가 창에 보이도록 맞춤.</summary>
    public void FitPage()
    {
        _scroll.UpdateLayout();
        // No scrollbar allowance is subtracted here, and the smaller ratio wins. A 1000×700
        // viewport and a 4000×2000 image give min(0.25, 0.35) = 0.25.
        var vw = (_scroll.ActualWidth > 0 ? _scroll.ActualWidth : Width - 30) - 4;
        var vh = (_scroll.ActualHeight > 0 ? _scroll.ActualHeight : Height - 120) - 4;
        if (vw > 0 && vh > 0)
        {
            Zoom(Math.Min(vw / _img.Width, vh / _img.Height));
        }
    }

    /// <summary>현재 줌 배율.</summary>
    public double ZoomFactor => _scale.ScaleX;
}
