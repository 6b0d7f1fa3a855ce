/*
 * Builds specification content for cable lines laid in trenches: labels for pairs of lines that
 * share a trench, and a pole entry with cable, joint, termination and material rows. SpecEntry
 * builds a plan and walks each line that passes the filter. For each line it sums order lengths in
 * a CableGrouper and adds joint and termination rows through AddCableRows, placing rows in
 * installation sections that an InstallationResolver finds or creates. It then puts the grouped
 * cable rows at the top of their sections. Unless materials is false, AddMaterialRows adds pipe,
 * seal, brick, marker, tape and fill rows to one section, empty sections are dropped, and ground
 * entries for distribution boards are appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Returns null when the trench has no layout entry or only one tray position, or when both
    /// lines sit in the same slot. Otherwise it returns the two slot labels joined by a dash, the
    /// first line's slot first.
    /// </summary>
    internal static string? BuildSlotLabel(KlPlan plan,
        TrenchRecord trench, KlLineRecord line, KlLineRecord other)
    {
        var key = new PlanTrenchKey { plan = plan, TrenchId8 = HandleOf(trench.Id) };
        // A tray with a single position has no slots to tell apart, so no slot label is produced.
        if (!plan.Layouts.TryGetValue(key.TrenchId8, out var tray) || tray.Count <= 1)
        {
            return null;
        }

        var slot = plan.SlotOf(key.TrenchId8, HandleOf(line.Id));
        var otherSlot = plan.SlotOf(key.TrenchId8, HandleOf(other.Id));
        // A null result here makes BuildPairLabel describe the route along the trench instead of
        // by tray slots.
        return slot == otherSlot ? null : key.BuildSectionLabels(slot) + StringTable.Dash() + key.BuildSectionLabels(otherSlot);
    }

    /// <summary>
    /// Returns null unless some trench holds both lines; the first such trench in plan.Trenches is
    /// used. The label joins the two line names, the spacing norm wording and the tray or trench
    /// description.
    /// </summary>
    internal static string? BuildPairLabel(KlPlan plan, KlLineRecord line, KlLineRecord pair, ProjectSettings app)
    {
        var context = new PairContext2 { line = line, pair = pair };
        var trench = plan.Trenches.FirstOrDefault(context.ContainsBothLines);
        if (trench == null)
        {
            return null;
        }

        var mode = PairCatI(line, pair);
        var where = BuildSlotLabel(plan, trench, line, pair);
        // PairsCat2Apart only chooses between separate and close wording when PairCatI is false;
        // otherwise a single norm text is used.
        var how = mode ? Norms385.L(StringTable.NormDal())
            : StringTable.NormNoDal() + (app.PairsCat2Apart ? StringTable.NormDalSeparate() : StringTable.NormDalClose()) + StringTable.NormRef();
        var tray = where != null ? StringTable.RouteTray() + where + StringTable.CloseBracket()
            : StringTable.RouteAlong() + TrenchShown(plan, trench) + StringTable.CloseBracket();
        return $"{line.Name}{StringTable.Dash()}{pair.Name}{StringTable.PairNormOpen()}{how}{StringTable.PairTraySeparator()}{tray}{StringTable.RouteFooter()}";
    }

    /// <summary>
    /// Keeps only pieces that IsEarthLaid accepts, with the optional skip predicate passed in
    /// through the filter. With trim, each piece is clamped to the range from 5 m to LengthM minus
    /// 5 m. On a 100 m chart a piece from 0 to 20 becomes 5 to 20, and a piece from 97 to 100
    /// becomes 97 to 95 and is dropped.
    /// </summary>
    private static List<IReadOnlyList<RoutePoint>> SplitRouteSegments(LineLayout chart, bool trim,
        System.Func<LinePiece, bool>? skip = null)
    {
        var filter = new LayingFilter { skip = skip };
        var pieces = new List<IReadOnlyList<RoutePoint>>();
        foreach (var one in chart.Pieces.Where(filter.IsEarthLaid))
        {
            var from = trim ? System.Math.Max(one.FromM, 5) : one.FromM;
            var to = trim ? System.Math.Min(one.ToM, chart.LengthM - 5) : one.ToM;
            // Spans shorter than 0.5 m are skipped, including the negative spans that trimming can
            // produce.
            if (to - from < 0.5)
            {
                continue;
            }

            // A sub-route with fewer than two points has no usable line, so it is not kept.
            var part = RouteGeometry.Sub(chart.Points, from, to);
            if (part.Count >= 2)
            {
                pieces.Add(part);
            }
        }

        return pieces;
    }

    /// <summary>
    /// Returns null when the plan has neither lines nor trenches, or when no section ends up with
    /// rows. The notes list only receives plan warnings on the materials path.
    /// </summary>
    public static PoleEntry? SpecEntry(Database db, Transaction tr, ProjectSettings s,
        List<string>? notes = null, Func<KlLineRecord, bool>? lineFilter = null,
        bool materials = true)
    {
        var rf = Reference;
        var n = rf.Norms;
        var resolver = new InstallationResolver { lineFilter = lineFilter, Reference4 = rf, Norms = n };
        var plan = Plan(db, tr, s);
        if (plan.Lines.Count == 0 && plan.Trenches.Count == 0)
        {
            return null;
        }

        var sections = new List<InstallationInfo>();
        // Assigned before any FindOrAddInstallation call, so the resolver's sections are gathered
        // into the list that is later filtered and returned.
        resolver.sections = sections;
        var holders = new CableGrouper();
        foreach (var line in plan.Lines.Where(resolver.PassesLineFilter))
        {
            var fabric = rf.Cable(line.Mark);
            var size = fabric?.Size(line.Section, line.Cores);
            var joints = JointsOf(plan, line);
            var zap = ReservePercent(s, n, line);
            var cables = line.Cables(rf);
            // The order length comes from the route length with the reserve percent, joint count
            // and joint-end reserve per cable. A per-cable extra of end reserve plus pole rise is
            // added. For example, EndsExtraM 2 and PoleRiseM 3 with 2 cables adds 10 m.
            var length = CableLinePlanner.OrderLengthM(RouteLengthM(plan, line.Id),
                zap, joints.Count, n.JointEndReserveM, cables)
                + (line.EndsExtraM + line.PoleRiseM) * cables;

            var host = resolver.FindOrAddInstallation(HighVoltageSection(fabric));
            // Lengths are only accumulated here; the grouped rows are built once all lines are
            // processed.
            holders.Add2(host.Title, line.Mark, line.Cores, line.Section, length);
            if (line.HasHead)
            {
                holders.Add2(HighVoltageSection(rf.Cable(line.HeadMark)), line.HeadMark,
                    line.HeadCores, line.HeadSection, line.Meter.HeadLengthM);
            }

            // Joint rows need a known cable mark; the size and its construction length are then
            // taken as present.
            if (joints.Count > 0 && fabric != null)
            {
                AddCableRows(host, rf, line, fabric,
                    StringTable.JointWorksCode(), StringTable.GetString30(), joints.Count,
                    $"{StringTable.CableOuter()}{App.Num(size!.ConstructionLengthM!.Value, StringTable.GetString342())}{StringTable.SourceOpen()}{fabric.ConstructionLengthSource}{StringTable.CloseBracket()}",
                    s.JointMaker, StringTable.GetString30());
            }

            // A pole rise turns one of the two line ends into a coated-tube terminal. With
            // PoleRiseM 4 there is 1 ground termination and 1 tube terminal; with no rise there
            // are 2 ground terminations.
            var ride = line.PoleRiseM > 0 ? 1 : 0;
            AddCableRows(host, rf, line, fabric,
                StringTable.WireTubeReferenceWorksCode(), StringTable.TerminationKitCode(),
                2 - ride, StringTable.GetString30(), s.JointMaker, StringTable.GetString30());
            if (ride > 0)
            {
                AddCableRows(host, rf, line, fabric,
                    StringTable.WireTubeReferenceWorksCode(), StringTable.SpecCoatedTubeTerminalCode(),
                    ride, StringTable.GetString30(), s.JointMaker, StringTable.GetString30());
            }

            // One row per line, noted with the line name and, when UnzA has a value, its rating.
            if (line.Feeder.Unz)
            {
                host.Rows.Add(new InstallationRow
                {
                    Name = StringTable.UnzName(),
                    Designation = StringTable.GetString30(),
                    Unit = StringTable.Unit(),
                    Qty = 1,
                    Note = $"{line.Name}" + (line.Feeder.UnzA is { } amp ? StringTable.UnzRatingOpen() + App.Num(amp, StringTable.LengthPlainFormat()) + StringTable.UnzRatingClose() : StringTable.GetString30()),
                });
            }
        }

        // Each row is inserted at index 0, so cable rows come before the joint and termination
        // rows. Several rows for one section end up in reverse order.
        foreach (var (title, row) in holders.BuildRows(rf))
        {
            resolver.FindOrAddInstallation(title).Rows.Insert(0, row);
        }

        // This path returns sections as they are: empty ones are kept, and no material or ground
        // entries are added.
        if (!materials)
        {
            if (sections.Count == 0)
            {
                return null;
            }

            var partial = new PoleEntry { Number = StringTable.NoNumber(), Mark = StringTable.GetString30() };
            partial.Assemblies.AddRange(sections);
            return partial;
        }

        // This uses every plan line, not only those passing lineFilter. If they all share one
        // cable text, materials go under that section; otherwise they go under the trench-along
        // title.
        var markLines = plan.Lines.Select(resolver.CableTextOrDefault).Distinct().ToList();
        var host2 = resolver.FindOrAddInstallation(markLines.Count == 1 ? markLines[0] : StringTable.TrenchAlong());
        AddMaterialRows(tr, plan, s, host2, notes);
        // Empty sections are removed only after materials are added, so a section holding only
        // material rows stays.
        sections.RemoveAll(i => i.Rows.Count == 0);
        if (sections.Count == 0)
        {
            return null;
        }

        var entry = new PoleEntry { Number = StringTable.NoNumber(), Mark = StringTable.GetString30() };
        entry.Assemblies.AddRange(sections);
        // Only boards for which HasNoPole holds are checked, and a board whose EntryGround maps to
        // no key is skipped. A full assembly is added when both a ground device and its
        // installation exist; otherwise the key is listed with count 1.
        foreach (var g in DistributionBoard.All(db, tr).Where(DelegateCache.Instance.HasNoPole))
        {
            var key = App.Reference.EntryGroundKey(g.EntryGround);
            if (key == null)
            {
                continue;
            }

            var dev = GroundDevice.Of(db, tr, s, g.Id);
            if (dev != null && App.Reference.Installations.TryGetValue(key, out var groundPart))
            {
                entry.Assemblies.Add(GroundDevice.Assembly(groundPart, dev));
            }
            else
            {
                entry.Installations.Add((key, 1));
            }
        }

        return entry;
    }

    /// <summary>
    /// High-voltage cables get a section built from their VoltageKv; null or low-voltage cables
    /// share the low-voltage section.
    /// </summary>
    internal static string HighVoltageSection(CableMark? cable)
        => cable is { HighVoltage: true } ? SpecBuilder.KlHighSection(cable.VoltageKv) : StringTable.LowVoltageSection();

    /// <summary>
    /// A null note is replaced by StringTable.GetString30() before every PositionPattern match is
    /// removed.
    /// </summary>
    internal static string NormalizeText(string note)
        => System.Text.RegularExpressions.Regex.Replace(note ?? StringTable.GetString30(), StringTable.PositionPattern(), StringTable.GetString30());

    /// <summary>
    /// Adds nothing when multiplier is zero or negative. The quantity is multiplier times q, where
    /// q is the feed cable count, or a third of it when both the joint and the line are
    /// three-phase. For example, 3 feeds with a three-phase joint give q 1.
    /// </summary>
    internal static void AddCableRows(InstallationInfo host, KlReference rf, KlLineRecord line,
        CableMark? cable, string worksCode, string materialCode, int multiplier,
        string workPrefix, string jointMaker, string noteSuffix = "")
    {
        if (multiplier <= 0)
        {
            return;
        }

        var feeds = line.Cables(rf);
        var phases = line.PhaseCables(rf);
        var joint = cable == null ? null : rf.JointFor(cable,
            line.Cores, line.Section, worksCode, materialCode, jointMaker);
        var q = joint != null && joint.Phases == 3 && phases == 3 ? feeds / 3 : feeds;

        // Without a reference joint, the name is a generic ground or pole termination plus the
        // cable text. With one, it is the joint's spec name or a kit fallback, with a ground
        // suffix for the wire-tube works code.
        var name = joint == null ? (worksCode == StringTable.WireTubeReferenceWorksCode() ? StringTable.CableTerminationGround() : StringTable.CableTerminationPole()) + StringTable.CableNameSeparator() + line.CableOne(rf)
            : (joint.SpecName.Length > 0 ? joint.SpecName : worksCode == StringTable.WireTubeReferenceWorksCode() ? StringTable.TerminalEnclosureName() : StringTable.TerminalKitName())
              + (worksCode == StringTable.WireTubeReferenceWorksCode() ? StringTable.GroundTerminalSuffix() : StringTable.GetString30());
        // The maker's display name is used when it is listed in the reference; otherwise the raw
        // maker key is used.
        var maker = rf.JointMakers.TryGetValue(jointMaker, out var kind) ? kind.Name : jointMaker;
        var note = joint == null
            ? (cable == null ? StringTable.GetString30() : StringTable.JointNoteRarePrefix() + maker + StringTable.JointVariantSuffix())
            : StringTable.GetString30();
        // The work prefix is added only to rows that have no reference joint, while the note
        // suffix goes on every row.
        if (workPrefix.Length > 0 && joint == null)
        {
            note = (note.Length > 0 ? note + StringTable.NoteSeparator() : StringTable.GetString30()) + workPrefix;
        }

        if (noteSuffix.Length > 0)
        {
            note = (note.Length > 0 ? note + StringTable.NoteSeparator() : StringTable.GetString30()) + noteSuffix;
        }

        // The designation is the joint mark plus its standard with StandardPattern matches
        // removed; rows without a joint use StringTable.GetString30().
        var kind2 = joint == null ? StringTable.GetString30() : joint.Mark + (joint.Standard.Length > 0 ? StringTable.GetString63() + System.Text.RegularExpressions.Regex.Replace(joint.Standard, StringTable.StandardPattern(), StringTable.GetString30()) : StringTable.GetString30());
        host.Rows.Add(new InstallationRow
        {
            Name = name, Designation = kind2, Unit = StringTable.Unit(),
            Qty = multiplier * q, Note = note,
        });
    }

    private static void AddMaterialRows(Transaction tr, KlPlan plan, ProjectSettings s,
        InstallationInfo host, List<string>? notes)
    {
        // rank carries the host and the row count present before material rows are added;
        // AssignRank receives it by reference after each material group.
        InstallationRank rank = default;
        rank.inst = host;
        var cache = DelegateCache.Instance;
        var n = Reference.Norms;
        var segments = plan.Segments;
        var bricks = segments.Sum(cache.BricksCount);
        var sand = segments.Sum(cache.SandVolume);
        var pipes = PipeRuns(plan);
        var closed = KlClosed.Groups(tr, plan, s);
        var reserves = ReserveList(tr, plan, s, pipes, closed);

        rank.ranked = host.Rows.Count;
        // Pipe runs are grouped by key text. The quantity adds all run spans, the reserves matched
        // to the closed group and the open reserve metres, rounded to 0.1 m. The note joins only
        // the non-empty closed-length and free-reserve parts.
        foreach (var g in pipes.Where(cache.HasPipeFlag).GroupBy(cache.PipeKeyText))
        {
            var context = new PipeGroupContext { Group2 = g };
            var reserved = reserves.Where(context.MatchesClosedGroup).ToList();
            var reserveM = reserves.Where(context.MatchesOpenGroup).Sum(cache.ReserveTotal);
            var total = g.Where(cache.IsClosed).Sum(cache.RunSpanLength) + reserved.Sum(cache.ReserveMetres);
            // Name and designation come from the first run's pipe in the group.
            var pipe = g.First().Choice.Pipe;
            host.Rows.Add(new InstallationRow
            {
                Name = PipeDescription(pipe),
                Designation = $"{pipe.Key}{StringTable.GetString63()}{pipe.Standard}",
                Unit = StringTable.UnitM(), Qty = System.Math.Round(g.Sum(cache.RunSpanTotal) + reserved.Sum(cache.ReserveLength) + reserveM, 1),
                Note = string.Join(StringTable.NoteSeparator(), new[]
                {
                    total > 0
                        ? $"{StringTable.PipeNotePrefix()}{App.Num(total, StringTable.PipeMFormat())}{StringTable.PipeNoteSuffix()}"
                          + (reserved.Count > 0 ? $"{StringTable.PipeReserveNotePrefix()}{App.Num(reserved.Sum(cache.ReserveLengthAlt), StringTable.PipeMFormat())}{StringTable.PipeNoteSuffix()}" : StringTable.GetString30())
                        : StringTable.GetString30(),
                    reserveM > 0 ? $"{StringTable.PipeFreeNotePrefix()}{App.Num(reserveM, StringTable.PipeMFormat())}{StringTable.PipeNoteSuffix()}" : StringTable.GetString30(),
                }.Where(cache.HasTextNonEmpty)),
            });
        }

        // Runs and reserves without a pipe are summed into a single hermetic-seal row.
        var sealM = pipes.Where(cache.HasNoPipe).Sum(cache.RunPipeSpan)
            + reserves.Where(cache.HasNoReservePipe).Sum(cache.ReserveLengthCheck);
        if (sealM > 0)
        {
            host.Rows.Add(new InstallationRow
            {
                Name = StringTable.SpecHermeticPipes(), Designation = StringTable.GetString30(), Unit = StringTable.UnitM(),
                Qty = System.Math.Round(sealM, 1), Note = StringTable.GetString30(),
            });
        }

        AssignRank(22, ref rank);
        if (bricks > 0)
        {
            host.Rows.Add(new InstallationRow
            {
                Name = StringTable.RockRejectionName(), Designation = n.Document + StringTable.RockRejectionRef(), Unit = StringTable.Unit(),
                Qty = System.Math.Round(bricks), Note = StringTable.GetString30(),
            });
        }

        foreach (var g in segments.Where(cache.HasSlabs).GroupBy(cache.SlabSizeText))
        {
            host.Rows.Add(new InstallationRow
            {
                Name = $"{StringTable.MarkerPrefix()}{g.Key}{StringTable.MarkerSuffix()}",
                Designation = n.Document + StringTable.MarkerRef(),
                Unit = StringTable.Unit(),
                Qty = System.Math.Round(g.Sum(cache.SlabsCount)),
                Note = StringTable.GetString30(),
            });
        }

        AssignRank(24, ref rank);
        var tapeName = n.TapeSpecName.Length > 0 ? n.TapeSpecName : n.TapeName;
        var tapeSection = n.TapeMark.Length > 0 ? $"{n.TapeMark}{StringTable.GetString63()}{n.TapeDesignation}" : n.TapeDesignation;
        // Tape rows are grouped by width and sorted ascending by it; segments without width
        // entries feed the plain tape row below.
        foreach (var g in segments.SelectMany(cache.TapeWidthEntries)
            .GroupBy(e => e.Item1).OrderBy(g => g.Key))
        {
            host.Rows.Add(new InstallationRow
            {
                Name = $"{tapeName}{StringTable.NumberSign()}{g.Key}{StringTable.TapeWorkSuffix()}",
                Designation = tapeSection,
                Unit = StringTable.UnitM(),
                Qty = System.Math.Round(g.Sum(e => e.Item2), 1),
                Note = StringTable.GetString30(),
            });
        }

        var padM = segments.Where(cache.HasNoTapeEntries).Sum(cache.TapeLengthValue);
        if (padM > 0)
        {
            host.Rows.Add(new InstallationRow
            {
                Name = tapeName, Designation = tapeSection, Unit = StringTable.UnitM(),
                Qty = System.Math.Round(padM, 1), Note = StringTable.GetString30(),
            });
        }

        AssignRank(23, ref rank);
        if (sand > 0)
        {
            host.Rows.Add(new InstallationRow
            {
                Name = StringTable.FillName(), Designation = n.Document + StringTable.FillRef(), Unit = StringTable.UnitM3(),
                Qty = System.Math.Round(sand, 1), Note = StringTable.GetString30(),
            });
        }

        AssignRank(24, ref rank);

        // When notes is given, the plan warnings are appended without duplicates.
        notes?.AddRange(plan.Warnings.Distinct());
    }

    /// <summary>
    /// The plastic keys are matched as ordinal prefixes and the water-pipe key ignoring case. Any
    /// other kind gets StringTable.GetString30() in place of a material word before the outer
    /// diameter.
    /// </summary>
    internal static string PipeDescription(PipeInfo pipe)
    {
        var kind = pipe.Kind.StartsWith(StringTable.PlasticPipeKey(), System.StringComparison.Ordinal) || pipe.Kind.StartsWith(StringTable.PlasticTubeKey(), System.StringComparison.Ordinal) ? StringTable.PlasticTubeRus()
            : pipe.Kind.StartsWith(StringTable.WaterPipeKey(), System.StringComparison.OrdinalIgnoreCase) ? StringTable.SteelPipeRus()
            : StringTable.GetString30();
        return StringTable.PipeNamePrefix() + kind + StringTable.PipeOuterMark() + App.Num(pipe.OuterMm, StringTable.GetString342());
    }
}
