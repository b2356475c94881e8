using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYDATRO.Tests
{
    /// <summary>
    /// A project as the program reads it (RCP.rcad with DWG/plan.dwg as drawing "1", RCPD, RCL, SETTINGS;
    /// per-user settings under a temporary XDG_DATA_HOME naming it current) whose drawing holds a panel
    /// (ППК1, ports ШС1 ШС2 RS-485 Питание) at 0,0, detectors at 10,0 and 20,0, a sounder at 0,10, a box at
    /// 15,5 and a riser at 30,0; cables C1 (0,0-10,0) and C2 (10,0-20,0) make line ШС1.1 "КЛ1" (panel ШС1
    /// and both detectors), C3 (0,0-0,10) line ЛО1 (sounder). The host runs on the drawing.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        private readonly string _root;
        public string Dir { get; }
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");
        public Dictionary<string, string> H { get; } = new Dictionary<string, string>();
        public Host Host { get; }

        public TestProject()
        {
            _root = Path.Combine(Path.GetTempPath(), "cydatro-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
            Dir = Path.Combine(_root, "project");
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

            CreateDrawing();
            var lib = XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml")).Root.Elements("Equipment").ToList();
            var fitLib = XDocument.Load(Path.Combine(Dir, "RCL", "db_fittings.xml")).Root.Elements("Equipment").ToList();
            XElement Item(List<XElement> from, string article, string key, string positName, params (string port, string ls)[] ports)
            {
                var x = new XElement(from.First(e => (string)e.Attribute("article") == article));
                x.Add(new XAttribute("handle", H[key]), new XAttribute("dwgId", "1"), new XAttribute("positName", positName));
                foreach (var (port, ls) in ports)
                    x.Descendants("port").First(p => (string)p.Attribute("name") == port).SetAttributeValue("lsName", ls);
                return x;
            }
            Db("db_proj_equip.xml").Root.Add(Item(lib, "PPK-01", "ppk", "ППК1", ("ШС1", "ШС1.1")),
                Item(lib, "IDT-01", "d1", "1.1", ("ШС", "ШС1.1")), Item(lib, "IDT-01", "d2", "1.2", ("ШС", "ШС1.1")),
                Item(lib, "OZ-01", "oz", "НА1", ("Вход", "ЛО1")));
            var riser = Item(fitLib, "RISER-01", "riser", "Ст1");
            riser.Add(new XAttribute("id", "1"));
            Db("db_proj_fittings.xml").Root.Add(Item(fitLib, "BOX-01", "box", "XD1"), riser);
            XElement Line(string name, string user, string type, string id, params string[] cables) =>
                new XElement("CommunicLine", new XAttribute("lsName", name), new XAttribute("userLsName", user),
                    new XAttribute("type", type), new XAttribute("handleMainEqip", ""), new XAttribute("addressReserve", type == "address" ? "1-3" : ""),
                    new XAttribute("isSaved", "true"), cables.Select(c => new XElement("CableSegment", new XAttribute("handle", H[c]),
                        new XAttribute("id", id), new XAttribute("length", "0"), new XAttribute("dwgId", "1"))));
            Db("db_proj_ls.xml").Root.Add(Line("ШС1.1", "КЛ1", "address", "1", "c1", "c2"), Line("ЛО1", "ЛО1", "notif_sound", "2", "c3"));
            _dbs.ForEach(x => x.Value.Save(DbPath(x.Key)));

            Host = Host.Start(InstallDir, DwgPath);
        }

        private readonly List<KeyValuePair<string, XDocument>> _dbs = new List<KeyValuePair<string, XDocument>>();

        private XDocument Db(string name)
        {
            var doc = XDocument.Load(DbPath(name));
            _dbs.Add(new KeyValuePair<string, XDocument>(name, doc));
            return doc;
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>The record of an item in a project database on disk.</summary>
        public XElement Item(string key, string db = "db_proj_equip.xml") =>
            XDocument.Load(DbPath(db)).Root.Elements().First(x => (string)x.Attribute("handle") == H[key]);

        /// <summary>The record of a line in the line database on disk.</summary>
        public XElement Ls(string lsName) =>
            XDocument.Load(DbPath("db_proj_ls.xml")).Root.Elements().FirstOrDefault(x => (string)x.Attribute("lsName") == lsName);

        public string Seg(string type, string name, string user, string id) => $"{type}##{name}##{user}##{id}";

        private void CreateDrawing()
        {
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                int time = 100;
                void Add(string key, Entity ent)
                {
                    modelSpace.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                    ent.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, ent is Line ? "cable" : "ugo"), new TypedValue(1071, ++time));
                    H[key] = ent.Handle + "#" + time;
                }
                foreach (var (key, ugo, x, y) in new[] { ("ppk", "PPK-01", 0, 0), ("d1", "IDT-01", 10, 0), ("d2", "IDT-01", 20, 0),
                             ("oz", "OS-01", 0, 10), ("box", "BOX-01", 15, 5), ("riser", "RISER-01", 30, 0) })
                {
                    var block = new BlockTableRecord { Name = "RC-UGO-" + ugo + "-" + key };
                    var blockId = blocks.Add(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                    Add(key, new BlockReference(new Point3d(x, y, 0), blockId));
                }
                Add("c1", new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
                Add("c2", new Line(new Point3d(10, 0, 0), new Point3d(20, 0, 0)));
                Add("c3", new Line(new Point3d(0, 0, 0), new Point3d(0, 10, 0)));
                tr.Commit();
            }
            db.SaveAs(DwgPath, DwgVersion.Current);
        }

        /// <summary>
        /// Runs the input in the host on an STA thread; each step is applied, from the message loop,
        /// to the next form (dialog or message box) that comes up. A step that throws closes the forms
        /// and fails the call.
        /// </summary>
        public string Run(string input, params Action<Form>[] steps)
        {
            string printed = null;
            Exception fault = null;
            var thread = new Thread(() =>
            {
                var pending = new Queue<Action<Form>>(steps);
                var handled = new HashSet<Form>();
                using (var timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => !handled.Contains(f) && f.Visible);
                        if (form == null || pending.Count == 0) return;
                        handled.Add(form);
                        var step = pending.Dequeue();
                        form.BeginInvoke((Action)(() =>
                        {
                            try { step(form); }
                            catch (Exception ex) { fault = ex; Application.OpenForms.Cast<Form>().ToList().ForEach(x => x.Close()); }
                        }));
                    };
                    timer.Start();
                    try { printed = Host.Run(input); }
                    catch (Exception ex) { fault = ex; }
                }
                if (fault == null && pending.Count > 0) fault = new Exception(pending.Count + " dialog steps left");
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (fault != null) throw new Exception("Run failed: " + printed, fault);
            return printed;
        }

        public static T Find<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        public static void Click(Form f, string name) => Find<Button>(f, name).PerformClick();

        public void Dispose()
        {
            Host.Current?.Stop();
            Directory.Delete(_root, true);
        }
    }
}
