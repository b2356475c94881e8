// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.ApplicationServices.Application and its
// Core twin), written for this project: only the members the project calls, doing plain real work.
using System;
using System.Windows.Forms;
using AcadStandIn;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public partial class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed) { Name = name; Changed = changed; }
        public string Name { get; }
        public bool Changed { get; }
    }

    public delegate void SystemVariableChangingEventHandler(object sender, SystemVariableChangingEventArgs e);

    public partial class SystemVariableChangingEventArgs : EventArgs
    {
        public SystemVariableChangingEventArgs(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The host application: documents, system variables, dialogs.</summary>
    public static partial class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static Autodesk.AutoCAD.Windows.Window MainWindow => Core.Application.MainWindow;

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);

        /// <summary>Shows the WinForms dialog modally (for real) and returns its result.</summary>
        public static DialogResult ShowModalDialog(Form formToShow) => ShowModalDialog(null, formToShow, true);

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persist)
        {
            return owner == null ? formToShow.ShowDialog() : formToShow.ShowDialog(owner);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The host application (core part): documents and system variables.</summary>
    public static partial class Application
    {
        private static DocumentCollection _documentManager = new DocumentCollection();
        private static readonly Autodesk.AutoCAD.Windows.Window _mainWindow = new Autodesk.AutoCAD.Windows.Window();

        public static DocumentCollection DocumentManager => _documentManager;

        public static Autodesk.AutoCAD.Windows.Window MainWindow => _mainWindow;

        public static event SystemVariableChangedEventHandler SystemVariableChanged;
        public static event SystemVariableChangingEventHandler SystemVariableWillChange;
        public static event EventHandler Idle;
        public static event EventHandler QuitWillStart;

        /// <summary>Reads a system variable; an unknown name throws eInvalidInput.</summary>
        public static object GetSystemVariable(string name)
        {
            return SystemVariables.Get(name);
        }

        /// <summary>Sets a system variable and raises SystemVariableChanged.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            string key = SystemVariables.Normalize(name);
            SystemVariableWillChange?.Invoke(null, new SystemVariableChangingEventArgs(key));
            bool changed = SystemVariables.Set(key, value);
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(key, changed));
        }

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.ShowDialog();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window) => window.Show();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.Show();

        /// <summary>Calls a LISP function through the host: the first value is its name, the rest its arguments.</summary>
        public static ResultBuffer Invoke(ResultBuffer args)
        {
            if (HostServices.InvokeLisp == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput);
            return HostServices.InvokeLisp(args);
        }

        /// <summary>Raises Idle (the host calls it when it waits for input).</summary>
        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        internal static void RaiseQuitWillStart() => QuitWillStart?.Invoke(null, EventArgs.Empty);

        /// <summary>Starts over with no documents (the host calls it on start).</summary>
        internal static void Reset()
        {
            _documentManager = new DocumentCollection();
            SystemVariableChanged = null;
            SystemVariableWillChange = null;
            Idle = null;
            QuitWillStart = null;
        }
    }
}
