/*
 * Runs line commands through the host and checks the line and equipment databases afterwards.
 */
using System.Linq;
using Xunit;

namespace DALVORIX.Tests
{
    public class LineJobsTests
    {
        [Fact]
        public void DeleteLsFromDbRemovesTheNamedLines()
        {
            using (var p = new TestProject())
            {
                // Names are separated by "||". ls3 has no segment in the drawing yet is still
                // deleted.
                p.Host.Run("(DeleteLsFromDb \"ls1||ls3\")\n");
                Assert.Equal(new[] { "ls2" }, p.Db("db_proj_ls.xml", "CommunicLine").Select(x => (string)x.Attribute("lsName")));
            }
        }

        [Fact]
        public void ErasingTheCableToADeviceShortensItsLineAndFreesTheDevicesPort()
        {
            using (var p = new TestProject(open: true))
            {
                // H holds "handle#number", and ERASE is given only the handle. The empty line ends
                // selection, and QSAVE saves so the databases are written.
                string output = p.Host.Run("ERASE\n" + p.H["seg3"].Split('#')[0] + "\n\nQSAVE\n");
                // The delete hook is called with the point (20,5) where seg3 met sounder НА3, and
                // with seg2's handle.
                Assert.Contains("; RC-OPS.vlx: (C:RC-DELETE-USIK ((20.0 5.0 0.0)) \"" + p.H["seg2"].Split('#')[0] + "\")", output);
                Assert.Equal(new[] { p.H["seg2"] }, p.Db("db_proj_ls.xml", "CommunicLine").Single(x => (string)x.Attribute("lsName") == "ls2")
                    .Elements("CableSegment").Select(x => (string)x.Attribute("handle")));
                // НА3 loses its connection, so its port's lsName is emptied.
                Assert.Equal("", (string)p.Equip("НА3").Descendants("port").Single().Attribute("lsName"));
            }
        }
    }
}
