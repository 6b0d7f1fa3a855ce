// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices.Document): not
// AutoCAD. A drawing open in the application, with its editor, lock and command events.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        readonly Queue<string> _pendingInput = new Queue<string>();

        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }

        /// <summary>The global name of the command running in this document, "" when none.</summary>
        public string CommandInProgress { get; private set; } = "";

        public bool IsDisposed { get; private set; }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;
        public event EventHandler ImpliedSelectionChanged;
        public event DocumentBeginCloseEventHandler BeginDocumentClose;

        /// <summary>Locks the document for writing; the lock ends when the returned object is disposed.</summary>
        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>
        /// Queues text as if typed at the command line: the host runs it after the current command
        /// (a command name followed by its answers, one a line).
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            _pendingInput.Enqueue(command ?? "");
        }

        /// <summary>The text queued by SendStringToExecute since the last call, then cleared.</summary>
        internal string TakePendingInput()
        {
            string text = string.Concat(_pendingInput);
            _pendingInput.Clear();
            return text;
        }

        internal void RaiseCommandWillStart(string globalCommandName)
        {
            CommandInProgress = globalCommandName;
            var e = new CommandEventArgs(globalCommandName);
            Handlers.Raise(CommandWillStart, nameof(CommandWillStart), h => h(this, e));
        }

        /// <summary>The end of a command: CommandEnded, CommandCancelled or CommandFailed, then no command in progress.</summary>
        internal void RaiseCommandEnded(string globalCommandName, CommandEnd how)
        {
            var e = new CommandEventArgs(globalCommandName);
            if (how == CommandEnd.Ended) Handlers.Raise(CommandEnded, nameof(CommandEnded), h => h(this, e));
            else if (how == CommandEnd.Cancelled) Handlers.Raise(CommandCancelled, nameof(CommandCancelled), h => h(this, e));
            else Handlers.Raise(CommandFailed, nameof(CommandFailed), h => h(this, e));
            CommandInProgress = "";
        }

        internal void MarkDisposed() { IsDisposed = true; }
        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        internal void RaiseBeginClose() => Handlers.Raise(BeginDocumentClose, nameof(BeginDocumentClose), h => h(this, new DocumentBeginCloseEventArgs()));
    }

    /// <summary>How a command ended, for Document.RaiseCommandEnded.</summary>
    internal enum CommandEnd { Ended, Cancelled, Failed }

    /// <summary>A document lock: nothing else runs here, so it only marks the scope.</summary>
    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        public void Dispose() { }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);

    public class DocumentBeginCloseEventArgs : EventArgs
    {
        internal DocumentBeginCloseEventArgs() { }
    }
}
