using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DALVORIX.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with drawing "1" = DWG/plan.dwg, RCPD, RCL with
    /// the libraries, the per-user settings under a temporary XDG_DATA_HOME naming it the current
    /// project) and the host started on it. The drawing holds two cable lines, "ls1" (noaddress НШС1,
    /// cable 1) and "ls2" (notif_sound ЛО1, cable 2); the line database also names "ls3" (НШС7) with
    /// no segment here. Equipment: sounders НА9 at x=10 and НА5 at x=20, cameras ВК1 and ВК2
    /// (recognition 250 and 100, resolutions "1280x720##1920x1080").
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        /// <summary>Full handles ("handle#number") by name: seg1, seg2, НА9, НА5, ВК1, ВК2.</summary>
        public Dictionary<string, string> H { get; } = new Dictionary<string, string>();
        public Host Host { get; }

        public TestProject()
        {
            string root = Path.Combine(Path.GetTempPath(), "dalvorix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "appdata"));
            Directory.CreateDirectory(Path.Combine(root, "appdata", "Temp"));
            Dir = Path.Combine(root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var db in Directory.GetFiles(Path.Combine(InstallDir, "RCPD")))
                File.Copy(db, DbPath(Path.GetFileName(db)));
            foreach (var lib in Directory.GetFiles(Path.Combine(InstallDir, "_RCL")))
                File.Copy(lib, Path.Combine(Dir, "RCL", Path.GetFileName(lib)));
            new XDocument(new XElement("Project", new XElement("DwgFiles", new XElement("ProjectFile",
                    new XElement("Id", "1"), new XElement("FileName", "plan.dwg"))))).Save(Path.Combine(Dir, GlobalNames.ProjectFileName));

            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var settings = XDocument.Load(GlobalNames.RcSettingsProgPath);
            settings.Root.Element("PATHS").Element("RC_main").Value = InstallDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = Dir;
            settings.Save(GlobalNames.RcSettingsGlobPath);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            CreateDrawing();
            new XDocument(new XElement("CommunicLines",
                Line("ls1", "НШС1", "noaddress", new XElement("CableSegment", new XAttribute("handle", H["seg1"]), new XAttribute("dwgId", "1"), new XAttribute("id", "1"))),
                Line("ls2", "ЛО1", "notif_sound", new XElement("CableSegment", new XAttribute("handle", H["seg2"]), new XAttribute("dwgId", "1"), new XAttribute("id", "2"))),
                Line("ls3", "НШС7", "noaddress"))).Save(DbPath("db_proj_ls.xml"));

            var sounder = XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml")).Root.Elements("Equipment").First(x => (string)x.Attribute("article") == "OZ-01");
            var equipDb = XDocument.Load(DbPath("db_proj_equip.xml"));
            foreach (var name in new[] { "НА9", "НА5" })
            {
                var element = new XElement(sounder);
                element.Add(new XAttribute("handle", H[name]), new XAttribute("dwgId", "1"), new XAttribute("positName", name));
                equipDb.Root.Add(element);
            }
            foreach (var (name, recognition) in new[] { ("ВК1", "250"), ("ВК2", "100") })
                equipDb.Root.Add(new XElement("Equipment", new XAttribute("article", "CAM-01"), new XAttribute("type", "equipment"),
                    new XAttribute("ugoName", "RC-UGO-CAM-01"), new XAttribute("positType", "noaddress"), new XAttribute("positText", "ВК"),
                    new XAttribute("positName", name), new XAttribute("handle", H[name]), new XAttribute("dwgId", "1"),
                    new XAttribute("cablingHeight", "3"), new XAttribute("mountingHeight", "3"), new XAttribute("tilt", "30"),
                    new XAttribute("resolution", "1920x1080"), new XAttribute("resolutions", "1280x720##1920x1080"),
                    new XAttribute("focusLengthRange", "2.8-12"), new XAttribute("focusLength", "4"), new XAttribute("matrixSize", "6.35"),
                    new XAttribute("recognition", recognition), new XElement("ports", new XAttribute("count", "0"))));
            equipDb.Save(DbPath("db_proj_equip.xml"));

            Host = Host.Start(InstallDir, DwgPath);
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>The elements of a project database on disk (or of its working copy .bak while it exists).</summary>
        public IEnumerable<XElement> Db(string name, string element)
        {
            var bak = Path.ChangeExtension(DbPath(name), ".bak");
            return XDocument.Load(File.Exists(bak) ? bak : DbPath(name)).Descendants(element);
        }

        public XElement Equip(string name) => Db("db_proj_equip.xml", "Equipment").Single(x => (string)x.Attribute("handle") == H[name]);

        private static XElement Line(string lsName, string userLsName, string type, params XElement[] segments) =>
            new XElement("CommunicLine", new XAttribute("lsName", lsName), new XAttribute("userLsName", userLsName),
                new XAttribute("type", type), new XAttribute("handleMainEqip", ""), segments);

        private void CreateDrawing()
        {
            var db = new Database(true, true);
            int number = 101;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                void Add(string name, Entity entity, string type)
                {
                    modelSpace.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                    entity.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type), new TypedValue(1071, number));
                    H[name] = entity.Handle + "#" + number++;
                }
                Add("seg1", new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), "cable");
                Add("seg2", new Line(new Point3d(0, 5, 0), new Point3d(10, 5, 0)), "cable");
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                foreach (var (name, ugo, x) in new[] { ("НА9", "RC-UGO-OS-01", 10), ("НА5", "RC-UGO-OS-01", 20), ("ВК1", "RC-UGO-CAM-01", 30), ("ВК2", "RC-UGO-CAM-01", 40) })
                {
                    if (!blocks.Has(ugo))
                    {
                        var block = new BlockTableRecord { Name = ugo };
                        blocks.Add(block);
                        tr.AddNewlyCreatedDBObject(block, true);
                    }
                    Add(name, new BlockReference(new Point3d(x, 20, 0), blocks[ugo]), "ugo");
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

    /// <summary>
    /// Stand-in for the LISP program's routine that applies the edit window's changes to the
    /// drawing: it keeps the lines of the file it is given.
    /// </summary>
    public static class LispApplyChanges
    {
        public static string[] LastFile;

        [LispFunction("c:rc-ops-edit-apply-changes")]
        public static void Apply(ResultBuffer args)
        {
            LastFile = File.ReadAllLines((string)args.AsArray()[0].Value, System.Text.Encoding.GetEncoding(1251));
        }
    }
}
