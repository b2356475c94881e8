/*
 * Tests the cable journal view model against the project that TestProject builds. It covers
 * loading in device-to-device and start-end modes, a missing journal, the check of each row's ends
 * and the main window's error text, the row editing commands, and export to Word, Excel and the
 * host's table file. Each test calls TestProject.Build, which also creates a new
 * MainWindowViewModel whose Current holds the error count and the export settings. Tests that move
 * the journal file away put it back in a finally block, because the tests run one at a time and
 * the next one needs the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using DalraNor.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using ModulesLibrary.Names;
using NPOI.XSSF.UserModel;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DalraNor.Tests
{
    public class CableJournalTests
    {
        /// <summary>
        /// Line type texts that appear as the type part of each dumped row.
        /// </summary>
        private const string Address = "Адресная линия связи";
        private const string Rs = "Интерфейс RS-485";
        private const string NoAddress = "Безадресная линия связи";

        // Device to device: a row per segment, metres rounded after the reserve; start-end: a row
        // per group with the lengths (decimals too) summed and rounded up. Rows go in line type order.
        [Theory]
        [InlineData(false, "ШС1 A1-A4 " + Address + " КСРВ 2x4x0.8 3", "ШС1 A4-A7 " + Address + " КПС 1x2x0.5 1",
            "RS1 A1-A2 " + Rs + " КПС 1x2x0.5 2", "RS1 A2-A3 " + Rs + " КПС 1x2x0.5 1", "НШС1 A5-A6 " + NoAddress + " КПС 1x2x0.5 1")]
        [InlineData(true, "ШС1 A1-A4 " + Address + " КСРВ 2x4x0.8 4", "ШС1 A4-A7 " + Address + " КПС 1x2x0.5 3",
            "RS1 A1-A3 " + Rs + " КПС 1x2x0.5 4", "НШС1 A5-A6 " + NoAddress + " КПС 1x2x0.5 2")]
        public void LoadsTheJournalInBothModes(bool startEnd, params string[] expected)
        {
            // Build loads in device-to-device mode, and only the start-end case runs the command.
            // For example, RS1's two segments give two rows in one mode and one A1-A3 row in the
            // other, while ШС1's two groups stay two rows.
            var vm = TestProject.Build();
            if (startEnd)
                vm.StartEndCableJournalCommand.Execute();
            Assert.Equal(expected, TestProject.Dump(vm));
            // After loading, the first row is selected, and ErrorsCount is "" when every row
            // passes the check.
            Assert.Same(vm.CableJournalItems[0], vm.SelectedCableJournalViewModel);
            Assert.Equal(startEnd, vm.CurrentState);
            Assert.Equal("", MainWindowViewModel.Current.ErrorsCount);
        }

        [Fact]
        public void MissingJournalGivesAnEmptyList()
        {
            var vm = TestProject.Build();
            // The file is moved only after Build has loaded it, so each command that runs
            // afterwards must leave an empty list instead of throwing.
            File.Move(GlobalNames.СabJournDbPath, GlobalNames.СabJournDbPath + ".bak");
            try
            {
                vm.StartEndCableJournalCommand.Execute();
                Assert.Empty(vm.CableJournalItems);
                vm.DeviceDeviceCableJournalCommand.Execute();
                Assert.Empty(vm.CableJournalItems);
            }
            finally
            {
                File.Move(GlobalNames.СabJournDbPath + ".bak", GlobalNames.СabJournDbPath);
            }
        }

        [Fact]
        public void ZoomWithAnEmptyJournalDoesNothing()
        {
            // Here the file is gone before Build, so the view model starts with no rows and no
            // selection, and zoom with nothing selected must return quietly.
            File.Move(GlobalNames.СabJournDbPath, GlobalNames.СabJournDbPath + ".bak");
            try
            {
                var vm = TestProject.Build();
                Assert.Null(vm.SelectedCableJournalViewModel);
                vm.ZoomToCableCommand.Execute();
            }
            finally
            {
                File.Move(GlobalNames.СabJournDbPath + ".bak", GlobalNames.СabJournDbPath);
            }
        }

        // A row is wrong when its start or end is blank, or both are the same device (but a
        // crossing "XD" or two "...z" points).
        [Theory]
        [InlineData("A1", "A2", true)]
        [InlineData("", "A2", false)]
        [InlineData("A1", "", false)]
        [InlineData("A1", "A1", false)]
        [InlineData("XD", "XD", true)]
        [InlineData("1z", "1z", true)]
        public void ChecksStartAndEnd(string start, string end, bool correct)
        {
            var vm = TestProject.Build();
            // Index 1 is the ШС1 A4-A7 row in device-to-device mode. Setting its ends updates
            // Correct and the main window's error text at once; the count is 1 because the other
            // rows stay valid.
            var row = vm.CableJournalItems[1];
            row.CableStart = start;
            row.CableEnd = end;
            Assert.Equal(correct, row.Correct);
            Assert.Equal(correct ? "" : "В кабельном журнале присутствуют ошибки, проверьте чертеж. Текущее количество ошибок: 1",
                MainWindowViewModel.Current.ErrorsCount);
        }

        [Fact]
        public void EditsRows()
        {
            var vm = TestProject.Build();
            // Snapshot of the five loaded rows, used to follow each row by reference as it moves.
            var rows = vm.CableJournalItems.ToList();

            // Build has selected the first row, so Up has nowhere to go and the order stays the
            // same.
            vm.UpItemCommand.Execute();
            Assert.Equal(rows, vm.CableJournalItems);
            vm.SelectedCableJournalViewModel = rows[1];
            // The new row goes in at the selected row's index, before rows[1], and the selection
            // stays on rows[1]. The new row starts invalid, which raises the count to 1.
            vm.AddItemCommand.Execute();
            var added = vm.CableJournalItems[1];
            Assert.Equal("Новый", added.Label);
            Assert.False(added.Correct);
            Assert.EndsWith("Текущее количество ошибок: 1", MainWindowViewModel.Current.ErrorsCount);

            // rows[1] now sits at index 2, so Down swaps it with rows[2].
            vm.DownItemCommand.Execute();
            Assert.Equal(new[] { rows[0], added, rows[2], rows[1], rows[3], rows[4] }, vm.CableJournalItems);
            // Two Ups move rows[1] from index 3 back to index 1, past rows[2] and then the added
            // row, and the selection follows the moved row.
            vm.UpItemCommand.Execute();
            vm.UpItemCommand.Execute();
            Assert.Equal(new[] { rows[0], rows[1], added, rows[2] }, vm.CableJournalItems.Take(4));
            Assert.Same(rows[1], vm.SelectedCableJournalViewModel);

            vm.SelectedCableJournalViewModel = rows[4];
            // rows[4] is already last, so Down must leave it in place.
            vm.DownItemCommand.Execute();
            Assert.Same(rows[4], vm.CableJournalItems.Last());
            vm.SelectedCableJournalViewModel = added;
            // Deleting the only invalid row brings the count back to 5 and the error text back to
            // "".
            vm.DeleteItemCommand.Execute();
            Assert.Equal(5, vm.CableJournalItems.Count);
            Assert.Equal("", MainWindowViewModel.Current.ErrorsCount);
        }

        // The Word table, the sheet and the CAD host's table file (cp1251) carry the same rows; the
        // host is not running here, so only its command fails.
        [Fact]
        public void ExportsToEveryFormat()
        {
            var rows = TestProject.Dump(TestProject.Build());
            var dir = Path.Combine(TestProject.Root, "export");
            var main = MainWindowViewModel.Current;
            main.ExportPath = dir;
            main.ExportDoc = main.ExportXlsx = main.ExportAutoCad = true;
            // Snapshot of the temp files named tmp*, so the table file written during export can
            // be told apart from older ones.
            var tempBefore = Directory.GetFiles(Path.GetTempPath(), "tmp*");
            var answer = new Answer();
            // Console input is replaced, so the question asked after export reads "No" and sets
            // Asked. The test waits at most 60 seconds for that.
            Console.SetIn(answer);

            Assert.True(main.ExportCommand.CanExecute(null));
            main.ExportCommand.Execute();
            // The sheet is written on its own thread, which asks to open the folder when done.
            Assert.True(answer.Asked.Wait(60000));
            Assert.Equal(WindowState.Minimized, main.WindowState);

            // Rebuilds the Dump format from cells: label, start-end, then the next four cells
            // joined by spaces. For example, "ШС1","A1","A4",type,brand,cores,length gives "ШС1
            // A1-A4 type brand cores length".
            string Row(string[] cells) => cells[0] + " " + cells[1] + "-" + cells[2] + " " + string.Join(" ", cells.Skip(3).Take(4));
            using (var stream = File.OpenRead(Path.Combine(dir, "Кабельный журнал.xlsx")))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal("Маркировка кабеля", sheet.GetRow(0).GetCell(0).StringCellValue);
                // Sheet row 0 is the header, so data rows 1..LastRowNum are read. Eight cells are
                // read per row, but Row uses only the first seven.
                Assert.Equal(rows, Enumerable.Range(1, sheet.LastRowNum)
                    .Select(i => Row(Enumerable.Range(0, 8).Select(c => sheet.GetRow(i).GetCell(c).StringCellValue).ToArray())));
            }

            using (var doc = WordprocessingDocument.Open(Path.Combine(dir, "Кабельный журнал.doc"), false))
            {
                var table = doc.MainDocumentPart.Document.Body.Elements<W.Table>().First();
                // The file has a .doc name but is opened as an Open XML package. Its first table
                // row is the header and is skipped.
                Assert.Equal(rows, table.Elements<W.TableRow>().Skip(1).Select(r => Row(r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray())));
            }

            // Among the new tmp files, the table file is the one with exactly five lines whose
            // first starts with "ШС1###". Single fails if none or several match, and the fields
            // are split on "###".
            var csv = Directory.GetFiles(Path.GetTempPath(), "tmp*").Except(tempBefore)
                .Select(f => File.ReadAllLines(f, Encoding.GetEncoding(1251))).Single(l => l.Length == 5 && l[0].StartsWith("ШС1###"));
            Assert.Equal(rows, csv.Select(l => Row(l.Split(new[] { "###" }, StringSplitOptions.None))));
        }

        // The sheet alone goes into a folder that is not there yet (a new project has no Docs).
        [Fact]
        public void ExportsTheSheetAloneIntoANewFolder()
        {
            // Build creates MainWindowViewModel.Current, and the export path's folders do not
            // exist before the export.
            TestProject.Build();
            var main = MainWindowViewModel.Current;
            main.ExportPath = Path.Combine(TestProject.Root, "new", "Docs");
            main.ExportDoc = main.ExportAutoCad = false;
            main.ExportXlsx = true;
            var answer = new Answer();
            Console.SetIn(answer);

            main.ExportCommand.Execute();
            Assert.True(answer.Asked.Wait(60000));
            Assert.True(File.Exists(Path.Combine(main.ExportPath, "Кабельный журнал.xlsx")));
        }

        [Fact]
        public void StartShutsDownWithoutTheHost()
        {
            var app = new App();
            // Startup is invoked by reflection with a null sender and null args. With no host
            // present it must leave Application.Current null.
            typeof(App).GetMethod("Application_Startup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { null, null });
            Assert.Null(Application.Current);
        }

        /// <summary> Answers "No" to the message box and tells that it was asked </summary>
        private class Answer : StringReader
        {
            /// <summary>
            /// Set on the first ReadLine and never reset, so each test makes its own Answer.
            /// </summary>
            public readonly ManualResetEventSlim Asked = new ManualResetEventSlim();

            public Answer() : base("No\n")
            {
            }

            public override string ReadLine()
            {
                var line = base.ReadLine();
                Asked.Set();
                return line;
            }
        }
    }
}
