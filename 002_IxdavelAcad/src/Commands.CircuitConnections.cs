using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Returns how many assignments were written. The route's spans are refreshed only when
        /// that count is above zero.
        /// </summary>
        internal static int ApplyCircuitSplits(Database my, Transaction mz, ObjectId na, IReadOnlyList<SplitItem> nb, IReadOnlyDictionary<string, int> nc, ProjectSettings nd)
        {
            DatabaseHolderFm ne;
            ne.db = my;
            var nf = 0;
            // Poles are cached by id, so several consumers on one pole all edit the same record,
            // and each pole is written back once after the loop.
            var ng = new Dictionary<ObjectId, PoleRecord>();

            foreach (var ni in nb)
            {
                var nj = new CircuitAssignment();

                // Keys with no assignment or with a circuit below 1 are skipped. An unchanged
                // circuit is rewritten only when the circuit recorded at the object differs.
                if (!nc.TryGetValue(ni.Key, out nj.circuit) ||
                    nj.circuit < 1)
                    continue;
                if (nj.circuit == ni.Circuit && ni.Recorded == ni.Circuit)
                    continue;

                // Key parts are separated by ':'. Part 1 is a handle. A cable key also has a third
                // part, the consumer index on the pole.
                var nk = ni.Key.Split(':');

                switch (ni.Kind)
                {
                    case SplitKind.Consumer:
                        // NumberStyles.None rejects signs and spaces, so "-1" fails here rather
                        // than at the range check.
                        if (nk.Length != 3 || !int.TryParse(nk[2], NumberStyles.None,
                                CultureInfo.InvariantCulture, out var nl))
                            continue;

                        var nn = HandleToObjectId(nk[1], ref ne);

                        if (nn.IsNull)
                            continue;
                        if (!ng.TryGetValue(nn, out var no))
                        {
                            var np = Drawing.ReadPole(mz, nn);

                            if (np == null)
                                continue;
                            ng[nn] = no = np;
                        }

                        // An index outside the pole's consumer list is skipped, so a key made
                        // before the pole lost consumers changes nothing.
                        if (nl < 0 || nl >= no.Consumers.Count)
                            continue;

                        no.Consumers[nl].Circuit = nj.circuit;
                        nf++;
                        continue;

                    case SplitKind.Building:
                    {
                        if (nk.Length != 2)
                            continue;

                        var nq = HandleToObjectId(nk[1], ref ne);

                        if (nq.IsNull)
                            continue;

                        if (DistributionBoard.Read(mz, nq) is not { } nr)
                            continue;

                        nr.Circuit = nj.circuit;
                        DistributionBoard.Write(ne.db, mz, nr, nd);
                        nf++;
                        continue;
                    }

                    case SplitKind.Unmanaged:
                    {
                        if (nk.Length != 2)
                            continue;

                        var ns = HandleToObjectId(nk[1], ref ne);

                        if (ns.IsNull || Drawing.ReadRoute(mz, ns, nd) == null)
                            continue;

                        // The route is re-read first so that only entities that still parse as a
                        // route get rewritten.
                        Drawing.UpdateRouteData(mz, (Polyline)mz.GetObject(ns, OpenMode.ForWrite), nj.WriteCircuitKey);
                        nf++;
                        continue;
                    }

                    case SplitKind.Lighting:
                        // This case ignores the key's handle and always writes to the route passed
                        // in as na.
                        Drawing.UpdateRouteData(mz, (Polyline)mz.GetObject(na, OpenMode.ForWrite), nj.WriteCircuitAlias);
                        nf++;
                        continue;
                }
            }

            // Poles are written only after every item is applied, so a pole is never saved
            // half-updated.
            foreach (var nu in ng.Values)
                Drawing.WritePole(mz, (BlockReference)mz.GetObject(nu.Id, OpenMode.ForWrite), nu);
            if (nf > 0)
                RefreshRouteSpans(ne.db, mz, na, nd);

            return nf;
        }


        [CommandMethod("NZ_CEP_RASPREDELIT", CommandFlags.UsePickSet)]
        public void SplitConnectionsCommand()
        {
            ErrorLog.Run("НЗ_CEP_RASPREDELIT", RunSplitConnections);
        }

        private void RunSplitConnections()
        {
            var my = new LineSplitService();
            var mz = Doc;
            var na = mz.Editor;
            var nb = mz.Database;


            // These dialogs need the interactive UI, so the console run does nothing.
            if (App.IsConsole)
                return;

            var nc = ProjectSettings.Load(nb);

            if (!CheckSettingsComplete(nc))
                return;

            EnsureLabelBlock(nb);

            var nd = PickRouteEntity(mz, nc, true, "Выбери распределительную сеть, потребителей которой нужно разнести по линиям");
            if (nd.IsNull)
                return;

            string ne;
            List<(int, string)> nf;
            List<SplitWindow.Item> ng;
            int ni;
            using (var nj = nb.TransactionManager.StartTransaction())
            {
                var nk = Drawing.ReadRoute(nj, nd, nc);
                // A route with one circuit or fewer has nothing to split across lines, so the
                // command stops before building the split.
                if (nk.Circuits.Count <= 1)
                {
                    Report("Это не распределительная сеть: получателя больше одного только на ветках. В линии разносить нечего.");
                    return;
                }

                my.lines = NetCalc.BuildSplit(nb, nj, nc, nd, out my.items);
                ne = DescribeRouteSource(nb, nj, nd, nc);
                nf = nk.Circuits.Select(DelegateCache.Instance.NumberAndLine).ToList();
                ng = SplitRows(my.lines, my.items, nc.LoadMethod);
                // The read transaction is committed before the modal window opens, so no
                // transaction stays open while the user works. Changes go in a second transaction
                // after OK.
                nj.Commit();
            }
            my.calc = new NetworkCalculator(NetCalc.Reference);

            var nh = new SplitWindow(ne, nf, ng, my.SummarizeSplits, my.SuggestSplit);
            // Cancel or close leaves the drawing untouched.
            if (Modal.Show(nh) != true) return;
            using (var nm = nb.TransactionManager.StartTransaction())
            {
                ni = ApplyCircuitSplits(nb, nm, nd, my.items, nh.Assignment, nc);
                nm.Commit();
            }
            na.UpdateScreen();
            // Zero means every consumer already had its chosen circuit, so nothing was rewritten.
            var nq = ni != 0
                ? "Распределено: " + ni + ". Перерасчет, карты, спецификация и подключения обновятся."
                : "Потребители распределены по уже заданным линиям. Все данные актуальны, перерисовывать нечего.";

            Report(nq);
        }

        [CommandMethod("NZ_CEP_PEREVESTI", CommandFlags.UsePickSet)]
        public void MoveConnectionsCommand()
        {
            ErrorLog.Run("НЗ_CEP_PEREVESTI", RunMoveConnections);
        }

        private void RunMoveConnections()
        {
            var my = new MoveState();
            var mz = Doc;
            var na = mz.Editor;
            var nb = mz.Database;


            if (App.IsConsole)
                return;

            var nc = ProjectSettings.Load(nb);

            if (!CheckSettingsComplete(nc))
                return;

            EnsureLabelBlock(nb);

            var nd = CollectPoles(mz, true);

            if (nd.Count == 0)
            {
                Report("Выбери опоры или распределительные сети, потребителей которых нужно перевесить.");
                return;
            }

            var ne = ObjectId.Null;
            my.names = [];
            var nf = new List<SplitItem>();

            using (var ni = nb.TransactionManager.StartTransaction())
            {
                foreach (var nk in nd)
                {
                    // Poles with no supplying route are skipped. All others must belong to the
                    // same route.
                    if (GetRouteLines(nb, ni, nk.Id, nc, out var nl) == null)
                        continue;

                    if (ne.IsNull)
                        ne = nl;
                    else if (ne != nl)
                    {
                        Report("Выбранные опоры относятся к разным сетям. Перевешивай потребителей одной сети за раз.");
                        return;
                    }
                }

                // Still null means none of the selected objects resolved to a route.
                if (ne.IsNull)
                {
                    Report("Не нашел среди выбранного линейных опор и распределительных сетей снабжающих линий.");
                    return;
                }

                my.names = Drawing.ReadRoute(ni, ne, nc).Circuits.Select(DelegateCache.Instance.NumberAndLineAlt).ToList();
                NetCalc.BuildSplit(nb, ni, nc, ne, out nf);
                ni.Commit();
            }
            my.handles = new HashSet<string>(nd.Select(DelegateCache.Instance.PoleHandle));
            // Only split items tied to the selected pole handles are moved.
            my.mine = nf.Where(my.IsConnected).ToList();

            if (my.mine.Count == 0)
            {
                Report("У выбранных опор нет потребителей: их перевешивать некуда.");
                return;
            }

            // Lists only the poles that actually have items to move, ordered naturally so that "2"
            // comes before "10".
            var ng = string.Join(", ",
                nd.Where(my.HasSplitItem).Select(DelegateCache.Instance.PoleNumber)
                    .OrderBy(DelegateCache.Instance.Identity2, NaturalComparer.Instance));

            var oa = "НЗ_ПЕРЕВЕС";

            var nh = ChooseOption(oa,
                "С опор " + ng + " перевешиваем потребителей: " + my.mine.Count + ".",
                "Перевесить в карту", my.names.Select(DelegateCache.Instance.HasSpans).ToList(), my.BuildSummary);
            if (nh == null) return;
            my.line = nh.Value;
            int nm;
            using (var no = nb.TransactionManager.StartTransaction())
            {
                // Every item in mine maps to the same chosen line. ToDictionary throws if two
                // items share a SplitKey.
                nm = ApplyCircuitSplits(nb, no, ne, my.mine, my.mine.ToDictionary(DelegateCache.Instance.SplitKey, my.LineOf), nc);
                // Runs in the same transaction as the moves, so the circuit change and the route
                // update commit together.
                SetRouteCircuit(no, ne, my.line);
                no.Commit();
            }
            na.UpdateScreen();

            string nn;
            if (nm != 0)
                nn =
                    "Перевешено в «" + my.names.First(my.MatchesLine).Item2 + "» потребителей: " + nm +
                    ". Перерасчет, карты, спецификация и подключения обновятся.";
            else
                nn =
                    "Потребители уже перевешаны. Карта и спецификация актуальны.";

            Report(nn);
        }


        /// <summary>
        /// Same as the full overload, with the cable specs from the dialog discarded.
        /// </summary>
        private static List<(string, int)> SelectTpLines(Database my, ProjectSettings mz, TpRecord na, out bool nb)
        {
            return SelectTpLines(my, mz, na, out nb, out _);
        }

        private static List<(string, int)> SelectTpLines(Database my, ProjectSettings mz, TpRecord na, out bool nb, out List<(string, int)> cableSpecs)
        {
            var nc = new LineSelectionState();
            nc.Settings = mz;
            cableSpecs = [];
            List<string> nd, ne;
            using (var nm = my.TransactionManager.StartTransaction())
            {
                nd = FeedChecks.TakenNames(my, nm, na.Id, nc.Settings).ToList();
                ne = FeedChecks.FreeLineNames(my, nm, na.Id, nc.Settings, 3);
                nm.Commit();
            }

            var nf = NetworkRules.SectionRow(App.Reference);

            // Empty when the reference has no note for circuit 3. Otherwise the two parts are
            // joined with a space and a final period.
            var ng = App.Reference.CircuitNotes.TryGetValue(3, out var nh)
                ? nh.Item1 + " " + nh.Item2 + "."
                : "";

            var ni = CableLayout.Reference.Cables
                .Where(DelegateCache.Instance.IsSingleCoreCable)
                .Select(DelegateCache.Instance.CableSeriesPair)
                .Where(DelegateCache.Instance.HasSpans)
                .ToList();

            // The saved section is preselected only if the current section row offers it.
            // Otherwise the row's first entry is used.
            var nj = new LineFromTpWindow(na.Name, nd, ne, nf, nc.Settings.Section.HasValue && nf.Contains(nc.Settings.Section.Value) ? nc.Settings.Section.Value : nf[0], nc.SpanFor, ng, ni,
                ResolveExitCableMark(nc.Settings), nc.Settings.ExitCableStepUp);
            var nk = Modal.Show(nj) is true;
            nb = nk && nj.CableExit;
            if (nk) cableSpecs = nj.CableSpecs;
            // Null means the dialog was cancelled. CableExit and cableSpecs then stay false and
            // empty.
            return nk ? nj.Lines : null;
        }


        [CommandMethod("NZ_TEKST_STIL")]
        public void TextStyleCommand()
        {
            ErrorLog.Run("НЗ_TEKST_STIL", RunTextStyleUnify);
        }

        private void RunTextStyleUnify()
        {
            var my = Doc;
            var mz = my.Database;
            List<TextUnify.StyleUse> na;
            using (var ne = mz.TransactionManager.StartTransaction())
            {
                na = TextUnify.Survey(mz, ne);
                ne.Commit();
            }

            // Console default is to restyle every style that is not already the target. The
            // interactive path replaces this list with the user's choice.
            var nb = na.Where(DelegateCache.Instance.IsNotTarget).Select(DelegateCache.Instance.StyleObjectId).ToList();

            if (!App.IsConsole)
            {
                var nf = new TextStyleState();
                var ng = na.Select(DelegateCache.Instance.ToStyleRow).ToList();
                nf.Window = new TextStyleWindow(ng, GostStyles.Tss, GostStyles.Proj);
                var nh = Modal.Show(nf.Window);
                if (nh != true)
                    return;

                nb = na.Where(nf.IsChosenUnused).Select(DelegateCache.Instance.StyleObjectIdAlt).ToList();
            }

            int nc;
            int nd;
            using (var ni = mz.TransactionManager.StartTransaction())
            {
                nc = TextUnify.Apply(mz, ni, nb, out nd);
                // Also makes the ensured label style the drawing's current text style, so new
                // texts use it.
                mz.Textstyle = Labels.EnsureTextStyle(ni, mz);
                ni.Commit();
            }

            // Layers are synced only when some text actually changed style.
            if (nc > 0)
                SyncDrawingLayers(mz, ProjectSettings.Load(mz));
            my.Editor.Regen();

            var ns = (nc != 0
                ? "Проставил стиль «" + GostStyles.Tss + "» / «" + GostStyles.Proj + "» у текстов не по ГОСТу: " + nc + "."
                : "У всех текстов уже стиль «" + GostStyles.Tss + "» — ничего не меняю.") +
                     (nd > 0 ? " Стилей шрифтов: " + nd + "." : "") +
                     (nc > 0
                         ? " Подписи снимают ключами (это материал, вы им такой собирали); линии по ТУ перерисовал, если они были."
                         : "");

            Report(ns);
        }

        [CommandMethod("NZ_CVETA")]
        public void LayerColorsCommand()
        {
            ErrorLog.Run("НЗ_CVETA", DelegateCache.Instance.ShowIfInteractive);
        }

        [CommandMethod("NZ_KL_VID")]
        public void CableLookCommand()
        {
            ErrorLog.Run("НЗ_KL_VID", DelegateCache.Instance.RestyleAndRegen);
        }

        [CommandMethod("NZ_PODKLUCHENIYA_LINII", CommandFlags.UsePickSet)]
        public void ConnectionsGrid()
        {
            ErrorLog.Run("НЗ_PODKLUCHENIYA_LINII", RunConnectionsGrid);
        }

        private void RunConnectionsGrid()
        {
            var my = new ConnectionsLoader();
            var mz = Doc;
            var na = mz.Editor;
            my.Db2 = mz.Database;
            my.Settings = ProjectSettings.Load(my.Db2);
            if (!CheckSettingsComplete(my.Settings))
                return;

            my.tpName = null;
            my.line = null;

            // Open-close transaction used only to inspect the pick set. Nothing is written, so it
            // is not committed.
            using (var nd = my.Db2.TransactionManager.StartOpenCloseTransaction())
            {
                var ne = na.SelectImplied();
                if (ne.Status == PromptStatus.OK && ne.Value.Count >= 1)
                {
                    // Only the first preselected object decides the filter.
                    var nf = ne.Value.GetObjectIds()[0];
                    var ng = nd.GetObject(nf, OpenMode.ForRead);
                    // A route label with a line name narrows the grid to that line.
                    if (NzStore.Read(nd, ng) is { } ni &&
                        ni.GetValueOrDefault("vid") == "rv" &&
                        ni.GetValueOrDefault("lname") is { } nh &&
                        (nh.StartsWith("lv:", StringComparison.Ordinal) ||
                         nh.StartsWith("lng:", StringComparison.Ordinal)))
                        my.line = nh.Substring(nh.IndexOf('|') + 5).Split('#')[0];
                    else if (FeedChecks.Read(nd, nf) is { } nj)
                        my.tpName = nj.Name;
                    else
                    {
                        var np = Drawing.ReadPole(nd, nf);

                        // A pole resolves through its route. An object of kind "lin" is itself the
                        // route.
                        var nk = np?.RouteId ?? (NzStore.Kind(nd, ng) == "lin" ? nf : ObjectId.Null);

                        if (!nk.IsNull)
                        {
                            // The grid is narrowed to the TP that feeds that route, if one is
                            // found.
                            var nl = Drawing.FeedingTp(my.Db2, nd, nk, my.Settings);

                            if (!nl.IsNull)
                                my.tpName = FeedChecks.Read(nd, nl)?.Name;
                        }
                    }
                }
            }

            List<ConnectionsWindow.Item> nb;
            using (var nd = my.Db2.TransactionManager.StartTransaction())
            {
                // A line filter wins over a TP filter. With neither, the whole drawing is listed.
                nb = BuildConnectionItems(my.Db2, nd, my.Settings, my.tpName, my.line);
                nd.Commit();
            }

            if (nb.Count == 0)
            {
                Report("В " + (my.line != null ? (object)my.line : my.tpName != null ? (object)("линии " + my.tpName) : (object)"чертеже") +
                  " нет линий сетей, снабжения и пунктов учета. Перевязь перевязи, полоски, выводы ТП и коммерческие щиты в список не входят.");
                return;
            }

            var nc = my.line != null ? "перевязи " + my.line
                : my.tpName != null ? "перевязи ТП " + my.tpName
                : "сетей снабжения и пунктов учета";

            // The console has no window, so it reports only the count.
            if (App.IsConsole)
            {
                App.Message("Встретил учетных точек на " + nc + ": " + nb.Count + ".");
                return;
            }

            Modal.Show(new ConnectionsWindow(nc, nb, my.LoadConnections));
        }
    }
}
