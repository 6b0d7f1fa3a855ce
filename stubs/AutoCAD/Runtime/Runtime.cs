// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Runtime): not AutoCAD, only what the plug-in calls.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>The plug-in's start class: the host calls Initialize after loading and Terminate at the end.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Names the plug-in's IExtensionApplication for the host.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    /// <summary>Names a class that holds commands.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }
}
