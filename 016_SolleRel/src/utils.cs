/*
 * Joins path parts and loads the per-user settings XML, replacing that copy with the bundled one
 * when it cannot be read.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace SolleRel
{
    public static class Utils
    {
        /// <summary>
        /// Folds each extra part into the result with Path.Combine, so ("C:\a", "b", "c.xml") gives
        /// C:\a\b\c.xml; an absolute later part replaces everything before it.
        /// </summary>
        public static string CombinePaths(string first, params string[] others)
        {
            string result = first;

            foreach (string other in others)
            {
                result = Path.Combine(result, other);
            }

            return result;
        }

        public static XDocument GetGlobalSettings()
        {
            XDocument xdGlob = null;
            try
            {
                xdGlob = XDocument.Load(GlobalNames.RcSettingsGlobPath);
            }
            catch (Exception)
            {
                // Any load failure, such as a missing or malformed file, restores the bundled copy
                // and loads again; a failure on that second load is not caught here.
                File.Copy(GlobalNames.RcSettingsProgPath, GlobalNames.RcSettingsGlobPath, true);
                xdGlob = XDocument.Load(GlobalNames.RcSettingsGlobPath);
            }
            return xdGlob;
        }
    }
}
