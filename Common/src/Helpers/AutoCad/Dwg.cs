using System;
using System.Collections.Generic;
using System.IO;

namespace Common.Helpers.AutoCad
{
    /// <summary> Открытие и закрытие чертежей в запущенной САПР </summary>
    public static class Dwg
    {
        /// <summary> Открытие чертежей (уже открытые не открываются повторно); false, если какой-то не открылся или САПР не запущена </summary>
        public static bool Open(List<string> paths)
        {
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return false;

            try
            {
                foreach (var path in paths)
                {
                    if (FindOpened(acad, path) == null)
                        acad.Documents.Open(path);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary> Закрытие чертежей с сохранением; чертежи задаются путём или именем файла </summary>
        public static bool Close(List<string> fileNames)
        {
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return false;

            try
            {
                foreach (var fileName in fileNames)
                {
                    var document = FindOpened(acad, fileName);
                    if (document != null)
                        document.Close(true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary> Чертёж (или любой чертёж из папки) не открыт в САПР, и файл можно удалять </summary>
        public static bool CanDeleteDwg(string path)
        {
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return true;

            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            foreach (var document in acad.Documents)
            {
                string opened = Path.GetFullPath((string)document.FullName);
                if (opened.Equals(fullPath, StringComparison.OrdinalIgnoreCase) ||
                    opened.StartsWith(fullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        }

        /// <summary> Открытый чертёж по полному пути или, если задано только имя файла, по имени </summary>
        private static dynamic FindOpened(dynamic acad, string path)
        {
            var byName = Path.GetFileName(path) == path;
            foreach (var document in acad.Documents)
            {
                var opened = byName ? (string)document.Name : Path.GetFullPath((string)document.FullName);
                if (string.Equals(opened, byName ? path : Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                    return document;
            }

            return null;
        }
    }
}
