// Stand-in for WPF's PresentationFramework (the controls XAML windows hold as named fields, and
// IStyleConnector), which Mono lacks; beside the host and the tests: the window classes load, nothing draws.
namespace System.Windows.Controls
{
    public class Button
    {
    }

    public class ComboBox
    {
    }

    public class Grid
    {
    }

    public class ListBox
    {
    }

    public class ListView
    {
    }

    public class TextBlock
    {
    }

    public class TextBox
    {
    }

    public class TreeView
    {
    }

    public class StackPanel : Panel
    {
    }
}

namespace System.Windows.Markup
{
    /// <summary>Hooks up events set in a window's styles (EventSetter).</summary>
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
