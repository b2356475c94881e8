/*
 * Writes a specification tree as rows of nine '###'-separated fields to a temporary file in the
 * Windows Cyrillic (1251) code page, then passes that file's path to an AutoCAD command.
 * GetItemList walks the tree recursively. It shares one running position counter through a ref
 * parameter, so items are numbered continuously across categories. It also brackets each
 * category's children with emptyRow lines.
 */
using SelviVo.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SelviVo.Helpers
{
	internal static class CsvWorker
	{
		public static bool Export(IEnumerable<SpecificationViewModel> specificationItems)
		{
			// GetTempFileName creates an empty file in the temp folder; only its name is reused,
			// recombined with the temp directory below.
			string fileName = Path.GetFileName(Path.GetTempFileName());
			string progFileFolderPath = Path.GetDirectoryName(Path.GetTempPath());
			int fakePosition = 1;
			List<string> list = GetItemList(specificationItems, ref fakePosition, true);
            File.WriteAllLines(Path.Combine(progFileFolderPath, fileName), list.ToArray(), Encoding.GetEncoding(1251));
            var filePath = Path.Combine(progFileFolderPath, fileName);
            // Backslashes are doubled so the path survives as a string literal inside the Lisp
            // expression built next.
            filePath = Regex.Replace(filePath, @"\\", @"\\");
			return Common.Helpers.AutoCad.AutocadCommand.Execute(string.Format("(rc-ops-spec \"{0}\") ", filePath));
		}

		public static List<string> GetItemList(IEnumerable<SpecificationViewModel> specificationItems, ref int fakePosition, bool isFirstCall = false)
		{
			List<string> list = new List<string>();
			// This is computed once per level: when the list starts with a category, no category
			// at this level gets a leading blank row.
			bool flag = specificationItems.Any() && specificationItems.First().IsCategory;
			using (IEnumerator<SpecificationViewModel> enumerator = specificationItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SpecificationViewModel specificationItem = enumerator.Current;
					if (specificationItem.IsCategory)
					{
						if (!flag && !isFirstCall)
						{
							list.Add(emptyRow);
						}
						string[] array = new string[9] { "", specificationItem.Name, "", "", "", "", "", "", "" };
						list.Add(string.Join("###", array));
						list.Add(emptyRow);
						// The recursive call passes isFirstCall as false. Example: top-level [A,
						// Cat{B, C}, D] yields A as 1, the category name row, a blank row, B as 2,
						// C as 3, another blank row, then D as 4.
						list.AddRange(GetItemList(specificationItem.Children, ref fakePosition));
						list.Add(emptyRow);
					}
					else
					{
						string[] array2 = new string[9]
						{
							fakePosition.ToString(),
							specificationItem.Name,
							specificationItem.Brand,
							specificationItem.Article,
							specificationItem.Manufacturer,
							specificationItem.Units,
							specificationItem.DisplayQuantity.ToString(),
							specificationItem.Mass.ToString(),
							specificationItem.Description
						};
						list.Add(string.Join("###", array2));
						fakePosition++;
					}
				}
				return list;
			}
		}

		public static string emptyRow = string.Join("###", new string[9] { "", "", "", "", "", "", "", "", "" });
	}
}
