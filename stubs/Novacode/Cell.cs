// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: a table cell, with only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    /// <summary>A cell of a table row; it always holds at least one paragraph.</summary>
    public class Cell
    {
        internal Cell(W.TableCell xml)
        {
            Xml = xml;
        }

        internal W.TableCell Xml { get; }

        /// <summary>The paragraphs of the cell.</summary>
        public List<Paragraph> Paragraphs => Xml.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();

        /// <summary>Places the content of the cell vertically (centered, the one value used).</summary>
        public VerticalAlignment VerticalAlignment
        {
            set
            {
                Properties(Xml).TableCellVerticalAlignment = new W.TableCellVerticalAlignment
                {
                    Val = W.TableVerticalAlignmentValues.Center,
                };
            }
        }

        internal static W.TableCellProperties Properties(W.TableCell cell)
        {
            return cell.GetFirstChild<W.TableCellProperties>() ?? cell.PrependChild(new W.TableCellProperties());
        }

        // Moves the paragraphs that hold text from one cell to the end of another; the emptied
        // cell keeps one empty paragraph, as every cell must.
        internal static void MoveText(W.TableCell from, W.TableCell to)
        {
            foreach (var paragraph in from.Elements<W.Paragraph>().Where(p => p.InnerText.Length > 0).ToList())
            {
                paragraph.Remove();
                to.AppendChild(paragraph);
            }

            if (!from.Elements<W.Paragraph>().Any())
            {
                from.AppendChild(new W.Paragraph());
            }
        }
    }
}
