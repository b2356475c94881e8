// Stand-in for the CAD host's automation (COM) objects, written for this project: the
// application, its documents and the SysVarChanged event, reachable in process while a host
// session runs (there is no COM under Mono). Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadStandIn
{
    /// <summary>The process-wide table of running automation objects (in place of COM's running object table).</summary>
    public static partial class Automation
    {
        public const string ApplicationProgId = "AutoCAD.Application";

        /// <summary>The running host's application object for its ProgId (also "AutoCAD.Application.NN"), or null.</summary>
        public static object GetActiveObject(string progId)
        {
            if (!HostServices.SessionActive || progId == null) return null;
            return progId.Equals(ApplicationProgId, StringComparison.OrdinalIgnoreCase)
                   || progId.StartsWith(ApplicationProgId + ".", StringComparison.OrdinalIgnoreCase)
                ? AcadApplication.Instance
                : null;
        }
    }

    /// <summary>
    /// Handlers of an automation event, as late binding adds them: <c>app.SysVarChanged += handler</c> takes any
    /// delegate of the event's signature.
    /// </summary>
    public sealed partial class AutomationEvent
    {
        private readonly List<Delegate> _handlers = new List<Delegate>();

        public static AutomationEvent operator +(AutomationEvent e, Delegate handler)
        {
            lock (e._handlers) if (handler != null) e._handlers.Add(handler);
            return e;
        }

        public static AutomationEvent operator -(AutomationEvent e, Delegate handler)
        {
            lock (e._handlers) e._handlers.Remove(handler);
            return e;
        }

        internal void Raise(params object[] args)
        {
            Delegate[] hs;
            lock (_handlers) hs = _handlers.ToArray();
            foreach (Delegate h in hs) h.DynamicInvoke(args);
        }

        internal void Clear()
        {
            lock (_handlers) _handlers.Clear();
        }
    }

    /// <summary>The host application's automation object.</summary>
    public sealed partial class AcadApplication
    {
        private AutomationEvent _sysVarChanged = new AutomationEvent();

        private AcadApplication() { }

        public static AcadApplication Instance { get; } = new AcadApplication();

        public AcadDocument ActiveDocument
        {
            get
            {
                Document d = AcApp.DocumentManager.MdiActiveDocument;
                return d == null ? null : new AcadDocument(d);
            }
        }

        public AcadDocuments Documents => new AcadDocuments();

        /// <summary>SysVarChanged(string sysvarName, object newVal): add any delegate of that signature.</summary>
        public AutomationEvent SysVarChanged
        {
            get => _sysVarChanged;
            set => _sysVarChanged = value ?? new AutomationEvent();
        }

        internal void RaiseSysVarChanged(string name, object value) => _sysVarChanged.Raise(name, value);

        internal void ClearEvents() => _sysVarChanged.Clear();
    }

    /// <summary>The open documents, as the automation object lists them.</summary>
    public sealed partial class AcadDocuments : IEnumerable
    {
        internal AcadDocuments() { }

        public int Count => AcApp.DocumentManager.Count;

        public AcadDocument Item(int index) => new AcadDocument(AcApp.DocumentManager.Documents[index]);

        /// <summary>Opens a drawing (or activates it when open).</summary>
        public AcadDocument Open(string name) => new AcadDocument(DocumentCollectionExtension.Open(AcApp.DocumentManager, name, false));

        public AcadDocument Open(string name, bool readOnly) => new AcadDocument(DocumentCollectionExtension.Open(AcApp.DocumentManager, name, readOnly));

        public IEnumerator GetEnumerator()
            => AcApp.DocumentManager.Documents.ToList().Select(d => new AcadDocument(d)).ToList().GetEnumerator();
    }

    public partial class AcadDocument
    {
        public object GetVariable(string name) => AcApp.GetSystemVariable(name);

        public void SetVariable(string name, object value) => AcApp.SetSystemVariable(name, value);

        public void Activate() => AcApp.DocumentManager.MdiActiveDocument = _doc;

        /// <summary>Closes the document, saving it first when asked (to its own name, or to the name given).</summary>
        public void Close(bool saveChanges) => Close(saveChanges, null);

        public void Close(bool saveChanges, string fileName)
        {
            if (saveChanges) _doc.Database.SaveAs(fileName ?? _doc.Name, DwgVersion.Current);
            AcApp.DocumentManager.CloseDocument(_doc, false);
        }

        public override bool Equals(object obj) => obj is AcadDocument d && d._doc == _doc;

        public override int GetHashCode() => _doc.GetHashCode();
    }

    public static partial class HostServices
    {
        /// <summary>True from the host's start until it stops.</summary>
        public static bool SessionActive { get; private set; }

        /// <summary>Ends the session (the host calls it when it stops).</summary>
        public static void EndSession()
        {
            SessionActive = false;
            AcadApplication.Instance.ClearEvents();
        }

        internal static void BeginSession()
        {
            SessionActive = true;
            AcadApplication.Instance.ClearEvents();
        }
    }
}
