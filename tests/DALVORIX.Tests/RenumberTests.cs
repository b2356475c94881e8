/*
 * Renumbers stand-alone sounders through RenumberMainWindowViewModel and checks the position names
 * written to the equipment database and the final status.
 */
using System.Collections.Generic;
using System.Linq;
using DALVORIX.Models;
using DALVORIX.ViewModels;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using Xunit;

namespace DALVORIX.Tests
{
    public class RenumberTests
    {
        [Fact]
        public void StandAloneDevicesTakeTheFirstFreeNumbersInDrawingOrder()
        {
            using (var p = new TestProject())
            {
                // Reads the two sounders from the project database by their handles.
                var sounders = GenXmlHelper.GetEquipments(new List<SearchCondit> { new SearchCondit("handle", new List<string> { p.H["НА5"], p.H["НА9"] }, true, false, true) })
                    .OfType<BaseNamedEquipment>().ToList();
                var vm = new RenumberMainWindowViewModel();
                // They are wrapped in one AutonomTabItem under an "autonom" line, which makes them
                // selected for renumbering.
                vm.Initialize(new List<BaseTabItem> { new AutonomTabItem(sounders, new Ls("Автономные устройства (2 шт.)", string.Empty, "autonom")) }, false);
                Assert.True(vm.IsAnySelected);
                vm.RenumberLsCommand.Execute(null);

                // НА9, placed earlier in the drawing, becomes НА1 and НА5 becomes НА2.
                Assert.Equal(new[] { "НА1", "НА2" }, new[] { "НА9", "НА5" }.Select(x => (string)p.Equip(x).Attribute("positName")));
                Assert.Equal(Status.Ok, vm.StatBar.Status);
            }
        }
    }
}
