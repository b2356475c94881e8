using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELLATIA.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawing "1" DWG/plan.dwg at 1:1000, so a drawing unit is 1 m; RCL with
    /// the library plus a Sonar unit, a speaker, two supplies and a siren), the host started on the
    /// install layout. The drawing holds the voice line РЛ1: the Sonar unit M at (0,0),
    /// 100 m of cable to speaker A (10 W) at (100,0), from A 50 m each to speaker B (10 W) at (100,50) and
    /// speaker C (20 W) at (150,0); cable 1.5 mm², cable reserve 10 %.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public string SpeakerA, SpeakerB, SpeakerC;

        public TestProject() : base(TempRoot("wellatia"), 1000, settings =>
        {
            if (settings.Element("CommunicationLines").Element("notif_voice") == null)
                settings.Element("CommunicationLines").Add(new XElement("notif_voice", new XElement("Visual_name", "Линия оповещения речевая"),
                    new XElement("Prefix", "РЛ"), new XElement("Layer", "RC-CABLE"), new XElement("DEF_CAB_ID", "2")));
        })
        {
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

            var dwg = new Drawing { Time = 100, Step = 1 };
            var m = dwg.Insert("RC-UGO", 0, 0);
            SpeakerA = dwg.Insert("RC-UGO", 100, 0);
            SpeakerB = dwg.Insert("RC-UGO", 100, 50);
            SpeakerC = dwg.Insert("RC-UGO", 150, 0);
            var lines = new[] { dwg.Line(0, 0, 100, 0), dwg.Line(100, 0, 100, 50), dwg.Line(100, 0, 150, 0) };
            dwg.Save(DwgPath);

            var speakerC = Record("SPK-01", SpeakerC, "BA3", ("Вход", "РЛ1"));
            speakerC.SetAttributeValue("power", "20");
            AddTo("db_proj_equip.xml", Record("SNR-01", m, "SNR1", ("Линия", "РЛ1")), Record("SPK-01", SpeakerA, "BA1", ("Вход", "РЛ1")),
                Record("SPK-01", SpeakerB, "BA2", ("Вход", "РЛ1")), speakerC);
            AddTo("db_proj_ls.xml", Line("РЛ1", "РЛ1", "notif_voice", m, lines.Select(h => Segment(h, "2"))));

            StartHost();
        }
    }
}
