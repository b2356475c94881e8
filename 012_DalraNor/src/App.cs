/*
 * Runs when the application starts. It shuts down at once if AutoCAD is not running. Otherwise it
 * checks that the cable journal database file exists, and closes with a message if it does not.
 * When the checks pass, it points StartupUri at the main window and hands the current project
 * directory to MainWindowViewModel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using Common.Helpers.AutoCad;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using DalraNor.ViewModels;

namespace DalraNor
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (!AcadInstance.AcadRunning)
                Current.Shutdown();
            else
                OpenCableJournal(GlobalNames.СabJournDbPath);
        }

        private void OpenCableJournal(string path)
        {
            var errors = false;
            try
            {
                if (!File.Exists(path))
                {
                    MessageBox.Show("Не найдена база данных кабельного журнала: " + "\n\n" + path +
                                    "\n\nПриложение будет закрыто.");
                    errors = true;
                }
            }
            catch (Exception exc)
            {
                errors = true;
                Logger.Error(exc, "Ошибка при запуске КЖ:");
                Current.Shutdown();
            }

            // Both a missing file and an exception reach this shutdown, and the return keeps
            // StartupUri unset, so no window loads.
            if (errors)
            {
                Current.Shutdown();
                return;
            }

            Logger.Info("Запущен менеджер кабельного журнала");
            StartupUri = new Uri("Views/MainWindowView.xaml", UriKind.Relative);
            // CableJournalViewModel reads this static path each time it loads the journal.
            MainWindowViewModel.CurrentProjectPath = GlobalNames.CurrentProjectDirPath;
        }
    }
}
