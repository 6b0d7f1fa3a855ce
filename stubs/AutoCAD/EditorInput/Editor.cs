// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.EditorInput.Editor): not AutoCAD. Prompts
// are answered in order from the answers the host feeds it (one a line: points "x,y[,z]", text,
// entities by handle, selections, an empty line for Enter, "*cancel*" to cancel; no answer left
// cancels). Messages go to standard output; screen updates do nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        /// <summary>The answer that cancels a prompt, as Esc does.</summary>
        internal const string CancelWord = "*cancel*";

        readonly Queue<string> _answers = new Queue<string>();
        ObjectId[] _implied = new ObjectId[0];

        internal Editor(Document document) { Document = document; }

        internal Document Document { get; }

        /// <summary>
        /// Only stored: no prompt here converts points by it, whereas AutoCAD's GetPoint gives its
        /// answer in the current UCS.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        /// <summary>
        /// Raised only when a prompt accepts a point or an entity, with that point; AutoCAD raises
        /// it on every cursor move.
        /// </summary>
        public event PointMonitorEventHandler PointMonitor;

        // ---- the host's side ----

        /// <summary>Sets the answers for the prompts to come, dropping any left over.</summary>
        internal void SetAnswers(IEnumerable<string> answers)
        {
            _answers.Clear();
            foreach (string answer in answers) _answers.Enqueue(answer);
        }

        internal int AnswersLeft => _answers.Count;

        /// <summary>Clears the pickfirst set, as AutoCAD does before a command that does not use it.</summary>
        internal void ClearImpliedSelection() { _implied = new ObjectId[0]; }

        // ---- messages and screen ----

        public void WriteMessage(string message) { Console.Write(message); }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(CultureInfo.CurrentCulture, message, parameter));
        }

        public void UpdateScreen() { }

        public void Regen() { }

        public void UpdateTiledViewportsInDatabase() { }

        public void UpdateTiledViewportsFromDatabase() { }

        /// <summary>
        /// Always a new, empty view record, unlike AutoCAD, which returns the view of the current
        /// viewport; SetCurrentView below ignores its argument.
        /// </summary>
        public ViewTableRecord GetCurrentView() => new ViewTableRecord();

        public void SetCurrentView(ViewTableRecord value) { }

        // ---- prompts ----

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string answer = Next(options.Message);
                if (answer == null) return new PromptPointResult(PromptStatus.Cancel, default);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None, default);
                    Console.Write("\nPoint required.");
                    continue;
                }
                if (TryParsePoint(answer, out Point3d point))
                {
                    Picked(point);
                    return new PromptPointResult(PromptStatus.OK, point);
                }
                Console.Write("\nInvalid point.");
            }
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        /// <summary>A text answer; the plug-in reads only the status.</summary>
        public PromptResult GetString(PromptStringOptions options)
            => new PromptResult(Next(options.Message) == null ? PromptStatus.Cancel : PromptStatus.OK);

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string answer = Next(options.Message);
                if (answer == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, default);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None, ObjectId.Null, default);
                    Console.Write("\nNothing selected.");
                    continue;
                }
                if (!TryPickEntity(answer, out ObjectId id, out Point3d picked, out Type type))
                {
                    Console.Write("\nNo entity with that handle.");
                    continue;
                }
                if (!options.Allows(type))
                {
                    Console.Write(options.RejectMessage ?? "\nWrong kind of object.");
                    continue;
                }
                Picked(picked);
                return new PromptEntityResult(PromptStatus.OK, id, picked);
            }
        }

        /// <summary>
        /// Picks only by handle: the result has no container path or block transform, which
        /// AutoCAD's nested result gives for entities inside block references.
        /// </summary>
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            while (true)
            {
                string answer = Next(options.Message);
                if (answer == null) return new PromptNestedEntityResult(PromptStatus.Cancel, ObjectId.Null, default);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptNestedEntityResult(PromptStatus.None, ObjectId.Null, default);
                    Console.Write("\nNothing selected.");
                    continue;
                }
                if (!TryPickEntity(answer, out ObjectId id, out Point3d picked, out _))
                {
                    Console.Write("\nNo entity with that handle.");
                    continue;
                }
                Picked(picked);
                return new PromptNestedEntityResult(PromptStatus.OK, id, picked);
            }
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string answer = Next(options.MessageForAdding ?? "Select objects:");
            if (answer == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            List<ObjectId> ids = Select(answer, filter);
            if (options.SingleOnly && ids.Count > 1) ids = ids.Take(1).ToList();
            ids = ids.Distinct().ToList();
            return Result(ids);
        }

        /// <summary>Every entity of every layout.</summary>
        public PromptSelectionResult SelectAll() => Result(AllEntities(allLayouts: true));

        /// <summary>The pickfirst set: OK with the objects selected before the command, Error when there are none.</summary>
        public PromptSelectionResult SelectImplied()
        {
            ObjectId[] live = _implied.Where(id => !id.IsNull && !id.IsErased).ToArray();
            return live.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(live));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            _implied = (ObjectId[])(selectedObjects ?? new ObjectId[0]).Clone();
            Document.RaiseImpliedSelectionChanged();
        }

        /// <summary>A drag: the next answer is the point the cursor ends at; the jig samples it once.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new ScriptJigPrompts(this);
            SamplerStatus sampled = jig.RunSampler(prompts);
            PromptPointResult acquired = prompts.Last;
            if (acquired == null) return new PromptResult(sampled == SamplerStatus.Cancel ? PromptStatus.Cancel : PromptStatus.OK);
            if (acquired.Status != PromptStatus.OK) return acquired;
            if (sampled == SamplerStatus.Cancel) return new PromptPointResult(PromptStatus.Cancel, acquired.Value);
            // The preview is drawn once, after the single sample, and only for a DrawJig; AutoCAD
            // redraws it on every cursor move.
            if (jig is DrawJig drawJig) drawJig.RunWorldDraw();
            return acquired;
        }

        sealed class ScriptJigPrompts : JigPrompts
        {
            readonly Editor _editor;
            internal ScriptJigPrompts(Editor editor) { _editor = editor; }
            internal PromptPointResult Last { get; private set; }

            public override PromptPointResult AcquirePoint(JigPromptPointOptions options)
            {
                // A second sample in the same drag is the cursor standing still.
                if (Last != null) return Last;
                bool allowNone = (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0;
                return Last = _editor.GetPoint(new PromptPointOptions(options.Message) { AllowNone = allowNone });
            }
        }

        // ---- answers ----

        /// <summary>Prints the prompt and takes the next answer: null to cancel (cancel word or no answer left), "" for Enter.</summary>
        string Next(string prompt)
        {
            Console.Write("\n" + (prompt ?? "").TrimStart('\n') + " ");
            if (_answers.Count == 0)
            {
                Console.Write("*Cancel* (no answer left)");
                return null;
            }
            string answer = _answers.Dequeue().Trim();
            if (string.Equals(answer, CancelWord, StringComparison.OrdinalIgnoreCase))
            {
                Console.Write("*Cancel*");
                return null;
            }
            Console.Write(answer.Length == 0 ? "<Enter>" : answer);
            return answer;
        }

        void Picked(Point3d point)
        {
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(point)));
        }

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            point = default;
            string[] parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var values = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return false;
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }

        static bool TryParseHandle(string text, Database db, out ObjectId id)
        {
            id = ObjectId.Null;
            return long.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value)
                && db.TryGetObjectId(new Handle(value), out id) && !id.IsErased;
        }

        /// <summary>An entity answer: "handle" or "handle x,y[,z]" (the pick point; else the middle of the entity's extents).</summary>
        bool TryPickEntity(string answer, out ObjectId id, out Point3d picked, out Type type)
        {
            picked = default;
            type = null;
            string[] parts = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Database db = Document.Database;
            if (!TryParseHandle(parts[0], db, out id)) return false;
            bool hasPoint = parts.Length > 1 && TryParsePoint(parts[1], out picked);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                if (!(tr.GetObject(id, OpenMode.ForRead) is Entity entity)) return false;
                type = entity.GetType();
                if (!hasPoint && entity.Bounds is Extents3d extents)
                    picked = extents.MinPoint + (extents.MaxPoint - extents.MinPoint) / 2.0;
                tr.Commit();
            }
            return true;
        }

        /// <summary>
        /// A selection answer: "all"; "window x1,y1 x2,y2" (entities wholly inside); "crossing x1,y1
        /// x2,y2" (entities touching the box); "last"; or handles separated by spaces. The filter
        /// then drops what it does not match.
        /// </summary>
        List<ObjectId> Select(string answer, SelectionFilter filter)
        {
            string[] parts = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var found = new List<ObjectId>();
            if (parts.Length == 0) return found;
            string mode = parts[0].ToLowerInvariant();
            if (mode == "all")
                found.AddRange(AllEntities(allLayouts: false));
            else if ((mode == "window" || mode == "crossing") && parts.Length == 3
                     && TryParsePoint(parts[1], out Point3d a) && TryParsePoint(parts[2], out Point3d b))
                found.AddRange(InBox(a, b, mode == "crossing"));
            else
                foreach (string part in parts)
                {
                    if (TryParseHandle(part, Document.Database, out ObjectId id)) found.Add(id);
                    else Console.Write("\nNo entity with handle " + part + ".");
                }
            return Filter(found, filter);
        }

        static PromptSelectionResult Result(List<ObjectId> ids)
            => ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));

        /// <summary>The entities of the current space (or of every layout), in drawing order.</summary>
        List<ObjectId> AllEntities(bool allLayouts)
        {
            var ids = new List<ObjectId>();
            Database db = Document.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var spaces = new List<ObjectId>();
                if (allLayouts)
                {
                    var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId btrId in table)
                        if (((BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead)).IsLayout) spaces.Add(btrId);
                }
                else spaces.Add(db.CurrentSpaceId);
                foreach (ObjectId spaceId in spaces)
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead))
                        if (!id.IsErased) ids.Add(id);
                tr.Commit();
            }
            return ids;
        }

        List<ObjectId> InBox(Point3d a, Point3d b, bool crossing)
        {
            double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X), y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
            var ids = new List<ObjectId>();
            Database db = Document.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in AllEntities(allLayouts: false))
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is Entity entity) || !(entity.Bounds is Extents3d e)) continue;
                    bool inside = e.MinPoint.X >= x0 && e.MaxPoint.X <= x1 && e.MinPoint.Y >= y0 && e.MaxPoint.Y <= y1;
                    bool touches = e.MaxPoint.X >= x0 && e.MinPoint.X <= x1 && e.MaxPoint.Y >= y0 && e.MinPoint.Y <= y1;
                    if (crossing ? touches : inside) ids.Add(id);
                }
                tr.Commit();
            }
            return ids;
        }

        List<ObjectId> Filter(List<ObjectId> ids, SelectionFilter filter)
        {
            if (filter == null || ids.Count == 0) return ids;
            var kept = new List<ObjectId>();
            Database db = Document.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is Entity entity)) continue;
                    if (filter.Matches(code => GroupCode(id, entity, code))) kept.Add(id);
                }
                tr.Commit();
            }
            return kept;
        }

        /// <summary>The value an entity has under a group code, for a selection filter; null where it has none.</summary>
        static object GroupCode(ObjectId id, Entity entity, int code)
        {
            // Only these group codes are read; any other gives null, so a plain test on it fails,
            // whereas AutoCAD filters on many more codes, such as points and elevations.
            switch (code)
            {
                case 0: return id.ObjectClass.DxfName;
                case 1:
                    if (entity is DBText text) return text.TextString;
                    if (entity is MText mtext) return mtext.Contents;
                    return null;
                case 2: return entity is BlockReference reference ? reference.Name : null;
                case 6: return entity.Linetype;
                case 8: return entity.Layer;
                case 62: return entity.ColorIndex;
                default: return null;
            }
        }
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
        /// <summary>
        /// The text is dropped; AutoCAD shows it in the cursor's tooltip.
        /// </summary>
        public void AppendToolTipText(string value) { }
    }

    public class InputPointContext
    {
        internal InputPointContext(Point3d rawPoint) { RawPoint = rawPoint; }
        public Point3d RawPoint { get; }

        /// <summary>Nothing is under a cursor here: no picked entities.</summary>
        public FullSubentityPath[] GetPickedEntities() => new FullSubentityPath[0];
    }
}
