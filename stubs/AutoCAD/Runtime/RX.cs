// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Runtime): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Concurrent;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Base of the API's wrapper objects.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        /// <summary>Pointers freed by disposed databases: a new wrapper takes the last one, as a native heap reuses an address.</summary>
        static readonly ConcurrentStack<IntPtr> Freed = new();
        static long lastPointer;
        readonly IntPtr pointer = Freed.TryPop(out var p) ? p : (IntPtr)System.Threading.Interlocked.Increment(ref lastPointer);
        public bool IsDisposed { get; private set; }
        public IntPtr UnmanagedObject => pointer;
        protected void FreePointer() => Freed.Push(pointer);
        public void Dispose() { if (IsDisposed) return; IsDisposed = true; DeleteUnmanagedObject(); }
        protected virtual void DeleteUnmanagedObject() { }
    }

    public abstract class RXObject : DisposableWrapper
    {
        public static RXClass GetClass(Type type) => RXClass.GetClass(type);
    }

    /// <summary>Runtime class of a database object: one instance per .NET type.</summary>
    public sealed class RXClass
    {
        static readonly ConcurrentDictionary<Type, RXClass> All = new();
        RXClass(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => Type.Name == "LineAngularDimension2" ? "AcDb2LineAngularDimension"
            : "AcDb" + (Type.Name.StartsWith("DB", StringComparison.Ordinal) ? Type.Name.Substring(2) : Type.Name);
        /// <summary>The DXF name AutoCAD gives the class (LWPOLYLINE, INSERT, TEXT ...); the rest upper-cased.</summary>
        public string DxfName => Type.Name switch
        {
            "Polyline" => "LWPOLYLINE", "BlockReference" => "INSERT", "DBText" => "TEXT", "DBPoint" => "POINT",
            "AttributeDefinition" => "ATTDEF", "AttributeReference" => "ATTRIB", "Table" => "ACAD_TABLE", "MLeader" => "MULTILEADER",
            "AlignedDimension" or "RotatedDimension" or "LineAngularDimension2" => "DIMENSION", "DBDictionary" => "DICTIONARY",
            "BlockTableRecord" => "BLOCK_RECORD", "LayerTableRecord" => "LAYER", "TextStyleTableRecord" => "STYLE",
            "LinetypeTableRecord" => "LTYPE", "DimStyleTableRecord" => "DIMSTYLE", "RegAppTableRecord" => "APPID",
            "ViewportTableRecord" => "VPORT", "UcsTableRecord" => "UCS", "ViewTableRecord" => "VIEW", "DrawOrderTable" => "SORTENTSTABLE",
            _ => Type.Name.ToUpperInvariant(),
        };
        public static RXClass GetClass(Type type) => All.GetOrAdd(type, t => new RXClass(t));
        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);
        public override string ToString() => Name;
    }
}
