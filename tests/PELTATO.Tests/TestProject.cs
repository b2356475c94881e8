using System.IO;
using System.Linq;
using System.Xml.Linq;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTATO.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawings "1" DWG/plan1.dwg and "2" DWG/plan2.dwg), the host started by Start.
    /// The project folder is the same for every test: the check module keeps the path of its
    /// settings file for the life of the process.
    /// Drawing 1 starts with a panel (ППК1) and a detector (1.1); CleanLine joins them on ШС1.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public string Dwg(int id) => Path.Combine(Dir, "DWG", "plan" + id + ".dwg");

        private readonly XDocument _equip;
        private readonly Drawing _dwg = new Drawing();

        /// <param name="noProject">the settings name no current project</param>
        public TestProject(bool noProject = false) : base(Path.Combine(Path.GetTempPath(), "peltato-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id),
            drawings: new[] { "plan1.dwg", "plan2.dwg" })
        {
            if (noProject)
                UserSettings(Root, "none");
            _equip = XDocument.Load(DbPath("db_proj_equip.xml"));
            // Library entries the checks read: the panel's line length limit (m), a 12 V power
            // source and a 24 V sounder.
            var lib = XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml"));
            XElement LibItem(string article) => lib.Root.Elements().First(x => (string)x.Attribute("article") == article);
            LibItem("PPK-01").SetAttributeValue("maxLsLength", "15");
            lib.Root.Add(new XElement("Equipment", new XAttribute("article", "IP12-01"), new XAttribute("type", "equipment"),
                    new XAttribute("ugoName", "RC-UGO-IP12-01"), new XAttribute("positType", "noaddress"), new XAttribute("positText", "ИП"),
                    new XAttribute("outputVoltage", "12"),
                    new XElement("ports", new XAttribute("count", "1"), new XElement("port", new XAttribute("name", "Выход"),
                        new XAttribute("supportedLsType", "power12"), new XAttribute("lsName", ""), new XAttribute("IsCanBeRingLs", "false")))));
            var oz24 = new XElement(LibItem("OZ-01"));
            oz24.SetAttributeValue("article", "OZ-24");
            oz24.SetAttributeValue("voltage", "24");
            oz24.Element("ports").Element("port").SetAttributeValue("supportedLsType", "power12");
            lib.Root.Add(oz24);
            lib.Save(Path.Combine(Dir, "RCL", "db_equip.xml"));

            Block("ППК1", "PPK-01", 0, 0, "ЛС1");
            Block("1.1", "IDT-01", 100, 0, "ЛС1");
        }

        /// <summary>A block of the article's symbol in drawing 1 and its record, its first port on lsName.</summary>
        public string Block(string positName, string article, double x, double y, string lsName = "")
        {
            var record = Record(article, "", positName);
            var handle = _dwg.Insert((string)record.Attribute("ugoName"), x, y);
            record.SetAttributeValue("handle", handle);
            record.Element("ports").Element("port").SetAttributeValue("lsName", lsName);
            _equip.Root.AddFirst(record);
            return handle;
        }

        /// <summary>A riser (id "1") in drawing 1 and its record.</summary>
        public void Riser(double x, double y) =>
            AddTo("db_proj_fittings.xml", new XElement("Equipment", new XAttribute("article", "RISER-01"), new XAttribute("type", "riser"),
                new XAttribute("ugoName", "RC-UGO-RISER-01"), new XAttribute("handle", _dwg.Insert("RC-UGO-RISER-01", x, y)), new XAttribute("dwgId", "1"),
                new XAttribute("id", "1"), new XAttribute("distance", "0")));

        /// <summary>A line of the type on segments (x1, y1, x2, y2, cable id) in drawing 1.</summary>
        public void Line(string name, string type, string mainHandle, params (double, double, double, double, string)[] segments) =>
            AddTo("db_proj_ls.xml", ProjectFolder.Line(name, name.Replace("ЛС", "ШС"), type, mainHandle,
                segments.Select(s => Segment(_dwg.Line(s.Item1, s.Item2, s.Item3, s.Item4), s.Item5))));

        /// <summary>The clean line ШС1 from the panel to the detector; the faulty project adds to it.</summary>
        public void CleanLine(params (double, double, double, double, string)[] more) =>
            Line("ЛС1", "address", Handle("ППК1"), new[] { (0d, 0d, 100d, 0d, "1") }.Concat(more).ToArray());

        public string Handle(string positName) =>
            _equip.Root.Elements().First(x => (string)x.Attribute("positName") == positName).Attribute("handle").Value;

        /// <summary>Writes the drawings and the equipment database, then starts the host.</summary>
        public TestProject Start()
        {
            _dwg.Save(Dwg(1));
            new Drawing().Save(Dwg(2));
            _equip.Save(DbPath("db_proj_equip.xml"));
            StartHost();
            return this;
        }
    }
}
