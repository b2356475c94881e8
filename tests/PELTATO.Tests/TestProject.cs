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

namespace PELTATO.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with drawings "1" DWG/plan1.dwg and "2"
    /// DWG/plan2.dwg at 1:100; RCPD, RCL, SETTINGS), named the current project in the per-user
    /// settings (under a temporary XDG_DATA_HOME), and the host started on the install layout.
    /// The project folder is the same for every test: the check module keeps the path of its
    /// settings file for the life of the process.
    /// Drawing 1 starts with a panel (ППК1) and a detector (1.1); CleanLine joins them on ШС1.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "peltato-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static string Dir => Path.Combine(Root, "project");
        public string Dwg(int id) => Path.Combine(Dir, "DWG", "plan" + id + ".dwg");

        private readonly XDocument _equip, _fittings, _lines, _lib;
        private readonly Database _db = new Database(true, true);
        public Host Host { get; private set; }

        /// <param name="noProject">the settings name no current project</param>
        public TestProject(bool noProject = false)
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "appdata"));
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var dir in new[] { "RCPD", "_RCL" })
                foreach (var file in Directory.GetFiles(Path.Combine(InstallDir, dir)))
                    File.Copy(file, Path.Combine(Dir, dir.Trim('_'), Path.GetFileName(file)));
            new XDocument(new XElement("Project", new XElement("DwgFiles", new[] { 1, 2 }.Select(id => new XElement("ProjectFile",
                    new XElement("Id", id), new XElement("FileName", "plan" + id + ".dwg"),
                    new XElement("DrawingRatioFrom", "1"), new XElement("DrawingRatioTo", "100"),
                    new XElement("PrintRatioFrom", "1"), new XElement("PrintRatioTo", "100"))))))
                .Save(Path.Combine(Dir, GlobalNames.ProjectFileName));

            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var settings = XDocument.Load(GlobalNames.RcSettingsProgPath);
            settings.Root.Element("PATHS").Element("RC_main").Value = InstallDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = noProject ? "none" : Dir;
            settings.Save(GlobalNames.RcSettingsGlobPath);
            if (!noProject)
                XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            _equip = XDocument.Load(Db("db_proj_equip.xml"));
            _fittings = XDocument.Load(Db("db_proj_fittings.xml"));
            _lines = XDocument.Load(Db("db_proj_ls.xml"));
            _lib = XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml"));
            // Library entries the checks read: the panel's line length limit (m), a 12 V power
            // source and a 24 V sounder.
            LibItem("PPK-01").SetAttributeValue("maxLsLength", "15");
            _lib.Root.Add(new XElement("Equipment", new XAttribute("article", "IP12-01"), new XAttribute("type", "equipment"),
                    new XAttribute("ugoName", "RC-UGO-IP12-01"), new XAttribute("positType", "noaddress"), new XAttribute("positText", "ИП"),
                    new XAttribute("outputVoltage", "12"),
                    new XElement("ports", new XAttribute("count", "1"), Port("Выход", "power12"))));
            var oz24 = new XElement(LibItem("OZ-01"));
            oz24.SetAttributeValue("article", "OZ-24");
            oz24.SetAttributeValue("voltage", "24");
            oz24.Element("ports").Element("port").SetAttributeValue("supportedLsType", "power12");
            _lib.Root.Add(oz24);

            Block("ППК1", "PPK-01", 0, 0, "ЛС1");
            Block("1.1", "IDT-01", 100, 0, "ЛС1");
        }

        private static XElement Port(string name, string type) => new XElement("port", new XAttribute("name", name),
            new XAttribute("supportedLsType", type), new XAttribute("lsName", ""), new XAttribute("IsCanBeRingLs", "false"));

        private XElement LibItem(string article) => _lib.Root.Elements().First(x => (string)x.Attribute("article") == article);

        public string Db(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>A block of the article's symbol in drawing 1 and its record, its first port on lsName.</summary>
        public string Block(string positName, string article, double x, double y, string lsName = "")
        {
            var record = new XElement(LibItem(article));
            var handle = Add(new BlockReference(new Point3d(x, y, 0), Symbol((string)record.Attribute("ugoName"))));
            record.Add(new XAttribute("handle", handle), new XAttribute("dwgId", "1"), new XAttribute("positName", positName));
            record.Element("ports").Element("port").SetAttributeValue("lsName", lsName);
            _equip.Root.AddFirst(record);
            return handle;
        }

        /// <summary>A riser (id "1") in drawing 1 and its record.</summary>
        public void Riser(double x, double y)
        {
            var handle = Add(new BlockReference(new Point3d(x, y, 0), Symbol("RC-UGO-RISER-01")));
            _fittings.Root.Add(new XElement("Equipment", new XAttribute("article", "RISER-01"), new XAttribute("type", "riser"),
                new XAttribute("ugoName", "RC-UGO-RISER-01"), new XAttribute("handle", handle), new XAttribute("dwgId", "1"),
                new XAttribute("id", "1"), new XAttribute("distance", "0")));
        }

        /// <summary>A line of the type on segments (x1, y1, x2, y2, cable id) in drawing 1.</summary>
        public void Line(string name, string type, string mainHandle, params (double, double, double, double, string)[] segments)
        {
            _lines.Root.Add(new XElement("CommunicLine", new XAttribute("lsName", name), new XAttribute("userLsName", name.Replace("ЛС", "ШС")),
                new XAttribute("type", type), new XAttribute("handleMainEqip", mainHandle),
                segments.Select(s => new XElement("CableSegment", new XAttribute("handle", Add(new Line(new Point3d(s.Item1, s.Item2, 0), new Point3d(s.Item3, s.Item4, 0)))),
                    new XAttribute("id", s.Item5), new XAttribute("length", "0"), new XAttribute("dwgId", "1")))));
        }

        /// <summary>The clean line ШС1 from the panel to the detector; the faulty project adds to it.</summary>
        public void CleanLine(params (double, double, double, double, string)[] more) =>
            Line("ЛС1", "address", Handle("ППК1"), new[] { (0d, 0d, 100d, 0d, "1") }.Concat(more).ToArray());

        public string Handle(string positName) =>
            _equip.Root.Elements().First(x => (string)x.Attribute("positName") == positName).Attribute("handle").Value;

        private ObjectId Symbol(string name)
        {
            using (var tr = _db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
                if (blocks.Has(name))
                    return blocks[name];
                var block = new BlockTableRecord { Name = name };
                var id = blocks.Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                tr.Commit();
                return id;
            }
        }

        private string Add(Entity entity)
        {
            using (var tr = _db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
                modelSpace.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
            }
            return entity.Handle + "#1";
        }

        /// <summary>Writes the drawings and databases, then starts the host.</summary>
        public TestProject Start()
        {
            _db.SaveAs(Dwg(1), DwgVersion.Current);
            new Database(true, true).SaveAs(Dwg(2), DwgVersion.Current);
            _equip.Save(Db("db_proj_equip.xml"));
            _fittings.Save(Db("db_proj_fittings.xml"));
            _lines.Save(Db("db_proj_ls.xml"));
            _lib.Save(Path.Combine(Dir, "RCL", "db_equip.xml"));
            Host = Host.Start(InstallDir);
            return this;
        }

        public void Dispose()
        {
            Host.Current?.Stop();
            Directory.Delete(Root, true);
        }
    }
}
