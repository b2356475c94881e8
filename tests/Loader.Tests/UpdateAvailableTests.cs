/*
 * Checks the launcher's update-available form with a callback built by Cb: version 2.0.1 and a
 * change log in a UTF-8 memory stream. One theory compares the text that RTF and plain change logs
 * display. The other shows the form modally and clicks a button from a WinForms timer. It then
 * reads DownloadUpdate back from the callback that was passed by ref. The assembly-wide attribute
 * turns off parallel tests, because forms and static state are shared across the whole test
 * assembly.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LauncherLib.Old;
using LauncherOld;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Loader.Tests
{
    // 001: the launcher's update-available dialog
    public class UpdateAvailableTests
    {
        /// <summary>
        /// The change log is given as UTF-8 bytes, so Cyrillic plain text reaches the form
        /// unchanged.
        /// </summary>
        static UpdateAvailableCB Cb(string changeLog) => new UpdateAvailableCB
        {
            AvailableVersion = "2.0.1",
            ChangeLog = new MemoryStream(Encoding.UTF8.GetBytes(changeLog))
        };

        [Theory]
        [InlineData(@"{\rtf1\ansi {\b \u1042?\u1077?\u1088?\u1089?\u1080?\u1103? 2}\par - fix}", "Версия 2\n- fix")]
        [InlineData("Версия 2\n- C:\\{path}", "Версия 2\n- C:\\{path}")]
        public void ChangeLogShowsRtfOrPlainText(string changeLog, string shown)
        {
            UpdateAvailableCB cb = Cb(changeLog);
            using (UpdateAvailable form = new UpdateAvailable(ref cb))
            {
                Assert.Equal("2.0.1", form.Controls.Find("VersionNameLabel", false)[0].Text);
                // Trailing newlines the text box adds are trimmed before comparing.
                Assert.Equal(shown, form.Controls.Find("richTextBox1", false)[0].Text.TrimEnd('\n'));
            }
        }

        [Theory]
        [InlineData("DownloadUpdateButton", true)]
        [InlineData("SkipUpdateButton", false)]
        public void ChoiceReachesCallerByRef(string button, bool download)
        {
            UpdateAvailableCB cb = Cb("v2");
            // The form is not disposed here; it is shown modally below and the test reads only cb
            // after it closes.
            UpdateAvailable form = new UpdateAvailable(ref cb);
            bool clicked = false;
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // clicked outside the tick (a running timer does not tick again under Mono), so
                // the confirmation message box after "Обновить" can be closed
                Form other = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (other != null) other.Close();
                else if (!clicked) { clicked = true; form.BeginInvoke((System.Action)((Button)form.Controls.Find(button, false)[0]).PerformClick); }
            };
            timer.Start();
            form.ShowDialog();
            timer.Dispose();
            // The choice is read from the cb variable passed by ref to the constructor.
            Assert.Equal(download, cb.DownloadUpdate);
        }
    }
}
