/*
 * Builds a read-only information panel when the form is created: the program version from a text
 * file, a user id from the registry, the version attribute of every XML library in the program
 * folder and, when a project is open, in the project library folder, and finally a settings
 * version. The buttons open a bundled PDF manual, a feedback web page and a change history text
 * file through the shell. Failures in the button handlers are logged and also written to the
 * active drawing's command line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Microsoft.Win32;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace BRATENIX.forms
{
    public partial class HelpForm : Form
    {
        public HelpForm()
        {

            InitializeComponent();

            // Only the first line of version.txt is shown, and "-" when the file is absent.
            var programVersionFile = GlobalNames.ProgDirPath + "\\version.txt";

            rtbProgramInfo.Text = "Версия программы: " +          
                                               (File.Exists(programVersionFile) ? File.ReadAllLines(programVersionFile).First() : "-") + "\n";

            string uid = string.Empty;
            try
            {
                // A missing key leaves uid empty; an error while reading, such as an absent Uid
                // value, is caught so the rest of the panel still builds.
                using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"software\Selvetra\Registration"))
                {
                    if (rkey != null)
                    {
                        uid = rkey.GetValue("Uid").ToString();
                    }
                }
                rtbProgramInfo.Text += "UID пользователя: " + uid + "\n";
            }
            catch (Exception ex)
            {
                rtbProgramInfo.Text += "Ошибка чтения UID\n";
                Logger.Error(ex, "Ошибка чтения UID из реестра");
            }

            

            // All XML files in the _RCL folder and its subfolders; the dictionary pairs each
            // heading with its file list so program and project libraries are printed by the same
            // loop.
            var libraryFiles = Directory.GetFiles(GlobalNames.ProgDirPath  + "\\_RCL\\", "*.xml", SearchOption.AllDirectories).ToList();

            var dictFiles = new Dictionary<string, List<string>>() { 
                {  "Версии библиотек программы: " ,  libraryFiles  } 
            };
            var currDir = GlobalNames.CurrentProjectDirPath.Trim();
            // "none" or a blank path marks that no project is open, and only then is the project
            // library section skipped.
            if (currDir != "none" && currDir != "")
            {
                var libraryProjFiles = Directory.GetFiles(GlobalNames.ProjectLibDirectoryPath, "*.xml", SearchOption.AllDirectories).ToList();
                // The project name shown is the last segment of the project directory path.
                string prNum = new DirectoryInfo(currDir).Name;
                dictFiles.Add("Имя текущего проекта: " + prNum + "\nВерсии библиотек проекта: ", libraryProjFiles);
            }
            else
            {
                rtbProgramInfo.Text += "\nНет открытых проектов\n";
            }
            
            foreach (var kvp in dictFiles)
            {
                rtbProgramInfo.Text += "\n" + kvp.Key;
                foreach (var libraryFile in kvp.Value)
                {
                    var libraryXml = System.Xml.Linq.XDocument.Load(libraryFile);
                    // Each library line is its file name without extension and the root's version
                    // attribute, or "-" when the root has none.
                    rtbProgramInfo.Text += "\n" + (Path.GetFileNameWithoutExtension(libraryFile) + ": " + 
                                               (libraryXml.Root.Attributes("version").Any() ? libraryXml.Root.Attribute("version").Value : "-"));
                }
                rtbProgramInfo.Text += "\n";
            }

            // Read from the common section of the XML configuration under the key Version.
            var versIni = ModulesLibrary.utils.XmlConfigWorker.Read("Version", ModulesLibrary.Names.SettingsNames.SectionCommon);
            rtbProgramInfo.Text += "\nВерсия Rp_Settings.ini: " + versIni;
        }

        private void btnOpenManual_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process manProc = new Process();
            try
            {
                string manualName = "Руководство пользователя SelvetraCAD.pdf";
                // The manual is started by its file name, so the system's registered viewer opens
                // it; a missing file is reported in a message box instead.
                string manualPath = GlobalNames.ProgDirPath + "\\" + manualName;
                if(!File.Exists(manualPath))
                {
                    MessageBox.Show("Файл \"" + manualName + "\" не найден в каталоге программы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                manProc.StartInfo.FileName = manualPath;
                manProc.StartInfo.CreateNoWindow = true;
                manProc.Start();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка открытия руководства пользователя:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка открытия руководства пользователя: " + ex.Message + "\n");
            }
        }

        private void btnOpenWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("https://product.example/contacts/#feedback");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка перехода на сайт программы:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка перехода на сайт программы: " + ex.Message + "\n");
            }
        }

        private void btnOpenHistory_Click(object sender, EventArgs e)
        {
            try
            {
                // The history file is looked up in the parent of the assembly directory, while the
                // manual and version file use the program directory.
                var histPath = ModulesLibrary.utils.Utils.AssemblyDirectoryParent + @"\History.txt";
                if (!File.Exists(histPath))
                {
                    MessageBox.Show("В папке программы на найден файл с историей изменений History.txt", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Process.Start(histPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка открытия истории изменений:");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка открытия истории изменений: " + ex.Message + "\n");
            }
        }

        /// <summary>
        /// Also acts as the cancel button, so Escape closes the form the same way.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
