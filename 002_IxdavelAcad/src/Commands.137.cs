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
