/*
 * Drives (StartCabling) through p.Run, whose handlers act on the form the call opens and on any
 * message box. It checks the string handed back: segment records joined by "||", or "exit" when
 * the dialog is cancelled or the connection is refused. The group window's view model is also
 * tested on its own. The first-free-port option is a static setting, so the test that changes it
 * restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CYDATRO.ViewModels;
using ModulesLibrary;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;
using static TestShared.ProjectFolder;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CYDATRO.Tests
{
    // (StartCabling) by argument count: none (short form), segments at a point, (variant, segments),
    // (variant, equipment handle, segments); variant 1 connects a cable, 2 routes cables from there.
    public class StartCablingTests
    {
        /// <summary>
        /// Segment records in the form the LISP side passes: line type, line name, user name and a
        /// number.
        /// </summary>
        const string Kl1 = "address##ШС1.1##КЛ1##1", Lo1 = "notif_sound##ЛО1##ЛО1##2";

        static string Users3 => (string)AcApp.GetSystemVariable("USERS3");

        [Fact]
        public void ShortFormGivesTheListedCablesAndRefusesAMarkingTheLineDatabaseHas()
        {
            using (var p = new TestProject())
            {
                string refused = null;
                var res = p.Run("(StartCabling)\n", f =>
                {
                    Click(f, "bnAddLsToList");
                    var grid = Find<DataGridView>(f, "dgvLsList");
                    grid.CurrentCell = grid.Rows[0].Cells["UserLsName"];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = "КЛ1";
                    grid.EndEdit();
                    // The value is read back after EndEdit: КЛ1 is already in the line database,
                    // so the edit is refused and the cell shows ШС1 again.
                    refused = (string)grid.Rows[0].Cells["UserLsName"].Value;
                    grid.CurrentCell = grid.Rows[0].Cells["CbCableDescription"];
                    grid.BeginEdit(true);
                    var brands = (ComboBox)grid.EditingControl;
                    brands.SelectedIndex = 2;
                    // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so
                    // the protected handler is invoked directly, as a user pick would do.
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(brands, new object[] { EventArgs.Empty });
                    grid.EndEdit();
                    Find<ComboBox>(f, "cbLsType").SelectedIndex = 1;
                    Click(f, "bnAddLsToList");
                    Click(f, "bnStartCabling");
                }, box => box.Close());

                Assert.Equal("ШС1", refused);
                // The picked brand index 2 becomes the fourth field of the first record, and it is
                // also stored at position 3 of the address entry in the comm-lines settings.
                Assert.Equal("\"address##ШС1##ШС1##2##0||interface_485##RS1##RS1##1##0\"\n", res);
                Assert.Equal("2", XmlConfigWorker.ReadArray("address", SettingsNames.SectionCommLines)[3]);
                Assert.Equal("\"exit\"\n", p.Run("(StartCabling)\n", f => Click(f, "btnCancel")));
            }
        }

        /// <summary>
        /// Both copies are the same record, so only one line is found; no dialog opens and no
        /// handler is given.
        /// </summary>
        [Fact]
        public void OneLineAtThePointIsTakenWithoutADialog()
        {
            using (var p = new TestProject())
                Assert.Equal("\"" + Kl1 + "\"\n", p.Run($"(StartCabling \"{Kl1}||{Kl1}\")\n"));
        }

        [Fact]
        public void GroupWindowGivesTheCheckedLinesOnce()
        {
            using (new TestProject())
            {
                var vm = new StartCablingGroupCabViewModel();
                vm.Initialize(new[] { Kl1, Lo1, Kl1 }.Select(x => new LsSegment(x)).ToList());
                // The duplicate КЛ1 is listed once, and OK stays disabled until a row is checked.
                Assert.Equal(new[] { "КЛ1", "ЛО1" }, vm.Cables.Select(x => x.UserLsName));
                Assert.False(vm.OkCommand.CanExecute(null));
                vm.Cables[1].IsChecked = true;
                vm.OkCommand.Execute(null);
                Assert.Equal(Lo1, vm.Result);
            }
        }

        [Fact]
        public void ConnectingToCablesAtAPointGivesThePickedLine()
        {
            using (var p = new TestProject())
            {
                var input = $"(StartCabling 1 \"{Kl1}||{Lo1}||{Kl1}\")\n";
                string[] items = null;
                var res = p.Run(input, f =>
                {
                    var names = Find<ComboBox>(f, "cbUserLsName");
                    items = names.Items.Cast<string>().ToArray();
                    names.SelectedIndex = 1;
                    Click(f, "bnConnectCables");
                });
                // Each user name appears once in the combo; picking index 1 returns the ЛО1
                // record, and the same call cancelled returns "exit".
                Assert.Equal(new[] { "КЛ1", "ЛО1" }, items);
                Assert.Equal("\"" + Lo1 + "\"\n", res);
                Assert.Equal("\"exit\"\n", p.Run(input, f => Click(f, "btnCancel")));
            }
        }

        [Fact]
        public void ConnectingToADeviceTakesAFreePortOrAPickedOneAndRefusesAPortBusyWithAnotherType()
        {
            using (var p = new TestProject())
            {
                var atPanel = $"\"{Kl1}||{Lo1}\"";
                // With the first-free-port option on, the panel gets the new line ШС1.2 on its
                // free port ШС2, and that port is recorded in USERS3.
                p.Run("(setvar \"USERS1\" \"address##ШС9##ШС9##1\")\n");
                Assert.Equal("\"address##ШС1.2##ШС1.2##0\"\n", p.Run($"(StartCabling 1 \"{p.H["ppk"]}\" {atPanel})\n"));
                Assert.Equal(p.H["ppk"] + "!!ШС2##ШС1.2", Users3);

                // Turned off so that the port dialog opens; finally puts true back for the tests
                // that follow.
                UserOptions.IsConnectoOnFirstFreePort = false;
                try
                {
                    var res = p.Run($"(StartCabling 1 \"{p.H["ppk"]}\" {atPanel})\n", f =>
                    {
                        var names = Find<ComboBox>(f, "cbUserLsName");
                        // The port already on КЛ1 is marked busy, and the free port offers the new
                        // line name.
                        Assert.Equal(new[] { "КЛ1 (занят)", "ШС1.2" }, names.Items.Cast<string>());
                        names.SelectedIndex = 1;
                        Click(f, "bnConnectCables");
                    });
                    Assert.Equal("\"address##ШС1.2##ШС1.2##0\"\n", res);
                }
                finally { UserOptions.IsConnectoOnFirstFreePort = true; }

                p.Run("(setvar \"USERS1\" \"power12##П1##П1##2\")\n");
                string caption = null;
                // With a power12 record in USERS1, connecting oz to ЛО1 is refused: a message box
                // with this caption appears and the call returns "exit".
                var busy = p.Run($"(StartCabling 1 \"{p.H["oz"]}\" \"{Lo1}\")\n", box => { caption = box.Text; box.Close(); });
                Assert.Equal("Ошибка подключения", caption);
                Assert.Equal("\"exit\"\n", busy);
            }
        }

        [Fact]
        public void RoutingFromADeviceGivesTheTickedPortsAndRecordsTheNewLinesOnThem()
        {
            using (var p = new TestProject())
            {
                var rows = new List<string>();
                var res = p.Run($"(StartCabling 2 \"{p.H["ppk"]}\" \"{Kl1}||{Lo1}\")\n", f =>
                {
                    var grid = Find<DataGridView>(f, "dgvPorts");
                    foreach (DataGridViewRow row in grid.Rows)
                        rows.Add(row.Cells["PortName"].Value + " " + row.Cells["UserLsName"].Value);
                    // Rows 1 and 2 are the ports ШС2 and RS-485; only these ticked rows come back,
                    // and USERS3 records both in one device record joined by "||".
                    grid.Rows[1].Cells["IsSelected"].Value = true;
                    grid.Rows[2].Cells["IsSelected"].Value = true;
                    Click(f, "bnStartCabling");
                });
                Assert.Equal(new[] { "ШС1 КЛ1", "ШС2 ШС1.2", "RS-485 RS1", "Питание П1" }, rows);
                Assert.Equal("\"address##ШС1.2##ШС1.2##1##0||interface_485##RS1##RS1##1##0\"\n", res);
                Assert.Equal(p.H["ppk"] + "!!ШС2##ШС1.2||RS-485##RS1", Users3);
            }
        }
    }
}
