/*
 * Builds and saves the connections-window rows and runs three cable commands in the AutoCAD
 * drawing. BuildConnectionItems runs a network calculation, then makes rows from distribution
 * boards and pole consumers. ApplyConnectionChanges finds each edited row again by its hex handle,
 * writes all of them in one transaction, then resyncs lines, labels, signs and tables. The
 * converge and split commands take polylines from a pending offer, the implied selection or a pick
 * prompt, and pass them to shared helpers. The layout command finds the trench at the pick and
 * shows its cables; ApplyTrenchLayout stores the chosen mode and pins, then plans again to build
 * the report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Builds the house connections list for the connections window.</summary>
    internal static List<Ui.ConnectionsWindow.Item> BuildConnectionItems(Database db, Transaction tr, ProjectSettings proj,
        string tpName, string lineName)
    {
        // Fields are assigned right after default(BuildState), so BuildState must be a value type.
        // It is passed by ref so that the helpers share the filled results and lineOf map.
        var state = default(BuildState);
        state.lineName = lineName;
        state.tpName = tpName;
        Ui.ConnectionsWindow.MeterOptions = Props.MeterChoices.Select(MeterKinds.Short).ToList();
        state.results = NetCalc.CalculateAll(db, tr, proj);
        // lineOf maps every segment endpoint id to a line name. An id that appears on several
        // lines keeps the first name seen in results order, because existing keys are never
        // overwritten.
        state.lineOf = new Dictionary<string, string>();
        foreach (var r in state.results)
        {
            var ln = r.LineName;
            foreach (var s in r.Segments)
            {
                if (!state.lineOf.ContainsKey(s.ToId)) state.lineOf[s.ToId] = ln;
                if (!state.lineOf.ContainsKey(s.FromId)) state.lineOf[s.FromId] = ln;
            }
        }
        // The load method is compared with StringTable.PJ(), and the result is kept in state for
        // the helpers.
        state.IsSpecial = proj.LoadMethod == global::App.Text.StringTable.PJ();
        var rows = new List<Ui.ConnectionsWindow.Item>();
        foreach (var v in DistributionBoard.All(db, tr))
        {
            // The hex handle string is the row Id. ApplyConnectionChanges parses it back to reach
            // the same board.
            var vruId = v.Id.Handle.ToString();
            // Boards with no pole, and boards that IsLineMatch rejects for the chosen line or
            // point, give no row.
            if (v.PoleId.IsNull || !IsLineMatch(vruId, ref state)) continue;
            var house = v.Consumers.FirstOrDefault(c => c.Kind == ConsumerKind.House);
            // A row is made only when the board has at least one consumer. A house consumer is
            // preferred. Without one, the row still appears, but with IsHouse false, no options
            // and an empty consumer text.
            if ((house ?? v.Consumers.FirstOrDefault()) != null)
            {
                var (vStreet, vNumber) = DistributionBoard.SplitAddress(v.Name);
                var (vPr, vDu, vIk) = BuildConsumerLabels(vruId, null, ref state);
                var row = new Ui.ConnectionsWindow.Item
                {
                    Id = vruId, IsVru = true, IsHouse = house != null, PhaseRule = DistributionBoard.PhaseRule(v, proj) != null,
                    Line = GetLineBaseName(vruId, ref state),
                    Pole = Drawing.ReadPole(tr, v.PoleId)?.Number ?? "",
                    RowOptions = house != null ? LoadConnectionOptions(house, ref state) : [],
                    Project = vPr, Duty = vDu, Kind = vIk,
                };
                // When SplitAddress yields a non-empty number, the street fills the name column;
                // otherwise the whole name is used. Phases show as auto only for phase-rule boards
                // that are not set manually; otherwise they follow Phases == 3.
                row.Load(vNumber.Length > 0 ? vStreet : v.Name, vNumber, house != null ? GetConsumerRow(house, ref state) : "",
                    house?.InstalledKw, house?.HeatingKw, house?.HotWaterKw,
                    row.PhaseRule && !v.PhasesManual ? Props.ThreePhaseAuto : v.Phases == 3 ? Props.ThreePhase : Props.SinglePhase,
                    v.TuKw, v.Estate, false, MeterKinds.Short(v.Meter));
                rows.Add(row);
            }
        }

        foreach (var p in Drawing.ReadPoles(db, tr, null))
        {
            var poleId = p.Id.Handle.ToString();
            // Poles with no consumers, or rejected by the line filter, are skipped.
            if (p.Consumers.Count == 0 || !IsLineMatch(poleId, ref state)) continue;
            // Index is the position in the full consumer list, Service entries included, so
            // ApplyConnectionChanges can index pole.Consumers directly.
            for (var i = 0; i < p.Consumers.Count; i++)
            {
                var c = p.Consumers[i];
                // Service consumers never get a row.
                if (c.Kind == ConsumerKind.Service) continue;
                var isHouse = c.Kind == ConsumerKind.House;
                var which = c.Name.Length > 0 ? c.Name : ConsumerText.KindName(c.Kind);
                var (pr, du, ik) = BuildConsumerLabels(poleId, which, ref state);
                var (street, number) = DistributionBoard.SplitAddress(c.Name);
                var row = new Ui.ConnectionsWindow.Item
                {
                    Id = poleId, Index = i, IsHouse = isHouse,
                    Line = GetLineBaseName(poleId, ref state),
                    Pole = p.Number + (c.Count > 1 ? $"·{c.Count}" : ""),
                    RowOptions = isHouse ? LoadConnectionOptions(c, ref state) : [],
                    Project = pr, Duty = du, Kind = ik,
                };
                row.Load(number.Length > 0 ? street : c.Name, number, isHouse ? GetConsumerRow(c, ref state) : "",
                    c.InstalledKw, c.HeatingKw, c.HotWaterKw,
                    c.Phases == 3 ? Props.ThreePhase : Props.SinglePhase, null, false, c.SeparateProject, MeterKinds.Short(c.Meter));
                rows.Add(row);
            }
        }
        // The natural comparer orders pole "2" before "10", and ties are broken by street.
        return rows.OrderBy(r => r.Pole, NaturalComparer.Instance).ThenBy(r => r.Street, NaturalComparer.Instance).ToList();
    }

    /// <summary>
    /// Writes the edited rows back into the drawing; returns the report line.
    /// House rows → the VruRecords; the meter house rows → the poles' Consumer records.
    /// </summary>
    internal static string ApplyConnectionChanges(Database db, ProjectSettings proj, List<Ui.ConnectionsWindow.Item> rows)
    {
        var state = default(ApplyState2);
        // The same load-method test as in BuildConnectionItems.
        state.spFlag = proj.LoadMethod == global::App.Text.StringTable.PJ();
        int vru = 0, meter = 0;
        int count;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (var r in rows)
            {
                // A row whose Id does not parse as hex, has no object, or points to an erased
                // object is skipped and not counted.
                if (!long.TryParse(r.Id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h)) continue;
                if (!db.TryGetObjectId(new Handle(h), out var id) || id.IsErased) continue;
                if (r.IsVru)
                {
                    var vru1 = DistributionBoard.Read(tr, id);
                    if (vru1 == null) continue;
                    vru1.Name = DistributionBoard.JoinAddress(r.Street, r.Number);
                    // Every consumer of the board, not only the house, receives the row's values.
                    foreach (var c in vru1.Consumers) ApplyConnectionItem(c, r, ref state);
                    // For phase-rule boards, ThreePhaseAuto clears the manual flag and leaves
                    // Phases as stored. Any other choice sets Phases and marks it manual. TU kW
                    // and estate are written only on this branch.
                    if (r.PhaseRule)
                    {
                        if (r.Phases == Props.ThreePhaseAuto) vru1.PhasesManual = false;
                        else
                        {
                            vru1.Phases = r.Phases == Props.ThreePhase ? 3 : 1;
                            vru1.PhasesManual = true;
                        }
                        vru1.TuKw = Ui.ConnectionsWindow.Item.Parse(r.TuCode);
                        vru1.Estate = r.Estate;
                    }
                    else vru1.Phases = r.Phases == Props.ThreePhase ? 3 : 1;
                    vru1.Meter = MatchMeterChoice(r.Meter, vru1.Meter);
                    // Auto phases are applied after the row's phases and meter are set and before
                    // the record is written.
                    DistributionBoard.ApplyAutoPhases(vru1, proj);
                    DistributionBoard.Write(db, tr, vru1, proj);
                    vru++;
                }
                else
                {
                    // The pole is opened for write before it is read, because WritePole needs the
                    // open block reference.
                    var p = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                    var pole = Drawing.ReadPole(tr, id);
                    // Consumers may have been removed since the window was built, so an
                    // out-of-range Index skips the row.
                    if (pole == null || r.Index >= pole.Consumers.Count) continue;
                    var c = pole.Consumers[r.Index];
                    c.Name = DistributionBoard.JoinAddress(r.Street, r.Number);
                    ApplyConnectionItem(c, r, ref state);
                    c.Phases = r.Phases == Props.ThreePhase ? 3 : 1;
                    c.SeparateProject = r.Future;
                    c.Meter = MatchMeterChoice(r.Meter, c.Meter);
                    Drawing.WritePole(tr, p, pole);
                    meter++;
                }
            }
            // These syncs run once after all rows are written, inside the same transaction, so a
            // single commit covers the record edits and the refreshed lines, labels and tables.
            DistributionBoard.SyncLines(db, tr, proj);
            Labels.Sync(db, tr, proj);
            SignLabels.Fix(db, tr, proj);
            count = PlaceAllTables(db, tr, proj);
            tr.Commit();
        }
        // The counts include only the rows that were written. The count from PlaceAllTables is
        // added only when it is above zero.
        var message = $"Сохранено: нд {vru}, п/оп {meter}"
            + (count > 0 ? $", инвесторских ошибок {count}" : "") + ".";
        return message;
    }

    [CommandMethod("NZ_KL_SVESTI", CommandFlags.UsePickSet)]
    public void KlConverge() => ErrorLog.Run("NZ_KL_SVESTI", RunConverge);

    /// <summary>
    /// NZ_KL_SVESTI — folds a cable pair back into one line, after asking.
    /// </summary>
    private void RunConverge()
    {
        var state = new ConvergeState();
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        // The offer is read and cleared at once, so a later run does not reuse it. Item1 holds the
        // polyline ids, Item2 the prompt prefix, and Item3 the key added to LoneDeclined when the
        // user refuses.
        var offer = ConvergeOffer;
        ConvergeOffer = null;
        var proj = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(proj)) return;

        var polys = new List<ObjectId>();
        Point3d? at = null;
        if (offer.HasValue) polys.AddRange(offer.Value.Item1.Where(id => !id.IsNull && !id.IsErased));
        // The implied selection is used only when the offer gave no live ids.
        var implied = polys.Count == 0 ? ed.SelectImplied() : null;
        if (implied != null && implied.Status == PromptStatus.OK) polys.AddRange(implied.Value.GetObjectIds());
        if (polys.Count == 0)
        {
            var opts = new PromptEntityOptions("\nВыберите кабельную линию: ");
            opts.SetRejectMessage("\nНужна полилиния.");
            opts.AddAllowedClass(typeof(Polyline), true);
            var res = ed.GetEntity(opts);
            if (res.Status != PromptStatus.OK) return;
            polys.Add(res.ObjectId);
            // The pick point is converted from UCS to WCS. It is set only when the prompt was
            // used; otherwise it stays null.
            at = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
        }

        KlLineRecord line;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            state.lines = CollectSnapLines(db, tr, proj, polys, at, out line);
            tr.Commit();
        }
        // Converging needs a target line and at least two lines. When the run came from an offer,
        // it ends quietly instead of reporting.
        if (line == null || state.lines.Count < 2)
        {
            if (offer.HasValue) return;
            Report("Свести можно не меньше " + App.Num(2d, "линии") + ".");
            return;
        }

        // Lines that HasEarlierReserve accepts are listed as reserve in the confirmation text.
        var reserved = state.lines.Where(state.HasEarlierReserve).ToList();
        var prefix = offer.HasValue ? offer.Value.Item2 + " — " : "";
        // In console mode no confirmation is asked and converging goes ahead.
        if (!App.IsConsole)
        {
            var text = prefix
                + $"Свести в {line.Name}: {string.Join(", ", state.lines.Select(l => l.Name))}.\n"
                + "Сводятся не меньше " + App.Num(2d, "линии") + ".\n"
                + (reserved.Count > 0 ? "Резерв: " + string.Join(", ", reserved.Select(state.ReserveLinkName)) + ".\n" : "")
                + "Продолжить?";
            if (!Ui.Dialogs.Confirm(text))
            {
                if (offer.HasValue) AcadTools.EditState.LoneDeclined.Add(offer.Value.Item3);
                return;
            }
        }
        // All collected line ids are passed together with the target line id, and layers are
        // synced afterwards.
        var message = DescribeLeadRun(db, proj, state.lines.Select(l => l.Id).ToList(), line.Id);
        SyncDrawingLayers(db, proj);
        Report(message);
    }

    [CommandMethod("NZ_KL_RAZLOZHIT", CommandFlags.UsePickSet)]
    public void KlSplitPairs() => ErrorLog.Run("NZ_KL_RAZLOZHIT", RunSplitPairs);

    /// <summary>NZ_KL_RAZLOZHIT — takes a cable pair back apart.</summary>
    private void RunSplitPairs()
    {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var proj = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(proj)) return;

        var polys = new List<ObjectId>();
        Point3d? at = null;
        var implied = ed.SelectImplied();
        if (implied.Status == PromptStatus.OK) polys.AddRange(implied.Value.GetObjectIds());
        if (polys.Count == 0)
        {
            var opts = new PromptEntityOptions("\nВыберите кабельную линию: ");
            opts.SetRejectMessage("\nНужна полилиния.");
            opts.AddAllowedClass(typeof(Polyline), true);
            var res = ed.GetEntity(opts);
            if (res.Status != PromptStatus.OK) return;
            polys.Add(res.ObjectId);
            at = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
        }
        // A non-empty report takes priority and ends the command. The note is shown only when the
        // report is empty.
        var report = BuildLeadReport(db, proj, polys, at, null, out var note);
        if (report.Length > 0)
        {
            Report(report);
            return;
        }
        if (note.Length > 0) Report(note);
    }

    [CommandMethod("NZ_KL_RASKLADKA", CommandFlags.UsePickSet)]
    public void KlLayout() => ErrorLog.Run("NZ_KL_RASKLADKA", RunLayoutFromSelection);

    /// <summary>NZ_KL_RASKLADKA — opens the cable layout of the trench under the picked line.</summary>
    private void RunLayoutFromSelection()
    {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var proj = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(proj)) return;

        ObjectId picked;
        Point3d at;
        var implied = ed.SelectImplied();
        // Only the first implied object is used. Its midpoint becomes the point; a non-polyline or
        // zero-length polyline gives the origin.
        if (implied.Status == PromptStatus.OK && implied.Value.Count > 0)
        {
            picked = implied.Value.GetObjectIds()[0];
            using var tr = db.TransactionManager.StartTransaction();
            var pl = tr.GetObject(picked, OpenMode.ForRead) as Polyline;
            at = pl != null && pl.Length > 0 ? pl.GetPointAtDist(pl.Length / 2) : Point3d.Origin;
            tr.Commit();
        }
        else
        {
            var opts = new PromptEntityOptions("\nВыберите кабель в траншее: ");
            opts.SetRejectMessage("\nНужна полилиния.");
            opts.AddAllowedClass(typeof(Polyline), true);
            var res = ed.GetEntity(opts);
            if (res.Status != PromptStatus.OK) return;
            picked = res.ObjectId;
            at = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
        }
        ShowLayoutWindow(db, proj, picked, at);
    }

    /// <summary>Shows the layout window for the trench at the picked line and applies what was chosen.</summary>
    internal static void ShowLayoutWindow(Database db, ProjectSettings proj, ObjectId picked, Point3d at)
    {
        var request = new LayoutRequest { picked = picked, pickPoint = at };
        TrenchRecord trench;
        Ixdavel.Core.Kl.LayoutInput input;
        string shown;
        var cables = new Dictionary<string, string>(StringComparer.Ordinal);
        // MaxCables falls back to 6 when the norm is zero or negative.
        var rules = new Ixdavel.Core.Kl.LayoutRules
        {
            MaxCables = CableLayout.Reference.Norms.MaxCablesInTrench > 0 ? CableLayout.Reference.Norms.MaxCablesInTrench : 6,
            Cat2Apart = proj.PairsCat2Apart,
        };
        // calc holds the transaction so that DistanceToTrench can read geometry. It is set before
        // the using block, so it is disposed there.
        var calc = new ClosestDistanceCalculator { Picker = request };
        calc.transaction = db.TransactionManager.StartTransaction();
        using (calc.transaction)
        {
            var plan = CableLayout.Plan(db, calc.transaction, proj);
            // A trench that IsPicked accepts directly wins. Otherwise, among the trenches that
            // contain the pick, the one nearest by DistanceToTrench is taken.
            trench = plan.Trenches.FirstOrDefault(request.IsPicked)
                ?? plan.Trenches.Where(request.ContainsPicked).OrderBy(calc.DistanceToTrench).FirstOrDefault();
            // Layout inputs are keyed by the trench handle string. A trench without an entry gives
            // a null input.
            input = trench != null && plan.LayoutInputs.TryGetValue(CableLayout.HandleOf(trench.Id), out var found) ? found : null;
            shown = trench != null ? CableLayout.TrenchShown(plan, trench) : "";
            if (input != null)
            {
                foreach (var layoutLine in input.Lines)
                {
                    var matcher = new LayoutLineMatcher { Layout = layoutLine };
                    var line = plan.Lines.FirstOrDefault(matcher.MatchesLayoutLine);
                    // Cable text is keyed by the layout line Id. Layout lines with no matching
                    // plan line get no entry.
                    if (line != null) cables[layoutLine.Id] = line.CableText(CableLayout.Reference);
                }
            }
            calc.transaction.Commit();
        }
        // A missing trench or input, or a single cable, gives the same message and no window.
        if (trench == null || input == null || input.Lines.Count < 2)
        {
            Report("Здесь нет траншеи с двумя и более кабелями.");
            return;
        }
        var window = new Ui.LayoutWindow(shown, input.Lines, input.Groups, rules, trench.OneTrench, input.Pins, cables);
        // A cancelled or closed window, with a false or null result, changes nothing.
        if (!Modal.Show(window).GetValueOrDefault()) return;
        Report(ApplyTrenchLayout(db, proj, trench.Id, window.OneTrench, window.Pins));
    }

    /// <summary>Stores the chosen layout on the trench and returns the report line.</summary>
    internal static string ApplyTrenchLayout(Database db, ProjectSettings proj, ObjectId trenchId, bool oneTrench,
        IReadOnlyDictionary<string, int> pins)
    {
        // The first transaction only stores the trench. It is committed even when the trench is
        // missing, before that message is returned.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var trench = CableLayout.ReadTrench(tr, trenchId);
            if (trench == null)
            {
                tr.Commit();
                return "Траншея не найдена.";
            }
            trench.OneTrench = oneTrench;
            // Pins are replaced, not merged. Only keys that resolve to a member of this trench are
            // kept, and the others are dropped.
            trench.Pins.Clear();
            foreach (var pin in pins)
            {
                var id = CableLayout.HandleToId(db, pin.Key);
                if (!id.IsNull && trench.Members.Contains(id)) trench.Pins[id] = pin.Value;
            }
            CableLayout.WriteTrench(tr, trench, false);
            tr.Commit();
        }
        // Layers are synced between the two transactions, so the new plan reflects the stored
        // pins.
        SyncDrawingLayers(db, proj);
        using var tr2 = db.TransactionManager.StartTransaction();
        var plan = CableLayout.Plan(db, tr2, proj);
        var shownTrench = plan.Trenches.FirstOrDefault(t => t.Id == trenchId);
        var key = CableLayout.HandleOf(trenchId);
        // When the plan has no layout under the trench handle, the count defaults to 1 and no
        // warnings are added.
        var count = plan.Layouts.TryGetValue(key, out var layout) ? layout.Count : 1;
        var mode = oneTrench ? "одной траншеей" : pins.Count > 0 ? "с закреплёнными местами" : "автоматически";
        // Each warning gets its first letter upper-cased and a dot appended, so "abc" becomes
        // "Abc.". Empty warnings pass through unchanged.
        var text = $"Траншея {(shownTrench != null ? CableLayout.TrenchShown(plan, shownTrench) : "")}: {mode}, раскладок: {count}."
            + (layout != null && layout.Warnings.Count > 0
                ? " " + string.Join(" ", layout.Warnings.Select(w => w.Length > 0 ? char.ToUpperInvariant(w[0]) + w[1..] + "." : w))
                : "")
            + "";
        tr2.Commit();
        return text;
    }
}
