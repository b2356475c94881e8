using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRATENIX.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawing "1" DWG/plan.dwg at 1:100; the logs go to the test host's own
    /// HOME, see test.runsettings) whose drawing (all on layer RC-EQUIP, marked as program objects, each
    /// recorded in the databases) holds floor 1 of "Здание 1" (0,0)-(100,50) with area "Зона А" inside it,
    /// a panel ППК1 at (10,40), detectors 1.1.2 at (10,10) and 1.1.1 at (30,10) on the address line ШС1.1
    /// (cables (10,40)-(10,10) and (10,10)-(30,10), main device ППК1), a riser Ст1 at (30,40), a unit pair
    /// У1 (block at (50,10), border at (50,30)), a box XD1 at (70,40) and a leader from (20,10). The host is
    /// started on the install layout and the drawing then opened through its OPEN command.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        // database handles ("entity#time of first insert")
        public string Detector, Detector2, Ppk, Cable1, Cable2, Riser, UnitBlock, UnitBorder, Box, Floor, Area, Lead;
        public string BlockHandle => Handle(Detector);
        public string FloorHandle => Handle(Floor);
        public string FullHandle => Detector;
        public string Output { get; }

        /// <param name="beforeStart">runs on the project folder before the host starts</param>
        /// <param name="settings">edits the per-user settings</param>
        /// <param name="installDir">the install folder (default: the tests' bin)</param>
        /// <param name="startHost">false: the project only (e.g. for a command-line session)</param>
        public TestProject(Action<TestProject> beforeStart = null, Action<XElement> settings = null, string installDir = null, bool startHost = true)
            : base(TempRoot("bratenix"), 100, settings, installDir)
        {
            var dwg = new Drawing { Time = 100, Step = 1 };
            string Add(Entity e, string type) { e.Layer = "RC-EQUIP"; return dwg.Add(e, type); }
            string Block(string name, double x, double y, string type) => Add(new BlockReference(new Point3d(x, y, 0), dwg.Block(name)), type);
            string Cable(double x1, double y1, double x2, double y2) => Add(new Line(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0)), "cable");
            Detector = Block("RC-UGO-IDT-01", 10, 10, "ugo");
            Detector2 = Block("RC-UGO-IDT-01", 30, 10, "ugo");
            Ppk = Block("RC-UGO-PPK-01", 10, 40, "ugo");
            Cable1 = Cable(10, 40, 10, 10);
            Cable2 = Cable(10, 10, 30, 10);
            Riser = Block("RC-UGO-RISER-01", 30, 40, "riser");
            UnitBlock = Block("RC-UGO-UNIT-01", 50, 10, "unit");
            UnitBorder = Block("RC-UGO-UNIT-01", 50, 30, "unit");
            Box = Block("RC-UGO-BOX-01", 70, 40, "box");
            var leader = new MLeader();
            leader.AddLeaderLine(new Point3d(20, 10, 0));
            Lead = Add(leader, "lead");
            Floor = Add(Rectangle(0, 0, 100, 50), "floor##Здание 1####1##0");
            Area = Add(Rectangle(60, 0, 100, 50), "area##Зона А");
            dwg.Save(DwgPath);

            XElement Rec(string article, string handle, string positName, params (string, string)[] ports)
            {
                var item = Record(article, handle, positName, ports);
                item.SetAttributeValue("location", ports.Any() ? "Здание 1##1" : null);
                return item;
            }
            var detector2 = Rec("IDT-01", Detector2, "1.1.1", ("ШС", "ШС1.1"));
            detector2.SetAttributeValue("ceilingHeight", "2");
            AddTo("db_proj_equip.xml", Rec("PPK-01", Ppk, "ППК1", ("ШС1", "ШС1.1")), Rec("IDT-01", Detector, "1.1.2", ("ШС", "ШС1.1")), detector2);
            var fittings = new[] { Rec("RISER-01", Riser, null), Rec("UNIT-01", UnitBlock, null), Rec("UNIT-01", UnitBorder, null) };
            foreach (var (item, id) in fittings.Zip(new[] { "Ст1", "У1", "У1" }, (x, y) => (x, y)))
                item.SetAttributeValue("id", id);
            fittings[2].SetAttributeValue("isBorder", "true");
            AddTo("db_proj_fittings.xml", fittings.Append(Rec("BOX-01", Box, "XD1")).ToArray());
            AddTo("db_proj_ls.xml", Line("ШС1.1", "ШС1.1", "address", Ppk,
                new[] { Cable1, Cable2 }.Select(h => Segment(h, "1")).Select(s => { s.SetAttributeValue("location", "Здание 1##1"); return s; })));

            beforeStart?.Invoke(this);
            if (!startHost) return;
            StartHost();
            Output = Host.StartOutput + Host.Run("OPEN\n" + DwgPath + "\n");
        }

        private static Polyline Rectangle(double x1, double y1, double x2, double y2)
        {
            var pline = new Polyline { Closed = true };
            foreach (var (x, y) in new[] { (x1, y1), (x2, y1), (x2, y2), (x1, y2) })
                pline.AddVertexAt(pline.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            return pline;
        }

        public static string Handle(string fullHandle) => fullHandle.Split('#')[0];

        /// <summary>Handles recorded in a database file on disk.</summary>
        public string[] Handles(string file) =>
            XDocument.Load(file).Descendants().Attributes("handle").Select(a => a.Value).ToArray();

        /// <summary>A record of a project database as the program reads it.</summary>
        public XElement Item(string db, string handle) => Read(db).Descendants().FirstOrDefault(x => (string)x.Attribute("handle") == handle);

        /// <summary>A dialog step: closes the form (a message box answers OK).</summary>
        public static readonly Action<Form> Close = f => f.Close();
    }
}
