using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYDATRO.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawing "1" DWG/plan.dwg) whose drawing holds a panel
    /// (ППК1, ports ШС1 ШС2 RS-485 Питание) at 0,0, detectors at 10,0 and 20,0, a sounder at 0,10, a box at
    /// 15,5 and a riser at 30,0; cables c1 (0,0-10,0), c2 (10,0-15,0) and c4 (15,0-20,0) make line ШС1.1
    /// "КЛ1" (panel ШС1 and both detectors), c3 (0,0-0,10) line ЛО1 (sounder); c5 (20,0-25,0) is in no
    /// line. Blocks n0, n1, n2 at 100,0 110,0 120,0 and cable c9 (100,0-120,0) are not recorded. The host runs on the drawing.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public Dictionary<string, string> H { get; } = new Dictionary<string, string>();

        public TestProject() : base(TempRoot("cydatro"))
        {
            var dwg = new Drawing { Time = 100, Step = 1 };
            foreach (var (key, x, y) in new[] { ("ppk", 0, 0), ("d1", 10, 0), ("d2", 20, 0), ("oz", 0, 10), ("box", 15, 5), ("riser", 30, 0), ("n0", 100, 0), ("n1", 110, 0), ("n2", 120, 0) })
                H[key] = dwg.Insert("RC-UGO-" + key, x, y, "ugo");
            foreach (var (key, x1, y1, x2, y2) in new[] { ("c1", 0, 0, 10, 0), ("c2", 10, 0, 15, 0), ("c4", 15, 0, 20, 0), ("c3", 0, 0, 0, 10), ("c5", 20, 0, 25, 0), ("c9", 100, 0, 120, 0) })
                H[key] = dwg.Line(x1, y1, x2, y2, "cable");
            dwg.Save(DwgPath);

            XElement Item(string article, string key, string positName, params (string port, string ls)[] ports) => Record(article, H[key], positName, ports);
            XElement Ls(string name, string user, string type, string id, params string[] cables) =>
                Line(name, user, type, "", new XAttribute("addressReserve", type == "address" ? "1-3" : ""), new XAttribute("isSaved", "true"),
                    cables.Select(c => Segment(H[c], id)));
            AddTo("db_proj_equip.xml", Item("PPK-01", "ppk", "ППК1", ("ШС1", "ШС1.1")), Item("IDT-01", "d1", "1.1", ("ШС", "ШС1.1")),
                Item("IDT-01", "d2", "1.2", ("ШС", "ШС1.1")), Item("OZ-01", "oz", "НА1", ("Вход", "ЛО1")));
            var riser = Item("RISER-01", "riser", "Ст1");
            riser.Add(new XAttribute("id", "1"));
            AddTo("db_proj_fittings.xml", Item("BOX-01", "box", "XD1"), riser);
            AddTo("db_proj_ls.xml", Ls("ШС1.1", "КЛ1", "address", "1", "c1", "c2", "c4"), Ls("ЛО1", "ЛО1", "notif_sound", "2", "c3"));

            StartHost(DwgPath);
        }

        public XElement Item(string key, string db = "db_proj_equip.xml") =>
            Read(db).Elements().First(x => (string)x.Attribute("handle") == H[key]);

        public XElement Ls(string lsName) =>
            Read("db_proj_ls.xml").Elements().FirstOrDefault(x => (string)x.Attribute("lsName") == lsName);
    }
}
