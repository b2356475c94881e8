/*
 * Shows a dialog for filling in a drawing title block inside AutoCAD, and saves or loads the field
 * values as text templates with one "name###value" line per field. The constructor reads the sheet
 * format and orientation from USERS3, and locks the format controls when USERS4 is non-empty. On
 * OK, button3_Click writes every field plus FORM, COUNT and ORIENT lines to a timestamped .rct
 * file, puts its path in USERS5, and closes the form. The order of TBS sets the line order in
 * every template, and ImportButton_Click reads lines back by position in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RP_OPS_RAM
{
	public class MainForm : Form
	{
		public MainForm()
		{
			this.InitializeComponent();
			// Setting CB fires CB_SelectedIndexChanged, which refills CB2 with the A3 list, so the
			// next line picks from that list rather than the designer's 1–9 list.
			this.CB.SelectedIndex = 3;
			this.CB2.SelectedIndex = 0;
			ToolTip toolTip = new ToolTip();
			toolTip.AutoPopDelay = 3000;
			toolTip.InitialDelay = 800;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;
			toolTip.SetToolTip(this.RTB1, "Обозначение документа, в т.ч. раздела проекта");
			toolTip.SetToolTip(this.RTB2, "Наименование объекта");
			toolTip.SetToolTip(this.RTB3, "Наименование здания");
			toolTip.SetToolTip(this.RTB4, "Наименование чертежа");
			toolTip.SetToolTip(this.TB6, "Стадия проектирования");
			toolTip.SetToolTip(this.TB7, "Номер листа");
			toolTip.SetToolTip(this.TB8, "Общее число листов документа");
			toolTip.SetToolTip(this.RTB9, "Наименование организации, разработавшей документ");
			toolTip.SetToolTip(this.TB101, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB102, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB103, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB104, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB105, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB106, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB107, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB108, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB109, "Характер выполненной работы");
			toolTip.SetToolTip(this.TB111, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB112, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB113, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB114, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB115, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB116, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB117, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB118, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB119, "Фамилия лица, указанного в графе слева");
			toolTip.SetToolTip(this.TB20, "Инвентарный номер подлинника");
			toolTip.SetToolTip(this.TB22, "Инвентарный номер подлинника документа, взамен которого выпущен подлинник");
			toolTip.SetToolTip(this.CB, "Формат листа с учётом масштаба");
			toolTip.SetToolTip(this.AddButton, "Сохранение текущего заполнения в новый шаблон");
			toolTip.SetToolTip(this.ImportButton, "Загрузка заполнения полей из файла шаблона");
		

			// USERS3 is read by character position: index 1 is the CB index and index 2 is the
			// orientation flag. For example "x31" selects A3 (index 3) and horizontal, because the
			// flag is 1. Character 0 is ignored. A non-empty value shorter than three characters,
			// or one with non-digits there, throws.
			string stringVar = Convert.ToString (Application.GetSystemVariable("USERS3"));
			if (stringVar != "") {
				string str1 = stringVar[1].ToString ();
				string str2 = stringVar[2].ToString ();
				int i = System.Int32.Parse (str1);
				int j = System.Int32.Parse (str2);
				this.CB.SelectedIndex = i;
				if (j == 1) {
					this.RB1.Checked = true;
				} else {
					this.RB2.Checked = true;
				}
			}
			stringVar = Convert.ToString (Application.GetSystemVariable("USERS4"));
			
			// A non-empty USERS4 freezes format and orientation and shows its value in the
			// caption, but the text fields stay editable.
			if (stringVar != "") {
				this.groupBox3.Enabled = false;
				this.CB.Enabled = false;
				this.CB2.Enabled = false;
				this.RB1.Enabled = false;
				this.RB2.Enabled = false;
				this.Text = "Заполнение основной надписи " + stringVar;
			}
		}
		/// <summary>
		/// Also reached by Esc, since this button is the form's CancelButton.
		/// </summary>
		private void button4_Click(object sender, EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Saves the current fields to a file the user picks, in the same layout that button3_Click
		/// writes. The suggested file name is the document designation from RTB1.
		/// </summary>
		private void AddButton_Click(object sender, EventArgs e)
		{
			this.saveFileDialog1.InitialDirectory = this.path;
			this.saveFileDialog1.FileName = this.RTB1.Text;
			if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = this.saveFileDialog1.FileName;
			if (fileName != "")
			{
				// FileMode.Create overwrites an existing file. Both writing and reading use
				// Encoding.Default, so a template is read back with the encoding it was written
				// with.
				using (StreamWriter streamWriter = new StreamWriter(File.Open(fileName, FileMode.Create), Encoding.Default))
				{
					for (int i = 0; i < this.TBS.Count; i++)
					{
						// Find with searchAllChildren false looks only at the form's direct
						// children, which holds because every TBS control is added to
						// base.Controls. Line breaks become spaces so each field stays on one
						// line, which the positional reader depends on.
						streamWriter.WriteLine(string.Format("{0}###{1}", 
						                                     Convert.ToString(this.TBS[i]), Convert.ToString(this.Controls.Find(this.TBS[i], false)[0].Text).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ')));
					}
					// FORM keeps only the first two characters of the format item, e.g. "A3".
					// COUNT is the chosen multiplier and ORIENT is HOR or VER.
					streamWriter.WriteLine(string.Format("{0}###{1}", "FORM", Convert.ToString(this.CB.Items[this.CB.SelectedIndex]).Substring(0, 2)));
					streamWriter.WriteLine(string.Format("{0}###{1}", "COUNT", Convert.ToString(this.CB2.Items[this.CB2.SelectedIndex])));
					if (this.RB1.Checked)
					{
						streamWriter.WriteLine(string.Format("{0}###{1}", "ORIENT", "HOR"));
					}
					else
					{
						streamWriter.WriteLine(string.Format("{0}###{1}", "ORIENT", "VER"));
					}
					streamWriter.Flush();
				}
			}
		}
		/// <summary>
		/// Reads the first TBS.Count lines in TBS order and gives each control the text after the
		/// first "###". The FORM, COUNT and ORIENT lines are not read, so format and orientation
		/// stay unchanged. A file with fewer lines makes ReadLine return null, and Split then
		/// throws. A value that itself contains "###" keeps only the part before its own separator.
		/// </summary>
		private void ImportButton_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.InitialDirectory = this.path;
			if (this.openFileDialog1.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = this.openFileDialog1.FileName;
			if (fileName != "")
			{
				using (StreamReader streamReader = new StreamReader(File.Open(fileName, FileMode.Open), Encoding.Default))
				{
					for (int i = 0; i < this.TBS.Count; i++)
					{
						string text = streamReader.ReadLine();
						this.Controls.Find(this.TBS[i], false)[0].Text = text.Split(new string[]
						                                                            {
						                                                            	"###"
						                                                            }, StringSplitOptions.None)[1];
					}
					streamReader.Close();
				}
			}
		}
		private void button3_Click(object sender, EventArgs e)
		{
			// The timestamp comes from DateTime.Now.ToString() with colons, dots, spaces and
			// slashes removed, so its digit order follows the current culture's date format.
			string text = this.path + "\\TEMP_" + System.DateTime.Now.ToString().Replace(":", "").Replace(".", "").Replace(" ", "").Replace("\\", "").Replace("/", "") + ".rct";
			// The folder does not exist until the first template is written for this user.
			Directory.CreateDirectory(this.path);
			using (StreamWriter streamWriter = new StreamWriter(File.Open(text, FileMode.Create), Encoding.Default))
			{
				for (int i = 0; i < this.TBS.Count; i++)
				{
					streamWriter.WriteLine(string.Format("{0}###{1}", Convert.ToString(this.TBS[i]), Convert.ToString(this.Controls.Find(this.TBS[i], false)[0].Text).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ')));
				}
				streamWriter.WriteLine(string.Format("{0}###{1}", "FORM", Convert.ToString(this.CB.Items[this.CB.SelectedIndex]).Substring(0, 2)));
				streamWriter.WriteLine(string.Format("{0}###{1}", "COUNT", Convert.ToString(this.CB2.Items[this.CB2.SelectedIndex])));
				if (this.RB1.Checked)
				{
					streamWriter.WriteLine(string.Format("{0}###{1}", "ORIENT", "HOR"));
				}
				else
				{
					streamWriter.WriteLine(string.Format("{0}###{1}", "ORIENT", "VER"));
				}
				streamWriter.Flush();
			}



			// USERS5 receives the full path of the file just written; the form closes only after
			// the file is complete.
			Application.SetSystemVariable("USERS5", text);
			Close();
		}
		/// <summary>
		/// Rebuilds the multiplier list allowed for the chosen format, e.g. A0 offers 1, 2, 3 and
		/// A4 offers 1 and 3 to 9. It then always selects the first item, so any earlier CB2 choice
		/// is reset to "1".
		/// </summary>
		private void CB_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.CB2.Items.Clear();
			if (this.CB.Text == "A0")
			{
				this.CB2.Items.AddRange(new object[]
				                        {
				                        	"1",
				                        	"2",
				                        	"3"
				                        });
			}
			else if (this.CB.Text == "A1")
			{
				this.CB2.Items.AddRange(new object[]
				                        {
				                        	"1",
				                        	"3",
				                        	"4"
				                        });
			}
			else if (this.CB.Text == "A2")
			{
				this.CB2.Items.AddRange(new object[]
				                        {
				                        	"1",
				                        	"3",
				                        	"4",
				                        	"5"
				                        });
			}
			else if (this.CB.Text == "A3")
			{
				this.CB2.Items.AddRange(new object[]
				                        {
				                        	"1",
				                        	"3",
				                        	"4",
				                        	"5",
				                        	"6",
				                        	"7"
				                        });
			}
			else if (this.CB.Text == "A4")
			{
				this.CB2.Items.AddRange(new object[]
				                        {
				                        	"1",
				                        	"3",
				                        	"4",
				                        	"5",
				                        	"6",
				                        	"7",
				                        	"8",
				                            "9"
				                        });
			}
			this.CB2.SelectedIndex = 0;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds the fixed layout. The text boxes sit over the title-block pictures at matching
		/// positions, and the CB2 list created here is replaced as soon as the constructor sets CB.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.RTB1 = new RichTextBox();
			this.RTB2 = new RichTextBox();
			this.RTB3 = new RichTextBox();
			this.RTB4 = new RichTextBox();
			this.RTB9 = new RichTextBox();
			this.TB6 = new TextBox();
			this.TB7 = new TextBox();
			this.TB8 = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.label5 = new Label();
			this.label6 = new Label();
			this.label7 = new Label();
			this.label8 = new Label();
			this.label9 = new Label();
			this.TB101 = new TextBox();
			this.TB102 = new TextBox();
			this.TB103 = new TextBox();
			this.TB104 = new TextBox();
			this.TB105 = new TextBox();
			this.TB106 = new TextBox();
			this.TB116 = new TextBox();
			this.TB115 = new TextBox();
			this.TB114 = new TextBox();
			this.TB113 = new TextBox();
			this.TB112 = new TextBox();
			this.TB111 = new TextBox();
			this.TB131 = new TextBox();
			this.TB132 = new TextBox();
			this.TB133 = new TextBox();
			this.TB134 = new TextBox();
			this.TB135 = new TextBox();
			this.TB136 = new TextBox();
			this.label10 = new Label();
			this.label11 = new Label();
			this.label12 = new Label();
			this.label13 = new Label();
			this.TB20 = new TextBox();
			this.TB22 = new TextBox();
			this.TB139 = new TextBox();
			this.TB138 = new TextBox();
			this.TB137 = new TextBox();
			this.TB109 = new TextBox();
			this.TB108 = new TextBox();
			this.TB107 = new TextBox();
			this.TB119 = new TextBox();
			this.TB118 = new TextBox();
			this.TB117 = new TextBox();
			this.groupBox1 = new GroupBox();
			this.groupBox2 = new GroupBox();
			this.groupBox3 = new GroupBox();
			this.label14 = new Label();
			this.CB2 = new ComboBox();
			this.RB2 = new RadioButton();
			this.RB1 = new RadioButton();
			this.CB = new ComboBox();
			this.AddButton = new Button();
			this.ImportButton = new Button();
			this.button3 = new Button();
			this.button4 = new Button();
			this.saveFileDialog1 = new SaveFileDialog();
			this.openFileDialog1 = new OpenFileDialog();
			this.toolTip1 = new ToolTip(this.components);
			this.pictureBox2 = new PictureBox();
			this.pictureBox1 = new PictureBox();
			this.groupBox3.SuspendLayout();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.RTB1.BorderStyle = BorderStyle.None;
			this.RTB1.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.RTB1.Location = new Point(282, 25);
			this.RTB1.Name = "RTB1";
			this.RTB1.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.RTB1.Size = new Size(488, 38);
			this.RTB1.TabIndex = 1;
			this.RTB1.Text = "";
			this.RTB2.BorderStyle = BorderStyle.None;
			this.RTB2.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.RTB2.Location = new Point(282, 66);
			this.RTB2.Name = "RTB2";
			this.RTB2.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.RTB2.Size = new Size(488, 58);
			this.RTB2.TabIndex = 2;
			this.RTB2.Text = "";
			this.RTB3.BorderStyle = BorderStyle.None;
			this.RTB3.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.RTB3.Location = new Point(282, 128);
			this.RTB3.Name = "RTB3";
			this.RTB3.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.RTB3.Size = new Size(284, 58);
			this.RTB3.TabIndex = 3;
			this.RTB3.Text = "";
			this.RTB4.BorderStyle = BorderStyle.None;
			this.RTB4.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.RTB4.Location = new Point(282, 190);
			this.RTB4.Name = "RTB4";
			this.RTB4.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.RTB4.Size = new Size(284, 58);
			this.RTB4.TabIndex = 4;
			this.RTB4.Text = "";
			this.RTB9.BorderStyle = BorderStyle.None;
			this.RTB9.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.RTB9.Location = new Point(569, 190);
			this.RTB9.Name = "RTB9";
			this.RTB9.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.RTB9.Size = new Size(201, 58);
			this.RTB9.TabIndex = 5;
			this.RTB9.Text = "";
			this.TB6.BorderStyle = BorderStyle.None;
			this.TB6.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB6.Location = new Point(569, 160);
			this.TB6.MaxLength = 10;
			this.TB6.Name = "TB6";
			this.TB6.Size = new Size(59, 16);
			this.TB6.TabIndex = 6;
			this.TB6.TextAlign = HorizontalAlignment.Center;
			this.TB7.BorderStyle = BorderStyle.None;
			this.TB7.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB7.Location = new Point(631, 160);
			this.TB7.MaxLength = 10;
			this.TB7.Name = "TB7";
			this.TB7.Size = new Size(58, 16);
			this.TB7.TabIndex = 7;
			this.TB7.TextAlign = HorizontalAlignment.Center;
			this.TB8.BorderStyle = BorderStyle.None;
			this.TB8.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB8.Location = new Point(692, 160);
			this.TB8.MaxLength = 10;
			this.TB8.Name = "TB8";
			this.TB8.Size = new Size(78, 16);
			this.TB8.TabIndex = 8;
			this.TB8.TextAlign = HorizontalAlignment.Center;
			this.label1.BackColor = Color.White;
			this.label1.Location = new Point(16, 107);
			this.label1.Name = "label1";
			this.label1.Size = new Size(37, 17);
			this.label1.TabIndex = 9;
			this.label1.Text = "Изм.";
			this.label1.TextAlign = ContentAlignment.TopCenter;
			this.label2.BackColor = Color.White;
			this.label2.Location = new Point(57, 107);
			this.label2.Name = "label2";
			this.label2.Size = new Size(37, 17);
			this.label2.TabIndex = 10;
			this.label2.Text = "Кол.уч.";
			this.label2.TextAlign = ContentAlignment.TopCenter;
			this.label3.BackColor = Color.White;
			this.label3.Location = new Point(99, 107);
			this.label3.Name = "label3";
			this.label3.Size = new Size(37, 17);
			this.label3.TabIndex = 11;
			this.label3.Text = "Лист";
			this.label3.TextAlign = ContentAlignment.TopCenter;
			this.label4.BackColor = Color.White;
			this.label4.Location = new Point(140, 107);
			this.label4.Name = "label4";
			this.label4.Size = new Size(37, 17);
			this.label4.TabIndex = 12;
			this.label4.Text = "№док.";
			this.label4.TextAlign = ContentAlignment.TopCenter;
			this.label5.BackColor = Color.White;
			this.label5.Location = new Point(181, 107);
			this.label5.Name = "label5";
			this.label5.Size = new Size(56, 17);
			this.label5.TabIndex = 13;
			this.label5.Text = "Подп.";
			this.label5.TextAlign = ContentAlignment.TopCenter;
			this.label6.BackColor = Color.White;
			this.label6.Location = new Point(242, 107);
			this.label6.Name = "label6";
			this.label6.Size = new Size(37, 17);
			this.label6.TabIndex = 14;
			this.label6.Text = "Дата";
			this.label6.TextAlign = ContentAlignment.TopCenter;
			this.label7.BackColor = Color.White;
			this.label7.Location = new Point(570, 130);
			this.label7.Name = "label7";
			this.label7.Size = new Size(57, 13);
			this.label7.TabIndex = 15;
			this.label7.Text = "Стадия";
			this.label7.TextAlign = ContentAlignment.TopCenter;
			this.label8.BackColor = Color.White;
			this.label8.Location = new Point(632, 130);
			this.label8.Name = "label8";
			this.label8.Size = new Size(57, 13);
			this.label8.TabIndex = 16;
			this.label8.Text = "Лист";
			this.label8.TextAlign = ContentAlignment.TopCenter;
			this.label9.BackColor = Color.White;
			this.label9.Location = new Point(693, 130);
			this.label9.Name = "label9";
			this.label9.Size = new Size(77, 13);
			this.label9.TabIndex = 17;
			this.label9.Text = "Листов";
			this.label9.TextAlign = ContentAlignment.TopCenter;
			this.TB101.BorderStyle = BorderStyle.None;
			this.TB101.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB101.Location = new Point(16, 130);
			this.TB101.MaxLength = 15;
			this.TB101.Name = "TB101";
			this.TB101.Size = new Size(79, 16);
			this.TB101.TabIndex = 9;
			this.TB102.BorderStyle = BorderStyle.None;
			this.TB102.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB102.Location = new Point(16, 150);
			this.TB102.MaxLength = 15;
			this.TB102.Name = "TB102";
			this.TB102.Size = new Size(79, 16);
			this.TB102.TabIndex = 12;
			this.TB103.BorderStyle = BorderStyle.None;
			this.TB103.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB103.Location = new Point(16, 171);
			this.TB103.MaxLength = 15;
			this.TB103.Name = "TB103";
			this.TB103.Size = new Size(79, 16);
			this.TB103.TabIndex = 15;
			this.TB104.BorderStyle = BorderStyle.None;
			this.TB104.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB104.Location = new Point(16, 191);
			this.TB104.MaxLength = 15;
			this.TB104.Name = "TB104";
			this.TB104.Size = new Size(79, 16);
			this.TB104.TabIndex = 18;
			this.TB105.BorderStyle = BorderStyle.None;
			this.TB105.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB105.Location = new Point(16, 212);
			this.TB105.MaxLength = 15;
			this.TB105.Name = "TB105";
			this.TB105.Size = new Size(79, 16);
			this.TB105.TabIndex = 21;
			this.TB106.BorderStyle = BorderStyle.None;
			this.TB106.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB106.Location = new Point(16, 232);
			this.TB106.MaxLength = 15;
			this.TB106.Name = "TB106";
			this.TB106.Size = new Size(79, 16);
			this.TB106.TabIndex = 24;
			this.TB116.BorderStyle = BorderStyle.None;
			this.TB116.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB116.Location = new Point(98, 232);
			this.TB116.MaxLength = 15;
			this.TB116.Name = "TB116";
			this.TB116.Size = new Size(79, 16);
			this.TB116.TabIndex = 25;
			this.TB115.BorderStyle = BorderStyle.None;
			this.TB115.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB115.Location = new Point(98, 212);
			this.TB115.MaxLength = 15;
			this.TB115.Name = "TB115";
			this.TB115.Size = new Size(79, 16);
			this.TB115.TabIndex = 22;
			this.TB114.BorderStyle = BorderStyle.None;
			this.TB114.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB114.Location = new Point(98, 191);
			this.TB114.MaxLength = 15;
			this.TB114.Name = "TB114";
			this.TB114.Size = new Size(79, 16);
			this.TB114.TabIndex = 19;
			this.TB113.BorderStyle = BorderStyle.None;
			this.TB113.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB113.Location = new Point(98, 171);
			this.TB113.MaxLength = 15;
			this.TB113.Name = "TB113";
			this.TB113.Size = new Size(79, 16);
			this.TB113.TabIndex = 16;
			this.TB112.BorderStyle = BorderStyle.None;
			this.TB112.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB112.Location = new Point(98, 150);
			this.TB112.MaxLength = 15;
			this.TB112.Name = "TB112";
			this.TB112.Size = new Size(79, 16);
			this.TB112.TabIndex = 13;
			this.TB111.BorderStyle = BorderStyle.None;
			this.TB111.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB111.Location = new Point(98, 130);
			this.TB111.MaxLength = 15;
			this.TB111.Name = "TB111";
			this.TB111.Size = new Size(79, 16);
			this.TB111.TabIndex = 10;
			this.TB131.BorderStyle = BorderStyle.None;
			this.TB131.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB131.Location = new Point(241, 130);
			this.TB131.MaxLength = 10;
			this.TB131.Name = "TB131";
			this.TB131.Size = new Size(37, 16);
			this.TB131.TabIndex = 11;
			this.TB132.BorderStyle = BorderStyle.None;
			this.TB132.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB132.Location = new Point(241, 150);
			this.TB132.MaxLength = 10;
			this.TB132.Name = "TB132";
			this.TB132.Size = new Size(37, 16);
			this.TB132.TabIndex = 14;
			this.TB133.BorderStyle = BorderStyle.None;
			this.TB133.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB133.Location = new Point(241, 171);
			this.TB133.MaxLength = 10;
			this.TB133.Name = "TB133";
			this.TB133.Size = new Size(37, 16);
			this.TB133.TabIndex = 17;
			this.TB134.BorderStyle = BorderStyle.None;
			this.TB134.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB134.Location = new Point(241, 191);
			this.TB134.MaxLength = 10;
			this.TB134.Name = "TB134";
			this.TB134.Size = new Size(37, 16);
			this.TB134.TabIndex = 20;
			this.TB135.BorderStyle = BorderStyle.None;
			this.TB135.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB135.Location = new Point(241, 212);
			this.TB135.MaxLength = 10;
			this.TB135.Name = "TB135";
			this.TB135.Size = new Size(37, 16);
			this.TB135.TabIndex = 23;
			this.TB136.BorderStyle = BorderStyle.None;
			this.TB136.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB136.Location = new Point(241, 232);
			this.TB136.MaxLength = 10;
			this.TB136.Name = "TB136";
			this.TB136.Size = new Size(37, 16);
			this.TB136.TabIndex = 26;
			this.label10.BackColor = Color.White;
			this.label10.Location = new Point(17, 316);
			this.label10.Name = "label10";
			this.label10.Size = new Size(100, 17);
			this.label10.TabIndex = 37;
			this.label10.Text = "Инв. № подл.";
			this.label10.TextAlign = ContentAlignment.TopCenter;
			this.label11.BackColor = Color.White;
			this.label11.Location = new Point(266, 316);
			this.label11.Name = "label11";
			this.label11.Size = new Size(100, 17);
			this.label11.TabIndex = 38;
			this.label11.Text = "Взам. инв. №";
			this.label11.TextAlign = ContentAlignment.TopCenter;
			this.label12.BackColor = Color.White;
			this.label12.Location = new Point(120, 316);
			this.label12.Name = "label12";
			this.label12.Size = new Size(142, 17);
			this.label12.TabIndex = 39;
			this.label12.Text = "Взам. инв. №";
			this.label12.TextAlign = ContentAlignment.TopCenter;
			this.label13.BackColor = Color.White;
			this.label13.Location = new Point(370, 282);
			this.label13.Name = "label13";
			this.label13.Size = new Size(268, 17);
			this.label13.TabIndex = 40;
			this.label13.Text = "Согласовано";
			this.TB20.BorderStyle = BorderStyle.None;
			this.TB20.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB20.Location = new Point(15, 342);
			this.TB20.MaxLength = 20;
			this.TB20.Name = "TB20";
			this.TB20.Size = new Size(101, 16);
			this.TB20.TabIndex = 27;
			this.TB22.BorderStyle = BorderStyle.None;
			this.TB22.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB22.Location = new Point(266, 342);
			this.TB22.MaxLength = 20;
			this.TB22.Name = "TB22";
			this.TB22.Size = new Size(101, 16);
			this.TB22.TabIndex = 28;
			this.TB139.BorderStyle = BorderStyle.None;
			this.TB139.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB139.Location = new Point(598, 345);
			this.TB139.MaxLength = 10;
			this.TB139.Name = "TB139";
			this.TB139.Size = new Size(39, 16);
			this.TB139.TabIndex = 37;
			this.TB138.BorderStyle = BorderStyle.None;
			this.TB138.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB138.Location = new Point(598, 324);
			this.TB138.MaxLength = 10;
			this.TB138.Name = "TB138";
			this.TB138.Size = new Size(39, 16);
			this.TB138.TabIndex = 34;
			this.TB137.BorderStyle = BorderStyle.None;
			this.TB137.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB137.Location = new Point(598, 302);
			this.TB137.MaxLength = 10;
			this.TB137.Name = "TB137";
			this.TB137.Size = new Size(39, 16);
			this.TB137.TabIndex = 31;
			this.TB109.BorderStyle = BorderStyle.None;
			this.TB109.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB109.Location = new Point(371, 345);
			this.TB109.MaxLength = 15;
			this.TB109.Name = "TB109";
			this.TB109.Size = new Size(79, 16);
			this.TB109.TabIndex = 35;
			this.TB108.BorderStyle = BorderStyle.None;
			this.TB108.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB108.Location = new Point(371, 324);
			this.TB108.MaxLength = 15;
			this.TB108.Name = "TB108";
			this.TB108.Size = new Size(79, 16);
			this.TB108.TabIndex = 32;
			this.TB107.BorderStyle = BorderStyle.None;
			this.TB107.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB107.Location = new Point(371, 302);
			this.TB107.MaxLength = 15;
			this.TB107.Name = "TB107";
			this.TB107.Size = new Size(79, 16);
			this.TB107.TabIndex = 29;
			this.TB119.BorderStyle = BorderStyle.None;
			this.TB119.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB119.Location = new Point(454, 345);
			this.TB119.MaxLength = 15;
			this.TB119.Name = "TB119";
			this.TB119.Size = new Size(79, 16);
			this.TB119.TabIndex = 36;
			this.TB118.BorderStyle = BorderStyle.None;
			this.TB118.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB118.Location = new Point(454, 324);
			this.TB118.MaxLength = 15;
			this.TB118.Name = "TB118";
			this.TB118.Size = new Size(79, 16);
			this.TB118.TabIndex = 33;
			this.TB117.BorderStyle = BorderStyle.None;
			this.TB117.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.TB117.Location = new Point(454, 302);
			this.TB117.MaxLength = 15;
			this.TB117.Name = "TB117";
			this.TB117.Size = new Size(79, 16);
			this.TB117.TabIndex = 30;
			this.groupBox1.ForeColor = Color.MidnightBlue;
			this.groupBox1.Location = new Point(4, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(776, 254);
			this.groupBox1.TabIndex = 55;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Заполнение нижней надписи";
			this.groupBox2.ForeColor = Color.MidnightBlue;
			this.groupBox2.Location = new Point(4, 262);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new Size(641, 110);
			this.groupBox2.TabIndex = 56;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Заполнение боковой надписи";
			this.groupBox3.Controls.Add(this.label14);
			this.groupBox3.Controls.Add(this.CB2);
			this.groupBox3.Controls.Add(this.RB2);
			this.groupBox3.Controls.Add(this.RB1);
			this.groupBox3.Controls.Add(this.CB);
			this.groupBox3.ForeColor = Color.MidnightBlue;
			this.groupBox3.Location = new Point(649, 262);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new Size(131, 110);
			this.groupBox3.TabIndex = 57;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Формат листа";
			this.label14.AutoSize = true;
			this.label14.Location = new Point(59, 24);
			this.label14.Name = "label14";
			this.label14.Size = new Size(12, 13);
			this.label14.TabIndex = 42;
			this.label14.Text = "x";
			this.CB2.DropDownStyle = ComboBoxStyle.DropDownList;
			this.CB2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.CB2.FormattingEnabled = true;
			this.CB2.Items.AddRange(new object[]
			                        {
			                        	"1",
			                        	"2",
			                        	"3",
			                        	"4",
			                        	"5",
			                        	"6",
			                        	"7",
			                            "8",
			                            "9"
			                        });
			this.CB2.Location = new Point(74, 20);
			this.CB2.Name = "CB2";
			this.CB2.Size = new Size(41, 21);
			this.CB2.TabIndex = 41;
			this.RB2.AutoSize = true;
			this.RB2.Location = new Point(6, 77);
			this.RB2.Name = "RB2";
			this.RB2.Size = new Size(98, 17);
			this.RB2.TabIndex = 40;
			this.RB2.Text = "вертикальный";
			this.RB2.UseVisualStyleBackColor = true;
			this.RB1.AutoSize = true;
			this.RB1.Checked = true;
			this.RB1.Location = new Point(6, 54);
			this.RB1.Name = "RB1";
			this.RB1.Size = new Size(109, 17);
			this.RB1.TabIndex = 39;
			this.RB1.TabStop = true;
			this.RB1.Text = "горизонтальный";
			this.RB1.UseVisualStyleBackColor = true;
			this.CB.DropDownStyle = ComboBoxStyle.DropDownList;
			this.CB.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.CB.FormattingEnabled = true;
			this.CB.Items.AddRange(new object[]
			                       {
			                       	"A0",
			                       	"A1",
			                       	"A2",
			                       	"A3",
			                       	"A4"
			                       });
			this.CB.Location = new Point(6, 20);
			this.CB.Name = "CB";
			this.CB.Size = new Size(47, 21);
			this.CB.TabIndex = 38;
			this.CB.SelectedIndexChanged += this.CB_SelectedIndexChanged;
			this.AddButton.Location = new Point(12, 390);
			this.AddButton.Name = "AddButton";
			this.AddButton.Size = new Size(163, 29);
			this.AddButton.TabIndex = 41;
			this.AddButton.Text = "Сохранить шаблон...";
			this.AddButton.UseVisualStyleBackColor = true;
			this.AddButton.Click += this.AddButton_Click;
			this.ImportButton.Location = new Point(207, 390);
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.Size = new Size(159, 29);
			this.ImportButton.TabIndex = 42;
			this.ImportButton.Text = "Загрузить шаблон...";
			this.ImportButton.UseVisualStyleBackColor = true;
			this.ImportButton.Click += this.ImportButton_Click;
			this.button3.Location = new Point(492, 390);
			this.button3.Name = "button3";
			this.button3.Size = new Size(111, 29);
			this.button3.TabIndex = 43;
			this.button3.Text = "ОК";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += this.button3_Click;
			this.button4.DialogResult = DialogResult.Cancel;
			this.button4.Location = new Point(635, 390);
			this.button4.Name = "button4";
			this.button4.Size = new Size(111, 29);
			this.button4.TabIndex = 44;
			this.button4.Text = "Отмена";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += this.button4_Click;
			this.saveFileDialog1.Filter = "Файлы шаблонов SelvetraCAD|*.rct";
			this.saveFileDialog1.Title = "Сохранение текущего шаблона";
			this.openFileDialog1.Filter = "Файлы шаблонов SelvetraCAD|*.rct";
			this.openFileDialog1.Title = "Загрузка шаблона...";
			this.pictureBox2.Image = Resource._333;
			this.pictureBox2.Location = new Point(12, 280);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new Size(628, 86);
			this.pictureBox2.TabIndex = 36;
			this.pictureBox2.TabStop = false;
			this.pictureBox1.Image = Resource._222;
			this.pictureBox1.Location = new Point(12, 21);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(762, 230);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			base.AcceptButton = this.button3;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.button4;
			base.ClientSize = new Size(785, 434);
			base.Controls.Add(this.button4);
			base.Controls.Add(this.button3);
			base.Controls.Add(this.ImportButton);
			base.Controls.Add(this.AddButton);
			base.Controls.Add(this.groupBox3);
			base.Controls.Add(this.TB119);
			base.Controls.Add(this.TB118);
			base.Controls.Add(this.TB117);
			base.Controls.Add(this.TB139);
			base.Controls.Add(this.TB138);
			base.Controls.Add(this.TB137);
			base.Controls.Add(this.TB109);
			base.Controls.Add(this.TB108);
			base.Controls.Add(this.TB107);
			base.Controls.Add(this.TB22);
			base.Controls.Add(this.TB20);
			base.Controls.Add(this.label13);
			base.Controls.Add(this.label12);
			base.Controls.Add(this.label11);
			base.Controls.Add(this.label10);
			base.Controls.Add(this.pictureBox2);
			base.Controls.Add(this.TB136);
			base.Controls.Add(this.TB135);
			base.Controls.Add(this.TB134);
			base.Controls.Add(this.TB133);
			base.Controls.Add(this.TB132);
			base.Controls.Add(this.TB131);
			base.Controls.Add(this.TB116);
			base.Controls.Add(this.TB115);
			base.Controls.Add(this.TB114);
			base.Controls.Add(this.TB113);
			base.Controls.Add(this.TB112);
			base.Controls.Add(this.TB111);
			base.Controls.Add(this.TB106);
			base.Controls.Add(this.TB105);
			base.Controls.Add(this.TB104);
			base.Controls.Add(this.TB103);
			base.Controls.Add(this.TB102);
			base.Controls.Add(this.TB101);
			base.Controls.Add(this.label9);
			base.Controls.Add(this.label8);
			base.Controls.Add(this.label7);
			base.Controls.Add(this.label6);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.TB8);
			base.Controls.Add(this.TB7);
			base.Controls.Add(this.TB6);
			base.Controls.Add(this.RTB9);
			base.Controls.Add(this.RTB4);
			base.Controls.Add(this.RTB3);
			base.Controls.Add(this.RTB2);
			base.Controls.Add(this.RTB1);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.groupBox1);
			base.Controls.Add(this.groupBox2);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "MainForm";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Создание и заполнение основной надписи чертежа";
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
		public static object Assembly{ get; private set; }
		private IContainer components;
		private PictureBox pictureBox1;
		private RichTextBox RTB1;
		private RichTextBox RTB2;
		private RichTextBox RTB3;
		private RichTextBox RTB4;
		private RichTextBox RTB9;
		private TextBox TB6;
		private TextBox TB7;
		private TextBox TB8;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label label8;
		private Label label9;
		private TextBox TB101;
		private TextBox TB102;
		private TextBox TB103;
		private TextBox TB104;
		private TextBox TB105;
		private TextBox TB106;
		private TextBox TB116;
		private TextBox TB115;
		private TextBox TB114;
		private TextBox TB113;
		private TextBox TB112;
		private TextBox TB111;
		private TextBox TB131;
		private TextBox TB132;
		private TextBox TB133;
		private TextBox TB134;
		private TextBox TB135;
		private TextBox TB136;
		private PictureBox pictureBox2;
		private Label label10;
		private Label label11;
		private Label label12;
		private Label label13;
		private TextBox TB20;
		private TextBox TB22;
		private TextBox TB139;
		private TextBox TB138;
		private TextBox TB137;
		private TextBox TB109;
		private TextBox TB108;
		private TextBox TB107;
		private TextBox TB119;
		private TextBox TB118;
		private TextBox TB117;
		private GroupBox groupBox1;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private ComboBox CB;
		private RadioButton RB2;
		private RadioButton RB1;
		private Button AddButton;
		private Button ImportButton;
		private Button button3;
		private Button button4;
		private SaveFileDialog saveFileDialog1;
		private OpenFileDialog openFileDialog1;
		private ToolTip toolTip1;
		private Label label14;
		private ComboBox CB2;
        	/// <summary>
        	/// Per-user template folder under LocalApplicationData. The save and open dialogs start
        	/// here, and button3_Click creates it before writing.
        	/// </summary>
        	private string path = Convert.ToString(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData))+"\\SelvetraCad\\Templates";
        	/// <summary>
        	/// Control names used to look up fields and to label template lines. Each name must
        	/// equal a control's Name. Changing the order or adding entries shifts the line
        	/// positions, so existing templates would load into the wrong fields.
        	/// </summary>
        	private List<string> TBS = new List<string>
        		{
	        		"RTB1",
			"RTB2",
			"RTB3",
			"RTB4",
			"TB6",
			"TB7",
			"TB8",
			"RTB9",
			"TB101",
			"TB102",
			"TB103",
			"TB104",
			"TB105",
			"TB106",
			"TB107",
			"TB108",
			"TB109",
			"TB111",
			"TB112",
			"TB113",
			"TB114",
			"TB115",
			"TB116",
			"TB117",
			"TB118",
			"TB119",
			"TB131",
			"TB132",
			"TB133",
			"TB134",
			"TB135",
			"TB136",
			"TB137",
			"TB138",
			"TB139",
			"TB20",
			"TB22"
   			}; 
		private static string path3 = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
	}
}
