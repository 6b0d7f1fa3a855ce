// Stand-in for the host program (AutoCAD): not AutoCAD. It opens one drawing in the AutoCAD
// stand-in, loads the plug-in, calls its IExtensionApplication.Initialize, runs a script of
// commands and their answers, and lists the drawing's objects at the end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using System.Reflection.PortableExecutable;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static class Program
    {
        const string PluginAssembly = "IxdavelAcad";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: AcadHost <script> [<drawing>]");
                return 2;
            }
            string scriptPath = args[0];
            string drawingPath = args.Length > 1 ? args[1] : null;
            if (!File.Exists(scriptPath))
            {
                Console.Error.WriteLine("AcadHost: no script " + scriptPath);
                return 2;
            }

            Document doc = OpenDocument(drawingPath);
            Console.WriteLine("AcadHost: drawing " + doc.Name);
            long firstNewHandle = doc.Database.Handseed;

            Assembly plugin = Assembly.Load(PluginAssembly);
            Console.WriteLine("AcadHost: loaded " + plugin.GetName().Name + " " + plugin.GetName().Version);
            IExtensionApplication app = StartPlugin(plugin);
            AcApp.RaiseIdle();

            Dictionary<string, MethodInfo> commands = FindCommands(plugin);
            Console.WriteLine("AcadHost: " + commands.Count + " commands");

            RunScript(doc, commands, File.ReadAllLines(scriptPath));

            Console.WriteLine();
            ListDrawing(doc.Database, firstNewHandle);

            if (app != null)
            {
                try { app.Terminate(); }
                catch (System.Exception ex) { Console.WriteLine("AcadHost: Terminate failed: " + Describe(ex)); }
            }
            return 0;
        }

        /// <summary>The one document: a new drawing, or the drawing file named on the command line.</summary>
        static Document OpenDocument(string drawingPath)
        {
            if (drawingPath == null)
                return AcApp.DocumentManager.Open(new Database(true, false), "Drawing1.dwg");
            var db = new Database(false, false);
            db.ReadDwgFile(drawingPath, FileShare.Read, true, null);
            return AcApp.DocumentManager.Open(db, Path.GetFullPath(drawingPath));
        }

        /// <summary>Creates the class named by [assembly: ExtensionApplication] and calls its Initialize.</summary>
        static IExtensionApplication StartPlugin(Assembly plugin)
        {
            Type named = AssemblyAttributeTypes(plugin, typeof(ExtensionApplicationAttribute)).FirstOrDefault();
            if (named == null)
            {
                Console.WriteLine("AcadHost: the plug-in names no [assembly: ExtensionApplication] class (Ixdavel.Acad.App is not written yet); going on without Initialize.");
                return null;
            }
            try
            {
                var app = (IExtensionApplication)Activator.CreateInstance(named);
                app.Initialize();
                Console.WriteLine("AcadHost: " + named.FullName + ".Initialize done");
                return app;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("AcadHost: " + named.FullName + ".Initialize failed: " + Describe(Unwrap(ex)));
                return null;
            }
        }

        /// <summary>
        /// The commands by global name: methods with [CommandMethod] in the classes named by
        /// [assembly: CommandClass], or, when there are none, in all public types.
        /// </summary>
        static Dictionary<string, MethodInfo> FindCommands(Assembly plugin)
        {
            Type[] types = AssemblyAttributeTypes(plugin, typeof(CommandClassAttribute)).ToArray();
            if (types.Length == 0)
            {
                try { types = plugin.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                types = types.Where(t => t.IsPublic || t.IsNestedPublic).ToArray();
            }
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in types)
            {
                MethodInfo[] methods;
                try { methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly); }
                catch (System.Exception) { continue; }
                foreach (MethodInfo method in methods)
                {
                    object[] marks;
                    try { marks = method.GetCustomAttributes(typeof(CommandMethodAttribute), false); }
                    catch (System.Exception) { continue; }
                    foreach (CommandMethodAttribute mark in marks)
                    {
                        if (commands.TryGetValue(mark.GlobalName, out MethodInfo first))
                            Console.WriteLine("AcadHost: command " + mark.GlobalName + " defined twice (" + first.DeclaringType.Name + "." + first.Name + ", " + type.Name + "." + method.Name + "); the first is kept");
                        else
                            commands.Add(mark.GlobalName, method);
                    }
                }
            }
            return commands;
        }

        /// <summary>
        /// The types named by the plug-in's assembly attributes of the given kind (typeof argument),
        /// read from its metadata: other assembly attributes (WPF's among them) are not resolved, as
        /// the desktop libraries are not there on Linux.
        /// </summary>
        static IEnumerable<Type> AssemblyAttributeTypes(Assembly plugin, Type attribute)
        {
            using var pe = new PEReader(File.OpenRead(plugin.Location));
            MetadataReader md = pe.GetMetadataReader();
            foreach (CustomAttributeHandle handle in md.GetAssemblyDefinition().GetCustomAttributes())
            {
                CustomAttribute ca = md.GetCustomAttribute(handle);
                if (ca.Constructor.Kind != HandleKind.MemberReference) continue;
                EntityHandle parent = md.GetMemberReference((MemberReferenceHandle)ca.Constructor).Parent;
                if (parent.Kind != HandleKind.TypeReference) continue;
                TypeReference tr = md.GetTypeReference((TypeReferenceHandle)parent);
                if (md.GetString(tr.Namespace) + "." + md.GetString(tr.Name) != attribute.FullName) continue;
                CustomAttributeValue<string> value = ca.DecodeValue(new TypeNames());
                if (value.FixedArguments.Length == 1 && value.FixedArguments[0].Value is string name)
                {
                    Type type = plugin.GetType(name, throwOnError: false) ?? Type.GetType(name, throwOnError: false);
                    if (type != null) yield return type;
                    else Console.WriteLine("AcadHost: " + attribute.Name + " names " + name + ", which does not load");
                }
            }
        }

        /// <summary>Decodes attribute arguments with types as their names.</summary>
        sealed class TypeNames : ICustomAttributeTypeProvider<string>
        {
            public string GetPrimitiveType(PrimitiveTypeCode typeCode) => typeCode.ToString();
            public string GetSystemType() => "System.Type";
            public string GetSZArrayType(string elementType) => elementType + "[]";
            public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
                => reader.GetString(reader.GetTypeDefinition(handle).Namespace) + "." + reader.GetString(reader.GetTypeDefinition(handle).Name);
            public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
                => reader.GetString(reader.GetTypeReference(handle).Namespace) + "." + reader.GetString(reader.GetTypeReference(handle).Name);
            public string GetTypeFromSerializedName(string name) => name;
            public PrimitiveTypeCode GetUnderlyingEnumType(string type) => PrimitiveTypeCode.Int32;
            public bool IsSystemType(string type) => type == "System.Type";
        }

        /// <summary>
        /// Runs the script: a line naming a command starts it, the lines after it up to the next
        /// command line answer its prompts. Lines starting with ';' are comments.
        /// </summary>
        static void RunScript(Document doc, Dictionary<string, MethodInfo> commands, string[] lines)
        {
            string command = null;
            var answers = new List<string>();
            foreach (string raw in lines)
            {
                string line = raw.TrimEnd('\r');
                if (line.TrimStart().StartsWith(";")) continue;
                // Any line whose trimmed name matches a command starts a new command, even where
                // it was meant as an answer. AutoCAD instead passes script text to whatever prompt
                // is pending.
                if (commands.ContainsKey(CommandName(line)))
                {
                    if (command != null) RunCommand(doc, commands, command, answers);
                    command = CommandName(line);
                    answers = new List<string>();
                }
                else if (command != null)
                    answers.Add(line);
                else if (line.Trim().Length > 0)
                    Console.WriteLine("Unknown command \"" + line.Trim() + "\".");
            }
            if (command != null) RunCommand(doc, commands, command, answers);
        }

        /// <summary>A script or command-line word as a command name: without AutoCAD's "_", "." and "'" prefixes.</summary>
        static string CommandName(string line) => line.Trim().TrimStart('_', '.', '\'', '-').Trim();

        /// <summary>
        /// Runs one command as AutoCAD does: the document's lock-mode change first (a veto stops
        /// the command), CommandWillStart, a fresh instance of its class for an instance method,
        /// CommandEnded (or Cancelled/Failed), the lock's release, then the idle event. Text the
        /// command queued with SendStringToExecute runs after it. An event handler that throws is
        /// reported by the stand-in, and the run goes on.
        /// </summary>
        static void RunCommand(Document doc, Dictionary<string, MethodInfo> commands, string name, List<string> answers)
        {
            MethodInfo method = commands[name];
            var mark = (CommandMethodAttribute)method.GetCustomAttributes(typeof(CommandMethodAttribute), false).First();
            string global = mark.GlobalName.ToUpperInvariant();
            Console.Write("\nCommand: " + global);

            if (!AcApp.DocumentManager.RaiseLockModeChanged(global))
            {
                Console.Write("\n*Command " + global + " vetoed*");
                Console.WriteLine();
                AcApp.RaiseIdle();
                return;
            }

            if ((mark.Flags & CommandFlags.UsePickSet) == 0) doc.Editor.ClearImpliedSelection();
            doc.Editor.SetAnswers(answers);
            doc.RaiseCommandWillStart(global);
            CommandEnd end = CommandEnd.Ended;
            using (doc.LockDocument())
            {
                try
                {
                    // A new instance of the declaring class is made for every run of an
                    // instance-method command. AutoCAD instead keeps one instance per document and
                    // reuses it for later calls in that document.
                    object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                }
                catch (System.Exception ex)
                {
                    end = CommandEnd.Failed;
                    Console.Write("\n*Command " + global + " failed: " + Describe(Unwrap(ex)) + "*");
                }
            }
            if (doc.Editor.AnswersLeft > 0)
                Console.Write("\n[" + doc.Editor.AnswersLeft + " answer(s) not asked for]");
            doc.RaiseCommandEnded(global, end);
            AcApp.DocumentManager.RaiseLockModeChanged("#" + global);
            Console.WriteLine();
            AcApp.RaiseIdle();

            string queued = doc.TakePendingInput();
            if (queued.Length > 0) RunQueued(doc, commands, queued);
        }

        /// <summary>Text sent with SendStringToExecute: a command name and its answers, one a line.</summary>
        static void RunQueued(Document doc, Dictionary<string, MethodInfo> commands, string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            if (lines.Length > 0 && lines[^1].Length == 0) lines = lines[..^1];
            string first = lines.Length > 0 ? CommandName(lines[0]) : "";
            if (!commands.ContainsKey(first))
            {
                Console.WriteLine("[queued input \"" + text.Replace("\n", "\\n") + "\" names no plug-in command; not run]");
                return;
            }
            RunScript(doc, commands, lines);
        }

        /// <summary>
        /// Prints every entity of the drawing (handle, type, layer, main geometry), then the other
        /// objects the run created (handle, type, name).
        /// </summary>
        static void ListDrawing(Database db, long firstNewHandle)
        {
            Console.WriteLine("Drawing objects:");
            int entities = 0, others = 0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in db.AllObjectIds())
                {
                    if (id.IsErased) continue;
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    string handle = id.Handle.ToString();
                    if (obj is Entity entity)
                    {
                        entities++;
                        Console.WriteLine("  " + handle + "  " + obj.GetType().Name + "  layer=" + entity.Layer + "  " + Geometry(entity));
                    }
                    else if (id.Handle.Value >= firstNewHandle)
                    {
                        others++;
                        string name = obj is SymbolTableRecord record ? "  name=" + record.Name : "";
                        Console.WriteLine("  " + handle + "  " + obj.GetType().Name + name);
                    }
                }
                tr.Commit();
            }
            Console.WriteLine(entities + " entities, " + others + " other new objects.");
        }

        static string Geometry(Entity entity)
        {
            switch (entity)
            {
                case Line line: return "from " + P(line.StartPoint) + " to " + P(line.EndPoint);
                case Polyline pl:
                    var points = Enumerable.Range(0, pl.NumberOfVertices).Select(i => P(pl.GetPoint3dAt(i)));
                    return (pl.Closed ? "closed " : "") + "vertices " + string.Join(" ", points);
                case Circle circle: return "center " + P(circle.Center) + " radius " + N(circle.Radius);
                case Arc arc: return "center " + P(arc.Center) + " radius " + N(arc.Radius) + " angles " + N(arc.StartAngle) + ".." + N(arc.EndAngle);
                case DBText text: return "at " + P(text.Position) + " \"" + text.TextString + "\"";
                case MText mtext: return "at " + P(mtext.Location) + " \"" + mtext.Contents + "\"";
                case BlockReference reference: return "block " + reference.Name + " at " + P(reference.Position) + " rotation " + N(reference.Rotation);
                case DBPoint point: return "at " + P(point.Position);
            }
            return entity.Bounds is Extents3d e ? "extents " + P(e.MinPoint) + " - " + P(e.MaxPoint) : "";
        }

        static string P(Point3d p) => N(p.X) + "," + N(p.Y) + (p.Z == 0 ? "" : "," + N(p.Z));

        static string N(double value) => Math.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);

        static System.Exception Unwrap(System.Exception ex) => ex is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;

        static string Describe(System.Exception ex) => ex.GetType().Name + ": " + ex.Message.Trim();
    }
}
