/*
 * Runs when the plugin loads into AutoCAD. It makes sure a per-user copy of the bundled settings
 * XML exists and carries the bundled Version, writes the assembly's folder under PATHS, and saves
 * it. It then loads the VLX from that folder and calls its main function in a document. If no
 * document is open yet, it waits for the first DocumentActivated event and runs there once.
 * Exceptions are reported to the editor, when one exists, rather than leaving Initialize.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;

namespace SolleRel
{
    public class MyCommands
    {
    }

    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
            // AutoCAD calls Initialize when it loads the assembly; all setup is done in InstallRc.
            InstallRc();
        }//---------------------------------------

        void IExtensionApplication.Terminate()
        {
        }//---------------------------------------

        void InstallRc()
        {
            // Reads MdiActiveDocument before the try block; with no active document the editor is
            // null and messages are skipped.
            Editor ed = AcApplication.DocumentManager.MdiActiveDocument?.Editor;

            string catalog = AssemblyDirectory;

            try
            {
                // Without the bundled file there is nothing to copy or compare, so setup stops
                // here and the VLX is never loaded.
                if (!File.Exists(GlobalNames.RcSettingsProgPath))
                {
                    ed?.WriteMessage("Не найдем файл настроек " + GlobalNames.RcSettingsProgPath + "\n");
                    return;
                }
                bool flagFileExistsOnStart = false;

                //если глобальная копия не найдена, копируем локальную
                if (!File.Exists(GlobalNames.RcSettingsGlobPath))
                {
                    // On first run the settings folder may not exist, and File.Copy needs the
                    // target folder to be present.
                    Directory.CreateDirectory(Directory.GetParent(GlobalNames.RcSettingsGlobPath).FullName);
                    File.Copy(GlobalNames.RcSettingsProgPath, GlobalNames.RcSettingsGlobPath);
                }
                else
                {
                    flagFileExistsOnStart = true;
                }

                //заменим файл, если версии не совпали
                XDocument xdGlob = Utils.GetGlobalSettings();
                // A copy made just above matches by construction, so only a copy that existed
                // before is compared; any difference in Version, not just a newer one, overwrites
                // the user copy and discards its stored values.
                if (flagFileExistsOnStart)
                {
                    XDocument xdLoc = XDocument.Load(GlobalNames.RcSettingsProgPath);
                    string versionLoc = xdLoc.Root.Element(GlobalNames.SectionCommon).Element("Version").Value;
                    string versionGlob = xdGlob.Root.Element(GlobalNames.SectionCommon).Element("Version").Value;
                    if (versionLoc != versionGlob)
                    {
                        File.Copy(GlobalNames.RcSettingsProgPath, GlobalNames.RcSettingsGlobPath, true);
                    }
                }

                //считаем глобальную копию файла
                xdGlob = Utils.GetGlobalSettings();
                // запишем в глобальные настройки расположение текущий продуции
                xdGlob.Root.Element(GlobalNames.SectionPaths).Element(GlobalNames.KeyCatalogAplication).Value = catalog;

                //сохраняем
                xdGlob.Save(GlobalNames.RcSettingsGlobPath);

                Document acDoc = AcApplication.DocumentManager.MdiActiveDocument;

                // Backslashes become forward slashes because inside an AutoLISP string literal a
                // backslash starts an escape sequence.
                string pathToVlx = catalog.Replace("\\", "/") + "/" + GlobalNames.MainVlxName;

                if (acDoc != null)
                {
                    RunSelvetraCad(acDoc, pathToVlx);
                }
                else
                {
                    // The handler is first declared as null so the lambda can refer to itself and
                    // unsubscribe, which limits the run to the first activated document.
                    DocumentCollectionEventHandler onActivated = null;
                    onActivated = (s, e) =>
                    {
                        AcApplication.DocumentManager.DocumentActivated -= onActivated;
                        RunSelvetraCad(e.Document, pathToVlx);
                    };
                    AcApplication.DocumentManager.DocumentActivated += onActivated;
                }

                // FILEDIA 1 makes commands show file dialogs; this line runs without waiting for
                // the queued LISP expressions to execute.
                AcApplication.SetSystemVariable("FILEDIA", 1);
            }
            catch (System.Exception ex)
            {
                ed?.WriteMessage("Ошибка запуска SelvetraCad: " + ex.Message + "\n");
            }
        }//-----------------------------------------

        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }//------------

        /// <summary>
        /// Queues two AutoLISP expressions on the document, activating it and echoing them: first
        /// loading the VLX, then calling the main function, so the function is defined before it is
        /// invoked.
        /// </summary>
        public static void RunSelvetraCad(Document acDoc, string pathToVlx)
        {
            string LoadProgram = string.Format("(load \"{0}\")\n", pathToVlx);
            acDoc.SendStringToExecute(LoadProgram, true, false, true);

            string RunProgram = string.Format("({0})\n", GlobalNames.MainMethodName);
            acDoc.SendStringToExecute(RunProgram, true, false, true);
        }
    }
}
