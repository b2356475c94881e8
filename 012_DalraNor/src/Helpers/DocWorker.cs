/*
 * Builds a Word document from the CableJournalTemplate.dotx template in the program's Assets
 * folder. It appends one row per cable to the template's first table, using the bundled isocpeui
 * and isocpeur font files, and saves the result under the export path.
 */
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using Common.Helpers;
using Novacode;
using DalraNor.ViewModels;

namespace DalraNor.Helpers
{
    static class DocWorker
    {
        internal static void Export(string exportPath, string fileName, IEnumerable<CableViewModel> cableJournalItems)
        {
            var document = DocX.Load(Path.Combine(AppPaths.ExeFolder, "Assets\\CableJournalTemplate.dotx"));
            var table = document.Tables[0];
            var itemNum = 1;
            var fc = new PrivateFontCollection();
            fc.AddFontFile(Path.Combine(AppPaths.ExeFolder, "Assets\\isocpeui.ttf"));
            fc.AddFontFile(Path.Combine(AppPaths.ExeFolder, "Assets\\isocpeur.ttf"));

            table.Fill(cableJournalItems, fc, ref itemNum, true);

            // The export folder is created on demand so that SaveAs does not fail on a missing
            // directory.
            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            document.SaveAs(Path.Combine(exportPath, fileName));
        }
    }
}
