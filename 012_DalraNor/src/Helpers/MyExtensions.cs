/*
 * Extension methods that write cable items into a DocX table: Fill appends one row per item, and
 * FillCell sets the text and formatting of a single cell in that row.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Novacode;
using DalraNor.Helpers;
using DalraNor.ViewModels;

namespace DalraNor.Helpers
{
    public static class MyExtensions
    {
        /// <summary>
        /// Works only on the cell's first paragraph, setting the first family in fc, size 14 and
        /// centred alignment. Category cells are underlined, and all other cells are centred
        /// vertically instead.
        /// </summary>
        public static void FillCell(this Row row, int cellIndex, string cellValue, PrivateFontCollection fc, bool isCategory = false)
        {
            row.Cells[cellIndex].Paragraphs.First().Append(cellValue);
            row.Cells[cellIndex].Paragraphs.First().Font(fc.Families[0]);
            row.Cells[cellIndex].Paragraphs.First().FontSize(14);
            row.Cells[cellIndex].Paragraphs.First().Alignment = Alignment.center;
            if (isCategory)
            {
                row.Cells[cellIndex].Paragraphs.First().UnderlineStyle(UnderlineStyle.singleLine);
            }
            else
            {
                row.Cells[cellIndex].VerticalAlignment = VerticalAlignment.Center;
            }
        }

        public static void Fill(this Table table, IEnumerable<CableViewModel> cableJournalItems, PrivateFontCollection fc, ref int itemNum, bool isFirstCall = false)
        {
            foreach (var item in cableJournalItems)
            {
                // InsertRow adds the row at the end of the table, so items follow the template's
                // existing rows in input order.
                var row = table.InsertRow();

                row.FillCell(0, item.Label, fc);
                row.FillCell(1, item.CableStart, fc);
                row.FillCell(2, item.CableEnd, fc);
                row.FillCell(3, item.Type, fc);
                row.FillCell(4, item.CableName, fc);
                row.FillCell(5, item.NumCable, fc);
                row.FillCell(6, item.Length.ToString(), fc);
                row.FillCell(7, item.Note, fc);
                // itemNum is passed by reference, so the caller's counter advances once per item.
                itemNum++;
            }
        }
    }
}
