// Stand-in for WPF's PresentationFramework (FrameworkElement, UserControl, Panel, UIElementCollection,
// WindowCollection, SystemParameters), which Mono lacks; beside the host and the tests: elements hold their data,
// nothing draws.
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        /// <summary>The object the element's bindings read.</summary>
        public object DataContext { get; set; }

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;
    }

    /// <summary>The windows of the program.</summary>
    public sealed class WindowCollection : IEnumerable<Window>
    {
        private readonly List<Window> _windows = new List<Window>();

        public int Count => _windows.Count;

        internal void Add(Window window) => _windows.Add(window);

        public IEnumerator<Window> GetEnumerator() => _windows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The primary screen (the X display's, through Windows Forms).</summary>
    public static class SystemParameters
    {
        public static double PrimaryScreenWidth => Forms.Screen.PrimaryScreen.Bounds.Width;

        public static double PrimaryScreenHeight => Forms.Screen.PrimaryScreen.Bounds.Height;
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    /// <summary>The child elements of a panel, in order.</summary>
    public class UIElementCollection : IEnumerable<UIElement>
    {
        private readonly List<UIElement> _items = new List<UIElement>();

        public int Count => _items.Count;

        public void Insert(int index, UIElement element) => _items.Insert(index, element);

        public IEnumerator<UIElement> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
