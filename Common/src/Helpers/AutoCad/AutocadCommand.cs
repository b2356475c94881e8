using System;
using System.IO;

namespace Common.Helpers.AutoCad
{
    /// <summary> Команды и системные переменные активного чертежа запущенной САПР </summary>
    public static class AutocadCommand
    {
        /// <summary> Отправка строки в командную строку активного чертежа; false, если САПР её не приняла или не запущена </summary>
        public static bool Execute(string command)
        {
            try
            {
                var document = AcadInstance.ActiveDocument;
                if (document == null)
                    return false;
                document.SendCommand(command);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary> Значение системной переменной активного чертежа (null, если САПР не запущена) </summary>
        public static object GetVariable(string name)
        {
            var document = AcadInstance.ActiveDocument;
            return document?.GetVariable(name);
        }

        /// <summary> Открытый чертёж с данным путём становится активным </summary>
        public static void SetActive(string dwgPath)
        {
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return;

            foreach (var document in acad.Documents)
            {
                if (string.Equals(Path.GetFullPath((string)document.FullName), Path.GetFullPath(dwgPath), StringComparison.OrdinalIgnoreCase))
                {
                    document.Activate();
                    return;
                }
            }
        }
    }
}
