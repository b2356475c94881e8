/*
 * Checks the LISP functions that write lines onto equipment ports, trim the USERS3 records and
 * answer port questions. The results are read back from the equipment records and from USERS3.
 */
using System.Linq;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CYDATRO.Tests
{
    // Port bookkeeping: USERS3 holds "equipHandle!!port##line||port##line" records joined by "$$".
    public class PortTests
    {
        /// <summary>
        /// Read from AutoCAD on each access, so an assertion sees whatever value the last LISP call
        /// left.
        /// </summary>
        static string Users3 => (string)AcApp.GetSystemVariable("USERS3");

        [Fact]
        public void SetLsOnPortWritesTheLinesOfEachRecordedDevice()
        {
            using (var p = new TestProject())
            {
                // USERS3 is set to "x" first so the test can see SetLsOnPort clear it; the panel's
                // ports ШС2 and RS-485 get ШС1.2 and RS1, its first port keeps ШС1.1 and its
                // fourth stays empty.
                p.Run("(setvar \"USERS3\" \"x\")\n" + $"(SetLsOnPort \"{p.H["ppk"]}!!ШС2##ШС1.2||RS-485##RS1$${p.H["oz"]}!!Вход##П1\")\n");
                Assert.Equal(new[] { "ШС1.1", "ШС1.2", "RS1", "" }, p.Item("ppk").Descendants("port").Select(x => (string)x.Attribute("lsName")));
                Assert.Equal("П1", (string)p.Item("oz").Descendants("port").Single().Attribute("lsName"));
                Assert.Equal("", Users3);
            }
        }

        [Fact]
        public void RemoveLastPortInfoOnErrorDropsTheLastRecord()
        {
            using (var p = new TestProject())
            {
                // Each call drops the record after the last "$$"; with a single record left, the
                // call empties USERS3.
                p.Run("(setvar \"USERS3\" \"a!!ШС##L1$$b!!ШС##L2\")\n(RemoveLastPortInfoOnError)\n");
                Assert.Equal("a!!ШС##L1", Users3);
                p.Run("(RemoveLastPortInfoOnError)\n");
                Assert.Equal("", Users3);
            }
        }

        [Fact]
        public void RemoveLastPortInfoOnErrorKeepsTheEarlierOfThreeRecords()
        {
            using (var p = new TestProject())
            {
                p.Run("(setvar \"USERS3\" \"a!!ШС##L1$$b!!ШС##L2$$c!!ШС##L3\")\n(RemoveLastPortInfoOnError)\n");
                Assert.Equal("a!!ШС##L1$$b!!ШС##L2", Users3);
            }
        }

        [Fact]
        public void PortQueriesAnswerFromTheEquipmentDatabase()
        {
            using (var p = new TestProject())
            {
                // Each answer is 1 or 0: ppk has a port on ШС1.1 but none on ЛО1, and ppk has an
                // address port while d1 has no power12 port.
                var res = p.Run($"(IsAnyPortBusy \"ШС1.1\" \"{p.H["ppk"]}\")\n(IsAnyPortBusy \"ЛО1\" \"{p.H["ppk"]}\")\n" +
                                $"(IsPortByTypeLs \"address\" \"{p.H["ppk"]}\")\n(IsPortByTypeLs \"power12\" \"{p.H["d1"]}\")\n");
                Assert.Equal("1\n0\n1\n0\n", res);
            }
        }

        [Fact]
        public void SetHandleMainEquipMakesTheMasterDeviceMainOfAnAddressLine()
        {
            using (var p = new TestProject())
            {
                // Only the address line gets a main device; after the notif_sound call, ЛО1's
                // handle stays empty.
                p.Run($"(SetHandleMainEquip \"ШС1.1##address##{p.H["ppk"]}\")\n(SetHandleMainEquip \"ЛО1##notif_sound##{p.H["oz"]}\")\n");
                Assert.Equal(p.H["ppk"], (string)p.Ls("ШС1.1").Attribute("handleMainEqip"));
                Assert.Equal("", (string)p.Ls("ЛО1").Attribute("handleMainEqip"));
            }
        }
    }
}
