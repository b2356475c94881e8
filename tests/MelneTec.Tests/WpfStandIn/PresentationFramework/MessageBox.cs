// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework), which Mono lacks: the box is
// written to standard output and the pressed button is read as a line (its name) from standard input.
using System;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxImage { None = 0, Hand = 16, Error = 16, Stop = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) =>
            Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption) =>
            Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.WriteLine($"[{caption}] {messageBoxText} ({button})");
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            // A closed input is a closed box.
            return Enum.TryParse(Console.In.ReadLine(), true, out MessageBoxResult result) ? result : MessageBoxResult.None;
        }
    }
}
