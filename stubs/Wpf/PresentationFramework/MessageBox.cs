// Stand-in for WPF's PresentationFramework (MessageBox), which Mono lacks, beside the host and the tests.
using System.IO;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Writes the message to standard output and reads the user's answer (OK, Cancel, Yes, No) as a
    /// line of standard input; a box with the OK button only needs no answer.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Out.WriteLine(caption + ": " + messageBoxText + " [" + button + "]");
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            string answer = Console.In.ReadLine();
            MessageBoxResult result;
            return Enum.TryParse(answer?.Trim(), true, out result) ? result : MessageBoxResult.Cancel;
        }
    }
}
