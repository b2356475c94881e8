// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.ApplicationServices.Document), written
// for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AcadStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public partial class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);

    public partial class DocumentBeginCloseEventArgs : EventArgs
    {
        internal bool Vetoed { get; private set; }
    }

    [Flags]
    public enum DocumentLockMode
    {
        Write = 4,
    }

    /// <summary>A lock on a document, released on Dispose (the console host runs one thing at a time: nothing to lock).</summary>
    public sealed partial class DocumentLock : IDisposable
    {
        internal DocumentLock() { }

        public void Dispose() { }
    }

    /// <summary>An open drawing: its database, editor, command events and user data.</summary>
    public sealed partial class Document
    {
        private readonly Stack<string> _commands = new Stack<string>();

        internal Document(Database db, string name, bool readOnly)
        {
            Database = db;
            Name = name;
            IsReadOnly = readOnly;
            Editor = new Editor(this);
        }

        /// <summary>Full path of the drawing file.</summary>
        public string Name { get; internal set; }

        public Database Database { get; }

        public Editor Editor { get; }

        public bool IsReadOnly { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>Names of the running commands (CMDNAMES), innermost last, joined with apostrophes.</summary>
        internal string CommandNames => string.Join("'", _commands.Reverse());

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;
        public event DocumentBeginCloseEventHandler BeginDocumentClose;
        public event EventHandler ImpliedSelectionChanged;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues text for the command line; it runs after the current input, as typed.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate) Core.Application.DocumentManager.MdiActiveDocument = this;
            HostServices.Enqueue(command);
        }

        /// <summary>Reads a system variable (the application's, seen from this document).</summary>
        public object GetVariable(string name) => Core.Application.GetSystemVariable(name);

        internal void BeginCommand(string name)
        {
            _commands.Push(name);
            CommandWillStart?.Invoke(this, new CommandEventArgs(name));
        }

        /// <summary>Ends the innermost command: 0 ended, 1 cancelled, 2 failed.</summary>
        internal void EndCommand(string name, int outcome)
        {
            if (_commands.Count > 0) _commands.Pop();
            var e = new CommandEventArgs(name);
            if (outcome == 0) CommandEnded?.Invoke(this, e);
            else if (outcome == 1) CommandCancelled?.Invoke(this, e);
            else CommandFailed?.Invoke(this, e);
        }

        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises BeginDocumentClose; false when a handler vetoed.</summary>
        internal bool RaiseBeginClose()
        {
            var e = new DocumentBeginCloseEventArgs();
            BeginDocumentClose?.Invoke(this, e);
            return !e.Vetoed;
        }

        internal void Closed()
        {
            IsDisposed = true;
            Database.Dispose();
        }
    }
}
