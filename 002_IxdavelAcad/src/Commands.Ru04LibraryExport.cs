/*
 * Exports a fixed set of library blocks, plus two sample dynamic references, from the active
 * drawing into a new standalone drawing. A first read-only transaction finds each listed block
 * definition, picks the two samples from model space and looks up an optional layer. The target is
 * then filled by wblock cloning, and the samples' IdMapping is kept so their clones can be found
 * later. A second transaction renames the blocks, strips fields and marked attribute text, and
 * tags the samples. The rest of the class is small predicates and selectors, cached once in static
 * delegate fields for LINQ calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each delegate is assigned through ??= on first use and then reused; the fields are
        /// static, so the cache is shared by every instance, and each one binds to a method on
        /// Instance.
        /// </summary>
        public static Func<(ObjectId, string, double), bool> NameMatchPredicate;
        /// <summary>
        /// Binds to the CalcLineName overload that takes the three-part tuple, which is picked from
        /// the delegate type and returns the width.
        /// </summary>
        public static Func<(ObjectId, string, double), double> WidthSelector;
        public static Func<(ObjectId, string, double), bool> OtherNameMatchPredicate;
        public static Func<(ObjectId, string), ObjectId> ObjectIdSelector;
        public static Func<string, bool> TextMatchPredicate;
        public static Func<(string, double), double> AmountSelector;

        /// <summary>Copies the library blocks and two sample references into a new drawing and saves it.</summary>
        internal void ExportBlocks()
        {
            // The whole export runs in one pass; the log collects per-candidate details, counts
            // and the saved path, and is written to disk only after the save.
            var db = Doc.Database;
            var log = new StringBuilder();
            // The environment variable, when set, overrides the default output file under the
            // application root.
            var outPath = Environment.GetEnvironmentVariable("LT_TEST_STATE_PATH")
                          ?? Path.Combine(App.RootDir, "out", "10-kp-core");
            var blockIds = new ObjectIdCollection();
            var samples = new List<(ObjectId, string)>();
            var layerId = ObjectId.Null;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (var (name, _) in Ru04Blocks)
                {
                    // Every library block must already exist in the source drawing, or the export
                    // stops before anything is cloned.
                    if (!bt.Has(name))
                        throw new InvalidOperationException(StringTable.DkQ() + name + StringTable.GK());
                    blockIds.Add(bt[name]);
                }

                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                var candidates = new List<(ObjectId, string, double)>();
                foreach (ObjectId id in ms)
                {
                    // The cheap DXF class-name check skips most entities before any object is
                    // opened.
                    if (id.ObjectClass.DxfName != StringTable.fn())
                        continue;
                    if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br || !br.IsDynamicBlock)
                        continue;
                    // References to an edited dynamic block point at anonymous records, so the
                    // name is read from the dynamic definition and not from the reference's own
                    // block.
                    var dynamicRecord = (BlockTableRecord)tr.GetObject(br.DynamicBlockTableRecord, OpenMode.ForRead);
                    if (dynamicRecord.Name != StringTable.BqP())
                        continue;

                    // A missing property falls back to a fixed table value, so the kind
                    // comparisons further down never see null.
                    var kind = BlockTools.GetPropertyText(br, StringTable.bEC()) ?? StringTable.GetString30();
                    var extents = br.GeometricExtents;
                    // Width is the X span of the geometric extents; for example MinPoint.X 10 and
                    // MaxPoint.X 35 give 25.
                    var width = extents.MaxPoint.X - extents.MinPoint.X;
                    candidates.Add((id, kind, width));

                    var fmt = StringTable.GetString342();
                    log.AppendLine(
                        $"{StringTable.Dkq()}{br.Position.X.ToString(fmt)}{StringTable.GetString149()}{br.Position.Y.ToString(fmt)}" +
                        $"{StringTable.DkR()}{kind}{StringTable.Dkr()}{BlockTools.GetPropertyText(br, StringTable.BRV())}" +
                        $"{StringTable.DkS()}{BlockTools.GetPropertyText(br, StringTable.bEi())}{StringTable.aIY()}{width.ToString(fmt)}");
                }

                // Keeps candidates of one kind and takes the widest; OrderByDescending is stable,
                // so on equal widths the earlier model-space entry wins.
                var widest = candidates
                    .Where(NameMatchPredicate ??= Instance.LabelText)
                    .OrderByDescending(WidthSelector ??= Instance.CalcLineName)
                    .FirstOrDefault();
                // FirstOrDefault on a value tuple returns a default tuple with a null ObjectId
                // when nothing matches, which is why both results are tested with IsNull.
                var other = candidates.FirstOrDefault(OtherNameMatchPredicate ??= Instance.CalcResultOf);
                if (widest.Item1.IsNull || other.Item1.IsNull)
                    throw new InvalidOperationException(StringTable.Dks());

                samples.Add((widest.Item1, StringTable.bEl()));
                samples.Add((other.Item1, StringTable.bEm()));

                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // The layer is optional; when it is absent, layerId stays null and no layer is
                // cloned.
                if (layers.Has(StringTable.cfd()))
                    layerId = layers[StringTable.cfd()];
                tr.Commit();
            }

            // The target is built as a default drawing with no document, so it is only reachable
            // through this Database object.
            using (var target = new Database(true, true))
            {
                var mapping = new IdMapping();
                using (var tr = target.TransactionManager.StartTransaction())
                {
                    var targetMs = SymbolUtilityServices.GetBlockModelSpaceId(target);
                    // This transaction is used only to read the target model-space id and is
                    // committed before cloning starts.
                    tr.Commit();
                    // Cloning the sample references into the target's model space fills mapping,
                    // which later turns each source id into its clone id.
                    db.WblockCloneObjects(
                        new ObjectIdCollection(samples.Select(ObjectIdSelector ??= Instance.GetResult).ToArray()),
                        targetMs, mapping, DuplicateRecordCloning.Ignore, false);
                }

                // DuplicateRecordCloning.Ignore keeps any record already in the target, such as a
                // definition the sample references brought along, instead of replacing it.
                db.WblockCloneObjects(blockIds, target.BlockTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
                if (!layerId.IsNull)
                    db.WblockCloneObjects(new ObjectIdCollection { layerId }, target.LayerTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);

                using (var tr = target.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(target.BlockTableId, OpenMode.ForRead);
                    foreach (var (name, newName) in Ru04Blocks)
                    {
                        // Each block is checked again in the target before it is renamed from its
                        // source name to its export name.
                        if (!bt.Has(name))
                            throw new InvalidOperationException(StringTable.DkT() + name + StringTable.GK());
                        ((BlockTableRecord)tr.GetObject(bt[name], OpenMode.ForWrite)).Name = newName;
                    }

                    var fieldsRemoved = 0;
                    // Walks every block record, layouts included, so fields are stripped from both
                    // definitions and placed references.
                    foreach (ObjectId btrId in bt)
                    {
                        foreach (ObjectId entId in (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead))
                        {
                            var obj = tr.GetObject(entId, OpenMode.ForRead);
                            if (obj is AttributeDefinition def)
                            {
                                if (def.HasFields)
                                {
                                    def.UpgradeOpen();
                                    // The text is read before RemoveField so the displayed value
                                    // is kept; text containing the field marker is replaced with
                                    // the fixed table value.
                                    var text = def.TextString;
                                    def.RemoveField();
                                    def.TextString = text.Contains(StringTable.GetString10710()) ? StringTable.GetString30() : text;
                                    fieldsRemoved++;
                                }
                                if (def.TextString.Contains(StringTable.Dkt()))
                                {
                                    // The field branch above may already have opened the
                                    // definition for write, so it is upgraded only when it is
                                    // still read-only.
                                    if (!def.IsWriteEnabled)
                                        def.UpgradeOpen();
                                    def.TextString = StringTable.GetString30();
                                }
                            }
                            else if (obj is BlockReference br)
                            {
                                foreach (ObjectId attId in br.AttributeCollection)
                                {
                                    if (tr.GetObject(attId, OpenMode.ForRead) is not AttributeReference att)
                                        continue;
                                    // Only attributes that have a field or contain the marker are
                                    // opened for write; the rest stay untouched.
                                    if (!att.HasFields && !att.TextString.Contains(StringTable.Dkt()))
                                        continue;
                                    att.UpgradeOpen();
                                    var text = att.TextString;
                                    if (att.HasFields)
                                    {
                                        att.RemoveField();
                                        fieldsRemoved++;
                                    }
                                    // A single rule clears either marker in the reference text;
                                    // any other text is written back unchanged.
                                    att.TextString = text.Contains(StringTable.GetString10710()) || text.Contains(StringTable.Dkt())
                                        ? StringTable.GetString30()
                                        : text;
                                }
                            }
                        }
                    }

                    log.AppendLine($"{StringTable.DkU()}{fieldsRemoved}");
                    // Logs whatever ReplaceTextInBlock returns for one named block in the target.
                    log.AppendLine($"{StringTable.Dku()}{BlockTools.ReplaceTextInBlock(tr, bt[StringTable.bEU()])}{StringTable.DkV()}");

                    var targetMs = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(target), OpenMode.ForRead);
                    foreach (var (sourceId, tag) in samples)
                    {
                        // The sample references are the clones from the first WblockCloneObjects
                        // call, so their ids come from mapping and not from the source drawing.
                        var sample = (BlockReference)tr.GetObject(mapping[sourceId].Value, OpenMode.ForWrite);
                        BlockTools.MarkWithExtensionRecord(tr, sample, tag);
                        log.AppendLine(
                            $"{StringTable.Dkv()}{tag}{StringTable.Text815()}{BlockTools.GetBlockName(tr, sample)}" +
                            $"{StringTable.DkW()}{BlockTools.GetPropertyText(sample, StringTable.bEi())}");
                    }

                    // Every non-layout block record falls into exactly one of the named and
                    // anonymous counts, and the model-space entity count is logged alongside them.
                    var named = 0;
                    var anonymous = 0;
                    foreach (ObjectId btrId in bt)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        if (btr.IsLayout)
                            continue;
                        if (btr.IsAnonymous)
                            anonymous++;
                        else
                            named++;
                        log.AppendLine($"{StringTable.Dkw()}{btr.Name}{StringTable.GK()}{(btr.IsDynamicBlock ? StringTable.DkX() : StringTable.GetString30())}");
                    }
                    log.AppendLine($"{StringTable.Dkx()}{named}{StringTable.DkY()}{anonymous}{StringTable.Dky()}{targetMs.Cast<ObjectId>().Count()}");
                    tr.Commit();
                }

                // The parent folder is created before SaveAs, so a fresh output path does not
                // fail.
                Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                target.SaveAs(outPath, DwgVersion.Current);
                // Size is whole kilobytes by integer division; a 5000-byte file logs 4.
                log.AppendLine($"{StringTable.DkZ()}{outPath}{StringTable.mV()}{new FileInfo(outPath).Length / 1024L}{StringTable.bdx()}");
                log.AppendLine(StringTable.Ur());
                // The log is written as UTF-8 with a byte-order mark, into the folder named by the
                // environment variable or the system temp folder.
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.Dkz()),
                    log.ToString(),
                    new UTF8Encoding(true));
            }
        }

        /// <summary>
        /// Selects the candidate kind for the widest sample.
        /// </summary>
        internal bool LabelText((ObjectId, string, double) i) => i.Item2 == StringTable.wS();

        internal double CalcLineName((ObjectId, string, double) i) => i.Item3;

        /// <summary>
        /// Selects the candidate kind for the second sample.
        /// </summary>
        internal bool CalcResultOf((ObjectId, string, double) i) => i.Item2 == StringTable.bcO();

        internal ObjectId GetResult((ObjectId, string) t) => t.Item1;

        /// <summary>
        /// Accepts every name without checking it.
        /// </summary>
        internal bool AcceptAllNames(string name) => true;

        internal void ClearNameSlot(string name)
        {
        }

        internal void DiscardName(string name)
        {
        }

        internal long GetPoleHandle(PoleRecord pole) => pole.Id.Handle.Value;

        /// <summary>
        /// Returns null for equal parts; otherwise it joins the first part, a separator and the
        /// second part after its first space, so "A 1" and "B 2" give A, the separator, then 2.
        /// With no space, IndexOf gives -1, so the whole second part is kept.
        /// </summary>
        internal string MergeNameParts(string first, string second)
        {
            if (first == second)
                return null;
            return first + StringTable.sf() + second.Substring(second.IndexOf(' ') + 1);
        }

        internal bool IsNonNullName(string name) => name != null;

        /// <summary>
        /// Dictionary.Remove returns false on a missing key, so calling this twice or on a
        /// dictionary without the key does not throw.
        /// </summary>
        internal void HasDictionaryKindCeh(Dictionary<string, string> values)
        {
            values.Remove(StringTable.CKQ());
        }

        internal string GetLayerName(Obvovio.Acad.Drawing.LayerEntry entry) => entry.Layer;

        internal Obvovio.Acad.Drawing.LayerEntry GetGroupKey(IGrouping<string, Obvovio.Acad.Drawing.LayerEntry> group) => group.First();

        internal string GetEntryLayerName(LayerColors.Entry entry) => entry.Layer;

        /// <summary>
        /// A null Weight is returned as -3, and Default is passed through as is.
        /// </summary>
        internal (short, int) GetDefaultAndWeight(LayerColors.Entry entry) => (entry.Default, entry.Weight.GetValueOrDefault(-3));

        internal bool IsEmptyName(string name) => name.Length == 0;

        internal bool IsNonEmptyName(string name) => name.Length > 0;

        internal double GetPoleValue((PoleRecord, double) x) => x.Item2;

        internal double GetPoleScore((PoleRecord, double) x) => x.Item2;

        internal double GetPoleMeasure((PoleRecord, double) x) => x.Item2;

        internal double GetPoleWeight((PoleRecord, double) x) => x.Item2;

        /// <summary>
        /// These line filters use ordinal, case-sensitive string equality against the same literal
        /// line name.
        /// </summary>
        internal bool IsCalcInputOnTargetLine(CalcInput input) => input.LineName == "НКЛ 0,4";

        internal bool IsCalcResultOnTargetLine(CalcResult result) => result.LineName == "НКЛ 0,4";

        internal bool IsInputOnMainLine(CalcInput input) => input.LineName == "НКЛ 0,4";

        /// <summary>
        /// A variant counts only when it is both feasible and in standard section-change mode.
        /// </summary>
        internal bool IsFeasibleStandardVariant(OptimizedVariant variant) =>
            variant.Mode == SectionChangeMode.Standard && variant.Feasible;

        internal bool IsOnTargetOptimizedLine(OptimizedLine line) => line.LineName == "НКЛ 0,4";

        internal bool HasTagKindX((CalcInput, CalcResult) x) => x.Item1.LineName == "НКЛ 0,4";

        /// <summary>
        /// OfType skips non-string values, and null values too, so only string entries are compared
        /// with the target value.
        /// </summary>
        internal bool ContainsTargetValue(Dictionary<string, object> values) =>
            values.Values.OfType<string>().Any(TextMatchPredicate ??= Instance.IsTargetValue);

        internal bool IsTargetValue(string value) => value == StringTable.cDN();

        internal bool IsMatchingConsumer(Consumer consumer) =>
            consumer.Source == StringTable.bNK() && consumer.Name == StringTable.aYP();

        internal bool AcceptAnyText2(string text) => true;

        internal void SkipNameEntry(string name)
        {
        }

        internal void IgnoreNameEntry(string name)
        {
        }

        internal string CalcLineName((string, double) x) => x.Item1;

        /// <summary>
        /// The key is paired with the sum of the group's amounts; the method group binds to the
        /// CalcResultOf overload that returns the double.
        /// </summary>
        internal (string, double) GetGroupKey(IGrouping<string, (string, double)> group) =>
            (group.Key, group.Sum(AmountSelector ??= Instance.CalcResultOf));

        internal double CalcResultOf((string, double) x) => x.Item2;

        internal double FirstComponent((string, double) x) => x.Item2;

        /// <summary>
        /// The bound is inclusive, so a value of exactly 2 passes.
        /// </summary>
        internal bool GetCalcLineName((string, double) x) => x.Item2 >= 2d;

        internal bool HasPoleId(VruRecord vru) => !vru.PoleId.IsNull;

        internal bool IsOfDxfClass2(ObjectId id) => id.ObjectClass.DxfName == StringTable.fn();

        internal ObjectId GetDbObjectId(DBObject obj) => obj.ObjectId;

        /// <summary>
        /// The route must be set and the mark must start with a fixed prefix, compared ordinally.
        /// </summary>
        internal bool HasRouteAndMark(PoleRecord pole) =>
            !pole.RouteId.IsNull && pole.Mark.StartsWith(StringTable.rn(), StringComparison.Ordinal);

        internal ObjectId GetPoleId3(VruRecord vru) => vru.Id;
    }
}
