/*
 * Nested helper classes that each carry a few values, usually the active transaction, project
 * settings or a target record. Their methods are small predicates, lookups and formatters passed
 * as delegates to queries over model space, cable lines, trenches and plans. Callers fill the
 * public fields first, and the methods use them without null checks. Many helpers open entities
 * read-only through the shared transaction and compare the link stored by NzStore with a target
 * id. Only LineEndResolver.ResolveLineEnds and RunContextP175.SwapReserveIds write line records
 * back through CableLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Builds a pole label from the prefix, the pole's Number, the separator and the given
        /// suffix; Pole6 must be set before BuildLabel is called.
        /// </summary>
        private sealed class PoleLabelBuilder
        {
            public PlacedPole Pole6;

            internal string BuildLabel(string suffix)
            {
                return StringTable.PoleLabelPrefix() + Pole6.Number + StringTable.PoleLabelSeparator() + suffix;
            }
        }

        /// <summary>
        /// Adds warnings to a list supplied by the caller, without duplicates; the list must be
        /// assigned before AddWarning is called.
        /// </summary>
        private sealed class WarningCollector3
        {
            public List<string> warnings;

            internal void AddWarning(string message)
            {
                // List.Contains uses ordinal string equality, so a repeated message is stored
                // once, while messages that differ only in case are both kept.
                if (!warnings.Contains(message))
                    warnings.Add(message);
            }
        }

        /// <summary>
        /// Finds the label block linked to TargetVru and reads its text. ResolveLineEnds reassigns
        /// the end of each line in order from the values in ends.
        /// </summary>
        private sealed class LineEndResolver
        {
            public BlockTableRecord ModelSpace;
            public Transaction ActiveTransaction;
            public VruRecord TargetVru;
            /// <summary>
            /// Lines in the sequence ResolveLineEnds walks; a line's position decides whether it
            /// ends at the target VRU.
            /// </summary>
            public List<KlLineRecord> order;
            /// <summary>
            /// Maps a line id to its remembered end id; ResolveLineEnds indexes it for every line
            /// at or after count, so each such line needs an entry or a KeyNotFoundException is
            /// thrown.
            /// </summary>
            public Dictionary<ObjectId, ObjectId> ends;
            public ProjectSettings Settings;

            /// <summary>
            /// Returns the first non-erased block reference whose stored kind is the label kind and
            /// whose link is TargetVru; with no match it throws InvalidOperationException rather
            /// than returning null.
            /// </summary>
            internal BlockReference FindBlockReference()
            {
                foreach (ObjectId id in ModelSpace)
                {
                    // Checking the DXF class name first means only block references are opened.
                    if (id.IsErased || id.ObjectClass.DxfName != StringTable.BlockReferenceDxfName())
                        continue;
                    if (!(ActiveTransaction.GetObject(id, OpenMode.ForRead) is BlockReference block))
                        continue;
                    // The null-conditional yields a null kind for entities without stored data
                    // instead of throwing.
                    string kind = NzStore.Read(ActiveTransaction, block)?.GetValueOrDefault(StringTable.KindKey());
                    if (kind == StringTable.LabelKind() && NzStore.ReadLink(ActiveTransaction, block) == TargetVru.Id)
                        return block;
                }
                throw new InvalidOperationException(StringTable.LabelBlockMissing());
            }

            /// <summary>
            /// Returns the text of the first attribute tagged with the label tag, or a fixed
            /// StringTable fallback when the block has no such attribute.
            /// </summary>
            internal string ReadAttributeText(BlockReference block)
            {
                foreach (ObjectId id in block.AttributeCollection)
                {
                    if (ActiveTransaction.GetObject(id, OpenMode.ForRead) is AttributeReference attribute && attribute.Tag == StringTable.LabelTag())
                        return attribute.TextString;
                }
                return StringTable.GetString30();
            }

            /// <summary>
            /// IsAtTargetEnd and IsNotAtTargetEnd are complementary tests on a line's end id,
            /// splitting lines into those ending at TargetVru and the rest.
            /// </summary>
            internal bool IsAtTargetEnd(KlLineRecord line)
            {
                return line.EndId == TargetVru.Id;
            }

            internal bool IsNotAtTargetEnd(KlLineRecord line)
            {
                return line.EndId != TargetVru.Id;
            }

            /// <summary>
            /// Sets the end of every line in order, then runs SignLabels.Fix with context.db;
            /// context is passed by reference but only its db is read here.
            /// </summary>
            internal void ResolveLineEnds(int count, ref DatabaseBag context)
            {
                for (int i = 0; i < order.Count; i++)
                {
                    // The record is re-read from the transaction by id; the entry in order
                    // supplies only that id.
                    KlLineRecord line = CableLayout.ReadLine(ActiveTransaction, order[i].Id);
                    ObjectId end = i < count ? TargetVru.Id : ends[line.Id] == TargetVru.Id ? ObjectId.Null : ends[line.Id];
                    // Only lines whose end changes are written back.
                    if (line.EndId != end)
                    {
                        line.EndId = end;
                        CableLayout.WriteLine(ActiveTransaction, line);
                    }
                }
                SignLabels.Fix(context.db, ActiveTransaction, Settings);
            }
        }

        /// <summary>
        /// Tests whether a line's name equals the first PrefixLength characters of Prefix. Example:
        /// with Prefix "ABC" and PrefixLength 2, "AB" matches and "ABC" does not. Substring throws
        /// when PrefixLength is negative or exceeds Prefix's length.
        /// </summary>
        private sealed class PrefixMatcher5
        {
            public string Prefix;
            public int PrefixLength;

            internal bool MatchesPrefix(KlLineRecord line)
            {
                return line.Name == Prefix.Substring(0, PrefixLength);
            }
        }

        /// <summary>
        /// Selects a vertical section dimension with a negative LineAtMm whose Y1 is within 1e-06
        /// of the section's ProtectionYMm.
        /// </summary>
        private sealed class ProtectionSectionMatcher
        {
            public Ixdavel.Core.Kl.TrenchSection sec;

            internal bool IsProtectionSection(Ixdavel.Core.Kl.SectionDim dim)
            {
                return dim.Vertical && dim.LineAtMm < 0d && Math.Abs(dim.Y1 - sec.ProtectionYMm) < 1e-06;
            }
        }

        /// <summary>
        /// OpenPolyline casts the opened object to Polyline, so an id of any other entity type
        /// throws InvalidCastException.
        /// </summary>
        private sealed class PolylineLookup
        {
            public Transaction ActiveTransaction;

            internal Polyline OpenPolyline(ObjectId id)
            {
                return (Polyline)ActiveTransaction.GetObject(id, OpenMode.ForRead);
            }

            /// <summary>
            /// True when the stored kind is the ground line kind.
            /// </summary>
            internal bool HasKind(Polyline polyline)
            {
                return NzStore.Kind(ActiveTransaction, polyline) == StringTable.GroundLineKind();
            }
        }

        /// <summary>
        /// Tests whether a grip lies within 1e-09 of the first vertex of TargetPolyline, which
        /// amounts to an exact position match.
        /// </summary>
        private sealed class GripNearStartMatcher
        {
            public Polyline TargetPolyline;

            internal bool IsAtStartGrip(GripData grip)
            {
                return grip.GripPoint.DistanceTo(TargetPolyline.GetPoint3dAt(0)) < 1e-09;
            }
        }

        /// <summary>
        /// State for one grip edit: the VRU, its linked ground-line polyline, the grips and dots,
        /// and a base angle for relative angles. Its predicates compare points against
        /// TargetPolyline vertices.
        /// </summary>
        private sealed class EditSession
        {
            public BlockTableRecord ModelSpace;
            public Transaction ActiveTransaction;
            public VruRecord Vru;
            public Polyline TargetPolyline;
            public GroundGrips.GripState StartGrip;
            public GripDataCollection grips;
            public double BaseAngle;
            public List<Polyline> dots;

            /// <summary>
            /// Among ids passed by IsLiveCableId, returns the one polyline linked to Vru as a
            /// ground line; Single throws when there is none or more than one.
            /// </summary>
            internal Polyline FindTargetPolyline()
            {
                return ModelSpace.Cast<ObjectId>()
                    .Where(DelegateCache.Instance.IsLiveCableId)
                    .Select(OpenPolyline)
                    .Single(IsLinkedToVru);
            }

            internal Polyline OpenPolyline(ObjectId id)
            {
                return (Polyline)ActiveTransaction.GetObject(id, OpenMode.ForRead);
            }

            internal bool IsLinkedToVru(Polyline polyline)
            {
                return NzStore.Kind(ActiveTransaction, polyline) == StringTable.GroundLineKind() && NzStore.ReadLink(ActiveTransaction, polyline) == Vru.Id;
            }

            /// <summary>
            /// Collects the ground-dot polylines, among ids passed by IsLiveTraceId, whose link is
            /// candidate; the matcher uses this session's transaction.
            /// </summary>
            internal List<Polyline> FindLinkedPolylines(Polyline candidate)
            {
                var matcher = new LinkedPolylineMatcher { Owner = this, Candidate = candidate };
                return ModelSpace.Cast<ObjectId>()
                    .Where(DelegateCache.Instance.IsLiveTraceId)
                    .Select(OpenPolylineById)
                    .Where(matcher.IsLinkedTo)
                    .ToList();
            }

            internal Polyline OpenPolylineById(ObjectId id)
            {
                return (Polyline)ActiveTransaction.GetObject(id, OpenMode.ForRead);
            }

            /// <summary>
            /// Uses a 1e-09 tolerance against vertex 0 of TargetPolyline; IsAtStartGripPoint below
            /// uses the same tolerance against StartGrip's point.
            /// </summary>
            internal bool IsAtTargetStart(GripData grip)
            {
                return grip.GripPoint.DistanceTo(TargetPolyline.GetPoint3dAt(0)) < 1e-09;
            }

            internal bool IsAtStartGripPoint(GripData grip)
            {
                return grip.GripPoint.DistanceTo(StartGrip.GripPoint) < 1e-09;
            }

            /// <summary>
            /// True when any grip lies at the vertex with the given index of TargetPolyline.
            /// </summary>
            internal bool HasGripAtVertex(int index)
            {
                var matcher = new GripAtVertexMatcher { Owner = this, VertexIndex = index };
                return grips.Cast<GripData>().Any(matcher.IsAtVertex);
            }

            /// <summary>
            /// Tests whether the point from GetPolylineMidpoint lies within 1e-06 of vertex 2 of
            /// TargetPolyline, so TargetPolyline must have at least three vertices; IsEndAligned
            /// performs the same test.
            /// </summary>
            internal bool IsAtEndVertex(Polyline polyline)
            {
                return GetPolylineMidpoint(polyline).GetDistanceTo(TargetPolyline.GetPoint2dAt(2)) < 1e-06;
            }

            /// <summary>
            /// Subtracts BaseAngle, normalises the difference with NormalizeAngle, converts radians
            /// to degrees and rounds to three decimals. Example: with BaseAngle 0 and angle π/2,
            /// the result is 90.
            /// </summary>
            internal double AngleDegrees(double angle)
            {
                return Math.Round(AcadTools.DrawingMath.NormalizeAngle(angle - BaseAngle) * 180d / Math.PI, 3);
            }

            /// <summary>
            /// True when no dot's point lies within 1e-06 of the given vertex.
            /// </summary>
            internal bool HasNoDotAtIndex(int index)
            {
                var matcher = new PolylineAtVertexMatcher { Owner = this, VertexIndex = index };
                return !dots.Any(matcher.IsNearVertex);
            }

            internal bool IsEndAligned(Polyline polyline)
            {
                return GetPolylineMidpoint(polyline).GetDistanceTo(TargetPolyline.GetPoint2dAt(2)) < 1e-06;
            }
        }

        /// <summary>
        /// Selects ground-dot polylines linked to Candidate, reading through the owning session's
        /// transaction.
        /// </summary>
        private sealed class LinkedPolylineMatcher
        {
            public Polyline Candidate;
            public EditSession Owner;

            internal bool IsLinkedTo(Polyline polyline)
            {
                return NzStore.Kind(Owner.ActiveTransaction, polyline) == StringTable.GroundDotKind() && NzStore.ReadLink(Owner.ActiveTransaction, polyline) == Candidate.ObjectId;
            }
        }

        /// <summary>
        /// Binds one vertex index so the test can be passed as a single-argument predicate; it
        /// compares grips in 3D within 1e-09.
        /// </summary>
        private sealed class GripAtVertexMatcher
        {
            public int VertexIndex;
            public EditSession Owner;

            internal bool IsAtVertex(GripData grip)
            {
                return grip.GripPoint.DistanceTo(Owner.TargetPolyline.GetPoint3dAt(VertexIndex)) < 1e-09;
            }
        }

        /// <summary>
        /// Like GripAtVertexMatcher, but for dot polylines, using a 2D distance within 1e-06.
        /// </summary>
        private sealed class PolylineAtVertexMatcher
        {
            public int VertexIndex;
            public EditSession Owner;

            internal bool IsNearVertex(Polyline polyline)
            {
                return GetPolylineMidpoint(polyline).GetDistanceTo(Owner.TargetPolyline.GetPoint2dAt(VertexIndex)) < 1e-06;
            }
        }

        /// <summary>
        /// Holds the transformer record and a reference transformer, used to find the transformer's
        /// label and to match 400 kVA units against the reference.
        /// </summary>
        private sealed class RunContextP174
        {
            public Transaction ActiveTransaction;
            public ProjectSettings Settings;
            public TpRecord TransformerRecord;
            public TransformerInfo Transformer250kVa;

            /// <summary>
            /// Runs SignLabels.Fix, then searches model space for a label block or MText linked to
            /// the transformer. If none is found, it falls back to the transformer block's own
            /// attributes and finally to a fixed no-label string.
            /// </summary>
            internal string FindLabel(ref DatabaseCarrier context)
            {
                SignLabels.Fix(context.db, ActiveTransaction, Settings);
                var modelSpace = (BlockTableRecord)ActiveTransaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.db), OpenMode.ForRead);
                foreach (ObjectId id in modelSpace)
                {
                    if (id.IsErased)
                        continue;
                    string dxfName = id.ObjectClass.DxfName;
                    if (dxfName != StringTable.BlockReferenceDxfName() && dxfName != StringTable.MTextDxfName())
                        continue;
                    DBObject obj = ActiveTransaction.GetObject(id, OpenMode.ForRead);
                    string kind = NzStore.Read(ActiveTransaction, obj)?.GetValueOrDefault(StringTable.KindKey());
                    if (kind != StringTable.LabelKind() || NzStore.ReadLink(ActiveTransaction, obj) != TransformerRecord.Id)
                        continue;
                    // For MText only the last line is returned, trimmed. Example: text with two
                    // lines yields the second one.
                    if (obj is MText text)
                        return text.Text.Split('\n').Last().Trim();
                    // A linked block that has no label-tagged attribute does not end the search;
                    // the loop moves on to later entities.
                    foreach (ObjectId attributeId in ((BlockReference)obj).AttributeCollection)
                    {
                        if (ActiveTransaction.GetObject(attributeId, OpenMode.ForRead) is AttributeReference attribute && attribute.Tag == StringTable.LabelTag())
                            return attribute.TextString;
                    }
                }

                // The cast requires the transformer record id to refer to a block reference.
                var tpBlock = (BlockReference)ActiveTransaction.GetObject(TransformerRecord.Id, OpenMode.ForRead);
                foreach (ObjectId attributeId in tpBlock.AttributeCollection)
                {
                    // Takes the first attribute whose tag is not the excluded tag, whatever that
                    // tag is.
                    if (ActiveTransaction.GetObject(attributeId, OpenMode.ForRead) is AttributeReference attribute && attribute.Tag != StringTable.ExcludedTag())
                        return attribute.TextString;
                }
                return StringTable.NoLabel();
            }

            /// <summary>
            /// Requires exactly 400 kVA, a U1Kv within 1e-09 of the reference and the same
            /// connection; Is400KvaSameVoltage is the same test without the connection check.
            /// </summary>
            internal bool Is400KvaMatching(TransformerInfo info)
            {
                return info.SnKva == 400d && Math.Abs(info.U1Kv - Transformer250kVa.U1Kv) < 1e-09 && info.Connection == Transformer250kVa.Connection;
            }

            internal bool Is400KvaSameVoltage(TransformerInfo info)
            {
                return info.SnKva == 400d && Math.Abs(info.U1Kv - Transformer250kVa.U1Kv) < 1e-09;
            }

            /// <summary>
            /// This method and MatchesTrenchSubstationId behave identically, comparing the result
            /// id with the transformer's handle from CableLayout.HandleOf.
            /// </summary>
            internal bool MatchesTrenchSubstation(SubstationResult result)
            {
                return result.Id == CableLayout.HandleOf(TransformerRecord.Id);
            }

            internal bool MatchesTrenchSubstationId(SubstationResult result)
            {
                return result.Id == CableLayout.HandleOf(TransformerRecord.Id);
            }
        }

        private sealed class RunContextP175
        {
            public Transaction ActiveTransaction;
            public ProjectSettings Settings;

            /// <summary>
            /// Finds lines starting at x 0 with y at the depth converted by Settings.ToUnits,
            /// orders them by handle number and returns the one at the zero-based index. When there
            /// are too few, it throws with the depth, the one-based position and the count.
            /// Example: index 1 with one match reports position 2 and count 1.
            /// </summary>
            internal KlLineRecord GetLineAtDepth(double depth, int index, ref DatabaseWrapper context)
            {
                var matcher = new LineAtDepthMatcher { Owner = this, Depth = depth };
                List<KlLineRecord> lines = CableLayout.AllLines(context.db, ActiveTransaction)
                    .Where(matcher.IsAtDepth)
                    .OrderBy(DelegateCache.Instance.GetHandleNumber)
                    .ToList();
                if (lines.Count <= index)
                    throw new InvalidOperationException($"{StringTable.DepthLinePrefix()}{matcher.Depth}{StringTable.DepthLineIndex()}{index + 1}{StringTable.DepthLineCount()}{lines.Count}");
                return lines[index];
            }

            /// <summary>
            /// Joins the formatted x and y of every vertex, in vertex order, into one string.
            /// </summary>
            internal string FormatPolylineVertices(ObjectId id)
            {
                var formatter = new VertexCoordinateFormatter { Line46 = (Polyline)ActiveTransaction.GetObject(id, OpenMode.ForRead) };
                return string.Join(StringTable.GetString53(), Enumerable.Range(0, formatter.Line46.NumberOfVertices).Select(formatter.FormatVertex));
            }

            /// <summary>
            /// Returns the first trench whose members include both ids, or null when none does.
            /// </summary>
            internal TrenchRecord FindTrench(ObjectId first, ObjectId second, ref DatabaseWrapper context)
            {
                var matcher = new MemberPairMatcher { First4 = first, Second3 = second };
                return CableLayout.AllTrenches(context.db, ActiveTransaction, Settings).FirstOrDefault(matcher.ContainsBoth);
            }

            /// <summary>
            /// Links two lines to each other as reserves. line is written first, then reserve is
            /// re-read and updated, so if both are the same line it ends up pointing at itself.
            /// </summary>
            internal void SwapReserveIds(KlLineRecord line, KlLineRecord reserve)
            {
                line.ReserveId = reserve.Id;
                CableLayout.WriteLine(ActiveTransaction, line);
                KlLineRecord other = CableLayout.ReadLine(ActiveTransaction, reserve.Id);
                other.ReserveId = line.Id;
                CableLayout.WriteLine(ActiveTransaction, other);
            }
        }

        private sealed class LineAtDepthMatcher
        {
            public double Depth;
            public RunContextP175 Owner;

            /// <summary>
            /// True only for a polyline whose start point has y within 1e-06 of the converted depth
            /// and x within 1e-06 of 0; ids of other object types give false.
            /// </summary>
            internal bool IsAtDepth(KlLineRecord line)
            {
                if (Owner.ActiveTransaction.GetObject(line.Id, OpenMode.ForRead) is Polyline polyline
                    && Math.Abs(polyline.StartPoint.Y - Owner.Settings.ToUnits(Depth)) < 1e-06)
                    return Math.Abs(polyline.StartPoint.X) < 1e-06;
                return false;
            }
        }

        private sealed class VertexCoordinateFormatter
        {
            public Polyline Line46;

            /// <summary>
            /// Reads the vertex once for each coordinate and puts the separator string between
            /// them.
            /// </summary>
            internal string FormatVertex(int index)
            {
                return Line46.GetPoint2dAt(index).X.ToString(StringTable.CoordinateFormat())
                    + StringTable.GetString149()
                    + Line46.GetPoint2dAt(index).Y.ToString(StringTable.CoordinateFormat());
            }
        }

        private sealed class MemberPairMatcher
        {
            public ObjectId First4;
            public ObjectId Second3;

            /// <summary>
            /// The order of the two ids does not matter; passing the same id twice matches any
            /// trench that contains it.
            /// </summary>
            internal bool ContainsBoth(TrenchRecord trench)
            {
                return trench.Members.Contains(First4) && trench.Members.Contains(Second3);
            }
        }

        /// <summary>
        /// State for a self-test involving two lines, a trench and text produced by a command; its
        /// predicates select or exclude those records.
        /// </summary>
        private sealed class SelfTestContext
        {
            public ProjectSettings Settings;
            public KlLineRecord FirstLine;
            public KlLineRecord SecondLine;
            public TrenchRecord Trench9;
            public string fromCommand;

            internal bool ContainsBothLines(TrenchRecord trench)
            {
                return trench.Members.Contains(FirstLine.Id) && trench.Members.Contains(SecondLine.Id);
            }

            internal bool IsTrenchSection(Ixdavel.Core.Kl.TkSection section)
            {
                return section.TrenchId == CableLayout.HandleOf(Trench9.Id);
            }

            internal bool IsNotSecondLine(KlLineRecord line)
            {
                return line.Id != SecondLine.Id;
            }

            internal bool IsNotFirstLine(KlLineRecord line)
            {
                return line.Id != FirstLine.Id;
            }

            /// <summary>
            /// True when the command text does not contain the given text; fromCommand must be set.
            /// </summary>
            internal bool NotInSource(string text)
            {
                return !fromCommand.Contains(text);
            }

            internal bool ContainsSecondNameAndTag(string text)
            {
                return text.Contains(SecondLine.Name) && text.Contains(StringTable.SectionTag());
            }

            /// <summary>
            /// Item1 is compared with the trench id; IsOtherTrenchItem also compares Item2 with the
            /// second line's name and is true unless both match.
            /// </summary>
            internal bool IsTrenchItem((ObjectId, string, double) item)
            {
                return item.Item1 == Trench9.Id;
            }

            internal bool IsOtherTrenchItem((ObjectId, string, double) item)
            {
                return item.Item1 != Trench9.Id || item.Item2 != SecondLine.Name;
            }

            /// <summary>
            /// IsTrench and IsSameTrench behave identically.
            /// </summary>
            internal bool IsTrench(TrenchRecord trench)
            {
                return trench.Id == Trench9.Id;
            }

            internal bool IsSameTrench(TrenchRecord trench)
            {
                return trench.Id == Trench9.Id;
            }
        }

        private sealed class SelfTestRun
        {
            public Transaction ActiveTransaction;
            public SelfTestContext Owner;

            /// <summary>
            /// The same start-point test as LineAtDepthMatcher, fixed at depth -60 converted by
            /// Settings.ToUnits.
            /// </summary>
            internal bool IsShallowStartLine(KlLineRecord line)
            {
                if (ActiveTransaction.GetObject(line.Id, OpenMode.ForRead) is Polyline polyline
                    && Math.Abs(polyline.StartPoint.Y - Owner.Settings.ToUnits(-60d)) < 1e-06)
                    return Math.Abs(polyline.StartPoint.X) < 1e-06;
                return false;
            }
        }

        /// <summary>
        /// Binds a plan and a trench id so that slot lookup and section filtering can be passed as
        /// delegates.
        /// </summary>
        private sealed class PlanSnapshot
        {
            public KlPlan plan;
            public string TrenchId;

            internal int GetSlot(KlLineRecord line)
            {
                return plan.SlotOf(TrenchId, CableLayout.HandleOf(line.Id));
            }

            internal bool IsInTrench(Ixdavel.Core.Kl.TkSection section)
            {
                return section.TrenchId == TrenchId;
            }
        }

        /// <summary>
        /// Binds a plan so that CableLayout.PipeRunLabel can be passed as a single-argument
        /// delegate.
        /// </summary>
        private sealed class PipeRunLabeler
        {
            public KlPlan plan;

            internal string FormatPipeRun(CableLayout.PipeRun run)
            {
                return CableLayout.PipeRunLabel(plan, run);
            }
        }

        /// <summary>
        /// Same slot lookup as PlanSnapshot.GetSlot, for the given plan and trench id.
        /// </summary>
        private sealed class PlanCheck
        {
            public KlPlan plan;
            public string TrenchId;

            internal int GetSlotIndex(KlLineRecord line)
            {
                return plan.SlotOf(TrenchId, CableLayout.HandleOf(line.Id));
            }
        }

        private sealed class PickRun
        {
            public ProjectSettings Settings;
            public Transaction ActiveTransaction;

            /// <summary>
            /// Same depth -60 start-point test as SelfTestRun, reading settings from this instance.
            /// </summary>
            internal bool IsShallowLine60(KlLineRecord line)
            {
                if (ActiveTransaction.GetObject(line.Id, OpenMode.ForRead) is Polyline polyline
                    && Math.Abs(polyline.StartPoint.Y - Settings.ToUnits(-60d)) < 1e-06)
                    return Math.Abs(polyline.StartPoint.X) < 1e-06;
                return false;
            }
        }

        /// <summary>
        /// Holds a transaction and a previously loaded trench summary, which MatchesCachedPair
        /// compares against entries from a fresh summary.
        /// </summary>
        private sealed class TransactionHolder
        {
            public Transaction ActiveTransaction;
            public (List<string>, Dictionary<string, string>) LoadResult;

            /// <summary>
            /// Loads settings, overrides PairsCat2Apart with pairsApart and builds the plan. It
            /// then returns descriptions of trenches passing HasMultipleMembers2 together with a
            /// map from section key to caption, and logs the section count and highest section
            /// number.
            /// </summary>
            internal (List<string>, Dictionary<string, string>) BuildTrenchSummary(bool pairsApart, ref DatabaseLogState context)
            {
                var describer = new TrenchDescriber();
                ProjectSettings settings = ProjectSettings.Load(context.db);
                settings.PairsCat2Apart = pairsApart;
                describer.plan = CableLayout.Plan(context.db, ActiveTransaction, settings);

                List<string> trenches = describer.plan.Trenches
                    .Where(DelegateCache.Instance.HasMultipleMembers2)
                    .Select(describer.DescribeTrench)
                    .ToList();
                // ToDictionary throws ArgumentException if two sections produce the same key.
                Dictionary<string, string> sections = describer.plan.Sections
                    .ToDictionary(DelegateCache.Instance.FormatSectionKey, DelegateCache.Instance.GetSectionCaption2);
                // DefaultIfEmpty(0) keeps Max from throwing when the plan has no sections; 0 is
                // logged instead.
                int maxSection = describer.plan.Sections.Select(DelegateCache.Instance.GetSectionNumber).DefaultIfEmpty(0).Max();

                context.log.AppendLine($"{StringTable.SummaryPrefix()}{(pairsApart ? StringTable.PairsApartText() : StringTable.PairsTogetherText())}{StringTable.SectionCountText()}{describer.plan.Sections.Count}{StringTable.MaxSectionText()}{maxSection}");
                return (trenches, sections);
            }

            /// <summary>
            /// True only when the cached map has the key with an equal value; a missing key counts
            /// as a mismatch.
            /// </summary>
            internal bool MatchesCachedPair(KeyValuePair<string, string> pair)
            {
                return LoadResult.Item2.TryGetValue(pair.Key, out string value) && value == pair.Value;
            }

            /// <summary>
            /// True for a non-erased table whose stored kind is not the excluded kind and where one
            /// of its first four rows passes HasMatchingColumn.
            /// </summary>
            internal bool IsTableOfKind(ObjectId id)
            {
                var matcher = new ColumnMatcher();
                if (!id.IsErased && id.ObjectClass.DxfName == StringTable.TableDxfName())
                {
                    DBObject obj = ActiveTransaction.GetObject(id, OpenMode.ForRead);
                    matcher.Table = obj as Table;
                    if (matcher.Table != null && NzStore.Kind(ActiveTransaction, matcher.Table) != StringTable.ExcludedTableKind())
                        return Enumerable.Range(0, Math.Min(4, matcher.Table.Rows.Count)).Any(matcher.HasMatchingColumn);
                }
                return false;
            }
        }

        /// <summary>
        /// Binds a plan so that trench descriptions and line names can be produced as delegates.
        /// </summary>
        private sealed class TrenchDescriber
        {
            public KlPlan plan;

            internal string DescribeTrench(TrenchRecord trench)
            {
                // Uses the number of layouts stored under the trench's handle, defaulting to 1
                // when the plan has none.
                int layouts = plan.Layouts.TryGetValue(CableLayout.HandleOf(trench.Id), out var layout) ? layout.Count : 1;
                return $"{CableLayout.TrenchShown(plan, trench)}{StringTable.TrenchMembersText()}{CableLayout.JoinDistinctNames(trench.Members.Select(LineNameOf))}{StringTable.LayoutCountText()}{layouts}";
            }

            internal string LineNameOf(ObjectId id)
            {
                // A line unknown to the plan gets the fixed fallback string.
                return plan.Line(id)?.Name ?? StringTable.GetString30();
            }
        }

        private sealed partial class ColumnMatcher
        {
            /// <summary>
            /// Set by IsTableOfKind before any row is tested.
            /// </summary>
            public Table Table;

            // A row with a cell holding the table's marker text, as RowColumnMatcher reads it.
            internal bool HasMatchingColumn(int row) => new RowColumnMatcher { Table = Table }.HasRowWithText(row);
        }
    }
}
