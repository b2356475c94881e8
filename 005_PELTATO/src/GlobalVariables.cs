using System.Collections.Generic;
using PELTATO.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PELTATO
{
    internal static class GlobalVariables
    {
        /// <summary>
        /// Set from the ShowList argument and cleared once RC-OPS-DOCS-AFTERCHECK has been queued,
        /// so that command is sent at most once per run.
        /// </summary>
        public static bool PreDocumentCheckMark { get; set; }

        /// <summary>
        /// After a pre-document check (ShowList -1) queues RC-OPS-DOCS-AFTERCHECK once and clears
        /// the mark; echo shows the command on the command line.
        /// </summary>
        public static void SendAfterCheckIfMarked(bool echo)
        {
            if (PreDocumentCheckMark)
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute
                    ("(RC-OPS-DOCS-AFTERCHECK) ", true,
                        false, echo);
                PreDocumentCheckMark = false;
            }
        }

        public static List<TypError> Errors { get; set; }
    }
}
