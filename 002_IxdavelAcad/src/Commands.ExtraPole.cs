/*
 * Extends an existing pole with a new pole or a row of evenly spaced poles, and describes how a
 * route is fed. PlaceExtraPole gathers settings and a start pole from the user, asks whether to
 * split a span that is too long, and hands off to BuildPoleBranch. BuildPoleBranch either
 * lengthens the service branch the pole ends or starts a new branch, then places the poles inside
 * one transaction. Only after that transaction commits does PlaceExtraPole run Topology.SyncAll.
 * PickLineId and FindNearestLine resolve a line from a selection or a point, and DescribeRoute
 * builds the feed text for a route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Traži ili označuje elektroopskrbnu liniju na dokumentu i vraća njezin Id.</summary>
        private static ObjectId PickLineId(Editor ed, Database db, bool powerLine)
        {
            // The current pickfirst selection is tried first, and the first matching object wins.
            // A line record counts only when PoleLayout.IsLine agrees with powerLine. In
            // power-line mode a selected pole also counts, through the line it references. The
            // transaction is committed on every exit path.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult selection = ed.SelectImplied();
                if (selection.Status == PromptStatus.OK)
                    foreach (ObjectId id in selection.Value.GetObjectIds())
                    {
                        KlLineRecord line = Kl.ReadLine(tr, id);
                        if (line != null && PoleLayout.IsLine(line) == powerLine) { tr.Commit(); return id; }
                        if (powerLine)
                        {
                            EnPoleRecord pole = PoleLayout.ReadPole(tr, id);
                            if (pole != null && !pole.LineId.IsNull) { tr.Commit(); return pole.LineId; }
                        }
                    }
                tr.Commit();
            }
            // Nothing usable was preselected, so the user picks one polyline or block reference.
            // Cancelling returns ObjectId.Null without a message, while a wrong kind of object is
            // reported and also gives ObjectId.Null.
            PromptEntityOptions options = new PromptEntityOptions(powerLine ? Nz.L("NZ_EN_PRODLIT_PICK_LINE") : Nz.L("NZ_KL_PRODLIT_PICK_LINE"));
            options.SetRejectMessage(Nz.L("NZ_PRODLIT_REJECT"));
            options.AddAllowedClass(typeof(Polyline), true);
            options.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult picked = ed.GetEntity(options);
            if (picked.Status != PromptStatus.OK) return ObjectId.Null;
            using (Transaction pickTr = db.TransactionManager.StartTransaction())
            {
                ObjectId lineId = ObjectId.Null;
                KlLineRecord line = Kl.ReadLine(pickTr, picked.ObjectId);
                if (line != null && PoleLayout.IsLine(line) == powerLine) lineId = picked.ObjectId;
                else if (powerLine)
                {
                    EnPoleRecord pole = PoleLayout.ReadPole(pickTr, picked.ObjectId);
                    if (pole != null && !pole.LineId.IsNull) lineId = pole.LineId;
                }
                pickTr.Commit();
                if (lineId.IsNull) Report(powerLine ? Nz.L("NZ_EN_PRODLIT_NOT_EN") : Nz.L("NZ_KL_PRODLIT_NOT_KL"));
                return lineId;
            }
        }

        [CommandMethod("NZ_EN_PRODLIT", CommandFlags.UsePickSet)]
        public void EnExtend() => ErrorLog.Run(Nz.L("NZ_EN_PRODLIT"), RunPickForward);

        [CommandMethod("NZ_KL_PRODLIT", CommandFlags.UsePickSet)]
        public void KlExtend() => ErrorLog.Run(Nz.L("NZ_KL_PRODLIT"), RunPickBackward);

        /// <summary>Prva linija koja odgovara zadanoj točki.</summary>
        internal static ObjectId FindNearestLine(Database db, Point3d point, ProjectSettings settings, bool wantLine)
        {
            // Lines are tested in the order Kl.AllLines yields them, and the first one the filter
            // accepts is returned, not the closest. The tolerance is the larger of 0.5 m and three
            // quarters of the pole diameter, both converted by ToUnits. For example, a 0.8 m pole
            // gives 0.6 m, while a 0.3 m pole gives 0.225 m, so the 0.5 m floor applies.
            LineOrArcFilter filter = new LineOrArcFilter { WantLine = wantLine, Point = point };
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                filter.ActiveTransaction = tr;
                filter.Tolerance = Math.Max(settings.ToUnits(0.5), 0.75 * settings.ToUnits(settings.PoleDiameterM));
                KlLineRecord line = Kl.AllLines(db, tr).FirstOrDefault(filter.MatchesLineOrArc);
                tr.Commit();
                return line?.Id ?? ObjectId.Null;
            }
        }

        [CommandMethod("NZ_DOP_OPORA", CommandFlags.UsePickSet)]
        public void ExtraPole() => ErrorLog.Run(Nz.L("NZ_DOP_OPORA"), PlaceExtraPole);

        private void PlaceExtraPole()
        {
            ExtraPoleState st = new ExtraPoleState();
            Autodesk.AutoCAD.ApplicationServices.Document a = Doc;
            Editor b = a.Editor;
            Database c = a.Database;
            ProjectSettings d = ProjectSettings.Load(c);
            if (!EnsureMetersPerUnit(d)) return;
            EnsureLabelBlock(c);
            List<PoleRecord> poles = CollectPoles(a, true);
            // When CollectPoles yields exactly one pole it is taken without a prompt; otherwise
            // the user picks one, and cancelling ends the command.
            st.StartPole = poles.Count == 1 ? poles[0] : PickPole(a, Nz.L("NZ_DOP_OPORA_PICK_POLE"));
            if (st.StartPole == null) return;
            // This limit drives the optional split prompt below. A null result means no limit, so
            // no split is offered.
            st.Limit = App.Tables.BranchMaxSpanM(2, 16, d.Ice);
            st.Radius = d.ToUnits(d.PoleDiameterM) / 2d;
            st.Height = d.ToUnits(d.TextHeightM);
            st.MetersPerUnit = d.MetersPerUnit ?? 1d;
            string limitText = st.Limit.HasValue
                ? Nz.L("NZ_DOP_OPORA_PROMPT_LIMIT") + App.Num(st.Limit.Value, Nz.L("NZ_NUM_FMT_B")) + Nz.L("NZ_DOP_OPORA_PROMPT_M")
                : "";
            Point3d? e = PlaceJig.Pick(b, Nz.L("NZ_DOP_OPORA_PROMPT") + st.StartPole.Number + limitText + Nz.L("NZ_DOP_OPORA_PROMPT_END"),
                                       st.DrawMarker, st.StartPole.Position);
            if (!e.HasValue) return;
            // The span is measured in plan at the start pole's Z and converted to metres, which is
            // the unit the limit is in.
            double f = st.StartPole.Position.DistanceTo(new Point3d(e.Value.X, e.Value.Y, st.StartPole.Position.Z)) * st.MetersPerUnit;
            int g = 1;
            if (st.Limit.HasValue)
            {
                double lim = st.Limit.Value;
                // The 0.005 slack avoids a split prompt over rounding. The epsilon stops an exact
                // multiple from rounding up: 80 m over a 40 m limit gives 2 parts, not 3, while
                // 100 m gives ceil(2.5) = 3 parts of 33.33 m. Declining keeps a single span.
                if (f > lim + 0.005)
                {
                    int parts = (int)Math.Ceiling(f / lim - 1e-09);
                    if (Confirm(string.Format(Nz.L("NZ_DOP_OPORA_SPLIT_ASK"),
                                              App.Num(f, Nz.L("NZ_NUM_FMT_A")),
                                              App.Num(lim, Nz.L("NZ_NUM_FMT_B")),
                                              parts,
                                              App.Num(f / parts, Nz.L("NZ_NUM_FMT_A")))))
                        g = parts;
                }
            }
            try
            {
                BranchState h = new BranchState();
                // BuildPoleBranch commits its own transaction before SyncAll runs, so the sync
                // sees the new poles and route.
                string done = BuildPoleBranch(c, d, st.StartPole.Id, e.Value, out _, g);
                // The warnings list has to exist before SyncAll is handed h.AddWarningEntry; any
                // warnings collected are appended to the final report.
                h.warnings = new List<string>();
                Topology.SyncAll(c, d, Confirm, Report, h.AddWarningEntry);
                Report(done + (h.warnings.Count > 0 ? Nz.L("NZ_SYNC_WARNINGS") + string.Join(" ", h.warnings) : ""));
            }
            catch (InvalidOperationException ex)
            {
                // BuildPoleBranch signals its expected failures this way: a missing pole, no pole
                // support type, or a target too close. They are shown as plain messages, and any
                // other exception type is not caught here.
                Report(ex.Message);
            }
        }

        /// <summary>
        ///     Postavlja novi stup na odredišnu točku uz postojeći stup: ako je stup kraj uslužne grane,
        ///     grana se produljuje, inače se od stupa provodi nova grana trase.
        ///     Ako je count &gt; 1, raspon se razdijeli na toliko jednakih dijelova s novim stupovima;
        ///     lastPoleId vraća zadnji postavljeni stup.
        /// </summary>
        internal static string BuildPoleBranch(Database db, ProjectSettings settings, ObjectId poleId, Point3d target, out ObjectId lastPoleId, int count = 1)
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            // If anything throws before Commit, the using transaction is disposed uncommitted, so
            // no partial route or pole stays in the drawing.
            PoleRecord pole = Drawing.ReadPole(tr, poleId) ?? throw new InvalidOperationException(Nz.L("XD_NET_DIG_001"));
            Ixdavel.Core.Reference.SupportInfo support = App.Reference.FindSupport(Nz.L("NZ_SUPPORT_KIND_POLE"), 1, Nz.L("NZ_SUPPORT_KIND_NONE"))
                                                    ?? throw new InvalidOperationException(Nz.L("NZ_DOP_OPORA_NO_TYPE"));
            double s = settings.MetersPerUnit ?? 1;
            Point3d end = new Point3d(target.X, target.Y, pole.Position.Z);
            double dist = pole.Position.DistanceTo(end) * s;
            // A target closer than one pole diameter, compared in metres, is rejected before
            // anything is drawn.
            if (dist < settings.PoleDiameterM) throw new InvalidOperationException(Nz.L("NZ_DOP_OPORA_CLOSE"));
            RouteInfo route = pole.RouteId.IsNull ? null : Drawing.ReadRoute(tr, pole.RouteId, settings);
            List<string> messages = new List<string>();
            bool extend = false;
            if (route is { ServiceBranch: true })
            {
                Polyline routePl = tr.GetObject(pole.RouteId, OpenMode.ForRead) as Polyline;
                if (routePl != null)
                {
                    List<(PoleRecord P, double S)> ownPoles = Drawing.OwnPolesOnRoute(db, tr, routePl, settings).OrderBy(x => x.Dist).ToList();
                    // Extension requires three things: the pole is the last of the route's own
                    // poles by distance, the route is a service branch, and the polyline's end
                    // point lies within 0.2 m (converted) of the pole in plan. If any test fails,
                    // a new branch is created instead.
                    extend = ownPoles.Count > 0 && ownPoles[^1].P.Id == pole.Id && routePl.EndPoint.DistanceTo(new Point3d(pole.Position.X, pole.Position.Y, routePl.Elevation)) <= settings.ToUnits(0.2);
                }
            }
            ObjectId routeId;
            if (extend)
            {
                RouteUpdateState upd = new RouteUpdateState();
                upd.Outline = (Polyline)tr.GetObject(pole.RouteId, OpenMode.ForWrite);
                // A straight segment (bulge 0, widths 0) is appended after the last vertex, so the
                // route now ends at the target.
                upd.Outline.AddVertexAt(upd.Outline.NumberOfVertices, new Point2d(target.X, target.Y), 0, 0, 0);
                Drawing.UpdateRouteData(tr, upd.Outline, upd.AddVertsEntry);
                routeId = pole.RouteId;
                messages.Add(string.Format(Nz.L("NZ_DOP_OPORA_DONE_SERVICE"), pole.Number));
            }
            else
            {
                if (route is { ServiceBranch: true })
                    messages.Add(string.Format(Nz.L("NZ_DOP_OPORA_REROUTE"), pole.Number));
                // Only the last line of the branch message goes into the report. The new route is
                // marked as a service branch, so a later run from its end pole can extend it
                // instead of branching again.
                routeId = Network.CreateBranch(db, tr, pole, [end], settings, out string branchMsg, 16, 2, false, true);
                Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite), DelegateCache.Instance.MarkServiceBranch);
                messages.Add(string.Format(Nz.L("NZ_DOP_OPORA_DONE_ROUTE"), pole.Number) + branchMsg.Split('\n').Last());
            }

            Polyline pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            // Zero or negative counts become one pole, which also keeps the divisions by count below
            // away from zero.
            count = Math.Max(1, count);
            // Every new pole gets the same rotation, the direction from the start pole to the
            // target.
            double q = Math.Atan2(target.Y - pole.Position.Y, target.X - pole.Position.X);
            lastPoleId = ObjectId.Null;
            for (int r = 1; r <= count; r++)
            {
                // Poles go at r/count of the way from the start pole, so the start itself is skipped
                // and r = count lands on the target. For count = 3 that is 1/3, 2/3 and the end.
                Point3d v = pole.Position + (end - pole.Position) * ((double)r / count);
                // Poles sit at the route polyline's elevation, not the start pole's Z.
                lastPoleId = AddPole(db, tr, settings, support.Mark, new Point3d(v.X, v.Y, pl.Elevation), routeId, q);
            }
            Drawing.ApplyWidths(db, tr, routeId, settings);
            PoleRecord lastPole = Drawing.ReadPole(tr, lastPoleId);
            // The span check is redone from the route actually drawn, falling back to 2 and 16
            // when the route cannot be read. For example, 90 m split 3 ways against a 25 m limit
            // gives 30 m spans, so the warning is appended.
            double? maxm = App.Tables.BranchMaxSpanM(Drawing.ReadRoute(tr, routeId, settings)?.Cores ?? 2, Drawing.ReadRoute(tr, routeId, settings)?.Section ?? 16, settings.Ice);
            double spanM = dist / count;
            // The span summary goes first in the message list, ahead of the route and sync notes.
            messages.Insert(0, (count <= 1
                             ? string.Format(Nz.L("NZ_DOP_OPORA_DONE_SPAN"), lastPole.Number, lastPole.Mark, pole.Number, App.Num(dist, Nz.L("NZ_NUM_FMT_A")))
                             : string.Format(Nz.L("NZ_DOP_OPORA_DONE_SPAN_SPLIT"), lastPole.Mark, count, App.Num(spanM, Nz.L("NZ_NUM_FMT_A")), pole.Number, lastPole.Number))
                      + (maxm.HasValue && spanM > maxm.Value + 0.005 ? Nz.L("XD_NET_DIG_002") + App.Num(maxm.Value, Nz.L("NZ_NUM_FMT_B")) + "m" : ""));
            messages.Add(string.Format(Nz.L("NZ_DOP_OPORA_SYNC"), lastPole.Number));
            tr.Commit();
            return string.Join(" ", messages);
        }

        /// <summary>Opiše napajanje trase: zračni priključak s trafostanice ili kabelski izvodi.</summary>
        internal static ConnectionState DescribeRoute(Database db, Transaction tr, ObjectId routeId, ProjectSettings settings)
        {
            PoleReachFilter reachFilter = new PoleReachFilter();
            reachFilter.Transaction = tr;
            RouteInfo route = Drawing.ReadRoute(tr, routeId, settings);
            ConnectionState state = new();
            // A route whose source reads as a TP record is treated as an air connection, and the
            // cable checks are skipped.
            TpRecord tp = FeedChecks.Read(tr, route.SourceId);
            if (tp != null)
            {
                Polyline routePl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                // The first span is measured between the first two vertices. With fewer than two
                // vertices it is reported as 0 m.
                double firstSpanM = routePl.NumberOfVertices > 1 ? routePl.GetPoint3dAt(0).DistanceTo(routePl.GetPoint3dAt(1)) * (settings.MetersPerUnit ?? 1d) : 0;
                state.Kind = RouteKind.Air;
                state.Tp = tp;
                state.Text = string.Format(Nz.L("NZ_LINE_FEED_AIR"), tp.Name, App.Num(firstSpanM, Nz.L("NZ_NUM_FMT_A")));
                return state;
            }

            // Only cable feeds that reach a TP record are kept. The first one decides which TP is
            // named in the text.
            state.Cables = Kl.CableFeeds(db, tr, routeId).Where(reachFilter.HasTpRecord).ToList();
            if (state.Cables.Count > 0)
            {
                CircuitFilter2 circuitFilter = new CircuitFilter2();
                state.Kind = RouteKind.Cable;
                state.Tp = FeedChecks.Read(tr, state.Cables[0].Item3);
                state.Text = Nz.L("NZ_LINE_FEED_CABLE") + state.Tp.Name + Nz.L("NZ_LINE_FEED_CLAMPTO") + string.Join(" i ", state.Cables.Select(DelegateCache.Instance.HasSpans)) + ".";
                circuitFilter.ExitedCables = FeedChecks.ExitCables(db, tr, route).Keys;
                // Missing exits are checked only when the route carries more than one circuit.
                // Singular or plural wording is chosen from the count of missing circuits.
                List<string> bad = route.Circuits.Count > 1
                    ? route.Circuits.Where(circuitFilter.IsMissing).Select(DelegateCache.Instance.GetRouteLineName).ToList()
                    : [];
                if (bad.Count > 0)
                    state.Text += string.Format(Nz.L("NZ_LINE_FEED_MISSING"),
                                             bad.Count > 1 ? Nz.L("NZ_LINE_FEED_MISSING_PL") : Nz.L("NZ_LINE_FEED_MISSING_SG"),
                                             string.Join(", ", bad),
                                             bad.Count > 1 ? Nz.L("NZ_LINE_FEED_MISSING_OUT_PL") : Nz.L("NZ_LINE_FEED_MISSING_OUT_SG")) + ".";
                return state;
            }

            // With no TP source and no usable cable feed, only the text is set, and Kind and Tp
            // keep their defaults.
            state.Text = Nz.L("NZ_LINE_FEED_NONE");
            return state;
        }

        [CommandMethod("NZ_PITANIE", CommandFlags.UsePickSet)]
        public void LineFeed() => ErrorLog.Run(Nz.L("NZ_PITANIE"), RunFeedCommand);
    }
}
