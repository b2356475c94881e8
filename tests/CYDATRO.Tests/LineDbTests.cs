using System.Linq;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace CYDATRO.Tests
{
    // Edits of the line, equipment and fittings databases while cables are drawn.
    public class LineDbTests
    {
        static string[] Cables(TestProject p, string lsName) =>
            p.Ls(lsName).Elements("CableSegment").Select(x => (string)x.Attribute("handle")).ToArray();

        [Fact]
        public void FillLsRecordsDrawnCablesDeleteEmptyLsDropsBareLinesAndJoinMergesLines()
        {
            using (var p = new TestProject())
            {
                p.Run($"(FillLs \"address##ШС1.2##КЛ2##{p.H["c5"]}##1$$1||address##ШС9##ШС9\")\n");
                Assert.Equal("true", (string)p.Ls("ШС1.2").Attribute("isPriorUserLsName"));
                Assert.Equal(new[] { p.H["c5"] }, Cables(p, "ШС1.2"));
                Assert.Empty(Cables(p, "ШС9"));

                p.Run("(DeleteEmptyLs)\n(JoinLsByNames \"ШС1.1\" \"ШС1.2\" '(20 0 0) '(20 0 0))\n");
                Assert.Null(p.Ls("ШС9"));
                Assert.Null(p.Ls("ШС1.2"));
                Assert.Equal(new[] { "c1", "c2", "c4", "c5" }.Select(x => p.H[x]), Cables(p, "ШС1.1"));
                Assert.Equal("КЛ2", (string)p.Ls("ШС1.1").Attribute("userLsName"));
            }
        }

        [Fact]
        public void SplitCableReplacesTheCableWithItsParts()
        {
            using (var p = new TestProject())
            {
                p.Run($"(SplitCable \"{p.H["c2"]}\" \"КЛ1\" \"ШС1.1\" \"2A#300\")\n");
                Assert.Equal(new[] { p.H["c1"], p.H["c4"], p.H["c2"], "2A#300" }, Cables(p, "ШС1.1"));
            }
        }

        [Fact]
        public void CableBrandGoesToTheLineWithoutOne()
        {
            using (var p = new TestProject())
            {
                var res = p.Run("(GetJoinCableInfo \"address##ШС1.1##КЛ1##0\" \"notif_sound##ЛО1##ЛО1##2\")\n" +
                                "(GetJoinCableInfo \"address##ШС1.1##КЛ1##0\" \"address##ШС1.1##КЛ1##0\")\n" +
                                "(SetCableInfoByLsName \"ЛО1\" \"ЛО-1\" \"1\")\n");
                Assert.Equal("\"2\"\n\"0\"\nnil\n", res);
                Assert.All(p.Ls("ШС1.1").Elements("CableSegment"), x => Assert.Equal("2", (string)x.Attribute("id")));
                Assert.Equal("ЛО-1", (string)p.Ls("ЛО1").Attribute("userLsName"));
                Assert.Equal("1", (string)p.Ls("ЛО1").Element("CableSegment").Attribute("id"));
            }
        }

        [Fact]
        public void NewBoxTakesTheNextFreePositionName()
        {
            using (var p = new TestProject())
            {
                Assert.Equal("\"XD2\"\n", p.Run("(AddNewBoxToDb \"2B#301\")\n"));
                Assert.Contains(p.Read("db_proj_fittings.xml").Elements(), x => (string)x.Attribute("handle") == "2B#301" && (string)x.Attribute("positName") == "XD2");
            }
        }

        [Fact]
        public void QueuedPositionNamesAreWrittenAfterDrawing()
        {
            using (var p = new TestProject())
            {
                var d1 = (BaseNamedEquipment)GenXmlHelper.GetItemByHandle(p.H["d1"], GlobalNames.EquipDbFilePath);
                d1.FirstPositionName = "2.7";
                GenEquipHelper.EquipToUpdatePosName.Add(d1);
                p.Run("(DrawAlsCabPostAction)\n");
                Assert.Equal("2.7", (string)p.Item("d1").Attribute("positName"));
                Assert.Empty(GenEquipHelper.EquipToUpdatePosName);
            }
        }
    }
}
