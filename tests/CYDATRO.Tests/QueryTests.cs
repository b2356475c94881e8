using Xunit;

namespace CYDATRO.Tests
{
    public class QueryTests
    {
        [Fact]
        public void Probe()
        {
            using (var p = new TestProject())
            {
                var o = p.Run("(GetReserveAddressCnt \"ШС1.1\")\n(GetUserLsName \"ШС1.1\")\n(GetLsEquipInsPoints \"" + p.H["c1"] + "\")\n(GetTelepInsPoints)\n(GetBoxInsPoints)\n" +
                    "(GetLsSegmentsBetweenBlocks \"" + p.H["c1"] + "##ШС1.1\" '(0 0 0) '(10 0 0))\n(IsPortByTypeLs \"address\" \"" + p.H["ppk"] + "\")\n");
                System.Console.WriteLine(p.Host.StartOutput + "\n----\n" + o);
                Assert.Equal("x", o);
            }
        }
    }
}
