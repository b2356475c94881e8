/*
 * Lets the user pick which communication line segment to attach to one piece of equipment for a
 * given line type, and returns the choice through SelectedCablesInfo. The constructor stores its
 * inputs and builds the form. InitForm then gathers candidate segments from the ports that support
 * the current segment's type, names any that are not yet in LimitsLsSegms, and fills the combo
 * box, marking existing ones as occupied. Changing the selection shows the cable brand and records
 * the segment's string form. Closing by any route other than the connect button overwrites it with
 * "exit".
 */
namespace CYDATRO.forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using ModulesLibrary.Items.Equip;
    using ModulesLibrary.LsItems;
    using ModulesLibrary.Names;
    using ModulesLibrary.utils;

    public class ConnectEqForm : Form
    {
        /// <summary>
        /// Set only while Close runs inside BnConnectCablesClick, so the FormClosing handler can
        /// tell a confirmed connection from a cancel or a window close.
        /// </summary>
        private bool _isConnect;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bnConnectCables;
        private System.Windows.Forms.RichTextBox rtbCableDescription;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        /// <summary>
        /// DropDownList style restricts the user to generated items. Entries for segments already
        /// in LimitsLsSegms carry the suffix " (занят)", which is stripped wherever items are
        /// matched back to names.
        /// </summary>
        private System.Windows.Forms.ComboBox cbUserLsName;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbEquipmentBrand;
        private System.Windows.Forms.Label lbLsType;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ConnectEqForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.bnConnectCables = new System.Windows.Forms.Button();
            this.rtbCableDescription = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.cbUserLsName = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbEquipmentBrand = new System.Windows.Forms.Label();
            this.lbLsType = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(182, 141);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 23);
            this.btnCancel.TabIndex = 38;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            //
            // bnConnectCables
            //
            this.bnConnectCables.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Right)));
            this.bnConnectCables.Location = new System.Drawing.Point(67, 141);
            this.bnConnectCables.Name = "bnConnectCables";
            this.bnConnectCables.Size = new System.Drawing.Size(109, 23);
            this.bnConnectCables.TabIndex = 36;
            this.bnConnectCables.Text = "Подключить ";
            this.bnConnectCables.UseVisualStyleBackColor = true;
            this.bnConnectCables.Click += new System.EventHandler(this.BnConnectCablesClick);
            //
            // rtbCableDescription
            //
            this.rtbCableDescription.Enabled = false;
            this.rtbCableDescription.Location = new System.Drawing.Point(103, 84);
            this.rtbCableDescription.Name = "rtbCableDescription";
            this.rtbCableDescription.Size = new System.Drawing.Size(183, 42);
            this.rtbCableDescription.TabIndex = 35;
            this.rtbCableDescription.Text = "";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 34;
            this.label1.Text = "Описание кабеля:";
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 60);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 13);
            this.label8.TabIndex = 33;
            this.label8.Text = "Маркировка:";
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 33);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "Тип линии связи:";
            //
            // cbUserLsName
            //
            this.cbUserLsName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserLsName.FormattingEnabled = true;
            this.cbUserLsName.Location = new System.Drawing.Point(103, 57);
            this.cbUserLsName.Name = "cbUserLsName";
            this.cbUserLsName.Size = new System.Drawing.Size(183, 21);
            this.cbUserLsName.TabIndex = 31;
            this.cbUserLsName.SelectedIndexChanged += new System.EventHandler(this.CbLsNameSelectedIndexChanged);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 39;
            this.label2.Text = "Устройство:";
            //
            // lbEquipmentBrand
            //
            this.lbEquipmentBrand.AutoSize = true;
            this.lbEquipmentBrand.Location = new System.Drawing.Point(100, 8);
            this.lbEquipmentBrand.Name = "lbEquipmentBrand";
            this.lbEquipmentBrand.Size = new System.Drawing.Size(100, 13);
            this.lbEquipmentBrand.TabIndex = 40;
            this.lbEquipmentBrand.Text = "Марка устройства";
            //
            // lbLsType
            //
            this.lbLsType.AutoSize = true;
            this.lbLsType.Location = new System.Drawing.Point(100, 33);
            this.lbLsType.Name = "lbLsType";
            this.lbLsType.Size = new System.Drawing.Size(92, 13);
            this.lbLsType.TabIndex = 41;
            this.lbLsType.Text = "Тип линии связи";
            //
            // ConnectEqForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(291, 169);
            this.Controls.Add(this.lbLsType);
            this.Controls.Add(this.lbEquipmentBrand);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.bnConnectCables);
            this.Controls.Add(this.rtbCableDescription);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.cbUserLsName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectEqForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Подключение кабеля";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectEqFormFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Holds LsSegment.ToString() of the last selected segment, or "exit" once the form closes
        /// without the connect button.
        /// </summary>
        public string SelectedCablesInfo { get; set; }

        public List<LsSegment> LimitsLsSegms { get; set; }

        public List<Port> EquipPorts { get; set; }

        public string PpkNum { get; set; }

        public BaseEquipment Equipment { get; set; }

        public LsSegment CurLsSegment { get; set; }

        /// <summary>
        /// Candidate segments built by InitForm: each matching limit segment, or one placeholder
        /// per port. Their UserLsName values are what the combo box lists.
        /// </summary>
        public List<LsSegment> FullInfoLsSegms { get; set; }

        /// <summary>
        /// Config section keyed by line type. Element 0 of each value is the display name compared
        /// with lbLsType.Text; element 1 is the descriptor name passed to the name generator.
        /// </summary>
        private Dictionary<string, List<string>> LsParamsCollection { get; set; }

        public ConnectEqForm(List<LsSegment> limitsLsSegms, List<Port> equipPorts, string ppkNum,
            BaseEquipment equipment, LsSegment curLsSegment)
        {
            this.LsParamsCollection = new Dictionary<string, List<string>>();
            this.FullInfoLsSegms = new List<LsSegment>();
            this.LimitsLsSegms = limitsLsSegms;
            this.EquipPorts = equipPorts;
            this.PpkNum = ppkNum;
            this.Equipment = equipment;
            this.CurLsSegment = curLsSegment;
            // InitializeComponent must run before InitForm, which writes into the labels and combo
            // box that it creates.
            this.InitializeComponent();
            this.InitForm();
        }

        private void InitForm()
        {
            // Falls back to the equipment name when the brand is an empty string.
            this.lbEquipmentBrand.Text = this.Equipment.Brand != string.Empty ? this.Equipment.Brand
                : this.Equipment.Name;
            foreach (Port port in this.EquipPorts.Where(x => x.SupportedLsTypes.Contains(this.CurLsSegment.LsType)))
            {
                bool isSegmentExistsInLimitsLsSegms = false;
                foreach (LsSegment limitsLsSegm in this.LimitsLsSegms)
                {
                    // A limit segment counts when its descriptor id is not "0" and its name and
                    // type match the port's connected line. Several can match, and each one is
                    // added.
                    if (limitsLsSegm.IdDescr != "0" &&
                        limitsLsSegm.LsName == port.ConnectedLsName && limitsLsSegm.LsType == this.CurLsSegment.LsType)
                    {
                        this.FullInfoLsSegms.Add(limitsLsSegm);
                        isSegmentExistsInLimitsLsSegms = true;
                    }
                }

                if (!isSegmentExistsInLimitsLsSegms)
                {
                    // No existing segment matched, so a placeholder with descriptor id "0" is
                    // built from the port's connected name. Its names are regenerated below if
                    // that name is absent from LimitsLsSegms.
                    this.FullInfoLsSegms.Add(new LsSegment(port.ConnectedLsName, "", this.CurLsSegment.LsType, "",
                        "0", "", "", "", 0));
                }
            }

            this.LsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            // Indexing throws KeyNotFoundException if the config section has no entry for the
            // current type.
            this.lbLsType.Text = this.LsParamsCollection[this.CurLsSegment.LsType][0];
            if (this.lbLsType != null)
            {
                this.cbUserLsName.Items.Clear();
                List<string> createdLsNameList = new List<string>();
                foreach (KeyValuePair<string, List<string>> keyValuePair in this.LsParamsCollection)
                {
                    // Matching is by display name, so every config key sharing that name is
                    // processed, and each appends to the same combo box.
                    if (this.lbLsType.Text == keyValuePair.Value[0])
                    {
                        int iterator = 0;
                        foreach (LsSegment fullInfo in this.FullInfoLsSegms)
                        {
                            if (fullInfo.LsType == keyValuePair.Key)
                            {
                                iterator++;
                                bool isSegmentExistsInLimitsLsSegms = false;
                                foreach (LsSegment limitsLsSegm in this.LimitsLsSegms)
                                {
                                    // A segment whose name already appears in LimitsLsSegms takes
                                    // that entry's user name and is listed as occupied instead of
                                    // being renamed.
                                    if (limitsLsSegm.LsName == fullInfo.LsName)
                                    {
                                        isSegmentExistsInLimitsLsSegms = true;
                                        fullInfo.UserLsName = limitsLsSegm.UserLsName;
                                        break;
                                    }
                                }

                                if (!isSegmentExistsInLimitsLsSegms)
                                {
                                    string descriptorName = keyValuePair.Value[1];
                                    // The new line name must differ from names generated earlier
                                    // in this loop and from every name in LimitsLsSegms, so two
                                    // placeholders never receive the same name.
                                    var freeLsName = GenLsHelper.GetFreeLsNameEquip(descriptorName, keyValuePair.Key,
                                        this.PpkNum, "", false,
                                        createdLsNameList
                                            .Concat(this.LimitsLsSegms
                                                .Select(x => x.LsName)).ToList(),
                                        this.Equipment as BaseNamedEquipment);
                                    if (freeLsName == null)
                                    {
                                        // A null from the generator ends InitForm at once, leaving
                                        // only the items added so far and no selection for this
                                        // key.
                                        return;
                                    }

                                    fullInfo.LsName = freeLsName;
                                    createdLsNameList.Add(freeLsName);
                                    List<string> itemsUserLsName = new List<string>();
                                    foreach (object obj in this.cbUserLsName.Items)
                                    {
                                        // Strips the occupied marker so that comparisons use bare
                                        // user names.
                                        itemsUserLsName.Add(obj.ToString().RemoveFromEnd("(занят)").Trim());
                                    }

                                    // The user-facing name is checked against names already in the
                                    // combo box and all user names in LimitsLsSegms. Unlike the
                                    // line-name call, no equipment is passed.
                                    var freeUserLsNameEquip = GenLsHelper.GetFreeLsNameEquip(descriptorName,
                                        keyValuePair.Key, this.PpkNum, freeLsName, false,
                                        itemsUserLsName
                                            .Concat(this.LimitsLsSegms
                                                .Select(x => x.UserLsName)).ToList(), null);
                                    if (freeUserLsNameEquip == null)
                                    {
                                        return;
                                    }

                                    fullInfo.UserLsName = freeUserLsNameEquip;
                                    this.cbUserLsName.Items.Add(fullInfo.UserLsName);
                                }
                                else
                                {
                                    this.cbUserLsName.Items.Add(fullInfo.UserLsName + " (занят)");
                                }

                                // На этом моменте у fullInfo появляется имя линии связи для отображения на форме                                            
                            }
                        }

                        if (this.cbUserLsName.Items.Count > 0)
                        {
                            // Selecting the first item raises SelectedIndexChanged, which fills
                            // the cable description and SelectedCablesInfo.
                            this.cbUserLsName.SelectedIndex = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the selected item back to a segment by user name, with the occupied suffix removed.
        /// The first segment with that name wins.
        /// </summary>
        private void CbLsNameSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lbLsType != null && this.cbUserLsName.SelectedItem != null)
            {                
                this.rtbCableDescription.Clear();
                foreach (KeyValuePair<string, List<string>> keyValuePair in this.LsParamsCollection)
                {
                    if (this.lbLsType.Text == keyValuePair.Value[0])
                    {
                        foreach (LsSegment fullInfo in this.FullInfoLsSegms)
                        {
                            if (this.cbUserLsName.SelectedItem.ToString().RemoveFromEnd("(занят)").Trim() ==
                                fullInfo.UserLsName)
                            {
                                this.rtbCableDescription.Text = fullInfo.Cable.FullBrand;
                                this.SelectedCablesInfo = fullInfo.ToString();
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void BnConnectCablesClick(object sender, EventArgs e)
        {
            // Connection proceeds only after a selection has produced SelectedCablesInfo;
            // otherwise the click does nothing.
            if (this.cbUserLsName.Text != null
                && this.lbLsType.Text != null
                && !string.IsNullOrEmpty(this.SelectedCablesInfo))
            {
                // The flag is raised around Close because the FormClosing handler reads it while
                // Close runs. Resetting it afterwards makes any later close count as a cancel.
                this._isConnect = true;
                this.Close();
                this._isConnect = false;
            }
        }

        private void ConnectEqFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this._isConnect)
            {
                // The "exit" marker replaces any selected segment, so the caller sees that nothing
                // was connected. This covers the cancel button, Escape via CancelButton, and the
                // window's close box.
                this.SelectedCablesInfo = "exit";
            }
        }

        private void BtnCancelClick(object sender, EventArgs e)
        {
            // Closing here passes through FormClosing with _isConnect false, so SelectedCablesInfo
            // becomes "exit".
            this.Close();
        }
    }
}
