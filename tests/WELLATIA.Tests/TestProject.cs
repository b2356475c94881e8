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

namespace WELLATIA.Tests
{
    /// <summary>
    /// A project laid out as the program reads it (RCP.rcad with one drawing, id "1", DWG/plan.dwg at
    /// 1:1000, so a drawing unit is 1 m; RCPD; RCL with the library plus a Sonar unit, a speaker, two
    /// supplies and a siren; SETTINGS), named the current project in the per-user settings, and the host
    /// started on the install layout. The drawing holds the voice line РЛ1: the Sonar unit M at (0,0),
    /// 100 m of cable to speaker A (10 W) at (100,0), from A 50 m each to speaker B (10 W) at (100,50) and
    /// speaker C (20 W) at (150,0); cable 1.5 mm², cable reserve 10 %.
    /// </summary>
    public sealed class TestProject : IDisposable
    {
        public static string InstallDir => Path.GetDirectoryName(Path.GetDirectoryName(typeof(TestProject).Assembly.Location));
        public string Dir { get; }
        private readonly string _root;
        public string SpeakerA, SpeakerB, SpeakerC;
        public Host Host { get; }

        public TestProject()
        {
            _root = Path.Combine(Path.GetTempPath(), "wellatia-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
            Dir = Path.Combine(_root, "project");
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var sub in new[] { "RCPD", "_RCL" })
                foreach (var file in Directory.GetFiles(Path.Combine(InstallDir, sub)))
                    File.Copy(file, Path.Combine(Dir, sub.Trim('_'), Path.GetFileName(file)));
            new XDocument(new XElement("Project", new XElement("DwgFiles", new XElement("ProjectFile",
                    new XElement("Id", "1"), new XElement("FileName", "plan.dwg"),
                    new XElement("DrawingRatioFrom", "1"), new XElement("DrawingRatioTo", "1000"),
                    new XElement("PrintRatioFrom", "1"), new XElement("PrintRatioTo", "1000")))))
                .Save(Path.Combine(Dir, GlobalNames.ProjectFileName));
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var settings = XDocument.Load(GlobalNames.RcSettingsProgPath);
            settings.Root.Element("PATHS").Element("RC_main").Value = InstallDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = Dir;
            if (settings.Root.Element("CommunicationLines").Element("notif_voice") == null)
                settings.Root.Element("CommunicationLines").Add(new XElement("notif_voice", new XElement("Visual_name", "Линия оповещения речевая"),
                    new XElement("Prefix", "РЛ"), new XElement("Layer", "RC-CABLE"), new XElement("DEF_CAB_ID", "2")));
            settings.Save(GlobalNames.RcSettingsGlobPath);
            XmlConfigWorker.AddEmptySettings(GlobalNames.RcSettingsLocalPath);

            var cables = XDocument.Load(GlobalNames.CablesLibFilePath);
            cables.Root.SetAttributeValue("reserve", "10");
            cables.Save(GlobalNames.CablesLibFilePath);
            var library = XDocument.Load(GlobalNames.EquipLibFilePath);
            var items = XElement.Parse(
                "<x><Equipment article='SNR-01' name='Усилитель трансляционный' brand='Sonar' manufacturer='П' idCat='42' type='equipment' ugoName='RC-UGO-SNR-01' positType='noaddress' positText='SNR' cablingHeight='2' mountingHeight='2'><ports count='1'><port name='Линия' supportedLsType='notif_voice' lsName='' /></ports></Equipment>" +
                "<Equipment article='SPK-01' name='Громкоговоритель' brand='Громкоговоритель' manufacturer='П' idCat='43' type='equipment' ugoName='RC-UGO-SPK-01' positType='noaddress' positText='BA' cablingHeight='2' mountingHeight='2' power='10' powerValues='3;10;20' spl='90'><ports count='1'><port name='Вход' supportedLsType='notif_voice' lsName='' /></ports></Equipment>" +
                "<Equipment article='IP12-A' name='ИВЭПР адресный' brand='ИВЭПР 12/1 адр' manufacturer='П' idCat='50' type='equipment' ugoName='RC-UGO-IP12-01' iveprIsAddress='true' outputVoltage='12' positType='noaddress' positText='G'><ports count='1'><port name='Выход' supportedLsType='power12' lsName='' /></ports></Equipment>" +
                "<Equipment article='IP12-A3' name='ИВЭПР адресный' brand='ИВЭПР 12/3 адр' manufacturer='П' idCat='50' type='equipment' ugoName='RC-UGO-IP12-01' iveprIsAddress='true' outputVoltage='12' positType='noaddress' positText='G'><ports count='1'><port name='Выход' supportedLsType='power12' lsName='' /></ports></Equipment>" +
                "<Equipment article='SIR-01' name='Оповещатель световой' brand='Табло' manufacturer='П' idCat='41' type='equipment' ugoName='RC-UGO-OS-02' positType='noaddress' positText='HL' сurConsumpStandby='0.05' сurConsumpAlarm='0.1' voltage='12/24'><ports count='1'><port name='Вход' supportedLsType='power12' lsName='' /></ports></Equipment>" +
                "<Equipment article='KEY-01' name='Устройство стороннее' manufacturer='П' idCat='41' type='equipment' ugoName='RC-UGO-OS-03' positType='noaddress' positText='K' voltage='24'><ports count='1'><port name='Вход' supportedLsType='power12' lsName='' /></ports></Equipment></x>").Elements().ToList();
            library.Root.Elements().Where(x => items.Any(y => (string)y.Attribute("article") == (string)x.Attribute("article"))).Remove();
            library.Root.Add(items);
            library.Save(GlobalNames.EquipLibFilePath);
            // The supply table (program's _RCL): 1 A / 7 Ah without boxes, or 3 A with boxes.
            XElement.Parse("<IveprInfo><Iveprs12Addr>" +
                "<Ivepr order='1' I='1' C='7' iveprC='7' name='ИВЭПР 12/1 адр' br='false' article='IP12-A' />" +
                "<Ivepr order='2' I='3' C='200' iveprC='7' name='ИВЭПР 12/3 адр' br='true' article='IP12-A3' /></Iveprs12Addr>" +
                "<Iveprs24><Ivepr order='1' I='2' C='100' iveprC='14' name='ИВЭПР 24/2' br='true' article='IP24' /></Iveprs24></IveprInfo>")
                .Save(GlobalNames.IveprInfoFilePath);

            string m, lineMa, lineAb, lineAc;
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var ugo = new BlockTableRecord { Name = "RC-UGO" };
                blocks.Add(ugo);
                tr.AddNewlyCreatedDBObject(ugo, true);
                int time = 100;
                string Add(Entity ent)
                {
                    modelSpace.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                    return ent.Handle + "#" + time++;
                }
                string Block(double x, double y) => Add(new BlockReference(new Point3d(x, y, 0), ugo.ObjectId));
                string Line(double x1, double y1, double x2, double y2) => Add(new Line(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0)));
                m = Block(0, 0);
                SpeakerA = Block(100, 0);
                SpeakerB = Block(100, 50);
                SpeakerC = Block(150, 0);
                lineMa = Line(0, 0, 100, 0);
                lineAb = Line(100, 0, 100, 50);
                lineAc = Line(100, 0, 150, 0);
                tr.Commit();
            }
            db.SaveAs(Path.Combine(Dir, "DWG", "plan.dwg"), DwgVersion.Current);

