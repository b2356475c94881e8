using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ModulesLibrary.Names;
using SelviVo.Helpers;
using SelviVo.ViewModels;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviVo.Tests
{
    /// <summary>
    /// A project made for the tests: a control panel, three smoke detectors (one on the second
    /// drawing), a sounder, the shipped 12 V supply IP12-N with its symbol settings (batteries from its
    /// akbInfo) and a PC with a licence key; one cable in
    /// three segments (1500 and 1200 mm on plan.dwg, 700 mm on floor2.dwg), a box. The global
    /// settings (under a temporary XDG_DATA_HOME) rank the symbols and give the detectors 10 % reserve.
    /// </summary>
    public static class TestProject
    {
        public static readonly string Root = ProjectFolder.TempRoot("selvivo");
        public static readonly string Dir = Path.Combine(Root, "project");

        static TestProject()
        {
            ProjectFolder.UserSettings(Root, Dir, settings => settings.Element("UGO").ReplaceNodes(new[] { "PPK-01", "IDT-01", "OS-01", "IP12-01", "PC-01" }
                .Select(x => x == "IP12-01" ? settings.Element("UGO").Element("RC-UGO-" + x) : new XElement("RC-UGO-" + x, new XElement("Layer", "RC-EQUIP"),
                    new XElement("InstallHeight", "1"), new XElement("CableHeight", "1"), new XElement("PositText", "."), new XElement("Reserve", x == "IDT-01" ? "10" : "0")))));
            Write("RCL/db_equip.xml", "<EquipmentList>" + Equip("PPK-01", "RC-UGO-PPK-01", "ППК") + Equip("IDT-01", "RC-UGO-IDT-01", "ИП 212")
                + Equip("OZ-01", "RC-UGO-OS-01", "ОПОП")
                + XDocument.Load(Path.Combine(ProjectFolder.InstallDir, "_RCL", "db_equip.xml")).Root.Elements().First(x => (string)x.Attribute("article") == "IP12-N")
                + Equip("PC-01", "RC-UGO-PC-01", "АРМ", "keyInfo='KEY-01||Ключ ПО'") + "</EquipmentList>");
            Write("RCL/db_cables.xml", "<Cables reserve='10'><Cable id='1' name='Кабель' brand='КПС' standard='ГОСТ' article='CAB-01' manufacturer='М' weight='0,05'/></Cables>");
            Write("RCPD/db_proj_equip.xml", "<EquipmentList>" + string.Concat(new[] { "A1 OZ-01 1", "A2 IDT-01 1", "A3 IDT-01 1", "A4 PPK-01 1", "A5 IDT-01 2", "A6 IP12-N 1", "A7 PC-01 1" }
                .Select(x => x.Split(' ')).Select(x => $"<Equipment handle='{x[0]}' article='{x[1]}' dwgId='{x[2]}'/>")) + "</EquipmentList>");
            Write("RCPD/db_proj_ls.xml", "<CommunicLines><CommunicLine lsName='ШС1'><CableSegment handle='L1' id='1' length='1500' dwgId='1'/>"
                + "<CableSegment handle='L2' id='1' length='1200' dwgId='1'/><CableSegment handle='L3' id='1' length='700' dwgId='2'/></CommunicLine></CommunicLines>");
            Write("RCPD/db_proj_fittings.xml", "<EquipmentList><Equipment handle='B1' type='box' name='Коробка' ugoName='RC-UGO-BOX-01' dwgId='1'/></EquipmentList>");
            Write(GlobalNames.ProjectFileName, "<Project><DwgFiles><ProjectFile><Id>1</Id><FileName>plan.dwg</FileName></ProjectFile>"
                + "<ProjectFile><Id>2</Id><FileName>floor2.dwg</FileName></ProjectFile></DwgFiles></Project>");
            Directory.CreateDirectory(Path.Combine(Dir, "SETTINGS"));
            Directory.CreateDirectory(Path.Combine(Root, "other", "SETTINGS"));
        }

        private static string Equip(string article, string ugoName, string brand, string more = "") =>
            $"<Equipment article='{article}' name='{article}' brand='{brand}' manufacturer='М' idCat='1' ugoName='{ugoName}' units='шт.' isSpecDel='0' isInSpec='true' {more}/>";

        private static void Write(string file, string xml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, file)));
            File.WriteAllText(Path.Combine(Dir, file), xml);
        }

        /// <summary> The project the settings name as current (the one opened in the CAD host) </summary>
        public static void SetCurrentProject(string dir)
        {
            var global = XDocument.Load(GlobalNames.RcSettingsGlobPath);
            global.Root.Element("PATHS").Element("CurrentProject").Value = dir;
            global.Save(GlobalNames.RcSettingsGlobPath);
        }

        /// <summary>
        /// Starts the program as App does once the project folder is chosen: the read rule from the
        /// command parameter ("mode##file" with the selection written to file) and the
        /// specification view model built from the project.
        /// </summary>
        public static SpecificationsViewModel Build(string mode = null, params string[] selection)
        {
            var args = new string[0];
            if (mode != null)
            {
                var file = Path.Combine(Root, "selection.txt");
                File.WriteAllLines(file, selection, Encoding.GetEncoding(1251));
                args = new[] { mode + file };
            }

            new App { ReadRule = new ItemsReadRule(args, Dir) };
            MainWindowViewModel.CurrentProjectPath = Dir;
            return new SpecificationsViewModel();
        }

        /// <summary> Categories as "Name(children)", items as "article=quantity shown" (the name when there is no article) </summary>
        public static string Dump(IEnumerable<SpecificationViewModel> items) =>
            string.Join(" ", items.Select(x => x.IsCategory ? x.Name + "(" + Dump(x.Children) + ")"
                : (string.IsNullOrEmpty(x.Article) ? x.Name : x.Article) + "=" + x.DisplayQuantity));
    }
}
