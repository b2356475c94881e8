/*
 * A WinForms dialog with one grid row per device port, where the user picks which ports to run
 * cables from and sets the line type, marking and cable for each. The constructor stores the lines
 * already at the device's point and loads the line type settings and the cable library, and only
 * then does InitForm build the rows. The CellValueChanged and CurrentCellDirtyStateChanged
 * handlers are attached after the rows are filled, so filling does not trigger them. Afterwards,
 * changing a row's type proposes new names through SetNewLsNames, an edited marking is checked for
 * duplicates, and ticking a box enables the Draw button. Confirming builds one LsSegment per
 * ticked row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace CYDATRO.forms {
    /// <summary>
    /// Отведение кабелей от устройства: строка на порт. Свободному порту предлагается новая линия
    /// выбранного типа, занятый порт продолжает свою линию, если она есть в точке устройства.
    /// Отмеченные строки возвращаются в SelectedSegments (с именем порта), отмена - null.
    /// </summary>
    public class StartCablingEqForm : Form {
        /// <summary>
        /// Line type settings keyed by type code: element 0 is the displayed type name, element 1
        /// is passed to name generation, and element 3 is matched against cable Ids to pick the
        /// type's default cable.
        /// </summary>
        private Dictionary<string, List<string>> _lsParamsCollection;
        /// <summary>
        /// Marking saved when a marking cell starts editing, so that CellEndEdit can put it back
        /// when the new value is null or already taken.
        /// </summary>
        private string _oldUserLsName = "";
        private bool _isStartCabeling;
        /// <summary>
        /// Lines already at the device's point: busy ports are matched against them by system name,
        /// and their names count as taken.
        /// </summary>
        private readonly List<LsSegment> _existedLsSegments;
        private readonly string _ppkNum;
        private readonly IPortConnectible _equipment;
        private readonly List<Port> _ports;
        private IContainer components;
        private Button bnStartCabling;
        private Button btnCancel;
        private Label label2;
        private Label lbEquipmentBrand;
        private GroupBox groupBox1;
        private DataGridView dgvPorts;
        private DataGridViewCheckBoxColumn IsSelected;
        private DataGridViewTextBoxColumn PortName;
        private DataGridViewComboBoxColumn CbLsType;
        private DataGridViewTextBoxColumn UserLsName;
        private DataGridViewTextBoxColumn LsName;
        private DataGridViewComboBoxColumn CbCableDescription;
        private DataGridViewTextBoxColumn OriginUserLsName;
        /// <summary>
        /// The Draw button fills this with one segment per ticked row; any other close sets it to
        /// null.
        /// </summary>
        public List<LsSegment> SelectedSegments { get; set; }
        /// <summary>
        /// Cable library, loaded once; rows show cables by FullBrand and find default cables by Id.
        /// </summary>
        private List<Cable> CablesLib { get; set; }

        public StartCablingEqForm(List<LsSegment> existedLsSegments, string ppkNum, IPortConnectible equipment, List<Port> ports) {
            _existedLsSegments = existedLsSegments;
            _ppkNum = ppkNum;
            _equipment = equipment;
            _ports = ports;
            InitializeComponent();
            SelectedSegments = new List<LsSegment>();
            _lsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            CablesLib = GenXmlHelper.GetCablesLibrary();
            // Fills the rows from the settings and the cable library loaded above, so it must come
            // after them.
            InitForm();
        }

        private void InitForm() {
            Utils.InitDataGridView(dgvPorts);
            var equip = _equipment as BaseEquipment;
            if (equip != null) {
                // Shows the brand, or the name when the brand is empty; a device that is not a
                // BaseEquipment keeps the designer's label text.
                lbEquipmentBrand.Text = equip.Brand != string.Empty ? equip.Brand : equip.Name;
            }
            // The brand items are added in CablesLib order, so an item's index is its cable's index.
            foreach (var c in CablesLib) {
                CbCableDescription.Items.Add(c.FullBrand);
            }
            foreach (var port in _ports) {
                var row = dgvPorts.Rows[dgvPorts.Rows.Add()];
                row.Cells["PortName"].Value = port.Name;
                var cbType = (DataGridViewComboBoxCell) row.Cells["CbLsType"];
                // Only the port's supported types that have settings are offered, by their display
                // names; a port with none gets an empty type list.
                foreach (var lsType in port.SupportedLsTypes.Where(x => _lsParamsCollection.ContainsKey(x))) {
                    cbType.Items.Add(_lsParamsCollection[lsType][0]);
                }
                // A free port gets the first offered type and proposed names; with no offered
                // type, its row stays blank apart from the port name.
                if (port.IsFree) {
                    if (cbType.Items.Count > 0) {
                        cbType.Value = cbType.Items[0];
                        SetNewLsNames(row);
                    }
                    continue;
                }
                // A busy port keeps its line: only a line that is at the device's point can be
                // continued, any other busy port is shown locked.
                foreach (DataGridViewCell cell in row.Cells) {
                    cell.ReadOnly = true;
                }
                row.Cells["LsName"].Value = port.ConnectedLsName;
                // The busy port's line is looked up by its system name among the lines at the
                // point.
                var existed = _existedLsSegments.FirstOrDefault(x => x.LsName == port.ConnectedLsName);
                if (existed != null && _lsParamsCollection.ContainsKey(existed.LsType)) {
                    cbType.Value = _lsParamsCollection[existed.LsType][0];
                    row.Cells["UserLsName"].Value = existed.UserLsName;
                    row.Cells["OriginUserLsName"].Value = existed.UserLsName;
                    var cable = CablesLib.FirstOrDefault(x => x.Id == existed.IdDescr);
                    row.Cells["CbCableDescription"].Value = cable == null ? Cable.NoBrand : cable.FullBrand;
                    // Only this case unlocks the check box so that the line can be continued; the
                    // type, marking and cable cells stay read-only.
                    row.Cells["IsSelected"].ReadOnly = false;
                } else {
                    // Otherwise the marking is read from the line database by the port's system
                    // line name and shown with a suffix marking it as busy, and the row cannot be
                    // ticked.
                    var userLsName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", port.ConnectedLsName), "userLsName", "CommunicLines", "CommunicLine");
                    row.Cells["UserLsName"].Value = userLsName + " (занят)";
                }
            }
            // Attached only now, so the values set above neither call SetNewLsNames again nor
            // re-evaluate the button.
            dgvPorts.CurrentCellDirtyStateChanged += DgvPortsCurrentCellDirtyStateChanged;
            dgvPorts.CellValueChanged += DgvPortsCellValueChanged;
            // No row is ticked yet, so this starts the button disabled.
            SetBnStartCablingEnableState();
        }

        /// <summary>
        /// Proposes a free line name and marking for the row's line type, unique against the
        /// lines at the device, the other rows and the line database, with the type's default cable.
        /// </summary>
        private void SetNewLsNames(DataGridViewRow row) {
            // The settings entry is found by its displayed name; the combo items come from the
            // same settings, so a match exists.
            var lsRow = _lsParamsCollection.First(x => x.Value[0] == (string) row.Cells["CbLsType"].Value);
            var busyNames = _existedLsSegments.Select(x => x.LsName).ToList();
            var busyUserNames = _existedLsSegments.Select(x => x.UserLsName).ToList();
            // Names already in other rows join the taken lists; rows without a system name, such
            // as free ports with no type, are skipped.
            foreach (DataGridViewRow other in dgvPorts.Rows) {
                if (other.Index != row.Index && other.Cells["LsName"].Value != null) {
                    busyNames.Add(other.Cells["LsName"].Value.ToString());
                    busyUserNames.Add(other.Cells["UserLsName"].Value.ToString().Trim());
                }
            }
            // The system name is generated first and then passed into the second call, which
            // derives the marking; each is checked against its own list of taken names.
            var lsName = GenLsHelper.GetFreeLsNameEquip(lsRow.Value[1], lsRow.Key, _ppkNum, "", false, busyNames, _equipment as BaseNamedEquipment);
            // A null result leaves the row's previous values as they were.
            if (lsName == null) {
                return;
            }
            var userLsName = GenLsHelper.GetFreeLsNameEquip(lsRow.Value[1], lsRow.Key, _ppkNum, lsName, true, busyUserNames);
            if (userLsName == null) {
                return;
            }
            row.Cells["LsName"].Value = lsName;
            row.Cells["UserLsName"].Value = userLsName;
            row.Cells["OriginUserLsName"].Value = userLsName;
            // The default cable is the one whose Id equals element 3 of the type's settings; if
            // there is none, NoBrand is shown.
            var cable = CablesLib.FirstOrDefault(x => x.Id == lsRow.Value[3]);
            row.Cells["CbCableDescription"].Value = cable == null ? Cable.NoBrand : cable.FullBrand;
        }

        private void DgvPortsCurrentCellDirtyStateChanged(object sender, EventArgs e) {
            // Check boxes and combo boxes commit at once, so the row reacts without leaving the cell.
            if (dgvPorts.IsCurrentCellDirty && !(dgvPorts.CurrentCell is DataGridViewTextBoxCell)) {
                dgvPorts.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void DgvPortsCellValueChanged(object sender, DataGridViewCellEventArgs e) {
            // A row index of -1 belongs to the header and is ignored.
            if (e.RowIndex < 0) {
                return;
            }
            // A new type replaces the row's names with new proposals, which also drops a marking
            // the user typed.
            if (dgvPorts.Columns[e.ColumnIndex].Name == "CbLsType") {
                SetNewLsNames(dgvPorts.Rows[e.RowIndex]);
            } else if (dgvPorts.Columns[e.ColumnIndex].Name == "IsSelected") {
                SetBnStartCablingEnableState();
            }
        }

        private void SetBnStartCablingEnableState() {
            // Equals is used because a cell that was never ticked holds null rather than a bool.
            bnStartCabling.Enabled = dgvPorts.Rows.Cast<DataGridViewRow>().Any(x => Equals(x.Cells["IsSelected"].Value, true));
        }

        private void dgvPorts_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) {
            if (dgvPorts.Columns[e.ColumnIndex].Name == "UserLsName") {
                _oldUserLsName = dgvPorts[e.ColumnIndex, e.RowIndex].Value.ToString();
            }
        }

        private void dgvPorts_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            if (dgvPorts.Columns[e.ColumnIndex].Name != "UserLsName") {
                return;
            }
            // A null value after editing is refused and the old marking is restored.
            if (dgvPorts[e.ColumnIndex, e.RowIndex].Value == null) {
                MessageBox.Show("Имя ЛС не может быть пустым", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                dgvPorts[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
                return;
            }
            var curName = dgvPorts[e.ColumnIndex, e.RowIndex].Value.ToString().Trim();
            // Trailing and leading spaces are ignored, so the check runs only on a real change.
            if (curName == _oldUserLsName) {
                return;
            }
            // The marking must be unique among the other rows, the lines at the device and the
            // lines already in the line database.
            var names = dgvPorts.Rows.Cast<DataGridViewRow>().Where(x => x.Index != e.RowIndex && x.Cells[e.ColumnIndex].Value != null)
                                .Select(x => x.Cells[e.ColumnIndex].Value.ToString().Trim())
                                .Concat(_existedLsSegments.Select(x => x.UserLsName))
                                .Concat(GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", "userLsName"));
            // A duplicate restores the old marking; the line database is read again on each such
            // edit.
            if (names.Contains(curName)) {
                MessageBox.Show("ЛС с именем " + curName + " уже существует", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                dgvPorts[e.ColumnIndex, e.RowIndex].Value = _oldUserLsName;
            }
        }

        private void BnStartCablingClick(object sender, EventArgs e) {
            // Rebuilt on each press, so the result reflects only the rows ticked now.
            SelectedSegments.Clear();
            foreach (DataGridViewRow row in dgvPorts.Rows) {
                if (!Equals(row.Cells["IsSelected"].Value, true)) {
                    continue;
                }
                // The type code is recovered from the displayed type name.
                var lsType = _lsParamsCollection.First(x => x.Value[0] == (string) row.Cells["CbLsType"].Value).Key;
                // The chosen brand's position among the column items selects the cable from
                // CablesLib.
                var index = CbCableDescription.Items.IndexOf(row.Cells["CbCableDescription"].Value);
                var userName = row.Cells["UserLsName"].Value.ToString().Trim();
                var originUserName = row.Cells["OriginUserLsName"].Value.ToString().Trim();
                // The segment carries the system name, the trimmed marking, the type code and the
                // cable Id, with the remaining constructor arguments empty or zero;
                // IsChangeUserLsName is true when the marking differs from the one the row was
                // filled with.
                SelectedSegments.Add(new LsSegment(row.Cells["LsName"].Value.ToString(), userName, lsType, "", CablesLib[index].Id, "", "", "", 0) {
                    PortName = row.Cells["PortName"].Value.ToString(),
                    IsChangeUserLsName = originUserName != userName
                });
            }
            // The flag is true only while Close raises FormClosing, which then keeps the selection.
            _isStartCabeling = true;
            Close();
            _isStartCabeling = false;
        }

        private void StartCablingEqFormFormClosing(object sender, FormClosingEventArgs e) {
            // A null SelectedSegments tells the caller the dialog was dismissed without confirming.
            if (!_isStartCabeling) SelectedSegments = null;
        }

        /// <summary>
        /// Cancel and Escape (the CancelButton) close without the flag, so SelectedSegments becomes
        /// null.
        /// </summary>
        private void BtnCancelClick(object sender, EventArgs e) {
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CellBeginEdit and CellEndEdit are attached here, before any rows exist, because filling
        /// values in code does not start a cell edit.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(StartCablingEqForm));
            bnStartCabling = new Button();
            btnCancel = new Button();
            label2 = new Label();
            lbEquipmentBrand = new Label();
            groupBox1 = new GroupBox();
            dgvPorts = new DataGridView();
            IsSelected = new DataGridViewCheckBoxColumn();
            PortName = new DataGridViewTextBoxColumn();
            CbLsType = new DataGridViewComboBoxColumn();
            UserLsName = new DataGridViewTextBoxColumn();
            LsName = new DataGridViewTextBoxColumn();
            CbCableDescription = new DataGridViewComboBoxColumn();
            OriginUserLsName = new DataGridViewTextBoxColumn();
            groupBox1.SuspendLayout();
            ((ISupportInitialize) dgvPorts).BeginInit();
            SuspendLayout();

            label2.AutoSize = true;
            label2.Location = new Point(9, 13);
            label2.Name = "label2";
            label2.Size = new Size(70, 13);
            label2.TabIndex = 30;
            label2.Text = "Устройство:";

            lbEquipmentBrand.AutoSize = true;
            lbEquipmentBrand.Location = new Point(110, 13);
            lbEquipmentBrand.Name = "lbEquipmentBrand";
            lbEquipmentBrand.Size = new Size(100, 13);
            lbEquipmentBrand.TabIndex = 31;
            lbEquipmentBrand.Text = "Марка устройства";

            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(dgvPorts);
            groupBox1.Location = new Point(4, 36);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(642, 189);
            groupBox1.TabIndex = 43;
            groupBox1.TabStop = false;
            groupBox1.Text = "Порты устройства";

            dgvPorts.AllowUserToAddRows = false;
            dgvPorts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvPorts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvPorts.Columns.AddRange(new DataGridViewColumn[] {IsSelected, PortName, CbLsType, UserLsName, LsName, CbCableDescription, OriginUserLsName});
            dgvPorts.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvPorts.Location = new Point(6, 19);
            dgvPorts.MultiSelect = false;
            dgvPorts.Name = "dgvPorts";
            dgvPorts.RowHeadersVisible = false;
            dgvPorts.Size = new Size(630, 164);
            dgvPorts.TabIndex = 39;
            dgvPorts.CellBeginEdit += dgvPorts_CellBeginEdit;
            dgvPorts.CellEndEdit += dgvPorts_CellEndEdit;

            IsSelected.HeaderText = "Вести";
            IsSelected.Name = "IsSelected";
            IsSelected.Width = 45;

            PortName.HeaderText = "Порт";
            PortName.Name = "PortName";
            PortName.ReadOnly = true;
            PortName.Width = 80;

            CbLsType.HeaderText = "Тип ЛС";
            CbLsType.Name = "CbLsType";
            CbLsType.Width = 160;

            UserLsName.HeaderText = "Маркировка";
            UserLsName.Name = "UserLsName";

            LsName.HeaderText = "МаркировкаСистемная";
            LsName.Name = "LsName";
            LsName.Visible = false;

            CbCableDescription.DropDownWidth = 340;
            CbCableDescription.HeaderText = "Описание кабеля ";
            CbCableDescription.Name = "CbCableDescription";
            CbCableDescription.Width = 240;

            OriginUserLsName.HeaderText = "OriginUserLsName";
            OriginUserLsName.Name = "OriginUserLsName";
            OriginUserLsName.ReadOnly = true;
            OriginUserLsName.Visible = false;

            bnStartCabling.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnStartCabling.Location = new Point(405, 231);
            bnStartCabling.Name = "bnStartCabling";
            bnStartCabling.Size = new Size(118, 23);
            bnStartCabling.TabIndex = 36;
            bnStartCabling.Text = "Чертить";
            bnStartCabling.UseVisualStyleBackColor = true;
            bnStartCabling.Click += BnStartCablingClick;

            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(529, 231);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(117, 23);
            btnCancel.TabIndex = 38;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancelClick;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(649, 262);
            Controls.Add(label2);
            Controls.Add(lbEquipmentBrand);
            Controls.Add(groupBox1);
            Controls.Add(bnStartCabling);
            Controls.Add(btnCancel);
            Icon = (Icon) resources.GetObject("$this.Icon");
            MinimizeBox = false;
            MinimumSize = new Size(600, 300);
            Name = "StartCablingEqForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Отведение кабеля от устройства";
            FormClosing += StartCablingEqFormFormClosing;
            groupBox1.ResumeLayout(false);
            ((ISupportInitialize) dgvPorts).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
