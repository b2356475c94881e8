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

namespace ALVENIX.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with one drawing, id "1", DWG/plan.dwg;
    /// RCPD, RCL from the install data; SETTINGS), named current in the per-user settings (under a
    /// temporary XDG_DATA_HOME, whose Temp folder takes the documents' data files). The drawing holds
    /// a control panel, a detector joined to it by loop ШС1 (one cable line) and a sounder; the
    /// databases record them. The host is started on the install layout with the drawing open.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string Root { get; }
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        public Host Host { get; }

        /// <param name="beforeStart">runs on the project folder before the host starts</param>
        public TestProject(Action<TestProject> beforeStart = null)
        {
            Root = Path.Combine(Path.GetTempPath(), "alvenix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "appdata"));
            Directory.CreateDirectory(Path.Combine(Root, "appdata", "Temp"));
            Dir = Path.Combine(Root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var (from, to) in new[] { ("RCPD", "RCPD"), ("_RCL", "RCL") })
                foreach (var file in Directory.GetFiles(Path.Combine(InstallDir, from)))
                    File.Copy(file, Path.Combine(Dir, to, Path.GetFileName(file)));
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

            var db = new Database(true, true);
            string ppk, detector, sounder, line;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                ppk = Add(tr, db, new BlockReference(new Point3d(10, 10, 0), Block(tr, db, "RC-UGO-PPK-01")));
                detector = Add(tr, db, new BlockReference(new Point3d(110, 10, 0), Block(tr, db, "RC-UGO-IDT-01")));
                sounder = Add(tr, db, new BlockReference(new Point3d(10, 110, 0), Block(tr, db, "RC-UGO-OS-01")));
                line = Add(tr, db, new Line(new Point3d(10, 10, 0), new Point3d(110, 10, 0)));
                tr.Commit();
            }
            db.SaveAs(DwgPath, DwgVersion.Current);

            AddRecord("PPK-01", ppk, "ППК1", "ШС1");
            AddRecord("IDT-01", detector, "1.1", "ШС");
            AddRecord("OZ-01", sounder, "НА1");
            new XDocument(new XElement("CommunicLines", new XElement("CommunicLine", new XAttribute("lsName", "ШС1"),
                new XAttribute("userLsName", "ШС1"), new XAttribute("type", "address"), new XAttribute("handleMainEqip", ppk + "#1"),
                new XElement("CableSegment", new XAttribute("handle", line + "#1"), new XAttribute("id", "1"),
                    new XAttribute("length", "1500"), new XAttribute("dwgId", "1"))))).Save(DbPath("db_proj_ls.xml"));

            beforeStart?.Invoke(this);
            Host = Host.Start(InstallDir, DwgPath);
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>Records a library article in the equipment database, its port (if given) on loop ШС1.</summary>
        public void AddRecord(string article, string handle, string positName, string port = null)
        {
            var item = new XElement(XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml")).Root.Elements("Equipment")
                .First(x => (string)x.Attribute("article") == article));
            item.Add(new XAttribute("handle", handle + "#1"), new XAttribute("dwgId", "1"), new XAttribute("positName", positName));
            if (port != null)
                item.Descendants("port").First(x => (string)x.Attribute("name") == port).SetAttributeValue("lsName", "ШС1");
            var db = XDocument.Load(DbPath("db_proj_equip.xml"));
            db.Root.Add(item);
            db.Save(DbPath("db_proj_equip.xml"));
        }

        /// <summary>Calls a LISP function without arguments and returns what the host printed.</summary>
        public string Call(string function) => Host.Run("(" + function + ")\n").Trim();

        private static ObjectId Block(Transaction tr, Database db, string name)
        {
            var block = new BlockTableRecord { Name = name };
            var id = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            return id;
        }

        private static string Add(Transaction tr, Database db, Entity entity)
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            modelSpace.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            return entity.Handle.ToString();
        }

        public void Dispose()
        {
            Host.Current?.Stop();
            Directory.Delete(Root, true);
        }
    }
}
