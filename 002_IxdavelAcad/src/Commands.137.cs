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
        /// Drafts are held per Database and dropped when that Database is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<Database,
            Dictionary<string, (List<CableLayout.TpLineRow>, List<string>)>> TpLinesDraft = new();

        /// <summary>
        /// Display names for the LiveDocs entries, using the same keys.
        /// </summary>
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
        /// Matches entities by their DXF start name only.
        /// </summary>
        private static readonly SelectionFilter KerbLineFilter = new SelectionFilter(new[] {
            new TypedValue((int)DxfCode.Start, Str.KerbLineDxfName()) });

        /// <summary>
        /// A zero or negative norm falls back to 0.5 m, so callers never get a non-positive
        /// distance.
        /// </summary>
        internal static double BetweenParallelTrenchesOrDefault() =>
            CableLayout.Reference.Norms.BetweenParallelTrenchesM > 0
                ? CableLayout.Reference.Norms.BetweenParallelTrenchesM : 0.5;

        internal static string BuildReserveNote(Database db,
                                       ProjectSettings settings,
                                       IEnumerable<ObjectId> ids,
                                       int? choice = null)
        {
            // Norm values of zero or below are treated as unset, falling back to 1.0 m and 0.5 m
            // for cramped conditions.
            var norms = CableLayout.Reference.Norms;
            double reserveM = norms.ReserveBetweenTrenchesM > 0
                ? norms.ReserveBetweenTrenchesM : 1.0;
            double crampedM = norms.ReserveBetweenTrenchesCrampedM > 0
                ? norms.ReserveBetweenTrenchesCrampedM : 0.5;
            PairSplit split;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // This first pass uses the full reserve only to produce the preview text shown in
                // the dialog. A null split means there is nothing to lay out, and the caller gets
                // an empty note.
                split = ComputeSplit(db, tr, settings, ids, reserveM);
                tr.Commit();
            }
            if (split == null) return "";
            // An explicit choice skips the dialog. In console mode it defaults to 0, no reserve,
            // so the method returns an empty note without asking.
            int? mode = choice is int matched
                ? matched
                : App.IsConsole
                    ? 0
                    : ChooseOption("Резерв между траншеями — как разместить мастер-план и профиль:", split.Text,
                        "OK, продолжить", new List<(string, int)> {
                        ("Вручную: " + App.Num(reserveM, Str.NumberFormat()) + " м (по нормам ~1 м; меньше — сжать по горизонтали, чистый", 1),
                        ("Вручную: " + App.Num(crampedM, Str.NumberFormat()) + " м (по нормам ~0,5 м; под резерв сожмётся по", 2),
                        ("Без резерва (траншеи впритык).", 0) }, null);
            // Both "no reserve" and a cancelled or null dialog result end here with an empty note.
            if (mode is not (1 or 2))
                return "";
            double spacing;
            string note;
            (spacing, note) = MeasurePairSpacing(split, mode == 1 ? reserveM : crampedM, settings);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // If the rebuild yields null, the preview split from the first pass is kept, so
                // the report is never built from a null split.
                split = ComputeSplit(db, tr, settings, ids, spacing) ?? split;
                tr.Commit();
            }
            return Str.ReserveResultPrefix() + note + Str.GetString53() + BuildSplitReport(db, settings, split, spacing);
        }

        /// <summary>
        /// The block angle is always written. The first matching record type also gets updated,
        /// checked in order: distribution board, feed check, pole, lamp. A feed check stores only
        /// the manual flag, not the angle.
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
            // Topology and project sync run after the commit, so they read the new rotation.
            Topology.SyncAll(db, settings, null, App.Message, App.Message);
            SyncProject(db, settings);
        }

        private void ClearTpRecord()
        {
            ConnectFeederToPole(null);
        }

        internal static string FormatNumber(double value, string format)
        {
            return App.Num(value, format);
        }
    }
}
