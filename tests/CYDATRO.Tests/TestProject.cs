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
    /// 15,5 and a riser at 30,0; cables c1 (0,0-10,0), c2 (10,0-15,0) and c4 (15,0-20,0) make line ШС1.1
    /// "КЛ1" (panel ШС1 and both detectors), c3 (0,0-0,10) line ЛО1 (sounder); c5 (20,0-25,0) is in no
    /// line. The host runs on the drawing.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        private readonly string _root;
        public string Dir { get; }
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

            CreateDrawing(Path.Combine(Dir, "DWG", "plan.dwg"));
            XElement Item(string lib, string article, string key, string positName, params (string port, string ls)[] ports)
            {
                var x = new XElement(XDocument.Load(Path.Combine(Dir, "RCL", lib)).Root.Elements().First(e => (string)e.Attribute("article") == article));
                x.Add(new XAttribute("handle", H[key]), new XAttribute("dwgId", "1"), new XAttribute("positName", positName));
                foreach (var (port, ls) in ports)
                    x.Descendants("port").First(e => (string)e.Attribute("name") == port).SetAttributeValue("lsName", ls);
                return x;
            }
            XElement Line(string name, string user, string type, string id, params string[] cables) =>
                new XElement("CommunicLine", new XAttribute("lsName", name), new XAttribute("userLsName", user), new XAttribute("type", type),
                    new XAttribute("handleMainEqip", ""), new XAttribute("addressReserve", type == "address" ? "1-3" : ""), new XAttribute("isSaved", "true"),
                    cables.Select(c => new XElement("CableSegment", new XAttribute("handle", H[c]), new XAttribute("id", id), new XAttribute("length", "0"), new XAttribute("dwgId", "1"))));
            void AddTo(string db, params XElement[] items)
            {
                var doc = XDocument.Load(DbPath(db));
                doc.Root.Add(items);
                doc.Save(DbPath(db));
            }
            var ppk = Item("db_equip.xml", "PPK-01", "ppk", "ППК1", ("ШС1", "ШС1.1"));
            ppk.SetAttributeValue("masterLsTypes", "address");
            AddTo("db_proj_equip.xml", ppk, Item("db_equip.xml", "IDT-01", "d1", "1.1", ("ШС", "ШС1.1")),
                Item("db_equip.xml", "IDT-01", "d2", "1.2", ("ШС", "ШС1.1")), Item("db_equip.xml", "OZ-01", "oz", "НА1", ("Вход", "ЛО1")));
            var riser = Item("db_fittings.xml", "RISER-01", "riser", "Ст1");
            riser.Add(new XAttribute("id", "1"));
            AddTo("db_proj_fittings.xml", Item("db_fittings.xml", "BOX-01", "box", "XD1"), riser);
            AddTo("db_proj_ls.xml", Line("ШС1.1", "КЛ1", "address", "1", "c1", "c2", "c4"), Line("ЛО1", "ЛО1", "notif_sound", "2", "c3"));

            Host = Host.Start(InstallDir, Path.Combine(Dir, "DWG", "plan.dwg"));
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        // a project database as the program reads it (its working copy while edits are unsaved)
        public XElement Read(string name) => XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(DbPath(name))).Root;

        public XElement Item(string key, string db = "db_proj_equip.xml") =>
            Read(db).Elements().First(x => (string)x.Attribute("handle") == H[key]);

        public XElement Ls(string lsName) =>
            Read("db_proj_ls.xml").Elements().FirstOrDefault(x => (string)x.Attribute("lsName") == lsName);

        private void CreateDrawing(string path)
        {
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var app = new RegAppTableRecord { Name = "selvetra" };
                ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite)).Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                void Add(string key, Entity ent)
                {
                    modelSpace.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                    ent.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, ent is Line ? "cable" : "ugo"), new TypedValue(1071, 100 + H.Count));
                    H[key] = ent.Handle + "#" + (100 + H.Count);
                }
                foreach (var (key, x, y) in new[] { ("ppk", 0, 0), ("d1", 10, 0), ("d2", 20, 0), ("oz", 0, 10), ("box", 15, 5), ("riser", 30, 0) })
                {
                    var block = new BlockTableRecord { Name = "RC-UGO-" + key };
                    var blockId = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                    Add(key, new BlockReference(new Point3d(x, y, 0), blockId));
                }
                foreach (var (key, x1, y1, x2, y2) in new[] { ("c1", 0, 0, 10, 0), ("c2", 10, 0, 15, 0), ("c4", 15, 0, 20, 0), ("c3", 0, 0, 0, 10), ("c5", 20, 0, 25, 0) })
                    Add(key, new Line(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0)));
                tr.Commit();
            }
            db.SaveAs(path, DwgVersion.Current);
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
