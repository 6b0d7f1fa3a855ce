// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Runtime): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Concurrent;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Base of the API's wrapper objects.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public IntPtr UnmanagedObject => IntPtr.Zero;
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
        public string Name => "AcDb" + Type.Name;
        public string DxfName => Type.Name.ToUpperInvariant();
        public RXClass MyParent => Type.BaseType == null || Type.BaseType == typeof(object) ? null : GetClass(Type.BaseType);
        public static RXClass GetClass(Type type) => All.GetOrAdd(type, t => new RXClass(t));
        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);
        public override string ToString() => Name;
    }
}
