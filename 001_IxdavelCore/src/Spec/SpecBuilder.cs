/*
 * Builds the material specification (bill of materials) for a list of poles from reference data.
 * For each pole, ForPole picks the support variant, scales its rows by the pole's options, and
 * swaps clamps that do not fit the wire sections. Bom adds installation and assembly rows, sums
 * equal positions across all poles, merges their notes and turns clamp notes into warnings. It
 * then emits numbered section headings, each followed by its rows. BomByPurpose does the same but
 * groups by purpose, splitting main-line and branch poles. PoleList, LeaderLine,
 * WithoutCableJoints and PostName are separate helpers for other listings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Spec
{
    /// <summary>
    /// Builds the specification of materials for poles, installations and assemblies,
    /// scaled by quantity and grouped into sections.
    /// </summary>
    public static class SpecBuilder
    {
        // Section headings of the specification
        public const string PurposeLine = "Воздушная линия 0,38 кВ — магистраль";
        public const string PurposeBranch = "Ответвления";
        public const string PurposeMetering = "Учёт электроэнергии";
        public const string PurposeLighting = "Наружное освещение";
        public const string PurposeGrounding = "Заземление";
        public const string PurposeOther = "Установки на опорах";

        // Ranks of outdoor-lighting materials; the tens digit picks the group heading (see SortFlatMaterial).
        public const int RankEnPole = 11;
        public const int RankEnBracket = 12;
        public const int RankEnLamp = 13;
        public const int RankEnFoundation = 14;
        public const int RankEnPanel = 15;
        public const int RankEnWire = 16;
        public const int RankEnCable = 21;
        public const int RankEnPipe = 22;
        public const int RankEnTape = 23;
        public const int RankEnMaterial = 24;
        public const int RankEnEndJoint = 25;
        public const int RankEnJoint = 26;

        // Headings and row names of outdoor-lighting materials.
        public const string EnPolesHeading = "Опоры освещения";
        public const string EnCablesHeading = "Кабельные линии освещения";
        public const string CableJointRow = "Муфта термоусаживаемая";

        // Sections for building entries, cable lines and outdoor lighting.
        public const string EntriesSection = "Вводы в здания";
        public const string KlSection = "Кабельные линии в земле";
        public const string Kl04Section = "КЛ-0,4 кВ";
        public const string KlMaterialsSection = "Кабельные линии: траншеи и защита";
        public const string EnSection = "Наружное освещение";

        /// <summary>
        /// Specification lines of one pole for the chosen variant, scaled by quantity.
        /// Clamps that do not fit the sections of the main and branch wires are replaced.
        /// </summary>
        public static List<SpecLine> ForPole(SupportInfo support, PoleOptions o, ReferenceData reference)
        {
            var result = new List<SpecLine>();
            if (support.Variants.Count == 0) return result;
            // Out-of-range variant indexes are clamped rather than rejected: with two variants, an
            // index of 5 picks variant 1 and an index of -1 picks variant 0.
            var variant = support.Variants[Math.Min(Math.Max(o.VariantIndex, 0), support.Variants.Count - 1)];

            foreach (var row in variant.Rows)
            {
                // Rows whose quantity works out to zero or less for these options are dropped, so
                // they never reach the clamp expansion.
                var qty = Quantity(row, o);
                if (qty <= 0) continue;
                // A missing reference item is allowed; the mass then falls back to the mass text
                // printed on the row.
                reference.Items.TryGetValue(row.ItemKey, out var item);

                var name = row.Name;
                // Rows that carry a no-break quantity drop their printed note.
                var note = row.HasNoBreak ? "" : row.Note;

                // The post takes its name for the ice region and its mass from the printed row.
                double? mass = item?.MassKg;
                // For the post, the printed mass is used even when the reference item has a mass,
                // because the row's mass goes with the name chosen for the ice region.
                if (row.ItemKey == ColumnOps.SupportPostItem)
                {
                    name = PostName(row.Name, o.IceRegion);
                    mass = ParseMass(row.MassText);
                }
                else if (mass == null)
                {
                    mass = ParseMass(row.MassText);
                }

                result.Add(new SpecLine
                {
                    ItemKey = row.ItemKey,
                    Name = name,
                    Designation = row.Designation,
                    Unit = row.Unit,
                    Qty = qty,
                    MassKg = mass,
                    Note = note,
                    Source = support.Source,
                });
            }

            // clamps by wire section
            ExpandLineContacts(result, o, reference);
            return result;
        }

        /// <summary>Replaces clamps that do not fit the sections of the main and branch wires.</summary>
        private static void ExpandLineContacts(List<SpecLine> result, PoleOptions o, ReferenceData reference)
        {
            // Zero and negative sections are dropped. If neither list has a positive section,
            // clamps are left as printed.
            var mainSections = o.MainSections.Where(m => m > 0).ToList();
            var branchSections = o.BranchSections.Where(s => s > 0).ToList();
            if (mainSections.Count == 0 && branchSections.Count == 0) return;

            // Clamps fixed on the post take the main wire, so the other clamps only serve the branches.
            var columnClamps = result.Any(l => reference.Items.TryGetValue(l.ItemKey, out var clampItem)
                && clampItem.Fixing == ColumnOps.SupportPost);

            // in reverse order: replacement rows are inserted after the current one
            for (var i = result.Count - 1; i >= 0; i--)
            {
                var line = result[i];
                if (!reference.Items.TryGetValue(line.ItemKey, out var item)) continue;
                // Items with no fixing, or no lower section bound, are not treated as clamps.
                if (item.Fixing.Length == 0) continue;

                List<int> joints;
                if (item.SectionFromMm2 != null)
                {
                    // A post clamp is tested once per distinct main section. Other clamps take
                    // only the branch sections when post clamps exist, otherwise main plus branch
                    // sections. Duplicates are kept there, so each entry counts as one side when
                    // quantities are split.
                    joints = item.Fixing == ColumnOps.SupportPost
                        ? mainSections.Distinct().ToList()
                        : (columnClamps ? branchSections
                            : mainSections.Concat(branchSections).ToList());
                    // With no sections to test, the clamp is kept as printed.
                    if (joints.Count == 0) continue;
                    SplitByJoint(line, joints, item, i, result, reference, o);
                }
            }
        }

        /// <summary>Moves the clamps of the wire sections the item does not fit to a fitting item.</summary>
        private static void SplitByJoint(SpecLine line, List<int> joints, ItemInfo item, int index, List<SpecLine> result,
            ReferenceData reference, PoleOptions o)
        {
            // Only sections outside the item's range need another clamp. If every section fits,
            // the row stays untouched.
            var misfits = joints.Where(mm2 => !item.FitsSection(mm2)).ToList();
            if (misfits.Count == 0) return;

            // Fitting item of the same fixing first; a post clamp may also be replaced by an item that fits a post.
            ItemInfo? Closest(int mm2) => reference.Items.Values
                .Where(other => other.Key != item.Key && other.FitsSection(mm2)
                    && (other.Fixing == item.Fixing || item.Fixing == ColumnOps.SupportPost && other.AlsoSupport))
                .OrderBy(other => other.Fixing != item.Fixing ? 1 : 0)
                .FirstOrDefault();

            var sizedNote = string.Format("{0} ({1}–{2} mm²; essence {3})",
                Naming(line.Name), item.SectionFromMm2, item.SectionToMm2, Section(item));
            // The row's quantity is split evenly over the sides only when it divides exactly. For
            // example, 6 clamps over joints [70, 35, 35] gives 2 per side. Three clamps over [16,
            // 25] gives Math.Round(1.5) = 2, and 2×2 ≠ 3, so the split is not uniform.
            var perSide = (int)Math.Round(line.Qty / joints.Count);
            var uniform = perSide > 0 && Math.Abs(perSide * joints.Count - line.Qty) < 1e-9;

            var groups = new List<(int Section, double Qty)>();
            if (uniform)
            {
                // In the uniform case, each misfit section gets perSide times the number of times
                // it occurs. For example, [70, 35, 35] with an item fitting only 70 yields one
                // group (35, 4).
                groups.AddRange(misfits.GroupBy(mm2 => mm2)
                    .Select(group => (group.Key, perSide * (double)group.Count())));
            }
            else if (misfits.Count == joints.Count
                     && misfits.Distinct().Select(mm2 => Closest(mm2)).Distinct().Count() == 1)
            {
                groups.Add((misfits.Min(), line.Qty));
            }
            else
            {
                // Otherwise the clamps cannot be divided by side. The row is left unchanged, and
                // only a note listing the sections is attached; it later becomes a warning.
                line.ClampNote = sizedNote + " — " +
                                 string.Join(", ", joints.Distinct().OrderBy(mm2 => mm2)) +
                                 " mm², within the range.";
                return;
            }

            foreach (var (mm2, qty) in groups)
            {
                var variant = Closest(mm2);
                // When no item fits this section, the row keeps that share of the quantity and
                // only gets a note. The quantity is not subtracted.
                if (variant == null)
                {
                    line.ClampNote = string.Format(
                        "{0} for section {1}",
                        sizedNote, mm2);
                    continue;
                }

                // Name, designation and note come from a support-sheet row of the replacement item
                // when one exists, chosen for the pole's number of cores. Otherwise the item's
                // first name or its key is used.
                var row = FindPass(reference, variant.Key, o.Cores);
                var rowName = row?.Name ?? variant.Names.FirstOrDefault() ?? variant.Key;
                // A replacement of another fixing is explained in the note.
                var otherNote = variant.Fixing == item.Fixing
                    ? ""
                    : "The bracket is a bearing unit for " + Naming(rowName)
                      + " (" + Section(variant) + ")";
                var rowNote = row?.Note;
                var noteSuffix = rowNote != null && rowNote.Length > 0 ? " — " + rowNote : "";
                // Every replacement is inserted directly after the original row. With several
                // groups, the one processed last therefore ends up nearest to the original.
                result.Insert(index + 1, new SpecLine
                {
                    ItemKey = variant.Key,
                    Name = rowName,
                    Designation = row?.Designation ?? line.Designation,
                    Unit = line.Unit,
                    Qty = qty,
                    MassKg = variant.MassKg ?? (row == null ? null : ParseMass(row.MassText)),
                    Note = row?.Note ?? "",
                    Source = line.Source,
                    ClampNote = string.Format(
                        "{0}; {1} mm² — {2}{3} ({4}–{5} mm²; essence {6}). {7}",
                        sizedNote, mm2, row?.Name ?? variant.Key, noteSuffix,
                        variant.SectionFromMm2, variant.SectionToMm2, Section(variant),
                        otherNote),
                });
                // The original row keeps whatever was not moved, so the total clamp count stays
                // the same.
                line.Qty -= qty;
            }
            // The original row is removed only when its whole quantity has moved. The 1e-9
            // tolerance absorbs floating-point remainders from the subtraction.
            if (line.Qty <= 1e-9) result.RemoveAt(index);
        }

        /// <summary>Row of the item on the support sheets for the given execution, if any.</summary>
        private static SpecRow? FindPass(ReferenceData reference, string itemKey, int execution)
        {
            // Execution 2 and any other value choose different marker texts that are searched for
            // in the row notes.
            var marker = execution == 2
                ? "Execution 2 — two steel wires in each phase hose (point 3.19)"
                : "Execution 1";
            // Searches the rows of every variant of every support in the reference, not just the
            // current pole's support.
            var rows = reference.Supports.Values
                .SelectMany(support => support.Variants)
                .SelectMany(variant => variant.Rows)
                .Where(row => row.ItemKey == itemKey)
                .ToList();
            // Preference order: a row whose note mentions the execution, then a row with no note,
            // then any row. Returns null when the item appears on no support sheet.
            return rows.FirstOrDefault(row => row.Note.Contains(marker))
                   ?? rows.FirstOrDefault(row => row.Note.Length == 0)
                   ?? rows.FirstOrDefault();
        }

        /// <summary>Printed name without its cable prefix.</summary>
        private static string Naming(string printed) => printed.StartsWith(ColumnOps.CablePrefix, StringComparison.Ordinal)
            ? printed.Substring(6) : printed;

        /// <summary>Wire section written in the item's source text.</summary>
        private static string Section(ItemInfo item)
        {
            // Captures a dimension written as numbers joined by × or x and followed by a
            // millimetre unit. For example, "4×16 mm" gives "4×16" and "3×50,0 mm" gives "3×50,0".
            // If there is no match, fixed text is returned instead.
            var match = Regex.Match(item.SectionSource, @"(\d+(?:[×x]\d+(?:[,.]\d+)?)+)\s*(?:мм|mm)");
            return match.Success ? match.Groups[1].Value : "via the mains";
        }

        /// <summary>
        /// Collects, for each distinct clamp note text, the pole numbers where it occurs, so that
        /// one warning can cover many poles.
        /// </summary>
        private static void AddClampNote(Dictionary<string, List<string>> clampMap, SpecLine line, string poleNo)
        {
            if (line.ClampNote.Length == 0) return;
            if (!clampMap.TryGetValue(line.ClampNote, out var points)) clampMap[line.ClampNote] = points = new List<string>();
            points.Add(poleNo);
        }

        private static void AddClampWarnings(Dictionary<string, List<string>> clampMap, List<string> warnings)
        {
            foreach (var pair in clampMap)
            {
                // A pole can add the same note more than once, since several rows may carry it, so
                // the numbers are made distinct before they are listed.
                var points = pair.Value.Distinct().ToList();
                warnings.Add("Clamps at " + (points.Count > 1 ? "points" : "point") + " "
                             + string.Join(", ", points) + ": " + pair.Key + ".");
            }
        }

        /// <summary>
        /// Matches a bracketed figure in the quantity text, such as "[2]" or "[1,5]".
        /// </summary>
        private static readonly Regex Brackets = new Regex(@"\[(\d+(?:[.,]\d+)?)\]", RegexOptions.Compiled);
        /// <summary>
        /// Splits a post name into the part before whitespace followed by "high", and the versions
        /// list that comes after the first comma that follows.
        /// </summary>
        private static readonly Regex Post = new Regex(@"^(.*)\s+high(?:[^,]*),?\s*(.*)$",
            RegexOptions.Compiled);
        /// <summary>
        /// Section order used by BomByPurpose. The cable-line sections found in the data are
        /// spliced in just before KlSection.
        /// </summary>
        private static readonly string[] PurposeOrder =
        {
            PurposeLine, PurposeBranch, EntriesSection, PurposeMetering, PurposeLighting, PurposeGrounding,
            PurposeOther, KlSection, ColumnOps.OtherMaterials,
        };

        /// <summary>
        /// Quantity of a row: the figure in brackets applies to lighting poles;
        /// rows without a break use their own quantities when the pole has no break.
        /// </summary>
        public static double Quantity(SpecRow row, PoleOptions o)
        {
            // The no-break quantities take priority, but only when both the pole and the row have
            // a no-break case; lighting poles take the bracketed no-break figure.
            if (o.NoBreak && row.HasNoBreak)
                return (o.Lighting ? row.NoBreakQtyInBrackets : row.NoBreakQty) ?? 0;
            // A bracketed figure in the text means the row has a separate lighting quantity;
            // without one, lighting and other poles use the same quantity. Any missing quantity
            // counts as zero.
            if (Brackets.IsMatch(row.QtyText))
                return (o.Lighting ? row.QtyInBrackets : row.Qty) ?? 0;
            return row.Qty ?? 0;
        }

        /// <summary>
        /// Name of the post for the ice region. The printed name carries the versions of the post;
        /// for the heavier ice regions the heavy version is named alone.
        /// </summary>
        public static string PostName(string printedName, string iceRegion)
        {
            var main = Post.Match(printedName);
            // Names that do not fit the pattern are returned unchanged.
            if (!main.Success) return printedName;
            var versions = main.Groups[2].Value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToArray();
            // For the third and fourth ice regions, the full versions text is kept after the base
            // name.
            if (iceRegion == IceRegion.Third || iceRegion == IceRegion.Fourth)
                return main.Groups[1].Value + ", " + main.Groups[2].Value;
            // For other regions, the first version is named and the rest go in parentheses. For
            // example, versions "A, B, C" give "base, A (B, C)".
            return versions.Length == 1
                ? main.Groups[1].Value + ", " + versions[0]
                : main.Groups[1].Value + ", " + versions[0] + " (" + string.Join(", ", versions.Skip(1)) + ")";
        }

        /// <summary>Section of an installation by its kind.</summary>
        private static string Purpose(string kind) => kind switch
        {
            InstallationClasses.Electricity or ColumnOps.Electricity => EntriesSection,
            InstallationClasses.Metering => PurposeMetering,
            InstallationClasses.Lighting => KlSection,
            InstallationClasses.Suspension or InstallationClasses.Lamps => PurposeLighting,
            InstallationClasses.Grounding => PurposeGrounding,
            _ => PurposeOther,
        };

        /// <summary>Specification of all poles: support lines, installations and assemblies, grouped into sections.</summary>
        public static List<BomRow> Bom(IEnumerable<PoleEntry> poles, ReferenceData reference, out List<string> warnings,
            bool byPurpose = false)
        {
            warnings = new List<string>();
            // Purpose grouping uses a separate builder with its own keys and section order.
            if (byPurpose) return BomByPurpose(poles, reference, warnings);

            // Maps an aggregate key to its summed row. Equal positions from different poles add
            // into one row.
            var sum = new Dictionary<string, BomRow>(StringComparer.Ordinal);
            // Maps each aggregate key to the bucket it came from: the item key for support lines,
            // or a bucket label for installation rows. RefineSection later turns the bucket into a
            // section.
            var keyOf = new Dictionary<string, string>(StringComparer.Ordinal);
            // Distinct notes seen per aggregate key. Only installation rows feed it; support lines
            // keep the note of their first occurrence.
            var noteMap = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            // points per clamp note, reported as warnings
            var clampMap = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            foreach (var pole in poles)
            {
                SupportInfo? support = null;
                // A pole with an empty mark still counts its installations. A pole with an unknown
                // mark is skipped entirely, installations included.
                if (pole.Mark.Length > 0 && !reference.Supports.TryGetValue(pole.Mark, out support))
                {
                    warnings.Add($"Point {pole.Number}: designation «{pole.Mark}» has no reference — not counted in the specification section.");
                    continue;
                }
                if (support != null)
                    foreach (var line in ForPole(support, pole.Options, reference))
                    {
                        AddClampNote(clampMap, line, pole.Number);
                        // Support lines are summed by item, name, unit and mass, so the same item
                        // with a different name or mass stays a separate row.
                        var key = line.ItemKey + "" + line.Name + "" + line.Unit
                                  + "" + (line.MassKg?.ToString(CultureInfo.InvariantCulture) ?? "");
                        if (!sum.TryGetValue(key, out var row))
                        {
                            row = new BomRow { Name = line.Name, Unit = line.Unit, MassKg = line.MassKg, Note = line.Note, Designation = PassDesignation(line) };
                            sum[key] = row;
                            keyOf[key] = line.ItemKey;
                        }
                        row.Qty += line.Qty;
                    }

                var assembled = new List<(InstallationInfo Inst, int Qty)>();
                foreach (var (key, qty) in pole.Installations)
                {
                    if (!reference.Installations.TryGetValue(key, out var inst))
                    {
                        warnings.Add($"Point {pole.Number}: installation «{key}» has no reference sheet — omitted.");
                        continue;
                    }
                    if (inst.Rows.Count == 0)
                    {
                        // An installation with no rows is skipped. A warning is raised only when
                        // it has sheet number 0; installations on numbered sheets with no rows are
                        // skipped without a warning.
                        if (inst.Sheet == 0) warnings.Add($"Point {pole.Number}: {inst.Title} — no data file in the reference set ({inst.Source})");
                        continue;
                    }
                    assembled.Add((inst, qty));
                }
                // Assemblies always count once per pole.
                foreach (var inst in pole.Assemblies) assembled.Add((inst, 1));

                foreach (var (inst, qty) in assembled)
                {
                    // The bucket label decides the section. Lighting installations with a
                    // cable-line title get a bucket built from the title, so each cable line gets
                    // its own section.
                    var bucket = inst.Kind switch
                    {
                        InstallationClasses.Electricity => "ME-EP",
                        InstallationClasses.Lighting => IsKl(inst.Title) ? ColumnOps.Technical + inst.Title : "TІ-Nіv",
                        InstallationClasses.Suspension => "Assembly",
                        _ => "SK",
                    };
                    foreach (var row in inst.Rows)
                    {
                        // Rows with a missing, zero or negative quantity are skipped.
                        if (row.Qty is not > 0) continue;
                        var name = RowName(inst, row.Name);
                        // For assemblies and general lighting rows, the key also includes
                        // designation and supplier, so equal names from different suppliers stay
                        // apart.
                        var key = bucket + "" + name + "" + row.Unit + "" + (row.MassKg?.ToString(CultureInfo.InvariantCulture) ?? "")
                                               + (bucket == "Assembly" || bucket.StartsWith("TІ-Nіv", StringComparison.Ordinal)
                                                      ? "" + row.Designation + "" + row.Supplier : "");
                        if (!sum.TryGetValue(key, out var b))
                        {
                            b = new BomRow { Name = name, Unit = row.Unit, MassKg = row.MassKg, Note = row.Note, Supplier = row.Supplier, Rank = row.Rank, Designation = row.Designation.StartsWith(ColumnOps.CableUnified, StringComparison.Ordinal) ? ColumnOps.HandCable : row.Designation };
                            sum[key] = b; keyOf[key] = bucket;
                        }
                        if (!noteMap.TryGetValue(key, out var notes)) noteMap[key] = notes = new List<string>();
                        if (row.Note.Length > 0 && !notes.Contains(row.Note)) notes.Add(row.Note);
                        // The quantity is scaled by the number of installations of that kind on
                        // the pole.
                        b.Qty += row.Qty.Value * qty;
                    }
                }
            }

            // Positions that collected more than one distinct note get a merged note; a single
            // note stays as first stored.
            foreach (var pair in noteMap.Where(e => e.Value.Count > 1 && sum.ContainsKey(e.Key)))
                sum[pair.Key].Note = MergedNote(pair.Value);

            AddClampWarnings(clampMap, warnings);

            var result = new List<BomRow>();
            // The section names of cable-line buckets, ordered higher-voltage lines first, then by
            // their number descending.
            var knownSections = OrderedSections(keyOf.Values
                .Where(bucket => bucket.StartsWith(ColumnOps.Technical, StringComparison.Ordinal))
                .Select(bucket => bucket.Substring(3)));
            // Final section order: the reference order, then the fixed sections. Distinct keeps
            // the first position of any repeated name.
            var sections = reference.SpecSectionOrder
                .Concat(new[] { PurposeOther, EntriesSection })
                .Concat(knownSections)
                .Concat(new[] { KlSection, PurposeLighting, ColumnOps.OtherMaterials })
                .Distinct()
                .ToList();
            var number = 0;
            foreach (var section in sections)
            {
                // Each row is matched to a section through its bucket. Within a section, rows are
                // ordered naturally by name, then by designation.
                var block = sum
                    .Where(kv => RefineSection(keyOf[kv.Key], reference) == section)
                    .Select(kv => kv.Value)
                    .OrderBy(r => r.Name, NaturalComparer.Instance)
                    .ThenBy(r => r.Designation, NaturalComparer.Instance)
                    .ToList();
                if (block.Count == 0) continue;
                // Outdoor lighting materials are re-sorted into ranked groups with sub-headings.
                if (section == PurposeLighting) block = SortFlatMaterial(block);
                number++;
                result.Add(new BomRow { Level = 1, Number = number.ToString(CultureInfo.InvariantCulture), Name = section });
                var i = 0;
                foreach (var row in block)
                {
                    // Only Level 0 rows are numbered as section.item, such as "3.2". Level 2 group
                    // headings from SortFlatMaterial carry no number and do not advance the count.
                    if (row.Level == 0) { i++; row.Number = $"{number}.{i}"; }
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>Orders rows by rank and puts a heading before each rank group.</summary>
        private static List<BomRow> SortFlatMaterial(List<BomRow> block)
        {
            // Blocks without any ranked row keep their name order.
            if (!block.Any(row => row.Rank > 0)) return block;
            var result = new List<BomRow>();
            var groupRank = -1;
            // Unranked rows go to the end. Because the sort is stable, rows of equal rank keep the
            // name order they arrived in.
            foreach (var row in block.OrderBy(row => row.Rank > 0 ? row.Rank : int.MaxValue))
            {
                // The tens digit is the group: ranks 11–16 fall in group 1 and ranks 21–26 in
                // group 2. A heading is added the first time each group appears; other groups get
                // no heading.
                var group = row.Rank / 10;
                if (row.Rank > 0 && group != groupRank)
                {
                    groupRank = group;
                    var title = group switch { 1 => "Supports", 2 => "Brackets, golden braces", _ => null };
                    if (title != null) result.Add(new BomRow { Level = 2, Name = title });
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>Line naming an installation of a numbered reference sheet; null for other installations.</summary>
        public static string? LeaderLine(InstallationInfo inst, int qty)
        {
            // Only installations on a numbered sheet with an all-digit key qualify, and two kinds
            // are excluded. All others return null.
            bool internalInstallation = inst.Sheet > 0 && inst.Key.Length > 0 && inst.Key.All(char.IsDigit)
                && inst.Kind != ColumnOps.Electricity && inst.Kind != ColumnOps.Suspension;
            if (!internalInstallation) return null;
            // The title loses a fixed phrase and one trailing parenthesised part. For a quantity
            // over 1, the count is added, and the source always ends the line.
            var line = (inst.Kind == ColumnOps.Lighting ? "Lighting" : Regex.Replace(inst.Title.Replace(ColumnOps.OverheadLine, ""), @"\s*\([^()]*\)\s*$", ""))
                       + (qty > 1 ? " (" + qty.ToString(CultureInfo.InvariantCulture) + " by points)" : "")
                       + ", passport " + inst.Source;
            return line;
        }

        /// <summary>Copy of the installation without its cable joint rows, quantities scaled by the number of installations.</summary>
        public static InstallationInfo WithoutCableJoints(InstallationInfo inst, int qty)
        {
            // The copy gets an empty key, so it no longer matches its reference entry by key.
            var copy = new InstallationInfo
            {
                Key = "", Sheet = inst.Sheet, Title = inst.Title, Kind = inst.Kind,
                InstalledOn = inst.InstalledOn,
                PageImage = inst.PageImage, Symbol = inst.Symbol, Note = inst.Note, Source = inst.Source,
            };
            // Rows are matched by exact name against the cable joint row name. Quantities are
            // multiplied by the count, and a count below 1 is treated as 1.
            foreach (var row in inst.Rows.Where(row => row.Name != CableJointRow))
                copy.Rows.Add(new InstallationRow
                {
                    Group = row.Group, Pos = row.Pos, Designation = row.Designation, Name = row.Name,
                    Qty = row.Qty * Math.Max(1, qty), Unit = row.Unit, MassKg = row.MassKg,
                    Note = row.Note, Supplier = row.Supplier, Rank = row.Rank,
                });
            return copy;
        }

        /// <summary>Name of an installation row; the lamp row of a lighting installation is renamed.</summary>
        public static string RowName(InstallationInfo inst, string name) => name == ColumnOps.LampDefect
            && inst.Kind == ColumnOps.Lighting ? ColumnOps.LampLink : name;

        private static List<BomRow> BomByPurpose(IEnumerable<PoleEntry> poles, ReferenceData reference, List<string> warnings)
        {
            // Keyed by section plus position. The tuple keeps the sort index of the first row that
            // created the entry.
            var sum = new Dictionary<string, (string Section, int SectionIndex, BomRow Row)>(StringComparer.Ordinal);
            var noteMap = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var clampMap = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var sections = reference.SpecSectionOrder;

            void Add(string section, int sectionIndex, string name, string unit, double? mass, string note, string designation,
                double qty, bool register = false, string supplier = "", int rank = 0)
            {
                // Same identity as in Bom, but the section comes first, so equal items in
                // different sections stay separate. Designation and supplier join the key only
                // when register is set.
                var key = section + "" + name + "" + unit + "" + (mass?.ToString(CultureInfo.InvariantCulture) ?? "")
                          + (register ? "" + designation + "" + supplier : "");
                if (!sum.TryGetValue(key, out var entry))
                {
                    entry = (section, sectionIndex, new BomRow { Name = name, Unit = unit, MassKg = mass, Note = note, Designation = designation,
                        Supplier = supplier, Rank = rank });
                    sum[key] = entry;
                }
                if (!noteMap.TryGetValue(key, out var notes)) noteMap[key] = notes = new List<string>();
                if (note.Length > 0 && !notes.Contains(note)) notes.Add(note);
                // Assigning through the tuple's Row field updates the BomRow instance shared with
                // the dictionary, so sums build up across calls.
                entry.Row.Qty += qty;
            }

            foreach (var pole in poles)
            {
                SupportInfo? support = null;
                if (pole.Mark.Length > 0 && !reference.Supports.TryGetValue(pole.Mark, out support))
                {
                    warnings.Add($"Point {pole.Number}: designation «{pole.Mark}» has no reference — not counted in the specification section.");
                    continue;
                }
                if (support != null)
                    foreach (var line in ForPole(support, pole.Options, reference))
                    {
                        AddClampNote(clampMap, line, pole.Number);
                        // Support lines sort inside their section by the position of the item's
                        // spec section in the reference order. A section missing from that order
                        // sorts first (index 0); items with no spec section sort after all known
                        // ones.
                        var sectionIndex = reference.SpecSections.TryGetValue(line.ItemKey, out var es)
                            ? Math.Max(0, sections.IndexOf(es)) : sections.Count;
                        // The whole support of a branch pole goes to the branch section; all other
                        // poles go to the main line.
                        Add(pole.Branch ? PurposeBranch : PurposeLine, sectionIndex, line.Name, line.Unit, line.MassKg,
                            line.Note, PassDesignation(line), line.Qty);
                    }

                var assembled = new List<(InstallationInfo Inst, int Qty)>();
                foreach (var (key, qty) in pole.Installations)
                {
                    if (!reference.Installations.TryGetValue(key, out var inst))
                    {
                        warnings.Add($"Point {pole.Number}: installation «{key}» has no reference sheet — omitted.");
                        continue;
                    }
                    if (inst.Rows.Count == 0)
                    {
                        if (inst.Sheet == 0)
                            warnings.Add($"Point {pole.Number}: {inst.Title} — no data file in the reference set ({inst.Source})");
                        continue;
                    }
                    assembled.Add((inst, qty));
                }
                foreach (var inst in pole.Assemblies) assembled.Add((inst, 1));

                foreach (var (inst, qty) in assembled)
                    foreach (var row in inst.Rows)
                    {
                        if (row.Qty is not > 0) continue;
                        // Cable-line lighting installations form a section named after their
                        // title; the rest are placed by kind.
                        var group = inst.Kind == InstallationClasses.Lighting && IsKl(inst.Title) ? inst.Title : Purpose(inst.Kind);
                        // Installation rows sort after every support line in the same section.
                        var sectionIndex = sections.Count + 1;
                        var name = RowName(inst, row.Name);
                        var unit = row.Unit;
                        var mass = row.MassKg;
                        var note = row.Note;
                        var designation = row.Designation.StartsWith(ColumnOps.CableUnified, StringComparison.Ordinal) ? ColumnOps.HandCable : row.Designation;
                        var quantity = row.Qty.Value * qty;
                        // Lighting and suspension rows are registered by designation and supplier.
                        var register = inst.Kind == InstallationClasses.Lighting || inst.Kind == InstallationClasses.Suspension;
                        Add(group, sectionIndex, name, unit, mass, note, designation, quantity, register, row.Supplier, row.Rank);
                    }
            }

            foreach (var pair in noteMap.Where(e => e.Value.Count > 1 && sum.ContainsKey(e.Key)))
                sum[pair.Key].Row.Note = MergedNote(pair.Value);

            AddClampWarnings(clampMap, warnings);

            var result = new List<BomRow>();
            var number = 0;
            // Only cable-line sections of the high-voltage prefix or 0.4 kV are added, highest
            // number first.
            var activeSections = OrderedSections(sum.Values.Select(v => v.Section)
                .Where(s => s.StartsWith(ColumnOps.KlHigh, StringComparison.Ordinal) || s == Kl04Section));
            // PurposeOrder is cut at KlSection, and the active cable-line sections are inserted
            // there. Distinct drops KlSection or any other repeated name after its first position.
            foreach (var section in PurposeOrder.TakeWhile(s => s != KlSection).Concat(activeSections)
                         .Concat(PurposeOrder.SkipWhile(s => s != KlSection)).Distinct())
            {
                var block = sum.Values.Where(v => v.Section == section)
                    .OrderBy(v => v.SectionIndex)
                    .ThenBy(v => v.Row.Name, NaturalComparer.Instance)
                    .ThenBy(v => v.Row.Designation, NaturalComparer.Instance)
                    .Select(v => v.Row)
                    .ToList();
                if (block.Count == 0) continue;
                if (section == PurposeLighting) block = SortFlatMaterial(block);
                number++;
                result.Add(new BomRow { Level = 1, Number = number.ToString(CultureInfo.InvariantCulture), Name = section });
                var i = 0;
                foreach (var row in block)
                {
                    if (row.Level == 0) { i++; row.Number = $"{number}.{i}"; }
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Merged note of one position. When every note starts with a short prefix before a colon,
        /// the prefixes are listed with their count; otherwise the notes are joined, empty when too long.
        /// </summary>
        public static string MergedNote(IReadOnlyList<string> notes)
        {
            var first = notes.Select(n =>
            {
                // A prefix counts only when ": " appears at positions 1 to 20, so a leading colon
                // or a long lead-in does not qualify.
                var colon = n.IndexOf(": ", StringComparison.Ordinal);
                return colon <= 0 || colon > 20 ? null : n.Substring(0, colon);
            }).ToList();
            // If every note has a prefix, the result lists the prefixes with their count. For
            // example, "A: bolt" and "B: nut" give "A, B" and 2. An empty list also takes this
            // branch, with a count of 0.
            if (first.All(f => f != null))
                return string.Format(
                    ColumnOps.Passthrough, string.Join(", ", first), first.Count);
            var joined = string.Join(" + ", notes);
            // Joined notes longer than 160 characters are replaced by an empty note rather than
            // cut short.
            return joined.Length > 160 ? "" : joined;
        }

        /// <summary>Pole list: marks with their title, drawing, point numbers and count.</summary>
        public static List<PoleListRow> PoleList(IEnumerable<PoleEntry> poles, ReferenceData reference)
            => poles.GroupBy(p => p.Mark).OrderBy(g => g.Key, NaturalComparer.Instance)
                .Select(g =>
                {
                    // A mark with no reference support keeps its row, with the fixed undescribed
                    // title and an empty drawing.
                    reference.Supports.TryGetValue(g.Key, out var support);
                    return new PoleListRow
                    {
                        Mark = g.Key,
                        Title = support?.Title ?? ColumnOps.Undescribed,
                        Drawing = support?.Source ?? "",
                        Numbers = string.Join(", ", g.Select(p => p.Number)
                            .Where(n => n.Length > 0).OrderBy(n => n, NaturalComparer.Instance)),
                        Count = g.Count(),
                    };
                }).ToList();

        /// <summary>
        /// Builds the cable-line section name for a voltage. It starts with the same prefix that
        /// IsKl and OrderedSections test for.
        /// </summary>
        public static string KlHighSection(int voltageKv) => ColumnOps.KlHigh + voltageKv.ToString(CultureInfo.InvariantCulture) + ") to 211";

        private static bool IsKl(string section) => section.StartsWith(ColumnOps.KlHigh, StringComparison.Ordinal) || section == Kl04Section || section == EnSection;

        private static string RefineSection(string bucket, ReferenceData reference)
        {
            // Buckets with the cable-line prefix carry their section name after the first three
            // characters.
            if (bucket.StartsWith(ColumnOps.Technical, StringComparison.Ordinal)) return bucket.Substring(3);
            if (bucket == "SK") return PurposeOther;
            if (bucket == "ME-EP") return EntriesSection;
            if (bucket == "TІ-Nіv") return KlSection;
            if (bucket == "Assembly") return PurposeLighting;
            // Any other bucket is an item key and is looked up in the reference spec sections;
            // unknown items go to other materials.
            return reference.SpecSections.TryGetValue(bucket, out var section) ? section : ColumnOps.OtherMaterials;
        }

        private static IEnumerable<string> OrderedSections(IEnumerable<string> source) => source.Distinct()
            .OrderBy(s => s.StartsWith(ColumnOps.KlHigh, StringComparison.Ordinal) ? 0 : 1)
            .ThenByDescending(s => double.TryParse(Regex.Match(s, @"\d+(?:[,.]\d+)?").Value.Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var mm2) ? mm2 : 0);

        /// <summary>
        /// Designations starting with the unified cable prefix are shown as a fixed replacement
        /// designation.
        /// </summary>
        private static string PassDesignation(SpecLine line) => line.Designation.StartsWith(ColumnOps.CableUnified, StringComparison.Ordinal)
            ? ColumnOps.HandCable : line.Designation;

        /// <summary>
        /// A decimal comma is accepted: "12,5" gives 12.5. Empty or non-numeric text gives null.
        /// </summary>
        private static double? ParseMass(string text) => double.TryParse(text.Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
    }
}
