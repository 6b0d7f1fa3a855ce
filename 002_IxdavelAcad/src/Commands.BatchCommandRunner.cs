/*
 * Previews pole placement along a route and runs a sequence of logged batch steps against the
 * drawing database. PlaceRoute applies the chosen option to the shared settings, runs placement in
 * a transaction it then aborts, and keeps only the resulting points. It then draws marker circles
 * for them in a second, committed transaction and builds the result text. The small sealed classes
 * hold captured values for predicates and converters, comparing poles by Id, keys with braces
 * trimmed, or positions against bounds. CommandRunner shares one log, report path and failure
 * counter across its steps, and RunStep wraps each step with timing, error capture and a rewrite
 * of the report file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
	private sealed partial class PlacementApplier
	{
		/// <summary>
		/// Returns a pole count, the longest span and note text, or only Error when placement
		/// throws InvalidOperationException. Other exception types propagate, but the finally block
		/// still restores the settings.
		/// </summary>
		internal Ixdavel.Acad.Ui.PlacementWindow.Result PlaceRoute(Ixdavel.Acad.Ui.PlacementWindow.Option option, double manualM)
		{
			// ApplySelection writes the chosen option into the shared settings, so these three
			// values are saved first and restored in finally. Without this the preview would leave
			// its option in the project settings.
			bool savedManualStep = s.ManualStep;
			double savedManualStepM = s.ManualStepM;
			int? savedStepSection = s.StepSection;
			Commands.ApplySelection(s, option, manualM);
			try
			{
				List<string> lockedNotes = new List<string>();
				List<string> avoidNotes = new List<string>();
				List<string> placeNotes = new List<string>();
				List<Autodesk.AutoCAD.Geometry.Point3d> points;
				PlacementResult placed;
				List<string> lines;
				using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
				{
					// ToPoint3d reads the polyline's elevation, so the points must be built while
					// this transaction and its opened polyline are still live.
					Commands.PoleToPointContext pointMapper = new Commands.PoleToPointContext();
					pointMapper.context = this;
					pointMapper.polyline = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(routeId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
					// The last two arguments pass two different collections of kept ids. The three
					// note lists are filled during the call and read after both transactions end.
					placed = Drawing.PlacePoles(db, tr, routeId, s, true, first, out Ixdavel.Core.Reference.SpanLookup _, out string _, false, CollectAllKeptIds(), lockedNotes, avoidNotes, placeNotes, CollectKeptIds());
					points = placed.Poles.Select(pointMapper.ToPoint3d).ToList();
					// Aborting discards whatever PlacePoles changed in the database. Only the
					// computed pole list and the copied points survive.
					tr.Abort();
				}
				// Markers from any earlier preview are removed before new ones are drawn, so
				// repeated previews do not pile up circles.
				EraseTemps();
				using (Autodesk.AutoCAD.DatabaseServices.Transaction tr2 = db.TransactionManager.StartTransaction())
				{
					// Markers go on a layer that is made non-plotting, so they appear on screen
					// but not in printed output.
					Autodesk.AutoCAD.DatabaseServices.ObjectId layerId = Drawing.EnsureLayer(db, tr2, StringTable.Dsq(), 2);
					((Autodesk.AutoCAD.DatabaseServices.LayerTableRecord)tr2.GetObject(layerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite)).IsPlottable = false;
					Autodesk.AutoCAD.DatabaseServices.LinetypeTable linetypeTable = (Autodesk.AutoCAD.DatabaseServices.LinetypeTable)tr2.GetObject(db.LinetypeTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
					// The linetype file is loaded only when the linetype is absent. A failed load
					// is ignored, and the later Has check then leaves circles on the default
					// linetype.
					if (!linetypeTable.Has(StringTable.Clo()))
					{
						try
						{
							db.LoadLineTypeFile(StringTable.Clo(), StringTable.Clg());
						}
						catch
						{
						}
					}
					Autodesk.AutoCAD.DatabaseServices.BlockTableRecord modelSpace = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr2.GetObject(Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(db), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
					// The radius is the pole diameter in drawing units times CoaxialDupShare. The
					// linetype scale below is half of this, so a radius of 0.5 units gives a scale
					// of 0.25.
					double radiusM = s.ToUnits(s.PoleDiameterM) * CoaxialDupShare;
					foreach (Autodesk.AutoCAD.Geometry.Point3d point in points)
					{
						Autodesk.AutoCAD.DatabaseServices.Circle circle = new Autodesk.AutoCAD.DatabaseServices.Circle(point, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, radiusM)
						{
							LayerId = layerId
						};
						if (linetypeTable.Has(StringTable.Clo()))
						{
                            circle.Linetype = StringTable.Clo();
                            circle.LinetypeScale = radiusM / 2.0;
						}
						// Each circle id is recorded in temps, which is what lets EraseTemps find
						// and delete it later.
						temps.Add(modelSpace.AppendEntity(circle));
						tr2.AddNewlyCreatedDBObject(circle, true);
					}
					tr2.Commit();
				}
				// Forces a redraw so the new markers show while the placement window stays open.
				doc.Editor.UpdateScreen();
				// Messages from placeNotes come first. After them come one summary line for lockedNotes and one for
				// avoidNotes, each added only when that list is not empty.
				lines = new List<string>(placeNotes);
				// The locked notes are joined into a single line between a prefix and a suffix.
				if (lockedNotes.Count > 0)
				{
					lines.Add(StringTable.DsR() + string.Join(StringTable.Fc(), lockedNotes) + StringTable.GetString203());
				}
				// Each avoid note is passed through PrefixedText2 and placed on its own line under
				// the header.
				if (avoidNotes.Count > 0)
				{
					lines.Add(StringTable.ul() + string.Join(StringTable.GetString63(), from v in avoidNotes
						select DelegateCache.Instance.PrefixedText2(v)));
				}
				// MaxSpanM is 0 when fewer than two poles were placed. Otherwise it is the largest
				// SpanToNext value among the poles.
				return new PlacementWindow.Result
				{
					Poles = placed.Poles.Count,
					MaxSpanM = ((placed.Poles.Count > 1) ? placed.Poles.Max((PlacedPole v) => DelegateCache.Instance.SpanToNext(v)) : 0.0),
					Text = string.Join(StringTable.GetString63(), lines)
				};
			}
			catch (InvalidOperationException ex)
			{
				// Markers may already exist if the failure came after drawing, so they are erased
				// before the error is returned.
				EraseTemps();
				return new PlacementWindow.Result
				{
					Error = ex.Message
				};
			}
			finally
			{
				s.ManualStep = savedManualStep;
				s.ManualStepM = savedManualStepM;
				s.StepSection = savedStepSection;
			}
		}
	}

	/// <summary>
	/// Turns a placed pole into a drawing point by dividing both coordinates by the applier's mpu
	/// value. Z is taken from the route polyline's elevation, so markers sit in the route's plane.
	/// </summary>
	private sealed class PoleToPointContext
	{
		public Autodesk.AutoCAD.DatabaseServices.Polyline polyline;

		public Commands.PlacementApplier context;

		internal Autodesk.AutoCAD.Geometry.Point3d ToPoint3d(PlacedPole pole)
		{
			return new Autodesk.AutoCAD.Geometry.Point3d(pole.Point.X / context.mpu, pole.Point.Y / context.mpu, polyline.Elevation);
		}
	}

	/// <summary>
	/// Holds two poles so that tuple sequences can be searched for either one by Id. The double in
	/// each tuple is ignored.
	/// </summary>
	private sealed class PoleMatchContext
	{
		public PoleRecord targetPole;

		public PoleRecord otherPole;

		internal bool IsTargetPole((PoleRecord poly, double i) x)
		{
			return x.poly.Id == targetPole.Id;
		}

		internal bool IsOtherPole((PoleRecord poly, double i) x)
		{
			return x.poly.Id == otherPole.Id;
		}
	}

	/// <summary>
	/// Predicate that keeps every pole except pole3, comparing by Id.
	/// </summary>
	private sealed class PoleExclusion
	{
		public PoleRecord pole3;

		internal bool IsDifferentPole(PoleRecord pole)
		{
			return pole.Id != pole3.Id;
		}
	}

	/// <summary>
	/// Treats a position as being at a boundary when it lies within 1e-6 of either bound, or beyond
	/// it. With bounds 0 and 100, positions 0.0000005 and 100 match, but 50 does not.
	/// </summary>
	private sealed class BoundaryFilter
	{
		public double lowerBound;

		public double upperBound;

		internal bool IsAtBoundary((PoleRecord poly, double i) x)
		{
			return x.i <= lowerBound + 1E-06 || x.i >= upperBound - 1E-06;
		}
	}

	private sealed class NoteContext2
	{
		public Obvovio.Core.Sheets.NoteCatalog catalog;

		public Obvovio.Core.Sheets.NoteFacts facts;

		/// <summary>
		/// True when no catalog sub key, with its braces trimmed, equals subKey, unless subKey is
		/// the one excluded string-table value.
		/// </summary>
		internal bool IsUnmatchedSub(string subKey)
		{
			Commands.KeyMatcher3 matcher = new Commands.KeyMatcher3();
			matcher.key2 = subKey;
			if (!catalog.Subs.Keys.Any(matcher.MatchesKey))
			{
				return matcher.key2 != StringTable.eB();
			}
			return false;
		}

		internal bool IsUnflagged(string key)
		{
			return !catalog.Flags.ContainsKey(key);
		}

		/// <summary>
		/// Tests the phrase's When condition against the facts held here.
		/// </summary>
		internal bool HoldsFor(Obvovio.Core.Sheets.NotePhrase phrase)
		{
			return Obvovio.Core.Sheets.Notes.Holds(phrase.When, facts);
		}

		internal bool IsUnknownSub(string subKey)
		{
			return !facts.Subs.ContainsKey(subKey);
		}
	}

	/// <summary>
	/// Compares after trimming every leading and trailing brace, so "{abc}" and "{{abc}}" both
	/// match "abc".
	/// </summary>
	private sealed class KeyMatcher3
	{
		public string key2;

		internal bool MatchesKey(string catalogKey)
		{
			return catalogKey.Trim('{', '}') == key2;
		}
	}

	private sealed class OwnerResolver
	{
		public Autodesk.AutoCAD.DatabaseServices.Transaction transaction;

		/// <summary>
		/// Ids of the two listed kinds are replaced by their owner's id. Any other id is returned
		/// unchanged.
		/// </summary>
		internal Autodesk.AutoCAD.DatabaseServices.ObjectId ResolveOwner(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
		{
			string kind = Props.KindOf(transaction, id);
			if (kind != StringTable.Vo() && kind != StringTable.Text860())
			{
				return id;
			}
			return Props.Owner(transaction, id);
		}

		internal string KindOfObject(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
		{
			return Props.KindOf(transaction, id);
		}
	}

	private sealed partial class CommandRunner
	{
		/// <summary>
		/// Path of the report file that SaveReport overwrites in full on each call.
		/// </summary>
		public string report;

		public StringBuilder log;

		/// <summary>
		/// Counts steps whose action threw. It is only incremented here.
		/// </summary>
		public int failed;

		public Autodesk.AutoCAD.DatabaseServices.Database db;

		public ProjectSettings s;

		public Commands owner9;

		public Autodesk.AutoCAD.ApplicationServices.Document doc;

		/// <summary>
		/// Rewrites the whole log as UTF-8 with a byte-order mark. Write errors are ignored so that
		/// reporting never stops a step.
		/// </summary>
		internal void SaveReport()
		{
			try
			{
				File.WriteAllText(report, log?.ToString() + StringTable.Dsr(), new UTF8Encoding(true));
			}
			catch
			{
			}
		}

		/// <summary>
		/// The report is saved before the action runs, so if the step hangs or ends the process the
		/// file already names it. Any exception is caught and logged, which lets the steps after it
		/// still run.
		/// </summary>
		internal void RunStep(string title, Action action)
		{
			Stopwatch watch = Stopwatch.StartNew();
			log.AppendLine(StringTable.afu() + title);
			SaveReport();
			try
			{
				action();
				log.AppendLine(StringTable.DsS() + watch.Elapsed.TotalSeconds.ToString(StringTable.qB()) + StringTable.Dss() + title + StringTable.DsT());
			}
			catch (System.Exception ex)
			{
				failed = failed + 1;
				// The log line holds the elapsed time, the exception type and message, and the
				// first stack-trace line accepted by ContainsAnyMarker4, trimmed. It is null when
				// no line matches or there is no trace.
				log.AppendLine(StringTable.DsS() + watch.Elapsed.TotalSeconds.ToString(StringTable.qB()) + StringTable.Dss() + title + StringTable.Dst() + ex.GetType().Name + StringTable.mV() + ex.Message + StringTable.GetString63() + ex.StackTrace?.Split('\n').FirstOrDefault((string x) => DelegateCache.Instance.ContainsAnyMarker4(x))?.Trim());
			}
			SaveReport();
		}

		internal void WriteCounts()
		{
			using Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction transaction = db.TransactionManager.StartOpenCloseTransaction();
			Autodesk.AutoCAD.DatabaseServices.BlockTableRecord modelSpace = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)transaction.GetObject(Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(db), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
			int objectCount = 0;
			Dictionary<string, int> blockCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			// objectCount counts every model-space entity. Only entities whose DXF class name
			// matches the string-table value and that open as block references are tallied by
			// block name, case-insensitively.
			foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in modelSpace)
			{
				objectCount++;
				if (id.ObjectClass.DxfName == StringTable.fn())
				{
					if (transaction.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is Autodesk.AutoCAD.DatabaseServices.BlockReference b)
					{
						string key = global::Obvovio.Acad.Sheets.SheetDrawing.BlockName(transaction, b);
						blockCounts[key] = (blockCounts.TryGetValue(key, out var count) ? (count + 1) : 1);
					}
				}
			}
			// The layout dictionary also holds the Model layout, so one is subtracted to count
			// only paper-space sheets.
			int sheetCount = ((Autodesk.AutoCAD.DatabaseServices.DBDictionary)transaction.GetObject(db.LayoutDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Count - 1;
			StringBuilder sb = log;
			// The two integers are capacity hints for the interpolated handler and do not limit
			// the output.
			StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(52, 3, sb);
			handler.AppendLiteral(StringTable.DsU());
			handler.AppendFormatted(objectCount);
			handler.AppendLiteral(StringTable.Dsu());
			handler.AppendFormatted(sheetCount);
			handler.AppendLiteral(StringTable.DsV());
			// Only pairs accepted by GetPairKey are listed, each formatted as key and count.
			handler.AppendFormatted(string.Join(StringTable.GetString223(), blockCounts.Where((KeyValuePair<string, int> x) => DelegateCache.Instance.GetPairKey(x)).Select((KeyValuePair<string, int> x) => DelegateCache.Instance.FormatKeyCount(x))));
			sb.AppendLine(ref handler);
			sb = log;
			handler = new StringBuilder.AppendInterpolatedStringHandler(106, 8, sb);
			handler.AppendLiteral(StringTable.Dsv());
			handler.AppendFormatted(Drawing.AllRoutes(db, transaction).Count);
			handler.AppendLiteral(StringTable.DsW());
			handler.AppendFormatted(FeedChecks.All(db, transaction).Count);
			handler.AppendLiteral(StringTable.Dsw());
			handler.AppendFormatted(DistributionBoard.All(db, transaction).Count);
			handler.AppendLiteral(StringTable.DsX());
			handler.AppendFormatted(CableLayout.AllLines(db, transaction).Count);
			handler.AppendLiteral(StringTable.Dsx());
			handler.AppendFormatted(PoleLayout.AllLines(db, transaction).Count);
			handler.AppendLiteral(StringTable.DsY());
			handler.AppendFormatted(CableLayout.AllTrenches(db, transaction, s).Count);
			handler.AppendLiteral(StringTable.Dsy());
			handler.AppendFormatted(CrossingMarks.All(db, transaction).Count);
			handler.AppendLiteral(StringTable.DsZ());
			handler.AppendFormatted(PoleLayout.AllPoles(db, transaction).Count);
			sb.AppendLine(ref handler);
			// Lists the names of text styles, dimension styles and table styles on one line.
			log.AppendLine(StringTable.Dsz() + string.Join(StringTable.GetString223(), Commands.SymbolNames(transaction, db.TextStyleTableId)) + StringTable.DTA() + string.Join(StringTable.GetString223(), Commands.SymbolNames(transaction, db.DimStyleTableId)) + StringTable.DTa() + string.Join(StringTable.GetString223(), Commands.TableStyleNames(transaction, db)));
			sb = log;
			handler = new StringBuilder.AppendInterpolatedStringHandler(28, 2, sb);
			handler.AppendLiteral(StringTable.DTB());
			// Logs the current linetype name and the current color.
			handler.AppendFormatted(((Autodesk.AutoCAD.DatabaseServices.LinetypeTableRecord)transaction.GetObject(db.Celtype, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Name);
			handler.AppendLiteral(StringTable.bea());
			handler.AppendFormatted(db.Cecolor.ColorNameForDisplay);
			sb.AppendLine(ref handler);
			transaction.Commit();
		}

		internal void RunCommonReport()
		{
			owner9.RunLineTest(db, log);
		}

		internal void SyncTopology()
		{
			// Warnings reported by SyncAll are collected here. Only the count and at most the
			// first three are logged.
			Commands.SanitizedWarnings collector = new Commands.SanitizedWarnings();
			collector.warnings = new List<string>();
			Topology.SyncAll(db, s, DelegateCache.Instance.AlwaysTrue, DelegateCache.Instance.DoNothing, collector.AddSanitizedWarning);
			using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
			{
				// Cable layout and label sync run after the topology sync, in a separate
				// transaction committed as one unit.
				CableLayout.Sync(db, transaction, s);
				Labels.Sync(db, transaction, s);
				transaction.Commit();
			}
			StringBuilder sb = log;
			StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(25, 2, sb);
			handler.AppendLiteral(StringTable.DTb());
			handler.AppendFormatted(collector.warnings.Count);
			handler.AppendFormatted((collector.warnings.Count > 0) ? (StringTable.mV() + string.Join(StringTable.Nm(), collector.warnings.Take(3))) : StringTable.GetString30());
			sb.AppendLine(ref handler);
		}

		internal void ScheduleSchemes()
		{
			using Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction();
			// Extents are read once before any scheme is drawn, so the placement origin does not
			// move as schemes are added.
			Extents3d ext = Commands.GetDrawingExtents(db);
			int drawnCount = 0;
			foreach (TpRecord tp in FeedChecks.All(db, tr))
			{
				Ixdavel.Acad.Ui.OptimizeWindow.Setup setup = Commands.BuildOptimizeSetup(db, tr, s, tp);
				// Feeds with no lines are skipped without increasing drawnCount, so they leave no
				// gap in the stack of schemes.
				if (setup.Lines.Count == 0)
				{
					continue;
				}
				// Variants are only counted and their first title logged. Net values are
				// recalculated before each scheme is drawn.
				List<OptimizedVariant> variants = new SectionOptimizer(new NetworkCalculator(NetCalc.Reference), NetCalc.Reference).Variants(setup.Lines, setup.Options);
				NetCalc.CalculateAll(db, tr, s);
				// Each scheme sits 200 scaled units right of the extents and 400 scaled units
				// below the previous one. With scale 1, max X 1000 and min Y 0, the first is at
				// (1200, 0) and the second at (1200, -400).
				int entityCount = Scheme.Draw(db, tr, s, tp, Commands.BuildSchemeLines(db, tr, s, tp), false, new Autodesk.AutoCAD.Geometry.Point3d(ext.MaxPoint.X + 200.0 * Commands.GetUnitScale(s), ext.MinPoint.Y - 400.0 * Commands.GetUnitScale(s) * drawnCount++, 0.0), false, null, null, null, null, false, StringTable.GetString30(), s.SchemeCompact);
				StringBuilder sb = log;
				StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(85, 6, sb);
				handler.AppendLiteral(StringTable.mu());
				handler.AppendFormatted(tp.Name);
				handler.AppendLiteral(StringTable.DTC());
				handler.AppendFormatted(setup.Lines.Count);
				handler.AppendLiteral(StringTable.DTc());
				handler.AppendFormatted(variants.Count);
				handler.AppendLiteral(StringTable.DTD());
				handler.AppendFormatted(variants.FirstOrDefault()?.Title ?? StringTable.XD());
				handler.AppendLiteral(StringTable.DTd());
				handler.AppendFormatted(entityCount);
				handler.AppendLiteral(StringTable.DTE());
				handler.AppendFormatted(Scheme.LastCrossings);
				sb.AppendLine(ref handler);
			}
			// Adds a separate line when no feed produced a scheme.
			if (drawnCount == 0)
			{
				log.AppendLine(StringTable.DTe());
			}
			tr.Commit();
		}

		internal void ExportXlsx()
		{
			List<Ixdavel.Core.Export.XlsxSheet> sheets;
			using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
			{
				sheets = Commands.BuildSheets(db, tr, s);
				tr.Commit();
			}
			// The workbook is written beside the drawing, with the same name and a changed
			// extension.
			string xlsx = Path.ChangeExtension(doc.Name, StringTable.aAx());
			Ixdavel.Core.Export.XlsxWriter.Write(xlsx, sheets, Commands.CreateWorkbook(db, s));
			// Size is given in whole KiB by integer division, so a 5000-byte file is logged as 4.
			log.AppendLine(StringTable.DTF() + sheets.Count + StringTable.mV() + string.Join(StringTable.GetString223(), sheets.Select((Ixdavel.Core.Export.XlsxSheet x) => DelegateCache.Instance.SheetSummary(x))) + StringTable.DTf() + new FileInfo(xlsx).Length / 1024 + StringTable.bdx());
			// Sheets accepted by IsSheetNearlyEmpty are listed by name as an extra warning line.
			List<string> emptySheetNames = (from x in sheets
				where DelegateCache.Instance.IsSheetNearlyEmpty(x)
				select DelegateCache.Instance.SheetName3(x)).ToList();
			if (emptySheetNames.Count > 0)
			{
				log.AppendLine(StringTable.DTG() + string.Join(StringTable.GetString223(), emptySheetNames));
			}
		}

		internal void UnifyTextStyles()
		{
			int changed;
			int skipped;
			using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
			{
				// The survey is logged before any change, so the log shows both the before and the
				// after state.
				List<TextUnify.StyleUse> styleUses = TextUnify.Survey(db, transaction);
				log.AppendLine(StringTable.DTg() + string.Join(StringTable.GetString223(), from u in styleUses
					select DelegateCache.Instance.StyleUseSummary(u)));
				// Only style uses accepted by IsNotTarget2 are passed to Apply. Apply returns the
				// number changed and reports the number skipped.
				changed = TextUnify.Apply(db, transaction, (from x in styleUses
					where DelegateCache.Instance.IsNotTarget2(x)
					select DelegateCache.Instance.StyleUseId(x)).ToList(), out skipped);
				// The unified text style is made current, and the dimension style is ensured in
				// the same transaction.
				db.Textstyle = Labels.EnsureTextStyle(transaction, db);
				Labels.EnsureDimStyle(transaction, db, s);
				transaction.Commit();
			}
			// The table style is set up after the first transaction has committed.
			OwnStyle.TableStyle(db);
			using Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction transaction2 = db.TransactionManager.StartOpenCloseTransaction();
			// A second read-only survey logs the counts and the resulting styles and table styles.
			log.AppendLine(StringTable.DTH() + changed + StringTable.DTh() + skipped + StringTable.DTI() + string.Join(StringTable.GetString223(), TextUnify.Survey(db, transaction2).Select((TextUnify.StyleUse u) => DelegateCache.Instance.StyleUseDescription(u))) + StringTable.DTa() + string.Join(StringTable.GetString223(), Commands.TableStyleNames(transaction2, db)));
			transaction2.Commit();
		}

		internal void ReportExtents()
		{
			// Entity extents are used when available. Otherwise the method falls back to drawing
			// extents.
			Extents3d extents = (Commands.GetEntityExtents(db) ?? Commands.GetDrawingExtents(db));
			StringBuilder sb = log;
			StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(27, 6, sb);
			handler.AppendLiteral(StringTable.DTi());
			handler.AppendFormatted(extents.MinPoint.X, StringTable.GetString342());
			handler.AppendLiteral(StringTable.GetString149());
			handler.AppendFormatted(extents.MinPoint.Y, StringTable.GetString342());
			handler.AppendLiteral(StringTable.mW());
			handler.AppendFormatted(extents.MaxPoint.X, StringTable.GetString342());
			handler.AppendLiteral(StringTable.GetString149());
			handler.AppendFormatted(extents.MaxPoint.Y, StringTable.GetString342());
			handler.AppendLiteral(StringTable.Text710());
			// Width and height are divided by the unit scale to turn them back into unscaled size.
			handler.AppendFormatted((extents.MaxPoint.X - extents.MinPoint.X) / Commands.GetUnitScale(s), StringTable.GetString342());
			handler.AppendLiteral(StringTable.GetString343());
			handler.AppendFormatted((extents.MaxPoint.Y - extents.MinPoint.Y) / Commands.GetUnitScale(s), StringTable.GetString342());
			handler.AppendLiteral(StringTable.aWg());
			sb.AppendLine(ref handler);
			// Tries a layout at each of the two scales and logs whether each fit.
			double[] scales = new double[2] { 0.5, 1.0 };
			foreach (double scale in scales)
			{
				global::Obvovio.Acad.Sheets.PlaceResult placeResult = global::Obvovio.Acad.Sheets.SheetLayouts.FromModel(db, extents.MinPoint, extents.MaxPoint, (scale == 0.5) ? StringTable.DTj() : StringTable.DTJ(), scale * Commands.GetUnitScale(s), 0.0);
				sb = log;
				handler = new StringBuilder.AppendInterpolatedStringHandler(6, 3, sb);
				handler.AppendLiteral(StringTable.DTK());
				// The scale is logged times 1000, so 0.5 appears as 500.
				handler.AppendFormatted(scale * 1000.0, StringTable.GetString342());
				handler.AppendLiteral(StringTable.mV());
				handler.AppendFormatted(placeResult.Ok ? StringTable.GetString30() : StringTable.DTk());
				handler.AppendFormatted(placeResult.Report);
				sb.AppendLine(ref handler);
			}
		}
	}
}
