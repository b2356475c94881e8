/*
 * Runs the title-block dialog command in a hosted CAD session and checks the template files it
 * writes and the USERS5 system variable it sets. A 200 ms WinForms timer polls the open forms. Any
 * form other than the one named MainForm is treated as a file dialog: it is given the file name
 * and confirmed. When no such form is up, the next queued step runs on MainForm. Steps and clicks
 * go through Later, which stores an exception in the static fault and closes every form so the run
 * can end; RunDialog rethrows it after the host stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AcadHost;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Loader.Tests
{
    // 010: the title-block dialog (RC-OPS-RAM) through the host, driven from a WinForms timer
    public class TitleBlockDialogTests
    {
        /// <summary>
        /// Searches nested controls too and takes the first match, so a missing name throws from
        /// the array index.
        /// </summary>
        static Control Find(Form f, string name) => f.Controls.Find(name, true)[0];

        /// <summary>
        /// Static and shared by every test, so it relies on the assembly turning off parallel test
        /// runs; it is reset before each run and rethrown after it.
        /// </summary>
        static Exception fault;

        /// <summary>
        /// The click is queued rather than performed here, because a click that opens a modal file
        /// dialog would block the timer tick that must fill that dialog.
        /// </summary>
        static void Click(Form f, string name) => Later(f, ((Button)Find(f, name)).PerformClick);

        // run from the message loop (a running timer does not tick again under Mono); an exception
        // there, otherwise lost with the dialog left up, closes the forms and fails the test
        static void Later(Form f, Action a) => f.BeginInvoke((Action)(() =>
        {
            try { a(); }
            catch (Exception e) { fault = e; Application.OpenForms.Cast<Form>().ToList().ForEach(x => x.Close()); }
        }));

        // Runs (RC-OPS-RAM) after the setup input; each step runs on the dialog once no file dialog is up,
        // a file dialog gets the given file name and is confirmed. Returns USERS5 after the dialog.
        static string RunDialog(string home, string setup, string fileName, params Action<Form>[] steps)
        {
            // Assigned inside the delegate given to Install.Sta and returned once that call has
            // finished.
            string users5 = null;
            Install.Sta(() =>
            {
                // User data points into the temporary home, so the TEMP_*.rct file the first test
                // looks for is written under Install.UserData(home).
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Install.UserData(home));
                Host host = Host.Start(Install.Out, Path.Combine(home, "a.dwg"));
                var pending = new Queue<Action<Form>>(steps);
                // Each file dialog is filled and confirmed once; without this set, every tick
                // while the confirmation is pending would retype and click again.
                var handled = new HashSet<Form>();
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    Form main = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "MainForm");
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != main);
                    if (dialog != null && handled.Add(dialog))
                    {
                        // The first DropDown-style combo box is used as the file name field; the
                        // third test passes null because it never opens a file dialog.
                        dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                        Later(dialog, ((Button)dialog.AcceptButton).PerformClick);
                    }
                    else if (dialog == null && main != null && pending.Count > 0)
                        pending.Dequeue()(main);
                };
                fault = null;
                timer.Start();
                // The setup text is sent before the command, for example the setvar lines in the
                // last test.
                host.Run(setup + "(RC-OPS-RAM)\n");
                // The timer is disposed before USERS5 is read and the host stops, so no tick
                // touches forms after the run.
                timer.Dispose();
                users5 = (string)AcApp.GetSystemVariable("USERS5");
                host.Stop();
                // The fault is thrown only after host.Stop, so a failing step still shuts the host
                // down.
                if (fault != null) throw fault;
            });
            return users5;
        }

        [Fact]
        public void TemplateSavedLoadedAndOkWritesTempTemplate()
        {
            string home = Install.TempDir(), template = Path.Combine(home, "t1.rct");
            string[] loaded = null;
            // The steps save the filled fields through AddButton and the file dialog, clear them,
            // load the file back with ImportButton, then record the fields and press button3.
            string users5 = RunDialog(home, "", template,
                f => { Find(f, "RTB1").Text = "ШИФР-1"; Find(f, "TB6").Text = "П"; Click(f, "AddButton"); },
                f => { Find(f, "RTB1").Text = ""; Find(f, "TB6").Text = ""; Click(f, "ImportButton"); },
                f => { loaded = new[] { Find(f, "RTB1").Text, Find(f, "TB6").Text }; Click(f, "button3"); });

            // Read with Encoding.Default; fields are stored one per line as name###value.
            Assert.Contains("RTB1###ШИФР-1", File.ReadAllLines(template, Encoding.Default));
            Assert.Equal(new[] { "ШИФР-1", "П" }, loaded);
            string temp = Directory.GetFiles(Path.Combine(Install.UserData(home), "SelvetraCad", "Templates"), "TEMP_*.rct").Single();
            Assert.Contains("FORM###A3", File.ReadAllLines(temp, Encoding.Default));
            // USERS5 is compared after turning backslashes into slashes so it matches the path
            // returned by Directory.GetFiles.
            Assert.Equal(temp, users5.Replace('\\', '/'));
        }

        [Fact]
        public void MultiLineFieldIsSavedOnOneLine()
        {
            string home = Install.TempDir(), template = Path.Combine(home, "t2.rct");
            string[] loaded = null;
            // RTB1 is not cleared before the import, so the loaded text also shows that import
            // replaced the two-line value.
            RunDialog(home, "", template,
                f => { Find(f, "RTB1").Text = "ШИФР\nЛИСТ"; Find(f, "TB6").Text = "П"; Click(f, "AddButton"); },
                f => { Find(f, "TB6").Text = ""; Click(f, "ImportButton"); },
                f => { loaded = new[] { Find(f, "RTB1").Text, Find(f, "TB6").Text }; Click(f, "button4"); });

            // The newline in RTB1 comes back as a space, because the field is saved on one line.
            Assert.Equal(new[] { "ШИФР ЛИСТ", "П" }, loaded);
        }

        [Fact]
        public void Users3AndUsers4PresetAndLockTheSheet()
        {
            object[] sheet = null;
            // No file name is given because only button4 is pressed, which opens no file dialog.
            string users5 = RunDialog(Install.TempDir(), "(setvar \"USERS3\" \"020\")\n(setvar \"USERS4\" \"Лист 2\")\n", null,
                f => { sheet = new object[] { Find(f, "CB").Text, ((RadioButton)Find(f, "RB2")).Checked, Find(f, "CB").Enabled, f.Text }; Click(f, "button4"); });

            // USERS3 "020" presets sheet A2 with RB2 checked and the size box disabled, and USERS4
            // becomes part of the window title.
            Assert.Equal(new object[] { "A2", true, false, "Заполнение основной надписи Лист 2" }, sheet);
            Assert.Equal("", users5); // cancel leaves USERS5
        }
    }
}
