/*
 * Runs the LISP functions that feed the document front end through the host on a fresh TestProject
 * and checks what each produces. The UGO and line-type tables are read back from the shared temp
 * document file as "###"-separated lines in code page 1251. The wiring diagram is compared as the
 * LISP list the host prints, and the cable journal is read from its XML database. Callbacks that
 * edit library, settings or scheme files run before the host starts.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ModulesLibrary.Names;
using Xunit;

namespace ALVENIX.Tests
{
    // The data files the LISP front end draws its documents from, each made by a call through the host.
    public class DocumentDataTests
    {
        /// <summary>
        /// Checks that the function printed the temp file path as a quoted LISP string before
        /// reading the file, so a call that printed anything else fails here instead of reading an
        /// earlier file.
        /// </summary>
        private static string[] TempFileLines(string printed)
        {
            Assert.Equal("\"" + GlobalNames.DocTempFilePath + "\"", printed);
            return File.ReadAllLines(GlobalNames.DocTempFilePath, Encoding.GetEncoding(1251));
        }

        /// <summary>
        /// The drawing holds the panel, detector and sounder in that order, but the rows come as
        /// panel, sounder, detector, so the row order is the group order; each row is
        /// symbol###position pattern###name and brand.
        /// </summary>
        [Fact]
        public void UgoTableListsTheSymbolsInTheFixedGroupOrder()
        {
            using (var p = new TestProject())
                Assert.Equal(new[]
                {
                    "RC-UGO-PPK-01###ППКn###Прибор приемно-контрольный адресный ППК-А",
                    "RC-UGO-OS-01###НАn###Оповещатель охранно-пожарный звуковой ОПОП-З",
                    "RC-UGO-IDT-01###x.y.z###Извещатель пожарный дымовой оптико-электронный адресный ИП 212-А"
                }, TempFileLines(p.Call("CreateUgoTabTmpFile")));
        }

        [Fact]
        public void UgoTableNamesRemoteDevicesByPositionAndMarksRadioDevices()
        {
            // Block units are described by their position names in number order; a radio loop
            // device gets .n and keeps its place in the group order (after BRP, before the
            // detectors' group that is not listed).
            using (var p = new TestProject(x =>
                   {
                       // Adds the BRP-01 article to the library and its symbol's entry under UGO
                       // in the global settings, saving both before the host reads them.
                       var library = XDocument.Load(Path.Combine(x.Dir, "RCL", "db_equip.xml"));
                       library.Root.Add(new XElement("Equipment", new XAttribute("article", "BRP-01"), new XAttribute("name", "Блок"),
                               new XAttribute("brand", "БРП-1"), new XAttribute("type", "equipment"), new XAttribute("ugoName", "RC-UGO-BRP-01"),
                               new XAttribute("positType", "incr")));
                       library.Save(Path.Combine(x.Dir, "RCL", "db_equip.xml"));
                       var settings = XDocument.Load(GlobalNames.RcSettingsGlobPath);
                       settings.Root.Element("UGO").Add(new XElement("RC-UGO-BRP-01", new XElement("Layer", "RC-EQUIP"),
                           new XElement("InstallHeight", "0"), new XElement("CableHeight", "0"), new XElement("PositText", "БРП")));
                       settings.Save(GlobalNames.RcSettingsGlobPath);
                       // The two units are added as БРП10 then БРП2, yet the row lists "БРП2
                       // БРП10": they are sorted by number, whereas as text БРП10 would come
                       // first.
                       x.AddRecord("KRK-01", "A1", "1.2");
                       x.AddRecord("BRP-01", "A2", "БРП10");
                       x.AddRecord("BRP-01", "A3", "БРП2");
                   }))
                Assert.Equal(new[] { "RC-UGO-PPK-01", "RC-UGO-OS-01", "RC-UGO-BRP-01###БРП2 БРП10###Блок БРП-1", "RC-UGO-KRK-01###x.y.z.n###Радиорасширитель РР", "RC-UGO-IDT-01" },
                    TempFileLines(p.Call("CreateUgoTabTmpFile")).Select(x => x.StartsWith("RC-UGO-BRP") || x.StartsWith("RC-UGO-KRK") ? x : x.Split('#')[0]));
        }

        /// <summary>
        /// The project has one line, so the table has one row: the line-type name, its cable and
        /// the line type.
        /// </summary>
        [Fact]
        public void LsTableListsTheLineTypesInUseWithTheirCables()
        {
            using (var p = new TestProject())
                Assert.Equal(new[] { "ШС###КПСнг(А)-FRLS 1x2x0,75###address" }, TempFileLines(p.Call("CreateLsTabTmpFile")));
        }

        /// <summary>
        /// One (drawing id, scheme name, insertion point) list per placed scheme; the second keeps
        /// x 27 while its y drops from 167 to 107.
        /// </summary>
        [Fact]
        public void WiringDiagramLaysTheSchemesOutOnTheFirstSheet()
        {
            // The widest scheme first, right of the stamp; the next one below it in the same column.
            using (var p = new TestProject())
                Assert.Equal("((\"1\" \"RC-UGO-PPK-01\" (27.0 167.0 0.0)) (\"1\" \"RC-UGO-OS-01\" (27.0 107.0 0.0)))",
                    p.Call("CreateWiringDiagramTmpFile"));
        }

        [Fact]
        public void WiringDiagramLeavesOutASchemeWiderThanAnySheet()
        {
            using (var p = new TestProject(x =>
                   {
                       // A horizontal space of 400 makes the sounder's scheme too wide for every
                       // sheet, leaving only the panel's scheme, still at (27, 167).
                       var schemes = XDocument.Load(Path.Combine(x.Dir, "RCL", "db_scheme.xml"));
                       schemes.Root.Elements().Single(e => (string)e.Attribute("schemeName") == "RC-UGO-OS-01").SetAttributeValue("horSpace", "400");
                       schemes.Save(Path.Combine(x.Dir, "RCL", "db_scheme.xml"));
                   }))
                Assert.Equal("((\"1\" \"RC-UGO-PPK-01\" (27.0 167.0 0.0)))", p.Call("CreateWiringDiagramTmpFile"));
        }

        [Fact]
        public void CableJournalDataListsTheRunsBetweenBlocksOfEachLine()
        {
            using (var p = new TestProject())
            {
                // The call prints 1; the journal holds one line with one run from the panel to
                // detector 1.1, its length 1500 taken from the project's segment.
                Assert.Equal("1", p.Call("CreateDataFileCableJournal"));
                var line = XDocument.Load(GlobalNames.СabJournDbPath).Root.Elements("CommunicLine").Single();
                Assert.Equal(("ШС1", "address", "ППК1"), ((string)line.Attribute("userLsName"), (string)line.Attribute("type"), (string)line.Attribute("mainName")));
                var run = line.Elements("SegmsBetweenBlocks").Single();
                Assert.Equal(("ППК1", "1.1", "1", "1500", "1"), ((string)run.Attribute("firstEquip"), (string)run.Attribute("lastEquip"),
                    (string)run.Attribute("id"), (string)run.Attribute("length"), (string)run.Attribute("GroupId")));
            }
        }

        [Fact]
        public void FunctionsCalledWithAnArgumentGiveTheEmptyAnswer()
        {
            // With one argument each function answers in the order sent: empty strings for both
            // tables, nil for the diagram, 0 for the journal; removing "\r" makes the comparison
            // independent of line endings.
            using (var p = new TestProject())
                Assert.Equal("\"\"\n\"\"\nnil\n0", p.Host.Run("(CreateUgoTabTmpFile 1)\n(CreateLsTabTmpFile 1)\n" +
                    "(CreateWiringDiagramTmpFile 1)\n(CreateDataFileCableJournal 1)\n").Trim().Replace("\r", ""));
        }
    }
}
