namespace BRATENIX.forms
{
    partial class HelpForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnOpenManual = new System.Windows.Forms.Button();
            this.btnOpenWebsite = new System.Windows.Forms.Button();
            this.rtbProgramInfo = new System.Windows.Forms.RichTextBox();
            this.btnOpenHistory = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOk.Location = new System.Drawing.Point(230, 195);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(134, 25);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "ОK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnOpenManual
            // 
            this.btnOpenManual.Location = new System.Drawing.Point(230, 49);
            this.btnOpenManual.Name = "btnOpenManual";
            this.btnOpenManual.Size = new System.Drawing.Size(134, 38);
            this.btnOpenManual.TabIndex = 10;
            this.btnOpenManual.Text = "Открыть руководство пользователя";
            this.btnOpenManual.UseVisualStyleBackColor = true;
            this.btnOpenManual.Click += new System.EventHandler(this.btnOpenManual_Click);
            // 
            // btnOpenWebsite
            // 
            this.btnOpenWebsite.Location = new System.Drawing.Point(230, 5);
            this.btnOpenWebsite.Name = "btnOpenWebsite";
            this.btnOpenWebsite.Size = new System.Drawing.Size(134, 38);
            this.btnOpenWebsite.TabIndex = 13;
            this.btnOpenWebsite.Text = "Сообщить об ошибке/предложить";
            this.btnOpenWebsite.UseVisualStyleBackColor = true;
            this.btnOpenWebsite.Click += new System.EventHandler(this.btnOpenWebsite_Click);
            // 
            // rtbProgramInfo
            // 
            this.rtbProgramInfo.Location = new System.Drawing.Point(3, 5);
            this.rtbProgramInfo.Name = "rtbProgramInfo";
            this.rtbProgramInfo.ReadOnly = true;
            this.rtbProgramInfo.Size = new System.Drawing.Size(221, 263);
            this.rtbProgramInfo.TabIndex = 11;
            this.rtbProgramInfo.Text = "";
            // 
            // btnOpenHistory
            // 
            this.btnOpenHistory.Location = new System.Drawing.Point(230, 93);
            this.btnOpenHistory.Name = "btnOpenHistory";
            this.btnOpenHistory.Size = new System.Drawing.Size(134, 38);
            this.btnOpenHistory.TabIndex = 14;
            this.btnOpenHistory.Text = "Открыть историю изменений";
            this.btnOpenHistory.UseVisualStyleBackColor = true;
            this.btnOpenHistory.Click += new System.EventHandler(this.btnOpenHistory_Click);
            // 
            // HelpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(368, 227);
            this.Controls.Add(this.btnOpenHistory);
            this.Controls.Add(this.rtbProgramInfo);
            this.Controls.Add(this.btnOpenWebsite);
            this.Controls.Add(this.btnOpenManual);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Информация о программе";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnOpenManual;
        private System.Windows.Forms.Button btnOpenWebsite;
        private System.Windows.Forms.RichTextBox rtbProgramInfo;
        private System.Windows.Forms.Button btnOpenHistory;
    }
}
