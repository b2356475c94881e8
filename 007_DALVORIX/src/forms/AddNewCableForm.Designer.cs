namespace DALVORIX.forms
{
    partial class AddNewCableForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNewCableForm));
            this.lbBrand = new System.Windows.Forms.Label();
            this.tbBrand = new System.Windows.Forms.TextBox();
            this.lbManufacturer = new System.Windows.Forms.Label();
            this.tbManufacturer = new System.Windows.Forms.TextBox();
            this.lbName = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.lbStandard = new System.Windows.Forms.Label();
            this.tbStandard = new System.Windows.Forms.TextBox();
            this.lbArticle = new System.Windows.Forms.Label();
            this.tbArticle = new System.Windows.Forms.TextBox();
            this.lbGroupCount = new System.Windows.Forms.Label();
            this.tbGroupCount = new System.Windows.Forms.TextBox();
            this.lbCoresCount = new System.Windows.Forms.Label();
            this.tbCoresCount = new System.Windows.Forms.TextBox();
            this.lbCrossSectionCore = new System.Windows.Forms.Label();
            this.tbCrossSectionCore = new System.Windows.Forms.TextBox();
            this.lbCrossSectionCable = new System.Windows.Forms.Label();
            this.tbCrossSectionCable = new System.Windows.Forms.TextBox();
            this.lbWeight = new System.Windows.Forms.Label();
            this.tbWeight = new System.Windows.Forms.TextBox();
            this.btnExecute = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbBrand
            // 
            this.lbBrand.AutoSize = true;
            this.lbBrand.Location = new System.Drawing.Point(12, 12);
            this.lbBrand.Name = "lbBrand";
            this.lbBrand.TabIndex = 0;
            this.lbBrand.Text = "Марка:";
            // 
            // tbBrand
            // 
            this.tbBrand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbBrand.Location = new System.Drawing.Point(140, 9);
            this.tbBrand.Name = "tbBrand";
            this.tbBrand.Size = new System.Drawing.Size(300, 20);
            this.tbBrand.TabIndex = 1;
            // 
            // lbManufacturer
            // 
            this.lbManufacturer.AutoSize = true;
            this.lbManufacturer.Location = new System.Drawing.Point(12, 39);
            this.lbManufacturer.Name = "lbManufacturer";
            this.lbManufacturer.TabIndex = 2;
            this.lbManufacturer.Text = "Производитель:";
            // 
            // tbManufacturer
            // 
            this.tbManufacturer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbManufacturer.Location = new System.Drawing.Point(140, 36);
            this.tbManufacturer.Name = "tbManufacturer";
            this.tbManufacturer.Size = new System.Drawing.Size(300, 20);
            this.tbManufacturer.TabIndex = 3;
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.Location = new System.Drawing.Point(12, 66);
            this.lbName.Name = "lbName";
            this.lbName.TabIndex = 4;
            this.lbName.Text = "Наименование:";
            // 
            // tbName
            // 
            this.tbName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbName.Location = new System.Drawing.Point(140, 63);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(300, 20);
            this.tbName.TabIndex = 5;
            // 
            // lbStandard
            // 
            this.lbStandard.AutoSize = true;
            this.lbStandard.Location = new System.Drawing.Point(12, 93);
            this.lbStandard.Name = "lbStandard";
            this.lbStandard.TabIndex = 6;
            this.lbStandard.Text = "Стандарт:";
            // 
            // tbStandard
            // 
            this.tbStandard.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbStandard.Location = new System.Drawing.Point(140, 90);
            this.tbStandard.Name = "tbStandard";
            this.tbStandard.Size = new System.Drawing.Size(300, 20);
            this.tbStandard.TabIndex = 7;
            // 
            // lbArticle
            // 
            this.lbArticle.AutoSize = true;
            this.lbArticle.Location = new System.Drawing.Point(12, 120);
            this.lbArticle.Name = "lbArticle";
            this.lbArticle.TabIndex = 8;
            this.lbArticle.Text = "Артикул:";
            // 
            // tbArticle
            // 
            this.tbArticle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbArticle.Location = new System.Drawing.Point(140, 117);
            this.tbArticle.Name = "tbArticle";
            this.tbArticle.Size = new System.Drawing.Size(300, 20);
            this.tbArticle.TabIndex = 9;
            // 
            // lbGroupCount
            // 
            this.lbGroupCount.AutoSize = true;
            this.lbGroupCount.Location = new System.Drawing.Point(12, 147);
            this.lbGroupCount.Name = "lbGroupCount";
            this.lbGroupCount.TabIndex = 10;
            this.lbGroupCount.Text = "Кол-во групп:";
            // 
            // tbGroupCount
            // 
            this.tbGroupCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbGroupCount.Location = new System.Drawing.Point(140, 144);
            this.tbGroupCount.Name = "tbGroupCount";
            this.tbGroupCount.Size = new System.Drawing.Size(300, 20);
            this.tbGroupCount.TabIndex = 11;
            // 
            // lbCoresCount
            // 
            this.lbCoresCount.AutoSize = true;
            this.lbCoresCount.Location = new System.Drawing.Point(12, 174);
            this.lbCoresCount.Name = "lbCoresCount";
            this.lbCoresCount.TabIndex = 12;
            this.lbCoresCount.Text = "Кол-во жил:";
            // 
            // tbCoresCount
            // 
            this.tbCoresCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCoresCount.Location = new System.Drawing.Point(140, 171);
            this.tbCoresCount.Name = "tbCoresCount";
            this.tbCoresCount.Size = new System.Drawing.Size(300, 20);
            this.tbCoresCount.TabIndex = 13;
            // 
            // lbCrossSectionCore
            // 
            this.lbCrossSectionCore.AutoSize = true;
            this.lbCrossSectionCore.Location = new System.Drawing.Point(12, 201);
            this.lbCrossSectionCore.Name = "lbCrossSectionCore";
            this.lbCrossSectionCore.TabIndex = 14;
            this.lbCrossSectionCore.Text = "Сечение жилы, мм²:";
            // 
            // tbCrossSectionCore
            // 
            this.tbCrossSectionCore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCrossSectionCore.Location = new System.Drawing.Point(140, 198);
            this.tbCrossSectionCore.Name = "tbCrossSectionCore";
            this.tbCrossSectionCore.Size = new System.Drawing.Size(300, 20);
            this.tbCrossSectionCore.TabIndex = 15;
            // 
            // lbCrossSectionCable
            // 
            this.lbCrossSectionCable.AutoSize = true;
            this.lbCrossSectionCable.Location = new System.Drawing.Point(12, 228);
            this.lbCrossSectionCable.Name = "lbCrossSectionCable";
            this.lbCrossSectionCable.TabIndex = 16;
            this.lbCrossSectionCable.Text = "Сечение кабеля, мм²:";
            // 
            // tbCrossSectionCable
            // 
            this.tbCrossSectionCable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCrossSectionCable.Location = new System.Drawing.Point(140, 225);
            this.tbCrossSectionCable.Name = "tbCrossSectionCable";
            this.tbCrossSectionCable.Size = new System.Drawing.Size(300, 20);
            this.tbCrossSectionCable.TabIndex = 17;
            // 
            // lbWeight
            // 
            this.lbWeight.AutoSize = true;
            this.lbWeight.Location = new System.Drawing.Point(12, 255);
            this.lbWeight.Name = "lbWeight";
            this.lbWeight.TabIndex = 18;
            this.lbWeight.Text = "Масса, кг/м:";
            // 
            // tbWeight
            // 
            this.tbWeight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbWeight.Location = new System.Drawing.Point(140, 252);
            this.tbWeight.Name = "tbWeight";
            this.tbWeight.Size = new System.Drawing.Size(300, 20);
            this.tbWeight.TabIndex = 19;
            // 
            // btnExecute
            // 
            this.btnExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExecute.Location = new System.Drawing.Point(212, 285);
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.Size = new System.Drawing.Size(113, 25);
            this.btnExecute.TabIndex = 20;
            this.btnExecute.Text = "ОК";
            this.btnExecute.UseVisualStyleBackColor = true;
            this.btnExecute.Click += new System.EventHandler(this.BtnExecuteClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(331, 285);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 25);
            this.btnCancel.TabIndex = 21;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnExitClick);
            // 
            // AddNewCableForm
            // 
            this.AcceptButton = this.btnExecute;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(452, 319);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExecute);
            this.Controls.Add(this.tbBrand);
            this.Controls.Add(this.lbBrand);
            this.Controls.Add(this.tbManufacturer);
            this.Controls.Add(this.lbManufacturer);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lbName);
            this.Controls.Add(this.tbStandard);
            this.Controls.Add(this.lbStandard);
            this.Controls.Add(this.tbArticle);
            this.Controls.Add(this.lbArticle);
            this.Controls.Add(this.tbGroupCount);
            this.Controls.Add(this.lbGroupCount);
            this.Controls.Add(this.tbCoresCount);
            this.Controls.Add(this.lbCoresCount);
            this.Controls.Add(this.tbCrossSectionCore);
            this.Controls.Add(this.lbCrossSectionCore);
            this.Controls.Add(this.tbCrossSectionCable);
            this.Controls.Add(this.lbCrossSectionCable);
            this.Controls.Add(this.tbWeight);
            this.Controls.Add(this.lbWeight);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewCableForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Новая марка кабеля";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbBrand;
        private System.Windows.Forms.TextBox tbBrand;
        private System.Windows.Forms.Label lbManufacturer;
        private System.Windows.Forms.TextBox tbManufacturer;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lbStandard;
        private System.Windows.Forms.TextBox tbStandard;
        private System.Windows.Forms.Label lbArticle;
        private System.Windows.Forms.TextBox tbArticle;
        private System.Windows.Forms.Label lbGroupCount;
        private System.Windows.Forms.TextBox tbGroupCount;
        private System.Windows.Forms.Label lbCoresCount;
        private System.Windows.Forms.TextBox tbCoresCount;
        private System.Windows.Forms.Label lbCrossSectionCore;
        private System.Windows.Forms.TextBox tbCrossSectionCore;
        private System.Windows.Forms.Label lbCrossSectionCable;
        private System.Windows.Forms.TextBox tbCrossSectionCable;
        private System.Windows.Forms.Label lbWeight;
        private System.Windows.Forms.TextBox tbWeight;
        private System.Windows.Forms.Button btnExecute;
        private System.Windows.Forms.Button btnCancel;
    }
}
