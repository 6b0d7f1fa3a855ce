/*
 * Connects a route polyline to a TP record, either as an air feed or as cable legs drawn from the
 * TP, or removes an existing connection. RunFeedCommand finds the route, an optional pole and an
 * optional TP from the pickfirst selection or a prompt, and rejects unsuitable routes. It then
 * builds a FeedWindow.Setup from the current ConnectionState, the TP list and the possible attach
 * places; in console mode the defaults are used without showing the window. ApplyConnection
 * resolves the TP from a handle key or a pick and hands off to disconnect, ConnectAirToTp or
 * ConnectCable. Drawing edits run in their own committed transactions, followed by
 * Topology.SyncAll, SyncDrawingLayers and a summary report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Ends early on incomplete settings, a cancelled prompt or window, or a rejected route; the
    /// connection itself is made only by the final ApplyConnection call.
    /// </summary>
    private void RunFeedCommand()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings ps = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(ps))
        {
            return;
        }
        EnsureLabelBlock(db);

        // Stays null until a selected route, or the route of a selected pole, is found; a null
        // value later forces a polyline prompt.
        var ent = ObjectId.Null;
        PoleRecord? pole = null;
        TpRecord? pickedTp = null;
        FeedWindow.Setup setup;
        ConnectOptions options;
        ConnectionState now;
        using (Transaction t = db.TransactionManager.StartTransaction())
        {
            // Each pre-selected id is tried in turn as a TP, then as a pole with a route, then as
            // a route, and `continue` makes one object fill at most one role. For example,
            // selecting a TP and a pole label gives pickedTp from the first and pole plus its
            // RouteId from the second.
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr is not null && psr.Status == PromptStatus.OK)
            {
                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    if (pickedTp is null)
                    {
                        TpRecord? found = FeedChecks.Read(t, id);
                        if (found is not null)
                        {
                            pickedTp = found;
                            continue;
                        }
                    }
                    if (pole is null)
                    {
                        ObjectId poleId = Labels.PoleOf(t, id);
                        // When Labels.PoleOf returns a null id, the selected id itself is tried as
                        // a pole.
                        PoleRecord? sp = Drawing.ReadPole(t, !poleId.IsNull ? poleId : id);
                        if (sp is not null && !sp.RouteId.IsNull)
                        {
                            pole = sp;
                            if (ent.IsNull)
                            {
                                ent = sp.RouteId;
                            }
                            continue;
                        }
                    }
                    if (ent.IsNull && Drawing.ReadRoute(t, id, ps) is not null)
                    {
                        ent = id;
                    }
                }
            }
            t.Commit();
        }
        // Clears the pickfirst selection once it has been read.
        ed.SetImpliedSelection([]);
        if (ent.IsNull)
        {
            // The prompt names the pre-selected TP when there is one; cancelling ends the command.
            var peo = new PromptEntityOptions(pickedTp is not null
                ? Str.BaJ() + pickedTp.Name + Str.mV()
                : "\nВыберите трассу полилинией: ");
            peo.SetRejectMessage("Нужна полилиния.");
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
            {
                return;
            }
            ent = per.ObjectId;
        }

        using (Transaction t = db.TransactionManager.StartTransaction())
        {
            // A route that does not read, a service branch, or a route with a StartPoleId ends the
            // command with a message; returning disposes the transaction without commit.
            RouteInfo? ri = Drawing.ReadRoute(t, ent, ps);
            if (ri is null)
            {
                Report("Выберите трассу или опору с ЛЭП.");
                return;
            }
            if (ri.ServiceBranch)
            {
                Report("Служебный отвод («точка подключения») к ошибкам не прицепляется: питать служат основным участком и ответвлениями.");
                return;
            }
            if (!ri.StartPoleId.IsNull)
            {
                PoleRecord? startOfRoute = Drawing.ReadPole(t, ri.StartPoleId);
                Report($"Начало трассы {startOfRoute?.Number} на схеме без формул (фидерный провод в ТП); ошибки линии пишите у другой опоры или абстрактного конца.");
                return;
            }
            // The current connection (kind, TP, cables) is kept in now and passed unchanged to
            // ApplyConnection.
            now = DescribeRoute(db, t, ent, ps);
            var pos = (Polyline)t.GetObject(ent, OpenMode.ForRead);
            // The route's own poles, sorted by distance along the polyline; last is set only when
            // there are at least two poles, so a single pole is never both start and end.
            List<(PoleRecord pole, double dist)> items = [.. Drawing.OwnPolesOnRoute(db, t, pos, ps)
                .OrderBy(c => c.Item2)];
            PoleRecord? first = items.Count > 0 ? items[0].pole : null;
            PoleRecord? last = items.Count > 1 ? items[items.Count - 1].pole : null;
            // Each place pairs a label with the key ConnectCable later matches: Str.GetString38()
            // for the start, Str.BaN() for the end, Str.Bao() followed by a pole handle, or
            // Str.ale() for picking on the drawing.
            var places = new List<(string Label, string Value)>
            {
                (first is not null ? "Начало трассы: " + first.Number : Str.BaL(), Str.GetString38()),
                (last is not null ? "Конец трассы: " + last.Number : Str.BaM(), Str.BaN())
            };
            string defPlace = Str.GetString38();
            // A pre-selected pole on this route sets the default: start or end when it is the
            // first or last pole, otherwise a place keyed by its handle is added and chosen.
            // Without such a pole, a cable route whose cables reference the last pole defaults to
            // the end.
            if (pole is not null && pole.RouteId == ent)
            {
                if (first is not null && pole.Id == first.Id)
                {
                    defPlace = Str.GetString38();
                }
                else if (last is not null && pole.Id == last.Id)
                {
                    defPlace = Str.BaN();
                }
                else
                {
                    places.Add((Str.Ban() + pole.Number + Str.BaO(), Str.Bao() + pole.Id.Handle.ToString()));
                    defPlace = Str.Bao() + pole.Id.Handle.ToString();
                }
            }
            else if (now.Kind == RouteKind.Cable && last is not null && now.Cables.Any(c => c.Item2 is not null && c.Item2.Id == last.Id))
            {
                defPlace = Str.BaN();
            }

            places.Add(("[выбранным]", Str.ale()));
            List<TpRecord> tps = FeedChecks.All(db, t);
            // The nearest TP is the one closest to either end vertex of the route; with no TPs it
            // is null.
            Point3d[] ends = [pos.GetPoint3dAt(0), pos.GetPoint3dAt(pos.NumberOfVertices - 1)];
            TpRecord? nearest = tps.OrderBy(tp => ends.Min(e => tp.Position.DistanceTo(e))).FirstOrDefault();
            // Priority is the TP already feeding the route, then the pre-selected TP, then the
            // nearest; if all are null TpKey becomes empty, which ApplyConnection treats as a
            // request to pick a TP.
            TpRecord? chosen = now.Tp ?? pickedTp ?? nearest;
            var outlet = App.Reference.KtpOutlet;
            string route = (ri.LineNames.Length > 0 ? Str.Rr() + ri.LineNames : Str.Bap())
                + Str.BaQ() + App.Num(ri.LengthM, Str.qB()) + Str.Baq() + items.Count;
            // The circuit count is appended only when the route has more than one circuit.
            string circuits = ri.Circuits.Count <= 1 ? "" : Str.BaR() + ri.Circuits.Count;
            setup = new FeedWindow.Setup
            {
                Route = route + circuits + Str.GetString203(),
                Now = now.Text,
                Connected = now.Kind != RouteKind.None,
                Air = now.Kind != RouteKind.Cable,
                Tps = [.. tps.Select(tp => (tp.Name, tp.Id.Handle.ToString()))],
                TpKey = chosen?.Id.Handle.ToString() ?? "",
                Places = places,
                Place = defPlace,
                Circuits = Math.Max(1, ri.Circuits.Count),
                GapMaxM = ps.SlackMaxM,
                ZeroSpanMaxM = outlet?.MaxDistanceKtpToSupportM,
                ZeroSpanSource = outlet?.Source ?? ""
            };
            // A default place keyed by a pole handle sets the window's initial mode to cable.
            if (defPlace.StartsWith(Str.Bao(), StringComparison.Ordinal))
            {
                setup.Air = false;
            }

            t.Commit();
        }

        // Console mode applies the defaults with Keep set; Existing, GapM and Disconnect keep
        // their ConnectOptions defaults.
        if (App.IsConsole)
        {
            options = new ConnectOptions { TpKey = setup.TpKey, Air = setup.Air, Place = setup.Place, Keep = true };
        }
        else
        {
            var window = new FeedWindow(setup);
            // A false or null dialog result cancels without changes.
            if (!Modal.Show(window).GetValueOrDefault())
            {
                return;
            }
            options = new ConnectOptions
            {
                TpKey = window.TpKey,
                Air = window.Air,
                Place = window.Place,
                Existing = window.ExistingCable,
                GapM = window.GapM,
                Disconnect = window.Disconnect,
                Keep = window.Keep
            };
        }
        ApplyConnection(doc, ps, ent, now, options);
    }

    /// <summary>
    /// Disconnect takes precedence over the TP and mode choices and needs an existing connection.
    /// Otherwise the TP comes from a pick when TpKey is empty or equals Str.ale(), else from TpKey
    /// parsed as a hexadecimal handle; an unparsable key, unknown handle or object that is not a TP
    /// stops with a report.
    /// </summary>
    internal void ApplyConnection(Document doc, ProjectSettings ps, ObjectId ent, ConnectionState now, ConnectOptions o)
    {
        Database db = doc.Database;
        Editor ed = doc.Editor;
        if (o.Disconnect)
        {
            if (now.Kind == RouteKind.None)
            {
                Report("Снять: отметьте обрыв (воздух или участок трассы).");
                return;
            }

            string del;
            // The removal is committed before Topology.SyncAll runs, so the sync sees the drawing
            // without the removed connection.
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                del = DisconnectCables(db, t, ps, ent, now, o.Keep);
                t.Commit();
            }
            Topology.SyncAll(db, ps, Confirm, Report, App.Message);
            SyncDrawingLayers(db, ps);
            Report($"{Str.Rr()}{del}: {now.Tp?.Name} {(now.Kind == RouteKind.Air ? "Отх ВЛ 0.4" : "Сеть")}: просто прибрал"
                + (o.Keep ? " (тома в KL= сохранены)" : "") + ".\n");
            return;
        }

        TpRecord? tp = null;
        if (o.TpKey == Str.ale() || o.TpKey.Length == 0)
        {
            PromptEntityResult re = ed.GetEntity(new PromptEntityOptions("\nТП у обрыва: указать на чертеже: "));
            if (re.Status != PromptStatus.OK)
            {
                return;
            }
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                tp = FeedChecks.Read(t, re.ObjectId);
                t.Commit();
                if (tp is null)
                {
                    Report("не по TSet=?.");
                    return;
                }
            }
        }
        else
        {
            using Transaction t = db.TransactionManager.StartTransaction();
            // For example, a key of "1A3F" parses to 6719 and is looked up as that handle.
            if (long.TryParse(o.TpKey, NumberStyles.HexNumber, null, out long hv)
                && db.TryGetObjectId(new Handle(hv), out ObjectId tid))
            {
                tp = FeedChecks.Read(t, tid);
            }
            t.Commit();
            if (tp is null)
            {
                Report("Pick it up.");
                return;
            }
        }

        // Air goes to ConnectAirToTp with the TP only; the cable path also needs the place, gap
        // and existing-cable options.
        if (o.Air)
        {
            ConnectAirToTp(doc, ps, ent, now, tp);
            return;
        }
        ConnectCable(doc, ps, ent, now, tp, o);
    }

    /// <summary>
    /// An air connection is handed to FeedChecks.Disconnect. For a cable connection each KL record
    /// is erased; when cable is true its feeder data is first copied onto the route under its
    /// circuit, named after the KL or, if the KL is unnamed, after the route's current feeder.
    /// Returns the distinct removed names joined by commas.
    /// </summary>
    private static string DisconnectCables(
        Database db,
        Transaction t,
        ProjectSettings ps,
        ObjectId ent,
        ConnectionState state,
        bool cable)
    {
        if (state.Kind == RouteKind.Air)
        {
            return FeedChecks.Disconnect(db, t, ent, ps, cable);
        }

        RouteInfo? ri = Drawing.ReadRoute(t, ent, ps);
        var p = new List<string>();
        foreach ((KlLineRecord kl, _, _) in state.Cables)
        {
            // A circuit number of zero or less is treated as circuit 1.
            int v = Math.Max(1, kl.VliCircuit);
            if (cable)
            {
                FeederData fd = kl.Feeder.Clone();
                fd.Name = kl.Name.Length > 0 ? kl.Name : FeedChecks.ReadFeeder(t, ent, v).Name;
                FeedChecks.WriteFeeder(t, ent, fd, v);
            }

            // Unnamed KL records are reported under the route's line names.
            p.Add(kl.Name.Length > 0 ? kl.Name : ri!.LineNames);
            t.GetObject(kl.Id, OpenMode.ForWrite).Erase();
        }

        // Called after all KL records are erased.
        Drawing.SeriesStrutsAtEnds(db, t, ent, ps);
        return string.Join(", ", p.Distinct());
    }

    /// <summary>
    /// A route already air-fed by this TP is left unchanged. Otherwise ConnectWithSpec edits in one
    /// transaction; SyncAll messages are collected and appended to the report. An
    /// InvalidOperationException from ConnectWithSpec leaves the transaction uncommitted, while one
    /// from SyncAll comes after the commit.
    /// </summary>
    private void ConnectAirToTp(Document doc, ProjectSettings ps, ObjectId ent, ConnectionState now, TpRecord tp)
    {
        Database db = doc.Database;
        if (now.Kind == RouteKind.Air && now.Tp?.Id == tp.Id)
        {
            Report(Str.aQV() + tp.Name + ": неотключаемый ТП останется.\n");
            return;
        }

        try
        {
            var wmsg = new List<string>();
            string place;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                place = ConnectWithSpec(db, t, ps, ent, now, tp);
                t.Commit();
            }
            Topology.SyncAll(db, ps, Confirm, Report, m => wmsg.Add(m));
            SyncDrawingLayers(db, ps);
            // The suffix describes the connection being replaced: any cable, or an air feed with
            // the old TP's name.
            string noww = now.Kind == RouteKind.Cable
                ? Str.BaY()
                : now.Kind == RouteKind.Air ? Str.BaX() + now.Tp?.Name + Str.Bax() : "";
            Report(place + noww + (wmsg.Count > 0 ? " (" + string.Join(Str.GetString63(), wmsg) : "") + ".\n");
        }
        catch (InvalidOperationException e)
        {
            Report(e.Message);
        }
    }

    /// <summary>
    /// Works in three phases: a read transaction fixes the attach pole, attach point and line
    /// names; prompts then collect one leg per cable from the TP to that point; finally
    /// ConnectRouteSegments writes everything in one transaction, followed by jointing, renumbering
    /// and synchronisation. Any cancel before the write phase leaves the drawing untouched.
    /// </summary>
    private void ConnectCable(
        Document doc,
        ProjectSettings ps,
        ObjectId ent,
        ConnectionState now,
        TpRecord tp,
        ConnectOptions o)
    {
        Database db = doc.Database;
        Editor ed = doc.Editor;
        PoleRecord? pole = null;
        var have = new HashSet<int>();
        Point3d posatt;
        List<(string Name, int Vli)> cables;
        string hm;
        List<List<Point3d>> legs;
        List<ObjectId> polys;
        string del;
        ObjectId branchId, toid;
        string fnd, cab;
        using (Transaction t = db.TransactionManager.StartTransaction())
        {
            // Only when the route is already cable-fed from this same TP does have collect the
            // ExitCables keys, which are compared with cable circuit numbers below.
            if (now.Kind == RouteKind.Cable && now.Tp?.Id == tp.Id)
            {
                have.UnionWith(FeedChecks.ExitCables(db, t, Drawing.ReadRoute(t, ent, ps)).Keys);
            }
            var pos = (Polyline)t.GetObject(ent, OpenMode.ForRead);
            List<(PoleRecord pole, double dist)> items = [.. Drawing.OwnPolesOnRoute(db, t, pos, ps).OrderBy(c => c.Item2)];
            // For an air route with more than two vertices the start fallback is vertex 1 instead
            // of 0; e.g. with four vertices the attach point becomes the second vertex.
            int off = now.Kind == RouteKind.Air && pos.NumberOfVertices > 2 ? 1 : 0;
            if (o.Place == Str.GetString38())
            {
                pole = items.Count > 0 ? items[0].pole : null;
                posatt = pole?.Position ?? pos.GetPoint3dAt(off);
            }
            else if (o.Place == Str.BaN())
            {
                // The end needs at least two poles; otherwise the last vertex is used with no
                // pole.
                pole = items.Count > 1 ? items[items.Count - 1].pole : null;
                posatt = pole?.Position ?? pos.GetPoint3dAt(pos.NumberOfVertices - 1);
            }
            else if (o.Place.StartsWith(Str.Bao(), StringComparison.Ordinal)
                     && long.TryParse(o.Place.Substring(5), NumberStyles.HexNumber, null, out long hv)
                     && db.TryGetObjectId(new Handle(hv), out ObjectId pid))
            {
                pole = Drawing.ReadPole(t, pid);
                // A handle that does not read as a pole leaves pole null, which is rejected below.
                posatt = pole?.Position ?? Point3d.Origin;
            }
            else
            {
                posatt = Point3d.Origin;
            }

            cables = ReadLineNames(db, t, ps, ent, tp);
            t.Commit();
        }

        // Str.ale() asks for a pole now; a pole on another route is refused.
        if (o.Place == Str.ale())
        {
            pole = PickPole(doc, "Точка на трассе: указать: ");
            if (pole is null)
            {
                return;
            }
            if (pole.RouteId != ent)
            {
                Report($"Спица {pole.Number} не числится на этой трассе.\n");
                return;
            }

            posatt = pole.Position;
        }

        // Only the start and end places may continue without a pole.
        if (pole is null && o.Place != Str.GetString38() && o.Place != Str.BaN())
        {
            Report("нет на трассе.\n");
            return;
        }

        hm = pole != null
            ? $" — {pole.Number}"
            : " — конец трассы";
        // If every current cable circuit is already in have but some requested circuit is not,
        // only the missing circuits are imported at the pole. Example: have = {1}, cables with
        // circuits 1 and 2, and now.Cables all on circuit 1, so only circuit 2 is imported.
        if (pole is not null
            && have.Count > 0
            && cables.Any(c => !have.Contains(c.Vli))
            && now.Cables.All(c => have.Contains(Math.Max(1, c.Item1.VliCircuit))))
        {
            ImportMissingPoles(doc, ps, ent, tp, pole, cables.Where(c => !have.Contains(c.Vli)).ToList(), o.Existing);
            return;
        }

        legs = [];
        polys = [];
        // legs and polys stay index-aligned with cables. With Existing, the first cable uses a
        // picked polyline and an empty leg; every other cable gets points from CollectRoutePoints
        // starting at the TP, with the attach point appended last.
        for (int i = 0; i < cables.Count; i++)
        {
            if (o.Existing && i == 0)
            {
                var peo = new PromptEntityOptions(Str.Sr() + cables[i].Name + Str.Qv() + tp.Name + Str.mV());
                peo.SetRejectMessage("Нужна полилиния.");
                peo.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult ans = ed.GetEntity(peo);
                if (ans.Status != PromptStatus.OK)
                {
                    return;
                }

                polys.Add(ans.ObjectId);
                legs.Add([]);
            }
            else
            {
                polys.Add(ObjectId.Null);
                List<Point3d>? pp = CollectRoutePoints(
                    ed,
                    ps,
                    new Point3d?(tp.Position),
                    Str.Rh() + cables[i].Name + Str.Qv() + tp.Name + Str.RI() + hm + Str.Ri(),
                    null,
                    Str.Rh() + cables[i].Name + Str.RJ() + hm + Str.mV(),
                    Str.Rj() + cables[i].Name,
                    6,
                    null,
                    null);
                if (pp is null)
                {
                    return;
                }

                pp.Add(posatt);
                legs.Add(pp);
            }
        }

        try
        {
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                // All edits for the legs happen here and return the report text; branchId receives
                // an id that is used below when not null.
                del = ConnectRouteSegments(
                    db,
                    t,
                    ps,
                    ent,
                    now,
                    tp,
                    pole?.Id ?? ObjectId.Null,
                    posatt,
                    o.GapM,
                    legs,
                    polys,
                    cables,
                    out branchId);
                t.Commit();
            }
        }
        catch (InvalidOperationException e)
        {
            // The exception leaves the transaction uncommitted, so none of the segment edits are
            // kept.
            Report(e.Message);
            return;
        }

        // Jointing is planned only for two or more cables, toward the pole or, without one, the
        // branch.
        if (cables.Count > 1)
        {
            toid = pole?.Id ?? branchId;
            if (!toid.IsNull)
            {
                fnd = PlanJointing(db, ps, tp.Id, toid);
                if (fnd is not null && fnd.Length > 0)
                {
                    del += Str.GetString63() + fnd;
                }
            }
        }

        if (!branchId.IsNull)
        {
            del += RenumberRouteText(db, ps, branchId);
        }

        var warnings = new List<string>();
        // Warnings are gathered for the report, then labels and layers are refreshed after the
        // topology sync.
        Topology.SyncAll(db, ps, Confirm, Report, m => warnings.Add(m));
        using (Transaction t = db.TransactionManager.StartTransaction())
        {
            Labels.Sync(db, t, ps);
            t.Commit();
        }
        SyncDrawingLayers(db, ps);
        cab = now.Kind == RouteKind.Air
            ? $"ответван {now.Tp?.Name} ТП (Отх)"
            : now.Kind == RouteKind.Cable
                ? "потерял линейку или перешил ту Сеть"
                : "";
        Report(del + cab + (warnings.Count > 0 ? " (" + string.Join(Str.GetString63(), warnings) : "") + ".\n");
    }
}
