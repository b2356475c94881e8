// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.ApplicationServices documents), written
// for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public partial class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public partial class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    /// <summary>The open documents of the host, and which one is active.</summary>
    public sealed partial class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _docs = new List<Document>();
        private Document _active;

        internal DocumentCollection() { }

        /// <summary>The active document; setting it activates another open document.</summary>
        public Document MdiActiveDocument
        {
            get => _active;
            set => Activate(value);
        }

        public event DocumentCollectionEventHandler DocumentCreateStarted;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeActivated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        public IEnumerator GetEnumerator() => _docs.ToArray().GetEnumerator();

        /// <summary>The document whose database this is, or null.</summary>
        public Document GetDocument(Database db)
        {
            foreach (Document d in _docs) if (d.Database == db) return d;
            return null;
        }

        /// <summary>Opens a drawing file (the stand-in's text format) as a new, active document.</summary>
        internal Document OpenDocument(string fileName, bool forReadOnly)
        {
            string full = Path.GetFullPath(fileName);
            foreach (Document d in _docs)
                if (string.Equals(Path.GetFullPath(d.Name), full, StringComparison.OrdinalIgnoreCase))
                {
                    Activate(d);
                    return d;
                }
            if (!File.Exists(full))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound, "eFileNotFound");
            var db = new Database(false, true);
            db.ReadDwgFile(full, FileOpenMode.OpenForReadAndAllShare, true, null);
            return AddDocument(new Document(db, full, forReadOnly));
        }

        /// <summary>Creates a new, unsaved document; its database starts from the template when one is named and exists.</summary>
        internal Document CreateDocument(string templateFileName, string name)
        {
            Database db;
            if (!string.IsNullOrEmpty(templateFileName) && File.Exists(templateFileName))
            {
                db = new Database(false, true);
                db.ReadDwgFile(templateFileName, FileOpenMode.OpenForReadAndAllShare, true, null);
                db.SetFilename(null);
            }
            else
            {
                db = new Database(true, true);
            }
            if (name == null)
            {
                int n = 1;
                while (true)
                {
                    string candidate = Path.Combine(Directory.GetCurrentDirectory(), "Drawing" + n + ".dwg");
                    bool used = File.Exists(candidate);
                    foreach (Document d in _docs) if (string.Equals(d.Name, candidate, StringComparison.OrdinalIgnoreCase)) used = true;
                    if (!used) { name = candidate; break; }
                    n++;
                }
            }
            return AddDocument(new Document(db, Path.GetFullPath(name), false));
        }

        /// <summary>Adds the document and makes it current before DocumentCreated, as a drawing opened in the host is.</summary>
        private Document AddDocument(Document doc)
        {
            DocumentCreateStarted?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _docs.Add(doc);
            if (_active != null) DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(_active));
            DocumentToBeActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _active = doc;
            HostApplicationServices.WorkingDatabase = doc.Database;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }

        private void Activate(Document doc)
        {
            if (doc == null || doc == _active || !_docs.Contains(doc)) return;
            if (_active != null) DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(_active));
            DocumentToBeActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _active = doc;
            HostApplicationServices.WorkingDatabase = doc.Database;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }

        /// <summary>Closes a document (made active first, as the host closes the active one): BeginDocumentClose, DocumentToBeDestroyed, then DocumentDestroyed.</summary>
        internal bool CloseDocument(Document doc, bool vetoable)
        {
            if (!_docs.Contains(doc)) return true;
            Activate(doc);
            if (!doc.RaiseBeginClose() && vetoable) return false;
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            string name = doc.Name;
            _docs.Remove(doc);
            doc.Closed();
            if (_active == doc) ActivateLast();
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(name));
            return true;
        }

        internal IList<Document> Documents => _docs;

        /// <summary>Drops a document whose closing failed in a handler.</summary>
        internal void ForgetDocument(Document doc)
        {
            _docs.Remove(doc);
            if (_active == doc) ActivateLast();
        }

        /// <summary>After the active document left: the last one opened becomes active, or none is.</summary>
        private void ActivateLast()
        {
            _active = null;
            HostApplicationServices.WorkingDatabase = null;
            if (_docs.Count > 0) Activate(_docs[_docs.Count - 1]);
        }
    }

    /// <summary>Opening, creating and closing documents (the host's extension methods).</summary>
    public static partial class DocumentCollectionExtension
    {
        public static Document Open(this DocumentCollection docCol, string fileName) => docCol.OpenDocument(fileName, false);

        public static Document Open(this DocumentCollection docCol, string fileName, bool forReadOnly) => docCol.OpenDocument(fileName, forReadOnly);

        public static Document Open(this DocumentCollection docCol, string fileName, bool forReadOnly, string password) => docCol.OpenDocument(fileName, forReadOnly);
    }

    /// <summary>Closing a document (the host's extension methods).</summary>
    public static partial class DocumentExtension
    {
        /// <summary>The document's automation object (its SendCommand runs text on the document's command line).</summary>
        public static object GetAcadDocument(this Document doc) => new AcadStandIn.AcadDocument(doc);

        public static void CloseAndDiscard(this Document doc) => Core.Application.DocumentManager.CloseDocument(doc, false);

        public static void CloseAndSave(this Document doc, string fileName)
        {
            doc.Database.SaveAs(fileName, DwgVersion.Current);
            Core.Application.DocumentManager.CloseDocument(doc, false);
        }
    }
}
