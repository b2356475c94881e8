using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TestShared;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DALVORIX.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawing "1" DWG/plan.dwg without scales), the host started on it. The
    /// drawing holds two cable lines on layer RC-CABLE, "ls1" (noaddress НШС1, cable 1) and "ls2" (notif_sound ЛО1,
    /// cable 2: seg2 (0,5)-(10,5), then seg3 on to sounder НА3 at (20,5), on ls2); the line database also names "ls3"
    /// (НШС7) with no segment here. Equipment: sounders НА9 at x=10 and НА5 at x=20, cameras ВК1 and ВК2
    /// (recognition 250 and 100, resolutions "1280x720##1920x1080").
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        /// <summary>Full handles ("handle#number") by name: seg1, seg2, seg3, НА9, НА5, ВК1, ВК2, НА3.</summary>
        public Dictionary<string, string> H { get; } = new Dictionary<string, string>();

        /// <param name="open">true: the host starts without it and the drawing is opened with OPEN, as a user does, so the project runtime (009) starts</param>
        public TestProject(bool open = false) : base(TempRoot("dalvorix"), 0)
        {
            // A new session: the databases are read from disk until 009's runtime loads them (an earlier test's may still be in memory).
            ModulesLibrary.utils.GenXmlHelper.IsUseDbInMemory = false;
            var dwg = new Drawing { Time = 101, Step = 1 };
            string Cable(double x1, double x2, double y) => dwg.Add(new Line(new Point3d(x1, y, 0), new Point3d(x2, y, 0)) { Layer = "RC-CABLE" }, "cable");
            H["seg1"] = Cable(0, 10, 0);
            H["seg2"] = Cable(0, 10, 5);
            foreach (var (name, ugo, x) in new[] { ("НА9", "RC-UGO-OS-01", 10), ("НА5", "RC-UGO-OS-01", 20), ("ВК1", "RC-UGO-CAM-01", 30), ("ВК2", "RC-UGO-CAM-01", 40) })
                H[name] = dwg.Insert(ugo, x, 20, "ugo");
            H["seg3"] = Cable(10, 20, 5);
            H["НА3"] = dwg.Insert("RC-UGO-OS-01", 20, 5, "ugo");
            dwg.Save(DwgPath);

            XElement Segment(string name, string id) => new XElement("CableSegment", new XAttribute("handle", H[name]), new XAttribute("dwgId", "1"), new XAttribute("id", id));
            AddTo("db_proj_ls.xml", Line("ls1", "НШС1", "noaddress", "", Segment("seg1", "1")), Line("ls2", "ЛО1", "notif_sound", "", Segment("seg2", "2"), Segment("seg3", "2")),
                Line("ls3", "НШС7", "noaddress", ""));
            AddTo("db_proj_equip.xml", new[] { "НА9", "НА5" }.Select(name => Record("OZ-01", H[name], name)).Append(Record("OZ-01", H["НА3"], "НА3", ("Вход", "ls2")))
                .Concat(new[] { ("ВК1", "250"), ("ВК2", "100") }.Select(x => new XElement("Equipment", new XAttribute("article", "CAM-01"), new XAttribute("type", "equipment"),
                    new XAttribute("ugoName", "RC-UGO-CAM-01"), new XAttribute("positType", "noaddress"), new XAttribute("positText", "ВК"),
                    new XAttribute("positName", x.Item1), new XAttribute("handle", H[x.Item1]), new XAttribute("dwgId", "1"),
                    new XAttribute("cablingHeight", "3"), new XAttribute("mountingHeight", "3"), new XAttribute("tilt", "30"),
                    new XAttribute("resolution", "1920x1080"), new XAttribute("resolutions", "1280x720##1920x1080"),
                    new XAttribute("focusLengthRange", "2.8-12"), new XAttribute("focusLength", "4"), new XAttribute("matrixSize", "6.35"),
                    new XAttribute("recognition", x.Item2), new XElement("ports", new XAttribute("count", "0"))))).ToArray());

            if (!open)
                StartHost(DwgPath);
            else
            {
                StartHost();
                Host.Run("OPEN\n" + DwgPath + "\n");
            }
        }

        /// <summary>The elements of a project database on disk (or of its working copy .bak while it exists).</summary>
        public IEnumerable<XElement> Db(string name, string element) => Read(name).Descendants(element);

        public XElement Equip(string name) => Db("db_proj_equip.xml", "Equipment").Single(x => (string)x.Attribute("handle") == H[name]);
    }
}
