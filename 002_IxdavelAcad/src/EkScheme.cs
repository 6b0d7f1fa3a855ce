/*
 * Builds, draws and keeps in step a single-line supply scheme for one transformer substation
 * record in an AutoCAD drawing. Calc runs the network calculation for the lines fed from the
 * substation, and Model and CalcTables turn those results into a OneLineModel and into
 * short-circuit and voltage-drop tables. Insert draws a laid-out OneLineDrawing (wires, symbol
 * blocks, texts, tables, notes) into the current space and tags every entity with the substation
 * handle and a role through NzStore. Existing reads those tags back, and Check, Update, Origin and
 * Erase all work from that role index. Symbol blocks are created on demand by EnsureBlock from
 * UgoReference sizes and OneLineRules slot heights, and both reference files are loaded once and
 * cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AcadTools;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Str = App.Text.StringTable;

namespace Ixdavel.Acad;

public static partial class EkScheme
{
	public const string Layer = "NZ_СХЕМА_ЭК";
	public const string BlockPrefix = "NZ_SH_";
	public const string StoreKind = "ekscheme";
	public const string LayerPower = "NZ_СХЕМА_ЭК_СИЛОВЫЕ";
	public const string LayerFrames = "NZ_СХЕМА_ЭК_ЩИТЫ";
	public const string LayerPen = "NZ_СХЕМА_ЭК_PEN";
	public const string LayerControl = "NZ_СХЕМА_ЭК_ВТОРИЧНЫЕ";
	public const string LayerSheet = "NZ_СХЕМА_ЭК_РАМКА";
	/// <summary>
	/// Tick geometry for Ticks: each stroke spans x from -1 to 1 and rises by 1, and the three
	/// strokes are centred at y offsets -0.7, 0 and 0.7 from the given level.
	/// </summary>
	const double PoleHalfW = 1;
	const double PoleHalfH = 0.5;
	static readonly double[] PoleOffsets = { -0.7, 0, 0.7 };
	/// <summary>
	/// Symbols whose existing block definitions are passed through RemoveTicks every time
	/// EnsureBlock finds them already defined in the drawing.
	/// </summary>
	static readonly HashSet<string> TickedSymbols = new(StringComparer.Ordinal) { Str.CHd(), Str.CHE(), Str.BkQ(), Str.Bkp(), Str.Bku() };

	/// <summary>
	/// Returns an existing layer untouched, so the colour and weight given here apply only when the
	/// layer is created by this call, and later user edits to the layer survive.
	/// </summary>
	static ObjectId EnsureLayerWithWeight(Database db, Transaction tr, string name, short color, LineWeight weight)
	{
		var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
		if (layers.Has(name)) return layers[name];
		var id = Drawing.EnsureLayer(db, tr, name, color);
		((LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite)).LineWeight = weight;
		return id;
	}

	/// <summary>
	/// Runs at most once per drawing: it resets the colour, and the weight where LayerColors
	/// defines one, of the two layers Insert uses for frame and pen wires, then writes a marker
	/// Xrecord into the named objects dictionary.
	/// </summary>
	static void MigrateLayerColors(Database db, Transaction tr)
	{
		var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
		// The marker's presence means the reset has already happened, so layer changes made after
		// it are kept.
		if (dict.Contains(Str.CLt())) return;
		var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
		foreach (var name in new[] { Str.bee(), Str.beF() })
		{
			if (!layers.Has(name)) continue;
			var ltr = (LayerTableRecord)tr.GetObject(layers[name], OpenMode.ForWrite);
			// The colour comes from LayerColors, with ACI 7 as the fallback when it has no default
			// for the name.
			ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, LayerColors.DefaultOf(name, 7));
			if (LayerColors.WeightOf(name) is int weight) ltr.LineWeight = (LineWeight)weight;
		}
		// The dictionary was opened for read at the start, so it must be upgraded before SetAt can
		// add the marker.
		dict.UpgradeOpen();
		var marker = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, Str.GetString13())) };
		dict.SetAt(Str.CLt(), marker);
		tr.AddNewlyCreatedDBObject(marker, true);
	}

	/// <summary>
	/// Changes the layer only while it still carries the default line weight, so a weight that was
	/// set on the layer explicitly is left alone.
	/// </summary>
	static void SetDefaultLineWeight(Transaction tr, ObjectId layerId, LineWeight weight)
	{
		var ltr = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
		if (ltr.LineWeight != LineWeight.ByLineWeightDefault) return;
		ltr.UpgradeOpen();
		ltr.LineWeight = weight;
	}

	/// <summary>
	/// Keeps the plan's order, so feeders and table rows come out in the same order as the plan's
	/// lines.
	/// </summary>
	public static List<KlLineRecord> LinesOf(KlPlan plan, TpRecord tp) =>
		plan.Lines.Where(x => x.StartId == tp.Id).ToList();

	/// <summary>
	/// Builds calculation inputs for every source in the plan and keeps only those fed from this
	/// substation, then runs the reference calculator once on each. The list mixes normal and
	/// post-emergency inputs, and the overload below, Model and CalcTables all search it.
	/// </summary>
	public static List<(CalcInput Input, CalcResult Result)> Calc(Database db, Transaction tr, ProjectSettings s, TpRecord tp, KlPlan plan)
	{
		var calculator = new NetworkCalculator(NetCalc.Reference);
		var source = CableLayout.HandleOf(tp.Id);
		return CableLayout.BuildInputs(db, tr, s, plan).Where(x => x.SourceId == source).Select(x => (x, calculator.Calculate(x))).ToList();
	}

	/// <summary>
	/// Returns the input, result and head node for one line, or null when nothing matches. In
	/// normal mode the first match is returned. In post-emergency mode the match with the highest
	/// current on the line's segment wins; for example, two emergency inputs carrying 80 A and 120
	/// A yield the 120 A one.
	/// </summary>
	static (CalcInput Input, CalcResult Result, CalcNode Node)? Calc(List<(CalcInput Input, CalcResult Result)> calc, KlLineRecord line, bool emergency)
	{
		var tag = Str.CLU() + CableLayout.HandleOf(line.Id);
		(CalcInput, CalcResult, CalcNode)? best = null;
		// Starting at -1 lets even a 0 A segment replace the empty initial choice.
		double bestCurrent = -1;
		foreach (var (input, result) in calc)
		{
			if (input.PostEmergency != emergency) continue;
			// Only the first node that carries the line tag prefix is compared, so an input whose
			// first such node belongs to another line is skipped even if this line appears later
			// in it.
			var first = input.Nodes.FirstOrDefault(x => x.Tag.StartsWith(Str.CLU(), StringComparison.Ordinal));
			if (first == null || first.Tag != tag) continue;
			// The segment ending at the head node carries the current and load values; without one
			// the input cannot describe this line.
			var seg = result.Segments.FirstOrDefault(x => x.ToId == first.Id);
			if (seg == null) continue;
			if (!emergency) return (input, result, first);
			if (seg.CurrentA > bestCurrent)
			{
				bestCurrent = seg.CurrentA;
				best = (input, result, first);
			}
		}
		return best;
	}

	/// <summary>
	/// Sums piece lengths per laying kind and drops kinds whose total is 0.05 or less. No kind left
	/// gives the fallback string, one kind gives just its title, and several kinds give each title
	/// with its own summed length, joined into one string.
	/// </summary>
	static string Layout(LineLayout layout)
	{
		var kinds = layout.Pieces.GroupBy(x => x.Laying.Kind)
			.Select(g => (Kind: g.Key, Length: g.Sum(x => x.Length)))
			.Where(g => g.Length > 0.05).ToList();
		if (kinds.Count == 0) return Str.GetString30();
		if (kinds.Count != 1)
			return string.Join(Str.Fc(), kinds.Select(g => Ixdavel.Core.Kl.LayingKinds.Title(g.Kind) + Str.GetString53() + App.Num(g.Length, Str.eX()) + Str.SU()));
		return Ixdavel.Core.Kl.LayingKinds.Title(kinds[0].Kind);
	}

	/// <summary>
	/// Builds the single-line model of one substation: one or two transformers, the coupler, and
	/// one feeder per outgoing line with its switch, protection, meter, cable, target board,
	/// reserve names and calculated values. Calculated values are copied only when the matching
	/// segment has no load problems and a positive section; otherwise NoCalc explains why, and an
	/// earlier reason from CableLayout.NoCalcReason is kept.
	/// </summary>
	public static OneLineModel Model(Database db, Transaction tr,
		ProjectSettings s, TpRecord tp, KlPlan plan, List<(CalcInput Input, CalcResult Result)> calc)
	{
		var reference = CableLayout.Reference;
		var tpHandle = CableLayout.HandleOf(tp.Id);
		var model = new OneLineModel { TpId = tpHandle, TpName = tp.Name, VoltageLabel = Str.CLu(), PairLinks = s.SchemePairLinks };
		// A second transformer means two buses: a line is placed on bus 2 only when this holds and
		// its Bus is 2, and every other line goes on bus 1.
		var hasBus2 = tp.Transformer2 != null;
		model.Transformers.Add(Transformer(tp.Transformer, Ugo.CodeTransformer + (hasBus2 ? Str.GetString13() : Str.GetString30())));
		if (hasBus2) model.Transformers.Add(Transformer(tp.Transformer2!, Ugo.CodeTransformer + Str.GY()));
		// Any coupler kind other than the first constant is mapped to a second constant, so the
		// model only ever sees two coupler kinds.
		model.Coupler = new OneLineDevice { Kind = tp.CouplerKind == Str.Bjp() ? Str.Bjp() : Str.lD(), Type = tp.CouplerType, NominalA = tp.CouplerA };
		foreach (var line in LinesOf(plan, tp))
		{
			var fd = line.Feeder;
			// The nominal current falls back to the trip current. A protection device is created
			// below only when one of them is known or an apparatus type is given.
			var n = fd.NominalA ?? fd.TripA;
			var meter = line.Meter;
			var feeder = new OneLineFeeder { Id = CableLayout.HandleOf(line.Id), Name = line.Name, Bus = hasBus2 && line.Bus == 2 ? 2 : 1,
				Unz = fd.Unz, UnzA = fd.UnzA, TripA = fd.TripA, InstantA = fd.InstantaneousA,
				Switch = line.SwitchOn ? new OneLineDevice { Kind = Str.lD(), Type = line.SwitchType, NominalA = line.SwitchA } : new OneLineDevice(),
				Protection = n != null || fd.ApparatusType.Length > 0 ? new OneLineDevice { Kind = fd.IsFuse ? Str.aSH() : Str.Bjp(), Type = fd.ApparatusType, NominalA = n } : new OneLineDevice(),
				Meter = new OneLineMeter { Place = meter.Place, ViaCt = meter.ViaCt, CtInCabinet = meter.CtInCabinet, CtRatio = meter.CtRatio, CtClass = meter.CtClass,
					MeterType = meter.MeterType, Input = meter.Input, After = meter.After, CabinetText = meter.CabinetText, ControlCable = meter.ControlCable,
					HeadCable = line.HeadText(reference), HeadLaying = meter.HeadLaying, HeadLengthM = meter.HeadLengthM },
				Cable = line.CableText(reference),
				LengthM = plan.Layout.TryGetValue(line.Id, out var lay) ? lay!.LengthM : 0,
				Laying = lay != null ? Layout(lay) : Str.GetString30(),
				NoCalc = CableLayout.NoCalcReason(tr, plan, line) };
			// Three current transformers for lines with three or more cores, one otherwise.
			feeder.Meter.CtCount = line.Cores >= 3 ? 3 : 1;
			var vru = DistributionBoard.Read(tr, line.EndId);
			if (vru != null)
			{
				var label = DistributionBoard.Caption(vru);
				feeder.TargetId = CableLayout.HandleOf(vru.Id);
				// The fallback constant is used when the caption is empty, the caption as it is
				// when it already starts with that constant, and otherwise the caption with a
				// prefix.
				feeder.TargetName = label.Length == 0 ? Str.WC() : label.StartsWith(Str.WC(), StringComparison.Ordinal) ? label : Str.CgH() + label;
				feeder.TargetGround = DistributionBoard.HasEntryGround(vru);
				var inputs = CableLayout.GetLinesAtVru(plan, vru.Id);
				// Reserve and slot data appear only for boards with two or more incoming lines.
				// The reserve is the explicit reserve line if set, none for a split board, and
				// otherwise every other incoming line.
				if (inputs.Count >= 2)
				{
					feeder.TargetInput = CableLayout.GetLineSlot(plan, line);
					var reserve = !line.ReserveId.IsNull ? plan.Line(line.ReserveId) : null;
					var reserves = reserve != null ? new List<KlLineRecord> { reserve } : vru.Split ? new List<KlLineRecord>() : inputs.Where(x => x.Id != line.Id).ToList();
					feeder.ReserveName = string.Join(Str.GetString223(), reserves.Select(x => x.Name));
				}
			}
			else if (!line.ReserveId.IsNull && plan.Line(line.ReserveId) is { } resLine) feeder.ReserveName = resLine.Name;
			else feeder.TargetName = line.EndText;
			var r = Calc(calc, line, false);
			if (r != null)
			{
				var (_, result, node) = r.Value;
				var seg = result.Segments.First(x => x.ToId == node.Id);
				if (seg.Load.Problems.Count == 0 && node.Section > 0)
				{
					feeder.Kw = seg.Load.Kw;
					feeder.CosPhi = seg.Load.CosPhi;
					feeder.CurrentA = seg.CurrentA;
					feeder.DeltaUPercent = seg.DeltaUFromSourcePercent;
					feeder.Ik1A = seg.Ik1A;
				}
				else if (feeder.NoCalc.Length == 0) feeder.NoCalc = seg.Load.Problems.Count > 0 ? Str.CLv() + seg.Load.Problems[0] : Str.CLV();
			}
			else if (feeder.NoCalc.Length == 0) feeder.NoCalc = Str.CLW();
			// Post-emergency values are filled only when valid. A failure here leaves NoCalc as
			// the normal-mode pass set it.
			r = Calc(calc, line, true);
			if (r != null)
			{
				var (_, result, node) = r.Value;
				var seg = result.Segments.First(x => x.ToId == node.Id);
				if (seg.Load.Problems.Count == 0 && node.Section > 0)
				{
					feeder.KwEmergency = seg.Load.Kw;
					feeder.CurrentEmergencyA = seg.CurrentA;
					feeder.DeltaUEmergencyPercent = seg.DeltaUFromSourcePercent;
				}
			}
			model.Feeders.Add(feeder);
		}
		// Only normal-mode inputs contribute notes. Each note containing the marker is added once
		// with a suffix, and the duplicate check is made against the suffixed text.
		foreach (var (input, _) in calc.Where(x => !x.Input.PostEmergency))
			foreach (var note in input.Notes.Where(x => x.Contains(Str.DuX())))
				if (!model.Notes.Contains(note + Str.GetString203())) model.Notes.Add(note + Str.GetString203());
		return model;

		// A missing transformer gives a fallback type, a null rating and the fallback connection
		// string. Input and protection devices come from the substation record, so both
		// transformers show the same devices.
		OneLineTransformer Transformer(TransformerInfo? t, string designation) => new OneLineTransformer
		{
			Designation = designation, Type = t?.Type ?? Str.BRn(), SnKva = t?.SnKva, Connection = t?.Connection ?? Str.GetString30(),
			Input = new OneLineDevice { Kind = tp.InputKind, Type = tp.InputType, NominalA = tp.InputA },
			Protection = new OneLineDevice { Kind = tp.InputProtKind, Type = tp.InputProtType, NominalA = tp.InputProtA },
		};
	}

	/// <summary>
	/// Puts each line's normal result, together with its transformer's three-phase impedance, into
	/// the short-circuit list. Normal and post-emergency results both go into the voltage-drop
	/// list, with emergency rows named with a suffix. Each table is built only from a non-empty
	/// list, so the result holds zero, one or two tables, short-circuit first.
	/// </summary>
	public static List<OneLineTable> CalcTables(TpRecord tp, KlPlan plan, List<(CalcInput Input, CalcResult Result)> calc)
	{
		var reference = NetCalc.Reference;
		var calculator = new NetworkCalculator(reference);
		var sc = new List<(string Line, CalcInput Input, CalcResult Result, string NodeId, double? ZtThree)>();
		var dv = new List<(string Line, CalcInput Input, CalcResult Result, string NodeId)>();
		foreach (var line in LinesOf(plan, tp))
		{
			var normal = Calc(calc, line, false);
			if (normal != null)
			{
				sc.Add((line.Name, normal.Value.Input, normal.Value.Result, normal.Value.Node.Id, calculator.TransformerZt3(normal.Value.Input.Transformer)));
				dv.Add((line.Name, normal.Value.Input, normal.Value.Result, normal.Value.Node.Id));
			}
			var emergency = Calc(calc, line, true);
			if (emergency != null) dv.Add((line.Name + Str.CLw(), emergency.Value.Input, emergency.Value.Result, emergency.Value.Node.Id));
		}
		var result = new List<OneLineTable>();
		if (sc.Count > 0) result.Add(OneLineCalcTables.ShortCircuit(sc, reference));
		if (dv.Count > 0) result.Add(OneLineCalcTables.VoltageDrop(dv, reference));
		return result;
	}

	/// <summary>
	/// Gives the attribute anchors for each symbol: the tag, a position relative to the block
	/// origin in block units, and a factor applied to the rules' text height. EnsureBlock uses them
	/// for attribute definitions and ApplyAttributes uses them to mirror labels. An unknown symbol
	/// gets no attributes.
	/// </summary>
	static (string Tag, double X, double Y, double Scale)[] Poles(string symbol)
	{
		if (symbol == "T")
			return new[] { (Str.CLZ(), 7.5, -6.0, 1.0), (Str.BKG(), 7.5, -9.6, 1.0), (Str.BKe(), 7.5, -13.2, 1.0), (Str.CLz(), 7.5, -16.8, 1.0) };
		if (symbol == Str.CLX())
			return new[] { (Str.BKL(), 7.5, 6.6, 0.8), (Str.BKM(), 7.5, 3.4, 0.8) };
		if (symbol == Str.Bkx())
			return new[] { (Str.CLZ(), 0.0, -9.6, 1.0), (Str.BKG(), 0.0, -12.8, 0.8), (Str.BKe(), 0.0, -15.6, 0.8) };
		if (symbol == Str.CLx())
			return new[] { (Str.CLZ(), 8.0, -3.6, 1.0), (Str.BKG(), 8.0, -7.0, 0.8), (Str.BKe(), 8.0, -10.0, 0.8) };
		if (symbol == Str.CLY())
			return new[] { (Str.CLZ(), 6.5, -4.0, 1.0), (Str.BKG(), 6.5, -7.4, 0.8), (Str.BKe(), 6.5, -10.4, 0.8) };
		if (symbol == Str.CHd() || symbol == Str.CHE() || symbol == Str.CLy())
			return new[] { (Str.CLZ(), 4.5, -3.6, 1.0), (Str.BKG(), 4.5, -7.0, 0.8), (Str.BKe(), 4.5, -10.0, 0.8) };
		if (symbol == Str.Bkp() || symbol == Str.BkQ())
			return new[] { (Str.CLZ(), 4.5, -6.6, 1.0), (Str.BKG(), 4.5, -10.0, 0.8), (Str.BKe(), 4.5, -13.0, 0.8) };
		if (symbol == "G")
			return new[] { (Str.CLZ(), 7.0, -2.0, 1.0), (Str.BKG(), 7.0, -5.4, 0.8), (Str.BKe(), 7.0, -8.4, 0.8) };
		if (symbol == Str.Bqk())
			return new[] { (Str.CLZ(), 4.5, 6.5, 1.0), (Str.BKG(), 4.5, 3.1, 0.8), (Str.BKe(), 4.5, 0.1, 0.8) };
		if (symbol == Str.BLb())
			return new[] { (Str.CLZ(), 4.5, 0.0, 1.0), (Str.BKG(), 4.5, -3.4, 0.8), (Str.BKe(), 4.5, -6.4, 0.8) };
		if (symbol == Str.Bqo() || symbol == Str.BLC())
			return new[] { (Str.CLZ(), 4.5, -1.5, 1.0), (Str.BKG(), 4.5, -4.9, 0.8), (Str.BKe(), 4.5, -7.9, 0.8) };
		if (symbol == Str.BLB())
			return new[] { (Str.CLZ(), 4.5, -8.0, 1.0), (Str.BKG(), 4.5, -11.4, 0.8), (Str.BKe(), 4.5, -14.4, 0.8) };
		if (symbol == Str.Bqm() || symbol == Str.BqQ())
			return new[] { (Str.CLZ(), 10.0, -3.6, 1.0), (Str.BKG(), 10.0, -7.0, 0.8), (Str.BKe(), 10.0, -10.0, 0.8) };
		return Array.Empty<(string, double, double, double)>();
	}

	/// <summary>
	/// Loaded on first access and then cached in the static field. Metering and Ugo load the same
	/// file under the application root into different reference types.
	/// </summary>
	public static MeteringReference Metering =>
		_metering ??= MeteringReference.Load(System.IO.Path.Combine(App.RootDir, Str.GetString190()));
	static MeteringReference? _metering;

	public static UgoReference Ugo =>
		_ugo ??= UgoReference.Load(System.IO.Path.Combine(App.RootDir, Str.GetString190()));
	static UgoReference? _ugo;

	/// <summary>
	/// Derived anew from Ugo on every call; Insert, Check and Update call it only when no rules are
	/// passed in.
	/// </summary>
	public static OneLineRules Rules() => OneLineRules.From(Ugo);

	/// <summary>
	/// Erases every line in the block that matches one tick stroke: running from x -1 to x 1 and
	/// rising by 1, within 0.001. PoleHalfW 1 and PoleHalfH 0.5 give exactly that span. The DXF
	/// name test avoids opening entities that are not lines.
	/// </summary>
	static void RemoveTicks(Transaction tr, ObjectId blockId)
	{
		foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
		{
			if (id.ObjectClass.DxfName != Str.Bsb()) continue;
			if (tr.GetObject(id, OpenMode.ForRead) is not Line l) continue;
			// Ordering the endpoints by X makes the match independent of the direction the line
			// was drawn in.
			var (a, b) = l.StartPoint.X <= l.EndPoint.X ? (l.StartPoint, l.EndPoint) : (l.EndPoint, l.StartPoint);
			if (Math.Abs(a.X + 1) < 0.001 && Math.Abs(b.X - 1) < 0.001 && Math.Abs(b.Y - a.Y - 1) < 0.001)
			{
				l.UpgradeOpen();
				l.Erase();
			}
		}
	}

	/// <summary>
	/// Returns the block for a symbol, creating it the first time it is needed in the drawing.
	/// Template symbols are imported and given attribute definitions. Others are drawn from
	/// UgoReference sizes and OneLineRules slot heights, most of them running down from the origin
	/// along x = 0. An unknown symbol throws.
	/// </summary>
	public static ObjectId EnsureBlock(Database db, Transaction tr, string symbol, OneLineRules r)
	{
		var name = Str.CHe() + symbol;
		var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
		if (table.Has(name))
		{
			if (TickedSymbols.Contains(symbol)) RemoveTicks(tr, table[name]);
			return table[name];
		}
		// Symbols with this prefix come from the graphics template instead of being drawn. Their texts are restyled
		// and attribute definitions are added. A missing definition is an error.
		if (symbol.StartsWith(Str.ClA(), StringComparison.Ordinal))
		{
			// The import may yield a null id when the template lacks the block, and that is
			// reported as an error rather than drawn.
			var artBtr = AcadTools.GraphicsCache.ImportBlock(db, tr, name);
			if (artBtr.IsNull) throw new InvalidOperationException(Str.Cla() + name + Str.ClB());
			var artRec = (BlockTableRecord)tr.GetObject(artBtr, OpenMode.ForWrite);
			var artStyle = Labels.EnsureTextStyle(tr, db);
			foreach (ObjectId artId in artRec)
			{
				var artObj = tr.GetObject(artId, OpenMode.ForWrite);
				if (artObj is DBText artText) artText.TextStyleId = artStyle;
				else if (artObj is MText artMText) artMText.TextStyleId = artStyle;
			}
			foreach (var (tag, artX, artY, artScale) in Poles(symbol))
			{
				var artAd = new AttributeDefinition
				{
					Tag = tag, Prompt = tag, Position = new Point3d(artX, artY, 0),
					Height = r.TextH * artScale, TextStyleId = artStyle, Justify = AttachmentPoint.MiddleLeft,
					AlignmentPoint = new Point3d(artX, artY, 0), LockPositionInBlock = false, Layer = Str.GetString342(),
				};
				artRec.AppendEntity(artAd);
				tr.AddNewlyCreatedDBObject(artAd, true);
			}
			return artBtr;
		}
		// The block table was opened for read above and must be upgraded before a record can be
		// added.
		table.UpgradeOpen();
		var u = Ugo;
		var btr = new BlockTableRecord { Name = name, Origin = Point3d.Origin };
		var id = table.Add(btr);
		tr.AddNewlyCreatedDBObject(btr, true);
		var style = Labels.EnsureTextStyle(tr, db);
		double oy = 0;
		// M is the UGO module size and S the device slot height from the rules; P below is the pin
		// height used by the plug-in variants.
		double M = u.ModuleMm, S = r.DeviceSlot;
		// When the rules' slot is taller than the UGO slot, half the surplus is added above the
		// contact so the symbol sits centred. For example, a slot of 20 against a UGO slot of 16
		// gives a cut of 2, and a shorter slot gives 0.
		double cut = Math.Max(0, S - u.DeviceSlotMm) / 2;
		double yFixed = -(u.ContactFixed * M + cut);
		// The pivot lies below the fixed contact by the contact projection, and the blade in
		// Contact spans that gap.
		double yPivot = yFixed - u.ContactProjection * M;
		double P = r.PinH;
		if (symbol == Str.CHd()) Disconnector();
		else if (symbol == Str.CHE()) Breaker();
		else if (symbol == Str.Bkp() || symbol == Str.BkQ())
		{
			// Withdrawable variant: a downward plug at the top, the device shifted down one pin
			// height through oy, then oy is reset and an upward plug is drawn at -(2P+S). The
			// leads meet at -P and -(P+S), so the whole symbol spans 2P+S.
			Plug(0, true);
			oy = -P;
			if (symbol == Str.Bkp()) Breaker();
			else Disconnector();
			oy = 0;
			Plug(-(2 * P + S), false);
		}
		else if (symbol == Str.Bkr() || symbol == Str.Bkv() || symbol == Str.Bkw())
		{
			// The circle lies to the right of the origin and touches it at its leftmost point.
			double half = r.CircleMm / 2;
			DrawCircle(half, 0, half);
			DrawText(half, 0, symbol == Str.Bkr() ? Str.ClF() : symbol == Str.Bkv() ? Str.BAc() : Str.Cle(), r.TextH * 1.2);
		}
		else if (symbol == "G")
		{
			// The circle hangs below the origin and touches it at its top.
			double half = r.CircleMm / 2;
			DrawCircle(0, -half, half);
			DrawText(0, -half, Str.Bkt(), r.TextH * 1.4);
		}
		else if (symbol == Str.Bks())
		{
			DrawRect(-8, 3.5, 8, -3.5);
			DrawText(0, 0, Str.bEt(), r.TextH);
		}
		else if (symbol == Str.CLy())
		{
			// The fuse body is centred in the slot, with the through line behind it over the full
			// slot height.
			double top = -(S - u.FuseLengthMm) / 2;
			DrawLine(0, 0, 0, -S);
			DrawRect(-u.FuseWidthMm / 2, top, u.FuseWidthMm / 2, top - u.FuseLengthMm);
		}
		else if (symbol == Str.CLx())
		{
			double rad = u.WindingDiameterMm / 2;
			// The ring is centred halfway down the slot. Its two leads start at the ring's edge
			// 0.8 above and 0.8 below its centre and run right to CtLeadX.
			double holeY = -r.CtSlot / 2;
			DrawLine(0, 0, 0, -r.CtSlot);
			DrawCircle(0, holeY, rad);
			DrawLine(rad, holeY + 0.8, r.CtLeadX, holeY + 0.8);
			DrawLine(rad, holeY - 0.8, r.CtLeadX, holeY - 0.8);
		}
		else if (symbol == Str.CLY())
		{
			// The meter body is centred in the slot. Leads above and below it are drawn only when
			// the body is shorter than the slot, which puts top below 0.
			double top = -(S - u.MeterHeightMm) / 2;
			double half = u.MeterWidthMm / 2;
			if (top < -1e-9)
			{
				DrawLine(0, 0, 0, top);
				DrawLine(0, top - u.MeterHeightMm, 0, -S);
			}
			DrawRect(-half, top, half, top - u.MeterHeightMm);
			DrawLine(-half, top - u.MeterTopMm, half, top - u.MeterTopMm);
			DrawText(0, top - u.MeterTopMm - (u.MeterHeightMm - u.MeterTopMm) / 2, u.MeterText, r.TextH);
		}
		else if (symbol == Str.Bkx())
		{
			// This meter variant sits to the right of the origin and is centred vertically on it,
			// with no leads.
			double h = u.MeterHeightMm / 2;
			DrawRect(0, h, u.MeterWidthMm, -h);
			DrawLine(0, h - u.MeterTopMm, u.MeterWidthMm, h - u.MeterTopMm);
			DrawText(u.MeterWidthMm / 2, h - u.MeterTopMm - (u.MeterHeightMm - u.MeterTopMm) / 2, u.MeterText, r.TextH);
		}
		else if (symbol == "T")
		{
			// A 4-unit lead, two overlapping windings 0.7 d apart, then a lead down to the
			// transformer slot. For example, d 10 gives centres at -9 and -16 and a lower lead
			// starting at -21.
			double d = u.WindingDiameterMm;
			double y1 = -(4 + d / 2);
			double y2 = y1 - 0.7 * d;
			DrawLine(0, 0, 0, -4);
			DrawCircle(0, y1, d / 2);
			DrawCircle(0, y2, d / 2);
			DrawLine(0, y2 - d / 2, 0, -r.TransformerSlot);
		}
		else if (symbol == Str.Clb()) Ticks(0);
		else if (symbol == Str.ClC())
		{
			DrawRect(-2.5, 0, 2.5, -4);
			DrawText(0, -2, Str.Clf(), r.TextH * 0.8);
		}
		else if (symbol == Str.Clc())
			Add(new Ellipse(Point3d.Origin, Vector3d.ZAxis, new Vector3d(2.42, 0, 0), 0.53, 0, 2 * Math.PI));
		else if (symbol == Str.Cld()) DrawDot(0, 0, 1.5);
		else if (symbol == Str.ClD())
		{
			DrawLine(0, 0, 0, -3);
			DrawLine(-3, -3, 3, -3);
			DrawLine(-2, -4, 2, -4);
			DrawLine(-1, -5, 1, -5);
		}
		else if (symbol == Str.ClE())
		{
			// The half-angle sets the spread: two strokes start at ±dx on the origin line and meet
			// at -dy.
			double angle = u.ArrowAngleDeg / 2 * Math.PI / 180;
			double dx = u.ArrowLengthMm * Math.Sin(angle);
			double dy = u.ArrowLengthMm * Math.Cos(angle);
			DrawLine(-dx, 0, 0, -dy);
			DrawLine(dx, 0, 0, -dy);
		}
		else if (symbol == Str.CLX())
		{
			DrawLine(6.5, 7, 2.8, 3.6);
			DrawLine(2.8, 3.6, 4.4, 3.2);
			DrawLine(4.4, 3.2, 0.6, 0.5);
			Add(new Solid(new Point3d(0.6, 0.5, 0), new Point3d(2.3, 0.9, 0), new Point3d(1.4, 2.2, 0)));
		}
		else throw new InvalidOperationException(Str.ClG() + symbol);

		// Attribute definitions are added last, through Add, so they share the block's layer.
		foreach (var (tag, x, y, scale) in Poles(symbol))
			Add(new AttributeDefinition
			{
				Tag = tag, Prompt = tag, Position = new Point3d(x, y, 0),
				Height = r.TextH * scale, TextStyleId = style, Justify = AttachmentPoint.MiddleLeft,
				AlignmentPoint = new Point3d(x, y, 0), LockPositionInBlock = false,
			});
		return id;

		// Every drawn entity goes onto the same fixed layer inside the block.
		void Add(Entity entity)
		{
			entity.Layer = Str.GetString342();
			btr.AppendEntity(entity);
			tr.AddNewlyCreatedDBObject(entity, true);
		}
		// Lines, circles and texts honour the current oy shift, which the withdrawable variants
		// use to move the device below the top plug.
		void DrawLine(double x1, double y1, double x2, double y2) =>
			Add(new Line(new Point3d(x1, y1 + oy, 0), new Point3d(x2, y2 + oy, 0)));
		void DrawCircle(double x, double y, double radius) =>
			Add(new Circle(new Point3d(x, y + oy, 0), Vector3d.ZAxis, radius));
		void DrawRect(double x1, double y1, double x2, double y2)
		{
			var pl = new Polyline { Closed = true };
			pl.AddVertexAt(0, new Point2d(x1, y1), 0, 0, 0);
			pl.AddVertexAt(1, new Point2d(x2, y1), 0, 0, 0);
			pl.AddVertexAt(2, new Point2d(x2, y2), 0, 0, 0);
			pl.AddVertexAt(3, new Point2d(x1, y2), 0, 0, 0);
			Add(pl);
		}
		// Two vertices with bulge 1 make a circle of radius d/4, and the width d/2 fills it out to
		// a solid disc of diameter d. For example, d 1.5 gives radius 0.375 with width 0.75, which
		// covers radius 0.75.
		void DrawDot(double x, double y, double d)
		{
			var pl = new Polyline { Closed = true };
			pl.AddVertexAt(0, new Point2d(x - d / 4, y), 1, d / 2, d / 2);
			pl.AddVertexAt(1, new Point2d(x + d / 4, y), 1, d / 2, d / 2);
			Add(pl);
		}
		void DrawText(double x, double y, string text, double height) =>
			Add(new MText { Contents = FontSafe.Clean(text), TextHeight = height, TextStyleId = style, Attachment = AttachmentPoint.MiddleCenter, Location = new Point3d(x, y + oy, 0) });
		void Ticks(double y)
		{
			foreach (var offset in PoleOffsets)
				DrawLine(-PoleHalfW, y + offset - PoleHalfH, PoleHalfW, y + offset + PoleHalfH);
		}
		// A lead down to the fixed contact, the blade from the pivot slanting left up to the fixed
		// level, and a lead from the pivot to the bottom of the slot.
		void Contact()
		{
			DrawLine(0, 0, 0, yFixed);
			DrawLine(0, yPivot, -u.ContactDeviation * M, yFixed);
			DrawLine(0, yPivot, 0, -S);
		}
		void Disconnector()
		{
			Contact();
			DrawLine(-1.2, yFixed, 1.2, yFixed);
		}
		// Adds a cross at the fixed contact and a small rectangle on the blade's midpoint. The
		// rectangle is 2h long along the blade, built from the unit vector u, and 2h out along the
		// normal n, so h 0.8 gives a 1.6 by 1.6 square.
		void Breaker()
		{
			Contact();
			DrawLine(-0.9, yFixed + 0.9, 0.9, yFixed - 0.9);
			DrawLine(-0.9, yFixed - 0.9, 0.9, yFixed + 0.9);
			double bladeX = -u.ContactDeviation * M;
			double bladeY = u.ContactProjection * M;
			double length = Math.Sqrt(bladeX * bladeX + bladeY * bladeY);
			double ux = bladeX / length, uy = bladeY / length;
			double nx = -uy, ny = ux;
			const double h = 0.8;
			double cx = bladeX / 2, cy = yPivot + bladeY / 2;
			var pl = new Polyline { Closed = true };
			var pts = new[]
			{
				(cx - ux * h, cy - uy * h), (cx + ux * h, cy + uy * h),
				(cx + ux * h + nx * 2 * h, cy + uy * h + ny * 2 * h), (cx - ux * h + nx * 2 * h, cy - uy * h + ny * 2 * h),
			};
			for (int i = 0; i < 4; i++) pl.AddVertexAt(i, new Point2d(pts[i].Item1, pts[i].Item2 + oy), 0, 0, 0);
			Add(pl);
		}
		// Two nested chevrons opening in the direction dir, plus a lead that ends one pin height P
		// from y, giving the plug its full length.
		void Plug(double y, bool down)
		{
			double dir = down ? -1 : 1;
			double y1 = y + dir * 0.6;
			double y2 = y + dir * 1.2;
			DrawLine(0, y, 0, y1);
			DrawLine(0, y1, -1.2, y1 + dir * 1.2);
			DrawLine(0, y1, 1.2, y1 + dir * 1.2);
			DrawLine(0, y2, -1, y2 + dir * 1);
			DrawLine(0, y2, 1, y2 + dir * 1);
			DrawLine(0, y2, 0, y + dir * P);
		}
	}

	/// <summary>
	/// Tries the names in order, loading a missing one from each of two linetype files in turn, and
	/// returns the first that is available together with its pattern length. When none loads,
	/// ByLayer with length 0 is returned, and Insert then applies no dash scaling.
	/// </summary>
	internal static (ObjectId Id, double PatternLength) EnsureLinetypes(Database db, Transaction tr, params string[] names)
	{
		var table = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
		foreach (var name in names)
		{
			if (!table.Has(name))
				foreach (var file in new[] { Str.Clg(), Str.ClH() })
				{
					// A failed load is ignored here and the next file is tried.
					try { db.LoadLineTypeFile(name, file); } catch { }
					// The table is read again after each load so that a newly loaded record is
					// seen by Has.
					table = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
					if (table.Has(name)) break;
				}
			if (table.Has(name))
			{
				var ltr = (LinetypeTableRecord)tr.GetObject(table[name], OpenMode.ForRead);
				return (ltr.ObjectId, ltr.PatternLength);
			}
		}
		return (db.ByLayerLinetype, 0);
	}

	/// <summary>
	/// Any alignment that is not recognised falls back to MiddleLeft.
	/// </summary>
	static AttachmentPoint ParseAttachment(string align)
	{
		if (align == Str.Clh()) return AttachmentPoint.TopLeft;
		if (align == Str.ClI()) return AttachmentPoint.TopCenter;
		if (align == Str.Cli()) return AttachmentPoint.TopRight;
		if (align == Str.ClJ()) return AttachmentPoint.MiddleCenter;
		if (align == Str.Clj()) return AttachmentPoint.MiddleRight;
		if (align == Str.ClK()) return AttachmentPoint.BottomLeft;
		if (align == Str.Clk()) return AttachmentPoint.BottomCenter;
		if (align == Str.ClL()) return AttachmentPoint.BottomRight;
		return AttachmentPoint.MiddleLeft;
	}

	/// <summary>
	/// Builds a Table that is not yet in the drawing. It has an optional title row merged across
	/// all columns, header rows 14 high, column widths taken from the source, and a text height per
	/// cell taken from the cell scale, else the row scale, else the rules' text height.
	/// </summary>
	static Table BuildTable(Database db, OneLineTable src, OneLineRules r)
	{
		var table = new Table { TableStyle = OwnStyle.TableStyle(db) };
		int cols = src.Widths.Count;
		int top = src.Title.Length > 0 ? 1 : 0;
		int rows = top + src.Rows.Count;
		table.InsertRows(0, r.RowH, rows);
		table.InsertColumns(0, 20, cols);
		table.DeleteColumns(table.Columns.Count - 1, 1);
		table.DeleteRows(table.Rows.Count - 1, 1);
		for (int i = 0; i < table.Rows.Count; i++) table.Rows[i].Style = Str.Cll();
		for (int c = 0; c < cols; c++) table.Columns[c].Width = src.Widths[c];
		// A margin given by the source table overrides the style helper's 1.5.
		if (src.Margin is double margin)
		{
			table.VerticalCellMargin = margin;
			table.HorizontalCellMargin = margin;
		}
		else OwnStyle.SetCellMargins(table, 1.5);
		if (top == 1)
		{
			table.Rows[0].Height = 10;
			if (cols > 1) table.MergeCells(CellRange.Create(table, 0, 0, 0, cols - 1));
			SetCell(0, 0, src.Title, CellAlignment.MiddleCenter, 3.5);
		}
		for (int i = 0; i < src.Rows.Count; i++)
		{
			if (i < src.HeadRows) table.Rows[top + i].Height = 14;
			// Explicit row heights are applied after the header height, so they override it.
			if (i < src.RowHeights.Count && src.RowHeights[i] > 0) table.Rows[top + i].Height = src.RowHeights[i];
			double rowHeight = r.TextH * (i < src.RowTextScale.Count && src.RowTextScale[i] > 0 ? src.RowTextScale[i] : 1);
			for (int c = 0; c < cols; c++)
				SetCell(top + i, c, c >= src.Rows[i].Length ? Str.GetString30() : src.Rows[i][c] ?? Str.GetString30(),
					i >= src.HeadRows && src.Left.Contains(c) ? CellAlignment.MiddleLeft : CellAlignment.MiddleCenter,
					src.CellTextScale.TryGetValue((i, c), out var scale) ? r.TextH * scale : rowHeight);
		}
		// Merge rows count from the first data row, so the title offset is added. Single-cell
		// merges and merges outside the table are ignored.
		foreach (var (row, first, last) in src.Merges)
			if (last > first && top + row < table.Rows.Count && last < cols)
				table.MergeCells(CellRange.Create(table, top + row, first, top + row, last));
		return table;

		void SetCell(int row, int col, string text, CellAlignment alignment, double height)
		{
			var cell = table.Cells[row, col];
			cell.TextString = FontSafe.Clean(text).Replace(Str.GetString63(), Str.Fr());
			cell.TextHeight = height;
			cell.Alignment = alignment;
		}
	}

	/// <summary>
	/// Writes the substation handle and the role into the entity's NzStore data; Existing reads
	/// these two values back.
	/// </summary>
	static void StoreRole(Transaction tr, DBObject obj, string tpHandle, string role) =>
		NzStore.Write(tr, obj, Str.aPg(), new Dictionary<string, string> { [Str.BSR()] = tpHandle, [Str.ClM()] = role }, default(ObjectId));

	/// <summary>
	/// When fresh, one attribute reference is created for each non-constant definition, its text
	/// taken from the element or the fallback string, and anchored entries are positioned by Poles
	/// scaled by k. Otherwise only the texts of existing references whose tag the element supplies
	/// are rewritten, and positions and other tags are left as they are.
	/// </summary>
	static void ApplyAttributes(Database db, Transaction tr, BlockReference br, OneLineElement element, ObjectId style, double k, OneLineRules r, bool fresh)
	{
		if (fresh)
		{
			var anchors = Poles(element.Symbol).ToDictionary(a => a.Tag, a => a);
			foreach (ObjectId id in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
			{
				if (tr.GetObject(id, OpenMode.ForRead) is not AttributeDefinition ad || ad.Constant) continue;
				var ar = new AttributeReference();
				ar.SetAttributeFromBlock(ad, br.BlockTransform);
				ar.TextString = FontSafe.Clean(element.Attributes.TryGetValue(ad.Tag, out var value) ? value : Str.GetString30());
				ar.TextStyleId = style;
				ar.Rotation = 0;
				if (anchors.TryGetValue(ad.Tag, out var anchor))
				{
					// A negative LabelSide mirrors the label to the left. For example, anchor X
					// 4.5 with k 2 puts the alignment point 9 units left of the insertion point,
					// right-justified so the text grows away from the symbol.
					ar.Justify = element.LabelSide < 0 ? AttachmentPoint.MiddleRight : AttachmentPoint.MiddleLeft;
					ar.AlignmentPoint = br.Position + new Vector3d((element.LabelSide < 0 ? -anchor.X : anchor.X) * k, anchor.Y * k, 0);
					// An alignment failure is ignored and the reference is still appended.
					try { ar.AdjustAlignment(db); } catch { }
				}
				br.AttributeCollection.AppendAttribute(ar);
				tr.AddNewlyCreatedDBObject(ar, true);
			}
			return;
		}
		foreach (ObjectId id in br.AttributeCollection)
		{
			if (tr.GetObject(id, OpenMode.ForWrite) is AttributeReference ar && element.Attributes.TryGetValue(ar.Tag, out var value))
			{
				var text = FontSafe.Clean(value);
				if (ar.TextString != text) ar.TextString = text;
			}
		}
	}

	/// <summary>
	/// Draws a laid-out drawing at origin in the current space, converting paper millimetres by
	/// UnitsPerPaperMm, and returns how many entities it counted. The order is: layers and
	/// linetypes, wires, elements, texts, extra frames, layout tables, calculation tables in a
	/// column right of the drawing, notes below it, and finally stored text hashes for every scheme
	/// entity.
	/// </summary>
	public static int Insert(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineDrawing d,
		IReadOnlyList<OneLineTable> calcTables, Point3d origin, OneLineRules? rules = null)
	{
		var r = rules ?? Rules();
		double k = s.UnitsPerPaperMm;
		var layer = Drawing.EnsureLayer(db, tr, Str.beE(), 7);
		var style = Labels.EnsureTextStyle(tr, db);
		var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
		EnsureLinetypes(db, tr, Str.Clm(), Str.ClN(), Str.Cln());
		var dash = EnsureLinetypes(db, tr, Str.ClO(), Str.Clo(), Str.ClP());
		int count = 0;
		// The UGO line width in mm times 100 gives the weight code; for example, 0.35 mm gives 35,
		// a defined weight, while 0.33 gives 33, which is undefined and falls back to 30.
		int weightCode = (int)Math.Round(Ugo.LineWidthMm * 100);
		var lineWeight = (LineWeight)(Enum.IsDefined(typeof(LineWeight), weightCode) ? weightCode : 30);
		SetDefaultLineWeight(tr, layer, lineWeight);
		var busLayer = EnsureLayerWithWeight(db, tr, Str.Clp(), 7, LineWeight.LineWeight060);
		// The migration runs before the frame and pen layers are ensured, so layers that already
		// exist are reset first and new ones take their defaults through EnsureLayerWithWeight.
		MigrateLayerColors(db, tr);
		var frameLayer = EnsureLayerWithWeight(db, tr, Str.bee(), LayerColors.DefaultOf(Str.bee(), 1), (LineWeight)LayerColors.WeightOf(Str.bee()).GetValueOrDefault(9));
		var penWeight = LayerColors.WeightOf(Str.beF());
		var penLayer = EnsureLayerWithWeight(db, tr, Str.beF(), LayerColors.DefaultOf(Str.beF(), 116), penWeight.HasValue ? (LineWeight)penWeight.Value : lineWeight);
		var controlLayer = EnsureLayerWithWeight(db, tr, Str.ClQ(), 1, LineWeight.LineWeight020);
		foreach (var wire in d.Wires)
		{
			var pl = new Polyline { Closed = wire.Closed };
			// Only one wire style gets a polyline width, BusWidthMm scaled to drawing units; all
			// other wires are drawn with zero width.
			double width = wire.Style == Str.Clq() ? Ugo.BusWidthMm * k : 0;
			for (int i = 0; i < wire.Points.Count; i++)
				pl.AddVertexAt(i, new Point2d(origin.X + wire.Points[i].Item1 * k, origin.Y + wire.Points[i].Item2 * k), 0, width, width);
			bool dashed = wire.Style == Str.lB() || wire.Style == Str.BMc() || wire.Style == Str.ClR();
			var (ltId, ltLength) = dashed ? dash : (db.ByLayerLinetype, 0d);
			ObjectId target;
			if (wire.Style == Str.Clr() || wire.Style == Str.Clq()) target = busLayer;
			else target = wire.Style == Str.ClS() || wire.Style == Str.Cls() ? frameLayer
				: wire.Style == Str.KU() ? penLayer
				: wire.Style == Str.ClR() ? layer
				: dashed ? controlLayer
				: wire.Style == Str.ClT() ? EnsureLayerWithWeight(db, tr, Str.Clt(), 7, LineWeight.LineWeight070)
				: layer;
			// The linetype is set after Add, because Add forces an unset linetype to ByLayer once
			// the entity is appended.
			Add(pl, Str.GetString30(), target);
			// The scale makes one dash pattern repeat every 4 paper mm; for example, a pattern of
			// 12 with k 1 gives a scale of 1/3.
			if (ltLength > 0)
			{
				pl.LinetypeId = ltId;
				pl.LinetypeScale = 4 * k / ltLength;
				pl.Plinegen = true;
			}
			if (wire.Style == Str.ClS() || wire.Style == Str.Cls() || wire.Style == Str.KU())
			{
				// Frame and pen wires take their own linetypes. The scale is divided by the
				// drawing's LTSCALE, or by 1 when that is near zero, so the printed pattern
				// follows RouteLtScale.
				pl.LinetypeId = wire.Style == Str.KU() ? States.PenLinetypeId(db, tr) : States.FrameLinetypeId(db, tr);
				pl.LinetypeScale = k * s.RouteLtScale / (db.Ltscale > 1e-9 ? db.Ltscale : 1);
				pl.Plinegen = true;
			}
			// This style is moved onto the pen layer after Add has placed it and is drawn with the
			// dash linetype at scale k.
			if (wire.Style == Str.ClU())
			{
				pl.LayerId = penLayer;
				pl.LinetypeId = States.DashLinetypeId(db, tr);
				pl.LinetypeScale = k;
				pl.Plinegen = true;
			}
		}
		// Library block definitions are imported once, and only when some element needs them. If
		// the import fails, every such element is skipped.
		bool blocksReady = d.Elements.Any(x => x.Symbol.StartsWith(Str.fH(), StringComparison.Ordinal)) && BlockTools.ImportBlockDefinitions(db, tr);
		foreach (var element in d.Elements)
		{
			if (element.Symbol.StartsWith(Str.fH(), StringComparison.Ordinal))
			{
				if (!blocksReady) continue;
				var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
				// A template file inserts from that file; otherwise the definition already in the
				// block table is used under the element's symbol name.
				var br = element.Template.Length > 0
					? BlockTools.InsertBlockFromFile(db, tr, space, element.Template, At(element.X, element.Y), element.Scale * k)
					: BlockTools.InsertBlockWithAttributes(tr, space, bt[element.Symbol], At(element.X, element.Y), element.Scale * k);
				if (br == null) continue;
				br.LayerId = element.Layer.Length > 0 ? Drawing.EnsureLayer(db, tr, element.Layer, 1) : layer;
				foreach (var p in element.Dyn)
					if (!BlockTools.SetDynamicProperty(br, p.Key, p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), out var error)) d.Notes.Add(element.Role + Str.mV() + error);
				foreach (var a in element.Attributes) BlockTools.SetAttributeValue(tr, br, a.Key, a.Value);
				foreach (ObjectId attId in br.AttributeCollection)
				{
					if (tr.GetObject(attId, OpenMode.ForWrite) is AttributeReference ar)
					{
						ar.TextStyleId = style;
						// Fields are removed so that the attribute keeps the plain value that was
						// just set.
						if (ar.HasFields) ar.RemoveField();
					}
				}
				if (element.Symbol == Str.bEU()) BlockTools.FitAttributeText(db, tr, br, k, br.Position.X);
				// Library blocks are tagged here rather than through Add, so they keep the layer
				// set above and are counted by the increment below.
				NzStore.Write(tr, br, Str.aPg(), new Dictionary<string, string>
				{
					[Str.BSR()] = tpHandle,
					[Str.ClM()] = element.Role,
					[Str.BRU()] = string.Join(Str.eu(), element.Dyn.Select(p => p.Key + Str.QU() + p.Value)),
					[Str.BRu()] = string.Join(Str.eu(), element.DataValues.Select(p => p.Key + Str.QU() + p.Value)),
				}, default(ObjectId));
				count++;
			}
			else
			{
				var br = new BlockReference(At(element.X, element.Y), EnsureBlock(db, tr, element.Symbol, r)) { ScaleFactors = new Scale3d(k) };
				Add(br, element.Role);
				// Add runs first, so the reference is already in the space when its attributes are
				// appended.
				ApplyAttributes(db, tr, br, element, style, k, r, true);
			}
		}
		foreach (var text in d.Texts)
		{
			var mt = new MText
			{
				Location = At(text.X, text.Y), Attachment = ParseAttachment(text.Align), TextHeight = r.TextH * text.Scale * k,
				TextStyleId = style, Contents = FontSafe.Clean(text.Text).Replace(Str.GetString63(), Str.Fr()),
			};
			// An explicit colour survives Add because only colours that are unset or ByLayer are
			// reset there.
			if (text.Color > 0) mt.ColorIndex = (short)text.Color;
			Add(DrawingMath.WithTextAngle(mt, text.RotationDeg * Math.PI / 180), text.Role);
		}
		// The handle is the role without its first two and last three characters; each such line
		// whose feeder has Unz set gets a frame block and a text.
		foreach (var element in d.Elements.Where(x => x.Role.StartsWith(Str.BjY(), StringComparison.Ordinal) && x.Role.EndsWith(Str.BjZ(), StringComparison.Ordinal)))
		{
			var handle = element.Role.Substring(2, element.Role.Length - 5);
			// Skipped when the drawing already has a dedicated element for this handle, or when
			// the element is a library block.
			if (d.Elements.Any(x => x.Role == Str.BjY() + handle + Str.DSQ()) || element.Symbol.StartsWith(Str.fH(), StringComparison.Ordinal)) continue;
			var line = CableLayout.ReadLine(tr, CableLayout.HandleToId(db, handle));
			if (line == null) continue;
			var fd = line.Feeder;
			if (fd == null || !fd.Unz) continue;
			var pt = At(element.X + 2.5, element.Y + 1);
			// The frame is inserted at 5 paper mm, and the text starts 1 mm right of the frame's
			// returned width.
			var frame = Scheme.InsertFrameBlock(db, tr, pt, 5 * k, out var frameWidth);
			if (frame != null) Add(frame, Str.BjY() + handle + Str.Clu());
			var mt = new MText
			{
				Location = new Point3d(pt.X + frameWidth + 1 * k, pt.Y, pt.Z), Attachment = AttachmentPoint.MiddleLeft,
				TextHeight = r.TextH * k, TextStyleId = style,
			};
			mt.Contents = FontSafe.Clean(Str.aZe() + (line.Feeder.UnzA is double unzA ? Str.ClV() + App.Num(unzA, Str.eW()) + Str.vF() : Str.GetString30()));
			Add(mt, Str.BjY() + handle + Str.Clv());
		}
		foreach (var t in d.Tables)
			count += PlaceTable(db, tr, s, tpHandle, t, At(t.X, t.Y), r, layer) ? t.Notes.Count > 0 ? 2 : 1 : 0;
		// Calculation tables start 12 paper mm right of the drawing at its top, and each one is
		// placed below the previous one, whose returned height includes its notes, with a gap of
		// 10 mm.
		var at = At(d.Width + 12, 0);
		foreach (var t in calcTables)
		{
			InsertTable(db, tr, s, tpHandle, t, at, r, layer, out var height);
			count += t.Notes.Count > 0 ? 2 : 1;
			at += new Vector3d(0, -(height + 10 * k), 0);
		}
		if (d.Notes.Count > 0)
			Add(new MText
			{
				Location = At(0, -d.Height - 6), Attachment = AttachmentPoint.TopLeft, TextHeight = r.TextH * k, TextStyleId = style,
				Width = Math.Max(120, d.Width) * k, Contents = FontSafe.Clean(string.Join(Str.Fr(), d.Notes)),
			}, Str.EG());
		// Hashes are stored after everything is placed; Check later compares against them to spot
		// texts changed in the drawing.
		EraseStaleObjects(db, tr, tpHandle);
		return count;

		Point3d At(double x, double y) => new Point3d(origin.X + x * k, origin.Y + y * k, origin.Z);

		// The properties that were unset are recorded before the append and forced to ByLayer
		// after it, so whatever the append assigns is overridden while explicit values survive.
		// Every entity added here is tagged with the role and counted.
		void Add(Entity entity, string role, ObjectId? layerId = null)
		{
			entity.LayerId = layerId ?? layer;
			bool byLayerColor = entity.Color.IsByLayer || entity.Color.IsNone;
			bool byLayerWeight = entity.LineWeight == LineWeight.ByLayer;
			bool byLayerType = entity.LinetypeId.IsNull || entity.LinetypeId == db.ByLayerLinetype;
			space.AppendEntity(entity);
			tr.AddNewlyCreatedDBObject(entity, true);
			if (byLayerColor) entity.ColorIndex = 256;
			if (byLayerWeight) entity.LineWeight = LineWeight.ByLayer;
			if (byLayerType) entity.LinetypeId = db.ByLayerLinetype;
			StoreRole(tr, entity, tpHandle, role);
			count++;
		}
	}

	/// <summary>
	/// Stores a text hash on each table, MText and block reference tagged for this substation;
	/// other entity kinds and erased ids are passed over.
	/// </summary>
	internal static void EraseStaleObjects(Database db, Transaction tr, string tpHandle)
	{
		foreach (var (id, _) in Existing(db, tr, tpHandle))
		{
			if (id.IsErased) continue;
			var obj = tr.GetObject(id, OpenMode.ForRead);
			if (obj is Table || obj is MText || obj is BlockReference)
				EntityTextHashing.StoreTextHash(tr, tr.GetObject(id, OpenMode.ForRead));
		}
	}

	/// <summary>
	/// Compares the drawing with a fresh layout without changing anything. Missing lists expected
	/// roles that are absent, except calculation tables; Extra lists drawn roles that nothing
	/// claims; Changed counts texts that differ; Hand lists roles whose current text also differs
	/// from the hash stored when it was inserted or updated.
	/// </summary>
	public static CheckResult Check(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineDrawing d,
		IReadOnlyList<OneLineTable> calcTables, OneLineRules? rules = null)
	{
		var r = rules ?? Rules();
		var res = new CheckResult();
		var byRole = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
		foreach (var (id, role) in Existing(db, tr, tpHandle))
			if (role.Length > 0 && !byRole.ContainsKey(role)) byRole[role] = id;
		var used = new HashSet<string>(StringComparer.Ordinal);
		foreach (var element in d.Elements.Where(x => x.Role.Length > 0))
		{
			used.Add(element.Role);
			if (!byRole.TryGetValue(element.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br)
			{
				res.Missing.Add(element.Role);
				continue;
			}
			// Library blocks are only checked for presence; their attributes are not compared.
			if (element.Symbol.StartsWith(Str.fH(), StringComparison.Ordinal)) continue;
			var sb = new StringBuilder();
			foreach (ObjectId attId in br.AttributeCollection)
			{
				if (attId.IsErased) continue;
				// The expected text uses the element's value for the tags it supplies and the
				// current value otherwise, so attributes the layout does not set never count as
				// changed.
				if (tr.GetObject(attId, OpenMode.ForRead) is AttributeReference ar)
					sb.Append(ar.Tag).Append('=')
						.Append(EntityTextHashing.StripFormatCodes(element.Attributes.TryGetValue(ar.Tag, out var value) ? FontSafe.Clean(value) : ar.TextString))
						.Append('\u0002');
			}
			CompareAndRecord(br, element.Role, sb.ToString());
		}
		foreach (var text in d.Texts.Where(x => x.Role.Length > 0))
		{
			used.Add(text.Role);
			if (!byRole.TryGetValue(text.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not MText mt)
			{
				res.Missing.Add(text.Role);
				continue;
			}
			CompareAndRecord(mt, text.Role, EntityTextHashing.StripFormatCodes(FontSafe.Clean(text.Text).Replace(Str.GetString63(), Str.Fr())));
		}
		foreach (var t in d.Tables.Concat(calcTables))
		{
			used.Add(t.Role);
			used.Add(NotesRole(t.Role));
			if (!byRole.TryGetValue(t.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not Table table)
			{
				// A calculation table that is absent is not reported, since Insert may run without
				// calculation tables.
				if (calcTables.Contains(t)) continue;
				res.Missing.Add(t.Role);
				continue;
			}
			// A temporary table is built with the same BuildTable as Insert, its text extracted,
			// and then disposed.
			using (var fresh = BuildTable(db, t, r))
				CompareAndRecord(table, t.Role, EntityTextHashing.ExtractObjectText(tr, fresh));
			if (t.Notes.Count > 0 && byRole.TryGetValue(NotesRole(t.Role), out var tableNotesId)
				&& tr.GetObject(tableNotesId, OpenMode.ForRead) is MText tableNotes)
				CompareAndRecord(tableNotes, NotesRole(t.Role),
					EntityTextHashing.StripFormatCodes(FontSafe.Clean(string.Join(Str.Fr(), t.Notes.Select(x => x.Replace(Str.GetString63(), Str.Fr()))))));
		}
		// These roles count as used only while their line still has Unz set. Only the text role is
		// compared, and only when no dedicated element exists for the handle.
		foreach (var role in byRole.Keys.Where(x => x.EndsWith(Str.Clu(), StringComparison.Ordinal) || x.EndsWith(Str.Clv(), StringComparison.Ordinal)).ToList())
		{
			// The handle runs from the third character up to the last colon.
			var handle = role.Substring(2, role.LastIndexOf(':') - 2);
			var line = CableLayout.ReadLine(tr, CableLayout.HandleToId(db, handle));
			if (line == null) continue;
			var fd = line.Feeder;
			if (fd == null || !fd.Unz) continue;
			used.Add(role);
			if (role.EndsWith(Str.Clv(), StringComparison.Ordinal) && !d.Elements.Any(x => x.Role == Str.BjY() + handle + Str.DSQ())
				&& tr.GetObject(byRole[role], OpenMode.ForRead) is MText mt)
				CompareAndRecord(mt, role, EntityTextHashing.StripFormatCodes(FontSafe.Clean(Str.aZe()
					+ (line.Feeder.UnzA is double unzA ? Str.ClV() + App.Num(unzA, Str.eW()) + Str.vF() : Str.GetString30()))));
		}
		used.Add(Str.EG());
		// The notes text only adds to Changed; it is never put on the Hand list.
		if (byRole.TryGetValue(Str.EG(), out var notesId) && tr.GetObject(notesId, OpenMode.ForRead) is MText notesText
			&& EntityTextHashing.StripFormatCodes(notesText.Contents) != EntityTextHashing.StripFormatCodes(FontSafe.Clean(string.Join(Str.Fr(), d.Notes))))
			res.Changed++;
		res.Extra.AddRange(byRole.Keys.Where(x => !used.Contains(x)));
		return res;

		void CompareAndRecord(DBObject obj, string role, string expected)
		{
			var actual = EntityTextHashing.ExtractObjectText(tr, obj);
			if (actual == expected) return;
			res.Changed++;
			var stored = EntityTextHashing.ReadStoredText(tr, obj);
			// Without a stored hash, a change is counted but is not put on the Hand list.
			if (stored != null && EntityTextHashing.ComputeMd5Hex(actual) != stored) res.Hand.Add(role);
		}
	}

	/// <summary>
	/// Recovers where, and at what rotation, the scheme was placed, so that a redraw can use the
	/// same spot. Returns null when no tagged block or text exists for the layout and no frame
	/// polyline fixes the corner.
	/// </summary>
	public static (Point3d Origin, double Turn)? Origin(Database db, Transaction tr, string tpHandle, OneLineDrawing d, double k)
	{
		var existing = Existing(db, tr, tpHandle);
		var byRole = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
		foreach (var (id, role) in existing)
			if (role.Length > 0 && !byRole.ContainsKey(role)) byRole[role] = id;
		var placed = new List<(Point3d Origin, double Turn)>();
		foreach (var element in d.Elements)
		{
			if (byRole.TryGetValue(element.Role, out var id) && tr.GetObject(id, OpenMode.ForRead) is BlockReference br)
				placed.Add((br.Position - new Vector3d(element.X * k, element.Y * k, 0).RotateBy(br.Rotation, Vector3d.ZAxis), br.Rotation));
		}
		foreach (var text in d.Texts)
		{
			if (byRole.TryGetValue(text.Role, out var id) && tr.GetObject(id, OpenMode.ForRead) is MText mt)
			{
				double textTurn = DrawingMath.NormalizeAngle(DrawingMath.GetTextAngle(mt) - text.RotationDeg * Math.PI / 180);
				placed.Add((mt.Location - new Vector3d(text.X * k, text.Y * k, 0).RotateBy(textTurn, Vector3d.ZAxis), textTurn));
			}
		}
		// The turn is the most frequent rotation, grouped to 3 decimals; ties go to the group met
		// first.
		double turn = placed.Count == 0 ? 0
			: placed.GroupBy(x => Math.Round(DrawingMath.NormalizeAngle(x.Turn), 3)).OrderByDescending(g => g.Count()).First().First().Turn;
		// A closed frame wire through the layout origin is preferred, with any wire of the other
		// frame style as the fallback.
		var frame = d.Wires.FirstOrDefault(w => w.Closed && w.Style == Str.gC() && w.Points.Any(p => Math.Abs(p.Item1) < 1e-9 && Math.Abs(p.Item2) < 1e-9))
			?? d.Wires.FirstOrDefault(w => w.Style == Str.ClS());
		if (frame != null && frame.Points.Count > 0)
		{
			var layerName = frame.Style == Str.ClS() ? Str.bee() : Str.beE();
			double minX = frame.Points.Min(p => p.Item1);
			double maxY = frame.Points.Max(p => p.Item2);
			Point2d? best = null;
			double bestTop = double.MinValue;
			double bestLeft = double.MaxValue;
			double bestArea = 0;
			double elevation = 0;
			foreach (var (id, role) in existing)
			{
				// Only tagged entities with no role, such as wires, can be frames; they must also
				// be closed, have at least 4 vertices and lie on the frame layer.
				if (role.Length > 0 || id.IsErased) continue;
				if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl || !pl.Closed || pl.NumberOfVertices < 4
					|| !string.Equals(((LayerTableRecord)tr.GetObject(pl.LayerId, OpenMode.ForRead)).Name, layerName, StringComparison.OrdinalIgnoreCase))
					continue;
				// Vertices are rotated back by the turn, so left, top and area are measured in the
				// layout's own axes.
				var pts = Enumerable.Range(0, pl.NumberOfVertices).Select(i => DrawingMath.RelativeRotatedPoint(pl.GetPoint3dAt(i), Point3d.Origin, turn)).ToList();
				double left = pts.Min(p => p.X);
				double top = pts.Max(p => p.Y);
				double area = (pts.Max(p => p.X) - left) * (top - pts.Min(p => p.Y));
				// For one style the largest area wins; for the other, the highest top wins, and
				// among tops within 1e-6 k the leftmost.
				if (frame.Style == Str.gC() ? area > bestArea + 1e-9 : top > bestTop + 1e-6 * k || Math.Abs(top - bestTop) <= 1e-6 * k && left < bestLeft)
				{
					bestArea = area;
					bestTop = top;
					bestLeft = left;
					best = new Point2d(left, top);
					elevation = pl.Elevation;
				}
			}
			if (best is Point2d corner)
				return (new Point3d(0, 0, elevation) + DrawingMath.RotateOffset(corner.X - minX * k, corner.Y - maxY * k, turn), turn);
		}
		if (placed.Count == 0) return null;
		// The estimates are grouped per drawing unit at the paper scale and by turn, and the
		// largest group is averaged.
		var group = placed
			.GroupBy(x => (Math.Round(x.Origin.X / k), Math.Round(x.Origin.Y / k), Math.Round(DrawingMath.NormalizeAngle(x.Turn), 3)))
			.OrderByDescending(g => g.Count()).First().ToList();
		return (new Point3d(group.Average(x => x.Origin.X), group.Average(x => x.Origin.Y), group[0].Origin.Z), group[0].Turn);
	}

	/// <summary>
	/// An MD5 signature over sizes, elements, texts, tables and wires, with numbers formatted by
	/// FormatNumber. Attribute keys are sorted, so dictionary order does not change it, but the
	/// order of elements, texts, tables, wires and dynamic properties does. Element layers, data
	/// values and column widths are not included.
	/// </summary>
	public static string Sig(params OneLineDrawing[] drawings)
	{
		var sb = new StringBuilder();
		foreach (var m in drawings)
		{
			sb.Append(FormatNumber(m.Width)).Append(';').Append(FormatNumber(m.Height)).Append('|');
			foreach (var o in m.Elements)
				sb.Append(o.Role).Append(';').Append(o.Symbol).Append(';').Append(FormatNumber(o.X)).Append(';').Append(FormatNumber(o.Y)).Append(';')
					.Append(FormatNumber(o.Scale)).Append(';').Append(o.Template).Append(';')
					.Append(string.Join(Str.GetString149(), o.Attributes.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + Str.QU() + p.Value))).Append(';')
					.Append(string.Join(Str.GetString149(), o.Dyn.Select(p => p.Key + Str.QU() + p.Value))).Append('|');
			foreach (var q in m.Texts)
				sb.Append(q.Role).Append(';').Append(q.Text).Append(';').Append(FormatNumber(q.X)).Append(';').Append(FormatNumber(q.Y)).Append(';')
					.Append(FormatNumber(q.RotationDeg)).Append(';').Append(q.Color).Append('|');
			foreach (var t in m.Tables)
				sb.Append(t.Role).Append(';').Append(t.Title).Append(';')
					.Append(string.Join(Str.ClW(), t.Rows.Select(row => string.Join(Str.BSY(), row)))).Append(';')
					.Append(string.Join(Str.BSY(), t.Notes)).Append('|');
			foreach (var w in m.Wires)
				sb.Append(w.Style).Append(';').Append(w.Closed).Append(';')
					.Append(string.Join(Str.GetString149(), w.Points.Select(p => FormatNumber(p.Item1) + Str.GetString53() + FormatNumber(p.Item2)))).Append('|');
		}
		return EntityTextHashing.ComputeMd5Hex(sb.ToString());
	}

	/// <summary>
	/// Always returns true; Insert relies on this when it counts tables.
	/// </summary>
	static bool PlaceTable(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineTable t, Point3d at, OneLineRules r, ObjectId layer)
	{
		InsertTable(db, tr, s, tpHandle, t, at, r, layer, out _);
		return true;
	}

	static string NotesRole(string role) => role + Str.Clw();

	static ObjectId InsertTable(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineTable t, Point3d at, OneLineRules r, ObjectId layer, out double height) =>
		InsertTable(db, tr, s, tpHandle, t, at, r, layer, out height, out _, true);

	/// <summary>
	/// Inserts the table through Tables.Insert, then sets its layer and role. Notes go 3 paper mm
	/// below it at the table's width, and the returned height covers the table, the gap and the
	/// notes, so callers can stack the next table.
	/// </summary>
	static ObjectId InsertTable(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineTable t, Point3d at, OneLineRules r, ObjectId layer,
		out double height, out ObjectId notesId, bool withNotes = true)
	{
		notesId = ObjectId.Null;
		var id = Tables.Insert(db, tr, BuildTable(db, t, r), at, s);
		var table = (Table)tr.GetObject(id, OpenMode.ForWrite);
		table.LayerId = layer;
		StoreRole(tr, table, tpHandle, t.Role);
		height = table.Height;
		if (t.Notes.Count > 0 && withNotes)
		{
			double k = s.UnitsPerPaperMm;
			double gap = 3 * k;
			var mt = new MText
			{
				Contents = FontSafe.Clean(string.Join(Str.Fr(), t.Notes.Select(x => x.Replace(Str.GetString63(), Str.Fr())))),
				TextHeight = r.TextH * k, Width = table.Width, Attachment = AttachmentPoint.TopLeft,
				Location = new Point3d(at.X, at.Y - table.Height - gap, at.Z), TextStyleId = Labels.EnsureTextStyle(tr, db), LayerId = layer,
			};
			var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
			notesId = Tables.AppendEntityByLayer(db, tr, space, mt);
			StoreRole(tr, mt, tpHandle, NotesRole(t.Role));
			height += gap + mt.ActualHeight;
		}
		return id;
	}

	/// <summary>
	/// Scans model space, plus the current space when that is a different one, and keeps the
	/// entries whose NzStore data names the scheme kind and this substation. An entry without a
	/// role gets the fallback string.
	/// </summary>
	public static List<(ObjectId Id, string Role)> Existing(Database db, Transaction tr, string tpHandle)
	{
		var list = new List<(ObjectId Id, string Role)>();
		var spaces = new List<ObjectId> { SymbolUtilityServices.GetBlockModelSpaceId(db) };
		if (db.CurrentSpaceId != spaces[0]) spaces.Add(db.CurrentSpaceId);
		foreach (var spaceId in spaces)
			foreach (ObjectId id in (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead))
			{
				var data = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
				if (data != null && data.GetValueOrDefault(Str.Nw()) == Str.aPg() && data.GetValueOrDefault(Str.BSR()) == tpHandle)
					list.Add((id, data.GetValueOrDefault(Str.ClM()) ?? Str.GetString30()));
			}
		return list;
	}

	/// <summary>
	/// Erases every tagged entity, including wires and unroled items, and returns how many there
	/// were.
	/// </summary>
	public static int Erase(Database db, Transaction tr, string tpHandle)
	{
		var items = Existing(db, tr, tpHandle);
		foreach (var (id, _) in items)
			tr.GetObject(id, OpenMode.ForWrite).Erase();
		return items.Count;
	}

	/// <summary>
	/// Brings an existing scheme into line with a new layout in place. It rewrites changed
	/// attribute and text contents, rebuilds each table at its old position and rotation, and
	/// updates the extra frame texts and the notes text. Missing roles are not created and extra
	/// roles are not erased; both are only reported. Hashes are refreshed at the end.
	/// </summary>
	public static UpdateResult Update(Database db, Transaction tr, ProjectSettings s, string tpHandle, OneLineDrawing d,
		IReadOnlyList<OneLineTable> calcTables, OneLineRules? rules = null)
	{
		var r = rules ?? Rules();
		var res = new UpdateResult();
		double k = s.UnitsPerPaperMm;
		var style = Labels.EnsureTextStyle(tr, db);
		var layer = Drawing.EnsureLayer(db, tr, Str.beE(), 7);
		var byRole = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
		foreach (var (id, role) in Existing(db, tr, tpHandle))
			if (role.Length > 0 && !byRole.ContainsKey(role)) byRole[role] = id;
		var used = new HashSet<string>(StringComparer.Ordinal);
		foreach (var element in d.Elements.Where(x => x.Role.Length > 0))
		{
			used.Add(element.Role);
			if (!byRole.TryGetValue(element.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br)
			{
				res.Missing.Add(element.Role);
				continue;
			}
			// Snapshots taken before and after mean an element counts as changed once, however
			// many of its attributes changed.
			var before = br.AttributeCollection.Cast<ObjectId>().Select(x => ((AttributeReference)tr.GetObject(x, OpenMode.ForRead)).TextString).ToList();
			ApplyAttributes(db, tr, br, element, style, k, r, false);
			var after = br.AttributeCollection.Cast<ObjectId>().Select(x => ((AttributeReference)tr.GetObject(x, OpenMode.ForRead)).TextString).ToList();
			if (!before.SequenceEqual(after)) res.Changed++;
		}
		foreach (var text in d.Texts.Where(x => x.Role.Length > 0))
		{
			used.Add(text.Role);
			if (!byRole.TryGetValue(text.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not MText mt)
			{
				res.Missing.Add(text.Role);
				continue;
			}
			var contents = FontSafe.Clean(text.Text).Replace(Str.GetString63(), Str.Fr());
			if (mt.Contents != contents)
			{
				mt.UpgradeOpen();
				mt.Contents = contents;
				res.Changed++;
			}
		}
		foreach (var t in d.Tables.Concat(calcTables))
		{
			used.Add(t.Role);
			if (!byRole.TryGetValue(t.Role, out var id) || tr.GetObject(id, OpenMode.ForRead) is not Table table)
			{
				if (calcTables.Contains(t))
				{
					used.Add(NotesRole(t.Role));
					continue;
				}
				res.Missing.Add(t.Role);
				continue;
			}
			// The table is replaced rather than edited, so its position and direction are read
			// before it is erased.
			var at = table.Position;
			double angle = Math.Atan2(table.Direction.Y, table.Direction.X);
			table.UpgradeOpen();
			table.Erase();
			used.Add(NotesRole(t.Role));
			// Notes are redrawn only if the old table had them, so a table that has gained notes
			// is rebuilt without them.
			bool hadNotes = byRole.TryGetValue(NotesRole(t.Role), out var oldNotesId) && !oldNotesId.IsErased;
			if (hadNotes) tr.GetObject(oldNotesId, OpenMode.ForWrite).Erase();
			var newId = InsertTable(db, tr, s, tpHandle, t, at, r, layer, out _, out var newNotesId, hadNotes || t.Notes.Count == 0);
			// The new table and its notes are rotated about the old insertion point to match the
			// old direction.
			if (Math.Abs(angle) > 1e-9)
			{
				var rotation = Matrix3d.Rotation(angle, Vector3d.ZAxis, at);
				((Entity)tr.GetObject(newId, OpenMode.ForWrite)).TransformBy(rotation);
				if (!newNotesId.IsNull) ((Entity)tr.GetObject(newNotesId, OpenMode.ForWrite)).TransformBy(rotation);
			}
			res.Changed++;
		}
		foreach (var role in byRole.Keys.Where(x => x.EndsWith(Str.Clu(), StringComparison.Ordinal) || x.EndsWith(Str.Clv(), StringComparison.Ordinal)).ToList())
		{
			var handle = role.Substring(2, role.LastIndexOf(':') - 2);
			var line = CableLayout.ReadLine(tr, CableLayout.HandleToId(db, handle));
			if (line == null) continue;
			var fd = line.Feeder;
			if (fd == null || !fd.Unz) continue;
			used.Add(role);
			if (role.EndsWith(Str.Clv(), StringComparison.Ordinal) && !d.Elements.Any(x => x.Role == Str.BjY() + handle + Str.DSQ())
				&& tr.GetObject(byRole[role], OpenMode.ForRead) is MText mt)
			{
				var contents = FontSafe.Clean(Str.aZe() + (line.Feeder.UnzA is double unzA ? Str.ClV() + App.Num(unzA, Str.eW()) + Str.vF() : Str.GetString30()));
				if (mt.Contents != contents)
				{
					mt.UpgradeOpen();
					mt.Contents = contents;
					res.Changed++;
				}
			}
		}
		used.Add(Str.EG());
		if (byRole.TryGetValue(Str.EG(), out var notesId) && tr.GetObject(notesId, OpenMode.ForRead) is MText notesText)
		{
			var contents = FontSafe.Clean(string.Join(Str.Fr(), d.Notes));
			if (notesText.Contents != contents)
			{
				notesText.UpgradeOpen();
				notesText.Contents = contents;
				res.Changed++;
			}
		}
		res.Extra.AddRange(byRole.Keys.Where(x => !used.Contains(x)));
		EraseStaleObjects(db, tr, tpHandle);
		return res;
	}

	/// <summary>
	/// Invariant culture keeps signatures and texts the same whatever the machine's locale.
	/// </summary>
	internal static string FormatNumber(double value) =>
		value.ToString(Str.eY(), System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>
	/// The result of Check: the roles that are missing, extra or changed on the drawing, and a
	/// count of changed texts.
	/// </summary>
	public sealed class CheckResult
	{
		public int Changed;
		/// <summary>
		/// True when the roles match both ways, whatever the number of changed texts.
		/// </summary>
		public bool SameComposition => Missing.Count == 0 && Extra.Count == 0;
		public List<string> Missing = new();
		public List<string> Extra = new();
		public List<string> Hand = new();
	}

	public sealed class UpdateResult
	{
		public int Changed;
		public bool SameComposition => Missing.Count == 0 && Extra.Count == 0;
		public List<string> Missing = new();
		public List<string> Extra = new();
	}
}
