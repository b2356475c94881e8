/*
 * Runs the LISP functions that edit line, equipment and fittings records and reads back what they
 * leave. Each test starts from a fresh TestProject. Lines are compared by their CableSegment
 * handles and attributes, and equipment by its positName.
 */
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
        /// <summary>
        /// Handles come in document order, so the assertions also check where each cable sits in
        /// its line.
        /// </summary>
        static string[] Cables(TestProject p, string lsName) =>
            p.Ls(lsName).Elements("CableSegment").Select(x => (string)x.Attribute("handle")).ToArray();

        [Fact]
        public void FillLsRecordsDrawnCablesDeleteEmptyLsDropsBareLinesAndJoinMergesLines()
        {
            using (var p = new TestProject())
            {
                // Records are split by "||" and fields by "##"; the second record has no cable
                // field, so ШС9 is created with no segments.
                p.Run($"(FillLs \"address##ШС1.2##КЛ2##{p.H["c5"]}##1$$1||address##ШС9##ШС9\")\n");
                Assert.Equal("true", (string)p.Ls("ШС1.2").Attribute("isPriorUserLsName"));
                Assert.Equal(new[] { p.H["c5"] }, Cables(p, "ШС1.2"));
                Assert.Empty(Cables(p, "ШС9"));

                // DeleteEmptyLs drops ШС9 because it has no cables; joining ШС1.2 into ШС1.1 at
                // (20 0 0) puts c5 after the line's own cables and carries over the user name КЛ2.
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
                // Splitting c2 with the new part 2A#300 puts c2 and its part after the untouched
                // c1 and c4.
                p.Run($"(SplitCable \"{p.H["c2"]}\" \"КЛ1\" \"ШС1.1\" \"2A#300\")\n");
                Assert.Equal(new[] { p.H["c1"], p.H["c4"], p.H["c2"], "2A#300" }, Cables(p, "ШС1.1"));
            }
        }

        [Fact]
        public void CableBrandGoesToTheLineWithoutOne()
        {
            using (var p = new TestProject())
            {
                // Joining ШС1.1 (last field 0) to ЛО1 (last field 2) answers "2" and writes 2 as
                // the id of every ШС1.1 segment; joining a line to itself answers "0";
                // SetCableInfoByLsName answers nil.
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
                // The answer is a LISP string, and the fittings database gains a record with the
                // given handle and that positName.
                Assert.Equal("\"XD2\"\n", p.Run("(AddNewBoxToDb \"2B#301\")\n"));
                Assert.Contains(p.Read("db_proj_fittings.xml").Elements(), x => (string)x.Attribute("handle") == "2B#301" && (string)x.Attribute("positName") == "XD2");
            }
        }

        // A panel and two detectors recorded from the shipped library and an address line laid from the
        // panel: the panel (masterLsTypes "address;interface_485") becomes the line's main device, and the
        // addresses given as the detectors are joined reach the database only with (DrawAlsCabPostAction).
        [Fact]
        public void AddressesGivenWhileACableIsLaidAreWrittenAfterIt()
        {
            using (var p = new TestProject())
            {
                // The panel is recorded with the name ППК2; the two detectors get empty names,
                // which the line has to fill in.
                p.AddEquipment(p.H["n0"], "PPK-01", "ППК2", "ППК", "incr");
                p.AddEquipment(p.H["n1"], "IDT-01", "");
                p.AddEquipment(p.H["n2"], "IDT-01", "");
                p.Run($"(FillLs \"address##ШС2.1##КЛ2##{p.H["c9"]}##3\")\n(SetHandleMainEquip \"ШС2.1##address##{p.H["n0"]}\")\n" +
                    $"(AddEquipToLs \"ШС2.1\" \"{p.H["n1"]}\")\n(AddEquipToLs \"ШС2.1\" \"{p.H["n2"]}\")\n");
                Assert.Equal(p.H["n0"], (string)p.Ls("ШС2.1").Attribute("handleMainEqip"));
                Assert.Equal(new[] { "", "" }, new[] { "n1", "n2" }.Select(x => (string)p.Item(x).Attribute("positName")));

                p.Run("(DrawAlsCabPostAction)\n");
                // The numbers follow the line name 2.1 and the order the detectors were added, and
                // the pending update list is empty afterwards.
                Assert.Equal(new[] { "2.1.1", "2.1.2" }, new[] { "n1", "n2" }.Select(x => (string)p.Item(x).Attribute("positName")));
                Assert.Empty(GenEquipHelper.EquipToUpdatePosName);
            }
        }
    }
}
