/*
 * Renders a specification tree into a Word table or an Excel sheet with the same layout as the CSV
 * export. Category names sit in column 1 between blank rows, and the mass column is left blank.
 * Items get a running number shared through the ref itemNum across recursive calls. FillCell
 * formats each Word cell as it is written.
 */
using SelviVo.ViewModels;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using Novacode;
using ModulesLibrary.utils;

namespace SelviVo.Helpers
{
    public static class MyExtensions
    {
        /// <summary>
        /// Appends to the cell's first paragraph, so calling it twice on one cell concatenates the
        /// text. Category cells are underlined and keep centre alignment. Item cells in column 1
        /// are left-aligned, and all item cells are centred vertically.
        /// </summary>
        public static void FillCell(this Row row, int cellIndex, string cellValue, PrivateFontCollection fc, bool isCategory = false)
        {
            row.Cells[cellIndex].Paragraphs.First().Append(cellValue);
            row.Cells[cellIndex].Paragraphs.First().Font(fc.Families[0]);
            row.Cells[cellIndex].Paragraphs.First().FontSize(14d);
            row.Cells[cellIndex].Paragraphs.First().Alignment = Alignment.center;
            if (isCategory)
            {
                row.Cells[cellIndex].Paragraphs.First().UnderlineStyle(UnderlineStyle.singleLine);
                return;
            }
            if (cellIndex == 1)
            {
                row.Cells[cellIndex].Paragraphs.First().Alignment = Alignment.left;
            }
            row.Cells[cellIndex].VerticalAlignment = VerticalAlignment.Center;
        }

        public static void Fill(this Table table, IEnumerable<SpecificationViewModel> specificationItems, PrivateFontCollection fc, ref int itemNum, bool isFirstCall = false)
        {
            // This is evaluated once per level: if the list starts with a category, none of this
            // level's categories get a leading blank row, and the top-level call suppresses it
            // through isFirstCall.
            var isFirstCategory = specificationItems.Any() && specificationItems.First().IsCategory;
            foreach (var specificationItem in specificationItems)
            {
                if (specificationItem.IsCategory)
                {
                    if (!isFirstCategory && !isFirstCall)
                    {
                        table.InsertRow();
                    }
                    table.InsertRow().FillCell(1, specificationItem.Name, fc, true);
                    table.InsertRow(); //emptyRow

                    // Children are filled with isFirstCall false, continuing the same item
                    // numbering.
                    table.Fill(specificationItem.Children, fc, ref itemNum);

                    table.InsertRow();
                }
                else
                {
                    var specificationRow = table.InsertRow();
                    specificationRow.FillCell(0, itemNum.ToString(), fc);
                    specificationRow.FillCell(1, specificationItem.Name, fc);
                    specificationRow.FillCell(2, specificationItem.Brand, fc);
                    specificationRow.FillCell(3, specificationItem.Article, fc);
                    specificationRow.FillCell(4, specificationItem.Manufacturer, fc);
                    specificationRow.FillCell(5, specificationItem.Units, fc);
                    specificationRow.FillCell(6, specificationItem.DisplayQuantity.ToString(), fc);
                    specificationRow.FillCell(7, "", fc);
                    specificationRow.FillCell(8, specificationItem.Description, fc);
                    itemNum++;
                }
            }
        }

        /// <summary>
        /// Excel counterpart of the Table overload; AddRow with no arguments produces the blank
        /// separator rows, and a category row places its name in the second column.
        /// </summary>
        public static void Fill(this Excel xl, IEnumerable<SpecificationViewModel> specificationItems, ref int itemNum, bool isFirstCall = false)
        {
            var isFirstCategory = specificationItems.Any() && specificationItems.First().IsCategory;
            foreach (var specificationItem in specificationItems)
            {
                if (specificationItem.IsCategory)
                {
                    if (!isFirstCategory && !isFirstCall)
                    {
                        xl.AddRow();   //emptyRow
                    }

                    xl.AddRow("", specificationItem.Name); //categoriRow

                    xl.AddRow();   //emptyRow

                    xl.Fill(specificationItem.Children, ref itemNum);

                    xl.AddRow();   //emptyRow
                }
                else
                {
                    var position = itemNum.ToString();
                    var name = specificationItem.Name;
                    var brand = specificationItem.Brand;
                    var article = specificationItem.Article;
                    var manufacturer = specificationItem.Manufacturer;
                    var units = specificationItem.Units;
                    var displayQuantity = specificationItem.DisplayQuantity.ToString();
                    var mass = "";
                    var description = specificationItem.Description;

                    // Example: starting at itemNum 1, items A and B become rows '1' and '2', and
                    // itemNum ends at 3 for the caller.
                    xl.AddRow(position, name, brand, article, manufacturer, units, displayQuantity, mass, description);
                    itemNum++;
                }
            }


        }
    }
}
