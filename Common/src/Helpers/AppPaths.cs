using System.IO;

namespace Common.Helpers
{
    /// <summary> Папки установленной программы </summary>
    public static class AppPaths
    {
        /// <summary> Папка программ и модулей (Modules), рядом с ней лежит эта сборка </summary>
        public static string ExeFolder => Path.GetDirectoryName(typeof(AppPaths).Assembly.Location);

        /// <summary> Папка установки: над папкой модулей (_RCL, RCPD, EquipmentTreeView.xml) </summary>
        public static string ParentDirectory => Directory.GetParent(ExeFolder).FullName;

        /// <summary> Файл настроек менеджера проектов RC.xml </summary>
        public static string RCPath => Path.Combine(ExeFolder, "RC.xml");
    }
}
