/*
 * Small helper methods used as predicates, selectors, accumulators and formatters over tidy-report
 * rows (RowEntry), drawing object ids, core sections and trench segments, and over rows already
 * split into string field arrays. Each method reads only its argument, so none depends on call
 * order or shared state.
 */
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
            /// <summary>
            /// Duplicate ids in entry.Show collapse to one, and the set is a new collection apart
            /// from the entry.
            /// </summary>
            internal HashSet<ObjectId> ShowIdSet(RowEntry entry) { return new HashSet<ObjectId>(entry.Show); }
            internal int GetSection(RowEntry entry) { return entry.Row.Section; }
            internal bool IsSectionTwo(RowEntry entry) { return entry.Row.Section == 2; }
            /// <summary>
            /// A What of 90 characters or fewer is returned unchanged; a 100-character one becomes
            /// its first 87 characters plus "...", so the result is still 90 characters.
            /// </summary>
            internal string GetTruncatedWhat(RowEntry entry) { if (entry.Row.What.Length <= 90) return entry.Row.What; return entry.Row.What.Substring(0, 87) + "..."; }
            internal bool IsSectionUpToTwo(RowEntry entry) { return entry.Row.Section < 3; }
            internal Ui.TidyRow GetRow(RowEntry entry) { return entry.Row; }
            /// <summary>
            /// A null or erased id is rejected, so only ids that still refer to a live object pass.
            /// </summary>
            internal bool IsUsableId(ObjectId id) { return !id.IsNull && !id.IsErased; }
            internal bool IsLiveId(ObjectId id) { return !id.IsNull && !id.IsErased; }
            internal bool IsSectionWithinLimit(RowEntry entry) { return entry.Row.Section < 3; }
            /// <summary>
            /// Builds five fields separated by the U+001F unit separator: section, check state,
            /// What, Where and volume. The check state is "1" or "0" when the row is enabled and
            /// "-" when it is disabled. The volume is DeltaM3 formatted by App.Num with "F1" plus "
            /// m³", or empty when there is no delta.
            /// </summary>
            internal string DescribeRow(RowEntry entry) { return $"{entry.Row.Section}\x1F{(entry.Row.Enabled ? (entry.Row.Checked ? "1" : "0") : "-")}\x1F{entry.Row.What}\x1F{entry.Row.Where}\x1F{(entry.Row.DeltaM3.HasValue ? (App.Num(entry.Row.DeltaM3.GetValueOrDefault(), "F1") + " m\u00B3") : "")}"; }
            internal string PrependFirstLabel(string s) { return "KLine's name: " + s; }
            internal string DescribeSpan(SharedSpan span) { return $"From {App.Num(span.FromM, "F1")} to {App.Num(span.ToM, "F1")} (onAxis={span.OnAxis})"; }
            internal bool ContainsAnyMarker3(string s) { return s.Contains("Meterial /") || s.Contains("Length /") || s.Contains("Word 'HAS'"); }
            internal string PrependSecondLabel(string s) { return "Duct/GL line -> " + s; }
            internal string DescribeSection2(CoreLabels.TkSection section) { return $"{section.Name}  (Tr{section.TrenchId} @ {section.FromM:F1}m, {section.LengthM:F1}"; }
            internal string SectionLabel(CoreLabels.TkSection section) { return $"{section.Name}  (Tr{section.TrenchId} @ {section.FromM:F1}m, {section.LengthM:F1}"; }
            /// <summary>
            /// Expects at least three fields; index 2 is compared exactly, including case.
            /// </summary>
            internal bool IsMarkedSection(string[] fields) { return fields[2] == "3D-Polyline points"; }
            /// <summary>
            /// Reads indexes 1 and 3, so the array needs at least four elements.
            /// </summary>
            internal string JoinFieldsOneThree(string[] fields) { return "WARN: KLine " + fields[1] + " -> " + fields[3]; }
            internal bool HasCheckedDelta(RowEntry entry) { return entry.Row.Enabled && entry.Row.Checked && entry.Row.DeltaM3.HasValue; }
            /// <summary>
            /// Nullable.Value throws when DeltaM3 is empty, so call this only on rows that passed a
            /// check such as HasCheckedDelta.
            /// </summary>
            internal double GetDeltaM3(RowEntry entry) { return entry.Row.DeltaM3.Value; }
            internal bool HasKeyPrefix(RowEntry entry) { return entry.Row.Key.StartsWith("LAT|", StringComparison.Ordinal); }
            internal bool IsSectionInRange(RowEntry entry) { return entry.Row.Section < 3; }
            /// <summary>
            /// For section 2, What "X" and a delta, this gives "- 2: X: " followed by the App.Num
            /// "F1" text and " m³"; without a delta it stops after What.
            /// </summary>
            internal string FormatRowLine(RowEntry entry) { return "- " + entry.Row.Section + ": " + entry.Row.What + (entry.Row.DeltaM3.HasValue ? (": " + App.Num(entry.Row.DeltaM3.GetValueOrDefault(), "F1") + " m\u00B3") : ""); }
            internal bool HasKeyPrefixMatch(RowEntry entry) { return entry.Row.Key.StartsWith("LAT|", StringComparison.Ordinal); }
            internal string PrependThirdLabel(string s) { return "Lateral excluded from volume " + s; }
            internal bool IsOtherKind(string[] fields) { return fields[2] != "below KL line" && fields[2] != "KL line not seen"; }
            /// <summary>
            /// Reads indexes 1 to 3, so the array needs at least four elements.
            /// </summary>
            internal string JoinRowFields2(string[] fields) { return "BAD: KLine (empty beom " + fields[2] + ") " + fields[1] + " -> " + fields[3]; }
            internal string DescribeSegment(CoreLabels.TrenchSegment seg) { return $"{seg.Title} @ {App.Num(seg.FromM, "F1")}..{App.Num(seg.ToM, "F1")}"; }
            internal bool IsMatchingPair(string[] fields) { return fields[2] == "bilinmeyen" && fields[1] == "HATA"; }
            /// <summary>
            /// Returns true whenever the record is not drawn; the two span lists are not looked at.
            /// </summary>
            internal bool HasSpans(ValueTuple<TrenchRecord, List<ValueTuple<double, double>>, List<ValueTuple<double, double>>> o) { return !o.Item1.Drawn; }
            /// <summary>
            /// Every "TL" is removed before parsing, so "TL12" gives 12, while "TLx" fails to parse
            /// and gives -1.
            /// </summary>
            internal int ParseSectionNumber(CoreLabels.TkSection section) { if (!int.TryParse(section.Name.Replace("TL", ""), out int number)) return -1; return number; }
            internal bool IsPositive(int n) { return n > 0; }
            internal int PassThrough(int n) { return n; }
            internal bool HasNoCables(CoreLabels.TrenchSegment seg) { return seg.CableCount == 0; }
            internal string GetLineName2(KlLineRecord line) { return line.Name; }
            internal bool IsInEarth(LinePiece piece) { return CoreLabels.LayingKinds.InEarth(piece.Laying.Kind); }
            internal bool IsNonEmpty8(string s) { return s.Length > 0; }
            /// <summary>
            /// Drops an item only when it equals the last one, so "a","a","b","a" leaves
            /// "a","b","a". The passed list is changed and returned.
            /// </summary>
            internal List<string> AppendIfDifferent(List<string> list, string item) { if (list.Count == 0 || list[list.Count - 1] != item) list.Add(item); return list; }
            internal bool IsSectionOne(RowEntry entry) { return entry.Row.Section == 1; }
            internal bool IsEnabledSectionTwo(RowEntry entry) { return entry.Row.Section == 2 && entry.Row.Enabled; }
            internal bool IsEnabledUpToTwo(RowEntry entry) { return entry.Row.Section < 3 && entry.Row.Enabled; }
            /// <summary>
            /// The lifted comparison is false when DeltaM3 is null, so rows without a delta never
            /// match.
            /// </summary>
            internal bool IsNegativeDeltaSectionTwo(RowEntry entry) { return entry.Row.Section == 2 && entry.Row.DeltaM3 < 0; }
            internal double GetDeltaValue(RowEntry entry) { return entry.Row.DeltaM3.Value; }
        }
    }
}
