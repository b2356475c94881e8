/*
 * Tests the library's naming and settings code against a temporary project that the constructor
 * creates and Dispose deletes, so database and settings writes never carry over between tests. The
 * tests cover range strings turned into address lists and back, position names of multi-address
 * devices, first-free-name searches, addresses handed out on a loop through the project equipment
 * database, and how a project settings file overlays the global one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace ModulesLibraryTests
{
    // Position names, address ranges, free names and the settings overlay of global and project file.
    public class NamesAndSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own project folder
        /// and, if none exists yet, a working drawing.
        /// </summary>
        public NamesAndSettingsTests() => TestProject.Create();
        public void Dispose() => TestProject.Delete();

        [Fact]
        public void AddressRangesParseAndPrint()
        {
            // A reversed range such as 5-3 still expands in ascending order, and a token that is
            // no number (x) is dropped instead of failing the parse.
            Assert.Equal(new List<int> { 3, 4, 5, 10 }, "5-3, 10, x".StrRangeToInt());
            Assert.Equal("1-3, 5", new List<int> { 5, 1, 2, 3 }.IntRangeToStr());
            // Printing sorts first and folds only runs longer than two: 1, 2, 3 become 1-3, but
            // the pair 9, 10 stays listed apart.
            Assert.Equal("4, 9, 10", new List<int> { 10, 4, 9 }.IntRangeToStr());
            // An empty string gives an empty list, not an exception.
            Assert.Empty("".StrRangeToInt());
        }

        [Fact]
        public void PositionNamesExpandAddressRangesAndFreeNamesSkipBusyOnes()
        {
            var detector = new Equipment(".", "2.5..7", "A#1", PositionTypes.ADDRESS, "1", "", "", "", 0, 0, 3, "", "IDT-01", "", "", "RC-UGO-IDT-01", "", "", false);
            Assert.Equal("2.5", detector.FirstPositionName);
            // The number after .. ends the range of the last segment, so 2.5..7 covers 2.5, 2.6
            // and 2.7.
            Assert.Equal(new[] { "2.5", "2.6", "2.7" }, detector.PositionNames());
            Assert.Equal("2.5..7", detector.ModelPositName());
            // x.y.z is the unnumbered placeholder, the same name the loop test gives devices that
            // still need an address.
            Assert.Equal("x.y.z", detector.GetDefaultPositName());

            // The first gap in the numbering wins, so ИП3 comes before ИП5.
            Assert.Equal("ИП3", Utils.GetFirstFreeName(10, new List<string> { "ИП1", "ИП2", "ИП4" }, "ИП"));
            // The bound 3 yields no name although 3 is unused, so the bound itself is not tried;
            // finding no name gives an empty string.
            Assert.Equal("", Utils.GetFirstFreeName(3, new List<string> { "1", "2" }));
            Assert.Equal("ИП", "ИП12".PrefixPosName());
            Assert.Equal(12, "ИП12".LastNum());
        }

        [Fact]
        public void CopiedModuleSkipsGroupSlotsReservedInTheSameCopy()
        {
            var msr = new Msr("1", "МС", "МС1.1", "M#1", PositionTypes.NOADDRESS, "1", "", "", "", 0, 0, 0, "MS-01", "", "", "");
            // МС1.1 is already reserved in the same copy, so the copy takes the next slot, МС1.2,
            // and returns telepId 1 through the out parameter.
            Assert.Equal("МС1.2", msr.GetCopyPositName(out var telepId, new List<string> { "МС1.1" }));
            Assert.Equal("1", telepId);
        }

        [Fact]
        public void AddressesGivenOnLoopSkipReserveAndOtherDevices()
        {
            // The last argument, 1-2, is the loop's reserved address range.
            var als = new Als("ШС1.2", "ШС1.2", LsTypes.Address, "P#1", "", null, true, false, "1-2");
            AddDetector("D#1", "1.2.3", 1, als.Name);
            AddDetector("D#2", "x.y.z", 2, als.Name);
            AddDetector("D#3", "x.y.z", 1, als.Name);

            // D#1 keeps its fixed address 1.2.3; ordering by handle makes D#2 take its addresses
            // before D#3.
            var newDevices = als.GetEquipments().OfType<BaseEquipment>().Where(x => x.Handle != "D#1").OrderBy(x => x.Handle).ToList();
            Assert.True(als.SetFreeAddrPosName(newDevices, false));

            // The names are read back from the project equipment database file, so the assertions
            // see what was written there.
            var names = GenXmlHelper.GetDictionaryByKeys(GlobalNames.EquipDbFilePath, "handle", "positName");
            Assert.Equal("1.2.4", names["D#2"]);   // 1-2 reserved, 3 taken, two addresses 4-5
            // D#2 holds 4 and 5, so D#3, with one address, gets 6.
            Assert.Equal("1.2.6", names["D#3"]);
        }

        /// <summary>
        /// Records an IDT-01 from the library in the project database with the given handle,
        /// drawing 1, name and address count, then attaches it to the loop through its ШС port.
        /// </summary>
        private static void AddDetector(string handle, string positName, int addressCnt, string lsName)
        {
            GenXmlHelper.AddToProjectDb(GlobalNames.EquipLibFilePath, GlobalNames.EquipDbFilePath, "IDT-01",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("handle", handle), new KeyValuePair<string, string>("dwgId", "1"),
                    new KeyValuePair<string, string>("positName", positName), new KeyValuePair<string, string>("addressCnt", addressCnt.ToString())
                });
            GenXmlHelper.SetLsOnPort(new Dictionary<string, string> { { "ШС", lsName } }, GlobalNames.EquipDbFilePath, handle);
        }

        [Fact]
        public void ProjectSettingOverridesGlobalOnlyWhileItDiffers()
        {
            // With no project value, the global default 0 is read.
            Assert.Equal("0", XmlConfigWorker.Read(SettingsNames.KeyZoneType, SettingsNames.SectionCommon));
            XmlConfigWorker.Write(SettingsNames.KeyZoneType, "1", SettingsNames.SectionCommon);
            Assert.Equal("1", XmlConfigWorker.Read(SettingsNames.KeyZoneType, SettingsNames.SectionCommon));
            Assert.Equal("1", XmlConfigWorker.ReadCommonSection()[SettingsNames.KeyZoneType]);
            // The global file still holds 0, so the differing value went only to the project file.
            Assert.Equal("0", XmlConfigWorker.GetGlobalSettings().Root.Element("COMMON").Element("ZoneType").Value);

            XmlConfigWorker.Write(SettingsNames.KeyZoneType, "0", SettingsNames.SectionCommon);
            // Writing a value equal to the global one removes the project entry instead of storing
            // a copy.
            Assert.Null(XDocument.Load(GlobalNames.RcSettingsLocalPath).Root.Element("COMMON")?.Element("ZoneType"));

            // global keys go to the global file only
            XmlConfigWorker.Write(SettingsNames.KeyIsManagerOpen, "True", SettingsNames.SectionCommon);
            Assert.Null(XDocument.Load(GlobalNames.RcSettingsLocalPath).Root.Element("COMMON")?.Element("IsManagerOpen"));
            // The global file alone still serves the read.
            Assert.Equal("True", XmlConfigWorker.Read(SettingsNames.KeyIsManagerOpen, SettingsNames.SectionCommon));
        }

        [Fact]
        public void LineTypeSettingsMergeKnownKeysAndNameNewLines()
        {
            // Index 1 of a line type's array is the name prefix: noaddress keeps НШС, and free
            // names for address lines start with it.
            var address = XmlConfigWorker.ReadArray("address", SettingsNames.SectionCommLines);
            address[1] = "АЛС";
            XmlConfigWorker.WriteChunkSettings(new Dictionary<string, string[]> { { "address", address }, { "unknown", address } },
                SettingsNames.SectionCommLines);

            var lines = XmlConfigWorker.ReadSectionCommunicationLines();
            Assert.Equal("АЛС", lines["address"][1]);
            Assert.Equal("НШС", lines["noaddress"][1]);
            Assert.False(lines.ContainsKey("unknown"));
            Assert.Equal("АЛС", XmlConfigWorker.ReadArray("address", SettingsNames.SectionCommLines)[1]);

            Assert.Equal("АЛС1", Ls.GetFreeName("address"));
            // A busy АЛС1 moves the free name on to АЛС2.
            Assert.Equal("АЛС2", Ls.GetFreeName("address", new List<string> { "АЛС1" }));

            // a project without a settings file gets none from the file read before
            File.Delete(GlobalNames.RcSettingsLocalPath);
            address[1] = "ЛС";
            XmlConfigWorker.WriteChunkSettings(new Dictionary<string, string[]> { { "address", address } }, SettingsNames.SectionCommLines);
            // The write did not recreate the deleted project file.
            Assert.False(File.Exists(GlobalNames.RcSettingsLocalPath));
        }
    }
}
