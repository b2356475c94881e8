/*
 * Shows a dialog for building a list of Ls rows to lay as cables and hands them to the caller as
 * LsSegment objects. Ls types come from the SettingsNames.SectionCommLines settings section. Each
 * added row gets a free system name and a free user name, plus a cable brand from the cable
 * library. Picking a cable in a row writes that cable's id back into the type's settings entry, so
 * later rows of that type default to it. The start button turns the rows into SelectedCables and
 * saves the settings; any other close leaves SelectedCables null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace CYDATRO.forms {
    public class StartCablingShortForm : Form {
        /// <summary>
        /// Keyed by Ls type key. Value[0] is the display text used in cbLsType and the LsType
        /// column, and Value[3] is a cable id compared with Cable.Id.ToString(). Value[1] and
        /// Value[2] are only carried through when an entry is replaced.
        /// </summary>
        private Dictionary<string, List<string>> _lsParamsCollection;
        /// <summary>
        /// User name captured when a UserLsName edit begins; CellEndEdit writes it back when the
        /// new name is rejected.
        /// </summary>
        private string _oldUserLsName= "";
        /// <summary>
        /// True only while Close() runs inside BnStartCablingClick, so the FormClosing handler
        /// keeps SelectedCables for that close.
        /// </summary>
        private bool _isStartCabeling;
        private IContainer components;
        private Button bnStartCabling;
        private Button bnAddLsToList;
        private Button bnRemoveLsFromList;
        private Label label5;
        private ComboBox cbLsType;
        private Label label4;
        private Label lbLsName;
        private Button btnCancel;
        private DataGridView dgvLsList;
        private GroupBox groupBox1;
        private Label lbUserLsName;
        private DataGridViewTextBoxColumn UserLsName;
        private DataGridViewTextBoxColumn LsName;
        private DataGridViewTextBoxColumn LsType;
        private DataGridViewComboBoxColumn CbCableDescription;
        private DataGridViewTextBoxColumn OriginUserLsName;
        public List<LsSegment> SelectedCables { get; set; }
        /// <summary>
        /// Grid combo cells list brands in this list's order, so a brand's item index is also its
        /// index here.
        /// </summary>
        private List<Cable> CablesLib {get;set;}
        public StartCablingShortForm() {
            InitializeComponent();
            SelectedCables = new List<LsSegment>();
            _lsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            CablesLib = GenXmlHelper.GetCablesLibrary();
            InitForm();
        }

        private void InitForm() {
            Utils.InitDataGridView(dgvLsList);
            dgvLsList.EditingControlShowing += dgvLsList_EditingControlShowing;
            bnStartCabling.Enabled = false;
            bnRemoveLsFromList.Enabled = false;
            foreach (var x in _lsParamsCollection) {
                cbLsType.Items.Add(x.Value[0]);
            }
            if (cbLsType.Items.Count > 0) {
                // Setting the index raises SelectedIndexChanged, which fills the name labels for
                // the first type.
                cbLsType.SelectedIndex = 0;
            }
        }

        private void CbLsTypeelectedIndexChanged(object sender, EventArgs e) {
            CbLsTypeSelectedIndexChangd();
        }

        /// <summary>
        /// Finds the selected type's entry and asks Ls.GetFreeName for names not already used by
        /// grid rows, first system names and then trimmed user names. If either lookup returns
        /// null, it returns early and that label keeps its old text.
        /// </summary>
        private void CbLsTypeSelectedIndexChangd() {
            if (cbLsType.SelectedItem != null) {
                foreach (var x in _lsParamsCollection) {
                    if (x.Value[0] == (string) cbLsType.SelectedItem) {
                        var lsSType = x.Key;
                        var listLsName = new List<string>();

                        foreach (DataGridViewRow row in dgvLsList.Rows) {
                            listLsName.Add(row.Cells["LsName"].Value.ToString());
                        }

                        var newLsName = Ls.GetFreeName(lsSType, listLsName, "", false);
                        if (newLsName == null) {
                            return;
                        }
                        lbLsName.Text = newLsName;
                        
                        var listUserLsName = new List<string>();
                        foreach (DataGridViewRow row in dgvLsList.Rows) {
                            listUserLsName.Add(row.Cells["UserLsName"].Value.ToString().Trim());
                        }
                        var newUserLsName = Ls.GetFreeName(lsSType, listUserLsName,"",true);
                        if (newUserLsName == null) {
                            return;
                        }
                        lbUserLsName.Text = newUserLsName;
                        // Only the first entry whose display text matches is used.
                        break;
                    }
                }
            }
        }

        private void BnAddLsToListClick(object sender, EventArgs e) {
            if (cbLsType.SelectedItem != null) {
                var inx = dgvLsList.Rows.Add();
                // UserLsName and OriginUserLsName start equal, so a later difference shows that
                // the user renamed the row.
                dgvLsList.Rows[inx].Cells["UserLsName"].Value = lbUserLsName.Text;
                dgvLsList.Rows[inx].Cells["OriginUserLsName"].Value = lbUserLsName.Text;
                dgvLsList.Rows[inx].Cells["LsName"].Value = lbLsName.Text;
                dgvLsList.Rows[inx].Cells["LsType"].Value = cbLsType.SelectedItem;
                var cbox = dgvLsList.Rows[inx].Cells["CbCableDescription"] as DataGridViewComboBoxCell;
                if (cbox != null) {
                    foreach (var c in CablesLib) {
                        cbox.Items.Add(c.FullBrand);
                    }
                    // The default cable is the one whose id equals Value[3] of the selected type's
                    // entry; with no match the cell shows Cable.NoBrand.
                    var cable = CablesLib.FirstOrDefault(
                        x => x.Id.ToString() ==
                             _lsParamsCollection.First(y => y.Value[0] == (string) cbLsType.SelectedItem).Value[3]);
                    cbox.Value = cable == null ? Cable.NoBrand : cable.FullBrand;
                }

                // Recomputes the labels now that the new row's names are taken, so the next add
                // gets fresh names.
                CbLsTypeSelectedIndexChangd();
                SetBnStartCablingEnableState();
            }
        }
        private void BnRemoveLsFromListClick(object sender, EventArgs e) {
            // MultiSelect is off, so at most one row is selected and removed; the labels are then
            // recomputed so freed names can be reused.
            foreach (DataGridViewRow row in dgvLsList.SelectedRows) {
                dgvLsList.Rows.RemoveAt(row.Index);
                CbLsTypeSelectedIndexChangd();
            }
            SetBnStartCablingEnableState();
        }

        private void LsSelectionFormFormClosing(object sender, FormClosingEventArgs e) {
            // Closing by Cancel, Escape (the CancelButton) or the window's close box leaves
            // SelectedCables null, which tells the caller that nothing was started.
            if (!_isStartCabeling) SelectedCables = null;
        }

        private void BnStartCablingClick(object sender, EventArgs e) {
            SelectedCables.Clear();
            // The outer loop runs over settings entries, so segments are grouped by settings order
            // and then by grid order. For example, grid rows typed B, A, B with settings order A,
            // B give A, B, B.
            foreach (var x in _lsParamsCollection) {
                foreach (DataGridViewRow row in dgvLsList.Rows) {
                    if (x.Value[0] == row.Cells["LsType"].Value.ToString()) {
                        var cbox = row.Cells["CbCableDescription"] as DataGridViewComboBoxCell;
                        if (cbox != null) {
                            // Because brands were added in CablesLib order, the chosen item's
                            // index picks its Cable, whose Id becomes the segment's cable type.
                            var index = cbox.Items.IndexOf(cbox.Value);
                            var name = row.Cells["LsName"].Value.ToString();
                            var userName = row.Cells["UserLsName"].Value.ToString().Trim();
                            var originUserName = row.Cells["OriginUserLsName"].Value.ToString().Trim();
                            var typeCable = CablesLib[index].Id;
                            // IsChangeUserLsName is set when the user edited the name after adding
                            // the row, e.g. original "A1" now "A2".
                            SelectedCables.Add(new LsSegment(name, userName,x.Key, "",typeCable, "", "", "",0){IsChangeUserLsName = originUserName != userName});                           
                        }
                    }
                }
            }
            
            // Saves the collection, including cable ids recorded by
            // combo_SelectionChangeCommitted, so the last chosen cable per type becomes the
            // default next time.
            XmlConfigWorker.WriteChunkSettings(_lsParamsCollection.ToDictionary(x => x.Key, x => x.Value.ToArray()), SettingsNames.SectionCommLines);
            _isStartCabeling = true;
            Close();
            // Reset after Close returns, so a later close of the same instance is treated as a
            // cancel again.
            _isStartCabeling = false;
        }

        private void SetBnStartCablingEnableState() {
            bnStartCabling.Enabled = dgvLsList.RowCount > 0;
            bnRemoveLsFromList.Enabled = dgvLsList.RowCount > 0;
        }

        private void BtnCancelClick(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Validates an edited user name. An empty cell, a name equal to another row's, or a name
        /// already among userLsName attributes in the GlobalNames.LsDbFilePath file is reverted to
        /// _oldUserLsName after a warning. A name unchanged after trimming is accepted without
        /// checks.
        /// </summary>
        private void dgvLsList_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            if (dgvLsList.Columns[e.ColumnIndex].Name == "UserLsName") {
                if (dgvLsList[e.ColumnIndex, e.RowIndex].Value == null) {
                    MessageBox.Show("Имя ЛС не может быть пустым", 
                                    "Внимание", 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                    return;
                }
                var curName = dgvLsList[e.ColumnIndex, e.RowIndex].Value.ToString().Trim();
                if (curName == _oldUserLsName) {
                    return;
                }
                var cols = new List<string>();
                
                foreach (DataGridViewRow row in dgvLsList.Rows) {
                    // The row being edited is excluded so a name is not compared with itself.
                    if (row.Index != dgvLsList.CurrentCell.RowIndex) {
                        cols.Add(row.Cells[e.ColumnIndex].Value.ToString());
                    }
                }
                if (cols.Contains(curName)) {
                    MessageBox.Show("ЛС с именем " +
                                    curName +
                                    " уже существует",
                                    "Внимание",
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                    return;
                }
                if (GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", "userLsName").Contains(curName)) {
                    MessageBox.Show("ЛС с именем " +
                                    curName +
                                    " уже существует",
                                    "Внимание",
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    dgvLsList[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                }
            }
        }

        private void dgvLsList_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) {
            if (dgvLsList.Columns[e.ColumnIndex].Name == "UserLsName") {
                // Mono begins editing the first row as it is added, before its values are set:
                // that edit is refused, there is nothing to roll back to.
                if (dgvLsList[e.ColumnIndex, e.RowIndex].Value == null) {
                    e.Cancel = true;
                    return;
                }
                // Stored so CellEndEdit can roll back a rejected name.
                _oldUserLsName = dgvLsList[e.ColumnIndex, e.RowIndex].Value.ToString();
            }
        }

        private void dgvLsList_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
            // Index 3 is CbCableDescription, the fourth column added to the grid.
            if (dgvLsList.CurrentCell.ColumnIndex == 3) {
                ComboBox combo = e.Control as ComboBox;
                if (combo != null) {
                    // The grid reuses its editing control, so the handler is removed before being
                    // added to avoid running it twice per commit.
                    combo.SelectionChangeCommitted -= combo_SelectionChangeCommitted;
                    combo.SelectionChangeCommitted += combo_SelectionChangeCommitted;
                }
            }
        }

        private void combo_SelectionChangeCommitted(object sender, EventArgs e) {
            if (((DataGridViewComboBoxEditingControl) sender).SelectedItem != null) {
                var comboBox = dgvLsList.CurrentCell as DataGridViewComboBoxCell;
                if (comboBox != null) {
                    // The edited value's index in the cell's items matches its CablesLib index,
                    // since items were added in library order.
                    int index = comboBox.Items.IndexOf(comboBox.EditedFormattedValue);
                    var typeCable = CablesLib[index].Id;

                    var lsRow = _lsParamsCollection.FirstOrDefault(
                        x => x.Value[0] == (string) dgvLsList.Rows[comboBox.RowIndex].Cells["LsType"].Value);
                    // A cable id of "0" is not stored. Otherwise the type's entry is replaced by a
                    // new list with the chosen id in slot 3, which later adds and the save on
                    // start read.
                    if (typeCable != "0" && _lsParamsCollection.ContainsKey(lsRow.Key)) {
                        _lsParamsCollection[lsRow.Key] = new List<string>{lsRow.Value[0], lsRow.Value[1], lsRow.Value[2],typeCable};
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form. lbLsName and the LsName and OriginUserLsName columns are hidden, rows
        /// cannot be added by the user, and EditOnEnter starts editing as soon as a cell is
        /// entered, which is why CellBeginEdit can fire for a row before its values are set.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(StartCablingShortForm));
            btnCancel = new Button();
            lbUserLsName = new Label();
            groupBox1 = new GroupBox();
            dgvLsList = new DataGridView();
            lbLsName = new Label();
            bnStartCabling = new Button();
            bnAddLsToList = new Button();
            bnRemoveLsFromList = new Button();
            label5 = new Label();
            cbLsType = new ComboBox();
            label4 = new Label();
            UserLsName = new DataGridViewTextBoxColumn();
            LsName = new DataGridViewTextBoxColumn();
            LsType = new DataGridViewTextBoxColumn();
            CbCableDescription = new DataGridViewComboBoxColumn();
            OriginUserLsName = new DataGridViewTextBoxColumn();
            groupBox1.SuspendLayout();
            ((ISupportInitialize) dgvLsList).BeginInit();
            SuspendLayout();

            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(429, 231);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(117, 23);
            btnCancel.TabIndex = 38;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancelClick;

            lbUserLsName.AutoSize = true;
            lbUserLsName.Location = new Point(110, 40);
            lbUserLsName.Name = "lbUserLsName";
            lbUserLsName.Size = new Size(0, 13);
            lbUserLsName.TabIndex = 44;

            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(dgvLsList);
            groupBox1.Location = new Point(4, 93);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(542, 132);
            groupBox1.TabIndex = 43;
            groupBox1.TabStop = false;
            groupBox1.Text = "Список проложенных кабелей";

            dgvLsList.AllowUserToAddRows = false;
            dgvLsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvLsList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvLsList.Columns.AddRange(new DataGridViewColumn[] {UserLsName, LsName, LsType, CbCableDescription, OriginUserLsName});
            dgvLsList.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvLsList.Location = new Point(6, 19);
            dgvLsList.MultiSelect = false;
            dgvLsList.Name = "dgvLsList";
            dgvLsList.RowHeadersVisible = false;
            dgvLsList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvLsList.Size = new Size(530, 107);
            dgvLsList.TabIndex = 39;
            dgvLsList.CellBeginEdit += dgvLsList_CellBeginEdit;
            dgvLsList.CellEndEdit += dgvLsList_CellEndEdit;

            lbLsName.AutoSize = true;
            lbLsName.Location = new Point(250, 39);
            lbLsName.Name = "lbLsName";
            lbLsName.Size = new Size(0, 13);
            lbLsName.TabIndex = 37;
            lbLsName.Visible = false;

            bnStartCabling.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnStartCabling.Location = new Point(305, 231);
            bnStartCabling.Name = "bnStartCabling";
            bnStartCabling.Size = new Size(118, 23);
            bnStartCabling.TabIndex = 36;
            bnStartCabling.Text = "Чертить";
            bnStartCabling.UseVisualStyleBackColor = true;
            bnStartCabling.Click += BnStartCablingClick;

            bnAddLsToList.Location = new Point(9, 66);
            bnAddLsToList.Name = "bnAddLsToList";
            bnAddLsToList.Size = new Size(122, 23);
            bnAddLsToList.TabIndex = 34;
            bnAddLsToList.Text = "Добавить";
            bnAddLsToList.UseVisualStyleBackColor = true;
            bnAddLsToList.Click += BnAddLsToListClick;

            bnRemoveLsFromList.Location = new Point(137, 66);
            bnRemoveLsFromList.Name = "bnRemoveLsFromList";
            bnRemoveLsFromList.Size = new Size(113, 23);
            bnRemoveLsFromList.TabIndex = 35;
            bnRemoveLsFromList.Text = "Удалить";
            bnRemoveLsFromList.UseVisualStyleBackColor = true;
            bnRemoveLsFromList.Click += BnRemoveLsFromListClick;

            label5.AutoSize = true;
            label5.Location = new Point(9, 13);
            label5.Name = "label5";
            label5.Size = new Size(95, 13);
            label5.TabIndex = 30;
            label5.Text = "Тип линии связи:";

            cbLsType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLsType.FormattingEnabled = true;
            cbLsType.Location = new Point(110, 10);
            cbLsType.Name = "cbLsType";
            cbLsType.Size = new Size(188, 21);
            cbLsType.TabIndex = 31;
            cbLsType.SelectedIndexChanged += CbLsTypeelectedIndexChanged;

            label4.AutoSize = true;
            label4.Location = new Point(9, 39);
            label4.Name = "label4";
            label4.Size = new Size(73, 13);
            label4.TabIndex = 32;
            label4.Text = "Маркировка:";

            UserLsName.Frozen = true;
            UserLsName.HeaderText = "Маркировка";
            UserLsName.Name = "UserLsName";

            LsName.Frozen = true;
            LsName.HeaderText = "МаркировкаСистемная";
            LsName.Name = "LsName";
            LsName.Visible = false;

            LsType.Frozen = true;
            LsType.HeaderText = "Тип ЛС";
            LsType.Name = "LsType";
            LsType.ReadOnly = true;
            LsType.Width = 140;

            CbCableDescription.DropDownWidth = 340;
            CbCableDescription.Frozen = true;
            CbCableDescription.HeaderText = "Описание кабеля ";
            CbCableDescription.Name = "CbCableDescription";
            CbCableDescription.Resizable = DataGridViewTriState.True;
            CbCableDescription.SortMode = DataGridViewColumnSortMode.Automatic;
            CbCableDescription.Width = 280;

            OriginUserLsName.Frozen = true;
            OriginUserLsName.HeaderText = "OriginUserLsName";
            OriginUserLsName.Name = "OriginUserLsName";
            OriginUserLsName.ReadOnly = true;
            OriginUserLsName.Visible = false;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(549, 262);
            Controls.Add(lbUserLsName);
            Controls.Add(groupBox1);
            Controls.Add(btnCancel);
            Controls.Add(lbLsName);
            Controls.Add(bnStartCabling);
            Controls.Add(bnAddLsToList);
            Controls.Add(bnRemoveLsFromList);
            Controls.Add(label5);
            Controls.Add(cbLsType);
            Controls.Add(label4);
            Icon = (Icon) resources.GetObject("$this.Icon");
            MaximumSize = new Size(700, 600);
            MinimizeBox = false;
            MinimumSize = new Size(521, 300);
            Name = "StartCablingShortForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Отведение кабеля";
            FormClosing += LsSelectionFormFormClosing;
            groupBox1.ResumeLayout(false);
            ((ISupportInitialize) dgvLsList).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
