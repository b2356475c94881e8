namespace DALVORIX.forms
{
    partial class EditBlockForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditBlockForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnExecute = new System.Windows.Forms.Button();
            this.tcItems = new System.Windows.Forms.TabControl();
            this.tpEquipments = new System.Windows.Forms.TabPage();
            this.tbPrefix = new System.Windows.Forms.TextBox();
            this.tbSuffix = new System.Windows.Forms.TextBox();
            this.lbPrefAndSufCaption = new System.Windows.Forms.Label();
            this.lbCeilingHeight = new System.Windows.Forms.Label();
            this.cbPowerValues = new System.Windows.Forms.ComboBox();
            this.lbPower = new System.Windows.Forms.Label();
            this.tbMountingHeight = new System.Windows.Forms.TextBox();
            this.lbMountingHeight = new System.Windows.Forms.Label();
            this.lbCablingHeight = new System.Windows.Forms.Label();
            this.tbCablingHeight = new System.Windows.Forms.TextBox();
            this.lbPosText = new System.Windows.Forms.Label();
            this.cbCeilingHeight = new System.Windows.Forms.ComboBox();
            this.tpRisers = new System.Windows.Forms.TabPage();
            this.tbRiserHeight = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tpBreaks = new System.Windows.Forms.TabPage();
            this.tbBreakLength = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tcItems.SuspendLayout();
            this.tpEquipments.SuspendLayout();
            this.tpRisers.SuspendLayout();
            this.tpBreaks.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(135, 241);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(125, 25);
            this.btnCancel.TabIndex = 60;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnExecute
            // 
            this.btnExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExecute.Location = new System.Drawing.Point(5, 241);
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.Size = new System.Drawing.Size(124, 25);
            this.btnExecute.TabIndex = 59;
            this.btnExecute.Text = "ОК";
            this.btnExecute.UseVisualStyleBackColor = true;
            this.btnExecute.Click += new System.EventHandler(this.btnExecute_Click);
            // 
            // tcItems
            // 
            this.tcItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcItems.Controls.Add(this.tpEquipments);
            this.tcItems.Controls.Add(this.tpRisers);
            this.tcItems.Controls.Add(this.tpBreaks);
            this.tcItems.Location = new System.Drawing.Point(1, 1);
            this.tcItems.Name = "tcItems";
            this.tcItems.SelectedIndex = 0;
            this.tcItems.Size = new System.Drawing.Size(259, 234);
            this.tcItems.TabIndex = 61;
            // 
            // tpEquipments
            // 
            this.tpEquipments.Controls.Add(this.tbPrefix);
            this.tpEquipments.Controls.Add(this.tbSuffix);
            this.tpEquipments.Controls.Add(this.lbPrefAndSufCaption);
            this.tpEquipments.Controls.Add(this.lbCeilingHeight);
            this.tpEquipments.Controls.Add(this.cbPowerValues);
            this.tpEquipments.Controls.Add(this.lbPower);
            this.tpEquipments.Controls.Add(this.tbMountingHeight);
            this.tpEquipments.Controls.Add(this.lbMountingHeight);
            this.tpEquipments.Controls.Add(this.lbCablingHeight);
            this.tpEquipments.Controls.Add(this.tbCablingHeight);
            this.tpEquipments.Controls.Add(this.lbPosText);
            this.tpEquipments.Controls.Add(this.cbCeilingHeight);
            this.tpEquipments.Location = new System.Drawing.Point(4, 22);
            this.tpEquipments.Name = "tpEquipments";
            this.tpEquipments.Padding = new System.Windows.Forms.Padding(3);
            this.tpEquipments.Size = new System.Drawing.Size(251, 208);
            this.tpEquipments.TabIndex = 0;
            this.tpEquipments.Text = "Оборудование ( )";
            this.tpEquipments.UseVisualStyleBackColor = true;
            // 
            // tbPrefix
            // 
            this.tbPrefix.Location = new System.Drawing.Point(42, 97);
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.Size = new System.Drawing.Size(70, 20);
            this.tbPrefix.TabIndex = 10;
            this.tbPrefix.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbSuffix
            // 
            this.tbSuffix.Location = new System.Drawing.Point(146, 97);
            this.tbSuffix.Name = "tbSuffix";
            this.tbSuffix.Size = new System.Drawing.Size(79, 20);
            this.tbSuffix.TabIndex = 14;
            this.tbSuffix.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbPrefAndSufCaption
            // 
            this.lbPrefAndSufCaption.AutoSize = true;
            this.lbPrefAndSufCaption.Location = new System.Drawing.Point(28, 81);
            this.lbPrefAndSufCaption.Name = "lbPrefAndSufCaption";
            this.lbPrefAndSufCaption.Size = new System.Drawing.Size(205, 13);
            this.lbPrefAndSufCaption.TabIndex = 9;
            this.lbPrefAndSufCaption.Text = "Префикс и суффикс поз. обозначения:";
            // 
            // lbCeilingHeight
            // 
            this.lbCeilingHeight.AutoSize = true;
            this.lbCeilingHeight.Location = new System.Drawing.Point(28, 160);
            this.lbCeilingHeight.Name = "lbCeilingHeight";
            this.lbCeilingHeight.Size = new System.Drawing.Size(110, 13);
            this.lbCeilingHeight.TabIndex = 7;
            this.lbCeilingHeight.Text = "Высота помещения:";
            // 
            // cbPowerValues
            // 
            this.cbPowerValues.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPowerValues.FormattingEnabled = true;
            this.cbPowerValues.Location = new System.Drawing.Point(42, 136);
            this.cbPowerValues.Name = "cbPowerValues";
            this.cbPowerValues.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbPowerValues.Size = new System.Drawing.Size(70, 21);
            this.cbPowerValues.TabIndex = 6;
            // 
            // lbPower
            // 
            this.lbPower.AutoSize = true;
            this.lbPower.Location = new System.Drawing.Point(28, 120);
            this.lbPower.Name = "lbPower";
            this.lbPower.Size = new System.Drawing.Size(81, 13);
            this.lbPower.TabIndex = 5;
            this.lbPower.Text = "Мощность, Вт:";
            // 
            // tbMountingHeight
            // 
            this.tbMountingHeight.Location = new System.Drawing.Point(43, 19);
            this.tbMountingHeight.Name = "tbMountingHeight";
            this.tbMountingHeight.Size = new System.Drawing.Size(182, 20);
            this.tbMountingHeight.TabIndex = 2;
            this.tbMountingHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbMountingHeight
            // 
            this.lbMountingHeight.AutoSize = true;
            this.lbMountingHeight.Location = new System.Drawing.Point(28, 3);
            this.lbMountingHeight.Name = "lbMountingHeight";
            this.lbMountingHeight.Size = new System.Drawing.Size(117, 13);
            this.lbMountingHeight.TabIndex = 1;
            this.lbMountingHeight.Text = "Высота установки, м:";
            // 
            // lbCablingHeight
            // 
            this.lbCablingHeight.AutoSize = true;
            this.lbCablingHeight.Location = new System.Drawing.Point(28, 41);
            this.lbCablingHeight.Name = "lbCablingHeight";
            this.lbCablingHeight.Size = new System.Drawing.Size(158, 13);
            this.lbCablingHeight.TabIndex = 3;
            this.lbCablingHeight.Text = "Высота прокладки кабеля, м:";
            // 
            // tbCablingHeight
            // 
            this.tbCablingHeight.Location = new System.Drawing.Point(43, 58);
            this.tbCablingHeight.Name = "tbCablingHeight";
            this.tbCablingHeight.Size = new System.Drawing.Size(182, 20);
            this.tbCablingHeight.TabIndex = 4;
            this.tbCablingHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbPosText
            // 
            this.lbPosText.AutoSize = true;
            this.lbPosText.Location = new System.Drawing.Point(114, 100);
            this.lbPosText.Name = "lbPosText";
            this.lbPosText.Size = new System.Drawing.Size(32, 13);
            this.lbPosText.TabIndex = 13;
            this.lbPosText.Text = "BIAD";
            // 
            // cbCeilingHeight
            // 
            this.cbCeilingHeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCeilingHeight.FormattingEnabled = true;
            this.cbCeilingHeight.Location = new System.Drawing.Point(42, 178);
            this.cbCeilingHeight.Name = "cbCeilingHeight";
            this.cbCeilingHeight.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbCeilingHeight.Size = new System.Drawing.Size(132, 21);
            this.cbCeilingHeight.TabIndex = 8;
            // 
            // tpRisers
            // 
            this.tpRisers.Controls.Add(this.tbRiserHeight);
            this.tpRisers.Controls.Add(this.label1);
            this.tpRisers.Location = new System.Drawing.Point(4, 22);
            this.tpRisers.Name = "tpRisers";
            this.tpRisers.Padding = new System.Windows.Forms.Padding(3);
            this.tpRisers.Size = new System.Drawing.Size(251, 208);
            this.tpRisers.TabIndex = 1;
            this.tpRisers.Text = "Стояки ( )";
            this.tpRisers.UseVisualStyleBackColor = true;
            // 
            // tbRiserHeight
            // 
            this.tbRiserHeight.Location = new System.Drawing.Point(42, 52);
            this.tbRiserHeight.Name = "tbRiserHeight";
            this.tbRiserHeight.Size = new System.Drawing.Size(182, 20);
            this.tbRiserHeight.TabIndex = 4;
            this.tbRiserHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Высота стояка, м:";
            // 
            // tpBreaks
            // 
            this.tpBreaks.Controls.Add(this.tbBreakLength);
            this.tpBreaks.Controls.Add(this.label2);
            this.tpBreaks.Location = new System.Drawing.Point(4, 22);
            this.tpBreaks.Name = "tpBreaks";
            this.tpBreaks.Padding = new System.Windows.Forms.Padding(3);
            this.tpBreaks.Size = new System.Drawing.Size(251, 208);
            this.tpBreaks.TabIndex = 2;
            this.tpBreaks.Text = "Разрывы ( )";
            this.tpBreaks.UseVisualStyleBackColor = true;
            // 
            // tbBreakLength
            // 
            this.tbBreakLength.Location = new System.Drawing.Point(46, 53);
            this.tbBreakLength.Name = "tbBreakLength";
            this.tbBreakLength.Size = new System.Drawing.Size(182, 20);
            this.tbBreakLength.TabIndex = 6;
            this.tbBreakLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(31, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Длина разрыва, м:";
            // 
            // EditBlockForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(261, 270);
            this.Controls.Add(this.tcItems);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExecute);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditBlockForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Редактирование свойств";
            this.tcItems.ResumeLayout(false);
            this.tpEquipments.ResumeLayout(false);
            this.tpEquipments.PerformLayout();
            this.tpRisers.ResumeLayout(false);
            this.tpRisers.PerformLayout();
            this.tpBreaks.ResumeLayout(false);
            this.tpBreaks.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnExecute;
        private System.Windows.Forms.TabControl tcItems;
        private System.Windows.Forms.TabPage tpEquipments;
        private System.Windows.Forms.TabPage tpRisers;
        private System.Windows.Forms.TabPage tpBreaks;
        private System.Windows.Forms.TextBox tbMountingHeight;
        private System.Windows.Forms.Label lbMountingHeight;
        private System.Windows.Forms.Label lbCablingHeight;
        private System.Windows.Forms.TextBox tbCablingHeight;
        private System.Windows.Forms.TextBox tbRiserHeight;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbBreakLength;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbPowerValues;
        private System.Windows.Forms.Label lbPower;
        private System.Windows.Forms.ComboBox cbCeilingHeight;
        private System.Windows.Forms.Label lbCeilingHeight;
        private System.Windows.Forms.Label lbPosText;
        private System.Windows.Forms.TextBox tbPrefix;
        private System.Windows.Forms.Label lbPrefAndSufCaption;
        private System.Windows.Forms.TextBox tbSuffix;
    }
}
