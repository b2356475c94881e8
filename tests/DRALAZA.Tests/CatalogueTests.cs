/*
 * Builds a main window view model over the shared test project and drives its shared condition and
 * commands as the catalogue window would. Each test then checks one thing: the catalogue and tree
 * as read, the search results, the next free position number, or the lines of the insert file.
 * Select copies what a selection does in the window, and Insert writes the temp file and returns
 * its lines. Tests change the condition in place, so the order of steps within a test matters.
 */
using System.IO;
using System.Linq;
using System.Text;
using DRALAZA.Misc;
using DRALAZA.Models.DatabaseModels;
using DRALAZA.ViewModels;
using ModulesLibrary.Names;
using Xunit;

namespace DRALAZA.Tests
{
    /// <summary>
    /// The catalogue window's work on the test project. The window itself does not run here: where it would
    /// select an item, the test does what the selection does (the item fills the shared condition).
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a freshly built view
        /// model.
        /// </summary>
        private readonly MainWindowViewModel _vm;

        public CatalogueTests()
        {
            // The call has an empty body, but it triggers TestProject's static constructor, which
            // writes the files and sets XDG_DATA_HOME. That must happen before the view model
            // reads its settings.
            TestProject.Ensure();
            _vm = new MainWindowViewModel();
        }

        /// <summary>
        /// Single throws unless exactly one catalogue item has the article. SetCondition is what
        /// makes the item's fields and position numbers show up in the shared condition.
        /// </summary>
        private BaseEquipmentItem Select(string article)
        {
            var item = _vm.Condition.Equipment.Single(x => x.Article == article);
            _vm.Condition.CurrentEquipItem = item;
            item.SetCondition(_vm.Condition);
            return item;
        }

        private string[] Insert()
        {
            // Deleting first means a file left by an earlier call cannot be read back if
            // WriteInsertFile writes nothing.
            File.Delete(MainWindowViewModel.UgoTempFilePath);
            _vm.Condition.CurrentEquipItem.WriteInsertFile(_vm.Condition);
            return File.ReadAllLines(MainWindowViewModel.UgoTempFilePath, Encoding.Default);
        }

        [Fact]
        public void ReadsCatalogueTreeAndProject()
        {
            var condition = _vm.Condition;

            // The order follows the catalogue files: the five db_equip items, then KRK-01, then
            // the fittings box. So index 1 is PPK-01, index 3 is OZ-00 and index 6 is BOX-01.
            Assert.Equal(new[] { typeof(EquipmentItem), typeof(EquipmentItem), typeof(EquipmentItem), typeof(EquipmentItem), typeof(EquipmentItem), typeof(KrkItem), typeof(FittingItem) },
                condition.Equipment.Select(x => x.GetType()));
            var ppk = (EquipmentItem)condition.Equipment[1];
            // The heights 1.5 and 2.5 and the text ППК come from the UGO settings of
            // RC-UGO-PPK-01. The 4 ports come from the catalogue.
            Assert.Equal(("ППК", "1.5", "2.5", "4"), (ppk.PositText, ppk.MountingHeight, ppk.CableHeight, ppk.PortsCount));
            Assert.EndsWith("RC_UGO_PPK_01.png", ppk.Image.UriSource.LocalPath);
            Assert.True(condition.Equipment[3].IsObsolete && !condition.Equipment[3].IsInpVis);
            Assert.Equal("XD", condition.Equipment[6].PositText);

            // The first tree node gathers the category ids of its nested categories: 11 from
            // Приборы and 41 from Звуковые.
            Assert.Equal(new[] { "11", "41" }, condition.TreeViewItems[0].IdCat);
            Assert.True(condition.TreeViewItems[1].Items.Single().IsFavorite);
            Assert.Equal(new[] { "ППК1", "ППК2", "1НА1" }, condition.ProjectEquip.Select(x => x.PositName));
        }

        /// <summary>Brand or name, any case, trimmed; hidden and brandless items never, "other" always last.</summary>
        [Fact]
        public void SearchesBrandAndName()
        {
            _vm.Condition.SearchRow = " ппк ";
            _vm.SearchCommand.Execute();
            Assert.Equal(new[] { "PPK-01" }, _vm.Condition.CurrentEquipment.Select(x => x.Article));

            _vm.Condition.SearchRow = "";
            _vm.SearchCommand.Execute();
            // With an empty search, OZ-00 (hidden) and OZ-02 (no brand) drop out, and $$$1111
            // (Прочее) follows KRK-01 and BOX-01.
            Assert.Equal(new[] { "PPK-01", "OZ-01", "KRK-01", "BOX-01", "$$$1111" }, _vm.Condition.CurrentEquipment.Select(x => x.Article));
        }

        /// <summary>The next number not yet used in the project under the item's prefix.</summary>
        [Fact]
        public void NextPositionNameSkipsProjectNames()
        {
            Select("PPK-01");
            // ППК1 and ППК2 are already in the project, so the next number is 3.
            Assert.Equal("3", _vm.Condition.PositionLastNum);

            Select("OZ-01");
            Assert.Equal("1", _vm.Condition.PositionLastNum);
            // With first number "1 " the prefix becomes 1НА. The project already holds 1НА1, so
            // the next free number is 2.
            _vm.Condition.PositionFirstNum = "1 ";
            _vm.SaveParamsAndValidate.Execute(bool.TrueString);
            Assert.Equal("2", _vm.Condition.PositionLastNum);
            // The user number "2,," gives the prefix 1НА2., under which the project holds nothing,
            // so numbering goes back to 1.
            _vm.Condition.PositionUserNum = "2,,";
            _vm.SaveParamsAndValidate.Execute(bool.TrueString);
            Assert.Equal("1НА2.", Methods.GetPrefix(_vm.Condition.CurrentEquipItem));
            Assert.Equal("1", _vm.Condition.PositionLastNum);
        }

        [Fact]
        public void InsertFileHoldsSymbolPositionAndParameters()
        {
            Select("PPK-01");
            // The comma in "2,7" comes out in the insert file as 2.7, at the head of the parameter
            // field.
            _vm.Condition.CableHeight = "2,7";
            _vm.SaveParamsAndValidate.Execute(bool.FalseString);
            Assert.Equal(new[] { "11", "RC-UGO-PPK-01", "ППК3", "ППК3", "equipment",
                $"2.7###1.5###PPK-01###ППК###{GlobalNames.EquipLibFilePath}###incr###ППК###False######RC-UGO-PPK-01###", "0" }, Insert());

            Select("BOX-01");
            _vm.Condition.UpperNote = "А1";
            _vm.Condition.LowerNote = "Б2";
            _vm.Condition.FittingsLowerText = "В3";
            _vm.SaveParamsAndValidate.Execute(bool.FalseString);
            // The box has no position name, so "0" stands in that field. Its two notes are joined
            // by ### in the fourth line.
            Assert.Equal(new[] { "900", "RC-UGO-BOX-01", "0", "А1###Б2", "box", $"BOX-01###{GlobalNames.FittingsLibFilePath}###В3###XD", "0" }, Insert());

            // selected again, the box shows the lower text it was given
            Select("PPK-01");
            Select("BOX-01");
            Assert.Equal(("А1", "В3"), (_vm.Condition.UpperNote, _vm.Condition.FittingsLowerText));
        }
    }
}
