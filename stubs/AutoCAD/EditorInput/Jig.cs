// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.EditorInput jigs): not AutoCAD. A drag
// takes its point from the host's next answer: the jig's Sampler is called once with it; nothing
// is drawn on screen.
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2,
    }

    [Flags]
    public enum UserInputControls
    {
        Accept3dCoordinates = 0x80,
        NoZeroResponseAccepted = 0x20,
        NullResponseAccepted = 0x8,
    }

    public enum CursorType
    {
        RubberBand = 2,
    }

    public class JigPromptPointOptions
    {
        public JigPromptPointOptions(string message) { Message = message; }
        internal string Message { get; }
        public UserInputControls UserInputControls { get; set; }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public CursorType Cursor { get; set; }
    }

    public abstract class JigPrompts
    {
        public abstract PromptPointResult AcquirePoint(JigPromptPointOptions options);
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus RunSampler(JigPrompts prompts) => Sampler(prompts);
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(WorldDraw draw);

        /// <summary>Draws the preview into a sink that shows nothing.</summary>
        internal bool RunWorldDraw() => WorldDraw(new WorldDraw());
    }
}
