// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Colors): not AutoCAD, only what the plug-in calls.
using System;

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>The light form of a color kept on entities: method plus index or RGB.</summary>
    public struct EntityColor : IEquatable<EntityColor>
    {
        /// <summary>
        /// Each constructor builds a Color first and copies from it, so the index rules of
        /// Color.FromColorIndex apply. A true color keeps index 0, and other colors keep zero RGB.
        /// </summary>
        public EntityColor(ColorMethod method) : this(Color.FromColorIndex(method, (short)(method == ColorMethod.ByLayer ? 256 : 0))) { }
        public EntityColor(short colorIndex) : this(Color.FromColorIndex(ColorMethod.ByAci, colorIndex)) { }
        public EntityColor(byte red, byte green, byte blue) : this(Color.FromRgb(red, green, blue)) { }
        internal EntityColor(Color color)
        {
            ColorMethod = color.ColorMethod;
            ColorIndex = color.IsByColor ? (short)0 : color.ColorIndex;
            Red = color.IsByColor ? color.Red : (byte)0;
            Green = color.IsByColor ? color.Green : (byte)0;
            Blue = color.IsByColor ? color.Blue : (byte)0;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;

        public bool Equals(EntityColor o) => o.ColorMethod == ColorMethod && o.ColorIndex == ColorIndex && o.Red == Red && o.Green == Green && o.Blue == Blue;
        public override bool Equals(object obj) => obj is EntityColor o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(ColorMethod, ColorIndex, Red, Green, Blue);
        public static bool operator ==(EntityColor a, EntityColor b) => a.Equals(b);
        public static bool operator !=(EntityColor a, EntityColor b) => !a.Equals(b);
    }
}
