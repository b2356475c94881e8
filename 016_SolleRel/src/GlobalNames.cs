/*
 * Holds the shared names and paths the loader uses: the VLX file and entry function it starts, the
 * bundled settings XML beside the assembly, its per-user copy under local application data, and
 * the section and key names inside that XML.
 */
using System;
using System.IO;

namespace SolleRel
{
    static class GlobalNames
    {
        public static string MainVlxName = "RC-OPS.vlx";
        public static string MainMethodName = "RC-OPS-main";
        public static string RcSettingsProgPath
        {
            get => Utils.CombinePaths(AssemblyDirectory, "Modules", "Assets", "RP_Settings.xml");
        }
        public static string RcSettingsGlobPath
        {
            get => Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvetraCad", "RP_Settings.xml");
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its path part is unescaped (for example %20 back to a
                // space) before the directory is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static string SectionCommon = "COMMON";
        public static string SectionPaths = "PATHS";
        public static string KeyCurrentProject = "CurrentProject";
        public static string KeyCatalogAplication = "RC_main";
    }
}
