using System;

namespace Ixdavel.Core.Scheme {
  /// <summary>Параметры листа бумаги для компоновки чертежей: размеры рамки и внутренней области.</summary>
  public sealed class KtpFormat {
    /// <summary>
    /// This key is kept apart from the fixed formats in All.
    /// </summary>
    public const string AutoKey = "auto";
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public double W { get; set; }
    public double H { get; set; }

    public static readonly KtpFormat[] All = {
      new KtpFormat { Key = "A1", Title = "А1 (594×841)", W = 891, H = 420 },
      new KtpFormat { Key = "A2", Title = "А2 (420×594)", W = 891, H = 420 },
      new KtpFormat { Key = "A3", Title = "А3 (297×420)", W = 1189, H = 420 },
      new KtpFormat { Key = "A4", Title = "А4 (297×210)", W = 1261, H = 297 },
      new KtpFormat { Key = "A4h", Title = "А4 поперёк (210×297)", W = 594, H = 420 }
    };
    public static KtpFormat Of(string key) {
      // An unknown or null key falls back to the first entry of All rather than failing.
      return Array.Find(All, a => a.Key == key) ?? All[0];
    }
    /// <summary>Формат для листов, не вмещающихся в заданный; null, если замены нет.</summary>
    public static KtpFormat Larger(KtpFormat f) {
      // Only A1 and A2 have a replacement; for every other format the caller gets null and must
      // handle it.
      return f.Key == "A2" || f.Key == "A1" ? Of("A3") : null;
    }
  }

  /// <summary>Прямоугольная область чертежа: поле, рамка или внутренняя область листа.</summary>
  public sealed class KtpBox {
    public double Left { get; set; }
    public double Right { get; set; }
    public double Top { get; set; }
    public double Bottom { get; set; }
  }
}
