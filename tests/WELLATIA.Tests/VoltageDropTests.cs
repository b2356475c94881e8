using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using NPOI.XSSF.UserModel;
using WELLATIA.ViewModels;
using Xunit;

namespace WELLATIA.Tests
{
    /// <summary>
    /// (VoltageDropCalc "") picks the project's voice lines; the calculator window's view model (the
    /// window itself is WPF and does not run here) then calculates line РЛ1 of the test project.
    /// </summary>
    public class VoltageDropTests : IDisposable
    {
        private readonly TestProject _project = new TestProject();
        private readonly MainWindowViewModel _vm;

        public VoltageDropTests()
        {
            _project.Host.Run("(VoltageDropCalc \"\")\n");
            _vm = new MainWindowViewModel();
            _vm.OnFirstCalcDropVoltage();
        }

        public void Dispose() => _project.Dispose();

        private Models.Node Node(string handle) => NodesTableViewModel.LsNodes.Single(x => x.Id == handle);

        [Fact]
        public void TreeOfSpeakersGetsTerminalVoltagesWorkedByHand()
        {
            // Cable 1.5 mm², ρ 0.018, +10 %: a pair of cores is 2·0.018·1.1/1.5 = 0.0264 Ω per metre of
            // route, M–A 100 m = 2.64 Ω, A–B and A–C 50 m = 1.32 Ω. Speakers at 100 V: 10 W = 1000 Ω,
            // 20 W = 500 Ω. Load at A: 1000 ∥ (1000 + 1.32) ∥ (500 + 1.32) = 250.41 Ω;
            // UA = 100·250.41/(250.41 + 2.64) = 98.96 V; UB = UA·1000/1001.32 = 98.83 V;
            // UC = UA·500/501.32 = 98.70 V.
            Assert.Equal(new[] { "РЛ1" }, MainWindowViewModel.LsNamesDict.Values);
            Assert.Equal(98.96, Node(_project.SpeakerA).Voltage, 2);
            Assert.Equal(98.83, Node(_project.SpeakerB).Voltage, 2);
            Assert.Equal(98.70, Node(_project.SpeakerC).Voltage, 2);
            Assert.Equal(98.70, _vm.OutputVoltage);
            Assert.Equal(250.41, Node(_project.SpeakerA).Resistance, 2);
            // 90 dB (1 W, 1 m) + 10·lg(20·(98.70/100)²) = 102.90 dB
            Assert.Equal(102.90, Node(_project.SpeakerC).SoundPress1M, 2);
            Assert.Equal(Status.Ok, _vm.StatBar.Status);
        }

        [Fact]
        public void WeakestSpeakerOfEachPowerIsMarkedAndLowestPowerFirst()
        {
            // 10 W: B (farther from A's voltage) is the weaker; 20 W: only C. The lower power leads.
            Assert.Equal(Status.Rechecked, Node(_project.SpeakerB).Power.Status);
            Assert.Equal(Status.Unnecessary, Node(_project.SpeakerC).Power.Status);
            Assert.Equal(Status.Default, Node(_project.SpeakerA).Power.Status);
        }

        [Fact]
        public void SoundPressureBelowNoisePlusReserveIsAnError()
        {
            // 85 dB of noise + 15 dB: the 10 W speakers (99.9 dB) fall short, the 20 W one (102.9 dB) does not.
            _vm.BuildingNoiseType = MainWindowViewModel.BuildingNoiseDict.Keys.First(x => x.StartsWith("Метрополитен"));
            Assert.True(Node(_project.SpeakerA).SoundPressByDist.HasErrors);
            Assert.True(Node(_project.SpeakerB).SoundPressByDist.HasErrors);
            Assert.False(Node(_project.SpeakerC).SoundPressByDist.HasErrors);
            Assert.Equal(Status.Error, _vm.StatBar.Status);
            Assert.Contains("недостаточный уровень звукового давления", _vm.StatBar.Message);
        }

        [Fact]
        public void ExportWritesTheTableIntoProjectDocs()
        {
            Console.SetIn(new StringReader("OK\nNo\n"));    // the save dialog, then "open the folder?"
            _vm.ExportCommand.Execute();
            var file = Directory.GetFiles(GlobalNames.ProjectDocsDirectoryPath, "RC_SPL_RL1_*.xlsx").Single();
            using (var stream = File.OpenRead(file))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                var row = Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow).Single(x => x.GetCell(0).StringCellValue == "BA3");
                Assert.Equal(new[] { "BA3", "Sonar ГН-20", "20", "98.7", "102.9", "102.9", "55", "КПСнг(А)-FRLS Производитель 1x2x1,5" },
                    row.Cells.Select(x => x.StringCellValue));
            }
        }

        [Fact]
        public void SavingWritesPowerAndCableAndClosingKeepsTemperatureAndReserve()
        {
            Node(_project.SpeakerA).Power.Value = 5;
            Assert.True(_vm.HasUnsavedChanges);
            _vm.OnSaveLs();
            Assert.False(_vm.HasUnsavedChanges);
            _project.Host.Run("QSAVE\n");
            var equip = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));
            Assert.Equal("5", equip.Root.Elements().Single(x => (string)x.Attribute("handle") == _project.SpeakerA).Attribute("power").Value);

            _vm.CabTemper = 40;
            _vm.ReserveCabLength = 15;
            _vm.CancelCommand.Execute(null);
            Assert.True(File.Exists(GlobalNames.DropVoltageModuleStatePath));
            var reopened = new MainWindowViewModel();
            Assert.Equal(40, reopened.CabTemper);
            Assert.Equal(15, reopened.ReserveCabLength);
            // 0.018·(1 + 0.00393·20) = 0.019
            Assert.Equal(0.019, reopened.Resistivity);
        }
    }
}
