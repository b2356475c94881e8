/*
 * Builds specifications from the test project's drawings through the view model TestProject.Build
 * returns, and checks the tree in each read mode, edits made through its commands, and export to
 * xlsx, Word, xml and the CAD table file. Trees are compared as nested Name(article=quantity …)
 * text written by TestProject.Dump. The current project in the settings is shared static state, so
 * the test that changes it restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using ModulesLibrary.utils;
using NPOI.XSSF.UserModel;
using SelviVo.ViewModels;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace SelviVo.Tests
{
    public class SpecificationTests
    {
        /// <summary>
        /// The PC entry with its parts and software, shared by every whole-project expectation.
        /// </summary>
        private const string Pc = " Персональный компьютер в составе(Системный блок=1 Монитор=1 Клавиатура=1 Мышь=1) Программное обеспечение(KEY-01=1))";
        /// <summary>
        /// Reading the whole project gives 4 IDT-01 (the export marks one of them as reserve) and 5
        /// m of CAB-01.
        /// </summary>
        private const string WholeProject = "Оборудование(PPK-01=1 IDT-01=4 OZ-01=1 IP12-N=1 AKB-7=2 RBZ-172778=1" + Pc
            + " Кабели и провода(CAB-01=5) Кабеленесущие системы и монтажные изделия(Коробка=1)";

        // Devices in symbol order with the reserve rounded up, cables by total length in metres plus
        // reserve, boxes; then the programmer, the PC with its parts and software, the batteries.
        [Theory]
        [InlineData("1##", "plan.dwg", WholeProject)]
        [InlineData("2##", "plan.dwg", "Оборудование(PPK-01=1 IDT-01=3 OZ-01=1 IP12-N=1 AKB-7=2 RBZ-172778=1" + Pc
            + " Кабели и провода(CAB-01=4) Кабеленесущие системы и монтажные изделия(Коробка=1)")]
        [InlineData("3##1##", "Этаж 1||A2$$A3$$L1$$B1\nЭтаж 2||A4$$L2", "Этаж 1(Оборудование(IDT-01=3) Кабели и провода(CAB-01=3)"
            + " Кабеленесущие системы и монтажные изделия(Коробка=1)) Этаж 2(Оборудование(PPK-01=1) Кабели и провода(CAB-01=3)) RBZ-172778=1")]
        [InlineData(null, null, "RBZ-172778=1")]
        public void BuildsSpecificationInEachReadMode(string mode, string selection, string expected)
        {
            // The selection text is split into one string per line. Mode 2## gives one detector
            // and one metre of cable fewer than 1##. Mode 3##1## groups rows by floor. With no
            // mode and no selection, only RBZ-172778=1 remains, the item every case ends with.
            var spec = TestProject.Build(mode, selection?.Split('\n'));
            Assert.Equal(expected, TestProject.Dump(spec.Specifications));
        }

        [Fact]
        public void ReadsTheChosenFolderNotTheSettingsProject()
        {
            // The settings now name another folder, yet the build still reads plan.dwg from the
            // folder given to it and yields the full project.
            TestProject.SetCurrentProject(Path.Combine(TestProject.Root, "other"));
            try
            {
                Assert.Equal(WholeProject, TestProject.Dump(TestProject.Build("1##", "plan.dwg").Specifications));
            }
            finally
            {
                // Restored because the current project setting outlives this test.
                TestProject.SetCurrentProject(TestProject.Dir);
            }
        }

        // Multi-selected rows move and are deleted inside their own parent, and the row taking a
        // deleted row's place is chosen by the deleted row's position.
        [Fact]
        public void EditsTheTree()
        {
            var vm = TestProject.Build();
            vm.AddCategoryCommand.Execute();
            var cat = vm.Specifications.Last();
            vm.SelectedSpecificationViewModel = cat;
            vm.AddItemCommand.Execute();
            vm.AddItemCommand.Execute();
            // The sub-category goes in as cat's first child, ahead of the two items, so cat holds
            // sub, a, b.
            vm.AddCategoryCommand.Execute();
            var sub = cat.Children.First();
            vm.SelectedSpecificationViewModel = sub;
            for (var i = 0; i < 3; i++)
                vm.AddItemCommand.Execute();
            var a = cat.Children.ElementAt(1);
            var b = cat.Children.ElementAt(2);
            var c = sub.Children.ElementAt(0);
            var d = sub.Children.ElementAt(1);
            var e = sub.Children.ElementAt(2);

            vm.SelectedSpecificationViewModel = a;
            vm.SelectedSpecificationViewModels.Add(d);
            // Down moves only the rows in SelectedSpecificationViewModels: a is just the single
            // selection, so cat keeps its order while d passes e.
            vm.DownItemCommand.Execute();
            Assert.Equal(new[] { c, e, d }, sub.Children);
            Assert.Equal(new[] { sub, a, b }, cat.Children);

            vm.SelectedSpecificationViewModel = b;
            vm.SelectedSpecificationViewModels.Clear();
            vm.SelectedSpecificationViewModels.Add(c);
            Assert.True(vm.DeleteItemCommand.CanExecute(null));
            vm.DeleteItemCommand.Execute();
            Assert.Equal(new[] { e, d }, sub.Children);
            // c was first in sub, and e, which now holds that place, becomes the selection.
            Assert.Same(e, vm.SelectedSpecificationViewModel);
        }

        // Of several selected rows only the user-added or deletable ones are removed.
        [Fact]
        public void DeletingASelectionKeepsLoadedRows()
        {
            var vm = TestProject.Build("1##", "plan.dwg");
            var loaded = vm.Specifications.First().Children.First();
            // Rows read from the drawings are neither new nor marked as deletable.
            Assert.False(loaded.IsNew || loaded.IsSpecDel);
            vm.AddCategoryCommand.Execute();
            var cat = vm.Specifications.Last();
            vm.SelectedSpecificationViewModel = cat;
            vm.AddItemCommand.Execute();
            var added = cat.Children.First();

            vm.SelectedSpecificationViewModel = added;
            vm.SelectedSpecificationViewModels.Add(added);
            vm.SelectedSpecificationViewModels.Add(loaded);
            vm.DeleteItemCommand.Execute();
            Assert.Empty(cat.Children);
            // Only the added row goes; the loaded row stays in its category although it was
            // selected.
            Assert.Contains(loaded, vm.Specifications.First().Children);
        }

        // The xlsx, the Word table and the CAD table file carry the same rows (the Word and Excel
        // files leave the mass blank); the xml lists the items only.
        [Fact]
        public void ExportsToEveryFormat()
        {
            // The export below works on the specification this build loads.
            TestProject.Build("1##", "plan.dwg");
            var dir = Path.Combine(TestProject.Root, "export");
            Directory.CreateDirectory(dir);
            var main = new MainWindowViewModel { ExportPath = dir, ExportXlsx = true, ExportDoc = true, ExportXml = true, ExportAutoCad = true };
            // The CAD table file is a new tmp* file in the temp folder; this snapshot lets it be
            // found afterwards.
            var tempBefore = Directory.GetFiles(Path.GetTempPath(), "tmp*");
            // Answers No to the export's console prompt.
            Console.SetIn(new StringReader("No\n"));
            Assert.True(main.ExportCommand.CanExecute(null));
            main.ExportCommand.Execute();

            // No CAD host runs here, so only the drawing step fails.
            Assert.Equal(Status.InComplete, main.Status);
            // Joins the cells with column 7, the mass, blanked, since the Word and Excel files
            // leave it empty.
            string Row(string[] cells) => string.Join("|", cells.Select((x, i) => i == 7 ? "" : x));

            string[] xlsx;
            using (var stream = File.OpenRead(Path.Combine(dir, "Спецификация.xlsx")))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                // Row 0 is the header, so reading starts at 1; nine cells per row, and missing
                // cells count as empty.
                xlsx = Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i))
                    .Select(r => Row(Enumerable.Range(0, 9).Select(i => r.GetCell(i)?.StringCellValue ?? "").ToArray())).ToArray();
            }
            Assert.Equal("|Оборудование|||||||", xlsx[0]);
            Assert.Equal("2|IDT-01|ИП 212|IDT-01|М|шт.|4||В т.ч. 1 резерв", xlsx[3]);
            Assert.Equal("12|Кабель|КПС ГОСТ|CAB-01|М|м|5||", xlsx[24]);

            using (var doc = WordprocessingDocument.Open(Path.Combine(dir, "Спецификация.doc"), false))
            {
                var rows = doc.MainDocumentPart.Document.Body.Elements<W.Table>().First().Elements<W.TableRow>().Skip(1);
                Assert.Equal(xlsx, rows.Select(r => Row(r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray())));
            }

            // Fields are separated by ###, so the category row is an empty field, Оборудование and
            // seven empty fields, nine in all, matching the nine xlsx columns.
            var csv = Directory.GetFiles(Path.GetTempPath(), "tmp*").Except(tempBefore)
                .Select(f => File.ReadAllLines(f, Encoding.GetEncoding(1251))).Single(l => l.Length > 0 && l[0] == "###Оборудование" + new string('#', 21));
            Assert.Equal(xlsx, csv.Select(l => Row(l.Split(new[] { "###" }, StringSplitOptions.None))));
            // Only the CAD table file carries the mass, here 0.05 on the cable row.
            Assert.Contains("###" + 0.05 + "###", csv[24]);

            var xml = XDocument.Load(Path.Combine(dir, "Спецификация.xml")).Root.Elements("SpecItem").ToList();
            // The xml holds 13 SpecItem elements, items only with no category rows; element 1 is
            // the IDT-01 with its 4 pieces.
            Assert.Equal(13, xml.Count);
            Assert.Equal(new[] { "IDT-01", "шт.", "4" }, new[] { "Article", "Units", "Quantity" }.Select(x => xml[1].Attribute(x).Value));
        }
    }
}
