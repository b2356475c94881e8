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

        public static event SystemVariableChangedEventHandler SystemVariableChanged
        {
            add { Core.Application.SystemVariableChanged += value; }
            remove { Core.Application.SystemVariableChanged -= value; }
        }

        public static event SystemVariableChangingEventHandler SystemVariableWillChange
        {
            add { Core.Application.SystemVariableWillChange += value; }
            remove { Core.Application.SystemVariableWillChange -= value; }
        }

        public static event EventHandler Idle
        {
            add { Core.Application.Idle += value; }
            remove { Core.Application.Idle -= value; }
        }

        public static event EventHandler QuitWillStart
        {
            add { Core.Application.QuitWillStart += value; }
            remove { Core.Application.QuitWillStart -= value; }
        }

        /// <summary>Shows the WinForms dialog modally (for real) and returns its result.</summary>
        public static DialogResult ShowModalDialog(Form formToShow) => ShowModalDialog(null, formToShow, true);

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow) => ShowModalDialog(owner, formToShow, true);

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persist)
        {
            return owner == null ? formToShow.ShowDialog() : formToShow.ShowDialog(owner);
        }

        /// <summary>Shows the WinForms form without blocking.</summary>
        public static void ShowModelessDialog(Form formToShow) => formToShow.Show();

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow) => ShowModelessDialog(owner, formToShow, true);

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow, bool persist)
        {
            if (owner == null) formToShow.Show(); else formToShow.Show(owner);
        }

        public static bool? ShowModalWindow(System.Windows.Window window) => Core.Application.ShowModalWindow(window);

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window) => Core.Application.ShowModalWindow(owner, window);

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
            => Core.Application.ShowModalWindow(owner, window, persistSizeAndPosition);

        public static void ShowModelessWindow(System.Windows.Window window) => Core.Application.ShowModelessWindow(window);

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window) => Core.Application.ShowModelessWindow(owner, window);

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
            => Core.Application.ShowModelessWindow(owner, window, persistSizeAndPosition);

        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);

        /// <summary>Calls a LISP function: the first value is its name, the rest its arguments.</summary>
        public static ResultBuffer Invoke(ResultBuffer args) => Core.Application.Invoke(args);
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

        public static bool? ShowModalWindow(System.Windows.Window window) => window.ShowDialog();

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window) => window.ShowDialog();

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.ShowDialog();

        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window) => window.Show();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.Show();

        /// <summary>Shows a message; the console host prints it.</summary>
        public static void ShowAlertDialog(string message)
        {
            HostServices.Write(message + "\n");
        }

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
