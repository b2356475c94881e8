/*
 * Shows a dialog for editing the shared properties of selected items of up to three kinds
 * (equipment, risers and breaks) and reports only the values the user changed. The constructor
 * parses one encoded string per kind from ItemEditParameters, keeps the parsed parts in the public
 * lists, and shows only the tab pages and controls whose data is present. btnExecute_Click
 * validates the inputs and compares them with those stored lists. It then appends an entry of the
 * form key##field##value to DialResult for each change and closes. Cancel closes without adding
 * anything to DialResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using utils = ModulesLibrary.utils.MyExtensions;

namespace DALVORIX.forms
{
	public partial class EditBlockForm : Form
	{
		/// <summary>
		/// Maps each item type present in the selection to its encoded property string. Both the
		/// constructor and btnExecute_Click branch on which keys it contains.
		/// </summary>
		public Dictionary<string, string> ItemEditParameters = new Dictionary<string, string>();
		/// <summary>
		/// Filled by btnExecute_Click with one key##field##value entry per changed property, after
		/// every check has passed.
		/// </summary>
		public List<string> DialResult { get; set; } = new List<string>();

		/// <summary>
		/// Parsed sections of the equipment string, kept so btnExecute_Click can compare edits with
		/// the starting values. BaseEquipInfo holds cabling height, mounting height and the count
		/// for the tab title. Each of the other three lists counts as present only when it has more
		/// than one element.
		/// </summary>
		public List<string> BaseEquipInfo { get; set; } = new List<string>();
		public List<string> SpeachColInfo { get; set; } = new List<string>();
		public List<string> CeilingInfo { get; set; } = new List<string>();
		public List<string> PosNameInfo { get; set; } = new List<string>();
		/// <summary>
		/// Pages currently removed from tcItems by EnablePage.
		/// </summary>
		List<TabPage> hiddenPages = new List<TabPage>();

		public EditBlockForm(Dictionary<string, string> itemEditParameters)
		{

			InitializeComponent();

			ItemEditParameters = itemEditParameters;

			// All pages start removed, and the branches below add back only those whose item type
			// is selected. The tabs therefore appear in equipment, riser, break order.
			EnablePage(tpEquipments, false);
			EnablePage(tpRisers, false);
			EnablePage(tpBreaks, false);

			lbPower.Visible = false;
			cbPowerValues.Visible = false;
			lbCeilingHeight.Visible = false;
			cbCeilingHeight.Visible = false;

			lbPrefAndSufCaption.Visible = false;
			lbPosText.Visible = false;
			tbPrefix.Visible = false;
			tbSuffix.Visible = false;

			lbMountingHeight.Visible = false;
			lbCablingHeight.Visible = false;
			tbMountingHeight.Visible = false;
			tbCablingHeight.Visible = false;


			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Equipment))
			{
				// The equipment string needs four sections split by "||", each split again by
				// "##": base heights, power, ceiling height, and position-name prefix and suffix.
				string[] paramString = ItemEditParameters[ModulesLibrary.Names.ItemTypes.Equipment].Split(new string[] { "||" }, StringSplitOptions.None);

				BaseEquipInfo = paramString[0].Split(new string[] { "##" }, StringSplitOptions.None).ToList();


				bool pageIsEnable = false;

				// An empty cabling height means the two height fields do not apply and stay
				// hidden.
				if (BaseEquipInfo[0] != string.Empty)
				{
					pageIsEnable = true;

					lbMountingHeight.Visible = true;
					lbCablingHeight.Visible = true;
					tbMountingHeight.Visible = true;
					tbCablingHeight.Visible = true;

					tbCablingHeight.Text = BaseEquipInfo[0];
					tbMountingHeight.Text = BaseEquipInfo[1];
				}


				SpeachColInfo = paramString[1].Split(new string[] { "##" }, StringSplitOptions.None).ToList();
				if (SpeachColInfo.Count() > 1)
				{
					pageIsEnable = true;
					lbPower.Visible = true;
					cbPowerValues.Visible = true;

					// Power options arrive as a ';'-separated list and are shown reversed, so
					// "10;20;40" lists 40, 20, 10. The current value is selected only when it is
					// non-empty.
					string[] powerVals = SpeachColInfo[1].Split(';').AsEnumerable().Reverse().ToArray();

					cbPowerValues.Items.AddRange(powerVals);
					string speachColVal = SpeachColInfo[0];
					if (speachColVal != string.Empty)
					{
						cbPowerValues.SelectedItem = speachColVal;
					}
				}


				CeilingInfo = paramString[2].Split(new string[] { "##" }, StringSplitOptions.None).ToList();
				if (CeilingInfo.Count() > 1)
				{
					pageIsEnable = true;
					string[] ceilingVals = CeilingInfo[1].Split(';');
					string ceilingParam = CeilingInfo[0];

					cbCeilingHeight.Items.AddRange(ceilingVals);

					int ceilingIndex = 0;

					// The stored ceiling value is a 1-based index into the list, not the text
					// itself: "2##3;4;5" selects "4".
					if (ceilingParam != string.Empty && int.TryParse(ceilingParam, out ceilingIndex))
					{
						cbCeilingHeight.SelectedItem = ceilingVals[ceilingIndex - 1];
					}
					lbCeilingHeight.Visible = true;
					cbCeilingHeight.Visible = true;
				}


				PosNameInfo = paramString[3].Split(new string[] { "##" }, StringSplitOptions.None).ToList();
				if (PosNameInfo.Count() > 1)
				{
					pageIsEnable = true;

					lbPrefAndSufCaption.Visible = true;
					lbPosText.Visible = true;
					tbPrefix.Visible = true;
					tbSuffix.Visible = true;

					tbPrefix.Text = PosNameInfo[0];
					// The suffix is shown without its outer dots, matching how btnExecute_Click
					// compares it.
					tbSuffix.Text = PosNameInfo[1].Trim('.');
				}

				tpEquipments.Text = "Оборудование (" + BaseEquipInfo[2] + ")";

				// If no equipment property applies and equipment is the only selected type, the
				// form warns and closes on Load, because Close cannot take effect inside the
				// constructor. When other types are also selected, the equipment page just stays
				// hidden.
				if (pageIsEnable) { EnablePage(tpEquipments, true); }
				else if (ItemEditParameters.Keys.Count() == 1)
				{
					MessageBox.Show("У выбранных объектов нет общих свойств!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Load += (s, e) => Close();
					return;
				}

			}

			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Riser))
			{
				// Riser and break strings have the form value##count: [0] fills the text box and
				// [1] goes into the tab title.
				string[] paramString = ItemEditParameters[ModulesLibrary.Names.ItemTypes.Riser].Split(new string[] { "##" }, StringSplitOptions.None);

				EnablePage(tpRisers, true);
				tbRiserHeight.Text = paramString[0];
				tpRisers.Text = "Стояк (" + paramString[1] + ")";
			}

			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Break))
			{
				string[] paramString = ItemEditParameters[ModulesLibrary.Names.ItemTypes.Break].Split(new string[] { "##" }, StringSplitOptions.None);
				EnablePage(tpBreaks, true);
				tbBreakLength.Text = paramString[0];
				tpBreaks.Text = "Разрыв (" + paramString[1] + ")";
			}
		}

		private void btnExecute_Click(object sender, EventArgs e)
		{
			double dVal;
			// Commas become dots so that either decimal separator parses under the invariant
			// culture. This normalized text is also what gets compared and returned.
			string cablingHeight = tbCablingHeight.Text.Trim().Replace(',', '.');
			string mountingHeight = tbMountingHeight.Text.Trim().Replace(',', '.');
			string riserHeight = tbRiserHeight.Text.Trim().Replace(',', '.');
			string breakLength = tbBreakLength.Text.Trim().Replace(',', '.');
			string prefix = string.Empty;
			string suffix = string.Empty;

			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Equipment))
			{
				// Empty text or the MyCommands.DifferentValues marker skips the check. Any other
				// text must parse as a non-negative number.
				if (cablingHeight != string.Empty && cablingHeight != MyCommands.DifferentValues)
				{
					if (!double.TryParse(cablingHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal) || dVal < 0)
					{
						MessageBox.Show("Некорректное значение в поле \"Высота прокладки кабеля\"!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}

				if (mountingHeight != string.Empty && mountingHeight != MyCommands.DifferentValues)
				{
					if (!double.TryParse(mountingHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal) || dVal < 0)
					{
						MessageBox.Show("Некорректное значение в поле \"Высота оборудования\"!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}

				if (PosNameInfo.Count() > 1)
				{
					Regex regular = new Regex(@"^*[0-9\.]+$");
					// Spaces are removed and the text goes through
					// utils.ReplaceManySequenCharToOne with '.', then outer dots are trimmed.
					prefix = utils.ReplaceManySequenCharToOne(tbPrefix.Text.Replace(" ", ""), '.').Trim('.');
					suffix = utils.ReplaceManySequenCharToOne(tbSuffix.Text.Replace(" ", ""), '.').Trim('.');

					// Because && binds tighter than ||, this rejects when either the prefix or the
					// suffix is non-empty, is not the marker, and fails the regex.
					if (!regular.IsMatch(prefix) && prefix != MyCommands.DifferentValues && prefix != string.Empty || !regular.IsMatch(suffix) && suffix != MyCommands.DifferentValues && suffix != string.Empty)
					{
						MessageBox.Show("Некорректное значение в поле с суффиксом, или перфиксом позиционного обозначения", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}
			}

			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Riser))
			{
				// Unlike the equipment heights, riser height is always required, since empty text
				// fails the parse. The accepted range is -50 to 1000.
				if (!double.TryParse(riserHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal) || dVal > 1000 || dVal < -50)
				{
					MessageBox.Show("Некорректное значение в поле \"Высота стояка\"! \n Диапазон допустимых значений от -50 до 1000 м", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}

			if (ItemEditParameters.ContainsKey(ModulesLibrary.Names.ItemTypes.Break))
			{
				// Break length must parse and lie between 0 and 250 000.
				if (!double.TryParse(breakLength, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal) || dVal > 250000 || dVal < 0)
				{
					MessageBox.Show("Некорректное значение в поле \"Длина разрыва\"!  \n Диапазон допустимых значений от 0 до 250 000 м", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}

			foreach (string key in ItemEditParameters.Keys)
			{
				string[] paramString = ItemEditParameters[key].Split(new string[] { "##" }, StringSplitOptions.None);
				if (key == ModulesLibrary.Names.ItemTypes.Equipment)
				{

					// Only values that differ from the starting text and are not the marker are
					// returned, so untouched fields produce no entry.
					if (cablingHeight != string.Empty && cablingHeight != BaseEquipInfo[0] && cablingHeight != MyCommands.DifferentValues)
					{
						DialResult.Add(key + "##cablingHeight##" + cablingHeight);
					}

					if (mountingHeight != string.Empty && mountingHeight != BaseEquipInfo[1] && mountingHeight != MyCommands.DifferentValues)
					{
						DialResult.Add(key + "##mountingHeight##" + mountingHeight);
					}


					if (SpeachColInfo.Count() > 1 && cbPowerValues.SelectedItem != null && cbPowerValues.SelectedItem.ToString() != SpeachColInfo[0])
					{
						DialResult.Add(key + "##power##" + cbPowerValues.SelectedItem);
					}


					if (CeilingInfo.Count > 1)
					{
						List<string> ceilingValues = CeilingInfo[1].Split(';').ToList();
						string ceilingValueMem = CeilingInfo[0];
						if (CeilingInfo.Count() > 1 && cbCeilingHeight.SelectedItem != null)
						{
							// The selected text is turned back into a 1-based index: choosing "5"
							// from "3;4;5" gives 3. With a stored "2", the entry then ends in
							// ##ceilingHeight##3.
							int ceilIndexSel = ceilingValues.IndexOf(cbCeilingHeight.SelectedItem.ToString()) + 1;
							if (ceilIndexSel.ToString() != ceilingValueMem)
							{
								DialResult.Add(key + "##ceilingHeight##" + ceilIndexSel);
							}
						}
					}

					if (PosNameInfo.Count() > 1)
					{
						// When either part changed, an unchanged part or the marker is sent as
						// "notChange". Because of the else, the suffix is checked only when the
						// prefix was changed. For example, keeping prefix "1" and editing the
						// suffix to "3" gives positName##notChange|3.
						if (PosNameInfo[0].Trim() != prefix || PosNameInfo[1].Trim('.') != suffix)
						{
							if (PosNameInfo[0].Trim() == prefix || prefix == MyCommands.DifferentValues)
							{
								prefix = "notChange";
							}
							else if (PosNameInfo[1].Trim('.') == suffix || suffix == MyCommands.DifferentValues)
							{
								suffix = "notChange";
							}

							DialResult.Add(key + "##positName##" + prefix + "|" + suffix);
						}
					}
				}

				else if (key == ModulesLibrary.Names.ItemTypes.Riser)
				{
					// The comparison is against the value section of the original riser string.
					if (riserHeight != string.Empty && riserHeight != paramString[0])
					{
						DialResult.Add(key + "##distance##" + riserHeight);
					}
				}

				else if (key == ModulesLibrary.Names.ItemTypes.Break)
				{
					if (breakLength != string.Empty && breakLength != paramString[0])
					{
						DialResult.Add(key + "##distance##" + breakLength);
					}
				}
			}

			// Reached only after every check has passed, so DialResult is complete when the form
			// closes.
			this.Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void EnablePage(TabPage page, bool enable)
		{
			if (enable)
			{
				// TabPages.Add appends, so a re-enabled page goes to the end of the tab strip.
				tcItems.TabPages.Add(page);
				hiddenPages.Remove(page);
			}
			else
			{
				tcItems.TabPages.Remove(page);
				hiddenPages.Add(page);
			}
		}
	}
}
