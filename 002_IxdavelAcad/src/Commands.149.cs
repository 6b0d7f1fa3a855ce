using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Txt = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands {

  private sealed partial class DelegateCache {
    /// <summary>
    /// These are filled on first use through ??= and then reused, so each delegate is created once.
    /// </summary>
    public static Func<TrenchRecord, long> HandleKeySelector;
    public static Func<(KlLineRecord, List<SharedSpan>), bool> LineHasSpansSelector;
    public static Func<SharedSpan, string> SpanLabelSelector;
    public static Func<(KlLineRecord, List<SharedSpan>), string> LineSpanLabelSelector;
    public static Func<double, string> MeterFormatSelector;
    public static Func<KlLineRecord, string> LineNameSelector;
    public static Func<TrenchRecord, string> TrenchLabelSelector;
    public static Func<TrenchRecord, bool> HasMembersSelector;
    public static Func<string, string> TrimSelector;
    public static Func<string, bool> NonEmptySelector;
    public static Func<(double, double), double> SpanLengthSelector;


    internal long GetHandleValue(TrenchRecord my) => my.Id.Handle.Value;

    internal bool HasSpans((KlLineRecord, List<SharedSpan>) x) => x.Item2.Count > 0;

    internal string LabelText((KlLineRecord, List<SharedSpan>) x) =>
      x.Item1.Name + Txt.GetString53() + string.Join(Txt.GetString53(), x.Item2.Select(SpanLabelSelector ??= Instance.FormatSpanRange));

    /// <summary>
    /// Min and Max print the range in ascending order whichever way the span runs along the trench.
    /// </summary>
    internal string FormatSpanRange(SharedSpan my) =>
      $"{Txt.LookupString16504()}{Math.Min(my.TrenchFromM, my.TrenchToM).ToString(Txt.GetString1718())}{Txt.GetString2035()}{Math.Max(my.TrenchFromM, my.TrenchToM).ToString(Txt.GetString1718())}{Txt.GetString482()}";

    internal string FormatMeters(double my) => my.ToString(Txt.GetString2051(), CultureInfo.InvariantCulture);

    internal string GetLineName3(KlLineRecord my) => my.Name;

    internal string FormatTrench(TrenchRecord my) => $"{my.Id.Handle}{Txt.GetString650()}{my.Name}{Txt.GetString644()}";


    internal double GetDigM3(Ixdavel.Core.Kl.TrenchSegment my) => my.DigM3;

    internal bool HasMembers3(TrenchRecord my) => my.Members.Count > 0;

    internal string TrimText6(string my) => my.Trim();

    internal bool IsNonEmpty6(string my) => my.Length > 0;

    /// <summary>
    /// This is the range length, and it is negative if the bounds are reversed.
    /// </summary>
    internal double DescribeCountedItem((double, double) r) => r.Item2 - r.Item1;
  }
}
