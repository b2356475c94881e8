/*
 * A WinForms dialog that lists the lines passing through a point, one entry per line, and reports
 * which one the cable being laid connects to. The constructor removes duplicate segments before
 * the controls are built. InitForm then fills the combo box, and each selection change updates the
 * type label, the cable description and SelectedCablesInfo. Pressing Connect sets a flag around
 * Close so that FormClosing keeps that segment string; any other close, including Cancel and
 * Escape, replaces it with "exit".
 */
namespace CYDATRO.forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using ModulesLibrary.LsItems;
    using ModulesLibrary.Names;
    using ModulesLibrary.utils;

    /// <summary>
    /// Выбор кабеля в точке, к которому подключается прокладываемый кабель. Выбранная линия
    /// возвращается строкой сегмента, закрытие без подключения - "exit".
    /// </summary>
    public class ConnectCablesForm : Form
    {
        /// <summary>
        /// Read only by ConnectCablesFormFormClosing, to tell the Connect button's close apart from
        /// any other close.
        /// </summary>
        private bool _isConnect;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bnConnectCables;
        private System.Windows.Forms.RichTextBox rtbCableDescription;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cbUserLsName;
        private System.Windows.Forms.Button btnCancel;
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
                new System.ComponentModel.ComponentResourceManager(typeof(ConnectCablesForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.bnConnectCables = new System.Windows.Forms.Button();
            this.rtbCableDescription = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.cbUserLsName = new System.Windows.Forms.ComboBox();
            this.lbLsType = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(182, 116);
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
            this.bnConnectCables.Location = new System.Drawing.Point(72, 116);
            this.bnConnectCables.Name = "bnConnectCables";
            this.bnConnectCables.Size = new System.Drawing.Size(104, 23);
            this.bnConnectCables.TabIndex = 37;
            this.bnConnectCables.Text = "Подключить";
            this.bnConnectCables.UseVisualStyleBackColor = true;
            this.bnConnectCables.Click += new System.EventHandler(this.BnConnectCablesClick);
            //
            // rtbCableDescription
            //
            this.rtbCableDescription.Location = new System.Drawing.Point(103, 59);
            this.rtbCableDescription.Name = "rtbCableDescription";
            this.rtbCableDescription.ReadOnly = true;
            this.rtbCableDescription.Size = new System.Drawing.Size(183, 51);
            this.rtbCableDescription.TabIndex = 36;
            this.rtbCableDescription.Text = "";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 13);
            this.label1.TabIndex = 35;
            this.label1.Text = "Описание кабеля:";
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 10);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 13);
            this.label8.TabIndex = 33;
            this.label8.Text = "Маркировка:";
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 36);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "Тип линии связи:";
            //
            // cbUserLsName
            //
            this.cbUserLsName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserLsName.FormattingEnabled = true;
            this.cbUserLsName.Location = new System.Drawing.Point(103, 7);
            this.cbUserLsName.Name = "cbUserLsName";
            this.cbUserLsName.Size = new System.Drawing.Size(183, 21);
            this.cbUserLsName.TabIndex = 31;
            this.cbUserLsName.SelectedIndexChanged += new System.EventHandler(this.CbUserLsNameSelectedIndexChanged);
            //
            // lbLsType
            //
            this.lbLsType.AutoSize = true;
            this.lbLsType.Location = new System.Drawing.Point(100, 36);
            this.lbLsType.Name = "lbLsType";
            this.lbLsType.Size = new System.Drawing.Size(92, 13);
            this.lbLsType.TabIndex = 41;
            this.lbLsType.Text = "Тип линии связи";
            //
            // ConnectCablesForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(291, 144);
            this.Controls.Add(this.lbLsType);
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
            this.Name = "ConnectCablesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Подключение к кабелю";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectCablesFormFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Segment string of the current selection, or "exit" after any close that does not come
        /// from Connect; with an empty list it stays null until the form closes.
        /// </summary>
        public string SelectedCablesInfo { get; set; }

        public List<LsSegment> LsSegments { get; set; }

        /// <summary>
        /// Line type settings keyed by type code; element 0 is the name shown for the type, and a
        /// type without an entry is shown by its code.
        /// </summary>
        private Dictionary<string, List<string>> LsParamsCollection { get; set; }

        public ConnectCablesForm(List<LsSegment> lsSegments)
        {
            // Через точку линия проходит несколькими сегментами: в списке каждая линия (тип и имя)
            // один раз, первым ее сегментом.
            this.LsSegments = new List<LsSegment>();
            foreach (LsSegment segment in lsSegments)
            {
                if (!this.LsSegments.Any(x => x.LsType == segment.LsType && x.LsName == segment.LsName))
                    this.LsSegments.Add(segment);
            }
            // The controls must exist before InitForm adds the items to them.
            this.InitializeComponent();
            this.InitForm();
        }

        private void InitForm()
        {
            this.LsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            foreach (LsSegment segment in this.LsSegments)
            {
                this.cbUserLsName.Items.Add(segment.UserLsName);
            }

            if (this.cbUserLsName.Items.Count > 0)
            {
                // Selecting the first item fills the type, the description and SelectedCablesInfo.
                this.cbUserLsName.SelectedIndex = 0;
            }
        }

        private void CbUserLsNameSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbUserLsName.SelectedIndex >= 0)
            {
                // Items were added in LsSegments order, so the item index is the segment index.
                LsSegment segment = this.LsSegments[this.cbUserLsName.SelectedIndex];
                this.lbLsType.Text = this.LsParamsCollection.ContainsKey(segment.LsType)
                    ? this.LsParamsCollection[segment.LsType][0] : segment.LsType;
                Cable cable = segment.Cable;
                // A segment without a cable shows Cable.NoBrand instead of a brand.
                this.rtbCableDescription.Text = cable == null ? Cable.NoBrand : cable.FullBrand;
                this.SelectedCablesInfo = segment.ToString();
            }
        }

        private void BnConnectCablesClick(object sender, EventArgs e)
        {
            if (this.cbUserLsName.SelectedIndex >= 0)
            {
                // The flag is true only while Close raises FormClosing, which then keeps the choice.
                this._isConnect = true;
                this.Close();
                this._isConnect = false;
            }
        }

        private void ConnectCablesFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this._isConnect)
            {
                this.SelectedCablesInfo = "exit";
            }
        }

        /// <summary>
        /// Only closes the form; FormClosing then sets "exit" because the flag is false.
        /// </summary>
        private void BtnCancelClick(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
