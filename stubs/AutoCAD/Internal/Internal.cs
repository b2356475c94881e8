// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Internal, Internal.Reactors, and the
// host's window-framework types in Autodesk.Windows / Autodesk.Internal.Windows), written for this
// project: only the members the project calls.
using System;

namespace Autodesk.AutoCAD.Internal
{
    public static partial class Utils
    {
        /// <summary>Marks the start (true) or end (false) of an undo group; the stand-in keeps no undo history.</summary>
        public static void SetUndoMark(bool flag) { }
    }
}

namespace Autodesk.AutoCAD.Internal.Reactors
{
    /// <summary>Application-wide notifications (the main window's size changes).</summary>
    public partial class ApplicationEventManager
    {
        private static readonly ApplicationEventManager Single = new ApplicationEventManager();

        private ApplicationEventManager() { }

        public static ApplicationEventManager Instance() => Single;

        public event EventHandler ApplicationMainWindowSized;

        /// <summary>Raised when the host's main window changes size or state.</summary>
        internal void RaiseMainWindowSized() => ApplicationMainWindowSized?.Invoke(this, EventArgs.Empty);
    }
}

namespace Autodesk.Windows
{
    /// <summary>The host's UI framework hub: tooltip notifications.</summary>
    public static partial class ComponentManager
    {
        /// <summary>Raised with the opening tooltip (an Autodesk.Internal.Windows.ToolTip) as sender; the console host shows none.</summary>
        public static event EventHandler ToolTipOpened;
    }
}

namespace Autodesk.Internal.Windows
{
    /// <summary>A host tooltip (a WPF tooltip).</summary>
    public partial class ToolTip : System.Windows.Controls.ToolTip
    {
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>The host's status-bar progress meter; the console host keeps its state without drawing it.</summary>
    public partial class ProgressMeter : DisposableWrapper
    {
        public int Limit { get; private set; }
        public int Position { get; private set; }
        public string Message { get; private set; }
        public bool IsRunning { get; private set; }

        public void SetLimit(int max) => Limit = max;

        public void Start(string displayString)
        {
            Message = displayString;
            Position = 0;
            IsRunning = true;
        }

        public void MeterProgress() => Position++;

        public void Stop() => IsRunning = false;
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    /// <summary>Plotting; the console host never plots (kept so the namespace the project imports exists).</summary>
    public static partial class PlotFactory
    {
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Base of the spatial and layer index filters kept in extension dictionaries (kept so the namespace the project imports exists).</summary>
    public abstract partial class Filter : Autodesk.AutoCAD.DatabaseServices.DBObject
    {
    }
}
