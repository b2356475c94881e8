using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// An xlsx workbook of one sheet, filled row by row from the top and written by FileSave.
    /// </summary>
    public class Excel
    {
        private readonly IWorkbook _workbook = new XSSFWorkbook();
        private readonly ISheet _sheet;
        private int _rowCount;

        public Excel()
        {
            _sheet = _workbook.CreateSheet("Лист1");
        }

        /// <summary>
        /// Adds the next row, one text cell per value from the first column on. No values give an
        /// empty row.
        /// </summary>
        public void AddRow(params string[] values)
        {
            var row = _sheet.CreateRow(_rowCount++);
            for (var i = 0; i < values.Length; i++)
            {
                row.CreateCell(i).SetCellValue(values[i]);
            }
        }

        /// <summary>
        /// Writes the workbook to the file, replacing it if it exists; a missing folder is made first.
        /// </summary>
        public void FileSave(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
            {
                _workbook.Write(stream);
            }
        }
    }
}
