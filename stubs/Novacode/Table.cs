// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: a table of a document, with only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    /// <summary>A table: rows of cells over the columns of its grid.</summary>
    public class Table
    {
        internal Table(W.Table xml)
        {
            Xml = xml;
        }

        internal W.Table Xml { get; }

        /// <summary>The rows, top to bottom.</summary>
        public List<Row> Rows => Xml.Elements<W.TableRow>().Select(r => new Row(r)).ToList();

        /// <summary>Places the table on the page.</summary>
        public Alignment Alignment
        {
            set
            {
                var properties = Xml.GetFirstChild<W.TableProperties>() ?? Xml.PrependChild(new W.TableProperties());
                properties.TableJustification = new W.TableJustification
                {
                    Val = value == Alignment.center ? W.TableRowAlignmentValues.Center : W.TableRowAlignmentValues.Left,
                };
            }
        }

        /// <summary>
        /// Appends a row of empty cells, one per grid column, each as wide as its column.
        /// </summary>
        public Row InsertRow()
        {
            var row = new W.TableRow();
            foreach (var column in Xml.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>())
            {
                row.AppendChild(new W.TableCell(
                    new W.TableCellProperties(new W.TableCellWidth { Width = column.Width?.Value, Type = W.TableWidthUnitValues.Dxa }),
                    new W.Paragraph()));
            }

            Xml.AppendChild(row);
            return new Row(row);
        }

        /// <summary>
        /// Merges the cells at columnIndex of rows startRow to endRow (both included) into one
        /// cell; the text of the lower cells moves into the top one.
        /// </summary>
        public void MergeCellsInColumn(int columnIndex, int startRow, int endRow)
        {
            var rows = Xml.Elements<W.TableRow>().ToList();
            var top = rows[startRow].Elements<W.TableCell>().ElementAt(columnIndex);
            Cell.Properties(top).VerticalMerge = new W.VerticalMerge { Val = W.MergedCellValues.Restart };
            for (var i = startRow + 1; i <= endRow; i++)
            {
                var cell = rows[i].Elements<W.TableCell>().ElementAt(columnIndex);
                Cell.MoveText(cell, top);
                Cell.Properties(cell).VerticalMerge = new W.VerticalMerge { Val = W.MergedCellValues.Continue };
            }
        }

        /// <summary>Sets the width of a column and of each row's cell at that index, in twips.</summary>
        public void SetColumnWidth(int index, double width)
        {
            var twips = ((int)width).ToString();
            Xml.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>().ElementAt(index).Width = twips;
            foreach (var row in Xml.Elements<W.TableRow>())
            {
                Cell.Properties(row.Elements<W.TableCell>().ElementAt(index)).TableCellWidth =
                    new W.TableCellWidth { Width = twips, Type = W.TableWidthUnitValues.Dxa };
            }
        }
    }
}
