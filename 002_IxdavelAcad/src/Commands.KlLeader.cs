/*
 * Adds to Commands an AutoCAD command that places leader labels on catalogued drawing objects and
 * a command that rotates a symbol block. It also holds static lookup tables, static state and
 * helpers used by other parts of the class. Label placement loads the project settings and reads
 * the label catalog in a short transaction. It then either creates every label in one batch
 * transaction or lets the user place labels one at a time through LabelPickJig, and ends by
 * syncing label masks. BuildReserveNote works out a spacing reserve between paired trenches from
 * norms and a user choice, and returns a report string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Str = App.Text.StringTable;
namespace Ixdavel.Acad
{
    public partial class Commands
    {

        /// <summary>
        /// Because of UsePickSet, objects selected before the command starts reach
        /// RunLabelPlacement through SelectImplied. Any exception handling is left to ErrorLog.Run.
        /// </summary>
        [CommandMethod("NZ_KL_VYNOSKA", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public void KlLeader()
        {
            ErrorLog.Run("KlLeader", RunLabelPlacement);
        }

        static readonly string[] SpecPreviewHead = new[] {
            "Обозна", "Наименование типового проекта", "Обозна-", "Масса,", "Расход",
            "Примеча-", "Коды" };

        /// <summary>Сноски листов. </summary>
        internal static string LastReserveNote = "";
        internal static string LastTogetherNote = "";

        private static readonly string[] KtpLineBase = new[] {
            Str.KtpLineHead(), Str.KtpColumn1(), Str.KtpColumn2(), Str.KtpColumn3(), Str.KtpColumn4(),
            Str.KtpLineTail() };
        private static readonly string[] KtpInputBase = new[] {
            Str.KtpInputHead(), Str.KtpColumn1(), Str.KtpColumn2(), Str.KtpColumn3(), Str.KtpColumn4(),
            Str.KtpInputTail() };
        private static string LuxSnapshot = "";

        /// <summary>
        /// Maps a key to a builder that makes a DocTable from the database, an open transaction and
        /// the settings. Keys are compared ordinally, so they must match exactly. LiveNames below
        /// has the same eight keys.
        /// </summary>
        internal static readonly Dictionary<string, Func<Database, Transaction,
            ProjectSettings, DocTable>> LiveDocs = new(StringComparer.Ordinal)
        {
            ["Кабоз”Рж’"] = CableLayout.Journal,
            ["Кпг”Рж’"] = CrossingMarks.Table,
            ["Рабочие”Рж’"] = CrossingMarks.WorksAll,
            ["Трубоз”Рж’"] = CableLayout.Pipes,
            ["Траншоз”Рж’"] = CableLayout.Trenches,
            ["Них”Рж’"] = BuildPoleTable,
            ["Неы”Рж’"] = BuildCableTable,
            ["Коо”Рж’"] = BuildDocTable,
        };

        private static readonly Dictionary<nint, HashSet<string>> HandTold = new();
        internal static string LastBusNote = "";
        private static string _p183Before = "";
        private static readonly Dictionary<nint, HashSet<string>> StaleTold = new();

        internal static readonly (string, string)[] Ru04Blocks = new[] {
            (Str.Ru04Key1(), Str.Ru04Name1()),
            (Str.Ru04Key2(), Str.Ru04Name2()),
            (Str.Ru04Key3(), Str.Ru04Name3()),
            (Str.Ru04Key4(), Str.Ru04Name4()),
            (Str.Ru04Key5(), Str.Ru04Name5()),
            (Str.Ru04Key6(), Str.Ru04Name6()),
            (Str.Ru04Key7(), Str.Ru04Name7()) };

        private static readonly StringBuilder UpdLog = new();
        private static readonly List<string> UpdProblems = new();
        private static string _updSpecSig = "";
        private static string _updLongKey = "";
        private static string _updNotesKey = "";
        private static string _updOldKey = "";
        private static List<ObjectId> _updSpecFrames = new();
        private static List<ObjectId> _updLongFrames = new();
        private static List<string> _updSpecSheets = new();

        /// <summary>
        /// Entries are keyed weakly by Database, so a cached draft never keeps a closed drawing's
        /// database alive.
        /// </summary>
        private static readonly ConditionalWeakTable<Database,
            Dictionary<string, (List<CableLayout.TpLineRow>, List<string>)>> TpLinesDraft = new();

        /// <summary>
        /// Each key gives a display title and a builder. Unlike LiveDocs, these builders also take
        /// a string-to-string dictionary of extra parameters.
        /// </summary>
        internal static readonly Dictionary<string, (string, Func<Database, Transaction,
            ProjectSettings, Dictionary<string, string>, DocTable>)> ButtonDocs = new(StringComparer.Ordinal)
        {
            [Str.ButtonKey1()] = (Str.ButtonTitle1(), BuildSpecTable),
            [Str.ButtonKey2()] = (Str.ButtonTitle2(), BuildPoleListTable),
            [Str.ButtonKey3()] = (Str.ButtonTitle3(), DelegateCache.Instance.BuildWiresDocument),
            [Str.ButtonKey4()] = (Str.ButtonTitle4(), DelegateCache.Instance.BuildPolesDocument),
            [Str.ButtonKey5()] = (Str.ButtonTitle5(), DelegateCache.Instance.BuildSagDocument),
            [Str.ButtonKey6()] = (Str.ButtonTitle6(), DelegateCache.Instance.BuildAllWorksDocument),
        };

        private static readonly Dictionary<string, string> LiveNames = new(StringComparer.Ordinal)
        {
            ["Кабоз”Рж’"] = Str.JournalName(),
            ["Кпг”Рж’"] = Str.CrossingTableName(),
            ["Рабочие”Рж’"] = Str.WorksName(),
            ["Трубоз”Рж’"] = Str.PipesName(),
            ["Траншоз”Рж’"] = Str.TrenchesName(),
            ["Них”Рж’"] = Str.PoleTableName(),
            ["Неы”Рж’"] = Str.CableTableName(),
            ["Коо”Рж’"] = Str.DocTableName(),
        };

        private static readonly Dictionary<nint, int> StaleCount = new();

        private static readonly string[] WalkLines = new[] {
            Str.LoadString11268(), Str.WalkLine2(), Str.WalkLine3(), Str.WalkLine4(),
            Str.WalkLine5(), Str.WalkLine6(), Str.WalkLine7(), Str.WalkLine8() };

        /// <summary>
        /// Matches only entities whose DXF entity type (DxfCode.Start) equals the configured name.
        /// </summary>
        private static readonly SelectionFilter KerbLineFilter = new SelectionFilter(new[] {
            new TypedValue((int)DxfCode.Start, Str.KerbLineDxfName()) });

        /// <summary>
        /// A configured value of zero or less counts as unset and gives 0.5 m.
        /// </summary>
        internal static double BetweenParallelTrenchesOrDefault() =>
            CableLayout.Reference.Norms.BetweenParallelTrenchesM > 0
                ? CableLayout.Reference.Norms.BetweenParallelTrenchesM : 0.5;

        /// <summary>
        /// Runs a first split with the full reserve so its text can be shown, resolves a placement
        /// mode, and measures the real spacing for that mode. It then recomputes the split with
        /// that spacing and returns a prefixed report. It returns an empty string when there is no
        /// split or the mode is not 1 or 2.
        /// </summary>
        internal static string BuildReserveNote(Database db,
                                       ProjectSettings settings,
                                       IEnumerable<ObjectId> ids,
                                       int? choice = null)
        {
            var norms = CableLayout.Reference.Norms;
            // Non-positive norms fall back to 1.0 m for the normal reserve and 0.5 m for the
            // cramped one.
            double reserveM = norms.ReserveBetweenTrenchesM > 0
                ? norms.ReserveBetweenTrenchesM : 1.0;
            double crampedM = norms.ReserveBetweenTrenchesCrampedM > 0
                ? norms.ReserveBetweenTrenchesCrampedM : 0.5;
            PairSplit split;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                split = ComputeSplit(db, tr, settings, ids, reserveM);
                tr.Commit();
            }
            if (split == null) return "";
            // An explicit choice always wins. In console mode, with no choice, the result is 0 (no
            // reserve), so the method returns "". Otherwise the dialog decides: option 1 means the
            // normal reserve and option 2 the cramped one.
            int? mode = choice is int matched
                ? matched
                : App.IsConsole
                    ? 0
                    : ChooseOption("Резерв между траншеями — как разместить мастер-план и профиль:", split.Text,
                        "OK, продолжить", new List<(string, int)> {
                        ("Вручную: " + App.Num(reserveM, Str.NumberFormat()) + " м (по нормам ~1 м; меньше — сжать по горизонтали, чистый", 1),
                        ("Вручную: " + App.Num(crampedM, Str.NumberFormat()) + " м (по нормам ~0,5 м; под резерв сожмётся по", 2),
                        ("Без резерва (траншеи впритык).", 0) }, null);
            // Mode 0, a cancelled dialog (null) or any other value leaves the drawing untouched
            // and yields no note.
            if (mode is not (1 or 2))
                return "";
            double spacing;
            string note;
            (spacing, note) = MeasurePairSpacing(split, mode == 1 ? reserveM : crampedM, settings);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // If the recomputation yields null, the first split is kept, so the report always
                // has a split to describe.
                split = ComputeSplit(db, tr, settings, ids, spacing) ?? split;
                tr.Commit();
            }
            return Str.ReserveResultPrefix() + note + Str.GetString53() + BuildSplitReport(db, settings, split, spacing);
        }

        private void RunLabelPlacement()
        {
            var placer = new LabelPlacer();
            var doc = Doc;
            placer.Editor = doc.Editor;
            placer.Database = doc.Database;
            placer.Settings = ProjectSettings.Load(placer.Database);
            // Stops before anything is read or drawn if the drawing's meters-per-unit setting
            // cannot be confirmed.
            if (!EnsureMetersPerUnit(placer.Settings)) return;
            EnsureLabelBlock(placer.Database);
            Dictionary<ObjectId, CableLayout.LabelItem> labels;
            List<LabelPickJig.Candidate> candidates;
            // The catalog and the jig candidates are read in one transaction, which is committed
            // before any prompt or drag starts.
            using (var tr = placer.Database.TransactionManager.StartTransaction())
            {
                labels = CableLayout.LabelCatalog(placer.Database, tr, placer.Settings, null);
                candidates = LabelPickJig.Candidates(tr, labels);
                tr.Commit();
            }
            // With nothing to label, it shows a message and exits. No selection is consulted.
            if (candidates.Count == 0)
            {
                SendCommandToEditor(Str.NoLabelsTitle(), Str.NoLabelsText(), Str.NoLabelsCaption());
                return;
            }
            int count = 0;
            var implied = placer.Editor.SelectImplied();
            // Only preselected ids that exist in the catalog are kept, so labels[id] later always
            // finds its entry.
            placer.picked = implied.Status == PromptStatus.OK
                ? implied.Value.GetObjectIds().Where(labels.ContainsKey).ToList()
                : new List<ObjectId>();
            // Narrows the candidates to the preselected ones and clears the pickfirst set. If none
            // of the preselected objects is a candidate, the full list stays.
            if (placer.picked.Count > 0 && !App.IsConsole)
            {
                var pickedCandidates = candidates.Where(placer.IsPicked).ToList();
                if (pickedCandidates.Count > 0)
                {
                    candidates = pickedCandidates;
                    placer.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
                }
            }
            bool placeAll = false;
            // With a GUI preselection a single drag is offered. Enter, or a None status, switches
            // to placing labels for all picked objects. Any other non-OK status cancels the
            // command, and OK places one label at the hit.
            if (placer.picked.Count > 0 && !App.IsConsole)
            {
                var jig = new LabelPickJig(candidates,
                    $"{Str.PickedPromptStart()}{placer.picked.Count}{Str.PickedPromptEnd()}", placer.Settings);
                var result = placer.Editor.Drag(jig);
                if (jig.Entered || result.Status == PromptStatus.None)
                    placeAll = true;
                else
                {
                    if (result.Status != PromptStatus.OK) return;
                    if (jig.Hit == null)
                        App.Message(Str.MissedLabel());
                    else
                    {
                        placer.PlaceLabelAt(jig.Hit, jig.Tip);
                        count++;
                    }
                }
            }
            // Batch path. In console mode, or after Enter, it creates labels for the preselection
            // or, when that is empty, for every catalog entry that passes BuildSummaryRow.
            if (placeAll || App.IsConsole)
            {
                if (placer.picked.Count == 0)
                    placer.picked = labels.Where(DelegateCache.Instance.BuildSummaryRow).Select(DelegateCache.Instance.EntryKey).ToList();
                using (var tr = placer.Database.TransactionManager.StartTransaction())
                {
                    // Leader boxes are looked up only when the label block is available; otherwise
                    // CreateLabel receives null.
                    var boxes = Labels.BlockAvailable(placer.Database, tr) ? Labels.LeaderBoxes(placer.Database, tr) : null;
                    foreach (var id in placer.picked)
                    {
                        var item = labels[id];
                        Point3d tip;
                        // Tip fallback order: the catalog's known tip, then the midpoint along a
                        // non-empty polyline (length 40 gives the point at distance 20), then a
                        // block's insertion point, and finally the origin.
                        if (item.Tip is Point3d known)
                            tip = known;
                        else if (tr.GetObject(id, OpenMode.ForRead) is Polyline pl && pl.Length > 0)
                            tip = pl.GetPointAtDist(pl.Length / 2);
                        else
                            tip = tr.GetObject(id, OpenMode.ForRead) is BlockReference br ? br.Position : Point3d.Origin;
                        CableLayout.CreateLabel(placer.Database, tr, placer.Settings, id, tip, item, boxes, true, false);
                        count++;
                    }
                    // Masks are synced inside the same transaction, so the new labels and their
                    // masks are committed together.
                    LabelMasks.Sync(placer.Database, tr, placer.Settings);
                    tr.Commit();
                    Report($"{Str.CreatedLabelsStart()}{count}{Str.CreatedLabelsEnd()}");
                }
            }
            else
            {
                // Each OK drag with a hit places one label. A miss shows a message and prompts
                // again. Any non-OK status, such as Esc, ends the loop.
                while (true)
                {
                    var jig = new LabelPickJig(candidates,
                        count == 0 ? Str.FirstPickPrompt() : Str.NextPickPrompt(), placer.Settings);
                    if (placer.Editor.Drag(jig).Status != PromptStatus.OK) break;
                    if (jig.Hit == null)
                        App.Message(Str.MissedLabelRetry());
                    else
                    {
                        placer.PlaceLabelAt(jig.Hit, jig.Tip);
                        count++;
                    }
                }
                // If no label was placed interactively, the mask sync and the summary message are
                // skipped.
                if (count == 0) return;
                using (var tr = placer.Database.TransactionManager.StartTransaction())
                {
                    LabelMasks.Sync(placer.Database, tr, placer.Settings);
                    tr.Commit();
                }
                App.Message($"{Str.PlacedLabelsStart()}{count}{Str.CreatedLabelsEnd()}");
            }
        }

        [CommandMethod("NZ_POVERNUT_ZNAK", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public void TurnSymbol()
        {
            ErrorLog.Run("Поворот знака", DelegateCache.Instance.PickAndRotateBlock);
        }

        /// <summary>
        /// Sets the block's rotation and then records the change in the first matching record type,
        /// tried in this order: distribution board, feed point, pole, lamp. Only one of them is
        /// updated. For the feed-point record only the ManualRotation flag is set. Topology and
        /// project sync run after the commit. If the id is not a BlockReference, the cast throws
        /// and nothing is committed.
        /// </summary>
        internal static void SetSymbolRotation(Database db, ProjectSettings settings, ObjectId id, double rotation)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var block = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                block.Rotation = rotation;
                var vru = DistributionBoard.Read(tr, id);
                if (vru != null)
                {
                    vru.SymbolRotation = rotation;
                    vru.ManualRotation = true;
                    DistributionBoard.Write(db, tr, vru, settings);
                }
                else
                {
                    var tp = FeedChecks.Read(tr, id);
                    if (tp != null)
                    {
                        tp.ManualRotation = true;
                        FeedChecks.Write(db, tr, tp, settings);
                    }
                    else
                    {
                        var pole = PoleLayout.ReadPole(tr, id);
                        if (pole != null)
                        {
                            pole.Rotation = rotation;
                            PoleLayout.Update(db, tr, pole);
                        }
                        else
                        {
                            var lamp = EnOut.Read(tr, id, null);
                            if (lamp != null)
                            {
                                lamp.Rotation = rotation;
                                EnOut.Update(tr, lamp);
                            }
                        }
                    }
                }
                tr.Commit();
            }
            Topology.SyncAll(db, settings, null, App.Message, App.Message);
            SyncProject(db, settings);
        }

        private void ClearTpRecord()
        {
            ConnectFeederToPole(null);
        }

        /// <summary>
        /// Parses the handle as hexadecimal; for example "1A3" gives 419. Returns ObjectId.Null on
        /// a parse failure, an unknown handle, a null id or an erased object. Only state.db is
        /// read.
        /// </summary>
        private static ObjectId HandleToObjectId(string handle, ref DatabaseHolderFm state)
        {
            if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value)
                || !state.db.TryGetObjectId(new Handle(value), out var id) || id.IsNull || id.IsErased)
                return ObjectId.Null;
            return id;
        }

        /// <summary>
        /// A key not found in lineOf never matches. A set lineName requires exact equality.
        /// Otherwise a set tpName requires the line to end with the separator followed by tpName,
        /// and with neither set any mapped line matches.
        /// </summary>
        private static bool IsLineMatch(string key, ref BuildState state)
        {
            if (state.lineOf.TryGetValue(key, out var line))
            {
                if (state.lineName != null)
                    return line == state.lineName;
                return state.tpName == null
                    || line.EndsWith(Str.LineTpSeparator() + state.tpName, StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Returns the text before the first separator, for example "L1" from "L1" + separator +
        /// "T2". If the separator is missing or at index 0, it returns the whole line. An unknown
        /// key gives "".
        /// </summary>
        private static string GetLineBaseName(string key, ref BuildState state)
        {
            if (state.lineOf.TryGetValue(key, out var line))
            {
                int cut = line.IndexOf(Str.LineTpSeparator(), StringComparison.Ordinal);
                if (cut > 0)
                    return line.Substring(0, cut);
                return line;
            }
            return "";
        }

        /// <summary>
        /// Special mode lists the rows for the consumer's SpDegree, and normal mode lists the
        /// shared StpRows. Either way, each row becomes one window option.
        /// </summary>
        private static List<Ui.ConnectionsWindow.Opt> LoadConnectionOptions(
            Ixdavel.Core.Loads.Consumer consumer, ref BuildState state)
        {
            IReadOnlyList<Ixdavel.Core.Loads.TableRow> rows = state.IsSpecial
                ? App.Tables.SpRows(consumer.SpDegree)
                : App.Tables.StpRows;
            return rows.Select(DelegateCache.Instance.ToConnectionOption).ToList();
        }

        /// <summary>
        /// Uses the same IsSpecial switch as LoadConnectionOptions, so the consumer's current row
        /// comes from the same table as the options offered.
        /// </summary>
        private static string GetConsumerRow(Ixdavel.Core.Loads.Consumer consumer, ref BuildState state)
        {
            return state.IsSpecial ? consumer.SpRow : consumer.StpRow;
        }

        internal static string FormatNumber(double value, string format)
        {
            return App.Num(value, format);
        }
    }
}
