/*
 * Shows the user's selected communication-line segments in a grid and lets them pick an action
 * (Edit or Remove) and a scope, then packs the choice into a SelectionInfo string that the caller
 * reads after the form closes. The constructor sorts the segments, loads the cable library and the
 * comm-lines settings section, and fills the grid through InitForm; row i always stands for
 * SelectedSegments[i]. The two combo-box handlers lock or unlock rows for each action and scope,
 * and the double-click and select-all handlers toggle the IsSelect checkboxes. BtnExecuteClick
 * builds the result and writes default cables back to the settings, while EditWindowFormClosing
 * sets "exit" on any other close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using ModulesLibrary.Names;

namespace DALVORIX.forms
{
    public partial class EditWindow : Form
    {
        /// <summary>
        /// Sorted in the constructor; grid rows are added in this order, so code that indexes
        /// SelectedSegments by row index depends on it.
        /// </summary>
        public List<LsSegment> SelectedSegments { get; set; }
        /// <summary>
        /// Same order as the items of each row's cable dropdown, so a dropdown item's index is used
        /// directly as an index here.
        /// </summary>
        private List<Cable> CablesLib { get; set; }
        /// <summary>
        /// Result read by the caller: "exit" when closed without OK, otherwise
        /// "action###area###records".
        /// </summary>
        public string SelectionInfo { get; set; }
        /// <summary>
        /// Filled only for Remove with the AllLs scope; holds the system names of the checked
        /// lines.
        /// </summary>
        public List<string> AllDelLsList = new List<string>();
        
        /// <summary>
        /// Maps an LS type key to its settings values: [0] is the display name shown in the LsType
        /// column, and [3] is compared with the chosen cable id as the type's stored cable.
        /// </summary>
        private readonly Dictionary<string, List<string>> _lsParamsCollection;
        /// <summary>
        /// Turns the action and scope captions into the numeric codes at the start of
        /// SelectionInfo.
        /// </summary>
        private readonly Dictionary<string, string> _variantNum = new Dictionary<string, string>();
        /// <summary>
        /// Name before the current UserLsName edit, restored when the edit is rejected.
        /// </summary>
        private string _oldUserLsName = "";
        /// <summary>
        /// Set only while OK closes the form, so the closing handler does not overwrite
        /// SelectionInfo.
        /// </summary>
        private bool _isEditClose;

        /// <param name="selectedSegments">Участки которые выбрал пользователь (Могут быть не полными или полностью между устаройствами или многоуровневые)</param>
        public EditWindow(List<LsSegment> selectedSegments)
        {
            // Sorting happens before any row is built, so the grid order and the list order match.
            SelectedSegments = selectedSegments.SortByTypeAndSystemLsNum();

            // Controls must exist before InitForm fills them.
            InitializeComponent();

            // Edit maps to "2" and Remove to "1"; the scopes map to "1", "2" and "3", although
            // CurrentSegment is never offered in the scope combo.
            _variantNum.Add(ActionName.Edit, "2");
            _variantNum.Add(ActionName.Remove, "1");
            _variantNum.Add(ActionArea.CurrentSegment, "1");
            _variantNum.Add(ActionArea.SegmentBetWeenEquip, "2");
            _variantNum.Add(ActionArea.AllLs, "3");
            
            CablesLib = GenXmlHelper.GetCablesLibrary();

            // Must be loaded before InitForm, which looks up each segment's LsType here; a type
            // missing from the section throws KeyNotFoundException.
            _lsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            
            InitForm();
        }

        public void InitForm()
        {
            // Clears and prepares the grid before rows are added.
            Utils.InitDataGridView(dgvLsList);
            Dictionary<string, double> lsLengthList = new Dictionary<string, double>();
            if (UserOptions.IsCalcAndShowLsLengths)
            {
                lsLengthList = GenLsHelper.CalcLsLength(GlobalNames.LsDbFilePath, SelectedSegments.Select(x => x.LsName).ToList(), false);
            }
            else
            {
                // When lengths are hidden, the form and its minimum size both shrink by the
                // LsLength column width (80), so no empty space remains where the column was.
                MinimumSize = new Size(MinimumSize.Width - dgvLsList.Columns["LsLength"].Width, MinimumSize.Height);
                Size = new Size(Size.Width - dgvLsList.Columns["LsLength"].Width, Size.Height);
            }
            dgvLsList.Columns["LsLength"].Visible = UserOptions.IsCalcAndShowLsLengths;
            foreach (LsSegment segment in SelectedSegments)
            {
                var newRowNum = dgvLsList.Rows.Add();
                dgvLsList.Rows[newRowNum].Cells["UserLsName"].Value = segment.UserLsName;
                dgvLsList.Rows[newRowNum].Cells["LsName"].Value = segment.LsName;
                // The grid shows the type's display name; the type key is recovered later by
                // matching this text against element [0].
                dgvLsList.Rows[newRowNum].Cells["LsType"].Value = _lsParamsCollection[segment.LsType][0];
                if (UserOptions.IsCalcAndShowLsLengths && lsLengthList.ContainsKey(segment.LsName))
                {
                    // Lengths are divided by 1000 and rounded to one decimal for the metres
                    // column, e.g. 12345 becomes 12.3.
                    dgvLsList.Rows[newRowNum].Cells["LsLength"].Value = Math.Round(lsLengthList[segment.LsName] / 1000, 1);
                }
                // Each row gets its own copy of the full cable list, added in CablesLib order, and
                // starts on the segment's current cable.
                if (dgvLsList.Rows[newRowNum].Cells["CbCableDescription"] is DataGridViewComboBoxCell cell)
                {
                    foreach (Cable cable in CablesLib)
                    {
                        cell.Items.Add(cable.FullBrand);
                    }

                    cell.Value = segment.Cable.FullBrand;
                }

                // The read-only text copy is shown in place of the dropdown when Remove is
                // selected.
                dgvLsList.Rows[newRowNum].Cells["TbCableDescription"].Value = segment.Cable.FullBrand;
                if (dgvLsList.Rows[newRowNum].Cells["IsSelect"] is DataGridViewCheckBoxCell checkBoxCell)
                {
                    // A row is pre-checked only when exactly one segment was selected; with
                    // several, the user has to choose.
                    checkBoxCell.Value = SelectedSegments.Count == 1;
                }
            }

            cbActionName.Items.Add(ActionName.Edit);
            cbActionName.Items.Add(ActionName.Remove);
            // Setting SelectedItem fires CbActionNameSelectedIndexChanged; the scope is still
            // empty then, so the scope logic returns early.
            cbActionName.SelectedItem = ActionName.Edit;

            cbActionArea.Items.Add(ActionArea.SegmentBetWeenEquip);
            cbActionArea.Items.Add(ActionArea.AllLs);
            // This fires the scope handler with both combos set, applying the AllLs state to the
            // rows.
            cbActionArea.SelectedItem = ActionArea.AllLs;


            var ttAddNewCable = new ToolTip
            {
                AutoPopDelay = 5000,
                InitialDelay = 1000,
                ReshowDelay = 500,
                ShowAlways = true
            };
            ttAddNewCable.SetToolTip(btnAddNewCable, "Добавить новую марку кабеля в БД");

        }

        /// <summary>
        /// Columns 5 and 6 are CbCableDescription and TbCableDescription, by the order in which the
        /// columns were added.
        /// </summary>
        private void CbActionNameSelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbActionName.SelectedItem != null)
            {
                if (cbActionName.SelectedItem.ToString() == ActionName.Edit)
                {
                    dgvLsList.Columns[5].Visible = true;
                    dgvLsList.Columns[6].Visible = false;
                }
                else
                {
                    dgvLsList.Columns[5].Visible = false;
                    dgvLsList.Columns[6].Visible = true;
                    for (int i = 0; i < dgvLsList.RowCount; i++)
                    {
                        // On Remove, any unsaved dropdown change is thrown away by resetting each
                        // row to its segment's original cable; this relies on row i matching
                        // SelectedSegments[i].
                        dgvLsList.Rows[i].Cells["CbCableDescription"].Value = SelectedSegments[i].Cable.FullBrand;
                    }
                }
            }

            // Row locking depends on both combos, so it is reapplied whenever the action changes.
            CbActionAreaSelectedIndexChanged();
        }
        private void CbActionAreaSelectedIndexChanged(object sender, EventArgs e)
        {
            CbActionAreaSelectedIndexChanged();
        }

        /// <summary>
        /// Shared logic for both combo events; it does nothing until both combos have a selection.
        /// </summary>
        private void CbActionAreaSelectedIndexChanged()
        {
            if (cbActionName.SelectedItem == null || cbActionArea.SelectedItem == null)
            {
                return;
            }
            if (cbActionName.SelectedItem.ToString() == ActionName.Edit)
            {
                if (cbActionArea.SelectedItem.ToString() == ActionArea.SegmentBetWeenEquip)
                {
                    foreach (DataGridViewRow row in dgvLsList.Rows)
                    {
                        // Recovers the type key from the displayed name; with no match, Key is
                        // null and the row is left editable.
                        var lsTypeInfo = _lsParamsCollection.FirstOrDefault(x => x.Value[0] == (string)row.Cells["LsType"].Value);
                        var key = lsTypeInfo.Key;
                        // For these six types the cable cannot be changed between devices: the row
                        // is unchecked, made read-only, greyed and reset to its original cable.
                        if (key == "address" || key == "interface_485" || key == "interface_eth" || key == "interface_wiegand" || key == "interface_usb" || key == "interface_modbus")
                        {
                            row.Cells["IsSelect"].Value = false;
                            row.ReadOnly = true;
                            row.DefaultCellStyle.BackColor = Color.LightGray;
                            row.Cells["CbCableDescription"].Value = SelectedSegments[row.Index].Cable.FullBrand;
                        }
                        dgvLsList.Columns["UserLsName"].ReadOnly = true;
                    }
                }
                else if (cbActionArea.SelectedItem.ToString() == ActionArea.AllLs)
                {
                    // The AllLs scope undoes the SegmentBetWeenEquip lock; only greyed rows are
                    // turned white again, so other colours are kept.
                    foreach (DataGridViewRow dataGridViewRow in dgvLsList.Rows)
                    {
                        dataGridViewRow.ReadOnly = false;
                        if (dataGridViewRow.DefaultCellStyle.BackColor == Color.LightGray)
                        {
                            dataGridViewRow.DefaultCellStyle.BackColor = Color.White;
                        }
                    }
                    dgvLsList.Columns["UserLsName"].ReadOnly = false;
                }
            }
            else if (cbActionName.SelectedItem.ToString() == ActionName.Remove)
            {
                // Remove unlocks every row as well but keeps names read-only, since a removal does
                // not rename anything.
                foreach (DataGridViewRow dataGridViewRow in dgvLsList.Rows)
                {
                    dataGridViewRow.ReadOnly = false;
                    if (dataGridViewRow.DefaultCellStyle.BackColor == Color.LightGray)
                    {
                        dataGridViewRow.DefaultCellStyle.BackColor = Color.White;
                    }
                }
                dgvLsList.Columns["UserLsName"].ReadOnly = true;
            }
        }

        /// <summary>
        /// Cancel, the window's close box and Escape (CancelButton) all end here with _isEditClose
        /// false, so the caller sees "exit".
        /// </summary>
        private void EditWindowFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_isEditClose)
            {
                SelectionInfo = "exit";
            }
        }

        private void BtnExecuteClick(object sender, EventArgs e)
        {
            // EditedFormattedValue also counts a checkbox that was just clicked and not yet
            // committed to the cell.
            bool isAnySelected = dgvLsList.Rows.Cast<DataGridViewRow>().Any(row => (bool)row.Cells["IsSelect"].EditedFormattedValue);
            if (!isAnySelected)
            {
                MessageBox.Show("Не выбран ни один из кабелей!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            AllDelLsList.Clear();
            string listString = "";
            // The id returned here is used below to keep only segments whose DwgId matches it.
            string currentDrawingId = DwgHelper.GetDwgId("");
            for (int i = 0; i < dgvLsList.Rows.Count; i++)
            {
                DataGridViewRow row = dgvLsList.Rows[i];
                if ((bool)row.Cells["IsSelect"].EditedFormattedValue)
                {
                    if (cbActionName.SelectedItem.ToString() == ActionName.Edit)
                    {
                        if (row.Cells["CbCableDescription"] is DataGridViewComboBoxCell cell)
                        {
                            string lsName = row.Cells["LsName"].Value.ToString();
                            string userLsName = row.Cells["UserLsName"].Value.ToString().Trim();
                            LsSegment editedSegment = SelectedSegments.FirstOrDefault(x => x.LsName == lsName);
                            if (editedSegment != null)
                            {
                                // The selected brand's position in the dropdown gives its
                                // CablesLib entry, e.g. the third item gives CablesLib[2].Id.
                                int idxCable = cell.Items.IndexOf(cell.Value);
                                string cableId = CablesLib[idxCable].Id;
                                // Each edited row becomes "type##lsName##userName##cableId||",
                                // e.g. "t##L1##A1##5||"; the last "||" is trimmed when
                                // SelectionInfo is built.
                                listString += editedSegment.LsType + "##" + editedSegment.LsName + "##" + userLsName + "##" + cableId + "||";
                                var lsTypeInfo = _lsParamsCollection.FirstOrDefault(x => x.Value[0] == (string)row.Cells["LsType"].Value);
                                // When the chosen cable differs from the type's stored cable and
                                // is not "0", element [3] is replaced; the new entry keeps only
                                // the first four values.
                                if (cableId != lsTypeInfo.Value[3] && cableId != "0" && _lsParamsCollection.ContainsKey(lsTypeInfo.Key))
                                {
                                    _lsParamsCollection[lsTypeInfo.Key] = new List<string>() { lsTypeInfo.Value[0], lsTypeInfo.Value[1], lsTypeInfo.Value[2], cableId };
                                }

                                // A renamed line is flagged in the database as having a user-set
                                // name, and its lines on the current drawing are queued in
                                // ChangedCabLines.
                                if (editedSegment.UserLsName != userLsName)
                                {
                                    var ls = GenXmlHelper.Read(lsName, true, true);
                                    if (ls != null)
                                    {
                                        ls.UpdateInDb("isPriorUserLsName", "true", true);
                                        GenLsHelper.ChangedCabLines.AddRange(ls.Segments.Where(x=>x.DwgId == currentDrawingId).Select(x => x.Line));
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // Remove records carry only the system name, e.g. "L1||L2||".
                        listString += row.Cells["LsName"].Value + "||";
                    }
                    if (cbActionName.SelectedItem.ToString() == ActionName.Remove && cbActionArea.SelectedItem.ToString() == ActionArea.AllLs)
                    {
                        AllDelLsList.Add(row.Cells["LsName"].Value.ToString());
                    }

                }
            }

            // The settings section is written on every OK that passes the selection check,
            // including Remove, before any Remove confirmation.
            XmlConfigWorker.WriteChunkSettings(_lsParamsCollection.ToDictionary(x => x.Key, x => x.Value.ToArray()),
                SettingsNames.SectionCommLines);

            if (cbActionName.SelectedItem.ToString() == ActionName.Remove && cbActionArea.SelectedItem.ToString() == ActionArea.AllLs)
            {
                // A line found in more than one drawing is removed only on this drawing, so the
                // user gets a separate warning that lists those names.
                var partListNames = AllDelLsList.Where(x => GenXmlHelper.GetDwgIdList(GlobalNames.LsDbFilePath, x).Count > 1).Distinct();
                if (partListNames.Any())
                {
                    string joinLineNames = string.Join(",", partListNames.ToArray());
                    DialogResult question = MessageBox.Show($"Среди выбранных линий связи есть проходящие через несколько чертежей: {joinLineNames}.\n У них будет удалена только часть лежащая на текущем чертеже. Выполнить удаление?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (question == DialogResult.No)
                    {
                        // Answering No leaves the form open without setting SelectionInfo;
                        // AllDelLsList keeps its contents until the next OK clears it.
                        return;
                    }
                }
                else
                {
                    DialogResult question = MessageBox.Show("Вы точно хотите УДАЛИТЬ ПОЛНОСТЬЮ выбранные линии связи до последнего устройства?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (question == DialogResult.No)
                    {
                        return;
                    }
                }
            }
            // E.g. Remove with AllLs and rows L1 and L2 gives "1###3###L1||L2".
            SelectionInfo = _variantNum[cbActionName.SelectedItem.ToString()] + "###" + _variantNum[cbActionArea.SelectedItem.ToString()] + "###" + listString.TrimEnd('|');
            // The flag is raised only around Close so the FormClosing handler leaves the result as
            // it is.
            _isEditClose = true;
            Close();
            _isEditClose = false;
        }

        private void BtnExitClick(object sender, EventArgs e)
        {
            Close();
        }

        private void dgvLsList_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The row is taken from CurrentCell, not from the event arguments.
            DataGridViewCheckBoxCell cell = dgvLsList.Rows[dgvLsList.CurrentCell.RowIndex].Cells["IsSelect"] as DataGridViewCheckBoxCell;
            if (cell != null)
            {
                // Double-clicks on the cable dropdown column (index 5) do not toggle, so picking a
                // cable does not change the selection.
                if (dgvLsList.CurrentCell.ColumnIndex != 5)
                {
                    string lsType = _lsParamsCollection.FirstOrDefault(x => x.Value[0] == (string)dgvLsList.Rows[dgvLsList.CurrentCell.RowIndex].Cells["LsType"].Value).Key;
                    if (cbActionName.SelectedItem.ToString() == ActionName.Edit && cbActionArea.SelectedItem.ToString() == ActionArea.SegmentBetWeenEquip)
                    {
                        switch (lsType)
                        {
                            case "address":
                            case "interface_485":
                            case "interface_eth":
                            case "interface_wiegand":
                            case "interface_usb":
                            case "interface_modbus":
                                MessageBox.Show("Редактирование марки кабеля на участке запрещено у данного типа ЛС", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                        }
                    }
                    // Takes the state before the toggle, so the name becomes editable when a row
                    // is checked and read-only when it is unchecked.
                    dgvLsList.Rows[dgvLsList.CurrentCell.RowIndex].Cells["UserLsName"].ReadOnly = (bool)cell.Value;
                    cell.Value = !(bool)cell.Value;
                }
            }
        }

        private void BtnAddNewCableClick(object sender, EventArgs e)
        {
            AddNewCableForm addNewCableForm = new AddNewCableForm();
            addNewCableForm.ShowDialog();
            if (addNewCableForm.CreatedCable == null)
            {
                return;
            }
            // The new brand goes in at position 1 of every row's dropdown, then the library is
            // reloaded so that dropdown positions can be used again as indexes into CablesLib.
            for (int i = 0; i < SelectedSegments.Count; i++)
            {
                if (dgvLsList.Rows[i].Cells["CbCableDescription"] is DataGridViewComboBoxCell cell)
                {
                    cell.Items.Insert(1, addNewCableForm.CreatedCable.FullBrand);
                }
            }
            CablesLib = GenXmlHelper.GetCablesLibrary();
        }

        private void dgvLsList_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dgvLsList.Columns[e.ColumnIndex].Name == "UserLsName")
            {
                // Keeps the value before the edit so that the end-edit checks can restore it.
                _oldUserLsName = dgvLsList[e.ColumnIndex, e.RowIndex].Value.ToString();
            }
        }
        
        private void dgvLsList_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (dgvLsList.Columns[e.ColumnIndex].Name == "UserLsName")
            {
                // A cleared cell comes back as null; it is rejected and the old name is put back.
                if (dgvLsList[e.ColumnIndex, e.RowIndex].Value == null)
                {
                    MessageBox.Show("Имя ЛС не может быть пустым", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                    return;
                }

                string newUserLsName = dgvLsList[e.ColumnIndex, e.RowIndex].Value.ToString().Trim();
                // Only trailing or leading spaces changed, or nothing at all: no duplicate check
                // is needed.
                if (newUserLsName == _oldUserLsName)
                {
                    return;
                }
                // The new name must differ from the names in every other row and from every
                // userLsName attribute in the LS database; otherwise the old name is restored.
                var usedUserLsNames = new List<string>();
                foreach (DataGridViewRow row in dgvLsList.Rows)
                {
                    if (row.Index != dgvLsList.CurrentCell.RowIndex)
                        usedUserLsNames.Add(row.Cells[e.ColumnIndex].Value.ToString());
                }
                if (usedUserLsNames.Contains(newUserLsName))
                {
                    MessageBox.Show($"ЛС с именем {newUserLsName} уже существует", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                    return;
                }
                var usedUserLsNamesFromDb = GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", "userLsName");
                if (usedUserLsNamesFromDb.Contains(newUserLsName))
                {
                    MessageBox.Show($"ЛС с именем {newUserLsName} уже существует", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                }
            }
        }

        /// <summary>
        /// Column 0 is IsSelect; rows locked read-only, such as the greyed ones, keep their current
        /// check state.
        /// </summary>
        private void chBxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            bool isSelectedAll = chBxSelectAll.Checked;
            foreach (DataGridViewRow row in dgvLsList.Rows)
            {
                DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)row.Cells[0];
                if (!row.ReadOnly)
                    cell.Value = isSelectedAll;
            } 
        }
    }
}
