/*
 * Sends the cable journal to AutoCAD. Each item becomes one line of eight "###"-separated fields,
 * and the lines are written in the Windows-1251 code page to a fresh temp file. That file's path
 * is then passed to the rc-ops-cabjourn routine through an AutoCAD command.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DalraNor.ViewModels;

namespace DalraNor.Helpers
{
    internal static class CsvWorker
    {
        public static bool Export(IEnumerable<CableViewModel> cableJournalItems)
        {
            // GetTempFileName creates a new empty file whose name is reused here. GetDirectoryName
            // strips the trailing separator from the temp path before the two are joined again.
            var csvFileName = Path.GetFileName(Path.GetTempFileName());
            var csvPath = Path.GetDirectoryName(Path.GetTempPath());

            var itemList = GetItemList(cableJournalItems);

            File.WriteAllLines(Path.Combine(csvPath, csvFileName), itemList.ToArray(),
                Encoding.GetEncoding(1251));
            var path = Path.Combine(csvPath, csvFileName);
            // Doubles every backslash so the path survives inside the quoted command string, e.g.
            // C:\Temp\a.tmp becomes C:\\Temp\\a.tmp.
            path = Regex.Replace(path, @"\\", @"\\");
            return Common.Helpers.AutoCad.AutocadCommand.Execute($"(rc-ops-cabjourn \"{path}\") ");
        }

        public static List<string> GetItemList(IEnumerable<CableViewModel> cableJournalItems)
        {
            var itemList = new List<string>();
            foreach (var item in cableJournalItems)
            {
                var strArray = new[]
                {
                    item.Label,
                    item.CableStart,
                    item.CableEnd,
                    item.Type,
                    item.CableName,
                    item.NumCable,
                    $"{item.Length}",
                    item.Note
                };
                // Null fields join as empty strings, and Length is formatted with the current
                // culture.
                itemList.Add(string.Join("###", strArray));
            }
            return itemList;
        }
    }
}
