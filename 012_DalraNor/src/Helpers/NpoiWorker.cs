/*
 * Writes the cable journal to an xlsx workbook: a header row of eight column titles, then one row
 * per item in the same column order. Each property is read inside its own try block, so a getter
 * that throws yields an empty cell and a tag in cat instead of stopping the export. After saving,
 * it logs those tags, sets the main window's status bar to complete and offers to open the export
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ModulesLibrary.utils;
using DalraNor.ViewModels;

namespace DalraNor.Helpers
{
    public static class NpoiWorker
    {
        public static void Export(string filePath, string fileName, IEnumerable<CableViewModel> сableJournalItems)
        {
            // Collects one tag per failed property read across all items, so the same tag repeats
            // when several items fail on it.
            var cat = new List<string>();
            var excel = new Excel();
            excel.AddRow(new[]
            {
                "Маркировка кабеля", "Кабельная трасса - Начало", "Кабельная трасса - Конец",
                "Тип линии связи", "Марка кабеля", "Количество кабелей и число жил, сечение",
                "Длина, м", "Примечание"
            });
            foreach (var item in сableJournalItems)
            {
                string label;
                try
                {
                    label = item.Label;
                }
                catch (Exception)
                {
                    label = "";
                    cat.Add("label");
                }

                string start;
                try
                {
                    start = item.CableStart;
                }
                catch (Exception)
                {
                    start = "";
                    cat.Add("start");
                }

                string end;
                try
                {
                    end = item.CableEnd;
                }
                catch (Exception)
                {
                    end = "";
                    cat.Add("end");
                }

                string type;
                try
                {
                    type = item.Type;
                }
                catch (Exception)
                {
                    type = "";
                    cat.Add("type");
                }

                string name;
                try
                {
                    name = item.CableName;
                }
                catch (Exception)
                {
                    name = "";
                    cat.Add("name");
                }

                string numCable;
                try
                {
                    numCable = item.NumCable;
                }
                catch (Exception)
                {
                    numCable = "";
                    cat.Add("name");
                }

                string length;
                try
                {
                    // InvariantCulture keeps a dot as the decimal separator, so 12.5 is written as
                    // "12.5" whatever the user's locale.
                    length = item.Length.ToString(CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    length = "";
                    cat.Add("length");
                }

                string note;
                try
                {
                    note = item.Note;
                }
                catch (Exception)
                {
                    note = "";
                    cat.Add("note");
                }
                excel.AddRow(new[] { label, start, end, type, name, numCable, length, note});

            }

            // Failures are logged only after every row has been added.
            foreach (var item in cat)
            {
                Logger.Error(item);
            }
            excel.FileSave(Path.Combine(filePath, fileName));

            // Status and the folder prompt are set here rather than by the caller, because
            // MainWindowViewModel starts this method on a separate thread and does not wait for
            // it.
            MainWindowViewModel.Current.StatBar =
                new Common.Helpers.StatusBar(Status.Complete, "Экспорт завершен", true);
            if (System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show("Открыть папку с результатами экспорта?",
                    "Внимание", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question))
            {
                // Opens the view model's ExportPath rather than the filePath argument; the two
                // match when this is called from ExportXls.
                System.Diagnostics.Process.Start(MainWindowViewModel.Current.ExportPath);
            }
        }
    }
}
