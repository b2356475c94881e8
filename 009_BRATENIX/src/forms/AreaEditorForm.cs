/*
 * Windows Forms dialog for managing named areas stored in the project's drawings. On construction
 * it reads the areas of every project drawing into ProjectAreas and lists their names in the
 * checked list in the same order, so a list index equals an index into ProjectAreas. Removing and
 * renaming act directly on the drawings through AcDbHelper. A new area is not created here; its
 * name and selection method are returned to the caller in DialResult, which is "exit" whenever the
 * form closes without the add action.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BRATENIX.forms
{
    public partial class AreaEditorForm : Form
    {
        /// <summary>
        /// Set only around Close in the add handler, so FormClosing keeps the add result instead of
        /// writing "exit".
        /// </summary>
        public bool IsAnyAction = false;
        public string DialResult;

        public List<Area> ProjectAreas = new List<Area>();

        public AreaEditorForm()
        {
            InitializeComponent();
            InitForm();
        }

        private void InitForm()
        {
            // Item order matters: index 0 is returned as method 1 and index 1 as method 2.
            cbSelectionType.Items.AddRange(new object[]
            {
                "Рамка",
                "Замкнутая полилиния"
            });

            cbSelectionType.SelectedIndex = 0;

            var projectDwgsInfo = DwgHelper.GetProjectDwgsInfo();

            сhLtBxAreas.Items.Clear();

            foreach (var dwgInfo in projectDwgsInfo)
            {
                ProjectAreas.AddRange(AcDbHelper.GetDwgAreas(dwgInfo.Path, "area").OfType<Area>());
            }

            foreach (var projectArea in ProjectAreas)
            {
                сhLtBxAreas.Items.Add(projectArea.Name);
            }

            // Both stay disabled until the check handler sees checked items.
            btnRename.Enabled = false;
            btnRemoveArea.Enabled = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AreaEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!IsAnyAction)
                DialResult = "exit";
        }

        private void btnRemoveArea_Click(object sender, EventArgs e)
        {
            try
            {
                // Walks the checked entries from last to first, so removing an item never shifts
                // the index of a checked item still to be processed.
                for (int i = сhLtBxAreas.CheckedItems.Count - 1; i >= 0; i--)
                {
                    for (int j = ProjectAreas.Count - 1; j >= 0; j--)
                    {
                        // Only the area at the checked item's position is erased per checked item.
                        if (j == сhLtBxAreas.CheckedIndices[i])
                        {
                            // The area is erased from its drawing before it is dropped from
                            // ProjectAreas and from the list, which keeps both aligned by index.
                            AcDbHelper.EraseArea(ProjectAreas[j].Handle, ProjectAreas[j].DwgPath);
                            ProjectAreas.RemoveAt(j);
                            сhLtBxAreas.Items.RemoveAt(j);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, and items already removed stay removed.
                Logger.Error(ex, "Ошибка удаления области");
            }
        }

        private void btnShowAndAddArea_Click(object sender, EventArgs e)
        {
            var areaName = tbAreaName.Text;
            if (string.IsNullOrEmpty(areaName))
            {
                MessageBox.Show("Не указано имя новой области!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // '#' is refused because DialResult uses "##" to separate the name from the method.
            if (areaName.Contains('#'))
            {
                MessageBox.Show("Имя области не может содежржать символ #!", "Внимание", MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return;
            }

            // The duplicate check is an exact, case-sensitive comparison with the listed names.
            if (сhLtBxAreas.Items.Contains(areaName))
            {
                MessageBox.Show($"Область \"{areaName}\" уже существует!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // For name "Zone A" with the first method selected this gives "Zone A##1"; the second
            // method gives "Zone A##2".
            DialResult = $"{areaName}##{(int)cbSelectionType.SelectedIndex + 1}";

            IsAnyAction = true;
            Close();
            IsAnyAction = false;
        }

        private void bnRename_Click(object sender, EventArgs e)
        {
            // Runs with exactly one item checked, since the button is enabled only then. The
            // current name is left out of the names passed to RenameAreaForm.
            var checkedAreaName = сhLtBxAreas.CheckedItems[0].ToString();
            var existingNames = сhLtBxAreas.Items.Cast<object>()
                                           .Where(item => item.ToString() != checkedAreaName)
                                           .Select(item => item.ToString())
                                           .ToList();
            var signForm = new RenameAreaForm(checkedAreaName, existingNames);

            signForm.ShowDialog();

            var newName = signForm.DialResult;

            // "exit" from RenameAreaForm means the rename was cancelled.
            if (newName == "exit")
            {
                return;
            }

            var area = ProjectAreas[сhLtBxAreas.CheckedIndices[0]];

            // Nothing is written when the trimmed old name equals the new one.
            if (area.Name.Trim() != newName)
            {
                area.Name = newName;
                AcDbHelper.RenameArea(area.DwgPath, area.Handle, newName);
                var checkboxIndex = сhLtBxAreas.CheckedIndices[0];
                // Inserting the new name before the old entry and then removing the old entry at
                // index + 1 keeps the item in the same position, so it still lines up with
                // ProjectAreas.
                сhLtBxAreas.Items.Insert(checkboxIndex, newName);
                сhLtBxAreas.Items.RemoveAt(checkboxIndex + 1);
            }
        }

        private void сhLtBxAreas_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With CheckOnClick, clicks change the check state. Rename needs exactly one checked
            // item, and removal needs at least one.
            btnRename.Enabled = сhLtBxAreas.CheckedItems.Count == 1;
            btnRemoveArea.Enabled = сhLtBxAreas.CheckedItems.Count > 0;
        }
    }
}
