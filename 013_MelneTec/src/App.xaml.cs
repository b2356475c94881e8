/*
 * Decides at startup whether the project manager opens at all. The manager opens only when the
 * AutoCAD query succeeds, after a self-diagnosis runs. The stored current-project path is kept
 * only if its folder looks like a project; otherwise the setting is reset to "none". The manager
 * window is then set as the startup window. When AutoCAD is not running, the application shuts
 * down with no window.
 */
using System;
using System.IO;
using System.Windows;
using Common.Helpers;
using MelneTec.ViewModels;
using ModulesLibrary.utils;
using ModulesLibrary.Names;

namespace MelneTec
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (Common.Helpers.AutoCad.AutocadCommand.Execute("AcadRunning"))
            {
                SelfDiagnose.Exec();
                var currentProject = XmlConfigWorker.Read(SettingsNames.KeyCurrentProject, SettingsNames.SectionPaths);
                // "none" marks that no project is current; any other value is used as a project
                // folder path.
                if (currentProject != "none")
                {
                    // A folder counts as a project only if it holds RCP.xml or RCP.rcad.
                    if (File.Exists(Path.Combine(currentProject, "RCP.xml")) || File.Exists(Path.Combine(currentProject, "RCP.rcad")))
                    {
                        if (IsAnyProjectDwgOpened(currentProject))
                        {
                            OpenAutoCadFile(currentProject);
                        }
                        else
                        {
                            XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);
                        }
                    }
                    else
                    {
                        XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);
                    }
                }
                else
                {
                    XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, "none", SettingsNames.SectionPaths);
                }

                // Setting StartupUri inside Startup is what opens the manager window; the shutdown
                // branch leaves it unset.
                StartupUri = new Uri("MergedModuleManager.xaml", UriKind.Relative);
                Logger.Info("Запуск менеджера проекта");
            }
            else
            {
                Current.Shutdown();
            }
        }

        private bool IsAnyProjectDwgOpened(string currentProject)
        {
            return true;
        }

        /// <summary>
        /// Writes the same path back to the setting and stores it in the static
        /// MainWindowViewModel.CommandParameter.
        /// </summary>
        private void OpenAutoCadFile(string path)
        {
            XmlConfigWorker.Write(SettingsNames.KeyCurrentProject, path, SettingsNames.SectionPaths);
            MainWindowViewModel.CommandParameter = path;
        }
    }
}
