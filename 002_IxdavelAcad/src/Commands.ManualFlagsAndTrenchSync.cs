using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The load table of the test substation and the index of its anchor row (-1 when missing);
    /// GetNeighborRowText reads the rows around it.
    /// </summary>
    private struct NeighborRows
    {
        public Ui.Dialogs.ReportBlock t;

        public int k;
    }

    /// <summary>The test substation inserted by RunSubstationReport.</summary>
    private sealed class ReportState3
    {
        public ObjectId TransformerId;

        /// <summary>A calculated substation is the test one when its id is the inserted block's handle.</summary>
        internal bool IsTransformer(SubstationResult substation) => substation.Id == CableLayout.HandleOf(TransformerId);

        internal bool IsTransformerById(SubstationResult substation) => substation.Id == CableLayout.HandleOf(TransformerId);
    }

    /// <summary>The drawing and settings of the trench-span diagnostic (ExportSpanReport).</summary>
    private struct DbSettingsState
    {
        public Database db;

        public ProjectSettings s;
    }

    /// <summary>A field of a property-card row (Props.Row); null when the row lacks it.</summary>
    internal static object GetDictionaryValue(Dictionary<string, object> row, string key) =>
        row != null && row.TryGetValue(key, out object value) ? value : null;

    /// <summary>The editor kind of a property-card row (the key Props.Row stores the editor under).</summary>
    internal static string DescribeChunkState(Dictionary<string, object> row) =>
        GetDictionaryValue(row, global::App.Text.StringTable.Nw()) as string ?? "";

    /// <summary>The drawing the library blocks are exploded from (Commands.DynamicBlockExplode.cs, Commands.KtpLibraryBuild.cs).</summary>
    private struct DatabaseContext2
    {
        public Database db;
    }

    /// <summary>The transaction the library blocks are read and exploded in (Commands.DynamicBlockExplode.cs, Commands.KtpLibraryBuild.cs).</summary>
    private struct TransactionContext2
    {
        public Transaction tr;
    }

    /// <summary>The block table of that drawing (Commands.DynamicBlockExplode.cs, Commands.KtpLibraryBuild.cs).</summary>
    private struct BlockTableHolder
    {
        public BlockTable bt;
    }

    // DatabaseSlot (the drawing whose pole labels are listed) stands in Commands.PolesAtNodesHelpers.cs.

    /// <summary>
    /// The first reference in model space to the block definition <paramref name="name"/>; a
    /// dynamic block's anonymous references count as references to it. Throws when the drawing
    /// has no such block or no reference to it.
    /// </summary>
    private static BlockReference FindBlockReferenceByName(string name, ref TransactionContext2 txContext, ref BlockTableHolder blocks)
    {
        var tr = txContext.tr;
        if (!blocks.bt.Has(name))
            throw new System.InvalidOperationException(name);
        var definitionId = blocks.bt[name];
        var modelSpace = (BlockTableRecord)tr.GetObject(blocks.bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
        foreach (ObjectId id in modelSpace)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br
                && (br.BlockTableRecord == definitionId || br.DynamicBlockTableRecord == definitionId))
                return br;
        }
        throw new System.InvalidOperationException(name);
    }

    /// <summary>A number of the library-sheet report (Commands.KtpLibraryBuild.cs) in the plug-in's number format.</summary>
    private static string FormatDecimal(double value) => App.Num(value);

    /// <summary>The lamp brackets by key (Lighting.Brackets), handed to DescribeBracket.</summary>
    private struct BracketHolder
    {
        public Dictionary<string, Lighting.Bracket> br;
    }

    /// <summary>The read transaction of the object dump (Commands.DrawingSummaryDiag.cs), handed to BuildAssetLabel.</summary>
    private struct OpenCloseTransactionHolder
    {
        public Transaction tr;
    }

    /// <summary>
    /// Sets or clears the "picked by hand" flags (section, device) of the cable lines among the
    /// selected objects, so that mass selection leaves them as they are. A null flag is asked
    /// for; with both null one choice sets or clears both. Returns null when the selection holds
    /// no cable line (the caller goes on with its own handling), an empty string when nothing was
    /// chosen, else the report of what was changed.
    /// </summary>
    internal static string SetManualFlags(Database db, ProjectSettings s, ObjectId[] ids, bool? section, bool? feeder)
    {
        List<KlLineRecord> lines;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            lines = ids.Select(id => CableLayout.ReadLine(tr, id)).Where(l => l != null).ToList();
            tr.Commit();
        }
        if (lines.Count == 0) return null;
        if (section == null || feeder == null)
        {
            var options = new List<(string, int)>
            {
                ("Сечение и аппарат — вручную", 0),
                ("Только сечение — вручную", 1),
                ("Только аппарат — вручную", 2),
                ("Снять ручные метки", 3),
            };
            int? pick = ChooseOption("Ручной подбор", "Линий выбрано: " + lines.Count + ". Что отметить?", "Отметить", options, null);
            if (pick == null) return "";
            section ??= pick == 0 || pick == 1;
            feeder ??= pick == 0 || pick == 2;
        }
        var changed = new List<string>();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (KlLineRecord l in lines)
            {
                var live = CableLayout.ReadLine(tr, l.Id);
                if (live == null || (live.SectionManual == section.Value && live.FeederManual == feeder.Value)) continue;
                live.SectionManual = section.Value;
                live.FeederManual = feeder.Value;
                CableLayout.WriteLine(tr, live);
                changed.Add(live.Name);
            }
            tr.Commit();
        }
        return changed.Count == 0 ? ""
            : "Ручные метки (сечение: " + (section.Value ? "да" : "нет") + ", аппарат: " + (feeder.Value ? "да" : "нет") + "): " + string.Join(", ", changed) + ".";
    }

    /// <summary>
    /// Sync step: the cable layout of every trench keeps pins only for its own live cables. A
    /// trench holding a pin of an erased line or of a line that left it is written again, which
    /// stores its pins for members only. Returns the number of trenches rewritten.
    /// </summary>
    internal static int NormalizeFormulaLayout(Database db, Transaction tr, ProjectSettings s)
    {
        int n = 0;
        foreach (TrenchRecord t in CableLayout.AllTrenches(db, tr, s))
        {
            if (!t.Pins.Keys.Any(k => k.IsErased || !t.Members.Contains(k))) continue;
            TrenchRecord live = CableLayout.ReadTrench(tr, t.Id);
            if (live == null) continue;
            CableLayout.WriteTrench(tr, live, false);
            n++;
        }
        return n;
    }

    /// <summary>
    /// Sync step: every trench lists as members only the lines still in the drawing. A trench
    /// whose stored list names handles that no longer resolve, repeats one, or names an erased
    /// line is written again, which stores its live members only. Returns the number of trenches
    /// rewritten.
    /// </summary>
    internal static int AssignKlLines(Database db, Transaction tr, ProjectSettings s)
    {
        int n = 0;
        foreach (TrenchRecord t in CableLayout.AllTrenches(db, tr, s))
        {
            if (t.Recorded <= t.Members.Count && !t.Members.Any(m => m.IsErased)) continue;
            TrenchRecord live = CableLayout.ReadTrench(tr, t.Id);
            if (live == null) continue;
            CableLayout.WriteTrench(tr, live, false);
            n++;
        }
        return n;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>An id that still stands for a live object (SortedHandleLabels, Commands.VliSelfTestRouteSummaries.cs).</summary>
        internal bool IsObjectLive3(ObjectId id) => !id.IsNull && !id.IsErased;

        /// <summary>An id that still stands for a live object (JoinDistinctLayers, Commands.VliSelfTestRouteSummaries.cs).</summary>
        internal bool IsObjectLiveB(ObjectId id) => !id.IsNull && !id.IsErased;

        /// <summary>The text itself, the sort key of SortedHandleLabels.</summary>
        internal string PassThroughTextB2(string text) => text;

        /// <summary>An entity's layer and colour index, the description JoinDistinctLayers collapses.</summary>
        internal string DescribeEntityColor(Autodesk.AutoCAD.DatabaseServices.Entity entity) =>
            entity.Layer + ":" + entity.ColorIndex.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Recalculates the drawing with <paramref name="settings"/> and returns the result of the
    /// line named like <paramref name="line"/> (null when it has none) and the substation that
    /// feeds it.
    /// </summary>
    private static CalcResult CalculateLine(Database db, Transaction tr, CalcInput line, ProjectSettings settings, out SubstationResult substation)
    {
        var result = NetCalc.CalculateAll(db, tr, settings).FirstOrDefault(r => r.LineName == line.LineName);
        substation = result == null ? null : NetCalc.Substations.FirstOrDefault(x => x.Lines.Any(l => l.Name == result.LineName));
        return result;
    }
}
