/*
 * Small selector, predicate and formatting methods on nested records: cable lines, trenches,
 * trench segments, sections, poles, pipe runs, export sheets, calculation results and split text
 * rows. Most take one value and return a key, flag or piece of text, so they fit LINQ Select,
 * Where, OrderBy and GroupBy. Some overloads such as ConsumerSlots and PairWithIndex take a
 * position index, which matches the indexed Select and SelectMany overloads. Many checks compare
 * against or build from StringTable entries, and every string comparison here is ordinal. Three
 * static delegate fields are filled lazily on first use and then shared by all instances of the
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Cached length selector used by GetGroupKey. It stays null until the first GetGroupKey
        /// call, which binds it to Instance.PieceLength through ??=. Every later call reuses that
        /// delegate, and because the field is static, all instances share it.
        /// </summary>
        public static Func<LinePiece, double> LengthSelector;

        /// <summary>
        /// Cached matcher used by AnyNamedTag, bound lazily to Instance.ContainsDix on first use
        /// and reused afterwards.
        /// </summary>
        public static Func<string, bool> TagXMatcher;

        /// <summary>
        /// Cached matcher used by AnyTagY, bound lazily to Instance.ContainsDIy on first use and
        /// reused afterwards.
        /// </summary>
        public static Func<string, bool> TagYMatcher;

        /// <summary>
        /// Only tests ObjectId.IsNull, so the id of an erased object still counts as present. Use
        /// IsNotErased9 or IsLiveNamed where erasure matters.
        /// </summary>
        internal bool IsPresent(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return !id.IsNull;
        }

        /// <summary>
        /// Returns the pole id as stored, which may be the null id. HasPole is the matching filter
        /// that drops VRU records without a pole.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.ObjectId VruPoleId(VruRecord vru)
        {
            return vru.PoleId;
        }

        /// <summary>
        /// Yields exactly two ids, the start id first and then the end id, so SelectMany over lines
        /// gives a flat list of endpoint ids. A null endpoint id is passed through unchanged.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Autodesk.AutoCAD.DatabaseServices.ObjectId> LineEndIds(KlLineRecord line)
        {
            return [line.StartId, line.EndId];
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId PoleObjectId2(PoleRecord pole)
        {
            return pole.Id;
        }

        internal string PoleNumber2(PoleRecord pole)
        {
            return pole.Number;
        }

        /// <summary>
        /// A VRU counts as having a pole only when its PoleId is not the null id. No check is made
        /// that the pole object still exists.
        /// </summary>
        internal bool HasPole(VruRecord vru)
        {
            return !vru.PoleId.IsNull;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId VruPoleIdOf(VruRecord vru)
        {
            return vru.PoleId;
        }

        internal string PoleNumberLabel2(PoleRecord pole)
        {
            return pole.Number;
        }

        /// <summary>
        /// Builds a label from the installation key. When Note is non-empty, the note is appended
        /// between the two table strings used as opening and closing marks. Otherwise only the
        /// GetString30 entry is appended. For example, key K1 with note X gives K1, the opening
        /// mark, X and then the closing mark.
        /// </summary>
        internal string InstallationLabel(PoleInstallation installation)
        {
            return installation.Key + ((installation.Note.Length > 0 ? StringTable.GetString3296() + installation.Note + StringTable.GetString371() : StringTable.GetString30()));
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId VruId(VruRecord vru)
        {
            return vru.Id;
        }

        /// <summary>
        /// True only for a non-empty TextString, which lets a Where step drop blank attributes
        /// before they are sorted or read.
        /// </summary>
        internal bool HasText2(Autodesk.AutoCAD.DatabaseServices.AttributeReference attribute)
        {
            return attribute.TextString.Length > 0;
        }

        /// <summary>
        /// Returns the Y coordinate of the attribute's position, usable as a key that orders
        /// attributes vertically.
        /// </summary>
        internal double TextY(Autodesk.AutoCAD.DatabaseServices.AttributeReference attribute)
        {
            return attribute.Position.Y;
        }

        internal string TextValue2(Autodesk.AutoCAD.DatabaseServices.AttributeReference attribute)
        {
            return attribute.TextString;
        }

        /// <summary>
        /// Expands one consumer into one tuple per slot, numbered from 1 to Count. The consumer and
        /// its index are captured in a ConsumerRange so that MakeLoadTuple can build each tuple.
        /// Math.Max makes a Count of zero or less produce a single slot rather than an empty range,
        /// and it also keeps Enumerable.Range from getting a negative count, which would throw. For
        /// example, Count 3 gives slots 1, 2 and 3, while Count 0 gives slot 1 only.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<(int Apt, int Floor, int Total, Ixdavel.Core.Loads.Consumer C)> ConsumerSlots(Ixdavel.Core.Loads.Consumer consumer, int index)
        {
            ConsumerRange range = new()
            {
                index2 = index,
                consumer2 = consumer
            };
            return Enumerable.Range(1, Math.Max(1, range.consumer2.Count)).Select(range.MakeLoadTuple);
        }

        internal string LineLayoutName(LineLayout layout)
        {
            return layout.Line.Name;
        }

        /// <summary>
        /// For a (Body, At, C) crossing tuple, returns the At position, which makes it an ordering
        /// key along the line.
        /// </summary>
        internal double HasSpans((Autodesk.AutoCAD.DatabaseServices.ObjectId Body, double At, CrossingRecord C) c)
        {
            return c.At;
        }

        /// <summary>
        /// True when the piece's laying kind differs from the GetString4877 entry. The comparison
        /// is exact and case-sensitive.
        /// </summary>
        internal bool HasNonDefaultLaying(LinePiece piece)
        {
            return piece.Laying.Kind != StringTable.GetString4877();
        }

        /// <summary>
        /// This overload takes the (L, At, P, StraightAhead) tuple and returns only its
        /// StraightAhead flag. The tuple type decides which overload is chosen.
        /// </summary>
        internal bool HasSpans((KlLineRecord L, double At, Ixdavel.Core.Kl.RoutePoint P, bool StraightAhead) x)
        {
            return x.StraightAhead;
        }

        /// <summary>
        /// Pairs the line's handle text, obtained from CableLayout.HandleOf on its id, with its
        /// name.
        /// </summary>
        internal (string Number, string Name) LineIdAndName(KlLineRecord line)
        {
            return (Ixdavel.Acad.CableLayout.HandleOf(line.Id), line.Name);
        }

        internal string LayingKindOf(LinePiece piece)
        {
            return piece.Laying.Kind;
        }

        /// <summary>
        /// Builds a group caption in four parts: the laying-kind title from LayingKinds.Title, a
        /// separator, the summed piece lengths formatted by App.Num with the GetString1718 format,
        /// and a suffix. For example, pieces of 12.5 and 7.5 sum to 20, and that total is what gets
        /// formatted. The summing delegate is the cached LengthSelector.
        /// </summary>
        internal string GetGroupKey(System.Linq.IGrouping<string, LinePiece> group)
        {
            return Ixdavel.Core.Kl.LayingKinds.Title(group.Key) + StringTable.GetString53() + App.Num(group.Sum(LengthSelector ??= new Func<LinePiece, double>(Instance.PieceLength)), StringTable.GetString1718()) + StringTable.GetString1912();
        }

        internal double PieceLength(LinePiece piece)
        {
            return piece.Length;
        }

        /// <summary>
        /// Returns the span width T minus F. For example, (2.5, 10) gives 7.5, and a reversed pair
        /// gives a negative value.
        /// </summary>
        internal double HasTagKindX((double F, double T) x)
        {
            return x.T - x.F;
        }

        internal bool IsNonEmpty7(string text)
        {
            return text.Length > 0;
        }

        /// <summary>
        /// Returns the start F of an (F, T) pair, usable as a sort key.
        /// </summary>
        internal double GetTupleWeight((double F, double T) p)
        {
            return p.F;
        }

        /// <summary>
        /// Returns the end T of an (F, T) pair.
        /// </summary>
        internal double FormatPoleTuple((double F, double T) p)
        {
            return p.T;
        }

        /// <summary>
        /// True when either of the two table strings occurs anywhere in the text, using an ordinal,
        /// case-sensitive Contains.
        /// </summary>
        internal bool HasTagPair(string text)
        {
            return text.Contains(StringTable.LoadString17099()) || text.Contains(StringTable.GetString5857());
        }

        /// <summary>
        /// An occupancy counts as a reserve when ReserveOfLineId is non-empty.
        /// </summary>
        internal bool HasReserve(Ixdavel.Core.Kl.CableOccupancy occupancy)
        {
            return occupancy.ReserveOfLineId.Length > 0;
        }

        /// <summary>
        /// Null filter for line sequences. IsLineNotNull, IsLineSet, IsLineSelected,
        /// IsLineNonNullAlt and IsLineNotNullOther do the same test.
        /// </summary>
        internal bool IsLinePresent(KlLineRecord line)
        {
            return line != null;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineObjectId2(KlLineRecord line)
        {
            return line.Id;
        }

        /// <summary>
        /// This CalcResultOf overload takes a (Name, Label) pair and is true when the label is
        /// non-empty. The other CalcResultOf overloads differ only in tuple type and return an id
        /// or a double.
        /// </summary>
        internal bool CalcResultOf((string Name, string Label) pair)
        {
            return pair.Label.Length > 0;
        }

        internal bool IsLineNotNull(KlLineRecord line)
        {
            return line != null;
        }

        internal string LineNameOf4(KlLineRecord line)
        {
            return line.Name;
        }

        internal bool IsLineSet(KlLineRecord line)
        {
            return line != null;
        }

        /// <summary>
        /// Identity selector. It returns the same line reference, so a query can select or group
        /// lines by themselves. LineAsIs does the same.
        /// </summary>
        internal KlLineRecord AsLine(KlLineRecord line)
        {
            return line;
        }

        internal string LineNameText(KlLineRecord line)
        {
            return line.Name;
        }

        internal bool IsTrenchSet(TrenchRecord trench)
        {
            return trench != null;
        }

        internal string LineNameCopy(KlLineRecord line)
        {
            return line.Name;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineObjectIdCopy(KlLineRecord line)
        {
            return line.Id;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForList(KlLineRecord line)
        {
            return line.Id;
        }

        internal string LineNameForList(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameForSort(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// Identity projection for strings. PassThroughName does the same.
        /// </summary>
        internal string PassThroughText3(string text)
        {
            return text;
        }

        /// <summary>
        /// From a (Name, Need) pair, returns only the name.
        /// </summary>
        internal string GetCalcLineName((string Name, int Need) pair)
        {
            return pair.Name;
        }

        internal string PipeRunName(Ixdavel.Acad.CableLayout.PipeRun run)
        {
            return run.Line.Name;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForBind(KlLineRecord line)
        {
            return line.Id;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForGroup(KlLineRecord line)
        {
            return line.Id;
        }

        /// <summary>
        /// Accepts a range only when To exceeds From by more than 1e-9. Empty, reversed and
        /// rounding-noise ranges are all rejected. For example, (3.0, 3.0000000005) gives false and
        /// (3.0, 3.1) gives true.
        /// </summary>
        internal bool GetTupleDistance((double From, double To) r)
        {
            return r.To - r.From > 0.000000001;
        }

        /// <summary>
        /// Length of an (F, T) range as T minus F. GetLineName and GetResult compute the same
        /// difference.
        /// </summary>
        internal double GetTupleValue2((double F, double T) p)
        {
            return p.T - p.F;
        }

        internal string LineNameForBind(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameForKey(KlLineRecord line)
        {
            return line.Name;
        }

        internal double GetLineName((double From, double To) r)
        {
            return r.To - r.From;
        }

        internal string LineNameForIndex(KlLineRecord line)
        {
            return line.Name;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForIndex(KlLineRecord line)
        {
            return line.Id;
        }

        /// <summary>
        /// Number of lines currently listed as members of the trench. TrenchMembers returns the
        /// same count.
        /// </summary>
        internal int TrenchMemberCount2(TrenchRecord trench)
        {
            return trench.Members.Count;
        }

        /// <summary>
        /// Returns the trench's database handle as a long. This gives a numeric key that stays the
        /// same for the object within the drawing.
        /// </summary>
        internal long TrenchHandle(TrenchRecord trench)
        {
            return trench.Id.Handle.Value;
        }

        internal string LineNameForTag(KlLineRecord line)
        {
            return line.Name;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForTag(KlLineRecord line)
        {
            return line.Id;
        }

        internal string LineNameForFilter(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameForSelect(KlLineRecord line)
        {
            return line.Name;
        }

        internal bool IsLineSelected(KlLineRecord line)
        {
            return line != null;
        }

        internal string LineNameForOrder(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameForPick(KlLineRecord line)
        {
            return line.Name;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForPick(KlLineRecord line)
        {
            return line.Id;
        }

        internal bool IsLineNonNullAlt(KlLineRecord line)
        {
            return line != null;
        }

        internal KlLineRecord LineAsIs(KlLineRecord line)
        {
            return line;
        }

        /// <summary>
        /// Asks the line for its cable count against CableLayout.Reference. LineCableCountAlt and
        /// LineCableCountOther make the identical call.
        /// </summary>
        internal int LineCableCount(KlLineRecord line)
        {
            return line.Cables(Ixdavel.Acad.CableLayout.Reference);
        }

        internal string LineNameForJoin(KlLineRecord line)
        {
            return line.Name;
        }

        internal int LineCableCountAlt(KlLineRecord line)
        {
            return line.Cables(Ixdavel.Acad.CableLayout.Reference);
        }

        internal int LineCableCountOther(KlLineRecord line)
        {
            return line.Cables(Ixdavel.Acad.CableLayout.Reference);
        }

        internal string LineNameForGroupKey(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// The tuple order (Id, Slot) and the order (Slot, Id) are different C# types. That lets
        /// CalcLineName, CalcResultOf and LabelText each have one overload per order. This one
        /// returns the Slot text.
        /// </summary>
        internal string CalcLineName((Autodesk.AutoCAD.DatabaseServices.ObjectId Id, string Slot) x)
        {
            return x.Slot;
        }

        /// <summary>
        /// Returns the id from an (Id, Slot) tuple.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.ObjectId CalcResultOf((Autodesk.AutoCAD.DatabaseServices.ObjectId Id, string Slot) x)
        {
            return x.Id;
        }

        /// <summary>
        /// Returns the Slot text from a (Slot, Id) tuple.
        /// </summary>
        internal string LabelText((string Slot, Autodesk.AutoCAD.DatabaseServices.ObjectId Id) x)
        {
            return x.Slot;
        }

        /// <summary>
        /// Returns the id from a (Slot, Id) tuple.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.ObjectId CalcLineName((string Slot, Autodesk.AutoCAD.DatabaseServices.ObjectId Id) x)
        {
            return x.Id;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForWrite(KlLineRecord line)
        {
            return line.Id;
        }

        internal string LineNameForWrite(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameForExport(KlLineRecord line)
        {
            return line.Name;
        }

        internal string PassThroughName(string text)
        {
            return text;
        }

        /// <summary>
        /// True when the trench once recorded members (Recorded above zero) but now has none. For
        /// example, Recorded 2 with no members gives true, and Recorded 0 gives false.
        /// </summary>
        internal bool IsEmptyRecordedTrench(TrenchRecord trench)
        {
            return trench.Recorded > 0 && trench.Members.Count == 0;
        }

        internal bool IsLineNotNullOther(KlLineRecord line)
        {
            return line != null;
        }

        /// <summary>
        /// Returns the line's laying marks as a sequence, so SelectMany can flatten the marks of
        /// many lines.
        /// </summary>
        internal IEnumerable<LayingMark> LayingMarks(KlLineRecord line)
        {
            return line.Laying;
        }

        internal int LayingReserve(LayingMark mark)
        {
            return mark.Reserve;
        }

        /// <summary>
        /// Meant for the indexed Select overload. It drops the id and pairs the name with the
        /// element's zero-based position, which goes into the element named Reserve.
        /// </summary>
        internal (string Name, int Reserve) PairWithIndex((string Name, Autodesk.AutoCAD.DatabaseServices.ObjectId Id) x, int index)
        {
            return (x.Name, index);
        }

        internal int TrenchMembers(TrenchRecord trench)
        {
            return trench.Members.Count;
        }

        internal double SegmentLength(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        /// <summary>
        /// Joins the parts with the GetString1377 separator. JoinRow, JoinRowAlt and JoinRowOther
        /// are identical.
        /// </summary>
        internal string JoinParts2(string[] parts)
        {
            return string.Join(StringTable.GetString1377(), parts);
        }

        /// <summary>
        /// Same test as IsEmptyRecordedTrench, narrowed further to trenches not marked Copied. A
        /// copied empty trench gives false.
        /// </summary>
        internal bool IsUnusedTrench(TrenchRecord trench)
        {
            if (trench.Recorded > 0 && trench.Members.Count == 0)
            {
                return !trench.Copied;
            }
            return false;
        }

        /// <summary>
        /// Prefixes the text with the GetString2241 entry. PrefixWithVcAlt and PrefixWithVcOther do
        /// the same.
        /// </summary>
        internal string PrefixWithVc2(string text)
        {
            return StringTable.GetString2241() + text;
        }

        internal string PrefixWithVcAlt(string text)
        {
            return StringTable.GetString2241() + text;
        }

        internal string PrefixWithVcOther(string text)
        {
            return StringTable.GetString2241() + text;
        }

        /// <summary>
        /// Passes through the candidate's Usable flag, for filtering section candidates.
        /// </summary>
        internal bool IsSectionUsable(Ixdavel.Acad.CableLayout.SectionCandidate candidate)
        {
            return candidate.Usable;
        }

        internal bool IsFeederUsable(Ixdavel.Acad.CableLayout.FeederCandidate candidate)
        {
            return candidate.Usable;
        }

        /// <summary>
        /// Appends the LoadString17100 marker when PoleLayout.IsLine reports the line as such, and
        /// the GetString30 entry otherwise.
        /// </summary>
        internal string LineNameWithKind2(KlLineRecord line)
        {
            return line.Name + ((Ixdavel.Acad.PoleLayout.IsLine(line) ? StringTable.LoadString17100() : StringTable.GetString30()));
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForSet(KlLineRecord line)
        {
            return line.Id;
        }

        internal string LineNameForSet(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// Both table strings must occur in the text. The second is searched only after the first
        /// is found.
        /// </summary>
        internal bool HasTwoTags(string text)
        {
            if (text.Contains(StringTable.GetString9540()))
            {
                return text.Contains(StringTable.GetString5135());
            }
            return false;
        }

        internal string PairCaption2(KlSection.Pair pair)
        {
            return pair.Caption;
        }

        internal double GetResult((double F, double T) p)
        {
            return p.T - p.F;
        }

        internal double CountChildNodes((double F, double T) p)
        {
            return p.F;
        }

        internal double GetObjectId((double F, double T) p)
        {
            return p.T;
        }

        /// <summary>
        /// The overloads that follow take a (Line, F, T, DistM) tuple and each return one element.
        /// This one returns F; CalcLineName returns Line, CalcResultOf returns T, and
        /// FirstComponent returns DistM.
        /// </summary>
        internal double LabelText((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.F;
        }

        internal KlLineRecord CalcLineName((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.Line;
        }

        internal double CalcResultOf((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.T;
        }

        internal double FirstComponent((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.DistM;
        }

        /// <summary>
        /// Same text as LineNameWithKind2, built from the tuple's Line element.
        /// </summary>
        internal string GetCalcLineName((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.Line.Name + ((Ixdavel.Acad.PoleLayout.IsLine(m.Line) ? StringTable.LoadString17100() : StringTable.GetString30()));
        }

        internal double FirstItemMatches((KlLineRecord Line, double F, double T, double DistM) m)
        {
            return m.F;
        }

        internal double FirstOfPair((double F, double T) p)
        {
            return p.F;
        }

        internal double CountNonServiceChildren((double F, double T) p)
        {
            return p.T;
        }

        internal Autodesk.AutoCAD.DatabaseServices.ObjectId LineIdForCable(KlLineRecord line)
        {
            return line.Id;
        }

        internal bool IsNotCable(FeedChecks.TpLine tpLine)
        {
            return !tpLine.IsCable;
        }

        internal double TableWidthSum(Ixdavel.Core.Scheme.OneLineTable table)
        {
            return table.Widths.Sum();
        }

        /// <summary>
        /// True when the point lies at (5, 0) within 1e-6 on each axis. For example, (5.0000004,
        /// -0.0000002) passes, while (5.00001, 0) fails on X.
        /// </summary>
        internal bool IsOriginFive(Ixdavel.Core.Kl.RoutePoint point)
        {
            if (Math.Abs(point.X - 5.0) < 0.000001)
            {
                return Math.Abs(point.Y) < 0.000001;
            }
            return false;
        }

        /// <summary>
        /// Same tolerance test as IsOriginFive, for the point (45, 0).
        /// </summary>
        internal bool IsOriginFortyFive(Ixdavel.Core.Kl.RoutePoint point)
        {
            if (Math.Abs(point.X - 45.0) < 0.000001)
            {
                return Math.Abs(point.Y) < 0.000001;
            }
            return false;
        }

        /// <summary>
        /// Formats the point as X and Y between the opening and closing table strings, with
        /// GetString509 between them. Both coordinates use the GetString512 format string. No
        /// format provider is passed, so the current culture applies.
        /// </summary>
        internal string RoutePointText(Ixdavel.Core.Kl.RoutePoint point)
        {
            return StringTable.GetString3296() + point.X.ToString(StringTable.GetString512()) + StringTable.GetString509() + point.Y.ToString(StringTable.GetString512()) + StringTable.GetString371();
        }

        internal bool HasTwoMembers(TrenchRecord trench)
        {
            return trench.Members.Count == 2;
        }

        /// <summary>
        /// Builds text from the trench name, a table string, the member count and the closing mark.
        /// </summary>
        internal string TrenchSummaryText(TrenchRecord trench)
        {
            return trench.Name + StringTable.Text710() + trench.Members.Count + StringTable.GetString371();
        }

        internal double SegmentLengthAlt(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        internal double SegmentDigVolume(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.DigM3;
        }

        /// <summary>
        /// True for any segment whose cable count is not exactly two. IsNotTwoCables does the same.
        /// </summary>
        internal bool HasNonTwoCables(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.CableCount != 2;
        }

        internal bool HasNoPipe(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.PipeM <= 0.0;
        }

        /// <summary>
        /// A segment with no Type yields null through ?., and null never equals the table string
        /// here. So untyped segments count as not named.
        /// </summary>
        internal bool IsNotTypeNamed(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.Type?.Name != StringTable.GetString3395();
        }

        internal bool HasPipe(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.PipeM > 0.0;
        }

        /// <summary>
        /// Strict comparison: a width of 320 mm is not narrow, while 319 mm is.
        /// </summary>
        internal bool IsNarrow(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.WidthMm < 320;
        }

        /// <summary>
        /// Builds the cable count, a table string, the type name and a pipe marker when PipeM is
        /// positive. A null type name adds nothing to the concatenation.
        /// </summary>
        internal string SegmentTypeText(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.CableCount + StringTable.LoadString17101() + segment.Type?.Name + ((segment.PipeM > 0.0 ? StringTable.LoadString17102() : StringTable.GetString30()));
        }

        internal double SegmentLengthV(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        internal bool IsTrenchEmpty(TrenchRecord trench)
        {
            return trench.Members.Count == 0;
        }

        internal bool ContainsDbA(string text)
        {
            return text.Contains(StringTable.LookupString16380());
        }

        /// <summary>
        /// Compares the id's runtime class DXF name with the table entry. This reads class
        /// information only and does not open the object.
        /// </summary>
        internal bool HasDxfName(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return id.ObjectClass.DxfName == StringTable.GetString454();
        }

        /// <summary>
        /// True when the run length differs from 4.11 m by more than 0.01. For example, 4.115 gives
        /// a difference of 0.005 and returns false, while 4.125 gives 0.015 and returns true.
        /// </summary>
        internal bool IsPipeLengthOff(Ixdavel.Acad.CableLayout.PipeRun run)
        {
            return Math.Abs(run.LengthM - 4.11) > 0.01;
        }

        internal string PipeRunLabel(Ixdavel.Acad.CableLayout.PipeRun run)
        {
            // Builds the line name, a separator, the run length formatted with GetString2051 and a
            // suffix.
            return run.Line.Name + StringTable.GetString53() + run.LengthM.ToString(StringTable.GetString2051()) + StringTable.GetString1912();
        }

        internal string SheetName2(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the sheet name. The three methods that follow each
        /// test against a different table entry.
        /// </summary>
        internal bool IsSheetZu(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2693();
        }

        internal bool IsSheetZw(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2697();
        }

        internal bool IsSheetZk(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2621();
        }

        internal bool IsSheetZq(Ixdavel.Core.Export.XlsxSheet sheet)
        {
            return sheet.Name == StringTable.GetString2685();
        }

        /// <summary>
        /// Erased ids are rejected first, so the class name is only read for objects that are not
        /// erased.
        /// </summary>
        internal bool IsLiveNamed(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            if (!id.IsErased)
            {
                return id.ObjectClass.DxfName == StringTable.GetString599();
            }
            return false;
        }

        /// <summary>
        /// A null dictionary gives false instead of throwing. A missing key yields null from
        /// GetValueOrDefault, and that null is what gets compared.
        /// </summary>
        internal bool HasFlagValue(Dictionary<string, string> values)
        {
            if (values != null)
            {
                return values.GetValueOrDefault(StringTable.GetString1397()) == StringTable.GetString4278();
            }
            return false;
        }

        /// <summary>
        /// A missing key falls back to the GetString30 entry. Unlike HasFlagValue there is no null
        /// guard, and GetValueOrDefault throws ArgumentNullException for a null dictionary.
        /// </summary>
        internal string FlagValueOrEmpty(Dictionary<string, string> values)
        {
            return values.GetValueOrDefault(StringTable.GetString459()) ?? StringTable.GetString30();
        }

        /// <summary>
        /// Both table strings must occur in the text. The second is searched only when the first is
        /// found.
        /// </summary>
        internal bool ContainsDbgCdb(string text)
        {
            if (text.Contains(StringTable.LookupString16393()))
            {
                return text.Contains(StringTable.LoadString11183());
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the pipe outer size is present and exactly 110 and the cable
        /// diameter is within 1e-9 of 42. For example, (110, 42) gives false, (110, 40) gives true,
        /// and no pipe with diameter 42 gives true.
        /// </summary>
        internal bool IsNotStandardPipe(Ixdavel.Core.Kl.SectionCable cable)
        {
            if (cable.PipeOuterMm.GetValueOrDefault() == 110.0 && cable.PipeOuterMm.HasValue)
            {
                return Math.Abs(cable.DiameterMm - 42.0) > 0.000000001;
            }
            return true;
        }

        internal double? PipeOuterValue(Ixdavel.Core.Kl.SectionCable cable)
        {
            return cable.PipeOuterMm;
        }

        internal double DiameterValue(Ixdavel.Core.Kl.SectionCable cable)
        {
            return cable.DiameterMm;
        }

        /// <summary>
        /// True when any part contains the LoadString17103 entry. The search stops at the first
        /// match, and an empty array gives false. The matcher delegate is cached in TagXMatcher.
        /// </summary>
        internal bool AnyNamedTag(string[] parts)
        {
            return parts.Any(TagXMatcher ??= new Func<string, bool>(Instance.ContainsDix));
        }

        internal bool ContainsDix(string text)
        {
            return text.Contains(StringTable.LoadString17103());
        }

        internal string JoinRow(string[] parts)
        {
            return string.Join(StringTable.GetString1377(), parts);
        }

        /// <summary>
        /// Reads parts[1], so the array must hold at least two parts or an IndexOutOfRangeException
        /// is thrown. SecondPartIsAhwAlt and SecondPartIsAhwOther are identical.
        /// </summary>
        internal bool SecondPartIsAhw(string[] parts)
        {
            return parts[1] == StringTable.GetString3477();
        }

        internal bool SecondPartIsAhwAlt(string[] parts)
        {
            return parts[1] == StringTable.GetString3477();
        }

        internal string JoinRowAlt(string[] parts)
        {
            return string.Join(StringTable.GetString1377(), parts);
        }

        /// <summary>
        /// Compares the first part with the GetString3433 entry. An empty array throws.
        /// </summary>
        internal bool FirstPartIsAha(string[] parts)
        {
            return parts[0] == StringTable.GetString3433();
        }

        internal string JoinRowOther(string[] parts)
        {
            return string.Join(StringTable.GetString1377(), parts);
        }

        internal IEnumerable<Ixdavel.Core.Reference.InstallationRow> InstallationRows2(Ixdavel.Core.Reference.InstallationInfo info)
        {
            return info.Rows;
        }

        /// <summary>
        /// Ordinal prefix test on the row name.
        /// </summary>
        internal bool NameStartsCxr(Ixdavel.Core.Reference.InstallationRow row)
        {
            return row.Name.StartsWith(StringTable.GetString13243(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Requires the note to contain the table string and Qty to lie within 0.051 of 12.3. A
        /// null Qty becomes 0 and fails. For example, 12.35 passes with a difference of 0.05, while
        /// 12.36 fails with 0.06.
        /// </summary>
        internal bool HasMatchingQty(Ixdavel.Core.Reference.InstallationRow row)
        {
            if (row.Note.Contains(StringTable.LoadString17104()))
            {
                return Math.Abs(row.Qty.GetValueOrDefault() - 12.3) < 0.051;
            }
            return false;
        }

        /// <summary>
        /// Builds the name, the quantity and the note with table separators between them. A null
        /// Qty adds nothing to the text.
        /// </summary>
        internal string RowSummary(Ixdavel.Core.Reference.InstallationRow row)
        {
            return row.Name + StringTable.GetString1342() + row.Qty + StringTable.GetString1344() + row.Note;
        }

        /// <summary>
        /// Same shape as AnyNamedTag, using the LoadString17105 entry and the TagYMatcher cache.
        /// </summary>
        internal bool AnyTagY(string[] parts)
        {
            return parts.Any(TagYMatcher ??= new Func<string, bool>(Instance.ContainsDIy));
        }

        internal bool ContainsDIy(string text)
        {
            return text.Contains(StringTable.LoadString17105());
        }

        internal double SegmentLengthW(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        /// <summary>
        /// Builds the From and To positions, both formatted with GetString514, then the type name,
        /// the width, a table string and the reserve pipe count.
        /// </summary>
        internal string SegmentDescription(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.FromM.ToString(StringTable.GetString514()) + StringTable.GetString2035() + segment.ToM.ToString(StringTable.GetString514()) + StringTable.GetString53() + segment.Type?.Name + StringTable.GetString53() + segment.WidthMm + StringTable.LoadString17106() + segment.ReservePipes;
        }

        /// <summary>
        /// Builds the same From and To range, then the section name and a crossing marker when
        /// AtCrossing is set.
        /// </summary>
        internal string SegmentSectionText(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.FromM.ToString(StringTable.GetString514()) + StringTable.GetString2035() + segment.ToM.ToString(StringTable.GetString514()) + StringTable.GetString53() + segment.Section + ((segment.AtCrossing ? StringTable.LoadString17107() : StringTable.GetString30()));
        }

        /// <summary>
        /// parts[^1] is the last element. An empty array throws.
        /// </summary>
        internal bool LastPartContainsDia(string[] parts)
        {
            return parts[^1].Contains(StringTable.LoadString17108());
        }

        internal bool IsReserveCable(Ixdavel.Core.Kl.SectionCable cable)
        {
            return cable.Reserve;
        }

        internal bool ContainsDia(string text)
        {
            return text.Contains(StringTable.LoadString17109());
        }

        internal bool IsReserveCableAlt(Ixdavel.Core.Kl.SectionCable cable)
        {
            return cable.Reserve;
        }

        internal bool SecondPartIsAhwOther(string[] parts)
        {
            return parts[1] == StringTable.GetString3477();
        }

        /// <summary>
        /// Keeps only ids whose objects are not erased. A null id is not excluded by this test.
        /// IsNotErasedAlt and IsNotErasedOther are identical.
        /// </summary>
        internal bool IsNotErased9(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return !id.IsErased;
        }

        internal bool IsNotErasedAlt(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return !id.IsErased;
        }

        internal bool ContainsDiB(string text)
        {
            return text.Contains(StringTable.LoadString17110());
        }

        internal bool IsNotErasedOther(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return !id.IsErased;
        }

        /// <summary>
        /// Builds the section name, then the GetString2067 marker only for own sections, then the
        /// trench name and the From to To range in the GetString514 format.
        /// </summary>
        internal string SectionDescription(Ixdavel.Core.Kl.TkSection section)
        {
            return section.Name + StringTable.GetString53() + (section.Own ? StringTable.GetString2067() : StringTable.GetString30()) + section.TrenchName + StringTable.GetString53() + section.FromM.ToString(StringTable.GetString514()) + StringTable.GetString2035() + section.ToM.ToString(StringTable.GetString514());
        }

        /// <summary>
        /// A segment counts as unassigned when its Section text is empty.
        /// </summary>
        internal bool HasNoSection(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.Section.Length == 0;
        }

        internal int SectionNumber3(Ixdavel.Core.Kl.TkSection section)
        {
            return section.Number;
        }

        internal double SectionLength(Ixdavel.Core.Kl.TkSection section)
        {
            return section.LengthM;
        }

        internal double SegmentLengthY(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        internal double SectionFrom(Ixdavel.Core.Kl.TkSection section)
        {
            return section.FromM;
        }

        /// <summary>
        /// Only segments at a crossing are considered, and of those only ones with a non-empty
        /// crossing note count.
        /// </summary>
        internal bool HasCrossingNote(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            if (segment.AtCrossing)
            {
                return segment.CrossingNote.Length > 0;
            }
            return false;
        }

        internal bool IsNotAtCrossing(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return !segment.AtCrossing;
        }

        internal bool IsAtCrossing(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.AtCrossing;
        }

        internal bool IsNotAtCrossingAlt(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return !segment.AtCrossing;
        }

        /// <summary>
        /// True when the first part neither equals the GetString3433 entry nor starts with the
        /// GetString7671 entry.
        /// </summary>
        internal bool IsNotAhaNorBvn(string[] parts)
        {
            if (!(parts[0] == StringTable.GetString3433()))
            {
                return !parts[0].StartsWith(StringTable.GetString7671(), StringComparison.Ordinal);
            }
            return false;
        }

        internal string FirstPart2(string[] parts)
        {
            return parts[0];
        }

        internal bool StartsWithAas(string text)
        {
            return text.StartsWith(StringTable.GetString2793(), StringComparison.Ordinal);
        }

        /// <summary>
        /// One step per 50 m, rounded and never below one. Math.Round defaults to rounding halves
        /// to the even number. For example, 20 m gives 0.4, which rounds to 0 and is raised to 1;
        /// 125 m gives 2.5, which rounds to 2; 175 m gives 3.5, which rounds to 4.
        /// </summary>
        internal int SectionSteps(Ixdavel.Core.Kl.TkSection section)
        {
            return Math.Max(1, (int)Math.Round(section.LengthM / 50.0));
        }

        internal string PrefixWithBvn(int value)
        {
            return StringTable.GetString7671() + value;
        }

        /// <summary>
        /// Ignores its argument and allocates a new single-element array holding 1.0 on each call,
        /// so callers never share one array.
        /// </summary>
        internal double[] OneArray(int value)
        {
            return new double[1] { 1.0 };
        }

        /// <summary>
        /// Maps 2 to the GetString2913 entry and any other value to the GetString30 entry.
        /// </summary>
        internal string CodeTextTwo(int value)
        {
            if (value != 2)
            {
                return StringTable.GetString30();
            }
            return StringTable.GetString2913();
        }

        /// <summary>
        /// Maps 26 to the GetString9728 entry and any other value to the GetString30 entry.
        /// </summary>
        internal string CodeTextTwentySix(int value)
        {
            if (value != 26)
            {
                return StringTable.GetString30();
            }
            return StringTable.GetString9728();
        }

        /// <summary>
        /// Builds the table title, the number of header columns and the number of rows, joined with
        /// table strings.
        /// </summary>
        internal string DocTableSummary(DocTable table)
        {
            return table.Title + StringTable.LoadString17111() + table.Head.Length + StringTable.GetString501() + table.Rows.Count;
        }

        internal bool StartsWithBvn(string text)
        {
            return text.StartsWith(StringTable.GetString7671(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Exact comparison of the line name with a table entry. The later IsNamed methods follow
        /// the same pattern.
        /// </summary>
        internal bool IsNamedBIW(KlLineRecord line)
        {
            return line.Name == StringTable.GetString6284();
        }

        internal bool IsNamedAIK(KlLineRecord line)
        {
            return line.Name == StringTable.GetString3556();
        }

        internal bool HasTwoMembersAlt(TrenchRecord trench)
        {
            return trench.Members.Count == 2;
        }

        internal string LineNameCopyTwo(KlLineRecord line)
        {
            return line.Name;
        }

        internal string LineNameCopyThree(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// Compares with the GetString3423 entry, while IsLayingAgV uses GetString3422. The two are
        /// separate table entries.
        /// </summary>
        internal bool IsLayingAgv(LinePiece piece)
        {
            return piece.Laying.Kind == StringTable.GetString3423();
        }

        internal double PieceLengthE(LinePiece piece)
        {
            return piece.Length;
        }

        internal bool IsLayingAgV(LinePiece piece)
        {
            return piece.Laying.Kind == StringTable.GetString3422();
        }

        internal double PieceLengthF(LinePiece piece)
        {
            return piece.Length;
        }

        internal bool IsLayingAgvAlt(LinePiece piece)
        {
            return piece.Laying.Kind == StringTable.GetString3423();
        }

        internal double PieceLengthG(LinePiece piece)
        {
            return piece.Length;
        }

        internal double SegmentLengthAa(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM;
        }

        internal bool IsNotTwoCables(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.CableCount != 2;
        }

        /// <summary>
        /// Builds the segment length formatted with GetString1718, a table string, the cable count
        /// and a closing string.
        /// </summary>
        internal string SegmentCableText(Ixdavel.Core.Kl.TrenchSegment segment)
        {
            return segment.LengthM.ToString(StringTable.GetString1718()) + StringTable.GetString5429() + segment.CableCount + StringTable.LoadString17112();
        }

        /// <summary>
        /// Requires a rating of exactly 250.0 kVA, using exact double equality, and a Connection
        /// that starts with the table entry under ordinal comparison.
        /// </summary>
        internal bool IsStandardTransformer(Ixdavel.Core.Reference.TransformerInfo transformer)
        {
            if (transformer.SnKva == 250.0)
            {
                return transformer.Connection.StartsWith(StringTable.LoadString17113(), StringComparison.Ordinal);
            }
            return false;
        }

        internal bool IsNamedAIKAlt(KlLineRecord line)
        {
            return line.Name == StringTable.GetString3556();
        }

        internal bool IsNamedBIWAlt(KlLineRecord line)
        {
            return line.Name == StringTable.GetString6284();
        }

        internal bool IsNamedBIr(KlLineRecord line)
        {
            return line.Name == StringTable.GetString6275();
        }

        internal bool IsNamedAIKOther(KlLineRecord line)
        {
            return line.Name == StringTable.GetString3556();
        }

        internal bool IsNamedBIrAlt(KlLineRecord line)
        {
            return line.Name == StringTable.GetString6275();
        }

        /// <summary>
        /// True for results that are not post-emergency and whose line name starts with the table
        /// entry. DescribeCountedItem selects the post-emergency results instead.
        /// </summary>
        internal bool FirstItemMatches((Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) c)
        {
            if (!c.In.PostEmergency)
            {
                return c.In.LineName.StartsWith(StringTable.LoadString17114(), StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Builds the wire text, a separator, the length formatted with GetString1718 and a suffix.
        /// </summary>
        internal string WireText(Ixdavel.Core.Calc.SegmentResult result)
        {
            return result.WireText + StringTable.GetString53() + result.LengthM.ToString(StringTable.GetString1718()) + StringTable.GetString1912();
        }

        internal bool DescribeCountedItem((Ixdavel.Core.Calc.CalcInput In, Ixdavel.Core.Calc.CalcResult R) c)
        {
            return c.In.PostEmergency;
        }

        /// <summary>
        /// Builds the substation name, a separator and the value of its Check. SubstationCheckAlt
        /// is identical.
        /// </summary>
        internal string SubstationCheck(Ixdavel.Core.Calc.SubstationResult result)
        {
            return result.Name + StringTable.GetString1342() + result.Check.Value;
        }

        internal string SubstationCheckAlt(Ixdavel.Core.Calc.SubstationResult result)
        {
            return result.Name + StringTable.GetString1342() + result.Check.Value;
        }

        internal bool FirstIsXQ(string[] parts)
        {
            return parts[0] == StringTable.GetString2424();
        }

        internal bool SecondContainsDid(string[] parts)
        {
            return parts[1].Contains(StringTable.LoadString17115());
        }

        internal bool SecondContainsDiE(string[] parts)
        {
            return parts[1].Contains(StringTable.LoadString17116());
        }

        /// <summary>
        /// Reads parts[2] only after the first two conditions pass. Any array that reaches that
        /// point must therefore hold at least three parts.
        /// </summary>
        internal bool IsBiwCgoCac(string[] parts)
        {
            if (parts[0] == StringTable.GetString6284() && parts[1].Contains(StringTable.GetString11468()))
            {
                return parts[2] == StringTable.GetString10820();
            }
            return false;
        }

        internal bool StartsWithDie(string text)
        {
            return text.StartsWith(StringTable.LoadString17117(), StringComparison.Ordinal);
        }

        internal string JoinWithBx(string[] parts)
        {
            return string.Join(StringTable.GetString150(), parts);
        }

        /// <summary>
        /// True only when the first part equals one of five table entries. Any other value, or an
        /// empty array, fails; the empty array throws.
        /// </summary>
        internal bool IsKnownFirstPart(string[] parts)
        {
            string text = parts[0];
            if (!(text == StringTable.GetString3556() || text == StringTable.GetString6284() || text == StringTable.GetString6275() || text == StringTable.GetString2420() || text == StringTable.GetString2424()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses parts 0, 1, 2, 4 and 6 with table separators between them, skipping parts 3 and 5.
        /// The array must hold at least seven elements.
        /// </summary>
        internal string RowTextFromParts(string[] parts)
        {
            return parts[0] + StringTable.GetString53() + parts[1] + StringTable.GetString53() + parts[2] + StringTable.LoadString17118() + parts[4] + StringTable.LookupString16520() + parts[6] + StringTable.Text1024();
        }
    }
}
