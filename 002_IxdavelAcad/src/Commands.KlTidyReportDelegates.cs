using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using CoreLabels = Ixdavel.Core.Kl;
#pragma warning disable CA1416

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            internal HashSet<ObjectId> ShowIdSet(RowEntry my) { return new HashSet<ObjectId>(my.Show); }
            internal int GetSection(RowEntry my) { return my.Row.Section; }
            internal bool IsSectionTwo(RowEntry my) { return my.Row.Section == 2; }
            /// <summary>
            /// Output never exceeds 90 characters: a 120-character text becomes its first 87
            /// characters plus "...", which makes 90.
            /// </summary>
            internal string GetTruncatedWhat(RowEntry my) { if (my.Row.What.Length <= 90) return my.Row.What; return my.Row.What.Substring(0, 87) + "..."; }
            internal bool IsSectionUpToTwo(RowEntry my) { return my.Row.Section < 3; }
            internal Ui.TidyRow GetRow(RowEntry my) { return my.Row; }
            internal bool IsUsableId(ObjectId my) { return !my.IsNull && !my.IsErased; }
            internal bool IsLiveId(ObjectId my) { return !my.IsNull && !my.IsErased; }
            internal bool IsSectionWithinLimit(RowEntry my) { return my.Row.Section < 3; }
            /// <summary>
            /// Fields are joined with the ASCII unit separator (0x1F) so free text in What or Where
            /// cannot be mistaken for a boundary. The check field is "1" or "0" when enabled and
            /// "-" when disabled; the volume field is empty when DeltaM3 is null.
            /// </summary>
            internal string DescribeRow(RowEntry my) { return $"{my.Row.Section}\x1F{(my.Row.Enabled ? (my.Row.Checked ? "1" : "0") : "-")}\x1F{my.Row.What}\x1F{my.Row.Where}\x1F{(my.Row.DeltaM3.HasValue ? (App.Num(my.Row.DeltaM3.GetValueOrDefault(), "F1") + " m\u00B3") : "")}"; }
            internal string PrependFirstLabel(string my) { return "KLine's name: " + my; }
            internal string DescribeSpan(SharedSpan my) { return $"From {App.Num(my.FromM, "F1")} to {App.Num(my.ToM, "F1")} (onAxis={my.OnAxis})"; }
            internal bool ContainsAnyMarker3(string my) { return my.Contains("Meterial /") || my.Contains("Length /") || my.Contains("Word 'HAS'"); }
            internal string PrependSecondLabel(string my) { return "Duct/GL line -> " + my; }
            internal string DescribeSection2(CoreLabels.TkSection my) { return $"{my.Name}  (Tr{my.TrenchId} @ {my.FromM:F1}m, {my.LengthM:F1}"; }
            internal string SectionLabel(CoreLabels.TkSection my) { return $"{my.Name}  (Tr{my.TrenchId} @ {my.FromM:F1}m, {my.LengthM:F1}"; }
            internal bool IsMarkedSection(string[] my) { return my[2] == "3D-Polyline points"; }
            /// <summary>
            /// Needs at least four fields, since index 3 is read.
            /// </summary>
            internal string JoinFieldsOneThree(string[] my) { return "WARN: KLine " + my[1] + " -> " + my[3]; }
            internal bool HasCheckedDelta(RowEntry my) { return my.Row.Enabled && my.Row.Checked && my.Row.DeltaM3.HasValue; }
            internal double GetDeltaM3(RowEntry my) { return my.Row.DeltaM3.Value; }
            /// <summary>
            /// Ordinal comparison: the prefix match is case-sensitive.
            /// </summary>
            internal bool HasKeyPrefix(RowEntry my) { return my.Row.Key.StartsWith("LAT|", StringComparison.Ordinal); }
            internal bool IsSectionInRange(RowEntry my) { return my.Row.Section < 3; }
            internal string FormatRowLine(RowEntry my) { return "- " + my.Row.Section + ": " + my.Row.What + (my.Row.DeltaM3.HasValue ? (": " + App.Num(my.Row.DeltaM3.GetValueOrDefault(), "F1") + " m\u00B3") : ""); }
            internal bool HasKeyPrefixMatch(RowEntry my) { return my.Row.Key.StartsWith("LAT|", StringComparison.Ordinal); }
            internal string PrependThirdLabel(string my) { return "Lateral excluded from volume " + my; }
            internal bool IsOtherKind(string[] my) { return my[2] != "below KL line" && my[2] != "KL line not seen"; }
            internal string JoinRowFields2(string[] my) { return "BAD: KLine (empty beom " + my[2] + ") " + my[1] + " -> " + my[3]; }
            internal string DescribeSegment(CoreLabels.TrenchSegment my) { return $"{my.Title} @ {App.Num(my.FromM, "F1")}..{App.Num(my.ToM, "F1")}"; }
            internal bool IsMatchingPair(string[] my) { return my[2] == "bilinmeyen" && my[1] == "HATA"; }
            internal bool HasSpans(ValueTuple<TrenchRecord, List<ValueTuple<double, double>>, List<ValueTuple<double, double>>> o) { return !o.Item1.Drawn; }
            /// <summary>
            /// Replace removes every "TL", not only a leading one, so "TL12" gives 12; any name
            /// that is not an integer afterwards gives -1.
            /// </summary>
            internal int ParseSectionNumber(CoreLabels.TkSection my) { if (!int.TryParse(my.Name.Replace("TL", ""), out int mz)) return -1; return mz; }
            internal bool IsPositive(int my) { return my > 0; }
            internal int PassThrough(int my) { return my; }
            internal bool HasNoCables(CoreLabels.TrenchSegment my) { return my.CableCount == 0; }
            internal string GetLineName2(KlLineRecord my) { return my.Name; }
            internal bool IsInEarth(LinePiece my) { return CoreLabels.LayingKinds.InEarth(my.Laying.Kind); }
            internal bool IsNonEmpty8(string my) { return my.Length > 0; }
            /// <summary>
            /// Drops only a repeat of the last item, so adjacent duplicates collapse but
            /// non-adjacent ones stay. Mutates and returns the same list, which suits an aggregate
            /// seed.
            /// </summary>
            internal List<string> AppendIfDifferent(List<string> my, string mz) { if (my.Count == 0 || my[my.Count - 1] != mz) my.Add(mz); return my; }
            internal bool IsSectionOne(RowEntry my) { return my.Row.Section == 1; }
            internal bool IsEnabledSectionTwo(RowEntry my) { return my.Row.Section == 2 && my.Row.Enabled; }
            internal bool IsEnabledUpToTwo(RowEntry my) { return my.Row.Section < 3 && my.Row.Enabled; }
            /// <summary>
            /// A null DeltaM3 compares as false here, so rows without a volume are excluded.
            /// </summary>
            internal bool IsNegativeDeltaSectionTwo(RowEntry my) { return my.Row.Section == 2 && my.Row.DeltaM3 < 0; }
            /// <summary>
            /// Value throws on null; only call after a filter such as HasCheckedDelta.
            /// </summary>
            internal double GetDeltaValue(RowEntry my) { return my.Row.DeltaM3.Value; }
        }
    }
}
