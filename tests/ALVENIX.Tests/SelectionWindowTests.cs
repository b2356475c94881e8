/*
 * Drives DocsSelectionViewModel directly: executing its commands stands for pressing the buttons,
 * Result holds what the window would return, and saved values are read back from the cable library
 * file and the configuration.
 */
using System.IO;
using System.Xml.Linq;
using ALVENIX.ViewModels;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace ALVENIX.Tests
{
    // ShowSelectDocsWindow returns what the selection window's view model holds when the window
    // closes; WPF does not run here, so the tests press its buttons through the bound commands.
    public class SelectionWindowTests
    {
        /// <summary>
        /// Reads the reserve attribute of the cable library's root element as saved on disk.
        /// </summary>
        private static string Reserve() => (string)XDocument.Load(GlobalNames.CablesLibFilePath).Root.Attribute("reserve");

        [Fact]
        public void ChoosingADocumentGivesItsNumberAndSavesReserveAndRenumbering()
        {
            // The reserve starts at 10; choosing the cable journal with renumbering gives "2#1"
            // and saves 15 and the flag, so a later view model starts with the flag set, while the
            // UGO table gives "5" alone.
            using (new TestProject())
            {
                var vm = new DocsSelectionViewModel();
                Assert.Equal(10, vm.CabReserve.Value);
                vm.CabReserve.Value = 15;
                vm.IsRenumberBeforeCabJour = true;
                vm.CreateCabJournCommand.Execute(null);
                Assert.Equal("2#1", vm.Result);
                Assert.Equal("15", Reserve());
                Assert.Equal("True", XmlConfigWorker.Read(SettingsNames.KeyIsRunRenumBeforeCabJour, SettingsNames.SectionCommon));

                var next = new DocsSelectionViewModel();
                Assert.True(next.IsRenumberBeforeCabJour);
                next.CreateTabUgoCommand.Execute(null);
                Assert.Equal("5", next.Result);
            }
        }

        [Fact]
        public void AnInvalidReserveOrCancelLeavesTheReserveUnsaved()
        {
            using (new TestProject())
            {
                // 101 is refused with an empty Result, and even 100 is not saved when Cancel gives
                // "exit".
                var vm = new DocsSelectionViewModel();
                vm.CabReserve.Value = 101;
                vm.CreateSpecCommand.Execute(null);
                Assert.Equal("", vm.Result);
                Assert.Equal("10", Reserve());

                vm.CabReserve.Value = 100;
                vm.CancelCommand.Execute(null);
                Assert.Equal("exit", vm.Result);
                Assert.Equal("10", Reserve());
            }
        }
    }
}
