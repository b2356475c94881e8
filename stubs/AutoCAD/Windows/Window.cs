// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Windows), written for this project:
// only the members the project calls. The console host has no window; this records its state.
using System;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A host window (the main application window).</summary>
    public partial class Window
    {
        public enum State
        {
            Normal = 0,
            Minimized = 1,
        }

        /// <summary>The console host has no native window: a zero handle.</summary>
        public IntPtr Handle => IntPtr.Zero;

        private State _state = State.Normal;

        /// <summary>Minimized, maximized...; a change raises ApplicationEventManager.ApplicationMainWindowSized.</summary>
        public State WindowState
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                Autodesk.AutoCAD.Internal.Reactors.ApplicationEventManager.Instance().RaiseMainWindowSized();
            }
        }
    }
}
