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
    /// A project laid out as the program reads it (RCP.rcad with one drawing, id "1", DWG/plan.dwg at
    /// 1:100; RCPD with the databases; RCL, SETTINGS), the per-user settings (under a temporary
    /// XDG_DATA_HOME; the logs go to the test host's own HOME, see test.runsettings) naming it the
    /// current project, and the host started on the install layout with the drawing then opened
    /// through its OPEN command. The drawing (all on RC- layers, marked as program objects, each
    /// recorded in the databases) holds floor 1 of "Здание 1" (0,0)-(100,50) with area "Зона А"
    /// inside it, a control panel ППК1 at (10,40), detectors 1.1.2 at (10,10) and 1.1.1 at (30,10)
    /// on the address line ШС1.1 (cables (10,40)-(10,10) and (10,10)-(30,10), main device ППК1),
    /// a riser at (30,40) and a unit pair (block at (50,10), border at (50,30)), both id "1".
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string BinDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string InstallDir { get; }
        public string Root { get; }
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        public string BlockHandle => Handle(Detector);
        public string FloorHandle => Handle(Floor);
        public string FullHandle => Detector;
        // database handles ("entity#time of first insert")
        public string Detector, Detector2, Ppk, Cable1, Cable2, Riser, UnitBlock, UnitBorder, Floor, Area;
        public Host Host { get; }
        public string Output { get; }

        /// <param name="beforeStart">runs on the project folder before the host starts</param>
        /// <param name="installDir">the install folder (default: the tests' bin); null host: none started</param>
        public TestProject(Action<TestProject> beforeStart = null, string installDir = null, bool startHost = true)
        {
            InstallDir = installDir ?? BinDir;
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
            var settings = XDocument.Load(Path.Combine(InstallDir, "Modules", "Assets", "RP_Settings.xml"));
            settings.Root.Element("PATHS").Element("RC_main").Value = InstallDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = Dir;
            settings.Save(GlobalNames.RcSettingsGlobPath);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            CreateDrawing(DwgPath);
            const string inFloor = "Здание 1##1";
            Record("db_equip.xml", "db_proj_equip.xml", "PPK-01", Ppk, "ППК1", inFloor, ("ШС1", "ШС1.1"));
            Record("db_equip.xml", "db_proj_equip.xml", "IDT-01", Detector, "1.1.2", inFloor, ("ШС", "ШС1.1"));
            Record("db_equip.xml", "db_proj_equip.xml", "IDT-01", Detector2, "1.1.1", inFloor, ("ШС", "ШС1.1")).SetAttributeValue("ceilingHeight", "2");
            Record("db_fittings.xml", "db_proj_fittings.xml", "RISER-01", Riser, null, null).SetAttributeValue("id", "1");
            foreach (var unit in new[] { UnitBlock, UnitBorder })
            {
                var u = Record("db_fittings.xml", "db_proj_fittings.xml", "UNIT-01", unit, null, null);
                u.SetAttributeValue("id", "1");
                u.SetAttributeValue("isBorder", unit == UnitBorder ? "true" : "false");
            }
            Save();
            var lines = XDocument.Load(DbPath("db_proj_ls.xml"));
            lines.Root.Add(new XElement("CommunicLine", new XAttribute("lsName", "ШС1.1"), new XAttribute("userLsName", "ШС1.1"),
                new XAttribute("type", "address"), new XAttribute("handleMainEqip", Ppk),
                new[] { Cable1, Cable2 }.Select(h => new XElement("CableSegment", new XAttribute("handle", h), new XAttribute("id", "1"),
                    new XAttribute("length", "0"), new XAttribute("dwgId", "1"), new XAttribute("location", inFloor)))));
            lines.Save(DbPath("db_proj_ls.xml"));

            beforeStart?.Invoke(this);
            if (!startHost) return;
            Host = Host.Start(InstallDir);
            Output = Host.StartOutput + Host.Run("OPEN\n" + DwgPath + "\n");
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        public static string Handle(string fullHandle) => fullHandle.Split('#')[0];

        /// <summary>Handles recorded in a database file on disk.</summary>
        public string[] Handles(string file) =>
            XDocument.Load(file).Descendants().Attributes("handle").Select(a => a.Value).ToArray();

        private XDocument _equip, _fittings;

        /// <summary>Copies a library item into a project database with its handle, name, location and port lines.</summary>
        private XElement Record(string lib, string db, string article, string handle, string positName, string location,
            params (string port, string line)[] ports)
        {
            var doc = db == "db_proj_equip.xml" ? _equip ?? (_equip = XDocument.Load(DbPath(db))) : _fittings ?? (_fittings = XDocument.Load(DbPath(db)));
            var item = new XElement(XDocument.Load(Path.Combine(InstallDir, "_RCL", lib)).Root
                .Elements("Equipment").First(x => (string)x.Attribute("article") == article));
            item.Add(new XAttribute("handle", handle), new XAttribute("dwgId", "1"));
            item.SetAttributeValue("positName", positName);
            item.SetAttributeValue("location", location);
            foreach (var (port, line) in ports)
                item.Descendants("port").First(x => (string)x.Attribute("name") == port).SetAttributeValue("lsName", line);
            doc.Root.Add(item);
            return item;
        }

        private void Save()
        {
            _equip.Save(DbPath("db_proj_equip.xml"));
            _fittings.Save(DbPath("db_proj_fittings.xml"));
        }

        private void CreateDrawing(string path)
        {
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                var layer = new LayerTableRecord { Name = "RC-EQUIP" };
                ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(layer);
                tr.AddNewlyCreatedDBObject(layer, true);
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);

                string Add(Entity ent, string type, int time = 0)
                {
                    ent.Layer = "RC-EQUIP";
                    modelSpace.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                    ent.XData = time == 0 ? new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type))
                        : new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type), new TypedValue(1071, time));
                    return ent.Handle + "#" + time;
                }
                string Block(string name, double x, double y, string type, int time)
                {
                    if (!blocks.Has(name))
                    {
                        var btr = new BlockTableRecord { Name = name };
                        blocks.Add(btr);
                        tr.AddNewlyCreatedDBObject(btr, true);
                    }
                    return Add(new BlockReference(new Point3d(x, y, 0), blocks[name]), type, time);
                }
                Polyline Rectangle(double x1, double y1, double x2, double y2)
                {
                    var pline = new Polyline { Closed = true };
                    foreach (var (x, y) in new[] { (x1, y1), (x2, y1), (x2, y2), (x1, y2) })
                        pline.AddVertexAt(pline.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
                    return pline;
                }

                Detector = Block("RC-UGO-IDT-01", 10, 10, "ugo", 12345);
                Detector2 = Block("RC-UGO-IDT-01", 30, 10, "ugo", 12346);
                Ppk = Block("RC-UGO-PPK-01", 10, 40, "ugo", 100);
                Cable1 = Add(new Line(new Point3d(10, 40, 0), new Point3d(10, 10, 0)), "cable", 200);
                Cable2 = Add(new Line(new Point3d(10, 10, 0), new Point3d(30, 10, 0)), "cable", 201);
                Riser = Block("RC-UGO-RISER-01", 30, 40, "riser", 300);
                UnitBlock = Block("RC-UGO-UNIT-01", 50, 10, "unit", 400);
                UnitBorder = Block("RC-UGO-UNIT-01", 50, 30, "unit", 401);
                Floor = Add(Rectangle(0, 0, 100, 50), "floor##Здание 1####1##0");
                Area = Add(Rectangle(60, 0, 100, 50), "area##Зона А");
                tr.Commit();
            }
            db.SaveAs(path, DwgVersion.Current);
        }

        public void Dispose()
        {
            Host.Current?.Stop();
        }
    }
}
