namespace BRATENIX.forms
{
    partial class AreaEditorForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AreaEditorForm));
            this.tbAreaName = new System.Windows.Forms.TextBox();
            this.cbSelectionType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnShowAndAddArea = new System.Windows.Forms.Button();
            this.btnRemoveArea = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.сhLtBxAreas = new System.Windows.Forms.CheckedListBox();
            this.btnRename = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbAreaName
            // 
            this.tbAreaName.Location = new System.Drawing.Point(113, 12);
            this.tbAreaName.Name = "tbAreaName";
            this.tbAreaName.Size = new System.Drawing.Size(137, 20);
            this.tbAreaName.TabIndex = 0;
            // 
            // cbSelectionType
            // 
            this.cbSelectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSelectionType.FormattingEnabled = true;
            this.cbSelectionType.Location = new System.Drawing.Point(113, 38);
            this.cbSelectionType.Name = "cbSelectionType";
            this.cbSelectionType.Size = new System.Drawing.Size(137, 21);
            this.cbSelectionType.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Название области:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Способ указания:";
            // 
            // btnShowAndAddArea
            // 
            this.btnShowAndAddArea.Location = new System.Drawing.Point(135, 70);
            this.btnShowAndAddArea.Name = "btnShowAndAddArea";
            this.btnShowAndAddArea.Size = new System.Drawing.Size(115, 25);
            this.btnShowAndAddArea.TabIndex = 4;
            this.btnShowAndAddArea.Text = "Указать";
            this.btnShowAndAddArea.UseVisualStyleBackColor = true;
            this.btnShowAndAddArea.Click += new System.EventHandler(this.btnShowAndAddArea_Click);
            // 
            // btnRemoveArea
            // 
            this.btnRemoveArea.Location = new System.Drawing.Point(12, 216);
            this.btnRemoveArea.Name = "btnRemoveArea";
            this.btnRemoveArea.Size = new System.Drawing.Size(115, 25);
            this.btnRemoveArea.TabIndex = 5;
            this.btnRemoveArea.Text = "Удалить";
            this.btnRemoveArea.UseVisualStyleBackColor = true;
            this.btnRemoveArea.Click += new System.EventHandler(this.btnRemoveArea_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(135, 216);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(115, 25);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // сhLtBxAreas
            // 
            this.сhLtBxAreas.CheckOnClick = true;
            this.сhLtBxAreas.FormattingEnabled = true;
            this.сhLtBxAreas.Location = new System.Drawing.Point(12, 101);
            this.сhLtBxAreas.Name = "сhLtBxAreas";
            this.сhLtBxAreas.Size = new System.Drawing.Size(238, 109);
            this.сhLtBxAreas.TabIndex = 7;
            this.сhLtBxAreas.SelectedIndexChanged += new System.EventHandler(this.сhLtBxAreas_SelectedIndexChanged);
            // 
            // btnRename
            // 
            this.btnRename.Location = new System.Drawing.Point(12, 70);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(115, 25);
            this.btnRename.TabIndex = 8;
            this.btnRename.Text = "Переименовать";
            this.btnRename.UseVisualStyleBackColor = true;
            this.btnRename.Click += new System.EventHandler(this.bnRename_Click);
            // 
            // AreaEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(257, 248);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.сhLtBxAreas);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRemoveArea);
            this.Controls.Add(this.btnShowAndAddArea);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbSelectionType);
            this.Controls.Add(this.tbAreaName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AreaEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Области ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AreaEditorForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbAreaName;
        private System.Windows.Forms.ComboBox cbSelectionType;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnShowAndAddArea;
        private System.Windows.Forms.Button btnRemoveArea;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckedListBox сhLtBxAreas;
        private System.Windows.Forms.Button btnRename;
    }
}
