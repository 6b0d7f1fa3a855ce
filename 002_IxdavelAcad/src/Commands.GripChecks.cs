/*
 * Runs grip checks on drawing entities and records any mismatch as a problem string.
 * EntityKindCheck picks entities whose stored kind matches, and EntityKindRun then drives scenario
 * methods through RunStep. Each scenario alternates grip-point collection with grip status
 * changes, and checks whether the entity's own grips appear at each stage. All helpers share one
 * EntityCheckContext, which holds the open transaction, settings, the problem list, a location
 * prefix and a log. RunStep rewrites a report file before every step.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using App.Text;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class GroundPolylineContext
    {
        internal Polyline GetPolyline(ObjectId id)
        {
            return (Polyline)OpenTransaction.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// The kind is compared first, and &amp;&amp; short-circuits, so the link is read only for
        /// polylines of that one kind. The result is true only when the stored link equals
        /// LinkRecord.Id.
        /// </summary>
        internal bool IsLinkedTo(Polyline pl)
        {
            return NzStore.Kind(OpenTransaction, pl) == StringTable.bjb()
                && NzStore.ReadLink(OpenTransaction, pl) == LinkRecord.Id;
        }
    }

    private sealed class EntityCheckContext
    {
        public Transaction ActiveTransaction;
        public ProjectSettings Settings;
        public List<string> problems;
        public string @where;
        public StringBuilder log;

        internal Entity GetEntity(ObjectId id)
        {
            return (Entity)ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class EntityKindCheck
    {
        public string kind;
        public EntityCheckContext Context;

        internal bool IsMatch(Entity entity)
        {
            // The stored kind must equal this check's kind. For the StringTable.bjb() kind the
            // entity must also be a Polyline with at least three vertices, so a two-vertex
            // polyline of that kind is rejected. Every other kind matches on kind alone.
            if (NzStore.Kind(Context.ActiveTransaction, entity) != kind) return false;
            if (kind == StringTable.bjb())
            {
                Polyline pl = entity as Polyline;
                return pl != null && pl.NumberOfVertices >= 3;
            }
            return true;
        }
    }

    private sealed class EntityKindRun
    {
        public Entity Target;
        public List<string> steps;
        public EntityKindCheck Filter;

        /// <summary>
        /// Asks the entity for grip points only, using one project unit (via Settings.ToUnits) as
        /// the view unit size, grip size 5 and the Z axis as view direction. A null expectHot skips
        /// the check. Otherwise, if the presence of any grip accepted by Commands.IsOwnGrip differs
        /// from the expectation, a problem naming location, kind, stage and expectation is added.
        /// The grips are returned in either case.
        /// </summary>
        internal GripDataCollection CollectGrips(string stage, bool? expectHot = true)
        {
            GripDataCollection grips = new GripDataCollection();
            Target.GetGripPoints(grips, Filter.Context.Settings.ToUnits(1d), 5, Vector3d.ZAxis, GetGripPointsFlags.GripPointsOnly);
            if (expectHot.HasValue)
            {
                bool expected = expectHot.GetValueOrDefault();
                if (grips.Cast<GripData>().Any(Commands.IsOwnGrip) != expected)
                {
                    Filter.Context.problems.Add($"{Filter.Context.@where}{StringTable.GetString223()}{Filter.kind}{StringTable.GetString223()}{stage}{StringTable.mV()}{(expected ? StringTable.Dsi() : StringTable.DsI())}");
                }
            }
            return grips;
        }

        /// <summary>
        /// Despite the name, this sets GripStatus.GripsToBeDeleted. The scenarios call it between
        /// collections, so each later collection runs after that status change.
        /// </summary>
        internal void SetGripsStarted()
        {
            Target.SetGripStatus(GripStatus.GripsToBeDeleted);
        }

        /// <summary>
        /// The report is overwritten before the step runs, as UTF-8 with a byte-order mark. It
        /// holds the log so far, the location, the kind, the steps already done and the name of the
        /// step about to run, so the file on disk names the step in progress. An exception is not
        /// rethrown: it is appended to steps and added to problems with its type and message.
        /// </summary>
        internal void RunStep(string name, Action step)
        {
            EntityCheckContext ctx = Filter.Context;
            File.WriteAllText(Commands.P241Report,
                $"{ctx.log}{ctx.@where}{StringTable.GetString223()}{Filter.kind}{StringTable.mV()}{string.Join(StringTable.Fc(), steps)}{StringTable.DsJ()}{name}{StringTable.GetString63()}",
                new UTF8Encoding(true));
            try
            {
                step();
                steps.Add(name + StringTable.Dsj());
            }
            catch (Exception ex)
            {
                steps.Add($"{name}{StringTable.mW()}{ex.GetType().Name}{StringTable.mV()}{ex.Message}");
                ctx.problems.Add($"{ctx.@where}{StringTable.GetString223()}{Filter.kind}{StringTable.agB()}{name}{StringTable.wl()}{ex.GetType().Name}{StringTable.GetString53()}{ex.Message}");
            }
        }

        internal void RunUnlabelledStep()
        {
            CollectGrips(StringTable.DsK(), null);
            SetGripsStarted();
        }

        internal void RunThreeSteps()
        {
            // Three collect-and-reset cycles with stage labels ending in 1, 2 and 3. Each expects
            // own grips.
            for (int i = 0; i < 3; i++)
            {
                CollectGrips(StringTable.Dsk() + (i + 1).ToString(), true);
                SetGripsStarted();
            }
        }

        /// <summary>
        /// Sets the status twice with no collection in between.
        /// </summary>
        internal void RunDoubleClear()
        {
            SetGripsStarted();
            SetGripsStarted();
        }

        internal void RunScenarioOne()
        {
            // Expects own grips at first, then none on two more collections made without a reset,
            // and own grips again after a reset.
            CollectGrips(StringTable.DsK(), true);
            CollectGrips(StringTable.DsL(), false);
            CollectGrips(StringTable.Dsl(), false);
            SetGripsStarted();
            CollectGrips(StringTable.DsM(), true);
            SetGripsStarted();
        }

        internal void RunScenarioTwo()
        {
            CollectGrips(StringTable.Dsm(), true);
            // Same pattern as RunScenarioOne, except GripsDone is signalled between the first two
            // collections and the second expects no own grips.
            Target.SetGripStatus(GripStatus.GripsDone);
            CollectGrips(StringTable.DsN(), false);
            SetGripsStarted();
            CollectGrips(StringTable.DsM(), true);
            SetGripsStarted();
        }

        internal void RunLayerTest()
        {
            CollectGrips(StringTable.Dsn(), true);
            string layer = Target.Layer;
            // The entity is open for read, so it is upgraded before the layer is changed and
            // downgraded after the old layer is restored. The status change happens while the
            // temporary layer is set.
            Target.UpgradeOpen();
            Target.Layer = StringTable.GetString342();
            SetGripsStarted();
            Target.Layer = layer;
            Target.DowngradeOpen();
            CollectGrips(StringTable.DsO(), false);
            SetGripsStarted();
            CollectGrips(StringTable.DsM(), true);
            SetGripsStarted();
        }

        internal void RunStretchTest()
        {
            GripDataCollection grips = CollectGrips(StringTable.Dso(), true);
            GripDataCollection moved = new GripDataCollection();
            // Only the first own grip is moved, because of Take(1). If there is none, the
            // collection stays empty and the entity is expected not to change, which is then
            // reported.
            foreach (GripData grip in grips.Cast<GripData>().Where(Commands.IsOwnGrip).Take(1))
            {
                moved.Add(grip);
            }

            string before = Commands.DescribeEntity(Target);
            ProjectSettings s = Filter.Context.Settings;
            Target.UpgradeOpen();
            // Moves by one unit in X and 1.5 units in Y. Entity text compared before and after
            // decides whether the stretch took effect.
            Target.MoveGripPointsAt(moved, new Vector3d(s.ToUnits(1d), s.ToUnits(1.5), 0d), MoveGripPointsFlags.Polar);
            Target.DowngradeOpen();
            if (Commands.DescribeEntity(Target) == before)
            {
                Filter.Context.problems.Add(Filter.Context.@where + StringTable.GetString223() + Filter.kind + StringTable.DsP());
            }
            SetGripsStarted();
            CollectGrips(StringTable.Dsp(), true);
            SetGripsStarted();
        }

        internal void RunFinalStep()
        {
            CollectGrips(StringTable.DsQ(), true);
        }
    }

    private sealed class LinePointReader
    {
        public Polyline Line31;

        internal string GetPointText(int index)
        {
            // Formats one vertex with Point2d.ToString, so the text follows the current culture's
            // number format. An index outside the vertex range throws.
            return Line31.GetPoint2dAt(index).ToString();
        }
    }
}
