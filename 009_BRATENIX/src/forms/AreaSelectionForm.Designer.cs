namespace BRATENIX.forms
{
    partial class AreaSelectionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AreaSelectionForm));
            this.rbAllDrawings = new System.Windows.Forms.RadioButton();
            this.rbSelectedDrawing = new System.Windows.Forms.RadioButton();
            this.rbSelectedAreas = new System.Windows.Forms.RadioButton();
            this.rbUserSeletion = new System.Windows.Forms.RadioButton();
            this.chLtBxDwgs = new System.Windows.Forms.CheckedListBox();
            this.chLtBxAreas = new System.Windows.Forms.CheckedListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.chBxSplitByAreas = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbAllDrawings
            // 
            this.rbAllDrawings.AutoSize = true;
            this.rbAllDrawings.Location = new System.Drawing.Point(12, 13);
            this.rbAllDrawings.Name = "rbAllDrawings";
            this.rbAllDrawings.Size = new System.Drawing.Size(88, 17);
            this.rbAllDrawings.TabIndex = 0;
            this.rbAllDrawings.TabStop = true;
            this.rbAllDrawings.Text = "Весь проект";
            this.rbAllDrawings.UseVisualStyleBackColor = true;
            // 
            // rbSelectedDrawing
            // 
            this.rbSelectedDrawing.AutoSize = true;
            this.rbSelectedDrawing.Location = new System.Drawing.Point(12, 36);
            this.rbSelectedDrawing.Name = "rbSelectedDrawing";
            this.rbSelectedDrawing.Size = new System.Drawing.Size(129, 17);
            this.rbSelectedDrawing.TabIndex = 1;
            this.rbSelectedDrawing.TabStop = true;
            this.rbSelectedDrawing.Text = "Выбранные чертежи";
            this.rbSelectedDrawing.UseVisualStyleBackColor = true;
            this.rbSelectedDrawing.CheckedChanged += new System.EventHandler(this.rbSelectedDrawing_CheckedChanged);
            // 
            // rbSelectedAreas
            // 
            this.rbSelectedAreas.AutoSize = true;
            this.rbSelectedAreas.Location = new System.Drawing.Point(12, 136);
            this.rbSelectedAreas.Name = "rbSelectedAreas";
            this.rbSelectedAreas.Size = new System.Drawing.Size(128, 17);
            this.rbSelectedAreas.TabIndex = 2;
            this.rbSelectedAreas.TabStop = true;
            this.rbSelectedAreas.Text = "Выбранные области";
            this.rbSelectedAreas.UseVisualStyleBackColor = true;
            this.rbSelectedAreas.CheckedChanged += new System.EventHandler(this.rbSelectedAreas_CheckedChanged);
            // 
            // rbUserSeletion
            // 
            this.rbUserSeletion.AutoSize = true;
            this.rbUserSeletion.Location = new System.Drawing.Point(12, 265);
            this.rbUserSeletion.Name = "rbUserSeletion";
            this.rbUserSeletion.Size = new System.Drawing.Size(109, 17);
            this.rbUserSeletion.TabIndex = 3;
            this.rbUserSeletion.TabStop = true;
            this.rbUserSeletion.Text = "Указать рамкой";
            this.rbUserSeletion.UseVisualStyleBackColor = true;
            // 
            // chLtBxDwgs
            // 
            this.chLtBxDwgs.CheckOnClick = true;
            this.chLtBxDwgs.FormattingEnabled = true;
            this.chLtBxDwgs.Location = new System.Drawing.Point(12, 60);
            this.chLtBxDwgs.Name = "chLtBxDwgs";
            this.chLtBxDwgs.Size = new System.Drawing.Size(217, 64);
            this.chLtBxDwgs.TabIndex = 4;
            // 
            // chLtBxAreas
            // 
            this.chLtBxAreas.CheckOnClick = true;
            this.chLtBxAreas.FormattingEnabled = true;
            this.chLtBxAreas.Location = new System.Drawing.Point(12, 160);
            this.chLtBxAreas.Name = "chLtBxAreas";
            this.chLtBxAreas.Size = new System.Drawing.Size(217, 64);
            this.chLtBxAreas.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chBxSplitByAreas);
            this.groupBox1.Controls.Add(this.rbAllDrawings);
            this.groupBox1.Controls.Add(this.chLtBxAreas);
            this.groupBox1.Controls.Add(this.rbSelectedDrawing);
            this.groupBox1.Controls.Add(this.chLtBxDwgs);
            this.groupBox1.Controls.Add(this.rbSelectedAreas);
            this.groupBox1.Controls.Add(this.rbUserSeletion);
            this.groupBox1.Location = new System.Drawing.Point(8, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(238, 290);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(128, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(118, 25);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(8, 298);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(118, 25);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "ОК";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // chBxSplitByAreas
            // 
            this.chBxSplitByAreas.AutoSize = true;
            this.chBxSplitByAreas.Location = new System.Drawing.Point(12, 230);
            this.chBxSplitByAreas.Name = "chBxSplitByAreas";
            this.chBxSplitByAreas.Size = new System.Drawing.Size(214, 17);
            this.chBxSplitByAreas.TabIndex = 6;
            this.chBxSplitByAreas.Text = "Разбить спецификацию по областям";
            this.chBxSplitByAreas.UseVisualStyleBackColor = true;
            // 
            // AreaSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(250, 329);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AreaSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выбор области поиска";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AreaSelectionForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.RadioButton rbAllDrawings;
        private System.Windows.Forms.RadioButton rbSelectedDrawing;
        private System.Windows.Forms.RadioButton rbSelectedAreas;
        private System.Windows.Forms.RadioButton rbUserSeletion;
        private System.Windows.Forms.CheckedListBox chLtBxDwgs;
        private System.Windows.Forms.CheckedListBox chLtBxAreas;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.CheckBox chBxSplitByAreas;
    }
}
