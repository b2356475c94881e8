// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: a table row, with only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    /// <summary>A row of a table.</summary>
    public class Row
    {
        internal Row(W.TableRow xml)
        {
            Xml = xml;
        }

        internal W.TableRow Xml { get; }

        /// <summary>The cells as they are now: a merge leaves one cell for the merged ones.</summary>
        public List<Cell> Cells => Xml.Elements<W.TableCell>().Select(c => new Cell(c)).ToList();

        /// <summary>
        /// Merges cells startIndex to endIndex (both included) into the first of them, which then
        /// spans their columns and width and holds their text. Later cells shift down in index.
        /// </summary>
        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = Xml.Elements<W.TableCell>().ToList();
            var first = cells[startIndex];
            var span = 0;
            var width = 0;
            for (var i = startIndex; i <= endIndex; i++)
            {
                var properties = Cell.Properties(cells[i]);
                span += properties.GridSpan?.Val?.Value ?? 1;
                width += int.Parse(properties.TableCellWidth?.Width?.Value ?? "0");
                if (i > startIndex)
                {
                    Cell.MoveText(cells[i], first);
                    cells[i].Remove();
                }
            }

            var firstProperties = Cell.Properties(first);
            firstProperties.GridSpan = new W.GridSpan { Val = span };
            firstProperties.TableCellWidth = new W.TableCellWidth { Width = width.ToString(), Type = W.TableWidthUnitValues.Dxa };
        }
    }
}
