// Stand-in for WPF's PresentationFramework (Microsoft.Win32 CommonDialog, FileDialog, SaveFileDialog), which
// Mono lacks, beside the host and the tests.
namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        /// <summary>
        /// Writes the dialog to standard output and reads the user's answer as a line of standard input:
        /// OK accepts, Cancel or no answer cancels.
        /// </summary>
        public virtual bool? ShowDialog()
        {
            System.Console.Out.WriteLine(GetType().Name + ": " + Describe() + " [OK/Cancel]");
            return string.Equals(System.Console.In.ReadLine()?.Trim(), "OK", System.StringComparison.OrdinalIgnoreCase);
        }

        protected abstract string Describe();
    }

    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; } = string.Empty;
        public string DefaultExt { get; set; } = string.Empty;
        public string Filter { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public bool RestoreDirectory { get; set; }

        protected override string Describe() => FileName;
    }

    public sealed class SaveFileDialog : FileDialog
    {
    }
}
