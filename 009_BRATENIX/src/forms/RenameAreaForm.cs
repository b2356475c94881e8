/*
 * Edits an area name in a dialog. OK trims the text and accepts it only when it is non-empty, has
 * no '#' and is not among the names given to the constructor; otherwise a warning keeps the dialog
 * open. An accepted name goes to DialResult before Close.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRATENIX.forms
{
    public partial class RenameAreaForm : Form
    {
        /// <summary>
        /// Holds "exit" on cancel, or the new (trimmed) area name after OK.
        /// </summary>
        public string DialResult = "exit";

        /// <summary>
        /// Supplied by the caller; if it holds the area's current name, pressing OK with that name
        /// unchanged is refused.
        /// </summary>
        private readonly List<string> _existingNames;

        public RenameAreaForm(string areaName, List<string> existingNames)
        {
            InitializeComponent();
            _existingNames = existingNames;
            tbAreaName.Text = areaName;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            var newName = tbAreaName.Text.Trim();
            if (string.IsNullOrEmpty(newName))
            {
                MessageBox.Show("Не указано имя области!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // '#' would clash with the "##" separator of the area records.
            if (newName.Contains("#"))
            {
                MessageBox.Show("Имя области не может содежржать символ #!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // List.Contains compares exactly, so the check is case-sensitive: "Area" passes when
            // only "area" exists.
            if (_existingNames.Contains(newName))
            {
                MessageBox.Show($"Область \"{newName}\" уже существует!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            DialResult = newName;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
