using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRATENIX.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with one drawing, id "1", DWG/plan.dwg;
    /// RCPD with the empty databases; RCL, SETTINGS), the per-user settings (under a temporary
    /// XDG_DATA_HOME; the logs go to the test host's own HOME, see test.runsettings) naming it the
    /// current project, a drawing holding one recorded detector block with its record in the
    /// equipment database, and the host started on the install layout with the drawing then opened
    /// through its OPEN command.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string Root { get; }
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        public string BlockHandle { get; }
        public string FloorHandle { get; }
        public string FullHandle => BlockHandle + "#12345";
        public Host Host { get; }
        public string Output { get; }

        /// <param name="beforeStart">runs on the project folder before the host starts</param>
        public TestProject(Action<TestProject> beforeStart = null)
        {
            Root = Path.Combine(Path.GetTempPath(), "bratenix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "appdata"));
            Dir = Path.Combine(Root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var db in Directory.GetFiles(Path.Combine(InstallDir, "RCPD")))
                File.Copy(db, Path.Combine(Dir, "RCPD", Path.GetFileName(db)));
            new XDocument(new XElement("Project", new XElement("DwgFiles", new XElement("ProjectFile",
                    new XElement("Id", "1"), new XElement("FileName", "plan.dwg"),
                    new XElement("DrawingRatioFrom", "1"), new XElement("DrawingRatioTo", "100"),
                    new XElement("PrintRatioFrom", "1"), new XElement("PrintRatioTo", "100")))))
                .Save(Path.Combine(Dir, GlobalNames.ProjectFileName));

            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var settings = XDocument.Load(GlobalNames.RcSettingsProgPath);
            settings.Root.Element("PATHS").Element("RC_main").Value = InstallDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = Dir;
            settings.Save(GlobalNames.RcSettingsGlobPath);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            (BlockHandle, FloorHandle) = CreateDrawing(DwgPath);
            var detector = new XElement(XDocument.Load(Path.Combine(InstallDir, "_RCL", "db_equip.xml")).Root
                .Elements("Equipment").First(x => (string)x.Attribute("article") == "IDT-01"));
            detector.Add(new XAttribute("handle", FullHandle), new XAttribute("dwgId", "1"), new XAttribute("positName", "1.1"),
                new XAttribute("location", "Здание 1##1"));
            var equipDb = XDocument.Load(DbPath("db_proj_equip.xml"));
            equipDb.Root.Add(detector);
            equipDb.Save(DbPath("db_proj_equip.xml"));

            beforeStart?.Invoke(this);
            Host = Host.Start(InstallDir);
            Output = Host.StartOutput + Host.Run("OPEN\n" + DwgPath + "\n");
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>Handles recorded in a database file on disk.</summary>
        public string[] Handles(string file) =>
            XDocument.Load(file).Descendants().Attributes("handle").Select(a => a.Value).ToArray();

        /// <summary>
        /// A drawing with a detector block inside the frame of floor 1 of "Здание 1", both on an RC-
        /// layer and marked as program objects.
        /// </summary>
        private static (string, string) CreateDrawing(string path)
        {
            var db = new Database(true, true);
            string handle, floorHandle;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                var layer = new LayerTableRecord { Name = "RC-EQUIP" };
                ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(layer);
                tr.AddNewlyCreatedDBObject(layer, true);
                var block = new BlockTableRecord { Name = "RC-UGO-IDT-01" };
                var blockId = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                var detector = new BlockReference(new Point3d(10, 10, 0), blockId) { Layer = "RC-EQUIP" };
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                modelSpace.AppendEntity(detector);
                tr.AddNewlyCreatedDBObject(detector, true);
                detector.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, "ugo"), new TypedValue(1071, 12345));
                handle = detector.Handle.ToString();
                var floor = new Polyline { Layer = "RC-EQUIP", Closed = true };
                foreach (var (x, y) in new[] { (0, 0), (20, 0), (20, 20), (0, 20) })
                    floor.AddVertexAt(floor.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
                modelSpace.AppendEntity(floor);
                tr.AddNewlyCreatedDBObject(floor, true);
                floor.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, "floor##Здание 1####1##0"));
                floorHandle = floor.Handle.ToString();
                tr.Commit();
            }
            db.SaveAs(path, DwgVersion.Current);
            return (handle, floorHandle);
        }

        public void Dispose()
        {
            Host.Current?.Stop();
        }
    }
}
