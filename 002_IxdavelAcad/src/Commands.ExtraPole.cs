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
        private static ObjectId PickLineId(Editor my, Database mz, bool na)
        {
            using (Transaction nd = mz.TransactionManager.StartTransaction())
            {
                // The pick set is tried first, and the first qualifying object wins. If nothing
                // qualifies, the user is prompted.
                PromptSelectionResult ne = my.SelectImplied();
                if (ne.Status == PromptStatus.OK)
                    foreach (ObjectId nh in ne.Value.GetObjectIds())
                    {
                        KlLineRecord ni = Kl.ReadLine(nd, nh);
                        if (ni != null && PoleLayout.IsLine(ni) == na) { nd.Commit(); return nh; }
                        if (na)
                        {
                            // For power lines, a selected pole stands for the line it belongs to.
                            // Poles with no line are ignored.
                            EnPoleRecord nj = PoleLayout.ReadPole(nd, nh);
                            if (nj != null && !nj.LineId.IsNull) { nd.Commit(); return nj.LineId; }
                        }
                    }
                nd.Commit();
            }
            PromptEntityOptions nb = new PromptEntityOptions(na ? Nz.L("NZ_EN_PRODLIT_PICK_LINE") : Nz.L("NZ_KL_PRODLIT_PICK_LINE"));
            nb.SetRejectMessage(Nz.L("NZ_PRODLIT_REJECT"));
            nb.AddAllowedClass(typeof(Polyline), true);
            nb.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult nc = my.GetEntity(nb);
            if (nc.Status != PromptStatus.OK) return ObjectId.Null;
            using (Transaction nm = mz.TransactionManager.StartTransaction())
            {
                ObjectId nn = ObjectId.Null;
                KlLineRecord no = Kl.ReadLine(nm, nc.ObjectId);
                if (no != null && PoleLayout.IsLine(no) == na) nn = nc.ObjectId;
                else if (na)
                {
                    EnPoleRecord np = PoleLayout.ReadPole(nm, nc.ObjectId);
                    if (np != null && !np.LineId.IsNull) nn = np.LineId;
                }
                nm.Commit();
                // Reported only when a picked object did not qualify. Cancelling returns Null
                // silently.
                if (nn.IsNull) Report(na ? Nz.L("NZ_EN_PRODLIT_NOT_EN") : Nz.L("NZ_KL_PRODLIT_NOT_KL"));
                return nn;
            }
        }

        [CommandMethod("NZ_EN_PRODLIT", CommandFlags.UsePickSet)]
        public void EnExtend() => ErrorLog.Run(Nz.L("NZ_EN_PRODLIT"), RunPickForward);

        [CommandMethod("NZ_KL_PRODLIT", CommandFlags.UsePickSet)]
        public void KlExtend() => ErrorLog.Run(Nz.L("NZ_KL_PRODLIT"), RunPickBackward);

        /// <summary>Prva linija koja odgovara zadanoj točki.</summary>
        internal static ObjectId FindNearestLine(Database my, Point3d mz, ProjectSettings na, bool nb)
        {
            LineOrArcFilter nc = new LineOrArcFilter { WantLine = nb, Point = mz };
            using (Transaction tr = my.TransactionManager.StartTransaction())
            {
                nc.ActiveTransaction = tr;
                // At least half a metre, or 0.75 of a pole diameter when that is larger. The first
                // match in Kl.AllLines order is returned, not the closest one.
                nc.Tolerance = Math.Max(na.ToUnits(0.5), 0.75 * na.ToUnits(na.PoleDiameterM));
                KlLineRecord ne = Kl.AllLines(my, tr).FirstOrDefault(nc.MatchesLineOrArc);
                tr.Commit();
                return ne?.Id ?? ObjectId.Null;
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
            // Exactly one preselected pole is used without asking. Any other count prompts.
            st.StartPole = poles.Count == 1 ? poles[0] : PickPole(a, Nz.L("NZ_DOP_OPORA_PICK_POLE"));
            if (st.StartPole == null) return;
            // 2 and 16 are the same fallbacks used for the route's cores and section after
            // placement, so the limit in the prompt matches the later check.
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
            // Measured in plan at the start pole's Z, so the picked point's height does not count.
            // The result is converted to metres.
            double f = st.StartPole.Position.DistanceTo(new Point3d(e.Value.X, e.Value.Y, st.StartPole.Position.Z)) * st.MetersPerUnit;
            int g = 1;
            if (st.Limit.HasValue)
            {
                double lim = st.Limit.Value;
                // The 0.005 m margin stops a span that exceeds the limit only by rounding from
                // prompting a split. Declining the prompt keeps g = 1, a single span over the
                // limit.
                if (f > lim + 0.005)
                {
                    // Subtracting 1e-9 keeps exact multiples from rounding up: 80 m against a 40 m
                    // limit gives 2 parts, not 3. 95 m against 40 m gives 2.375, so 3 parts of
                    // 31.67 m.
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
                string done = BuildPoleBranch(c, d, st.StartPole.Id, e.Value, out _, g);
                h.warnings = new List<string>();
                // Runs after BuildPoleBranch has committed, so the sync sees the new poles.
                Topology.SyncAll(c, d, Confirm, Report, h.AddWarningEntry);
                Report(done + (h.warnings.Count > 0 ? Nz.L("NZ_SYNC_WARNINGS") + string.Join(" ", h.warnings) : ""));
            }
            catch (InvalidOperationException ex)
            {
                Report(ex.Message);
            }
        }

        /// <summary>
        ///     Postavlja novi stup na odredišnu točku uz postojeći stup: ako je stup kraj uslužne grane,
        ///     grana se produljuje, inače se od stupa provodi nova grana trase.
        ///     Ako je nd &gt; 1, raspon se razdijeli na toliko jednakih dijelova s novim stupovima;
        ///     nc vraća zadnji postavljeni stup.
        /// </summary>
        internal static string BuildPoleBranch(Database my, ProjectSettings mz, ObjectId na, Point3d nb, out ObjectId nc, int nd = 1)
        {
            using Transaction ne = my.TransactionManager.StartTransaction();
            // The transaction is disposed without Commit when anything throws, so a rejected
            // placement leaves the drawing unchanged.
            PoleRecord nf = Drawing.ReadPole(ne, na) ?? throw new InvalidOperationException(Nz.L("XD_NET_DIG_001"));
            Ixdavel.Core.Reference.SupportInfo ng = App.Reference.FindSupport(Nz.L("NZ_SUPPORT_KIND_POLE"), 1, Nz.L("NZ_SUPPORT_KIND_NONE"))
                                                    ?? throw new InvalidOperationException(Nz.L("NZ_DOP_OPORA_NO_TYPE"));
            double s = mz.MetersPerUnit ?? 1;
            Point3d end = new Point3d(nb.X, nb.Y, nf.Position.Z);
            double nh = nf.Position.DistanceTo(end) * s;
            // A target closer than one pole diameter would put the new pole on top of the old one.
            if (nh < mz.PoleDiameterM) throw new InvalidOperationException(Nz.L("NZ_DOP_OPORA_CLOSE"));
            RouteInfo ni = nf.RouteId.IsNull ? null : Drawing.ReadRoute(ne, nf.RouteId, mz);
            List<string> nj = new List<string>();
            bool nk = false;
            if (ni is { ServiceBranch: true })
            {
                Polyline nl = ne.GetObject(nf.RouteId, OpenMode.ForRead) as Polyline;
                if (nl != null)
                {
                    List<(PoleRecord P, double S)> nm = Drawing.OwnPolesOnRoute(my, ne, nl, mz).OrderBy(x => x.Dist).ToList();
                    // Extend in place only when this pole is the last own pole along the service
                    // route and the route's end vertex lies within 0.2 m of it. Otherwise a new
                    // branch is started.
                    nk = nm.Count > 0 && nm[^1].P.Id == nf.Id && nl.EndPoint.DistanceTo(new Point3d(nf.Position.X, nf.Position.Y, nl.Elevation)) <= mz.ToUnits(0.2);
                }
            }
            ObjectId nn;
            if (nk)
            {
                RouteUpdateState upd = new RouteUpdateState();
                upd.Outline = (Polyline)ne.GetObject(nf.RouteId, OpenMode.ForWrite);
                upd.Outline.AddVertexAt(upd.Outline.NumberOfVertices, new Point2d(nb.X, nb.Y), 0, 0, 0);
                Drawing.UpdateRouteData(ne, upd.Outline, upd.AddVertsEntry);
                nn = nf.RouteId;
                nj.Add(string.Format(Nz.L("NZ_DOP_OPORA_DONE_SERVICE"), nf.Number));
            }
            else
            {
                if (ni is { ServiceBranch: true })
                    nj.Add(string.Format(Nz.L("NZ_DOP_OPORA_REROUTE"), nf.Number));
                nn = Network.CreateBranch(my, ne, nf, [end], mz, out string nm, 16, 2, false, true);
                Drawing.UpdateRouteData(ne, (Polyline)ne.GetObject(nn, OpenMode.ForWrite), DelegateCache.Instance.MarkServiceBranch);
                // Only the last line of the branch message is appended.
                nj.Add(string.Format(Nz.L("NZ_DOP_OPORA_DONE_ROUTE"), nf.Number) + nm.Split('\n').Last());
            }

            Polyline pl = (Polyline)ne.GetObject(nn, OpenMode.ForRead);
            // Zero or negative counts become one pole, which also keeps the divisions by nd below
            // away from zero.
            nd = Math.Max(1, nd);
            // All new poles share the direction from the start pole to the target.
            double q = Math.Atan2(nb.Y - nf.Position.Y, nb.X - nf.Position.X);
            nc = ObjectId.Null;
            for (int r = 1; r <= nd; r++)
            {
                // Poles go at r/nd of the way from the start pole, so the start itself is skipped
                // and r = nd lands on the target. For nd = 3 that is 1/3, 2/3 and the end.
                Point3d v = nf.Position + (end - nf.Position) * ((double)r / nd);
                nc = AddPole(my, ne, mz, ng.Mark, new Point3d(v.X, v.Y, pl.Elevation), nn, q);
            }
            Drawing.ApplyWidths(my, ne, nn, mz);
            PoleRecord nr = Drawing.ReadPole(ne, nc);
            // Re-read from the route actually used. The warning compares the per-span length, not
            // the whole distance.
            double? maxm = App.Tables.BranchMaxSpanM(Drawing.ReadRoute(ne, nn, mz)?.Cores ?? 2, Drawing.ReadRoute(ne, nn, mz)?.Section ?? 16, mz.Ice);
            double ns = nh / nd;
            nj.Insert(0, (nd <= 1
                             ? string.Format(Nz.L("NZ_DOP_OPORA_DONE_SPAN"), nr.Number, nr.Mark, nf.Number, App.Num(nh, Nz.L("NZ_NUM_FMT_A")))
                             : string.Format(Nz.L("NZ_DOP_OPORA_DONE_SPAN_SPLIT"), nr.Mark, nd, App.Num(ns, Nz.L("NZ_NUM_FMT_A")), nf.Number, nr.Number))
                      + (maxm.HasValue && ns > maxm.Value + 0.005 ? Nz.L("XD_NET_DIG_002") + App.Num(maxm.Value, Nz.L("NZ_NUM_FMT_B")) + "m" : ""));
            nj.Add(string.Format(Nz.L("NZ_DOP_OPORA_SYNC"), nr.Number));
            ne.Commit();
            return string.Join(" ", nj);
        }

        /// <summary>Opiše napajanje trase: zračni priključak s trafostanice ili kabelski izvodi.</summary>
        internal static ConnectionState DescribeRoute(Database my, Transaction mz, ObjectId na, ProjectSettings nb)
        {
            PoleReachFilter nc = new PoleReachFilter();
            nc.Transaction = mz;
            RouteInfo nd = Drawing.ReadRoute(mz, na, nb);
            ConnectionState ne = new();
            TpRecord nf = FeedChecks.Read(mz, nd.SourceId);
            if (nf != null)
            {
                Polyline ng = (Polyline)mz.GetObject(na, OpenMode.ForRead);
                // An air feed is described by its first segment. It is 0 when the route has fewer
                // than two vertices.
                double nh = ng.NumberOfVertices > 1 ? ng.GetPoint3dAt(0).DistanceTo(ng.GetPoint3dAt(1)) * (nb.MetersPerUnit ?? 1d) : 0;
                ne.Kind = RouteKind.Air;
                ne.Tp = nf;
                ne.Text = string.Format(Nz.L("NZ_LINE_FEED_AIR"), nf.Name, App.Num(nh, Nz.L("NZ_NUM_FMT_A")));
                return ne;
            }

            ne.Cables = Kl.CableFeeds(my, mz, na).Where(nc.HasTpRecord).ToList();
            if (ne.Cables.Count > 0)
            {
                CircuitFilter2 nl = new CircuitFilter2();
                ne.Kind = RouteKind.Cable;
                // The substation is taken from the first cable feed only.
                ne.Tp = FeedChecks.Read(mz, ne.Cables[0].Item3);
                ne.Text = Nz.L("NZ_LINE_FEED_CABLE") + ne.Tp.Name + Nz.L("NZ_LINE_FEED_CLAMPTO") + string.Join(" i ", ne.Cables.Select(DelegateCache.Instance.HasSpans)) + ".";
                nl.ExitedCables = FeedChecks.ExitCables(my, mz, nd).Keys;
                // Missing circuits are checked only when the route carries more than one.
                List<string> bad = nd.Circuits.Count > 1
                    ? nd.Circuits.Where(nl.IsMissing).Select(DelegateCache.Instance.GetRouteLineName).ToList()
                    : [];
                if (bad.Count > 0)
                    ne.Text += string.Format(Nz.L("NZ_LINE_FEED_MISSING"),
                                             bad.Count > 1 ? Nz.L("NZ_LINE_FEED_MISSING_PL") : Nz.L("NZ_LINE_FEED_MISSING_SG"),
                                             string.Join(", ", bad),
                                             bad.Count > 1 ? Nz.L("NZ_LINE_FEED_MISSING_OUT_PL") : Nz.L("NZ_LINE_FEED_MISSING_OUT_SG")) + ".";
                return ne;
            }

            // Kind is left at its default when neither an air nor a cable feed is found.
            ne.Text = Nz.L("NZ_LINE_FEED_NONE");
            return ne;
        }

        [CommandMethod("NZ_PITANIE", CommandFlags.UsePickSet)]
        public void LineFeed() => ErrorLog.Run(Nz.L("NZ_PITANIE"), RunFeedCommand);
    }
}
