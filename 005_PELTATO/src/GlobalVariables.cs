using System.Collections.Generic;
using PELTATO.Models;

namespace PELTATO
{
    internal static class GlobalVariables
    {
        /// <summary>
        /// Set from the ShowList argument and cleared once RC-OPS-DOCS-AFTERCHECK has been queued,
        /// so that command is sent at most once per run.
        /// </summary>
        public static bool PreDocumentCheckMark { get; set; }

        public static List<TypError> Errors { get; set; }
    }
}
