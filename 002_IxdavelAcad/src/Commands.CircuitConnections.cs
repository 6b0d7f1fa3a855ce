/*
 * Provides commands that reassign the consumers, boards and routes of one distribution network to
 * circuits, along with a line-picking dialog for a TP, text-style unification and a connections
 * list. The split and move commands both read the route and its split items in one transaction and
 * let the user choose in a modal window or an option prompt. They then call ApplyCircuitSplits in
 * a second transaction, which writes each changed item and refreshes the route spans if anything
 * was written. Each command entry point runs its worker through ErrorLog.Run, and most workers
 * stop early when project settings are incomplete.
 */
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
        /// Looks up each item's new circuit by its key, splits the key on ':' and dispatches on
        /// Kind, with the target handle at index 1. It returns how many objects were changed. Poles
        /// are cached by id, so several consumers on one pole edit a single loaded record that is
        /// written once after the loop. For example, keys with handle 1A and indexes 0 and 2 load
        /// pole 1A once and count as 2 writes.
        /// </summary>
        internal static int ApplyCircuitSplits(Database db, Transaction tr, ObjectId routeId, IReadOnlyList<SplitItem> items, IReadOnlyDictionary<string, int> circuitByKey, ProjectSettings settings)
        {
            // Declared without new and then filled field by field, so this is a value type. It is
            // passed by ref to each HandleToObjectId call, and its db is reused for the board
            // write and the span refresh.
            DatabaseHolderFm dbHolder;
            dbHolder.db = db;
            var written = 0;
            var poles = new Dictionary<ObjectId, PoleRecord>();

            foreach (var item in items)
            {
                var assignment = new CircuitAssignment();

                // Keys with no assignment or with a circuit below 1 are skipped. An unchanged
                // circuit is rewritten only when the circuit recorded at the object differs.
                if (!circuitByKey.TryGetValue(item.Key, out assignment.circuit) ||
                    assignment.circuit < 1)
                    continue;
                // For example, with item.Circuit 2 and an assigned circuit of 2, the item is
                // written when Recorded is 1 and skipped when Recorded is 2.
                if (assignment.circuit == item.Circuit && item.Recorded == item.Circuit)
                    continue;

                var keyParts = item.Key.Split(':');

                switch (item.Kind)
                {
                    case SplitKind.Consumer:
                        // A consumer key needs exactly three parts. NumberStyles.None rejects
                        // signs and spaces, so "-1" fails here rather than at the range check
                        // below.
                        if (keyParts.Length != 3 || !int.TryParse(keyParts[2], NumberStyles.None,
                                CultureInfo.InvariantCulture, out var consumerIndex))
                            continue;

                        var poleId = HandleToObjectId(keyParts[1], ref dbHolder);

                        if (poleId.IsNull)
                            continue;
                        // A pole is read once per call and reused for later consumers. A pole that
                        // cannot be read skips only the current item.
                        if (!poles.TryGetValue(poleId, out var pole))
                        {
                            var loadedPole = Drawing.ReadPole(tr, poleId);

                            if (loadedPole == null)
                                continue;
                            poles[poleId] = pole = loadedPole;
                        }

                        // A pole with 3 consumers accepts indexes 0 to 2 only.
                        if (consumerIndex < 0 || consumerIndex >= pole.Consumers.Count)
                            continue;

                        // This changes only the cached record. It reaches the drawing when the
                        // poles are written after the loop.
                        pole.Consumers[consumerIndex].Circuit = assignment.circuit;
                        written++;
                        continue;

                    case SplitKind.Building:
                    {
                        if (keyParts.Length != 2)
                            continue;

                        var boardId = HandleToObjectId(keyParts[1], ref dbHolder);

                        if (boardId.IsNull)
                            continue;

                        // A handle that does not resolve to a board skips the item. A board that
                        // does resolve is written at once, with the project settings.
                        if (DistributionBoard.Read(tr, boardId) is not { } board)
                            continue;

                        board.Circuit = assignment.circuit;
                        DistributionBoard.Write(dbHolder.db, tr, board, settings);
                        written++;
                        continue;
                    }

                    case SplitKind.Unmanaged:
                    {
                        if (keyParts.Length != 2)
                            continue;

                        var unmanagedRouteId = HandleToObjectId(keyParts[1], ref dbHolder);

                        // The handle must read as a route under the current settings before it is
                        // opened for write and its data updated.
                        if (unmanagedRouteId.IsNull || Drawing.ReadRoute(tr, unmanagedRouteId, settings) == null)
                            continue;

                        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(unmanagedRouteId, OpenMode.ForWrite), assignment.WriteCircuitKey);
                        written++;
                        continue;
                    }

                    case SplitKind.Lighting:
                        // This case ignores the key's handle and always writes to the route passed
                        // in as routeId.
                        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite), assignment.WriteCircuitAlias);
                        written++;
                        continue;
                }
            }

            // Every pole loaded during the loop is written back from its cached record, in the
            // same transaction.
            foreach (var pole in poles.Values)
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
            // Spans are refreshed only when at least one object changed, so a no-op run leaves the
            // route untouched.
            if (written > 0)
                RefreshRouteSpans(dbHolder.db, tr, routeId, settings);

            return written;
        }


        [CommandMethod("NZ_CEP_RASPREDELIT", CommandFlags.UsePickSet)]
        public void SplitConnectionsCommand()
        {
            ErrorLog.Run("НЗ_CEP_RASPREDELIT", RunSplitConnections);
        }

        /// <summary>
        /// Checks the settings, picks a route and builds its split items and window rows in a read
        /// transaction. It then shows the split window and applies the user's key-to-circuit map in
        /// a new transaction.
        /// </summary>
        private void RunSplitConnections()
        {
            var split = new LineSplitService();
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;


            if (App.IsConsole)
                return;

            var settings = ProjectSettings.Load(db);

            if (!CheckSettingsComplete(settings))
                return;

            EnsureLabelBlock(db);

            var routeId = PickRouteEntity(doc, settings, true, "Выбери распределительную сеть, потребителей которой нужно разнести по линиям");
            if (routeId.IsNull)
                return;

            string sourceText;
            List<(int, string)> circuits;
            List<SplitWindow.Item> rows;
            int applied;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var route = Drawing.ReadRoute(tr, routeId, settings);
                // A route with at most one circuit has nothing to distribute. Returning here
                // disposes the transaction without committing it.
                if (route.Circuits.Count <= 1)
                {
                    Report("Это не распределительная сеть: получателя больше одного только на ветках. В линии разносить нечего.");
                    return;
                }

                // The lines and items stay in split because the window receives split's
                // SummarizeSplits and SuggestSplit as callbacks.
                split.lines = NetCalc.BuildSplit(db, tr, settings, routeId, out split.items);
                sourceText = DescribeRouteSource(db, tr, routeId, settings);
                circuits = route.Circuits.Select(DelegateCache.Instance.NumberAndLine).ToList();
                rows = SplitRows(split.lines, split.items, settings.LoadMethod);
                tr.Commit();
            }
            // The calculator is assigned before the window that receives split's callbacks is
            // created.
            split.calc = new NetworkCalculator(NetCalc.Reference);

            var window = new SplitWindow(sourceText, circuits, rows, split.SummarizeSplits, split.SuggestSplit);
            // A cancelled or closed window leaves the drawing unchanged.
            if (Modal.Show(window) != true) return;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                applied = ApplyCircuitSplits(db, tr, routeId, split.items, window.Assignment, settings);
                tr.Commit();
            }
            ed.UpdateScreen();
            // An applied count of zero means every item already carried its chosen circuit.
            var message = applied != 0
                ? "Распределено: " + applied + ". Перерасчет, карты, спецификация и подключения обновятся."
                : "Потребители распределены по уже заданным линиям. Все данные актуальны, перерисовывать нечего.";

            Report(message);
        }

        [CommandMethod("NZ_CEP_PEREVESTI", CommandFlags.UsePickSet)]
        public void MoveConnectionsCommand()
        {
            ErrorLog.Run("НЗ_CEP_PEREVESTI", RunMoveConnections);
        }

        /// <summary>
        /// Collects the selected poles, requires all of them to belong to one route, and lets the
        /// user pick a target circuit. It then moves every split item of those poles to that
        /// circuit and sets the route's circuit to it.
        /// </summary>
        private void RunMoveConnections()
        {
            var move = new MoveState();
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;


            if (App.IsConsole)
                return;

            var settings = ProjectSettings.Load(db);

            if (!CheckSettingsComplete(settings))
                return;

            EnsureLabelBlock(db);

            var poles = CollectPoles(doc, true);

            if (poles.Count == 0)
            {
                Report("Выбери опоры или распределительные сети, потребителей которых нужно перевесить.");
                return;
            }

            var routeId = ObjectId.Null;
            move.names = [];
            var items = new List<SplitItem>();

            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (var pole in poles)
                {
                    // Poles for which GetRouteLines returns null are ignored. The first route
                    // found fixes routeId, and any different route aborts the whole command.
                    if (GetRouteLines(db, tr, pole.Id, settings, out var poleRouteId) == null)
                        continue;

                    if (routeId.IsNull)
                        routeId = poleRouteId;
                    else if (routeId != poleRouteId)
                    {
                        Report("Выбранные опоры относятся к разным сетям. Перевешивай потребителей одной сети за раз.");
                        return;
                    }
                }

                // None of the selected poles resolved to a route.
                if (routeId.IsNull)
                {
                    Report("Не нашел среди выбранного линейных опор и распределительных сетей снабжающих линий.");
                    return;
                }

                move.names = Drawing.ReadRoute(tr, routeId, settings).Circuits.Select(DelegateCache.Instance.NumberAndLineAlt).ToList();
                // Only the out items are used here; the returned lines are discarded.
                NetCalc.BuildSplit(db, tr, settings, routeId, out items);
                tr.Commit();
            }
            // The handles of the selected poles are stored in move before move.IsConnected filters
            // the items.
            move.handles = new HashSet<string>(poles.Select(DelegateCache.Instance.PoleHandle));
            move.mine = items.Where(move.IsConnected).ToList();

            if (move.mine.Count == 0)
            {
                Report("У выбранных опор нет потребителей: их перевешивать некуда.");
                return;
            }

            // Only poles that own at least one filtered item are listed, and their numbers are
            // sorted with the natural comparer.
            var poleNumbers = string.Join(", ",
                poles.Where(move.HasSplitItem).Select(DelegateCache.Instance.PoleNumber)
                    .OrderBy(DelegateCache.Instance.Identity2, NaturalComparer.Instance));

            var oa = "НЗ_ПЕРЕВЕС";

            var chosen = ChooseOption(oa,
                "С опор " + poleNumbers + " перевешиваем потребителей: " + move.mine.Count + ".",
                "Перевесить в карту", move.names.Select(DelegateCache.Instance.HasSpans).ToList(), move.BuildSummary);
            // A null choice means the prompt was cancelled.
            if (chosen == null) return;
            move.line = chosen.Value;
            int moved;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Every filtered item maps to the circuit from move.LineOf. SetRouteCircuit runs
                // in the same transaction, so the route's circuit and the item writes are
                // committed together.
                moved = ApplyCircuitSplits(db, tr, routeId, move.mine, move.mine.ToDictionary(DelegateCache.Instance.SplitKey, move.LineOf), settings);
                SetRouteCircuit(tr, routeId, move.line);
                tr.Commit();
            }
            ed.UpdateScreen();

            string message;
            if (moved != 0)
                message =
                    "Перевешено в «" + move.names.First(move.MatchesLine).Item2 + "» потребителей: " + moved +
                    ". Перерасчет, карты, спецификация и подключения обновятся.";
            else
                message =
                    "Потребители уже перевешаны. Карта и спецификация актуальны.";

            Report(message);
        }


        /// <summary>
        /// Does the same as the overload below and discards the cable specs.
        /// </summary>
        private static List<(string, int)> SelectTpLines(Database db, ProjectSettings settings, TpRecord tp, out bool cableExit)
        {
            return SelectTpLines(db, settings, tp, out cableExit, out _);
        }

        /// <summary>
        /// Reads the taken and free line names for the TP in one short transaction, builds the
        /// section list, circuit note and single-core cable series, and shows the dialog. On cancel
        /// it returns null, with cableExit false and cableSpecs empty.
        /// </summary>
        private static List<(string, int)> SelectTpLines(Database db, ProjectSettings settings, TpRecord tp, out bool cableExit, out List<(string, int)> cableSpecs)
        {
            var selection = new LineSelectionState();
            selection.Settings = settings;
            cableSpecs = [];
            List<string> takenNames, freeNames;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                takenNames = FeedChecks.TakenNames(db, tr, tp.Id, selection.Settings).ToList();
                freeNames = FeedChecks.FreeLineNames(db, tr, tp.Id, selection.Settings, 3);
                tr.Commit();
            }

            var sections = NetworkRules.SectionRow(App.Reference);

            // If the reference has no note for key 3, the dialog gets an empty note.
            var circuitNote = App.Reference.CircuitNotes.TryGetValue(3, out var noteParts)
                ? noteParts.Item1 + " " + noteParts.Item2 + "."
                : "";

            var cableSeries = CableLayout.Reference.Cables
                .Where(DelegateCache.Instance.IsSingleCoreCable)
                .Select(DelegateCache.Instance.CableSeriesPair)
                .Where(DelegateCache.Instance.HasSpans)
                .ToList();

            // The initial section is the settings' section if the reference list contains it, and
            // otherwise the first entry. This relies on the list having at least one entry.
            var window = new LineFromTpWindow(tp.Name, takenNames, freeNames, sections, selection.Settings.Section.HasValue && sections.Contains(selection.Settings.Section.Value) ? selection.Settings.Section.Value : sections[0], selection.SpanFor, circuitNote, cableSeries,
                ResolveExitCableMark(selection.Settings), selection.Settings.ExitCableStepUp);
            // A null dialog result counts as not accepted.
            var accepted = Modal.Show(window) is true;
            cableExit = accepted && window.CableExit;
            if (accepted) cableSpecs = window.CableSpecs;
            return accepted ? window.Lines : null;
        }


        [CommandMethod("NZ_TEKST_STIL")]
        public void TextStyleCommand()
        {
            ErrorLog.Run("НЗ_TEKST_STIL", RunTextStyleUnify);
        }

        /// <summary>
        /// Surveys text style use and by default targets every style that is not a target style,
        /// which is the list used in console mode. Interactively the list is replaced by the styles
        /// the user chose in the window.
        /// </summary>
        private void RunTextStyleUnify()
        {
            var doc = Doc;
            var db = doc.Database;
            List<TextUnify.StyleUse> styleUses;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                styleUses = TextUnify.Survey(db, tr);
                tr.Commit();
            }

            var styleIds = styleUses.Where(DelegateCache.Instance.IsNotTarget).Select(DelegateCache.Instance.StyleObjectId).ToList();

            if (!App.IsConsole)
            {
                var styleState = new TextStyleState();
                var rows = styleUses.Select(DelegateCache.Instance.ToStyleRow).ToList();
                styleState.Window = new TextStyleWindow(rows, GostStyles.Tss, GostStyles.Proj);
                var dialogResult = Modal.Show(styleState.Window);
                if (dialogResult != true)
                    return;

                styleIds = styleUses.Where(styleState.IsChosenUnused).Select(DelegateCache.Instance.StyleObjectIdAlt).ToList();
            }

            int changed;
            int skipped;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                changed = TextUnify.Apply(db, tr, styleIds, out skipped);
                // After the texts are changed, the style returned by Labels.EnsureTextStyle
                // becomes the drawing's current text style, within the same transaction.
                db.Textstyle = Labels.EnsureTextStyle(tr, db);
                tr.Commit();
            }

            // Layers are synchronized only when texts changed, but the editor regenerates every
            // time.
            if (changed > 0)
                SyncDrawingLayers(db, ProjectSettings.Load(db));
            doc.Editor.Regen();

            // The message is built from three parts: the changed count or "nothing to change", the
            // skipped count when above zero, and a note added only when something changed.
            var message = (changed != 0
                ? "Проставил стиль «" + GostStyles.Tss + "» / «" + GostStyles.Proj + "» у текстов не по ГОСТу: " + changed + "."
                : "У всех текстов уже стиль «" + GostStyles.Tss + "» — ничего не меняю.") +
                     (skipped > 0 ? " Стилей шрифтов: " + skipped + "." : "") +
                     (changed > 0
                         ? " Подписи снимают ключами (это материал, вы им такой собирали); линии по ТУ перерисовал, если они были."
                         : "");

            Report(message);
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

        /// <summary>
        /// Sets the list's scope from the first preselected object: a line name taken from its
        /// stored data, the name of a picked TP, or the TP feeding a picked pole's route. If none
        /// applies, the whole drawing is used. It then builds the items and shows the connections
        /// window.
        /// </summary>
        private void RunConnectionsGrid()
        {
            var loader = new ConnectionsLoader();
            var doc = Doc;
            var ed = doc.Editor;
            loader.Db2 = doc.Database;
            loader.Settings = ProjectSettings.Load(loader.Db2);
            if (!CheckSettingsComplete(loader.Settings))
                return;

            loader.tpName = null;
            loader.line = null;

            // An open-close transaction is used only for reading and is never committed.
            using (var tr = loader.Db2.TransactionManager.StartOpenCloseTransaction())
            {
                var implied = ed.SelectImplied();
                if (implied.Status == PromptStatus.OK && implied.Value.Count >= 1)
                {
                    var pickedId = implied.Value.GetObjectIds()[0];
                    var picked = tr.GetObject(pickedId, OpenMode.ForRead);
                    // The line name is cut 5 characters past the first '|' and ends at the first
                    // '#'. For example, "lv:a|1234Name#2" gives "Name". With no '|', IndexOf
                    // returns -1 and the cut starts at index 4.
                    if (NzStore.Read(tr, picked) is { } data &&
                        data.GetValueOrDefault("vid") == "rv" &&
                        data.GetValueOrDefault("lname") is { } lineName &&
                        (lineName.StartsWith("lv:", StringComparison.Ordinal) ||
                         lineName.StartsWith("lng:", StringComparison.Ordinal)))
                        loader.line = lineName.Substring(lineName.IndexOf('|') + 5).Split('#')[0];
                    else if (FeedChecks.Read(tr, pickedId) is { } tp)
                        loader.tpName = tp.Name;
                    else
                    {
                        var pole = Drawing.ReadPole(tr, pickedId);

                        // The route comes from the picked pole or, failing that, from the picked
                        // object itself when its stored kind is "lin".
                        var routeId = pole?.RouteId ?? (NzStore.Kind(tr, picked) == "lin" ? pickedId : ObjectId.Null);

                        if (!routeId.IsNull)
                        {
                            // A null TP id leaves tpName null, so the list then covers the whole
                            // drawing.
                            var tpId = Drawing.FeedingTp(loader.Db2, tr, routeId, loader.Settings);

                            if (!tpId.IsNull)
                                loader.tpName = FeedChecks.Read(tr, tpId)?.Name;
                        }
                    }
                }
            }

            List<ConnectionsWindow.Item> items;
            using (var tr = loader.Db2.TransactionManager.StartTransaction())
            {
                // A null line and tpName together select every network.
                items = BuildConnectionItems(loader.Db2, tr, loader.Settings, loader.tpName, loader.line);
                tr.Commit();
            }

            if (items.Count == 0)
            {
                // The message names the line if one was found, otherwise the TP, and otherwise the
                // drawing.
                Report("В " + (loader.line != null ? loader.line : loader.tpName != null ? "линии " + loader.tpName : (object)"чертеже") +
                  " нет линий сетей, снабжения и пунктов учета. Перевязь перевязи, полоски, выводы ТП и коммерческие щиты в список не входят.");
                return;
            }

            var scope = loader.line != null ? "перевязи " + loader.line
                : loader.tpName != null ? "перевязи ТП " + loader.tpName
                : "сетей снабжения и пунктов учета";

            // In console mode only the item count is printed and no window is opened.
            if (App.IsConsole)
            {
                App.Message("Встретил учетных точек на " + scope + ": " + items.Count + ".");
                return;
            }

            // The window receives loader.LoadConnections as its callback, and loader keeps the
            // database and settings used above.
            Modal.Show(new ConnectionsWindow(scope, items, loader.LoadConnections));
        }
    }
}
