/*
 * Tells the user that a newer version exists, showing the version string and change log taken from
 * the callback object given to the constructor. The only result handed back is that object's
 * DownloadUpdate flag, which is set to true when the user picks the update button. The
 * remind-later button just disposes the form and leaves the flag as it was. While the form is
 * open, the Shown event and a timer ticking every 5000 ms raise the window, and each tick also
 * flashes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using LauncherLib;
using System.Windows.Forms;
using LauncherLib.Old;

namespace LauncherOld
{
	// (Внутри .dll) Диалог-оповещение о наличии новой версии
	public class UpdateAvailable : Form
	{
		private UpdateAvailableCB updateAvailableCB;
		private IContainer components;
		private Button SkipUpdateButton;
		private Button DownloadUpdateButton;
		private Label label1;
		private Label label2;
		private RichTextBox ChangeLogRichTextBox;
		private Timer timer1;
		private Label VersionNameLabel;

		// Конструктор
		public UpdateAvailable(ref UpdateAvailableCB updateAvailableCB)
		{
			// Сохраняем обьект обратного вызова
			this.updateAvailableCB = updateAvailableCB;
			InitializeComponent();

			VersionNameLabel.Text = updateAvailableCB.AvailableVersion;
			// Загружаем список изменений
			// Mono's RichTextBox reads any stream as RTF without throwing, so a stream without the RTF
			// signature is sent to the plain-text branch, as LoadFile does on Windows.
			try{ if (!Encoding.ASCII.GetString(updateAvailableCB.ChangeLog.ToArray()).StartsWith("{\\rtf")) throw new ArgumentException();
				ChangeLogRichTextBox.LoadFile(updateAvailableCB.ChangeLog, RichTextBoxStreamType.RichText); }
			catch(Exception)
			{
				// The fallback decodes the whole stream with the system default code page and
				// shows it as plain text.
				ChangeLogRichTextBox.Text = Encoding.Default.GetString(updateAvailableCB.ChangeLog.ToArray());
			}

			// Устанавливаем выбор по умолчанию на кнопке обновления
			DownloadUpdateButton.Select();
		}

		// Пользователь нажал "Напомнить позже"
		private void SkipUpdateButton_Click(object sender, EventArgs e)
		{
			this.Dispose();
		}


		/// <summary>
		/// Пользователь нажал "Обновить"
		/// </summary>
		private void DownloadUpdateButton_Click(object sender, EventArgs e)
		{
			// The flag is set before Dispose, so it is already in place once the form is gone.
			updateAvailableCB.DownloadUpdate = true;
			MessageBox.Show("Обновления для SelvetraCAD будут загружены в фоновом режиме. Для работы в новой версии SelvetraCAD потребуется перезапуск AutoCAD");
			this.Dispose();
		}

		private void panelSignalForm()
		{
			FlashWindow.Flash(this, 3);
			FlashWindow.Flash(this);
		}

		/// <summary>
		/// По таймеру поднимаем форму в z-order и мигаем окном
		/// </summary>
		private void timer1_stop(object sender, EventArgs e)
		{
			this.TopMost = true;
			// Turning TopMost on and straight back off raises the window above others without
			// pinning it on top.
			this.TopMost = false;
			panelSignalForm();
		}

		/// <summary>
		/// Повышение формы в z-order при событии SHOWN
		/// </summary>
		private void ChangeTop(object sender, EventArgs e)
		{
			this.TopMost = true;
			this.TopMost = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{ components.Dispose(); }
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.SkipUpdateButton = new Button();
			this.DownloadUpdateButton = new Button();
			this.label1 = new Label();
			this.label2 = new Label();
			this.VersionNameLabel = new Label();
			this.ChangeLogRichTextBox = new RichTextBox();
			this.timer1 = new Timer(this.components);
			this.SuspendLayout();
			// 
			// SkipUpdateButton
			// 
			this.SkipUpdateButton.Location = new Point(5, 318);
			this.SkipUpdateButton.Name = "SkipUpdateButton";
			this.SkipUpdateButton.Size = new Size(110, 23);
			this.SkipUpdateButton.TabIndex = 1;
			this.SkipUpdateButton.Text = "Напомнить позже";
			this.SkipUpdateButton.UseVisualStyleBackColor = true;
			this.SkipUpdateButton.Click += new EventHandler(this.SkipUpdateButton_Click);
			// 
			// DownloadUpdateButton
			// 
			this.DownloadUpdateButton.Location = new Point(339, 318);
			this.DownloadUpdateButton.Name = "DownloadUpdateButton";
			this.DownloadUpdateButton.Size = new Size(86, 23);
			this.DownloadUpdateButton.TabIndex = 2;
			this.DownloadUpdateButton.Text = "Обновить";
			this.DownloadUpdateButton.UseVisualStyleBackColor = true;
			this.DownloadUpdateButton.Click += new EventHandler(this.DownloadUpdateButton_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(9, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(193, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Доступна новая версия SelvetraCAD:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(9, 33);
			this.label2.Name = "label2";
			this.label2.Size = new Size(106, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Список изменений:";
			// 
			// VersionNameLabel
			// 
			this.VersionNameLabel.AutoSize = true;
			this.VersionNameLabel.Location = new Point(199, 9);
			this.VersionNameLabel.Name = "VersionNameLabel";
			this.VersionNameLabel.Size = new Size(99, 13);
			this.VersionNameLabel.TabIndex = 5;
			this.VersionNameLabel.Text = "v00.00.00.00 alpha";
			// 
			// ChangeLogRichTextBox
			// 
			this.ChangeLogRichTextBox.Location = new Point(12, 49);
			this.ChangeLogRichTextBox.Name = "richTextBox1";
			this.ChangeLogRichTextBox.ReadOnly = true;
			this.ChangeLogRichTextBox.Size = new Size(413, 263);
			this.ChangeLogRichTextBox.TabIndex = 6;
			this.ChangeLogRichTextBox.Text = "";
			// 
			// timer1
			// 
			this.timer1.Tick += new EventHandler(this.timer1_stop);
			// 
			// UpdateAvailable
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(437, 353);
			this.Controls.Add(this.ChangeLogRichTextBox);
			this.Controls.Add(this.VersionNameLabel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.DownloadUpdateButton);
			this.Controls.Add(this.SkipUpdateButton);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = Properties.Resources.icon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateAvailable";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Доступно обновление";
			this.Shown += new EventHandler(this.ChangeTop);
			this.ResumeLayout(false);
			this.PerformLayout();

			this.timer1.Interval = 5000;
			this.timer1.Start();
		}
	}
}
