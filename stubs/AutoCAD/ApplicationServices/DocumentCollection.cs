// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices.DocumentCollection):
// not AutoCAD. The open documents, the active one, and the events AutoCAD raises around them.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> _documents = new List<Document>();
        Document _active;

        internal DocumentCollection() { }

        public Document MdiActiveDocument
        {
            get { return _active; }
            internal set
            {
                if (value == null || !_documents.Contains(value)) throw new ArgumentException("not an open document");
                _active = value;
                HostApplicationServices.WorkingDatabase = value.Database;
                Handlers.Raise(DocumentActivated, nameof(DocumentActivated), h => h(this, new DocumentCollectionEventArgs(value)));
            }
        }

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;
        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        /// <summary>The document whose drawing is the given database, or null.</summary>
        public Document GetDocument(Database database)
        {
            foreach (Document document in _documents)
                if (document.Database == database) return document;
            return null;
        }

        public IEnumerator GetEnumerator() => _documents.ToArray().GetEnumerator();

        /// <summary>Opens a document over the given drawing, makes it active and raises DocumentCreated and DocumentActivated.</summary>
        internal Document Open(Database database, string name)
        {
            var document = new Document(database, name);
            _documents.Add(document);
            Handlers.Raise(DocumentCreated, nameof(DocumentCreated), h => h(this, new DocumentCollectionEventArgs(document)));
            MdiActiveDocument = document;
            return document;
        }

        /// <summary>Closes a document: DocumentToBeDestroyed, its BeginDocumentClose, then DocumentDestroyed.</summary>
        internal void Close(Document document)
        {
            Handlers.Raise(DocumentToBeDestroyed, nameof(DocumentToBeDestroyed), h => h(this, new DocumentCollectionEventArgs(document)));
            document.RaiseBeginClose();
            _documents.Remove(document);
            document.MarkDisposed();
            if (_active == document) _active = _documents.Count > 0 ? _documents[0] : null;
            Handlers.Raise(DocumentDestroyed, nameof(DocumentDestroyed), h => h(this, new DocumentDestroyedEventArgs()));
        }

        /// <summary>
        /// Raised before a command runs, as AutoCAD locks the document for it; returns false when a
        /// handler vetoed the command (a handler that throws is reported, and the others still run).
        /// </summary>
        internal bool RaiseLockModeChanged(string globalCommandName)
        {
            var e = new DocumentLockModeChangedEventArgs(globalCommandName);
            Handlers.Raise(DocumentLockModeChanged, nameof(DocumentLockModeChanged), h => h(this, e));
            return !e.IsVetoed;
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs
    {
        internal DocumentDestroyedEventArgs() { }
    }

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        internal DocumentLockModeChangedEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }

        public string GlobalCommandName { get; }

        internal bool IsVetoed { get; private set; }

        /// <summary>Stops the command that asked for the lock.</summary>
        public void Veto() { IsVetoed = true; }
    }
}
