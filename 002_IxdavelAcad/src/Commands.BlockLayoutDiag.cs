/*
 * A nested cache of small delegate targets (trimming, splitting, name and id projections, filters
 * and text formatters) for queries over trench spans, line pieces, sections and remarks, plus one
 * diagnostic method, WriteLayoutReport. SpanTextSelector is a static field that is filled on first
 * use and then shared, so LabelText can hand the same FormatTrenchRange delegate to Select on
 * every call. WriteLayoutReport opens a single read transaction and makes two passes. The first
 * pass aggregates block references per definition name across all layouts. The second pass
 * inspects each definition's direct children and writes one text report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad
{
    /// <summary>Команды AutoCAD плагина.</summary>
    public partial class Commands
    {
        [Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Assigned lazily by LabelText through ??= and reused on every later call, so only one
            /// delegate instance is ever created for span formatting.
            /// </summary>
            public static Func<SharedSpan, string> SpanTextSelector;
            public static Func<object, string> ObjectTextSelector;
            public static Func<KeyValuePair<string, int>, string> PairTextSelector;
            public static Func<KeyValuePair<string, int>, string> PairFormatSelector;

            internal string TrimText8(string s)
            {
                return s.Trim();
            }

            internal bool IsNonEmpty5(string s)
            {
                return s.Length > 0;
            }

            /// <summary>
            /// With StringSplitOptions.None, consecutive spaces produce empty tokens. For example,
            /// "a  b" yields ["b"] only after dropping "a" and the empty string between the spaces
            /// is kept as well. Skip(1) discards the first token whatever it is.
            /// </summary>
            internal IEnumerable<string> SkipFirstToken(string s)
            {
                return s.Split(' ', StringSplitOptions.None).Skip(1);
            }

            internal IEnumerable<string> SplitByComma(string s)
            {
                return s.Split(',', StringSplitOptions.None);
            }

            internal string TrimInput(string s)
            {
                return s.Trim();
            }

            internal bool HasContent2(string s)
            {
                return s.Length > 0;
            }

            internal ObjectId GetLineId5(KlLineRecord line)
            {
                return line.Id;
            }

            internal string GetLineName5(KlLineRecord line)
            {
                return line.Name;
            }

            /// <summary>
            /// The tuple pairs a label with its shared spans. Only entries with at least one span
            /// pass, which keeps LabelText from producing a bare label with nothing after it.
            /// </summary>
            internal bool HasSpans((string, List<SharedSpan>) x)
            {
                return x.Item2.Count > 0;
            }

            /// <summary>
            /// The label is followed by the same separator that also joins the spans. Each span is
            /// rendered by FormatTrenchRange through the cached SpanTextSelector.
            /// </summary>
            internal string LabelText((string, List<SharedSpan>) x)
            {
                return x.Item1 + StringTable.GetString53()
                    + string.Join(StringTable.GetString53(), x.Item2.Select(SpanTextSelector ??= Instance.FormatTrenchRange));
            }

            /// <summary>
            /// Min and Max order the two trench positions, so the range reads low to high whichever
            /// direction the span runs. For example, TrenchFromM 12.5 and TrenchToM 3 print 3
            /// first, then 12.5.
            /// </summary>
            internal string FormatTrenchRange(SharedSpan span)
            {
                return StringTable.GetString481()
                    + Math.Min(span.TrenchFromM, span.TrenchToM).ToString(StringTable.GetString1718())
                    + StringTable.GetString2035()
                    + Math.Max(span.TrenchFromM, span.TrenchToM).ToString(StringTable.GetString1718())
                    + StringTable.GetString482();
            }

            /// <summary>
            /// Despite the name, this returns only the count stored in the pair and ignores the
            /// key.
            /// </summary>
            internal int BuildSummaryRow(KeyValuePair<string, int> kv)
            {
                return kv.Value;
            }

            internal double GetFromM3(TrenchSegment seg)
            {
                return seg.FromM;
            }

            internal int GetSlot(TrenchSegment seg)
            {
                return seg.Slot;
            }

            internal string GetOccupancyLineName(CableOccupancy occ)
            {
                return occ.LineName;
            }

            /// <summary>
            /// Renders the piece's from and to positions, then its laying kind. When Shared is
            /// non-null it appends the shared trench's name after a marker; otherwise it appends a
            /// different table string.
            /// </summary>
            internal string FormatLinePiece(LinePiece piece)
            {
                return piece.FromM.ToString(StringTable.GetString1718())
                    + StringTable.GetString2035()
                    + piece.ToM.ToString(StringTable.GetString1718())
                    + StringTable.GetString53()
                    + piece.Laying.Kind
                    + (piece.Shared != null ? StringTable.GetString5818() + piece.Shared.Trench.Name : StringTable.GetString30());
            }

            /// <summary>
            /// A segment counts as free only when it carries zero cables and is not flagged Own.
            /// Own segments stay excluded even when empty.
            /// </summary>
            internal bool IsFreeSegment(TrenchSegment seg)
            {
                return seg.CableCount == 0 && !seg.Own;
            }

            /// <summary>
            /// The array must have at least three elements; a shorter split throws
            /// IndexOutOfRangeException.
            /// </summary>
            internal bool HasMarkerAtIndexTwo(string[] parts)
            {
                return parts[2] == StringTable.GetString5132();
            }

            internal string TrimLabel(string s)
            {
                return s.Trim();
            }

            internal bool IsValidId(ObjectId id)
            {
                return !id.IsNull;
            }

            internal string ReadLineName(KlLineRecord line)
            {
                return line.Name;
            }

            internal ObjectId ReadLineId(KlLineRecord line)
            {
                return line.Id;
            }

            internal bool StartsWithPrefix3(string s)
            {
                return s.StartsWith(StringTable.GetString16693());
            }

            internal string BuildSummaryRow(KeyValuePair<string, SubstationResult> kv)
            {
                return kv.Key;
            }

            internal SubstationResult EntryKey(KeyValuePair<string, SubstationResult> kv)
            {
                return kv.Value;
            }

            internal string DescribePointGroup(KeyValuePair<string, string> kv)
            {
                return kv.Key;
            }

            internal string FormatCountEntry(KeyValuePair<string, string> kv)
            {
                return kv.Value;
            }

            /// <summary>
            /// Parsing uses the invariant culture, so "2.5" is read the same on any machine locale.
            /// Malformed text throws FormatException rather than returning a default.
            /// </summary>
            internal double ParseInvariant(string s)
            {
                return double.Parse(s, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Same test as LacksToken below: true when the marker string does not occur anywhere
            /// in s.
            /// </summary>
            internal bool LacksMarker(string s)
            {
                return !s.Contains(StringTable.GetString8368());
            }

            internal bool LacksToken(string s)
            {
                return !s.Contains(StringTable.GetString8368());
            }

            /// <summary>
            /// Returns the signed length Item2 minus Item1, for example (2.0, 5.5) gives 3.5.
            /// Reversed pairs give a negative value, since no ordering is applied.
            /// </summary>
            internal double GetInstallationName((double, double) p)
            {
                return p.Item2 - p.Item1;
            }

            internal double HeadColumnsAllMatch((double, double) p)
            {
                return p.Item2 - p.Item1;
            }

            internal string FormatSectionRange(TkSection section)
            {
                return section.Name
                    + StringTable.GetString53()
                    + section.FromM.ToString(StringTable.GetString1718())
                    + StringTable.GetString2035()
                    + section.ToM.ToString(StringTable.GetString1718());
            }

            /// <summary>
            /// The Z coordinate is dropped; only X and Y carry over into the 2D point.
            /// </summary>
            internal Point2d ToPoint2d(Point3d pt)
            {
                return new Point2d(pt.X, pt.Y);
            }

            internal bool RemarkMatches2(Remark remark)
            {
                return remark.Text.Contains(StringTable.GetString16694());
            }

            internal string PrefixRemarkText(Remark remark)
            {
                return StringTable.GetString1377() + remark.Text;
            }

            /// <summary>
            /// IsLeft and IsRight are exact complements, so filtering a pair list with both splits
            /// it into two disjoint groups.
            /// </summary>
            internal bool IsLeft(KlSection.Pair pair)
            {
                return pair.Left;
            }

            internal bool IsRight(KlSection.Pair pair)
            {
                return !pair.Left;
            }

            internal string FormatCableLabel2(SectionCable cable)
            {
                return cable.Number.ToString() + StringTable.GetString53() + cable.LineName;
            }

            /// <summary>
            /// The side word is chosen from pair.Left, and the axis offset in millimetres is
            /// formatted with a table format string before a trailing suffix.
            /// </summary>
            internal string FormatPairCaption(KlSection.Pair pair)
            {
                return pair.Caption
                    + StringTable.GetString53()
                    + (pair.Left ? StringTable.GetString5822() : StringTable.GetString5821())
                    + StringTable.GetString53()
                    + pair.AxisMm.ToString(StringTable.GetString342())
                    + StringTable.GetString2052();
            }

            /// <summary>Отладочный дамп: все вхождения блоков по листам чертежа с dynamic-свойствами,
            /// атрибутами, габаритом и составом прямых потомков определения. Результат — текстовый файл
            /// во временной папке (перезаписывается).</summary>
            internal void WriteLayoutReport()
            {
                Database db = Doc.Database;
                var sb = new StringBuilder();
                // Keyed by definition name with ordinal comparison, so the report order is stable.
                // Each value tracks the reference count, the layouts used, per-property value
                // histograms, allowed-value lists, attribute samples per tag, and the definition
                // id for the second pass.
                var blocks = new SortedDictionary<string, (int Count, SortedSet<string> Layouts,
                    Dictionary<string, SortedDictionary<string, int>> DynProps, Dictionary<string, string> DynRange,
                    Dictionary<string, SortedSet<string>> AttrTags, ObjectId Id)>(StringComparer.Ordinal);

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId btrId in bt)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        // Only layout-owned records (model and paper spaces) are scanned, so
                        // references nested inside other block definitions are not counted.
                        if (!btr.IsLayout) continue;
                        string layoutName = ((Layout)tr.GetObject(btr.LayoutId, OpenMode.ForRead)).LayoutName;
                        foreach (ObjectId eId in btr)
                        {
                            // Filtering on the DXF class name before opening avoids a GetObject
                            // call for every non-matching entity; the as-cast below still guards
                            // the type.
                            if (eId.ObjectClass.DxfName != StringTable.GetString599()) continue;
                            var br = tr.GetObject(eId, OpenMode.ForRead) as BlockReference;
                            if (br == null) continue;
                            // A dynamic reference points to an anonymous variant, so it is
                            // resolved to its dynamic definition. This groups all variants under
                            // one name and one definition id.
                            ObjectId doefId = br.IsDynamicBlock ? br.DynamicBlockTableRecord : br.BlockTableRecord;
                            string name = ((BlockTableRecord)tr.GetObject(doefId, OpenMode.ForRead)).Name;
                            // The aggregate is a value tuple, so agg is a copy. The collections
                            // inside it are shared references and update in place, but Count does
                            // not; that is why the tuple is stored back at the end of the loop.
                            if (!blocks.TryGetValue(name, out var agg))
                                agg = (0, new SortedSet<string>(), new Dictionary<string, SortedDictionary<string, int>>(),
                                    new Dictionary<string, string>(), new Dictionary<string, SortedSet<string>>(), doefId);
                            agg.Count++;
                            agg.Layouts.Add(layoutName);
                            if (br.IsDynamicBlock)
                                foreach (DynamicBlockReferenceProperty p in br.DynamicBlockReferencePropertyCollection)
                                {
                                    if (!agg.DynProps.TryGetValue(p.PropertyName, out var vals))
                                        agg.DynProps[p.PropertyName] = vals = new SortedDictionary<string, int>(StringComparer.Ordinal);
                                    string vs = Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                                    // Builds a histogram of each property's values, keyed by the
                                    // invariant-culture text of the value.
                                    vals[vs] = vals.TryGetValue(vs, out int c) ? c + 1 : 1;
                                    // Allowed values are captured once per property name, from the
                                    // first reference that yields a non-empty list. Any exception
                                    // from GetAllowedValues is swallowed so one odd property does
                                    // not abort the dump.
                                    if (!agg.DynRange.ContainsKey(p.PropertyName))
                                        try { object[] av = p.GetAllowedValues(); if (av != null && av.Length > 0) agg.DynRange[p.PropertyName] = string.Join(StringTable.GetString525(), av.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))); }
                                        catch { }
                                }
                            foreach (ObjectId aId in br.AttributeCollection)
                            {
                                var ar = tr.GetObject(aId, OpenMode.ForRead) as AttributeReference;
                                if (ar == null) continue;
                                if (!agg.AttrTags.TryGetValue(ar.Tag, out var samp))
                                    agg.AttrTags[ar.Tag] = samp = new SortedSet<string>(StringComparer.Ordinal);
                                // At most 12 distinct sample texts are kept per tag. Because the
                                // set is a SortedSet, repeated texts do not use up the limit.
                                if (samp.Count < 12) samp.Add(ar.TextString);
                            }
                            // This write-back is required for the incremented Count to persist,
                            // since agg is a copy.
                            blocks[name] = agg;
                        }
                    }

                    // The second pass runs in the same transaction, walking definitions in sorted
                    // name order.
                    foreach (KeyValuePair<string, (int Count, SortedSet<string> Layouts,
                        Dictionary<string, SortedDictionary<string, int>> DynProps, Dictionary<string, string> DynRange,
                        Dictionary<string, SortedSet<string>> AttrTags, ObjectId Id)> kv in blocks)
                    {
                        var agg = kv.Value;
                        var doef = (BlockTableRecord)tr.GetObject(agg.Id, OpenMode.ForRead);
                        var dist = new SortedDictionary<string, int>(StringComparer.Ordinal);
                        Extents3d? extent = null;
                        // Only direct children of the definition are counted by DXF name; entities
                        // inside nested block references are not expanded.
                        foreach (ObjectId cid in doef)
                        {
                            var ent = (Entity)tr.GetObject(cid, OpenMode.ForRead);
                            dist[cid.ObjectClass.DxfName] = dist.TryGetValue(cid.ObjectClass.DxfName, out int c) ? c + 1 : 1;
                            // GeometricExtents can throw for some entities, and those are skipped.
                            // Extents3d is a struct, so the union is built on a local copy and
                            // then reassigned to the nullable.
                            try {
                                Extents3d ex = ent.GeometricExtents;
                                if (extent == null) extent = ex; else { Extents3d e = extent.Value; e.AddExtents(ex); extent = e; }
                            } catch { }
                        }
                        // Width by height uses at most one decimal, so 120 by 45.25 prints as
                        // 120×45.3. A dash is printed when no child produced extents.
                        string size = extent is Extents3d x ? $"{x.MaxPoint.X - x.MinPoint.X:0.#}×{x.MaxPoint.Y - x.MinPoint.Y:0.#}" : "—";
                        sb.AppendLine($"—— [{kv.Key}](все блоки чертежа: N={agg.Count}) листы={string.Join(", ", agg.Layouts)} · isDynBlock={doef.IsDynamicBlock} · габарит={size} · потомки(прямые): {string.Join(", ", dist.Select(d => $"{d.Key}×{d.Value}"))}");
                        foreach (KeyValuePair<string, SortedDictionary<string, int>> dp in agg.DynProps)
                            sb.AppendLine($"    dyn {dp.Key}: {string.Join(", ", dp.Value.Select(v => $"{v.Key}×{v.Value}"))}{(agg.DynRange.TryGetValue(dp.Key, out string ar) ? "  ардх: " + ar : string.Empty)}");
                        foreach (KeyValuePair<string, SortedSet<string>> at in agg.AttrTags)
                            sb.AppendLine($"    атр {at.Key}: {string.Join(StringTable.GetString1377(), at.Value)}");
                    }
                    // Commit only closes the read-only transaction; nothing in the database is
                    // modified.
                    tr.Commit();
                }

                // The output folder comes from an environment variable when it is set and
                // non-empty; otherwise the system temp path is used.
                string tempDir = Environment.GetEnvironmentVariable(StringTable.GetString2088());
                // The file is written as UTF-8 with a byte-order mark, and any earlier report with
                // the same name is replaced.
                File.WriteAllText(Path.Combine(string.IsNullOrEmpty(tempDir) ? Path.GetTempPath() : tempDir, StringTable.GetString16702()), sb.ToString(), new UTF8Encoding(true));
            }

            internal string ToInvariantString(object value)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Produces the same text as the DescribePointGroup overload below: the key, a
            /// separator, then the integer value.
            /// </summary>
            internal string EntryKey(KeyValuePair<string, int> kv)
            {
                return kv.Key + StringTable.GetString343() + kv.Value.ToString();
            }

            internal string DescribePointGroup(KeyValuePair<string, int> kv)
            {
                return kv.Key + StringTable.GetString343() + kv.Value;
            }
        }
    }
}
