/*
 * Exports the specification to an Excel workbook: a header row naming the nine columns, then items
 * and categories through the Excel.Fill extension, numbered from 1, saved at filePath combined
 * with fileName.
 */
using SelviVo.ViewModels;
using System.Collections.Generic;
using System.IO;
using ModulesLibrary.utils;

namespace SelviVo.Helpers
{
    public static class XlsxWorker
    {
        public static void Export(string filePath, string fileName, IEnumerable<SpecificationViewModel> specificationItems)
        {
            var xl = new Excel();

            xl.AddRow("Позиция", "Наименование и техническая характеристика", "Тип, марка, обозначение документа, опросного листа", "Код продукции", "Поставщик", "Ед. Измерения", "Количество", "Масса единицы", "Примечание");
            int fakePosition = 1;
            xl.Fill(specificationItems, ref fakePosition, true);
            xl.FileSave(Path.Combine(filePath, fileName)); 
        }

    }
}
