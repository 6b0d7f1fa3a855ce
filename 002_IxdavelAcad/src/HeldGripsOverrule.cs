/*
 * Tracks which entities a grip overrule has marked as held, keyed by their native pointer, and
 * releases each one when its grip editing ends or aborts.
 */
using App.Text;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    public abstract class HeldGripsOverrule : GripOverrule
    {
        /// <summary>
        /// A set keyed by the native pointer, so calling Held twice on the same entity stores it
        /// once.
        /// </summary>
        private readonly HashSet<nint> _held = new HashSet<nint>();

        #region Methods
        protected bool Busy(Entity entity)
        {
            // An entity that is not held returns false without writing a trace line.
            if (!_held.Contains(entity.UnmanagedObject)) { return false; }
            TraceLog.Write($"{StringTable.CPi()}{entity.GetType().Name}{StringTable.GetString53()}{entity.Handle}{StringTable.CPJ()}{GetType().Name}{StringTable.CPj()}");
            return true;
        }

        protected void Held(Entity entity)
        {
            // The entity stays held until OnGripStatusChanged removes it.
            _held.Add(entity.UnmanagedObject);
        }
        #endregion

        #region Overrides
        public override void OnGripStatusChanged(Entity entity, GripStatus status)
        {
            base.OnGripStatusChanged(entity, status);
            // Only GripEnd or GripAbort frees the entity; other statuses keep it held until editing
            // finishes.
            if (status == GripStatus.GripEnd || status == GripStatus.GripAbort)
            {
                _held.Remove(entity.UnmanagedObject);
            }
        }
        #endregion
    }
}
