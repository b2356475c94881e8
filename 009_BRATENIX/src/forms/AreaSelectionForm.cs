/*
 * Shows a dialog where the user picks what part of the project to search: the whole project,
 * checked drawings, checked named areas, or a frame drawn by hand, and encodes that choice as a
 * string in DialResult. InitForm fills the drawing and area lists from the project database,
 * dropping records whose files are gone. The radio-button handlers enable one list at a time and
 * clear its checks when it is left. btnOk_Click validates the choice, offers to open any needed
 * drawing not already open in the editor, then builds the result, while FormClosing writes "exit"
 * unless IsAnyAction is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace BRATENIX.forms
{
    public partial class AreaSelectionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Encoded outcome: "1##p1||p2" for the whole project, "2##p1||p2" for checked drawings,
        /// "3##s##f$$a||..." for areas where s is 1 or 0 for the split option, "4" for frame
        /// selection, or "exit" when the form closes without a result from btnOk_Click.
        /// </summary>
        public string DialResult { get; private set; }
        /// <summary>
        /// Set only around Close in btnOk_Click, so the closing handler can tell an OK close from
        /// any other close.
        /// </summary>
        public bool IsAnyAction { get; private set; }

        /// <summary>
        /// Drawings whose files exist, and the areas gathered from all of them, in the same order
        /// as the two list boxes show them.
        /// </summary>
        List<DwgInfo> dwgsInfo = new List<DwgInfo>();
        List<Area> areasInfo = new List<Area>();
        public AreaSelectionForm()
        {
            InitializeComponent();
            InitForm();
        }

        private void InitForm()
        {
            IsAnyAction = false;
            rbAllDrawings.Checked = true;
            chLtBxAreas.Enabled = false;
            chLtBxDwgs.Enabled = false;
            chBxSplitByAreas.Enabled = false;
            
            dwgsInfo = DwgHelper.GetProjectDwgsInfo(null);

            // A record whose file no longer exists is deleted from the project database and then
            // from dwgsInfo, so the drawing list only shows files on disk.
            List<string> erasedDwgPaths = new List<string>();
            foreach (var dwgInfo in dwgsInfo)
            {
                if (!File.Exists(dwgInfo.Path))
                {
                    GenXmlHelper.DeleteDwgFromDb(dwgInfo.Path);
                    erasedDwgPaths.Add(dwgInfo.Path);
                }
            }
            // Removal runs after the loop because changing dwgsInfo while it is being enumerated
            // would throw.
            dwgsInfo.RemoveAll(x => erasedDwgPaths.Contains(x.Path));

            foreach (var dwgInfo in dwgsInfo)
            {
                chLtBxDwgs.Items.Add(Path.GetFileName(dwgInfo.Path));
                // Each drawing contributes the objects returned for the "area" key that are Area
                // instances; OfType drops anything else.
                areasInfo.AddRange(AcDbHelper.GetDwgAreas(dwgInfo.Path, "area").OfType<Area>());
            }


            // With no areas in any drawing the area mode cannot be chosen at all.
            rbSelectedAreas.Enabled = areasInfo.Count > 0;
            foreach (var area in areasInfo)
            {
                // The list shows the file-name part of each area name, and btnOk_Click matches the
                // checked text back against Area.Name, so the two agree only when the name has no
                // directory separators.
                chLtBxAreas.Items.Add(Path.GetFileName(area.Name));
            }
        }

        private void rbSelectedDrawing_CheckedChanged(object sender, EventArgs e)
        {
            // Leaving this mode clears every check, so the list comes back empty when the mode is
            // chosen again.
            chLtBxDwgs.Enabled = rbSelectedDrawing.Checked;
            if (!rbSelectedDrawing.Checked)
            {
                foreach (int ind in chLtBxDwgs.CheckedIndices)
                {
                    chLtBxDwgs.SetItemCheckState(ind, CheckState.Unchecked);
                }
            }
        }

        private void rbSelectedAreas_CheckedChanged(object sender, EventArgs e)
        {
            // The split option belongs to area mode, so it is enabled and reset together with the
            // area list.
            chLtBxAreas.Enabled = chBxSplitByAreas.Enabled = rbSelectedAreas.Checked;
            if (!rbSelectedAreas.Checked)
            {
                foreach (int ind in chLtBxAreas.CheckedIndices)
                {
                    chLtBxAreas.SetItemCheckState(ind, CheckState.Unchecked);
                }
                chBxSplitByAreas.Checked = false;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string resString = "";
            // Mode 1 takes every listed file and mode 2 only checked ones; each name is joined to
            // the project drawing directory because the list holds bare file names.
            if (rbAllDrawings.Checked || rbSelectedDrawing.Checked)
            {
                List<string> dwgs = new List<string>();
                if (rbAllDrawings.Checked)
                {
                    resString = "1";
                    dwgs = (from object dwg in chLtBxDwgs.Items select Path.Combine(GlobalNames.ProjectDwgDirectoryPath, dwg.ToString())).ToList();
                }
                else
                {
                    resString = "2";
                    dwgs = (from object dwg in chLtBxDwgs.CheckedItems select Path.Combine(GlobalNames.ProjectDwgDirectoryPath, dwg.ToString())).ToList();

                    if (chLtBxDwgs.CheckedItems.Count == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Не выбран ни один чертеж!", "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                }

                List<string> errorDwgs = new List<string>();
                // Each drawing must be open in the editor; a closed one is offered for opening,
                // and a refusal or failed open drops only that drawing. For example, with a.dwg
                // open and b.dwg refused, mode 1 yields "1##<dir>\a.dwg".
                foreach (var dwg in dwgs)
                {
                    var docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
                    bool dwgOpened = false;
                    foreach (Document doc in docs)
                    {
                        // Matching is exact string equality between the document name and the
                        // combined path.
                        if (doc.Name == dwg)
                        {
                            dwgOpened = true;
                            break;
                        }
                    }
                    if (!dwgOpened)
                    {
                        var res = MessageBox.Show($"Для получения объектов требуется открытие чертежа {Path.GetFileName(dwg)}. \n Открыть чертеж?",
                                                   "Внимание", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                        if (res != System.Windows.Forms.DialogResult.OK || !OpenDwg(docs, dwg))
                        {
                            errorDwgs.Add(dwg);
                        }
                    }
                }
                resString = resString + "##" + String.Join("||", dwgs.Except(errorDwgs).ToArray());
            }
            else if (rbSelectedAreas.Checked)
            {
                resString = "3";
                if (chLtBxAreas.CheckedItems.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Не выбрана ни одна область!", "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                List<string> checkedAreaDataNames = new List<string>();

                // Every Area whose Name equals the checked text is taken, so equal names in
                // several drawings each add an entry and may each prompt to open their own
                // drawing.
                foreach (string areaName in chLtBxAreas.CheckedItems)
                {
                    foreach (var area in areasInfo)
                    {
                        if (area.Name == areaName)
                        {
                            var docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
                            bool dwgOpened = false;
                            foreach (Document doc in docs)
                            {
                                if (doc.Name == area.DwgPath)
                                {
                                    dwgOpened = true;
                                    break;
                                }
                            }
                            if (!dwgOpened)
                            {
                                var res = MessageBox.Show($"Для получения объектов из области \"{area.Name}\" требуется открытие чертежа {Path.GetFileName(area.DwgPath)}. \n Открыть чертеж?",
                                    "Внимание", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                                if (res == System.Windows.Forms.DialogResult.OK && OpenDwg(docs, area.DwgPath))
                                {
                                    // Entry format is the drawing file name, "$$", then the area
                                    // name.
                                    checkedAreaDataNames.Add(Path.GetFileName(area.DwgPath) + "$$" + area.Name);
                                }
                                
                            }
                            else
                            {
                                checkedAreaDataNames.Add(Path.GetFileName(area.DwgPath) + "$$" + area.Name);
                            }
                        }
                    }
                }
                // If every needed drawing was refused or failed to open, the dialog stays open and
                // no result is set.
                if (checkedAreaDataNames.Count == 0)
                {
                    return;
                }
                // For example, split checked with area A in x.dwg and B in y.dwg gives
                // "3##1##x.dwg$$A||y.dwg$$B".
                resString = resString + "##" + (chBxSplitByAreas.Checked ? 1 : 0) + "##" + string.Join("||", checkedAreaDataNames.ToArray());
            }
            else
            {
                // Frame mode carries no further data in the result.
                resString = "4";
            }
            DialResult = resString;
            IsAnyAction = true;
            this.Close();
            IsAnyAction = false;
        }

        /// <summary>Opens a closed drawing; a failure is shown and logged, and false is returned.</summary>
        private static bool OpenDwg(DocumentCollection docs, string dwgPath)
        {
            // The second argument false opens the drawing for editing rather than read-only;
            // catching every exception lets the caller simply skip that drawing.
            try
            {
                docs.Open(dwgPath, false);
                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show($"Ошибка открытия dwg файла: \n" +
                    $"{ex.Message}\n",
                     "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Logger.Error(ex, "Ошибка открытия dwg файла");
                return false;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AreaSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close not flagged by btnOk_Click, whether the Cancel button, Escape through
            // CancelButton or the title bar, reports "exit".
            if (!IsAnyAction)
            {
                DialResult = "exit";
            }
        }
    }
}
