using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.utils;
using Xunit;

// The settings are process-wide (XDG_DATA_HOME, the current project): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRALAZA.Tests
{
    /// <summary>
    /// One project in a temp folder for all tests: the global settings (current project, UGO section) found through
    /// XDG_DATA_HOME, the project's catalogue (RCL), databases (RCPD) and SETTINGS. The radio unit is the shipped
    /// KRK-01 with its UGO settings. The category tree and the pictures sit in the program folder, the parent of the
    /// tests' folder.
    /// </summary>
    internal static class TestProject
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "dralaza-tests-" + Guid.NewGuid().ToString("N"));

        static TestProject()
        {
            var project = Path.Combine(Folder, "project");
            Write(Path.Combine(Folder, "SelvetraCad", "RP_Settings.xml"),
                $"<Settings><PATHS><CurrentProject>{project}</CurrentProject></PATHS><UGO>" +
                "<RC-UGO-PPK-01><v>RC-EQUIP</v><v>1.5</v><v>2.5</v><v>ППК</v><v>*</v></RC-UGO-PPK-01>" +
                "<RC-UGO-OS-01><v>RC-EQUIP</v><v>2.3</v><v>2.5</v><v>НА</v><v>*</v></RC-UGO-OS-01>" +
                Shipped(Path.Combine("Modules", "Assets", "RP_Settings.xml")).Element("UGO").Element("RC-UGO-KRK-01") + "</UGO></Settings>");
            Write(Path.Combine(project, "SETTINGS", "RP_Settings.xml"), "<RPSettings />");
            Write(Path.Combine(project, "RCL", "db_equip.xml"), "<EquipmentList>" +
                "<Equipment article='$$$1111' name='Прочее' brand='Прочее' idCat='11' type='equipment' ugoName='RC-UGO-OTHER' positType='none' />" +
                "<Equipment article='PPK-01' name='Прибор приемно-контрольный' brand='ППК-А' idCat='11' type='equipment' ugoName='RC-UGO-PPK-01' positType='incr'><ports count='4' /></Equipment>" +
                "<Equipment article='OZ-01' name='Оповещатель звуковой' brand='ОПОП-З' idCat='41' type='equipment' ugoName='RC-UGO-OS-01' positType='noaddress'><ports count='1' /></Equipment>" +
                "<Equipment article='OZ-00' name='Оповещатель звуковой' brand='ОПОП-З' idCat='41' type='equipment' ugoName='RC-UGO-OS-01' positType='noaddress' isObsol='true' isInpVis='false' />" +
                "<Equipment article='OZ-02' name='Оповещатель без марки' idCat='41' type='equipment' ugoName='RC-UGO-OS-01' positType='noaddress' />" +
                Shipped(Path.Combine("_RCL", "db_equip.xml")).Elements().Single(x => (string)x.Attribute("article") == "KRK-01") +
                "</EquipmentList>");
            Write(Path.Combine(project, "RCL", "db_fittings.xml"),
                "<EquipmentList><Equipment idCat='900' article='BOX-01' name='Коробка' brand='КРП' type='box' ugoName='RC-UGO-BOX-01' positText='XD' /></EquipmentList>");
            Write(Path.Combine(project, "RCPD", "db_proj_equip.xml"), "<EquipmentList>" +
                "<Equipment article='PPK-01' ugoName='RC-UGO-PPK-01' positName='ППК1' />" +
                "<Equipment article='PPK-01' ugoName='RC-UGO-PPK-01' positName='ППК2' />" +
                "<Equipment article='OZ-01' ugoName='RC-UGO-OS-01' positName='1НА1' /></EquipmentList>");
            Write(Path.Combine(project, "RCPD", "db_proj_fittings.xml"), "<FittingsList />");
            Write(Path.Combine(Utils.AssemblyDirectoryParent, "EquipmentTreeView.xml"), "<deviceTreeView>" +
                "<category name='Оборудование'><category name='Приборы' idCat='11' /><category name='Оповещатели'><category name='Звуковые' idCat='41' /></category></category>" +
                "<category name='Избранное'><category name='Оповещатели' idCat='41' /></category></deviceTreeView>");
            Directory.CreateDirectory(Path.Combine(Folder, "Temp"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        /// <summary>Makes the project (once).</summary>
        public static void Ensure()
        {
        }

        /// <summary>The root of a shipped file, as the build copied it into the program folder.</summary>
        private static XElement Shipped(string path) => XDocument.Load(Path.Combine(Utils.AssemblyDirectoryParent, path)).Root;

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
