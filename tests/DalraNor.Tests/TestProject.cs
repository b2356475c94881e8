using System.IO;
using System.Linq;
using System.Xml.Linq;
using DalraNor.ViewModels;
using ModulesLibrary.Names;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalraNor.Tests
{
    /// <summary>
    /// A project made for the tests: two cables in db_cables (10 % reserve) and the journal file as
    /// the CAD plug-in's CreateDataFileCableJournal writes it, under a temporary XDG_DATA_HOME: a
    /// no-address line, an RS-485 line of two segments with decimal lengths (one group) and an
    /// address line of two groups, in that order.
    /// </summary>
    public static class TestProject
    {
        public static readonly string Root = ProjectFolder.TempRoot("dalranor");
        public static readonly string Dir = Path.Combine(Root, "project");

        static TestProject()
        {
            ProjectFolder.UserSettings(Root, Dir);
            Directory.CreateDirectory(Path.Combine(Dir, "RCL"));
            File.WriteAllText(Path.Combine(Dir, "RCL", "db_cables.xml"), "<Cables reserve='10'>"
                + "<Cable id='1' brand='КПС' groupCount='1' coresCount='2' crossSectionCore='0.5'/>"
                + "<Cable id='2' brand='КСРВ' groupCount='2' coresCount='4' crossSectionCore='0.8'/></Cables>");
            new XDocument(new XElement("CommunicLines",
                Line("НШС1", "noaddress", Segm("A5", "A6", "1", "40", "1", "900", true)),
                Line("RS1", "interface_485", Segm("A1", "A2", "1", "20", "1", "1500.5", true), Segm("A2", "A3", "1", "21", "1", "800.25")),
                Line("ШС1", "address", Segm("A1", "A4", "1", "30", "2", "2500", true), Segm("A4", "A7", "2", "31", "1", "1200", true, "2"))))
                .Save(GlobalNames.СabJournDbPath);
        }

        private static XElement Line(string name, string type, params XElement[] segms) =>
            new XElement("CommunicLine", new XAttribute("userLsName", name), new XAttribute("type", type), new XAttribute("mainName", "A1"), segms);

        private static XElement Segm(string first, string last, string dwgId, string handle, string id, string length, bool isFirst = false, string group = "1")
        {
            var segm = new XElement("SegmsBetweenBlocks", new XAttribute("firstEquip", first), new XAttribute("lastEquip", last));
            if (isFirst)
                segm.SetAttributeValue("isFirst", true);
            segm.Add(new XAttribute("dwgId", dwgId), new XAttribute("handle", handle), new XAttribute("id", id),
                new XAttribute("length", length), new XAttribute("GroupId", group));
            return segm;
        }

        /// <summary> The windows' view models in the order the main window creates them </summary>
        public static CableJournalViewModel Build()
        {
            MainWindowViewModel.CurrentProjectPath = Dir;
            new MainWindowViewModel();
            return new CableJournalViewModel();
        }

        /// <summary> One row per cable: "label start-end type brand cores length" </summary>
        public static string[] Dump(CableJournalViewModel vm) => vm.CableJournalItems
            .Select(x => $"{x.Label} {x.CableStart}-{x.CableEnd} {x.Type} {x.CableName} {x.NumCable} {x.Length}").ToArray();
    }
}
