// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.EditorInput prompt options and results):
// not AutoCAD. Only the options and results the plug-in uses.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001,
    }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }
        internal string Message { get; }
        public bool AllowNone { get; set; }
        /// <summary>
        /// UseBasePoint, BasePoint and UseDashedLine are only stored: GetPoint here draws no
        /// rubber-band line from the base point, as AutoCAD does.
        /// </summary>
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message) { Message = message; }
        internal string Message { get; }
        public bool AllowSpaces { get; set; }
    }

    public class PromptEntityOptions
    {
        readonly List<(Type Type, bool ExactMatch)> _allowed = new List<(Type, bool)>();
        string _reject;

        public PromptEntityOptions(string message) { Message = message; }
        internal string Message { get; }
        public bool AllowNone { get; set; }

        public void SetRejectMessage(string message) { _reject = message; }

        /// <summary>Only entities of the given class (or, without exactMatch, derived from it) are taken.</summary>
        public void AddAllowedClass(Type type, bool exactMatch)
        {
            if (_reject == null) throw new InvalidOperationException("SetRejectMessage must be called before AddAllowedClass");
            _allowed.Add((type, exactMatch));
        }

        internal string RejectMessage => _reject;

        internal bool Allows(Type type)
        {
            if (_allowed.Count == 0) return true;
            foreach (var (allowed, exact) in _allowed)
                if (exact ? type == allowed : allowed.IsAssignableFrom(type)) return true;
            return false;
        }
    }

    public class PromptNestedEntityOptions
    {
        public PromptNestedEntityOptions(string message) { Message = message; }
        internal string Message { get; }
        public bool AllowNone { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public bool SingleOnly { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status) { Status = status; }

        /// <summary>
        /// Only a status: AutoCAD's result also carries the typed text as StringResult.
        /// </summary>
        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint) : base(status)
        {
            ObjectId = objectId;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        internal PromptNestedEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint) : base(status, objectId, pickedPoint) { }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }
}
