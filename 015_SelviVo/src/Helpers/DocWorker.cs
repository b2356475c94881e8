/*
 * Builds a Word specification from the bundled template. The template's first table receives one
 * row per item and category through the Table.Fill extension, numbered from 1, using fonts loaded
 * from the Assets folder. All nine columns then get fixed widths, and the result is saved under
 * exportPath, creating that folder if needed.
 */
using Common.Helpers;
using SelviVo.ViewModels;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using Novacode;
namespace SelviVo.Helpers
{
    internal static class DocWorker
    {
        internal static void Export(string exportPath, string fileName, IEnumerable<SpecificationViewModel> specificationItems)
        {
            var document = DocX.Load(Path.Combine(AppPaths.ExeFolder, @"Assets\SpecificationTemplate.dotx"));
            var table = document.Tables[0];
            int fakePosition = 1;

            var privateFontCollection = new PrivateFontCollection();
            privateFontCollection.AddFontFile(Path.Combine(AppPaths.ExeFolder, @"Assets\isocpeui.ttf"));
            privateFontCollection.AddFontFile(Path.Combine(AppPaths.ExeFolder, @"Assets\isocpeur.ttf"));
            // FillCell applies only the first family of this collection.
            table.Fill(specificationItems, privateFontCollection, ref fakePosition, true);

            table.SetColumnWidth(0, 1132d);
            table.SetColumnWidth(1, 7358d);
            table.SetColumnWidth(2, 3396d);
            table.SetColumnWidth(3, 1981d);
            table.SetColumnWidth(4, 2547d);
            table.SetColumnWidth(5, 1132d);
            table.SetColumnWidth(6, 1132d);
            table.SetColumnWidth(7, 1415d);
            table.SetColumnWidth(8, 2264d);

            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }
            document.SaveAs(Path.Combine(exportPath, fileName));
        }
    }
}
