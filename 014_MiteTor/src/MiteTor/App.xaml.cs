/*
 * Shuts the WPF application down in its Startup handler unless AcadInstance.AcadRunning reports a
 * running AutoCAD instance.
 */
using System.Windows;
using Common.Helpers.AutoCad;

namespace MiteTor
{
    public partial class App
    {
		//завершение программы, если AutoCAD не запущен
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (AcadInstance.AcadRunning)
                return;
            Application.Current.Shutdown();
        }
    }
}
