/*
 * Tests the backup-power calculator in three ways: picking a supply and battery boxes for a load,
 * the LISP export of the rows, and the Word export. Each test builds a fresh project with the host
 * running, then loads the saved user parameters. Line assembles one calculator row the way the
 * window does. The tests then drive its view model directly or through host commands. The last
 * test closes the calculator and reloads the parameters to check what closing stored.
 */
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
    /// The backup-power calculator on the shipped library and supply table (sounder OZ-01 "ОПОП-З", 12 V: 0 A on
    /// standby, 0.02 A in alarm; Sonar unit SNR-01, 24 V: 0.3 A and 1.5 A; supplies IP12-N "ИВЭПР 12/2 2х7" and
    /// IP24-N "ИВЭПР 24/2 2х7": 2 A, 7 Ah, with boxes). Its windows are WPF: the tests set what their XAML sets
    /// (the view models) and drive the view models.
    /// </summary>
    public class IveprTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder and host,
        /// and Dispose stops the host and deletes the folder afterwards.
        /// </summary>
        private readonly TestProject _project = new TestProject();

        /// <summary>
        /// Line reads UserParamsSerializer.Current.MainParams, so the parameters must be loaded
        /// before any row is built.
        /// </summary>
        public IveprTests() => UserParamsSerializer.Load();

        public void Dispose() => _project.Dispose();

        /// <summary>A line of `count` devices of the article on the supply, as the calculator window makes it.</summary>
        private static IveprItemView Line(int count, string key = "П1_П1_power12", string article = "OZ-01", string supply = "IP12-N")
        {
            // Single throws if the article is missing from the low-voltage list or appears there
            // twice.
            var device = IveprHelper.GetLowVoltageEquipList().Single(x => x.Article == article);
            // The supply's own consumption goes after the device, which is why it is the last row
            // in both exports below.
            var self = new DeviceViewModel { IsNew = false, Name = IveprHelper.IveprSelfConsumptionNameString, IsCountEditable = false };
            // The key selects which saved parameters the row uses; the last test shows that two
            // keys keep separate values.
            var vm = new IveprItemViewModel { ParamsSerializeKey = key };
            vm.Initialize(new Ivepr { Article = supply, Brand = "G1", Handle = "1A#1" },
                new List<DeviceViewModel> { IveprHelper.GetDeviceByData(device, count, UserParamsSerializer.Current.MainParams), self });
            return new IveprItemView { DataContext = vm };
        }

        [Fact]
        public void SupplyAndBatteryBoxAreChosenForTheLoad()
        {
            // Both reserves are percentages: 20 % on current gives the 1.2 factor and 25 % on time
            // the 1.25 in the sums below.
            var vm = (IveprItemViewModel)Line(1, article: "SNR-01", supply: "IP24-N").DataContext;
            vm.CurrentReserveValue = "20";
            vm.TimeReserveValue = "25";
            vm.OnUpdateAllValues();
            // Sonar unit: (0.3·1.2·24 + 1.5·1.2·1)·1.25 = 13.05 Ah; the supply's own 0.04 A:
            // (0.04·1.2·24 + 0.04·1.2)·1.25 = 1.5 Ah. Alarm: 1.5·1.2 + 0.04·1.2 = 1.848 A <= 2 A, so IP24-N;
            // 14.55 - 7 = 7.55 Ah more: one 24 Ah box, 31 Ah in all, 16.45 Ah to spare.
            Assert.Equal("1.848", vm.ResultAlarmCurrent);
            Assert.Equal("14.55", vm.ResultTotalCurrent);
            Assert.Equal("IP24-N", vm.SuggestedIvepr.Article);
            Assert.Equal(new[] { "БР24 2х12 24 1", "Суммарная ёмкость АКБ в ИВЭПР и БР, Ач 31 0", "Запас, Ач 16.45 0" },
                vm.Brs.Select(x => x.Name + " " + x.C + " " + x.Count));
        }

        /// <summary>
        /// Current is in A and capacity in Ah. The last row expects no supply at all, so the boxes
        /// are expected to be null too.
        /// </summary>
        [Theory]
        [InlineData(0.5, 5, IveprType.Addr12, "IP12-A", "")]
        [InlineData(2, 21, IveprType.Noaddr12, "IP12-N", "БР12 2х12 с АКБ 2х7=1")]
        [InlineData(2, 127, IveprType.Noaddr12, "IP12-N", "БР12 2х40 с АКБ 2х26=1 БР12 2х40=1")]
        [InlineData(2, 67, IveprType.Noaddr12, "IP12-N", "БР12 2х40=1")]
        [InlineData(1, 60, IveprType.Noaddr24, "IP24-N", "БР24 2х17=3 БР24 2х12 с АКБ 2х7=1")]
        [InlineData(1, 1, IveprType.Noaddr24, "IP24-N", "")]
        [InlineData(3, 5, IveprType.Noaddr12, null, null)]
        public void BoxesFillTheCapacityGapInBands(double current, double capacity, IveprType type, string article, string boxes)
        {
            var row = IveprHelper.CalculatePossibleIvepr(current, capacity, type);
            Assert.Equal(article, row?.Article);
            // Brs maps each box name to its count, and zero counts are dropped. At 1 A and 1 Ah
            // the supply's own 7 Ah is enough, so the expected string is empty.
            Assert.Equal(boxes, row == null ? null : string.Join(" ", row.Brs.Where(x => x.Value != 0).Select(x => x.Key + "=" + x.Value)));
        }

        [Fact]
        public void ExportIveprAcadReturnsTheRowsAndSupplyAsEdited()
        {
            // A WPF Application must exist before the host can open the calculator window, and
            // Application.Current.Windows is then used to find that window.
            new System.Windows.Application();
            // With no calculator window open, the export prints nil.
            Assert.Equal("nil\n", _project.Host.Run("(ExportIveprAcad)\n"));
            _project.Host.Run("(ShowIveprCalcWindow)\n");
            var window = System.Windows.Application.Current.Windows.OfType<IveprCalcWindow>().Single();
            // The second export returns this row, so the export must take its rows from the view
            // model set here.
            var vm = new IveprCalcViewModel();
            window.DataContext = vm;
            var line = Line(10);
            vm.IveprItemViews.Add(line);
            // Each row holds the name, the unit standby and alarm currents, the count, the total
            // currents and the last value. For ОПОП-З that is 10·0 = 0 and 10·0.02 = 0.2 A.
            Assert.Equal("(\"ivepr-acad-export\" ((\"ИВЭПР 12/2 2х7\") (\"ОПОП-З\" \"0\" \"0.02\" \"10\" \"0\" \"0.2\" \"0.2\") " +
                         "(\"Собственное потребление ИВЭПР от АКБ\" \"0.04\" \"0.04\" \"1\" \"0.04\" \"0.04\" \"1\")))\n",
                _project.Host.Run("(ExportIveprAcad)\n"));

            var item = (IveprItemViewModel)line.DataContext;
            // The device is removed by its article but added back by its name from the list.
            item.DeleteDeviceCommand.Execute("OZ-01");
            item.SelectedDevice = "Sonar МБ-30";
            item.AddedDeviceCount = 2;
            item.AddDeviceCommand.Execute();
            item.IveprName = "ИВЭПР 24/2 2х7";
            item.ReplaceIveprCommand.Execute();
            // The last value is the standby total times 24 h plus the alarm total times 1 h:
            // 0.6·24 + 3·1 = 17.4.
            Assert.Equal("(\"ivepr-acad-export\" ((\"ИВЭПР 24/2 2х7\") (\"Sonar МБ-30\" \"0.3\" \"1.5\" \"2\" \"0.6\" \"3\" \"17.4\") " +
                         "(\"Собственное потребление ИВЭПР от АКБ\" \"0.04\" \"0.04\" \"1\" \"0.04\" \"0.04\" \"1\")))\n",
                _project.Host.Run("(ExportIveprAcad)\n"));
        }

        [Fact]
        public void WordExportWritesTheTableAndClosingKeepsEachLinesParameters()
        {
            var vm = new IveprCalcViewModel { ExportPath = Path.Combine(_project.Dir, "Docs"), FileName = "IVEPR" };
            var line = Line(3);
            vm.IveprItemViews.Add(line);
            ((IveprItemViewModel)line.DataContext).TimeReserveValue = "25";
            // The export reads its question's answer from the console, and "No" lets it go on
            // without waiting.
            Console.SetIn(new StringReader("No\n"));
            vm.ExportDocxCommand.Execute(null);
            using (var doc = WordprocessingDocument.Open(Path.Combine(_project.Dir, "Docs", "IVEPR.doc"), false))
            {
                var text = doc.MainDocumentPart.Document.Body.InnerText;
                Assert.Contains("24 ч. в дежурном режиме + 1 ч. в режиме тревоги", text);
                Assert.Contains("Источник питания 12 В - 1 шт,", text);
                // ОПОП-З: 3 pcs, 0/0 A on standby, 0.02/0.06 A in alarm; supply's own 1 Ah
                Assert.Contains("ОПОП-З3000.020.06", text);
                // The supply's own need is 0.04·24 + 0.04·1 = 1 Ah.
                Assert.Contains("Собственное потребление ИВЭПР от АКБ, Ач1", text);
            }

            // Closing stores each row's parameters under its key. After reloading, key
            // П1_П1_power12 brings back 25, while a key never saved gets "0".
            vm.CloseWindowCommand.Execute(null);
            UserParamsSerializer.Load();
            Assert.Equal("25", ((IveprItemViewModel)Line(3).DataContext).TimeReserveValue);
            Assert.Equal("0", ((IveprItemViewModel)Line(3, "П2_П2_power12").DataContext).TimeReserveValue);
        }
    }
}
