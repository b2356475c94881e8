namespace DALVORIX.forms
{
    partial class EditWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditWindow));
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbActionName = new System.Windows.Forms.ComboBox();
            this.cbActionArea = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chBxSelectAll = new System.Windows.Forms.CheckBox();
            this.dgvLsList = new System.Windows.Forms.DataGridView();
            this.IsSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.UserLsName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LsName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LsType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LsLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CbCableDescription = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.TbCableDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnExecute = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnAddNewCable = new System.Windows.Forms.Button();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLsList)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Область действия:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Действие:";
            // 
            // cbActionName
            // 
            this.cbActionName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbActionName.FormattingEnabled = true;
            this.cbActionName.Location = new System.Drawing.Point(118, 6);
            this.cbActionName.Name = "cbActionName";
            this.cbActionName.Size = new System.Drawing.Size(182, 21);
            this.cbActionName.TabIndex = 5;
            this.cbActionName.SelectedIndexChanged += new System.EventHandler(this.CbActionNameSelectedIndexChanged);
            // 
            // cbActionArea
            // 
            this.cbActionArea.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbActionArea.FormattingEnabled = true;
            this.cbActionArea.Location = new System.Drawing.Point(118, 33);
            this.cbActionArea.Name = "cbActionArea";
            this.cbActionArea.Size = new System.Drawing.Size(182, 21);
            this.cbActionArea.TabIndex = 4;
            this.cbActionArea.SelectedIndexChanged += new System.EventHandler(this.CbActionAreaSelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.chBxSelectAll);
            this.groupBox2.Controls.Add(this.dgvLsList);
            this.groupBox2.Location = new System.Drawing.Point(8, 73);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(599, 158);
            this.groupBox2.TabIndex = 56;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Выбранные кабели";
            // 
            // chBxSelectAll
            // 
            this.chBxSelectAll.AutoSize = true;
            this.chBxSelectAll.Location = new System.Drawing.Point(10, 23);
            this.chBxSelectAll.Name = "chBxSelectAll";
            this.chBxSelectAll.Size = new System.Drawing.Size(15, 14);
            this.chBxSelectAll.TabIndex = 1;
            this.chBxSelectAll.UseVisualStyleBackColor = true;
            this.chBxSelectAll.CheckedChanged += new System.EventHandler(this.chBxSelectAll_CheckedChanged);
            // 
            // dgvLsList
            // 
            this.dgvLsList.AllowUserToAddRows = false;
            this.dgvLsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvLsList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvLsList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IsSelect,
            this.UserLsName,
            this.LsName,
            this.LsType,
            this.LsLength,
            this.CbCableDescription,
            this.TbCableDescription});
            this.dgvLsList.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvLsList.Location = new System.Drawing.Point(6, 19);
            this.dgvLsList.MultiSelect = false;
            this.dgvLsList.Name = "dgvLsList";
            this.dgvLsList.RowHeadersVisible = false;
            this.dgvLsList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvLsList.Size = new System.Drawing.Size(587, 133);
            this.dgvLsList.TabIndex = 0;
            this.dgvLsList.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvLsList_CellBeginEdit);
            this.dgvLsList.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvLsList_CellDoubleClick);
            this.dgvLsList.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvLsList_CellEndEdit);
            // 
            // IsSelect
            // 
            this.IsSelect.FillWeight = 80F;
            this.IsSelect.Frozen = true;
            this.IsSelect.HeaderText = "";
            this.IsSelect.MinimumWidth = 20;
            this.IsSelect.Name = "IsSelect";
            this.IsSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.IsSelect.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.IsSelect.Width = 20;
            // 
            // UserLsName
            // 
            this.UserLsName.Frozen = true;
            this.UserLsName.HeaderText = "Маркировка";
            this.UserLsName.Name = "UserLsName";
            // 
            // LsName
            // 
            this.LsName.Frozen = true;
            this.LsName.HeaderText = "МарикровкаСистемная";
            this.LsName.Name = "LsName";
            this.LsName.ReadOnly = true;
            this.LsName.Visible = false;
            // 
            // LsType
            // 
            this.LsType.Frozen = true;
            this.LsType.HeaderText = "Тип ЛС";
            this.LsType.Name = "LsType";
            this.LsType.ReadOnly = true;
            // 
            // LsLength
            // 
            this.LsLength.Frozen = true;
            this.LsLength.HeaderText = "Длина, м ";
            this.LsLength.Name = "LsLength";
            this.LsLength.ReadOnly = true;
            this.LsLength.Width = 80;
            // 
            // CbCableDescription
            // 
            this.CbCableDescription.DropDownWidth = 340;
            this.CbCableDescription.Frozen = true;
            this.CbCableDescription.HeaderText = "Описание кабеля ";
            this.CbCableDescription.Name = "CbCableDescription";
            this.CbCableDescription.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.CbCableDescription.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.CbCableDescription.Width = 280;
            // 
            // TbCableDescription
            // 
            this.TbCableDescription.Frozen = true;
            this.TbCableDescription.HeaderText = "Описание кабеля";
            this.TbCableDescription.Name = "TbCableDescription";
            this.TbCableDescription.ReadOnly = true;
            this.TbCableDescription.Width = 280;
            // 
            // btnExecute
            // 
            this.btnExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExecute.Location = new System.Drawing.Point(376, 234);
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.Size = new System.Drawing.Size(113, 25);
            this.btnExecute.TabIndex = 57;
            this.btnExecute.Text = "ОК";
            this.btnExecute.UseVisualStyleBackColor = true;
            this.btnExecute.Click += new System.EventHandler(this.BtnExecuteClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(495, 234);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 25);
            this.btnCancel.TabIndex = 58;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnExitClick);
            // 
            // btnAddNewCable
            // 
            this.btnAddNewCable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddNewCable.Location = new System.Drawing.Point(465, 29);
            this.btnAddNewCable.Name = "btnAddNewCable";
            this.btnAddNewCable.Size = new System.Drawing.Size(139, 25);
            this.btnAddNewCable.TabIndex = 59;
            this.btnAddNewCable.Text = "Добавить марку кабеля";
            this.btnAddNewCable.UseVisualStyleBackColor = true;
            this.btnAddNewCable.Click += new System.EventHandler(this.BtnAddNewCableClick);
            // 
            // EditWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(611, 262);
            this.Controls.Add(this.btnAddNewCable);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExecute);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbActionName);
            this.Controls.Add(this.cbActionArea);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(700, 600);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(627, 300);
            this.Name = "EditWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Редактирование кабеля";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditWindowFormClosing);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLsList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbActionName;
        private System.Windows.Forms.ComboBox cbActionArea;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.DataGridView dgvLsList;
        private System.Windows.Forms.Button btnExecute;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAddNewCable;
        private System.Windows.Forms.CheckBox chBxSelectAll;
        private System.Windows.Forms.DataGridViewCheckBoxColumn IsSelect;
        private System.Windows.Forms.DataGridViewTextBoxColumn UserLsName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LsName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LsType;
        private System.Windows.Forms.DataGridViewTextBoxColumn LsLength;
        private System.Windows.Forms.DataGridViewComboBoxColumn CbCableDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn TbCableDescription;
    }
}
