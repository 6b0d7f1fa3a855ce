/*
 * Registers an AutoCAD command that runs an end-to-end self-test of the one-line diagram and its
 * calculations for the drawing's single TP record, all inside one transaction. It first checks the
 * diagram blocks and attributes already in the drawing. It then runs a series of edit, recalculate
 * and verify rounds: distribution-board consumers, existing loads, an RU configuration with ATS
 * and reserves, the placed sheet drawing, an incremental diagram update after a manual move, and a
 * full erase and reinsert. Several rounds write the original data back before the next one starts,
 * so later checks see the initial loads. Any failed expectation throws, which skips the commit and
 * ends in one catch; every outcome goes into a log that is saved to a file and summarised on the
 * command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using Exception = System.Exception;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The attribute registers this method under the given command name, so it runs only when the
    /// user types that command in AutoCAD.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_EK2")]
    public void SelfTestEk2()
    {
        // Declared outside the try because they serve only as out targets for the two ReserveOf
        // calls further down; their initial false values are overwritten there.
        bool reserve1Flag = false, reserve2Flag = false;
        Document doc = Doc;
        Database db = doc.Database;
        // Collects one line per passed stage and, on failure, the exception text. It is written
        // out after the try/catch, so the file records how far the run got even when a check
        // throws.
        StringBuilder log = new();
        try
        {
            // The reader holds the shared transaction, the TP handle and the current list of
            // diagram objects. Its FindBlockId and ReadAttribute lookups use all three, so Tx,
            // handle and all must be set before the first lookup.
            BlockAttributeReader reader = new();
            ProjectSettings cfg = ProjectSettings.Load(db);
            // Every read and write below uses this one transaction. When a check throws, the using
            // block disposes it without Commit, so AutoCAD discards all edits made during the run.
            using (reader.Tx = db.TransactionManager.StartTransaction())
            {
                // Single() fails unless the drawing holds exactly one TP record; with zero or
                // several, the exception goes to the catch and the test is reported as failed.
                TpRecord tp = FeedChecks.All(db, reader.Tx).Single();
                reader.handle = CableLayout.HandleOf(tp.Id);
                // The cable plan is computed once here and reused for the scheme lines and the
                // calculations. It is rebuilt only after a line is edited further down.
                KlPlan plan = CableLayout.Plan(db, reader.Tx, cfg);
                List<KlLineRecord> scheme = EkScheme.LinesOf(plan, tp);
                // Each First() throws when no line matches its predicate, so the drawing must
                // contain both a line matching IsNamedAIKOther and one matching IsNamedBIrAlt.
                KlLineRecord coaxial = scheme.First(DelegateCache.Instance.IsNamedAIKOther);
                KlLineRecord duplex = scheme.First(DelegateCache.Instance.IsNamedBIrAlt);
                // Loads the diagram objects tied to the TP handle; an empty result means no
                // diagram was ever inserted, and the test stops at once.
                reader.all = EkScheme.Existing(db, reader.Tx, reader.handle);
                if (reader.all.Count == 0)
                {
                    throw new InvalidOperationException(Str.Text6438());
                }

                // The handles of the two lines are embedded in composite block keys of the form
                // Text6444 + handle + suffix, which FindBlockId resolves below.
                string coax = CableLayout.HandleOf(coaxial.Id);
                string tap = CableLayout.HandleOf(duplex.Id);
                // Every listed key must resolve to an existing block. The first missing one aborts
                // the run, and its key is appended to the message so the log names it.
                foreach (string key in new[]
                         {
                             Str.Text6439(), Str.Text6440(), Str.Text6441(), Str.Text6442(), Str.Text6443(),
                             Str.Text6444() + coax + Str.Text6445(), Str.Text6444() + coax + Str.Text6446(),
                             Str.Text6444() + coax + Str.Text6447(), Str.Text6444() + coax + Str.Text6448(),
                             Str.Text6444() + coax + Str.Text6449(), Str.Text6444() + coax + Str.Text6450(),
                             Str.Text6444() + tap + Str.Text6446(), Str.Text6444() + tap + Str.Text6451(),
                             Str.Text6444() + tap + Str.Text6448(), Str.Text6452(), Str.Text6453(), Str.Text6454(),
                         })
                {
                    if (reader.FindBlockId(key).IsNull)
                    {
                        throw new InvalidOperationException(Str.Text6455() + key);
                    }
                }
                // The reverse check: this key (tap handle with the Text6445 suffix) must not
                // exist, although the same suffix is required for the coax line above.
                if (!reader.FindBlockId(Str.Text6444() + tap + Str.Text6445()).IsNull)
                {
                    throw new InvalidOperationException(Str.Text6456());
                }

                // Five attribute values must equal fixed texts. On any mismatch, the message
                // re-reads all five actual values so the log shows the whole picture, not just the
                // first difference.
                if (reader.ReadAttribute(Str.Text6439(), Str.Text6457()) != Str.Text6458()
                    || reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6457()) != Str.Text6459()
                    || reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6460()) != Str.Text3021()
                    || reader.ReadAttribute(Str.Text6444() + coax + Str.Text6449(), Str.Text6457()) != Str.Text6461()
                    || reader.ReadAttribute(Str.Text6444() + tap + Str.Text6451(), Str.Text6460()) != Str.Text6431())
                {
                    throw new InvalidOperationException(
                        Str.Text6462() + reader.ReadAttribute(Str.Text6439(), Str.Text6457())
                        + Str.Text6463() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6460())
                        + Str.GetString53() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6457())
                        + Str.Text6464() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6449(), Str.Text6457())
                        + Str.Text6465() + reader.ReadAttribute(Str.Text6444() + tap + Str.Text6451(), Str.Text6460())
                        + Str.Text644());
                }
                // The object found under this key is cast to BlockReference; if it is another
                // entity type the cast throws, which the catch also reports as a failure. Its
                // block name must equal Text6466.
                if (((BlockReference)reader.Tx.GetObject(
                        reader.FindBlockId(Str.Text6444() + tap + Str.Text6446()), OpenMode.ForRead)).Name != Str.Text6466())
                {
                    throw new InvalidOperationException(Str.Text6467());
                }

                // Runs the calculation for every scheme line. The entry selected by
                // FirstItemMatches must have exactly two segments; its first segment must start
                // with the Text6468 wire prefix and be GeoCorridorM long, within 1e-6 m.
                List<(CalcInput, CalcResult)> calcs = EkScheme.Calc(db, reader.Tx, cfg, tp, plan);
                (CalcInput, CalcResult) dup = calcs.First(DelegateCache.Instance.FirstItemMatches);
                if (dup.Item2.Segments.Count != 2
                    || !dup.Item2.Segments[0].WireText.StartsWith(Str.Text6468(), StringComparison.Ordinal)
                    || Math.Abs(dup.Item2.Segments[0].LengthM - GeoCorridorM) > 1e-6)
                {
                    throw new InvalidOperationException(
                        Str.Text6469() + string.Join(Str.Text525(), dup.Item2.Segments.Select(DelegateCache.Instance.WireText)));
                }
                // The second segment feeds the attribute checks. Ik1A must be present, and the
                // Text6470 attribute must equal prefix + Ik1A formatted with GetString342 +
                // suffix. The Text6472 attribute only has to start with the formatted voltage-drop
                // percentage, so trailing text may follow.
                SegmentResult dupAbon = dup.Item2.Segments[1];
                if (dupAbon.Ik1A is null
                    || reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6470())
                        != Str.Text6471() + App.Num(dupAbon.Ik1A.Value, Str.GetString342()) + Str.Text2246()
                    || !reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6472()).StartsWith(
                        Str.Text6473() + App.Num(dupAbon.DeltaUFromSourcePercent, Str.Text2051()) + Str.Text4530(),
                        StringComparison.Ordinal))
                {
                    throw new InvalidOperationException(
                        Str.Text6474() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6470())
                        + Str.Text3381() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6472())
                        + Str.Text6475() + dupAbon.Ik1A?.ToString(Str.GetString342())
                        + Str.Text6476() + dupAbon.DeltaUFromSourcePercent.ToString(Str.Text2051())
                        + Str.Text1024());
                }

                // Exactly two calculation entries must satisfy DescribeCountedItem; one more or
                // one fewer fails.
                if (calcs.Count(DelegateCache.Instance.DescribeCountedItem) != 2)
                {
                    throw new InvalidOperationException(Str.Text6477());
                }

                // The log records the object count and both segments. The first segment length
                // uses format GetString342 and the second uses Text1718, so the two lengths may
                // appear with different precision.
                log.AppendLine(
                    Str.Text6478() + reader.all.Count
                    + Str.Text6479() + dup.Item2.Segments[0].WireText
                    + Str.GetString53() + dup.Item2.Segments[0].LengthM.ToString(Str.GetString342())
                    + Str.Text6480() + dupAbon.WireText
                    + Str.GetString53() + dupAbon.LengthM.ToString(Str.Text1718())
                    + Str.Text5429() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6470())
                    + Str.GetString223() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6450(), Str.Text6472()));

                // Recalculates the whole network. NetCalc keeps its results in static-style
                // collections (Substations, Whole, WholeProblems) that the following lines read,
                // so every data change below is followed by another CalculateAll.
                NetCalc.CalculateAll(db, reader.Tx, cfg);
                List<SubstationResult> subs = NetCalc.Substations.Where(reader.IsSubstation).ToList();
                // Exactly two substations must match, in the order bus section 1 then bus section
                // 2, and the first one's check text must contain the Text6481 marker.
                if (subs.Count != 2 || subs[0].BusSection != 1 || subs[1].BusSection != 2
                    || !subs[0].Check.Value.Contains(Str.Text6481()))
                {
                    throw new InvalidOperationException(
                        Str.Text6482() + string.Join(Str.Text1377(), subs.Select(DelegateCache.Instance.SubstationCheck)));
                }
                log.AppendLine(Str.Text6483() + string.Join(Str.Text1377(), subs.Select(DelegateCache.Instance.SubstationCheckAlt)));

                // Whole-station result for this TP, or null when NetCalc has none. A null value
                // makes the check in the loop fail for every substation.
                SubstationResult whole = NetCalc.Whole.TryGetValue(reader.handle, out SubstationResult found) ? found : null;
                // The sheet model is built once from the current data and shared by both loop
                // passes; it is rebuilt later only after the consumers change.
                KtpSheetModel sheetModel = BuildSheetModel(db, reader.Tx, cfg, tp);
                foreach (SubstationResult sub in subs)
                {
                    // The case object carries the current substation so that its IsSameBus
                    // predicate can match the sheet-model load of the same bus section.
                    SubstationCase subCase = new SubstationCase();
                    subCase.sub = sub;
                    Ui.Dialogs.ReportBlock table = LoadTable(
                        subCase.sub, NetCalc.Reference.ULineKv, whole,
                        NetCalc.WholeProblems.TryGetValue(reader.handle, out string problems) ? problems : null);
                    // Section 1 gets the Text6485 label and any other section gets Text6484; the
                    // bus row's second cell must start with Text2385 followed by this label.
                    string busLabel = subCase.sub.BusSection == 1 ? Str.Text6485() : Str.Text6484();
                    string[] busRow = table.Rows.FirstOrDefault(DelegateCache.Instance.FirstIsXQ);
                    // If no sheet-model load matches this bus, emergency falls back to
                    // GetString30, which then has to pass the Contains check below.
                    string emergency = sheetModel.Loads.FirstOrDefault(subCase.IsSameBus)?.Emergency ?? Str.GetString30();
                    // Section rows are required in both cases, but section 1 additionally needs a
                    // row matching SecondContainsDiE. Totals are taken as present for section 1
                    // and must be found as a row for any other section.
                    bool hasSections = table.Rows.Any(DelegateCache.Instance.SecondContainsDid)
                                       && (subCase.sub.BusSection == 2 || table.Rows.Any(DelegateCache.Instance.SecondContainsDiE));
                    bool hasTotals = subCase.sub.BusSection == 1 || table.Rows.Any(DelegateCache.Instance.IsBiwCgoCac);
                    // The whole-station bus power must appear twice in the same Text1718 format:
                    // inside the emergency text followed by Text2423, and as the exact fifth cell
                    // of the bus row. The head must also contain no cell matching StartsWithDie.
                    if (whole is null || !hasSections || !hasTotals
                        || table.Head.Any(DelegateCache.Instance.StartsWithDie)
                        || busRow == null
                        || !busRow[1].StartsWith(Str.Text2385() + busLabel, StringComparison.Ordinal)
                        || !emergency.Contains(App.Num(whole.BusKva, Str.Text1718()) + Str.Text2423())
                        || busRow[4] != App.Num(whole.BusKva, Str.Text1718()))
                    {
                        throw new InvalidOperationException(
                            Str.Text6486() + subCase.sub.Name
                            + Str.Text6487() + string.Join(Str.Text2726(), table.Rows.Select(DelegateCache.Instance.JoinWithBx))
                            + Str.Text6488() + emergency
                            + Str.Text644());
                    }
                    // Only rows whose first part IsKnownFirstPart go into the log, which keeps the
                    // passed-stage line shorter than the full table dump used in the failure
                    // message.
                    log.AppendLine(
                        Str.Text6489() + subCase.sub.Name
                        + Str.Text1342() + string.Join(Str.Text2726(), table.Rows
                            .Where(DelegateCache.Instance.IsKnownFirstPart)
                            .Select(DelegateCache.Instance.RowTextFromParts))
                        + Str.Text6488() + emergency
                        + Str.Text644());
                }

                // Temporarily replaces the consumers of the board at the duplex line's end. ToList
                // copies the current entries into a separate list first, so clearing the board's
                // own collection does not lose them for the restore step.
                VruRecord vru = DistributionBoard.Read(reader.Tx, duplex.EndId);
                List<Consumer> reading = vru.Consumers.ToList();
                vru.Consumers.Clear();
                // A single three-phase 12 kW production consumer; CoaxialDupShare is used as its
                // power factor. The board is written back and the network recalculated before the
                // table is built.
                vru.Consumers.Add(new Consumer
                {
                    Kind = ConsumerKind.Production, Name = Str.Text6490(),
                    Phases = 3, PowerKw = 12, CosPhi = CoaxialDupShare,
                    Source = Str.Text3110(),
                });
                DistributionBoard.Write(db, reader.Tx, vru, cfg);
                NetCalc.CalculateAll(db, reader.Tx, cfg);
                // The load table is taken for the first substation matching IsSubstationOnBus.
                // First() throws if no substation matches after the recalculation.
                Ui.Dialogs.ReportBlock loadTable = LoadTable(
                    NetCalc.Substations.First(reader.IsSubstationOnBus), NetCalc.Reference.ULineKv,
                    NetCalc.Whole.TryGetValue(reader.handle, out SubstationResult wholeAfter) ? wholeAfter : null,
                    NetCalc.WholeProblems.TryGetValue(reader.handle, out string problemsAfter) ? problemsAfter : null);
                // The sheet model is rebuilt here because the one built before the loop still
                // reflects the original consumers.
                KtpSectionLoad section1 = BuildSheetModel(db, reader.Tx, cfg, tp).Loads.First(DelegateCache.Instance.IsSectionOne);
                string[] motorRow = loadTable.Rows.FirstOrDefault(DelegateCache.Instance.IsFirstFieldMatch);
                bool hasMotorCheck = loadTable.Rows.Any(DelegateCache.Instance.SecondFieldStartsWith);
                bool hasMotorNote = loadTable.Rows.Any(DelegateCache.Instance.IsFirstAndSecondPrefix);
                // The motor row must contain both markers and a sixth cell other than GetString30.
                // Check and note rows must also exist. Section 1 must report no kW value, while
                // its emergency text mentions the Text6491 marker.
                if (motorRow == null
                    || !motorRow[1].Contains(Str.Text6491())
                    || !motorRow[1].Contains(Str.Text6492())
                    || motorRow[6] == Str.GetString30()
                    || !hasMotorCheck
                    || !hasMotorNote
                    || section1.Kw.HasValue
                    || !section1.Emergency.Contains(Str.Text6491()))
                {
                    throw new InvalidOperationException(
                        Str.Text6493() + string.Join(Str.Text2726(), loadTable.Rows.Select(DelegateCache.Instance.JoinFields))
                        + Str.Text6494() + section1.Kw
                        + Str.Text3382() + section1.Emergency
                        + Str.Text644());
                }
                log.AppendLine(
                    Str.Text6495() + motorRow[1]
                    + Str.Text3317() + motorRow[2]
                    + Str.Text6496() + motorRow[6]
                    + Str.Text6497() + section1.Emergency
                    + Str.Text644());
                // Puts the saved consumers back, writes the board and recalculates, so the
                // existing-load and RU checks below run on the initial loads.
                vru.Consumers.Clear();
                vru.Consumers.AddRange(reading);
                DistributionBoard.Write(db, reader.Tx, vru, cfg);
                NetCalc.CalculateAll(db, reader.Tx, cfg);

                // Fills both existing-load slots and the shared factor. The record is then
                // written, recalculated and read back fresh, so the checks below test the stored
                // round trip and not just the in-memory object.
                TpRecord withExisting = FeedChecks.Read(reader.Tx, tp.Id);
                withExisting.Existing1 = new ExistingLoad { Kw = 40, CosPhi = CoaxialDupShare, Source = Str.Text6498() };
                withExisting.Existing2 = new ExistingLoad { Kw = 50, CosPhi = CoaxialDupShare, GrowthK = 1.2 };
                withExisting.ExistingK = CoaxialDupShare;
                FeedChecks.Write(db, reader.Tx, withExisting, cfg);
                NetCalc.CalculateAll(db, reader.Tx, cfg);
                List<SubstationResult> existingSubs = NetCalc.Substations.Where(reader.IsSubstationHandle).ToList();
                TpRecord reread = FeedChecks.Read(reader.Tx, tp.Id);
                // The expected 60 for the second substation equals Existing2's 50 kW times its
                // growth factor 1.2. Both substations must report existing load, none may match
                // BusWithinTotal, and the first one's check text must contain both markers.
                if (existingSubs.Count != 2
                    || existingSubs.Any(DelegateCache.Instance.HasNoExisting)
                    || Math.Abs(reread.Existing1.Kw - 40) > 1e-9
                    || Math.Abs(reread.Existing2.GrowthK - 1.2) > 1e-9
                    || reread.Existing1.Source != Str.Text6498()
                    || reread.ExistingK.GetValueOrDefault() != CoaxialDupShare
                    || Math.Abs(existingSubs[1].ExistingKw - 60) > 1e-9
                    || existingSubs.Any(DelegateCache.Instance.BusWithinTotal)
                    || !existingSubs[0].Check.Value.Contains(Str.Text6499())
                    || !existingSubs[0].Check.Value.Contains(Str.Text6500()))
                {
                    throw new InvalidOperationException(
                        Str.Text6501() + string.Join(Str.Text1377(), existingSubs.Select(DelegateCache.Instance.DescribeCheck)));
                }
                log.AppendLine(Str.Text6502() + string.Join(Str.Text1377(), existingSubs.Select(DelegateCache.Instance.FormatSubstationSummary)));
                // Empty ExistingLoad objects and a null factor clear the values set above; writing
                // and recalculating returns the network to its initial state.
                withExisting.Existing1 = new ExistingLoad();
                withExisting.Existing2 = new ExistingLoad();
                withExisting.ExistingK = null;
                FeedChecks.Write(db, reader.Tx, withExisting, cfg);
                NetCalc.CalculateAll(db, reader.Tx, cfg);

                // The case object keeps the read-back record so that its IsBackRow predicate can
                // look for it in the cable-layout checks later.
                AtsCase atsCase = new AtsCase();
                // Two separate reads: original is kept for comparing name and transformer key and
                // is written back at the end, while withRu receives the edits.
                TpRecord original = FeedChecks.Read(reader.Tx, tp.Id);
                TpRecord withRu = FeedChecks.Read(reader.Tx, tp.Id);
                // Precondition: the TP must start with no stored RU configuration. RuOrDefault
                // then supplies the default, which must have two sections, one coupler and the
                // Text6504 ATS variant.
                if (withRu.Ru is not null)
                {
                    throw new InvalidOperationException(Str.Text6503());
                }
                RuConfig ru = withRu.RuOrDefault();
                if (ru.AtsVariant != Str.Text6504() || ru.Sections != 2 || ru.Couplers.Count != 1)
                {
                    throw new InvalidOperationException(
                        Str.Text6505() + ru.Sections + Str.Text2726() + ru.Couplers.Count + Str.Text2726() + ru.AtsVariant);
                }
                // The generator added with AddGenerator(2) gets 630 kVA; after the round trip
                // exactly one source must match HasGenerator and carry that value.
                ru.AddGenerator(2).SnKva = 630;
                ru.Ats = true;
                // All sources get motor drive and withdrawable apparatus. Source 0's apparatus is
                // then replaced with a 1000 A device that sets both flags again, so the flags
                // survive the replacement.
                foreach (RuSource source in ru.Sources)
                {
                    source.Apparatus.MotorDrive = true;
                    source.Apparatus.Withdrawable = true;
                }
                ru.Sources[0].Apparatus = new RuApparatus
                {
                    Kind = Str.Text6427(), Type = Str.Text6506(), NominalA = 1000,
                    Withdrawable = true, MotorDrive = true,
                };
                ru.Couplers[0].Apparatus.MotorDrive = true;
                // A reserve of two 250 A feeders on section 2, checked after the round trip
                // through ReserveOf.
                ru.Reserves.Add(new RuReserve { Section = 2, Count = 2, NominalA = 250 });
                withRu.Ru = ru;
                // RuToScheme runs before Write so the scheme-side fields are stored together with
                // the RU object; the read back below must return a non-null Ru.
                withRu.RuToScheme();
                FeedChecks.Write(db, reader.Tx, withRu, cfg);
                atsCase.ruBack = FeedChecks.Read(reader.Tx, tp.Id);
                RuConfig ruBack = atsCase.ruBack.Ru ?? throw new InvalidOperationException(Str.Text6507());
                // Feeder sections per RU section. The two ReserveOf calls read keys 1 and 2
                // directly, so a configuration without both sections makes the indexer throw.
                Dictionary<int, List<double?>> feeders = CollectFeederSections(db, reader.Tx, cfg, atsCase.ruBack);
                List<double?> allFeeders = feeders.Values.SelectMany(DelegateCache.Instance.AsSections).ToList();
                // Each call also reports a flag through its out parameter. The test requires the
                // flag for section 1 to be set and the flag for section 2 to be clear.
                RuReserve reserve1 = ruBack.ReserveOf(1, feeders[1], out reserve1Flag, allFeeders);
                RuReserve reserve2 = ruBack.ReserveOf(2, feeders[2], out reserve2Flag, allFeeders);
                // After the round trip the variant must read Text6508, not the Text6504 seen on
                // the default. ATS must be on, Remarks() must be empty and the generator must keep
                // 630 kVA.
                bool ruFailed = !(ruBack.AtsVariant == Str.Text6508()
                                  && ruBack.Ats
                                  && ruBack.Remarks().Count <= 0
                                  && ruBack.Sources.Single(DelegateCache.Instance.HasGenerator).SnKva == 630)
                                || !reserve1Flag;
                // Besides the reserve values, the input protection on the record must mirror
                // source 0's new apparatus (kind, type, 1000 A). Name and second-transformer key
                // must equal the untouched original.
                if (ruFailed || reserve2Flag
                    || reserve2.Count != 2
                    || reserve2.NominalA != 250
                    || atsCase.ruBack.InputProtKind != Str.Text6427()
                    || atsCase.ruBack.InputProtType != Str.Text6506()
                    || atsCase.ruBack.InputProtA != 1000
                    || atsCase.ruBack.Name != original.Name
                    || atsCase.ruBack.Transformer2Key != original.Transformer2Key)
                {
                    throw new InvalidOperationException(
                        Str.Text6509() + ruBack.AtsVariant
                        + Str.Text6510() + string.Join(Str.GetString53(), ruBack.Remarks())
                        + Str.Text6511() + (reserve1Flag ? Str.Text6513() : Str.Text6512())
                        + Str.Text6514() + reserve2.Count
                        + Str.GetString343() + reserve2.NominalA
                        + Str.Text6515() + atsCase.ruBack.InputProtKind
                        + Str.GetString53() + atsCase.ruBack.InputProtType
                        + Str.GetString53() + atsCase.ruBack.InputProtA);
                }
                // The direction is now reversed: a coupler current set on the record is pushed
                // into the RU by SchemeToRu. The check reads through ruBack, so the 630 A must
                // reach that Ru object with motor drive still on.
                atsCase.ruBack.CouplerA = 630;
                atsCase.ruBack.SchemeToRu();
                if (ruBack.Couplers[0].Apparatus.NominalA != 630 || !ruBack.Couplers[0].Apparatus.MotorDrive)
                {
                    throw new InvalidOperationException(Str.Text6516());
                }
                // Three Single() calls sit inside the log text; each throws if not exactly one
                // source matches, so building the log line is itself part of the check.
                log.AppendLine(
                    Str.Text6517() + ruBack.AtsText
                    + Str.Text6518() + ruBack.Sources.Single(DelegateCache.Instance.IsGenerating).Designation
                    + Str.Text6519() + ruBack.Sources.Single(DelegateCache.Instance.IsGeneratorLink).Section
                    + Str.Text6520() + reserve1.Count
                    + Str.Text4555() + (reserve1.NominalA is double nominal1
                        ? App.Num(nominal1, Str.Text512()) + Str.Text2246()
                        : Str.Text6521())
                    + Str.Text6522() + string.Join(Str.GetString223(), feeders[1].Select(DelegateCache.Instance.FormatOptionalNumber))
                    + Str.Text6523() + reserve2.Count
                    + Str.Text6524() + atsCase.ruBack.InputProtType
                    + Str.GetString53() + App.Num(atsCase.ruBack.InputProtA.GetValueOrDefault(), Str.Text512())
                    + Str.Text2246());

                // The export object keeps the placed sheet and the block names; its CountSymbol is
                // used for all symbol counts below.
                SheetExport export = new SheetExport();
                // Sets withdrawable feeders and coupler, the Conductors and Shn texts, and a
                // metering set on source 0. These are then stored and the sheet is placed at (0,
                // 1000, 0).
                ruBack.FeedersWithdrawable = true;
                ruBack.Couplers[0].Apparatus.Withdrawable = true;
                ruBack.Conductors = Str.Text6525();
                ruBack.Shn = Str.Text6526();
                ruBack.Sources[0].Meter = new RuInputMeter
                {
                    CtRatio = Str.Text6527(), CtClass = Str.Text6432(),
                    MeterType = Str.Text6528(), Ammeter = true, Voltmeter = true,
                };
                atsCase.ruBack.Ru = ruBack;
                FeedChecks.Write(db, reader.Tx, atsCase.ruBack, cfg);
                // The setting is changed only on the in-memory cfg object and is not written back.
                // Later PlaceSheetDrawings calls in this run see the same value.
                cfg.KtpFactoryBlocks = false;
                (KtpSheet sheet, int placed) = PlaceSheetDrawings(
                    db, cfg, FeedChecks.Read(reader.Tx, tp.Id), new Point3d(0, 1000, 0), null);
                export.Sheet = sheet;
                // Collects the block names of the placed sheet except tables. The MText contents
                // are gathered separately below for the text checks.
                export.names = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Select(reader.GetTupleObject)
                    .OfType<BlockReference>()
                    .Where(DelegateCache.Instance.IsNotTable)
                    .Select(DelegateCache.Instance.BlockName)
                    .ToList();
                List<string> texts = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Select(reader.GetTupleObjectB)
                    .OfType<MText>()
                    .Select(DelegateCache.Instance.GetMTextContent)
                    .ToList();
                // Protected feeder columns enter the expected symbol total below; for example 5
                // protected columns and 3 reserve columns give 4 + 5 + 3 = 12.
                int protectedColumns = export.Sheet.Columns.Count(DelegateCache.Instance.IsProtectedFeederColumn);
                // The report is built before the checks so the same text can serve both the
                // failure message and the success log line.
                string report =
                    Str.Text6529() + export.Sheet.Columns.Count
                    + Str.Text710() + string.Join(Str.GetString53(), export.Sheet.Columns.Select(DelegateCache.Instance.DescribeColumnPosition))
                    + Str.Text6530() + export.CountSymbol(Str.Text6531())
                    + Str.Text2413() + export.CountSymbol(Str.Text6532())
                    + Str.Text6533() + string.Join(Str.GetString223(), export.names
                        .GroupBy(DelegateCache.Instance.PassThroughText4)
                        .Select(DelegateCache.Instance.CountOfGroup))
                    + Str.Text6534() + export.CountSymbol(Str.Text6535())
                    + Str.Text6536() + export.CountSymbol(Str.Text6537())
                    + Str.Text6538() + export.CountSymbol(Str.Text6539())
                    + Str.Text6540() + export.CountSymbol(Str.Text6541())
                    + Str.Text6542() + export.CountSymbol(Str.Text6543())
                    + Str.Text6544() + export.CountSymbol(Str.Text6545())
                    + Str.Text6546() + export.CountSymbol(Str.Text6547())
                    + Str.Text525()
                    + Str.Text6548() + string.Join(Str.Text1377(), texts.Where(DelegateCache.Instance.StartsWithAnyPrefix))
                    + Str.Text6549() + placed
                    + Str.Text4689() + string.Join(Str.GetString53(), export.Sheet.Drawing.Notes);

                // Exactly three reserve columns: one in section 1 whose ReserveA equals reserve1's
                // nominal current, and two 250 A columns in section 2.
                List<KtpColumn> reserveColumns = export.Sheet.Columns.Where(DelegateCache.Instance.HasColumnKind).ToList();
                if (!(reserveColumns.Count(DelegateCache.Instance.IsColumnSectionOne) == 1
                      && reserveColumns.Single(DelegateCache.Instance.IsSectionOneColumn).ReserveA == reserve1.NominalA
                      && reserveColumns.Count(DelegateCache.Instance.HasReserve250InSection2) == 2
                      && reserveColumns.Count == 3))
                {
                    throw new InvalidOperationException(
                        Str.Text6550() + string.Join(Str.GetString53(), reserveColumns.Select(DelegateCache.Instance.DescribeReserve))
                        + Str.Text6551() + (reserve1.NominalA is double nominal ? App.Num(nominal, Str.Text512()) : Str.Text6521())
                        + Str.Text6552());
                }

                // The expected symbols depend on whether the graphics library loads: with it, one
                // set of symbol names and counts applies; without it, another set applies. Some
                // counts and text prefixes are required in both cases.
                bool graphics = global::AcadTools.GraphicsCache.LoadGraphics() != null;
                // With graphics, the Conductors text Text6525 must not appear as plain MText, but
                // two Text6562 symbols must. Without graphics, that text must be present.
                if (!(graphics
                        ? export.CountSymbol(Str.Text6554()) + export.CountSymbol(Str.Text6555()) + export.CountSymbol(Str.Text6556())
                              == 4 + protectedColumns + reserveColumns.Count
                          && export.CountSymbol(Str.Text6557()) + export.CountSymbol(Str.Text6558()) == 4
                          && export.CountSymbol(Str.Text6559()) == 1
                          && export.CountSymbol(Str.Text6560()) == 2
                          && export.CountSymbol(Str.Text6561()) == 2
                        : export.CountSymbol(Str.Text6531()) + export.CountSymbol(Str.Text6532())
                              == 4 + protectedColumns + reserveColumns.Count
                          && export.CountSymbol(Str.Text6535()) == 4
                          && export.CountSymbol(Str.Text6543()) == 1
                          && export.CountSymbol(Str.Text6545()) == 1
                          && export.CountSymbol(Str.Text6547()) == 1
                          && texts.Contains(Str.Text6553()))
                    || export.CountSymbol(Str.Text6537()) != 1
                    || export.CountSymbol(Str.Text6539()) != 1
                    || export.CountSymbol(Str.Text6541()) != 2
                    || !texts.Any(DelegateCache.Instance.StartsWithPrimaryPrefix)
                    || !texts.Any(DelegateCache.Instance.StartsWithSecondaryPrefix)
                    || (graphics
                        ? export.CountSymbol(Str.Text6562()) != 2
                          || !texts.Contains(Str.Text6563())
                          || !texts.Contains(Str.Text744())
                          || texts.Contains(Str.Text6525())
                        : !texts.Contains(Str.Text6525())))
                {
                    throw new InvalidOperationException(
                        Str.Text6564() + (graphics ? Str.Text6566() : Str.Text6565()) + Str.Text2243() + report);
                }

                // The filter counts drawing wires that belong to table columns; their number must
                // be one less than the number of table rows left after excluding bands, e.g. 8
                // rows need 7 wires.
                BandWireFilter bands = new BandWireFilter();
                bands.SymbolCounter = export;
                bands.tableRows = bands.SymbolCounter.Sheet.Rows.Where(DelegateCache.Instance.IsNotExcludedBand).ToList();
                int wires = bands.SymbolCounter.Sheet.Drawing.Wires.Count(bands.IsColumnWire);
                // Keys of the sheet's own objects; a drawing text that passes IsOwnedLabel against
                // this set counts as foreign, and any such text fails the check.
                bands.own = new HashSet<string>(EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Select(DelegateCache.Instance.FirstComponent));
                List<string> foreign = CollectDrawingTexts(db, reader.Tx).Where(bands.IsOwnedLabel).ToList();
                bool stray = texts.Any(DelegateCache.Instance.StartsWithTertiaryPrefix);
                // The single | evaluates stray as well, even when the left-hand condition is
                // already true.
                if ((wires != bands.tableRows.Count - 1 || foreign.Count > 0) | stray)
                {
                    throw new InvalidOperationException(
                        Str.Text6567() + wires
                        + Str.Text559() + (bands.tableRows.Count - 1)
                        + Str.Text6568() + string.Join(Str.Text1377(), foreign)
                        + Str.Text6569() + stray);
                }
                report += Str.Text6570() + wires + Str.Text559() + (bands.tableRows.Count - 1) + Str.Text6571();

                // The sheet's tables must include the two named keys, and their data rows (headers
                // excluded) summed over all tables must equal the sheet's column count.
                List<string> tableKeys = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Where(reader.IsTupleTable)
                    .Select(DelegateCache.Instance.GetCalcLineName)
                    .ToList();
                int tableColumns = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Where(DelegateCache.Instance.FirstItemMatches)
                    .Select(reader.GetTupleObjectC)
                    .OfType<Table>()
                    .Sum(DelegateCache.Instance.RowCountExcludingHeaders);
                if (!tableKeys.Contains(Str.Text6572()) || !tableKeys.Contains(Str.Text6573())
                    || tableColumns != export.Sheet.Columns.Count)
                {
                    throw new InvalidOperationException(
                        Str.Text6574() + string.Join(Str.GetString223(), tableKeys)
                        + Str.Text6575() + tableColumns
                        + Str.Text559() + export.Sheet.Columns.Count);
                }
                report += Str.Text6576() + tableKeys.Count + Str.Text6577() + tableColumns;
                // Drawing width and height are multiplied by UnitsPerPaperMm to report the sheet
                // size in drawing units.
                log.AppendLine(
                    Str.Text6578() + (graphics ? Str.Text6566() : Str.Text6565()) + Str.Text2243() + report
                    + Str.Text6579() + (export.Sheet.Drawing.Width * cfg.UnitsPerPaperMm).ToString(Str.Text516())
                    + Str.Text4555() + (export.Sheet.Drawing.Height * cfg.UnitsPerPaperMm).ToString(Str.Text516())
                    + Str.Text6580());

                // Clearing Conductors and placing the sheet again checks that re-placement removes
                // stale content: no matching MText may remain, and the cable-layout checks must no
                // longer show a row for this record.
                ruBack.Conductors = Str.GetString30();
                atsCase.ruBack.Ru = ruBack;
                FeedChecks.Write(db, reader.Tx, atsCase.ruBack, cfg);
                PlaceSheetDrawings(db, cfg, FeedChecks.Read(reader.Tx, tp.Id), new Point3d(0, 1000, 0), null);
                List<MText> leftovers = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Select(reader.GetTupleObjectD)
                    .OfType<MText>()
                    .Where(DelegateCache.Instance.MTextEquals)
                    .ToList();
                string[] backRow = CableLayout.Checks(db, reader.Tx, cfg).Rows.FirstOrDefault(atsCase.IsBackRow);
                int sectionBlocks = EkScheme.Existing(db, reader.Tx, SheetKey(atsCase.ruBack))
                    .Select(reader.GetTupleObjectE)
                    .OfType<BlockReference>()
                    .Count(DelegateCache.Instance.IsNamedBlockNotTable);
                bool graphicsAgain = global::AcadTools.GraphicsCache.LoadGraphics() != null;
                // The && binds tighter than ||, so the section-block count is checked only when
                // graphics are available; it must equal Sections but at least 1, e.g. 2 sections
                // need 2 blocks and 0 sections need 1.
                if (leftovers.Count != 0 || backRow != null || graphicsAgain && sectionBlocks != Math.Max(1, ruBack.Sections))
                {
                    throw new InvalidOperationException(
                        Str.Text6581() + leftovers.Count
                        + Str.Text6582() + (backRow == null ? Str.Text522() : backRow[3])
                        + Str.Text6583() + sectionBlocks);
                }
                log.AppendLine(Str.Text6584() + sectionBlocks + Str.Text6585());

                // Restores the Conductors text and the sheet, then writes the original record
                // back; a stored Ru afterwards means the restore did not take effect.
                ruBack.Conductors = Str.Text6525();
                atsCase.ruBack.Ru = ruBack;
                FeedChecks.Write(db, reader.Tx, atsCase.ruBack, cfg);
                PlaceSheetDrawings(db, cfg, FeedChecks.Read(reader.Tx, tp.Id), new Point3d(0, 1000, 0), null);
                FeedChecks.Write(db, reader.Tx, original, cfg);
                if (FeedChecks.Read(reader.Tx, tp.Id).Ru is not null)
                {
                    throw new InvalidOperationException(Str.Text6586());
                }

                // Moves the coax block 1.5 units along X to mimic a manual edit, and records its
                // new position and the table position before the incremental update.
                BlockReference coaxBottom = (BlockReference)reader.Tx.GetObject(
                    reader.FindBlockId(Str.Text6444() + coax + Str.Text6446()), OpenMode.ForWrite);
                coaxBottom.TransformBy(Matrix3d.Displacement(new Vector3d(1.5, 0, 0)));
                Point3d movedPosition = coaxBottom.Position;
                Point3d tablePosition = ((Table)reader.Tx.GetObject(reader.FindBlockId(Str.Text6452()), OpenMode.ForRead)).Position;
                // Raising the feeder current to 160 A changes the line's data. The plan and
                // calculations are then rebuilt so that Update sees the new values.
                coaxial.Feeder.NominalA = 160;
                CableLayout.WriteLine(reader.Tx, coaxial);
                plan = CableLayout.Plan(db, reader.Tx, cfg);
                calcs = EkScheme.Calc(db, reader.Tx, cfg, tp, plan);
                EkScheme.UpdateResult update = EkScheme.Update(
                    db, reader.Tx, cfg, reader.handle,
                    OneLineLayout.Build(EkScheme.Model(db, reader.Tx, cfg, tp, plan, calcs), EkScheme.Rules()),
                    EkScheme.CalcTables(tp, plan, calcs), null);
                reader.all = EkScheme.Existing(db, reader.Tx, reader.handle);
                // The update must keep the same object set, change at least one object and rewrite
                // the attribute to Text6587, while leaving the moved block where it was placed by
                // hand.
                if (!update.SameComposition
                    || update.Changed == 0
                    || reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6457()) != Str.Text6587()
                    || ((BlockReference)reader.Tx.GetObject(
                            reader.FindBlockId(Str.Text6444() + coax + Str.Text6446()), OpenMode.ForRead)).Position.DistanceTo(movedPosition) > 1e-9)
                {
                    throw new InvalidOperationException(
                        Str.Text6588() + update.Changed
                        + Str.Text6589() + update.SameComposition
                        + Str.Text6590() + string.Join(Str.GetString223(), update.Missing)
                        + Str.Text6591() + string.Join(Str.GetString223(), update.Extra)
                        + Str.Text6592() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6457())
                        + Str.Text644());
                }
                // The calculation table must also keep its position after the update.
                if (((Table)reader.Tx.GetObject(reader.FindBlockId(Str.Text6452()), OpenMode.ForRead)).Position.DistanceTo(tablePosition) > 1e-9)
                {
                    throw new InvalidOperationException(Str.Text6593());
                }
                // A second update with identical inputs must report exactly three changes. The
                // count is logged before the check, so the log holds the value even when it fails.
                int repeatChanged = EkScheme.Update(
                    db, reader.Tx, cfg, reader.handle,
                    OneLineLayout.Build(EkScheme.Model(db, reader.Tx, cfg, tp, plan, calcs), EkScheme.Rules()),
                    EkScheme.CalcTables(tp, plan, calcs), null).Changed;
                log.AppendLine(
                    Str.Text6594() + update.Changed
                    + Str.Text6595() + reader.ReadAttribute(Str.Text6444() + coax + Str.Text6446(), Str.Text6457())
                    + Str.Text6596() + repeatChanged);
                if (repeatChanged != 3)
                {
                    throw new InvalidOperationException(Str.Text6597() + repeatChanged);
                }

                // Adding a meter changes the duplex line's composition: Update must report a
                // different object set with both tap keys among the extra entries.
                duplex.Meter = new OneLineMeter();
                CableLayout.WriteLine(reader.Tx, duplex);
                plan = CableLayout.Plan(db, reader.Tx, cfg);
                calcs = EkScheme.Calc(db, reader.Tx, cfg, tp, plan);
                EkScheme.UpdateResult meterUpdate = EkScheme.Update(
                    db, reader.Tx, cfg, reader.handle,
                    OneLineLayout.Build(EkScheme.Model(db, reader.Tx, cfg, tp, plan, calcs), EkScheme.Rules()),
                    EkScheme.CalcTables(tp, plan, calcs), null);
                if (meterUpdate.SameComposition
                    || !meterUpdate.Extra.Contains(Str.Text6444() + tap + Str.Text6451())
                    || !meterUpdate.Extra.Contains(Str.Text6444() + tap + Str.Text6448()))
                {
                    throw new InvalidOperationException(Str.Text6598() + string.Join(Str.GetString223(), meterUpdate.Extra));
                }
                log.AppendLine(Str.Text6599() + string.Join(Str.GetString223(), meterUpdate.Extra.Select(DelegateCache.Instance.TextAfterColon)));

                // Full rebuild: every diagram object is erased and the scheme is inserted afresh
                // at (400, -400, 0); the object count found afterwards must equal the number
                // inserted.
                int erased = EkScheme.Erase(db, reader.Tx, reader.handle);
                int inserted = EkScheme.Insert(
                    db, reader.Tx, cfg, reader.handle,
                    OneLineLayout.Build(EkScheme.Model(db, reader.Tx, cfg, tp, plan, calcs), EkScheme.Rules()),
                    EkScheme.CalcTables(tp, plan, calcs), new Point3d(400, -400, 0), null);
                if (EkScheme.Existing(db, reader.Tx, reader.handle).Count != inserted)
                {
                    throw new InvalidOperationException(Str.Text6600());
                }
                log.AppendLine(Str.Text6601() + erased + Str.Text6602() + inserted);
                // Commit is reached only when every check passed; the Text2115 line appended after
                // it is the marker the final message looks for.
                reader.Tx.Commit();
                log.AppendLine(Str.Text2115());
            }
        }
        catch (Exception ex)
        {
            // Any exception, from a failed check or a library call, ends the run here; the
            // transaction was already disposed without commit.
            log.AppendLine(Str.Text2116() + ex?.ToString());
        }
        // The log goes into the folder named by the environment variable, or the temp folder if it
        // is unset. It is written as UTF-8 with a byte-order mark; this write runs outside the
        // try, so its own failure is not caught here.
        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(Str.Text2088()) ?? Path.GetTempPath(), Str.Text6603()),
            log.ToString(), new UTF8Encoding(true));
        // The result shown is chosen by searching the log for the success marker, which appears
        // only after a committed run.
        doc.Editor.WriteMessage(
            Str.Text6604() + (log.ToString().Contains(Str.Text2115()) ? Str.GetString337() : Str.Text3787()) + Str.GetString63());
    }
}
