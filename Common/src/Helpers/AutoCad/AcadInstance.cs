using System;
using System.Runtime.InteropServices;

namespace Common.Helpers.AutoCad
{
    /// <summary>
    /// Запущенная САПР через её интерфейс автоматизации (COM, позднее связывание).
    /// Если САПР не запущена или автоматизация недоступна, AutoCad - null.
    /// </summary>
    public static class AcadInstance
    {
        private const string ProgId = "AutoCAD.Application";

        /// <summary> Объект приложения запущенной САПР или null </summary>
        public static dynamic AutoCad
        {
            get
            {
                try
                {
                    return Marshal.GetActiveObject(ProgId);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static bool AcadRunning => AutoCad != null;

        /// <summary> Активный чертёж запущенной САПР или null </summary>
        public static dynamic ActiveDocument => AutoCad?.ActiveDocument;
    }
}
