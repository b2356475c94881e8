using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using WELLATIA.Helpers;
using WELLATIA.Models;
using WELLATIA.ViewModels;
using WELLATIA.Views;
using Xunit;

namespace WELLATIA.Tests
{
    /// <summary>
    /// The backup-power calculator on the test project's library (sirens "Табло": 0.05 A on standby, 0.1 A
    /// in alarm; addressable 12 V supplies IP12-A: 1 A, 7 Ah, and IP12-A3: 3 A with boxes). Its windows
    /// are WPF: the tests set what their XAML sets (the view models) and drive the view models.
    /// </summary>
    public class IveprTests : IDisposable
    {
        private readonly TestProject _project = new TestProject();

        public IveprTests() => UserParamsSerializer.Load();

        public void Dispose() => _project.Dispose();

        /// <summary>A line of `count` sirens on supply IP12-A, as the calculator window makes it.</summary>
        private static IveprItemView Line(int count, string key = "П1_П1_power12")
        {
            var siren = IveprHelper.GetLowVoltageEquipList().Single(x => x.Article == "SIR-01");
            var self = new DeviceViewModel { IsNew = false, Name = IveprHelper.IveprSelfConsumptionNameString, IsCountEditable = false };
            var vm = new IveprItemViewModel { ParamsSerializeKey = key };
            vm.Initialize(new Ivepr { Article = "IP12-A", Brand = "G1", Handle = "1A#1" },
                new List<DeviceViewModel> { IveprHelper.GetDeviceByData(siren, count, UserParamsSerializer.Current.MainParams), self });
            return new IveprItemView { DataContext = vm };
        }

        [Fact]
        public void SupplyAndBatteryBoxAreChosenForTheLoad()
        {
            var vm = (IveprItemViewModel)Line(10).DataContext;
            vm.CurrentReserveValue = "20";
            vm.TimeReserveValue = "25";
            vm.OnUpdateAllValues();
            // Sirens: 10·(0.05·1.2·24 + 0.1·1.2·1)·1.25 = 19.5 Ah; the addressable supply's own 0.07 A:
            // (0.07·1.2·24 + 0.07·1.2)·1.25 = 2.625 Ah. Alarm: 10·0.1·1.2 + 0.07·1.2 = 1.284 A > 1 A, so
            // IP12-A3; 22.125 - 7 = 15.125 Ah more: one 24 Ah box, 31 Ah in all, 8.875 Ah to spare.
            Assert.Equal("1.284", vm.ResultAlarmCurrent);
            Assert.Equal("22.125", vm.ResultTotalCurrent);
            Assert.Equal("IP12-A3", vm.SuggestedIvepr.Article);
            Assert.Equal(new[] { "БР12 2х12 24 1", "Суммарная ёмкость АКБ в ИВЭПР и БР, Ач 31 0", "Запас, Ач 8.875 0" },
                vm.Brs.Select(x => x.Name + " " + x.C + " " + x.Count));
        }

        [Theory]
        [InlineData(0.5, 5, IveprType.Addr12, "IP12-A", "")]
        [InlineData(2, 21, IveprType.Addr12, "IP12-A3", "БР12 2х12 с АКБ 2х7=1")]
        [InlineData(2, 127, IveprType.Addr12, "IP12-A3", "БР12 2х40 с АКБ 2х26=1 БР12 2х40=1")]
        [InlineData(2, 67, IveprType.Addr12, "IP12-A3", "БР12 2х40=1")]
        [InlineData(1, 58, IveprType.Noaddr24, "IP24", "БР24 2х12 с АКБ 2х7=2 БР24 2х12=1")]
        [InlineData(4, 5, IveprType.Addr12, null, null)]
        public void BoxesFillTheCapacityGapInBands(double current, double capacity, IveprType type, string article, string boxes)
        {
            var row = IveprHelper.CalculatePossibleIvepr(current, capacity, type);
            Assert.Equal(article, row?.Article);
            Assert.Equal(boxes, row == null ? null : string.Join(" ", row.Brs.Where(x => x.Value != 0).Select(x => x.Key + "=" + x.Value)));
        }

        [Fact]
        public void ExportIveprAcadReturnsTheRowsAndSupplyAsEdited()
        {
            new System.Windows.Application();
            Assert.Equal("nil\n", _project.Host.Run("(ExportIveprAcad)\n"));
            _project.Host.Run("(ShowIveprCalcWindow)\n");
            var window = System.Windows.Application.Current.Windows.OfType<IveprCalcWindow>().Single();
            var vm = new IveprCalcViewModel();
            window.DataContext = vm;
            var line = Line(10);
            vm.IveprItemViews.Add(line);
            Assert.Equal("(\"ivepr-acad-export\" ((\"ИВЭПР 12/1 адр\") (\"Табло\" \"0.05\" \"0.1\" \"10\" \"0.5\" \"1\" \"13\") " +
                         "(\"Собственное потребление ИВЭПР от АКБ\" \"0.07\" \"0.07\" \"1\" \"0.07\" \"0.07\" \"1.75\")))\n",
                _project.Host.Run("(ExportIveprAcad)\n"));

            var item = (IveprItemViewModel)line.DataContext;
            item.DeleteDeviceCommand.Execute("SIR-01");
            item.SelectedDevice = "Табло";
            item.AddedDeviceCount = 2;
            item.AddDeviceCommand.Execute();
            item.IveprName = "ИВЭПР 12/3 адр";
            item.ReplaceIveprCommand.Execute();
            Assert.Equal("(\"ivepr-acad-export\" ((\"ИВЭПР 12/3 адр\") (\"Табло\" \"0.05\" \"0.1\" \"2\" \"0.1\" \"0.2\" \"2.6\") " +
                         "(\"Собственное потребление ИВЭПР от АКБ\" \"0.07\" \"0.07\" \"1\" \"0.07\" \"0.07\" \"1.75\")))\n",
                _project.Host.Run("(ExportIveprAcad)\n"));
        }

        [Fact]
        public void WordExportWritesTheTableAndClosingKeepsEachLinesParameters()
        {
            var vm = new IveprCalcViewModel { ExportPath = Path.Combine(_project.Dir, "Docs"), FileName = "IVEPR" };
            var line = Line(3);
            vm.IveprItemViews.Add(line);
            ((IveprItemViewModel)line.DataContext).TimeReserveValue = "25";
            Console.SetIn(new StringReader("No\n"));
            vm.ExportDocxCommand.Execute(null);
            using (var doc = WordprocessingDocument.Open(Path.Combine(_project.Dir, "Docs", "IVEPR.doc"), false))
            {
                var text = doc.MainDocumentPart.Document.Body.InnerText;
                Assert.Contains("24 ч. в дежурном режиме + 1 ч. в режиме тревоги", text);
                Assert.Contains("ИВЭПР 12/1 адр - 1 шт,", text);
                // Табло: 3 pcs, 0.05/0.15 A on standby, 0.1/0.3 A in alarm; supply's own 1.75 Ah
                Assert.Contains("Табло30.050.150.10.3", text);
                Assert.Contains("Собственное потребление ИВЭПР от АКБ, Ач1.75", text);
            }

            vm.CloseWindowCommand.Execute(null);
            UserParamsSerializer.Load();
            Assert.Equal("25", ((IveprItemViewModel)Line(3).DataContext).TimeReserveValue);
            Assert.Equal("0", ((IveprItemViewModel)Line(3, "П2_П2_power12").DataContext).TimeReserveValue);
        }
    }
}
