using System;
using System.IO;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModulesLibraryTests
{
    /// <summary>
    /// A fresh project laid out as the program reads it: the per-user global settings (under a
    /// temporary XDG_DATA_HOME) name a temporary project folder holding SETTINGS, RCPD, RCL, DWG and
    /// the project file with one drawing (id "1", plan.dwg, scale 1:100).
    /// </summary>
    public static class TestProject
    {
        public const string DwgId = "1";
        public static string Dir { get; private set; }
        public static string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");

        private static string _root;

        public static void Delete()
        {
            if (_root != null && Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        public static void Create()
        {
            // Position-name writes switch undo recording of the working drawing off and on.
            if (HostApplicationServices.WorkingDatabase == null)
                HostApplicationServices.WorkingDatabase = new Database(true, true);

            _root = Path.Combine(Path.GetTempPath(), "ml-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
            Dir = Path.Combine(_root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var lib in Directory.GetFiles(Path.Combine(Utils.AssemblyDirectoryParent, "_RCL")))
                File.Copy(lib, Path.Combine(Dir, "RCL", Path.GetFileName(lib)));
            foreach (var db in Directory.GetFiles(Path.Combine(Utils.AssemblyDirectoryParent, "RCPD")))
                File.Copy(db, Path.Combine(Dir, "RCPD", Path.GetFileName(db)));

            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var global = XDocument.Load(GlobalNames.RcSettingsProgPath);
            global.Root.Element("PATHS").Element("RC_main").Value = Utils.AssemblyDirectoryParent;
            global.Root.Element("PATHS").Element("CurrentProject").Value = Dir;
            global.Save(GlobalNames.RcSettingsGlobPath);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            new XDocument(new XElement("Project", new XElement("DwgFiles", new XElement("ProjectFile",
                new XElement("Id", DwgId), new XElement("FileName", "plan.dwg"),
                new XElement("DrawingRatioFrom", "1"), new XElement("DrawingRatioTo", "100"),
                new XElement("PrintRatioFrom", "1"), new XElement("PrintRatioTo", "100")))))
                .Save(Path.Combine(Dir, GlobalNames.ProjectFileName));
        }
    }
}
