/*
 * Drives the CablesEdit dialog through the host and checks what the command returns, the defaults
 * saved in settings, the line database and the cable library. Segments lists two lines separated
 * by "||". The last field of each line is the cable id, as the assertions show it change to the
 * chosen cable's id.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace DALVORIX.Tests
{
    public class CablesEditTests
    {
        private const string Segments = "(CablesEdit \"noaddress##ls1##НШС1##1||notif_sound##ls2##ЛО1##2\")\n";
        private const string Cable1 = "КПСнг(А)-FRLS Производитель 1x2x0,75";

        /// <summary>
        /// Single fails if the line is missing from the grid or appears twice.
        /// </summary>
        private static DataGridViewRow Row(Form f, string lsName) =>
            f.Find<DataGridView>("dgvLsList").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["LsName"].Value == lsName);

        [Fact]
        public void EditingACableAndMarkingReturnsThemAndKeepsTheDefaultsAndPriority()
        {
            using (var p = new TestProject())
            {
                // Dialogs.Run plays the step on the dialog the command opens; output is whatever
                // Host.Run returns once the dialog closes.
                string output = Dialogs.Run(() => p.Host.Run(Segments), f =>
                {
                    var row = Row(f, "ls2");
                    // Only rows marked IsSelect are returned by the command.
                    row.Cells["IsSelect"].Value = true;
                    row.Cells["UserLsName"].Value = "ЛО5";
                    row.Cells["CbCableDescription"].Value = Cable1;
                    f.Press("btnExecute");
                });

                // Cable1 has library id 1, so ls2 comes back as ЛО5 with cable 1.
                Assert.Contains("\"2###3###notif_sound##ls2##ЛО5##1\"", output);
                // The chosen cable is also stored as the default for notif_sound, at index 3 of
                // that settings entry.
                Assert.Equal("1", XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines)["notif_sound"][3]);
                // A name typed by hand is flagged in the database as taking priority over the
                // generated one.
                Assert.Equal("true", (string)p.Db("db_proj_ls.xml", "CommunicLine").Single(x => (string)x.Attribute("lsName") == "ls2").Attribute("isPriorUserLsName"));
            }
        }

        [Fact]
        public void ANewCableIsAddedSecondInTheLibraryAndCanBeChosenAtOnce()
        {
            using (var p = new TestProject())
            {
                // Three steps: the main dialog opens the add-cable form, that form is filled and
                // confirmed, and then the main dialog picks the new cable.
                string output = Dialogs.Run(() => p.Host.Run(Segments),
                    f => f.Press("btnAddNewCable"),
                    f =>
                    {
                        f.Find<TextBox>("tbBrand").Text = "КСПВ";
                        f.Find<TextBox>("tbManufacturer").Text = "Завод";
                        f.Find<TextBox>("tbCoresCount").Text = "4";
                        f.Find<TextBox>("tbCrossSectionCore").Text = "0,5";
                        f.Press("btnExecute");
                    },
                    f =>
                    {
                        var row = Row(f, "ls2");
                        row.Cells["IsSelect"].Value = true;
                        row.Cells["CbCableDescription"].Value = "КСПВ Завод 4x0,5";
                        f.Press("btnExecute");
                    });

                // The new cable was given id 3 and is returned for ls2.
                Assert.Contains("\"2###3###notif_sound##ls2##ЛО1##3\"", output);
                // The library lists the new cable second, after id 0 and before the older ones.
                Assert.Equal(new[] { "0", "3", "1", "2" }, GenXmlHelper.GetCablesLibrary().Select(x => x.Id));
            }
        }

        [Fact]
        public void RenamingToANameOfTheDatabaseIsRefusedAndDoubleClickActsOnTheClickedRow()
        {
            using (var p = new TestProject())
            {
                object[] seen = null;
                string output = Dialogs.Run(() => p.Host.Run(Segments),
                    f =>
                    {
                        // Editing the name through the editing control makes the grid validate it
                        // on EndEdit. Because the name is already in the database, a message box
                        // opens, which the next step closes.
                        var grid = f.Find<DataGridView>("dgvLsList");
                        grid.CurrentCell = Row(f, "ls1").Cells["UserLsName"];
                        grid.BeginEdit(false);
                        grid.EditingControl.Text = "НШС7"; // the name of ls3, a line not in the dialog
                        grid.EndEdit();
                    },
                    box => box.Close(),
                    f =>
                    {
                        var grid = f.Find<DataGridView>("dgvLsList");
                        // OnCellDoubleClick is protected, so it is called through reflection,
                        // twice, on ls2's LsType cell.
                        var doubleClick = typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                        grid.CurrentCell = Row(f, "ls2").Cells["LsType"];
                        for (int i = 0; i < 2; i++)
                            doubleClick.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex) });
                        seen = new object[] { Row(f, "ls1").Cells["UserLsName"].Value, Row(f, "ls1").Cells["UserLsName"].ReadOnly, Row(f, "ls2").Cells["UserLsName"].ReadOnly };
                        f.Press("btnCancel");
                    });

                // The refused name is reverted to НШС1 and ls1's cell stays editable, while after
                // the two double-clicks only ls2's name cell is read-only.
                Assert.Equal(new object[] { "НШС1", false, true }, seen);
                // Cancelling makes the command answer "exit".
                Assert.Contains("\"exit\"", output);
            }
        }
    }
}
