/*
 * Provides the cable-line settings command and the handling of a line's reserve partner in an
 * AutoCAD drawing. EditLineSettings gathers display text (laying groups, calculation reference,
 * end gaps and distribution-board slots), shows a modal window that edits the line record in
 * place, and then reacts to the edits: it warns about changed inputs, sets the reserve partner,
 * clears laying or rebinds ends. When the partner changed or PairCatI holds, it calls
 * ResolveReservePair. That method measures where the line runs near its reserve, finds trenches
 * pinning neither line, and then either reports the pair as stacked or offers numbered options and
 * applies the chosen one. SyncDrawingLayers and ReassignTrenchPins each run in their own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Db = Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Depth comes from the request, else from the reference GroundC if that is a positive whole
    /// number, else 15; the prefix text depends on the depth's sign.
    /// </summary>
    private static string GroundDepthNote(double? requested)
    {
        // Example: with no request, GroundC 20.0 gives 20, while GroundC 20.5, 0 or null gives 15.
        double depth = requested ?? (CableLayout.Reference.Ampacity?.GroundC is double groundC && groundC > 0 && groundC % 1 == 0 ? groundC : 15);
        return (depth >= 0 ? StringTable.Text1012() : StringTable.GetString30()) + App.Num(depth, StringTable.UnitSuffix());
    }

    /// <summary>
    /// Exceptions are logged and swallowed, so callers are not told the sync failed; the
    /// uncommitted transaction is disposed, which discards the partial sync.
    /// </summary>
    private static void SyncDrawingLayers(Db.Database db, ProjectSettings settings)
    {
        try
        {
            // The label block is ensured only when no transaction is open, so it is skipped when
            // this runs inside a caller's open transaction.
            if (db.TransactionManager.NumberOfActiveTransactions == 0)
            {
                Labels.EnsureBlock(db);
            }

            using Transaction tr = db.TransactionManager.StartTransaction();
            // This writes into the caller's settings object, so LabelMasks stays true after
            // return.
            if (App.IsConsole && Environment.GetEnvironmentVariable(StringTable.ConsoleFlagVariable()) == StringTable.GetString13())
            {
                settings.LabelMasks = true;
            }

            // The four syncs share one transaction and commit together, so a throw in any of them
            // leaves none applied.
            CableLayout.Sync(db, tr, settings);
            GroundDevice.Sync(db, tr, settings);
            SignLabels.Fix(db, tr, settings);
            LabelMasks.Sync(db, tr, settings);
            tr.Commit();
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.ErrorContext(), StringTable.ErrorDetail());
        }
    }

    /// <summary>
    /// Binds ends with the final flag false, unlike the opening of the settings window, which
    /// passes true.
    /// </summary>
    private static List<string> BindLineEnds(Db.Database db, Db.Transaction tr, Polyline pl, KlLineRecord line, ProjectSettings settings) => CableLayout.BindEnds(db, tr, pl, line, settings, false);

    /// <summary>
    /// Returns true at once in console mode, false when the window is cancelled, otherwise true
    /// after the edits are applied to the line record.
    /// </summary>
    private static bool EditLineSettings(Db.Database db, Db.Transaction tr, KlLineRecord lineRecord, double lengthM,
        ProjectSettings settings, KlPlan? plan)
    {
        if (App.IsConsole)
        {
            return true;
        }

        KlLineRecord line = lineRecord;
        // The cast throws if the line's entity is not a polyline.
        Polyline pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
        CableLayout.BindEnds(db, tr, pl, line, settings, true);
        // Candidate peers exclude this line and any line whose name equals this line's, so the
        // current name stays allowed.
        List<KlLineRecord> others = CableLayout.AllLines(db, tr).Where(x => x.Id != line.Id && !x.Name.SequenceEqual(line.Name)).ToList();
        // Each peer is passed to the window as a name and cable-text pair.
        List<(string name, string cable)> peers = others.Select(x => (x.Name, x.CableText(CableLayout.Reference))).ToList();
        // Both texts keep this fallback entry when there is no plan or the plan has no layout for
        // this line.
        string place = StringTable.GetString30();
        string nref = StringTable.GetString30();
        if (plan != null && plan.Layout.TryGetValue(line.Id, out LineLayout? ll))
        {
            // Pieces are grouped by laying kind (ground when none is set); each group lists its
            // joined lengths.
            place = string.Join(StringTable.ListSeparator(), from seg in ll.Pieces
                                            group seg by seg.Laying.Kind ?? Ixdavel.Core.Kl.LayingKinds.Ground into g
                                            select g.Key + " " + JoinRanges(g.Select(s => s.Length)));
            // A no-calculation reason takes precedence; otherwise the wire text is shown from its
            // first colon on and trimmed, e.g. "A: 3x95" becomes "3x95", and with no colon the
            // whole text is trimmed.
            string noCalc = CableLayout.NoCalcReason(tr, plan, line);
            nref = noCalc.Length > 0
                ? StringTable.NoCalcPrefix() + noCalc + StringTable.NoCalcSuffix()
                : CableLayout.WireFor(plan, line, settings, out string wire) is { } wn
                    ? wire[(wire.IndexOf(':') + 1)..].Trim() : wire;
        }

        List<string> gaps = new();
        // An end contributes a gap entry only when EndGapM returns a value; the start passes true
        // and the end passes false.
        double? gapA = CableLayout.EndGapM(db, tr, pl, line.StartId, true, settings);
        if (gapA is { } ga)
        {
            gaps.Add(StringTable.StartGapPrefix() + App.Num(ga, StringTable.GapUnit()) + StringTable.PartSeparator() + CableLayout.TerminalText(tr, line.StartId, StringTable.GetString30()));
        }

        double? gapB = CableLayout.EndGapM(db, tr, pl, line.EndId, false, settings);
        if (gapB is { } gb)
        {
            gaps.Add(StringTable.EndGapPrefix() + App.Num(gb, StringTable.GapUnit()) + StringTable.PartSeparator() + CableLayout.TerminalText(tr, line.EndId, StringTable.GetString30()));
        }

        Ui.KlLineWindow wnd = new(
            line,
            CableLayout.Reference,
            CableLayout.TerminalText(tr, line.StartId, StringTable.GetString30()),
            CableLayout.TerminalText(tr, line.EndId, StringTable.GetString30()),
            lengthM,
            peers,
            CableLayout.HandleOf(line.ReserveId),
            place,
            nref,
            string.Join(StringTable.ListSeparator(), gaps));
        // Board rows are added only with a plan; slots counts the lines at the end board and stays
        // 0 without one.
        if (plan != null)
        {
            VruRecord? endVru = DistributionBoard.Read(tr, line.EndId);
            VruRecord? startVru = DistributionBoard.Read(tr, line.StartId);
            int slots = endVru != null ? CableLayout.GetLinesAtVru(plan, endVru.Id).Count : 0;
            int auto = 0;
            if (slots >= 2)
            {
                // The line's own input is cleared while the slot is computed so the automatic slot
                // can be shown beside it, then restored so the edit is not lost.
                int keep = line.VruInput;
                line.VruInput = 0;
                auto = CableLayout.GetLineSlot(plan, plan.Line(line.Id) ?? line);
                line.VruInput = keep;
            }

            // Phasing of the start board is described only when at least two lines arrive there.
            string other = startVru != null && CableLayout.GetLinesAtVru(plan, startVru.Id).Count >= 2
                ? CableLayout.DescribePhasing(plan, startVru) : StringTable.GetString30();
            wnd.AddVruRows(slots, auto, other, endVru != null ? DistributionBoard.Title(endVru) : StringTable.GetString30(),
                startVru != null ? DistributionBoard.Title(startVru) : StringTable.GetString30());
        }

        // These snapshots are compared after the window closes to detect what the user changed.
        int oldVru = line.VruInput;
        string oldFrom = line.VruFrom;
        string oldCable = line.CableText(CableLayout.Reference);
        // A null result from Modal.Show counts as cancel.
        if (!Modal.Show(wnd).GetValueOrDefault())
        {
            return false;
        }

        bool cableChanged = line.CableText(CableLayout.Reference) != oldCable;
        if (line.VruInput != oldVru || line.VruFrom != oldFrom || cableChanged)
        {
            // Warnings are collected only when the board input, its source or the cable text
            // changed.
            string? warnings = CollectWarnings(db, null, cableChanged);
            if (warnings != null)
            {
                App.Message(warnings);
            }
        }

        ObjectId oldReserve = line.ReserveId;
        // The reserve is matched by name among the other lines; no match sets ReserveId to Null,
        // and since same-named lines were excluded, picking the line's own name also clears it.
        KlLineRecord? partner = others.FirstOrDefault(x => x.Name == wnd.Reserve);
        line.ReserveId = partner?.Id ?? ObjectId.Null;
        // The pair is resolved only when a partner is set and either it is new or PairCatI holds.
        if (!line.ReserveId.IsNull && (line.ReserveId != oldReserve || CableLayout.PairCatI(line, partner)))
        {
            ResolveReservePair(db, tr, line, settings);
        }

        if (wnd.ClearLaying)
        {
            line.Laying.Clear();
        }

        if (wnd.Rebind)
        {
            // Ends are rebound, and the message reports each end as bound or unbound and lists any
            // names returned by the rebinding.
            List<string> rebound = CableLayout.BindEnds(db, tr, pl, line, settings, false);
            App.Message(StringTable.RebindPrefix() + line.Name + StringTable.RebindAfterName()
                + (line.StartId.IsNull ? StringTable.StartUnbound() : StringTable.StartBoundPrefix() + CableLayout.TerminalText(tr, line.StartId, StringTable.GetString30()))
                + StringTable.GetString223()
                + (line.EndId.IsNull ? StringTable.EndUnbound() : StringTable.EndBoundPrefix() + CableLayout.TerminalText(tr, line.EndId, StringTable.GetString30()))
                + StringTable.GetString203()
                + (rebound.Count > 0 ? StringTable.GetString53() + string.Join(StringTable.ListSeparator(), rebound) + StringTable.GetString203() : StringTable.GetString30()));
        }

        return true;
    }

    /// <summary>
    /// Each trench that pins pinnedId is reread and given addedId at the same slot, and all writes
    /// commit once at the end.
    /// </summary>
    internal static void ReassignTrenchPins(Db.Database db, ProjectSettings settings, ObjectId pinnedId, ObjectId addedId)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        // The plan is built before the loop and supplies the slot when the reread trench no longer
        // pins pinnedId.
        KlPlan plan = CableLayout.Plan(db, tr, settings);
        foreach (TrenchRecord trench in CableLayout.AllTrenches(db, tr, settings).Where(t => t.Pins.ContainsKey(pinnedId)))
        {
            // Trenches that can no longer be read are skipped.
            TrenchRecord? freshTrench = CableLayout.ReadTrench(tr, trench.Id);
            if (freshTrench == null)
            {
                continue;
            }

            // The slot comes from the freshly read trench. If it no longer pins pinnedId, the plan's
            // slot is used, and addedId gets the same slot as pinnedId.
            int slot = freshTrench.Pins.TryGetValue(pinnedId, out int s) ? s : plan.SlotOf(CableLayout.HandleOf(trench.Id), CableLayout.HandleOf(pinnedId));
            freshTrench.Pins[pinnedId] = slot;
            freshTrench.Pins[addedId] = slot;
            CableLayout.WriteTrench(tr, freshTrench, false);
        }

        tr.Commit();
    }

    /// <summary>
    /// Returns false when the reserve cannot be read, either entity is not a polyline, nothing runs
    /// near and no trench is in the way, or the choice is cancelled or unknown; presetChoice skips
    /// both the stacked-pair report and the dialog.
    /// </summary>
    internal static bool ResolveReservePair(Db.Database db, Db.Transaction tr, KlLineRecord lineRecord, ProjectSettings settings,
        int? presetChoice = null)
    {
        KlLineRecord line = lineRecord;
        KlLineRecord? pair = CableLayout.ReadLine(tr, line.ReserveId);
        if (pair == null
            || tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl
            || tr.GetObject(pair.Id, OpenMode.ForRead) is not Polyline pp)
        {
            return false;
        }

        Ixdavel.Core.Kl.KlNorms norms = CableLayout.Reference.Norms;
        // f converts drawing units back to metres and defaults to 1.
        double f = settings.MetersPerUnit ?? 1;
        // Non-positive norm values fall back to 1 m normal and 0.5 m cramped spacing.
        double normalDist = norms.ReserveBetweenTrenchesM > 0 ? norms.ReserveBetweenTrenchesM : 1;
        double crampedDist = norms.ReserveBetweenTrenchesCrampedM > 0 ? norms.ReserveBetweenTrenchesCrampedM : 0.5;
        // Stretches of the line (drawing units along it) that run closer than m metres to its
        // reserve, sampled every 0.25 m; the 5 m at either end, where the pair meets anyway, are
        // skipped and stretches under 1 m are dropped.
        List<(double aLo, double aHi)> NearSamples(double m) =>
            KlStack.Near(pl, pp, settings.ToUnits(m), settings.ToUnits(0.25), settings.ToUnits(1), settings.ToUnits(5));
        List<(double aLo, double aHi)> bespokeSegs = NearSamples(normalDist);
        // Every trench that pins neither the line nor its reserve counts as an obstacle.
        List<TrenchRecord> obstacles = CableLayout.AllTrenches(db, tr, settings).Where(t => !t.Pins.ContainsKey(line.Id) && !t.Pins.ContainsKey(pair.Id)).ToList();
        if (bespokeSegs.Count == 0 && obstacles.Count == 0)
        {
            return false;
        }

        // Full stack means no obstacles and a stretch of at least 5 m where the two lines run
        // within 0.1 m of each other.
        bool fullStack = obstacles.Count == 0 && KlStack.Near(pl, pp, settings.ToUnits(0.1), settings.ToUnits(0.25), settings.ToUnits(5), settings.ToUnits(5)).Count > 0;
        // Without a preset, obstacles or a full stack end the method here, so the dialog below
        // only runs with no obstacles; obstacles reach the later steps only through presetChoice.
        if (presetChoice == null && (obstacles.Count > 0 || fullStack))
        {
            CableLayout.WriteLine(tr, line);
            string fence = fullStack ? DescribeLeadRun(db, settings, new List<ObjectId> { pair.Id, line.Id }, pair.Id) : StringTable.GetString30();
            if (fullStack)
            {
                SyncDrawingLayers(db, settings);
            }

            KlPlan plan = CableLayout.Plan(db, tr, settings);
            string label = CableLayout.BuildPairLabel(plan, plan.Line(line.Id) ?? line, plan.Line(pair.Id) ?? pair, settings)
                ?? line.Name + StringTable.PairSeparator() + pair.Name + StringTable.PairFallbackSuffix();
            App.Message(StringTable.ReserveMessagePrefix()
                + (fullStack ? line.Name + StringTable.StackBetween() + pair.Name + StringTable.StackSuffix() : StringTable.GetString30()) + label);
            LastReserveNote = label;
            // The stacked case returns true only when a lead-run description was produced; the
            // obstacle case returns false.
            return fullStack && fence.Length > 0;
        }

        // Example: near stretches 0–40 and 100–112.5 units with f = 1 give 52.5 m.
        double nearLengthM = bespokeSegs.Sum(s => s.aHi - s.aLo) * f;
        // The closest approach over the near stretches, in metres; 0 when there are none.
        double tightest = bespokeSegs.Count > 0
            ? KlStack.MinDistance(pl, pp, bespokeSegs, settings.ToUnits(0.25)) * f : 0;
        // Under 0.05 m the pair is described as touching; otherwise the text gives the normal
        // distance, the total near length and the closest approach.
        string nearText = bespokeSegs.Count == 0
            ? StringTable.GetString30()
            : (!(tightest < 0.05)
                ? StringTable.SegmentsPrefix() + App.Num(normalDist, StringTable.UnitSuffix()) + StringTable.SegmentsLength() + App.Num(nearLengthM, StringTable.GetString342())
                  + StringTable.SegmentsTightest() + App.Num(tightest, StringTable.TightUnit()) + StringTable.SegmentsSuffix()
                : StringTable.TouchPrefix() + line.Name + StringTable.TouchBetween() + pair.Name + StringTable.TouchLength()
                  + App.Num(nearLengthM, StringTable.GetString342()) + StringTable.CloseSuffix());
        string names = string.Join(StringTable.GetString223(), obstacles.Select(t => t.Name));
        string crossing = obstacles.Count == 0
            ? StringTable.GetString30()
            : StringTable.CrossingPrefix() + names;
        // Category and basis text follow PairCatI, the distance rule follows PairsCat2Apart, and
        // the final note is Norms385 for PairCatI, else the input note only when there are no
        // obstacles.
        string question = StringTable.ReservePrefix() + line.Name + StringTable.PairSeparator() + pair.Name + StringTable.QuestionIntro()
            + string.Join(StringTable.ListSeparator(), new[] { nearText, crossing }.Where(x => x.Length > 0))
            + StringTable.LineBreak()
            + (CableLayout.PairCatI(line, pair) ? StringTable.CategoryOneNote() : StringTable.GetString30())
            + CableLayout.ReserveBasis(CableLayout.PairCatI(line, pair))
            + StringTable.LineBreak()
            + StringTable.DistancePrefix() + line.Name + StringTable.DistanceBetween() + pair.Name + StringTable.DistanceRule()
            + (settings.PairsCat2Apart ? StringTable.ApartRule() : StringTable.TogetherRule())
            + StringTable.RuleEnd()
            + StringTable.ChoicePrefix() + line.Name + StringTable.ChoiceBetween() + pair.Name + StringTable.ChoiceLine() + line.Name + StringTable.ChoiceEnd()
            + StringTable.NoteSeparator()
            + (CableLayout.PairCatI(line, pair)
                ? Norms385.L(StringTable.Norms385Key())
                : (obstacles.Count == 0
                    ? StringTable.InputNote()
                    : StringTable.GetString30()));
        // A nearby cable is sought at both the normal and the cramped distance; without near
        // stretches, the search uses stretches within normal plus 0.5 m, e.g. 1.5 m for 1 m.
        List<(double d, KlLineRecord? l)> results = new();
        foreach (double d in new[] { normalDist, crampedDist })
        {
            KlLineRecord? nearCable = FindBestMatchingLine(db, tr, line, pair, pl, pp,
                bespokeSegs.Count > 0 ? bespokeSegs : NearSamples(normalDist + 0.5), d, settings);
            if (nearCable != null)
            {
                results.Add((d, nearCable));
            }
        }

        // The option codes are what the branches below test: 3 keep together, 10+i move to the
        // i-th found cable, 1 move apart, 2 cramped, 5 through input and 0 cancel.
        List<(string, int)> options = new();
        options.Add((StringTable.KeepTogetherPrefix() + line.Name + StringTable.KeepTogetherBetween() + pair.Name + StringTable.KeepTogetherSuffix(), 3));
        for (int i = 0; i < results.Count; i++)
        {
            options.Add((StringTable.MoveOptionPrefix() + line.Name + StringTable.MoveToCable() + results[i].l!.Name
                + DescribeTrenchForLine(db, tr, settings, results[i].l!.Id) + StringTable.AtDistance()
                + App.Num(results[i].d, StringTable.UnitSuffix()) + StringTable.PartSeparator() + pair.Name, 10 + i));
        }

        options.Add((StringTable.MoveOptionPrefix() + line.Name + StringTable.MoveApartBy() + App.Num(normalDist, StringTable.UnitSuffix())
                + StringTable.PartSeparator() + pair.Name, 1));
        options.Add((StringTable.CrampedPrefix() + App.Num(crampedDist, StringTable.UnitSuffix()) + StringTable.CrampedSuffix(), 2));
        // Through input is offered only when PairCatI does not hold and no trench is in the way.
        bool throughInputOffer =
            !CableLayout.PairCatI(line, pair) && obstacles.Count == 0;
        if (throughInputOffer)
        {
            options.Add((StringTable.ThroughInputPrefix() + pair.Name + StringTable.ThroughInputSuffix(), 5));
        }

        options.Add((StringTable.CancelOption(), 0));
        // In console mode, without a preset, the choice is 0, which cancels.
        int? choice;
        if (presetChoice != null)
        {
            choice = presetChoice.Value;
        }
        else if (App.IsConsole)
        {
            choice = 0;
        }
        else
        {
            choice = ChooseOption(StringTable.ReserveTitle(),
                question, StringTable.CancelLabel(), options, null);
        }

        // Keeping together saves the line, resyncs the drawing and reports the pair label, falling
        // back to the lead-run text.
        if (choice == 3)
        {
            CableLayout.WriteLine(tr, line);
            string fence = DescribeLeadRun(db, settings, new List<ObjectId> { pair.Id, line.Id }, pair.Id);
            SyncDrawingLayers(db, settings);
            KlPlan plan = CableLayout.Plan(db, tr, settings);
            string label = CableLayout.BuildPairLabel(plan, plan.Line(line.Id) ?? line, plan.Line(pair.Id) ?? pair, settings) ?? fence;
            App.Message(StringTable.ReserveMessagePrefix() + label);
            LastReserveNote = label;
            return true;
        }

        // Code 5 is honoured only if it was offered; otherwise it is rejected by the check below.
        if (choice == 5 && throughInputOffer)
        {
            string connection = DescribeLineConnection(db, settings, pair.Id, line.Id, true, 1);
            // The reserve is given the same trench slots as the line in each trench that pins the
            // line.
            ReassignTrenchPins(db, settings, line.Id, pair.Id);
            App.Message(StringTable.ReservePrefix() + line.Name + StringTable.PairSeparator() + pair.Name +
                        StringTable.ThroughInputDone() + connection);
            return true;
        }

        // Rejects null, 0, unoffered codes and 10+i codes past the found cables.
        if (choice is not (1 or 2) && !(choice >= 10 && choice - 10 < results.Count))
        {
            return false;
        }

        KlLineRecord? near = choice >= 10 ? results[choice.Value - 10].l : null;
        // Example: choice 11 takes the second found cable and its distance.
        double chosenDist = choice == 1 ? normalDist : choice == 2 ? crampedDist : results[choice.Value - 10].d;
        // Stretches closer than the chosen distance less 1 cm and at least 0.5 m long; the end
        // margin is max(0.5, 4.5 − d), e.g. 3.5 m for d = 1 and 0.5 m for d = 4.5.
        List<(double aLo, double aHi)> nearSegs = KlStack.Near(pl, pp,
            settings.ToUnits(chosenDist - 0.01), settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(Math.Max(0.5, 5 - chosenDist - 0.5)));
        // When moving toward a cable, the target is that cable's point nearest the line's
        // midpoint.
        Point3d? target = null;
        if (near != null && tr.GetObject(near.Id, OpenMode.ForRead) is Polyline npl)
        {
            Point3d mid = pl.GetPointAtDist(pl.Length / 2);
            target = npl.GetClosestPointTo(mid, false);
        }

        int moved = nearSegs.Count > 0
            ? KlStack.MoveApart(db, tr, pl, pp, nearSegs, chosenDist, settings, out _, target)
            : 0;
        List<string> trenchNotes = new();
        // The line leaves each obstacle trench, then trenches are rebuilt for both lines, and all
        // notes are reported in one message.
        foreach (TrenchRecord t in obstacles)
        {
            CableLayout.RemoveMembers(db, tr, t, new[] { line.Id }, trenchNotes, null);
        }

        trenchNotes.AddRange(CableLayout.RebuildTrenches(db, tr, settings, new HashSet<ObjectId> { line.Id, pair.Id }));
        if (trenchNotes.Count > 0)
        {
            App.Message(StringTable.ReserveMessagePrefix()
                + string.Join(StringTable.ListSeparator(), trenchNotes) + StringTable.GetString203());
        }

        // Moving toward a cable always returns true and reports its connection, whether or not any
        // stretch was moved.
        if (near != null)
        {
            string fence = DescribeLineConnection(db, settings, near.Id, line.Id, false, SameAxisM);
            App.Message(StringTable.ReservePrefix() + line.Name + StringTable.PairSeparator() + pair.Name +
                        StringTable.MessageSeparator() + line.Name + StringTable.NearCableBetween() +
                        near.Name + StringTable.LineBreak() + fence);
            return true;
        }

        string reason = moved > 0
            ? StringTable.MovedPrefix() + moved + StringTable.GetString223() + line.Name + StringTable.MovedSide()
              + DescribeSide(pl, pp) + StringTable.MovedFrom() + pair.Name + StringTable.MovedBy()
              + App.Num(chosenDist, StringTable.UnitSuffix()) + StringTable.CloseSuffix()
            : StringTable.NotMovedPrefix() + App.Num(chosenDist, StringTable.UnitSuffix()) + StringTable.NotMovedSuffix();
        string message = StringTable.ReservePrefix() + line.Name + StringTable.PairSeparator() + pair.Name + StringTable.MessageSeparator() + reason;
        string obstaclesNote = obstacles.Count > 0
            ? StringTable.ListSeparator() + line.Name + StringTable.ObstaclesNote() + names + StringTable.GetString203()
            : StringTable.GetString203();
        App.Message(message + obstaclesNote);
        // True when a stretch moved or obstacle trenches were changed.
        return moved > 0 || obstacles.Count > 0;
    }
}