            var equip = XDocument.Load(GlobalNames.EquipDbFilePath);
            void Record(string article, string handle, string positName, string power = null)
            {
                var item = new XElement(library.Root.Elements("Equipment").First(x => (string)x.Attribute("article") == article));
                item.Add(new XAttribute("handle", handle), new XAttribute("dwgId", "1"), new XAttribute("positName", positName));
                if (power != null) item.SetAttributeValue("power", power);
                item.Element("ports").Element("port").SetAttributeValue("lsName", "РЛ1");
                equip.Root.Add(item);
            }
            Record("SNR-01", m, "SNR1");
            Record("SPK-01", SpeakerA, "BA1");
            Record("SPK-01", SpeakerB, "BA2");
            Record("SPK-01", SpeakerC, "BA3", "20");
            equip.Save(GlobalNames.EquipDbFilePath);
            var lines = XDocument.Load(GlobalNames.LsDbFilePath);
            lines.Root.Add(new XElement("CommunicLine", new XAttribute("lsName", "РЛ1"), new XAttribute("userLsName", "РЛ1"),
                new XAttribute("type", "notif_voice"), new XAttribute("handleMainEqip", m),
                new[] { lineMa, lineAb, lineAc }.Select(h => new XElement("CableSegment", new XAttribute("handle", h),
                    new XAttribute("id", "2"), new XAttribute("length", "0"), new XAttribute("dwgId", "1")))));
            lines.Save(GlobalNames.LsDbFilePath);

            Host = Host.Start(InstallDir);
        }

        public void Dispose()
        {
            Host.Current?.Stop();
            Directory.Delete(_root, true);
        }
    }
}
