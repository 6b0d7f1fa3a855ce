/*
 * Interactive workflows that attach a TP record to drawn routes and edit distribution-board (VRU)
 * records, plus two command entry points and a BOM-to-table helper. The connection workflows load
 * ProjectSettings from the active database and stop if CheckSettingsComplete fails. They then
 * alternate short transactions that read or write drawing records with editor prompts and dialogs,
 * which run outside any transaction. Each write is done in one committed transaction.
 * Topology.SyncAll or DistributionBoard.SyncLines then brings the network model back in step, and
 * Report shows the resulting note. In the connection paths, InvalidOperationException from the
 * writing helpers is caught and shown as a message instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Подключить ТП к КЛ или ВЛ (ввод в ЩР / присоединение к опоре).</summary>
    private void RunConnectionWizard()
    {
        // The finder carries the database and settings; it is shared by the route reader and
        // passed as the FindLabelPoint callback when route points are collected.
        var finder = new LabelPointFinder();
        Document doc = Doc;
        Editor ed = doc.Editor;
        finder.Database = doc.Database;
        finder.Settings = ProjectSettings.Load(finder.Database);
        if (!CheckSettingsComplete(finder.Settings)) return;
        TpRecord? tp = PickTp(doc, StringTable.vN());
        if (tp is null) return;

        // Свободные линии — если есть, спросим, что с ними делать
        if (!App.IsConsole)
        {
            // The reader reuses the finder so its isolation test works against the same database
            // and settings; its Transaction property must be set before ReadRouteWithId is called.
            var reader = new IsolatedRouteReader { PointFinder = finder };
            int free;
            using (reader.Transaction = finder.Database.TransactionManager.StartTransaction())
            {
                // Counts every route that reads as isolated; the transaction is read-only and is
                // committed at once so no transaction stays open during the prompt below.
                free = Drawing.AllRoutes(finder.Database, reader.Transaction).Select(reader.ReadRouteWithId).Count(reader.IsIsolatedRoute);
                reader.Transaction.Commit();
            }

            // With no free routes the user is not asked, and the normal wizard flow continues.
            if (free > 0)
            {
                string title = StringTable.qC() + tp.Name;
                // The option values are: 1 attaches a feeder to a pole, 2 connects a selected free
                // route to this TP, and 0 continues the wizard; a null result means the choice was
                // cancelled.
                int? action = ChooseOption(title, $"{StringTable.vn()}{free}{StringTable.vO()}", StringTable.Sd(),
                    new List<(string, int)> { (StringTable.vo(), 1), (StringTable.vP(), 2), (StringTable.vp(), 0) }, null);
                if (!action.HasValue) return;
                if (action == 1) { ConnectFeederToPole(tp); return; }
                if (action == 2) { ConnectSelectedTp(tp); return; }
            }
        }

        // In console mode no lines are selected, so picked stays null and donor stays false, and
        // control goes straight to the single-route path.
        List<(string name, int bus)>? picked = null;
        bool donor = false;
        var venned = new List<(string, int)>();
        if (!App.IsConsole)
        {
            // Returns the chosen line names with their bus numbers, the donor flag and the venned
            // list; null means the selection was cancelled.
            picked = SelectTpLines(finder.Database, finder.Settings, tp, out donor, out venned);
            if (picked is null) return;
        }

        if (donor && picked is not null)
        {
            // The route of the first picked line starts at the TP position, and its last point is
            // later tested for a pole.
            List<Point3d>? wa = CollectRoutePoints(ed, finder.Settings, tp.Position, BuildLineCaption(picked[0].name, tp.Name, true),
                null, StringTable.vQ(), StringTable.Rj() + picked[0].name, 6, finder.FindLabelPoint, null);
            if (wa is null) return;
            // Fewer than two points cannot form a segment.
            if (wa.Count < 2) { Report(StringTable.vq()); return; }
            PoleTarget? d;
            using (Transaction tr = finder.Database.TransactionManager.StartTransaction())
            {
                // Only the final collected point is probed for a pole attachment.
                d = FindPoleAttachment(finder.Database, tr, finder.Settings, wa[^1]);
                tr.Commit();
            }

            // When that point lands on a pole, only wa is passed to PlaceRoute; no further picked
            // lines are prompted for.
            if (d is not null)
            {
                PlaceRoute(doc, finder.Settings, tp, d, wa);
                return;
            }
            // Otherwise the end of the first route becomes the junction where the shared route wb
            // starts and where every extra leg is joined.
            Point3d dot = wa[^1];
            List<Point3d>? wb = CollectRoutePoints(ed, finder.Settings, dot, StringTable.vR(), null, StringTable.vr(), StringTable.vS(), 1, null, null);
            if (wb is null) return;
            if (wb.Count < 2) { Report(StringTable.vs()); return; }

            // First one is main, the rest branch off of it
            var legs = new List<IReadOnlyList<Point3d>> { wa };
            // The loop starts at 1 because picked[0] already has wa. Each extra leg starts at the
            // TP and gets dot appended, so all legs meet at the junction; for example, three
            // picked lines give legs {wa, leg1+dot, leg2+dot}.
            for (int i = 1; i < picked.Count; i++)
            {
                var leg = CollectRoutePoints(ed, finder.Settings, tp.Position,
                    BuildLineCaption(picked[i].name, tp.Name, false).Replace(StringTable.vT(), StringTable.GetString30()), null,
                    StringTable.Rh() + picked[i].name + StringTable.vt(), StringTable.Rj() + picked[i].name, 6, null, null);
                // Cancelling any leg abandons the whole operation, and nothing has been drawn yet.
                if (leg is null) return;
                leg.Add(dot);
                legs.Add(leg);
            }

            try
            {
                string note;
                using (var tr = finder.Database.TransactionManager.StartTransaction())
                {
                    // All legs and the shared route are drawn in one transaction. If this throws,
                    // the using block disposes the transaction without Commit, so no partial
                    // drawing is kept.
                    DrawCableRoutes(finder.Database, tr, tp, legs, wb, finder.Settings, picked, out note, venned);
                    tr.Commit();
                }
                // Synchronisation runs only after the commit, so it sees the new routes.
                Topology.SyncAll(finder.Database, finder.Settings, Confirm, Report, App.Message);
                SyncDrawingLayers(finder.Database, finder.Settings);
                Report(note + StringTable.vU());
            }
            catch (System.InvalidOperationException e)
            {
                Report(e.Message);
            }
            return;
        }

        // When reference outlet limits exist, the prompt hint quotes their maximum TP-to-support
        // distance and source.
        Ixdavel.Core.Reference.KtpOutletLimits? limits = App.Reference.KtpOutlet;
        string hint = limits is not null
            ? $"{StringTable.vu()}{App.Num(limits.MaxDistanceKtpToSupportM, StringTable.eW())}{StringTable.vV()}{limits.Source}{StringTable.vd()}"
            : StringTable.vv();
        List<Point3d>? w = CollectRoutePoints(ed, finder.Settings, tp.Position, hint, null, null, null, 1, null, null);
        if (w is null) return;
        // At least three points are needed because Skip(1) below drops the first one, leaving at
        // least two for CreateLine.
        if (w.Count < 3) { Report(StringTable.vW()); return; }
        try
        {
            string note;
            using (var tr = finder.Database.TransactionManager.StartTransaction())
            {
                FeedChecks.CreateLine(finder.Database, tr, tp, w.Skip(1).ToList(), finder.Settings, out note, picked);
                tr.Commit();
            }
            // The closing suffix depends on whether more than one line was picked.
            Report(note + (picked is not null && picked.Count > 1 ? StringTable.vX() : StringTable.vw()));
        }
        catch (System.InvalidOperationException e)
        {
            Report(e.Message);
        }
    }

    /// <summary>Присоединить ВРУ, ШР или линию к ТП.</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_PODKLUCHIT", Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
    public void ConnectToTp() => ErrorLog.Run(StringTable.vx(), ResetTpRecord);

    /// <summary>
    /// A non-null preset, passed from the wizard, skips the TP prompt.
    /// </summary>
    private void ConnectSelectedTp(TpRecord? preset)
    {
        var ctx = new ServiceContext();
        Document doc = Doc;
        Editor ed = doc.Editor;
        ctx.Database = doc.Database;
        ctx.Settings = ProjectSettings.Load(ctx.Database);
        if (!CheckSettingsComplete(ctx.Settings)) return;
        TpRecord? tp = preset ?? PickTp(doc, StringTable.vC());
        if (tp is null) return;
        ObjectId pid = ObjectId.Null;
        using (ctx.Transaction = ctx.Database.TransactionManager.StartTransaction())
        {
            var checker = new FreeRouteChecker();
            // Free routes are those that are dead-end and unfed; the list is kept on the checker
            // so IsFreeRoute can filter the pickfirst selection against it.
            checker.free = Drawing.AllRoutes(ctx.Database, ctx.Transaction).Select(ctx.ReadRouteAt).Where(ctx.IsDeadEndUnfed).ToList();
            ctx.Transaction.Commit();
            // Returning here is safe for the transaction because it was already committed.
            if (checker.free.Count == 0) { Report(StringTable.vY()); return; }
            // A single free route is taken without asking. With several, the pickfirst selection
            // decides, but only when exactly one selected object is in the free list.
            if (checker.free.Count == 1) pid = checker.free[0].Id;
            else
            {
                var pr = ed.SelectImplied();
                if (pr is not null && pr.Status == PromptStatus.OK && pr.Value.GetObjectIds().Where(checker.IsFreeRoute).ToList() is { Count: 1 } one1) pid = one1[0];
            }
        }

        // If no route was decided, the user picks a polyline.
        if (pid.IsNull)
        {
            var po = new PromptEntityOptions(StringTable.vy());
            po.SetRejectMessage(StringTable.SS());
            po.AddAllowedClass(typeof(Polyline), true);
            var er = ed.GetEntity(po);
            if (er.Status != PromptStatus.OK) return;
            pid = er.ObjectId;
        }

        try
        {
            var result = new ConnectResult();
            string note;
            using (Transaction tr = ctx.Database.TransactionManager.StartTransaction())
            {
                FeedChecks.Connect(ctx.Database, tr, pid, tp, ctx.Settings, out note);
                tr.Commit();
            }
            // The list is created before SyncAll, which gets result.AddWarning as its warning
            // sink; the warnings are joined into the final report.
            result.warnings = new List<string>();
            Topology.SyncAll(ctx.Database, ctx.Settings, Confirm, Report, result.AddWarning);
            Report(note + (result.warnings.Count > 0 ? $"{StringTable.SE()}{string.Join(StringTable.GetString63(), result.warnings)}" : StringTable.GetString30()));
        }
        catch (System.InvalidOperationException e) { Report(e.Message); }
    }

    /// <summary>
    /// Returns the first pickfirst object that reads as a VRU, either directly or through
    /// OfService, and returns null when there is no implied selection.
    /// </summary>
    private static VruRecord? FindVruOnSelection(Document doc)
    {
        var sel = doc.Editor.SelectImplied();
        if (sel.Status != PromptStatus.OK) return null;
        using Transaction tr = doc.Database.TransactionManager.StartTransaction();
        foreach (ObjectId id in sel.Value.GetObjectIds())
        {
            VruRecord? v = DistributionBoard.Read(tr, id) ?? DistributionBoard.OfService(tr, id);
            if (v is not null) return v;
        }

        return null;
    }

    /// <summary>
    /// Turns BOM rows into seven-column string rows and records in glued the output indexes of
    /// level-1 and level-2 rows. Example: a first row of level 1 puts a filler row at 0, adds 1 to
    /// glued, puts the item at 1 and another filler row at 2.
    /// </summary>
    private static List<string[]> BuildBomTable(IReadOnlyList<BomRow> rows, HashSet<int> glued)
    {
        var lines = new List<string[]>();
        foreach (BomRow r in rows)
        {
            if (r.Level == 1)
            {
                lines.Add(new[] { StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30() });
                glued.Add(lines.Count);
            }
            if (r.Level == 2) glued.Add(lines.Count);
            // The note column holds the supplier after a prefix, with the row note appended when
            // present; with no supplier it holds the row note alone.
            string note = r.Supplier.Length > 0 ? StringTable.vZ() + r.Supplier + (r.Note.Length > 0 ? StringTable.Fc() + r.Note : StringTable.GetString30()) : r.Note;
            // Only level-0 rows get a quantity; mass is formatted only when MassKg has a value.
            lines.Add(new[] { r.Number, r.Name, r.Designation, r.Unit, r.Level != 0 ? StringTable.GetString30() : GetBomQty(r), !r.MassKg.HasValue ? StringTable.GetString30() : App.Num(r.MassKg.Value, StringTable.eY()), note });
            if (r.Level == 1)
                lines.Add(new[] { StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30(), StringTable.GetString30() });
        }

        return lines;
    }

    /// <summary>Параметры ВРУ (название кабеля, нагрузка, потребители).</summary>
    private static bool ApplyVruChanges(Document doc, VruRecord v, ProjectSettings s, bool circuitFromLine = false)
    {
        // The context anchors the StartsAtVru and EndsAtVru line filters to this VRU.
        var ctx = new VruContext { Anchor = v };
        Database db = doc.Database;
        Ixdavel.Acad.Ui.ConsumersWindow.LinesData? lines = null;
        var circuitOwner = ObjectId.Null;
        // PhaseRule is true only when the VRU has a pole and every consumer is kind zero; All also
        // returns true for an empty consumer list.
        var dialog = new Ixdavel.Acad.Ui.ConsumersWindow.VruData
        {
            Name = v.Name, DefaultStreet = s.LastStreet, Cable = v.Cable, Phases = v.Phases, Section = v.Section, Material = v.Material,
            CableMark = v.CableMark, InGround = v.InGround, Meter = v.Meter, CableEntry = v.CableEntry, EntryGround = v.EntryGround,
            PhaseRule = !v.PoleId.IsNull && v.Consumers.All(DelegateCache.Instance.IsConsumerKindZero), GrowthPercent = s.GrowthPercent, HeatThreePhase = s.HeatingThreePhase, PhasesManual = v.PhasesManual, TuKw = v.TuKw, Estate = v.Estate };
        // A separate probe record takes the building fields, so BuildingFromName never changes v.
        // That call runs only when there are consumers and all of them are driven.
        var probe = new VruRecord { Name = v.Name, Building = v.Building, GpNumber = v.GpNumber, Board = v.Board };
        if (v.Consumers.Count > 0 && v.Consumers.All(DelegateCache.Instance.IsConsumerKindDriven))
            DistributionBoard.BuildingFromName(probe);
        dialog.Building = probe.Building;
        dialog.GpNumber = probe.GpNumber;
        dialog.Board = probe.Board;
        dialog.GroupKo = v.GroupKo;
        dialog.GroupKoSource = v.GroupKoSource;
        dialog.LoadScope = v.LoadScope;
        var holder = new TransactionHolder3();
        using (holder.Transaction = db.TransactionManager.StartTransaction())
        {
            dialog.LengthM = DistributionBoard.LengthM(db, holder.Transaction, v, s);
            dialog.FedNames = string.Join(StringTable.GetString223(), CableLayout.AllLines(db, holder.Transaction).Where(ctx.StartsAtVru)
                .Select(holder.GetVruTitle).Where(DelegateCache.Instance.HasTextE).Distinct());
            KlPlan kp = CableLayout.Plan(db, holder.Transaction, s);
            // Each input line gets its slot and a label. The suffix depends on whether the line's
            // start feed has a second transformer and the line uses bus 2, or else on whether the
            // start feed exists at all.
            foreach (KlLineRecord lo in CableLayout.GetLinesAtVru(kp, v.Id))
                dialog.Inputs.Add((CableLayout.GetLineSlot(kp, lo), lo.Name + StringTable.Qv() + CableLayout.TerminalText(holder.Transaction, lo.StartId, StringTable.GetString30())
                    + (FeedChecks.Read(holder.Transaction, lo.StartId) is { Transformer2: not null } && lo.Bus == 2 ? StringTable.WA() : FeedChecks.Read(holder.Transaction, lo.StartId) is not null ? StringTable.vz() : StringTable.GetString30())));
            dialog.InputMode = v.InputMode;
            dialog.WorkInput = v.WorkInput;
            dialog.Em1Kw = v.Em1Kw;
            dialog.Em2Kw = v.Em2Kw;
            dialog.EmTotalKw = v.EmTotalKw;
            dialog.EmCos = v.EmCos;
            dialog.EmKu = v.EmKu;
            PoleRecord? assigned = v.PoleId.IsNull ? null : Drawing.ReadPole(holder.Transaction, v.PoleId);
            dialog.PoleText = assigned is null ? StringTable.GetString30() : StringTable.Wa() + assigned.Number;

            if (assigned is not null)
            {
                // circuitOwner receives the owner of the pole's route lines and is used later to
                // store the picked circuit.
                Ixdavel.Acad.Ui.ConsumersWindow.LinesData? pole = GetRouteLines(db, holder.Transaction, assigned.Id, s, out circuitOwner);
                if (pole is not null)
                {
                    lines = pole;
                    // circuitFromLine chooses between the pole lines' default circuit and the
                    // circuit already stored on the VRU.
                    lines.VruCircuit = circuitFromLine ? pole.Default : v.Circuit;
                }
            }

            // Without a pole, the first cable line ending at this VRU in natural name order
            // supplies the length. Its polyline length is scaled by MetersPerUnit, or 1 if unset;
            // for example, 120 units × 0.5 gives 60 m.
            if (assigned is null && CableLayout.AllLines(db, holder.Transaction).Where(ctx.EndsAtVru).OrderBy(DelegateCache.Instance.KlLineNameK, NaturalComparer.Instance).FirstOrDefault() is { } candidate)
            {
                dialog.LengthM = ((Polyline)holder.Transaction.GetObject(candidate.Id, OpenMode.ForRead)).Length * s.MetersPerUnit.GetValueOrDefault(1d);
                dialog.PoleText = $"{StringTable.WB()}{candidate.Name}{StringTable.GetString223()}{candidate.CableText(CableLayout.Reference)}{StringTable.Wb()}";
            }

            holder.Transaction.Commit();
        }

        // The dialog runs with no open transaction; a null result means it was cancelled and
        // nothing is written.
        var result = ShowConsumersDialog(DistributionBoard.Title(v), DistributionBoard.Term(v) == StringTable.WC() ? StringTable.WD() : StringTable.Wc(), v.Consumers, s.LoadMethod, s.Ice, dialog, lines);
        if (result is null) return false;

        var split = DistributionBoard.SplitAddress(dialog.Name);
        string street = split.Item1;
        // The street is remembered only when the split address has a second part, the street part
        // is non-empty, and it differs from the saved one. Settings are saved only when this
        // applies or the load method changed.
        bool remember = split.Item2.Length > 0 && street.Length > 0 && street != s.LastStreet;
        if (result.Value.Item2 != s.LoadMethod || remember)
        {
            s.LoadMethod = result.Value.Item2;
            if (remember) s.LastStreet = street;
            s.Save(db);
        }

        string before = StringTable.GetString30();
        string after = StringTable.GetString30();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // The record is read again in a new transaction, so the edits are applied to its
            // current stored state and not to the v passed in before the dialog; if it has
            // disappeared, the change is dropped.
            VruRecord? cur = DistributionBoard.Read(tr, v.Id);
            if (cur is null) { Report(StringTable.Wd()); return false; }

            // The before and after load descriptions are compared later to decide whether warnings
            // are collected.
            before = DescribeLoad(cur);
            cur.Name = dialog.Name;
            cur.Cable = dialog.Cable;
            cur.Phases = dialog.Phases;
            cur.Section = dialog.Section;
            cur.Building = dialog.Building;
            cur.GpNumber = dialog.GpNumber;
            cur.Board = dialog.Board;
            cur.GroupKo = dialog.GroupKo;
            cur.GroupKoSource = dialog.GroupKoSource;
            cur.LoadScope = dialog.LoadScope;
            // The multi-input fields are copied only when the dialog showed two or more inputs;
            // otherwise the stored values are kept.
            if (dialog.Inputs.Count >= 2) { cur.InputMode = dialog.InputMode; cur.WorkInput = dialog.WorkInput; cur.Em1Kw = dialog.Em1Kw; cur.Em2Kw = dialog.Em2Kw; cur.EmTotalKw = dialog.EmTotalKw; cur.EmCos = dialog.EmCos; cur.EmKu = dialog.EmKu; }
            // For buildings the name typed in the dialog is replaced by the computed building
            // title.
            if (cur.IsBuilding) cur.Name = DistributionBoard.BuildingTitle(cur);
            cur.Material = dialog.Material;
            cur.CableMark = dialog.CableMark;
            cur.InGround = dialog.InGround;
            cur.Meter = dialog.Meter;
            cur.CableEntry = dialog.CableEntry;
            cur.EntryGround = dialog.EntryGround;
            cur.Consumers = result.Value.Item1;
            cur.PhasesManual = dialog.PhasesManual;
            cur.TuKw = dialog.TuKw;
            cur.Estate = dialog.Estate;
            // Runs after every field is copied, so it sees the edited values.
            DistributionBoard.ApplyAutoPhases(cur, s);

            // The circuit is stored only when pole lines were shown and a positive circuit was
            // chosen; a positive Picked value is also written to the route owner.
            if (lines is not null && lines.VruCircuit > 0)
            {
                cur.Circuit = lines.VruCircuit;
                if (lines.Picked > 0) SetRouteCircuit(tr, circuitOwner, lines.Picked);
            }

            DistributionBoard.Write(db, tr, cur, s);
            DistributionBoard.SyncLines(db, tr, s);
            after = DescribeLoad(cur);
            tr.Commit();
        }

        if (after != before)
        {
            var warn = CollectWarnings(db, null, false);
            if (warn is not null) App.Message(warn);
        }

        (double, double, string)? load = null;
        using (var ptr = db.TransactionManager.StartTransaction())
        {
            VruRecord? fresh = DistributionBoard.Read(ptr, v.Id);
            // FedLoad is computed only when LoadScope is a zero-length string; a null LoadScope
            // fails the pattern and is skipped.
            if (fresh is not null && fresh.LoadScope is { Length: 0 })
                load = CableLayout.FedLoad(ptr, CableLayout.Plan(db, ptr, s), s, fresh);

            ptr.Commit();
        }

        // The 1e-6 tolerance treats near-equal values as reaching the limit; for example, 10.0
        // against 10.0000005 still triggers the scope question.
        if (load is { } l && l.Item1 >= l.Item2 - 1e-6)
            ApplyScopeQuestion(db, s, v.Id, l.Item1, l.Item2, l.Item3, null);

        // Runs after every successful edit, so a remaining VRU warning is always reported or
        // offered for conversion.
        ReportVruWarning(doc, v.Id, s);
        return true;
    }

    /// <summary>Сообщить о замечании по ВРУ — с предложением перевести ввод в ответвление.</summary>
    private static void ReportVruWarning(Document doc, ObjectId vruId, ProjectSettings s)
    {
        var db = doc.Database;
        string? warn;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            VruRecord? vru = DistributionBoard.Read(tr, vruId);
            warn = vru is not null ? DistributionBoard.Warning(db, tr, vru, s) : null;
            tr.Commit();
        }

        if (warn is null) return;
        // In console mode, or when the user declines, the warning is only reported; otherwise the
        // service input is converted to a branch.
        if (App.IsConsole || !Confirm(warn + StringTable.WE())) { Report(warn + StringTable.We()); return; }
        ConnectServiceBranch(doc, vruId, s);
    }

    /// <summary>Перевести ввод ВРУ в ответвление и синхронизировать сеть.</summary>
    private static void ConnectServiceBranch(Document doc, ObjectId vruId, ProjectSettings s)
    {
        var db = doc.Database;
        try
        {
            var result = new ServiceResult2();
            string msg;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // A VRU that no longer exists throws, and the exception is reported by the catch
                // below.
                VruRecord v = DistributionBoard.Read(tr, vruId) ?? throw new System.InvalidOperationException(StringTable.WF());
                msg = Network.ServiceToBranch(db, tr, v, s);
                tr.Commit();
            }

            result.warnings = new List<string>();
            Topology.SyncAll(db, s, Confirm, Report, result.AddWarning);
            Report(msg + (result.warnings.Count > 0 ? $"{StringTable.SE()}{string.Join(StringTable.GetString63(), result.warnings)}" : StringTable.GetString30()));
        }
        catch (System.InvalidOperationException e)
        {
            Report(e.Message);
        }
    }

    /// <summary>
    /// UsePickSet keeps the pickfirst selection available to the command.
    /// </summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_VVOD_OPORY", Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
    public void ServicePoles() => ErrorLog.Run(StringTable.Wf(), UpdateServiceLabel);
}
