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

namespace FENDEVEL_FLOOR_MANAGER.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with one drawing, id "1", DWG/plan.dwg; RCPD,
    /// RCL with the libraries, SETTINGS; per-user settings under a temporary XDG_DATA_HOME naming it the current project) whose
    /// drawing holds two floors of typical area "ТО" of "Здание 1": floor 1 in (0,0)-(100,100) and floor 2
    /// in (200,0)-(300,100), height 3, masks "1.1"/"S" for devices and "S"/"" for lines. Each floor holds a
    /// detector (positName "1.1" / "2.1"), a unit "1" of copy group "1" and a cable of its own
    /// non-address line ("1НШС.1" / "2НШС.1"), all recorded in the project databases with their location.
    /// The host is started on the install layout with the drawing open.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public const string Building = "Здание 1", Area = "ТО";
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        /// <summary>Per floor (index 0 = floor 1): full handles of the detector, the unit and the cable.</summary>
        public string[] Detectors { get; } = new string[2];
        public string[] Units { get; } = new string[2];
        public string[] Cables { get; } = new string[2];
        public Host Host { get; }

        public TestProject()
        {
            var root = Path.Combine(Path.GetTempPath(), "fendevel-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "appdata"));
            // the user's Temp folder, always there on the real system
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.DocTempFilePath));
            Dir = Path.Combine(root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var db in Directory.GetFiles(Path.Combine(InstallDir, "RCPD")))
                File.Copy(db, Path.Combine(Dir, "RCPD", Path.GetFileName(db)));
            foreach (var lib in Directory.GetFiles(Path.Combine(InstallDir, "_RCL")))
                File.Copy(lib, Path.Combine(Dir, "RCL", Path.GetFileName(lib)));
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

            CreateDrawing();
            var equipLib = XDocument.Load(Path.Combine(InstallDir, "_RCL", "db_equip.xml")).Root;
            var unitLib = XDocument.Load(Path.Combine(InstallDir, "_RCL", "db_fittings.xml")).Root;
            var equipDb = XDocument.Load(DbPath("db_proj_equip.xml"));
            var fittingsDb = XDocument.Load(DbPath("db_proj_fittings.xml"));
            var lsDb = XDocument.Load(DbPath("db_proj_ls.xml"));
            for (var i = 0; i < 2; i++)
            {
                var location = Building + "#" + Area + "#" + (i + 1);
                var detector = new XElement(equipLib.Elements("Equipment").First(x => (string)x.Attribute("article") == "IDT-01"));
                detector.Add(new XAttribute("handle", Detectors[i]), new XAttribute("dwgId", "1"),
                    new XAttribute("positName", (i + 1) + ".1"), new XAttribute("location", location));
                equipDb.Root.Add(detector);
                var unit = new XElement(unitLib.Elements("Equipment").First(x => (string)x.Attribute("type") == "unit"));
                unit.Add(new XAttribute("handle", Units[i]), new XAttribute("dwgId", "1"), new XAttribute("id", "1"),
                    new XAttribute("copyGroupId", "1"));
                fittingsDb.Root.Add(unit);
                lsDb.Root.Add(new XElement("CommunicLine", new XAttribute("lsName", "НШС" + (i + 1)),
                    new XAttribute("userLsName", (i + 1) + "НШС.1"), new XAttribute("type", "noaddress"),
                    new XElement("CableSegment", new XAttribute("handle", Cables[i]), new XAttribute("dwgId", "1"),
                        new XAttribute("location", location), new XAttribute("id", "1"), new XAttribute("length", "50"))));
            }
            equipDb.Save(DbPath("db_proj_equip.xml"));
            fittingsDb.Save(DbPath("db_proj_fittings.xml"));
            lsDb.Save(DbPath("db_proj_ls.xml"));

            // a fresh session: the line counts of multiplication (cleared by 009's later steps) start anew
            TypicalFloorsData.LsByTextCntDict.Clear();
            Host = Host.Start(InstallDir, DwgPath);
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>Attribute values of the records of a project database, unsaved edits (its bak file) included.</summary>
        public string[] Attrs(string db, string element, string attr) =>
            XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(DbPath(db))).Descendants(element).Select(x => (string)x.Attribute(attr)).ToArray();

        private void CreateDrawing()
        {
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var time = 100;
                string Add(Entity ent, string type)
                {
                    modelSpace.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                    ent.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type), new TypedValue(1071, ++time));
                    return ent.Handle + "#" + time;
                }
                ObjectId Block(string name)
                {
                    var block = new BlockTableRecord { Name = name };
                    var id = blocks.Add(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                    return id;
                }

                var detectorBlock = Block("RC-UGO-IDT-01");
                var unitBlock = Block("RC-UGO-UNIT-01");
                for (var i = 0; i < 2; i++)
                {
                    double x = 200 * i;
                    var floor = new Polyline { Closed = true };
                    foreach (var (px, py) in new[] { (x, 0.0), (x + 100, 0.0), (x + 100, 100.0), (x, 100.0) })
                        floor.AddVertexAt(floor.NumberOfVertices, new Point2d(px, py), 0, 0, 0);
                    Add(floor, $"floor##{Building}##{Area}##{i + 1}##3##1.1##S##S##");
                    Detectors[i] = Add(new BlockReference(new Point3d(x + 10, 10, 0), detectorBlock), "ugo");
                    Units[i] = Add(new BlockReference(new Point3d(x + 50, 50, 0), unitBlock), "unit");
                    Cables[i] = Add(new Line(new Point3d(x + 10, 10, 0), new Point3d(x + 60, 10, 0)), "cable");
                }

                tr.Commit();
            }

            db.SaveAs(DwgPath, DwgVersion.Current);
        }

        public void Dispose()
        {
            Host.Current?.Stop();
        }
    }
}
