/*
 * Runs the settings program's view models on a project in a temporary folder. The constructor
 * points local application data there, records the project as current and adds an empty local
 * settings file. It also writes a second settings file to use as an import source. Every tab's
 * view model is created once and reached through static Current properties. Tests change tab
 * state, run Apply, Cancel or Close on the main view model, then read the local XML through Local.
 * ReadTabsAgain reloads the tabs after an import or a reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using MiteTor;
using MiteTor.ViewModels;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace MiteTor.Tests
{
    /// <summary>
    /// The settings program on a project made in a temporary folder: the program's settings are the
    /// installed RP_Settings.xml, the project's own file starts empty.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so each test starts from its own files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mitetor-" + Guid.NewGuid().ToString("N"));
        private readonly string _otherSettings;
        private readonly MainWindowViewModel _main;

        public SettingsTests()
        {
            // Set before any settings are written, so all of them land under the temporary root.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
            Directory.CreateDirectory(Path.Combine(_root, "appdata", "SelvetraCad"));
            string project = Path.Combine(_root, "proj");
            Directory.CreateDirectory(Path.Combine(project, "SETTINGS"));
            XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, project, SettingsNames.SectionPaths);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            _otherSettings = Path.Combine(_root, "other", "SETTINGS", "RP_Settings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(_otherSettings));
            // The import source sets the frame layer in TABLES to RC-CABLE and gives RC-EQUIP
            // color 2, which the import test expects to see.
            File.WriteAllText(_otherSettings, "<RPSettings><TABLES><Рамки>RC-CABLE</Рамки></TABLES><LAYERS><RC-EQUIP><Color>2</Color>" +
                                              "<LineType>Continuous</LineType><LineWeight>0.25</LineWeight></RC-EQUIP></LAYERS></RPSettings>");

            // The window's view models, in the order the window makes them.
            new App();
            _main = new MainWindowViewModel();
            new UgoEquipSettingsViewModel();
            new LinesSettingsViewModel();
            new LayersSettingsViewModel();
            new TextSettingsViewModel();
            // The Other tab reads SAVETIME from the running CAD, which Mono cannot reach (COM): it is left unread.
            OtherSettingsViewModel.Current = (OtherSettingsViewModel)FormatterServices.GetUninitializedObject(typeof(OtherSettingsViewModel));
            // Set by hand so the Other tab does not hold back Apply.
            OtherSettingsViewModel.CanUserApply = true;
            new DocsSettingsViewModel();
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private static XElement Local(string section, string key)
        {
            // Returns null when the section or the key is missing, which the tests use to check
            // that nothing was written.
            return XDocument.Load(GlobalNames.RcSettingsLocalPath).Root.Element(section)?.Element(key);
        }

        private static LayerViewModel Layer(string name)
        {
            // First throws if no layer has that name.
            return LayersSettingsViewModel.Current.Layers.First(x => x.Name == name);
        }

        // The tabs read again as OnImport and OnSetDefault do, less the Other tab (see the constructor).
        private static void ReadTabsAgain()
        {
            LayersSettingsViewModel.Current.ReadLayers();
            DocsSettingsViewModel.Current.ReadSettings();
            UgoEquipSettingsViewModel.Current.ReadLayers();
            UgoEquipSettingsViewModel.Current.LoadEquipmentTree();
            LinesSettingsViewModel.Current.ReadLayers();
            LinesSettingsViewModel.Current.ReadLines();
            TextSettingsViewModel.Current.ReadSettings();
        }

        [Fact]
        public void ApplyWritesEveryTabAndRefreshesTheBackup()
        {
            // The edits span four tabs, so Apply must write each tab's section.
            Layer("RC-CABLE").Color = 3;
            LinesSettingsViewModel.Current.Lines.First(x => x.Key == "address").Name = "АЛС";
            UgoEquipSettingsViewModel.Current.EquipmentList.First(x => x.UgoName.Contains("RC-UGO-PPK-01")).InstallHeight = "1,2";
            DocsSettingsViewModel.Current.SelectedFrameLayer = Layer("RC-CABLE");

            _main.ApplyCommand.Execute();

            Assert.Equal("3", Local("LAYERS", "RC-CABLE").Element("Color").Value);
            Assert.Equal("АЛС", Local("CommunicationLines", "address").Element("Visual_name").Value);
            // The comma in "1,2" is saved as a dot.
            Assert.Equal("1.2", Local("UGO", "RC-UGO-PPK-01").Element("InstallHeight").Value);
            Assert.Equal("RC-CABLE", Local("TABLES", "Рамки").Value);
            // After Apply the backup copy matches the local settings file exactly.
            Assert.Equal(File.ReadAllText(GlobalNames.RcSettingsLocalPath), File.ReadAllText(GlobalNames.XmlBackupPathLocal));
            Assert.False(_main.ApplyButtonActive);
        }

        [Fact]
        public void ApplyIsRefusedWhileALineNameRepeatsAnother()
        {
            var lines = LinesSettingsViewModel.Current.Lines;
            // Copying the first line's name onto the second and reporting the change makes Apply
            // write nothing for that line.
            lines[1].Name = lines[0].Name;
            LinesSettingsViewModel.LineNameChanged(lines[1].Key);
            _main.ApplyCommand.Execute();
            Assert.Null(Local("CommunicationLines", lines[1].Key));

            // A blank name also blocks Apply, and a distinct name unblocks it.
            lines[1].Name = " ";
            LinesSettingsViewModel.LineNameChanged(lines[1].Key);
            Assert.False(LinesSettingsViewModel.CanUserApply);
            lines[1].Name = "Линия";
            LinesSettingsViewModel.LineNameChanged(lines[1].Key);
            Assert.True(LinesSettingsViewModel.CanUserApply);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelAndCloseWithoutSavingRollBackAndShutDown(bool close)
        {
            // Taken before the import, so the assert can show the import was rolled back.
            string opened = File.ReadAllText(GlobalNames.RcSettingsLocalPath);
            XmlConfigWorker.Import(_otherSettings);
            ReadTabsAgain();

            if (close)
            {
                // Answering No to the close prompt leaves without saving, the same as Cancel.
                Console.SetIn(new StringReader("No\n"));
                _main.CloseCommand.Execute(null);
            }
            else
                _main.CancelCommand.Execute(null);

            Assert.Equal(opened, File.ReadAllText(GlobalNames.RcSettingsLocalPath));
            Assert.Null(System.Windows.Application.Current);
        }

        [Fact]
        public void ImportedSettingsAreShownOnceAndKeptByApply()
        {
            int layers = UgoEquipSettingsViewModel.Current.Layers.Count;
            XmlConfigWorker.Import(_otherSettings);
            ReadTabsAgain();

            // Importing does not add layers to the equipment tab; the count stays the same.
            Assert.Equal(layers, UgoEquipSettingsViewModel.Current.Layers.Count);
            Assert.Equal(2, Layer("RC-EQUIP").Color);
            Assert.Equal("RC-CABLE", DocsSettingsViewModel.Current.SelectedFrameLayer.Name);
            _main.ApplyCommand.Execute();
            Assert.Equal("RC-CABLE", Local("TABLES", "Рамки").Value);
            Assert.Equal("2", Local("LAYERS", "RC-EQUIP").Element("Color").Value);
        }

        [Fact]
        public void ResetBringsBackTheProgramSettings()
        {
            // The original color is kept so the reset can be compared against it after Apply has
            // saved color + 1.
            int color = Layer("RC-EQUIP").Color;
            Layer("RC-EQUIP").Color = color + 1;
            _main.ApplyCommand.Execute();

            XmlConfigWorker.SetDefault();
            ReadTabsAgain();
            Assert.Equal(color, Layer("RC-EQUIP").Color);
            // After the reset the equipment tab and the layers tab list the same number of layers.
            Assert.Equal(UgoEquipSettingsViewModel.Current.Layers.Count, LayersSettingsViewModel.Current.Layers.Count);
            _main.ApplyCommand.Execute();
            // Applying default values leaves no RC-EQUIP entry in the local file.
            Assert.Null(Local("LAYERS", "RC-EQUIP"));
        }
    }
}
