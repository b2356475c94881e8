/*
 * Each test makes its own two-floor TestProject in the host, disposed by its using block. It then
 * builds the view model of one typical-floor job (floor creation or copy, area selection for a
 * table, riser editing), sets properties and runs commands as the window would. The checks cover
 * the lists offered, the validation errors and the Result string handed back. Within a test the
 * order of steps matters, because validation and Result are produced by the commands that run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using FENDEVEL_FLOOR_MANAGER.wpf.ViewModels;
using Xunit;

namespace FENDEVEL_FLOOR_MANAGER.Tests
{
    // The view models of the WPF jobs (their windows do not run under Mono), on the two-floor project in the host.
    public class ViewModelTests
    {
        static TypicalFloorViewModel FloorVm()
        {
            // PrevBuildingName is static, so it is set before each construction to make the new
            // view model start on the project's building, whatever an earlier test left there.
            TypicalFloorViewModel.PrevBuildingName = TestProject.Building;
            return new TypicalFloorViewModel();
        }

        [Fact]
        public void ShowTypicalFloorWindowAddsAFloorOnAFreeNumber()
        {
            using (new TestProject())
            {
                var vm = FloorVm();
                Assert.Equal(new[] { TestProject.Building }, vm.BuildingNames);
                Assert.True(vm.CopyActionIsEnabled);
                // Range(-3, 74) yields floors -3 through 70. Floors 1 and 2 already exist in
                // Здание 1, so they are not offered.
                Assert.Equal(Enumerable.Range(-3, 74).Except(new[] { 1, 2 }), vm.FloorNumbers);
                Assert.Equal(0, vm.CurrentFloorNumber.Value);
                Assert.True(vm.FloorHeight.HasErrors); // the "0" preset is below 2.5 m

                vm.CurrentFloorNumber.Value = 3;
                vm.FloorHeight.Value = "3,5";
                vm.OkCommand.Execute(null);
                // The ##-separated Result holds the building, an empty area, floor 3 and the
                // height 3,5 written as 3.5.
                Assert.Equal("Здание 1####3##3.5############0##2", vm.Result);
            }
        }

        [Fact]
        public void ShowTypicalFloorWindowCopiesTheBaseFloorOfAnAreaOntoTheCheckedFloors()
        {
            using (new TestProject())
            {
                var vm = FloorVm();
                vm.IsCopyFloorActionChecked.Value = true;
                Assert.Equal(new[] { TestProject.Area }, vm.TypicalAreaNames);
                Assert.True(vm.CreateTypicFloorTooltipIsVisible); // no floor without an area to start a new one
                // In copy mode only existing floors 1 and 2 are offered as the base floor, and the
                // first of them is preselected.
                Assert.Equal(new[] { 1, 2 }, vm.FloorNumbers);
                Assert.Equal(1, vm.CurrentFloorNumber.Value);
                // The masks and the height come from the floor rectangle's text
                // "…##3##1.1##S##S##" in the drawing.
                Assert.Equal(("1.1", "S", "S", "", "3"), (vm.NoaddressNamePrefix.Value, vm.NoaddressNameSuffix.Value,
                    vm.LinesNamePrefix.Value, vm.LinesNameSuffix.Value, vm.FloorHeight.Value));
                Assert.False(vm.FloorHeight.IsEnabled);
                Assert.DoesNotContain(vm.TypicalFloorsNumbers, x => x.Number == "1" || x.Number == "2");
                vm.ValidateTypicalAreaNameCommand.Execute(); // the view's text-changed: the existing area is no new name
                Assert.False(vm.CurrentTypicalAreaName.HasErrors);

                vm.FloorNumberCheckedChangedCommand.Execute();
                // No target floor is checked yet, so the selection is an error.
                Assert.True(vm.SelectedFloorsError.HasErrors);
                foreach (var floor in vm.TypicalFloorsNumbers.Where(x => x.Number == "3" || x.Number == "5"))
                    floor.IsChecked = true;
                vm.FloorNumberCheckedChangedCommand.Execute();
                vm.OkCommand.Execute(null);
                // The checked target floors 3 and 5 are joined by a single # inside the
                // ##-separated Result.
                Assert.Equal("Здание 1##ТО##1##3##3#5##1.1##S##S####0##2", vm.Result);
            }
        }

        [Fact]
        public void NewBuildingGetsAFreeNameAndCannotBeCopied()
        {
            using (new TestProject())
            {
                var vm = FloorVm();
                vm.AddNewBuildingCommand.Execute();
                // The new building's generated name is listed before the existing building.
                Assert.Equal(new[] { "Новое здание1", TestProject.Building }, vm.BuildingNames);
                Assert.False(vm.CopyActionIsEnabled);
                Assert.True(vm.BuildingNamesEditable);
                Assert.False(vm.AddNewBuildingCommand.CanExecute(null));
                // The new building has no floors, so the whole range -3 through 70 is offered.
                Assert.Equal(Enumerable.Range(-3, 74), vm.FloorNumbers);

                // "здание 1" differs from Здание 1 only in case, yet it is rejected as an existing
                // name.
                vm.NewBuildingName = "здание 1";
                vm.ValidateBuildingNameCommand.Execute();
                Assert.Contains("уже существует", vm.CurrentBuildingName.ErrorMessage);
                vm.NewBuildingName = "Корпус#2";
                vm.ValidateBuildingNameCommand.Execute();
                // A name containing # is kept in the list but flagged, since # separates the
                // fields of the Result.
                Assert.Equal("Корпус#2", vm.BuildingNames[0]);
                Assert.Contains("символ #", vm.CurrentBuildingName.ErrorMessage);
            }
        }

        /// <summary>
        /// The cases show that a lowercase s counts as the mask symbol, that an S may sit in either
        /// the prefix or the suffix, and that a blank prefix is an error.
        /// </summary>
        [Theory]
        [InlineData("1.1", "S", "")]
        [InlineData("s.1", "", "")]
        [InlineData("1.1", "", "не указан символ")]
        [InlineData("S.1", "S", "более одного раза")]
        [InlineData(" ", "", "не могут быть пустыми")]
        public void AMaskHoldsExactlyOneS(string prefix, string suffix, string error)
        {
            using (new TestProject())
            {
                var vm = FloorVm();
                vm.IsCopyFloorActionChecked.Value = true;
                vm.NoaddressNamePrefix.Value = "S.S"; // an error left by an earlier value goes with it
                vm.NoaddressNameSuffix.Value = suffix;
                vm.NoaddressNamePrefix.Value = prefix;
                vm.LinesNameSuffix.Value = suffix;
                vm.LinesNamePrefix.Value = prefix;
                // The errors are read from the suffix fields of both the no-address and the line
                // masks.
                foreach (var message in new[] { vm.NoaddressNameSuffix.ErrorMessage, vm.LinesNameSuffix.ErrorMessage })
                    if (error == "") Assert.Equal("", message);
                    else Assert.Contains(error, message);
            }
        }

        [Fact]
        public void ShowFloorsSelectionWindowChoosesTheUnitsOfTheAreaFloors()
        {
            using (var p = new TestProject())
            {
                var vm = new TypicalAreaViewModel();
                vm.Initialize(null);
                Assert.False(vm.NoTypAreas);
                Assert.Equal((TestProject.Building, TestProject.Area), (vm.CurrentBuildingName, vm.CurrentTypicalAreaName));
                Assert.Equal(new[] { "1", "2" }, vm.FloorNumbers.Select(x => x.Number));
                Assert.Equal(new[] { "1" }, vm.UnitCupboardNames.Select(x => x.Number));

                vm.CreateTableCommand.Execute(null);
                // Result is the building, then "||", then each unit's handle with its "#number"
                // part cut off, joined by #.
                Assert.Equal(TestProject.Building + "||" + string.Join("#", p.Units.Select(x => x.Split('#')[0])), vm.Result);
            }
        }

        [Fact]
        public void ATableNeedsACheckedFloorAndUnit()
        {
            using (new TestProject())
            {
                var vm = new TypicalAreaViewModel();
                vm.Initialize(null);
                // Unchecking everything and then running the selection-changed command leaves no
                // floor and no unit checked, so creating a table only shows both errors and
                // returns "exit".
                vm.SelectedAllUncheckedCommand.Execute();
                vm.FloorNumbersSelectionChangedCommand.Execute();
                vm.CreateTableCommand.Execute(null);
                Assert.Equal((Visibility.Visible, Visibility.Visible), (vm.FloorNumbersErrorVisibility, vm.UnitCupboardNamesErrorVisibility));
                Assert.Equal("exit", vm.Result);
            }
        }

        [Fact]
        public void ShowTypicAreaEditingWindowWritesTheChangedRiserHeight()
        {
            using (var p = new TestProject())
            {
                // A riser record copied from the installed fittings catalogue is given handle A0#1
                // on drawing 1 and saved to the project before the view model reads it.
                var fittings = XDocument.Load(p.DbPath("db_proj_fittings.xml"));
                var riser = new XElement(XDocument.Load(Path.Combine(TestProject.InstallDir, "_RCL", "db_fittings.xml")).Root
                    .Elements("Equipment").First(x => (string)x.Attribute("type") == "riser"));
                riser.SetAttributeValue("handle", "A0#1");
                riser.SetAttributeValue("dwgId", "1");
                riser.SetAttributeValue("id", "С1");
                fittings.Root.Add(riser);
                fittings.Save(p.DbPath("db_proj_fittings.xml"));

                var vm = new TypicalAreaEditingViewModel();
                vm.Initialize(TestProject.Building + "$$A0#1##2##Вверх##Вниз", true);
                var row = Assert.Single(vm.Risers);
                Assert.Equal(("2", "С 1 этажа", "На 3 этаж", "Стояк снизу вверх"), (row.FloorNum, row.LowerLeadText, row.TopLeadText, row.RiserBrand));

                // The height typed as "2,5" is saved as 2.5 in the distance attribute of the
                // riser, the only record that has one.
                row.RisHeight = "2,5";
                vm.EditCommand.Execute(null);
                Assert.Equal("2.5", Assert.Single(p.Attrs("db_proj_fittings.xml", "Equipment", "distance").Where(x => x != null)));
                Assert.Equal("A0#1##С1##На 3 этаж##С 1 этажа####Стояк снизу вверх", vm.Result);
            }
        }
    }
}
