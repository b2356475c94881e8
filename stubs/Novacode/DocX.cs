// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: a Word document loaded from a file (a .docx or a .dotx template), with
// only the members the project calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    /// <summary>A Word document held in memory until SaveAs writes it.</summary>
    public class DocX
    {
        // Text width of a page that has no section properties: A4 with 20 mm margins, in twips.
        private const int DefaultTextWidth = 9638;

        private readonly WordprocessingDocument _package;

        private DocX(Stream stream)
        {
            _package = WordprocessingDocument.Open(stream, true);
        }

        private W.Body Body => _package.MainDocumentPart.Document.Body;

        /// <summary>The tables of the document body, in document order.</summary>
        public List<Table> Tables => Body.Elements<W.Table>().Select(t => new Table(t)).ToList();

        /// <summary>
        /// Reads the file into memory, so the file itself is never changed.
        /// </summary>
        public static DocX Load(string filename)
        {
            var stream = new MemoryStream();
            using (var file = File.OpenRead(filename))
            {
                file.CopyTo(stream);
            }

            return new DocX(stream);
        }

        /// <summary>Appends an empty paragraph at the end of the document.</summary>
        public Paragraph InsertParagraph()
        {
            return new Paragraph(AppendToBody(new W.Paragraph()));
        }

        /// <summary>
        /// Makes a bordered table of equal columns across the page's text width. It is not in the
        /// document until InsertTable.
        /// </summary>
        public Table AddTable(int rowCount, int columnCount)
        {
            var columnWidth = TextWidth() / columnCount;
            var borders = new W.TableBorders(
                new W.TopBorder(), new W.LeftBorder(), new W.BottomBorder(), new W.RightBorder(),
                new W.InsideHorizontalBorder(), new W.InsideVerticalBorder());
            foreach (var border in borders.Elements<W.BorderType>())
            {
                border.Val = W.BorderValues.Single;
                border.Size = 4;
            }

            var grid = new W.TableGrid();
            for (var i = 0; i < columnCount; i++)
            {
                grid.AppendChild(new W.GridColumn { Width = columnWidth.ToString() });
            }

            var table = new Table(new W.Table(
                new W.TableProperties(
                    new W.TableWidth { Width = (columnWidth * columnCount).ToString(), Type = W.TableWidthUnitValues.Dxa },
                    borders),
                grid));
            for (var i = 0; i < rowCount; i++)
            {
                table.InsertRow();
            }

            return table;
        }

        /// <summary>Appends the table at the end of the document.</summary>
        public Table InsertTable(Table table)
        {
            AppendToBody(table.Xml);
            return table;
        }

        /// <summary>
        /// Writes the document to the file. A document made from a template is saved as a plain
        /// document.
        /// </summary>
        public void SaveAs(string filename)
        {
            _package.Save();
            if (_package.DocumentType == WordprocessingDocumentType.Template)
            {
                _package.ChangeDocumentType(WordprocessingDocumentType.Document);
            }

            using (_package.SaveAs(filename))
            {
            }
        }

        // The body ends with its section properties; content goes before them.
        private T AppendToBody<T>(T element) where T : OpenXmlElement
        {
            var sectionProperties = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (sectionProperties == null)
            {
                return Body.AppendChild(element);
            }

            return sectionProperties.InsertBeforeSelf(element);
        }

        private int TextWidth()
        {
            var sectionProperties = Body.Elements<W.SectionProperties>().LastOrDefault();
            var size = sectionProperties?.GetFirstChild<W.PageSize>();
            var margin = sectionProperties?.GetFirstChild<W.PageMargin>();
            if (size?.Width == null || margin?.Left == null || margin.Right == null)
            {
                return DefaultTextWidth;
            }

            return (int)(size.Width.Value - margin.Left.Value - margin.Right.Value);
        }
    }
}
