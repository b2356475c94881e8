using Common.Helpers.AutoCad;
using ModulesLibrary.Names;
using System.Windows;

namespace DRALAZA
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Both null and the "none" marker count as no open project.
            if (GlobalNames.CurrentProjectDirPath == null || GlobalNames.CurrentProjectDirPath == "none")
            {
                MessageBox.Show("Для начала работы нужно открыть или создать проект.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
                // The return stops the StartupUri assignment below from running.
                Current.Shutdown();
                return;
            }

            // StartupUri is assigned here, inside Startup, so the main window opens only while
            // AutoCAD is running; otherwise the application shuts down without a window.
            if (AcadInstance.AcadRunning) StartupUri = new System.Uri("Views/MainWindow.xaml", System.UriKind.Relative);
            else Current.Shutdown();
        }
    }
}
