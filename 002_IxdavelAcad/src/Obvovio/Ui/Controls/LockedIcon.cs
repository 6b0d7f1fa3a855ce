/*
 * Builds a size×size bitmap for a disabled command. The source image is rasterised and recoloured
 * to a dim, semi-transparent grey. A dark rounded plate is then drawn over the lower-right
 * quarter, and IconSet's "lock" geometry is stroked on top of it. Any rendering failure gives
 * null, the same result as a null source or a non-positive size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obvovio.Ui.Controls
{
    /// <summary>Иконка заблокированной команды: приглушённая серая копия исходной
    /// иконки и значок замка на тёмной плашке в правом нижнем углу.</summary>
    public static class LockedIcon
    {
        public static BitmapSource? Make(ImageSource source, int size)
        {
            if (source == null || size <= 0) return null;
            try
            {
                // 1) Растеризуем исходную иконку в заданный размер.
                var v = new DrawingVisual();
                using (DrawingContext dc = v.RenderOpen())
                    dc.DrawImage(source, new Rect(0, 0, size, size));
                var src = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                src.Render(v);

                // 2) RGB — яркость с множителем 0,55, альфа — тоже ×0,55.
                int stride = size * 4;
                var px = new byte[stride * size];
                src.CopyPixels(px, stride, 0);
                for (int i = 0; i < px.Length; i += 4)
                {
                    // Pbgra32 stores each pixel as B, G, R, A, so the weights 0.114, 0.587 and
                    // 0.299 apply to blue, green and red. They sum to 1, so opaque white gives lum
                    // 255 and l = 140 (255 × 0.55, truncated).
                    double lum = 0.114 * px[i] + 0.587 * px[i + 1] + 0.299 * px[i + 2];
                    byte l = (byte)Math.Min(255, lum * 0.55);
                    px[i] = px[i + 1] = px[i + 2] = l;
                    // Scaling alpha by the same factor keeps the premultiplied rule that colour
                    // never exceeds alpha: lum is at most the largest channel, which is at most
                    // alpha, so l stays at or below the new alpha.
                    px[i + 3] = (byte)(px[i + 3] * 0.55);
                }
                var img = BitmapSource.Create(size, size, 96, 96, PixelFormats.Pbgra32,
                                              null, px, stride);

                // 3) Плашка с замком в правом нижнем углу — прямо в иконку.
                var v2 = new DrawingVisual();
                using (DrawingContext dc = v2.RenderOpen())
                {
                    dc.DrawImage(img, new Rect(0, 0, size, size));

                    // For size 32, b = 16, so the plate spans 16–32 on both axes and k below is
                    // 16/24 ≈ 0.67.
                    double b = Math.Round(size * 0.5);
                    var plate = new Rect(size - b, size - b, b, b);
                    dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33)),
                                            null, plate, b * 0.2, b * 0.2);

                    // Контур замка из набора иконок 24×24, масштабированный на плашку.
                    Geometry? lockGlyph = IconSet.Get("lock");
                    if (lockGlyph != null)
                    {
                        double k = b / 24.0;
                        var pen = new Pen(new SolidColorBrush(Color.FromRgb(0xF2, 0xB3, 0x3D)),
                                          2.6)
                        {
                            StartLineCap = PenLineCap.Round,
                            EndLineCap = PenLineCap.Round,
                            LineJoin = PenLineJoin.Round
                        };
                        // Transforms pushed later apply first, so the glyph is scaled down to the
                        // plate and then moved to its corner. The pen width scales as well, giving
                        // 2.6 × 0.67 ≈ 1.7 px at size 32.
                        dc.PushTransform(new TranslateTransform(plate.X, plate.Y));
                        dc.PushTransform(new ScaleTransform(k, k));
                        dc.DrawGeometry(null, pen, lockGlyph);
                        dc.Pop();
                        dc.Pop();
                    }
                }
                var final = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                final.Render(v2);
                final.Freeze();
                return final;
            }
            catch
            {
                return null;
            }
        }
    }
}
