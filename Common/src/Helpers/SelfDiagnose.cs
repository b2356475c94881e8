using System.IO;
using System.Linq;
using System.Windows;

namespace Common.Helpers
{
    /// <summary> Самодиагностика установки программы </summary>
    public static class SelfDiagnose
    {
        /// <summary> Проверка наличия папок установки (библиотеки, шаблоны баз проекта, ресурсы модулей) </summary>
        public static void Exec()
        {
            var missing = new[]
                {
                    Path.Combine(AppPaths.ParentDirectory, "_RCL"),
                    Path.Combine(AppPaths.ParentDirectory, "RCPD"),
                    Path.Combine(AppPaths.ExeFolder, "Assets")
                }
                .Where(x => !Directory.Exists(x)).ToList();

            if (missing.Any())
                MessageBox.Show("Не найдены папки программы:\n" + string.Join("\n", missing),
                    "Самодиагностика", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
