using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Общие помощники: пути программы и проекта, свободные имена, сравнение имен линий связи и
    /// позиционных обозначений.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Path.Combine по очереди для каждой части; части после первой должны быть относительными.
        /// </summary>
        public static string CombinePaths(string first, params string[] others)
        {
            string result = first;
            foreach (string other in others)
            {
                result = Path.Combine(result, other);
            }

            return result;
        }

        /// <summary>
        /// Папка программы: родитель папки Modules, в которой лежит эта сборка. Путь берется из
        /// CodeBase, а не из Location, чтобы теневая копия сборки не подменяла папку программы.
        /// </summary>
        public static string AssemblyDirectoryParent
        {
            get
            {
                string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                return Directory.GetParent(Path.GetDirectoryName(assemblyPath)).FullName;
            }
        }

        /// <summary>
        /// Рабочая копия базы проекта лежит рядом с основной под тем же именем с расширением .bak,
        /// например RCPD\db_proj_ls.xml -> RCPD\db_proj_ls.bak.
        /// </summary>
        public static string GetBakFilePath(string dbFilePath)
        {
            return Path.ChangeExtension(dbFilePath, ".bak");
        }

        /// <summary>
        /// Первое имя вида prefix + номер (номер от 1 и меньше numLength), которого нет в freeNames
        /// (списке уже занятых имен). Если все заняты, возвращается пустая строка.
        /// </summary>
        public static string GetFirstFreeName(int numLength, List<string> freeNames, string prefix = "")
        {
            var busyNames = new HashSet<string>(freeNames ?? new List<string>());
            for (int i = 1; i < numLength; i++)
            {
                string name = prefix + i;
                if (!busyNames.Contains(name))
                {
                    return name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Сравнение пользовательских имен линий связи (и имен зданий) с учетом чисел: ШС2 идет
        /// раньше ШС10. Знак обратный: больше нуля, когда name1 идет раньше, поэтому списки
        /// упорядочиваются через OrderByDescending.
        /// </summary>
        public static int CompareUserLsNames(string name1, string name2)
        {
            return CompareNatural(name2, name1);
        }

        /// <summary>
        /// Сравнение позиционных обозначений по тому же правилу: ИП2 раньше ИП10, 1.2.9 раньше
        /// 1.2.10. Знак обратный, как у CompareUserLsNames.
        /// </summary>
        public static int CompareEquipPosname(string posName1, string posName2)
        {
            return CompareNatural(posName2, posName1);
        }

        /// <summary>
        /// Строки делятся на части из цифр и из прочих символов; числовые части сравниваются как
        /// числа, остальные порядково без учета регистра. null идет раньше любой строки.
        /// </summary>
        private static int CompareNatural(string first, string second)
        {
            if (first == null || second == null)
            {
                return first == null ? (second == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < first.Length && j < second.Length)
            {
                bool isDigit1 = char.IsDigit(first[i]);
                bool isDigit2 = char.IsDigit(second[j]);
                int start1 = i, start2 = j;
                while (i < first.Length && char.IsDigit(first[i]) == isDigit1) i++;
                while (j < second.Length && char.IsDigit(second[j]) == isDigit2) j++;
                string part1 = first.Substring(start1, i - start1);
                string part2 = second.Substring(start2, j - start2);

                int res;
                if (isDigit1 && isDigit2)
                {
                    // Leading zeros are dropped so "007" and "7" are the same number; a longer
                    // number is the greater one.
                    string num1 = part1.TrimStart('0');
                    string num2 = part2.TrimStart('0');
                    res = num1.Length != num2.Length ? num1.Length.CompareTo(num2.Length) : string.CompareOrdinal(num1, num2);
                }
                else
                {
                    res = string.Compare(part1, part2, StringComparison.OrdinalIgnoreCase);
                }

                if (res != 0)
                {
                    return res;
                }
            }

            return (first.Length - i).CompareTo(second.Length - j);
        }

        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        /// <summary>
        /// Удаляет папку; с recursive - вместе с содержимым, снимая с файлов атрибут "только
        /// чтение", иначе Directory.Delete на них падает.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive = false)
        {
            if (recursive)
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
            }

            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Переименовывает файл на диске, меняя ему расширение (файл с новым именем заменяется), и
        /// возвращает новый путь. Если файла нет, возвращается пустая строка.
        /// </summary>
        public static string ChangeFileExtension(string filePath, string newExtension)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            string newPath = Path.ChangeExtension(filePath, newExtension);
            if (newPath != filePath)
            {
                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                }

                File.Move(filePath, newPath);
            }

            return newPath;
        }

        /// <summary>
        /// Русские буквы латиницей для имен файлов, например "РЛ1 Этаж" -> "RL1 Etazh"; прочие
        /// символы без изменений.
        /// </summary>
        public static string GetTranslit(string text)
        {
            const string ru = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
            string[] lat = { "a", "b", "v", "g", "d", "e", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f",
                "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya" };
            var result = new System.Text.StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                int i = ru.IndexOf(char.ToLowerInvariant(c));
                if (i < 0)
                    result.Append(c);
                else if (char.IsUpper(c) && lat[i].Length > 0)
                    result.Append(char.ToUpperInvariant(lat[i][0]) + lat[i].Substring(1));
                else
                    result.Append(lat[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Загружает LISP-часть программы (vlx) в документ и запускает ее главную функцию: обе
        /// строки ставятся в очередь командной строки документа и выполняются по порядку.
        /// </summary>
        public static void RunSelvetraCad(Autodesk.AutoCAD.ApplicationServices.Document acDoc, string pathToVlx)
        {
            acDoc.SendStringToExecute(string.Format("(load \"{0}\")\n", pathToVlx), true, false, true);
            acDoc.SendStringToExecute(string.Format("({0})\n", Names.GlobalNames.MainMethodName), true, false, true);
        }

        /// <summary>
        /// MD5-хэш содержимого файла: шестнадцатеричные цифры в нижнем регистре.
        /// </summary>
        public static string CalculateMd5(string filePath)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Число запущенных процессов с этим именем; окно первого из них, у которого оно есть,
        /// разворачивается и выводится на передний план.
        /// </summary>
        public static int SetActiveIfAlreadyRun(string processName)
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                if (process.MainWindowHandle == IntPtr.Zero)
                    continue;
                ShowWindow(process.MainWindowHandle, SW.SW_RESTORE);
                SetForegroundWindow(process.MainWindowHandle);
                break;
            }

            return processes.Length;
        }

        /// <summary>
        /// Состояния окна для ShowWindow.
        /// </summary>
        public enum SW
        {
            SW_SHOWMINIMIZED = 2,
            SW_RESTORE = 9
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, SW nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
