/*
 * Checks two export paths outside the application: filling the cable journal Word template with
 * DocX, and writing rows with the library's Excel helper. Each test saves to a unique temp file,
 * rereads it with the Open XML SDK or NPOI, and deletes it at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using ModulesLibrary.utils;
using Novacode;
using NPOI.XSSF.UserModel;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Export.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so repeated runs get distinct names.
        /// </summary>
        private static string TempFile(string extension) =>
            Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

        // Fills the cable journal template the way 012's DocWorker and FillCell do, then rereads
        // the saved file.
        [Fact]
        public void CableJournalTemplateFilledAndSavedAsDocument()
        {
            var values = new[] { "К1", "ППК", "ИП 1", "ШС", "КПСнг(А)-FRLS", "1х2х0,5", "12.5", "" };
            var path = TempFile(".doc");
            var document = DocX.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "CableJournalTemplate.dotx"));
            // The new row comes after the template's header row, so the saved table must hold
            // exactly two rows. The eight values fill eight cells, and the last one is empty.
            var row = document.Tables[0].InsertRow();
            for (var i = 0; i < values.Length; i++)
            {
                row.Cells[i].Paragraphs.First().Append(values[i]);
                row.Cells[i].Paragraphs.First().Font(FontFamily.GenericSansSerif);
                // Open XML stores font size in half-points, so FontSize(14) reads back as "28".
                row.Cells[i].Paragraphs.First().FontSize(14);
                row.Cells[i].Paragraphs.First().Alignment = Alignment.center;
                row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
            }
            // Although a .dotx template was loaded, the check below expects the saved package to
            // be a Document, not a template.
            document.SaveAs(path);

            using (var saved = WordprocessingDocument.Open(path, false))
            {
                Assert.Equal(WordprocessingDocumentType.Document, saved.DocumentType);
                var rows = saved.MainDocumentPart.Document.Body.Elements<W.Table>().Single().Elements<W.TableRow>().ToList();
                Assert.Equal(2, rows.Count);
                Assert.Equal("Маркировка кабеля", rows[0].Elements<W.TableCell>().First().InnerText);
                Assert.Equal(values, rows[1].Elements<W.TableCell>().Select(c => c.InnerText));
                Assert.Equal("28", rows[1].Descendants<W.FontSize>().First().Val.Value);
            }
            File.Delete(path);
        }

        // Writes the header, a category and an item the way 015's XlsxWorker does, then rereads
        // the workbook.
        [Fact]
        public void ExcelRowsSavedAndReadBack()
        {
            var path = TempFile(".xlsx");
            var excel = new Excel();
            excel.AddRow("Позиция", "Наименование");
            // The empty first cell puts the category name in column 1.
            excel.AddRow("", "Пожарная сигнализация");
            excel.AddRow();
            excel.AddRow("1", "Извещатель");
            excel.FileSave(path);

            using (var stream = File.OpenRead(path))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal("Позиция", sheet.GetRow(0).GetCell(0).StringCellValue);
                var category = sheet.GetRow(1).GetCell(1);
                Assert.Equal("Пожарная сигнализация", category.StringCellValue);
                // The empty AddRow still creates row 2, but with no cells, which NPOI reports as
                // LastCellNum -1.
                Assert.Equal(-1, sheet.GetRow(2).LastCellNum);
                Assert.Equal("Извещатель", sheet.GetRow(3).GetCell(1).StringCellValue);
            }
            File.Delete(path);
        }
    }
}
