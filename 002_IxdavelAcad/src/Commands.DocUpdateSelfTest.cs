/*
 * Runs an end-to-end check of document updating on the open drawing. It computes the document
 * tables, inserts a lengthened table, a notes table, a spec, a journal and a paged BOM at fixed
 * offsets, then edits them: it erases notes and scheme blocks, appends a row and changes a line's
 * parallel count. It then reads the drawing back to verify grouping, layers, scheme placement, the
 * saved origin and the resulting report items. Each stage runs in its own transaction and commits
 * before the next stage reads its results. Failed checks go to UpdProblems and facts to UpdLog; an
 * exception ends the checks, and the report and verdict are written afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

#nullable enable
namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Lazily cached delegates, assigned with ??= on first use in UpdateDocument2 and reused
        /// afterwards; each wraps a method of the Instance current at that first use.
        /// </summary>
        public static Func<(string, string, DocTable), bool>? HasNotesFilter;

        public static Func<(ObjectId, string), string>? EntryKeySelector;

        public static Func<IGrouping<string, (ObjectId, string)>, string>? GroupKeySelector;

        public static Func<IGrouping<string, (ObjectId, string)>, ObjectId>? GroupFirstIdSelector;

        public static Func<KlLineRecord, bool>? LineNamePredicate;

        public static Func<string, bool>? MarkerTextPredicate;

        public static Predicate<ReportItem>? KeyPrefixPredicate;

        public static Predicate<ReportItem>? OldKeyPredicate;

        internal void UpdateDocument2()
		{
			Database database = Doc.Database;
			// Both collections are emptied first so the report written at the end covers only this
			// run.
			UpdLog.Clear();
			UpdProblems.Clear();
			try
			{
				NoteGroupMatcher matcher = new NoteGroupMatcher();
				ProjectSettings projectSettings = ProjectSettings.Load(database);
				ClearReportedWarnings(database);
				// Sets the database's current colour to ACI 1, so entities created later without
				// their own colour get it.
				database.Cecolor = Color.FromColorIndex(ColorMethod.ByAci, 1);
				DrawingMath.Override = UpdTh;
				double unitsPerPaperMm = projectSettings.UnitsPerPaperMm;
				List<(string, string, DocTable)> list;
				using (Transaction tx = database.TransactionManager.StartTransaction())
				{
					// The first transaction only calculates; its committed result is a list of
					// (key, key, table) parts that the later stages place.
					list = Documents.CalcParts(NetCalc.CalculateAll(database, tx, projectSettings), projectSettings, false);
					tx.Commit();
				}
				// FirstOrDefault returns a default tuple with a null table when nothing matches.
				// The null check below catches that case for either search.
				matcher.withNotes = list.FirstOrDefault(HasNotesFilter ??= Instance.GetTupleDistance);
				(string, string, DocTable) filled = list.FirstOrDefault(matcher.HasChangedNotes);
				if (matcher.withNotes.Item3 == null || filled.Item3 == null)
				{
					// The exception is caught below and recorded as a problem, so the later stages
					// are skipped.
					throw new InvalidOperationException(StringTable.CachedString17686());
				}
				// Both keys are built by JoinKeys from the tuple's two strings and are looked up
				// again in ScanPlacedTables in the third stage.
				_updLongKey = JoinKeys(filled.Item1, filled.Item2);
				_updNotesKey = JoinKeys(matcher.withNotes.Item1, matcher.withNotes.Item2);
				// Offsets are given in paper millimetres and scaled to drawing units. With
				// UnitsPerPaperMm = 1 the anchors are (20000,0), (20000,-30000), (60000,0),
				// (60000,-30000) and (100000,0); with 0.001 they become (20,0), (20,-30) and so
				// on.
				Point3d anchor = new Point3d(20000.0 * unitsPerPaperMm, 0.0, 0.0);
				Point3d anchor2 = new Point3d(20000.0 * unitsPerPaperMm, -30000.0 * unitsPerPaperMm, 0.0);
				Point3d anchor3 = new Point3d(60000.0 * unitsPerPaperMm, 0.0, 0.0);
				Point3d anchor4 = new Point3d(60000.0 * unitsPerPaperMm, -30000.0 * unitsPerPaperMm, 0.0);
				Point3d anchor5 = new Point3d(100000.0 * unitsPerPaperMm, 0.0, 0.0);
				using (Transaction tx2 = database.TransactionManager.StartTransaction())
				{
					RowSource rowSource = new RowSource();
					rowSource.table = filled.Item3;
					// Copies the changed-notes table's layout but fills Rows from
					// rowSource.GetRows for indices 0 to 29. The third stage expects this table to
					// span at least two tables and two frames.
					DocTable table = new DocTable
					{
						Title = rowSource.table.Title,
						Head = rowSource.table.Head,
						Widths = rowSource.table.Widths,
						Left = rowSource.table.Left,
						HeaderHeight = rowSource.table.HeaderHeight,
						Groups = rowSource.table.Groups,
						TitleHeight = rowSource.table.TitleHeight,
						Rows = Enumerable.Range(0, 30).SelectMany<int, string[]>(rowSource.GetRows).ToList()
					};
					InsertDocument(database, tx2, projectSettings, table, _updLongKey, anchor, UpdTh, StringTable.PK(), 0, new Dictionary<string, string> { [StringTable.GQ()] = StringTable.GetString342(), [StringTable.zM()] = StringTable.GetString342() }, StringTable.sW());
					InsertDocument(database, tx2, projectSettings, matcher.withNotes.Item3, _updNotesKey, anchor2, UpdTh, null, 0, new Dictionary<string, string> { [StringTable.GQ()] = StringTable.GetString342(), [StringTable.zM()] = StringTable.GetString342() }, StringTable.sW());
					// BOM rows are collected for an empty pole list, and the warnings text is
					// shared by both the spec and the BOM.
					List<BomRow> rows = CollectBomRows(database, tx2, new List<PoleRecord>(), projectSettings, out List<string> _, out string warnings);
					DocTable specDoc = Tables.SpecDoc(rows, warnings);
					InsertDocument(database, tx2, projectSettings, specDoc, StringTable.kv(), anchor3, UpdTh, StringTable.PK(), 0, DescribeIdList((List<PoleRecord>?)null), StringTable.aaP());
					InsertDocument(database, tx2, projectSettings, CableLayout.Journal(database, tx2, projectSettings), StringTable.BgZ(), anchor4, UpdTh, null, 0, null, StringTable.aaP());
					SaveExtraWorks(database, tx2, new List<string[]>());
					// The set of entity ids is taken before the paged insert and passed to
					// Tables.ToView together with the same anchor.
					HashSet<ObjectId> knownEnts = Tables.Snapshot(database, tx2);
					List<ObjectId> source = Tables.InsertPaged(database, tx2, Tables.Bom(database, rows, warnings), anchor5, projectSettings, out _, out _, out _, null, null, 0, StringTable.GetString30(), StringTable.bbf(), 0);
					Tables.ToView(database, tx2, knownEnts, anchor5, UpdTh);
					// The last id returned by InsertPaged is opened as a Table. InsertRows at
					// index Rows.Count appends one row after the last, using that last row's
					// height.
					Table bomTable = (Table)tx2.GetObject(source[source.Count - 1], OpenMode.ForWrite);
					bomTable.InsertRows(bomTable.Rows.Count, bomTable.Rows[bomTable.Rows.Count - 1].Height, 1);
					// After the insert, lastRow indexes the new row, whose cells 1, 5 and 6 are
					// then filled.
					int lastRow = bomTable.Rows.Count - 1;
					bomTable.Cells[lastRow, 1].TextString = StringTable.CachedString17687();
					bomTable.Cells[lastRow, 5].TextString = StringTable.CachedString17688();
					bomTable.Cells[lastRow, 6].TextString = StringTable.GetString13();
					tx2.Commit();
				}
				using (Transaction tx3 = database.TransactionManager.StartTransaction())
				{
					// The third stage reads back what was committed. Indexing groups or placed
					// with a missing key throws KeyNotFoundException, which ends up as a problem
					// entry.
					Dictionary<string, DocGroup> groups = GroupModelSpaceByKey(database, tx3);
					DocGroup specGroup = groups[StringTable.kv()];
					// Signature, frames, corner and sorted sheet labels are stored in fields
					// rather than locals, so they outlive this method.
					_updSpecSig = specGroup.Signature;
					_updSpecFrames = specGroup.Frames.ToList();
					_updSpecCorner = FindAnchorPoint(specGroup.ReadTables(tx3), UpdTh);
					_updSpecSheets = SortedHandleLabels(tx3, specGroup.Frames);
					Dictionary<string, (Point3d, List<ObjectId>)> placed = ScanPlacedTables(database, tx3);
					// The long table is found through ScanPlacedTables by its joined key, not
					// through groups.
					DocGroup longGroup = CollectGroup(tx3, placed[_updLongKey].Item2, _updLongKey);
					_updLongFrames = longGroup.Frames.ToList();
					_updLongCorner = FindAnchorPoint(longGroup.ReadTables(tx3), UpdTh);
					UpdLog.AppendLine(StringTable.CachedString17689() + filled.Item1 + StringTable.CachedString17690() + longGroup.ReadTables(tx3).Count + StringTable.Dkh() + longGroup.Frames.Count + StringTable.CachedString17691() + specGroup.ReadTables(tx3).Count + StringTable.Dkh() + specGroup.Frames.Count + StringTable.bbI() + string.Join(StringTable.GetString149(), _updSpecSheets));
					UpdLog.AppendLine(StringTable.CachedString17692() + JoinDistinctLayers(tx3, specGroup.Parts.Concat(longGroup.Parts)) + StringTable.CachedString17693() + JoinDistinctLayers(tx3, specGroup.Frames.Concat(longGroup.Frames)));
					// Fewer than two tables or two frames means the 30-block table did not split.
					if (longGroup.ReadTables(tx3).Count < 2 || longGroup.Frames.Count < 2)
					{
						UpdProblems.Add(StringTable.CachedString17694());
					}
					// The layers of all parts and frames of both groups, joined as distinct names,
					// must equal one exact expected string.
					if (JoinDistinctLayers(tx3, specGroup.Parts.Concat(longGroup.Parts).Concat(specGroup.Frames).Concat(longGroup.Frames)) != StringTable.CachedString17685())
					{
						UpdProblems.Add(StringTable.CachedString17695());
					}
					DocGroup notesGroup = CollectGroup(tx3, placed[_updNotesKey].Item2, _updNotesKey);
					int erasedNotes = 0;
					// A note part is erased only when its stored data exists and has the expected
					// value under the expected key. Parts without data are kept; erasedNotes
					// reaching zero is reported later.
					foreach (ObjectId item in notesGroup.Parts)
					{
						Dictionary<string, string>? data = NzStore.Read(tx3, tx3.GetObject(item, OpenMode.ForRead));
						string? valueOrDefault;
						if (data == null)
						{
							valueOrDefault = null;
						}
						else
						{
							valueOrDefault = data.GetValueOrDefault(StringTable.BSz());
						}
						if (valueOrDefault == StringTable.EG())
						{
							tx3.GetObject(item, OpenMode.ForWrite).Erase();
							erasedNotes++;
						}
					}
					Table journal = groups[StringTable.BgZ()].ReadTables(tx3)[0];
					// UpgradeOpen makes the journal table writable before its last row's first
					// cell is overwritten.
					journal.UpgradeOpen();
					journal.Cells[journal.Rows.Count - 1, 0].TextString = StringTable.CachedString17696();
					// First throws when FeedChecks.All is empty, which lands in the catch below.
					TpRecord tp = FeedChecks.All(database, tx3).First();
					int erasedScheme = 0;
					foreach (var (objectId, role) in EkScheme.Existing(database, tx3, CableLayout.HandleOf(tp.Id)))
					{
						// Only scheme entities whose role is one of four values are erased; all
						// others are skipped.
						if (!(role == StringTable.BKc()) && !(role == StringTable.BKD()) && !(role == StringTable.CachedString17697()) && !(role == StringTable.CachedString17698()))
						{
							continue;
						}
						tx3.GetObject(objectId, OpenMode.ForWrite).Erase();
						erasedScheme++;
					}
					KlPlan plan = CableLayout.Plan(database, tx3, projectSettings);
					List<(CalcInput, CalcResult)> calc = EkScheme.Calc(database, tx3, projectSettings, tp, plan);
					// Check compares the scheme after erasure with a freshly built layout. Further
					// down, SameComposition must be true and at least one entity must have been
					// erased.
					EkScheme.CheckResult checkResult = EkScheme.Check(database, tx3, projectSettings, CableLayout.HandleOf(tp.Id), OneLineLayout.Build(EkScheme.Model(database, tx3, projectSettings, tp, plan, calc), EkScheme.Rules()), EkScheme.CalcTables(tp, plan, calc), null);
					UpdLog.AppendLine(StringTable.CachedString17699() + erasedNotes + StringTable.CachedString17700() + erasedScheme + StringTable.CachedString17701() + checkResult.SameComposition + StringTable.CachedString17702() + string.Join(StringTable.GetString149(), checkResult.Missing) + StringTable.CachedString17703() + string.Join(StringTable.GetString149(), checkResult.Extra) + StringTable.DOM() + checkResult.Changed);
					OneLineDrawing drawing = OneLineLayout.Build(EkScheme.Model(database, tx3, projectSettings, tp, plan, calc), EkScheme.Rules());
					(Point3d, double)? origin = EkScheme.Origin(database, tx3, CableLayout.HandleOf(tp.Id), drawing, unitsPerPaperMm);
					// Roles can repeat, so GroupBy keeps only the first id per role; without it
					// ToDictionary would throw on duplicate keys.
					Dictionary<string, ObjectId> byRole = EkScheme.Existing(database, tx3, CableLayout.HandleOf(tp.Id))
						.GroupBy(EntryKeySelector ??= Instance.CountChildNodes)
						.ToDictionary(GroupKeySelector ??= Instance.GetGroupKey3, GroupFirstIdSelector ??= Instance.GetFirstId);
					int placedOk = 0;
					int placedCount = 0;
					if (origin.HasValue)
					{
						foreach (OneLineElement element in drawing.Elements)
						{
							if (!byRole.TryGetValue(element.Role, out ObjectId blockId))
							{
								continue;
							}
							if (tx3.GetObject(blockId, OpenMode.ForRead) is not BlockReference blockReference)
							{
								continue;
							}
							placedCount++;
							Point3d position = blockReference.Position;
							// The expected position is the origin plus the element's scaled offset
							// rotated by the origin angle. The tolerance is 1e-6 × max(1, units):
							// for 0.001 units per mm it stays 1e-6, for 10 it is 1e-5.
							if (position.DistanceTo(origin.Value.Item1 + DrawingMath.RotateOffset(element.X * unitsPerPaperMm, element.Y * unitsPerPaperMm, origin.Value.Item2)) < 1E-06 * Math.Max(1.0, unitsPerPaperMm))
							{
								placedOk++;
							}
						}
					}
					UpdLog.AppendLine(StringTable.CachedString17705() + (origin.HasValue ? (StringTable.CachedString17706() + placedOk + StringTable.Ft() + placedCount) : StringTable.CachedString17707()));
					// Fails when there is no origin, when no element matched a block reference, or
					// when any matched block is out of place.
					if (!origin.HasValue || placedCount == 0 || placedOk < placedCount)
					{
						UpdProblems.Add(StringTable.CachedString17708());
					}
					(Point3d, double)? saved = DocumentStateStore.ParsePoint(DocumentStateStore.LoadDocumentData(database, tx3, SheetKey(tp)));
					if (saved.HasValue)
					{
						(Point3d, double) savedValue = saved.GetValueOrDefault();
						(Point3d, double)? rebuilt = EkScheme.Origin(database, tx3, SheetKey(tp), BuildSheet(BuildSheetModel(database, tx3, projectSettings, tp), projectSettings).Drawing, unitsPerPaperMm);
						// Angles are logged in degrees: radians × 180 / π, so π/2 prints as 90.
						UpdLog.AppendLine(StringTable.CachedString17709() + ((!rebuilt.HasValue) ? StringTable.CachedString17707() : (StringTable.bUO() + rebuilt.Value.Item1.DistanceTo(savedValue.Item1).ToString(StringTable.bjg()) + StringTable.GetString16709() + (rebuilt.Value.Item2 * 180.0 / Math.PI).ToString(StringTable.eW()) + StringTable.CachedString17710() + (savedValue.Item2 * 180.0 / Math.PI).ToString(StringTable.eW()) + StringTable.bpJ())));
						// The angle difference is passed through NormalizeAngle before it is
						// compared with 1e-6 radians; the distance uses the same scaled tolerance
						// as the placement check.
						if (!rebuilt.HasValue || rebuilt.Value.Item1.DistanceTo(savedValue.Item1) > 1E-06 * Math.Max(1.0, unitsPerPaperMm) || Math.Abs(DrawingMath.NormalizeAngle(rebuilt.Value.Item2 - savedValue.Item2)) > 1E-06)
						{
							UpdProblems.Add(StringTable.CachedString17711());
						}
					}
					else
					{
						UpdProblems.Add(StringTable.CachedString17712());
					}
					if (erasedNotes == 0)
					{
						UpdProblems.Add(StringTable.CachedString17713());
					}
					if (erasedScheme == 0 || !checkResult.SameComposition)
					{
						UpdProblems.Add(StringTable.CachedString17714());
					}
					tx3.Commit();
				}
				using (Transaction tx4 = database.TransactionManager.StartTransaction())
				{
					// The fourth stage sets Parallel = 2 on the first line accepted by IsNamedLine
					// and writes it back. First throws if no line matches.
					KlLineRecord line = CableLayout.AllLines(database, tx4).First(LineNamePredicate ??= Instance.IsNamedLine);
					line.Parallel = 2;
					CableLayout.WriteLine(tx4, line);
					tx4.Commit();
				}
				// LiveLog collects messages only while SyncDrawingLayers runs and is reset to null
				// afterwards. At least one captured message must contain the marker text.
				LiveLog = new List<string>();
				SyncDrawingLayers(database, projectSettings);
				List<string> liveLog = LiveLog!;
				LiveLog = null;
				UpdLog.AppendLine(StringTable.CachedString17715() + ((liveLog.Count == 0) ? StringTable.CachedString17716() : string.Join(StringTable.Nm(), liveLog)));
				if (!liveLog.Any(MarkerTextPredicate ??= Instance.ContainsMarker5))
				{
					UpdProblems.Add(StringTable.CachedString17717());
				}
				// The elapsed time logged covers BuildItems.
				Stopwatch stopwatch = Stopwatch.StartNew();
				matcher.items = BuildItems(database, projectSettings);
				UpdLog.AppendLine(StringTable.DOT() + matcher.items.Count + StringTable.CachedString17719() + stopwatch.ElapsedMilliseconds + StringTable.alJ());
				foreach (ReportItem item in matcher.items)
				{
					UpdLog.AppendLine(StringTable.DKX() + (item.Checked ? StringTable.GQ() : StringTable.GetString53()) + StringTable.NM() + item.Group + StringTable.Nm() + item.Key + StringTable.Nm() + item.State + StringTable.Nm() + item.Title + StringTable.Nm() + item.Status);
				}
				ReportItem? reportItem = matcher.FindItemByKey(StringTable.CachedString17720());
				// The first two keyed items must have the default UpdateState and be checked. The
				// third must be Hand and unchecked, and the fourth Old and unchecked.
				if (reportItem == null || reportItem.State != default(UpdateState) || !reportItem.Checked)
				{
					UpdProblems.Add(StringTable.CachedString17721());
				}
				reportItem = matcher.FindItemByKey(StringTable.GetString10688());
				if (reportItem == null || reportItem.State != default(UpdateState) || !reportItem.Checked)
				{
					UpdProblems.Add(StringTable.CachedString17722());
				}
				reportItem = matcher.FindItemByKey(StringTable.CachedString17723());
				if (reportItem == null || reportItem.State != UpdateState.Hand || reportItem.Checked)
				{
					UpdProblems.Add(StringTable.CachedString17724());
				}
				ReportItem? oldItem = matcher.FindItemByKey(StringTable.GetString10711());
				if (oldItem == null || oldItem.State != UpdateState.Old || oldItem.Checked)
				{
					UpdProblems.Add(StringTable.CachedString17725());
				}
				else
				{
					// The key is stored only when the old item passes, and IsOldKey reads it in
					// the ordering check below.
					_updOldKey = oldItem.Key;
				}
				// The prefixed item must exist, be checked, have a status containing the expected
				// text, and come no later than the old item. If no item matches the old key,
				// oldIndex is -1 and any found prefixIndex exceeds it, so the check fails.
				int prefixIndex = matcher.items.FindIndex(KeyPrefixPredicate ??= Instance.HasKeyPrefix);
				int oldIndex = matcher.items.FindIndex(OldKeyPredicate ??= Instance.IsOldKey);
				if (prefixIndex < 0 || !matcher.items[prefixIndex].Checked || !matcher.items[prefixIndex].Status.Contains(StringTable.CachedString17726()) || prefixIndex > oldIndex)
				{
					UpdProblems.Add(StringTable.CachedString17727());
				}
				if (matcher.FindItemByKey(StringTable.ByY()) == null)
				{
					UpdProblems.Add(StringTable.CachedString17728());
				}
				reportItem = matcher.FindItemByKey(StringTable.kC());
				if (reportItem == null || !reportItem.Checked)
				{
					UpdProblems.Add(StringTable.CachedString17729());
				}
			}
			catch (Exception ex)
			{
				// The full exception text, including its stack trace, is appended after the
				// message.
				UpdProblems.Add(StringTable.LoadString16929() + ex);
			}
			// Reached whether or not an exception occurred, so a report is written for every run.
			WriteUpdateReport(false);
			// The verdict text depends only on whether UpdProblems is empty.
			Doc.Editor.WriteMessage(string.Concat(StringTable.CachedString17730(), (UpdProblems.Count == 0) ? StringTable.GetString337() : StringTable.aKv(), StringTable.GetString63()));
		}

		/// <summary>
		/// Serves as HasNotesFilter: true when the part's table has at least one note.
		/// </summary>
		internal bool GetTupleDistance((string, string, DocTable) p)
		{
			return p.Item3.Notes.Count > 0;
		}

		/// <summary>
		/// Serves as EntryKeySelector, returning the role string that scheme entities are grouped
		/// by.
		/// </summary>
		internal string CountChildNodes((ObjectId, string) x)
		{
			return x.Item2;
		}

		internal string GetGroupKey3(IGrouping<string, (ObjectId, string)> x)
		{
			return x.Key;
		}

		/// <summary>
		/// Groups from GroupBy always have at least one element, so First cannot throw here.
		/// </summary>
		internal ObjectId GetFirstId(IGrouping<string, (ObjectId, string)> x)
		{
			return x.First().Item1;
		}

		/// <summary>
		/// Serves as LineNamePredicate, matching a line by exact name.
		/// </summary>
		internal bool IsNamedLine(KlLineRecord line)
		{
			return line.Name == StringTable.aIK();
		}

		internal bool ContainsMarker5(string text)
		{
			return text.Contains(StringTable.CachedString17731());
		}

		internal bool HasKeyPrefix(ReportItem item)
		{
			// Uses an ordinal comparison, so the prefix match ignores culture and is
			// case-sensitive.
			return item.Key.StartsWith(StringTable.bXC(), StringComparison.Ordinal);
		}

		internal bool IsOldKey(ReportItem item)
		{
			// Reads _updOldKey at call time, so it matches the key stored by the old-item check.
			return item.Key == _updOldKey;
		}
	}
}
