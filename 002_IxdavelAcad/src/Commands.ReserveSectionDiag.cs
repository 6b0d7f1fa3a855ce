/*
 * Finds the first placeable plan line that runs near another plan line and takes the midpoint of
 * their first near stretch as a probe point. It then writes a text report on that point: the
 * trench segment there, its cables and its neighbour lines, then a joined-trench description. A
 * second transaction builds a section at the point, draws it to the right of the drawing and adds
 * the section's title, cables, pair caption, warnings and a padded bounding box. The report is
 * saved as a UTF-8 file with a byte-order mark and its path is shown in a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using agg = Autodesk.AutoCAD.Geometry;
using adb = Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using CoreLabels = Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// These static delegates are created from Instance methods the first time they are needed
		/// and then reused by every later call.
		/// </summary>
		public static Func<KlLineRecord, bool> LineFilter;

		public static Func<KlLineRecord, ObjectId> LineIdSelector;

		public static Func<CoreLabels.CableOccupancy, string> CableNameSelector;

		public static Func<CoreLabels.SectionCable, string> SectionCableNameSelector;

		internal void Generate()
		{
			Database database = Commands.Doc.Database;
			ProjectSettings ps = ProjectSettings.Load(database);
			StringBuilder stringBuilder = new StringBuilder();
			// id stays Null unless a near pair is found; that Null both ends the search loops and
			// picks the "nothing found" report branch.
			ObjectId id = ObjectId.Null;
			agg.Point3d p;
			p = default(agg.Point3d);
			List<ObjectId> neighbours = new List<ObjectId>();
			using (adb.Transaction transaction = database.TransactionManager.StartTransaction())
			{
				LineNameOf lineNames = new LineNameOf();
				lineNames.plan = CableLayout.Plan(database, transaction, ps);
				KlPlan plan = lineNames.plan;
				foreach (KlLineRecord record in plan.Lines.Where(LineFilter ?? (LineFilter = Instance.IsPlaceableLine)))
				{
					LineProbe probe = new LineProbe();
					probe.Line11 = record;
					adb.Polyline line = (adb.Polyline)transaction.GetObject(record.Id, adb.OpenMode.ForRead);
					// Each other plan line accepted by the probe, which holds the current record,
					// is tested against this line.
					foreach (KlLineRecord other in plan.Lines.Where(probe.IsNotLine))
					{
						// The result pairs are distances along this line, so the midpoint comes
						// from their average; a first pair of (12, 18) gives the point at distance
						// 15.
						List<(double, double)> near = KlStack.Near(line, (adb.Polyline)transaction.GetObject(other.Id, adb.OpenMode.ForRead), ps.ToUnits(0.1), ps.ToUnits(0.25), ps.ToUnits(5.0), 0.0);
						if (near.Count != 0)
						{
							id = record.Id;
							p = line.GetPointAtDist((near[0].Item1 + near[0].Item2) / 2.0);
							break;
						}
					}
					// Only the first matching line is used, so the outer loop stops as soon as a
					// probe point exists.
					if (!id.IsNull)
					{
						break;
					}
				}
				if (!id.IsNull)
				{
					double? metersPerUnit = ps.MetersPerUnit;
					// DistAt gives a distance in drawing units, which is scaled to meters by
					// MetersPerUnit, falling back to 1 when that is unset; 150 units at 0.01
					// becomes 1.5.
					CoreLabels.TrenchSegment trenchSegment = KlSection.SegmentAt(plan, id, CableLayout.DistAt((adb.Polyline)transaction.GetObject(id, adb.OpenMode.ForRead), new agg.Point2d(p.X, p.Y)) * (metersPerUnit ?? 1.0), out TrenchSettings _, out string _);
					neighbours = Commands.FindNeighbourLines(transaction, plan, id, p, trenchSegment, ps).Select(LineIdSelector ?? (LineIdSelector = Instance.GetId)).ToList();
					stringBuilder.AppendLine(global::App.Text.StringTable.Ta() + plan.Line(id).Name + global::App.Text.StringTable.LookupString16590() + p.X.ToString(global::App.Text.StringTable.qB()) + global::App.Text.StringTable.Fc() + p.Y.ToString(global::App.Text.StringTable.qB()) + global::App.Text.StringTable.LookupString16591() + trenchSegment?.Title + global::App.Text.StringTable.mV() + (trenchSegment == null ? string.Empty : string.Join(global::App.Text.StringTable.GetString223(), trenchSegment.Cables.Select(CableNameSelector ?? (CableNameSelector = Instance.DescribeCable)))) + global::App.Text.StringTable.LookupString16592() + string.Join(global::App.Text.StringTable.GetString223(), neighbours.Select<ObjectId, string>(lineNames.GetRequiredLineName)));
				}
				// The first transaction only reads, and its plan and objects are not used after it
				// ends.
				transaction.Commit();
			}
			if (id.IsNull)
			{
				stringBuilder.AppendLine(global::App.Text.StringTable.LookupString16593());
			}
			else
			{
				// The plan is built again in a new transaction because the objects from the first
				// one can't be used once it is disposed.
				stringBuilder.AppendLine(global::App.Text.StringTable.LookupString16594() + Commands.DescribeJoinedTrench(database, ps, id, p, neighbours));
				using adb.Transaction transaction2 = database.TransactionManager.StartTransaction();
				KlPlan klPlan = CableLayout.Plan(database, transaction2, ps);
				adb.Polyline line = (adb.Polyline)transaction2.GetObject(id, adb.OpenMode.ForRead);
				double dist = CableLayout.DistAt(line, new agg.Point2d(p.X, p.Y));
				double? mpu = ps.MetersPerUnit;
				CoreLabels.TrenchSegment trenchSegment = KlSection.SegmentAt(klPlan, id, dist * (mpu ?? 1.0), out TrenchSettings settings, out string why);
				if (trenchSegment == null)
				{
					// When no segment exists at the point, the reason returned by SegmentAt is
					// reported in place of the section.
					stringBuilder.AppendLine(global::App.Text.StringTable.GetString10864() + why);
				}
				else
				{
					CoreLabels.TrenchSection sec = KlSection.Build(transaction2, klPlan, trenchSegment, settings, p, ps, default(ObjectId));
					KlSection.Pair pair = KlSection.PairAt(transaction2, klPlan, id, p, trenchSegment, ps, 3.0, out string pairWarning);
					// The pair warning joins the section warnings so that it shows in the report
					// line below.
					if (pairWarning.Length > 0)
					{
						sec.Warnings.Add(pairWarning);
					}
					// When the drawing extents are empty or inverted, a 0 to 100 box is used so
					// the section still gets an origin.
					adb.Extents3d drawingExtents = ((database.Extmax.X > database.Extmin.X) ? new adb.Extents3d(database.Extmin, database.Extmax) : new adb.Extents3d(agg.Point3d.Origin, new agg.Point3d(100.0, 100.0, 0.0)));
					agg.Point3d origin = new agg.Point3d(drawingExtents.MaxPoint.X + ps.ToUnits(CoaxialDupM), drawingExtents.MaxPoint.Y, 0.0);
					double height = ps.ToUnits(0.001) * KlSection.PlanScale(ps) / CoaxialDupM;
					// The override stays at 0 only during Insert, and the finally block clears it
					// even if Insert throws.
					global::AcadTools.DrawingMath.Override = 0.0;
					try
					{
						KlSection.Insert(database, transaction2, sec, origin, height, 20, ps, trenchSegment.TrenchId, true, pair, default(agg.Point3d?), default(ObjectId), null);
					}
					finally
					{
						global::AcadTools.DrawingMath.Override = null;
					}
					// The UCS is reset to world and the view twist to zero; a failure to change
					// the view is ignored so the report is still written.
					Commands.Doc.Editor.CurrentUserCoordinateSystem = agg.Matrix3d.Identity;
					try
					{
						adb.ViewTableRecord currentView = Commands.Doc.Editor.GetCurrentView();
						currentView.ViewTwist = 0.0;
						Commands.Doc.Editor.SetCurrentView(currentView);
					}
					catch
					{
					}
					(double West, double East, double Up, double Dn) extents = KlSection.Extents(sec, height, ps.ToUnits(ps.TextHeightM));
					double west = extents.West;
					double east = extents.East;
					double up = extents.Up;
					double down = extents.Dn;
					// The paired section's width plus its axis offset, scaled by height, widens
					// the box on both sides; with no pair it adds nothing.
					double pairWidth = ((pair != null) ? ((double)pair.Sec.WidthMm + pair.AxisMm) * height : 0.0);
					adb.Extents3d box = new adb.Extents3d(origin + new agg.Vector3d(0.0 - west - pairWidth, 0.0 - down, 0.0), origin + new agg.Vector3d(east + pairWidth, up, 0.0));
					stringBuilder.AppendLine(global::App.Text.StringTable.apR() + sec.Title + global::App.Text.StringTable.LookupString16595() + string.Join(global::App.Text.StringTable.GetString223(), sec.Cables.Select(SectionCableNameSelector ?? (SectionCableNameSelector = Instance.DescribeCable))) + global::App.Text.StringTable.LoadString11216() + ((pair == null) ? global::App.Text.StringTable.FB() : pair.Caption) + global::App.Text.StringTable.BMC() + string.Join(global::App.Text.StringTable.Nm(), sec.Warnings));
					// The reported box is padded by 2 meters, converted to drawing units, on every
					// side.
					stringBuilder.AppendLine(global::App.Text.StringTable.Cgu() + Commands.FormatOffset(box.MinPoint.X - ps.ToUnits(2.0)) + global::App.Text.StringTable.GetString149() + Commands.FormatOffset(box.MinPoint.Y - ps.ToUnits(2.0)) + global::App.Text.StringTable.GetString150() + Commands.FormatOffset(box.MaxPoint.X + ps.ToUnits(2.0)) + global::App.Text.StringTable.GetString149() + Commands.FormatOffset(box.MaxPoint.Y + ps.ToUnits(2.0)) + global::App.Text.StringTable.GetString16596());
				}
				transaction2.Commit();
			}
			string envDir = Environment.GetEnvironmentVariable(global::App.Text.StringTable.UE());
			// An empty environment value counts as unset, so the temp folder is used.
			string outDir = envDir != null && envDir.Length > 0 ? envDir : Path.GetTempPath();
			File.WriteAllText(Path.Combine(outDir, global::App.Text.StringTable.GetString16597()), stringBuilder.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
			App.Message(global::App.Text.StringTable.GetString16598() + Path.Combine(outDir, global::App.Text.StringTable.GetString16597()));
		}

		internal bool IsPlaceableLine(KlLineRecord line)
		{
			// A line is placeable only if it has a reserve and is not a pole line.
			return !line.ReserveId.IsNull && !PoleLayout.IsLine(line);
		}

		internal ObjectId GetId(KlLineRecord line)
		{
			return line.Id;
		}

		internal string DescribeCable(CoreLabels.CableOccupancy cable)
		{
			return cable.LineName;
		}

		internal string DescribeCable(CoreLabels.SectionCable cable)
		{
			// Section cables are shown as their number, a separator and their line name.
			return cable.Number.ToString() + global::App.Text.StringTable.GetString53() + cable.LineName;
		}
	}
}
