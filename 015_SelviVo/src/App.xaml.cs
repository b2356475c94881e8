/*
 * Starts the specification program only while AcadInstance.AcadRunning is true, and otherwise
 * shuts down. The project folder comes from the saved current-project setting or, when that
 * setting reads "none", from a folder dialog. OpenSpecification then checks that the folder holds
 * RCPD\db_proj_equip.xml and, if it does, stores the read rule, the project path for
 * MainWindowViewModel and the StartupUri, so WPF opens the main window after Startup returns. Each
 * failure path shows a message and calls Shutdown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Common.Helpers.AutoCad;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using SelviVo.Helpers;
using Application = System.Windows.Application;


namespace SelviVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Built from the startup arguments once the chosen project folder is found valid; the rule
        /// reads that project's databases.
        /// </summary>
        public ItemsReadRule ReadRule { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (AcadInstance.AcadRunning)
            {
                // The literal "none" is the value taken to mean no current project. Any other
                // string, including an empty one, goes straight to OpenSpecification and its file
                // check.
                string projPath = ModulesLibrary.utils.XmlConfigWorker.Read(SettingsNames.KeyCurrentProject, ModulesLibrary.Names.SettingsNames.SectionPaths);

                if (projPath != "none")
                {
                    OpenSpecification(projPath, e.Args);
                }
                else
                {
                    using (var dlg = new FolderBrowserDialog())
                    {
                        dlg.Description = "Выберите проект:";
                        dlg.ShowNewFolderButton = false;
                        // The dialog result is not checked. An empty SelectedPath is what marks a
                        // cancelled or empty choice.
                        dlg.ShowDialog();

                        if (!string.IsNullOrEmpty(dlg.SelectedPath))
                        {
                            OpenSpecification(dlg.SelectedPath, e.Args);
                        }
                        else // не указали директорию
                        {
                            System.Windows.MessageBox.Show("Не указан проект. Приложение будет закрыто.");
                            Current.Shutdown();
                        }
                    }
                }
            }
            else
            {
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Only sets the read rule, StartupUri and the static project path; the main window is created after
        /// Startup returns, and only when error stays false.
        /// </summary>
        private void OpenSpecification(string path, string[] args)
        {
            bool error = false;
            try
            {
                // For path C:\P the checked file is C:\P\RCPD\db_proj_equip.xml. A missing file
                // sets error, so the else branch below shuts down.
                if (!File.Exists(Path.Combine(path, "RCPD", "db_proj_equip.xml")))
                {
                    System.Windows.MessageBox.Show("Не найдена база данных спецификаций: \n\n" +
                                                   Path.Combine(path, "RCPD", "db_proj_equip.xml") +
                                                   "\n\nПриложение будет закрыто.");
                    error = true;
                }
            }
            catch (Exception ex)
            {
                error = true;
                System.Windows.MessageBox.Show("Не найдена база данных спецификаций. \n\nПриложение будет закрыто.");
                System.Windows.MessageBox.Show($"Произошло исключение. \n\n {ex.Message}");
                Current.Shutdown();
            }

            if (!error)
            {
                Logger.Info("Открытие программы спецификации");
                ReadRule = new ItemsReadRule(args, path);
                StartupUri = new System.Uri("Views/MainWindowView.xaml", UriKind.Relative);
                // Must be set here, before the window is built, because the MainWindowViewModel
                // constructor combines this path with "Docs".
                ViewModels.MainWindowViewModel.CurrentProjectPath = path;
            }
            else
            {
                Current.Shutdown();
            }
        }
    }
}
