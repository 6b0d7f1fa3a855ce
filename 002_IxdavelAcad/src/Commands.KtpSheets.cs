/*
 * Builds a TP's RU sheet and places it in the drawing. A model is gathered from the record's RU
 * settings, sources, couplers, feeders, reserves and calculated bus loads. One of two layout
 * builders turns the model into a sheet, which is inserted with a questionnaire drawing inside one
 * transaction. Edits made on an existing sheet's dynamic blocks are read back into the RU before
 * the model is built, so the new sheet shows them. A table of library symbol rules is also
 * defined, along with a tidy step that asks the user before opening its window.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
	/// <summary>
	/// Returns false in console mode, when there is too little to tidy, or when the user declines.
	/// Otherwise it returns true only if the tidy window gives back a non-empty note. ApplyRows
	/// runs before the prompt, whatever the answer.
	/// </summary>
	internal static bool RunSheetBuild(Database db, ProjectSettings p, string oldName)
	{
		if (App.IsConsole) return false;
		var rows = BuildTidyItems(db, p);
		// Counts the rows that pass IsSectionOne. This count and the shift total below decide
		// whether the prompt is shown at all.
		var moved = rows.Count(DelegateCache.Instance.IsSectionOne);
		var shift = TotalTrenchLength(db, p);
		// Applies only the first ten rows that pass IsEnabledSectionTwo, in row order, using the
		// total trench length as the shift.
		ApplyRows(db, p, rows.Where(DelegateCache.Instance.IsEnabledSectionTwo).Take(10), shift);
		var diff = MergeConnectedLines(rows);
		// Skips the prompt when nothing is in section one and the shift is under 5. With moved 0,
		// a diff of 4.9 returns false, while a diff of 5 goes on to ask.
		if (moved == 0 && diff < 5) return false;
		var clean = rows.Count(DelegateCache.Instance.IsEnabledUpToTwo);
		var answer = ChooseOption(StringTable.TidyTitle(),
			$"{StringTable.TidyIntro()}{clean}{StringTable.TidyMovedPart()}{moved}{StringTable.TidyShiftPart()}{App.Num(diff, StringTable.IntegerFormat())}{StringTable.TidyNamePart()}{oldName}",
			StringTable.TidyInfo(),
			new List<(string, int)> { (StringTable.YesOption(), 1), (StringTable.NoOption(), 0) }, null);
		// A closed dialog gives null, and GetValueOrDefault turns that into 0, so it counts the
		// same as choosing No.
		if (answer.GetValueOrDefault() != 1) return false;
		var note = RunTidyWindow(db, p);
		if (note.Length > 0) App.Message(StringTable.EditNotePrefix() + note);
		return note.Length > 0;
	}

	/// <summary>
	/// Adds up only the negative deltas of section-two rows and negates the sum, so the result is
	/// zero or positive. Deltas -2 and -1.5 give 3.5, and an empty sequence gives 0.
	/// </summary>
	internal static double MergeConnectedLines(IEnumerable<RowEntry> rows) =>
		-rows.Where(DelegateCache.Instance.IsNegativeDeltaSectionTwo).Sum(DelegateCache.Instance.GetDeltaValue);

	/// <summary>
	/// Keeps the items that merger.IsNotOverridden accepts, in their order, then appends every
	/// extra at the end. The field is set before ToArray forces the lazy filter in the same
	/// statement.
	/// </summary>
	private static string[] MergeWithExtras(string[] items, params string[] over)
	{
		var merger = new ArrayMerger();
		merger.over = over;
		return items.Where(merger.IsNotOverridden).Concat(merger.over).ToArray();
	}

	/// <summary>
	/// Builds the ordered symbol rule list. Several entries use another entry's base-plus-suffix
	/// set as their own base, so they chain.
	/// </summary>
	private static List<LayoutSpec> BuildLibraryRules()
	{
		// The holder is a value type: it is declared without new and its field is set directly. It
		// is passed by ref so every helper call appends to the one list.
		EntryListHolder rules;
		rules.list = new List<LayoutSpec>();
		AddSymbolEntry(StringTable.LineSymbol1(), StringTable.LineBlockName(), KtpLineBase,
			MergeWithExtras(KtpLineBase, StringTable.StateSuffix1()), StringTable.GetString30(), ref rules);
		AddSymbolEntry(StringTable.LineSymbol2(), StringTable.LineBlockName(), KtpLineBase,
			MergeWithExtras(KtpLineBase, StringTable.StateSuffix2()), StringTable.GetString30(), ref rules);
		AddSymbolEntry(StringTable.LineSymbol3(), StringTable.LineBlockName(), KtpLineBase,
			MergeWithExtras(KtpLineBase, StringTable.StateSuffix3()), StringTable.GetString30(), ref rules);
		// The line base plus the first suffix serves as the base for LineSymbol4. Its state adds
		// the fourth suffix on top, and the rule is placed against LineSymbol1.
		var lineWithFirst = MergeWithExtras(KtpLineBase, StringTable.StateSuffix1());
		AddSymbolEntry(StringTable.LineSymbol4(), StringTable.LineBlockName(), lineWithFirst,
			MergeWithExtras(lineWithFirst, StringTable.StateSuffix4()), StringTable.LineSymbol1(), ref rules);
		AddSymbolEntry(StringTable.InputSymbol1(), StringTable.InputBlockName(), KtpInputBase,
			MergeWithExtras(KtpInputBase, StringTable.StateSuffix1()), StringTable.GetString30(), ref rules);
		AddSymbolEntry(StringTable.InputSymbol2(), StringTable.InputBlockName(), KtpInputBase,
			MergeWithExtras(KtpInputBase, StringTable.StateSuffix2()), StringTable.GetString30(), ref rules);
		AddSymbolEntry(StringTable.InputSymbol3(), StringTable.InputBlockName(), KtpInputBase,
			MergeWithExtras(KtpInputBase, StringTable.StateSuffix5()), StringTable.GetString30(), ref rules);
		AddSymbolEntry(StringTable.InputSymbol4(), StringTable.InputBlockName(), KtpInputBase,
			MergeWithExtras(KtpInputBase, StringTable.StateSuffix3()), StringTable.GetString30(), ref rules);
		// These two sets are the bases for the derived input symbols below and for every apparatus
		// symbol in the loop.
		var inputWithSecond = MergeWithExtras(KtpInputBase, StringTable.StateSuffix2());
		var inputWithFirst = MergeWithExtras(KtpInputBase, StringTable.StateSuffix1());
		AddSymbolEntry(StringTable.InputSymbol5(), StringTable.InputBlockName(), inputWithSecond,
			MergeWithExtras(inputWithSecond, StringTable.StateSuffix6()), StringTable.InputSymbol2(), ref rules);
		AddSymbolEntry(StringTable.InputSymbol6(), StringTable.InputBlockName(), inputWithFirst,
			MergeWithExtras(inputWithFirst, StringTable.StateSuffix6()), StringTable.InputSymbol1(), ref rules);
		// Flags the last two entries, InputSymbol5 and InputSymbol6, as AtRef. This relies on
		// their being the most recently added, so an entry added between them and this line would
		// move the flag.
		rules.list[rules.list.Count - 1].AtRef = rules.list[rules.list.Count - 2].AtRef = true;
		// Each apparatus symbol shares the inputWithSecond base and adds its own apparatus
		// property as state. It is placed against InputSymbol2.
		foreach (var (symbol, value) in new[]
		{
			(StringTable.ApparatusSymbol1(), StringTable.ApparatusValue1()),
			(StringTable.ApparatusSymbol2(), StringTable.ApparatusValue2()),
			(StringTable.ApparatusSymbol3(), StringTable.ApparatusValue3()),
			(StringTable.ApparatusSymbol4(), StringTable.ApparatusValue4()),
			(StringTable.ApparatusSymbol5(), StringTable.ApparatusValue5()),
			(StringTable.ApparatusSymbol6(), StringTable.ApparatusValue6()),
			(StringTable.ApparatusSymbol7(), StringTable.ApparatusValue7()),
		})
			AddSymbolEntry(symbol, StringTable.InputBlockName(), inputWithSecond,
				MergeWithExtras(inputWithSecond, StringTable.ApparatusPropertyPrefix() + value),
				StringTable.InputSymbol2(), ref rules);
		// Added directly rather than through AddSymbolEntry, because these entries need a Mode and
		// Y limits that the helper leaves at their defaults.
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.LineSymbol5(), Block = StringTable.LineBlockName(), Mode = StringTable.UpperMode(),
			Base = KtpLineBase, Ref = StringTable.LineSymbol1(), YMin = 2500
		});
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.LineSymbol6(), Block = StringTable.LineBlockName(), Mode = StringTable.BandMode(),
			Base = KtpLineBase, Ref = StringTable.LineSymbol1(), YMin = 2380, YMax = 2540
		});
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.LineSymbol7(), Block = StringTable.LineBlockName(), Mode = StringTable.BandMode(),
			Base = MergeWithExtras(KtpLineBase, StringTable.StateSuffix7()), Ref = StringTable.LineSymbol1(),
			YMin = 2380, YMax = 2540
		});
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.LineSymbol8(), Block = StringTable.LineBlockName(), Mode = StringTable.BandMode(),
			Base = KtpLineBase, Ref = StringTable.LineSymbol1(), YMin = -1, YMax = 700
		});
		// The state of LineSymbol9 becomes the base of LineSymbol10 below, which chains the two
		// rules.
		var lineWithEighth = MergeWithExtras(lineWithFirst, StringTable.StateSuffix8());
		AddSymbolEntry(StringTable.LineSymbol9(), StringTable.LineBlockName(), lineWithFirst, lineWithEighth,
			StringTable.LineSymbol1(), ref rules);
		// Indexed straight after the add, so it flags LineSymbol9.
		rules.list[rules.list.Count - 1].AtRef = true;
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.LineSymbol10(), Block = StringTable.LineBlockName(), Base = lineWithEighth,
			State = MergeWithExtras(lineWithFirst, StringTable.StateSuffix9()), Ref = StringTable.LineSymbol8(),
			AtRef = true, YMax = 700
		});
		// Meter rules build their base set explicitly from the kind and two states. They bound X
		// to 700–860 and Y to at most 530, and set no Ref.
		foreach (var (symbol, kind) in new[]
		{
			(StringTable.MeterSymbol1(), StringTable.MeterKind1()),
			(StringTable.MeterSymbol2(), StringTable.MeterKind2()),
			(StringTable.MeterSymbol3(), StringTable.DefaultConductors()),
		})
			rules.list.Add(new LayoutSpec
			{
				Symbol = symbol, Block = StringTable.MeterBlockName(), Mode = StringTable.MeterMode(),
				Base = new[] { StringTable.BlockPropertyPrefix() + kind, StringTable.MeterState1(), StringTable.MeterState2() },
				XMin = 700, XMax = 860, YMax = 530
			});
		// The panel and label rules use free mode and set no limits or Ref.
		rules.list.Add(new LayoutSpec
		{
			Symbol = StringTable.PanelSymbol(), Block = StringTable.PanelBlockName(), Mode = StringTable.FreeMode(),
			Base = new[] { StringTable.PanelState() }
		});
		foreach (var (symbol, kind) in new[]
		{
			(StringTable.LabelSymbol1(), StringTable.LabelKind1()),
			(StringTable.LabelSymbol2(), StringTable.LabelKind2()),
			(StringTable.LabelSymbol3(), StringTable.LabelKind3()),
			(StringTable.LabelSymbol4(), StringTable.LabelKind4()),
		})
			rules.list.Add(new LayoutSpec
			{
				Symbol = symbol, Block = StringTable.LabelBlockName(), Mode = StringTable.FreeMode(),
				Base = new[] { StringTable.BlockPropertyPrefix() + kind }
			});
		return rules.list;
	}

	/// <summary>
	/// Runs the cached Build delegate under ErrorLog.Run with the library title.
	/// </summary>
	[CommandMethod("NZ_KTP_MAKELIB")]
	public void KtpMakeLib() => ErrorLog.Run(StringTable.MakeLibraryTitle(), DelegateCache.Instance.Build);

	/// <summary>
	/// The prefix plus the record's handle tags one TP's sheet objects. It is used to find, erase
	/// and insert them and to key the stored document data.
	/// </summary>
	internal static string SheetKey(TpRecord record) =>
		StringTable.SheetKeyPrefix() + CableLayout.HandleOf(record.Id);

	/// <summary>
	/// Collects everything the sheet builders need from the TP record, the reference breakers, the
	/// optional feeder calculation and the network load results.
	/// </summary>
	internal static KtpSheetModel BuildSheetModel(Database db, Transaction tr, ProjectSettings p, TpRecord t)
	{
		var ru = t.RuOrDefault();
		var m = new KtpSheetModel
		{
			TpName = t.Name, Sections = ru.Sections, Ats = ru.Ats,
			Conductors = ru.Conductors.Trim().Length > 0 ? ru.Conductors : StringTable.DefaultConductors(),
			Shn = ru.Shn, FeedersWithdrawable = ru.FeedersWithdrawable,
			Format = KtpFormat.Of(ru.SheetFormat), PanelType = ru.PanelType, Ru = ru,
		};
		foreach (var e in ru.PanelLines) m.PanelLines[e.Key] = e.Value;
		m.FitFormat = DelegateCache.Instance.FitSheetFormat;
		// For each breaker type, compared case-insensitively, FrameA holds the highest rated
		// current among the breakers that have one.
		foreach (var g in NetCalc.Reference.Breakers
			.Where(DelegateCache.Instance.HasRatedCurrent)
			.GroupBy(DelegateCache.Instance.GetBreakerType, StringComparer.OrdinalIgnoreCase))
			m.FrameA[g.Key] = g.Max(DelegateCache.Instance.GetRatedCurrent);
		foreach (var src in ru.Sources)
		{
			// A generator gets no transformer. A source with the second source id takes
			// Transformer2, and any other source takes Transformer.
			var tr_ = src.IsGenerator ? null
				: (src.Id == StringTable.SecondSourceId() ? t.Transformer2 : t.Transformer);
			m.Sources.Add(new KtpSource
			{
				Id = src.Id, Designation = src.Designation, Generator = src.IsGenerator,
				Section = src.Section,
				Type = tr_?.Type ?? (src.IsGenerator ? StringTable.GeneratorType() : StringTable.TransformerType()),
				SnKva = src.IsGenerator ? src.SnKva : tr_?.SnKva,
				Connection = tr_?.Connection ?? StringTable.GetString30(),
				Voltage = tr_ == null ? StringTable.GetString30()
					: $"{App.Num(tr_.U1Kv, StringTable.VoltageFormat())}{StringTable.Text775()}{App.Num(tr_.U2Kv, StringTable.VoltageFormat())}{StringTable.VoltageSuffix()}",
				Apparatus = ToOneLineDevice(src.Apparatus), Withdrawable = src.Apparatus.Withdrawable,
				MotorDrive = src.Apparatus.MotorDrive, Meter = src.Meter, Rkn = src.Rkn, Release = src.Apparatus.Clone()
			});
		}
		foreach (var c in ru.Couplers)
			m.Couplers.Add(new KtpCoupler { SectionA = c.SectionA, SectionB = c.SectionB,
				Apparatus = ToOneLineDevice(c.Apparatus), Withdrawable = c.Apparatus.Withdrawable,
				MotorDrive = c.Apparatus.MotorDrive, Release = c.Apparatus.Clone() });
		// Feeders are computed only when MetersPerUnit is set. The plan, rows and model must be
		// built in this order because each step feeds the next.
		if (p.MetersPerUnit != null)
		{
			var plan = CableLayout.Plan(db, tr, p);
			var rows = EkScheme.Calc(db, tr, p, t, plan);
			var model = EkScheme.Model(db, tr, p, t, plan, rows);
			m.Feeders.AddRange(model.Feeders);
		}
		m.Reserves.AddRange(ru.SheetReserves(CollectFeederSections(db, tr, p, t)));
		// A failed load calculation is noted and building goes on. Whatever NetCalc already holds
		// is then used for the loads.
		try { NetCalc.CalculateAll(db, tr, p); }
		catch (System.Exception e) { ErrorLog.Note(e, StringTable.CalcOperation(), StringTable.LoadNotShown()); }
		var tk = CableLayout.HandleOf(t.Id);
		var ku = NetCalc.Reference.ULineKv;
		foreach (var s in NetCalc.Substations.Where(x => x.Id == tk))
		{
			// Sections below 1 are raised to 1.
			var sec = Math.Max(1, s.BusSection);
			var probs = NetCalc.BusProblems(s);
			// With no bus problems, current is I = S / (√3·U); 400 kVA at 0.4 kV gives 400 /
			// (1.732·0.4) ≈ 577 A. If the line voltage is not positive, the current stays null.
			// With problems, only the emergency text is set.
			var load = probs.Count == 0
				? new KtpSectionLoad
				{
					Section = sec, Kw = s.BusKw, Kva = s.BusKva, CosPhi = s.BusCosPhi,
					CurrentA = ku > 0 ? s.BusKva / (Math.Sqrt(3) * ku) : null
				}
				: new KtpSectionLoad { Section = sec, Emergency = StringTable.LoadNotConsidered() };
			var tf = t.TransformerOf(sec);
			// For a two-transformer TP, the text names the other transformer (section 1 gives 2,
			// any other section gives 1). It states the whole-bus load as a percent of this
			// section's rating: 560 kVA on 630 kVA gives about 88.9%. Existing problem text is
			// kept ahead of it with a separator.
			if (t.Transformer2 != null && NetCalc.Whole.TryGetValue(tk, out var w) && tf is { SnKva: > 0 })
				load.Emergency = (probs.Count > 0 ? load.Emergency + StringTable.ListSeparator() : StringTable.GetString30())
					+ $"{StringTable.TransformerPrefix()}{(sec == 1 ? 2 : 1)}{StringTable.TransformerLoadPart()}{App.Num(w.BusKva, StringTable.IntegerFormat())}{StringTable.TransformerPercentPart()}{App.Num(w.BusKva / tf.SnKva * 100, StringTable.GetString342())}{StringTable.TransformerSectionPart()}{sec}";
			else if (t.Transformer2 != null && NetCalc.WholeProblems.ContainsKey(tk))
				load.Emergency = probs.Count == 0
					? $"{StringTable.TransformerPrefix()}{(sec == 1 ? 2 : 1)}{StringTable.TransformerOverloadPart()}"
					: $"{StringTable.TransformerFailPrefix()}{(sec == 1 ? 2 : 1)}{StringTable.TransformerFailPart()}";
			m.Loads.Add(load);
		}
		return m;
	}

	internal static KtpSheet BuildSheet(KtpSheetModel m, ProjectSettings p)
	{
		// The factory builder runs only when factory blocks are enabled and a block file path is
		// set. Otherwise the paper layout is used with the loaded graphics.
		return p.KtpFactoryBlocks && AcadTools.BlockTools.FilePath != null
			? KtpFactorySheet.Build(m, EkScheme.Rules(), m.Ru.SheetOverrides)
			: KtpSheetLayout.Build(m, EkScheme.Rules(), AcadTools.GraphicsCache.LoadGraphics());
	}

	/// <summary>
	/// Compares each linked field of the sheet's dynamic blocks with the block's current value and
	/// returns one issue line per difference. The block kind stands in for the name key. Null
	/// values, empty markers and equal values are skipped.
	/// </summary>
	internal static List<string> ApplyDynamicBlockOverrides(Database db, Transaction tr, ProjectSettings p, TpRecord t)
	{
		RuDbTxState state;
		state.db = db;
		state.tr = tr;
		var issues = new List<string>();
		state.ru = t.RuOrDefault();
		var changed = false;
		// The state is passed by ref, so a new RU assigned inside the helpers carries over to
		// later fields and to the write-back.
		foreach (var (id, role) in EkScheme.Existing(state.db, state.tr, SheetKey(t)))
		{
			if (state.tr.GetObject(id, OpenMode.ForRead) is not BlockReference br
				|| !br.IsDynamicBlock) continue;
			var stored = NzStore.Read(state.tr, br);
			if (stored == null || !stored.TryGetValue(StringTable.LinkKey(), out var link)
				|| link.Length == 0) continue;
			var linkMap = ParseOverrides(link);
			var baseLink = ParseOverrides(stored.GetValueOrDefault(StringTable.BaseLinkKey()) ?? StringTable.GetString30());
			foreach (var field in linkMap)
			{
				var actual = field.Key == StringTable.NameKey() ? AcadTools.BlockTools.GetBlockKind(br)
					: AcadTools.BlockTools.GetPropertyText(br, field.Key);
				if (actual == null || actual == StringTable.EmptyValueMarker() || AreValuesEqual(actual, field.Value)) continue;
				var old = baseLink.TryGetValue(field.Key, out var previous)
					? previous : field.Value;
				issues.Add($"{role}{StringTable.FieldSeparator()}{field.Key}{StringTable.GetString53()}{field.Value}{StringTable.ChangeArrow()}{actual}");
				// A change the apparatus handler accepts goes into the RU itself, and any sheet
				// override for that field is removed. Otherwise it is kept as an override, along
				// with the earlier base-link value or, failing that, the linked value.
				if (ApplyApparatusRole(role, field.Key, actual, ref state))
				{ changed = true; RemoveSheetOverride(role, field.Key, ref state); }
				else
				{ AddSheetOverride(role, field.Key, actual, old, ref state);
					changed = true; }
			}
		}
		// The RU is written back, the scheme is refreshed and feed checks are stored only when at
		// least one field changed.
		if (changed) { t.Ru = state.ru; t.RuToScheme(); FeedChecks.Write(state.db, state.tr, t, p); }
		return issues;
	}

	/// <summary>
	/// Rebuilds and places one TP sheet in a single transaction. It is committed only at the end,
	/// and the finally block disposes it, so an exception leaves nothing committed. Returns the
	/// sheet and the summed insert counts of both drawings.
	/// </summary>
	internal static (KtpSheet sheet, int table) PlaceSheetDrawings(
		Database db, ProjectSettings p, TpRecord t, Point3d point, double? meters = null)
	{
		var tr = db.TransactionManager.StartTransaction();
		try
		{
			// Overrides are applied before the model is built so the model reads the updated RU.
			var notes = ApplyDynamicBlockOverrides(db, tr, p, t);
			var model = BuildSheetModel(db, tr, p, t);
			var sheet = BuildSheet(model, p);
			if (notes.Count > 0)
				sheet.Drawing.Notes.Add(StringTable.ReplicationNote() + string.Join(StringTable.ListSeparator(), notes) + StringTable.GetString203());
			// Old sheet objects are erased before inserting, because both use the same key.
			EkScheme.Erase(db, tr, SheetKey(t));

			// The table snapshot is taken before the inserts so ToView can act on the tables they
			// add.
			var seen = Tables.Snapshot(db, tr);
			var table = EkScheme.Insert(db, tr, p, SheetKey(t), sheet.Drawing, new List<OneLineTable>(), point, null);
			var dim = KtpQuestionnaire.Build(model, sheet.Columns, EkScheme.Rules());
			// The questionnaire is placed to the right of the sheet, offset by the sheet width
			// plus CoaxialDupM paper millimetres, scaled to drawing units.
			table += EkScheme.Insert(db, tr, p, SheetKey(t), dim,
				new List<OneLineTable>(),
				new Point3d(point.X + (sheet.Drawing.Width + CoaxialDupM) * p.UnitsPerPaperMm,
					point.Y, point.Z), null);
			sheet.Drawing.Notes.AddRange(dim.Notes);

			// An explicit meters value wins over the current view angle.
			var scale = meters ?? AcadTools.DrawingMath.GetViewAngle(db);
			Tables.ToView(db, tr, seen, point, scale);
			EkScheme.EraseStaleObjects(db, tr, SheetKey(t));
			// Stores the placement point, scale and a signature of both drawings under the sheet
			// key.
			AcadTools.DocumentStateStore.SaveDocumentData(db, tr, SheetKey(t),
				AcadTools.DocumentStateStore.BuildRecordValues(point, scale, SignatureOf(sheet, dim)));
			tr.Commit();
			return (sheet, table);
		}
		finally { tr.Dispose(); }
	}

	internal static string SignatureOf(KtpSheet sheet, OneLineDrawing dim) =>
		EkScheme.Sig(new[] { sheet.Drawing, dim });

	[CommandMethod("NZ_TP_RU_LIST", CommandFlags.UsePickSet)]
	public void TpRuSheet() => ErrorLog.Run(StringTable.SheetCommandTitle(), RunRuSheetWorkflow);

	/// <summary>
	/// Picks a TP, previews the sheet while the user drags it into place, asks before replacing an
	/// existing sheet, then places it and reports.
	/// </summary>
	private void RunRuSheetWorkflow()
	{
		var doc = Doc; var ed = doc.Editor; var db = doc.Database;
		var p = ProjectSettings.Load(db);
		var t = PickTp(doc, StringTable.PickTpPrompt());
		if (t == null) return;
		KtpSheetModel model;
		var existing = 0;
		// This short transaction is committed before any dialog. It only builds the preview model
		// and counts existing sheet objects.
		using (var tr = db.TransactionManager.StartTransaction())
		{
			model = BuildSheetModel(db, tr, p, t);
			existing = EkScheme.Existing(db, tr, SheetKey(t)).Count;
			tr.Commit();
		}
		var sheet = BuildSheet(model, p);
		// Console runs skip the confirmation and place the sheet at the origin.
		if (existing > 0 && !App.IsConsole
			&& !Ixdavel.Acad.Ui.Dialogs.Confirm(p.KtpFactoryBlocks
				? StringTable.ReplacePrefix() + t.Name + StringTable.ReplaceFactorySuffix()
				: StringTable.ReplacePrefix() + t.Name + StringTable.ReplacePaperSuffix()))
			return;
		Point3d pt;
		if (App.IsConsole) pt = new Point3d(0, 0, 0);
		else
		{
			var jig = new EkSchemeJig(sheet.Drawing, p.UnitsPerPaperMm, 0,
				p.ToUnits(p.TextHeightM), StringTable.SchemeTitle() + t.Name + StringTable.GetString223() + model.Format.Title,
				AcadTools.DrawingMath.GetViewAngle(db));
			// A cancelled drag returns before anything is changed.
			if (ed.Drag(jig).Status != PromptStatus.OK) return;
			pt = jig.Target;
		}
		// Placement rebuilds the model and sheet in its own transaction after applying block
		// overrides. The report uses that placed sheet for its column count and notes.
		var (acc, table) = PlaceSheetDrawings(db, p, t, pt);
		var ru = t.RuOrDefault();
		Report(string.Concat(
			StringTable.SchemeTitle() + t.Name + StringTable.FormatPart() + model.Format.Title + StringTable.PanelsPart() + acc.Columns.Count
				+ StringTable.GetString223() + ru.AtsText + StringTable.FeedersPart() + table + StringTable.ClosingPart(),
			StringTable.UsedSupplies(),
			p.KtpFactoryBlocks && AcadTools.BlockTools.FilePath != null
				? StringTable.FactoryTablesNote()
				: StringTable.PaperTablesNote(),
			StringTable.SavedValuesNote(),
			acc.Drawing.Notes.Count > 0 ? StringTable.Text795() + string.Join(StringTable.GetString63(), acc.Drawing.Notes) : StringTable.GetString30()));
	}

	/// <summary>
	/// Adds one symbol rule: the symbol, its block, the base and state property sets and the
	/// symbol it is placed against (empty for none); the mode and limits keep their defaults.
	/// </summary>
	private static void AddSymbolEntry(string symbol, string block, string[] baseSet, string[] state, string reference, ref EntryListHolder rules)
	{
		rules.list.Add(new LayoutSpec
		{
			Symbol = symbol, Block = block, Base = baseSet, State = state, Ref = reference
		});
	}
}
