using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Tests that write to or read the console run one after another.</summary>
[CollectionDefinition(nameof(ConsoleCollection), DisableParallelization = true)]
public class ConsoleCollection { }

/// <summary>
/// Runs a plug-in command behind the licence guard: in a new drawing, its prompts answered in
/// order as the host answers them, its console output captured.
/// </summary>
static class CommandRun
{
    public static string Capture(Action run)
    {
        var was = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { run(); }
        finally { Console.SetOut(was); }
        return text.ToString();
    }

    public static (string Output, Database Db) Run(string name, params string[] answers) =>
        Run(new Database(true, false), name, answers);

    public static (string Output, Database Db) Run(Database db, string name, params string[] answers)
    {
        var method = new[] { typeof(Commands), typeof(LibraryCommands), typeof(LicenseGuard) }
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            .Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == name);
        var doc = Application.DocumentManager.Open(db, name + ".dwg");
        doc.Editor.SetAnswers(answers);
        var output = Capture(() =>
        {
            try { method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        });
        return (output, doc.Database);
    }

    /// <summary>The model space entities of the drawing.</summary>
    public static Entity[] Entities(Database db)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        return ms.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray();
    }
}
